/*
 * Keeps copies of a template GameObject ready for reuse. Spare copies sit inactive under
 * deactiveParent, and copies in use are moved under activeParent. Awake creates the first batch of
 * poolStack copies. When the Get methods find no inactive copy, they create another batch and
 * search again. Activate and Deactivate act only on objects in objectList, and lookups remove
 * entries that have been destroyed as they scan. PrepareObjectList does nothing unless both the
 * template and deactiveParent are set.
 */
using UnityEngine;
using System.Collections.Generic;
using TALLELIX.LibrariesExtensions.GameObjectExtension;

namespace TALLELIX.UtilitySystems.PoolingSystem {
    public class Mn_Pooler : MonoBehaviour
    {
        private const int MIN_POOL_STACK = 1;

        /// <summary>
        /// Batch size: the number of copies created in Awake and again each time the pool runs dry.
        /// With a value of 3, the pool holds 3 copies, then 6, then 9.
        /// </summary>
        [SerializeField][Min(MIN_POOL_STACK)] private int poolStack = 1;
        [SerializeField] private GameObject poolableObject;
        [SerializeField] private GameObject activeParent;
        [SerializeField] private GameObject deactiveParent;
        /// <summary>
        /// Holds every copy this pool owns, active or not; membership here is what lets Activate
        /// and Deactivate act on an object.
        /// </summary>
        protected List<GameObject> objectList = new List<GameObject>();

        private void OnValidate()
        {
            // Keeps the inspector value at or above the minimum while editing.
            if (poolStack < MIN_POOL_STACK) poolStack = MIN_POOL_STACK;
        }

        private void Awake()
        {
            if (poolStack < MIN_POOL_STACK) poolStack = MIN_POOL_STACK;
            PrepareObjectList();
        }

        private void PrepareObjectList()
        {
            // Adds one batch to whatever is already in the list; it does not reset the pool.
            int amountToCreate = Mathf.Max(MIN_POOL_STACK, poolStack);
            // When nothing is created, callers notice because the list count stays the same.
            if (poolableObject == null)
            {
                Debug.LogError("[POOL] poolableObject is null on " + gameObject.name + ". Cannot prepare pool.");
                return;
            }
            if (deactiveParent == null)
            {
                Debug.LogError("[POOL] deactiveParent is null on " + gameObject.name + ". Cannot prepare pool.");
                return;
            }
            for (int i = 0; i < amountToCreate; i++)
            {
                GameObject obj = Instantiate(poolableObject, deactiveParent.transform);
                objectList.Add(obj);
                // The Add must come first, because DeactivateObject ignores objects that are not
                // in the list.
                DeactivateObject(obj);
            }
        }

        public void ActivateObject(GameObject obj, bool attachToActiveParent = true)
        {
            if (obj == null) { Debug.Log("Error! The GameObject is null and cannot be activated."); return; }
            if (activeParent == null) { Debug.Log("Error! The activeParent is null and cannot be activated."); return; }

            // Objects the pool does not own are only logged, never changed.
            if (objectList.Contains(obj))
            {
                obj.SetActive(true);
                if (attachToActiveParent)
                {
                    obj.transform.SetParent(activeParent.transform);
                }
                else
                {
                    // A null parent moves the object to the scene root.
                    obj.transform.SetParent(null);
                }
                // In both cases the object is placed at activeParent's position.
                obj.transform.position = activeParent.transform.position;
            }
            else
            {
                Debug.LogWarning("Error! The GameObject " + obj.name + " is not in the Pooler " + gameObject.name + " and cannot be activated.");
            }
        }

        public void ActivateComponent<T>(T component, bool attachToActiveParent = true) where T : MonoBehaviour
        {
            if (component == null) { Debug.LogWarning("Error! The component is null and cannot be activated."); return; }
            ActivateObject(component.gameObject, attachToActiveParent);
        }

        public void DeactivateObject(GameObject obj)
        {
            if (obj == null) { Debug.Log("Error! The GameObject is null and cannot be deactivated."); return; }
            if (deactiveParent == null) { Debug.Log("Error! The deactiveParent is null and cannot be deactivated."); return; }

            if (objectList.Contains(obj))
            {
                // Deactivating parks the object under deactiveParent, where
                // GetFirstAvailableObject looks for free copies.
                obj.SetActive(false);
                obj.transform.SetParent(deactiveParent.transform);
            }
            else
            {
                Debug.Log("Error! The GameObject " + obj.name + " is not in the Pooler " + gameObject.name + " and cannot be deactivated.");
            }
        }

        public void DeactivateComponent<T>(T component) where T : MonoBehaviour
        {
            if (component == null) { Debug.Log("Error! The component is null and cannot be dectivated."); return; }
            DeactivateObject(component.gameObject);
        }

        /// <summary>
        /// Scans from the end so that RemoveAt on destroyed entries does not shift indices still to
        /// be visited; the newest copies are tried first.
        /// </summary>
        public GameObject GetFirstAvailableObject()
        {
            for (int i = objectList.Count - 1; i >= 0; i--)
            {
                GameObject obj = objectList[i];
                if (obj == null)
                {
                    objectList.RemoveAt(i);
                    continue;
                }
                // A copy is free only if it is inactive and a direct child of deactiveParent; if
                // deactiveParent is null, any inactive copy counts.
                bool isInsideDeactivePool = deactiveParent != null && deactiveParent.GetChildren() != null && deactiveParent.GetChildren().Contains(obj);
                if (!obj.activeInHierarchy && (deactiveParent == null || isInsideDeactivePool))
                {
                    // Activates and reparents the copy but does not move it; ActivateObject is the
                    // method that sets the position.
                    obj.SetActive(true);
                    if (activeParent != null) obj.transform.SetParent(activeParent.transform);
                    return obj;
                }
            }
            if (poolStack < MIN_POOL_STACK) poolStack = MIN_POOL_STACK;
            int countBefore = objectList.Count;
            PrepareObjectList();
            // If PrepareObjectList added nothing (template or deactiveParent missing), this
            // returns null instead of recursing forever. Otherwise the retry finds one of the new
            // copies; for example, 3 copies all in use with poolStack 3 become 6 entries, and one
            // of them is returned.
            if (objectList.Count == countBefore) return null;
            return GetFirstAvailableObject();
        }

        /// <summary>
        /// Unlike the GameObject version, this neither activates the copy nor checks its parent; it
        /// returns T from the first inactive entry, which is null if that object has no T.
        /// </summary>
        public T GetFirstAvailableComponent<T>() where T : MonoBehaviour
        {
            for (int i = objectList.Count - 1; i >= 0; i--)
            {
                GameObject obj = objectList[i];
                if (obj == null) { objectList.RemoveAt(i); continue; }
                if (!obj.activeInHierarchy) return obj.GetComponent<T>();
            }
            if (poolStack < MIN_POOL_STACK) poolStack = MIN_POOL_STACK;
            int countBefore = objectList.Count;
            PrepareObjectList();
            if (objectList.Count == countBefore) return null;
            return GetFirstAvailableComponent<T>();
        }

        /// <summary>
        /// Builds a new list on each call, in reverse order of objectList.
        /// </summary>
        public List<GameObject> GetActiveObjects()
        {
            List<GameObject> activeObjects = new List<GameObject>();
            for (int i = objectList.Count - 1; i >= 0; i--)
            {
                GameObject obj = objectList[i];
                if (obj == null) { objectList.RemoveAt(i); continue; }
                if (obj.activeInHierarchy) activeObjects.Add(obj);
            }
            return activeObjects;
        }

        public List<T> GetActiveComponents<T>() where T : Component
        {
            List<T> activeComponents = new List<T>();
            for (int i = objectList.Count - 1; i >= 0; i--)
            {
                GameObject obj = objectList[i];
                if (obj == null) { objectList.RemoveAt(i); continue; }
                if (obj.activeInHierarchy)
                {
                    T comp = obj.GetComponent<T>();
                    if (comp != null) activeComponents.Add(comp);
                }
            }
            return activeComponents;
        }

        /// <summary>
        /// Compares by reference and removes destroyed entries while searching.
        /// </summary>
        public bool HasElement(GameObject obj)
        {
            if (obj == null) return false;
            for (int i = objectList.Count - 1; i >= 0; i--)
            {
                if (objectList[i] == null) { objectList.RemoveAt(i); continue; }
                if (objectList[i] == obj) return true;
            }
            return false;
        }

        /// <summary>
        /// Adopts an object created elsewhere and parks it inactive under deactiveParent, or under
        /// this pooler if deactiveParent is null. An object already in the list is left unchanged.
        /// </summary>
        public void RegisterExternalObject(GameObject obj)
        {
            if (obj == null) { Debug.LogWarning("[POOL REGISTER] ❌ Attempted to register a null object."); return; }
            if (!objectList.Contains(obj))
            {
                objectList.Add(obj);
                obj.SetActive(false);
                obj.transform.SetParent(deactiveParent != null ? deactiveParent.transform : transform);
                Debug.Log("[POOL REGISTER] ✅ Object manually registered to pool: " + obj.name);
            }
            else
            {
                Debug.Log("[POOL REGISTER] ⚠️ Object already exists in the pool: " + obj.name);
            }
        }

        public bool HasComponent<T>(T component) where T : MonoBehaviour
        {
            if (component == null) return false;
            for (int i = objectList.Count - 1; i >= 0; i--)
            {
                GameObject obj = objectList[i];
                if (obj == null) { objectList.RemoveAt(i); continue; }
                // GetComponent returns the first T on each object, so a second T on the same
                // object will not match.
                if (obj.GetComponent<T>() == component) return true;
            }
            return false;
        }

        /// <summary>
        /// Makes newPoolableObject the template: the free copies parked under deactiveParent are
        /// destroyed and a new set is made from it; copies in use stay in the pool.
        /// </summary>
        public void ChangePoolableObject(GameObject newPoolableObject)
        {
            poolableObject = newPoolableObject;
            // deactiveParent must be set, since its transform is read here; entries parked under
            // it are dropped from the list before they are destroyed.
            objectList.RemoveAll(obj => obj == null || obj.transform.parent == deactiveParent.transform);
            deactiveParent.DestroyAllChildren();
            // Refills one batch from the new template.
            PrepareObjectList();
        }
        public GameObject GetPoolableObject() { return poolableObject; }
    }
}
