using UnityEngine;

namespace TALLELIX.DesignPattern.Singleton
{
    /// <summary>
    /// Base of the toolkit's managers: the instance that woke up last is reachable through Instance.
    /// </summary>
    /// <typeparam name="T">The manager type itself.</typeparam>
    public abstract class Mn_Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        /// <summary>
        /// The live instance, or null when there is none (or it was destroyed).
        /// </summary>
        public static T Instance { get; private set; }

        /// <summary>
        /// Registers this component as the instance; subclasses call base.Awake() first.
        /// </summary>
        protected virtual void Awake()
        {
            Instance = this as T;
        }
    }
}
