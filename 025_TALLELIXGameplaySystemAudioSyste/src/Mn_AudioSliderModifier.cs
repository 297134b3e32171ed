/*
 * Keeps a UI Slider and one channel's volume in Mn_AudioManager in step in both directions. User
 * changes flow from slider.onValueChanged through OnChangeAudioVolume into SetChannelVolume, and
 * optionally into the AudioEvents.VolumeChange broadcast. In the other direction, Update polls
 * GetVolume on an interval and writes the result to the slider without notification, so external
 * changes appear without being echoed back. Pointer down and up bracket a drag: polling pauses
 * while the pointer is held, and release forces a resync.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace TALLELIX.GameplaySystem.AudioSystem
{
    [DisallowMultipleComponent]
    public class Mn_AudioSliderModifier : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [Header("Settings")]
        [SerializeField] private E_AudioChannelType audioChannelType;

        [Tooltip("How often the slider checks external volume changes (seconds).")]
        [SerializeField, Range(0.05f, 1f)]
        private float pollInterval = 0.2f;

        [Tooltip("If null, will try to auto-find a Slider on this GameObject or children.")]
        [SerializeField] private Slider slider;

        [Tooltip("If true, automatically binds slider.onValueChanged to this component at runtime.")]
        [SerializeField] private bool autoBindOnEnable = true;

        [Tooltip("Optional: keep broadcasting the legacy event too.")]
        [SerializeField] private bool alsoInvokeAudioEvents = true;

        /// <summary>
        /// True between OnPointerDown and OnPointerUp; Update skips polling meanwhile so the slider
        /// is not moved under the user's pointer.
        /// </summary>
        private bool _isUserDragging;
        /// <summary>
        /// Raised only while RefreshSliderFromManager writes the slider, so OnChangeAudioVolume
        /// ignores any callback caused by that write.
        /// </summary>
        private bool _isApplyingProgrammatically;
        /// <summary>
        /// Next Time.unscaledTime at which Update may poll; unscaled time keeps polling going while
        /// Time.timeScale is 0.
        /// </summary>
        private float _nextPollTime;

        /// <summary>
        /// Tolerance for a non-forced refresh: with the slider at 0.5 and the manager at 0.5003,
        /// the gap of 0.0003 is within it and nothing is written, but 0.52 would be written.
        /// </summary>
        private const float EPS = 0.0005f;

        private void Awake()
        {
            EnsureSliderRef();
        }

        private void OnEnable()
        {
            EnsureSliderRef();

            if (slider != null)
            {
                // Ensure range is sane
                if (slider.minValue != 0f) slider.minValue = 0f;
                if (slider.maxValue != 1f) slider.maxValue = 1f;

                if (autoBindOnEnable)
                {
                    // Avoid double-subscribing
                    slider.onValueChanged.RemoveListener(OnSliderValueChanged_Internal);
                    slider.onValueChanged.AddListener(OnSliderValueChanged_Internal);
                }
            }

            // Immediately sync UI to manager value
            RefreshSliderFromManager(force: true);

            // Schedules the first poll one interval after the forced refresh just done.
            _nextPollTime = Time.unscaledTime + pollInterval;
        }

        private void OnDisable()
        {
            if (slider != null && autoBindOnEnable)
                slider.onValueChanged.RemoveListener(OnSliderValueChanged_Internal);
        }

        private void Update()
        {
            if (slider == null) return;

            // Don’t fight the user while dragging
            if (_isUserDragging) return;

            if (Time.unscaledTime < _nextPollTime) return;
            _nextPollTime = Time.unscaledTime + pollInterval;

            RefreshSliderFromManager(force: false);
        }

        // public so you can call it from Event Trigger if needed
        public void OnChangeAudioVolume(float value)
        {
            // A disabled component ignores volume changes, so a slider still wired to this handler
            // cannot alter the channel while it is off.
            if (!isActiveAndEnabled) return;

            // Values from Event Triggers outside 0..1 are clamped; for example, 1.3 becomes 1.
            value = Mathf.Clamp01(value);

            // Ignore only internal programmatic sync (NOT user drag)
            if (_isApplyingProgrammatically) return;

            // The manager call and the broadcast share one try block, so an exception from the
            // manager also skips the VolumeChange event. It is logged as a warning instead of
            // escaping the UI callback.
            try
            {
                // Apply to manager
                if (Mn_AudioManager.Instance != null)
                    Mn_AudioManager.Instance.SetChannelVolume(audioChannelType, value);

                // Keep legacy broadcast (optional)
                if (alsoInvokeAudioEvents)
                    AudioEvents.VolumeChange?.Invoke(value, audioChannelType);
            }
            catch (Exception e)
            {
                Debug.LogWarning(
                    $"[Mn_AudioSliderModifier] Failed to apply volume. {e.Message}",
                    this
                );
            }
        }

        // Recommended: smooth dragging (User drag prevents polling overwrite)
        public void OnPointerDown(PointerEventData eventData)
        {
            _isUserDragging = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _isUserDragging = false;
            // snap to actual value after dragging
            RefreshSliderFromManager(force: true);
        }

        private void OnSliderValueChanged_Internal(float value)
        {
            OnChangeAudioVolume(value);
        }

        private void RefreshSliderFromManager(bool force)
        {
            if (slider == null) return;
            if (Mn_AudioManager.Instance == null) return;

            float managerVol = Mathf.Clamp01(Mn_AudioManager.Instance.GetVolume(audioChannelType));

            // A forced refresh skips the tolerance check and always rewrites the slider.
            if (!force && Mathf.Abs(slider.value - managerVol) <= EPS)
                return;

            _isApplyingProgrammatically = true;
            // SetValueWithoutNotify does not raise onValueChanged, so syncing from the manager
            // does not feed the same value back into SetChannelVolume.
            slider.SetValueWithoutNotify(managerVol);
            _isApplyingProgrammatically = false;
        }

        private void EnsureSliderRef()
        {
            if (slider != null) return;

            // try siblings first, then children
            slider = GetComponent<Slider>();
            if (slider == null)
                slider = GetComponentInChildren<Slider>(includeInactive: true);

            if (slider == null)
            {
                Debug.LogWarning("[Mn_AudioSliderModifier] Missing Slider reference.", this);
            }
        }
    }
}
