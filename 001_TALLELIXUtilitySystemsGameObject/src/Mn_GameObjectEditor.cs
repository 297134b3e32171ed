/*
 * Hides the attached GameObject during its first frame update.
 */
using UnityEngine;

namespace TALLELIX.UtilitySystems.GameObjectEditorSystem
{
    public class Mn_GameObjectEditor : MonoBehaviour
    {
        void Update()
        {
            // Once inactive, Update stops running until the object is reactivated.
            gameObject.SetActive(false);
        }
    }
}
