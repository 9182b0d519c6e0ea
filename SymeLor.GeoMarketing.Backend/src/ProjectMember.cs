using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.IO;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Base class for project data (layers and layouts).
	/// </summary>
	public abstract class ProjectMember : IProjectMember, IUndoSubject, IMetadataOwner, IEventSource
	{
		#region Variables

		/// <summary>
		/// Project the object belongs to.
		/// </summary>
		protected Project _project;

		/// <summary>
		/// Unique key that identifies the member.
		/// </summary>
		protected string _key;

		/// <summary>
		/// Name of the object.
		/// </summary>
		protected string _name;

		/// <summary>
		/// Folder
		/// </summary>
		protected ProjectFolder _parentFolder;

		/// <summary>
		/// Extended properties are calculated.
		/// </summary>
		protected bool _extendedDataCached;

		/// <summary>
		/// Lock for modifying.
		/// </summary>
		protected TransactionLock _lock;

		/// <summary>
		/// Is it already disposed?
		/// </summary>
		protected bool _disposed;

		/// <summary>
		/// Offset where the data is stored in the file.
		/// </summary>
		protected long _dataOffset;

		/// <summary>
		/// Is the object changed?
		/// </summary>
		protected bool _dirty;

		/// <summary>
		/// Path to this object.
		/// </summary>
		protected object[] _changePath;

		/// <summary>
		/// Pending undo items.
		/// </summary>
		protected List<Transaction> _undoStack;

		/// <summary>
		/// Pending redo items.
		/// </summary>
		protected List<Transaction> _redoStack;

		/// <summary>
		/// Metadata for the object.
		/// </summary>
		protected MetadataDictionary _metadata;

		/// <summary>
		/// Is the member stored in the XML part?
		/// </summary>
		protected bool _storedInXml;

		/// <summary>
		/// Number of open instances.
		/// </summary>
		protected int _openInstances;

		/// <summary>
		/// User who has locked this object.
		/// </summary>
		private string _userLockUser;

		/// <summary>
		/// Member was reverted.
		/// </summary>
		private UndoEventHandler _reverted;

		/// <summary>
		/// EXists or not on disk
		/// </summary>
		private bool _exists = true;

		/// <summary>
		/// Flag that avoids endless delete recursion.
		/// </summary>
		private bool _deleting;
		#endregion

		#region Methods

		/// <summary>
		/// Sets the exists member.
		/// </summary>
		public bool Exists
		{
			get { return _exists; }
			set { _exists = value; }
		}

		/// <summary>
		/// Undo item available?
		/// </summary>
		public Transaction UndoPeek
		{
			// Peeks at the most recent entry, which sits at the end of the list; the oldest
			// entries are at index 0.
			get{ return _undoStack.Count==0 ? null: _undoStack[_undoStack.Count-1]; }
		}

		/// <summary>
		/// Redo item available?
		/// </summary>
		public Transaction RedoPeek
		{
			get{ return _redoStack.Count==0 ? null: _redoStack[_redoStack.Count-1]; }
		}

		/// <summary>
		/// Creates a new object.
		/// </summary>
		/// <param name="p">Project holding this object.</param>
		/// <param name="key">Unique key for identification.</param>
		/// <param name="name">Name of the object.</param>
		/// <param name="folder">Folder for the member.</param>
		/// <param name="dataOffset">Data offset.</param>
		public ProjectMember(Project p, string key, string name, ProjectFolder folder, long dataOffset)
			: this(p, key, name, folder, dataOffset, false)
		{
		}

		/// <summary>
		/// Creates a new object.
		/// </summary>
		/// <param name="p">Project holding this object.</param>
		/// <param name="key">Unique key for identification.</param>
		/// <param name="name">Name of the object.</param>
		/// <param name="folder">Folder for the member.</param>
		/// <param name="dataOffset">Data offset.</param>
		/// <param name="inXml">Stored in XML?</param>
		public ProjectMember(Project p, string key, string name, ProjectFolder folder, long dataOffset, bool inXml)
		{
			_project = p;
			_key = key;
			_name = name;
			_parentFolder = folder;
			_lock = new TransactionLock(name, this);
			_dataOffset = dataOffset;
			_disposed = false;
			_extendedDataCached = false;
			_dirty = false;
			_changePath = new object[] {this};
			_undoStack = new List<Transaction>();
			_redoStack = new List<Transaction>();
			_metadata = new MetadataDictionary(this);
			_storedInXml = inXml;
		}

		/// <summary>
		/// The project holds on members in memory but explicit save is required before export to share.
		/// </summary>
		public abstract void Save();

		/// <summary>
		/// Saves all recovery data (if there is something to save).
		/// </summary>
		/// <param name="bw">Writer instance.</param>
		public abstract void SaveRecoveryInformation(System.IO.BinaryWriter bw);

		/// <summary>
		/// Replays recovery information.
		/// </summary>
		/// <param name="br">Reader with recovery information.</param>
		public abstract void Recover(System.IO.BinaryReader br);

		/// <summary>
		/// Reverts all changes since opening the members.
		/// </summary>
		public abstract void Revert();

		/// <summary>
		/// Does all the removal actions from backup.
		/// </summary>
		/// <param name="clearUndoStack">Clear the undo stack too.</param>
		internal abstract void DeleteData(bool clearUndoStack);

		/// <summary>
		/// Saves the state of the object to a memento.
		/// </summary>
		/// <returns>Memento with object state.</returns>
		public abstract IMemento CreateMemento();

		/// <summary>
		/// Restores the state of the object from a memento.
		/// </summary>
		/// <param name="memento">Memento with the state of the object.</param>
		public abstract void RestoreState(IMemento memento);

		/// <summary>
		/// Returns the base (undo) offset of the backup area for specified content type.
		/// </summary>
		/// <param name="blockCode">Type of the data.</param>
		/// <returns>Offset, or <c>-1</c> if backup area is not currently active.</returns>
		public abstract long GetBaseOffset(int blockCode);

		/// <summary>
		/// Notifies the selected object about change in undo stack.
		/// </summary>
		protected abstract void FireUndoStackChanged();

		/// <summary>
		/// Notifies the selected object about change.
		/// </summary>
		/// <param name="changes">Changed sub-members.</param>
		/// <param name="onlyActiveUser">Notify only active window.</param>
		public abstract void FireChangeEvents(Hashtable changes, bool onlyActiveUser);

		/// <summary>
		/// Library version member according to the oldest version of the library that supports it.
		/// </summary>
		/// <param name="forExport">Export to sharing is required?</param>
		/// <returns>Minimum library version.</returns>
		public abstract ushort GetMinimumVersion(bool forExport);

		/// <summary>
		/// Disposes the object.
		/// </summary>
		/// <param name="clearUndoStack">Also clear the undo stack?</param>
		protected internal virtual void Dispose(bool clearUndoStack)
		{
			// Repeated calls do nothing. The member is unregistered from multi-user tracking
			// before the undo history is optionally cleared.
			if (_disposed)
				return;
			MultiUserManager.RemoveUserObject(_project.ID, _key);
			if (clearUndoStack)
				ClearUndoStack();
			GC.SuppressFinalize(this);
			_disposed = true;
		}

		/// <summary>
		/// Loading the extended data now.
		/// </summary>
		public abstract void LoadNow();

		/// <summary>
		/// Type of the project member.
		/// </summary>
		public abstract ProjectResourceType MemberType
		{
			get;
		}

		/// <summary>
		/// Indicates if the object is disposed.
		/// </summary>
		public bool Disposed
		{
			get{ return _disposed; }
		}

		/// <summary>
		/// Owner project.
		/// </summary>
		public Project Project
		{
			get{ return _project; }
		}

		IProject IProjectMember.Project { get { return _project; } }

		/// <summary>
		/// Path identifier of the object.
		/// </summary>
		public object[] ChangePath
		{
			get{ return _changePath; }
		}

		/// <summary>
		/// Locks the object for current editor user.
		/// </summary>
		/// <returns>True if it succeeds, false if it is locked for other user.</returns>
		public bool UserLock()
		{
			// Each user lock check uses this object as the monitor, so reading the current user
			// and testing or setting the owner happen as one step.
			ThreadSync.Enter(this);
			try
			{
				string currentUser = MultiUserManager.GetCurrentUser();
				// The first caller takes the lock. Calling again as the same user succeeds again
				// and does not count, so a single UserUnlock releases it.
				if(_userLockUser == null)
				{
					_userLockUser = currentUser;
					return true;
				}
				if(_userLockUser.Equals(currentUser))
					return true;
				return false;
			}
			finally
			{
				ThreadSync.Exit(this);
			}
		}

		/// <summary>
		/// Unlocks the object for current editor user.
		/// </summary>
		public void UserUnlock()
		{
			ThreadSync.Enter(this);
			try
			{
				string currentUser = MultiUserManager.GetCurrentUser();
				// Only the owning user can release; a call from any other user does nothing.
				if(_userLockUser!= null && _userLockUser.Equals(currentUser))
					_userLockUser = null;
			}
			finally
			{
				ThreadSync.Exit(this);
			}
		}

		/// <summary>
		/// Chcck locked status for the current editor user.
		/// </summary>
		/// <returns>True if it is locked for specified user.</returns>
		public bool IsUserLockedForMe()
		{
			ThreadSync.Enter(this);
			try
			{
				string currentUser = MultiUserManager.GetCurrentUser();
				return _userLockUser!= null && _userLockUser.Equals(currentUser);
			}
			finally
			{
				ThreadSync.Exit(this);
			}
		}

		/// <summary>
		/// Chcck locked status for the current editor user.
		/// </summary>
		/// <returns>True if it is locked for other user.</returns>
		public bool IsUserLockedForOther()
		{
			ThreadSync.Enter(this);
			try
			{
				string currentUser = MultiUserManager.GetCurrentUser();
				return _userLockUser!= null && !_userLockUser.Equals(currentUser);
			}
			finally
			{
				ThreadSync.Exit(this);
			}
		}

		/// <summary>
		/// Offset of the member data in file.
		/// </summary>
		public long DataOffset
		{
			get
			{
				if(_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
				return _dataOffset;
			}
		}

		/// <summary>
		/// Is the member changed in current transaction?
		/// </summary>
		/// <returns></returns>
		public virtual bool Dirty
		{
			get
			{
				if(_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
				return _dirty;
			}
		}

		/// <summary>
		/// Gets information which undo and redo items will refer this member as new version on or old version off.
		/// </summary>
		/// <param name="memento">Memento of the object which must be active.</param>
		/// <param name="changes">Global keys with changes value to (+1 and -1).</param>
		public void GetUndoReferenceCountChanges(IMemento memento, Dictionary<string, int> changes)
		{
		}

		/// <summary>
		/// Marks the object as changed, must be called just before changing the object.
		/// Also inserts object version promotion to undo queue if it was first-time change
		/// and marks the layer as changed.
		/// </summary>
		public virtual void MakeDirty()
		{
			if(_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			_dirty = true;
		}

		/// <summary>
		/// Unique string key.
		/// </summary>
		public string Key
		{
			get{ return _key; }
		}

		/// <summary>
		/// Gets the key for the member global across the user base.
		/// </summary>
		/// <param name="forProject">Current project.</param>
		/// <returns></returns>
		public string GetGlobalKey(IProject forProject)
		{
			// Inside its own project the plain key is enough; from any other project it is
			// prefixed with the project GUID in braces format, giving for example "{…}-key".
			if((object)forProject == (object)_project)
				return _key;
			return _project.Guid.ToString("B")+"-"+_key;
		}

		/// <summary>
		/// Is the object read-only because the backend is opened as read-only?
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				if(_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
				return false;
			}
		}

		/// <summary>
		/// Folder where thiss object is stored.
		/// </summary>
		public IProjectFolder Folder
		{
			get
			{
				if(_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
				// A layer that has a member layer takes its folder from that layer; the set
				// accessor forwards to it in the same way.
				if(this is Layer)
				{
					Layer l = (Layer)this;
					if(l.MemberLayer != null)
						return l.MemberLayer.Folder;
				}
				return _parentFolder;
			}
			set
			{
				if(_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
				if((object)_parentFolder == (object)value)
					return;

				if(this is Layer)
				{
					Layer l = (Layer)this;
					if(l.MemberLayer != null)
					{
						l.MemberLayer.Folder = value;
						return;
					}
				}
				else if(this is Layout && _parentFolder == null)
				{
					throw new InvalidOperationException("Err_NotPossibleOnTemplate");
				}
				// The "before" event is raised first, then the folder is changed and the table of
				// contents is saved, then the "after" event; the typed change events go out inside
				// a generic commit bracket.
				EventHub.FireEvent(null, this, EventHub.EventType.FolderChanged, false);
				_parentFolder = (ProjectFolder)value;
				_project.SaveTOC();
				EventHub.FireEvent(null, this, EventHub.EventType.FolderChanged, true);
				Backend.FireGenericCommitEvent(false);
				Hashtable changes = new Hashtable();
				if(this is Layer)
				{
					changes[LayerChangeTypes.FolderChanged] = null;
					((Layer)this).FireChangeEvents(changes, false);
				}
				else if(this is Layout)
				{
					changes[LayoutChangeTypes.FolderChanged] = null;
					((Layout)this).FireChangeEvents(changes, false);
				}
				Backend.FireGenericCommitEvent(true);
			}
		}

		/// <summary>
		/// Name of the object. Setting the property starts transaction.
		/// </summary>
		public string Name
		{
			get
			{
				if(_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
				return _name;
			}
			set
			{
				if(_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
				// Setting the same name does nothing. A null value fails when its length is read,
				// unless the current name is also null.
				if(_name!=null && _name.Equals(value))
					return;
				// Names are cut to 64 characters; a 70-character name keeps its first 64.
				if(value.Length>64)
					value = value.Substring(0, 64);
				EventHub.FireEvent(null, this, EventHub.EventType.NameChanged, false);
				// A layer's member column is renamed along with it, so the column gets the same
				// before and after events around the change.
				if(this is Layer)
				{
					Layer layer = (Layer)this;
					if(layer.MemberColumn != null)
					{
						EventHub.FireEvent(null, layer.MemberColumn as Column, EventHub.EventType.NameChanged, false);
					}
				}
				_name = value;
				_project.SaveTOC();
				EventHub.FireEvent(null, this, EventHub.EventType.NameChanged, true);
				if(this is Layer)
				{
					Layer layer = (Layer)this;
					if(layer.MemberColumn != null)
					{
						EventHub.FireEvent(null, layer.MemberColumn as Column, EventHub.EventType.NameChanged, true);
					}
				}
				Backend.FireGenericCommitEvent(false);
				Hashtable changes = new Hashtable();
				if(this is Layer)
				{
					Layer layer = (Layer)this;
					changes[LayerChangeTypes.NameChanged] = null;
					layer.FireChangeEvents(changes, false);
					if(layer.MemberColumn != null)
					{
						((Column)layer.MemberColumn).Layer.FireColumnsFiring(false);
						((Column)layer.MemberColumn).FireChanged(ColumnChangeTypes.NameChanged);
						((Column)layer.MemberColumn).Layer.FireColumnsFiring(true);
					}
				}
				else if(this is Layout)
				{
					changes[LayoutChangeTypes.NameChanged] = null;
					((Layout)this).FireChangeEvents(changes, false);
				}
				else if(this is SlideShow)
				{
					changes[SlideShowChangeTypes.NameChanged] = null;
					((SlideShow)this).FireChangeEvents(changes, false);
				}
				Backend.FireGenericCommitEvent(true);
			}
		}

		/// <summary>
		/// Is the member stored in the XML part?
		/// </summary>
		public bool StoredInXml
		{
			get{ return _storedInXml; }
		}

		/// <summary>
		/// Number of open instances.
		/// </summary>
		public virtual int OpenInstances
		{
			get{ return _openInstances; }
		}

		/// <summary>
		/// Is the object open?
		/// </summary>
		public virtual bool IsOpen
		{
			get{ return _openInstances>0; }
		}

		/// <summary>
		/// Open the object first instance.
		/// </summary>
		public virtual void OpenOnce()
		{
			BaseOpenOnce();
		}

		/// <summary>
		/// Open the object first instance.
		/// </summary>
		protected void BaseOpenOnce()
		{
			// Opening is refused while the project is being duplicated.
			if(_project.DuplicationInProgress)
				throw new InvalidOperationException("Err_DuplicationInProgress");
			_openInstances++;
		}

		/// <summary>
		/// Close the one instance of the object.
		/// </summary>
		public virtual void CloseOnce()
		{
			BaseCloseOnce();
		}

		/// <summary>
		/// Close the one instance of the object.
		/// </summary>
		protected void BaseCloseOnce()
		{
			// The count is decremented without a lower bound; calls must stay paired with OpenOnce
			// or the count goes negative. The member reverts when CanRevert allows it, which in
			// this base class means the count has reached exactly zero.
			_openInstances--;
			var testedLayers = new Dictionary<Layer, bool>();
			if(CanRevert(testedLayers))
				DoRevert();
		}

		/// <summary>
		/// Reverts the object and every changed object in hierarchy.
		/// </summary>
		protected virtual void DoRevert()
		{
			Transaction ta = Backend.CurrentTransaction;
			// With no transaction running, or inside a described (undoable) one, the revert runs
			// at once; inside a transaction without a description it is deferred until that
			// transaction runs its queued actions.
			if(ta==null || ta.Description!=null)
			{
				RevertWithLayerCheck();
				return;
			}
			ta.QueueAction(obj => RevertWithLayerCheck());
		}

		/// <summary>
		/// Reverts the object and every changed object in hierarchy and checks if some layers were deleted.
		/// </summary>
		private void RevertWithLayerCheck()
		{
			if(this is Layer)
			{
				// Temporary layers are collected before Revert because the hierarchy is rebuilt by
				// the revert and they may no longer be reachable through it afterwards.
				var layersToDelete = new List<Layer>();
				foreach(Layer l in ((Layer)this).AllLayersInHierarchyIncludingDeleted)
					if(l.IsTemporary)
						layersToDelete.Add(l);
				
				// The dirty flag is captured before Revert so that Reverted is raised only if
				// there were changes to discard.
				bool wasDirty = _dirty;
				Revert();
				// Reload changed layers
				Queue<Layer> queue = new Queue<Layer>();
				// Breadth-first walk: every layer owning a column of a reloaded layer is queued
				// and reloaded too; disposed layers are skipped along with their columns.
				queue.Enqueue(this as Layer);
				var reloaded = new List<Layer>();
				while(queue.Count>0)
				{
					Layer item = queue.Dequeue();
					if(!item.Disposed)
					{
						item.LoadAfterRevert();
						reloaded.Add(item);
						foreach(Column col in item.Columns)
						{
							if(col.OwnerLayer != null)
								queue.Enqueue(col.OwnerLayer as Layer);
						}
					}
				}
				// Formulas are activated only after the whole walk, so every reloaded layer is
				// loaded before any formula refers to it.
				foreach(var item in reloaded)
					item.ActivateFormulas();
				// official hierarchy revert
				foreach(var layer in ((Layer)this).AllLayersInHierarchyIncludingDeleted)
					EventHub.FireEvent(null, layer, EventHub.EventType.HierarchyReverted, true);
				// delete temporary layers among newly created members after a revert
				foreach(var layer in layersToDelete)
				{
					// A layer still registered in the project is deleted through the project;
					// otherwise only its stored data is removed. An ArgumentException is ignored
					// so that one failure does not stop the rest of the deletions.
					try
					{
						if(_project.GetLayer(layer.Key) != null)
							_project.DeleteMember(layer.Key);
						else
							layer.DeleteData(false);
					}
					catch(ArgumentException)
					{
					}
				}
				// Cleared here, after the deletions, so the member reads as unchanged once the
				// revert has finished.
				_dirty = false;
				if(wasDirty)
					FireReverted();
			}
			else
			{
				// For non-layer members Revert always runs, but Reverted is raised only when there
				// were unsaved changes.
				if(_dirty)
				{
					Revert();
					FireReverted();
				}
				else
					Revert();
			}
		}

		/// <summary>
		/// Closes all instances of the object.
		/// </summary>
		public virtual void CloseWithoutRevert()
		{
			_openInstances = 0;
			_extendedDataCached = false;
		}

		/// <summary>
		/// Starts transaction from the project.
		/// </summary>
		/// <param name="description">Description.</param>
		public void StartTransaction(string description)
		{
			_project.StartTransaction(description);
		}

		/// <summary>
		/// Starts a transaction without a description (not undoable).
		/// </summary>
		public Transaction StartAndGetTransaction()
		{
			return StartAndGetTransaction(null);
		}

		/// <summary>
		/// Starts transaction from the project.
		/// </summary>
		/// <param name="description">Description.</param>
		public Transaction StartAndGetTransaction(string description)
		{
			return _project.StartAndGetTransaction(description);
		}

		/// <summary>
		/// Commits transaction from the project.
		/// </summary>
		public void CommitTransaction()
		{
			_project.CommitTransaction();
		}

		/// <summary>
		/// Rolls back transaction from the project.
		/// </summary>
		public void RollbackTransaction()
		{
			_project.RollbackTransaction();
		}

		/// <summary>
		/// Acquires read lock on the object.
		/// </summary>
		public virtual void ReadLock()
		{
			if(_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction ta = Backend.CurrentTransaction;
			if(ta==null)
				throw new MissingTransactionException();
			ReadLock(ta);
		}

		/// <summary>
		/// Acquires read lock on the object.
		/// </summary>
		/// <param name="ta">Transaction where lock is acquired.</param>
		public virtual void ReadLock(Transaction ta)
		{
			if(_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			// Without a transaction lock object, no lock is added.
			if(_lock!=null)
				ta.AddLock(_lock, false);
		}

		/// <summary>
		/// Acquires read lock on the object.
		/// </summary>
		/// <param name="ta">Transaction where lock is acquired.</param>
		/// <param name="cancelled">handle the cancelled requests</param>
		internal virtual void ReadLock(Transaction ta, FutureCancelCallback cancelled)
		{
			if(_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if(_lock!=null)
				ta.AddLock(_lock, false, cancelled);
		}

		/// <summary>
		/// Acquires write lock on the object. Also marks the object as changed (<c>Dirty</c> property).
		/// </summary>
		public virtual void WriteLock()
		{
			if(_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			// The member is marked dirty before the transaction check, so it is flagged even when
			// MissingTransactionException is then thrown.
			_dirty = true;
			Transaction ta = Backend.CurrentTransaction;
			if(ta==null)
				throw new MissingTransactionException();
			WriteLock(ta);
		}

		/// <summary>
		/// Acquires write lock on the object. Also marks the object as changed (<c>Dirty</c> property).
		/// </summary>
		/// <param name="ta">Transaction where lock is acquired.</param>
		public virtual void WriteLock(Transaction ta)
		{
			if(_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			_dirty = true;
			if(_lock!=null)
				ta.AddLock(_lock, true);
		}

		/// <summary>
		/// Removes reference to undo item on all opened (unchanged) members
		/// while undo item is not needed anymore.
		/// </summary>
		/// <param name="ta">Transaction to be removed.</param>
		public virtual void RemoveOldUndoTransaction(Transaction ta)
		{
			if(_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			ThreadSync.Enter(_undoStack);
			try
			{
				// Only the oldest entry (index 0) of either list is removed, and only if it is
				// exactly this transaction. The undo list is checked first; a transaction is
				// therefore expected at the front of only one of the two lists.
				if(_undoStack.Count>0 && (object)_undoStack[0]==(object)ta)
				{
					_undoStack.RemoveAt(0);
					if(_undoStack.Count==0)
						FireUndoStackChanged();
				}
				else if(_redoStack.Count>0 && (object)_redoStack[0]==(object)ta)
				{
					// Redo transactions own the members they created, so those members are
					// destroyed before the transaction is dropped.
					_redoStack[0].DestroyCreatedMembers();
					_redoStack.RemoveAt(0);
					if(_redoStack.Count==0)
						FireUndoStackChanged();
				}
			}
			finally
			{
				ThreadSync.Exit(_undoStack);
			}
		}

		/// <summary>
		/// Can undo now?
		/// </summary>
		public virtual bool CanUndo()
		{
			if(_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			ThreadSync.Enter(_undoStack);
			try
			{
				return _undoStack.Count>0;
			}
			finally
			{
				ThreadSync.Exit(_undoStack);
			}
		}

		/// <summary>
		/// Timestamp of undo action.
		/// </summary>
		public virtual long GetUndoTimestamp()
		{
			if(_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			ThreadSync.Enter(_undoStack);
			try
			{
				if(_undoStack.Count==0)
					return -1;
				Transaction ta = (Transaction)_undoStack[_undoStack.Count-1];
				return ta.Timestamp;
			}
			finally
			{
				ThreadSync.Exit(_undoStack);
			}
		}

		/// <summary>
		/// Label of current undo action.
		/// </summary>
		public virtual string GetUndoLabel()
		{
			if(_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			ThreadSync.Enter(_undoStack);
			try
			{
				if(_undoStack.Count==0)
					return null;
				Transaction ta = (Transaction)_undoStack[_undoStack.Count-1];
				// A transaction that is on the stack but not currently undoable gives no label,
				// which the caller can treat as "nothing to undo".
				if(!ta.CurrentlyUndoable)
					return null;
				return ta.Description;
			}
			finally
			{
				ThreadSync.Exit(_undoStack);
			}
		}

		/// <summary>
		/// Project members that are changed now and would be reverted after undo.
		/// </summary>
		public virtual string[] GetRevertedMembersOnUndo()
		{
			if(_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			ThreadSync.Enter(_undoStack);
			try
			{
				if(_undoStack.Count==0)
					return null;
				Transaction ta = (Transaction)_undoStack[_undoStack.Count-1];
				if(!ta.CurrentlyUndoable)
					return null;
				var refChanges = ta.GetUndoReferenceCountChanges();
				var list = new List<string>();
				foreach(var kvp in refChanges)
				{
					var member = _project[kvp.Key] as ProjectMember;
					if(member != null && member.Dirty)
					{
						// The reference change (+1 or -1) from the transaction is added to the
						// current open count; a changed member whose count would drop to zero or
						// below would be closed and reverted. For example, 1 open instance plus -1
						// gives 0, so the key is listed.
						int openInstances = member.OpenInstances + kvp.Value;
						if(openInstances <= 0)
							list.Add(kvp.Key);
					}
				}
				return list.ToArray();
			}
			finally
			{
				ThreadSync.Exit(_undoStack);
			}
		}

		/// <summary>
		/// Performs undo operation.
		/// </summary>
		public virtual void Undo()
		{
			if(_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			ThreadSync.Enter(_undoStack);
			try
			{
				if(_undoStack.Count==0)
					return;
				Transaction ta = (Transaction)_undoStack[_undoStack.Count-1];
				if(!ta.CurrentlyUndoable)
					return;
				// Undo pops the top transaction and calls its own Undo; the stack-changed event is
				// raised outside the lock.
				ta.Undo();
			}
			finally
			{
				ThreadSync.Exit(_undoStack);
			}
			FireUndoStackChanged();
		}

		/// <summary>
		/// Can redo now?
		/// </summary>
		public virtual bool CanRedo()
		{
			if(_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			ThreadSync.Enter(_undoStack);
			try
			{
				return _redoStack.Count>0;
			}
			finally
			{
				ThreadSync.Exit(_undoStack);
			}
		}

		/// <summary>
		/// Timestamp of redo action.
		/// </summary>
		public virtual long GetRedoTimestamp()
		{
			if(_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			ThreadSync.Enter(_undoStack);
			try
			{
				if(_redoStack.Count==0)
					return -1;
				Transaction ta = (Transaction)_redoStack[_redoStack.Count-1];
				return ta.Timestamp;
			}
			finally
			{
				ThreadSync.Exit(_undoStack);
			}
		}

		/// <summary>
		/// Label of current redo action.
		/// </summary>
		public virtual string GetRedoLabel()
		{
			if(_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			ThreadSync.Enter(_undoStack);
			try
			{
				if(_redoStack.Count==0)
					return null;
				Transaction ta = (Transaction)_redoStack[_redoStack.Count-1];
				if(!ta.CurrentlyUndoable)
					return null;
				return ta.Description;
			}
			finally
			{
				ThreadSync.Exit(_undoStack);
			}
		}

		/// <summary>
		/// Project members that are changed now and would be reverted after redo.
		/// </summary>
		public virtual string[] GetRevertedMembersOnRedo()
		{
			if(_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			ThreadSync.Enter(_undoStack);
			try
			{
				if(_redoStack.Count==0)
					return null;
				Transaction ta = (Transaction)_redoStack[_redoStack.Count-1];
				if(!ta.CurrentlyUndoable)
					return null;
				var refChanges = ta.GetUndoReferenceCountChanges();
				var list = new List<string>();
				foreach(var kvp in refChanges)
				{
					var member = _project[kvp.Key] as ProjectMember;
					if(member != null && member.Dirty)
					{
						// Same calculation as on undo, using the top redo transaction.
						int openInstances = member.OpenInstances + kvp.Value;
						if(openInstances <= 0)
							list.Add(kvp.Key);
					}
				}
				return list.ToArray();
			}
			finally
			{
				ThreadSync.Exit(_undoStack);
			}
		}

		/// <summary>
		/// Performs redo operation.
		/// </summary>
		public virtual void Redo()
		{
			if(_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			ThreadSync.Enter(_undoStack);
			try
			{
				if(_redoStack.Count==0)
					return;
				Transaction ta = (Transaction)_redoStack[_redoStack.Count-1];
				if(!ta.CurrentlyUndoable)
					return;
				// Redo also calls Undo on the transaction, because applying the stored state
				// reverses whatever was last applied.
				ta.Undo();
			}
			finally
			{
				ThreadSync.Exit(_undoStack);
			}
			FireUndoStackChanged();
		}

		/// <summary>
		/// Adds new undo item to the current transaction. Also marks the layer as changed.
		/// </summary>
		public void AddUndoItem(Transaction ta)
		{
			if(_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			// Open members keep undo history. Any new undo item discards the redo history: redo
			// transactions are removed from the global queue and the members they created are
			// destroyed before the redo list is cleared.
			if(IsOpen)
			{
				ThreadSync.Enter(_undoStack);
				try
				{
					_project.Backend.CleanupGlobalUndoQueue(_redoStack);
					foreach(var item in _redoStack)
						item.DestroyCreatedMembers();
					_redoStack.Clear();
					_undoStack.Add(ta);
					_project.Backend.AddToGlobalUndoQueue(ta);
				}
				finally
				{
					ThreadSync.Exit(_undoStack);
				}
				FireUndoStackChanged();
			}
			else
			{
				// Closed members have no undo history, so the change is saved at once; temporary
				// layers and layouts are never saved this way.
				if(this is Layer)
				{
					if(((Layer)this).IsTemporary)
						return;
				}
				else if(this is Layout)
				{
					if(((Layout)this).IsTemporary)
						return;
				}
				Save();
			}
		}

		/// <summary>
		/// Removes all pending undo and redo actions.
		/// </summary>
		public void ClearUndoStack()
		{
			ThreadSync.Enter(_undoStack);
			try
			{
				// Both lists are removed from the global undo queue before they are cleared
				// locally, so the global queue never points at discarded transactions.
				_project.Backend.CleanupGlobalUndoQueue(_undoStack);
				_project.Backend.CleanupGlobalUndoQueue(_redoStack);
				_undoStack.Clear();
				foreach(Transaction ta in _redoStack)
					ta.DestroyCreatedMembers();
				_redoStack.Clear();
			}
			finally
			{
				ThreadSync.Exit(_undoStack);
			}
			// No event is raised for a disposed member; Dispose calls this before it sets the
			// disposed flag.
			if(!_disposed)
				FireUndoStackChanged();
		}

		/// <summary>
		/// Undo queue.
		/// </summary>
		internal virtual List<Transaction> UndoStack
		{
			get{ return _undoStack; }
		}

		/// <summary>
		/// Redo queue.
		/// </summary>
		internal virtual List<Transaction> RedoStack
		{
			get{ return _redoStack; }
		}

		/// <summary>
		/// Adds new event handler before called.
		/// </summary>
		public event UndoEventHandler Reverted
		{
			add
			{
				UndoEventHandler h = _reverted;
				UndoEventHandler t;
				do
				{
					t = h;
					UndoEventHandler nh = (UndoEventHandler)Delegate.Combine(t, value);
					// Lock-free subscribe: retry the combine until no other thread replaced the
					// handler list between the read and the swap, so a concurrent add or remove is
					// never lost.
					h = System.Threading.Interlocked.CompareExchange(ref _reverted, nh, t);
				} while((object)h != (object)t);
			}
			remove
			{
				UndoEventHandler h = _reverted;
				UndoEventHandler t;
				do
				{
					t = h;
					UndoEventHandler nh = (UndoEventHandler)Delegate.Remove(t, value);
					// Same retry loop as the add accessor; removing a handler that was never added
					// leaves the list as it was.
					h = System.Threading.Interlocked.CompareExchange(ref _reverted, nh, t);
				} while((object)h != (object)t);
			}
		}

		/// <summary>
		/// Notifies all revert handlers with the member been reverted.
		/// </summary>
		private void FireReverted()
		{
			// The field is read once into a local, so the call uses the same handler list that
			// was checked.
			UndoEventHandler handler = _reverted;
			if(handler != null)
				handler(this);
		}

		/// <summary>
		/// Can this project member been reverted?
		/// </summary>
		protected virtual bool CanRevert(Dictionary<Layer, bool> testedLayers)
		{
			// Subclasses may widen this check; the dictionary passed in tracks layers already
			// tested.
			return _openInstances==0;
		}

		/// <summary>
		/// Reads the metadata from backup.
		/// </summary>
		/// <param name="br">Reader to read from.</param>
		/// <param name="forceReadAll">Read all metadata items.</param>
		public virtual void ReadMetadata(BinaryReader br, bool forceReadAll)
		{
			try
			{
				// Any read failure is swallowed, leaving the metadata as read so far; the trailing
				// -1 end marker is consumed after the state.
				_metadata.ReadState(br);
				// data transfer end marker
				br.ReadInt32();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Writes the metadata to backup.
		/// </summary>
		/// <param name="bw">Writer.</param>
		/// <param name="forceWriteAll"></param>
		public virtual void WriteMetadata(BinaryWriter bw, bool forceWriteAll)
		{
			// Every metadata block ends with a -1 Int32 marker, which readers consume after the
			// state.
			_metadata.WriteState(bw);
			// data transfer end marker
			bw.Write(-1);
		}

		/// <summary>
		/// The object has changed its metadata and needs to save them to the project file.
		/// </summary>
		public virtual void SaveMetadata()
		{
			// Empty metadata clears the stored entry instead of writing an empty block.
			if(_metadata.Empty)
			{
				_project.ClearMetadata(_key);
				return;
			}

			// The writer is sized for the state plus 4 bytes for the Int32 end marker.
			int size = _metadata.GetStateSize();
			using(BinaryWriter bw = _project.GetMetadataWriter(_key, size+4))
			{
				_metadata.WriteState(bw);
				bw.Write(-1);
			}
		}

		/// <summary>
		/// Metadata owned by the object.
		/// </summary>
		public IDictionary<string, string> Metadata
		{
			get{ return _metadata; }
		}

		/// <summary>
		/// Does the object have any metadata?
		/// </summary>
		public virtual bool HasMetadata
		{
			get{ return !_metadata.Empty; }
		}

		/// <summary>
		/// Starts metadata access transaction.
		/// </summary>
		/// <param name="key">Metadata key.</param>
		/// <param name="writing">Write access to metadata?</param>
		public virtual void BeginMetadataAccess(string key, bool writing)
		{
			if(writing)
			{
				// Write access opens a described (undoable) transaction and takes the write lock,
				// and the memento is saved after the "before" event; read access opens an
				// undescribed transaction with only a read lock. Every Begin must be ended by End
				// or Cancel to close that transaction.
				Transaction ta = StartAndGetTransaction("TA_ChangeMetadata");
				WriteLock(ta);
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.MetadataChanged, false, key);
				ta.SaveObjectMemento(this);
			}
			else
			{
				Transaction ta = StartAndGetTransaction(null);
				ReadLock(ta);
			}
		}

		/// <summary>
		/// Ends metadata access transaction.
		/// </summary>
		/// <param name="key">Metadata key.</param>
		/// <param name="writing">Write access to metadata?</param>
		public virtual void EndMetadataAccess(string key, bool writing)
		{
			if(writing)
			{
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.MetadataChanged, true, key);
			}
			CommitTransaction();
		}

		/// <summary>
		/// Cancels metadata access transaction.
		/// </summary>
		/// <param name="key">Metadata key.</param>
		/// <param name="writing">Write access to metadata?</param>
		public void CancelMetadataAccess(string key, bool writing)
		{
			RollbackTransaction();
		}

		/// <summary>
		/// Loads the metadata to the object.
		/// </summary>
		protected void LoadMetadata()
		{
			using(BinaryReader br = _project.GetMetadataReader(_key))
			{
				if(br == null)
					return;
				ReadMetadata(br, true);
			}
		}

		/// <summary>
		/// Is this member deleted by user now? Can be only <c>false</c> if the <c>SaveForReplay</c>
		/// is <c>true</c> and the layer has been opened inside any transaction (undo queues).
		/// </summary>
		internal bool Deleting
		{
			get{ return _deleting; }
		}

		/// <summary>
		/// Tells the object it was just deleted.
		/// </summary>
		/// <param name="withOwners">Recursively delete owners of the object (column/layer).</param>
		internal virtual void MarkAsDeleting(bool withOwners)
		{
			_deleting = true;
		}

		/// <summary>
		/// Updates the project object description by current UI language.
		/// </summary>
		/// <param name="languageCode">New language.</param>
		public virtual void UpdateLanguage(string languageCode)
		{
			if(languageCode==null)
				return;
			StartTransaction("TA_UpdateLanguage");
			try
			{
				// Extended data is loaded first so the metadata holds the translations; the
				// current name is used when no translation exists.
				if(!_extendedDataCached)
					LoadNow();
				if(_metadata != null)
					Name = _metadata.GetTranslation("Name", languageCode, _name);
			}
			finally
			{
				CommitTransaction();
			}
		}
		#endregion

		#region Event trigger conditions

		/// <summary>
		/// Is the event saved to automation (replay) information?
		/// </summary>
		/// <param name="type">Event type.</param>
		/// <returns>True if it should be saved.</returns>
		public virtual bool SaveForReplay(EventHub.EventType type)
		{
			// Write-lock events are left out of replay information; all other event types are
			// recorded.
			if(type == EventHub.EventType.WriteLock)
				return false;
			return true;
		}
		#endregion
	}
}
