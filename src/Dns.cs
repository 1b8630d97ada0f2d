/*
 * Resolves host names and addresses through System.Net.Dns and returns the result as the platform
 * IPHostEntry. A SocketException from the lookup is replaced by an InvalidOperationException, and
 * any other exception is rethrown unchanged with its stack trace.
 */
using System;
using System.Net.Sockets;
using IPAddress = System.Net.IPAddress;
using Crestron.SimplSharp;

namespace Crestron.SimplSharp
{
	public static class Dns
	{
        public static IPHostEntry GetHostEntry(IPAddress address) {
            IPHostEntry iphost;
            try {
                var host = System.Net.Dns.GetHostEntry(address.GetActualAddress());
                iphost = new IPHostEntry(host);
            } catch (Exception ex) {
                if (ex is SocketException)
                    throw new InvalidOperationException(" Unable to resolve address");
                else
                    throw;
            }

            return iphost;
        }

        public static IPHostEntry GetHostEntry(string hostNameOrAddress)
        {
            IPHostEntry iphost;
            try
            {
                // hostNameOrAddress may be a host name or an address literal, since System.Net.Dns
                // accepts either.
                var host = System.Net.Dns.GetHostEntry(hostNameOrAddress);
                iphost = new IPHostEntry(host);
            }
            catch (Exception ex)
            {
                if (ex is SocketException)
                    throw new InvalidOperationException(" Unable to resolve address");
                else
                    throw;
            }

            return iphost;
        }

        /// <summary>
        /// Returns the local machine's host name, with no exception conversion.
        /// </summary>
        public static string GetHostName()
        {
            return System.Net.Dns.GetHostName();
        }
    }


}
