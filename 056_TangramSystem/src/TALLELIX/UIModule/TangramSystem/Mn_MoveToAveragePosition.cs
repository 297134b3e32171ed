/*
 * Moves this object by the offset that would bring one given object's position onto another's,
 * carrying its whole hierarchy along.
 */
using UnityEngine;

namespace TALLELIX.UIModule.TangramSystem
{
    public class Mn_MoveToAveragePosition : MonoBehaviour
    {
        //Sposta il gameObject dove c'è l'altro object, il secondo verrà centrato sul primo
        public void MoveToPosition(GameObject childObject, GameObject targetObject)
        {
            if (childObject == null || targetObject == null)
            {
                Debug.LogError("Uno o più GameObject sono null.");
                return;
            }

            Vector3 childPosition = childObject.transform.position;
            Vector3 targetPosition = targetObject.transform.position;

            // Example: child at (1,2,0) and target at (4,2,0) give offset (3,0,0). The child lands
            // on the target only if it is under this object.
            Vector3 offset = targetPosition - childPosition;

            gameObject.transform.position += offset;
        }
    }
}
