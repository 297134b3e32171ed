/*
 * Checks the 3D and 2D snap components, each paired with a follow component. A contact whose tag
 * is in the snap's tag list becomes the follower's target, TriggerSnap makes the follower move
 * onto that target, and leaving the target clears it. Each event is checked by storing its
 * argument, or a count, in a local and asserting on that after the call. Each component is
 * configured through Set before its GameObject is activated.
 */
using System.Collections.Generic;
using TALLELIX.ComponentModule.FollowSystem;
using TALLELIX.ComponentModule.SnapComponent;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P020_SnapTests : EngineTest
    {
        /// <summary>
        /// Builds a lone box collider whose GameObject gets the given string as both name and tag,
        /// placed at the given world position; passing "Untagged" gives a contact the snap must
        /// ignore.
        /// </summary>
        static Collider Contact(string tag, Vector3 at)
        {
            var c = new GameObject(tag).AddComponent<BoxCollider>();
            c.gameObject.tag = tag;
            c.transform.position = at;
            return c;
        }

        [Fact]
        public void TaggedContact_SetsTarget_TriggerSnapFollowsIt_AndSucceeds()
        {
            // instantFollow lets the follower land on its target within the single EngineLoop.Step
            // that the position assertion below waits for.
            var follower = Host.Add<Mn_3DFollowComponent>("piece").Set("instantFollow", true);
            var snap = Host.Add<Mn_3DSnapComponent>().Set("tags", new List<string> { "Slot" }).Set("followComponent", follower);
            GameObject entered = null, succeeded = null;
            snap.onCollisionEnterWithTag.AddListener(g => entered = g);
            snap.onSnapTriggerSucceeded.AddListener(g => succeeded = g);
            snap.gameObject.SetActive(true);
            // The follower is expected to stay inactive once the snap is enabled, and to be
            // inactive again after a successful snap.
            Assert.False(follower.gameObject.activeSelf);

            var slot = Contact("Slot", new Vector3(3, 4, 0));
            // An untagged contact must raise no tagged-enter event and set no target.
            snap.HandleCollisionEnter(Contact("Untagged", Vector3.zero));
            Assert.Null(entered);
            snap.HandleCollisionEnter(slot);
            Assert.Equal(slot.gameObject, entered);

            // The slot is the target, so one step after TriggerSnap moves the follower onto (3, 4,
            // 0).
            snap.TriggerSnap();
            EngineLoop.Step();
            Assert.Equal(slot.transform.position, follower.transform.position);

            snap.TriggerOnSnapSucceeded();
            Assert.Equal(slot.gameObject, succeeded);
            Assert.False(follower.gameObject.activeSelf);
        }

        [Fact]
        public void ExitOfTheTarget_ClearsIt_SoTriggerSnapFails()
        {
            // No instantFollow here, because this test never checks a position.
            var follower = Host.Add<Mn_3DFollowComponent>("piece");
            var snap = Host.Add<Mn_3DSnapComponent>().Set("tags", new List<string> { "Slot" }).Set("followComponent", follower);
            GameObject exited = null;
            int failed = 0;
            snap.onCollisionExitWithTag.AddListener(g => exited = g);
            snap.onSnapTriggerFailed.AddListener(() => failed++);
            snap.gameObject.SetActive(true);
            var slot = Contact("Slot", Vector3.one);
            var other = Contact("Slot", Vector3.zero);

            // With no contact yet there is no target, so TriggerSnap fails and the failure count
            // goes to 1.
            snap.TriggerSnap();
            Assert.Equal(1, failed);
            snap.HandleCollisionEnter(slot);
            // Another Slot-tagged collider that was never entered leaves the target set and raises
            // no exit event, so only the current target's exit counts.
            snap.HandleCollisionExit(other);
            Assert.Null(exited);
            snap.HandleCollisionExit(slot);
            Assert.Equal(slot.gameObject, exited);
            Assert.Null(follower.GetTarget());

            // The target was cleared on exit, so this second trigger also fails and the follower
            // stays inactive.
            snap.TriggerSnap();
            Assert.Equal(2, failed);
            Assert.False(follower.gameObject.activeSelf);
        }
    

        [Fact]
        public void Snap2D_TakesTheTaggedRectAsTarget_FollowsIt_AndForgetsItOnExit()
        {
            var follower = Host.Add<Mn_2DFollowComponent>("piece").Set("instantFollow", true);
            var snap = Host.Add<Mn_2DSnapComponent>().Set("tags", new List<string> { "Slot" }).Set("followComponent", follower);
            int failed = 0;
            snap.onSnapTriggerFailed.AddListener(() => failed++);
            snap.gameObject.SetActive(true);
            // Builds UI-style contacts with a RectTransform. The 2D snap follows the anchored
            // position, so the slot at (30, 40) puts the follower at (30, 40, 0).
            Collider2D Slot(string tag, Vector2 at)
            {
                var go = new GameObject(tag, typeof(RectTransform)) { tag = tag };
                ((RectTransform)go.transform).anchoredPosition = at;
                return go.AddComponent<BoxCollider2D>();
            }
            var slot = Slot("Slot", new Vector2(30, 40));

            snap.HandleCollisionEnter(Slot("Untagged", Vector2.zero));
            Assert.Null(follower.GetTarget());
            snap.HandleCollisionEnter(slot);
            snap.TriggerSnap();
            EngineLoop.Step();
            Assert.Equal(new Vector3(30, 40, 0), follower.transform.position);

            snap.HandleCollisionExit(slot);
            snap.TriggerSnap();
            Assert.Null(follower.GetTarget());
            Assert.Equal(1, failed);

            GameObject entered = null;
            snap.onCollisionEnterWithTag.AddListener(g => entered = g);
            // A tagged collider without a RectTransform still raises the enter event but is not
            // taken as the follower's target.
            var plain = new GameObject("Slot") { tag = "Slot" }.AddComponent<BoxCollider2D>();
            snap.HandleCollisionEnter(plain);
            Assert.Equal(plain.gameObject, entered);
            Assert.Null(follower.GetTarget());
        }
    }
}
