/*
 * Checks a component that capitalizes the first letter of TextMeshPro text: on input fields while
 * typing or only at end edit, and on plain text when enabled or on request. With
 * trimLeadingWhitespace set, leading spaces are removed and the caret moves back by the number
 * removed.
 */
using TALLELIX.UiModule.TMPFirstLetterUppercase;
using TMPro;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P058_FirstLetterUppercaseTests : EngineTest
    {
        [Fact]
        public void InputField_CapitalizesWhileTyping_KeepingTheCaret()
        {
            var field = Host.Add<TMP_InputField>();
            field.gameObject.AddComponent<TMPMn__FirstLetterUppercase>().Set("trimLeadingWhitespace", true);
            field.gameObject.SetActive(true);

            field.text = "  ab";
            // Both leading spaces are removed and "a" becomes "A".
            Assert.Equal("Ab", field.text);

            field.text = "ab cd";
            field.caretPosition = 5;
            field.text = "   ab cd";
            // The caret at 5 is expected at 5 - 3 = 2 once three leading spaces are removed.
            Assert.Equal(("Ab cd", 5 - 3), (field.text, field.caretPosition));
        }

        [Fact]
        public void WithoutTypingOption_OnlyEndEditCapitalizes()
        {
            var field = Host.Add<TMP_InputField>();
            field.gameObject.AddComponent<TMPMn__FirstLetterUppercase>().Set("applyWhileTyping", false);
            field.gameObject.SetActive(true);

            field.text = " hello";
            // Without trimming, the leading space stays and the letter after it is capitalized
            // only at end edit.
            Assert.Equal(" hello", field.text);
            field.onEndEdit.Invoke(field.text);
            Assert.Equal(" Hello", field.text);
        }

        [Fact]
        public void Text_IsCapitalizedOnEnable_AndByApplyNow()
        {
            var label = Host.Add<TextMeshProUGUI>();
            label.text = "world";
            var upper = label.gameObject.AddComponent<TMPMn__FirstLetterUppercase>();
            label.gameObject.SetActive(true);
            // Enabling capitalizes the text already there.
            Assert.Equal("World", label.text);

            label.text = "again";
            upper.ApplyNow();
            // ApplyNow capitalizes text set after the component was enabled.
            Assert.Equal("Again", label.text);
        }
    }
}
