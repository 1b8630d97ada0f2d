/*
 * Stand-in for the firmware's platform determiner used by device reporting: tells a virtual
 * control server from a control processor by the library's device platform (a server or an
 * appliance). This host is a control processor.
 */
using Crestron.SimplSharp;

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
            return CrestronEnvironment.DevicePlatform == eDevicePlatform.Server ? Platforms.Vc4 : Platforms.ControlProcessor;
        }
    }
}
