/*
 * Stand-in for the firmware's firewall as the socket classes use it: the ports opened on the LAN
 * side (port mappings), kept as a set of protocol, port and optional address; plus the socket
 * and interface kinds the socket records name.
 */
using System;
using System.Collections.Generic;

namespace Crestron.Infrastructure
{
    public static partial class EthernetCommandUtilityNativeInterface
    {
        public enum SOCKET_TYPE
        {
            TYPE_SOCKET_TCP = 1000
        }

        public enum INTERFACE_TYPE
        {
            TYPE_OTHER = 0,
            TYPE_ETHERNET = 1,
            TYPE_WIRELESS = 2
        }

        private static readonly HashSet<string> OpenPorts = new HashSet<string>();

        public static bool iMXPATAdd(uint port, string protocol)
        {
            return iMXPATAddWithAddress(null, port, protocol);
        }

        public static bool iMXPATRemove(uint port, string protocol)
        {
            return iMXPATRemoveWithAddress(null, port, protocol);
        }

        /// <summary>Opens the port (for the address, if one is given); false for a bad port or protocol.</summary>
        public static bool iMXPATAddWithAddress(string address, uint port, string protocol)
        {
            string key = PortKey(address, port, protocol);
            if (key == null)
                return false;
            lock (OpenPorts)
                OpenPorts.Add(key);
            return true;
        }

        /// <summary>Closes the port; false if it was not open.</summary>
        public static bool iMXPATRemoveWithAddress(string address, uint port, string protocol)
        {
            string key = PortKey(address, port, protocol);
            lock (OpenPorts)
                return key != null && OpenPorts.Remove(key);
        }

        private static string PortKey(string address, uint port, string protocol)
        {
            if (port == 0 || port > 65535 || !(string.Equals(protocol, "TCP", StringComparison.OrdinalIgnoreCase) || string.Equals(protocol, "UDP", StringComparison.OrdinalIgnoreCase) || string.Equals(protocol, "BOTH", StringComparison.OrdinalIgnoreCase)))
                return null;
            return protocol.ToUpperInvariant() + " " + port + " " + address;
        }
    }
}
