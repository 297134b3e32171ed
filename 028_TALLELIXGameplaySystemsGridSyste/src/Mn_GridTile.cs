using UnityEngine;

namespace TALLELIX.GameplaySystems.GridSystem
{
    /// <summary>
    /// One cell of a grid: its index and how Mn_GridMap treats it. Call Mn_GridMap.Rebuild() after
    /// changing these at runtime.
    /// </summary>
    [DisallowMultipleComponent]
    public class Mn_GridTile : MonoBehaviour
    {
        [SerializeField] private S_GridIndex index;

        [Tooltip("If false, the map makes no node for this tile.")]
        [SerializeField] private bool createNodeInMap = true;

        [SerializeField] private bool traversable = true;

        [Tooltip("Cost of stepping on this tile (1 = plain).")]
        [SerializeField] private float traversalCost = 1f;

        public S_GridIndex Index { get => index; set => index = value; }
        public bool CreateNodeInMap { get => createNodeInMap; set => createNodeInMap = value; }
        public bool Traversable { get => traversable; set => traversable = value; }
        public float TraversalCost { get => traversalCost; set => traversalCost = value; }
    }
}
