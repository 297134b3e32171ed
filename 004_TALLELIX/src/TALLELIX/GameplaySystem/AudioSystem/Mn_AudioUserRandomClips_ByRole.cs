/*
 * Plays a random named clip through the Mn_AudioManager singleton. The clip list is chosen by a
 * role that comes from which one of three linked GameObjects is active in the hierarchy. The role
 * is recomputed on enable and on Inspector validation. It is also recomputed in Update when the
 * pattern of active objects changes, and again right before each Play picks a clip. Play keeps
 * only non-blank names, avoids repeating the role's previous clip when another one exists, and
 * records the pick both per role and globally. Stop, OnPause and OnResume act on the global last
 * clip, whatever the current role is.
 */
using System.Collections.Generic;
using TALLELIX.DesignPattern.Singleton;
using UnityEngine;

namespace TALLELIX.GameplaySystem.AudioSystem
{
    public class Mn_AudioUserRandomClips_ByRole : Mn_AudioUserRandomClips
    {
        public enum E_AudioRole
        {
            Wolf = 0,
            Sheep = 1,
            Hunter = 2
        }

        [Header("Auto Role Settings")]
        [SerializeField] private bool autoRoleFromLinkedObjects = true;
        /// <summary>
        /// Used only when zero or two or more linked objects are active: true leaves role as it
        /// was, false resets it to Wolf.
        /// </summary>
        [SerializeField] private bool keepLastRoleOnInvalidState = true;
        [SerializeField] private bool logWarningsOnInvalidState = true;

        [Header("Auto Role Sources (link these)")]
        [SerializeField] private GameObject wolfGO;
        [SerializeField] private GameObject sheepGO;
        [SerializeField] private GameObject hunterGO;

        [Header("Current Role (read-only)")]
        [SerializeField] private E_AudioRole role = E_AudioRole.Wolf;

        [Header("Clips (Wolf)")]
        [SerializeField] private List<string> wolfClips = new List<string>();

        [Header("Clips (Sheep)")]
        [SerializeField] private List<string> sheepClips = new List<string>();

        [Header("Clips (Hunter)")]
        [SerializeField] private List<string> hunterClips = new List<string>();

        [Header("Safety")]
        [Tooltip("If true, invalid/empty lists won't throw, Play() will just do nothing safely.")]
        [SerializeField] private bool safeIfEmpty = true;

        // Last clips played, globally and per role
        private string _lastClipGlobal = "";
        /// <summary>
        /// Per-role memory used to avoid an immediate repeat within that role. An empty value
        /// excludes nothing, so the first Play for a role can pick any valid clip.
        /// </summary>
        private string _lastWolf = "";
        private string _lastSheep = "";
        private string _lastHunter = "";

        // Cache of last observed states (to avoid spamming)
        private bool _lastWolfActive;
        /// <summary>
        /// These start false. OnEnable forces a full recheck that overwrites them before Update
        /// starts comparing against them.
        /// </summary>
        private bool _lastSheepActive;
        private bool _lastHunterActive;

        public E_AudioRole GetRole() => role;

        // ---------------------------------------------------------------------
        // AUTO ROLE LOGIC
        // ---------------------------------------------------------------------

        private void OnEnable()
        {
            // Validate at startup
            RefreshRoleFromLinkedObjects(forceLog: false, forceRecheckEvenIfSame: true);
        }

        private void OnValidate()
        {
            // Re-evaluates role when you toggle checkboxes in the Inspector
            RefreshRoleFromLinkedObjects(forceLog: false, forceRecheckEvenIfSame: true);
        }

        private void Update()
        {
            if (!autoRoleFromLinkedObjects)
                return;

            // Passing false lets the refresh return early when the three flags match the last
            // observation, so an invalid state is warned about once per change instead of every
            // frame.
            RefreshRoleFromLinkedObjects(forceLog: false, forceRecheckEvenIfSame: false);
        }

        private void RefreshRoleFromLinkedObjects(bool forceLog, bool forceRecheckEvenIfSame)
        {
            if (!autoRoleFromLinkedObjects)
                return;

            bool wolfActive = wolfGO != null && wolfGO.activeInHierarchy;
            bool sheepActive = sheepGO != null && sheepGO.activeInHierarchy;
            bool hunterActive = hunterGO != null && hunterGO.activeInHierarchy;

            // The early exit is skipped when forced, which is how OnEnable, OnValidate and Play
            // re-evaluate even an unchanged state.
            if (!forceRecheckEvenIfSame && wolfActive == _lastWolfActive && sheepActive == _lastSheepActive && hunterActive == _lastHunterActive)
                return;

            // The cache is updated before the validity check, so an invalid combination is also
            // remembered and is not reported again until a flag changes.
            _lastWolfActive = wolfActive;
            _lastSheepActive = sheepActive;
            _lastHunterActive = hunterActive;

            // Example: wolf and sheep active, hunter inactive gives 1 + 1 + 0 = 2, which falls
            // through to the invalid-state handling below.
            int activeCount = (wolfActive ? 1 : 0) + (sheepActive ? 1 : 0) + (hunterActive ? 1 : 0);

            if (activeCount == 1)
            {
                if (wolfActive) role = E_AudioRole.Wolf;
                else if (sheepActive) role = E_AudioRole.Sheep;
                else role = E_AudioRole.Hunter;
                return;
            }

            // Invalid states: 0 or 2+
            if (logWarningsOnInvalidState || forceLog)
            {
                Debug.LogWarning(
                    $"[{nameof(Mn_AudioUserRandomClips_ByRole)}] Invalid active state. " +
                    $"wolfActive={wolfActive}, sheepActive={sheepActive}, hunterActive={hunterActive}. " +
                    $"ActiveCount={activeCount}. " +
                    (keepLastRoleOnInvalidState ? "Keeping last role." : "Forcing fallback role Wolf."),
                    this
                );
            }

            // With keepLastRoleOnInvalidState on, role is left untouched here, so Play keeps using
            // the previous role's list.
            if (!keepLastRoleOnInvalidState)
                role = E_AudioRole.Wolf;
        }

        // ---------------------------------------------------------------------
        // API (Role-based Play/Stop/Pause/Resume)
        // ---------------------------------------------------------------------

        public override void Play()
        {
            // An inactive or disabled component does nothing, and neither the role refresh nor the
            // last-clip bookkeeping runs.
            if (!isActiveAndEnabled) return;

            // Make sure role is up-to-date RIGHT BEFORE we choose the clip
            RefreshRoleFromLinkedObjects(forceLog: false, forceRecheckEvenIfSame: true);

            // This check comes before any clip is picked, so a missing manager leaves the
            // last-clip fields unchanged.
            if (Mn_AudioManager.Instance == null)
            {
                Debug.LogError($"[{nameof(Mn_AudioUserRandomClips_ByRole)}] Mn_AudioManager.Instance is null.", this);
                return;
            }

            List<string> activeList = GetActiveList();
            if (!HasAnyValidClip(activeList))
            {
                // With safeIfEmpty on, which is the default, an empty, null or all-blank list
                // returns silently. The warning is logged only when it is off.
                if (!safeIfEmpty)
                    Debug.LogWarning($"[{nameof(Mn_AudioUserRandomClips_ByRole)}] Active list is null/empty/invalid. role={role}", this);
                return;
            }

            string lastForRole = GetLastForRole(role);
            // Only the current role's last clip is excluded, so switching roles can never block a
            // clip that another role played just before.
            string picked = PickRandomClipNoImmediateRepeat(activeList, lastForRole);

            if (string.IsNullOrWhiteSpace(picked))
            {
                if (!safeIfEmpty)
                    Debug.LogWarning($"[{nameof(Mn_AudioUserRandomClips_ByRole)}] Chosen clip is empty. role={role}", this);
                return;
            }

            // Recorded before OnPlay is called, so Stop, OnPause and OnResume target this clip
            // from now on.
            SetLastForRole(role, picked);
            _lastClipGlobal = picked;

            Mn_AudioManager.Instance.OnPlay(picked);
        }

        public override void Stop()
        {
            if (!isActiveAndEnabled) return;
            // Nothing has been played yet, so there is no clip name to stop.
            if (string.IsNullOrEmpty(_lastClipGlobal)) return;
            if (Mn_AudioManager.Instance == null) return;

            Mn_AudioManager.Instance.OnStop(_lastClipGlobal);
        }

        public override void OnPause()
        {
            if (!isActiveAndEnabled) return;
            if (string.IsNullOrEmpty(_lastClipGlobal)) return;
            if (Mn_AudioManager.Instance == null) return;

            Mn_AudioManager.Instance.OnPause(_lastClipGlobal);
        }

        public override void OnResume()
        {
            if (!isActiveAndEnabled) return;
            if (string.IsNullOrEmpty(_lastClipGlobal)) return;
            if (Mn_AudioManager.Instance == null) return;

            Mn_AudioManager.Instance.OnResume(_lastClipGlobal);
        }

        // ---------------------------------------------------------------------
        // HELPERS
        // ---------------------------------------------------------------------

        private List<string> GetActiveList()
        {
            switch (role)
            {
                case E_AudioRole.Wolf: return wolfClips;
                case E_AudioRole.Sheep: return sheepClips;
                case E_AudioRole.Hunter: return hunterClips;
                // Only reachable with an out-of-range enum value, which falls back to Wolf like
                // the other two helpers.
                default: return wolfClips;
            }
        }

        private string GetLastForRole(E_AudioRole r)
        {
            switch (r)
            {
                case E_AudioRole.Wolf: return _lastWolf;
                case E_AudioRole.Sheep: return _lastSheep;
                case E_AudioRole.Hunter: return _lastHunter;
                default: return _lastWolf;
            }
        }

        private void SetLastForRole(E_AudioRole r, string value)
        {
            switch (r)
            {
                case E_AudioRole.Wolf: _lastWolf = value; break;
                case E_AudioRole.Sheep: _lastSheep = value; break;
                case E_AudioRole.Hunter: _lastHunter = value; break;
                default: _lastWolf = value; break;
            }
        }

        private static bool HasAnyValidClip(List<string> list)
        {
            if (list == null || list.Count == 0) return false;

            for (int i = 0; i < list.Count; i++)
                if (!string.IsNullOrWhiteSpace(list[i])) return true;

            return false;
        }

        /// <summary>
        /// Example: list ["a", " ", "b"] with excluded "a" gives valid indices [0, 2] and
        /// candidates [2], so "b" is returned.
        /// </summary>
        private static string PickRandomClipNoImmediateRepeat(List<string> list, string excluded)
        {
            if (list == null || list.Count == 0) return string.Empty;

            var valid = new List<int>(list.Count);
            for (int i = 0; i < list.Count; i++)
                if (!string.IsNullOrWhiteSpace(list[i])) valid.Add(i);

            if (valid.Count == 0) return string.Empty;
            // A single valid entry is returned even if it equals excluded, so a one-clip list
            // repeats every time.
            if (valid.Count == 1) return list[valid[0]];

            var candidates = new List<int>(valid.Count);
            for (int i = 0; i < valid.Count; i++)
            {
                int idx = valid[i];
                string clip = list[idx];

                if (!string.IsNullOrEmpty(excluded) && clip == excluded)
                    continue;

                candidates.Add(idx);
            }

            // If every valid entry equals excluded, for example ["a", "a"] with "a", candidates is
            // empty and the pick falls back to all valid entries.
            var pool = candidates.Count > 0 ? candidates : valid;
            // The integer overload of Random.Range excludes its maximum, so the index always lands
            // inside pool.
            int randomPick = pool[Random.Range(0, pool.Count)];
            return list[randomPick];
        }
    }
}
