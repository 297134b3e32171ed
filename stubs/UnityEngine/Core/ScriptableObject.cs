// Stand-in of the Unity engine API: ScriptableObject (CreateInstance with serialized-field defaults, Awake and OnEnable).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => Create(type, null);

        internal static ScriptableObject Create(Type type, Action<ScriptableObject> beforeAwake)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedState.FillDefaults(so);
            beforeAwake?.Invoke(so);
            EngineLoop.s_Assets.Add(so);
            Lifecycle.Call(so, "Awake");
            Lifecycle.Call(so, "OnEnable");
            return so;
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            Lifecycle.Call(this, "OnDisable");
            Lifecycle.Call(this, "OnDestroy");
            m_Destroyed = true;
            EngineLoop.s_Assets.Remove(this);
        }
    }
}
