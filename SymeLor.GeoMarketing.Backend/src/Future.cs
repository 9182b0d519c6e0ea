/*
 * Runs a calculation on a PrioritizableThreadPool worker thread, handing it the transaction and
 * current user that were active when the object was created, and lets callers collect the result
 * later. The constructor raises the transaction's background level and queues the work. That level
 * is lowered again either in the worker's finally block or in the pool's removal callback. The
 * Value getter blocks on a shared ManualResetEvent. The worker, the removal callback or Cancel
 * sets that event, and any exception thrown by the calculation is rethrown to the reader.
 */
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using System;
using System.Threading;


namespace SymeLor.GeoMarketing.Backend
{
    internal class Future<T>
    {
        private FutureDelegate _delegate;
        private T _value;
        private ManualResetEvent _resetEvent;
        private Transaction _ta;
        private string _currentUser;
        private bool _done;
        private bool _cancelled;
        private Exception _backException;
        private ulong _taskId;


        public delegate T FutureDelegate(FutureCancelCallback cancelCallback);

        /// <summary>
        /// Queues the calculation with the default priority of 50.
        /// </summary>
        public Future(FutureDelegate calculation):this(calculation, 50)
        {
        }

        public Future(FutureDelegate calculation, int priority)
        {
            _delegate = calculation;
            _resetEvent = new ManualResetEvent(false);
            _ta = Backend.CurrentTransaction;
            _currentUser = MultiUserManager.GetCurrentUser();
            _done = false;
            _cancelled = false;
            
            // The level is raised before queueing so that it is already up when the worker, which
            // may start at once, lowers it in its finally block.
            if (_ta != null)
                _ta.IncreaseBackgroundTransactionLevel();
           
            _taskId = PrioritizableThreadPool.QueueUserWorkItem( DoItOnWorkerThread, priority, RemovalCallback );

            if (_ta != null)
                _ta.AddBackgroundTask(_taskId);

            // Lets the pool abort the task by calling Cancel, which releases any thread waiting in
            // Value.
            PrioritizableThreadPool.RegisterAbortDelegate(_taskId, this.Cancel);
        }

        private void RemovalCallback()
        {
            // Makes the captured transaction current only while lowering its level, then restores
            // whatever transaction this thread had.
            if (_ta != null)
            {
                Transaction t = Backend.CurrentTransaction;
                Backend.CurrentTransaction = _ta;
                _ta.DecreaseBackgroundTransactionLevel();
                Backend.CurrentTransaction = t;
            }

            ThreadSync.Set(_resetEvent);
        }

        // worker thread method
        private void DoItOnWorkerThread(object obj) // we need this param dummy to accomondate Threadpool's WaitCallback delegate
        {
            // The pooled thread takes on the creator's transaction and user, so the calculation
            // runs in the same context.
            Backend.CurrentTransaction = _ta;
            MultiUserManager.SetCurrentUser(_currentUser);
            try
            {
                T result = _delegate(new FutureCancelCallback(this.GetCancelled));
                // A result that arrives after Cancel is dropped, so Value keeps returning the
                // default of T, but _done still becomes true.
                if (!_cancelled)
                {
                    _value = result;
                }
                _done = true;
            }
            catch (Exception bE)
            {
                // _done stays false here; the stored exception is rethrown by Value.
                _backException = bE;
            }
            finally
            {
                if (_ta != null)
                {
                    _ta.DecreaseBackgroundTransactionLevel();
                }
                // Clears the transaction so the pooled thread does not keep it for later work
                // items.
                Backend.CurrentTransaction = null;
                ThreadSync.Set(_resetEvent);
            }
        }

        public bool IsAvailable
        {
            get
            {
                return _done;
            }
        }

        public void Cancel()
        {
            _cancelled = true;
            ThreadSync.Set(_resetEvent);
        }

        private bool GetCancelled()
        {
            return _cancelled;
        }

        public T Value
        {
            get
            {
                // Returns at once if the event is already set; after Cancel this can happen before
                // any result has been stored.
                ThreadSync.WaitOne(_resetEvent);
                if (_backException != null)
                    throw new Exception(_backException.Message, _backException);

                return _value;
            }
        }

        public ulong TaskId
        {
            get
            {
                return _taskId;
            }
        }
    }
}
