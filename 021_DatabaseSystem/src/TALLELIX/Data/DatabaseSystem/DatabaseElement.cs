using System;
using TALLELIX.UtilitySystems.CopyPasteSystem;
using UnityEngine;

namespace TALLELIX.Data.DatabaseSystem
{
    /// <summary>
    /// Represents an element within a database, containing a unique identifier and associated information.
    /// </summary>
    /// <typeparam name="T">The type of information stored in the database element.</typeparam>
    [Serializable]
    public class DatabaseElement<T>
    {
        /// <summary>
        /// Unique identifier for the database element.
        /// </summary>
        [CopyPaste] [SerializeField] protected string id;

        /// <summary>
        /// Information associated with the database element.
        /// </summary>
        [SerializeField] protected T info;

        /// <summary>
        /// Initializes a DatabaseElement with the specified identifier and information.
        /// </summary>
        /// <param name="_id">The unique identifier for the database element.</param>
        /// <param name="_info">The information associated with the database element.</param>
        public DatabaseElement(string _id, T _info) { Setid(_id); SetInfo(_info); }

        /// <summary>
        /// Sets the unique identifier for the database element. Logs a warning if the provided identifier is null or empty.
        /// </summary>
        /// <param name="_id">The unique identifier for the database element.</param>
        public void Setid(string _id) { if (!string.IsNullOrEmpty(_id)) id = _id; else Debug.LogWarning("Error! Id can't be null or empty"); }

        /// <summary>
        /// Sets the information associated with the database element.
        /// </summary>
        /// <param name="_info">The information associated with the database element.</param>
        public void SetInfo(T _info) { info = _info; }

        /// <summary>
        /// Gets the unique identifier of the database element.
        /// </summary>
        /// <returns>The unique identifier as a string.</returns>
        public string Getid() { return id; }

        /// <summary>
        /// Gets the information associated with the database element.
        /// </summary>
        /// <returns>The information of type T.</returns>
        public T GetInfo() { return info; }
    }
}
