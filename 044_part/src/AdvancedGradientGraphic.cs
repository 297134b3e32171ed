/*
 * Draws one quad that fills the RectTransform and colors each of its four corners from a Gradient
 * sampled along a direction set by an angle. OnPopulateMesh builds the quad and asks
 * ComputeVertexColor for each corner's color. That method projects the corner onto the direction,
 * remaps the result through the from/to range, then applies the outside mode, the repeat mode and
 * an optional gamma curve. Colors between corners come from interpolation across the two
 * triangles, so the gradient is sampled only at the corners. The setters update the serialized
 * fields and mark the vertices dirty so the mesh is rebuilt.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A gradient Graphic (not Image) so you can color it any solid shape using UI.Mask, without a Sprite.
/// </summary>
[ExecuteAlways]
[DisallowMultipleComponent]
[AddComponentMenu("UI/Advanced Gradient Graphic (No Sprite)")]
public class AdvancedGradientGraphic : MaskableGraphic
{
    /// <summary>
    /// Chooses what a corner whose mapped value falls outside 0..1 gets: alpha zero, or a value
    /// passed on to the repeat mode.
    /// </summary>
    public enum OutsideMode
    {
        Transparent,
        ClampToEdge
    }

    /// <summary>
    /// Applied to the mapped value before the gradient is evaluated.
    /// </summary>
    public enum RepeatMode
    {
        Clamp,
        Repeat,
        Mirror
    }

    [Header("Gradient")]
    [SerializeField]
    private Gradient gradient = new Gradient
    {
        colorKeys = new[]
        {
            new GradientColorKey(Color.white, 0f),
            new GradientColorKey(Color.black, 1f)
        },
        alphaKeys = new[]
        {
            new GradientAlphaKey(1f, 0f),
            new GradientAlphaKey(1f, 1f)
        }
    };

    [Header("Direction")]
    [Range(0f, 360f)]
    [SerializeField] private float angle = 90f;

    [HeaderAttribute("Percent Range (0..1)")]
    [RangeAttribute(0f, 1f)]
    [SerializeField] private float fromPercent = 0f;
    [Range(0f, 1f)]
    [SerializeField] private float toPercent = 1f;

    [Tooltip("What to do outside the from/to interval.")]
    [SerializeField] private OutsideMode outsideMode = OutsideMode.Transparent;

    [Tooltip("If true swaps from/to mapping (visual invert).")]
    [SerializeField] private bool invert = false;

    [Tooltip("How the gradient is sampled outside the 0-1 range (after mapping).")]
    [SerializeField] private RepeatMode repeatMode = RepeatMode.Clamp;

    [Header("Optional Visual Compensation")]
    [Tooltip("If true, applies a mild gamma compensation to make gradients feel more even in Gamma Color Space.")]
    [SerializeField] private bool gammaCompensation = false;

    /// <summary>
    /// Shared threshold for a degenerate rect, an empty from/to interval and a zero-length
    /// direction.
    /// </summary>
    private const float EPS = 0.0001f;

    public void SetGradient(Gradient g)
    {
        if (g == null) return;
        gradient = g;
        SetVerticesDirty();
    }

    public void SetAngle(float degrees)
    {
        // Wraps any input into 0..360, so -90 becomes 270 and 450 becomes 90.
        angle = Mathf.Repeat(degrees, 360f);
        SetVerticesDirty();
    }

    public void SetRange(float from01, float to01)
    {
        // From may end up larger than to; the mapping then runs backwards, so from 0.8 and to 0.2
        // give t 0.2 a mapped value of 1.
        fromPercent = Mathf.Clamp01(from01);
        toPercent = Mathf.Clamp01(to01);
        SetVerticesDirty();
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        // Build a simple quad from RectTransform bounds
        Rect r = rectTransform.rect;

        // If the rect is degenerate, skip.
        if (r.width <= EPS || r.height <= EPS)
            return;

        UIVertex v0 = UIVertex.simpleVert;
        UIVertex v1 = UIVertex.simpleVert;
        UIVertex v2 = UIVertex.simpleVert;
        UIVertex v3 = UIVertex.simpleVert;

        // positions in local space
        v0.position = new Vector2(r.xMin, r.yMin);
        v1.position = new Vector2(r.xMin, r.yMax);
        v2.position = new Vector2(r.xMax, r.yMax);
        v3.position = new Vector2(r.xMax, r.yMin);

        // The Graphic's tint, which each gradient sample is multiplied by.
        Color baseCol = color;

        v0.color = ComputeVertexColor(baseCol, r, v0.position);
        v1.color = ComputeVertexColor(baseCol, r, v1.position);
        v2.color = ComputeVertexColor(baseCol, r, v2.position);
        v3.color = ComputeVertexColor(baseCol, r, v3.position);

        vh.AddVert(v0);
        vh.AddVert(v1);
        vh.AddVert(v2);
        vh.AddVert(v3);

        // Corners run bottom-left, top-left, top-right, bottom-right, so these two triangles split
        // the quad along the diagonal from index 0 to index 2.
        vh.AddTriangle(0, 1, 2);
        vh.AddTriangle(2, 3, 0);
    }

    private Color ComputeVertexColor(Color baseTint, Rect r, Vector2 localPos)
    {
        // Normalized local position in [0..1]
        float u = (localPos.x - r.xMin) / r.width;
        // Dividing by |dir.x|+|dir.y| scales the result so the extreme corners land on ±0.5. At
        // 45° the corner (0.5,0.5) gives 0.707/1.414 = 0.5; at 90° the top corners give 0.5, which
        // becomes t 1.
        float v = (localPos.y - r.yMin) / r.height;

        // Direction vector
        Vector2 dir = AngleToDirection(angle);

        // Project centered position onto direction, scaled so the farthest corners give -0.5
        // and 0.5 at every angle
        float t = Vector2.Dot(new Vector2(u - 0.5f, v - 0.5f), dir) / (Mathf.Abs(dir.x) + Mathf.Abs(dir.y));

        // Convert from [-0.5..0.5] to [0..1]
        t = (t + 0.5f);

        // Apply from/to mapping
        float from = fromPercent;
        float to = toPercent;

        // if from==to, define a tiny interval to avoid NaN
        if (Mathf.Abs(to - from) < EPS)
            to = from + EPS;

        // Invert yields one minus the normal mapping: with from 0.2, to 0.6 and t 0.3, normal is
        // 0.25 and inverted is 0.75.
        float mapped = invert ? (t - to) / (from - to) : (t - from) / (to - from);

        // outside handling
        if ((mapped < 0f || mapped > 1f) && outsideMode == OutsideMode.Transparent)
        {
            // Keeps the tint's RGB and zeroes only the alpha; ClampToEdge skips this branch and
            // leaves the value to the repeat mode.
            Color transparent = baseTint;
            transparent.a = 0f;
            return transparent;
        }

        // Repeat mode then clamp for gradient sample
        mapped = ApplyRepeatMode(mapped, repeatMode);

        // Optional: gamma compensation so it feels more even in Gamma space
        if (gammaCompensation)
        {
            // Gentle compensation: pow(1/2.2)
            mapped = Mathf.Pow(Mathf.Clamp01(mapped), 1f / 2.2f);
        }

        // Evaluate gradient
        Color g = gradient != null ? gradient.Evaluate(mapped) : Color.white;

        // Multiply tint by gradient color + alpha
        return baseTint * g;
    }

    private static Vector2 AngleToDirection(float degrees)
    {
        float rad = degrees * Mathf.Deg2Rad;
        float cosA = Mathf.Cos(rad);
        float sinA = Mathf.Sin(rad);

        // Cos and sin return NaN for an infinite or NaN angle.
        if (float.IsNaN(cosA) || float.IsNaN(sinA))
            return Vector2.up;

        Vector2 d = new Vector2(cosA, sinA);
        float mag = d.magnitude;
        if (mag <= EPS) return Vector2.up;
        return d / mag;
    }

    private static float ApplyRepeatMode(float t, RepeatMode mode)
    {
        switch (mode)
        {
            case RepeatMode.Repeat:
                return Mathf.Repeat(t, 1f);
            case RepeatMode.Mirror:
                // Reflects every other unit: 1.3 gives 0.7, and -0.3 wraps to 1.7, which gives
                // 0.3.
                t = Mathf.Repeat(t, 2f);
                return (t <= 1f) ? t : 2f - t;
            case RepeatMode.Clamp:
            default:
                return Mathf.Clamp01(t);
        }
    }
}
