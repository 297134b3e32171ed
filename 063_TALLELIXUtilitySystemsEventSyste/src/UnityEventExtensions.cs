/*
 * Reports whether a UnityEvent has a serialized, persistent listener for the given target object
 * and method name.
 */
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.UtilitySystems.EventSystem
{
    public static class UnityEventExtensions
    {
        public static bool ContainsMethod<T>(this T unityEvent, Object target, string methodName) where T : UnityEventBase
        {
            // A null event, a null target or an empty method name yields false instead of
            // throwing.
            if (unityEvent == null || target == null || string.IsNullOrEmpty(methodName))
                return false;

            // Listeners added at runtime with AddListener are not persistent, so this loop never
            // finds them.
            for (int i = 0; i < unityEvent.GetPersistentEventCount(); i++)
            {
                if (unityEvent.GetPersistentTarget(i) == target &&
                    unityEvent.GetPersistentMethodName(i) == methodName)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
