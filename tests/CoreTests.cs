/*
 * Exercises the platform's events, mutexes, critical sections, bounded queue, thread pool, timer,
 * stopwatch, debug output, string wrapper and DNS wrapper through xunit facts. Most checks cross a
 * thread boundary through OnOtherThread, which runs a check on a fresh thread and joins it. That
 * lets ownership-based primitives be probed from a thread that does not hold them. Timer and queue
 * tests use sleeps much longer than the periods involved, then assert counts once the callbacks
 * should have settled.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Crestron.SimplSharp;
using Xunit;
using CCriticalSection = Crestron.SimplSharp.CCriticalSection;
using Stopwatch = Crestron.SimplSharp.Stopwatch;
using Debugger = Crestron.SimplSharp.Debugger;

namespace SimplSharpCore.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// xunit creates a new instance for each fact, so TestHost.Start is called before every
        /// test in the class.
        /// </summary>
        public CoreTests() { TestHost.Start(); }

        /// <summary>
        /// Runs the check on a new thread and blocks until it ends, then returns its result. Join
        /// orders the lambda's write to result before the read here. Used where the outcome depends
        /// on which thread owns a lock.
        /// </summary>
        private static bool OnOtherThread(Func<bool> action)
        {
            bool result = false;
            var thread = new Thread(() => result = action());
            thread.Start();
            thread.Join();
            return result;
        }

        [Fact]
        public void CEventSignalsAcrossThreadsAutoAndManual()
        {
            // With true as first argument the event is auto-reset: the first Wait consumes the
            // single Set from the other thread, so the second Wait times out after 50 ms.
            var auto = new CEvent(true, false);
            new Thread(() => { Thread.Sleep(50); auto.Set(); }).Start();
            Assert.True(auto.Wait(5000));
            Assert.False(auto.Wait(50));

            // With false the event is manual-reset and stays signalled after Set. Both this
            // thread's Wait and another thread's zero-timeout Wait succeed, until Reset clears it
            // and a 50 ms Wait fails.
            var manual = new CEvent(false, false);
            Assert.True(manual.Set());
            Assert.True(manual.Wait());
            Assert.True(OnOtherThread(() => manual.Wait(0)));
            Assert.True(manual.Reset());
            Assert.False(manual.Wait(50));
            manual.Close();
        }

        [Fact]
        public void NamedEventsOfOneNameSignalEachOther()
        {
            // Both events use one name. The second is created inside Capture with err true, and it
            // logs to the error output that the name already exists. Its Set still releases
            // first.Wait, so the two objects act as one event.
            var first = new CNamedEvent(true, false, "core-test-event", false);
            string log = TestHost.Capture(() =>
            {
                var second = new CNamedEvent(true, false, "core-test-event", true);
                // Set may run before or after the capture returns; the 5 s Wait below covers
                // either order.
                new Thread(() => second.Set()).Start();
            }, err: true);
            Assert.Contains("'core-test-event' already exists", log);
            Assert.True(first.Wait(5000));
            // The one Set was consumed by the previous Wait, as the event is auto-reset.
            Assert.False(first.Wait(50));
        }

        [Fact]
        public void MutexAndCriticalSectionExcludeOtherThreads()
        {
            // The mutex belongs to the thread that waited on it, so another thread cannot take it
            // until the test thread releases it. In the last check the other thread releases it
            // again before returning.
            var mutex = new CMutex();
            Assert.True(mutex.WaitForMutex());
            Assert.False(OnOtherThread(() => mutex.WaitForMutex(50)));
            mutex.ReleaseMutex();
            Assert.True(OnOtherThread(() => { bool got = mutex.WaitForMutex(1000); mutex.ReleaseMutex(); return got; }));

            var section = new CCriticalSection();
            // The owning thread's TryEnter succeeds while it is already inside, so the section
            // counts entries. It takes the Leave here and the one after the cross-thread check
            // before another thread can enter.
            section.Enter();
            Assert.True(section.TryEnter());
            section.Leave();
            Assert.False(OnOtherThread(section.TryEnter));
            section.Leave();
            Assert.True(OnOtherThread(() => { bool got = section.TryEnter(); section.Leave(); return got; }));
        }

        [Fact]
        public void NamedMutexesOfOneNameExcludeEachOther()
        {
            // Two instances with one name exclude each other across threads. While first holds it,
            // second cannot take it. Releasing through second on a thread that does not own it
            // throws ApplicationException, which the check turns into false. After Close, any wait
            // throws ObjectDisposedException.
            var first = new CNamedMutex("core-test-mutex", false);
            var second = new CNamedMutex("core-test-mutex", false);
            Assert.True(first.WaitForMutex(0));
            Assert.False(OnOtherThread(() => second.WaitForMutex(50)));
            Assert.False(OnOtherThread(() => { try { second.ReleaseMutex(); return true; } catch (ApplicationException) { return false; } }));
            first.ReleaseMutex();
            first.Close();
            Assert.Throws<ObjectDisposedException>(() => first.WaitForMutex());
        }

        [Fact]
        public void QueueIsBoundedAndBlocksWithTimeouts()
        {
            // Capacity 2: after two items IsFull is true, TryToEnqueue fails at once, and the
            // timed Enqueue gives up after 50 ms. Peek and Dequeue then show items leave first in,
            // first out.
            var queue = new CrestronQueue<int>(2);
            queue.Enqueue(1);
            Assert.True(queue.TryToEnqueue(2));
            Assert.True(queue.IsFull);
            Assert.False(queue.TryToEnqueue(3));
            Assert.False(queue.Enqueue(3, 50));
            Assert.Equal(1, queue.Peek());
            Assert.True(queue.Contains(2));
            Assert.Equal(1, queue.Dequeue());
            // This TryToDequeue overload returns the item itself. The out overload returns false
            // on an empty queue, as does the timed Dequeue after 50 ms.
            Assert.Equal(2, queue.TryToDequeue());
            int got;
            Assert.False(queue.TryToDequeue(out got));
            Assert.False(queue.Dequeue(50, out got));
            // The untimed Dequeue blocks until the other thread's Enqueue about 50 ms later, then
            // returns that item.
            new Thread(() => { Thread.Sleep(50); queue.Enqueue(7); }).Start();
            Assert.Equal(7, queue.Dequeue());
            queue.Enqueue(8);
            queue.Clear();
            Assert.True(queue.IsEmpty);
            queue.Enqueue(1);
            queue.Enqueue(2);
            // With the queue full again, a producer blocks in Enqueue with a 5 s timeout.
            // Dequeuing one item frees a slot, so the producer finishes with true well before its
            // timeout.
            bool queued = false;
            var waiting = new Thread(() => queued = queue.Enqueue(3, 5000));
            waiting.Start();
            Thread.Sleep(50);
            Assert.True(queue.Dequeue(2000, out got));
            waiting.Join();
            Assert.True(queued);

            // The non-generic queue takes and returns plain objects.
            var objects = new CrestronQueue();
            objects.Enqueue("a");
            Assert.Equal("a", objects.Dequeue());
        }

        [Fact]
        public void ThreadPoolRunsQueuedWork()
        {
            // Each of the three work items signals the countdown once, so the wait succeeds only
            // if all three ran within 5 s. The loop index passed as state is not read by the
            // callback.
            var done = new CountdownEvent(3);
            for (int i = 0; i < 3; i++)
                Assert.True(CrestronThreadPool.QueueUserWorkItem(state => done.Signal(), i));
            Assert.True(done.Wait(5000));
        }

        [Fact]
        public void TimerFiresOnceResetRearmsStopStops()
        {
            int fired = 0;
            // One-shot timer at 30 ms. After 300 ms it has fired exactly once, so it does not
            // repeat. Reset(30) arms it for one more firing. Reset(200) followed at once by Stop
            // cancels it before it fires, so the count stays 2 after 400 ms. Interlocked is used
            // because the callback runs on another thread.
            var timer = new CTimer(state => Interlocked.Increment(ref fired), null, 30);
            Thread.Sleep(300);
            Assert.Equal(1, fired);
            timer.Reset(30);
            Thread.Sleep(300);
            Assert.Equal(2, fired);
            timer.Reset(200);
            timer.Stop();
            Thread.Sleep(400);
            Assert.Equal(2, fired);
            timer.Dispose();
        }

        [Fact]
        public void StopwatchMeasuresAndDebuggerWrites()
        {
            var watch = new Stopwatch();
            watch.Start();
            Thread.Sleep(50);
            watch.Stop();
            // The range 40 to 5000 ms allows for sleep and clock imprecision around the 50 ms
            // sleep.
            Assert.InRange(watch.ElapsedMilliseconds, 40, 5000);

            var output = new System.IO.StringWriter();
            // Debugger.WriteLine output is read through a Trace listener and is expected as the
            // category, a colon, then the text. Flush comes before reading the text. Removing the
            // listener keeps later writes out of this writer.
            var listener = new TextWriterTraceListener(output);
            Trace.Listeners.Add(listener);
            Debugger.WriteLine("debug line", "cat");
            listener.Flush();
            Trace.Listeners.Remove(listener);
            Assert.Contains("cat: debug line", output.ToString());
        }

        [Fact]
        public void SimplSharpStringsJoinOnlyWithTheSameEncoding()
        {
            // A string converted implicitly and one built with the single-argument constructor
            // both end up ASCII, and adding them keeps ASCII. Adding a UTF-16 string throws
            // exactly System.Exception, the type Assert.Throws requires. UpdateValue replaces the
            // text of an existing instance.
            SimplSharpString ascii = "ab";
            var joined = ascii + new SimplSharpString("cd");
            Assert.Equal("abcd", joined.ToString());
            Assert.Equal(CrestronStringEncoding.eEncodingASCII, joined.StringEncoding);
            Assert.Throws<Exception>(() => ascii + new SimplSharpString("x", CrestronStringEncoding.eEncodingUTF16));
            joined.UpdateValue("z");
            Assert.Equal("z", joined.ToString());
        }

        [Fact]
        public void DnsResolvesNamesAndAddresses()
        {
            // Compares the wrapper with the framework resolver. Resolving localhost must include a
            // loopback address, reverse lookup of loopback must give a non-empty name, and
            // GetHostName must match System.Net.Dns.
            Assert.Contains(Crestron.SimplSharp.Dns.GetHostEntry("localhost").AddressList, a => System.Net.IPAddress.IsLoopback(a));
            Assert.False(string.IsNullOrEmpty(Crestron.SimplSharp.Dns.GetHostEntry(System.Net.IPAddress.Loopback).HostName));
            Assert.Equal(System.Net.Dns.GetHostName(), Crestron.SimplSharp.Dns.GetHostName());
        }
    }
}
