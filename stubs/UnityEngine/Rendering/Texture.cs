// Stand-in of the Unity engine API: Texture (an RGBA32 pixel store, rows from the bottom) and its enums.

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point = 0, Bilinear = 1 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        internal Color32[] m_Pixels = new Color32[0];

        public virtual int width => m_Width;
        public virtual int height => m_Height;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;

        internal void Allocate(int w, int h)
        {
            m_Width = w;
            m_Height = h;
            m_Pixels = new Color32[w * h];
        }

        /// <summary>Copies the other texture's pixels, scaled to this size by nearest sampling (Graphics.Blit).</summary>
        internal void CopyScaled(Texture src)
        {
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                    m_Pixels[y * m_Width + x] = src.m_Width == 0 || src.m_Height == 0 ? default
                        : src.m_Pixels[(y * src.m_Height / m_Height) * src.m_Width + x * src.m_Width / m_Width];
        }
    }
}
