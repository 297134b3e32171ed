/*
 * Checks that a responsive rect stretches its "content" child inside the root with 5% padding on
 * each side horizontally and 15% vertically, centres it, and sizes a TextMeshPro label from the
 * content height. Resizing the root updates both with no frame step.
 */
using TALLELIX.UIModule.Responsive;
using TMPro;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P053_ResponsiveRectTests : EngineTest
    {
        [Fact]
        public void Content_StretchesWithPercentPadding_AndTextFollowsTheSize()
        {
            var responsive = Host.Add<Mn_ResponsiveRect>();
            var root = responsive.gameObject.AddComponent<RectTransform>();
            root.sizeDelta = new Vector2(800, 600);
            var content = new GameObject("Content", typeof(RectTransform)).GetComponent<RectTransform>();
            content.SetParent(root, false);
            var label = new GameObject("Label").AddComponent<TextMeshProUGUI>();
            label.transform.SetParent(content, false);
            responsive.Set("content", content);
            responsive.gameObject.SetActive(true);

            // 800 * 0.9 = 720 wide and 600 * 0.7 = 420 high.
            Assert.Equal(new Vector2(800 * (1 - 2 * 0.05f), 600 * (1 - 2 * 0.15f)), content.rect.size);
            Assert.Equal(Vector2.zero, (Vector2)content.localPosition);
            // The raw value here is 600 * 0.35 = 210, so the expected 40 shows an upper limit.
            Assert.Equal(40f, label.fontSize);

            root.sizeDelta = new Vector2(300, 60);
            Assert.Equal(new Vector2(300 * 0.9f, 60 * 0.7f), content.rect.size);
            // A 60-high root gives content 42 high and a font size of 60 * 0.35 = 21, half the
            // content height.
            Assert.Equal(60 * 0.35f, label.fontSize, 4);

            root.sizeDelta = new Vector2(300, 20);
            // 20 * 0.35 = 7 would fall under the expected lower limit of 10.
            Assert.Equal(10f, label.fontSize);
        }
    }
}
