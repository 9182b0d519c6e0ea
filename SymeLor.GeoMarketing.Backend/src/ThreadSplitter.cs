using System;
using System.Collections.Generic;
using System.Threading;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Runs parts of a job on pooled threads while the calling thread waits, executes callbacks
	/// marshalled back to it, and rethrows the first exception recorded.
	/// </summary>
	public class ThreadSplitter
	{
		public struct PartialJob
		{
			public WaitCallback Method;
			public object State;

			public PartialJob( WaitCallback method, object state )
			{
				Method = method;
				State = state;
			}
		}

		Transaction _ta;
		String _currentUser;
		Queue<PartialJob> _mainThreadQueue;
		Int32 _pendingJobs;
		AutoResetEvent _waitHandle;
		Boolean _runSynchronous;
		Exception _exception;

		public ThreadSplitter()
		{
			_ta = null;
			_mainThreadQueue = new Queue<PartialJob>();
		}

		public void SplitJob( PartialJob[] jobs )
		{
			SplitJob( jobs, null, null, null );
		}

		public void SplitJob( PartialJob[] jobs, String progressText, Progress outerProgress, IBackend be )
		{
			// just do it if there's only one job
			if ( jobs.Length == 1 )
			{
				// Marks the splitter synchronous so MarshalToMainThread runs callbacks directly in
				// place of queueing them.
				this._runSynchronous = true;
				jobs[0].Method( jobs[0].State );
				return;
			}

			EventProgressParam prg = null;
			Progress progress;
			if ( progressText != null )
			{
				// creating the progress object has to occur in the current thread because it's necessary further down there
				// to use the BlockProgress method (bug in Win Forms control?)
				if ( outerProgress != null )
				{
					progress = outerProgress.CreateChild( progressText, 0, jobs.Length );
					prg = be.CreateProgress( progress );
				}
				else
				{
					progress = new Progress( progressText, 0, jobs.Length, 0, false );
					prg = be.CreateProgress( progress );
				}
			}

			// make the _runSynchronous check happen twice to suppress warning C0162 in the release compile
			_runSynchronous = false;
			if ( _runSynchronous )
			{
				// if we don't split jobs, run them in the current thread
				foreach ( PartialJob job in jobs )
					job.Method( job.State );

				return;
			}

			// at least notify the progress form of the fact that we're using a splitter ...
			if ( prg == null )
				SetSplitterForProgress();
			else
				prg.FireStart();

			try
			{
				_waitHandle = new AutoResetEvent( false );
				_ta = Backend.CurrentTransaction;
				_currentUser = MultiUserManager.GetCurrentUser();

				foreach ( PartialJob job in jobs )
				{
					// allow the exceptions to propagate back to the main thread
					Interlocked.Increment( ref _pendingJobs );
					if ( _ta != null )
						_ta.IncreaseBackgroundTransactionLevel();

					UInt64 handle = PrioritizableThreadPool.QueueUserWorkItem( JobWrapper, job, RemovalCallback );
					if ( _ta != null )
						_ta.AddBackgroundTask( handle );
				}

				// Each completion or marshalled job sets the event; an AutoResetEvent may merge
				// several signals, so the queue is drained fully on each wakeup.
				while ( !_pendingJobs.Equals( 0 ) )
				{
					// wait for a piece of work we've to execute in the main thread
					ThreadSync.WaitOne( _waitHandle );
					if ( prg != null )
						prg.FireStep( jobs.Length - _pendingJobs );

					PartialJob job;
					while ( true )
					{
						ThreadSync.Enter( _mainThreadQueue );
						try
						{
							if ( _mainThreadQueue.Count == 0 )
								break;

							job = _mainThreadQueue.Dequeue();
						}
						finally
						{
							ThreadSync.Exit( _mainThreadQueue );
						}

						// The job runs outside the queue lock so it can marshal further work
						// without deadlocking.
						job.Method( job.State );
					}
				}
			}
			finally
			{
				if ( prg == null )
					RemoveSplitterFromProgress();
				else
					prg.FireReset();
			}

			// clean up queue
			while ( _mainThreadQueue.Count > 0 )
			{
				PartialJob job = _mainThreadQueue.Dequeue();
				job.Method( job.State );
			}

			// propagate exceptions
			if ( _exception != null )
				throw new Exception( _exception.Message, _exception );
		}

		private void SetSplitterForProgress()
		{
			ProgressUserObject obj = ( ProgressUserObject )MultiUserManager.GetUserObject( -1, "PROGRESS" );
			if ( obj == null )
			{
				obj = new ProgressUserObject();
				MultiUserManager.SetUserObject( -1, "PROGRESS", obj );
			}

			// Only the outermost splitter is registered; nested ones leave the entry alone.
			if ( obj.ThreadSplitter == null )
			{
				obj.ThreadSplitter = this;
				obj.MainThread = Thread.CurrentThread;
			}
		}

		private void RemoveSplitterFromProgress()
		{
			ProgressUserObject obj = ( ProgressUserObject )MultiUserManager.GetUserObject( -1, "PROGRESS" );
			if ( obj == null )
				return;

			// Only the splitter that registered itself removes the entry.
			if ( obj.ThreadSplitter != this )
				return;

			obj.ThreadSplitter = null;
			obj.MainThread = null;
		}

		/// <summary>
		/// Blocks the worker until the calling thread has run the callback; calling this from the
		/// calling thread itself never returns.
		/// </summary>
		public void MarshalToMainThreadAndBlock( WaitCallback callback )
		{
			AutoResetEvent blockHandle = new AutoResetEvent( false );
			PartialJob wrapper = new PartialJob(
				delegate( object state )
				{
					callback( state );
					ThreadSync.Set( blockHandle );
				}, null );

			MarshalToMainThread( wrapper );
			ThreadSync.WaitOne( blockHandle );
			blockHandle.Close();
		}

		public void MarshalToMainThread( PartialJob job )
		{
			if ( _runSynchronous )
			{
				job.Method( job.State );
				return;
			}

			ThreadSync.Enter( _mainThreadQueue );
			try
			{
				_mainThreadQueue.Enqueue( job );
			}
			finally
			{
				ThreadSync.Exit( _mainThreadQueue );
			}

			ThreadSync.Set( _waitHandle );
		}

		/// <summary>
		/// Runs when a queued job is removed unexecuted, so the pending count and transaction level
		/// still balance.
		/// </summary>
		private void RemovalCallback()
		{
			if ( _ta != null )
			{
				Transaction oldTa = Backend.CurrentTransaction;
				Backend.CurrentTransaction = _ta;

				_ta.DecreaseBackgroundTransactionLevel();
				Backend.CurrentTransaction = oldTa;
			}

			Interlocked.Decrement( ref _pendingJobs );
			ThreadSync.Set( _waitHandle );
		}

		private void JobWrapper( Object state )
		{
			PartialJob job = ( PartialJob )state;

			try
			{
				try
				{
					// After a failure, remaining jobs are skipped but still counted down in the
					// finally below.
					if ( _exception != null )
						return;

					// prepare environment
					Backend.CurrentTransaction = _ta;
					MultiUserManager.SetCurrentUser( _currentUser );

					// do the actual work
					job.Method( job.State );
				}
				catch ( Exception ex )
				{
					// Only the first failure is kept; later ones are dropped.
					Interlocked.CompareExchange( ref _exception, ex, null );
				}
				finally
				{
					// clean up environment
					if ( _ta != null )
						_ta.DecreaseBackgroundTransactionLevel();

					Backend.CurrentTransaction = null;
				}
			}
			finally
			{
				Interlocked.Decrement( ref _pendingJobs );
				ThreadSync.Set( _waitHandle );
			}
		}
	}
}
