// Stand-in of the Unity engine API: CanvasRenderer (nothing is drawn; Graphic keeps its mesh itself).
namespace UnityEngine
{
    [DisallowMultipleComponent]
    public sealed class CanvasRenderer : Component { }
}
