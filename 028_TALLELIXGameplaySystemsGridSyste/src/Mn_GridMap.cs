/*
 * Builds a pathfinding graph over the tiles of an I_GridProvider on this GameObject and answers
 * path queries on it. Rebuild copies the tiles into an index lookup, creates a node for each tile
 * that asks for one, and links traversable nodes to their traversable shape-specific neighbours
 * with weights from both tiles' traversal costs. TryFindPath maps indices to nodes, runs A* or
 * Dijkstra on that graph and maps the node path back to indices. When the provider is an
 * Mn_GridBase and auto rebuild is on, its GridChanged event queues a single rebuild for the next
 * frame; until Rebuild has run, the node lookup is empty and every path query fails.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace TALLELIX.GameplaySystems.GridSystem
{
    /// <summary>
    /// Builds a traversable GridGraph from a Grid (runtime-instantiated tiles).
    ///
    /// Typical usage:
    /// - Put Mn_GridMap on the same GameObject as Grid2D/Grid3D (recommended),
    ///   assign gridProvider explicitly if needed.
    /// - Call Rebuild() after you change walkability on tiles, or rely on auto-rebuild on grid changed.
    /// </summary>
    [AddComponentMenu("TALLELIX/Gameplay/Grid System/Grid Map")]
    [DisallowMultipleComponent]
    public sealed class Mn_GridMap : MonoBehaviour
    {
        [Header("Source")]
        [Tooltip("If null, auto-finds an I_GridProvider on the same GameObject.")]
        [SerializeField] private MonoBehaviour gridProviderBehaviour;

        [Tooltip("Rebuild when grid changes (Edit Mode too).")]
        [SerializeField] private bool autoRebuildOnGridChange = true;

        [Header("Pathing")]
        [SerializeField, Min(1)] private int costScale = 10;

        [Header("Debug Gizmos")]
        [SerializeField] private bool drawNodes = true;
        [SerializeField] private bool drawEdges = true;
        [SerializeField] private float gizmoNodeSize = 0.07f;

        /// <summary>
        /// Replaced with a new instance on every Rebuild, so nodes and edges from an earlier build
        /// are never reused.
        /// </summary>
        private GridGraph _graph = new GridGraph();
        /// <summary>
        /// Holds only the tiles whose CreateNodeInMap was set at the last Rebuild, untraversable
        /// ones included; path queries and gizmos read from here.
        /// </summary>
        private readonly Dictionary<S_GridIndex, Node<S_GridIndex>> _nodeByIndex = new Dictionary<S_GridIndex, Node<S_GridIndex>>(512);
        /// <summary>
        /// Every non-null tile from the last Rebuild, keyed by its index; a later tile with the
        /// same index replaces an earlier one.
        /// </summary>
        private readonly Dictionary<S_GridIndex, Mn_GridTile> _tileByIndex = new Dictionary<S_GridIndex, Mn_GridTile>(512);

        private I_GridProvider _grid;

        /// <summary>
        /// Set while a RebuildNextFrame coroutine is pending, so further GridChanged events before
        /// it runs start no more coroutines.
        /// </summary>
        private bool _rebuildQueued;

        public I_GridProvider GridProvider => _grid;

        /// <summary>
        /// Asks the provider directly rather than the cached lookup, so the answer reflects the
        /// grid even before or between rebuilds.
        /// </summary>
        public bool TryGetTile(S_GridIndex index, out Mn_GridTile tile)
        {
            EnsureGridCached();
            if (_grid != null) return _grid.TryGetTile(index, out tile);

            tile = null;
            return false;
        }

        /// <summary>
        /// Returns false with a null path when there is no provider, either index has no node,
        /// either node is untraversable, the search throws, or the result does not run from start
        /// to end.
        /// </summary>
        public bool TryFindPath(S_GridIndex start, S_GridIndex end, E_PathAlgorithm algorithm, out List<S_GridIndex> path)
        {
            path = null;

            EnsureGridCached();
            if (_grid == null) return false;

            // Must exist as nodes
            if (!_nodeByIndex.ContainsKey(start) || !_nodeByIndex.ContainsKey(end))
                return false;

            // Equal indices return a one-element path before the traversability check, so this
            // succeeds even on an untraversable cell that has a node.
            if (start.Equals(end))
            {
                path = new List<S_GridIndex>(1) { start };
                return true;
            }

            Node<S_GridIndex> startNode = _nodeByIndex[start];
            Node<S_GridIndex> endNode = _nodeByIndex[end];

            if (!startNode.IsTraversable() || !endNode.IsTraversable())
                return false;

            List<Node<S_GridIndex>> nodePath = null;

            try
            {
                nodePath = algorithm == E_PathAlgorithm.AStar
                    ? _graph.AStar(startNode, endNode)
                    : _graph.FindShortestPathByDijkstra(startNode, endNode);
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning($"[GridMap] Path search failed: {ex.Message}");
                return false;
            }

            if (nodePath == null || nodePath.Count == 0) return false;

            // Some implementations may return incomplete paths on failure; validate endpoints.
            if (nodePath[0] != startNode || nodePath[nodePath.Count - 1] != endNode) return false;

            // Node values are the indices they were created with in Rebuild, so the result runs
            // from start to end inclusive.
            path = new List<S_GridIndex>(nodePath.Count);
            for (int i = 0; i < nodePath.Count; i++)
                path.Add(nodePath[i].value);

            return true;
        }

        public void Rebuild()
        {
            EnsureGridCached();
            if (_grid == null) return;

            // A fresh graph whose shape is set before any nodes are added discards every node and
            // edge of the earlier build.
            _nodeByIndex.Clear();
            _tileByIndex.Clear();
            _graph = new GridGraph();
            _graph.SetShape(_grid.Shape);

            // Cache tiles
            var tiles = _grid.GetAllTiles();
            foreach (var tile in tiles)
            {
                if (tile == null) continue;
                _tileByIndex[tile.Index] = tile;
            }

            // Create nodes for tiles that request one
            foreach (var kv in _tileByIndex)
            {
                Mn_GridTile tile = kv.Value;
                if (tile == null) continue;
                // Tiles without CreateNodeInMap get no node, so they never appear in a path and
                // their neighbours treat them as absent.
                if (!tile.CreateNodeInMap) continue;

                // Untraversable tiles still get a node, so they appear in the gizmos, but the edge
                // pass gives them no edges.
                Node<S_GridIndex> node = _graph.AddNodeReturn(kv.Key);

                if (tile.Traversable)
                    node.BecomeTraversable();
                else
                    node.BecomeUntraversable();

                _nodeByIndex[kv.Key] = node;
            }

            // Add edges to neighbors
            foreach (var kv in _nodeByIndex)
            {
                S_GridIndex idx = kv.Key;
                Node<S_GridIndex> node = kv.Value;
                // Untraversable nodes are skipped both as sources and as targets, so they end up
                // with no edges at all.
                if (!node.IsTraversable()) continue;

                Mn_GridTile tile = _tileByIndex.TryGetValue(idx, out var t) ? t : null;
                // Costs below 1 are raised to 1, and a tile missing from the lookup counts as 1.
                float costA = tile != null ? Mathf.Max(1f, tile.TraversalCost) : 1f;

                var neighbors = GetNeighbors(idx, _grid.Shape);
                for (int i = 0; i < neighbors.Count; i++)
                {
                    S_GridIndex ni = neighbors[i];
                    if (!_nodeByIndex.TryGetValue(ni, out var other)) continue;
                    if (!other.IsTraversable()) continue;

                    // Avoid duplicates and self-links: a clamped index can repeat a neighbour or
                    // name the cell itself, and a pentagon diagonal is listed by one side only, so
                    // the edge is added once per pair, by whichever side lists it first.
                    if (other == node || node.edges.Exists(e => e.Other(node) == other)) continue;

                    Mn_GridTile otherTile = _tileByIndex.TryGetValue(ni, out var t2) ? t2 : null;
                    float costB = otherTile != null ? Mathf.Max(1f, otherTile.TraversalCost) : 1f;

                    // The weight is the mean cost of the two cells times costScale; for example,
                    // costs 1 and 2 with costScale 10 give (1+2)*0.5*10 = 15. The floor of 1 keeps
                    // every edge weight positive.
                    int weight = Mathf.RoundToInt((costA + costB) * 0.5f * costScale);
                    weight = Mathf.Max(1, weight);

                    _graph.AddEdge(node, other, weight);
                }

                // The neighbour list comes from ListPool, so it is returned here once per node and
                // must not be used after release.
                ListPool<S_GridIndex>.Release(neighbors);
            }
        }

        /// <summary>
        /// Resolves the provider once and keeps it while it stays non-null. It tries the assigned
        /// behaviour if that implements I_GridProvider, then the first such MonoBehaviour on this
        /// GameObject, then GetComponent. A provider found by search is written back to
        /// gridProviderBehaviour so the event hooks can reach it.
        /// </summary>
        private void EnsureGridCached()
        {
            if (_grid != null) return;

            // Explicit behaviour first
            if (gridProviderBehaviour != null)
            {
                if (gridProviderBehaviour is I_GridProvider provider)
                {
                    _grid = provider;
                    return;
                }

                // if someone assigned wrong behaviour, clear it
                if (gridProviderBehaviour != null) gridProviderBehaviour = null;
            }

            // Same GameObject search
            var all = GetComponents<MonoBehaviour>();
            for (int i = 0; i < all.Length; i++)
            {
                var mb = all[i];
                if (mb == null) continue;
                if (mb is I_GridProvider provider)
                {
                    _grid = provider;
                    gridProviderBehaviour = mb;
                    return;
                }
            }

            // Fallback: GetComponent<I_GridProvider>()
            _grid = GetComponent<I_GridProvider>();
            if (_grid != null && gridProviderBehaviour == null && _grid is MonoBehaviour mb2) gridProviderBehaviour = mb2;
        }

        /// <summary>
        /// Resolving here lets the hook find the grid; with auto rebuild off nothing is subscribed,
        /// so Rebuild must then be called by hand.
        /// </summary>
        private void OnEnable()
        {
            EnsureGridCached();
            HookGridEvents();
        }

        private void OnDisable()
        {
            UnhookGridEvents();
            // Cleared so that a grid change after re-enabling can queue a rebuild again.
            _rebuildQueued = false;
        }

        private void HookGridEvents()
        {
            if (!autoRebuildOnGridChange) return;

            EnsureGridCached();
            // Only an Mn_GridBase exposes GridChanged here; any other provider gets no automatic
            // rebuild.
            var baseGrid = (gridProviderBehaviour as Mn_GridBase) ?? (_grid as Mn_GridBase);
            if (baseGrid != null)
                baseGrid.GridChanged += QueueRebuild;
        }

        private void UnhookGridEvents()
        {
            // Runs whether or not the hook was added; removing a handler that was never added
            // leaves a C# event unchanged.
            var baseGrid = (gridProviderBehaviour as Mn_GridBase) ?? (_grid as Mn_GridBase);
            if (baseGrid != null)
                baseGrid.GridChanged -= QueueRebuild;
        }

        private void QueueRebuild()
        {
            if (_rebuildQueued) return;
            _rebuildQueued = true;

            // Coroutine so several changes in one frame cause a single rebuild.
            StartCoroutine(RebuildNextFrame());
        }

        private IEnumerator RebuildNextFrame()
        {
            yield return null; // wait one frame so grid regeneration completes first
            _rebuildQueued = false;
            Rebuild();
        }

        /// <summary>
        /// Returns a pooled list that the caller must release. Indices may fall outside the grid,
        /// and Rebuild drops those because they have no entry in _nodeByIndex. Hexagon example for
        /// odd row r=1, c=2: (0,2), (2,2), (1,1), (1,3), (0,3), (2,3); an even row uses column c-1
        /// for the diagonal pair instead.
        /// </summary>
        private static List<S_GridIndex> GetNeighbors(S_GridIndex a, E_TileShape shape)
        {
            var list = ListPool<S_GridIndex>.Get();

            switch (shape)
            {
                case E_TileShape.Pentagon:
                    // Full square neighbors + one deterministic diagonal by parity
                    list.Add(new S_GridIndex(a.r - 1, a.c, a.layer));
                    list.Add(new S_GridIndex(a.r + 1, a.c, a.layer));
                    list.Add(new S_GridIndex(a.r, a.c - 1, a.layer));
                    list.Add(new S_GridIndex(a.r, a.c + 1, a.layer));
                    // The parity of r+c picks one diagonal: (0,0) adds (-1,1), while (0,1) adds
                    // (1,0).
                    if (((a.r + a.c) & 1) == 0) list.Add(new S_GridIndex(a.r - 1, a.c + 1, a.layer));
                    else list.Add(new S_GridIndex(a.r + 1, a.c - 1, a.layer));
                    break;

                case E_TileShape.Hexagon:
                    // Odd-r offset coordinates neighbors
                    bool odd = (a.r & 1) == 1;
                    list.Add(new S_GridIndex(a.r - 1, a.c, a.layer));
                    list.Add(new S_GridIndex(a.r + 1, a.c, a.layer));
                    list.Add(new S_GridIndex(a.r, a.c - 1, a.layer));
                    list.Add(new S_GridIndex(a.r, a.c + 1, a.layer));

                    if (odd)
                    {
                        list.Add(new S_GridIndex(a.r - 1, a.c + 1, a.layer));
                        list.Add(new S_GridIndex(a.r + 1, a.c + 1, a.layer));
                    }
                    else
                    {
                        list.Add(new S_GridIndex(a.r - 1, a.c - 1, a.layer));
                        list.Add(new S_GridIndex(a.r + 1, a.c - 1, a.layer));
                    }
                    break;

                case E_TileShape.Square:
                default:
                    list.Add(new S_GridIndex(a.r - 1, a.c, a.layer));
                    list.Add(new S_GridIndex(a.r + 1, a.c, a.layer));
                    list.Add(new S_GridIndex(a.r, a.c - 1, a.layer));
                    list.Add(new S_GridIndex(a.r, a.c + 1, a.layer));
                    break;
            }

            return list;
        }

        private void OnDrawGizmosSelected()
        {
            if (!drawNodes && !drawEdges) return;

            EnsureGridCached();
            if (_grid == null) return;

            // Nodes
            if (drawNodes)
            {
                // The identity matrix makes the positions from GetWorldPosition draw as plain
                // world coordinates.
                Gizmos.matrix = Matrix4x4.identity;
                foreach (var kv in _nodeByIndex)
                {
                    var idx = kv.Key;
                    var node = kv.Value;
                    if (node == null) continue;

                    Vector3 p = _grid.GetWorldPosition(idx);
                    // Green marks traversable nodes and red marks untraversable ones, as of the
                    // last Rebuild rather than the current tile state.
                    Gizmos.color = node.IsTraversable() ? Color.green : Color.red;
                    Gizmos.DrawSphere(p, gizmoNodeSize);
                }
            }

            // Edges
            if (drawEdges)
            {
                Gizmos.color = new Color(1f, 1f, 1f, 0.35f);
                var nodes = _graph != null ? _graph.GetNodeList() : null;
                if (nodes == null) return;

                // Draw each undirected edge once
                var drawn = new HashSet<Edge<S_GridIndex>>();

                foreach (var node in nodes)
                {
                    if (node == null) continue;

                    for (int i = 0; i < node.edges.Count; i++)
                    {
                        var edge = node.edges[i];
                        if (edge == null) continue;
                        // The same Edge object can sit in both endpoints' lists, and HashSet.Add
                        // returns false the second time it is seen.
                        if (!drawn.Add(edge)) continue;

                        Vector3 p1 = _grid.GetWorldPosition(edge.node1.value);
                        Vector3 p2 = _grid.GetWorldPosition(edge.node2.value);
                        Gizmos.DrawLine(p1, p2);
                    }
                }
            }
        }
    }
}
