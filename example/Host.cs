using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Crestron.Console;
using Crestron.SimplSharp;
using Microsoft.Win32;

namespace SimplSharpExample
{
    /// <summary>
    /// Does what the control processor's firmware does for a program: puts the settings in place,
    /// starts the library with the program's number and hands it a console.
    /// </summary>
    public static class Host
    {
        private static HostConsole _console;

        /// <summary>The folder where this host keeps its settings and the program's files.</summary>
        public static string Folder { get; private set; }

        /// <summary>
        /// Starts the library for program appNumber. settings overrides or adds plain settings,
        /// each named "HKLM key path\value name".
        /// </summary>
        public static void Start(uint appNumber, string folder, IDictionary<string, object> settings = null)
        {
            if (_console != null)
                return;
            Folder = Path.GetFullPath(folder);
            string programDirectory = Path.Combine(Folder, string.Format("simpl/app{0:00}", appNumber));
            Directory.CreateDirectory(programDirectory);
            // The removable media: the processor mounts it at /rm, where the library looks for it
            // (its /RM, lower-cased by AdjustPathForMono); without the right to make it, the host has none.
            try { Directory.CreateDirectory("/rm"); }
            catch (UnauthorizedAccessException) { }
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
            if (Environment.GetEnvironmentVariable("JSONDB_PATH") == null)
                Environment.SetEnvironmentVariable("JSONDB_PATH", Path.Combine(Folder, "jsondb.json"));

            string app = string.Format(@"Crestron\Start\LogicEngine\App{0:00}\", appNumber);
            // The host's own settings, kept across program starts: written only where it holds none yet.
            var hostWide = new Dictionary<string, object>
            {
                { @"Crestron\System\ProductName", "CP-SIM" },
                { @"Crestron\System\Version", "2.8004.00000" },
                { @"Crestron\System\SecurityMode", 0 },
                { @"Crestron\System\NumRMDrives", 1 },
                { @"Crestron\System\NumEthernetInterfaces", 1 },
                { @"Crestron\System\NumExternEthernetDevs", 0 },
                { @"Crestron\System\NumInternEthernetDevs", 0 },
                { @"Crestron\System\Authentication", 0 },
                { @"Comm\Security\UserAccounts\PasswordRules", 0 },
                { @"Drivers\Builtin\CRESLOG\LogRemoteSystemEnable", 0 },
            };
            foreach (var setting in hostWide)
                Set(setting.Key, setting.Value, onlyIfMissing: true);
            var all = new Dictionary<string, object>
            {
                { app + "FriendName", "Example Program" },
                { app + "StartedFrom", programDirectory },
                { app + "programinstanceid", "Room1" },
                { app + "name", "Example Room" },
            };
            if (settings != null)
                foreach (var setting in settings)
                    all[setting.Key] = setting.Value;
            foreach (var setting in all)
                Set(setting.Key, setting.Value);

            // The host's name resolver, which the library's sockets, WebSocket and HTTP clients call.
            InitialParametersClass.ResolveHostName = (string name, ref StringBuilder address) =>
            {
                System.Net.IPAddress found;
                try { found = System.Net.Dns.GetHostAddresses(name).FirstOrDefault(each => each.AddressFamily == AddressFamily.InterNetwork); }
                catch (SocketException) { return false; }
                if (found == null)
                    return false;
                address.Append(found);
                return true;
            };
            InitialParametersClass.ReadInInitialParameters(appNumber);
            SimulatedDevices.Register();
            _console = new HostConsole();
            typeof(CrestronConsole).GetMethod("InitializeConsole", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Invoke(null, new object[] { _console });
        }

        /// <summary>Puts one setting, named "HKLM key path\value name", in place (onlyIfMissing: unless the host holds it already).</summary>
        public static void Set(string name, object value, bool onlyIfMissing = false)
        {
            int split = name.LastIndexOf('\\');
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(name.Substring(0, split)))
                if (!onlyIfMissing || key.GetValue(name.Substring(split + 1)) == null)
                    key.SetValue(name.Substring(split + 1), value);
        }

        /// <summary>Runs a line typed at the console.</summary>
        public static void Type(string line)
        {
            _console.Type(line);
        }

        /// <summary>Tells the program that it is stopping.</summary>
        public static void Stop()
        {
            CrestronEnvironment.OnProgramStatusChange(eProgramStatusEventType.Stopping);
        }
    }

    public static class Program
    {
        /// <summary>Usage: SimplSharpExample [program number] [host folder]; then type console commands.</summary>
        public static void Main(string[] args)
        {
            uint appNumber = args.Length > 0 ? uint.Parse(args[0]) : 1;
            Host.Start(appNumber, args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "simplsharp-host"));
            string line;
            while ((line = Console.ReadLine()) != null)
                Host.Type(line);
            Host.Stop();
        }
    }
}
