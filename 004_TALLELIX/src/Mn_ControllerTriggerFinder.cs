/*
 * Reports gamepad trigger and axis activity for debugging and turns trigger presses into
 * UnityEvents. Each Update first opens or keeps closed a shared log gate. It then reads R2/L2 from
 * the Input System's current gamepad and drives Down/Held/Up events with hysteresis. Next it polls
 * every legacy Input Manager axis name built in Awake and picks the one whose raw value changed
 * most since the previous frame, optionally firing range events for it. Awake must build the axis
 * name array and its parallel snapshot before Update scans them, and only Debug.Log calls are
 * throttled, never events.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Debug tool:
/// - Legacy Input: tries to find "most changed" axis by scanning configurable axis names (safe try/catch).
/// - New Input System: reads Gamepad.current.rightTrigger (R2) and leftTrigger (L2) and fires UnityEvents.
/// Also logs some legacy buttons (RB/LB/R3/L3), but R2/L2 are driven by New Input System.
/// </summary>
[AddComponentMenu("TALLELIX/Debug/Mn Controller Trigger Finder (Events)")]
public class Mn_ControllerTriggerFinder : MonoBehaviour
{
    [Tooltip("Enable/disable all Debug.Log from this component.")]
    [SerializeField] private bool enableLogs;

    [Header("General")]
    [Tooltip("Print to Console at most every N seconds (prevents spam).")]
    [SerializeField] private float logCooldownSeconds = 0.15f;

    /// <summary>
    /// The scan skips an axis for that frame only when both its current value and its
    /// frame-to-frame change are below this value.
    /// </summary>
    [Tooltip("Ignore small axis noise under this absolute value (legacy scan).")]
    [SerializeField] private float axisNoiseThreshold = 0.08f;

    [Tooltip("How many legacy axes to scan (1..max). 28 is usually enough.")]
    [Range(4, 40)]
    [SerializeField] private int legacyAxisScanCount = 28;

    [Header("Legacy Axis Name Strategy")]
    [SerializeField] private bool tryCommonLegacyAxisNamesFirst = true; // "Triggers", "R2", etc.
    [SerializeField] private bool tryJoystickAxisNamePattern = true;    // "Joystick Axis X"
    [SerializeField] private bool tryAxisNamePattern = true;            // "Axis X"

    [Header("Debug Buttons (Legacy KeyCode)")]
    [SerializeField] private bool logLegacyButtons;

    [Header("New Input System - Debug Values (Read Only)")]
    [Range(0f, 1f)]
    [SerializeField] private float r2Value;

    [Range(0f, 1f)]
    [SerializeField] private float l2Value;

    [Header("New Input System - Trigger Thresholds")]
    [Tooltip("Consider trigger 'pressed' when value >= pressThreshold.")]
    [Range(0f, 1f)]
    [SerializeField] private float pressThreshold = 0.5f;

    [Tooltip("Consider trigger 'released' when value <= releaseThreshold (hysteresis).")]
    [Range(0f, 1f)]
    [SerializeField] private float releaseThreshold = 0.45f;

    [Header("New Input System - R2 Events")]
    public UnityEvent onR2Down = new UnityEvent();
    public UnityEvent onR2Held = new UnityEvent();
    public UnityEvent onR2Up = new UnityEvent();

    [Header("New Input System - L2 Events")]
    public UnityEvent onL2Down = new UnityEvent();
    public UnityEvent onL2Held = new UnityEvent();
    public UnityEvent onL2Up = new UnityEvent();

    [Header("Legacy - Most Changed Axis (Optional Events)")]
    [Tooltip("If true, fires events based on the currently 'most changed axis' entering/exiting a range.")]
    [SerializeField] private bool enableLegacyMostChangedAxisEvents = false;

    [Tooltip("Enter range min (legacy most-changed axis).")]
    [Range(-1f, 1f)]
    [SerializeField] private float legacyEnterMin = 0.8f;

    [Tooltip("Enter range max (legacy most-changed axis).")]
    [Range(-1f, 1f)]
    [SerializeField] private float legacyEnterMax = 1f;

    [Tooltip("Deadzone applied to legacy axis value before range test.")]
    [Range(0f, 0.5f)]
    [SerializeField] private float legacyDeadzone = 0.05f;

    [Tooltip("Invoked when most-changed axis enters range.")]
    public UnityEvent onLegacyMostChangedEnterRange = new UnityEvent();
    [Tooltip("Invoked while most-changed axis stays in range (every frame, throttled by logCooldownSeconds only if you keep logs on).")]
    public UnityEvent onLegacyMostChangedHeldInRange = new UnityEvent();
    [Tooltip("Invoked when most-changed axis exits range.")]
    public UnityEvent onLegacyMostChangedExitRange = new UnityEvent();

    [Header("Legacy - Read Only")]
    [SerializeField] private float legacyMostChangedAxisValue = 0f;
    [SerializeField] private string legacyMostChangedAxisName = "";

    /// <summary>
    /// Unscaled time at which logging is next allowed; all logging paths share it, so one gate
    /// opening lets each of them log once in that frame.
    /// </summary>
    private float _nextLogTime = 0f;

    /// <summary>
    /// Holds the previous frame's raw value for the entry of _axisNames at the same index; Awake
    /// sizes both arrays together.
    /// </summary>
    private float[] _prevAxisValues;
    private string[] _axisNames;
    private bool _legacyInitialized;

    // New Input System state
    private bool _r2Pressed;
    /// <summary>
    /// Latched pressed state per trigger; together with the two thresholds it decides whether the
    /// next read counts as Down, Held or Up.
    /// </summary>
    private bool _l2Pressed;

    // Legacy range state
    private bool _legacyMostChangedInRange;

    /// <summary>
    /// Inverted thresholds are repaired by pulling release just under press, e.g. press 0.5 with
    /// release 0.6 becomes release 0.45; a press below 0.05 gives release 0.
    /// </summary>
    private void Awake()
    {
        // Safety: make sure releaseThreshold <= pressThreshold
        if (releaseThreshold > pressThreshold)
            releaseThreshold = Mathf.Max(0f, pressThreshold - 0.05f);

        BuildLegacyAxisNameList();
        // Sized from _axisNames, so BuildLegacyAxisNameList must run first; the loop below then
        // fills it so the first Update compares against real readings rather than zeros, which
        // would make any resting non-zero axis look most changed.
        _prevAxisValues = new float[_axisNames.Length];
        _legacyInitialized = true;

        // Initial snapshot
        for (int i = 0; i < _axisNames.Length; i++)
            _prevAxisValues[i] = SafeGetAxisRaw(_axisNames[i]);
    }

    private void Update()
    {
        // Unscaled time keeps the throttle running when timeScale is 0, and the next window is at
        // least 0.02 s away even if logCooldownSeconds is 0 or negative.
        bool canLog = (Time.unscaledTime >= _nextLogTime);
        if (canLog)
            _nextLogTime = Time.unscaledTime + Mathf.Max(0.02f, logCooldownSeconds);

        // 1) New Input System R2/L2
        HandleNewInputSystemTriggers(canLog);

        // 2) Legacy: scan for most changed axis + optional range events
        if (_legacyInitialized)
            ScanLegacyAxesAndReportMostChanged(canLog);

        // 3) Legacy buttons logging
        if (logLegacyButtons && canLog)
            LogSomeLegacyButtons();
    }

    private void HandleNewInputSystemTriggers(bool canLog)
    {
        var gp = UnityEngine.InputSystem.Gamepad.current;
        // Returning here leaves the latched states untouched, so a trigger held when the pad
        // disconnects fires neither Up nor Held until a gamepad is current again.
        if (gp == null) return;

        // Read triggers
        r2Value = Mathf.Clamp01(gp.rightTrigger.ReadValue()); // R2
        l2Value = Mathf.Clamp01(gp.leftTrigger.ReadValue());  // L2

        // --- R2 ---
        bool r2IsPressed = _r2Pressed ? (r2Value >= releaseThreshold) : (r2Value >= pressThreshold);

        // Hysteresis example with press 0.5 and release 0.45: a rise to 0.5 fires Down, a fall to
        // 0.47 stays held, and only a value below 0.45 fires Up.
        if (!_r2Pressed && r2IsPressed)
        {
            _r2Pressed = true;
            SafeInvoke(onR2Down);
            if (enableLogs && canLog) Debug.Log($"[NewInputSystem] R2 DOWN value={r2Value:0.00}");
        }
        else if (_r2Pressed && !r2IsPressed)
        {
            _r2Pressed = false;
            SafeInvoke(onR2Up);
            if (enableLogs && canLog) Debug.Log($"[NewInputSystem] R2 UP value={r2Value:0.00}");
        }

        // Checked after the transition, so Held also fires on the Down frame but not on the Up
        // frame.
        if (_r2Pressed)
        {
            SafeInvoke(onR2Held);
            if (enableLogs && canLog) Debug.Log($"[NewInputSystem] R2 HELD value={r2Value:0.00}");
        }

        // --- L2 ---
        bool l2IsPressed = _l2Pressed ? (l2Value >= releaseThreshold) : (l2Value >= pressThreshold);

        if (!_l2Pressed && l2IsPressed)
        {
            _l2Pressed = true;
            SafeInvoke(onL2Down);
            if (enableLogs && canLog) Debug.Log($"[NewInputSystem] L2 DOWN value={l2Value:0.00}");
        }
        else if (_l2Pressed && !l2IsPressed)
        {
            _l2Pressed = false;
            SafeInvoke(onL2Up);
            if (enableLogs && canLog) Debug.Log($"[NewInputSystem] L2 UP value={l2Value:0.00}");
        }

        if (_l2Pressed)
        {
            SafeInvoke(onL2Held);
            if (enableLogs && canLog) Debug.Log($"[NewInputSystem] L2 HELD value={l2Value:0.00}");
        }
    }

    /// <summary>
    /// Returns early when no axis qualifies, leaving the read-only Inspector fields and range state
    /// unchanged for that frame.
    /// </summary>
    private void ScanLegacyAxesAndReportMostChanged(bool canLog)
    {
        int maxIndex = -1;
        float maxDelta = 0f;
        float maxCurrent = 0f;

        for (int i = 0; i < _axisNames.Length; i++)
        {
            string axisName = _axisNames[i];
            float cur = SafeGetAxisRaw(axisName);

            float delta = Mathf.Abs(cur - _prevAxisValues[i]);
            // Stored before the noise test so skipped axes still get a fresh baseline for the next
            // frame.
            _prevAxisValues[i] = cur;

            // If both current and delta are tiny, it's usually noise/not-used axis
            if (Mathf.Abs(cur) < axisNoiseThreshold && delta < axisNoiseThreshold)
                continue;

            // Strict comparison: on equal deltas the earlier name wins, and an axis held perfectly
            // steady never becomes the candidate, so on frames where nothing moves no Held range
            // event fires.
            if (delta > maxDelta)
            {
                maxDelta = delta;
                maxIndex = i;
                maxCurrent = cur;
            }
        }

        if (maxIndex < 0) return;

        legacyMostChangedAxisName = _axisNames[maxIndex];
        legacyMostChangedAxisValue = maxCurrent;

        // The normalized value maps a -1..1 reading to 0..1 for display only, e.g. -1 shows 0.00
        // and 0 shows 0.50; the range events use the raw value.
        if (enableLogs && canLog)
        {
            // Most common R2/L2 legacy representation: 0..1 (but might be -1..1)
            float guess01 = (maxCurrent + 1f) * 0.5f;

            // clear + readable
            Debug.Log(
                $"[Legacy] Most changed axis: \"{legacyMostChangedAxisName}\" " +
                $"value={maxCurrent:0.00} norm01~={guess01:0.00}"
            );
        }

        // Optional legacy range events based on most-changed axis value (usually you want R2/L2 mapped)
        if (!enableLegacyMostChangedAxisEvents) return;

        // The tested value belongs to whichever axis changed most this frame, so enter and exit
        // can come from a different axis taking over rather than from one axis moving.
        float val = maxCurrent;

        // Deadzone (treat tiny values as 0)
        if (Mathf.Abs(val) < Mathf.Max(0f, legacyDeadzone))
            val = 0f;

        float min = legacyEnterMin;
        float max = legacyEnterMax;
        if (min > max)
        {
            float t = min; min = max; max = t;
        }

        // Inclusive on both ends after the swap above; with the defaults 0.85 is inside, and a
        // value zeroed by the deadzone counts only if the range includes 0.
        bool inRangeNow = (val >= min) && (val <= max);

        // Enter/Exit
        if (inRangeNow && !_legacyMostChangedInRange)
        {
            _legacyMostChangedInRange = true;
            SafeInvoke(onLegacyMostChangedEnterRange);
        }
        else if (!inRangeNow && _legacyMostChangedInRange)
        {
            _legacyMostChangedInRange = false;
            SafeInvoke(onLegacyMostChangedExitRange);
        }

        if (_legacyMostChangedInRange)
            SafeInvoke(onLegacyMostChangedHeldInRange);
    }

    /// <summary>
    /// GetKeyDown is true only on the press frame and this runs only when the log gate is open, so
    /// presses landing between gate openings are not logged.
    /// </summary>
    private void LogSomeLegacyButtons()
    {
        if (Input.GetKeyDown(KeyCode.JoystickButton5)) Debug.Log("[Legacy] RB (often JoystickButton5) DOWN");
        if (Input.GetKeyDown(KeyCode.JoystickButton4)) Debug.Log("[Legacy] LB (often JoystickButton4) DOWN");

        if (Input.GetKeyDown(KeyCode.JoystickButton9)) Debug.Log("[Legacy] RS (Right Stick Press, often JoystickButton9) DOWN");
        if (Input.GetKeyDown(KeyCode.JoystickButton8)) Debug.Log("[Legacy] LS (Left Stick Press, often JoystickButton8) DOWN");
    }

    /// <summary>
    /// Order is the optional common trigger names, then each enabled numbered pattern from 1 to the
    /// clamped count; with every option on and count 28 that gives 11 + 28 + 28 + 28 = 95 names.
    /// </summary>
    private void BuildLegacyAxisNameList()
    {
        var list = new System.Collections.Generic.List<string>(128);

        if (tryCommonLegacyAxisNamesFirst)
        {
            // Common triggers setups (varies by project)
            list.Add("Triggers");
            list.Add("Trigger");
            list.Add("RightTrigger");
            list.Add("R2");
            list.Add("LeftTrigger");
            list.Add("L2");
            list.Add("LT");
            list.Add("RT");
            list.Add("XboxTriggers");
            list.Add("XboxRT");
            list.Add("XboxLT");
        }

        int count = Mathf.Clamp(legacyAxisScanCount, 4, 40);

        if (tryJoystickAxisNamePattern)
        {
            for (int i = 1; i <= count; i++)
                list.Add($"Joystick Axis {i}");
        }

        if (tryAxisNamePattern)
        {
            for (int i = 1; i <= count; i++)
                list.Add($"Axis {i}");
        }

        // Always also try "Axis1", "Axis2"... without space (some projects)
        for (int i = 1; i <= count; i++)
            list.Add($"Axis{i}");

        // Remove duplicates
        var set = new System.Collections.Generic.HashSet<string>(StringComparer.Ordinal);
        // Drops blank names and repeats with ordinal comparison, keeping first occurrences so scan
        // order and tie-breaking follow insertion order.
        var unique = new System.Collections.Generic.List<string>(list.Count);
        foreach (var a in list)
        {
            if (string.IsNullOrWhiteSpace(a)) continue;
            if (set.Add(a)) unique.Add(a);
        }

        _axisNames = unique.ToArray();
    }

    /// <summary>
    /// Unknown names read as 0, like a resting axis, so the noise test skips them in the scan.
    /// </summary>
    private float SafeGetAxisRaw(string axisName)
    {
        if (string.IsNullOrEmpty(axisName)) return 0f;
        try
        {
            return Input.GetAxisRaw(axisName);
        }
        catch
        {
            // If axis doesn't exist in Input Manager, Unity throws -> skip silently
            return 0f;
        }
    }

    /// <summary>
    /// A listener's exception is logged instead of propagated, so the rest of the trigger handling
    /// and the legacy scan in the same Update still run.
    /// </summary>
    private static void SafeInvoke(UnityEvent evt)
    {
        if (evt == null) return;
        try { evt.Invoke(); }
        catch (Exception ex) { Debug.LogException(ex); }
    }
}
