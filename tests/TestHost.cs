using System;
using System.IO;
using System.Text;
using SimplSharpExample;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimplSharpCore.Tests
{
    /// <summary>Starts the library once per test run, as program 1, in a fresh host folder.</summary>
    public static class TestHost
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "simplsharp-tests-" + Guid.NewGuid().ToString("N"));

        public static void Start()
        {
            Host.Start(1, Folder);
        }

        /// <summary>What the action writes to standard output (err: standard error).</summary>
        public static string Capture(Action action, bool err = false)
        {
            var text = new StringWriter();
            TextWriter old = err ? Console.Error : Console.Out;
            if (err) Console.SetError(text); else Console.SetOut(text);
            try { action(); }
            finally { if (err) Console.SetError(old); else Console.SetOut(old); }
            return text.ToString();
        }
    }
}
