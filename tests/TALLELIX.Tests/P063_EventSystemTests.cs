/*
 * Tests the event system: a controller that takes named events from a pooler, the zero-, one- and
 * two-parameter event components, and the ContainsMethod extension on UnityEvent. IntEvent and
 * PairEvent close the generic events over concrete types so they can be added as components.
 * EventsController builds a pooler that copies an event template between "Active" and "Parked"
 * parents, and gives it and an optional animator to the controller.
 */
using System.Collections.Generic;
using System.Linq;
using TALLELIX.UtilitySystems.EventSystem;
using TALLELIX.UtilitySystems.PoolingSystem;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace TALLELIX.Tests
{
    public class P063_EventSystemTests : EngineTest
    {
        public class IntEvent : Mn_Event_OneParameters<int> { }
        public class PairEvent : Mn_Event_TwoParameters<int, string> { }

        /// <summary>An events controller over a pooler of Mn_Event_ZeroParameters copies, as a scene sets it up.</summary>
        internal static Mn_ZeroParametersController EventsController(Animator animator = null)
        {
            var template = Host.Add<Mn_Event_ZeroParameters>("EventTemplate");
            var pooler = Host.Add<Mn_Pooler>().Set("poolableObject", template.gameObject)
                .Set("activeParent", new GameObject("Active")).Set("deactiveParent", new GameObject("Parked"));
            pooler.gameObject.SetActive(true);
            var controller = Host.Add<Mn_ZeroParametersController>().Set("eventsPooler", pooler).Set("animator", animator);
            controller.gameObject.SetActive(true);
            return controller;
        }

        /// <summary>
        /// Names of the events currently taken from the pooler, sorted so the result does not
        /// depend on pool order.
        /// </summary>
        static string[] ActiveEventNames(Mn_ZeroParametersController c) =>
            c.Get<Mn_Pooler>("eventsPooler").GetActiveComponents<Mn_Event_ZeroParameters>().Select(e => e.GetName()).OrderBy(n => n).ToArray();

        [Fact]
        public void Controller_NamedPooledEvents_SubscribeInvokeUnsubscribe_AnimatorTrigger()
        {
            var animator = new GameObject("Animated").AddComponent<Animator>();
            var controller = EventsController(animator);
            int jumps = 0;
            UnityAction onJump = () => jumps++;

            controller.SubScribeToEvent("jump", onJump);
            controller.InvokeEvent("jump");
            // "land" has no subscriber but still gets a pooled event and sets the animator's
            // "land" bool, as "jump" does.
            controller.InvokeEvent("land");
            Assert.Equal(1, jumps);
            Assert.True(animator.GetBool("jump") && animator.GetBool("land"));
            Assert.Equal(new[] { "jump", "land" }, ActiveEventNames(controller));

            controller.UnSubscribeToEvent("jump", onJump);
            controller.InvokeEvent("jump");
            // After unsubscribing, "jump" stays active with no listener, and DeactiveEvent returns
            // the "land" event to the pool.
            controller.DeactiveEvent("land");
            Assert.Equal(1, jumps);
            Assert.Equal(new[] { "jump" }, ActiveEventNames(controller));
            // An empty name yields no event.
            Assert.Null(controller.ActiveNewEvent(""));
        }

        [Fact]
        public void Events_FireOnlyWhileActive()
        {
            var ints = new List<int>();
            var one = Host.Add<IntEvent>();
            var two = Host.Add<PairEvent>();
            var zero = Host.Add<Mn_Event_ZeroParameters>();
            one.AddListener(ints.Add);
            two.AddListener((n, s) => ints.Add(n + s.Length));
            zero.AddListener(() => ints.Add(0));

            one.Invoke(1); two.Invoke(2, "x"); zero.Invoke();
            // New events start inactive, so these calls reach no listener.
            Assert.Empty(ints);
            one.ActiveEvent(); two.ActiveEvent(); zero.ActiveEvent();
            one.Invoke(1); two.Invoke(2, "x"); zero.Invoke();
            // The pair event adds 2 + "x".Length = 3.
            Assert.Equal(new[] { 1, 3, 0 }, ints);
            one.DeactiveEvent();
            one.Invoke(5);
            Assert.Equal(3, ints.Count);
        }

        [Fact]
        public void ContainsMethod_SeesInspectorWiredCallsOnly()
        {
            var user = Host.Add<EventUserExample>();
            var e = new UnityEvent();
            e.AddListener(user.EventCallBack);
            // ContainsMethod looks only at persistent listeners, so one added at runtime is not
            // found.
            Assert.False(e.ContainsMethod(user, nameof(EventUserExample.EventCallBack)));
            e.AddPersistentListener(user, nameof(EventUserExample.EventCallBack));
            Assert.True(e.ContainsMethod(user, nameof(EventUserExample.EventCallBack)));
            // A wrong method name or a null target each give false.
            Assert.False(e.ContainsMethod(user, "Other") || e.ContainsMethod(null, nameof(EventUserExample.EventCallBack)));
        }
    }
}
