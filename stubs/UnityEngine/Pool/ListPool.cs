// Stand-in of the Unity engine API: ListPool<T> hands out cleared lists and takes them back.
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public static class ListPool<T>
    {
        static readonly Stack<List<T>> s_Free = new Stack<List<T>>();

        public static List<T> Get()
        {
            lock (s_Free) return s_Free.Count > 0 ? s_Free.Pop() : new List<T>();
        }

        public static void Release(List<T> toRelease)
        {
            toRelease.Clear();
            lock (s_Free) s_Free.Push(toRelease);
        }
    }
}
