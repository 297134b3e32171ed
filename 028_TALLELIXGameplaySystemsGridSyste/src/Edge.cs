namespace TALLELIX.GameplaySystems.GridSystem
{
    /// <summary>
    /// An undirected weighted link, listed in the edges of both of its nodes.
    /// </summary>
    public class Edge<T>
    {
        public Node<T> node1;
        public Node<T> node2;
        public int weight;

        public Edge(Node<T> node1, Node<T> node2, int weight)
        {
            this.node1 = node1;
            this.node2 = node2;
            this.weight = weight;
        }

        public Node<T> Other(Node<T> node) => node == node1 ? node2 : node1;
    }
}
