// Stand-in only (the host's part): runs frames the way Unity's player loop does, since Unity itself does not run here.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> s_Assets = new List<ScriptableObject>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> s_PendingDestroy = new List<(Object, float)>();

        /// <summary>Raised after LateUpdate, before WaitForEndOfFrame: stand-in hook for the UI's mesh rebuilds.</summary>
        public static event Action WillRender;
        /// <summary>Raised by Reset: stand-in assemblies clear their static state.</summary>
        public static event Action Resetting;

        /// <summary>Runs one frame: Starts, Update, coroutines, LateUpdate, end of frame.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.unscaledTime += deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            Time.time += Time.deltaTime;

            RunStarts();
            ForEachActive("Update");
            foreach (var c in s_Coroutines.ToArray()) c.Tick(false);
            ForEachActive("LateUpdate");
            WillRender?.Invoke();
            foreach (var c in s_Coroutines.ToArray()) c.Tick(true);
            RunDestroys();
            Input.EndFrame();
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Runs frames until done() is true (checked before each frame); false if maxFrames ran out.
        /// Sleeps a millisecond a frame so that work on other threads (web requests) can finish.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames = 10000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                Step();
                Thread.Sleep(1);
            }
            return done();
        }

        /// <summary>Destroys every object, clears coroutines and zeroes Time (between tests).</summary>
        public static void Reset()
        {
            foreach (var go in s_GameObjects.ToArray())
                if (go && go.transform.m_Parent == null) Lifecycle.DestroyGameObject(go);
            foreach (var so in s_Assets.ToArray()) so.DestroyNow();
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_Assets.Clear();
            s_Coroutines.Clear();
            s_PendingDestroy.Clear();
            Time.Reset();
            Input.Reset();
            Resetting?.Invoke();
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (var mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Started || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    any = true;
                    Lifecycle.Call(mb, "Start");
                }
            }
        }

        static void ForEachActive(string message)
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Started && mb.isActiveAndEnabled) { mb.m_Started = true; Lifecycle.Call(mb, "Start"); }
                if (mb.m_Started && mb.isActiveAndEnabled) Lifecycle.Call(mb, message);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay) => s_PendingDestroy.Add((obj, Time.time + delay));

        static void RunDestroys()
        {
            foreach (var p in s_PendingDestroy.ToArray())
            {
                if (Time.time < p.time) continue;
                s_PendingDestroy.Remove(p);
                if (p.obj) p.obj.DestroyNow();
            }
        }
    }
}
