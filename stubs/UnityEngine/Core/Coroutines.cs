// Stand-in of the Unity engine API: coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    /// <summary>A running coroutine: a stack of enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { None, NextFrame, Seconds, EndOfFrame, Routine, Operation }

        internal readonly MonoBehaviour m_Owner;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal Wait m_Wait;
        internal int m_Frame;
        internal float m_ResumeAt;
        internal Coroutine m_WaitRoutine;
        internal AsyncOperation m_WaitOperation;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator root)
        {
            m_Owner = owner;
            m_Stack.Push(root);
        }

        internal void Stop()
        {
            if (m_Done) return;
            m_Done = true;
            EngineLoop.s_Coroutines.Remove(this);
        }

        /// <summary>Runs the enumerators until one yields something to wait for.</summary>
        internal void Run()
        {
            m_Wait = Wait.None;
            while (!m_Done)
            {
                if (m_Stack.Count == 0) { Finish(); return; }
                var top = m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(); return; }
                if (m_Done) return;
                if (!moved) { m_Stack.Pop(); continue; }
                m_Frame = Time.frameCount;
                switch (top.Current)
                {
                    case null: m_Wait = Wait.NextFrame; return;
                    case WaitForSeconds w: m_Wait = Wait.Seconds; m_ResumeAt = Time.time + w.m_Seconds; return;
                    case WaitForEndOfFrame _: m_Wait = Wait.EndOfFrame; return;
                    case Coroutine other:
                        if (other.m_Done) continue;
                        m_Wait = Wait.Routine; m_WaitRoutine = other; return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        m_Wait = Wait.Operation; m_WaitOperation = op; return;
                    case IEnumerator nested: m_Stack.Push(nested); continue;
                    default: m_Wait = Wait.NextFrame; return;
                }
            }
        }

        void Finish()
        {
            m_Done = true;
            EngineLoop.s_Coroutines.Remove(this);
            foreach (var c in EngineLoop.s_Coroutines.ToArray())
                if (c.m_Wait == Wait.Routine && c.m_WaitRoutine == this) c.Run();
        }

        /// <summary>Resumes the coroutine if what it waits for is over (called once per frame phase).</summary>
        internal void Tick(bool endOfFrame)
        {
            if (m_Done) return;
            if (!m_Owner || !m_Owner.gameObject.activeInHierarchy) { Stop(); return; }
            bool ready;
            switch (m_Wait)
            {
                case Wait.NextFrame: ready = !endOfFrame && Time.frameCount > m_Frame; break;
                case Wait.Seconds: ready = !endOfFrame && Time.frameCount > m_Frame && Time.time >= m_ResumeAt; break;
                case Wait.EndOfFrame: ready = endOfFrame; break;
                case Wait.Operation: ready = !endOfFrame && m_WaitOperation.isDone; break;
                default: ready = false; break;
            }
            if (ready) Run();
        }
    }
}
