using System;
using System.Collections.Generic;
using TALLELIX.UtilitySystems.RandomicListElementsSystem;
using UnityEngine;

namespace TALLELIX.Data.DatabaseSystem
{
    /// <summary>
    /// Represents a randomic database derived from SO_GenericDatabase.
    /// </summary>
    /// <typeparam name="T">The type of elements to be stored in the randomic database.</typeparam>
    public abstract partial class SO_RandomicDatabase<T> : SO_GenericDatabase<T>
    {
        /// <summary>
        /// The elements with their weights; GetRandomElement draws by weight.
        /// </summary>
        [SerializeField]
        protected RandomicList<DatabaseElement<T>> elements = new RandomicList<DatabaseElement<T>>();

        public override void AddElement(string id, T info)
        {
            if (GetElement(id).Item1) { Debug.LogWarning("Error! The element with the id " + id + " already exists!"); return; }
            elements.Add(new DatabaseElement<T>(id, info));
        }

        public override void ModifyElement(string id, T info)
        {
            var found = GetElement(id);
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
            var e = elements.Elements.Find(p => p.item.Getid() == id);
            return new Tuple<bool, DatabaseElement<T>>(e != null, e?.item);
        }

        public override List<DatabaseElement<T>> GetElements() { return elements.Elements.ConvertAll(p => p.item); }

        /// <summary>
        /// Draws an element with a chance equal to its share of the weights.
        /// </summary>
        public override DatabaseElement<T> GetRandomElement()
        {
            return elements.Elements.Count == 0 ? null : elements.GetRandomElement();
        }

        public override void ClearDatabase() { elements.Elements.Clear(); }
    }
}
