/*
 * Hosts the error-checking panel of the map editor: a toolbar, an info panel showing the work
 * layer and its check state, a list of found errors and a checkable drop-down list of reference
 * layers. Init binds the control to the editor's current map and subscribes to its application
 * events, and Reset undoes that before another map is opened. At any time one error tracker is
 * followed, the one of the map's work layer, and its Added, Changed and Removed events keep the
 * error rows in step with it. Rows are read back by position as tracker indices, toolbar clicks
 * are routed by tool key, and selecting rows enables the matching tracker errors and redraws their
 * areas.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.Editor;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.EditorApi
{
    internal partial class ErrorCheckerControl : UserControl
    {
        #region Constants

        /// <summary>
        /// These keys must equal the keys given to the toolbar tools in InitializeComponent;
        /// InitStrings, UpdateButtonStates and the click and drop-down handlers all look tools up
        /// by these strings.
        /// </summary>
        private const string TOOLKEY_START_ERRORCHECK = "StartErrorCheck";
        private const string TOOLKEY_SHOW_ERROR = "ShowError";
        private const string TOOLKEY_AUTO_CORRECT = "AutoCorrect";
        private const string TOOLKEY_AUTO_CORRECTALL = "AutoCorrectAll";
        private const string TOOLKEY_REFERENCE_LAYERS = "ReferenceLayers";
        private const string TOOLKEY_OPTIONS = "Options";

        #endregion

        #region Fields

        /// <summary>
        /// Set by Init and cleared by Reset; the map application handlers are only attached while
        /// it is set.
        /// </summary>
        private Map _Map;
        /// <summary>
        /// The tracker whose Added, Changed and Removed events are hooked; it is swapped only
        /// through UpdateActiveErrorTracker and ResetActiveErrorTracker, so no earlier tracker
        /// keeps writing rows into the list.
        /// </summary>
        private IErrorTracker _ActiveErrorTracker;
        private Boolean _Initialized;

        #endregion

        #region Ctor

        /// <summary>
        /// Builds the layout, sets the tooltips and wires toolbar, list and resize events; anything
        /// that needs a map waits for Init, because none is known yet.
        /// </summary>
        public ErrorCheckerControl()
        {
            InitializeComponent();
            InitStrings();

            // register event handlers
            this.Layout += new LayoutEventHandler(Handle_ErrorCheckerControl_Layout);
            this.Resize += new EventHandler(Handle_ErrorCheckerControl_Resize);

            ultraToolbarsManager1.ShowQuickCustomizeButton = false;
            ultraToolbarsManager1.ToolClick += new ToolClickEventHandler(Handle_ultraToolbarsManager1_ToolClick);
            ultraToolbarsManager1.BeforeToolDropdown += new BeforeToolDropdownEventHandler(Handle_ultraToolbarsManager1_BeforeToolDropdown);
            ultraToolbarsManager1.AfterToolDropdown += new ToolDropdownEventHandler(Handle_ultraToolbarsManager1_AfterToolDropdown);
            ultraToolbarsManager1.AfterToolCloseup += new ToolDropdownEventHandler(Handle_ultraToolbarsManager1_AfterToolCloseup);

            // The reference-layers popup tool shows pnlDummy as its drop-down, so this size sets
            // the popup size; the reference list gets the same 250 by 100 and is moved into it
            // each time the popup opens.
            pnlDummy.Size = new Size(250, 100);

            // The reference list stays hidden and disabled until its drop-down opens, and goes
            // back to this state on close-up.
            lvReferenceLayers.Visible = false;
            lvReferenceLayers.Enabled = false;
            lvReferenceLayers.ItemCheck += new ItemCheckEventHandler(Handle_lvReferenceLayers_ItemCheck);
            lvReferenceLayers.Size = new Size(250, 100);
            // A single unlabelled column holds the layer names, 10 pixels narrower than the list:
            // 240 wide for the 250 set above.
            lvReferenceLayers.Columns.Add("");
            lvReferenceLayers.Columns[0].Width = lvReferenceLayers.Width - 10;

            lvErrors.FullRowSelect = true;
            lvErrors.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            lvErrors.MultiSelect = true;
            lvErrors.HideSelection = false;

            // Two columns, matching the two texts written per row by UpdateErrorList and the Added
            // handler: the error description and the affected objects.
            lvErrors.Columns.Add(EditorManager.StringTable.Get("ErrorCheckerControl_Column_Description"));
            lvErrors.Columns.Add(EditorManager.StringTable.Get("ErrorCheckerControl_Column_Objects"));

            // Without rows the columns are fitted to their header text only.
            lvErrors.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
            lvErrors.Columns[1].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);

            // Every selection change both updates the buttons and decides which tracker errors are
            // enabled.
            lvErrors.SelectionChanged += new EventHandler(Handle_lvErrors_SelectionChanged);
            lvErrors.DoubleClick += new EventHandler(Handle_lvErrors_DoubleClick);
            lvErrors.KeyDown += new KeyEventHandler(Handle_lvErrors_KeyDown);
        }

        #endregion

        #region Methods

        #region public

        // gets called when a new map was opened
        public void Init()
        {
            // The map is stored first because every following step reads _Map; the tracker is
            // chosen before the buttons are set, since button states read the rows it fills into
            // the list.
            _Map = EditorManager.Instance.Map;
            AttachMapListeners();
            UpdateReferenceLayersListView();
            UpdateLabelText();
            UpdateActiveErrorTracker();
            UpdateButtonStates();
            _Initialized = true;
        }

        // gets called when editor gets disposed or before a new map gets opened
        public void Reset()
        {
            // Listeners come off before _Map is cleared, since detaching reads _Map.Application;
            // the active tracker is unhooked before the session destroys all trackers.
            DetachMapListeners();
            ResetActiveErrorTracker();
            EditorManager.Instance.EditorSession.DestroyErrorTrackers();
            lvReferenceLayers.Items.Clear();
            _Map = null;
            _Initialized = false;
        }

        public Boolean Initialized
        {
            get { return _Initialized; }
        }

        public void EnableGui(Boolean enable)
        {
            this.Enabled = enable;
        }

        #endregion

        #region private

        #region Helper

        private void InitStrings()
        {
            // Tooltips come from the editor string table, while the captions are set from
            // resources in InitializeComponent.
            ultraToolbarsManager1.Tools[TOOLKEY_START_ERRORCHECK].SharedProps.ToolTipText = EditorManager.StringTable.Get("ErrorCheckerControl_ButtonToolTip_StartErrorCheck");
            ultraToolbarsManager1.Tools[TOOLKEY_SHOW_ERROR].SharedProps.ToolTipText = EditorManager.StringTable.Get("ErrorCheckerControl_ButtonToolTip_ShowError");
            ultraToolbarsManager1.Tools[TOOLKEY_AUTO_CORRECT].SharedProps.ToolTipText = EditorManager.StringTable.Get("ErrorCheckerControl_ButtonToolTip_AutoCorrect");
            ultraToolbarsManager1.Tools[TOOLKEY_AUTO_CORRECTALL].SharedProps.ToolTipText = EditorManager.StringTable.Get("ErrorCheckerControl_ButtonToolTip_AutoCorrectAll");
            ultraToolbarsManager1.Tools[TOOLKEY_REFERENCE_LAYERS].SharedProps.ToolTipText = EditorManager.StringTable.Get("ErrorCheckerControl_ButtonToolTip_ReferenceLayers");
            ultraToolbarsManager1.Tools[TOOLKEY_OPTIONS].SharedProps.ToolTipText = EditorManager.StringTable.Get("ErrorCheckerControl_ButtonToolTip_Options");
        }

        #endregion

        #region Listener attachment/detachment

        private void AttachMapListeners()
        {
            // Each Init adds these three handlers once and DetachMapListeners removes the same
            // three, so each Init needs a Reset before the next one or the handlers run twice.
            _Map.Application.MapContentChanged += new MapContentChangedHandler(Handle_Application_MapContentChanged);
            _Map.Application.MapLayerStateChanged += new MapLayerStateChangedHandler(Handle_Application_MapLayerStateChanged);
            _Map.Application.ResourceRenamed += new ResourceRenamedHandler(Handle_Application_ResourceRenamed);
        }

        private void DetachMapListeners()
        {
            // Removal works with fresh delegate objects because delegates compare equal by target
            // and method.
            _Map.Application.MapContentChanged -= new MapContentChangedHandler(Handle_Application_MapContentChanged);
            _Map.Application.MapLayerStateChanged -= new MapLayerStateChangedHandler(Handle_Application_MapLayerStateChanged);
            _Map.Application.ResourceRenamed -= new ResourceRenamedHandler(Handle_Application_ResourceRenamed);
        }

        #endregion

        #region Updates

        /// <summary>
        /// Writes the two caption labels, then the work layer's name and its check state; with no
        /// work layer both value labels are blanked.
        /// </summary>
        private void UpdateLabelText()
        {
            lblLayer.Text = EditorManager.StringTable.Get("ErrorCheckerControl_Text_Layer") + ":";
            lblState.Text = EditorManager.StringTable.Get("ErrorCheckerControl_Text_State") + ":";

            if (_Map.WorkLayer != null)
            {
                lblLayerName.Text = _Map.WorkLayer.Layer.Name;

                if (HasErrorTracker(_Map.WorkLayer))
                {
                    lblStatedescription.Text = EditorManager.StringTable.Get("ErrorCheckerControl_Text_Active");

                    if (_ActiveErrorTracker != null)
                    {
                        // A count that has reached Settings.MaximumErrorCount gets a ">=" prefix:
                        // with a maximum of 100, 100 errors read ">=100" while 99 read "99".
                        String errorCount = (_ActiveErrorTracker.Count != Settings.MaximumErrorCount) ? _ActiveErrorTracker.Count.ToString() : ">=" + _ActiveErrorTracker.Count.ToString();
                        lblStatedescription.Text += " (" + errorCount + " " + EditorManager.StringTable.Get("ErrorCheckerControl_Text_Error") + ")";
                    }
                }
                else
                    lblStatedescription.Text = EditorManager.StringTable.Get("ErrorCheckerControl_Text_NotActive");
            }
            else
            {
                lblLayerName.Text = "";
                lblStatedescription.Text = "";
            }
        }

        /// <summary>
        /// Takes the work layer's tracker, returning quietly when the lookup was cancelled (null),
        /// gives it the checked reference layers, then makes it the active tracker so its Added
        /// events reach the list while InitErrorList runs.
        /// </summary>
        private void StartErrorCheck()
        {
            if (_Map.WorkLayer != null)
            {
                IErrorTracker errorTracker = GetErrorTracker(_Map.WorkLayer);
                if (errorTracker == null)
                    return;
                errorTracker.ReferenceLayers = GetReferenceLayers();
                UpdateActiveErrorTracker();

                if (_ActiveErrorTracker != null)
                    _ActiveErrorTracker.InitErrorList(_Map.WorkLayer.Layer.IsAnySelected());
            }
        }

        /// <summary>
        /// Rebuilds every row from the active tracker in index order, so row i shows tracker entry
        /// i; with no active tracker the list is only emptied.
        /// </summary>
        private void UpdateErrorList()
        {
            lvErrors.Items.Clear();

            if (_ActiveErrorTracker != null)
            {
                for (Int32 i = 0; i < _ActiveErrorTracker.Count; i++)
                {
                    IEditorError error = _ActiveErrorTracker[i];
                    ListViewItem item = new ListViewItem(EditorManager.GetErrorDescription(error.Type));
                    item.SubItems.Add(error.ObjectDescriptions);
                    lvErrors.Items.Add(item);
                }

                // Column 0 fits its widest description when rows exist, otherwise its header text.
                if (lvErrors.Items.Count > 0)
                    lvErrors.AutoResizeColumn(0, ColumnHeaderAutoResizeStyle.ColumnContent);
                else
                    lvErrors.AutoResizeColumn(0, ColumnHeaderAutoResizeStyle.HeaderSize);

                // Column 1 always stays header-sized, so long object descriptions are not fitted.
                lvErrors.AutoResizeColumn(1, ColumnHeaderAutoResizeStyle.HeaderSize);
            }
        }

        /// <summary>
        /// Unhooks the three events before dropping the reference, then clears the rows; with no
        /// active tracker it still empties the list.
        /// </summary>
        private void ResetActiveErrorTracker()
        {
            if (_ActiveErrorTracker != null)
            {
                _ActiveErrorTracker.Added -= new ErrorTrackerChangeDelegate(Handle_ActiveErrorTracker_Added);
                _ActiveErrorTracker.Changed -= new ErrorTrackerChangeDelegate(Handle_ActiveErrorTracker_Changed);
                _ActiveErrorTracker.Removed -= new ErrorTrackerChangeDelegate(Handle_ActiveErrorTracker_Removed);
                _ActiveErrorTracker = null;
            }

            UpdateErrorList();
        }

        /// <summary>
        /// Always starts from a reset so a change of work layer never leaves the previous tracker
        /// hooked; a tracker is only fetched when HasErrorTracker reports one for the layer, else
        /// the list stays empty.
        /// </summary>
        private void UpdateActiveErrorTracker()
        {
            ResetActiveErrorTracker();

            if (_Map.WorkLayer == null)
                return;

            if (HasErrorTracker(_Map.WorkLayer))
            {
                _ActiveErrorTracker = GetErrorTracker(_Map.WorkLayer);

                if (_ActiveErrorTracker != null)
                {
                    _ActiveErrorTracker.Added += new ErrorTrackerChangeDelegate(Handle_ActiveErrorTracker_Added);
                    _ActiveErrorTracker.Changed += new ErrorTrackerChangeDelegate(Handle_ActiveErrorTracker_Changed);
                    _ActiveErrorTracker.Removed += new ErrorTrackerChangeDelegate(Handle_ActiveErrorTracker_Removed);
                }
            }

            UpdateErrorList();
        }

        /// <summary>
        /// Syncs the list with the map's layers in two passes that keep existing items, and with
        /// them their check marks, instead of rebuilding the list.
        /// </summary>
        private void UpdateReferenceLayersListView()
        {
            // remove nonexistent layers from list
            for (Int32 i = 0; i < lvReferenceLayers.Items.Count; i++)
            {
                Layer listLayer = (Layer)lvReferenceLayers.Items[i].Tag;
                Boolean mapContainsListLayer = false;
                for (Int32 j = 0; j < _Map.MapLayers.Count; j++)
                {
                    if (_Map.MapLayers[j].Layer.Equals(listLayer))
                    {
                        mapContainsListLayer = true;
                        break;
                    }
                }

                if (!mapContainsListLayer)
                {
                    // i steps back after RemoveAt because the next item slides into slot i;
                    // without it, removing items 2 and 3 in a row would skip item 3.
                    lvReferenceLayers.Items.RemoveAt(i);
                    i--;
                }
            }

            // add new maplayers to list
            for (Int32 i = 0; i < _Map.MapLayers.Count; i++)
            {
                Boolean listContainsMapLayer = false;
                for (Int32 j = 0; j < lvReferenceLayers.Items.Count; j++)
                {
                    if (lvReferenceLayers.Items[j].Tag.Equals(_Map.MapLayers[i].Layer))
                    {
                        listContainsMapLayer = true;
                        break;
                    }
                }

                if (!listContainsMapLayer)
                {
                    // New layers are appended unchecked, with their Layer in Tag; every reader of
                    // this list casts Tag back to Layer.
                    ListViewItem item = new ListViewItem(_Map.MapLayers[i].Layer.Name);
                    item.Tag = _Map.MapLayers[i].Layer;
                    lvReferenceLayers.Items.Add(item);
                }
            }

            UpdateReferenceLayerListViewSize();
        }

        /// <summary>
        /// Collects the internal layers of the checked rows in list order; with nothing checked the
        /// result is an empty array, not null.
        /// </summary>
        private ILayer[] GetReferenceLayers()
        {
            ILayer[] _ReferenceLayers = new ILayer[lvReferenceLayers.CheckedItems.Count];
            Int32 _Counter = 0;

            foreach (ListViewItem item in lvReferenceLayers.CheckedItems)
            {
                Layer layer = (Layer)item.Tag;
                _ReferenceLayers[_Counter] = layer.InternalLayer;
                _Counter++;
            }

            return _ReferenceLayers;
        }

        /// <summary>
        /// Each layer that already has a tracker is given the same array instance built from the
        /// current check marks.
        /// </summary>
        private void SetReferenceLayersToErrorTrackers()
        {
            ILayer[] _ReferenceLayers = GetReferenceLayers();

            for (Int32 i = 0; i < _Map.MapLayers.Count; i++)
            {
                if (HasErrorTracker(_Map.MapLayers[i]))
                    GetErrorTracker(_Map.MapLayers[i]).ReferenceLayers = _ReferenceLayers;
            }
        }

        private void UpdateReferenceLayerListViewSize()
        {
            // Called after each sync or rename so the names column fits the longest layer name.
            lvReferenceLayers.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        }

        /// <summary>
        /// Resource layers can neither start a check nor choose reference layers; Show Error needs
        /// a selected row, Auto Correct needs a selected error that can be corrected, and Auto
        /// Correct All needs at least one row. Options is not touched here, so it stays enabled
        /// even without a map.
        /// </summary>
        private void UpdateButtonStates()
        {
            if (_Map.WorkLayer != null)
            {
                ultraToolbarsManager1.Tools[TOOLKEY_START_ERRORCHECK].SharedProps.Enabled = _Map.WorkLayer.Layer.Type != LayerType.Resource;
                if (lvErrors.SelectedItems.Count > 0)
                {
                    ultraToolbarsManager1.Tools[TOOLKEY_SHOW_ERROR].SharedProps.Enabled = true;
                    ultraToolbarsManager1.Tools[TOOLKEY_AUTO_CORRECT].SharedProps.Enabled = CanAutoCorrectAnySelectedError();
                }
                else
                {
                    ultraToolbarsManager1.Tools[TOOLKEY_SHOW_ERROR].SharedProps.Enabled = false;
                    ultraToolbarsManager1.Tools[TOOLKEY_AUTO_CORRECT].SharedProps.Enabled = false;
                }
                ultraToolbarsManager1.Tools[TOOLKEY_AUTO_CORRECTALL].SharedProps.Enabled = (lvErrors.Items.Count > 0);
                ultraToolbarsManager1.Tools[TOOLKEY_REFERENCE_LAYERS].SharedProps.Enabled = _Map.WorkLayer.Layer.Type != LayerType.Resource;
            }
            else
            {
                ultraToolbarsManager1.Tools[TOOLKEY_START_ERRORCHECK].SharedProps.Enabled = false;
                ultraToolbarsManager1.Tools[TOOLKEY_SHOW_ERROR].SharedProps.Enabled = false;
                ultraToolbarsManager1.Tools[TOOLKEY_AUTO_CORRECT].SharedProps.Enabled = false;
                ultraToolbarsManager1.Tools[TOOLKEY_AUTO_CORRECTALL].SharedProps.Enabled = false;
                ultraToolbarsManager1.Tools[TOOLKEY_REFERENCE_LAYERS].SharedProps.Enabled = false;
            }
        }

        private Boolean CanAutoCorrectAnySelectedError()
        {
            // Selected row indices are used directly as tracker indices, so rows must match
            // tracker order; the loop returns at the first correctable error.
            IErrorTracker errorTracker = GetErrorTracker(_Map.WorkLayer);

            for (Int32 i = 0; i < lvErrors.SelectedIndices.Count; i++)
            {
                if (errorTracker[lvErrors.SelectedIndices[i]].CanAutoCorrect)
                    return true;
            }

            return false;
        }

        private void EnableSelectedErrors()
        {
            // Marks each tracker error enabled exactly when its row is selected, and collects a
            // redraw rectangle only for errors whose state flips; after 50 rectangles further
            // flips are still made but add none.
            Collection<RECTANGLE> _DirtyRect = new Collection<RECTANGLE>();
            IErrorTracker errorTracker = GetErrorTracker(_Map.WorkLayer);

            for (Int32 i = 0; i < lvErrors.Items.Count; i++)
            {
                if (errorTracker[i].Enabled != lvErrors.Items[i].Selected)
                {
                    errorTracker[i].Enabled = lvErrors.Items[i].Selected;

                    // dirty rect
                    if (_DirtyRect.Count < 50)
                    {
                        BoundingBox box = errorTracker[i].BoundingBox;
                        // The geographic corners are turned into layout coordinates: a box with
                        // West 10, North 50, East 20 and South 40 gives the points (10, 50) and
                        // (20, 40) before GeoToLayout.
                        Point topLeft = new Point(box.West, box.North);
                        Point bottomRight = new Point(box.East, box.South);
                        topLeft = _Map.GeoToLayout(topLeft);
                        bottomRight = _Map.GeoToLayout(bottomRight);
                        _DirtyRect.Add(new RECTANGLE(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y));
                    }
                }
            }

            // The layout is only refreshed when some error changed state, so a selection change
            // that flips nothing causes no redraw.
            if (_DirtyRect.Count > 0)
            {
                RECTANGLE[] dirtyRect = new RECTANGLE[_DirtyRect.Count];
                _DirtyRect.CopyTo(dirtyRect, 0);
                EditorManager.Instance.EditorForm.LayoutControl.RefreshLayout(dirtyRect);
            }
        }

        #endregion

        #region ErrorTracker handling

        private Boolean HasErrorTracker(MapLayer mapLayer)
        {
            // Trackers are kept by the session per internal layer, not per map layer.
            return EditorManager.Instance.EditorSession.HasErrorTracker(mapLayer.Layer.InternalLayer);
        }

        private IErrorTracker GetErrorTracker(MapLayer mapLayer)
        {
            try
            {
                // A cancelled transaction turns into null here, so each caller must check the
                // result; HasErrorTracker has no such guard.
                return EditorManager.Instance.EditorSession.GetErrorTracker(mapLayer.Layer.InternalLayer);
            }
            catch (TransactionCancelledException)
            {
                return null;
            }
        }

        #endregion

        #region GUI events

        private void mcStartErrorCheck()
        {
            try
            {
                // The progress hint is reset in finally, and the list, label and buttons are
                // refreshed whether the check finished, was cancelled or threw.
                GuiComponentAccessor.Instance.SetProgressHint(1);
                StartErrorCheck();
            }
            catch (TransactionCancelledException)
            {
                // do nothing
            }
            finally
            {
                GuiComponentAccessor.Instance.ResetProgressHint();

                UpdateErrorList();
                UpdateLabelText();
                UpdateButtonStates();
            }
        }

        private void mcAutoCorrect()
        {
            // Runs only with a work layer that has a tracker and at least one selected row;
            // removing the rows of corrected errors is left to the tracker's Removed event.
            if (_Map.WorkLayer != null && HasErrorTracker(_Map.WorkLayer) && lvErrors.SelectedIndices.Count > 0)
            {
                IErrorTracker errorTracker = GetErrorTracker(_Map.WorkLayer);
                // a correction removes rows, so the selected errors are taken first; one gone
                // with an earlier correction is left alone
                List<IEditorError> selected = new List<IEditorError>();
                foreach (Int32 index in lvErrors.SelectedIndices)
                    selected.Add(errorTracker[index]);
                foreach (IEditorError error in selected)
                {
                    if (error.CanAutoCorrect && System.Linq.Enumerable.Contains(errorTracker, error))
                        error.AutoCorrect();
                }
            }
        }

        private void mcAutoCorrectAll()
        {
            try
            {
                // A cancel during CorrectAll is dropped; changes to the list arrive through the
                // tracker's events.
                if (_Map.WorkLayer != null && HasErrorTracker(_Map.WorkLayer))
                    GetErrorTracker(_Map.WorkLayer).CorrectAll();
            }
            catch (TransactionCancelledException)
            {
                // do nothing
            }
        }

        private void mcShowError()
        {
            // The selection itself is not read: selecting rows has already enabled their errors,
            // which FitInEnabledErrors works on, so the selection check only prevents a call with
            // nothing chosen.
            if (_Map.WorkLayer != null && HasErrorTracker(_Map.WorkLayer) && lvErrors.SelectedIndices.Count > 0)
            {
                IErrorTracker errorTracker = GetErrorTracker(_Map.WorkLayer);
                errorTracker.FitInEnabledErrors();
            }
        }

        private void mcOptions()
        {
            // Modal options dialog, disposed once closed; nothing here reruns the check
            // afterwards.
            DialogErrorCheckerOptions dlg = new DialogErrorCheckerOptions();
            dlg.ShowDialog();
            dlg.Dispose();
        }
        #endregion

        #region Event handlers

        private void Handle_Application_MapLayerStateChanged(MapLayer.StateChangeStyle changestyle, MapLayer maplayer, MapLayer OldWorkLayer)
        {
            // Only a change of work layer matters here; the tracker is switched first because the
            // label and buttons read it.
            if (changestyle == MapLayer.StateChangeStyle.WorkLayer) // worklayer changed
            {
                UpdateActiveErrorTracker();
                UpdateLabelText();
                UpdateButtonStates();
            }
        }

        private void Handle_Application_MapContentChanged(Map map)
        {
            // Refreshes the tracker and rows, then syncs the reference list with the map's layers
            // and hands the new checked set to every existing tracker, so a removed layer stops
            // being a reference.
            UpdateActiveErrorTracker();
            UpdateLabelText();
            UpdateButtonStates();
            UpdateReferenceLayersListView();
            SetReferenceLayersToErrorTrackers();
        }

        private void Handle_Application_ResourceRenamed(String ResourceKey, String NewName)
        {
            // Only layer resources are listed as reference layers; other renamed resources are
            // ignored.
            ProjectResource resource = _Map.Project.GetResource(ResourceKey);
            if (resource is Layer)
            {
                // rename layer in list
                foreach (ListViewItem item in lvReferenceLayers.Items)
                {
                    Layer layer = (Layer)item.Tag;
                    if (layer.Equals(resource))
                    {
                        item.Text = resource.Name;
                        break;
                    }
                }

                UpdateReferenceLayerListViewSize();
                // The label is refreshed as well, since the renamed layer may be the work layer.
                UpdateLabelText();
            }
        }

        private void Handle_ActiveErrorTracker_Removed(Int32 index)
        {
            // The row at the tracker's index is removed so later rows move up with it; an index
            // outside the current rows is ignored.
            if (_ActiveErrorTracker != null && index >= 0 && index < lvErrors.Items.Count)
            {
                // remove item from listview
                lvErrors.Items.RemoveAt(index);
                UpdateLabelText();
            }
        }

        private void Handle_ActiveErrorTracker_Changed(Int32 index)
        {
            // The row text is left as it was; only the error count in the label is refreshed.
            UpdateLabelText();
        }

        private void Handle_ActiveErrorTracker_Added(Int32 index)
        {
            if (_ActiveErrorTracker != null)
            {
                // The new row is appended to the end of the list, not placed at index.
                IEditorError error = _ActiveErrorTracker[index];
                ListViewItem item = new ListViewItem(EditorManager.GetErrorDescription(error.Type));
                item.SubItems.Add(error.ObjectDescriptions);
                lvErrors.Items.Add(item);
                UpdateLabelText();
            }
        }

        private void Handle_ultraToolbarsManager1_ToolClick(object sender, ToolClickEventArgs e)
        {
            // The reference-layers tool is missing here because it is a popup tool, served by the
            // drop-down and close-up handlers.
            switch (e.Tool.Key)
            {
                case TOOLKEY_START_ERRORCHECK:
                    mcStartErrorCheck();
                    break;
                case TOOLKEY_SHOW_ERROR:
                    mcShowError();
                    break;
                case TOOLKEY_AUTO_CORRECT:
                    mcAutoCorrect();
                    break;
                case TOOLKEY_AUTO_CORRECTALL:
                    mcAutoCorrectAll();
                    break;
                case TOOLKEY_OPTIONS:
                    mcOptions();
                    break;

            }
        }

        private void Handle_ultraToolbarsManager1_BeforeToolDropdown(object sender, BeforeToolDropdownEventArgs e)
        {
            // Greys out the work layer, whose check mark the ItemCheck handler locks, so the lock
            // is visible.
            if (e.Tool.Key == TOOLKEY_REFERENCE_LAYERS
                && _Map.WorkLayer != null)
            {
                // grey out the work layer, show every other layer in normal text color
                for (Int32 i = 0; i < lvReferenceLayers.Items.Count; i++)
                {
                    Layer layer = (Layer)lvReferenceLayers.Items[i].Tag;
                    if (layer.Equals(_Map.WorkLayer.Layer))
                        lvReferenceLayers.Items[i].ForeColor = SystemColors.GrayText;
                    else
                        lvReferenceLayers.Items[i].ForeColor = SystemColors.WindowText;
                }
            }
        }

        private void Handle_ultraToolbarsManager1_AfterToolDropdown(object sender, ToolDropdownEventArgs e)
        {
            if (e.Tool.Key == TOOLKEY_REFERENCE_LAYERS)
            {
                // The list is moved into pnlDummy, the popup's container, and sized to fill it on
                // every opening.
                pnlDummy.Controls.Add(lvReferenceLayers);
                lvReferenceLayers.Location = new Point(0, 0);
                lvReferenceLayers.Size = pnlDummy.Size;
                lvReferenceLayers.Enabled = true;
                lvReferenceLayers.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
                lvReferenceLayers.Visible = true;
            }
        }

        private void Handle_ultraToolbarsManager1_AfterToolCloseup(object sender, ToolDropdownEventArgs e)
        {
            if (e.Tool.Key == TOOLKEY_REFERENCE_LAYERS)
            {
                // Check marks take effect only on close-up, when the checked set is pushed to all
                // existing trackers; ticking boxes while the popup is open changes nothing yet.
                SetReferenceLayersToErrorTrackers();
                lvReferenceLayers.Visible = false;
                lvReferenceLayers.Enabled = false;
            }
        }

        private void Handle_lvReferenceLayers_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            Layer layer = (Layer)lvReferenceLayers.Items[e.Index].Tag;
            // Setting NewValue back to CurrentValue cancels the click, so the work layer's own
            // check state cannot change while it is the work layer.
            if (_Map.WorkLayer != null && _Map.WorkLayer.Layer.Equals(layer))
                e.NewValue = e.CurrentValue;
        }

        private void Handle_lvErrors_SelectionChanged(object sender, EventArgs e)
        {
            UpdateButtonStates();
            EnableSelectedErrors();
        }

        private void Handle_lvErrors_DoubleClick(object sender, EventArgs e)
        {
            mcShowError();
        }

        private void Handle_lvErrors_KeyDown(object sender, KeyEventArgs e)
        {
            // Return works like a double-click and shows the enabled errors; Escape clears the row
            // selection.
            if (e.KeyCode == Keys.Return)
                mcShowError();
            else if (e.KeyCode == Keys.Escape)
                lvErrors.SelectedItems.Clear();
        }

        private void Handle_ErrorCheckerControl_Layout(object sender, LayoutEventArgs e)
        {
        }

        private void Handle_ErrorCheckerControl_Resize(object sender, EventArgs e)
        {
            // The error list is placed by hand below the info panel: with pnlFill 300 high and
            // pnlInfo 60 high ending at 60, the list starts at y 60 and is 240 high, as wide as
            // the control's client area.
            lvErrors.Location = new Point(0, pnlInfo.Bottom);
            lvErrors.Size = new Size(this.ClientSize.Width, pnlFill.ClientSize.Height - pnlInfo.Height);
        }

        #endregion

        #endregion

        #endregion
    }
}
