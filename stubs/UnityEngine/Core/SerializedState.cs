// Stand-in of the Unity engine API: what Unity's serializer does to a new object (empty values for null
// serialized fields) and to a clone (Instantiate copies serialized fields, remapping references inside the copy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializedState
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly string[] s_EngineAssemblies = { "UnityEngine", "UnityEngine.UI", "Unity.TextMeshPro" };

        internal static bool IsEngineType(Type t) => s_EngineAssemblies.Contains(t.Assembly.GetName().Name);

        /// <summary>The fields Unity serializes on this type: public or [SerializeField], not static, const, readonly or [NonSerialized].</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                foreach (var f in t.GetFields(Flags))
                    if (!f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true)))
                        yield return f;
        }

        static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && !typeof(Object).IsAssignableFrom(t) && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t);

        /// <summary>A new instance as Unity's serializer makes it: through the parameterless constructor when there is one.</summary>
        static object New(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

        /// <summary>A [Serializable] struct of the project (engine value types hold no references to fill or remap).</summary>
        static bool IsSerializableStruct(Type t) => t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.IsSerializable && !IsEngineType(t);

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        /// <summary>Gives every null serialized string, array, List or [Serializable] class field an empty value, also inside [Serializable] classes and structs.</summary>
        internal static void FillDefaults(object target) => FillDefaults(target, 0);

        static void FillDefaults(object target, int depth)
        {
            if (depth > 7) return;
            foreach (var f in SerializedFields(target.GetType()))
            {
                var t = f.FieldType;
                var v = f.GetValue(target);
                if (v == null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray && t.GetArrayRank() == 1) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (IsList(t)) v = Activator.CreateInstance(t);
                    else if (IsSerializableClass(t) && !f.IsDefined(typeof(SerializeReference), true)) v = New(t);
                    else continue;
                    f.SetValue(target, v);
                }
                if (IsSerializableClass(t) && !(v is string)) FillDefaults(v, depth + 1);
                else if (v != null && IsSerializableStruct(t)) { FillDefaults(v, depth + 1); f.SetValue(target, v); }
            }
        }

        /// <summary>Copies the state of one object onto another: serialized fields for scripts, every field for engine types.</summary>
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            var type = from.GetType();
            IEnumerable<FieldInfo> fields = IsEngineType(type) && !(from is Transform) ? AllFields(type) : SerializedFields(type);
            foreach (var f in fields) f.SetValue(to, CloneValue(f.GetValue(from), map, 0));
        }

        static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
                 && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Flags))
                    if (!f.IsLiteral && !typeof(Delegate).IsAssignableFrom(f.FieldType)) yield return f;
        }

        internal static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map != null && map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return v;
            }
            var t = v.GetType();
            if ((t.IsValueType && !IsSerializableStruct(t)) || depth > 7) return v;
            if (v is Array a && t.GetArrayRank() == 1)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (IsList(t))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) copy.Add(CloneValue(item, map, depth + 1));
                return copy;
            }
            if (IsSerializableClass(t) || IsSerializableStruct(t))
            {
                var copy = t.IsValueType ? v : New(t);
                foreach (var f in SerializedFields(t)) f.SetValue(copy, CloneValue(f.GetValue(v), map, depth + 1));
                return copy;
            }
            return v;
        }
    }
}
