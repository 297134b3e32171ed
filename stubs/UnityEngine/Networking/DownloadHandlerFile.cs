// Stand-in of the Unity engine API: DownloadHandlerFile writes the reply's bytes to a file.
using System.IO;

namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string m_Path;

        public DownloadHandlerFile(string path) { m_Path = path; }

        public bool removeFileOnAbort { get; set; }

        protected override void Receive(byte[] body)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(m_Path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllBytes(m_Path, body);
            m_Data = null;
        }
    }
}
