using System;
using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.Data.DatabaseSystem
{
    /// <summary>
    /// Represents a generic database that can store and manage data of a specified type.
    /// </summary>
    /// <typeparam name="T">The type of data to be stored in the database.</typeparam>
    public abstract class SO_GenericDatabase<T> : ScriptableObject
    {
        /// <summary>
        /// Abstract method to add an element to the database with a specified identifier and information.
        /// </summary>
        /// <param name="id">The unique identifier of the element.</param>
        /// <param name="info">The information associated with the element.</param>
        public abstract void AddElement(string id, T info);

        /// <summary>
        /// Abstract method to modify an existing element in the database based on its identifier.
        /// </summary>
        /// <param name="id">The unique identifier of the element to be modified.</param>
        /// <param name="info">The new information to replace the existing information.</param>
        public abstract void ModifyElement(string id, T info);

        /// <summary>
        /// Abstract method to delete an element from the database based on its identifier.
        /// </summary>
        /// <param name="id">The unique identifier of the element to be deleted.</param>
        public abstract void DeleteElement(string id);

        /// <summary>
        /// Abstract method to clear all elements from the database.
        /// </summary>
        public abstract void ClearDatabase();

        /// <summary>
        /// Abstract method to retrieve an element from the database based on its identifier.
        /// </summary>
        /// <param name="id">The unique identifier of the element to be retrieved.</param>
        /// <returns>A tuple containing a boolean indicating success and the retrieved element, or null if not found.</returns>
        public abstract Tuple<bool,DatabaseElement<T>> GetElement(string id);

        /// <summary>
        /// Abstract method to get a list of all elements in the database.
        /// </summary>
        /// <returns>A list of all elements in the database.</returns>
        public abstract List<DatabaseElement<T>> GetElements();

        /// <summary>
        /// Retrieves a random element from the database, useful for scenarios where a random selection is needed.
        /// </summary>
        /// <returns>A random element from the database.</returns>
        public abstract DatabaseElement<T> GetRandomElement();


    }
}
