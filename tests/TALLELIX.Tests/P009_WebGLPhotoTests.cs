/*
 * Checks Mn_WebGLPhoto, which turns a base64 PNG passed to OnPhotoCaptured into a texture and a
 * sprite shown on its Image. Build wires each of the component's events to one log entry, so the
 * tests can assert both the order and the number of events raised. Photo makes images whose pixels
 * encode their own coordinates, which lets the capture and rotation tests check exact pixel
 * placement.
 */
using System;
using System.Collections.Generic;
using TALLELIX.Api.PhotoWebGL;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TALLELIX.Tests
{
    public class P009_WebGLPhotoTests : EngineTest
    {
        /// <summary>A w x h PNG whose pixel (x, y) has red = x and green = y, as the browser's bridge hands it over.</summary>
        static string Photo(int w, int h)
        {
            var tex = new Texture2D(w, h);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++) tex.SetPixel(x, y, new Color32((byte)x, (byte)y, 0, 255));
            return Convert.ToBase64String(tex.EncodeToPNG());
        }

        static (Mn_WebGLPhoto photo, Image image, List<string> log) Build()
        {
            var image = Host.Add<Image>();
            image.gameObject.SetActive(true);
            var photo = Host.Add<Mn_WebGLPhoto>();
            photo.snapshotImage = image;
            photo.gameObject.SetActive(true);
            var log = new List<string>();
            photo.OnSnapshotTexture.AddListener(t => log.Add($"texture {t.width}x{t.height}"));
            photo.OnSnapshotBase64.AddListener(b => log.Add("base64"));
            photo.OnConfirmSprite.AddListener(s => log.Add("confirm sprite"));
            photo.OnConfirmBase64.AddListener(b => log.Add("confirm base64"));
            photo.OnError.AddListener(e => log.Add("error"));
            return (photo, image, log);
        }

        [Fact]
        public void Capture_ShowsThePhoto_RaisesEvents_AndConfirmHandsItOn()
        {
            var (photo, image, log) = Build();
            var base64 = Photo(3, 2);
            photo.OnPhotoCaptured(base64);

            var tex = photo.GetLastTexture();
            Assert.Equal((3, 2), (tex.width, tex.height));
            // Pixel (2, 1) carries red 2 and green 1, proving the decoded texture keeps the source
            // orientation.
            Assert.Equal(new Color32(2, 1, 0, 255), (Color32)tex.GetPixel(2, 1));
            Assert.Same(photo.GetLastSprite(), image.sprite);
            Assert.Equal(new Rect(0, 0, 3, 2), image.sprite.rect);
            Assert.True(image.preserveAspect);
            Assert.Equal(base64, photo.GetLastBase64());
            // Capture raises the texture event before the base64 one, and nothing else.
            Assert.Equal(new[] { "texture 3x2", "base64" }, log);

            log.Clear();
            // Clearing empties the Image, yet Confirm afterwards still raises both confirm events,
            // so the last capture survives ClearSnapshot.
            photo.ClearSnapshot();
            Assert.Null(image.sprite);
            photo.Confirm();
            Assert.Equal(new[] { "confirm sprite", "confirm base64" }, log);
        }

        [Fact]
        public void Rotate_TurnsThePhotoClockwise_AndReencodesIt()
        {
            var (photo, image, log) = Build();
            photo.OnPhotoCaptured(Photo(3, 2));
            var before = photo.GetLastTexture();
            var src = before.GetPixels32();

            photo.RotateSnapshot90CW();
            var rotated = photo.GetLastTexture();
            // The 3x2 photo becomes 2x3; the check below maps source (x, y) to (y, 2 - x), so (0,
            // 0) lands at (0, 2) and (2, 1) at (1, 0).
            Assert.Equal((2, 3), (rotated.width, rotated.height));
            // Clockwise: the top-left pixel goes to the top-right, the bottom-left one to the top-left.
            for (int y = 0; y < 2; y++)
                for (int x = 0; x < 3; x++)
                    Assert.Equal(src[y * 3 + x].r, ((Color32)rotated.GetPixel(y, 2 - x)).r);
            Assert.Same(rotated, image.sprite.texture);
            var decoded = new Texture2D(2, 2);
            decoded.LoadImage(Convert.FromBase64String(photo.GetLastBase64()));
            // Decoding GetLastBase64 yields the rotated pixels, so the base64 is re-encoded on
            // rotation, not kept from capture.
            Assert.Equal(rotated.GetPixels32(), decoded.GetPixels32());
            EngineLoop.Step();
            // After one step the pre-rotation texture has been destroyed, which Unity's ==
            // operator reports as null.
            Assert.True(before == null);
        }

        [Fact]
        public void Errors_BadData_NothingToConfirmOrRotate()
        {
            var (photo, image, log) = Build();
            photo.Confirm();
            photo.RotateSnapshot90CW();
            photo.OnPhotoCaptured("not base64!");
            photo.OnPhotoCaptured(Convert.ToBase64String(new byte[] { 1, 2, 3 }));
            photo.OnPhotoError("denied");
            // Confirm and rotate with no photo, text that is not base64, bytes that are not an
            // image, and a reported browser error each raise exactly one error event.
            Assert.Equal(new[] { "error", "error", "error", "error", "error" }, log);
            Assert.Null(image.sprite);
        }
    }
}
