// Stand-in of the Unity engine API: ImageConversion (PNG/JPG decoding and encoding through StbImageSharp/StbImageWriteSharp).
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        /// <summary>Decodes PNG/JPG bytes into the texture, resizing it; false (texture unchanged) when the data is no image.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        /// <summary>
        /// markNonReadable is ignored in this stub, so the pixels stay readable; in Unity, true
        /// frees the texture's CPU copy after the upload and later pixel reads fail.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            ImageResult img;
            try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch { return false; }
            tex.Allocate(img.Width, img.Height);
            for (int y = 0; y < img.Height; y++)
                for (int x = 0; x < img.Width; x++)
                {
                    int s = ((img.Height - 1 - y) * img.Width + x) * 4;
                    tex.m_Pixels[y * img.Width + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
                }
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex) =>
            Encode(tex, (w, data, s) => w.WritePng(data, tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, s));

        public static byte[] EncodeToJPG(this Texture2D tex, int quality) =>
            Encode(tex, (w, data, s) => w.WriteJpg(data, tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, s, quality));

        /// <summary>Hands the pixels, top row first as image files store them, to the writer.</summary>
        static byte[] Encode(Texture2D tex, System.Action<ImageWriter, byte[], Stream> write)
        {
            int w = tex.width, h = tex.height;
            var data = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var c = tex.m_Pixels[(h - 1 - y) * w + x];
                    int d = (y * w + x) * 4;
                    data[d] = c.r; data[d + 1] = c.g; data[d + 2] = c.b; data[d + 3] = c.a;
                }
            using (var ms = new MemoryStream())
            {
                write(new ImageWriter(), data, ms);
                return ms.ToArray();
            }
        }
    }
}
