// Stand-in of the Unity engine API: renderers keep their material, sorting and property block (nothing is drawn).
namespace UnityEngine
{
    public class Renderer : Component
    {
        readonly MaterialPropertyBlock m_Block = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;
        Material m_Instance;
        public Material sharedMaterial { get; set; }
        /// <summary>This renderer's own copy of sharedMaterial, made on first use (as Unity does).</summary>
        public Material material
        {
            get
            {
                if (sharedMaterial != null && !ReferenceEquals(m_Instance, sharedMaterial)) sharedMaterial = m_Instance = new Material(sharedMaterial);
                return sharedMaterial;
            }
            set => sharedMaterial = m_Instance = value;
        }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(m_Block);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => m_Block.CopyFrom(properties);
    }

    public class MeshRenderer : Renderer { }
}
