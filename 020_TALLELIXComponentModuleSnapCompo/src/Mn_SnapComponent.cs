using System.Collections.Generic;
using TALLELIX.ComponentModule.FollowSystem;
using TALLELIX.ComponentModule.GenericComponent;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.ComponentModule.SnapComponent
{
    /// <summary>
    /// SnapComponent is a base class that represents a snapping system.
    /// </summary>
    /// <typeparam name="T">The type of FollowComponent being used.</typeparam>
    /// <typeparam name="T1">The type of Target (2D/3D) being used.</typeparam>
    /// <typeparam name="T2">The type of Collider (Collider2D/Collider) being used.</typeparam>
    public abstract class Mn_SnapComponent<T, T1, T2> : Mn_TALLELIXComponent
        where T : Mn_GameObjectFollowComponent<T1> where T1 : Transform
    {
        /// <summary>
        /// The tags of GameObjects that can trigger the snap component.
        /// </summary>
        [SerializeField] protected List<string> tags;

        /// <summary>
        /// The follow component used to handle the snapping behavior.
        /// </summary>
        [SerializeField] protected T followComponent;

        /// <summary>
        /// Event invoked when a collision with a tagged GameObject is detected.
        /// </summary>
        public UnityEvent<GameObject> onCollisionEnterWithTag;

        /// <summary>
        /// Event invoked when a collision exit with a tagged GameObject is detected.
        /// </summary>
        public UnityEvent<GameObject> onCollisionExitWithTag;

        /// <summary>
        /// Event invoked when the snap component is triggered successfully.
        /// </summary>
        public UnityEvent<GameObject> onSnapTriggerSucceeded;

        /// <summary>
        /// Event invoked when the snap component fails to trigger.
        /// </summary>
        public UnityEvent onSnapTriggerFailed;

        /// <summary>
        /// Called when the script instance is being loaded.
        /// Initializes the SnapComponent and deactivates the follow component.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // This only logs; with no follow component the next call throws, so the field must be
            // set in the inspector.
            CheckFollowComponent();
            // The follower starts inactive so nothing moves until TriggerSnap turns it on.
            DeactiveFollowComponent();
        }

        private void CheckFollowComponent()
        {
            if (followComponent == null)
            {
                Debug.LogError(gameObject.name + ": Follow component is missing.");
            }
        }

        /// <summary>
        /// Deactivates the follow component to disable snapping behavior.
        /// </summary>
        private void DeactiveFollowComponent()
        {
            // This disables the follower's whole GameObject, along with any other components on
            // it.
            followComponent.gameObject.SetActive(false);
            if (debugMode) Debug.Log(gameObject.name + ": Follow component deactivated.");
        }

        /// <summary>
        /// Activates the follow component to enable snapping behavior.
        /// </summary>
        private void ActiveFollowComponent()
        {
            followComponent.gameObject.SetActive(true);
            if (debugMode) Debug.Log(gameObject.name + ": Follow component activated.");
        }

        /// <summary>
        /// Handles the collision enter event from a Collider.
        /// </summary>
        /// <param name="collision">The collider that entered collision.</param>
        public virtual void HandleCollisionEnter(T2 collision) { }

        /// <summary>
        /// Handles the collision exit event from a Collider.
        /// </summary>
        /// <param name="collision">The collider that exited collision.</param>
        public virtual void HandleCollisionExit(T2 collision) { }

        /// <summary>
        /// Triggers the snapping behavior if a target is available.
        /// </summary>
        public void TriggerSnap()
        {
            // A target exists only between a tagged contact and the exit from that same object.
            if (followComponent.GetTarget() != null)
            {
                // Activate the follow component and start following the target
                ActiveFollowComponent();
                // Activated first so the follower's GameObject is enabled before it starts
                // following.
                followComponent.StartFollow();
            }
            else
            {
                // Trigger snap failed event
                onSnapTriggerFailed?.Invoke();
                if (debugMode) Debug.Log("onSnapTriggerFailed event triggered.");
            }
        }

        /// <summary>
        /// Handles the success of the snapping behavior.
        /// </summary>
        public void TriggerOnSnapSucceeded()
        {
            // Deactivated before the event, so listeners see the follower already stopped; the
            // target stays set.
            DeactiveFollowComponent();
            // Needs a target; if it was cleared by an exit before this call, GetTarget() is null
            // and this throws.
            onSnapTriggerSucceeded?.Invoke(followComponent.GetTarget().gameObject);
            if (debugMode) Debug.Log("onSnapTriggerSucceeded event triggered.");
        }
    }
}
