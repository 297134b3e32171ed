/*
 * Example caller that takes a free object from the pooler, activates it and records it, then hands
 * the oldest recorded object back to the pool first.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TALLELIX.UtilitySystems.PoolingSystem {
    public class Mn_PoolerUserExample : MonoBehaviour
    {
        [SerializeField] private Mn_Pooler pooler;
        private List<GameObject> objectList = new List<GameObject>();
        public void ActivateObject()
        {
            GameObject obj = pooler.GetFirstAvailableObject();
            pooler.ActivateObject(obj);
            objectList.Add(obj);
        }

        public void DeactivateObject()
        {
            GameObject obj = objectList[0];
            objectList.RemoveAt(0);
            pooler.DeactivateObject(obj);
        }
    }
}
