/*
 * Checks the vertical auto-resize stack and the paging scroll view. Item makes RectTransform
 * objects of a given height. Placed reads back each item's top edge in its parent's space together
 * with its height, so every expected value is a sum of padding, heights and spacing. The stack
 * tests add items both before and after activation and read the order from GetAllItems and from
 * the transform hierarchy. The selector test builds a ScrollRect with five 100-wide pages and logs
 * every event it raises.
 */
using System.Collections.Generic;
using System.Linq;
using TALLELIX.UIModule.LayoutAutoResize;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TALLELIX.Tests
{
    public class P046_LayoutTests : EngineTest
    {
        /// <summary>
        /// Width is fixed at 50. Parenting with worldPositionStays false keeps the given sizeDelta
        /// as a local value.
        /// </summary>
        static GameObject Item(string name, float height, Transform parent = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            ((RectTransform)go.transform).sizeDelta = new Vector2(50, height);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// localPosition.y + rect.yMax is the top edge in parent space for any pivot. For example,
        /// a 40-high item with a top pivot at y -10 gives (-10, 40).
        /// </summary>
        static (float top, float height) Placed(GameObject item)
        {
            var r = (RectTransform)item.transform;
            return (r.localPosition.y + r.rect.yMax, r.rect.height);
        }

        [Fact]
        public void VerticalAutoResize_StacksItemsTopToBottom_AndFitsItsHeight()
        {
            var layout = Host.Add<Mn_VerticalAutoResize>();
            var rect = (RectTransform)layout.transform;
            rect.sizeDelta = new Vector2(200, 0);
            rect.pivot = new Vector2(0.5f, 1f);
            var a = Item("A", 30, rect);
            // The assertions read the four padding values as top 10, bottom 5, left 4 and right 6,
            // with 2 units of spacing between items.
            layout.Set("padding", new S_Padding(10, 5, 4, 6)).Set("spacing", 2f);
            // A is already a child before activation, so it becomes the first item without an
            // AddItem call.
            layout.gameObject.SetActive(true);

            var b = Item("B", 20);
            var c = Item("C", 40);
            layout.AddItem(b);
            // Index 0 inserts C before A, and B was appended after A, so the order is C, A, B.
            layout.AddItem(c, 0);

            Assert.Equal(new[] { c, a, b }, layout.GetAllItems());
            Assert.Equal(new[] { c.transform, a.transform, b.transform }, rect.Cast<Transform>());
            Assert.Equal((-10f, 40f), Placed(c));
            Assert.Equal((-10f - 40 - 2, 30f), Placed(a));
            Assert.Equal((-10f - 40 - 2 - 30 - 2, 20f), Placed(b));
            // Height = top padding + heights + spacings + bottom padding = 10 + 40 + 2 + 30 + 2 +
            // 20 + 5 = 109.
            Assert.Equal(10 + 40 + 2 + 30 + 2 + 20 + 5, rect.rect.height);
            var br = ((RectTransform)b.transform).rect;
            // The width is the layout width minus the side paddings: 200 - 4 - 6 = 190. Unequal
            // paddings move the centre by (4 - 6) / 2 = -1.
            Assert.Equal((200f - 4 - 6, -1f), (br.width, b.transform.localPosition.x));

            ((RectTransform)a.transform).sizeDelta = new Vector2(0, 60);
            EngineLoop.Step();
            Assert.Equal((-10f - 40 - 2 - 60 - 2, 20f), Placed(b));
        }

        [Fact]
        public void RemoveItem_DeactivatesAndCloses_ClearChildrenDestroysTheStack()
        {
            var layout = Host.Add<Mn_VerticalAutoResize>();
            var rect = (RectTransform)layout.transform;
            rect.pivot = new Vector2(0.5f, 1f);
            layout.gameObject.SetActive(true);
            var a = Item("A", 30);
            var b = Item("B", 20);
            layout.AddItem(a);
            layout.AddItem(b);

            // RemoveItem deactivates A but keeps the object. With no padding, B moves up to top 0
            // and the height shrinks to B's 20.
            layout.RemoveItem(a);
            Assert.False(a.activeSelf);
            Assert.Equal(new[] { b }, layout.GetAllItems());
            Assert.Equal((0f, 20f), Placed(b));
            Assert.Equal(20f, rect.rect.height);

            // Object.Destroy is deferred to the end of the frame, hence the Step. A was already
            // removed, so it survives, while B is destroyed.
            layout.ClearChildren();
            EngineLoop.Step();
            Assert.Empty(layout.GetAllItems());
            Assert.True(a != null && b == null);
            Assert.Equal(0f, rect.rect.height);
        }

        [Fact]
        public void SelectorScrollView_PagesTheContent_EventsAtEachStepAndAtTheEnds()
        {
            var view = Host.Add<ScrollRect>("View");
            // A 100-wide viewport over 500 units of content leaves 400 units of scroll travel
            // across five pages.
            view.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
            var content = new GameObject("Content", typeof(RectTransform)).GetComponent<RectTransform>();
            content.SetParent(view.transform, false);
            content.anchorMin = content.anchorMax = content.pivot = new Vector2(0, 0.5f);
            content.sizeDelta = new Vector2(500, 100);
            for (int i = 0; i < 5; i++) Item("Page" + i, 100, content);
            view.content = content;
            var selector = view.gameObject.AddComponent<Mn_SelectorScrollView>();
            selector.scrollRect = view;
            selector.content = content;
            var log = new List<string>();
            selector.OnScrollToNext.AddListener(g => log.Add("next " + g.name));
            selector.OnScrollToPrevious.AddListener(g => log.Add("previous " + g.name));
            selector.OnNextElementArrived.AddListener(g => log.Add("last " + g.name));
            selector.OnPreviousElementArrived.AddListener(g => log.Add("first " + g.name));
            view.gameObject.SetActive(true);
            // On its first frame the selector reports arriving at the first page.
            EngineLoop.Step();
            Assert.Equal("first Page0", log.Last());

            log.Clear();
            selector.ScrollToNext();
            // Page 1 of pages 0 to 4 is at normalized position 1 / 4 = 0.25. That maps to x =
            // -0.25 * (500 - 100) = -100.
            EngineLoop.Run(120);
            Assert.Equal(new[] { "next Page1" }, log);
            Assert.Equal(0.25f, view.horizontalNormalizedPosition, 2);
            Assert.Equal(-0.25f * (500 - 100), content.anchoredPosition.x, 0);

            // Four requests from page 1 overshoot the last page. The index settles at 4 and the
            // end event names Page4. Skip(1) steps past the earlier "next Page1", and Take(3)
            // checks the next three events in order.
            for (int i = 0; i < 4; i++) selector.ScrollToNext();
            Assert.True(EngineLoop.RunUntil(() => log.Contains("last Page4"), 300));
            Assert.Equal(4, selector.currentIndex);
            Assert.Equal(new[] { "next Page2", "next Page3", "next Page4" }, log.Skip(1).Take(3));

            log.Clear();
            // The previous-page event is logged as soon as ScrollToPrevious is called, before any
            // frame runs.
            selector.ScrollToPrevious();
            Assert.Equal(new[] { "previous Page3" }, log);
        }
    }
}
