using System.Collections.Generic;

namespace UnityGamesToolkit.Runtime
{
    /// <summary>
    /// List helpers the quiz and the chat use; the random ones draw from UnityEngine.Random.
    /// </summary>
    public static class ListExtension
    {
        /// <summary>
        /// The last element; throws on an empty list.
        /// </summary>
        public static T Last<T>(this List<T> list)
        {
            return list[list.Count - 1];
        }

        /// <summary>
        /// Shuffles the list in place (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(this List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        /// <summary>
        /// An element picked at random; throws on an empty list.
        /// </summary>
        public static T RandomElement<T>(this List<T> list)
        {
            return list[UnityEngine.Random.Range(0, list.Count)];
        }
    }
}
