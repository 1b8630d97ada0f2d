/*
 * Implements a bounded first-in, first-out queue guarded by a lock on the inner Queue, using
 * Monitor.Wait and PulseAll to wake blocked writers and readers. Writers block in
 * PostItemWithTimeout while the queue is full. A reader calls IsDataAvailable to block until an
 * item is there, then GetItem to take it, which signals room back to writers. Dispose wakes every
 * waiter and makes later posts fail.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Crestron.SimplSharp.PriorityQueue
{
    /// <summary>
    /// A bounded queue: posting waits for room up to a timeout, and a reader waits for data.
    /// </summary>
    internal class FixedSizePriorityQueue<T> : IDisposable
    {
        private readonly Queue<T> _items = new Queue<T>();
        private readonly int _size;
        private bool _disposed;

        public FixedSizePriorityQueue(int size)
        {
            _size = size;
        }

        public bool PostItemWithTimeout(T item, int timeoutInMs)
        {
            lock (_items)
            {
                // The deadline is fixed once, so a wakeup that finds the queue still full only
                // waits out the time left. For example, with a 100 ms timeout, a wakeup at 60 ms
                // waits at most 40 ms more. When Wait returns false, the time ran out.
                DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutInMs);
                while (_items.Count >= _size && !_disposed)
                {
                    int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0 || !Monitor.Wait(_items, left))
                        return false;
                }
                if (_disposed)
                    return false;
                _items.Enqueue(item);
                // PulseAll wakes both readers waiting in IsDataAvailable and other posters;
                // posters recheck the count in their loop.
                Monitor.PulseAll(_items);
                return true;
            }
        }

        /// <summary>Waits until there is data or the queue is disposed.</summary>
        public bool IsDataAvailable()
        {
            lock (_items)
            {
                while (_items.Count == 0 && !_disposed)
                    Monitor.Wait(_items);
                // This is false only when the queue was disposed while empty; items left at
                // disposal still make it true.
                return _items.Count > 0;
            }
        }

        public int SizeOfQueue()
        {
            lock (_items)
                return _items.Count;
        }

        public bool GetItem(out T item)
        {
            lock (_items)
            {
                item = default(T);
                if (_items.Count == 0)
                    return false;
                item = _items.Dequeue();
                Monitor.PulseAll(_items);
                return true;
            }
        }

        public void ClearQueue()
        {
            lock (_items)
            {
                _items.Clear();
                Monitor.PulseAll(_items);
            }
        }

        public void Dispose()
        {
            lock (_items)
            {
                _disposed = true;
                Monitor.PulseAll(_items);
            }
        }
    }
}
