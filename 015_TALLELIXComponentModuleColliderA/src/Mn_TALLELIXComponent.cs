using UnityEngine;

namespace TALLELIX.ComponentModule.GenericComponent
{
    /// <summary>
    /// Base of the toolkit's gameplay components: an Owner GameObject that the component acts on
    /// and a debugMode switch for their logs.
    /// </summary>
    public class Mn_TALLELIXComponent : MonoBehaviour
    {
        [SerializeField] protected bool debugMode;

        /// <summary>
        /// The GameObject the component moves, rotates or resizes; left empty, it is this GameObject.
        /// </summary>
        [SerializeField] private GameObject owner;

        public GameObject Owner => owner;

        /// <summary>
        /// Fills Owner with this GameObject when none is set; subclasses call base.Awake() first.
        /// </summary>
        protected virtual void Awake()
        {
            if (owner == null) owner = gameObject;
        }

        /// <summary>
        /// Inspector edits in the editor; subclasses call base.OnValidate() first.
        /// </summary>
        protected virtual void OnValidate()
        {
            if (owner == null) owner = gameObject;
        }
    }
}
