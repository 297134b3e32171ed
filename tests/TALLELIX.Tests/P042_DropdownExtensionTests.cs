/*
 * Tests the dropdown extension relaying the chosen option's text and selecting an option by its
 * text.
 */
using System.Collections.Generic;
using TMPro;
using Xunit;

namespace TALLELIX.Tests
{
    public class P042_DropdownExtensionTests : EngineTest
    {
        [Fact]
        public void RelaysTheChosenText_AndSetChoiceRaisesItOnce()
        {
            var dropdown = Host.Add<TMP_Dropdown>();
            dropdown.AddOptions(new List<string> { "red", "green", "blue" });
            var caption = Host.Add<TextMeshProUGUI>();
            dropdown.captionText = caption;
            var ext = dropdown.gameObject.AddComponent<Mn_TALLELIXDropDown_Extension>();
            dropdown.gameObject.SetActive(true);
            var got = new List<string>();
            ext.onValueChanged.AddListener(got.Add);

            dropdown.value = 2;
            Assert.Equal(new[] { "blue" }, got);

            got.Clear();
            // SetChoice finds "green" at index 1, updates the value and the caption, and raises
            // the event once.
            ext.SetChoice("green");
            Assert.Equal(new[] { "green" }, got);
            Assert.Equal((1, "green"), (dropdown.value, caption.text));

            got.Clear();
            // Text that is not among the options raises nothing and leaves the value as it was.
            ext.SetChoice("purple");
            Assert.Empty(got);
            Assert.Equal(1, dropdown.value);
        }
    }
}
