/*
 * Stand-in for the firmware's Ethernet command utility: the number of interfaces the host's
 * settings give (HKLM\Crestron\System: NumEthernetInterfaces, NumExternEthernetDevs,
 * NumInternEthernetDevs).
 */
namespace Crestron.Infrastructure
{
    public static partial class EthernetCommandUtilityNativeInterface
    {
        /// <summary>
        /// The adapters as the utility numbers them (its interface argument).
        /// </summary>
        public enum ETHERNET_ADAPTERS
        {
            /// <summary>The LAN port of a unit with a control subnet (external interfaces).</summary>
            ETHERNET_ADAPTERID_LAN = 0,
            /// <summary>The control subnet.</summary>
            ETHERNET_ADAPTERID_CS = 1,
            /// <summary>The built-in LAN of a unit without external interfaces.</summary>
            ETHERNET_ADAPTERID_INTERNAL = 2,
            ETHERNET_BUILTIN_LAN = ETHERNET_ADAPTERID_INTERNAL,
            /// <summary>A second internal LAN adapter.</summary>
            ETHERNET_ADAPTERID_LAN2 = 3,
            /// <summary>A wireless adapter.</summary>
            ETHERNET_ADAPTERID_WIFI = 4,
            /// <summary>A USB to Ethernet adapter.</summary>
            ETHERNET_ADAPTERID_USBTOETHERNET = 5,
            /// <summary>No adapter.</summary>
            ETHERNET_INVALID = 256
        }

        public static int GetNumberOfEthernetInterfaces()
        {
            return HostSettings.Get(@"Crestron\System", "NumEthernetInterfaces", 1);
        }

        public static uint GetNumExternEthernetDevs()
        {
            return HostSettings.Get(@"Crestron\System", "NumExternEthernetDevs", 0u);
        }

        public static uint GetNumInternEthernetDevs()
        {
            return HostSettings.Get(@"Crestron\System", "NumInternEthernetDevs", 0u);
        }
    }
}
