using UnityEngine;

namespace TALLELIX.Base.PhysicalControllerSystem
{
    public class Mn_CharacterObjectLimitedMovementComponent : Mn_CharacterMovementComponent
    {
        [SerializeField] private BoxCollider colliderSurface; // Collider representing the movement limits

        protected override void Update()
        {
            base.Update();

            // Skipped entirely when no collider is assigned, leaving movement unlimited.
            MoveIntoGameObjectLimits();
        }

        private void MoveIntoGameObjectLimits()
        {
            // Check if the collider surface is assigned
            if (colliderSurface != null)
            {
                Vector3 pos = objectToMove.transform.position;

                // Get the bounds of the collider surface
                Bounds colliderBounds = colliderSurface.bounds;

                // Clamp the position within the collider bounds
                pos.x = Mathf.Clamp(pos.x, colliderBounds.min.x, colliderBounds.max.x);
                pos.z = Mathf.Clamp(pos.z, colliderBounds.min.z, colliderBounds.max.z);

                objectToMove.transform.position = pos;
            }
        }
    }
}
