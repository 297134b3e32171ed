/*
 * Moves the owner every frame along a direction vector at a speed, and reports changes through
 * Unity events. The setters fire their event only when the value actually changes, and the speed
 * helpers go through SetSpeed so they fire it too. Start and stop events come from comparing this
 * frame's speed with the previous frame's. The pause interface freezes movement, and on resume it
 * restores the speed remembered at pause time.
 */
using TALLELIX.ComponentModule.GenericComponent;
using TALLELIX.GameplaySystems.PauseSystem;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.ComponentModule.MovementComponent
{
    public class Mn_MovementComponent : Mn_TALLELIXComponent, IPausable
    {
        [SerializeField] protected float speed = 5f;
        
        /// <summary>
        /// Not normalized: its length scales the step, so (2,0,0) moves twice as fast as (1,0,0) at
        /// the same speed.
        /// </summary>
        [SerializeField] protected Vector3 direction = new Vector3(0f, 0f, 0f);
        
        public UnityEvent<float> OnSpeedChange;
        public UnityEvent<Vector3> OnDirectionChange;
        public UnityEvent OnStartMoving;
        public UnityEvent OnStopMoving;

        protected float lastSpeed;
        protected bool isPaused;
        private bool wasMoving = false;

        protected override void Awake()
        {
            base.Awake();
            lastSpeed = speed;
        }

        protected virtual void Update()
        {
            // While paused, neither Move nor the start/stop check runs, so wasMoving keeps its
            // value from before the pause.
            if (isPaused)
            {
                return;
            }
            
            Move();
            
            // Check for movement start and stop
            bool isMoving = speed != 0f;
            // Moving is decided by speed alone, so a zero direction with nonzero speed still
            // counts as moving.
            if (isMoving && !wasMoving)
            {
                OnStartMoving?.Invoke();
                if (debugMode)
                {
                    Debug.Log("OnStartMoving invoked");
                }
            }
            else if (!isMoving && wasMoving)
            {
                OnStopMoving?.Invoke();
                if (debugMode)
                {
                    Debug.Log("OnStopMoving invoked");
                }
            }
            wasMoving = isMoving;
        }

        protected void Move()
        {
            // Frame-rate independent step: direction (1,0,0), speed 5 and deltaTime 0.02 add 0.1
            // to x.
            Owner.transform.position += direction * speed * Time.deltaTime;
        }

        public void SetSpeed(float newSpeed)
        {
            if (speed != newSpeed)
            {
                speed = newSpeed;
                OnSpeedChange?.Invoke(speed);
                if (debugMode)
                {
                    Debug.Log("OnSpeedChange invoked");
                }
            }
        }

        public float GetSpeed()
        {
            return speed;
        }
        

        public void SetDirection(Vector3 newDirection)
        {
            if (direction != newDirection)
            {
                direction = newDirection;
                OnDirectionChange?.Invoke(direction);
                if (debugMode)
                {
                    Debug.Log("OnDirectionChange invoked");
                }
            }
        }

        public void IncreaseSpeed(float amount)
        {
            SetSpeed(speed + amount);
            if (debugMode)
            {
                Debug.Log("IncreaseSpeed invoked");
            }
        }

        public void DecreaseSpeed(float amount)
        {
            SetSpeed(speed - amount);
            if (debugMode)
            {
                Debug.Log("DecreaseSpeed invoked");
            }
        }

        public void OnPause()
        {
            lastSpeed = speed;
            isPaused = true;
        }

        public void OnResume()
        {
            isPaused = false;
            // Any SetSpeed made while paused is undone here: speed returns to the value saved in
            // OnPause, and OnSpeedChange fires.
            if (!lastSpeed.Equals(speed))
                SetSpeed(lastSpeed);
        }
    }
}
