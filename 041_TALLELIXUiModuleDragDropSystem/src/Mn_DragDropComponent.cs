using UnityEngine;
using UnityEngine.Events;
using TALLELIX.ComponentModule.GenericComponent;
using TALLELIX.DesignPattern.StateMachine;

namespace TALLELIX.UiModule.DragDropSystem
{
    /// <summary>
    /// This component implements drag and drop functionality for UI elements.
    /// Insert behavior into onDrag and onDrop events to define what happens when the element is dragged and dropped.
    /// </summary>
    public class Mn_DragDropComponent : Mn_TALLELIXComponent
    {
        [SerializeField] private Mn_StateMachine stateMachine;
        [SerializeField] bool isDraggable = true;
        
        [SerializeField] public UnityEvent onDrag;
        [SerializeField] public UnityEvent onDrop;
        
        /// <summary>
        /// Calls base.Awake first so inherited setup (including debugMode) is ready before the
        /// state machine starts; Initialize receives this component, so stateMachine must be
        /// assigned in the Inspector.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            stateMachine.Initialize(this);
        }
        
        public void InvokeOnDrag()
        {
            if (isDraggable)
            {
                onDrag?.Invoke();
                if (debugMode)
                {
                    Debug.Log("onDrag invoked");
                }
            }
            
        }
        
        public void InvokeOnDrop()
        {
            // When isDraggable is false, a drop is ignored just like a drag, so disabling mid-drag
            // drops the onDrop reaction too.
            if (isDraggable)
            {
                onDrop?.Invoke();
                if (debugMode)
                {
                    Debug.Log("onDrop invoked");
                }
            }
        }

        /// <summary>
        /// Only gates future InvokeOnDrag/InvokeOnDrop calls; listeners already running are not
        /// stopped.
        /// </summary>
        public void SetDraggable(bool value)
        {
            isDraggable = value;
            if (debugMode)
            {
                Debug.Log("isDraggable set to " + value);
            }
        }
    }
}
