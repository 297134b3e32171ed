/*
 * Concrete invoker for game commands, built with redo enabled.
 */
namespace TALLELIX.DesignPattern.Command
{
    public class GameCommandInvoker : CommandInvoker<IGameCommand>
    {
        public GameCommandInvoker() : base(true)
        {
        }
    }
}
