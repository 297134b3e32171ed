// Stand-in of the Unity engine API: VideoPlayer keeps its source settings (no video is decoded or shown).
namespace UnityEngine.Video
{
    public enum VideoSource { Url = 1 }

    public sealed class VideoPlayer : Behaviour
    {
        public VideoSource source { get; set; }
        public string url { get; set; }
        public bool playOnAwake { get; set; } = true;

        /// <summary>Nothing is decoded here.</summary>
        public void Prepare() { }
    }
}
