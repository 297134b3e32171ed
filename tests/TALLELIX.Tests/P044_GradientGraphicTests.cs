/*
 * Tests a gradient graphic that colours its four quad corners from a red-to-blue gradient along an
 * angle, tinted by the graphic's colour. It also covers the range, invert, outside and repeat
 * options.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P044_GradientGraphicTests : EngineTest
    {
        static readonly Color Red = new Color(1, 0, 0, 1), Blue = new Color(0, 0, 1, 1);

        static AdvancedGradientGraphic Build(float angle)
        {
            var g = Host.Add<AdvancedGradientGraphic>();
            g.rectTransform.sizeDelta = new Vector2(200, 100);
            var gradient = new Gradient();
            gradient.SetKeys(new[] { new GradientColorKey(Red, 0f), new GradientColorKey(Blue, 1f) },
                             new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
            g.Set("gradient", gradient).Set("angle", angle);
            g.gameObject.SetActive(true);
            EngineLoop.Step();
            return g;
        }

        static Color32[] Colors(AdvancedGradientGraphic g) => g.meshVertices.Select(v => v.color).ToArray();

        [Fact]
        public void Quad_CornerColoursFollowTheAngle_TintedByColor()
        {
            var g = Build(90f);
            // Corners run bottom-left, top-left, top-right, bottom-right on the 200x100 rect and
            // are drawn as two triangles.
            Assert.Equal(new[] { new Vector3(-100, -50, 0), new Vector3(-100, 50, 0), new Vector3(100, 50, 0), new Vector3(100, -50, 0) },
                         g.meshVertices.Select(v => v.position));
            Assert.Equal(new[] { 0, 1, 2, 2, 3, 0 }, g.meshIndices);
            // At 90 degrees the gradient runs upward, so the bottom corners are red and the top
            // ones blue. An angle of -90 reverses this.
            Assert.Equal(new Color32[] { Red, Blue, Blue, Red }, Colors(g));

            g.SetAngle(-90f);
            g.color = new Color(1, 1, 1, 0.5f);
            EngineLoop.Step();
            Assert.Equal(new Color32[] { Blue * g.color, Red * g.color, Red * g.color, Blue * g.color }, Colors(g));

            // Diagonal: the far corners take the gradient's ends, the other two its middle.
            g.SetAngle(45f);
            g.color = Color.white;
            EngineLoop.Step();
            var diagonal = Colors(g);
            Assert.Equal(new Color32[] { Red, Blue }, new[] { diagonal[0], diagonal[2] });
            Assert.Equal(new Color32(128, 0, 128, 255), diagonal[1]);
            Assert.Equal(diagonal[1], diagonal[3]);
        }

        [Fact]
        public void Range_Invert_RepeatAndOutsideModes()
        {
            var g = Build(0f);
            g.SetRange(0.25f, 0.75f);
            EngineLoop.Step();
            // At angle 0 the corners sit at 0 and 1, outside the 0.25..0.75 range, and the default
            // outside mode makes them transparent.
            Assert.All(Colors(g), c => Assert.Equal(0, c.a));

            g.Set("outsideMode", AdvancedGradientGraphic.OutsideMode.ClampToEdge).Set("invert", true);
            // The vertices are marked dirty by hand after the Set calls so that the next step
            // rebuilds the mesh with the new modes.
            g.SetVerticesDirty();
            EngineLoop.Step();
            // ClampToEdge holds the end colours and invert swaps them, so the left corners are
            // blue and the right ones red.
            Assert.Equal(new Color32[] { Blue, Blue, Red, Red }, Colors(g));

            g.Set("invert", false).Set("repeatMode", AdvancedGradientGraphic.RepeatMode.Mirror);
            g.SetRange(0f, 0.5f);
            EngineLoop.Step();
            // With a range of 0..0.5, the right edge lies two range lengths in. Mirroring comes
            // back down to 0 there, so all four corners are red.
            Assert.Equal(new Color32[] { Red, Red, Red, Red }, Colors(g));
        }
    }
}
