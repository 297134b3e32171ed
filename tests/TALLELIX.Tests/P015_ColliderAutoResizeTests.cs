/*
 * Checks that a 2D box collider tracks the `sizeDelta` of its RectTransform each frame and never
 * takes a non-positive dimension.
 */
using TALLELIX.ComponentModule.ColliderAutoResizeComponent;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P015_ColliderAutoResizeTests : EngineTest
    {
        [Fact]
        public void BoxCollider2DFollowsTheRectSize_WithASmallPositiveFloor()
        {
            var resize = Host.Add<Mn_ColliderAutoResizeComponent>();
            var rt = resize.gameObject.AddComponent<RectTransform>();
            var box = resize.gameObject.AddComponent<BoxCollider2D>();
            rt.sizeDelta = new Vector2(200, 50);
            resize.gameObject.SetActive(true);
            EngineLoop.Step();
            Assert.Equal(new Vector2(200, 50), box.size);

            rt.sizeDelta = new Vector2(300, -20);
            EngineLoop.Step();
            // The height of -20 is replaced by the floor of 0.01, while the width of 300 passes
            // through unchanged.
            Assert.Equal(new Vector2(300, 0.01f), box.size);
        }
    }
}
