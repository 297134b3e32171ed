// Stand-in of the Unity engine API: AudioSource keeps its settings and a play position driven by game time (no sound is rendered).
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Custom = 2 }
    public enum AudioSourceCurveType { CustomRolloff = 0 }
    public enum FFTWindow { BlackmanHarris = 5 }

    public sealed class AudioSource : Behaviour
    {
        float m_Volume = 1f, m_Position, m_Since;
        bool m_Playing, m_Paused;

        public AudioClip clip { get; set; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public bool spatialize { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;

        /// <summary>No sound is rendered, so a rolloff curve changes nothing.</summary>
        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) { }

        /// <summary>False while paused, and once game time has passed the end of a clip that does not loop.</summary>
        public bool isPlaying { get { Advance(); return m_Playing && !m_Paused; } }

        /// <summary>Starts the clip from the beginning, or goes on from where Pause left it.</summary>
        public void Play()
        {
            if (!m_Paused) m_Position = 0f;
            m_Paused = false;
            m_Playing = clip != null;
            m_Since = Time.unscaledTime;
        }

        public void Pause() { if (isPlaying) m_Paused = true; }

        public void UnPause()
        {
            if (!m_Paused) return;
            m_Paused = false;
            m_Since = Time.unscaledTime;
        }

        public void Stop() { m_Playing = m_Paused = false; m_Position = 0f; }

        /// <summary>No sound is rendered: the spectrum reads as silence.</summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) => Array.Clear(samples, 0, samples.Length);

        void Advance()
        {
            if (!m_Playing || m_Paused) return;
            m_Position += Time.unscaledTime - m_Since;
            m_Since = Time.unscaledTime;
            float length = clip != null ? clip.length : 0f;
            if (m_Position < length) return;
            if (loop && length > 0f) m_Position %= length;
            else Stop();
        }
    }
}
