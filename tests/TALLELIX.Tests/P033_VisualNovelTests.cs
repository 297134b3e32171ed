/*
 * Runs a visual novel project through its runtime manager and checks each step on the UI. The
 * project's databases hold chapters, characters, backgrounds, dialogue, choice, set-flag,
 * modify-int and condition blocks, linked by S_VNNodeRef type and id. The manager shows speaker,
 * portraits and background, feeds lines to a text typer, and turns choice options into buttons
 * under a root. A next button finishes typing or advances. A second TryStart replays the story to
 * show which state carries over between runs.
 */
using System.Collections.Generic;
using System.Linq;
using TALLELIX.GameplaySystems.VisualNovel;
using TALLELIX.UIModule.TextTyperSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace TALLELIX.Tests
{
    public class P033_VisualNovelTests : EngineTest
    {
        /// <summary>
        /// A node reference pairs a block type with an id, and a block is found only when both
        /// match.
        /// </summary>
        static S_VNNodeRef To(E_VNBlockType type, string id) => new S_VNNodeRef { type = type, id = id };
        static T Db<T>() where T : ScriptableObject => ScriptableObject.CreateInstance<T>();
        /// <summary>
        /// The click goes through IPointerClickHandler, the same path a pointer click takes, so the
        /// button's listeners run.
        /// </summary>
        static void Click(Button b) => ((IPointerClickHandler)b).OnPointerClick(new PointerEventData(null));

        [Fact]
        public void AProjectRuns_ThroughDialogueChoiceFlagIntAndConditions_ToItsEnd()
        {
            // Naming each texture lets the assertions tell the shown sprites apart by name.
            Sprite S(string n) => Sprite.Create(new Texture2D(1, 1) { name = n }, new Rect(0, 0, 1, 1), Vector2.zero);
            var p = Db<SO_VNProject>();
            p.chapters = Db<SO_VNChapterDatabase>(); p.characters = Db<SO_VNCharacterDatabase>(); p.backgrounds = Db<SO_VNBackgroundDatabase>();
            p.dialogues = Db<SO_VNDialogueDatabase>(); p.choices = Db<SO_VNChoiceDatabase>(); p.conditions = Db<SO_VNConditionDatabase>();
            p.setFlags = Db<SO_VNSetFlagDatabase>(); p.modifyInts = Db<SO_VNModifyIntDatabase>();
            // trust starts at 1 on every run.
            p.variables.Add(new S_VNVariableDef { id = "trust", type = E_VNVariableType.Int, defaultIntValue = 1 });
            // "late" is added first but has order 2, so the run must begin from ch1 and its
            // "hello" node.
            p.chapters.AddElement("late", new S_VNChapter { order = 2, startNode = To(E_VNBlockType.Dialogue, "bad") });
            p.chapters.AddElement("ch1", new S_VNChapter { order = 1, startNode = To(E_VNBlockType.Dialogue, "hello") });
            p.characters.AddElement("hero", new S_VNCharacter { displayName = "Hero", portrait = S("hero") });
            p.characters.AddElement("mentor", new S_VNCharacter { portrait = S("mentor") });
            p.backgrounds.AddElement("forest", new S_VNBackground { sprite = S("forest") });
            p.dialogues.AddElement("hello", new S_VNDialogueBlock { speakerCharacterId = "hero", leftCharacterId = "hero", rightCharacterId = "mentor",
                speakerOnLeft = true, backgroundId = "forest", dialogue = "Hello there", next = To(E_VNBlockType.Choice, "help?") });
            p.choices.AddElement("help?", new S_VNChoiceBlock { prompt = "Help?", options = new List<S_VNChoiceOption> {
                new S_VNChoiceOption { text = "Yes", next = To(E_VNBlockType.SetFlag, "helped") },
                new S_VNChoiceOption { text = "No", next = To(E_VNBlockType.ModifyInt, "distrust") },
                new S_VNChoiceOption { text = "Again", requiredFlag = "helped", next = To(E_VNBlockType.Dialogue, "good") } } });
            p.setFlags.AddElement("helped", new S_VNSetFlagBlock { flagKey = "helped", setToValue = true, next = To(E_VNBlockType.ModifyInt, "trust+5") });
            p.modifyInts.AddElement("trust+5", new S_VNModifyIntBlock { variableKey = "trust", delta = 5, next = To(E_VNBlockType.Condition, "trusted?") });
            p.modifyInts.AddElement("distrust", new S_VNModifyIntBlock { variableKey = "trust", delta = -1, next = To(E_VNBlockType.Condition, "trusted?") });
            // trusted? needs trust of at least 6: the Yes branch gives 1 + 5 = 6 and passes, while
            // the No branch gives 1 - 1 = 0 and goes to "bad".
            p.conditions.AddElement("trusted?", new S_VNConditionBlock { op = E_VNConditionOperator.IntGreaterOrEqual, variableKey = "trust", compareValue = 6,
                nextIfTrue = To(E_VNBlockType.Condition, "helped?"), nextIfFalse = To(E_VNBlockType.Dialogue, "bad") });
            p.conditions.AddElement("helped?", new S_VNConditionBlock { op = E_VNConditionOperator.FlagIsTrue, flagKey = "helped",
                nextIfTrue = To(E_VNBlockType.Dialogue, "good"), nextIfFalse = To(E_VNBlockType.Dialogue, "bad") });
            // "good" and "bad" have no next node, so each one ends the story.
            p.dialogues.AddElement("good", new S_VNDialogueBlock { speakerCharacterId = "mentor", leftCharacterId = "hero", rightCharacterId = "mentor", dialogue = "Thanks" });
            p.dialogues.AddElement("bad", new S_VNDialogueBlock { speakerCharacterId = "mentor", dialogue = "Pity" });

            Image I(string n) { var i = Host.Add<Image>(n); i.gameObject.SetActive(true); return i; }
            var (background, left, right) = (I("bg"), I("left"), I("right"));
            var speaker = Host.Add<TextMeshProUGUI>("speaker");
            var line = Host.Add<TextMeshProUGUI>("line");
            // At 0.05 seconds per character the line is still typing a few frames in, and
            // playOnStart is off so the manager starts it.
            var typer = Host.Add<Mn_TextTyperComponent>().Set("targetTextMesh", line).Set("playOnStart", false)
                .Set("writingSettings", new S_WritingSettings { timePerCharacter = 0.05f });
            var root = Host.Add<RectTransform>("choices");
            var prefab = Host.Add<Button>("option");
            Host.Add<TextMeshProUGUI>("label", prefab.transform);
            // The panel creates a copy of the prefab under root for each visible option.
            var panel = Host.Add<Mn_VNChoicePanel>().Set("root", root).Set("buttonPrefab", prefab);
            var next = Host.Add<Button>("next");
            foreach (var c in new Component[] { speaker, line, typer, root, prefab, prefab.transform.GetChild(0), panel, next }) c.gameObject.SetActive(true);
            var vn = Host.Add<Mn_VNRuntimeManager>().Set("project", p).Set("backgroundImage", background).Set("leftPortrait", left)
                .Set("rightPortrait", right).Set("speakerNameText", speaker).Set("textTyper", typer).Set("choicePanel", panel).Set("nextButton", next);
            vn.gameObject.SetActive(true);

            // The speaker name uses Hero's display name, and the portraits follow the left and
            // right character ids.
            Assert.Equal(("Hero", "forest", "hero", "mentor"), (speaker.text, background.sprite.texture.name, left.sprite.texture.name, right.sprite.texture.name));
            // The speaker is on the left at full alpha, while the other portrait is dimmed to 0.6.
            Assert.Equal((1f, 0.6f), (left.color.a, right.color.a));
            EngineLoop.Run(3);
            Assert.True(typer.IsTyping() && line.maxVisibleCharacters < "Hello there".Length);
            Click(next);                                // finishes the line at once
            EngineLoop.Run(2);
            Assert.True(!typer.IsTyping() && line.maxVisibleCharacters >= "Hello there".Length);

            // With the line finished, next advances to the choice block.
            Click(next);
            string[] Options() => root.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray();
            Assert.Equal(new[] { "Yes", "No" }, Options());
            // The next button is hidden while options are offered.
            Assert.False(next.gameObject.activeSelf);
            Click(root.GetChild(0).GetComponent<Button>());
            // "Yes" sets the flag, raises trust to 6, passes both conditions and reaches "good".
            Assert.Equal((true, 6), (vn.GetFlag("helped"), vn.GetInt("trust")));
            // mentor has no display name, so the speaker text shows its id.
            Assert.Equal(("mentor", "Thanks", false), (speaker.text, typer.GetMessage(), next.gameObject.activeSelf));
            // The choice root is hidden again once a choice is made.
            Assert.False(root.gameObject.activeSelf);

            EngineLoop.Step();
            vn.TryStart();                              // flags carry over, ints start again from their defaults
            EngineLoop.RunUntil(() => !typer.IsTyping(), 100);
            Click(next);
            // The flag kept from the first run now reveals "Again".
            Assert.Equal(new[] { "Yes", "No", "Again" }, Options());
            Click(root.GetChild(1).GetComponent<Button>());
            // trust restarts at 1 and "No" lowers it to 0, so trusted? fails and the story ends on
            // "Pity".
            Assert.Equal((0, "Pity"), (vn.GetInt("trust"), typer.GetMessage()));
            // "bad" names no characters and no background, so all three images are disabled.
            Assert.False(left.enabled || right.enabled || background.enabled);
        }
    }
}
