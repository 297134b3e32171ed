/*
 * Lists the channel kinds used to target volume, mute and clip routing.
 */
namespace TALLELIX.GameplaySystem.AudioSystem
{
    public enum E_AudioChannelType
    {
        None,
        Master,
        Music,
        Environment,
        Effects
    }
}
