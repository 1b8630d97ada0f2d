using System;
using System.Collections.Generic;
using System.Text;
using Crestron.Infrastructure;
using System.Net;
using System.Net.Sockets;

namespace Crestron.SimplSharp
{
	/// <summary>
	/// The adapters' addresses and masks, which the socket classes use without the rest of the helper.
	/// </summary>
	public static partial class CrestronEthernetHelper
	{
		/// <summary>
		/// Get IP addresses for specified adapter
		/// </summary>
		internal static bool GetIpAddresses(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS adapter, out List<IPAddress> ipAddresses)
		{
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

		internal static bool GetNetMasksAsUInt64(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS adapter, out List<IpMaskInfo> netMasks)
		{
			StringBuilder stringBuffer = new StringBuilder(200);
			//Retrieve the list of IP masks for the adapter
			if (EthernetCommandUtilityNativeInterface.GetEthernetInformationByIF((short)EthernetCommandUtilityNativeInterface.ETHERNET_OPERATION_TO_PERFORM.GET_CURRENT_IP_MASK, (short)adapter, stringBuffer, 200)) {
				if (InitialParametersClass.IsShowExtraDevEnabled) {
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

		internal struct IpMaskInfo
		{
			public int prefix;
			public ulong[] mask;
			public IPAddress maskAddress;
			public byte[] maskBytes;
		}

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
				if (seperatorIndex > 0) {
					try {
						string ipAddressStr = maskStr.Substring(0, seperatorIndex);
						var prefix = int.Parse(maskStr.Substring(seperatorIndex + 1));
						int maskLength = prefix / 8;
						bool only64 = true;
						if (prefix > 64) {
							only64 = false;
							maskLength = 8; // from byte 8 to 16 is the lower 64 bits
						}
						var address = IPAddress.Parse(ipAddressStr);

						ulong[] mask = new ulong[only64 ? 1 : 2];

						var maskBytes = GetBytesFromAddress(address, prefix);
						var top = maskBytes.Length == 4 ? BitConverter.ToUInt32(maskBytes, 0) : BitConverter.ToUInt64(maskBytes, 0);
						mask[0] = Endian.SwapUInt64(top);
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
			if (addressList == null) {
				return new List<IPAddress>();
			}
			if (addressList == String.Empty) {
				return new List<IPAddress>();
			}
			List<IPAddress> masks = new List<IPAddress>();

			string[] adapterMasks = addressList.Split(',');
			foreach (string addr in adapterMasks) {
				try {
					masks.Add(IPAddress.Parse(addr));
				} catch (Exception ex) {
					if (InitialParametersClass.IsShowExtraDevEnabled) {
						ErrorLog.Notice("Skipping address due to parse error: {0}", ex.ToString());
					}
				}

			}
			return masks;
		}
	}
}
