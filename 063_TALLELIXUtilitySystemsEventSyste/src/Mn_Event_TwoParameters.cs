/*
 * Works like the one-argument event but carries two typed arguments, passed in order to a
 * two-argument UnityEvent. Invoke logs and raises listeners only while the event is active.
 */
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.UtilitySystems.EventSystem
{
    public abstract class Mn_Event_TwoParameters<T,T1> : Mn_Event
    {
        [SerializeField] private UnityEvent<T,T1> baseEvent = new UnityEvent<T,T1>();
        public void AddListener(UnityAction<T,T1> action)
        {
            baseEvent.AddListener(action);
        }
        
        public void RemoveListener(UnityAction<T,T1> action)
        {
            baseEvent.RemoveListener(action);
        }
        
        public void Invoke(T parameter,T1 parameter1)
        {
            if (active)
            {
                Debug.Log("Event " + name + " invoked");
                baseEvent.Invoke(parameter,parameter1);
            }
            else
            {
                // An inactive event drops the call, but its listeners stay registered and fire
                // again after ActiveEvent.
                Debug.Log("Event " + name + " is not active");
            }

          
        }
        
    }
}
