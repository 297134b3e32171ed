using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.API.DropboxAPISystem
{
    /// <summary>
    /// Lets non-MonoBehaviour code start coroutines on one hidden host object shared by all
    /// callers.
    /// </summary>
    public static class DropboxCoroutineRunner
    {
        public sealed class CoroutineHandle
        {
            internal bool IsRunningInternal;
            public bool IsRunning => IsRunningInternal;
        }

        private static RuntimeRunner _runtimeRunner;

        public static CoroutineHandle Run(IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }

            return RunRuntime(routine);
        }

        public static void Stop(CoroutineHandle handle)
        {
            if (handle == null)
            {
                return;
            }

            // Only clears the flag; the coroutine keeps running and its callbacks still fire.
            handle.IsRunningInternal = false;
        }

        private static CoroutineHandle RunRuntime(IEnumerator routine)
        {
            EnsureRuntimeRunner();

            CoroutineHandle handle = new CoroutineHandle { IsRunningInternal = true };
            _runtimeRunner.StartCoroutine(WrapRoutine(routine, handle));
            return handle;
        }

        private static IEnumerator WrapRoutine(IEnumerator routine, CoroutineHandle handle)
        {
            // Yielding an IEnumerator runs it as a nested coroutine, so the flag clears only after
            // the routine completes.
            yield return routine;
            handle.IsRunningInternal = false;
        }

        private static void EnsureRuntimeRunner()
        {
            if (_runtimeRunner != null) return;

            GameObject go = new GameObject("DropboxCoroutineRunner (Runtime)");
            // Kept across scene loads so requests in flight are not cut off by a scene change.
            Object.DontDestroyOnLoad(go);
            _runtimeRunner = go.AddComponent<RuntimeRunner>();
        }

        private class RuntimeRunner : MonoBehaviour { }
    }
}
