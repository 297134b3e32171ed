/*
 * Drives a resizable area through its eight handle components and its own drag handlers, and
 * checks the anchors and size text that result. Build wires each handle into the area's fields by
 * name and runs one engine frame. The tests then feed pointer positions straight into the drag
 * handlers. Each position is a point in the parent, which spans 0..800 by 0..600.
 */
using TALLELIX.UIModule.AreaHandlesSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace TALLELIX.Tests
{
    public class P037_AreaHandlesTests : EngineTest
    {
        /// <summary>
        /// Order matters: entry i is both the handle's GameObject name and the area field it is
        /// assigned to, and i also picks the corner the handle is placed on.
        /// </summary>
        static readonly string[] HandleFields = { "rectHandlesLD", "rectHandlesRD", "rectHandlesLU", "rectHandlesRU", "rectHandleL", "rectHandleR", "rectHandleU", "rectHandleD" };

        /// <summary>An 800x600 parent covering the screen from (0, 0), the area on its middle half, a handle on each corner and side
        /// (each 40 units wide, so the corner handles stick out of the area and, at the border, out of the parent).</summary>
        static (Mn_ResizableArea area, Mn_AnchorHandles[] handles) Build(bool keepAspect = false)
        {
            var parent = new GameObject("Parent", typeof(RectTransform)).GetComponent<RectTransform>();
            parent.sizeDelta = new Vector2(800, 600);
            // Centring the 800x600 parent at (400, 300) puts its rect at 0..800 by 0..600, so a
            // pointer position divided by the parent size is the expected anchor, e.g. x 700 gives
            // 0.875.
            parent.position = new Vector3(400, 300, 0);
            var area = Host.Add<Mn_ResizableArea>("Area", parent);
            var rt = area.gameObject.AddComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.25f, 0.25f);
            rt.anchorMax = new Vector2(0.75f, 0.75f);
            // A zero size delta makes the area's rect exactly its anchor span, 200..600 by
            // 150..450.
            rt.sizeDelta = Vector2.zero;
            var handles = new Mn_AnchorHandles[8];
            for (int i = 0; i < 8; i++)
            {
                handles[i] = new GameObject(HandleFields[i], typeof(RectTransform)).AddComponent<Mn_AnchorHandles>();
                var h = (RectTransform)handles[i].transform;
                h.SetParent(rt, false);
                // Bit 0 of i picks the right edge and bit 1 the top, so index 3 (rectHandlesRU)
                // sits on the top-right corner; side handles land on corners too, yet index 4
                // (rectHandleL) still moves only the left edge below.
                h.anchorMin = h.anchorMax = new Vector2(i % 2, i / 2 % 2);
                h.sizeDelta = new Vector2(40, 40);
                area.Set(HandleFields[i], handles[i]);
            }
            area.Set("keepAspect", keepAspect);
            area.gameObject.SetActive(true);
            // One frame after activation lets the area start up before any drag, and the first
            // read-out is taken from that state.
            EngineLoop.Step();
            return (area, handles);
        }

        /// <summary>
        /// Only OnDrag is sent, with no begin event, so a handle drag needs nothing but the current
        /// pointer position.
        /// </summary>
        static void Drag(Component c, float x, float y) => ((IDragHandler)c).OnDrag(new PointerEventData(null) { position = new Vector2(x, y) });
        static RectTransform Rt(Component c) => (RectTransform)c.transform;

        [Fact]
        public void CornerAndSideHandles_ResizeTheArea_AndTheSizeReadOut()
        {
            var (area, handles) = Build();
            // Half the parent each way: 0.5 * 800 = 400 and 0.5 * 600 = 300.
            Assert.Equal(("400", "300"), (area.GetWidthText(), area.GetHeightText()));

            // Top-right handle to (700, 540): anchorMax becomes (700/800, 540/600) = (0.875, 0.9)
            // while anchorMin stays.
            Drag(handles[3], 700, 540);
            Assert.Equal((new Vector2(0.25f, 0.25f), new Vector2(0.875f, 0.9f)), (Rt(area).anchorMin, Rt(area).anchorMax));
            Drag(handles[0], 0, 60);
            Assert.Equal(new Vector2(0f, 0.1f), Rt(area).anchorMin);
            // The corner handle now sticks out of the parent: percentages still come from the parent's own rect.
            Drag(handles[4], 400, 0);
            // The left side handle moved only the x of anchorMin, to 400/800 = 0.5; the pointer's
            // y of 0 is ignored, so 0.1 stays.
            Assert.Equal((new Vector2(0.5f, 0.1f), new Vector2(0.875f, 0.9f)), (Rt(area).anchorMin, Rt(area).anchorMax));
            // (0.875 - 0.5) * 800 = 300 wide and (0.9 - 0.1) * 600 = 480 high.
            Assert.Equal(("300", "480"), (area.GetWidthText(), area.GetHeightText()));
        }

        [Fact]
        public void KeepAspect_HoldsTheRatio_AndMovingKeepsTheAreaInside()
        {
            var (area, handles) = Build(keepAspect: true);
            // With the aspect kept, asking for 500 by 150 gives 200 by 150: the height bounds the
            // size and the width follows the 4:3 shape.
            Drag(handles[3], 700, 300);
            Assert.Equal((new Vector2(0.25f, 0.25f), new Vector2(0.5f, 0.5f)), (Rt(area).anchorMin, Rt(area).anchorMax));

            // A move needs OnBeginDrag first; the area then shifts by the pointer's travel, here
            // (-300, +150).
            area.OnBeginDrag(new PointerEventData(null) { position = new Vector2(300, 300) });
            area.OnDrag(new PointerEventData(null) { position = new Vector2(0, 450) });
            // Shifted, the area would span -100..100 by 300..450; it is pushed back to 0..200,
            // giving anchors (0, 0.5) to (0.25, 0.75).
            Assert.Equal((new Vector2(0f, 0.5f), new Vector2(0.25f, 0.75f)), (Rt(area).anchorMin, Rt(area).anchorMax));

            // Turned off, reshaped to 4:3 and on again, it holds the new shape's ratio.
            area.SetKeepAspect(false);
            Drag(handles[3], 400, 525);
            area.SetKeepAspect(true);
            // The area is now 400 by 225; asking for 400 by 300 leaves the width as the bound, so
            // the height stays 225 and anchorMax stays (0.5, 0.875).
            Drag(handles[3], 400, 600);
            Assert.Equal((new Vector2(0f, 0.5f), new Vector2(0.5f, 0.875f)), (Rt(area).anchorMin, Rt(area).anchorMax));

            area.SetCanEdit(false);
            Assert.False(handles[0].gameObject.activeSelf);
            // The drag goes straight to the hidden handle's handler, and the unchanged anchorMax
            // shows the area refuses the edit even then.
            Drag(handles[3], 800, 600);
            Assert.Equal(new Vector2(0.5f, 0.875f), Rt(area).anchorMax);
        }
    }
}
