using UnityEngine;

namespace TALLELIX.Base.PhysicalControllerSystem
{
    /// <summary>
    /// Component for handling character movement.
    /// </summary>
    public class Mn_CharacterMovementComponent : Mn_MovementComponent
    {
        [SerializeField] private Mn_CharacterController characterController;

        /// <summary>
        /// Update the direction based on user input.
        /// </summary>
        protected override void Update()
        {
            // Direction must be set before base.Update moves the object, otherwise each frame
            // would use the previous frame's input.
            SetDirectionBasedOnInput();

            base.Update();
        }

        /// <summary>
        /// Set the movement direction based on user input.
        /// </summary>
        private void SetDirectionBasedOnInput()
        {
            // Input horizontal maps to world x and vertical to world z; y stays 0 so movement is
            // on the ground plane.
            var direction = new Vector3(characterController.GetInput().Item1, 0, characterController.GetInput().Item2);
            SetDirection(direction);
        }
    }
}
