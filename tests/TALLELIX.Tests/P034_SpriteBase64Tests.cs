/*
 * Tests the sprite extension methods. A sprite cut from a larger atlas is encoded to Base64 or to
 * PNG/JPG bytes and decoded back, and the decoded sprite holds only the cut region. Null, empty or
 * unreadable input is expected to throw.
 */
using System;
using TALLELIX.LibrariesExtension.SpriteBase64;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P034_SpriteBase64Tests : EngineTest
    {
        /// <summary>A 4x4 atlas whose pixel (x, y) has red = 10x and green = 10y, and a sprite on its 2x3 region at (1, 1).</summary>
        static Sprite AtlasSprite()
        {
            var atlas = new Texture2D(4, 4);
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 4; x++) atlas.SetPixel(x, y, new Color32((byte)(10 * x), (byte)(10 * y), 0, 255));
            return Sprite.Create(atlas, new Rect(1, 1, 2, 3), new Vector2(0.5f, 0.5f));
        }

        [Fact]
        public void SpriteToBase64_KeepsOnlyTheSpriteRegion_AndBase64ToSpriteReadsItBack()
        {
            // In the round trip, the 2x3 region at (1, 1) becomes a texture of its own. Decoded
            // pixel (0, 0) is atlas pixel (1, 1) = (10, 10), and decoded (1, 2) is atlas (2, 3) =
            // (20, 30).
            var sprite = AtlasSprite().SpriteToBase64().Base64ToSprite();

            Assert.Equal(new Rect(0, 0, 2, 3), sprite.rect);
            Assert.Equal(new Color32(10, 10, 0, 255), (Color32)sprite.texture.GetPixel(0, 0));
            Assert.Equal(new Color32(20, 30, 0, 255), (Color32)sprite.texture.GetPixel(1, 2));
        }

        [Fact]
        public void SpriteToBytes_PngOrJpg_AndBytesToSprite_WithPixelsPerUnit()
        {
            var source = AtlasSprite();
            var png = source.SpriteToBytes();
            // A quality above 100 is still expected to yield JPEG bytes.
            var jpg = source.SpriteToBytes(useJpg: true, jpgQuality: 150);
            // The formats are checked by their file signatures: PNG data opens with 0x89 followed
            // by "PNG", and JPEG with the 0xFF 0xD8 start marker.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpg[..2]);

            var sprite = jpg.BytesToSprite(50f);
            Assert.Equal((2, 3), (sprite.texture.width, sprite.texture.height));
            Assert.Equal(50f, sprite.pixelsPerUnit);
        }

        [Fact]
        public void EmptyOrBadInput_Throws()
        {
            Assert.Throws<ArgumentNullException>(() => ((Sprite)null).SpriteToBase64());
            Assert.Throws<ArgumentNullException>(() => "".Base64ToSprite());
            Assert.Throws<ArgumentNullException>(() => new byte[0].BytesToSprite());
            // xUnit's Throws matches the exact type, so bytes that are no image must raise a plain
            // Exception and not a subclass of it.
            Assert.Throws<Exception>(() => new byte[] { 1, 2, 3 }.BytesToSprite());
        }
    }
}
