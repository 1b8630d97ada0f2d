/*
 * Stand-in for the firmware's Ethernet command utility: the number of interfaces the host's
 * settings give (HKLM\Crestron\System: NumEthernetInterfaces, NumExternEthernetDevs,
 * NumInternEthernetDevs).
 */
namespace Crestron.Infrastructure
{
    public static partial class EthernetCommandUtilityNativeInterface
    {
        public enum ETHERNET_ADAPTERS
        {
            ETHERNET_BUILTIN_LAN = 0,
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
