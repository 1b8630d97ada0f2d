using System;

namespace Crestron.SimplSharp
{
    public delegate void CTimerCallbackFunction(object userSpecific);

    /// <summary>
    /// Calls a function once, after a due time in milliseconds (-1: not armed), with the caller's object.
    /// </summary>
    public class CTimer : IDisposable
    {
        private readonly System.Threading.Timer _timer;

        public CTimer(CTimerCallbackFunction callbackFunction, object userObject, long dueTime)
        {
            _timer = new System.Threading.Timer(state => callbackFunction(state), userObject, dueTime, Timeout.Infinite);
        }

        public bool Disposed { get; private set; }

        /// <summary>Arms the timer again to fire once after dueTime milliseconds.</summary>
        public void Reset(long dueTime)
        {
            _timer.Change(dueTime, Timeout.Infinite);
        }

        public void Stop()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            if (Disposed)
                return;
            Disposed = true;
            _timer.Dispose();
        }
    }
}
