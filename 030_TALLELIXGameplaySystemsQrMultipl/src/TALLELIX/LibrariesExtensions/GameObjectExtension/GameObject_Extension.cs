using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.LibrariesExtensions.GameObjectExtension
{
    /// <summary>
    /// Extension methods for a GameObject's direct children.
    /// </summary>
    public static class GameObject_Extension
    {
        /// <summary>
        /// The direct children of the GameObject, in sibling order.
        /// </summary>
        public static List<GameObject> GetChildren(this GameObject gameObject)
        {
            var children = new List<GameObject>();
            foreach (Transform child in gameObject.transform)
            {
                children.Add(child.gameObject);
            }
            return children;
        }

        /// <summary>
        /// Destroys every direct child (at the end of the frame, as Destroy does).
        /// </summary>
        public static void DestroyAllChildren(this GameObject gameObject)
        {
            foreach (var child in gameObject.GetChildren())
            {
                Object.Destroy(child);
            }
        }
    }
}
