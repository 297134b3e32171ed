/*
 * Drives a timed rotation. StartRotating has the subclass capture its start and target poses,
 * fires onStartRotating, then runs a coroutine that maps elapsed time through speedCurve each
 * frame and hands the result to ApplyRotation. When time runs out, the coroutine either starts
 * another cycle or clears its handle and fires onEndRotating. StopRotating ends a running cycle
 * early and fires the same event. Starting again stops any previous run.
 */
using System.Collections;
using TALLELIX.ComponentModule.GenericComponent;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.ComponentModule.RotationComponent
{
    public abstract class Mn_RotationComponent : Mn_TALLELIXComponent
    {
        [SerializeField] private bool TriggerRotationOnStart = false;

        [SerializeField] protected AnimationCurve speedCurve = AnimationCurve.Linear(0, 0, 1, 1);
        [SerializeField] protected float rotationDuration = 1.0f;
        [SerializeField] public bool continuosRotation = false;
        
        [SerializeField] public UnityEvent onStartRotating; 
        [SerializeField] public UnityEvent onEndRotating; 

        /// <summary>
        /// Holds the handle to the running cycle, and null means idle. StopRotating relies on this
        /// so that onEndRotating fires only once.
        /// </summary>
        private Coroutine rotationCoroutine;
        
        protected abstract void InitializeRotation();
        
        protected abstract void ApplyRotation(float curveValue);
        
        void Start()
        {
            if (TriggerRotationOnStart)
                StartRotating();
        }

        public void StartRotating()
        {
            // This runs before the old coroutine is stopped, so a restart partway through a cycle
            // takes the partly rotated pose as its new start.
            InitializeRotation();
            
            onStartRotating.Invoke();

            if (debugMode)
            {
                Debug.Log("onStartRotating invoked");
            }

            if (rotationCoroutine != null)
            {
                StopCoroutine(rotationCoroutine);
            }

            rotationCoroutine = StartCoroutine(RotateObjectCoroutine());
        }
        
        public void StopRotating()
        {
            if (rotationCoroutine != null)
            {
                StopCoroutine(rotationCoroutine);
                rotationCoroutine = null;
                
                onEndRotating.Invoke();

                if (debugMode)
                {
                    Debug.Log("onEndRotating invoked");
                }
            }
        }

        private IEnumerator RotateObjectCoroutine()
        {
            float elapsedTime = 0f;
            while (elapsedTime < rotationDuration)
            {
                elapsedTime += Time.deltaTime;

                // The clamp keeps t at 1 on the final frame when deltaTime overshoots. For
                // example, a duration of 1 with elapsed 1.02 gives t = 1, so the curve is
                // evaluated at its end.
                float t = Mathf.Clamp01(elapsedTime / rotationDuration);
                float curveValue = speedCurve.Evaluate(t);
                ApplyRotation(curveValue);

                yield return null;
            }
            
            if (continuosRotation)
            {
                // Each cycle re-reads the current rotation as its start, so rotations add up cycle
                // after cycle. With zero duration one frame passes before each restart.
                if (rotationDuration <= 0f)
                {
                    yield return null;
                }
                // Every restart fires onStartRotating again. onEndRotating never fires between
                // cycles, only through StopRotating.
                StartRotating();
            }
            else
            {
                rotationCoroutine = null;
                onEndRotating.Invoke();
                
                if (debugMode)
                {
                    Debug.Log("onEndRotating invoked");
                }
            }
        }
    }
}
