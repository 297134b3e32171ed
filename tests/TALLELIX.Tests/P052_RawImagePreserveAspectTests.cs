/*
 * Tests a RawImage subclass that letterboxes its mesh to the texture's aspect ratio. Build gives
 * each image a 200 by 200 rect and a uvRect over the middle half horizontally, then steps one
 * frame so the mesh exists before its vertices are read. The tests check positions and UVs, the
 * full rect once preserveAspect is off, SetNativeSize, and an image with no texture.
 */
using System.Linq;
using TALLELIX.UIModule.RawImagePreserveAspect;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P052_RawImagePreserveAspectTests : EngineTest
    {
        static Mn_RawImagePreserveAspect Build(Texture2D texture)
        {
            var image = Host.Add<Mn_RawImagePreserveAspect>();
            image.rectTransform.sizeDelta = new Vector2(200, 200);
            image.texture = texture;
            image.uvRect = new Rect(0.25f, 0f, 0.5f, 1f);
            image.gameObject.SetActive(true);
            EngineLoop.Step();
            return image;
        }

        /// <summary>
        /// Vertex positions in mesh order: bottom-left, top-left, top-right, bottom-right, as the
        /// expected arrays list them.
        /// </summary>
        static Vector2[] Corners(Mn_RawImagePreserveAspect image) => image.meshVertices.Select(v => (Vector2)v.position).ToArray();

        [Fact]
        public void Mesh_IsLetterboxedToTheTextureAspect_WithTheUvRectCorners()
        {
            var image = Build(new Texture2D(100, 50));
            // A 100 by 50 texture in a 200-wide rect gets height 200 * 50 / 100 = 100, so y runs
            // from -50 to 50.
            float height = 200f * 50 / 100;
            Assert.Equal(new[] { new Vector2(-100, -height / 2), new Vector2(-100, height / 2), new Vector2(100, height / 2), new Vector2(100, -height / 2) },
                         Corners(image));
            Assert.Equal(new[] { new Vector2(0.25f, 0), new Vector2(0.25f, 1), new Vector2(0.75f, 1), new Vector2(0.75f, 0) },
                         image.meshVertices.Select(v => new Vector2(v.uv0.x, v.uv0.y)));

            var tall = Build(new Texture2D(50, 100));
            // A 50 by 100 texture is limited by height instead, so its width shrinks to 100 and
            // the first corner sits at x = -50.
            Assert.Equal(-50f, Corners(tall)[0].x);

            image.preserveAspect = false;
            EngineLoop.Step();
            Assert.Equal(new Vector2(-100, -100), Corners(image)[0]);
        }

        [Fact]
        public void SetNativeSize_GivesTheTexturePixelSize_AndNoTextureFillsTheRect()
        {
            var image = Build(new Texture2D(64, 32));
            image.rectTransform.anchorMin = Vector2.zero;
            image.SetNativeSize();
            // SetNativeSize is expected to bring anchorMax onto the zero anchorMin, so the rect
            // size is the texture's 64 by 32 pixels.
            Assert.Equal((new Vector2(64, 32), Vector2.zero), (image.rectTransform.rect.size, image.rectTransform.anchorMax));

            var empty = Build(null);
            // With no texture the mesh covers the whole 200 by 200 rect, so the top-right corner
            // is at (100, 100).
            Assert.Equal(new Vector2(100, 100), Corners(empty)[2]);
        }
    }
}
