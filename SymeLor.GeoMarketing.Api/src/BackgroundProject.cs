/*
 * Wraps one reference project found on disk and exposes it as a source of background maps and
 * layers. The constructor builds a Project over the backend project and refreshes it with
 * project-content-changed events turned off. It then loads every layer and marks it as a
 * background layer, and turns each layout whose first page holds a map into a BackgroundMap. The
 * caption and key come from project metadata, with the file name as fallback. FindRoutingProject
 * picks a route coupling index whose routing layers all lie in exactly one of the given projects.
 * Close discards the wrapped Project and sets the field to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SymeLor.GeoMarketing.Interfaces;
using System.Collections.ObjectModel;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// Represents a <see cref="Project">project</see> used as back ground map
	/// </summary>
	public class BackgroundProject
	{
		/// <summary>
		/// Backend project handed in by the tree; it supplies FullName, the geocoders and the route
		/// coupling indices.
		/// </summary>
		private IProject _BackendProject;
		private string _FileName = "";
		private BackgroundMapsCollection _BackgroundMaps;
		/// <summary>
		/// API-level Project built over _BackendProject in the constructor; layers, metadata,
		/// relations and the Guid are read from it until Close sets it to null.
		/// </summary>
		private Project _Project;

		/// <summary>
		/// Gets the full path of the project file
		/// </summary>
		public string FullName
		{
			get
			{
				return _BackendProject.Name;
			}
		}
		/// <summary>
		/// Gets the file name of the project, includes the file extension
		/// </summary>
		public string FileName
		{
			get
			{
				return _FileName;
			}
		}
		/// <summary>
		/// Gets all <see cref="BackgroundMap">backgound maps</see> in this project.
		/// </summary>
		public BackgroundMapsCollection BackgroundMaps
		{
			get
			{
				return _BackgroundMaps;
			}
		}
		/// <summary>
		/// Gets the caption of the project
		/// </summary>
		public string BackgroundProjectName
		{
			get
			{
				// The ProjectName metadata takes priority; otherwise the file name without its
				// last extension is used, so "a.b.symelor" gives "a.b".
				if (_Project.Metadata.ContainsKey("ProjectName"))
				{
					return _Project.Metadata["ProjectName"];
				}
				string name = FileName;
				if (name.Contains("."))
				{
					name = name.Substring(0, FileName.LastIndexOf('.'));
				}
				return name;
			}
		}
		/// <summary>
		/// Gets the metadata key of the project
		/// </summary>
		public string BackgroundProjectKey
		{
			get
			{
				if (_Project.Metadata.ContainsKey("ProjectKey"))
				{
					return _Project.Metadata["ProjectKey"];
				}
				// Unlike the caption, this fallback keeps the extension, so "a.b.symelor" gives
				// the key "a.b.symelor" but the caption "a.b".
				return FileName;
			}
		}
		/// <summary>
		/// Gets all layers in this project
		/// </summary>
		public LayerCollection Layers
		{
			get
			{
				return _Project.Layers;
			}
		}
		/// <summary>
		/// Gets a value indicating whether the background project has a guid
		/// </summary>
		public bool HasGuid
		{
			get
			{
				return _Project.HasGuid;
			}
		}
        /// <summary>
        /// Gets the Guid of the project
        /// </summary>
        public Guid Guid
        {
            get
            {
                return _Project.Guid;
            }
        }

		/// <summary>
		/// Returns all background layers in a project, including those inside folders
		/// </summary>
		/// <returns>All background layers in a project</returns>
		public Layer[] GetDefaultLayers()
		{
			Layer[] bkLayers = null;
			ProjectFolder psFolderBk = null;
			ProjectFolderTree folderTree = _Project.ProjectFolderRoot(ProjectResourceType.Layer);
			int i;

			// Only the top-level folders of the layer folder tree are compared by name, and the
			// first folder matching the configured default-layers name is used.
			for (i = 0; i < folderTree.Folders.Count; i++)
			{
				if (folderTree.Folders[i].Name == Shared.AppConfig.DefaultLayersFolderName)
				{
					psFolderBk = folderTree.Folders[i];
					break;
				}
			}
			if (psFolderBk == null)
			{
				// An empty array, not null, is returned when no such folder exists, so callers can
				// iterate the result directly.
				return new Layer[0];
			}
			string[] layerkeys = _Project.GetFolderResources(psFolderBk);
			bkLayers = new Layer[layerkeys.Length];
			i = 0;
			foreach (string key in layerkeys)
			{
				// The result keeps the order of the keys returned for the folder, with one entry
				// per key.
				bkLayers[i] = _Project.Layers[key];
				i++;
			}
			return bkLayers;
		}

		/// <summary>
		/// Copies a background layer to the working project
		/// </summary>
		/// <param name="bkLayer">Background layer to copy</param>
		/// <returns>Layer copied to the working project</returns>
		public Layer CopyLayerToWorkingProject(Layer bkLayer)
		{
			Project workingProject = BackgroundProjectTree.RegioApplication.Project;			
			// The layer is duplicated into the application's working project and then looked up
			// there by the returned key; null comes back when duplication yields nothing or the
			// key is not in the working project's layers.
			ILayer layerProject = bkLayer.InternalLayer.DuplicateToProject(workingProject.InternalProject);
			if (layerProject != null && workingProject.Layers.Exist(layerProject.Key))
			{
				return workingProject.Layers[layerProject.Key];
			}
			return null;
		}

		internal RelationCollection Relations
		{
			get
			{
				return _Project.Relations;
			}
		}
        /// <summary>
        /// Returns the name of the project
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return BackgroundProjectName;
        }


        /// <summary>
        /// Gets the backend project 
        /// </summary>
        public IProject InternalProject
        {
            get
            {
                return _BackendProject;
            }
        }

        public string CountryCode
        {
            get
            {
                // Only the first geocoder the enumeration yields is used, because the loop returns
                // on its first pass; with no geocoders the result is an empty string.
                if(_BackendProject.Geocoders != null && _BackendProject.Geocoders.Count > 0)
                {
                    foreach(IGeocoder geocoder in _BackendProject.Geocoders)
                    {
                        return geocoder.CountryCode;
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Walks the route coupling indices in order and considers those listing layerKey that have
        /// a routing index. Every layer referenced by that routing index must be matched by project
        /// FullName and layer key in backgroundProjects, and the distinct BackgroundProjectKeys of
        /// the matching projects are collected. Example: referenced layers A and B both in project
        /// P give the keys [P], so P is returned and routeCouplingKey becomes the index key. A in P
        /// and B in Q give two keys, so the index is skipped. Without a match the result is null
        /// and the key is empty.
        /// </summary>
        public BackgroundProject FindRoutingProject(out string routeCouplingKey, BackgroundProject[] backgroundProjects, string layerKey)
        {
            BackgroundProject result = null;
            routeCouplingKey = string.Empty;

            foreach (IRouteCouplingIndex couplingIndex in InternalProject.RouteCouplingIndices)
            {
                for (int i = 0; i < couplingIndex.Layers.Length; i++)
                {
                    if (couplingIndex.Layers[i].Key.Equals(layerKey))
                    {
                        List<string> projectKeys = new List<string>();
                        if (couplingIndex.RoutingIndex != null)
                        {
                            bool hasAllLayers = true;
                            for (int j = 0; j < couplingIndex.RoutingIndex.ReferencedLayers.Length; j++)
                            {
                                bool layerFound = false;
                                for (int k = 0; k < backgroundProjects.Length; k++)
                                {
                                    if (couplingIndex.RoutingIndex.ReferencedLayers[j].Project.Name.Equals(backgroundProjects[k].FullName))
                                    {
                                        for (int l = 0; l < backgroundProjects[k].Layers.Count; l++)
                                        {
                                            if (backgroundProjects[k].Layers[l].Key.Equals(couplingIndex.RoutingIndex.ReferencedLayers[j].Key))
                                            {
                                                layerFound = true;
                                                if (projectKeys.Contains(backgroundProjects[k].BackgroundProjectKey))
                                                {
                                                    break;
                                                }
                                                projectKeys.Add(backgroundProjects[k].BackgroundProjectKey);
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (!layerFound)
                                {
                                    hasAllLayers = false;
                                    break;
                                }
                            }
                            // An index is accepted only if no referenced layer is missing and all
                            // of them belong to a single project key.
                            if (hasAllLayers && projectKeys.Count == 1)
                            {
                                for (int k = 0; k < backgroundProjects.Length; k++)
                                {
                                    if (projectKeys[0].Equals(backgroundProjects[k].BackgroundProjectKey))
                                    {
                                        result = backgroundProjects[k];
                                        break;
                                    }
                                }
                                routeCouplingKey = couplingIndex.Key;
                                break;
                            }
                        }
                    }
                }
                // The break above leaves only the loop over the index's layers; this check stops
                // the search over indices once an index key has been chosen.
                if (!string.IsNullOrEmpty(routeCouplingKey))
                {
                    break;
                }
            }
            return result;
        }

        public string GetRouteCouplingIndexName(string routeCouplingKey)
        {
            string result = string.Empty;
            // When no index has the given key, the result stays an empty string.
            IRouteCouplingIndex couplingIndex = (IRouteCouplingIndex)InternalProject.RouteCouplingIndices.GetByKey(routeCouplingKey);
            if (couplingIndex != null)
            {
                result = couplingIndex.Name;
            }
            return result;
        }

		internal BackgroundProject(IProject backendProject, string fileName)
		{
			_BackendProject = backendProject;
			_FileName = fileName;
			Collection<BackgroundMap> bkMaps = new Collection<BackgroundMap>();

			// The Project wrapper is created with an empty name; its contents come from the
			// backend project on Refresh.
			_Project = new Project(BackgroundProjectTree.RegioApplication, "", backendProject);
            // The flag is cleared around Refresh so that loading a background project does not
            // raise the application's project-content-changed event.
            BackgroundProjectTree.RegioApplication.CanRaiseProjectContentChangedEvent = false;
			_Project.Refresh();
            BackgroundProjectTree.RegioApplication.CanRaiseProjectContentChangedEvent = true;
			//Load layers and define them as background layers
			foreach (Layer layer in _Project.Layers)
			{
				// Each layer is loaded as a resource before it is marked as a background layer.
				_Project.LoadResource(layer);
				layer.DefineAsBackgroundLayer();
			}
			//Find maps and define them as background maps
			string metadataKey;
			BackgroundMap bkMap;
			foreach (Layout backgroundLayout in _Project.Layouts)
			{
				// Only layouts whose first page contains a map become background maps; the others
				// are not loaded. The map's metadata key is the layout's "LayoutKey" metadata, or
				// an empty string when it has none.
				IMap map = BackgroundProjectTree.FindFirstMap(backgroundLayout.InternalLayout);
				if (map != null)
				{
					_Project.LoadResource(backgroundLayout);
					metadataKey = "";
					if (backgroundLayout.Metadata.ContainsKey("LayoutKey"))
					{
						metadataKey = backgroundLayout.Metadata["LayoutKey"];
					}
					bkMap = new BackgroundMap(this, backgroundLayout, metadataKey);
					bkMaps.Add(bkMap);
				}
			}
			// The collection is filled once here, and nothing else in this class changes it later.
			_BackgroundMaps = new BackgroundMapsCollection(bkMaps);
		}

		internal void Close()
		{
			// A second call does nothing, because the field is already null after the first.
			if (_Project != null)
			{
				_Project.ThrowAway();
				_Project = null;
			}
		}
	}
}
