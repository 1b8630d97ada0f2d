/*
 * Sends thread-pool calls either to the .NET ThreadPool or to a SmartThreadPool; the choice is
 * made once, in the static constructor, based on the platform. Four private delegate fields hold
 * the chosen implementation, and every public method forwards to them, so callers never see which
 * pool is active. On platforms other than Windows CE or PC, the pool comes from
 * Crestron.Infrastructure.ThreadPool.Instance. If getting or casting that instance throws, the
 * class builds its own pool instead. IncrementThreadPool and DecrementThreadPool read the current
 * maximum and write it back one higher or one lower.
 */
using Amib.Threading;
using Crestron.Infrastructure;
using System.Threading;

namespace Crestron.SimplSharp 
{
    internal static class CrestronThreadPool
    {
        private delegate void GetMaxThreadsDelegate(out int workerThreads, out int completionPortThreads);
        private delegate bool QueueUserWorkItemDelegate(WaitCallback callBack);
        private delegate bool QueueUserWorkItemWithStateDelegate(WaitCallback callBack, object state);
        private delegate bool SetMaxThreadsDelegate(int workerThreads, int completionPortThreads);

        private static GetMaxThreadsDelegate _GetMaxThreads;
        private static QueueUserWorkItemDelegate _QueueUserWorkItem;
        private static QueueUserWorkItemWithStateDelegate _QueueUserWorkItemWithState;
        private static SetMaxThreadsDelegate _SetMaxThreads;

        static CrestronThreadPool()
        {
            _GetMaxThreads = System.Threading.ThreadPool.GetMaxThreads;
            _QueueUserWorkItem = System.Threading.ThreadPool.QueueUserWorkItem;
            _QueueUserWorkItemWithState = System.Threading.ThreadPool.QueueUserWorkItem;
            _SetMaxThreads = System.Threading.ThreadPool.SetMaxThreads;

            // Only Windows CE and PC platforms keep the .NET ThreadPool; every other platform
            // switches to the SmartThreadPool delegates.
            bool is3Or4Series = (InitialParametersClass.IsPlatformWindowsCe() || InitialParametersClass.IsPlatformPc());
            if (!is3Or4Series)
            {
                try
                {
                    Instance = GetFirmwareInstance();
                }
                catch
                {
                    // Used when the firmware pool cannot be obtained as a SmartThreadPool; this
                    // pool runs between 2 and 252 worker threads.
                    Instance = new SmartThreadPool(new STPStartInfo { MinWorkerThreads = 2, MaxWorkerThreads = 252, ShowExtraDevelopmentEnabled = false});
                }
                
                _GetMaxThreads = SmartThreadGetMaxThreads;
                _QueueUserWorkItem = SmartThreadQueueWorkItem;
                _QueueUserWorkItemWithState = SmartThreadQueueWorkItem;
                _SetMaxThreads = SmartThreadSetMaxThreads;
            }
            else
            {
                _GetMaxThreads = System.Threading.ThreadPool.GetMaxThreads;
                _QueueUserWorkItem = System.Threading.ThreadPool.QueueUserWorkItem;
                _QueueUserWorkItemWithState = System.Threading.ThreadPool.QueueUserWorkItem;
                _SetMaxThreads = System.Threading.ThreadPool.SetMaxThreads;
            }
        }

        private static SmartThreadPool Instance { get; set; }

        private static SmartThreadPool GetFirmwareInstance()
        {
            return (SmartThreadPool)Crestron.Infrastructure.ThreadPool.Instance;
        }

        /// <summary>
        /// SmartThreadPool work items return a value, so the WaitCallback is wrapped in a function
        /// that returns null. The queued work item is discarded and true is returned whatever
        /// happens.
        /// </summary>
        private static bool SmartThreadQueueWorkItem(WaitCallback callback)
        {
            // Passing null as state means the callback receives null, which matches
            // ThreadPool.QueueUserWorkItem without state.
            Instance.QueueWorkItem(o =>
            {
                callback(o);
                return null;
            },
            null);

            return true;
        }

        private static bool SmartThreadQueueWorkItem(WaitCallback callback, object state)
        {
            Instance.QueueWorkItem(o =>
            {
                callback(o);
                return null;
            },
                state);

            return true;
        }

        private static void SmartThreadGetMaxThreads(out int workerThreads, out int completionPortThreads)
        {
            // SmartThreadPool has a single thread limit, so MaxThreads is reported for both
            // outputs.
            workerThreads = Instance.MaxThreads;
            completionPortThreads = workerThreads;
        }

        /// <summary>
        /// completionPortThreads is ignored here. Any exception thrown while setting MaxThreads
        /// turns into a false result.
        /// </summary>
        private static bool SmartThreadSetMaxThreads(int workerThreads, int completionPortThreads)
        {
            try
            {
                Instance.MaxThreads = workerThreads;
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static void GetMaxThreads(out int workerThreads, out int completionPortThreads)
        {
            _GetMaxThreads(out workerThreads, out completionPortThreads);
        }

        public static bool QueueUserWorkItem(WaitCallback callBack)
        {
            return _QueueUserWorkItem(callBack);
        }

        public static bool QueueUserWorkItem(WaitCallback callBack, object state)
        {
            return _QueueUserWorkItemWithState(callBack, state);
        }

        public static void IncrementThreadPool()
        {
            int workerCount;
            int completionPortCount;

            // For example, a maximum of 25 workers becomes 26. The completion-port value is passed
            // back unchanged, and the SmartThreadPool path ignores it anyway.
            _GetMaxThreads(out workerCount, out completionPortCount);

            _SetMaxThreads(workerCount + 1, completionPortCount);
        }

        public static void DecrementThreadPool()
        {
            int workerCount;
            int completionPortCount;

            _GetMaxThreads(out workerCount, out completionPortCount);

            // The result of SetMaxThreads is not checked, so a rejected value, such as one below
            // the pool's minimum, fails without notice.
            _SetMaxThreads(workerCount - 1, completionPortCount);
        }

        public static bool SetMaxThreads(int workerThreads, int completionPortThreads)
        {
            return _SetMaxThreads(workerThreads, completionPortThreads);
        }
    }
}
