/*
 * Keeps the owner inside the world-space bounding box of an assigned collider every frame, after
 * the inherited movement step. The box is the collider's axis-aligned bounds, not its actual
 * shape, so a rotated or curved collider still gives a rectangular region.
 */
using UnityEngine;

namespace TALLELIX.ComponentModule.MovementComponent
{
    public class Mn_SurfaceMovementComponent : Mn_LimitedMovementComponent
    {
        [SerializeField] private Collider movementBoundsCollider;

        protected override void ApplyMovementLimits()
        {
            // Without a collider, the error is logged on every frame and the position is left
            // unchanged.
            if (movementBoundsCollider == null)
            {
                Debug.LogError("Error : Movement bounds collider is null. Please assign a valid collider.");
                return;
            }

            Vector3 limitedPosition = Owner.transform.position;
            Bounds colliderBounds = movementBoundsCollider.bounds;

            limitedPosition.x = Mathf.Clamp(limitedPosition.x, colliderBounds.min.x, colliderBounds.max.x);
            limitedPosition.y = Mathf.Clamp(limitedPosition.y, colliderBounds.min.y, colliderBounds.max.y);
            limitedPosition.z = Mathf.Clamp(limitedPosition.z, colliderBounds.min.z, colliderBounds.max.z);

            if (!colliderBounds.Contains(limitedPosition))
            {
                limitedPosition = colliderBounds.ClosestPoint(limitedPosition);
            }

            Owner.transform.position = limitedPosition;
        }

        public void SetMovementBoundsCollider(Collider newCollider)
        {
            // The new collider is used from the next limit step onward.
            movementBoundsCollider = newCollider;
            if (debugMode)
            {
                Debug.Log("Movement bounds collider set to " + newCollider.name);
            }
        }
    }
}
