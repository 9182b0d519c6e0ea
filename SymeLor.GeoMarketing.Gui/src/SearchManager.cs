/*
 * Keeps one shared instance that drives two modeless search dialogs: one finds and replaces values
 * in a layer table control, the other finds values across a map's layers or its background
 * projects. The position of the last hit is kept in the _Last fields and passed by ref into the
 * layer and map find calls, so each Find continues from the previous hit. Reset, a map selection
 * change or a map Find with reset set clears that position. Each dialog's handlers are attached
 * when it is shown and detached before it is disposed, which happens on its Close event or when
 * another resource is activated or its resource is hidden.
 */
using System;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.RegioControls;

namespace SymeLor.GeoMarketing.Gui
{
    using FindFlags = SymeLor.GeoMarketing.Api.FindFlags;
	/// <summary>
	/// Managed die Such-Einstellungen von StringRplacer und Layer
	/// </summary>
    internal class SearchManager
    {

		private frmSearchInLayer _frmSearchInLayer;
		private frmSearchInMap _frmSearchInMap;
		private LayerDataEditorBaseControl _layerTableControl;
        private Map _Map;
        /// <summary>
        /// Object index of the last hit; -1 is the reset value, and a negative value after a search
        /// means there was no hit.
        /// </summary>
        private int _LastObjectIndex = -1;
		/// <summary>
		/// Int32.MinValue as a string is the sentinel column key; as a columnID it means no column
		/// restriction, so columnKeys is passed as null.
		/// </summary>
		private string _LastColumnKey = Int32.MinValue.ToString();
		private int _LastMapLayerIndex = -1;
		/// <summary>
		/// Background-project layer of the last background hit, passed by ref so
		/// FindInBackgroundProject can continue from it.
		/// </summary>
		private string _LastBgMatchLayer = null;
		private RegioControls.LayoutControl _LayoutControl = null;
		private frmMain _frmMain = null;

		private SearchManager()
		{
		}

		//SingletonManager wird beim 'hochfahren' der anwendung erzeugt
		private static readonly SearchManager _SingletonManager;

		/// <summary>
		/// The instance is created once, when the type is first used, and GetManager always returns
		/// that same instance.
		/// </summary>
		static SearchManager()
		{
			_SingletonManager = new SearchManager();
		}

		public static SearchManager GetManager(bool reset)
		{
            if (reset) _SingletonManager.Reset();
            return _SingletonManager;
		}

		/// <summary>
		/// Clears the bound control, the map and the hit position; any open dialog stays as it is.
		/// </summary>
		public void Reset()
		{
			_layerTableControl = null;
			_Map = null;
			_LastObjectIndex = -1;
			_LastColumnKey = Int32.MinValue.ToString();
			_LastMapLayerIndex = -1;
		}

        public void Search(LayerDataEditorBaseControl ltc, frmMain mainForm)
        {
			if (_frmSearchInLayer != null)	
			{
				// Same layer as the open dialog: only the control is rebound and the dialog
				// focused, so its handlers and search settings are kept.
				if (_frmSearchInLayer.SearchInLayer.Layer.Key == ltc.Layer.Key)
				{
					_layerTableControl = ltc;
					_frmSearchInLayer.Focus();
					return;
				}
				else
				{
					// Handlers are removed before the dialog is disposed so events from the old
					// dialog no longer reach this manager.
					detachListeners();
					_frmSearchInLayer.Dispose();
				}
			}
			_layerTableControl = ltc;
			_frmSearchInLayer = new frmSearchInLayer();
			_frmSearchInLayer.SearchInLayer.Init(_layerTableControl.Layer);
            // When the control shows a subset the dialog is told so, and Find and Replace then
            // work on ObjectKeysOfSubset.
            _frmSearchInLayer.SearchOnlyInSubset(_layerTableControl.ObjectKeysOfSubset != null);

            attachListeners();
            _frmSearchInLayer.Show(mainForm);
			_frmMain = mainForm;
        }

		/// <summary>
		/// Map, main form and layout control are stored first, because attachMapListeners
		/// subscribes through _frmMain and the map handlers compare against _Map.
		/// </summary>
		public void Search(Map map, RegioControls.LayoutControl lc, frmMain mainForm)
		{
			_Map = map;
			_frmMain = mainForm;
			_LayoutControl = lc;

			if (_frmSearchInMap != null)
			{
				// Same map key as the open dialog: it is only focused.
				if (_frmSearchInMap.SearchInMap.Map.Key == _Map.Key)
				{
					_frmSearchInMap.Focus();
					return;
				}
				else 
				{
					detachMapListeners();
					_frmSearchInMap.Dispose();
				}
			}

			_frmSearchInMap = new frmSearchInMap();
			_frmSearchInMap.SearchInMap.Init(_Map);

			attachMapListeners();
			_frmSearchInMap.Show(mainForm);
		}

		/// <summary>
		/// The layer dialog is checked first; when it exists, its focus state is returned even if a
		/// map dialog is also open.
		/// </summary>
		public bool SearchReplaceDialogHasFocus()
		{
            if (_frmSearchInLayer != null)
			{
				return _frmSearchInLayer.ContainsFocus;
			}
			if (_frmSearchInMap != null)
			{
				return _frmSearchInMap.ContainsFocus;
			}
            return false;
        }

		private void attachMapListeners()
		{
			_frmSearchInMap.SearchInMap.Find += new SymeLor.GeoMarketing.Gui.SearchInMap.MapFindEventHandler(SearchInMap_Find);
			_frmSearchInMap.SearchInMap.Close +=new EventHandler(SearchInMap_Close);
			_frmMain.MapControl.SelectionChanged +=new CommonEventHandler(MapControl_SelectionChanged);
			GuiComponentAccessor.Instance.ResourceVisibleChanged += new SymeLor.GeoMarketing.Gui.GuiComponentAccessor.ResourceVisibleChangedHandler(Handle_GuiComponentAccessor_ResourceVisibleChanged_Map);
			GuiComponentAccessor.Instance.ResourceActivated += new GuiComponentAccessor.ResourceActivatedHandler(Handle_GuiComponentAccessor_ResourceActivated_Map);
		}

		private void Handle_GuiComponentAccessor_ResourceVisibleChanged_Map(ProjectResource resource, bool IsVisible)
		{
			// The dialog closes when any other resource changes visibility or when the map's own
			// layout is hidden; only the layout becoming visible keeps it open.
			if (resource != _Map.Layout || (resource == _Map.Layout && !IsVisible))
			{
				detachMapListeners();
				_frmSearchInMap.Dispose();
				_frmSearchInMap = null;
			}
		}

		private void MapControl_SelectionChanged(params object[] args)
		{
			// A new selection invalidates the hit position, so the next map search starts without
			// a previous hit.
			_LastMapLayerIndex = -1;
			_LastObjectIndex = -1;
			_LastColumnKey = Int32.MinValue.ToString();
		}

		private void detachMapListeners()
		{
			// Each group is removed only when the object it was attached through is set; removing
			// with a new delegate works because delegates with the same target and method compare
			// equal.
			if (_frmSearchInMap != null)
			{
				_frmSearchInMap.SearchInMap.Close -= new EventHandler(SearchInMap_Close);
				_frmSearchInMap.SearchInMap.Find -= new SymeLor.GeoMarketing.Gui.SearchInMap.MapFindEventHandler(SearchInMap_Find);
			}
			if (_frmMain != null)
			{
				_frmMain.MapControl.SelectionChanged -= new CommonEventHandler(MapControl_SelectionChanged);
			}

			if (_Map != null)
			{
				GuiComponentAccessor.Instance.ResourceVisibleChanged -= new SymeLor.GeoMarketing.Gui.GuiComponentAccessor.ResourceVisibleChangedHandler(Handle_GuiComponentAccessor_ResourceVisibleChanged_Map);
				GuiComponentAccessor.Instance.ResourceActivated -= new GuiComponentAccessor.ResourceActivatedHandler(Handle_GuiComponentAccessor_ResourceActivated_Map);
			}
		}

		private void SearchInMap_Close(object sender, EventArgs e)
		{
			detachMapListeners();
			_frmSearchInMap.Dispose();
			_frmSearchInMap = null;
		}

		/// <summary>
		/// Maps mapLayerIndex and columnID to the arguments of FindValueEx, runs it with a progress
		/// display and returns the string it gives or a status message.
		/// </summary>
		private string SearchInMap_Find(string value, int mapLayerIndex, string columnID, FindFlags findFlags, bool reset)
		{
			bool cancelled = false;
			string LastColumnKey = "";

			// reset clears the whole position, including the background-project layer, so this
			// search starts without a previous hit.
			if (reset)
			{
				_LastMapLayerIndex = -1;
				_LastObjectIndex = -1;
				_LastColumnKey = Int32.MinValue.ToString();
				_LastBgMatchLayer = null;
			}

			string rv = "";

			// -3 selects the background projects, which are searched by FindInBackgroundProject
			// with their own position fields.
			if (mapLayerIndex == -3) //Hintergrundprojekte
			{
				rv = FindInBackgroundProject(value, findFlags);
				return rv;
			}

			//Layerindizes
			int[] layerIndices = null;
			// A non-negative index searches that one map layer, -1 passes null, and -2 passes the
			// positions of the layers selected in the main map control.
			if (mapLayerIndex > -1)
			{
				layerIndices = new int[] { mapLayerIndex };
			}
			else if (mapLayerIndex == -1)
			{
				layerIndices = null;
			}
			else if (mapLayerIndex == -2)//-2:alle ausgewählten Layer
			{
				MapLayer[] mapLayers = _frmMain.MapControl.SelectedMapLayers;

				layerIndices = new int[mapLayers.Length];

				for (int i = 0; i < mapLayers.Length; i++)
				{
					layerIndices[i] = mapLayers[i].Position;
				}
			}

			//Spaltenindizes
			string[] columnKeys = null;
			// The sentinel key passes null; any other value restricts the search to that one
			// column.
			if (columnID != Int32.MinValue.ToString()) columnKeys = new string[] { columnID };

			_frmSearchInMap.Cursor = Cursors.WaitCursor;

			try
			{
				//Progressanzeige zuschalten
				_frmSearchInMap.AttachProgress();

				// The column position is local and starts at the sentinel on every call, so only
				// the map layer and object index carry over between map searches.
				LastColumnKey = Int32.MinValue.ToString();

				rv = _Map.FindValueEx(value, layerIndices, columnKeys, findFlags, ref _LastMapLayerIndex, ref _LastObjectIndex, ref LastColumnKey);
				if (_LastMapLayerIndex > -1) 
				{
					// The hit indices are saved and restored around the WorkLayer assignment, so a
					// reset during it, as MapControl_SelectionChanged does, cannot lose the
					// position the next search continues from.
					int i1 = _LastMapLayerIndex; int i2 = _LastObjectIndex;
					_Map.WorkLayer = _Map.MapLayers[_LastMapLayerIndex];
					_LastMapLayerIndex = i1; _LastObjectIndex = i2;
				}
			}
			catch (TransactionCancelledException)
			{
				// A cancelled search is not treated as an error; it only selects the message
				// below.
				cancelled = true;
			}
			
			finally
			{
				//Progressanzeige abhängen
				_frmSearchInMap.DetachProgress();
				// The finally removes the progress display and restores the cursor whether the
				// search ended, was cancelled or threw.
				_frmSearchInMap.Cursor = Cursors.Default;
			}

			//Fokus wieder auf den SearchInMap setzen, der aufgrund der Progressanzeige verloren geht
			_frmSearchInMap.Focus();

			// A negative object index means no hit: the result becomes the cancelled or
			// no-more-hits message, and the layer index is cleared so the next call starts over.
			if (_LastObjectIndex < 0)
			{
				if (cancelled) rv = GuiManager.StringTable.Get("SearchInLayer_Cancelled");
				else rv = GuiManager.StringTable.Get("SearchInLayer_NoMoreHits");

				_LastMapLayerIndex = -1;
			}

			return rv;
		}

		/// <summary>
		/// Searches the map's background projects from _LastBgMatchLayer, _LastObjectIndex and
		/// _LastColumnKey, which the call updates by ref; a cancellation is not caught here and
		/// passes on after the finally re-enables the dialog.
		/// </summary>
		private string FindInBackgroundProject(string value, FindFlags findFlags)
		{
			_frmSearchInMap.Cursor = Cursors.WaitCursor;
			string rv = "";
			try
			{
				//Rechtes Formular deaktivieren, damit während der Suche im Hintergrundprojekt nicht zum linken Fenster gewechselt werden kann
				_frmSearchInMap.Enabled = false;
				rv = _Map.FindInBackgroundMaps(value, findFlags, ref _LastBgMatchLayer, ref _LastObjectIndex, ref _LastColumnKey);
			}
			finally
			{
				_frmSearchInMap.Enabled = true;
				_frmSearchInMap.Cursor = Cursors.Default;
			}

			//Fokus wieder auf den SearchInMap setzen, der aufgrund der Progressanzeige oder des deaktivierens verloren geht
			_frmSearchInMap.Focus();

			// No hit returns the no-more-hits message; this path has no cancelled message.
			if (_LastObjectIndex < 0)
			{
				rv = GuiManager.StringTable.Get("SearchInLayer_NoMoreHits");
				_LastMapLayerIndex = -1;
			}

			return rv;
		}

		#region Private-Methodes
		
		/// <summary>
		/// Besides the dialog events, the control's active cell and the global resource events are
		/// watched, so the hit position follows the active cell and the dialog closes when its
		/// layer is no longer current.
		/// </summary>
		private void attachListeners()
		{
			_frmSearchInLayer.SearchInLayer.Close += new EventHandler(SearchInLayer_Close);
			_frmSearchInLayer.SearchInLayer.Find += new SearchInLayer.FindEventHandler(SearchInLayer_Find);
			_frmSearchInLayer.SearchInLayer.Replace += new SearchInLayer.ReplaceEventHandler(SearchInLayer_Replace);
			_frmSearchInLayer.SearchInLayer.ReplaceGlobally += new SearchInLayer.ReplaceGloballyEventHandler(SearchInLayer_ReplaceGlobally);
			_layerTableControl.ActiveCellChanged += new LayerDataEditorBaseControl.ActiveCellChangedHandler(_LayerTableControl_ActiveCellChanged);

			GuiComponentAccessor.Instance.ResourceVisibleChanged += new SymeLor.GeoMarketing.Gui.GuiComponentAccessor.ResourceVisibleChangedHandler(Handle_GuiComponentAccessor_ResourceVisibleChanged);
			GuiComponentAccessor.Instance.ResourceActivated += new GuiComponentAccessor.ResourceActivatedHandler(Handle_GuiComponentAccessor_ResourceActivated);
        }

		private void Handle_GuiComponentAccessor_ResourceActivated(ProjectResource resource)
		{
			// Activating any resource other than the searched layer closes the layer dialog.
			if (resource != _layerTableControl.Layer)
			{
				detachListeners();
				_frmSearchInLayer.Dispose();
				_frmSearchInLayer = null;
			}
		}

		private void Handle_GuiComponentAccessor_ResourceVisibleChanged(ProjectResource resource, bool IsVisible)
        {
			// Any other resource changing visibility, or the searched layer itself being hidden,
			// closes the dialog.
			if (resource != _layerTableControl.Layer || (resource == _layerTableControl.Layer && !IsVisible))
            {
				detachListeners();
				_frmSearchInLayer.Dispose();
                _frmSearchInLayer = null;
            }
        }

		private void Handle_GuiComponentAccessor_ResourceActivated_Map(ProjectResource resource)
		{
			// A null resource closes the map dialog, as does any resource other than the map's
			// layout.
			if (resource == null || resource != _Map.Layout)
			{
				detachMapListeners();
				_frmSearchInMap.Dispose();
				_frmSearchInMap = null;
			}
		}

		private void _LayerTableControl_ActiveCellChanged(int ActiveRow, int ActiveCol)
		{
			// Moving the active cell makes it the current hit, so the next Find or Replace starts
			// from that row and column; the column index is turned into its key.
			_LastObjectIndex = ActiveRow;
			_LastColumnKey = _layerTableControl.Layer.Columns[ActiveCol].Key;
		}

        private void detachListeners()
        {
			if (_frmSearchInLayer != null)
			{
				_frmSearchInLayer.SearchInLayer.Close -= new EventHandler(SearchInLayer_Close);
				_frmSearchInLayer.SearchInLayer.Find -= new SearchInLayer.FindEventHandler(SearchInLayer_Find);
				_frmSearchInLayer.SearchInLayer.Replace -= new SearchInLayer.ReplaceEventHandler(SearchInLayer_Replace);
				_frmSearchInLayer.SearchInLayer.ReplaceGlobally -= new SearchInLayer.ReplaceGloballyEventHandler(SearchInLayer_ReplaceGlobally);
			}
            // ActiveCellChanged and the global resource handlers are removed only when a control
            // is bound.
            if (_layerTableControl != null)
            {
                _layerTableControl.ActiveCellChanged -= new LayerDataEditorBaseControl.ActiveCellChangedHandler(_LayerTableControl_ActiveCellChanged);
				GuiComponentAccessor.Instance.ResourceActivated -= new SymeLor.GeoMarketing.Gui.GuiComponentAccessor.ResourceActivatedHandler(Handle_GuiComponentAccessor_ResourceActivated);
                GuiComponentAccessor.Instance.ResourceVisibleChanged -= new SymeLor.GeoMarketing.Gui.GuiComponentAccessor.ResourceVisibleChangedHandler(Handle_GuiComponentAccessor_ResourceVisibleChanged);
            }
        }

		/// <summary>
		/// Replaces every match at once; with a subset, only the objects in ObjectKeysOfSubset are
		/// changed.
		/// </summary>
		private void SearchInLayer_ReplaceGlobally(string value, string replacement, string columnID, FindFlags findFlags)
		{
			
            string[] columnKeys = null;
            // UseSelectedColumnsKey takes the keys of the columns selected in the control, the
            // sentinel key gives null, and any other value is a single column key.
            if (columnID == SearchInLayer.UseSelectedColumnsKey)
            {
                int[] indices = _layerTableControl.GetSelectedColumnIndices();
                columnKeys = new string[indices.Length];
                for (int i = 0; i < indices.Length; i++) columnKeys[i] = _layerTableControl.Layer.Columns[indices[i]].Key;
            }
			else if (columnID == Int32.MinValue.ToString()) columnKeys = null;
			else columnKeys = new string[] { columnID };

            _frmSearchInLayer.Cursor = Cursors.WaitCursor;
			int numStringsReplaced = 0;
            try
            {
                if (_layerTableControl.ObjectKeysOfSubset == null)
                {
                    numStringsReplaced = _layerTableControl.Layer.ReplaceGlobally(value, replacement, columnKeys, findFlags);
                }
                else
                {
                    numStringsReplaced = _layerTableControl.Layer.ReplaceGlobally(value, replacement, columnKeys, _layerTableControl.ObjectKeysOfSubset, findFlags);
                }
            }
            finally
            {
                // A failure while restoring the cursor is swallowed so it cannot replace an
                // exception thrown by ReplaceGlobally.
                try
                {
                    _frmSearchInLayer.Cursor = Cursors.Default;
                }
                catch { }
            }
			// A count of 0 shows no message, 1 the singular text, and for example 5 the plural
			// text with the count.
			if (numStringsReplaced > 1) GuiMessages.ShowMessage(GuiManager.StringTable.Get("SearchInLayer_StringsReplaced", numStringsReplaced));
			else if (numStringsReplaced == 1) GuiMessages.ShowMessage(GuiManager.StringTable.Get("SearchInLayer_OneStringReplaced"));
		}

		/// <summary>
		/// Replaces only at the current hit given by _LastObjectIndex and _LastColumnKey, then
		/// searches for the next hit with the same value and columns.
		/// </summary>
		private void SearchInLayer_Replace(string value, string replacement, string columnID, FindFlags findFlags)
		{
			_frmSearchInLayer.Cursor = Cursors.WaitCursor;

			try
			{
				Column c = _layerTableControl.Layer.Columns[_LastColumnKey];
				// An unknown key, an input-locked column or a calculated column is refused with a
				// message; the finally still restores the cursor after this return.
				if (c == null || c.IsInputLocked || c.CalculationMode != ColumnCalculationMode.None)
				{
					GuiMessages.ShowMessage(GuiManager.StringTable.Get("NoReplaceOnLockedColumn"));
					return;
				}

                int[] objectKeys = _layerTableControl.ObjectKeysOfSubset;
                // In subset mode the hit index is a position in ObjectKeysOfSubset, so it is
                // mapped through the object key to the layer's object index; for example, position
                // 2 with keys {10, 40, 70} gives the index of the object with key 70.
                int objectIndex = (objectKeys == null) ? _LastObjectIndex : _layerTableControl.Layer.GetObjectIndex(objectKeys[_LastObjectIndex]);

				// Value change allowed check
				if (GuiTools.CheckIfValueChangeIsAllowed(_layerTableControl.Layer, objectIndex, c.Index, replacement, true))
				{
				    _layerTableControl.Layer.Replace(value, replacement, _LastColumnKey, objectIndex, findFlags);
				    if (objectKeys == null) _LastObjectIndex = objectIndex;
				}

                SearchInLayer_Find(value, columnID, findFlags);
			}
			catch (FormatException fex)
			{
				GuiMessages.ShowMessage(fex.Message);
			}
			finally
			{
				_frmSearchInLayer.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Runs the layer search from the current hit; FindValue updates _LastObjectIndex and
		/// _LastColumnKey by ref, restricted to ObjectKeysOfSubset when the control shows a subset.
		/// </summary>
		private void SearchInLayer_Find(string value, string columnID, FindFlags findFlags)
		{
            string[] columnKeys = null;
            bool cancelled = false;
            if (columnID == SearchInLayer.UseSelectedColumnsKey)
            {
                int[] indices = _layerTableControl.GetSelectedColumnIndices();
                columnKeys = new string[indices.Length];
                for (int i = 0; i < indices.Length; i++) columnKeys[i] = _layerTableControl.Layer.Columns[indices[i]].Key;
            }
			else if (columnID == Int32.MinValue.ToString()) columnKeys = null;
			else columnKeys = new string[] { columnID };

			//Mauszeiger zum Warteicon machen
			_frmSearchInLayer.Cursor = Cursors.WaitCursor;

			try
			{
				//Progressanzeige zuschalten
				_frmSearchInLayer.AttachProgress();

                if (_layerTableControl.ObjectKeysOfSubset == null)
                {
                    _layerTableControl.Layer.FindValue(value, columnKeys, findFlags, ref _LastObjectIndex, ref _LastColumnKey);
                }
                else
                {
                    _layerTableControl.Layer.FindValue(value, columnKeys, _layerTableControl.ObjectKeysOfSubset, findFlags, ref _LastObjectIndex, ref _LastColumnKey);
                }

				//Progressanzeige abhängen
				_frmSearchInLayer.DetachProgress();
			}
			catch (TransactionCancelledException)
			{
				//Progressanzeige abhängen
				_frmSearchInLayer.DetachProgress();
				// Progress is detached in both the try and the catch, so it is removed on success
				// and on cancellation.
				cancelled = true;
			}
			finally
			{
				_frmSearchInLayer.Cursor = Cursors.Default;
			}
		
			// A hit activates its cell, turning the column key back into an index; with no hit, a
			// cancelled search stays silent and otherwise the no-more-hits message is shown.
			if (_LastObjectIndex >= 0) 
				_layerTableControl.ActivateCell(_LastObjectIndex, _layerTableControl.Layer.Columns[_LastColumnKey].Index);
            else 
            {
                if (!cancelled)
                {
                    GuiMessages.ShowMessage(GuiManager.StringTable.Get("SearchInLayer_NoMoreHits"));
                }
            }
		}

		/// <summary>
		/// Closing drops the dialog entirely, so the next Search creates a new one.
		/// </summary>
		private void SearchInLayer_Close(object sender, EventArgs e)
		{
			detachListeners();
			_frmSearchInLayer.Dispose();
			_frmSearchInLayer = null;
        }

		#endregion

	}
}
