using UnityEngine;

namespace TALLELIX.ComponentModule.FollowSystem
{
    public class Mn_TouchFollowComponent : Mn_2DFollowComponent
    {
        protected override Vector3 CalculateTargetPosition()
        {
            if (Input.touchCount > 0)
            {
                // Only the first touch is followed; other fingers are ignored.
                Touch touch = Input.GetTouch(0);
                Vector3 touchPosition = new Vector3(touch.position.x, touch.position.y, Camera.main.nearClipPlane);
                // Keep the z component of the touch position equal to that of the object
                touchPosition.z = transform.position.z;
                return touchPosition;
            }

            // Return the current object position if no touch is detected
            return Owner.transform.position;
        }
    }
}
