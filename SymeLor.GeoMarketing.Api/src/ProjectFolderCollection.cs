using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	///<summary>Collection of ProjectFolder objects.</summary>
	public class ProjectFolderCollection
	{
		/// <summary>
		/// The backend collection is the source of truth. The local list only caches ProjectFolder
		/// wrappers and is filled through AddFolderLocal.
		/// </summary>
		private SymeLor.GeoMarketing.Interfaces.IProjectFolderCollection _backendCollection;
		private Project _Project;
		private ProjectResourceType _ResType;
		private Collection<ProjectFolder> _FolderCollection;

		///<summary>Gets the number of folders in the collection.</summary>
		public int Count
		{
			get
			{
				return _FolderCollection.Count;
			}
		}

		///<summary>Adds a folder with the given name.</summary>
		///<param name="Name">Folder name</param>
		///<returns>Returns the newly created folder.</returns>
		public ProjectFolder Add(string Name)
		{
			// The backend creates the folder. The wrapper is looked up by key in the local cache,
			// so this returns null unless AddFolderLocal has already run for that key.
			IProjectFolder ipf = _backendCollection.Add(Name);
            return GetFolderLocal(ipf.Key);
		}

        ///<summary>Removes the given folder from the project.</summary>
		///<param name="Folder">The folder to remove.</param>
		public void Remove(ProjectFolder Folder)
        {
            // Only empty folders can be removed. Otherwise this throws FolderNotEmpty before
            // anything is changed.
            if (!_Project.IsFolderEmpty(Folder))
            {
                throw new RegioApplicationException(ExceptionReason.FolderNotEmpty);
            }
            string Key = Folder.Key;
            // The backend entry and its subfolders go first, then the local wrapper is disposed
            // and dropped.
            RemoveFromBackendCollection(Key, _backendCollection);
            RemoveFolderLocal(Folder);
        }
 
		///<summary>Returns true if a folder with the given string exists in the collection.</summary>
		///<param name="Name">Folder name</param>
		///<returns>Returns true if exists in the collection.</returns>
		public bool Exist(string Name)
		{
			foreach (ProjectFolder PF in _FolderCollection)
			{
				// Names are compared with ordinal, case-sensitive Equals, and the first match
				// wins.
				if (PF.Name.Equals(Name))
				{
					return true;
				}
			}
			return false;
		}

		///<summary>Returns the index of a folder in the collection based on name.</summary>
		///<param name="Name">Folder name</param>
		///<returns>Returns folder index. If -1 then the folder doesn't exist.</returns>
		public int FolderIndex(string Name)
		{
			for (int i = 0; i < _FolderCollection.Count; i++)
			{
				if (_FolderCollection[i].Name.Equals(Name))
				{
					return i;
				}
			}
			return -1;
		}


		///<summary>Gets a folder based on its location in the collection.</summary>
		///<param name="index">Folder index</param>
		///<returns>Returns a folder.</returns>
		public ProjectFolder this[int index]
		{
			get
			{
				return _FolderCollection[index];
			}
		}

		///<summary>Gets the wrapped backend folder collection.</summary>
		public SymeLor.GeoMarketing.Interfaces.IProjectFolderCollection InternalProjectFolderCollection
		{
			get
			{
				return _backendCollection;
			}
		}

		internal ProjectFolderCollection(Project p, SymeLor.GeoMarketing.Interfaces.IProjectFolderCollection ic,ProjectResourceType t)
		{
			_Project = p;
			_backendCollection = ic;
			_ResType = t;

			_FolderCollection = new Collection<ProjectFolder>();
		}

		internal ProjectFolder GetFolderLocal(string key)
		{
			foreach (ProjectFolder PF in _FolderCollection)
			{
				if (PF.CachedKey == key)
				{
					return PF;
				}
			}
			return null;
		}

		internal ProjectFolder AddFolderLocal(SymeLor.GeoMarketing.Interfaces.IProjectFolder ipf)
		{
			// Wrappers for the whole subtree are created recursively, so the local tree mirrors
			// the backend tree.
			ProjectFolder PF = new ProjectFolder(_Project, ipf, _ResType);
			_FolderCollection.Add(PF);

			for (int j = 0; j < ipf.Folders.Count; j++)
			{
				PF.Folders.AddFolderLocal(ipf.Folders[j]);
			}
			return PF;
		}

		internal void RemoveFolderLocal(ProjectFolder folder)
		{
			// The folder is disposed before it leaves the list. After this call, the folder passed
			// in must not be used.
			folder.Dispose();
			_FolderCollection.Remove(folder);
		}

		internal void RemoveFromBackendCollection(string key, SymeLor.GeoMarketing.Interfaces.IProjectFolderCollection ipfc)
		{
			foreach (SymeLor.GeoMarketing.Interfaces.IProjectFolder PF in (System.Collections.IEnumerable)ipfc)
			{
				if (PF.Key == key)
				{
					RemoveFolders(PF);
					ipfc.Remove(PF.Key);
					// Return right after the match so enumeration does not continue over a
					// collection that has just changed.
					return;
				}
			}
		}

		/// <summary>
		/// Children are emptied depth first, then removed from the front until the list is empty.
		/// Removing by index 0 avoids skipping entries as the count shrinks.
		/// </summary>
		internal void RemoveFolders(SymeLor.GeoMarketing.Interfaces.IProjectFolder ipf)
		{
			for (int i = 0; i < ipf.Folders.Count; i++)
			{
				RemoveFolders(ipf.Folders[i]);
			}
			while (ipf.Folders.Count > 0)
			{
				ipf.Folders.Remove(ipf.Folders[0].Key);
			}
		}
	}


}
