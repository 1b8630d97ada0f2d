/*
 * Wraps the native ethernet command interface in a static API that reads and changes adapter
 * settings, maps adapter ids to adapter types, parses address and mask lists, and manages port
 * forwarding and toolbox connection ports. Public get and set requests are first turned from the
 * public parameter enums into native operation codes and sent to
 * EthernetCommandUtilityNativeInterface. The returned text is either handed back as is or cut down
 * to its IPv4 or IPv6 part. IPv6 address and mask data comes from one of two sources: the native
 * comma separated lists, parsed by ParseAddressList, ParseMaskList and GetBytesFromAddress, or the
 * device JSON database, read through GetIpAddressesAndMask. Port forwarding and user PAT calls
 * send text commands and cast the native result to PortForwardingUserPatRetCodes, and the list
 * calls split pipe separated lines into structs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Crestron.Infrastructure;
using System.Net;
using System.Net.Sockets;
using Crestron.SimplSharp.CrestronAuthentication;

using Newtonsoft.Json.Linq;

namespace Crestron.SimplSharp
{
	public static class CrestronEthernetHelper
	{
		/// <summary>
		/// Export in order!!!!
		/// </summary>
		public enum PortForwardingUserPatRetCodes
		{
			/// <summary>
			/// Native port forwarding and user PAT calls return an int that is cast straight into
			/// this enum, so a native value not listed here still comes through as an unnamed enum
			/// value. GetStartingPortForToolBoxCSConnection relies on this and treats any positive
			/// result as a port number.
			/// </summary>
			NoErr = 0,
			GenErr = -1,
			RouterErr = -2,
			RouterRetErr = -9,
			ExtPortErr = -10,
			IntPortErr = -11,
			HostNameErr = -12,
			ProtocolErr = -13,
			PortErr = -14,
			IpAddrErr = -15,
            /// <summary>
            /// Returned by the start-port, add and remove setters before any native call whenever
            /// InitialParametersClass.SystemSettings.IsolationNetworkModeActive is true.
            /// </summary>
            IsolateNetworkModeActiveErr = -16
		}

		/// <summary>
		/// Declared as flags so that TCP | UDP (value 3) is a valid combination.
		/// PortProtocolToString turns 1, 2 and 3 into "TCP", "UDP" and "BOTH", and any other value
		/// into an empty string.
		/// </summary>
		[Flags]
		public enum ePortMapTransport
		{	
			TCP = 0x1,
			UDP = 0x2
		}

		public enum ETHERNET_PARAMETER_TO_GET
		{
		   /// <summary>
		   /// Values 0 to 8 equal the native operation codes and are cast directly in
		   /// GetEthernetParameter. Values 9 to 19 form a contiguous block that is shifted onto the
		   /// native GET_CIP_PORT block by offset, so inserting or reordering members here changes
		   /// which native operation is requested.
		   /// </summary>
		   GET_STATIC_IPADDRESS = 0,
		   GET_STATIC_IPMASK = 1,
		   GET_STATIC_ROUTER = 2,
		   GET_CURRENT_IP_ADDRESS = 3,
		   GET_CURRENT_IP_MASK = 4,
		   GET_CURRENT_ROUTER = 5,
		   GET_HOSTNAME = 6,
		   GET_DOMAIN_NAME = 7,
		   GET_DHCP_SERVER = 8,
		   GET_CIP_PORT = 9,
		   GET_CTP_PORT = 10,
		   GET_WEB_PORT = 11,
		   GET_SECURE_CIP_PORT = 12,
		   GET_SECURE_CTP_PORT = 13,
		   GET_SECURE_WEB_PORT = 14,
		   GET_WEBSERVER_STATUS = 15,
		   GET_SSL_SELF_STATUS = 16,
		   GET_SSL_TYPE = 17,
		   GET_SSL_CA_STATUS = 18,
           GET_SSL_OFF_STATUS = 19,
		   /// <summary>
		   /// Values from 20 to 30 are never cast; GetEthernetParameter maps each of them
		   /// explicitly in its switch.
		   /// </summary>
		   GET_DNS_SERVER = 20,
		   GET_MAC_ADDRESS = 21,
		   GET_STARTUP_DHCP_STATUS = 22,
		   GET_CURRENT_DHCP_STATE = 23,
		   GET_ETHERNET_STATUS = 24,
		   GET_LINK_STATUS = 25,
		   GET_CONTROL_SUBNET_ROUTER_PREFIX = 26,
           GET_CURRENT_DHCP_STATE_IPV6 = 27,
           GET_STATIC_IPADDRESS_IPV6 = 28,
           GET_STATIC_IPMASK_IPV6 = 29,
		   GET_STATIC_ROUTER_IPV6 = 30,
           /// <summary>
           /// Each IPv6-only variant is ONLY_IPV6 (512) plus the matching current-value code, e.g.
           /// 515 - 512 = 3, the native current IP address code. GetEthernetParameter subtracts the
           /// offset and then keeps only the part of the returned list after the first comma.
           /// </summary>
           GET_CURRENT_IP_ADDRESS_IPV6 = 515,
           GET_CURRENT_IP_MASK_IPV6 = 516,
           GET_CURRENT_ROUTER_IPV6 = 517,
		   
		   /// <summary>
		   /// Each _ALL variant is ALL (256) plus the same codes, e.g. 259 - 256 = 3, and the
		   /// returned list is passed back unfiltered, with IPv4 and IPv6 entries together.
		   /// </summary>
		   GET_CURRENT_IP_ADDRESS_ALL = 259,
		   GET_CURRENT_IP_MASK_ALL = 260,
		   GET_CURRENT_ROUTER_ALL = 261
		}

		public enum ETHERNET_PARAMETER_TO_SET
		{
		   /// <summary>
		   /// As with the get enum, 0 to 2 cast directly to native codes and 7 to 13 (SET_CIP_PORT
		   /// to SET_WEBSERVER_STATE) are shifted as one block, so their order must match the
		   /// native enum. The rest are mapped one by one in SetEthernetParameterInternal.
		   /// </summary>
		   SET_STATIC_IPADDRESS = 0,
		   SET_STATIC_IPMASK = 1,
		   SET_STATIC_DEFROUTER = 2,
		   SET_HOSTNAME = 3,
		   SET_DOMAINNAME = 4,
		   SET_ETHERNET_STATE = 5,
		   SET_DHCP_STATE = 6,
		   SET_CIP_PORT = 7,
		   SET_CTP_PORT = 8,
		   SET_WEB_PORT = 9,
		   SET_SECURE_CIP_PORT = 10,
		   SET_SECURE_CTP_PORT = 11,
		   SET_SECURE_WEB_PORT = 12,
		   SET_WEBSERVER_STATE = 13,
		   SET_SSL_STATE = 14,
		   ADD_DNS_SERVER = 15,
		   REMOVE_DNS_SERVER = 16,
		   /// <summary>
		   /// Not sent through the generic native set call. SetEthernetParameterInternal routes it
		   /// to SetCSCIDRNotation and accepts it only for adapter id 1 on systems with external
		   /// interfaces.
		   /// </summary>
		   SET_CONTROL_SUBNET_ROUTER_PREFIX = 17,
		   SET_DHCP_STATE_IPV6 = 18,
		   ADD_STATIC_IPV6_IPADDRESS = 19,
		   REMOVE_STATIC_IPV6_IPADDRESS = 20,
		   SET_STATIC_DEFROUTER_IPV6 = 21
		}

		/// <summary>
		/// One row of the user PAT table read by ListPortsOpenedForToolboxCSConnection. The setters
		/// are internal, so only code in this assembly fills it, from the first five pipe separated
		/// fields of each line, in order.
		/// </summary>
		public struct UserPAT
		{
			private ushort _mLanifPort;
			private string _mIpProtocol;
			private string _mDestinationHost;
			private ushort _mDestinationPort;
			private ushort _mConnections;

			public ushort LANIFPORT
			{
				get { return _mLanifPort; }
				internal set { _mLanifPort = value; }
			}

			public string IPProtocol
			{
				get { return _mIpProtocol; }
				internal set { _mIpProtocol = value; }
			}

			public string DestinationHost
			{
				get { return _mDestinationHost; }
				internal set { _mDestinationHost = value; }
			}

			public ushort DestinationPort
			{
				get { return _mDestinationPort; }
				internal set { _mDestinationPort = value; }
			}

			public ushort Connections
			{
				get { return _mConnections; }
				internal set { _mConnections = value; }
			}
		}

		/// <summary>
		/// One row of the port forwarding table read by ListPortForward, filled from either a six
		/// or a seven field pipe separated line. The internal setters keep callers from building
		/// rows themselves.
		/// </summary>
		public struct PortForward
		{
			private ushort _mExternalPort;
			private ushort _mInternalPort;
			private string _mIpAddress;
			private string _mIpProtocol;
			private string _mOwner;

			public ushort ExternalPort
			{
				get { return _mExternalPort; }
				internal set { _mExternalPort = value; }
			}

			public ushort InternalPort
			{
				get { return _mInternalPort; }
				internal set { _mInternalPort = value; }
			}

			public string IPAddress
			{
				get { return _mIpAddress; }
				internal set { _mIpAddress = value; }
			}

			public string IPProtocol
			{
				get { return _mIpProtocol; }
				internal set { _mIpProtocol = value; }
			}

			public string Owner
			{
				get { return _mOwner; }
				internal set { _mOwner = value; }
			}
		}

		/// <summary>
		/// Shape that Newtonsoft ToObject uses for each entry under IPv6.Addresses in the device
		/// JSON, so the field names must match the JSON keys. Address is expected as
		/// address/prefix, and Type must be a key of AddressTypeConversion unless all types are
		/// requested.
		/// </summary>
		internal class Ipv6AddressInfo
		{
			/// <summary>
			/// 255::DEAF/64
			/// </summary>
			public string Address;
			/// <summary>
			/// Static | DHCP | SLAAC | Link Local
			/// </summary>
			public string Type;
		}

		/// <summary>
		/// Offset between the IPv6-only public get codes and the native current address, mask and
		/// router codes.
		/// </summary>
		private const int ONLY_IPV6 = 512;
		/// <summary>
		/// Offset between the _ALL public get codes and the same native codes.
		/// </summary>
		private const int ALL = 256;
		/// <summary>
		/// Capacity in characters of the reply buffers given to the native user PAT and port
		/// forwarding list calls; the same capacity is passed as the buffer size.
		/// </summary>
		private const uint PORT_FOR_TOOL_CS_CONNECTION_MAX_BUFFER_SIZE = 4096;
		private const uint PORT_FORWARDING_MAX_BUFFER_SIZE = 4096;

		#region Public APIs
		/// <summary>
		/// Maps an adapter index to its adapter type. Any index at or above
		/// NumberOfEthernetInterfaces, or not mapped below, throws ArgumentOutOfRangeException.
		/// With external interfaces the layout is 0 LAN, 1 control subnet and 3 second adapter,
		/// with 2 unmapped; without them it is 0 LAN and 1 second adapter. The second adapter
		/// resolves to LAN2 or WIFI from m_eEnumForSecondAdapter, and ETHERNET_INVALID falls
		/// through to the exception. Example: with external interfaces and a WIFI second adapter,
		/// id 3 returns EthernetWIFIAdapter and id 2 throws.
		/// </summary>
		public static EthernetAdapterType GetAdapterTypeForSpecifiedId(short adapterId)
		{
			if (adapterId < InitialParametersClass.NumberOfEthernetInterfaces) {
				if (InitialParametersClass.NumberOfExternalEthernetInterfaces != 0) {
					switch (adapterId) {
						case 0: {
							return EthernetAdapterType.EthernetLANAdapter;
						}
						case 1: {
							return EthernetAdapterType.EthernetCSAdapter;
						}
						case 3: {
							// With external interfaces the second adapter sits at index 3;
							// ETHERNET_INVALID and any other value break out and reach the
							// exception.
							switch (InitialParametersClass.m_eEnumForSecondAdapter) {
								case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID: {
									break;
								}
								case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN2: {
									return EthernetAdapterType.EthernetLAN2Adapter;
								}
								case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_WIFI: {
									return EthernetAdapterType.EthernetWIFIAdapter;
								}
								default: {
									break;
								}
							}
							break;
						}
						default: {
							break;
						}
					}
				} else {
					// Without external interfaces the second adapter sits at index 1, and index 2
					// is explicitly left unmapped.
					switch (adapterId) {
						case 0: {
							return EthernetAdapterType.EthernetLANAdapter;
						}
						case 2: {
							break;
						}
						case 1: {
							switch (InitialParametersClass.m_eEnumForSecondAdapter) {
								case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID: {
									break;
								}
								case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN2: {
									return EthernetAdapterType.EthernetLAN2Adapter;
								}
								case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_WIFI: {
									return EthernetAdapterType.EthernetWIFIAdapter;
								}
							}
							break;
						}
					}
				}
			}
			throw new ArgumentOutOfRangeException("adapterId", string.Format(" Invalid Id {0} specified", adapterId));
		}

		/// <summary>
		/// Inverse of GetAdapterTypeForSpecifiedId. LAN is always 0, and the control subnet adapter
		/// is 1 only when external interfaces exist. WIFI and LAN2 both map to the second adapter's
		/// index, 3 with external interfaces or 1 without, as long as m_eEnumForSecondAdapter is
		/// not ETHERNET_INVALID. Anything else throws ArgumentException.
		/// </summary>
		public static short GetAdapterdIdForSpecifiedAdapterType(EthernetAdapterType eAdapterType)
		{
			if (InitialParametersClass.NumberOfExternalEthernetInterfaces != 0) {
				switch (eAdapterType) {
					case EthernetAdapterType.EthernetLANAdapter: {
						return 0;
					}
					case EthernetAdapterType.EthernetCSAdapter: {
						return 1;
					}
					case EthernetAdapterType.EthernetWIFIAdapter:
					case EthernetAdapterType.EthernetLAN2Adapter: {
						if (InitialParametersClass.m_eEnumForSecondAdapter != EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID) {
							return 3;
						}
						break;
					}
				}
			} else {
				switch (eAdapterType) {
					case EthernetAdapterType.EthernetLANAdapter: {
						return 0;
					}
					case EthernetAdapterType.EthernetWIFIAdapter:
					case EthernetAdapterType.EthernetLAN2Adapter: {
						if (InitialParametersClass.m_eEnumForSecondAdapter != EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID) {
							return 1;
						}
						break;
					}
				}
			}
			throw new ArgumentException(string.Format(" Invalid adapter type {0} specified.", eAdapterType));
		}

		/// <summary>
		/// Get IP addresses for specified adapter
		/// </summary>
		internal static bool GetIpAddresses(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS adapter, out List<IPAddress> ipAddresses)
		{
			// Reads the current address list for the adapter into a 200 character buffer and
			// parses it with ParseAddressList. The result is true only when at least one entry
			// parsed, so a successful native call that returns an empty or unparseable list still
			// yields false. When the native call fails, the out list is set to an empty list
			// rather than null.
			StringBuilder stringBuffer = new StringBuilder(200);
			//Retrieve the list of IP addresses for the adapter
			if (EthernetCommandUtilityNativeInterface.GetEthernetInformationByIF((short)EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.GET_CURRENT_IP_ADDRESS, (short)adapter, stringBuffer, 200)) {
				ipAddresses = ParseAddressList(stringBuffer.ToString());
				if (InitialParametersClass.IsShowExtraDevEnabled) {
					StringBuilder addressListMsg = new StringBuilder();
					addressListMsg.Append("IP(s) for adapter ");
					addressListMsg.Append(adapter.ToString());
					addressListMsg.Append(":");
					foreach (IPAddress ipaddr in ipAddresses) {
						addressListMsg.Append(string.Format("[{0}]", ipaddr));
					}
					ErrorLog.Info(addressListMsg.ToString());
				}
				return ipAddresses.Count > 0;
			} else {
				ipAddresses = new List<IPAddress>();
				return false;
			}
		}

		/// <summary>
		/// Maps native adapter ids to the adapter key under Device.NetworkAdapters.Adapters in the
		/// device JSON when no router is present. An adapter missing here makes
		/// GetIpAddressesAndMask return false.
		/// </summary>
		private static Dictionary<EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS, string> adpStrMap = new Dictionary<EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS, string>() {
			{ EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN, "EthernetLan"},
			{ EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_INTERNAL, "EthernetInternal"},
			{ EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_USBTOETHERNET, "UsbToEthernet"}
		};

		/// <summary>
		/// Router variant of the same lookup, chosen when InitialParametersClass.IsRouterPresent is
		/// true. Here the control subnet adapter reads the EthernetLan entry and the LAN adapter
		/// reads the ControlSubnet entry.
		/// </summary>
		private static Dictionary<EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS, string> adpStrMapRouter = new Dictionary<EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS, string>() {
			{ EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_CS, "EthernetLan"},
			{ EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_INTERNAL, "EthernetInternal"},
			{ EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN, "ControlSubnet"},
			{ EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_USBTOETHERNET, "UsbToEthernet"}
		};

		/// <summary>
		/// Returns true as soon as one of the adapter's addresses is usable. Addresses for which
		/// IsLinkLocal() holds are skipped unless they are IPv6, and addresses for which IsNone()
		/// holds are skipped. Returns false when GetIpAddresses fails or every address is skipped.
		/// </summary>
		internal static bool IsValidAddressPresentForAdapter(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS adapterToCheck)
		{
			List<IPAddress> ipAddressesForAdapter;
			if (GetIpAddresses(adapterToCheck, out ipAddressesForAdapter)) {
				foreach (IPAddress addr in ipAddressesForAdapter) {
					if (addr.IsLinkLocal() && addr.AddressFamily != AddressFamily.InterNetworkV6) {
						continue;
					}
					if (addr.IsNone()) {
						continue;
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Turns the Type strings of the device JSON into eIPv6AddressType. The comparer is
		/// ordinal, so keys match only with exact case and spacing, and an unknown Type throws
		/// KeyNotFoundException from the indexer in GetIpAddressesAndMask.
		/// </summary>
		private static Dictionary<string, eIPv6AddressType> AddressTypeConversion = new Dictionary<string, eIPv6AddressType>(StringComparer.Ordinal) {
			{ "Static", eIPv6AddressType.STATIC },
			{ "DHCP", eIPv6AddressType.DHCP },
			{ "SLAAC", eIPv6AddressType.SLAAC },
			{ "Link Local", eIPv6AddressType.LINKLOCAL }
		};


		/// <summary>
		/// Builds parallel lists of IPv6 addresses and masks for one adapter, filtered by address
		/// type. When addressCollection is null, it looks up the adapter key (router aware) and
		/// queries JsonDb for that adapter's IPv6.Addresses subtree. It then deserializes the
		/// subtree and stores the dictionary back into the ref argument, so the caller can pass it
		/// in again and skip the query for another type. Returns true, possibly with empty lists,
		/// once the data was read. Returns false when the adapter has no key, the query fails or
		/// parsing throws.
		/// </summary>
		internal static bool GetIpAddressesAndMask(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS adapter, eIPv6AddressType addressType, ref Dictionary<string, Ipv6AddressInfo> addressCollection, out List<IPAddress> ipAddresses, out List<IpMaskInfo> ipMasks)	
		{
			JsonDb.eJsonDbResult result = JsonDb.eJsonDbResult.FailureUnspecified;
			ipAddresses = null;
			ipMasks = null;
			string jsonResponse = string.Empty;
			string adapterStringKey = null;
			if (addressCollection == null) { //Check for passed in dictionary and don't query the file if passed in
				// Check whether to use Router version of the device.json

				Dictionary<EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS, string> dict = adpStrMap;
				if (InitialParametersClass.IsRouterPresent) {
					dict = adpStrMapRouter;
				}

				if (!dict.TryGetValue(adapter, out adapterStringKey)) {
					return false;
				}
				// The query string is a JSON skeleton naming the path to read, and the reply comes
				// back in the same nested shape, which is why the parse below walks the same chain
				// of keys.
				jsonResponse = JsonDb.Get("{\"Device\":{\"NetworkAdapters\":{\"Adapters\":{\"" + adapterStringKey + "\":{\"IPv6\":{\"Addresses\":{}}}}}}}", out result);

			}
			// A dictionary passed in bypasses the result check, because result is still
			// FailureUnspecified in that case.
			if (addressCollection != null || result == JsonDb.eJsonDbResult.Success) { //Check for passed in dictionary and proceed with the passed in dictionary
				ipMasks = new List<IpMaskInfo>();
				ipAddresses = new List<IPAddress>();
				try {
					if (addressCollection == null) {//Don't parse Json file if no addresses found
						var json = JObject.Parse(jsonResponse);
						var jAddresses = json["Device"]["NetworkAdapters"]["Adapters"][adapterStringKey]["IPv6"]["Addresses"];
						addressCollection = jAddresses.ToObject<Dictionary<string, Ipv6AddressInfo>>();
					}
					foreach (var adapterIpAddress in addressCollection) {
						var address = adapterIpAddress.Value;
						// With ALL the Type string is never looked up. With a filter, an unknown
						// Type throws into the outer catch and the whole call returns false.
						if (addressType == eIPv6AddressType.ALL || AddressTypeConversion[address.Type] == addressType) {
							string[] parts = address.Address.Split('/');
							// Entries without exactly one slash are skipped and add neither an
							// address nor a mask.
							if (parts.Length == 2) //Mask requires an address and a prefix
							{
								// A non-numeric prefix throws here, outside the inner try, so it
								// aborts the whole call rather than skipping only this entry.
								int iPrefix = int.Parse(parts[1]); // bits for the mask
								bool only64 = true;
								int maskLength = iPrefix / 8;
								if (iPrefix > 64) {
									only64 = false;
								}
								ulong[] mask = new ulong[only64 ? 1 : 2];

								int current = 0;
								// Sets the low iPrefix bits across one or two 64-bit words, moving
								// to the second word after 64 bits. Example: prefix 48 leaves
								// mask[0] = 2^48 - 1, and prefix 96 fills mask[0] with ones and
								// sets the low 32 bits of mask[1].
								for (int x = 0; x < iPrefix; x++) {
									if (x == 64) {
										current++;
									}
									mask[current] = mask[current] << 1;
									mask[current]++;
								}

								// maskLength only sizes the list; the byte count comes from the
								// words. BitConverter.GetBytes writes each word in host byte
								// order, so on a little-endian host 2^48 - 1 becomes six 0xFF
								// bytes followed by two zeros, which puts the set bits at the
								// front of the mask address.
								List<byte> maskBytes = new List<byte>(maskLength);
								maskBytes.AddRange(BitConverter.GetBytes(mask[0]));
								if (!only64) {
									maskBytes.AddRange(BitConverter.GetBytes(mask[1]));
								}

								var bytes = maskBytes.ToArray();
								var ipv6Data = new byte[] {
														0x00, 0x00, 0x00, 0x00,
														0x00, 0x00, 0x00, 0x00,
														0x00, 0x00, 0x00, 0x00,
														0x00, 0x00, 0x00, 0x00
													}; //Used to pad the IP address to 128 bits
								// Copies the 8 or 16 mask bytes into a zeroed 16-byte array, so
								// that an IPv6 IPAddress can be built even for prefixes up to 64.
								Array.Copy(bytes, ipv6Data, bytes.Length);

								try {
									IpMaskInfo tmpMask = new IpMaskInfo {
										mask = mask,
										maskBytes = bytes,
										prefix = iPrefix,
										maskAddress = new IPAddress(ipv6Data)
									};
									// The address is parsed before either list is touched. A bad
									// address therefore adds nothing to either list, and each
									// address keeps the same index as its mask.
									ipAddresses.Add(IPAddress.Parse(parts[0]));
									ipMasks.Add(tmpMask);
								} catch (Exception ex) {
									if (InitialParametersClass.IsShowExtraDevEnabled) {
										ErrorLog.Error("Unable to complete parsing of address information: {0}", ex.ToString());
									}
								}
							}
						}
					}
				} catch (Exception e) {
					// Any failure while reading the JSON or a prefix, or an unknown Type when
					// filtering, lands here and returns false. The lists keep whatever was added
					// before the failure.
					if (InitialParametersClass.IsShowExtraEnabled) {
						ErrorLog.Error("Unable to read IPv6 Address information for adapter: {0} - {1}", adapter.ToString(), e.ToString());
					}
					return false;
				}
				return true;
			} else {
				if (InitialParametersClass.IsShowExtraEnabled) {
					ErrorLog.Info("No IPv6 Address information for adapter: {0}", adapter.ToString());
				}
				return false;
			}
		}

		/// <summary>
		/// Same flow as GetIpAddresses but for the current mask list, which ParseMaskList parses.
		/// Returns true only when at least one mask parsed, and sets an empty list rather than null
		/// when the native call fails.
		/// </summary>
		internal static bool GetNetMasksAsUInt64(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS adapter, out List<IpMaskInfo> netMasks)
		{
			StringBuilder stringBuffer = new StringBuilder(200);
			//Retrieve the list of IP masks for the adapter
			if (EthernetCommandUtilityNativeInterface.GetEthernetInformationByIF((short)EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.GET_CURRENT_IP_MASK, (short)adapter, stringBuffer, 200)) {
				if (InitialParametersClass.IsShowExtraDevEnabled) {
					// The raw native text is logged before parsing, so entries that ParseMaskList
					// skips can still be seen.
					Logger.Error(string.Format("RAW IP masks for adapter {0} : '{1}'", adapter.ToString(), stringBuffer.ToString()));
				}
				netMasks = ParseMaskList(stringBuffer.ToString());
				if (InitialParametersClass.IsShowExtraDevEnabled) {
					StringBuilder addressListMsg = new StringBuilder();
					addressListMsg.Append("IP Mask(s) for adapter ");
					addressListMsg.Append(adapter);
					addressListMsg.Append(":");
					foreach (IpMaskInfo ipaddr in netMasks) {
						addressListMsg.Append(string.Format("[{0}]", ipaddr.maskAddress.ToString()));
					}
					ErrorLog.Info(addressListMsg.ToString());
				}
				return netMasks.Count > 0;
			} else {
				netMasks = new List<IpMaskInfo>();
				return false;
			}
		}

		/// <summary>
		/// Mask data in several forms. prefix is the prefix length, or -1 for a bare IPv4 mask.
		/// mask holds one 64-bit word, or two for IPv6 prefixes above 64, and maskBytes is the raw
		/// byte form. ParseMaskList stores the parsed address in maskAddress, while
		/// GetIpAddressesAndMask stores a built mask there.
		/// </summary>
		internal struct IpMaskInfo
		{
			public int prefix;
			public ulong[] mask;
			public IPAddress maskAddress;
			public byte[] maskBytes;
		}

		/// <summary>
		/// Parses a comma separated list in which each entry is either address/prefix or a bare
		/// dotted mask. Null or empty input gives an empty list. An entry that fails to parse is
		/// skipped, and is noted when developer logging is on. Output order follows the input,
		/// minus the skipped entries.
		/// </summary>
		internal static List<IpMaskInfo> ParseMaskList(string ipMaskList)
		{
			if (ipMaskList == null) {
				return new List<IpMaskInfo>();
			}
			if (ipMaskList == String.Empty) {
				return new List<IpMaskInfo>();
			}
			List<IpMaskInfo> ret = new List<IpMaskInfo>();

			string[] adapterMasks = ipMaskList.Split(',');
			foreach (string maskStr in adapterMasks) {
				int seperatorIndex = maskStr.IndexOf('/');
				// A slash at index 0 leaves no address before it, so such an entry goes to the
				// bare-address branch and is skipped when it fails to parse there.
				if (seperatorIndex > 0) {
					try {
						string ipAddressStr = maskStr.Substring(0, seperatorIndex);
						var prefix = int.Parse(maskStr.Substring(seperatorIndex + 1));
						int maskLength = prefix / 8;
						bool only64 = true;
						if (prefix > 64) {
							only64 = false;
							// For prefixes above 64, GetBytesFromAddress returns 16 bytes, and the
							// second word is read starting at byte 8.
							maskLength = 8; // from byte 8 to 16 is the lower 64 bits
						}
						var address = IPAddress.Parse(ipAddressStr);

						ulong[] mask = new ulong[only64 ? 1 : 2];

						// The bytes are the address masked to its prefix: 4 bytes for IPv4 and 8
						// or 16 for IPv6. A 4-byte result is therefore read as a 32-bit value and
						// anything longer as its first 64 bits. Example: fd00::1/64 gives 8 bytes,
						// read as one UInt64 and then passed through Endian.SwapUInt64.
						var maskBytes = GetBytesFromAddress(address, prefix);
						var top = maskBytes.Length == 4 ? BitConverter.ToUInt32(maskBytes, 0) : BitConverter.ToUInt64(maskBytes, 0);
						mask[0] = maskBytes.Length == 4 ? Endian.SwapUInt32((uint)top) : Endian.SwapUInt64(top);
						if (!only64) {
							var bottom = BitConverter.ToUInt64(maskBytes, maskLength);
							mask[1] = Endian.SwapUInt64(bottom);
						}
						ret.Add(new IpMaskInfo {
							prefix = prefix,
							mask = mask,
							maskAddress = address,
							maskBytes = maskBytes
						});
					} catch (Exception ex) {
						if (InitialParametersClass.IsShowExtraDevEnabled) {
							ErrorLog.Notice("Skipping possible IPv6 mask due to parse error: {0}", ex.ToString());
						}
					}
				} else {
					// If this is a IPv4 address, just store as a single int
					try {
						// A bare entry is read as an IPv4 mask, and its four bytes become a single
						// 32-bit word.
						var address = IPAddress.Parse(maskStr);
						ret.Add(new IpMaskInfo {
							mask = new ulong[] { Endian.SwapUInt32(BitConverter.ToUInt32(address.GetAddressBytes(), 0)) },
							prefix = -1,
							maskAddress = address,
							maskBytes = address.GetAddressBytes()
						});
					} catch (Exception ex) {
						if (InitialParametersClass.IsShowExtraDevEnabled) {
							ErrorLog.Notice("Skipping possible IPv4 mask due to parse error: {0}", ex.ToString());
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Build mask from IP address
		/// </summary>
		/// <param name="addr"></param>
		/// <param name="numOfBits"></param>
		internal static byte[] GetBytesFromAddress(IPAddress addr, int numOfBits)
		{
			int subsetLength = numOfBits % 8;
			int bytesFull = numOfBits / 8;
			int maskLength = 4; // 4 bytes - 32 bits for IPv4
			if (addr.AddressFamily == AddressFamily.InterNetworkV6) {
				if (subsetLength != 0 || numOfBits > 64) {
					maskLength = 16; // 16 bytes - 128 bits for IPv6
				} else {
					maskLength = 8; // 8 bytes - 64 bits for IPv6
				}
			}
			byte[] addressBytes = new byte[maskLength];

			byte[] ipBytes = addr.GetAddressBytes();
			if (bytesFull > 0) {
				Array.Copy(ipBytes, addressBytes, bytesFull);
			}
			if (subsetLength != 0) {
				// Create bit mask to apply to last network address byte
				int addressOctet = 0;
				// Builds the high subsetLength bits of one byte, e.g. 3 bits give 128 | 64 | 32 =
				// 224.
				int maskBits = 128;
				while (subsetLength > 0) {
					addressOctet |= maskBits;
					subsetLength--;
					maskBits = maskBits >> 1;
				}
				// Apply mask to last part of network address
				addressBytes[bytesFull] |= (byte)(ipBytes[bytesFull] & addressOctet);
			}
			return addressBytes;
		}

		/// <summary>
		/// Parse a comma separated list of IP addresses
		/// </summary>
		/// <param name="addressList"></param>
		private static List<IPAddress> ParseAddressList(string addressList)
		{
			// Splits on commas and parses each piece. Pieces that fail IPAddress.Parse are
			// skipped, so the result may be shorter than the list. Null or empty input gives an
			// empty list, never null.
			if (addressList == null) {
				return new List<IPAddress>();
			}
			if (addressList == String.Empty) {
				return new List<IPAddress>();
			}
			List<IPAddress> addresses = new List<IPAddress>();

			string[] adapterAddresses = addressList.Split(',');
			foreach (string addr in adapterAddresses) {
				try {
					addresses.Add(IPAddress.Parse(addr));
				} catch (Exception ex) {
					if (InitialParametersClass.IsShowExtraDevEnabled) {
						ErrorLog.Notice("Skipping address due to parse error: {0}", ex.ToString());
					}
				}

			}
			return addresses;
		}

		/// <summary>
		/// Sets one of the ethernet parameters for the selected ethernet adapter.
		/// </summary>
		/// <param name="ethernetParameterToSet"></param>
		/// <param name="adapterID"></param>
		/// <param name="valueToBeSet"></param>
		/// <returns>true success, false failure.</returns>
		private static bool SetEthernetParameterInternal(ETHERNET_PARAMETER_TO_SET ethernetParameterToSet, short adapterID, string valueToBeSet)
		{
			// Shared body of both SetEthernetParameter overloads. It checks the value and adapter
			// id, maps the public option to a native operation code and sends the value as a
			// null-terminated buffer. On success it writes an audit entry when authentication and
			// audit printing are on. Each failure is logged and returns false; exceptions are
			// caught and logged, and the current returnValue is returned.
			bool returnValue = false;
			EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM nativeOption;
			try {
				if (string.IsNullOrEmpty(valueToBeSet)) {
					ErrorLog.Error(string.Format(" SetEthernetParameter: Option {0} specific Id {1} - Invalid parameter passed in \r\n", ethernetParameterToSet, adapterID));
					return false;
				}
				if (adapterID < InitialParametersClass.NumberOfEthernetInterfaces) {
					// Codes 0 to 2 share numbering with the native enum. The port block is shifted
					// as a whole, e.g. SET_WEB_PORT (9) becomes native SET_CIP_PORT + 2.
					if (ethernetParameterToSet <= ETHERNET_PARAMETER_TO_SET.SET_STATIC_DEFROUTER) {
						nativeOption = (EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM)ethernetParameterToSet;
					} else if (ethernetParameterToSet >= ETHERNET_PARAMETER_TO_SET.SET_CIP_PORT && ethernetParameterToSet <= ETHERNET_PARAMETER_TO_SET.SET_WEBSERVER_STATE) {
						nativeOption = (EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM)(((int)EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.SET_CIP_PORT) + (ethernetParameterToSet - ETHERNET_PARAMETER_TO_SET.SET_CIP_PORT));
					} else {
						switch (ethernetParameterToSet) {
							case ETHERNET_PARAMETER_TO_SET.SET_HOSTNAME: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.SET_HOSTNAME;
									break;
								}
							case ETHERNET_PARAMETER_TO_SET.SET_DOMAINNAME: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.SET_DOMAINNAME;
									break;
								}
							case ETHERNET_PARAMETER_TO_SET.SET_ETHERNET_STATE: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.SET_ETHERNET_STATE;
									break;
								}
							case ETHERNET_PARAMETER_TO_SET.SET_DHCP_STATE: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.SET_DHCP_STATE;
									break;
								}
							case ETHERNET_PARAMETER_TO_SET.SET_SSL_STATE: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.SET_SSL_STATE;
									break;
								}
							case ETHERNET_PARAMETER_TO_SET.ADD_DNS_SERVER: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.ADD_DNS_SERVER;
									break;
								}
							case ETHERNET_PARAMETER_TO_SET.REMOVE_DNS_SERVER: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.REMOVE_DNS_SERVER;
									break;
								}
							case ETHERNET_PARAMETER_TO_SET.SET_CONTROL_SUBNET_ROUTER_PREFIX: {
									// Handled apart from the native set call and returned at once,
									// so it is never written to the audit log. It applies only to
									// adapter id 1, and only when external interfaces exist.
									if (InitialParametersClass.m_iNumExternalEthernetInterfaces != 0 && adapterID == 1) {
										returnValue = SetCSCIDRNotation(valueToBeSet);
									} else {
										ErrorLog.Error(string.Format(" SetEthernetParameter: Invalid option SET_CONTROL_SUBNET_ROUTER_PREFIX for specified adapter Id {0} \r\n", adapterID));
									}
									return returnValue;
								}
							case ETHERNET_PARAMETER_TO_SET.SET_DHCP_STATE_IPV6: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.SET_DHCP_STATE_IPV6;
									break;
								}
							case ETHERNET_PARAMETER_TO_SET.ADD_STATIC_IPV6_IPADDRESS: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.ADD_STATIC_IPV6_IPADDRESS;
									break;
								}
							case ETHERNET_PARAMETER_TO_SET.REMOVE_STATIC_IPV6_IPADDRESS: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.REMOVE_STATIC_IPV6_IPADDRESS;
									break;
								}
							case ETHERNET_PARAMETER_TO_SET.SET_STATIC_DEFROUTER_IPV6: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.SET_STATIC_DEFROUTER_IPV6;
									break;
								}
							default: {
									ErrorLog.Error(string.Format(" SetEthernetParameter: Invalid option {0} specific Id {1} \r\n", ethernetParameterToSet, adapterID));
									return false;
								}
						}
					}
					// The buffer gets an explicit trailing '\0' for the native side, and its
					// capacity is the value length plus one to hold it.
					StringBuilder valueBuffer = new StringBuilder(valueToBeSet, valueToBeSet.Length + 1);
					valueBuffer.Append('\0');
					returnValue = EthernetCommandUtilityNativeInterface.SetEthernetInformation((short)nativeOption, adapterID, valueBuffer);
					if (returnValue) {
						// Only successful changes are audited, and only with authentication
						// enabled and bDoAuditLogPrinting set.
						if (InitialParametersClass.IsAuthenticationEnabled && InitialParametersClass.bDoAuditLogPrinting) {
							PrintSetParameterToAuditLog(ethernetParameterToSet, adapterID, valueToBeSet);
						}
					} else {
						ErrorLog.Error(string.Format(" SetEthernetParameter - Unable to set {0} for device Id {1} \r\n", ethernetParameterToSet, adapterID));
					}
				} else {
					ErrorLog.Error(string.Format(" SetEthernetParameter - Invalid adapterID {0} specified. Max ethernet Interfaces {1} \r\n", adapterID, InitialParametersClass.NumberOfEthernetInterfaces));
				}
			} catch (Exception e) {
				ErrorLog.Exception("SetEthernetParameter", e);
			}
			return returnValue;
		}

		/// <summary>
		/// Writes a successfully changed ethernet parameter to the audit log.
		/// </summary>
		private static void PrintSetParameterToAuditLog(ETHERNET_PARAMETER_TO_SET ethernetParameterToSet, short adapterID, string valueToBeSet)
		{
			// Chooses the audit label for each option. Only static IP address, mask, default
			// router and DHCP state include the adapter id in the entry. Options without a label,
			// including the control subnet prefix, write nothing.
			string auditName;
			bool includeAdapterId = false;
			switch (ethernetParameterToSet) {
				case ETHERNET_PARAMETER_TO_SET.SET_STATIC_IPADDRESS:
					auditName = "IPAddress";
					includeAdapterId = true;
					break;
				case ETHERNET_PARAMETER_TO_SET.SET_STATIC_IPMASK:
					auditName = "IPMask";
					includeAdapterId = true;
					break;
				case ETHERNET_PARAMETER_TO_SET.SET_STATIC_DEFROUTER:
					auditName = "DEFRouter";
					includeAdapterId = true;
					break;
				case ETHERNET_PARAMETER_TO_SET.SET_HOSTNAME:
					auditName = "HOSTname";
					break;
				case ETHERNET_PARAMETER_TO_SET.SET_DOMAINNAME:
					auditName = "DOMAinname";
					break;
				case ETHERNET_PARAMETER_TO_SET.SET_ETHERNET_STATE:
					auditName = "ETHERNET";
					break;
				case ETHERNET_PARAMETER_TO_SET.SET_DHCP_STATE:
					auditName = "DHCP";
					includeAdapterId = true;
					break;
				case ETHERNET_PARAMETER_TO_SET.SET_CIP_PORT:
					auditName = "CIPPORT";
					break;
				case ETHERNET_PARAMETER_TO_SET.SET_CTP_PORT:
					auditName = "CTPPORT";
					break;
				case ETHERNET_PARAMETER_TO_SET.SET_WEB_PORT:
					auditName = "WEBPORT";
					break;
				case ETHERNET_PARAMETER_TO_SET.SET_SECURE_CIP_PORT:
					auditName = "SECURECIPport";
					break;
				case ETHERNET_PARAMETER_TO_SET.SET_SECURE_CTP_PORT:
					auditName = "SECURECTPport";
					break;
				case ETHERNET_PARAMETER_TO_SET.SET_SECURE_WEB_PORT:
					auditName = "SECUREWebport";
					break;
				case ETHERNET_PARAMETER_TO_SET.SET_WEBSERVER_STATE:
					auditName = "WEBSERVer";
					break;
				case ETHERNET_PARAMETER_TO_SET.SET_SSL_STATE:
					auditName = "SSL";
					break;
				case ETHERNET_PARAMETER_TO_SET.ADD_DNS_SERVER:
					auditName = "ADDDns";
					break;
				case ETHERNET_PARAMETER_TO_SET.REMOVE_DNS_SERVER:
					auditName = "REMDns";
					break;
				case ETHERNET_PARAMETER_TO_SET.SET_DHCP_STATE_IPV6:
					auditName = "IPV6DHcp";
					break;
				case ETHERNET_PARAMETER_TO_SET.ADD_STATIC_IPV6_IPADDRESS:
					auditName = "IPV6ROUTEAdd";
					break;
				case ETHERNET_PARAMETER_TO_SET.REMOVE_STATIC_IPV6_IPADDRESS:
					auditName = "IPV6Address";
					break;
				case ETHERNET_PARAMETER_TO_SET.SET_STATIC_DEFROUTER_IPV6:
					auditName = "IPV6Defrouter";
					break;
				default:
					return;
			}
			if (includeAdapterId) {
				// Both forms are logged under the user name "programmer" with the same numeric
				// code, so only the message text tells the entries apart.
				CrestronEnvironment.PrintToAuditLog(5000, "programmer", "{0} {1} {2}", new object[] { auditName, adapterID, valueToBeSet });
			} else {
				CrestronEnvironment.PrintToAuditLog(5000, "programmer", "{0} {1}", new object[] { auditName, valueToBeSet });
			}
		}

		/// <summary>
		/// Sets one of the ethernet parameters for the selected ethernet adapter using the token of an administrator.
		/// </summary>
		/// <param name="ethernetParameterToSet"></param>
		/// <param name="adapterID"></param>
		/// <param name="valueToBeSet"></param>
		/// <param name="userToken"></param>
		/// <returns>true success, false failure.</returns>
		public static bool SetEthernetParameter(ETHERNET_PARAMETER_TO_SET ethernetParameterToSet, short adapterID, string valueToBeSet, Authentication.UserToken userToken)
		{
			// Both checks run before anything is sent. An invalid token throws ArgumentException
			// and a non-Administrator token throws PrivilegeException, so these cases surface as
			// exceptions rather than as a false return.
			if (!userToken.Valid) {
				throw new ArgumentException(" User Token is not valid", "UserToken");
			}
			if (userToken.Access != Authentication.UserAuthenticationLevelEnum.Administrator) {
				throw new Authentication.PrivilegeException(" User is not Administrator. Cannot set ethernet parameters");
			}
			return SetEthernetParameterInternal(ethernetParameterToSet, adapterID, valueToBeSet);
		}

		/// <summary>
		/// Sets one of the ethernet parameters for the selected ethernet adapter.
		/// </summary>
		/// <param name="ethernetParameterToSet"></param>
		/// <param name="adapterID"></param>
		/// <param name="valueToBeSet"></param> 
		/// <remarks>Cannot be used from a program when authentication is enabled; use the overload that takes a user token.</remarks>
		/// <returns>true success, false failure.</returns>
		public static bool SetEthernetParameter(ETHERNET_PARAMETER_TO_SET ethernetParameterToSet, short adapterID, string valueToBeSet)
		{
			// Refused with false, not an exception, when authentication is enabled and the
			// program's ApplicationNumber is non-zero. With ApplicationNumber 0 the call goes
			// through even with authentication on.
			if (InitialParametersClass.ApplicationNumber != 0 && Authentication.Enabled) {
				Logger.Error("SetEthernetParameter: Cannot use this function if authentication is enabled. Use overloaded API which takes in the user token.");
				return false;
			}
			return SetEthernetParameterInternal(ethernetParameterToSet, adapterID, valueToBeSet);
		}

		/// <summary>
		/// Converts the used to pass as an argument to a string which can be passed on to the EthernetCommandUtilityNativeInterface method to make the change.
		/// This method ensures that appropriately encoded arguments are passed to the native interface
		/// </summary>
		/// <param name="ethernetParameterToGet"></param>
		/// <param name="adapterID"></param>
		public static string GetEthernetParameter(ETHERNET_PARAMETER_TO_GET ethernetParameterToGet, short adapterID)
		{
			// Returns the parameter as text. On a bad adapter id, an unknown option or an
			// exception, it returns whatever the buffer holds, which starts as "Invalid Value".
			// Codes 0 to 8 cast straight to native codes, 9 to 19 are shifted onto the native
			// GET_CIP_PORT block, and the rest are mapped in the switch. ParseAddressListForGet
			// cuts current address, mask and router reads to one family: IPv4 when IPv6 is
			// enabled, and IPv6 for the _IPV6 variants.
			bool returnValue = false;
			var tempStringBuffer = new StringBuilder("Invalid Value", 200);
			EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM nativeOption;
			bool filterGet = false;
            bool filterIpv6 = false;
			try {
				if (adapterID < InitialParametersClass.NumberOfEthernetInterfaces) {
					// Without IPv6 enabled, the current address, mask and router come back
					// unfiltered, exactly as the native side returns them.
					if (ethernetParameterToGet <= ETHERNET_PARAMETER_TO_GET.GET_DHCP_SERVER) {
						if (InitialParametersClass.IsIPv6Enabled) {
							if (ethernetParameterToGet == ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS
							|| ethernetParameterToGet == ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_MASK
							|| ethernetParameterToGet == ETHERNET_PARAMETER_TO_GET.GET_CURRENT_ROUTER) {
								//Filtering out non IPv4 addresses and values returned only applies for data that is in a 
								//list of values for an adapter.
								filterGet = true;
							}
						}
						nativeOption = (EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM)ethernetParameterToGet;
					} else if (ethernetParameterToGet <= ETHERNET_PARAMETER_TO_GET.GET_SSL_OFF_STATUS) {
						// Example: GET_WEB_PORT (11) becomes native GET_CIP_PORT + 2.
						nativeOption = (EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM)(((int)EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.GET_CIP_PORT) + (ethernetParameterToGet - ETHERNET_PARAMETER_TO_GET.GET_CIP_PORT));
					} else {
						switch (ethernetParameterToGet) {
							case ETHERNET_PARAMETER_TO_GET.GET_MAC_ADDRESS: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.GET_MAC_ADDRESS;
									break;
								}
							case ETHERNET_PARAMETER_TO_GET.GET_STARTUP_DHCP_STATUS: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.GET_STARTUP_DHCP_STATUS;
									break;
								}
							case ETHERNET_PARAMETER_TO_GET.GET_CURRENT_DHCP_STATE: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.GET_CURRENT_DHCP_STATE;
									break;
								}
							case ETHERNET_PARAMETER_TO_GET.GET_ETHERNET_STATUS: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.GET_ETHERNET_STATUS;
									break;
								}
							case ETHERNET_PARAMETER_TO_GET.GET_LINK_STATUS: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.GET_LINK_STATUS;
									break;
								}
							case ETHERNET_PARAMETER_TO_GET.GET_DNS_SERVER: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.GET_DNS_SERVER;
									break;
								}
							case ETHERNET_PARAMETER_TO_GET.GET_CONTROL_SUBNET_ROUTER_PREFIX: {
									// Answered from GetCSCIDRNotation instead of the generic
									// native get, and only for adapter 1 on systems with external
									// interfaces. Otherwise the buffer still says "Invalid Value".
									if (InitialParametersClass.m_iNumExternalEthernetInterfaces != 0 && adapterID == 1) {
										GetCSCIDRNotation(ref tempStringBuffer);
									} else {
										ErrorLog.Error(string.Format(" GetEthernetParameter: Invalid option GET_CONTROL_SUBNET_ROUTER_PREFIX for specified adapter Id {0} \r\n", adapterID));
									}
									return tempStringBuffer.ToString();
								}
							case ETHERNET_PARAMETER_TO_GET.GET_STATIC_IPADDRESS_IPV6: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.GET_STATIC_IPADDRESS_IPV6;
									break;
								}
							case ETHERNET_PARAMETER_TO_GET.GET_STATIC_IPMASK_IPV6: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.GET_STATIC_IPMASK_IPV6;
									break;
								}
							case ETHERNET_PARAMETER_TO_GET.GET_STATIC_ROUTER_IPV6: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.GET_STATIC_ROUTER_IPV6;
									break;
								}
							case ETHERNET_PARAMETER_TO_GET.GET_CURRENT_DHCP_STATE_IPV6: {
									nativeOption = EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.GET_CURRENT_DHCP_STATE_IPV6;
									break;
								}
							//Mask less IPv6 Address
							case ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS_IPV6:
							case ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_MASK_IPV6:
							case ETHERNET_PARAMETER_TO_GET.GET_CURRENT_ROUTER_IPV6: {
									//Remapping these operations to the full ipv6Address, ipv6mask and ipv6router
									nativeOption = (EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM)ethernetParameterToGet - ONLY_IPV6;
									filterGet = true;
									filterIpv6 = true;
									break;
								}
							case ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS_ALL:
							case ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_MASK_ALL:
							case ETHERNET_PARAMETER_TO_GET.GET_CURRENT_ROUTER_ALL: {
									// Subtracting ALL turns 259 to 261 into 3 to 5 as well, but
									// filterGet stays false, so the whole list is returned.
									nativeOption = (EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM)ethernetParameterToGet - ALL;
									break;
								}
							default: {
									ErrorLog.Error(string.Format(" GetEthernetParameter: Invalid option {0} for specified adapter Id {1} \r\n", ethernetParameterToGet, adapterID));
									return tempStringBuffer.ToString();
								}
						}
					}
					returnValue = EthernetCommandUtilityNativeInterface.GetEthernetInformation((short)nativeOption, adapterID, tempStringBuffer);
					if (!returnValue) {
						// After a failed call, a non-empty buffer is logged as an error, while an
						// empty one is logged only as information that the parameter is not set.
						if (tempStringBuffer.Length != 0) {
							ErrorLog.Error(string.Format(" GetEthernetParameter: Unable to get {0} for specific Id {1} \r\n", ethernetParameterToGet, adapterID));
						} else {
							ErrorLog.Info(string.Format(" GetEthernetParameter: Parameter {0} for specific Id {1} not set \r\n", ethernetParameterToGet, adapterID));
						}
					} else {
						if (filterGet) {
							// Filtering applies only after a successful call; a failed call
							// returns the raw buffer.
							return ParseAddressListForGet(tempStringBuffer, filterIpv6);
						}
					}
				} else {
					ErrorLog.Error(string.Format(" GetEthernetParameter - Invalid adapterID {0} specified. Max ethernet Interfaces {1} \r\n", adapterID, InitialParametersClass.NumberOfEthernetInterfaces));
				}
			} catch (Exception e) {
				ErrorLog.Exception("GetEthernetParameter", e);
			}
			return tempStringBuffer.ToString();
		}
		#endregion

		/// <summary>
		/// Parse a passed in list of addresses from a Get call into a list which can be passed back as a string or structure
		/// </summary>
		/// <param name="tempStringBuffer"></param>
		/// <param name="onlyIpv6"></param>
		private static string ParseAddressListForGet(StringBuilder tempStringBuffer, bool onlyIpv6)
		{
			/* To take the first ipv6 adddress from tempStringBuffer which contains a list of ipv4 and 
			   ipv6 addresses. But strChar differs for each address, so finding the index of "," in the
			   list. */

			string netlist = tempStringBuffer.ToString();
			int indFirst = netlist.IndexOf(',');
			/*to extract either ipv4 or ipv6 address, need to check whether onlyipv6 or ipv4 is 
			 * configured.
			 *If it is "onlyipv6", to extract the ipv6 address.
			 *if it is "both or ipv4", to extract ipv4 address.
			 */

			/*to avoid error !!! checking, for the "none" address and extracting only ipv4 or ipv6 (left)
			 */
			if (indFirst > 6) {
				//extracting ipv6 address
				if (onlyIpv6) {
					return netlist.Substring(indFirst + 1);

				}
				//extracting ipv4 address
				else {
					return netlist.Substring(0, indFirst);
				}
			}
			//abort from extracting ipv6 or ipv4 address
			else {
				if (onlyIpv6) {
					if (InitialParametersClass.IsShowExtraDevEnabled) {
						ErrorLog.Notice(string.Format("ParseAddressListForGet: {0}", netlist));
					}
					return string.Empty;
				} else {
					return netlist;
				}
			}
		}

		#region 4-Series Specific API not supported in 3-Series.
		/// <summary>
		/// Sets the starting port that can be used for control system - toolbox connection. 
		/// </summary>
		/// <param name="PortNum"></param>
		public static PortForwardingUserPatRetCodes SetStartingPortForToolBoxCSConnection(ushort PortNum)
		{
			// Starts as GenErr, so an exception from the native call returns that code. Isolation
			// network mode is checked first and returns IsolateNetworkModeActiveErr without
			// touching the native side. Otherwise the command text is "StartPort " plus the port
			// in decimal, e.g. "StartPort 50000".
			PortForwardingUserPatRetCodes ret = PortForwardingUserPatRetCodes.GenErr;
			try {
                if (InitialParametersClass.SystemSettings.IsolationNetworkModeActive)
                {
                    return PortForwardingUserPatRetCodes.IsolateNetworkModeActiveErr;
                }
                ret = (PortForwardingUserPatRetCodes)EthernetCommandUtilityNativeInterface.HandleUserPATCommand(3, "StartPort " + Convert.ToString(PortNum), 0, null, null, 0);
			} catch (Exception e) {
				ErrorLog.Error("Error: " + e.ToString() + "while adding the starting port for toolbox and control system connection in SetStartingPortForToolBoxCSConnection()");
			}
			return ret;
		}

		/// <summary>
		/// Get the starting port that is used for control system - toolbox connection. 
		/// </summary>
		/// <param name="PortNum"></param>
		public static PortForwardingUserPatRetCodes GetStartingPortForToolBoxCSConnection(ref ushort PortNum)
		{
			// The same native command with an empty argument reads the setting back. A positive
			// result is the port itself: PortNum is set, e.g. to 50000, and NoErr is returned.
			// Zero or a negative code sets PortNum to 0 and returns that code. An exception leaves
			// PortNum unchanged and returns GenErr.
			PortForwardingUserPatRetCodes ret = PortForwardingUserPatRetCodes.GenErr;
			try {
				ret = (PortForwardingUserPatRetCodes)EthernetCommandUtilityNativeInterface.HandleUserPATCommand(3, "", 0, null, null, 0);
				if ((int)ret > 0) {
					PortNum = (ushort)ret;
					ret = PortForwardingUserPatRetCodes.NoErr;
				} else {
					PortNum = 0;
				}
			} catch (Exception e) {
				ErrorLog.Error("Error: " + e.ToString() + "while getting the starting port for toolbox and control system connection in GetStartingPortForToolBoxCSConnection()");
			}
			return ret;
		}

		/// <summary>
		/// Adds port forwarding from one device to the other
		/// </summary>
		/// <param name="ExternalPort"></param>
		/// <param name="InternalPort"></param>
		/// <param name="IPAddress"></param>
		/// <param name="paramProtocol"></param>
		public static PortForwardingUserPatRetCodes AddPortForwarding(ushort ExternalPort, ushort InternalPort, string IPAddress, ePortMapTransport paramProtocol)
		{
			// An unsupported flag value such as 0 converts to an empty protocol string, which the
			// string overload rejects with GenErr.
			return AddPortForwarding(ExternalPort, InternalPort, IPAddress, PortProtocolToString(paramProtocol));
		}

		/// <summary>
		/// Adds port forwarding from one device to the other
		/// </summary>
		/// <param name="ExternalPort"></param>
		/// <param name="InternalPort"></param>
		/// <param name="IPAddress"></param>
		/// <param name="IPProtocol"></param>
		public static PortForwardingUserPatRetCodes AddPortForwarding(ushort ExternalPort, ushort InternalPort, string IPAddress, string IPProtocol)
		{
			var ret = PortForwardingUserPatRetCodes.GenErr;
			try {
				if (string.IsNullOrEmpty(IPProtocol)
				|| string.IsNullOrEmpty(IPAddress)) {
					return ret;
				}
                if (InitialParametersClass.SystemSettings.IsolationNetworkModeActive)
                {
                    return PortForwardingUserPatRetCodes.IsolateNetworkModeActiveErr;
                }
				ret = (PortForwardingUserPatRetCodes)EthernetCommandUtilityNativeInterface.HandlePortForwardCommand(53,
																			ExternalPort + "  " + InternalPort + "  " + IPAddress + "  " + IPProtocol,
																			0,
																			null,
																			null,
																			0);
			} catch (Exception e) {
				ErrorLog.Error("Error: " + e.ToString() + "while adding port forwarding in AddPortForwarding()");
			}
			return ret;
		}

		/// <summary>
		/// Removes port forwarding from one device to the other
		/// </summary>
		/// <param name="ExternalPort"></param>
		/// <param name="InternalPort"></param>
		/// <param name="IPAddress"></param>
		/// <param name="paramProtocol"></param>
		public static PortForwardingUserPatRetCodes RemovePortForwarding(ushort ExternalPort, ushort InternalPort, string IPAddress, ePortMapTransport paramProtocol)
		{
			// Uses the same protocol conversion as the add overload, so an unsupported flag value
			// also ends as GenErr.
			return RemovePortForwarding(ExternalPort, InternalPort, IPAddress, PortProtocolToString(paramProtocol));
		}

		/// <summary>
		/// Removes port forwarding from one device to the other
		/// </summary>
		/// <param name="ExternalPort"></param>
		/// <param name="InternalPort"></param>
		/// <param name="IPAddress"></param>
		/// <param name="IPProtocol"></param>
		public static PortForwardingUserPatRetCodes RemovePortForwarding(ushort ExternalPort, ushort InternalPort, string IPAddress, string IPProtocol)
		{
			// Same checks and argument format as AddPortForwarding; only the native command code
			// differs.
			var ret = PortForwardingUserPatRetCodes.GenErr;
			try {
				if (string.IsNullOrEmpty(IPProtocol)
				|| string.IsNullOrEmpty(IPAddress)) {
					return ret;
				}
                if (InitialParametersClass.SystemSettings.IsolationNetworkModeActive)
                {
                    return PortForwardingUserPatRetCodes.IsolateNetworkModeActiveErr;
                }
				ret = (PortForwardingUserPatRetCodes)EthernetCommandUtilityNativeInterface.HandlePortForwardCommand(54,
																			ExternalPort + "  " + InternalPort + "  " + IPAddress + "  " + IPProtocol,
																			0,
																			null,
																			null,
																			0);
			} catch (Exception e) {
				ErrorLog.Error("Error: " + e.ToString() + "while removing port forwarding in RemovePortForwarding()");
			}
			return ret;
		}

		/// <summary>
		/// Adds (true) or removes (false) a port map through the native PAT calls, and throws
		/// NotSupportedException without a router. It first reads the product name from the
		/// registry. It refuses the secure web socket port with false when that name contains the
		/// substring tested below. A missing key leaves the name empty, so the check then never
		/// matches.
		/// </summary>
		public static bool ModifyPortMap(bool paramAddRemove, uint paramPort, ePortMapTransport paramProtocol)
		{
			if (!InitialParametersClass.IsRouterPresent) {
				throw new NotSupportedException();
			}
			var lmReg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Crestron\\System", true);
			var strProductName = "";
			var strProductKey = "ProductName";
			const uint secureWebSocketPort = 49200;
			if (lmReg != null) {
				// Convert.ToString of a missing value yields an empty string, so strProductName is
				// never null when Contains runs.
				var value = Convert.ToString(lmReg.GetValue(strProductKey));
				if (value != null) {
					strProductName = value;
				}

				lmReg.Close();
			}
			if (paramPort == secureWebSocketPort && strProductName.Contains("ZUM")) {
				ErrorLog.Error("Error: Secure WebSocket port enabling is not allowed !!!");
				return false;
			}
			// The protocol string is passed to the native add or remove as is, including an empty
			// string for an unsupported flag value.
			string portProtocol = PortProtocolToString(paramProtocol);
			return paramAddRemove
				? EthernetCommandUtilityNativeInterface.iMXPATAdd(paramPort, portProtocol)
				: EthernetCommandUtilityNativeInterface.iMXPATRemove(paramPort, portProtocol);
		}

		/// <summary>
		/// Maps exactly TCP, UDP and their combination to "TCP", "UDP" and "BOTH". Any other value,
		/// including 0, returns an empty string, which the port forwarding overloads reject.
		/// </summary>
		private static string PortProtocolToString(ePortMapTransport paramProtocol)
		{
			var portProtocol = "";
			switch (paramProtocol) {
				case ePortMapTransport.TCP:
					portProtocol = "TCP";
					break;
				case ePortMapTransport.UDP:
					portProtocol = "UDP";
					break;
				case ePortMapTransport.TCP | ePortMapTransport.UDP:
					portProtocol = "BOTH";
					break;
			}
			return portProtocol;
		}

		/// <summary>
		/// List of port forwards configured
		/// </summary>
		/// <param name="PfL"></param>
		public static PortForwardingUserPatRetCodes ListPortForward(ref List<PortForward> PfL)
		{
			// Fills PfL with the configured forwards. The list is created if null or cleared
			// otherwise, so earlier contents are dropped before the native call runs. The reply is
			// split into lines at '\r', and each line is trimmed of CR and LF and split at '|'.
			PortForwardingUserPatRetCodes res = PortForwardingUserPatRetCodes.GenErr;
			// temp is a struct, so each Add stores a copy, and reusing temp for the next line does
			// not change rows already added.
			PortForward temp = new PortForward();
			try {
				if (PfL == null) {
					PfL = new List<PortForward>();
				} else {
					PfL.Clear();
				}
				StringBuilder sb = new StringBuilder((int)PORT_FORWARDING_MAX_BUFFER_SIZE);
				res = (PortForwardingUserPatRetCodes)EthernetCommandUtilityNativeInterface.HandlePortForwardCommand(52,
																	"  ",
																	0,
																	null,
																	sb,
																	(uint)sb.Capacity);
				// A code other than NoErr, or NoErr with an empty reply, returns at once and
				// leaves the list empty.
				if (res == PortForwardingUserPatRetCodes.NoErr
				&& sb.Length != 0) {
					string s = sb.ToString();
					string[] line = s.Split('\r');
					foreach (string entry in line) {
						char[] trimChars = new char[] { '\r', '\n' };
						string trimEntry = entry.Trim(trimChars);
						string[] sli = trimEntry.Split('|');
						sli[0] = sli[0].Trim();
						// A six field line is read as external port, internal port, address,
						// protocol and owner. A seven field line also has a field between the two
						// ports that is not read, and it needs a non-empty first field. Lines with
						// other counts, such as blank ones, are skipped.
						if (sli.Length == 6) {
							// Convert.ToUInt16 throws on a non-numeric port. The catch then logs
							// it and returns res, still NoErr, with the rows parsed before that
							// line.
							temp.ExternalPort = Convert.ToUInt16(sli[0]);
							temp.InternalPort = Convert.ToUInt16(sli[1]);
							temp.IPAddress = sli[2];
							temp.IPProtocol = sli[3];
							temp.Owner = sli[4];
							PfL.Add(temp);
						} else {
							if (sli.Length == 7 && !string.IsNullOrEmpty(sli[0])) {
								temp.ExternalPort = Convert.ToUInt16(sli[0]);
								temp.InternalPort = Convert.ToUInt16(sli[2]);
								temp.IPAddress = sli[3];
								temp.IPProtocol = sli[4];
								temp.Owner = sli[5];
								PfL.Add(temp);
							}
						}
					}
				} else {
					return res;
				}
			} catch (Exception e) {
				ErrorLog.Error("Error: " + e.ToString() + "while getting information in ListPortForward()");
			}
			return res;
		}

		/// <summary>
		/// List of ports opened for Toolbox-Control system connection
		/// </summary>
		/// <param name="UPL"></param>
		public static PortForwardingUserPatRetCodes ListPortsOpenedForToolboxCSConnection(ref List<UserPAT> UPL)
		{
			// Same pattern as ListPortForward: the list is reset first and the native user PAT
			// list command fills a 4096 character buffer. Each line with at least five '|' fields
			// becomes one row of local port, protocol, destination host, destination port and
			// connection count; extra fields are ignored.
			PortForwardingUserPatRetCodes res = PortForwardingUserPatRetCodes.GenErr;
			UserPAT temp = new UserPAT();
			try {
				if (UPL == null) {
					UPL = new List<UserPAT>();
				} else {
					UPL.Clear();
				}
				StringBuilder sb = new StringBuilder((int)PORT_FOR_TOOL_CS_CONNECTION_MAX_BUFFER_SIZE);
				res = (PortForwardingUserPatRetCodes)EthernetCommandUtilityNativeInterface.HandleUserPATCommand(2, " ", 0, null, sb, (uint)sb.Capacity);
				if (res == PortForwardingUserPatRetCodes.NoErr
				&& sb.Length != 0) {
					string s = sb.ToString();
					string[] line = s.Split('\r');
					foreach (string entry in line) {
						char[] trimChars = new char[] { '\r', '\n' };
						string trimEntry = entry.Trim(trimChars);
						string[] sli = trimEntry.Split('|');
						if (sli.Length >= 5) {
							// A non-numeric number field throws into the catch, which leaves res
							// as NoErr and keeps the rows parsed so far.
							temp.LANIFPORT = Convert.ToUInt16(sli[0]);
							temp.IPProtocol = sli[1];
							temp.DestinationHost = sli[2];
							temp.DestinationPort = Convert.ToUInt16(sli[3]);
							temp.Connections = Convert.ToUInt16(sli[4]);
							UPL.Add(temp);
						}
					}
				} else {
					return res;
				}
			} catch (Exception e) {
				ErrorLog.Error("Error: " + e.ToString() + "while getting information in ListPortsOpenedForToolboxCSConnection()");
			}
			return res;
		}

		/// <summary>
		/// ALL is 0 and is the value GetIpAddressesAndMask treats as no filter. The other members
		/// match the Type strings through AddressTypeConversion.
		/// </summary>
		internal enum eIPv6AddressType { ALL = 0, DHCP, SLAAC, LINKLOCAL, STATIC }
		#endregion

		#region Control Subnet API not supported on 3-Series Platforms

		/// <summary>
		/// Returns whether control subnet is in the default automatic mode or not. Should be called on control systems having external interfaces. Also intended for NDM and servers only.
		/// </summary>
		public static bool IsControlSubnetInAutomaticMode
		{
			get {
				bool controlSubnetInAutomaticMode = false;
				if (InitialParametersClass.NumberOfExternalEthernetInterfaces != 0) {
					StringBuilder csSideCIDRNotation = new StringBuilder(200);
					if (GetCSCIDRNotation(ref csSideCIDRNotation)) {
						if (csSideCIDRNotation.ToString().Equals("0.0.0.0/0")) {
							controlSubnetInAutomaticMode = true;
						}
					} else {
						Logger.Error(" Unable to get CS side CIDR notation. CS Side Operating Mode unknown. \r\n");
					}
				} else {
					Logger.Error(" Operation is not supported on this platform \r\n");
				}
				return controlSubnetInAutomaticMode;
			}
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// Retrieves the configured control subnet address
		/// </summary>
		/// <param name="csSideCIDRNotationString"></param>
		private static bool GetCSCIDRNotation(ref StringBuilder csSideCIDRNotationString)
		{
			// Reads the control subnet prefix into the caller's buffer, passing its capacity as
			// the size. Only a native result of 0 counts as success. Exceptions are swallowed and
			// reported as false without a log entry.
			int ret = -1;
			try {
				ret = EthernetCommandUtilityNativeInterface.HandleCSRouterPrefixCommand("", 0, null, csSideCIDRNotationString, (uint)csSideCIDRNotationString.Capacity);
				if (ret != 0) {
					ErrorLog.Error(string.Format(" GetCSCIDRNotation - Error returned is {0} \r\n", ret.ToString()));
					return false;
				}
			} catch {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sets the control subnet address
		/// </summary>
		/// <param name="csSideCIDRNotationString"></param>
		private static bool SetCSCIDRNotation(string csSideCIDRNotationString)
		{
			// Sends the CIDR text to the same native command with no reply buffer. Non-zero
			// results are logged and give false, and exceptions give false without a log entry.
			int ret = -1;
			try {
				ret = EthernetCommandUtilityNativeInterface.HandleCSRouterPrefixCommand(csSideCIDRNotationString, 0, null, null, 0);
				if (ret != 0) {
					ErrorLog.Error(string.Format(" SetCSCIDRNotation - Error returned is {0} \r\n", ret.ToString()));
					return false;
				}
			} catch {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gets IP addresses of toolboxes connected to control system, Applicable only in 4-Series hardware.
		/// </summary>
		/// <param name="ipid"></param>
		public static string[] GetListOfConnectedIpAddressesForIPID(uint ipid)
		{
			// Asks the console which addresses are connected at an IPID of the running program,
			// sending the IPID in uppercase hex, e.g. 26 becomes "-I:1A". The known error replies
			// and a failed send give null, and an empty reply gives an empty array. Otherwise the
			// reply is split at commas, and the pieces are not trimmed.
			string returnBuffer = "";
			string[] ipAddressesList = new string[0];
			try {
				if (CrestronConsole.SendControlSystemCommand("IPIDWHO -P:" + InitialParametersClass.ApplicationNumber + " -I:" + ipid.ToString("X"), ref returnBuffer)) {
					if (returnBuffer.StartsWith("ERROR:")) {
						Logger.Error("GetListOfConnectedIpAddressesForIPID - " + returnBuffer);
						return null;
					} else if (returnBuffer.StartsWith("Bad or")) {
						Logger.Error("GetListOfConnectedIpAddressesForIPID - requires a minimum firmware version of 1.011.0010.\r\n");
						return null;
					} else if (returnBuffer.StartsWith("Invalid IPID")) {
						Logger.Error("GetListOfConnectedIpAddressesForIPID - Invalid IPID.\r\n");
						return null;
					} else if (returnBuffer.StartsWith("Invalid APPID")) {
						Logger.Error("GetListOfConnectedIpAddressesForIPID - Invalid APPID.\r\n");
						return null;
					}
					if (returnBuffer != string.Empty) {
						if (returnBuffer.Contains(",")) {
							ipAddressesList = returnBuffer.Split(',');
						} else {
							ipAddressesList = new string[] { returnBuffer };
						}
					}
				} else {
					// Thrown only to reach the shared catch, which logs it and returns null.
					throw new Exception("SendControlSystemCommand failed");
				}
			} catch (Exception ex) {
				Logger.Exception("GetListOfConnectedIpAddressesForIPID", ex);
				return null;
			}
			return ipAddressesList;
		}

		/// <summary>
		/// Check if a host name conforms to expected host name guidelines
		/// </summary>
		/// <param name="addressToCheck"></param>
		public static bool IsHostName(string addressToCheck)
		{
			// Null or empty input is rejected here; any other text is judged by
			// InitialParametersClass.IsHostname.
			if (string.IsNullOrEmpty(addressToCheck)) {
				return false;
			} else {
				return InitialParametersClass.IsHostname(addressToCheck);
			}
		}
		#endregion
	}
}
