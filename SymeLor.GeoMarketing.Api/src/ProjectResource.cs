/*
 * Wraps a backend project member as an API resource and forwards name, folder, metadata, locking,
 * saving, transactions and undo/redo to it. Alongside the backend it keeps its own state: a local
 * open-instance count, a level count, a started-transaction count and a local dirty flag. A rename
 * asks the owning Project for a unique name within the resource type taken from the key. Undo and
 * Redo raise application events before and after the backend call. Open, Close and ThrowAway are
 * empty virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace SymeLor.GeoMarketing.Api
{
    public class ProjectResource
    {
        // ----------------- common ProjectResource ----------------
        #region Api
        public string Key
        {
            get { return _backendMember.Key; }
        }
        public string Name
        {
            get { return _backendMember.Name; }
            set
            {
                // If the name is unchanged, return early so no unique-name lookup is made;
                // otherwise the stored name is whatever the project returns, which may differ from
                // the requested value.
                if (_backendMember.Name == value)
                    return;
                string name = _Project.GetUniqueResourceName(value, ApiTools.GetResourceTypeOfKey(this.Key));
                _backendMember.Name = name;
            }
        }
        public ProjectResourceType ResourceType { get { return ApiTools.ToApi(_backendMember.MemberType); } }
        public Project Project { get { return _Project; } }
        public RegioApplication Application { get { return _Project.Application; } }
        public ProjectFolder Folder
        {
            get 
            {
                if (_backendMember.Folder == null)
                    return null;


                // The resource type comes from the key, not from MemberType, and it picks which of
                // the project's folder roots is searched for the backend folder's key.
                ProjectResourceType member_type = ApiTools.GetResourceTypeOfKey(_backendMember.Key);
                return (this.Project.ProjectFolderRoot(member_type)).Search(_backendMember.Folder.Key);
            }
            set
            {
                SymeLor.GeoMarketing.Interfaces.IProjectFolder old_mem = _backendMember.Folder;
                SymeLor.GeoMarketing.Interfaces.IProjectFolder new_mem = value.BackendFolder;
                // Assign only when there is no current folder or the keys differ, so setting the
                // same folder again leaves the backend untouched.
                if (old_mem == null || old_mem.Key != new_mem.Key)
                    _backendMember.Folder = new_mem;
            }
        }
        public bool IsGlobalOpen { get { return _backendMember.IsOpen; } }
        public virtual bool IsLocalOpen { get { return (_OpenInstances > 0); } }
        /// <summary>
        /// True when the backend counts more openings than this wrapper, e.g. 3 global and 1 local
        /// gives true.
        /// </summary>
        public virtual bool IsOpenElsewhere { get { return (LocalOpenInstances < GlobalOpenInstances); } }

        public bool IsReadOnly { get { return _backendMember.IsReadOnly; } }
        public bool IsDisposed { get { return _backendMember.Disposed; } }
        public IDictionary<string, string> Metadata { get { return _backendMember.Metadata; } }
        public void Save()
        {
            _backendMember.Save();
            // Only the local flag is cleared here; IsDirty still reports the backend's own Dirty
            // flag.
            _IsLocalDirty = false;
        }
        public virtual bool IsDirty { get { return _IsLocalDirty || _backendMember.Dirty; } }
        public virtual int GlobalOpenInstances { get { return _backendMember.OpenInstances; } }
        public virtual int LocalOpenInstances { get { return _OpenInstances; } }
        public int LevelInstances { get { return _LevelInstances; } }

        public void StartTransaction(string descriptionKey)
        {
            _backendMember.StartTransaction(descriptionKey);
            // The counter tracks nested starts made through this wrapper, and IsTransactionRunning
            // reads it.
            _StartedTransactions++;
        }
        /// <summary>
        /// Starts a transaction without a description (not undoable).
        /// </summary>
        public void StartTransaction()
        {
            StartTransaction(null);
        }
        public void CommitTransaction() 
        {
            _backendMember.CommitTransaction();
            // Decrements but never drops below zero, so two starts followed by three commits leave
            // the count at 0.
            if (_StartedTransactions > 0) 
                _StartedTransactions--;
        }
        public void RollbackTransaction()
        {
            _backendMember.RollbackTransaction();
            // A rollback resets the count to zero whatever the nesting depth.
            _StartedTransactions = 0;
        }

        public void ReadLock() { _backendMember.ReadLock();  }
        public void WriteLock() { _backendMember.WriteLock();  }

        public bool CanUndo() { return _backendMember.CanUndo(); }
        public void Undo()
        {
            if (this.CanUndo())
            {
                // The raw backend label, not the localized one, is passed to both undo events.
                string label = UndoLabelTA();
                _Project.Application.Raise_BeforeUndo(this, label);
                _backendMember.Undo();
                _Project.Application.Raise_AfterUndo(this, label);
            }
        }

        public string UndoLabel()
        {
            string entry = _backendMember.GetUndoLabel();
            if (entry == null)
                return null;
            // A label key missing from the string table is resolved through the application's
            // query event; a known key is returned as its string-table text.
            if (!RegioApplication.StringTable.Contains(entry))
                return Application.Raise_QueryUnknownTransactionDescription(entry);
            return RegioApplication.StringTable.Get(entry);
        }

        /// <summary>
        /// Returns the backend label as is, with no string-table lookup or query event.
        /// </summary>
        public string UndoLabelTA() { return _backendMember.GetUndoLabel(); }
        public long GetUndoTimestamp() { return this.BackendMember.GetUndoTimestamp(); }

        public bool CanRedo() { return _backendMember.CanRedo(); }
        public void Redo()
        {
            if (this.CanRedo())
            {
                string label = RedoLabelTA();
                _Project.Application.Raise_BeforeRedo(this, label);
                _backendMember.Redo();
                _Project.Application.Raise_AfterRedo(this, label);
            }
        }
        public string RedoLabel() 
        {
            // Resolved the same way as UndoLabel, but from the redo entry.
            string entry = _backendMember.GetRedoLabel();
            if (entry == null)
                return null;
            if(!RegioApplication.StringTable.Contains(entry))
                return Application.Raise_QueryUnknownTransactionDescription(entry);
            return RegioApplication.StringTable.Get(entry);
        }
        public string RedoLabelTA() { return _backendMember.GetRedoLabel(); }
        public long GetRedoTimestamp() { return this.BackendMember.GetRedoTimestamp(); }

        public void ClearUndoStack() { this.BackendMember.ClearUndoStack(); }

        public bool IsLocalDirty { get { return _IsLocalDirty; } set { _IsLocalDirty = value; } }

        public override string ToString()
        {
            return Name;
        }

    

        public SymeLor.GeoMarketing.Interfaces.IProjectMember InternalProjectMember { get { return _backendMember; } }


        public string[] GetRevertedMembersOnUndo()
        {
            return this.InternalProjectMember.GetRevertedMembersOnUndo();
        }

        public string[] GetRevertedMembersOnRedo()
        {
            return this.InternalProjectMember.GetRevertedMembersOnRedo();
        }

        #endregion Api

        // --------------------- wrapped Backend --------------------------

 

        #region Internals
        internal string LocalKey
        {
            get { return _Key; }
        }

        /// <summary>
        /// The backend folder is overwritten at once, so passing null clears any folder the member
        /// already had. All counters start at zero, and the resource starts marked as existing and
        /// not initialized.
        /// </summary>
        internal ProjectResource(Project p, SymeLor.GeoMarketing.Interfaces.IProjectMember im, ProjectFolder Folder)
        {
            _backendMember = im;
            _backendMember.Folder = (Folder == null ? null : Folder.BackendFolder);
            // The key is cached at construction; LocalKey returns this copy instead of reading the
            // backend.
            _Key = im.Key;
            _Project = p;
            _FireBeforeCloseEvent = true;
            _Exist = true;
            _OpenInstances = 0;
            _LevelInstances = 0;
            _StartedTransactions = 0;
            _IsLocalDirty = false;
            _Initialized = false;
        }

        internal bool IsTransactionRunning { get { return (_StartedTransactions > 0); } }
        internal bool FireBeforeCloseEvent { get { return _FireBeforeCloseEvent; } set { _FireBeforeCloseEvent = value; } }
        internal bool Exist { get { return _Exist; } set { _Exist = value; } }
        internal SymeLor.GeoMarketing.Interfaces.IProjectMember BackendMember { get { return _backendMember; } }

        /// <summary>
        /// Exception-Throwing method, which checks if resource has been loaded.
        /// </summary>
        /// <exception cref="RegioApplicationException" />
        internal void CheckLoaded()
        {
            // Loaded means opened through this wrapper; being open elsewhere in the backend does
            // not count.
            if (!IsLocalOpen)
                throw new RegioApplicationException(ExceptionReason.ResourceNotLoaded);
        }

        internal int OpenInstances
        {
            get { return _OpenInstances; }
            set { _OpenInstances = value; }
        }
        /// <summary>
        /// No bound is checked, so a decrease at 0 gives -1; callers must pair increases with
        /// decreases.
        /// </summary>
        internal void UpdateLevelInstances(bool Increase)
        {
            if (Increase)
                _LevelInstances++;
            else
                _LevelInstances--;
        }
        internal bool Initialized { get { return _Initialized; } set { _Initialized = value; } }
        #endregion Internals



        // ------------ fields ---------------
        private Project _Project;
        private SymeLor.GeoMarketing.Interfaces.IProjectMember _backendMember;
        private bool _FireBeforeCloseEvent;
        private bool _Exist;
        private int _OpenInstances;
        private int _LevelInstances;
        private bool _Initialized;
        private bool _IsLocalDirty;
        private string _Key;
        private int _StartedTransactions;

        /// <summary>
        /// Empty virtual hooks: in this class, Open, Close and ThrowAway do nothing.
        /// </summary>
        internal virtual void Open() { }
        internal virtual void Close() { }
        internal virtual void ThrowAway() { }
    }
}
