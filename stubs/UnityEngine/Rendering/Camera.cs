// Stand-in of the Unity engine API: Camera (nothing is rendered): Camera.main and the screen/world point mapping.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera, active in the hierarchy, tagged MainCamera.</summary>
        public static Camera main => Object.FindAll(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>Pixels (z = distance in front of the camera) from a world point.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = transform.InverseTransformPoint(position);
            float half = HalfHeightAt(v.z);
            return new Vector3((v.x / (half * aspect) + 1f) * 0.5f * Screen.width, (v.y / half + 1f) * 0.5f * Screen.height, v.z);
        }

        /// <summary>The world point at screen pixels (x, y) and distance z in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float half = HalfHeightAt(position.z);
            float x = (position.x / Screen.width * 2f - 1f) * half * aspect, y = (position.y / Screen.height * 2f - 1f) * half;
            return transform.TransformPoint(new Vector3(x, y, position.z));
        }

        float HalfHeightAt(float depth) => orthographic ? orthographicSize : depth * (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
