/*
 * Loads the named scene, replacing the currently loaded scenes, when OpenScene is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
namespace TALLELIX.UiModule.WindowSystem
{
    public class Mn_OpenSceneButton : MonoBehaviour
    {
        public void OpenScene(string sceneName)
        {
            SceneManager.LoadScene(sceneName); //最简单点
        }
    }
}
