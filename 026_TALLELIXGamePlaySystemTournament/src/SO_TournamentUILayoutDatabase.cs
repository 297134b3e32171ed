/*
 * Stores UI size and spacing profiles in a keyed database asset, one per orientation and player
 * count, and answers lookups. Each profile is keyed by MakeId from its orientation and player
 * count. Upsert writes under that key and TryGetExact reads it. TryGetBestMatch falls back from
 * the exact key to a scan that prefers a power-of-two bracket the player count fits into, and
 * otherwise takes the nearest count. Upsert clamps a profile before storing it, and each lookup
 * returns a clamped copy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TALLELIX.Data.DatabaseSystem;

namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    [CreateAssetMenu(fileName = "SO_TournamentUILayoutDatabase", menuName = "TALLELIX/Tournament/UI Layout Database")]
    public class SO_TournamentUILayoutDatabase : SO_SimpleDatabase<S_TournamentUILayoutProfile>
    {
        /// <summary>
        /// Builds the key from the orientation's integer value, a bar and the player count floored
        /// at 0. Orientation value 2 with 16 players gives "2|16", and with -3 players it gives
        /// "2|0".
        /// </summary>
        public static string MakeId(E_TournamentLayoutOrientation orientation, int playersCount)
        {
            return $"{(int)orientation}|{Mathf.Max(0, playersCount)}";
        }

        /// <summary>
        /// Ensures the element list exists once the asset loads, so the other methods can read and
        /// add to it.
        /// </summary>
        void OnEnable()
        {
            if (elements == null)
                elements = new List<DatabaseElement<S_TournamentUILayoutProfile>>(32);
        }

        /// <summary>
        /// Clamps each stored profile and writes it back, then resets the element's id when it
        /// differs from the key MakeId derives. Exact lookups then find profiles whose fields were
        /// edited directly.
        /// </summary>
        void RebuildIdsFromInfo_Safe()
        {
            if (elements == null) return;

            for (int i = 0; i < elements.Count; i++)
            {
                var el = elements[i];
                if (el == null) continue;

                var info = el.GetInfo();
                info.Clamp();
                el.SetInfo(info);

                string id = MakeId(info.orientation, info.playersCount);
                if (!string.Equals(el.Getid(), id, StringComparison.Ordinal))
                    el.Setid(id);
            }
        }

    
        public bool TryGetExact(E_TournamentLayoutOrientation orientation, int playersCount, out S_TournamentUILayoutProfile profile)
        {
            profile = default;

            if (elements == null)
                return false;

            string id = MakeId(orientation, playersCount);

            // GetElement returns a pair, whether the key was found and the element, and both must
            // hold for a match.
            var res = GetElement(id);
            if (!res.Item1 || res.Item2 == null)
                return false;

            // Clamp changes only the returned struct, not the stored element.
            profile = res.Item2.GetInfo();
            profile.Clamp();
            return true;
        }
        /// <summary>
        /// The lookup order is the exact key first, then the first profile of the same orientation
        /// whose power-of-two player count p covers the request within (p/2, p], then the nearest
        /// player count. Example with 6 players: a profile for 8 fits because it covers 5 to 8,
        /// while a profile for 4 covers only 3 to 4.
        /// </summary>
        public bool TryGetBestMatch(E_TournamentLayoutOrientation orientation, int playersCount, out S_TournamentUILayoutProfile profile)
        {
            profile = default;

            // 1) Exact match
            if (TryGetExact(orientation, playersCount, out profile))
                return true;

            if (elements == null || elements.Count == 0)
                return false;

            int pc = Mathf.Max(0, playersCount);

            bool found = false;
            int bestDist = int.MaxValue;
            S_TournamentUILayoutProfile best = default;

            for (int i = 0; i < elements.Count; i++)
            {
                var el = elements[i];
                if (el == null) continue;

                var info = el.GetInfo();
                if (info.orientation != orientation) continue;

                info.Clamp();

                int p = info.playersCount;

                // 2) "Fit" de categoría: pc entra en (p/2, p]
                if (IsPowerOfTwo(p))
                {
                    // For p = 1 the range is just 1, so a request for 0 players never fits a
                    // bucket and falls through to the distance check.
                    int minFit = (p / 2) + 1;
                    int maxFit = p;

                    if (pc >= minFit && pc <= maxFit)
                    {
                        profile = info;
                        return true; // como recorremos en orden, el primero es el preferido
                    }
                }

                // 3) fallback: distancia a la cantidad de jugadores
                int dist = Mathf.Abs(p - pc);
                // Strict less-than keeps the earliest element among equally distant ones. Profiles
                // of other orientations are never candidates, so a database without the requested
                // orientation returns false.
                if (dist < bestDist)
                {
                    bestDist = dist;
                    best = info;
                    found = true;
                }
            }

            if (!found)
                return false;

            profile = best;
            return true;
        }

        /// <summary>
        /// Zero and negative values are rejected. A positive power of two has one bit set, and n
        /// &amp; (n - 1) clears that bit to 0.
        /// </summary>
        private static bool IsPowerOfTwo(int n)
        {
            if (n <= 0) return false;
            return (n & (n - 1)) == 0;
        }

        /// <summary>
        /// Rounds up to a power of two by spreading the highest set bit of n - 1 into all lower
        /// bits and adding 1: 5 becomes 4, then 7, then 8, while 8 stays 8. Inputs of 1 or less
        /// give 1.
        /// </summary>
        private static int NextPowerOfTwo(int n)
        {
            if (n <= 1) return 1;
            n--;
            n |= n >> 1;
            n |= n >> 2;
            n |= n >> 4;
            n |= n >> 8;
            n |= n >> 16;
            n++;
            return n;
        }

        /// <summary>
        /// Clamps first so the stored profile and its key agree, then either replaces the profile
        /// under that key or adds a new element. Two profiles with the same orientation and player
        /// count therefore share one entry.
        /// </summary>
        public void Upsert(S_TournamentUILayoutProfile info)
        {
            info.Clamp();

            if (elements == null)
                elements = new List<DatabaseElement<S_TournamentUILayoutProfile>>(32);

            string id = MakeId(info.orientation, info.playersCount);

            // buscar existente
            var res = GetElement(id);
            if (res.Item1 && res.Item2 != null)
            {
                res.Item2.SetInfo(info);
                return;
            }

            AddElement(id, info);
        }
    }


    [Serializable]
    public struct S_TournamentUILayoutProfile
    {
        [Header("Key (Debug / Authoring)")]
        public E_TournamentLayoutOrientation orientation;
        [Min(0)] public int playersCount;

        [Header("Slot Size")]
        [Min(1f)] public float slotWidth;
        [Min(1f)] public float slotHeight;

        [Header("Spacing")]
        [Min(0f)] public float horizontalPadding;
        [Min(0f)] public float verticalPadding;
        [Min(0f)] public float roundGap;
        [Min(0f)] public float matchGap;

        /// <summary>
        /// Applies the same lower bounds as the Min attributes, so values set from code are bounded
        /// too.
        /// </summary>
        public void Clamp()
        {
            playersCount = Mathf.Max(0, playersCount);

            slotWidth = Mathf.Max(1f, slotWidth);
            slotHeight = Mathf.Max(1f, slotHeight);

            horizontalPadding = Mathf.Max(0f, horizontalPadding);
            verticalPadding = Mathf.Max(0f, verticalPadding);
            roundGap = Mathf.Max(0f, roundGap);
            matchGap = Mathf.Max(0f, matchGap);
        }
    }
}
