/*
 * Steers a character toward playerTransform by writing a flattened, unit-length chase direction
 * into the shared controller input every frame.
 */
using UnityEngine;

namespace TALLELIX.Base.PhysicalControllerSystem
{
    public class Mn_AiController : Mn_CharacterController
    {
        public Transform playerTransform;

        protected override void Update()
        {
            base.Update();

            if (playerTransform != null)
            {
                var chaseOffset = playerTransform.position - transform.position;
                // Zeroing y keeps the target's height from shrinking the x and z parts.
                chaseOffset.y = 0f;
                var chaseDirection = chaseOffset.normalized;

                SetXMovement(chaseDirection.x);
                SetZMovement(chaseDirection.z);
            }
        }
    }
}
