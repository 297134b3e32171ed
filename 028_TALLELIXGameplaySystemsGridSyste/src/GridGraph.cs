using System;
using System.Collections.Generic;

namespace TALLELIX.GameplaySystems.GridSystem
{
    /// <summary>
    /// Weighted undirected graph of grid cells with cheapest-path searches (Dijkstra, and A* guided
    /// by the number of grid steps left times the cheapest edge).
    /// </summary>
    public class GridGraph
    {
        private readonly List<Node<S_GridIndex>> nodes = new List<Node<S_GridIndex>>();
        private E_TileShape shape = E_TileShape.Square;
        private int minWeight = int.MaxValue;

        /// <summary>
        /// The shape decides how many steps at least separate two cells (A*'s estimate).
        /// </summary>
        public void SetShape(E_TileShape newShape) => shape = newShape;

        public Node<S_GridIndex> AddNodeReturn(S_GridIndex value)
        {
            var node = new Node<S_GridIndex>(value);
            nodes.Add(node);
            return node;
        }

        public void AddEdge(Node<S_GridIndex> a, Node<S_GridIndex> b, int weight)
        {
            var edge = new Edge<S_GridIndex>(a, b, weight);
            a.edges.Add(edge);
            b.edges.Add(edge);
            minWeight = Math.Min(minWeight, weight);
        }

        public List<Node<S_GridIndex>> GetNodeList() => nodes;

        public List<Node<S_GridIndex>> AStar(Node<S_GridIndex> start, Node<S_GridIndex> end) => Search(start, end, true);

        public List<Node<S_GridIndex>> FindShortestPathByDijkstra(Node<S_GridIndex> start, Node<S_GridIndex> end) => Search(start, end, false);

        /// <summary>
        /// Lower bound of the steps between two cells: square steps change r or c by one, hexagon
        /// and pentagon steps change each by at most one.
        /// </summary>
        private int Steps(S_GridIndex a, S_GridIndex b)
        {
            int dr = Math.Abs(a.r - b.r), dc = Math.Abs(a.c - b.c);
            return shape == E_TileShape.Square ? dr + dc : Math.Max(dr, dc);
        }

        /// <summary>
        /// Cheapest path from start to end through traversable nodes, both included; null when
        /// there is none.
        /// </summary>
        private List<Node<S_GridIndex>> Search(Node<S_GridIndex> start, Node<S_GridIndex> end, bool guided)
        {
            var cost = new Dictionary<Node<S_GridIndex>, int> { [start] = 0 };
            var previous = new Dictionary<Node<S_GridIndex>, Node<S_GridIndex>>();
            var done = new HashSet<Node<S_GridIndex>>();
            var open = new PriorityQueue<Node<S_GridIndex>, int>();
            open.Enqueue(start, 0);

            while (open.TryDequeue(out var current, out _))
            {
                if (!done.Add(current)) continue;
                if (current == end) break;

                foreach (var edge in current.edges)
                {
                    var next = edge.Other(current);
                    if (!next.IsTraversable() || done.Contains(next)) continue;
                    int newCost = cost[current] + edge.weight;
                    if (cost.TryGetValue(next, out int known) && known <= newCost) continue;
                    cost[next] = newCost;
                    previous[next] = current;
                    open.Enqueue(next, newCost + (guided ? Steps(next.value, end.value) * minWeight : 0));
                }
            }

            if (!done.Contains(end)) return null;
            var path = new List<Node<S_GridIndex>> { end };
            while (path[0] != start) path.Insert(0, previous[path[0]]);
            return path;
        }
    }
}
