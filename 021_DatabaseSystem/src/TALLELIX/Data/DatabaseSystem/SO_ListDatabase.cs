/*
 * Stores the elements in one serialized list and implements every database operation over it.
 * Adding, modifying and deleting each call GetElement first, so its first-match linear search
 * decides both duplicates and existence. A failed check only logs a warning and leaves the list
 * unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.Data.DatabaseSystem
{
    /// <summary>
    /// Represents a list-based database derived from SO_GenericDatabase.
    /// </summary>
    /// <typeparam name="T">The type of elements to be stored in the list-based database.</typeparam>
    public abstract partial class SO_ListDatabase<T> : SO_GenericDatabase<T>
    {
        /// <summary>
        /// Serialized so the entries are saved in the asset; GetElements returns this same list,
        /// not a copy.
        /// </summary>
        [SerializeField]
        protected List<DatabaseElement<T>> elements = new List<DatabaseElement<T>>();

        public override void AddElement(string id, T info)
        {
            // Ids stay unique because GetElement returns only the first match.
            if (GetElement(id).Item1) { Debug.LogWarning("Error! The element with the id " + id + " already exists!"); return; }
            elements.Add(new DatabaseElement<T>(id, info));
        }

        public override void ModifyElement(string id, T info)
        {
            var found = GetElement(id);
            // Updates the stored element in place, so its id and list position stay the same.
            if (found.Item1) found.Item2.SetInfo(info);
            else Debug.LogWarning("Error! The element with the id " + id + " doesn't exist!");
        }

        public override void DeleteElement(string id)
        {
            var found = GetElement(id);
            if (found.Item1) elements.Remove(found.Item2);
            else Debug.LogWarning("Error! The element with the id " + id + " doesn't exist!");
        }

        public override Tuple<bool, DatabaseElement<T>> GetElement(string id)
        {
            // Find returns null when no id matches, and that null becomes the false flag.
            var e = elements.Find(p => p.Getid() == id);
            return new Tuple<bool, DatabaseElement<T>>(e != null, e);
        }

        public override List<DatabaseElement<T>> GetElements() { return elements; }

        public override DatabaseElement<T> GetRandomElement()
        {
            // Integer Random.Range excludes the maximum, so with 3 elements the index is 0, 1 or
            // 2.
            return elements.Count == 0 ? null : elements[UnityEngine.Random.Range(0, elements.Count)];
        }

        public override void ClearDatabase() { elements.Clear(); }
    }
}
