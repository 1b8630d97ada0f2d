using System;
using System.Collections.Generic;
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

        /// <summary>
        /// Starts program app on the same host folder, with settings ("HKLM key path\value name"),
        /// in an application domain of its own (its own copy of the library, as a program has) and
        /// runs job there; what job throws fails the test.
        /// </summary>
        public static void InProgram(uint app, IDictionary<string, object> settings, Action job)
        {
            AppDomain domain = AppDomain.CreateDomain("app" + app, null,
                new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(TestHost).Assembly.Location) });
            try
            {
                domain.SetData("app", app);
                domain.SetData("folder", Folder);
                domain.SetData("settings", settings);
                domain.SetData("job", job);
                domain.DoCallBack(RunProgram);
                Assert.True(domain.GetData("failure") == null, (string)domain.GetData("failure"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void RunProgram()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            try
            {
                Host.Start((uint)domain.GetData("app"), (string)domain.GetData("folder"), (IDictionary<string, object>)domain.GetData("settings"));
                ((Action)domain.GetData("job"))();
            }
            catch (Exception e) { domain.SetData("failure", e.ToString()); }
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
