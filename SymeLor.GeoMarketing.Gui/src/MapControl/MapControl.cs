/*
 * Shows the element tree of one map (map layers, element groups, background maps and map tiles) in
 * a checkbox tree, with a property grid below it, and turns user actions in that tree into changes
 * of the map model. Assigning Map rebuilds the tree from the map's ElementRoot. Application and
 * GuiComponentAccessor events then keep it current, either by rebuilding or by refreshing node
 * appearances. Selection, check boxes, label edits, the context menu and drag and drop each write
 * to the model, mostly inside layout transactions, and several boolean flags mute re-entrant
 * handler calls during those updates. Within each group the tree order is the reverse of the
 * element order, so every insertion index converts between the two. Most context-menu actions are
 * first offered to plugins through an IntrinsicMenuController and run their own code only when no
 * plugin handled them.
 */
namespace SymeLor.GeoMarketing.Gui.MapControl {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Reflection;
	using System.Windows.Forms;
	using SymeLor.GeoMarketing.Api;
	using SymeLor.GeoMarketing.Gui.Properties;
	using SymeLor.GeoMarketing.Shared;
	using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;
	using LayerType = SymeLor.GeoMarketing.Api.LayerType;
	using WinTypes = SymeLor.GeoMarketing.Shared.WinTypes;
	using Infragistics.Win;
	using Infragistics.Win.UltraWinToolbars;
	using Resources = SymeLor.GeoMarketing.Gui.Properties.Resources;
	using Infragistics.Win.UltraWinTree;

	/// <summary> Widget for displaying map contents.</summary>
	/// <remarks>
	///	<list type="alterSet">
	///		<listheader>
	///			<term>Date</term>
	///			<description>Description</description>
	///		</listheader>
	///		<item>
	///			<term>2003-04-17</term>
	///			<description>Created (locale: de_DE)</description>
	///		</item>
	/// </list>
	/// </remarks>
	internal class MapControl : System.Windows.Forms.UserControl {
		#region Public Delegates

		/// <summary> Definition of the delegate to handle requests for the change of the presentation of a map layer.</summary>
		/// <param name="ml"> The map layer whose presentation to change</param>
		/// <param name="lpt"> The new type of presentation</param>
		/// <param name="Transparent"> true: The presentation is layer specific</param>
		public delegate void LayerPresentationChangeRequestHandler(MapLayer ml, LayerPresentationType lpt, bool Transparent);

		/// <summary> Definition of the delegate to handle requests for open the table window of an map layer.</summary>
		/// <param name="maplayers"> The map layers whose table window should be opened.</param>
		public delegate void OpenTableHandler(MapLayer[] maplayers);

		/// <summary> Definition of the delegate to handle requests for change the label columns of a map layer.</summary>
		/// <param name="ml"> The map layer whose label columns to change</param>
		public delegate void LabelColumnsChangeRequestHandler(MapLayer ml);

		/// <summary> Definition of the delegate to handle requests for change the quick info columns of a map layer.</summary>
		/// <param name="ml"> The map layer whose quick info columns to change</param>
		public delegate void QuickInfoColumnsChangeRequestHandler(MapLayer ml);

		/// <summary> Definition of the delegate to handle unexpected exceptions.</summary>
		/// <param name="sender"> The sender of the event</param>
		/// <param name="e"> The exception</param>
		public delegate void UnexpectedExceptionHandler(
			Object sender,
			System.Exception e);

		/// <summary> Definition of the delegate to handle the event 'Before map elements of the map will be removed from the map'.</summary>
		/// <param name="mapElements"> The list of affected map elements.</param>
		/// <param name="Cancel"> Set to true in the event handler to cancel removing of the map elements. </param>
		public delegate void BeforeRemoveMapElementsHandler(Collection<MapElement> mapElements, ref bool Cancel);

		/// <summary> Raised when the user chooses to copy a map layer.</summary>
		public delegate void CopyLayerHandler(MapLayer maplayer);

		/// <summary> Raised when the user chooses to paste a map layer.</summary>
		public delegate void PasteLayerHandler();

		/// <summary> Raised when the user chooses to export a map layer.</summary>
		public delegate void ExportLayerHandler(MapLayer maplayer);

		/// <summary> Raised when the widget gets the information if a MapLayer object is on the clipboard.</summary>
		public delegate void QueryMapLayerInClipboardHandler(ref bool isInClipboard);

		/// <summary> Raised when the widget has to know, which images (symbols) to draw in front of the node text.</summary>
		public delegate void QueryCustomImagesHandler(MapLayer mapLayer, Collection<CustomImageInfo> custImgInfo);

		/// <summary> Raised when the user chooses to go to the member layer.</summary>
		public delegate void GoToMemberLayerHandler(MapLayer mapLayer);

		/// <summary> Raised when the user chooses to go to an owner layer.</summary>
		public delegate void GoToOwnerLayerHandler(string layerKey);
		#endregion

		#region Private Data Members

		private System.Random _Random = new System.Random();

		/// <summary>
		/// Target of a drop or insertion: the group that receives the elements, and an index into
		/// that group's MapElements list. The index counts in element order, not in tree order.
		/// </summary>
		internal struct DragDestination {
			public MapElementGroup ParentGroup;
			public int Position;

			public DragDestination(MapElementGroup parentGroup, int position) {
				ParentGroup = parentGroup;
				Position = position;
			}
		}

		/// <summary>
		/// Holds the 16x16 pixels that the insertion arrow covers. They are captured before the
		/// arrow is drawn and painted back when it is erased.
		/// </summary>
		private System.Drawing.Bitmap _bmpSave = new Bitmap(16, 16);
		/// <summary>
		/// Y coordinate of the insertion marker now on screen, or -1 when none is drawn.
		/// DrawInsertionFeedback skips erasing while it is -1, and DragLeave and DragDrop reset it
		/// to -1 after erasing.
		/// </summary>
		private int _LastInsertionY = -1;
		/// <summary>
		/// Lets code that sets check states or the selection itself mute the matching tree handler.
		/// The EnableHandler_ methods return the old value so it can be restored afterwards.
		/// </summary>
		private bool _HandlerEnabled_Tree_AfterCheck = true;
		private bool _HandlerEnabled_Tree_AfterSelect = true;
		private bool _HandlerEnabled_Splitter_Moved = true;
		private bool _LayoutEventEnabled = true;
		private PropertyGrid propertyGrid1;
		private System.ComponentModel.IContainer components;
		private MyUltraTree treeLayers;
		private const float DEF_SPLITTER_FRACTION = 0.68f;
		private UltraToolbarsManager ultraToolbarsManager1;
		private UltraToolbarsDockArea _MapControl_Toolbars_Dock_Area_Left;
		private UltraToolbarsDockArea _MapControl_Toolbars_Dock_Area_Right;
		private UltraToolbarsDockArea _MapControl_Toolbars_Dock_Area_Top;
		private UltraToolbarsDockArea _MapControl_Toolbars_Dock_Area_Bottom;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private PopupMenuTool _ContextMenu;
		/// <summary>
		/// Orders the dragged elements in ShiftMapElements before they are moved.
		/// </summary>
		private MapElementComparer _MapElementComparer = new MapElementComparer();
		/// <summary>
		/// Refilled by the QueryLeftImages subscribers each time SetNodeImages runs for a layer.
		/// The click and tooltip code looks up handlers and texts by image index in whatever this
		/// list holds at that moment; the right-hand list below works the same way.
		/// </summary>
		private Collection<CustomImageInfo> _CustomLeftImagesInfos = new Collection<CustomImageInfo>();
		private Collection<CustomImageInfo> _CustomRightImagesInfos = new Collection<CustomImageInfo>();
		private SymeLor.GeoMarketing.Api.Map _Map;
		/// <summary>
		/// Cleared by ShiftMapElements while its transaction commits. A RebuildTree that runs
		/// during the commit then does not select the work layer, and the moved elements can be
		/// selected afterwards.
		/// </summary>
		private bool _selectWorklayerOnRebuild = true;
		/// <summary>
		/// While false, Raise_SelectionChanged does nothing. RebuildTree and SelectMapElements
		/// clear it during bulk node changes and afterwards raise a single event, and only if the
		/// selection really differs.
		/// </summary>
		private bool _selectionChangedEventEnabled = true;
		/// <summary>
		/// Stores the expanded node keys per map key, so that switching to another map and back
		/// reopens the same groups. When it is null, nothing is saved or restored.
		/// </summary>
		private ExpandedMapElementManager _ExpandedMapElementManager;

		/// <summary>
		/// Tree nodes directly above and below the insertion point of the current drag.
		/// SetDragDestNodes sets them; DrawInsertionFeedback and GetDragDestination read them.
		/// </summary>
		private UltraTreeNode _DragDestNode_Pred;
		private UltraTreeNode _DragDestNode_Succ;
		/// <summary>
		/// The node that was right-clicked last. Rename edits it, and ctxNewLayer places new layers
		/// relative to it.
		/// </summary>
		private UltraTreeNode _ContextMenuNode;
		/// <summary>
		/// Non-null between BeforeLabelEdit and AfterLabelEdit. IsNodeInEditMode reports it, and a
		/// drag start ends the edit before dragging.
		/// </summary>
		private UltraTreeNode _EditableNode = null;
		private UltraTreeNode _MouseDownNode;
		private System.Windows.Forms.ImageList _PresentationImages;
		private IntrinsicMenuController _IntrinsicMenuController;
		/// <summary>
		/// True only while AfterSelect makes the clicked layer the work layer. The
		/// MapLayerStateChanged handler checks it, so SelectionChanged is not raised twice for one
		/// click.
		/// </summary>
		private bool _SettingWorkLayerWhileSelecting;

		#endregion

		#region Public Events

		/// <summary> Raised when the widget has to know, for which map layer is the LayerPresentationType to change.</summary>
		public event LayerPresentationChangeRequestHandler LayerPresentationChangeRequest;

		/// <summary> Raised when the business layer has to know, for which map layer are the label columns to change.</summary>
		public event LabelColumnsChangeRequestHandler LabelColumnsChangeRequest;

		/// <summary> Raised when the business layer has to know, for which map layer are the quick info columns to change.</summary>
		public event QuickInfoColumnsChangeRequestHandler QuickInfoColumnsChangeRequest;

		/// <summary> Raised when the user wants to open the table window to a map layer.</summary>
		public event OpenTableHandler OpenTable;

		/// <summary> Raised when an unexpected exception was thrown in the widget.</summary>
		public event UnexpectedExceptionHandler UnexpectedException;

		/// <summary> Raised when this widget is removing elements of the map.</summary>
		public event BeforeRemoveMapElementsHandler BeforeRemoveMapElements;

		/// <summary> Raised when the widget has to know, which images (symbols) to draw in front of the node text.</summary>
		public event QueryCustomImagesHandler QueryLeftImages;

		/// <summary> Raised when the user chooses to copy a map layer.</summary>
		public event CopyLayerHandler CopyLayerClicked;

		/// <summary> Raised when the user chooses to paste a map layer.</summary>
		public event PasteLayerHandler PasteLayerClicked;

		/// <summary> Raised when the user chooses to export a map layer.</summary>
		public event ExportLayerHandler ExportLayerClicked;

		/// <summary> Raised when the widget has to know, which images (symbols) to draw after the node text.</summary>
		public event QueryCustomImagesHandler QueryRightImages;

		/// <summary> Raised when the widget gets the information if a MapLayer object is on the clipboard.</summary>
		public event QueryMapLayerInClipboardHandler QueryMapLayerInClipboard;

		/// <summary> Raised when the current map has changed.</summary>
		public event DefaultHandler ContentUpdated;

		/// <summary> Raised when the selection of map elements changes.</summary>
		public event CommonEventHandler SelectionChanged;

		/// <summary> Raised when the user chooses load default settings.</summary>
		public event CopyLayerHandler LoadDefaultSettingsClicked;

		/// <summary> Raised when the user chooses save default settings.</summary>
		public event CopyLayerHandler SaveDefaultSettingsClicked;

		/// <summary> Raised when the user chooses to go to the member layer.</summary>
		public event GoToMemberLayerHandler GoToMemberLayerClicked;

		/// <summary> Raised when the user chooses to go to an owner layer.</summary>
		public event GoToOwnerLayerHandler GoToOwnerLayerClicked;

		#endregion

		#region Construction
		/// <summary> Constructor.</summary>
		public MapControl() {
			// The splitter handler and the layout flag are switched off while the designer code
			// and the setup below create and size the child controls. Both are restored at the
			// end.
			bool prevSplitMovedHdlState = EnableHandler_Splitter_Moved(false);
			this._LayoutEventEnabled = false;

			//  This call is required by the Windows.Forms Designer.
			this.InitializeComponent();

			//nicht im Designer, Absturz vom Forms-Designer
			if (GuiManager.Instance == null) {
				// Without a GuiManager instance no listeners, context menu, presentation images or
				// plugin controller are created, and _LayoutEventEnabled stays false.
				return;
			}
			this.InitListeners();

			// TreeControl configuring.
			this.treeLayers.Override.ShowExpansionIndicator = ShowExpansionIndicator.CheckOnDisplay;
			this.treeLayers.Override.LabelEdit = DefaultableBoolean.True;
			this.treeLayers.Override.NodeStyle = NodeStyle.CheckBox;
			this.treeLayers.Override.SelectionType = SelectType.Extended;
			this.treeLayers.ShowLines = false;
			this.treeLayers.ShowRootLines = false;
			this.treeLayers.HideSelection = false;
			this.treeLayers.ImagePadding = 0;

			// The 16-pixel width is also the x position where DrawInsertionFeedback starts its
			// marker line.
			this.treeLayers.LeftImagesSize = new Size(16, 16);

			this.propertyGrid1.PropertySort = PropertySort.NoSort;
			this.propertyGrid1.Font = System.Drawing.SystemFonts.DefaultFont;

			// The control starts with the property panel collapsed.
			this.PropertiesVisible = false;

			this.CreateContextMenu();
			this.CreatePresentationImages();

			this._LayoutEventEnabled = true;
			this.EnableHandler_Splitter_Moved(prevSplitMovedHdlState);

			// Every drop-down and tool click calls into this controller for plugin overrides, so
			// it has to exist before the first menu opens.
			this._IntrinsicMenuController = new IntrinsicMenuController(ultraToolbarsManager1);

		}
		#endregion Construction

		#region Public Interface

		/// <summary> The <see cref="Map">map</see> whose contents to present.</summary>
		public SymeLor.GeoMarketing.Api.Map Map {
			get {
				return _Map;
			}
			set {
				// InitializingFromActiveMap reports true for the whole switch, including any
				// events raised while the tree is rebuilt.
				_initializingFromActiveMap = true;
				// Must run before _Map is replaced, because it stores the expanded keys under the
				// old map's key.
				this.SaveExpandedGroups();
				this._Map = value;
				if (this._Map != null) {
					this.Enabled = true;
					// Rebuilds without keeping the scroll position, then reapplies the expansion
					// saved for the new map and selects that map's work layer.
					this.RebuildTree(false);
					this.RestoreExpandedGroups();
					this.SelectWorkLayer();
				} else {
					// With no map, the grid and the tree are emptied and the control is disabled.
					// ContentUpdated is raised only on this path.
					this.propertyGrid1.SelectedObject = null;
					this.treeLayers.Nodes.Clear();
					this.Enabled = false;
					this.Raise_ContentUpdated();
				}
				this.UpdatePropertyGrid();
				_initializingFromActiveMap = false;
			}
		}

		public void SetDefaultWorkspace() {
			// Collapses the property panel, which leaves the tree at full height.
			PropertiesVisible = false;
		}

		private bool _initializingFromActiveMap;
		public bool InitializingFromActiveMap
		{
			get { return _initializingFromActiveMap; }
		}
		
		/// <summary> The <see cref="ExpandedMapElementManager">group manager</see> handling expanding map layer groups in the map control.</summary>
		public ExpandedMapElementManager ExpandedMapLayerGroups {
			get {
				return _ExpandedMapElementManager;
			}
			set {
				this._ExpandedMapElementManager = value;
			}
		}

		/// <summary> Returns the list of selected map layers.</summary>
		public MapLayer[] SelectedMapLayers {
			get {
				return this.GetSelectedMapLayers();
			}
		}

		/// <summary> The selected map elements.</summary>
		public Collection<MapElement> SelectedMapElements {
			get {
				return this.GetSelectedMapElements();
			}
			set {
				this.SelectMapElements(value, true);
			}
		}

		/// <summary> The selected map elements with group elements resolved.</summary>
		public Collection<MapElement> SelectedMapElementsFlat {
			get {
				return this.GetSelectedMapElements_ResolveGroups();
			}
		}

		/// <summary> Clear the selection of map elements.</summary>
		public void ClearSelection() {
			this.treeLayers.SelectedNodes.Clear();
		}

		/// <summary> Brings the specified map element into view, i.e. if expanding nodes is necessary its done.</summary>
		public void BringMapElementIntoView(MapElement mapElement) {
			if (mapElement == null) {
				return;
			}

			// The lookup works because every node's key equals its element's key (see CreateNode).
			// Only the immediate parent is expanded here before BringIntoView is called.
			UltraTreeNode node = treeLayers.GetNodeByKey(mapElement.Key);
			if (node != null) {
				if (node.Parent != null) {
					if (!node.Parent.Expanded) {
						node.Parent.Expanded = true;
					}
				}
				node.BringIntoView();
			}
		}

		/// <summary> Gets or sets the visibility of the property grid on bottom of the tree widget.</summary>
		public bool PropertiesVisible {
			get {
				return this.propertyGrid1.Visible;
			}
			set {
				// Collapsing Panel2 hides the grid and gives its space to the tree.
				if (value) {
					splitContainer1.Panel2Collapsed = false;
				} else {
					splitContainer1.Panel2Collapsed = true;
				}
			}
		}

		/// <summary> Change the name of the resource.</summary>
		/// <param name="resourceKey"> The key of the resource whose name should be changed.</param>
		/// <param name="newName"> The new name.</param>
		public void ChangeResourceName(string resourceKey, string newName) {
			// Starts the recursive rename at the root nodes.
			this.ChangeResourceName(this.treeLayers.Nodes, resourceKey, newName);
		}

		/// <summary> Returns true, when the TreeNodes is in edit mode.</summary>
		public bool IsNodeInEditMode {
			get {
				return _EditableNode != null;
			}
		}

		public void UpdateNodeAppearances() {
			// Reapplies the colors, fonts, images and check states of every node from the current
			// model, without rebuilding the tree.
			this.UpdateStates();
		}

		public Control TreeControl
		{
			get { return treeLayers; }
		}

		public IntrinsicMenuController IntrinsicMenuController
		{
			get { return _IntrinsicMenuController; }
		}
		#endregion Public Interface

		#region Internal properties
		
		internal System.Windows.Forms.ImageList PresentationImageList
		{
			get { return _PresentationImages; }
		}

		#endregion

		#region Private Interface

		/// <summary>
		/// Subscribes to tree, toolbar and grid events, and to the application-wide
		/// GuiComponentAccessor and RegioApplication events. Dispose removes the global
		/// subscriptions again, so any global event added here must also be removed there.
		/// </summary>
		private void InitListeners() {
			this.treeLayers.BeforeSelect += new BeforeNodeSelectEventHandler(Handle_treeLayers_BeforeSelect);
			this.treeLayers.BeforeExpand += new Infragistics.Win.UltraWinTree.BeforeNodeChangedEventHandler(Handle_treeLayers_BeforeExpand);
			this.treeLayers.AfterSelect += new AfterNodeSelectEventHandler(Handle_treeLayers_AfterSelect);
			this.treeLayers.MouseMove += new System.Windows.Forms.MouseEventHandler(Handle_treeLayers_MouseMove);
			this.treeLayers.MouseDown += new System.Windows.Forms.MouseEventHandler(Handle_treeLayers_MouseDown);
			this.treeLayers.SelectionDragStart += new EventHandler(Handle_treeLayers_SelectionDragStart);
			this.treeLayers.DragOver += new System.Windows.Forms.DragEventHandler(Handle_treeLayers_DragOver);
			this.treeLayers.DragLeave += new EventHandler(Handle_treeLayers_DragLeave);
			this.treeLayers.DragDrop += new System.Windows.Forms.DragEventHandler(Handle_treeLayers_DragDrop);
			this.treeLayers.Scroll += new TreeScrollEventHandler(Handle_treeLayers_Scroll);
			this.treeLayers.BeforeLabelEdit += new Infragistics.Win.UltraWinTree.BeforeNodeChangedEventHandler(Handle_treeLayers_BeforeLabelEdit);
			this.treeLayers.AfterLabelEdit += new AfterNodeChangedEventHandler(Handle_treeLayers_AfterLabelEdit);
			this.treeLayers.AfterCheck += new AfterNodeChangedEventHandler(Handle_treeLayers_AfterCheck);
			this.treeLayers.DoubleClick += new EventHandler(Handle_treeLayers_DoubleClick);
			this.ultraToolbarsManager1.BeforeToolDropdown += new BeforeToolDropdownEventHandler(Handle_ultraToolbarsManager1_BeforeToolDropdown);
			this.ultraToolbarsManager1.ToolClick += new ToolClickEventHandler(Handle_ultraToolbarsManager1_ToolClick);
			this.propertyGrid1.PropertyValueChanged += new PropertyValueChangedEventHandler(Handle_propertyGrid1_PropertyValueChanged);

			this.Layout += new LayoutEventHandler(Handle_MapControl_Layout);

			GuiComponentAccessor.Instance.ActiveMapChanged += new GuiComponentAccessor.ActiveMapChangedHandler(this.Handle_GuiComponentAccessor_ActiveMapChanged);
			GuiComponentAccessor.Instance.ResourceActivated += new GuiComponentAccessor.ResourceActivatedHandler(this.Handle_GuiComponentAccessor_ResourceActivated);
			GuiComponentAccessor.Instance.ResourceVisibleChanged += new GuiComponentAccessor.ResourceVisibleChangedHandler(this.Handle_GuiComponentAccessor_ResourceVisibleChanged);

			GuiManager.RegioApplication.MapContentChanged += new MapContentChangedHandler(Handle_Application_MapContentChanged);
			GuiManager.RegioApplication.ResourceRenamed += new ResourceRenamedHandler(Handle_Application_ResourceRenamed);
			GuiManager.RegioApplication.MapLayerStateChanged += new MapLayerStateChangedHandler(Handle_Application_MapLayerStateChanged);
			GuiManager.RegioApplication.AfterChangeMapLayerState += new MapLayersStateChangeHandler(this.Handle_Application_AfterChangeMapLayerState);
            GuiManager.RegioApplication.MapElementsVisibilityChanged += new MapViewChangedHandler(Handle_RegioApplication_MapElementsVisibilityChanged);
			GuiManager.RegioApplication.LayoutElementsDeleting += new LayoutElementsDeletingHandler(Handle_Application_LayoutElementsDeleting);
			GuiManager.RegioApplication.LayerSegmentationChanged += new LayerSegmentationChangedHandler(Handle_Application_LayerSegmentationChanged);
			GuiManager.RegioApplication.ZoomRectChanged += new ZoomRectChangedHandler(Handle_Application_ZoomRectChanged);
			GuiManager.RegioApplication.ProjectContentChanged += new ProjectContentChangedHandler(Handle_Application_ProjectContentChanged);
        }

		#region Handler

		/// <summary>
		/// Returns the previous state so the caller can restore it after a programmatic change.
		/// </summary>
		private bool EnableHandler_Tree_AfterSelect(bool enable) {
			bool oldValue = _HandlerEnabled_Tree_AfterSelect;
			_HandlerEnabled_Tree_AfterSelect = enable;
			return oldValue;

		}
		private bool HandlerEnabled_Tree_AfterSelect() {
			return _HandlerEnabled_Tree_AfterSelect;
		}

		private bool EnableHandler_Tree_AfterCheck(bool enable) {
			bool oldValue = _HandlerEnabled_Tree_AfterCheck;
			_HandlerEnabled_Tree_AfterCheck = enable;
			return oldValue;

		}
		private bool HandlerEnabled_Tree_AfterCheck() {
			return _HandlerEnabled_Tree_AfterCheck;
		}

		private bool EnableHandler_Splitter_Moved(bool enable) {
			bool oldValue = _HandlerEnabled_Splitter_Moved;
			_HandlerEnabled_Splitter_Moved = enable;
			return oldValue;

		}
		private bool HandlerEnabled_Splitter_Moved() {
			return _HandlerEnabled_Splitter_Moved;
		}

		/// <summary>
		/// Recomputes the enabled state and captions of the tools each time a menu opens. The
		/// selection-dependent tools are disabled first, and each is then re-enabled only if its
		/// condition holds, unless the plugin controller forces a state, which
		/// IsToolEnabledStateDefinedByPlugin applies itself.
		/// </summary>
		private void Handle_ultraToolbarsManager1_BeforeToolDropdown(object sender, BeforeToolDropdownEventArgs e) {
			if (this.Map == null || this.Map.IsDisposed) {
				return;
			}
			try {
				// Baseline with everything off, so any tool whose condition fails below stays
				// disabled.
				this.ultraToolbarsManager1.Tools["CreateLayerGroup"].SharedProps.Enabled = false;
				this.ultraToolbarsManager1.Tools["ResolveLayerGroup"].SharedProps.Enabled = false;

				this.ultraToolbarsManager1.Tools["Rename"].SharedProps.Enabled = false;
				this.ultraToolbarsManager1.Tools["Remove"].SharedProps.Enabled = false;

				this.ultraToolbarsManager1.Tools["CopyLayer"].SharedProps.Enabled = false;
				this.ultraToolbarsManager1.Tools["PasteLayer"].SharedProps.Enabled = false;
				this.ultraToolbarsManager1.Tools["ExportLayer"].SharedProps.Enabled = false;

				this.ultraToolbarsManager1.Tools["OpenTable"].SharedProps.Enabled = false;

				this.ultraToolbarsManager1.Tools["Properties"].SharedProps.Enabled = false;

				this.ultraToolbarsManager1.Tools["LoadDefaults"].SharedProps.Enabled = false;
				this.ultraToolbarsManager1.Tools["SaveDefaults"].SharedProps.Enabled = false;

				if (!IsToolEnabledStateDefinedByPlugin("CreateLayerGroup")) {
					this.ultraToolbarsManager1.Tools["CreateLayerGroup"].SharedProps.Enabled = this.CanCreateGroup();
				}
				if (!IsToolEnabledStateDefinedByPlugin("ResolveLayerGroup")) {
					this.ultraToolbarsManager1.Tools["ResolveLayerGroup"].SharedProps.Enabled = this.CanResolveGroups();
				}
				// Rename needs exactly one selected node, and that node must hold a layer or a
				// group.
				if (this.treeLayers.SelectedNodes.Count == 1 && !IsToolEnabledStateDefinedByPlugin("Rename")) {
					this.ultraToolbarsManager1.Tools["Rename"].SharedProps.Enabled =
						((this.treeLayers.SelectedNodes[0].Tag is MapLayer)
						|| (this.treeLayers.SelectedNodes[0].Tag is MapElementGroup));
				}

				if (this.treeLayers.SelectedNodes.Count == 1) {
					if (this.treeLayers.SelectedNodes[0].Tag is MapLayer) {
						MapLayer ml = (MapLayer)this.treeLayers.SelectedNodes[0].Tag;

						if (!IsToolEnabledStateDefinedByPlugin("CopyLayer")) {
							this.ultraToolbarsManager1.Tools["CopyLayer"].SharedProps.Enabled = true;
						}
						if (!IsToolEnabledStateDefinedByPlugin("ExportLayer")) {
							this.ultraToolbarsManager1.Tools["ExportLayer"].SharedProps.Enabled = true;
						}
						if (!IsToolEnabledStateDefinedByPlugin("LoadDefaults")) {
							this.ultraToolbarsManager1.Tools["LoadDefaults"].SharedProps.Enabled = true;
						}
						if (!IsToolEnabledStateDefinedByPlugin("SaveDefaults")) {
							this.ultraToolbarsManager1.Tools["SaveDefaults"].SharedProps.Enabled = true;
						}
						// With one layer selected, the copy and export captions come from the
						// string table with the underlying Layer's name filled in.
						this.ultraToolbarsManager1.Tools["CopyLayer"].SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxCopyLayer_Active", ml.Layer.Name);
						this.ultraToolbarsManager1.Tools["ExportLayer"].SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxExportLayer_Active", ml.Layer.Name);
					} else {
						// A single selected node that is not a layer forces copy and export off
						// without asking the plugin controller, and restores their inactive
						// captions.
						this.ultraToolbarsManager1.Tools["CopyLayer"].SharedProps.Enabled = false;
						this.ultraToolbarsManager1.Tools["ExportLayer"].SharedProps.Enabled = false;
						this.ultraToolbarsManager1.Tools["CopyLayer"].SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxCopyLayer_Inactive");
						this.ultraToolbarsManager1.Tools["ExportLayer"].SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxExportLayer_Inactive");
					}
				}

				// Paste depends only on the clipboard query, not on the selection.
				if (this.IsMapLayerInClipboard() && !IsToolEnabledStateDefinedByPlugin("PasteLayer")) {
					this.ultraToolbarsManager1.Tools["PasteLayer"].SharedProps.Enabled = true;
				}

				// Remove and Properties need any selection. OpenTable also needs the first
				// selected node to be a layer.
				if (this.treeLayers.SelectedNodes.Count > 0) {
					if (!IsToolEnabledStateDefinedByPlugin("Remove")) {
						this.ultraToolbarsManager1.Tools["Remove"].SharedProps.Enabled = true;
					}
					if (treeLayers.SelectedNodes[0].Tag is MapLayer) {
						if (!IsToolEnabledStateDefinedByPlugin("OpenTable")) {
							this.ultraToolbarsManager1.Tools["OpenTable"].SharedProps.Enabled = true;
						}
					}
					if (!IsToolEnabledStateDefinedByPlugin("Properties")) {
						this.ultraToolbarsManager1.Tools["Properties"].SharedProps.Enabled = true;
					}
					((StateButtonTool)this.ultraToolbarsManager1.Tools["Properties"]).Checked = this.PropertiesVisible;
				}

				// Creating new layers is always offered unless a plugin decides otherwise.
				if (!IsToolEnabledStateDefinedByPlugin("NewLayer_Point")) {
					this.ultraToolbarsManager1.Tools["NewLayer_Point"].SharedProps.Enabled = true;
				}
				if (!IsToolEnabledStateDefinedByPlugin("NewLayer_Line")) {
					this.ultraToolbarsManager1.Tools["NewLayer_Line"].SharedProps.Enabled = true;
				}
				if (!IsToolEnabledStateDefinedByPlugin("NewLayer_Polygon")) {
					this.ultraToolbarsManager1.Tools["NewLayer_Polygon"].SharedProps.Enabled = true;
				}
				if (!IsToolEnabledStateDefinedByPlugin("NewLayer_Object")) {
					this.ultraToolbarsManager1.Tools["NewLayer_Object"].SharedProps.Enabled = true;
				}
				//Segmentation, TFS-2316
				if (!IsToolEnabledStateDefinedByPlugin("NewLayer_SegmentedPolygon")) {
					this.ultraToolbarsManager1.Tools["NewLayer_SegmentedPolygon"].SharedProps.Enabled = true;
				}

				if (!IsToolEnabledStateDefinedByPlugin("GoToMemberLayer")) {
					this.ultraToolbarsManager1.Tools["GoToMemberLayer"].SharedProps.Enabled = true;
				}
				if (!IsToolEnabledStateDefinedByPlugin("GoToOwnerLayerPopup")) {
					this.ultraToolbarsManager1.Tools["GoToOwnerLayerPopup"].SharedProps.Enabled = true;
				}
				// The owner-layer items are rebuilt on every drop-down. The popup is emptied,
				// every tool in the manager whose key starts with the GoToOwnerLayer- prefix is
				// removed, and new tools are created for the current work layer.
				PopupMenuTool goToOwnerLayerPopup = (PopupMenuTool)this.ultraToolbarsManager1.Tools["GoToOwnerLayerPopup"];
				goToOwnerLayerPopup.Tools.Clear();

				//remove forgotten goToOwnerLayer tools
				List<ToolBase> ownerTools = new List<ToolBase>();
				foreach (ToolBase tool in this.ultraToolbarsManager1.Tools) {
					if (tool.Key.StartsWith("GoToOwnerLayer-")) {
						ownerTools.Add(tool);
					}
				}
				foreach (ToolBase tool in ownerTools) {
					this.ultraToolbarsManager1.Tools.Remove(tool);
				}

				//add tool for owner of work link layer
				if ((this.Map.WorkLayer != null) && (this.Map.WorkLayer.Layer.OwnerLayer != null)) {
					// The key suffix after the prefix is the owner layer's key, which
					// ctxGoToOwnerLayer recovers by stripping the prefix. The Tag carries the
					// Layer object for plugins.
					ButtonTool gotoOwnerLayerTool = new ButtonTool("GoToOwnerLayer-" + this.Map.WorkLayer.Layer.OwnerLayer.Key);
					gotoOwnerLayerTool.Tag = this.Map.WorkLayer.Layer.OwnerLayer;
					gotoOwnerLayerTool.SharedProps.Caption = this.Map.WorkLayer.Layer.OwnerLayer.Name;
					this.ultraToolbarsManager1.Tools.Add(gotoOwnerLayerTool);
					goToOwnerLayerPopup.Tools.AddTool(gotoOwnerLayerTool.Key);
				}

				//add tools for alternative owner of work link layer
				if (this.Map.WorkLayer != null) {
					// Each alternative owner layer of the work layer gets its own item, after the
					// main owner.
					foreach (Layer ownerLayer in this.Map.WorkLayer.Layer.AlternativeOwnerLayers) {
						ButtonTool gotoOwnerLayerTool = new ButtonTool("GoToOwnerLayer-" + ownerLayer.Key);
						gotoOwnerLayerTool.Tag = ownerLayer;
						gotoOwnerLayerTool.SharedProps.Caption = ownerLayer.Name;
						this.ultraToolbarsManager1.Tools.Add(gotoOwnerLayerTool);
						goToOwnerLayerPopup.Tools.AddTool(gotoOwnerLayerTool.Key);
					}
				}
				// The popup is enabled exactly when at least one owner item exists, which
				// overrides the plugin check made above.
				if (goToOwnerLayerPopup.Tools.Count == 0) {
					goToOwnerLayerPopup.SharedProps.Enabled = false;
				} else {
					goToOwnerLayerPopup.SharedProps.Enabled = true;
				}
				//end 'work link'



				if (this.Map.WorkLayer != null) {
					// Applied last, so a work layer that is a base layer disables the member-layer
					// item even when the default rule or a plugin enabled it.
					if (this.Map.WorkLayer.Layer.IsBaseLayer) {
						this.ultraToolbarsManager1.Tools["GoToMemberLayer"].SharedProps.Enabled = false;
					}
				}
			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void Handle_ultraToolbarsManager1_ToolClick(object sender, ToolClickEventArgs e) {
			if (this.Map == null || this.Map.IsDisposed) {
				return;
			}
			try {
				// Dispatches by tool key. Each ctx method receives its key so it can first offer
				// the click to plugins.
				switch (e.Tool.Key) {
					case "Properties":
						ctxShowProperties(((StateButtonTool)e.Tool).Checked, "Properties");
						break;
					case "CreateLayerGroup":
						ctxCreateLayerGroup("CreateLayerGroup");
						break;
					case "ResolveLayerGroup":
						ctxResolveSelectedLayerGroup("ResolveLayerGroup");
						break;
					case "Rename":
						ctxRename("Rename");
						break;
					case "Remove":
						ctxRemove("Remove");
						break;
					case "OpenTable":
						ctxOpenTable("OpenTable");
						break;
					case "NewLayer_Polygon":
						ctxNewLayer(SymeLor.GeoMarketing.Api.LayerType.Polygon, "NewLayer_Polygon");
						break;
					case "NewLayer_Point":
						ctxNewLayer(SymeLor.GeoMarketing.Api.LayerType.Point, "NewLayer_Point");
						break;
					case "NewLayer_Line":
						ctxNewLayer(SymeLor.GeoMarketing.Api.LayerType.Line, "NewLayer_Line");
						break;
					case "NewLayer_Object":
						ctxNewLayer(SymeLor.GeoMarketing.Api.LayerType.Object, "NewLayer_Object");
						break;
					case "CopyLayer":
						ctxCopyLayer("CopyLayer");
						break;
					case "PasteLayer":
						ctxPasteLayer("PasteLayer");
						break;
					case "ExportLayer" :
						ctxExportLayer("ExportLayer");
						break;
					case "NewLayer_SegmentedPolygon":
						// Passes the same layer type as plain polygons. ctxNewLayer recognises
						// this key and turns segmentation on.
						ctxNewLayer(SymeLor.GeoMarketing.Api.LayerType.Polygon, "NewLayer_SegmentedPolygon");
						break;
					case "LoadDefaults":
						ctxLoadDefaults("LoadDefaults");
						break;
					case "SaveDefaults":
						ctxSaveDefaults("SaveDefaults");
						break;
					case "AssignLayerFormat":
						ctxAssignLayerFormat("AssignLayerFormat");
						break;
					case "GoToMemberLayer":
						ctxGoToMemberLayer("GoToMemberLayer");
						break;
				}

				// Owner-layer tools have per-layer keys, so they are matched by prefix after the
				// switch.
				if (e.Tool.Key.StartsWith("GoToOwnerLayer-")) {
					ctxGoToOwnerLayer(e.Tool);
				}

			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void Handle_MapControl_Layout(object sender, System.Windows.Forms.LayoutEventArgs e) {
            try
            {
                if (this._LayoutEventEnabled)
                { }
            }
            catch (System.Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
		}

		//UltraTree-Event
		private void Handle_treeLayers_BeforeExpand(object sender, Infragistics.Win.UltraWinTree.CancelableNodeEventArgs e) {
			if (Map == null || Map.IsDisposed) {
				return;
			}

			// Background map nodes and background map elements may expand only while
			// Tools.IsKeyDown reports Tools.KEY_VIRT_X held.
			if ((e.TreeNode.Tag is BackgroundMap) || ((MapElement)e.TreeNode.Tag).IsBackgroundMapElement) {
				if (!Tools.IsKeyDown(Tools.KEY_VIRT_X)) {
					e.Cancel = true;
				}
			}

			// BackgroundMap nodes are then refused regardless of that key. The key therefore only
			// matters for background map elements that are not BackgroundMap objects.
			if (e.TreeNode.Tag is BackgroundMap) {
				e.Cancel = true;
			}
		}

		//UltraTree-Event
		private void Handle_treeLayers_BeforeSelect(object sender, BeforeSelectEventArgs e) {
			if (Map == null || Map.IsDisposed) {
				return;
			}

			// Uses the current mouse position, so the node under the pointer decides, also for
			// selection changes that did not come from a click.
			Point p = this.treeLayers.PointToClient(Control.MousePosition);
			UltraTreeNode node = this.treeLayers.GetNodeFromPoint(p);

			// Clicks on custom images are handled by MouseDown as buttons and must not change the
			// selection.
			if (node != null && IsPointInCustomImage(node, p)) {
				e.Cancel = true;
				return;
			}

			// Background map elements cannot be selected at all.
			if (node != null && ((MapElement) node.Tag).IsBackgroundMapElement) {
				e.Cancel = true;
				return;
			}
		}

		//UltraTree-Event
		private void Handle_treeLayers_AfterSelect(object sender, Infragistics.Win.UltraWinTree.SelectEventArgs e) {
			if (Map == null || Map.IsDisposed) {
				return;
			}

			try {
				if (!HandlerEnabled_Tree_AfterSelect()) {
					return;
				}

				//Wenn modifier keys gedrückt sind, dann ists wahrsch eine multiselect, deshalb _kein_ work-layer setzen. TFS 2524 + 2551
				if (Tools.IsControlKeyDown() || Tools.IsShiftKeyDown()) {
					// A selection with Ctrl or Shift held only refreshes the work layer's node,
					// the grid and the listeners. The work layer itself stays unchanged.
					UpdateWorkLayerState();
					this.UpdatePropertyGrid();
					this.Raise_SelectionChanged();
					return;
				}

				// A plain selection of exactly one layer makes it the work layer. The flag keeps
				// the MapLayerStateChanged handler from raising SelectionChanged, which is raised
				// once below instead.
				if ((e.NewSelections.Count == 1) && (e.NewSelections[0].Tag is MapLayer)) {
					MapLayer ml = (MapLayer)e.NewSelections[0].Tag;
					this._SettingWorkLayerWhileSelecting = true;
					ml.IsWorkLayer = true;
					this._SettingWorkLayerWhileSelecting = false;
				}
				UpdateWorkLayerState();
				this.UpdatePropertyGrid();
				this.Raise_SelectionChanged();
			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void Handle_treeLayers_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			if (Map == null || Map.IsDisposed) {
				return;
			}

			try {
				if (!this.Enabled) {
					return;
				}
				UltraTreeNode node = this.treeLayers.GetNodeFromPoint(e.Location);
				// Shows or clears the tooltip for a custom image under the pointer.
				CustomImage_MouseMove(node, e.Location);
			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void Handle_treeLayers_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			if (Map == null || Map.IsDisposed) {
				return;
			}

			try {
				// Reset first, so it stays null whenever the press hits no node or hits a custom
				// image.
				this._MouseDownNode = null;
				if (!this.Enabled) {
					return;
				}

				UltraTreeNode node = this.treeLayers.GetNodeFromPoint(e.Location);
				if (node == null) {
					return;
				}

				// A custom-image handler that sets Cancel consumes the press, and neither
				// selection nor the context menu follows.
				if (CustomImageClickProcessed(node, e.Location)) {
					return;
				}

				this._MouseDownNode = node;

				//Right button operates on node below mouse-pointer.
				if (e.Button == MouseButtons.Right) {
					// Right-clicking an unselected node replaces the selection with that node. The
					// clearing runs with AfterSelect muted, so only the final selection of this
					// node triggers the work-layer and grid updates.
					if (!node.Selected) {
						this.EnableHandler_Tree_AfterSelect(false);
						this.treeLayers.SelectedNodes.Clear();
						this.EnableHandler_Tree_AfterSelect(true);
						node.Selected = true;
					}
					// Remembered for Rename and for placing new layers, then the context popup
					// opens.
					this._ContextMenuNode = node;
					this._ContextMenu.ShowPopup();
				}

			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void Handle_treeLayers_SelectionDragStart(object sender, EventArgs e) {
			if (Map == null || Map.IsDisposed) {
				return;
			}

			try {
				if (this._EditableNode != null) {
					// An open label edit is ended before the drag begins.
					this._EditableNode.EndEdit(false);
				}
				// The drag payload is an ArrayList of the selected nodes' model objects. DragOver
				// and DragDrop recognise this control's own drags by that type.
				ArrayList objects = new ArrayList();
				foreach (UltraTreeNode nodeI in this.treeLayers.SelectedNodes) {
					objects.Add(nodeI.Tag);
				}
				this.treeLayers.DoDragDrop(objects, System.Windows.Forms.DragDropEffects.Copy | System.Windows.Forms.DragDropEffects.Move);

			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void Handle_treeLayers_DragOver(object sender, System.Windows.Forms.DragEventArgs e) {
			if (Map == null || Map.IsDisposed) {
				return;
			}

			try {
				if (this._Map == null) {
					e.Effect = DragDropEffects.None;
					return;
				}

				// Accepts layer resources from the project explorer, this control's own element
				// lists, background maps not hosted by another map, template folders and files,
				// tile providers, and importable files. Each accepted case moves the insertion
				// marker only when the target slot changed.
				if (e.Data.GetDataPresent(typeof(ProjectExplorerDragObject))) {
					ProjectExplorerDragObject po = (ProjectExplorerDragObject)e.Data.GetData(typeof(ProjectExplorerDragObject));
					if (po.ResourceType == ProjectResourceType.Layer) {
						e.Effect = DragDropEffects.Move;
						bool changed = SetDragDestNodes(this.treeLayers.PointToClient(new Point(e.X, e.Y)));
						if (changed) {
							// Erases the old marker at _LastInsertionY first, then draws it at the
							// new slot.
							this.DrawInsertionFeedback(true);
							this.DrawInsertionFeedback(false);
						}
					}
				} else if (e.Data.GetDataPresent(typeof(ArrayList))) {
					ArrayList objects = (ArrayList)e.Data.GetData(typeof(ArrayList));
					if (objects == null || objects.Count == 0) {
						return;
					}
					if (objects[0] is MapLayer || objects[0] is MapElementGroup || objects[0] is MapTile) {
						e.Effect = DragDropEffects.Move;
						bool changed = SetDragDestNodes(this.treeLayers.PointToClient(new Point(e.X, e.Y)));
						if (changed) {
							this.DrawInsertionFeedback(true);
							this.DrawInsertionFeedback(false);
						}
					} else 	if (objects[0] is BackgroundMap) {
						BackgroundMap bgm = (BackgroundMap) objects[0];
						// A background map that is already hosted by a different map gets no drop
						// effect here.
						if (bgm.HostingMap == null || bgm.HostingMap.Equals(_Map)) {
							e.Effect = DragDropEffects.Move;
							bool changed = SetDragDestNodes(this.treeLayers.PointToClient(new Point(e.X, e.Y)));
							if (changed) {
								this.DrawInsertionFeedback(true);
								this.DrawInsertionFeedback(false);
							}
						}
					} else if (objects[0] is TemplateFolder || objects[0] is TemplateFile) {
						e.Effect = DragDropEffects.Move;
						bool changed = SetDragDestNodes(this.treeLayers.PointToClient(new Point(e.X, e.Y)));
						if (changed) {
							this.DrawInsertionFeedback(true);
							this.DrawInsertionFeedback(false);
						}
					} else if (objects[0] is ITileProvider) {
						e.Effect = DragDropEffects.Move;
						bool changed = SetDragDestNodes(this.treeLayers.PointToClient(new Point(e.X, e.Y)));
						if (changed) {
							this.DrawInsertionFeedback(true);
							this.DrawInsertionFeedback(false);
						}
					}
				} else if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
					// Dropped files are accepted only if the application can import at least one
					// of them as a template.
					string[] fileNames = Tools.GetDroppedFiles(e.Data);
					if (fileNames == null || fileNames.Length == 0) {
						e.Effect = DragDropEffects.None;
						return;
					}
					if (GuiManager.RegioApplication.CanImportAnyTemplateOf(fileNames)) {
						e.Effect = DragDropEffects.Move;
						bool changed = SetDragDestNodes(this.treeLayers.PointToClient(new Point(e.X, e.Y)));
						if (changed) {
							this.DrawInsertionFeedback(true);
							this.DrawInsertionFeedback(false);
						}
					}
				} else {
					e.Effect = DragDropEffects.None;
				}
			} catch {
				//	Unterdrücken Exceptions, werden auch ansonsten nutzlos geworfen...
				//	z.B. Keine Rangzuweisung an einen bestimmten Layer
			}
		}

		private void Handle_treeLayers_DragLeave(object sender, System.EventArgs e) {
			if (Map == null || Map.IsDisposed) {
				return;
			}

			try {
				// Removes the marker and records that none is shown, so the next DragOver does not
				// paint stale pixels back.
				this.DrawInsertionFeedback(true);
				this._LastInsertionY = -1;
			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void Handle_treeLayers_Scroll(object sender, Infragistics.Win.UltraWinTree.TreeScrollEventArgs e) {
			if (Map == null || Map.IsDisposed) {
				return;
			}
		}
		private void Handle_treeLayers_DragDrop(object sender, System.Windows.Forms.DragEventArgs e) {
			if (Map == null || Map.IsDisposed) {
				return;
			}

			try {
				// Each branch erases the marker first and then inserts at GetDragDestination,
				// which reads the slot stored by the last DragOver.
				if (e.Data.GetDataPresent(typeof(ProjectExplorerDragObject))) {
					ProjectExplorerDragObject po = (ProjectExplorerDragObject)e.Data.GetData(typeof(ProjectExplorerDragObject));
					if (po.ResourceType == ProjectResourceType.Layer) {
						this.DrawInsertionFeedback(true);
						this._LastInsertionY = -1;
						this.insertProjectLayers(po.ResourceKeys, this.GetDragDestination(), po.ProjectFolder);
					}
				} else if (e.Data.GetDataPresent(typeof(ArrayList))) {
					ArrayList objects = (ArrayList)e.Data.GetData(typeof(ArrayList));
					if (objects == null || objects.Count == 0) {
						return;
					}
					if (objects[0] is MapLayer || objects[0] is MapElementGroup || objects[0] is BackgroundMap || objects[0] is MapTile) {
						this.DrawInsertionFeedback(true);
						this._LastInsertionY = -1;
						// An unhosted background map is inserted as a new element, and one already
						// in this map is moved. One from another map is ignored.
						if (objects[0] is BackgroundMap) {
							BackgroundMap bgm = (BackgroundMap) objects[0];
							if (bgm.HostingMap == null) {
								this.insertBackgroundMaps(objects, this.GetDragDestination());
							} else if (bgm.HostingMap.Equals(_Map)) {
								this.ShiftMapElements(objects, this.GetDragDestination());
							}
						} else {
							this.ShiftMapElements(objects, this.GetDragDestination());
						}
					} else if (objects[0] is TemplateFolder || objects[0] is TemplateFile) {
						this.InsertTemplates(objects, this.GetDragDestination(), null);
					} else if (objects[0] is ITileProvider) {
						this.insertMapTiles(objects, this.GetDragDestination());
					}
				} else if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
					String folderWithFiles = null;
					// The helper also reports the folder the files came from, which
					// InsertTemplates uses to name a new project folder and map group.
					string[] fileNames = Tools.GetDroppedFiles(e.Data, out folderWithFiles);
					if (fileNames != null) {
						ArrayList fileNamesForDirectory = new ArrayList(fileNames);
						this.DrawInsertionFeedback(true);
						this._LastInsertionY = -1;
						this.InsertTemplates(fileNamesForDirectory, this.GetDragDestination(), folderWithFiles);
					}
				}
			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void Handle_treeLayers_BeforeLabelEdit(object sender, Infragistics.Win.UltraWinTree.CancelableNodeEventArgs e) {
			if (Map == null || Map.IsDisposed) {
				return;
			}

			try {
				// Background maps cannot be renamed in place.
				if (e.TreeNode.Tag is BackgroundMap) {
					e.Cancel = true;
					return;
				}

				this._EditableNode = e.TreeNode;
			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void Handle_treeLayers_AfterLabelEdit(object sender, Infragistics.Win.UltraWinTree.NodeEventArgs e) {
			if (Map == null || Map.IsDisposed) {
				return;
			}

			try {
				// For a layer node, the name is written to the underlying project Layer, not to
				// the MapLayer. A group stores its own name, and any other element keeps only the
				// changed node text.
				if (e.TreeNode.Tag is MapLayer) {
					((MapLayer)e.TreeNode.Tag).Layer.Name = e.TreeNode.Text;
				} else if (e.TreeNode.Tag is MapElementGroup) {
					((MapElementGroup)e.TreeNode.Tag).Name = e.TreeNode.Text;
				}
				this._EditableNode = null;
			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		// Processing of Event after a node was checked (over user interface).
		private void Handle_treeLayers_AfterCheck(object sender, Infragistics.Win.UltraWinTree.NodeEventArgs e) {
			if (Map == null || Map.IsDisposed) {
				return;
			}

			// Ignores calls while muted, and calls for the indeterminate state, which
			// SetNodeCheckState sets for groups in their third visibility state.
			if (!HandlerEnabled_Tree_AfterCheck() || e.TreeNode.CheckedState == CheckState.Indeterminate) {
				return;
			}


			UltraTreeNode node = e.TreeNode;

			try {
				bool cs = (node.CheckedState == CheckState.Checked);
				// Toggling a selected node applies the same state to every selected node in one
				// layout transaction. For example, ticking one of three selected layers makes all
				// three visible.
				if (e.TreeNode.Selected) {
					this.Map.Layout.StartTransaction("TA_ToggleMapLayersVisibility");
					try {
						// Muted while the child and parent check states are written below, so
						// those writes do not re-enter this handler.
						this.EnableHandler_Tree_AfterCheck(false);
						foreach (UltraTreeNode trSN in e.TreeNode.Control.SelectedNodes) {
							if (trSN.Tag is MapLayer) {
								MapLayer mlr = (MapLayer)trSN.Tag;
								mlr.IsVisible = cs;

								// The parent group's box is reset from the group's Visible value
								// after its child changed.
								if (trSN.Parent != null && trSN.Parent.Tag is MapElementGroup) {
									MapElementGroup megrp = (MapElementGroup)trSN.Parent.Tag;
									this.SetNodeCheckState(trSN.Parent, megrp);
								}
							} else if (trSN.Tag is MapElementGroup) {
								MapElementGroup megr = (MapElementGroup)trSN.Tag;
								megr.Visible = cs ? MapLayerGroupVisibility.Visible : MapLayerGroupVisibility.Invisible;
								// Only the child nodes' boxes are set here. The model change is
								// the group's own Visible value set just above.
								for (int i = 0; i < trSN.Nodes.Count; i++) {
									trSN.Nodes[i].CheckedState = trSN.CheckedState;
								}
							} else if (trSN.Tag is BackgroundMap) {
								BackgroundMap bgm= (BackgroundMap) trSN.Tag;
								bgm.Visible = cs;

								if (trSN.Parent != null && trSN.Parent.Tag is MapElementGroup) {
									MapElementGroup megrp = (MapElementGroup)trSN.Parent.Tag;
									this.SetNodeCheckState(trSN.Parent, megrp);
								}
							} else if (trSN.Tag is MapTile) {
								MapTile mst = (MapTile)trSN.Tag;
								mst.IsVisible = cs;

								if (trSN.Parent != null && trSN.Parent.Tag is MapElementGroup) {
									MapElementGroup megrp = (MapElementGroup)trSN.Parent.Tag;
									this.SetNodeCheckState(trSN.Parent, megrp);
								}
							}
						}
						this.EnableHandler_Tree_AfterCheck(true);
					} catch {
						this.Map.Layout.RollbackTransaction();
						throw;
					} finally {
						this.Map.Layout.CommitTransaction();
					}
				} else {
					// An unselected node changes only itself and, where needed, its parent group's
					// box.
					if (node.Tag is MapLayer) {
						MapLayer ml = (MapLayer)e.TreeNode.Tag;
						ml.IsVisible = cs;

						if (e.TreeNode.Parent != null && e.TreeNode.Parent.Tag is MapElementGroup) {
							MapElementGroup megrp = (MapElementGroup)e.TreeNode.Parent.Tag;
							this.EnableHandler_Tree_AfterCheck(false);
							this.SetNodeCheckState(e.TreeNode.Parent, megrp);
							this.EnableHandler_Tree_AfterCheck(true);
						}
					} else if (node.Tag is MapElementGroup) {
						MapElementGroup mlg = (MapElementGroup)e.TreeNode.Tag;
						mlg.Visible = cs ? MapLayerGroupVisibility.Visible : MapLayerGroupVisibility.Invisible;
						this.EnableHandler_Tree_AfterCheck(false);
						for (int i = 0; i < e.TreeNode.Nodes.Count; i++) {
							e.TreeNode.Nodes[i].CheckedState = e.TreeNode.CheckedState;
						}
						this.EnableHandler_Tree_AfterCheck(true);
					} else if (node.Tag is BackgroundMap) {
						BackgroundMap bgm= (BackgroundMap) node.Tag;
						bgm.Visible = cs;

						if (node.Parent != null && node.Parent.Tag is MapElementGroup) {
							MapElementGroup megrp = (MapElementGroup)node.Parent.Tag;
							this.EnableHandler_Tree_AfterCheck(false);
							this.SetNodeCheckState(node.Parent, megrp);
							this.EnableHandler_Tree_AfterCheck(true);
						}
					} else if (node.Tag is MapTile) {
						MapTile mst = (MapTile) node.Tag;
						mst.IsVisible = cs;

						if (e.TreeNode.Parent != null && e.TreeNode.Parent.Tag is MapElementGroup) {
							MapElementGroup megrp = (MapElementGroup)e.TreeNode.Parent.Tag;
							this.EnableHandler_Tree_AfterCheck(false);
							this.SetNodeCheckState(e.TreeNode.Parent, megrp);
							this.EnableHandler_Tree_AfterCheck(true);
						}
					}
				}
			} catch (System.Exception ex) {
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			} finally {
				// Re-enables the handler on every exit, including after an exception.
				this.EnableHandler_Tree_AfterCheck(true);
			}
		}

		private void Handle_treeLayers_DoubleClick(object sender, EventArgs e) {
			if (Map == null || Map.IsDisposed) {
				return;
			}

			if (this.treeLayers.SelectedNodes.Count > 0) {
				// A group as the first selected node opens no table.
				if (this.treeLayers.SelectedNodes[0].Tag is MapElementGroup) {
					return;
				}
			}

			if (this.OpenTable != null) {
				if (SelectedMapLayers != null && SelectedMapLayers.Length != 0) {
					// The table opens only if the node under the pointer is one of the selected
					// layers, so a double-click on empty space or on another element does nothing.
					Point mousePoint = this.PointToClient(Control.MousePosition);
					UltraTreeNode selNode = treeLayers.GetNodeFromPoint(mousePoint);
					if (selNode != null) {
						if (Array.IndexOf(SelectedMapLayers, selNode.Tag) >= 0) {
							OpenTable(this.SelectedMapLayers);
						}
					}
				}
			}
		}
		#endregion handler

		#region event handling from other components
		private void Handle_GuiComponentAccessor_ActiveMapChanged(SymeLor.GeoMarketing.Api.Layout layout) {
			try {
				if (this.IsDisposed) {
					return;
				}
				// Reloads from the accessor's activated map. The Map setter then rebuilds or
				// clears the tree.
				this.Map = GuiComponentAccessor.Instance.ActivatedMap;
			} catch (System.Exception ex) {
				this.Raise_UnexpectedException(this, ex);
			}
		}

		private void Handle_GuiComponentAccessor_ResourceActivated(ProjectResource resource) {
			try {
				if (this.IsDisposed) {
					return;
				}
				// Activating any resource re-reads the activated map the same way.
				this.Map = GuiComponentAccessor.Instance.ActivatedMap;
			} catch (System.Exception ex) {
				this.Raise_UnexpectedException(this, ex);
			}
		}

		private void Handle_GuiComponentAccessor_ResourceVisibleChanged(SymeLor.GeoMarketing.Api.ProjectResource resource, bool IsVisible) {
			try {
				if (this.IsDisposed) {
					return;
				}
				if (this._Map == null) {
					return;
				}
				// Whenever the event names the layout that holds the current map, the map is
				// released, whatever IsVisible says.
				if ((resource is SymeLor.GeoMarketing.Api.Layout)
					&& (this._Map.Layout.Key == ((SymeLor.GeoMarketing.Api.Layout)resource).Key)) {
					this.Map = null;
				}

			} catch (System.Exception ex) {
				this.Raise_UnexpectedException(this, ex);
			}
		}

		private void Handle_Application_MapContentChanged(SymeLor.GeoMarketing.Api.Map map) {
			try {
				if (this.IsDisposed) {
					return;
				}
				if (this.Map == null) {
					return;
				}
				// Only changes to the displayed map trigger a rebuild, and that rebuild keeps the
				// top node in place.
				if (this.Map.Key == map.Key) {
					this.RebuildTree(true);
				}
			} catch (System.Exception ex) {
				this.Raise_UnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Handles the event 'ProjectContentChanged'.
		/// Inserting of tables won't raise this event. This must be handled somewhere else to be sure, that the map control is updated.
		/// </summary>
		/// <param name="NewResourceKeys"></param>
		/// <param name="DeletedResourceKeys"></param>
		private void Handle_Application_ProjectContentChanged(string[] NewResourceKeys, string[] DeletedResourceKeys) {
			try {
				if (this.IsDisposed) {
					return;
				}
				if (this.Map == null) {
					return;
				}

				// A full rebuild is needed only if some node points to a disposed map layer or a
				// disposed layer. Otherwise refreshing the appearances is enough.
				if (!this.validateTree()) {
					this.RebuildTree(true);
				} else {
					this.UpdateStates();
				}
			} catch (System.Exception ex) {
				this.Raise_UnexpectedException(this, ex);
			}
		}

		private void Handle_Application_ResourceRenamed(string ResourceKey, string NewName) {
			try {
				if (this.IsDisposed) {
					return;
				}
				this.ChangeResourceName(ResourceKey, NewName);
			} catch (System.Exception ex) {
				this.Raise_UnexpectedException(this, ex);
			}
		}

		private void Handle_Application_MapLayerStateChanged(MapLayer.StateChangeStyle changestyle, MapLayer maplayer, MapLayer OldWorkLayer) {
			// Only normal state changes are handled. They refresh the display the same way as
			// AfterChangeMapLayerState, and they notify selection listeners unless AfterSelect
			// itself set the work layer.
			if (changestyle == MapLayer.StateChangeStyle.e_Normal) {
				this.Handle_Application_AfterChangeMapLayerState(maplayer.Map);
				if (!_SettingWorkLayerWhileSelecting) {
					Raise_SelectionChanged();
				}
			}
		}

		private void Handle_Application_AfterChangeMapLayerState(SymeLor.GeoMarketing.Api.Map map) {
			try {
				if (this.IsDisposed) {
					return;
				}
				if (this.Map == null) {
					return;
				}
				// UpdatePropertyGrid rebuilds the grid objects, and RefreshPropertyGrid repaints
				// their values.
				if (this.Map.Key == map.Key) {
					this.UpdateStates();
					this.UpdatePropertyGrid();
					this.RefreshPropertyGrid();
				}
			} catch (System.Exception ex) {
				this.Raise_UnexpectedException(this, ex);
			}
		}

		private void Handle_RegioApplication_MapElementsVisibilityChanged(SymeLor.GeoMarketing.Api.Map map) {
			try {
				if (this.IsDisposed) {
					return;
				}
				if (this.Map == null) {
					return;
				}
				if (this.Map.Key == map.Key) {
					// A visibility change of map elements refreshes the same three things.
					this.UpdateStates();
					this.UpdatePropertyGrid();
					this.RefreshPropertyGrid();
				}
			} catch (System.Exception ex) {
				this.Raise_UnexpectedException(this, ex);
			}
		}

		private void Handle_Application_ZoomRectChanged(SymeLor.GeoMarketing.Api.Map map) {
			try {
				if (this.IsDisposed) {
					return;
				}
				if (this.Map == null) {
					return;
				}
				// Zooming can change whether a layer shows objects at the current scale, which
				// UpdateNodeAppearance shows as gray text.
				if (this.Map.Key == map.Key) {
					this.UpdateStates();
				}
			} catch (System.Exception ex) {
				this.Raise_UnexpectedException(this, ex);
			}
		}

		private void Handle_Application_LayoutElementsDeleting(SymeLor.GeoMarketing.Api.Layout layout, int[] keys) {
			try {
				if (this.IsDisposed) {
					return;
				}

				if (this._Map == null) {
					return;
				}

				// If the current map is among the elements being deleted from its layout, it is
				// released before it is deleted.
				if (this._Map.Layout.Key == layout.Key) {
					for (int i = 0; i < keys.Length; i++) {
						if (this._Map.Key == keys[i]) {
							this.Map = null;
							break;
						}
					}
				}
			} catch (System.Exception ex) {
				this.Raise_UnexpectedException(this, ex);
			}
		}

		private void Handle_Application_LayerSegmentationChanged(SymeLor.GeoMarketing.Api.Layer layer) {
			if (!this.IsDisposed && Map != null)
			{
					// Several map layers can show the same Layer, so every map layer whose Layer
					// key matches gets fresh images.
					for(int m = 0; m<Map.MapLayers.Count; m++)
					{
						UltraTreeNode node;
						MapLayer mapLayer = Map.MapLayers[m];
						if (mapLayer.Layer.Key == layer.Key)
						{
							node = treeLayers.GetNodeByKey(mapLayer.Key);
							if (node != null)
							{
								this.SetNodeImages(mapLayer, node);
							}
						}

					}
			}
			
		}
		#endregion event handling from other components

		private void Handle_propertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e) {
			try {
				if (e.ChangedItem == null) {
				} else {
					// A change to FromScale or ToScale triggers a full repaint of the grid. Other
					// property changes do not.
					if ((e.ChangedItem.PropertyDescriptor.Name == "FromScale") || (e.ChangedItem.PropertyDescriptor.Name == "ToScale")) {
						RefreshPropertyGrid();
					}
				}
			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void Handle_splitter1_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e) {
			try {
				this.HandlerEnabled_Splitter_Moved();
			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		#region PRIVATE
		/// <summary>
		/// Builds one property wrapper per selected element, with groups replaced by their
		/// children, and tells each wrapper which properties to hide. The grid then shows all the
		/// wrappers as one multi-selection.
		/// </summary>
		private object[] CreatePropertyGridObjects() {
			object[] results = null;
			Collection<MapElement> mapElements = this.GetSelectedMapElements_ResolveGroups();
			String[] excludeAttributes = null;
			bool isAttributeRow = false;
			bool isLastRow = false;
			// A single object layer hides its shading, symbol, label and quick-info properties. A
			// single layer of another type, a background map or a tile hides nothing.
			if (mapElements.Count == 1) {
				if (mapElements[0] is MapLayer) {
					if (((MapLayer)mapElements[0]).Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Object) {
						excludeAttributes = new string[] {
							"Shading",
							"HasConstantSymbols",
							"LabelVisibility",
							"LabelColumnKeys",
							"ShowLabelsOnTop",
							"LabelOverlappingControlActive",
							"MinimumLabelDistance",
							"QuickInfoColumnKeys"
					};
					}
					results = new object[] {
						new MapLayerProperties(this, (MapLayer)mapElements[0], excludeAttributes, isAttributeRow, isLastRow)
					};
				} else if (mapElements[0] is BackgroundMap) {
					results = new object[] {
						new BackgroundMapProperties((BackgroundMap) mapElements[0], excludeAttributes, isAttributeRow, isLastRow)
					};
				} else if (mapElements[0] is MapTile) {
					results = new object[] {
						new MapTileProperties((MapTile) mapElements[0], excludeAttributes, isAttributeRow, isLastRow)
					};
				}
			} else {
				// Mixed selections hide the properties that cannot be edited in common. A point
				// layer plus a background map gets this first and longest list, selections with
				// object layers but no background maps or tiles get the second, and all others get
				// the shortest.
				if (((ContainsBackgroundMaps(mapElements) || (ContainsMapTiles(mapElements))))) {
					excludeAttributes = new String[] {
						"Name",
						"Type",
						"Shading",
						"LabelColumnKeys",
						"HasConstantSymbols",
						"HasConstantPens",
						"HasConstantFonts",
						"ObjectVisibility",
						"LabelVisibility",
						"ShowLabelsOnTop",
						"LabelOverlappingControlActive",
						"LabelColumnKeys",
						"MinimumLabelDistance",
						"QuickInfoColumnKeys"
					};
				} else if (this.ContainsObjectLayers(mapElements)) {
					excludeAttributes = new string[] {
						"Name",
						"Type",
						"Shading",
						"HasConstantSymbols",
						"LabelVisibility",
						"LabelColumnKeys",
						"ShowLabelsOnTop",
						"LabelOverlappingControlActive",
						"MinimumLabelDistance",
						"QuickInfoColumnKeys"
					};
				} else {
					excludeAttributes = new string[] {
						"Name",
						"Shading",
						"Type",
						"LabelColumnKeys",
						"QuickInfoColumnKeys"
					};
				}
				// With no selection this yields an empty array, and the grid shows nothing.
				results = new object[mapElements.Count];
				for (int i = 0; i < mapElements.Count; i++) {
					MapElement mapElement = (MapElement)mapElements[i];
				    // The first wrapper is marked as the attribute row and the last as the last
				    // row. For two elements, index 0 gets true and false, and index 1 gets false
				    // and true.
				    isAttributeRow = (i == 0 ? true : false); 
				    isLastRow = (i == (mapElements.Count - 1) ? true : false); 
					if (mapElement is MapLayer) {
						MapLayerProperties mlp = new MapLayerProperties(this, (MapLayer)mapElement, excludeAttributes, isAttributeRow, isLastRow);
						results[i] = mlp;
					} else if (mapElement is BackgroundMap) {
						BackgroundMapProperties bgmp = new BackgroundMapProperties((BackgroundMap) mapElement, excludeAttributes, isAttributeRow, isLastRow);
						results[i] = bgmp;
					} else if (mapElement is MapTile) {
						MapTileProperties mstp = new MapTileProperties((MapTile)mapElement, excludeAttributes, isAttributeRow, isLastRow);
						results[i] = mstp;
					}
				}
			}
			return results;
		}

		private bool ContainsOnlyObjectLayers(MapLayer[] maplayers) {
			for (int i = 0; i < maplayers.Length; i++) {
				if (maplayers[i].Layer.Type != SymeLor.GeoMarketing.Api.LayerType.Object) {
					return false;
				}
			}
			if (maplayers.Length == 0) {
				return false;
			}
			return true;
		}

		private bool ContainsObjectLayers(Collection<MapElement> mapElements) {
			foreach (MapElement me in mapElements) {
				if (me is MapLayer) {
					if (((MapLayer)me).Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Object) {
						return true;
					}
				}
			}
			return false;
		}

		private bool ContainsBackgroundMaps(Collection<MapElement> mapElements) {
			foreach (MapElement me in mapElements) {
				if (me is BackgroundMap) {
					return true;
				}
			}
			return false;
		}

		private bool ContainsMapTiles(Collection<MapElement> mapElements) {
			foreach (MapElement me in mapElements) {
				if (me is MapTile) {
					return true;
				}
			}
			return false;
		}

		private bool CanResolveGroups() {
			// True as soon as any selected node is a group.
			return GetSelectedGroups().Count > 0;
		}

		private bool CanCreateGroup() {
			// Any non-empty selection can be grouped.
			if (this.treeLayers.SelectedNodes.Count > 0) {
				return true;
			}
			return false;
		}

		private void SelectWorkLayer() {
			// Only sets Selected on the work layer's node. Nothing happens if the map has no work
			// layer or that layer has no node.
			if (this._Map.WorkLayer != null) {
				UltraTreeNode workLayerNode = this.treeLayers.GetNodeByKey(this._Map.WorkLayer.Key);
				if (workLayerNode != null) {
					workLayerNode.Selected = true;
				}
			}
		}

		/// <summary> Changes the names of tree elements, sorted in a tree node collection.</summary>
		/// <param name="nodeCollection"> The nodecollection.</param>
		/// <param name="resourceKey"> The key of the resource in the given node collection.</param>
		/// <param name="newName"> The new name</param>
		private void ChangeResourceName(TreeNodesCollection nodeCollection, string resourceKey, string newName) {
			// Matches layer nodes by their Layer key, not by the MapLayer key, and descends into
			// groups. Background maps and tiles are never renamed here.
			foreach (UltraTreeNode nodeI in nodeCollection) {
				if (nodeI.Tag is MapLayer) {
					if (((MapLayer)nodeI.Tag).Layer.Key == resourceKey) {
						nodeI.Text = newName;
					}
				} else if (nodeI.Tag is MapElementGroup) {
					this.ChangeResourceName(nodeI.Nodes, resourceKey, newName);
				}
			}
		}

		/// <summary> Saves the state of the tree (i.e.: expanded/contracted nodes).</summary>
		private void SaveExpandedGroups() {
			if (this._Map == null) {
				return;
			}
			if (this._ExpandedMapElementManager == null) {
				return;
			}
			// Collects the keys of expanded nodes at any depth and stores them under the current
			// map's key.
			Collection<string> expandedNodeKeys = new Collection<string>();
			this.GetExpandedNodeKeys(this.treeLayers.Nodes, expandedNodeKeys);
			this._ExpandedMapElementManager.Set(this._Map.Key, expandedNodeKeys);
		}

		/// <summary>
		/// Restores the state of the tree (i.e.: expanded/contracted nodes).
		/// </summary>
		private void RestoreExpandedGroups() {
			if (this._Map == null) {
				return;
			}
			if (this._ExpandedMapElementManager == null) {
				return;
			}
			// Keys whose nodes no longer exist are skipped, and the expansion is batched between
			// BeginUpdate and EndUpdate.
			this.treeLayers.BeginUpdate();
			Collection<string> expandedNodeKeys = this._ExpandedMapElementManager.Get(this._Map.Key);
			if (expandedNodeKeys != null) {
				for (int i = 0; i < expandedNodeKeys.Count; i++) {
					UltraTreeNode nodeI = treeLayers.GetNodeByKey(expandedNodeKeys[i]);
					if (nodeI != null) {
						nodeI.Expanded = true;
					}
				}
			}
			this.treeLayers.EndUpdate();
		}

		private void UpdateStates() {
			// Refreshes every node recursively, parents before their children.
			foreach (UltraTreeNode node in this.treeLayers.Nodes) {
				this.UpdateStates(node);
			}
		}
		private void UpdateStates(UltraTreeNode node) {
			this.UpdateNodeAppearance(node);
			foreach (UltraTreeNode node1 in node.Nodes) {
				this.UpdateStates(node1);
			}
		}

		private bool validateTree() {
			//Checkt den gesamten Knotenbaum ab.
			foreach (UltraTreeNode node in this.treeLayers.Nodes) {
				if (!this.validateTree(node)) {
					return false;
				}
			}
			return true;
		}

		private bool validateTree(UltraTreeNode node) {
			// Only map layer nodes are checked. A single disposed MapLayer or Layer anywhere fails
			// the whole tree.
			if (node.Tag is MapLayer) {
				if (((MapLayer)node.Tag).IsDisposed || ((MapLayer)node.Tag).Layer.IsDisposed) {
					return false;
				}
			}
			foreach (UltraTreeNode node1 in node.Nodes) {
				if (!this.validateTree(node1)) {
					return false;
				}
			}
			return true;
		}

		private void RefreshPropertyGrid() {
			this.propertyGrid1.Refresh();
		}

		/// <summary>
		/// Remembers the selected property row by its descriptor name, rebuilds the grid objects,
		/// then selects the row with the same name again. For example, the cursor stays on the same
		/// property while the user switches between two layers.
		/// </summary>
		private void UpdatePropertyGrid() {
			string itemName = null;
			if (this.propertyGrid1.SelectedGridItem != null) {
				if (this.propertyGrid1.SelectedGridItem.PropertyDescriptor != null) {
					itemName = this.propertyGrid1.SelectedGridItem.PropertyDescriptor.Name;
				}
			}

			// Cleared first, so the grid drops its old wrappers even when no map is set.
			this.propertyGrid1.SelectedObjects = null;
			if (this.Map != null) {
				this.propertyGrid1.SelectedObjects = CreatePropertyGridObjects();
			}

			if (itemName != null) {
				GridItemCollection entries = GetAllGridEntries(this.propertyGrid1);
				if (entries != null) {
					foreach (GridItem i in entries) {
						if (i.PropertyDescriptor != null) {
							if (i.PropertyDescriptor.Name == itemName) {
								this.propertyGrid1.SelectedGridItem = i;
								return;
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Reads the PropertyGrid's non-public gridView field through reflection and calls its
		/// non-public GetAllGridEntries method. Any failure yields null, and the caller then skips
		/// the reselection.
		/// </summary>
		private static GridItemCollection GetAllGridEntries(PropertyGrid grid) {
			try {
				Object view = grid.GetType().GetField("gridView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(grid);

				return (GridItemCollection)view.GetType().InvokeMember("GetAllGridEntries", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null, view, null);
			} catch {
				return null;
			}
		}
		//Resets the Checkstate of this node from the MapElementGroup Object <c>meg</c>
		private void SetNodeCheckState(UltraTreeNode node, MapElementGroup meg) {
			// Visible maps to checked and Invisible to unchecked. Any other group visibility shows
			// as indeterminate.
			if (meg.Visible == MapLayerGroupVisibility.Visible) {
				node.CheckedState = CheckState.Checked;
			} else if (meg.Visible == MapLayerGroupVisibility.Invisible) {
				node.CheckedState = CheckState.Unchecked;
			} else {
				node.CheckedState = CheckState.Indeterminate;
			}
		}

		/// <summary>
		/// Recreates every node from the map's ElementRoot while keeping the expansion state and
		/// selection notifications, and, when keepTopNode is true, the scroll position.
		/// </summary>
		private void RebuildTree(bool keepTopNode) {
			// Save the expansion state of each element
			Collection<string> expandedNodeKeys = new Collection<string>();
			this.GetExpandedNodeKeys(this.treeLayers.Nodes, expandedNodeKeys);
			// Selection keys are taken before the nodes are cleared, so
			// raiseSelectionChangedIfNecessary can compare them with the new selection afterwards.
			Collection<string> keysOfSelectedElements = this.getKeysOfSelectedElements();
			string topNodeKey = null;
			if (keepTopNode && this.treeLayers.TopNode != null) {
				topNodeKey = this.treeLayers.TopNode.Key;
			}

			// Selection events stay muted during the rebuild, because clearing and reselecting
			// nodes would otherwise raise them repeatedly.
			this._selectionChangedEventEnabled = false;
			this.treeLayers.BeginUpdate();

			try {
				this.treeLayers.Nodes.Clear();

				// Instantiate a treenode for every MapElement (of type MapLayer or MapElementGroup).
				MapElementGroup megrKartenelemente = this._Map.ElementRoot;
				// Nodes are added from the last element to the first, so the top of the tree shows
				// the last element of the list. GetDragDestination and ctxNewLayer rely on this
				// reversal.
				for (int i = megrKartenelemente.MapElements.Count - 1; i >= 0; i--) {
					this.treeLayers.Nodes.Add(this.CreateNode(megrKartenelemente.MapElements[i]));
				}

				// Restore the expansion state of each element
				for (int i = 0; i < expandedNodeKeys.Count; i++) {
					UltraTreeNode nodei = this.treeLayers.GetNodeByKey(expandedNodeKeys[i]);
					if (nodei != null) {
						nodei.Expanded = true;
					}
				}

				if (this._selectWorklayerOnRebuild) {
					this.SelectWorkLayer();
				}
				if (keepTopNode) {
					if (topNodeKey != null) {
						// The old top node is restored only when the tree actually scrolls and
						// that node is not hidden inside a collapsed group.
						if (IsVerticalScrollbarVisible()) {
							UltraTreeNode node = this.treeLayers.GetNodeByKey(topNodeKey);
							if (node != null) {
								if (AllParentsAreExpanded(node)) {
									this.treeLayers.TopNode = node;
								}
							}
						}
					}
				}
			} catch {
			} finally {
				// Exceptions during the rebuild are swallowed. This finally block still ends the
				// update and re-enables selection events, and the selection comparison runs
				// afterwards.
				this.treeLayers.EndUpdate();
				this._selectionChangedEventEnabled = true;
			}
			this.raiseSelectionChangedIfNecessary(keysOfSelectedElements);
		}

		private void raiseSelectionChangedIfNecessary(Collection<string> keysOfSelectedElements) {
			// Compares the counts first, then the keys position by position. The same elements in
			// a different order therefore count as a change, for example [a, b] before and [b, a]
			// after.
			if (keysOfSelectedElements.Count != this.treeLayers.SelectedNodes.Count) {
				this.Raise_SelectionChanged();
				return;
			}
			for (int i = 0; i < this.treeLayers.SelectedNodes.Count; i++) {
				MapElement me = (MapElement)this.treeLayers.SelectedNodes[i].Tag;
				if (me.Key != keysOfSelectedElements[i]) {
					this.Raise_SelectionChanged();
					return;
				}
			}
		}

		/// <summary>
		/// Each node's key is its element's key, and every GetNodeByKey lookup in this control
		/// depends on that. Group children are added in reverse, like the root level, and element
		/// types other than the four handled yield null.
		/// </summary>
		private UltraTreeNode CreateNode(MapElement mapElement) {
			UltraTreeNode node = null;
			if (mapElement is MapLayer) {
				node = new UltraTreeNode(mapElement.Key);
				node.Text = ((MapLayer)mapElement).Layer.Name;
				node.Tag = mapElement;
				this.UpdateNodeAppearance(node);
			} else if (mapElement is MapElementGroup) {
				MapElementGroup meg = (MapElementGroup)mapElement;
				node = new UltraTreeNode(mapElement.Key);
				node.Tag = mapElement;
				node.Text = meg.Name;
				this.UpdateNodeAppearance(node);
				for (int i = meg.MapElements.Count - 1; i >= 0; i--) {
					node.Nodes.Add(this.CreateNode(meg.MapElements[i]));
				}
			} else if (mapElement is BackgroundMap) {
				BackgroundMap bgm = (BackgroundMap) mapElement;
				node = new UltraTreeNode(mapElement.Key);
				node.Tag = mapElement;
				node.Text = bgm.Name;
				this.UpdateNodeAppearance(node);
			} else if (mapElement is MapTile) {
				MapTile mst = (MapTile) mapElement;
				node = new UltraTreeNode(mapElement.Key);
				node.Tag = mst;
				node.Text = mst.Provider.Name;
				this.UpdateNodeAppearance(node);
			}
			return node;
		}

		/// <summary> Get recursively the keys of the expanded nodes.</summary>
		private void GetExpandedNodeKeys(TreeNodesCollection treeNodesCollection, Collection<string> expandedNodeKeys) {
			// Recurses into every node, collapsed ones included, so expanded groups inside
			// collapsed groups are recorded too.
			if (treeNodesCollection != null) {
				foreach (UltraTreeNode nodeI in treeNodesCollection) {
					if (nodeI.Expanded) {
						expandedNodeKeys.Add(nodeI.Key);
					}
					this.GetExpandedNodeKeys(nodeI.Nodes, expandedNodeKeys);
				}
			}
		}

		/// <summary> Returns the list of keys of the selected map elements.</summary>
		private Collection<string> getKeysOfSelectedElements() {
			Collection<string> keys = new Collection<string>();
			// Keys are kept in SelectedNodes order, which the positional comparison above relies
			// on.
			for (int i = 0; i < this.treeLayers.SelectedNodes.Count; i++) {
				MapElement me = (MapElement)this.treeLayers.SelectedNodes[i].Tag;
				keys.Add(me.Key);
			}
			return keys;
		}

		private bool IsVerticalScrollbarVisible() {
			// Treats the tree as scrolling if any visible node from TopNode downward is out of
			// view. Nodes above TopNode are not examined.
			UltraTreeNode node = this.treeLayers.TopNode;
			if (node == null) {
				return false;
			}
			while (node != null) {
				if (!node.IsInView) {
					return true;
				}
				node = node.NextVisibleNode;
			}
			return false;
		}
		private bool AllParentsAreExpanded(UltraTreeNode topNode) {
			// Walks the ancestors only. The node's own expansion does not matter.
			for (UltraTreeNode node = topNode.Parent; node != null; node = node.Parent) {
				if (!node.Expanded) {
					return false;
				}
			}
			return true;
		}

		private void UpdateWorkLayerState() {
			if ((this._Map != null) && (this._Map.WorkLayer != null)) {
				// Refreshes only the work layer's node, for example its underline after that layer
				// became the work layer.
				UltraTreeNode node = this.treeLayers.GetNodeByKey(this._Map.WorkLayer.Key.ToString());
				if (node != null) {
					UpdateNodeAppearance(node);
				}
			}
		}

		private UltraTreeNode GetWorkLayerNode() {
			if (this._Map != null && _Map.WorkLayer != null) {
				return this.treeLayers.GetNodeByKey(this._Map.WorkLayer.Key.ToString());
			}
			return null;
		}

		/// <summary>
		/// Chooses a 16-pixel layer icon from four facts: whether an object filter is active,
		/// whether the layer is an alternative owner, whether it has a member layer, and its layer
		/// type. Polygons are split further by segmentation.
		/// </summary>
		internal Image GetImage(MapLayer mapLayer) {
			if (mapLayer.ObjectFilterActive) {
				if (mapLayer.Layer.IsAlternativeOwner) {
					switch (mapLayer.Layer.Type) {
						case LayerType.Line:
							return IconResources.LayerTypeLineFilter_16;
						case LayerType.Point:
							return IconResources.LayerTypePointFilter_16;
						case LayerType.Polygon:
							// Polygon layers get an area icon, or a region icon when segmented.
							if (!mapLayer.Layer.IsSegmented) {
								return IconResources.LayerTypeAreaFilter_16;
							}
							return IconResources.LayerTypeRegionFilter_16;
						case LayerType.Object:
							return IconResources.LayerTypeObjectFilter_16;
					}

				} else {
					// With no member layer, filtered layers use the plain filter variants.
					if (mapLayer.Layer.MemberLayer == null) {
						switch (mapLayer.Layer.Type) {
							case LayerType.Line:
								return IconResources.LayerTypeLineFilter_16;
							case LayerType.Point:
								return IconResources.LayerTypePointFilter_16;
							case LayerType.Polygon:
								if (!mapLayer.Layer.IsSegmented) {
									return IconResources.LayerTypeAreaFilter_16;
								}
								return IconResources.LayerTypeRegionFilter_16;
							case LayerType.Object:
								return IconResources.LayerTypeObjectFilter_16;
						}
					} else {
						// With a member layer, only the polygon icons differ: they use the
						// FilterActive variants. For example, a filtered, segmented polygon layer
						// with a member layer shows LayerTypeRegionFilterActive_16.
						switch (mapLayer.Layer.Type) {
							case LayerType.Line:
								return IconResources.LayerTypeLineFilter_16;
							case LayerType.Point:
								return IconResources.LayerTypePointFilter_16;
							case LayerType.Polygon:
								if (!mapLayer.Layer.IsSegmented) {
									return IconResources.LayerTypeAreaFilterActive_16;
								}
								return IconResources.LayerTypeRegionFilterActive_16;
							case LayerType.Object:
								return IconResources.LayerTypeObjectFilter_16;
						}
					}
				}
			} else {
				// Unfiltered alternative owners use lock icons for line and point layers only.
				if (mapLayer.Layer.IsAlternativeOwner) {
					switch (mapLayer.Layer.Type) {
						case LayerType.Line:
							return IconResources.LayerTypeLineLock_16;
						case LayerType.Point:
							return IconResources.LayerTypePointLock_16;
						case LayerType.Polygon:
							if (!mapLayer.Layer.IsSegmented) {
								return IconResources.LayerTypeArea_16;
							}
							return IconResources.LayerTypeRegion_16;
						case LayerType.Object:
							return IconResources.LayerTypeObject_16;
					}
				} else {
					if (mapLayer.Layer.MemberLayer == null) {
						switch (mapLayer.Layer.Type) {
							case LayerType.Line:
								return IconResources.LayerTypeLine_16;
							case LayerType.Point:
								return IconResources.LayerTypePoint_16;
							case LayerType.Polygon:
								if (!mapLayer.Layer.IsSegmented) {
									return IconResources.LayerTypeArea_16;
								}
								return IconResources.LayerTypeRegion_16;
							case LayerType.Object:
								return IconResources.LayerTypeObject_16;
						}
					} else {
						switch (mapLayer.Layer.Type) {
							case LayerType.Line:
								return IconResources.LayerTypeLine_16;
							case LayerType.Point:
								return IconResources.LayerTypePoint_16;
							case LayerType.Polygon:
								if (!mapLayer.Layer.IsSegmented) {
									return IconResources.LayerTypeAreaActive_16;
								}
								return IconResources.LayerTypeRegionActive_16;
							case LayerType.Object:
								return IconResources.LayerTypeObject_16;
						}
					}
				}
			}
			// Returned for any layer type that none of the switches covers.
			return null;
		}

		/// <summary>
		/// Gray counterpart of GetImage, used by SetNodeImages for hidden layers. It follows the
		/// same decision tree, except that filtered alternative owners also get lock variants for
		/// line and point layers.
		/// </summary>
		internal Image GetGrayImage(MapLayer mapLayer) {
			if (mapLayer.ObjectFilterActive) {
				if (mapLayer.Layer.IsAlternativeOwner) {
					switch (mapLayer.Layer.Type) {
						case LayerType.Line:
							return IconResources.LayerTypeLineGrayLockFilter_16;
						case LayerType.Point:
							return IconResources.LayerTypePointGrayLockFilter_16;
						case LayerType.Polygon:
							if (!mapLayer.Layer.IsSegmented) {
								return IconResources.LayerTypeAreaGrayFilter_16;
							}
							return IconResources.LayerTypeRegionGrayFilter_16;
						case LayerType.Object:
							return IconResources.LayerTypeObjectGrayFilter_16;
					}
				} else {
					if (mapLayer.Layer.MemberLayer == null) {
						switch (mapLayer.Layer.Type) {
							case LayerType.Line:
								return IconResources.LayerTypeLineGrayFilter_16;
							case LayerType.Point:
								return IconResources.LayerTypePointGrayFilter_16;
							case LayerType.Polygon:
								if (!mapLayer.Layer.IsSegmented) {
									return IconResources.LayerTypeAreaGrayFilter_16;
								}
								return IconResources.LayerTypeRegionGrayFilter_16;
							case LayerType.Object:
								return IconResources.LayerTypeObjectGrayFilter_16;
						}
					} else {
						switch (mapLayer.Layer.Type) {
							case LayerType.Line:
								return IconResources.LayerTypeLineGrayFilter_16;
							case LayerType.Point:
								return IconResources.LayerTypePointGrayFilter_16;
							case LayerType.Polygon:
								if (!mapLayer.Layer.IsSegmented) {
									return IconResources.LayerTypeAreaGrayFilterActive_16;
								}
								return IconResources.LayerTypeRegionGrayFilterActive_16;
							case LayerType.Object:
								return IconResources.LayerTypeObjectGrayFilter_16;
						}
					}
				}
			} else {
				if (mapLayer.Layer.IsAlternativeOwner) {
					switch (mapLayer.Layer.Type) {
						case LayerType.Line:
							return IconResources.LayerTypeLineGrayLock_16;
						case LayerType.Point:
							return IconResources.LayerTypePointGrayLock_16;
						case LayerType.Polygon:
							if (!mapLayer.Layer.IsSegmented) {
								return IconResources.LayerTypeAreaGray_16;
							}
							return IconResources.LayerTypeRegionGray_16;
						case LayerType.Object:
							return IconResources.LayerTypeObjectGray_16;
					}
				} else {
					if (mapLayer.Layer.MemberLayer == null) {
						switch (mapLayer.Layer.Type) {
							case LayerType.Line:
								return IconResources.LayerTypeLineGray_16;
							case LayerType.Point:
								return IconResources.LayerTypePointGray_16;
							case LayerType.Polygon:
								if (!mapLayer.Layer.IsSegmented) {
									return IconResources.LayerTypeAreaGray_16;
								}
								return IconResources.LayerTypeRegionGray_16;
							case LayerType.Object:
								return IconResources.LayerTypeObjectGray_16;
						}
					} else {
						switch (mapLayer.Layer.Type) {
							case LayerType.Line:
								return IconResources.LayerTypeLineGray_16;
							case LayerType.Point:
								return IconResources.LayerTypePointGray_16;
							case LayerType.Polygon:
								if (!mapLayer.Layer.IsSegmented) {
									return IconResources.LayerTypeAreaGrayActive;
								}
								return IconResources.LayerTypeRegionGrayActive;
							case LayerType.Object:
								return IconResources.LayerTypeObjectGray_16;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// A custom presentation shows a separate icon when Transparent is true. Any type not
		/// listed yields null.
		/// </summary>
		internal Image GetImage(LayerPresentationType type, bool Transparent) {
			switch (type) {
				case LayerPresentationType.Custom:
					if (!Transparent) {
						return Resources.PresentationIndividual;
					}
					return Resources.PresentationTransparent;
				case LayerPresentationType.FlatPresentation:
					return Resources.PresentationSimple;
				case LayerPresentationType.HeightPresentation:
					return Resources.PresentationPrism;
				case LayerPresentationType.GraphPresentation:
					return Resources.PresentationChart;
				case LayerPresentationType.GridPresentation:
					return Resources.PresentationGrid;
				case LayerPresentationType.Portfolio:
					return Resources.PresentationPortfolio;
				case LayerPresentationType.Characteristics:
					return Resources.PresentationCharacteristics;
				case LayerPresentationType.Symbol:
					return Resources.PresentationSymbol;
				case LayerPresentationType.SymbolPortfolio:
					return Resources.PresentationSymbolPortfolio;
				case LayerPresentationType.DotDensity:
					return Resources.PresentationDotDensity;
				case LayerPresentationType.Rating:
					return Resources.PresentationAbc;
				case LayerPresentationType.RegionRating:
					return Resources.PresentationAbcRegional;
				case LayerPresentationType.Distances2NextLocations:
					return Resources.PresentationDist2NextLoc;
				case LayerPresentationType.Distances2MatchedLocations:
					return Resources.PresentationDist2MatchedLoc;
				case LayerPresentationType.Radial:
					return Resources.PresentationRadial;
				case LayerPresentationType.RadialNonRegionally:
					return Resources.PresentationRadialRegional;
				case LayerPresentationType.StarDiagrams:
					return Resources.PresentationStarDistances;
				case LayerPresentationType.StarDiagramsWithCharacteristics:
					return Resources.PresentationStarCharacteristics;
				case LayerPresentationType.RubiniDiagrams:
					return Resources.PresentationRubiniDistances;
				case LayerPresentationType.RubiniDiagramsWithCharacteristics:
					return Resources.PresentationRubiniCharacteristics;
				case LayerPresentationType.Pictogram:
					return Resources.PresentationPictogram;
				case LayerPresentationType.SymbolPortfolio3D:
					return Resources.PresentationSymbol3DPortfolio;
				case LayerPresentationType.FlowMap:
					return Resources.PresentationFlow;
				case LayerPresentationType.Voronoi:
					return Resources.PresentationDelaunay;
				case LayerPresentationType.Cluster:
					return Resources.PresentationCluster;
			}
			return null;
		}

		internal Image GetMapLayerGroupImage(bool Expanded) {
			// UpdateNodeAppearance assigns both images, collapsed and expanded, so the tree
			// switches between them when a group opens or closes.
			if (!Expanded) {
				return IconResources.navigate_right_16;
			}
			return IconResources.navigate_close_16;
		}

		internal Image GetInsertPosImage() {
			// Arrow that DrawInsertionFeedback paints at the insertion point.
			return IconResources.arrow_right_16;
		}

		private void UpdateNodeAppearance(UltraTreeNode node) {
			// Every override is reset first, so attributes set for an earlier state, such as the
			// work-layer underline, do not remain when that state no longer applies.
			node.Override.NodeAppearance.ResetBackColor();
			node.Override.NodeAppearance.ResetBackColorAlpha();
			node.Override.NodeAppearance.ResetAlphaLevel();
			node.Override.NodeAppearance.ResetForeColor();
			node.Override.NodeAppearance.ResetFontData();
			node.Override.SelectedNodeAppearance.ResetBackColor();
			node.Override.SelectedNodeAppearance.ResetBackColorAlpha();
			node.Override.SelectedNodeAppearance.ResetAlphaLevel();
			node.Override.SelectedNodeAppearance.ResetForeColor();
			node.Override.SelectedNodeAppearance.ResetFontData();
			node.Override.ReserveImageSpace = DefaultableBoolean.True;

			if (node.Tag is MapLayer) {
				MapLayer mapLayer = (MapLayer)node.Tag;

				// Gray text means the layer is hidden, or shows no objects at the current scale.
				// Otherwise the normal window and highlight colors are used.
				if (!mapLayer.IsVisible || !mapLayer.ObjectsVisibleInCurrentScale) {
					node.Override.NodeAppearance.ForeColor = SystemColors.GrayText;
					node.Override.SelectedNodeAppearance.ForeColor = SystemColors.GrayText;
				} else {
					node.Override.NodeAppearance.ForeColor = SystemColors.WindowText;
					node.Override.SelectedNodeAppearance.ForeColor = SystemColors.HighlightText;
				}

				// The work layer is underlined.
				if (mapLayer.IsWorkLayer) {
					node.Override.NodeAppearance.FontData.Underline = DefaultableBoolean.True;
					node.Override.SelectedNodeAppearance.FontData.Underline = DefaultableBoolean.True;
				}

				this.SetNodeImages(mapLayer, node);
				// The check box follows IsVisible alone, so a layer grayed only because of the
				// scale stays checked.
				node.CheckedState = mapLayer.IsVisible ? CheckState.Checked : CheckState.Unchecked;
			} else if (node.Tag is MapElementGroup) {
				MapElementGroup mlg = (MapElementGroup)node.Tag;
				// Groups in any visibility other than Invisible are drawn blue, partly visible
				// groups included.
				if (mlg.Visible == MapLayerGroupVisibility.Invisible) {
					node.Override.NodeAppearance.ForeColor = SystemColors.GrayText;
					node.Override.SelectedNodeAppearance.ForeColor = SystemColors.GrayText;
				} else {
					node.Override.NodeAppearance.ForeColor = Color.Blue;
					node.Override.SelectedNodeAppearance.ForeColor = SystemColors.HighlightText;
				}

				node.Override.NodeAppearance.Image = GetMapLayerGroupImage(false);
				node.Override.ExpandedNodeAppearance.Image = GetMapLayerGroupImage(true);

				this.SetNodeCheckState(node, mlg);
			} else if (node.Tag is BackgroundMap) {
				BackgroundMap bgm = (BackgroundMap)node.Tag;
				// Visible background maps, and visible tiles below, are drawn dark olive green.
				if (bgm.Visible) {
					node.Override.NodeAppearance.ForeColor = Color.DarkOliveGreen;
					node.Override.SelectedNodeAppearance.ForeColor = SystemColors.HighlightText;
				} else {
					node.Override.NodeAppearance.ForeColor = SystemColors.GrayText;
					node.Override.SelectedNodeAppearance.ForeColor = SystemColors.GrayText;
				}
				node.Override.NodeAppearance.Image = IconResources.earth_16;
				node.CheckedState = bgm.Visible ? CheckState.Checked : CheckState.Unchecked;
			} else if (node.Tag is MapTile) {
				MapTile mst = (MapTile) node.Tag;
				if (mst.IsVisible) {
					node.Override.NodeAppearance.ForeColor = Color.DarkOliveGreen;
					node.Override.SelectedNodeAppearance.ForeColor = SystemColors.HighlightText;
				} else {
					node.Override.NodeAppearance.ForeColor = SystemColors.GrayText;
					node.Override.SelectedNodeAppearance.ForeColor = SystemColors.GrayText;
				}
				node.Override.NodeAppearance.Image = IconResources.map_roads_16;
				node.CheckedState = mst.IsVisible ? CheckState.Checked : CheckState.Unchecked;
			}
		}

		/// <summary>
		/// Registers every tool in the toolbars manager under the string keys that
		/// BeforeToolDropdown, ToolClick and the plugin checks use, then builds the context popup
		/// from those keys.
		/// </summary>
		private void CreateContextMenu() {
			//Items anlegen
			this.ultraToolbarsManager1.Style = GuiConstants.ContextMenuStyle;

			//MapLayerGroup-Tools
			ButtonTool btCreateLayerGroup = new ButtonTool("CreateLayerGroup");
			ButtonTool btResolveLayerGroup = new ButtonTool("ResolveLayerGroup");

			//Rename-Tool
			ButtonTool btRename = new ButtonTool("Rename");

			//Remove-Tool
			ButtonTool btRemove = new ButtonTool("Remove");

			//Open Table
			ButtonTool btOpenTable = new ButtonTool("OpenTable");

			//Neue Layer
			PopupMenuTool ptNewLayer = new PopupMenuTool("NewLayer");
			ButtonTool btNewAreaLayer = new ButtonTool("NewLayer_Polygon");
			ButtonTool btNewPointLayer = new ButtonTool("NewLayer_Point");
			ButtonTool btNewLineLayer = new ButtonTool("NewLayer_Line");
			ButtonTool btNewObjectLayer = new ButtonTool("NewLayer_Object");
			
			//Properties
			StateButtonTool btProperties = new StateButtonTool("Properties");

			//Copy, paste & export layer
			ButtonTool btCopyLayer = new ButtonTool("CopyLayer");
			ButtonTool btPasteLayer = new ButtonTool("PasteLayer");
			ButtonTool btExportLayer = new ButtonTool("ExportLayer");

			//Segmented Layer
			ButtonTool btNewSegmentedAreaLayer = new ButtonTool("NewLayer_SegmentedPolygon");

			// default settings
			ButtonTool btSaveDefaults = new ButtonTool("SaveDefaults");
			ButtonTool btLoadDefaults = new ButtonTool("LoadDefaults");

			// assign layer format
			ButtonTool btAssignLayerFormat = new ButtonTool("AssignLayerFormat");

			//goto member layer
			ButtonTool btGotoMemberLayer = new ButtonTool("GoToMemberLayer");

			PopupMenuTool btGoToOwnerLayerPopup = new PopupMenuTool("GoToOwnerLayerPopup");

			//Beschriftungen
			btCreateLayerGroup.SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxCreateGroup");
			btResolveLayerGroup.SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxUngroup");
			btRename.SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxRename");
			btRemove.SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxRemoveLayer");
			btRemove.SharedProps.AppearancesSmall.Appearance.Image = IconResources.delete_16;
			btOpenTable.SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxOpenTable");
			btOpenTable.SharedProps.AppearancesSmall.Appearance.Image = IconResources.window_table_16;
			ptNewLayer.SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxNewLayer");
			btNewAreaLayer.SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxNewLayerArea");
			btNewAreaLayer.SharedProps.AppearancesSmall.Appearance.Image = IconResources.LayerTypeArea_16;
			btNewPointLayer.SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxNewLayerPoint");
			btNewPointLayer.SharedProps.AppearancesSmall.Appearance.Image = IconResources.LayerTypePoint_16;
			btNewLineLayer.SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxNewLayerLine");
			btNewLineLayer.SharedProps.AppearancesSmall.Appearance.Image = IconResources.LayerTypeLine_16;
			btNewObjectLayer.SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxNewLayerObject");
            btNewObjectLayer.SharedProps.AppearancesSmall.Appearance.Image = IconResources.LayerTypeObject_16;

            btCopyLayer.SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxCopyLayer_Inactive");
            btCopyLayer.SharedProps.AppearancesSmall.Appearance.Image = IconResources.copy_16;
			btPasteLayer.SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxPasteLayer");
            btPasteLayer.SharedProps.AppearancesSmall.Appearance.Image = IconResources.clipboard_paste_16;
			btExportLayer.SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxExportLayer_Inactive");

			btProperties.SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxProperties");
			btProperties.MenuDisplayStyle = StateButtonMenuDisplayStyle.DisplayToolImage;

			btNewSegmentedAreaLayer.SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxNewLayerSegmentedPolygon");
			btNewSegmentedAreaLayer.SharedProps.AppearancesSmall.Appearance.Image = IconResources.LayerTypeRegion_16;

			btLoadDefaults.SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxLoadDefaults");
			btSaveDefaults.SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxSaveDefaults");

			btAssignLayerFormat.SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxAssignLayerFormat");

			btGotoMemberLayer.SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxGoToMemberLayer");

			btGoToOwnerLayerPopup.SharedProps.Caption = GuiManager.StringTable.Get("MapControl_ctxGoToOwnerLayer");

			//Items ins UltraToolbarsManager eintragen
			this.ultraToolbarsManager1.Tools.AddRange(new ToolBase[] {
																											 btCreateLayerGroup,
																											 btResolveLayerGroup,
																											 btRename,
																											 btRemove,
																											 btOpenTable,
																											 ptNewLayer,
																											 btNewAreaLayer,
																											 btNewPointLayer,
																											 btNewLineLayer,
																											 btNewObjectLayer,
																											 btCopyLayer,
																											 btPasteLayer,
																											 btExportLayer,
																											 btProperties,
																											btNewSegmentedAreaLayer,
																											 btLoadDefaults,
																											 btSaveDefaults,
																											 btAssignLayerFormat,
																											 btGoToOwnerLayerPopup,
																											 btGotoMemberLayer
																										 });
			//Neue-Layer-PopupMenuTool konfigurieren
			ptNewLayer.Tools.AddToolRange(new string[] { "NewLayer_Point", "NewLayer_Line", "NewLayer_SegmentedPolygon", "NewLayer_Polygon", "NewLayer_Object" });

			//Context-Menü
			this._ContextMenu = new PopupMenuTool("ContextMenu");
			// The popup is registered like the other tools. Its entries are added by key below,
			// and each key has to be in the manager's Tools already.
			this.ultraToolbarsManager1.Tools.Add(this._ContextMenu);
			this._ContextMenu.Tools.AddTool("OpenTable");
			this._ContextMenu.Tools.AddTool("Rename");
			this._ContextMenu.Tools.AddTool("Remove");
			this._ContextMenu.Tools.AddTool("CopyLayer");
			this._ContextMenu.Tools.AddTool("PasteLayer");
			this._ContextMenu.Tools.AddTool("NewLayer");
			this._ContextMenu.Tools.AddTool("CreateLayerGroup");
			this._ContextMenu.Tools.AddTool("ResolveLayerGroup");
			this._ContextMenu.Tools.AddTool("ExportLayer");
			this._ContextMenu.Tools.AddTool("Properties");
			this._ContextMenu.Tools.AddTool("LoadDefaults");
			this._ContextMenu.Tools.AddTool("SaveDefaults");
			this._ContextMenu.Tools.AddTool("AssignLayerFormat");
			this._ContextMenu.Tools.AddTool("GoToOwnerLayerPopup");
			this._ContextMenu.Tools.AddTool("GoToMemberLayer");
			// IsFirstInGroup draws a separator above these entries.
			this._ContextMenu.Tools["CopyLayer"].InstanceProps.IsFirstInGroup = true;
			this._ContextMenu.Tools["NewLayer"].InstanceProps.IsFirstInGroup = true;
			this._ContextMenu.Tools["Properties"].InstanceProps.IsFirstInGroup = true;
			this._ContextMenu.Tools["LoadDefaults"].InstanceProps.IsFirstInGroup = true;
			this._ContextMenu.Tools["GoToOwnerLayerPopup"].InstanceProps.IsFirstInGroup = true;
			// Hiding through SharedProps applies to every place the Properties tool appears. The
			// tool stays registered, so the drop-down logic and its click case still work.
			this._ContextMenu.Tools["Properties"].SharedProps.Visible = false;
		}

		private bool IsMapLayerInClipboard() {
			// Subscribers answer through the ref flag. With no subscriber the answer is false.
			if (this.QueryMapLayerInClipboard != null) {
				bool isInClipboard = false;
				this.QueryMapLayerInClipboard(ref isInClipboard);
				return isInClipboard;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Fills the list exposed as PresentationImageList. Each image's index is its position in
		/// this array, so reordering the array changes any index that refers into the list.
		/// </summary>
		private void CreatePresentationImages() {
			this._PresentationImages = new System.Windows.Forms.ImageList();
			this._PresentationImages.Images.AddRange(new Image[] {
				Resources.PresentationTransparent,
				Resources.PresentationIndividual,
				Resources.PresentationSimple,
				Resources.PresentationCharacteristics,
				Resources.PresentationChart,
				Resources.PresentationPrism,
				Resources.PresentationSymbol,
				Resources.PresentationPortfolio,
				Resources.PresentationSymbolPortfolio,
				Resources.PresentationDist2NextLoc,
				Resources.PresentationDist2MatchedLoc,
				Resources.PresentationAbc,
				Resources.PresentationAbcRegional,
				Resources.PresentationRadial,
				Resources.PresentationRadialRegional,
				Resources.PresentationRubiniDistances,
				Resources.PresentationRubiniCharacteristics,
				Resources.PresentationStarDistances,
				Resources.PresentationStarCharacteristics,
				Resources.PresentationDotDensity,
				Resources.PresentationGrid,
				Resources.PresentationPictogram,
				Resources.PresentationFlow,
				Resources.PresentationDelaunay,
				Resources.PresentationSymbol3DPortfolio,
				Resources.PresentationCluster
			});
		}

		private bool RaiseClickForPlugins(string toolKey, object[] args)
		{
			// True means a plugin handled the click and the caller must skip its own action.
			return _IntrinsicMenuController.Raise_ToolClick(toolKey, args);
		}

		private bool IsToolEnabledStateDefinedByPlugin(string toolKey)
		{
			// When the controller forces a tool on or off, that state is applied here and true is
			// returned, so the caller leaves the tool alone. False leaves the decision to the
			// caller.
			if (_IntrinsicMenuController.IsToolEnabled(toolKey))
			{
				this.ultraToolbarsManager1.Tools[toolKey].SharedProps.Enabled = true;
				return true;
			}
			if (_IntrinsicMenuController.IsToolDisabled(toolKey))
			{
				this.ultraToolbarsManager1.Tools[toolKey].SharedProps.Enabled = false;
				return true;
			}
			return false;

		}

		private void ctxCreateLayerGroup(string ToolKey) {
			if (RaiseClickForPlugins(ToolKey, null)) {
				return;
			}
			// Groups the selected elements as they are, with selected groups kept whole, under the
			// default group name from the string table.
			Collection<MapElement> mapElements = SelectedMapElements;
			if (mapElements.Count > 0) {
				MapElement[] mapElementsArr = new MapElement[mapElements.Count];
				mapElements.CopyTo(mapElementsArr, 0);
				_Map.CreateGroup(GuiManager.StringTable.Get("str_DefaultMapLayerGroupName"), mapElementsArr);
			}
		}

		private void ctxResolveSelectedLayerGroup(string ToolKey) {
			if (RaiseClickForPlugins(ToolKey, null)) {
				return;
			}
			Collection<MapElementGroup> selectedGroups = this.GetSelectedGroups();
			if (selectedGroups.Count > 0) {
				// All selected groups are dissolved in one transaction.
				this._Map.Layout.StartTransaction("TA_Map_ResolveGroup");
				try {
					foreach (MapElementGroup meg in selectedGroups) {
						meg.UnGroup();
					}
				} catch {
					this._Map.Layout.RollbackTransaction();
				} finally {
					this._Map.Layout.CommitTransaction();
				}

			}
		}

		private void ctxShowProperties(bool show, string ToolKey) {
			if (RaiseClickForPlugins(ToolKey, null)) {
				return;
			}
			this.PropertiesVisible = show;
			if (show) {
				this.UpdatePropertyGrid();
			}
		}

		private void ctxRename(string ToolKey) {
			if (RaiseClickForPlugins(ToolKey, null)) {
				return;
			}
			// Starts in-place editing of the right-clicked node. BeforeLabelEdit can still refuse
			// it for background maps.
			if (this._ContextMenuNode != null) {
				this._ContextMenuNode.BeginEdit();
			}
		}

		private void ctxRemove(string ToolKey) {
			if (RaiseClickForPlugins(ToolKey, null)) {
				return;
			}
			if (this.treeLayers.SelectedNodes.Count == 0) {
				return;
			}
			// Listeners receive the full list first and can cancel the whole removal.
			Collection<MapElement> mapElements = new Collection<MapElement>();
			foreach (UltraTreeNode nodeI in this.treeLayers.SelectedNodes) {
				mapElements.Add((MapElement)nodeI.Tag);
			}
			if (mapElements.Count > 0) {
				bool cancel = false;
				this.Raise_BeforeRemoveMapElements(mapElements, ref cancel);
				if (cancel) {
					return;
				}
			}
			// Every element's Remove runs inside one layout transaction. A failure is reported
			// after the rollback, and the work layer is selected at the end in every case.
			this._Map.Layout.StartTransaction("TA_Map_RemoveLayer");
			try {
				foreach (UltraTreeNode nodeI in this.treeLayers.SelectedNodes) {
					//Remove() löscht den Karteninhalt selbständig
					((MapElement)nodeI.Tag).Remove();
				}
			} catch (System.Exception ex) {
				this._Map.Layout.RollbackTransaction();
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			} finally {
				this._Map.Layout.CommitTransaction();
			}
			//Arbeitslayer selektieren
			this.SelectWorkLayer();
		}

		private void ctxOpenTable(string ToolKey)
		{
			// Unlike GetSelectedMapLayers, this does not expand groups: only nodes that are layers
			// themselves count. The array, which may be empty, goes to plugins and then to
			// OpenTable.
			ArrayList mapLayers = new ArrayList();
			for (int i = 0; i < treeLayers.SelectedNodes.Count; i++) {
				if (treeLayers.SelectedNodes[i].Tag is MapLayer) {
					mapLayers.Add(this.treeLayers.SelectedNodes[i].Tag);
				}
			}
			MapLayer[] maplayers = (MapLayer[])mapLayers.ToArray(typeof(MapLayer));
			if (this.RaiseClickForPlugins(ToolKey, new object[] {maplayers})) {
				return;
			}
			if (this.OpenTable != null) {
				this.OpenTable(maplayers);
			}
		}

		/// <summary>
		/// A new layer as the context menu makes one on the work layer's node (on an empty map:
		/// at the top of the map).
		/// </summary>
		internal void NewLayer(SymeLor.GeoMarketing.Api.LayerType lt, string ToolKey) {
			this._ContextMenuNode = this.GetWorkLayerNode();
			ctxNewLayer(lt, ToolKey);
		}

		private void ctxNewLayer(SymeLor.GeoMarketing.Api.LayerType lt, string ToolKey) {
			MethodLogger logger = new MethodLogger("MapControl.ctxNewLayer");
			logger.LogParam("LayerType", lt);
			if (this.RaiseClickForPlugins(ToolKey, null)) {
				return;
			}
			// With no right-clicked node, the layer goes into the root group at index -1, and
			// InsertLayer interprets that value.
			MapElementGroup parent = this._Map.ElementRoot;
			int index = -1;
			try {
				if (this._ContextMenuNode != null) {
					if (this._ContextMenuNode.Tag is MapElementGroup) {
						// An expanded group receives the layer inside itself. A collapsed group,
						// or any other element, gets it in its own parent right after its element
						// index, which the reversed tree shows just above that node.
						if (this._ContextMenuNode.Expanded) {
							parent = (MapElementGroup)this._ContextMenuNode.Tag;
							index = -1;
						} else {
							parent = ((MapElementGroup)this._ContextMenuNode.Tag).Parent;
							index = ((MapElementGroup)this._ContextMenuNode.Tag).ElementIndex + 1;
						}
					} else if (this._ContextMenuNode.Tag is MapElement) {
						parent = ((MapElement)this._ContextMenuNode.Tag).Parent;
						index = ((MapElement)this._ContextMenuNode.Tag).ElementIndex + 1;
					} else {
						// A node whose tag is not a map element creates nothing.
						return;
					}
				}
				logger.LogPointerIfNull(parent, "parent");

				//Segmentation, TFS 2316
				bool isSegmentedLayer = false;
				// Both polygon tools pass LayerType.Polygon, so the segmented variant is
				// recognised by its tool key.
				isSegmentedLayer = (ToolKey == "NewLayer_SegmentedPolygon");

                string layerName = GuiManager.CreateNameForNewLayer(lt, isSegmentedLayer);
				Layer layer = GuiManager.RegioApplication.Project.NewLayer(layerName, lt, null);
				logger.LogLayerIfNotValid(layer, true);
				// The new layer takes the map's projection as its default.
				layer.DefaultProjection = this._Map.Projection;
				if (isSegmentedLayer) {
					//Segmentierten Flächenlayer erzeugen, TFS 2311
					layer.SetSegmentation(true);
				}
				this.Map.Layout.StartTransaction("TA_AddMapLayer");
				try {
					//Neuen Kartenlayer einfügen
					MapLayer maplayer = parent.InsertLayer(layer, index);
					logger.LogPointerIfNull(maplayer, "mapLayer");
					// If insertion into the map fails, the user sees an error and the finally
					// block still commits the transaction.
					if (maplayer == null) {
						GuiMessages.ShowError(GuiStrings.ErrMsg_NewMapLayerFailed);
						return;
					}
					// The new layer becomes the work layer and gets labels on all orientations,
					// except object layers. SelectWorkLayer then highlights it.
					maplayer.IsWorkLayer = true;
					if (maplayer.Layer.Type != LayerType.Object) {
						maplayer.SetLabelsVisible(MapLayer.PlotOrientation.All, true);
					}
					this.SelectWorkLayer();

				} catch {
					this.Map.Layout.RollbackTransaction();
					throw;
				} finally {
					this.Map.Layout.CommitTransaction();
				}
			} catch (System.Exception ex) {
				// The log is finished before the exception is reported, so the report can include
				// it.
				logger.Finish();
				GuiTools.HandleUnexpectedException(this, ex, logger);
			}
		}


		private void ctxCopyLayer(string ToolKey) {
			MapLayer[] maplayers = this.GetSelectedMapLayers();
			// Needs exactly one layer after groups are resolved. One selected group holding two
			// layers yields two, and nothing happens.
			if ((maplayers != null) && (maplayers.Length == 1)) {
				if (this.RaiseClickForPlugins(ToolKey, new object[] {maplayers[0]})) {
					return;
				}
				if (this.CopyLayerClicked != null) {
					this.CopyLayerClicked(maplayers[0]);
				}
			}
		}

		private void ctxSaveDefaults(string ToolKey) {
			MapLayer[] maplayers = this.GetSelectedMapLayers();
			// Same rule as copying: exactly one layer, offered to plugins first, then raised to
			// listeners.
			if ((maplayers != null) && (maplayers.Length == 1)) {
				if (this.RaiseClickForPlugins(ToolKey, new object[] { maplayers[0] })) {
					return;
				}
				if (this.SaveDefaultSettingsClicked != null) {
					this.SaveDefaultSettingsClicked(maplayers[0]);
				}
			}
		}

		private void ctxLoadDefaults(string ToolKey) {
			MapLayer[] maplayers = this.GetSelectedMapLayers();
			// Same single-layer rule for loading defaults.
			if ((maplayers != null) && (maplayers.Length == 1)) {
				if (this.RaiseClickForPlugins(ToolKey, new object[] { maplayers[0] })) {
					return;
				}

				if (this.LoadDefaultSettingsClicked != null) {
					this.LoadDefaultSettingsClicked(maplayers[0]);
				}
			}
		}

		private void ctxAssignLayerFormat(string ToolKey) {
			// Acts on the work layer, not on the selection.
			MapLayer ml = this.Map.WorkLayer;
			if (ml == null) {
				return;
			}

			if (this.RaiseClickForPlugins(ToolKey, new object[] { ml })) {
				return;
			}

			GuiManager.Instance.AssignMapLayerFormat(ml);
		}

		private void ctxPasteLayer(string ToolKey) {
			if (this.RaiseClickForPlugins(ToolKey, null)) {
				return;
			}

			// Paste is left entirely to plugins or to PasteLayerClicked listeners.
			if (this.PasteLayerClicked != null) {
				this.PasteLayerClicked();
			}
		}

		private void ctxExportLayer(string ToolKey) {
			MapLayer[] maplayers = this.GetSelectedMapLayers();
			if ((maplayers != null) && (maplayers.Length == 1)) {
				if (this.RaiseClickForPlugins(ToolKey, new object[] {maplayers[0]})) {
					return;
				}
				if (this.ExportLayerClicked != null) {
					this.ExportLayerClicked(maplayers[0]);
				}
			}
		}

		private void ctxGoToMemberLayer(string ToolKey) {
			// Uses the first selected layer. After listeners have handled the jump, the selection
			// is reset to whatever the work layer is then.
			MapLayer[] maplayers = GetSelectedMapLayers();
			if (maplayers.Length == 0) {
				return;
			}

			if (this.RaiseClickForPlugins(ToolKey, new object[] {maplayers[0]})) {
				return;
			}

			if (this.GoToMemberLayerClicked != null) {
				this.GoToMemberLayerClicked(maplayers[0]);
				this.ClearSelection();
				this.SelectWorkLayer();
			}
		}

		private void ctxGoToOwnerLayer(ToolBase tool) {
			Layer olr = (Layer)tool.Tag;
			if (this.RaiseClickForPlugins(tool.Key, new object[] {olr})) {
				return;
			}

			if (this.GoToOwnerLayerClicked != null) {
				// Passes only the key part after the prefix; a tool keyed GoToOwnerLayer-42, for
				// example, yields 42.
				this.GoToOwnerLayerClicked(tool.Key.Substring("GoToOwnerLayer-".Length));
				this.ClearSelection();
				this.SelectWorkLayer();
			}
		}
		protected override void Dispose(bool disposing) {
			if (disposing) {
				// Mirrors the constructor: global events were subscribed only when a GuiManager
				// instance existed. They are removed so the application objects stop calling into
				// a disposed control.
				if (GuiManager.Instance != null) {
					GuiComponentAccessor.Instance.ActiveMapChanged -= new GuiComponentAccessor.ActiveMapChangedHandler(this.Handle_GuiComponentAccessor_ActiveMapChanged);
					GuiComponentAccessor.Instance.ResourceActivated -= new GuiComponentAccessor.ResourceActivatedHandler(this.Handle_GuiComponentAccessor_ResourceActivated);
					GuiComponentAccessor.Instance.ResourceVisibleChanged -= new GuiComponentAccessor.ResourceVisibleChangedHandler(this.Handle_GuiComponentAccessor_ResourceVisibleChanged);

					GuiManager.RegioApplication.MapContentChanged -= new MapContentChangedHandler(Handle_Application_MapContentChanged);
					GuiManager.RegioApplication.ResourceRenamed -= new ResourceRenamedHandler(Handle_Application_ResourceRenamed);
					GuiManager.RegioApplication.MapLayerStateChanged -= new MapLayerStateChangedHandler(Handle_Application_MapLayerStateChanged);
					GuiManager.RegioApplication.AfterChangeMapLayerState -= new MapLayersStateChangeHandler(this.Handle_Application_AfterChangeMapLayerState);
					GuiManager.RegioApplication.MapElementsVisibilityChanged -= new MapViewChangedHandler(Handle_RegioApplication_MapElementsVisibilityChanged);
					GuiManager.RegioApplication.LayoutElementsDeleting -= new LayoutElementsDeletingHandler(Handle_Application_LayoutElementsDeleting);
					GuiManager.RegioApplication.LayerSegmentationChanged -= new LayerSegmentationChangedHandler(Handle_Application_LayerSegmentationChanged);
					GuiManager.RegioApplication.ZoomRectChanged -= new ZoomRectChangedHandler(Handle_Application_ZoomRectChanged);
					GuiManager.RegioApplication.ProjectContentChanged -= new ProjectContentChangedHandler(Handle_Application_ProjectContentChanged);
				}
				if (this.components != null) {
					this.components.Dispose();
				}
			}
			// The saved arrow background and the presentation image list are released whether or
			// not disposing is true.
			if (this._bmpSave != null) {
				this._bmpSave.Dispose();
				this._bmpSave = null;
			}

			if (this._PresentationImages != null) {
				this._PresentationImages.Dispose();
				this._PresentationImages = null;
			}

			base.Dispose(disposing);
		}

		#endregion PRIVATE

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.treeLayers = new MyUltraTree();
			this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
			this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
			this._MapControl_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._MapControl_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._MapControl_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._MapControl_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			((System.ComponentModel.ISupportInitialize)(this.treeLayers)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// treeLayers
			// 
			this.treeLayers.AllowDrop = true;
			this.treeLayers.BorderStyle = Infragistics.Win.UIElementBorderStyle.None;
			this.treeLayers.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeLayers.Location = new System.Drawing.Point(0, 0);
			this.treeLayers.Name = "treeLayers";
			this.treeLayers.Scrollable = Infragistics.Win.UltraWinTree.Scrollbar.ShowIfNeeded;
			this.treeLayers.ScrollBounds = Infragistics.Win.UltraWinTree.ScrollBounds.ScrollToFill;
			this.treeLayers.Size = new System.Drawing.Size(240, 111);
			this.treeLayers.TabIndex = 0;
			// 
			// propertyGrid1
			// 
			this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyGrid1.HelpVisible = false;
			this.propertyGrid1.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.propertyGrid1.Location = new System.Drawing.Point(0, 0);
			this.propertyGrid1.Name = "propertyGrid1";
			this.propertyGrid1.Size = new System.Drawing.Size(240, 108);
			this.propertyGrid1.TabIndex = 2;
			this.propertyGrid1.ToolbarVisible = false;
			// 
			// ultraToolbarsManager1
			// 
			this.ultraToolbarsManager1.DesignerFlags = 1;
			this.ultraToolbarsManager1.DockWithinContainer = this;
			this.ultraToolbarsManager1.ImageTransparentColor = System.Drawing.Color.Teal;
			this.ultraToolbarsManager1.ShowFullMenusDelay = 500;
			this.ultraToolbarsManager1.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.Office2010;
			this.ultraToolbarsManager1.ToolbarSettings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
			this.ultraToolbarsManager1.ToolbarSettings.AllowFloating = Infragistics.Win.DefaultableBoolean.False;
			this.ultraToolbarsManager1.ToolbarSettings.GrabHandleStyle = Infragistics.Win.UltraWinToolbars.GrabHandleStyle.None;
			// 
			// _MapControl_Toolbars_Dock_Area_Left
			// 
			this._MapControl_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._MapControl_Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(233)))), ((int)(((byte)(245)))));
			this._MapControl_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
			this._MapControl_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
			this._MapControl_Toolbars_Dock_Area_Left.Location = new System.Drawing.Point(0, 25);
			this._MapControl_Toolbars_Dock_Area_Left.Name = "_MapControl_Toolbars_Dock_Area_Left";
			this._MapControl_Toolbars_Dock_Area_Left.Size = new System.Drawing.Size(0, 223);
			this._MapControl_Toolbars_Dock_Area_Left.ToolbarsManager = this.ultraToolbarsManager1;
			// 
			// _MapControl_Toolbars_Dock_Area_Right
			// 
			this._MapControl_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._MapControl_Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(233)))), ((int)(((byte)(245)))));
			this._MapControl_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
			this._MapControl_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
			this._MapControl_Toolbars_Dock_Area_Right.Location = new System.Drawing.Point(240, 25);
			this._MapControl_Toolbars_Dock_Area_Right.Name = "_MapControl_Toolbars_Dock_Area_Right";
			this._MapControl_Toolbars_Dock_Area_Right.Size = new System.Drawing.Size(0, 223);
			this._MapControl_Toolbars_Dock_Area_Right.ToolbarsManager = this.ultraToolbarsManager1;
			// 
			// _MapControl_Toolbars_Dock_Area_Top
			// 
			this._MapControl_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._MapControl_Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(233)))), ((int)(((byte)(245)))));
			this._MapControl_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
			this._MapControl_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
			this._MapControl_Toolbars_Dock_Area_Top.Location = new System.Drawing.Point(0, 0);
			this._MapControl_Toolbars_Dock_Area_Top.Name = "_MapControl_Toolbars_Dock_Area_Top";
			this._MapControl_Toolbars_Dock_Area_Top.Size = new System.Drawing.Size(240, 25);
			this._MapControl_Toolbars_Dock_Area_Top.ToolbarsManager = this.ultraToolbarsManager1;
			// 
			// _MapControl_Toolbars_Dock_Area_Bottom
			// 
			this._MapControl_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._MapControl_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(233)))), ((int)(((byte)(245)))));
			this._MapControl_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
			this._MapControl_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
			this._MapControl_Toolbars_Dock_Area_Bottom.Location = new System.Drawing.Point(0, 248);
			this._MapControl_Toolbars_Dock_Area_Bottom.Name = "_MapControl_Toolbars_Dock_Area_Bottom";
			this._MapControl_Toolbars_Dock_Area_Bottom.Size = new System.Drawing.Size(240, 0);
			this._MapControl_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.ultraToolbarsManager1;
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 25);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.treeLayers);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.propertyGrid1);
			this.splitContainer1.Size = new System.Drawing.Size(240, 223);
			this.splitContainer1.SplitterDistance = 111;
			this.splitContainer1.TabIndex = 7;
			// 
			// MapControl
			// 
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this._MapControl_Toolbars_Dock_Area_Left);
			this.Controls.Add(this._MapControl_Toolbars_Dock_Area_Right);
			this.Controls.Add(this._MapControl_Toolbars_Dock_Area_Bottom);
			this.Controls.Add(this._MapControl_Toolbars_Dock_Area_Top);
			this.Name = "MapControl";
			this.Size = new System.Drawing.Size(240, 248);
			((System.ComponentModel.ISupportInitialize)(this.treeLayers)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion Component Designer generated code

		#region Drag & Drop
		/// <summary> Draws or erases the insertion marker at the drag destination.</summary>
		private void DrawInsertionFeedback(bool erase) {
			// Nothing to do without a drag target. Erasing is also skipped when no marker is on
			// screen.
			if (this._DragDestNode_Pred == null && this._DragDestNode_Succ == null) {
				return;
			}
			if (erase && this._LastInsertionY == -1) {
				return;
			}
			int yPos = -1;
			if (erase) {
				// Erasing uses the stored y, because the drag target may already have moved to
				// another slot.
				yPos = this._LastInsertionY;
			} else {
				// The marker sits on the bottom edge of the node above the slot, or on the top
				// edge of the node below when there is none above.
				if (_DragDestNode_Pred != null) {
					yPos = this._DragDestNode_Pred.Bounds.Bottom;
				} else if (_DragDestNode_Succ != null) {
					yPos = this._DragDestNode_Succ.Bounds.Top;
				}
			}

			// The line uses a NOT-XOR raster operation, so drawing it again at the same y restores
			// the original pixels; the erase call removes it that way.
			const int R2_NOTXORPEN = 10;
			const int PS_SOLID = 0;
			int rightOffset = 20;
			IntPtr hdc = this.treeLayers.Handle;
			IntPtr dc = Win.GetDC(hdc);
			int xPosLeft = this.treeLayers.LeftImagesSize.Width;
			// With the 16-pixel image column and the 20-pixel right offset, a 240-pixel-wide
			// client area gives a line from x 16 to x 236.
			int xPosRight = xPosLeft + this.treeLayers.ClientSize.Width - rightOffset;
			int oldROP = Win.SetROP2(dc, R2_NOTXORPEN);
			IntPtr hPen = Win.CreatePen(PS_SOLID, 0, WinTools.GetRGB(System.Drawing.Color.Gray));
			System.IntPtr oldHPen = Win.SelectObject(dc, hPen);
			WinTypes.POINT ptOld = new WinTypes.POINT();
			Win.MoveToEx(dc, xPosLeft, yPos, ref ptOld);
			Win.LineTo(dc, xPosRight, yPos);
			Win.DeleteObject(Win.SelectObject(dc, oldHPen));
			Win.SetROP2(dc, oldROP);
			Win.ReleaseDC(hdc, dc);

			System.Drawing.Graphics g = this.treeLayers.CreateGraphics();
			const int BITMAP_WIDTH = 16;
			const int BITMAP_HEIGHT = 16;
			// The 16x16 arrow is placed 10 pixels left of the line start and centred vertically on
			// the line, at (6, y - 8) with the 16-pixel image column.
			int inset = xPosLeft - 10;
			int top = yPos - (BITMAP_WIDTH / 2);
			int width = BITMAP_WIDTH;
			int height = BITMAP_HEIGHT;
			Rectangle r = new Rectangle(inset, top, width, height);
			if (erase) {
				g.DrawImage(this._bmpSave, r);
			} else {
				// The pixels under the arrow are saved to _bmpSave first, and the y is stored for
				// the next erase.
				Tools.CaptureImage(g, r, this._bmpSave);
				g.DrawImage(this.GetInsertPosImage(), r);
				this._LastInsertionY = yPos;
			}
			g.Dispose();
		}

		private bool CustomImageClickProcessed(UltraTreeNode node, Point ClickPoint) {
			// Only layer nodes carry custom images here.
			if (!(node.Tag is MapLayer)) {
				return false;
			}

			CustomImageClickedHandler handler = null;

			// Left images are tested first. The index points into the matching info list, and an
			// index outside that list gives no handler.
			int index = GetLeftCustomImageOfPoint(node, ClickPoint);
			if (index == -1) {
				index = GetRightCustomImageOfPoint(node, ClickPoint);
				if (index == -1) {
					return false;
				}
				if ((index >= 0) && (index < _CustomRightImagesInfos.Count)) {
					handler = _CustomRightImagesInfos[index].Handler;
				}
			} else {
				if ((index >= 0) && (index < _CustomLeftImagesInfos.Count)) {
					handler = _CustomLeftImagesInfos[index].Handler;
				}
			}

			if (handler != null) {
				CancelEventArgs ce = new CancelEventArgs(false);
				handler((MapLayer) node.Tag, ce);
				// The handler's Cancel flag decides whether MouseDown stops processing the press.
				return ce.Cancel;
			}

			return false;
		}

		private void CustomImage_MouseMove(UltraTreeNode node, Point point) {
			// Outside layer nodes, every tooltip is removed.
			if ((node == null) || !(node.Tag is MapLayer)) {
				this.toolTip1.RemoveAll();
				return;
			}

			// Shows the tooltip of the image under the pointer, testing left images first, or
			// clears the tooltips when no image is hit.
			int index = GetLeftCustomImageOfPoint(node, point);
			if (index == -1) {
				index = GetRightCustomImageOfPoint(node, point);
				if ((index >= 0) && (index < _CustomRightImagesInfos.Count)) {
					toolTip1.SetToolTip(this.treeLayers, _CustomRightImagesInfos[index].TooltipText);
				} else {
					toolTip1.RemoveAll();
				}
			} else {
				if ((index >= 0) && (index < _CustomLeftImagesInfos.Count)) {
					toolTip1.SetToolTip(this.treeLayers, _CustomLeftImagesInfos[index].TooltipText);
				}else {
					toolTip1.RemoveAll();
				}
			}
		}

		private bool IsPointInCustomImage(UltraTreeNode node, Point ClickPoint) {
			int index = GetLeftCustomImageOfPoint(node, ClickPoint);
			if (index != -1) {
				return true;
			}

			index = GetRightCustomImageOfPoint(node, ClickPoint);
			if (index != -1) {
				return true;
			}

			return false;
		}

		private int GetLeftCustomImageOfPoint(UltraTreeNode node, Point ClickPoint) {
			// Finds the node's selectable-area element, skips its child 0 and counts the
			// consecutive image elements from child 1. It returns the zero-based position of the
			// one that contains the point: children [x, image, image, text] with the point on the
			// second image give 1.
			if ((node.LeftImages.Count == 0) || (node.UIElement == null)) {
				return -1;
			}

			int index = -1;
			for (int i = 0; i < node.UIElement.ChildElements.Count; i++) {
				if (node.UIElement.ChildElements[i] is Infragistics.Win.UltraWinTree.NodeSelectableAreaUIElement) {
					index = i;
					break;
				}
			}
			if (index == -1) {
				return -1;
			}

			Infragistics.Win.UltraWinTree.NodeSelectableAreaUIElement root = (Infragistics.Win.UltraWinTree.NodeSelectableAreaUIElement)node.UIElement.ChildElements[index];
			// Selectable areas with fewer than three children are treated as having no custom
			// image.
			if (root.ChildElements.Count < 3) {
				return -1;
			}

			int childIndex = 1;
			int imageIndex = -1;
			while ((childIndex < root.ChildElements.Count) && (root.ChildElements[childIndex] is Infragistics.Win.ImageUIElement)) {
				imageIndex++;
				Infragistics.Win.ImageUIElement img = (Infragistics.Win.ImageUIElement)root.ChildElements[childIndex];
				if (img.PointInElement(ClickPoint)) {
					return imageIndex;
				}
				childIndex++;
			}
			return -1;
		}

		private int GetRightCustomImageOfPoint(UltraTreeNode node, Point ClickPoint) {
			if (node.RightImages.Count == 0) {
				return -1;
			}

			int index = -1;
			for (int i = 0; i < node.UIElement.ChildElements.Count; i++) {
				if (node.UIElement.ChildElements[i] is Infragistics.Win.UltraWinTree.NodeSelectableAreaUIElement) {
					index = i;
					break;
				}
			}
			if (index == -1) {
				return -1;
			}

			Infragistics.Win.UltraWinTree.NodeSelectableAreaUIElement root = (Infragistics.Win.UltraWinTree.NodeSelectableAreaUIElement)node.UIElement.ChildElements[index];
			if (root.ChildElements.Count < 3) {
				return -1;
			}

			// Right-hand images are the image elements after the first text element, counted from
			// 0 in the same way.
			int textElementIndex = -1;
			for (int i = 1; i < root.ChildElements.Count; i++) {
				if (root.ChildElements[i] is Infragistics.Win.TextUIElement) {
					textElementIndex = i;
					break;
				}
			}
			if (textElementIndex == -1) {
				return -1;
			}

			int imageIndex = -1;
			for (int i = textElementIndex + 1; i < root.ChildElements.Count; i++) {
				if (root.ChildElements[i] is Infragistics.Win.ImageUIElement) {
					imageIndex++;
					if (root.ChildElements[i].PointInElement(ClickPoint)) {
						return imageIndex;
					}
				}
			}
			return -1;
		}

		private void InsertTemplates(ArrayList list, DragDestination dragDest, string directoryName) {
			// New layers are imported into the project's root layer folder.
			string folderKey = ApiTools.CreateRootFolderKey(ProjectResourceType.Layer);
			if (list == null || list.Count == 0) {
				return;
			}
			ArrayList selectedFileNames = null;
			ArrayList fileNamesOfTablesToOpen = null;
			// The GUI manager can abort here. It also decides which files get imported and which
			// tables get opened.
			if (!(GuiManager.Instance.ContinueImportingLayers(list, out selectedFileNames, out fileNamesOfTablesToOpen))) {
				return;
			}
			ArrayList newLayersList = null;
			try {
				newLayersList = GuiManager.RegioApplication.Project.ImportTemplates(selectedFileNames, folderKey);
				// Several layers imported from one directory are gathered into a new project
				// folder named after that directory.
				if (newLayersList != null && newLayersList.Count > 1 && directoryName != null) {
					GuiManager.RegioApplication.Project.GroupIntoNewFolder((Layer[])newLayersList.ToArray(typeof(Layer)), directoryName, folderKey);
				}
			} catch (RegioApplicationException raex) {
				GuiMessages.ShowError(raex.Message);
			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
			// Table entries are appended after the import. If the import threw, an empty list is
			// used.
			if (fileNamesOfTablesToOpen != null) {
				if (newLayersList == null) {
					newLayersList = new ArrayList();
				}
				for (int i = 0; i < fileNamesOfTablesToOpen.Count; i++) {
					newLayersList.Add(fileNamesOfTablesToOpen[i]);
				}
			}
			if (newLayersList == null || newLayersList.Count == 0) {
				return;
			}
			Layer[] newLayers = new Layer[newLayersList.Count];
			newLayersList.CopyTo(newLayers, 0);
			//Create group, if desired (for all layers and also tables).
			Collection<MapElement> newElements = new Collection<MapElement>();
			// Sorted before insertion, so the map order follows the application's layer sorting.
			GuiManager.RegioApplication.SortLayers(newLayers);
			this.Map.Layout.StartTransaction("TA_Map_AddLayer");
			try {
				int index = dragDest.Position;
				for (int i = 0; i < newLayers.Length; i++) {
					// Each layer is followed by its chain of owner layers, all at increasing
					// indexes. Layer A owned by an unowned layer B puts A at the drop position and
					// B one index higher.
					for (Layer lr = newLayers[i]; lr != null; lr = lr.OwnerLayer) {
						//create layers and insert rank index at the end below when creating group
						MapLayer ml = dragDest.ParentGroup.InsertLayer(lr, index++);
						if (ml != null) {
							newElements.Add(ml);
						}
					}
				}
				// A group is created only if the settings ask for it, more than one element was
				// inserted, and the map reports a start index at which grouping keeps the drawing
				// order.
				if (GuiManager.RegioApplication.Settings.CreateGroupForNewMapLayers && newElements.Count > 1) {
					int group = Map.CanCreateGroupKeepingDrawOrder(newElements);
					if ((group != -1) && (newElements.Count > 0)) {
						// The group name comes from a dropped template folder, else from the
						// source directory, else from the default name.
						String newGroupName = list[0] is TemplateFolder ? ((TemplateFolder) list[0]).Name :
							(directoryName == null ? GuiManager.StringTable.Get("str_DefaultMapLayerGroupName") : directoryName);
						newElements[0].Parent.CreateGroup(newGroupName, group, newElements.Count);
					}
				}
			} catch {
				//Let the rollback fail to be sure the datasource and carrier files are not messed up.
			} finally {
				this.Map.Layout.CommitTransaction();
			}

			// The zoom display and the insertion notice run even if inserting stopped part way.
			GuiManager.Instance.UpdateZoomDisplay(this._Map);
			GuiManager.Instance.MapElementsInserted(this._Map, newElements);
		}

		private void insertProjectLayers(String[] layerKeys, DragDestination dragDest, ProjectFolder folder) {
			// Saved so the zoom-event setting is restored on both the success path and the
			// exception path.
			bool previus = this._Map.ZoomRectChangedEventEnabled;
			this.Map.Layout.StartTransaction("TA_Map_AddLayer");
			try {
				System.Collections.ObjectModel.Collection<String> insertedKeys = new System.Collections.ObjectModel.Collection<String>();
				Layer[] layers = new Layer[layerKeys.Length];
				for (int i = 0; i < layerKeys.Length; i++) {
					layers[i] = GuiManager.RegioApplication.Project.Layers[layerKeys[i]];
				}
				GuiManager.RegioApplication.SortLayers(layers);
				// Recorded before inserting, so only a map that started empty gets fitted to its
				// content.
				bool mapIsEmpty = this._Map.IsEmpty;
				// Holding Ctrl also inserts each layer's chain of owner layers.
				bool hierarchie = Tools.IsControlKeyDown();
				// Zoom-change events are paused during the bulk insert and restored afterwards,
				// also when an exception happens.
				this._Map.ZoomRectChangedEventEnabled = false;
				int index = dragDest.Position;
				Collection<MapElement> newElements = new Collection<MapElement>();
				for (int i = 0; i < layers.Length; i++) {
					// insertedKeys keeps a layer from being inserted twice. For example, a dragged
					// layer that was already added as another layer's owner is skipped.
					if (!(insertedKeys.Contains(layers[i].Key))) {
						MapLayer ml = dragDest.ParentGroup.InsertLayer(layers[i], index++);
						if(ml != null) {
							insertedKeys.Add(layers[i].Key);
							newElements.Add(ml);
						}
					}
					if (hierarchie) {
						for (Layer l = layers[i]; l.OwnerLayer != null; l = l.OwnerLayer) {
							if (!(insertedKeys.Contains(l.OwnerLayer.Key))) {
								MapLayer ml = dragDest.ParentGroup.InsertLayer(l.OwnerLayer, index++);
								if(ml != null) {
									insertedKeys.Add(l.OwnerLayer.Key);
									newElements.Add(ml);
								}
							}
						}
					}
				}
				if (GuiManager.RegioApplication.Settings.CreateGroupForNewMapLayers && newElements.Count > 1) {
					int group = Map.CanCreateGroupKeepingDrawOrder(newElements);
					if ((group != -1) && (newElements.Count > 0)) {
						// The group takes the dragged project folder's name when there is one.
						String newGroupName = (folder != null ? folder.Name : GuiManager.StringTable.Get("str_DefaultMapLayerGroupName"));
						newElements[0].Parent.CreateGroup(newGroupName, group, newElements.Count);
					}
				}
				// The last inserted map layer becomes the work layer.
				if (newElements.Count > 0) {
					((MapLayer)newElements[newElements.Count - 1]).IsWorkLayer = true;
				}
				if (mapIsEmpty) {
					this._Map.FitInMap();
				}
				this._Map.ZoomRectChangedEventEnabled = previus;
				GuiManager.Instance.UpdateZoomDisplay(this._Map);
				GuiManager.Instance.MapElementsInserted(this._Map, newElements);
			} catch (System.Exception ex) {
				this.Map.Layout.RollbackTransaction();
				this._Map.ZoomRectChangedEventEnabled = previus;
				GuiTools.HandleUnexpectedException(this, ex);
			} finally {
				this.Map.Layout.CommitTransaction();
			}
		}

		private void insertBackgroundMaps(ArrayList list, DragDestination dragDest) {
			if (list.Count == 0) {
				return;
			}

			// A map with no elements places each background map through InsertSorted. Otherwise
			// every one is inserted at the same drop position.
			bool wasEmpty = Map.ElementRoot.MapElements.Count == 0;
			Collection<MapElement> newElements = new Collection<MapElement>();
			this.Map.Layout.StartTransaction("TA_Map_AddLayer");
			try {
				for (int i = 0; i < list.Count; i++) {
					BackgroundMap bm = wasEmpty ? Map.InsertSorted((BackgroundMap)list[i]) : dragDest.ParentGroup.InsertBackgroundMap((BackgroundMap)list[i], dragDest.Position);
					if (bm != null) {
						newElements.Add(bm);
					}
				}
				if (GuiManager.RegioApplication.Settings.CreateGroupForNewMapLayers && newElements.Count > 1) {
					int group = Map.CanCreateGroupKeepingDrawOrder(newElements);
					if ((group != -1) && (newElements.Count > 0)) {
						String newGroupName = GuiManager.StringTable.Get("str_BackgroundMapGroupName");
						newElements[0].Parent.CreateGroup(newGroupName, group, newElements.Count);
					}
				}
				GuiManager.Instance.MapElementsInserted(this._Map, newElements);
			} catch {
				this.Map.Layout.RollbackTransaction();
			} finally {
				this.Map.Layout.CommitTransaction();
			}
		}

		private void insertMapTiles(ArrayList list, DragDestination dragDest) {
			if (list.Count == 0) {
				return;
			}

			// Same flow as insertBackgroundMaps: tile providers become map tiles, and groups get
			// the default group name.
			bool wasEmpty = Map.ElementRoot.MapElements.Count == 0;
			Collection<MapElement> newElements = new Collection<MapElement>();
			this.Map.Layout.StartTransaction("TA_Map_AddLayer");
			try {
				for (int i = 0; i < list.Count; i++) {
					MapTile mst = wasEmpty ? Map.InsertSorted((ITileProvider)list[i]) : dragDest.ParentGroup.InsertMapTile((ITileProvider)list[i], dragDest.Position);
					if (mst != null) {
						newElements.Add(mst);
					}
				}
				if (GuiManager.RegioApplication.Settings.CreateGroupForNewMapLayers && newElements.Count > 1) {
					int group = Map.CanCreateGroupKeepingDrawOrder(newElements);
					if ((group != -1) && (newElements.Count > 0)) {
						String newGroupName = GuiManager.StringTable.Get("str_DefaultMapLayerGroupName");
						newElements[0].Parent.CreateGroup(newGroupName, group, newElements.Count);
					}
				}
				GuiManager.Instance.MapElementsInserted(this._Map, newElements);
			} catch {
				this.Map.Layout.RollbackTransaction();
			} finally {
				this.Map.Layout.CommitTransaction();
			}
		}

		private void ShiftMapElements(ArrayList mapElements, DragDestination dragDest) {
			int dragDestPos = dragDest.Position; //new variable required for a slight algorithm modification
			if (mapElements.Count == 0) {
				return;
			}

			// After sorting with _MapElementComparer, the last entry's ElementIndex serves as
			// maxIndex, and the elements are moved from last to first.
			mapElements.Sort(this._MapElementComparer);
			int maxIndex = ((MapElement) mapElements[mapElements.Count - 1]).ElementIndex;
			this._Map.Layout.StartTransaction("TA_Map_ChangeLayerPosition");
			try {
				for (int i = mapElements.Count - 1; i >= 0; i--) {
					MapElement me = (MapElement)mapElements[i];
					// Map layers whose Layer is already disposed are left where they are.
					if ((me is MapLayer) && ((MapLayer)me).Layer.IsDisposed) {
						continue;
					}
					// When moving into another group, or when some dragged element lies above the
					// target index, every element is moved to the same target index. An element
					// already there in the right group is not moved.
					if (maxIndex > dragDestPos || !me.Parent.Equals(dragDest.ParentGroup)) {
						if ((me.ElementIndex != dragDestPos || !me.Parent.Equals(dragDest.ParentGroup))) {
							me.MoveTo(dragDest.ParentGroup, dragDestPos);
						}
					} else {
						// When every dragged element lies at or below the target in the same
						// group, each one goes one slot under the current target, and the target
						// then drops by one so they stay together in sorted order. Indices 1 and 2
						// dropped at 5, for example, move to 4 and then to 3.
						if (me.ElementIndex != dragDestPos - 1 && me.ElementIndex != dragDestPos || !me.Parent.Equals(dragDest.ParentGroup)) {
							me.MoveTo(dragDest.ParentGroup, dragDestPos - 1);
						}
						dragDestPos--;
					}
				}
			} catch {
				this._Map.Layout.RollbackTransaction();
			} finally {
				// Rebuilds that run during the commit must not select the work layer, because the
				// moved elements are selected below.
				_selectWorklayerOnRebuild = false;
				this._Map.Layout.CommitTransaction();
				_selectWorklayerOnRebuild = true;
			}

			this.treeLayers.BeginUpdate();
			try {
				// Reselects the moved elements in the rebuilt tree by their keys.
				for (int i = 0; i < mapElements.Count; i++) {
					MapElement me = (MapElement)mapElements[i];
					UltraTreeNode nodei = this.treeLayers.GetNodeByKey(me.Key);
					if (nodei != null) {
						nodei.Selected = true;
					}
				}
			} catch (System.Exception ex) {
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			} finally {
				this.treeLayers.EndUpdate();
			}
		}

		/// <summary>
		/// Turns the node above the insertion point into a group and an element index, undoing the
		/// reversed tree order. With no node above, the drop goes to the end of the root list,
		/// which is the top of the tree. An expanded group above receives it at the end of its own
		/// list. Otherwise the index is Count - treeIndex - 1 in that node's parent: 5 root
		/// elements and a node at tree index 1 give 3, just below that node.
		/// </summary>
		private DragDestination GetDragDestination() {
			MapElementGroup meg = null;
			if (this._DragDestNode_Pred == null) {
				return new DragDestination(this._Map.ElementRoot, _Map.ElementRoot.MapElements.Count);
			} else if (this._DragDestNode_Pred.Tag is MapElementGroup && this._DragDestNode_Pred.Expanded) {
				meg = (MapElementGroup)this._DragDestNode_Pred.Tag;
				return new DragDestination(meg, meg.MapElements.Count);
			} else {
				if (this._DragDestNode_Pred.Parent == null) {
					return new DragDestination(this._Map.ElementRoot, _Map.ElementRoot.MapElements.Count - this._DragDestNode_Pred.Index - 1);
				} else {
					meg = (MapElementGroup)this._DragDestNode_Pred.Parent.Tag;
					return new DragDestination(meg, meg.MapElements.Count - this._DragDestNode_Pred.Index - 1);
				}
			}
		}

		private bool SetDragDestNodes(System.Drawing.Point p) {
			UltraTreeNode nodePrev;
			UltraTreeNode nodeNext;

			// The upper half of a node puts the slot above it, the lower half below it. A node
			// spanning y 40 to 58 has its midpoint at 49, so y 45 gives the pair (previous node,
			// this node). A point on no node targets the spot below the last node in view.
			UltraTreeNode nd = this.GetNodeFromYPosition(p.Y);

			if (nd == null) {
				nodePrev = this.GetLastNodeInView();
				nodeNext = null;
			} else if (p.Y < (nd.Bounds.Top + nd.Bounds.Bottom) / 2) {
				nodePrev = nd.PrevVisibleNode;
				nodeNext = nd;
			} else {
				nodePrev = nd;
				nodeNext = nd.NextVisibleNode;
			}
			// Returns true when either neighbour changed, so DragOver redraws the marker only when
			// needed. The predecessor is compared first, and a change there skips the successor
			// check.
			bool changedPrev = false;
			if (this._DragDestNode_Pred != null && nodePrev != null) {
				changedPrev = this._DragDestNode_Pred.Key != nodePrev.Key;
			} else if (this._DragDestNode_Pred == null && nodePrev == null) {
				changedPrev = false;
			} else {
				changedPrev = true;
			}
			if (changedPrev) {
				this._DragDestNode_Pred = nodePrev;
				this._DragDestNode_Succ = nodeNext;
				return true;
			}

			bool changedNext = false;
			if (this._DragDestNode_Succ != null && nodeNext != null) {
				changedNext = this._DragDestNode_Succ.Key != nodeNext.Key;
			} else if (this._DragDestNode_Succ == null && nodeNext == null) {
				changedNext = false;
			} else {
				changedNext = true;
			}
			this._DragDestNode_Pred = nodePrev;
			this._DragDestNode_Succ = nodeNext;
			return changedNext;
		}

		private void ResetDragDestNodes() {
			this._DragDestNode_Pred = null;
			this._DragDestNode_Succ = null;
		}

		private UltraTreeNode GetFirstNodeInView() {
			return this.treeLayers.TopNode;
		}
		private UltraTreeNode GetLastNodeInView() {
			// Walks down from TopNode until the next visible node is out of view, and returns the
			// last one still in view.
			UltraTreeNode node = this.treeLayers.TopNode;
			if (node == null) {
				return null;
			}
			while (node.NextVisibleNode != null) {
				if (!node.NextVisibleNode.IsInView) {
					return node;
				}
				node = node.NextVisibleNode;
			}
			return node;
		}

		private UltraTreeNode GetNodeFromYPosition(int yPos) {
			// Linear scan from the top with inclusive bounds, so on a shared edge the upper node
			// wins. It returns null if the y lies below every visible node.
			for (UltraTreeNode node = this.GetFirstNodeInView(); node != null; node = node.NextVisibleNode) {
				if (node.Bounds.Top <= yPos) {
					if (node.Bounds.Bottom >= yPos) {
						return node;
					}
				}
			}
			return null;
		}
		#endregion Drag & Drop
		#region Accessors
		#endregion Accessors

		#region Raise Events
		private void Raise_BeforeRemoveMapElements(Collection<MapElement> mapElements, ref bool cancel) {
			// The ref flag lets any subscriber cancel the removal in ctxRemove.
			if (this.BeforeRemoveMapElements != null) {
				this.BeforeRemoveMapElements(mapElements, ref cancel);
			}
		}

		private void Raise_UnexpectedException(Object sender, System.Exception e) {
			// Used by the application-event handlers, which report failures to listeners instead
			// of through GuiTools.
			if (this.UnexpectedException != null) {
				this.UnexpectedException(sender, e);
			}
		}

		internal void Raise_LayerPresentationChangeRequest(MapLayer ml, LayerPresentationType lpt, bool Transparent) {
			if (this.LayerPresentationChangeRequest != null) {
				this.LayerPresentationChangeRequest(ml, lpt, Transparent);
			}
		}

		internal void Raise_LabelColumnsChangeRequest(MapLayer ml) {
			if (this.LabelColumnsChangeRequest != null) {
				this.LabelColumnsChangeRequest(ml);
			}
		}

		internal void Raise_QuickInfoColumnsChangeRequest(MapLayer ml) {
			if (this.QuickInfoColumnsChangeRequest != null) {
				this.QuickInfoColumnsChangeRequest(ml);
			}
		}

		internal void Raise_QueryLeftImages(MapLayer mapLayer) {
			// Clears the shared list before asking subscribers, so it holds only the entries for
			// this layer.
			this._CustomLeftImagesInfos.Clear();
			if (this.QueryLeftImages != null) {
				this.QueryLeftImages(mapLayer, this._CustomLeftImagesInfos);
			}
		}

		internal void Raise_QueryRightImages(MapLayer mapLayer) {
			// Same for the images drawn after the node text.
			this._CustomRightImagesInfos.Clear();
			if (this.QueryRightImages != null) {
				this.QueryRightImages(mapLayer, this._CustomRightImagesInfos);
			}
		}
		#region Support

		private void SetSplitPosition(int position) {
		}

		/// <summary>
		/// Changes the tree node images according to the layer properties.
		/// </summary>
		private void SetNodeImages(MapLayer ml, UltraTreeNode node) {
			// Any exception while building the images is swallowed, and the node keeps whatever
			// was set before the failure.
			try {
				// Visible layers get the colored icon, hidden ones the gray icon.
				node.Override.NodeAppearance.Image = ml.IsVisible ? GetImage(ml) : GetGrayImage(ml);

				//CustomImages
				this.Raise_QueryLeftImages(ml);
				// Left and right images are rebuilt from the query results. Infos without an image
				// are skipped.
				node.LeftImages.Clear();
				foreach (CustomImageInfo info in this._CustomLeftImagesInfos) {
					if (info.Image != null) {
						node.LeftImages.Add(info.Image);
					}
				}

				this.Raise_QueryRightImages(ml);
				node.RightImages.Clear();
				foreach (CustomImageInfo info in this._CustomRightImagesInfos) {
					if (info.Image != null) {
						node.RightImages.Add(info.Image);
					}
				}
			} catch (System.Exception) {
			}
		}

		#endregion Support

		private int[] GetMapPositionsOfSelectedMapLayers(out MapElementGroup parentGroup) {
			parentGroup = null;
			ArrayList arr = new ArrayList();
			for (int i = 0; i < this.treeLayers.SelectedNodes.Count; i++) {
				MapElement me = (MapElement)this.treeLayers.SelectedNodes[i].Tag;
				arr.Add(me.ElementIndex);
				if (i == 0) {
					parentGroup = me.Parent;
				}
			}
			arr.Sort();
			return (int[])arr.ToArray(typeof(int));
		}

		private Collection<MapElementGroup> GetSelectedGroups() {
			Collection<MapElementGroup> res = new Collection<MapElementGroup>();
			// Collects only the groups among the selected nodes, without their nested groups.
			foreach (UltraTreeNode node in this.treeLayers.SelectedNodes) {
				if (node.Selected && (node.Tag is MapElementGroup)) {
					res.Add((MapElementGroup)node.Tag);
				}
			}
			return res;
		}

		/// <summary>
		/// Resolves selected groups into their child layers and drops duplicates, so a layer
		/// selected both directly and through its group appears once. Without a map the array is
		/// empty.
		/// </summary>
		private MapLayer[] GetSelectedMapLayers() {
			ArrayList res = new ArrayList();
			if (this._Map != null) {
				foreach (UltraTreeNode node in this.treeLayers.SelectedNodes) {
					if (node.Tag is MapLayer) {
						if (!res.Contains((MapLayer)node.Tag)) {
							res.Add((MapLayer)node.Tag);
						}
					} else if (node.Tag is MapElementGroup) {
						Collection<MapLayer> collectionMapLayers = ((MapElementGroup)node.Tag).GetChildMapLayers();
						foreach (MapLayer ml in collectionMapLayers) {
							if (!res.Contains(ml)) {
								res.Add(ml);
							}
						}
					}
				}
			}
			return (MapLayer[])res.ToArray(typeof(MapLayer));
		}

		private Collection<BackgroundMap> GetSelectedBackgroundMaps() {
			Collection<BackgroundMap> res = new Collection<BackgroundMap>();
			foreach (UltraTreeNode node in this.treeLayers.SelectedNodes) {
				if (node.Tag is BackgroundMap) {
					res.Add((BackgroundMap) node.Tag);
				}
			}
			return res;
		}

		private Collection<MapElement> GetSelectedMapElements() {
			Collection<MapElement> res = new Collection<MapElement>();
			// Returns the model objects of the selected nodes as they are, groups included.
			foreach (UltraTreeNode node in this.treeLayers.SelectedNodes) {
				res.Add((MapElement)node.Tag);
			}
			return res;
		}

		private Collection<MapElement> GetSelectedMapElements_ResolveGroups() {
			Collection<MapElement> res = new Collection<MapElement>();
			// Replaces each selected group by GetAllChildElements(false). Duplicates are not
			// removed.
			foreach (UltraTreeNode node in this.treeLayers.SelectedNodes) {
				if (node.Tag is MapElementGroup) {
					Collection<MapElement> children = ((MapElementGroup)node.Tag).GetAllChildElements(false);
					foreach (MapElement e in children) {
						res.Add(e);
					}
				} else {
					res.Add((MapElement) node.Tag);
				}
			}
			return res;
		}

		/// <summary>
		/// Touches only the nodes of the given elements and skips elements that have no node. A
		/// single SelectionChanged follows, and only if the selection differs.
		/// </summary>
		private void SelectMapElements(Collection<MapElement> mapElements, bool select) {
			Collection<string> keysOfSelectedElements = this.getKeysOfSelectedElements();
			this._selectionChangedEventEnabled = false;
			this.treeLayers.BeginUpdate();
			try {
				foreach (MapElement me in mapElements) {
					UltraTreeNode node = treeLayers.GetNodeByKey(me.Key);
					if (node != null) {
						node.Selected = select;
					}
				}
			} catch {
			} finally {
				this.treeLayers.EndUpdate();
				this._selectionChangedEventEnabled = true;
			}
			this.raiseSelectionChangedIfNecessary(keysOfSelectedElements);
		}

		private bool OnlyUnsegmentedPolygonLayersSelected() {
			MapLayer[] maplayers = GetSelectedMapLayers();
			if ((maplayers == null) || (maplayers.Length == 0)) {
				return false;
			}
			for (int i = 0; i < maplayers.Length; i++) {
				if (maplayers[i].Layer.BaseLayer.Type != LayerType.Polygon) {
					return false;
				}
				if (maplayers[i].Layer.BaseLayer.IsSegmented) {
					return false;
				}
			}
			return true;
		}

		private bool OnlySegmentedPolygonLayersSelected() {
			MapLayer[] maplayers = GetSelectedMapLayers();
			if ((maplayers == null) || (maplayers.Length == 0)) {
				return false;
			}
			for (int i = 0; i < maplayers.Length; i++) {
				if (maplayers[i].Layer.BaseLayer.Type != LayerType.Polygon) {
					return false;
				}
				if (!maplayers[i].Layer.BaseLayer.IsSegmented) {
					return false;
				}
			}
			return true;
		}

		private bool IsNodeContainedIn(UltraTreeNode node, MapLayer[] maplayers) {
			if (node.Tag is MapLayer) {
				MapLayer ml = (MapLayer)node.Tag;
				for (int i = 0; i < maplayers.Length; i++) {
					if (maplayers[i].Key == ml.Key) {
						return true;
					}
				}
			}
			return false;
		}

		private UltraTreeNode GetPrevUnSelectedNode(UltraTreeNode node) {
			for (int i = node.Index - 1; i >= 0; i--) {
				if (!node.ParentNodesCollection[i].Selected) {
					return node.ParentNodesCollection[i];
				}
			}
			return node.Parent;
		}

		internal void Raise_SelectionChanged() {
			// Stays silent while _selectionChangedEventEnabled is false.
			if (this._selectionChangedEventEnabled && SelectionChanged != null) {
				this.SelectionChanged();
			}
		}

		internal void Raise_ContentUpdated() {
			// In this control it is raised only when the Map setter clears the map.
			if (this.ContentUpdated != null) {
				this.ContentUpdated();
			}
		}
		#endregion Raise Events
		#endregion Private Interface
	}
}
