/*
 * Logs a fixed message when called, usable as an event listener.
 */
using UnityEngine;

namespace TALLELIX.UtilitySystems.EventSystem
{
    public class EventUserExample : MonoBehaviour
    {
        public void EventCallBack()
        {
            Debug.Log("Event called");
        }
    }
    
}
