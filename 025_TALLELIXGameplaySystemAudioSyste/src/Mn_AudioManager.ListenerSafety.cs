/*
 * Gives spatial code a listener transform, preferring an assigned listener and otherwise searching
 * the scene at most about once per second, and warns when the scene holds more than one
 * AudioListener.
 */
using UnityEngine;

namespace TALLELIX.GameplaySystem.AudioSystem
{
    public partial class Mn_AudioManager
    {
        #region Listener Safety (Spatial)

        /// <summary>
        /// When this is assigned in the inspector, GetListenerTransformSafe returns it without any
        /// scene search.
        /// </summary>
        [SerializeField] 
        private AudioListener explicitListener;

        private Transform _cachedListenerTr;
        private float _nextListenerRefreshTime;

        public Transform GetListenerTransformSafe()
        {
            if (explicitListener != null)
                return explicitListener.transform;

            // Cache refresh to avoid per-frame FindObjectOfType.
            if (_cachedListenerTr == null || Time.unscaledTime >= _nextListenerRefreshTime)
            {
                // Unscaled time keeps the one-second refresh going while timeScale is 0. A
                // destroyed cached listener compares equal to null under Unity's equality, which
                // forces a new search at once.
                _nextListenerRefreshTime = Time.unscaledTime + 1f;
                var found = FindObjectOfType<AudioListener>();
                _cachedListenerTr = found != null ? found.transform : null;
            }

            return _cachedListenerTr;
        }

        /// <summary>
        /// TALLELIX recommended:
        /// - Camera has AudioListener (primary).
        /// - Other AudioListeners should generally be removed to avoid conflicts.
        /// </summary>
        private void ValidateAudioListeners()
        {
            if (!warnIfMultipleAudioListeners)
                return;

            // The true argument includes inactive objects, so a disabled listener also counts
            // toward the warning. Nothing is removed; the method only warns.
            var listeners = FindObjectsOfType<AudioListener>(true);
            if (listeners != null && listeners.Length > 1)
            {
                Debug.LogWarning(
                    $"[Mn_AudioManager] Multiple AudioListeners found ({listeners.Length}). " +
                    "Best practice: only the camera has one.",
                    this);
            }
        }
        #endregion
    }
}
