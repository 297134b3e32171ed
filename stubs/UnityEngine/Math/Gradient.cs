// Stand-in of the Unity engine API: Gradient (only what the toolkit calls).
using System;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// Unity's Gradient holds at most eight color keys and eight alpha keys, but this stub
        /// accepts and evaluates any number of either.
        /// </summary>
        private GradientColorKey[] m_ColorKeys =
            { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] m_AlphaKeys =
            { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set
            {
                m_ColorKeys = value == null ? new GradientColorKey[0] : value.OrderBy(k => k.time).ToArray();
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set
            {
                m_AlphaKeys = value == null ? new GradientAlphaKey[0] : value.OrderBy(k => k.time).ToArray();
            }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        // Blend mode: linear between the keys around time, the end keys' values outside them.
        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                if (time <= m_ColorKeys[0].time) c = m_ColorKeys[0].color;
                else if (time >= m_ColorKeys[n - 1].time) c = m_ColorKeys[n - 1].color;
                else
                {
                    for (int i = 1; i < n; i++)
                    {
                        if (time > m_ColorKeys[i].time) continue;
                        GradientColorKey k0 = m_ColorKeys[i - 1], k1 = m_ColorKeys[i];
                        float span = k1.time - k0.time;
                        c = Color.Lerp(k0.color, k1.color, span > 0f ? (time - k0.time) / span : 1f);
                        break;
                    }
                }
            }
            float alpha = 1f;
            int m = m_AlphaKeys.Length;
            if (m > 0)
            {
                if (time <= m_AlphaKeys[0].time) alpha = m_AlphaKeys[0].alpha;
                else if (time >= m_AlphaKeys[m - 1].time) alpha = m_AlphaKeys[m - 1].alpha;
                else
                {
                    for (int i = 1; i < m; i++)
                    {
                        if (time > m_AlphaKeys[i].time) continue;
                        GradientAlphaKey k0 = m_AlphaKeys[i - 1], k1 = m_AlphaKeys[i];
                        float span = k1.time - k0.time;
                        alpha = Mathf.Lerp(k0.alpha, k1.alpha, span > 0f ? (time - k0.time) / span : 1f);
                        break;
                    }
                }
            }
            return new Color(c.r, c.g, c.b, alpha);
        }
    }
}
