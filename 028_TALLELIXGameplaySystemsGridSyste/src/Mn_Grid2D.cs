/*
 * Lays grid tiles out as UI elements under a RectTransform root, supplying the root, cell
 * positions, tile placement, root sizing and a fallback tile template as overrides of Mn_GridBase.
 * Columns run along +x and rows run downward along -y, so index (0,0) sits at the root's anchor
 * point and later rows sit below it. The cellSize, spacing, shape, maxCols and maxRows values come
 * from the base class and drive both the tile positions and the root size.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TALLELIX.GameplaySystems.GridSystem
{
    [AddComponentMenu("TALLELIX/Gameplay/Grid System/Grid 2D (UI)")]
    [DisallowMultipleComponent]
    public sealed class Mn_Grid2D : Mn_GridBase
    {
        [Header("UI Root")]
        [SerializeField] private RectTransform rectRoot;

        [Tooltip("If true, will size the rectRoot to fit the grid (approx).")]
        [SerializeField] private bool autoSizeRoot = true;

        protected override Transform RootTransform => rectRoot != null ? rectRoot : transform;

        /// <summary>
        /// Falls back to this GameObject's RectTransform, adding one if absent, so rectRoot is set
        /// once this has run.
        /// </summary>
        protected override void EnsureRootExists()
        {
            if (rectRoot == null)
            {
                rectRoot = GetComponent<RectTransform>();
                if (rectRoot == null)
                    rectRoot = gameObject.AddComponent<RectTransform>();
            }
        }

        protected override void ApplyTileTransform(Mn_GridTile tile, Vector3 localPos)
        {
            if (tile == null) return;

            // Ensure RectTransform on tile
            RectTransform rt = tile.GetComponent<RectTransform>();
            if (rt == null) rt = tile.gameObject.AddComponent<RectTransform>();

            // worldPositionStays false keeps the tile's local values, so the size, position,
            // rotation and scale set next are relative to the root.
            rt.SetParent(rectRoot != null ? rectRoot : (RectTransform)transform, worldPositionStays: false);
            rt.sizeDelta = cellSize;
            rt.anchoredPosition3D = localPos;
            rt.localRotation = Quaternion.identity;
            rt.localScale = Vector3.one;
        }

        /// <summary>
        /// Each step is cell size plus spacing. Hexagon example: cellSize (100,100), spacing 0,
        /// index r=1 c=2 gives x=(2+0.5)*100=250 and y=-1*75=-75, because odd rows shift half a
        /// step right and rows advance by three quarters of a step. For a negative odd r, r % 2 is
        /// -1, which also takes the shifted branch.
        /// </summary>
        protected override Vector3 GetCellLocalPosition(S_GridIndex idx)
        {
            float stepX = cellSize.x + spacing.x;
            float stepY = cellSize.y + spacing.y;

            switch (shape)
            {
                case E_TileShape.Hexagon:
                {
                    // Odd-r offset pointy-top
                    float x = (idx.c + (idx.r % 2 == 0 ? 0f : 0.5f)) * stepX;
                    float y = -idx.r * (stepY * 0.75f);
                    return new Vector3(x, y, 0f);
                }

                // Odd rows move right by a quarter step; for example, step 110 with r=1 and c=0
                // gives x=27.5 and y=-110.
                case E_TileShape.Pentagon:
                {
                    // Square placement with parity offset to keep daylight between non-neighbors
                    float x = idx.c * stepX + (idx.r % 2 == 0 ? 0f : stepX * 0.25f);
                    float y = -idx.r * stepY;
                    return new Vector3(x, y, 0f);
                }

                case E_TileShape.Square:
                default:
                {
                    float x = idx.c * stepX;
                    float y = -idx.r * stepY; // rows go downward visually
                    return new Vector3(x, y, 0f);
                }
            }
        }

        protected override void AfterLayout()
        {
            if (!autoSizeRoot || rectRoot == null) return;

            float stepX = cellSize.x + spacing.x;
            float stepY = cellSize.y + spacing.y;

            // The root covers maxCols by maxRows steps, with at least one of each; for example,
            // maxCols 4, maxRows 3 and step 110 give 440 by 330, and for hexagons the height
            // becomes 3*82.5=247.5.
            float w = Mathf.Max(1, maxCols) * stepX;
            float h = Mathf.Max(1, maxRows) * stepY;

            if (shape == E_TileShape.Hexagon)
                h = Mathf.Max(1, maxRows) * (stepY * 0.75f);

            rectRoot.sizeDelta = new Vector2(w, h);
        }

        protected override GameObject CreateRuntimeDefaultTemplate()
        {
            // The template starts inactive so it is neither shown nor updated. It carries an Image
            // with raycasting off, so it does not catch UI clicks, and the Mn_GridTile component
            // that tiles need.
            var go = new GameObject("DefaultUITileTemplate");
            go.SetActive(false);
            var rt = go.AddComponent<RectTransform>();
            rt.sizeDelta = cellSize;

            var img = go.AddComponent<Image>();
            img.raycastTarget = false;

            go.AddComponent<Mn_GridTile>();
            return go;
        }
    }
}
