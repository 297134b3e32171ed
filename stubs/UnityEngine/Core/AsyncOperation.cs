// Stand-in of the Unity engine API: AsyncOperation (done from any thread, `completed` raised on the main thread).
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        volatile bool m_IsDone;
        bool m_CompletedRaised;
        Action<AsyncOperation> m_Completed;

        public bool isDone => m_IsDone;
        public virtual float progress => m_IsDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_CompletedRaised) value?.Invoke(this);
                else m_Completed += value;
            }
            remove => m_Completed -= value;
        }

        /// <summary>Stand-in only: marks the operation done; `completed` is raised by the engine loop on the main thread.</summary>
        internal void MarkDone()
        {
            m_IsDone = true;
            EngineLoop.Post(RaiseCompleted);
        }

        internal void RaiseCompleted()
        {
            if (m_CompletedRaised) return;
            m_CompletedRaised = true;
            try { m_Completed?.Invoke(this); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
