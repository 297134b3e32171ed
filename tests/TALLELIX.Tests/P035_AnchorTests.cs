/*
 * Tests anchoring a RectTransform either to one of nine fixed points or by stretching the anchors
 * over its own rect. Both the button-driven test component and SetAnchor are used directly. Each
 * case starts from the same target inside an 800x600 parent, and the checks are about which
 * RectTransform values change and which must keep their values.
 */
using TALLELIX.LibrariesExtensions.AnchorLibrary;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace TALLELIX.Tests
{
    public class P035_AnchorTests : EngineTest
    {
        /// <summary>
        /// Builds the shared target. The anchors span x 0.25..0.75 at y 0.5 of the 800x600 parent,
        /// so the -100 width delta leaves a 300x50 rect whose centre sits 30 right and 40 up of the
        /// anchor centre.
        /// </summary>
        static RectTransform Target()
        {
            var parent = new GameObject("Parent", typeof(RectTransform)).GetComponent<RectTransform>();
            parent.sizeDelta = new Vector2(800, 600);
            var target = new GameObject("Target", typeof(RectTransform)).GetComponent<RectTransform>();
            target.SetParent(parent, false);
            target.anchorMin = new Vector2(0.25f, 0.5f);
            target.anchorMax = new Vector2(0.75f, 0.5f);
            target.sizeDelta = new Vector2(-100, 50);
            target.anchoredPosition = new Vector2(30, 40);
            return target;
        }

        /// <summary>
        /// Each button name is paired with the anchor point its click should set, given as x then
        /// y.
        /// </summary>
        public static readonly TheoryData<string, float, float> Buttons = new TheoryData<string, float, float>
        {
            { "upperLeftButton", 0, 1 }, { "upperCenterButton", 0.5f, 1 }, { "upperRightButton", 1, 1 },
            { "middleLeftButton", 0, 0.5f }, { "middleCenterButton", 0.5f, 0.5f }, { "middleRightButton", 1, 0.5f },
            { "lowerLeftButton", 0, 0 }, { "lowerCenterButton", 0.5f, 0 }, { "lowerRightButton", 1, 0 },
        };

        [Theory, MemberData(nameof(Buttons))]
        public void TestComponent_EachButtonAnchorsTheTarget_KeepingPositionSizeAndPivot(string button, float x, float y)
        {
            var target = Target();
            var test = Host.Add<Mn_AnchorLibraryTest>();
            test.Set("targetRectTransform", target);
            Button clicked = null;
            // All ten button fields, the match button included, are filled before the object is
            // activated, and only the button named by the case is clicked.
            foreach (var name in new[] { "upperLeftButton", "upperCenterButton", "upperRightButton", "lowerLeftButton", "lowerCenterButton",
                                         "lowerRightButton", "middleLeftButton", "middleCenterButton", "middleRightButton", "matchRectTransformButton" })
            {
                var b = new GameObject(name).AddComponent<Button>();
                test.Set(name, b);
                if (name == button) clicked = b;
            }
            test.gameObject.SetActive(true);

            clicked.OnPointerClick(new PointerEventData(null));

            Assert.Equal(new Vector2(x, y), target.anchorMin);
            Assert.Equal(new Vector2(x, y), target.anchorMax);
            // Only the anchors may change: anchoredPosition, sizeDelta and pivot are expected to
            // keep the values set in Target.
            Assert.Equal(new Vector2(30, 40), target.anchoredPosition);
            Assert.Equal(new Vector2(-100, 50), target.sizeDelta);
            Assert.Equal(new Vector2(0.5f, 0.5f), target.pivot);
        }

        [Fact]
        public void MatchRectTransform_StretchesAnchorsOverTheRect_WhichStaysInPlace()
        {
            var target = Target();
            var before = new Vector3[4];
            target.GetWorldCorners(before);

            // The rect covers x 280..580 and y 315..365 of the parent. Stretching its anchors over
            // exactly that area with zero offsets leaves every world corner where it was.
            target.SetAnchor(E_AnchorPosition.MatchRectTransform);

            var after = new Vector3[4];
            target.GetWorldCorners(after);
            for (int i = 0; i < 4; i++) Assert.True((before[i] - after[i]).magnitude < 0.001f);
            Assert.Equal((Vector2.zero, Vector2.zero), (target.offsetMin, target.offsetMax));
            Assert.NotEqual(target.anchorMin, target.anchorMax);

            // Once the target is detached from its parent, the same call is expected to set the
            // anchors to the full (0, 0) to (1, 1) range.
            target.SetParent(null);
            target.SetAnchor(E_AnchorPosition.MatchRectTransform);
            Assert.Equal((Vector2.zero, Vector2.one), (target.anchorMin, target.anchorMax));
        }
    }
}
