// Stand-in of the Unity engine API: AsyncOperation (marked done from any thread; a coroutine yielding on it resumes once it is done).
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        volatile bool m_IsDone;

        public bool isDone => m_IsDone;

        /// <summary>Stand-in only: marks the operation done.</summary>
        internal void MarkDone() => m_IsDone = true;
    }
}
