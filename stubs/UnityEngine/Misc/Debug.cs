// Stand-in of the Unity engine API: Debug logging to the console (only what the toolkit calls).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Stand-in only: true keeps the log quiet (nothing is written to Console.Error).</summary>
        public static bool silent { get; set; }

        public static void Log(object message) => Write("Log", message);
        public static void Log(object message, Object context) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogWarning(object message, Object context) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogError(object message, Object context) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Exception", exception);

        static void Write(string kind, object message)
        {
            if (!silent) Console.Error.WriteLine($"[{kind}] {message}");
        }
    }
}
