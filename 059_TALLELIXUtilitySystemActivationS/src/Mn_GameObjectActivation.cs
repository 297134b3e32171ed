/*
 * Switches groups of GameObjects on or off from a serialized list of entries, each pairing objects
 * with one activation type. ApplyModification walks the entries in order and applies each type.
 * ApplyReverseModification walks the same list and applies the opposite, so the two are used as a
 * pair, forward first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.UtilitySystem.ActivationSystem
{
    public class Mn_GameObjectActivation : MonoBehaviour
    {
        /// <summary>
        /// Entries run in list order, so an object listed in two entries ends with the last one's
        /// effect. For example, Activate then Deactivate leaves it inactive.
        /// </summary>
        [SerializeField] private List<S_ChangeActivationObjects> targets;
        
        public void ApplyModification()
        {
            foreach (var item in targets)
            {
                switch (item.activationType)
                {
                    case E_ActivationType.Activate:
                        foreach (var obj in item.objectsToChange)
                        {
                            obj.SetActive(true);
                        }
                        break;
                    case E_ActivationType.Deactivate:
                        foreach (var obj in item.objectsToChange)
                        {
                            obj.SetActive(false);
                        }
                        break;
                    case E_ActivationType.Change:
                        foreach (var obj in item.objectsToChange)
                        {
                            // Toggles activeSelf as it is at call time, not activeInHierarchy.
                            obj.SetActive(!obj.activeSelf);
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Activate and Deactivate entries are set to the opposite fixed state, not to their state
        /// before ApplyModification. Only Change entries return to where they were, because
        /// toggling twice cancels out.
        /// </summary>
        public void ApplyReverseModification()
        {
            foreach (var item in targets)
            {
                switch (item.activationType)
                {
                    case E_ActivationType.Activate:
                        foreach (var obj in item.objectsToChange)
                        {
                            obj.SetActive(false);
                        }
                        break;
                    case E_ActivationType.Deactivate:
                        foreach (var obj in item.objectsToChange)
                        {
                            obj.SetActive(true);
                        }
                        break;
                    case E_ActivationType.Change:
                        foreach (var obj in item.objectsToChange)
                        {
                            obj.SetActive(!obj.activeSelf);
                        }
                        break;
                }
            }
        }
    }
}
