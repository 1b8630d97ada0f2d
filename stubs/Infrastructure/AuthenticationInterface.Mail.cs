/*
 * Stand-in for the host's sign-in service, the mail part: whether secure mail verifies the
 * server, from the host setting HKLM\Crestron\System SSLVerify (0: off).
 */
namespace Crestron.Infrastructure
{
    public static partial class AuthenticationInterface
    {
        /// <summary>1 when the server's certificate is to be verified, else 0.</summary>
        public static int GetSSLVerify()
        {
            return HostSettings.Get(@"Crestron\System", "SSLVerify", 0) != 0 ? 1 : 0;
        }
    }
}
