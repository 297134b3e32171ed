// Stand-in of the Unity engine API: Instantiate (clones a GameObject hierarchy with its components, or an asset).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = ScriptableObject.Create(so.GetType(), c => SerializedState.CopyFields(so, c, null));
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject sourceGo = original is GameObject g ? g : original is Component comp ? comp.gameObject : null;
            if (sourceGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                SerializedState.CopyFields(original, copy, null);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject asset) EngineLoop.s_Assets.Add(asset);
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            var root = CreateShell(sourceGo, map);
            foreach (var pair in map)
                if (pair.Key is Component src) SerializedState.CopyFields(src, pair.Value, map);
            foreach (var pair in map)
                if (pair.Key is Transform srcT) ((Transform)pair.Value).CopyLocalFrom(srcT);
            root.name = sourceGo.name + "(Clone)";

            var rt = root.transform;
            if (parent != null) rt.SetParentRaw(parent);
            if (worldSpace && parent != null)
            {
                rt.position = sourceGo.transform.position;
                rt.rotation = sourceGo.transform.rotation;
            }
            if (root.activeInHierarchy) Lifecycle.HierarchyActiveChanged(root, true);
            return map[original];
        }

        /// <summary>Builds the GameObjects and components of the copy without running their lifecycle yet.</summary>
        static GameObject CreateShell(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform.GetType());
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || !c) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                if (copy is MonoBehaviour mb) EngineLoop.s_Behaviours.Add(mb);
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                map[c] = copy;
            }
            foreach (var child in src.transform.m_Children)
            {
                var cc = CreateShell(child.gameObject, map);
                cc.transform.SetParentRaw(go.transform);
            }
            return go;
        }
    }
}
