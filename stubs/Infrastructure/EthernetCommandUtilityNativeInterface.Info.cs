/*
 * Stand-in for the firmware Ethernet command utility's parameters and router tables. What a
 * machine reports (current addresses, masks and routers, host and domain name, DHCP and DNS
 * servers, MAC address, link) comes from this machine's interface of the adapter; what the unit
 * keeps as settings (static addresses, ports, web server, DHCP, Ethernet state, added DNS
 * servers, IPv6 settings, control-subnet prefix, toolbox start port, the system's port forwards)
 * from the host's settings HKLM\Crestron\System\Ethernet (an adapter's own ones end in its id;
 * SSL is ...\System\SSL), which a set changes and the machine never sees; the toolbox ports map
 * the start port onwards to the simulated control-subnet devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using Crestron.Console;
using Crestron.Ipv6;
using Microsoft.Win32;

namespace Crestron.Infrastructure
{
    public static partial class EthernetCommandUtilityNativeInterface
    {
        /// <summary>Numbered as the helper's ETHERNET_PARAMETER_TO_GET and _TO_SET, which it casts across.</summary>
        public enum ETHERNET_OPERATION_TO_PERFORM
        {
            GET_CURRENT_IP_ADDRESS = 3, GET_CURRENT_IP_MASK = 4, GET_CURRENT_ROUTER = 5, GET_HOSTNAME = 6, GET_DOMAIN_NAME = 7, GET_DHCP_SERVER = 8, GET_CIP_PORT = 9, GET_SSL_SELF_STATUS = 16,
            GET_SSL_TYPE = 17, GET_SSL_CA_STATUS = 18, GET_SSL_OFF_STATUS = 19, GET_DNS_SERVER = 20, GET_MAC_ADDRESS = 21,
            GET_STARTUP_DHCP_STATUS = 22, GET_CURRENT_DHCP_STATE = 23, GET_ETHERNET_STATUS = 24, GET_LINK_STATUS = 25,
            GET_CURRENT_DHCP_STATE_IPV6 = 27, GET_STATIC_IPADDRESS_IPV6 = 28, GET_STATIC_IPMASK_IPV6 = 29, GET_STATIC_ROUTER_IPV6 = 30,

            SET_HOSTNAME = 3, SET_DOMAINNAME = 4, SET_ETHERNET_STATE = 5, SET_DHCP_STATE = 6, SET_CIP_PORT = 7, SET_SSL_STATE = 14,
            ADD_DNS_SERVER = 15, REMOVE_DNS_SERVER = 16, SET_DHCP_STATE_IPV6 = 18, ADD_STATIC_IPV6_IPADDRESS = 19,
            REMOVE_STATIC_IPV6_IPADDRESS = 20, SET_STATIC_DEFROUTER_IPV6 = 21
        }

        private const string EthernetKey = @"Crestron\System\Ethernet";
        private static readonly string[] SslStates = { "OFF", "SELF", "CA" };

        /// <summary>Settings by name ('#' stands for the adapter id) with their defaults; null for a host or domain name.</summary>
        private static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>
        {
            { "StaticIPAddress#", "0.0.0.0" }, { "StaticIPMask#", "0.0.0.0" }, { "StaticRouter#", "0.0.0.0" }, { "HostName", null }, { "DomainName", null },
            { "CIPPort", "41794" }, { "CTPPort", "41795" }, { "WebPort", "80" }, { "SecureCIPPort", "41796" }, { "SecureCTPPort", "41797" },
            { "SecureWebPort", "443" }, { "WebServer", "ON" }, { "DHCP#", "ON" }, { "Ethernet#", "ON" }, { "IPv6DHCP#", "ON" }, { "IPv6Router#", "::" }
        };

        /// <summary>The setting each get or set operation reads or changes, by its number.</summary>
        private static readonly string[] GetNames =
        {
            "StaticIPAddress#", "StaticIPMask#", "StaticRouter#", null, null, null, null, null, null, "CIPPort", "CTPPort", "WebPort",
            "SecureCIPPort", "SecureCTPPort", "SecureWebPort", "WebServer", null, null, null, null, null, null, "DHCP#", "DHCP#", "Ethernet#",
            null, null, "IPv6DHCP#", null, null, "IPv6Router#"
        };
        private static readonly string[] SetNames =
        {
            "StaticIPAddress#", "StaticIPMask#", "StaticRouter#", "HostName", "DomainName", "Ethernet#", "DHCP#", "CIPPort", "CTPPort", "WebPort",
            "SecureCIPPort", "SecureCTPPort", "SecureWebPort", "WebServer", null, null, null, null, "IPv6DHCP#", null, null, "IPv6Router#"
        };

        private static readonly object PortForwardsLock = new object();

        /// <summary>Writes the parameter of the adapter with that id; false (buffer emptied) when it has no value, or when this machine lacks the adapter.</summary>
        public static bool GetEthernetInformation(short operation, short adapterId, StringBuilder result)
        {
            NetworkInterface nic = InterfaceOf(adapterId < 3 && GetNumExternEthernetDevs() != 0 ? (ETHERNET_ADAPTERS)adapterId
                : adapterId == 0 ? ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_INTERNAL : Crestron.SimplSharp.InitialParametersClass.m_eEnumForSecondAdapter);
            if (nic == null)
                return false;
            IPInterfaceProperties ip = nic.GetIPProperties();
            IPGlobalProperties host = IPGlobalProperties.GetIPGlobalProperties();
            int ssl = HostSettings.Get(@"Crestron\System", "SSL", 0);
            string value;
            switch ((ETHERNET_OPERATION_TO_PERFORM)operation)
            {
                case ETHERNET_OPERATION_TO_PERFORM.GET_CURRENT_IP_ADDRESS: value = List(ip.UnicastAddresses.Select(each => each.Address)); break;
                case ETHERNET_OPERATION_TO_PERFORM.GET_CURRENT_IP_MASK:
                    value = string.Join(",", ip.UnicastAddresses.Where(each => each.Address.AddressFamily == AddressFamily.InterNetwork).Select(each => each.IPv4Mask));
                    break;
                case ETHERNET_OPERATION_TO_PERFORM.GET_CURRENT_ROUTER: value = List(ip.GatewayAddresses.Select(each => each.Address)); break;
                case ETHERNET_OPERATION_TO_PERFORM.GET_HOSTNAME: value = Setting(adapterId, "HostName", host.HostName); break;
                case ETHERNET_OPERATION_TO_PERFORM.GET_DOMAIN_NAME: value = Setting(adapterId, "DomainName", host.DomainName); break;
                case ETHERNET_OPERATION_TO_PERFORM.GET_DHCP_SERVER: value = List(ip.DhcpServerAddresses); break;
                case ETHERNET_OPERATION_TO_PERFORM.GET_DNS_SERVER: value = List(ip.DnsAddresses.Concat(Entries(adapterId, "DNSServers").Select(IPAddress.Parse))); break;
                case ETHERNET_OPERATION_TO_PERFORM.GET_MAC_ADDRESS: value = string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(each => each.ToString("x2"))); break;
                case ETHERNET_OPERATION_TO_PERFORM.GET_LINK_STATUS: value = nic.OperationalStatus == OperationalStatus.Up ? "ON" : "OFF"; break;
                case ETHERNET_OPERATION_TO_PERFORM.GET_SSL_TYPE: value = SslStates[ssl]; break;
                case ETHERNET_OPERATION_TO_PERFORM.GET_SSL_OFF_STATUS: value = ssl == 0 ? "ON" : "OFF"; break;
                case ETHERNET_OPERATION_TO_PERFORM.GET_SSL_SELF_STATUS: value = ssl == 1 ? "ON" : "OFF"; break;
                case ETHERNET_OPERATION_TO_PERFORM.GET_SSL_CA_STATUS: value = ssl == 2 ? "ON" : "OFF"; break;
                case ETHERNET_OPERATION_TO_PERFORM.GET_STATIC_IPADDRESS_IPV6:
                case ETHERNET_OPERATION_TO_PERFORM.GET_STATIC_IPMASK_IPV6:
                    value = string.Join(",", Entries(adapterId, "IPv6Addresses#").Select(each => each.Split('/')[operation - (int)ETHERNET_OPERATION_TO_PERFORM.GET_STATIC_IPADDRESS_IPV6]));
                    break;
                default:
                    string name = operation >= 0 && operation < GetNames.Length ? GetNames[operation] : null;
                    if (name == null)
                        return false;
                    value = Setting(adapterId, name, Defaults[name]);
                    break;
            }
            result.Length = 0;
            result.Append(value);
            return value.Length != 0;
        }

        /// <summary>Changes the setting the operation names (value NUL-terminated); false for a value it does not take.</summary>
        public static bool SetEthernetInformation(short operation, short adapterId, StringBuilder value)
        {
            string text = value.ToString().TrimEnd('\0').Trim();
            var op = (ETHERNET_OPERATION_TO_PERFORM)operation;
            IPAddress address;
            switch (op)
            {
                case ETHERNET_OPERATION_TO_PERFORM.SET_SSL_STATE:
                    int ssl = Array.IndexOf(SslStates, text.ToUpperInvariant());
                    if (ssl < 0)
                        return false;
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Crestron\System"))
                        key.SetValue("SSL", ssl);
                    return true;
                case ETHERNET_OPERATION_TO_PERFORM.ADD_DNS_SERVER:
                case ETHERNET_OPERATION_TO_PERFORM.REMOVE_DNS_SERVER:
                case ETHERNET_OPERATION_TO_PERFORM.ADD_STATIC_IPV6_IPADDRESS:
                case ETHERNET_OPERATION_TO_PERFORM.REMOVE_STATIC_IPV6_IPADDRESS:
                    bool dns = op == ETHERNET_OPERATION_TO_PERFORM.ADD_DNS_SERVER || op == ETHERNET_OPERATION_TO_PERFORM.REMOVE_DNS_SERVER;
                    string listName = dns ? "DNSServers" : "IPv6Addresses#";
                    List<string> list = Entries(adapterId, listName);
                    string[] parts = text.Split('/');
                    int prefix;
                    if (op == ETHERNET_OPERATION_TO_PERFORM.ADD_DNS_SERVER || op == ETHERNET_OPERATION_TO_PERFORM.ADD_STATIC_IPV6_IPADDRESS)
                    {
                        bool valid = dns ? parts.Length == 1 && IPAddress.TryParse(text, out address)
                            : parts.Length == 2 && IPAddress.TryParse(parts[0], out address) && address.AddressFamily == AddressFamily.InterNetworkV6 && int.TryParse(parts[1], out prefix) && prefix >= 0 && prefix <= 128;
                        if (!valid || list.Contains(text))
                            return false;
                        list.Add(text);
                    }
                    else if (!list.Remove(text))
                        return false;
                    Store(adapterId, listName, string.Join(",", list));
                    return true;
            }
            string name = operation >= 0 && operation < SetNames.Length ? SetNames[operation] : null;
            if (name == null)
                return false;
            string standard = Defaults[name];
            ushort port;
            if (standard == null ? Uri.CheckHostName(text) != UriHostNameType.Dns
                : standard == "ON" ? (text = text.ToUpperInvariant()) != "ON" && text != "OFF"
                : ushort.TryParse(standard, out port) ? !ushort.TryParse(text, out port) || port == 0
                : !IPAddress.TryParse(text, out address) || !string.Equals(address.ToString(), text, StringComparison.OrdinalIgnoreCase) || address.AddressFamily != IPAddress.Parse(standard).AddressFamily)
                return false;
            Store(adapterId, name, text);
            return true;
        }

        /// <summary>Command 3 sets ("StartPort n") or returns the toolbox start port; command 2 lists the toolbox ports, one "port|protocol|host|port|connections" a line.</summary>
        public static int HandleUserPATCommand(int command, string arguments, int option, StringBuilder unused, StringBuilder answer, uint answerSize)
        {
            int start = HostSettings.Get(EthernetKey, "ToolboxStartPort", 0);
            if (command == 3 && arguments.Length == 0)
                return start;
            if (command == 3)
            {
                string[] words = arguments.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                ushort port;
                if (words.Length != 2 || words[0] != "StartPort" || !ushort.TryParse(words[1], out port) || port == 0)
                    return -14;
                Store(0, "ToolboxStartPort", (int)port);
                return 0;
            }
            if (command != 2)
                return -1;
            if (start != 0)
                foreach (SimulatedDevices.Device device in SimulatedDevices.Devices.Where(each => each.Adapter == "CS"))
                    answer.AppendFormat("{0}|TCP|{1}|{2}|0\r\n", start++, device.Address, Setting(0, "CTPPort", Defaults["CTPPort"]));
            return 0;
        }

        /// <summary>Command 53 adds, 54 removes ("external  internal  address  protocol") and 52 lists the port forwards, one "external|internal|address|protocol|owner|" a line.</summary>
        public static int HandlePortForwardCommand(int command, string arguments, int option, StringBuilder unused, StringBuilder answer, uint answerSize)
        {
            lock (PortForwardsLock)
            {
                List<string[]> forwards = Entries(0, "PortForwards").Select(each => each.Split('|')).ToList();
                if (command == 52)
                {
                    foreach (string[] entry in forwards)
                        answer.Append(string.Join("|", entry)).Append("|\r\n");
                    return 0;
                }
                string[] words = arguments.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                ushort port;
                IPAddress address;
                if (words.Length != 4 || (command != 53 && command != 54))
                    return -1;
                if (!ushort.TryParse(words[0], out port) || port == 0)
                    return -10;
                if (!ushort.TryParse(words[1], out port) || port == 0)
                    return -11;
                if (!IPAddress.TryParse(words[2], out address) || address.AddressFamily != AddressFamily.InterNetwork)
                    return -15;
                if (words[3] != "TCP" && words[3] != "UDP" && words[3] != "BOTH")
                    return -13;
                string owner = string.Format("Program{0:00}", AppUtils.GetAppNumber());
                string[] found = forwards.FirstOrDefault(each => each[0] == words[0] && (each[3] == words[3] || each[3] == "BOTH" || words[3] == "BOTH"));
                if (command == 54 && (found == null || !found.Take(4).SequenceEqual(words) || !forwards.Remove(found)))
                    return -1;
                if (command == 53 && found != null)
                    return -14;
                if (command == 53)
                    forwards.Add(new[] { words[0], words[1], words[2], words[3], owner });
                Store(0, "PortForwards", string.Join(",", forwards.Select(each => string.Join("|", each))));
                return 0;
            }
        }

        /// <summary>Sets the control subnet's prefix ("address/bits"; 0.0.0.0/0 for automatic), or with no value writes it; 0 when done, -1 for a bad prefix.</summary>
        public static int HandleCSRouterPrefixCommand(string value, int option, StringBuilder unused, StringBuilder answer, uint answerSize)
        {
            if (value.Length == 0)
            {
                answer.Length = 0;
                answer.Append(Setting(0, "ControlSubnetPrefix", "0.0.0.0/0"));
                return 0;
            }
            string[] parts = value.Split('/');
            IPAddress address;
            int bits;
            if (parts.Length != 2 || !IPAddress.TryParse(parts[0], out address) || address.AddressFamily != AddressFamily.InterNetwork
                || address.ToString() != parts[0] || !int.TryParse(parts[1], out bits) || bits < 0 || bits > 32)
                return -1;
            Store(0, "ControlSubnetPrefix", value);
            return 0;
        }

        /// <summary>The addresses, IPv4 first; IPv6 ones only while IPv6 is on.</summary>
        private static string List(IEnumerable<IPAddress> addresses)
        {
            return string.Join(",", addresses.Where(each => each.AddressFamily == AddressFamily.InterNetwork || Ipv6NativeInterface.IsEnabled)
                .OrderBy(each => each.AddressFamily != AddressFamily.InterNetwork));
        }

        private static string Setting(short adapterId, string name, string standard)
        {
            return HostSettings.Get(EthernetKey, name.Replace("#", adapterId.ToString()), standard);
        }

        private static List<string> Entries(short adapterId, string name)
        {
            return Setting(adapterId, name, string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private static void Store(short adapterId, string name, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(EthernetKey))
                key.SetValue(name.Replace("#", adapterId.ToString()), value);
        }
    }
}
