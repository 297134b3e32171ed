/*
 * Drives the on-screen keyboard with simulated pointer clicks. It checks what reaches the selected
 * input field, the caps states and key labels, the press feedback on one key, the prefab chosen by
 * screen ratio, and how the WebGL mobile field submits. Build assembles the keyboard, its keys and
 * a selected field. Key creates each key with a label and records both in the keys and labels
 * dictionaries, so Press can click keys by name. Each Fact that presses keys calls Build first, so
 * the helper fields are filled anew for that test.
 */
using System.Collections.Generic;
using TALLELIX.UIModule.KeyboardSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace TALLELIX.Tests
{
    public class P045_KeyboardTests : EngineTest
    {
        Mn_Keyboard keyboard;
        TMP_InputField field;
        /// <summary>
        /// Buttons stored by name ("a", "b", "caps", "backspace"). Key fills most entries and Build
        /// adds backspace. Press looks names up here, so an unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        readonly Dictionary<string, Button> keys = new Dictionary<string, Button>();
        /// <summary>
        /// The label of each key made through Key. Backspace is a bare Button with no label, so it
        /// has no entry here.
        /// </summary>
        readonly Dictionary<string, TextMeshProUGUI> labels = new Dictionary<string, TextMeshProUGUI>();

        /// <summary>
        /// Creates a key of type T under the keyboard and gives it a TextMeshProUGUI child, stored
        /// in its label field. It then records the key's Button and that label under the name. A
        /// repeated name overwrites the earlier entries.
        /// </summary>
        T Key<T>(string name) where T : Mn_KeyboardButton
        {
            var key = Host.Add<T>(name, keyboard.transform);
            var label = new GameObject("Label").AddComponent<TextMeshProUGUI>();
            label.transform.SetParent(key.transform, false);
            key.Set("label", label);
            (keys[name], labels[name]) = (key.GetComponent<Button>(), label);
            return key;
        }

        /// <summary>Keys a and b, caps and backspace (a plain button wired to Backspace in the Inspector); a field with the keyboard, selected.</summary>
        void Build(bool withFeedback = false)
        {
            keyboard = Host.Add<Mn_Keyboard>();
            keyboard.Set("audioSource", keyboard.gameObject.AddComponent<AudioSource>());
            foreach (char c in "ab")
            {
                // Set hands the key back, so the character is filled in the same expression. The
                // loop character supplies both the dictionary name and the typed character.
                var key = Key<Mn_KeyboardCharacterButton>(c.ToString()).Set("character", c);
                // Only key a gets the feedback component. It is added before the key is activated,
                // so its fields are in place when it wakes. The clip has 4410 samples at 44100 Hz,
                // so it lasts 0.1 s. Its name "click" is what the feedback test reads back from
                // the keyboard's AudioSource.
                if (withFeedback && c == 'a')
                    key.gameObject.AddComponent<Mn_KeyBoardButtonFeedback>().Set("_button", keys["a"]).Set("_keyboardButton", key)
                       .Set("_clickSound", AudioClip.Create("click", 4410, 1, 44100, false)).Set("textLabel", labels["a"]);
                // Each key is activated only after its character is set.
                key.gameObject.SetActive(true);
            }
            var caps = Key<Mn_KeyboardCapsButton>("caps");
            caps.Set("labelImage", caps.GetComponent<Image>());
            caps.gameObject.SetActive(true);
            // Backspace is a plain Button whose onClick calls keyboard.Backspace directly. Press
            // reaches it the same way, because Button.OnPointerClick raises onClick.
            var backspace = new GameObject("Backspace").AddComponent<Button>();
            backspace.transform.SetParent(keyboard.transform);
            backspace.onClick.AddListener(keyboard.Backspace);
            keys["backspace"] = backspace;
            // The keyboard is activated only after every key exists under it.
            keyboard.gameObject.SetActive(true);

            field = Host.Add<TMP_InputField>();
            field.gameObject.AddComponent<Mn_TextInputFieldWithKeyboard>().Set("inputField", field);
            field.gameObject.SetActive(true);
            // The keys type into the selected field, so the typing assertions depend on this
            // OnSelect call.
            field.OnSelect(new BaseEventData(null));
        }

        /// <summary>
        /// Clicks each named key in the order given, using a fresh PointerEventData for each. The
        /// default button on that event is Left, which Button.OnPointerClick accepts.
        /// </summary>
        void Press(params string[] names)
        {
            foreach (var n in names) keys[n].OnPointerClick(new PointerEventData(null));
        }

        [Fact]
        public void Keys_TypeIntoTheSelectedField_BackspaceErases()
        {
            Build();
            Press("a", "b", "a");
            Assert.Equal("aba", field.text);
            Press("backspace");
            Assert.Equal("ab", field.text);
            // From "ab", two presses empty the field. The third press on an empty field leaves it
            // "" rather than failing.
            Press("backspace", "backspace", "backspace");
            Assert.Equal("", field.text);
        }

        [Fact]
        public void Caps_OneCapitalThenLockThenLower_LabelsFollow()
        {
            Build();
            Assert.Equal("a", labels["a"].text);
            // One caps press gives a single capital: the label shows "A" until a letter is typed,
            // then falls back to "a", so the field reads "Ab".
            Press("caps");
            Assert.Equal("A", labels["a"].text);
            Press("a", "b");
            Assert.Equal(("Ab", "a"), (field.text, labels["a"].text));
            // Two more presses reach the locked state, so both letters come out capital ("AB").
            // One further press returns to lower case, so the final "a" is small.
            Press("caps", "caps", "a", "b");
            Assert.Equal("AbAB", field.text);
            Press("caps", "a");
            Assert.Equal("AbABa", field.text);
        }

        [Fact]
        public void Feedback_ClickSoundAndScale_HoverPressedAndNormalColours()
        {
            Build(withFeedback: true);
            var key = keys["a"];
            var audio = keyboard.GetComponent<AudioSource>();
            Press("a");
            // The click goes through the keyboard's shared AudioSource, which now holds the key's
            // clip and is playing.
            Assert.Equal(("click", true), (audio.clip.name, audio.isPlaying));
            // Three frames into the press animation the key is shrunk, with x scale in [0.9, 1).
            // After twenty more frames it is back to Vector3.one.
            EngineLoop.Run(3);
            Assert.True(key.transform.localScale.x < 1f && key.transform.localScale.x >= 0.9f);
            EngineLoop.Run(20);
            Assert.Equal(Vector3.one, key.transform.localScale);

            var feedback = key.GetComponent<Mn_KeyBoardButtonFeedback>();
            var pointer = new PointerEventData(null);
            // Runs the pointer handler, steps one frame so the colour change shows, then reads the
            // label colour.
            Color Shown(System.Action handler) { handler(); EngineLoop.Step(); return labels["a"].color; }
            Assert.Equal(Color.gray, Shown(() => feedback.OnPointerEnter(pointer)));
            Assert.Equal(Color.black, Shown(() => feedback.OnPointerDown(pointer)));
            // Releasing with the mouse over the key gives the hover colour gray. Below, the mouse
            // is moved 500 units aside, so the release lands outside the key and the colour goes
            // back to white.
            Input.SetMousePosition(key.transform.position);
            Assert.Equal(Color.gray, Shown(() => feedback.OnPointerUp(pointer)));
            Assert.Equal(Color.white, Shown(() => feedback.OnPointerExit(pointer)));
            feedback.OnPointerDown(pointer);
            Input.SetMousePosition(key.transform.position + new Vector3(500, 0, 0));
            Assert.Equal(Color.white, Shown(() => feedback.OnPointerUp(pointer)));
        }

        [Fact]
        public void Placeholder_BuildsThePortraitOrLandscapeKeyboardByScreenRatio()
        {
            var parent = new GameObject("Canvas").transform;
            // Index 0 is the landscape prefab and index 1 the portrait prefab. The names give the
            // "(Clone)" name the test expects.
            var prefabs = new[] { new GameObject("Landscape").AddComponent<Mn_Keyboard>(), new GameObject("Portrait").AddComponent<Mn_Keyboard>() };
            var placeholder = Host.Add<Mn_KeyboardOfSpecificRatio>("Placeholder", parent);
            placeholder.Set("horizontalKeyboardPrefab", prefabs[0]).Set("verticalKeyboardPrefab", prefabs[1]);
            (Screen.width, Screen.height) = (1080, 1920);
            placeholder.gameObject.SetActive(true);
            EngineLoop.Step();

            // Unity's overloaded == reports a destroyed object as null, so this checks that the
            // placeholder removed itself after building the keyboard.
            Assert.True(placeholder == null);
            Assert.Equal("Portrait(Clone)", parent.GetComponentInChildren<Mn_Keyboard>().name);
        }

        [Fact]
        public void WebGLMobile_EnterSubmitsTheFocusedField_ServerTextOnlyWhenNotTyping()
        {
            // Server text set while the field is focused must not replace "hi". Return then ends
            // the edit exactly once with "hi", raises no value change, and leaves the field
            // unfocused.
            var mobile = Host.Add<Mn_Keyboard_WebGLMobile>();
            var input = mobile.GetComponent<TMP_InputField>();
            var ended = new List<string>();
            input.onEndEdit.AddListener(ended.Add);
            input.onValueChanged.AddListener(t => ended.Add("changed " + t));
            mobile.gameObject.SetActive(true);
            input.SetTextWithoutNotify("hi");
            input.ActivateInputField();

            mobile.SetTextFromServer("server");
            Input.SetKey(KeyCode.Return, true);
            EngineLoop.Step();
            Assert.Equal(new[] { "hi" }, ended);
            Assert.False(input.isFocused);

            // Once the field is no longer focused, server text is written without raising
            // onEndEdit or onValueChanged, so the list keeps its single entry.
            mobile.SetTextFromServer("server");
            Assert.Equal(("server", 1), (input.text, ended.Count));
        }
    }
}
