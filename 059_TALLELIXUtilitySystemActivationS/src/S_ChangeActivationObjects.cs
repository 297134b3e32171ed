/*
 * Defines the serialized entry that the activation component reads: a list of objects and how to
 * change them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.UtilitySystem.ActivationSystem
{
    public enum E_ActivationType
    {
        Activate,
        Deactivate,
        Change
    }
    
    [System.Serializable]
    public struct S_ChangeActivationObjects
    {
        [SerializeField] public List<GameObject> objectsToChange;
        [SerializeField] public E_ActivationType activationType;
    }
}
