using System;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// ProjectFolder handles a single folder in a ProjectFolderRoot.
	/// Note: Using iterators instead of indices is considered the best approach
	///       for folder operations. Also do not treat the Write-Property accessor
	///       Parent as a getter since it is necessary to manage the references.
	/// Note: See RegioDrawGis RessourceManagement for further information about
	///       ProjectFolder and IProjectFolder.
	/// </summary>
	public class ProjectFolder
	{

		private Project _Project;
		private IProjectFolder _backendFolder;
		private ProjectResourceType _ResType;
		private bool _ExistFlag;
		private string _CachedKey;
		private ProjectFolderCollection _Folders;

		/// <summary>
		/// Unique string key of this Project folder.
		/// </summary>
		public string Key { get { return _backendFolder.Key; } }

		/// <summary>
		/// Name property.
		/// </summary>
		public string Name
		{
			get { return _backendFolder.Name; }
			set { _backendFolder.Name = value; }
		}

		/// <summary>
		/// Type of project folder items this folder contains.
		/// </summary>
		public ProjectResourceType ResourceType
		{
			get { return _ResType; }
		}

		/// <summary>
		/// All sub folders in this folder.
		/// </summary>
		public ProjectFolderCollection Folders
		{
			get { return _Folders; }
		}

		/// <summary>
		/// Parent property.
		/// </summary>
		public ProjectFolder Parent
		{
			get
			{
				// The parent is looked up again by key in the root each time, so the returned
				// wrapper is the one the root holds and no reference is cached here.
				if (_backendFolder.Parent != null)
					return _Project.ProjectFolderRoot(_ResType).Search(_backendFolder.Parent.Key);
				else
					return null;
			}
			
			set
			{
				if (value != null)
				{
					// A folder may not be moved under one of its own subfolders, which would form
					// a cycle, nor under itself. IsFolderBelow searches the whole subtree.
					if (value.Key == Key || IsFolderBelow(value))
						throw new RegioApplicationException(ExceptionReason.InvalidParentFolder);
					else
						_backendFolder.Parent = value.InternalProjectFolder;
				}
				else
					_backendFolder.Parent = _Project.ProjectFolderRoot(_ResType).RootFolder.InternalProjectFolder;

			}
		}

		/// <summary>
		/// Search in this folder for a folder with the given key.
		/// </summary>
		/// <param name="Key">Key to search for.</param>
		/// <returns>The matching ProjectFolder or null if nothing is found.</returns>
		/// <remarks>Searches recursively.</remarks>
		public ProjectFolder SearchFolder(string Key)
		{
			// The backend collection is checked directly, so a folder with no subfolders or a null
			// collection returns null without touching the wrapper collection.
			if (_backendFolder.Folders == null || _backendFolder.Folders.Count == 0)
				return null;            

			for (int i = 0; i < Folders.Count; i++)
			{
				ProjectFolder pf = Folders[i];
				if (pf.Key == Key)
					return pf;
				else
				{
					// Depth-first: a match deep in an earlier subtree is returned before a direct
					// child that comes later.
					ProjectFolder temp = pf.SearchFolder(Key);
					if (temp != null)
						return temp;
				}
			}
			return null;
		}

		/// <summary>
		/// Search folder below this folder for the given folder.
		/// </summary>
		/// <param name="folder">The folder to search for.</param>
		/// <returns>True if the folder is below this folder.</returns>
		public bool IsFolderBelow(ProjectFolder folder)
		{
			if (FolderExists(folder, Folders))
				return true;
			else
			{
				for (int i = 0; i < Folders.Count; i++)
				{
					if (Folders[i].IsFolderBelow(folder))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Layer 2 backend access.
		/// </summary>
		public IProjectFolder InternalProjectFolder 
		{
			get { return _backendFolder; } 
		}
		//--------------------------------------------------

		   
		// internal
		//--------------------------------------------------
   
		internal ProjectFolder(Project p, IProjectFolder ipf, ProjectResourceType t)
		{
			_Project = p;
			_backendFolder = ipf;
			_ResType = t;
			// The key is copied at construction, so it can still identify this folder after the
			// backend folder has gone.
			_CachedKey = _backendFolder.Key;
			// Subfolder wrappers are built once, here, from the backend folders at construction
			// time.
			_Folders = new ProjectFolderCollection(_Project, _backendFolder.Folders, _ResType);

			AttachListeners();
		   
		}

		/// <summary>
		/// Returns a reference to the backend folder.
		/// </summary>
		internal IProjectFolder BackendFolder
		{
			get { return _backendFolder; }
		}

		/// <summary>
		/// Sets or returns a flag that indicates wether this folder exists in the project.
		/// This property should only be used by the ProjectFolderCollection.
		/// </summary>
		internal bool ExistFlag
		{
			get { return _ExistFlag; }
			set { _ExistFlag = value; }
		}

		/// <summary>
		/// Returns a copy of the key string.
		/// </summary>
		internal string CachedKey
		{
			get { return _CachedKey; }
		}
		//--------------------------------------------------
		
		/// <summary>
		/// Returns true if the given folder is below this folder
		/// </summary>
		/// <param name="folder">Folder to check.</param>
		/// <param name="folderCollection">Folders to search in.</param>
		/// <returns>True if the folder is allready below this folder.</returns>
		internal bool FolderExists(ProjectFolder folder, ProjectFolderCollection folderCollection)
		{
			for (int i = 0; i < folderCollection.Count; i++)
			{
				if (folderCollection[i].Key == folder.Key)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Detaches first so no change notice reaches a folder being torn down, then disposes the
		/// whole subtree recursively.
		/// </summary>
		internal void Dispose()
		{
			DetachListeners();
			for (int i = 0; i < Folders.Count; i++)
				Folders[i].Dispose();
			System.GC.SuppressFinalize(this);
		}

		private void AttachListeners()
		{
			// Every attach must be matched by DetachListeners in Dispose, or the backend keeps
			// this wrapper alive and keeps raising events through it.
			_backendFolder.Changed += new ChangeEventHandler(Handle_backendFolder_Changed);
		}

		private void DetachListeners()
		{
			_backendFolder.Changed -= new ChangeEventHandler(Handle_backendFolder_Changed);
		}

		private void Handle_backendFolder_Changed(object sender, int changes, bool causedByYou, object[] data)
		{
			// The change value is a bit set, so one notice can carry a parent change and a rename
			// together, and both events are raised.
			ProjectFolderChangeTypes x = (ProjectFolderChangeTypes)changes;

			if ((x & ProjectFolderChangeTypes.ChangedParent) > 0)
			{
				// The root is refreshed before the event is raised, so handlers that look up
				// Parent or search the tree see the new position.
				_Project.ProjectFolderRoot(_ResType).UpdateFromBackend();
				_Project.Application.Raise_FolderParentChanged(this);
			}

			if ((x & ProjectFolderChangeTypes.ChangedName) > 0)
			{
				_Project.Application.Raise_FolderRenamed(this);
			}
		}
	}
}
