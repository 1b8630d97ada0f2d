/*
 * Stand-in for the firmware's platform determiner used by device reporting: tells a virtual
 * control server (VC-4) from a control processor by the product name in the host's settings
 * (HKLM\Crestron\System, ProductName). This host reports a control processor.
 */
using Crestron.Infrastructure;

namespace EISC.UtilityClasses
{
    public static class PlatformDeterminer
    {
        public enum Platforms
        {
            ControlProcessor,
            Vc4
        }

        public static Platforms GetPlatformModel()
        {
            return HostSettings.Get(@"Crestron\System", "ProductName", string.Empty).StartsWith("VC-4") ? Platforms.Vc4 : Platforms.ControlProcessor;
        }
    }
}
