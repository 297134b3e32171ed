/*
 * Keeps one S_TableRow on a GameObject for the dashboard, with a version counter that rises by one
 * on each SetRow. Reads go through the stored field after Initialize. TryGetValue and
 * GetKeysSnapshot walk the row's underlying pair list directly instead of using the row's own
 * accessors.
 */
using System.Collections.Generic;
using UnityEngine;
using TALLELIX.Data.DictionarySystem;

namespace TALLELIX.UIModule.DashboardSystem
{
    /// <summary>
    /// Runtime holder for a single database row.
    /// Does NOT require any custom serialization type: the row is stored as a S_TableRow (dictionary).
    /// </summary>
    [AddComponentMenu("TALLELIX/Database/Mn Table Row Holder")]
    public class Mn_TableRowHolder : MonoBehaviour
    {
        [Header("Runtime Row")]
        [SerializeField]
        private S_TableRow currentRow;

        [SerializeField, HideInInspector]
        private int version;

        public int Version
        {
            get { return version; }
        }

        public S_TableRow CurrentRow
        {
            get
            {
                // Initialize runs on the stored field, but since S_TableRow is a struct, the
                // getter returns a copy. Changes made through that copy don't reach the holder.
                currentRow.Initialize();
                return currentRow;
            }
        }

        public void SetRow(S_TableRow row)
        {
            // The row arrives as a copy; it is initialized first and then stored.
            row.Initialize();
            currentRow = row;
            version += 1;
        }

        public bool TryGetValue(string key, out string value)
        {
            value = "";
            currentRow.Initialize();

            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }

            // The key is trimmed here, but stored keys are compared as they are.
            string target = key.Trim();

            S_Dictionary<string, string> dict = currentRow.columns;
            dict.Initialize();
            if (dict.list == null)
            {
                return false;
            }

            for (int i = 0; i < dict.list.Count; i++)
            {
                BiType<string, string> pair = dict.list[i];
                if (pair == null)
                {
                    continue;
                }

                // Matching ignores case, so "Name" finds a stored "name". The first match in list
                // order wins.
                if (string.Equals(pair.key, target, System.StringComparison.OrdinalIgnoreCase))
                {
                    value = pair.value ?? "";
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns all currently present column keys.
        /// </summary>
        public List<string> GetKeysSnapshot()
        {
            currentRow.Initialize();
            S_Dictionary<string, string> dict = currentRow.columns;
            dict.Initialize();

            List<string> keys = new List<string>();

            if (dict.list == null)
            {
                return keys;
            }

            for (int i = 0; i < dict.list.Count; i++)
            {
                BiType<string, string> pair = dict.list[i];
                if (pair == null)
                {
                    continue;
                }

                // Null entries and blank keys are left out; the other keys are copied into a new
                // list untrimmed.
                if (string.IsNullOrWhiteSpace(pair.key))
                {
                    continue;
                }

                keys.Add(pair.key);
            }

            return keys;
        }
    }
}
