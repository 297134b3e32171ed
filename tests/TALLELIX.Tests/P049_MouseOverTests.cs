/*
 * Checks Mn_MouseOver's pointer handlers against Unity's global Cursor state. With a cursor
 * texture set, entering shows that texture, and exiting resets the texture to null with the cursor
 * still visible. Without a texture, entering hides the cursor and exiting shows it again.
 */
using TALLELIX.UIModule.MouseOverSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace TALLELIX.Tests
{
    public class P049_MouseOverTests : EngineTest
    {
        [Fact]
        public void PointerEnter_SetsTheCursorTexture_ExitRestoresTheSystemCursor()
        {
            var over = Host.Add<Mn_MouseOver>();
            var texture = new Texture2D(8, 8);
            over.Set("cursorTexture", texture);
            over.gameObject.SetActive(true);

            // The handlers are called directly, so a PointerEventData with no event system is
            // enough.
            over.OnPointerEnter(new PointerEventData(null));
            Assert.Equal((texture, true), (Cursor.texture, Cursor.visible));
            over.OnPointerExit(new PointerEventData(null));
            Assert.Equal((null, true), (Cursor.texture, Cursor.visible));
        }

        [Fact]
        public void WithoutTexture_EnterHidesTheCursor_ExitShowsIt()
        {
            var over = Host.Add<Mn_MouseOver>();
            over.gameObject.SetActive(true);
            over.OnPointerEnter(new PointerEventData(null));
            Assert.False(Cursor.visible);
            over.OnPointerExit(new PointerEventData(null));
            Assert.True(Cursor.visible);
        }
    }
}
