using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Text;

namespace SymeLor.GeoMarketing.Shared
{
    public static class PrioritizableThreadPool
    {
        public delegate void AbortDelegate();

        static PrioritizableThreadPool()
        {
            // Determine core count
            _coreCount = Environment.ProcessorCount;
            // Treats the affinity mask as bits; when it is zero every core reported by
            // ProcessorCount is used as the worker limit.
            ulong processorAffinity = unchecked((ulong)(long)Process.GetCurrentProcess().ProcessorAffinity);
            if (processorAffinity != 0)
            {
                // Only count allowed cores...
                for (int i = _coreCount - 1; i >= 0; i--)
                {
                    // Only the low ProcessorCount bits are checked, so a core allowed above that
                    // range never adds to the count.
                    if (((processorAffinity >> i) & 1) == 0)
                        _coreCount--;
                }
            }

            // Create stuff
            _threads = new List<Thread>();
            // The queue dequeues the greatest ItemPriority first, so a higher Priority value runs
            // sooner and ties go to the older timestamp.
            _itemQueue = new PriorityQueue<ItemPriority, KeyValuePair<WaitCallback, object>>(false);
            _nextTimestamp = 0;
            _lockObject = new object();

            // Start watch dog
            Thread watchDog = new Thread(WatchLoop)
            {
                Name = "PrioritizableThreadPool watchdog",
                IsBackground = true,
            };
            watchDog.Start();

            // Idle threads
            _idleThreads = 0;
            _abortHandlers = new Dictionary<ulong, AbortDelegate>();
            _removalCallbacks = new Dictionary<ulong, AbortDelegate>();
            _runningItems = new Dictionary<ulong, AbortDelegate>();
            _tags = new Dictionary<ulong, object>();
            _childList = new List<KeyValuePair<ulong, ulong>>();
            _priorities = new Dictionary<ulong, int>();
            _cancelledItems = new Dictionary<ulong, bool>();
        }

        /// <summary>
        /// Orders work items by Priority, then by Timestamp in reverse, so that among equal
        /// priorities the earliest queued item compares greatest.
        /// </summary>
        private struct ItemPriority : IComparable<ItemPriority>
        {
            public int Priority;
            public ulong Timestamp;

            public ItemPriority(int prio, ulong timestamp)
            {
                Priority = prio;
                Timestamp = timestamp;
            }

            public int CompareTo(ItemPriority other)
            {
                if (Priority != other.Priority)
                    return Priority.CompareTo(other.Priority);

                // Note that comparison goes the other way round!  Timestamps are UINT64.
                return other.Timestamp.CompareTo(Timestamp);
            }
        }

        private static int _coreCount;
        private static List<Thread> _threads;
        private static PriorityQueue<ItemPriority, KeyValuePair<WaitCallback, object>> _itemQueue;
        private static ulong _nextTimestamp;
        // Never lock anything that's publicly visible.
        private static object _lockObject;
        private static int _idleThreads;
        // Maps item-IDs to the abort delegate registered for that item.
        // Note that this does NOT include the values for running tasks; it only contains the values for
        // the tasks still sitting in _itemQueue.  For running tasks, the corresponding Dictionary is _runningItems.
        private static Dictionary<ulong, AbortDelegate> _abortHandlers;
        // Dictionary that maps item-IDs to the callback that is invoked when the item is removed from the queue
        // before it was run.
        private static Dictionary<ulong, AbortDelegate> _removalCallbacks;
        // A dictionary that maps the item-IDs of running tasks to their abort delegates.  The value is null
        // if no abort delegate has been registered for the running task.
        private static Dictionary<ulong, AbortDelegate> _runningItems;
        // A dictionary that stores tags that users can set by item-ID.  This exists so that they can do this without
        // exploding when called from the main thread or another job.
        private static Dictionary<ulong, object> _tags;
        // A generic list of parent-child relationships; key is the parent, value is the child!  This is not used by
        // the thread-pool itself but gives people the ability to do multi-thread debugging if they need to
        private static List<KeyValuePair<ulong, ulong>> _childList;
        // The priorities of run tasks
        private static Dictionary<ulong, int> _priorities;
        // Table that lists running tasks that were cancelled
        private static Dictionary<ulong, bool> _cancelledItems;

        public static ulong QueueUserWorkItem(WaitCallback callBack, AbortDelegate removalCallback)
        {
            return QueueUserWorkItem(callBack, null, CurrentDefaultPriority, removalCallback);
        }

        public static ulong QueueUserWorkItem(WaitCallback callBack, object state, AbortDelegate removalCallback)
        {
            return QueueUserWorkItem(callBack, state, CurrentDefaultPriority, removalCallback);
        }

        public static ulong QueueUserWorkItem(WaitCallback callBack, int priority, AbortDelegate removalCallback)
        {
            return QueueUserWorkItem(callBack, null, priority, removalCallback);
        }

        public static ulong QueueUserWorkItem(WaitCallback callBack, object state, int priority, AbortDelegate removalCallback)
        {
            ThreadSync.Enter(_lockObject);
            try
            {
                // The timestamp doubles as the public item ID; IDs start at 0 and never repeat
                // within the process, which CancelUserWorkItem relies on to reject IDs not yet
                // handed out.
                ulong id = _nextTimestamp++;
                _itemQueue.Enqueue(new ItemPriority(priority, id), new KeyValuePair<WaitCallback, object>(callBack, state));
                if (removalCallback != null)
                    _removalCallbacks[id] = removalCallback;

                // Spawn a new thread if we're below the limit and all threads are busy
                if (_threads.Count < _coreCount && _idleThreads == 0)
                    SpawnThread();

                // If we're on the pool, add the parent-child
                // relationship now for debug purposes
                if (OnPool)
                    _childList.Add(new KeyValuePair<ulong, ulong>(MyID, id));

                // Wake up waiting threads
                ThreadSync.PulseAll(_lockObject);

                return id;
            }
            finally
            {
                ThreadSync.Exit(_lockObject);
            }
        }

        public static bool CancelUserWorkItem(ulong itemID)
        {
            ThreadSync.Enter(_lockObject);
            try
            {
                // Forget about it if the ID was never handed out
                if (itemID >= _nextTimestamp)
                    return false;

                // Is this item running?
                if (_runningItems.ContainsKey(itemID))
                {
                    // Yes - and since we've aborted it, fetch what to do
                    // when we signal the subquery to stop
                    _cancelledItems[itemID] = true;
                    // A running item cannot be pulled from the queue; only its abort delegates can
                    // ask it to stop, and without one the call returns false even though it is
                    // marked cancelled.
                    AbortDelegate abortDel = _runningItems[itemID];
                    if (abortDel != null)
                    {
                        // Call outside of the thread sync lock so users can abort other tasks
                        ThreadSync.Exit(_lockObject);
                        try
                        {
                            // The lock is released here, so other threads may change the tables
                            // before it is taken back; nothing read earlier is reused after this
                            // call.
                            abortDel();
                        }
                        finally
                        {
                            ThreadSync.Enter(_lockObject);
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                // Remove any existing entry from the queue, can't use
                // ItemPriority since we don't know what the priority here is
                bool removed = false;
                // The queue is keyed by priority plus timestamp, so removal has to scan for the
                // timestamp alone.
                _itemQueue.RemoveIf(delegate(KeyValuePair<ItemPriority, KeyValuePair<WaitCallback, object>> item) { bool w = (item.Key.Timestamp == itemID); removed |= w; return w; });

                // Did we remove something?
                if (removed)
                {
                    // Call the remove callback if one exists, outside
                    // of the sync lock in case they do something involving
                    // us in the callback (cancel another task, queue up
                    // work, etc.)
                    if (_removalCallbacks.ContainsKey(itemID))
                    {
                        AbortDelegate removeDel = _removalCallbacks[itemID];
                        ThreadSync.Exit(_lockObject);
                        try
                        {
                            removeDel();
                        }
                        finally
                        {
                            ThreadSync.Enter(_lockObject);
                        }
                    }

                    // Entries are removed even when no removal callback existed, so a cancelled
                    // item leaves no abort handler behind.
                    _removalCallbacks.Remove(itemID);
                    _abortHandlers.Remove(itemID);
                }

                return removed;
            }
            finally
            {
                ThreadSync.Exit(_lockObject);
            }
        }

        public static bool IsCancelled
        {
            get
            {
                ThreadSync.Enter(_lockObject);
                try
                {
                    // Check if we're running; if not, return false
                    if (!OnPool)
                        return false;
                    // A job sees only its own cancellation; the flag is set by CancelUserWorkItem
                    // and cleared when the job finishes.
                    return _cancelledItems.ContainsKey(_myID);
                }
                finally
                {
                    ThreadSync.Exit(_lockObject);
                }
            }
        }

        /// <summary>
        /// Delegates are combined, so every registered abort delegate runs on cancellation. For an
        /// ID that is neither running nor queued, the delegate is dropped without error.
        /// </summary>
        public static void RegisterAbortDelegate(ulong itemID, AbortDelegate del)
        {
            ThreadSync.Enter(_lockObject);
            try
            {
                // Is this task running?
                if (_runningItems.ContainsKey(itemID))
                {
                    // Yes, chain the delegate
                    AbortDelegate abt = _runningItems[itemID];
                    if (abt == null)
                    {
                        // No one had registered a delegate before...
                        _runningItems[itemID] = del;
                    }
                    else
                    {
                        // People registered delegates before, attach the user's one
                        abt += del;
                        _runningItems[itemID] = abt;
                    }
                }
                else
                {
                    // Still queued?
                    if (_abortHandlers.ContainsKey(itemID) || _itemQueue.Contains(item => item.Key.Timestamp == itemID))
                    {
                        if (_abortHandlers.ContainsKey(itemID))
                        {
                            // Add
                            AbortDelegate abt = _abortHandlers[itemID];
                            abt += del;
                            _abortHandlers[itemID] = abt;
                        }
                        else
                        {
                            // Cool - just use what was passed
                            _abortHandlers[itemID] = del;
                        }
                    }
                }
            }
            finally
            {
                ThreadSync.Exit(_lockObject);
            }
        }

        /// <summary>
        /// Only takes effect while the item is still queued; registering for a running or finished
        /// item does nothing. A second registration replaces the first.
        /// </summary>
        public static void RegisterRemovalCallback(ulong itemID, AbortDelegate del)
        {
            ThreadSync.Enter(_lockObject);
            try
            {
                // Is this task queued yet?
                if (_itemQueue.Contains(item => item.Key.Timestamp == itemID))
                    _removalCallbacks[itemID] = del;
            }
            finally
            {
                ThreadSync.Exit(_lockObject);
            }
        }

        /// <summary>
        /// Runs every 200 ms for the life of the process. It adds a worker when the queue is
        /// non-empty, no thread is idle, and fewer threads than allowed cores are in the Running
        /// state, which covers workers that are blocked inside their jobs.
        /// </summary>
        private static void WatchLoop()
        {
            while (true)
            {
                Thread.Sleep(200);
                ThreadSync.Enter(_lockObject);
                try
                {
                    // Nothing running or queued: forget the parent-child relationships
                    if (_runningItems.Count == 0 && _itemQueue.Count == 0)
                        _childList.Clear();

                    // If all threads are busy and we could add a new one, watch the queue,
                    // otherwise, there isn't anything we can do

                    if (_idleThreads == 0 && _itemQueue.Count > 0)
                    {
                        int count = 0;
                        foreach (Thread candidate in _threads)
                        {
                            if ((candidate.ThreadState & ~System.Threading.ThreadState.Background) == System.Threading.ThreadState.Running)
                                count++;
                        }
                        // This check counts only Running threads, so the total thread count can go
                        // beyond the core count.
                        if (count < _coreCount)
                            SpawnThread();
                    }
                }
                finally
                {
                    ThreadSync.Exit(_lockObject);
                }
            }
        }

        private static void SpawnThread()
        {
            // Spawn a new worker thread
            Thread newBegin = new Thread(WorkLoop);
            newBegin.Name = "PrioritizableThreadPool worker";
            newBegin.IsBackground = true;
            newBegin.Priority = ThreadPriority.BelowNormal;
            newBegin.Start();
            _threads.Add(newBegin);
        }

        [ThreadStatic]
        private static ulong _myID;

        // Maps managed thread IDs to the new ulong ID scheme
        private static Dictionary<int, ulong> _threadIds = new Dictionary<int, ulong>();

        /// <summary>
        /// Holds the pool lock except while a job runs. The thread exits only when the queue is
        /// empty and at least as many threads as allowed cores are idle.
        /// </summary>
        private static void WorkLoop()
        {
            ThreadSync.Enter(_lockObject);
            try
            {
                while (true)
                {
                    // If there are no queue events, we're all done; otherwise, it's simple - ish
                    int priority;
                    WaitCallback waitCallback;
                    object state;
                    ulong timestamp;
                    if (_itemQueue.Count > 0)
                    {
                        KeyValuePair<ItemPriority, KeyValuePair<WaitCallback, object>> newItem = _itemQueue.Dequeue();
                        priority = newItem.Key.Priority;
                        timestamp = newItem.Key.Timestamp;
                        KeyValuePair<WaitCallback, object> pair = newItem.Value;
                        waitCallback = pair.Key;
                        state = newItem.Value.Value;
                        // Once dequeued the item can no longer be removed, so its removal callback
                        // is dropped.
                        _removalCallbacks.Remove(timestamp);
                    }
                    else
                    {
                        // If we have too many idle threads, kill us
                        if (_idleThreads >= _coreCount)
                        {
                            _threads.Remove(Thread.CurrentThread);
                            break; // Exit the loop
                        }
                        else
                        {
                            // Go wait for a pulse
                            Interlocked.Increment(ref _idleThreads);
                            ThreadSync.Wait(_lockObject);
                            Interlocked.Decrement(ref _idleThreads);
                            continue;
                        }
                    }

                    // Does this item have an abort handler?  These let the user code
                    // mark the item as being aborted...
                    if (_abortHandlers.ContainsKey(timestamp))
                    {
                        // The queued abort handlers move to _runningItems so that
                        // CancelUserWorkItem can reach them while the job runs.
                        _runningItems[timestamp] = _abortHandlers[timestamp];
                        _abortHandlers.Remove(timestamp);
                    }
                    else
                    {
                        _runningItems[timestamp] = null;
                    }

                    // Run...
                    _priorities[timestamp] = priority;
                    // _myID is thread-static, so MyID and IsCancelled inside the callback refer to
                    // this item.
                    _myID = timestamp;
                    _threadIds[Thread.CurrentThread.ManagedThreadId] = _myID;
                    ThreadSync.Exit(_lockObject);
                    try
                    {
                        Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                        waitCallback(state);
                        // Counts this thread as idle as soon as its job ends, whether it returns
                        // or throws, and the decrement below undoes it after cleanup. Exceptions
                        // from jobs are swallowed so the worker keeps running.
                        Interlocked.Increment(ref _idleThreads);
                        Thread.CurrentThread.Priority = ThreadPriority.Normal;
                    }
                    catch
                    {
                        Interlocked.Increment(ref _idleThreads);
                    }
                    finally
                    {
                        ThreadSync.Enter(_lockObject);
                    }

                    // Remove extra stuff
                    _runningItems.Remove(timestamp);
                    _threadIds.Remove(Thread.CurrentThread.ManagedThreadId);
                    _cancelledItems.Remove(timestamp);
                    _tags.Remove(timestamp);
                    _priorities.Remove(timestamp);
                    _myID = 0;
                    // Wakes waiting workers and any Join callers, since the item has now left
                    // _runningItems.
                    ThreadSync.PulseAll(_lockObject);
                    Interlocked.Decrement(ref _idleThreads);
                }
            }
            finally
            {
                ThreadSync.Exit(_lockObject);
            }
        }

        public static bool OnPool
        {
            // True for any thread started as a worker that has not yet exited, whether or not it
            // is running a job.
            get { return _threads.Contains(Thread.CurrentThread); }
        }

        public static ulong MyID
        {
            get { return _myID; }
        }

        private static int CurrentDefaultPriority
        {
            get
            {
                ThreadSync.Enter(_lockObject);
                try
                {
                    if (OnPool)
                    {
                        ulong myID = MyID;
                        if (_priorities.ContainsKey(myID))
                            return _priorities[myID];
                    }

                    // No work item running, or main thread or something, use the default priority
                    return 100;
                }
                finally
                {
                    ThreadSync.Exit(_lockObject);
                }
            }
        }

        public static void SetTag(ulong taskId, object tag)
        {
            // Set some tags
            ThreadSync.Enter(_lockObject);
            try
            {
                // Setting a null tag removes the entry. Tags are also cleared when the job
                // finishes.
                if (tag == null)
                    _tags.Remove(taskId);
                else
                    _tags[taskId] = tag;
            }
            finally
            {
                ThreadSync.Exit(_lockObject);
            }
        }

        public static object GetTag(ulong taskId)
        {
            // Get a tag for a certain task
            ThreadSync.Enter(_lockObject);
            try
            {
                if (_tags.ContainsKey(taskId))
                    return _tags[taskId];
                return null;
            }
            finally
            {
                ThreadSync.Exit(_lockObject);
            }
        }

        public static IEnumerable<KeyValuePair<ulong, object>> Tags
        {
            // Tags
            get
            {
                // The lock is held while the caller enumerates, and it is released only when
                // enumeration completes or the enumerator is disposed.
                ThreadSync.Enter(_lockObject);
                try
                {
                    foreach (KeyValuePair<ulong, object> kvp in _tags)
                        yield return kvp;
                }
                finally
                {
                    ThreadSync.Exit(_lockObject);
                }
            }
        }

        public static IEnumerable<ulong> GetChildTasks(ulong parentTask)
        {
            ThreadSync.Enter(_lockObject);
            try
            {
                // Add them all...
                List<ulong> ret = new List<ulong>();
                foreach (KeyValuePair<ulong, ulong> kvp in _childList)
                {
                    if (kvp.Key == parentTask)
                        ret.Add(kvp.Value);
                }
                return ret;
            }
            finally
            {
                ThreadSync.Exit(_lockObject);
            }
        }

        public static ulong GetParentTask(ulong childTask)
        {
            ThreadSync.Enter(_lockObject);
            try
            {
                foreach (KeyValuePair<ulong, ulong> kvp in _childList)
                {
                    if (kvp.Value == childTask)
                        return kvp.Key;
                }
                // ulong.MaxValue means no parent is known, because 0 is a valid item ID.
                return ulong.MaxValue;
            }
            finally
            {
                ThreadSync.Exit(_lockObject);
            }
        }

        public static IEnumerable<KeyValuePair<ulong, int>> GetRunningChildTasks(ulong parentTask)
        {
            ThreadSync.Enter(_lockObject);
            try
            {
                // Add them all
                List<KeyValuePair<ulong, int>> ret = new List<KeyValuePair<ulong, int>>();
                foreach (KeyValuePair<int, ulong> child in _threadIds)
                {
                    // Pairs each running child ID with its managed thread ID.
                    if (_childList.Contains(new KeyValuePair<ulong, ulong>(parentTask, child.Value)))
                        ret.Add(new KeyValuePair<ulong, int>(child.Value, child.Key));
                }
                return ret;
            }
            finally
            {
                ThreadSync.Exit(_lockObject);
            }
        }

        public static void Join(ulong taskId)
        {
            ThreadSync.Enter(_lockObject);
            try
            {
                // The 500 ms timeout re-checks periodically in case a pulse is missed; the loop
                // returns at once for an ID that is not running.
                while (_runningItems.ContainsKey(taskId))
                    ThreadSync.Wait(_lockObject, 500);
            }
            finally
            {
                ThreadSync.Exit(_lockObject);
            }
        }

        public static string GetGlobalStackTrace()
        {
            StringBuilder output = new StringBuilder();
            ThreadSync.Enter(_lockObject);
            try
            {
                output.AppendLine(GetStackTrace(Thread.CurrentThread));
                foreach (Thread worker in _threads)
                {
                    if (worker != Thread.CurrentThread)
                    {
                        output.AppendLine();
                        output.AppendLine();
                        output.AppendLine(GetStackTrace(worker));
                    }
                }
            }
            finally
            {
                ThreadSync.Exit(_lockObject);
            }
            return output.ToString();
        }

        /// <summary>
        /// Reads the pool tables without taking the lock, so the caller must already hold it.
        /// Threads other than the current one are suspended while their stack is read.
        /// </summary>
        private static string GetStackTrace(Thread thread)
        {
            // Are we getting the current thread or another thread?
            bool isMe = (thread == Thread.CurrentThread);
            bool onPool = false;
            ulong pid = 0;
            List<ulong> children = new List<ulong>();

            // Get task and child IDs
            if (_threads.Contains(thread))
            {
                onPool = true;
                if (_threadIds.ContainsKey(thread.ManagedThreadId))
                {
                    pid = _threadIds[thread.ManagedThreadId];
                    foreach (KeyValuePair<ulong, ulong> kvp in _childList)
                    {
                        if (kvp.Key == pid)
                            children.Add(kvp.Value);
                    }
                }
            }

            // Hit with a sledgehammer
            if (!isMe)
                thread.Suspend();

            // Get stack trace
            string stackTrace;
            try
            {
                stackTrace = new System.Diagnostics.StackTrace(thread, true).ToString();
            }
            finally
            {
                // Restart
                if (!isMe)
                    thread.Resume();
            }

            // Now output
            StringBuilder output = new StringBuilder();
            output.Append("Stacktrace for managed thread " + thread.ManagedThreadId);
            if (thread.Name != null)
                output.Append(" [" + thread.Name + "]");
            if (isMe)
            {
                output.Append(" (current thread)");
            }
            if (onPool)
            {
                output.AppendLine(" (PTP pool thread, current task ID " + pid + ")");
                if (children.Count > 0)
                {
                    output.Append("Child tasks:");
                    foreach (ulong child in children)
                    {
                        output.Append("  " + child);
                    }
                    output.AppendLine();
                }
            }
            else
            {
                output.AppendLine();
            }
            output.AppendLine();
            output.AppendLine(stackTrace);
            return output.ToString();
        }
    }
}
