/*
 * Tests fading two groups of parents against each other over time, where each parent holds an
 * Image and a TextMeshPro label. Init shows the fadeInParents and hides the fadeOutParents. Each
 * method then fades one group to zero before fading the other to one, switching parent activation
 * along the way unless manageParentActivation is off.
 */
using System.Collections.Generic;
using TALLELIX.UIModule.FadeControllerSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TALLELIX.Tests
{
    public class P043_FadeControllerTests : EngineTest
    {
        static GameObject Parent(string name)
        {
            var parent = new GameObject(name);
            new GameObject("Image", typeof(Image)).transform.SetParent(parent.transform);
            new GameObject("Label", typeof(TextMeshProUGUI)).transform.SetParent(parent.transform);
            return parent;
        }

        static float Alpha(GameObject parent) => parent.GetComponentInChildren<Image>(true).color.a;

        static (Mn_FadeParentController fade, GameObject a, GameObject b) Build()
        {
            var fade = Host.Add<Mn_FadeParentController>();
            var a = Parent("A");
            var b = Parent("B");
            fade.fadeInParents = new List<GameObject> { a };
            fade.fadeOutParents = new List<GameObject> { b };
            fade.gameObject.SetActive(true);
            return (fade, a, b);
        }

        /// <summary>
        /// Steps the loop in 0.1 s ticks. The 0.001 margin keeps float rounding from adding an
        /// extra tick, so Run(0.5f) takes exactly five.
        /// </summary>
        static void Run(float seconds) { for (float t = 0; t < seconds - 0.001f; t += 0.1f) EngineLoop.Step(0.1f); }

        [Fact]
        public void FadesTheSecondGroupOut_ThenTheFirstIn()
        {
            var (fade, a, b) = Build();
            fade.Init();
            Assert.Equal((1f, true, 0f, false), (Alpha(a), a.activeSelf, Alpha(b), b.activeSelf));
            Assert.Equal(0f, b.GetComponentInChildren<TextMeshProUGUI>(true).color.a);

            fade.FadeOutFirstThenFadeInSecond();
            // Half a second in, A is mid-fade and B is still inactive. By 1.2 s A is off and B has
            // started fading in. After 2.2 s A is at 0, and B and its label are at 1.
            Run(0.5f);
            Assert.InRange(Alpha(a), 0.3f, 0.7f);
            Assert.False(b.activeSelf);
            Run(0.7f);
            Assert.False(a.activeSelf);
            Assert.True(b.activeSelf);
            Assert.InRange(Alpha(b), 0.01f, 0.5f);
            Run(1f);
            Assert.Equal((0f, 1f, 1f), (Alpha(a), Alpha(b), b.GetComponentInChildren<TextMeshProUGUI>().color.a));

            fade.FadeInFirstThenFadeOutSecond();
            Run(2.2f);
            Assert.Equal((true, 1f, false, 0f), (a.activeSelf, Alpha(a), b.activeSelf, Alpha(b)));
        }

        [Fact]
        public void WithoutParentActivation_OnlyAlphaChanges()
        {
            var (fade, a, b) = Build();
            fade.manageParentActivation = false;
            fade.Init();
            Assert.Equal((1f, true, 0f, true), (Alpha(a), a.activeSelf, Alpha(b), b.activeSelf));
        }
    }
}
