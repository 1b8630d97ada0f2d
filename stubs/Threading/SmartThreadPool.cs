/*
 * Stand-in for the SmartThreadPool library and the firmware's shared instance of it: runs queued
 * work items in order on up to MaxThreads threads of its own.
 */
using System.Collections.Generic;
using System.Threading;

namespace Amib.Threading
{
    public delegate object WorkItemCallback(object state);

    public class STPStartInfo
    {
        public int MinWorkerThreads;
        public int MaxWorkerThreads;
        public bool ShowExtraDevelopmentEnabled;
    }

    public class SmartThreadPool
    {
        private readonly Queue<KeyValuePair<WorkItemCallback, object>> _work = new Queue<KeyValuePair<WorkItemCallback, object>>();
        private int _threads;
        private int _idle;

        public SmartThreadPool(STPStartInfo startInfo)
        {
            // MinWorkerThreads is ignored: no thread starts until work is queued, unlike the
            // library, which starts the minimum number of threads at once.
            MaxThreads = startInfo.MaxWorkerThreads;
        }

        public int MaxThreads { get; set; }

        /// <summary>Queues the work; a thread runs it as soon as one is free.</summary>
        public object QueueWorkItem(WorkItemCallback callback, object state)
        {
            lock (_work)
            {
                _work.Enqueue(new KeyValuePair<WorkItemCallback, object>(callback, state));
                if (_idle > 0)
                    Monitor.Pulse(_work);
                else if (_threads < MaxThreads)
                {
                    _threads++;
                    new Thread(Work) { IsBackground = true, Name = "SmartThreadPool" }.Start();
                }
            }
            // Always null, where the library returns an IWorkItemResult for the queued item.
            return null;
        }

        private void Work()
        {
            while (true)
            {
                KeyValuePair<WorkItemCallback, object> item;
                lock (_work)
                {
                    while (_work.Count == 0)
                    {
                        _idle++;
                        bool woken = Monitor.Wait(_work, 10000);
                        _idle--;
                        if (!woken && _work.Count == 0)
                        {
                            _threads--;
                            return;
                        }
                    }
                    item = _work.Dequeue();
                }
                try
                {
                    item.Key(item.Value);
                }
                catch (System.Exception e)
                {
                    Crestron.Infrastructure.Logger.Exception("SmartThreadPool work item:", e);
                }
            }
        }
    }
}

namespace Crestron.Infrastructure
{
    public static class ThreadPool
    {
        public static readonly object Instance = new Amib.Threading.SmartThreadPool(new Amib.Threading.STPStartInfo { MinWorkerThreads = 2, MaxWorkerThreads = 252 });
    }
}
