/*
 * Checks the Ethernet helper, port forwarding and Ethernet autodiscovery against the local machine
 * and the devices the test host presents. Helpers put the process into another setup for one
 * action and undo it in finally. AsRouterUnit describes a two-adapter unit with a router, and
 * AsProgramZero runs the action as program 0. Admin turns authentication on if needed and returns
 * the administrator token that setters require. Live values are compared with
 * System.Net.NetworkInformation, so those checks follow whichever machine runs them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using Crestron.Infrastructure;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronAuthentication;
using SimplSharpExample;
using Xunit;
using static Crestron.SimplSharp.CrestronEthernetHelper;
using AD = Crestron.SimplSharp.EthernetAutodiscovery;

namespace SimplSharpCore.Tests
{
    public class EthernetTests
    {
        public EthernetTests() { TestHost.Start(); }

        /// <summary>An administrator's token, with authentication on (the host turns it on, as in the authentication tests).</summary>
        internal static Authentication.UserToken Admin()
        {
            // Enabling is asserted only when authentication is off. Later calls skip it and just
            // log in with the same account.
            if (!Authentication.Enabled)
                Assert.Equal(1, AuthenticationInterface.AuthOnCSOnLinux.EnableAuthentication("admin", "Adm1n!pass"));
            return Authentication.GetAuthenticationToken("admin", "Adm1n!pass");
        }

        /// <summary>Runs the action on a unit with a router: a LAN (adapter 0) and a control subnet (adapter 1).</summary>
        internal static void AsRouterUnit(Action action)
        {
            // The router flag is non-public, so it is set through reflection. The registry count,
            // the flag and both interface counts change together so every call sees the same unit.
            // finally sets them to one interface and no router even if the action throws.
            FieldInfo router = typeof(InitialParametersClass).GetField("bIsRouterPresent", BindingFlags.NonPublic | BindingFlags.Static);
            Host.Set(@"Crestron\System\NumExternEthernetDevs", 1);
            router.SetValue(null, true);
            InitialParametersClass.m_iNumExternalEthernetInterfaces = 1;
            InitialParametersClass.m_iNumberOfEthernetInterfaces = 2;
            try { action(); }
            finally
            {
                router.SetValue(null, false);
                InitialParametersClass.m_iNumExternalEthernetInterfaces = 0;
                InitialParametersClass.m_iNumberOfEthernetInterfaces = 1;
                Host.Set(@"Crestron\System\NumExternEthernetDevs", 0);
            }
        }

        /// <summary>Runs the action as the system program (program 0).</summary>
        internal static void AsProgramZero(Action action)
        {
            // Set back to program 1 afterwards; the port-forward owner Program01 shows the other
            // tests run as program 1.
            AppUtils.SetAppNumber(0);
            try { action(); }
            finally { AppUtils.SetAppNumber(1); }
        }

        /// <summary>
        /// Keeps only IPv4 addresses and joins them with commas, the form the helper returns for
        /// multi-valued parameters.
        /// </summary>
        private static string V4(IEnumerable<System.Net.IPAddress> addresses)
        {
            return string.Join(",", addresses.Where(a => a.AddressFamily == AddressFamily.InterNetwork));
        }

        [Fact]
        public void GetGivesThisMachinesValuesAndTheSettings()
        {
            // Adapter 0 is compared with the first up non-loopback interface. The MAC is lowercase
            // two-digit hex joined by colons. CIP port, DHCP state and static address are fixed
            // values, not read from the machine.
            NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces().First(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            IPInterfaceProperties ip = nic.GetIPProperties();
            Assert.Equal(V4(ip.UnicastAddresses.Select(u => u.Address)), GetEthernetParameter(ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS, 0));
            Assert.Equal(string.Join(",", ip.UnicastAddresses.Where(u => u.Address.AddressFamily == AddressFamily.InterNetwork).Select(u => u.IPv4Mask)), GetEthernetParameter(ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_MASK, 0));
            Assert.Equal(V4(ip.GatewayAddresses.Select(g => g.Address)), GetEthernetParameter(ETHERNET_PARAMETER_TO_GET.GET_CURRENT_ROUTER, 0));
            Assert.Equal(IPGlobalProperties.GetIPGlobalProperties().HostName, GetEthernetParameter(ETHERNET_PARAMETER_TO_GET.GET_HOSTNAME, 0));
            Assert.Equal(string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("x2"))), GetEthernetParameter(ETHERNET_PARAMETER_TO_GET.GET_MAC_ADDRESS, 0));
            Assert.Equal("ON", GetEthernetParameter(ETHERNET_PARAMETER_TO_GET.GET_LINK_STATUS, 0));
            Assert.Equal(V4(ip.DnsAddresses), GetEthernetParameter(ETHERNET_PARAMETER_TO_GET.GET_DNS_SERVER, 0));
            Assert.Equal("41794", GetEthernetParameter(ETHERNET_PARAMETER_TO_GET.GET_CIP_PORT, 0));
            Assert.Equal("ON", GetEthernetParameter(ETHERNET_PARAMETER_TO_GET.GET_CURRENT_DHCP_STATE, 0));
            Assert.Equal("0.0.0.0", GetEthernetParameter(ETHERNET_PARAMETER_TO_GET.GET_STATIC_IPADDRESS, 0));
        }

        [Fact]
        public void SetNeedsAnAdministratorTokenWhileAuthenticationIsOnAndIsReadBackAndAudited()
        {
            var admin = Admin();
            // Without a token the set is refused and the port stays 443. With the admin token it
            // succeeds, and the captured log records the new port. The last line puts 443 back for
            // other tests.
            Assert.False(SetEthernetParameter(ETHERNET_PARAMETER_TO_SET.SET_SECURE_WEB_PORT, 0, "8443"));
            Assert.Equal("443", GetEthernetParameter(ETHERNET_PARAMETER_TO_GET.GET_SECURE_WEB_PORT, 0));
            string log = TestHost.Capture(() => Assert.True(SetEthernetParameter(ETHERNET_PARAMETER_TO_SET.SET_SECURE_WEB_PORT, 0, "8443", admin)), true);
            Assert.Equal("8443", GetEthernetParameter(ETHERNET_PARAMETER_TO_GET.GET_SECURE_WEB_PORT, 0));
            Assert.Contains("SECUREWebport 8443", log);
            Assert.True(SetEthernetParameter(ETHERNET_PARAMETER_TO_SET.SET_SECURE_WEB_PORT, 0, "443", admin));
        }

        [Fact]
        public void EmptyValuesAndAbsentAdaptersLeaveSettingsUnchanged()
        {
            var admin = Admin();
            // An empty value and adapter 1 on a one-adapter unit are both refused. Reading an
            // absent adapter gives the text Invalid Value, and adapter 0 keeps 80.
            Assert.False(SetEthernetParameter(ETHERNET_PARAMETER_TO_SET.SET_WEB_PORT, 0, "", admin));
            Assert.False(SetEthernetParameter(ETHERNET_PARAMETER_TO_SET.SET_WEB_PORT, 1, "81", admin));
            Assert.Equal("Invalid Value", GetEthernetParameter(ETHERNET_PARAMETER_TO_GET.GET_WEB_PORT, 1));
            Assert.Equal("80", GetEthernetParameter(ETHERNET_PARAMETER_TO_GET.GET_WEB_PORT, 0));
        }

        [Fact]
        public void AdapterIdsAndTypesMapBothWays()
        {
            // On a one-adapter unit id 1 throws ArgumentOutOfRangeException and an absent adapter
            // type throws ArgumentException. Under AsRouterUnit, id 1 maps to the control subnet
            // adapter and back.
            Assert.Equal(EthernetAdapterType.EthernetLANAdapter, GetAdapterTypeForSpecifiedId(0));
            Assert.Equal(0, GetAdapterdIdForSpecifiedAdapterType(EthernetAdapterType.EthernetLANAdapter));
            Assert.Throws<ArgumentOutOfRangeException>(() => GetAdapterTypeForSpecifiedId(1));
            Assert.Throws<ArgumentException>(() => GetAdapterdIdForSpecifiedAdapterType(EthernetAdapterType.EthernetLAN2Adapter));
            AsRouterUnit(() =>
            {
                Assert.Equal(EthernetAdapterType.EthernetCSAdapter, GetAdapterTypeForSpecifiedId(1));
                Assert.Equal(1, GetAdapterdIdForSpecifiedAdapterType(EthernetAdapterType.EthernetCSAdapter));
            });
        }

        [Fact]
        public void PortForwardsAndToolboxPorts()
        {
            // A second forward on external port 8080 is refused with PortErr even though it
            // targets another address. Owner is Program plus the two-digit program number. Each
            // ListPortForward call replaces the list's contents.
            Assert.Equal(PortForwardingUserPatRetCodes.NoErr, AddPortForwarding(8080, 80, "127.0.0.5", ePortMapTransport.TCP));
            Assert.Equal(PortForwardingUserPatRetCodes.PortErr, AddPortForwarding(8080, 81, "127.0.0.6", ePortMapTransport.TCP | ePortMapTransport.UDP));
            var forwards = new List<PortForward>();
            Assert.Equal(PortForwardingUserPatRetCodes.NoErr, ListPortForward(ref forwards));
            PortForward added = Assert.Single(forwards);
            Assert.Equal(new object[] { (ushort)8080, (ushort)80, "127.0.0.5", "TCP", "Program01" }, new object[] { added.ExternalPort, added.InternalPort, added.IPAddress, added.IPProtocol, added.Owner });
            Assert.Equal(PortForwardingUserPatRetCodes.NoErr, RemovePortForwarding(8080, 80, "127.0.0.5", ePortMapTransport.TCP));
            ListPortForward(ref forwards);
            Assert.Empty(forwards);

            // After the starting port is set to 50000, the toolbox list shows consecutive local
            // ports 50000 and 50001, one per device.
            Assert.Equal(PortForwardingUserPatRetCodes.NoErr, SetStartingPortForToolBoxCSConnection(50000));
            ushort start = 0;
            Assert.Equal(PortForwardingUserPatRetCodes.NoErr, GetStartingPortForToolBoxCSConnection(ref start));
            Assert.Equal(50000, start);
            var toolbox = new List<UserPAT>();
            Assert.Equal(PortForwardingUserPatRetCodes.NoErr, ListPortsOpenedForToolboxCSConnection(ref toolbox));
            Assert.Equal(new[] { "50000 127.0.0.3:41795", "50001 127.0.0.4:41795" }, toolbox.Select(p => p.LANIFPORT + " " + p.DestinationHost + ":" + p.DestinationPort));
        }

        [Fact]
        public void PortForwardsAreTheSystemsOneTableKeptAcrossRestarts()
        {
            // A forward added as program 0 is listed for program 1 too and can be removed there,
            // so all programs see one table.
            TestHost.InProgram(0, null, () => Assert.Equal(PortForwardingUserPatRetCodes.NoErr, AddPortForwarding(7000, 70, "127.0.0.7", ePortMapTransport.TCP)));
            var forwards = new List<PortForward>();
            ListPortForward(ref forwards);
            PortForward added = Assert.Single(forwards);
            Assert.Equal(new object[] { (ushort)7000, (ushort)70, "127.0.0.7", "TCP", "Program00" }, new object[] { added.ExternalPort, added.InternalPort, added.IPAddress, added.IPProtocol, added.Owner });
            TestHost.InProgram(1, null, () =>
            {
                var again = new List<PortForward>();
                ListPortForward(ref again);
                Assert.Equal("Program00", Assert.Single(again).Owner);
                Assert.Equal(PortForwardingUserPatRetCodes.NoErr, RemovePortForwarding(7000, 70, "127.0.0.7", ePortMapTransport.TCP));
            });
            ListPortForward(ref forwards);
            Assert.Empty(forwards);
        }

        [Fact]
        public void PortForwardsAreRefusedHalfGivenOrWhileNetworksAreIsolated()
        {
            // An empty transport string gives GenErr. The settings are swapped for a copy whose
            // first flag is set, which the error codes show as isolated-network mode, and finally
            // restores them. While isolated, both forwarding and setting the toolbox port are
            // refused.
            Assert.Equal(PortForwardingUserPatRetCodes.GenErr, AddPortForwarding(8081, 80, "127.0.0.5", ""));
            SystemSettingsStorage settings = InitialParametersClass.SystemSettings;
            InitialParametersClass.SystemSettings = new SystemSettingsStorage(true, settings.KeepAliveEnabled, false, 0, false);
            try
            {
                Assert.Equal(PortForwardingUserPatRetCodes.IsolateNetworkModeActiveErr, AddPortForwarding(8081, 80, "127.0.0.5", "TCP"));
                Assert.Equal(PortForwardingUserPatRetCodes.IsolateNetworkModeActiveErr, SetStartingPortForToolBoxCSConnection(50000));
            }
            finally { InitialParametersClass.SystemSettings = settings; }
        }

        [Fact]
        public void PortMapAndControlSubnetOnAUnitWithARouter()
        {
            var admin = Admin();
            Assert.Throws<NotSupportedException>(() => ModifyPortMap(true, 9000, ePortMapTransport.TCP));
            Assert.Equal("Invalid Value", GetEthernetParameter(ETHERNET_PARAMETER_TO_GET.GET_CONTROL_SUBNET_ROUTER_PREFIX, 0));
            AsRouterUnit(() =>
            {
                Assert.True(ModifyPortMap(true, 9000, ePortMapTransport.TCP));
                Assert.True(ModifyPortMap(false, 9000, ePortMapTransport.TCP));
                Assert.True(ModifyPortMap(true, 9000, ePortMapTransport.TCP | ePortMapTransport.UDP));

                Assert.True(IsControlSubnetInAutomaticMode);
                Assert.True(SetEthernetParameter(ETHERNET_PARAMETER_TO_SET.SET_CONTROL_SUBNET_ROUTER_PREFIX, 1, "172.22.0.0/16", admin));
                Assert.Equal("172.22.0.0/16", GetEthernetParameter(ETHERNET_PARAMETER_TO_GET.GET_CONTROL_SUBNET_ROUTER_PREFIX, 1));
                Assert.False(IsControlSubnetInAutomaticMode);
                Assert.False(SetEthernetParameter(ETHERNET_PARAMETER_TO_SET.SET_CONTROL_SUBNET_ROUTER_PREFIX, 0, "172.23.0.0/16", admin));
                Assert.True(SetEthernetParameter(ETHERNET_PARAMETER_TO_SET.SET_CONTROL_SUBNET_ROUTER_PREFIX, 1, "0.0.0.0/0", admin));
                Assert.True(IsControlSubnetInAutomaticMode);
            });
        }

        [Fact]
        public void ConnectedAddressesOfAnIpIdAndHostNames()
        {
            // IP id 0x0A has two connected addresses. An id with no connections gives an empty
            // array, and 0x1FF, above one byte, gives null. IsHostName is false for a dotted
            // address.
            Assert.Equal(new[] { "127.0.0.2", "127.0.0.4" }, GetListOfConnectedIpAddressesForIPID(0x0A));
            Assert.Empty(GetListOfConnectedIpAddressesForIPID(0x20));
            Assert.Null(GetListOfConnectedIpAddressesForIPID(0x1FF));
            Assert.True(IsHostName("room-panel"));
            Assert.False(IsHostName("127.0.0.1"));
        }

        [Fact]
        public void AutodiscoveryQueriesLooksUpAndLights()
        {
            Assert.Equal(AD.eAutoDiscoveryErrors.AutoDiscoveryOperationSuccess, AD.Query());
            // Rows are address, IP id in hex and adapter type without the Ethernet and Adapter
            // parts. Host-name lookup ignores case and returns the same element object as address
            // lookup. Lighting throws unless run as program 0. Setting an IP table entry or host
            // name on a device gives AutoDiscoveryNotSupported.
            Assert.Equal(new[] { "127.0.0.2 A LAN", "127.0.0.3 B CS", "127.0.0.4 A CS" }, AD.DiscoveredElementsList.Select(d => d.IPAddress + " " + d.IPId.ToString("X") + " " + d.AdapterType.ToString().Replace("Ethernet", "").Replace("Adapter", "")));
            var panel = AD.GetDeviceElementForSpecifiedHostName("ROOM-PANEL");
            Assert.Same(panel, AD.GetDeviceElementForSpecifiedAddress("127.0.0.2"));
            Assert.Equal("PANEL-10 [v2.009.0122]", panel.DeviceIdString);
            Assert.Null(AD.GetDeviceElementForSpecifiedAddress("127.0.0.9"));
            Assert.Throws<NotSupportedException>(() => AD.LightSpecifiedDevice(panel, 1000));
            AsProgramZero(() =>
            {
                Assert.Equal(AD.eAutoDiscoveryErrors.AutoDiscoveryOperationSuccess, AD.LightSpecifiedDevice(panel, 1000));
                Assert.Equal(AD.eAutoDiscoveryErrors.AutoDiscoveryOperationSuccess, AD.StopLightAndPoll());
            });
            Assert.Equal(AD.eAutoDiscoveryErrors.AutoDiscoveryNotSupported, AD.SetIPTableEntryOnSpecifiedDevice(panel, 0x0C, 0));
            Assert.Equal(AD.eAutoDiscoveryErrors.AutoDiscoveryNotSupported, AD.SetHostNameOnSpecifiedDevice(panel, "new-name"));
        }

        [Fact]
        public void LightingADeviceThatDoesNotAnswerTimesOut()
        {
            // Nothing answers at this address, so lighting it times out within the 200 ms given. A
            // null device is InvalidParameter.
            var gone = new AD.AutoDiscoveredDeviceElement("127.0.0.99", 0x0A, "gone", "PANEL-10");
            AsProgramZero(() =>
            {
                Assert.Equal(AD.eAutoDiscoveryErrors.AutoDiscoveryOperationTimeOut, AD.LightSpecifiedDevice(gone, 200));
                Assert.Equal(AD.eAutoDiscoveryErrors.AutoDiscoveryInvalidParameter, AD.LightSpecifiedDevice(null, 200));
            });
        }

        [Fact]
        public void AutodiscoveryPicksTheAdapterFromFirmwareVersionsComparedAsNumbers()
        {
            // The firmware string is set through reflection together with its Version field, and
            // both are restored in finally. Minor part 1000 is larger than 2 as a number but sorts
            // before it as text, so the result depends on how versions are compared. With this
            // version, querying the CS adapter lists only the two CS devices.
            PropertyInfo version = typeof(InitialParametersClass).GetProperty("FirmwareVersion");
            string firmware = InitialParametersClass.FirmwareVersion;
            version.SetValue(null, "1.1000.0000");
            InitialParametersClass.m_FirmwareVersionAsVersion = new Version("1.1000.0000");
            try
            {
                AsRouterUnit(() =>
                {
                    Assert.Equal(AD.eAutoDiscoveryErrors.AutoDiscoveryOperationSuccess, AD.Query(EthernetAdapterType.EthernetCSAdapter));
                    Assert.Equal(new[] { "127.0.0.3", "127.0.0.4" }, AD.DiscoveredElementsList.Select(d => d.IPAddress));
                    // Querying an adapter this unit does not have gives InvalidParameter. Query
                    // with no adapter lists all three devices again.
                    Assert.Equal(AD.eAutoDiscoveryErrors.AutoDiscoveryInvalidParameter, AD.Query(EthernetAdapterType.EthernetWIFIAdapter));
                    AD.Query();
                    Assert.Equal(3, AD.DiscoveredElementsList.Count);
                });
            }
            finally
            {
                version.SetValue(null, firmware);
                InitialParametersClass.m_FirmwareVersionAsVersion = new Version(firmware);
            }
        }
    }
}
