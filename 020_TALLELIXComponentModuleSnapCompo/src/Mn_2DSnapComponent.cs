using TALLELIX.ComponentModule.FollowSystem;
using UnityEngine;

namespace TALLELIX.ComponentModule.SnapComponent
{
    /// <summary>
    /// Represents the 2D version of the SnapComponent.
    /// </summary>
    public class Mn_2DSnapComponent : Mn_SnapComponent<Mn_2DFollowComponent, RectTransform, Collider2D>
    {
        /// <inheritdoc/>
        public override void HandleCollisionEnter(Collider2D collision)
        {
            foreach (string tag in tags)
            {
                if (collision.gameObject.CompareTag(tag))
                {
                    // Only the first matching tag counts; a new tagged contact replaces any
                    // earlier target. If the object has no RectTransform the target becomes null,
                    // but the event still reports the contacted object.
                    followComponent.SetTarget(collision.gameObject.GetComponent<RectTransform>());

                    // Trigger collision enter event
                    onCollisionEnterWithTag?.Invoke(collision.gameObject);
                    if (debugMode) Debug.Log("onCollisionEnterWithTag event Succeeded");
                    // Stop after the first match so one contact raises the enter event only once
                    // even if tags repeat.
                    break;
                }
            }
        }

        /// <inheritdoc/>
        public override void HandleCollisionExit(Collider2D collision)
        {

            // Only leaving the current target clears it; exits from other objects, tagged or not,
            // are ignored.
            if (followComponent.GetTarget() != null && collision.gameObject == followComponent.GetTarget().gameObject)
            {
                // Trigger collision exit event
                onCollisionExitWithTag?.Invoke(followComponent.GetTarget().gameObject);
                if (debugMode) Debug.Log("onCollisionExitWithTag event Succeeded");

                // Cleared after the event so listeners still see the target; later TriggerSnap
                // calls then fail until a new contact.
                followComponent.SetTarget(null);
            }
        }
    }
}
