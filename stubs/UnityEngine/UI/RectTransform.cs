// Stand-in of the Unity engine API: RectTransform (rect computed from anchors, pivot, sizeDelta, anchoredPosition and the parent's rect).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchoredPosition;
        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_LastSize = new Vector2(float.NaN, float.NaN);
        bool m_Placing;

        RectTransform() { }

        public Vector2 anchorMin { get => m_AnchorMin; set { m_AnchorMin = value; Place(); } }
        public Vector2 anchorMax { get => m_AnchorMax; set { m_AnchorMax = value; Place(); } }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set { m_AnchoredPosition = value; Place(); } }
        public Vector2 sizeDelta { get => m_SizeDelta; set { m_SizeDelta = value; Place(); } }
        public Vector2 pivot { get => m_Pivot; set { m_Pivot = value; Place(); } }
        public Vector3 anchoredPosition3D
        {
            get => new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, localPosition.z);
            set { m_AnchoredPosition = value; Place(value.z); }
        }

        public Vector2 offsetMin
        {
            get => new Vector2(m_AnchoredPosition.x - m_SizeDelta.x * m_Pivot.x, m_AnchoredPosition.y - m_SizeDelta.y * m_Pivot.y);
            set
            {
                var o = value - offsetMin;
                m_SizeDelta -= o;
                m_AnchoredPosition += new Vector2(o.x * (1f - m_Pivot.x), o.y * (1f - m_Pivot.y));
                Place();
            }
        }
        public Vector2 offsetMax
        {
            get => new Vector2(m_AnchoredPosition.x + m_SizeDelta.x * (1f - m_Pivot.x), m_AnchoredPosition.y + m_SizeDelta.y * (1f - m_Pivot.y));
            set
            {
                var o = value - offsetMax;
                m_SizeDelta += o;
                m_AnchoredPosition += new Vector2(o.x * m_Pivot.x, o.y * m_Pivot.y);
                Place();
            }
        }

        /// <summary>The parent's rect, or none for a root (or a child of a plain Transform).</summary>
        Rect? ParentRect => m_Parent is RectTransform p ? p.rect : (Rect?)null;

        public Rect rect
        {
            get
            {
                var size = m_SizeDelta;
                // A root RectTransform, a Canvas's own one included, is sized by sizeDelta alone
                // here. Unity drives a screen-space Canvas's rect to the screen size divided by
                // its scale factor.
                if (ParentRect is Rect p)
                    size += new Vector2(p.width * (m_AnchorMax.x - m_AnchorMin.x), p.height * (m_AnchorMax.y - m_AnchorMin.y));
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>Where anchoredPosition (0,0) puts the pivot in the parent's space.</summary>
        Vector2 AnchorReference()
        {
            if (!(ParentRect is Rect p)) return Vector2.zero;
            return new Vector2(p.x + p.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
                               p.y + p.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
        }

        /// <summary>Puts localPosition where the layout fields say, then the children; sends OnRectTransformDimensionsChange on a new size.</summary>
        void Place(float? z = null)
        {
            var a = AnchorReference() + m_AnchoredPosition;
            m_Placing = true;
            localPosition = new Vector3(a.x, a.y, z ?? localPosition.z);
            m_Placing = false;
            foreach (var c in m_Children.ToArray())
                if (c is RectTransform rt) rt.Place();
            var size = rect.size;
            if (size == m_LastSize) return;
            bool first = float.IsNaN(m_LastSize.x);
            m_LastSize = size;
            if (first || m_GameObject == null) return;
            foreach (var comp in m_GameObject.m_Components.ToArray())
                if (comp is MonoBehaviour mb && mb.m_Awoken && mb.isActiveAndEnabled) Lifecycle.Call(mb, "OnRectTransformDimensionsChange");
        }

        internal override void Changed()
        {
            base.Changed();
            if (!m_Placing) m_AnchoredPosition = (Vector2)localPosition - AnchorReference();
        }

        internal override void SetParentRaw(Transform p)
        {
            base.SetParentRaw(p);
            Place();
        }

        internal override void CopyLocalFrom(Transform src)
        {
            base.CopyLocalFrom(src);
            if (!(src is RectTransform r)) return;
            m_AnchorMin = r.m_AnchorMin;
            m_AnchorMax = r.m_AnchorMax;
            m_AnchoredPosition = r.m_AnchoredPosition;
            m_SizeDelta = r.m_SizeDelta;
            m_Pivot = r.m_Pivot;
            m_LastSize = r.m_LastSize;
        }

        internal override void TakeOver(Transform old)
        {
            base.TakeOver(old);
            m_AnchoredPosition = (Vector2)localPosition - AnchorReference();
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            float parentSize = ParentRect is Rect p ? p.size[i] : 0f;
            var sd = m_SizeDelta;
            sd[i] = size - parentSize * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = sd;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
    }
}
