using System.Collections.Generic;
using System.Net;
using Crestron.Infrastructure;
using ETHERNET_ADAPTERS = Crestron.Infrastructure.EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// Works out which adapter an address belongs to from the adapters' addresses and masks, and
    /// whether a remote address may talk to a socket.
    /// </summary>
    internal static class EthernetAdapterFiguringOutClass
    {
        /// <summary>The adapter (LAN, control subnet, second adapter or USB) whose subnet holds the address, with this unit's address on it.</summary>
        internal static ETHERNET_ADAPTERS GetExternalOrUsbAdapterBasedOnAddress(string address, out string localAddress)
        {
            return FindAdapter(address, out localAddress, ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN, ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_CS,
                InitialParametersClass.m_eEnumForSecondAdapter, ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_USBTOETHERNET);
        }

        /// <summary>The internal adapter (built-in LAN or second adapter) whose subnet holds the address, with this unit's address on it.</summary>
        internal static ETHERNET_ADAPTERS GetInternalAdapterBasedOnAddress(string address, out string localAddress)
        {
            return FindAdapter(address, out localAddress, ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_INTERNAL, InitialParametersClass.m_eEnumForSecondAdapter);
        }

        private static ETHERNET_ADAPTERS FindAdapter(string address, out string localAddress, params ETHERNET_ADAPTERS[] adapters)
        {
            localAddress = string.Empty;
            IPAddress remote;
            if (IPAddress.TryParse(address, out remote))
            {
                foreach (ETHERNET_ADAPTERS adapter in adapters)
                {
                    List<IPAddress> addresses;
                    List<CrestronEthernetHelper.IpMaskInfo> masks;
                    if (adapter == ETHERNET_ADAPTERS.ETHERNET_INVALID || !CrestronEthernetHelper.GetNetMasksAsUInt64(adapter, out masks) || !CrestronEthernetHelper.GetIpAddresses(adapter, out addresses))
                        continue;
                    for (int i = 0; i < addresses.Count && i < masks.Count; i++)
                    {
                        if (InSubnet(addresses[i], masks[i], remote))
                        {
                            localAddress = addresses[i].ToString();
                            return adapter;
                        }
                    }
                }
            }
            return ETHERNET_ADAPTERS.ETHERNET_INVALID;
        }

        /// <summary>True when the remote address is on the subnet of one of the addresses.</summary>
        internal static bool CheckForSubnetMatch(List<IPAddress> addresses, List<CrestronEthernetHelper.IpMaskInfo> masks, IPAddress remote)
        {
            if (addresses != null && masks != null)
                for (int i = 0; i < addresses.Count && i < masks.Count; i++)
                    if (InSubnet(addresses[i], masks[i], remote))
                        return true;
            return false;
        }

        private static bool InSubnet(IPAddress local, CrestronEthernetHelper.IpMaskInfo mask, IPAddress remote)
        {
            byte[] a = local.GetActualAddress().GetAddressBytes();
            byte[] r = remote.GetActualAddress().GetAddressBytes();
            byte[] m = mask.prefix < 0 ? mask.maskAddress.GetAddressBytes() : null;
            if (a.Length != r.Length || (m != null && m.Length != a.Length))
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                int bits = m != null ? m[i] : 0xFF & (0xFF00 >> System.Math.Min(8, System.Math.Max(0, mask.prefix - 8 * i)));
                if (((a[i] ^ r[i]) & bits) != 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True when a server bound to one adapter may take the connection: any adapter, an
        /// adapter whose subnet need not be checked, a loopback client, or a client on the subnet.
        /// </summary>
        internal static bool AreWeOnTheRightEthernetAdapter(IPEndPoint remoteEndPoint, string addressToAcceptConnectionFrom, EthernetAdapterType adapterToBindTo,
            List<IPAddress> addresses, List<CrestronEthernetHelper.IpMaskInfo> masks, bool verifyAdapter)
        {
            return adapterToBindTo == EthernetAdapterType.EthernetUnknownAdapter || !verifyAdapter || remoteEndPoint.Address.IsLoopback()
                || CheckForSubnetMatch(addresses, masks, remoteEndPoint.Address);
        }

        /// <summary>True when the host's settings block the remote address (HKLM\Crestron\System: BlockedIPAddresses).</summary>
        internal static bool CheckForAddressBlocking(IPEndPoint remoteEndPoint)
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Crestron\System", false))
            {
                string[] blocked = key == null ? null : key.GetValue("BlockedIPAddresses") as string[];
                if (blocked != null)
                    foreach (string each in blocked)
                    {
                        IPAddress address;
                        if (IPAddress.TryParse(each, out address) && address.IsEqualTo(remoteEndPoint.Address))
                            return true;
                    }
            }
            return false;
        }

        internal static bool CheckIfIPNotBlocked(IPEndPoint remoteEndPoint)
        {
            return !CheckForAddressBlocking(remoteEndPoint);
        }
    }
}
