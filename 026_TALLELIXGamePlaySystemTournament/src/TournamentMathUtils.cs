/*
 * Stateless helpers for bracket sizing, seeding and keys. They round counts up to powers of two,
 * shuffle player lists or pad them with nulls, snap floats to halves, and pack a round index and a
 * match index into one long.
 */
#region Imports
using UnityEngine;
using System;
using System.Collections.Generic;
#endregion
namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    internal static class TournamentMathUtils
    {
        public static int NextPowerOfTwo(int n)
        {
            if (n <= 1 ) 
                return 1;
            
            // Decrementing first keeps exact powers unchanged, and the shifts copy the top set bit
            // into every lower bit. Example: 5 becomes 4 (100), then 111 (7), and +1 gives 8; an
            // input of 8 goes 7 then 8.
            n--;
            n |= n >> 1;
            n |= n >> 2;
            n |= n >> 4;
            n |= n >> 8;
            n |= n >> 16;
            n++;
            return n;
        }

        public static bool IsPowerOfTwo(int x)
        {
            return x > 0 && (x & (x - 1)) == 0;
        }

        public static void Shuffle<T>(IList<T> list, int seed)
        {
            if (list == null || list.Count <= 1) 
                return;

            // Fisher–Yates shuffle; the same seed always gives the same order.
            var rng = new System.Random(seed);
            
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = rng.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        public static void InsertNullsRandomly(List<string> players, int nullCount, System.Random rng)
        {
            if (players == null) 
                return;
            
            if (rng == null) 
                rng = new System.Random();
            
            nullCount = Mathf.Max(0, nullCount);

            for (int i = 0; i < nullCount; i++)
            {
                // The upper bound is exclusive, so idx can equal Count and a null may be appended
                // at the end; Count grows by one after each insert.
                int idx = rng.Next(0, players.Count + 1);
                players.Insert(idx, null);
            }
        }

        public static float SnapHalf(float v)
        {
            return Mathf.Round(v * 2f) * 0.5f;
        }

        public static long MakeMatchKey(int roundIndex, int matchIndex)
        {
            // The round goes in the high 32 bits and the match index in the low 32. The uint cast
            // stops a negative index from sign-extending into the round bits. Example: round 2,
            // match 3 gives 0x0000000200000003.
            return ((long)roundIndex << 32) ^ (uint)matchIndex;
        }
    }
}
