/*
 * Subclasses the secure TCP listener, forwarding both constructors unchanged, to expose its
 * security options publicly read-only.
 */
using System.Net;

namespace Crestron.SimplSharp.CrestronSockets
{
    internal class SecureTcpListener2 : CrestronSecureSockets.SecureTcpListener
    {
        public SecureTcpListener2(IPAddress localaddr, int port, CrestronSecureSockets.SecurityOptions options)
            : base(localaddr, port, options)
        {
        }

        public SecureTcpListener2(IPAddress localaddr, int port)
            : base(localaddr, port)
        {
        }

        /// <summary>
        /// Hides the base member; base-typed references still bind to the base SecurityOptions.
        /// </summary>
        public new CrestronSecureSockets.SecurityOptions SecurityOptions
        {
            get { return base.SecurityOptions; }
        }
    }
}
