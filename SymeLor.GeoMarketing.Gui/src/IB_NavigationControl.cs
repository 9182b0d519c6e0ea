/*
 * Shows a two-branch tree for an info browser: the first root holds active layer selections built
 * from the current map or single layer, and the second holds stored (inactive) selections that
 * come from the project, the context menu, drag and drop or a file. Each selection node carries an
 * IB_LayerSelection in its Tag and has one child per layer column, with the Column as Tag. Check
 * changes on layer and column nodes are recorded in _CheckedLayers (per map) and _CheckedColumns,
 * and forwarded to _InfoBrowserControl together with selection changes. Initialize must run first
 * because it hooks the project events; ProjectLoaded creates both roots, and IsInitialized means
 * the tree has exactly those two top-level nodes. Setting Map or Layer rebuilds only the active
 * branch through InitTree, which keeps the previous selection if it still exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using Infragistics.Win.UltraWinToolbars;

using System.Collections.ObjectModel;
using Infragistics.Win.UltraWinTree;

namespace SymeLor.GeoMarketing.Gui
{
	
/// <summary>
/// Hosts ultraTree1 and a toolbars manager that is used only for the two right-click popup menus,
/// one for active and one for stored selections.
/// </summary>
internal class IB_NavigationControl : System.Windows.Forms.UserControl
{
	#region attributes

	/// <summary>
	/// Set by Initialize; InitTree, ProjectLoaded and every handler call into it, so Initialize has
	/// to run before a Map or Layer is assigned or a project event arrives.
	/// </summary>
	private InfoBrowserControl		_InfoBrowserControl = null;
	/// <summary>
	/// At most one of _Map and _Layer is non-null, because each property setter clears the other
	/// before rebuilding the tree.
	/// </summary>
	private Map						_Map = null;
	private Layer					_Layer = null;
	/// <summary>
	/// Remembers, per map, which layers were checked, so that switching back to a map restores its
	/// check states instead of re-deriving them from the map selection.
	/// </summary>
	private CheckedLayerList		_CheckedLayers = new CheckedLayerList();
	/// <summary>
	/// Column check states for active selections, keyed by layer and persisted through SaveToBinary
	/// and LoadFromBinary; stored selections read their column checks from their own child nodes
	/// instead.
	/// </summary>
	private CheckedColumnList		_CheckedColumns = new CheckedColumnList();
	/// <summary>
	/// True from the moment BeforeLabelEdit allows an edit until AfterLabelEdit finishes it.
	/// </summary>
	private bool					_IsNodeInEditMode = false;

	/// <summary>
	/// Keys of the two root nodes; the mouse, select and drag handlers compare node keys against
	/// these to tell the roots apart from selection nodes.
	/// </summary>
	private const string			ROOT_NODE_KEY_ACTIVE_SELECTIONS = "RootNodeKey_ActiveSelections";
	private const string			ROOT_NODE_KEY_INACTIVE_SELECTIONS = "RootNodeKey_InactiveSelections";
	#endregion

	#region controls
	UltraToolbarsManager			_ultraToolbarsManager;
	PopupMenuTool					_ContextMenuActiveSelections;
	PopupMenuTool					_ContextMenuStoredSelections;
	/// <summary>
	/// Reset on every mouse down and set only when a popup is shown, so the ctx* actions act on the
	/// node that was right-clicked.
	/// </summary>
	UltraTreeNode					_ContextMenuNode = null;

	private System.ComponentModel.IContainer components = null;
	private Infragistics.Win.UltraWinTree.UltraTree ultraTree1;

	#endregion
	#region constructors
	public IB_NavigationControl()
	{
		// Creates ultraTree1, which the statements below configure; InitContextMenu then adds the
		// toolbars manager to components so that Dispose releases it.
		InitializeComponent();

		InitContextMenu();

		// allow to drag layerobjects
		ultraTree1.AllowDrop = true;

		// Single selection is relied on throughout: every reader checks SelectedNodes.Count == 1
		// and uses index 0.
		ultraTree1.Override.SelectionType = SelectType.Single;
		// Editing is switched on for the whole tree, but Handle_ultraTree1_BeforeLabelEdit cancels
		// it for every node except stored selections.
		ultraTree1.Override.LabelEdit = Infragistics.Win.DefaultableBoolean.True;
		ultraTree1.Override.NodeStyle = NodeStyle.OwnerDraw;
		ultraTree1.ShowLines = true;
		ultraTree1.ShowRootLines = true;
		ultraTree1.HideSelection = false;

		ultraTree1.AfterCheck += new Infragistics.Win.UltraWinTree.AfterNodeChangedEventHandler(Handle_ultraTree1_AfterCheck);
		ultraTree1.BeforeSelect += new Infragistics.Win.UltraWinTree.BeforeNodeSelectEventHandler(Handle_ultraTree1_BeforeSelect);
		ultraTree1.MouseDown += new System.Windows.Forms.MouseEventHandler(Handle_ultraTree1_MouseDown);
		ultraTree1.MouseUp += new System.Windows.Forms.MouseEventHandler(Handle_ultraTree1_MouseUp);
		ultraTree1.SelectionDragStart +=new EventHandler(Handle_ultraTree1_SelectionDragStart);
		ultraTree1.DragOver +=new DragEventHandler(Handle_ultraTree1_DragOver);
		ultraTree1.DragDrop +=new DragEventHandler(Handle_ultraTree1_DragDrop);
		ultraTree1.BeforeLabelEdit +=new Infragistics.Win.UltraWinTree.BeforeNodeChangedEventHandler(Handle_ultraTree1_BeforeLabelEdit);
		ultraTree1.AfterLabelEdit +=new Infragistics.Win.UltraWinTree.AfterNodeChangedEventHandler(Handle_ultraTree1_AfterLabelEdit);
	}

	/// <summary>
	/// Subscribes to the application's project events; Dispose removes these subscriptions only
	/// when _InfoBrowserControl is set, which matches this method having run.
	/// </summary>
	public void Initialize(InfoBrowserControl ibc)
	{
		this._InfoBrowserControl = ibc;
		
		GuiManager.RegioApplication.ProjectLoaded += new DefaultHandler(Handle_RegioApplication_ProjectLoaded);
		GuiManager.RegioApplication.StartClosingProject += new DefaultHandler(Handle_RegioApplication_StartClosingProject);
		GuiManager.RegioApplication.ProjectClosed += new DefaultHandler(Handle_RegioApplication_ProjectClosed);
		GuiManager.RegioApplication.BeforeReorganizeProject += new DefaultCancelHandler(Handle_RegioApplication_BeforeReorganizeProject);
		GuiManager.RegioApplication.AfterReorganizeProject += new DefaultHandler(Handle_RegioApplication_AfterReorganizeProject);
		GuiManager.RegioApplication.ResourceRenamed += new ResourceRenamedHandler(Handle_RegioApplication_ResourceRenamed);
		GuiManager.RegioApplication.ColumnChanged += new ColumnChangedHandler(Handle_RegioApplication_ColumnChanged);
		GuiManager.RegioApplication.LayerContentChanged += new LayerContentChangedHandler(Handle_RegioApplication_LayerContentChanged);		
	}

	#endregion
	#region properties
	/// <summary>
	/// The selected single layer ( _Map must be null )
	/// </summary>
	public Layer Layer
	{
		get
		{
			return _Layer;
		}

		// Switches to single-layer mode. For example, assigning a layer while a map is shown drops
		// the map and leaves one active node, always checked, for that layer.
		set
		{
			// reconstruct the tree:
			_Map = null;
			this._Layer = value;
			
			InitTree();
		}

	}

	/// <summary>
	/// The selected map ( Layer must be null )
	/// </summary>
	public Map Map
	{
		get {
			return _Map;
		}

		// Switches to map mode; InitTree then builds one active node per distinct layer of the
		// map.
		set {
			// reconstruct the tree:
			_Layer = null;
			_Map = value;	

			InitTree();
		}
	}
	
	/// <summary>
	/// Forgets the remembered check states of every map, so the rebuild below falls back to
	/// checking the layers that are selected in the map.
	/// </summary>
	public void ResetCheckedList()
	{
		this._CheckedLayers.Clear();
		InitTree();
	}


	/// <summary>
	/// Return a list of all checked ( means active ) mapLayers 
	/// </summary>
	public MapLayer[] CheckedMapLayers
	{
		// For each checked active node, returns the last visible entry in MapLayers that uses the
		// node's layer; checked layers without a visible map layer are left out, so the result can
		// be shorter than the number of checked nodes.
		get
		{
			// the list is only valid, if there is a Map in the tree
			if (this._Map == null)
				return new MapLayer[0];

			Collection<MapLayer>	mapLayerColl = new Collection<MapLayer>();

			// A non-null _Map implies that the roots exist, because the Map setter runs InitTree,
			// which creates them, and ClearActiveSelections clears _Map whenever the roots are
			// removed.
			for (int i = 0;i < ActiveSelectionsRootNode.Nodes.Count; i++)
			{
				if (ActiveSelectionsRootNode.Nodes[i].CheckedState == CheckState.Checked)
				{
					IB_LayerSelection	ls = this.GetLayerSelection(ActiveSelectionsRootNode.Nodes[i]);
					MapLayer mapLayer = this.FindFirstVisibleMapLayer(ls.Layer);
					if (mapLayer != null)
						mapLayerColl.Add(mapLayer);
				}
			}

			// create an array, returning the elements in mapLayerColl
			MapLayer[]	result = new MapLayer[mapLayerColl.Count];
			if (mapLayerColl.Count > 0)
				mapLayerColl.CopyTo(result, 0);
			
			return result;
		}
	}

	/// <summary>
	/// Return a collection of all checked ( means active ) mapLayers 
	/// </summary>
	public Collection<Layer> CheckedLayers
	{
		// Works in both map and single-layer mode and returns an empty collection before the roots
		// exist; it yields Layer objects, one per checked active node.
		get
		{
			Collection<Layer>	result = new Collection<Layer>();

			if (ActiveSelectionsRootNode == null)
				return result;

			for (int i = 0;i < ActiveSelectionsRootNode.Nodes.Count; i++)
			{
				if (ActiveSelectionsRootNode.Nodes[i].CheckedState == CheckState.Checked)
					result.Add(this.GetLayerSelection(ActiveSelectionsRootNode.Nodes[i]).Layer);
			}

			return result;
		}
	}

	/// <summary>
	/// Return all checked ( means active ) selections 
	/// </summary>
	public Collection<IB_LayerSelection> GetCheckedSelections()
	{
		// Expects the roots to exist, because it dereferences ActiveSelectionsRootNode without a
		// null check.
		Collection<IB_LayerSelection> result = new Collection<IB_LayerSelection>();

		for (int i = 0; i < this.ActiveSelectionsRootNode.Nodes.Count; i++)
		{
			if (ActiveSelectionsRootNode.Nodes[i].CheckedState == CheckState.Checked)
			{
				result.Add(this.GetLayerSelection(ActiveSelectionsRootNode.Nodes[i]));
			}
		}
		return result;
	}

	/// <summary>
	/// Return all stored selections 
	/// </summary>
	public Collection<IB_LayerSelection> GetInactiveSelections()
	{
		// Returns every stored selection in tree order, whatever its check state.
		Collection<IB_LayerSelection> result = new Collection<IB_LayerSelection>();
		foreach (UltraTreeNode node in InactiveSelectionsRootNode.Nodes)
		{
			result.Add(this.GetLayerSelection(node));
		}		
		return result;
	}

	/// <summary>
	/// Return the activated selection (single) 
	/// </summary>
	public IB_LayerSelection ActivatedSelection
	{
		// BeforeSelect cancels selection of roots and column nodes, so the single selected node
		// normally carries an IB_LayerSelection.
		get
		{
			if (ultraTree1.SelectedNodes.Count == 1)
				return GetLayerSelection(ultraTree1.SelectedNodes[0]);

			return null;
		}
		// Only changes the tree selection and does not notify _InfoBrowserControl, which is why
		// callers follow it with ActivateSelection.
		set
		{
			if (value == null)
			{
				this.ultraTree1.SelectedNodes.Clear();
				return;
			}
		
			UltraTreeNode	result = this.FindNode(value);
			if (result != null)
				result.Selected = true;
		}
	}

	/// <summary>
	/// Active selections take their columns from _CheckedColumns by layer, so every active view of
	/// the same layer shares one column choice. Stored selections read the checked child nodes of
	/// their own tree node. Any other selection type yields null.
	/// </summary>
	public Collection<Column> GetCheckedColumns(IB_LayerSelection ls)
	{
		if (ls.SelectionType == LayerSelectionType.Active)
			return _CheckedColumns.GetColumns(ls.Layer);
		else if (ls.SelectionType == LayerSelectionType.Inactive)
		{
			Collection<Column>	result = new Collection<Column>();
			UltraTreeNode	node = this.FindNode(ls);
			if (node != null)
			{
				// loop over columns, only use checked ones:
				foreach (UltraTreeNode sub in node.Nodes)
				{
					if (sub.CheckedState == CheckState.Checked)
						result.Add((Column) sub.Tag);
				}
			}
			return result;
		}
		else 
			return null;
	}

	/// <summary>
	/// Könnte unschön werden, wenn vorher an der aktuellen Liste was geändert wird
	/// </summary>
	public	void	LoadFromBinary(System.IO.MemoryStream ms)
	{
		this._CheckedColumns.LoadFromBinary(ms);
	}

	/// <summary>
	/// Könnte unschön werden, wenn vorher an der aktuellen Liste was geändert wird
	/// </summary>
	public	void	SaveToBinary(System.IO.MemoryStream ms)
	{
		this._CheckedColumns.SaveToBinary(ms);
	}

	public bool IsNodeInEditMode
	{
		get { return this._IsNodeInEditMode; }
	}

	#endregion
	#region private functions
	/// <summary>
	/// Find the first visible maplayer of the give Layer. If none is found, return null
	/// </summary>
	private MapLayer FindFirstVisibleMapLayer(Layer layer)
	{
		// the list is only valid, if there is a Map in the tree
		if (this._Map == null)
			return null;

		// Scans from the end, so the last matching visible entry wins. For example, MapLayers [A
		// visible, B, A visible] searched for layer A returns index 2.
		for (int i = _Map.MapLayers.Count - 1; i >= 0 ; i--)
		{
			if (_Map.MapLayers[i].IsVisible && _Map.MapLayers[i].Layer.Key == layer.Key)
				return _Map.MapLayers[i];
		}
		return null;
	}

	private void InitTree()
	{
		// The roots are created lazily here if no project-loaded event has built them yet.
		if (!IsInitialized)
			ProjectLoaded();

		// Captured before the active branch is cleared, so the same selection can be reselected
		// afterwards when it still has a node.
		IB_LayerSelection	prevSelection = null;
		if (ultraTree1.SelectedNodes.Count == 1)
		{
			prevSelection = this.GetLayerSelection(ultraTree1.SelectedNodes[0]);
		}

		// Only the active branch is rebuilt; stored selections are left untouched.
		ActiveSelectionsRootNode.Nodes.Clear();

		if (_Map != null)
		{
			// use the MapLayers from the map
			bool changedCheckedList = false;
			Collection<Layer>	checkedLayers = new Collection<Layer>();		// for _CheckedLayers
			// get the selected maplayers from the current Maplayers:
			MapLayer[]			selectedMapLayers = GuiComponentAccessor.Instance.GetSelectedMapLayers();
			// add one node for each maplayer, if it is not already added in another layer
			for (int i = _Map.MapLayers.Count - 1; i >= 0 ; i--)
			{
				Layer layer = _Map.MapLayers[i].Layer;
				if (!this.ActiveSelectionsRootNode.Nodes.Exists(layer.Key))
				{
					IB_LayerSelection ls= _InfoBrowserControl.GetOrCreateActiveLayerSelection(layer);
					UltraTreeNode node = new UltraTreeNode(layer.Key, layer.Name);
					node.Tag = ls;
					// set the check state:
					if (this._CheckedLayers.MapExists(_Map))
					{
						// get the exact check state:
						node.CheckedState = _CheckedLayers.GetCheckState(_Map, layer);
					}
					else if (IsMapLayerSelected(_Map.MapLayers[i], selectedMapLayers))
					{
						// The layer is not yet in the list! (must be checked, because its selected in the map)
						node.CheckedState = CheckState.Checked;
						changedCheckedList = true;
						checkedLayers.Add(layer);
					}
					else
					{
						node.CheckedState = CheckState.Unchecked;
					}
						
					this.AddColumns(node);
					ActiveSelectionsRootNode.Nodes.Add(node);
				}
				else
				{
					// check to update the state:
					if ((ActiveSelectionsRootNode.Nodes[layer.Key].CheckedState == CheckState.Unchecked)
						&& IsMapLayerSelected(_Map.MapLayers[i], selectedMapLayers))
					{
						ActiveSelectionsRootNode.Nodes[layer.Key].CheckedState = CheckState.Checked;
					}
				}
			}
			// Only a map that gets at least one newly checked layer is recorded. A new map with
			// nothing selected stays unrecorded, so the next rebuild again derives check states
			// from the map selection.
			if (changedCheckedList)
				this._CheckedLayers.AddMap(this._Map, checkedLayers);
		}
		else if (this._Layer != null)
		{
			// use the selected layer directly:
			UltraTreeNode node = new UltraTreeNode(this._Layer.Key, this._Layer.Name);
			IB_LayerSelection ls= _InfoBrowserControl.GetOrCreateActiveLayerSelection(this._Layer);
			node.Tag = ls;

			// Checkstatus immer checked
			node.CheckedState = CheckState.Checked;
				
			this.AddColumns(node);
			ActiveSelectionsRootNode.Nodes.Add(node);
		}

		ActiveSelectionsRootNode.Expanded = true;

		// select previous selected selection, or the first selectable one
		if (prevSelection != null && this.FindNode(prevSelection) != null)
			SetActiveSelection(prevSelection);
		else
			SelectFirstSelectableNode();
	}

	/// <summary>
	/// Builds the two popup menus. The tool keys given here are the strings Handle_CtxMnu_ToolClick
	/// switches on, so renaming a key requires changing both places.
	/// </summary>
	private void InitContextMenu()
	{
		// InitializeComponent does not create components, so it is created here to own the
		// toolbars manager and be disposed with the control.
		if (components == null)
			components = new System.ComponentModel.Container();
		_ultraToolbarsManager = new UltraToolbarsManager(components);
		_ultraToolbarsManager.Style = GuiConstants.ContextMenuStyle;

		_ContextMenuActiveSelections = new PopupMenuTool("ContextMenuActiveSelections");
		_ContextMenuStoredSelections = new PopupMenuTool("ContextMenuStoredSelections");

		ButtonTool store = new ButtonTool("ActiveSelection_Store");
		ButtonTool remove = new ButtonTool("StoredSelection_Remove");
		ButtonTool rename = new ButtonTool("StoredSelection_Rename");

		((System.ComponentModel.ISupportInitialize)(this._ultraToolbarsManager)).BeginInit();
		this.SuspendLayout();
		// 
		// _ultraToolbarsManager
		// 
		this._ultraToolbarsManager.DockWithinContainer = this;
		// Delay in milliseconds before the manager shows full menus.
		this._ultraToolbarsManager.ShowFullMenusDelay = 500;

		// 
		// Toolbars
		// 
		this._ultraToolbarsManager.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] { 
			_ContextMenuActiveSelections, 
			_ContextMenuStoredSelections,
			store,
			remove,
			rename});

		// 
		// contextmenu
		// 
		this._ContextMenuActiveSelections.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] { store });
		this._ContextMenuStoredSelections.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] { remove, rename });

		// 
		// Store
		// 
		store.SharedProps.Caption = InfoBrowserControl.GetString("ibNavigationCtxMnuCaption_Store");
		// All three buttons share one click handler, which dispatches on the tool key.
		store.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.Handle_CtxMnu_ToolClick);

		// 
		// Remove
		// 
		remove.SharedProps.Caption = InfoBrowserControl.GetString("ibNavigationCtxMnuCaption_Remove");
		remove.SharedProps.AppearancesSmall.Appearance.Image = IconResources.delete_16;
		remove.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.Handle_CtxMnu_ToolClick);

		// 
		// Rename
		// 
		rename.SharedProps.Caption = InfoBrowserControl.GetString("ibNavigationCtxMnuCaption_Rename");
		rename.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.Handle_CtxMnu_ToolClick);

		((System.ComponentModel.ISupportInitialize)(this._ultraToolbarsManager)).EndInit();
		this.ResumeLayout(false);
	}

	/// <summary>
	/// Rebuilds the column children of a selection node. Every column is checked exactly when
	/// _CheckedColumns contains it, and this applies to stored selections too. Active selections
	/// first register their layer in _CheckedColumns.
	/// </summary>
	private void AddColumns(UltraTreeNode node)
	{
		// clear old sub-nodes
		node.Nodes.Clear();
		IB_LayerSelection	ls = GetLayerSelection(node);

		// add the layer for actives:
		if (ls.SelectionType == LayerSelectionType.Active)
			this._CheckedColumns.AddLayer(ls.Layer);

		// add the columns
		for (int j = 0; j < ls.Layer.Columns.Count; j++)
		{
			UltraTreeNode columnNode = new UltraTreeNode();
			columnNode.Text = ls.Layer.Columns[j].ToString();
			columnNode.Tag = ls.Layer.Columns[j];
			// For example, for a layer with columns X and Y where only X is in _CheckedColumns, X
			// becomes a checked child and Y an unchecked one.
			columnNode.CheckedState = (this._CheckedColumns.ColumnExists(ls.Layer.Columns[j])) ? CheckState.Checked : CheckState.Unchecked;
			node.Nodes.Add(columnNode);
		}
	}

	/// <summary>
	/// Find all selections, connected to the layer
	/// For all: 
	///		update the checked columns for this layer
	///		Readd all columns
	/// </summary>
	private void SyncLayerColumns(Layer layer)
	{
		// first, sync the checked column list:
		this._CheckedColumns.SyncWith(layer);

		// then update all nodes:
		Collection<UltraTreeNode>	nodeList = this.FindNodes(layer);
		foreach(UltraTreeNode node in nodeList)
		{
			this.AddColumns(node);
		}
	}
	/// <summary>
	/// Return all nodes, referring to the given layer
	/// </summary>
	private Collection<UltraTreeNode> FindNodes(Layer layer)
	{
		Collection<UltraTreeNode>	result = new Collection<UltraTreeNode>();
		// check in active layers:
		foreach (UltraTreeNode node in ActiveSelectionsRootNode.Nodes)
		{
			IB_LayerSelection	ls = GetLayerSelection(node);
			if (ls.Layer.Key == layer.Key)
				result.Add(node);
		}
		// check in inactive layers:
		foreach (UltraTreeNode node in this.InactiveSelectionsRootNode.Nodes)
		{
			IB_LayerSelection	ls = GetLayerSelection(node);
			if (ls.Layer.Key == layer.Key)
				result.Add(node);
		}
		return result;
	}

	/// <summary>
	/// A plain cast: it gives null for the roots, which have no Tag, and throws for column nodes,
	/// whose Tag is a Column, so callers pass only selection nodes.
	/// </summary>
	private IB_LayerSelection GetLayerSelection(UltraTreeNode node)
	{
		return (IB_LayerSelection) node.Tag;
	}

	/// <summary>
	/// Return true, if the given mapLayer is in the given Array or MapLayers
	/// </summary>
	private bool IsMapLayerSelected(MapLayer mapLayer, MapLayer[] selectedMapLayers)
	{
		for (int i = 0; i < selectedMapLayers.Length; i++)
		{
			if (selectedMapLayers[i].Key == mapLayer.Key)
				return true;
		}
		return false;
	}
	#endregion

	/// <summary>
	/// Refreshes the active branch when the contents of the shown map change, and ignores any other
	/// map. Layers that were checked and are still in the map stay checked; all other layers come
	/// back unchecked. Unlike InitTree, it does not consult the map selection and does not reselect
	/// a node.
	/// </summary>
	internal void	MapContentChanged(Map map)
	{
		if (this._Map == null || this._Map.Key != map.Key)
			return;

		// get all CHECKED layers out of the selectiontree:
		// on reloading an existing map, we must use the existent layerselections
		Collection<Layer>	checkedLayerColl = new Collection<Layer>();
		// Checked states are collected before the branch is cleared, because clearing discards the
		// nodes that hold them.
		for (int i = 0; i < ActiveSelectionsRootNode.Nodes.Count; i++)
		{
			if (ActiveSelectionsRootNode.Nodes[i].CheckedState == CheckState.Checked)
			{
				IB_LayerSelection	ls = this.GetLayerSelection(ActiveSelectionsRootNode.Nodes[i]);
				// Layers that were removed from the map are dropped, so they do not reappear in
				// the remembered list.
				for (int j = 0; j < _Map.MapLayers.Count; j++)
				{
					if (_Map.MapLayers[j].Layer.Key == ls.Layer.Key)
					{
						checkedLayerColl.Add(ls.Layer);
						break;
					}
				}
			}
		}

		// renew the tree:
		ActiveSelectionsRootNode.Nodes.Clear();

		if (_Map != null)
		{
			// use the MapLayers from the map
			for (int i = _Map.MapLayers.Count - 1; i >= 0 ; i--)
			{
				if (!this.ActiveSelectionsRootNode.Nodes.Exists(_Map.MapLayers[i].Layer.Key))
				{
					// create a new node
					UltraTreeNode node = new UltraTreeNode(_Map.MapLayers[i].Layer.Key, _Map.MapLayers[i].Layer.Name);

					// create a new active IB_LayerSelection
					IB_LayerSelection  ls= _InfoBrowserControl.GetOrCreateActiveLayerSelection(_Map.MapLayers[i].Layer);
					node.Tag = ls;

					// check on existence in the list of all checked layers:
					bool	found = false;
					// Linear search by layer key in the layers collected above.
					for (int j = 0; j < checkedLayerColl.Count; j++)
					{
						if (_Map.MapLayers[i].Layer.Key == checkedLayerColl[j].Key)
						{
							found = true;
							break;
						}
					}
					if (found) // the layer was checked before
						node.CheckedState = CheckState.Checked;
					else
						node.CheckedState = CheckState.Unchecked;

					this.AddColumns(node);
					ActiveSelectionsRootNode.Nodes.Add(node);
				}
			}
			// Overwrites the remembered state of this map with exactly the layers that are checked
			// now.
			this._CheckedLayers.SetCheckedLayers(_Map, checkedLayerColl);
		}
	}

	/// <summary>
	/// Selects the node of the selection and reports it to _InfoBrowserControl. Null clears the
	/// selection and reports null. A selection without a node changes nothing and reports nothing.
	/// </summary>
	private void SetActiveSelection(IB_LayerSelection ls)
	{
		if (ls == null)
		{
			ultraTree1.SelectedNodes.Clear();
			_InfoBrowserControl.ActivateSelection(this, null);
			return;
		}
		
		UltraTreeNode	node = FindNode(ls);
		if (node != null)
		{
			node.Selected = true;
			_InfoBrowserControl.ActivateSelection(this, ls);
		}
	}

	/// <summary>
	/// Picks a node that BeforeSelect would accept, in this order: the first checked active node,
	/// then the first stored node whatever its check state, then no selection.
	/// </summary>
	private void SelectFirstSelectableNode()
	{
		// im aktiven Baum nach irgendeinem gecheckten Node suchen...
		foreach (UltraTreeNode node in ActiveSelectionsRootNode.Nodes)
		{
			if (node.CheckedState == CheckState.Checked)
			{
				SetActiveSelection(GetLayerSelection(node)); 
				return;
			}
		}

		// evtl im Ablegebaum ein beliebiges Node finden:
		if (InactiveSelectionsRootNode.Nodes.Count > 0)
		{
			SetActiveSelection(GetLayerSelection(InactiveSelectionsRootNode.Nodes[0]));
			return;
		}

		// nichts gefunden -> Auswahl aufheben
		SetActiveSelection(null);
	}

	/// <summary>
	/// Searches only the branch that matches the selection type and compares with Equals against
	/// each node's Tag; any other type returns null without searching.
	/// </summary>
	private UltraTreeNode FindNode(IB_LayerSelection ls)
	{
		TreeNodesCollection	subNodes;
		if (ls.SelectionType == LayerSelectionType.Active)
			subNodes = this.ActiveSelectionsRootNode.Nodes;
		else if (ls.SelectionType == LayerSelectionType.Inactive)
			subNodes = this.InactiveSelectionsRootNode.Nodes;
		else
			return null;
		// find the selection
		foreach (UltraTreeNode node in subNodes)
		{
			// Equality of IB_LayerSelection decides the match.
			if (node.Tag.Equals(ls))
				return node;
		}
		return null;
	}

	/// <summary>
	/// Null unless the tree holds exactly the two roots that ProjectLoaded adds, active first;
	/// index 0 is therefore the active root.
	/// </summary>
	private UltraTreeNode ActiveSelectionsRootNode
	{
		get {
			if (this.ultraTree1.Nodes.Count == 2)
				return this.ultraTree1.Nodes[0];
			return null;
		}
	}

	/// <summary>
	/// Index 1 is the stored root, because ProjectLoaded adds it second.
	/// </summary>
	private UltraTreeNode InactiveSelectionsRootNode
	{
		get {
			if (this.ultraTree1.Nodes.Count == 2)
				return this.ultraTree1.Nodes[1];
			return null;
		}
	}

	/// <summary>
	/// Clears _Map and _Layer together with the nodes, so a non-null _Map never refers to a branch
	/// that no longer exists; _CheckedLayers is not touched here.
	/// </summary>
	internal	void	ClearActiveSelections()
	{
		this._Layer = null;
		this._Map = null;
		// clear Map nodes
		if (this.ActiveSelectionsRootNode != null)
		{
			this.ActiveSelectionsRootNode.Nodes.Clear();
		}
	}

	internal	void	ClearInactiveSelections()
	{
		// clear Inactive nodes
		if (this.InactiveSelectionsRootNode != null)
		{
			this.InactiveSelectionsRootNode.Nodes.Clear();
		}
	}

	/// <summary>
	/// The two roots exist only between ProjectLoaded and ProjectClosed.
	/// </summary>
	internal	bool	IsInitialized
	{
		get { return (ultraTree1.Nodes.Count == 2); }
	}
	/// <summary>
	/// Safe to call repeatedly because it returns early once the roots exist. The root order
	/// matters because ActiveSelectionsRootNode and InactiveSelectionsRootNode read the roots by
	/// index.
	/// </summary>
	private	void	ProjectLoaded()
	{
		// already done:
		if (IsInitialized)
			return;

		UltraTreeNode	activeRoot = null;
		UltraTreeNode	inactiveRoot = null;

		// load the correct caption for the RootNodes
		activeRoot = new UltraTreeNode(ROOT_NODE_KEY_ACTIVE_SELECTIONS, InfoBrowserControl.GetString("InfoBrowser_Navigation_RootText_ActiveSelections"));
		activeRoot.Override.NodeStyle = NodeStyle.HideIfNotDataBound;
		ultraTree1.Nodes.Add(activeRoot);

		inactiveRoot = new UltraTreeNode(ROOT_NODE_KEY_INACTIVE_SELECTIONS, InfoBrowserControl.GetString("InfoBrowser_Navigation_RootText_StoredSelections"));
		inactiveRoot.Override.NodeStyle = NodeStyle.HideIfNotDataBound;
		ultraTree1.Nodes.Add(inactiveRoot);

		// load all layerselections from the file:
		IB_LayerSelection	lastLoadedSelection = null;
		// Stored selections saved with the project come back checked, with their column children,
		// and the last one loaded becomes the activated selection.
		Collection<IB_LayerSelection>	loadedSelections = _InfoBrowserControl.LoadStoredSelectionsFromProject();
		if (loadedSelections != null)
		{
			foreach (IB_LayerSelection ls in loadedSelections)
			{
				UltraTreeNode	node = new UltraTreeNode();
				node.Text = ls.Name;
				node.Override.NodeStyle = NodeStyle.OwnerDraw;
				node.CheckedState = CheckState.Checked;
				node.Tag = ls;

				AddColumns(node);

				InactiveSelectionsRootNode.Nodes.Add(node);
				InactiveSelectionsRootNode.Expanded = true;
				lastLoadedSelection = ls;
			}
			if (lastLoadedSelection != null)
			{
				// The setter only selects the node, so the info browser is told separately on the
				// next line.
				this.ActivatedSelection = lastLoadedSelection;
				_InfoBrowserControl.ActivateSelection(this, lastLoadedSelection);
			}
		}
	}
	/// <summary>
	/// Saves the stored selections while they are still in the tree, before ProjectClosed clears
	/// them.
	/// </summary>
	private	void	StartClosingProject()
	{
		// next save these selections
		_InfoBrowserControl.SaveStoredSelectionsToProject();
	}
	/// <summary>
	/// Resets everything the project populated; afterwards IsInitialized is false, so the next
	/// InitTree or ProjectLoaded builds fresh roots.
	/// </summary>
	private	void	ProjectClosed()
	{
		// clear CheckedLayers
		_CheckedLayers.Clear();

		// remove all active Selections:
		ClearActiveSelections();

		// remove all inactive Selections:
		ClearInactiveSelections();

		// clear Rootnodes
		ultraTree1.Nodes.Clear();
	}

	private void	Handle_CtxMnu_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
	{
		// Keys must match those created in InitContextMenu; unknown keys are ignored.
		switch(((ToolEventArgs) e).Tool.Key)
		{
			case "ActiveSelection_Store":
				ctxStore();
				break;
			case "StoredSelection_Remove":
				ctxRemove();
				break;
			case "StoredSelection_Rename":
				ctxRename();
				break;
		}
	}

	/// <summary>
	/// Laden einer Layer-Objekt-Selektion aus der Datei
	/// </summary>
	private	void	LoadSelectionFromFile()
	{
		OpenFileDialog	fileDlg = new OpenFileDialog();
		fileDlg.Filter = GuiManager.StringTable.Get("DlgFilter_LayerObjectSelections");
		fileDlg.InitialDirectory = GuiManager.Instance.VariousDocumentsDirectory;
		// The dialog itself does not insist that the file exists; what happens with a missing file
		// is left to LoadSelection.
		fileDlg.CheckFileExists = false;
		fileDlg.Title = GuiManager.StringTable.Get("DlgCaption_LoadLayerobjectSelection");
		if (fileDlg.ShowDialog() == DialogResult.OK)
		{
			IB_LayerSelection ls = _InfoBrowserControl.LoadSelection(fileDlg.FileName);
			if (ls != null)
			{
				UltraTreeNode	node = new UltraTreeNode();
				node.Text = ls.Name;
				node.Override.NodeStyle = NodeStyle.OwnerDraw;
				node.Tag = ls;

				AddColumns(node);
				InactiveSelectionsRootNode.Nodes.Add(node);
				InactiveSelectionsRootNode.Expanded = true;
				this.ActivatedSelection = ls;
				_InfoBrowserControl.ActivateSelection(this, ls);

				// remember directory for next time:
				string	directory, fileName;
				// Only the directory part is kept as the starting folder for the next dialog.
				GeoMarketing.Shared.Tools.ExtractFileName(fileDlg.FileName, out directory, out fileName);
				GuiManager.Instance.VariousDocumentsDirectory = directory;
			}
		}
		fileDlg.Dispose();
	}
	/// <summary>
	/// Speichern einer Layer-Objekt-Selektion in eine Datei
	/// </summary>
	private	void	SaveSelectionToFile(UltraTreeNode contextMenuNode)
	{
		// Does nothing unless the node carries a selection; the dialog suggests the selection's
		// name as the file name.
		if (contextMenuNode != null && contextMenuNode.Tag is IB_LayerSelection)
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Title = GuiManager.StringTable.Get("DlgCaption_SaveLayerobjectSelection");
			sfd.Filter = GuiManager.StringTable.Get("DlgFilter_LayerObjectSelections");
			sfd.CheckFileExists = false;
			sfd.AddExtension = true;
			sfd.DefaultExt = GuiManager.StringTable.Get("DlgExtension_LayerobjectSelections");
			sfd.SupportMultiDottedExtensions = true;
			sfd.CheckPathExists = true;
			sfd.OverwritePrompt = true;
			sfd.ValidateNames = true;
			sfd.InitialDirectory = GuiManager.Instance.VariousDocumentsDirectory;
			sfd.FileName = GetLayerSelection(contextMenuNode).Name;

			if (sfd.ShowDialog(GuiComponentAccessor.Instance.MdiParent) == DialogResult.OK)
			{
				_InfoBrowserControl.SaveSelection(GetLayerSelection(contextMenuNode), sfd.FileName);
				string	directory, fileName;
				GeoMarketing.Shared.Tools.ExtractFileName(sfd.FileName, out directory, out fileName);
				GuiManager.Instance.VariousDocumentsDirectory = directory;
			}
			sfd.Dispose();
		}
	}

	/// <summary>
	/// Removes a stored selection only. If its layer has unsaved changes and only one instance of
	/// it is open globally, the user is asked first, and declining aborts the removal.
	/// </summary>
	private	void	ctxRemove()
	{
		if (_ContextMenuNode != null && _ContextMenuNode.Tag is IB_LayerSelection
			&& GetLayerSelection(_ContextMenuNode).SelectionType == LayerSelectionType.Inactive)
		{
			IB_LayerSelection	ls = GetLayerSelection(_ContextMenuNode);
			// If this is the last selection of this layer and the layer is dirty, ask to save the layer
			if (ls.Layer.IsDirty && ls.Layer.GlobalOpenInstances == 1)
			{
				if (!GuiManager.Instance.ContinueClosingIfDirty(ls.Layer, null))
					return;
			}
			
			_InfoBrowserControl.RemoveSelection(ls, true);

			// Node aktivieren, der als nächstes auftaucht
			int	prevPos = _ContextMenuNode.Index;
			if (prevPos == 0)
				prevPos = (InactiveSelectionsRootNode.Nodes.Count == 1) ? -1 : 0;
			else
				prevPos--;
			InactiveSelectionsRootNode.Nodes.Remove(_ContextMenuNode);
			if (prevPos == -1)
			{
				// With no stored node left, selection falls back to the active branch only when
				// that branch has nodes; otherwise the selection is left unchanged.
				if (ActiveSelectionsRootNode.Nodes.Count > 0)
					this.SelectFirstSelectableNode();
			}
			else
			{
				this.ActivatedSelection = GetLayerSelection(InactiveSelectionsRootNode.Nodes[prevPos]);
				_InfoBrowserControl.ActivateSelection(this, GetLayerSelection(InactiveSelectionsRootNode.Nodes[prevPos]));
			}
		}
	}
	/// <summary>
	/// Edits the selected node, which MouseDown has set to the right-clicked stored node before
	/// showing this menu.
	/// </summary>
	private	void	ctxRename()
	{
		if (_ContextMenuNode != null && _ContextMenuNode.Tag is IB_LayerSelection
			&& GetLayerSelection(_ContextMenuNode).SelectionType == LayerSelectionType.Inactive)
		{
			if (ultraTree1.SelectedNodes.Count == 1)
				ultraTree1.SelectedNodes[0].BeginEdit();
		}
	}
	/// <summary>
	/// Copies a checked active selection into a new stored one, adds it checked and activated, then
	/// opens label editing so it can be named right away; BeforeLabelEdit allows this because the
	/// copy is inactive.
	/// </summary>
	private	void	ctxStore()
	{
		if (_ContextMenuNode != null && _ContextMenuNode.Tag is IB_LayerSelection
			&& GetLayerSelection(_ContextMenuNode).SelectionType == LayerSelectionType.Active)
		{
			IB_LayerSelection	ls = (IB_LayerSelection) _ContextMenuNode.Tag;
			IB_LayerSelection	storedLs = _InfoBrowserControl.CreateInactiveLayerSelection(ls);

			// aktivierte Darstellung kopieren
			UltraTreeNode	node = new UltraTreeNode();
			node.Text = storedLs.Name;
			node.Override.NodeStyle = NodeStyle.OwnerDraw;
			node.CheckedState = CheckState.Checked;
			node.Tag = storedLs;

			AddColumns(node);

			InactiveSelectionsRootNode.Nodes.Add(node);
			InactiveSelectionsRootNode.Expanded = true;
			this.ActivatedSelection = storedLs;
			_InfoBrowserControl.ActivateSelection(this, storedLs);
			node.BeginEdit();
		}
	}

	#region Event Handlers
	/// <summary>
	/// On a right click, selects the node under the mouse and shows the menu that matches its
	/// selection type. Roots only become the active node and get no menu. Unchecked active nodes
	/// get no menu. A click on empty space or on a column node shows the menu for whichever
	/// selection is already selected.
	/// </summary>
	private void Handle_ultraTree1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
	{
		// Kontextmenu
		_ContextMenuNode = null;
		bool	allow = true;
		if (e.Button == MouseButtons.Right)
		{
			UltraTreeNode	nodeUnderMouse = ultraTree1.GetNodeFromPoint(e.Location);
			if (nodeUnderMouse != null)
			{
				if (nodeUnderMouse.Key == ROOT_NODE_KEY_ACTIVE_SELECTIONS || nodeUnderMouse.Key == ROOT_NODE_KEY_INACTIVE_SELECTIONS)
				{
					// kein Kontextmenu für den RootNode anbieten
					ultraTree1.ActiveNode = nodeUnderMouse;
					allow = false;
				}
				if (nodeUnderMouse.Tag is IB_LayerSelection)
				{
					if (((IB_LayerSelection) nodeUnderMouse.Tag).SelectionType == LayerSelectionType.Active)
						allow = (nodeUnderMouse.CheckedState == CheckState.Checked);
					// BeforeSelect may still cancel this, for example for an unchecked active
					// node.
					nodeUnderMouse.Selected = true;
				}
			}
			
			if (allow && ultraTree1.SelectedNodes.Count == 1 && ultraTree1.SelectedNodes[0].Tag is IB_LayerSelection)
			{
				_ContextMenuNode = ultraTree1.SelectedNodes[0];
				IB_LayerSelection	ls = (IB_LayerSelection) _ContextMenuNode.Tag;
				if (ls.SelectionType == LayerSelectionType.Active)
					_ContextMenuActiveSelections.ShowPopup();
				else
					_ContextMenuStoredSelections.ShowPopup();
			}
		}
	}

	/// <summary>
	/// Reports the selected node on every mouse-up of any button, even when the selection did not
	/// change.
	/// </summary>
	private void Handle_ultraTree1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
	{
		if (ultraTree1.SelectedNodes.Count == 1)
			_InfoBrowserControl.ActivateSelection(this, GetLayerSelection(ultraTree1.SelectedNodes[0]));
	}

	/// <summary>
	/// Only single selections are checked; roots, unchecked active nodes and column nodes cannot be
	/// selected.
	/// </summary>
	private void Handle_ultraTree1_BeforeSelect(object sender, Infragistics.Win.UltraWinTree.BeforeSelectEventArgs e)
	{
		// eine einzelne selektion
		if (e.NewSelections.Count == 1)
		{
			// kein selektieren der RootNodes:
			if (e.NewSelections[0].Key == ROOT_NODE_KEY_ACTIVE_SELECTIONS || e.NewSelections[0].Key == ROOT_NODE_KEY_INACTIVE_SELECTIONS)
			{
				e.Cancel = true;
				return;
			}
			if (e.NewSelections[0].Tag is IB_LayerSelection 
				&& ((IB_LayerSelection) e.NewSelections[0].Tag).SelectionType == LayerSelectionType.Active
				&& e.NewSelections[0].CheckedState == CheckState.Unchecked)
			{
				e.Cancel = true;
				return;
			}
			if (e.NewSelections[0].Tag is Column)
			{
				e.Cancel = true;
				// kein Selektieren von Columns
				return;
			}
		}
	}
	/// <summary>
	/// Layer node: a check adds the selection to the info browser, and an uncheck removes it and
	/// moves the selection on. In map mode the change to an active node is also recorded in
	/// _CheckedLayers. Column node: the parent selection is activated, the column's visibility is
	/// reported, and _CheckedColumns changes only for active selections.
	/// </summary>
	private void Handle_ultraTree1_AfterCheck(object sender, Infragistics.Win.UltraWinTree.NodeEventArgs e)
	{
		if (e.TreeNode.Tag is IB_LayerSelection)
		{
			// node is a layer
			IB_LayerSelection	ls = GetLayerSelection(e.TreeNode);
			bool				isActiveNode = (((IB_LayerSelection) e.TreeNode.Tag).SelectionType == LayerSelectionType.Active);

			// check for new state
			if (e.TreeNode.CheckedState == CheckState.Checked)
			{ 
				// Node wurde eigeblendet
				if (this._Map != null && isActiveNode)
					_CheckedLayers.AddCheckedLayer(_Map, ls.Layer);
				_InfoBrowserControl.AddSelection(ls);
			}
			else
			{
				if (this._Map != null && isActiveNode)
					_CheckedLayers.RemoveCheckedLayer(_Map, ls.Layer);
				_InfoBrowserControl.RemoveSelection(ls, false);
				// An unchecked active node can no longer be selected under the BeforeSelect rules,
				// so the selection moves to the next eligible node.
				SelectFirstSelectableNode();
			}
		}
		else if (e.TreeNode.Tag is Column)
		{
			// node is a column
			IB_LayerSelection	ls = GetLayerSelection(e.TreeNode.Parent);
			this.ActivatedSelection = ls;
			_InfoBrowserControl.ActivateSelection(this, ls);

			if (e.TreeNode.CheckedState == CheckState.Checked)
			{ 
				// Node wurde eigeblendet
				// Checkboxstatus updaten:
				if (ls.SelectionType == LayerSelectionType.Active)
					_CheckedColumns.AddColumn((Column) e.TreeNode.Tag);
				_InfoBrowserControl.ColumnVisibilityChanged(ls, (Column) e.TreeNode.Tag, true);
			}
			else
			{
				// Checkboxstatus updaten:
				if (ls.SelectionType == LayerSelectionType.Active)
					_CheckedColumns.RemoveColumn((Column) e.TreeNode.Tag);
				_InfoBrowserControl.ColumnVisibilityChanged(ls, (Column) e.TreeNode.Tag, false);
			}
		}
	}
	/// <summary>
	/// Reached only for stored selections, since BeforeLabelEdit cancels every other edit; the
	/// edited text becomes the selection name.
	/// </summary>
	private void Handle_ultraTree1_AfterLabelEdit(object sender, Infragistics.Win.UltraWinTree.NodeEventArgs e)
	{
		IB_LayerSelection	ls = this.GetLayerSelection(e.TreeNode);
		ls.Name = e.TreeNode.Text;
		_InfoBrowserControl.SelectionNameChanged(ls);
		this._IsNodeInEditMode = false;
	}
	/// <summary>
	/// Lets only stored selection nodes be renamed and marks edit mode for IsNodeInEditMode.
	/// </summary>
	private void Handle_ultraTree1_BeforeLabelEdit(object sender, Infragistics.Win.UltraWinTree.CancelableNodeEventArgs e)
	{
		if (e.TreeNode.Tag is IB_LayerSelection 
			&& GetLayerSelection(e.TreeNode).SelectionType == LayerSelectionType.Inactive)
		{
			this._IsNodeInEditMode = true;
			return;
		}

		e.Cancel = true;
		return;
	}

	#region Drag drop:
	/// <summary>
	/// Only an active selection can be dragged; the selection object itself is the drag data,
	/// offered as a copy.
	/// </summary>
	private void Handle_ultraTree1_SelectionDragStart(object sender, EventArgs e)
	{
		IB_LayerSelection ls = this.ActivatedSelection;
		if (ls != null && ls.SelectionType == LayerSelectionType.Active)
		{
			ultraTree1.DoDragDrop(ls, DragDropEffects.Copy);
		}
	}
	/// <summary>
	/// The stored root is the only drop target, and it is highlighted as the active node while
	/// hovered; everywhere else the effect stays None.
	/// </summary>
	private void Handle_ultraTree1_DragOver(object sender, DragEventArgs e)
	{
		e.Effect = DragDropEffects.None;
		if (e.Data.GetDataPresent(typeof(IB_LayerSelection)))
		{
			Point	clientPoint = ultraTree1.PointToClient(new Point(e.X, e.Y));
			UltraTreeNode	node = ultraTree1.GetNodeFromPoint(clientPoint);
			if (node != null && node.Key == ROOT_NODE_KEY_INACTIVE_SELECTIONS)
			{
				e.Effect = DragDropEffects.Copy;
				ultraTree1.ActiveNode = node;
			}
			else
			{
				// no drop target
				ultraTree1.ActiveNode = null;
			}
		}
	}
	/// <summary>
	/// Because DragOver allows a copy only over the stored root, drops land there. The dragged
	/// selection is copied into a new checked, activated stored selection, as ctxStore does, but
	/// without starting a rename.
	/// </summary>
	private void Handle_ultraTree1_DragDrop(object sender, DragEventArgs e)
	{
		if (e.Data.GetDataPresent(typeof(IB_LayerSelection)))
		{
			IB_LayerSelection ls = (IB_LayerSelection) e.Data.GetData(typeof(IB_LayerSelection));
			IB_LayerSelection storedLs = _InfoBrowserControl.CreateInactiveLayerSelection(ls);
			UltraTreeNode	node = new UltraTreeNode();
			node.Text = storedLs.Name;
			node.Override.NodeStyle = NodeStyle.OwnerDraw;
			node.CheckedState = CheckState.Checked;
			node.Tag = storedLs;

			AddColumns(node);
			InactiveSelectionsRootNode.Nodes.Add(node);
			InactiveSelectionsRootNode.Expanded = true;
			this.ActivatedSelection = storedLs;
			_InfoBrowserControl.ActivateSelection(this, storedLs);
		}
	}
	#endregion Drag drop:
	#endregion Event Handlers

	#region Event Handlers for Project
	/// <summary>
	/// Each project handler forwards its exceptions to GuiTools.HandleUnexpectedException, so a
	/// failure here is reported instead of propagating into the application's event raise.
	/// </summary>
	void	Handle_RegioApplication_ProjectLoaded()
	{
		try
		{
			this.ProjectLoaded();
		}
		catch (Exception exc)
		{
			GuiTools.HandleUnexpectedException(this, exc, true);
		}
	}	
	/// <summary>
	/// Nothing is saved when the roots were never built.
	/// </summary>
	void	Handle_RegioApplication_StartClosingProject()
	{
		try
		{
			if (this.IsInitialized)
				this.StartClosingProject();
		}
		catch (Exception exc)
		{
			GuiTools.HandleUnexpectedException(this, exc, true);
		}
	}	
	void	Handle_RegioApplication_ProjectClosed()
	{
		try
		{
			if (this.IsInitialized)
				this.ProjectClosed();
		}
		catch (Exception exc)
		{
			GuiTools.HandleUnexpectedException(this, exc, true);
		}
	}
	/// <summary>
	/// Before a reorganize, the user is asked about unsaved data and can cancel it. The stored
	/// selections are then saved, removed one by one from the info browser and the tree, and
	/// everything is torn down; AfterReorganizeProject rebuilds the roots and reloads the saved
	/// selections.
	/// </summary>
	void Handle_RegioApplication_BeforeReorganizeProject(System.ComponentModel.CancelEventArgs e)
	{
		try
		{
			if (!this.IsInitialized)
				return;

			// we have to delete all stored selections:
			if (!GuiManager.Instance.ContinueClosingIfDirty(null, null))
			{
				e.Cancel = true;
				return;
			}

			// first save all inactive selections
			_InfoBrowserControl.SaveStoredSelectionsToProject();
			// Always takes index 0 because each pass removes that node, so the loop ends when the
			// branch is empty.
			while (this.InactiveSelectionsRootNode.Nodes.Count > 0)
			{
				UltraTreeNode	node = this.InactiveSelectionsRootNode.Nodes[0];
				IB_LayerSelection	ls = this.GetLayerSelection(node);
				_InfoBrowserControl.RemoveSelection(ls, true);
				this.InactiveSelectionsRootNode.Nodes.Remove(node);
			}
			// Clears the checked-layer memory, both branches and the roots, then lets the info
			// browser reset its own state.
			this.ProjectClosed();
			_InfoBrowserControl.ProjectClosed();

		}
		catch (Exception exc)
		{
			GuiTools.HandleUnexpectedException(this, exc, true);
		}		
	}

	void Handle_RegioApplication_AfterReorganizeProject()
	{
		try
		{
			this.ProjectLoaded();
		}
		catch (Exception exc)
		{
			GuiTools.HandleUnexpectedException(this, exc, true);
		}				
	}
	/// <summary>
	/// Renames only the active node of the renamed layer; stored selections keep their own names.
	/// Active nodes are unique per layer key, so the loop stops at the first match.
	/// </summary>
	void	Handle_RegioApplication_ResourceRenamed(string ResourceKey, string NewName)
	{
		try
		{
			if (!this.IsInitialized)
				return;

			ProjectResource	res = GuiManager.RegioApplication.Project.GetResource(ResourceKey);
			if (res is Layer)
			{
				// rename all appropriate selections
				foreach (UltraTreeNode node in this.ActiveSelectionsRootNode.Nodes)
				{
					IB_LayerSelection	ls = this.GetLayerSelection(node);
					if (ls.Layer.Key == res.Key)
					{
						node.Text = NewName;
						break;
					}
				}
			}
		}
		catch (Exception exc)
		{
			GuiTools.HandleUnexpectedException(this, exc, true);
		}				
	}
	void	Handle_RegioApplication_LayerContentChanged(Layer layer, LayerContentChangeEventInfo ChangeInfo)
	{
		try
		{
			if (!this.IsInitialized)
				return;

			// Bit test on the change flags: only a change in object count triggers a column
			// resync, and other flags are ignored.
			if ((ChangeInfo & LayerContentChangeEventInfo.ObjectCount) != 0)
			{
				this.SyncLayerColumns(layer);
			}
		}
		catch (Exception exc)
		{
			GuiTools.HandleUnexpectedException(this, exc, true);
		}						
	}
	/// <summary>
	/// Updates the text of every column node with a matching key, in all active and stored nodes of
	/// the column's layer, whatever kind of change was reported.
	/// </summary>
	void Handle_RegioApplication_ColumnChanged(Column Column, ColumnChangeEventInfo[] changes)
	{
		try
		{
			if (!this.IsInitialized)
				return;

			// rename all appropriate column nodes
			// layer columns:
			Collection<UltraTreeNode>	nodes = this.FindNodes(Column.Layer);
			foreach (UltraTreeNode node in nodes)
			{
				for (int i = 0; i < node.Nodes.Count; i++)
				{
					if ((node.Nodes[i].Tag is Column) && ((Column) node.Nodes[i].Tag).Key == Column.Key)
						node.Nodes[i].Text = Column.Name;
				}
			}
		}
		catch (Exception exc)
		{
			GuiTools.HandleUnexpectedException(this, exc, true);
		}						
	}

	#endregion

	#region Component Designer generated code
	/// <summary>
	/// The unsubscriptions use new delegate instances; they still remove the handlers, because
	/// delegates with the same target and method compare equal.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && _InfoBrowserControl != null)
		{
			GuiManager.RegioApplication.ProjectLoaded -= new DefaultHandler(Handle_RegioApplication_ProjectLoaded);
			GuiManager.RegioApplication.StartClosingProject -= new DefaultHandler(Handle_RegioApplication_StartClosingProject);
			GuiManager.RegioApplication.ProjectClosed -= new DefaultHandler(Handle_RegioApplication_ProjectClosed);
			GuiManager.RegioApplication.BeforeReorganizeProject -= new DefaultCancelHandler(Handle_RegioApplication_BeforeReorganizeProject);
			GuiManager.RegioApplication.AfterReorganizeProject -= new DefaultHandler(Handle_RegioApplication_AfterReorganizeProject);
			GuiManager.RegioApplication.ResourceRenamed -= new ResourceRenamedHandler(Handle_RegioApplication_ResourceRenamed);
			GuiManager.RegioApplication.ColumnChanged -= new ColumnChangedHandler(Handle_RegioApplication_ColumnChanged);
			GuiManager.RegioApplication.LayerContentChanged -= new LayerContentChangedHandler(Handle_RegioApplication_LayerContentChanged);
		}
		// Disposes the container, which owns the toolbars manager created in InitContextMenu.
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer-generated layout for the tree; behaviour settings and event wiring are done in the
	/// constructor.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IB_NavigationControl));
		this.ultraTree1 = new Infragistics.Win.UltraWinTree.UltraTree();
		((System.ComponentModel.ISupportInitialize)(this.ultraTree1)).BeginInit();
		this.SuspendLayout();
		// 
		// ultraTree1
		// 
		resources.ApplyResources(this.ultraTree1, "ultraTree1");
		this.ultraTree1.ImageTransparentColor = System.Drawing.Color.Transparent;
		this.ultraTree1.Name = "ultraTree1";
		this.ultraTree1.NodeConnectorColor = System.Drawing.SystemColors.ControlDark;
		// 
		// IB_NavigationControl
		// 
		resources.ApplyResources(this, "$this");
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Controls.Add(this.ultraTree1);
		this.Name = "IB_NavigationControl";
		((System.ComponentModel.ISupportInitialize)(this.ultraTree1)).EndInit();
		this.ResumeLayout(false);
	}
	#endregion
}
	
}
