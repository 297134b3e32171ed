// Stand-in of the Unity engine API: the UnityEngine.Audio namespace that the toolkit imports (no mixer is rebuilt).
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
