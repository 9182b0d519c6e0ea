/*
 * Represents one folder in a project's folder hierarchy and also serves as the collection of its
 * own subfolders. Every folder keeps its parent and an ordered child list, while the owning
 * Project keeps a key-to-folder table that all key lookups go through. Public changes take the
 * project's write lock, update the child list and the table, save the table of contents, and then
 * notify in a fixed order: an EventHub event before and after, per-user Changed handlers, then the
 * two generic commit events. Change handlers are stored per user in MultiUserManager under the
 * project ID and folder key, not in this object.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Each folder belongs to one resource type, read from its key, and only folders of that same
	/// type can be parents, children or search targets of it.
	/// </summary>
	public class ProjectFolder : IProjectFolderTree, IProjectFolderCollection, System.Collections.IEnumerable, IProjectFolder, IEventSource
	{
		private Project m_project;
		private string m_key;
		private string m_name;
		/// <summary>
		/// Null only for the root folder of a tree, which cannot be deleted or moved.
		/// </summary>
		private ProjectFolder m_parent;
		/// <summary>
		/// Ordered direct subfolders; index positions used by the indexer and FolderIndex are
		/// positions in this list.
		/// </summary>
		private List<ProjectFolder> m_children = new List<ProjectFolder>();
		private object[] m_changePath;
		private Dictionary<string, string> m_metadata;
	
		protected bool m_disposed = false;

		#region Construction and initialization

		/// <summary>
		/// Does not add the new folder to the parent's child list or to the project table; callers
		/// must do both, as Add does.
		/// </summary>
		public ProjectFolder(Project p, ProjectFolder parent, string key, string name)
		{
			m_project = p;
			m_parent = parent;
			m_key = key;
			m_name = name;
			m_changePath = new object[] { this };
			m_metadata = new Dictionary<string, string>();

		}
	
		#endregion


		#region IProjectFolderTree Members

		/// <summary>
		/// Unlike IProjectFolder.Search, this looks up the key project-wide, so a match at any
		/// depth in this folder's type tree is returned; an empty key returns this folder and a key
		/// of another resource type returns null.
		/// </summary>
		IProjectFolder IProjectFolderTree.Search(string key)
		{
			if (m_disposed == true)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			m_project.ReadLock();
			try
			{
				if(key.Equals(""))
					return this;

				ProjectResourceType _type = Tools.GetResourceTypeOfFolderKey(key);

				if(_type == Tools.GetResourceTypeOfFolderKey(m_key))
					return m_project.GetFolder(key);

				return null;

			}
			finally
			{
				m_project.Unlock();
			}
		}

		/// <summary>
		/// Returns the folder only if it is a direct child of this one; deeper descendants and
		/// unknown keys give null.
		/// </summary>
		IProjectFolder IProjectFolder.Search(string key)
		{
			if (m_disposed == true)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			m_project.ReadLock();
			try
			{
				ProjectFolder _folder = m_project.GetFolder(key);

				if (_folder == null)
					return null;

				if (_folder.Parent == this)
					return _folder;
				else
					return null;
			}
			finally
			{
				m_project.Unlock();
			}
		}

		/// <summary>
		/// The folder is its own subfolder collection, so this returns the same object.
		/// </summary>
		public IProjectFolderCollection Folders
		{
			get
			{
				if (m_disposed == true)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				return this;
			}
		}

		/// <summary>
		/// Tests whether one folder is the direct parent of another
		/// </summary>
		/// <param name="testKey">Key of the folder being tested</param>
		/// <param name="parentKey">Key of the folder to be tested as a possible parent of the tested folder</param>
		/// <exception cref="ObjectDisposedException">If the method is called on an <see cref="ProjectFolder"/> instance that has already been disposed</exception>
		public bool IsSubFolder(string testKey, string parentKey)
		{
			if (m_disposed == true)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			m_project.ReadLock();
			try
			{
				ProjectFolder _parent = m_project.GetFolder(parentKey);
				ProjectFolder _test = m_project.GetFolder(testKey);
				if (_parent == null || _test == null)
					return false;

				// Only a direct link counts: with A > B > C, IsSubFolder(C, A) is false.
				return (_test.Parent == _parent);
			}
			finally
			{
				m_project.Unlock();
			}
		}

		public void DeleteFolder(string key)
		{
			if (m_disposed == true)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			// Checked before the write lock is taken, so a key of another resource type fails
			// without touching the project.
			if (Tools.GetResourceTypeOfFolderKey(key) != Tools.GetResourceTypeOfFolderKey(m_key))
				throw new System.InvalidOperationException("Err_MemberKeyNotFound");

			m_project.WriteLock();
			try
			{
				// Get the actual folder object
				ProjectFolder _folder = m_project.GetFolder(key);
				// Any folder of this type can be deleted through any folder of the tree, not only
				// a child of this one.
				if (_folder == null)
					throw new System.InvalidOperationException("Err_MemberKeyNotFound");

				// Get the parent
				ProjectFolder _parent = (ProjectFolder) _folder.Parent;

				// Make sure we aren't trying to delete the root
				if (_parent == null)
					throw new System.InvalidOperationException("Err_CantDeleteRoot");

				// Remove the folder
				_parent.RemoveChild(_folder);
			}
			finally
			{
				m_project.Unlock();
			}
		}

		/// <summary>
		/// A folder is removed only when it has no subfolders and no item of its type is stored in
		/// it; each check throws before any event fires, so a refused removal leaves no
		/// notification behind.
		/// </summary>
		private void RemoveChild(ProjectFolder child)
		{
			// Is the folder empty
			if (child.m_children.Count > 0)
				throw new System.InvalidOperationException("Err_FolderNotEmpty");

			// Make sure no layer is stored in the folder
			if (Tools.GetResourceTypeOfFolderKey(child.Key) == ProjectResourceType.MapServers)
				foreach (Layer _l in m_project.Layers)
					if (_l.Folder == child)
						throw new System.InvalidOperationException("Err_FolderNotEmpty");

			// Make sure no layout is stored in the folder
			if (Tools.GetResourceTypeOfFolderKey(child.Key) == ProjectResourceType.Layouts)
				foreach (Layout _l in m_project.Layouts)
					if (_l.Folder == child)
						throw new System.InvalidOperationException("Err_FolderNotEmpty");

			// Make sure no overlay is stored in the folder
			if (Tools.GetResourceTypeOfFolderKey(child.Key) == ProjectResourceType.Overlays)
				foreach (EmbeddedResource _l in m_project.Resources)
					if (_l.Folder == child)
						throw new System.InvalidOperationException("Err_FolderNotEmpty");

			// Notify event-observers
			EventHub.FireEvent(null, m_project, EventHub.EventType.FoldersChanged, false, new object[] { child.Key });

			// Remove the folder object
			m_children.Remove(child);
			// The table entry must go too, or GetFolder would still return the removed folder.
			m_project.RemoveFolderFromTable(child.Key);
			m_project.SaveTOC();

			// Notify event-observers
			EventHub.FireEvent(null, m_project, EventHub.EventType.FoldersChanged, true, new object[] { child.Key });

			// Notify change-observers
			m_project.FireChanged(ProjectChangeTypes.FolderChange, false, new object[] { child.Key });

			// Fire a general commit-event that changes have occured.
			Backend.FireGenericCommitEvent(false);
			// The false-then-true pair of commit events matches the one fired by every other
			// change in this class.
			Backend.FireGenericCommitEvent(true);
		}


		IProjectFolder IProjectFolderTree.Folder
		{
			get
			{
				return this;
			}
		}

		#endregion

		#region IProjectFolderCollection Members

		/// <summary>
		/// The enumerator runs over the live child list without a lock, so children added or moved
		/// while enumerating make it throw.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			if (m_disposed == true)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			return m_children.GetEnumerator();
		}

		public IProjectFolder this[int index]
		{
			get
			{
				if (m_disposed == true)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				m_project.ReadLock();
				try
				{
					// An index outside 0..Count-1 throws ArgumentOutOfRangeException from the
					// list.
					return m_children[index];
				}
				finally
				{
					m_project.Unlock();
				}
			}
		}

		public int Count
		{
			get
			{
				if (m_disposed == true)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				m_project.ReadLock();
				try
				{
					return m_children.Count;
				}
				finally
				{
					m_project.Unlock();
				}
			}
		}

		/// <summary>
		/// Unlike DeleteFolder, this accepts only a direct child of this folder.
		/// </summary>
		public void Remove(string key)
		{
			if (m_disposed == true)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			m_project.WriteLock();
			try
			{
				// Get the actual folder object
				ProjectFolder _folder = m_project.GetFolder(key);

				// Test if the folder was located and is part of this collection
				if (_folder == null)
					throw new System.InvalidOperationException("Err_MemberKeyNotFound");
				if (_folder.Parent != this)
					throw new System.InvalidOperationException("Err_MemberKeyNotFound");

				// Perform the actual removal
				RemoveChild(_folder);
			}
			finally
			{
				m_project.Unlock();
			}
		}

		/// <summary>
		/// Nested inside FolderIndex, which takes the read lock again on the same thread.
		/// </summary>
		public bool Exist(string name)
		{
			if (m_disposed == true)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			m_project.ReadLock();
			try
			{
				return (FolderIndex(name) >= 0);
			}
			finally
			{
				m_project.Unlock();
			}
		}

		/// <summary>
		/// Gives the new folder a fresh unique key of this folder's resource type; the name is used
		/// as given and is not checked against Exist, so sibling names may repeat.
		/// </summary>
		public IProjectFolder Add(string name)
		{
			if (m_disposed == true)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);


			ProjectFolder newFolder;

			m_project.WriteLock();
			try
			{
				// Construct a new unique key for the new folder
				string key = m_project.CreateFolderKey(Tools.GetResourceTypeOfFolderKey(m_key));

				// Notify event-observers
				EventHub.FireEvent(null, m_project, EventHub.EventType.FoldersChanged, false, new object[] { key });

				// Add the new folder as a child
				newFolder = new ProjectFolder(m_project, this, key, name);
				m_children.Add(newFolder);
				m_project.AddFolderToTable(newFolder);
				m_project.SaveTOC();

			}
			finally
			{
				// The after-change notifications run outside the lock, once the folder is already
				// in the table and saved.
				m_project.Unlock();
			}

			// Notify event-observers
			EventHub.FireEvent(null, m_project, EventHub.EventType.FoldersChanged, true, new object[] { newFolder.Key });

			// Fire a general commit-event that changes have occured.
			Backend.FireGenericCommitEvent(false);

			// Notify change-observers
			m_project.FireChanged(ProjectChangeTypes.FolderChange, false, new object[] { newFolder.Key });

			// Fire a general commit-event that changes have occured.
			Backend.FireGenericCommitEvent(true);

			// Return the new folder
			return newFolder;
		}

		/// <summary>
		/// Rebuild path used by DuplicateTo: keeps the given key and fires no events and does not
		/// save the table of contents, so callers must save once the structure is complete.
		/// </summary>
		internal void Add(string key, string name)
		{
			if (m_disposed == true)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			m_project.WriteLock();
			try
			{
				// Add the new folder as a child
				ProjectFolder _folder = new ProjectFolder(m_project, this, key, name);
				m_children.Add(_folder);
				m_project.AddFolderToTable(_folder);
			}
			finally
			{
				m_project.Unlock();
			}
		}

		/// <summary>
		/// Appends to the child list only, with no lock, no parent check and no table entry; the
		/// folder's own parent must already point here.
		/// </summary>
		public void Add_Impl(ProjectFolder folder)
		{
			if (m_disposed == true)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			m_children.Add(folder);
		}

		/// <summary>
		/// Comparison is ordinal and case-sensitive, and the first match wins: with children
		/// "North", "north", FolderIndex("north") returns 1 and "NORTH" returns -1.
		/// </summary>
		public int FolderIndex(string name)
		{
			if (m_disposed == true)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			m_project.ReadLock();
			try
			{
				for (int i = 0;	i < m_children.Count; i++)
					if(((ProjectFolder)m_children[i]).Name.Equals(name))
						return i;
				return -1;
			}
			finally
			{
				m_project.Unlock();
			}
		}

		#endregion

		#region IProjectFolder Members

		public IProject Project
		{
			get
			{
				if (m_disposed == true)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				return (IProject)m_project;
			}
		}

		public string Key
		{
			get
			{
				if (m_disposed == true)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				return m_key;
			}
		}

		public string Name
		{
			get
			{
				if (m_disposed == true)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				return m_name;
			}
			set
			{
				if (m_disposed == true)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				// Equality is tested before truncation, so a 70-character value whose first 64
				// characters equal the current name still fires the change events.
				if (m_name.Equals(value))
					return;

				// Truncate
				if (value.Length > 64)
					value = value.Substring(0, 64);

				// Notify event-observers
				EventHub.FireEvent(null, this, EventHub.EventType.NameChanged, false, new object[]{});
				// Update Values
				m_name = value;
				// Persisting here keeps the saved table of contents in step with the new name
				// before observers are told.
				m_project.SaveTOC();

				// Notify event-observers
				EventHub.FireEvent(null, this, EventHub.EventType.NameChanged, true, new object[] { });
				// Fire a general commit-event that changes have occured.
				Backend.FireGenericCommitEvent(false);

				// Notify change-observers
				FireChanged(ProjectFolderChangeTypes.NameChanged, false);
				// Fire a general commit-event that changes have occured.
				Backend.FireGenericCommitEvent(true);

			}
		}

		/// <summary>
		/// Moving keeps the key, so table lookups still work and only the child lists change.
		/// </summary>
		public IProjectFolder Parent
		{
			get
			{
				if (m_disposed == true)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				return (IProjectFolder)m_parent;
			}
			set
			{
				if (m_disposed == true)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				// A null parent means move to root
				if (value == null)
					value = m_project.GetProjectFolderTree(Tools.GetResourceTypeOfFolderKey(m_key)).Folder;

				// Test keys
				if (Tools.GetResourceTypeOfFolderKey(value.Key) != Tools.GetResourceTypeOfFolderKey(m_key))
					throw new System.ArgumentException("Err_WrongFolderType");

				// Notify event-observers
				EventHub.FireEvent(null, this, EventHub.EventType.FolderChanged, false, new object[]{});
				// The before-change event has already fired by here, including for the no-op and
				// root cases below.
				m_project.WriteLock();
				try
				{
					if (value == m_parent)
						return;
					if (m_parent == null)
						throw new System.ArgumentException("Err_CantMoveRootFolder");

					// Test for circular links
					ProjectFolder _f;
					// Walks from the new parent up to the root; with A > B > C, moving A under C
					// visits C, B, then A and throws, because A would become its own ancestor.
					for (_f = (ProjectFolder)value; _f != null; _f = (ProjectFolder)_f.Parent)
						if (_f == this)
							throw new System.ArgumentException("Err_CantCreateCyclicFolderHierarchy");

					// Remove from old parent
					m_parent.m_children.Remove(this);
					// Add to new parent
					ProjectFolder _newParent = (ProjectFolder)value;
					// Both child lists and m_parent change together under the write lock, so
					// readers never see the folder in two lists.
					_newParent.m_children.Add(this);
					m_parent = _newParent;
					// Save TOC
					m_project.SaveTOC();
				}
				finally
				{
					m_project.Unlock();
				}

				// Notify event-observers
				EventHub.FireEvent(null, this, EventHub.EventType.FolderChanged, true, new object[]{});
				// Fire a general commit-event that changes have occured.
				Backend.FireGenericCommitEvent(false);

				// Notify change-observers
				FireChanged(ProjectFolderChangeTypes.ParentChanged, false);
				// Fire a general commit-event that changes have occured.
				Backend.FireGenericCommitEvent(true);

			}
		}

		#endregion

		#region IEventSource Members

		/// <summary>
		/// Builds a new one-element array on every call.
		/// </summary>
		public object[] ChangePath
		{
			get
			{
				return new object[] { this };
			}
		}

		/// <summary>
		/// Every event type from this folder is kept for replay.
		/// </summary>
		public bool SaveForReplay(EventHub.EventType type)
		{
			return true;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Safe to call more than once; the second call returns at once.
		/// </summary>
		protected internal void Dispose()
		{
			if (m_disposed == true)
				return;

			// Drops this user's Changed handlers, stored under the project ID and folder key.
			MultiUserManager.RemoveUserObject(m_project.ID, m_key);

			m_disposed = true;

			GC.SuppressFinalize(this);
		}

		#endregion

		#region IChangeable Members

		public event SymeLor.GeoMarketing.Interfaces.ChangeEventHandler Changed
		{
			add
			{
				if (m_disposed == true)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				// The handler storage is created on first subscription, so a user with no handlers
				// has no entry at all.
				UserEventData _ud = (UserEventData) MultiUserManager.GetUserObject(m_project.ID, m_key);
				if(_ud == null)
				{
					_ud = new UserEventData();
					MultiUserManager.SetUserObject(m_project.ID, m_key, _ud);
				}
				if(_ud.ChangedDelegate == null)
					_ud.ChangedDelegate = value;
				else
					_ud.ChangedDelegate += value;
			}
			remove
			{
				// Unsubscribing after disposal is silently ignored instead of throwing, unlike
				// adding.
				if (m_disposed == true)
					return;

				UserEventData _ud = (UserEventData) MultiUserManager.GetUserObject(m_project.ID, m_key);
				if(_ud == null || _ud.ChangedDelegate == null)
					return;

				_ud.ChangedDelegate -= value;
			}
		}

		/// <summary>
		/// Calls the handlers of every user of the project, or just the active user's when
		/// onlyActiveUser is set; the Boolean argument tells each handler whether it belongs to the
		/// active user.
		/// </summary>
		internal void FireChanged(ProjectFolderChangeTypes changes, bool onlyActiveUser, params object[] data)
		{
			UserEventData _localUserEventData = (UserEventData)MultiUserManager.GetUserObject(m_project.ID, m_key);

			Dictionary<string, object> _allUserEventData = (Dictionary<string, object>)MultiUserManager.GetObjectForAllUsers(m_project.ID, m_key);
			foreach (UserEventData _u in _allUserEventData.Values)
				if (_u.ChangedDelegate != null)
					if (!onlyActiveUser || _u == _localUserEventData)
						_u.ChangedDelegate(this, (int)changes, (_u == _localUserEventData), data	);
		}

		/// <summary>
		/// Fires a group of grouped change event notifications
		/// </summary>
		/// <param name="changes">The change events and their user-supplied arguments</param>
		/// <param name="onlyActiveUser">Set if the change event is only applicable to the current way the active user handles this project</param>
		internal void FireChangeEvents(System.Collections.Hashtable changes, bool onlyActiveUser)
		{
			// Merges all change kinds into one flag value, so a table holding NameChanged and
			// ParentChanged yields one call with both flags; an empty table fires nothing.
			ProjectFolderChangeTypes _changes = (ProjectFolderChangeTypes)0;
			foreach (ProjectFolderChangeTypes _changeType in changes.Keys)
				_changes |= _changeType;
			if(_changes != 0)
				FireChanged(_changes, onlyActiveUser, null);
		}

		#endregion

		#region Other

		/// <summary>
		/// Must be called on a non-root folder, since the parent's key is read; recursion goes
		/// parent first, so each child finds its parent already copied into newProject.
		/// </summary>
		internal void DuplicateTo(Project newProject)
		{
			ProjectFolder _newFolder = newProject.GetFolder(m_parent.Key);
			_newFolder.Add(m_key, m_name);

			foreach (ProjectFolder _f in m_children)
				_f.DuplicateTo(newProject);
		}

		#endregion

	}
}
