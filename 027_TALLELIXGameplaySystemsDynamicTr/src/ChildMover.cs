/*
 * Moves its GameObject along Z toward targetZ. StartMovement fixes the destination from the
 * current X and Y, and each Update steps toward it until it snaps into place and stops.
 */
using UnityEngine;

namespace TALLELIX.GameplaySystems.DynamicTrackAudioSystem
{
    public class ChildMover : MonoBehaviour
    {
        private bool shouldMove = false;
        private Vector3 targetPosition;

        public float targetZ = 5f; // Posizione finale Z
        public float moveSpeed = 2f;

        public void StartMovement()
        {
            // targetZ is read only here, so changing it during a move has no effect until the next
            // StartMovement.
            targetPosition = new Vector3(transform.position.x, transform.position.y, targetZ);
            shouldMove = true;
        }
        void Update()
        {
            if (shouldMove)
            {
                // moveSpeed is in units per second, and a SetSpeed call takes effect on the next
                // frame even mid-move.
                transform.position = Vector3.MoveTowards(transform.position, targetPosition, moveSpeed * Time.deltaTime);
                if (Vector3.Distance(transform.position, targetPosition) < 0.01f)
                {
                    transform.position = targetPosition;
                    shouldMove = false;
                }
            }
        }

        public void SetSpeed(float newSpeed)
        {
            moveSpeed = newSpeed;
        }



    }
}
