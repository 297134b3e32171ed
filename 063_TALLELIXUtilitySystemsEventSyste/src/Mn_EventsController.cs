/*
 * Finds events by name among the pool's active components and takes a fresh one from the pool on
 * first use. GetEvent falls back to ActiveNewEvent, so subscribing to, invoking or deactivating an
 * unknown name first creates and activates an event under that name.
 */
using UnityEngine;
using TALLELIX.UtilitySystems.PoolingSystem;

namespace TALLELIX.UtilitySystems.EventSystem
{
    public abstract class Mn_EventsController <T> : MonoBehaviour where T: Mn_Event
    {
        [SerializeField] private Mn_Pooler eventsPooler;
        
         public T  ActiveNewEvent(string _name)
        {
            // An empty name is refused and yields null.
            if (_name == "")
            {
                Debug.LogError("Event name is empty");
                return null;
            }
            
            T _event = eventsPooler.GetFirstAvailableComponent<T>();
            eventsPooler.ActivateComponent(_event,true);
            _event.SetName(_name);
            _event.ActiveEvent();
            
            
            return _event;


            
        } 
        
        public void DeactiveEvent(string _name)
        {
            T _event = GetEvent(_name);
            _event.DeactiveEvent();
            eventsPooler.DeactivateComponent(_event);
        }

        protected T GetEvent(string _name)
        {
            foreach (T _event in eventsPooler.GetActiveComponents<T>())
            {
                // The match is exact and case-sensitive, and the first active event with that name
                // is returned.
                if (_event.GetName() == _name)
                {
                    return _event;
                }
            }

            return ActiveNewEvent(_name);
        }

    }
}
