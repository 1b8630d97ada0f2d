/*
 * Stand-in for the platform's critical section: re-entrant on the thread that holds it,
 * over System.Threading.Monitor.
 */
using System.Threading;

namespace Crestron.Infrastructure
{
    public class CCriticalSection
    {
        private readonly object _lock = new object();

        public bool Disposed { get; private set; }

        public void Enter()
        {
            Monitor.Enter(_lock);
        }

        public void Leave()
        {
            if (Monitor.IsEntered(_lock))
                Monitor.Exit(_lock);
        }

        public bool TryEnter()
        {
            return Monitor.TryEnter(_lock);
        }

        public void Dispose()
        {
            Disposed = true;
        }
    }
}
