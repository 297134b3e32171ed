/*
 * Downloads one table with a form-post request and copies its rows into a table-rows asset.
 * BuildFormData builds the form, ExecuteOperation sends it, and OnRawJsonReceived parses the reply
 * with JsonUtility into the nested ApiResponse, Row and Column classes. Each row that has columns
 * becomes an S_TableRow filled key by key, then is upserted under an id. That id is the preferred
 * column's value or the row index, with an optional table-name prefix. The optional clear runs
 * only after the reply has parsed with status "ok" and has a rows array, so a failed download
 * leaves the asset's previous contents in place.
 */
using System;
using UnityEngine;
using TALLELIX.Data.DictionarySystem;
using TALLELIX.Api.PhpConnectionSystem;

namespace TALLELIX.UIModule.DashboardSystem
{
    /// <summary>
    /// Sends a request that downloads a table and stores each row into SO_TableRowsDatabase.
    ///
    /// Expected response:
    /// {
    ///   "status":"ok",
    ///   "count":3,
    ///   "table":"my_table",
    ///   "rows":[
    ///     { "columns":[ {"key":"id","value":"123"}, {"key":"name","value":"Example"} ] }
    ///   ]
    /// }
    ///
    /// The element ID in the database is built from (tableName + preferredIdColumn value, or the row index).
    /// </summary>
    [AddComponentMenu("TALLELIX/PHP/Database/Mn Php Download Table To Rows Database")]
    public class Mn_PhpDownloadTableToRowsDatabase : Mn_PhpOperationBase
    {
        [Header("Target Database")]
        [SerializeField]
        private SO_TableRowsDatabase targetDatabase;

        [SerializeField]
        private bool clearBeforeLoad = true;

        [Header("Request Options")]
        [Tooltip("0 = no limit (downloads all). Use >0 to protect from huge tables.")]
        [SerializeField]
        private int maxRows = 0;

        [SerializeField]
        private int offset = 0;

        [Header("Row Id Strategy")]
        [Tooltip("If present in the row, this column will be used as row id. Otherwise fallback is rowIndex.")]
        [SerializeField]
        private string preferredIdColumn = "id";

        [Tooltip("If true, final element id is '{tableName}:{rawId}'. Strongly suggested to avoid collisions.")]
        [SerializeField]
        private bool prefixIdWithTableName = true;

        protected override WWWForm BuildFormData()
        {
            if (string.IsNullOrWhiteSpace(tableName))
            {
                // Throwing here stops the request before any form is built.
                throw new System.Exception("tableName is empty (set it in Inspector).");
            }

            WWWForm form = new WWWForm();
            form.AddField("tableName", tableName.Trim());

            // Zero or negative limits and offsets add no field at all, so the defaults send only
            // tableName.
            if (maxRows > 0)
            {
                form.AddField("maxRows", maxRows);
            }

            if (offset > 0)
            {
                form.AddField("offset", offset);
            }

            return form;
        }

        protected override void ExecuteOperation(WWWForm formData)
        {
            SendRequest(formData);
        }

        protected override void OnRawJsonReceived(string jsonResponse)
        {
            if (targetDatabase == null)
            {
                if (debugMode)
                {
                    Debug.LogError("[PHP][RowsDB] targetDatabase is NULL.", this);
                }
                return;
            }

            if (string.IsNullOrWhiteSpace(jsonResponse))
            {
                if (debugMode)
                {
                    Debug.LogError("[PHP][RowsDB] Empty JSON.", this);
                }
                return;
            }

            ApiResponse response;
            try
            {
                // JsonUtility fills only public fields of [Serializable] classes whose names match
                // the JSON keys. Keys that are absent leave their fields at default values, such
                // as a null rows array.
                response = JsonUtility.FromJson<ApiResponse>(jsonResponse);
            }
            catch (Exception _e)
            {
                if (debugMode)
                {
                    Debug.LogError("[PHP][RowsDB] JSON parse failed: " + _e.Message, this);
                }
                return;
            }

            // A response with no rows array, or an error reply, also returns before the clear step.
            if (response == null || response.rows == null || response.status != "ok")
            {
                return;
            }

            // The clear runs only after every validation has passed, so an empty but valid rows
            // array still empties the asset.
            if (clearBeforeLoad)
            {
                targetDatabase.ClearDatabase();
            }

            // _idx counts every entry, including those skipped below, so fallback ids keep
            // response positions. With entries 0 and 2 valid and entry 1 empty, the ids are "0"
            // and "2".
            for (int _idx = 0; _idx < response.rows.Length; _idx++)
            {
                Row rowInput = response.rows[_idx];
                if (rowInput == null || rowInput.columns == null || rowInput.columns.Length <= 0)
                {
                    continue;
                }

                S_TableRow row = new S_TableRow
                {
                    table = Safe(tableName)
                };
                // Initialize runs before any Set so the columns dictionary is ready.
                row.Initialize();

                for (int _colIdx = 0; _colIdx < rowInput.columns.Length; _colIdx++)
                {
                    Column column = rowInput.columns[_colIdx];
                    if (column == null)
                    {
                        continue;
                    }

                    // A null key becomes "" and is skipped, while a null value is stored as "".
                    string _k = Safe(column.key);
                    if (string.IsNullOrWhiteSpace(_k))
                    {
                        continue;
                    }

                    string _v = Safe(column.value);
                    row.Set(_k, _v);
                }

                // With preferredIdColumn "id", a row holding id " 123 " gives "123". A row without
                // that column gives its index instead.
                string rawId = ResolveRawId(row, preferredIdColumn, _idx);

                // Example: tableName "my_table" and rawId "123" give "my_table:123".
                string finalId = prefixIdWithTableName
                    ? (Safe(tableName) + ":" + rawId)
                    : rawId;

                // If a later row resolves to the same id, Upsert finds the existing element and
                // modifies it instead of adding a second one.
                targetDatabase.Upsert(finalId, row);
            }
        }

        /// <summary>
        /// Field names mirror the JSON keys of the expected response exactly.
        /// </summary>
        [Serializable]
        private class ApiResponse
        {
            public string status;
            public string message;
            public string table;
            public int count;
            public Row[] rows;
        }

        [Serializable]
        private class Row
        {
            public Column[] columns;
        }

        [Serializable]
        private class Column
        {
            public string key;
            public string value;
        }

        private static string Safe(string s)
        {
            return s ?? "";
        }

        /// <summary>
        /// Both the column name and the value are trimmed. A value that is missing or only
        /// whitespace falls back to the row index as a string.
        /// </summary>
        private static string ResolveRawId(S_TableRow row, string preferredColumn, int fallbackRowIndex)
        {
            if (!string.IsNullOrWhiteSpace(preferredColumn))
            {
                string _pref = preferredColumn.Trim();
                string _prefVal = row.Get(_pref, "");
                if (!string.IsNullOrWhiteSpace(_prefVal))
                {
                    return _prefVal.Trim();
                }
            }

            return fallbackRowIndex.ToString();
        }
    }
}
