/*
 * Hosts the info browser pane: a toolbar above a split container whose left panel holds a
 * navigation control and whose right panel holds a layer-selections container, with this class
 * passing activated selections and commands between the two. A toolbar click on an info tool sets
 * ClickType, and the layout mouse events raised by GuiComponentAccessor then send each press to
 * one of the GetInfo* query methods. Those methods collect object keys from the active map or the
 * router and hand them to showInBrowser, which sends them either to an attached
 * IInfoBrowserResultDisplay or to the selections container. The constructor builds the UI and
 * captions, and Initialize must then run once to subscribe to application events, link both child
 * controls to this host and load the mode cursors. _ClickType, _CurrentLayoutControl and the
 * _LayoutClickTypeChangedHandlerActive guard are the state shared by the toolbar, mouse and event
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Shared;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Routing;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using GeoLengthUnit = SymeLor.GeoMarketing.Api.GeoLengthUnit;
using SG = SymeLor.GeoMarketing.Shared.Tools;
namespace SymeLor.GeoMarketing.Gui;

/// <summary>
/// Every toolbar caption, enabled flag and checked state is reached by string key through
/// ultraToolbarsManager1.Tools, so the keys used here must match the tool keys created in
/// InitializeComponent.
/// </summary>
internal class InfoBrowserControl : UserControl
{
	private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ultraToolbarsManager1;

	private Panel InfoBrowser_Fill_Panel;

	private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _InfoBrowser_Toolbars_Dock_Area_Top;

	private IContainer components;

	private const string RIGHT_DOCK_AREA_PANE_KEY = "RightDockAreaPaneKey";

	private const string LEFT_DOCK_AREA_PANE_KEY = "LeftDockAreaPaneKey";

	private const string DISPLAY_LAYERS_CONTROL_PANE_KEY = "DisplayLayersControlPaneKey";

	/// <summary>
	/// The active info tool. None means layout mouse events are not intercepted; any other value
	/// makes the mouse handlers cancel the layout's own handling and run the matching query.
	/// </summary>
	private InfoBrowserClickType _ClickType;

	private Cursor _CursorGetInfo;

	private Cursor _CursorGetInfoByCircle;

	private Cursor _CursorGetInfoByPolygon;

	private Cursor _CursorGetInfoInDriveDistance;

	private Cursor _CursorGetInfoInDriveTime;

	/// <summary>
	/// The layout control last resolved by the mouse move or mouse down handlers. The query
	/// methods, the tracking callbacks and the click-type resets all act on this control, so it
	/// must be set before any of them run.
	/// </summary>
	private LayoutControl _CurrentLayoutControl;

	/// <summary>
	/// Right-hand panel content; it displays query results and holds per-layer selections.
	/// </summary>
	private IB_LayerSelectionsContainerControl _layerSelectionsContainerControl;

	/// <summary>
	/// Left-hand panel content; it supplies the checked map layers used as query targets, and its
	/// activated selection is the one GetActivatedSelection returns to this host.
	/// </summary>
	private IB_NavigationControl _navigationControl;

	private SplitContainer splitContainer1;

	/// <summary>
	/// The info tool that was active when a right or middle button went down; the mouse up handler
	/// restores it.
	/// </summary>
	private InfoBrowserClickType _ClickTypeOnMouseDown;

	/// <summary>
	/// Set on a right or middle press so that the next mouse up restores _ClickTypeOnMouseDown and
	/// puts the layout back into click type None.
	/// </summary>
	private bool _ResetClickTypeWhenMouseUp;

	/// <summary>
	/// Cleared while this class changes the layout control's ClickType itself, so that
	/// Handle_GuiComponentAccessor_LayoutClickTypeChanged does not treat that change as the user
	/// leaving info mode and reset _ClickType to None.
	/// </summary>
	private bool _LayoutClickTypeChangedHandlerActive = true;

	/// <summary>
	/// When set, this display supplies the layers to query and receives results while it is the
	/// active MDI child, and the info browser is not made visible after a query.
	/// </summary>
	private IInfoBrowserResultDisplay _resultDisplay;

	/// <summary>
	/// Builds the pane; Initialize must still be called before the mouse handlers can show cursors
	/// or the child controls can call back into this host.
	/// </summary>
	public InfoBrowserControl()
	{
		InitializeComponent();
		((ToolbarsManagerBase)ultraToolbarsManager1).Style = GuiConstants.ContextMenuStyle;
		// The two child controls fill their split panels; with FixedPanel set to Panel1, the
		// navigation side keeps its width when the pane is resized and the selections side takes
		// up the change.
		_layerSelectionsContainerControl = new IB_LayerSelectionsContainerControl();
		((Control)_layerSelectionsContainerControl).Dock = DockStyle.Fill;
		_navigationControl = new IB_NavigationControl();
		((Control)_navigationControl).Dock = DockStyle.Fill;
		((Control)splitContainer1.Panel1).Controls.Add((Control)_navigationControl);
		((Control)splitContainer1.Panel2).Controls.Add((Control)_layerSelectionsContainerControl);
		((SplitContainer)splitContainer1).FixedPanel = FixedPanel.Panel1;
		// Sets the initial tool enablement from whatever selection the navigation control reports
		// as activated; with none, every tool is disabled.
		UpdateButtonStates();
		// InitStrings fills the parameterised info captions with an empty argument, and
		// UpdateInfoToolStrings then replaces them with the current values; swapping these two
		// calls would leave the captions without values.
		InitStrings();
		UpdateInfoToolStrings();
		// Without a router the two drive tools are hidden from the Infos menu; the tool-click
		// handler and both drive queries also check IsRouterPresent, so the modes cannot be
		// entered by another path.
		if (!GuiManager.RegioApplication.IsRouterPresent)
		{
			PopupMenuTool infosMenu = (PopupMenuTool)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["Infos"];
			((ToolsCollectionBase)infosMenu.Tools)["InfosInsideDriveDistance"].SharedProps.Visible = false;
			((ToolsCollectionBase)infosMenu.Tools)["InfosInsideDriveTime"].SharedProps.Visible = false;
		}
	}

	/// <summary>
	/// Call once per instance. Each call adds another subscription for every handler, so a second
	/// call would run each handler twice per event.
	/// </summary>
	public void Initialize()
	{
		GuiManager.RegioApplication.MapContentChanged += Handle_RegioApplication_MapContentChanged;
		GuiManager.RegioApplication.ResourceClosing += Handle_RegioApplication_ResourceClosing;
		GuiManager.RegioApplication.LayoutElementsDeleting += Handle_RegioApplication_LayoutElementsDeleting;
		GuiComponentAccessor.Instance.ActiveMapChanged += Handle_GuiComponentAccessor_ActiveMapChanged;
		GuiComponentAccessor.Instance.ResourceActivated += Handle_GuiComponentAccessor_ResourceActivated;
		GuiComponentAccessor.Instance.LayoutClickTypeChanged += Handle_GuiComponentAccessor_LayoutClickTypeChanged;
		GuiComponentAccessor.Instance.LayoutMouseMove += Handle_GuiComponentAccessor_LayoutMouseMove;
		GuiComponentAccessor.Instance.LayoutMouseDown += Handle_GuiComponentAccessor_LayoutMouseDown;
		GuiComponentAccessor.Instance.LayoutMouseUp += Handle_GuiComponentAccessor_LayoutMouseUp;
		GuiComponentAccessor.Instance.AfterCloseDockableComponent += Handle_GuiComponentAccessor_AfterCloseDockableComponent;
		GuiComponentAccessor.Instance.RegioToolClick += Handle_GuiComponentAccessor_RegioToolClick;
		GuiManager.RegioApplication.SettingChanged += Handle_RegioApplication_SettingChanged;
		// Both child controls receive this host so they can call back into it, for example
		// ActivateSelection and GetActivatedSelection.
		_layerSelectionsContainerControl.Initialize(this);
		_navigationControl.Initialize(this);
		// The cursors are created here rather than in the constructor; until Initialize has run,
		// the cursor fields are null.
		CreateCursors();
	}

	public InfoBrowserClickType ClickType
	{
		get
		{
			return _ClickType;
		}
		set
		{
			_ClickType = value;
		}
	}

	/// <summary>
	/// Looks up a localised string by key, with args substituted by the shared string table;
	/// InitStrings uses it for every toolbar caption.
	/// </summary>
	public static string GetString(string key, params object[] args)
	{
		return GuiManager.StringTable.Get(key, args);
	}

	/// <summary>
	/// Adding or removing a selection changes the visible selection count, which controls the
	/// Arrange tools, so button states are recomputed afterwards.
	/// </summary>
	public void AddSelection(IB_LayerSelection ls)
	{
		_layerSelectionsContainerControl.AddSelection(ls);
		UpdateButtonStates();
	}

	public void RemoveSelection(IB_LayerSelection ls, bool resetInactiveSelection)
	{
		_layerSelectionsContainerControl.RemoveSelection(ls, resetInactiveSelection);
		UpdateButtonStates();
	}

	public void Arrange()
	{
		_layerSelectionsContainerControl.Arrange();
	}

	/// <summary>
	/// Returns the activated selection held by the control opposite the caller. Calls from the
	/// selections container or from this host get the navigation control's selection, calls from
	/// the navigation control get the container's, and any other sender gets null. Internally this
	/// host therefore treats the navigation control's selection as the current one.
	/// </summary>
	public IB_LayerSelection GetActivatedSelection(Control sender)
	{
		if (sender is IB_LayerSelectionsContainerControl || sender is InfoBrowserControl)
		{
			return _navigationControl.ActivatedSelection;
		}
		if (sender is IB_NavigationControl)
		{
			return _layerSelectionsContainerControl.ActivatedSelection;
		}
		return null;
	}

	/// <summary>
	/// Copies a selection that was activated in one child control into the other, keeping both
	/// panels in step; any other sender type only triggers a button-state refresh.
	/// </summary>
	public void ActivateSelection(Control sender, IB_LayerSelection ls)
	{
		if (sender is IB_NavigationControl)
		{
			_layerSelectionsContainerControl.ActivatedSelection = ls;
		}
		else if (sender is IB_LayerSelectionsContainerControl)
		{
			_navigationControl.ActivatedSelection = ls;
		}
		UpdateButtonStates();
	}

	public Collection<IB_LayerSelection> GetCheckedSelections()
	{
		return _navigationControl.GetCheckedSelections();
	}

	public Collection<IB_LayerSelection> GetInactiveSelections()
	{
		return _navigationControl.GetInactiveSelections();
	}

	public IB_LayerSelection GetOrCreateActiveLayerSelection(Layer layer)
	{
		return _layerSelectionsContainerControl.GetOrCreateActiveLayerSelection(layer);
	}

	public IB_LayerSelection CreateInactiveLayerSelection(IB_LayerSelection lsDefault)
	{
		return _layerSelectionsContainerControl.CreateInactiveLayerSelection(lsDefault);
	}

	public Collection<Column> GetCheckedColumns(IB_LayerSelection ls)
	{
		return _navigationControl.GetCheckedColumns(ls);
	}

	public void ColumnVisibilityChanged(IB_LayerSelection ls, Column column, bool visible)
	{
		_layerSelectionsContainerControl.ColumnVisibilityChanged(ls, column, visible);
	}

	public void LoadFromBinary(MemoryStream ms)
	{
		_navigationControl.LoadFromBinary(ms);
	}

	public void SaveToBinary(MemoryStream ms)
	{
		_navigationControl.SaveToBinary(ms);
	}

	public bool IsNodeInEditMode => _navigationControl.IsNodeInEditMode;

	public IB_LayerSelection LoadSelection(string fileName)
	{
		return _layerSelectionsContainerControl.LoadSelection(fileName);
	}

	public void SaveSelection(IB_LayerSelection ls, string fileName)
	{
		_layerSelectionsContainerControl.SaveSelection(ls, fileName);
	}

	public Collection<IB_LayerSelection> LoadStoredSelectionsFromProject()
	{
		return _layerSelectionsContainerControl.LoadStoredSelectionsFromProject();
	}

	public void SaveStoredSelectionsToProject()
	{
		_layerSelectionsContainerControl.SaveStoredSelectionsToProject();
	}

	/// <summary>
	/// Opens the condition-selection dialog for one layer, optionally selects the matching objects
	/// on the map, and shows them in the browser or in the attached result display. The layer comes
	/// from the active work layer or layer table when useActiveLayer is true, and from the
	/// activated selection otherwise.
	/// </summary>
	public void ShowSelectionDialog(bool useActiveLayer)
	{
		// When the browser is hidden, the navigation control's checked list is reset before the
		// dialog opens, so a reopened browser does not keep earlier checks.
		if (!GuiManager.Instance.IsInfoBrowserVisible)
		{
			_navigationControl.ResetCheckedList();
		}
		Layer layer = null;
		if (useActiveLayer)
		{
			if (GuiComponentAccessor.Instance.ActivatedWorkLayer != null)
			{
				layer = GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer;
			}
			else if (GuiComponentAccessor.Instance.ActivatedLayerTable != null)
			{
				layer = GuiComponentAccessor.Instance.ActivatedLayerTable;
			}
		}
		else
		{
			IB_LayerSelection activatedSelection = GetActivatedSelection(this);
			if (activatedSelection != null)
			{
				layer = activatedSelection.Layer;
			}
		}
		// With no layer to query, the method returns without showing a dialog.
		if (layer == null)
		{
			return;
		}
		frmSelection selectionDialog = new frmSelection(layer);
		((Form)selectionDialog).StartPosition = FormStartPosition.CenterParent;
		// Earlier settings are stored per layer key; they are applied to the dialog only when they
		// hold conditions, otherwise it opens empty.
		SelectionSettings selectionSettings = DialogManager.Instance.GetSelectionSettings(((ProjectResource)layer).Key);
		if (selectionSettings.Conditions != null)
		{
			selectionDialog.InitializeDialog(selectionSettings);
		}
		if (((Form)selectionDialog).ShowDialog((IWin32Window)GuiComponentAccessor.Instance.MdiParent) == DialogResult.OK)
		{
			selectionSettings = selectionDialog.GetSelectionSettings();
			// When SelectObjects is set, the layer's map selection is replaced by the dialog's
			// result, and the first of those objects in layer order is brought into view.
			if (selectionSettings.SelectObjects)
			{
				// Starts at int.MaxValue so the first Math.Min takes the first real index; for
				// objects at indices 7, 3 and 12 the result is 3. If nothing is selected it stays
				// at MaxValue, but the Length check below then skips the bring-into-view call.
				int smallestObjectIndex = int.MaxValue;
				// The selection changes are bracketed by BeginSelection and EndSelection, and
				// SelectAll(false) first clears the previous selection so only the dialog's
				// objects remain selected.
				layer.BeginSelection();
				layer.SelectAll(false);
				for (int i = 0; i < selectionDialog.SelectedObjects.Length; i++)
				{
					layer.SelectObjectByKey(selectionDialog.SelectedObjects[i], true);
					smallestObjectIndex = Math.Min(smallestObjectIndex, layer.GetObjectIndex(selectionDialog.SelectedObjects[i]));
				}
				layer.EndSelection();
				if (GuiComponentAccessor.Instance.ActivatedMap != null)
				{
					Map activatedMap = GuiComponentAccessor.Instance.ActivatedMap;
					// When the active map's work layer is missing or belongs to another layer, the
					// first visible map layer of the queried layer (matched by key) becomes the
					// work layer; if none is visible the work layer stays unchanged.
					if (activatedMap.WorkLayer == null || (activatedMap.WorkLayer != null && ((ProjectResource)activatedMap.WorkLayer.Layer).Key != ((ProjectResource)layer).Key))
					{
						for (int j = 0; j < activatedMap.MapLayers.Count; j++)
						{
							if (((ProjectResource)activatedMap.MapLayers[j].Layer).Key == ((ProjectResource)layer).Key && ((MapElement)activatedMap.MapLayers[j]).IsVisible)
							{
								GuiComponentAccessor.Instance.ActivatedWorkLayer = activatedMap.MapLayers[j];
								break;
							}
						}
					}
				}
				if (selectionDialog.SelectedObjects.Length != 0)
				{
					GuiComponentAccessor.Instance.BringLayerObjectIntoView(layer, smallestObjectIndex);
				}
			}
			// ShowInBrowserType Add passes true (append to what is shown); any other value except
			// Nothing passes false.
			if (selectionSettings.ShowInBrowserType != ShowSelectionInBrowserType.Nothing)
			{
				// An attached result display takes the results instead of the selections
				// container, and in that case the info browser is not made visible.
				if (_resultDisplay != null)
				{
					_resultDisplay.ShowSelectionResult(layer, selectionDialog.SelectedObjects, selectionSettings.ShowInBrowserType == ShowSelectionInBrowserType.Add);
				}
				else
				{
					// For a query on the active layer with a work layer present, the checked list
					// is reset and the container refreshed before the new results go in.
					if (useActiveLayer && GuiComponentAccessor.Instance.ActivatedWorkLayer != null)
					{
						_navigationControl.ResetCheckedList();
						_layerSelectionsContainerControl.UpdateAll();
					}
					_layerSelectionsContainerControl.ShowInBrowser(layer, selectionDialog.SelectedObjects, selectionSettings.ShowInBrowserType == ShowSelectionInBrowserType.Add);
					GuiManager.Instance.IsInfoBrowserVisible = true;
				}
			}
			// The settings are stored after each confirmed dialog, so the next dialog for the same
			// layer opens with them.
			DialogManager.Instance.AddSelectionSetting(selectionSettings);
		}
		((Component)selectionDialog).Dispose();
	}

	/// <summary>
	/// Edits the four info-tool parameters; the dialog receives the stored values unconverted, and
	/// they are written back only on OK.
	/// </summary>
	public void ShowSettingsDialog()
	{
		frmInfoToolSettings settingsDialog = new frmInfoToolSettings();
		((Form)settingsDialog).StartPosition = FormStartPosition.CenterParent;
		settingsDialog.Radius = GuiManager.RegioApplication.Settings.InfoToolRadius;
		settingsDialog.Buffer = GuiManager.RegioApplication.Settings.InfoToolBufferWidth;
		settingsDialog.DriveDistance = GuiManager.RegioApplication.Settings.InfoToolDriveDistance;
		settingsDialog.DriveTime = GuiManager.RegioApplication.Settings.InfoToolDriveTime;
		// The captions are updated by Handle_RegioApplication_SettingChanged when the application
		// raises SettingChanged for these setting types; this method does not refresh them itself.
		if (((Form)settingsDialog).ShowDialog((IWin32Window)GuiComponentAccessor.Instance.MdiParent) == DialogResult.OK)
		{
			GuiManager.RegioApplication.Settings.InfoToolRadius = settingsDialog.Radius;
			GuiManager.RegioApplication.Settings.InfoToolBufferWidth = settingsDialog.Buffer;
			GuiManager.RegioApplication.Settings.InfoToolDriveDistance = settingsDialog.DriveDistance;
			GuiManager.RegioApplication.Settings.InfoToolDriveTime = settingsDialog.DriveTime;
		}
		((Component)settingsDialog).Dispose();
	}

	/// <summary>
	/// Rebuilds the four parameterised info-tool captions from the current settings. Radius, buffer
	/// width and drive distance are stored in meters and are converted into the display unit before
	/// formatting; for example, a 1500 m radius shown in kilometers gives 1.5 followed by the unit
	/// string.
	/// </summary>
	public void UpdateInfoToolStrings()
	{
		GeoLengthUnit distanceDisplayUnits = GuiManager.RegioApplication.Settings.DistanceDisplayUnits;
		string distanceUnitString = GuiTools.GetDistanceUnitString(distanceDisplayUnits);
		float radius = (float)ApiTools.ConvertDistanceUnits((double)GuiManager.RegioApplication.Settings.InfoToolRadius, GeoLengthUnit.Meter, distanceDisplayUnits);
		float bufferWidth = (float)ApiTools.ConvertDistanceUnits((double)GuiManager.RegioApplication.Settings.InfoToolBufferWidth, GeoLengthUnit.Meter, distanceDisplayUnits);
		float driveDistance = (float)ApiTools.ConvertDistanceUnits((double)GuiManager.RegioApplication.Settings.InfoToolDriveDistance, GeoLengthUnit.Meter, distanceDisplayUnits);
		// Drive time is not converted; it is shown with the short minutes string from the string
		// table.
		float driveTime = GuiManager.RegioApplication.Settings.InfoToolDriveTime;
		string radiusText = SG.NumberToString(radius, 2) + " " + distanceUnitString;
		string bufferWidthText = SG.NumberToString(bufferWidth, 2) + " " + distanceUnitString;
		string driveDistanceText = SG.NumberToString(driveDistance, 2) + " " + distanceUnitString;
		string driveTimeText = SG.NumberToString(driveTime, 2) + " " + GuiManager.StringTable.Get("str_Minutes_short");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosInsideRadius"].SharedProps).Caption = GuiManager.StringTable.Get("tbMapInfosInsideRadius_Caption", radiusText);
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosInsideBuffer"].SharedProps).Caption = GuiManager.StringTable.Get("tbMapInfosInsideBuffer_Caption", bufferWidthText);
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosInsideDriveDistance"].SharedProps).Caption = GuiManager.StringTable.Get("tbMapInfosInDriveDistance_Caption", driveDistanceText);
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosInsideDriveTime"].SharedProps).Caption = GuiManager.StringTable.Get("tbMapInfosInDriveTime_Caption", driveTimeText);
	}

	public void ProjectClosed()
	{
		_layerSelectionsContainerControl.ProjectClosed();
	}

	/// <summary>
	/// Linear search of the inactive selections by Layer.Equals; returns false when there are none.
	/// </summary>
	public bool IsLayerInArchive(Layer layer)
	{
		Collection<IB_LayerSelection> inactiveSelections = GetInactiveSelections();
		foreach (IB_LayerSelection item in inactiveSelections)
		{
			if (item.Layer.Equals(layer))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Setting this redirects where getInfoLayers, showInBrowser, ShowSelectionDialog and
	/// SetInfoBrowserVisible send their work; null restores the selections container path.
	/// </summary>
	public IInfoBrowserResultDisplay ResultDisplay
	{
		get
		{
			return _resultDisplay;
		}
		set
		{
			_resultDisplay = value;
		}
	}

	/// <summary>
	/// The context-menu popup is defined only in the manager's Tools collection and is not placed
	/// on the toolbar; InitializeComponent fills it with Copy, Paste and FillUp instances.
	/// </summary>
	public PopupMenuTool TableContextMenu => (PopupMenuTool)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["TableContextMenu"];

	/// <summary>
	/// Sets the static captions. The four radius, buffer and drive captions, and the condition
	/// caption, are formatted with an empty argument; UpdateInfoToolStrings must run afterwards to
	/// fill in the values.
	/// </summary>
	private void InitStrings()
	{
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["Arrange"].SharedProps).Caption = GetString("ibArrange");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["ArrangeVertical"].SharedProps).Caption = GetString("ibArrangeVertical");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["ArrangeHorizontal"].SharedProps).Caption = GetString("ibArrangeHorizontal");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["ArrangeTabs"].SharedProps).Caption = GetString("ibArrangeTabs");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["Print"].SharedProps).Caption = GetString("ibPrint");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["Copy"].SharedProps).Caption = GetString("ibCopy");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["Paste"].SharedProps).Caption = GetString("ibPaste");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["FillUp"].SharedProps).Caption = GetString("ibFillUp");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["Remove"].SharedProps).Caption = GetString("ibRemove");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["SortAscending"].SharedProps).Caption = GetString("ibSortAsc");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["SortDescending"].SharedProps).Caption = GetString("ibSortDesc");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["FitInMap"].SharedProps).Caption = GetString("ibFitInMap");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["SelectInMap"].SharedProps).Caption = GetString("ibSelectInMap");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["ShowInMap"].SharedProps).Caption = GetString("ibShowInMap");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["ToggleStatistics"].SharedProps).Caption = GetString("ibToggleStatistics");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["ReportView"].SharedProps).Caption = GetString("ibReportView_Caption");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["Infos"].SharedProps).Caption = GetString("tbMapInfos_Caption");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosByClick"].SharedProps).Caption = GetString("tbMapInfosByClick_Caption");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosByCircle"].SharedProps).Caption = GetString("tbMapInfosByCircle_Caption");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosByPolygon"].SharedProps).Caption = GetString("tbMapInfosByPolygon_Caption");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosInsideRegion"].SharedProps).Caption = GetString("tbMapInfosInsideRegion_Caption");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosInsideRadius"].SharedProps).Caption = GetString("tbMapInfosInsideRadius_Caption", "");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosInsideBuffer"].SharedProps).Caption = GetString("tbMapInfosInsideBuffer_Caption", "");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosInsideDriveDistance"].SharedProps).Caption = GetString("tbMapInfosInDriveDistance_Caption", "");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosInsideDriveTime"].SharedProps).Caption = GetString("tbMapInfosInDriveTime_Caption", "");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosByCondition"].SharedProps).Caption = GetString("tbMapInfosByCondition_Caption", "");
		((ToolPropsBase)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosSettings"].SharedProps).Caption = GetString("tbMapInfosSettings_Caption");
	}

	/// <summary>
	/// The cursors are released on every Dispose call, whatever the disposing flag; DisposeCursors
	/// nulls each field, so repeated calls skip them.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		DisposeCursors();
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Each cursor is built from a resource byte array through a MemoryStream that is closed right
	/// after the Cursor constructor has read it.
	/// </summary>
	private void CreateCursors()
	{
		MemoryStream memoryStream = new MemoryStream(Properties.Resources.Cursor_GetInfo);
		_CursorGetInfo = new Cursor((Stream)memoryStream);
		memoryStream.Close();
		memoryStream = new MemoryStream(Properties.Resources.Cursor_GetInfoByCircle);
		_CursorGetInfoByCircle = new Cursor((Stream)memoryStream);
		memoryStream.Close();
		memoryStream = new MemoryStream(Properties.Resources.Cursor_GetInfoByPolygon);
		_CursorGetInfoByPolygon = new Cursor((Stream)memoryStream);
		memoryStream.Close();
		memoryStream = new MemoryStream(Properties.Resources.Cursor_GetInfoInDriveDistance);
		_CursorGetInfoInDriveDistance = new Cursor((Stream)memoryStream);
		memoryStream.Close();
		memoryStream = new MemoryStream(Properties.Resources.Cursor_GetInfoInDriveTime);
		_CursorGetInfoInDriveTime = new Cursor((Stream)memoryStream);
		memoryStream.Close();
	}

	private void DisposeCursors()
	{
		if (_CursorGetInfo != (Cursor)null)
		{
			_CursorGetInfo.Dispose();
			_CursorGetInfo = null;
		}
		if (_CursorGetInfoByCircle != (Cursor)null)
		{
			_CursorGetInfoByCircle.Dispose();
			_CursorGetInfoByCircle = null;
		}
		if (_CursorGetInfoByPolygon != (Cursor)null)
		{
			_CursorGetInfoByPolygon.Dispose();
			_CursorGetInfoByPolygon = null;
		}
		if (_CursorGetInfoInDriveDistance != (Cursor)null)
		{
			_CursorGetInfoInDriveDistance.Dispose();
			_CursorGetInfoInDriveDistance = null;
		}
		if (_CursorGetInfoInDriveTime != (Cursor)null)
		{
			_CursorGetInfoInDriveTime.Dispose();
			_CursorGetInfoInDriveTime = null;
		}
	}

	/// <summary>
	/// Puts the current layout back into Select mode only when an info tool was active, so closing
	/// the browser does not change the layout's mode when no info tool was in use.
	/// </summary>
	internal void BrowserClosed()
	{
		if (_ClickType != InfoBrowserClickType.None && _CurrentLayoutControl != null)
		{
			_CurrentLayoutControl.ClickType = LayoutClickType.Select;
		}
	}

	/// <summary>
	/// Rubber-band or point query. FeedbackTool tracks a drag from the press point; a dragged
	/// rectangle larger than zero queries objects inside it, while a zero-size result (a plain
	/// click) queries objects at the point. Returns true only when a query ran, which is what lets
	/// the mouse down handler show the browser.
	/// </summary>
	private bool GetInfo(Point ClickPointL)
	{
		try
		{
			if (_CurrentLayoutControl == null || _CurrentLayoutControl.ActiveMap == null)
			{
				return false;
			}
			bool shiftKeyDown = SG.IsShiftKeyDown();
			// The active map's rectangle is passed as the limit, but UseLimitRectangle is false,
			// so the drag is not confined to the map.
			FeedbackTool feedbackTool = new FeedbackTool(((LayoutElement)_CurrentLayoutControl.ActiveMap).Rectangle, (ICoordinateMapper)_CurrentLayoutControl.DisplayContext);
			feedbackTool.SetRectangleChangeDelegates(TrackRectangleChanging, TrackRectangleChanged);
			feedbackTool.UseLimitRectangle = false;
			// The changing and changed callbacks show the geo width and height in the status bar
			// during the drag and clear them at the end.
			RECTANGLE trackedRect = feedbackTool.GetRectangle(ClickPointL, _CurrentLayoutControl.DisplayControl, false);
			// A null rectangle ends the method without a query and returns false.
			if (trackedRect.IsNull())
			{
				return false;
			}
			// A null layer list stops the query; the list comes from the result display when one
			// is attached, otherwise from the navigation control's checked layers.
			MapLayer[] infoLayers = getInfoLayers();
			if (infoLayers == null)
			{
				return false;
			}
			// For example, a press and release at the same point gives a zero-size rectangle, so
			// the point query below is used.
			if (trackedRect.IsValidLAndLargerThanZero())
			{
				int[][] objectKeysInRect = _CurrentLayoutControl.ActiveMap.GetObjectKeysInRect(trackedRect, _CurrentLayoutControl.DisplayContext, false, infoLayers);
				showInBrowser(objectKeysInRect, shiftKeyDown);
			}
			else
			{
				int[][] objectKeysAtLayoutPoint = _CurrentLayoutControl.ActiveMap.GetObjectKeysAtLayoutPoint(ClickPointL, _CurrentLayoutControl.DisplayContext, false, infoLayers);
				showInBrowser(objectKeysAtLayoutPoint, shiftKeyDown);
			}
			// Focus goes back to the map display after the tracking and query.
			_CurrentLayoutControl.DisplayControl.Focus();
			return true;
		}
		catch (Exception ex)
		{
			// Exceptions are reported and turned into false, so the caller does not show the
			// browser.
			GuiComponentAccessor.HandleUnexpectedException(this, ex);
			return false;
		}
	}

	/// <summary>
	/// Circle query: the user drags an ellipse from the press point, and every object of the info
	/// layers inside it is collected. A click without a drag yields no valid ellipse and returns
	/// false.
	/// </summary>
	private bool GetInfoByCircle(Point ClickPointL)
	{
		try
		{
			if (_CurrentLayoutControl == null || _CurrentLayoutControl.ActiveMap == null)
			{
				return false;
			}
			bool shiftKeyDown = SG.IsShiftKeyDown();
			FeedbackTool feedbackTool = new FeedbackTool(((LayoutElement)_CurrentLayoutControl.ActiveMap).Rectangle, (ICoordinateMapper)_CurrentLayoutControl.DisplayContext);
			feedbackTool.SetRectangleChangeDelegates(TrackCircleChanging, TrackRectangleChanged);
			feedbackTool.UseLimitRectangle = false;
			// TrackCircleChanging shows a radius in the status bar while the dragged shape is a
			// circle.
			RECTANGLE ellipseBounds = feedbackTool.GetEllipse(ClickPointL, _CurrentLayoutControl.DisplayControl, true, true);
			if (!ellipseBounds.IsValidLAndLargerThanZero())
			{
				return false;
			}
			MapLayer[] infoLayers = getInfoLayers();
			if (infoLayers == null)
			{
				return false;
			}
			int[][] objectKeysInEllipse = _CurrentLayoutControl.ActiveMap.GetObjectKeysInEllipse(ellipseBounds, _CurrentLayoutControl.DisplayContext, false, infoLayers);
			showInBrowser(objectKeysInEllipse, shiftKeyDown);
			_CurrentLayoutControl.DisplayControl.Focus();
			return true;
		}
		catch (Exception ex)
		{
			GuiComponentAccessor.HandleUnexpectedException(this, ex);
			return false;
		}
	}

	/// <summary>
	/// Polygon query: FeedbackTool collects polygon points starting at the press, within the layout
	/// rectangle and against the map rectangle.
	/// </summary>
	private bool GetInfoByPolygon(Point ClickPointL)
	{
		try
		{
			if (_CurrentLayoutControl == null || _CurrentLayoutControl.ActiveMap == null)
			{
				return false;
			}
			bool shiftKeyDown = SG.IsShiftKeyDown();
			FeedbackTool feedbackTool = new FeedbackTool(_CurrentLayoutControl.DisplayContext.LayoutRectangle, ((LayoutElement)_CurrentLayoutControl.ActiveMap).Rectangle, (ICoordinateMapper)_CurrentLayoutControl.DisplayContext);
			feedbackTool.SetRectangleChangeDelegates(TrackRectangleChanging, TrackRectangleChanged);
			Point[] polygon = feedbackTool.GetPolygon(ClickPointL, _CurrentLayoutControl.DisplayControl);
			// A null polygon returns false, and the mouse down handler then leaves Cancel false,
			// so the layout processes that press itself.
			if (polygon == null)
			{
				return false;
			}
			MapLayer[] infoLayers = getInfoLayers();
			if (infoLayers == null)
			{
				return false;
			}
			int[][] objectKeysInPolygon = _CurrentLayoutControl.ActiveMap.GetObjectKeysInPolygon(polygon, _CurrentLayoutControl.DisplayContext, false, infoLayers);
			showInBrowser(objectKeysInPolygon, shiftKeyDown);
			_CurrentLayoutControl.DisplayControl.Focus();
			return true;
		}
		catch (Exception ex)
		{
			GuiComponentAccessor.HandleUnexpectedException(this, ex);
			return false;
		}
	}

	/// <summary>
	/// Region query: finds the area object of the work layer under the click and collects the
	/// objects of the info layers that lie inside it. It returns nothing; the caller shows the
	/// browser whatever the outcome.
	/// </summary>
	private void GetInfoInsideRegion(Point ClickPointL)
	{
		try
		{
			// Only area work layers are accepted; with any other layer type, or no work layer, the
			// click does nothing.
			if (_CurrentLayoutControl == null || _CurrentLayoutControl.ActiveMap == null || _CurrentLayoutControl.ActiveMap.WorkLayer == null || _CurrentLayoutControl.ActiveMap.WorkLayer.Layer.Type != LayerType.Area)
			{
				return;
			}
			int objectKeyAt = _CurrentLayoutControl.ActiveMap.WorkLayer.GetObjectKeyAt(ClickPointL, _CurrentLayoutControl.DisplayContext, false);
			// -1 means there is no work-layer object under the click, so no query runs.
			if (objectKeyAt != -1)
			{
				bool shiftKeyDown = SG.IsShiftKeyDown();
				MapLayer[] infoLayers = getInfoLayers();
				if (infoLayers != null)
				{
					int[][] objectKeysInObject = _CurrentLayoutControl.ActiveMap.GetObjectKeysInObject(_CurrentLayoutControl.ActiveMap.WorkLayer.Layer, objectKeyAt, false, infoLayers);
					showInBrowser(objectKeysInObject, shiftKeyDown);
					_CurrentLayoutControl.DisplayControl.Focus();
				}
			}
		}
		catch (Exception ex)
		{
			GuiComponentAccessor.HandleUnexpectedException(this, ex);
		}
	}

	/// <summary>
	/// Radius query around the clicked geographic point, using the stored radius converted from
	/// meters to kilometers; for example, 2500 m becomes 2.5.
	/// </summary>
	private void GetInfoInsideRadius(Point ClickPointL)
	{
		try
		{
			if (_CurrentLayoutControl == null || _CurrentLayoutControl.ActiveMap == null)
			{
				return;
			}
			bool valid = false;
			bool shiftKeyDown = SG.IsShiftKeyDown();
			// valid is false when the layout point has no geographic position, and then nothing is
			// queried.
			Point geoPoint = _CurrentLayoutControl.ActiveMap.LayoutToGeo(ClickPointL, out valid);
			if (valid)
			{
				MapLayer[] infoLayers = getInfoLayers();
				if (infoLayers != null)
				{
					int[][] objectKeysInRadius = _CurrentLayoutControl.ActiveMap.GetObjectKeysInRadius(geoPoint, (float)ApiTools.ConvertDistanceUnits((double)GuiManager.RegioApplication.Settings.InfoToolRadius, GeoLengthUnit.Meter, GeoLengthUnit.Kilometer), false, infoLayers);
					showInBrowser(objectKeysInRadius, shiftKeyDown);
					_CurrentLayoutControl.DisplayControl.Focus();
				}
			}
		}
		catch (Exception ex)
		{
			GuiComponentAccessor.HandleUnexpectedException(this, ex);
		}
	}

	/// <summary>
	/// Buffer query: takes the work-layer object under the click, of any layer type, and collects
	/// the info-layer objects within the stored buffer width, converted from meters to kilometers,
	/// around that object.
	/// </summary>
	private void GetInfoInsideBuffer(Point ClickPointL)
	{
		try
		{
			if (_CurrentLayoutControl == null || _CurrentLayoutControl.ActiveMap == null || _CurrentLayoutControl.ActiveMap.WorkLayer == null)
			{
				return;
			}
			bool shiftKeyDown = SG.IsShiftKeyDown();
			int objectKeyAt = _CurrentLayoutControl.ActiveMap.WorkLayer.GetObjectKeyAt(ClickPointL, _CurrentLayoutControl.DisplayContext, false);
			if (objectKeyAt != -1)
			{
				MapLayer[] infoLayers = getInfoLayers();
				if (infoLayers != null)
				{
					int[][] objectKeysInBuffer = _CurrentLayoutControl.ActiveMap.GetObjectKeysInBuffer(_CurrentLayoutControl.ActiveMap.WorkLayer.Layer, objectKeyAt, (float)ApiTools.ConvertDistanceUnits((double)GuiManager.RegioApplication.Settings.InfoToolBufferWidth, GeoLengthUnit.Meter, GeoLengthUnit.Kilometer), false, infoLayers);
					showInBrowser(objectKeysInBuffer, shiftKeyDown);
					_CurrentLayoutControl.DisplayControl.Focus();
				}
			}
		}
		catch (Exception ex)
		{
			GuiComponentAccessor.HandleUnexpectedException(this, ex);
		}
	}

	/// <summary>
	/// Drive-distance query from the clicked point through the router API with all available
	/// routing providers. Needs a work layer and a router; the stored distance in meters is
	/// converted to kilometers, and one-way restrictions are ignored.
	/// </summary>
	private void GetInfosWithinDriveDistance(Point ClickPointL)
	{
		try
		{
			if (_CurrentLayoutControl == null || _CurrentLayoutControl.ActiveMap == null || _CurrentLayoutControl.ActiveMap.WorkLayer == null || !GuiManager.RegioApplication.IsRouterPresent)
			{
				return;
			}
			bool shiftKeyDown = SG.IsShiftKeyDown();
			Point geoPoint = _CurrentLayoutControl.ActiveMap.LayoutToGeo(ClickPointL);
			float infoToolDriveDistance = (float)ApiTools.ConvertDistanceUnits((double)GuiManager.RegioApplication.Settings.InfoToolDriveDistance, GeoLengthUnit.Meter, GeoLengthUnit.Kilometer);
			MapLayer[] infoLayers = getInfoLayers();
			if (infoLayers != null)
			{
				IRoutingProvider[] providers = GuiManager.RegioApplication.RouterApi.GetProviders();
				// With no routing providers an error message is shown and no query runs.
				if (providers != null && providers.Length != 0)
				{
					int[][] objectKeysInDriveDistance = GuiManager.RegioApplication.RouterApi.GetObjectKeysInDriveDistance(infoLayers, providers, geoPoint, infoToolDriveDistance, IsochronDirection.IgnoreOneWay, false);
					showInBrowser(objectKeysInDriveDistance, shiftKeyDown);
					_CurrentLayoutControl.DisplayControl.Focus();
					// Mouse capture on the display control is released after the router query.
					_CurrentLayoutControl.DisplayControl.Capture = false;
				}
				else
				{
					GuiMessages.ShowError(GuiManager.StringTable.Get("IsochronesNoRoutingProviders"));
				}
			}
		}
		catch (Exception ex)
		{
			// A TransactionCancelledException ends the query without any report; every other
			// exception goes to the shared handler.
			if (!(ex is TransactionCancelledException))
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}
	}

	/// <summary>
	/// Drive-time query: same flow as the drive-distance query, but it uses the stored drive time
	/// unconverted (shown in minutes in the caption) and the router's default speed profile.
	/// </summary>
	private void GetInfosWithinDriveTime(Point ClickPointL)
	{
		try
		{
			if (_CurrentLayoutControl != null && _CurrentLayoutControl.ActiveMap != null && _CurrentLayoutControl.ActiveMap.WorkLayer != null && GuiManager.RegioApplication.IsRouterPresent)
			{
				bool shiftKeyDown = SG.IsShiftKeyDown();
				Point geoPoint = _CurrentLayoutControl.ActiveMap.LayoutToGeo(ClickPointL);
				float infoToolDriveTime = GuiManager.RegioApplication.Settings.InfoToolDriveTime;
				MapLayer[] infoLayers = getInfoLayers();
				if (infoLayers != null)
				{
					IRoutingProvider[] providers = GuiManager.RegioApplication.RouterApi.GetProviders();
					if (providers != null && providers.Length != 0)
					{
						int[][] objectKeysInDriveTime = GuiManager.RegioApplication.RouterApi.GetObjectKeysInDriveTime(infoLayers, providers, geoPoint, infoToolDriveTime, GuiManager.RegioApplication.RouterApi.DefaultSpeedProfile, IsochronDirection.IgnoreOneWay, false);
						showInBrowser(objectKeysInDriveTime, shiftKeyDown);
						_CurrentLayoutControl.DisplayControl.Focus();
						_CurrentLayoutControl.DisplayControl.Capture = false;
					}
					else
					{
						GuiMessages.ShowError(GuiManager.StringTable.Get("IsochronesNoRoutingProviders"));
					}
				}
			}
		}
		catch (Exception ex)
		{
			if (!(ex is TransactionCancelledException))
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}
	}

	/// <summary>
	/// An attached result display decides which layers are queried; otherwise the layers checked in
	/// the navigation control are used.
	/// </summary>
	private MapLayer[] getInfoLayers()
	{
		if (_resultDisplay != null)
		{
			return _resultDisplay.GetInfoLayers();
		}
		return _navigationControl.CheckedMapLayers;
	}

	/// <summary>
	/// Results go to the result display only while it is the active MDI child; otherwise they go to
	/// the selections container, even when a result display is attached.
	/// </summary>
	private void showInBrowser(int[][] objectKeys, bool shiftKeyDown)
	{
		if (_resultDisplay != null && GuiComponentAccessor.Instance.ActiveMdiChild == _resultDisplay)
		{
			_resultDisplay.ShowResult(objectKeys, shiftKeyDown);
		}
		else
		{
			_layerSelectionsContainerControl.ShowInBrowser(objectKeys, shiftKeyDown);
		}
	}

	/// <summary>
	/// Applies the ReportView button's checked state to the activated selection: checked means
	/// Report, unchecked means Table. Without an activated selection it does nothing.
	/// </summary>
	private void SetViewStyle()
	{
		IB_LayerSelection activatedSelection = GetActivatedSelection(this);
		if (activatedSelection != null)
		{
			if (((StateButtonTool)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["ReportView"]).Checked)
			{
				_layerSelectionsContainerControl.SetViewStyle(activatedSelection, LayerSelectionViewStyle.Report);
			}
			else
			{
				_layerSelectionsContainerControl.SetViewStyle(activatedSelection, LayerSelectionViewStyle.Table);
			}
		}
	}

	/// <summary>
	/// Sets the layout to click type None with the guard cleared, so a LayoutClickTypeChanged
	/// raised during the assignment does not switch info mode off.
	/// </summary>
	private void SetLayoutClickTypeToNone()
	{
		_LayoutClickTypeChangedHandlerActive = false;
		_CurrentLayoutControl.ClickType = LayoutClickType.None;
		_LayoutClickTypeChangedHandlerActive = true;
	}

	/// <summary>
	/// Shows the tracked rectangle's size as geographic distances: the top edge gives the width and
	/// the left edge gives the height, each measured between corners converted to geo coordinates.
	/// </summary>
	private void TrackRectangleChanging(RECTANGLE rectangle)
	{
		Point topLeft = new Point(rectangle.Left, rectangle.Top);
		Point topRight = new Point(rectangle.Right, rectangle.Top);
		Point bottomLeft = new Point(rectangle.Left, rectangle.Bottom);
		topLeft = _CurrentLayoutControl.ActiveMap.LayoutToGeo(topLeft);
		topRight = _CurrentLayoutControl.ActiveMap.LayoutToGeo(topRight);
		bottomLeft = _CurrentLayoutControl.ActiveMap.LayoutToGeo(bottomLeft);
		float width = GeometryTools.GeoDistance(topLeft, topRight);
		float height = GeometryTools.GeoDistance(topLeft, bottomLeft);
		GuiComponentAccessor.Instance.ShowGeoExtentInStatusbar(width, height);
	}

	private void TrackRectangleChanged(RECTANGLE rectangle)
	{
		GuiComponentAccessor.Instance.ResetExtentAndRadiusInStatusbar();
	}

	/// <summary>
	/// Shows a radius only while the tracked box is square; the radius is half the geo distance
	/// across the top edge, so a 10 km edge gives 5 km.
	/// </summary>
	private void TrackCircleChanging(RECTANGLE rectangle)
	{
		if (rectangle.AbsWidth == rectangle.AbsHeight)
		{
			Point topLeft = new Point(rectangle.Left, rectangle.Top);
			Point topRight = new Point(rectangle.Right, rectangle.Top);
			topLeft = _CurrentLayoutControl.ActiveMap.LayoutToGeo(topLeft);
			topRight = _CurrentLayoutControl.ActiveMap.LayoutToGeo(topRight);
			float radius = GeometryTools.GeoDistance(topLeft, topRight) / 2f;
			GuiComponentAccessor.Instance.ShowGeoRadiusInStatusbar(radius);
		}
	}

	/// <summary>
	/// Only recomputes button states, which read the row selection from the container; the
	/// isAnySelected argument is not used for that.
	/// </summary>
	internal void InfoLayerControl_SelectionChanged(bool isAnySelected)
	{
		try
		{
			UpdateButtonStates();
		}
		catch (Exception ex)
		{
			GuiComponentAccessor.HandleUnexpectedException(this, ex);
		}
	}

	internal void SelectionNameChanged(IB_LayerSelection ls)
	{
		_layerSelectionsContainerControl.SelectionNameChanged(ls);
	}

	/// <summary>
	/// Sets tool enablement from the activated selection. Copy, Paste, Print, sorting, statistics,
	/// ReportView and all info tools are enabled whenever one exists; Remove and the three map
	/// tools also need selected rows, and the four Arrange tools need at least one visible
	/// selection.
	/// </summary>
	private void UpdateButtonStates()
	{
		IB_LayerSelection activatedSelection = GetActivatedSelection(this);
		if (activatedSelection != null)
		{
			bool anyRowSelected = _layerSelectionsContainerControl.IsAnySelected(activatedSelection);
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["Copy"].SharedProps.Enabled = true;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["Paste"].SharedProps.Enabled = true;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["Remove"].SharedProps.Enabled = anyRowSelected;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["FitInMap"].SharedProps.Enabled = anyRowSelected;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["SelectInMap"].SharedProps.Enabled = anyRowSelected;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["ShowInMap"].SharedProps.Enabled = anyRowSelected;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["Print"].SharedProps.Enabled = true;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["ReportView"].SharedProps.Enabled = true;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["ToggleStatistics"].SharedProps.Enabled = true;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["SortAscending"].SharedProps.Enabled = true;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["SortDescending"].SharedProps.Enabled = true;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["Arrange"].SharedProps.Enabled = _layerSelectionsContainerControl.VisibleSelectionCount > 0;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["ArrangeHorizontal"].SharedProps.Enabled = _layerSelectionsContainerControl.VisibleSelectionCount > 0;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["ArrangeVertical"].SharedProps.Enabled = _layerSelectionsContainerControl.VisibleSelectionCount > 0;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["ArrangeTabs"].SharedProps.Enabled = _layerSelectionsContainerControl.VisibleSelectionCount > 0;
			((StateButtonTool)((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["ReportView"]).Checked = _layerSelectionsContainerControl.GetViewStyle(activatedSelection) == LayerSelectionViewStyle.Report;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["Infos"].SharedProps.Enabled = true;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosByClick"].SharedProps.Enabled = true;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosByCircle"].SharedProps.Enabled = true;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosByPolygon"].SharedProps.Enabled = true;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosInsideRegion"].SharedProps.Enabled = true;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosInsideRadius"].SharedProps.Enabled = true;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosInsideBuffer"].SharedProps.Enabled = true;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosInsideBuffer"].SharedProps.Enabled = true;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosInsideDriveDistance"].SharedProps.Enabled = true;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosInsideDriveTime"].SharedProps.Enabled = true;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosByCondition"].SharedProps.Enabled = true;
			((ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)["InfosSettings"].SharedProps.Enabled = true;
			// Returning here skips the loop below, which disables every tool, info tools included,
			// when no selection is activated.
			return;
		}
		foreach (ToolBase item in (ToolsCollectionBase)((ToolbarsManagerBase)ultraToolbarsManager1).Tools)
		{
			((ToolBase)item).SharedProps.Enabled = false;
		}
	}

	/// <summary>
	/// Turns a clicked tool into the action key for the click handler. Choosing one of the eight
	/// info modes also copies its image and caption onto the Infos button of the first toolbar and
	/// stores its key in the button's Tag, so a later click on Infos repeats that mode. For
	/// example, choosing InfosInsideRadius and then clicking Infos returns InfosInsideRadius.
	/// </summary>
	private string GetToolKey(ToolBase tb)
	{
		if (((KeyedSubObjectBase)tb).Key == "InfosByClick" || ((KeyedSubObjectBase)tb).Key == "InfosByCircle" || ((KeyedSubObjectBase)tb).Key == "InfosByPolygon" || ((KeyedSubObjectBase)tb).Key == "InfosInsideRegion" || ((KeyedSubObjectBase)tb).Key == "InfosInsideRadius" || ((KeyedSubObjectBase)tb).Key == "InfosInsideBuffer" || ((KeyedSubObjectBase)tb).Key == "InfosInsideDriveDistance" || ((KeyedSubObjectBase)tb).Key == "InfosInsideDriveTime")
		{
			// InstanceProps are changed, so only the Infos button placed on the toolbar takes the
			// new image and caption, not the shared tool definition.
			ToolBase infosTool = ((ToolsCollectionBase)((UltraToolbarBase)((ToolbarsManagerBase)ultraToolbarsManager1).Toolbars[0]).Tools)["Infos"];
			((ToolPropsBase)infosTool.InstanceProps).AppearancesSmall.Appearance.Image = ((ToolPropsBase)((ToolBase)tb).SharedProps).AppearancesSmall.Appearance.Image;
			((ToolPropsBase)infosTool.InstanceProps).Caption = ((ToolPropsBase)((ToolBase)tb).SharedProps).Caption;
			((SubObjectBase)infosTool).Tag = ((KeyedSubObjectBase)tb).Key;
			return ((KeyedSubObjectBase)tb).Key;
		}
		if (((KeyedSubObjectBase)tb).Key == "Infos")
		{
			// Before any mode has been chosen, the Infos button runs the click query.
			if (((SubObjectBase)tb).Tag == null)
			{
				return "InfosByClick";
			}
			return (string)((SubObjectBase)tb).Tag;
		}
		return ((KeyedSubObjectBase)tb).Key;
	}

	/// <summary>
	/// Dispatches toolbar clicks: list and map commands go to the selections container, info modes
	/// only set ClickType (the query happens on the next layout press), and the condition and
	/// settings tools open their dialogs. Unmatched keys do nothing.
	/// </summary>
	private void Handle_ultraToolbarsManager1_ToolClick(object sender, ToolClickEventArgs e)
	{
		try
		{
			switch (GetToolKey(((ToolEventArgs)e).Tool))
			{
			case "ArrangeHorizontal":
				_layerSelectionsContainerControl.Arrangement = LayerSelectionArrangement.Horizontal;
				break;
			case "ArrangeVertical":
				_layerSelectionsContainerControl.Arrangement = LayerSelectionArrangement.Vertical;
				break;
			case "ArrangeTabs":
				_layerSelectionsContainerControl.Arrangement = LayerSelectionArrangement.Tabs;
				break;
			case "Print":
				_layerSelectionsContainerControl.Print();
				break;
			case "Copy":
				_layerSelectionsContainerControl.Copy();
				break;
			case "Paste":
				_layerSelectionsContainerControl.Paste();
				break;
			case "FillUp":
				_layerSelectionsContainerControl.FillUp();
				break;
			case "Remove":
				_layerSelectionsContainerControl.RemoveSelectedObjects();
				break;
			case "SortAscending":
				_layerSelectionsContainerControl.SortAscending();
				break;
			case "SortDescending":
				_layerSelectionsContainerControl.SortDescending();
				break;
			case "FitInMap":
				_layerSelectionsContainerControl.FitInMap();
				break;
			case "SelectInMap":
				_layerSelectionsContainerControl.SelectInMap();
				break;
			case "ShowInMap":
				_layerSelectionsContainerControl.ShowInMap();
				break;
			case "ToggleStatistics":
				_layerSelectionsContainerControl.ToggleStatistics();
				break;
			case "ReportView":
				SetViewStyle();
				break;
			case "InfosByClick":
				ClickType = InfoBrowserClickType.InfosByClick;
				break;
			case "InfosByCircle":
				ClickType = InfoBrowserClickType.InfosByCircle;
				break;
			case "InfosByPolygon":
				ClickType = InfoBrowserClickType.InfosByPolygon;
				break;
			case "InfosInsideRegion":
				ClickType = InfoBrowserClickType.InfosInsideRegion;
				break;
			case "InfosInsideRadius":
				ClickType = InfoBrowserClickType.InfosInsideRadius;
				break;
			case "InfosInsideBuffer":
				ClickType = InfoBrowserClickType.InfosInsideBuffer;
				break;
			case "InfosInsideDriveDistance":
				// Without a router the drive modes are ignored and the current ClickType stays as
				// it was.
				if (GuiManager.RegioApplication.IsRouterPresent)
				{
					ClickType = InfoBrowserClickType.InfosWithinDriveDistance;
				}
				break;
			case "InfosInsideDriveTime":
				if (GuiManager.RegioApplication.IsRouterPresent)
				{
					ClickType = InfoBrowserClickType.InfosWithinDriveTime;
				}
				break;
			case "InfosByCondition":
				// false makes the dialog use the activated selection's layer rather than the
				// active work layer.
				ShowSelectionDialog(false);
				break;
			case "InfosSettings":
				ShowSettingsDialog();
				break;
			}
		}
		catch (Exception ex)
		{
			GuiComponentAccessor.HandleUnexpectedException(this, ex);
		}
	}

	/// <summary>
	/// Rebuilds the info captions when the router state, the display unit or any of the four
	/// info-tool values changes.
	/// </summary>
	private void Handle_RegioApplication_SettingChanged(SymeLor.GeoMarketing.Api.Settings.SettingType st, object OldValue, object NewValue)
	{
		if (st == SymeLor.GeoMarketing.Api.Settings.SettingType.Routing || st == SymeLor.GeoMarketing.Api.Settings.SettingType.DistanceDisplayUnits || st == SymeLor.GeoMarketing.Api.Settings.SettingType.InfoToolDriveDistance || st == SymeLor.GeoMarketing.Api.Settings.SettingType.InfoToolDriveTime || st == SymeLor.GeoMarketing.Api.Settings.SettingType.InfoToolRadius || st == SymeLor.GeoMarketing.Api.Settings.SettingType.InfoToolBufferWidth)
		{
			UpdateInfoToolStrings();
		}
	}

	/// <summary>
	/// The navigation control takes the new map content first, then the container refreshes against
	/// it.
	/// </summary>
	private void Handle_RegioApplication_MapContentChanged(Map map)
	{
		try
		{
			_navigationControl.MapContentChanged(map);
			_layerSelectionsContainerControl.UpdateAll();
		}
		catch (Exception ex)
		{
			GuiTools.HandleUnexpectedException(this, ex, true);
		}
	}

	/// <summary>
	/// When a closing layout contains the navigation control's map (matched by key), or the closing
	/// layer is the navigation control's layer, the visible selections of type Active are removed
	/// and the navigation control's active selections are cleared.
	/// </summary>
	private void Handle_RegioApplication_ResourceClosing(ProjectResource r)
	{
		try
		{
			if (r is Layout && _navigationControl.Map != null)
			{
				Layout layout = (Layout)r;
				foreach (Map allMap in layout.AllMaps)
				{
					if (((LayoutElement)allMap).Key == ((LayoutElement)_navigationControl.Map).Key)
					{
						_layerSelectionsContainerControl.RemoveAllVisibleSelections(LayerSelectionType.Active);
						_navigationControl.ClearActiveSelections();
						break;
					}
				}
			}
			else if (r is Layer && _navigationControl.Layer != null && ((ProjectResource)_navigationControl.Layer).Key == r.Key)
			{
				// Same cleanup as for a closing layout, here for the layer itself.
				_layerSelectionsContainerControl.RemoveAllVisibleSelections(LayerSelectionType.Active);
				_navigationControl.ClearActiveSelections();
			}
		}
		catch (Exception ex)
		{
			GuiTools.HandleUnexpectedException(this, ex, true);
		}
	}

	/// <summary>
	/// Clears the active selections when the deleted layout elements include the navigation
	/// control's map; only the element keys are compared, not the layout argument.
	/// </summary>
	private void Handle_RegioApplication_LayoutElementsDeleting(Layout layout, int[] keys)
	{
		try
		{
			if (_navigationControl.Map == null)
			{
				return;
			}
			for (int i = 0; i < keys.Length; i++)
			{
				if (keys[i] == ((LayoutElement)_navigationControl.Map).Key)
				{
					_layerSelectionsContainerControl.RemoveAllVisibleSelections(LayerSelectionType.Active);
					_navigationControl.ClearActiveSelections();
					break;
				}
			}
		}
		catch (Exception ex)
		{
			GuiTools.HandleUnexpectedException(this, ex, true);
		}
	}

	/// <summary>
	/// The navigation control follows the accessor's activated map, which may be null, and the
	/// container and buttons are refreshed afterwards.
	/// </summary>
	private void Handle_GuiComponentAccessor_ActiveMapChanged(Layout layout)
	{
		try
		{
			_navigationControl.Map = GuiComponentAccessor.Instance.ActivatedMap;
			_layerSelectionsContainerControl.UpdateAll();
			UpdateButtonStates();
		}
		catch (Exception ex)
		{
			GuiTools.HandleUnexpectedException(this, ex, true);
		}
	}

	/// <summary>
	/// Only activated layers are passed on; other resource types are ignored.
	/// </summary>
	private void Handle_GuiComponentAccessor_ResourceActivated(ProjectResource resource)
	{
		try
		{
			if (resource is Layer)
			{
				_navigationControl.Layer = (Layer)resource;
				_layerSelectionsContainerControl.UpdateAll();
			}
		}
		catch (Exception ex)
		{
			GuiTools.HandleUnexpectedException(this, ex, true);
		}
	}

	/// <summary>
	/// A click-type change made outside this class, for example by choosing another map tool,
	/// switches info mode off; changes made with the guard cleared are ignored.
	/// </summary>
	private void Handle_GuiComponentAccessor_LayoutClickTypeChanged(LayoutControl layoutControl)
	{
		try
		{
			if (_LayoutClickTypeChangedHandlerActive)
			{
				_ClickType = InfoBrowserClickType.None;
			}
		}
		catch (Exception ex)
		{
			GuiTools.HandleUnexpectedException(this, ex, true);
		}
	}

	/// <summary>
	/// Runs on every mouse move over a layout. The current layout control is re-resolved whenever
	/// the layout under the mouse changes or its window is gone (a new project's layout has the
	/// key of the closed one), so all query methods work on the layout last hovered or clicked.
	/// </summary>
	private void Handle_GuiComponentAccessor_LayoutMouseMove(Layout Layout, System.Windows.Forms.MouseEventArgs e, ref bool Cancel)
	{
		try
		{
			if (_CurrentLayoutControl == null || _CurrentLayoutControl.IsDisposed || _CurrentLayoutControl.ApiLayout == null || !_CurrentLayoutControl.ApiLayout.Equals(Layout))
			{
				_CurrentLayoutControl = (LayoutControl)GuiComponentAccessor.Instance.GetLayoutControl(Layout);
				if (_CurrentLayoutControl == null)
				{
					return;
				}
			}
			// With no info mode or no active map, Cancel is left untouched, so the layout handles
			// the move in its own mode.
			if (_ClickType == InfoBrowserClickType.None || _CurrentLayoutControl.ActiveMap == null)
			{
				return;
			}
			Point layoutPoint = _CurrentLayoutControl.DisplayContext.ToLayout(((System.Windows.Forms.MouseEventArgs)e).Location);
			// The mode cursor appears only over the active map's rectangle; elsewhere the default
			// cursor is used.
			bool insideActiveMap = ((LayoutElement)_CurrentLayoutControl.ActiveMap).Rectangle.IsPointInsideL(layoutPoint);
			switch (_ClickType)
			{
			// These four modes share the plain info cursor; circle, polygon and the two drive
			// modes have their own.
			case InfoBrowserClickType.InfosByClick:
			case InfoBrowserClickType.InfosInsideRegion:
			case InfoBrowserClickType.InfosInsideRadius:
			case InfoBrowserClickType.InfosInsideBuffer:
				((Control)_CurrentLayoutControl.DisplayControl).Cursor = (insideActiveMap ? _CursorGetInfo : Cursors.Default);
				// Each move puts the layout into click type None with the guard cleared and
				// cancels its own handling, so the layout does not act on the move while an info
				// tool is active.
				SetLayoutClickTypeToNone();
				Cancel = true;
				break;
			case InfoBrowserClickType.InfosByCircle:
				((Control)_CurrentLayoutControl.DisplayControl).Cursor = (insideActiveMap ? _CursorGetInfoByCircle : Cursors.Default);
				SetLayoutClickTypeToNone();
				Cancel = true;
				break;
			case InfoBrowserClickType.InfosByPolygon:
				((Control)_CurrentLayoutControl.DisplayControl).Cursor = (insideActiveMap ? _CursorGetInfoByPolygon : Cursors.Default);
				SetLayoutClickTypeToNone();
				Cancel = true;
				break;
			case InfoBrowserClickType.InfosWithinDriveDistance:
				((Control)_CurrentLayoutControl.DisplayControl).Cursor = (insideActiveMap ? _CursorGetInfoInDriveDistance : Cursors.Default);
				SetLayoutClickTypeToNone();
				Cancel = true;
				break;
			case InfoBrowserClickType.InfosWithinDriveTime:
				((Control)_CurrentLayoutControl.DisplayControl).Cursor = (insideActiveMap ? _CursorGetInfoInDriveTime : Cursors.Default);
				SetLayoutClickTypeToNone();
				Cancel = true;
				break;
			}
		}
		catch (Exception ex)
		{
			GuiTools.HandleUnexpectedException(this, ex, true);
		}
	}

	/// <summary>
	/// Runs the active info query for a left press on the active map and cancels the layout's own
	/// handling; right and middle presses are given to the layout in Select mode for the duration
	/// of the press.
	/// </summary>
	private void Handle_GuiComponentAccessor_LayoutMouseDown(Layout Layout, System.Windows.Forms.MouseEventArgs e, ref bool Cancel)
	{
		try
		{
			// Defaults to letting the layout handle the press; only the branches that act on the
			// press set it to true.
			Cancel = false;
			if (_CurrentLayoutControl == null || _CurrentLayoutControl.IsDisposed || !_CurrentLayoutControl.ApiLayout.Equals(Layout))
			{
				_CurrentLayoutControl = (LayoutControl)GuiComponentAccessor.Instance.GetLayoutControl(Layout);
				if (_CurrentLayoutControl == null)
				{
					return;
				}
			}
			if (_ClickType == InfoBrowserClickType.None)
			{
				return;
			}
			// The current mode is remembered and the layout is put into Select mode with the guard
			// cleared; with Cancel false, the layout handles this press, and the mouse up handler
			// restores the info mode.
			if (((System.Windows.Forms.MouseEventArgs)e).Button == System.Windows.Forms.MouseButtons.Right || ((System.Windows.Forms.MouseEventArgs)e).Button == System.Windows.Forms.MouseButtons.Middle)
			{
				_ClickTypeOnMouseDown = _ClickType;
				_LayoutClickTypeChangedHandlerActive = false;
				_CurrentLayoutControl.ClickType = LayoutClickType.Select;
				_LayoutClickTypeChangedHandlerActive = true;
				_ResetClickTypeWhenMouseUp = true;
				return;
			}
			if (_CurrentLayoutControl.ActiveMap == null)
			{
				return;
			}
			Point layoutPoint = _CurrentLayoutControl.DisplayContext.ToLayout(((System.Windows.Forms.MouseEventArgs)e).Location);
			if (!((LayoutElement)_CurrentLayoutControl.ActiveMap).Rectangle.IsPointInsideL(layoutPoint))
			{
				// A press outside the active map switches the layout to Select and clears its
				// active map. This assignment is not made with the guard cleared, so a
				// LayoutClickTypeChanged raised by it switches info mode off.
				_CurrentLayoutControl.ClickType = LayoutClickType.Select;
				_CurrentLayoutControl.ActiveMap = null;
				Cancel = true;
				return;
			}
			// Each branch first resets the checked list and refreshes the container when the
			// browser is hidden, so a newly shown browser starts from fresh checks.
			switch (_ClickType)
			{
			case InfoBrowserClickType.InfosByClick:
				if (!GuiManager.Instance.IsInfoBrowserVisible)
				{
					_navigationControl.ResetCheckedList();
					_layerSelectionsContainerControl.UpdateAll();
				}
				// The browser is made visible only when the tracked query ran; the press is
				// cancelled either way.
				if (GetInfo(layoutPoint))
				{
					SetInfoBrowserVisible();
				}
				Cancel = true;
				break;
			case InfoBrowserClickType.InfosByCircle:
				if (!GuiManager.Instance.IsInfoBrowserVisible)
				{
					_navigationControl.ResetCheckedList();
					_layerSelectionsContainerControl.UpdateAll();
				}
				if (GetInfoByCircle(layoutPoint))
				{
					SetInfoBrowserVisible();
				}
				Cancel = true;
				break;
			case InfoBrowserClickType.InfosByPolygon:
				if (!GuiManager.Instance.IsInfoBrowserVisible)
				{
					_navigationControl.ResetCheckedList();
					_layerSelectionsContainerControl.UpdateAll();
				}
				// For polygons, Cancel is set only on success, so a cancelled polygon leaves the
				// press to the layout.
				if (GetInfoByPolygon(layoutPoint))
				{
					SetInfoBrowserVisible();
					Cancel = true;
				}
				break;
			case InfoBrowserClickType.InfosInsideRegion:
				if (!GuiManager.Instance.IsInfoBrowserVisible)
				{
					_navigationControl.ResetCheckedList();
					_layerSelectionsContainerControl.UpdateAll();
				}
				// These query methods return nothing, so the browser is made visible whether or
				// not objects were found.
				GetInfoInsideRegion(layoutPoint);
				SetInfoBrowserVisible();
				Cancel = true;
				break;
			case InfoBrowserClickType.InfosInsideRadius:
				if (!GuiManager.Instance.IsInfoBrowserVisible)
				{
					_navigationControl.ResetCheckedList();
					_layerSelectionsContainerControl.UpdateAll();
				}
				GetInfoInsideRadius(layoutPoint);
				SetInfoBrowserVisible();
				Cancel = true;
				break;
			case InfoBrowserClickType.InfosInsideBuffer:
				if (!GuiManager.Instance.IsInfoBrowserVisible)
				{
					_navigationControl.ResetCheckedList();
					_layerSelectionsContainerControl.UpdateAll();
				}
				GetInfoInsideBuffer(layoutPoint);
				SetInfoBrowserVisible();
				Cancel = true;
				break;
			case InfoBrowserClickType.InfosWithinDriveDistance:
				if (!GuiManager.Instance.IsInfoBrowserVisible)
				{
					_navigationControl.ResetCheckedList();
					_layerSelectionsContainerControl.UpdateAll();
				}
				GetInfosWithinDriveDistance(layoutPoint);
				SetInfoBrowserVisible();
				Cancel = true;
				break;
			case InfoBrowserClickType.InfosWithinDriveTime:
				if (!GuiManager.Instance.IsInfoBrowserVisible)
				{
					_navigationControl.ResetCheckedList();
					_layerSelectionsContainerControl.UpdateAll();
				}
				GetInfosWithinDriveTime(layoutPoint);
				SetInfoBrowserVisible();
				Cancel = true;
				break;
			}
		}
		catch (Exception ex)
		{
			GuiTools.HandleUnexpectedException(this, ex, true);
		}
	}

	/// <summary>
	/// With a result display attached, results go there, and the browser pane is not shown.
	/// </summary>
	private void SetInfoBrowserVisible()
	{
		if (_resultDisplay == null)
		{
			GuiManager.Instance.IsInfoBrowserVisible = true;
		}
	}

	/// <summary>
	/// Ends a right or middle press started during info mode: the remembered mode comes back and
	/// the layout returns to click type None, with the guard cleared, so later moves are
	/// intercepted again.
	/// </summary>
	private void Handle_GuiComponentAccessor_LayoutMouseUp(Layout Layout, System.Windows.Forms.MouseEventArgs e, ref bool Cancel)
	{
		try
		{
			if (_ResetClickTypeWhenMouseUp)
			{
				_ClickType = _ClickTypeOnMouseDown;
				_LayoutClickTypeChangedHandlerActive = false;
				// Relies on _CurrentLayoutControl having been set by the mouse down that raised
				// the restore flag.
				_CurrentLayoutControl.ClickType = LayoutClickType.None;
				_LayoutClickTypeChangedHandlerActive = true;
				_ResetClickTypeWhenMouseUp = false;
			}
		}
		catch (Exception ex)
		{
			GuiTools.HandleUnexpectedException(this, ex, true);
		}
	}

	/// <summary>
	/// The tool key EditSelectClick switches info mode off directly, without going through the
	/// layout click type.
	/// </summary>
	private void Handle_GuiComponentAccessor_RegioToolClick(string ToolKey, CancelEventArgs cea)
	{
		try
		{
			if (ToolKey == "EditSelectClick")
			{
				_ClickType = InfoBrowserClickType.None;
			}
		}
		catch (Exception ex)
		{
			GuiTools.HandleUnexpectedException(this, ex, true);
		}
	}

	/// <summary>
	/// Closing the info browser pane returns the current layout to Select mode; _ClickType itself
	/// is not reset here.
	/// </summary>
	private void Handle_GuiComponentAccessor_AfterCloseDockableComponent(DockableComponent dc)
	{
		try
		{
			if (dc == DockableComponent.InfoBrowser && _CurrentLayoutControl != null)
			{
				_CurrentLayoutControl.ClickType = LayoutClickType.Select;
			}
		}
		catch (Exception ex)
		{
			GuiTools.HandleUnexpectedException(this, ex, true);
		}
	}

	/// <summary>
	/// Builds the toolbar. The manager's Tools collection holds the shared tool definitions, each
	/// with its image, and the toolbar and popup menus hold instances that refer to them by key;
	/// this is why captions and enablement are set through manager keys. The Infos popup holds the
	/// eight query modes and InfosSettings, InfosByCondition is a separate toolbar button, and the
	/// table context menu exists only as a manager tool.
	/// </summary>
	private void InitializeComponent()
	{
		components = new Container();
		ComponentResourceManager resources = new ComponentResourceManager(typeof(InfoBrowserControl));
		Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
		UltraToolbar ultraToolbar1 = new UltraToolbar("MainToolbar");
		PopupMenuTool popupMenuTool1 = new PopupMenuTool("Infos");
		ButtonTool buttonTool1 = new ButtonTool("InfosByCondition");
		ButtonTool buttonTool2 = new ButtonTool("Print");
		ButtonTool buttonTool3 = new ButtonTool("Copy");
		ButtonTool buttonTool4 = new ButtonTool("Paste");
		ButtonTool buttonTool5 = new ButtonTool("Remove");
		StateButtonTool stateButtonTool1 = new StateButtonTool("ReportView", "");
		ButtonTool buttonTool6 = new ButtonTool("SortAscending");
		ButtonTool buttonTool7 = new ButtonTool("SortDescending");
		ButtonTool buttonTool8 = new ButtonTool("FitInMap");
		ButtonTool buttonTool9 = new ButtonTool("SelectInMap");
		ButtonTool buttonTool10 = new ButtonTool("ShowInMap");
		ButtonTool buttonTool11 = new ButtonTool("ToggleStatistics");
		PopupMenuTool popupMenuTool2 = new PopupMenuTool("Arrange");
		PopupMenuTool popupMenuTool3 = new PopupMenuTool("Arrange");
		Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool12 = new ButtonTool("ArrangeHorizontal");
		ButtonTool buttonTool13 = new ButtonTool("ArrangeVertical");
		ButtonTool buttonTool26 = new ButtonTool("ArrangeTabs");
		ButtonTool buttonTool14 = new ButtonTool("ArrangeVertical");
		Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool15 = new ButtonTool("ArrangeHorizontal");
		Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool16 = new ButtonTool("ArrangeTabs");
		Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool17 = new ButtonTool("Print");
		Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool18 = new ButtonTool("Copy");
		Infragistics.Win.Appearance appearance7 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool19 = new ButtonTool("Remove");
		Infragistics.Win.Appearance appearance8 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool20 = new ButtonTool("SortAscending");
		Infragistics.Win.Appearance appearance9 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool21 = new ButtonTool("SortDescending");
		Infragistics.Win.Appearance appearance10 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool22 = new ButtonTool("FitInMap");
		Infragistics.Win.Appearance appearance11 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool23 = new ButtonTool("SelectInMap");
		Infragistics.Win.Appearance appearance12 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool24 = new ButtonTool("ShowInMap");
		Infragistics.Win.Appearance appearance13 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool25 = new ButtonTool("ToggleStatistics");
		Infragistics.Win.Appearance appearance14 = new Infragistics.Win.Appearance();
		StateButtonTool stateButtonTool2 = new StateButtonTool("ReportView", "");
		Infragistics.Win.Appearance appearance15 = new Infragistics.Win.Appearance();
		PopupMenuTool popupMenuTool4 = new PopupMenuTool("Infos");
		Infragistics.Win.Appearance appearance16 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool27 = new ButtonTool("InfosByClick");
		ButtonTool buttonTool28 = new ButtonTool("InfosByCircle");
		ButtonTool buttonTool29 = new ButtonTool("InfosByPolygon");
		ButtonTool buttonTool30 = new ButtonTool("InfosInsideRegion");
		ButtonTool buttonTool31 = new ButtonTool("InfosInsideRadius");
		ButtonTool buttonTool32 = new ButtonTool("InfosInsideBuffer");
		ButtonTool buttonTool33 = new ButtonTool("InfosInsideDriveDistance");
		ButtonTool buttonTool34 = new ButtonTool("InfosInsideDriveTime");
		ButtonTool buttonTool46 = new ButtonTool("InfosSettings");
		ButtonTool buttonTool35 = new ButtonTool("InfosByClick");
		Infragistics.Win.Appearance appearance17 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool36 = new ButtonTool("InfosByCircle");
		Infragistics.Win.Appearance appearance18 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool37 = new ButtonTool("InfosByPolygon");
		Infragistics.Win.Appearance appearance19 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool38 = new ButtonTool("InfosInsideRegion");
		Infragistics.Win.Appearance appearance20 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool39 = new ButtonTool("InfosInsideRadius");
		Infragistics.Win.Appearance appearance21 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool40 = new ButtonTool("InfosInsideBuffer");
		Infragistics.Win.Appearance appearance22 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool41 = new ButtonTool("InfosInsideDriveDistance");
		Infragistics.Win.Appearance appearance23 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool42 = new ButtonTool("InfosInsideDriveTime");
		Infragistics.Win.Appearance appearance24 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool43 = new ButtonTool("InfosByCondition");
		Infragistics.Win.Appearance appearance25 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool44 = new ButtonTool("InfosSettings");
		Infragistics.Win.Appearance appearance26 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool45 = new ButtonTool("Paste");
		Infragistics.Win.Appearance appearance27 = new Infragistics.Win.Appearance();
		ButtonTool buttonTool47 = new ButtonTool("FillUp");
		PopupMenuTool popupMenuTool5 = new PopupMenuTool("TableContextMenu");
		ButtonTool buttonTool48 = new ButtonTool("Copy");
		ButtonTool buttonTool49 = new ButtonTool("Paste");
		ButtonTool buttonTool50 = new ButtonTool("FillUp");
		InfoBrowser_Fill_Panel = new Panel();
		splitContainer1 = new SplitContainer();
		_InfoBrowser_Toolbars_Dock_Area_Top = new UltraToolbarsDockArea();
		ultraToolbarsManager1 = new UltraToolbarsManager(components);
		InfoBrowser_Fill_Panel.SuspendLayout();
		((ISupportInitialize)splitContainer1).BeginInit();
		splitContainer1.SuspendLayout();
		((ISupportInitialize)ultraToolbarsManager1).BeginInit();
		SuspendLayout();
		InfoBrowser_Fill_Panel.Controls.Add(splitContainer1);
		InfoBrowser_Fill_Panel.Cursor = Cursors.Default;
		resources.ApplyResources(InfoBrowser_Fill_Panel, "InfoBrowser_Fill_Panel");
		InfoBrowser_Fill_Panel.Name = "InfoBrowser_Fill_Panel";
		resources.ApplyResources(splitContainer1, "splitContainer1");
		splitContainer1.Name = "splitContainer1";
		_InfoBrowser_Toolbars_Dock_Area_Top.AccessibleRole = AccessibleRole.Grouping;
		_InfoBrowser_Toolbars_Dock_Area_Top.BackColor = Color.FromArgb(223, 233, 245);
		_InfoBrowser_Toolbars_Dock_Area_Top.DockedPosition = DockedPosition.Top;
		_InfoBrowser_Toolbars_Dock_Area_Top.ForeColor = SystemColors.ControlText;
		resources.ApplyResources(_InfoBrowser_Toolbars_Dock_Area_Top, "_InfoBrowser_Toolbars_Dock_Area_Top");
		_InfoBrowser_Toolbars_Dock_Area_Top.Name = "_InfoBrowser_Toolbars_Dock_Area_Top";
		_InfoBrowser_Toolbars_Dock_Area_Top.ToolbarsManager = ultraToolbarsManager1;
		ultraToolbarsManager1.AlwaysShowMenusExpanded = Infragistics.Win.DefaultableBoolean.True;
		appearance1.BackColor = Color.White;
		appearance1.BackColor2 = Color.White;
		ultraToolbarsManager1.Appearance = appearance1;
		ultraToolbarsManager1.DesignerFlags = 1;
		ultraToolbarsManager1.DockWithinContainer = this;
		ultraToolbarsManager1.LockToolbars = true;
		ultraToolbarsManager1.ShowFullMenusDelay = 500;
		ultraToolbarsManager1.ShowQuickCustomizeButton = false;
		ultraToolbarsManager1.Style = (ToolbarStyle)7;
		ultraToolbar1.DockedColumn = 0;
		ultraToolbar1.DockedRow = 0;
		ultraToolbar1.IsMainMenuBar = true;
		ultraToolbar1.NonInheritedTools.AddRange(new ToolBase[] { popupMenuTool1, buttonTool1, buttonTool2, buttonTool3, buttonTool4, buttonTool5, stateButtonTool1, buttonTool6, buttonTool7, buttonTool8, buttonTool9, buttonTool10, buttonTool11, popupMenuTool2 });
		ultraToolbar1.Settings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
		ultraToolbar1.Settings.AllowDockBottom = Infragistics.Win.DefaultableBoolean.False;
		ultraToolbar1.Settings.AllowDockLeft = Infragistics.Win.DefaultableBoolean.False;
		ultraToolbar1.Settings.AllowDockRight = Infragistics.Win.DefaultableBoolean.False;
		ultraToolbar1.Settings.AllowDockTop = Infragistics.Win.DefaultableBoolean.True;
		ultraToolbar1.Settings.AllowFloating = Infragistics.Win.DefaultableBoolean.False;
		ultraToolbar1.Settings.AllowHiding = Infragistics.Win.DefaultableBoolean.False;
		resources.ApplyResources(ultraToolbar1, "ultraToolbar1");
		ultraToolbarsManager1.Toolbars.AddRange(new UltraToolbar[] { ultraToolbar1 });
		ultraToolbarsManager1.ToolbarSettings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
		popupMenuTool3.DropDownArrowStyle = DropDownArrowStyle.Segmented;
		appearance2.Image = IconResources.windows_16;
		popupMenuTool3.SharedPropsInternal.AppearancesSmall.Appearance = appearance2;
		resources.ApplyResources(popupMenuTool3.SharedPropsInternal, "popupMenuTool3.SharedPropsInternal");
		popupMenuTool3.Tools.AddRange(new ToolBase[] { buttonTool12, buttonTool13, buttonTool26 });
		popupMenuTool3.ForceApplyResources = "SharedPropsInternal";
		appearance3.Image = IconResources.window_split_hor_16;
		buttonTool14.SharedPropsInternal.AppearancesSmall.Appearance = appearance3;
		resources.ApplyResources(buttonTool14.SharedPropsInternal, "buttonTool14.SharedPropsInternal");
		buttonTool14.ForceApplyResources = "SharedPropsInternal";
		appearance4.Image = IconResources.window_split_ver_16;
		buttonTool15.SharedPropsInternal.AppearancesSmall.Appearance = appearance4;
		resources.ApplyResources(buttonTool15.SharedPropsInternal, "buttonTool15.SharedPropsInternal");
		buttonTool15.ForceApplyResources = "SharedPropsInternal";
		appearance5.Image = resources.GetObject("appearance5.Image");
		buttonTool16.SharedPropsInternal.AppearancesSmall.Appearance = appearance5;
		resources.ApplyResources(buttonTool16.SharedPropsInternal, "buttonTool16.SharedPropsInternal");
		buttonTool16.ForceApplyResources = "SharedPropsInternal";
		appearance6.Image = IconResources.printer3_16;
		buttonTool17.SharedPropsInternal.AppearancesSmall.Appearance = appearance6;
		resources.ApplyResources(buttonTool17.SharedPropsInternal, "buttonTool17.SharedPropsInternal");
		buttonTool17.ForceApplyResources = "SharedPropsInternal";
		appearance7.Image = IconResources.copy_16;
		buttonTool18.SharedPropsInternal.AppearancesSmall.Appearance = appearance7;
		resources.ApplyResources(buttonTool18.SharedPropsInternal, "buttonTool18.SharedPropsInternal");
		buttonTool18.ForceApplyResources = "SharedPropsInternal";
		appearance8.Image = IconResources.delete_16;
		buttonTool19.SharedPropsInternal.AppearancesSmall.Appearance = appearance8;
		resources.ApplyResources(buttonTool19.SharedPropsInternal, "buttonTool19.SharedPropsInternal");
		buttonTool19.ForceApplyResources = "SharedPropsInternal";
		appearance9.Image = IconResources.sort_az_descending_16;
		buttonTool20.SharedPropsInternal.AppearancesSmall.Appearance = appearance9;
		resources.ApplyResources(buttonTool20.SharedPropsInternal, "buttonTool20.SharedPropsInternal");
		buttonTool20.ForceApplyResources = "SharedPropsInternal";
		appearance10.Image = IconResources.sort_az_descending2_16;
		buttonTool21.SharedPropsInternal.AppearancesSmall.Appearance = appearance10;
		resources.ApplyResources(buttonTool21.SharedPropsInternal, "buttonTool21.SharedPropsInternal");
		buttonTool21.ForceApplyResources = "SharedPropsInternal";
		appearance11.Image = IconResources.fit_in_selected_16;
		buttonTool22.SharedPropsInternal.AppearancesSmall.Appearance = appearance11;
		resources.ApplyResources(buttonTool22.SharedPropsInternal, "buttonTool22.SharedPropsInternal");
		buttonTool22.ForceApplyResources = "SharedPropsInternal";
		appearance12.Image = IconResources.earth2_select_16;
		buttonTool23.SharedPropsInternal.AppearancesSmall.Appearance = appearance12;
		resources.ApplyResources(buttonTool23.SharedPropsInternal, "buttonTool23.SharedPropsInternal");
		buttonTool23.ForceApplyResources = "SharedPropsInternal";
		appearance13.Image = IconResources.earth2_magglas_16;
		buttonTool24.SharedPropsInternal.AppearancesSmall.Appearance = appearance13;
		resources.ApplyResources(buttonTool24.SharedPropsInternal, "buttonTool24.SharedPropsInternal");
		buttonTool24.ForceApplyResources = "SharedPropsInternal";
		appearance14.Image = IconResources.document_chart_16;
		buttonTool25.SharedPropsInternal.AppearancesSmall.Appearance = appearance14;
		resources.ApplyResources(buttonTool25.SharedPropsInternal, "buttonTool25.SharedPropsInternal");
		buttonTool25.ForceApplyResources = "SharedPropsInternal";
		appearance15.Image = IconResources.document_orientation_portrait_16;
		stateButtonTool2.SharedPropsInternal.AppearancesSmall.Appearance = appearance15;
		resources.ApplyResources(stateButtonTool2.SharedPropsInternal, "stateButtonTool2.SharedPropsInternal");
		stateButtonTool2.SharedPropsInternal.DisplayStyle = (ToolDisplayStyle)5;
		stateButtonTool2.ForceApplyResources = "SharedPropsInternal";
		popupMenuTool4.DropDownArrowStyle = DropDownArrowStyle.Segmented;
		appearance16.Image = IconResources.information_blue_16;
		popupMenuTool4.SharedPropsInternal.AppearancesSmall.Appearance = appearance16;
		resources.ApplyResources(popupMenuTool4.SharedPropsInternal, "popupMenuTool4.SharedPropsInternal");
		popupMenuTool4.Tools.AddRange(new ToolBase[] { buttonTool27, buttonTool28, buttonTool29, buttonTool30, buttonTool31, buttonTool32, buttonTool33, buttonTool34, buttonTool46 });
		popupMenuTool4.ForceApplyResources = "SharedPropsInternal";
		appearance17.Image = IconResources.information_pointer_16;
		buttonTool35.SharedPropsInternal.AppearancesSmall.Appearance = appearance17;
		resources.ApplyResources(buttonTool35.SharedPropsInternal, "buttonTool35.SharedPropsInternal");
		buttonTool35.ForceApplyResources = "SharedPropsInternal";
		appearance18.Image = IconResources.information_circle_16;
		buttonTool36.SharedPropsInternal.AppearancesSmall.Appearance = appearance18;
		resources.ApplyResources(buttonTool36.SharedPropsInternal, "buttonTool36.SharedPropsInternal");
		buttonTool36.ForceApplyResources = "SharedPropsInternal";
		appearance19.Image = IconResources.information_poligon_16;
		buttonTool37.SharedPropsInternal.AppearancesSmall.Appearance = appearance19;
		resources.ApplyResources(buttonTool37.SharedPropsInternal, "buttonTool37.SharedPropsInternal");
		buttonTool37.ForceApplyResources = "SharedPropsInternal";
		appearance20.Image = IconResources.information_region_16;
		buttonTool38.SharedPropsInternal.AppearancesSmall.Appearance = appearance20;
		resources.ApplyResources(buttonTool38.SharedPropsInternal, "buttonTool38.SharedPropsInternal");
		buttonTool38.ForceApplyResources = "SharedPropsInternal";
		appearance21.Image = IconResources.information_radius_16;
		buttonTool39.SharedPropsInternal.AppearancesSmall.Appearance = appearance21;
		resources.ApplyResources(buttonTool39.SharedPropsInternal, "buttonTool39.SharedPropsInternal");
		buttonTool39.ForceApplyResources = "SharedPropsInternal";
		appearance22.Image = IconResources.information_buffer_161;
		buttonTool40.SharedPropsInternal.AppearancesSmall.Appearance = appearance22;
		resources.ApplyResources(buttonTool40.SharedPropsInternal, "buttonTool40.SharedPropsInternal");
		buttonTool40.ForceApplyResources = "SharedPropsInternal";
		appearance23.Image = IconResources.information_distance_16;
		buttonTool41.SharedPropsInternal.AppearancesSmall.Appearance = appearance23;
		resources.ApplyResources(buttonTool41.SharedPropsInternal, "buttonTool41.SharedPropsInternal");
		buttonTool41.ForceApplyResources = "SharedPropsInternal";
		appearance24.Image = IconResources.information_time_16;
		buttonTool42.SharedPropsInternal.AppearancesSmall.Appearance = appearance24;
		resources.ApplyResources(buttonTool42.SharedPropsInternal, "buttonTool42.SharedPropsInternal");
		buttonTool42.ForceApplyResources = "SharedPropsInternal";
		appearance25.Image = IconResources.info_by_condition_16;
		buttonTool43.SharedPropsInternal.AppearancesSmall.Appearance = appearance25;
		resources.ApplyResources(buttonTool43.SharedPropsInternal, "buttonTool43.SharedPropsInternal");
		buttonTool43.ForceApplyResources = "SharedPropsInternal";
		appearance26.Image = IconResources.information_settings_16;
		buttonTool44.SharedPropsInternal.AppearancesSmall.Appearance = appearance26;
		resources.ApplyResources(buttonTool44.SharedPropsInternal, "buttonTool44.SharedPropsInternal");
		buttonTool44.ForceApplyResources = "SharedPropsInternal";
		appearance27.Image = IconResources.clipboard_paste_16;
		buttonTool45.SharedPropsInternal.AppearancesSmall.Appearance = appearance27;
		resources.ApplyResources(buttonTool45.SharedPropsInternal, "buttonTool45.SharedPropsInternal");
		buttonTool45.ForceApplyResources = "SharedPropsInternal";
		resources.ApplyResources(buttonTool47.SharedPropsInternal, "buttonTool47.SharedPropsInternal");
		buttonTool47.ForceApplyResources = "SharedPropsInternal";
		resources.ApplyResources(popupMenuTool5.SharedPropsInternal, "popupMenuTool5.SharedPropsInternal");
		popupMenuTool5.Tools.AddRange(new ToolBase[] { buttonTool48, buttonTool49, buttonTool50 });
		popupMenuTool5.ForceApplyResources = "SharedPropsInternal";
		ultraToolbarsManager1.Tools.AddRange(new ToolBase[] { popupMenuTool3, buttonTool14, buttonTool15, buttonTool16, buttonTool17, buttonTool18, buttonTool19, buttonTool20, buttonTool21, buttonTool22, buttonTool23, buttonTool24, buttonTool25, stateButtonTool2, popupMenuTool4, buttonTool35, buttonTool36, buttonTool37, buttonTool38, buttonTool39, buttonTool40, buttonTool41, buttonTool42, buttonTool43, buttonTool44, buttonTool45, buttonTool47, popupMenuTool5 });
		ultraToolbarsManager1.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
		ultraToolbarsManager1.ToolClick += Handle_ultraToolbarsManager1_ToolClick;
		Controls.Add(InfoBrowser_Fill_Panel);
		Controls.Add(_InfoBrowser_Toolbars_Dock_Area_Top);
		Name = "InfoBrowserControl";
		resources.ApplyResources(this, "$this");
		InfoBrowser_Fill_Panel.ResumeLayout(false);
		((ISupportInitialize)splitContainer1).EndInit();
		splitContainer1.ResumeLayout(false);
		((ISupportInitialize)ultraToolbarsManager1).EndInit();
		ResumeLayout(false);
	}
}
