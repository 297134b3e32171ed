/*
 * Checks Mn_RainbowColor's hue cycle, gradient ping-pong, blend modes and stripe offsets on UI
 * images, sprites, mesh renderers and TextMeshPro glyphs. Rainbow fixes the start hue and a speed
 * of 36 degrees per second with no random offset, so the colours can be predicted. Near compares
 * colours channel by channel to three decimals. EngineLoop advances frames, and ApplyNow forces a
 * colour update without one.
 */
using System.Linq;
using TALLELIX.UiModule.RainbowColorSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TALLELIX.Tests
{
    public class P051_RainbowColorTests : EngineTest
    {
        static Mn_RainbowColor Rainbow(GameObject go, float startHue = 0f)
        {
            var r = go.AddComponent<Mn_RainbowColor>();
            // At 36 degrees per second, one second moves the phase by 36/360 = 0.1.
            r.Set("randomizeStartOffset", false).Set("startHue01", startHue).Set("hueDegreesPerSecond", 36f);
            return r;
        }

        static void Near(Color expected, Color actual)
        {
            Assert.Equal(new[] { expected.r, expected.g, expected.b, expected.a }.Select(f => System.Math.Round(f, 3)),
                         new[] { actual.r, actual.g, actual.b, actual.a }.Select(f => System.Math.Round(f, 3)));
        }

        [Fact]
        public void HueCycle_AnimatesGraphicsSpritesAndTheRenderersOwnMaterial_KeepingAlpha()
        {
            var image = Host.Add<Image>();
            image.color = new Color(1, 1, 1, 0.5f);
            var sprite = new GameObject("Sprite").AddComponent<SpriteRenderer>();
            sprite.transform.SetParent(image.transform);
            // The mesh starts on a shared white material, so the test can check that only the
            // renderer's own copy changes.
            var shared = new Material(Shader.Find("Standard")) { color = Color.white };
            var mesh = new GameObject("Mesh").AddComponent<MeshRenderer>();
            mesh.sharedMaterial = shared;
            mesh.transform.SetParent(image.transform);
            var rainbow = Rainbow(image.gameObject, startHue: 0.25f).Set("includeChildren", true);
            image.gameObject.SetActive(true);
            // Colour is already applied on activation, at hue 0.25, and the image's 0.5 alpha is
            // kept.
            Near(Color.HSVToRGB(0.25f, 1, 1) * new Color(1, 1, 1, 0.5f), image.color);

            // The expected phase equates these 60 steps with one second: the hue moves from 0.25
            // to 0.35.
            EngineLoop.Run(60);
            float hue = 0.25f + 36f / 360f;
            Assert.Equal(hue, rainbow.GetPhase01(), 3);
            Near(Color.HSVToRGB(hue, 1, 1) * new Color(1, 1, 1, 0.5f), image.color);
            Near(Color.HSVToRGB(hue, 1, 1), sprite.color);
            Near(Color.HSVToRGB(hue, 1, 1), mesh.sharedMaterial.color);
            // The shared material stays white, because the renderer's colour went to a separate
            // material.
            Assert.Equal(Color.white, shared.color);
        }

        [Fact]
        public void Gradient_PingPongBouncesAtTheEnd_PauseAndSetters()
        {
            var image = Host.Add<Image>();
            var rainbow = Rainbow(image.gameObject).Set("colorMode", Mn_RainbowColor.ColorMode.Gradient).Set("loopMode", Mn_RainbowColor.LoopMode.PingPong)
                .Set("gradientTStart", 0.82f).Set("gradientCyclesPerSecond", 0.5f);
            image.gameObject.SetActive(true);
            var gradient = rainbow.Get<Gradient>("gradient");

            // Starting at 0.82, the gradient position runs past 1 within six 0.1 steps and bounces
            // back. It ends at 0.9 instead of wrapping.
            for (int i = 0; i < 6; i++) EngineLoop.Step(0.1f);
            Assert.Equal(1f - 2 * 0.05f, rainbow.GetPhase01(), 3);
            Near(gradient.Evaluate(rainbow.GetPhase01()), image.color);

            // While the rainbow is paused, a step leaves the phase unchanged.
            rainbow.SetPaused(true);
            EngineLoop.Step(0.1f);
            Assert.Equal(0.9f, rainbow.GetPhase01(), 3);
            // A phase of 1.5 is brought back into range and evaluated at 0.5.
            rainbow.SetPhase01(1.5f);
            rainbow.ApplyNow();
            Near(gradient.Evaluate(0.5f), image.color);
        }

        [Fact]
        public void BlendModes_MultiplyAndAddReadTheCurrentColour_LerpStartsFromTheBase()
        {
            var image = Host.Add<Image>();
            image.color = new Color(0.5f, 0.5f, 0.5f, 1f);
            // Paused at hue 0, the rainbow colour is pure red.
            var rainbow = Rainbow(image.gameObject).Set("paused", true).Set("blendMode", Mn_RainbowColor.BlendMode.Multiply);
            image.gameObject.SetActive(true);
            // Multiply: grey 0.5 times red gives (0.5, 0, 0).
            Near(new Color(0.5f, 0, 0, 1), image.color);

            rainbow.SetBlendMode(Mn_RainbowColor.BlendMode.Additive);
            rainbow.ApplyNow();
            // Additive reads the current (0.5, 0, 0) rather than the original grey, and the red
            // channel ends at 1.
            Near(new Color(1, 0, 0, 1), image.color);

            rainbow.SetBlendMode(Mn_RainbowColor.BlendMode.Lerp);
            rainbow.SetBaseColor(Color.blue);
            rainbow.SetBlendAmount(0.25f);
            rainbow.ApplyNow();
            // Lerp ignores the current colour and blends from the base colour, blue, a quarter of
            // the way towards red.
            Near(Color.Lerp(Color.blue, Color.red, 0.25f), image.color);
        }

        [Fact]
        public void PerElementStripes_OffsetEachElementByItsPositionAlongTheStripes()
        {
            var root = new GameObject("Root", typeof(RectTransform));
            // Root stays inactive until both children are placed, so the first colouring already
            // sees their positions.
            root.SetActive(false);
            var a = new GameObject("A").AddComponent<Image>();
            var b = new GameObject("B").AddComponent<Image>();
            a.transform.SetParent(root.transform);
            b.transform.SetParent(root.transform);
            b.transform.localPosition = new Vector3(32, 0, 0);
            Rainbow(root, 0.1f).Set("includeChildren", true).Set("stripeMode", Mn_RainbowColor.StripeMode.PerElement).Set("stripeSpacing", 64f);
            root.SetActive(true);

            Near(Color.HSVToRGB(0.1f, 1, 1), a.color);
            // B sits 32 units along stripes spaced 64 apart, so its hue is offset by 32/64 = 0.5
            // from A's 0.1, giving 0.6.
            Near(Color.HSVToRGB(0.1f + 32f / 64, 1, 1), b.color);
        }

        [Fact]
        public void TMPGlyphStripes_ColourEachGlyphVertexByItsPosition()
        {
            var text = Host.Add<TextMeshProUGUI>();
            text.text = "a b";
            Rainbow(text.gameObject, 0.1f).Set("paused", true).Set("stripeMode", Mn_RainbowColor.StripeMode.TMPGlyph).Set("stripeSpacing", 64f);
            text.gameObject.SetActive(true);

            var mesh = text.textInfo.meshInfo[0];
            // Each checked vertex gets the hue 0.1 plus its x position divided by 64, wrapped into
            // the range 0 to 1 by Mathf.Repeat.
            foreach (int v in new[] { 0, 2, 8, 10 })
                Assert.Equal((Color32)Color.HSVToRGB(Mathf.Repeat(0.1f + mesh.vertices[v].x / 64f, 1f), 1, 1), mesh.colors32[v]);
            Assert.NotEqual(mesh.colors32[0], mesh.colors32[8]);
            // The colour goes into the mesh's vertex colours only, and the text's own colour stays
            // white.
            Assert.Equal(Color.white, text.color);
        }
    }
}
