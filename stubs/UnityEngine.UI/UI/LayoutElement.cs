// Stand-in of Unity's UI package: LayoutElement as plain state (there are no layout groups in the stand-in).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [ExecuteAlways]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] bool m_IgnoreLayout;

        public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
    }
}
