/*
 * Turns horizontal input into a single moving or not-moving state and fires an on or off trigger
 * on every listed Animator only when that state changes. Each Update reads keys first and the
 * legacy axis second, then, while already moving, applies a smaller stop zone so a stick drifting
 * back toward centre does not toggle the state. Direction is tracked and exposed through
 * CurrentDir, but left and right fire the same triggers. Null list entries can be pruned on a
 * timer, and animators can be added or removed at runtime.
 */
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class Mn_MoveAnimatorsInputBridge : MonoBehaviour
{
    [Header("Animators (List)")]
    [SerializeField] private List<Animator> animators = new List<Animator>();

    [Header("Animator Triggers")]
    [SerializeField] private string triggerMoveOn = "move_on";
    [SerializeField] private string triggerMoveOff = "move_off";

    [Header("Input")]
    [Tooltip("Unity old input axis name (Project Settings > Input Manager). Usually 'Horizontal'.")]
    [SerializeField] private string horizontalAxisName = "Horizontal";

    [Header("Analog Thresholds")]
    [Tooltip(">= this => RIGHT, <= -this => LEFT. Between (-deadzone, +deadzone) => neutral.")]
    [Range(0.05f, 0.95f)]
    [SerializeField] private float analogDeadzone = 0.5f;

    [Tooltip("Hysteresis: once moving, you must go inside this smaller zone to stop (prevents jitter).")]
    [Range(0.01f, 0.9f)]
    [SerializeField] private float analogStopZone = 0.35f;

    [Header("Behaviour")]
    [Tooltip("If true, resets the opposite trigger when firing one (prevents overlap).")]
    [SerializeField] private bool resetOppositeTrigger = true;

    [Tooltip("If true, logs warnings when animator/controller is missing.")]
    [SerializeField] private bool logWarnings = true;

    [Tooltip("If true, removes null entries from the list periodically (safe cleanup).")]
    [SerializeField] private bool autoCleanNullEntries = true;

    [Tooltip("How often (seconds) to auto-clean null entries. 0 = never.")]
    [Min(0f)]
    [SerializeField] private float autoCleanInterval = 2f;

    public enum MoveDir { None, Left, Right }

    // state
    private bool _isMoving = false;
    private MoveDir _dir = MoveDir.None;

    // cached trigger hashes
    private int _hashOn;
    private int _hashOff;

    private float _nextCleanTime;

    private void Awake()
    {
        // Hashes are taken once here with blank names falling back to the defaults, so
        // trigger-name edits after Awake have no effect.
        _hashOn = Animator.StringToHash(string.IsNullOrWhiteSpace(triggerMoveOn) ? "move_on" : triggerMoveOn);
        _hashOff = Animator.StringToHash(string.IsNullOrWhiteSpace(triggerMoveOff) ? "move_off" : triggerMoveOff);

        if (autoCleanNullEntries && autoCleanInterval > 0f)
            _nextCleanTime = Time.unscaledTime + autoCleanInterval;
    }

    private void Update()
    {
        if (autoCleanNullEntries && autoCleanInterval > 0f && Time.unscaledTime >= _nextCleanTime)
        {
            CleanupNullAnimators();
            _nextCleanTime = Time.unscaledTime + autoCleanInterval;
        }

        bool desiredMoving = ReadDesiredMove(out MoveDir desiredDir);

        // Optional hysteresis: if currently moving, don't stop until inside smaller deadzone
        desiredMoving = ApplyHysteresis(desiredMoving);

        // Triggers fire only on transitions; switching from left to right while moving fires
        // nothing and only updates _dir.
        if (desiredMoving != _isMoving)
        {
            _isMoving = desiredMoving;
            _dir = _isMoving ? desiredDir : MoveDir.None;

            if (_isMoving) FireMoveOnAll();
            else FireMoveOffAll();
        }
        else if (_isMoving)
        {
            // Update dir if it switched from left->right without ever returning neutral
            _dir = desiredDir;
        }
    }

    /// <summary>
    /// Keys win over the stick, and holding both a left and a right key cancels them so the axis
    /// decides; with deadzone 0.5, h = 0.6 reads Right and h = 0.4 reads neutral.
    /// </summary>
    private bool ReadDesiredMove(out MoveDir dir)
    {
        dir = MoveDir.None;

        // Digital first (A/D or Arrow keys)
        bool left = Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow);
        bool right = Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow);

        if (left && !right) { dir = MoveDir.Left; return true; }
        if (right && !left) { dir = MoveDir.Right; return true; }

        // Analog fallback (stick/dpad)
        float h = 0f;
        try { h = Input.GetAxisRaw(horizontalAxisName); }
        catch { h = 0f; }

        if (h >= analogDeadzone) { dir = MoveDir.Right; return true; }
        if (h <= -analogDeadzone) { dir = MoveDir.Left; return true; }

        return false;
    }

    /// <summary>
    /// While moving, any held direction key keeps movement on, even both at once; otherwise the
    /// axis must fall to the stop zone. With deadzone 0.5 and stop zone 0.35, h = 0.4 keeps moving
    /// and h = 0.3 stops. In those kept-moving cases ReadDesiredMove returned None, so _dir can be
    /// None while IsMoving is true.
    /// </summary>
    private bool ApplyHysteresis(bool desiredMoving)
    {
        if (!_isMoving)
            return desiredMoving;

        // Keep moving unless we are "neutral" inside smaller zone
        bool left = Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow);
        bool right = Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow);
        if (left || right)
            return true;

        float h = 0f;
        try { h = Input.GetAxisRaw(horizontalAxisName); }
        catch { h = 0f; }

        return Mathf.Abs(h) > analogStopZone;
    }

    private void FireMoveOnAll()
    {
        if (animators == null) return;

        for (int i = 0; i < animators.Count; i++)
        {
            var a = animators[i];
            if (!IsAnimatorUsable(a, i)) continue;

            if (resetOppositeTrigger) a.ResetTrigger(_hashOff);
            a.SetTrigger(_hashOn);
        }
    }

    private void FireMoveOffAll()
    {
        if (animators == null) return;

        for (int i = 0; i < animators.Count; i++)
        {
            var a = animators[i];
            if (!IsAnimatorUsable(a, i)) continue;

            if (resetOppositeTrigger) a.ResetTrigger(_hashOn);
            a.SetTrigger(_hashOff);
        }
    }

    /// <summary>
    /// Destroyed or inactive animators are skipped silently; one with no controller is skipped with
    /// a warning each time triggers are fired.
    /// </summary>
    private bool IsAnimatorUsable(Animator a, int indexForLog)
    {
        if (!a) return false;
        if (!a.isActiveAndEnabled) return false;

        // runtimeAnimatorController null = nothing playing / no controller assigned
        if (!a.runtimeAnimatorController)
        {
            if (logWarnings)
                Debug.LogWarning($"{nameof(Mn_MoveAnimatorsInputBridge)}: Animator '{a.name}' at index {indexForLog} has no RuntimeAnimatorController. Skipped.", a);
            return false;
        }

        return true;
    }

    private void CleanupNullAnimators()
    {
        if (animators == null) return;

        // Iterates backwards so RemoveAt does not shift unvisited entries; Unity's null check also
        // removes references to destroyed Animators.
        for (int i = animators.Count - 1; i >= 0; i--)
        {
            if (animators[i] == null)
                animators.RemoveAt(i);
        }
    }

    // Optional helper API (if later you want to add animators at runtime)
    public void AddAnimator(Animator a)
    {
        if (!a) return;
        if (animators == null) animators = new List<Animator>();
        // Never adds an Animator already in the list, so this method alone cannot make one receive
        // a trigger twice per transition.
        if (!animators.Contains(a)) animators.Add(a);
    }

    public void RemoveAnimator(Animator a)
    {
        if (!a || animators == null) return;
        animators.Remove(a);
    }

    public void ClearAnimators() => animators?.Clear();

    public bool IsMoving => _isMoving;
    public MoveDir CurrentDir => _dir;
}
