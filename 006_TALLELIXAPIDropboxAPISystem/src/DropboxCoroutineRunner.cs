/*
 * Runs IEnumerator routines as Unity coroutines on one hidden GameObject that is created on first
 * use and kept across scene loads, so callers need no MonoBehaviour of their own. Each run returns
 * a handle whose flag is set at start and cleared when the routine finishes or is stopped, and the
 * wrapper checks that flag before each step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.API.DropboxAPISystem
{
    public static class DropboxCoroutineRunner
    {
        public sealed class CoroutineHandle
        {
            /// <summary>
            /// Written only by RunRuntime, WrapRoutine and Stop; outside code reads it through
            /// IsRunning.
            /// </summary>
            internal bool IsRunningInternal;
            internal Coroutine CoroutineInternal;
            public bool IsRunning => IsRunningInternal;
        }

        private static RuntimeRunner _runtimeRunner;

        public static CoroutineHandle Run(IEnumerator routine)
        {
            if (routine == null)
            {
                // A null routine starts nothing and returns a null handle, which Stop accepts
                // without effect.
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

            // Stops the host coroutine so the routine is not advanced any further.
            if (handle.IsRunningInternal && _runtimeRunner != null && handle.CoroutineInternal != null)
            {
                _runtimeRunner.StopCoroutine(handle.CoroutineInternal);
            }
            // The flag is cleared even when no coroutine was stopped, so a wrapper that is still
            // running ends before its next step.
            handle.IsRunningInternal = false;
        }

        private static CoroutineHandle RunRuntime(IEnumerator routine)
        {
            EnsureRuntimeRunner();

            CoroutineHandle handle = new CoroutineHandle { IsRunningInternal = true };
            handle.CoroutineInternal = _runtimeRunner.StartCoroutine(WrapRoutine(routine, handle));
            return handle;
        }

        private static IEnumerator WrapRoutine(IEnumerator routine, CoroutineHandle handle)
        {
            // The routine is stepped here, so the flag clears only after the routine completes
            // and a stopped handle no longer advances it.
            while (handle.IsRunningInternal && routine.MoveNext())
            {
                yield return routine.Current;
            }
            handle.IsRunningInternal = false;
        }

        private static void EnsureRuntimeRunner()
        {
            if (_runtimeRunner != null) return;

            GameObject go = new GameObject("DropboxCoroutineRunner (Runtime)");
            // DontDestroyOnLoad keeps the host across scene loads, and the static field lets every
            // later Run reuse it.
            Object.DontDestroyOnLoad(go);
            _runtimeRunner = go.AddComponent<RuntimeRunner>();
        }

        private class RuntimeRunner : MonoBehaviour { }
    }
}
