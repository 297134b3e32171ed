/*
 * Describes a persisted bracket state for free mode. An S_TournamentSnapshot holds the bracket's
 * player list, layout and connector settings, resolved match keys and an ordered history of
 * commands. S_TournamentSnapshotCommand records either a declared winner or a cleared result for
 * one round and match, stamped with the current UTC ticks. Normalize repairs null lists and
 * out-of-range settings, HasValidSnapshot builds on it, and Clear empties the data while keeping
 * the layout settings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    // ============================================================
    // COMANDOS (modo libre) - se replican determinísticamente
    // ============================================================
    [Serializable]
    public struct S_TournamentSnapshotCommand
    {
        public E_TournamentSnapshotCommandType type;
        public int roundIndex;
        public int matchIndex;

        // Solo si type == DeclareWinner
        public bool winnerIsA;

        // UTC ticks (auditoría/orden)
        public long utcTicks;

        /// <summary>
        /// Builds a DeclareWinner command for one match, stamped with DateTime.UtcNow.Ticks when
        /// the command is built, not when it is applied.
        /// </summary>
        public static S_TournamentSnapshotCommand Declare(int round, int match, bool winnerIsA)
        {
            return new S_TournamentSnapshotCommand
            {
                type = E_TournamentSnapshotCommandType.DeclareWinner,
                roundIndex = round,
                matchIndex = match,
                winnerIsA = winnerIsA,
                utcTicks = DateTime.UtcNow.Ticks
            };
        }

        /// <summary>
        /// Builds a ClearResult command; winnerIsA is fixed to false because this command carries
        /// no winner.
        /// </summary>
        public static S_TournamentSnapshotCommand Clear(int round, int match)
        {
            return new S_TournamentSnapshotCommand
            {
                type = E_TournamentSnapshotCommandType.ClearResult,
                roundIndex = round,
                matchIndex = match,
                winnerIsA = false,
                utcTicks = DateTime.UtcNow.Ticks
            };
        }
    }

    // ============================================================
    // SNAPSHOT (modo libre)
    // ============================================================
    [Serializable]
    public sealed class S_TournamentSnapshot
    {
        // ----------------------------
        // Meta
        // ----------------------------
        [Header("Meta")]
        public int version = 1;
        /// <summary>
        /// hasSnapshot is the flag HasValidSnapshot requires, and Clear turns it off.
        /// </summary>
        public bool hasSnapshot;
        public string note = string.Empty;
        public long savedUtcTicks;

        // ----------------------------
        // Bracket Info
        // ----------------------------
        [Header("Bracket Info")]
        public int bracketSize;     // SIEMPRE potencia de 2
        /// <summary>
        /// Normalize only floors bracketSize, roundsCount and columns at 0. HasValidSnapshot checks
        /// bracketPlayers.Count, not bracketSize.
        /// </summary>
        public int roundsCount;
        public int columns;

        // ----------------------------
        // Layout Snapshot
        // ----------------------------
        [Header("Layout Snapshot")]
        public E_TournamentLayoutOrientation orientation;

        /// <summary>
        /// These are the values a freshly created snapshot starts with. Normalize raises slot sizes
        /// below 10 to 10 and paddings and gaps below 0 to 0.
        /// </summary>
        public float slotWidth = 520f;
        public float slotHeight = 80f;
        public float horizontalPadding = 24f;
        public float verticalPadding = 24f;
        public float roundGap = 80f;
        public float matchGap = 24f;

        public bool rootEqualsContent = true;
        public Vector2 minRootSize = new Vector2(300f, 300f);

        [Header("Connectors Snapshot")]
        public bool drawConnectors = true;
        public float connectorThickness = 14f;     // CLAMP (alto)
        public float connectorEdgeInset = 0f;
        public float connectorGapFromSlot = 8f;
        public float connectorJoinOverlap = 2f;    // clamp
        public bool connectorSnapToHalf = true;

        public Color connectorColorWon = Color.black;
        public Color connectorColorPending = Color.black;
        public Color connectorColorLost = new Color(0.25f, 0.25f, 0.25f, 1f);
        public Color connectorColorNotPlaying = new Color(0.75f, 0.75f, 0.75f, 1f);
        public Color connectorColorJoinPending = Color.black;

        // ----------------------------
        // Data
        // ----------------------------
        [Header("Data")]
        [Tooltip("Exact size = bracketSize (power of two). Empty string means BYE.")]
        public List<string> bracketPlayers = new List<string>(64);

        [Tooltip("Resolved match keys for debug/consistency (replayed anyway).")]
        public List<long> resolvedMatchKeys = new List<long>(128);

        [Tooltip("Applied in order to rebuild outcomes deterministically.")]
        public List<S_TournamentSnapshotCommand> commandHistory = new List<S_TournamentSnapshotCommand>(256);

        /// <summary>
        /// Replaces a null list with a new empty list and a null note with an empty string, so
        /// callers can add to them without null checks.
        /// </summary>
        public void EnsureLists()
        {
            if (bracketPlayers == null) bracketPlayers = new List<string>(64);
            if (resolvedMatchKeys == null) resolvedMatchKeys = new List<long>(128);
            if (commandHistory == null) commandHistory = new List<S_TournamentSnapshotCommand>(256);
            if (note == null) note = string.Empty;
        }

        public void Normalize()
        {
            EnsureLists();

            // Pulls each setting to its minimum: version at least 1, counts at least 0, slot sizes
            // at least 10, gaps and paddings at least 0, root size at least 1 by 1, and connector
            // thickness at least 1.
            version = Mathf.Max(1, version);
            bracketSize = Mathf.Max(0, bracketSize);
            roundsCount = Mathf.Max(0, roundsCount);
            columns = Mathf.Max(0, columns);

            slotWidth = Mathf.Max(10f, slotWidth);
            slotHeight = Mathf.Max(10f, slotHeight);

            horizontalPadding = Mathf.Max(0f, horizontalPadding);
            verticalPadding = Mathf.Max(0f, verticalPadding);
            roundGap = Mathf.Max(0f, roundGap);
            matchGap = Mathf.Max(0f, matchGap);

            minRootSize.x = Mathf.Max(1f, minRootSize.x);
            minRootSize.y = Mathf.Max(1f, minRootSize.y);

            connectorThickness = Mathf.Max(1f, connectorThickness);
            connectorEdgeInset = Mathf.Max(0f, connectorEdgeInset);
            connectorGapFromSlot = Mathf.Max(0f, connectorGapFromSlot);
            connectorJoinOverlap = Mathf.Max(0f, connectorJoinOverlap);

            // seguridad: que no queden nulls en bracketPlayers
            for (int i = 0; i < bracketPlayers.Count; i++)
            {
                // A null player becomes an empty string, which the tooltip defines as a BYE, so no
                // entry is left null.
                if (bracketPlayers[i] == null) bracketPlayers[i] = string.Empty;
            }

            if (note == null) note = string.Empty;
        }

        /// <summary>
        /// Normalizes first, so calling this can change stored values. A snapshot is valid when
        /// hasSnapshot is set and bracketPlayers holds a non-zero power-of-two count: 16 passes (16
        /// &amp; 15 is 0) but 12 does not (12 &amp; 11 is 8).
        /// </summary>
        public bool HasValidSnapshot()
        {
            Normalize();

            if (!hasSnapshot)
                return false;

            if (bracketPlayers == null)
                return false;

            int size = bracketPlayers.Count;
            if (size <= 0)
                return false;

            // power of two check
            if ((size & (size - 1)) != 0)
                return false;

            return true;
        }

        /// <summary>
        /// Empties the bracket data, history and metadata and clears hasSnapshot, but leaves
        /// orientation, layout and connector settings untouched, so a cleared snapshot still
        /// carries its last layout. EnsureLists runs first, so Clear never hits a null list.
        /// </summary>
        public void Clear()
        {
            EnsureLists();

            hasSnapshot = false;
            version = Mathf.Max(1, version);
            savedUtcTicks = 0;
            note = string.Empty;

            bracketSize = 0;
            roundsCount = 0;
            columns = 0;

            bracketPlayers.Clear();
            resolvedMatchKeys.Clear();
            commandHistory.Clear();
        }
    }
}
