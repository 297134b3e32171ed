/*
 * Component form of the game command invoker, with no added members.
 */
namespace TALLELIX.DesignPattern.Command
{
    public class Mn_GameCommandInvoker : Mn_CommandInvoker<GameCommandInvoker, IGameCommand>
    {
    }
}
