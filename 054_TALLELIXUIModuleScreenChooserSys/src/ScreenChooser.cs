using System.Collections;
using UnityEngine;               // Core Unity Engine API
using UnityEngine.Events;       // UnityEvent support for Inspector-bound callbacks

namespace TALLELIX.UIModule.ScreenChooserSystem
{
    /// <summary>
    /// The ScreenChooser class monitors screen orientation changes and can trigger both logical (portrait/landscape)
    /// and visual (based on height > width) events. It supports continuous or change-only triggers and uses UnityEvents for hooks.
    /// </summary>
    public class ScreenChooser : MonoBehaviour
    {
        /// <summary>
        /// Events for logical screen orientations (based on Screen.orientation).
        /// </summary>
        [Header("Logical Orientation Events")]
        public UnityEvent OnPortrait;
        public UnityEvent OnPortraitUpsideDown;
        public UnityEvent OnLandscapeLeft;
        public UnityEvent OnLandscapeRight;

        /// <summary>
        /// Events for visual orientations based on height vs width (true portrait or landscape).
        /// </summary>
        [Space(10), Header("Visual Orientation Events (based on width vs height)")]
        public UnityEvent OnVisualPortrait;
        public UnityEvent OnVisualLandscape;

        /// <summary>
        /// Whether to invoke events continuously or only when orientation changes.
        /// </summary>
        [Space(10), Header("Settings"), Tooltip("If true, events will be invoked continuously. If false, only when orientation changes.")]
        public bool continuousUpdate = false;

        private ScreenOrientation lastOrientation;
        private bool isPortraitVisual;
        private bool started;

        private void OnEnable()
        {
            // Resume polling after the object is reactivated; the first run is started from Start.
            if (started)
                StartCoroutine(CheckOrientation());
        }

        private void Start()
        {
            // Start fires both events once for the initial state, so listeners get a layout before
            // any change is seen.
            lastOrientation = Screen.orientation;
            UpdateVisualState();
            InvokeEventForOrientation(lastOrientation);
            InvokeVisualOrientation();

            started = true;
            StartCoroutine(CheckOrientation());
        }

        /// <summary>
        /// Coroutine that periodically checks for orientation changes.
        /// </summary>
        private IEnumerator CheckOrientation()
        {
            while (true)
            {
                ScreenOrientation currentOrientation = Screen.orientation;
                bool orientationChanged = currentOrientation != lastOrientation;
                bool visualChanged = (Screen.height > Screen.width) != isPortraitVisual;

                // With continuousUpdate true, both the logical and the visual event fire every 0.2
                // seconds even when nothing changed, so listeners must tolerate repeated calls.
                if (orientationChanged || continuousUpdate)
                {
                    UpdateVisualState();
                    InvokeEventForOrientation(currentOrientation);
                    InvokeVisualOrientation();
                }
                else if (visualChanged)
                {
                    UpdateVisualState();
                    InvokeVisualOrientation();
                }

                // lastOrientation is updated only on a real change, so with continuousUpdate on, a
                // rotation is still detected against the previous value rather than being masked
                // by the repeated invocations.
                if (orientationChanged)
                {
                    lastOrientation = currentOrientation;
                }

                // Polling every 0.2 seconds means a rotation may be reported up to about that long
                // after it happens; the loop ends only when the coroutine is stopped or the object
                // is disabled or destroyed.
                yield return new WaitForSeconds(0.2f);
            }
        }

        private void UpdateVisualState()
        {
            // A square screen (height equal to width) counts as landscape, since only a strictly
            // greater height is portrait.
            isPortraitVisual = Screen.height > Screen.width;
        }

        private void InvokeVisualOrientation()
        {
            if (isPortraitVisual)
                OnVisualPortrait?.Invoke();
            else
                OnVisualLandscape?.Invoke();
        }

        /// <summary>
        /// Invokes the Unity event corresponding to the given logical orientation.
        /// </summary>
        private void InvokeEventForOrientation(ScreenOrientation orientation)
        {
            // Any orientation other than these four, such as AutoRotation or Unknown, invokes no
            // logical event, though the visual event still fires.
            switch (orientation)
            {
                case ScreenOrientation.Portrait:
                    OnPortrait?.Invoke();
                    break;
                case ScreenOrientation.PortraitUpsideDown:
                    OnPortraitUpsideDown?.Invoke();
                    break;
                case ScreenOrientation.LandscapeLeft:
                    OnLandscapeLeft?.Invoke();
                    break;
                case ScreenOrientation.LandscapeRight:
                    OnLandscapeRight?.Invoke();
                    break;
            }
        }
    }
}
