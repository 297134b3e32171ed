// Stand-in of the Unity engine API: Animator keeps its triggers and parameters (no animation is played).
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        readonly HashSet<int> m_Triggers = new HashSet<int>();
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        /// <summary>Stand-in only: the state last asked for with Play.</summary>
        public string playedState { get; private set; }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (var ch in name ?? "") h = (h ^ ch) * 16777619;
                s_Names[h] = name;
                return h;
            }
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => m_Triggers.Add(id);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => m_Triggers.Remove(id);
        public void SetFloat(string name, float value) => m_Floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_Floats[id] = value;
        public float GetFloat(string name) => m_Floats.TryGetValue(StringToHash(name), out var v) ? v : 0f;
        public void SetBool(string name, bool value) => m_Bools[StringToHash(name)] = value;
        /// <summary>A bool parameter, or whether a trigger is set, as Unity reads a trigger through GetBool.</summary>
        public bool GetBool(string name)
        {
            int id = StringToHash(name);
            return m_Triggers.Contains(id) || (m_Bools.TryGetValue(id, out var v) && v);
        }
        public void Play(string stateName) => playedState = stateName;
        public void Play(string stateName, int layer) => playedState = stateName;
        public void Play(string stateName, int layer, float normalizedTime) => playedState = stateName;
    }
}
