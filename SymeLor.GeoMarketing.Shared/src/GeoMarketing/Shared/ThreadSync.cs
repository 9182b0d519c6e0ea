/*
 * Provides lock, wait and event helpers that, on one thread (the first STA thread seen), poll with
 * Thread.Yield instead of blocking, and on every other thread pass straight to Monitor or the wait
 * handle. A main-thread wait publishes the object it waits on in one shared field, and PulseAll
 * and the Set overloads clear that field to release it. A direct Monitor.PulseAll or handle Set
 * does not clear the field, so it never wakes a polling main thread. Wait must be called while
 * holding the lock taken by Enter, and it holds that lock again on return.
 */
using System;
using System.Threading;

namespace SymeLor.GeoMarketing.Shared
{
    // Multi-threaded programming is made a little easier with this routine.  The problem is that when
    // you have to suspend populating the UI (main thread) with data, calling lock() can cause a deadlock.
    // The fix is to just yield execution if blocking on the main thread.
    // Another issue is that the WaitHandle (event) objects have a similar problem...
    public static class ThreadSync
    {
        /// <summary>
        /// Holds the lock object or wait handle the main thread is currently polling on, or null. A
        /// non-null value keeps that loop spinning, and the single slot allows only one main-thread
        /// wait at a time.
        /// </summary>
        private static object _mainThreadWaitingOn;
        private static Thread _mainThread;

        /// <summary>
        /// The first caller found in STA apartment state becomes the main thread and stays so.
        /// Until one appears, every caller is treated as a worker and blocks normally.
        /// </summary>
        private static bool IsMainThread()
        {
            if (_mainThread == null)
            {
                // Check apartment state...
                if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
                    _mainThread = Thread.CurrentThread;
            }
            return Thread.CurrentThread == _mainThread;
        }

        public static void Enter(object obj)
        {
            // Harden against deadlock
            if (IsMainThread())
            {
                // Spins on a non-blocking attempt so the main thread never parks inside
                // Monitor.Enter.
                while (!Monitor.TryEnter(obj))
                    Thread.Yield();
            }
            else
            {
                Monitor.Enter(obj);
            }
        }

        public static bool TryEnter(object obj)
        {
            // Non-blocking on every thread, so no polling branch is needed.
            return Monitor.TryEnter(obj);
        }

        public static bool TryEnter(object obj, int milliseconds)
        {
            // Harden against deadlock
            if (IsMainThread())
            {
                DateTime start = DateTime.UtcNow;
                while (!Monitor.TryEnter(obj))
                {
                    Thread.Yield();

                    DateTime now = DateTime.UtcNow;
                    // A tick is 100 ns, so there are 10000 ticks per millisecond; for example, 250
                    // ms gives a budget of 2,500,000 ticks. Timeout.Infinite skips the check and
                    // spins until the lock is acquired.
                    if (milliseconds != Timeout.Infinite && (now - start).Ticks >= 10000L * milliseconds)
                        return false;
                }
                return true;
            }
            else
            {
                return Monitor.TryEnter(obj, milliseconds);
            }
        }

        public static void Exit(object obj)
        {
            Monitor.Exit(obj);
        }

        public static void Wait(object obj)
        {
            if (IsMainThread())
            {
                // Published before the lock is released, so a PulseAll from a thread that takes
                // the lock right after Exit finds the object and clears the field.
                _mainThreadWaitingOn = obj;
                Exit(obj);
                try
                {
                    do
                    {
                        Thread.Yield();
                    }
                    while (_mainThreadWaitingOn != null);
                }
                finally
                {
                    // Re-acquires through Enter, which spins again on the main thread, so the
                    // caller holds the lock on return even if the loop throws.
                    Enter(obj);
                }
            }
            else
            {
                Monitor.Wait(obj);
            }
        }

        public static bool Wait(object obj, int milliseconds)
        {
            if (IsMainThread())
            {
                _mainThreadWaitingOn = obj;
                Exit(obj);
                try
                {
                    DateTime start = DateTime.UtcNow;
                    bool timedOut = false;
                    for (DateTime now = DateTime.UtcNow; milliseconds == Timeout.Infinite || (now - start).Ticks < 10000L * milliseconds; now = DateTime.UtcNow)
                    {
                        Thread.Yield();
                        if (_mainThreadWaitingOn == null)
                        {
                            // Reached only when a PulseAll cleared the field, so the method
                            // returns true for a pulse and false when time ran out, as
                            // Monitor.Wait reports.
                            timedOut = true;
                            break;
                        }
                    }
                    return timedOut;
                }
                finally
                {
                    Enter(obj);
                }
            }
            else
            {
                return Monitor.Wait(obj, milliseconds);
            }
        }

        public static bool Wait(object obj, TimeSpan timeSpan)
        {
            if (IsMainThread())
            {
                _mainThreadWaitingOn = obj;
                Exit(obj);
                try
                {
                    DateTime start = DateTime.UtcNow;
                    bool timedOut = false;
                    // The infinite check comes first, so an infinite wait loops until it is
                    // pulsed.
                    for (DateTime now = DateTime.UtcNow; timeSpan == Timeout.InfiniteTimeSpan || now - start < timeSpan; now = DateTime.UtcNow)
                    {
                        Thread.Yield();
                        if (_mainThreadWaitingOn == null)
                        {
                            timedOut = true;
                            break;
                        }
                    }
                    return timedOut;
                }
                finally
                {
                    Enter(obj);
                }
            }
            else
            {
                return Monitor.Wait(obj, timeSpan);
            }
        }

        public static void PulseAll(object obj)
        {
            // Clearing the field is what releases a main thread polling in Wait; Monitor.PulseAll
            // only wakes threads blocked in Monitor.Wait.
            if (_mainThreadWaitingOn == obj)
                _mainThreadWaitingOn = null;
            Monitor.PulseAll(obj);
        }

        public static void WaitOne(EventWaitHandle ewh)
        {
            if (IsMainThread())
            {
                // This really is meant for big-ass things and is totally heinous, don't use casually!
                if (ewh.WaitOne(0))
                    return;

                _mainThreadWaitingOn = ewh;
                // The second check covers a Set that ran between the first check and the
                // assignment. That Set found the field still null and left it unchanged, so
                // without this check the loop would never end.
                if (ewh.WaitOne(0))
                {
                    _mainThreadWaitingOn = null;
                    return;
                }

                do
                {
                    Thread.Yield();
                }
                while (_mainThreadWaitingOn != null);
            }
            else
            {
                ewh.WaitOne();
            }
        }

        public static void Reset(EventWaitHandle ewh)
        {
            ewh.Reset();
        }

        public static void Set(ManualResetEvent mre)
        {
            mre.Set();
            // The event is set before the field is cleared, so a main thread released here sees it
            // signalled.
            if (_mainThreadWaitingOn == mre)
                _mainThreadWaitingOn = null;
        }

        /// <summary>
        /// When the main thread waits on this auto-reset event, the signal is handed over by
        /// clearing the field instead of setting the event, so the event stays unsignalled as if
        /// the waiter had consumed it. Otherwise the event is set for blocking waiters.
        /// </summary>
        public static void Set(AutoResetEvent are)
        {
            // Ugly...
            if (_mainThreadWaitingOn == are)
                _mainThreadWaitingOn = null;
            else
                are.Set();
        }
    }
}
