/*
 * Stand-ins for the firmware's small device services: product name and version, security
 * mode, program number, current directory, socket write timeout, system type, platform and
 * IPv6 state, read from the host's settings (HKLM\Crestron\System) as the firmware keeps them.
 */
using System.Text;
using Crestron.SimplSharp;

namespace Crestron.Infrastructure
{
    public static class ProductNameUtility
    {
        public static void InitProductNameUtil() { }

        public static int GetProductName(StringBuilder name)
        {
            name.Append(HostSettings.Get(@"Crestron\System", "ProductName", string.Empty));
            return 0;
        }

        public static int GetFirmwareVersion(StringBuilder version)
        {
            version.Append(HostSettings.Get(@"Crestron\System", "Version", string.Empty));
            return 0;
        }

        public static int GetProductType()
        {
            return HostSettings.Get(@"Crestron\System", "ProductType", 0);
        }
    }

    public static class WatchdogNativeInterface
    {
        public static void AppWatchdogGetSecurityMode(ref uint mode)
        {
            mode = HostSettings.Get(@"Crestron\System", "SecurityMode", 0u);
        }
    }

    public static class AppUtils
    {
        private static uint _appNumber;
        public static uint GetAppNumber() { return _appNumber; }
        public static void SetAppNumber(uint appNumber) { _appNumber = appNumber; }
    }

    public static class FileUtils
    {
        public static void SetCurrentDirectory(string directory)
        {
            System.IO.Directory.SetCurrentDirectory(directory);
        }
    }

    public static class MonoSupport
    {
        public static int SocketWritePollTimeout
        {
            get { return HostSettings.Get(@"Crestron\System", "SocketWritePollTimeout", 5000); }
        }
    }

    public static class GlobalSystemType
    {
        public static int GetSystemType()
        {
            return HostSettings.Get(@"Crestron\System", "SystemType", 0);
        }
    }
}

namespace Crestron.Infrastructure.Linux
{
    public static class PlatformDeterminer
    {
        internal static InitialParametersClass.Platforms GetPlatformModel()
        {
            return InitialParametersClass.Platforms.PLATFORM_LINUX_CS;
        }
    }
}

namespace Crestron.Ipv6
{
    public static class Ipv6NativeInterface
    {
        public static bool IsEnabled
        {
            get { return Crestron.Infrastructure.HostSettings.Get(@"Crestron\System", "IPv6Enabled", false); }
        }
    }
}
