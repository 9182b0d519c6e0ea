/*
 * Keeps a local tree of ProjectFolder objects in step with a backend folder tree, starting from a
 * root folder built from the backend root in the constructor. Lookups walk the tree depth-first
 * from the root's children and report both the folder and the collection that holds it, which
 * DeleteFolder uses to remove a folder from its parent. UpdateFromBackend reconciles each local
 * collection against its backend collection by marking and sweeping, then repeats this for every
 * surviving child.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    public class ProjectFolderTree
    {
        public ProjectFolderCollection Folders
        {
            get
            {
                return _RootFolder.Folders;
            }
        }
        public ProjectFolder RootFolder
        {
            get
            {
                return _RootFolder;
            }
        }
        /// <summary>
        /// The root is checked first because the recursive overload only looks at descendants of
        /// the collection it is given; on duplicate keys the first folder met in depth-first order
        /// wins, and null means no match.
        /// </summary>
        public ProjectFolder Search(string Key)
        {
            if (Key == _RootFolder.Key)
                return _RootFolder;

            ProjectFolderCollection pfc;
            return Search(Key, _RootFolder.Folders, out pfc);
        }
        /// <summary>
        /// Removes Folder from whichever collection holds a folder with its key; nothing happens if
        /// no match is found, and the root can never be removed because the search starts below it.
        /// </summary>
        public void DeleteFolder(ProjectFolder Folder)
        {
            ProjectFolderCollection pfc;
            ProjectFolder f = Search(Folder.Key, _RootFolder.Folders, out pfc);
            if (f != null)
                pfc.Remove(Folder);
        }

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public IProjectFolderTree InternalProjectFolderTree
        {
            get
            {
                return _backendTree;
            }
        }





        #region Internal Methods
        #region CTOR's
        /// <summary>
        /// The same project and resource type are handed to the root folder and are kept for the
        /// tree's own use.
        /// </summary>
        internal ProjectFolderTree(Project p, IProjectFolderTree it, ProjectResourceType t)
        {
            _Project = p;
            _backendTree = it;
            _ResType = t;
            _RootFolder = new ProjectFolder(_Project, _backendTree.Folder, _ResType);
        }
        #endregion
        /// <summary>
        /// Reconciliation starts at the root's children; the root folder object itself is kept as
        /// it is.
        /// </summary>
        internal void UpdateFromBackend()
        {
            UpdateFolderCollectionFromBackend(Folders, _backendTree.Folders);
        }
        #endregion

        #region Private
        private Project _Project;
        private IProjectFolderTree _backendTree;
        private ProjectResourceType _ResType;
        private ProjectFolder _RootFolder;
        /// <summary>
        /// Mark-and-sweep sync: clear every local flag, mark or create a local folder for each
        /// backend key, drop the folders still unmarked, then recurse so each child collection is
        /// synced with its own backend collection.
        /// </summary>
        internal void UpdateFolderCollectionFromBackend(ProjectFolderCollection pfc, IProjectFolderCollection ipfc)
        {
            // set all Existflags to false
            for (int i = 0; i < pfc.Count; ++i)
                pfc[i].ExistFlag = false;
            for (int i = 0; i < ipfc.Count; ++i)
            {
                ProjectFolder f1 = pfc.GetFolderLocal(ipfc[i].Key);
                if (f1 != null)
                {// folder found; only set Existflag to true and continue
                    f1.ExistFlag = true;
                }
                else
                {// create new folder object and add to project from backend
                    f1 = pfc.AddFolderLocal(ipfc[i]);
                    f1.ExistFlag = true;
                }
            }
            // now remove all resources with ExistFlag == false
            for (int i = 0; i < pfc.Count; ++i)
            {
                if (pfc[i].ExistFlag == false)
                {
                    pfc.RemoveFolderLocal(pfc[i]);
                    // Removal shifts later folders down one slot, so without stepping back the
                    // folder that moves into slot i would be skipped; for example, removing slot 2
                    // of 5 moves the old slot 3 into slot 2.
                    i--;
                }
            }

            // call update for all local folders
            for (int i = 0; i < pfc.Count; ++i)
            {
                // Below the top level the backend side comes from each local folder's own
                // collection, not from _backendTree.
                UpdateFolderCollectionFromBackend(pfc[i].Folders, pfc[i].Folders.InternalProjectFolderCollection);
            }
        }
        /// <summary>
        /// Depth-first, pre-order search; containingCollection is set only when a match is found
        /// and is null otherwise.
        /// </summary>
        internal ProjectFolder Search(string Key, ProjectFolderCollection pfc, out ProjectFolderCollection containingCollection)
        {
            containingCollection = null;
            for (int i = 0; i < pfc.Count; ++i)
            {
                if (pfc[i].Key == Key)
                {
                    containingCollection = pfc;
                    return pfc[i];
                }
                else
                {
                    // A miss in a subtree resets containingCollection to null, but the loop goes
                    // on and sets it again if a later sibling or its subtree matches.
                    ProjectFolder pf = Search(Key, pfc[i].Folders, out containingCollection);
                    if (pf != null)
                        return pf;
                }
            }
            return null;
        }
        #endregion

    }
}
