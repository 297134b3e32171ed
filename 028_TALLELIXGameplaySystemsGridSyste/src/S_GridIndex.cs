/*
 * Identifies a grid cell by row, column and layer, with value equality, hashing and ordering so
 * indices can act as dictionary keys or be sorted.
 */
using System;
using UnityEngine;

namespace TALLELIX.GameplaySystems.GridSystem
{
    [Serializable]
    public struct S_GridIndex : IEquatable<S_GridIndex>, IComparable<S_GridIndex>
    {
        [Min(0)] public int r;
        [Min(0)] public int c;
        [Min(0)] public int layer;     // capa

        /// <summary>
        /// Negative arguments clamp to zero, so (-3, 5) becomes (r:0, c:5, layer:0); fields
        /// assigned directly skip this clamp.
        /// </summary>
        public S_GridIndex(int r, int c, int layer = 0)
        {
            this.r = Mathf.Max(0, r);
            this.c = Mathf.Max(0, c);
            this.layer = Mathf.Max(0, layer);
        }

        public bool Equals(S_GridIndex other) => r == other.r && c == other.c && layer == other.layer;
        public override bool Equals(object obj) => obj is S_GridIndex o && Equals(o);
        public override int GetHashCode() => (((unchecked(17 * 31) + r) * 31) + c) * 31 + layer;
        /// <summary>
        /// Layer outranks both coordinates, so (r:9, c:9, layer:0) sorts before (r:0, c:0,
        /// layer:1).
        /// </summary>
        public int CompareTo(S_GridIndex other)
        {
            // Orden por capa, luego r, luego c
            int byLayer = layer.CompareTo(other.layer);
            if (byLayer != 0) return byLayer;
            int byRow = r.CompareTo(other.r);
            if (byRow != 0) return byRow;
            return c.CompareTo(other.c);
        }
        public override string ToString() => $"(r:{r}, c:{c}, layer:{layer})";
    }
}
