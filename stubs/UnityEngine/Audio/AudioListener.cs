// Stand-in of the Unity engine API: AudioListener (the scene's ears; the toolkit reads its Transform).
namespace UnityEngine
{
    public sealed class AudioListener : Behaviour { }
}
