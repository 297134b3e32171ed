/*
 * Ties 3D contacts to a follow target: a tagged object entering becomes the target and raises the
 * enter event, and that same object leaving raises the exit event, then clears it.
 */
using TALLELIX.ComponentModule.FollowSystem;
using UnityEngine;

namespace TALLELIX.ComponentModule.SnapComponent
{
    /// <summary>
    /// Represents the 3D version of the SnapComponent.
    /// </summary>
    public class Mn_3DSnapComponent : Mn_SnapComponent<Mn_3DFollowComponent, Transform, Collider>
    {
        /// <inheritdoc/>
        public override void HandleCollisionEnter(Collider collision)
        {
            // Tags are checked in list order, so only the first match counts, and a new tagged
            // contact replaces any earlier target.
            foreach (string tag in tags)
            {
                if (collision.gameObject.CompareTag(tag))
                {
                    followComponent.SetTarget(collision.gameObject.transform);

                    // Trigger collision enter event
                    onCollisionEnterWithTag?.Invoke(followComponent.GetTarget().gameObject);
                    if (debugMode) Debug.Log("onCollisionEnterWithTag event Succeeded");
                    break;
                }
            }
        }

        /// <inheritdoc/>
        public override void HandleCollisionExit(Collider collision)
        {

            // Exits by any object other than the current target are ignored.
            if (followComponent.GetTarget() != null && collision.gameObject == followComponent.GetTarget().gameObject)
            {
                // Trigger collision exit event
                onCollisionExitWithTag?.Invoke(followComponent.GetTarget().gameObject);
                if (debugMode) Debug.Log("onCollisionExitWithTag event Succeeded");

                // Cleared after the event so listeners still get the object that left.
                followComponent.SetTarget(null);
            }
        }
    }
}
