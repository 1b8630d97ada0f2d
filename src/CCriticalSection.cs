/*
 * Forwards every call to one platform critical section created in the constructor. Callers pair
 * each successful Enter or TryEnter with Leave. Both Dispose and the finalizer route through
 * Dispose(bool), which releases the inner object at most once.
 */
using System;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// Represents a critical section that can be used to synchronize the execution of code between multiple threads.
    /// </summary>
	public class CCriticalSection : IDisposable
	{
		/// <summary>
		/// Assigned only in the constructor and read by every member.
		/// </summary>
		Crestron.Infrastructure.CCriticalSection _criticalSectionObject;
        /// <summary>
        /// Indicates whether the critical section has been disposed or not.
        /// </summary>
		public bool Disposed { get { return _criticalSectionObject.Disposed; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="CCriticalSection"/> class.
        /// </summary>
		public CCriticalSection()
		{
			_criticalSectionObject = new Crestron.Infrastructure.CCriticalSection();
		}
        /// <summary>
        /// Enters the critical section, blocking other threads from entering until the current thread leaves the critical section.
        /// </summary>
		public void Enter()
		{
			_criticalSectionObject.Enter();
		}
        /// <summary>
        /// Leaves the critical section, allowing other threads to enter.
        /// </summary>
        public void Leave()
        {
            _criticalSectionObject.Leave();
            // Keeps this wrapper reachable until the inner Leave returns, so the finalizer cannot
            // dispose the inner object mid-call.
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Attempts to enter the critical section without blocking.
        /// </summary>
        /// <returns>True if the critical section was successfully entered, false otherwise.</returns>
        public bool TryEnter()
        {
            return _criticalSectionObject.TryEnter();
        }
        /// <summary>
        /// Releases the resources used by the critical section and suppresses finalization.
        /// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			// Suppressed because the finalizer would only repeat the same release.
			GC.SuppressFinalize(this);
		}

        /// <summary>
        /// Releases the underlying critical section if it has not been disposed yet.
        /// </summary>
        /// <param name="disposing">True when called from <see cref="Dispose()"/>, false when called from the finalizer.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Both the explicit and finalizer paths take this branch alike; the check stops a
			// second Dispose from disposing the inner object again.
			if (!_criticalSectionObject.Disposed)
			{
				_criticalSectionObject.Dispose();
			}
		}
        
        /// <summary>
        /// Finalizes the critical section and releases the underlying critical section.
        /// </summary>
		~CCriticalSection()
		{
			this.Dispose(false);
		}
    }
}
