// Stand-in of the Unity engine API: Animator keeps its triggers (no animation is played).
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        readonly HashSet<int> m_Triggers = new HashSet<int>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (var ch in name ?? "") h = (h ^ ch) * 16777619;
                return h;
            }
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => m_Triggers.Add(id);
        public void ResetTrigger(int id) => m_Triggers.Remove(id);
        /// <summary>Whether a trigger is set, as Unity reads a trigger through GetBool.</summary>
        public bool GetBool(string name) => m_Triggers.Contains(StringToHash(name));
    }
}
