/*
 * Stores a table row as a table name plus a serializable string dictionary. Each accessor
 * initializes the struct and trims the column name before use. Equality is by value: the table
 * names must match ordinally, and the columns must form the same multiset of (trimmed key, value)
 * pairs. So pair order doesn't matter, duplicate counts do, and blank keys are ignored.
 * GetHashCode folds the same pair counts with XOR, which doesn't depend on order, so rows that
 * compare equal hash equally.
 */
namespace TALLELIX.UIModule.DashboardSystem
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using TALLELIX.Data.DictionarySystem;

    /// <summary>
    /// Represents a database row as a serializable key/value dictionary.
    /// </summary>
    [Serializable]
    public struct S_TableRow : IEquatable<S_TableRow>
    {
        [SerializeField] public string table;
        [SerializeField] public S_Dictionary<string, string> columns;

        /// <summary>
        /// Because this is a struct, Initialize changes only the instance it runs on. A null table
        /// becomes an empty string.
        /// </summary>
        public void Initialize()
        {
            if (string.IsNullOrEmpty(table))
                table = string.Empty;

            columns.Initialize();
        }

        public bool Has(string columnName)
        {
            Initialize();

            if (string.IsNullOrWhiteSpace(columnName))
                return false;

            return columns.HasKey(columnName.Trim());
        }

        public string Get(string columnName, string fallback = "")
        {
            Initialize();

            if (string.IsNullOrWhiteSpace(columnName))
                return fallback;

            string k = columnName.Trim();

            if (!columns.HasKey(k))
                return fallback;

            // Returns the fallback both when the stored value is null and when the indexer throws.
            try { return columns[k] ?? fallback; }
            catch { return fallback; }
        }

        public void Set(string columnName, string value)
        {
            Initialize();

            if (string.IsNullOrWhiteSpace(columnName))
                return;

            // A null value is stored as an empty string, so Get never returns null for a key that
            // was set.
            columns[columnName.Trim()] = value ?? "";
        }

        /// <summary>
        /// Example: in the same table, {"id":"1","name":"A"} and {"name":"A","id":"1"} are equal,
        /// while a value "a" instead of "A" makes them differ.
        /// </summary>
        public bool Equals(S_TableRow other)
        {
            string ta = table ?? string.Empty;
            string tb = other.table ?? string.Empty;

            if (!string.Equals(ta, tb, StringComparison.Ordinal))
                return false;

            return CompareAllPairs(columns, other.columns);
        }

        public override bool Equals(object obj)
        {
            return obj is S_TableRow other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int h = 17;

                h = h * 31 + (table ?? string.Empty).GetHashCode();

                var map = BuildPairCounts(columns);

                int folded = 0;
                foreach (var kvp in map)
                {
                    int kvHash = kvp.Key.GetHashCode();
                    // Each distinct pair adds its hash times 397, XORed with its count. XOR keeps
                    // the result the same in any pair order.
                    folded ^= (kvHash * 397) ^ kvp.Value;
                }

                h = h * 31 + folded;
                return h;
            }
        }

        public static bool operator ==(S_TableRow a, S_TableRow b) => a.Equals(b);
        public static bool operator !=(S_TableRow a, S_TableRow b) => !a.Equals(b);
        /// <summary>
        /// Null keys and values become empty strings, so a missing value and "" form the same pair.
        /// </summary>
        private readonly struct PairKey
        {
            public readonly string Key;
            public readonly string Value;
            public PairKey(string key, string value)
            {
                Key = key ?? "";
                Value = value ?? "";
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int h = 17;
                    h = h * 31 + (Key ?? "").GetHashCode();
                    h = h * 31 + (Value ?? "").GetHashCode();
                    return h;
                }
            }
        }

        private sealed class PairKeyComparer : IEqualityComparer<PairKey>
        {
            private readonly StringComparer _cmp;
            /// <summary>
            /// The constructor is private; the static Ordinal instance is the only comparer
            /// created.
            /// </summary>
            private PairKeyComparer(StringComparer cmp) { _cmp = cmp ?? StringComparer.Ordinal; }
            public bool Equals(PairKey x, PairKey y)
                => _cmp.Equals(x.Key ?? "", y.Key ?? "") && _cmp.Equals(x.Value ?? "", y.Value ?? "");

            public int GetHashCode(PairKey obj)
            {
                unchecked
                {
                    int h = 17;
                    h = h * 31 + _cmp.GetHashCode(obj.Key ?? "");
                    h = h * 31 + _cmp.GetHashCode(obj.Value ?? "");
                    return h;
                }
            }

            public static readonly PairKeyComparer Ordinal = new PairKeyComparer(StringComparer.Ordinal);
        }
        /// <summary>
        /// Equal numbers of distinct pairs and equal counts for each pair mean equal multisets.
        /// Example: ("id","1") listed twice against once gives counts 2 and 1, so the rows differ.
        /// </summary>
        private static bool CompareAllPairs(S_Dictionary<string, string> a, S_Dictionary<string, string> b)
        {
            var ca = BuildPairCounts(a);
            var cb = BuildPairCounts(b);

            if (ca.Count != cb.Count)
                return false;

            foreach (var kvp in ca)
            {
                if (!cb.TryGetValue(kvp.Key, out int otherCount))
                    return false;

                if (otherCount != kvp.Value)
                    return false;
            }

            return true;
        }


        private static Dictionary<PairKey, int> BuildPairCounts(S_Dictionary<string, string> d)
        {
            d.Initialize();

            var map = new Dictionary<PairKey, int>(PairKeyComparer.Ordinal);

            if (d.list == null || d.list.Count == 0)
                return map;

            for (int i = 0; i < d.list.Count; i++)
            {
                var bt = d.list[i];
                if (bt == null)
                    continue;

                if (string.IsNullOrWhiteSpace(bt.key))
                    continue;

                // Keys are trimmed but values are not, so " id " and "id" count as one key.
                string key = bt.key.Trim();
                string val = bt.value ?? "";

                var k = new PairKey(key, val);

                if (map.TryGetValue(k, out int c))
                    map[k] = c + 1;
                else
                    map[k] = 1;
            }

            return map;
        }
    }
}
