using UnityEngine;
using TALLELIX.Data.DatabaseSystem;
using System.Collections.Generic;

namespace TALLELIX.UIModule.DashboardSystem
{
    /// <summary>
    /// Asset that holds downloaded table rows. Every public entry point calls Ensure first, so the
    /// element list is never null when used.
    /// </summary>
    [CreateAssetMenu(menuName = "TALLELIX/Database/Table Rows Database", fileName = "SO_TableRowsDatabase")]
    public class SO_TableRowsDatabase : SO_SimpleDatabase<S_TableRow>
    {
        private void OnEnable()
        {
            Ensure();
        }

        private void OnValidate()
        {
            Ensure();
        }

        /// <summary>
        /// Creates the list only when it is null. The list can be null on a new or deserialized
        /// asset before OnEnable runs.
        /// </summary>
        private void Ensure()
        {
            if (elements == null)
            {
                elements = new List<DatabaseElement<S_TableRow>>();
            }
        }

        /// <summary>
        /// Removes all elements.
        /// </summary>
        public override void ClearDatabase()
        {
            Ensure();
            elements.Clear();
        }

        /// <summary>
        /// Adds a new element and ensures runtime initialization.
        /// </summary>
        /// <param name="id">The element identifier.</param>
        /// <param name="info">The element payload.</param>
        public override void AddElement(string id, S_TableRow info)
        {
            Ensure();
            // Initialize runs on the caller's copy of the struct before it is stored, so the
            // stored row always has initialized columns.
            info.Initialize();
            base.AddElement(id, info);
        }

        /// <summary>
        /// Modifies an existing element and ensures runtime initialization.
        /// </summary>
        /// <param name="id">The element identifier.</param>
        /// <param name="info">The updated payload.</param>
        public override void ModifyElement(string id, S_TableRow info)
        {
            Ensure();
            info.Initialize();
            base.ModifyElement(id, info);
        }

        /// <summary>
        /// Retrieves an element by identifier.
        /// </summary>
        /// <param name="id">The element identifier.</param>
        /// <returns>Success flag and element (or null).</returns>
        public override System.Tuple<bool, DatabaseElement<S_TableRow>> GetElement(string id)
        {
            Ensure();
            return base.GetElement(id);
        }

        /// <summary>
        /// Returns all elements.
        /// </summary>
        /// <returns>List of elements.</returns>
        public override List<DatabaseElement<S_TableRow>> GetElements()
        {
            Ensure();
            return base.GetElements();
        }

        /// <summary>
        /// Returns a random element.
        /// </summary>
        /// <returns>A random element or null.</returns>
        public override DatabaseElement<S_TableRow> GetRandomElement()
        {
            Ensure();
            // An empty list returns null here instead of being passed on to the base random pick.
            if (elements.Count <= 0)
            {
                return null;
            }
            return base.GetRandomElement();
        }

        /// <summary>
        /// Inserts or updates a row element by identifier.
        /// </summary>
        /// <param name="id">The element identifier.</param>
        /// <param name="info">The row payload.</param>
        public void Upsert(string id, S_TableRow info)
        {
            Ensure();
            info.Initialize();

            var found = GetElement(id);
            if (found.Item1)
            {
                ModifyElement(id, info);
            }
            else
            {
                AddElement(id, info);
            }
        }
    }
}
