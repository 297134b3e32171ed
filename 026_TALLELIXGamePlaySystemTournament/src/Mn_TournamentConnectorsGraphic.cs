/*
 * Draws a caller-supplied list of line segments as a single UI mesh, with one quad per segment.
 * Callers replace the whole list with SetSegments or empty it with Clear, and each of these marks
 * the vertices dirty so Unity's Graphic pipeline calls OnPopulateMesh. OnPopulateMesh rebuilds the
 * mesh from the stored list, which is the only state shared between the public calls and drawing.
 * While drawing, it widens thin lines to a minimum on-screen thickness, raises low alpha and can
 * cap how many segments are drawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    /// <summary>
    /// Single-draw UI graphic for bracket connectors.
    /// Fully client-driven: call SetSegments(...) (no per-line UI objects).
    /// </summary>
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(CanvasRenderer))]
    public class Mn_TournamentConnectorsGraphic : Graphic
    {
        /// <summary>
        /// One connector line, with endpoints a and b in the graphic's local UI space and thickness
        /// in UI units.
        /// </summary>
        [Serializable]
        public struct Segment
        {
            public Vector2 a;
            public Vector2 b;
            public Color color;
            public float thickness;

            public Segment(Vector2 a, Vector2 b, Color color, float thickness)
            {
                this.a = a; this.b = b; this.color = color; this.thickness = thickness;
            }
        }

        /// <summary>
        /// Holds the graphic's own copy of the segments, so later changes to the caller's list do
        /// not show until SetSegments is called again.
        /// </summary>
        private readonly List<Segment> _segments = new List<Segment>(2048);

        public IReadOnlyList<Segment> Segments => _segments;

        [Header("Quality / Safety")]
        [SerializeField] private bool antialiasLikeFigma = false;

        [SerializeField]
        [Tooltip("Optional safety clamp to avoid insane vertex counts.")]
        private int maxSegmentsToDraw = 10000;

        [Header("Always Visible Lines (Thickness)")]
        [Tooltip("Minimum visible thickness in *screen pixels*. Prevents lines disappearing when the bracket is heavily fit-scaled.")]
        [SerializeField, Range(0.25f, 8f)]
        private float minThicknessPixels = 1.25f;

        [Tooltip("Safety clamp: if scale is tiny, thickness compensation could explode. This caps the compensated thickness (UI units).")]
        [SerializeField, Range(1f, 512f)]
        private float maxCompensatedThicknessUnits = 128f;

        [Header("Always Visible Lines (Color)")]
        [Tooltip("If true, prevents segments from becoming invisible due to alpha=0 colors in Inspector (common cause of 'missing verticals').")]
        [SerializeField] private bool clampSegmentAlpha = true;

        [Tooltip("Minimum alpha applied when clampSegmentAlpha is enabled.")]
        [SerializeField, Range(0f, 1f)]
        private float minSegmentAlpha = 0.20f;

        protected override void Awake()
        {
            base.Awake();
            // Connectors should never steal clicks.
            raycastTarget = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Set again here so clicks still pass through each time the component is enabled.
            raycastTarget = false;
            SetVerticesDirty();
        }

        // ----------------------------
        // Public API
        // ----------------------------

        /// <summary>
        /// Clears all segments. Call this when nothing to show.
        /// </summary>
        public void Clear()
        {
            // Skips a mesh rebuild when the list is already empty.
            if (_segments.Count == 0)
                return;

            _segments.Clear();
            SetVerticesDirty();
        }

        /// <summary>
        /// Sets the full segment list (one draw).
        /// Pass a list reused by your builder to avoid GC.
        /// </summary>
        public void SetSegments(List<Segment> segments, bool copy = true)
        {
            // Cleared first, so a null or empty argument leaves nothing to draw, and the vertices
            // are still marked dirty.
            _segments.Clear();

            if (segments != null && segments.Count > 0)
            {
                // Keep capacity stable if you call EnsureCapacity externally.
                _segments.Capacity = Mathf.Max(_segments.Capacity, segments.Count);
                _segments.AddRange(segments); // copies struct data
            }

            SetVerticesDirty();
        }

        /// <summary>
        /// Helps avoid List allocations when the bracket grows over time.
        /// Call once before SetSegments.
        /// </summary>
        public void EnsureCapacity(int cap)
        {
            // Capacity only grows here; a value of zero or below is ignored.
            if (cap <= 0) return;
            _segments.Capacity = Mathf.Max(_segments.Capacity, cap);
        }

        // ----------------------------
        // Drawing
        // ----------------------------

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Cleared first, so an empty list produces an empty mesh rather than leaving stale
            // quads.
            vh.Clear();

            if (_segments == null || _segments.Count == 0)
                return;

            int count = _segments.Count;
            if (maxSegmentsToDraw > 0)
                count = Mathf.Min(count, maxSegmentsToDraw);

            // Compensate for UI scaling so lines are always visible.
            // "Screen pixels to UI units" ~= 1 / (canvasScaleFactor * goToRootScale)
            float canvasScale = 1f;
            var c = canvas;
            if (c != null) canvasScale = Mathf.Max(0.0001f, c.scaleFactor);

            Vector3 lossy = transform.lossyScale;
            float goToRootScale = Mathf.Max(0.0001f, (Mathf.Abs(lossy.x) + Mathf.Abs(lossy.y)) * 0.5f);

            // Example: 1.25 pixels with a scale factor of 2 and a lossy scale of 0.25 gives 1.25 /
            // 0.5 = 2.5 UI units. Both divisors are kept at 0.0001 or above, so this cannot divide
            // by zero.
            float minThicknessUnits = minThicknessPixels / (canvasScale * goToRootScale);

            int vert = 0;

            for (int i = 0; i < count; i++)
            {
                var s = _segments[i];

                Vector2 a = s.a;
                Vector2 b = s.b;

                Vector2 d = b - a;
                float len = d.magnitude;
                // A zero-length segment has no direction, and dividing by len below would not be
                // defined.
                if (len <= 0.0001f)
                    continue;

                // Order matters: a tiny floor, then the pixel minimum, then the cap. If the
                // minimum is larger than the cap, the cap wins.
                float thickness = Mathf.Max(0.001f, s.thickness);
                thickness = Mathf.Max(thickness, minThicknessUnits);
                thickness = Mathf.Min(thickness, maxCompensatedThicknessUnits);

                Color c0 = s.color;
                if (clampSegmentAlpha && c0.a < minSegmentAlpha)
                    c0.a = minSegmentAlpha;

                Vector2 dir = d / len;
                // Turns dir 90 degrees counterclockwise. Example: a=(0,0), b=(10,0) and thickness
                // 4 give offset (0,2) and corners (0,-2), (0,2), (10,2), (10,-2).
                Vector2 perp = new Vector2(-dir.y, dir.x);
                float half = thickness * 0.5f;

                Vector2 offset = perp * half;

                Vector2 v0 = a - offset;
                Vector2 v1 = a + offset;
                Vector2 v2 = b + offset;
                Vector2 v3 = b - offset;

                AddQuad(vh, v0, v1, v2, v3, c0, ref vert);
            }
        }

        /// <summary>
        /// Adds four vertices and the triangles (0,1,2) and (2,3,0) relative to vertIndex. Triangle
        /// indices are absolute, so vertIndex must match the helper's vertex count, and it is
        /// advanced by 4 for the next quad.
        /// </summary>
        private static void AddQuad(VertexHelper vh, Vector2 v0, Vector2 v1, Vector2 v2, Vector2 v3, Color col, ref int vertIndex)
        {
            UIVertex vert = UIVertex.simpleVert;

            vert.color = col;
            vert.position = v0;
            vh.AddVert(vert);

            vert.position = v1;
            vh.AddVert(vert);

            vert.position = v2;
            vh.AddVert(vert);

            vert.position = v3;
            vh.AddVert(vert);

            vh.AddTriangle(vertIndex, vertIndex + 1, vertIndex + 2);
            vh.AddTriangle(vertIndex + 2, vertIndex + 3, vertIndex);

            vertIndex += 4;
        }
    }
}
