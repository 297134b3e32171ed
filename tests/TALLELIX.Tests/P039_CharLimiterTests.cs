/*
 * Tests that the limiter trims its input field's text to maxCharacters and keeps currentCharacters
 * in step, including after the maximum is lowered. With a maximum of 5, "Hello world" becomes
 * "Hello"; with 2, "Hey" becomes "He".
 */
using TALLELIX.UIModule.CharLimiterSystem;
using TMPro;
using Xunit;

namespace TALLELIX.Tests
{
    public class P039_CharLimiterTests : EngineTest
    {
        [Fact]
        public void TrimsInputToTheMaximum_AlsoAfterTheMaximumChanges()
        {
            var limiter = Host.Add<Mn_CharLimiter>();
            var field = limiter.GetComponent<TMP_InputField>();
            field.text = "abc";
            limiter.maxCharacters = 5;
            limiter.gameObject.SetActive(true);
            Assert.Equal(3, limiter.currentCharacters);

            field.text = "Hello world";
            Assert.Equal(("Hello", 5), (field.text, limiter.currentCharacters));

            limiter.maxCharacters = 2;
            field.text = "Hey";
            Assert.Equal(("He", 2), (field.text, limiter.currentCharacters));
        }
    }
}
