using UnityEngine;

namespace TALLELIX.GameplaySystem.AudioSystem
{
    /// <summary>
    /// Attach this to any GameObject containing Colliders that may occlude audio.
    /// Use an aggregated collider root (child pieces can still add this component if needed).
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class Mn_AudioOccluder : MonoBehaviour
    {
        [Range(0f, 1f)]
        [SerializeField] private float occlusion = 0.6f;

        /// <summary>
        /// Normalized amount of audio blockage in the range [0, 1]. 0 is no effect. 1 is full block.
        /// </summary>
        public float Occlusion
        {
            // Clamped again because the Range attribute only limits the Inspector slider; values
            // set through serialized data or scripts can still fall outside [0, 1].
            get => Mathf.Clamp01(occlusion);
        }

        /// <summary>
        /// Gain factor to apply to volume based on current occlusion amount.
        /// </summary>
        public float GetGainFactor()
        {
            // Inverse of Occlusion, so 0.6 gives 0.4 volume and full occlusion gives 0.
            return 1f - Mathf.Clamp01(occlusion);
        }
    }
}
