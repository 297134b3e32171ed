using System.Collections.Generic;

namespace TALLELIX.GameplaySystems.GridSystem
{
    /// <summary>
    /// A graph node holding a value and its edges; an untraversable node is never entered by a
    /// search.
    /// </summary>
    public class Node<T>
    {
        public T value;
        public List<Edge<T>> edges = new List<Edge<T>>();
        private bool traversable = true;

        public Node(T value)
        {
            this.value = value;
        }

        public bool IsTraversable() => traversable;
        public void BecomeTraversable() => traversable = true;
        public void BecomeUntraversable() => traversable = false;
    }
}
