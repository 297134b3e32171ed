// Stand-in of the Unity engine API: LayerMask (a bit mask of layers, converted to and from int).
namespace UnityEngine
{
    [System.Serializable]
    public struct LayerMask
    {
        [SerializeField] int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        static readonly string[] s_BuiltinLayers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        /// <summary>The layer's index among Unity's built-in layers (the stand-in's project defines no others); -1 when unknown.</summary>
        public static int NameToLayer(string layerName) => layerName == null ? -1 : System.Array.IndexOf(s_BuiltinLayers, layerName);
    }
}
