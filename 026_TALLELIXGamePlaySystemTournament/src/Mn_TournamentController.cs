/*
 * Keeps a tournament's roster of player names, one pooled on-screen row per name, and the settings
 * passed to Mn_TournamentManager when a bracket is built. Changes to the roster or to maxPlayers
 * end in SyncAfterMaxPlayersChange, which trims the list to the limit, updates numberOfPlayers and
 * then reshapes the rows in verticalAutoResize to match the list by index. Generate validates,
 * syncs, and pushes orientation, seeding and a layout chosen by a players key to the manager. It
 * then fills in names and builds. Several pooler, layout and manager methods are reached by
 * reflection, and failures there fall back to simpler steps or to the failure event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using TALLELIX.UtilitySystems.PoolingSystem;
using TALLELIX.UIModule.LayoutAutoResize;

namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    /// <summary>
    /// Controller to manage tournament generation with UI layout configuration.
    /// Handles tournament settings, player configuration, and layout application.
    /// </summary>
    public class Mn_TournamentController : MonoBehaviour
    {
        /// <summary>
        /// Single-space name passed to Init on every row in ClearPlayersListAndUI_ClearAll before
        /// the rows are detached and deactivated.
        /// </summary>
        private const string EMPTY_PLAYER_NAME = " ";

        /// <summary>
        /// Pool that supplies Mn_TournamentPlayer rows; AddPlayer and SyncUIToPlayersList take rows
        /// from it, and TryDeactivateElement hands them back through reflection when it can.
        /// </summary>
        [SerializeField] private Mn_Pooler pooler;
        /// <summary>
        /// verticalAutoResize holds the row GameObjects in list order, and row i is kept labelled
        /// with players[i]. currentNewNickname is the pending name text set by ChangeNewNickname
        /// and read by AddPlayer; a successful add does not clear it.
        /// </summary>
        [SerializeField] private Mn_VerticalAutoResize verticalAutoResize;        string currentNewNickname= "";
        public E_TournamentLayoutOrientation Orientation => orientation;
        /// <summary>
        /// Returns the layout's current rows through the same reflection path the sync code uses;
        /// with no layout assigned the result is an empty list.
        /// </summary>
        public List<GameObject> GetElements()
        {
            return GetAutoResizeElementsSafe();
        }
        


        /// <summary>
        /// Next power of two at or above the resolved player count, e.g. 5 players give 8 and 8
        /// give 8; 0 when no count resolves. It ignores useMaxAsBracketSize, so it can differ from
        /// the key GetPlayersKey builds from maxPlayers.
        /// </summary>
        public int BracketSize
        {
            get
            {
                int final = GetFinalPlayerCount();
                if (final <= 0) return 0;
                return NextPowerOfTwo(final);
            }
        }

        [Header("References")]
        [Tooltip("Reference to the tournament manager that will generate the tournament.")]
        [SerializeField] private Mn_TournamentManager tournamentManager;

        [Tooltip("Reference to the UI Layout Database for automatic layout configuration.")]
        [SerializeField] private SO_TournamentUILayoutDatabase layoutDatabase;

        /// <summary>
        /// 0 means no limit. A positive value caps the players list, whose surplus entries are
        /// dropped from the end during sync, and SetNumberOfPlayers and SetMaxPlayers also clamp
        /// numberOfPlayers to it.
        /// </summary>
        [Tooltip("Maximum number of players allowed. If 0, no limit.")]
        [SerializeField, Min(0)] private int maxPlayers = 0;

        /// <summary>
        /// Set false only by SetMaxPlayersFromString on unparsable text; while false, AddPlayer and
        /// AddAutoNumberedPlayer return early. SetMaxPlayers, a parsable string and OnValidate set
        /// it back to true.
        /// </summary>
        [Tooltip("Runtime guard: if false, MaxPlayers input is invalid and add operations are blocked.")]
        [SerializeField] private bool maxPlayersInputValid = true;

        /// <summary>
        /// With a positive maxPlayers, the layout key is built from maxPlayers rather than the real
        /// count, and an empty list caps numberOfPlayers at maxPlayers during sync.
        /// </summary>
        [Tooltip("If true, use maxPlayers as the bracket size and allow fewer players. If false, use exact numberOfPlayers.")]
        [SerializeField] private bool useMaxAsBracketSize = false;

        [Header("Tournament Configuration")]
        [Tooltip("Orientation of the tournament bracket.")]
        [SerializeField] private E_TournamentLayoutOrientation orientation = E_TournamentLayoutOrientation.VerticalUp;

        [Header("Player Configuration")]
        [Tooltip("Number of players for the tournament. If 0, will use maxPlayers or current player list.")]
        [SerializeField, Min(0)] private int numberOfPlayers = 8;

        /// <summary>
        /// Queries and new names are trimmed and matched case-insensitively against the stored
        /// entries as they are, by the add, remove and lookup methods.
        /// </summary>
        [Tooltip("List of player names. If not empty, this list will be used when generating the tournament.")]
        [SerializeField] private List<string> players = new List<string>();

        /// <summary>
        /// seedingMode is never reassigned in this class, and shuffleSeed is only clamped to
        /// non-negative in OnValidate; ApplySettings passes both to the manager on each call.
        /// </summary>
        private E_TournamentSeedingMode seedingMode = E_TournamentSeedingMode.Random;
        private int shuffleSeed = 12345;

        [Header("Layout Database Settings")]
        [Tooltip("If true, automatically apply layout settings from the database.")]
        [SerializeField] private bool useLayoutDatabase = true;
        [Tooltip("If true, fallback to closest match if exact layout not found.")]
        [SerializeField] private bool databaseFallbackClosestPlayers = true;
        [Tooltip("Key type to use when looking up layouts in database.")]
        [SerializeField] private E_TournamentUILayoutPlayersKey uiLayoutPlayersKey = E_TournamentUILayoutPlayersKey.BracketSize;

        [Header("Saved State")]
        [Tooltip("Last used orientation (saved automatically).")]
        [SerializeField] private E_TournamentLayoutOrientation savedOrientation;

        [Header("Events")]
        [Tooltip("Called when tournament is successfully generated.")]
        public UnityEvent onTournamentGenerated;

        [Tooltip("Called when tournament generation fails.")]
        public UnityEvent<string> onTournamentGenerationFailed;

        void Awake()
        {
            LoadSavedState();
            // Runs the sync with row spawning allowed, so names serialized in the players list get
            // their rows at startup and the list is trimmed to maxPlayers.
            SyncAfterMaxPlayersChange(true, editorSafeTrimOnly: false);
        }

        void OnValidate()
        {
            // Inspector edits always give an integer, so the text-input guard is cleared here.
            maxPlayersInputValid = true;

            numberOfPlayers = Mathf.Max(0, numberOfPlayers);
            maxPlayers = Mathf.Max(0, maxPlayers);
            shuffleSeed = Mathf.Max(0, shuffleSeed);

            if (players == null) players = new List<string>();

            // A non-empty list wins over the typed count; e.g. 3 names with numberOfPlayers 8
            // gives 3.
            if (players.Count > 0)
            {
                numberOfPlayers = players.Count;
            }

            if (maxPlayers > 0 && useMaxAsBracketSize)
            {
                if (numberOfPlayers > maxPlayers) numberOfPlayers = maxPlayers;
            }

            // Surplus names are cut from the end, e.g. maxPlayers 4 with 6 names keeps the first
            // 4.
            if (maxPlayers > 0 && players.Count > maxPlayers)
            {
                players.RemoveRange(maxPlayers, players.Count - maxPlayers);
                numberOfPlayers = players.Count;
            }

            // Outside play mode only surplus rows are removed and the rest relabelled; no rows are
            // taken from the pool while editing.
            SyncAfterMaxPlayersChange(true, editorSafeTrimOnly: !Application.isPlaying);
        }

        /// <summary>
        /// Changes to the next orientation in the sequence.
        /// </summary>
        public void NextOrientation()
        {
            // Steps through the enum by integer value and wraps the last value back to 0; the cast
            // relies on the enum's values being 0 to Length-1 without gaps. Only the local field
            // changes, and the manager receives it on the next ApplySettings.
            orientation = (E_TournamentLayoutOrientation)(((int)orientation + 1) % Enum.GetValues(typeof(E_TournamentLayoutOrientation)).Length);

        }

        /// <summary>
        /// Changes to the previous orientation in the sequence.
        /// </summary>
        public void PreviousOrientation()
        {
            int length = Enum.GetValues(typeof(E_TournamentLayoutOrientation)).Length;
            // Adding length before the modulo keeps the result non-negative, since C# % keeps the
            // sign of the dividend: from value 0 it gives length-1 instead of -1.
            orientation = (E_TournamentLayoutOrientation)(((int)orientation - 1 + length) % length);
        }

        /// <summary>
        /// Sets the new nickname to be saved
        /// </summary>
        public void ChangeNewNickname(string newNickname)
        {
            // The text is neither trimmed nor checked here; AddPlayer does both when it reads it.
            currentNewNickname = newNickname;
        }

        /// <summary>
        /// Sets the number of players.
        /// </summary>
        public void SetNumberOfPlayers(int count)
        {
            // Negative counts become 0. The clamp to maxPlayers applies whether or not
            // useMaxAsBracketSize is set, and no sync runs, so the value only matters while the
            // players list is empty.
            numberOfPlayers = Mathf.Max(0, count);

            if (maxPlayers > 0 && numberOfPlayers > maxPlayers)
            {
                numberOfPlayers = maxPlayers;
            }
        }

        /// <summary>
        /// Sets the number of players from a string, clamping valid values and defaulting invalid inputs to 0.
        /// </summary>
        public void SetNumberOfPlayersFromString(string countString)
        {
            // Blank text sets 0, which lets GetFinalPlayerCount fall through to maxPlayers or the
            // manager's names.
            if (string.IsNullOrWhiteSpace(countString))
            {
                numberOfPlayers = 0;
                return;
            }

            if (int.TryParse(countString, out int count))
            {
                SetNumberOfPlayers(count);
                return;
            }

            // Unparsable text leaves numberOfPlayers unchanged and, unlike the maxPlayers input,
            // blocks nothing.
            Debug.LogWarning($"[Mn_TournamentController] Invalid number format: '{countString}'. Expected integer.");
        }

        /// <summary>
        /// Sets the maximum allowed players.
        /// </summary>
        public void SetMaxPlayers(int max)
        {
            // Any numeric call clears the invalid-text flag; negative values become 0, meaning no
            // limit.
            maxPlayersInputValid = true;
            maxPlayers = Mathf.Max(0, max);

            if (maxPlayers > 0 && numberOfPlayers > maxPlayers)
            {
                numberOfPlayers = maxPlayers;
            }

            // Lowering the limit below the list size drops names from the end and removes their
            // rows, e.g. 6 names with max 4 leaves the first 4.
            SyncAfterMaxPlayersChange(true, editorSafeTrimOnly: false);
        }

        /// <summary>
        /// Parses text from an input field: blank text sets the limit to 0, an integer goes through
        /// SetMaxPlayers, and anything else marks the input invalid.
        /// </summary>
        public void SetMaxPlayersFromString(string maxString)
        {
            if (string.IsNullOrWhiteSpace(maxString))
            {
                maxPlayersInputValid = true;
                SetMaxPlayers(0);
                return;
            }
            if (int.TryParse(maxString, out int max))
            {
                maxPlayersInputValid = true;
                SetMaxPlayers(max);
                return;
            }

            // maxPlayers keeps its previous value; only adds are blocked until parsable text
            // arrives.
            maxPlayersInputValid = false;
            Debug.LogWarning($"[Mn_TournamentController] Invalid maxPlayers format: '{maxString}'. Add operations are blocked until you input a valid number.");
        }

        /// <summary>
        /// Validates current configuration.
        /// </summary>
        public string ValidateConfiguration()
        {
            // Returns an empty string on success, otherwise the message of the first failing check
            // in the order below.
            if (tournamentManager == null)
            {
                return "TournamentManager is not assigned!";
            }

            int final = GetFinalPlayerCount();
            if (final <= 0)
            {
                return "Number of players must be greater than 0!";
            }

            // Can trigger when the count comes from numberOfPlayers set in the inspector without
            // useMaxAsBracketSize, or from the manager's PlayerNames, neither of which is clamped
            // on those paths.
            if (maxPlayers > 0 && final > maxPlayers)
            {
                return $"Number of players ({final}) exceeds maximum ({maxPlayers})!";
            }

            // Skipped when the database is off or unassigned; the message reports BracketSize,
            // which can differ from the key actually looked up when useMaxAsBracketSize is set.
            if (useLayoutDatabase && layoutDatabase != null)
            {
                if (!HasLayoutInDatabase())
                {
                    return $"No layout found in database for orientation={orientation}, players={final} (bracket size={BracketSize})!";
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Cleaning current Players List .
        /// </summary>
        public void CleanCurrentPlayersList()
        {
            if (players == null) players = new List<string>();

            // Builds a new list; the first spelling of a name is kept and later case-insensitive
            // duplicates are dropped, e.g. ["Ann", " ann ", "", "Bob "] becomes ["Ann", "Bob"].
            var cleaned = new List<string>(players.Count);
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < players.Count; i++)
            {
                string p = players[i];
                if (string.IsNullOrWhiteSpace(p)) continue;

                p = p.Trim();
                if (p.Length == 0) continue;
                if (!seen.Add(p)) continue;

                cleaned.Add(p);
            }

            players = cleaned;
            numberOfPlayers = players.Count;
            // The sync removes rows beyond the shorter list and relabels the rest by index, so
            // rows follow the cleaned order.
            SyncAfterMaxPlayersChange(true, editorSafeTrimOnly: false);
            Debug.Log($"[Mn_TournamentController] CleanCurrentPlayersList done. Total players: {players.Count}");

        }
        /// <summary>
        /// Adds a player to the tournament player list.
        /// </summary>
        public void AddPlayer()
        {
            // Every check runs before anything is spawned, so a rejected name leaves both the list
            // and the rows untouched.
            if (!IsMaxPlayersInputUsable()) return;
            if (string.IsNullOrWhiteSpace(currentNewNickname))
            {
                Debug.LogWarning("[Mn_TournamentController] Cannot add player with empty or null name.");
                return;
            }

            string newPlayerName = currentNewNickname.Trim();

            // The players list must be non-null here, which the sync in Awake ensures.
            for (int i = 0; i < players.Count; i++)
            {
                if (string.Equals(players[i], newPlayerName, StringComparison.OrdinalIgnoreCase))
                {
                    Debug.LogWarning($"[Mn_TournamentController] Player '{newPlayerName}' already exists in the list.");
                    return;
                }
            }

            if (maxPlayers > 0 && players.Count >= maxPlayers)
            {
                Debug.Log($"[Mn_TournamentController] Cannot add player: maximum players limit ({maxPlayers}) reached.");
                return;
            }

            if (pooler == null)
            {
                Debug.LogError("[Mn_TournamentController] Pooler is null! Cannot spawn Mn_TournamentPlayer UI row.");
                return;
            }

            if (verticalAutoResize == null)
            {
                Debug.LogError("[Mn_TournamentController] VerticalAutoResize is null! Cannot add UI row.");
                return;
            }

            // The row is spawned, initialised and added to the layout before the name joins the
            // list; the sync afterwards then finds matching counts and only relabels rows by
            // index.
            Mn_TournamentPlayer player = pooler.GetFirstAvailableComponent<Mn_TournamentPlayer>();
            if (player == null)
            {
                Debug.LogError("[Mn_TournamentController] Pooler returned null Mn_TournamentPlayer.");
                return;
            }

            pooler.ActivateComponent(player, true);
            player.Init(newPlayerName, this);

            verticalAutoResize.AddItem(player.gameObject, -1);

            players.Add(newPlayerName);
            numberOfPlayers = players.Count;

            SyncAfterMaxPlayersChange(true, editorSafeTrimOnly: false);
            Debug.Log($"[Mn_TournamentController] Player '{newPlayerName}' added. Total players: {players.Count}");
        }

        /// <summary>
        /// Adds the next free "Player N" name through AddPlayer, so it passes the same checks and
        /// gets a row the same way.
        /// </summary>
        public void AddAutoNumberedPlayer()
        {
            if (!IsMaxPlayersInputUsable()) return;

            // Checked here as well so no name is generated when the roster is already full.
            if (maxPlayers > 0 && players != null && players.Count >= maxPlayers)
            {
                Debug.Log($"[Mn_TournamentController] Cannot add auto-numbered player: maximum players limit ({maxPlayers}) reached.");
                return;
            }

            // The typed nickname is swapped for the generated one and restored in finally, so text
            // the user was entering survives even if AddPlayer throws.
            string prev = currentNewNickname;

            try
            {
                string nextName = GenerateNextAutoPlayerName("Player");
                currentNewNickname = nextName;
                AddPlayer();
            }
            finally
            {
                currentNewNickname = prev;
            }
        }

        /// <summary>
        /// Removes a player from the tournament player list by name and refresh UI.
        /// </summary>
        public bool RemovePlayer(GameObject element, string playerName)
        {
            // Only the first case-insensitive match is removed. Returns false for a blank name or
            // no match, leaving the list and rows as they were.
            if (string.IsNullOrWhiteSpace(playerName))
            {
                Debug.LogWarning("[Mn_TournamentController] Cannot remove player with empty or null name.");
                return false;
            }

            string target = playerName.Trim();

            for (int i = 0; i < players.Count; i++)
            {
                if (string.Equals(players[i], target, StringComparison.OrdinalIgnoreCase))
                {
                    players.RemoveAt(i);
                    numberOfPlayers = players.Count;

                    // The given row is detached from the layout; the sync then trims any surplus
                    // row from the end and relabels the rest by index. If element is null, that
                    // trim takes off the last row instead and the names shift up one row.
                    if (verticalAutoResize != null && element != null)
                    {
                        verticalAutoResize.RemoveItem(element);
                    }
                    SyncAfterMaxPlayersChange(true, editorSafeTrimOnly: false);
                    Debug.Log($"[Mn_TournamentController] Player '{target}' removed. Total players: {players.Count}");
                    return true;
                }
            }

            Debug.LogWarning($"[Mn_TournamentController] Player '{target}' not found in the list.");
            return false;
        }

        /// <summary>
        /// Clears all players from the list and refresh UI.
        /// </summary>
        public void ClearPlayers()
        {
            players.Clear();
            numberOfPlayers = 0;

            // No sync runs here; rows are detached and returned to the pool directly.
            if (verticalAutoResize != null)
            {
                var elements = GetAutoResizeElementsSafe();
                if (elements != null)
                {
                    // Walks backwards because the list can be the one GetElements returned as is,
                    // and removing from the end keeps unvisited indices in place.
                    for (int i = elements.Count - 1; i >= 0; i--)
                    {
                        if (elements[i] == null) continue;
                        verticalAutoResize.RemoveItem(elements[i]);
                        TryDeactivateElement(elements[i]);
                    }
                }
            }

            Debug.Log("[Mn_TournamentController] All players cleared.");
        }

        /// <summary>
        /// Clears in order: blank each row's name, empty the list, detach rows from the layout,
        /// deactivate the rows fetched at the start, then sync.
        /// </summary>
        public void ClearPlayersListAndUI_ClearAll()
        {
            if (players == null) players = new List<string>();

            var elements = GetAutoResizeElementsSafe();
            if (elements != null)
            {
                for (int i = 0; i < elements.Count; i++)
                {
                    GameObject go = elements[i];
                    if (go == null) continue;

                    var player = go.GetComponent<Mn_TournamentPlayer>();
                    if (player == null) continue;

                    // Any exception from Init is swallowed so one failing row does not stop the
                    // clear.
                    try
                    {
                        player.Init(EMPTY_PLAYER_NAME, this);
                    }
                    catch
                    {
                    }
                }
            }

            players.Clear();
            numberOfPlayers = 0;

            if (verticalAutoResize != null)
            {
                // A parameterless bulk-clear method is preferred; if none is found or it throws,
                // rows are removed one by one from the end.
                bool usedClearAll = TryInvokeVerticalAutoResizeClearAll(verticalAutoResize);
                if (!usedClearAll)
                {
                    if (elements != null)
                    {
                        for (int i = elements.Count - 1; i >= 0; i--)
                        {
                            if (elements[i] == null) continue;
                            verticalAutoResize.RemoveItem(elements[i]);
                        }
                    }
                }
            }

            // Rows are deactivated only after they have been detached from the layout, using the
            // list fetched at the start.
            if (elements != null)
            {
                for (int i = 0; i < elements.Count; i++)
                {
                    if (elements[i] == null) continue;
                    TryDeactivateElement(elements[i]);
                }
            }

            // With an empty list the sync only trims leftover rows; in edit mode it also passes
            // the trim-only flag.
            SyncAfterMaxPlayersChange(true, editorSafeTrimOnly: !Application.isPlaying);
            Debug.Log("[Mn_TournamentController] ClearPlayersListAndUI_ClearAll done.");
        }

        /// <summary>
        /// Checks if a player exists in the current list.
        /// </summary>
        public bool HasPlayer(string playerName)
        {
            // Trims the query and matches case-insensitively, the same rule AddPlayer uses to
            // reject duplicates.
            if (string.IsNullOrWhiteSpace(playerName)) return false;

            string target = playerName.Trim();
            for (int i = 0; i < players.Count; i++)
            {
                if (string.Equals(players[i], target, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if a layout exists in the database for current configuration.
        /// </summary>
        public bool HasLayoutInDatabase()
        {
            if (layoutDatabase == null) return false;

            // Queries with the same key ApplyLayoutFromDatabase passes to the manager; the key is
            // 0 when no count resolves.
            int exactKey = GetPlayersKey();
            return layoutDatabase.TryGetBestMatch(orientation, exactKey, out _);
        }

        /// <summary>
        /// Applies settings to tournament manager.
        /// </summary>
        public void ApplySettings()
        {
            // Orientation and seeding are pushed on each call, the database layout only when
            // enabled and assigned; exceptions from the reflective layout call reach the caller,
            // which Generate catches.
            if (tournamentManager == null)
            {
                Debug.LogError("[Mn_TournamentController] TournamentManager is null!");
                return;
            }

            SetTournamentManagerOrientation(orientation);
            SetTournamentManagerSeeding(seedingMode, shuffleSeed);

            if (useLayoutDatabase && layoutDatabase != null)
            {
                ApplyLayoutFromDatabase();
            }
        }

        /// <summary>
        /// Generates the tournament with current configuration.
        /// </summary>
        public void Generate()
        {
            // ValidateConfiguration already checks the manager, so a missing manager is reported
            // first with its message.
            string validationError = ValidateConfiguration();
            if (!string.IsNullOrEmpty(validationError))
            {
                Debug.LogError($"[Mn_TournamentController] {validationError}");
                onTournamentGenerationFailed?.Invoke(validationError);
                return;
            }

            if (tournamentManager == null)
            {
                string error = "TournamentManager is null!";
                Debug.LogError($"[Mn_TournamentController] {error}");
                onTournamentGenerationFailed?.Invoke(error);
                return;
            }

            try
            {
                // Syncing before reading the count trims the list to maxPlayers, so the count and
                // names used below respect the limit.
                SyncAfterMaxPlayersChange(true, editorSafeTrimOnly: false);

                ApplySettings();
                // Recomputed after the sync rather than reused from validation.
                int final = GetFinalPlayerCount();
                if (final <= 0)
                {
                    string error = "Number of players must be greater than 0!";
                    Debug.LogWarning($"[Mn_TournamentController] {error}");
                    onTournamentGenerationFailed?.Invoke(error);
                    return;
                }

                // Yields exactly final names, padded from the manager's names and then numbered
                // placeholders.
                List<string> playerNames = PreparePlayers(final);

                tournamentManager.SetPlayers(playerNames, regenerate: false);
                tournamentManager.BuildTournament();

                onTournamentGenerated?.Invoke();
                Debug.Log($"[Mn_TournamentController] Tournament generated successfully with {final} players, orientation: {orientation}, bracket size: {BracketSize}");
            }
            catch (Exception ex)
            {
                // Failures from syncing, applying settings or building land here; exceptions from
                // reflective calls arrive wrapped, so ex.Message can be the wrapper's generic
                // text.
                string error = "Failed to generate tournament: " + ex.Message;
                Debug.LogError($"[Mn_TournamentController] {error}\n{ex}");
                onTournamentGenerationFailed?.Invoke(error);
            }
        }

        /// <summary>
        /// Generates tournament with custom player list.
        /// </summary>
        public void GenerateWithPlayers(List<string> playerNames)
        {
            // Skips ValidateConfiguration, so beyond the sync's trimming no maxPlayers or layout
            // check runs.
            if (tournamentManager == null)
            {
                string error = "TournamentManager is null!";
                Debug.LogError($"[Mn_TournamentController] {error}");
                onTournamentGenerationFailed?.Invoke(error);
                return;
            }

            if (playerNames == null || playerNames.Count == 0)
            {
                string error = "Player list is null or empty!";
                Debug.LogWarning($"[Mn_TournamentController] {error}");
                onTournamentGenerationFailed?.Invoke(error);
                return;
            }

            try
            {
                // The caller's list object becomes the controller's list, so the sync's trimming
                // and later add or remove calls change the caller's list too.
                this.players = playerNames;
                this.numberOfPlayers = playerNames.Count;

                SyncAfterMaxPlayersChange(true, editorSafeTrimOnly: false);
                ApplySettings();

                // Unlike Generate, names go to the manager without padding.
                tournamentManager.SetPlayers(players, regenerate: false);
                tournamentManager.BuildTournament();

                onTournamentGenerated?.Invoke();
                Debug.Log($"[Mn_TournamentController] Tournament generated successfully with {players.Count} players, orientation: {orientation}");
            }
            catch (Exception ex)
            {
                string error = "Failed to generate tournament: " + ex.Message;
                Debug.LogError($"[Mn_TournamentController] {error}\n{ex}");
                onTournamentGenerationFailed?.Invoke(error);
            }
        }

        private void SyncAfterMaxPlayersChange(bool syncUI, bool editorSafeTrimOnly = false)
        {
            // Restores the list rules after any change: non-null, no longer than a positive
            // maxPlayers, and numberOfPlayers equal to its count when it has entries.
            if (players == null) players = new List<string>();

            if (maxPlayers > 0 && players.Count > maxPlayers)
            {
                players.RemoveRange(maxPlayers, players.Count - maxPlayers);
            }

            if (players.Count > 0)
            {
                numberOfPlayers = players.Count;
            }
            else if (maxPlayers > 0 && useMaxAsBracketSize)
            {
                // With an empty list, numberOfPlayers is capped only when useMaxAsBracketSize is
                // set; otherwise it stays as it was.
                numberOfPlayers = Mathf.Min(numberOfPlayers, maxPlayers);
            }

            if (syncUI)
            {
                // editorSafeTrimOnly only affects this UI step, where it stops rows from being
                // spawned.
                SyncUIToPlayersList(editorSafeTrimOnly);
            }
        }

        private void SyncUIToPlayersList(bool editorSafeTrimOnly)
        {
            // Matches rows to names by position: remove surplus rows from the end, spawn missing
            // rows in play mode, then relabel each row. E.g. 3 names and 5 rows: rows 4 and 3 are
            // detached and deactivated, and rows 0 to 2 are relabelled.
            if (verticalAutoResize == null) return;

            List<GameObject> elements = GetAutoResizeElementsSafe();
            if (elements == null) return;

            int wanted = players != null ? players.Count : 0;
            int current = elements.Count;

            if (current > wanted)
            {
                // Runs from the end so the kept lower indices are not shifted while the list is
                // walked.
                for (int i = current - 1; i >= wanted; i--)
                {
                    GameObject go = elements[i];
                    if (go == null) continue;

                    verticalAutoResize.RemoveItem(go);
                    TryDeactivateElement(go);
                }
            }

            // Skipped in edit mode and with the trim-only flag, leaving fewer rows than names.
            if (!editorSafeTrimOnly && Application.isPlaying && wanted > current)
            {
                if (pooler == null)
                {
                    Debug.LogWarning("[Mn_TournamentController] Pooler is null, cannot spawn missing UI elements for players list.");
                    return;
                }

                for (int i = current; i < wanted; i++)
                {
                    var player = pooler.GetFirstAvailableComponent<Mn_TournamentPlayer>();
                    if (player == null)
                    {
                        Debug.LogWarning("[Mn_TournamentController] Pooler returned null Mn_TournamentPlayer while syncing UI.");
                        // Stops at the first null from the pool; rows already spawned stay, and
                        // the relabel pass copes with the shorter row list.
                        break;
                    }

                    pooler.ActivateComponent(player, true);

                    string name = players[i];
                    // Blank names show as "Player n" counted from 1, without changing the stored
                    // entry.
                    if (string.IsNullOrWhiteSpace(name)) name = $"Player {i + 1}";

                    player.Init(name, this);
                    verticalAutoResize.AddItem(player.gameObject, -1);
                }
            }

            // Fetched again because rows were added or removed above.
            elements = GetAutoResizeElementsSafe();
            if (elements == null) return;

            // The minimum covers fewer rows than names, e.g. when the pool ran out or spawning was
            // skipped.
            int finalCount = Mathf.Min(wanted, elements.Count);
            for (int i = 0; i < finalCount; i++)
            {
                GameObject go = elements[i];
                if (go == null) continue;

                var player = go.GetComponent<Mn_TournamentPlayer>();
                if (player == null) continue;

                string name = players[i];
                if (string.IsNullOrWhiteSpace(name)) name = $"Player {i + 1}";

                player.Init(name, this);
            }
        }

        private void TryDeactivateElement(GameObject go)
        {
            // Tries pooler methods in order: generic DeactivateComponent for rows with
            // Mn_TournamentPlayer, then DeactivateObject taking the GameObject. If neither is
            // found or reflection throws, including an ambiguous overload or a non-generic
            // DeactivateComponent, the object is just set inactive.
            if (go == null) return;

            if (pooler != null)
            {
                try
                {
                    var pooled = go.GetComponent<Mn_TournamentPlayer>();
                    if (pooled != null)
                    {
                        var mi = pooler.GetType().GetMethod("DeactivateComponent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                        if (mi != null)
                        {
                            mi.MakeGenericMethod(typeof(Mn_TournamentPlayer)).Invoke(pooler, new object[] { pooled });
                            return;
                        }
                    }

                    var miGo = pooler.GetType().GetMethod("DeactivateObject", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                    if (miGo != null)
                    {
                        miGo.Invoke(pooler, new object[] { go });
                        return;
                    }
                }
                catch
                {
                }
            }

            if (go.activeSelf)
            {
                go.SetActive(false);
            }
        }


        private List<GameObject> GetAutoResizeElementsSafe()
        {
            // Calls a GetElements method found by reflection: a List<GameObject> result is
            // returned as is, not copied here, and any other enumerable is copied keeping only
            // GameObjects. If GetElements is missing, returns null or another type, or throws,
            // GetAllItems is used, and an empty list if that throws.
            if (verticalAutoResize == null) return new List<GameObject>(0);

            try
            {
                var mi = verticalAutoResize.GetType().GetMethod("GetElements", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (mi != null)
                {
                    object res = mi.Invoke(verticalAutoResize, null);

                    if (res is List<GameObject> casted) return casted;

                    if (res is System.Collections.IEnumerable en)
                    {
                        var list = new List<GameObject>();
                        foreach (var o in en)
                        {
                            if (o is GameObject g) list.Add(g);
                        }
                        return list;
                    }
                }
            }
            catch
            {

            }

            try
            {
                return verticalAutoResize.GetAllItems();
            }
            catch
            {
                return new List<GameObject>(0);
            }
        }

        private string GenerateNextAutoPlayerName(string baseName)
        {
            if (string.IsNullOrWhiteSpace(baseName)) baseName = "Player";
            baseName = baseName.Trim();

            if (players == null) players = new List<string>();

            // Collects trimmed names in a case-insensitive set, starts at count+1 and counts up
            // until no spelling is taken. E.g. ["Player 3", "Bob"] starts at 3, finds "Player 3"
            // taken and returns "Player 4".
            var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < players.Count; i++)
            {
                string p = players[i];
                if (string.IsNullOrWhiteSpace(p)) continue;
                existing.Add(p.Trim());
            }

            int idx = Mathf.Max(1, players.Count + 1);

            while (IsAutoNameTaken(existing, baseName, idx))
            {
                idx++;
            }

            return $"{baseName} {idx}";
        }

        private static bool IsAutoNameTaken(HashSet<string> existing, string baseName, int idx)
        {
            // A number counts as taken if any of four spellings exists, so "player_2" also blocks
            // "Player 2".
            if (existing == null) return false;

            string a = $"{baseName} {idx}";
            string b = $"{baseName}{idx}";
            string c = $"{baseName}_{idx}";
            string d = $"{baseName}-{idx}";

            return existing.Contains(a) || existing.Contains(b) || existing.Contains(c) || existing.Contains(d);
        }

        /// <summary>
        /// Gate used only by the two add methods; it logs why an add was refused.
        /// </summary>
        private bool IsMaxPlayersInputUsable()
        {
            if (maxPlayersInputValid) return true;

            Debug.LogWarning("[Mn_TournamentController] Cannot add players: MaxPlayers input is not a valid number. Fix MaxPlayers input first.");
            return false;
        }

        private static bool TryInvokeVerticalAutoResizeClearAll(object verticalAutoResizeObj)
        {
            // Tries ClearAll, Clear and ClearItems in that order, only in parameterless form, and
            // invokes the first found. Returns false when none exists or the call throws, telling
            // the caller to remove rows one by one.
            if (verticalAutoResizeObj == null) return false;

            try
            {
                var t = verticalAutoResizeObj.GetType();

                var mi = t.GetMethod("ClearAll", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (mi != null)
                {
                    mi.Invoke(verticalAutoResizeObj, null);
                    return true;
                }

                mi = t.GetMethod("Clear", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (mi != null)
                {
                    mi.Invoke(verticalAutoResizeObj, null);
                    return true;
                }

                mi = t.GetMethod("ClearItems", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (mi != null)
                {
                    mi.Invoke(verticalAutoResizeObj, null);
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        private int GetPlayersKey()
        {
            // Picks the number the layout database is searched with. With useMaxAsBracketSize and
            // a positive maxPlayers the real count is ignored: max 6 with 3 names gives 8 under
            // BracketSize, otherwise 6. Without it, 5 names give 8 or 5. The result is 0 when no
            // count resolves.
            int final = GetFinalPlayerCount();
            if (final <= 0) return 0;

            if (useMaxAsBracketSize && maxPlayers > 0)
            {
                int cappedBracket = NextPowerOfTwo(maxPlayers);
                return uiLayoutPlayersKey == E_TournamentUILayoutPlayersKey.BracketSize ? cappedBracket : maxPlayers;
            }

            int bracket = NextPowerOfTwo(final);

            if (uiLayoutPlayersKey == E_TournamentUILayoutPlayersKey.BracketSize)
            {
                return bracket;
            }

            return final;
        }

        private int GetFinalPlayerCount()
        {
            // Resolves the count by priority: list entries, then numberOfPlayers, then maxPlayers,
            // then the manager's existing names, else 0. E.g. an empty list with numberOfPlayers 0
            // and maxPlayers 16 gives 16.
            if (players != null && players.Count > 0)
            {
                return players.Count;
            }

            if (numberOfPlayers > 0)
            {
                return numberOfPlayers;
            }

            if (maxPlayers > 0)
            {
                return maxPlayers;
            }

            if (tournamentManager != null && tournamentManager.PlayerNames != null && tournamentManager.PlayerNames.Count > 0)
            {
                return tournamentManager.PlayerNames.Count;
            }

            return 0;
        }

        private List<string> PreparePlayers(int count)
        {
            // Fills exactly count names in layers: the roster's first entries, then the manager's
            // names from index 0, then placeholders numbered by slot. E.g. count 6 with two roster
            // names and three manager names gives those five plus "Player 6".
            var result = new List<string>(count);

            if (players != null && players.Count > 0)
            {
                int take = Mathf.Min(count, players.Count);
                for (int i = 0; i < take; i++)
                {
                    result.Add(players[i]);
                }
            }

            if (result.Count < count && tournamentManager != null && tournamentManager.PlayerNames != null && tournamentManager.PlayerNames.Count > 0)
            {
                int pool = tournamentManager.PlayerNames.Count;
                int remaining = count - result.Count;
                for (int i = 0; i < Mathf.Min(remaining, pool); i++)
                {
                    result.Add(tournamentManager.PlayerNames[i]);
                }
            }

            for (int i = result.Count; i < count; i++)
            {
                result.Add($"Player {i + 1}");
            }

            return result;
        }

        private void SetTournamentManagerOrientation(E_TournamentLayoutOrientation ori)
        {
            if (tournamentManager == null) return;
            tournamentManager.SetOrientation(ori);
        }

        private void SetTournamentManagerSeeding(E_TournamentSeedingMode mode, int seed)
        {
            if (tournamentManager == null) return;
            tournamentManager.SetSeeding(mode, seed);
        }

        private void ApplyLayoutFromDatabase()
        {
            // Hands the database settings to the manager, then calls its non-public
            // TryApplyLayoutFromDatabase by reflection with the key computed here. The (bool) cast
            // expects that method to return bool, and an exception inside it reaches the caller
            // wrapped by reflection.
            if (layoutDatabase == null || tournamentManager == null) return;

            int key = GetPlayersKey();
            // A key of 0 means no count resolved, so nothing is sent to the manager.
            if (key <= 0) return;

            tournamentManager.SetUILayoutDatabase(
                useLayoutDatabase,
                layoutDatabase,
                databaseFallbackClosestPlayers,
                uiLayoutPlayersKey
            );

            var mi = typeof(Mn_TournamentManager).GetMethod(
                "TryApplyLayoutFromDatabase",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic
            );

            if (mi != null)
            {
                bool applied = (bool)mi.Invoke(tournamentManager, new object[] { key });
                if (!applied)
                {
                    Debug.LogWarning($"[Mn_TournamentController] Could not apply layout from database for key={key}, orientation={orientation}");
                }
            }
            else
            {
                Debug.LogWarning("[Mn_TournamentController] Could not find TryApplyLayoutFromDatabase method. Layout may not be applied automatically.");
            }
        }

        private void LoadSavedState()
        {
        }

        private static int NextPowerOfTwo(int n)
        {
            // Spreads the highest set bit of n-1 into every lower bit, then adds 1. E.g. 5: 4 is
            // 100, the shifts give 111 (7), so the result is 8; for 8, 7 is already 111 and 8 is
            // returned. Results fit in int for n up to 2^30; n of 1 or less gives 1.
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

        private static bool IsPowerOfTwo(int n)
        {
            if (n <= 0) return false;
            return (n & (n - 1)) == 0;
        }
    }
}
