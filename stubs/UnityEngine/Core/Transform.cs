// Stand-in of the Unity engine API: Transform (hierarchy, local and world position/rotation/scale).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        protected Transform() { }

        public Vector3 localPosition { get => m_LocalPosition; set { m_LocalPosition = value; Changed(); } }
        public Quaternion localRotation { get => m_LocalRotation; set { m_LocalRotation = value; Changed(); } }
        public Vector3 localScale { get => m_LocalScale; set { m_LocalScale = value; Changed(); } }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// Multiplies parent and local scales component by component and ignores rotation, unlike
        /// Unity, which derives it from the world matrix and so differs under rotated non-uniform
        /// scaling.
        /// </summary>
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }

        public Matrix4x4 localToWorldMatrix => m_Parent == null ? Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale)
            : m_Parent.localToWorldMatrix * Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);

        // ---- points, directions, vectors ----
        Vector3 LocalToParent(Vector3 p) => m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
        Vector3 ParentToLocal(Vector3 p) => Vector3.Scale(Inverse(m_LocalScale), Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition));
        static Vector3 Inverse(Vector3 s) => new Vector3(s.x == 0f ? 0f : 1f / s.x, s.y == 0f ? 0f : 1f / s.y, s.z == 0f ? 0f : 1f / s.z);

        public Vector3 TransformPoint(Vector3 position)
        {
            var p = LocalToParent(position);
            return m_Parent == null ? p : m_Parent.TransformPoint(p);
        }
        public Vector3 InverseTransformPoint(Vector3 position) => ParentToLocal(m_Parent == null ? position : m_Parent.InverseTransformPoint(position));
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        // ---- movement ----
        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = m_LocalRotation * Quaternion.Euler(xAngle, yAngle, zAngle);

        // ---- hierarchy ----
        public Transform parent { get => m_Parent; set => SetParent(value); }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }
        public IEnumerator GetEnumerator() => new List<Transform>(m_Children).GetEnumerator();
        public bool IsChildOf(Transform parent) { for (var t = this; t != null; t = t.m_Parent) if (t == parent) return true; return false; }
        public void SetSiblingIndex(int index)
        {
            // Does nothing for a root transform here, unlike Unity, which reorders the root
            // objects of the scene.
            if (m_Parent == null) return;
            var list = m_Parent.m_Children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
            m_Parent.ChildrenChanged();
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.m_Children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent) return;
            for (var t = p; t != null; t = t.m_Parent) if (t == this) return;
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            SetParentRaw(p);
            if (worldPositionStays)
            {
                var parentScale = p == null ? Vector3.one : p.lossyScale;
                m_LocalRotation = p == null ? rot : Quaternion.Inverse(p.rotation) * rot;
                m_LocalScale = Vector3.Scale(scale, Inverse(parentScale));
                m_LocalPosition = p == null ? pos : p.InverseTransformPoint(pos);
            }
            Changed();
            OnParentChanged();
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive != isActive) Lifecycle.HierarchyActiveChanged(gameObject, isActive);
        }

        internal virtual void SetParentRaw(Transform p)
        {
            if (m_Parent != null) { m_Parent.m_Children.Remove(this); m_Parent.ChildrenChanged(); }
            m_Parent = p;
            if (p != null) { p.m_Children.Add(this); p.ChildrenChanged(); }
        }

        void ChildrenChanged()
        {
            foreach (var c in gameObject.m_Components.ToArray())
                if (c is MonoBehaviour mb && mb.m_Awoken) Lifecycle.Call(mb, "OnTransformChildrenChanged");
        }

        void OnParentChanged()
        {
            foreach (var c in gameObject.m_Components.ToArray())
                if (c is MonoBehaviour mb && mb.m_Awoken) Lifecycle.Call(mb, "OnTransformParentChanged");
        }

        internal virtual void Changed() { }

        /// <summary>Copies the local pose of another transform (Instantiate); RectTransform adds its layout fields.</summary>
        internal virtual void CopyLocalFrom(Transform src)
        {
            m_LocalPosition = src.m_LocalPosition;
            m_LocalRotation = src.m_LocalRotation;
            m_LocalScale = src.m_LocalScale;
        }

        /// <summary>Replaces another transform on the same GameObject (adding a RectTransform).</summary>
        internal virtual void TakeOver(Transform old)
        {
            CopyLocalFrom(old);
            m_Parent = old.m_Parent;
            if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(old)] = this;
            m_Children.AddRange(old.m_Children);
            foreach (var c in m_Children) c.m_Parent = this;
            old.m_Destroyed = true;
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
