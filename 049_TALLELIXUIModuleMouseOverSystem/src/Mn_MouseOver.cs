/*
 * Swaps the mouse cursor for a set texture while the pointer is over this UI object, hiding it if
 * none is set, and restores the default visible cursor on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
namespace TALLELIX.UIModule.MouseOverSystem
{
    public class Mn_MouseOver : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] Texture2D cursorTexture;
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (cursorTexture == null)
            {
                Cursor.visible = false;
                return;
            }
            // A zero hotspot makes the texture's top-left corner the click point.
            Cursor.SetCursor(cursorTexture, Vector2.zero, CursorMode.Auto);
            Cursor.visible = true;
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            // A null texture restores the default cursor, and showing it undoes any hiding done on
            // enter.
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            Cursor.visible = true;
        }
    }
}
