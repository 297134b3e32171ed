/*
 * Lets any component supply a player nickname to the stat senders.
 */
namespace TALLELIX.UtilitySystem.AppInfoStats
{
    public interface INicknameProvider
    {
        string GetNickname();
    }
}
