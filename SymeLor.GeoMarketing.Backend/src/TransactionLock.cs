using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Reader/writer lock held by transactions rather than threads. Writing transactions take an
	/// upgradable read instead of a plain read, and at most one upgradable holder exists at a time.
	/// </summary>
	public class TransactionLock
	{
		private String _name;
		private ProjectMember _owner;
		
		// _lockObject guards access to all fields
		Object _lockObject = new Object();

		// writing always has priority over reading
		private Transaction _activeWriter;

		// are there readers who still need to upgrade their locks to writing status?
		private Int32 _pendingWriteLocks;

		// active readers; the mapped value is not used
		private Dictionary<Transaction, Boolean> _activeReaders = new Dictionary<Transaction, Boolean>();

		// The one reader that has been granted an upgradable read lock but has not yet converted it into a writing transaction
		// This transaction is not considered in the collection of readers. However, we have to remember it exists 
		// because no other readers are allowed to be granted an upgradable read lock.
		private Transaction _activeUpgradable;

		public TransactionLock( String name, ProjectMember owner )
		{
			_name = name;
			_owner = owner;
		}

		public String Name { get { return _name; } }
		public ProjectMember Owner { get { return _owner; } }

		public Boolean IsReaderLockHeld( Transaction ta )
		{
			ThreadSync.Enter( _lockObject );
			try
			{
				// A writing transaction's read lock is the upgradable slot, never an entry in
				// _activeReaders.
				if ( ta.CanUseWriteLocks )
					return _activeUpgradable == ta;
				else
					return _activeReaders.ContainsKey( ta );
			}
			finally
			{
				ThreadSync.Exit( _lockObject );
			}
		}

		public Boolean IsWriterLockHeld( Transaction ta )
		{
			if ( !ta.CanUseWriteLocks )
				return false;

			ThreadSync.Enter( _lockObject );
			try
			{
				return _activeWriter == ta;
			}
			finally
			{
				ThreadSync.Exit( _lockObject );
			}
		}

		public void AcquireReaderLock( Transaction transaction, Int32 millisecondTimeout )
		{
			AcquireReaderLock( transaction, millisecondTimeout, null );
		}

		internal void AcquireReaderLock( Transaction transaction, Int32 millisecondTimeout, FutureCancelCallback cancelled )
		{
			if ( transaction.CanUseWriteLocks )
			{
				// Any timeout below -1 is treated as zero, so waiting stops immediately if the
				// lock is busy.
				if ( millisecondTimeout < -1 )
					AcquireUpgradableLock( transaction, TimeSpan.Zero, cancelled );
				else
					AcquireUpgradableLock( transaction, TimeSpan.FromMilliseconds( millisecondTimeout ), cancelled );
			}
			else
			{
				if ( millisecondTimeout < -1 )
					AcquireReaderLock( transaction, TimeSpan.Zero, cancelled );
				else
					AcquireReaderLock( transaction, TimeSpan.FromMilliseconds( millisecondTimeout ), cancelled );
			}
		}

		// Time left to wait until start + timeout, never below zero; a negative timeout is
		// passed on unchanged.
		private static TimeSpan Remaining( DateTime start, TimeSpan timeout )
		{
			if ( timeout < TimeSpan.Zero )
				return timeout;
			var to = ( ( start + timeout ) - DateTime.UtcNow );
			return to < TimeSpan.Zero ? TimeSpan.Zero : to;
		}

		private void AcquireReaderLock( Transaction transaction, TimeSpan timeout, FutureCancelCallback cancelled )
		{
			// the latter check is important since we are not guaranteed to have write priority for our writing transactions
			ThreadSync.Enter( _lockObject );
			try
			{
				// The nested calls re-enter _lockObject on the same thread, which Monitor allows.
				if ( IsWriterLockHeld( transaction ) || IsReaderLockHeld( transaction ) )
					return;

				var now = DateTime.UtcNow;

				if ( cancelled != null && cancelled() )
					return;

				// New readers also wait while an upgrade is pending, so writers are not starved.
				while ( _activeWriter != null || _pendingWriteLocks != 0 )
				{
					// The deadline is fixed from the start; each wakeup waits only for the
					// remaining time.
					var to = Remaining( now, timeout );

					var ta = Backend.CurrentTransaction;
					// The current transaction is cleared while waiting, and the thread's own one
					// is restored afterwards.
					Backend.CurrentTransaction = null;
					var idle = ThreadSync.Wait( _lockObject, to );
					Backend.CurrentTransaction = ta;

					if ( cancelled != null && cancelled() )
						return;

					// A timed-out wait throws; a cancellation instead returns quietly without
					// taking the lock.
					if ( !idle )
						throw new ConcurrencyException( "Err_Concurrency" );
				}

				if ( cancelled != null && cancelled() )
					return;

				// reader lock successfully acquired
				_activeReaders.Add( transaction, false );
			}
			finally
			{
				ThreadSync.Exit( _lockObject );
			}
		}

		private void AcquireUpgradableLock( Transaction transaction, TimeSpan timeout, FutureCancelCallback cancelled )
		{
			ThreadSync.Enter( _lockObject );
			try
			{
				if ( IsWriterLockHeld( transaction ) || IsReaderLockHeld( transaction ) )
					return;

				if ( cancelled != null && cancelled() )
					return;

				var now = DateTime.UtcNow;
				// Unlike plain readers, this also waits for another upgradable holder to leave.
				while ( _activeWriter != null || _pendingWriteLocks != 0 || _activeUpgradable != null )
				{
					var to = Remaining( now, timeout );

					var ta = Backend.CurrentTransaction;
					Backend.CurrentTransaction = null;
					var idle = ThreadSync.Wait( _lockObject, to );
					Backend.CurrentTransaction = ta;

					if ( cancelled != null && cancelled() )
						return;

					if ( !idle )
						throw new ConcurrencyException( "Err_Concurrency" );
				}

				if ( cancelled != null && cancelled() )
					return;

				// reader lock successfully acquired
				_activeUpgradable = transaction;
			}
			finally
			{
				ThreadSync.Exit( _lockObject );
			}
		}

		public void MakeUpgradable( Transaction transaction )
		{
			ThreadSync.Enter( _lockObject );
			try
			{
				if ( _activeReaders.ContainsKey( transaction ) )
				{
					// Only one upgradable holder may exist; a second reader asking for it fails at
					// once instead of waiting.
					if ( _activeUpgradable != null )
						throw new ConcurrencyException( "Err_Concurrency" );

					// make reader lock upgradable
					_activeUpgradable = transaction;
					_activeReaders.Remove( transaction );
				}
			}
			finally
			{
				ThreadSync.Exit( _lockObject );
			}
		}

		public void AcquireWriterLock( Transaction transaction, Int32 millisecondTimeout )
		{
			if ( !transaction.CanUseWriteLocks )
				throw new InvalidOperationException( "Err_WriteLockInReadingTransaction" );

			// quick check to see if we may already own the lock
			if ( IsWriterLockHeld( transaction ) )
				return;

			// The WriteLock event fires with false before waiting and true once the lock is held;
			// if acquisition throws, no true event is fired.
			EventHub.FireEvent( transaction, Owner, EventHub.EventType.WriteLock, false );

			if ( millisecondTimeout < -1 )
				AcquireWriterLock( transaction, TimeSpan.Zero );
			else
				AcquireWriterLock( transaction, TimeSpan.FromMilliseconds( millisecondTimeout ) );

			EventHub.FireEvent( transaction, Owner, EventHub.EventType.WriteLock, true );
		}

		private void AcquireWriterLock( Transaction transaction, TimeSpan timeout )
		{
			ThreadSync.Enter( _lockObject );
			try
			{
				// check if we already own the lock
				if ( IsWriterLockHeld( transaction ) )
					return;

				if ( IsReaderLockHeld( transaction ) )
				{
					// A read lock held by this transaction is the upgradable slot, so it is
					// converted rather than released.
					UpgradeToWriterLock( transaction, timeout );
					return;
				}

				// do not recompute time-outs due to the wait being a spurious wakeup
				var now = DateTime.UtcNow;
				// A fresh writer waits for every reader, including the upgradable holder.
				while ( _activeWriter != null || _activeUpgradable != null || _activeReaders.Count > 0 )
				{
					var to = Remaining( now, timeout );

					var ta = Backend.CurrentTransaction;
					Backend.CurrentTransaction = null;
					var idle = ThreadSync.Wait( _lockObject, to );
					Backend.CurrentTransaction = ta;

					if ( !idle )
						throw new ConcurrencyException( "Err_Concurrency" ); 
				} 

				// lock successfully acquired
				_activeWriter = transaction; 
			}
			finally
			{ 
				ThreadSync.Exit( _lockObject ); 
			}
		}

		private void UpgradeToWriterLock( Transaction transaction, TimeSpan timeout )
		{
			ThreadSync.Enter( _lockObject );
			try
			{
				// check if we already own the lock
				if ( IsWriterLockHeld( transaction ) )
					return;

				// do not recompute time-outs due to the wait being a spurious wakeup
				var now = DateTime.UtcNow;
				// The upgradable slot is this transaction itself, so only the plain readers and
				// any writer are waited for.
				_pendingWriteLocks++;
				try
				{
					while ( _activeWriter != null || _activeReaders.Count > 0 )
					{
						var to = Remaining( now, timeout );

						var ta = Backend.CurrentTransaction;
						Backend.CurrentTransaction = null;
						var idle = ThreadSync.Wait( _lockObject, to );
						Backend.CurrentTransaction = ta;

						if ( !idle )
							throw new ConcurrencyException( "Err_Concurrency" );
					}
				}
				finally
				{
					_pendingWriteLocks--;
					ThreadSync.PulseAll( _lockObject );
				}

				// lock successfully acquired
				_activeWriter = transaction;
				_activeUpgradable = null;
			}
			finally
			{
				ThreadSync.Exit( _lockObject );
			}
		}

		public void ReleaseReaderLock( Transaction ta )
		{
			ThreadSync.Enter( _lockObject );
			try
			{
				if ( !IsReaderLockHeld( ta ) )
					return;

				if ( ta.CanUseWriteLocks )
				{
					_activeUpgradable = null;
					// Releasing the upgradable slot wakes waiters because another upgradable
					// request or a writer may now proceed.
					ThreadSync.PulseAll( _lockObject );
				}
				else
				{
					_activeReaders.Remove( ta );
					// Writers wait only for the reader count to reach zero, so earlier releases
					// need no pulse.
					if ( _activeReaders.Count == 0 )
						ThreadSync.PulseAll( _lockObject );
				}
			}
			finally
			{
				ThreadSync.Exit( _lockObject );
			}
		}

		public void ReleaseWriterLock( Transaction ta )
		{ 
			ThreadSync.Enter( _lockObject ); 
			try
			{ 
				if ( !IsWriterLockHeld( ta ) )
					return;
				
				_activeWriter = null;
				ThreadSync.PulseAll( _lockObject ); 
			} 
			finally
			{ 
				ThreadSync.Exit( _lockObject ); 
			} 
		}
	}
}
