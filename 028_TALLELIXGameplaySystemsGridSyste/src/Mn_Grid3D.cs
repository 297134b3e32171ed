/*
 * Lays grid tiles out in world space on the XZ plane under a Transform root, supplying the root,
 * cell positions, tile placement and a cube fallback template as overrides of Mn_GridBase. Columns
 * run along +x and rows along -z with y kept at 0, using the same row offsets per shape as the UI
 * grid.
 */
using UnityEngine;

namespace TALLELIX.GameplaySystems.GridSystem
{
    [AddComponentMenu("TALLELIX/Gameplay/Grid System/Grid 3D (World)")]
    [DisallowMultipleComponent]
    public sealed class Mn_Grid3D : Mn_GridBase
    {
        [Header("World Root")]
        [SerializeField] private Transform worldRoot;

        [Tooltip("Optional: uniformly scale 3D tiles based on cellSize.x.")]
        [SerializeField] private bool autoScaleTiles = true;

        protected override Transform RootTransform => worldRoot != null ? worldRoot : transform;

        protected override void EnsureRootExists()
        {
            // With no assigned root the component's own transform is used, so RootTransform and
            // worldRoot then agree.
            if (worldRoot == null) worldRoot = transform;
        }

        protected override void ApplyTileTransform(Mn_GridTile tile, Vector3 localPos)
        {
            if (tile == null) return;

            Transform t = tile.transform;
            t.SetParent(RootTransform, worldPositionStays: false);
            t.localPosition = localPos;
            t.localRotation = Quaternion.identity;

            // Example: cellSize (2, 1.5) gives s = 1.5 on all three axes; the 0.01 floor keeps a
            // zero or negative cell size from collapsing the tile. When the option is off, the
            // tile keeps whatever scale it already had.
            if (autoScaleTiles)
            {
                // Prefab base scale 1, then scale uniformly by the smaller cell dimension
                float s = Mathf.Max(0.01f, Mathf.Min(cellSize.x, cellSize.y));
                t.localScale = new Vector3(s, s, s);
            }
        }

        protected override Vector3 GetCellLocalPosition(S_GridIndex idx)
        {
            float stepX = cellSize.x + spacing.x;
            float stepY = cellSize.y + spacing.y;

            switch (shape)
            {
                case E_TileShape.Hexagon:
                {
                    float x = (idx.c + (idx.r % 2 == 0 ? 0f : 0.5f)) * stepX;
                    // Hex rows advance by three quarters of a step along -z; for example, step 2
                    // and r=2 give z=-3.
                    float z = -idx.r * (stepY * 0.75f);
                    return new Vector3(x, 0f, z);
                }

                case E_TileShape.Pentagon:
                {
                    float x = idx.c * stepX + (idx.r % 2 == 0 ? 0f : stepX * 0.25f);
                    float z = -idx.r * stepY;
                    return new Vector3(x, 0f, z);
                }

                case E_TileShape.Square:
                default:
                {
                    float x = idx.c * stepX;
                    float z = -idx.r * stepY;
                    return new Vector3(x, 0f, z);
                }
            }
        }

        protected override GameObject CreateRuntimeDefaultTemplate()
        {
            // Create a primitive to serve as the tile template.
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = "Default3DTileTemplate";
            go.SetActive(false);

            // Ensure the tile component exists so Grid3D can operate without prefab assignment
            if (go.GetComponent<Mn_GridTile>() == null) go.AddComponent<Mn_GridTile>();

            return go;
        }
    }
}
