// Stand-in of the Unity engine API: Cursor and CursorMode (only what the toolkit calls).
namespace UnityEngine
{
    public enum CursorMode { Auto = 0 }

    public static class Cursor
    {
        static Cursor() => EngineLoop.Resetting += () => { visible = true; SetCursor(null, default, CursorMode.Auto); };

        public static bool visible { get; set; } = true;

        /// <summary>Stand-in only: what the last SetCursor call set (null texture = the system cursor).</summary>
        public static Texture2D texture { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => Cursor.texture = texture;
    }
}
