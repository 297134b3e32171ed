// Stand-in of the Unity engine API: 2D colliders as world-space rectangles (for bounds and raycasts; no collision detection).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }

        /// <summary>World-space bounds of the shape's corners; a bare Collider2D is a point.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds? b = null;
                foreach (var p in LocalPoints())
                {
                    var w = transform.TransformPoint(p);
                    if (b == null) b = new Bounds(w, Vector3.zero);
                    else { var e = b.Value; e.Encapsulate(w); b = e; }
                }
                return b ?? new Bounds(transform.position, Vector3.zero);
            }
        }

        internal virtual IEnumerable<Vector2> LocalPoints() { yield break; }
    }

    /// <summary>
    /// The box is always centred on the transform; this stub has no offset, unlike Unity's
    /// BoxCollider2D.
    /// </summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override IEnumerable<Vector2> LocalPoints()
        {
            yield return size * -0.5f;
            yield return size * 0.5f;
            yield return new Vector2(size.x, -size.y) * 0.5f;
            yield return new Vector2(-size.x, size.y) * 0.5f;
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        readonly List<Vector2[]> m_Paths = new List<Vector2[]> { new Vector2[0] };

        public int pathCount
        {
            get => m_Paths.Count;
            set
            {
                while (m_Paths.Count > value) m_Paths.RemoveAt(m_Paths.Count - 1);
                while (m_Paths.Count < value) m_Paths.Add(new Vector2[0]);
            }
        }

        public Vector2[] GetPath(int index) => (Vector2[])m_Paths[index].Clone();
        public void SetPath(int index, Vector2[] points) => m_Paths[index] = (Vector2[])points.Clone();

        internal override IEnumerable<Vector2> LocalPoints()
        {
            foreach (var path in m_Paths) foreach (var p in path) yield return p;
        }
    }
}
