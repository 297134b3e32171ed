/*
 * Marker type that limits invokers to game commands, adding no members.
 */
namespace TALLELIX.DesignPattern.Command
{
    public interface IGameCommand : ICommandBase
    {
    }
}
