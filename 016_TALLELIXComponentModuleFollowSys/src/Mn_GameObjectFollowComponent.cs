/*
 * Adds a serialized target of Transform type T to the follow component, with methods to set and
 * read it, while subclasses still work out the followed position.
 */
using UnityEngine;

namespace TALLELIX.ComponentModule.FollowSystem
{
    public abstract class Mn_GameObjectFollowComponent<T> : Mn_FollowComponent
        where T : Transform
    {
        [SerializeField] protected T target;

        protected abstract override Vector3 CalculateTargetPosition();


        public void SetTarget(T _target)
        {
            // A null target clears the target, as the snap components do when the contact ends.
            if (_target == null)
            {
                target = null;
                if (debugMode)
                {
                    Debug.Log("Target is null");
                }

                return;
            }

            // A running move keeps the target position it read at its start.
            target = _target;
            if (debugMode)
            {
                Debug.Log("Target set to: " + _target.name);
            }
        }

        public T GetTarget()
        {
            return target;
        }
    }
}
