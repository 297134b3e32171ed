// Stand-in of the Unity engine API: SpriteRenderer (colour as plain state; nothing is drawn).
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }
}
