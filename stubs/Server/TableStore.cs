// Stand-in of the PHP backend's database: rows of string columns per table, shared by the scripts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StubServer
{
    public sealed class TableStore
    {
        readonly Dictionary<string, List<Dictionary<string, string>>> m_Tables = new Dictionary<string, List<Dictionary<string, string>>>();
        readonly Dictionary<string, int> m_NextId = new Dictionary<string, int>();

        /// <summary>Lock this while reading or changing rows.</summary>
        public object Sync { get; } = new object();

        public bool Exists(string table) => m_Tables.ContainsKey(table);

        public List<Dictionary<string, string>> Rows(string table)
        {
            if (!m_Tables.TryGetValue(table, out var rows)) m_Tables[table] = rows = new List<Dictionary<string, string>>();
            return rows;
        }

        /// <summary>Adds a row with the next id of its table ("1", "2", ...) and returns it.</summary>
        public Dictionary<string, string> Insert(string table, params (string key, string value)[] columns)
        {
            m_NextId.TryGetValue(table, out int id);
            m_NextId[table] = ++id;
            var row = new Dictionary<string, string> { ["id"] = id.ToString() };
            foreach (var c in columns) row[c.key] = c.value;
            Rows(table).Add(row);
            return row;
        }

        public Dictionary<string, string> Find(string table, Func<Dictionary<string, string>, bool> match) =>
            m_Tables.TryGetValue(table, out var rows) ? rows.FirstOrDefault(match) : null;
    }
}
