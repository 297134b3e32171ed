// Stand-in of Unity's UI package: Graphic. A dirty graphic rebuilds its mesh at the end of the frame (EngineLoop.WillRender):
// OnPopulateMesh, then ModifyMesh of each IMeshModifier on its GameObject; the result stays readable (meshVertices, meshIndices).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    [ExecuteAlways]
    public abstract class Graphic : UIBehaviour
    {
        static readonly List<Graphic> s_Dirty = new List<Graphic>();
        static Material s_DefaultUI;

        static Graphic()
        {
            EngineLoop.WillRender += RebuildDirty;
            EngineLoop.Resetting += s_Dirty.Clear;
        }

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public static Material defaultGraphicMaterial => s_DefaultUI != null ? s_DefaultUI : s_DefaultUI = new Material(Shader.Find("UI/Default"));

        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultGraphicMaterial;
            set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); }
        }
        /// <summary>
        /// This is null here; Unity's Graphic returns a white texture.
        /// </summary>
        public virtual Texture mainTexture => null;

        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        /// <summary>Stand-in only: the mesh of the last rebuild (vertices, and triangle indices into them).</summary>
        public UIVertex[] meshVertices { get; private set; } = new UIVertex[0];
        public int[] meshIndices { get; private set; } = new int[0];

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        /// <summary>
        /// This does nothing here, unlike Unity, which marks the layout for rebuild.
        /// </summary>
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty()
        {
            if (!IsActive() || s_Dirty.Contains(this)) return;
            s_Dirty.Add(this);
        }
        /// <summary>
        /// This does nothing here, unlike Unity, which queues a material update for the canvas
        /// renderer.
        /// </summary>
        public virtual void SetMaterialDirty() { }

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
        protected override void OnDisable() { s_Dirty.Remove(this); base.OnDisable(); }
        protected override void OnRectTransformDimensionsChange() { if (gameObject.activeInHierarchy) SetVerticesDirty(); }

        public virtual void SetNativeSize() { }

        /// <summary>
        /// This is never pixel-snapped here; Unity snaps the rect to pixels on a pixel-perfect
        /// canvas.
        /// </summary>
        public Rect GetPixelAdjustedRect() => rectTransform.rect;

        /// <summary>A quad over the rect in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin, 0f), c, new Vector4(0f, 0f, 0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax, 0f), c, new Vector4(0f, 1f, 0f, 0f));
            vh.AddVert(new Vector3(r.xMax, r.yMax, 0f), c, new Vector4(1f, 1f, 0f, 0f));
            vh.AddVert(new Vector3(r.xMax, r.yMin, 0f), c, new Vector4(1f, 0f, 0f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        protected virtual void UpdateGeometry()
        {
            var vh = new VertexHelper();
            if (rectTransform != null && rectTransform.rect.width >= 0f && rectTransform.rect.height >= 0f) OnPopulateMesh(vh);
            foreach (var m in GetComponents<IMeshModifier>()) m.ModifyMesh(vh);
            meshVertices = vh.Vertices;
            meshIndices = vh.Indices;
        }

        static void RebuildDirty()
        {
            var dirty = s_Dirty.ToArray();
            s_Dirty.Clear();
            foreach (var g in dirty)
                if (g != null && g.IsActive()) g.UpdateGeometry();
        }
    }

    /// <summary>
    /// There is no masking or clipping here, unlike Unity's MaskableGraphic with its stencil and
    /// RectMask2D support.
    /// </summary>
    public abstract class MaskableGraphic : Graphic { }
}
