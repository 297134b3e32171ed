// Stand-in of the Unity engine API: Touch (only what the toolkit calls).
namespace UnityEngine
{
    public struct Touch
    {
        public Vector2 position { get; set; }
    }
}
