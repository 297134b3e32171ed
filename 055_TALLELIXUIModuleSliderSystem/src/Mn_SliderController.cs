/*
 * Moves a Unity Slider toward a clamped target value, either instantly, at a fixed rate per
 * second, or over a fixed duration. Awake caches the slider's range and value. The min and max
 * setters write the range back to the slider and re-clamp the target. UpdateSliderToValue stops
 * any running animation, raises the start event and runs one of two coroutines, each of which
 * raises the end event when it finishes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace TALLELIX.UIModule.SliderSystem
{
    [RequireComponent(typeof(Slider))]
    public class Mn_SliderController : MonoBehaviour
    {
        [SerializeField] public bool debugMode = false;


        [SerializeField] private Slider slider;
        [SerializeField] public E_UpdateMode updateMode = E_UpdateMode.Speed;
        [SerializeField] public float speed = 1f;
        [SerializeField] public float totalTime = 1f;
        [SerializeField] public bool instantSetMode = false;

        public UnityEvent onStartSliderValueChanged;
        public UnityEvent onEndSliderValueChanged;

        private float _minValue;
        private float _maxValue;
        private float _currentValue;

        private void Awake()
        {
            if(slider == null)
            {
                slider = GetComponent<Slider>();
            }

            // These cached copies are only refreshed through the properties, so later edits made
            // directly on the slider are not seen here.
            _minValue = slider.minValue;
            _maxValue = slider.maxValue;
            _currentValue = slider.value;
        }

        public float minValue
        {
            get => _minValue;
            set
            {
                _minValue = value;
                UpdateSliderMinMax();
            }
        }


        public float maxValue
        {
            get => _maxValue;
            set
            {
                _maxValue = value;
                UpdateSliderMinMax();
            }
        }


        public float currentValue
        {
            get => _currentValue;
            // Clamping uses the cached range, so the target always stays within the limits last
            // set through the properties.
            set => _currentValue = Mathf.Clamp(value, minValue, maxValue);
        }

        public void UpdateSliderToValue(float newTargetValue)
        {
            currentValue = Mathf.Clamp(newTargetValue, minValue, maxValue);

            // Instant mode returns before the events, so neither the start nor the end event
            // fires.
            if (instantSetMode)
            {
                slider.value = currentValue;
                return;
            }

            // A restarted animation begins from wherever the slider is now, and the interrupted
            // run never raises its end event.
            StopAllCoroutines();

            if (debugMode)
            {
                Debug.Log("Slider Start Value Changed");
            }

            onStartSliderValueChanged?.Invoke();

            if (updateMode == E_UpdateMode.Speed)
            {
                StartCoroutine(UpdateSliderBySpeed());
            }
            else if (updateMode == E_UpdateMode.Time)
            {
                StartCoroutine(UpdateSliderByTime());
            }
        }

        private IEnumerator UpdateSliderBySpeed()
        {
            float value = slider.value;
            // currentValue is read again each frame, so changing the target mid-run redirects the
            // motion.
            while (!Mathf.Approximately(value, currentValue))
            {
                // speed is units per second. For example, speed 2 at a deltaTime of 0.02 moves
                // 0.04 per frame, so going from 0 to 1 takes 25 frames.
                value = Mathf.MoveTowards(value, currentValue, speed * Time.deltaTime);
                slider.value = value;
                yield return null;
            }

            if (debugMode)
            {
                Debug.Log("Slider End Value Changed");
            }

            onEndSliderValueChanged?.Invoke();
        }

        private IEnumerator UpdateSliderByTime()
        {
            float startValue = slider.value;
            float elapsedTime = 0;

            while (elapsedTime < totalTime)
            {
                elapsedTime += Time.deltaTime;
                // With totalTime 1 and elapsedTime 0.5, the slider sits halfway. Lerp clamps the
                // fraction at 1 on the last, overshooting frame.
                slider.value = Mathf.Lerp(startValue, currentValue, elapsedTime / totalTime);
                yield return null;
            }
            slider.value = currentValue;

            if (debugMode)
            {
                Debug.Log("Slider End Value Changed");
            }
            onEndSliderValueChanged?.Invoke();
        }

        private void UpdateSliderMinMax()
        {
            if (slider != null)
            {
                slider.minValue = minValue;
                slider.maxValue = maxValue;
                // Keeps the target inside the new range so the next animation cannot aim outside
                // it.
                currentValue = Mathf.Clamp(currentValue, minValue, maxValue); // Ensure current value is still within the new range
            }
        }
    }

    public enum E_UpdateMode
    {
        Speed,
        Time
    }
}
