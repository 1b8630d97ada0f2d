/*
 * Stand-in for the firmware's TLS settings as the authentication service gives them: the TLS and
 * SSL versions secure sockets may use (HKLM\Crestron\System: TlsSslAllowedProtocols, flags of
 * System.Security.Authentication.SslProtocols; TLS 1.2 when unset).
 */
using System.Security.Authentication;

namespace Crestron.Infrastructure
{
    public static partial class AuthenticationInterface
    {
        public static int GetTlsSslAllowedProtocols()
        {
            return HostSettings.Get(@"Crestron\System", "TlsSslAllowedProtocols", (int)SslProtocols.Tls12);
        }
    }
}
