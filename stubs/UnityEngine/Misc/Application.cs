// Stand-in of the Unity engine API: Application and RuntimePlatform (only what the toolkit calls).
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer = 2, WindowsEditor = 7, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        static Application() => EngineLoop.Resetting += () => { platform = RuntimePlatform.WindowsPlayer; targetFrameRate = -1; };

        /// <summary>WindowsPlayer (the toolkit's own target) unless the host sets another (stand-in-only setter).</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Root of the folders below: env var UNITY_PERSISTENT_DATA_PATH, else TALLELIX-unity in the system temp dir.</summary>
        static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                return string.IsNullOrEmpty(root) ? Path.Combine(Path.GetTempPath(), "TALLELIX-unity") : root;
            }
        }

        static string Folder(params string[] parts)
        {
            string path = Path.Combine(Root, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path;
        }

        public static string persistentDataPath => Folder("PersistentData");
        public static string dataPath => Folder("Data");
        public static string streamingAssetsPath => Folder("Data", "StreamingAssets");

        /// <summary>True when the scene is in the stand-in's build settings (SceneManager.SetBuildScenes).</summary>
        public static bool CanStreamedLevelBeLoaded(string levelName) => SceneManager.BuildIndexOf(levelName) >= 0;
    }
}
