/*
 * Scans loaded scenes for MonoBehaviour components that can be cast to T and returns them in a new
 * list, which is empty when none match.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.UtilitySystems.InterfaceFounder {
    public static class InterfaceFinder {
        public static List<T> FindAllInterfaces<T>() where T: class {
            List<T> interfaces = new List<T>();
            
            // Passing true also returns components on inactive GameObjects.
            MonoBehaviour[] monoBehaviours = GameObject.FindObjectsOfType<MonoBehaviour>(true);

            foreach (MonoBehaviour monoBehaviour in monoBehaviours) {
                // The type test lets T be an interface that MonoBehaviour itself doesn't
                // implement.
                if (monoBehaviour is T inter)
                    interfaces.Add(inter);
            }
            
            return interfaces;
        }
    }
}
