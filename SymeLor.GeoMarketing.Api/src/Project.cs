/*
 * Wraps one backend IProject and keeps API wrapper collections for its layouts, layers, relations,
 * embedded resources and two folder trees in step with it. The backend's Changed event drives
 * RefreshAfterContentChange, which marks, adds and sweeps wrappers and then raises
 * ProjectContentChanged on the hosting RegioApplication. Opening and closing go through
 * LoadResource and CloseResource, which raise cancellable application events and keep each
 * resource's level-instance count, and most other operations here call them in matched pairs. The
 * remaining code creates, imports, exports, deletes and groups resources, finds or creates
 * relations, keeps map bookmarks in XML (in a file or in an embedded resource named "Bookmarks"),
 * replaces a region layer by a newer template in three stages (UpdateLayer, then UpdateRelations,
 * then UpdateLayouts), and hands Huff analyses to an IHuff from the internal application.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Xml;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Shared.Huff;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>Class representing a RegioGraph project.</summary>
	public partial class Project
	{
		/// <summary>
		/// Every operation is forwarded to this backend project. Reorganize replaces it, and it
		/// detaches and reattaches the Changed listener around the swap so that only the current
		/// backend feeds RefreshAfterContentChange.
		/// </summary>
		IProject _backendProject;

		/// <summary>
		/// Hosting application: the source of settings, of the Raise_* events that listeners can
		/// cancel, and of the InternalApplication facade for relations, the editor and Huff.
		/// </summary>
		RegioApplication _app;

		string _Filename;
		/// <summary>
		/// The wrapper collections are filled and pruned only by RefreshAfterContentChange: it sets
		/// every entry's Exist flag to false, sets it back to true for each key the backend still
		/// lists, and removes the rest.
		/// </summary>
		LayoutCollection _Layouts;
		LayerCollection _Layers;
		RelationCollection _Relations;
		/// <summary>
		/// RefreshEmbeddedResources replaces this collection with a new instance on each refresh,
		/// so a reference taken from EmbeddedResources earlier keeps the earlier set.
		/// </summary>
		EmbeddedResourceCollection _EmbeddedResources;

		/// <summary>
		/// Both trees start as null, are built lazily on the first refresh, and are set back to
		/// null by Reorganize so that the following refresh rebuilds them from the new backend
		/// project.
		/// </summary>
		ProjectFolderTree _LayoutFolderTree;
		ProjectFolderTree _LayerFolderTree;

		/// <summary>
		/// Close sets this to false so that CloseResources skips the cancellable
		/// BeforeCloseAllResources event while the project itself is being closed, and sets it back
		/// to true afterwards.
		/// </summary>
		bool _FireCloseAllResourcesEvent = true;

		/// <summary>
		/// Re-entrancy guard: it is true only while CloseResource asks the GUI to hide a resource.
		/// Any CloseResource call made during that hiding returns false at once.
		/// </summary>
		bool _SettingResourceInvisible;

		/// <summary>
		/// In-memory bookmark list. SetBookmarks and the load methods replace or fill it, and
		/// GetBookmarks hands out a new collection that holds the same MapBookmark objects.
		/// </summary>
		System.Collections.ObjectModel.Collection<MapBookmark> _bookmarks = new System.Collections.ObjectModel.Collection<MapBookmark>();

		/// <summary>Gets the project metadata.</summary>
		/// <returns>Project metadata.</returns>
		public IDictionary<string, string> Metadata
		{
			get { return _backendProject.Metadata; }
		}

		/// <summary>
		/// Returns name unchanged if no resource of that type has it. Otherwise it tries "name
		/// (1)", "name (2)" and so on. For example, with "Berlin" and "Berlin (1)" taken it returns
		/// "Berlin (2)". A name is kept to its first 64 characters, as the Backend keeps it, and a
		/// suffix goes within them.
		/// </summary>
		public string GetUniqueResourceName(string name, ProjectResourceType it)
		{
			int i = 1;
			// The first candidate is the name itself, cut to 64 characters, so a free name of up
			// to 64 characters comes back unchanged.
			string newName = name.Length > 64 ? name.Substring(0, 64) : name;
			// SearchResource compares names exactly with ==, so "berlin" and "Berlin" count as
			// different names.
			ProjectResource resource = SearchResource(newName, it);
			// The loop ends at the first free candidate or once i reaches 10000. In the second
			// case the last candidate, with suffix " (9999)", is returned without being checked
			// again.
			while (resource != null && i < 10000)
			{
				string suffix = " (" + i + ")";
				// Each suffix is built from the original name, not from the previous candidate. A
				// 70-character name with " (1)" (4 characters) becomes its first 60 characters
				// plus " (1)", 64 in all.
				newName = (name.Length + suffix.Length > 64 ? name.Substring(0, 64 - suffix.Length) : name) + suffix;
				resource = SearchResource(newName, it);
				i++;
			}
			return newName;
		}

		/// <summary>Gets the hosting <see cref="RegioApplication"/>.</summary>
		public RegioApplication Application
		{
			get { return _app; }
		}

		/// <summary>
		/// Cuts the zones of each location to the objects of clipLayer whose clipColumn value equals
		/// the location's locationColumn value, or without columns (clip by position) to the objects of
		/// clipLayer at the location. The zones of a location are the zoneLayer objects that the zone
		/// creation's custom relation pairs with it (with overlapping zones a piece has several
		/// locations and keeps what lies on the clip objects of any of them), without one those that
		/// overlap it. Needs the editor.
		/// </summary>
		public void ClipZones(Layer zoneLayer, Layer clipLayer, Layer locationLayer, Column clipColumn, Column locationColumn, int[] usedLocationKeys)
		{
			// All clip object keys are read once. Only the column-matching branch below uses them.
			int[] clipObjectKeys = clipLayer.GetAllObjectKeys();
			Relation zoneLocations = null;
			// Among the relations of zoneLayer, only the first Custom relation that touches
			// locationLayer at either end is used. Any later match is ignored.
			foreach (Relation relation in GetLayerRelations(zoneLayer))
				if (zoneLocations == null && relation.Type == RelationType.Custom && (relation.InternalRelation.FromLayer == locationLayer.InternalLayer || relation.InternalRelation.ToLayer == locationLayer.InternalLayer)) zoneLocations = relation;
			// Maps a zone key to the clip keys gathered from all its locations. A zone paired with
			// two locations receives both lists, duplicates included, and is clipped once against
			// their combined objects.
			Dictionary<int, List<int>> clipKeysOfZones = new Dictionary<int, List<int>>();
			// All clipping goes through this one editor session, which the using block disposes
			// after the last Clip call.
			using (SymeLor.GeoMarketing.Interfaces.Editor.IEditorSession session = _app.InternalApplication.EditorFacade.CreateEditorSession(_backendProject))
			{
				foreach (int locationKey in usedLocationKeys)
				{
					List<int> clipKeys = new List<int>();
					if (clipColumn == null)
					{
						// Position mode: the clip objects are the clipLayer objects that overlap
						// this single location. A null result counts as none.
						int[] keysAtLocation = clipLayer.GetOverlappedObjectKeys(locationLayer, new int[] { locationKey }, false);
						if (keysAtLocation != null) clipKeys.AddRange(keysAtLocation);
					}
					else
					{
						// Matching compares formatted text, so two values match only when their
						// display strings are equal.
						string value = locationLayer.GetFormattedValue(locationLayer.GetObjectIndex(locationKey), locationColumn.Index);
						foreach (int clipKey in clipObjectKeys)
						{
							// Linear scan of every clip object for each location, so the work
							// grows as locations times clip objects.
							if (clipLayer.GetFormattedValue(clipLayer.GetObjectIndex(clipKey), clipColumn.Index) == value) clipKeys.Add(clipKey);
						}
					}
					// The relation direction decides the key conversion: when zoneLayer is the
					// relation's From layer, the location key (on the To side) is converted
					// To→From to reach the zones, and From→To otherwise.
					int[] zoneKeys = zoneLocations == null ? zoneLayer.GetOverlappedObjectKeys(locationLayer, new int[] { locationKey }, false)
						: zoneLocations.InternalRelation.FromLayer == zoneLayer.InternalLayer ? zoneLocations.ConvertObjectKeys_ToFrom(new int[] { locationKey }) : zoneLocations.ConvertObjectKeys_FromTo(new int[] { locationKey });
					// A location with no clip objects or no zones adds nothing. Its zones are
					// clipped only if another location supplies clip objects for them.
					if (clipKeys.Count == 0 || zoneKeys == null) continue;
					foreach (int zoneKey in zoneKeys)
					{
						if (!clipKeysOfZones.ContainsKey(zoneKey)) clipKeysOfZones[zoneKey] = new List<int>();
						clipKeysOfZones[zoneKey].AddRange(clipKeys);
					}
				}
				// One Intersect clip per zone against all its gathered clip objects, so the zone
				// keeps the parts that lie on any of them.
				foreach (KeyValuePair<int, List<int>> zone in clipKeysOfZones)
					session.Clip(zoneLayer.BackendLayer, new int[] { zone.Key }, clipLayer.BackendLayer, zone.Value.ToArray(), SymeLor.GeoMarketing.Interfaces.Editor.PolygonClipOperation.Intersect);
			}
		}

		/// <summary>Refreshes the project.</summary>
		public void Refresh()
		{
			// Passing null keys makes the refresh raise ProjectContentChanged with null key
			// arrays, the general "something changed" form.
			RefreshAfterContentChange(null);
		}

		/// <summary>Forces all open resources in this project to close.</summary>
		/// <returns><b>true</b> if all resources could be closed. <b>false</b> otherwise.</returns>
		public bool CloseResources()
		{
			// The global cancellable event fires only when CloseResources is called directly.
			// Project.Close suppresses it through _FireCloseAllResourcesEvent.
			if (_FireCloseAllResourcesEvent)
			{
				CancelEventArgs cancelEventArgs = new CancelEventArgs(false);
				_app.Raise_BeforeCloseAllResources(cancelEventArgs);
				if (cancelEventArgs.Cancel)
				{
					return false;
				}
			}

			string resourceKey = null;

			//this unnatural code withstands resources using other resources, for example charts
			//(measurement factory, geopositions)
			int i;
			// Each layout's BeforeClose event is switched off, and the layout is then closed again
			// and again while it is still open locally, because each CloseResource call releases
			// only one level instance.
			for (i = 0; i < _Layouts.Count; i++)
			{
				resourceKey = _Layouts[i].Key;	
				_Layouts[i].FireBeforeCloseEvent = false;
				// A close can remove the layout from _Layouts, so the key is checked again before
				// each try, and the loop stops once the entry is gone.
				while (_Layouts.Exist(resourceKey) && _Layouts[i].IsLocalOpen)
				{
					CloseResource(_Layouts[i]);
				}
				// If the layout survives, its BeforeClose flag is switched back on. If it was
				// removed, i is decremented so the entry that moved into slot i is visited next.
				if (_Layouts.Exist(resourceKey))
				{
					//close did not work, even if resource was still open
					_Layouts[i].FireBeforeCloseEvent = true;
				}
				else
				{
					i--;
				}
			}

			// Layers are handled per structure (a base layer followed by its owner and alternative
			// owner chain) and closed from the end of the array backwards, so owner layers are
			// closed before the layers they aggregate.
			List<Layer[]> layerStructures = CreateLayerStructuresWithAlternatives();
			for (int a = 0; a < layerStructures.Count; a++)
			{
				Layer[] layerStructure = layerStructures[a];
				for (int l = layerStructure.Length - 1; l >= 0; l--)
				{
					resourceKey = layerStructure[l].Key;
					if (_Layers.Exist(resourceKey))
					{
						_Layers[resourceKey].FireBeforeCloseEvent = false;
						// The loop repeats while level instances remain. For example, a layer
						// loaded three times needs three CloseResource calls.
						while (_Layers.Exist(resourceKey) && _Layers[resourceKey].LevelInstances > 0) 
						{
							CloseResource(_Layers[resourceKey]);
						}
						// The structure is a fixed array that does not shrink, so after a removal
						// l++ makes the loop revisit the same position, where the key is now gone
						// and is skipped.
						if (_Layers.Exist(resourceKey))
						{
							//close did not work, even if resource was still open
							_Layers[resourceKey].FireBeforeCloseEvent = true;
						}
						else
						{
							l++;
						}
					}
				}
			}
			// Returns true even when some resources stayed open with their flag restored. Only a
			// cancelled BeforeCloseAllResources event yields false.
			return true;
		}

		/// <summary>Creates a new layout with the default size in the default layout folder.</summary>
		/// <param name="Name">Layout name.</param>
		/// <param name="Folder">The ProjectFolder where the layout will be placed.<br></br><br>If null, the layout is placed in the top folder</br></param>
		/// <returns>New layout object.</returns>
		public Layout NewLayout(string Name, ProjectFolder Folder)
		{
			// Uses the application's default layout size with zero header and footer margins and
			// no template.
			return NewLayout(Name, Folder, _app.Settings.DefaultLayoutSize, 0, 0);
		}

		/// <summary>Creates a new layout with the given size in the given layout folder.</summary>
		/// <param name="Name">Layout name.</param>
		/// <param name="Folder">The ProjectFolder where the layout will be placed.<br></br><br>If null, the layout is placed in the top folder.</br></param>
		/// <param name="size">Layout size.</param>
		/// <returns>New layout object.</returns>
		[Obsolete]
		public Layout NewLayout(string Name, ProjectFolder Folder, Size size)
		{
			// Obsolete overload: same as the margin overload with zero margins and no default
			// template.
			return NewLayout(Name, Folder, size, false);
		}

		/// <summary>Creates a new layout with the given size in the given layout folder.</summary>
		/// <param name="Name">Layout name.</param>
		/// <param name="Folder">The ProjectFolder where the layout will be placed.<br></br><br>If null, the layout is placed in the top folder.</br></param>
		/// <param name="size">Layout size.</param>
		/// <returns>New layout object.</returns>
		public Layout NewLayout(string Name, ProjectFolder Folder, Size size, int headerMargin, int footerMargin)
		{
			return NewLayout(Name, Folder, size, false, headerMargin, footerMargin);
		}

		public Layout NewLayout(string name, ProjectFolder folder, Size size, bool useDefaultLayoutTemplate)
		{
			return NewLayout(name, folder, size, useDefaultLayoutTemplate, 0, 0);
		}

		public Layout NewLayout(string name, ProjectFolder folder, Size size, bool useDefaultLayoutTemplate, int headerMargin, int footerMargin)
		{
			// A null folder means the root folder of the backend's layout folder tree.
			IProjectFolder bFolder = folder == null ? _backendProject.GetProjectFolderTree(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layout).Folder : folder.BackendFolder;

			// The backend creates the layout. The API wrapper only appears once the backend's
			// Changed event has run RefreshAfterContentChange, which is why the lookup below can
			// return null at first.
			ILayout newBackendLayout = _backendProject.CreateLayout(name, size, bFolder, headerMargin, footerMargin);
			Layout layout = (Layout)GetResource(newBackendLayout.Key);
			// Polls up to 50 times, pumping Windows messages and sleeping 50 ms each time (about
			// 2.5 s of sleep in all), for the wrapper to appear. If it never does, layout stays
			// null.
			for (int i = 0; layout == null && i < 50; i++)
			{
				System.Windows.Forms.Application.DoEvents();
				System.Threading.Thread.Sleep(50);
				layout = (Layout)GetResource(newBackendLayout.Key);
			}
			// With a template, the layout is loaded, given the portrait or landscape template
			// file, saved, and closed again in the finally block.
			if (useDefaultLayoutTemplate)
			{
				layout.Project.LoadResource(layout);
				try
				{
					Size s = newBackendLayout.GetSections()[0].Size;

					// A section whose height is at least its width counts as portrait: 210×297 and
					// 200×200 take the portrait template, 297×210 takes the landscape one.
					if (s.Height >= newBackendLayout.GetSections()[0].Size.Width)
					{
						// The template is applied only if its file exists. Otherwise the layout is
						// saved unchanged.
						if (File.Exists(Application.Settings.PortraitLayoutTemplate))
						{
							ILayout backendTmpLayout = _backendProject.ImportLayoutTemplate(Application.Settings.PortraitLayoutTemplate);
							// The imported template layout is opened once just for ApplyTemplate
							// and closed again. ResetDirty clears the change flag set by applying
							// the template before the explicit Save below.
							backendTmpLayout.OpenOnce();
							layout.InternalLayout.ApplyTemplate(backendTmpLayout, true);
							layout.InternalLayout.ResetDirty();
							backendTmpLayout.CloseOnce();
						}
					}
					else
					{
						if (File.Exists(Application.Settings.LandscapeLayoutTemplate))
						{
							ILayout backendTmpLayout = _backendProject.ImportLayoutTemplate(Application.Settings.LandscapeLayoutTemplate);
							backendTmpLayout.OpenOnce();
							layout.InternalLayout.ApplyTemplate(backendTmpLayout, true);
							layout.InternalLayout.ResetDirty();
							backendTmpLayout.CloseOnce();
						}
					}
					layout.Save();
				}
				finally
				{
					// The finally block closes the layout even when applying the template throws,
					// which balances the LoadResource call above.
					layout.Project.CloseResource(layout);
				}
			}

			// The size just used becomes the new default, so later calls of NewLayout(name,
			// folder) create layouts of this size.
			if (size != Application.Settings.DefaultLayoutSize)
			{
				Application.Settings.DefaultLayoutSize = size;
			}
			return layout;
		}

		/// <summary>Creates a new layer in the default layer folder.</summary>
		/// <param name="name">Layer name.</param>
		/// <param name="type">Layer type.</param>
		/// <param name="Folder">The ProjectFolder where the layer will be placed.<br></br><br>If null, the layer is placed in the top folder.</br></param>
		/// <returns>New layer object.</returns>
		public Layer NewLayer(string name, LayerType type, ProjectFolder Folder)
		{
			// A null folder means the root of the layer folder tree. The same wait for the wrapper
			// as in NewLayout follows, and the method returns null if the wrapper never appears.
			IProjectFolder bFolder = Folder == null ? _backendProject.GetProjectFolderTree(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layer).Folder : Folder.BackendFolder;

			ILayer newBackendLayer = _backendProject.CreateLayer(name, ApiTools.ToShared(type), bFolder);
			Layer layer = (Layer)GetResource(newBackendLayer.Key);
			// Up to 50 rounds of DoEvents plus a 50 ms sleep give the backend change event time to
			// add the wrapper to _Layers.
			for (int i = 0; layer == null && i < 50; i++)
			{
				System.Windows.Forms.Application.DoEvents();
				System.Threading.Thread.Sleep(50);
				layer = (Layer)GetResource(newBackendLayer.Key);
			}
			return layer;
		}

		/// <summary>Automatic save if there are unsaved changes.</summary>
		public void AutoSaveForRecovery()
		{
			try
			{
				// Every exception is swallowed, so a failed recovery save changes nothing and
				// tells no one.
				_backendProject.AutoSaveForRecovery();
			}
			catch
			{
				//everything stays as is, no message to the user
			}
		}

		/// <summary>Gets time elapsed where unsaved changes were made.</summary>
		/// <returns>Time elapsed where unsaved changes were made.</returns>
		public TimeSpan GetUnrecoverableTime()
		{
			return _backendProject.UnrecoverableTime;
		}

		/// <summary>Load resource into memory.</summary>
		/// <remarks>Same as <see cref="RegioApplication.LoadResource"/>.</remarks>
		/// <returns><b>true</b> if the resource was successfully loaded. <b>false</b> otherwise.</returns>
		public bool LoadResource(ProjectResource resource)
		{
			// A listener can cancel the load, in which case the resource is neither opened nor
			// counted and false is returned.
			CancelEventArgs cancelEventArgs = new CancelEventArgs(false);
			_app.Raise_BeforeLoadResource(resource, cancelEventArgs);
			if (cancelEventArgs.Cancel)
			{
				return false;
			}
			// Opening is followed by an increase of the level-instance count. Each successful
			// LoadResource needs one matching CloseResource to bring the count back down.
			resource.Open();
			resource.UpdateLevelInstances(true);
			return true;
		}

		/// <summary>Close resource.</summary>
		/// <param name="resource">The resource being closed.</param>
		/// <returns><b>true</b> if the resource was successfully closed. <b>false</b> otherwise.</returns>
		/// <remarks>Call <see cref="RegioApplication.CloseResource"/>.</remarks>
		public bool CloseResource(ProjectResource resource)
		{
			// Returns false while the GUI is hiding a resource inside an outer CloseResource call,
			// so a close triggered from there does nothing.
			if (_SettingResourceInvisible)
			{
				return false;
			}
			// The cancellable BeforeCloseResource event is raised only when this close releases
			// the last instance and the resource's own flag allows it. CloseResources turns that
			// flag off.
			if (resource.FireBeforeCloseEvent && resource.LevelInstances == 1)
			{
				CancelEventArgs cancelEventArgs = new CancelEventArgs(false);
				_app.Raise_BeforeCloseResource(resource, cancelEventArgs);
				if (cancelEventArgs.Cancel)
				{
					return false;
				}
			}
			// ResourceClosing cannot be cancelled. It is raised only when the last instance is
			// released, after the cancel chance above.
			if (resource.LevelInstances == 1)
			{
				_app.Raise_ResourceClosing(resource);
			}
			//this workaround withstands crashes if you close a dependent resource, 
			//which then would automatically close its dependee
			if (resource.LevelInstances == 1)
			{
				// The GUI views are hidden before Close while the guard flag is set, so any nested
				// close the GUI starts returns false instead of closing the resource a second
				// time.
				_SettingResourceInvisible = true;
				_app.GuiManager_SetResourceVisible(resource, false);	
				_SettingResourceInvisible = false;
			}

			// A disposed resource skips Close but the call still returns true.
			if (!resource.IsDisposed)
			{
				resource.Close();
				// The level count is decreased only while it is positive, so it does not go below
				// zero.
				if (resource.LevelInstances > 0)
					resource.UpdateLevelInstances(false);
			}
			return true;
		}

		/// <summary>Deletes all the objects of a group of resources.</summary>
		/// <param name="resources">Resources to be deleted.</param>
		public void DeleteResources(ProjectResource[] resources)
		{
			DeleteResources(resources, true);
		}

		/// <summary>Deletes all the objects of a group of resources.</summary>
		/// <param name="resources">Resources to be deleted.</param>
		/// <param name="checkReferences">Check for references between the resources.</param>
		public void DeleteResources(ProjectResource[] resources, bool checkReferences)
		{
			for (int i = 0; i < resources.Length; i++)
			{
				// Aggregation-level layers (with both an owner and a member layer) are removed
				// directly through DeleteAggregationLevel, which skips the open checks, reference
				// checks and BeforeDeleteResource event that DeleteResource applies.
				if (resources[i] is Layer && ((Layer)resources[i]).OwnerLayer != null && ((Layer)resources[i]).MemberLayer != null)
				{
					((Layer)resources[i]).InternalLayer.DeleteAggregationLevel();
				}
				else
				{
					DeleteResource(resources[i], checkReferences);
				}
			}
		}

		public void DeleteResource(ProjectResource resource)
		{
			DeleteResource(resource, true);
		}

		void DeleteResource(ProjectResource resource, bool checkReferences)
		{
			// Being open in another session is checked first, then being open locally. Both throw
			// with the resource name.
			if (resource.IsOpenElsewhere)
			{
				throw new RegioApplicationException(ExceptionReason.CannotDeleteResource_ResourceIsOpenElsewhere, resource.Name);
			}
			if (resource.IsLocalOpen)
			{
				throw new RegioApplicationException(ExceptionReason.CannotDeleteResource_ResourceIsOpen, resource.Name);
			}

			if (resource is Layer)
			{
				// Reference check: it collects the keys of every layer used in any layout, then
				// walks the layer together with all its owner and alternative owner layers. Any
				// hit throws. For example, deleting a base layer whose owner layer appears on a
				// layout fails.
				if (checkReferences)
				{
					Dictionary<string, bool> containedLayers = new Dictionary<string, bool>();
					foreach (Layout layout in Layouts)
					{
						foreach (string layerKey in layout.GetContainedLayers(null).Keys)
						{
							containedLayers[layerKey] = true;
						}
					}
					// AddLayerRecursive puts the layer itself first, then its owner chain and its
					// alternative owner chains.
					List<Layer> structure = new List<Layer>();
					Layer lay = (Layer)resource;
					AddLayerRecursive(structure, lay);

					foreach (Layer layer in structure)
					{
						if (containedLayers.ContainsKey(layer.Key))
						{
							throw new RegioApplicationException(ExceptionReason.CannotDeleteResource_ReferencesIndicated, resource.Name);
						}
					}
				}
			}

			// The cancellable event is raised only after all checks have passed. A cancel returns
			// silently.
			CancelEventArgs cancelEventArgs = new CancelEventArgs(false);
			Application.Raise_BeforeDeleteResource(resource, cancelEventArgs);
			if (cancelEventArgs.Cancel)
			{
				return;
			}

			string key = resource.Key;

			// The wrapper is not removed here. Once the backend member is gone, the next backend
			// change refresh sweeps it out of the collection.
			if (resource is Layer && ((Layer)resource).MemberLayer != null && ((Layer)resource).OwnerLayer != null)
			{
				((Layer)resource).InternalLayer.DeleteAggregationLevel();
			}
			else
			{
				_backendProject.DeleteMember(key);
			}
		}

		/// <summary>Imports a template.</summary>
		/// <param name="filename">Filename.</param>
		/// <param name="Folder">The ProjectFolder where the layer will be placed.<br></br><br>If null, the layer is placed in the top folder.</br></param>
		/// <returns>The newly imported layer.</returns>
		public Layer ImportTemplate(string filename, ProjectFolder Folder, Progress OuterProgress)
		{
			// Public file overload. It does not collect the other imported layers.
			return ImportTemplate(filename, Folder, OuterProgress, null);
		}

		// imported, if given, gets every layer of the file, not only the first that is returned.
		Layer ImportTemplate(string filename, ProjectFolder Folder, Progress OuterProgress, ArrayList imported)
		{
			ILayer[] iLayers;
			try
			{
				IProjectFolder bFolder = Folder == null ? _backendProject.GetProjectFolderTree(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layer).Folder : Folder.BackendFolder;

				// The backend imports every layer of the file into bFolder. OuterProgress may be
				// null, and it is the only way to cancel.
				iLayers = _backendProject.ImportTemplate(filename, OuterProgress, bFolder);

				// A cancelled progress or an empty result returns null.
				if (OuterProgress != null && OuterProgress.Cancelled || iLayers == null || iLayers.Length == 0)
				{
					return null;
				}

				// Only the first imported layer is checked for a clash: another layer with a
				// different key and the same name. For example, with "Cities" already present, the
				// imported "Cities" is renamed to "Cities (1)".
				bool different = false;
				for (int i = 0; i < _Layers.Count; ++i)
				{
					if (iLayers[0].Name.Equals(Layers[i].Name) && !iLayers[0].Key.Equals(_Layers[i].Key))
					{
						different = true;
						break;
					}
				}
				if (different)
				{
					iLayers[0].Name = GetUniqueResourceName(iLayers[0].Name, ProjectResourceType.Layer);
				}
			}
			catch (TransactionCancelledException)
			{
				//prg will be cancelled
				return null;
			}
			catch (Exception ex)
			{
				//template could not be imported
				if (ex is FormatException && ex.Message == "Err_NoGeoCoordinates")
				{
					// Only a FormatException carrying this exact message becomes the missing geo
					// positions reason. Every other failure becomes InvalidTemplateFile with the
					// file name and the original message.
					throw new RegioApplicationException(ExceptionReason.LayerDoesntContainGeoPositions, filename);
				}
				else
				{
					throw new RegioApplicationException(ExceptionReason.InvalidTemplateFile, new object[] { filename, ex.Message });
				}
			}
			// A cancel surfaces through TransactionCancelledException as a null result, not as an
			// exception.
			return Imported(iLayers, imported);
		}

		public Layer ImportTemplate(Stream sourceStream, ProjectFolder Folder, Progress OuterProgress)
		{
			ILayer[] iLayers;
			try
			{
				IProjectFolder bFolder = Folder == null ? _backendProject.GetProjectFolderTree(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layer).Folder : Folder.BackendFolder;

				// Stream overload: same flow as the file overload, but errors carry an empty name,
				// and only the first layer's wrapper is returned.
				iLayers = _backendProject.ImportTemplate(sourceStream, OuterProgress, bFolder);

				if (OuterProgress != null && OuterProgress.Cancelled || iLayers == null || iLayers.Length == 0)
				{
					return null;
				}

				bool different = false;
				for (int i = 0; i < _Layers.Count; ++i)
				{
					if (iLayers[0].Name.Equals(Layers[i].Name) && !iLayers[0].Key.Equals(_Layers[i].Key))
					{
						different = true;
						break;
					}
				}
				if (different)
				{
					iLayers[0].Name = GetUniqueResourceName(iLayers[0].Name, ProjectResourceType.Layer);
				}
			}
			catch (TransactionCancelledException)
			{
				//prg will be cancelled
				return null;
			}
			catch (Exception ex)
			{
				//template could not be imported
				if (ex is FormatException && ex.Message == "Err_NoGeoCoordinates")
				{
					throw new RegioApplicationException(ExceptionReason.LayerDoesntContainGeoPositions, "");
				}
				else
				{
					throw new RegioApplicationException(ExceptionReason.InvalidTemplateFile, new object[] { "", ex.Message });
				}
			}
			// The wrapper is looked up by key, so it is null if the refresh has not yet added it.
			return (Layer)GetResource(iLayers[0].Key);
		}

		// The wrapper of the file's first layer; imported, if given, gets those of all its layers.
		Layer Imported(ILayer[] iLayers, ArrayList imported)
		{
			// Only layers whose wrapper already exists are added, so a layer the refresh has not
			// reached yet is missing from imported.
			if (imported != null)
				foreach (ILayer l in iLayers)
					if (GetResource(l.Key) != null)
						imported.Add(GetResource(l.Key));
			return (Layer)GetResource(iLayers[0].Key);
		}

		public Layer ImportTemplate(TemplateFile tf, ProjectFolder Folder, Progress OuterProgress)
		{
			return ImportTemplate(tf, Folder, OuterProgress, null);
		}

		// imported, if given, gets every layer of the file, not only the first that is returned.
		Layer ImportTemplate(TemplateFile tf, ProjectFolder Folder, Progress OuterProgress, ArrayList imported)
		{
			ILayer[] iLayers;
			try
			{
				IProjectFolder bFolder = Folder == null ? _backendProject.GetProjectFolderTree(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layer).Folder : Folder.BackendFolder;

				// The template file's Origin is handed to the backend. Clash renaming and error
				// mapping match the file overload, but with tf.Name in the messages.
				iLayers = _backendProject.ImportTemplate(tf.Origin, OuterProgress, bFolder);

				if (OuterProgress != null && OuterProgress.Cancelled || iLayers == null || iLayers.Length == 0)
				{
					return null;
				}

				bool different = false;
				for (int i = 0; i < _Layers.Count; ++i)
				{
					if (iLayers[0].Name.Equals(Layers[i].Name) && !iLayers[0].Key.Equals(_Layers[i].Key))
					{
						different = true;
						break;
					}
				}
				if (different)
				{
					iLayers[0].Name = GetUniqueResourceName(iLayers[0].Name, ProjectResourceType.Layer);
				}
			}
			catch (TransactionCancelledException)
			{
				//prg will be cancelled
				return null;
			}
			catch (Exception ex)
			{
				//template could not be imported
				if (ex is FormatException && ex.Message == "Err_NoGeoCoordinates")
				{
					throw new RegioApplicationException(ExceptionReason.LayerDoesntContainGeoPositions, tf.Name);
				}
				else
				{
					throw new RegioApplicationException(ExceptionReason.InvalidTemplateFile, new object[] { tf.Name, ex.Message });
				}
			}
			return Imported(iLayers, imported);
		}

		/// <summary>
		/// The type of the first entry picks the branch, and every entry is cast to that type. A
		/// list of any other type returns an empty list.
		/// </summary>
		public ArrayList ImportTemplates(ArrayList src, string ParentFolderKey)
		{
			ArrayList al = new ArrayList();
			if (src == null || src.Count == 0)
			{
				return al;
			}
			Progress prg = null;
			int i = 0;
			// In the folder branch only src[0] is imported (with its whole subtree). Further
			// entries are not read.
			if (src[0].GetType() == typeof(TemplateFolder))
			{
				TemplateFolder tfldr = (TemplateFolder)src[0];
				i = CountTemplates(tfldr);
				// A progress bar appears only for more than one template. A folder with 3
				// templates gets a cancellable range 1..3, while a single template runs without
				// progress, so it cannot be cancelled.
				if (i > 1)
				{
					prg = new Progress("Progress_ImportTemplates", 1, i, 1, true);
					Application.Raise_ProgressStart(prg);
				}

				try
				{
					ImportTemplates(tfldr, ParentFolderKey, null, al, prg);
				}
				catch
				{
					// Errors are swallowed only when the user cancelled the progress. Without a
					// progress bar (one template), an error is always rethrown.
					if (prg != null)
					{
						// The progress is reset before the rethrow decision, so the bar closes on
						// every failure path.
						Application.Raise_ProgressReset(prg);
						if (!prg.Cancelled)
						{
							throw;
						}
					}
					else
					{
						throw;
					}
				}
				if (prg != null)
				{
					Application.Raise_ProgressReset(prg);
				}
			}
			else if (src[0].GetType() == typeof(TemplateFile))
			{
				// Each file goes into the folder with ParentFolderKey. The private ImportTemplate
				// helper steps the progress after each file.
				ArrayList tFiles = src;
				i = tFiles.Count;
				if (i > 1)
				{
					prg = new Progress("Progress_ImportTemplates", 1, i, 1, true);
					Application.Raise_ProgressStart(prg);
				}

				for (int n = 0; n < i; n++)
				{
					// Cancellation is checked before each file, and the layers imported so far are
					// returned.
					if (prg != null && prg.Cancelled)
					{
						Application.Raise_ProgressReset(prg);
						return al;
					}
					TemplateFile tmplFile = (TemplateFile)tFiles[n];
					try
					{
						ImportTemplate(tmplFile, ParentFolderKey, al, prg);
					}
					catch
					{
						if (prg != null)
						{
							Application.Raise_ProgressReset(prg);
							if (!prg.Cancelled)
							{
								throw;
							}
						}
						else
						{
							throw;
						}
					}
				}
				if (prg != null)
				{
					Application.Raise_ProgressReset(prg);
				}
			}
			else if (src[0].GetType() == typeof(string))
			{
				// Entries are file paths. Paths the application cannot import are skipped but
				// still advance the progress, so the bar reaches its end.
				i = src.Count;
				if (i > 1)
				{
					prg = new Progress("Progress_ImportTemplates", 1, i, 1, true);
					Application.Raise_ProgressStart(prg);
				}

				ProjectFolder fldr = SearchFolder(ParentFolderKey, ProjectResourceType.Layer);
				for (int n = 0; n < i; n++)
				{
					if (prg != null && prg.Cancelled)
					{
						Application.Raise_ProgressReset(prg);
						return al;
					}
					if (Application.CanImportTemplate((string)src[n]))
					{
						try
						{
							// Unlike the other branches, a failure here is rethrown even when the
							// progress was cancelled.
							ImportTemplate((string)src[n], fldr, prg, al);
						}
						catch
						{
							if (prg != null)
							{
								Application.Raise_ProgressReset(prg);
							}
							throw;
						}
					}
					if (prg != null)
					{
						prg.Value += 1;
						Application.Raise_ProgressStep(prg);
					}
				}
				if (prg != null)
				{
					Application.Raise_ProgressReset(prg);
				}
			}
			return al;
		}

		public ArrayList ImportTemplates(TemplateFolder folder, string ParentFolderKey, System.Collections.ObjectModel.Collection<string> ExcludedLayers)
		{
			ArrayList al = new ArrayList();
			// A null folder yields an empty list without any progress.
			if (folder == null)
			{
				return al;
			}

			Progress prg = null;
			// The count covers the whole subtree, excluded templates included, because those also
			// step the progress.
			int i = CountTemplates(folder);
			if (i > 1)
			{
				prg = new Progress("Progress_ImportTemplates", 1, i, 1, true);
				Application.Raise_ProgressStart(prg);
			}

			try
			{
				ImportTemplates(folder, ParentFolderKey, ExcludedLayers, al, prg);
			} 
			catch
			{
				if (prg != null)
				{
					Application.Raise_ProgressReset(prg);
				}
				// Errors are swallowed only after a user cancel. Without a progress bar (at most
				// one template) every error propagates.
				if (prg == null || !prg.Cancelled)
				{
					throw;
				}
			}
			if (prg != null)
			{
				Application.Raise_ProgressReset(prg);
			}

			return al;
		}

		public bool ExportLayerAsTemplate(Layer layer, string filename, LayerExportFormat exportFormat, bool withOwners, string layerName)
		{
			try
			{
				// No progress object is passed. A TransactionCancelledException from the filter
				// gives false, and any other exception propagates.
				exportFormat.InternalFilter.Export(layer.BackendLayer, filename, this.Application.InternalApplication, InternalProject, null, withOwners, layerName);
			}
			catch (TransactionCancelledException)
			{
				//prg will be cancelled
				return false;
			}
			catch
			{
				throw;
			}
			return true;
		}

		public bool ExportLayerAsTemplate(Layer layer, Stream targetStream, LayerExportFormat exportFormat, bool withOwners, string layerName)
		{
			try
			{
				exportFormat.InternalFilter.Export(layer.BackendLayer, targetStream, this.Application.InternalApplication, InternalProject, null, withOwners, layerName);
			}
			catch (TransactionCancelledException)
			{
				//prg will be cancelled
				return false;
			}
			catch
			{
				throw;
			}
			return true;
		}

		public Layout ImportLayout(Stream sourceStream, ProjectFolder Folder)
		{
			ILayout iLayout = null;
			try
			{
				ILayer[] iLayers;
				IProjectFolder bFolder = Folder == null ? _backendProject.GetProjectFolderTree(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layout).Folder : Folder.BackendFolder;
				// The backend returns the imported layout and, through iLayers, the layers that
				// came with it. Both are renamed below when their names clash.
				iLayout = InternalProject.ImportLayout(sourceStream, null, bFolder, out iLayers);
				// A clash is a resource of the same type with the same name but a different key.
				// For example, importing "Overview" next to an existing "Overview" renames it
				// "Overview (1)".
				bool different = false;
				for (int i = 0; i < _Layouts.Count; ++i)
				{
					if (iLayout.Name.Equals(_Layouts[i].Name) && !iLayout.Key.Equals(_Layouts[i].Key))
					{
						different = true;
						break;
					}
				}
				if (different)
				{
					iLayout.Name = GetUniqueResourceName(iLayout.Name, ProjectResourceType.Layout);
				}
				// Each layer brought in with the layout is checked against all current layers
				// separately and renamed on a clash.
				for (int i = 0; i < iLayers.Length; i++)
				{
					different = false;
					for (int a = 0; a < _Layers.Count; ++a)
					{
						if (iLayers[i].Name.Equals(_Layers[a].Name) && !iLayers[i].Key.Equals(_Layers[a].Key))
						{
							different = true;
							break;
						}
					}
					if (different)
					{
						iLayers[i].Name = GetUniqueResourceName(iLayers[i].Name, ProjectResourceType.Layer);
					}
				}
			}
			catch
			{
				throw;
			}
			return (Layout)GetResource(iLayout.Key);
		}

		public bool ExportLayout(Layout layout, Stream targetStream, bool asTemplate, bool saveLayers, string layoutName)
		{
			try
			{
				((ILayout)layout.BackendMember).SaveToStream(targetStream, asTemplate, saveLayers, layoutName);
			}
			catch (TransactionCancelledException)
			{
				//prg will be cancelled
				return false;
			}
			catch
			{
				throw;
			}

			return true;
		}

		public Layout CreateTempLayoutFromTemplate(string filename)
		{
			// The temporary layout gets no folder and is not added to _Layouts.
			// RefreshAfterContentChange does not see it unless the backend lists it.
			return new Layout(this, _backendProject.ImportLayoutTemplate(filename), null);
		}

		public Layout CreateTempLayout(ILayout il)
		{
			return new Layout(this, il, null);
		}

		#region Layouts

		/// <summary>Layout collection.</summary>
		public LayoutCollection Layouts
		{
			get { return _Layouts; }
		}
		#endregion

		#region Relations

		/// <summary>Relation collection.</summary>
		public RelationCollection Relations
		{
			get { return _Relations; }
		}

		public void DeleteRelation(Relation relation)
		{
			// The wrapper leaves Relations on the next backend change refresh.
			_backendProject.DeleteMember(relation.Key);
		}

		public Relation CreateGeoPositionRelation(string name, Layer containingLayer, Layer containedLayer)
		{
			// Both layers' projects must have a GUID. Otherwise ArgumentException is thrown before
			// the backend is asked.
			if (!containingLayer.Project.HasGuid || !containedLayer.Project.HasGuid)
			{
				throw new ArgumentException("Relations won't work with Version 11 projects.");
			}
			IRelation r = _backendProject.CreateGeoPositionRelation(name, containingLayer.InternalLayer, containedLayer.InternalLayer);
			// The new relation's wrapper is taken from Relations by the backend key.
			return Relations[r.Key];
		}

		public Relation CreateHierarchyRelation(string name, Layer ownerLayer, Layer memberLayer)
		{
			if (!ownerLayer.Project.HasGuid || !memberLayer.Project.HasGuid)
			{
				throw new ArgumentException("Relations won't work with Version 11 projects.");
			}
			IRelation r = _backendProject.CreateHierarchyRelation(name, ownerLayer.InternalLayer, memberLayer.InternalLayer);
			return Relations[r.Key];
		}

		public Relation CreateNearestPointRelation(string name, Layer fromLayer, Layer toLayer)
		{
			if (!fromLayer.Project.HasGuid || !toLayer.Project.HasGuid)
			{
				throw new ArgumentException("Relations won't work with Version 11 projects.");
			}
			IRelation r = _backendProject.CreateNearestPointRelation(name, fromLayer.InternalLayer, toLayer.InternalLayer);
			return Relations[r.Key];
		}

		public Relation CreateColumnValueRelation(string name, Column fromColumn, Column toColumn, bool prefixAllowed)
		{
			if (!fromColumn.Layer.Project.HasGuid || !toColumn.Layer.Project.HasGuid)
			{
				throw new ArgumentException("Relations won't work with Version 11 projects.");
			}
			IRelation r = _backendProject.CreateColumnValueRelation(name, fromColumn.InternalColumn, toColumn.InternalColumn, prefixAllowed);
			return Relations[r.Key];
		}
		
		public Relation CreateInferredRelation(string name, Relation[] baseRelations)
		{
			// The base relations are converted to their backend objects in the same order, and the
			// backend builds the inferred relation from that chain.
			IRelation[] iBaseRelations = new IRelation[baseRelations.Length];
			for (int i = 0; i < baseRelations.Length; i++)
			{
				iBaseRelations[i] = baseRelations[i].InternalRelation;
			}
			IRelation r = _backendProject.CreateInferredRelation(name, iBaseRelations);
			return Relations[r.Key];
		}

		public Relation[] GetLayerRelations(Layer layer)
		{
			// The backend may return relations that belong to background projects. GetApiRelation
			// maps each one to the wrapper of the owning project.
			IRelation[] relations = Application.InternalApplication.GetLayerRelations(layer.InternalLayer);
			Relation[] apiRelations = new Relation[relations.Length];
			for (int i = 0; i < apiRelations.Length; i++)
			{
				// An entry stays null when its relation belongs neither to this project nor to any
				// available background project.
				apiRelations[i] = GetApiRelation(relations[i]);
			}
			return apiRelations;
		}

		public Relation GetOrCreateRelation(Layer sourceLayer, Layer targetLayer)
		{
			if (!sourceLayer.Project.HasGuid || !targetLayer.Project.HasGuid)
			{
				throw new ArgumentException("Relations won't work with Version 11 projects.");
			}

			// An existing direct relation of any type is preferred. Only when there is none is the
			// default relation created, and that can be null for layer pairs that have no default
			// type.
			Relation newRelation = GetRelation(sourceLayer, targetLayer);
			if (newRelation == null)
			{
				newRelation = CreateDefaultRelation(sourceLayer, targetLayer);
			}
			return newRelation;
		}

		/// <summary>
		/// Returns a direct relation of the given type between the layers, or creates one of that
		/// type; Simple takes any direct relation or the default one. created tells whether it was
		/// created here.
		/// </summary>
		public Relation GetOrCreateRelation(Layer sourceLayer, Layer targetLayer, out bool created, RelationType type)
		{
			created = false;
			// The Simple type takes any direct relation or creates the default one. created is
			// true only when CreateDefaultRelation returned an object.
			if (type == RelationType.Simple)
			{
				Relation relation = GetRelation(sourceLayer, targetLayer);
				if (relation == null)
				{
					relation = CreateDefaultRelation(sourceLayer, targetLayer);
					created = relation != null;
				}
				return relation;
			}
			if (!sourceLayer.Project.HasGuid || !targetLayer.Project.HasGuid)
			{
				throw new ArgumentException("Relations won't work with Version 11 projects.");
			}
			// Only single-step paths of exactly the requested type count. Longer paths through
			// other layers are ignored.
			IRelation[][] relationPaths = Application.InternalApplication.GetRelationPaths(sourceLayer.InternalLayer, targetLayer.InternalLayer);
			for (int i = 0; i < relationPaths.Length; i++)
			{
				if (relationPaths[i].Length == 1 && ApiTools.ToApi(relationPaths[i][0].Type) == type)
				{
					return GetApiRelation(relationPaths[i][0]);
				}
			}
			// The default name is built from both layer names and the type. Only the three types
			// in the switch can be created here.
			string name = Relation.GetDefaultRelationName(sourceLayer.Name, targetLayer.Name, "", type);
			switch (type)
			{
				case RelationType.AggregationHierarchy:
					created = true;
					return CreateHierarchyRelation(name, sourceLayer, targetLayer);
				case RelationType.GeoPosition:
					created = true;
					return CreateGeoPositionRelation(name, sourceLayer, targetLayer);
				case RelationType.NearestPoint:
					created = true;
					return CreateNearestPointRelation(name, sourceLayer, targetLayer);
			}
			// Types such as Custom or ColumnValues cannot be made from two layers alone and end
			// here.
			throw new ArgumentException("Relations of type " + type + " can't be created from two layers.");
		}

		/// <summary>
		/// Returns the column value relation between the two columns, found by its default name,
		/// or creates it; created tells whether it was created here.
		/// </summary>
		public Relation GetOrCreateColumnRelation(Column fromColumn, Column toColumn, bool prefixAllowed, out bool created)
		{
			// The name is built from "Layer.Column" on both sides, for example "Shops.ZIP" and
			// "Areas.ZIP", and the relation is looked up by that name.
			string name = Relation.GetDefaultRelationName(fromColumn.Layer.Name + "." + fromColumn.Name, toColumn.Layer.Name + "." + toColumn.Name, "", RelationType.ColumnValues);
			Relation relation = SearchRelation(name);
			// A relation with that name but another type does not count. A new ColumnValues
			// relation with the same name is created then.
			created = relation == null || relation.Type != RelationType.ColumnValues;
			if (created)
			{
				relation = CreateColumnValueRelation(name, fromColumn, toColumn, prefixAllowed);
			}
			return relation;
		}

		private Relation CreateDefaultRelation(Layer source, Layer target)
		{
			// Decision order: a hierarchy relation in either direction (the owner layer goes
			// first), then a geo position relation if neither layer is an Object layer.
			if (!source.Project.HasGuid || !target.Project.HasGuid)
			{
				throw new ArgumentException("Relations won't work with Version 11 projects.");
			}

			// IsOwnerLayerOf decides the direction, so the owner is passed as owner whichever
			// argument it came in as.
			if (source.IsOwnerLayerOf(target))
			{
				return CreateHierarchyRelation(Relation.GetDefaultRelationName(source.Name, target.Name, "", RelationType.AggregationHierarchy), 
					source, target);
			}
			if (target.IsOwnerLayerOf(source))
			{
				return CreateHierarchyRelation(Relation.GetDefaultRelationName(target.Name, source.Name, "", RelationType.AggregationHierarchy), 
					target, source);
			}

			// A Region source contains the target, so Region–Region and Region–Point pairs both
			// use the source as container. Point→Region is swapped so the region contains.
			if (source.Type != LayerType.Object && target.Type != LayerType.Object)
			{
				if (source.Type == LayerType.Region)
				{
					return CreateGeoPositionRelation(Relation.GetDefaultRelationName(source.Name, target.Name, "", RelationType.GeoPosition), 
					source, target);
				}
				if (source.Type == LayerType.Point && target.Type == LayerType.Region)
				{
					return CreateGeoPositionRelation(Relation.GetDefaultRelationName(target.Name, source.Name, "", RelationType.GeoPosition), 
					target, source);
				}
			}
			// Point–Point pairs, pairs with an Object layer, and other combinations without
			// hierarchy get no default relation.
			return null;
		}

		public Relation GetRelation(Layer fromLayer, Layer toLayer)
		{
			// The first single-step path in the order the backend returns, of any type, is used.
			// An empty path list yields null.
			IRelation[][] relationPaths = Application.InternalApplication.GetRelationPaths(fromLayer.InternalLayer, toLayer.InternalLayer);
			for (int i = 0; i < relationPaths.Length; i++)			
			{
				if (relationPaths[i].Length == 1)
				{
					return GetApiRelation(relationPaths[i][0]);
				}
			}
			return null;
		}

		private Relation GetApiRelation(IRelation iRelation)
		{
			// A relation of this project maps straight to its wrapper. Otherwise the owning
			// background project is searched by its internal project.
			if (iRelation.Project == InternalProject)
			{
				return Relations[iRelation.Key];
			}
			BackgroundProject[] backgroundProjects = Application.BackgroundProjectTree.AvailableBackgroundProjects;
			foreach (BackgroundProject background in backgroundProjects)
			{
				if (background.InternalProject == iRelation.Project)
				{
					return background.Relations[iRelation.Key];
				}
			}
			return null;
		}

		#endregion

		#region Layers

		/// <summary>Layer collection.</summary>
		public LayerCollection Layers
		{
			get { return _Layers; }
		}

		public Layer[] GetSortedLayers()
		{
			// Works on a copy, so the order of _Layers is left as it is.
			Layer[] sortedLayers = new Layer[_Layers.Count];
			for (int i = 0; i < sortedLayers.Length; i++)
			{
				sortedLayers[i] = _Layers[i];
			}
			Array.Sort(sortedLayers, new LayerNameComparer());
			return sortedLayers;
		}

		public Layout[] GetSortedLayouts()
		{
			Layout[] sortedLayouts = new Layout[_Layouts.Count];
			for (int i = 0; i < sortedLayouts.Length; i++)
			{
				sortedLayouts[i] = _Layouts[i];
			}
			Array.Sort(sortedLayouts, new LayoutNameComparer());
			return sortedLayouts;
		}

		public Layout SearchLayout(string name)
		{
			// SearchLayout, SearchLayer and SearchRelation return the first exact, case-sensitive
			// name match in collection order, or null.
			for (int i = 0; i < _Layouts.Count; i++)
			{
				if (_Layouts[i].Name == name)
				{
					return _Layouts[i];
				}
			}
			return null;
		}

		public Layer SearchLayer(string name)
		{
			for (int i = 0; i < _Layers.Count; i++)
			{
				if (_Layers[i].Name == name)
				{
					return _Layers[i];
				}
			}
			return null;
		}

		public Relation SearchRelation(string name)
		{
			for (int i = 0; i < _Relations.Count; i++)
			{
				if (_Relations[i].Name == name)
				{
					return _Relations[i];
				}
			}
			return null;
		}

		[Obsolete]
		public ArrayList CreateLayerStructures()
		{
			// One array per distinct base layer: the base layer, then its owner, that owner's
			// owner and so on. Alternative owner layers are not included.
			Hashtable done = new Hashtable();
			ArrayList structure = new ArrayList();
			for (int i = 0; i < _Layers.Count; i++)
			{
				if (!done.ContainsKey(_Layers[i].BaseLayer.Key))
				{
					Layer prevLayer = _Layers[i].BaseLayer;
					ArrayList ownerChainList = new ArrayList();
					ownerChainList.Add(prevLayer);
					while (prevLayer.OwnerLayer != null)
					{
						ownerChainList.Add(prevLayer.OwnerLayer);
						prevLayer = prevLayer.OwnerLayer;
					}
					Layer[] ownerChain = new Layer[ownerChainList.Count];
					ownerChainList.CopyTo(ownerChain, 0);
					structure.Add(ownerChain);
					done.Add(_Layers[i].BaseLayer.Key, null);
				}
			}
			return structure;
		}

		public List<Layer[]> CreateLayerStructuresWithAlternatives()
		{
			// One array per distinct base layer. AddLayersRecursive appends owners depth-first,
			// each owner's own chain before the alternatives. Base B with owner O1 (owned by O2)
			// and alternative A1 gives [B, O1, O2, A1].
			Hashtable done = new Hashtable();
			List<Layer[]> structure = new List<Layer[]>();
			for (int i = 0; i < _Layers.Count; i++)
			{
				if (!done.ContainsKey(_Layers[i].BaseLayer.Key))
				{
					Layer prevLayer = _Layers[i].BaseLayer;
					List<Layer> structureList = new List<Layer>();
					if (prevLayer != null)
					{
						structureList.Add(prevLayer);
						// A layer reachable through several paths can appear more than once in the
						// same array.
						AddLayersRecursive(prevLayer, structureList);
					}
					structure.Add(structureList.ToArray());
					done.Add(_Layers[i].BaseLayer.Key, null);
				}
			}
			return structure;
		}

		void AddLayersRecursive(Layer layer, List<Layer> layerStructureList)
		{
			// The main owner chain is added before the alternative owners at each level.
			if (layer.OwnerLayer != null)
			{
				layerStructureList.Add(layer.OwnerLayer);
				AddLayersRecursive(layer.OwnerLayer, layerStructureList);
			}

			// Null entries in AlternativeOwnerLayers are skipped.
			foreach (Layer alternativeOwnerLayer in layer.AlternativeOwnerLayers)
			{
				if (alternativeOwnerLayer != null)
				{
					layerStructureList.Add(alternativeOwnerLayer);
					AddLayersRecursive(alternativeOwnerLayer, layerStructureList);
				}
			}
		}

		#endregion

		#region Files

		/// <summary>
		/// True when the project is shared through the team server, that is when the backend
		/// runs against a server; such a project is saved there, not in a local file.
		/// </summary>
		public bool IsTeamConnectProject
		{
			get { return _app.ClientServerMode; }
		}

		/// <summary>Gets the project filename</summary>
		public string FileName
		{
			get 
			{
				// The backend project name is null for a project that has never been saved. SaveAs
				// relies on that.
				return _backendProject.Name;
			}
		}
		
		#endregion

		#region Resources

		public ProjectResource GetResource(string key)
		{
			// The resource type is read from the key itself. Keys of other types, relations for
			// example, return null.
			ProjectResourceType type = ApiTools.GetResourceTypeOfKey(key);
			switch (type)
			{
				case ProjectResourceType.Layout:
					return Layouts[key];
				case ProjectResourceType.Layer:
					return Layers[key];
			}
			return null;
		}


		public bool ResourceExists(string Key)
		{
			ProjectResourceType type = ApiTools.GetResourceTypeOfKey(Key);
			switch (type)
			{
				case ProjectResourceType.Layout:
					return _Layouts.Exist(Key);
				case ProjectResourceType.Layer:
					return _Layers.Exist(Key);
			}
			return false;
		}

		public ProjectResource SearchResource(string name, ProjectResourceType it)
		{
			switch (it)
			{
				case ProjectResourceType.Layout:
					return SearchLayout(name);
				case ProjectResourceType.Layer:
					return SearchLayer(name);
			}
			return null;
		}

		public EmbeddedResource AddEmbeddedResource(string name, byte[] data)
		{
			// The name is converted with EmbeddedResource.GetInternalName before it is stored. A
			// null backend result returns null, otherwise the wrapper is looked up by key in
			// EmbeddedResources.
			IEmbeddedResource res = _backendProject.AddExclusiveResource(EmbeddedResource.GetInternalName(name), data);
			if (res == null)
			{
				return null;
			}
			return EmbeddedResources[res.Key];
		}

		public void DeleteEmbeddedResource(EmbeddedResource resource)
		{
			_backendProject.DeleteMember(resource.Key);
		}
		
		/// <summary>Gets embedded resources.</summary>
		public EmbeddedResourceCollection EmbeddedResources
		{
			get { return _EmbeddedResources; }
		}

		#endregion

		#region Project folders

		public ProjectFolderTree ProjectFolderRoot(ProjectResourceType rt)
		{
			// Until the first refresh the trees are null, so this returns null then, and also for
			// resource types other than layout and layer.
			switch (rt)
			{
				case ProjectResourceType.Layout:
					return _LayoutFolderTree;
				case ProjectResourceType.Layer:
					return _LayerFolderTree;
			}
			return null;
		}

		public ProjectFolder SearchFolder(string Key, ProjectResourceType rt)
		{
			ProjectFolderTree tRoot = ProjectFolderRoot(rt);
			if (tRoot == null)
				return null;
			return tRoot.Search(Key);
		}

		public ProjectFolder SearchFolder(string Key)
		{
			// The layout tree is searched first, so a key found there hides one in the layer tree.
			ProjectFolder fForRT = ProjectFolderRoot(ProjectResourceType.Layout).Search(Key);
			if (fForRT != null)
			{
				return fForRT;
			}
			return ProjectFolderRoot(ProjectResourceType.Layer).Search(Key);
		}

		public string[] GetFolderResources(ProjectFolder Folder)
		{
			// The result includes resources in the folder and in all its subfolders. It is null
			// when the folder's type has no resource collection.
			ProjectResourceCollection coll = GetResources(Folder.ResourceType);
			if (coll == null)
			{
				return null;
			}
			ArrayList arRes = new ArrayList();
			for (int i = 0; i < coll.Count; i++)
			{
				string rk = coll.Get(i).Key;
				ProjectFolder f = coll.Get(i).Folder;
				// A resource is kept when its folder is this folder or a folder found beneath it
				// through Folder.SearchFolder.
				if (f.Key == Folder.Key)
				{
					arRes.Add(rk);
				}
				else if (Folder.SearchFolder(f.Key) != null)
				{
					arRes.Add(rk);
				}
			}
			string[] resources = new string[arRes.Count];
			arRes.CopyTo(resources);
			return resources;
		}

		public void GroupIntoNewFolder(Layer[] layers, string folderName, string parentFolderKey)
		{
			ProjectFolder fldr = null;
			// An empty or null parent key means the root. A parent key that is not found creates
			// no folder and moves nothing.
			if (parentFolderKey == "" || parentFolderKey == null)
			{
				ProjectFolderCollection folders = ProjectFolderRoot(ProjectResourceType.Layer).Folders;
				fldr = folders.Add(folderName);
			}
			else
			{
				ProjectFolder l = ProjectFolderRoot(ProjectResourceType.Layer).Search(parentFolderKey);
				if (l != null)
				{
					fldr = l.Folders.Add(folderName);
				}
			}
			// Each resource is moved by setting its Folder, one at a time, in array order.
			if (fldr != null)
			{
				for (int i = 0; i < layers.Length; i++)
				{
					layers[i].Folder = fldr;
				}
			}
		}

		public void GroupIntoNewFolder(Layout[] layouts, string folderName, string parentFolderKey)
		{
			ProjectFolder fldr = null;
			if (parentFolderKey == "" || parentFolderKey == null)
			{
				ProjectFolderCollection folders = ProjectFolderRoot(ProjectResourceType.Layout).Folders;
				fldr = folders.Add(folderName);
			}
			else
			{
				ProjectFolder l = ProjectFolderRoot(ProjectResourceType.Layout).Search(parentFolderKey);
				if (l != null)
				{
					fldr = l.Folders.Add(folderName);
				}
			}

			if (fldr != null)
			{
				for (int i = 0; i < layouts.Length; i++)
				{
					layouts[i].Folder = fldr;
				}
			}
		}

		public bool IsFolderEmpty(ProjectFolder Folder)
		{
			string[] rk = GetFolderResources(Folder);
			// Resources in subfolders count, so a folder holding only empty subfolders is empty.
			return rk.Length == 0;	
		}
		#endregion
			
		#region Layer order functions

		public Layout[] GetContainingLayouts(Layer[] layers)
		{
			ArrayList outLayouts = new ArrayList();
			foreach (Layout l in _Layouts)
			{
				// Open and Close are called on the layout directly, not through LoadResource and
				// CloseResource, so no Before* events are raised and the level-instance count does
				// not change.
				l.Open();
				for (int i = 0; i < layers.Length; i++)
				{
					if (l.IsLayerContained(layers[i]))
					{
						outLayouts.Add(l);
						break;
					}
				}
				l.Close();
			}
			return (Layout[])outLayouts.ToArray(typeof(Layout));
		}

		public string[] CreateLayerOrder(string[] LayerKeys)
		{
			// The keys are cloned so the caller's array keeps its order. The backend sorts the
			// clone in place into map drawing order.
			string[] newLayerOrder = (string[])LayerKeys.Clone();
			_backendProject.SortLayersForMap(newLayerOrder);
			return newLayerOrder;
		}
		#endregion

		#region Presentation views

		public SlideshowDescription[] GetSlideshows()
		{

			SlideshowDescription[] returnArray;
			try
			{
				ArrayList returnList = new ArrayList();
				foreach (ISlideShow slideshow in _backendProject.SlideShows)
				{
					SlideshowDescription description = new SlideshowDescription(slideshow.Name, slideshow.SlideKeys);
					returnList.Add(description);
				}
				// Null is returned only when reading fails, which sets it apart from an empty
				// array for a project with no slide shows.
				returnArray = (SlideshowDescription[])returnList.ToArray(typeof(SlideshowDescription));
			}
			catch
			{
				returnArray = null;
			}
			return returnArray;
		}

		public bool SetSlideshows(SlideshowDescription[] slideShows)
		{
		    bool success;
			try
			{
				// delete all slideshows first
				ArrayList backendSlideshows = new ArrayList();
				// The keys are collected first and deleted afterwards, so the backend's SlideShows
				// collection is not changed while it is being enumerated.
				foreach (ISlideShow slideShow in _backendProject.SlideShows)
				{
					backendSlideshows.Add(slideShow.Key);
				}
				foreach (string key in backendSlideshows)
				{
					_backendProject.DeleteMember(key);
				}
				// now import the slideshows from array
				for (int s = 0; s < slideShows.Length; s++)
				{
					// Each description becomes a new backend slide show with its layout keys,
					// saved at once. Any exception turns into a false return.
					ISlideShow slideShow = _backendProject.CreateSlideShow(slideShows[s].Name);
					slideShow.SlideKeys = slideShows[s].LayoutKeys;
					slideShow.Save();
				}
				success = true;
			}
			catch
			{
				success = false;
			}
			return success;
		}
		#endregion

		#region Reorg

		public bool Reorganize()
		{
			CancelEventArgs cancelEventArgs = new CancelEventArgs(false);
			// The listener may cancel before any check. Open resources then throw, because the
			// backend project is replaced.
			_app.Raise_BeforeReorganizeProject(cancelEventArgs);
			if (cancelEventArgs.Cancel)
			{
				return false;
			}

			if (IsAnyResourceOpen())
			{
				throw new RegioApplicationException(ExceptionReason.ReorgFailed_ResourceIsOpen);
			}

			// The listener is detached from the old backend before the swap. In the finally block
			// InitListeners attaches it to whatever _backendProject then is: the new project, or
			// the old one if Reorganize threw.
			DetachListeners();
			try
			{
				// The backend returns a new project object that replaces the old reference.
				_backendProject = _backendProject.Reorganize();
			}
			catch (InvalidOperationException e)
			{
				// Only this message means the project is not opened exclusively. Other
				// InvalidOperationExceptions propagate unchanged.
				if ("Err_NotExclusiveOpen".Equals(e.Message))
				{
					throw new RegioApplicationException(ExceptionReason.ReorgFailed_ProjectNotExclusiveOpen);
				}

				throw;
			}
			catch (TransactionCancelledException)
			{
				// A cancel returns false, but the finally block still clears and rebuilds every
				// wrapper collection.
				return false;
			}
			finally
			{
				// All wrappers and both folder trees are dropped, so Refresh builds them anew from
				// the backend project, and no wrapper of the old project object stays in use.
				_Layouts.Clear();
				_Layers.Clear();
				_Relations.Clear();
				_EmbeddedResources.Clear();

				_LayerFolderTree = null;
				_LayoutFolderTree = null;

				InitListeners();
				Refresh();
				Application.Raise_AfterReorganizeProject();
			}
			return true;
		}
		#endregion
		#region OpenSave

		public bool SaveAs(string filename)
		{
			bool neverBeenSaved;
			try
			{
				// Whether the project was ever saved is read before SaveAs, while FileName is
				// still null.
				neverBeenSaved = (FileName == null);
				_backendProject.SaveAs(filename);
				//when the project had never been saved before, open layouts would not have been dirty.
				//we have to set the value manually.
				if (neverBeenSaved)
				{
					foreach (Layout layout in Layouts)
					{
						// After a first save the open layouts are marked clean by hand.
						layout.IsLocalDirty = false;
					}
				}
				return (true);
			}
			catch(TransactionCancelledException)
			{
				return(false);
			}
		}

		public void Save()
		{
			// A layout the API changed is saved with the project; saving clears its flag.
			foreach (Layout layout in Layouts)
			{
				// Layouts the API marked dirty are saved first, so their changes go into the
				// project save below.
				if (layout.IsLocalDirty)
					layout.Save();
			}
			_backendProject.Save();
		}
		#endregion
		#region Helper Functions

		public bool IsAnyResourceOpen()
		{
			foreach (Layout layout in _Layouts)
			{
				// IsGlobalOpen counts a resource open in any session, not just here, so the check
				// also reports resources others have open.
				if (layout.IsGlobalOpen)
				{
					return true;
				}
			}
			foreach (Layer layer in _Layers)
			{
				if (layer.IsGlobalOpen)
				{
					return true;
				}
			}
			return false;
		}

		public System.Collections.ObjectModel.Collection<ProjectResource> GetLoadedResources()
		{
			System.Collections.ObjectModel.Collection<ProjectResource> loadedResources = new System.Collections.ObjectModel.Collection<ProjectResource>();

			foreach (Layout layout in _Layouts)
			{
				if (layout.IsGlobalOpen)
				{
					loadedResources.Add(layout);
				}
			}
			foreach (Layer layer in _Layers)
			{
				if (layer.IsGlobalOpen)
				{
					loadedResources.Add(layer);
				}
			}
			return loadedResources;
		}
		
		#endregion

		#region Bookmarks

		public  System.Collections.ObjectModel.Collection<MapBookmark> GetBookmarks()
		{
			System.Collections.ObjectModel.Collection<MapBookmark> m = new System.Collections.ObjectModel.Collection<MapBookmark>();
			// A new collection on each call, so callers cannot change the list itself, though the
			// MapBookmark objects are shared.
			foreach (MapBookmark b in _bookmarks)
			{
				m.Add(b);
			}
			return m;
		}

		public void SetBookmarks(System.Collections.ObjectModel.Collection<MapBookmark> bookMarks)
		{
			_bookmarks.Clear();
			// A null argument just clears the list. The change event is raised in both cases.
			if (bookMarks != null)
			{
			foreach (MapBookmark mb in bookMarks)
				{
					_bookmarks.Add(mb);
				}
			}

			Application.Raise_ProjectBookmarksChanged();
		}
		
		public string GetUniqueBookmarkName(string name)
		{
			// With no bookmarks the name is free as it is.
			if (_bookmarks == null || _bookmarks.Count == 0)
			{
				return name;
			}
			string newName = name;
			bool nameOk = false;
			int i = 1;
			// Each pass scans all bookmarks. On a clash it builds the next candidate and restarts,
			// and it stops after a full pass with no match. With "Home" and "Home (1)" taken,
			// "Home" becomes "Home (2)".
			while (!nameOk)
			{
				for (int j = 0; j < _bookmarks.Count; j++)
				{
					if (_bookmarks[j].Name == newName)
					{
						// Candidates are always the original name plus a counter, so the method
						// never builds "Home (1) (1)".
						newName = name + " (" + i + ")";
						i++;
						nameOk = false;
						break;
					}
					else
					{
						nameOk = true;
					}
				}
			}
			return newName;
		}

		/// <summary>Loads bookmarks from a bookmark file.</summary>
		/// <param name="filename">Bookmark file.</param>
		/// <param name="addToExistingBookmarks">Keep the current bookmarks and add the loaded ones.</param>
		/// <returns><b>true</b> if the bookmarks were loaded. <b>false</b> otherwise, the former bookmarks are restored.</returns>
		public bool LoadBookmarksFromFile(string filename, bool addToExistingBookmarks)
		{
			// A snapshot of the current list, restored when loading fails in any way.
			System.Collections.ObjectModel.Collection<MapBookmark> formerBookmarks = new System.Collections.ObjectModel.Collection<MapBookmark>();
			foreach (MapBookmark mb in _bookmarks)
			{
				formerBookmarks.Add(mb);
			}
			try
			{
				if (!addToExistingBookmarks)
				{
					// In replace mode the list is cleared before reading. In add mode the loaded
					// bookmarks are appended after the existing ones.
					_bookmarks.Clear();
				}
				bool loaded = false;
				using (XmlReader reader = XmlReader.Create(filename))
				{
					// loadBookmarksFrom appends while it parses, so a failure midway leaves part
					// of the file in the list until the snapshot is put back.
					loaded = loadBookmarksFrom(reader);
				}
				if (!loaded)
				{
					// On a parse failure the list is restored from the snapshot and no change
					// event is raised.
					_bookmarks.Clear();
					foreach (MapBookmark mb in formerBookmarks)
					{
						_bookmarks.Add(mb);
					}
				}
				else
				{
					// The change event is raised only after a successful load.
					Application.Raise_ProjectBookmarksChanged();
				}
				return loaded;
			}
			catch
			{
				// Exceptions from opening the file, for example a missing file, also restore the
				// snapshot and return false.
				_bookmarks.Clear();
				foreach (MapBookmark mb in formerBookmarks)
				{
					_bookmarks.Add(mb);
				}
				return false;
			}
		}

		/// <summary>Saves the bookmarks to a bookmark file.</summary>
		/// <param name="filename">Bookmark file.</param>
		/// <returns><b>true</b> if the bookmarks were saved. <b>false</b> otherwise.</returns>
		public bool SaveBookmarksToFile(string filename)
		{
			try
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				// Auto conformance lets the same writer code serve both the file and the in-memory
				// stream used for the project resource.
				settings.ConformanceLevel = ConformanceLevel.Auto;
				bool saved = false;
				// Disposing the writer flushes it. An exception at that point is caught below and
				// gives false even when saveBookmarksTo returned true.
				using (XmlWriter writer = XmlWriter.Create(filename, settings))
				{
					saved = saveBookmarksTo(writer);
				}
				return saved;
			}
			catch
			{
				return false;
			}
		}

		internal void LoadBookmarksFromProject()
		{
			try
			{
				// The list is cleared first. Any exception later on is swallowed and keeps
				// whatever was added before it.
				_bookmarks.Clear();
				EmbeddedResource resource = getBookmarksEmbeddedResource();
				if (resource == null)
				{
					//If no bookmarks are saved in the project,
					//we search in layouts for Bookmarks!
					loadBookmarksFromProject();
				}
				else
				{
					// The embedded resource's stream is parsed like a bookmark file. Its result is
					// not checked here.
					using (XmlReader reader = XmlReader.Create(resource.ResourceStream))
					{
						loadBookmarksFrom(reader);
					}
				}
			}
			catch
			{
			}
		}

		internal void SaveBookmarksToProject()
		{
			// The XML is first written to memory so the bytes can be stored as an embedded
			// resource.
			MemoryStream memStream = new MemoryStream();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.ConformanceLevel = ConformanceLevel.Auto;
			using (XmlWriter writer = XmlWriter.Create(memStream, settings))
			{
				saveBookmarksTo(writer);
			}
			// delete all former bookmarks resources and add the actual one 
			EmbeddedResource er = getBookmarksEmbeddedResource();
			if (er != null)
			{
				DeleteEmbeddedResource(er);
			}
			// ToArray runs after the using block has disposed the writer, so the whole document
			// has been flushed into the stream.
			byte[] data = memStream.ToArray();
			// The first existing "Bookmarks" resource is deleted just before, so after this call
			// that name holds the current list.
			AddEmbeddedResource("Bookmarks", data);
			memStream.Dispose();
		}
		#endregion

		#region Virtual layouts

		/// <summary>Creates and loads a temporary layout that is not part of the project.</summary>
		public Layout CreateVirtualLayout()
		{
			// A fixed 100×100 size without margins. The backend layout is created as virtual, and
			// its wrapper is not added to _Layouts.
			Size size = new Size(100, 100);
			ILayout iLayout = InternalProject.CreateVirtualLayout(size, 0, 0);
			Layout layout = CreateTempLayout(iLayout);
			// The layout is loaded so that callers can add elements at once. CloseVirtualLayout
			// ends that with one matching CloseResource.
			LoadResource(layout);
			return layout;
		}

		/// <summary>Closes a layout created with <see cref="CreateVirtualLayout"/>.</summary>
		public void CloseVirtualLayout(Layout virtualLayout)
		{
			CloseResource(virtualLayout);
		}

		/// <summary>Creates a map on a new temporary layout.</summary>
		public Map CreateVirtualMap()
		{
			Layout layout = CreateVirtualLayout();
			Section section = layout.GetSections()[0];
			// The map covers the whole first section: x from 0 to Width, y from Height to 0, given
			// in that order.
			Map map = layout.GetFirstPage().AddMap(new RECTANGLE(0, section.Height, section.Width, 0), null);
			return map;
		}

		/// <summary>Closes a map created with <see cref="CreateVirtualMap"/>.</summary>
		public void CloseVirtualMap(Map map)
		{
			// Closing the map's layout ends the virtual layout that CreateVirtualMap loaded.
			CloseResource(map.Layout);
		}

		/// <summary>Gets the backend project.</summary>
		public IProject InternalProject
		{
			get { return _backendProject; }
		}

		/// <summary>Gets whether the project has a GUID.</summary>
		public bool HasGuid
		{
			get { return _backendProject.HasGuid; }
		}

		/// <summary>Gets the project GUID, or an empty GUID if the project has none.</summary>
		public System.Guid Guid
		{
			get
			{
				if (!HasGuid)
				{
					return default(System.Guid);
				}
				return _backendProject.Guid;
			}
		}

		/// <summary>Gets a description of the project structure.</summary>
		public string GetStructureData()
		{
			return _backendProject.CreateProjectStructureDescription();
		}

		#endregion

		#region Helpers

		bool loadBookmarksFrom(XmlReader reader)
		{
			try
			{
				// Every element in the document is visited, so "Bookmark" elements count at any
				// depth and other elements are skipped.
				while (reader.Read())
				{
					if (reader.IsStartElement())
					{
						if (reader.Name == "Bookmark")
						{
							string name = reader.GetAttribute("Name");
							// A missing attribute or a number that does not parse throws, and the
							// catch turns that into false. Bookmarks parsed before the error stay
							// in _bookmarks.
							int cx = int.Parse(reader.GetAttribute("CenterX"));
							int cy = int.Parse(reader.GetAttribute("CenterY"));
							// saveBookmarksTo writes Scale with the current culture's ToString and
							// this line parses it with the current culture, so files read back
							// correctly under the same culture settings.
							float scale = float.Parse(reader.GetAttribute("Scale"));
							MapBookmark bm = new MapBookmark(name, new Point(cx, cy), scale);
							_bookmarks.Add(bm);
						}
					}
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

        bool saveBookmarksTo(XmlWriter writer)
		{
			bool TAdone;
			try
			{
				// The document has a single RegioBookmarksFile root with a Version attribute, and
				// one Bookmark element per bookmark whose values are held in attributes.
				writer.WriteStartElement("RegioBookmarksFile");
                writer.WriteAttributeString("Version", "1.0");
				for (int i = 0; i < _bookmarks.Count; i++)
				{
					writer.WriteStartElement("Bookmark");
					writer.WriteAttributeString("Name", _bookmarks[i].Name);
					// The coordinates and scale are written as text through ToString, so
					// loadBookmarksFrom must parse them in the same format.
					writer.WriteAttributeString("CenterX", _bookmarks[i].CentralPoint.X.ToString());
					writer.WriteAttributeString("CenterY", _bookmarks[i].CentralPoint.Y.ToString());
					writer.WriteAttributeString("Scale", _bookmarks[i].Scale.ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				TAdone = true;
			}
			catch
			{
				TAdone = false;
			}
			return TAdone;
		}
		
		void loadBookmarksFromProject()
		{
			foreach (Layout layout in Layouts)	
			{
				// Each layout is loaded to read its maps and closed again after the scan.
				LoadResource(layout);
				// Only top-level elements of the first page are checked, so maps on other pages or
				// inside group elements are not reached.
				for (int m = 0; m < layout.GetFirstPage().ElementCount; m++)
				{
					if (layout.GetFirstPage().Element(m) is Map)
					{
						MapBookmark[] mbArray = ((Map)layout.GetFirstPage().Element(m)).GetBookmarks();
						for (int e = 0; e < mbArray.Length; e++)
						{
							// Bookmarks already in the list (same name, scale and center) are
							// skipped, so a view stored in several maps is added once.
							if (!bookmarkExists(mbArray[e]))
							{
								_bookmarks.Add(mbArray[e]);
							}
						}
					}
				}
				CloseResource(layout);
			}
		}

		internal EmbeddedResource getBookmarksEmbeddedResource()
		{
			foreach (EmbeddedResource er in EmbeddedResources)
			{
				// Exact name match. The first resource with that name is returned.
				if (er.Name == "Bookmarks")
				{
					return er;
				}
			}
			return null;
		}
		
		bool bookmarkExists(MapBookmark mb)
		{
			foreach (MapBookmark bm in _bookmarks)
			{
				// All three values must be equal. The same name with another scale counts as a
				// different bookmark.
				if (bm.Name == mb.Name && bm.Scale == mb.Scale && bm.CentralPoint.Equals(mb.CentralPoint))
				{
						return true;
				}
			}
			return false;
		}
		#endregion
		#region InternalCode

		internal Project(RegioApplication app, string filename, IProject backendProject)
		{
			// The collections start empty and the folder trees null. The constructor fills
			// nothing; wrappers appear once Refresh runs or the backend raises a matching change.
			_backendProject = backendProject;
			_app = app;
			_Filename = filename;
			_Layouts = new LayoutCollection(this);
			_Layers = new LayerCollection(this);
			_Relations = new RelationCollection(this);

			_LayerFolderTree = null;
			_LayoutFolderTree = null;

			_EmbeddedResources = new EmbeddedResourceCollection();

			// Attaching the listener here means backend changes from now on update the
			// collections.
			InitListeners();
		}

		internal void Close()
		{
			// The backend is told about the close before resources close, and the global cancel
			// event is suppressed, so this close cannot be vetoed.
			_backendProject.BeginClosing();
			_FireCloseAllResourcesEvent = false;
			CloseResources();
			_FireCloseAllResourcesEvent = true;
			// The wrappers are dropped before the backend project closes.
			_Layouts.Clear();
			_Layers.Clear();
			_Relations.Clear();
			_backendProject.Close();
		}

		/// <summary>Closes the project, but never saves anything</summary>
		internal void ThrowAway()
		{
			// Each wrapper discards its own state first, then the backend discards the project. No
			// close events are raised along this path.
			foreach (Layer layer in Layers)
			{
				layer.ThrowAway();
			}
			foreach (Layout layout in Layouts)
			{
				layout.ThrowAway();
			}

			_Layouts.Clear();
			_Layers.Clear();
			_Relations.Clear();
			_backendProject.ThrowAway();
		}

		void RefreshAfterContentChange(object[] ChangedKeys)
		{
			int i;

			// Mark phase: every wrapper starts as not existing, and the loops below set the flag
			// back for each key the backend still reports.
			for (i = 0; i < _Layouts.Count; i++)
			{
				_Layouts[i].Exist = false;
			}
			for (i = 0; i < _Layers.Count; i++)
			{
				_Layers[i].Exist = false;
			}
			for (i = 0; i < _Relations.Count; i++)
			{
				_Relations[i].Exist = false;
			}

			// The folder trees are built lazily on the first refresh and after Reorganize. Later
			// refreshes only sync them, so the folders exist before any new wrapper looks up its
			// folder.
			if (_LayerFolderTree == null) 
			{
				_LayerFolderTree = new ProjectFolderTree(this, _backendProject.GetProjectFolderTree(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layer), ProjectResourceType.Layer);
			}
			if (_LayoutFolderTree == null) 
			{
				_LayoutFolderTree = new ProjectFolderTree(this, _backendProject.GetProjectFolderTree(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layout), ProjectResourceType.Layout);
			}
			_LayerFolderTree.UpdateFromBackend();
			_LayoutFolderTree.UpdateFromBackend();
		
			ProjectFolderTree layboutFolderRoot = ProjectFolderRoot(ProjectResourceType.Layout);
			foreach (ILayout iLayout in _backendProject.Layouts)
			{
				// ExistLocal and GetLocal work on the local collection only, so an existing
				// wrapper, with its open state, is reused rather than rebuilt.
				if (_Layouts.ExistLocal(iLayout.Key))
				{
					_Layouts.GetLocal(iLayout.Key).Exist = true;
				}
				else
				{
					// A new wrapper gets its API folder by the backend folder key from the freshly
					// synced tree.
					Layout layout = new Layout(this, iLayout, layboutFolderRoot.Search(iLayout.Folder.Key));
					_Layouts.Add(layout);
				}
			}
		
			ProjectFolderTree layerFolderRoot = ProjectFolderRoot(ProjectResourceType.Layer);
			// Keyed by base layer, so a base layer gets DerivedLayerCreated once even when several
			// new derived layers of it appear in one refresh.
			Dictionary<Layer, bool> derivedLayers = new Dictionary<Layer, bool>();
			foreach (ILayer iLayer in _backendProject.Layers)
			{
				if (_Layers.ExistLocal(iLayer.Key))
				{
					_Layers.GetLocal(iLayer.Key).Exist = true;
				}
				else
				{
					Layer layer = new Layer(this, iLayer, layerFolderRoot.Search(iLayer.Folder.Key));
					_Layers.Add(layer);
					if (!layer.IsBaseLayer)
					{
						derivedLayers[layer.BaseLayer] = true;
					}
				}
			}
			// let all (new) derived layers fire the event
			foreach (Layer layer in derivedLayers.Keys)
			{
				// The events fire only after all new layers are in _Layers, so handlers can
				// already look up every derived layer.
				layer.DerivedLayerCreated();
			}

			foreach (IRelation relation in _backendProject.Relations)
			{
				if (_Relations.ExistLocal(relation.Key))
				{
					_Relations.GetLocal(relation.Key).Exist = true;
				}
				else
				{
					Relation newRelation = new Relation(this, relation);
					_Relations.Add(newRelation);
				}
			}

			// Sweep phase: wrappers still marked as not existing are removed. i-- makes the loop
			// revisit the slot the next entry moved into.
			for (i = 0; i < _Layouts.Count; i++)
			{
				if (!_Layouts[i].Exist)
				{
					Layout lay = _Layouts[i];
					_Layouts.Remove(lay);
					i--;
				}
			}

			for (i = 0; i < _Layers.Count; i++)
			{
				if (!_Layers[i].Exist)
				{
					Layer lay = _Layers[i];
					_Layers.Remove(lay);
					i--;
				}
				else
				{
					// Every surviving layer is refreshed so it can pick up changes from the
					// backend.
					_Layers[i].Refresh();
				}
			}

			for (i = 0; i < _Relations.Count; i++)
			{
				if (!_Relations[i].Exist)
				{
					Relation rel = _Relations[i];
					_Relations.Remove(rel);
					i--;
				}
			}
			// This call also replaces _EmbeddedResources. When it reports a change, the general
			// event is raised instead of a keyed one.
			bool fireRegularEvent = RefreshEmbeddedResources();
			// With no keys (as Refresh passes) or with changed embedded resources, listeners get
			// null arrays and must treat everything as possibly changed.
			if (ChangedKeys == null || fireRegularEvent)
			{
				_app.Raise_ProjectContentChanged(null, null);
				return;
			}
			
			// Keys are split by whether the resource exists now. Changed keys [L1 still present,
			// L2 deleted, a relation key] give new = [L1] and old = [L2]. Keys of other types are
			// dropped.
			ArrayList newKeys = new ArrayList();
			ArrayList oldKeys = new ArrayList();
			for (i = 0; i < ChangedKeys.Length; i++)
			{
				SymeLor.GeoMarketing.Shared.ProjectResourceType type = SymeLor.GeoMarketing.Shared.Tools.GetResourceTypeOfKey((string)ChangedKeys[i]);
				// Only layer and layout keys are reported. Changes to relations or other members
				// do not appear in the keyed event.
				if (type == SymeLor.GeoMarketing.Shared.ProjectResourceType.Layer || type == SymeLor.GeoMarketing.Shared.ProjectResourceType.Layout)
				{
					string key = (string)ChangedKeys[i];
					if (ResourceExists(key))
					{
						newKeys.Add(key);
					}
					else
					{
						oldKeys.Add(key);
					}
				}
			}
			_app.Raise_ProjectContentChanged((string[])newKeys.ToArray(typeof(string)), (string[])oldKeys.ToArray(typeof(string)));

		}

		internal bool RefreshEmbeddedResources()
		{
			bool anyChanged = false;
			EmbeddedResourceCollection newResourceCollection = new EmbeddedResourceCollection();
			foreach (IEmbeddedResource res in _backendProject.Resources)
			{
				// Only user resources are wrapped. Internal backend resources are left out.
				if (EmbeddedResource.IsUserResource(res.Name))
				{
					// An existing wrapper is carried over by key so it stays the same object. Only
					// resources not seen before count as added.
					if (_EmbeddedResources.Exists(res.Key))
					{
						newResourceCollection.Add(_EmbeddedResources[res.Key]);
					}
					else
					{
						newResourceCollection.Add(new EmbeddedResource(this, res));
						anyChanged = true;
					}
				}
			}
			// A wrapper missing from the new collection means a resource was removed, which also
			// counts as a change.
			foreach (EmbeddedResource oldRes in _EmbeddedResources)
			{
				if (!newResourceCollection.Contains(oldRes))
				{
					anyChanged = true;
					break;
				}
			}
			// The collection is replaced rather than edited, so the result holds exactly the user
			// resources the backend lists now.
			_EmbeddedResources = newResourceCollection;
			return anyChanged;
		}

		internal bool FolderKeyValid(string Key, ProjectResourceType it)
		{
			// An empty key stands for the root folder and is valid for every type.
			if ("".Equals(Key))
			{
				return true;
			}
			ProjectFolderTree fRoot = ProjectFolderRoot(it);
			ProjectFolder f = fRoot.Search(Key);
			bool value = (f != null);
			return value;
		}

		internal ProjectResourceCollection GetResources(ProjectResourceType it)
		{
			switch (it)
			{
				case ProjectResourceType.Layout:
					return _Layouts;
				case ProjectResourceType.Layer:
					return _Layers;
			}
			return null;
		}
		
		void ImportTemplates(TemplateFolder fldr, string ParentFolderKey, System.Collections.ObjectModel.Collection<string> ExcludedLayers, ArrayList ImportedLayers, Progress prg)
		{
			// The template folder hierarchy is mirrored into the layer folder tree beneath
			// ParentFolderKey.
			ProjectFolderTree tPar = ProjectFolderRoot(ProjectResourceType.Layer);
			ProjectFolder pfldr = null;

			pfldr = tPar.Search(ParentFolderKey);
			// An unknown parent key stops the import of this subtree without error and without
			// stepping the progress.
			if (pfldr == null)
			{
				return;
			}

			// An existing subfolder with the same name is reused, so importing the same folder
			// twice does not nest a duplicate folder.
			if (pfldr.Folders.Exist(fldr.Name))
			{
					pfldr = pfldr.Folders[pfldr.Folders.FolderIndex(fldr.Name)];
			}
			else
			{
				pfldr = pfldr.Folders.Add(fldr.Name);
			}

			// Subfolders come first, then this folder's own templates. A cancel is checked after
			// each subfolder and each template.
			foreach (TemplateFolder tf in fldr.Folders)
			{
				ImportTemplates(tf, pfldr.Key, ExcludedLayers, ImportedLayers, prg);
				if (prg != null && prg.Cancelled)
				{
					return;
				}
			}

			foreach (TemplateFile tmplFile in fldr.Templates)
			{
				// Excluded templates are matched by file name and skipped, but they still advance
				// the progress, because CountTemplates counted them.
				if (ExcludedLayers != null && ExcludedLayers.Contains(tmplFile.Name))
				{
					if (prg != null)
					{
						prg.Value += 1;
						Application.Raise_ProgressStep(prg);
					}
				}
				else
				{
					ImportTemplate(tmplFile, pfldr.Key, ImportedLayers, prg);
					if (prg != null && prg.Cancelled)
					{
						return;
					}
				}
			}
		}

		void ImportTemplate(TemplateFile tmplFile, string ParentFolderKey, ArrayList ImportedLayers, Progress prg)
		{
			// The folder is found by key in the layer tree. A key that is not found yields null,
			// which ImportTemplate treats as the root folder.
			ProjectFolder fldr = SearchFolder(ParentFolderKey, ProjectResourceType.Layer);
			ImportTemplate(tmplFile, fldr, prg, ImportedLayers);
			// After a cancel the progress is not stepped, so its value shows the templates that
			// finished.
			if (prg != null && prg.Cancelled)
			{
				return;
			}
			if (prg != null)
			{
				prg.Value += 1;
				Application.Raise_ProgressStep(prg);
			}			
		}

		static int CountTemplates(TemplateFolder fldr)
		{
			// Recursive total of template files in the folder and all subfolders. Empty folders
			// add nothing.
			int i = 0;
			foreach (TemplateFolder f in fldr.Folders)
			{
				i += CountTemplates(f);
			}
			i += fldr.Templates.Count;

			return i;
		}
			
		void AddLayerRecursive(List<Layer> list, Layer layer)
		{
			// The layer itself is added first, then its owner chain, then each alternative owner
			// with its own chain. A layer reachable in two ways is added twice.
			list.Add(layer);
			if (layer.OwnerLayer != null)
			{
				AddLayerRecursive(list, layer.OwnerLayer);
			}
			foreach (Layer alternativeLayer in layer.AlternativeOwnerLayers)
			{
				AddLayerRecursive(list, alternativeLayer);
			}
		}
		#endregion
		#region Updates

		/// <summary>
		/// Pairs a layer with its candidate update templates. FindTemplatesForUpdate orders them
		/// newest version first.
		/// </summary>
		public struct LayerUpdateTemplates
		{
			public Layer Layer;

			public TemplateFile[] TemplateFiles;

			public LayerUpdateTemplates(Layer layer, TemplateFile[] templateFiles)
			{
				Layer = layer;
				TemplateFiles = templateFiles;
			}
		}

		/// <summary>
		/// Identifies a map layer by the key of its map plus its own key. As a struct it compares
		/// by both field values, so it works as a dictionary key across lookups.
		/// </summary>
		struct MapAndMapLayerKey
		{
			public string MapLayerKey;
			public int MapKey;

			public MapAndMapLayerKey(int mapKey, string mapLayerKey)
			{
				MapKey = mapKey;
				MapLayerKey = mapLayerKey;
			}

		}

		/// <summary>
		/// Compares font arrays by content, so Dictionary&lt;RgFont[], …&gt; in substituteMapLayers
		/// groups objects whose label fonts are equal even when the arrays are different instances.
		/// </summary>
		class EqualityComparer : IEqualityComparer<RgFont[]>
		{
			public bool Equals(RgFont[] f1, RgFont[] f2)
			{
				// Two null arrays are equal. A null array against a non-null array is not.
				if (f1 == null || f2 == null)
				{
					if (f1 != null || f2 != null)
					{
						return false;
					}
					return true;
				}
				if (f1.Length != f2.Length)
				{
					return false;
				}
				// Positions are compared pairwise: null must meet null, and other elements are
				// compared with RgFont.Equals.
				for (int i = 0; i < f1.Length; i++)
				{
					if (f1[i] == null || f2[i] == null)
					{
						if (f1[i] != null || f2[i] != null)
						{
							return false;
						}
					}
					else if (!f1[i].Equals(f2[i]))
					{
						return false;
					}
				}
				return true;
			}

			/// <summary>
			/// The hash is the XOR of the non-null element hashes over a fixed seed, so arrays that
			/// are equal by Equals also hash equally. The order of the elements does not change the
			/// hash.
			/// </summary>
			public int GetHashCode(RgFont[] fonts)
			{
				int hash = 4711;
				for (int i = 0; i < fonts.Length; i++)
				{
					if (fonts[i] != null)
					{
						hash ^= fonts[i].GetHashCode();
					}
				}
				return hash;
			}
		}

		public void FindTemplatesForUpdate(out LayerUpdateTemplates[] updateTemplates, out Layer[] layers)
		{
			List<Layer> layerList = new List<Layer>();
			foreach (Layer layer in Layers)
			{
				// Candidates are base Region layers with at least one metadata entry, because only
				// those can carry the matching keys.
				if (layer.IsBaseLayer && layer.Type == LayerType.Region && layer.Metadata.Keys.Count > 0)
				{
					layerList.Add(layer);
				}
			}
			// Sorted by name with string.Compare, so the two out arrays list layers in name order.
			layerList.Sort(compareLayersByName);
			IDictionary<string,string>[] metaDictionaries = new IDictionary<string,string>[layerList.Count];
			for (int i = 0; i < layerList.Count; i++)
			{
				IDictionary<string, string> metaDict = layerList[i].Metadata;
				// A layer that lacks LayerKey, LayerLanguage or LayerVersion in its own metadata
				// falls back to the metadata the application keeps for that layer name.
				if (metaDict == null || !metaDict.ContainsKey("LayerKey") || !metaDict.ContainsKey("LayerLanguage") || !metaDict.ContainsKey("LayerVersion"))
				{
					metaDict = Application.GetLayerMetaData(layerList[i].Name);
				}
				metaDictionaries[i] = metaDict;
			}
			layers = layerList.ToArray();
			List<TemplateFile>[] templateFiles = new List<TemplateFile>[layers.Length];
			List<string>[] templateFileVersions = new List<string>[layers.Length];
			string[] layerKey = new string[layers.Length];
			string[] layerLanguage = new string[layers.Length];
			string[] layerVersion = new string[layers.Length];
			for (int i = 0; i < layers.Length; i++)
			{
				templateFiles[i] = new List<TemplateFile>();
				templateFileVersions[i] = new List<string>();
				if (layers[i].Type == LayerType.Region && layers[i].IsBaseLayer)
				{
					IDictionary<string, string> metaDict = metaDictionaries == null ? layers[i].Metadata : metaDictionaries[i];
					if (metaDict.ContainsKey("LayerVersion") && metaDict.ContainsKey("LayerKey") && metaDict.ContainsKey("LayerLanguage"))
					{
						string key = metaDict["LayerKey"];
						string language = metaDict["LayerLanguage"];
						string version = metaDict["LayerVersion"];
						if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(language) && !string.IsNullOrEmpty(version))
						{
							layerKey[i] = key;
							layerLanguage[i] = language;
							layerVersion[i] = version;
						}
					}
				}
			}
			// Every template in the template tree is checked against every layer, but only
			// templates whose three metadata values are all present and non-empty.
			foreach (TemplateFile templateFile in Application.TemplateRoot.GetTemplatesRecursive(null, false))
			{
				if (templateFile.GetMetaData().ContainsKey("LayerKey") && templateFile.GetMetaData().ContainsKey("LayerLanguage") && templateFile.GetMetaData().ContainsKey("LayerVersion"))
				{
					string key = templateFile.GetMetaData()["LayerKey"];
					string language = templateFile.GetMetaData()["LayerLanguage"];
					string version = templateFile.GetMetaData()["LayerVersion"];
					if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(language) && !string.IsNullOrEmpty(version))
					{
						for (int i = 0; i < layers.Length; i++)
						{
							if (!string.IsNullOrEmpty(layerKey[i]) && !string.IsNullOrEmpty(layerLanguage[i]) && !string.IsNullOrEmpty(layerVersion[i]))
							{
								string miniumUpdateVersion = "2015.03";
								// The language must match unless the template's version string
								// sorts at or after this minimum; such templates match in any
								// language. The comparison is on strings.
								if (layerKey[i].Equals(key) && (layerLanguage[i].Equals(language) || (miniumUpdateVersion.CompareTo(version) <= 0)))
								{
									// Only strictly newer templates qualify, by string comparison.
									// For example, version "2021.1" qualifies for a layer at
									// "2020.1", and an equal version does not.
									if (layerVersion[i].CompareTo(version) < 0)
									{
										templateFiles[i].Add(templateFile);
										templateFileVersions[i].Add(version);
									}
								}
							}
						}
					}
				}
			}

			updateTemplates = new LayerUpdateTemplates[layers.Length];
			for (int i = 0; i < layers.Length; i++)
			{
				TemplateFile[] templates = templateFiles[i].ToArray();
				string[] versions = templateFileVersions[i].ToArray();
				// Sorting the versions as keys reorders the templates alongside, in ascending
				// order. Reversing the templates alone puts the newest first.
				Array.Sort(versions, templates);
				Array.Reverse(templates);
				updateTemplates[i] = new LayerUpdateTemplates(layers[i], templates);
			}
		}

		public Layer UpdateProject(Layout[] layouts, Layer oldLayer, string filePath, ProjectFolder folder, out int[] onlyOldIDs, out int[] notUniqueOldIDs, out int[] onlyNewIDs)
		{
			// Resolves the path to a TemplateFile. Paths the application does not know throw
			// FileNotFoundException.
			TemplateFile templateFile = Application.GetTemplateFile(filePath);
			if (templateFile == null)
				throw new System.IO.FileNotFoundException();

			return UpdateProject(layouts, oldLayer, templateFile, folder, out onlyOldIDs, out notUniqueOldIDs, out onlyNewIDs);
		}

		public Layer UpdateProject(Layout[] layouts, Layer oldLayer, TemplateFile templateFile, ProjectFolder folder, out int[] onlyOldIDs, out int[] notUniqueOldIDs, out int[] onlyNewIDs)
		{
			// Only a base Region layer can be replaced, and only by a Region template.
			if (!oldLayer.IsBaseLayer || oldLayer.Type != LayerType.Region || templateFile.PreviewType != LayerType.Region)
			{
				throw new NotSupportedException();
			}

			Layer[] newLayers = new Layer[0];
			Layer updatedLayer = null;
			UpdateSettings updateSettings;
			try
			{
				// UpdateLayer imports the template and copies the data, including owner layers,
				// and records link and column key maps in updateSettings.
				updateSettings = UpdateLayer(oldLayer, templateFile, folder, out newLayers, out onlyOldIDs, out notUniqueOldIDs, out onlyNewIDs);
				// Links between layers are redone for the new layers before the layouts are
				// touched.
				UpdateRelations(new UpdateSettings[] { updateSettings });
				for (int i = 0; i < layouts.Length; i++)
				{
					LoadResource(layouts[i]);
				}
				// The layouts must be loaded for the swap, which replaces the old layer's map
				// layers and rewires tables and charts. They are saved and closed afterwards.
				UpdateLayouts(layouts, updateSettings);
				SaveLayouts(layouts);
				for (int i = 0; i < layouts.Length; i++)
				{
					CloseResource(layouts[i]);
				}

				// The first new layer replaces oldLayer. The owner layers that
				// workOwnerLayerRecursive added follow it in the array.
				if (updateSettings.NewLayers.Length > 0)
				{
					updatedLayer = updateSettings.NewLayers[0];
				}
			}
			catch
			{
				// On failure the layouts and new layers that are still open locally are closed
				// before the exception goes on.
				for (int i = 0; i < layouts.Length; i++)
				{
					if (layouts[i] != null && layouts[i].IsLocalOpen)
					{
						CloseResource(layouts[i]);
					}
				}
				for (int i = 0; i < newLayers.Length; i++)
				{
					if (newLayers[i] != null && newLayers[i].IsLocalOpen)
					{
						CloseResource(newLayers[i]);
					}
				}
				throw;
			}
			return updatedLayer;
		}

		public UpdateSettings UpdateLayer(Layer oldLayer, TemplateFile templateFile, ProjectFolder Folder, out Layer[] resultLayers, out int[] onlyOldIDs, out int[] notUniqueOldIDs, out int[] onlyNewIDs)
		{
			// The out arrays start empty, so the early return for unsuitable layers hands out
			// empty results.
			resultLayers = new Layer[0];
			onlyOldIDs = new int[0];
			onlyNewIDs = new int[0];
			notUniqueOldIDs = new int[0];

			UpdateSettings updateSettings = new UpdateSettings();

			List<int> onlyOldIDList = new List<int>();
			List<int> onlyNewIDList = new List<int>();
			List<int> notUniqueOldIDList = new List<int>();

			// These parallel lists get one entry per processed layer, oldLayer first, then each
			// owner layer appended by workOwnerLayerRecursive, and become the matching arrays of
			// UpdateSettings.
			List<Dictionary<string, string>> colKeyDictionaryList = new List<Dictionary<string, string>>();
			List<Layer> oldLayers = new List<Layer>();
			List<Layer> newLayers = new List<Layer>();
			Dictionary<string, string> dummy = new Dictionary<string, string>();
			List<string[]> linkedColumnKeys = new List<string[]>();
			List<Layer[]> linkedSourceLayers = new List<Layer[]>();
			List<string[]> linkedSourceColumnKeys = new List<string[]>();
			List<ColumnCalculationMode[]> linkedCalculationModes = new List<ColumnCalculationMode[]>();
			List<string[]> targetColumnKeys = new List<string[]>();
			List<string[]> targetLayers = new List<string[]>();
			List<string[]> sourceColumnKeys = new List<string[]>();
			List<ColumnCalculationMode[]> targetCalculationModes = new List<ColumnCalculationMode[]>();
			bool oldLayerOpened = false;
			bool newLayerOpened = false;
			// A cancelled load becomes TransactionCancelledException, which callers treat as a
			// cancel.
			if (!LoadResource(oldLayer))
			{
				throw new TransactionCancelledException();
			}
			oldLayerOpened = true;
			// Re-checked after loading. A layer without columns also leaves at once, and the
			// result is an empty UpdateSettings.
			if (oldLayer.Type != LayerType.Region || templateFile.PreviewType != LayerType.Region || !oldLayer.IsBaseLayer || oldLayer.Columns.Count == 0)
			{
				CloseResource(oldLayer);
				oldLayerOpened = false;
				return new UpdateSettings();
			}

			// The template is imported without progress into Folder. The new layer can be renamed
			// if its name clashes with an existing layer.
			Layer newLayer = ImportTemplate(templateFile, Folder, null);
			if (newLayer == null)
			{
				CloseResource(oldLayer);
				throw new TransactionCancelledException();
			}
			if (!LoadResource(newLayer))
			{
				CloseResource(oldLayer);
				throw new TransactionCancelledException();
			}

			newLayerOpened = true;

			// The arrays are sized by object count and filled by collectAndSortIds with the IDs
			// and their object indexes.
			int[] oldArray = new int[oldLayer.ObjectCount];
			string[] oldIDStrings = new string[oldLayer.ObjectCount];
			int[] newArray = new int[newLayer.ObjectCount];
			string[] newIDStrings = new string[newLayer.ObjectCount];
			string[] nullArray = new string[0];
			// Progress range 0..16, stepped at each phase below and about ten times during the
			// value copy.
			Progress progress = new Progress("Progress_UpdateLayer", 0, 16, 0, true);
			progress.SetFormatArgs(oldLayer.Name);
			Application.Raise_ProgressStart(progress);
			// All changes to the new layer happen in this transaction, which is committed after
			// Save or rolled back in the catch block.
			newLayer.StartTransaction("TA_UpdateTable");
			try
			{
				// Both layers end up sorted by ID text with their object indexes alongside, which
				// the merge walks below need.
				collectAndSortIds(oldLayer, newLayer, oldArray, oldIDStrings, newArray, newIDStrings);
				Application.Raise_ProgressStep(progress);
				if (progress.Cancelled)
				{
					throw new TransactionCancelledException();
				}
				progress.Value += 1;

				// A merge walk over both sorted lists. Old [A, B, B, D] with new [A, B, C, E]
				// gives: A matched, B reported twice as not unique, C only new, D only old, E only
				// new.
				int offset = 0;
				for (int newIDStringsIndex = 0; newIDStringsIndex < newIDStrings.Length; newIDStringsIndex++)
				{
					// Old IDs that sort before the current new ID have no partner. The lists
					// record object indexes from the sorted arrays, not object keys.
					for (; (offset < oldIDStrings.Length) && (newIDStrings[newIDStringsIndex].CompareTo(oldIDStrings[offset]) > 0); ++offset)
					{
						onlyOldIDList.Add(oldArray[offset]);
					}
					if (offset >= oldIDStrings.Length)
					{
						onlyNewIDList.Add(newArray[newIDStringsIndex]);
					}
					else if ((newIDStrings[newIDStringsIndex].Equals(oldIDStrings[offset])))
					{
						// A unique old match is consumed. Further new objects with the same ID are
						// stepped over here.
						if (offset + 1 == oldIDStrings.Length || !oldIDStrings[offset].Equals(oldIDStrings[offset + 1]))
						{
							for (; (newIDStringsIndex + 1 < newIDStrings.Length) && (newIDStrings[newIDStringsIndex].Equals(newIDStrings[newIDStringsIndex + 1])); ++newIDStringsIndex)
							{}
							offset++;
						}
						else
						{
							// An old ID that occurs several times cannot be matched, so every old
							// object with it is reported as not unique.
							for (; (offset < oldIDStrings.Length) && (oldIDStrings[offset].Equals(newIDStrings[newIDStringsIndex])); ++offset)
							{
								notUniqueOldIDList.Add(oldArray[offset]);
							}
						}
					}
					else
					{
						onlyNewIDList.Add(newArray[newIDStringsIndex]);
					}
				}
				Application.Raise_ProgressStep(progress);
				if (progress.Cancelled)
				{
					throw new TransactionCancelledException();
				}
				progress.Value += 1;
				List<PairOf<Column>> ownerColumnList = new List<PairOf<Column>>();
				// updateTableColumns returns the keys of old Values columns, which this variable
				// holds despite its name. nullArray receives the Formula column keys, and dummy
				// maps each old column key to its new one.
				List<string> formulaColumnKeys = updateTableColumns(oldLayer, newLayer, out dummy, out nullArray, ownerColumnList);
				Application.Raise_ProgressStep(progress);
				if (progress.Cancelled)
				{
					throw new TransactionCancelledException();
				}
				progress.Value += 1;

				// Column indexes for copying, from the old Values column to its new counterpart.
				int[] from = new int[formulaColumnKeys.Count];
				int[] to = new int[formulaColumnKeys.Count];
				for (int i = 0; i < formulaColumnKeys.Count; i++)
				{
					from[i] = oldLayer.Columns[formulaColumnKeys[i]].Index;
					to[i] = newLayer.Columns[dummy[formulaColumnKeys[i]]].Index;
				}

				offset = 0;
				// The progress steps roughly every tenth of the new objects: with 500 new objects
				// the interval is 50.
				float onePercentInterval = newIDStrings.Length / 10f;
				float lastUpdate = 0f;
				for (int newIDStringsIndex = 0; newIDStringsIndex < newIDStrings.Length; newIDStringsIndex++)
				{
					if (newIDStringsIndex > lastUpdate + onePercentInterval)
					{
						lastUpdate += onePercentInterval;
						Application.Raise_ProgressStep(progress);
						if (progress.Cancelled)
						{
							throw new TransactionCancelledException();
						}
						progress.Value += 1;
					}
					for (; (offset < oldIDStrings.Length) && (newIDStrings[newIDStringsIndex].CompareTo(oldIDStrings[offset]) > 0); ++offset)
					{}
						
					// New objects past the end of the old IDs get DBNull in every copied column.
					if (offset >= oldIDStrings.Length)
					{
						for (int i = 0; i < formulaColumnKeys.Count; i++)
						{
							newLayer.SetValue(newArray[newIDStringsIndex], to[i], System.DBNull.Value);
						}
					}
					else if ((newIDStrings[newIDStringsIndex].Equals(oldIDStrings[offset])) && !(offset + 1 < oldIDStrings.Length && oldIDStrings[offset].Equals(oldIDStrings[offset + 1])))
					{
						for (int i = 0; i < formulaColumnKeys.Count; i++)
						{
							newLayer.SetValue(newArray[newIDStringsIndex], to[i], oldLayer.GetValue(oldArray[offset], from[i]));
						}
					}
					else
					{
						for (int i = 0; i < formulaColumnKeys.Count; i++)
						{
							newLayer.SetValue(newArray[newIDStringsIndex], to[i], System.DBNull.Value);
						}
					}
				}

				// Formulas are set after the values are copied, with their column references
				// changed from old to new keys through the key map.
				for (int i = 0; i < nullArray.Length; i++)
				{
					string newFormulaKey = oldLayer.Columns[nullArray[i]].TransferFormula(dummy, newLayer);
					newLayer.Columns[dummy[nullArray[i]]].FormulaString = newFormulaKey;
					newLayer.Columns[dummy[nullArray[i]]].CalculationMode = ColumnCalculationMode.Formula;
				}
				Application.Raise_ProgressStep(progress);
				if (progress.Cancelled)
				{
					throw new TransactionCancelledException();
				}
				progress.Value += 1;

				// For a layer that has an owner, the owner column values of uniquely matched
				// objects are copied in one batch. The walk stops once the old IDs run out, and
				// unmatched objects keep the template's value.
				if (oldLayer.OwnerLayer != null)
				{
					newLayer.BeginSetValues(null);
					offset = 0;
					for (int newIDStringsIndex = 0; newIDStringsIndex < newIDStrings.Length; newIDStringsIndex++)
					{
						for (; (offset < oldIDStrings.Length) && (newIDStrings[newIDStringsIndex].CompareTo(oldIDStrings[offset]) > 0); ++offset)
						{}
						if (offset >= oldIDStrings.Length)
						{
							break;
						}
						else if ((newIDStrings[newIDStringsIndex].Equals(oldIDStrings[offset])) && !(offset + 1 < oldIDStrings.Length && oldIDStrings[offset].Equals(oldIDStrings[offset + 1])))
						{
							foreach (PairOf<Column> pair in ownerColumnList)
							{
								Column oldOwnerColumn = pair[0];
								Column newOwnerColumn = pair[1];
								// Owner column values are cast to string before they are set.
								newLayer.SetValue(newArray[newIDStringsIndex], newLayer.Columns[newOwnerColumn.Key].Index, (string)oldLayer.GetValue(oldArray[offset], oldOwnerColumn.Index));
							}
						}
					}
					newLayer.EndSetValues();
				}

				Application.Raise_ProgressStep(progress);
				if (progress.Cancelled)
				{
					throw new TransactionCancelledException();
				}
				progress.Value += 1;
				List<string> lColumnKeys = new List<string>();
				List<string> lSourceColumnKeys = new List<string>();
				List<Layer> lSourceLayers = new List<Layer>();
				List<ColumnCalculationMode> lCalculationModes = new List<ColumnCalculationMode>();
				List<string> lTargetColumnKeys = new List<string>();
				List<string> lTargetLayerKeys = new List<string>();
				List<string> lTargetSourceColumnKeys = new List<string>();
				List<ColumnCalculationMode> lTargetCalculationModes = new List<ColumnCalculationMode>();

				// Two kinds of cross-layer links are recorded for UpdateRelations: columns of this
				// layer linked in from another base layer, and columns elsewhere that use a column
				// of this layer as their link source.
				foreach (Column column in oldLayer.Columns)
				{
					if (column.IsLinkedIn)
					{
						// no problem if the link is invalid or refers to this layer anyway
						if (column.LinkRelation.IsValid && (column.Layer.BaseLayer != column.LinkSourceLayer.BaseLayer))
						{
							lColumnKeys.Add(column.Key);
							lSourceLayers.Add(column.LinkSourceLayer);
							lSourceColumnKeys.Add(column.LinkSourceColumnKey);
							lCalculationModes.Add(column.CalculationMode);
						}
					}
					// Each target column's layer is loaded just long enough to read the link, and
					// closed in the finally block even if reading throws.
					PairOf<string>[] masters = column.GetLinkTargets();
					for (int i = 0; i < masters.Length; ++i)
					{
						Layer l = Application.Project.Layers[masters[i][0]];
						bool opened = false;
						try
						{
							Application.Project.LoadResource(l);
							opened = true;
							Column c = (Column)l.Columns[masters[i][1]];
							// The relation end that is not the old layer is recorded as the target
							// layer.
							if (c.LinkRelation.ToLayer.Key == column.Layer.Key)
							{
								lTargetLayerKeys.Add(c.LinkRelation.FromLayer.Key);
							}
							else
							{
								lTargetLayerKeys.Add(c.LinkRelation.ToLayer.Key);
							}
							lTargetColumnKeys.Add(c.Key);
							lTargetSourceColumnKeys.Add(column.Key);
							lTargetCalculationModes.Add(c.CalculationMode);
						}
						catch
						{
							throw;
						}
						finally
						{
							if (opened)
							{
								Application.Project.CloseResource(l);
							}
						}
					}
				}
				// One set of arrays per processed layer, kept at the same index as oldLayers and
				// newLayers.
				linkedColumnKeys.Add(lColumnKeys.ToArray());
				linkedSourceLayers.Add(lSourceLayers.ToArray());
				linkedSourceColumnKeys.Add(lSourceColumnKeys.ToArray());
				linkedCalculationModes.Add(lCalculationModes.ToArray());
				targetColumnKeys.Add(lTargetColumnKeys.ToArray());
				targetLayers.Add(lTargetLayerKeys.ToArray());
				sourceColumnKeys.Add(lTargetSourceColumnKeys.ToArray());
				targetCalculationModes.Add(lTargetCalculationModes.ToArray());

				Application.Raise_ProgressStep(progress);
				if (progress.Cancelled)
				{
					throw new TransactionCancelledException();
				}
				// The layer is saved inside the transaction before the commit. The new layer's
				// owner and alternative owner layers are saved after it.
				newLayer.Save();

				newLayers.Add(newLayer);
				oldLayers.Add(oldLayer);
				colKeyDictionaryList.Add(dummy);
				newLayer.CommitTransaction();

				if (newLayer.OwnerLayer != null)
				{
					newLayer.OwnerLayer.Save();
				}

				foreach (Layer layer in newLayer.AlternativeOwnerLayers)
				{
					layer.Save();
				}
			}
			catch
			{
				// Failure: roll back, close both layers, then try to delete the imported layer,
				// ignoring errors there, and rethrow the original exception.
				newLayer.RollbackTransaction();
				if (oldLayerOpened && oldLayer != null && oldLayer.IsLocalOpen)
				{
					Application.Project.CloseResource(oldLayer);
				}
				if (newLayerOpened && newLayer != null && newLayer.IsLocalOpen)
				{
					Application.Project.CloseResource(newLayer);
				}
				try
				{
					Application.Project.DeleteResource(newLayer);
					newLayers.Clear();
				}
				catch
				{
				}
				throw;
			}
			finally
			{
				// The finally block resets the progress on both success and failure, before the
				// owner layers get their own progress.
				if (progress != null)
				{
					Application.Raise_ProgressReset(progress);
				}
			}

			// Owner levels are processed outside the try above, so a failure there propagates to
			// the caller rather than to this rollback.
			workOwnerLayerRecursive(progress, oldLayer, newLayer,
					linkedColumnKeys, linkedSourceLayers, linkedSourceColumnKeys, linkedCalculationModes, targetColumnKeys, targetLayers, sourceColumnKeys, targetCalculationModes,
				colKeyDictionaryList, oldLayers, newLayers);

			if (oldLayerOpened && oldLayer != null && oldLayer.IsLocalOpen)
			{
				Application.Project.CloseResource(oldLayer);
				oldLayerOpened = false;
			}
			if (newLayerOpened && newLayer != null && newLayer.IsLocalOpen)
			{
				Application.Project.CloseResource(newLayer);
				newLayerOpened = false;
			}
			// All lists are turned into arrays of equal length indexed by processed layer.
			// UpdateRelations and UpdateLayouts depend on that alignment.
			updateSettings = new UpdateSettings(oldLayers.ToArray(), newLayers.ToArray(), colKeyDictionaryList.ToArray(), linkedColumnKeys.ToArray(), linkedSourceLayers.ToArray(), linkedSourceColumnKeys.ToArray(), linkedCalculationModes.ToArray(), targetColumnKeys.ToArray(), targetLayers.ToArray(), sourceColumnKeys.ToArray(), targetCalculationModes.ToArray());

			resultLayers = newLayers.ToArray();
			onlyNewIDs = onlyNewIDList.ToArray();
			onlyOldIDs = onlyOldIDList.ToArray();
			notUniqueOldIDs = notUniqueOldIDList.ToArray();
			return updateSettings;
		}

		public void UpdateRelations(UpdateSettings[] updateSettings)
		{
			// Several update results are merged into one settings object, so links between layers
			// updated in different runs can be resolved to their new layers.
			UpdateSettings settings = new UpdateSettings(updateSettings);
			// Each old relation is cloned once for the new layers and then reused, so two columns
			// linked through the same relation share one new relation.
			Dictionary<Relation, Relation> updateRelationDictionary = new Dictionary<Relation, Relation>();
			for (int r = 0; r < settings.OldLayers.Length; r++)
			{
				Layer newLayer = settings.NewLayers[r];
				Layer oldLayer = settings.OldLayers[r];
				Layer sourceLayer = null;
				Layer targetLayer = null;
				bool low = false;
				bool hi = false;
				bool sl = false;
				bool tl = false;
				// The flags record which layers this loop opened, so the finally block closes only
				// those still open locally.
				try
				{
					Application.Project.LoadResource(newLayer);
					low = true;

					Application.Project.LoadResource(oldLayer);
					hi = true;
					for (int l = 0; l < settings.LinkedColumns[r].Length; l++)
					{
						Column oldColumn = oldLayer.Columns[settings.LinkedColumns[r][l]];
						Column newColumn = newLayer.Columns[settings.ColKeys[r][oldColumn.Key]];
						Relation newRelation = null;
						// Incoming links: each linked-in column of the new layer is relinked to
						// its source through the cloned relation.
						if (updateRelationDictionary.ContainsKey(oldColumn.LinkRelation))
						{
							newRelation = updateRelationDictionary[oldColumn.LinkRelation];
						}
						else
						{
							newRelation = oldColumn.LinkRelation.CloneForNewLayers(settings);
							updateRelationDictionary[oldColumn.LinkRelation] = newRelation;
						}
					
						// If the source layer was itself replaced, its new layer and the mapped
						// column key are used instead of the old ones.
						sourceLayer = settings.LinkedSourceLayers[r][l];
						int sourceLayerLocation = -1;
						for (int i = 0; i < settings.OldLayers.Length; i++)
						{
							if (sourceLayer.Key == settings.OldLayers[i].Key)
							{
								sourceLayer = settings.NewLayers[i];
								sourceLayerLocation = i;
								break;
							}
						}
						Application.Project.LoadResource(sourceLayer);
						sl = true;
						Column sourceColumn = null;
						if (sourceLayerLocation > -1)
						{
							sourceColumn = sourceLayer.Columns[settings.ColKeys[sourceLayerLocation][settings.LinkedSourceColumnKeys[r][l]]];
						}
						else
						{
							sourceColumn = sourceLayer.Columns[settings.LinkedSourceColumnKeys[r][l]];
						}

						// The column is relinked with its old calculation mode and an empty string
						// as the last argument.
						newColumn.LinkToSourceColumn(newRelation, sourceColumn, settings.LinkedCalculationModes[r][l], string.Empty);

						oldLayer.Save();
						newLayer.Save();
						Application.Project.CloseResource(sourceLayer);
						sl = false;
					}
				
					for (int i = 0; i < settings.SourceColumnKeys[r].Length; i++)
					{
						Column oldColumn = oldLayer.Columns[settings.SourceColumnKeys[r][i]];
						Column newColumn = newLayer.Columns[settings.ColKeys[r][oldColumn.Key]];
						// Outgoing links: the column in the target layer that used the old column
						// as source is relinked to the new column.
						targetLayer = Application.Project.Layers[settings.TargetLayers[r][i]];
						int targetLayerLocation = -1;
						for (int l = 0; l < settings.OldLayers.Length; l++)
						{
							if (targetLayer.Key == settings.OldLayers[l].Key)
							{
								targetLayer = settings.NewLayers[l];
								targetLayerLocation = l;
								break;
							}
						}
						Application.Project.LoadResource(targetLayer);
						tl = true;
						string colKey = settings.TargetColumnKeys[r][i];
						Column c = null;
						if (targetLayerLocation > -1)
						{
							c = targetLayer.Columns[settings.ColKeys[targetLayerLocation][colKey]];
						}
						else
						{
							c = targetLayer.Columns[colKey];
						}
						Relation newRelation = null;
						// When the target belongs to the same base layer as the new column, the
						// relation is taken from the column of the original target layer rather
						// than from c.
						if (newColumn.Layer.BaseLayer == targetLayer.BaseLayer)
						{
							Layer originalTargetLayer = Application.Project.Layers[settings.TargetLayers[r][i]];
							bool instantiated = false;
							try
							{
								Application.Project.LoadResource(originalTargetLayer);
								instantiated = true;
								if (updateRelationDictionary.ContainsKey(originalTargetLayer.Columns[colKey].LinkRelation))
								{
									newRelation = updateRelationDictionary[originalTargetLayer.Columns[colKey].LinkRelation];
								}
								else
								{
									newRelation = originalTargetLayer.Columns[colKey].LinkRelation.CloneForNewLayers(settings);
									updateRelationDictionary[originalTargetLayer.Columns[colKey].LinkRelation] = newRelation;
								}
								Application.Project.CloseResource(originalTargetLayer);
								instantiated = false;
							}
							catch
							{
								throw;
							}
							finally
							{
								if (instantiated && originalTargetLayer != null && originalTargetLayer.IsLocalOpen)
								{
									Application.Project.CloseResource(originalTargetLayer);
								}
							}
						}
						else
					 	{
							if (updateRelationDictionary.ContainsKey(c.LinkRelation))
							{
								newRelation = updateRelationDictionary[c.LinkRelation];
							}
							else
							{
								newRelation = c.LinkRelation.CloneForNewLayers(settings);
								updateRelationDictionary[c.LinkRelation] = newRelation;
							}
						}
						// The target column keeps the calculation mode recorded in UpdateLayer.
						// The touched layers are saved after each relink.
						c.LinkToSourceColumn(newRelation, newColumn, settings.CalculationModes[r][i], string.Empty);
						targetLayer.Save();
						oldLayer.Save();
						newLayer.Save();
						Application.Project.CloseResource(targetLayer);
						tl = false;
					}
				}
				catch
				{
					throw;
				}
				finally
				{
					// Each layer is closed only if this loop opened it and it is still open, so a
					// layer opened by an outer caller stays open.
					if (hi && oldLayer != null && oldLayer.IsLocalOpen)
					{
						Application.Project.CloseResource(oldLayer);
					}
					if (low && newLayer != null && newLayer.IsLocalOpen)
					{
						Application.Project.CloseResource(newLayer);
					}
					if (sl && sourceLayer != null && sourceLayer.IsLocalOpen)
					{
						Application.Project.CloseResource(sourceLayer);
					}
					if (tl && targetLayer != null && targetLayer.IsLocalOpen)
					{
						Application.Project.CloseResource(targetLayer);
					}
				}
			}
		}

		public void UpdateLayouts(Layout[] layouts, UpdateSettings settings)
		{
			// Counts map layers that show any old layer, in all maps of all layouts. The progress
			// total is that count times the first new layer's object count, for example 3 × 400 =
			// 1200 steps.
			int matchingMapLayerCount = 0;
			for (int a = 0; a < layouts.Length; a++)
			{
				foreach (Map map in layouts[a].AllMaps13)
				{
					foreach (MapLayer mapLayer in map.MapLayers)
					{
						for (int i = 0; i < settings.OldLayers.Length; ++i)
						{
							if (mapLayer.Layer.Key == settings.OldLayers[i].Key)
							{
								++matchingMapLayerCount;
							}
						}
					}
				}
			}

			// Total number of changes = number of matching maplayers multiplier number of objects in the layer
			int total = matchingMapLayerCount * settings.NewLayers[0].ObjectCount;
			List<Layout> updatedLayouts = new List<Layout>();
			// Cancelling this progress stops substituteMapLayers, which steps it once per new
			// object per map layer.
			Progress progress = new Progress("Progress_UpdateLayout", 0, total, 0, true);
			progress.SetFormatArgs("");
			Application.Raise_ProgressStart(progress);
			try 
			{
				// The sorted-ID caches are shared across all layouts and filled lazily per layer
				// index by substituteLayer, so each layer pair is sorted only once.
				int[][] oldIndices = new int[settings.OldLayers.Length][];
				string[][] oldIDStrings = new string[settings.OldLayers.Length][];
				int[][] newIndices = new int[settings.OldLayers.Length][];
				string[][] newIDStrings = new string[settings.OldLayers.Length][];
				for (int i = 0; i < layouts.Length; i++)
				{
					substituteLayer(layouts[i], updatedLayouts, settings, ref oldIndices, ref oldIDStrings, ref newIndices, ref newIDStrings, progress);
				}
			}
			catch
			{
				// Layouts already committed are undone. The failing layout rolled back its own
				// transaction in substituteLayer.
				foreach (Layout undoLayout in updatedLayouts)
				{
					undoLayout.Undo();
				}

				Application.Raise_ProgressReset(progress);
				throw;
			}
			finally
			{
				if (progress != null)
				{
					Application.Raise_ProgressReset(progress);
				}
			}
		}

		public void SaveLayouts(Layout[] layouts)
		{
			// This progress cannot be cancelled, so every layout in the array is saved unless one
			// throws.
			Progress progress = new Progress("Progress_SaveLayouts", 0, layouts.Length, 0, false);
			Application.Raise_ProgressStart(progress);
			try
			{
				for (int i = 0; i < layouts.Length; i++)
				{
					// The step is raised before each save, so the bar shows the layout being
					// saved.
					Application.Raise_ProgressStep(progress);
					progress.Value += 1;
					layouts[i].Save();
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				if (progress != null)
				{
					Application.Raise_ProgressReset(progress);
				}
			}
		}

		void collectAndSortIds(Layer oldLayer, Layer newLayer, int[] oldIndex, string[] oldIDStrings, int[] newIndex, string[] newIDStrings)
		{
			// IDs are read as formatted text from the ID column, and each index array starts as
			// the identity order 0, 1, 2, ….
			for (int i = 0; i < oldLayer.ObjectCount; i++)
			{
				oldIndex[i] = i;
				oldIDStrings[i] = oldLayer.GetFormattedValue(i, oldLayer.IdColumnIndex);
			}

			for (int i = 0; i < newLayer.ObjectCount; i++)
			{
				newIndex[i] = i;
				newIDStrings[i] = newLayer.GetFormattedValue(i, newLayer.IdColumnIndex);
			}
			// Array.Sort(keys, items) moves the indexes with the IDs: old IDs ["B", "A"] with
			// indexes [0, 1] become ["A", "B"] with [1, 0]. The default comparer here matches the
			// CompareTo calls in the merge walks.
			Array.Sort(oldIDStrings, oldIndex);
			Array.Sort(newIDStrings, newIndex);
		}

		List<string> updateTableColumns(Layer oldLayer, Layer newLayer, out Dictionary<string, string> columnKeys, out string[] formulaKeys, List<PairOf<Column>> ownerColumnList)
		{
			// columnKeys maps each old column key to the key of the new column that receives its
			// data.
			columnKeys = new Dictionary<string, string>();
			List<string> formulaList = new List<string>();
			List<string> nullList = new List<string>();

			for (int i = 0; i < oldLayer.Columns.Count; i++)
			{
				Column oldColumn = oldLayer.Columns[i];
				// The template's ID column is moved to the old ID column's position. If it
				// currently sits before i-1 it goes to i-1, otherwise to i. An old ID at index 2
				// with the new ID at 0 lands at 1.
				if (oldColumn.IsIdColumn)
				{
					if (newLayer.IdColumn.Index < i-1)
					{
						newLayer.SetColumnPosition(newLayer.IdColumn, i - 1);
					}
					else
					{
						newLayer.SetColumnPosition(newLayer.IdColumn, i);
					}
					transferColumnProperties(newLayer, newLayer.IdColumn.Index, oldLayer, i);
					columnKeys.Add(oldColumn.Key, newLayer.IdColumn.Key);
				}
				else if (oldColumn.IsOwnerColumn)
				{
					// The owner column is placed like the ID column, takes the old column's name,
					// and is recorded so UpdateLayer can copy its values.
					if (newLayer.OwnerColumn.Index < i - 1)
					{
						newLayer.SetColumnPosition(newLayer.OwnerColumn, i - 1);
					}
					else
					{
						newLayer.SetColumnPosition(newLayer.OwnerColumn, i);
					}
					transferColumnProperties(newLayer, newLayer.OwnerColumn.Index, oldLayer, i);
					columnKeys.Add(oldColumn.Key, newLayer.OwnerColumn.Key);
					newLayer.OwnerColumn.Name = oldColumn.Name;
					ownerColumnList.Add(new PairOf<Column>(oldColumn, newLayer.OwnerColumn));
				}
				else if (oldColumn.IsAlternativeOwnerColumn)
				{
					// An alternative owner column becomes a new empty scenario column at the end
					// that gets its own owner layer. The main owner column is then restored so it
					// stays the one the template had.
					Column originalOwnerColumn = newLayer.OwnerColumn;
					newLayer.CreateEmptyScenario(newLayer.Columns.Count);
					newLayer.Columns.Update();
					newLayer.Columns[newLayer.Columns.Count - 1].CreateOwnerLayer();
					transferColumnProperties(newLayer, newLayer.Columns.Count - 1, oldLayer, i);
					columnKeys.Add(oldColumn.Key, newLayer.Columns[newLayer.Columns.Count - 1].Key);
					ownerColumnList.Add(new PairOf<Column>(oldColumn, newLayer.Columns[newLayer.Columns.Count - 1]));
					newLayer.OwnerColumn = originalOwnerColumn;
				}
				else
				{
					// Ordinary columns are appended at the end (-1) with the old name, type and
					// length. Their values or formulas are transferred later by the caller.
					newLayer.Columns.Update();
					newLayer.InsertColumn(oldColumn.Name, oldColumn.Type, -1, oldColumn.Length);
					transferColumnProperties(newLayer, newLayer.Columns.Count - 1, oldLayer, i);
					// Values columns go to the returned list and Formula columns to formulaKeys.
					// Columns in any other calculation mode, linked ones for example, are in
					// neither list.
					if (oldColumn.CalculationMode == ColumnCalculationMode.Formula)
					{
						formulaList.Add(oldColumn.Key);
					}
					else if (oldColumn.CalculationMode == ColumnCalculationMode.Values)
					{
						nullList.Add(oldColumn.Key);
					}
					columnKeys.Add(oldColumn.Key, newLayer.Columns[newLayer.Columns.Count - 1].Key);
				}
			}
			formulaKeys = formulaList.ToArray();
			return nullList;
		}

		void transferColumnProperties(Layer newLayer, int newColIndex, Layer oldLayer, int oldColIndex)
		{
			// Metadata keys are only added: a key the template column already has keeps the
			// template's value.
			foreach (string key in oldLayer.Columns[oldColIndex].Metadata.Keys)
			{
				if (!newLayer.Columns[newColIndex].Metadata.ContainsKey(key))
					newLayer.Columns[newColIndex].Metadata.Add(key, oldLayer.Columns[oldColIndex].Metadata[key]);
			}
			// The display settings are copied over whatever the template set.
			newLayer.Columns[newColIndex].Backcolor = oldLayer.Columns[oldColIndex].Backcolor;
			newLayer.Columns[newColIndex].DecimalPlaces = oldLayer.Columns[oldColIndex].DecimalPlaces;
			newLayer.Columns[newColIndex].DisplayStyle = oldLayer.Columns[oldColIndex].DisplayStyle;
			newLayer.Columns[newColIndex].DisplayWidth = oldLayer.Columns[oldColIndex].DisplayWidth;
			newLayer.Columns[newColIndex].MultiLine = oldLayer.Columns[oldColIndex].MultiLine;
			newLayer.Columns[newColIndex].NegativeBarColor = oldLayer.Columns[oldColIndex].NegativeBarColor;
			newLayer.Columns[newColIndex].PositiveBarColor = oldLayer.Columns[oldColIndex].PositiveBarColor;
			newLayer.Columns[newColIndex].Prefix = oldLayer.Columns[oldColIndex].Prefix;
			newLayer.Columns[newColIndex].Suffix = oldLayer.Columns[oldColIndex].Suffix;
			newLayer.Columns[newColIndex].TableFont = oldLayer.Columns[oldColIndex].TableFont;
			newLayer.Columns[newColIndex].Textcolor = oldLayer.Columns[oldColIndex].Textcolor;
		}
			
		void workOwnerLayerRecursive(Progress progress, Layer oldLayer, Layer newLayer, 
			List<string[]> linkedColumnKeys, List<Layer[]> linkedSourceLayers, List<string[]> linkedSourceColumnKeys, List<ColumnCalculationMode[]> linkedCalculationModes, List<string[]> targetColumnKeys, List<string[]> targetLayers, List<string[]> sourceColumnKeys, List<ColumnCalculationMode[]> targetCalculationModes,
			List<Dictionary<string, string>> colKeyDictionary, List<Layer> oldLayers, List<Layer> newLayers)
		{
			// Runs only when both layers have an owner. It handles the main owner pair and then,
			// if their counts match, the alternative owner pairs, and recurses upward from each.
			if (oldLayer.OwnerLayer != null && newLayer.OwnerLayer != null)
			{
				// put the main owner layer into a list
				List<PairOf<Layer>> ownerLayersList = new List<PairOf<Layer>>();
				// The main owner pair goes first, so its column key map is appended before those
				// of the alternatives.
				ownerLayersList.Add(new PairOf<Layer>(oldLayer.OwnerLayer, newLayer.OwnerLayer));
				// collect alternative owner layers
				if (oldLayer.AlternativeOwnerLayers != null && newLayer.AlternativeOwnerLayers != null && oldLayer.AlternativeOwnerLayers.Count > 0 && oldLayer.AlternativeOwnerLayers.Count == newLayer.AlternativeOwnerLayers.Count)
				{
					// members of AlternativeOwnerLayers can be null
					List<Layer> alternativeOldOwnerLayersList = new List<Layer>();
					foreach (Layer a in oldLayer.AlternativeOwnerLayers)
					{
						alternativeOldOwnerLayersList.Add(a);
					}

					List<Layer> alternativeNewOwnerLayersList = new List<Layer>();
					foreach (Layer b in newLayer.AlternativeOwnerLayers)
					{
						alternativeNewOwnerLayersList.Add(b);
					}

					// Alternative owners are paired by position, the n-th old with the n-th new.
					// Entries can be null.
					for (int i = 0; i < alternativeOldOwnerLayersList.Count; ++i)
					{
						ownerLayersList.Add(new PairOf<Layer>(alternativeOldOwnerLayersList[i], alternativeNewOwnerLayersList[i]));
					}
				}

				// Each pair is loaded, updated in its own transaction, saved, committed, and
				// recursed into before the next pair.
				foreach (PairOf<Layer> layerPair in ownerLayersList)
				{
					Layer oldOwnerLayer = layerPair[0];
					if (!LoadResource(oldOwnerLayer))
					{
						throw new TransactionCancelledException();
					}
					bool oldInstantiated = true;

					Layer newOwnerLayer = layerPair[1];
					if (!LoadResource(newOwnerLayer))
					{
						throw new TransactionCancelledException();
					}
					bool newInstantiated = true;

					// The new owner layer is renamed with a string-table text built from the old
					// owner's name.
					newOwnerLayer.Name = RegioApplication.StringTable.Get("Task_ReplaceLayer_UpdatedDependentLayerName", oldOwnerLayer.Name);
					Dictionary<string, string> colKeyDictionaryDeeper = new Dictionary<string, string>();
					List<string> columnKeys = new List<string>();

					int[] oldIndex = new int[oldOwnerLayer.ObjectCount];
					string[] oldIDStrings = new string[oldOwnerLayer.ObjectCount];
					int[] newIndex = new int[newOwnerLayer.ObjectCount];
					string[] newIDStrings = new string[newOwnerLayer.ObjectCount];

					// Each owner pair gets its own progress with range 0..6, replacing the one
					// passed in.
					progress = new Progress("Progress_UpdateLayer", 0, 6, 0, true);
					progress.SetFormatArgs(oldOwnerLayer.Name);
					Application.Raise_ProgressStart(progress);

					// The transaction covers column changes and data copying on the new owner
					// layer.
					newOwnerLayer.StartTransaction("TA_UpdateDependentLayer");

					try
					{
						collectAndSortIds(oldOwnerLayer, newOwnerLayer, oldIndex, oldIDStrings, newIndex, newIDStrings);
						Application.Raise_ProgressStep(progress);
						if (progress.Cancelled)
						{
							throw new TransactionCancelledException();
						}
						progress.Value += 1;

						List<string> formulaColumnKeys = new List<string>();
						List<PairOf<Column>> ownerColumnList = new List<PairOf<Column>>();

						// transfer columns
						for (int i = 0; i < oldOwnerLayer.Columns.Count; ++i)
						{
							// Column transfer follows the same cases as updateTableColumns, except
							// that ordinary columns can map onto columns the new owner layer
							// already has.
							Column oldOwnerColumn = oldOwnerLayer.Columns[i];
							if (oldOwnerColumn.IsIdColumn)
							{
								if (newOwnerLayer.IdColumn.Index < i - 1)
								{
									newOwnerLayer.SetColumnPosition(newOwnerLayer.IdColumn, i - 1);
								}
								else
								{
									newOwnerLayer.SetColumnPosition(newOwnerLayer.IdColumn, i);
								}
								transferColumnProperties(newOwnerLayer, newOwnerLayer.IdColumn.Index, oldOwnerLayer, oldOwnerLayer.IdColumn.Index);
								colKeyDictionaryDeeper.Add(oldOwnerLayer.IdColumn.Key, newOwnerLayer.IdColumn.Key);
							}
							else if (oldOwnerColumn.IsOwnerColumn)
							{
								if (newOwnerLayer.OwnerColumn.Index < i - 1)
								{
									newOwnerLayer.SetColumnPosition(newOwnerLayer.OwnerColumn, i - 1);
								}
								else
								{
									newOwnerLayer.SetColumnPosition(newOwnerLayer.OwnerColumn, i);
								}
								transferColumnProperties(newOwnerLayer, newOwnerLayer.OwnerColumn.Index, oldOwnerLayer, oldOwnerLayer.OwnerColumn.Index);
								colKeyDictionaryDeeper.Add(oldOwnerLayer.OwnerColumn.Key, newOwnerLayer.OwnerColumn.Key);

								newOwnerLayer.OwnerColumn.Name = oldOwnerColumn.Name;
								ownerColumnList.Add(new PairOf<Column>(oldOwnerColumn, newOwnerLayer.OwnerColumn));
							}
							else if (oldOwnerColumn.IsAlternativeOwnerColumn)
							{
								Column originalOwnerColumn = newOwnerLayer.OwnerColumn;
								newOwnerLayer.CreateEmptyScenario(newOwnerLayer.Columns.Count);

								newOwnerLayer.Columns.Update();
								newOwnerLayer.Columns[newOwnerLayer.Columns.Count - 1].CreateOwnerLayer();
								transferColumnProperties(newOwnerLayer, newOwnerLayer.Columns.Count - 1, oldOwnerLayer, i);

								colKeyDictionaryDeeper.Add(oldOwnerColumn.Key, newOwnerLayer.Columns[newOwnerLayer.Columns.Count - 1].Key);
								ownerColumnList.Add(new PairOf<Column>(oldOwnerColumn, newOwnerLayer.OwnerColumn));

								newOwnerLayer.OwnerColumn = originalOwnerColumn;
							}
							else
							{
								// An ordinary column that also exists, by key, in the old member
								// layer gets its new counterpart through the member layer's key
								// map, so that column is matched rather than added a second time.
								newOwnerLayer.Columns.Update();
								int matchingIndex = -1;

								string currentKey = oldOwnerLayer.Columns[i].Key;
								string dependingColumnKey = string.Empty;
								// newChildLayer holds the old owner layer's member layer, which is
								// searched for a column with the same key.
								Layer newChildLayer = oldOwnerLayer.MemberLayer;
								for (int j = 0; j < newChildLayer.Columns.Count; j++)
								{
									if (newChildLayer.Columns[j].Key == currentKey)
									{
										dependingColumnKey = newChildLayer.Columns[j].Key;
										break;
									}
								}
								if (!string.IsNullOrEmpty(dependingColumnKey))
								{
									// The last map added to colKeyDictionary turns the member
									// column key into the new member layer's key, which is then
									// looked for among the new owner layer's columns.
									string newKey = newOwnerLayer.MemberLayer.Columns[colKeyDictionary[colKeyDictionary.Count - 1][dependingColumnKey]].Key;

									for (int j = 0; j < newOwnerLayer.Columns.Count; j++)
									{
										if (newKey == newOwnerLayer.Columns[j].Key)
										{
											matchingIndex = j;
											break;
										}
									}
								}

								// A matched column is reused and only gets the old properties. A
								// column with no match is appended as a new column.
								if (matchingIndex > -1)
								{
									colKeyDictionaryDeeper.Add(oldOwnerLayer.Columns[i].Key, newOwnerLayer.Columns[matchingIndex].Key);
									transferColumnProperties(newOwnerLayer, matchingIndex, oldOwnerLayer, i);
									if (oldOwnerLayer.Columns[i].CalculationMode == ColumnCalculationMode.Formula)
									{
										formulaColumnKeys.Add(oldOwnerLayer.Columns[i].Key);
									}
									else if (oldOwnerLayer.Columns[i].CalculationMode == ColumnCalculationMode.Values)
									{
										columnKeys.Add(oldOwnerLayer.Columns[i].Key);
									}
								}
								else
								{
									newOwnerLayer.InsertColumn(oldOwnerColumn.Name, oldOwnerColumn.Type, -1, oldOwnerColumn.Length);
									colKeyDictionaryDeeper.Add(oldOwnerLayer.Columns[i].Key, newOwnerLayer.Columns[newOwnerLayer.Columns.Count - 1].Key);
									transferColumnProperties(newOwnerLayer, newOwnerLayer.Columns.Count - 1, oldOwnerLayer, i);
									if (oldOwnerLayer.Columns[i].CalculationMode == ColumnCalculationMode.Formula)
									{
										formulaColumnKeys.Add(oldOwnerLayer.Columns[i].Key);
									}
									if (oldOwnerLayer.Columns[i].CalculationMode == ColumnCalculationMode.Values)
									{
										columnKeys.Add(oldOwnerLayer.Columns[i].Key);
									}
								}
							}
						}

						Application.Raise_ProgressStep(progress);
						if (progress.Cancelled)
						{
							throw new TransactionCancelledException();
						}
						progress.Value += 1;
						// transfer data for normal columns
						// Cannot set formulas at once because the bookkeeping will not work as it is based on column index

						for (int j = 0; j < columnKeys.Count; j++)
						{
							// Values are copied column by column, with a fresh merge walk each
							// time. Unique matches copy the old value, and other matched positions
							// get DBNull.
							int from = oldOwnerLayer.Columns[columnKeys[j]].Index;
							int to = newOwnerLayer.Columns[colKeyDictionaryDeeper[columnKeys[j]]].Index;

							int offset = 0;
							for (int i = 0; i < newIDStrings.Length; i++)
							{
								for (; (offset < oldIDStrings.Length) && (newIDStrings[i].CompareTo(oldIDStrings[offset]) > 0); ++offset)
								{}
								// Once the old IDs run out the walk stops, so the remaining new
								// objects keep the template's values in this column.
								if (offset >= oldIDStrings.Length)
								{
									break;
								}
								else if ((newIDStrings[i].Equals(oldIDStrings[offset])) && !(offset + 1 < oldIDStrings.Length && oldIDStrings[offset].Equals(oldIDStrings[offset + 1])))
								{
									newOwnerLayer.SetValue(newIndex[i], to, oldOwnerLayer.GetValue(oldIndex[offset], from));
								}
								else
								{
									newOwnerLayer.SetValue(newIndex[i], to, System.DBNull.Value);
								}
							}
						}
						Application.Raise_ProgressStep(progress);
						if (progress.Cancelled)
						{
							throw new TransactionCancelledException();
						}
						progress.Value += 1;
						// Formulas are rewritten with this layer's key map only after all values
						// are in place.
						for (int i = 0; i < formulaColumnKeys.Count; i++)
						{
							string newFormulaKey = oldOwnerLayer.Columns[formulaColumnKeys[i]].TransferFormula(colKeyDictionaryDeeper, newOwnerLayer);
							newOwnerLayer.Columns[colKeyDictionaryDeeper[formulaColumnKeys[i]]].FormulaString = newFormulaKey;
							newOwnerLayer.Columns[colKeyDictionaryDeeper[formulaColumnKeys[i]]].CalculationMode = ColumnCalculationMode.Formula;
						}

						Application.Raise_ProgressStep(progress);
						if (progress.Cancelled)
						{
							throw new TransactionCancelledException();
						}
						progress.Value += 1;
							
						// As in UpdateLayer, owner values are copied in a batch only if this owner
						// layer itself has an owner.
						if (oldOwnerLayer.OwnerLayer != null)
						{
							newOwnerLayer.BeginSetValues(null);
							int offset = 0;
							for (int i = 0; i < newIDStrings.Length; i++)
							{
								for (; (offset < oldIDStrings.Length) && (newIDStrings[i].CompareTo(oldIDStrings[offset]) > 0); ++offset)
								{}
								if (offset >= oldIDStrings.Length)
								{
									break;
								}
								else if ((newIDStrings[i].Equals(oldIDStrings[offset])) && !(offset + 1 < oldIDStrings.Length && oldIDStrings[offset].Equals(oldIDStrings[offset + 1])))
								{
									foreach (PairOf<Column> pair in ownerColumnList)
									{
										Column oldOwnerColumn = pair[0];
										Column newOwnerColumn = pair[1];
										newOwnerLayer.SetValue(newIndex[i], newOwnerLayer.Columns[newOwnerColumn.Key].Index, (string)oldOwnerLayer.GetValue(oldIndex[offset], oldOwnerColumn.Index));
									}
								}
							}
							newOwnerLayer.EndSetValues();
						}
					
						Application.Raise_ProgressStep(progress);
						if (progress.Cancelled)
						{
							throw new TransactionCancelledException();
						}
						progress.Value += 1;
						List<string> lColumnKeys = new List<string>();
						List<string> lSourceColumnKeys = new List<string>();
						List<Layer> lSourceLayers = new List<Layer>();
						List<ColumnCalculationMode> lCalculationModes = new List<ColumnCalculationMode>();
						List<string> lTargetColumnKeys = new List<string>();
						List<string> lTargetLayerKeys = new List<string>();
						List<string> lTargetSourceColumnKeys = new List<string>();
						List<ColumnCalculationMode> lTargetCalculationModes = new List<ColumnCalculationMode>();

						// Link information is collected as in UpdateLayer and appended at this
						// layer's index, so UpdateRelations also relinks owner layers.
						foreach (Column column in oldOwnerLayer.Columns)
						{
							if (column.IsLinkedIn)
							{
								// no problem if the link is invalid or refers to this layer anyway
								if (column.LinkRelation.IsValid && (column.Layer.BaseLayer != column.LinkSourceLayer.BaseLayer))
								{
									lColumnKeys.Add(column.Key);
									lSourceLayers.Add(column.LinkSourceLayer);
									lSourceColumnKeys.Add(column.LinkSourceColumnKey);
									lCalculationModes.Add(column.CalculationMode);
								}
							}
							PairOf<string>[] masters = column.GetLinkTargets();
							for (int i = 0; i < masters.Length; ++i)
							{
								Layer l = Application.Project.Layers[masters[i][0]];
								bool opened = false;
								try
								{
									Application.Project.LoadResource(l);
									opened = true;
									Column c = (Column)l.Columns[masters[i][1]];
									if (c.LinkRelation.ToLayer.Key == column.Layer.Key)
									{
										lTargetLayerKeys.Add(c.LinkRelation.FromLayer.Key);
									}
									else
									{
										lTargetLayerKeys.Add(c.LinkRelation.ToLayer.Key);
									}
									lTargetColumnKeys.Add(c.Key);
									lTargetSourceColumnKeys.Add(column.Key);
									lTargetCalculationModes.Add(c.CalculationMode);
								}
								catch
								{
									throw;
								}
								finally
								{
									if (opened)
									{
										Application.Project.CloseResource(l);
									}
								}
							}
						}
						linkedColumnKeys.Add(lColumnKeys.ToArray());
						linkedSourceLayers.Add(lSourceLayers.ToArray());
						linkedSourceColumnKeys.Add(lSourceColumnKeys.ToArray());
						linkedCalculationModes.Add(lCalculationModes.ToArray());
						targetColumnKeys.Add(lTargetColumnKeys.ToArray());
						targetLayers.Add(lTargetLayerKeys.ToArray());
						sourceColumnKeys.Add(lTargetSourceColumnKeys.ToArray());
						targetCalculationModes.Add(lTargetCalculationModes.ToArray());

						Application.Raise_ProgressStep(progress);
						if (progress.Cancelled)
						{
							throw new TransactionCancelledException();
						}
						// The layer is saved and added to the parallel lists before the commit,
						// which keeps the lists aligned with the commit order.
						newOwnerLayer.Save();

						newLayers.Add(newOwnerLayer);
						oldLayers.Add(oldOwnerLayer);
						colKeyDictionary.Add(colKeyDictionaryDeeper);
						newOwnerLayer.CommitTransaction();

						if (newOwnerLayer.OwnerLayer != null)
						{
							newOwnerLayer.OwnerLayer.Save();
						}
						if (newOwnerLayer.AlternativeOwnerLayers != null)
						{
							foreach (Layer layer in newOwnerLayer.AlternativeOwnerLayers)
							{
								layer.Save();
							}
						}
						// This level's progress is reset before recursing, since the deeper level
						// starts its own progress.
						Application.Raise_ProgressReset(progress);

						// Recursion handles the next owner level, and the layers stay open during
						// it.
						workOwnerLayerRecursive(progress, oldOwnerLayer, newOwnerLayer,
							linkedColumnKeys, linkedSourceLayers, linkedSourceColumnKeys, linkedCalculationModes, targetColumnKeys, targetLayers, sourceColumnKeys, targetCalculationModes,
							colKeyDictionary, oldLayers, newLayers);
						if (oldOwnerLayer != null && oldOwnerLayer.IsLocalOpen)
						{
							Application.Project.CloseResource(oldOwnerLayer);
						}
						if (newOwnerLayer != null && newOwnerLayer.IsLocalOpen)
						{
							Application.Project.CloseResource(newOwnerLayer);
						}
					}
					catch
					{
						// Failure: roll back, close the member-level layers and this pair, then
						// try to delete the new owner layer and every new layer recorded so far,
						// including the main replacement.
						newOwnerLayer.RollbackTransaction();
						if (progress != null && progress.Cancelled)
						{
							Application.Raise_ProgressReset(progress);
						}

						if (oldLayer != null && oldLayer.IsLocalOpen)
						{
							Application.Project.CloseResource(oldLayer);
						}
						if (newLayer != null && newLayer.IsLocalOpen)
						{
							Application.Project.CloseResource(newLayer);
						}
						if (oldInstantiated && oldOwnerLayer != null && oldOwnerLayer.IsLocalOpen)
						{
							oldInstantiated = false;
							Application.Project.CloseResource(oldOwnerLayer);
						}
						if (newInstantiated && newOwnerLayer != null && newOwnerLayer.IsLocalOpen)
						{
							newInstantiated = false;
							Application.Project.CloseResource(newOwnerLayer);
						}
						// Errors while deleting are ignored, so the original exception is what is
						// rethrown.
						try
						{
							if (newOwnerLayer != null)
							{
								Application.Project.DeleteResource(newOwnerLayer);
							}
							for (int i = 0; i < newLayers.Count; i++)
							{
								Application.Project.DeleteResource(newLayers[i]);
							}
							newLayers.Clear();
						}
						catch
						{
						}
						throw;
					}
				}
			}
		}

		void substituteLayer(Layout layout, List<Layout> updatedLayouts, UpdateSettings settings, ref int[][] oldIndices, ref string[][] oldIDStrings, ref int[][] newIndices, ref string[][] newIDStrings, Progress outerProgress)
		{
			int matchingMapLayerCount = 0;
			foreach (Map map in layout.AllMaps13)
			{
				foreach (MapLayer mapLayer in map.MapLayers)
				{
					for (int i = 0; i < settings.OldLayers.Length; ++i)
					{
						if (mapLayer.Layer.Key == settings.OldLayers[i].Key)
						{
							++matchingMapLayerCount;
						}
					}
				}
			}

			int l = 0;
			Layer oldLayer = null;
			Layer newLayer = null;
			// One layout transaction covers all layer pairs. Only a commit adds the layout to
			// updatedLayouts, where UpdateLayouts can undo it later.
			layout.StartTransaction("TA_UpdateMapLayer");
			try
			{
				// Each old/new pair is loaded here and closed at the end of its pass.
				for (; l < settings.OldLayers.Length; ++l)
				{
					oldLayer = settings.OldLayers[l];
					newLayer = settings.NewLayers[l];
					if (!Application.Project.LoadResource(oldLayer))
					{
						throw new TransactionCancelledException();
					}
					if (!Application.Project.LoadResource(newLayer))
					{
						throw new TransactionCancelledException();
					}
					// The ID sort is computed only for the first layout that needs this pair and
					// cached for the others.
					if (oldIndices[l] == null)
					{
						int[] oldIndex = new int[oldLayer.ObjectCount];
						string[] oldIDs = new string[oldLayer.ObjectCount];
						int[] newIndex = new int[newLayer.ObjectCount];
						string[] newIDs = new string[newLayer.ObjectCount];
						collectAndSortIds(oldLayer, newLayer, oldIndex, oldIDs, newIndex, newIDs);
						oldIndices[l] = oldIndex;
						oldIDStrings[l] = oldIDs;
						newIndices[l] = newIndex;
						newIDStrings[l] = newIDs;
					}

					// Before the swap, each table or chart element's source map layer (map key
					// plus map layer key) is recorded from all pages and master pages, because the
					// old map layers disappear during substitution.
					Dictionary<int, MapAndMapLayerKey> elementToMapLayerKey = new Dictionary<int, MapAndMapLayerKey>();
					Section[] sections = layout.GetSections();
					for (int i = 0; i < sections.Length; ++i)
					{
						Page[] pages = sections[i].GetPages();
						for (int j = 0; j < pages.Length; ++j)
						{
							CollectChartsAndTableMapLayers(elementToMapLayerKey, pages[j]);
						}
						Page masterPage = sections[i].MasterPage;
						if (masterPage != null)
						{
							CollectChartsAndTableMapLayers(elementToMapLayerKey, masterPage);
						}
					}

					Dictionary<MapAndMapLayerKey, MapLayer> oldMapLayerToNewMapLayer = new Dictionary<MapAndMapLayerKey, MapLayer>();
					// Replaces the map layers and fills the map from old map layer to new map
					// layer that the table and chart update needs.
					substituteMapLayers(layout, oldLayer, newLayer, settings.ColKeys[l], oldIndices[l], oldIDStrings[l], newIndices[l], newIDStrings[l], outerProgress, oldMapLayerToNewMapLayer);

					// The sections are read again after the substitution.
					sections = layout.GetSections();
					// Tables already handled are recorded by key, so a table reached through
					// several pages is updated once.
					Dictionary<int, bool> duplicates = new Dictionary<int, bool>();
					for (int i = 0; i < sections.Length; ++i)
					{
						Page[] pages = sections[i].GetPages();
						for (int j = 0; j < pages.Length; ++j)
						{
							UpdateTableAndChartSources(settings, oldLayer, newLayer, l, elementToMapLayerKey, oldMapLayerToNewMapLayer, duplicates, pages[j]);
						}
						Page masterpage = sections[i].MasterPage;
						if (masterpage != null)
						{
							UpdateTableAndChartSources(settings, oldLayer, newLayer, l, elementToMapLayerKey, oldMapLayerToNewMapLayer, duplicates, masterpage);
						}

					}

					// Both layers are closed after each pair, which balances the loads above.
					Application.Project.CloseResource(oldLayer);
					Application.Project.CloseResource(newLayer);
				}
				layout.CommitTransaction();
				updatedLayouts.Add(layout);
			}
			catch
			{
				// Rollback restores the layout. Every old and new layer still open locally is
				// closed before the rethrow.
				layout.RollbackTransaction();
				for (int i = 0; i < settings.OldLayers.Length; ++i)
				{
					if (settings.OldLayers[i] != null && settings.OldLayers[i].IsLocalOpen)
					{
						Application.Project.CloseResource(settings.OldLayers[i]);
					}
					if (settings.NewLayers[i] != null && settings.NewLayers[i].IsLocalOpen)
					{
						Application.Project.CloseResource(settings.NewLayers[i]);
					}
				}
				throw;
			}
		}

		void substituteMapLayers(Layout layout, Layer oldLayer, Layer newLayer, Dictionary<string, string> columnKeys, int[] oldIndex, string[] oldIDStrings, int[] newIndex, string[] newIDStrings, Progress outerProgress, Dictionary<MapAndMapLayerKey, MapLayer> oldMapLayerToNewMapLayer)
		{
			try
			{
				EqualityComparer comparer = new EqualityComparer();
				List<MapLayer> layerList;
				foreach (Map map in layout.AllMaps13)
				{
					// Matching map layers are collected first, because inserting and removing map
					// layers changes map.MapLayers and cannot happen while it is being enumerated.
					layerList = new List<MapLayer>();
					foreach (MapLayer oldMapLayer in map.MapLayers)
					{
						if (oldMapLayer.Layer.Key == oldLayer.Key)
						{
							layerList.Add(oldMapLayer);
						}
					}
					foreach (MapLayer oldMapLayer in layerList)
					{
						MapElement mapElement = map.ElementRoot.SearchElementByKey(oldMapLayer.Key);
						MapElementGroup parentElement = mapElement.Parent;
						// The new map layer is inserted at the old element's index in the same
						// parent group, so drawing order and grouping stay as they were.
						MapLayer newMapLayer = parentElement.InsertLayer(newLayer, mapElement.ElementIndex);
						// The work layer role moves to the new map layer.
						if (oldMapLayer.IsWorkLayer)
						{
							map.WorkLayer = newMapLayer;
						}
						oldMapLayerToNewMapLayer.Add(new MapAndMapLayerKey(oldMapLayer.Map.Key, oldMapLayer.Key), newMapLayer);

						// transfer metadata to new map layer
						newMapLayer.LabelOverlappingControlActive = oldMapLayer.LabelOverlappingControlActive;
						newMapLayer.LabelVisibilityRange = oldMapLayer.LabelVisibilityRange;
						newMapLayer.ObjectVisibilityRange = oldMapLayer.ObjectVisibilityRange;
						newMapLayer.HasConstantFonts = oldMapLayer.HasConstantFonts;
						newMapLayer.HasConstantPens = oldMapLayer.HasConstantPens;
						newMapLayer.HasConstantSymbols = oldMapLayer.HasConstantSymbols;
						newMapLayer.IsLegendVisible = oldMapLayer.IsLegendVisible;
						newMapLayer.ShowLabelsOnTop = oldMapLayer.ShowLabelsOnTop;
						newMapLayer.IsVisible = oldMapLayer.IsVisible;
						newMapLayer.MinimumLabelDistance = oldMapLayer.MinimumLabelDistance;
						// Label columns are mapped through the key map. If none can be mapped, the
						// new ID column becomes the label.
						if (oldMapLayer.LabelColumns != null && oldMapLayer.LabelColumns.Length > 0)
						{
							List<string> tt = new List<string>();
							for (int j = 0; j < oldMapLayer.LabelColumns.Length; ++j)
							{
								if (columnKeys.ContainsKey(oldMapLayer.LabelColumns[j]))
								{
									string key = columnKeys[oldMapLayer.LabelColumns[j]];
									tt.Add(key);
								}
							}
							if (tt.Count > 0)
							{
								newMapLayer.LabelColumns = tt.ToArray();
							}
							else
							{
								string[] s = new string[1]{newMapLayer.Layer.IdColumn.Key};
								newMapLayer.LabelColumns = s;
							}
						}

						// Quick infos with a mapped column keep their prefix and suffix. If none
						// map, the template's quick infos stay.
						if (oldMapLayer.QuickInfos != null && oldMapLayer.QuickInfos.Length > 0)
						{
							List<QuickInfoDescription> infos = new List<QuickInfoDescription>();
							for (int j = 0; j < oldMapLayer.QuickInfos.Length; ++j)
							{
								if (columnKeys.ContainsKey(oldMapLayer.QuickInfos[j].ColumnKey))
								{
									string key = columnKeys[oldMapLayer.QuickInfos[j].ColumnKey];
									infos.Add(new QuickInfoDescription(key, oldMapLayer.QuickInfos[j].Prefix, oldMapLayer.QuickInfos[j].Suffix));
								}
							}
							if (infos.Count > 0)
							{
								newMapLayer.QuickInfos = infos.ToArray();
							}
						}

						// New objects without a unique old match take their style from the old
						// object with index 0.
						int oldKey = oldLayer.GetObjectKey(0);
						// Styles are grouped by value so that each distinct value needs only one
						// selection and one set call rather than one call per object.
						Dictionary<LabelVisibility, List<int>> keysByLabelVisibility = new Dictionary<LabelVisibility, List<int>>();
						Dictionary<RgFont[], List<int>> keysByLabelFonts = new Dictionary<RgFont[], List<int>>(comparer);
						Dictionary<LabelDescription11, List<int>> keysByLabelDescription = new Dictionary<LabelDescription11, List<int>>();
						Dictionary<bool, List<int>> keysByObjectVisibility = new Dictionary<bool, List<int>>();
						Dictionary<RgBrush, List<int>> keysByIndividualBrush = new Dictionary<RgBrush, List<int>>();
						Dictionary<RgPen, List<int>> keysByIndividualPen = new Dictionary<RgPen, List<int>>();
						Dictionary<RgFont, List<int>> keysByIndividualFont = new Dictionary<RgFont, List<int>>();
						Dictionary<RgShadow, List<int>> keysByIndividualShadow = new Dictionary<RgShadow, List<int>>();
						Dictionary<RgSymbol, List<int>> keysByIndividualSymbol = new Dictionary<RgSymbol, List<int>>();
						// The progress advances once per new object, and a cancel throws to roll
						// back the layout.
						for (int i = 0, j = 0; i < newIDStrings.Length; i++)
						{
							Application.Raise_ProgressStep(outerProgress);
							if (outerProgress.Cancelled)
							{
								throw new TransactionCancelledException();
							}
							outerProgress.Value += 1;
							int newKey = newLayer.GetObjectKey(newIndex[i]);

							// The same merge walk as in UpdateLayer: j moves past the old IDs that
							// sort before the current new ID.
							for (; (j < oldIDStrings.Length) && (newIDStrings[i].CompareTo(oldIDStrings[j]) > 0); ++j)
							{}

							// Past the end of the old IDs, or for a missing or duplicated ID, the
							// style of the old object with index 0 is used. Only a unique match
							// uses its own old object.
							if ((j >= oldIDStrings.Length))
							{
								AssignValues(oldMapLayer, oldKey, newKey, keysByLabelVisibility, keysByLabelFonts, keysByLabelDescription, keysByObjectVisibility, keysByIndividualBrush, keysByIndividualPen, keysByIndividualFont, keysByIndividualShadow, keysByIndividualSymbol);
							}
							else if ((newIDStrings[i].Equals(oldIDStrings[j])) && !(j + 1 < oldIDStrings.Length && oldIDStrings[j].Equals(oldIDStrings[j + 1])))
							{
								int actualOldKey = oldLayer.GetObjectKey(oldIndex[j]);
								AssignValues(oldMapLayer, actualOldKey, newKey, keysByLabelVisibility, keysByLabelFonts, keysByLabelDescription, keysByObjectVisibility, keysByIndividualBrush, keysByIndividualPen, keysByIndividualFont, keysByIndividualShadow, keysByIndividualSymbol);
							}
							else
							{
								AssignValues(oldMapLayer, oldKey, newKey, keysByLabelVisibility, keysByLabelFonts, keysByLabelDescription, keysByObjectVisibility, keysByIndividualBrush, keysByIndividualPen, keysByIndividualFont, keysByIndividualShadow, keysByIndividualSymbol);
							}
						}

						// Each group is applied through a selection of its objects with the -2
						// argument, and the selection is cleared afterwards so it does not leak
						// into the next group.
						foreach (KeyValuePair<LabelDescription11, List<int>> group in keysByLabelDescription)
						{
							Select(newMapLayer.Layer, group.Value);
							newMapLayer.SetLabelDescription(-2, group.Key);
							newMapLayer.Layer.SelectAll(false);
						}

						foreach (KeyValuePair<RgFont[], List<int>> group in keysByLabelFonts)
						{
							Select(newMapLayer.Layer, group.Value);
							newMapLayer.SetLabelFonts(-2, group.Key, AttributeUpdateType.All);
							newMapLayer.Layer.SelectAll(false);
						}

						foreach (KeyValuePair<bool, List<int>> group in keysByObjectVisibility)
						{
							Select(newMapLayer.Layer, group.Value);
							newMapLayer.SetObjectsVisible(-2, group.Key);
							newMapLayer.Layer.SelectAll(false);
						}

						foreach (KeyValuePair<LabelVisibility, List<int>> group in keysByLabelVisibility)
						{
							Select(newMapLayer.Layer, group.Value);
							newMapLayer.SetLabelVisibility(-2, group.Key);
							newMapLayer.Layer.SelectAll(false);
						}

						// The old active presentation is rebuilt on the new map layer with mapped
						// column keys. It is activated only when all its keys are in the map, so
						// otherwise the new map layer keeps its default presentation.
						switch (oldMapLayer.Presentations.ActivePresentation.Type)
						{
							case LayerPresentationType.Abc:
							{
								AbcPresentationDescription desc = oldMapLayer.Presentations.Abc.GetDescription();
								if (columnKeys.ContainsKey(desc.ColumnKey))
								{
									desc.ColumnKey = columnKeys[desc.ColumnKey];
									newMapLayer.Presentations.Abc.Initialize(desc);
									newMapLayer.Presentations.Abc.Activate();
								}
								break;
							}
							case LayerPresentationType.AbcLimited:
							{
								AbcLimitedPresentationDescription desc = oldMapLayer.Presentations.AbcLimited.GetDescription();
								if (columnKeys.ContainsKey(desc.ColumnKey) && columnKeys.ContainsKey(desc.LimitColumnKey))
								{
									desc.ColumnKey = columnKeys[desc.ColumnKey];
									desc.LimitColumnKey = columnKeys[desc.LimitColumnKey];
									newMapLayer.Presentations.AbcLimited.Initialize(desc);
									newMapLayer.Presentations.AbcLimited.Activate();
								}
								break;
							}
							case LayerPresentationType.Characteristics:
							{
								CharacteristicsPresentationDescription desc = oldMapLayer.Presentations.Characteristics.GetDescription();
								if (columnKeys.ContainsKey(desc.ColumnKey))
								{
									desc.ColumnKey = columnKeys[desc.ColumnKey];
									newMapLayer.Presentations.Characteristics.Initialize(desc);
									newMapLayer.Presentations.Characteristics.Activate();
								}
								break;
							}
							case LayerPresentationType.Charts:
							{
								ChartPresentationDescription desc = oldMapLayer.Presentations.Charts.GetDescription();
								ChartDescription[] charDesc = desc.ChartDescriptions;
								for (int k = 0; k < charDesc.Length; ++k)
								{
									ChartDescription tDesc = charDesc[k];
									// A key equal to int.MinValue's text marks an unset column and
									// is left as it is. Charts are always initialized and
									// activated, even if some keys were not mapped.
									if (tDesc.ObjectNameColumnKey != int.MinValue.ToString() && columnKeys.ContainsKey(tDesc.ObjectNameColumnKey))
									{
										tDesc.ObjectNameColumnKey = columnKeys[tDesc.ObjectNameColumnKey];
									}
									for (int l = 0; l < tDesc.ColumnKeys.Length; ++l)
									{
										if (tDesc.ColumnKeys[l] != int.MinValue.ToString() && columnKeys.ContainsKey(tDesc.ColumnKeys[l]))
										{
											tDesc.ColumnKeys[l] = columnKeys[tDesc.ColumnKeys[l]];
										}
									}
									charDesc[k] = tDesc;
								}
								desc.ChartDescriptions = charDesc;
								
								newMapLayer.Presentations.Charts.Initialize(desc);
								newMapLayer.Presentations.Charts.Activate();
								break;
							}
							case LayerPresentationType.Individual:
							{
								foreach (KeyValuePair<RgBrush, List<int>> group in keysByIndividualBrush)
								{
									Select(newMapLayer.Layer, group.Value);
									newMapLayer.Presentations.Individual.SetBrush(-2, group.Key);
									newMapLayer.Layer.SelectAll(false);
								}
								foreach (KeyValuePair<RgPen, List<int>> group in keysByIndividualPen)
								{
									Select(newMapLayer.Layer, group.Value);
									newMapLayer.Presentations.Individual.SetPen(-2, group.Key, AttributeUpdateType.All);
									newMapLayer.Layer.SelectAll(false);
								}
								foreach (KeyValuePair<RgFont, List<int>> group in keysByIndividualFont)
								{
									Select(newMapLayer.Layer, group.Value);
									newMapLayer.Presentations.Individual.SetFont(-2, group.Key, AttributeUpdateType.All);
									newMapLayer.Layer.SelectAll(false);
								}
								foreach (KeyValuePair<RgShadow, List<int>> group in keysByIndividualShadow)
								{
									Select(newMapLayer.Layer, group.Value);
									newMapLayer.Presentations.Individual.SetShadow(-2, group.Key);
									newMapLayer.Layer.SelectAll(false);
								}
								foreach (KeyValuePair<RgSymbol, List<int>> group in keysByIndividualSymbol)
								{
									Select(newMapLayer.Layer, group.Value);
									newMapLayer.Presentations.Individual.SetSymbol(-2, group.Key, AttributeUpdateType.All);
									newMapLayer.Layer.SelectAll(false);
								}
								newMapLayer.Presentations.Individual.Transparent = oldMapLayer.Presentations.Individual.Transparent;
								newMapLayer.Presentations.Individual.Activate();
								break;
							}
							case LayerPresentationType.Delaunay:
							{
								DelaunayPresentationDescription desc = oldMapLayer.Presentations.Delaunay.GetDescription();
								if (columnKeys.ContainsKey(desc.ColumnKey))
								{
									desc.ColumnKey = columnKeys[desc.ColumnKey];
									newMapLayer.Presentations.Delaunay.Initialize(desc);
									newMapLayer.Presentations.Delaunay.Activate();
								}
								break;
							}
							case LayerPresentationType.DistanceToMatchedLocation:
							{
								DistanceToMatchedLocationPresentationDescription desc = oldMapLayer.Presentations.DistanceToMatchedLocation.GetDescription();
								if (columnKeys.ContainsKey(desc.MatchColumnKey))
								{
									desc.MatchColumnKey = columnKeys[desc.MatchColumnKey];
									newMapLayer.Presentations.DistanceToMatchedLocation.Initialize(desc);
									newMapLayer.Presentations.DistanceToMatchedLocation.Activate();
								}
								break;
							}
							case LayerPresentationType.DistanceToNextLocation:
							{
								DistanceToNextLocationPresentationDescription desc = oldMapLayer.Presentations.DistanceToNextLocation.GetDescription();
								// This presentation uses no column keys, so its description is
								// copied unchanged.
								newMapLayer.Presentations.DistanceToNextLocation.Initialize(desc);
								newMapLayer.Presentations.DistanceToNextLocation.Activate();
								break;
							}
							case LayerPresentationType.DotDensity:
							{
								DotDensityPresentationDescription desc = oldMapLayer.Presentations.DotDensity.GetDescription();
								if (columnKeys.ContainsKey(desc.ColumnKey))
								{
									desc.ColumnKey = columnKeys[desc.ColumnKey];
									newMapLayer.Presentations.DotDensity.Initialize(desc);
									newMapLayer.Presentations.DotDensity.Activate();
								}
								break;
							}
							case LayerPresentationType.Grid:
							{
								GridPresentationDescription desc = oldMapLayer.Presentations.Grid.GetDescription();
								if (columnKeys.ContainsKey(desc.ColumnKey))
								{
									desc.ColumnKey = columnKeys[desc.ColumnKey];
									newMapLayer.Presentations.Grid.Initialize(desc);
									newMapLayer.Presentations.Grid.Activate();
								}
								break;
							}
							case LayerPresentationType.MatchedRadial:
							{
								MatchedRadialPresentationDescription desc = oldMapLayer.Presentations.MatchedRadial.GetDescription();
								if (columnKeys.ContainsKey(desc.ColumnKey) && columnKeys.ContainsKey(desc.MatchColumnKey))
								{
									desc.ColumnKey = columnKeys[desc.ColumnKey];
									desc.MatchColumnKey = columnKeys[desc.MatchColumnKey];
									newMapLayer.Presentations.MatchedRadial.Initialize(desc);
									newMapLayer.Presentations.MatchedRadial.Activate();
								}
								break;
							}
							case LayerPresentationType.Pictogram:
							{
								PictogramPresentationDescription desc = oldMapLayer.Presentations.Pictogram.GetDescription();
								List<string> colKeys = new List<string>();
								for (int k = 0; k < desc.ColumnKeys.Length; ++k)
								{
									if (columnKeys.ContainsKey(desc.ColumnKeys[k]))
									{
										colKeys.Add(columnKeys[desc.ColumnKeys[k]]);
									}
								}
								if (colKeys.Count > 0)
								{
									desc.ColumnKeys = colKeys.ToArray();
									newMapLayer.Presentations.Pictogram.Initialize(desc);
									newMapLayer.Presentations.Pictogram.Activate();
								}
								break;
							}
							case LayerPresentationType.Portfolio:
							{
								PortfolioPresentationDescription desc = oldMapLayer.Presentations.Portfolio.GetDescription();
								if (columnKeys.ContainsKey(desc.xColumnKey) && columnKeys.ContainsKey(desc.yColumnKey))
								{
									desc.xColumnKey = columnKeys[desc.xColumnKey];
									desc.yColumnKey = columnKeys[desc.yColumnKey];
									newMapLayer.Presentations.Portfolio.Initialize(desc);
									newMapLayer.Presentations.Portfolio.Activate();
								}
								break;
							}
							case LayerPresentationType.Prism:
							{
								PrismPresentationDescription desc = oldMapLayer.Presentations.Prism.GetDescription();
								if (columnKeys.ContainsKey(desc.ColumnKey))
								{
									desc.ColumnKey = columnKeys[desc.ColumnKey];
									newMapLayer.Presentations.Prism.Initialize(desc);
									newMapLayer.Presentations.Prism.Activate();
								}
								break;
							}
							case LayerPresentationType.Radial:
							{
								RadialPresentationDescription desc = oldMapLayer.Presentations.Radial.GetDescription();
								if (columnKeys.ContainsKey(desc.ColumnKey))
								{
									desc.ColumnKey = columnKeys[desc.ColumnKey];
									newMapLayer.Presentations.Radial.Initialize(desc);
									newMapLayer.Presentations.Radial.Activate();
								}
								break;
							}
							case LayerPresentationType.RubiniCharacteristics:
							{
								RubiniCharacteristicsPresentationDescription desc = oldMapLayer.Presentations.RubiniCharacteristics.GetDescription();
								if (columnKeys.ContainsKey(desc.GroupColumnKey))
								{
									desc.GroupColumnKey = columnKeys[desc.GroupColumnKey];
									newMapLayer.Presentations.RubiniCharacteristics.Initialize(desc);
									newMapLayer.Presentations.RubiniCharacteristics.Activate();
								}
								break;
							}
							case LayerPresentationType.RubiniDistances:
							{
								RubiniDistancesPresentationDescription desc = oldMapLayer.Presentations.RubiniDistances.GetDescription();
								if (columnKeys.ContainsKey(desc.GroupColumnKey))
								{
									desc.GroupColumnKey = columnKeys[desc.GroupColumnKey];
									newMapLayer.Presentations.RubiniDistances.Initialize(desc);
									newMapLayer.Presentations.RubiniDistances.Activate();
								}
								break;
							}
							case LayerPresentationType.Simple:
							{
								SimplePresentationDescription desc = oldMapLayer.Presentations.Simple.GetDescription();
								if (columnKeys.ContainsKey(desc.ColumnKey))
								{
									desc.ColumnKey = columnKeys[desc.ColumnKey];
									newMapLayer.Presentations.Simple.Initialize(desc);
									newMapLayer.Presentations.Simple.Activate();
								}
								break;
							}
							case LayerPresentationType.StarCharacteristics:
							{
								StarCharacteristicsPresentationDescription desc = oldMapLayer.Presentations.StarCharacteristics.GetDescription();
								if (columnKeys.ContainsKey(desc.GroupColumnKey))
								{
									desc.GroupColumnKey = columnKeys[desc.GroupColumnKey];
									newMapLayer.Presentations.StarCharacteristics.Initialize(desc);
									newMapLayer.Presentations.StarCharacteristics.Activate();
								}
								break;
							}
							case LayerPresentationType.StarDistances:
							{
								StarDistancesPresentationDescription desc = oldMapLayer.Presentations.StarDistances.GetDescription();
								if (columnKeys.ContainsKey(desc.GroupColumnKey))
								{
									desc.GroupColumnKey = columnKeys[desc.GroupColumnKey];
									newMapLayer.Presentations.StarDistances.Initialize(desc);
									newMapLayer.Presentations.StarDistances.Activate();
								}
								break;
							}
							case LayerPresentationType.Stream:
							{
								FlowPresentationDescription desc = oldMapLayer.Presentations.Stream.GetDescription();
								if (columnKeys.ContainsKey(desc.LocationColumnKey) && columnKeys.ContainsKey(desc.StreamColumnKey))
								{
									desc.LocationColumnKey = columnKeys[desc.LocationColumnKey];
									desc.StreamColumnKey = columnKeys[desc.StreamColumnKey];
									newMapLayer.Presentations.Stream.Initialize(desc);
									newMapLayer.Presentations.Stream.Activate();
								}
								break;
							}
							case LayerPresentationType.Symbol:
							{
								SimplePresentationDescription desc = oldMapLayer.Presentations.Symbol.GetDescription();
								if (columnKeys.ContainsKey(desc.ColumnKey))
								{
									desc.ColumnKey = columnKeys[desc.ColumnKey];
									newMapLayer.Presentations.Symbol.Initialize(desc);
									newMapLayer.Presentations.Symbol.Activate();
								}
								break;
							}
							case LayerPresentationType.Symbol3DPortfolio:
							{
								Symbol3DPortfolioPresentationDescription desc = oldMapLayer.Presentations.Symbol3DPortfolio.GetDescription();
								if (columnKeys.ContainsKey(desc.ColumnKey_Color) && columnKeys.ContainsKey(desc.ColumnKey_Size) && columnKeys.ContainsKey(desc.ColumnKey_Symbol))
								{
									desc.ColumnKey_Color = columnKeys[desc.ColumnKey_Color];
									desc.ColumnKey_Size = columnKeys[desc.ColumnKey_Size];
									desc.ColumnKey_Symbol = columnKeys[desc.ColumnKey_Symbol];
									newMapLayer.Presentations.Symbol3DPortfolio.Initialize(desc);
									newMapLayer.Presentations.Symbol3DPortfolio.Activate();
								}
								break;
							}
							case LayerPresentationType.SymbolPortfolio:
							{
								PortfolioPresentationDescription desc = oldMapLayer.Presentations.SymbolPortfolio.GetDescription();
								if (columnKeys.ContainsKey(desc.xColumnKey) && columnKeys.ContainsKey(desc.yColumnKey))
								{
									desc.xColumnKey = columnKeys[desc.xColumnKey];
									desc.yColumnKey = columnKeys[desc.yColumnKey];
									newMapLayer.Presentations.SymbolPortfolio.Initialize(desc);
									newMapLayer.Presentations.SymbolPortfolio.Activate();
								}
								break;
							}
						}
						// The old map layer element is removed only after all settings were read
						// from it.
						mapElement.Remove();
					}
				}
			}
			catch
			{
				throw;
			}
		}

		static void AssignValues(MapLayer mapLayer, int oldKey, int newKey, Dictionary<LabelVisibility, List<int>> labelVisibilityGroups, Dictionary<RgFont[], List<int>> labelFontGroups, Dictionary<LabelDescription11, List<int>> labelDescriptionGroups, Dictionary<bool, List<int>> objectVisibilityGroups, Dictionary<RgBrush, List<int>> individualBrushGroups, Dictionary<RgPen, List<int>> individualPenGroups, Dictionary<RgFont, List<int>> individualFontGroups, Dictionary<RgShadow, List<int>> individualShadowGroups, Dictionary<RgSymbol, List<int>> individualSymbolGroups)
		{
			// label description
			LabelDescription11 desc = mapLayer.GetLabelDescription11(oldKey);
			// Each group is keyed by the value read from the old object and collects the new
			// object keys, so 1000 objects with two distinct label descriptions yield two entries.
			if (!labelDescriptionGroups.ContainsKey(desc))
			{
				labelDescriptionGroups.Add(desc, new List<int>());
			}
			labelDescriptionGroups[desc].Add(newKey);
			// label fonts
			RgFont[] fonts = mapLayer.GetLabelFonts(oldKey);
			if (!labelFontGroups.ContainsKey(fonts))
			{
				labelFontGroups.Add(fonts, new List<int>());
			}
			labelFontGroups[fonts].Add(newKey);
			// object visibilities
			bool visible = mapLayer.IsObjectVisible(oldKey);
			if (!objectVisibilityGroups.ContainsKey(visible))
			{
				objectVisibilityGroups.Add(visible, new List<int>());
			}
			objectVisibilityGroups[visible].Add(newKey);
			// label visibilities
			LabelVisibility lv = mapLayer.GetLabelVisibility(oldKey);
			if (!labelVisibilityGroups.ContainsKey(lv))
			{
				labelVisibilityGroups.Add(lv, new List<int>());
			}
			labelVisibilityGroups[lv].Add(newKey);
			// individual brushes, fonts, pens, shadows and symbols
			if (mapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Individual)
			{
				// Individual styles are read only when that presentation is active on the old map
				// layer. A null style is not grouped, so those objects keep the new map layer's
				// default.
				RgBrush brush = mapLayer.Presentations.Individual.GetBrush(oldKey);
				if (brush != null)
				{
					if (!individualBrushGroups.ContainsKey(brush))
					{
						individualBrushGroups.Add(brush, new List<int>());
					}
					individualBrushGroups[brush].Add(newKey);
				}
				RgFont font = mapLayer.Presentations.Individual.GetFont(oldKey);
				if (font != null)
				{
					if (!individualFontGroups.ContainsKey(font))
					{
						individualFontGroups.Add(font, new List<int>());
					}
					individualFontGroups[font].Add(newKey);
				}
				RgPen pen = mapLayer.Presentations.Individual.GetPen(oldKey);
				if (pen != null)
				{
					if (!individualPenGroups.ContainsKey(pen))
					{
						individualPenGroups.Add(pen, new List<int>());
					}
					individualPenGroups[pen].Add(newKey);
				}
				RgShadow shadow = mapLayer.Presentations.Individual.GetShadow(oldKey);
				if (shadow != null)
				{
					if (!individualShadowGroups.ContainsKey(shadow))
					{
						individualShadowGroups.Add(shadow, new List<int>());
					}
					individualShadowGroups[shadow].Add(newKey);
				}
				RgSymbol symbol = mapLayer.Presentations.Individual.GetSymbol(oldKey);
				if (symbol != null)
				{
					if (!individualSymbolGroups.ContainsKey(symbol))
					{
						individualSymbolGroups.Add(symbol, new List<int>());
					}
					individualSymbolGroups[symbol].Add(newKey);
				}
			}
		}

		static void Select(Layer layer, List<int> keys)
		{
			// The selection is batched between Begin and EndSelection. Passing true adds to the
			// current selection, which is why callers clear it after each group.
			layer.BeginSelection();
			foreach (int key in keys)
			{
				layer.SelectObjectByKey(key, true);
			}
			layer.EndSelection();
		}

		static void CollectChartsAndTableMapLayers(Dictionary<int, MapAndMapLayerKey> elementToMapLayerKey, Page page)
		{
			// Group elements are flattened, so tables and charts nested in groups are found too.
			for (int i = 0; i < page.ElementCount; i++)
			{
				List<LayoutElement> foo = new List<LayoutElement>();
				GetFlatElements(page.Element(i), foo);
				foreach (LayoutElement le in foo)
				{
					// The first recorded source of an element key is kept and later occurrences
					// are skipped.
					if (!elementToMapLayerKey.ContainsKey(le.Key))
					{
						if (le.Type == RgLayoutElementType.Table)
						{
							TableElement tableElement = (TableElement)le;
							string mlKey, mlKey2;
							int mapKey;
							// The key returned by GetSourceMapLayerKey is stored, and only when it
							// is not empty.
							mlKey2 = tableElement.GetSourceMapLayerKey(out mlKey, out mapKey);
							if (!string.IsNullOrEmpty(mlKey2))
							{
								elementToMapLayerKey.Add(tableElement.Key, new MapAndMapLayerKey(mapKey, mlKey2));
							}
						}
						else if (le.Type == RgLayoutElementType.Chart)
						{
							ChartElement chartElement = (ChartElement)le;
							string mlKey, mlKey2;
							int mapKey;
							mlKey2 = chartElement.GetSourceMapLayerKey(out mlKey, out mapKey);
							if (!string.IsNullOrEmpty(mlKey2))
							{
								elementToMapLayerKey.Add(chartElement.Key, new MapAndMapLayerKey(mapKey, mlKey2));
							}
						}
					}
				}
			}
		}
		static void GetFlatElements(LayoutElement le, List<LayoutElement> flatElements)
		{
			// Depth-first: group elements themselves are not added, only the leaves inside them.
			if (le is GroupElement)
			{
				GroupElement gele = (GroupElement)le;
				for (int i = 0; i < gele.ElementCount; ++i)
				{
					GetFlatElements(gele[i], flatElements);
				}
			}
			else
			{
				flatElements.Add(le);
			}
		}

		static void UpdateTableAndChartSources(UpdateSettings settings, Layer oldLayer, Layer newLayer, int i, Dictionary<int, MapAndMapLayerKey> elementToMapLayerKey, Dictionary<MapAndMapLayerKey, MapLayer> oldMapLayerKeyToNewMapLayer, Dictionary<int, bool> duplicates, Page page)
		{
			// Every table or chart is flattened out of groups. Only elements whose source is the
			// old layer are updated.
			for (int j = 0; j < page.ElementCount; j++)
			{
				List<LayoutElement> ls = new List<LayoutElement>();
				GetFlatElements(page.Element(j), ls);
				foreach (LayoutElement le in ls)
				{
					if (le.Type == RgLayoutElementType.Table)
					{
						// A table key seen before is skipped, so each table is rewired once per
						// layer pair.
						if (duplicates.ContainsKey(le.Key))
						{ // embedded tables are following their own instance, so they will be handled anyway. 
							continue;
						}
						duplicates.Add(le.Key, true);
						TableElement table = (TableElement)le;
						// Tables without a source layer or with another source are left untouched.
						if (string.IsNullOrEmpty(table.SourceLayerKey) || table.SourceLayerKey != oldLayer.Key)
						{
							continue;
						}
						// Each column key is mapped to its new key where the map knows it. Keys
						// with no entry keep their old value.
						string[] colKeysCopy = table.ColumnKeys;
						for (int b = 0; b < colKeysCopy.Length; ++b)
						{
							if (settings.ColKeys[i].ContainsKey(colKeysCopy[b]))
							{
								colKeysCopy[b] = settings.ColKeys[i][table.ColumnKeys[b]];
							}
						}
						// Only these three data source modes are rewired. Any other mode leaves
						// the table as it is.
						switch (table.DataSourceMode)
						{
							// This version has one objects mode (other versions also had single
							// object and hyperlink modes).
							case TableDataSourceMode.SingleObject:
								// Chosen objects are carried over by ID text: old object key to
								// ID, then ID to new object key. Objects whose ID is missing in
								// the new layer are dropped.
								Dictionary<int, string> oldLookup = new Dictionary<int, string>();
								Dictionary<string, int> newLookup = new Dictionary<string, int>();
								for (int k = 0; k < oldLayer.ObjectCount; ++k)
								{
									oldLookup.Add(oldLayer.GetObjectKey(k), oldLayer.GetFormattedValue(k, oldLayer.IdColumnIndex));
								}
								for (int k = 0; k < newLayer.ObjectCount; ++k)
								{
									// If several new objects share an ID, the indexer keeps the
									// last one written.
									newLookup[newLayer.GetFormattedValue(k, newLayer.IdColumnIndex)] = newLayer.GetObjectKey(k);
								}
								int[] objectKeys = table.ObjectKeys;
								List<int> objectKeyList = new List<int>();
								for (int k = 0; k < objectKeys.Length; ++k)
								{
									if (oldLookup.ContainsKey(objectKeys[k]))
									{
										string id = oldLookup[objectKeys[k]];
										if (newLookup.ContainsKey(id))
										{
											objectKeyList.Add(newLookup[id]);
										}
									}
								}
								table.SetObjectsMode(newLayer, colKeysCopy, table.RelativeColumnWidths, objectKeyList.ToArray(), (table.StatisticKeys != null) && (table.StatisticKeys.Length > 0), table.ShowTitles);
								break;
							case TableDataSourceMode.VisibilityGroup:
								// Visibility mode needs the new map layer that replaced the
								// table's source. Without one the table is skipped.
								MapLayer mapLayer = null;
								if (elementToMapLayerKey.ContainsKey(table.Key))
								{
									MapAndMapLayerKey key = elementToMapLayerKey[table.Key];
									if (oldMapLayerKeyToNewMapLayer.ContainsKey(key))
									{
										mapLayer = oldMapLayerKeyToNewMapLayer[key];
									}
								}
								if (mapLayer == null)
								{
									continue;
								}
								table.SetVisibilityMode(mapLayer, colKeysCopy, table.RelativeColumnWidths, (table.StatisticKeys != null) && (table.StatisticKeys.Length > 0), table.ShowTitles);
								break;
							case TableDataSourceMode.Formula:
								// The filter is normalized first, then every "[oldKey]" is
								// replaced by "[newKey]". With a map 12→34, "[12] > 5" becomes
								// "[34] > 5".
								string expr = oldLayer.NormalizeFormula(table.Filter);
								foreach (KeyValuePair<string, string> kvp in settings.ColKeys[i])
								{
									string match = "[" + kvp.Key + "]";
									if (expr.Contains(match))
									{
										expr = expr.Replace(match, "[" + kvp.Value + "]");
									}
								}
								table.SetFormulaMode(newLayer, colKeysCopy, table.RelativeColumnWidths, (table.StatisticKeys != null) && (table.StatisticKeys.Length > 0), expr, table.ShowTitles);
								break;
							default:
								continue;
						}
						continue;
					}
					if (le.Type == RgLayoutElementType.Chart)
					{
						ChartElement chart = (ChartElement)le;
						// The source layer is compared by reference with the old layer wrapper.
						if (chart.SourceLayer == null || chart.SourceLayer != oldLayer)
						{
							continue;
						}
						// The ID lookups are built the same way as for tables.
						Dictionary<int, string> oldLookup = new Dictionary<int, string>();
						Dictionary<string, int> newLookup = new Dictionary<string, int>();
						for (int k = 0; k < oldLayer.ObjectCount; ++k)
						{
							oldLookup.Add(oldLayer.GetObjectKey(k), oldLayer.GetFormattedValue(k, oldLayer.IdColumnIndex));
						}
						for (int k = 0; k < newLayer.ObjectCount; ++k)
						{
							newLookup[newLayer.GetFormattedValue(k, newLayer.IdColumnIndex)] = newLayer.GetObjectKey(k);
						}
						ChartDescription[] newDescs = new ChartDescription[chart.ChartDescriptions.Length];
						int[][] objectKeys = new int[chart.ChartDescriptions.Length][];
						string[] filters = new string[chart.ChartDescriptions.Length];
						for (int k = 0; k < newDescs.Length; k++)
						{
							string[] colKeys = chart.ChartDescriptions[k].ColumnKeys;
							for (int l = 0; l < colKeys.Length; ++l)
							{
								if (settings.ColKeys[i].ContainsKey(colKeys[l]))
								{
									colKeys[l] = settings.ColKeys[i][chart.ChartDescriptions[k].ColumnKeys[l]];
								}
							}
							// Each description is deep-cloned and then given the mapped column
							// keys, so the chart's own descriptions are not edited in place.
							newDescs[k] = (ChartDescription)chart.ChartDescriptions[k].DeepClone();
							objectKeys[k] = new int[chart.ObjectKeys[k].Length];
							newDescs[k].ColumnKeys = colKeys;
							// Per description: object lists are translated by ID, visibility
							// groups need no filter, and formula filters get their column keys
							// rewritten.
							switch (chart.SourceModes[k])
							{
								case ChartDataSourceMode.Objects:
									List<int> oKeyList = new List<int>();
									Array.Copy(chart.ObjectKeys[k], objectKeys[k], chart.ObjectKeys[k].Length);
									for (int z = 0; z < objectKeys[k].Length; ++z)
									{
										// Objects whose old key is unknown or whose ID is missing
										// from the new layer are dropped from the chart.
										if (oldLookup.ContainsKey(objectKeys[k][z]))
										{
												string id = oldLookup[objectKeys[k][z]];
												if (newLookup.ContainsKey(id))
											{
												oKeyList.Add(newLookup[id]);
											}
										}
									}
									objectKeys[k] = oKeyList.ToArray();
									filters[k] = null;
									break;
								case ChartDataSourceMode.VisibilityGroup:
									filters[k] = null;
									break;
								case ChartDataSourceMode.Formula:
									filters[k] = oldLayer.NormalizeFormula(chart.Filters[k]);
									foreach (KeyValuePair<string, string> kvp in settings.ColKeys[i])
									{
										string match = "[" + kvp.Key + "]";
										if (filters[k].Contains(match))
										{
											filters[k] = filters[k].Replace(match, "[" + kvp.Value + "]");
										}
									}
									break;
							}
						}
						// mapLayer stays null when the chart's source map layer was not found
						// among the replaced ones, and is passed on like that.
						MapLayer mapLayer = null;
						if (chart.SourceLayer != null && chart.SourceLayer == oldLayer)
						{
							if (elementToMapLayerKey.ContainsKey(chart.Key))
							{
								MapAndMapLayerKey key = elementToMapLayerKey[chart.Key];
								if (oldMapLayerKeyToNewMapLayer.ContainsKey(key))
								{
									mapLayer = oldMapLayerKeyToNewMapLayer[key];
								}
							}
							// The chart switches to the new layer with the new descriptions, its
							// old source modes, and the translated keys and filters.
							chart.ChangeModeSettings(mapLayer, newLayer, newDescs, chart.SourceModes, objectKeys, filters);
						}
					}
				}
			}
		}
		#endregion
		/// <summary>
		/// Culture-aware name comparison for sorting candidate layers in FindTemplatesForUpdate.
		/// </summary>
		int compareLayersByName(Layer layer1, Layer layer2)
		{
			return string.Compare(layer1.Name, layer2.Name);
		}

		#region backendostcscr

		void InitListeners()
		{
			// Handle_backendProject_Changed receives every backend change; only fork changes lead
			// to a refresh.
			_backendProject.Changed += new ChangeEventHandler(Handle_backendProject_Changed);
		}

		void DetachListeners()
		{
			// A new delegate for the same method and target equals the one added, so this removes
			// the earlier subscription.
			_backendProject.Changed -= new ChangeEventHandler(Handle_backendProject_Changed);
		}

		void Handle_backendProject_Changed(object sender, int changes, bool causedByYou, object[] data)
		{
			ProjectChangeTypes pctChanges = (ProjectChangeTypes)changes;
			
			// Only changes that include ResourceForkedOrForkedRecursive trigger a refresh, and
			// data is handed on as the changed keys. causedByYou is not read.
			if ((pctChanges & ProjectChangeTypes.ResourceForkedOrForkedRecursive) != 0)
			{
				RefreshAfterContentChange(data);
			}
		}

		#endregion

		#region huffcode

		/// <summary>Runs a Huff analysis.</summary>
		/// <param name="sourceIDColumn">Source ID column.</param>
		/// <param name="attractionColumn">Attraction column.</param>
		/// <param name="potentialColumn">Potential column.</param>
		/// <param name="routingLimit">Distance limit over which market penetration is not calculated.</param>
		/// <param name="huffFunction">Displacement function.</param>
		/// <param name="lambda">Market penetration distance decay parameter.</param>
		/// <param name="constantFactor">Market penetration scale factor.</param>
		/// <param name="routingProject">Background project to be used for route calculation.</param>
		/// <param name="calculationMethod">Method for partitioning points into zones.</param>
		/// <param name="representationType">Market share zone type.</param>
		/// <param name="absoluteColumns">Absolute columns to be created.</param>
		/// <param name="coverageLayerKey">Layer key for the resulting coverage layer.</param>
		/// <param name="coverageColumnID">Color column ID of the resulting coverage layer.</param>
		/// <param name="marketShareLayerKey">Layer key for the resulting market share layer.</param>
		/// <param name="salesZonesLayerKey">Layer key for the resulting sales potential zones layer.</param>
		/// <param name="allocationLayerKey">Layer key for the resulting potential allocation layer.</param>
		/// <param name="allocatedPotentialColumnID">Allocated potential column ID of the resulting potential allocation layer.</param>
		/// <param name="colors">List of base colors to be used to color coverage and market share zones.</param>
		/// <param name="projection">Coordinate system used for routing calculations.</param>
		/// <param name="resultColumnIDs">Column to store the final results into (market share percentage, market share absolute, and optional new locations section, when calculte new locations scenario).</param>
		/// <param name="distancePositions">Partitions of the market penetration barchart, as text, eg. "0 - 10", "10 - 20", ...</param>
		/// <param name="allocatedPotential">Allocated potential within each distance segments, for each market share zone.</param>
		/// <param name="completePotential">Total potential within each distance segment.</param>
		/// <param name="distanceUnitString">Unit string to be used for distance segments.</param>
		/// <param name="geoLengthUnit">Geolength unit to be used with <paramref name="distanceUnitString"/>.</param>
		/// <returns>Upon success, <b>true</b>, otherwise <b>false</b>.</returns>
		[Obsolete("Use the specific new methods on this class instead.")]
		public bool RunHuff(Column sourceIDColumn, Column attractionColumn, Column potentialColumn, string routeCouplingKey, SpeedProfile speedProfile, float routingLimit, HuffFunctions huffFunction, float lambda, float constantFactor, BackgroundProject routingProject, CalculationMethods calculationMethod, RepresentationType representationType, Column[] absoluteColumns, out string coverageLayerKey, out int coverageColumnID, out string marketShareLayerKey, out string salesZonesLayerKey, out string allocationLayerKey, out int allocatedPotentialColumnID, System.Drawing.Color[] colors, Projection projection, out int[] resultColumnIDs, out int[] sourceKeys, out string[] distancePositions, out double[][] allocatedPotential, out double[][] completePotential, string distanceUnitString, GeoLengthUnit geoLengthUnit, out Progress outerProgress, out string marketShareZonesSourceColumnKey, out string salesZonesSourceColumnKey, out Dictionary<PairOf<int>, int> marketShareZonesIndices, out Dictionary<PairOf<int>, int> salesZonesIndices)
		{
			// The feature check comes first, so without the Huff feature nothing is created or
			// converted.
			if (!FeatureManager.SupportsFeature("Huff"))
			{
				throw new NotSupportedException("Huff calculation not supported");
			}
			if (speedProfile == null)
			{
				//BUG: if calculate with speed profile and new locations, this is assumed to be in km,
				//but it should be the unit of the speed profile.
				routingLimit = (float)ApiTools.ConvertDistanceUnits(routingLimit, geoLengthUnit, GeoLengthUnit.Kilometer);
			}

			// The using block disposes the IHuff after the results are copied out.
			using (IHuff huff = Application.InternalApplication.CreateHuff())
			{
				HuffParameters parameters = new HuffParameters();
				parameters.AbsoluteColumns = absoluteColumns;
				parameters.AttractionColumn = attractionColumn;
				parameters.CalculationMethod = calculationMethod;
				parameters.ClosingLocationIndices = null;
				parameters.Colors = colors;
				parameters.DistanceUnitString = distanceUnitString;
				parameters.Factor = constantFactor;
				parameters.FunctionType = huffFunction;
				parameters.GeoLengthUnit = geoLengthUnit;
				parameters.Lambda = lambda;
				parameters.NewLocations = null;
				parameters.PotentialColumn = potentialColumn;
				parameters.Projection = projection;
				parameters.ReferenceProject = routingProject;
				parameters.RepresentationType = representationType;
				parameters.RouteCouplingKey = routeCouplingKey;
				parameters.RoutingLimit = routingLimit;
				parameters.ScenarioName = null;
				parameters.SourceNameColumn = sourceIDColumn;
				parameters.SpeedProfile = speedProfile;
				HuffResult output;
				// This legacy path passes true as the last argument, unlike
				// RunHuff(HuffParameters, …), which passes false.
				bool success = huff.RunHuff(ApiTools.ToInterfaces(parameters), out output, true);
				coverageLayerKey = output.CoverageLayerKey;
				coverageColumnID = output.CoverageColumnID;
				marketShareLayerKey = output.MarketShareLayerKey;
				salesZonesLayerKey = output.SalesZonesLayerKey;
				// Only the first allocation layer key is returned, or "" when there is none.
				if (output.AllocationLayerKeys != null && output.AllocationLayerKeys.Length > 0)
				{
					allocationLayerKey = output.AllocationLayerKeys[0];
				}
				else
				{
					allocationLayerKey = "";
				}
				if (output.AllocatedPotentialColumnIDs != null && output.AllocatedPotentialColumnIDs.Length > 0)
				{
					allocatedPotentialColumnID = output.AllocatedPotentialColumnIDs[0];
				}
				else
				{
					// int.MinValue marks that no allocated potential column was produced.
					allocatedPotentialColumnID = int.MinValue;
				}
				sourceKeys = output.SourceKeys;
				distancePositions = output.BalkXValues;
				allocatedPotential = output.BalkPotential;
				completePotential = output.BalkTotalPotential;
				resultColumnIDs = output.ResultColumnIDs;
				marketShareZonesSourceColumnKey = output.MarketShareZonesSourceColumnKey;
				salesZonesSourceColumnKey = output.SalesZonesSourceColumnKey;
				marketShareZonesIndices = output.MarketShareZonesIndices;
				salesZonesIndices = output.SalesZonesIndices;
				outerProgress = output.OuterProgress;
				return success;
			}
		}

		/// <summary>Runs a Huff analysis using the what-if scenario functionality, by creating a new location.</summary>
		/// <param name="newLocation">The new location geoposition.</param>
		/// <param name="newLocationAttraction">The new location attraction value (relative attraction).</param>
		/// <param name="newLocationName">The name of the new location.</param>
		/// <param name="sourceIDColumn">Source ID column.</param>
		/// <param name="attractionColumn">Attraction column.</param>
		/// <param name="potentialColumn">Potential column.</param>
		/// <param name="routingLimit">Distance limit over which market penetration is not calculated.</param>
		/// <param name="huffFunction">Displacement function.</param>
		/// <param name="lambda">Market penetration distance decay parameter.</param>
		/// <param name="constantFactor">Market penetration scale factor.</param>
		/// <param name="routingProject">Background project to be used for route calculation.</param>
		/// <param name="calculationMethod">Method for partitioning points into zones.</param>
		/// <param name="representationType">Market share zone type.</param>
		/// <param name="absoluteColumns">Absolute columns to be created.</param>
		/// <param name="coverageLayerKey">Layer key for the resulting coverage layer.</param>
		/// <param name="coverageColumnID">Color column ID of the resulting coverage layer.</param>
		/// <param name="marketShareLayerKey">Layer key for the resulting market share layer.</param>
		/// <param name="salesZonesLayerKey">Layer key for the resulting sales potential zones layer.</param>
		/// <param name="allocationLayerKey">Layer key for the resulting potential allocation layer.</param>
		/// <param name="allocatedPotentialColumnID">Allocated potential column ID of the resulting potential allocation layer.</param>
		/// <param name="colors">List of base colors to be used to color coverage and market share zones.</param>
		/// <param name="projection">Coordinate system used for routing calculations.</param>
		/// <param name="distancePositions">Partitions of the market penetration barchart, as text, eg. "0 - 10", "10 - 20", ...</param>
		/// <param name="allocatedPotential">Allocated potential within each distance segments, for each market share zone.</param>
		/// <param name="completePotential">Total potential within each distance segment.</param>
		/// <param name="distanceUnitString">Unit string to be used for distance segments.</param>
		/// <param name="geoLengthUnit">Geolength unit to be used with <paramref name="distanceUnitString"/>.</param>
		/// <returns>Upon success, <b>true</b>, otherwise <b>false</b>.</returns>
		[Obsolete("Use the specific new methods on this class instead.")]
		public bool RunNewLocationScenario(Point newLocation, double newLocationAttraction, string newLocationName, Column sourceIDColumn, Column attractionColumn, Column potentialColumn, string routeCouplingKey, SpeedProfile speedProfile, float routingLimit, HuffFunctions huffFunction, float lambda, float constantFactor, BackgroundProject routingProject, CalculationMethods calculationMethod, RepresentationType representationType, Column[] absoluteColumns, out string coverageLayerKey, out int coverageColumnID, out string marketShareLayerKey, out string salesZonesLayerKey, out string allocationLayerKey, out int allocatedPotentialColumnID, System.Drawing.Color[] colors, Projection projection, out int[] sourceKeys, out string[] distancePositions, out double[][] allocatedPotential, out double[][] completePotential, string distanceUnitString, GeoLengthUnit geoLengthUnit, out Progress outerProgress, out string newLocationLayerKey, out string oldLocationsLayerKey, out int locationColumnID, out int streamColumnID, out double[][] data, out double[][] oldData, out string[] columnNames, out string[] sourceNames, out string marketShareZonesSourceColumnKey, out string salesZonesSourceColumnKey, out Dictionary<PairOf<int>, int> marketShareZonesIndices, out Dictionary<PairOf<int>, int> salesZonesIndices)
		{
			if (!FeatureManager.SupportsFeature("Huff"))
			{
				throw new NotSupportedException("Huff calculation not supported");
			}
			StringTable table = RegioApplication.StringTable;
			string marketShareName = table.Get("Huff_MarketShareLayerName", newLocationName);
			string salesZonesName = table.Get("Huff_SalesPotentialZones", newLocationName);
			string coverageName = table.Get("Huff_CoverageLayerName", newLocationName);
			string allocationName = table.Get("Huff_AllocationLayerName", newLocationName);
			string coverageDescription = table.Get("Huff_Coverage");
			string zoneAroundDescription = table.Get("Huff_zoneAround");
			string zonesAroundDescription = table.Get("Huff_zonesAround");
			string potentialColDescription = table.Get("Huff_ProbabilityColumnString");
			string foldername = table.Get("Huff_Foldername", newLocationName);
			string totalColDescription = table.Get("Huff_total");
			string distanceColDescription = table.Get("Huff_DistanceText");
			string ownerColumnName = table.Get("Huff_ZoneOwnerColumnName");
			string oldLocationName = table.Get("Huff_UnchangedLocationsLayerName");
			
			if (speedProfile == null)
			{
				//BUG: if calculate with speed profile and new locations, this is assumed to be in km,
				//but it should be the unit of the speed profile.
				routingLimit = (float)ApiTools.ConvertDistanceUnits(routingLimit, geoLengthUnit, GeoLengthUnit.Kilometer);
			}

			// The IHuff created here is disposed in the finally block. RunWhatIfScenario creates
			// and disposes its own.
			IHuff iHuff = Application.InternalApplication.CreateHuff();
			try
			{
				HuffParameters parameters = new HuffParameters();
				parameters.AbsoluteColumns = absoluteColumns;
				parameters.AttractionColumn = attractionColumn;
				// The calculation method is fixed to Calculation whatever the caller passed, and
				// no locations are closed.
				parameters.CalculationMethod = CalculationMethods.Calculation;
				parameters.ClosingLocationIndices = new int[0];
				parameters.Colors = colors;
				parameters.DistanceUnitString = distanceUnitString;
				parameters.Factor = constantFactor;
				parameters.FunctionType = huffFunction;
				parameters.GeoLengthUnit = geoLengthUnit;
				parameters.Lambda = lambda;
				parameters.LocationsLayerName = oldLocationName;
				// The single what-if location, with RelocationIndex -1, is added as an extra
				// location rather than a move of an existing one.
				HuffWhatIfLocation newLoc = new HuffWhatIfLocation();
				newLoc.Name = newLocationName;
				newLoc.Attraction = newLocationAttraction;
				newLoc.GeoLocation = newLocation;
				newLoc.RelocationIndex = -1;
				HuffWhatIfLocation[] newLocs = new HuffWhatIfLocation[1];
				newLocs[0] = newLoc;
				parameters.NewLocations = newLocs;
				parameters.PotentialColumn = potentialColumn;
				parameters.Projection = projection;
				parameters.ReferenceProject = routingProject;
				parameters.RepresentationType = representationType;
				parameters.RouteCouplingKey = routeCouplingKey;
				parameters.RoutingLimit = routingLimit;
				parameters.ScenarioName = newLocationName;
				parameters.SourceNameColumn = sourceIDColumn;
				parameters.SpeedProfile = speedProfile;
				HuffResult output = new HuffResult();
				// Delegates to RunWhatIfScenario and copies its result into the many out
				// parameters.
				bool success = RunWhatIfScenario(parameters, out output);
				coverageLayerKey = output.CoverageLayerKey;
				coverageColumnID = output.CoverageColumnID;
				marketShareLayerKey = output.MarketShareLayerKey;
				salesZonesLayerKey = output.SalesZonesLayerKey;
				// Only the first allocation layer, the first allocated potential column and the
				// first flow column are returned.
				allocationLayerKey = output.AllocationLayerKeys[0];
				allocatedPotentialColumnID = output.AllocatedPotentialColumnIDs[0];
				sourceKeys = output.SourceKeys;
				distancePositions = output.BalkXValues;
				allocatedPotential = output.BalkPotential;
				completePotential = output.BalkTotalPotential;
				locationColumnID = output.ReallocationSourceToColumnID;
				streamColumnID = output.ReallocationSourceFlowColumnIDs[0];
				data = output.Data;
				oldData = output.OldData;
				columnNames = output.ColumnNames;
				sourceNames = output.SourceNames;
				marketShareZonesSourceColumnKey = output.MarketShareZonesSourceColumnKey;
				salesZonesSourceColumnKey = output.SalesZonesSourceColumnKey;
				marketShareZonesIndices = output.MarketShareZonesIndices;
				salesZonesIndices = output.SalesZonesIndices;
				outerProgress = output.OuterProgress;
				newLocationLayerKey = output.NewLocationsLayerKey;
				oldLocationsLayerKey = output.ReallocationSourceLayerKey;
				return success;
			}
			finally
			{
				if (iHuff != null)
				{
					iHuff.Dispose();
				}
			}
		}

		/// <summary>Runs the Huff calculation according to the passed parameters</summary>
		/// <param name="parameters">All parameters necessary for the Huff analysis.</param>
		/// <param name="result">Upon the success of the Huff analysis the analysis results. <see cref="HuffResult"/></param>
		/// <returns>Upon success, <b>true</b>, otherwise <b>false</b>.</returns>
		public bool RunHuff(HuffParameters parameters, out HuffResult result)
		{
			result = new HuffResult();
			using (IHuff iHuff = Application.InternalApplication.CreateHuff())
			{
				// result is first set to an empty HuffResult and then replaced by the IHuff call's
				// out value.
				return iHuff.RunHuff(ApiTools.ToInterfaces(parameters), out result, false);
			}
		}

		/// <summary>Runs a Huff analysis inspecting the route changes using the what-if scenario functionality. The parameters still include new location information.</summary>
		/// <param name="parameters">All parameters necessary for the Huff analysis. The parameters still include new location information.</param>
		/// <param name="result">Upon the success of the Huff analysis the analysis results. <see cref="HuffResult"/></param>
		/// <returns>Upon success, <b>true</b>, otherwise <b>false</b>.</returns>
		public bool RunWhatIfScenario(HuffParameters parameters, out HuffResult result)
		{
			using (IHuff iHuff = Application.InternalApplication.CreateHuff())
			{
				return iHuff.RunWhatIfScenario(ApiTools.ToInterfaces(parameters), out result);
			}
		}

		public string GetRouteCouplingIndexName(string routeCouplingKey)
		{
			string name = string.Empty;
			// A key with no index gives an empty name.
			IRouteCouplingIndex index = (IRouteCouplingIndex)InternalProject.RouteCouplingIndices.GetByKey(routeCouplingKey);
			if (index != null)
			{
				name = index.Name;
			}
			return name;
		}

		public BackgroundProject FindRoutingProject(out string routeCouplingKey, BackgroundProject[] backgroundProjects, string layerKey)
		{
			// Returns null with an empty routeCouplingKey when no route coupling index fits.
			BackgroundProject bgProject = null;
			routeCouplingKey = string.Empty;

			// The first route coupling index that contains the layer and whose routing data
			// resolve to exactly one background project wins.
			foreach (IRouteCouplingIndex rc in InternalProject.RouteCouplingIndices)
			{
				for (int i = 0; i < rc.Layers.Length; i++)
				{
					if (rc.Layers[i].Key.Equals(layerKey))
					{
						List<string> rp = new List<string>();
						// Every layer the routing index references must be present in one of the
						// given background projects, matched by project full name and layer key.
						if (rc.RoutingIndex != null)
						{
							bool isOk = true;
							for (int j = 0; j < rc.RoutingIndex.ReferencedLayers.Length; j++)
							{
								bool layerIsOk = false;
								for (int k = 0; k < backgroundProjects.Length; k++)
								{
									if (rc.RoutingIndex.ReferencedLayers[j].Project.Name.Equals(backgroundProjects[k].FullName))
									{
										for (int l = 0; l < backgroundProjects[k].Layers.Count; l++)
										{
											if (backgroundProjects[k].Layers[l].Key.Equals(rc.RoutingIndex.ReferencedLayers[j].Key))
											{
												layerIsOk = true;
												// Each background project key is collected once, so
												// several layers from the same background project
												// still count as one.
												if (rp.Contains(backgroundProjects[k].BackgroundProjectKey))
												{
													break;
												}
												rp.Add(backgroundProjects[k].BackgroundProjectKey);
												break;
											}
										}
									}
								}
								if (!layerIsOk)
								{
									isOk = false;
									break;
								}
							}

							// Layers from two different background projects give rp.Count 2, and
							// the search moves on to the next index.
							if (isOk && rp.Count == 1)
							{
								for (int k = 0; k < backgroundProjects.Length; k++)
								{
									if (rp[0].Equals(backgroundProjects[k].BackgroundProjectKey))
									{
										bgProject = backgroundProjects[k];
										break;
									}
								}
								routeCouplingKey = rc.Key;
								break;
							}
						}
					}
				}
				// A key that has been set ends the outer loop as well.
				if (!string.IsNullOrEmpty(routeCouplingKey))
				{
					break;
				}
			}
			return bgProject;
		}
		#endregion
	}

}
