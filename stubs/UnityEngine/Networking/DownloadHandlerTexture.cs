// Stand-in of the Unity engine API: DownloadHandlerTexture decodes the reply (PNG/JPG) into a Texture2D on the main thread.
namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Texture;

        public DownloadHandlerTexture(bool readable) { }

        /// <summary>The decoded texture; null before the reply or when it is no image.</summary>
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null && m_Data != null)
                {
                    var tex = new Texture2D(2, 2);
                    if (tex.LoadImage(m_Data)) m_Texture = tex;
                }
                return m_Texture;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }
}
