using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.Editor;

using PairOfInt = SymeLor.GeoMarketing.Shared.PairOf<int>;
using LayoutDisplayContext = SymeLor.GeoMarketing.Api.LayoutDisplayContext;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;

namespace SymeLor.GeoMarketing.EditorApi
{
	internal class EditorManager : IRegioPlugin2
	{
		#region Static members
		private static EditorManager _Instance = null;
		private static StringTable _StringTable = new StringTable("SymeLor.GeoMarketing.EditorApi.EditorApiStrings", Assembly.GetExecutingAssembly());
		#endregion Static members

		#region Private fields
		private RegioApplication _RegioApp;
		private GuiController _GuiController;
		private static Guid _Guid;
		private frmEditor _EditorForm;
		private Api.Layout _Layout;
		private IEditorFacade _EditorFacade;
		private IEditorSession _EditorSession;
		private bool _IsMapDirty;
		private bool _ClosingSession;
		private bool _isClosedAndWaitingForRestoreWorkspace;
		#endregion Private fields

		#region Construction
		public EditorManager()
		{
			// The most recently constructed instance becomes the one returned by Instance.
			_Instance = this;
			_RegioApp = null;
			_Guid = new Guid(_GuidString);
		}
		#endregion Construction

		#region Static members
		public static EditorManager Instance
		{
			get { return _Instance; }
		}
		public static StringTable StringTable
		{
			get { return _StringTable; }
		}
		#endregion Static members

		#region Public methods
		/// <summary>
		/// Creates an editor session with an optional root Map object. If no root Map object exists the session will create a virtual Layout with no content.
		/// </summary>
		/// <param name="map">An optional root Map object</param>
		public void CreateSession(Map map, CreateWindowParams cwp)
		{
			
			if (_EditorFacade == null)
				throw new Exception(EditorManager.StringTable.Get("Msg_EditorDllNotLoaded"));
			try
			{
				// An open session is closed first, so only one editor session and window exist at
				// a time.
				if (_EditorSession != null)
					CloseSession();

				IMap rootIMap = (map == null) ? null : map.InternalMap;

				// A map without a work layer is treated like no map: the session is created from
				// the project instead of the map.
				if (map == null || map.WorkLayer == null)
				{
					_EditorSession = _EditorFacade.CreateEditorSession(_RegioApp.Project.InternalProject);
				}
				else
				{
					_EditorSession = _EditorFacade.CreateEditorSession(rootIMap);
				}

				//Do not save the virtual layout in the project as the editor session will work locally with a temp invisible
				//layout instead. Just get a temp proxy project layout for the virtual layout and open it.
				_Layout = _RegioApp.Project.CreateTempLayout(_EditorSession.VirtualLayout);
				_Layout.Name = "EditorLayout";

				// Listeners are attached before the frame settings are copied below. Those
				// assignments raise map events that set the dirty flag, which is why _IsMapDirty
				// is reset to false only after Show.
				AttachApiListeners();

				if (map == null)
				{
					// The -1 root map key marks a session without a root map. mcSave and
					// AskSaveBeforeClose use it to offer only saving as a new layout.
					_RootLayoutKey = "";
					_RootLayoutName = "";
					_RootMapKey = -1;
					_RootMapIndex = -1;
				}
				else
				{
					_RootLayoutKey = map.Layout.Key;
					_RootLayoutName = map.Layout.Name;
					_RootMapKey = map.Key;
					_RootMapIndex = map.Index;
				}

				_GuiController.EditorSessionCreated();

				_EditorForm = new frmEditor(); 
				
				if (cwp != null)
				{
					_EditorForm.WindowState = cwp.WindowState;
					_EditorForm.Location = cwp.WindowPosition;
					_EditorForm.Size = cwp.WindowSize;
					_EditorForm.StartPosition = FormStartPosition.Manual;
				}

				//copy app frame settings from root map to new session map
				if (Map != null && map != null)
				{
					Map.SetNorthArrow(map.GetNorthArrow());
					Map.SetMapScale(map.GetMapScale());
					Map.Scale = map.Scale;
					Map.CentralPoint = map.CentralPoint;				
					Map.MapGrid = map.MapGrid;
					Map.SetBookmarks(map.GetBookmarks());
				}

				_EditorForm.Show(); 
				_IsMapDirty = false;
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Closes an editor session and removes the temporary editor files. If an editor window was open it will be closed.
		/// </summary>
		public void CloseSession()
		{
			try
			{
				// _ClosingSession blocks re-entry. Closing the window calls EditorFormClosed,
				// which calls back into CloseSession while the first call is still in progress.
				if (_EditorSession != null && !_ClosingSession)
				{
					_ClosingSession = true;

					//must detach first to avoid crashes when windows are closed!
					DetachApiListeners();

					_GuiController.SetEditorActive(false);
					CloseEditorWindow();
					
					_GuiController.EditorSessionClosed();

					((IDisposable)_EditorSession).Dispose();
					_EditorSession = null;
					_Layout = null;
					_ClosingSession = false;
				}
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Returns true if a session has been created otherwise false.
		/// </summary>
		public bool IsSessionCreated
		{
			get { return _EditorSession != null; }
		}

		/// <summary>
		/// Returns the session's Map object.
		/// </summary>
		public Map Map
		{
			get
			{
				// Returns null when no session layout is open. Callers that read
				// this.Map.InternalMap assume a session exists.
				if (_Layout == null || !_Layout.IsLocalOpen)
					return null;
				return (Map)_Layout.Element(0);
			}
		}

		/// <summary>
		/// Separates a given object's part indiccated by the supplied part index into a new list object. New list objects will be made
		/// local list objects hence the base layers list table will not be modified yet. Only the list table of newly separated parts
		/// will contain a selected row after this operation.
		/// </summary>
		/// <param name="mapLayer">The map layer containing the object that has the part to be separated</param>
		/// <param name="objectIndex">The zero based index of the object so related to its map layer object container</param>
		/// <param name="partIndex">The zero based index of the part so related to its main object</param>
		/// <returns>The zero based index of the new object being the separated part</returns>
		public int SeparateObjectPart(MapLayer mapLayer, int objectIndex, int partIndex)
		{
			if (_EditorSession == null)
				throw new Exception(StringTable.Get("ExceptionMessage_NoEditorSession"));
			// The work layer is swapped temporarily because the session operations act on the
			// map's current work layer. The finally block always puts the caller's layer back.
			IMapLayer mapLayerBackup = this.Map.InternalMap.WorkLayer;
			try
			{
				this.Map.InternalMap.WorkLayer = mapLayer.InternalMapLayer;
				return _EditorSession.SeparatePartialObject(objectIndex, partIndex);
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
				return -1;
			}
			finally
			{
				this.Map.InternalMap.WorkLayer = mapLayerBackup;
			}
		}

		/// <summary>
		/// Returns the object part index at the supplied pixel point in a PairOfInt instance.
		/// </summary>
		/// <param name="mapLayer"></param>
		/// <param name="pixelPoint"></param>
		/// <param name="ldc"></param>
		/// <param name="onlyVisibleObjects"></param>
		/// <param name="onlySelectedObjects"></param>
		/// <param name="maxPixelSnapDistance"></param>
		/// <returns></returns>
		public PairOfInt GetObjectPartAt(MapLayer mapLayer, Point pixelPoint, LayoutDisplayContext ldc, bool onlyVisibleObjects, bool onlySelectedObjects,
			int maxPixelSnapDistance)
		{
			if (_EditorSession == null)
				throw new Exception(StringTable.Get("ExceptionMessage_NoEditorSession"));
			IMapLayer mapLayerBackup = this.Map.InternalMap.WorkLayer;
			try
			{
				this.Map.InternalMap.WorkLayer = mapLayer.InternalMapLayer;
				return _EditorSession.GetObjectPartAt(pixelPoint, ldc.InternalDisplayContext, onlyVisibleObjects, onlySelectedObjects,
					maxPixelSnapDistance);
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
				return new PairOfInt(-1, -1);
			}
			finally
			{
				this.Map.InternalMap.WorkLayer = mapLayerBackup;
			}
		}

		/// <summary>
		/// Separates a given object into parts which is done by making the selected object's part's objects into new local list objects.
		/// New list objects will be made local hence the base layers list table will not be modified yet. Only the list table rows of newly
		/// separated parts will be selected. The the original object within its list object will be deleted and its table row removed from the list.
		/// </summary>
		/// <param name="mapLayer">The map layer containing the object that has the parts to be separated</param>
		/// <param name="objectIndex">The zero based index of the object so related to its map layer object container</param>
		/// <returns>A zero based integer array containing indices of new objects in consecutive order starting at the first part continuing with the
		/// next one etc.. The indices are indices of new objects so related to its future map layer object container. (The originally selected object
		/// was not included.</returns>
		public int[] SeparateObjectToParts(MapLayer mapLayer, int objectIndex)
		{
			if (_EditorSession == null)
				throw new Exception(StringTable.Get("ExceptionMessage_NoEditorSession"));
			try
			{
				// Unlike SeparateObjectPart, this method has no finally block, so the original
				// work layer is restored only when the session call succeeds.
				IMapLayer mapLayerBackup = this.Map.InternalMap.WorkLayer;
				this.Map.InternalMap.WorkLayer = mapLayer.InternalMapLayer;
				int[] result = this._EditorSession.SeparatePartialObjects(objectIndex);
				this.Map.InternalMap.WorkLayer = mapLayerBackup;
				return result;
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
				return null;
			}
		}

		/// <summary>
		/// Merges all selected objects into one new list object. Each selected object will remain its own list element. The list tables will be updated
		/// accordingly as a new row will be inserted for the newly created object and the previously selected rows will be deleted. Table support one
		/// SQL key so the new background objects use the first table(class).
		/// </summary>
		/// <param name="mapLayer">The layer containing the selected objects to be merged. </param>
		/// <param name="tableValues">An array of objects that will be used as table values for the newly inserted object. The number of array
		/// elements must equal the mapLayer.SQLFields array length. The fields having special meaning for this class will be ignored here. Can be null
		/// in which case the table row will be empty. This will be the parameters without "KEY" of mapLayer.SQLFields.</param>
		/// <returns>The new object's key.</returns>
		public int MergeSelectedObjects(MapLayer mapLayer, object[] tableValues)
		{
			if (_EditorSession == null)
				throw new Exception(StringTable.Get("ExceptionMessage_NoEditorSession"));
			try
			{
				IMapLayer mapLayerBackup = this.Map.InternalMap.WorkLayer;
				this.Map.InternalMap.WorkLayer = mapLayer.InternalMapLayer;
				int result = this._EditorSession.MergeSelectedObjects(tableValues);
				this.Map.InternalMap.WorkLayer = mapLayerBackup;
				return result;
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
				return -1;
			}
		}

		/// <summary>
		/// Merges all selected objects into one new list object. Multiple object parts containing the same value for the 
		/// supplied column index will be merged into one object with a list type value in the column as extracted from the 
		/// user-supplied column actions. Table support one SQL key so the new background objects use the first table(class).
		/// </summary>
		/// <param name="mapLayer">The layer containing the selected objects to be merged.</param>
		/// <param name="mergeColumnIndex">The zero based index of a column that will be searched for multiple values.</param>
		/// <param name="charactersToKeep">An integer to control how many characters from the list value should be kept. Can be 
		/// a negative value in which case the character amount of the list of all found values may not exceed the supplied amount. 
		/// A value of zero lets the system choose a theoretical safe value.</param>
		/// <param name="mergeActions">Defines the actions to be applied if a column has a value that differs from all other values.</param>
		public void MergeByValue(MapLayer mapLayer, int mergeColumnIndex, int charactersToKeep, ColumnImportAction[] mergeActions)
		{
			if (_EditorSession == null)
				throw new Exception(StringTable.Get("ExceptionMessage_NoEditorSession"));
			try
			{
				// Copies the entries into the ImportAction array that the session call expects,
				// one for one.
				ImportAction[] ac = new ImportAction[mergeActions.Length];
				for (int i = 0; i < ac.Length; ++i)
					ac[i] = (ImportAction)mergeActions[i];
				IMapLayer mapLayerBackup = this.Map.InternalMap.WorkLayer;
				this.Map.InternalMap.WorkLayer = mapLayer.InternalMapLayer;
				this._EditorSession.MergeByValue(mergeColumnIndex, charactersToKeep, ac);
				this.Map.InternalMap.WorkLayer = mapLayerBackup;
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Generalizes all layers in the workspace using one common error value.
		/// A lower error value will result in a finer resolution but the polygons will not be connected properly.
		/// </summary>
		/// <param name="maxError">The max error in milli meters allowed to be introduced by the generalization.</param>
		/// <param name="maxDistance">The max distance in a straight line in meters allowed between two generalized points. 
		/// This is used to generalize very long sections of a line into a straight line allowing high speed viewing and plotting.</param>
		public bool Generalize(double maxError, double maxDistance, MapLayer[] mapLayers)
		{
			if (_EditorSession == null)
				throw new Exception(StringTable.Get("ExceptionMessage_NoEditorSession"));
			try
			{
				// Layer keys are de-duplicated, so a layer chosen through several map layers is
				// generalized only once. The order of first appearance is kept.
				List<string> layerKeys = new List<string>();
				for (int i = 0; i < mapLayers.Length; i++)
				{
					if (layerKeys.Contains(mapLayers[i].Layer.Key))
						continue;
					layerKeys.Add(mapLayers[i].Layer.Key);
				}
				this._EditorSession.Generalize(maxError, maxDistance, layerKeys.ToArray());
				return true;
			}
			catch (TransactionCancelledException)
			{
				return false;
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
				return false;
			}
		}

		/// <summary>
		/// Deletes an object part from an object containing more than one part. If the object will not contain any part afterwards,
		/// the object itself and its data row will also be deleted.
		/// </summary>
		/// <param name="mapLayer">The map layer containing the object that has the part to be separated</param>
		/// <param name="objectIndex">The zero based index of the object so related to its map layer object container</param>
		/// <param name="partIndex">The zero based index of the part so related to its main object</param>
		public void DeleteObjectPart(MapLayer mapLayer, int objectIndex, int partIndex)
		{
			if(_EditorSession == null)
				throw new Exception(StringTable.Get("ExceptionMessage_NoEditorSession"));
			try
			{
				IMapLayer mapLayerBackup = this.Map.InternalMap.WorkLayer;
				this.Map.InternalMap.WorkLayer = mapLayer.InternalMapLayer;
				try
				{
					// DeletePartialObject runs inside a layer transaction. The finally block
					// commits even after the catch has rolled back.
					mapLayer.Layer.StartTransaction("TA_Editor_DeleteObjectPart");
					this._EditorSession.DeletePartialObject(objectIndex, partIndex);
				}
				catch
				{
					mapLayer.Layer.RollbackTransaction();
					throw;
				}
				finally
				{
					mapLayer.Layer.CommitTransaction();
					this.Map.InternalMap.WorkLayer = mapLayerBackup;
				}
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Splits an object into two objects by using the split line coordinates. If the split line has more than two vertices it contains 
		/// more than one split location which will result in more than two objects. See the documentation of ILayer.SplitObject for an
		/// introduction. Normally the splitLine parameter will contain the coordinates of a line that initially touches the object twice.
		/// This is only a rule that requires less programming. In effect any split line can be given to this method which means the split
		/// line can cross the object once or more times or it may not even touch the object at all. If there are other objects that will be touched
		/// by the split line they will all be processed in the same way according their positions to each other.
		/// The split operation will only be done if the layer type has property "BasedOnPolygons" set to true,
		/// </summary>
		/// <param name="mapLayer">The mapLayer containing the object to be split</param>
		/// <param name="objectIndex">The zero based object index indicating the object to be split</param>
		/// <param name="splitLine">The vertices used to split the object.</param>
		/// <returns>An int array containing the indices of all objects after the operation</returns>
		public int[] SplitObject(MapLayer mapLayer, int objectIndex, Point[] splitLine)
		{
			if (_EditorSession == null)
				throw new Exception(StringTable.Get("ExceptionMessage_NoEditorSession"));
			try
			{
				IMapLayer mapLayerBackup = this.Map.InternalMap.WorkLayer;
				this.Map.InternalMap.WorkLayer = mapLayer.InternalMapLayer;
				int[] result = this._EditorSession.SplitObject(objectIndex, splitLine);
				this.Map.InternalMap.WorkLayer = mapLayerBackup;
				return result;
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
				return null;
			}
		}

		/// <summary>
		/// Adds a geo object to the supplied layer. The layer must be a base layer and the Coordinates parameter
		/// must contain a multi dimensional array conform to Layer.GetCoordinates.
		/// </summary>
		/// <param name="layer"></param>
		/// <param name="Coordinates"></param>
		/// <returns>The key of the newly created geo object.</returns>
		public int AddGeoObject(Layer layer, Point[][] Coordinates)
		{
			if (!layer.IsBaseLayer)
				throw new RegioApplicationException(Api.ExceptionReason.AddObjectsOnlyAllowedForBaseLayers);
			try
			{
				// The centroid starts at (0,0) and is then calculated from the coordinates for the
				// given layer type.
				UnboundGeoObject uGeoObject = new UnboundGeoObject(Coordinates, new Point(0, 0));
				uGeoObject.CalcCentroid(layer.InternalLayer.Type);
				return layer.InternalLayer.InsertGeoObject(uGeoObject);
			}
			catch (Exception ex)
			{			
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
				return -1;
			}
		}

		public bool AreDuplicateObjectsAllowed()
		{
			return _EditorFacade.Preferences.AllowsDuplicateIds;
		}

		/// <summary>
		/// Adds a geo object to the supplied layer. The layer must be a base layer.
		/// </summary>
		/// <param name="layer"></param>
		/// <param name="polyPoints"></param>
		/// <returns>The key of the newly created geo object.</returns>
		public int AddGeoObject(Layer layer, Point[] polyPoints)
		{
			// The single ring is wrapped as the only part of a multi-part coordinate array, for
			// example 4 points become Point[1][4].
			Point[][] coordinates = new Point[1][];
			coordinates[0] = new Point[polyPoints.Length];
			for (int i = 0; i < polyPoints.Length; i++)
				coordinates[0][i] = polyPoints[i];
			return AddGeoObject(layer, coordinates);
		}

		/// <summary>
		/// Saves the session Map as new Layout.
		/// </summary>
		/// <param name="layoutName">The new layout name</param>
		/// <param name="folder">The destination folder. Supply null to save it at to root folder</param>		
		public void SaveAsNewLayout(string layoutName, ProjectFolder folder)
		{
			if (_EditorSession == null)
				throw new Exception(EditorManager.StringTable.Get("ExceptionMessage_NoEditorSession"));
			try
			{
				int mapKey = -1;
				int mapIndex = -1;
				// DuplicateTo may return null; in that case nothing is saved and the root settings
				// stay unchanged.
				Api.Layout layout = _Layout.DuplicateTo(folder, layoutName);
				
				if (layout != null)
				{
					RegioApplication.Project.LoadResource(layout);

					//ReArrangeObjectsOnSizeChange event using RegioApp.Settings.PaperSettings
					//cause crashes if no PrinterSetup available. Let duplicate symbol handle
					//printer issues.

					layout.StartTransaction("");
					try
					{
						// Automatic rearranging is switched off while the size is set, then its
						// previous value is restored.
						bool b_saved_auto_resize_setting = layout.ReArrangeObjectsOnSizeChange;
						layout.ReArrangeObjectsOnSizeChange = false;
						layout.Size = RegioApplication.Settings.DefaultLayoutSize;
						layout.ReArrangeObjectsOnSizeChange = b_saved_auto_resize_setting;

						// The map is adjusted only when the new layout holds exactly one element
						// and that element is a map. Otherwise the root map key and index stay -1.
						if (layout.ElementCount == 1 && layout.Element(0) is Map)
						{
                            Map m = (Map)layout.Element(0);
                            //Rectangle.Height returns the absolute value!
                            m.Rectangle = new RECTANGLE(0, layout.Height, layout.Width, 0);

							//copy all invisible session data to new root map
							m.CentralPoint = this.Map.CentralPoint;
                            m.Scale = this.Map.Scale;
                            m.SetNorthArrow(this.Map.GetNorthArrow());
                            m.SetMapScale(this.Map.GetMapScale());
                            m.MapGrid = this.Map.MapGrid;
                            m.SetBookmarks(this.Map.GetBookmarks());

							//set new local data
							mapKey = m.Key;
							mapIndex = m.Index;
						}
					}
					catch (Exception ex)
					{
						layout.RollbackTransaction();
						GuiComponentAccessor.HandleUnexpectedException(this, ex);
					}
					finally
					{
						layout.CommitTransaction();
						layout.Save();
						RegioApplication.Project.CloseResource(layout);
						// The layout is saved, closed and becomes the new root whether or not the
						// transaction body threw, so later saves go to this layout.
						_IsMapDirty = false;
						_RootMapKey = mapKey;
						_RootMapIndex = mapIndex;
						_RootLayoutKey = layout.Key;
						_RootLayoutName = layout.Name;
					}
				}
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Copies the complete session data to the initial root map or if not existing, saves the session Map as 
		/// new Layout using default name suggestions.
		/// </summary>
		public void SaveInRootMap()
		{
			if (_EditorSession == null)
				throw new Exception(EditorManager.StringTable.Get("ExceptionMessage_NoEditorSession"));
			try
			{
				bool layoutOpened = false;

				// The root layout is looked up by key. A missing layout or a missing map both show
				// the same error and leave the session unchanged.
				Api.Layout layout = _RegioApp.Project.Layouts[_RootLayoutKey];
				if (layout == null)
				{
					MessageBox.Show(EditorManager.StringTable.Get("Msg_CannotFindRootMap"),
						EditorManager.StringTable.Get("MsgTitle_Error"),
						MessageBoxButtons.OK, MessageBoxIcon.Stop);
					return;
				}
				// The layout is loaded only if it is not already open. layoutOpened tracks this so
				// that only a layout opened here gets saved and closed again.
				if (!layout.IsLocalOpen)
				{
					_RegioApp.Project.LoadResource(layout);
					layoutOpened = true;
				}

				Map rootMap = (Map)layout.SearchElement(_RootMapKey);
				if (rootMap == null)
				{
					MessageBox.Show(EditorManager.StringTable.Get("Msg_CannotFindRootMap"),
						EditorManager.StringTable.Get("MsgTitle_Error"),
						MessageBoxButtons.OK, MessageBoxIcon.Stop);
					if (layoutOpened)
						_RegioApp.Project.CloseResource(layout);
					return;
				}

				layout.StartTransaction("");
				try
				{					
					//remove all old map elements
					while (rootMap.ElementRoot.MapElements.Count > 0)
					{
						rootMap.ElementRoot.MapElements[0].Remove();
					}
					//clone new map content from session map into root map
					Map.ElementRoot.CloneTo(rootMap.ElementRoot);

					//copy all invisible session data
					rootMap.SetNorthArrow(Map.GetNorthArrow());
					rootMap.SetMapScale(Map.GetMapScale());
					rootMap.MapGrid  = Map.MapGrid;
					rootMap.SetBookmarks(Map.GetBookmarks());
					rootMap.RotationAngle = Map.RotationAngle;
					rootMap.TiltAngle = Map.TiltAngle;
					rootMap.TiltAxisAngle = Map.TiltAxisAngle;
					
					//all other map properties (rectangle, central point, scale, border etc.)
					//must remain untouched as these map properties are merely set for the session map
					//but immediately removed and replaced by the root map properties as soon as the map content is copied.

					if (layoutOpened)
						layout.Save();
				}
				catch (Exception ex)
				{
					GuiComponentAccessor.HandleUnexpectedException(this, ex);
					layout.RollbackTransaction();					
				}
				finally
				{
					layout.CommitTransaction();
					if (layoutOpened)
						_RegioApp.Project.CloseResource(layout);
					_IsMapDirty = false;
				}
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Returns true if session data has been changed since session creation, otherwise false.
		/// </summary>
		public bool IsMapDirty
		{
			get { return _IsMapDirty; }
		}

		/// <summary>
		/// Returns the ErrorChecker error description for the supplied error type.
		/// </summary>
		/// <param name="errorType"></param>
		/// <returns></returns>
		public static string GetErrorDescription(ErrorTypes errorType)
		{
			switch (errorType)
			{
				case ErrorTypes.AcuteAngle:
					return StringTable.Get("ErrorCheckerControl_ErrorText_AcuteAngle");
				case ErrorTypes.CentroidOutsidePolygon:
					return StringTable.Get("ErrorCheckerControl_ErrorText_CentroidOutsidePolygon");
				case ErrorTypes.ConnectedObjectParts:
					return StringTable.Get("ErrorCheckerControl_ErrorText_ConnectedObjectParts");
				case ErrorTypes.DegeneratedObject:
					return StringTable.Get("ErrorCheckerControl_ErrorText_DegeneratedObject");
				case ErrorTypes.DuplicateVertex:
					return StringTable.Get("ErrorCheckerControl_ErrorText_DuplicateVertex");
				case ErrorTypes.DuplicateObject:
					return StringTable.Get("ErrorCheckerControl_ErrorText_DuplicateObject");
				case ErrorTypes.EmptyHole:
					return StringTable.Get("ErrorCheckerControl_ErrorText_EmptyHole");
				case ErrorTypes.EmptyObject:
					return StringTable.Get("ErrorCheckerControl_ErrorText_EmptyObject");
				case ErrorTypes.GapOrOverlap:
					return StringTable.Get("ErrorCheckerControl_ErrorText_GapOrOverlap");
				case ErrorTypes.Intersection:
					return StringTable.Get("ErrorCheckerControl_ErrorText_Intersection");
				case ErrorTypes.InvalidEnclave:
					return StringTable.Get("ErrorCheckerControl_ErrorText_InvalidEnclave");
				case ErrorTypes.VerticesTooNarrow:
					return StringTable.Get("ErrorCheckerControl_ErrorText_VerticesTooNarrow");
				case ErrorTypes.VerticesTooWide:
					return StringTable.Get("ErrorCheckerControl_ErrorText_VerticesTooWide");
				case ErrorTypes.ObjectsTooNarrow:
					return StringTable.Get("ErrorCheckerControl_ErrorText_ObjectsTooNarrow");
				case ErrorTypes.LineGap:
					return StringTable.Get("ErrorCheckerControl_ErrorText_LineGap");
				case ErrorTypes.Hierarchy:
					return StringTable.Get("ErrorCheckerControl_ErrorText_Hierarchy");
				default:
					return "";
			}
		}

		/// <summary>
		/// Returns the ErrorChecker title description for the supplied error type.
		/// </summary>
		/// <param name="errorType"></param>
		/// <returns></returns>
		public static string GetErrorTypeDescription(ErrorTypes errorType)
		{
			switch (errorType)
			{
				case ErrorTypes.AcuteAngle:
					return StringTable.Get("ErrorCheckerControl_ErrorTypeText_AcuteAngle");
				case ErrorTypes.CentroidOutsidePolygon:
					return StringTable.Get("ErrorCheckerControl_ErrorTypeText_CentroidOutsidePolygon");
				case ErrorTypes.ConnectedObjectParts:
					return StringTable.Get("ErrorCheckerControl_ErrorTypeText_ConnectedObjectParts");
				case ErrorTypes.DegeneratedObject:
					return StringTable.Get("ErrorCheckerControl_ErrorTypeText_DegeneratedObject");
				case ErrorTypes.DuplicateVertex:
					return StringTable.Get("ErrorCheckerControl_ErrorTypeText_DuplicateVertex");
				case ErrorTypes.DuplicateObject:
					return StringTable.Get("ErrorCheckerControl_ErrorTypeText_DuplicateObject");
				case ErrorTypes.EmptyHole:
					return StringTable.Get("ErrorCheckerControl_ErrorTypeText_EmptyHole");
				case ErrorTypes.EmptyObject:
					return StringTable.Get("ErrorCheckerControl_ErrorTypeText_EmptyObject");
				case ErrorTypes.GapOrOverlap:
					return StringTable.Get("ErrorCheckerControl_ErrorTypeText_GapOrOverlap");
				case ErrorTypes.Intersection:
					return StringTable.Get("ErrorCheckerControl_ErrorTypeText_Intersection");
				case ErrorTypes.InvalidEnclave:
					return StringTable.Get("ErrorCheckerControl_ErrorTypeText_InvalidEnclave");
				case ErrorTypes.VerticesTooNarrow:
					return StringTable.Get("ErrorCheckerControl_ErrorTypeText_VerticesTooNarrow");
				case ErrorTypes.VerticesTooWide:
					return StringTable.Get("ErrorCheckerControl_ErrorTypeText_VerticesTooWide");
				case ErrorTypes.ObjectsTooNarrow:
					return StringTable.Get("ErrorCheckerControl_ErrorTypeText_ObjectsTooNarrow");
				case ErrorTypes.LineGap:
					return StringTable.Get("ErrorCheckerControl_ErrorTypeText_LineGap");
				case ErrorTypes.Hierarchy:
					return StringTable.Get("ErrorCheckerControl_ErrorTypeText_Hierarchy");
				default:
					return "";
			}
		}
		#endregion

		#region IRegioPlugin implementation
		public void SetApplication(RegioApplication app)
		{
			Initialize(app);
		}

		public void Dispose()
		{
			_GuiController.Close();
		}

		public Guid GetGuid()
		{
			return _Guid;
		}

		public string GetName()
		{
			return EditorManager.StringTable.Get("PluginName");
		}

		public void GuiInitialized()
		{
			_GuiController.CreateEditorMenu();
			GuiComponentAccessor.Instance.BeforeCreateFullScreenToolbar += 
				new GuiComponentAccessor.DefaultHandler(Handle_Gui_BeforeCreateFullScreenToolbar);
			GuiComponentAccessor.Instance.AfterResetFullScreenToolbar +=
				new GuiComponentAccessor.DefaultHandler(Handle_Gui_AfterResetFullScreenToolbar);
		}

		public void SetDefaultWorkspace()
		{

		}

		public IDockableControl CreateDockableControl(string key)
		{
			if (key == _GuiController.ErrorCheckerControlKey)
				return _GuiController.GetDockableErrorCheckerControl();
			else
				return null;
		}

		public void DockableControlClosed(string key)
		{
			if (key == _GuiController.ErrorCheckerControlKey)
				_GuiController.DockableErrorCheckerControlClosed();
		}

		/// <summary>
		/// Always returns true, so SaveSessionData is called every time the workspace is saved.
		/// </summary>
		public bool HasSessionData()
		{
			//called on MainForm.QueueRestoreWorkspace event
			return true;
		}
		/// <summary>
		/// Can be implemented to save application settings. The XML writer points to an "operation" node.
		/// it's settings can be accesse using the "item" key and "value" attribues as accoeded in the
		/// WriteOperationState method.
		/// </summary>
		/// <param name="writer">An XmlWriter pointing at the "operation node".</param>
		public void SaveSessionData(XmlWriter writer)
		{
			//saves all session data to the XML as loading/showing the data is relatively fast
			//but loading/processing the data to restore workspace is a lot of effort
			try
			{
				//Creating a child "PluginSessionData" element
				writer.WriteStartElement("EditorSessionData");
				
				//Saving editor form relevant data
				if (_EditorForm != null && _EditorForm.Visible)   //do not save content data if editor not visible
				{
					//Creating a child "Window" element
					writer.WriteStartElement("Window");
					writer.WriteStartElement("Item");
					writer.WriteAttributeString("key", "WindowState");
					writer.WriteAttributeString("value", _EditorForm.WindowState.ToString());
					writer.WriteEndElement();
					writer.WriteStartElement("Item");
					writer.WriteAttributeString("key", "WindowLocationX");
					writer.WriteAttributeString("value", _EditorForm.Location.X.ToString());
					writer.WriteEndElement();
					writer.WriteStartElement("Item");
					writer.WriteAttributeString("key", "WindowLocationY");
					writer.WriteAttributeString("value", _EditorForm.Location.Y.ToString());
					writer.WriteEndElement();
					writer.WriteStartElement("Item");
					writer.WriteAttributeString("key", "WindowSizeWidth");
					writer.WriteAttributeString("value", _EditorForm.Size.Width.ToString());
					writer.WriteEndElement();
					writer.WriteStartElement("Item");
					writer.WriteAttributeString("key", "WindowSizeHeight");
					writer.WriteAttributeString("value", _EditorForm.Size.Height.ToString());
					writer.WriteEndElement();
					writer.WriteEndElement();

					//Creating a child "MapView" element
					writer.WriteStartElement("MapView");
					writer.WriteStartElement("Item");
					writer.WriteAttributeString("key", "CentralPointX");
					writer.WriteAttributeString("value", _EditorForm.Map.CentralPoint.X.ToString());
					writer.WriteEndElement();
					writer.WriteStartElement("Item");
					writer.WriteAttributeString("key", "CentralPointY");
					writer.WriteAttributeString("value", _EditorForm.Map.CentralPoint.Y.ToString());
					writer.WriteEndElement();
					writer.WriteStartElement("Item");
					writer.WriteAttributeString("key", "Scale");
					writer.WriteAttributeString("value", _EditorForm.Map.Scale.ToString());
					writer.WriteEndElement();
					writer.WriteEndElement();

					for (int i = 0; i < _EditorForm.Map.MapLayers.Count; i++)
					{
						writer.WriteStartElement("MapLayer");
						writer.WriteStartElement("Item");
						writer.WriteAttributeString("key", "Key");
						writer.WriteAttributeString("value", _EditorForm.Map.MapLayers[i].Layer.Key);
						writer.WriteEndElement();
						writer.WriteStartElement("Item");
						writer.WriteAttributeString("key", "Name");
						writer.WriteAttributeString("value", _EditorForm.Map.MapLayers[i].Layer.Name);
						writer.WriteEndElement();
						writer.WriteEndElement();
					}
				}

				//Closing the child element
				writer.WriteEndElement();
			}
			catch {}
		}

		public void LoadSessionData(XmlReader reader)
		{
			Point p = new Point();
			Size sz = new Size();
			Point cp = new Point();
			try
			{
				// The reader must sit right before the EditorSessionData element. The window items
				// must follow in the exact order written by SaveSessionData; any difference ends
				// reading without an error.
				if (!reader.Read())
					return;
				if (reader.Name != "EditorSessionData")
					return; 
				if (!reader.IsStartElement())
					return;
				
//Window Informaion
				if (!reader.ReadToFollowing("Window"))
					return;
				if (!reader.Read())
					return;
				if (reader.Name != "Item" || !reader.IsStartElement() || reader.GetAttribute("key") != "WindowState")
					return;
				FormWindowState windowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), reader.GetAttribute("value")); 
				if (!reader.Read())
					return;
				if (reader.Name != "Item" || !reader.IsStartElement() || reader.GetAttribute("key") != "WindowLocationX")
					return;
				p.X = int.Parse(reader.GetAttribute("value"));
				if (!reader.Read())
					return;
				if (reader.Name != "Item" || !reader.IsStartElement() || reader.GetAttribute("key") != "WindowLocationY")
					return;
				p.Y = int.Parse(reader.GetAttribute("value"));
				if (!reader.Read())
					return;
				if (reader.Name != "Item" || !reader.IsStartElement() || reader.GetAttribute("key") != "WindowSizeWidth")
					return;
				sz.Width = int.Parse(reader.GetAttribute("value"));
				if (!reader.Read())
					return;
				if (reader.Name != "Item" || !reader.IsStartElement() || reader.GetAttribute("key") != "WindowSizeHeight")
					return;
				sz.Height = int.Parse(reader.GetAttribute("value")); 
//Map View Informaion
				if (!reader.ReadToFollowing("MapView"))
					return;
				if (!reader.Read())
					return;
				if (reader.Name != "Item" || !reader.IsStartElement() || reader.GetAttribute("key") != "CentralPointX")
					return;
				cp.X = int.Parse(reader.GetAttribute("value"));
				if (!reader.Read())
					return;
				if (reader.Name != "Item" || !reader.IsStartElement() || reader.GetAttribute("key") != "CentralPointY")
					return;
				cp.Y = int.Parse(reader.GetAttribute("value"));
				if (!reader.Read())
					return;
				if (reader.Name != "Item" || !reader.IsStartElement() || reader.GetAttribute("key") != "Scale")
					return;
				float scale = float.Parse(reader.GetAttribute("value"));
//Map Layers Informaion
				while (reader.ReadToFollowing("MapLayer"))
				{
					if (!reader.Read())
						return;
					if (reader.Name != "Item" || !reader.IsStartElement() || reader.GetAttribute("key") != "Key")
						return;
				}		
			}
			catch
			{
			}
		}

		public void ProjectClosing()
		{
			CloseEditorWindow();
		}
		
		public void ApplicationQuitting()
		{
			try
			{
				Settings.Save();
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		public void MainWindowIsClosing()
		{
			CloseEditorWindow();
		}

		/// <summary>
		/// A restore runs in one of two modes. If the editor was closed through
		/// CloseAndWaitForRestoreWorkspace, the existing session and temporary layout are reused
		/// and only the window is recreated. Otherwise a new session is built from the root layout
		/// named in the workspace blob.
		/// </summary>
		public void RestoreWorkspaceItem(FormWindowState windowState, Point windowLocation, Size windowSize, MemoryStream ms)
		{
			
			Api.Layout dummyNoMapsLayoutToHoldCorrectMapsLayersOrder = null;
			bool dummyNoMapsLayoutToHoldCorrectMapsLayersOrderIsOpen = false;
			try
			{
				if (_RegioApp.IsProjectOpen == false)
					return;

				WorkspaceData data;
				if (ReadWorkspaceData(ms, out data) == false)
					return;
				
				if (_isClosedAndWaitingForRestoreWorkspace == false)
				{	
					//load map now
					dummyNoMapsLayoutToHoldCorrectMapsLayersOrder = _RegioApp.Project.SearchLayout(data.RootLayoutName);
					if (dummyNoMapsLayoutToHoldCorrectMapsLayersOrder == null)
						//cannot continue - root layout does not exist
						return;
					//Loading without map layout is only necessary to avoid following warning message:
					//"The following Maps have different map layers than the active Editor session. This might result in problems saving Session data".
					//RegioApp cannot remove layers from project right now as they might be still used in other opened layouts.
					//Session created with no map and map layers do not contain data.
					this._RegioApp.Project.LoadResource(dummyNoMapsLayoutToHoldCorrectMapsLayersOrder);
					dummyNoMapsLayoutToHoldCorrectMapsLayersOrderIsOpen = true;
					// The stored index may no longer be valid if elements were inserted, moved or
					// deleted since it was saved; in that case the restore is abandoned.
					if (data.MapIndex < 0 || data.MapIndex >= dummyNoMapsLayoutToHoldCorrectMapsLayersOrder.ElementCount)
						//cannot continue - root map does not exist in root layout
						return;
					//cannot use MapKey here as session stores MapIndex - eventhough index is also not innocent
					//it can only change by user interaction by inserting, moving or deleting map objects.
					LayoutElement le = dummyNoMapsLayoutToHoldCorrectMapsLayersOrder.Element(data.MapIndex);
					if (le == null || (le is Map) == false)
						//cannot continue - is not a map
						return;
					
					
					//Finally CreateSession using the map contained in loaded layout
					//to get the same map layer order according the supplied layout bytes
					//Save create window parameters
					CreateWindowParams cwp = new CreateWindowParams(windowLocation, windowSize, windowState);
					// The session is created while the root layout is still loaded, so the session
					// map takes over that layout's map layer order.
					CreateSession(le as Map, cwp);
				}
				else
				{
					//called from frmEditor.Closed -> CloseAndWaitForRestoreWorkspace
					//i.e. user closed editor and wants to restore it
					//do not create session and root layout as they still exist, retrieve parameters from layout instead
					AttachApiListeners();

					_EditorForm = new frmEditor();

					//Initialize form
					_EditorForm.WindowState = windowState;
					_EditorForm.Location = windowLocation;
					_EditorForm.Size = windowSize;
					_EditorForm.StartPosition = FormStartPosition.Manual;

					//make visible
					_EditorForm.Show();

					//just decrement counter
					_RegioApp.Project.CloseResource(_Layout);					
					// The flag is cleared only after the window is shown. Any exception leaves it
					// set, and EditorFormClosed then keeps the session open.
					_isClosedAndWaitingForRestoreWorkspace = false;
				}
				
			}
			catch
			{
			}
			finally
			{
				//We only want to load the root layout and the root map layout
				//to get the map layers in its correct order. As soon as the root map has been loaded the
				//session can be created using the map object from the layout to create it's session.
				//hence the session data (opened temp layout with same key as root layout) is now the object
				//to be used while processing the map content. As the root map can no longer be processed right now
				//we dicrement the open counter again - the layout still exists after this operation as it is embedded
				//in our opened session layout in which we added the map as empty container.
				if (dummyNoMapsLayoutToHoldCorrectMapsLayersOrderIsOpen)
					_RegioApp.Project.CloseResource(dummyNoMapsLayoutToHoldCorrectMapsLayersOrder);
			}
		}

		private string _GuidString = "738F61DC-4EFA-4c30-BD98-12F07A878187";

		private int _RootMapKey = -1;
		private string _RootLayoutKey = "";
		private string _RootLayoutName = "";
		private int _RootMapIndex = -1;

		internal struct WorkspaceData
		{
			public string RootLayoutName;
			public int MapIndex;
		}
		#endregion IRegioPlugin implementation

		#region Private Members
		/// <summary>
		/// Initializes the class and sets all internal members.
		/// </summary>
		/// <param name="app">The RegioApplication instance</param>
		private void Initialize(RegioApplication app)
		{
			_RegioApp = app;

			_GuiController = new GuiController();
			_EditorFacade = _RegioApp.InternalApplication.EditorFacade; 			
			Settings.Load();
		}

		internal RegioApplication RegioApplication
		{
			get { return _RegioApp; }
		}
		internal Api.Layout Layout
		{
			get { return _Layout; }
		}
		internal IEditorSession EditorSession
		{
			get { return _EditorSession; }
		}
		internal static Guid Guid
		{
			get { return _Guid; }
		}
		internal GuiController GuiController
		{
			get { return _GuiController; }
		}
		internal frmEditor EditorForm
		{
			get { return _EditorForm; }
		}
		#endregion

		#region Internal methods for used by GuiController to handle GUI events
		internal void mcShowEditor()
		{
			try
			{
				if (_EditorForm != null && _EditorForm.Visible)
				{
					_EditorForm.Focus();
				}
				else
				{
					//use the currently activated map as root map of the session
					Map rootMap = GuiComponentAccessor.Instance.ActivatedMap;
					CreateSession(rootMap, null);
				}
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		internal void mcSave()
		{	
			DialogSave dlg = null;
			// A unique default name is computed before the dialog so the user sees a free name.
			// The name the user enters is made unique again after the dialog.
			string suggestedLayoutName = _RegioApp.Project.GetUniqueResourceName(StringTable.Get("DefaultSaveAsLayoutName"), Api.ProjectResourceType.Layout);
			Api.Layout rootLayout;
	
			if (_RootMapKey == -1)
			{
				//no root map was given to editor during initialization so no default key and index values are given either. 
				//As we cannot set the resource key, we must always create a new one!
				dlg = new DialogSave("", suggestedLayoutName, false);
			}
			else
			{
				rootLayout = _RegioApp.Project.Layouts[_RootLayoutKey];
				if (rootLayout == null)
				{
					//no root layout exists - that means user closed it somehow -since we have map key and map index
					//we could create a new layout using the old key but are not sure if the layout key of root layout is still free
					//but the map key must be free as old map no longer exists
					dlg = new DialogSave("", suggestedLayoutName, false);
				}
				else
				{
					dlg = new DialogSave(rootLayout.Name, suggestedLayoutName, true);
				}
			}
		   
			if (dlg.ShowDialog(GuiComponentAccessor.Instance.MdiParent) != DialogResult.OK)
				return;


			ProjectFolder destinationFolder = null;
			ProjectResource[] selectedProjectResources = GuiComponentAccessor.Instance.GetSelectedProjectResources();
			if (selectedProjectResources != null && selectedProjectResources.Length > 0)
				destinationFolder = (ProjectFolder)selectedProjectResources[0].Folder;
			else
				destinationFolder = GuiComponentAccessor.Instance.GetSelectedProjectFolder();
			//If destinationFolder is not specifying layout folder then save in root.
			if (destinationFolder != null &&
				destinationFolder.ResourceType != ProjectResourceType.Layout)
				destinationFolder = null;

			suggestedLayoutName = _RegioApp.Project.GetUniqueResourceName(dlg.LayoutName, Api.ProjectResourceType.Layout);
			if (dlg.SaveInRootMap)
				SaveInRootMap();
			else
				SaveAsNewLayout(suggestedLayoutName, destinationFolder);
		}

		internal void mcSeparateObjectPart(bool buttonChecked)
		{
			//only the click type affects other settings internally, all others are free to be used simultaneously
			this.SetClickType(buttonChecked ? frmEditor.EditorClickType.SeparateObjectPart : frmEditor.EditorClickType.Default);
		}

		internal void mcDeleteObjectPart(bool buttonChecked)
		{
			//only the click type affects other settings internally, all others are fre to be used simultaneously
			this.SetClickType(buttonChecked ? frmEditor.EditorClickType.DeleteObjectPart : frmEditor.EditorClickType.Default);
		}

		internal void mcSplitObject(bool buttonChecked)
		{
			// Splitting requires exactly one selected object on the work layer. With no work layer
			// the check is skipped; the refused button is set back to the click type.
			if (buttonChecked && _EditorForm.WorkLayer != null && _EditorForm.WorkLayer.Layer.SelectedIndices.Length != 1)
			{
				MessageBox.Show(StringTable.Get("Msg_SelectOneObjectToSplit"), StringTable.Get("MsgTitle_Hint"));
				_GuiController.UpdateStateButtons();
				return;
			}

			//make line vertices visible to help user setup his split line
			if (buttonChecked && IsVertexDisplayOn(_EditorForm.WorkLayer) == false)
				ToggleVertexDisplay(_EditorForm.WorkLayer);

			this.SetClickType(buttonChecked ? frmEditor.EditorClickType.SplitObject : frmEditor.EditorClickType.Default);
		}

		internal void mcSeparateSelectedObjectsToParts()
		{			
			if (_EditorForm == null || _EditorForm.Map == null || _EditorForm.WorkLayer == null)
				return;
			int[] selectedKeys = _EditorForm.WorkLayer.Layer.SelectedKeys;
			if (selectedKeys == null || selectedKeys.Length == 0)
				return;
			_EditorForm.WorkLayer.Layer.StartTransaction("TA_Editor_SeparateObjectToParts");
			try
			{
				// Each selected key is resolved to an index again for every object, because
				// separating earlier objects can change indices. Keys stay stable.
				for (int i = 0; i < selectedKeys.Length; i++)
				{
					int indx = _EditorForm.WorkLayer.Layer.GetObjectIndex(selectedKeys[i]);
					this.SeparateObjectToParts(this._EditorForm.WorkLayer, indx);
				}
			}
			catch (Exception ex)
			{
				_EditorForm.WorkLayer.Layer.RollbackTransaction();
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
			finally
			{
				_EditorForm.WorkLayer.Layer.CommitTransaction();
			}
		}

		internal void mcMergeSelectedObjects()
		{
			if (_EditorForm == null || _EditorForm.Map == null || _EditorForm.WorkLayer == null)
				return;
			if (_EditorForm.WorkLayer.Layer.SelectedIndices.Length < 2)
			{
				MessageBox.Show(StringTable.Get("Msg_SelectAtLeastTwoObjects"), StringTable.Get("MsgTitle_Hint"));
				return;
			}
			//1. show dialog to get the wanted data
			object[] tableValues = this.ShowDialog_GetMergedObjectData();
			if (tableValues == null)
				return;
			//2. use the result with the two method call that creates a new database row and object
			_EditorForm.WorkLayer.Layer.StartTransaction("TA_Editor_MergeObjects");
			try
			{
				this.MergeSelectedObjects(this._EditorForm.WorkLayer, tableValues);
			}
			catch (Exception ex)
			{
				_EditorForm.WorkLayer.Layer.RollbackTransaction();
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
			finally
			{
				_EditorForm.WorkLayer.Layer.CommitTransaction();
			}
		}

		internal void mcMergeByValue()
		{
			if (_EditorForm == null || _EditorForm.Map == null || _EditorForm.WorkLayer == null)
				return;
			//1. show dialog to get the wanted data
			int mergeField;
			int keepCharCount;
			ColumnImportAction[] columnActions = this.ShowDialog_MergeObjectsUsingData(out mergeField, out keepCharCount);
			if (columnActions == null)
				return;
			_EditorForm.WorkLayer.Layer.StartTransaction("TA_Editor_MergeObjects");
			try
			{
				this.MergeByValue(this._EditorForm.WorkLayer, mergeField, keepCharCount, columnActions);
			}
			catch (Exception ex)
			{
				_EditorForm.WorkLayer.Layer.RollbackTransaction();
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
			finally
			{
				_EditorForm.WorkLayer.Layer.CommitTransaction();
			}
		}

		internal void mcGeneralize()
		{
			if (_EditorForm == null || _EditorForm.Map == null || _EditorForm.WorkLayer == null)
				return;
			//1. show dialog to get the wanted data (max error in meters and algorithm to use)
			double initialDistance = 10.0;
			double distance = -1;
			// A negative return value means the dialog was cancelled.
			double maxError = this.ShowDialog_Generalize(out distance, initialDistance);
			if (maxError < 0)	//user cancel
				return;

			try
			{
				this.Generalize(maxError, distance, GuiComponentAccessor.Instance.GetSelectedMapLayers());
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		internal void mcCopyObjectsTo(string layerKey)
		{
			try
			{
				Api.Layer destinationLayer = Instance.RegioApplication.Project.Layers[layerKey];
                if (this.Map.WorkLayer != null && destinationLayer != null)
                {
                    if (destinationLayer.Type == Api.LayerType.Polygon &&
                        this.Map.WorkLayer.Layer.Type == Api.LayerType.Line)
                    {
                        // special hack for lines to polygon conversion
                        if (this.Map.WorkLayer.Layer.IsSegmented)
                        {
                            MessageBox.Show(
                                EditorManager.StringTable.Get("Msg_PolygonToLinesErrorText"),
                                EditorManager.StringTable.Get("Msg_PolygonToLinesErrorCaption"),
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }
                        this.Map.WorkLayer.Layer.BeginSelection();

                        // With no selection, everything is selected for the copy, so the whole
                        // layer is copied. The selection is then cleared again to return to its
                        // previous empty state.
                        bool restoreAfterCopy = false;
                        if (!this.Map.WorkLayer.Layer.IsAnySelected())
                        {
                            this.Map.WorkLayer.Layer.SelectAll(true);
                            restoreAfterCopy = true;
                        }

                        try
                        {
                            this.Map.WorkLayer.CopySelectedObjectsTo(
                                destinationLayer);
                        }
                        finally
                        {
                            if (restoreAfterCopy)
                            {
                                this.Map.WorkLayer.Layer.SelectAll(false);
                            }
                            this.Map.WorkLayer.Layer.EndSelection();
                        }
                    }
                    else
                    {

                        this.Map.WorkLayer.Layer.BeginSelection();

                        bool restoreAfterCopy = false;
                        if (!this.Map.WorkLayer.Layer.IsAnySelected())
                        {
                            this.Map.WorkLayer.Layer.SelectAll(true);
                            restoreAfterCopy = true;
                        }

                        try
                        {
                            this.Map.WorkLayer.CopySelectedObjectsTo(
                                destinationLayer);
                        }
                        finally
                        {
                            if (restoreAfterCopy)
                            {
                                this.Map.WorkLayer.Layer.SelectAll(false);
                            }
                            this.Map.WorkLayer.Layer.EndSelection();
                        }
                    }
                }
			}
			catch (Exception ex)
			{
				if ((ex is TransactionCancelledException) == false)
					GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		internal void mcAdjustImage()
		{
			_EditorForm.ShowDialog_AdjustImage();
		}

		internal void mcChangeSegmentation()
		{
			MapLayer ml = this.Map.WorkLayer;
			if (ml != null && ml.Layer.IsBaseLayer == false)
			{
				MessageBox.Show(StringTable.Get("Msg_ActionNotValidForOwnerLayers"),
					StringTable.Get("MsgTitle_Error"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return;
			}
			// Segmentation is toggled only for polygon layers (the Backend segments polygons only).
			// Owner layers are rejected before this point.
			if (ml != null && ml.Layer.Type == Api.LayerType.Polygon)
				ml.Layer.SetSegmentation(!ml.Layer.IsSegmented);
		}
		internal void EditorFormActivated(bool Activated)
		{
			try
			{
				_GuiController.SetEditorActive(Activated);
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		internal void EditorFormClosed()
		{
			try
			{
				//this method is called even if we restore workspace using exiting hooks
				//to make restore workspace work we need to set form == null in both cases
				_EditorForm = null;
				
				if (_isClosedAndWaitingForRestoreWorkspace == false)
					CloseSession();
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		internal void CloseAndWaitForRestoreWorkspace()
		{
			//Restore workspace must open layout and map before session is created because otherwise layer order might be messed up...
			//...and the editor window cannot be closed as it still contains the workspace objects in its ESRI mapcontrol.
			//It would result in null reference exception as object groups would be disposed in RegioApp.Project.CloseResource(Layout)
			//or even worse - some old layout from some other window.
			//Even just trying to open the old layout again while old editor layout still exists fails.
			//This is due to the fact that the delta view always reloads any opened resource so the data is contained in two
			//rd layout documents but both delta views (2nd One is our editor proxy)
			//can only use one backend table! It do not matter if RegioApp handles this situation for AIDA database but it is crucial
			//for user defined table. So we must not do any processing with the same layout instance but we can close it and
			//make it invisible instead.

			_RegioApp.Project.LoadResource(_Layout);

			DetachApiListeners();

			// The flag must be set before the window closes, because EditorFormClosed reads it to
			// decide whether to dispose the session.
			_isClosedAndWaitingForRestoreWorkspace = true;
			CloseEditorWindow();
		}
		internal bool IsSnapLayer(MapLayer mapLayer)
		{
			try
			{
				if (_EditorSession == null)
					return false;
				foreach (IMapLayer iml in _EditorSession.SnapLayers)
				{
					if (iml.Key == mapLayer.InternalMapLayer.Key)
						return true;
				}
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
			return false;
		}
		internal void ToggleSnapLayer(MapLayer mapLayer)
		{	
			try
			{
				if (_EditorSession == null)
					return;
				MapLayer[] mapLayers = _GuiController.GuiComponentAccessor.GetSelectedMapLayers();
				bool multipleMapLayers = false;
				// The group action applies only when the clicked layer is one of the selected
				// layers. Otherwise only the clicked layer is toggled.
				for (int i = 0; i < mapLayers.Length; i++)
				{
					if (mapLayers[i].Equals(mapLayer))
					{
						multipleMapLayers = true;
						break;
					}
				}
				if (this.IsSnapLayer(mapLayer))
				{
					if (multipleMapLayers)
					{
						_Layout.StartTransaction(null);
						try
						{
							for (int i = 0; i < mapLayers.Length; i++)
							{
								if (this.IsSnapLayer(mapLayers[i]))
									_EditorSession.RemoveSnapLayer(mapLayers[i].InternalMapLayer);
							}
						}
						catch
						{
							_Layout.RollbackTransaction();
							throw;
						}
						finally
						{
							_Layout.CommitTransaction();
						}
					}
					else
						_EditorSession.RemoveSnapLayer(mapLayer.InternalMapLayer);
				}
				else
				{
					if (multipleMapLayers)
					{
						_Layout.StartTransaction(null);
						try
						{
							for (int i = 0; i < mapLayers.Length; i++)
							{
								if (!this.IsSnapLayer(mapLayers[i]))
									_EditorSession.AddSnapLayer(mapLayers[i].InternalMapLayer);
							}
						}
						catch
						{
							_Layout.RollbackTransaction();
							throw;
						}
						finally
						{
							_Layout.CommitTransaction();
						}
					}
					else
						_EditorSession.AddSnapLayer(mapLayer.InternalMapLayer);
				}
				_GuiController.RefreshMapControl();
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}
		internal bool IsVertexDisplayOn(MapLayer mapLayer)
		{
			try
			{
				if (_EditorSession == null)
					return false;
				foreach (IMapLayer iml in _EditorSession.VertexDisplayLayers)
				{
					if (iml.Key == mapLayer.InternalMapLayer.Key)
						return true;
				}
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}	
			return false;
		}
		internal void ToggleVertexDisplay(MapLayer mapLayer)
		{		
			try
			{
				// The target state is taken from the clicked layer. Selected layers already in
				// that state are skipped.
				bool display = !IsVertexDisplayOn(mapLayer);
				MapLayer[] mapLayers = _GuiController.GuiComponentAccessor.GetSelectedMapLayers();
				bool multipleMapLayers = false;
				for (int i = 0; i < mapLayers.Length; i++)
				{
					if (mapLayers[i].Equals(mapLayer))
					{
						multipleMapLayers = true;
						break;
					}
				}
				if (multipleMapLayers)
				{
					_Layout.StartTransaction(null);
					try
					{
						for (int i = 0; i < mapLayers.Length; i++)
						{
							if (display != this.IsVertexDisplayOn(mapLayers[i]))
								_EditorSession.SetVertexDisplay(mapLayers[i].InternalMapLayer, display);
						}
					}
					catch
					{
						_Layout.RollbackTransaction();
						throw;
					}
					finally
					{
						_Layout.CommitTransaction();
					}
				}
				else
					_EditorSession.SetVertexDisplay(mapLayer.InternalMapLayer, display);
				
				
				_GuiController.RefreshMapControl();
				EditorForm.LayoutControl.RefreshLayout();
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}
		internal void SetClickType(frmEditor.EditorClickType editorClickType)
		{
			try
			{
				if (_EditorForm != null)
					_EditorForm.ClickType = editorClickType;
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}
		#endregion

		#region Private methods
		private void CloseEditorWindow()
		{
			try
			{
				if (_EditorForm != null)
				{
					// Closing from code skips the save prompt; callers ask about saving beforehand
					// if they need to.
					_EditorForm.CloseWithoutSaveRequest = true;
					_EditorForm.Close();
				}
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		private object[] ShowDialog_GetMergedObjectData()
		{
			DialogGetMergedObjectData dlg = new DialogGetMergedObjectData(_EditorForm.WorkLayer,
				_EditorForm.WorkLayer.Layer.SelectedIndices, true, _EditorForm.LayoutControl);
			if (dlg.ShowDialog(_EditorForm) != DialogResult.OK)
				return null;
			return dlg.Data;
		}

		private ColumnImportAction[] ShowDialog_MergeObjectsUsingData(out int mergeColIndex, out int charactersToKeep)
		{
			DialogMergeObjectsUsingData dlg = new DialogMergeObjectsUsingData(_EditorForm.WorkLayer.Layer);
			if (dlg.ShowDialog(_EditorForm) != DialogResult.OK)
			{
				mergeColIndex = -1;
				charactersToKeep = -1;
				return null;
			}
			mergeColIndex = dlg.MergeColumnIndex;
			charactersToKeep = dlg.CharactersToKeep;
			return dlg.Actions;
		}

		private double ShowDialog_Generalize(out double maxDistance, double initialDistance)
		{
			DialogGeneralize dlg = new DialogGeneralize(initialDistance);
			if (dlg.ShowDialog(_EditorForm) != DialogResult.OK)
			{
				maxDistance = -1;
				return -1;
			}
			maxDistance = dlg.MaxDistance;
			return dlg.MaxError;
		}

		internal bool ContinueClosingIfDirty()
		{
			// Closing continues when the map is clean. When it is dirty, closing continues only if
			// the save dialog was not cancelled.
			if (this.IsMapDirty && this.AskSaveBeforeClose() == false)
				return false;
			else
				return true;
		}

		private void BringEditorToFront()
		{
			if (_EditorForm != null)
			{
				Win.SetFocus(_EditorForm.Handle);
				// User may run independend form editor.
				// But if the editor window is minimized, then restore it to its previous state.
				if (_EditorForm.WindowState == FormWindowState.Minimized)
					_EditorForm.RestoreWindowState();
			}
		}

		// returns true if no error or cancel occured
		internal bool AskSaveBeforeClose()
		{
			DialogAskSave dlgAskSave = null;
			string suggestedLayoutName = _RegioApp.Project.GetUniqueResourceName(StringTable.Get("DefaultSaveAsLayoutName"),Api.ProjectResourceType.Layout);
			Api.Layout rootLayout;
	
			if (_RootMapKey == -1)
			{
				//no root map was given to editor during initialization so no default key and index values are given either. 
				//As we cannot set the resource key, we must always create a new one!
				dlgAskSave = new DialogAskSave("", suggestedLayoutName, false);
			}
			else
			{
				rootLayout = _RegioApp.Project.Layouts[_RootLayoutKey];
				if (rootLayout == null)
				{
					//no root layout exists - that means user closed it somehow -since we have map key and map index
					//we could create a new layout using the old key but are not sure if the layout key of root layout is still free
					//but the map key must be free as old map no longer exists
					dlgAskSave = new DialogAskSave("", suggestedLayoutName, false);
				}
				else
				{
					dlgAskSave = new DialogAskSave(rootLayout.Name, suggestedLayoutName, true);
				}
			}

			this.BringEditorToFront();
			DialogResult dlgResult = dlgAskSave.ShowDialog(GuiComponentAccessor.Instance.MdiParent);
			// Cancel aborts the close. No continues without saving. Any other result saves and
			// then returns true.
			if (dlgResult == DialogResult.Cancel)
				return false;
			
			//no exception while saving, no cancelation - if answer was "no" return 
			if (dlgResult == DialogResult.No)
				return true;


			ProjectFolder destinationFolder = null;
			ProjectResource[] selectedProjectResources = GuiComponentAccessor.Instance.GetSelectedProjectResources();
			if (selectedProjectResources != null && selectedProjectResources.Length > 0)
				destinationFolder = (ProjectFolder)selectedProjectResources[0].Folder;
			else
				destinationFolder = GuiComponentAccessor.Instance.GetSelectedProjectFolder();
			//If destinationFolder is not specifying layout folder then save in root.
			if (destinationFolder != null &&
				destinationFolder.ResourceType != ProjectResourceType.Layout)
				destinationFolder = null;

			suggestedLayoutName = _RegioApp.Project.GetUniqueResourceName(dlgAskSave.LayoutName, Api.ProjectResourceType.Layout);
			if (dlgAskSave.SaveInRootMap)
				SaveInRootMap();
			else
				SaveAsNewLayout(suggestedLayoutName, destinationFolder);
			
			return true;
		}


		/// <summary>
		/// The handlers are attached per session and detached on close. Otherwise saving resources
		/// while no session is active would set the dirty flag.
		/// </summary>
		private void AttachApiListeners()
		{
			//the map events must be attached again because the resource-save-event would kick the dirty bit again
			//without changes by editor!
			_RegioApp.MapLayerStateChanged += new MapLayerStateChangedHandler(Handle_RegioApp_MapLayerStateChanged);
			_RegioApp.QueryUnknownTransactionDescription += new QueryUnknownTransactionDescriptionHandler(this.Handle_RegioApp_QueryUnknownTransactionDescription);
			_RegioApp.MapContentChanged += new MapContentChangedHandler(Handle_RegioApp_MapContentChanged);
			_RegioApp.MapNorthArrowChanged += new MapNorthArrowChangedHandler(Handle_RegioApp_MapNorthArrowChanged);
			_RegioApp.MapScaleChanged += new MapScaleChangedHandler(Handle_RegioApp_MapScaleChanged);
			_RegioApp.MapViewChanged += new MapViewChangedHandler(Handle_RegioApp_MapViewChanged);
			_RegioApp.ZoomRectChanged += new ZoomRectChangedHandler(Handle_RegioApp_ZoomRectChanged);

			_RegioApp.ProgressStart += new Interfaces.ProgressHandler(Handle_RegioApp_ProgressStart);
			_RegioApp.ProgressReset += new Interfaces.ProgressHandler(Handle_RegioApp_ProgressReset);
		}

		/// <summary>
		/// MapContentChanged is attached in AttachApiListeners but is not removed here.
		/// </summary>
		private void DetachApiListeners()
		{
			_RegioApp.MapLayerStateChanged -= new MapLayerStateChangedHandler(Handle_RegioApp_MapLayerStateChanged);
			_RegioApp.QueryUnknownTransactionDescription -= new QueryUnknownTransactionDescriptionHandler(this.Handle_RegioApp_QueryUnknownTransactionDescription);
			_RegioApp.MapNorthArrowChanged -= new MapNorthArrowChangedHandler(Handle_RegioApp_MapNorthArrowChanged);
			_RegioApp.MapScaleChanged -= new MapScaleChangedHandler(Handle_RegioApp_MapScaleChanged);
			_RegioApp.MapViewChanged -= new MapViewChangedHandler(Handle_RegioApp_MapViewChanged);
			_RegioApp.ZoomRectChanged -= new ZoomRectChangedHandler(Handle_RegioApp_ZoomRectChanged);

			_RegioApp.ProgressStart -= new Interfaces.ProgressHandler(Handle_RegioApp_ProgressStart);
			_RegioApp.ProgressReset -= new Interfaces.ProgressHandler(Handle_RegioApp_ProgressReset);
		}

		/// <summary>
		/// Only the root layout name and root map index are stored. The map key is not stored
		/// because keys are regenerated, so a restore finds the map again by layout name and index.
		/// </summary>
		internal MemoryStream CreateWorkspaceData()
		{
			//workspace data can be changed for every release - as it is not part from RegioLib
			
			//store root layout name and root map index for recreation of session while session is created
			try
			{
				// Workspace blob layout: a 4-byte length, then the root layout name as UTF-16
				// bytes, then the 4-byte root map index. For the name "Map" the blob is 4 + 6 + 4
				// = 14 bytes, with a length field of 6. ReadWorkspaceData must read the fields
				// back in exactly this order.
				byte[] b = Encoding.Unicode.GetBytes(_RootLayoutName);
				int len = b.Length;
				byte[] l = BitConverter.GetBytes(len);
				MemoryStream ms = new MemoryStream();
				ms.Write(l, 0, l.Length);
				ms.Write(b, 0, b.Length);
				b = BitConverter.GetBytes(_RootMapIndex);
				ms.Write(b, 0, b.Length);
				return ms;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Reads the blob written by CreateWorkspaceData. It returns false on a null stream or on
		/// any exception; wsData is always assigned first, so callers get "" and -1 on failure.
		/// </summary>
		internal bool ReadWorkspaceData(MemoryStream ms, out WorkspaceData wsData)
		{
			wsData.RootLayoutName = "";
			wsData.MapIndex = -1;

			if (ms == null)
				return false;

			try
			{
				// The stream may still be positioned at its end after being written, so reading
				// starts again from the beginning.
				ms.Seek(0, SeekOrigin.Begin);
				byte[] b = new byte[4];
				ms.Read(b, 0, 4);

				// The length counts bytes, not characters. With UTF-16 a name of n characters has
				// a length of 2n.
				int len = BitConverter.ToInt32(b, 0);
				b = new byte[len];
				ms.Read(b, 0, b.Length);

				wsData.RootLayoutName = Encoding.Unicode.GetString(b);

				b = new byte[4];
				ms.Read(b, 0, 4);
				wsData.MapIndex = BitConverter.ToInt32(b, 0);

				//key of map is no longer used because we cannot set resource- or elementkeys, they are auto generated
				return true;
			}
			catch
			{
				return false;
			}
		}
		#endregion

		#region Private events Methods
		/// <summary>
		/// Returns true only when this plugin's string table knows the key, so the application can
		/// ask other sources for keys it does not know.
		/// </summary>
		private bool Handle_RegioApp_QueryUnknownTransactionDescription(string descriptionKey, ref string description)
		{
			//App will automatically query for any ID-Strings which are not recognized as known
			if (StringTable.Contains(descriptionKey))
			{
				description = StringTable.Get(descriptionKey);
				return true;    //We know the string identifier
			}
			return false;       //We do not know the transaction string identifier.
		}

		/// <summary>
		/// Every layer state change marks the map dirty, including changes in visibility and
		/// selection.
		/// </summary>
		private void Handle_RegioApp_MapLayerStateChanged(MapLayer.StateChangeStyle changestyle, MapLayer maplayer, MapLayer OldWorkLayer)
		{
			//Enable or Disable InsertObject only when necessary
			if(changestyle == MapLayer.StateChangeStyle.ActiveSelected)
				_GuiController.UpdateInsertObjectButtons();
			//Maps loaded while the editor session is active must be updated as well
			//map visibility changes and selecting / unselecting objects or adding objects trigger an event
			_IsMapDirty = true;
		}

		private void Handle_RegioApp_MapViewChanged(Api.Map map)
		{
			_IsMapDirty = true;
		}

		private void Handle_RegioApp_MapScaleChanged(Api.Map map)
		{
			_IsMapDirty = true;
		}

		private void Handle_RegioApp_ZoomRectChanged(Api.Map map)
		{
			_IsMapDirty = true;
		}

		private void Handle_RegioApp_MapNorthArrowChanged(Api.Map map)
		{
			_IsMapDirty = true;
		}

		private void Handle_RegioApp_MapContentChanged(Api.Map map)
		{
			_IsMapDirty = true;
		}

		private void Handle_RegioApp_ProgressStart(Progress p)
		{
			_GuiController.EnableGui(false);
		}

		private void Handle_RegioApp_ProgressReset(Progress p)
		{
			_GuiController.EnableGui(true);
		}

		private void Handle_Gui_BeforeCreateFullScreenToolbar()
		{
			_GuiController.BeforeCreateFullScreenToolbar();
		}

		private void Handle_Gui_AfterResetFullScreenToolbar()
		{
			_GuiController.AfterCreateFullScreenToolbar();
		}
		#endregion
	}
}
