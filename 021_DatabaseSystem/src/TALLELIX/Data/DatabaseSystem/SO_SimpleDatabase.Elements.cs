/*
 * Keeps database entries in a serialized list of id/info pairs and offers add, modify, delete,
 * lookup, random pick and clear over it. Each id-based operation relies on GetElement's linear
 * scan, which returns a found flag plus the match; failures log a warning rather than throwing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.Data.DatabaseSystem
{
    public abstract partial class SO_SimpleDatabase<T> : SO_GenericDatabase<T> where T : struct
    {
        [SerializeField]
        protected List<DatabaseElement<T>> elements;

        public override void AddElement(string id, T info)
        {
            // Adding only when the lookup fails keeps ids unique as long as entries arrive through
            // this method.
            if (!GetElement(id).Item1)
            {
                elements.Add(new DatabaseElement<T>(id, info));
                return;
            }
            Debug.LogWarning("Error! The Option with the id " + id + " already exists!");
        }
        public override void ModifyElement(string id, T info)
        {
            if (GetElement(id).Item1)
            {
                GetElement(id).Item2.SetInfo(info);
                return;
            }
            Debug.LogWarning("Error! The Option with the id " + id + " doesn't exist!");

        }

        public override void DeleteElement(string id)
        {
            if (GetElement(id).Item1)
            {
                elements.Remove(GetElement(id).Item2);
                return;
            }
            Debug.LogWarning("Error! The Option with the id " + id + " doesn't exist!");
        }

        public override Tuple<bool, DatabaseElement<T>> GetElement(string id)
        {
            // The first element with an equal id wins; callers must check Item1, since Item2 is
            // null when nothing matches.
            foreach (var p in elements)
            {
                if (p.Getid() == id)
                {
                    return new Tuple<bool, DatabaseElement<T>>(true, p);
                }
            }
            return new Tuple<bool, DatabaseElement<T>>(false, null);
        }

        public override List<DatabaseElement<T>> GetElements()
        {
            // The live list itself is returned, so caller changes alter the database.
            return elements;
        }

        public override DatabaseElement<T> GetRandomElement()
        {
            // The integer overload excludes the upper bound, giving indices 0 to Count-1; an empty
            // list makes index 0 out of range.
            return elements[UnityEngine.Random.Range(0, elements.Count)];
        }

        public override void ClearDatabase()
        {
            elements.Clear();
        }
    }
}
