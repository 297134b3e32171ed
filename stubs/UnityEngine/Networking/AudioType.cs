// Stand-in of the Unity engine API: AudioType (the values the toolkit names).
namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14, WAV = 20 }
}
