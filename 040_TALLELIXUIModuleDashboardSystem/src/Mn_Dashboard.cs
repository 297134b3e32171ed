/*
 * Turns the rows stored in a table-rows asset into pooled UI row objects inside an auto-resizing
 * layout. A full rebuild empties the layout, then sends each stored element through AddElement.
 * AddElement takes a holder from the pool, activates it, gives it the row and only then adds it to
 * the layout. RemoveElement works in reverse, searching the layout's items for the row.
 */
using System.Collections.Generic;
using UnityEngine;
using TALLELIX.UIModule.LayoutAutoResize;
using TALLELIX.UtilitySystems.PoolingSystem;
using TALLELIX.Data.DatabaseSystem;
using TALLELIX.Data.DictionarySystem;

namespace TALLELIX.UIModule.DashboardSystem
{
    /// <summary>
    /// Builds the entire dashboard from a database (SO_TableRowsDatabase).
    /// Does NOT generate any data: it only displays what is already in the database.
    /// </summary>
    public class Mn_Dashboard : MonoBehaviour
    {
        [SerializeField]
        private Mn_Pooler pooler;

        [SerializeField]
        private Mn_LayoutAutoResize layoutAutoResize;

        [SerializeField]
        private SO_TableRowsDatabase tableRowsDatabase;

        public void UpdateEntireDashboard()
        {
            layoutAutoResize.ClearChildren();
            List<DatabaseElement<S_TableRow>> rows = tableRowsDatabase.GetElements();
            foreach (DatabaseElement<S_TableRow> _element in rows)
            {
                AddElement(_element.GetInfo());
            }
        }

        public void AddElement(S_TableRow row)
        {
            // The holder is activated and given its row before it joins the layout.
            Mn_TableRowHolder holder = pooler.GetFirstAvailableComponent<Mn_TableRowHolder>();
            pooler.ActivateComponent<Mn_TableRowHolder>(holder);
            holder.SetRow(row);
            layoutAutoResize.AddItem(holder.gameObject);
        }

        public void RemoveElement(S_TableRow row)
        {
            List<GameObject> items = layoutAutoResize.GetAllItems();
            foreach (GameObject _item in items)
            {
                Mn_TableRowHolder holder = _item.GetComponent<Mn_TableRowHolder>();
                // The == operator on S_TableRow compares values: same table name and same set of
                // column pairs. Because of the break, when several holders show identical rows
                // only the first one is removed.
                if (holder.CurrentRow == row)
                {
                    layoutAutoResize.RemoveItem(holder.gameObject);
                    break;
                }
            }
        }
    }
}
