// Stand-in of the Unity engine API: TextAnchor.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, MiddleCenter = 4 }
}
