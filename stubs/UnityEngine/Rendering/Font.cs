// Stand-in of the Unity engine API: Font by name only (no glyphs are rasterized).
namespace UnityEngine
{
    public class Font : Object { }
}
