/*
 * Keeps the moved object inside a fixed X/Z rectangle. Each frame it clamps the position after the
 * base movement step and leaves Y unchanged.
 */
using UnityEngine;

namespace TALLELIX.Base.PhysicalControllerSystem
{
    public class Mn_CharacterCoordinateLimitedMovementComponent : Mn_CharacterMovementComponent
    {
        [SerializeField] private float maxX = 10f; // Maximum X-coordinate limit
        [SerializeField] private float minX = -10f; // Minimum X-coordinate limit
        [SerializeField] private float maxZ = 10f; // Maximum Z-coordinate limit
        [SerializeField] private float minZ = -10f; // Minimum Z-coordinate limit

        protected override void Update()
        {
            // Clamping after base.Update corrects this frame's move rather than the previous one.
            base.Update();

            MoveIntoCoordinatesLimits();
        }

        private void MoveIntoCoordinatesLimits()
        {
            Vector3 pos = objectToMove.transform.position;

            // With the defaults, x = 12.5 becomes 10 and x = -3 stays -3.
            pos.x = Mathf.Clamp(pos.x, minX, maxX);
            pos.z = Mathf.Clamp(pos.z, minZ, maxZ);

            objectToMove.transform.position = pos;
        }
    }
}
