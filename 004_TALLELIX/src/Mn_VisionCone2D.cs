/*
 * Builds a 2D vision cone as a mesh plus a matching trigger PolygonCollider2D, in both edit and
 * play mode. Rebuild picks one of two paths: a single triangle, or a fan of Physics2D raycasts
 * that cuts each edge point short at the first obstacle. Both paths compute points in this
 * object's local space and feed the same points to the mesh and to the collider path. OnEnable,
 * Reset and OnValidate run the same setup chain: cache components, ensure the mesh and property
 * block, force the trigger, supply a default material, then apply sorting, visibility, geometry
 * and color. In play mode Update only reapplies visibility, so geometry changes then go through
 * the property setters or an explicit Rebuild call.
 */
using UnityEngine;

[ExecuteAlways]
[DisallowMultipleComponent]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(PolygonCollider2D))]
public class Mn_VisionCone2D : MonoBehaviour
{
    [Header("Origin")]
    [Tooltip("If null, uses this transform as origin. Useful if eyes are a child transform.")]
    [SerializeField] private Transform origin;

    [Header("Cone Shape")]
    [Min(0.01f)]
    [SerializeField] private float radius = 4f;

    [Range(1f, 179f)]
    [SerializeField] private float angleDeg = 60f;

    [Tooltip("Local rotation offset of the cone (degrees). 0 means along +X in local space.")]
    [SerializeField] private float localAngleOffsetDeg = 0f;

    [Header("Collider")]
    [Tooltip("If true, collider is updated to match the shape.")]
    [SerializeField] private bool updateCollider = true;

    [Tooltip("If true, collider points are slightly inset to avoid edge jitter when overlapping.")]
    [SerializeField] private bool insetCollider = false;

    [Min(0f)]
    [SerializeField] private float insetAmount = 0.02f;

    [Header("Visibility")]
    [Tooltip("If false, the area (mesh) is hidden. Collider can still work.")]
    [SerializeField] private bool areaVisible = true;

    [Tooltip("Legacy alias. If you used this previously, it will still work. Prefer Area Visible.")]
    [SerializeField] private bool renderEnabled = true;

    [Header("Rendering - Fill Color")]
    [Tooltip("Color that fills the whole shape (supports alpha).")]
    [SerializeField] private Color coneColor = new Color(1f, 1f, 1f, 0.25f);

    [Tooltip("If true, applies color continuously in Edit Mode too.")]
    [SerializeField] private bool keepColorSyncedInEditMode = true;

    [Header("Rendering - Sorting (2D)")]
    [SerializeField] private string sortingLayerName = "Default";
    [SerializeField] private int sortingOrder = 0;

    [Header("Occlusion (Do not pass through colliders)")]
    [Tooltip("If true, cone is clipped by colliders found from the origin via raycasts.")]
    [SerializeField] private bool enableOcclusion = true;

    [Tooltip("Layers considered as obstacles for occlusion raycasts.")]
    [SerializeField] private LayerMask occlusionLayers = ~0;

    [Tooltip("Number of rays used to approximate the occluded cone polygon. Higher = smoother but heavier.")]
    [Range(2, 256)]
    [SerializeField] private int occlusionRayCount = 40;

    [Tooltip("Small subtraction from hit distance to avoid z-fighting / sticking exactly on collider surface.")]
    [Min(0f)]
    [SerializeField] private float occlusionSkin = 0.01f;

    [Tooltip("If false, triggers are ignored for occlusion raycasts.")]
    [SerializeField] private bool occlusionIncludeTriggers = false;

    [Header("Debug")]
    [SerializeField] private bool logWarnings = false;

    private MeshFilter _mf;
    private MeshRenderer _mr;
    private PolygonCollider2D _pc;

    private Mesh _mesh;

    /// <summary>
    /// Null until the first OnValidate. It lets OnValidate tell whether the legacy flag itself was
    /// just edited.
    /// </summary>
    private bool? _lastRenderEnabled;

    private MaterialPropertyBlock _mpb;
    /// <summary>
    /// Both IDs are always written, so shaders that read either name pick up coneColor.
    /// </summary>
    private static readonly int ColorId = Shader.PropertyToID("_Color");
    private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");

    /// <summary>
    /// Falls back to this component's own transform when no origin is assigned.
    /// </summary>
    public Transform Origin => origin != null ? origin : transform;

    public float Radius
    {
        get => radius;
        set
        {
            // Clamps to the same bounds that OnValidate enforces, then rebuilds at once so the
            // mesh and collider follow.
            radius = Mathf.Max(0.01f, value);
            Rebuild();
        }
    }

    public float AngleDeg
    {
        get => angleDeg;
        set
        {
            angleDeg = Mathf.Clamp(value, 1f, 179f);
            Rebuild();
        }
    }

    public float LocalAngleOffsetDeg
    {
        get => localAngleOffsetDeg;
        set
        {
            localAngleOffsetDeg = value;
            Rebuild();
        }
    }

    public Color ConeColor
    {
        get => coneColor;
        set
        {
            coneColor = value;
            ApplyColorNow();
        }
    }

    public bool AreaVisible
    {
        get => areaVisible;
        set
        {
            areaVisible = value;
            ApplyVisibilityNow();
        }
    }

    /// <summary>
    /// Cache must run first, because every later step returns early when its component reference is
    /// null. EnsureMesh must also come before Rebuild so there is a mesh to fill.
    /// </summary>
    private void OnEnable()
    {
        Cache();
        EnsureMesh();
        EnsurePropertyBlock();
        EnsureColliderDefaults();
        EnsureTransparentMaterial();
        ApplySorting();
        ApplyVisibilityNow();
        Rebuild();
        ApplyColorNow();
    }

    private void Reset()
    {
        Cache();
        EnsureMesh();
        EnsurePropertyBlock();
        EnsureColliderDefaults();
        EnsureTransparentMaterial();
        ApplySorting();

        // When the component is reset, the legacy flag's value is copied into areaVisible.
        areaVisible = renderEnabled;
        ApplyVisibilityNow();

        Rebuild();
        ApplyColorNow();
    }

    private void OnValidate()
    {
        radius = Mathf.Max(0.01f, radius);
        angleDeg = Mathf.Clamp(angleDeg, 1f, 179f);
        insetAmount = Mathf.Max(0f, insetAmount);
        occlusionRayCount = Mathf.Clamp(occlusionRayCount, 2, 256);
        occlusionSkin = Mathf.Max(0f, occlusionSkin);

        // The legacy renderEnabled field is applied only when it changes, then mirrors areaVisible,
        // so Area Visible can be set on its own in the inspector.
        if (_lastRenderEnabled.HasValue ? renderEnabled != _lastRenderEnabled.Value : !renderEnabled)
            areaVisible = renderEnabled;
        // For example, toggling only Area Visible leaves renderEnabled equal to its last recorded
        // value, so the condition above is false. Here renderEnabled simply copies the new
        // areaVisible.
        renderEnabled = areaVisible;
        _lastRenderEnabled = renderEnabled;

        Cache();
        EnsureMesh();
        EnsurePropertyBlock();
        EnsureColliderDefaults();
        EnsureTransparentMaterial();
        ApplySorting();
        ApplyVisibilityNow();
        Rebuild();
        ApplyColorNow();
    }

    private void Update()
    {
        ApplyVisibilityNow();

        // In edit mode, geometry and color are redone every frame so a moved origin or moved
        // obstacles show immediately. In play mode this block is skipped.
        if (!Application.isPlaying && keepColorSyncedInEditMode)
        {
            ApplySorting();
            Rebuild();
            ApplyColorNow();
        }
    }

    private void Cache()
    {
        if (_mf == null) _mf = GetComponent<MeshFilter>();
        if (_mr == null) _mr = GetComponent<MeshRenderer>();
        if (_pc == null) _pc = GetComponent<PolygonCollider2D>();
    }

    private void EnsureMesh()
    {
        if (_mesh == null)
        {
            _mesh = new Mesh { name = "Mn_VisionCone2D_Mesh" };
            // Marked dynamic because the vertices are replaced on every rebuild.
            _mesh.MarkDynamic();
        }

        // Reassigns only when the filter holds a different mesh, so repeated calls leave the
        // filter untouched.
        if (_mf != null && _mf.sharedMesh != _mesh)
        {
            _mf.sharedMesh = _mesh;
        }
    }

    private void EnsurePropertyBlock()
    {
        if (_mpb == null)
        {
            _mpb = new MaterialPropertyBlock();
        }
    }

    private void EnsureColliderDefaults()
    {
        if (_pc != null)
        {
            // As a trigger, the cone reports overlaps without producing collision responses on the
            // bodies it covers.
            _pc.isTrigger = true;
        }
    }

    private void ApplySorting()
    {
        if (_mr == null) return;

        // An empty or null name falls back to "Default".
        _mr.sortingLayerName = string.IsNullOrEmpty(sortingLayerName) ? "Default" : sortingLayerName;
        _mr.sortingOrder = sortingOrder;
    }

    private void ApplyVisibilityNow()
    {
        Cache();
        if (_mr == null) return;
        _mr.enabled = areaVisible;
    }

    private void EnsureTransparentMaterial()
    {
        if (_mr == null) return;

        // A material is created only when none is assigned, so a material set by the user is never
        // replaced.
        if (_mr.sharedMaterial == null)
        {
            var sh = Shader.Find("Sprites/Default");
            if (sh != null)
            {
                _mr.sharedMaterial = new Material(sh);
            }
            else if (logWarnings)
            {
                Debug.LogWarning("Mn_VisionCone2D: Shader 'Sprites/Default' not found. Assign a transparent material manually.", this);
            }
        }
        else if (logWarnings && _mr.sharedMaterial.shader == null)
        {
            Debug.LogWarning("Mn_VisionCone2D: Material has no shader. Shape may not render.", this);
        }
    }

    public void ApplyColorNow()
    {
        Cache();
        EnsurePropertyBlock();
        if (_mr == null) return;

        // Reads the current block first so that other properties already set on the renderer
        // survive the SetPropertyBlock below.
        _mr.GetPropertyBlock(_mpb);

        var mat = _mr.sharedMaterial;
        bool hasAnyColorProp = false;
        if (mat != null)
        {
            if (mat.HasProperty(ColorId)) hasAnyColorProp = true;
            if (mat.HasProperty(BaseColorId)) hasAnyColorProp = true;
        }

        // Both colors are set whether or not the shader has them. hasAnyColorProp only decides
        // whether to warn.
        _mpb.SetColor(ColorId, coneColor);
        _mpb.SetColor(BaseColorId, coneColor);

        _mr.SetPropertyBlock(_mpb);

        if (logWarnings && mat != null && !hasAnyColorProp)
        {
            Debug.LogWarning($"Mn_VisionCone2D: Material shader '{mat.shader.name}' doesn't expose _Color/_BaseColor. Use Sprites/Default or a compatible transparent shader.", this);
        }
    }

    public void Rebuild()
    {
        Cache();
        EnsureMesh();

        if (enableOcclusion)
        {
            RebuildOccludedFan();
        }
        else
        {
            RebuildSimpleTriangle();
        }
    }

    private void RebuildSimpleTriangle()
    {
        float half = angleDeg * 0.5f;
        // For example, angleDeg 60 and offset 0 give edges at -30° and +30°. With radius 4, p1
        // becomes (3.46, -2) in the origin's frame.
        float a0 = (-half + localAngleOffsetDeg) * Mathf.Deg2Rad;
        float a1 = (half + localAngleOffsetDeg) * Mathf.Deg2Rad;

        var originT = Origin;
        // Mesh and collider both live in this object's local space, so origin-frame points pass
        // through world space and are converted back here.
        Vector2 p0 = (Vector2)transform.InverseTransformPoint(originT.position);
        Vector2 p1 = (Vector2)transform.InverseTransformPoint(originT.TransformPoint(new Vector3(Mathf.Cos(a0), Mathf.Sin(a0), 0f) * radius));
        Vector2 p2 = (Vector2)transform.InverseTransformPoint(originT.TransformPoint(new Vector3(Mathf.Cos(a1), Mathf.Sin(a1), 0f) * radius));

        if (insetCollider && insetAmount > 0f)
        {
            // The Max keeps the division finite.
            float t = insetAmount / Mathf.Max(radius, 0.0001f);
            p1 = Vector2.Lerp(p1, p0, t);
            p2 = Vector2.Lerp(p2, p0, t);
        }

        BuildMeshTriangle(p0, p1, p2);

        if (updateCollider)
        {
            var pts = new System.Collections.Generic.List<Vector2>
            {
                p0, p1, p2
            };
            BuildColliderPath(pts);
        }
    }

    private void BuildMeshTriangle(Vector2 p0, Vector2 p1, Vector2 p2)
    {
        if (_mesh == null) return;

        var vertices = new Vector3[]
        {
            new Vector3(p0.x, p0.y, 0f),
            new Vector3(p1.x, p1.y, 0f),
            new Vector3(p2.x, p2.y, 0f),
        };

        var triangles = new int[] { 0, 1, 2 };

        // The apex maps to u 0, v 0.5, and the two edge corners map to u 1 at v 0 and v 1.
        var uvs = new Vector2[]
        {
            new Vector2(0f, 0.5f),
            new Vector2(1f, 0f),
            new Vector2(1f, 1f),
        };

        // Clearing first keeps the old triangle indices from being checked against the new vertex
        // array.
        _mesh.Clear();
        _mesh.vertices = vertices;
        _mesh.triangles = triangles;
        _mesh.uv = uvs;
        _mesh.RecalculateBounds();
        _mesh.RecalculateNormals();
    }

    private void RebuildOccludedFan()
    {
        var originT = Origin;
        if (originT == null)
        {
            RebuildSimpleTriangle();
            return;
        }

        float half = angleDeg * 0.5f;
        float startDeg = (-half + localAngleOffsetDeg);
        float endDeg = (half + localAngleOffsetDeg);

        // At least two rays are cast, so both cone edges are always sampled.
        int rays = Mathf.Max(2, occlusionRayCount);

        Vector2 originLocal = (Vector2)transform.InverseTransformPoint(originT.position);

        // Capacity covers the apex plus one point per ray.
        var points = new System.Collections.Generic.List<Vector2>(rays + 1);

        points.Add(originLocal);

        for (int i = 0; i < rays; i++)
        {
            // t runs from 0 to 1 inclusive, so the first and last rays lie exactly on the edges.
            // For example, 40 rays over 60° are spaced about 1.54° apart.
            float t = rays == 1 ? 0f : (float)i / (rays - 1);
            float deg = Mathf.Lerp(startDeg, endDeg, t);
            float rad = deg * Mathf.Deg2Rad;

            Vector3 dirLocal = new Vector3(Mathf.Cos(rad), Mathf.Sin(rad), 0f);
            Vector3 dirWorld = originT.TransformDirection(dirLocal).normalized;

            float hitDistance = radius;

            // These query flags are global Physics2D settings, so they are saved and restored
            // around each cast and other code sees them unchanged. With queriesStartInColliders
            // off, a collider containing the origin does not stop every ray at distance 0.
            bool prevHitTriggers = Physics2D.queriesHitTriggers;
            Physics2D.queriesHitTriggers = occlusionIncludeTriggers;
            bool prevStartInColliders = Physics2D.queriesStartInColliders;
            Physics2D.queriesStartInColliders = false;

            // The cast uses world position and direction, so radius acts as a world-space distance
            // here.
            var hit = Physics2D.Raycast(originT.position, dirWorld, radius, occlusionLayers);

            Physics2D.queriesHitTriggers = prevHitTriggers;
            Physics2D.queriesStartInColliders = prevStartInColliders;

            if (hit.collider != null)
            {
                // For example, a hit at 2.5 with skin 0.01 ends the ray at 2.49. The Max keeps
                // very close hits from going negative.
                hitDistance = Mathf.Max(0f, hit.distance - occlusionSkin);
            }

            Vector3 hitWorld = originT.position + dirWorld * hitDistance;
            Vector2 hitLocal = (Vector2)transform.InverseTransformPoint(hitWorld);

            points.Add(hitLocal);
        }

        if (insetCollider && insetAmount > 0f)
        {
            float denom = Mathf.Max(0.0001f, radius);
            float tInset = insetAmount / denom;
            // Starts at 1 so the apex stays fixed while every edge point moves toward it.
            for (int i = 1; i < points.Count; i++)
            {
                points[i] = Vector2.Lerp(points[i], originLocal, tInset);
            }
        }

        BuildMeshFan(points);

        if (updateCollider)
        {
            BuildColliderPath(points);
        }
    }

    /// <summary>
    /// Fans triangles from vertex 0 in ray order, from start angle to end angle. With 40 rays this
    /// gives 41 vertices, 39 triangles and 117 indices.
    /// </summary>
    private void BuildMeshFan(System.Collections.Generic.List<Vector2> points)
    {
        if (_mesh == null) return;
        // With fewer than three points there is no triangle, so the mesh is left empty.
        if (points == null || points.Count < 3)
        {
            _mesh.Clear();
            return;
        }

        int count = points.Count;
        var vertices = new Vector3[count];
        var uvs = new Vector2[count];

        for (int i = 0; i < count; i++)
        {
            vertices[i] = new Vector3(points[i].x, points[i].y, 0f);
            if (i == 0)
            {
                uvs[i] = new Vector2(0f, 0.5f);
            }
            else
            {
                // Edge vertices are spread from 0 to 1 along the v coordinate. With 41 vertices,
                // vertex 1 gets 0 and vertex 40 gets 1.
                float u = (i - 1) / Mathf.Max(1f, count - 2);
                uvs[i] = new Vector2(1f, u);
            }
        }

        int triCount = (count - 2) * 3;
        var triangles = new int[triCount];

        int ti = 0;
        for (int i = 1; i < count - 1; i++)
        {
            triangles[ti++] = 0;
            triangles[ti++] = i;
            triangles[ti++] = i + 1;
        }

        _mesh.Clear();
        _mesh.vertices = vertices;
        _mesh.triangles = triangles;
        _mesh.uv = uvs;
        _mesh.RecalculateBounds();
        _mesh.RecalculateNormals();
    }

    private void BuildColliderPath(System.Collections.Generic.List<Vector2> points)
    {
        if (_pc == null) return;

        if (points == null || points.Count < 3)
        {
            // Removing all paths leaves the collider with no shape rather than a degenerate one.
            _pc.pathCount = 0;
            return;
        }

        _pc.pathCount = 1;
        // A single path holding the apex followed by the edge points. PolygonCollider2D closes the
        // path back to its first point.
        _pc.SetPath(0, points.ToArray());
    }

    private void OnDrawGizmosSelected()
    {
        var o = Origin;
        if (o == null) return;

        // Drawn in the origin's frame, and it shows only the full-radius triangle, ignoring
        // occlusion and inset.
        Gizmos.matrix = o.localToWorldMatrix;

        float half = angleDeg * 0.5f;
        float startDeg = (-half + localAngleOffsetDeg);
        float endDeg = (half + localAngleOffsetDeg);

        float a0 = startDeg * Mathf.Deg2Rad;
        float a1 = endDeg * Mathf.Deg2Rad;

        Vector3 p0 = Vector3.zero;
        Vector3 p1 = new Vector3(Mathf.Cos(a0), Mathf.Sin(a0), 0f) * radius;
        Vector3 p2 = new Vector3(Mathf.Cos(a1), Mathf.Sin(a1), 0f) * radius;

        Gizmos.DrawLine(p0, p1);
        Gizmos.DrawLine(p0, p2);
        Gizmos.DrawLine(p1, p2);
    }
}
