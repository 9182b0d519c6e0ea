using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SymeLor.GeoMarketing.Interfaces;
using IO = System.IO;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// Represents a node in the background map tree that either contains siblings or <see cref="BackgroundMap">background maps</see>
	/// </summary>
	public class BackgroundProjectTreeNode
	{
		#region private fields
		private string _FullDirectoryName;
		private string _DirectoryName;
		private Collection<BackgroundProjectTreeNode> _Folders = new Collection<BackgroundProjectTreeNode>();
		private Collection<BackgroundProject> _Projects = new Collection<BackgroundProject>();
		#endregion

		#region public properties
		/// <summary>
		/// Gets the full directory name including its parent directories
		/// </summary>
		public string FullDirectoryName
		{
			get
			{
				return _FullDirectoryName;
			}
		}
		/// <summary>
		/// Gets the last portion within the full directory name
		/// </summary>
		public string DirectoryName
		{
			get
			{
				return _DirectoryName;
			}
		}
		/// <summary>
		/// Gets the projects saved inside this node
		/// </summary>
		public Collection<BackgroundProject> BackgroundProjects
		{
			get
			{
				return _Projects;
			}
		}
		/// <summary>
		/// Gets the siblings of this node
		/// </summary>
		public Collection<BackgroundProjectTreeNode> Folders
		{
			get
			{
				return _Folders;
			}
		}
		#endregion

		#region internals
		internal BackgroundProjectTreeNode(string fullDirectoryName, string directoryName)
		{
			_FullDirectoryName = fullDirectoryName;
			_DirectoryName = directoryName;
		}
		#endregion
	}

	/// <summary>
	/// Represents a directory tree linking throug all projects saved on the client pc. 
	/// </summary>
	public class BackgroundProjectTree
	{
		#region private fields
		/// <summary>
		/// The application is held in a static field, so the most recently built tree sets it for
		/// every BackgroundProject.
		/// </summary>
		private static RegioApplication _RegioApplication;
		private BackgroundProjectTreeNode _Root;
		//refreeshed only on Refresh method execution, unmodifiable
		private BackgroundProject[] _AvailableBackgroundProjects;

        bool _isProgressStarted;
		#endregion

		#region public methods
		/// <summary>
		/// Finds a background map inside the tree by its metadata key
		/// </summary>
		/// <param name="metadataKey"></param>
		/// <returns></returns>
		public BackgroundMap FindLayout(string metadataKey)
		{
			if (_Root == null)
			{
				return null;
			}
			return FindLayout(metadataKey, _Root);
		}
		#endregion

		#region public properties
		/// <summary>
		/// Gets the root node of the background map tree
		/// </summary>
		public BackgroundProjectTreeNode Root
		{
			get
			{
				return _Root;
			}
		}
		/// <summary>
		/// Clears and rebuilds the tree using the directory saved in the application settings
		/// </summary>
		public void Refresh()
		{
			Refresh(_RegioApplication.Settings.BackgroundMapsPath);
		}
		/// <summary>
		/// Clears the tree
		/// </summary>
		public void Clear()
		{
			if (_Root != null)
			{
				Clear(_Root);
			}
		}
		/// <summary>
		/// Used for internal purposes
		/// </summary>
		public static RegioApplication RegioApplication
		{
			get
			{
				return _RegioApplication;
			}
		}
		/// <summary>
		/// Gets a list of all legal background projects
		/// </summary>
		public BackgroundProject[] AvailableBackgroundProjects
		{
			get
			{
				return _AvailableBackgroundProjects;
			}
		}
		#endregion

		internal BackgroundProjectTree(RegioApplication app)
		{
			_RegioApplication = app;
		}

		internal void Refresh(string rootDirectory)
		{
            // Any failure while rebuilding is caught and leaves the root null. In that case
            // AvailableBackgroundProjects may still hold the previous array, whose projects have
            // already been closed.
			try
			{
				Clear();
				_Root = null;
                // The reference projects must be initialised before the nodes are built, because
                // FindBackendProject matches files against them.
                _RegioApplication.InternalApplication.InitReferenceProjects(rootDirectory);
				// Only the root directory is scanned; InitNode never adds child folders, so
				// Folders stays empty.
				_Root = new BackgroundProjectTreeNode(rootDirectory, "");
				Collection<BackgroundProject> bkPrjList = new Collection<BackgroundProject>();
				InitNode(_Root, bkPrjList);
				_AvailableBackgroundProjects = new BackgroundProject[bkPrjList.Count];
				if (bkPrjList.Count > 0)
				{
					bkPrjList.CopyTo(_AvailableBackgroundProjects, 0);
				}
				_RegioApplication.BackgroundProjectTreeRefreshed();
			}
			catch
			{
				_Root = null;
			}
		}

		private void InitNode(BackgroundProjectTreeNode node, Collection<BackgroundProject> bkPrjList)
		{
			IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(node.FullDirectoryName);
			
			if (!dirInfo.Exists)
			{
				return;
			}
			List<IO.FileInfo> files = new List<IO.FileInfo>();
			// Both project file extensions are listed together, so the progress total counts files
			// of both kinds.
			files.AddRange(dirInfo.GetFiles("*.symelor"));
			files.AddRange(dirInfo.GetFiles("*.zgfk"));

            Progress pr = null;
            // The flag ensures that only the outermost call reports progress. It is cleared in
            // finally so that the next refresh starts again.
            if (!_isProgressStarted)
            {
                pr = new Progress("Progress_RefreshBackgroundMapsTree", 1, files.Count, 0);
                pr.CanCancel = false;
                pr.Value = 1;
                _RegioApplication.Raise_ProgressStart(pr);
                _isProgressStarted = true;
            }

            try
            {
                for (int i = 0; i < files.Count; i++)
                {
                    IProject backendProject = FindBackendProject(files[i].FullName);
                    // A file that does not match any reference project is skipped and does not
                    // advance the progress value.
                    if (backendProject != null)
                    {
                        // A project with no layout that has a map on its first page is not
                        // wrapped, because wrapping it would load all of its layers for nothing.
                        if (ContainsValidBackgroundMaps(backendProject))
                        {
                            BackgroundProject bkPrj = new BackgroundProject(backendProject, files[i].Name);
                            node.BackgroundProjects.Add(bkPrj);
                            bkPrjList.Add(bkPrj);
                        }
                        if (pr != null)
                        {
                            pr.Value++;
                            _RegioApplication.Raise_ProgressStep(pr);
                        }
                    }
                }
            }
            finally
            {
                if (pr != null)
                {
                    _RegioApplication.Raise_ProgressReset(pr);
                }
                _isProgressStarted = false;
            }
		}

		private bool ContainsValidBackgroundMaps(IProject project)
		{
			foreach(ILayout layout in project.Layouts)
			{
				if (FindFirstMap(layout) != null)
				{
					return true;
				}
			}
			return false;
		}

        internal static IMap FindFirstMap(ILayout iLayout)
		{
			// Only the first page is examined, and the first map element found there is returned.
			IPage page = iLayout.GetFirstPage();
			foreach (ILayoutElement layoutElement in page.Elements)
			{
				if (layoutElement is IMap)
				{
					return (IMap)layoutElement;
				}
			}
			return null;
		}

		private IProject FindBackendProject(string fileName)
		{
			for (int i = 0; i < _RegioApplication.InternalApplication.ReferenceProjects.Length; i++)
			{
				// The match uses the full path and is case-sensitive.
				if (fileName.Equals(_RegioApplication.InternalApplication.ReferenceProjects[i].Name))
				{
					return _RegioApplication.InternalApplication.ReferenceProjects[i];
				}
			}
			return null;

		}

		/// <summary>
		/// The search is depth-first: the projects in a node are checked before its subfolders, and
		/// the first map with an equal key wins. Because keys can be empty, searching for ""
		/// returns the first map that has no LayoutKey.
		/// </summary>
		private BackgroundMap FindLayout(string metadataKey, BackgroundProjectTreeNode bptNode)
		{
            foreach(BackgroundProject bp in bptNode.BackgroundProjects) 
			{
                foreach (BackgroundMap bm in bp.BackgroundMaps)
                {
                    if (bm.MetadataKey == metadataKey)
                    {
                        return bm;
                    }
                }
			}
			for (int i = 0; i < bptNode.Folders.Count; i++)
			{
				BackgroundMap bkMap = FindLayout(metadataKey, bptNode.Folders[i]);
				if (bkMap != null)
				{
					return bkMap;
				}
			}
			return null;
		}

		private void Clear(BackgroundProjectTreeNode bptNode)
		{
			// The projects are closed, but the node collections are left as they are; Refresh
			// replaces the root afterwards.
			for (int i = 0; i < bptNode.BackgroundProjects.Count; i++)
			{
				bptNode.BackgroundProjects[i].Close();
			}
			for (int i = 0; i < bptNode.Folders.Count; i++)
			{
				Clear(bptNode.Folders[i]);
			}
		}
	}
}
