// Stand-in of the Unity engine API: SceneManager, Scene and LoadSceneMode (only what the toolkit calls).
// No scene files: loading records the active scene and raises sceneLoaded at once; no object is destroyed.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0 }

    public struct Scene
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }

        public string name { get; }
        public int buildIndex { get; }
        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        static readonly List<string> s_BuildScenes = new List<string>();
        static Scene s_Active;

        static SceneManager()
        {
            SetBuildScenes("SampleScene");
            EngineLoop.Resetting += () => SetBuildScenes("SampleScene");
        }

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Stand-in only: the scene names of the build settings, in build order (default and after EngineLoop.Reset:
        /// "SampleScene"); the first becomes the active scene.</summary>
        public static void SetBuildScenes(params string[] names)
        {
            s_BuildScenes.Clear();
            s_BuildScenes.AddRange(names);
            s_Active = names.Length > 0 ? new Scene(names[0], 0) : default;
        }

        internal static int BuildIndexOf(string name) => string.IsNullOrEmpty(name) ? -1 : s_BuildScenes.IndexOf(name);

        public static Scene GetActiveScene() => s_Active;

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            int index = BuildIndexOf(sceneName);
            if (index < 0) { Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded."); return; }
            Load(index, mode);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= s_BuildScenes.Count) { Debug.LogError($"Scene with build index: {sceneBuildIndex} couldn't be loaded because it has not been added to the build settings."); return; }
            Load(sceneBuildIndex, mode);
        }

        static void Load(int index, LoadSceneMode mode)
        {
            s_Active = new Scene(s_BuildScenes[index], index);
            sceneLoaded?.Invoke(s_Active, mode);
        }
    }
}
