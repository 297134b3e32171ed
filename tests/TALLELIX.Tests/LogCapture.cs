// Test helper: collects what the engine stand-in's Debug writes (to Console.Error) while it is alive.
using System;
using System.IO;
using UnityEngine;

namespace TALLELIX.Tests
{
    public sealed class LogCapture : IDisposable
    {
        readonly TextWriter previous = Console.Error;
        readonly bool wasSilent = Debug.silent;
        readonly StringWriter writer = new StringWriter();

        public LogCapture() { Debug.silent = false; Console.SetError(writer); }

        public string Text => writer.ToString();

        public void Dispose() { Console.SetError(previous); Debug.silent = wasSilent; }
    }
}
