/*
 * Moves objects between two parents. AddObject puts them under this singleton's own object, and
 * RemoveObject puts them under the serialized otherGameObject.
 */
using UnityEngine;
using TALLELIX.DesignPattern.Singleton;

namespace TALLELIX.UIModule.TangramSystem
{
    public class FrontUi : Mn_Singleton<FrontUi>
    {
        [SerializeField]
        private GameObject otherGameObject;

        public void AddObject(GameObject obj)
        {
            obj.transform.SetParent(gameObject.transform);
        }

        public void RemoveObject(GameObject obj)
        {
            obj.transform.SetParent(otherGameObject.transform);
        }
    }
}
