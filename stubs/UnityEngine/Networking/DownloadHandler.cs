// Stand-in of the Unity engine API: DownloadHandler, what a UnityWebRequest does with the reply's body.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public abstract class DownloadHandler : IDisposable
    {
        protected byte[] m_Data;

        public virtual byte[] data => m_Data;
        public virtual string text => m_Data == null ? null : Encoding.UTF8.GetString(m_Data);

        /// <summary>Stand-in only: the whole body, once the reply is in.</summary>
        internal void ReceiveData(byte[] body)
        {
            m_Data = body;
        }

        public virtual void Dispose() { }
    }
}
