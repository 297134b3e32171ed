// Stand-in of the Unity engine API: Material, MaterialPropertyBlock and Shader as plain state (no shader runs).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

        /// <summary>There are no shader files here: every name is found, as a shader of that name.</summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; set; }

        /// <summary>A stand-in shader has no property list: every property is taken as present.</summary>
        public bool HasProperty(int nameID) => true;
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();

        public void SetColor(int nameID, Color value) => m_Values[nameID] = value;
        public Color GetColor(int nameID) => m_Values.TryGetValue(nameID, out var v) ? (Color)v : default;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            m_Values.Clear();
            foreach (var kv in other.m_Values) m_Values[kv.Key] = kv.Value;
        }
    }
}
