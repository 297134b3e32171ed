/*
 * Adds a soft halo around a UI Graphic by rewriting its mesh. The graphic's triangle list is
 * copied many times: each copy is shifted outward along evenly spaced directions at several ring
 * distances and tinted with a halo colour that fades toward the outer rings. Before building
 * anything, the ring and direction counts are lowered until the worst-case vertex total fits under
 * a cap. The original triangles are written before or after the copies to put the halo behind or
 * in front. Enabling, disabling and the setters mark the vertices dirty so ModifyMesh runs again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TALLELIX.UIModule.BlurSystem
{
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [AddComponentMenu("TALLELIX/BlurSystem/Mn UI Procedural Halo")]
    public sealed class Mn_UIProceduralHalo : BaseMeshEffect
    {
        [Header("Enable")]
        [SerializeField] private bool enableHalo = true;

        [Header("Render Order")]
        [Tooltip("If true, halo triangles are written first so the original graphic renders on top.")]
        [SerializeField] private bool haloBehindGraphic = true;

        [Header("Halo Color")]
        [SerializeField] private Color haloColor = new Color(0f, 0f, 0f, 0.30f);

        [Tooltip("Multiply halo alpha by the original vertex alpha (recommended for sprites with transparency).")]
        [SerializeField] private bool multiplyByGraphicAlpha = true;

        [Header("Distance From Perimeter")]
        [Tooltip("How far (in UI pixels) the halo STARTS away from the image perimeter.")]
        [SerializeField, Min(0f)] private float gap = 0f;

        [Header("Halo Thickness")]
        [Tooltip("How much (in UI pixels) the halo extends outward (thickness of the halo).")]
        [SerializeField, Min(0f)] private float thickness = 24f;

        [Tooltip("Optional bias offset for the whole halo (pixels). Keep (0,0) for symmetric halo.")]
        [SerializeField] private Vector2 offset = Vector2.zero;

        [Header("Quality (cost increases fast)")]
        [Range(1, 12)]
        [SerializeField] private int rings = 6;

        [Range(4, 64)]
        [SerializeField] private int directions = 24;

        [Tooltip("Alpha falloff from inner to outer. 1=linear, >1 fades faster near the end.")]
        [Range(0.1f, 6f)]
        [SerializeField] private float falloff = 2.2f;

        [Header("Safety")]
        [Tooltip("Hard cap for total triangle-stream vertices written (defensive).")]
        [Range(2000, 120000)]
        [SerializeField] private int maxTotalVertices = 65000;

        /// <summary>
        /// Reused across rebuilds and cleared at the start of each ModifyMesh, so regenerating the
        /// mesh does not allocate new lists.
        /// </summary>
        private readonly List<UIVertex> _baseTris = new List<UIVertex>(2048);
        private readonly List<UIVertex> _outTris = new List<UIVertex>(8192);

        protected override void OnEnable()
        {
            base.OnEnable();
            // Marking vertices dirty on enable and on disable makes the Graphic rebuild with or
            // without the halo.
            SetDirtySafe();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            SetDirtySafe();
        }

        private void SetDirtySafe()
        {
            if (graphic == null) return;
            graphic.SetVerticesDirty();
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            if (!enableHalo) return;
            if (vh == null) return;
            if (thickness <= 0f) return;

            _baseTris.Clear();
            vh.GetUIVertexStream(_baseTris); // triangle list expected (first vertex gen)
            int total = _baseTris.Count;

            // The stream must be whole triangles; anything else leaves the mesh untouched.
            if (total < 3 || (total % 3) != 0) return;

            _outTris.Clear();

            // -------- Clamp quality so total vertices stay bounded --------
            // total = baseCount + (rings*dirs*baseCount)
            // => worst = baseCount * (1 + rings*dirs)
            int usedRings = rings;
            int usedDirs = directions;

            long copiesPerVertex = (long)usedRings * (long)usedDirs;
            // Example: one quad is 6 vertices, and 6 rings × 24 directions gives 6 × (1 + 144) =
            // 870 vertices.
            long worst = total * (1L + copiesPerVertex);

            // Example with 600 base vertices, 6 rings and 24 directions: 600 × 145 = 87000 exceeds
            // 65000. Directions step 24→22→20→18→16, where 600 × (1 + 96) = 58200 fits. The ring
            // loop then breaks at once. The direction loop stops once directions reach 4 or fewer.
            if (worst > maxTotalVertices)
            {
                // reduce dirs first (bigger impact), then rings
                while (usedDirs > 4)
                {
                    copiesPerVertex = (long)usedRings * (long)usedDirs;
                    worst = total * (1L + copiesPerVertex);
                    if (worst <= maxTotalVertices) break;
                    usedDirs -= 2;
                }
                while (usedRings > 1)
                {
                    copiesPerVertex = (long)usedRings * (long)usedDirs;
                    worst = total * (1L + copiesPerVertex);
                    if (worst <= maxTotalVertices) break;
                    usedRings -= 1;
                }
                // last resort
                if (total * (1L + (long)usedRings * (long)usedDirs) > maxTotalVertices)
                    return;
            }

            // -------- Build stream in the correct order --------
            if (haloBehindGraphic)
            {
                // UI draws triangles in stream order, so writing the copies first leaves the
                // original drawn over them.
                AppendHaloCopies(total, usedRings, usedDirs);
                _outTris.AddRange(_baseTris); // graphic last => on top
            }
            else
            {
                _outTris.AddRange(_baseTris);
                AppendHaloCopies(total, usedRings, usedDirs);
            }

            vh.Clear();
            vh.AddUIVertexTriangleStream(_outTris);
        }

        private void AppendHaloCopies(int baseCount, int usedRings, int usedDirs)
        {
            // Example: thickness 24 over 6 rings gives step 4, placing the rings at gap + 4, 8, …,
            // 24, so the outermost ring lands at gap + thickness.
            float step = usedRings <= 0 ? 0f : (thickness / usedRings);

            Color32 c32 = haloColor;

            for (int ring = 1; ring <= usedRings; ring++)
            {
                // Distance from perimeter: gap plus successive thickness steps.
                float dist = gap + (step * ring);

                // Alpha fades from full on the innermost ring toward 0 past the outermost one
                float a = Mathf.Pow(Mathf.Clamp01(1f - (ring - 1) / (float)usedRings), falloff);

                byte alpha = (byte)Mathf.Clamp(Mathf.RoundToInt(c32.a * a), 0, 255);

                for (int d = 0; d < usedDirs; d++)
                {
                    // Directions are evenly spaced around the full circle, for example 15° apart
                    // with 24 directions. The same offset is added to every copy, shifting the
                    // whole halo.
                    float ang = (Mathf.PI * 2f) * (d / (float)usedDirs);
                    float ox = Mathf.Cos(ang) * dist + offset.x;
                    float oy = Mathf.Sin(ang) * dist + offset.y;

                    for (int i = 0; i < baseCount; i++)
                    {
                        UIVertex v = _baseTris[i];

                        // Expand outward by shifting positions
                        v.position = new Vector3(v.position.x + ox, v.position.y + oy, v.position.z);

                        // Halo color + optional alpha from original
                        Color32 halo = c32;
                        halo.a = alpha;

                        if (multiplyByGraphicAlpha)
                            halo.a = (byte)((halo.a * v.color.a) / 255);

                        v.color = halo;

                        _outTris.Add(v);

                        // Defensive safety: stop burning time/memory
                        if (_outTris.Count >= maxTotalVertices) return;
                    }

                    if (_outTris.Count >= maxTotalVertices) return;
                }
            }
        }

        // -------- Optional helpers --------
        public void SetGap(float newGap)
        {
            newGap = Mathf.Max(0f, newGap);
            // Equal values return early, which avoids a needless mesh rebuild; negative input is
            // treated as 0.
            if (Mathf.Approximately(gap, newGap)) return;
            gap = newGap;
            SetDirtySafe();
        }

        public void SetThickness(float newThickness)
        {
            // A thickness of 0 is accepted here, and ModifyMesh then skips the halo entirely.
            newThickness = Mathf.Max(0f, newThickness);
            if (Mathf.Approximately(thickness, newThickness)) return;
            thickness = newThickness;
            SetDirtySafe();
        }

        public void SetHaloBehind(bool behind)
        {
            // Only a real change of order marks the mesh dirty.
            if (haloBehindGraphic == behind) return;
            haloBehindGraphic = behind;
            SetDirtySafe();
        }
    }
}
