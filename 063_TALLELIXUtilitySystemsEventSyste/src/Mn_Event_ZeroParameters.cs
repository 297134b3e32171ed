/*
 * Concrete event with no arguments: listeners attach to a UnityEvent, and Invoke raises them only
 * while the event is active.
 */
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.UtilitySystems.EventSystem
{
    public class Mn_Event_ZeroParameters : Mn_Event
    {
        [SerializeField] private UnityEvent baseEvent = new UnityEvent();
        
            
        public void AddListener(UnityAction action)
        {
            baseEvent.AddListener(action);
        }
        
        public void RemoveListener(UnityAction action)
        {
            baseEvent.RemoveListener(action);
        }
        
        public void Invoke()
        {
            // Unlike the typed variants, an inactive event is skipped silently, with no log.
            if (active)
            {
                baseEvent.Invoke();
            }
        }
        
    }
}
