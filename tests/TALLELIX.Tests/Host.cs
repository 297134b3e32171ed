// The host's part in tests: builds objects the way Unity's scene loader does and sets Inspector fields.
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TALLELIX.Tests
{
    /// <summary>Base of every test class: the engine stand-in is reset before each test.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected EngineTest() { EngineLoop.Reset(); }
        public virtual void Dispose() { EngineLoop.Reset(); }
    }

    public static class Host
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>A GameObject created inactive with a component added; activate with go.SetActive(true) after setting fields.</summary>
        public static T Add<T>(string name = null, Transform parent = null) where T : Component
        {
            var go = new GameObject(name ?? typeof(T).Name);
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        /// <summary>Sets an Inspector field (public or [SerializeField] private, also on a base class).</summary>
        public static T Set<T>(this T target, string field, object value)
        {
            FieldFor(target.GetType(), field).SetValue(target, value);
            return target;
        }

        public static TV Get<TV>(this object target, string field) => (TV)FieldFor(target.GetType(), field).GetValue(target);

        /// <summary>Calls a method of any visibility (a Unity message or a handler the engine would call).</summary>
        public static object Call(this object target, string method, params object[] args)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(Flags | BindingFlags.DeclaredOnly))
                    if (m.Name == method && m.GetParameters().Length == args.Length) return m.Invoke(target, args);
            throw new MissingMethodException(target.GetType().Name, method);
        }

        static FieldInfo FieldFor(Type type, string field)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(field, Flags | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new MissingFieldException(type.Name, field);
        }
    }
}
