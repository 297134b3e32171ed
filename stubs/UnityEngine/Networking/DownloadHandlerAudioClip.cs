// Stand-in of the Unity engine API: DownloadHandlerAudioClip decodes the reply into an AudioClip. The stand-in
// decodes 16-bit PCM WAV (what ffmpeg writes); other audio gives no clip.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly AudioType m_Type;
        AudioClip m_Clip;

        public DownloadHandlerAudioClip(string url, AudioType audioType) { m_Type = audioType; }

        /// <summary>Decoded on first use, on the main thread, like other engine objects.</summary>
        public AudioClip audioClip => m_Clip ??= m_Type == AudioType.WAV || m_Type == AudioType.UNKNOWN ? DecodeWav(m_Data) : null;

        public static AudioClip GetContent(UnityWebRequest www)
        {
            if (!(www.downloadHandler is DownloadHandlerAudioClip handler))
                throw new InvalidOperationException("The request's download handler is not a DownloadHandlerAudioClip.");
            return handler.audioClip;
        }

        /// <summary>The RIFF/WAVE chunks "fmt " and "data" as interleaved float samples; null when the bytes are not a 16-bit WAV.</summary>
        static AudioClip DecodeWav(byte[] b)
        {
            if (b == null || b.Length < 12 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE") return null;
            int channels = 0, rate = 0, bits = 0;
            for (int at = 12; at + 8 <= b.Length;)
            {
                string id = Encoding.ASCII.GetString(b, at, 4);
                int size = Math.Min(BitConverter.ToInt32(b, at + 4), b.Length - at - 8);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(b, at + 10);
                    rate = BitConverter.ToInt32(b, at + 12);
                    bits = BitConverter.ToInt16(b, at + 22);
                }
                else if (id == "data" && channels > 0 && bits == 16)
                {
                    int count = size / 2;
                    var samples = new float[count];
                    for (int i = 0; i < count; i++) samples[i] = BitConverter.ToInt16(b, at + 8 + i * 2) / 32768f;
                    AudioClip clip = AudioClip.Create("", count / channels, channels, rate, false);
                    clip.SetData(samples, 0);
                    return clip;
                }
                at += 8 + size + (size & 1);
            }
            return null;
        }
    }
}
