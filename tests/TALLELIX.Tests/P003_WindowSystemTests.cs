/*
 * Checks that the open-scene button loads a scene by its build-list name, so that it becomes the
 * active scene and sceneLoaded is raised exactly once.
 */
using System.Collections.Generic;
using TALLELIX.UiModule.WindowSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace TALLELIX.Tests
{
    public class P003_WindowSystemTests : EngineTest
    {
        [Fact]
        public void OpenScene_LoadsTheNamedScene()
        {
            SceneManager.SetBuildScenes("Menu", "Level2");
            var loaded = new List<string>();
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onLoaded = (s, m) => loaded.Add(s.name);
            SceneManager.sceneLoaded += onLoaded;
            // The handler is removed in finally because sceneLoaded is static and would otherwise
            // keep recording loads in later tests.
            try
            {
                var button = Host.Add<Mn_OpenSceneButton>();
                button.gameObject.SetActive(true);
                button.OpenScene("Level2");
            }
            finally { SceneManager.sceneLoaded -= onLoaded; }
            Assert.Equal("Level2", SceneManager.GetActiveScene().name);
            Assert.Equal(new[] { "Level2" }, loaded);
        }
    }
}
