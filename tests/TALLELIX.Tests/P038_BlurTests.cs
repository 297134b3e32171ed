/*
 * Tests two UI effects. The halo adds copies of the graphic's triangles, shifted in several
 * directions per ring and placed before or after the graphic's own vertices, and removes them when
 * disabled. The blur swaps in a material with its shader and parameters, then puts the original
 * back on Restore or on deactivation.
 */
using System.Linq;
using TALLELIX.UIModule.BlurSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TALLELIX.Tests
{
    public class P038_BlurTests : EngineTest
    {
        /// <summary>
        /// Builds a 40x20 image with a halo of the given ring count, 4 directions, 10 units of
        /// thickness and half-transparent black, then steps once so the mesh is rebuilt.
        /// </summary>
        static Mn_UIProceduralHalo Halo(int rings, bool behind)
        {
            var image = Host.Add<Image>();
            image.rectTransform.sizeDelta = new Vector2(40, 20);
            var halo = image.gameObject.AddComponent<Mn_UIProceduralHalo>();
            halo.Set("rings", rings).Set("directions", 4).Set("thickness", 10f).Set("haloBehindGraphic", behind)
                .Set("haloColor", new Color(0f, 0f, 0f, 0.5f));
            image.gameObject.SetActive(true);
            EngineLoop.Step();
            return halo;
        }

        [Fact]
        public void Halo_AddsShiftedCopiesOfTheTriangles_BehindTheGraphic_AndOneRingIsVisible()
        {
            var halo = Halo(1, behind: true);
            var image = halo.GetComponent<Image>();
            var verts = image.meshVertices;
            // Each quad takes six triangle vertices: the graphic plus one ring of four copies
            // gives 30. With the halo behind, its 24 vertices come first.
            Assert.Equal(6 * (1 + 4), verts.Length);
            var graphic = verts.Skip(24).ToArray();
            Assert.All(graphic, v => Assert.Equal(255, v.color.a));
            Assert.Equal(graphic[0].position + new Vector3(10, 0, 0), verts[0].position);
            Assert.All(verts.Take(24), v => Assert.Equal(((Color32)new Color(0f, 0f, 0f, 0.5f)).a, v.color.a));

            halo.enabled = false;
            EngineLoop.Step();
            // Once the halo is disabled, the image goes back to its own 4-vertex quad.
            Assert.Equal(4, image.meshVertices.Length);
        }

        [Fact]
        public void Halo_InFront_AndOuterRingsFade()
        {
            var verts = Halo(2, behind: false).GetComponent<Image>().meshVertices;
            // With the halo in front, the graphic's 6 vertices come first, then ring 1 at 6..29
            // and ring 2 at 30..53. The outer ring is fainter but still visible.
            Assert.Equal(6 * (1 + 2 * 4), verts.Length);
            Assert.All(verts.Take(6), v => Assert.Equal(255, v.color.a));
            Assert.True(verts[6].color.a > verts[6 + 24].color.a && verts[6 + 24].color.a > 0);
        }

        [Fact]
        public void BlurPro_AppliesAMaterialWithItsParameters_AndRestoresTheOriginal()
        {
            var image = Host.Add<Image>();
            var original = image.material;
            var blur = image.gameObject.AddComponent<Mn_ImageBlurPro>();
            image.gameObject.SetActive(true);

            var mat = image.material;
            Assert.NotSame(original, mat);
            Assert.Equal("TALLELIX/Effects/UniversalBlurPro", mat.shader.name);
            Assert.True(mat.IsKeywordEnabled("BLUR_GAUSSIAN"));
            Assert.Equal(blur.radius, mat.GetFloat(Shader.PropertyToID("_Radius")));

            blur.blurType = BlurType.Directional;
            blur.iterations = 20;
            blur.angleDeg = 90f;
            EngineLoop.Step();
            Assert.False(mat.IsKeywordEnabled("BLUR_GAUSSIAN"));
            Assert.True(mat.IsKeywordEnabled("BLUR_DIRECTIONAL"));
            // Setting 20 iterations is expected to come out as 8 in the material.
            Assert.Equal(8f, mat.GetFloat(Shader.PropertyToID("_Iterations")));
            var dir = mat.GetVector(Shader.PropertyToID("_Dir"));
            // At 90 degrees the direction is (0, 1). The x value is rounded because the float
            // cosine of 90 degrees is not exactly zero.
            Assert.Equal((0f, 1f), ((float)System.Math.Round(dir.x, 4), dir.y));

            blur.Restore();
            Assert.Same(original, image.material);
            EngineLoop.Step();
            // Unity's overloaded == reports a destroyed object as null, so this shows the created
            // material is gone after the step.
            Assert.True(mat == null);
        }

        [Fact]
        public void BlurPro_OnASpriteRenderer_UsesItsSharedMaterial()
        {
            var sr = Host.Add<SpriteRenderer>();
            var original = new Material(Shader.Find("Sprites/Default"));
            sr.sharedMaterial = original;
            var blur = sr.gameObject.AddComponent<Mn_ImageBlurPro>();
            // With autoApply off, activation leaves the shared material alone until Apply is
            // called, and deactivating restores the original.
            blur.autoApply = false;
            sr.gameObject.SetActive(true);
            Assert.Same(original, sr.sharedMaterial);

            blur.Apply();
            Assert.Equal("TALLELIX/Effects/UniversalBlurPro", sr.sharedMaterial.shader.name);
            sr.gameObject.SetActive(false);
            Assert.Same(original, sr.sharedMaterial);
        }
    }
}
