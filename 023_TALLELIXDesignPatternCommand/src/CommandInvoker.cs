/*
 * Keeps an undo/redo history in two stacks: Execute runs a command and pushes it for undo, Undo
 * reverses the newest command and moves it to the redo stack, and Redo re-runs it and moves it
 * back.
 */
using System.Collections.Generic;

namespace TALLELIX.DesignPattern.Command
{
    public abstract class CommandInvoker<I> : ICommandInvoker<I> where I : ICommandBase
    {
        bool _canRedo;

        readonly Stack<I> _undoStack = new();
        readonly Stack<I> _redoStack = new();

        protected CommandInvoker(bool canRedo = true)
        {
            _canRedo = canRedo;
        }

        public void SetCanRedo(bool canRedo)
        {
            _canRedo = canRedo;
        }

        public void Execute(I command)
        {
            command.Execute();
            _undoStack.Push(command);
            // Any new command discards the redo history, so after A, B, undo B, then C, B can no
            // longer be redone.
            _redoStack.Clear();
        }

        public void Undo()
        {
            if (_undoStack.Count == 0) return;

            var command = _undoStack.Pop();
            command.Undo();
            _redoStack.Push(command);
        }

        public void Redo()
        {
            if (!_canRedo) return;
            if (_redoStack.Count == 0) return;

            var command = _redoStack.Pop();
            command.Execute();
            _undoStack.Push(command);
        }
    }
}
