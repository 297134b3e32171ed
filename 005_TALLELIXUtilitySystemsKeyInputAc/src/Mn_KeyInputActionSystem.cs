/*
 * Turns keyboard keys and Input Manager axes into UnityEvent calls each frame, with firing on
 * press, release, range entry, range exit and timed repeat. Update runs up to four independent
 * passes in a fixed order: the legacy key map, the legacy release map, the extended key list and
 * the axis range list. The legacy passes keep per-KeyCode state in dictionaries. The extended
 * passes keep per-entry state in arrays indexed like their lists. RebuildRuntimeState runs from
 * OnEnable and OnValidate and resizes and zeroes all of this state, so every entry starts as not
 * held, not in range and not armed.
 */
using System;
using System.Collections.Generic;
using TALLELIX.Data.DictionarySystem;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.UtilitySystems.KeyInputActionSystem
{
    /// <summary>
    /// Sistema di key input actions con supporto ESTESO:
    ///
    /// 1) Legacy: keyInputActions (KeyCode ↔ UnityEvent) dal DictionarySystem
    ///    - repeat "di default" per ogni tasto presente in keyInputActions
    ///    - opzionalmente supporta anche UnityEvent di release ("keyInputReleaseActions")
    ///
    /// 2) Estesa: giocattoli serializzati per configurazioni avanzate:
    ///    - KeyRepeatActions: pressed + rilascio + repeat con delay iniziale e interval
    ///    - AxisRangeRepeatActions: es. Joystick Vertical in range [0.8..1.0] -> repeat
    ///      (utile per "range dei tasti" UI: 0.8-1, 0.7-0.8, 0.6-0.7, ecc.)
    ///
    /// Note importanti:
    /// - Al focus-in non si attiva nessun input repeat: si “ri-arma” lo stato e si aspetta un nuovo input.
    /// - Il repeat avviene solo mentre l'input resta nel range/tenuto.
    /// </summary>
    public class Mn_KeyInputActionSystem : MonoBehaviour
    {
        #region LEGACY

        /// <summary>
        /// Entries are read through the map's list of key/value pairs, and entries with
        /// KeyCode.None or a null event are skipped. Each remaining key fires on press and also
        /// repeats while held.
        /// </summary>
        [Header("Legacy (KeyCode -> UnityEvent)")]
        [Tooltip("Compatibilità con il vecchio sistema. Se enabled, usa questa mappa anche come repeating.")]
        [SerializeField] public S_Dictionary<KeyCode, UnityEvent> keyInputActions;

        /// <summary>
        /// When false, Update skips the legacy press/repeat pass entirely, and its dictionaries
        /// keep whatever state they last had.
        /// </summary>
        [SerializeField] private bool enableLegacyKeyInputActions = true;

        /// <summary>
        /// Release events fire only on the held to not-held edge. That edge is tracked apart from
        /// the press map, so a key can appear in both maps and each pass still sees it.
        /// </summary>
        [Header("Legacy (KeyCode -> UnityEvent) - Released")]
        [Tooltip("Eventi invocati quando il tasto viene RILASCIATO (KeyUp).")]
        [SerializeField] public S_Dictionary<KeyCode, UnityEvent> keyInputReleaseActions;

        [Tooltip("Se true, abilita la mappa legacy per il rilascio tasti.")]
        [SerializeField] private bool enableLegacyKeyReleaseActions = true;

        /// <summary>
        /// These settings apply to every legacy key alike; no key has its own override.
        /// </summary>
        [Header("Legacy Repeat Settings")]
        [Tooltip("Ogni quanto (in secondi) ripetere l'evento mentre il tasto è tenuto premuto.")]
        [SerializeField, Min(0.01f)] private float legacyRepeatInterval = 0.2f;

        /// <summary>
        /// When false, a fresh press does not fire at once. The held branch arms the first repeat
        /// instead, so the first call comes only after the delay or interval.
        /// </summary>
        [Tooltip("Se true, invoca subito quando premi (GetKeyDown), poi ripete mentre tieni premuto.")]
        [SerializeField] private bool legacyInvokeImmediatelyOnKeyDown = true;

        /// <summary>
        /// Zero means the first repeat waits legacyRepeatInterval instead. For example, interval
        /// 0.2 and delay 0 with a press at t=1.0 gives calls at 1.0, 1.2 and 1.4 while the key is
        /// held.
        /// </summary>
        [Tooltip("Delay prima della prima ripetizione (dopo l'eventuale trigger immediato).")]
        [SerializeField, Min(0f)] private float legacyFirstRepeatDelay = 0f;

        /// <summary>
        /// Time at which each held legacy key fires next. A missing key means not armed, and the
        /// entry is removed on release so the next hold arms from the start.
        /// </summary>
        private readonly Dictionary<KeyCode, float> _legacyNextFireTime = new Dictionary<KeyCode, float>(32);
        /// <summary>
        /// Held state of each legacy key from the previous frame, used to detect release; a key
        /// never seen counts as not held.
        /// </summary>
        private readonly Dictionary<KeyCode, bool> _legacyWasHeld = new Dictionary<KeyCode, bool>(32);
        /// <summary>
        /// Separate previous-frame held state for the release pass, so both legacy passes can
        /// detect the same edge in one frame.
        /// </summary>
        private readonly Dictionary<KeyCode, bool> _legacyWasHeldForRelease = new Dictionary<KeyCode, bool>(32);

        #endregion

        #region EXTENDED DATA (metodi “serializzati”)

        /// <summary>
        /// Each entry has its own timing, time base and release event, and its runtime state lives
        /// at the same index in _keyNextFireTime and _keyWasHeld.
        /// </summary>
        [Header("Extended - Key Repeat Actions")]
        [SerializeField] private List<S_KeyRepeatAction> keyRepeatActions = new List<S_KeyRepeatAction>();

        /// <summary>
        /// Each entry fires while one axis value lies inside its [min, max] band, and its state
        /// lives at the same index in _axisNextFireTime and _axisWasInRange.
        /// </summary>
        [Header("Extended - Axis Range Repeat Actions (Joystick)")]
        [SerializeField] private List<S_AxisRangeRepeatAction> axisRangeRepeatActions = new List<S_AxisRangeRepeatAction>();

        // parallel arrays per evitare allocazioni easy ok, ma qui usiamo array dinamici soft:
        private float[] _keyNextFireTime;
        /// <summary>
        /// Held flag of each extended key from the previous frame. In the next-fire array beside
        /// it, a value of 0 means no repeat is armed.
        /// </summary>
        private bool[] _keyWasHeld;

        /// <summary>
        /// Next repeat time of each axis entry, with 0 meaning not armed, which is the state
        /// Array.Clear leaves.
        /// </summary>
        private float[] _axisNextFireTime;
        /// <summary>
        /// Whether each axis entry was in range on the previous frame, used for enter and exit
        /// edges.
        /// </summary>
        private bool[] _axisWasInRange;

        #endregion

        #region Lifecycle

        /// <summary>
        /// Re-enabling clears all tracking, so a key already held at that moment gets no press
        /// edge. Its repeat arms from the delay, and its release still fires because the held state
        /// is recorded on the first frame.
        /// </summary>
        private void OnEnable()
        {
            // Nessun input “update immediato”: rebuild e basta.
            RebuildRuntimeState();
        }

        /// <summary>
        /// Runs in the editor when inspector values change, so adding, removing or reordering list
        /// entries resizes the arrays and drops every hold in progress.
        /// </summary>
        private void OnValidate()
        {
            RebuildRuntimeState();
        }

        /// <summary>
        /// Arrays are reallocated only when their length differs from the list count, and they are
        /// zeroed either way. A null list gives zero-length arrays.
        /// </summary>
        private void RebuildRuntimeState()
        {
            int keyCount = keyRepeatActions != null ? keyRepeatActions.Count : 0;
            if (_keyNextFireTime == null || _keyNextFireTime.Length != keyCount) _keyNextFireTime = new float[keyCount];
            if (_keyWasHeld == null || _keyWasHeld.Length != keyCount) _keyWasHeld = new bool[keyCount];

            int axisCount = axisRangeRepeatActions != null ? axisRangeRepeatActions.Count : 0;
            if (_axisNextFireTime == null || _axisNextFireTime.Length != axisCount) _axisNextFireTime = new float[axisCount];
            if (_axisWasInRange == null || _axisWasInRange.Length != axisCount) _axisWasInRange = new bool[axisCount];

            // Qui resettiamo per coerenza con array dinamici.
            if (_keyNextFireTime != null) Array.Clear(_keyNextFireTime, 0, _keyNextFireTime.Length);
            if (_keyWasHeld != null) Array.Clear(_keyWasHeld, 0, _keyWasHeld.Length);
            if (_axisNextFireTime != null) Array.Clear(_axisNextFireTime, 0, _axisNextFireTime.Length);
            if (_axisWasInRange != null) Array.Clear(_axisWasInRange, 0, _axisWasInRange.Length);

            // Legacy state is cleared too, so every legacy key is treated as not held and not
            // armed afterward.
            _legacyNextFireTime.Clear();
            _legacyWasHeld.Clear();
            _legacyWasHeldForRelease.Clear();
        }

        private void Update()
        {
            // The four passes read the same frame's input but keep separate edge tracking, so a
            // key listed in several maps triggers in each of them, in this order.
            if (enableLegacyKeyInputActions) HandleLegacyKeyInputActions();
            if (enableLegacyKeyReleaseActions) HandleLegacyKeyReleaseActions();

            HandleExtendedKeyRepeatActions();
            HandleAxisRangeRepeatActions();
        }

        #endregion

        #region Legacy Implementation

        /// <summary>
        /// For each legacy key, fires on press and arms a next time. While the key is held, it
        /// fires whenever Time.time reaches that time and then moves the time forward by one
        /// interval.
        /// </summary>
        private void HandleLegacyKeyInputActions()
        {
            if (keyInputActions.list == null) return;

            // Scaled time is used, so legacy repeats pause while Time.timeScale is 0.
            float time = Time.time;

            foreach (BiType<KeyCode, UnityEvent> pair in keyInputActions.list)
            {
                KeyCode key = pair.key;
                UnityEvent evt = pair.value;

                if (key == KeyCode.None || evt == null) continue;

                bool pressedThisFrame = Input.GetKeyDown(key);
                bool held = Input.GetKey(key);
                bool wasHeld = _legacyWasHeld.TryGetValue(key, out bool prev) && prev;

                if (pressedThisFrame && legacyInvokeImmediatelyOnKeyDown)
                {
                    SafeInvoke(evt);

                    // The Min attribute keeps the inspector value at 0.01 or more, so this branch
                    // normally arms the repeat.
                    if (legacyRepeatInterval > 0f)
                    {
                        float firstDelay = Mathf.Max(legacyFirstRepeatDelay, 0f);
                        // Example: a press at t=2.0 with delay 0.5 gives next=2.5; with delay 0 it
                        // gives 2.0+0.2=2.2.
                        _legacyNextFireTime[key] = time + (firstDelay > 0f ? firstDelay : legacyRepeatInterval);
                    }
                }

                if (held)
                {
                    // Arms here when the key is held with no recorded time, as when immediate
                    // invoke is off or the key was already down when tracking began.
                    if (!_legacyNextFireTime.TryGetValue(key, out float next))
                    {
                        float firstDelay = Mathf.Max(legacyFirstRepeatDelay, 0f);
                        _legacyNextFireTime[key] = time + (firstDelay > 0f ? firstDelay : legacyRepeatInterval);
                        next = _legacyNextFireTime[key];
                    }

                    // The next time is computed from the current frame time, not added to the old
                    // target. A long frame therefore delays later repeats instead of causing a
                    // burst of catch-up calls.
                    if (legacyRepeatInterval > 0f && time >= next)
                    {
                        SafeInvoke(evt);
                        _legacyNextFireTime[key] = time + legacyRepeatInterval;
                    }
                }
                else
                {
                    // Removing the entry disarms the key, so the next hold arms from the first
                    // delay again.
                    if (wasHeld) _legacyNextFireTime.Remove(key);
                }

                _legacyWasHeld[key] = held;
            }
        }

        /// <summary>
        /// Fires each release event once, on the first frame its key reads not held after having
        /// read held.
        /// </summary>
        private void HandleLegacyKeyReleaseActions()
        {
            if (keyInputReleaseActions.list == null) return;

            foreach (BiType<KeyCode, UnityEvent> pair in keyInputReleaseActions.list)
            {
                KeyCode key = pair.key;
                UnityEvent evt = pair.value;

                if (key == KeyCode.None || evt == null) continue;

                bool held = Input.GetKey(key);
                bool wasHeld = _legacyWasHeldForRelease.TryGetValue(key, out bool prev) && prev;

                if (!held && wasHeld)
                    SafeInvoke(evt);

                _legacyWasHeldForRelease[key] = held;
            }
        }

        #endregion

        #region Extended Implementations

        /// <summary>
        /// Follows the same press, repeat and release flow as the legacy pass, but per entry with
        /// its own settings and time base. A stored 0, rather than a missing dictionary entry,
        /// means not armed.
        /// </summary>
        private void HandleExtendedKeyRepeatActions()
        {
            if (keyRepeatActions == null || keyRepeatActions.Count == 0) return;

            // Rebuilds only when the arrays are null; a non-null array is used as it is.
            if (_keyNextFireTime == null || _keyWasHeld == null)
                RebuildRuntimeState();

            for (int i = 0; i < keyRepeatActions.Count; i++)
            {
                S_KeyRepeatAction action = keyRepeatActions[i];
                // Skipped entries leave their held flag unchanged.
                if (action == null || action.key == KeyCode.None) continue;

                // Unscaled time keeps repeats running while Time.timeScale is 0, as in a paused
                // menu.
                float time = action.useUnscaledTime ? Time.unscaledTime : Time.time;

                bool pressedThisFrame = Input.GetKeyDown(action.key);
                bool held = Input.GetKey(action.key);
                bool wasHeld = _keyWasHeld[i];

                // trigger immediato su pressed
                if (pressedThisFrame && action.invokeImmediatelyOnKeyDown && action.onTriggered != null)
                {
                    SafeInvoke(action.onTriggered);

                    if (action.repeatWhileHeld && action.repeatInterval > 0f)
                    {
                        float firstDelay = Mathf.Max(action.firstRepeatDelay, 0f);
                        _keyNextFireTime[i] = time + (firstDelay > 0f ? firstDelay : action.repeatInterval);
                    }
                }

                // repeat mentre tenuto
                if (held && action.repeatWhileHeld && action.repeatInterval > 0f && action.onTriggered != null)
                {
                    // Only the first held frame can arm here. After that, the time set by the
                    // immediate trigger or by the last repeat is used.
                    if (!wasHeld && _keyNextFireTime[i] <= 0f)
                    {
                        // sicurezza: se non ancora armato (nessun trigger immediato, o già tenuto senza KeyDown), parti dal delay.
                        float firstDelay = Mathf.Max(action.firstRepeatDelay, 0f);
                        _keyNextFireTime[i] = time + (firstDelay > 0f ? firstDelay : action.repeatInterval);
                    }

                    if (_keyNextFireTime[i] > 0f && time >= _keyNextFireTime[i])
                    {
                        SafeInvoke(action.onTriggered);
                        _keyNextFireTime[i] = time + action.repeatInterval;
                    }
                }

                // released
                if (!held && wasHeld)
                {
                    // Zeroing disarms the entry so the next hold starts from the first delay
                    // again. onReleased fires even when repeating is off.
                    _keyNextFireTime[i] = 0f;
                    if (action.onReleased != null) SafeInvoke(action.onReleased);
                }

                _keyWasHeld[i] = held;
            }
        }

        /// <summary>
        /// Treats an axis band like a key: entering the band acts as the press, staying in it acts
        /// as the hold and leaving it acts as the release.
        /// </summary>
        private void HandleAxisRangeRepeatActions()
        {
            if (axisRangeRepeatActions == null || axisRangeRepeatActions.Count == 0) return;

            if (_axisNextFireTime == null || _axisWasInRange == null)
                RebuildRuntimeState();

            for (int i = 0; i < axisRangeRepeatActions.Count; i++)
            {
                S_AxisRangeRepeatAction range = axisRangeRepeatActions[i];
                if (range == null || string.IsNullOrWhiteSpace(range.axisName)) continue;
                // Entries with neither an enter/repeat event nor an exit event are skipped without
                // updating their in-range state.
                if (range.onTriggered == null && range.onExitRange == null) continue;

                float time = range.useUnscaledTime ? Time.unscaledTime : Time.time;

                float axisValue;
                // Unity throws for an axis name not defined in the Input Manager. Such entries are
                // skipped for this frame and keep their previous state.
                try
                {
                    axisValue = range.useRawAxis ? Input.GetAxisRaw(range.axisName) : Input.GetAxis(range.axisName);
                }
                catch
                {
                    // axis non esistente -> safe ignore
                    continue;
                }

                // deadzone (anti jitter)
                if (Mathf.Abs(axisValue) < Mathf.Max(0f, range.deadzone))
                    axisValue = 0f;

                // Example with deadzone 0.1: a reading of 0.05 becomes 0, so a band of [0.8, 1] is
                // not entered, while a band that contains 0 counts a resting stick as in range.
                float min = range.min;
                float max = range.max;
                // Reversed bounds are swapped only locally, so min 1 and max 0.8 act as [0.8, 1]
                // and the serialized values stay as entered.
                if (min > max)
                {
                    float tmp = min;
                    min = max;
                    max = tmp;
                }

                // Both ends are inclusive, so adjacent bands such as [0.7, 0.8] and [0.8, 1] both
                // match a reading of exactly 0.8.
                bool inRange = axisValue >= min && axisValue <= max;
                bool wasInRange = _axisWasInRange[i];

                // trigger immediato su enter range
                if (inRange && !wasInRange && range.invokeImmediatelyOnEnterRange && range.onTriggered != null)
                {
                    SafeInvoke(range.onTriggered);

                    if (range.repeatWhileInRange && range.repeatInterval > 0f)
                    {
                        float firstDelay = Mathf.Max(range.firstRepeatDelay, 0f);
                        _axisNextFireTime[i] = time + (firstDelay > 0f ? firstDelay : range.repeatInterval);
                    }
                }

                // repeat while in range
                if (inRange && range.repeatWhileInRange && range.repeatInterval > 0f && range.onTriggered != null)
                {
                    // se non abbiamo ancora armato (es. compiled durante range + no enter edge), parti delay
                    if (!wasInRange && !range.invokeImmediatelyOnEnterRange && _axisNextFireTime[i] <= 0f)
                    {
                        // Arming happens here only when immediate invoke is off; otherwise the
                        // enter branch above has already set the time.
                        float firstDelay = Mathf.Max(range.firstRepeatDelay, 0f);
                        _axisNextFireTime[i] = time + (firstDelay > 0f ? firstDelay : range.repeatInterval);
                    }

                    // Example: entering at t=3.0 with immediate invoke, delay 0 and interval 0.2
                    // gives calls at 3.0, 3.2 and 3.4 while the value stays in the band.
                    if (_axisNextFireTime[i] > 0f && time >= _axisNextFireTime[i])
                    {
                        SafeInvoke(range.onTriggered);
                        _axisNextFireTime[i] = time + range.repeatInterval;
                    }
                }

                // out range / release
                if (!inRange && wasInRange)
                {
                    // onExitRange fires even when repeating is off, and the zero disarms the entry
                    // until it next enters the band.
                    _axisNextFireTime[i] = 0f;
                    if (range.onExitRange != null) SafeInvoke(range.onExitRange);
                }

                _axisWasInRange[i] = inRange;
            }
        }

        /// <summary>
        /// Logs a listener exception instead of letting it escape Update, so the remaining entries
        /// of every pass are still processed this frame.
        /// </summary>
        private static void SafeInvoke(UnityEvent evt)
        {
            if (evt == null) return;
            try
            {
                evt.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // -------------------------
        // Extended data structures
        // -------------------------

        [Serializable]
        public class S_KeyRepeatAction
        {
            /// <summary>
            /// KeyCode.None disables the entry.
            /// </summary>
            public KeyCode key = KeyCode.None;

            [Header("Pressed/Repeat")]
            public UnityEvent onTriggered = new UnityEvent();

            /// <summary>
            /// Must be above 0 for repeats to run, and the Min attribute enforces this only in the
            /// inspector.
            /// </summary>
            [Min(0.01f)]
            public float repeatInterval = 0.2f;

            /// <summary>
            /// A value of 0 makes the first repeat wait one repeatInterval.
            /// </summary>
            [Min(0f)]
            public float firstRepeatDelay = 0f;

            [Tooltip("Se true, invoca subito su GetKeyDown.")]
            public bool invokeImmediatelyOnKeyDown = true;

            [Tooltip("Se true, ripete mentre il tasto è tenuto premuto.")]
            public bool repeatWhileHeld = true;

            [Tooltip("Se true usa Time.unscaledTime.")]
            public bool useUnscaledTime = false;

            [Header("Released")]
            [Tooltip("Invocato quando il tasto viene rilasciato (edge held->not held).")]
            public UnityEvent onReleased = new UnityEvent();
        }

        [Serializable]
        public class S_AxisRangeRepeatAction
        {
            /// <summary>
            /// An empty or whitespace name disables the entry, and an undefined name is skipped at
            /// runtime.
            /// </summary>
            [Tooltip("Nome axis nell'Input Manager (es: Horizontal, Vertical, JoyX, JoyY, ecc).")]
            public string axisName = "Vertical";

            [Tooltip("Se true usa GetAxisRaw, altrimenti GetAxis (smoothed).")]
            public bool useRawAxis = true;

            /// <summary>
            /// Whether min is above or below max does not matter, because the pass swaps reversed
            /// bounds.
            /// </summary>
            [Tooltip("Range minimo (può essere negativo).")]
            [Range(-1f, 1f)]
            public float min = 0.8f;

            [Tooltip("Range massimo (può essere negativo).")]
            [Range(-1f, 1f)]
            public float max = 1f;

            /// <summary>
            /// Compared against the absolute value, so the deadzone applies on both sides of 0.
            /// </summary>
            [Tooltip("Se il valore assoluto dell'axis è sotto questa soglia, considera 0 (anti-noise).")]
            [Range(0f, 0.5f)]
            public float deadzone = 0.1f;

            [Header("Enter/Repeat")]
            public UnityEvent onTriggered = new UnityEvent();

            [Min(0.01f)]
            public float repeatInterval = 0.2f;

            [Tooltip("Invoca subito quando entra nel range (enter), poi ripete finché resta nel range.")]
            public bool invokeImmediatelyOnEnterRange = true;

            [Tooltip("Ripete finché resta nel range.")]
            public bool repeatWhileInRange = true;

            /// <summary>
            /// A value of 0 makes the first repeat wait one repeatInterval after entering the band.
            /// </summary>
            [Min(0f)]
            public float firstRepeatDelay = 0f;

            [Tooltip("Se true usa Time.unscaledTime.")]
            public bool useUnscaledTime = false;

            [Header("Exit")]
            [Tooltip("Invocato quando ESCE dal range (edge inRange->not inRange).")]
            public UnityEvent onExitRange = new UnityEvent();
        }

        #endregion
    }
}
