using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    /// <summary>
    /// Because of ExecuteAlways, OnEnable, Update and the rect-size callback also run in the Editor
    /// outside play mode, so requested relayouts happen there too. The slot lists, the
    /// resolved-match set and the reachability table are not serialized. After a domain reload
    /// _columns is back to zero and HasBuiltUI is false until the next build or snapshot load.
    /// </summary>
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public class Mn_TournamentManager : MonoBehaviour
    {
        // =========================================================
        // UI Layout Database (optional)
        // =========================================================

        [System.NonSerialized] private bool _skipUILayoutDatabaseOnce;

        /// <summary>
        /// Returns the live input list, not a copy. It can hold untrimmed, blank or duplicate
        /// names, because cleaning happens only inside BuildTournament.
        /// </summary>
        public IReadOnlyList<string> PlayerNames => playerNames;
        /// <summary>
        /// True once a build has produced at least one column and one slot list per column. An
        /// empty player list, DestroyGeneratedUI and a domain reload all leave _columns at zero, so
        /// every query and winner method then returns early.
        /// </summary>
        public bool HasBuiltUI => _columns > 0 && _slots.Count == _columns;

        // ----------------------------
        // Public (Sync/Fit/Inspector)
        // ----------------------------

        public int Columns => _columns;

        /// <summary>
        /// Read-only views of the layout settings after ClampParams. The layout database or a
        /// loaded snapshot may have overwritten them.
        /// </summary>
        public float SlotWidth => slotWidth;
        public float SlotHeight => slotHeight;
        public float RoundGap => roundGap;
        public float MatchGap => matchGap;

        public float HorizontalPadding => horizontalPadding;
        public float VerticalPadding => verticalPadding;

        public bool RootEqualsContent => rootEqualsContent;
        public Vector2 MinRootSize => minRootSize;

        /// <summary>
        /// Resolves roundsRoot on each access, falling back to this object's RectTransform without
        /// storing it.
        /// </summary>
        public RectTransform RootRect => GetRoot();
        /// <summary>
        /// Exposes the live per-column lists indexed [column][index]. In a butterfly a column index
        /// is not a round number, and every build replaces these lists.
        /// </summary>
        public IReadOnlyList<IReadOnlyList<Mn_TournamentParticipantSlot>> InternalSlots => _slots;

        /// <summary>
        /// When set, BuildTournament overrides spacing and slot size from this database before it
        /// creates columns, keyed by player count or bracket size. The snapshot rebuild never
        /// consults it.
        /// </summary>
        [Header("UI Layout Database (Optional)")]
        [SerializeField] private bool useUILayoutDatabase;
        [SerializeField] private SO_TournamentUILayoutDatabase uiLayoutDatabase;

        /// <summary>
        /// Chooses which number GetUILayoutPlayersKey returns as the database lookup key.
        /// </summary>
        [SerializeField] private E_TournamentUILayoutPlayersKey uiLayoutPlayersKey = E_TournamentUILayoutPlayersKey.BracketSize;

        /// <summary>
        /// Chooses TryGetBestMatch over TryGetExact for the profile lookup. With exact lookup, a
        /// missing key leaves the current sizes untouched.
        /// </summary>
        [SerializeField] private bool databaseFallbackClosestPlayers = true;

        /// <summary>
        /// Read only by the fit branch of layout, which runs when rootEqualsContent is off and
        /// fitToRootWhenStretched is on. While false, the fitted scale is capped at 1.
        /// </summary>
        [Tooltip("If true, the bracket can be scaled UP when there is extra space. Usually keep false.")]
        [SerializeField] private bool fitAllowUpscale = false;

        // =========================================================
        // Optional Content Root (safe for ScrollRect / pivots != 0.5)
        // =========================================================

        private RectTransform _contentRoot;

        /// <summary>
        /// Nine anchor points used to place the bracket inside the root. ApplyMidpointLayout also
        /// reads the member names as text, testing for a Top or Bottom prefix and a Left or Right
        /// suffix, so renaming a member changes which edge of the content bounds gets aligned.
        /// </summary>
        public enum E_TournamentContentAlignment
        {
            Center,
            TopLeft,
            Top,
            TopRight,
            Left,
            Right,
            BottomLeft,
            Bottom,
            BottomRight
        }

        /// <summary>
        /// Finds the generated column object as the parent of the column's first slot. Returns null
        /// for out-of-range columns, empty columns or a destroyed first slot.
        /// </summary>
        public RectTransform GetColumnRect(int column)
        {
            if (column < 0 || column >= _columns) return null;
            if (_slots.Count <= column || _slots[column].Count == 0) return null;

            var first = _slots[column][0];
            if (first == null) return null;

            return first.transform.parent as RectTransform;
        }

        /// <summary>
        /// Returns null rather than throwing for any out-of-range column or index, or for a
        /// destroyed slot.
        /// </summary>
        public RectTransform GetSlotRect(int column, int index)
        {
            if (column < 0 || column >= _columns) return null;
            if (_slots.Count <= column) return null;
            if (index < 0 || index >= _slots[column].Count) return null;

            var s = _slots[column][index];
            if (s == null) return null;

            return s.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Gives the slot count, not the match count. A butterfly column beside the centre holds
        /// one slot but has no match of its own.
        /// </summary>
        public int GetSlotCount(int column)
        {
            if (column < 0 || column >= _columns) return 0;
            if (_slots.Count <= column) return 0;
            return _slots[column].Count;
        }

        // ----------------------------
        // Hooks for Editor/Preview (Sync)
        // ----------------------------

        internal void Internal_RebuildConnectors()
        {
            // Rebuilds only the connector mesh from wherever the slots currently sit, without
            // recomputing layout. Does nothing while drawConnectors is off.
            if (!drawConnectors) return;
            EnsureConnectorsGraphic();
            RebuildConnectorSegmentsAndApply();
        }

        // ----------------------------
        // Internal
        // ----------------------------

        private bool TryApplyLayoutFromDatabase(int playersKey)
        {
            // Copies padding, gaps and slot size from the profile found for the current
            // orientation, then clamps them. Returns false and changes nothing when the database
            // is switched off, missing, or has no matching profile.
            if (!useUILayoutDatabase) return false;
            if (uiLayoutDatabase == null) return false;

            S_TournamentUILayoutProfile p;

            bool ok = databaseFallbackClosestPlayers
                ? uiLayoutDatabase.TryGetBestMatch(orientation, playersKey, out p)
                : uiLayoutDatabase.TryGetExact(orientation, playersKey, out p);

            if (!ok) return false;

            horizontalPadding = p.horizontalPadding;
            verticalPadding = p.verticalPadding;
            roundGap = p.roundGap;
            matchGap = p.matchGap;

            slotWidth = p.slotWidth;
            slotHeight = p.slotHeight;

            // Profile values bypass the Inspector and may be below the minimums, so they are
            // clamped again.
            ClampParams();
            return true;
        }

        /// <summary>
        /// Example with 5 players: PlayersCount gives key 5, and BracketSize gives 8, the next
        /// power of two. The player key can be 0, while the bracket key is at least 1.
        /// </summary>
        private int GetUILayoutPlayersKey(int playersCount, int bracketSize)
        {
            if (uiLayoutPlayersKey == E_TournamentUILayoutPlayersKey.PlayersCount)
                return Mathf.Max(0, playersCount);

            return Mathf.Max(1, bracketSize);
        }

        private RectTransform EnsureContentRoot()
        {
            // Returns null only when there is no root. The content child is the one parent of all
            // columns and the connectors graphic, so layout can move and scale it without touching
            // roundsRoot, whose own anchors and pivot are left as configured.
            var r = GetRoot();
            if (r == null) return null;

            // If already assigned, use it.
            if (_contentRoot != null) return _contentRoot;

            // Reuse existing content root if present.
            var existing = r.Find("_TournamentContent");
            // Find looks only at direct children by name, so a content object left from an earlier
            // build or session is adopted instead of duplicated.
            if (existing != null)
            {
                // A child with that name that has a plain Transform fails the cast, and a second
                // content child is then created.
                _contentRoot = existing as RectTransform;
                if (_contentRoot != null) return _contentRoot;
            }

            // Create a dedicated content root that we can translate/scale safely.
            var go = new GameObject("_TournamentContent", typeof(RectTransform));
            go.layer = r.gameObject.layer;

            _contentRoot = (RectTransform)go.transform;
            // worldPositionStays false keeps the local values set below instead of converting from
            // world position.
            _contentRoot.SetParent(r, false);

            // Anchor it WITHOUT depending on root pivot.
            _contentRoot.anchorMin = new Vector2(0.5f, 0.5f);
            // With centred anchors and pivot, anchoredPosition zero puts the content's origin at
            // the root rect's centre, whatever the root pivot is. RootLocalCenter gives that same
            // point in root coordinates.
            _contentRoot.anchorMax = new Vector2(0.5f, 0.5f);
            _contentRoot.pivot = new Vector2(0.5f, 0.5f);

            _contentRoot.anchoredPosition = Vector2.zero;
            _contentRoot.localScale = Vector3.one;

            // Content size isn't critical; keep it at roots size for stability.
            _contentRoot.sizeDelta = r.rect.size;

            // LayoutElement.ignoreLayout keeps any LayoutGroup on the root from moving or resizing
            // this child.
            if (ignoreParentLayoutGroups)
            {
                var le = go.GetComponent<LayoutElement>();
                if (le == null) le = go.AddComponent<LayoutElement>();
                le.ignoreLayout = true;
            }

            return _contentRoot;
        }

        private static Vector2 GetTargetPointInRootLocal(RectTransform root, E_TournamentContentAlignment align, float padX, float padY)
        {
            // Works in root-local space, whose origin is the root's pivot: the bounds run from
            // -pivot*size to (1-pivot)*size and are then inset by the padding. Example: a 1000x600
            // root with pivot (0,1) and padding 24 gives L=24, R=976, B=-576, T=-24, so TopLeft
            // returns (24,-24) and Center returns (500,-300).
            if (root == null) return Vector2.zero;

            // Width and height are never below 1, so a collapsed rect cannot produce zero-size
            // bounds.
            float w = Mathf.Max(1f, root.rect.width);
            float h = Mathf.Max(1f, root.rect.height);

            // Some setups (Preview/EditMode/ScrollRect) can have temporary 0-size rects.
            // In that case, use sizeDelta instead.
            if (w <= 1f) w = Mathf.Max(1f, root.sizeDelta.x);
            if (h <= 1f) h = Mathf.Max(1f, root.sizeDelta.y);


            // Root local rect bounds based on pivot
            float left = -root.pivot.x * w;
            float right = (1f - root.pivot.x) * w;
            float bottom = -root.pivot.y * h;
            float top = (1f - root.pivot.y) * h;

            // Apply padding as insets inside the root rect.
            float L = left + padX;
            float R = right - padX;
            float B = bottom + padY;
            float T = top - padY;

            // cx and cy are the middle of the padded area, used for the centred edges and for
            // Center.
            float cx = (L + R) * 0.5f;
            float cy = (B + T) * 0.5f;

            switch (align)
            {
                case E_TournamentContentAlignment.TopLeft: return new Vector2(L, T);
                case E_TournamentContentAlignment.Top: return new Vector2(cx, T);
                case E_TournamentContentAlignment.TopRight: return new Vector2(R, T);

                case E_TournamentContentAlignment.Left: return new Vector2(L, cy);
                case E_TournamentContentAlignment.Right: return new Vector2(R, cy);

                case E_TournamentContentAlignment.BottomLeft: return new Vector2(L, B);
                case E_TournamentContentAlignment.Bottom: return new Vector2(cx, B);
                case E_TournamentContentAlignment.BottomRight: return new Vector2(R, B);

                // Center, and any value not listed, lands here.
                default: return new Vector2(cx, cy);
            }
        }

        private static Vector2 RootLocalCenter(RectTransform root)
        {
            // Gives the offset from the root's pivot to its rect centre, which is where the
            // centred content root sits. Example: pivot (0,1) on a 1000x600 root gives (500,-300),
            // and a centred pivot gives (0,0).
            if (root == null) return Vector2.zero;

            float w = Mathf.Max(1f, root.rect.width);
            float h = Mathf.Max(1f, root.rect.height);

            // Some setups (Preview/EditMode/ScrollRect) can have temporary 0-size rects.
            if (w <= 1f) w = Mathf.Max(1f, root.sizeDelta.x);
            if (h <= 1f) h = Mathf.Max(1f, root.sizeDelta.y);

            return new Vector2((0.5f - root.pivot.x) * w, (0.5f - root.pivot.y) * h);
        }
        /// <summary>
        /// Consulted only when rootEqualsContent is false. If both are off, the bracket is drawn at
        /// scale 1 regardless of the root size.
        /// </summary>
        [Header("Fit To Root (Always show connectors)")]
        [Tooltip("If true and RootEqualsContent is false, the whole bracket (slots + connectors) will be scaled to always fit inside the root rect.")]
        [SerializeField] private bool fitToRootWhenStretched = true;

        /// <summary>
        /// Lower clamp on the fitted scale, so a huge bracket in a small root never shrinks below
        /// this value. The upper clamp is 100.
        /// </summary>
        [Tooltip("Minimum scale when fitting (safety).")]
        [Range(0.01f, 1f)]
        [SerializeField] private float fitMinScale = 0.05f;

        // =========================================================
        // Snapshot System (Save/Load via ScriptableObject)
        // =========================================================

        [Header("Snapshot (Save/Load via ScriptableObject)")]
        [SerializeField] private bool enableSnapshotSystem = true;

        /// <summary>
        /// When set, Awake copies the settings stored in tournamentData into this component. The
        /// same asset holds the snapshot used by save and load whether or not this flag is on.
        /// </summary>
        [Header("Tournament Data (Scriptable)")]
        [SerializeField] private bool useTournamentData;
        [SerializeField] private SO_TournamentData tournamentData;

        /// <summary>
        /// Must carry a RectTransform. EnsureValidSetup throws without one, and
        /// EnsureValidSetup_NoThrow makes Update and layout skip their work.
        /// </summary>
        [Header("Prefab (ONLY THIS)")]
        [SerializeField] private Mn_TournamentParticipantSlot participantSlotPrefab;

        /// <summary>
        /// Every child of this transform is destroyed on each rebuild, so anything else parented
        /// here is lost along with the generated UI.
        /// </summary>
        [Header("UI Root (RectTransform under Canvas)")]
        [Tooltip("If null, uses this GameObject RectTransform.")]
        [SerializeField] private RectTransform roundsRoot;

        /// <summary>
        /// A change between a butterfly and a non-butterfly value is caught by the next layout
        /// pass, which rebuilds the whole bracket. Other changes only alter positions when layout
        /// next runs.
        /// </summary>
        [Header("Orientation")]
        [SerializeField] private E_TournamentLayoutOrientation orientation;

        [Header("Content Alignment (works with any root pivot, e.g. ScrollRect Top-Left)")]
        [SerializeField] private E_TournamentContentAlignment contentAlignment;

        /// <summary>
        /// Random shuffles the cleaned names with shuffleSeed before byes are inserted. Any other
        /// mode keeps list order.
        /// </summary>
        [Header("Seeding")]
        [SerializeField] private E_TournamentSeedingMode seedingMode = E_TournamentSeedingMode.Random;
        /// <summary>
        /// Also seeds the separate generator that places byes, so the same seed and names produce
        /// the same bracket on every build.
        /// </summary>
        [SerializeField] private int shuffleSeed = 12345;

        /// <summary>
        /// Slot sizes are applied as sizeDelta on centred slots, and layout uses them, plus the
        /// gaps, as the pitch along each axis. ClampParams keeps both at 10 or more.
        /// </summary>
        [Header("Slot Size")]
        [SerializeField] private float slotWidth = 520f;
        [SerializeField] private float slotHeight = 80f;

        /// <summary>
        /// Padding applies to each side: it enlarges the root when rootEqualsContent is set,
        /// shrinks the area used for fitting otherwise, and insets the alignment target. roundGap
        /// separates columns and matchGap separates slots within a column.
        /// </summary>
        [Header("Spacing")]
        [SerializeField] private float horizontalPadding = 24f;
        [SerializeField] private float verticalPadding = 24f;
        [SerializeField] private float roundGap = 80f;
        [SerializeField] private float matchGap = 24f;

        /// <summary>
        /// Read each time a generated object is created. Turning it off later does not remove
        /// LayoutElements already added.
        /// </summary>
        [Header("LayoutGroups")]
        [Tooltip("If true, generated UI will ignore any LayoutGroup on parents (fixes overflow/drift).")]
        [SerializeField] private bool ignoreParentLayoutGroups = true;

        // ✅ ROOT = CONTENT (sin fit)
        [Header("ROOT = CONTENT (Recommended)")]
        [Tooltip("If true, the roundsRoot RectTransform will be resized to contain the content. No fit scaling is applied.")]
        [SerializeField] private bool rootEqualsContent = true;
        /// <summary>
        /// With rootEqualsContent, every layout pass resizes the root to the content plus padding
        /// on both sides, but never below this size.
        /// </summary>
        [Tooltip("Minimum size of roundsRoot when rootEqualsContent is true.")]
        [SerializeField] private Vector2 minRootSize = new Vector2(300f, 300f);

        /// <summary>
        /// When off, layout skips segment building and only calls SetVerticesDirty on an existing
        /// connectors graphic, and no graphic is created.
        /// </summary>
        [Header("Connectors (Optimized)")]
        [SerializeField] private bool drawConnectors = true;

        /// <summary>
        /// ClampParams raises this to at least 1. Join and leg minimums in the segment builder
        /// scale with it, as does the bounds padding.
        /// </summary>
        [Tooltip("Thickness of connector lines (UI units).")]
        [SerializeField] private float connectorThickness = 14f;

        /// <summary>
        /// Chosen per segment by GetBranchColor, GetJoinColor and GetOutColor from each slot's
        /// name, availability and state.
        /// </summary>
        [Header("Connector Colors")]
        [SerializeField] private Color connectorColorWon = Color.black;
        [SerializeField] private Color connectorColorPending = Color.black;
        [SerializeField] private Color connectorColorLost = new Color(0.25f, 0.25f, 0.25f, 1f);
        [Tooltip("Color for branches that will NEVER be occupied (true empty forever).")]
        [SerializeField] private Color connectorColorNotPlaying = new Color(0.75f, 0.75f, 0.75f, 1f);
        [Tooltip("Color for placeholder branches (slot can be filled later) and for join/out when match not resolved yet.")]
        [SerializeField] private Color connectorColorJoinPending = Color.black;

        /// <summary>
        /// Added, together with connectorEdgeInset, to half the slot size to find where a leg
        /// leaves a slot. It is also counted into the content bounds so connectors are not cut off.
        /// </summary>
        [Tooltip("Gap from slot edge to line start/end (like Figma).")]
        [SerializeField] private float connectorGapFromSlot = 8f;

        /// <summary>
        /// Each segment is lengthened by this amount at both ends along its axis.
        /// </summary>
        [Tooltip("Extra overlap (in UI units) to avoid visible seams between H/V segments.")]
        [SerializeField] private float connectorJoinOverlap = 2f;

        /// <summary>
        /// Rounds both endpoints to the nearest 0.5 before the overlap is added, so 10.26 becomes
        /// 10.5.
        /// </summary>
        [Tooltip("Snap connector positions to half units to avoid sub-pixel seams.")]
        [SerializeField] private bool connectorSnapToHalf = true;

        // Extra inset so lines start/end slightly away from slot edge.
        [Tooltip("Extra horizontal/vertical inset from the slot edge where the line starts/ends.")]
        [SerializeField] private float connectorEdgeInset = 0f;

        [SerializeField] private E_TournamentConnectorStyle connectorStyle = E_TournamentConnectorStyle.Squared;

        /// <summary>
        /// Matters only when the name count is not a power of two. Random placement inserts each
        /// empty entry at a seeded random position; otherwise the empties are appended, which puts
        /// them all at the end of the first column.
        /// </summary>
        [Header("Byes Distribution")]
        [Tooltip("When players count isn't a power of two, distribute BYEs randomly among participants instead of appending at the end.")]
        [SerializeField] private bool randomizeByesWhenNotPowerOfTwo = true;
        // =========================================================
        // ONLY player input list (Editor/Runtime)
        // =========================================================

        [Header("Input Players (Editor/Runtime)")]
        [SerializeField] private List<string> playerNames = new List<string>();

        /// <summary>
        /// Also read by DeclareWinner, ClearMatchResult and the Update relayout, not only at build
        /// time. Each of them runs the bye cascade, and that cascade is also where
        /// onTournamentWinner is raised during play.
        /// </summary>
        [Header("Config")]
        [Tooltip("If true, guaranteed byes (branches with no possible opponent ever) auto-advance immediately.")]
        [SerializeField] private bool autoResolveByesOnBuild = true;

        // ---------------- Events ----------------
        [Header("Events")]
        public UnityEvent onTournamentBuilt;

        /// <summary>
        /// Raised by manual results, forced wins, snapshot replay and automatic bye advances alike,
        /// with nothing to tell them apart.
        /// </summary>
        [Tooltip("Called when ANY match is won (winner name).")]
        public UnityEvent<string> onPlayerMatchWon;

        /// <summary>
        /// Raised at the end of the bye cascade, or after a snapshot load, with the name found in
        /// the final slot.
        /// </summary>
        [Tooltip("Called when the tournament finishes (winner name).")]
        public UnityEvent<string> onTournamentWinner;

        // ---------------- Snapshot Events (optional) ----------------
        [Header("Snapshot Events")]
        public UnityEvent onSnapshotSaved;
        public UnityEvent onSnapshotLoaded;

        // ---------------- Runtime state ----------------
        private int _playersCount;
        /// <summary>
        /// _bracketSize is the number of entry positions, a power of two, and _roundsCount is its
        /// base-2 log. _columns is rounds+1 for a plain bracket and 2*rounds+1 for a butterfly, so
        /// 8 entries give 4 or 7 columns.
        /// </summary>
        private int _bracketSize;
        private int _roundsCount;
        private int _columns;

        // slots[round][index] => index is "column index" (0..count-1)
        private readonly List<List<Mn_TournamentParticipantSlot>> _slots = new List<List<Mn_TournamentParticipantSlot>>();

        // Resolution state by match (which path was chosen)
        private readonly HashSet<long> _resolvedMatches = new HashSet<long>();

        // pathReachable[round][index] (index = column index of that round)
        private readonly List<List<bool>> _canEverHavePlayer = new List<List<bool>>();

        // ---------------- Optimized Connectors (UI.Graphic + ImmediateMesh) ----------------
        private bool _isBuilding;
        /// <summary>
        /// Set by RequestRelayout. Update then re-runs reachability, the bye cascade and layout
        /// once per frame until _dirtyFramesLeft reaches zero.
        /// </summary>
        private bool _layoutDirty;
        private int _dirtyFramesLeft;

        /// <summary>
        /// Cached child of the content root. It is found again by name when the reference is lost,
        /// and set to null when the generated UI is destroyed.
        /// </summary>
        private Mn_TournamentConnectorsGraphic _connectorsGraphic;
        /// <summary>
        /// Reused segment buffer, cleared and refilled on each connector rebuild. The initial
        /// capacity avoids regrowth for large brackets.
        /// </summary>
        private readonly List<Mn_TournamentConnectorsGraphic.Segment> _segments = new List<Mn_TournamentConnectorsGraphic.Segment>(4096);

        // =========================================================
        // Snapshot storage (for SO)
        // =========================================================
        [SerializeField, HideInInspector] private int _lastDataRevision = -1;
        [SerializeField, HideInInspector] private int _lastConfigHash;
        /// <summary>
        /// Results in the order they were applied, appended by DeclareWinner, the bye cascade and
        /// replay. ClearMatchResult and saving rebuild it from the board in round order.
        /// </summary>
        private readonly List<S_TournamentMatchCommand> _commandHistory = new List<S_TournamentMatchCommand>(256);

        // ---------------- Orientation info ----------------
        private struct OrientationInfo
        {
            public Vector2 forwardAxis;     // sentido de avance (A->B y hacia arriba) (modo normal)
            public float forwardSign;
            public Vector2 secondaryAxis;   // spread axis (slots en el mismo nivel)
            public float secondarySign;

            // "Butterfly" puro (no Teardrop)
            public bool isButterfly;

            /// <summary>
            /// Decides whether slot width or slot height is measured along the forward axis:
            /// horizontal when that axis has the larger x component.
            /// </summary>
            public bool IsHorizontal => Mathf.Abs(forwardAxis.x) > Mathf.Abs(forwardAxis.y);
        }
        // ------------------------------------------------
        // Public API
        // ------------------------------------------------

        [Serializable]
        public struct ReadyMatch
        {
            /// <summary>
            /// A column index, which in a butterfly is not the round number; pass it back unchanged
            /// to DeclareWinner.
            /// </summary>
            public int roundIndex;
            public int matchIndex;
            public string playerA;
            public string playerB;
        }

        public List<ReadyMatch> GetAllReadyMatches()
        {
            // Lists every unresolved match whose two entrant slots are both available and named,
            // scanning columns in index order. The butterfly final appears as column CenterCol,
            // match 0, once both semifinal slots beside it hold players.
            var result = new List<ReadyMatch>();
            if (!HasBuiltUI) return result;

            for (int c = 0; c < _columns; c++)
            {
                int matchCount = GetMatchCountForRound(c);
                if (matchCount <= 0) continue;

                for (int m = 0; m < matchCount; m++)
                {
                    if (!IsMatchReady(c, m)) continue;
                    if (IsMatchResolved(c, m)) continue;

                    var (slotA, slotB, _) = GetMatchTriplet(c, m);
                    if (slotA == null || slotB == null) continue;
                    if (!SlotPlayableNow(slotA) || !SlotPlayableNow(slotB)) continue;

                    result.Add(new ReadyMatch
                    {
                        roundIndex = c,
                        matchIndex = m,
                        playerA = slotA.playerName,
                        playerB = slotB.playerName
                    });
                }
            }

            return result;
        }

        [SerializeField, HideInInspector] private bool _builtAsButterfly;
        /// <summary>
        /// Serialized, so it survives reloads. Layout compares it with the current orientation to
        /// decide on a rebuild, and saving, history order and the opponent check all read it
        /// instead of the current orientation.
        /// </summary>
        private void CacheBuiltLayoutType(OrientationInfo info)
        {
            _builtAsButterfly = info.isButterfly;
        }

        // ================= Inspector Reset =================
        private void Reset()
        {
            // Unity calls Reset when the component is added or reset from the Inspector; it only
            // fills in the root.
            if (roundsRoot == null)
                roundsRoot = GetComponent<RectTransform>();
        }

        /// <summary>
        /// Copies settings from tournamentData when that is enabled, but builds nothing. A bracket
        /// appears only after BuildTournament or LoadByScriptableObject.
        /// </summary>
        private void Awake()
        {
            if (roundsRoot == null)
                roundsRoot = GetComponent<RectTransform>();

            if (useTournamentData && tournamentData != null)
                ApplyTournamentData();
        }

        /// <summary>
        /// Asks for three relayout frames. Nothing happens when no bracket exists in memory, as
        /// after a reload.
        /// </summary>
        private void OnEnable()
        {
            // We never reset to defaults here. Any config changes must be applied via API and sync bridge.

            // If UI already exists (assigned prefab or existing children), re-run layout once.
            if (HasBuiltUI)
                RequestRelayout(passes: 3);
        }

        private void OnRectTransformDimensionsChange()
        {
            if (!isActiveAndEnabled) return;
            // Building resizes the root, so the callback is ignored while _isBuilding is set.
            if (_isBuilding) return;

            // Never rebuild on size changes. Only request relayout if we already have a built UI.
            if (!HasBuiltUI) return;
            RequestRelayout(passes: 3);
        }

        /// <summary>
        /// Each dirty frame recomputes reachability, empty-slot state, the bye cascade and
        /// positions. Once the counted frames are used up, the dirty flag is cleared on the
        /// following frame. A missing prefab stops the work but still uses up that frame.
        /// </summary>
        private void Update()
        {
            if (_isBuilding) return;
            if (!HasBuiltUI) return;

            if (!_layoutDirty) return;

            if (_dirtyFramesLeft <= 0)
            {
                _layoutDirty = false;
                return;
            }

            _dirtyFramesLeft--;

            if (!EnsureValidSetup_NoThrow())
                return;

            RecomputeCanEverHavePlayer();
            ApplyGuaranteedEmptyStateToAllColumns();

            if (autoResolveByesOnBuild)
                AutoAdvanceGuaranteedByesCascade(markFinalAsPassed: true);

            // Never change sizes at runtime. Only re-position based on current slot sizes.
            ApplyMidpointLayout_ROOT_EQUALS_CONTENT();
        }

        /// <summary>
        /// A new request replaces the remaining count instead of adding to it. Passes are clamped
        /// to 1..10, so RequestRelayout(3) gives three more frames of work.
        /// </summary>
        private void RequestRelayout(int passes)
        {
            _layoutDirty = true;
            _dirtyFramesLeft = Mathf.Clamp(passes, 1, 10);
        }

        /// <summary>Adds a player name to the Inspector list (does not build by itself).</summary>
        public void AddPlayer(string name, bool rebuildNow)
        {
            // Trims and appends the name; blank names are ignored, and duplicates are kept here
            // because DeduplicatePlayers runs only at build. Without rebuildNow the bracket keeps
            // its old players until the next build.
            if (playerNames == null) playerNames = new List<string>();
            if (string.IsNullOrWhiteSpace(name)) return;

            playerNames.Add(name.Trim());

            if (rebuildNow) BuildTournament();
            else RequestRelayout(passes: 3);
        }

        /// <summary>Removes a player name from the Inspector list (optional rebuild).</summary>
        public void RemovePlayerAt(int index, bool rebuildNow)
        {
            // Out-of-range indices are ignored. Without rebuildNow the removed player stays in the
            // current bracket until the next build.
            if (playerNames == null) return;
            if (index < 0 || index >= playerNames.Count) return;

            playerNames.RemoveAt(index);

            if (rebuildNow) BuildTournament();
            else RequestRelayout(passes: 3);
        }

        /// <summary>Sets player list (copies).</summary>
        public void SetPlayers(List<string> names, bool regenerate)
        {
            // Stores the caller's list itself, so later edits to that list change the input for
            // the next build. Null becomes an empty list.
            playerNames = names ?? new List<string>();

            if (regenerate) BuildTournament();
            else RequestRelayout(passes: 3);
        }

        /// <summary>
        /// Rebuilding with an empty list destroys the bracket and still raises onTournamentBuilt,
        /// leaving HasBuiltUI false.
        /// </summary>
        public void ClearPlayers(bool rebuildNow)
        {
            playerNames?.Clear();

            if (rebuildNow) BuildTournament();
            else RequestRelayout(passes: 3);
        }

        /// <summary>
        /// Only stores the value; no relayout is requested. A switch between plain and butterfly
        /// rebuilds the bracket the next time layout runs.
        /// </summary>
        public void SetOrientation(E_TournamentLayoutOrientation newOrientation)
        {
            orientation = newOrientation;
        }
        /// <summary>
        /// Negative seeds are raised to 0. The values affect only the next BuildTournament.
        /// </summary>
        public void SetSeeding(E_TournamentSeedingMode mode, int seed)
        {
            seedingMode = mode;
            shuffleSeed = Mathf.Max(0, seed);
        }

        /// <summary>
        /// Stores the database settings only. They are read by the next BuildTournament, and not by
        /// the snapshot rebuild.
        /// </summary>
        public void SetUILayoutDatabase(bool use, SO_TournamentUILayoutDatabase database, bool fallbackClosest, E_TournamentUILayoutPlayersKey keyType)
        {
            useUILayoutDatabase = use;
            uiLayoutDatabase = database;
            databaseFallbackClosestPlayers = fallbackClosest;
            uiLayoutPlayersKey = keyType;
        }
        /// <summary>
        /// Does nothing without an asset. Otherwise it copies the stored settings through the
        /// overload below.
        /// </summary>
        public void ApplyTournamentData()
        {
            if (tournamentData == null) return;
            ApplyTournamentData(tournamentData.data);
        }

        // -------------- Internal helpers --------------
        private void ApplyTournamentData(S_TournamentData d)
        {
            // Overwrites every layout, seeding, connector and bye setting from d, then clamps
            // them. The player list, the built bracket and the snapshot are left alone.
            orientation = d.orientation;

            seedingMode = d.seedingMode;
            shuffleSeed = d.shuffleSeed;

            slotWidth = d.slotWidth;
            slotHeight = d.slotHeight;

            horizontalPadding = d.horizontalPadding;
            verticalPadding = d.verticalPadding;
            roundGap = d.roundGap;
            matchGap = d.matchGap;

            ignoreParentLayoutGroups = d.ignoreParentLayoutGroups;

            rootEqualsContent = d.rootEqualsContent;
            minRootSize = d.minRootSize;

            drawConnectors = d.drawConnectors;
            connectorThickness = d.connectorThickness;
            connectorEdgeInset = d.connectorEdgeInset;
            connectorStyle = d.connectorStyle;

            connectorColorWon = d.connectorColorWon;
            connectorColorPending = d.connectorColorPending;
            connectorColorLost = d.connectorColorLost;
            connectorColorNotPlaying = d.connectorColorNotPlaying;
            connectorColorJoinPending = d.connectorColorJoinPending;

            connectorGapFromSlot = d.connectorGapFromSlot;
            connectorJoinOverlap = d.connectorJoinOverlap;
            connectorSnapToHalf = d.connectorSnapToHalf;

            randomizeByesWhenNotPowerOfTwo = d.randomizeByesWhenNotPowerOfTwo;
            autoResolveByesOnBuild = d.autoResolveByesOnBuild;

            ClampParams();
            // No rebuild here. Only sync bridge should decide if a rebuild is needed.
        }

        /// <summary>
        /// Folds each setting into h with the multiply-by-31 scheme inside unchecked, so overflow
        /// wraps instead of throwing. Each field enters at its own position, so the order of the
        /// lines below is part of the result.
        /// </summary>
        private int ComputeConfigHash()
        {
            unchecked
            {
                int h = 17;
                h = h * 31 + (int)orientation;

                h = h * 31 + (int)seedingMode;
                h = h * 31 + shuffleSeed;

                h = h * 31 + slotWidth.GetHashCode();
                h = h * 31 + slotHeight.GetHashCode();

                h = h * 31 + horizontalPadding.GetHashCode();
                h = h * 31 + verticalPadding.GetHashCode();
                h = h * 31 + roundGap.GetHashCode();
                h = h * 31 + matchGap.GetHashCode();

                h = h * 31 + (ignoreParentLayoutGroups ? 1 : 0);

                h = h * 31 + (rootEqualsContent ? 1 : 0);
                h = h * 31 + minRootSize.GetHashCode();

                h = h * 31 + (drawConnectors ? 1 : 0);
                h = h * 31 + connectorThickness.GetHashCode();
                h = h * 31 + connectorEdgeInset.GetHashCode();
                h = h * 31 + (int)connectorStyle;

                h = h * 31 + connectorColorWon.GetHashCode();
                h = h * 31 + connectorColorPending.GetHashCode();
                h = h * 31 + connectorColorLost.GetHashCode();
                h = h * 31 + connectorColorNotPlaying.GetHashCode();
                h = h * 31 + connectorColorJoinPending.GetHashCode();

                h = h * 31 + connectorGapFromSlot.GetHashCode();
                h = h * 31 + connectorJoinOverlap.GetHashCode();
                h = h * 31 + (connectorSnapToHalf ? 1 : 0);

                h = h * 31 + (randomizeByesWhenNotPowerOfTwo ? 1 : 0);
                h = h * 31 + (autoResolveByesOnBuild ? 1 : 0);

                // NOTE: rootSize, scroll/content management, runtime-only rects are intentionally NOT part of this.
                return h;
            }
        }
        /// <summary>
        /// Writes the bracket as a replayable record: the entry names in seeded order, the sizes
        /// and visual settings, and one command per resolved match. Logs a warning and returns
        /// false when snapshots are off, the asset is missing or nothing is built. Seeding, bye and
        /// layout-database settings are not written, because the saved entry list already fixes the
        /// bracket.
        /// </summary>
        public bool SaveMomentIntoScriptableObject()
        {
            if (!enableSnapshotSystem) return false;

            if (tournamentData == null)
            {
                Debug.LogWarning("[Mn_TournamentManager] SaveMomentIntoScriptableObject failed: tournamentData missing.");
                return false;
            }

            if (!HasBuiltUI)
            {
                Debug.LogWarning("[Mn_TournamentManager] SaveMomentIntoScriptableObject failed: UI not built.");
                return false;
            }

            // Command history is rebuilt from the board rather than taken from the running log.
            // The saved order is therefore round order, which replay needs because later rounds
            // depend on earlier ones.
            tournamentData.snapshot.EnsureLists();

            // Command history (en orden natural del torneo)
            RebuildCommandHistoryFromCurrentState();

            // Sizes
            tournamentData.snapshot.bracketSize = _bracketSize;
            tournamentData.snapshot.roundsCount = _roundsCount;
            tournamentData.snapshot.columns = _columns;

            // Config (✅ INCLUYE CONEXIONES)
            tournamentData.snapshot.orientation = orientation;

            tournamentData.snapshot.slotWidth = slotWidth;
            tournamentData.snapshot.slotHeight = slotHeight;
            tournamentData.snapshot.horizontalPadding = horizontalPadding;
            tournamentData.snapshot.verticalPadding = verticalPadding;
            tournamentData.snapshot.roundGap = roundGap;
            tournamentData.snapshot.matchGap = matchGap;

            tournamentData.snapshot.rootEqualsContent = rootEqualsContent;
            tournamentData.snapshot.minRootSize = minRootSize;

            tournamentData.snapshot.drawConnectors = drawConnectors;
            tournamentData.snapshot.connectorThickness = connectorThickness;
            tournamentData.snapshot.connectorEdgeInset = connectorEdgeInset;

            tournamentData.snapshot.connectorGapFromSlot = connectorGapFromSlot;
            tournamentData.snapshot.connectorJoinOverlap = connectorJoinOverlap;
            tournamentData.snapshot.connectorSnapToHalf = connectorSnapToHalf;

            tournamentData.snapshot.connectorColorWon = connectorColorWon;
            tournamentData.snapshot.connectorColorPending = connectorColorPending;
            tournamentData.snapshot.connectorColorLost = connectorColorLost;
            tournamentData.snapshot.connectorColorNotPlaying = connectorColorNotPlaying;
            tournamentData.snapshot.connectorColorJoinPending = connectorColorJoinPending;

            // Players (seeded cleaned list, len == bracketSize)
            tournamentData.snapshot.bracketPlayers.Clear();
            // Capacity is raised before the adds to avoid regrowth, and it is never lowered.
            tournamentData.snapshot.bracketPlayers.Capacity = Mathf.Max(tournamentData.snapshot.bracketPlayers.Capacity, _bracketSize);

            int half = _bracketSize / 2;
            for (int i = 0; i < _bracketSize; i++)
            {
                // A butterfly holds its seeds in both entry columns, placed as BuildTournament put them.
                var slot = !_builtAsButterfly ? _slots[0][i]
                    : i >= half ? _slots[_columns - 1][_bracketSize - 1 - i]
                    : _slots[0][GetOrientationInfo().IsHorizontal ? i : half - 1 - i];
                // Example for 8 entries in a horizontal butterfly: i=0..3 read left entry slots
                // 0..3, and i=4..7 read right entry slots 3..0, which inverts the build's seeding.
                // Only available, named slots are saved; anything else is stored as null and
                // becomes a bye on reload.
                if (slot != null && slot.IsAvailable && slot.HasPlayer)
                    tournamentData.snapshot.bracketPlayers.Add(slot.playerName);
                else
                    tournamentData.snapshot.bracketPlayers.Add(null);
            }

            // Commands
            tournamentData.snapshot.commandHistory.Clear();
            tournamentData.snapshot.commandHistory.Capacity = Mathf.Max(tournamentData.snapshot.commandHistory.Capacity, _commandHistory.Count);

            for (int i = 0; i < _commandHistory.Count; i++)
            {
                var c = _commandHistory[i];
                tournamentData.snapshot.commandHistory.Add(
                    S_TournamentSnapshotCommand.Declare(c.roundIndex, c.matchIndex, c.winnerIsA)
                );
            }

            // Version is kept at 1 or more, and savedUtcTicks records the save time as UTC ticks.
            tournamentData.snapshot.version = Mathf.Max(1, tournamentData.snapshot.version);
            tournamentData.snapshot.hasSnapshot = true;
            tournamentData.snapshot.savedUtcTicks = DateTime.UtcNow.Ticks;

            tournamentData.MarkSnapshotDirty();

            Debug.Log($"[Mn_TournamentManager] Snapshot saved successfully. " +
                      $"Bracket size: {_bracketSize}, Commands: {_commandHistory.Count}, Players: {_playersCount}");

            onSnapshotSaved?.Invoke();
            return true;
        }

        /// <summary>
        /// Rebuilds the bracket from the snapshot's entry list, replays its commands, and then
        /// announces the winner if the final slot already holds a name. Logs a warning and returns
        /// false when snapshots are off, the asset is missing or HasValidSnapshot rejects it. An
        /// exception from the rebuild, such as an entry count that is not a power of two, reaches
        /// the caller.
        /// </summary>
        public bool LoadByScriptableObject()
        {
            if (!enableSnapshotSystem) return false;

            if (tournamentData == null)
            {
                Debug.LogWarning("[Mn_TournamentManager] LoadByScriptableObject failed: tournamentData missing.");
                return false;
            }

            if (!tournamentData.HasValidSnapshot())
            {
                Debug.LogWarning("[Mn_TournamentManager] LoadByScriptableObject failed: snapshot invalid.");
                return false;
            }

            var snap = tournamentData.snapshot;
            snap.EnsureLists();

            // The bracket is rebuilt in the layout it was saved in, so the replayed commands meet
            // the same matches.
            orientation = snap.orientation;
            slotWidth = snap.slotWidth;
            slotHeight = snap.slotHeight;
            horizontalPadding = snap.horizontalPadding;
            verticalPadding = snap.verticalPadding;
            roundGap = snap.roundGap;
            matchGap = snap.matchGap;
            rootEqualsContent = snap.rootEqualsContent;
            minRootSize = snap.minRootSize;
            drawConnectors = snap.drawConnectors;
            connectorThickness = snap.connectorThickness;
            connectorEdgeInset = snap.connectorEdgeInset;
            connectorGapFromSlot = snap.connectorGapFromSlot;
            connectorJoinOverlap = snap.connectorJoinOverlap;
            connectorSnapToHalf = snap.connectorSnapToHalf;
            connectorColorWon = snap.connectorColorWon;
            connectorColorPending = snap.connectorColorPending;
            connectorColorLost = snap.connectorColorLost;
            connectorColorNotPlaying = snap.connectorColorNotPlaying;
            connectorColorJoinPending = snap.connectorColorJoinPending;

            // autoResolveByesOnBuild is turned off for the rebuild and the replay, and finally
            // restores it even if either one throws.
            bool oldAutoBye = autoResolveByesOnBuild;
            autoResolveByesOnBuild = false;

            try
            {
                BuildTournament_FromExactSeededPlayers(snap.bracketPlayers);
                ReplaySnapshotCommands(snap.commandHistory);

                // The orientation now comes from the snapshot, so this selects the final slot of
                // the layout just built: the last column's only slot, or the centre slot in a
                // butterfly.
                var info = GetOrientationInfo();
                Mn_TournamentParticipantSlot finalSlot = null;

                if (!info.isButterfly)
                {
                    if (_columns > 0 && _slots.Count > (_columns - 1) && _slots[_columns - 1] != null && _slots[_columns - 1].Count > 0)
                        finalSlot = _slots[_columns - 1][0];
                }
                else
                {
                    int centerCol = CenterCol;
                    if (centerCol >= 0 && centerCol < _columns && _slots.Count > centerCol && _slots[centerCol] != null && _slots[centerCol].Count > 0)
                        finalSlot = _slots[centerCol][0];
                }

                // Unlike the bye cascade, this sets Passed and raises onTournamentWinner even when
                // the final is already marked Passed.
                if (finalSlot != null && SlotHasRealPlayer(finalSlot))
                {
                    finalSlot.SetPassed();
                    onTournamentWinner?.Invoke(finalSlot.playerName);
                }

                // The requested relayout frames run after the setting is restored, so Update may
                // still run the bye cascade on any bye match that the saved commands left open.
                RequestRelayout(passes: 3);
                onSnapshotLoaded?.Invoke();
                return true;
            }
            finally
            {
                autoResolveByesOnBuild = oldAutoBye;
            }
        }

        /// <summary>
        /// Builds a bracket from an entry list taken exactly as given: no cleaning, deduplication,
        /// shuffle, bye insertion or layout-database lookup. Null or blank entries become empty
        /// entry slots. Throws InvalidOperationException for an empty list or a length that is not
        /// a power of two, before the old bracket is destroyed, so the old bracket is then left as
        /// it was.
        /// </summary>
        private void BuildTournament_FromExactSeededPlayers(List<string> seededPlayers)
        {
            _isBuilding = true;
            try
            {
                // Set before anything can throw. This path never reads or clears the flag, so the
                // next BuildTournament skips the database once.
                _skipUILayoutDatabaseOnce = true;
                EnsureValidSetup();
                ClampParams();

                if (seededPlayers == null || seededPlayers.Count <= 0 || !IsPowerOfTwo(seededPlayers.Count))
                    throw new InvalidOperationException("Snapshot seededPlayers invalid (must be power of two > 0).");

                DestroyGeneratedUI_Internal();

                _bracketSize = seededPlayers.Count;
                // Counts non-blank entries only, so bye positions count toward _bracketSize but
                // not toward _playersCount.
                _playersCount = 0;
                for (int i = 0; i < seededPlayers.Count; i++)
                    if (!string.IsNullOrWhiteSpace(seededPlayers[i])) _playersCount++;

                var info = GetOrientationInfo();
                CacheBuiltLayoutType(info);
                // Example: 8 entries give 3 rounds, which means 4 columns in a plain bracket or 7
                // in a butterfly.
                _roundsCount = (int)Mathf.Log(_bracketSize, 2);

                if (info.isButterfly)
                    _columns = (_roundsCount + 1) * 2 - 1;
                else
                    _columns = _roundsCount + 1;

                _slots.Clear();
                _resolvedMatches.Clear();
                _canEverHavePlayer.Clear();
                _commandHistory.Clear();

                EnsureConnectorsGraphic();

                for (int c = 0; c < _columns; c++)
                {
                    int count;

                    if (info.isButterfly)
                    {
                        // Semifinales: columnas semifinal = (bracketSize/2) >> r
                        if (c <= _roundsCount)
                        {
                            if (c == _roundsCount) count = 1; // final
                            else count = (_bracketSize / 2) >> c; // 4,2,1 ...
                        }
                        else
                        {
                            // The right half mirrors the left: with 8 entries, columns 0..6 hold
                            // 4, 2, 1, 1, 1, 2, 4 slots, where the middle 1 is the final.
                            int rr = c - _roundsCount; // 1..roundsCount
                            count = 1 << (rr - 1);     // 1,2,4...
                            int maxColPerSide = _bracketSize / 2;
                            if (count > maxColPerSide) count = maxColPerSide;
                        }
                    }
                    else
                    {
                        // Plain bracket: 8, 4, 2, 1 slots for 8 entries. The single slot of the
                        // last column holds the champion.
                        count = _bracketSize >> c;
                    }

                    _slots.Add(CreateRoundColumn(c, count));
                }

                // El snapshot ya trae el bracketSize exacto y manda el seeded.

                if (info.isButterfly)
                {
                    int half = _bracketSize / 2;
                    // Vertical butterflies fill the left entry column in reverse. This matches
                    // BuildTournament and the read-back in SaveMomentIntoScriptableObject.
                    bool half1ToEnd = (!info.IsHorizontal); // Vertical => reversed (igual que BuildTournament)

                    // Entran 2 series de size/2
                    for (int i = 0; i < half; i++)
                    {
                        var slot = _slots[0][i];
                        if (slot == null) continue;

                        int seedIdx = half1ToEnd ? (half - 1 - i) : i;
                        string n = seededPlayers[seedIdx];

                        if (!string.IsNullOrWhiteSpace(n))
                        {
                            slot.SetAvailable(true);
                            slot.SetName(n.Trim());
                            slot.SetDefault();
                        }
                        else
                            slot.ClearName(join: false);
                    }

                    int lastCol = _columns - 1;
                    for (int i = 0; i < half; i++)
                    {
                        var slot = _slots[lastCol][i];
                        if (slot == null) continue;

                        // Right entry slot i takes entry half + (half-1-i), so with 8 entries
                        // slots 0..3 receive entries 7, 6, 5, 4.
                        int reversedIdx = half - 1 - i;
                        string n = seededPlayers[half + reversedIdx];

                        if (!string.IsNullOrWhiteSpace(n))
                        {
                            slot.SetAvailable(true);
                            slot.SetName(n.Trim());
                            slot.SetDefault();
                        }
                        else
                            slot.ClearName(join: false);
                    }
                }
                else
                {
                    for (int i = 0; i < _bracketSize; i++)
                    {
                        var slot = _slots[0][i];
                        if (slot == null) continue;

                        string n = seededPlayers[i];
                        if (!string.IsNullOrWhiteSpace(n))
                        {
                            slot.SetAvailable(true);
                            slot.SetName(n.Trim());
                            slot.SetDefault();
                        }
                        else
                            slot.ClearName(join: false);
                    }
                }

                // Every column between the entry columns is emptied and kept as a join
                // placeholder. The reachability pass below then turns unreachable ones into
                // permanent empties.
                int firstMid = 1;
                int lastExcl = _columns;

                if (info.isButterfly)
                {
                    // ✅ En butterfly SIEMPRE limpiar GF también (0 = izq R1, last = der R1)
                    firstMid = 1;
                    lastExcl = _columns - 1;
                }

                for (int c = firstMid; c < lastExcl; c++)
                    for (int i = 0; i < _slots[c].Count; i++)
                        _slots[c][i].ClearName(join: true);

                // Reachability must exist before empty states are applied, and both must come
                // before layout, whose connector colours read slot availability and state.
                RecomputeCanEverHavePlayer();
                ApplyGuaranteedEmptyStateToAllColumns();
                ApplyMidpointLayout_ROOT_EQUALS_CONTENT();

                onTournamentBuilt?.Invoke();
            }
            finally
            {
                _isBuilding = false;
                // Runs whether the build succeeds or throws, so relayout frames are always
                // scheduled afterwards.
                RequestRelayout(passes: 3);
            }
        }
        /// <summary>
        /// Applies the current slotWidth and slotHeight to every slot without moving anything.
        /// Positions and connectors stay as they were until the next layout pass.
        /// </summary>
        internal void Internal_ApplySlotSizesToAll()
        {
            if (!HasBuiltUI) return;

            for (int c = 0; c < _columns; c++)
            {
                if (_slots[c] == null) continue;

                for (int i = 0; i < _slots[c].Count; i++)
                {
                    var slot = _slots[c][i];
                    if (slot == null) continue;

                    var srt = slot.GetComponent<RectTransform>();
                    if (srt == null) continue;

                    ForceNoStretchCentered(srt);
                    srt.sizeDelta = new Vector2(slotWidth, slotHeight);
                }
            }
        }

        /// <summary>
        /// Skips commands of any other type, out-of-range column or match indices, and matches
        /// already resolved, so a repeated command takes effect once. Commands apply in list order,
        /// so a later-round command succeeds only if earlier commands have already filled its
        /// winner slot.
        /// </summary>
        private void ReplaySnapshotCommands(List<S_TournamentSnapshotCommand> commands)
        {
            if (commands == null) return;

            for (int i = 0; i < commands.Count; i++)
            {
                var c = commands[i];
                // Only DeclareWinner commands declare a result. Any other type is skipped.
                if (c.type != E_TournamentSnapshotCommandType.DeclareWinner) continue;

                if (c.roundIndex < 0 || c.roundIndex >= _columns) continue;

                int matchCount = GetMatchCountForRound(c.roundIndex);
                if (matchCount <= 0) continue;
                if (c.matchIndex < 0 || c.matchIndex >= matchCount) continue;

                if (IsMatchResolved(c.roundIndex, c.matchIndex)) continue;

                ApplyCommandEvenIfNotReady(c);
            }

            // One reachability, empty-state and layout pass runs after all commands, not one per
            // command.
            RecomputeCanEverHavePlayer();
            ApplyGuaranteedEmptyStateToAllColumns();
            ApplyMidpointLayout_ROOT_EQUALS_CONTENT();
        }
        /// <summary>
        /// Works like DeclareWinner but without the playability, readiness and bye-cascade steps;
        /// only the triplet and a named winner slot are required. It still records a command and
        /// raises onPlayerMatchWon, so listeners see every replayed result.
        /// </summary>
        private void ApplyCommandEvenIfNotReady(S_TournamentSnapshotCommand cmd)
        {
            var (slotA, slotB, outSlot) = GetMatchTriplet(cmd.roundIndex, cmd.matchIndex);
            if (slotA == null || slotB == null || outSlot == null) return;

            var winner = cmd.winnerIsA ? slotA : slotB;
            var loser = cmd.winnerIsA ? slotB : slotA;

            if (!SlotHasRealPlayer(winner)) return;

            winner.SetPassed();

            // A loser slot with a name is marked NotPassed, while an empty one, a bye, goes back
            // to its default state.
            if (SlotHasRealPlayer(loser)) loser.SetNotPassed();
            else loser.SetDefault();

            outSlot.SetAvailable(true);
            outSlot.SetName(winner.playerName);
            outSlot.SetDefault();

            MarkResolved(cmd.roundIndex, cmd.matchIndex);

            _commandHistory.Add(new S_TournamentMatchCommand
            {
                roundIndex = cmd.roundIndex,
                matchIndex = cmd.matchIndex,
                winnerIsA = (winner == slotA),
                winnerName = winner.playerName
            });

            onPlayerMatchWon?.Invoke(winner.playerName);
        }

        /// <summary>
        /// Recreates the history from the board: one entry per resolved match whose out slot has a
        /// name, in round then match order.
        /// </summary>
        private void RebuildCommandHistoryFromCurrentState()
        {
            _commandHistory.Clear();
            if (!HasBuiltUI) return;

            for (int k = 0; k < _columns; k++)
            {
                // A butterfly plays from both edges inward: columns 0, last, 1, last-1, ..., centre.
                int c = !_builtAsButterfly ? k : (k % 2 == 0 ? k / 2 : _columns - 1 - k / 2);
                int mc = GetMatchCountForRound(c);
                if (mc <= 0) continue;

                for (int m = 0; m < mc; m++)
                {
                    if (!IsMatchResolved(c, m)) continue;

                    var (a, b, o) = GetMatchTriplet(c, m);
                    if (a == null || b == null || o == null) continue;
                    // A resolved match whose out slot is empty produces no command.
                    if (!SlotHasRealPlayer(o)) continue;

                    bool aHasPlayer = SlotHasRealPlayer(a);
                    bool bHasPlayer = SlotHasRealPlayer(b);

                    bool winnerIsA;
                    // With two named entrants, the one in Passed state wins. If both or neither
                    // are Passed, the out slot's name decides, compared case-insensitively. With
                    // one named entrant that entrant wins, which covers byes.
                    if (aHasPlayer && bHasPlayer)
                    {
                        if (a.CurrentState == E_TournamentSlotState.Passed && b.CurrentState != E_TournamentSlotState.Passed) winnerIsA = true;
                        else if (b.CurrentState == E_TournamentSlotState.Passed && a.CurrentState != E_TournamentSlotState.Passed) winnerIsA = false;
                        else winnerIsA = String.Equals(o.playerName, a.playerName, StringComparison.OrdinalIgnoreCase);
                    }
                    else
                    {
                        winnerIsA = aHasPlayer;
                    }

                    _commandHistory.Add(new S_TournamentMatchCommand
                    {
                        roundIndex = c,
                        matchIndex = m,
                        winnerIsA = winnerIsA,
                        winnerName = o.playerName
                    });
                }
            }
        }

        // ------------------------------------------------
        // Internal
        // ------------------------------------------------

        private bool EnsureValidSetup_NoThrow()
        {
            // Performs the same checks as EnsureValidSetup but returns false instead of throwing.
            // Update and layout use it because they run repeatedly.
            if (participantSlotPrefab == null) return false;
            if (participantSlotPrefab.GetComponent<RectTransform>() == null) return false;
            if (roundsRoot == null)
                roundsRoot = GetComponent<RectTransform>();
            return roundsRoot != null;
        }

        /// <summary>
        /// x &amp; (x-1) clears the lowest set bit, so only powers of two give 0: 8 &amp; 7 = 0,
        /// while 6 &amp; 5 = 4.
        /// </summary>
        private static bool IsPowerOfTwo(int x) => x > 0 && (x & (x - 1)) == 0;

        /// <summary>
        /// Plain bracket: half the column's slots, so the champion column has none. Butterfly: the
        /// centre counts one match, the final fed from its neighbours; single-slot columns count
        /// none; every other column counts half its slots.
        /// </summary>
        private int GetMatchCountForRound(int col)
        {
            if (!HasBuiltUI) return 0;
            if (col < 0 || col >= _columns) return 0;

            if (_slots == null || _slots.Count <= col || _slots[col] == null) return 0;

            var info = GetOrientationInfo();

            if (!info.isButterfly)
                return _slots[col].Count / 2;

            int center = CenterCol;
            if (col == center) return 1;

            int n = _slots[col].Count;
            if (n < 2) return 0;

            // ambos lados usan patrón "hacia el centro" (ya quedan consistentes)
            return n / 2;
        }

        /// <summary>
        /// Rebuilds everything from playerNames: validate, clean and deduplicate names, destroy the
        /// old UI, shuffle, choose the bracket size, optionally apply the layout database, pad with
        /// byes, create and seed the columns, then compute reachability, empty states, layout and
        /// the bye cascade. Throws InvalidOperationException when the prefab or root is missing.
        /// Earlier results and history are discarded.
        /// </summary>
        public void BuildTournament()
        {
            _isBuilding = true;
            try
            {
                EnsureValidSetup();
                ClampParams();

                var players = CleanPlayerList(playerNames);
                players = DeduplicatePlayers(players, out var removed);
                if (removed.Count > 0)
                    Debug.LogWarning("[Mn_TournamentManager] Removed duplicate players: " + string.Join(", ", removed));

                DestroyGeneratedUI_Internal();

                _playersCount = players.Count;
                // No usable names: the old bracket is already gone, and onTournamentBuilt is
                // raised anyway while HasBuiltUI stays false.
                if (_playersCount <= 0)
                {
                    onTournamentBuilt?.Invoke();
                    return;
                }

                if (seedingMode == E_TournamentSeedingMode.Random)
                    Shuffle(players, shuffleSeed);

                // A butterfly needs one entry on each side, so a lone player gets a bye to meet.
                _bracketSize = NextPowerOfTwo(Mathf.Max(_playersCount, GetOrientationInfo().isButterfly ? 2 : 1));

                // Skipped once after a snapshot rebuild has left the flag set. The flag is cleared
                // just below either way, and the values are clamped again afterwards.
                if (!_skipUILayoutDatabaseOnce && useUILayoutDatabase && uiLayoutDatabase != null)
                {
                    int key = GetUILayoutPlayersKey(_playersCount, _bracketSize);
                    TryApplyLayoutFromDatabase(key);
                }

                _skipUILayoutDatabaseOnce = false;
                ClampParams();

                var info = GetOrientationInfo();
                CacheBuiltLayoutType(info);
                _roundsCount = (int)Mathf.Log(_bracketSize, 2);

                if (info.isButterfly)
                    _columns = (_roundsCount + 1) * 2 - 1;
                else
                    _columns = _roundsCount + 1;

                // BYEs: repartidos al azar o agregados al final
                int byes = _bracketSize - players.Count;
                // Byes are nulls in the entry list, so 5 names in an 8-entry bracket get 3 nulls.
                // Random placement can put two nulls in one pair, giving a match with no player
                // whose out slot is later marked as permanently empty.
                if (byes > 0)
                {
                    if (randomizeByesWhenNotPowerOfTwo)
                    {
                        // A fresh generator with the same seed as the shuffle, so bye placement
                        // repeats for a given seed and player count.
                        var rng = new System.Random(shuffleSeed);
                        InsertNullsRandomly(players, byes, rng);
                    }
                    else
                    {
                        while (players.Count < _bracketSize)
                            players.Add(null);
                    }
                }

                _slots.Clear();
                _resolvedMatches.Clear();
                _canEverHavePlayer.Clear();
                _commandHistory.Clear();

                EnsureConnectorsGraphic();

                for (int c = 0; c < _columns; c++)
                {
                    int count;

                    if (info.isButterfly)
                    {
                        if (c <= _roundsCount)
                        {
                            if (c == _roundsCount) count = 1; // final
                            else count = (_bracketSize / 2) >> c;
                        }
                        else
                        {
                            int rr = c - _roundsCount;
                            count = 1 << (rr - 1);
                            int maxColPerSide = _bracketSize / 2;
                            if (count > maxColPerSide) count = maxColPerSide;
                        }
                    }
                    else
                    {
                        count = _bracketSize >> c;
                    }

                    _slots.Add(CreateRoundColumn(c, count));
                }

                if (info.isButterfly)
                {
                    int half = _bracketSize / 2;
                    bool half1ToEnd = (!info.IsHorizontal); // Vertical => reversed

                    for (int i = 0; i < half; i++)
                    {
                        var slot = _slots[0][i];
                        if (slot == null) continue;

                        int seedIdx = half1ToEnd ? (half - 1 - i) : i;
                        // Horizontal: left slot i gets entry i; vertical: it gets entry half-1-i.
                        // Names here were already trimmed by CleanPlayerList.
                        string n = players[seedIdx];

                        if (!string.IsNullOrWhiteSpace(n))
                        {
                            slot.SetAvailable(true);
                            slot.SetName(n);
                            slot.SetDefault();
                        }
                        else
                            slot.ClearName(join: false);
                    }

                    int lastCol = _columns - 1;
                    for (int i = 0; i < half; i++)
                    {
                        var slot = _slots[lastCol][i];
                        if (slot == null) continue;

                        int reversedIdx = half - 1 - i;
                        string n = players[half + reversedIdx];

                        if (!string.IsNullOrWhiteSpace(n))
                        {
                            slot.SetAvailable(true);
                            slot.SetName(n);
                            slot.SetDefault();
                        }
                        else
                            slot.ClearName(join: false);
                    }
                }
                else
                {
                    for (int i = 0; i < _bracketSize; i++)
                    {
                        var slot = _slots[0][i];
                        if (slot == null) continue;

                        string n = players[i];
                        if (!string.IsNullOrWhiteSpace(n))
                        {
                            slot.SetAvailable(true);
                            slot.SetName(n);
                            slot.SetDefault();
                        }
                        else
                            slot.ClearName(join: false);
                    }
                }

                int firstMid = 1;
                int lastExcl = _columns;

                if (info.isButterfly)
                {
                    firstMid = 1;
                    // In a butterfly the last column is an entry column, so it keeps its seeds.
                    lastExcl = _columns - 1;
                }

                for (int c = firstMid; c < lastExcl; c++)
                    for (int i = 0; i < _slots[c].Count; i++)
                        _slots[c][i].ClearName(join: true);

                RecomputeCanEverHavePlayer();
                ApplyGuaranteedEmptyStateToAllColumns();
                ApplyMidpointLayout_ROOT_EQUALS_CONTENT();

                // The cascade can fill later columns and change their states, so layout runs a
                // second time to redraw the connectors.
                if (autoResolveByesOnBuild)
                {
                    AutoAdvanceGuaranteedByesCascade(markFinalAsPassed: true);
                    ApplyMidpointLayout_ROOT_EQUALS_CONTENT();
                }

                onTournamentBuilt?.Invoke();
            }
            finally
            {
                _isBuilding = false;
                RequestRelayout(passes: 3);
            }
        }

        /// <summary>
        /// The middle column, for example 3 when there are 7 columns. It is read only on butterfly
        /// paths.
        /// </summary>
        private int CenterCol => (_columns - 1) / 2;

        /// <summary>
        /// Moves one column toward the centre from either side; the centre maps to itself.
        /// </summary>
        private int NextColTowardCenter(int col)
        {
            int c = CenterCol;
            if (col < c) return col + 1;
            if (col > c) return col - 1;
            return col;
        }

        /// <summary>
        /// Searches every slot one by one. Returns -1 when the slot is null or not part of the
        /// current bracket.
        /// </summary>
        private int GetSlotColumn(Mn_TournamentParticipantSlot s)
        {
            if (s == null) return -1;
            for (int c = 0; c < _columns; c++)
            {
                if (_slots[c] == null) continue;
                for (int i = 0; i < _slots[c].Count; i++)
                    if (_slots[c][i] == s) return c;
            }
            return -1;
        }

        /// <summary>
        /// Drops zero-length segments and those thinner than 0.001, snaps the ends, then lengthens
        /// both ends by connectorJoinOverlap along the axis so that adjoining segments overlap at
        /// corners. Example: (0,0) to (10,0) with overlap 2 becomes (-2,0) to (12,0). The sign term
        /// makes a reversed axis hint extend outward as well.
        /// </summary>
        private void AddSegmentWithOverlap(Vector2 start, Vector2 end, Vector2 axisHint, Color c)
        {
            var diff = end - start;
            if (diff.sqrMagnitude <= 0.000001f) return;
            if (connectorThickness <= 0.001f) return;

            if (connectorSnapToHalf)
            {
                start = new Vector2(SnapHalf(start.x), SnapHalf(start.y));
                end = new Vector2(SnapHalf(end.x), SnapHalf(end.y));
            }

            Vector2 axis = axisHint;
            if (axis.sqrMagnitude <= 0.0001f) axis = diff;
            axis.Normalize();

            float s = Mathf.Sign(Vector2.Dot(diff, axis));
            if (Mathf.Abs(s) < 0.001f) s = 1f;

            float ov = Mathf.Max(0f, connectorJoinOverlap);
            var o = axis * (ov * s);

            start = start - o;
            end = end + o;

            if ((start - end).sqrMagnitude <= 0.000001f) return;
            _segments.Add(new Mn_TournamentConnectorsGraphic.Segment(start, end, c, connectorThickness));
        }

        /// <summary>
        /// Rounds to the nearest multiple of 0.5: 10.26 doubles to 20.52, rounds to 21, and halves
        /// to 10.5.
        /// </summary>
        private static float SnapHalf(float v)
        {
            return Mathf.Round(v * 2f) * 0.5f;
        }
        /// <summary>
        /// Colour of the leg from an entrant slot. NotPlaying when the slot is null, or empty and
        /// unavailable; JoinPending when it is empty but available. Otherwise the state decides:
        /// Passed gives Won, NotPassed gives Lost, and anything else gives Pending.
        /// </summary>
        private Color GetBranchColor(Mn_TournamentParticipantSlot s)
        {
            if (s == null) return connectorColorNotPlaying;

            bool has = SlotHasRealPlayer(s);

            // "Never" SOLO cuando realmente no será jugada:
            // slot no disponible + sin jugador
            if (!s.IsAvailable && !has)
                return connectorColorNotPlaying;

            if (!has)
            {
                // placeholder (disponible pero vacío)
                if (!s.IsAvailable) return connectorColorNotPlaying;
                return connectorColorJoinPending;
            }

            switch (s.CurrentState)
            {
                case E_TournamentSlotState.Passed: return connectorColorWon;
                case E_TournamentSlotState.NotPassed: return connectorColorLost;
                default: return connectorColorPending;
            }
        }

        /// <summary>
        /// Colour of the bar between two entrants. A resolved match uses the pending colour.
        /// Otherwise the bar is NotPlaying if either side is neither available nor named, and
        /// JoinPending if not.
        /// </summary>
        private Color GetJoinColor(Mn_TournamentParticipantSlot a, Mn_TournamentParticipantSlot b, int round, int match)
        {
            if (IsMatchResolved(round, match)) return connectorColorPending;

            bool aPlayable = a != null && (a.IsAvailable || SlotHasRealPlayer(a));
            bool bPlayable = b != null && (b.IsAvailable || SlotHasRealPlayer(b));

            if (!aPlayable || !bPlayable) return connectorColorNotPlaying;
            return connectorColorJoinPending;
        }

        /// <summary>
        /// Colour of the leg into the next slot. NotPlaying when that slot is empty and
        /// unavailable, JoinPending when it is empty but available, Won when it is named and
        /// Passed, and Pending for any other named state.
        /// </summary>
        private Color GetOutColor(Mn_TournamentParticipantSlot outSlot)
        {
            if (outSlot == null) return connectorColorNotPlaying;

            bool has = SlotHasRealPlayer(outSlot);

            if (!outSlot.IsAvailable && !has)
                return connectorColorNotPlaying;

            if (!has) return connectorColorJoinPending;

            if (outSlot.CurrentState == E_TournamentSlotState.Passed) return connectorColorWon;
            return connectorColorPending;
        }

        // ----------------------------
        // UI building
        // ----------------------------

        private List<Mn_TournamentParticipantSlot> CreateRoundColumn(int roundIndex, int count)
        {
            // Creates one column object named Round_<index+1> under the content root and fills it
            // with count prefab instances, each centred, sized, bound to this manager and cleared
            // as a placeholder. Throws InvalidOperationException if the root or the content root
            // is missing.
            var root = GetRoot();
            if (root == null) throw new InvalidOperationException("Mn_TournamentManager: root is null.");

            var content = EnsureContentRoot();
            if (content == null) throw new InvalidOperationException("Mn_TournamentManager: contentRoot is null.");

            var go = new GameObject($"Round_{roundIndex + 1}", typeof(RectTransform));
            go.layer = root.gameObject.layer;

            var colRect = (RectTransform)go.transform;
            colRect.SetParent(content, false);

            // Columna: también neutral (centro), así el contentRoot manda.
            colRect.anchorMin = new Vector2(0.5f, 0.5f);
            colRect.anchorMax = new Vector2(0.5f, 0.5f);
            colRect.pivot = new Vector2(0.5f, 0.5f);
            colRect.anchoredPosition = Vector2.zero;
            // A zero size with a centred pivot makes the column a single point, so each slot's
            // anchoredPosition is measured from the column's position. GetSlotCenterInRootLocal
            // relies on this.
            colRect.sizeDelta = Vector2.zero;
            colRect.localScale = Vector3.one;

            if (ignoreParentLayoutGroups)
            {
                var le = go.GetComponent<LayoutElement>();
                if (le == null) le = go.AddComponent<LayoutElement>();
                le.ignoreLayout = true;
            }

            var list = new List<Mn_TournamentParticipantSlot>(count);

            for (int i = 0; i < count; i++)
            {
                var slot = Instantiate(participantSlotPrefab, colRect);

                var slotRT = slot.GetComponent<RectTransform>();
                if (slotRT != null)
                {
                    ForceNoStretchCentered(slotRT);
                    slotRT.sizeDelta = new Vector2(slotWidth, slotHeight);
                }

                if (ignoreParentLayoutGroups)
                {
                    var le = slot.GetComponent<LayoutElement>();
                    if (le == null) le = slot.gameObject.AddComponent<LayoutElement>();
                    le.ignoreLayout = true;
                }

                // Hands the slot this manager together with its column and index, matching its
                // place in _slots[column][index].
                slot.BindMeta(this, roundIndex, i);

                // Vacío + placeholder si puede existir jugador después.
                slot.ClearName(join: true);

                list.Add(slot);
            }

            return list;
        }

        /// <summary>
        /// Public entry point to the same teardown. It does not touch playerNames or any setting.
        /// </summary>
        public void DestroyGeneratedUI()
        {
            DestroyGeneratedUI_Internal();
        }

        /// <summary>
        /// Every child of the root is destroyed, not only generated ones. They go at once, so a
        /// rebuild in the same frame makes a new content root, and cached references are dropped.
        /// </summary>
        private void DestroyGeneratedUI_Internal()
        {
            var root = GetRoot();
            if (root == null) return;

            for (int i = root.childCount - 1; i >= 0; i--)
                DestroyImmediate(root.GetChild(i).gameObject);

            // _contentRoot is not reassigned. Once its object is destroyed, Unity's overloaded
            // null comparison makes EnsureContentRoot treat it as missing and create a new one.
            _connectorsGraphic = null;
            _segments.Clear();

            _slots.Clear();
            _resolvedMatches.Clear();
            _canEverHavePlayer.Clear();
            _commandHistory.Clear();

            _playersCount = 0;
            _bracketSize = 0;
            _roundsCount = 0;
            _columns = 0;

            RequestRelayout(passes: 3);
        }

        // ----------------------------
        // Interaction / Winner declaration
        // ----------------------------

        internal void TryClickSelectWinner(int roundIndex, int indexInRound)
        {
            // Turns a click on slot indexInRound of column roundIndex into a result. In a plain
            // column the match is index/2, and an even index means side A, so index 5 is match 2,
            // side B. Clicks that fail any readiness or resolution check are ignored.
            if (!HasBuiltUI) return;

            var info = GetOrientationInfo();

            if (!info.isButterfly)
            {
                // --- NORMAL ---
                if (!IsRoundPlayable(roundIndex)) return;

                int match = indexInRound / 2;
                if (!IsMatchReady(roundIndex, match)) return;
                if (IsMatchResolved(roundIndex, match)) return;

                int baseIndex = match * 2;
                bool winnerIsA = (indexInRound == baseIndex);
                if (indexInRound != baseIndex && indexInRound != (baseIndex + 1)) return;

                DeclareWinner(roundIndex, match, winnerIsA);
                return;
            }

            // =========================
            // BUTTERFLY (izq<->der)
            // =========================
            int c = CenterCol;

            // --- Si el click fue en GF: resolver GF (terminal) ---
            if (roundIndex == (c - 1))
            {
                // In a butterfly, the slots beside the centre hold the semifinal winners. A click
                // on the left one declares that player champion as side A, and a click on the
                // right one as side B.
                if (_slots[roundIndex] == null || _slots[roundIndex].Count == 0) return;
                if (!SlotHasRealPlayer(_slots[roundIndex][0])) return;

                if (!IsMatchReady(c, 0)) return;
                if (IsMatchResolved(c, 0)) return;

                DeclareWinner(c, 0, winnerIsA: true);
                return;
            }

            if (roundIndex == (c + 1))
            {
                if (_slots[roundIndex] == null || _slots[roundIndex].Count == 0) return;
                if (!SlotHasRealPlayer(_slots[roundIndex][0])) return;

                if (!IsMatchReady(c, 0)) return;
                if (IsMatchResolved(c, 0)) return;

                DeclareWinner(c, 0, winnerIsA: false);
                return;
            }
            if (roundIndex == c)
            {
                // La final no necesita click; se deriva sola de GF
                return;
            }
            // --- Rondas normales ---
            if (!IsRoundPlayable(roundIndex)) return;

            // Other butterfly columns pair their slots two by two, like a plain column, on either
            // side of the centre.
            int match2 = indexInRound / 2;
            if (!IsMatchReady(roundIndex, match2)) return;
            if (IsMatchResolved(roundIndex, match2)) return;

            int base2 = match2 * 2;
            bool winner2 = (indexInRound == base2);
            if (indexInRound != base2 && indexInRound != (base2 + 1)) return;

            DeclareWinner(roundIndex, match2, winner2);
        }

        /// <summary>
        /// Forces the winner by player name (useful to jump to a final without playing all rounds).
        /// Only works if the player exists inside the generated bracket.
        /// </summary>
        public bool ForceWinPlayer(string name)
        {
            // Scans columns in index order and resolves the first ready, unresolved match with an
            // entrant whose trimmed name matches, case-insensitively. Each call advances the
            // player by one match only, so reaching the final takes one call per round. Returns
            // false when no such match exists.
            if (!HasBuiltUI) return false;
            if (string.IsNullOrWhiteSpace(name)) return false;

            name = name.Trim();

            for (int c = 0; c < _columns; c++)
            {
                int matchCount = GetMatchCountForRound(c);
                if (matchCount <= 0) continue;

                for (int m = 0; m < matchCount; m++)
                {
                    if (!IsMatchReady(c, m)) continue;
                    if (IsMatchResolved(c, m)) continue;

                    var (slotA, slotB, _) = GetMatchTriplet(c, m);
                    if (slotA == null || slotB == null) continue;
                    if (!SlotPlayableNow(slotA) || !SlotPlayableNow(slotB)) continue;

                    bool aHas = string.Equals(slotA.playerName?.Trim(), name, StringComparison.OrdinalIgnoreCase);
                    bool bHas = string.Equals(slotB.playerName?.Trim(), name, StringComparison.OrdinalIgnoreCase);

                    if (aHas) return DeclareWinner(c, m, true);
                    if (bHas) return DeclareWinner(c, m, false);
                }
            }

            return false;
        }

        /// <summary>
        /// The checks run in this order: a bracket exists, the column has matches, the index is in
        /// range, the match is not yet resolved, and both entrants are available and named. The
        /// winner is then set Passed, the loser NotPassed, the out slot receives the winner's name
        /// in its default state, and the match is marked, recorded and announced.
        /// </summary>
        public bool DeclareWinner(int roundIndex, int matchIndex, bool winnerIsA)
        {
            if (!HasBuiltUI) return false;
            if (!IsRoundPlayable(roundIndex)) return false;

            int matchesInRound = GetMatchCountForRound(roundIndex);
            if (matchIndex < 0 || matchIndex >= matchesInRound) return false;
            if (IsMatchResolved(roundIndex, matchIndex)) return false;
            if (!IsMatchReady(roundIndex, matchIndex)) return false;

            var (slotA, slotB, outSlot) = GetMatchTriplet(roundIndex, matchIndex);
            if (slotA == null || slotB == null || outSlot == null) return false;

            var winner = winnerIsA ? slotA : slotB;
            var loser = winnerIsA ? slotB : slotA;

            if (!SlotHasRealPlayer(winner)) return false;

            winner.SetPassed();

            if (SlotHasRealPlayer(loser)) loser.SetNotPassed();
            else loser.SetDefault();

            outSlot.SetAvailable(true);
            outSlot.SetName(winner.playerName);
            outSlot.SetDefault();

            MarkResolved(roundIndex, matchIndex);

            _commandHistory.Add(new S_TournamentMatchCommand
            {
                roundIndex = roundIndex,
                matchIndex = matchIndex,
                winnerIsA = winnerIsA,
                winnerName = winner.playerName
            });

            onPlayerMatchWon?.Invoke(winner.playerName);

            // Reachability is not recomputed, because it depends only on the entry columns. The
            // cascade can carry the new winner straight past a bye, and it is what raises
            // onTournamentWinner, so with autoResolveByesOnBuild off this method announces no
            // champion.
            ApplyGuaranteedEmptyStateToAllColumns();

            if (autoResolveByesOnBuild)
                AutoAdvanceGuaranteedByesCascade(markFinalAsPassed: true);

            RequestRelayout(passes: 3);

            return true;
        }

        /// <summary>
        /// Undoes one match: both entrants return to their default state, and the out slot is
        /// emptied, kept as a placeholder only if it is reachable. Later matches that already took
        /// the out slot's player are not changed. Because the bye cascade runs afterwards, a match
        /// against a bye is resolved again at once.
        /// </summary>
        public bool ClearMatchResult(int roundIndex, int matchIndex)
        {
            if (!HasBuiltUI) return false;
            if (!IsRoundPlayable(roundIndex)) return false;

            int matchesInRound = GetMatchCountForRound(roundIndex);
            if (matchesInRound <= 0) return false;
            if (matchIndex < 0 || matchIndex >= matchesInRound) return false;

            var (slotA, slotB, outSlot) = GetMatchTriplet(roundIndex, matchIndex);
            if (slotA == null || slotB == null || outSlot == null) return false;

            slotA.SetDefault();
            slotB.SetDefault();

            int nextCol;
            var info = GetOrientationInfo();

            // columna siguiente en algoritmo de butterfly derivado de NextColTowardCenter()
            if (!info.isButterfly)
            {
                nextCol = roundIndex + 1;
            }
            else
            {
                int center = CenterCol;

                if (roundIndex == center)
                {
                    // desde GF no "limpiamos" neighbor real: GF no tiene output real
                    nextCol = center;
                }
                else if (roundIndex < center)
                {
                    nextCol = roundIndex + 1;
                }
                else
                {
                    nextCol = roundIndex - 1;
                }
            }

            // The out slot is _slots[nextCol][matchIndex], so this reads the out slot's own
            // reachability.
            bool joinIfNextCanEverHavePlayer =
                _canEverHavePlayer.Count > nextCol &&
                _canEverHavePlayer[nextCol].Count > matchIndex &&
                _canEverHavePlayer[nextCol][matchIndex];

            outSlot.ClearName(joinIfNextCanEverHavePlayer);

            UnmarkResolved(roundIndex, matchIndex);
            // The history is rebuilt from the board rather than edited, which drops this match and
            // keeps every other resolved match in round order.
            RebuildCommandHistoryFromCurrentState();

            ApplyGuaranteedEmptyStateToAllColumns();

            if (autoResolveByesOnBuild)
                AutoAdvanceGuaranteedByesCascade(markFinalAsPassed: true);

            RequestRelayout(passes: 3);

            return true;
        }

        // ----------------------------
        // Match helpers
        // ----------------------------

        public bool IsMatchReady(int roundIndex, int matchIndex)
        {
            // Ready means both entrant slots are available and named. A result already declared
            // does not make a match unready, so callers check IsMatchResolved separately.
            if (!HasBuiltUI) return false;
            if (!IsRoundPlayable(roundIndex)) return false;

            int matchesInRound = GetMatchCountForRound(roundIndex);
            if (matchIndex < 0 || matchIndex >= matchesInRound) return false;

            var (a, b, _) = GetMatchTriplet(roundIndex, matchIndex);
            if (a == null || b == null) return false;

            return SlotPlayableNow(a) && SlotPlayableNow(b);
        }
        /// <summary>
        /// Looks up the key built by MakeMatchKey. Any index pair can be asked, and pairs never
        /// marked return false.
        /// </summary>
        public bool IsMatchResolved(int roundIndex, int matchIndex) => _resolvedMatches.Contains(MakeMatchKey(roundIndex, matchIndex));

        // ----------------------------
        // "Can ever have player" pre-pass
        // Derived from the CURRENT slots.
        // ----------------------------

        private void RecomputeCanEverHavePlayer()
        {
            // Builds _canEverHavePlayer parallel to _slots: entry slots are true when named, and
            // each later slot i is the OR of its feeders 2i and 2i+1. Example: entries
            // A,-,-,-,B,C,D,- give 1,0,0,0,1,1,1,0, then 1,0,1,1, then 1,1, then 1. A butterfly
            // runs this from both entry columns inward, and the centre's single value ORs the two
            // semifinal slots.
            _canEverHavePlayer.Clear();

            if (!HasBuiltUI) return;

            var info = GetOrientationInfo();

            if (_slots.Count != _columns) return;

            for (int c = 0; c < _columns; c++)
                _canEverHavePlayer.Add(new List<bool>());

            if (info.isButterfly)
            {
                int center = CenterCol;
                int lastCol = _columns - 1;

                // Round 0 (first column, left side)
                if (_slots.Count > 0 && _slots[0] != null)
                {
                    for (int i = 0; i < _slots[0].Count; i++)
                    {
                        var n = _slots[0][i];
                        _canEverHavePlayer[0].Add(SlotHasRealPlayer(n));
                    }
                }

                // Columnas normales izq
                for (int c = 1; c < center; c++)
                {
                    if (c >= _slots.Count || _slots[c] == null) continue;

                    int cnt = _slots[c].Count;
                    int prevCnt = (_slots[c - 1] != null) ? _slots[c - 1].Count : 0;

                    for (int i = 0; i < cnt; i++)
                    {
                        int a = i * 2;
                        int b = i * 2 + 1;

                        // When a column has fewer feeders than its slots need, the slot gets
                        // false.
                        if (prevCnt > b && _canEverHavePlayer[c - 1].Count > b)
                        {
                            bool pa = _canEverHavePlayer[c - 1][a];
                            bool pb = _canEverHavePlayer[c - 1][b];
                            _canEverHavePlayer[c].Add(pa || pb);
                        }
                        else
                        {
                            _canEverHavePlayer[c].Add(false);
                        }
                    }
                }

                // Columnas normales der
                if (lastCol < _slots.Count && _slots[lastCol] != null)
                {
                    for (int i = 0; i < _slots[lastCol].Count; i++)
                    {
                        var n = _slots[lastCol][i];
                        _canEverHavePlayer[lastCol].Add(SlotHasRealPlayer(n));
                    }
                }

                // The right side is walked from the outer column inward, reading feeders from
                // column c+1.
                for (int c = lastCol - 1; c > center; c--)
                {
                    if (c >= _slots.Count || _slots[c] == null) continue;

                    int cnt = _slots[c].Count;
                    int nextCnt = (_slots[c + 1] != null) ? _slots[c + 1].Count : 0;

                    for (int i = 0; i < cnt; i++)
                    {
                        int a = i * 2;
                        int b = i * 2 + 1;

                        if (nextCnt > b && _canEverHavePlayer[c + 1].Count > b)
                        {
                            bool pa = _canEverHavePlayer[c + 1][a];
                            bool pb = _canEverHavePlayer[c + 1][b];
                            _canEverHavePlayer[c].Add(pa || pb);
                        }
                        else
                        {
                            _canEverHavePlayer[c].Add(false);
                        }
                    }
                }

                // Columna central (n = 1)
                if (center >= 0 && center < _columns && center < _slots.Count && _slots[center] != null && _slots[center].Count > 0)
                {
                    bool left = false;
                    bool right = false;

                    if (center > 0
                        && _slots[center - 1] != null
                        && _slots[center - 1].Count > 0
                        && _canEverHavePlayer[center - 1].Count > 0)
                    {
                        left = _canEverHavePlayer[center - 1][0];
                    }

                    if (center < lastCol
                        && _slots[center + 1] != null
                        && _slots[center + 1].Count > 0
                        && _canEverHavePlayer[center + 1].Count > 0)
                    {
                        right = _canEverHavePlayer[center + 1][0];
                    }

                    _canEverHavePlayer[center].Add(left || right);
                }
            }
            else
            {
                // Round 0
                if (_slots.Count > 0 && _slots[0] != null)
                {
                    for (int i = 0; i < _slots[0].Count; i++)
                    {
                        var n = _slots[0][i];
                        _canEverHavePlayer[0].Add(SlotHasRealPlayer(n));
                    }
                }

                // Normal
                for (int c = 1; c < _columns; c++)
                {
                    if (c >= _slots.Count || _slots[c] == null) continue;

                    int cnt = _slots[c].Count;
                    int prevCnt = (_slots[c - 1] != null) ? _slots[c - 1].Count : 0;

                    for (int i = 0; i < cnt; i++)
                    {
                        int a = i * 2;
                        int b = i * 2 + 1;

                        bool pa = (prevCnt > b && _canEverHavePlayer[c - 1].Count > b) && _canEverHavePlayer[c - 1][a];
                        bool pb = (prevCnt > b && _canEverHavePlayer[c - 1].Count > b) && _canEverHavePlayer[c - 1][b];

                        _canEverHavePlayer[c].Add(pa || pb);
                    }
                }
            }

            // Alinear tamaños (por si algo quedó raro)
            for (int c = 0; c < _columns && c < _canEverHavePlayer.Count; c++)
            {
                if (c >= _slots.Count || _slots[c] == null) continue;

                int cnt = _slots[c].Count;
                while (_canEverHavePlayer[c].Count < cnt) _canEverHavePlayer[c].Add(false);
                while (_canEverHavePlayer[c].Count > cnt) _canEverHavePlayer[c].RemoveAt(_canEverHavePlayer[c].Count - 1);
            }
        }

        /// <summary>
        /// Named slots are marked as able to hold a player. Empty unreachable slots are cleared
        /// without a join placeholder and flagged as permanently empty. Empty reachable slots
        /// outside the first column are made available as placeholders. Nothing is done if the
        /// reachability table's column count differs from _columns.
        /// </summary>
        private void ApplyGuaranteedEmptyStateToAllColumns()
        {
            if (!HasBuiltUI) return;
            if (_canEverHavePlayer.Count != _columns) return;

            for (int c = 0; c < _columns; c++)
            {
                if (c >= _canEverHavePlayer.Count || _slots[c] == null) continue;

                for (int i = 0; i < _slots[c].Count; i++)
                {
                    var slot = _slots[c][i];
                    if (slot == null) continue;

                    if (SlotHasRealPlayer(slot))
                    {
                        slot.SetWillNeverHavePlayer(false);
                        continue;
                    }

                    bool can = (i < _canEverHavePlayer[c].Count) && _canEverHavePlayer[c][i];
                    if (!can)
                    {
                        slot.ClearName(join: false);
                        slot.SetWillNeverHavePlayer(true);
                    }
                    else
                    {
                        slot.SetWillNeverHavePlayer(false);

                        // slot placeholder: available but empty => join pending
                        if (c > 0 && !SlotHasRealPlayer(slot) && !slot.IsAvailable)
                            slot.SetAvailable(true);
                    }
                }
            }
        }

        /// <summary>
        /// Repeats full sweeps over all unresolved matches until a sweep changes nothing, up to
        /// 1024 sweeps. A match advances automatically when one side is named and the other is a
        /// bye, meaning empty and unreachable; matches with two named or two empty sides are left
        /// alone. The advanced slot is set Passed at once when its own future opponent can never
        /// exist.
        /// </summary>
        private void AutoAdvanceGuaranteedByesCascade(bool markFinalAsPassed)
        {
            if (!HasBuiltUI) return;
            if (_canEverHavePlayer.Count != _columns) return;

            var info = GetOrientationInfo();
            int center = CenterCol;

            bool changed;
            int guard = 0;

            do
            {
                changed = false;
                guard++;
                if (guard > 1024) break;

                for (int c = 0; c < _columns; c++)
                {
                    int mc = GetMatchCountForRound(c);
                    if (mc <= 0) continue;

                    for (int m = 0; m < mc; m++)
                    {
                        if (IsMatchResolved(c, m)) continue;

                        var (slotA, slotB, outSlot) = GetMatchTriplet(c, m);
                        if (slotA == null || slotB == null || outSlot == null) continue;

                        if (c >= _slots.Count || _slots[c] == null) continue;
                        if (c >= _canEverHavePlayer.Count) continue;

                        // The entrants' indices within this column are needed to read
                        // reachability. The butterfly final's entrants live in the neighbouring
                        // columns, so that match fails this lookup and is never advanced here.
                        int ia = -1, ib = -1;
                        for (int i = 0; i < _slots[c].Count; i++)
                        {
                            if (_slots[c][i] == slotA) ia = i;
                            if (_slots[c][i] == slotB) ib = i;
                        }
                        if (ia < 0 || ib < 0) continue;

                        bool aHas = SlotHasRealPlayer(slotA);
                        bool bHas = SlotHasRealPlayer(slotB);

                        bool ceA = (ia < _canEverHavePlayer[c].Count) ? _canEverHavePlayer[c][ia] : false;
                        bool ceB = (ib < _canEverHavePlayer[c].Count) ? _canEverHavePlayer[c][ib] : false;

                        bool aIsBye = !aHas && !ceA;
                        bool bIsBye = !bHas && !ceB;

                        // destino (mismo de GetMatchTriplet/NextColTowardCenter)
                        int nextCol;
                        if (!info.isButterfly)
                        {
                            nextCol = c + 1;
                        }
                        else
                        {
                            if (c == center) nextCol = center;     // ✅ GF: no uses el helper
                            else if (c < center) nextCol = c + 1;
                            else nextCol = c - 1;
                        }

                        // Caso 1: A tiene jugador, B es bye => A pasa automáticamente
                        if (aHas && bIsBye)
                        {
                            slotA.SetPassed();

                            outSlot.SetAvailable(true);
                            outSlot.SetName(slotA.playerName);

                            // Continuing the reachability example A,-,-,-,B,C,D,-: in column 0, A
                            // meets a bye and moves to column 1 slot 0. Its partner, slot 1, is
                            // unreachable, so that out slot is set Passed, and the same sweep then
                            // advances A again in column 1. D also advances, but column 1 slot 2
                            // is reachable, so D's out slot stays in its default state.
                            bool canOpp = OutputSlotCanEverHaveOpponent(nextCol, m);
                            outSlot.SetDefault();
                            if (!canOpp) outSlot.SetPassed();

                            MarkResolved(c, m);

                            _commandHistory.Add(new S_TournamentMatchCommand
                            {
                                roundIndex = c,
                                matchIndex = m,
                                winnerIsA = true,
                                winnerName = slotA.playerName
                            });

                            onPlayerMatchWon?.Invoke(slotA.playerName);
                            changed = true;
                            continue;
                        }

                        // Caso 2: B tiene jugador, A es bye => B pasa automáticamente
                        if (bHas && aIsBye)
                        {
                            slotB.SetPassed();

                            outSlot.SetAvailable(true);
                            outSlot.SetName(slotB.playerName);

                            bool canOpp = OutputSlotCanEverHaveOpponent(nextCol, m);
                            outSlot.SetDefault();
                            if (!canOpp) outSlot.SetPassed();

                            MarkResolved(c, m);

                            _commandHistory.Add(new S_TournamentMatchCommand
                            {
                                roundIndex = c,
                                matchIndex = m,
                                winnerIsA = false,
                                winnerName = slotB.playerName
                            });

                            onPlayerMatchWon?.Invoke(slotB.playerName);
                            changed = true;
                            continue;
                        }
                    }
                }
            }
            while (changed);

            // After the sweeps, empty states are refreshed once more before the final is checked.
            ApplyGuaranteedEmptyStateToAllColumns();

            // Final (marcado correcto, funciona en ambos modos)
            Mn_TournamentParticipantSlot finalSlot = null;

            if (!info.isButterfly)
            {
                // The final slot is the last column's only slot in a plain bracket, and the centre
                // column's slot in a butterfly.
                finalSlot = (_slots.Count == _columns && _slots[_columns - 1] != null && _slots[_columns - 1].Count > 0)
                    ? _slots[_columns - 1][0]
                    : null;
            }
            else
            {
                finalSlot = (_slots.Count > center && _slots[center] != null && _slots[center].Count > 0)
                    ? _slots[center][0]
                    : null;
            }

            // The winner event fires once, when the final first holds a name: a final already
            // marked Passed was announced before.
            if (finalSlot != null && SlotHasRealPlayer(finalSlot) && finalSlot.CurrentState != E_TournamentSlotState.Passed)
            {
                if (markFinalAsPassed) finalSlot.SetPassed();
                onTournamentWinner?.Invoke(finalSlot.playerName);
            }
        }

        /// <summary>
        /// A null or whitespace-only name counts as no player. Availability is not checked here.
        /// </summary>
        private static bool SlotHasRealPlayer(Mn_TournamentParticipantSlot s)
        {
            if (s == null) return false;
            return !string.IsNullOrWhiteSpace(s.playerName);
        }

        /// <summary>
        /// Playable means present, available and named, which is the test used for readiness.
        /// </summary>
        private static bool SlotPlayableNow(Mn_TournamentParticipantSlot s)
        {
            return s != null && s.IsAvailable && SlotHasRealPlayer(s);
        }

        /// <summary>
        /// Asks whether the slot at [round][index] will ever meet someone, which requires its
        /// partner slot in the same column to be reachable. Returns false for the last column and
        /// when the table is too short. In a butterfly, a semifinal slot beside the centre looks at
        /// the mirrored semifinal column 2*centre-round, so with 7 columns round 2 checks column 4.
        /// </summary>
        private bool OutputSlotCanEverHaveOpponent(int round, int index)
        {
            if (round >= (_columns - 1)) return false; // final
            if (round >= _canEverHavePlayer.Count) return false;
            if (_canEverHavePlayer[round].Count == 0) return false;

            // A butterfly semifinal meets the other side's semifinal across the centre.
            if (_builtAsButterfly && Mathf.Abs(round - CenterCol) == 1)
                return _canEverHavePlayer[2 * CenterCol - round].Count > 0 && _canEverHavePlayer[2 * CenterCol - round][0];

            // The partner of index i is i^1, so 4 pairs with 5 and 5 with 4.
            int opp = (index % 2 == 0) ? (index + 1) : (index - 1);
            if (opp < 0 || opp >= _canEverHavePlayer[round].Count) return false;
            return _canEverHavePlayer[round][opp];
        }

        // ----------------------------
        // Orientation resolver
        // ----------------------------

        private OrientationInfo GetOrientationInfo()
        {
            // Maps the orientation to axes: forwardAxis*forwardSign is the direction from the
            // entry rounds toward the final, and secondaryAxis*secondarySign is the direction in
            // which slot offsets grow. HorizontalLeft runs leftward and VerticalDown downward. Any
            // value not listed falls back to the HorizontalRight setup.
            switch (orientation)
            {
                case E_TournamentLayoutOrientation.HorizontalLeft:
                    return new OrientationInfo
                    {
                        forwardAxis = Vector2.right,
                        forwardSign = -1f,
                        secondaryAxis = Vector2.up,
                        secondarySign = -1f
                    };

                case E_TournamentLayoutOrientation.VerticalUp:
                    return new OrientationInfo
                    {
                        forwardAxis = Vector2.up,
                        forwardSign = +1f,
                        secondaryAxis = Vector2.right,
                        secondarySign = +1f
                    };

                case E_TournamentLayoutOrientation.VerticalDown:
                    return new OrientationInfo
                    {
                        forwardAxis = Vector2.up,
                        forwardSign = -1f,
                        secondaryAxis = Vector2.right,
                        secondarySign = +1f
                    };

                case E_TournamentLayoutOrientation.ButterflyHorizontal:
                    return new OrientationInfo
                    {
                        forwardAxis = Vector2.right,
                        forwardSign = +1f,
                        secondaryAxis = Vector2.up,
                        secondarySign = -1f,
                        isButterfly = true
                    };

                case E_TournamentLayoutOrientation.ButterflyVertical:
                    return new OrientationInfo
                    {
                        forwardAxis = Vector2.up,
                        forwardSign = +1f,
                        secondaryAxis = Vector2.right,
                        secondarySign = +1f,
                        isButterfly = true
                    };

                default: // HorizontalRight
                    return new OrientationInfo
                    {
                        forwardAxis = Vector2.right,
                        forwardSign = +1f,
                        secondaryAxis = Vector2.up,
                        secondarySign = -1f
                    };
            }
        }

        // ----------------------------
        // Midpoint layout algorithm (ROOT = CONTENT, sin fit)
        // ----------------------------

        // ----------------------------
        // FIT: ESCALA TODO EL OBJETO y lo CENTRA dentro del rect actual
        // - Calcula bounds reales después del layout (slots + conectores)
        // - Aplica scale uniforme
        // - Recentra en función del scale
        // ----------------------------

        private void ApplyMidpointLayout_ROOT_EQUALS_CONTENT()
        {
            // Sizes the slots, computes spread offsets per column by averaging feeder offsets,
            // places columns along the forward axis, measures the content bounds, resizes the root
            // or picks a fit scale, aligns the bounds to the target point, and then rebuilds the
            // connector segments. Only sizes, positions and scale change; names and states are not
            // touched.
            if (!HasBuiltUI) return;
            if (!EnsureValidSetup_NoThrow()) return;

            var root = GetRoot();
            if (root == null) return;
            // =========================================================
            // Si cambió el tipo de layout (normal <-> butterfly), rebuild
            // =========================================================
            {
                var infoNow = GetOrientationInfo();
                // A switch between plain and butterfly changes the column structure, so a full
                // rebuild replaces the layout. The check is skipped while a build is running.
                if (!_isBuilding && infoNow.isButterfly != _builtAsButterfly)
                {
                    BuildTournament();
                    return;
                }
            }
            var content = EnsureContentRoot();
            if (content == null) return;

            var info = GetOrientationInfo();

            Vector2 forwardDir = info.forwardAxis.normalized * info.forwardSign; // hacia la final
            Vector2 spreadDir = info.secondaryAxis.normalized * info.secondarySign; // spread

            bool isHorizontal = info.IsHorizontal;

            // -------------------------------------------------
            // 1) Tamaño de slot + centrado real del pivot
            // -------------------------------------------------
            for (int c = 0; c < _columns; c++)
            {
                if (_slots[c] == null || _slots[c].Count == 0) continue;

                var columnRect = (_slots[c][0] != null) ? _slots[c][0].transform.parent as RectTransform : null;
                if (columnRect == null) continue;

                ForceNoStretchCentered(columnRect);

                for (int i = 0; i < _slots[c].Count; i++)
                {
                    var slot = _slots[c][i];
                    if (slot == null) continue;

                    var srt = slot.GetComponent<RectTransform>();
                    if (srt == null) continue;

                    ForceNoStretchCentered(srt);
                    srt.sizeDelta = new Vector2(slotWidth, slotHeight);
                }
            }

            // Distancia entre columnas
            float pitchColumns = (isHorizontal ? slotWidth : slotHeight) + roundGap;
            // Pitch is the slot extent along each axis plus its gap. With the horizontal defaults,
            // columns are 520+80=600 apart and slots 80+24=104 apart.
            float pitchSlots = (isHorizontal ? slotHeight : slotWidth) + matchGap;

            // -------------------------------------------------
            // 2) MIDPOINT CONSTRUCTIVE
            // -------------------------------------------------
            var localOffsets = new List<List<float>>(_columns);
            for (int c = 0; c < _columns; c++)
                localOffsets.Add(new List<float>(_slots[c].Count));

            int first = (_slots.Count > 0 && _slots[0] != null) ? _slots[0].Count : 0;
            // Returns before positioning anything when the first column is empty.
            if (first <= 0) return;

            // ------------------------------------------------
            // MIDPOINT SEGURO PARA TORNEOS DISPARES
            // Un nodo no se centra entre dos hijos simuladamente
            // vacíos solo porque tiene grid/index par. Debe usar
            // directamente el slot real generado en la columna previa.
            // ------------------------------------------------

            if (info.isButterfly)
            {
                // leftColsCount equals CenterCol, and the right side holds the same number of
                // columns.
                int leftColsCount = (_columns - 1) / 2;
                int center = leftColsCount;
                int rightColsCount = _columns - leftColsCount - 1;

                // Para dejar la misma simetría que en BuildTournament:
                // - la primera columna IZQ y la última DER se colocan como primera ronda
                // - las demás se calculan como midpoint constructivo desde el desplazamiento previo
                int leftFirstCount = _slots.Count > 0 && _slots[0] != null ? _slots[0].Count : 0;
                int rightLastCount = _slots.Count > (_columns - 1) && _slots[_columns - 1] != null ? _slots[_columns - 1].Count : 0;

                float leftStartOffset = (leftFirstCount > 0 ? (leftFirstCount - 1) : 0) * pitchSlots * 0.5f;
                float rightStartOffset = (rightLastCount > 0 ? (rightLastCount - 1) : 0) * pitchSlots * 0.5f;
                // Both entry columns use the larger of the two start offsets, so the two halves
                // line up.
                float firstRoundOffset = Mathf.Max(leftStartOffset, rightStartOffset);

                bool half1ToEnd = (!info.IsHorizontal); // mismo criterio que BuildTournament: Horizontal=false, Vertical=true

                // lado izquierdo, igual que BuildTournament
                if (leftFirstCount > 0)
                {
                    for (int i = 0; i < leftFirstCount; i++)
                    {
                        // Vertical butterflies reverse the left entry offsets to match the
                        // reversed seeding.
                        int seedIdx = half1ToEnd ? (leftFirstCount - 1 - i) : i;
                        float off = firstRoundOffset - (seedIdx * pitchSlots);
                        localOffsets[0].Add(off);
                    }
                }

                for (int c = 1; c < leftColsCount; c++)
                {
                    int cnt = _slots[c].Count;
                    int prevCnt = _slots[c - 1].Count;

                    for (int i = 0; i < cnt; i++)
                    {
                        if (prevCnt > (i * 2 + 1) && localOffsets[c - 1].Count > (i * 2 + 1))
                        {
                            // The reversed seeds are already in the offsets of c-1, which are kept
                            // by slot index: slot i is fed by slots 2i and 2i+1, as in GetMatchTriplet.
                            if (half1ToEnd)
                            {
                                int a = i * 2;
                                int b = i * 2 + 1;
                                if (a >= 0 && b >= 0 && a < localOffsets[c - 1].Count && b < localOffsets[c - 1].Count)
                                {
                                    float oa = localOffsets[c - 1][a];
                                    float ob = localOffsets[c - 1][b];
                                    localOffsets[c].Add((oa + ob) * 0.5f);
                                }
                                else
                                {
                                    localOffsets[c].Add(0f);
                                }
                            }
                            else
                            {
                                float oa = localOffsets[c - 1][i * 2];
                                float ob = localOffsets[c - 1][i * 2 + 1];
                                localOffsets[c].Add((oa + ob) * 0.5f);
                            }
                        }
                        else
                        {
                            localOffsets[c].Add(0f);
                        }
                    }
                }

                // lado derecho: columna final igual a la izquierda, simétrica
                if (rightLastCount > 0)
                {
                    for (int i = 0; i < rightLastCount; i++)
                    {
                        // Right entry offsets rise from -firstRoundOffset, mirroring the falling
                        // offsets of the left entry column.
                        float off = -firstRoundOffset + (i * pitchSlots);
                        localOffsets[_columns - 1].Add(off);
                    }
                }

                // columnas intermedias hacia centro, mismo enfoque que el lado izquierdo
                for (int c = _columns - 2; c > leftColsCount; c--)
                {
                    int cnt = _slots[c].Count;
                    int nextCnt = _slots[c + 1].Count;

                    for (int i = 0; i < cnt; i++)
                    {
                        if (nextCnt > (i * 2 + 1) && localOffsets[c + 1].Count > (i * 2 + 1))
                        {
                            int aIdx = i * 2;
                            int bIdx = i * 2 + 1;
                            if (aIdx >= 0 && bIdx >= 0 && aIdx < localOffsets[c + 1].Count && bIdx < localOffsets[c + 1].Count)
                            {
                                float oa = localOffsets[c + 1][aIdx];
                                float ob = localOffsets[c + 1][bIdx];
                                localOffsets[c].Add((oa + ob) * 0.5f);
                            }
                            else
                            {
                                localOffsets[c].Add(0f);
                            }
                        }
                        else
                        {
                            localOffsets[c].Add(0f);
                        }
                    }
                }

                // The final sits at spread zero, midway between the two halves.
                if (leftColsCount >= 0 && leftColsCount < _columns && _slots[leftColsCount] != null && _slots[leftColsCount].Count > 0)
                {
                    // Final / conector central
                    localOffsets[leftColsCount].Add(0f);
                }
            }
            else
            {
                // Round 0:
                float firstRoundOffset = (first > 0 ? (first - 1) : 0) * pitchSlots * 0.5f;

                // With 8 entries the first column's offsets are 364, 260, ..., -364, centred on
                // zero. Each later slot sits at the mean of its two feeders, for example
                // (364+260)/2=312, so every slot stays centred on the pair that feeds it.
                for (int i = 0; i < first; i++)
                    localOffsets[0].Add(firstRoundOffset - (i * pitchSlots));

                // Columnas normales:
                for (int c = 1; c < _columns; c++)
                {
                    int cnt = _slots[c].Count;

                    for (int i = 0; i < cnt; i++)
                    {
                        // A slot without two feeder offsets gets offset zero.
                        if (i * 2 + 1 >= localOffsets[c - 1].Count)
                        {
                            // BYE
                            localOffsets[c].Add(0f);
                            continue;
                        }

                        float oa = localOffsets[c - 1][i * 2];
                        float ob = localOffsets[c - 1][i * 2 + 1];
                        localOffsets[c].Add((oa + ob) * 0.5f);
                    }
                }
            }

            // -------------------------------------------------
            // 3) Seed posiciones + BOUNDS REALES (slots)
            // -------------------------------------------------
            float minX = float.PositiveInfinity;
            float maxX = float.NegativeInfinity;
            float minY = float.PositiveInfinity;
            float maxY = float.NegativeInfinity;

            for (int c = 0; c < _columns; c++)
            {
                if (_slots[c] == null || _slots[c].Count == 0) continue;
                if (_slots[c][0] == null) continue;

                float forwardPos;
                if (info.isButterfly)
                {
                    int leftColsCount = (_columns - 1) / 2;
                    if (c == leftColsCount)
                    {
                        forwardPos = 0f;
                    }
                    else if (c < leftColsCount)
                    {
                        // Butterfly forward positions count outward from the centre column at 0.
                        // Left columns get positive multiples of the pitch, and right columns
                        // negative ones, along forwardDir.
                        forwardPos = (leftColsCount - c) * pitchColumns; // izquierda
                    }
                    else
                    {
                        forwardPos = -(c - leftColsCount) * pitchColumns; // derecha
                    }
                }
                else
                {
                    // In a plain bracket, column c sits c pitches along the forward direction: 0,
                    // 600, 1200, 1800 with the defaults.
                    forwardPos = c * pitchColumns;
                }

                Vector2 colCenter = forwardDir * forwardPos;

                var colRect = (_slots[c][0] != null) ? _slots[c][0].transform.parent as RectTransform : null;
                if (colRect != null)
                    colRect.anchoredPosition = colCenter;

                for (int i = 0; i < _slots[c].Count; i++)
                {
                    if (i >= localOffsets[c].Count) continue;

                    var slot = _slots[c][i];
                    if (slot == null) continue;

                    var srt = slot.GetComponent<RectTransform>();
                    if (srt == null) continue;

                    float spread = localOffsets[c][i];
                    Vector2 pos = spreadDir * spread;
                    // Slots are positioned relative to their column, while the bounds below use
                    // column position plus slot offset, both in content space.
                    srt.anchoredPosition = pos;

                    Vector2 finalPos = colCenter + pos;

                    float left = finalPos.x - (slotWidth * 0.5f);
                    float right = finalPos.x + (slotWidth * 0.5f);
                    float top = finalPos.y + (slotHeight * 0.5f);
                    float bottom = finalPos.y - (slotHeight * 0.5f);

                    minX = Mathf.Min(minX, left);
                    maxX = Mathf.Max(maxX, right);
                    minY = Mathf.Min(minY, bottom);
                    maxY = Mathf.Max(maxY, top);
                }
            }

            // No slot was positioned, so there are no bounds to work with.
            if (!float.IsFinite(minX) || !float.IsFinite(minY)) return;

            // -------------------------------------------------
            // 3.5) Expandir bounds con el área REAL del conector (para fit/centrado)
            // Esto evita que los últimos rounds se corten cuando crece el brazo.
            // -------------------------------------------------
            float connPad = 0f;
            if (drawConnectors)
            {
                // Padding covers the leg's start distance, half the line thickness and the
                // overlap, plus 2. The defaults give 8+0+7+2+2=19 on each side.
                float arm = Mathf.Max(0f, connectorGapFromSlot) + Mathf.Max(0f, connectorEdgeInset);
                float half = (Mathf.Max(1f, connectorThickness) * 0.5f);
                float overlap = Mathf.Max(0f, connectorJoinOverlap);

                // Un poco extra por seguridad (snap/diagonales/etc)
                connPad = arm + half + overlap + 2f;
            }

            minX -= connPad;
            maxX += connPad;
            minY -= connPad;
            maxY += connPad;

            float contentWidth = Mathf.Max(1f, maxX - minX);
            float contentHeight = Mathf.Max(1f, maxY - minY);

            // -------------------------------------------------
            // 4) Root size / Fit
            // -------------------------------------------------
            float scale = 1f;

            if (rootEqualsContent)
            {
                // The root grows or shrinks to the content plus padding on each side, but never
                // below minRootSize: 2000x900 content with padding 24 gives 2048x948.
                float rootW = Mathf.Max(minRootSize.x, contentWidth + (horizontalPadding * 2f));
                float rootH = Mathf.Max(minRootSize.y, contentHeight + (verticalPadding * 2f));
                root.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rootW);
                root.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rootH);
                scale = 1f;
            }
            else if (fitToRootWhenStretched)
            {
                float rootW = Mathf.Max(1f, root.rect.width);
                float rootH = Mathf.Max(1f, root.rect.height);

                // Some setups (Preview/EditMode/ScrollRect) can have temporary 0-size rects.
                if (rootW <= 1f) rootW = Mathf.Max(1f, root.sizeDelta.x);
                if (rootH <= 1f) rootH = Mathf.Max(1f, root.sizeDelta.y);

                float availW = Mathf.Max(1f, rootW - (horizontalPadding * 2f));
                float availH = Mathf.Max(1f, rootH - (verticalPadding * 2f));

                // Example: a 1000x600 root with padding 24 leaves 952x552. For 2000x900 content,
                // sx=0.476 and sy=0.613, so the scale is 0.476, which the upscale setting does not
                // affect because it is below 1.
                float sx = availW / contentWidth;
                float sy = availH / contentHeight;

                scale = Mathf.Min(sx, sy);
                if (!fitAllowUpscale) scale = Mathf.Min(scale, 1f);
                scale = Mathf.Clamp(scale, fitMinScale, 100f);
            }
            else
            {
                scale = 1f;
            }

            // IMPORTANTE: medimos el rect REAL después de SetSizeWithCurrentAnchors (si aplicó)
            float rootWidthFinal = Mathf.Max(1f, root.rect.width);
            float rootHeightFinal = Mathf.Max(1f, root.rect.height);

            // Some setups (Preview/EditMode/ScrollRect) can have temporary 0-size rects.
            if (rootWidthFinal <= 1f) rootWidthFinal = Mathf.Max(1f, root.sizeDelta.x);
            if (rootHeightFinal <= 1f) rootHeightFinal = Mathf.Max(1f, root.sizeDelta.y);

            // =========================================================
            // CONTENT SE CENTRA EN EL ROOT + ESCALA UNIFORME (FIT)
            // =========================================================

            // Content: centrado fijo
            content.anchorMin = new Vector2(0.5f, 0.5f);
            content.anchorMax = new Vector2(0.5f, 0.5f);
            content.pivot = new Vector2(0.5f, 0.5f);
            // The content root is re-centred on every pass. Only the columns move for alignment,
            // so the content root itself always stays at the root's centre.
            content.anchoredPosition = Vector2.zero;

            // Scale uniforme
            content.localScale = new Vector3(scale, scale, 1f);

            // Evitar crecimiento: en unidades del content, el área disponible es rootSize/scale
            content.sizeDelta = new Vector2(rootWidthFinal / scale, rootHeightFinal / scale);

            // Bounds (contando slots + connectors TAL CUAL se ven): the point of them matching the
            // alignment (the top-left corner for TopLeft) is the one placed on the target.
            string al = contentAlignment.ToString();
            // Picks the bounds point that matches the alignment by name: a Left suffix takes minX,
            // a Right suffix maxX, a Top prefix maxY, a Bottom prefix minY, and otherwise the
            // middle is used. TopLeft therefore uses (minX, maxY).
            Vector2 contentBoundsCenter = new Vector2(al.EndsWith("Left") ? minX : al.EndsWith("Right") ? maxX : (minX + maxX) * 0.5f,
                al.StartsWith("Top") ? maxY : al.StartsWith("Bottom") ? minY : (minY + maxY) * 0.5f);

            // Target en coordenadas del ROOT (esto es dinámico por pivot)
            Vector2 targetInRoot = GetTargetPointInRootLocal(root, contentAlignment, horizontalPadding, verticalPadding);

            // Center actual del root en coordenadas del root
            Vector2 rootCenterInRoot = RootLocalCenter(root);

            // Desplazamiento de columnas: comp = (target - rootCenter) / scale - boundsPoint, since the
            // columns move in the content's scaled units.
            Vector2 comp = (targetInRoot - rootCenterInRoot) / scale - contentBoundsCenter;

            // Corremos TODO el layout por comp
            for (int c = 0; c < _columns; c++)
            {
                if (_slots[c] == null || _slots[c].Count == 0) continue;
                if (_slots[c][0] == null) continue;

                var colRect = _slots[c][0].transform.parent as RectTransform;
                // Example: with target (24,-24), root centre (500,-300), scale 1 and bounds corner
                // (-400,250), comp is (-76,26). The corner moves to (-476,276) in content space,
                // which is (24,-24) in root space.
                if (colRect != null)
                    colRect.anchoredPosition = colRect.anchoredPosition + comp;
            }

            // -------------------------------------------------
            // Conectores
            // -------------------------------------------------
            if (drawConnectors)
            {
                EnsureConnectorsGraphic();

                if (_connectorsGraphic != null)
                {
                    var gRT = _connectorsGraphic.GetComponent<RectTransform>();
                    if (gRT != null)
                    {
                        // The connectors graphic is centred in the content root at scale 1, so its
                        // local space equals content space, where slot centres are computed. It is
                        // given the content root's size.
                        gRT.anchorMin = new Vector2(0.5f, 0.5f);
                        gRT.anchorMax = new Vector2(0.5f, 0.5f);
                        gRT.pivot = new Vector2(0.5f, 0.5f);
                        gRT.anchoredPosition = Vector2.zero;
                        gRT.localScale = Vector3.one;

                        gRT.sizeDelta = content.sizeDelta;
                    }
                }

                RebuildConnectorSegmentsAndApply();
            }
            else
            {
                if (_connectorsGraphic != null)
                    _connectorsGraphic.SetVerticesDirty();
            }
        }

        /// <summary>
        /// With equal anchors, sizeDelta becomes the actual size, which is why callers set
        /// sizeDelta right after this call. Scale is reset to 1 so that the size math holds, and
        /// position is not changed.
        /// </summary>
        private static void ForceNoStretchCentered(RectTransform rt)
        {
            if (rt == null) return;
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.localScale = Vector3.one;
        }

        // ----------------------------
        // Connectors (ImmediateMeshGraphic) - OPTIMIZED
        // ----------------------------

        private void EnsureConnectorsGraphic()
        {
            // Returns early when connectors are off, there is no root, or a graphic is already
            // cached. Otherwise it adopts a content child named _ConnectorsGraphic or creates one
            // with a CanvasRenderer.
            if (!drawConnectors) return;

            var root = GetRoot();
            if (root == null) return;

            var content = EnsureContentRoot();
            if (content == null) return;

            if (_connectorsGraphic != null) return;

            // En edit-mode / recompilaciones, el objeto puede existir pero la referencia en memoria se perdió.
            // Reutilizamos el existente para que el preview NO muestre duplicados.
            var existing = content.Find("_ConnectorsGraphic");
            if (existing != null)
            {
                // A child with that name but without the component is passed over, and a new
                // graphic object is created alongside it.
                _connectorsGraphic = existing.GetComponent<Mn_TournamentConnectorsGraphic>();
                if (_connectorsGraphic != null)
                {
                    var exRT = existing.GetComponent<RectTransform>();
                    if (exRT != null)
                    {
                        exRT.anchorMin = new Vector2(0.5f, 0.5f);
                        exRT.anchorMax = new Vector2(0.5f, 0.5f);
                        exRT.pivot = new Vector2(0.5f, 0.5f);
                        exRT.anchoredPosition = Vector2.zero;
                        exRT.localScale = Vector3.one;
                    }
                    return;
                }
            }

            var go = new GameObject("_ConnectorsGraphic",
                typeof(RectTransform),
                typeof(CanvasRenderer),
                typeof(Mn_TournamentConnectorsGraphic));

            go.layer = root.gameObject.layer;

            var rt = (RectTransform)go.transform;
            rt.SetParent(content, false);

            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = Vector2.zero;
            rt.localScale = Vector3.one;

            _connectorsGraphic = go.GetComponent<Mn_TournamentConnectorsGraphic>();
            // Not a raycast target, so clicks reach the slots.
            _connectorsGraphic.raycastTarget = false;

            // First sibling, so the columns created as later siblings render over the lines.
            rt.SetAsFirstSibling();

            if (ignoreParentLayoutGroups)
            {
                var le = go.GetComponent<LayoutElement>();
                if (le == null) le = go.AddComponent<LayoutElement>();
                le.ignoreLayout = true;
            }
        }

        /// <summary>
        /// Clears and refills the segment buffer from the current slot positions, then passes it to
        /// the graphic in a single call.
        /// </summary>
        private void RebuildConnectorSegmentsAndApply()
        {
            if (!HasBuiltUI) return;
            if (!drawConnectors) return;

            EnsureConnectorsGraphic();
            if (_connectorsGraphic == null) return;

            _segments.Clear();

            // connectorStyle existe pero aún no cambia el algoritmo base
            var _ = connectorStyle;

            // ✅ SOLO BRACKET (y Butterfly que ya incluye bracket + espejo)
            BuildSegments_BracketButterfly();

            _connectorsGraphic.SetSegments(_segments, true);
        }
        /// <summary>
        /// For each match, emits up to four segments: a leg from each entrant's outward edge to the
        /// join, a bar across the join, and a leg from the join's middle to the out slot's near
        /// edge. All points are in content space, and each segment takes its colour from a slot's
        /// state.
        /// </summary>
        private void BuildSegments_BracketButterfly()
        {
            var info = GetOrientationInfo();
            bool horizontal = info.IsHorizontal;

            float inset = Mathf.Max(0f, connectorEdgeInset);
            float gap = Mathf.Max(0f, connectorGapFromSlot);

            for (int c = 0; c < _columns; c++)
            {
                int matchCount = GetMatchCountForRound(c);
                if (matchCount <= 0) continue;

                for (int m = 0; m < matchCount; m++)
                {
                    var (slotA, slotB, outSlot) = GetMatchTriplet(c, m);
                    if (slotA == null || slotB == null || outSlot == null) continue;

                    Vector2 ca = GetSlotCenterInRootLocal(slotA);
                    Vector2 cb = GetSlotCenterInRootLocal(slotB);
                    Vector2 co = GetSlotCenterInRootLocal(outSlot);

                    Vector2 sa = GetSlotRealSize(slotA);
                    Vector2 sb = GetSlotRealSize(slotB);
                    Vector2 so = GetSlotRealSize(outSlot);

                    Vector2 u, v;

                    if (info.isButterfly)
                    {
                        // Butterfly: siempre izq->der (horizontal) o abajo->arriba (vertical)
                        Vector2 mid = (ca + cb) * 0.5f;

                        if (horizontal)
                        {
                            // u points from the entrants' midpoint toward the out slot, so the
                            // legs run inward on both halves; v follows the spread direction.
                            float sign = SignOr(co.x - mid.x, (mid.x < 0f ? +1f : -1f));
                            u = Vector2.right * sign;
                            v = Vector2.up * info.secondarySign;
                        }
                        else
                        {
                            float sign = SignOr(co.y - mid.y, (mid.y < 0f ? +1f : -1f));
                            u = Vector2.up * sign;
                            v = Vector2.right * info.secondarySign;
                        }
                    }
                    else
                    {
                        // Bracket normal: along the layout's axis, sentido por MATCH
                        Vector2 d = co - ca;
                        // u is the layout axis signed toward the out slot, and v is u turned 90
                        // degrees counterclockwise, (-u.y, u.x).
                        u = horizontal ? Vector2.right : Vector2.up;
                        float sAlong = horizontal ? Mathf.Sign(d.x) : Mathf.Sign(d.y);
                        if (Mathf.Abs(sAlong) < 0.001f) sAlong = 1f;
                        u *= sAlong;

                        v = new Vector2(-u.y, u.x);
                    }

                    float aHalf = (horizontal ? sa.x : sa.y) * 0.5f;
                    float bHalf = (horizontal ? sb.x : sb.y) * 0.5f;
                    float oHalf = (horizontal ? so.x : so.y) * 0.5f;

                    // Each entrant leg starts half the slot size plus gap and inset away from the
                    // centre, on the side facing the out slot, and the out leg ends the same
                    // distance before the out slot's centre. With 520-wide slots and gap 8 that
                    // distance is 268.
                    float offA = aHalf + gap + inset;
                    float offB = bHalf + gap + inset;
                    float offO = oHalf + gap + inset;

                    Vector2 dir = (u.sqrMagnitude > 0.0001f) ? u.normalized : (horizontal ? Vector2.right : Vector2.up);

                    Vector2 a0 = ca + dir * offA;
                    Vector2 b0 = cb + dir * offB;
                    Vector2 o0 = co - dir * offO;

                    // Joint (H)
                    float joinJog = Mathf.Max(6f, connectorThickness * 2f);

                    // Join robusto: nunca dejar el codo "más largo" que el join del que viene (out).
                    float outJog = Mathf.Max(6f, connectorThickness * 2f);

                    // joinJog and outJog are both max(6, 2*thickness), which is 28 at the default
                    // thickness of 14.
                    Vector2 joinStart;
                    Vector2 joinEnd;
                    Vector2 joinMid;
                    Vector2 outLegEnd;

                    if (info.isButterfly && !horizontal)
                    {
                        // --- BUTTERFLY VERTICAL ---
                        float joinY = (a0.y + o0.y) * 0.5f;

                        // The vertical butterfly join bar sits halfway between the entrant legs'
                        // start and the out slot's edge. If that leaves less than outJog to the
                        // out slot, the out leg is extended past the edge by the missing length.
                        joinStart = new Vector2(a0.x, joinY);
                        joinEnd = new Vector2(b0.x, joinY);
                        joinMid = new Vector2((a0.x + b0.x) * 0.5f, joinY);

                        // Garantiza espacio vertical entre joinY y o0.y
                        float outDist = Mathf.Abs(o0.y - joinY);
                        if (outDist < outJog)
                        {
                            float extra = outJog - outDist;
                            outLegEnd = new Vector2(joinMid.x, o0.y + (o0.y > joinY ? extra : -extra));
                        }
                        else
                        {
                            outLegEnd = new Vector2(joinMid.x, o0.y);
                        }
                    }
                    else if (info.isButterfly && horizontal)
                    {
                        // --- BUTTERFLY HORIZONTAL ---
                        float joinX = (a0.x + o0.x) * 0.5f;

                        // Horizontal butterfly: the same rule applied along x.
                        joinStart = new Vector2(joinX, a0.y);
                        joinEnd = new Vector2(joinX, b0.y);
                        joinMid = new Vector2(joinX, (a0.y + b0.y) * 0.5f);

                        float outDist = Mathf.Abs(o0.x - joinX);
                        if (outDist < outJog)
                        {
                            float extra = outJog - outDist;
                            outLegEnd = new Vector2(o0.x + (o0.x > joinX ? extra : -extra), joinMid.y);
                        }
                        else
                        {
                            outLegEnd = new Vector2(o0.x, joinMid.y);
                        }
                    }
                    else
                    {
                        // --- BRACKET NORMAL ---
                        // Ejes locales:
                        // u = eje de avance (ronda→ronda)
                        // v = eje cruzado (spread entre slots)
                        float uA = Vector2.Dot(a0, u);
                        float uB = Vector2.Dot(b0, u);
                        float uO = Vector2.Dot(o0, u);

                        // Plain bracket example with the defaults: a0 and b0 lie at u=268 and o0
                        // at 332. The gap of 64 exceeds 1.5*28, so uMid moves a third of the way
                        // toward the out slot: 0.67*268 + 0.33*332 = 289.12, which still leaves
                        // 42.88, at least 28, before the out slot.
                        float uMid = (uA + uB) * 0.5f;

                        // Si estás muy cerca del midpoint, separamos el join del OUT.
                        if (Mathf.Abs(uO - uMid) <= joinJog * 1.5f)
                        {
                            if (uO > uMid) uMid = uO - joinJog;
                            else uMid = uO + joinJog;
                        }
                        else
                        {
                            // Lo dejamos a mitad de camino, pero SIEMPRE con codo.
                            // Factor determina qué tanto se acerca al OUT.
                            const float towardOutFactor = 0.33f;

                            uMid = (uMid * (1f - towardOutFactor)) + (uO * towardOutFactor);
                        }

                        // Guard extra: si por redondeos quedó demasiado pegado, lo empujamos un jog
                        if (Mathf.Abs(uO - uMid) < joinJog)
                        {
                            if (uO > uMid) uMid = uO - joinJog;
                            else uMid = uO + joinJog;
                        }

                        float vA = Vector2.Dot(a0, v);
                        float vB = Vector2.Dot(b0, v);
                        float vMid = (vA + vB) * 0.5f;

                        joinStart = u * uMid + v * vA;
                        joinEnd = u * uMid + v * vB;
                        joinMid = u * uMid + v * vMid;

                        outLegEnd = u * uO + v * vMid;

                        if (Mathf.Abs(uO - uMid) < joinJog)
                        {
                            if (uO > uMid)
                            {
                                outLegEnd = (u * (uMid + joinJog)) + (v * vMid);
                            }
                            else
                            {
                                outLegEnd = (u * (uMid - joinJog)) + (v * vMid);
                            }
                        }
                    }

                    // -------- 1) PATAS SIEMPRE DEL MISMO COLOR QUE EL PARTICIPANTE --------
                    Color cA = GetBranchColor(slotA);
                    Color cB = GetBranchColor(slotB);
                    Color cJoin = GetJoinColor(slotA, slotB, c, m);

                    Color cOut = GetOutColor(outSlot);

                    // Eje para patas y salida (en butterfly depende del lado del centro)
                    Vector2 legAxis;
                    if (info.isButterfly && !horizontal)
                    {
                        int center = CenterCol;
                        int colA = GetSlotColumn(slotA);
                        int colB = GetSlotColumn(slotB);
                        int colO = GetSlotColumn(outSlot);
                        legAxis = ((colA > center && colB > center) || colO > center) ? Vector2.up : Vector2.down;
                    }
                    else if (info.isButterfly && horizontal)
                    {
                        int center = CenterCol;
                        int colA = GetSlotColumn(slotA);
                        int colB = GetSlotColumn(slotB);
                        int colO = GetSlotColumn(outSlot);
                        legAxis = ((colA > center && colB > center) || colO > center) ? Vector2.left : Vector2.right;
                    }
                    else
                    {
                        legAxis = u;
                    }

                    // -------- 2) asegurar que el codo sea "suficiente" (evita diagonales) --------
                    // Si por cualquier motivo quedó demasiado corto (por alturas / centros / snap),
                    // extendemos ESE mismo codo (join) hacia su dirección ya elegida.
                    float minLeg = Mathf.Max(8f, connectorThickness * 2.5f);

                    // minLeg is max(8, 2.5*thickness), which is 35 by default. In the running
                    // example the legs of 21.12 fall 13.88 short, so both join ends shift along u
                    // to 303.
                    Vector2 legA = joinStart - a0;
                    Vector2 legB = joinEnd - b0;

                    float lenA = Mathf.Abs(Vector2.Dot(legA, u));
                    float lenB = Mathf.Abs(Vector2.Dot(legB, u));

                    float legShortfall = 0f;
                    if (lenA < minLeg) legShortfall = Mathf.Max(legShortfall, minLeg - lenA);
                    if (lenB < minLeg) legShortfall = Mathf.Max(legShortfall, minLeg - lenB);

                    if (legShortfall > 0f)
                    {
                        Vector2 fix = u.normalized * legShortfall;

                        // Movemos AMBOS puntos del join en la misma dirección,
                        // así el codo se alarga pero no se deforma.
                        joinStart = joinStart + fix;
                        joinEnd = joinEnd + fix;
                    }

                    // Recalcular joinMid si cambiamos joinStart/joinEnd
                    if (info.isButterfly && !horizontal)
                    {
                        joinMid = new Vector2((joinStart.x + joinEnd.x) * 0.5f, joinStart.y);
                    }
                    else if (info.isButterfly && horizontal)
                    {
                        joinMid = new Vector2(joinStart.x, (joinStart.y + joinEnd.y) * 0.5f);
                    }
                    else
                    {
                        float jMid = (Vector2.Dot(joinStart, v) + Vector2.Dot(joinEnd, v)) * 0.5f;
                        float jU = Vector2.Dot(joinStart, u);
                        joinMid = (u * jU) + (v * jMid);

                        // Recalcular outLegEnd si el join se movió
                        float uO = Vector2.Dot(o0, u);
                        // After the shift, jU=303 and uO=332 differ by 29, which is not below 28,
                        // so outLegEnd keeps ending at the out slot edge.
                        if (Mathf.Abs(uO - jU) < joinJog)
                        {
                            if (uO > jU)
                                outLegEnd = (u * jU) + (v * jMid) + u * joinJog;
                            else
                                outLegEnd = (u * jU) + (v * jMid) - u * joinJog;
                        }
                    }

                    legA = joinStart - a0;
                    legB = joinEnd - b0;
                    lenA = Mathf.Abs(Vector2.Dot(legA, u));
                    lenB = Mathf.Abs(Vector2.Dot(legB, u));

                    // Both entrant legs are always emitted; only the bar below is conditional.
                    AddSegmentWithOverlap(a0, joinStart, legAxis, cA);
                    AddSegmentWithOverlap(b0, joinEnd, legAxis, cB);

                    // Join: solo si es suficientemente largo y las patas tienen longitud real
                    float joinLen = (joinEnd - joinStart).magnitude;
                    float joinCross = Mathf.Abs(Vector2.Dot(joinEnd - joinStart, v));
                    float spreadAbs = Mathf.Abs(Vector2.Dot(cb - ca, v));

                    // The bar is skipped when it would be shorter than outJog, cross less than
                    // three quarters of outJog, hang from a leg shorter than minLeg, or join
                    // entrants less than half an outJog apart. The out leg is still drawn from
                    // joinMid.
                    bool shouldDrawJoin =
                        joinLen >= outJog &&
                        joinCross >= outJog * 0.75f &&
                        lenA >= minLeg &&
                        lenB >= minLeg &&
                        spreadAbs >= outJog * 0.5f;

                    if (shouldDrawJoin)
                        AddSegmentWithOverlap(joinStart, joinEnd, v, cJoin);

                    AddSegmentWithOverlap(joinMid, outLegEnd, legAxis, cOut);
                }
            }
        }
        /// <summary>
        /// Adds the column's and the slot's anchoredPosition, which gives the slot centre in
        /// content space because columns and slots are centred and columns have zero size. A slot
        /// without a parent RectTransform returns its own anchoredPosition, and a null slot returns
        /// zero.
        /// </summary>
        private Vector2 GetSlotCenterInRootLocal(Mn_TournamentParticipantSlot s)
        {
            var rt = (s != null) ? s.GetComponent<RectTransform>() : null;
            if (rt == null) return Vector2.zero;

            var parent = rt.parent as RectTransform;
            if (parent == null) return rt.anchoredPosition;

            return parent.anchoredPosition + rt.anchoredPosition;
        }

        /// <summary>
        /// Real slot size. Fixes cases where sizeDelta can be 0 (very early frames) and
        /// the connector stops attaching exactly to the slot edge.
        /// </summary>
        private Vector2 GetSlotRealSize(Mn_TournamentParticipantSlot s)
        {
            var rt = (s != null) ? s.GetComponent<RectTransform>() : null;
            if (rt == null) return new Vector2(slotWidth, slotHeight);

            // sizeDelta equals the real size only because slot anchors are equal. The rect is the
            // first fallback, and the configured size is the second.
            var sd = rt.sizeDelta;
            if (sd.x <= 0.001f || sd.y <= 0.001f)
            {
                var r = rt.rect;
                if (r.width > 0.001f && r.height > 0.001f)
                    return new Vector2(r.width, r.height);

                return new Vector2(slotWidth, slotHeight);
            }

            return sd;
        }

        /// <summary>
        /// Returns Mathf.Sign(v); the fallback is used only when that result's magnitude is below
        /// 0.001.
        /// </summary>
        private static float SignOr(float v, float fallback)
        {
            float s = Mathf.Sign(v);
            if (Mathf.Abs(s) < 0.001f) return fallback;
            return s;
        }

        // ----------------------------
        // Root / Params
        // ----------------------------

        private RectTransform GetRoot()
        {
            // Unlike the setup checks, this does not store the fallback in roundsRoot.
            if (roundsRoot != null) return roundsRoot;
            return GetComponent<RectTransform>();
        }

        /// <summary>
        /// Throws InvalidOperationException for a missing prefab or one without a RectTransform, or
        /// when neither roundsRoot nor this object has a RectTransform. Fills roundsRoot from this
        /// object when it is empty.
        /// </summary>
        private void EnsureValidSetup()
        {
            if (participantSlotPrefab == null)
                throw new InvalidOperationException("Mn_TournamentManager: participantSlotPrefab is NULL.");

            if (participantSlotPrefab.GetComponent<RectTransform>() == null)
                throw new InvalidOperationException("Mn_TournamentManager: participantSlotPrefab must be a UI prefab with RectTransform.");
            if (roundsRoot == null)
                roundsRoot = GetComponent<RectTransform>();
            if (roundsRoot == null)
                throw new InvalidOperationException("Mn_TournamentManager: roundsRoot (or this object) must have a RectTransform under a Canvas.");
        }

        /// <summary>
        /// Applies lower bounds only: slots at least 10 units, spacing and connector distances
        /// non-negative, thickness at least 1, and minRootSize at least 1 per axis.
        /// </summary>
        private void ClampParams()
        {
            slotWidth = Mathf.Max(10f, slotWidth);
            slotHeight = Mathf.Max(10f, slotHeight);

            horizontalPadding = Mathf.Max(0f, horizontalPadding);
            verticalPadding = Mathf.Max(0f, verticalPadding);

            roundGap = Mathf.Max(0f, roundGap);
            matchGap = Mathf.Max(0f, matchGap);

            connectorThickness = Mathf.Max(1f, connectorThickness);

            connectorGapFromSlot = Mathf.Max(0f, connectorGapFromSlot);
            connectorJoinOverlap = Mathf.Max(0f, connectorJoinOverlap);
            connectorEdgeInset = Mathf.Max(0f, connectorEdgeInset);

            minRootSize.x = Mathf.Max(1f, minRootSize.x);
            minRootSize.y = Mathf.Max(1f, minRootSize.y);
        }

        // ----------------------------
        // Helpers (lists / padding)
        // ----------------------------

        private static List<string> CleanPlayerList(List<string> list)
        {
            // Returns a new list of trimmed names, dropping nulls and whitespace-only entries. The
            // input list is not modified.
            var result = new List<string>();
            if (list == null) return result;

            for (int i = 0; i < list.Count; i++)
            {
                string n = list[i]?.Trim();
                if (!string.IsNullOrWhiteSpace(n))
                    result.Add(n);
            }

            return result;
        }

        /// <summary>
        /// Keeps the first occurrence of each name, compared case-insensitively, and reports every
        /// later occurrence in removed: Ana, ana, Bo gives Ana, Bo, with ana removed.
        /// </summary>
        private static List<string> DeduplicatePlayers(List<string> list, out List<string> removed)
        {
            removed = new List<string>();
            if (list == null) return new List<string>();

            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var result = new List<string>(list.Count);

            for (int i = 0; i < list.Count; i++)
            {
                var n = list[i];
                if (string.IsNullOrWhiteSpace(n)) continue;

                if (seen.Add(n))
                    result.Add(n);
                else
                    removed.Add(n);
            }

            return result;
        }

        /// <summary>
        /// Copies the highest set bit of n-1 into every lower bit, then adds 1. So 5 becomes 4
        /// (100), then 7 (111), then 8, while 8 becomes 7 and returns to 8. Values of 1 or less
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
        /// A Fisher–Yates shuffle driven by a System.Random seeded with seed, so the same seed and
        /// input order give the same result.
        /// </summary>
        private static void Shuffle(List<string> list, int seed)
        {
            if (list == null || list.Count <= 1) return;

            var rng = new System.Random(seed);
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = rng.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        /// <summary>
        /// Each null goes into any of Count+1 gaps, including both ends, and the list grows as
        /// nulls are added, so later nulls can land next to earlier ones in the same pair. A null
        /// rng gets an unseeded generator.
        /// </summary>
        private static void InsertNullsRandomly(List<string> players, int nullCount, System.Random rng)
        {
            if (players == null) return;
            if (rng == null) rng = new System.Random();

            nullCount = Mathf.Max(0, nullCount);

            for (int n = 0; n < nullCount; n++)
            {
                int idx = rng.Next(0, players.Count + 1); // inserta en cualquier hueco (incluye inicio y final)
                players.Insert(idx, null);
            }
        }
        // ----------------------------
        // Required methods / helpers
        // ----------------------------

        private bool IsRoundPlayable(int roundIndex)
        {
            // A column is playable when it has at least one match. In a butterfly the semifinal
            // columns beside the centre are not, since their results go through the centre match.
            if (!HasBuiltUI) return false;
            return GetMatchCountForRound(roundIndex) > 0;
        }

        /// <summary>
        /// Returns entrant A, entrant B and the out slot of a match. Plain: slots 2m and 2m+1 of
        /// the column and slot m of the next column, with no bounds checks, so callers must
        /// validate indices first. Butterfly: the centre match takes the semifinal slots beside it
        /// and the final; other matches take 2m and 2m+1 and slot m one column nearer the centre,
        /// returning nulls for anything out of range.
        /// </summary>
        private (Mn_TournamentParticipantSlot aCurrent, Mn_TournamentParticipantSlot bCurrent, Mn_TournamentParticipantSlot outNext) GetMatchTriplet(int roundIndex, int matchIndex)
        {
            var info = GetOrientationInfo();

            if (!info.isButterfly)
            {
                // Normal
                int aIdx = matchIndex * 2;
                int bIdx = matchIndex * 2 + 1;
                return (_slots[roundIndex][aIdx], _slots[roundIndex][bIdx], _slots[roundIndex + 1][matchIndex]);
            }

            int center = CenterCol;

            // --------------------------
            // EN EL CENTRO: la final se deriva de la PENÚLTIMA (SF) del centro
            // --------------------------
            if (roundIndex == center)
            {
                var a = _slots[center - 1][0]; // penúltima izq (SF)
                var b = _slots[center + 1][0]; // penúltima der (SF)
                var o = _slots[center][0];     // final
                return (a, b, o);
            }

            // --------------------------
            // RESTO: consume matchIndex/2
            // --------------------------
            int aI = matchIndex * 2;
            int bI = matchIndex * 2 + 1;

            // Guard columnas/slots
            if (roundIndex < 0 || roundIndex >= _columns) return (null, null, null);
            if (_slots[roundIndex] == null) return (null, null, null);
            if (aI < 0 || bI < 0 || bI >= _slots[roundIndex].Count) return (null, null, null);

            var aCurrent = _slots[roundIndex][aI];
            var bCurrent = _slots[roundIndex][bI];

            int nextCol;
            if (roundIndex < center)
            {
                nextCol = roundIndex + 1;

                if (nextCol < 0 || nextCol >= _columns || _slots[nextCol] == null)
                    return (aCurrent, bCurrent, null);

                if (matchIndex < 0 || matchIndex >= _slots[nextCol].Count)
                    return (aCurrent, bCurrent, null);

                return (aCurrent, bCurrent, _slots[nextCol][matchIndex]);
            }
            else // roundIndex > center
            {
                nextCol = roundIndex - 1;

                if (nextCol < 0 || nextCol >= _columns || _slots[nextCol] == null)
                    return (aCurrent, bCurrent, null);

                if (matchIndex < 0 || matchIndex >= _slots[nextCol].Count)
                    return (aCurrent, bCurrent, null);

                return (aCurrent, bCurrent, _slots[nextCol][matchIndex]);
            }
        }

        private static long MakeMatchKey(int roundIndex, int matchIndex)
        {
            // Puts the column in the high 32 bits and the match index, as unsigned, in the low 32:
            // (2,3) gives 2*2^32+3 = 8589934595. Keys are distinct for all non-negative pairs.
            return ((long)roundIndex << 32) ^ ((uint)matchIndex);
        }

        /// <summary>
        /// A HashSet add, so marking the same match twice has no further effect.
        /// </summary>
        private void MarkResolved(int roundIndex, int matchIndex)
        {
            _resolvedMatches.Add(MakeMatchKey(roundIndex, matchIndex));
        }

        private void UnmarkResolved(int roundIndex, int matchIndex)
        {
            _resolvedMatches.Remove(MakeMatchKey(roundIndex, matchIndex));
        }
    }
}
