using System;
using TALLELIX.DesignPattern.StateMachine;
using UnityEngine;

namespace TALLELIX.Base.PhysicalControllerSystem
{
    // Abstract class representing a character controller.
    public abstract class Mn_CharacterController : MonoBehaviour
    {
        // Input values for horizontal and vertical movement.
        private float horizontalInput = 0;
        private float verticalInput = 0;

        bool jumpButton = false;
        bool dashButton = false;

        [SerializeField] private Mn_StateMachine walkStateMachine; // The StateMachine component for handling character movement.
        [SerializeField] private Mn_StateMachine jumpStateMachine; // The StateMachine component for handling character jumping.

        private void Start()
        {
            // Both state machines must exist on Start; a missing reference throws here.
            jumpStateMachine.Initialize(this);
            walkStateMachine.Initialize(this);
        }

        protected virtual void Update()
        {
            InvokeInputEvents();
        }

        protected void InvokeInputEvents()
        {
            // Invoke appropriate state events based on player input.
            if (horizontalInput != 0 || verticalInput != 0)
            {
                // Sent every frame while input is nonzero, not only on change, so the state
                // machine must tolerate repeated events.
                walkStateMachine.InvokeStateEvent("StartMoving");
            }
            else if (horizontalInput == 0 && verticalInput == 0)
            {
                walkStateMachine.InvokeStateEvent("EndMoving");
            }

            if (jumpButton)
            {
                jumpStateMachine.InvokeStateEvent("StartJumping");
                // Cleared after sending so one press produces one event.
                jumpButton = false;
            }

            if (dashButton)
            {
                // Dash events go to the jump state machine, which GetStateMachine also returns for
                // EndDashing.
                jumpStateMachine.InvokeStateEvent("StartDashing");
                dashButton = false;
            }
        }

        // Returns the input values as a Tuple.
        public Tuple<float, float> GetInput()
        {
            // A new tuple each call; callers reading both items call this twice.
            return new(horizontalInput, verticalInput);
        }

        // Set the horizontal movement input.
        protected void SetXMovement(float value)
        {
            horizontalInput = value;
        }

        // Set the vertical movement input.
        protected void SetZMovement(float value)
        {
            verticalInput = value;
        }

        // Returns the jump state machine.
        public Mn_StateMachine GetStateMachine()
        {
            return jumpStateMachine;
        }

        protected void JumpButtonPressed()
        {
            jumpButton = true;
        }

        protected void DashButtonPressed()
        {
            dashButton = true;
        }
    }
}
