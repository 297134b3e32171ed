// Stand-in of the Unity engine API: DownloadHandlerBuffer keeps the reply's bytes.
namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerBuffer : DownloadHandler { }
}
