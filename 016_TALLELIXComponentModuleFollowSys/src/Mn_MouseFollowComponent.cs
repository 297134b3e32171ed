/*
 * Follows the mouse pointer: the target is its screen position with z taken from this object, or
 * the owner's own position when the pointer is off screen.
 */
using UnityEngine;

namespace TALLELIX.ComponentModule.FollowSystem
{
    public class Mn_MouseFollowComponent : Mn_2DFollowComponent
    {
        protected override Vector3 CalculateTargetPosition()
        {
            Vector3 mousePosition = Input.mousePosition;
            // The bounds include the screen edges.
            if (mousePosition.x >= 0 && mousePosition.x <= Screen.width &&
                mousePosition.y >= 0 && mousePosition.y <= Screen.height)
            {
                mousePosition = new Vector3(mousePosition.x, mousePosition.y, Camera.main.nearClipPlane);
                mousePosition.z = transform.position.z;
                return mousePosition;
            }
            // Return the current object position if the mouse is outside the screen area
            return Owner.transform.position;
        }
    }
}
