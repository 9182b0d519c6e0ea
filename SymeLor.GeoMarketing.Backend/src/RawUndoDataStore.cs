/*
 * Keeps undo pre-images of project data in temporary cache-manager projects, one record per stored
 * range: a 4-byte block code, an 8-byte start offset, an 8-byte length, then the raw bytes. The
 * first transaction to store data becomes the main transaction and appends straight to the main
 * temp project, while transactions that store during that time get their own aux temp project.
 * Committed aux data is queued and appended to the main project once no main transaction is
 * active, so committed ranges end up in one place. SwapImages exchanges committed images with live
 * data, and RollbackData restores uncommitted ones. A five-minute timer closes spare aux projects
 * and compacts the main project after deletions, and the methods and the timer callback work under
 * ThreadSync on this instance.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
    internal class RawUndoDataStore : IDisposable
	{
		/// <summary>
		/// Byte range of one transaction's records inside the main temp project.
		/// </summary>
		private struct UndoPosition
		{
			public long Position;
			
			/// <summary>
			/// Zero while the transaction is still the main transaction; Finish sets the real
			/// length on commit.
			/// </summary>
			public long Length;

			public UndoPosition(long pos, long len)
			{ Position = pos; Length = len; }
		}

		private CacheManager _cacheManager;
		
		/// <summary>
		/// Temp project that holds committed records and the main transaction's records; it stays
		/// open until Dispose.
		/// </summary>
		private int _mainProjectID;

		/// <summary>
		/// Transaction currently appending to the main project, or null; while it is set, queued
		/// aux data is not moved in.
		/// </summary>
		private Transaction _mainTransaction;

		/// <summary>
		/// End of written data, and so the next write offset, for each temp project that holds
		/// records.
		/// </summary>
		private Dictionary<int,long> _writePositions;

		/// <summary>
		/// Uncommitted transactions other than the main one, mapped to the aux project they write
		/// to.
		/// </summary>
		private Dictionary<Transaction,int>	_auxProjects;
		
		/// <summary>
		/// Committed aux transactions whose records still sit in their aux project, waiting for
		/// MoveAuxDataToMain.
		/// </summary>
		private Dictionary<Transaction,int>	_moveAuxProjects;

		/// <summary>
		/// Record ranges in the main project for committed transactions and for the active main
		/// transaction.
		/// </summary>
		private Dictionary<Transaction,UndoPosition>	_undoDataPositions;

		/// <summary>
		/// Aux projects with no live data, reused by GetProjectId before a new temp project is
		/// created.
		/// </summary>
		private Stack<int>	_freeAuxProjects;

		/// <summary>
		/// Set when a committed main-project range is dropped, telling Cleanup that there are gaps
		/// to compact.
		/// </summary>
		private bool _deleted;

		private Timer _timer;

		private bool _disposed;

		public RawUndoDataStore(CacheManager cm)
		{
			_cacheManager = cm;

			_mainProjectID = _cacheManager.CreateTempProject();
			_cacheManager.SetLogName(_mainProjectID,"Undo pre-images");

			_mainTransaction = null;

			_writePositions = new Dictionary<int,long>();
			_writePositions[_mainProjectID] = 0;
		
			_auxProjects = new Dictionary<Transaction,int>();
			_freeAuxProjects = new Stack<int>();
			_moveAuxProjects = new Dictionary<Transaction,int>();

			_deleted = false;

			// Cleanup first runs 300000 ms (5 minutes) after construction and then every 5 minutes
			// on a timer thread, which is why it takes the lock and checks for disposal.
			_timer = new Timer(new TimerCallback(Cleanup), null, 1000*60*5, 1000*60*5);
			
			_undoDataPositions = new Dictionary<Transaction,UndoPosition>();
        }

		public void Dispose()
		{
			if (_disposed)
				return;

			// The check is repeated under the lock so that two concurrent Dispose calls close the
			// projects only once.
			ThreadSync.Enter(this);
			try {
			if (_disposed)
				return;

			// Stopping the timer first keeps further Cleanup calls from being scheduled while the
			// projects are closed.
			_timer.Change(Timeout.Infinite, Timeout.Infinite);
			_timer.Dispose();

			_cacheManager.CloseProject(_mainProjectID);
			
			foreach (int id in _auxProjects.Values)
				_cacheManager.CloseProject(id);

			foreach (int id in _moveAuxProjects.Values)
				_cacheManager.CloseProject(id);

			foreach (int id in _freeAuxProjects)
				_cacheManager.CloseProject(id);

			GC.SuppressFinalize(this);
			_disposed = true;
			}
			finally { ThreadSync.Exit(this); }
		}

		~RawUndoDataStore()
		{
			if (!_disposed)
				Dispose();
		}

		/// <summary>
		/// Appends one record holding the block code, the start offset, the length and then the
		/// bytes currently at baseOffset+startOffset in project. For example, 100 bytes move the
		/// write position by 4+8+8+100 = 120. The first call for a transaction decides, through
		/// GetProjectId, whether it writes to the main project or an aux project.
		/// </summary>
		public void Store(Transaction ta,int virtualBlockCode,Project project,long baseOffset,long startOffset,long length)
		{
			ThreadSync.Enter(this);
			try {
				int			writeProject = GetProjectId(ta);
				long		pos = _writePositions[writeProject];
				
				_cacheManager.WriteInt(writeProject,pos,virtualBlockCode);
				pos += 4;
				_cacheManager.WriteLong(writeProject,pos,startOffset);
				pos += 8;
				_cacheManager.WriteLong(writeProject,pos,length);
				pos += 8;

				project.TestAccess(baseOffset,startOffset,length,null,false);
				_cacheManager.BlockCopy(
					project.ID,baseOffset+startOffset,
					writeProject,pos,
					length,
					false);
				
				pos += length;
				_writePositions[writeProject] = pos;
			}
			finally { ThreadSync.Exit(this); }
		}

		/// <summary>
		/// Ends a transaction's uncommitted data; it does nothing if the transaction stored none.
		/// </summary>
		public void Finish(Transaction ta,bool commit)
		{
			ThreadSync.Enter(this);
			try {
				if (!HasUncommittedData(ta)) {
					return;
				}

				int projectID = GetProjectId(ta);
				// Commit fixes the range length from the current write end, and rollback truncates
				// the main project back to the range start and forgets the range. Either way the
				// main slot becomes free, so queued aux data is appended.
				if (projectID == _mainProjectID) {
					_mainTransaction = null;
					if (commit) {
						long startPos = _undoDataPositions[ta].Position;
						_undoDataPositions[ta] = new UndoPosition(startPos,_writePositions[_mainProjectID] - startPos);
					}
					else {
						_writePositions[_mainProjectID] = _undoDataPositions[ta].Position;
						_undoDataPositions.Remove(ta);
					}
					MoveAuxDataToMain();
				}
				else {
					// A committed aux project is only queued while another transaction still owns
					// the main project.
					if (commit) {
						_moveAuxProjects[ta] = projectID;
						if (_mainTransaction == null)
							MoveAuxDataToMain();
					}
					else
						_freeAuxProjects.Push(projectID);
					
					_auxProjects.Remove(ta);
				}
			}
			finally { ThreadSync.Exit(this); }
		}

		/// <summary>
		/// Drops a transaction's committed data. A main-project range is only removed from the
		/// index and left as a gap for Cleanup, while a queued aux project is cleared and returned
		/// to the free stack at once. Uncommitted data and unknown transactions are ignored.
		/// </summary>
		public void Delete(Transaction ta)
		{
			ThreadSync.Enter(this);
			try {
				if (_undoDataPositions.ContainsKey(ta)) {
					_deleted = true;
					_undoDataPositions.Remove(ta);
				}				
				else if (_moveAuxProjects.ContainsKey(ta)) {
					int projectId = _moveAuxProjects[ta];
					_moveAuxProjects.Remove(ta);
					_cacheManager.ClearDirty(projectId,0,_writePositions[projectId]);
					_writePositions.Remove(projectId);
					_freeAuxProjects.Push(projectId);
				}
			}
			finally { ThreadSync.Exit(this); }
		}

		public bool HasUncommittedData(Transaction ta)
		{
			ThreadSync.Enter(this);
			try {
				return _mainTransaction == ta || _auxProjects.ContainsKey(ta);
			}
			finally { ThreadSync.Exit(this); }
		}

		public bool HasCommittedData(Transaction ta)
		{
			ThreadSync.Enter(this);
			try {
				return _undoDataPositions.ContainsKey(ta) || _moveAuxProjects.ContainsKey(ta);
			}
			finally { ThreadSync.Exit(this); }
		}

		/// <summary>
		/// Moves committed data from oldTA to newTA; uncommitted data and the main-transaction slot
		/// are not re-keyed.
		/// </summary>
		public void SwapTransaction(Transaction oldTA,Transaction newTA)
		{
			ThreadSync.Enter(this);
			try {
				if (_undoDataPositions.ContainsKey(oldTA)) {
					_undoDataPositions[newTA] = _undoDataPositions[oldTA];
					_undoDataPositions.Remove(oldTA);
				}
				if (_moveAuxProjects.ContainsKey(oldTA)) {
					_moveAuxProjects[newTA] = _moveAuxProjects[oldTA];
					_moveAuxProjects.Remove(oldTA);
				}
			}
			finally { ThreadSync.Exit(this); }
		}
		
		private void Cleanup(object dummy)
		{
			ThreadSync.Enter(this);
			try {
				if (_disposed)
					return;

				// first, delete unnecessary temp projects
				
				while (TotalAuxProjectCount > 1 && _freeAuxProjects.Count > 0) {
					// Free aux projects are closed until only one aux project remains in total or
					// none are free, so one can stay open for reuse.
					_cacheManager.CloseProject(_freeAuxProjects.Pop());
				}
				
				// always keep: main project (because we need the transaction
				// continuity information from its header)
				//				+ 1 more project for the last (uncommitted) transaction in an undo chain
				//				+ ..
				//				+ 1 more project for the non-base commits in an undo chain
				//				(that's a theorem :-)
				
				// second, cleanup main project
				// (if none of the extra projects are in use):
				
				if (!_deleted)
					return;
				
				// Compaction slides the ranges, in position order, down to close the gaps left by
				// Delete. Example: ranges at 0 (50 bytes) and at 80 (30 bytes) with write end 110
				// give a move of the second range to 50, a clear of the tail from 80, and a new
				// write end of 80.
				List<KeyValuePair<UndoPosition,Transaction>> list = new List<KeyValuePair<UndoPosition,Transaction>>();
				foreach (KeyValuePair<Transaction,UndoPosition> kvp in _undoDataPositions)
					list.Add(new KeyValuePair<UndoPosition,Transaction>(kvp.Value,kvp.Key));
				list.Sort(CompareByPosition);
				
				long pos = 0;
				for (int i = 0; i < list.Count; i++) {
					long targetPos = list[i].Key.Position;
					long length = list[i].Key.Length;
					Transaction ta = list[i].Value;
					
					// The active main transaction's stored length is still 0, so its range runs to
					// the write end; it is the last range, because only it appends while it is
					// set.
					if (ta == _mainTransaction) {
						length = _writePositions[_mainProjectID] - targetPos;
					}
					
					if (targetPos != pos) {
						// copy
						_cacheManager.BlockCopy(_mainProjectID,targetPos,_mainProjectID,pos,length,false);
						// and update position info:
						_undoDataPositions[ta] = new UndoPosition(pos,length);
					}
					pos += length;
				}
				
				// cut _mainProject:
				_cacheManager.ClearDirty(_mainProjectID,pos,
					_writePositions[_mainProjectID] - pos);
				_writePositions[_mainProjectID] = pos;
			}
			finally { ThreadSync.Exit(this); }
		}

		/// <summary>
		/// Ascending by start position, so ranges move in file order and a copy never overwrites a
		/// range not yet moved.
		/// </summary>
		private int CompareByPosition(KeyValuePair<UndoPosition,Transaction> a,KeyValuePair<UndoPosition,Transaction> b)
		{
			return a.Key.Position.CompareTo(b.Key.Position);
		}

		/// <summary>
		/// Appends each queued aux project's records to the end of the main project, records their
		/// range under the transaction and recycles the aux project. It does nothing while a main
		/// transaction is active, because that transaction's records must stay last.
		/// </summary>
		private void MoveAuxDataToMain()
		{
			if (_mainTransaction != null)
				return;
			
			long pos = _writePositions[_mainProjectID];
			foreach (KeyValuePair<Transaction,int> kvp in _moveAuxProjects) {
				_cacheManager.BlockCopy(kvp.Value,0,_mainProjectID,pos,_writePositions[kvp.Value],false);
				_undoDataPositions[kvp.Key] = new UndoPosition(pos,_writePositions[kvp.Value]);
				pos += _writePositions[kvp.Value];
				// ClearDirty reads the write position that the next line removes, so these two
				// steps must keep this order.
				_cacheManager.ClearDirty(kvp.Value,0,_writePositions[kvp.Value]); // do not swap this

				_writePositions.Remove(kvp.Value);
				_freeAuxProjects.Push(kvp.Value);
			}
			_moveAuxProjects.Clear();
		}
		
		/// <summary>
		/// Chooses where ta writes. That is the main project if ta owns it or if it is free, in
		/// which case the start is recorded at the current write end with length 0. Otherwise it is
		/// ta's aux project: a free one is taken or a new temp project is created, starting at
		/// offset 0. Callers hold the lock.
		/// </summary>
		private int GetProjectId(Transaction ta)
		{
			if (_mainTransaction == ta)
				return _mainProjectID;
			if (_mainTransaction == null) {
				_mainTransaction = ta;
				_undoDataPositions[ta] = new UndoPosition(_writePositions[_mainProjectID],0);
				return _mainProjectID;
			}
			if (_auxProjects.ContainsKey(ta))
				return _auxProjects[ta];
			
			int outID;
			if (_freeAuxProjects.Count > 0)
				outID = _freeAuxProjects.Pop();
			else {
				outID = _cacheManager.CreateTempProject();
				_cacheManager.SetLogName(outID,"Undo temp storage");
			}
			
			_auxProjects[ta] = outID;
			_writePositions[outID] = 0;
			
			return outID;
		}

		/// <summary>
		/// Aux projects in any state: free, queued for moving, or in use by an uncommitted
		/// transaction.
		/// </summary>
		private int TotalAuxProjectCount
		{
			get { return _freeAuxProjects.Count + _moveAuxProjects.Count + _auxProjects.Count; }
		}

		/// <summary>
		/// Exchanges each committed pre-image with the bytes now in targetProject, so afterwards
		/// the store holds the replaced image and a second call reverses the first. Records come
		/// from the main-project range or, while still queued, from the whole aux project.
		/// </summary>
		internal unsafe void SwapImages(Transaction ta,Project targetProject,IUndoSubject[] undoSubjects)
		{
			int sourceProject;
			long startPos,stopPos;

			ThreadSync.Enter(this);
			try {
				if (_undoDataPositions.ContainsKey(ta)) {
					sourceProject = _mainProjectID;
					startPos = _undoDataPositions[ta].Position;
					stopPos = startPos + _undoDataPositions[ta].Length;
				}					
				else if (_moveAuxProjects.ContainsKey(ta)) {
					sourceProject = _moveAuxProjects[ta];
					startPos = 0;
					stopPos = _writePositions[sourceProject];					
				}
				else
					return;	// huh? should not happen...
				
				while (startPos < stopPos) {
					int virtualBlockCode = _cacheManager.ReadInt(sourceProject,startPos);
					startPos += 4;
					
					// The upper bits of the code select the undo subject and the low 8 bits are
					// the block code passed to it; for example, 0x0305 gives subject 3 and block
					// 5.
					IUndoSubject	subject = undoSubjects[virtualBlockCode >> 8];
					virtualBlockCode &= 0xFF;
					
					long startOffset = _cacheManager.ReadLong(sourceProject,startPos);
					startPos += 8;
					long length = _cacheManager.ReadLong(sourceProject,startPos);
					startPos += 8;
					
					// Records whose subject is null or whose base offset is negative are skipped,
					// but the read position still moves past their bytes below.
					if (subject != null) {
						long baseOffset = subject.GetBaseOffset(virtualBlockCode);
						if (baseOffset >= 0) {
							// Ranges under 1 GiB are swapped through an unmanaged buffer that
							// holds the live bytes, since the buffer length must fit in an int.
							// Larger ones use a temp project as the buffer.
							if (length < 1024*1024*1024) {
								int l = (int)length;
								void *tmpBuffer = CacheManager.AllocateUnmanagedBuffer(l);
								try {
									targetProject.TestAccess(baseOffset,startOffset,length,null,false);
									_cacheManager.ReadTo(targetProject.ID,baseOffset+startOffset,tmpBuffer,l);
									_cacheManager.BlockCopy(sourceProject,startPos,targetProject.ID,baseOffset+startOffset,l,false);
									_cacheManager.WriteFrom(sourceProject,startPos,tmpBuffer,l);
								}
								finally { CacheManager.DeallocateUnmanagedBuffer(tmpBuffer); }
							}
							else {
								int tmpProject = _cacheManager.CreateTempProject();
								try {
									targetProject.TestAccess(baseOffset,startOffset,length,null,false);
									_cacheManager.BlockCopy(targetProject.ID,baseOffset+startOffset,tmpProject,0,length,false);
									_cacheManager.BlockCopy(sourceProject,startPos,targetProject.ID,baseOffset+startOffset,length,false);
									_cacheManager.BlockCopy(tmpProject,0,sourceProject,startPos,length,false);
								}
								finally { _cacheManager.CloseProject(tmpProject); }
							}
						}
					}
					
					startPos += length;
				}
			}
			finally { ThreadSync.Exit(this); }
		}
		
		/// <summary>
		/// Copies uncommitted pre-images back into targetProject one way, reading from the start of
		/// the main range or of the aux project up to that project's write end. For the main
		/// project that end is the end of ta's range, because ta's records are last.
		/// </summary>
		internal void RollbackData(Transaction ta,Project targetProject,IUndoSubject[] undoSubjects)
		{
			int sourceProject;
			long startPos;

			ThreadSync.Enter(this);
			try {
				if (_mainTransaction == ta) {
					sourceProject = _mainProjectID;
					startPos = _undoDataPositions[ta].Position;
				}
				else if (_auxProjects.ContainsKey(ta)) {
					sourceProject = _auxProjects[ta];
					startPos = 0;
				}
				else
					return;	// huh? should not happen...
				
				long stopPos = _writePositions[sourceProject];
				
				while (startPos < stopPos) {
					int virtualBlockCode = _cacheManager.ReadInt(sourceProject,startPos);
					startPos += 4;
					
					IUndoSubject	subject = undoSubjects[virtualBlockCode >> 8];
					virtualBlockCode &= 0xFF;
					
					long startOffset = _cacheManager.ReadLong(sourceProject,startPos);
					startPos += 8;
					long length = _cacheManager.ReadLong(sourceProject,startPos);
					startPos += 8;
					
					if (subject != null) {
						long baseOffset = subject.GetBaseOffset(virtualBlockCode);
						if (baseOffset >= 0) {
							targetProject.TestAccess(baseOffset,startOffset,length,null,true);
							_cacheManager.BlockCopy(sourceProject,startPos,targetProject.ID,baseOffset+startOffset,length,false);
						}
					}
					
					startPos += length;
				}
			}
			finally { ThreadSync.Exit(this); }
		}
    }
}
