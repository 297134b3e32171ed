/*
 * Wraps a single-argument UnityEvent behind the active flag from Mn_Event. Listeners can be added
 * or removed at any time, but Invoke forwards the argument only while the event is active, and it
 * logs either outcome.
 */
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.UtilitySystems.EventSystem
{
    public abstract class Mn_Event_OneParameters<T> : Mn_Event
    {
        [SerializeField] private UnityEvent<T> baseEvent = new UnityEvent<T>();
        public void AddListener(UnityAction<T> action)
        {
            baseEvent.AddListener(action);
        }
        
        public void RemoveListener(UnityAction<T> action)
        {
            baseEvent.RemoveListener(action);
        }
        
        public void Invoke(T parameter)
        {
            if (active)
            {
                // Here name is the GameObject name, which SetName keeps equal to the event name.
                Debug.Log("Event " + name + " invoked");
                baseEvent.Invoke(parameter);
            }
            else
            {
                Debug.Log("Event " + name + " is not active");
            }

          
        }
    }
}
