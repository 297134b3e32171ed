/*
 * Copies Unity's Horizontal and Vertical axes and the Jump and Dash buttons into the shared
 * controller input each frame.
 */
using UnityEngine;

namespace TALLELIX.Base.PhysicalControllerSystem
{
    public class Mn_PlayerController : Mn_CharacterController
    {
        protected override void Update()
        {
            // Because base.Update runs first, events come from the previous frame's input, so
            // presses act one frame late.
            base.Update();

            float horizontalInput = Input.GetAxis("Horizontal");
            float verticalInput = Input.GetAxis("Vertical");

            SetXMovement(horizontalInput);
            SetZMovement(verticalInput);

            if (Input.GetButtonDown("Jump"))
            {
                JumpButtonPressed();
            }
            if (Input.GetButtonDown("Dash"))
            {
                DashButtonPressed();
            }
        }
    }
}
