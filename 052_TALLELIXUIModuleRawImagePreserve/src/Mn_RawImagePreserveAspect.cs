/*
 * A Unity UI raw image that can fit its texture inside the element's rectangle at the texture's
 * own width-to-height ratio instead of stretching it. OnPopulateMesh builds one quad: with no
 * texture it fills the pixel-adjusted rect with plain color, otherwise GetDrawingDimensions
 * shrinks the rect on one axis and the quad's texture coordinates come from uvRect. Changing
 * preserveAspect or calling SetNativeSize marks the vertices dirty so the mesh is rebuilt.
 */
namespace TALLELIX.UIModule.RawImagePreserveAspect 
{
    [UnityEngine.RequireComponent(typeof(UnityEngine.CanvasRenderer))]
    [UnityEngine.AddComponentMenu("UI/Raw Image (Preserve Aspect)")]
    public class Mn_RawImagePreserveAspect : UnityEngine.UI.RawImage 
    {
        [UnityEngine.SerializeField] bool m_PreserveAspect = true;

        public bool preserveAspect 
        {
            get { return m_PreserveAspect; }
            // Only a real change marks the vertices dirty, so setting the same value does not
            // trigger a mesh rebuild.
            set 
            {
                if (m_PreserveAspect != value) 
                {
                    m_PreserveAspect = value;
                    SetVerticesDirty();
                }
            }
        }
        protected override void OnPopulateMesh(UnityEngine.UI.VertexHelper vh) 
        {
            var r = GetPixelAdjustedRect();
            vh.Clear();

            var tex = mainTexture;
            
            // With no texture the preserve flag is ignored and the quad covers the whole rect
            // using the default vertex coordinates.
            if (tex == null) 
            {
                var v = UnityEngine.UIVertex.simpleVert;
                v.color = color;
                
                v.position = new UnityEngine.Vector2(r.xMin, r.yMin);
                vh.AddVert(v);
                
                v.position = new UnityEngine.Vector2(r.xMin, r.yMax);
                vh.AddVert(v);
                
                v.position = new UnityEngine.Vector2(r.xMax, r.yMax);
                vh.AddVert(v);
                
                v.position = new UnityEngine.Vector2(r.xMax, r.yMin);
                vh.AddVert(v);
                
                // Corners go bottom-left, top-left, top-right, bottom-right, so triangles 0-1-2
                // and 2-3-0 split the quad along one diagonal.
                vh.AddTriangle(0, 1, 2);
                vh.AddTriangle(2, 3, 0);
                return;
            }
            
            var drawing = GetDrawingDimensions(preserveAspect, r, tex);
            // The UVs are packed in the same (minX, minY, maxX, maxY) order as the drawing rect,
            // so each corner reads matching components from both.
            var uv = new UnityEngine.Vector4(uvRect.xMin, uvRect.yMin, uvRect.xMax, uvRect.yMax);
            
            var vert = UnityEngine.UIVertex.simpleVert;
            vert.color = color;

            vert.position = new UnityEngine.Vector2(drawing.x, drawing.y);
            vert.uv0 = new UnityEngine.Vector2(uv.x, uv.y);
            vh.AddVert(vert);

            vert.position = new UnityEngine.Vector2(drawing.x, drawing.w);
            vert.uv0 = new UnityEngine.Vector2(uv.x, uv.w);
            vh.AddVert(vert);

            vert.position = new UnityEngine.Vector2(drawing.z, drawing.w);
            vert.uv0 = new UnityEngine.Vector2(uv.z, uv.w);
            vh.AddVert(vert);

            vert.position = new UnityEngine.Vector2(drawing.z, drawing.y);
            vert.uv0 = new UnityEngine.Vector2(uv.z, uv.y);
            vh.AddVert(vert);

            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
        static UnityEngine.Vector4 GetDrawingDimensions(bool preserveAspect, UnityEngine.Rect rect, UnityEngine.Texture tex) 
        {
            float minX = rect.x;
            float minY = rect.y;
            float maxX = rect.x + rect.width;
            float maxY = rect.y + rect.height;

            if (tex == null || !preserveAspect) 
            {
                return new UnityEngine.Vector4(minX, minY, maxX, maxY);
            }

            float texWidth = tex.width;
            float texHeight = tex.height;

            // A height of zero would divide by zero in the ratio below, so the full rect is used
            // instead.
            if (texHeight <= 0f) 
            {
                return new UnityEngine.Vector4(minX, minY, maxX, maxY);
            }

            float imageAspect = texWidth / texHeight;

            // For a 200x100 rect and a 100x100 texture, 2 > 1, so displayWidth is 100 and padX is
            // 50 on each side. For a 100x200 rect, the else branch gives displayHeight 100 and
            // padY 50.
            if (rect.width / rect.height > imageAspect) 
            {
                float displayWidth = (rect.height * imageAspect);
                float padX = (rect.width - displayWidth) * 0.5f;

                minX += padX;
                maxX -= padX;
            } 
            else 
            {
                float displayHeight = rect.width / imageAspect;
                float padY = (rect.height - displayHeight) * 0.5f;

                minY += padY;
                maxY -= padY;
            }

            return new UnityEngine.Vector4(minX, minY, maxX, maxY);
        }
        public override void SetNativeSize() 
        {
            var tex = mainTexture;
            if (tex == null) return;

            int w = tex.width;
            int h = tex.height;

            // With both anchors at one point the parent's size no longer adds to this element's
            // size, so the next two calls set it to the texture's width and height.
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.SetSizeWithCurrentAnchors(UnityEngine.RectTransform.Axis.Horizontal, w);
            rectTransform.SetSizeWithCurrentAnchors(UnityEngine.RectTransform.Axis.Vertical, h);
            
            SetVerticesDirty();
            SetLayoutDirty();
        }
    }
}
