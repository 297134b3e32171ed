using TALLELIX.DesignPattern.Singleton;
using UnityEngine;

namespace TALLELIX.GameplaySystems.LoadingSystem
{
    /// <summary>
    /// Shows a loading object while a long process runs: StartLoading shows it, EndLoading hides it.
    /// </summary>
    public class Mn_LoadingManager : Mn_Singleton<Mn_LoadingManager>
    {
        [Header("Loading UI")]
        [Tooltip("The object shown while something is loading.")]
        [SerializeField] private GameObject loadingObject;

        /// <summary>
        /// Shows the loading object.
        /// </summary>
        public void StartLoading()
        {
            if (loadingObject != null) loadingObject.SetActive(true);
        }

        /// <summary>
        /// Hides the loading object.
        /// </summary>
        public void EndLoading()
        {
            if (loadingObject != null) loadingObject.SetActive(false);
        }
    }
}
