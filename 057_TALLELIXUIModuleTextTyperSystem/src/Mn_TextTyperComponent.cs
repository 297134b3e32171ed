/*
 * Types a message into a TextMeshPro text component one character at a time: it reveals it
 * forward, or erases it from the end or from the start, with an optional per-character alpha fade.
 * Each Start* method stops whatever is running, checks the target and message, and records the
 * mode in _state. It then either launches a coroutine or, when time per character is zero,
 * completes at once through the matching *Instant method. Coroutines re-read the step and fade
 * from writingSettings for every character, so setters change a running animation, and the restart
 * flags route through RestartCurrentState to begin the current mode again. _runningRoutine marks
 * active typing, and _charactersTyped lets an instant finish fire only the character events still
 * owed.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TALLELIX.UIModule.TextTyperSystem
{
    public class Mn_TextTyperComponent : MonoBehaviour
    {
        /// <summary>
        /// The mode being played. RestartCurrentState and TryInstantCompleteIfStepIsZero branch on
        /// it, and every routine and instant method sets it back to Idle when done.
        /// WritingReverseFromEnd hides characters by lowering maxVisibleCharacters, while
        /// WritingReverseFromStart hides them by zeroing vertex alpha and leaves the cap alone.
        /// </summary>
        public enum E_TypingState
        {
            Idle = 0,
            WritingForward = 1,
            WritingReverseFromEnd = 2,
            WritingReverseFromStart = 3
        }

        [Header("Core")]
        [SerializeField] private TextMeshProUGUI targetTextMesh;
        [SerializeField] private bool playOnStart = true;

        /// <summary>
        /// Holds timePerCharacter, startDelay and fadeDuration. Setters clamp negatives through
        /// SanitizeSettings, while Inspector edits are clamped on read by the GetSafe* helpers. A
        /// timePerCharacter of zero means instant completion.
        /// </summary>
        [SerializeField] private S_WritingSettings writingSettings;

        /// <summary>
        /// Text that the routines write into the target. Setters turn null into an empty string,
        /// and a whitespace-only message clears the target and finishes at once.
        /// </summary>
        [SerializeField, Multiline] private string message;

        [Header("Events (Forward Write)")]
        [SerializeField] public UnityEvent onCharacterTyped;
        [SerializeField] public UnityEvent onStartWriting;
        [SerializeField] public UnityEvent onFinishWriting;

        [Header("Events (Reverse Write - From End)")]
        [SerializeField] public UnityEvent onCharacterReverseTyped;
        [SerializeField] public UnityEvent onStartReverseWriting;
        [SerializeField] public UnityEvent onFinishReverseWriting;

        [Header("Events (Reverse Write - From Start)")]
        [SerializeField] public UnityEvent onCharacterReverseFromStartTyped;
        [SerializeField] public UnityEvent onStartReverseFromStartWriting;
        [SerializeField] public UnityEvent onFinishReverseFromStartWriting;

        /// <summary>
        /// Non-null only while a Start* coroutine is live. IsTyping reads it, and each routine
        /// clears it itself when it ends normally.
        /// </summary>
        private Coroutine _runningRoutine;
        private E_TypingState _state = E_TypingState.Idle;
        /// <summary>
        /// Character events already fired by the running routine, forward or reverse, so
        /// finishing it instantly fires only the rest.
        /// </summary>
        private int _charactersTyped;

        #region Unity

        /// <summary>
        /// Start runs once per component, so calling SetPlayOnStart after this point has no effect
        /// on auto-play.
        /// </summary>
        private void Start()
        {
            if (!playOnStart) return;
            StartWrite();
        }

        #endregion

        #region Setters (Usables en Editor y runtime)

        /// <summary>
        /// The single-argument setters fix the restart and apply flags so that each combination has
        /// its own parameterless-choice method. The Core Setters below do the work.
        /// </summary>
        public void SetTargetTextMesh(TextMeshProUGUI newTarget)
        {
            SetTargetTextMesh(newTarget, restartIfTyping: true, applyImmediatelyIfPossible: true);
        }

        public void SetTargetTextMesh_NoRestart(TextMeshProUGUI newTarget)
        {
            SetTargetTextMesh(newTarget, restartIfTyping: false, applyImmediatelyIfPossible: false);
        }

        public void SetPlayOnStart(bool value)
        {
            playOnStart = value;
        }

        public void SetMessage(string newMessage)
        {
            SetMessage(newMessage, restartIfTyping: true, applyImmediatelyIfPossible: true);
        }

        public void SetMessage_NoRestart(string newMessage)
        {
            SetMessage(newMessage, restartIfTyping: false, applyImmediatelyIfPossible: false);
        }

        /// <summary>
        /// Always begins a forward write afterwards, even if a reverse mode was running, because
        /// StartWrite stops the current routine first.
        /// </summary>
        public void SetMessage_AndStartWrite(string newMessage)
        {
            SetMessage(newMessage, restartIfTyping: false, applyImmediatelyIfPossible: false);
            StartWrite();
        }

        /// <summary>
        /// Without either flag a running routine keeps going and simply picks up the new step on
        /// its next character.
        /// </summary>
        public void SetTimePerCharacter(float value)
        {
            SetTimePerCharacter(value, restartIfTyping: false, applyImmediatelyIfPossible: false);
        }

        /// <summary>
        /// With the apply flag, a value of zero (or a negative clamped to zero) also finishes a
        /// running animation right now.
        /// </summary>
        public void SetTimePerCharacter_ApplyNow(float value)
        {
            SetTimePerCharacter(value, restartIfTyping: false, applyImmediatelyIfPossible: true);
        }

        public void SetTimePerCharacter_Restart(float value)
        {
            SetTimePerCharacter(value, restartIfTyping: true, applyImmediatelyIfPossible: true);
        }

        public void SetStartDelay(float value)
        {
            SetStartDelay(value, restartIfTyping: false, applyImmediatelyIfPossible: false);
        }

        public void SetStartDelay_Restart(float value)
        {
            // The apply flag is false here, but the restart still goes through the matching Start*
            // method, which itself completes instantly when the step is zero.
            SetStartDelay(value, restartIfTyping: true, applyImmediatelyIfPossible: false);
        }

        public void SetFadeDuration(float value)
        {
            SetFadeDuration(value, restartIfTyping: false, applyImmediatelyIfPossible: false);
        }

        public void SetFadeDuration_Restart(float value)
        {
            SetFadeDuration(value, restartIfTyping: true, applyImmediatelyIfPossible: false);
        }

        /// <summary>
        /// A running animation finishes immediately, firing its remaining character events, and
        /// later Start* calls complete in one call.
        /// </summary>
        public void SetInstantTypingOn()
        {
            SetTimePerCharacter_ApplyNow(0f);
        }

        /// <summary>
        /// Zero overwrote the earlier step and nothing stores it, so the caller has to supply the
        /// step to return to.
        /// </summary>
        public void SetInstantTypingOff(float defaultStep)
        {
            SetTimePerCharacter_ApplyNow(defaultStep);
        }

        #endregion

        #region Getters (Usables en Editor y runtime)

        public TextMeshProUGUI GetTargetTextMesh() => targetTextMesh;
        public bool GetPlayOnStart() => playOnStart;

        public S_WritingSettings GetWritingSettings() => writingSettings;
        public float GetTimePerCharacter() => writingSettings.timePerCharacter;
        public float GetStartDelay() => writingSettings.startDelay;
        public float GetFadeDuration() => writingSettings.fadeDuration;

        public string GetMessage() => message;

        /// <summary>
        /// Returns an empty string when there is no target, rather than throwing.
        /// </summary>
        public string GetCurrentTMPText()
        {
            if (targetTextMesh == null) return string.Empty;
            return targetTextMesh.text;
        }

        /// <summary>
        /// Instant completions never assign _runningRoutine, so this stays false for them
        /// throughout.
        /// </summary>
        public bool IsTyping() => _runningRoutine != null;
        public E_TypingState GetTypingState() => _state;

        #endregion

        #region Core Setters

        /// <summary>
        /// A restart replays the current mode on the new target. Without one, the running routine
        /// keeps its cached textInfo while later calls read the new target.
        /// </summary>
        public void SetTargetTextMesh(TextMeshProUGUI newTarget, bool restartIfTyping, bool applyImmediatelyIfPossible)
        {
            targetTextMesh = newTarget;

            if (restartIfTyping && IsTyping())
                RestartCurrentState(applyImmediatelyIfPossible);
        }

        /// <summary>
        /// Restart takes precedence over the apply flag. Without a restart, the apply flag only
        /// matters when the new step is zero, in which case the running animation is finished on
        /// the spot.
        /// </summary>
        public void SetWritingSettings(S_WritingSettings newSettings, bool restartIfTyping = false,
            bool applyImmediatelyIfPossible = true)
        {
            writingSettings = SanitizeSettings(newSettings);

            if (restartIfTyping && IsTyping())
            {
                RestartCurrentState(applyImmediatelyIfPossible);
                return;
            }

            if (applyImmediatelyIfPossible && IsTyping())
                TryInstantCompleteIfStepIsZero();
        }

        /// <summary>
        /// Follows the same restart-then-apply order as SetWritingSettings, but for the step alone.
        /// </summary>
        public void SetTimePerCharacter(float value, bool restartIfTyping, bool applyImmediatelyIfPossible)
        {
            writingSettings.timePerCharacter = value;
            writingSettings = SanitizeSettings(writingSettings);

            if (restartIfTyping && IsTyping())
            {
                RestartCurrentState(applyImmediatelyIfPossible);
                return;
            }

            if (applyImmediatelyIfPossible && IsTyping())
                TryInstantCompleteIfStepIsZero();
        }

        /// <summary>
        /// There is no apply-now branch here, because only a zero step triggers instant completion.
        /// The apply flag is only forwarded to RestartCurrentState.
        /// </summary>
        public void SetStartDelay(float value, bool restartIfTyping, bool applyImmediatelyIfPossible)
        {
            writingSettings.startDelay = value;
            writingSettings = SanitizeSettings(writingSettings);

            if (restartIfTyping && IsTyping())
                RestartCurrentState(applyImmediatelyIfPossible);
        }

        public void SetFadeDuration(float value, bool restartIfTyping, bool applyImmediatelyIfPossible)
        {
            writingSettings.fadeDuration = value;
            writingSettings = SanitizeSettings(writingSettings);

            if (restartIfTyping && IsTyping())
                RestartCurrentState(applyImmediatelyIfPossible);
        }

        /// <summary>
        /// Stores the text without stopping or restarting anything. The target is not rewritten
        /// until a later Start* call or an instant completion copies message into it.
        /// </summary>
        public void ChangeMessage(string newMessage)
        {
            message = newMessage ?? string.Empty;
        }

        public void SetMessage(string newMessage, bool restartIfTyping, bool applyImmediatelyIfPossible)
        {
            message = newMessage ?? string.Empty;

            if (restartIfTyping && IsTyping())
                RestartCurrentState(applyImmediatelyIfPossible);
        }

        #endregion

        #region Control

        /// <summary>
        /// Stopping first ensures that two routines never drive the same text component at once.
        /// </summary>
        public void StartWrite()
        {
            StopTypingInternal();

            if (targetTextMesh == null)
            {
                Debug.LogError("[Mn_TextTyperComponent] targetTextMesh is null.", this);
                onFinishWriting?.Invoke();
                _state = E_TypingState.Idle;
                return;
            }

            // Whitespace-only text counts as empty: the target is blanked and finished without a
            // start event.
            if (string.IsNullOrWhiteSpace(message))
            {
                targetTextMesh.text = string.Empty;
                targetTextMesh.maxVisibleCharacters = 0;
                targetTextMesh.ForceMeshUpdate();
                onFinishWriting?.Invoke();
                _state = E_TypingState.Idle;
                return;
            }

            _state = E_TypingState.WritingForward;

            // With a zero step, the start event, every character event and the finish event all
            // fire before StartWrite returns, and IsTyping stays false.
            if (GetSafeStep() <= 0f)
            {
                WriteInstant_Forward(invokeStartIfNotAlready: true);
                return;
            }

            // Without a fade, characters appear by raising maxVisibleCharacters. With a fade, all
            // glyphs are laid out at zero alpha and then faded in one by one.
            bool useFade = !Mathf.Approximately(GetSafeFade(), 0f);

            // The text is hidden before onStartWriting fires, so listeners never see the full
            // message at that moment.
            PrepareForwardStart_InvisibleImmediate(useFade: useFade);

            onStartWriting?.Invoke();

            if (!useFade)
                _runningRoutine = StartCoroutine(WritingRoutine_Dynamic());
            else
                _runningRoutine = StartCoroutine(WritingRoutineWithFade_Dynamic());
        }

        public void StartReverseWrite()
        {
            StopTypingInternal();

            if (targetTextMesh == null)
            {
                Debug.LogError("[Mn_TextTyperComponent] targetTextMesh is null.", this);
                onFinishReverseWriting?.Invoke();
                _state = E_TypingState.Idle;
                return;
            }

            if (string.IsNullOrWhiteSpace(message))
            {
                targetTextMesh.text = string.Empty;
                targetTextMesh.maxVisibleCharacters = 0;
                targetTextMesh.ForceMeshUpdate();
                onFinishReverseWriting?.Invoke();
                _state = E_TypingState.Idle;
                return;
            }

            // Existing text is kept here and replaced with message only when the target is empty.
            // Both reverse routines and ReverseInstant_FromEnd later write message into the target
            // anyway.
            if (string.IsNullOrEmpty(targetTextMesh.text))
                targetTextMesh.text = message;

            targetTextMesh.ForceMeshUpdate();
            // 99999 is used throughout as a cap well above any expected character count, meaning
            // that every character is shown.
            targetTextMesh.maxVisibleCharacters = 99999;

            _state = E_TypingState.WritingReverseFromEnd;

            if (GetSafeStep() <= 0f)
            {
                ReverseInstant_FromEnd(invokeStartIfNotAlready: true);
                return;
            }

            onStartReverseWriting?.Invoke();

            if (Mathf.Approximately(GetSafeFade(), 0f))
                _runningRoutine = StartCoroutine(ReverseWritingRoutine_FromEnd_Dynamic());
            else
                _runningRoutine = StartCoroutine(ReverseWritingRoutineWithFade_FromEnd_Dynamic());
        }

        /// <summary>
        /// The alpha of the component color is forced to 1 so the erase starts from fully visible
        /// text. The text is always replaced with message.
        /// </summary>
        public void StartReverseWriteFromStart()
        {
            StopTypingInternal();

            if (targetTextMesh == null)
            {
                Debug.LogError("[Mn_TextTyperComponent] targetTextMesh is null.", this);
                onFinishReverseFromStartWriting?.Invoke();
                _state = E_TypingState.Idle;
                return;
            }

            if (string.IsNullOrWhiteSpace(message))
            {
                targetTextMesh.text = string.Empty;
                targetTextMesh.maxVisibleCharacters = 0;
                targetTextMesh.ForceMeshUpdate();
                onFinishReverseFromStartWriting?.Invoke();
                _state = E_TypingState.Idle;
                return;
            }

            targetTextMesh.text = message;
            targetTextMesh.maxVisibleCharacters = 99999;

            Color c = targetTextMesh.color;
            targetTextMesh.color = new Color(c.r, c.g, c.b, 1f);

            targetTextMesh.ForceMeshUpdate();

            _state = E_TypingState.WritingReverseFromStart;

            if (GetSafeStep() <= 0f)
            {
                ReverseInstant_FromStart(invokeStartIfNotAlready: true);
                return;
            }

            onStartReverseFromStartWriting?.Invoke();

            if (Mathf.Approximately(GetSafeFade(), 0f))
                _runningRoutine = StartCoroutine(ReverseWritingRoutine_FromStart_InstantHide_Dynamic());
            else
                _runningRoutine = StartCoroutine(ReverseWritingRoutine_FromStart_FadeHide_Dynamic());
        }

        /// <summary>
        /// With no target this returns before stopping anything. Otherwise it hides characters only
        /// through the cap, leaving the text and color as they are.
        /// </summary>
        public void ResetVisibleCharactersToZero()
        {
            if (targetTextMesh == null) return;

            StopTypingInternal();
            _state = E_TypingState.Idle;

            targetTextMesh.maxVisibleCharacters = 0;
            targetTextMesh.ForceMeshUpdate();
        }

        /// <summary>
        /// Leaves the text exactly as it was mid-animation, and no finish event fires.
        /// </summary>
        public void StopTyping()
        {
            StopTypingInternal();
            _state = E_TypingState.Idle;
        }

        /// <summary>
        /// StopAllCoroutines also ends the nested helper coroutines (setup, fades, waits) and any
        /// other coroutine started on this component. _state is left for the caller to set.
        /// </summary>
        private void StopTypingInternal()
        {
            if (_runningRoutine != null)
            {
                StopCoroutine(_runningRoutine);
                _runningRoutine = null;
            }

            StopAllCoroutines();
        }

        #endregion

        #region Helpers (Estado + Escritura dinámica)

        /// <summary>
        /// Only negatives change, each clamped to zero. For example, a timePerCharacter of -0.5
        /// becomes 0, which then means instant completion.
        /// </summary>
        private S_WritingSettings SanitizeSettings(S_WritingSettings s)
        {
            if (s.timePerCharacter < 0f) s.timePerCharacter = 0f;
            if (s.startDelay < 0f) s.startDelay = 0f;
            if (s.fadeDuration < 0f) s.fadeDuration = 0f;
            return s;
        }

        /// <summary>
        /// These clamp again on read because values edited in the Inspector never pass through
        /// SanitizeSettings.
        /// </summary>
        private float GetSafeStep() => Mathf.Max(0f, writingSettings.timePerCharacter);
        private float GetSafeDelay() => Mathf.Max(0f, writingSettings.startDelay);
        private float GetSafeFade() => Mathf.Max(0f, writingSettings.fadeDuration);

        /// <summary>
        /// The mode is captured first because the Start* methods called below overwrite _state.
        /// </summary>
        private void RestartCurrentState(bool applyImmediatelyIfPossible)
        {
            var currentState = _state;

            StopTypingInternal();

            // With a zero step, the instant variant runs with start events enabled, so a restart
            // fires its start event again and replays every character event from zero.
            if (applyImmediatelyIfPossible && GetSafeStep() <= 0f)
            {
                switch (currentState)
                {
                    case E_TypingState.WritingForward:
                        _state = currentState;
                        WriteInstant_Forward(invokeStartIfNotAlready: true);
                        return;

                    case E_TypingState.WritingReverseFromEnd:
                        _state = currentState;
                        ReverseInstant_FromEnd(invokeStartIfNotAlready: true);
                        return;

                    case E_TypingState.WritingReverseFromStart:
                        _state = currentState;
                        ReverseInstant_FromStart(invokeStartIfNotAlready: true);
                        return;
                }
            }

            // Otherwise the matching Start* method replays the mode from the beginning, delay
            // included. An Idle state only gets reset to Idle.
            switch (currentState)
            {
                case E_TypingState.WritingForward:
                    StartWrite();
                    break;

                case E_TypingState.WritingReverseFromEnd:
                    StartReverseWrite();
                    break;

                case E_TypingState.WritingReverseFromStart:
                    StartReverseWriteFromStart();
                    break;

                default:
                    _state = E_TypingState.Idle;
                    break;
            }
        }

        /// <summary>
        /// Start events are suppressed because the running routine already fired them, and
        /// _charactersTyped skips the character events already sent. For example, with "ab cd" and
        /// a and b typed (_charactersTyped = 2), only c and d fire, followed by the finish event.
        /// </summary>
        private void TryInstantCompleteIfStepIsZero()
        {
            if (!IsTyping()) return;
            if (GetSafeStep() > 0f) return;

            StopTypingInternal();

            switch (_state)
            {
                case E_TypingState.WritingForward:
                    WriteInstant_Forward(invokeStartIfNotAlready: false);
                    break;

                case E_TypingState.WritingReverseFromEnd:
                    ReverseInstant_FromEnd(invokeStartIfNotAlready: false);
                    break;

                case E_TypingState.WritingReverseFromStart:
                    ReverseInstant_FromStart(invokeStartIfNotAlready: false);
                    break;

                default:
                    _state = E_TypingState.Idle;
                    break;
            }
        }

        /// <summary>
        /// Completes forward typing in one call. Character events still fire once per
        /// non-whitespace character not yet typed, so listeners counting characters see the same
        /// total as a timed run.
        /// </summary>
        private void WriteInstant_Forward(bool invokeStartIfNotAlready = true)
        {
            if (targetTextMesh == null)
            {
                onFinishWriting?.Invoke();
                _state = E_TypingState.Idle;
                return;
            }

            if (string.IsNullOrWhiteSpace(message))
            {
                targetTextMesh.text = string.Empty;
                targetTextMesh.maxVisibleCharacters = 0;
                targetTextMesh.ForceMeshUpdate();
                onFinishWriting?.Invoke();
                _state = E_TypingState.Idle;
                return;
            }

            // The alpha of the component color is set to 1 so text left dimmed by a
            // reverse-from-start run shows fully.
            Color c0 = targetTextMesh.color;
            targetTextMesh.color = new Color(c0.r, c0.g, c0.b, 1f);

            targetTextMesh.text = message;
            targetTextMesh.ForceMeshUpdate();

            if (invokeStartIfNotAlready)
                onStartWriting?.Invoke();

            targetTextMesh.maxVisibleCharacters = 99999;
            targetTextMesh.ForceMeshUpdate();

            // A fresh run has typed nothing; a run finished midway has typed _charactersTyped.
            int alreadyTyped = invokeStartIfNotAlready ? 0 : _charactersTyped;
            // Whitespace is skipped before the decrement, so alreadyTyped counts only
            // non-whitespace characters, matching how the routines increment _charactersTyped.
            for (int i = 0; i < message.Length; i++)
            {
                if (char.IsWhiteSpace(message[i])) continue;
                if (alreadyTyped-- > 0) continue;
                onCharacterTyped?.Invoke();
            }

            onFinishWriting?.Invoke();

            // When this is called from inside a routine, clearing the reference here makes
            // IsTyping false before the routine's yield break.
            _runningRoutine = null;
            _state = E_TypingState.Idle;
        }

        /// <summary>
        /// Character events fire from last to first to match the timed erase order, for the
        /// characters a run finished midway has not erased yet, then everything is hidden at once.
        /// </summary>
        private void ReverseInstant_FromEnd(bool invokeStartIfNotAlready = true)
        {
            if (targetTextMesh == null)
            {
                onFinishReverseWriting?.Invoke();
                _state = E_TypingState.Idle;
                return;
            }

            if (string.IsNullOrWhiteSpace(message))
            {
                targetTextMesh.text = string.Empty;
                targetTextMesh.maxVisibleCharacters = 0;
                targetTextMesh.ForceMeshUpdate();
                onFinishReverseWriting?.Invoke();
                _state = E_TypingState.Idle;
                return;
            }

            // The target always gets message here, even if StartReverseWrite kept other existing
            // text.
            targetTextMesh.text = message;
            targetTextMesh.ForceMeshUpdate();

            if (invokeStartIfNotAlready)
                onStartReverseWriting?.Invoke();

            int alreadyErased = invokeStartIfNotAlready ? 0 : _charactersTyped;
            for (int i = message.Length - 1; i >= 0; i--)
            {
                if (char.IsWhiteSpace(message[i])) continue;
                if (alreadyErased-- > 0) continue;
                onCharacterReverseTyped?.Invoke();
            }

            // Hiding happens only after all the character events, so listeners run while the text
            // is still shown.
            targetTextMesh.maxVisibleCharacters = 0;
            targetTextMesh.ForceMeshUpdate();

            onFinishReverseWriting?.Invoke();

            _runningRoutine = null;
            _state = E_TypingState.Idle;
        }

        /// <summary>
        /// Unlike the from-end variant, this hides characters by zeroing vertex alpha and leaves
        /// maxVisibleCharacters at the cap, so the layout stays in place. All glyphs are changed
        /// first and then uploaded with a single vertex color update.
        /// </summary>
        private void ReverseInstant_FromStart(bool invokeStartIfNotAlready = true)
        {
            if (targetTextMesh == null)
            {
                onFinishReverseFromStartWriting?.Invoke();
                _state = E_TypingState.Idle;
                return;
            }

            if (string.IsNullOrWhiteSpace(message))
            {
                targetTextMesh.text = string.Empty;
                targetTextMesh.maxVisibleCharacters = 0;
                targetTextMesh.ForceMeshUpdate();
                onFinishReverseFromStartWriting?.Invoke();
                _state = E_TypingState.Idle;
                return;
            }

            targetTextMesh.text = message;
            targetTextMesh.maxVisibleCharacters = 99999;

            Color c0 = targetTextMesh.color;
            targetTextMesh.color = new Color(c0.r, c0.g, c0.b, 1f);

            targetTextMesh.ForceMeshUpdate();

            if (invokeStartIfNotAlready)
                onStartReverseFromStartWriting?.Invoke();

            // This iterates the laid-out characters from textInfo rather than the raw message, the
            // same way the from-start routines count.
            TMP_TextInfo textInfo = targetTextMesh.textInfo;

            int alreadyErased = invokeStartIfNotAlready ? 0 : _charactersTyped;
            for (int i = 0; i < textInfo.characterCount; i++)
            {
                if (textInfo.characterInfo[i].isVisible)
                    SetCharacterAlpha(i, 0);

                // Because && short-circuits, alreadyErased is decremented only for non-whitespace
                // characters. Events therefore fire for the non-whitespace characters beyond the
                // count already erased.
                if (!char.IsWhiteSpace(textInfo.characterInfo[i].character) && alreadyErased-- <= 0)
                    onCharacterReverseFromStartTyped?.Invoke();
            }

            targetTextMesh.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

            onFinishReverseFromStartWriting?.Invoke();

            _runningRoutine = null;
            _state = E_TypingState.Idle;
        }

        #region Routines (Tiempos y fade se leen dinámicamente)

        /// <summary>
        /// Reveals one message index per step by incrementing maxVisibleCharacters. For example,
        /// "Hi!" with a 0.5 s delay and a 0.1 s step waits one frame and 0.5 s, then reveals H, i
        /// and ! 0.1 s apart, and finishes about 0.8 s after starting.
        /// </summary>
        private IEnumerator WritingRoutine_Dynamic()
        {
            _charactersTyped = 0;
            targetTextMesh.maxVisibleCharacters = 0;

            float delay = GetSafeDelay();
            yield return SetupBeforeWriting(delay, globalAlpha: 1f, hideAllVisibleCharsBeforeFirstFrame: false);

            for (int i = 0; i < message.Length; i++)
            {
                // The step is re-read every character. If it drops to zero mid-run,
                // WriteInstant_Forward finishes the job and fires only the remaining character
                // events.
                float step = GetSafeStep();
                if (step <= 0f)
                {
                    WriteInstant_Forward(invokeStartIfNotAlready: false);
                    yield break;
                }

                targetTextMesh.maxVisibleCharacters++;

                if (!char.IsWhiteSpace(message[i]))
                {
                    _charactersTyped++;
                    // Each event fires as soon as its character appears, before the wait, unlike
                    // the fade routine, which fires after the fade.
                    onCharacterTyped?.Invoke();
                }

                yield return StepWaitDynamic();
            }

            // The cap is reset to the full value once the loop ends, so no later limit is left on
            // the component.
            targetTextMesh.maxVisibleCharacters = 99999;
            targetTextMesh.ForceMeshUpdate();

            onFinishWriting?.Invoke();

            _runningRoutine = null;
            _state = E_TypingState.Idle;
        }

        /// <summary>
        /// Iterates the laid-out characters in textInfo. Visible glyphs fade in over part of each
        /// step, and characters that are not visible (such as spaces) just wait one step.
        /// </summary>
        private IEnumerator WritingRoutineWithFade_Dynamic()
        {
            _charactersTyped = 0;
            float delay = GetSafeDelay();
            yield return SetupBeforeWriting(delay, globalAlpha: 1f, hideAllVisibleCharsBeforeFirstFrame: true);

            TMP_TextInfo textInfo = targetTextMesh.textInfo;
            int characterCount = textInfo.characterCount;

            for (int i = 0; i < characterCount; i++)
            {
                float step = GetSafeStep();
                if (step <= 0f)
                {
                    WriteInstant_Forward(invokeStartIfNotAlready: false);
                    yield break;
                }

                // The fade is limited to the step so it never overruns it. For example, a step of
                // 0.05 with a fade of 0.2 fades in 0.05 s, while a step of 0.1 with a fade of 0.03
                // fades in 0.03 s and then waits 0.07 s.
                float fade = Mathf.Min(GetSafeFade(), step);

                char ch = textInfo.characterInfo[i].character;

                if (textInfo.characterInfo[i].isVisible)
                    yield return FadeCharacterVertexAlpha(i, 0, 255, fade, stepDuration: step);
                else
                    yield return StepWait(step);

                if (!char.IsWhiteSpace(ch))
                {
                    _charactersTyped++;
                    onCharacterTyped?.Invoke();
                }
            }

            onFinishWriting?.Invoke();

            _runningRoutine = null;
            _state = E_TypingState.Idle;
        }

        /// <summary>
        /// Hides characters from the end by lowering maxVisibleCharacters by one per step, firing
        /// an event when the hidden index is not whitespace.
        /// </summary>
        private IEnumerator ReverseWritingRoutine_FromEnd_Dynamic()
        {
            _charactersTyped = 0;
            targetTextMesh.text = message;
            targetTextMesh.ForceMeshUpdate();
            targetTextMesh.maxVisibleCharacters = 99999;

            float delay = GetSafeDelay();
            yield return SetupBeforeWriting(delay, globalAlpha: 1f, hideAllVisibleCharsBeforeFirstFrame: false);

            int total = message.Length;
            // Setting the cap to the exact length, rather than 99999, makes the first decrement
            // hide the last character at once. For example, "abc" starts at 3 and then goes to 2,
            // 1 and 0.
            targetTextMesh.maxVisibleCharacters = total;

            for (int remaining = total; remaining > 0; remaining--)
            {
                float step = GetSafeStep();
                if (step <= 0f)
                {
                    ReverseInstant_FromEnd(invokeStartIfNotAlready: false);
                    yield break;
                }

                int indexRemoved = remaining - 1;

                targetTextMesh.maxVisibleCharacters = remaining - 1;
                targetTextMesh.ForceMeshUpdate();

                if (indexRemoved >= 0 && indexRemoved < message.Length && !char.IsWhiteSpace(message[indexRemoved]))
                {
                    _charactersTyped++;
                    onCharacterReverseTyped?.Invoke();
                }

                yield return StepWaitDynamic();
            }

            onFinishReverseWriting?.Invoke();

            _runningRoutine = null;
            _state = E_TypingState.Idle;
        }

        /// <summary>
        /// Fades each glyph out from last to first, then lowers the cap to that index so the glyph
        /// stays hidden through later mesh rebuilds.
        /// </summary>
        private IEnumerator ReverseWritingRoutineWithFade_FromEnd_Dynamic()
        {
            _charactersTyped = 0;
            targetTextMesh.text = message;
            targetTextMesh.maxVisibleCharacters = 99999;

            float delay = GetSafeDelay();
            yield return SetupBeforeWriting(delay, globalAlpha: 1f, hideAllVisibleCharsBeforeFirstFrame: false);

            targetTextMesh.ForceMeshUpdate();

            TMP_TextInfo textInfo = targetTextMesh.textInfo;
            targetTextMesh.maxVisibleCharacters = 99999;
            targetTextMesh.ForceMeshUpdate();

            for (int i = textInfo.characterCount - 1; i >= 0; i--)
            {
                float step = GetSafeStep();
                if (step <= 0f)
                {
                    ReverseInstant_FromEnd(invokeStartIfNotAlready: false);
                    yield break;
                }

                float fade = Mathf.Min(GetSafeFade(), step);

                if (textInfo.characterInfo[i].isVisible)
                {
                    yield return FadeCharacterVertexAlpha(i, 255, 0, fade, stepDuration: step);

                    // Min keeps the cap from ever growing again while the loop walks downward.
                    targetTextMesh.maxVisibleCharacters = Mathf.Min(targetTextMesh.maxVisibleCharacters, i);
                    targetTextMesh.ForceMeshUpdate();
                }
                else
                {
                    yield return StepWait(step);

                    targetTextMesh.maxVisibleCharacters = Mathf.Min(targetTextMesh.maxVisibleCharacters, i);
                    targetTextMesh.ForceMeshUpdate();
                }

                if (!char.IsWhiteSpace(textInfo.characterInfo[i].character))
                {
                    _charactersTyped++;
                    onCharacterReverseTyped?.Invoke();
                }
            }

            // After the loop the cap is forced to 0 so nothing remains shown.
            targetTextMesh.maxVisibleCharacters = 0;
            targetTextMesh.ForceMeshUpdate();

            onFinishReverseWriting?.Invoke();

            _runningRoutine = null;
            _state = E_TypingState.Idle;
        }

        /// <summary>
        /// Zeroes one glyph's vertex alpha per step from first to last, leaving the cap unchanged
        /// so the remaining text does not shift.
        /// </summary>
        private IEnumerator ReverseWritingRoutine_FromStart_InstantHide_Dynamic()
        {
            _charactersTyped = 0;
            targetTextMesh.text = message;
            targetTextMesh.maxVisibleCharacters = 99999;

            float delay = GetSafeDelay();
            yield return SetupBeforeWriting(delay, globalAlpha: 1f, hideAllVisibleCharsBeforeFirstFrame: false);

            targetTextMesh.ForceMeshUpdate();

            TMP_TextInfo textInfo = targetTextMesh.textInfo;

            for (int i = 0; i < textInfo.characterCount; i++)
            {
                float step = GetSafeStep();
                if (step <= 0f)
                {
                    ReverseInstant_FromStart(invokeStartIfNotAlready: false);
                    yield break;
                }

                if (textInfo.characterInfo[i].isVisible)
                {
                    SetCharacterAlpha(i, 0);
                    targetTextMesh.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
                }

                if (!char.IsWhiteSpace(textInfo.characterInfo[i].character))
                {
                    _charactersTyped++;
                    onCharacterReverseFromStartTyped?.Invoke();
                }

                yield return StepWaitDynamic();
            }

            onFinishReverseFromStartWriting?.Invoke();

            _runningRoutine = null;
            _state = E_TypingState.Idle;
        }

        /// <summary>
        /// Same order as the instant-hide routine, but each visible glyph fades from 255 to 0 over
        /// min(fade, step).
        /// </summary>
        private IEnumerator ReverseWritingRoutine_FromStart_FadeHide_Dynamic()
        {
            _charactersTyped = 0;
            targetTextMesh.text = message;
            targetTextMesh.maxVisibleCharacters = 99999;

            float delay = GetSafeDelay();
            yield return SetupBeforeWriting(delay, globalAlpha: 1f, hideAllVisibleCharsBeforeFirstFrame: false);

            targetTextMesh.ForceMeshUpdate();

            TMP_TextInfo textInfo = targetTextMesh.textInfo;

            for (int i = 0; i < textInfo.characterCount; i++)
            {
                float step = GetSafeStep();
                if (step <= 0f)
                {
                    ReverseInstant_FromStart(invokeStartIfNotAlready: false);
                    yield break;
                }

                float fade = Mathf.Min(GetSafeFade(), step);

                if (textInfo.characterInfo[i].isVisible)
                    yield return FadeCharacterVertexAlpha(i, 255, 0, fade, stepDuration: step);
                else
                    yield return StepWait(step);

                if (!char.IsWhiteSpace(textInfo.characterInfo[i].character))
                {
                    _charactersTyped++;
                    onCharacterReverseFromStartTyped?.Invoke();
                }
            }

            onFinishReverseFromStartWriting?.Invoke();

            _runningRoutine = null;
            _state = E_TypingState.Idle;
        }

        /// <summary>
        /// Applies the global alpha, writes message into the target and optionally makes every
        /// glyph transparent. It then waits one frame, followed by the delay.
        /// </summary>
        private IEnumerator SetupBeforeWriting(float startDelay, float globalAlpha,
            bool hideAllVisibleCharsBeforeFirstFrame)
        {
            if (targetTextMesh == null) yield break;

            float safeDelay = Mathf.Max(0f, startDelay);

            Color c = targetTextMesh.color;
            targetTextMesh.color = new Color(c.r, c.g, c.b, Mathf.Clamp01(globalAlpha));

            targetTextMesh.text = message;

            if (hideAllVisibleCharsBeforeFirstFrame)
                targetTextMesh.maxVisibleCharacters = 99999;

            targetTextMesh.ForceMeshUpdate();

            // The forward fade routine passes true here so the reassigned text stays transparent
            // until each glyph fades in.
            if (hideAllVisibleCharsBeforeFirstFrame)
            {
                SetAllVisibleCharactersAlpha(0);
                targetTextMesh.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
            }

            // This one-frame wait happens even with zero delay, so the first character changes no
            // earlier than the next frame.
            yield return null;

            if (safeDelay > 0f)
                yield return new WaitForSeconds(safeDelay);
        }

        /// <summary>
        /// Runs synchronously before the start event so the target is already hidden. The no-fade
        /// path hides through the cap, while the fade path lays out every glyph and zeroes its
        /// vertex alpha.
        /// </summary>
        private void PrepareForwardStart_InvisibleImmediate(bool useFade)
        {
            if (targetTextMesh == null) return;

            Color c0 = targetTextMesh.color;
            // The color is written only when its alpha is not already 1, which avoids a needless
            // assignment.
            if (!Mathf.Approximately(c0.a, 1f))
                targetTextMesh.color = new Color(c0.r, c0.g, c0.b, 1f);

            targetTextMesh.text = message;

            if (!useFade)
            {
                targetTextMesh.maxVisibleCharacters = 0;
                targetTextMesh.ForceMeshUpdate();
                return;
            }

            targetTextMesh.maxVisibleCharacters = 99999;
            targetTextMesh.ForceMeshUpdate();
            SetAllVisibleCharactersAlpha(0);
            targetTextMesh.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
        }

        /// <summary>
        /// The step is read when the wait begins. A zero step still yields one frame rather than
        /// returning at once.
        /// </summary>
        private IEnumerator StepWaitDynamic()
        {
            float step = GetSafeStep();
            if (step <= 0f)
            {
                yield return null;
                yield break;
            }

            yield return new WaitForSeconds(step);
        }

        /// <summary>
        /// Waits a fixed duration. Zero or a negative still costs one frame.
        /// </summary>
        private IEnumerator StepWait(float seconds)
        {
            if (seconds <= 0f)
            {
                yield return null;
                yield break;
            }

            yield return new WaitForSeconds(seconds);
        }

        /// <summary>
        /// Out-of-range or invisible characters still wait the full step, so the timing per
        /// character is unchanged.
        /// </summary>
        private IEnumerator FadeCharacterVertexAlpha(int indexCharacter, byte from, byte to, float fadeDuration,
            float stepDuration)
        {
            if (targetTextMesh == null)
            {
                yield return StepWait(stepDuration);
                yield break;
            }

            TMP_TextInfo textInfo = targetTextMesh.textInfo;

            if (indexCharacter < 0 || indexCharacter >= textInfo.characterCount)
            {
                yield return StepWait(stepDuration);
                yield break;
            }

            TMP_CharacterInfo ch = textInfo.characterInfo[indexCharacter];
            if (!ch.isVisible)
            {
                yield return StepWait(stepDuration);
                yield break;
            }

            // The material index selects the sub-mesh, and vertexIndex is the first of the glyph
            // quad's four vertices.
            int meshIndex = ch.materialReferenceIndex;
            int vertexIndex = ch.vertexIndex;

            float fadeT = Mathf.Max(0f, fadeDuration);
            float step = Mathf.Max(0f, stepDuration);

            // A zero step jumps straight to the target alpha with no wait at all.
            if (step <= 0f)
            {
                SetVertexAlpha(in textInfo.meshInfo, meshIndex, vertexIndex, to);
                targetTextMesh.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
                yield break;
            }

            // A zero fade sets the target alpha immediately and then spends the whole step
            // waiting.
            if (Mathf.Approximately(fadeT, 0f))
            {
                SetVertexAlpha(in textInfo.meshInfo, meshIndex, vertexIndex, to);
                targetTextMesh.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
                yield return StepWait(step);
                yield break;
            }

            float t = 0f;

            // The fade is driven by frames. For example, going from 0 to 255 over 0.2 s, at t =
            // 0.1 s p is 0.5, the lerp gives 127.5 and RoundToInt gives 128.
            while (t < fadeT)
            {
                yield return null;

                t += Time.deltaTime;
                float p = Mathf.Clamp01(t / fadeT);
                byte a = (byte)Mathf.RoundToInt(Mathf.Lerp(from, to, p));

                SetVertexAlpha(in textInfo.meshInfo, meshIndex, vertexIndex, a);
                targetTextMesh.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
            }

            // This final set guarantees the exact target alpha after rounding or a loop that ends
            // early.
            SetVertexAlpha(in textInfo.meshInfo, meshIndex, vertexIndex, to);
            targetTextMesh.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

            // Only the planned fade time is subtracted, so any overshoot from the last frame is
            // not made up.
            float remaining = step - fadeT;
            if (remaining > 0f)
                yield return StepWait(remaining);
        }

        /// <summary>
        /// Rebuilds the mesh first so textInfo matches the current text. Callers must then call
        /// UpdateVertexData to upload the changes.
        /// </summary>
        private void SetAllVisibleCharactersAlpha(byte alpha)
        {
            if (targetTextMesh == null) return;

            targetTextMesh.ForceMeshUpdate();
            TMP_TextInfo textInfo = targetTextMesh.textInfo;

            for (int i = 0; i < textInfo.characterCount; i++)
            {
                TMP_CharacterInfo ch = textInfo.characterInfo[i];
                if (!ch.isVisible) continue;

                int meshIndex = ch.materialReferenceIndex;
                int vertexIndex = ch.vertexIndex;

                SetVertexAlpha(in textInfo.meshInfo, meshIndex, vertexIndex, alpha);
            }
        }

        /// <summary>
        /// Writes alpha into the four vertices of one glyph quad in the cached colors32 array,
        /// skipping bad indexes without error. Nothing shows until UpdateVertexData uploads the
        /// colors.
        /// </summary>
        private void SetVertexAlpha(in TMP_MeshInfo[] meshInfo, int meshIndex, int vertexIndex, byte alpha)
        {
            if (meshInfo == null) return;
            if (meshIndex < 0 || meshIndex >= meshInfo.Length) return;

            Color32[] colors = meshInfo[meshIndex].colors32;
            if (colors == null) return;
            if (colors.Length < vertexIndex + 4) return;

            colors[vertexIndex + 0].a = alpha;
            colors[vertexIndex + 1].a = alpha;
            colors[vertexIndex + 2].a = alpha;
            colors[vertexIndex + 3].a = alpha;
        }

        /// <summary>
        /// Uses textInfo as it was last generated without rebuilding it. The caller uploads the
        /// change with UpdateVertexData.
        /// </summary>
        private void SetCharacterAlpha(int indexCharacter, byte alpha)
        {
            if (targetTextMesh == null) return;

            TMP_TextInfo textInfo = targetTextMesh.textInfo;

            if (indexCharacter < 0 || indexCharacter >= textInfo.characterCount)
                return;

            TMP_CharacterInfo info = textInfo.characterInfo[indexCharacter];
            if (!info.isVisible)
                return;

            int meshIndex = info.materialReferenceIndex;
            int vertexIndex = info.vertexIndex;

            SetVertexAlpha(in textInfo.meshInfo, meshIndex, vertexIndex, alpha);
        }

        #endregion

        #endregion
    }
}
