// Stand-in of the Unity engine API: how the engine calls a script's messages (Awake, OnEnable, OnDisable, OnDestroy...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>The message method as Unity finds it: by name on the type or a base type, private ones included.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (s_Cache.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && m == null; t = t.BaseType)
                m = t.GetMethods(Flags).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount && !x.IsGenericMethodDefinition);
            return s_Cache[key] = m;
        }

        /// <summary>Calls a parameterless message; an IEnumerator result is started as a coroutine; exceptions are logged.</summary>
        internal static bool Call(Object target, string name)
        {
            var m = FindMethod(target.GetType(), name, 0);
            if (m == null) return false;
            Invoke(target, m, null);
            return true;
        }

        /// <summary>SendMessage: a method with that name taking the value (or no argument).</summary>
        internal static bool CallMessage(MonoBehaviour target, string name, object value)
        {
            var m = FindMethod(target.GetType(), name, 1);
            if (m != null && (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
            {
                Invoke(target, m, new[] { value });
                return true;
            }
            m = FindMethod(target.GetType(), name, 0);
            if (m == null) return false;
            Invoke(target, m, null);
            return true;
        }

        static void Invoke(Object target, MethodInfo m, object[] args)
        {
            try
            {
                var r = m.Invoke(target, args);
                if (r is IEnumerator e && target is MonoBehaviour mb && mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        /// <summary>A component whose GameObject is (or becomes) active in the hierarchy: Awake once, then OnEnable if enabled.</summary>
        internal static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.m_Destroyed) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_OnEnableCalled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.m_OnEnableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        internal static void Deactivate(Component c, bool gameObjectDeactivated)
        {
            if (!(c is MonoBehaviour mb) || !mb.m_OnEnableCalled) return;
            mb.m_OnEnableCalled = false;
            if (gameObjectDeactivated) mb.StopAllCoroutines();
            Call(mb, "OnDisable");
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (!c || go.activeInHierarchy != active) continue;
                if (active) Activate(c); else Deactivate(c, true);
            }
            foreach (var child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) HierarchyActiveChanged(child.gameObject, active);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            // Destroying a Transform here destroys its whole GameObject, unlike Unity, which
            // refuses to destroy a Transform component and logs an error telling you to destroy
            // the GameObject instead.
            if (c is Transform) { DestroyGameObject(c.gameObject); return; }
            Deactivate(c, true);
            Teardown(c);
            c.gameObject.m_Components.Remove(c);
        }

        /// <summary>Stops a destroyed component's coroutines, sends OnDestroy if it woke up, marks it destroyed.</summary>
        static void Teardown(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                if (mb.m_Awoken) Call(mb, "OnDestroy");
                EngineLoop.s_Behaviours.Remove(mb);
            }
            c.m_Destroyed = true;
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (var g in all)
                if (g.activeInHierarchy)
                    foreach (var c in g.m_Components.ToArray()) Deactivate(c, true);
            foreach (var g in all)
            {
                foreach (var c in g.m_Components.ToArray()) Teardown(c);
                g.m_Destroyed = true;
                EngineLoop.s_GameObjects.Remove(g);
            }
            var parent = go.transform.m_Parent;
            if (parent != null) parent.m_Children.Remove(go.transform);
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var child in go.transform.m_Children) Collect(child.gameObject, all);
        }
    }
}
