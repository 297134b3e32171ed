/*
 * Holds the tournament's serialized configuration and a persisted snapshot of a bracket.
 * S_TournamentData groups layout, connector and seeding settings, with a Clamp that pulls them
 * into usable ranges. SO_TournamentData wraps that struct in an asset together with an
 * S_TournamentSnapshot, and each clear or dirty mark on that snapshot increments snapshotRevision.
 */
using System;
using UnityEngine;

namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    [Serializable]
    public struct S_TournamentData
    {
        // ----------------------------
        // Layout
        // ----------------------------
        public E_TournamentLayoutOrientation orientation;

        public E_TournamentSeedingMode seedingMode;

        // Seed para shuffle (reproducible)
        public int shuffleSeed;

        // Layout Settings
        public float slotWidth;
        public float slotHeight;
        public float horizontalPadding;
        public float verticalPadding;
        public float roundGap;
        public float matchGap;

        // Root sizing
        public bool ignoreParentLayoutGroups;
        public bool rootEqualsContent;
        public Vector2 minRootSize;

        // ----------------------------
        // Connectors
        // ----------------------------
        public bool drawConnectors;

        public float connectorThickness;
        public float connectorEdgeInset;

        public E_TournamentConnectorStyle connectorStyle;

        public Color connectorColorWon;
        public Color connectorColorPending;
        public Color connectorColorLost;
        public Color connectorColorNotPlaying;
        public Color connectorColorJoinPending;

        public float connectorGapFromSlot;
        public float connectorJoinOverlap;
        public bool connectorSnapToHalf;

        public bool randomizeByesWhenNotPowerOfTwo;

        // Clasificados directos (un jugador pasa directo)
        public bool autoResolveByesOnBuild;

        /// <summary>
        /// Enforces minimums in place: slots at least 10 by 10, gaps and paddings at least 0,
        /// connector thickness at least 1, root size at least 1 by 1, and a non-negative shuffle
        /// seed. Because this is a struct, the change persists only when it is called on the stored
        /// field and not on a copy.
        /// </summary>
        public void Clamp()
        {
            slotWidth = Mathf.Max(10f, slotWidth);
            slotHeight = Mathf.Max(10f, slotHeight);
            horizontalPadding = Mathf.Max(0f, horizontalPadding);
            verticalPadding = Mathf.Max(0f, verticalPadding);
            roundGap = Mathf.Max(0f, roundGap);
            matchGap = Mathf.Max(0f, matchGap);

            connectorThickness = Mathf.Max(1f, connectorThickness);
            connectorEdgeInset = Mathf.Max(0f, connectorEdgeInset);
            connectorGapFromSlot = Mathf.Max(0f, connectorGapFromSlot);
            connectorJoinOverlap = Mathf.Max(0f, connectorJoinOverlap);

            minRootSize.x = Mathf.Max(1f, minRootSize.x);
            minRootSize.y = Mathf.Max(1f, minRootSize.y);

            shuffleSeed = Mathf.Max(0, shuffleSeed);
        }
    }

    [CreateAssetMenu(menuName = "TALLELIX/Tournament/SO_TournamentData", fileName = "SO_TournamentData")]
    public class SO_TournamentData : ScriptableObject
    {
        [Header("Config Data")]
        public S_TournamentData data;

        // -------------------------------------------------
        // SNAPSHOT (modo libre / persistencia)
        // -------------------------------------------------
        [Header("Snapshot")]
        public int snapshotRevision;

        /// <summary>
        /// Normalizes the snapshot first, which changes stored values. The snapshot is valid only
        /// when hasSnapshot is set and bracketPlayers holds a power-of-two count: 8 passes since 8
        /// &amp; 7 is 0, while 6 fails since 6 &amp; 5 is 4.
        /// </summary>
        public bool HasValidSnapshot()
        {
            if (snapshot == null)
                return false;

            snapshot.Normalize();

            if (!snapshot.hasSnapshot)
                return false;

            if (snapshot.bracketPlayers == null)
                return false;

            int size = snapshot.bracketPlayers.Count;
            if (size <= 0)
                return false;

            // Deben ser potencia de 2 (si no, el bracket no es válido)
            if ((size & (size - 1)) != 0)
                return false;

            return true;
        }

        /// <summary>
        /// Reports the number of entries in bracketPlayers, not the bracketSize field, and 0 when
        /// either the snapshot or the list is missing.
        /// </summary>
        public int SnapshotBracketSize
        {
            get
            {
                if (snapshot != null && snapshot.bracketPlayers != null)
                    return snapshot.bracketPlayers.Count;

                return 0;
            }
        }

        /// <summary>
        /// Creates a snapshot if needed, empties it and bumps the revision. A negative revision
        /// restarts from 0, so -5 becomes 1.
        /// </summary>
        public void ClearSnapshot()
        {
            if (snapshot == null)
                snapshot = new S_TournamentSnapshot();

            snapshot.Clear();
            snapshotRevision = Mathf.Max(0, snapshotRevision) + 1;
        }

        /// <summary>
        /// Normalizes the snapshot and marks it as present without checking its contents, then
        /// bumps the revision the same way as ClearSnapshot.
        /// </summary>
        public void MarkSnapshotDirty()
        {
            if (snapshot == null)
                snapshot = new S_TournamentSnapshot();

            snapshot.Normalize();
            snapshot.hasSnapshot = true;

            snapshotRevision = Mathf.Max(0, snapshotRevision) + 1;
        }

        /// <summary>
        /// revision starts at 1 and is separate from snapshotRevision; none of the methods here
        /// change it.
        /// </summary>
        public int revision = 1;

        // Snapshot persistido
        public S_TournamentSnapshot snapshot = new S_TournamentSnapshot();
    }
}
