/*
 * Base state for pooled events: a name mirrored onto the GameObject, and an active flag that
 * subclasses check before raising their listeners.
 */
using UnityEngine;

namespace TALLELIX.UtilitySystems.EventSystem
{
    public abstract class Mn_Event : MonoBehaviour
    {
        [SerializeField] protected string eventName = "Event";

        /// <summary>
        /// Starts false, so an event raises nothing until ActiveEvent is called.
        /// </summary>
        protected bool active;
        
        public void ActiveEvent()
        {
            active = true;
        }
        
        public void DeactiveEvent()
        {
            active = false;
        }
        
        public string GetName()
        {
            return eventName;
        }
        
        public void SetName(string _name)
        {
            eventName = _name;
            // Keeps the GameObject name equal to the event name, so logs that use name show it.
            gameObject.name = _name;
        }

        public bool IsActive()
        {
            return active;
        }

    }
}
