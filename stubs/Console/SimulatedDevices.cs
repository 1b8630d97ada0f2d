/*
 * Stand-in for the devices the firmware finds on the Cresnet bus and the Ethernet network, and
 * for its console commands about them (Cresnet reports, touch-settable id commands, light by
 * touch-settable id, autodiscovery, IP id look-ups). The bus and the network are not here: a
 * table of simulated devices (devices.txt beside the library, or the file the host setting
 * HKLM\Crestron\System\SimulatedDevices names) stands for them. The commands answer from the
 * table and its changes, and set the named events the firmware sets when a device answers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Crestron.Infrastructure;
using NativeInterop;

namespace Crestron.Console
{
    internal static class SimulatedDevices
    {
        internal class Device
        {
            internal string Kind, Model, Version, Serial, Address, Adapter, HostName;
            internal byte Id;
            internal uint Tsid;
        }

        private const string Bad = "Bad or Incomplete Command\r\n";
        internal static readonly List<Device> Devices = new List<Device>();
        private static readonly List<Device> _userTable = new List<Device>();
        private static string _adAdapter = "BOTH";
        private static int _lighting;

        /// <summary>Reads the table and adds the device commands to the host's command processor.</summary>
        internal static void Register()
        {
            string path = HostSettings.Get(@"Crestron\System", "SimulatedDevices", Path.Combine(Path.GetDirectoryName(typeof(SimulatedDevices).Assembly.Location), "devices.txt"));
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0 || f[0].StartsWith("#"))
                    continue;
                Devices.Add(f[0] == "cresnet"
                    ? new Device { Kind = f[0], Id = Hex(f[1]), Model = f[2], Version = f[3], Tsid = uint.Parse(f[4], NumberStyles.HexNumber), Serial = f[5] == "-" ? null : f[5] }
                    : new Device { Kind = f[0], Address = f[1], Id = Hex(f[2]), Adapter = f[3], HostName = f[4], Model = f[5], Version = f[6] });
            }
            Add("REPORTCRESNET", args => Lines(Cresnet(), d => string.Format("{0:X2}: {1} [v{2}, {3}]\r\n", d.Id, d.Model, d.Version, d.Tsid != 0 ? "#" + d.Tsid.ToString("X8") : "%" + d.Serial), "\r\n"));
            Add("PPNDISCOVER", args => "\u0001Touch-settable id discovery\r\n" + Lines(Cresnet().Where(d => d.Tsid != 0), d => PpnLine(d, "v"), "") + "\u0004");
            Add("RPRTCRESNETIDBYPPN", args => Report(Cresnet().FirstOrDefault(d => d.Tsid != 0 && d.Tsid == Hex32(args)), "{0:X8} Y {1:X2} {2}"));
            Add("RPRTPPNBYCRESNETID", args => Report(Cresnet().FirstOrDefault(d => d.Tsid != 0 && d.Id == Hex(args)), "{0:X8} {1:X2} {2}"));
            // The device with the touch-settable id, or the one a "set Cresnet id" packet (id FD new id) goes to, takes the new id; one that is not on the bus does not answer.
            Add("SETCRESNETIDBYPPN", args =>
            {
                string[] words = args.Split(' ');
                SetId(Cresnet().FirstOrDefault(d => d.Tsid == Hex32(words[1])), Hex(words[0]));
                return string.Empty;
            });
            Add("sendcnetpkt", args =>
            {
                byte[] packet = Enumerable.Range(0, args.Length / 2).Select(i => Hex(args.Substring(2 * i, 2))).ToArray();
                if (args.Length % 2 != 0 || packet.Length < 2)
                    return Bad;
                if (packet.Length == 3 && packet[1] == 0xFD)
                    SetId(Cresnet().FirstOrDefault(d => d.Id == packet[0]), packet[2]);
                return string.Empty;
            });
            Add("LIGHTBYPPN", LightByPpn);
            Add("REPORTUSERPPNTABLE", args =>
            {
                lock (_userTable)
                {
                    string table = Lines(_userTable, d => PpnLine(d, ""), "") + "\u0004";
                    _userTable.Clear();
                    return table;
                }
            });
            Add("stoplightbyppn", args =>
            {
                lock (_userTable)
                {
                    _userTable.Clear();
                    _lighting++;
                }
                return "\r\n";
            });
            Add("AUTODISCOVERY", Autodiscovery);
            Add("IPIDWHO", IpIdWho);
        }

        /// <summary>Adds a command; arguments it cannot read make it answer as the console does.</summary>
        private static void Add(string name, Func<string, string> command)
        {
            CommandProcessor.HostCommands[name] = args =>
            {
                try
                {
                    return command(args);
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException)
                {
                    return Bad;
                }
            };
        }

        private static void SetId(Device device, byte id)
        {
            if (device != null)
                device.Id = id;
        }

        private static IEnumerable<Device> Cresnet()
        {
            return Devices.Where(d => d.Kind == "cresnet");
        }

        private static string Lines(IEnumerable<Device> devices, Func<Device, string> line, string none)
        {
            string text = string.Concat(devices.Select(line));
            return text.Length == 0 ? none : text;
        }

        private static string PpnLine(Device d, string versionMark)
        {
            return string.Format("\u0002{0:X8} ID {1:X2} : {2} [{3}{4}, #{0:X8}]\r\n", d.Tsid, d.Id, d.Model, versionMark, d.Version);
        }

        private static string Report(Device d, string format)
        {
            return d == null ? "\r\n" : "\u0002" + string.Format(format, d.Tsid, d.Id, d.Model) + "\r\n";
        }

        /// <summary>Lights the devices with the touch-settable id (or ALL); as they answer they go in the user table, and the firmware's event tells the program.</summary>
        private static string LightByPpn(string args)
        {
            string[] words = args.Split(' ');
            bool all = words[0].Equals("ALL", StringComparison.OrdinalIgnoreCase);
            uint tsid = all ? 0 : Hex32(words[0]);
            List<Device> lit = Cresnet().Where(d => d.Tsid != 0 && (all || d.Tsid == tsid)).ToList();
            int lighting = _lighting;
            if (lit.Count != 0)
                System.Threading.ThreadPool.QueueUserWorkItem(state =>
                {
                    Thread.Sleep(100);  // the devices answer a moment after the command, unless the light was stopped
                    lock (_userTable)
                    {
                        if (lighting != _lighting)
                            return;
                        _userTable.AddRange(lit);
                    }
                    Signal("__USER_BASED_LIGHTBYPPN__");
                });
            return "\r\n";
        }

        private static string Autodiscovery(string args)
        {
            string[] words = args.ToUpperInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string sub = words.Length == 0 ? string.Empty : words[0];
            if (sub == "ADAPTER" && words.Length == 2 && (words[1] == "CS" || words[1] == "LAN" || words[1] == "BOTH"))
                _adAdapter = words[1];
            else if (sub == "QUERY" && words.Length == 2 && words[1] == "TABLEFORMAT")
                return "Autodiscovery table:\r\n" + string.Concat(Devices.Where(d => d.Kind == "ethernet" && (_adAdapter == "BOTH" || d.Adapter == _adAdapter))
                    .Select(d => string.Format("{0}|{1:X2}|{2}|{3}|{4} [v{5}]\r\n", d.Address, d.Id, d.Adapter, d.HostName, d.Model, d.Version)));
            else if (sub == "LIGHTBYIP" && words.Length == 2)
            {
                // A device at that address answers the light; then the firmware informs the program.
                if (Devices.Any(d => d.Kind == "ethernet" && d.Address == words[1]))
                    Signal("_CIP_INFORMING_AD_EVENT_DONE");
            }
            else if (sub != "LIGHTSPECIFICDEVICE" && sub != "STOPLIGHT")
                return Bad;
            return string.Empty;
        }

        /// <summary>The addresses connected at the IP id ("-P:program -I:id"), comma-separated.</summary>
        private static string IpIdWho(string args)
        {
            string[] words = args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            uint program;
            int ipId;
            if (words.Length != 2 || !words[0].StartsWith("-P:") || !uint.TryParse(words[0].Substring(3), out program))
                return "Invalid APPID\r\n";
            if (!words[1].StartsWith("-I:") || !int.TryParse(words[1].Substring(3), NumberStyles.HexNumber, null, out ipId) || ipId < 3 || ipId > 0xFE)
                return "Invalid IPID\r\n";
            return string.Join(",", Devices.Where(d => d.Kind == "ethernet" && d.Id == ipId).Select(d => d.Address));
        }

        private static void Signal(string name)
        {
            IntPtr handle = CoreDLL.CreateEvent(IntPtr.Zero, false, false, name);
            CoreDLL.EventModify(handle, 3);
            CoreDLL.CloseHandle(handle);
        }

        private static byte Hex(string text)
        {
            return byte.Parse(text, NumberStyles.HexNumber);
        }

        private static uint Hex32(string text)
        {
            return uint.Parse(text, NumberStyles.HexNumber);
        }
    }
}
