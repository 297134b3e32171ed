/*
 * Moves the owner object toward a position that subclasses supply through CalculateTargetPosition,
 * stopping a set distance short of it. In instant mode Update snaps the owner to that stop point
 * each frame. Otherwise StartFollow records the starting gap and runs a coroutine that moves the
 * owner once per frame, either at a curve-scaled speed or along a curve over a fixed time. The
 * coroutine reads the target position once, clears movementCoroutine when it ends, and under
 * continuous following Update starts a new one when the gap reopens.
 */
using System.Collections;
using TALLELIX.ComponentModule.MovementComponent;
using UnityEngine;

namespace TALLELIX.ComponentModule.FollowSystem
{
    /// <summary>
    /// Speed scales the speed by how much of the gap is covered, while Distance maps the elapsed
    /// share of time onto the path.
    /// </summary>
    public enum CurveMode
    {
        Speed,
        Distance
    }

    public abstract class Mn_FollowComponent : Mn_MovementComponent
    {
        /// <summary>
        /// Slack added to distance in every arrival test, so the owner counts as arrived slightly
        /// before the exact stop point.
        /// </summary>
        [SerializeField] private float tolerance = 0.1f;
        [SerializeField] public CurveMode curveMode;
        [SerializeField] public AnimationCurve movementCurve = AnimationCurve.Linear(0, 1, 1, 1);
        /// <summary>
        /// Duration in seconds of a Distance-mode move.
        /// </summary>
        [SerializeField] private float time = 1;
        [SerializeField] private bool instantFollow;
        /// <summary>
        /// Gap to keep from the target, and the point where each move stops.
        /// </summary>
        [SerializeField] private float distance;
        [SerializeField] private bool startFollowingOnStart;
        [SerializeField] private bool continuousFollowing;
        private Coroutine movementCoroutine;
        /// <summary>
        /// Gap at the last StartFollow, used by Speed mode to turn the current gap into progress.
        /// </summary>
        private float initialDistance;

        private void Start()
        {
            if (startFollowingOnStart)
            {
                StartFollow();
            }
        }

        private void OnDisable()
        {
            // Unity stops the move on disable, so continuous following can start it again.
            movementCoroutine = null;
        }

        protected abstract Vector3 CalculateTargetPosition();

        protected override void Update()
        {
            Vector3 targetPosition= CalculateTargetPosition();
            float currentDistance = Vector3.Distance(Owner.transform.position, targetPosition);
            if (instantFollow)
            {
                // With distance 2 and tolerance 0.1, an owner 5 units away is moved to 2 units
                // away along the line, while one 2.05 away stays put.
                if (currentDistance > distance + tolerance)
                {
                    Vector3 directionToTarget = (targetPosition - Owner.transform.position).normalized;
                    Owner.transform.position = targetPosition - directionToTarget * distance;
                }
            }
            else
            {
                // Starts a move only if none is running, so each frame does not restart the
                // coroutine.
                if (continuousFollowing && movementCoroutine == null && currentDistance > distance + tolerance)
                {
                    StartFollow();
                }
            }
        }

        public void StartFollow()
        {
            // Stops any running move so only one coroutine moves the owner.
            if (movementCoroutine != null)
            {
                StopCoroutine(movementCoroutine);
            }

            Vector3 targetPosition=CalculateTargetPosition();
            initialDistance = Vector3.Distance(Owner.transform.position, targetPosition);
            movementCoroutine = StartCoroutine(MoveObjectCoroutine());
        }

        private IEnumerator MoveObjectCoroutine()
        {
            float startTime = Time.time;
            Vector3 startPosition = Owner.transform.position;
            // Read once, so a target that moves later is not followed until a new move starts.
            Vector3 targetPosition=CalculateTargetPosition();
            while (true)
            {
                Vector3 currentPosition = Owner.transform.position;
                float currentDistance = Vector3.Distance(currentPosition, targetPosition);

                // Instant mode snaps once and ends the move at once.
                if (instantFollow)
                {
                    if (currentDistance > distance + tolerance)
                    {
                        Vector3 directionToTarget = (targetPosition - currentPosition).normalized;
                        Owner.transform.position = targetPosition - directionToTarget * distance;
                    }

                    OnStopMoving?.Invoke();
                    if (debugMode)
                    {
                        Debug.Log("OnStopMoving invoked");
                    }

                    movementCoroutine = null;
                    yield break;
                }

                if (currentDistance > distance + tolerance)
                {
                    if (curveMode == CurveMode.Speed)
                    {
                        // With initialDistance 10, distance 2 and gap 6, progress is 1 - 4/8 =
                        // 0.5, and Lerp clamps it to the 0 to 1 range before the curve is read.
                        float t = Mathf.Lerp(0, 1, 1 - (currentDistance - distance) / (initialDistance - distance));
                        float adjustedSpeed = movementCurve.Evaluate(t) * speed;
                        Vector3 directionToTarget = (targetPosition - currentPosition).normalized;
                        var newPosition = currentPosition + directionToTarget * adjustedSpeed * Time.deltaTime;
                        // A step that would land within range ends the move exactly at the stop
                        // point instead of overshooting.
                        if (Vector3.Distance(newPosition, targetPosition) <= distance + tolerance)
                        {
                            Owner.transform.position = targetPosition - directionToTarget * distance;
                            OnStopMoving?.Invoke();
                            if (debugMode)
                            {
                                Debug.Log("OnStopMoving invoked");
                            }

                            movementCoroutine = null;
                            yield break;
                        }
                        else
                        {
                            Owner.transform.position = newPosition;
                        }
                    }
                    else if (curveMode == CurveMode.Distance)
                    {
                        // With time 2, one second in gives 0.5, and the value stays at 1 once time
                        // is up.
                        float elapsedTime = Mathf.Clamp01((Time.time - startTime) / time);
                        float t = movementCurve.Evaluate(elapsedTime);
                        Vector3 directionToTarget = (targetPosition - startPosition).normalized;
                        // Vector3.Lerp clamps t, so curve values above 1 do not pass the stop
                        // point.
                        Vector3 newPosition = Vector3.Lerp(startPosition, targetPosition - directionToTarget * distance, t);
                        if (t < 0)
                        {
                            // A negative curve value pulls the owner back behind its start, scaled
                            // by the current gap.
                            newPosition = startPosition - directionToTarget * Mathf.Abs(t) * currentDistance;
                        }
                    
                        // The move ends when the new position is within range or the time is up,
                        // and the owner is then placed on the stop point.
                        if (Vector3.Distance(newPosition, targetPosition) <= distance + tolerance || elapsedTime >= 1.0f)
                        {
                            Owner.transform.position = targetPosition - directionToTarget * distance;
                            OnStopMoving?.Invoke();
                            if (debugMode)
                            {
                                Debug.Log("OnStopMoving invoked");
                            }
                        
                            movementCoroutine = null;
                            yield break;
                        }
                        else
                        {
                            Owner.transform.position = newPosition;
                        }
                    }
                }
                else
                {
                    // Reached when the owner is already within range on this pass.
                    if (!continuousFollowing)
                    {
                        OnStopMoving?.Invoke();
                        if (debugMode)
                        {
                            Debug.Log("OnStopMoving invoked");
                        }

                        movementCoroutine = null;
                        yield break;
                    }
                    else
                    {
                        // Ends without OnStopMoving, and Update starts a new move once the gap
                        // grows past the limit.
                        movementCoroutine = null;
                        yield break;
                    }
                }

                // One step per frame.
                yield return null;
            }
        }
    }
}
