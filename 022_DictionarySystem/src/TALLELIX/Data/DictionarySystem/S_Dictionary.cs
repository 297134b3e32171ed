using System;
using System.Collections.Generic;

namespace TALLELIX.Data.DictionarySystem
{
    /// <summary>
    /// A serializable custom dictionary in TALLELIX
    /// </summary>
    /// <typeparam name="T">Key type</typeparam>
    /// <typeparam name="T1">Value type</typeparam>
    [Serializable]
    public struct S_Dictionary<T, T1>
    {
        /// <summary>
        /// A list of pairs is stored because Unity does not serialize Dictionary; the list may be
        /// null until Initialize runs.
        /// </summary>
        [UnityEngine.SerializeField]
        public List<BiType<T, T1>> list;

        /// <summary>
        /// Initializes the list if it hasn't been created yet
        /// </summary>
        public void Initialize()
        {
            if (list == null)
                list = new List<BiType<T, T1>>();
        }

        /// <summary>
        /// Creates a clone of this dictionary
        /// </summary>
        public S_Dictionary<T, T1> GetClone()
        {
            S_Dictionary<T, T1> clone = new S_Dictionary<T, T1>();
            clone.Initialize();
            foreach (var item in list ?? new List<BiType<T, T1>>())
            {
                clone.list.Add(new BiType<T, T1>(item.key, item.value));
            }
            return clone;
        }

        /// <summary>
        /// Receives the value as a property
        /// </summary>
        /// <param name="key">Key to search</param>
        /// <returns>Returns the value</returns>
        /// <exception cref="KeyNotFoundException"></exception>
        public T1 this[T key]
        {
            get
            {
                Initialize();
                foreach (var item in list)
                {
                    if (EqualityComparer<T>.Default.Equals(item.key, key))
                    {
                        return item.value;
                    }
                }
                throw new KeyNotFoundException(string.Format("Key '{0}' not found in S_Dictionary.", key));
            }
            // The setter updates the first pair with the key in place, and appends a pair only
            // when none matches.
            set
            {
                Initialize();
                for (int i = 0; i < list.Count; i++)
                {
                    if (EqualityComparer<T>.Default.Equals(list[i].key, key))
                    {
                        list[i].value = value; // Actualiza el valor
                        return;
                    }
                }
                // Si no se encontró, se agrega un nuevo par
                list.Add(new BiType<T, T1>(key, value));
            }
        }
    }
}
