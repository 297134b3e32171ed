/*
 * Contract for a reversible action: Execute applies it, Undo reverses it.
 */
namespace TALLELIX.DesignPattern.Command
{
    public interface ICommandBase
    {
        void Execute();

        void Undo();
    }
}
