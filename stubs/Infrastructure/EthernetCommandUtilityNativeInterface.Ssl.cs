/*
 * Stand-in for the firmware's SSL command of the Ethernet command utility: command 2 turns SSL
 * on with the device's self-signed certificate, command 1 turns it off; the state is the host
 * setting HKLM\Crestron\System\SSL (0 off, 1 self-signed).
 */
using System.Text;
using Microsoft.Win32;

namespace Crestron.Infrastructure
{
    public static partial class EthernetCommandUtilityNativeInterface
    {
        /// <summary>0 when done; 2 for a command it does not know.</summary>
        public static int HandleSSLCommand(int command, int option, string value, StringBuilder answer)
        {
            if (command != 1 && command != 2)
                return 2;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Crestron\System"))
                key.SetValue("SSL", command - 1);
            return 0;
        }
    }
}
