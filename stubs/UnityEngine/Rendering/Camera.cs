// Stand-in of the Unity engine API: Camera (nothing is rendered): Camera.main and its clip plane; QualitySettings.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera, active in the hierarchy, tagged MainCamera.</summary>
        public static Camera main => Object.FindAll(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public float nearClipPlane { get; set; } = 0.3f;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
