/*
 * Tests the language manager's three ways of switching language: by id, by index and by display
 * string. It also checks the OnLanguageChanged events, how S_LanguageString.Value follows the
 * current language, and how a TMP dropdown or a legacy Dropdown found on scene load lists the
 * current language first.
 */
using System.Collections.Generic;
using System.Linq;
using TALLELIX.GameplaySystems.LanguageSystem;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace TALLELIX.Tests
{
    public class P029_LanguageTests : EngineTest
    {
        [Fact]
        public void SetByIdIndexAndEditorString_ChangeTheLanguage_TheValue_AndTheDropdown()
        {
            var dropdown = Host.Add<TMP_Dropdown>();
            dropdown.gameObject.SetActive(true);
            var manager = Host.Add<Mn_LanguageManager>().Set("languageDropdown", dropdown);
            var changes = new List<string>();
            manager.OnLanguageChanged += changes.Add;
            manager.gameObject.SetActive(true);
            // The default list starts with Italiano, which is also the starting language.
            Assert.Equal(new[] { "Italiano", "English", "Français" }, dropdown.options.Select(o => o.text));

            var hello = new S_LanguageString();
            hello.Set("it", "Ciao");
            hello.Set("en", "Hello");
            Assert.Equal("Ciao", hello.Value);

            // "EN" matches the "en" entry despite the case difference, and the dropdown moves the
            // current language to the top with value 0.
            manager.SetLanguageById("EN");
            Assert.Equal(("en", "English", "Hello"), (manager.CurrentLanguageId, manager.CurrentLanguageDisplay, hello.Value));
            Assert.Equal(new[] { "English", "Italiano", "Français" }, dropdown.options.Select(o => o.text));
            Assert.Equal(0, dropdown.value);

            // Index 7 is past the three languages and ends on fr, the last one.
            manager.SetLanguageByIndex(7);
            Assert.Equal("fr", manager.CurrentLanguageId);
            // hello has no French text, so its Value falls back to the Italian string.
            Assert.Equal("Ciao", hello.Value);
            // Selecting fr again raises no event, which is why changes holds only three entries.
            manager.SetLanguageByIndex(2);
            manager.SelectLanguage_FromEditorEvent("Italiano");
            Assert.Equal(new[] { "en", "fr", "it" }, changes);
            Assert.Equal(new[] { "Italiano", "English", "Français" }, dropdown.options.Select(o => o.text));
        }

        [Fact]
        public void ALegacyDropdownFoundOnSceneLoad_ShowsTheCurrentLanguageFirst()
        {
            // The manager starts at index 2, which is fr.
            var manager = Host.Add<Mn_LanguageManager>().Set("currentLanguageIndex", 2);
            manager.gameObject.SetActive(true);
            var dropdown = Host.Add<Dropdown>();
            dropdown.gameObject.SetActive(true);

            SceneManager.SetBuildScenes("Boot", "Menu");
            // Loading Menu is what makes the manager find the legacy Dropdown and fill it with the
            // current language first.
            SceneManager.LoadScene("Menu");

            Assert.Equal(new[] { "Français", "Italiano", "English" }, dropdown.options.Select(o => o.text));
            // The unknown id "xx" lands on it, and the dropdown's selected option follows it.
            manager.SetLanguageById("xx");
            Assert.Equal("it", manager.CurrentLanguageId);
            Assert.Equal("Italiano", dropdown.options[dropdown.value].text);
        }
    }
}
