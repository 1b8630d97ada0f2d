using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// Checks on addresses that treat an IPv4 address and its IPv6-mapped form as the same.
    /// </summary>
    public static class IPAddressExtensions
    {
        /// <summary>The IPv4 address an IPv6-mapped address stands for, else the address.</summary>
        public static IPAddress GetActualAddress(this IPAddress address)
        {
            return address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
        }

        public static IPAddress MapToIPv6(IPAddress address)
        {
            return address.AddressFamily == AddressFamily.InterNetworkV6 ? address : address.MapToIPv6();
        }

        public static bool IsEqualTo(this IPAddress address, IPAddress other)
        {
            // A null other gives false rather than an exception.
            return other != null && address.GetActualAddress().Equals(other.GetActualAddress());
        }

        public static bool IsAny(this IPAddress address)
        {
            // The IPv6 wildcard is checked with Equals, since unwrapping does not apply to it.
            return address.IsEqualTo(IPAddress.Any) || address.Equals(IPAddress.IPv6Any);
        }

        public static bool IsNone(this IPAddress address)
        {
            return address.IsEqualTo(IPAddress.None) || address.Equals(IPAddress.IPv6None);
        }

        public static bool IsLoopback(this IPAddress address)
        {
            return IPAddress.IsLoopback(address.GetActualAddress());
        }

        public static bool IsMulticast(this IPAddress address)
        {
            IPAddress actual = address.GetActualAddress();
            return actual.AddressFamily == AddressFamily.InterNetworkV6 ? actual.IsIPv6Multicast : (actual.GetAddressBytes()[0] & 0xF0) == 0xE0;
        }

        public static bool IsLinkLocal(this IPAddress address)
        {
            IPAddress actual = address.GetActualAddress();
            byte[] bytes = actual.GetAddressBytes();
            // For IPv4, link-local means 169.254.x.x.
            return actual.AddressFamily == AddressFamily.InterNetworkV6 ? actual.IsIPv6LinkLocal : bytes[0] == 169 && bytes[1] == 254;
        }

        public static bool IsPartOf(this IPAddress address, IEnumerable<IPAddress> addresses)
        {
            if (addresses != null)
                foreach (IPAddress each in addresses)
                    if (address.IsEqualTo(each))
                        return true;
            // A null or empty list gives false.
            return false;
        }
    }
}
