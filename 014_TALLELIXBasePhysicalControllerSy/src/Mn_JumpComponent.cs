using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.Base.PhysicalControllerSystem
{
    // This class manages the jump mechanics for a component.
    public class Mn_JumpComponent : MonoBehaviour
    {
        [SerializeField] private float jumpForce = 7f; // The force applied during a jump.
        [SerializeField] private int maxJumps = 2; // The maximum number of jumps allowed.
        [SerializeField] private float jumpCooldown = 0.5f; // The cooldown time between jumps.

        private int currentJumps = 0; // The current number of jumps made.
        private bool canJump = true; // Flag indicating whether the component can jump.

        [SerializeField] private Rigidbody rb; // The Rigidbody component used for physics simulation.
        [SerializeField] private List<string> objectsNamesTagsCanJumpOn;

        [SerializeField] private UnityEvent startJumpSuccess = new UnityEvent();
        [SerializeField] private UnityEvent startJumpFail = new UnityEvent();
        [SerializeField] private UnityEvent touchFloor = new UnityEvent();

        // Triggers a jump action based on certain conditions.
        public void TriggerJump()
        {
            // A jump succeeds only while no cooldown is running and fewer than maxJumps have been
            // made; with maxJumps 2, a third press before ResetJumps fails.
            if (canJump && EnoughJumps())
            {
                // The count rises on success, before listeners run; nothing here applies force or
                // starts the cooldown, so startJumpSuccess listeners must call Jump and
                // StartJumpCooldown.
                currentJumps++;

                startJumpSuccess.Invoke();
            }
            else
            {
                startJumpFail.Invoke();
            }
        }

        public void OnCollisionHandler(Collision collision)
        {
            // Matches on the tag only, not the object name; an empty list means no collision ever
            // counts as floor.
            if (objectsNamesTagsCanJumpOn.Contains(collision.gameObject.tag))
            {
                // Only raises the event; the jump count is cleared only when a listener calls
                // ResetJumps.
                TriggerTouchFloor();
            }
        }

        private void TriggerTouchFloor()
        {
            touchFloor.Invoke();
        }

        // Performs the actual jump action by applying an upward force to the Rigidbody.
        public void Jump()
        {
            // Impulse applies jumpForce at once as a velocity change scaled by mass; the Vector2
            // widens to a Vector3 with z = 0.
            rb.AddForce(new Vector2(0f, jumpForce), ForceMode.Impulse);
        }

        // Starts the jump cooldown process.
        public void StartJumpCooldown()
        {
            StartCoroutine(JumpCooldown());
        }

        // Coroutine that handles the jump cooldown duration.
        public IEnumerator JumpCooldown()
        {
            // Blocks TriggerJump until the wait ends, independent of the remaining jump count.
            canJump = false;
            yield return new WaitForSeconds(jumpCooldown);
            canJump = true;
        }

        // Checks if the component has made enough jumps.
        private bool EnoughJumps()
        {
            return currentJumps < maxJumps;
        }

        // Resets the number of jumps made to zero.
        public void ResetJumps()
        {
            currentJumps = 0;
        }
    }
}
