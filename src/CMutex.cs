/*
 * Wraps a System.Threading.Mutex held in one field that every member checks for null. Close,
 * Dispose and the finalizer all end in Close, which closes the handle and clears the field, so
 * closing twice is harmless and later waits or releases throw ObjectDisposedException. A thread
 * that waits successfully must call ReleaseMutex before another thread can acquire the lock.
 */
using System;
using System.Threading;

namespace Crestron.SimplSharp
{
	/// <summary>
	/// Mutexes are used to provide threads with an exclusive lock to a protected resource.
	/// </summary>
	public class CMutex : IDisposable
	{
		Mutex m_handleToMutex;
		/// <summary>
		/// Default Constructor.
		/// </summary>
		public CMutex()
		{
			m_handleToMutex = new Mutex();
		}
		/// <summary>
		/// Overloaded Constructor that allows to grab Mutex before return
		/// </summary>
		public CMutex(bool bGrabMutexOnStartUp)
		{
            // Passing true makes the constructing thread the owner on return, so it must call
            // ReleaseMutex before other threads can acquire the lock.
            m_handleToMutex = new Mutex(bGrabMutexOnStartUp);
		}
        /// <summary>
        /// Dtor
        /// </summary>
		~CMutex()
		{
			if(m_handleToMutex != null)
			{
				Close();
			}
		}
        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (m_handleToMutex != null)
            {
                Close();
            }
        }

        #endregion

		/// <summary>
		/// Closes this Mutex
		/// </summary>
		public void Close()
		{
			if(m_handleToMutex != null)
			{
				m_handleToMutex.Close();
				m_handleToMutex = null;
			}
		}
		/// <summary>
		/// Releases the Mutex on this object
		/// </summary>
		public void ReleaseMutex()
		{
			if( m_handleToMutex != null)
				m_handleToMutex.ReleaseMutex();
			else
				throw new ObjectDisposedException("CMutex");
		}
		/// <summary>
		/// Blocks until Mutex is released
		/// </summary>
        /// <returns>true</returns>
		public bool WaitForMutex()
		{
			if (m_handleToMutex != null)
				return WaitForMutex(Timeout.Infinite);
			else
				throw new ObjectDisposedException("CMutex");
		}
		/// <summary>
        /// Blocks until Mutex is released, or it times out
		/// </summary>
		/// <param name="timeOutInms">time out in ms</param>
		public bool WaitForMutex(int timeOutInms)
		{
			if( m_handleToMutex != null)
				return m_handleToMutex.WaitOne(timeOutInms, false);
			else
				throw new ObjectDisposedException("CMutex");
		}
	}
}
