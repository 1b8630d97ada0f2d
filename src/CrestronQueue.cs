/*
 * A fixed-capacity, thread-safe FIFO queue whose operations all run inside one critical section,
 * offered in blocking, timed and try-once forms. Three events tell waiting threads when to try
 * again. queue_can_accept_elements_event is set while there is room,
 * queue_has_elements_remaining_event is set while items remain, and the auto-reset
 * lock_can_be_obtained_event is reset while a thread holds the section and set after it leaves.
 * Blocking and timed callers wait on these events, then take the section and retry if another
 * thread got there first. The timed forms also wait on the lock event before calling TryEnter.
 */
namespace Crestron.SimplSharp
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;

    public class CrestronQueue<T> : IDisposable, IEnumerable<T>
    {
        /// <summary>
        /// Backing store; its length is kept at or below m_size by add.
        /// </summary>
        Queue<T> queue;
        /// <summary>
        /// The upper bound on Count, fixed by the constructor.
        /// </summary>
        int m_size;
        CCriticalSection _criticalSection = new CCriticalSection();
        /// <summary>
        /// Auto-reset, so each successful wait consumes the signal and the next timed waiter blocks
        /// until some thread sets it again.
        /// </summary>
        AutoResetEvent lock_can_be_obtained_event = new AutoResetEvent(true);
        /// <summary>
        /// Manual-reset, so every blocked dequeuer wakes at once and each must recheck under the
        /// section.
        /// </summary>
        ManualResetEvent queue_has_elements_remaining_event = new ManualResetEvent(false);
        ManualResetEvent queue_can_accept_elements_event = new ManualResetEvent(true);

        public CrestronQueue(int capacity)
        {
            // A zero or negative bound would leave add unable to ever succeed, or make it succeed
            // forever.
            if (capacity < 1) throw new System.ArgumentOutOfRangeException("The capacity of the queue must be at least 1.");

            // The bound is enforced by IsFull in add; passing capacity here only sizes the initial
            // storage.
            queue = new Queue<T>(capacity);
            m_size = capacity;
        }

        public CrestronQueue() : this(5)
        {
        }

        public int Size
        {
            get { return m_size; }
        }

        /// <summary>
        /// Like IsFull and Count, the result is only a snapshot taken inside the section and may be
        /// stale once it returns.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                try
                {
                    _criticalSection.Enter();
                    return queue.Count == 0;
                }
                finally
                {
                    _criticalSection.Leave();
                }
            }
        }

        public bool IsFull
        {
            get
            {
                try
                {
                    _criticalSection.Enter();
                    return queue.Count == Size;
                }
                finally
                {
                    _criticalSection.Leave();
                }
            }
        }

        public int Count
        {
            get
            {
                try
                {
                    _criticalSection.Enter();
                    return queue.Count;
                }
                finally
                {
                    _criticalSection.Leave();
                }
            }
        }

        /// <summary>
        /// Queue.Contains compares with the default equality comparer for T.
        /// </summary>
        public bool Contains(T element)
        {
            try
            {
                _criticalSection.Enter();
                if(IsEmpty == true) return false;

                return queue.Contains(element);
            }
            finally
            {
                _criticalSection.Leave();
            }
        }

        /// <summary>
        /// Returns default(T) on an empty queue, so an empty queue cannot be told apart from a
        /// stored default value at the head.
        /// </summary>
        public T Peek()
        {
            try
            {
                _criticalSection.Enter();
                if (IsEmpty == true) return default(T);

                return queue.Peek();
            }
            finally
            {
                _criticalSection.Leave();
            }
        }

        /// <summary>
        /// The caller must already hold the critical section. When this insert fills the queue, the
        /// room event is reset so blocking enqueuers wait. For example, with capacity 2 the second
        /// insert brings Count to 2, which equals Size.
        /// </summary>
        bool add(T element)
        {
            if (IsFull == false)
            {
                queue.Enqueue(element);
                if (IsFull == true) queue_can_accept_elements_event.Reset();
                queue_has_elements_remaining_event.Set();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The caller must hold the section. This mirrors add: taking the last item resets the
        /// items event, and any removal sets the room event.
        /// </summary>
        T remove(out bool bGotAnElement)
        {
            bGotAnElement = false;
            if (IsEmpty == false)
            {
                var element = queue.Dequeue();
                if (IsEmpty == true) queue_has_elements_remaining_event.Reset();
                bGotAnElement = true;
                queue_can_accept_elements_event.Set();
                return element;
            }
            return default(T);
        }

        /// <summary>
        /// Blocks with no limit. A woken thread can still find the queue full because another
        /// enqueuer got in first, so it loops back to the wait.
        /// </summary>
        public void Enqueue(T element)
        {
            bool bObjectQueued = false;

            while (bObjectQueued == false)
            {
                queue_can_accept_elements_event.WaitOne();

                try
                {
                    _criticalSection.Enter();
                    // Resetting marks the section as taken for timed callers; the finally block
                    // sets it again after leaving.
                    lock_can_be_obtained_event.Reset();
                    bObjectQueued = add(element);
                }
                finally
                {
                    _criticalSection.Leave();
                    lock_can_be_obtained_event.Set();
                }
            }

        }

        /// <summary>
        /// A zero timeout falls through to the single non-blocking attempt.
        /// </summary>
        public bool Enqueue(T element, uint time_out)
        {
            if (time_out == 0) return TryToEnqueue(element);

            Int64 total_timeout = time_out;
            Int64 remaining_time = time_out;

            bool b_object_queued = false;
            bool b_try_to_clean_up = false;
            bool elapsedTimeBooleanValue;
            Stopwatch sw = new Stopwatch();

            sw.Start();
            try
            {
                while (b_object_queued == false)
                {
                    // Remaining time is recomputed after each wait. With a 100 ms timeout, if this
                    // wait takes 30 ms the next wait gets about 70 ms.
                    elapsedTimeBooleanValue = !queue_can_accept_elements_event.WaitOne((int)remaining_time, false);

                    if (elapsedTimeBooleanValue == true) return false; //elapsed time has been reached.
                    
                    remaining_time = total_timeout - sw.ElapsedMilliseconds;
                    if (remaining_time <= 0L) return false; // if we have taken as much time as allowed

                    elapsedTimeBooleanValue = !lock_can_be_obtained_event.WaitOne((int)remaining_time, false);

                    if (elapsedTimeBooleanValue == true) return false; //elapsed time has been reached.

                    // The auto-reset lock signal was just consumed, so any early return from here
                    // must set it again in the finally block, or other timed waiters would stall.
                    b_try_to_clean_up = true; // it's possible we will get some waits/resets below.

                    remaining_time = total_timeout - sw.ElapsedMilliseconds;
                    if (remaining_time <= 0L) return false; // if we have taken as much time as allowed

                    if (_criticalSection.TryEnter())
                    {
                        try
                        {
                            b_try_to_clean_up = false; //no need from this point going foward
                            lock_can_be_obtained_event.Reset();
                            b_object_queued = add(element);
                        }
                        finally
                        {
                            _criticalSection.Leave();
                            lock_can_be_obtained_event.Set();
                        }
                    }
                    else
                    {
                        b_try_to_clean_up = false;
                        lock_can_be_obtained_event.Set();
                    }

                    remaining_time = total_timeout - sw.ElapsedMilliseconds;
                    if (b_object_queued == false && remaining_time <= 0L)
                    {
                        return false; // if we have taken as much time as allowed
                    }
                }

                return true;
            }
            finally
            {
                if (b_try_to_clean_up) lock_can_be_obtained_event.Set();
            }
        }

        /// <summary>
        /// Blocks until an item arrives; the Boolean result is dropped because the loop only ends
        /// on success.
        /// </summary>
        public T Dequeue()
        {
            T dummy = default(T);
            Dequeue(out dummy);
            return dummy;
        }

        public bool Dequeue(out T objectDequeued) 
        {
            var bObjectDequeued = false;
            objectDequeued = default(T);
            while (bObjectDequeued == false)
            {
                queue_has_elements_remaining_event.WaitOne();

                try
                {
                    _criticalSection.Enter();
                    lock_can_be_obtained_event.Reset();
                    objectDequeued = remove(out bObjectDequeued);
                }
                finally
                {
                    _criticalSection.Leave();
                    lock_can_be_obtained_event.Set();
                }
            }

            return bObjectDequeued;          
        }

        /// <summary>
        /// Returns default(T) on timeout, which cannot be told apart from a dequeued default value.
        /// </summary>
        public T Dequeue(uint time_out)
        {
            T dummy = default(T);
            Dequeue(time_out, out dummy);
            return dummy;
        }

        /// <summary>
        /// Follows the same wait, recompute, TryEnter and clean-up sequence as the timed Enqueue,
        /// with the items event in place of the room event.
        /// </summary>
        public bool Dequeue(uint time_out, out T objectDequeued)
        {
            if (time_out == 0) return TryToDequeue(out objectDequeued);

            Int64 total_timeout = time_out;
            Int64 remaining_time = time_out;

            var bObjectDequeued = false;
            var b_try_to_clean_up = false;	 
			objectDequeued = default(T);
            bool elapsedTimeBooleanValue;
            Stopwatch sw = new Stopwatch();

            sw.Start();
            try
            {
                while (bObjectDequeued == false)
                {
                    elapsedTimeBooleanValue = !queue_has_elements_remaining_event.WaitOne((int)remaining_time, false);
                    if (elapsedTimeBooleanValue == true) return false; //elapsed time has been reached.

                    remaining_time = total_timeout - sw.ElapsedMilliseconds;
                    if (remaining_time <= 0L) return false; // if we have taken as much time as allowed

                    elapsedTimeBooleanValue = !lock_can_be_obtained_event.WaitOne((int)remaining_time, false);

                    if (elapsedTimeBooleanValue == true) return false; //elapsed time has been reached.

                    b_try_to_clean_up = true; // it's possible we will get some waits/resets below.

                    remaining_time = total_timeout - sw.ElapsedMilliseconds;
                    if (remaining_time <= 0L) return false; // if we have taken as much time as allowed

                    if (_criticalSection.TryEnter())
                    {
                        try
                        {
							b_try_to_clean_up = false; //no need from this point going foward
                            lock_can_be_obtained_event.Reset();
                            objectDequeued = remove(out bObjectDequeued);
                        }
                        finally
                        {
                            _criticalSection.Leave();
                            lock_can_be_obtained_event.Set();
                        }
                    }
                    else
                    {
                        b_try_to_clean_up = false;
                        lock_can_be_obtained_event.Set();
                    }

                    remaining_time = total_timeout - sw.ElapsedMilliseconds;
                    if (bObjectDequeued == false && remaining_time <= 0L)
                    {
                        return false; // if we have taken as much time as allowed
                    }

                }

                return true;
            }
            finally
            {
                if (b_try_to_clean_up == true) lock_can_be_obtained_event.Set();
            }
        }

        /// <summary>
        /// Returns false both when another thread holds the section and when the queue is full.
        /// </summary>
        public bool TryToEnqueue(T element)
        {
            if (_criticalSection.TryEnter())
            {
                try
                {
                    lock_can_be_obtained_event.Reset();
                    return add(element);
                }
                finally
                {
                    _criticalSection.Leave();
                    lock_can_be_obtained_event.Set();
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Never waits; the result is false if the section is busy or the queue is empty.
        /// </summary>
        public bool TryToDequeue(out T dequeuedElement)
        {
            var bDequeued = false;
			dequeuedElement = default(T);
            if (_criticalSection.TryEnter())
            {
                try
                {
                    lock_can_be_obtained_event.Reset();
                    dequeuedElement = remove(out bDequeued);
                }
                finally
                {
                    _criticalSection.Leave();
                    lock_can_be_obtained_event.Set();
                }
            }
            return bDequeued;
        }

        public T TryToDequeue()
        {
            var dummy = default(T);
            return TryToDequeue(out dummy) == true ? dummy : default(T);
        }

        /// <summary>
        /// Copies the contents into a new list under the section, so enumeration sees a fixed
        /// snapshot and is not affected by later changes.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            try
            {
                _criticalSection.Enter();
                return new List<T>(queue).GetEnumerator();
            }
            finally
            {
                _criticalSection.Leave();
            }
        }

        /// <summary>
        /// Exceptions from Queue.CopyTo for a null or too-small array propagate after the section
        /// is left.
        /// </summary>
        public void CopyTo(T[] array, int index)
        {
            try
            {
                _criticalSection.Enter();
                queue.CopyTo(array, index);
            }
            finally
            {
                _criticalSection.Leave();
            }
        }

        /// <summary>
        /// Signalling room here releases any enqueuers blocked on a full queue.
        /// </summary>
        public void Clear()
        {
            try
            {
                _criticalSection.Enter();
                queue.Clear();
                queue_has_elements_remaining_event.Reset();
                queue_can_accept_elements_event.Set();
            }
            finally
            {
                _criticalSection.Leave();
            }
        }

        /// <summary>
        /// Reflects only the critical section's state, not the events'.
        /// </summary>
        public bool Disposed
        {
            get { return _criticalSection.Disposed; }
        }

        public void Dispose()
        {
            _criticalSection.Dispose();
            lock_can_be_obtained_event.Close();
            queue_has_elements_remaining_event.Close();
            queue_can_accept_elements_event.Close();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Non-generic form holding object items, with the same capacity rule and default of 5.
    /// </summary>
    public class CrestronQueue : CrestronQueue<object>
    {
        public CrestronQueue(int capacity) : base(capacity) { }
        public CrestronQueue() : this(5) { }
    }
}
