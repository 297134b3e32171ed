// Stand-in of Unity's UI package: ScrollRect (normalized positions move the content's anchoredPosition within the viewport).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    [ExecuteAlways]
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }

        RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        /// <summary>
        /// Only the horizontal axis has a normalized position in this stub; Unity's ScrollRect also
        /// has verticalNormalizedPosition and normalizedPosition.
        /// </summary>
        public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }

        /// <summary>The view's rect and the content's bounds in the view's space; content smaller than the view is padded about its pivot.</summary>
        void Bounds(int axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize)
        {
            var v = viewRect.rect;
            viewMin = v.min[axis];
            viewSize = v.size[axis];
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            float lo = float.MaxValue, hi = float.MinValue;
            foreach (var c in corners)
            {
                float p = viewRect.InverseTransformPoint(c)[axis];
                lo = Mathf.Min(lo, p);
                hi = Mathf.Max(hi, p);
            }
            contentMin = lo;
            contentSize = hi - lo;
            float excess = viewSize - contentSize;
            if (excess > 0f)
            {
                contentMin -= excess * m_Content.pivot[axis];
                contentSize = viewSize;
            }
        }

        float GetNormalizedPosition(int axis)
        {
            if (m_Content == null) return 0f;
            Bounds(axis, out var viewMin, out var viewSize, out var contentMin, out var contentSize);
            if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize)) return viewMin > contentMin ? 1f : 0f;
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        /// <summary>
        /// Unity rebuilds layout before reading the bounds and raises onValueChanged from its
        /// LateUpdate after a move; this stub reads the bounds as they stand and has no such event.
        /// </summary>
        void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            Bounds(axis, out var viewMin, out var viewSize, out var contentMin, out var contentSize);
            float newMin = viewMin - value * (contentSize - viewSize);
            var pos = m_Content.anchoredPosition;
            float target = pos[axis] + newMin - contentMin;
            if (Mathf.Abs(pos[axis] - target) <= 0.01f) return;
            pos[axis] = target;
            m_Content.anchoredPosition = pos;
        }
    }
}
