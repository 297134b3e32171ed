// Stand-in of the Unity engine API: JsonUtility (only what the toolkit calls).
// Hands on to Newtonsoft.Json with Unity's rules: only public or [SerializeField] instance fields (not readonly or
// [NonSerialized]) of a type Unity serializes (primitives, enums, strings, [Serializable] classes and structs, the
// engine's value types, arrays and Lists of those); no properties, no dictionaries; UnityEngine.Object references
// are left out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace, // a List in the JSON replaces the initial one
            NullValueHandling = NullValueHandling.Ignore,            // a null in the JSON keeps the field's value
            DateParseHandling = DateParseHandling.None,
            Culture = CultureInfo.InvariantCulture,
            EqualityComparer = ReferenceEqualityComparer.Instance,   // loop check by reference, not by Equals
        };

        [ThreadStatic] static DepthWriter s_Writer; // set while ToJson writes: null fields are then written as Unity does

        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null) return "";
            if (obj is Object && !(obj is MonoBehaviour || obj is ScriptableObject))
                throw new ArgumentException("JsonUtility.ToJson does not support engine types.");
            Type t = obj.GetType();
            if (t.IsPrimitive || t.IsEnum || obj is string || UnityContractResolver.IsCollection(t)) return "{}";
            var sw = new StringWriter(CultureInfo.InvariantCulture);
            using (var w = new DepthWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
            {
                s_Writer = w;
                try { JsonSerializer.Create(s_Settings).Serialize(w, obj); }
                finally { s_Writer = null; }
            }
            return sw.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type.IsAbstract || typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{type.Name}.'");
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                {
                    if (!reader.Read() || reader.TokenType != JsonToken.StartObject) throw new ArgumentException("JSON must represent an object type.");
                    var result = JsonSerializer.Create(s_Settings).Deserialize(reader, type);
                    if (result != null) SerializedState.FillDefaults(result); // Unity's serializer leaves no null string, array, list or class field
                    return result;
                }
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        sealed class DepthWriter : JsonTextWriter
        {
            public DepthWriter(TextWriter writer) : base(writer) { }
            public int Depth => Top;
        }

        static object NewInstance(Type t) =>
            t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);

        sealed class UnityContractResolver : DefaultContractResolver
        {
            const BindingFlags DeclaredFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

            public UnityContractResolver()
            {
                IgnoreSerializableAttribute = true;
                IgnoreSerializableInterface = true;
                IgnoreShouldSerializeMembers = true;
                IgnoreIsSpecifiedMembers = true;
            }

            internal static bool IsCollection(Type t) => t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));

            /// <summary>Arrays and Lists as JSON arrays, primitives as they are, every other type as an object with its fields.</summary>
            protected override JsonContract CreateContract(Type t)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string) || IsCollection(t) || Nullable.GetUnderlyingType(t) != null)
                    return base.CreateContract(t);
                return CreateObjectContract(t);
            }

            protected override JsonObjectContract CreateObjectContract(Type t)
            {
                JsonObjectContract c = base.CreateObjectContract(t);
                c.OverrideCreator = null;
                c.ExtensionDataGetter = null;
                c.ExtensionDataSetter = null;
                c.DefaultCreator = () => NewInstance(t); // Unity needs no public constructor
                c.DefaultCreatorNonPublic = false;
                return c;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
                var props = new List<JsonProperty>();
                foreach (Type t in chain)
                {
                    if (typeof(Object).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly) continue; // the engine's own Object/Component fields
                    foreach (FieldInfo f in t.GetFields(DeclaredFields))
                    {
                        if (!IsSerializedField(f) || props.Exists(p => p.PropertyName == f.Name)) continue;
                        JsonProperty p = CreateProperty(f, memberSerialization);
                        p.PropertyName = f.Name;
                        p.Readable = p.Writable = true;
                        p.Ignored = false;
                        p.ValueProvider = new FieldValueProvider(f);
                        props.Add(p);
                    }
                }
                return props;
            }

            static bool IsSerializedField(FieldInfo f) =>
                !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false)
                && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializableType(f.FieldType, true);

            static bool IsSerializableType(Type t, bool allowCollection)
            {
                if (IsCollection(t))
                    return allowCollection && (t.IsArray ? t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false)
                                                         : IsSerializableType(t.GetGenericArguments()[0], false));
                if (t.IsEnum || t == typeof(string)) return true;
                if (t.IsPrimitive) return t != typeof(IntPtr) && t != typeof(UIntPtr);
                if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
                if (t.IsAbstract || t.IsInterface || t.IsPointer || t.ContainsGenericParameters) return false;
                string ns = t.Namespace ?? "";
                if (ns == "System" || ns.StartsWith("System.") || ns.StartsWith("Newtonsoft")) return false; // DateTime, Dictionary, JObject...
                if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return true; // Vector3, Color, Rect...
                return t.IsDefined(typeof(SerializableAttribute), false);
            }
        }

        /// <summary>Reads and writes the field; while ToJson writes, a null string, array, List or class is written
        /// as an empty one, as Unity never writes null (classes down to Unity's depth limit of 10).</summary>
        sealed class FieldValueProvider : IValueProvider
        {
            readonly FieldInfo m_Field;
            public FieldValueProvider(FieldInfo field) { m_Field = field; }

            public void SetValue(object target, object value) => m_Field.SetValue(target, value);

            public object GetValue(object target)
            {
                object v = m_Field.GetValue(target);
                if (v != null || s_Writer == null) return v;
                Type t = m_Field.FieldType;
                if (t == typeof(string)) return "";
                if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
                if (UnityContractResolver.IsCollection(t)) return Activator.CreateInstance(t);
                return s_Writer.Depth < 10 ? NewInstance(t) : null;
            }
        }
    }
}
