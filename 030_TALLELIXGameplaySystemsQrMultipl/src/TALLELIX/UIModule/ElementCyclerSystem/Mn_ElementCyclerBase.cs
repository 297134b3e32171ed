using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.UIModule.ElementCyclerSystem
{
    /// <summary>
    /// Base of the cyclers: a list of elements named by identifiers, one of which is shown; the subclass decides how
    /// the element at an index is shown.
    /// </summary>
    public abstract class Mn_ElementCyclerBase : MonoBehaviour
    {
        /// <summary>
        /// Identifiers of the elements, in order; the element at the same index of the subclass belongs to each.
        /// </summary>
        [SerializeField] protected List<string> identifiers = new List<string>();

        protected int currentIndex;

        /// <summary>
        /// Shows the current element from the start, the first one until an identifier is set.
        /// </summary>
        protected virtual void Start()
        {
            if (identifiers.Count > 0) ShowElement(currentIndex);
        }

        /// <summary>
        /// Shows the element of the identifier; an unknown identifier leaves the current element.
        /// </summary>
        public void SetElementByIdentifier(string identifier)
        {
            int index = identifiers.IndexOf(identifier);
            if (index < 0) return;

            currentIndex = index;
            ShowElement(currentIndex);
        }

        /// <summary>
        /// The identifier of the element shown; empty when there is none.
        /// </summary>
        public string GetCurrentElementIdentifier()
        {
            return identifiers.Count > 0 ? identifiers[currentIndex] : "";
        }

        protected abstract void ShowElement(int index);
    }
}
