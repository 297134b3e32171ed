// Stand-in of the Unity engine API: renderers keep their material, sorting and property block (nothing is drawn).
namespace UnityEngine
{
    public class Renderer : Component
    {
        readonly MaterialPropertyBlock m_Block = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(m_Block);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => m_Block.CopyFrom(properties);
    }

    public class MeshRenderer : Renderer { }
}
