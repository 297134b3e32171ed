using System;
using UnityEngine;

namespace TALLELIX.LibrariesExtension.SpriteBase64
{
    /// <summary>
    /// Provides extension methods to convert a Unity Sprite to/from base64 string
    /// and /from byte[] (PNG or JPG).
    /// </summary>
    public static class SpriteBase64
    {
        /// <summary>
        /// Converts the sprite's pixel data into a base64-encoded PNG string.
        /// </summary>
        public static string SpriteToBase64(this Sprite sprite)
        {
            if (sprite == null)
                throw new ArgumentNullException(nameof(sprite));

            // The whole sprite texture is read, so for a sprite packed in an atlas only the rect
            // region is copied; the source texture must be readable or GetPixels fails.
            Texture2D srcTexture = sprite.texture;
            Rect rect = sprite.rect;

            // Get the actual pixels of the sprite from the sprite rect
            Color[] colors = srcTexture.GetPixels((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height);
            // Uses RGBA32 so SetPixels can write whatever the source format is, same as
            // SpriteToBytes.
            Texture2D newTexture = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGBA32, false);
            newTexture.SetPixels(colors);
            // Apply uploads the pixels; the encoder reads the CPU copy, so the order SetPixels,
            // Apply, encode is kept.
            newTexture.Apply();

            // Encode the Texture2D to PNG
            byte[] pngData = newTexture.EncodeToPNG();

            // Convert to base64
            return Convert.ToBase64String(pngData);
        }

        /// <summary>
        /// Loads a base64-encoded PNG (or JPG) string into a Unity Sprite.
        /// </summary>
        public static Sprite Base64ToSprite(this string base64)
        {
            // An empty string is rejected with the same exception as null, before base64 decoding
            // is attempted.
            if (string.IsNullOrEmpty(base64))
                throw new ArgumentNullException(nameof(base64));

            // Convert base64 to bytes
            byte[] imageBytes = Convert.FromBase64String(base64);

            // Create a temporary Texture2D and load the bytes
            Texture2D tempTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            // LoadImage resizes the 2x2 placeholder to the decoded image size, so width and height
            // are read only after it succeeds.
            bool isLoaded = tempTexture.LoadImage(imageBytes);
            if (!isLoaded)
                throw new Exception("LoadImage failed: invalid data.");

            // Create a sprite from that texture
            Sprite loadedSprite = Sprite.Create(
                tempTexture,
                new Rect(0f, 0f, tempTexture.width, tempTexture.height),
                new Vector2(0.5f, 0.5f),
                100f  // Pixels per unit
            );

            // The sprite uses the texture's full size with a centred pivot; at 100 pixels per
            // unit, a 200x100 image spans 2x1 world units.
            return loadedSprite;
        }

        /// <summary>
        /// Converts the sprite's pixel data into a PNG (or JPG) byte array.
        /// <paramref name="useJpg"/> determines whether to encode as PNG or JPG.
        /// <paramref name="jpgQuality"/> is used if <paramref name="useJpg"/> is true.
        /// </summary>
        public static byte[] SpriteToBytes(this Sprite sprite, bool useJpg = false, int jpgQuality = 100)
        {
            if (sprite == null)
                throw new ArgumentNullException(nameof(sprite));

            // Grab the pixels from the sprite rect, same as SpriteToBase64
            Texture2D srcTexture = sprite.texture;
            Rect rect = sprite.rect;

            // Rect values are truncated to int, so a fractional rect such as x = 10.7 starts
            // reading at column 10.
            Color[] colors = srcTexture.GetPixels((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height);
            Texture2D newTexture = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGBA32, false);
            newTexture.SetPixels(colors);
            newTexture.Apply();

            // If user wants JPG
            if (useJpg)
            {
                // Quality is clamped to 1..100, so 0 becomes 1 and 150 becomes 100.
                return newTexture.EncodeToJPG(Mathf.Clamp(jpgQuality, 1, 100));
            }
            else
            {
                return newTexture.EncodeToPNG();
            }
        }

        /// <summary>
        /// Creates a Unity Sprite out of the given PNG/JPG byte array.
        /// </summary>
        public static Sprite BytesToSprite(this byte[] bytes, float pixelsPerUnit = 100f)
        {
            // Null and empty input both raise ArgumentNullException, so callers cannot tell them
            // apart by exception type.
            if (bytes == null || bytes.Length == 0)
                throw new ArgumentNullException(nameof(bytes), "Byte array is null or empty.");

            // Create a temporary Texture2D and load the bytes
            Texture2D tempTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            bool isLoaded = tempTexture.LoadImage(bytes); // works for both PNG & JPG

            if (!isLoaded)
                throw new Exception("Failed to load image from byte array.");

            // Create a sprite from that texture
            Sprite loadedSprite = Sprite.Create(
                tempTexture,
                new Rect(0f, 0f, tempTexture.width, tempTexture.height),
                new Vector2(0.5f, 0.5f),
                pixelsPerUnit
            );

            return loadedSprite;
        }
    }
}
