/*
 * Holds a native authentication context and, on Dispose or finalization, passes it to FreeContext
 * when non-zero, swallowing any exception raised.
 */
using System;

namespace Crestron.SimplSharp.CrestronAuthentication
{
    internal class ContextStorage : IDisposable
    {
        public IntPtr Context;

        protected virtual void Dispose(bool disposing)
        {
            // Disposing and finalizer paths release alike; a zero handle skips the call.
            if (Context != IntPtr.Zero)
                try { Free(); }
                catch
                {
                }
        }

        private void Free()
        {
            Crestron.Infrastructure.AuthenticationInterface.FreeContext(ref Context);
        }

        ~ContextStorage()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
