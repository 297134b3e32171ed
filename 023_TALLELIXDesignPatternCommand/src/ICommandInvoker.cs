/*
 * Contract for running commands and stepping back and forward through them.
 */
namespace TALLELIX.DesignPattern.Command
{
    public interface ICommandInvoker<I> where I : ICommandBase
    {
        void SetCanRedo(bool canRedo);

        void Execute(I command);

        void Undo();
        void Redo();
    }
}
