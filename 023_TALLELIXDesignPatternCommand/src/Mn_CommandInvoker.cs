/*
 * Unity component that creates its invoker of type CT in Awake and forwards calls to it, so the
 * history can be attached to a GameObject.
 */
using UnityEngine;

namespace TALLELIX.DesignPattern.Command
{
    public abstract class Mn_CommandInvoker<CT, I> : MonoBehaviour, ICommandInvoker<I> where CT : CommandInvoker<I>, new()
        where I : ICommandBase
    {
        CT _commandTracker;
        [SerializeField] bool _canRedo;

        void Awake()
        {
            _commandTracker = new CT();
        }
        
        public void SetCanRedo(bool canRedo)
        {
            _canRedo = canRedo;
        }

        public void Execute(I command)
        {
            _commandTracker.Execute(command);
        }

        public void Undo()
        {
            _commandTracker.Undo();
        }

        public void Redo()
        {
            // Redo needs both this serialized flag, false unless set in the Inspector or by
            // SetCanRedo, and the inner invoker's own flag.
            if (!_canRedo) return;

            _commandTracker.Redo();
        }
    }
}
