/*
 * Stand-in for the firmware Ethernet command utility's per-adapter answers: an adapter's current
 * IPv4 addresses and masks, read from this machine's interfaces (Mono gives no IPv6 prefixes).
 * The host's settings name the interface of each adapter (HKLM\Crestron\System\AdapterMap\
 * <interface name>: Enum = adapter); an adapter left unnamed there has no interface, except the
 * unit's built-in LAN, which is the first working interface that is not a loopback.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using Microsoft.Win32;

namespace Crestron.Infrastructure
{
    public static partial class EthernetCommandUtilityNativeInterface
    {
        public enum ETHERNET_OPERATION_TO_PERFORM
        {
            GET_CURRENT_IP_ADDRESS = 3,
            GET_CURRENT_IP_MASK = 4
        }

        /// <summary>The comma-separated addresses or masks of an adapter; false if it has no interface or the answer is too long.</summary>
        public static bool GetEthernetInformationByIF(short operation, short adapter, StringBuilder result, int maxLength)
        {
            NetworkInterface nic = InterfaceOf((ETHERNET_ADAPTERS)adapter);
            if (nic == null || (operation != (short)ETHERNET_OPERATION_TO_PERFORM.GET_CURRENT_IP_ADDRESS && operation != (short)ETHERNET_OPERATION_TO_PERFORM.GET_CURRENT_IP_MASK))
                return false;
            string text = string.Join(",", nic.GetIPProperties().UnicastAddresses
                .Where(each => each.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(each => (operation == (short)ETHERNET_OPERATION_TO_PERFORM.GET_CURRENT_IP_ADDRESS ? each.Address : each.IPv4Mask).ToString()));
            if (text.Length >= maxLength)
                return false;
            result.Append(text);
            return true;
        }

        private static NetworkInterface InterfaceOf(ETHERNET_ADAPTERS adapter)
        {
            List<NetworkInterface> working = NetworkInterface.GetAllNetworkInterfaces()
                .Where(each => each.OperationalStatus == OperationalStatus.Up && each.NetworkInterfaceType != NetworkInterfaceType.Loopback).ToList();
            using (RegistryKey map = Registry.LocalMachine.OpenSubKey(@"Crestron\System\AdapterMap", false))
                if (map != null)
                    foreach (string name in map.GetSubKeyNames())
                        using (RegistryKey entry = map.OpenSubKey(name, false))
                            if (System.Convert.ToInt32(entry.GetValue("Enum", -1)) == (int)adapter)
                                return working.FirstOrDefault(each => each.Name == name);
            ETHERNET_ADAPTERS builtIn = GetNumExternEthernetDevs() != 0 ? ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN : ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_INTERNAL;
            return adapter == builtIn ? working.FirstOrDefault() : null;
        }
    }
}
