/*
 * Runs a visual novel from a project asset. At start it indexes each block database by id, picks a
 * start chapter and walks a graph of node references. JumpTo dispatches each node by block type.
 * Dialogue and choice blocks stop and wait for the next button or a panel callback. Condition,
 * set-flag and modify-int blocks act at once and jump on within the same call. Flags and int
 * variables sit in two dictionaries shared by conditions, choice gating and the public accessors,
 * and the next button advances from the stored current node.
 */
using System.Collections.Generic;
using TMPro;
using TALLELIX.UIModule.TextTyperSystem;
using UnityEngine;
using UnityEngine.UI;

namespace TALLELIX.GameplaySystems.VisualNovel
{
    [DisallowMultipleComponent]
    public sealed class Mn_VNRuntimeManager : MonoBehaviour
    {
        /// <summary>
        /// The project supplies every database read by BuildCaches and TryResolveStartChapter;
        /// TryStart stops with an error when it is null.
        /// </summary>
        [Header("Project")]
        [SerializeField] private SO_VNProject project;
        [SerializeField] private bool autoStart = true;

        /// <summary>
        /// When blank or not found in the chapter database, TryResolveStartChapter falls back to
        /// the chapter with the lowest order.
        /// </summary>
        [SerializeField] private string startChapterId;

        [Header("UI - Visuals")]
        [SerializeField] private Image backgroundImage;
        [SerializeField] private Image leftPortrait;
        [SerializeField] private Image rightPortrait;

        [Header("UI - Text")]
        [SerializeField] private TextMeshProUGUI speakerNameText;
        [SerializeField] private Mn_TextTyperComponent textTyper;

        [Header("Choices")]
        [SerializeField] private Mn_VNChoicePanel choicePanel;

        [Header("Next")]
        [SerializeField] private Button nextButton;

        /// <summary>
        /// Lookup tables filled by BuildCaches, one per database; the numbers are only initial
        /// capacities, not limits.
        /// </summary>
        private readonly Dictionary<string, S_VNCharacter> characterById = new(128);
        private readonly Dictionary<string, S_VNBackground> backgroundById = new(128);
        private readonly Dictionary<string, S_VNDialogueBlock> dialogueById = new(512);
        private readonly Dictionary<string, S_VNChoiceBlock> choiceById = new(256);
        private readonly Dictionary<string, S_VNConditionBlock> conditionById = new(256);
        private readonly Dictionary<string, S_VNSetFlagBlock> setFlagById = new(256);
        private readonly Dictionary<string, S_VNModifyIntBlock> modifyIntById = new(256);

        /// <summary>
        /// Flags are never cleared by BuildCaches, so they keep their values across restarts, while
        /// int variables are reset to project defaults.
        /// </summary>
        private readonly Dictionary<string, bool> flags = new(128);
        private readonly Dictionary<string, int> intVariables = new(128);

        /// <summary>
        /// Last node handed to JumpTo; OnNextPressed reads it to decide whether and where to
        /// advance.
        /// </summary>
        private S_VNNodeRef current;

        private void Awake()
        {
            if (nextButton != null)
            {
                // Clearing first leaves OnNextPressed as the button's only listener, including any
                // listener wired in the inspector.
                nextButton.onClick.RemoveAllListeners();
                nextButton.onClick.AddListener(OnNextPressed);
            }
        }

        private void OnEnable()
        {
            // Runs on every enable, so re-enabling the component rebuilds the caches, resets int
            // variables and restarts from the start chapter.
            if (autoStart) TryStart();
        }

        /// <summary>
        /// The order matters: references must validate before caches are built, and caches must
        /// exist before JumpTo can resolve any node id.
        /// </summary>
        public void TryStart()
        {
            if (!ValidateRefs()) return;

            BuildCaches();

            if (!TryResolveStartChapter(out var chapter))
                return;

            if (!chapter.startNode.IsValid)
            {
                Log($"Chapter '{chapter.id}' has no start node.", true);
                return;
            }

            JumpTo(chapter.startNode);
        }

        public void SetFlag(string key, bool value)
        {
            if (string.IsNullOrWhiteSpace(key)) return;
            flags[key] = value;
        }

        /// <summary>
        /// A missing or blank key reads as false, so flags that were never set behave like false in
        /// conditions and choice gating.
        /// </summary>
        public bool GetFlag(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return false;
            return flags.TryGetValue(key, out var v) && v;
        }

        /// <summary>
        /// A missing or blank key reads as 0, the same value AddToInt starts from.
        /// </summary>
        public int GetInt(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return 0;
            return intVariables.TryGetValue(key, out var v) ? v : 0;
        }

        public void SetInt(string key, int value)
        {
            if (string.IsNullOrWhiteSpace(key)) return;
            intVariables[key] = value;
        }

        public void AddToInt(string key, int delta)
        {
            if (string.IsNullOrWhiteSpace(key)) return;
            // A key with no entry starts from 0, so AddToInt("x", 5) on a fresh key stores 5.
            var cur = GetInt(key);
            intVariables[key] = cur + delta;
        }

        private void JumpTo(S_VNNodeRef node)
        {
            if (!node.IsValid)
            {
                Log("JumpTo invalid node.", true);
                return;
            }

            // Current is set before the id lookup, so a node whose id is not found still becomes
            // current and leaves the next button with nothing to advance to.
            current = node;
            // Any open choice panel is hidden on every jump, so selecting an option closes the
            // panel before the next block plays.
            choicePanel?.Hide();

            // A type value with no matching case does nothing and leaves the screen as it was.
            switch (node.type)
            {
                case E_VNBlockType.Dialogue:
                    if (!dialogueById.TryGetValue(node.id, out var d)) { Log($"Dialogue '{node.id}' not found.", true); return; }
                    PlayDialogue(d);
                    break;

                case E_VNBlockType.Choice:
                    if (!choiceById.TryGetValue(node.id, out var c)) { Log($"Choice '{node.id}' not found.", true); return; }
                    PlayChoice(c);
                    break;

                case E_VNBlockType.Condition:
                    if (!conditionById.TryGetValue(node.id, out var cond)) { Log($"Condition '{node.id}' not found.", true); return; }
                    PlayCondition(cond);
                    break;

                case E_VNBlockType.SetFlag:
                    if (!setFlagById.TryGetValue(node.id, out var sf)) { Log($"SetFlag '{node.id}' not found.", true); return; }
                    PlaySetFlag(sf);
                    break;

                case E_VNBlockType.ModifyInt:
                    if (!modifyIntById.TryGetValue(node.id, out var mi)) { Log($"ModifyInt '{node.id}' not found.", true); return; }
                    PlayModifyInt(mi);
                    break;
            }
        }

        private void PlayDialogue(S_VNDialogueBlock d)
        {
            ApplyBackground(d.backgroundId);
            ApplyPortrait(leftPortrait, d.leftCharacterId);
            ApplyPortrait(rightPortrait, d.rightCharacterId);
            // Called after both portraits are applied, so the alpha change lands on the newly
            // assigned images.
            ApplySpeakerHighlight(d.speakerOnLeft);

            if (speakerNameText != null)
                speakerNameText.text = ResolveCharacterName(d.speakerCharacterId);

            VN_SetTextAndStartWrite(d.dialogue);

            // The next button is visible only when the dialogue has a valid next node, which makes
            // a dialogue with no next a visible end point.
            if (nextButton != null)
                nextButton.gameObject.SetActive(d.next.IsValid);
        }

        private void PlayChoice(S_VNChoiceBlock c)
        {
            // Hidden because choice blocks advance only through OnChoiceSelected, never through
            // the next button.
            if (nextButton != null)
                nextButton.gameObject.SetActive(false);

            VN_SetTextAndStartWrite(c.prompt);

            // With no options the prompt is still typed, but no panel is shown, so the story
            // stalls here.
            if (c.options == null || c.options.Count == 0)
            {
                Log($"Choice '{c.id}' has 0 options.", true);
                return;
            }

            var filtered = new List<S_VNChoiceOption>(c.options.Count);

            for (int i = 0; i < c.options.Count; i++)
            {
                var opt = c.options[i];

                // An option with a flag is shown only when the flag value, flipped by invertFlag,
                // is true; for example, an unset flag with invertFlag true reads false, flips to
                // true and keeps the option.
                if (!string.IsNullOrWhiteSpace(opt.requiredFlag))
                {
                    var v = GetFlag(opt.requiredFlag);
                    if (opt.invertFlag) v = !v;
                    if (!v) continue;
                }

                filtered.Add(opt);
            }

            // Show is still called when every option was filtered out, so the panel receives an
            // empty list.
            choicePanel?.Show(filtered, OnChoiceSelected);
        }

        private void PlayCondition(S_VNConditionBlock c)
        {
            // Starts false, so an operator with no case below takes the nextIfFalse branch.
            bool ok = false;

            switch (c.op)
            {
                case E_VNConditionOperator.FlagIsTrue: ok = GetFlag(c.flagKey); break;
                case E_VNConditionOperator.FlagIsFalse: ok = !GetFlag(c.flagKey); break;

                // Int operators compare the stored value on the left with compareValue on the
                // right; a variable at 3 with IntGreaterOrEqual and compareValue 3 is true.
                case E_VNConditionOperator.IntEqual: ok = (GetInt(c.variableKey) == c.compareValue); break;
                case E_VNConditionOperator.IntNotEqual: ok = (GetInt(c.variableKey) != c.compareValue); break;
                case E_VNConditionOperator.IntGreaterThan: ok = (GetInt(c.variableKey) > c.compareValue); break;
                case E_VNConditionOperator.IntGreaterOrEqual: ok = (GetInt(c.variableKey) >= c.compareValue); break;
                case E_VNConditionOperator.IntLessThan: ok = (GetInt(c.variableKey) < c.compareValue); break;
                case E_VNConditionOperator.IntLessOrEqual: ok = (GetInt(c.variableKey) <= c.compareValue); break;
            }

            var next = ok ? c.nextIfTrue : c.nextIfFalse;
            if (!next.IsValid)
            {
                Log($"Condition '{c.id}' evaluated but next is invalid. result={ok}", true);
                return;
            }

            // This jump happens in the same call, so a run of logic blocks recurses through JumpTo
            // until it reaches a dialogue or choice.
            JumpTo(next);
        }

        private void PlaySetFlag(S_VNSetFlagBlock s)
        {
            // The flag is written even when next is invalid, so the change persists although the
            // story stops here.
            SetFlag(s.flagKey, s.setToValue);
            if (!s.next.IsValid) { Log($"SetFlag '{s.id}' has no next.", true); return; }
            JumpTo(s.next);
        }

        private void PlayModifyInt(S_VNModifyIntBlock m)
        {
            // As with set-flag, the variable changes before next is checked.
            AddToInt(m.variableKey, m.delta);
            if (!m.next.IsValid) { Log($"ModifyInt '{m.id}' has no next.", true); return; }
            JumpTo(m.next);
        }

        private void OnChoiceSelected(S_VNChoiceOption opt)
        {
            if (!opt.next.IsValid)
            {
                Log("Choice option has invalid next.", true);
                return;
            }
            JumpTo(opt.next);
        }

        private void OnNextPressed()
        {
            if (!current.IsValid) return;
            // Only dialogue nodes advance on the button; during a choice the press is ignored.
            if (current.type != E_VNBlockType.Dialogue) return;

            // If typing, force finish:
            if (textTyper != null && textTyper.IsTyping())
            {
                // The first press while text is still typing finishes the text: the per-character
                // time drops to zero, then the earlier positive value is restored for later lines,
                // and the press returns without advancing. A second press moves on.
                var old = textTyper.GetTimePerCharacter();
                textTyper.SetTimePerCharacter_ApplyNow(0f);
                if (old > 0f) textTyper.SetTimePerCharacter(old, false, false);
                return;
            }

            // The dialogue is looked up again by the current id, since only the node reference is
            // stored.
            if (!dialogueById.TryGetValue(current.id, out var d)) return;
            if (!d.next.IsValid) return;

            JumpTo(d.next);
        }

        private void ApplyBackground(string backgroundId)
        {
            if (backgroundImage == null) return;

            // A blank id, an unknown id or a background with no sprite all hide the image and
            // clear its sprite instead of showing a stale one.
            if (string.IsNullOrWhiteSpace(backgroundId) ||
                !backgroundById.TryGetValue(backgroundId, out var bg) ||
                bg.sprite == null)
            {
                backgroundImage.enabled = false;
                backgroundImage.sprite = null;
                return;
            }

            backgroundImage.sprite = bg.sprite;
            backgroundImage.enabled = true;
        }

        private void ApplyPortrait(Image img, string characterId)
        {
            if (img == null) return;

            // Same rule as ApplyBackground: a blank or unknown character, or one without a
            // portrait, hides that side.
            if (string.IsNullOrWhiteSpace(characterId) ||
                !characterById.TryGetValue(characterId, out var c) ||
                c.portrait == null)
            {
                img.enabled = false;
                img.sprite = null;
                return;
            }

            img.sprite = c.portrait;
            img.enabled = true;
        }

        private void ApplySpeakerHighlight(bool speakerOnLeft)
        {
            // Skips when either portrait image is missing, since the highlight changes both sides
            // together.
            if (leftPortrait == null || rightPortrait == null) return;

            // The speaker's portrait keeps full alpha and the other is dimmed to 0.6; only alpha
            // changes, so each image's tint is kept.
            float leftA = speakerOnLeft ? 1f : 0.6f;
            float rightA = speakerOnLeft ? 0.6f : 1f;

            var lc = leftPortrait.color; lc.a = leftA; leftPortrait.color = lc;
            var rc = rightPortrait.color; rc.a = rightA; rightPortrait.color = rc;
        }

        private string ResolveCharacterName(string characterId)
        {
            // Falls back step by step: a blank id gives an empty name, an unknown id or a blank
            // display name shows the raw id itself.
            if (string.IsNullOrWhiteSpace(characterId)) return "";
            if (characterById.TryGetValue(characterId, out var c))
                return string.IsNullOrWhiteSpace(c.displayName) ? characterId : c.displayName;
            return characterId;
        }

        private void BuildCaches()
        {
            characterById.Clear();
            backgroundById.Clear();
            dialogueById.Clear();
            choiceById.Clear();
            conditionById.Clear();
            setFlagById.Clear();
            modifyIntById.Clear();
            // Only int variables are reset here; the flag dictionary is left untouched.
            intVariables.Clear();

            // Init variables
            if (project.variables != null)
            {
                for (int i = 0; i < project.variables.Count; i++)
                {
                    var v = project.variables[i];
                    // Only Int-typed definitions with an id seed values; Bool definitions are
                    // skipped, so their flags read false until a block or SetFlag sets them.
                    if (v.type == E_VNVariableType.Int && !string.IsNullOrWhiteSpace(v.id))
                        intVariables[v.id] = v.defaultIntValue;
                }
            }

            // Each database follows the same pattern: skip null elements, take the element's info,
            // stamp it with the element's id, and store it only if that id is not blank. A later
            // duplicate id overwrites an earlier one.
            var chars = project.characters.GetElements();
            if (chars != null)
            {
                for (int i = 0; i < chars.Count; i++)
                {
                    var e = chars[i];
                    if (e == null) continue;
                    var data = e.GetInfo();
                    data.id = e.Getid();
                    if (!string.IsNullOrWhiteSpace(data.id))
                        characterById[data.id] = data;
                }
            }

            var bgs = project.backgrounds.GetElements();
            if (bgs != null)
            {
                for (int i = 0; i < bgs.Count; i++)
                {
                    var e = bgs[i];
                    if (e == null) continue;
                    var data = e.GetInfo();
                    data.id = e.Getid();
                    if (!string.IsNullOrWhiteSpace(data.id))
                        backgroundById[data.id] = data;
                }
            }

            var dials = project.dialogues.GetElements();
            if (dials != null)
            {
                for (int i = 0; i < dials.Count; i++)
                {
                    var e = dials[i];
                    if (e == null) continue;
                    var data = e.GetInfo();
                    data.id = e.Getid();
                    if (!string.IsNullOrWhiteSpace(data.id))
                        dialogueById[data.id] = data;
                }
            }

            var choices = project.choices.GetElements();
            if (choices != null)
            {
                for (int i = 0; i < choices.Count; i++)
                {
                    var e = choices[i];
                    if (e == null) continue;
                    var data = e.GetInfo();
                    data.id = e.Getid();
                    // An options list that is null becomes empty so later reads of Count do not
                    // need a null check.
                    if (data.options == null) data.options = new List<S_VNChoiceOption>();
                    if (!string.IsNullOrWhiteSpace(data.id))
                        choiceById[data.id] = data;
                }
            }

            var conds = project.conditions.GetElements();
            if (conds != null)
            {
                for (int i = 0; i < conds.Count; i++)
                {
                    var e = conds[i];
                    if (e == null) continue;
                    var data = e.GetInfo();
                    data.id = e.Getid();
                    if (!string.IsNullOrWhiteSpace(data.id))
                        conditionById[data.id] = data;
                }
            }

            // SetFlag databases (optional)
            if (project.setFlags != null)
            {
                var list = project.setFlags.GetElements();
                if (list != null)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        var e = list[i];
                        if (e == null) continue;
                        var data = e.GetInfo();
                        data.id = e.Getid();
                        if (!string.IsNullOrWhiteSpace(data.id))
                            setFlagById[data.id] = data;
                    }
                }
            }

            if (project.modifyInts != null)
            {
                var list = project.modifyInts.GetElements();
                if (list != null)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        var e = list[i];
                        if (e == null) continue;
                        var data = e.GetInfo();
                        data.id = e.Getid();
                        if (!string.IsNullOrWhiteSpace(data.id))
                            modifyIntById[data.id] = data;
                    }
                }
            }

            // Goes through Log as non-error, so it only appears when the project has verbose logs
            // on.
            Log($"Caches built: chars={characterById.Count}, bg={backgroundById.Count}, d={dialogueById.Count}, c={choiceById.Count}, cond={conditionById.Count}, sf={setFlagById.Count}, mi={modifyIntById.Count}", false);
        }

        private bool TryResolveStartChapter(out S_VNChapter chapter)
        {
            chapter = default;

            var chapters = project.chapters.GetElements();
            if (chapters == null || chapters.Count == 0)
            {
                Log("No chapters in database.", true);
                return false;
            }

            // An explicit start id wins only when the lookup reports success and returns a
            // non-null element; otherwise the search below runs.
            if (!string.IsNullOrWhiteSpace(startChapterId))
            {
                var t = project.chapters.GetElement(startChapterId);
                if (t.Item1 && t.Item2 != null)
                {
                    chapter = t.Item2.GetInfo();
                    chapter.id = startChapterId;
                    return true;
                }
            }

            // Default: lowest order
            bool found = false;
            int bestOrder = int.MaxValue;

            for (int i = 0; i < chapters.Count; i++)
            {
                var e = chapters[i];
                if (e == null) continue;
                var data = e.GetInfo();
                data.id = e.Getid();

                // The strict less-than keeps the first chapter met among equal orders; orders 2,
                // 0, 0 select the second chapter in the list.
                if (!found || data.order < bestOrder)
                {
                    found = true;
                    bestOrder = data.order;
                    chapter = data;
                }
            }

            // Reached only when every chapter element is null.
            if (!found)
            {
                Log("Could not resolve start chapter.", true);
                return false;
            }

            return true;
        }

        private bool ValidateRefs()
        {
            if (project == null)
            {
                Debug.LogError("[VN] Project is null.", this);
                return false;
            }

            // These six databases are required because BuildCaches and TryResolveStartChapter use
            // them without null checks.
            if (project.chapters == null || project.characters == null || project.backgrounds == null ||
                project.dialogues == null || project.choices == null || project.conditions == null)
            {
                Debug.LogError("[VN] Project missing one or more databases (chapters/characters/backgrounds/dialogues/choices/conditions).", this);
                return false;
            }

            // Optional DBs:
            if (project.setFlags == null || project.modifyInts == null)
            {
                Debug.LogWarning("[VN] setFlags or modifyInts database is null. Create and assign them in SO_VNProject to use Set Flag / Modify Int blocks.", this);
            }

            // The text typer is required even though later calls check it for null.
            if (textTyper == null)
            {
                Debug.LogError("[VN] Mn_TextTyperComponent is null.", this);
                return false;
            }

            return true;
        }

        private void Log(string msg, bool error)
        {
            // Errors always print; other messages print only when the project exists and has
            // verbose logs on.
            if (!error && project != null && !project.verboseLogs) return;

            if (error) Debug.LogError("[VN] " + msg, this);
            else Debug.Log("[VN] " + msg, this);
        }

        private void VN_SetTextAndStartWrite(string msg)
        {
            if (textTyper == null) return;
            // A null message becomes empty text, so the typer always gets a string before typing
            // starts.
            textTyper.SetMessage_NoRestart(msg ?? "");
            textTyper.StartWrite();
        }
    }
}
