/*
 * Prepares raw player name lists. CleanPlayerList trims entries and drops blank ones, and
 * DeduplicatePlayers removes case-insensitive repeats while reporting them. Both build new lists
 * without changing the input, and null input gives empty lists.
 */
#region Using
using System;
using System.Collections.Generic;
#endregion
namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    internal static class TournamentPlayerUtils
    {
        public static List<string> CleanPlayerList(List<string> list)
        {
            var result = new List<string>();
            
            if (list == null) 
                return result;

            for (int i = 0; i < list.Count; i++)
            {
                string n = list[i]?.Trim();
                
                if (string.IsNullOrWhiteSpace(n)) 
                    continue;

                result.Add(n);
            }
            
            return result;
        }

        public static List<string> DeduplicatePlayers(List<string> list, out List<string> removed)
        {
            removed = new List<string>();
            
            if (list == null) 
                return new List<string>();

            // Comparison is ordinal and ignores case: the first spelling seen is kept, and later
            // matches go to removed in order. For example, ["Ann","ann","Bob"] gives ["Ann","Bob"]
            // with removed ["ann"]. Entries are not trimmed here.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var unique = new List<string>(list.Count);

            for (int i = 0; i < list.Count; i++)
            {
                string s = list[i];
                
                if (string.IsNullOrWhiteSpace(s)) 
                    continue;

                if (seen.Add(s))
                {
                    unique.Add(s);
                    continue;
                }
                
                removed.Add(s);
            }

            return unique;
        }
    }
}
