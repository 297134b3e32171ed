// Stand-in of Unity's UI package: Selectable, the base of the controls (interactable state; selection through OnSelect).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [ExecuteAlways]
    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        public virtual bool IsInteractable() => m_Interactable;

        public virtual void OnSelect(BaseEventData eventData) { }
    }
}
