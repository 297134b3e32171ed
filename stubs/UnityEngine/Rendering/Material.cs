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
        readonly HashSet<string> m_Keywords = new HashSet<string>();
        readonly Dictionary<int, Vector4> m_Values = new Dictionary<int, Vector4>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_Keywords.UnionWith(source.m_Keywords);
            foreach (var kv in source.m_Values) m_Values[kv.Key] = kv.Value;
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor(Shader.PropertyToID("_Color")); set => SetColor(Shader.PropertyToID("_Color"), value); }

        /// <summary>A stand-in shader has no property list: every property is taken as present.</summary>
        public bool HasProperty(int nameID) => true;
        public bool HasProperty(string name) => true;

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);

        public void SetFloat(int nameID, float value) => m_Values[nameID] = new Vector4(value, 0f, 0f, 0f);
        public float GetFloat(int nameID) => m_Values.TryGetValue(nameID, out var v) ? v.x : 0f;
        public void SetVector(int nameID, Vector4 value) => m_Values[nameID] = value;
        public Vector4 GetVector(int nameID) => m_Values.TryGetValue(nameID, out var v) ? v : default;
        public void SetColor(int nameID, Color value) => m_Values[nameID] = value;
        /// <summary>
        /// A property never set reads as zero, so an unset colour comes back as transparent black.
        /// Unity reads the shader's default value for that property instead.
        /// </summary>
        public Color GetColor(int nameID) { var v = GetVector(nameID); return new Color(v.x, v.y, v.z, v.w); }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();

        public void SetColor(int nameID, Color value) => m_Values[nameID] = value;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            m_Values.Clear();
            foreach (var kv in other.m_Values) m_Values[kv.Key] = kv.Value;
        }
    }
}
