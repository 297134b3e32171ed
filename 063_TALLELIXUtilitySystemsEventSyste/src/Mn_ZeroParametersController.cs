/*
 * Name-based front end for events with no arguments. Each call resolves the name through GetEvent,
 * which creates the event if needed. InvokeEvent also sets an animator trigger of the same name.
 */
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.UtilitySystems.EventSystem
{
    public class Mn_ZeroParametersController : Mn_EventsController<Mn_Event_ZeroParameters>
    {
          [SerializeField] private Animator animator;
         public void SubScribeToEvent(string _name,UnityAction action)
         {
             GetEvent(_name).AddListener(action);
         }
         
         public void UnSubscribeToEvent(string _name,UnityAction action)
         {
             GetEvent(_name).RemoveListener(action);
         }
         
         public void InvokeEvent(string _name)
         {
             Mn_Event_ZeroParameters _event = GetEvent(_name);
             // The trigger is skipped when no animator is assigned or its GameObject is inactive
             // in the hierarchy.
             if (animator != null && animator.gameObject.activeInHierarchy)
             {
                 animator.SetTrigger(_name);
             }

             _event.Invoke();
         }
    }
}
