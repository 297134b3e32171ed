// Stand-in of the Unity engine API: AudioClip keeps its interleaved samples (Create, SetData, GetData).
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] m_Data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0 || frequency <= 0 || lengthSamples <= 0) throw new ArgumentException("Clip length, channels and frequency must be greater than 0.");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_Data = new float[lengthSamples * channels] };
        }

        /// <summary>Writes interleaved samples from offsetSamples (in sample frames) on, wrapping past the end as Unity does.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            for (int i = 0; i < data.Length && i < m_Data.Length; i++) m_Data[(offsetSamples * channels + i) % m_Data.Length] = data[i];
            return true;
        }

        /// <summary>Reads interleaved samples from offsetSamples (in sample frames) on, wrapping past the end as Unity does.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            for (int i = 0; i < data.Length && m_Data.Length > 0; i++) data[i] = m_Data[(offsetSamples * channels + i) % m_Data.Length];
            return true;
        }
    }
}
