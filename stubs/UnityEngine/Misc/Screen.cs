// Stand-in of the Unity engine API: Screen and ScreenOrientation (only what the toolkit calls).
namespace UnityEngine
{
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4 }

    public static class Screen
    {
        static Screen() => EngineLoop.Resetting += () => { width = 1920; height = 1080; orientation = ScreenOrientation.LandscapeLeft; };

        /// <summary>Stand-in-only setter: the host sets the window size.</summary>
        public static int width { get; set; } = 1920;
        /// <summary>Stand-in-only setter: the host sets the window size.</summary>
        public static int height { get; set; } = 1080;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }
}
