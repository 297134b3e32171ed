using System;
using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.GameplaySystems.GridSystem
{
    /// <summary>
    /// Builds rows x columns tiles from a template (or the subclass's default one) under a root;
    /// subclasses place them in UI or world space.
    /// </summary>
    public abstract class Mn_GridBase : MonoBehaviour, I_GridProvider
    {
        [Header("Layout")]
        [SerializeField] protected E_TileShape shape = E_TileShape.Square;
        [SerializeField, Min(0)] protected int rows = 3;
        [SerializeField, Min(0)] protected int columns = 3;
        [SerializeField] protected Vector2 cellSize = new Vector2(100f, 100f);
        [SerializeField] protected Vector2 spacing;

        [Header("Tiles")]
        [Tooltip("If null, the grid makes a default template at runtime.")]
        [SerializeField] protected GameObject tileTemplate;

        /// <summary>
        /// Rows and columns of the last Generate; 0 while the grid is empty.
        /// </summary>
        protected int maxRows, maxCols;

        private readonly List<Mn_GridTile> _tiles = new List<Mn_GridTile>();
        private GameObject _runtimeTemplate;

        /// <summary>
        /// Raised after every Generate, once the tiles are placed.
        /// </summary>
        public event Action GridChanged;

        public E_TileShape Shape => shape;

        protected abstract Transform RootTransform { get; }
        protected abstract void EnsureRootExists();
        protected abstract void ApplyTileTransform(Mn_GridTile tile, Vector3 localPos);
        protected abstract Vector3 GetCellLocalPosition(S_GridIndex idx);
        protected abstract GameObject CreateRuntimeDefaultTemplate();
        protected virtual void AfterLayout() { }

        private void Start()
        {
            Generate();
        }

        /// <summary>
        /// Destroys the previous tiles and builds the grid again from the current settings.
        /// </summary>
        public void Generate()
        {
            EnsureRootExists();
            foreach (var old in _tiles)
                if (old != null) Destroy(old.gameObject);
            _tiles.Clear();

            GameObject template = tileTemplate;
            if (template == null)
            {
                if (_runtimeTemplate == null) _runtimeTemplate = CreateRuntimeDefaultTemplate();
                template = _runtimeTemplate;
            }

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    var idx = new S_GridIndex(r, c);
                    GameObject go = Instantiate(template, RootTransform);
                    go.name = "Tile " + idx;
                    go.SetActive(true);
                    Mn_GridTile tile = go.GetComponent<Mn_GridTile>();
                    if (tile == null) tile = go.AddComponent<Mn_GridTile>();
                    tile.Index = idx;
                    ApplyTileTransform(tile, GetCellLocalPosition(idx));
                    _tiles.Add(tile);
                }
            }

            maxRows = _tiles.Count > 0 ? rows : 0;
            maxCols = _tiles.Count > 0 ? columns : 0;
            AfterLayout();
            GridChanged?.Invoke();
        }

        public bool TryGetTile(S_GridIndex index, out Mn_GridTile tile)
        {
            tile = _tiles.Find(t => t != null && t.Index.Equals(index));
            return tile != null;
        }

        /// <summary>
        /// A copy of the tile list, in row then column order.
        /// </summary>
        public List<Mn_GridTile> GetAllTiles() => new List<Mn_GridTile>(_tiles);

        public Vector3 GetWorldPosition(S_GridIndex index) => RootTransform.TransformPoint(GetCellLocalPosition(index));
    }
}
