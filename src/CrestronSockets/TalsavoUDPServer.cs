/*
 * Opens the single UDP socket for a server address string and sends from it.
 * EnableServerConnection parses the address, picks IPv4 or dual-mode IPv6, binds to the wildcard
 * address on PortNumber and, for a multicast address, joins its group. Set PortNumber and the IPv6
 * choice before enabling, and UDPServerRemoteEndPoint before SendTo. After binding it records this
 * unit's first non-loopback IPv4 address. A failure is logged, the socket is closed and false is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Crestron.SimplSharp.CrestronSockets
{
    /// <summary>
    /// The bound datagram socket of a UDPServer. It listens on the given local port of every
    /// address (0 picks a free port), takes broadcasts, joins the group of a multicast address and
    /// sends to the remote end point.
    /// </summary>
    internal class TalsavoUDPServer
    {
        /// <summary>
        /// Set by CallerSupportsIPv6 and CallerDoesNotSupportsIPv6, and read only when
        /// EnableServerConnection makes the socket, so a later change leaves an open socket as it
        /// is.
        /// </summary>
        private bool m_bCallerSupportsIPv6;

        /// <summary>This unit's address; packets from it to a broadcast server are its own.</summary>
        public string m_sIPAddressString = string.Empty;

        /// <summary>
        /// Only stores the address; no socket exists until EnableServerConnection runs.
        /// </summary>
        public TalsavoUDPServer(string address, int bufferSize)
        {
            UDPServerAddress = address;
        }

        public string UDPServerAddress { get; private set; }

        public int PortNumber { get; set; }

        public IPEndPoint UDPServerRemoteEndPoint { get; set; }

        public Socket ActiveSocket { get; private set; }

        public bool IsBroadcastSocket { get; private set; }

        public bool IsMulticastSocket { get; private set; }

        /// <summary>This unit's addresses, on every interface that is up.</summary>
        public IEnumerable<IPAddress> CurrentIPAddresses
        {
            get
            {
                // Every interface whose state is anything but Down counts, and ToList takes a
                // fresh snapshot on each read.
                return NetworkInterface.GetAllNetworkInterfaces().Where(each => each.OperationalStatus != OperationalStatus.Down)
                    .SelectMany(each => each.GetIPProperties().UnicastAddresses).Select(each => each.Address).ToList();
            }
        }

        public void CallerSupportsIPv6()
        {
            m_bCallerSupportsIPv6 = true;
        }

        public void CallerDoesNotSupportsIPv6()
        {
            m_bCallerSupportsIPv6 = false;
        }

        public bool EnableServerConnection()
        {
            try
            {
                IPAddress address = IPAddress.Parse(UDPServerAddress);
                // IPv6 needs both the caller's choice and the host's setting; DualMode then lets
                // the IPv6 socket carry IPv4 traffic as mapped addresses.
                bool ipv6 = m_bCallerSupportsIPv6 && InitialParametersClass.IsIPv6Enabled;
                ActiveSocket = new Socket(ipv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                if (ipv6)
                    ActiveSocket.DualMode = true;
                IsMulticastSocket = address.IsMulticast();
                IsBroadcastSocket = address.IsEqualTo(IPAddress.Broadcast);
                // ReuseAddress is set before Bind so that other sockets can bind the same port for
                // the group.
                if (IsMulticastSocket)
                    ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // Broadcast is enabled on every socket, not just broadcast ones, so sends to a
                // broadcast end point are allowed.
                ActiveSocket.EnableBroadcast = true;
                // A PortNumber of 0 lets the system choose a free port.
                ActiveSocket.Bind(new IPEndPoint(ipv6 ? IPAddress.IPv6Any : IPAddress.Any, PortNumber));
                if (IsMulticastSocket)
                {
                    // The membership option must match the group's family; an IPv4 group written
                    // in IPv6-mapped form is unwrapped by GetActualAddress.
                    if (address.AddressFamily == AddressFamily.InterNetworkV6)
                        ActiveSocket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.AddMembership, new IPv6MulticastOption(address));
                    else
                        ActiveSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(address.GetActualAddress()));
                    // The time to live is set only when it is configured above zero; otherwise the
                    // system default stays.
                    if (InitialParametersClass.m_iMulticastTimeToLive > 0)
                        ActiveSocket.SetSocketOption(ipv6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, InitialParametersClass.m_iMulticastTimeToLive);
                }
                // When there is no such address, FirstOrDefault gives null and the string is left
                // empty.
                IPAddress own = CurrentIPAddresses.FirstOrDefault(each => each.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(each));
                m_sIPAddressString = own == null ? string.Empty : own.ToString();
                return true;
            }
            catch (Exception e)
            {
                ErrorLog.Exception("UDP server: unable to bind", e);
                // Closes a partly made socket so that a failed attempt leaves none open.
                DisableServerConnection();
                return false;
            }
        }

        public void DisableServerConnection()
        {
            if (ActiveSocket != null)
                ActiveSocket.Close();
        }

        /// <summary>Sends the first count bytes to the remote end point.</summary>
        public int SendTo(byte[] buffer, int count)
        {
            // Returns the number of bytes sent; UDPServerRemoteEndPoint must already be set.
            return ActiveSocket.SendTo(buffer, count, SocketFlags.None, UDPServerRemoteEndPoint);
        }
    }
}
