using System;
using TALLELIX.Data.DictionarySystem;

namespace TALLELIX.UIModule.DashboardSystem
{
    /// <summary>
    /// Represents a database row as a serializable key/value dictionary.
    /// </summary>
    [Serializable]
    public partial struct S_TableRow
    {
        /// <summary>
        /// Column name to value. Both are kept as strings whatever the database type.
        /// </summary>
        public S_Dictionary<string, string> columns;
        public string table;
    }
}
