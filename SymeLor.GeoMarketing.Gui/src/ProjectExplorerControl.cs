using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinTree;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Api;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;

namespace SymeLor.GeoMarketing.Gui
{
    using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;
	/// <summary>
	/// 'ProjectExplorer' entspricht der ehemaligen 'Administration'
	/// plus umbenanntem TreeView plus umrandet als gesonderte EKZ
	/// </summary>
	/// <remarks>
	/// Management des gesamte Infragistics nLib.TreeView für *alle* Layout- und Layer-Objekte im Projekt
	/// </remarks>
	internal class ProjectExplorerControl : UserControl
	{
        /// <summary>
        /// Lets the host say whether context menus are currently locked.
        /// Raise_QueryContextMenuLocked treats a missing handler as "not locked", and MouseDown
        /// calls it on every press, not only on right-clicks.
        /// </summary>
        public delegate bool QueryContextMenuLockedHandler();

        public event QueryContextMenuLockedHandler QueryContextMenuLocked;

        #region Events ---------------------------------------------------------
        /// <summary>
        /// Each CommonEventHandler event carries its data in an object array. OpenResourcesClicked,
        /// for example, passes a single element, the string array of selected resource keys, as
        /// built in Handle_tree_DoubleClick and CtxMnuOpenSelectedResources.
        /// </summary>
        public event CommonEventHandler OpenResourcesClicked;
		public event CommonEventHandler OpenResourcesInDesignClicked;
		public event CommonEventHandler RemoveResourcesClicked;
		public event CommonEventHandler NewLayoutClicked;
		/// <summary>
		/// Payload is the parent folder key and the resource type. An empty key is passed when a
		/// root node without a ProjectFolder tag is selected.
		/// </summary>
		public event CommonEventHandler NewFolderClicked;
		public event CommonEventHandler DeleteFolderClicked;
		/// <summary>
		/// Payload is the folder node key, the edited label text and the folder's ResourceType,
		/// sent from Handle_tree_AfterLabelEdit.
		/// </summary>
		public event CommonEventHandler FolderRenamed;
		/// <summary>
		/// Payload is the target folder key and a string array of the dragged node keys, sent from
		/// DropNodes.
		/// </summary>
		public event CommonEventHandler ResourcesMoved;
		/// <summary>
		/// Payload is the dragged ProjectFolder and the target ProjectFolder. DropNodes does not
		/// raise it when the two are equal or the IsFolderBelow test holds.
		/// </summary>
		public event CommonEventHandler FolderMoved;
		/// <summary>
		/// Payload is an ArrayList of dropped items, the drop node key and a project string that is
		/// null for drops from the template explorer.
		/// </summary>
		public event CommonEventHandler TemplateFilesDropped;
		public event CommonEventHandler ResourceRenamed;
		public event CommonEventHandler ExportResourceClicked;
		public event CommonEventHandler ExportDefaultLayoutTemplateClicked;
		/// <summary>
		/// Payload is the AsTemplate flag and the key of the layout folder to import into.
		/// </summary>
		public event CommonEventHandler ImportLayoutClicked;
		public event CommonEventHandler CopyResourceToClipboardClicked;
		public event CommonEventHandler PasteResourceFromClipboardClicked;
		public event CommonEventHandler DuplicateLayout;
        /// <summary>
        /// Receives layout, section, page and element as resolved from a structure node's key path.
        /// Page and element may be null. It is raised while _IAmSelectingAnElement is true, so
        /// accessor events caused by the host's reaction are ignored here.
        /// </summary>
        public event ElementActivatedHandler ElementActivated;
        /// <summary>
        /// Both page events receive the index of the page within its layout, found through the page
        /// key stored in the selected structure node.
        /// </summary>
        public event PagePreview.PageClickedEventHandler DuplicatePage;
        public event PagePreview.PageClickedEventHandler DuplicateSection;
        public event CommonEventHandler CreateCentroidLayerClicked;
        #endregion

        #region Structures -----------------------------------------------------

        /// <summary>
        /// Snapshot of one node's flags, stored by key rather than by node reference. RebuildTree
        /// discards every node and creates new ones, so only the key can find the matching node
        /// again.
        /// </summary>
        private struct ExpandedStateInfo
		{
			public string NodeKey;
			public bool	  Expanded;
			public bool   Selected;
            public bool   Active;

			public ExpandedStateInfo(string Key, bool expanded, bool selected, bool active)
			{
				NodeKey		= Key;
				Expanded	= expanded;
				Selected	= selected;
                Active      = active;
			}
		}

		#endregion

		#region Constants ------------------------------------------------------

		// Images
		private int FolderOpen;
		/// <summary>
		/// Each image field holds the position of its icon in _ImageList. The numbers are assigned
		/// in InitImageList in exactly the order the icons are added, so the two must change
		/// together.
		/// </summary>
		private int FolderClosed;
		private int LayoutDocumentIcon;
		private int LayerTypePoint;
		private int LayerTypePointLock;
		private int LayerTypeLine;
		private int LayerTypeLineLock;
		private int LayerTypeRegion;
		private int LayerTypeRegionLock;
		private int LayerTypeArea;
		private int LayerTypeAreaLock;
        private int LayerTypeObject;
		private int Map;
		private int Section;
		private int Page;
		private int Legend;
		private int Text;
		private int Table;
		private int Chart;
		private int NorthArrow;
		private int Scale;
        private int TOC;
        /// <summary>
        /// The "Active" variants are used only for area layers that have a member layer, as chosen
        /// in GetLayerTypeIcon.
        /// </summary>
        private int LayerTypeRegionActive;
        private int LayerTypeAreaActive;
        #endregion

		#region Private Members ------------------------------------------------

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolTip toolTip1;
        private UltraToolbarsManager ultraToolbarsManager1;
        private ImageToolTip imageToolTip1;
        /// <summary>
        /// The tree's node tags are a ProjectFolder (folders and both roots), a Layout, a Layer, or
        /// an ApiDocumentStructureElement. Most of the class decides behaviour by testing the Tag
        /// of SelectedNodes[0].
        /// </summary>
        private MyUltraTree tvResources;
        /// <summary>
        /// The three popup menus are chosen in Handle_tree_MouseDown by what the selection
        /// contains. Their items are enabled or disabled again in Handle_ContextMenu_BeforePopup
        /// each time they open.
        /// </summary>
        private PopupMenuTool _LayoutContextMenu;
        private PopupMenuTool _LayerContextMenu;
        private PopupMenuTool _DocStructureMenu;

		/// <summary>
		/// Holds the RegioApplication associated with this control.
		/// </summary>
		private RegioApplication	_RegioApplication = null;

        /// <summary>
        /// Plugins hook into the context menus through this controller. RaiseClickForPlugins asks
        /// it to handle a click, and IsToolEnabledStateDefinedByPlugin asks it whether it fixes a
        /// tool's enabled state.
        /// </summary>
        private IntrinsicMenuController _IntrinsicMenuController;

        private ImageList			_ImageList = new ImageList();
		private MySortComparer      _MySortComparer;

        /// <summary>
        /// Filled by SaveExpandedState in depth-first order and read by RestoreExpandedState. The
        /// list persists between calls and is cleared only at the start of the next save.
        /// </summary>
        private ArrayList					_SavedExpandedState;
		/// <summary>
		/// The folder node highlighted as the current drop target. Only SetDropNode and
		/// ResetDropNode change it, so the highlight colours and this field stay in step.
		/// </summary>
		private UltraTreeNode				_DropNode	= null;
		/// <summary>
		/// The layout node whose preview tooltip is currently shown. It lets Handle_tree_MouseMove
		/// skip decoding the preview image again while the mouse stays over the same node.
		/// </summary>
		private UltraTreeNode				_LastLayoutNode = null;
		/// <summary>
		/// Set by the host, typically while it handles NewFolderClicked. CtxMnuCreateNewFolder then
		/// starts label editing on the node with this key.
		/// </summary>
		private string						_EditFolderKey;
		/// <summary>
		/// Running number appended to page and master page names during a structure build.
		/// RefreshLayoutStructure resets it to 1, so the numbering restarts for each layout.
		/// </summary>
		private int							_PageCounter;

        /// <summary>
        /// Prevents subscribing twice to the application and accessor events, and lets Dispose
        /// detach only what was actually attached.
        /// </summary>
        private bool						_ApiListenersAttached	= false;
		private bool						_Initialized			= false;
		private bool						_Loaded					= false;
		/// <summary>
		/// Records whether the last mouse press hit a node. Double-clicks on empty tree space
		/// therefore do not open the resources that happen to be selected.
		/// </summary>
		private bool						_NodeClicked			= false;
        /// <summary>
        /// When false, both double-click and the Open and OpenLayerDesign menu items do nothing.
        /// </summary>
        private bool                        _ThrowOpenEventOnDoubleClick = true;

		/// <summary>
		/// Set in BeforeLabelEdit and cleared at the end of AfterLabelEdit. Only edits that are not
		/// cancelled reach BeforeLabelEdit's else branch.
		/// </summary>
		private bool						_IsNodeInEditMode		= false;
		private bool						_SkipRefresh			= false;
        
        /// <summary>
        /// True until the first Page element after a Section marker has been added. That first page
        /// gets the section icon instead of the page icon.
        /// </summary>
        private bool						_FirstPageInSection		= true;
        /// <summary>
        /// Set only while SelectLayoutElement raises ElementActivated. The three accessor handlers
        /// return early while it is set, so the selection the user just made is not rebuilt
        /// underneath them.
        /// </summary>
        private bool                        _IAmSelectingAnElement  = false;

		#endregion

		//====================================================================================
		//
		//	Methods
		//
		//====================================================================================

		#region ------------------------------------------------ Ctor/Init/Dispose
		
		/// <summary>
		/// Called by the designer.
		/// </summary>
		public ProjectExplorerControl()
		{
			// InitializeComponent must run first because it creates tvResources and the components
			// container, which every following Init method uses.
			InitializeComponent();

			// The comparer receives this control, and the tree uses it for all ascending sorts.
			// Structure nodes switch sorting off so that pages keep document order.
			_MySortComparer		= new MySortComparer(this);
			_SavedExpandedState = new ArrayList();
			_Loaded				= false;
			_NodeClicked		= false;

			// The icon positions must exist before any node refers to them. The image list itself
			// is assigned to the tree afterwards.
			InitImageList();
			InitListeners();
			// InitContextMenues creates ultraToolbarsManager1, so the IntrinsicMenuController
			// built from it below must come after this call.
			InitContextMenues();

			tvResources.ImageList = _ImageList;
			// Keeps the selection highlighted while focus is in a layout view, which matters
			// because the accessor handlers select nodes from outside the tree.
			tvResources.HideSelection = false;
            tvResources.Override.Sort = Infragistics.Win.UltraWinTree.SortType.Ascending;
            tvResources.Override.SortComparer = _MySortComparer;

            _IntrinsicMenuController = new IntrinsicMenuController(ultraToolbarsManager1);
		}

		/// <summary>
		/// Removes the API listeners and releases the used components.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Unsubscribes from RegioApplication and the GuiComponentAccessor singleton before
			// releasing components. Both outlive this control and would otherwise keep it
			// reachable and keep calling its handlers. This runs for both disposing values.
			DetachApiListeners();
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Builds the tree with extended (multi) selection and drop enabled. Only the MouseMove
		/// handler is wired here; all other tree events are wired in InitListeners.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			Infragistics.Win.UltraWinTree.Override _override1 = new Infragistics.Win.UltraWinTree.Override();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.imageToolTip1 = new ImageToolTip(this.components);
			this.tvResources = new MyUltraTree();
			((System.ComponentModel.ISupportInitialize)(this.tvResources)).BeginInit();
			this.SuspendLayout();
			// 
			// imageToolTip1
			// 
			this.imageToolTip1.AutoPopDelay = 5000;
			this.imageToolTip1.InitialDelay = 1250;
			this.imageToolTip1.OwnerDraw = true;
			this.imageToolTip1.ReshowDelay = 100;
			// 
			// tvResources
			// 
			this.tvResources.AllowDrop = true;
			this.tvResources.BorderStyle = Infragistics.Win.UIElementBorderStyle.None;
			this.tvResources.Location = new System.Drawing.Point(52, 54);
			this.tvResources.Name = "tvResources";
			_override1.ReserveImageSpace = Infragistics.Win.DefaultableBoolean.True;
			_override1.SelectionType = Infragistics.Win.UltraWinTree.SelectType.Extended;
			this.tvResources.Override = _override1;
			this.tvResources.Scrollable = Infragistics.Win.UltraWinTree.Scrollbar.ShowIfNeeded;
			this.tvResources.ScrollBounds = Infragistics.Win.UltraWinTree.ScrollBounds.ScrollToLastItem;
			this.tvResources.Size = new System.Drawing.Size(121, 97);
			this.tvResources.TabIndex = 0;
			this.tvResources.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Handle_tree_MouseMove);
			// 
			// ProjectExplorerControl
			// 
			this.AllowDrop = true;
			this.Controls.Add(this.tvResources);
			this.Name = "ProjectExplorerControl";
			this.Size = new System.Drawing.Size(288, 200);
			((System.ComponentModel.ISupportInitialize)(this.tvResources)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		#endregion

		#region ------------------------------------------------ Public Properties

        /// <summary>
        /// Reads and writes only the tree's Enabled state, so the user control itself stays
        /// enabled. The ProjectLoaded setter uses it to grey out the tree while no project is open.
        /// </summary>
        public bool Enabled
        {
            get { return this.tvResources.Enabled; }
            set { this.tvResources.Enabled = value; }
        }

        public RegioApplication RegioApplication
		{
			get	{ return _RegioApplication; }
			// Assigning the application also subscribes this control to its events.
			// AttachApiListeners does nothing once subscribed, and it needs a non-null value the
			// first time.
			set
			{
				_RegioApplication = value;
				AttachApiListeners();
			}
		}

		/// <summary>
		/// The host sets this key for a newly created folder. It is not cleared here, so it stays
		/// in effect until the host changes it.
		/// </summary>
		public string EditFolderKey
		{
			get { return _EditFolderKey; }
			set { _EditFolderKey = value; }
		}

		public bool IsNodeInEditMode
		{
			get	{ return _IsNodeInEditMode; }
		}

	    public IntrinsicMenuController IntrinsicMenuController
	    {
            get { return _IntrinsicMenuController; }
	    }

	    /// <summary>
	    /// Gates both double-click opening and the Open and OpenLayerDesign context-menu commands.
	    /// </summary>
	    public bool ThrowOpenEventOnDoubleClick
	    {
            set { _ThrowOpenEventOnDoubleClick = value; }
            get { return _ThrowOpenEventOnDoubleClick; }
	    }

	    #endregion		

  
		#region ------------------------------------------------ Public Methods

        /// <summary>
        /// Used in edit mode.
        /// </summary>
        public void ResetLabelEditMode()
        {
            // Ends a running label edit. Whether the text is committed follows the tree's own
            // EndEdit behaviour, and the AfterLabelEdit handler may then run.
            tvResources.EndEdit();
        }


        public void SaveExpandedState()
		{
			// The previous snapshot is discarded, so only the most recent save can be restored.
			_SavedExpandedState.Clear();
			SaveExpandedState(tvResources.Nodes, _SavedExpandedState);
		}

		/// <summary>
		/// Walks the tree in pre-order, parent before children. For a root with folder F containing
		/// layout L, the list is root, F, L.
		/// </summary>
		private void SaveExpandedState(TreeNodesCollection nodes, ArrayList list)
		{
			for (int i = 0; i < nodes.Count; ++i)
			{
				list.Add(new ExpandedStateInfo(nodes[i].Key, nodes[i].Expanded, nodes[i].Selected, nodes[i].IsActive));
				SaveExpandedState(nodes[i].Nodes, list);
			}
		}

		/// <summary>
		/// Looks up each saved key in the current tree and skips keys that no longer exist.
		/// Expanded and Selected are reapplied as saved, true or false. If several entries were
		/// active, the last one in tree order ends up as ActiveNode.
		/// </summary>
		public void RestoreExpandedState()
		{
			ExpandedStateInfo info;
			UltraTreeNode node = null;

			for (int i = 0; i < _SavedExpandedState.Count; ++i)
			{
				info = (ExpandedStateInfo)_SavedExpandedState[i];
				node = tvResources.GetNodeByKey(info.NodeKey);
				if (node != null)
				{
					node.Expanded = info.Expanded;
					node.Selected = info.Selected;
					if (info.Active)
					{
						tvResources.ActiveNode = node;
					}
				}
			}
		}

		/// <summary>
		/// Aktualisiert den Baum.
		/// </summary>
		public void Reset()
		{
			// Clear empties the tree only if it was initialized, and Init then creates the two
			// empty root nodes again. Folders and resources must be added by the caller, as
			// RebuildTree does.
			Clear();
			Init();
		}

		/// <summary>
		/// Adds a node for the specified layout. 
		/// </summary>
		public void AddLayout(Layout layout)
		{
			// Nothing is added while no project is loaded. The layout is placed under the node of
			// its own folder key, so folder nodes must exist first; if that folder node is
			// missing, the layout is silently dropped.
			if (!ProjectLoaded)
				return;

			UltraTreeNode node = new UltraTreeNode(layout.Key, layout.Name);
			node.Tag = layout;
			node.Override.NodeAppearance.Image = LayoutDocumentIcon;
			node.Override.SelectionType = SelectType.Extended;
			node.Override.ReserveImageSpace = DefaultableBoolean.True;

			UltraTreeNode root = tvResources.GetNodeByKey(layout.Folder.Key);
			if (root != null)
			{
				root.Nodes.Add(node);
			}
		}

        /// <summary>
        /// Adds a node for the specified layer. If 'layer' is an alternative owner
        /// then it is added as child node for its member layer, otherwise it
        /// is added at the top layer.
        /// </summary>
        public void AddLayer(Layer layer)
        {
            if (!ProjectLoaded) return;

            // A base layer goes under its folder node. Any other layer is an alternative and goes
            // under the node of its MemberLayer, searched below the layer root. So the member
            // layer must already be in the tree, which the order of RebuildTree's layer structures
            // supplies.
            if (layer.IsBaseLayer)
            {
                UltraTreeNode node = new UltraTreeNode(layer.Key, layer.Name);
                node.Tag = layer;
                node.Override.SelectionType = SelectType.Extended;
                node.Override.NodeAppearance.Image = GetLayerTypeIcon(layer);
                node.Override.ReserveImageSpace = DefaultableBoolean.True;

                UltraTreeNode rootNode = tvResources.GetNodeByKey(layer.Folder.Key);
                if (rootNode != null)
                {
                    rootNode.Nodes.Add(node);
                }
            }
            else
            {
                // SearchResource searches depth-first below the layer root. A member layer placed
                // in a subfolder is found too.
                UltraTreeNode memberNode = SearchResource(layer.MemberLayer.Key, tvResources.Nodes[LayerRootKey]);
                if (memberNode != null)
                {
                    UltraTreeNode node = new UltraTreeNode(layer.Key, layer.Name);
                    node.Tag = layer;
                    node.Override.SelectionType = SelectType.Extended;
                    node.Override.NodeAppearance.Image = GetLayerTypeIcon(layer);
                    node.Override.ReserveImageSpace = DefaultableBoolean.True;
                    memberNode.Nodes.Add(node);
                }
            }
        }

		/// <summary>
		/// Adds a node for the specified folder.
		/// </summary>
		public void CreateFolder(ProjectFolder folder, string ParentKey)
		{
			// Unlike AddLayout and AddLayer, this is not gated by ProjectLoaded, because
			// RebuildTree calls it through AddFolders after Init. A missing parent key means the
			// folder is not shown.
			UltraTreeNode node = new UltraTreeNode(folder.Key, folder.Name);
			node.Tag = folder;
			node.Override.SelectionType				= SelectType.Extended;
			node.Override.ExpandedNodeAppearance.Image	= FolderOpen;
			node.Override.NodeAppearance.Image			= FolderClosed;
			node.Override.ReserveImageSpace			= DefaultableBoolean.True;

           
			UltraTreeNode pnode = tvResources.GetNodeByKey(ParentKey);
			if (pnode != null)
			{
                // Folders are grouped ahead of resources. If the parent's children are F1, F2, L1,
                // L2, the index is 2, so a new folder lands after F2 and before L1.
                int index = GetFolderInsertIndex(pnode);

                // Ensures that always at least a position 0.
                pnode.Nodes.Insert(index, node);
			}
		}

		/// <summary>
		/// Changes the name of the specified folder.
		/// </summary>
		public void SetFolderName(ProjectFolder folder)
		{
			// A folder that is not in the tree is ignored. The same holds for SetResourceName
			// below.
			UltraTreeNode node = tvResources.GetNodeByKey(folder.Key);
			if (node != null) 
			{
				node.Text = folder.Name;
			}
		}

		/// <summary>
		/// Changes the label for the specified resource.
		/// </summary>
		public void SetResourceName(string Key, string name)
		{
			UltraTreeNode node = tvResources.GetNodeByKey(Key);
			if (node != null) 
			{
				node.Text = name;
			}
		}

		/// <summary>
		/// Selects the node associated with the specified resource. This method does not 
		/// check the existence of the specified resource, so make sure this resource exists.
		/// </summary>
		public void SelectResource(string Key, bool select)
		{
			// Unknown keys are ignored here, so the caller's guarantee in the summary only matters
			// for what actually gets selected.
			UltraTreeNode node = tvResources.GetNodeByKey(Key);
            if (node == null) return;

            // Ist das Layout node, das aktuelle wird selektiert und 
            // dessen Selektion ist größer 0 so sind dessen Kinder selektiert.
            // In diesem Fall dürfen die Knoten nicht neu selektiert und synchronisiert werden.
            if (tvResources.SelectedNodes.Count > 0)
            {
                // Walks from the first selected node up to the top level. If the requested node is
                // that node or one of its ancestors, the current selection is kept. Example: a
                // page node under layout L is selected and L is requested, so nothing changes.
                for (UltraTreeNode tn = tvResources.SelectedNodes[0]; tn != null; tn = tn.Parent)
                {
                    if (tn == node)
                    {
                        return;
                    }
                }
            }

            // A layout is not selected as a plain node. Instead its structure is rebuilt from the
            // currently activated layout control and the matching page or element nodes are
            // selected.
            if (node.Tag is Api.Layout)
            {
                Handle_GuiComponentAccessor_LayoutSelectionChanged((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl);
            }
            else
            {
                if (node != null)
                {
                    // Replaces the whole selection with this single node and scrolls it into view.
                    tvResources.SelectedNodes.Clear();
                    node.Selected = select;
				    node.BringIntoView();
                }
            }
		}

		/// <summary>
		/// Selects the nodes associated with the specified ID's. This method does not 
		/// check the existence of the specified resources, so make sure these resources exists.
		/// </summary>
		public void SelectResources(string[] Keys, bool select)
		{
            tvResources.SelectedNodes.Clear();
            // The selection is cleared once before the loop, so every key found stays
            // selected.
            for (int i = 0; i < Keys.Length; ++i)
			{
				// Keys that have no node are skipped without error.
				UltraTreeNode node = tvResources.GetNodeByKey(Keys[i]);
				if (node != null)
				{
				    node.Selected = select;
				    node.BringIntoView();
				}
			}
		}

        /// <summary>
        /// Change the folder of the resource with the given key by deleting
        /// it from the old folder and add it the new folder.
        /// </summary>
        public void ChangeResourceFolder(string rcKey)
        {
            // The node is moved by removing it and creating a new one through AddLayout or
            // AddLayer. Those read the resource's Folder, so the resource must already report its
            // new folder when this runs.
            UltraTreeNode node = tvResources.GetNodeByKey(rcKey);
            if (node == null) return;

            // De-Select and delete old node
            node.Selected = false;
            node.ParentNodesCollection.Remove(node);

            if (node.Tag is Layout)
            {
                AddLayout((Layout)node.Tag);
            } 
            else if (node.Tag is Layer)
            {
                // Must add the whole structure including member structure
                AddLayer((Layer)node.Tag);
                // The removed node still holds its old children, so each alternative layer below
                // it is re-added under the new member-layer node. A layout comes back without its
                // structure nodes until the next structure refresh.
                for (int i = 0; i < node.Nodes.Count; i++)
                {
                    AddLayer((Layer)node.Nodes[i].Tag);
                }
            }
        }

        /// <summary>
        /// Returns all selected resource keys.
        /// </summary>
        public string[] GetSelectedResources()
		{
			// Only nodes tagged with a ProjectResource are returned, so folders, roots and
			// structure nodes are left out. The order follows SelectedNodes, and the result is
			// empty rather than null when nothing qualifies.
			List<string> list = new List<string>();
			for (int i = 0; i < tvResources.SelectedNodes.Count; ++i)
			{
				if (tvResources.SelectedNodes[i].Tag is ProjectResource)
				{
					list.Add(tvResources.SelectedNodes[i].Key);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Returns the folder key which is currently selected by the user.
		/// </summary>
		public string GetSelectedFolderKey()
		{
			UltraTreeNode node = GetSelectedFolder();
			// Returns an empty string instead of null when no single folder is selected.
			return node == null ? "" : node.Key;
		}

		#endregion --------------------------------------------

		#region ------------------------------------------------ Initializers

		private void InitListeners()
		{
			// Control ------------
			this.Resize	 								+= new EventHandler(Handle_ProjectExplorerControl_Resize);
			tvResources.MouseDown						+= new MouseEventHandler(Handle_tree_MouseDown);
			tvResources.SelectionDragStart				+= new EventHandler(Handle_tree_SelectionDragStart);
			tvResources.DragOver						+= new DragEventHandler(Handle_tree_DragOver);
			tvResources.DragDrop						+= new DragEventHandler(Handle_tree_DragDrop);
			tvResources.DragLeave						+= new EventHandler(Handle_tree_DragLeave);
            tvResources.ValidateLabelEdit				+= new ValidateLabelEditEventHandler(Handle_tree_ValidateLabelEdit);
            tvResources.BeforeLabelEdit					+= new BeforeNodeChangedEventHandler(Handle_tree_BeforeLabelEdit);
            tvResources.AfterLabelEdit					+= new AfterNodeChangedEventHandler(Handle_tree_AfterLabelEdit);
			tvResources.DoubleClick						+= new EventHandler(Handle_tree_DoubleClick);
			tvResources.ControlAdded					+= new ControlEventHandler(Handle_tree_ControlAdded);
		}

		private void AttachApiListeners()
		{
			// Requires _RegioApplication to be set. The flag makes repeated calls harmless.
			if (_ApiListenersAttached == false)
			{
				_RegioApplication.ProjectLoaded				+= new DefaultHandler(Handle_RegioApplication_ProjectLoaded);
				_RegioApplication.ProjectClosed				+= new DefaultHandler(Handle_RegioApplication_ProjectClosed);
				_RegioApplication.ProjectContentChanged		+= new ProjectContentChangedHandler(Handle_RegioApplication_ProjectContentChanged);

				_RegioApplication.ResourceRenamed			+= new ResourceRenamedHandler(Handle_RegioApplication_ResourceRenamed);
				_RegioApplication.FolderRenamed				+= new FolderRenamedHandler(Handle_RegioApplication_FolderRenamed);
				_RegioApplication.FolderParentChanged		+= new FolderParentChangedHandler(Handle_RegioApplication_FolderParentChanged);
				_RegioApplication.ResourceFolderChanged		+= new ResourceFolderChangedHandler(Handle_RegioApplication_ResourceFolderChanged);
                _RegioApplication.LayerSegmentationChanged	+= new LayerSegmentationChangedHandler(Handle_RegioApplication_LayerSegmentationChanged);
				_RegioApplication.ResourceReverted			+= new ResourceRevertedHandler(Handle_RegioApplication_ResourceReverted);
				_RegioApplication.PageContentChanged		+= new PageContentChangedHandler(Handle_RegioApplication_PageContentChanged);
				_RegioApplication.LayoutPagesChanged		+= new LayoutPagesChangedHandler(Handle_RegioApplication_LayoutPagesChanged);
                _RegioApplication.ResourceClosing           += new ResourceClosingHandler(Handle_RegioApplication_ResourceClosing);
                // AfterLoadResource uses the same handler signature as ResourceClosing, so one
                // handler shape serves both.
                _RegioApplication.AfterLoadResource          += new ResourceClosingHandler(Handle_RegioApplication_ResourceLoaded);

				// These three handlers rebuild structure nodes and select nodes when the layout
				// views change selection, page or active map.
				GuiComponentAccessor.Instance.LayoutSelectionChanged	+= new GuiComponentAccessor.LayoutSelectionChangedHandler(Handle_GuiComponentAccessor_LayoutSelectionChanged);
                GuiComponentAccessor.Instance.ActiveMapChanged			+= new GuiComponentAccessor.ActiveMapChangedHandler(Handle_GuiComponentAccessor_ActiveMapChanged);
				GuiComponentAccessor.Instance.ActivePageChanged			+= new GuiComponentAccessor.LayoutClickTypeChangedHandler(Handle_GuiComponentAccessor_ActivePageChanged);

				_ApiListenersAttached = true;
			}
		}

		/// <summary>
		/// Remove all listeners that ProjectExplorer has attached to RegioApplication
		/// and GuiComponentAccessor.
		/// </summary>
		private void DetachApiListeners()
		{
			// Removing a freshly created delegate works because delegates compare equal when they
			// have the same target and the same method.
			if (_ApiListenersAttached)
			{
				_RegioApplication.ProjectLoaded				-= new DefaultHandler(Handle_RegioApplication_ProjectLoaded);
				_RegioApplication.ProjectClosed				-= new DefaultHandler(Handle_RegioApplication_ProjectClosed);
				_RegioApplication.ProjectContentChanged		-= new ProjectContentChangedHandler(Handle_RegioApplication_ProjectContentChanged);

				_RegioApplication.ResourceRenamed			-= new ResourceRenamedHandler(Handle_RegioApplication_ResourceRenamed);
				_RegioApplication.FolderRenamed				-= new FolderRenamedHandler(Handle_RegioApplication_FolderRenamed);
				_RegioApplication.FolderParentChanged		-= new FolderParentChangedHandler(Handle_RegioApplication_FolderParentChanged);
				_RegioApplication.ResourceFolderChanged		-= new ResourceFolderChangedHandler(Handle_RegioApplication_ResourceFolderChanged);
				_RegioApplication.LayerSegmentationChanged	-= new LayerSegmentationChangedHandler(Handle_RegioApplication_LayerSegmentationChanged);
                _RegioApplication.ResourceReverted			-= new ResourceRevertedHandler(Handle_RegioApplication_ResourceReverted);
                _RegioApplication.PageContentChanged		-= new PageContentChangedHandler(Handle_RegioApplication_PageContentChanged);
                _RegioApplication.LayoutPagesChanged		-= new LayoutPagesChangedHandler(Handle_RegioApplication_LayoutPagesChanged);
                _RegioApplication.ResourceClosing           -= new ResourceClosingHandler(Handle_RegioApplication_ResourceClosing);
                _RegioApplication.AfterLoadResource          -= new ResourceClosingHandler(Handle_RegioApplication_ResourceLoaded);

				GuiComponentAccessor.Instance.LayoutSelectionChanged	-= new GuiComponentAccessor.LayoutSelectionChangedHandler(Handle_GuiComponentAccessor_LayoutSelectionChanged);
                GuiComponentAccessor.Instance.ActiveMapChanged			-= new GuiComponentAccessor.ActiveMapChangedHandler(Handle_GuiComponentAccessor_ActiveMapChanged);
				GuiComponentAccessor.Instance.ActivePageChanged			-= new GuiComponentAccessor.LayoutClickTypeChangedHandler(Handle_GuiComponentAccessor_ActivePageChanged);

				_ApiListenersAttached = false;
			}
		}

        private void Handle_RegioApplication_ResourceClosing(ProjectResource r)
        {
            // Only layouts have structure children, so closing a layout removes them and leaves
            // the bare layout node.
            if (r is Layout)
            {
                UltraTreeNode node = tvResources.GetNodeByKey(r.Key);
                if (node != null) RemoveStructure(node);
            }
        }

        private void Handle_RegioApplication_ResourceLoaded(ProjectResource r)
        {
            // Rebuilds the structure once the layout's content is available.
            if (r is Layout) RefreshLayoutStructure((Layout)r);
        }

        private void Handle_RegioApplication_ResourceFolderChanged(string ResourceKey, ProjectFolder NewFolder)
		{
			// The application event handlers wrap their work in try/catch and report failures
			// through GuiTools.HandleUnexpectedException, so a tree error does not propagate into
			// the API code that raised the event.
			try { ChangeResourceFolder(ResourceKey); }
			catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void Handle_RegioApplication_FolderRenamed(ProjectFolder folder)
		{
			try { SetFolderName(folder); }
			catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void Handle_RegioApplication_FolderParentChanged(ProjectFolder folder)
		{
			try { ChangeFolderParent(folder); }
			catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void Handle_RegioApplication_ResourceRenamed(string ResourceKey, string NewName)
		{
			try { SetResourceName(ResourceKey, NewName); }
			catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void Handle_RegioApplication_LayerSegmentationChanged(Layer layer)
		{
			// Changes the image that is used in the tree.
			try
			{
                // Only the icon changes; segmentation switches between the region and area icons
                // in GetLayerTypeIcon.
                UltraTreeNode node = tvResources.GetNodeByKey(layer.Key);
				if (node != null)
				{
					node.Override.NodeAppearance.Image = GetLayerTypeIcon(layer);
				}
			}
			catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void Handle_RegioApplication_ProjectContentChanged(string[] NewResourceKeys, string[] DeletedResourceKeys)
		{
			// The changed and deleted key lists are not used; the whole tree is rebuilt and the
			// expanded state is carried over by key.
			try { RebuildTree(); }
			catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void Handle_RegioApplication_ResourceReverted(ProjectResource resource)
		{
			try
			{
				bool isOpen = false;
				try
				{
					// The open check is tried separately so that a failure leaves isOpen false and
					// skips the rebuild instead of reaching the outer handler.
					isOpen = resource.InternalProjectMember.OpenInstances > 0;
				}
				catch 
				{
					// Remote-Projekte kennen die Property 'InternalProjectMember' nicht.
				}
				// A revert only rebuilds the tree when the resource has open instances. This is
				// how the structure nodes of an open layout get refreshed.
				if (isOpen)
				{
                    RebuildTree();
				}
			}
			catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void Handle_RegioApplication_ProjectLoaded()
		{
			// The ProjectLoaded setter does all the work: Init, RebuildTree and enabling the tree,
			// or clearing and disabling it.
			try { ProjectLoaded = true; }
			catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void Handle_RegioApplication_ProjectClosed()
		{
			try { ProjectLoaded = false; }
			catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

        private void Handle_RegioApplication_LayoutPagesChanged(Layout layout, object[] pageKeys)
        {
            // The page keys are not used; the whole structure of the layout is rebuilt.
            RefreshLayoutStructure(layout);
        }

        private void Handle_RegioApplication_PageContentChanged(Page page)
        {
            // The rebuild clears the selection, so when a map is active its node is selected again
            // through the ActiveMapChanged handler.
            RefreshLayoutStructure(page.Layout);

            if (GuiComponentAccessor.Instance.ActivatedMap != null)
                Handle_GuiComponentAccessor_ActiveMapChanged(page.Layout);
        }

        #region --- Private Structure
        private void ActivatePage(Page page, UltraTreeNode layoutNode)
        {
            // Without a layout node there is nothing to search. This happens when the accessor
            // reports a layout that has no node in the tree.
            if (layoutNode == null) return;

            UltraTreeNode node = null;
            // Seite anliegen.
            node = FindNodeRecursive(page, null, layoutNode);
            if (node != null)
            {
                node.BringIntoView();
                // Adds to the selection without clearing it; callers clear it first, or
                // RefreshLayoutStructure has already done so.
                node.Selected = true;
            }

            tvResources.Refresh();
        }

        /// <summary>
        /// Selects every element that has a node. The page is used as a fallback only when none of
        /// the elements were found, for example when the structure did not list them.
        /// </summary>
        private void ActivateStructureNode(LayoutElement[] elements, Page page, UltraTreeNode layoutNode)
        {
            if (layoutNode == null) return;
            bool found = false;
            foreach (LayoutElement element in elements)
            {
                UltraTreeNode node = FindNodeRecursive(element, page, layoutNode);
                if (node != null)
                {
                    found = true;
                    node.Selected = true;
                    node.BringIntoView();
                }
            }
            if (!found)
            {
                ActivatePage(page, layoutNode);
            }
            tvResources.Refresh();
        }

        /// <summary>
        /// Searches depth-first below node. An element matches a structure node of any type other
        /// than Page or MarkedAsMasterPage by key and by page key. A page matches a Page or
        /// MarkedAsMasterPage node by key. Returns the first hit or null.
        /// </summary>
        private UltraTreeNode FindNodeRecursive(Object o, Page containingPage, UltraTreeNode node)
        {
            if (o is LayoutElement)
            {
                LayoutElement element = (LayoutElement)o;
                foreach (UltraTreeNode n in node.Nodes)
                {
                    if (n.Tag is ApiDocumentStructureElement)
                    {
                        ApiDocumentStructureElement elementStruct = (ApiDocumentStructureElement)n.Tag;
                        if (elementStruct.Type != DocumentStructureElementType.MarkedAsMasterPage &&
                            elementStruct.Type != DocumentStructureElementType.Page
                            )
                        {
                            // Element keys are checked together with the page key, so an element
                            // key that appears on two pages resolves to the node on the page
                            // passed in. This branch needs containingPage to be non-null.
                            int key = elementStruct.Key;
                            if (key.Equals(element.Key) && elementStruct.PageKey == containingPage.Key)
                                return n;
                        }
                    }
                    UltraTreeNode foundNode = FindNodeRecursive(element, containingPage, n);
                    if (foundNode != null) return foundNode;
                }
            }
            else if (o is Page)
            {
                Page page = (Page)o;
                foreach (UltraTreeNode n in node.Nodes)
                {
                    if (n.Tag is ApiDocumentStructureElement)
                    {
                        ApiDocumentStructureElement elementStruct = (ApiDocumentStructureElement)n.Tag;
                        if (elementStruct.Type == DocumentStructureElementType.MarkedAsMasterPage ||
                            elementStruct.Type == DocumentStructureElementType.Page
                            )
                        {
                            int key = elementStruct.Key;
                            if (key.Equals(page.Key))
                                return n;
                        }
                        // In the page branch, the search descends only through structure nodes.
                        // Children with any other tag are not searched.
                        UltraTreeNode foundNode = FindNodeRecursive(page, containingPage, n);
                        if (foundNode != null) return foundNode;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Clears the layout's structure children and rebuilds them only when the layout is shown
        /// in a LayoutControl. A layout with no view keeps an empty node. A ShowMasterPage view
        /// lists the master pages; otherwise the normal pages are listed.
        /// </summary>
        private void RefreshLayoutStructure(Layout layout)
		{
            // Get the node for this layout
            UltraTreeNode layoutNode = tvResources.GetNodeByKey(layout.Key);
			// Both counters are reset before the null check, so every structure build starts
			// numbering at 1 with the first page treated as a section start.
			_PageCounter = 1;
			_FirstPageInSection = true;
			if (layoutNode != null)
			{
				RemoveStructure(layoutNode);
				// Switching sorting off for the layout's children keeps pages and sections in
				// document order instead of letting the tree's comparer reorder them.
				layoutNode.Nodes.Override.Sort = SortType.None; 
				Control layoutControl = GuiComponentAccessor.Instance.GetLayoutControl(layout);
				LayoutControl activatedLayoutControl = null;
                if (layoutControl != null && layoutControl is LayoutControl)
				{
					activatedLayoutControl = (LayoutControl)layoutControl;
                }
                try
                {
                    // Here get the structure of the layout
                    if (activatedLayoutControl != null)
                    {
                        if (activatedLayoutControl.ShowMasterPage)
                        {
                            AddMasterPageStructure(layoutNode, layout.GetLayoutStructure(false));
                        }
                        else
                        {
                            AddPageStructure(layoutNode, layout.GetLayoutStructure(false));
                        }
                    }
                }
                catch (System.ObjectDisposedException)
                {
                    // A layout control that is disposed while the structure is being read leaves
                    // the layout node empty instead of half filled.
                    RemoveStructure(layoutNode);
                }
			}
		} 
		#endregion

		private void Init()
		{
			// Das Projekt wird geladen, somit werden die Ordner im Baum hinzugefügt.
			if (_Initialized) return;
			// Without a project or either root folder, no root nodes are created and _Initialized
			// stays false, so the next call tries again.
			if (_RegioApplication.Project == null) return;
			if (_RegioApplication.Project.ProjectFolderRoot(ProjectResourceType.Layout) == null) return;
			if (_RegioApplication.Project.ProjectFolderRoot(ProjectResourceType.Layer) == null) return;

			ProjectFolder projLayoutFolder = _RegioApplication.Project.ProjectFolderRoot(ProjectResourceType.Layout).RootFolder;
			ProjectFolder projLayerFolder = _RegioApplication.Project.ProjectFolderRoot(ProjectResourceType.Layer).RootFolder;
			if (projLayoutFolder == null) return;
			if (projLayerFolder == null) return;

			// Baumknoten für die Layouts aktivieren.
			tvResources.Override.LabelEdit = DefaultableBoolean.True;
			// The root nodes use the root folder keys as node keys. LayoutRootKey, LayerRootKey
			// and IsRootFolderKey rely on this to recognise them. Their captions come from the
			// string table rather than from the folder names.
			UltraTreeNode layoutRoot = new UltraTreeNode(projLayoutFolder.Key, GuiManager.StringTable.Get("PrjExpl_TabCaption_Layout"));
			layoutRoot.Tag = projLayoutFolder;
			layoutRoot.Override.SelectionType = SelectType.Extended;
			layoutRoot.Override.ExpandedNodeAppearance.Image = FolderOpen;
			layoutRoot.Override.NodeAppearance.Image = FolderClosed;
			layoutRoot.Override.ReserveImageSpace = DefaultableBoolean.True;
			// Label editing is switched on for the whole tree but off for both roots, so the roots
			// cannot be renamed.
			layoutRoot.Override.LabelEdit = DefaultableBoolean.False;
			layoutRoot.Expanded = true;
			tvResources.Nodes.Add(layoutRoot);

            // Der "Layers" Knoten enthält die Layer und Thematische Ordner
            UltraTreeNode layerRoot = new UltraTreeNode(projLayerFolder.Key, GuiManager.StringTable.Get("PrjExpl_TabCaption_Layer"));
            layerRoot.Tag = projLayerFolder;
            layerRoot.Override.SelectionType = SelectType.Extended;
            layerRoot.Override.ExpandedNodeAppearance.Image = FolderOpen;
            layerRoot.Override.NodeAppearance.Image = FolderClosed;
            layerRoot.Override.ReserveImageSpace = DefaultableBoolean.True;
            layerRoot.Override.LabelEdit = DefaultableBoolean.False;
            layerRoot.Expanded = true;
            tvResources.Nodes.Add(layerRoot);


			// Set only after both roots exist. Clear checks it before removing nodes.
			_Initialized = true;
		}

		private void Clear()
		{
			// Does nothing when the tree was never initialized, so Reset and the ProjectLoaded
			// setter can call it freely.
			if (_Initialized)
			{
				tvResources.Nodes.Clear();
				_Initialized = false;
			}
		}

		private void RebuildTree()
		{
			// With no project there is nothing to show and the existing nodes stay untouched.
			if (_RegioApplication.Project == null) return;

			// Lock updating
			tvResources.BeginUpdate();
			try
			{
				// Save state
				SaveExpandedState();
				// The state must be saved before Reset discards the old nodes;
				// RestoreExpandedState later matches the new nodes by key.
				Reset();


				// Layout Ordner holen und anzeigen
				ProjectFolderTree folderTree = _RegioApplication.Project.ProjectFolderRoot(ProjectResourceType.Layout);
				ProjectFolderCollection folders = folderTree.Folders;
				// Folders come before resources because AddLayout and AddLayer look up their
				// folder node by key.
				AddFolders(folderTree.RootFolder.Key, folders);

                // Layer Ordner holen und anzeigen
                folderTree = _RegioApplication.Project.ProjectFolderRoot(ProjectResourceType.Layer);
                folders = folderTree.Folders;
                AddFolders(folderTree.RootFolder.Key, folders);

                // Neue Knoten holen, welche noch nicht existieren
				for (int i = 0; i < _RegioApplication.Project.Layouts.Count; ++i)
				{
					AddLayout(_RegioApplication.Project.Layouts[i]);
					// Refresh structures of given Layout
					if (_RegioApplication.Project.Layouts[i].IsLocalOpen)
					{
						// Only layouts open locally get structure nodes, and
						// RefreshLayoutStructure adds them only when a layout view exists for the
						// layout.
						RefreshLayoutStructure(_RegioApplication.Project.Layouts[i]);
					}
				}

                // Add complete project structure including alternatives
                List<Layer[]> layerStructures = _RegioApplication.Project.CreateLayerStructuresWithAlternatives();
                // Each array lists a base layer followed by its alternatives. Adding them in that
                // order puts the member node in the tree before AddLayer searches for it.
                for (int j = 0; j < layerStructures.Count; j++)
                {
                    Layer[] layerStructure = layerStructures[j];
                    for (int i = 0; i < layerStructure.Length; i++)
                    {
                        AddLayer(layerStructure[i]);
                    }
                }

                // Restore state
                RestoreExpandedState();
			}
			finally
			{
				// Unlock updating, also when rebuilding throws
				tvResources.EndUpdate();
			}
            // Sorting is reapplied after EndUpdate so that the newly added folder, layout and
            // layer nodes are ordered by the custom comparer.
            tvResources.RefreshSort();
		}

		private void Handle_ProjectExplorerControl_Resize(object sender, EventArgs e)
		{
			try
			{
				// The tree is pinned to the top-left corner and sized to the client area on every
				// resize.
				tvResources.Location = new Point(0, 0);
				tvResources.Size = this.ClientSize;
			}
			catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void InitImageList()
		{
			// Each Add appends at the next position, so the number stored after each call equals
			// the count of icons added before it. Inserting an icon in the middle shifts every
			// later number.
			_ImageList.ColorDepth = ColorDepth.Depth32Bit;
			_ImageList.ImageSize = new System.Drawing.Size(16, 16);
			_ImageList.Images.Add(IconResources.folder_open_16); 
			FolderOpen = 0;
			_ImageList.Images.Add(IconResources.folder_16);
			FolderClosed = 1;
			_ImageList.Images.Add(IconResources.document_earth_16);
			LayoutDocumentIcon = 2;
			_ImageList.Images.Add(IconResources.LayerTypePoint_16);
			LayerTypePoint = 3;
			_ImageList.Images.Add(IconResources.LayerTypePointLock_16);
			LayerTypePointLock = 4;
			_ImageList.Images.Add(IconResources.LayerTypeLine_16);
			LayerTypeLine = 5;
			_ImageList.Images.Add(IconResources.LayerTypeLineLock_16);
			LayerTypeLineLock = 6;
			_ImageList.Images.Add(IconResources.LayerTypeRegion_16);
			LayerTypeRegion = 7;
			_ImageList.Images.Add(IconResources.LayerTypeRegionLock_16);
			LayerTypeRegionLock = 8;
			_ImageList.Images.Add(IconResources.LayerTypeArea_16);
			LayerTypeArea = 9;
			_ImageList.Images.Add(IconResources.LayerTypeAreaLock_16);
			LayerTypeAreaLock = 10;
            _ImageList.Images.Add(IconResources.LayerTypeObject_16);
            LayerTypeObject = 11;
            _ImageList.Images.Add(IconResources.earth_16);
			Map = 12;
			_ImageList.Images.Add(IconResources.document_start_section_16);
			Section = 13;
			_ImageList.Images.Add(IconResources.document_empty_16);
			Page = 14;
			_ImageList.Images.Add(IconResources.Legend_16);
			Legend = 15;
			_ImageList.Images.Add(IconResources.text_16);
			Text = 16;
			_ImageList.Images.Add(IconResources.table_16);
			Table = 17;
			_ImageList.Images.Add(IconResources.chart_column_16);
			Chart = 18;
			_ImageList.Images.Add(IconResources.compass_16);
			NorthArrow = 19;
			_ImageList.Images.Add(IconResources.mapscale_16);
			Scale = 20;
			_ImageList.Images.Add(IconResources.list_style_numbered_16);
            TOC = 21;
            _ImageList.Images.Add(IconResources.LayerTypeRegionActive_16);
            LayerTypeRegionActive = 22;
            _ImageList.Images.Add(IconResources.LayerTypeAreaActive_16);
            LayerTypeAreaActive = 23;
		}

        /// <summary>
        /// Builds the structure shown when a view displays master pages. Each MarkedAsMasterPage
        /// gets a numbered section-icon node, and each visual element gets a node keyed by its
        /// KeyPath and tagged with its structure element. Page elements and everything below them
        /// are skipped. Section elements and unhandled types create no node, and their children are
        /// added directly to targetNode instead.
        /// </summary>
        private void AddMasterPageStructure(UltraTreeNode targetNode, ApiDocumentStructureElement layoutStructure)
		{
			if (layoutStructure.Children == null) return;

            foreach (ApiDocumentStructureElement child in layoutStructure.Children)
			{
				UltraTreeNode mapNode = null;
				bool addChildren = true;

				switch (child.Type)
				{
					case DocumentStructureElementType.Chart:
						mapNode = new UltraTreeNode(child.KeyPath, child.Name);
						mapNode.Override.NodeAppearance.Image = Chart;
						break;

					case DocumentStructureElementType.DataLegend:
						mapNode = new UltraTreeNode(child.KeyPath, child.Name);
						mapNode.Override.NodeAppearance.Image = Legend;
						break;

					case DocumentStructureElementType.Map:
						mapNode = new UltraTreeNode(child.KeyPath, child.Name);
						mapNode.Override.NodeAppearance.Image = Map;
						break;

					case DocumentStructureElementType.MarkedAsMasterPage:
						mapNode = new UltraTreeNode(child.KeyPath, child.Name);
						mapNode.Override.NodeAppearance.Image = Section;

                        // The number is written into the structure element's own Name as well as
                        // the node text. With _PageCounter at 1, a name N becomes "N 1" and the
                        // counter moves to 2.
                        child.Name = child.Name + " " + _PageCounter;
                        mapNode.Text = child.Name;
                        _PageCounter++;
						break;

					case DocumentStructureElementType.NorthArrow:
						mapNode = new UltraTreeNode(child.KeyPath, child.Name);
						mapNode.Override.NodeAppearance.Image = NorthArrow;
						break;

					case DocumentStructureElementType.Page:
						addChildren = false;
						break;

					case DocumentStructureElementType.Scale:
						mapNode = new UltraTreeNode(child.KeyPath, child.Name);
						mapNode.Override.NodeAppearance.Image = Scale;
						break;

					case DocumentStructureElementType.Table:
						mapNode = new UltraTreeNode(child.KeyPath, child.Name);
						mapNode.Override.NodeAppearance.Image = Table;
						break;

					case DocumentStructureElementType.Text:
						mapNode = new UltraTreeNode(child.KeyPath, child.Name);
						mapNode.Override.NodeAppearance.Image = Text;
						break;

                    case DocumentStructureElementType.TableOfContents:
                        mapNode = new UltraTreeNode(child.KeyPath, child.Name);
                        mapNode.Override.NodeAppearance.Image = TOC;
                        break;

					// No node is created for a section, so its children end up directly under the
					// node passed in.
					case DocumentStructureElementType.Section: break;
				}

				if (mapNode != null)
				{
					mapNode.Tag = child;
					// Sorting is switched off so that the element's children stay in document
					// order.
					mapNode.Override.Sort = SortType.None;
					// Children are added to the new node before the node itself joins the tree.
					AddMasterPageStructure(mapNode, child);
					targetNode.Nodes.Add(mapNode);
				}
				else if (addChildren)
				{
					AddMasterPageStructure(targetNode, child);
				}
			}
		}

        /// <summary>
        /// Builds the normal page view, the reverse of AddMasterPageStructure. The master page
        /// subtree is skipped, pages are numbered, and Section markers create no node but mark the
        /// next page as a section start. Example: children Section, Page, Page, Section, Page give
        /// page icons Section, Page, Section and names ending 1, 2 and 3.
        /// </summary>
        private void AddPageStructure(UltraTreeNode targetNode, ApiDocumentStructureElement layoutStructure)
		{
			if (layoutStructure.Children == null)  return;

            foreach (ApiDocumentStructureElement child in layoutStructure.Children)
			{
				UltraTreeNode mapNode = null;
				bool addChildren = true;

				switch (child.Type)
				{
					case DocumentStructureElementType.Chart:
						mapNode = new UltraTreeNode(child.KeyPath, child.Name);
						mapNode.Override.NodeAppearance.Image = Chart;
						break;

					case DocumentStructureElementType.DataLegend:
						mapNode = new UltraTreeNode(child.KeyPath, child.Name);
						mapNode.Override.NodeAppearance.Image = Legend;
						break;

					case DocumentStructureElementType.Map:
						mapNode = new UltraTreeNode(child.KeyPath, child.Name);
						mapNode.Override.NodeAppearance.Image = Map;
						break;

					// Masterpage wird mit ignoriert
					case DocumentStructureElementType.MarkedAsMasterPage:
						addChildren = false;
						break;

					case DocumentStructureElementType.NorthArrow:
						mapNode = new UltraTreeNode(child.KeyPath, child.Name);
						mapNode.Override.NodeAppearance.Image = NorthArrow;
						break;

					case DocumentStructureElementType.Page:
						mapNode = new UltraTreeNode(child.KeyPath, child.Name);

                        // The flag starts true in RefreshLayoutStructure, so the first page also
                        // gets the section icon even when no Section marker comes before it.
                        if (_FirstPageInSection) 
						{
							mapNode.Override.NodeAppearance.Image = Section;
							_FirstPageInSection = false;
						}
						else
						{
							mapNode.Override.NodeAppearance.Image = Page;
						}

                        child.Name = child.Name + " " + _PageCounter;
                        mapNode.Text = child.Name;
                        _PageCounter++;
						break;

					case DocumentStructureElementType.Scale:
						mapNode = new UltraTreeNode(child.KeyPath, child.Name);
						mapNode.Override.NodeAppearance.Image = Scale;
						break;

					case DocumentStructureElementType.Section:
						// A Section creates no node; its children are added directly to
						// targetNode, and the next Page found gets the section icon.
						_FirstPageInSection = true;
						break;

					case DocumentStructureElementType.Table:
						mapNode = new UltraTreeNode(child.KeyPath, child.Name);
						mapNode.Override.NodeAppearance.Image = Table;
						break;

                    case DocumentStructureElementType.TableOfContents:
                        mapNode = new UltraTreeNode(child.KeyPath, child.Name);
                        mapNode.Override.NodeAppearance.Image = TOC;
                        break;

				}

				if (mapNode != null)
				{
					mapNode.Tag = child;
					AddPageStructure(mapNode, child);
					targetNode.Nodes.Add(mapNode);
				}
				else if (addChildren)
				{
					AddPageStructure(targetNode, child);
				}
			}
		}

        /// <summary>
        /// Removes the child nodes of the given node from the TreeView.
        /// </summary>
        /// <param name="targetNode">node whose children are removed</param>
		private void RemoveStructure(UltraTreeNode targetNode)
		{
			// The whole selection is cleared, not just the nodes being removed.
			tvResources.SelectedNodes.Clear();
			targetNode.Nodes.Clear();
		}

        private string GetSelectedElementKeyPath()
        {
            // Expects at least one selected node. Handle_tree_MouseDown calls this only after
            // selecting the clicked structure node.
            if (tvResources.SelectedNodes[0].Tag is ApiDocumentStructureElement)
            {
                ApiDocumentStructureElement elementStruct = (ApiDocumentStructureElement)tvResources.SelectedNodes[0].Tag;
                return elementStruct.KeyPath;
            }
            return null;
        }

        private void Handle_tree_ControlAdded(object sender, ControlEventArgs e)
		{
			try
			{
				try
				{
					// The label editor added by the tree is recognised by its ToString text, and
					// its text box is limited to 64 characters. The inner catch swallows failures,
					// including a cast to TextBox that does not fit.
					if (e.Control.ToString() == "Infragistics.Win.UltraWinTree.LabelEditNode, Text: ")
					{
						((TextBox)e.Control).MaxLength = 64;
					}
				}
				catch { }
			}
			catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

        private void Handle_tree_DoubleClick(object sender, EventArgs e)
		{
			try
			{
                // Opening on double-click can be switched off by the host, and double-clicks that
                // did not start on a node are ignored.
                if (!_ThrowOpenEventOnDoubleClick) return;
                if (!_NodeClicked) return;

				// Only resource nodes are opened; a double-click on a folder or a structure node
				// raises nothing.
				string[] resources = GetSelectedResources();
				if (resources.Length > 0)
				{
					if (OpenResourcesClicked != null)
						OpenResourcesClicked(new object[] { resources });
				}
			}
			catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		#region Handle_tree_MouseDown
		private void Handle_tree_MouseDown(object sender, MouseEventArgs e)
		{
			try
			{
				UltraTreeNode node = tvResources.GetNodeFromPoint(e.X, e.Y);
				if (node != null)
				{
                    // Folders and structure nodes are always selected alone, so a folder is never
                    // mixed with resources in one selection.
                    if (node.Tag is ProjectFolder || node.Tag is ApiDocumentStructureElement)
					{
						tvResources.SelectedNodes.Clear();
						node.Selected = true;
					}
					else
					{
						// For a resource click, any selected folders or roots are dropped from the
						// selection. A right-click on an unselected resource replaces the
						// selection, while a right-click on an already selected one keeps a
						// multi-selection for the context menu.
						UnselectFolders();

						// Bei RMB alle anderen Unselektieren
						if (e.Button == MouseButtons.Right && !node.Selected)
						{ 
							tvResources.SelectedNodes.Clear();
							node.Selected = true;
						}
					}

					_NodeClicked = true;
                    if (node.Tag is ApiDocumentStructureElement)
                    {
                        // Clicking a structure node activates the matching layout element through
                        // ElementActivated.
                        SelectLayoutElement();
                    }
				}
				else
				{
					_NodeClicked = false;
				}

                // this fires the event which switches into edit mode in case of
                // running edit mode.
                bool lockContextMenu = Raise_QueryContextMenuLocked();

                // Menus are tried in a fixed order, layout first, then layer, then structure. The
                // selection decides the menu, not the node under the mouse, which MouseDown has
                // just made part of the selection.
                if (e.Button == MouseButtons.Right && !lockContextMenu)
				{
					if (IsLayoutOrLayoutFolderSelected())
					{
						_LayoutContextMenu.ShowPopup();
					}
					else if (IsLayerOrLayerFolderSelected())
					{
						_LayerContextMenu.ShowPopup();
					}
					else if (IsDocumentStructureElementSelected())
					{
						_DocStructureMenu.ShowPopup();
					}
				}
			} 
			catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}
		#endregion

		private void Handle_tree_ValidateLabelEdit(object sender, ValidateLabelEditEventArgs e)
		{
			try
			{
				// Duplicate names are checked only for folders, and only among the siblings of the
				// node being edited. Keeping the unchanged name is allowed, and the comparison is
				// case-sensitive.
				if (tvResources.ActiveNode != null)
				{
					if (IsFolderNode(tvResources.ActiveNode))
					{
						// Check, ob Name bereits existiert
						if (e.LabelEditText != tvResources.ActiveNode.Text &&
							FolderNameExists(e.LabelEditText, tvResources.ActiveNode.ParentNodesCollection) == true)
						{
							System.Windows.Forms.MessageBox.Show(	GuiManager.StringTable.Get("PrjExpl_msg_FolderExists"),
																	GuiManager.StringTable.Get("MsgTitle_Warning"),
																	MessageBoxButtons.OK, MessageBoxIcon.Warning);
							// Cancelling keeps the node in edit mode with the rejected text, so
							// the user can correct it.
							e.Cancel = true;
						}
					}
				}
			} 
			catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

        private void Handle_tree_BeforeLabelEdit(object sender, CancelableNodeEventArgs e)
        {
            // Structure nodes can never be renamed in the tree.
            if (e.TreeNode.Tag is ApiDocumentStructureElement)
            {
                e.Cancel = true;
            }
            else
            {
                _IsNodeInEditMode = true;
            }
        }


		private void Handle_tree_AfterLabelEdit(object sender, NodeEventArgs e)
		{
			try
			{
				// A folder rename raises FolderRenamed. A resource rename raises ResourceRenamed
				// and then shows the name the project actually holds, so a name the host rejected
				// or adjusted appears as stored. That re-read happens only when a handler is
				// attached.
				if (IsFolderNode(e.TreeNode))
				{
					ProjectFolder folder = (ProjectFolder)e.TreeNode.Tag;

					// Name des Layout-Folder wurde geändert.
					if (FolderRenamed != null)
					{
						FolderRenamed(new object[] { e.TreeNode.Key, e.TreeNode.Text, folder.ResourceType });
					}
				}
				else
				{
					// Name einer Resource wurde geändert (Layout, Netzwerk, etc...)
					if (ResourceRenamed != null)
					{
						ResourceRenamed(new object[] { e.TreeNode.Key, e.TreeNode.Text });
                        string resourceName = this.RegioApplication.Project.GetResource(e.TreeNode.Key).Name;
                        e.TreeNode.Text = resourceName;
					}
				}
                // Reset after either branch. If an exception happens earlier, the flag stays set
                // until the next successful edit.
                _IsNodeInEditMode = false;
            } 
			catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void Handle_tree_SelectionDragStart(object sender, EventArgs e)
		{
			try
			{
				ProjectFolder folder = null;
				ProjectResourceType SourceRT = (ProjectResourceType)(-1); // invalid
				string[] resources;

				// Entweder einen Ordner oder Ressource(n) selektiert
				UltraTreeNode node = GetSelectedFolder();
				// A single selected folder drags the folder together with the keys of all
				// resources below it. Otherwise the selected resources are dragged, and their type
				// is taken from the first key.
				if (node != null)
				{
					if (IsRootFolderKey(node.Key)) 
					{
						return; // Root-Ordner nicht verschiebbar
					}
					// Root nodes returned by GetSelectedFolder never reach this cast because of
					// the return above.
					folder = (ProjectFolder)node.Tag;
					resources = GetFolderResources(node.Key);
					SourceRT = folder.ResourceType;
				}
				else
				{
					resources = GetSelectedResources();
					if (resources.Length > 0)
					{
						SourceRT = ApiTools.GetResourceTypeOfKey(resources[0]);
					}
					else
					{
						// Nothing draggable is selected, so no drag starts.
						return;
					}
				}

				// The drag object carries the live SelectedNodes collection. DragOver and
				// DropNodes read the dragged nodes from it.
				ProjectExplorerDragObject DragData = new ProjectExplorerDragObject(tvResources.SelectedNodes, resources, 
																					SourceRT, folder);

				// Both effects are offered; Handle_tree_DragOver narrows them to Move for tree
				// nodes and Copy for files and templates.
				tvResources.DoDragDrop(DragData, DragDropEffects.Move | DragDropEffects.Copy);
			}
			catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void Handle_tree_DragOver(object sender, DragEventArgs e)
		{
			try
			{
				// Without any nodes there is nothing to drop onto, and the effect is left
				// unchanged.
				if (tvResources.Nodes.Count == 0) return;

				// DragEventArgs gives screen coordinates, so they are converted before the node
				// lookup.
				System.Drawing.Point p = tvResources.PointToClient(new Point(e.X, e.Y));
				UltraTreeNode node = tvResources.GetNodeFromPoint(p);
				bool DropOnExplorerRoot = false;
				bool IsProjectExplorerDrag = false;

				// Dragging within or from Project-Explorer?
				try   { IsProjectExplorerDrag = e.Data.GetDataPresent(typeof(ProjectExplorerDragObject)); }
				catch { IsProjectExplorerDrag = false; }

				// External drops, from the file system or the template explorer, can only target
				// layer folders. Over anything else, including a layout folder, the target is
				// switched to the layer root.
				if (IsProjectExplorerDrag == false)
				{
					// Sanity checks
					if ((node == null) || (IsFolderNode(node) == false))
					{
						DropOnExplorerRoot = true;
					}
					else
					{
						ProjectFolder folder = (ProjectFolder)node.Tag;
						if (folder.ResourceType == ProjectResourceType.Layout)
						{
							DropOnExplorerRoot = true;
						}
					}
				}

				if (DropOnExplorerRoot)
				{
					// Drag drop from Windows or Template-Explorer, use Layer root
					ResetDropNode();
					SetDropNode(tvResources.Nodes[LayerRootKey]);
					node = tvResources.Nodes[LayerRootKey];
				}
					

				// Allowed Drop-Target (folder, provided that source folder type == target folder type)

				e.Effect = DragDropEffects.None; // Disallowed
				// Every accepted case sets an effect and moves the highlight to the node; every
				// rejected case clears the highlight.
				if ((node != null) && IsFolderNode(node))
				{
					if (IsProjectExplorerDrag)
					{
						ProjectExplorerDragObject DragData = null;

						try   { DragData = (ProjectExplorerDragObject)e.Data.GetData(typeof(ProjectExplorerDragObject)); }
						catch { return; }

						// A drag from another control instance of this type would deliver its own
						// collection here; only the nodes inside it are inspected.
						SelectedNodesCollection nodes = (SelectedNodesCollection)DragData.SelectedNodes;
						if (nodes.Count > 0)
						{
							ProjectResourceType SourceRT = (ProjectResourceType)(-1); // invalid
							ProjectFolder SourceFolder = null;

							if ((nodes.Count == 1) && IsFolderNode(nodes[0]))	// dragging a single folder (not allowed onto it's own sub folder)
							{
								SourceFolder = (ProjectFolder)nodes[0].Tag;
								SourceRT = SourceFolder.ResourceType;
							}
							else
							{
                                // The type of the first node stands for the whole selection, which
                                // MouseDown keeps free of folders.
                                SourceRT = ApiTools.GetResourceTypeOfKey(nodes[0].Key); // dragging one ore more resources
							}

							// Nicht auf Root

							if (IsRootFolderKey(node.Key) && (IsRootFolderKey(node.Key, SourceRT) == false))
							{
								ResetDropNode();
								return;
							}


							// Falschen Typ verhindern

							if (node.Tag is ProjectFolder)
							{
								// The roots carry ProjectFolder tags too, so this type test also
								// keeps a layer drag out of the layout root and the other way
								// round.
								ProjectFolder TargetFolder = (ProjectFolder)node.Tag;
								if (TargetFolder.ResourceType != SourceRT)
								{
									ResetDropNode();
									return;
								}

								// The same IsFolderBelow test is applied again in DropNodes before
								// FolderMoved is raised, so hovering and dropping agree.
								if ((SourceFolder != null) && 
									SourceFolder.IsFolderBelow(TargetFolder))
								{
									ResetDropNode();
									return;
								}
							}
						}


						// OK

						e.Effect = DragDropEffects.Move;
						// The old highlight is reset before a new node is highlighted. Otherwise
						// the previous target would keep its highlight colours.
						if (!EqualsDropNode(node))
						{
							ResetDropNode();
						}
						SetDropNode(node);
					}
					else if (e.Data.GetDataPresent(DataFormats.FileDrop))
					{
						string[] resources = Shared.Tools.GetDroppedFiles(e.Data);
					    ArrayList files = new ArrayList(resources);
					    // Files are accepted if the application can import any of them as a
					    // template. Otherwise GuiTools decides whether any of them can be imported
					    // some other way; its error text is not used here.
					    if (_RegioApplication.CanImportAnyTemplateOf(resources))
						{
							e.Effect = DragDropEffects.Copy;
							if (!EqualsDropNode(node))
							{
								ResetDropNode();
							}
							SetDropNode(node);
						}
                        else
                        {
                            string error;
                            if (GuiTools.CanDragDropImportAny(files, out error))
                            {
                                e.Effect = DragDropEffects.Copy;
                                if (!EqualsDropNode(node))
                                {
                                    ResetDropNode();
                                }
                                SetDropNode(node);
                            }
                            else
                            {
                                ResetDropNode();
                            }
                        }
                    }
                    else if (SourceIsTemplateExplorer(e.Data))
                    {
                        // Lists coming from the template explorer are always accepted onto a
                        // folder as a copy.
                        e.Effect = DragDropEffects.Copy;
                        if (!EqualsDropNode(node))
                        {
                            ResetDropNode();
                        }
                        SetDropNode(node);
                    }
                    else
                    {
						ResetDropNode();
					}
				}
				else
				{
					ResetDropNode();
				}
			}
			catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void Handle_tree_DragDrop(object sender, DragEventArgs e)
		{
			try
			{
				// Tree-internal drags are handled completely by DropNodes, which also resets the
				// highlight.
				if (e.Data.GetDataPresent(typeof(ProjectExplorerDragObject)))
				{
					DropNodes(sender, e);
					return;
				}
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					// Both file drops and template explorer lists end up in DropLayers, which
					// reads the drop node highlighted during DragOver.
					DropLayers(sender, e);
                }
                if (SourceIsTemplateExplorer(e.Data))
                {
                    DropLayers(sender, e);
                }
				// Resetting here clears the highlight left by DragOver once the external drop has
				// been handled.
				ResetDropNode();
			}
			catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void Handle_tree_DragLeave(object sender, EventArgs e)
		{
			try
			{
				ResetDropNode();
			}
			catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

        private void Handle_tree_MouseMove(object sender, MouseEventArgs e)
        {
            // The mouse position is converted with this control's coordinates. That matches the
            // tree's coordinates because the Resize handler keeps the tree at 0,0.
            Point position = this.PointToClient(MousePosition);
            UltraTreeNode node = tvResources.GetNodeFromPoint(position);

            // Staying over the same node does nothing, so the preview is decoded once per node the
            // mouse enters.
            if (node == _LastLayoutNode) return;

            Layout layout = null;
            if (node != null && IsLayoutNode(node, out layout))
            {
                _LastLayoutNode = node;
                if (layout.Metadata.ContainsKey("LayoutPreview"))
                {
                    string baseCode64 = layout.Metadata["LayoutPreview"];
                    if (baseCode64.Trim() != "")
                    {
                        // The layout's "LayoutPreview" metadata holds the image as Base64 text.
                        // Blank values fall through to hiding the tooltip.
                        byte[] bytes = Shared.Tools.DecodeBase64(baseCode64);
                        Image image = null;
                        using (System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes))
                        {
                            using (Bitmap source = new Bitmap(ms))
                            {
                                // A Bitmap created from a stream needs that stream to stay open,
                                // so a copy is made. That lets both the stream and the first
                                // bitmap be disposed here.
                                image = new Bitmap(source);
                            }
                        }
                        // A single space is set as text so that the tooltip has something to show;
                        // the image is drawn by the owner-drawn ImageToolTip.
                        imageToolTip1.SetToolTip(tvResources, " ");
                        imageToolTip1.SetToolTipImage(tvResources, image);
                        imageToolTip1.Active = true;
                        return;
                    }
                }
            }
            // Leaving layout nodes, or reaching one without a preview, removes the tooltip and
            // forgets the last node, so coming back to it shows the preview again.
            imageToolTip1.SetToolTip(tvResources, null);
            imageToolTip1.SetToolTipImage(tvResources, null);
            imageToolTip1.Active = false;
            _LastLayoutNode = null;
        }

		#endregion

		#region inner event Handler ---------------------------------

		private void Handle_GuiComponentAccessor_ActivePageChanged(LayoutControl layoutControl)
		{
            // Page changes caused by this control's own ElementActivated event are ignored, so the
            // node the user clicked stays selected.
            if (_IAmSelectingAnElement) return;

            tvResources.SelectedNodes.Clear();
            // The structure is rebuilt before the page is searched, because the page set may have
            // changed.
            RefreshLayoutStructure(layoutControl.ApiLayout);
            UltraTreeNode node = tvResources.GetNodeByKey(layoutControl.ApiLayout.Key);
            ActivatePage(layoutControl.ActivePage, node);
		}

        private void Handle_GuiComponentAccessor_LayoutSelectionChanged(LayoutControl layoutControl)
		{
            if (_IAmSelectingAnElement) return;

            // A layout control without a layout has nothing to show in the tree.
            if (layoutControl.ApiLayout == null) return;
			RefreshLayoutStructure(layoutControl.ApiLayout);
			UltraTreeNode node = tvResources.GetNodeByKey(layoutControl.ApiLayout.Key);

            if (layoutControl.SelectedObjectCount >= 1)
			{
				// Layout-Elemente der aktiven Seite gemäß dem LayoutControl aktivieren.
				List<LayoutElement> layoutElements = new List<LayoutElement>();
                // Each selected object key is looked up on the active page; keys with no element
                // on that page, where the index is negative, are skipped.
                List<int> selectedObjectKeys = new List<int>(layoutControl.SelectedObjectKeys);
                foreach (int key in selectedObjectKeys)
                {
                    int index = layoutControl.ActivePage.GetElementIndex(key);
                    if (index >= 0)
                    {
                        LayoutElement le = layoutControl.ActivePage.Element(index);
                        if (le != null)
                        {
                            layoutElements.Add(le);
                        }
                    }
                }
                // If none of the elements has a node, ActivateStructureNode falls back to
                // selecting the active page.
                ActivateStructureNode(layoutElements.ToArray(), layoutControl.ActivePage, node);

            }
			else
			{
				// Anliegende Seite aktivieren.
                ActivatePage(layoutControl.ActivePage, node);
			}
		}

        private void Handle_GuiComponentAccessor_ActiveMapChanged(Layout layout)
        {
            if (_IAmSelectingAnElement) return;

            if (layout == null) return;

            // The layout passed in is rebuilt, while the map node is then searched under the
            // layout the activated map reports as its own.
            RefreshLayoutStructure(layout);
            Api.Map map = GuiComponentAccessor.Instance.ActivatedMap;

            if (map != null)
            {
                UltraTreeNode node = tvResources.GetNodeByKey(map.Layout.Key);
                // The map is searched as an element on its own page, so its node is found by
                // element key and page key.
                ActivateStructureNode(new LayoutElement[] { map, }, map.Page, node);
            }
        }
		#endregion

		#region ------------------------------------------------ CONTEXTMENU

        private void InitContextMenues()
        {
            // The toolbar manager is created here rather than in InitializeComponent, so this
            // method must run before anything uses ultraToolbarsManager1. It is part of components
            // and is released with them.
            this.ultraToolbarsManager1 = new UltraToolbarsManager(this.components);
            this.ultraToolbarsManager1.Style = GuiConstants.ContextMenuStyle;

            #region Init contextmenus
            UltraToolbar toolbar = new UltraToolbar("UltraToolbar1");

            _LayoutContextMenu = new PopupMenuTool("LayoutContextMenu");
            ButtonTool btnOpenLayout = new ButtonTool("OpenLayout");
            ButtonTool btnNewLayout = new ButtonTool("NewLayout");
            ButtonTool btnDeleteLayout = new ButtonTool("DeleteLayout");
            ButtonTool btnNewLayoutFolder = new ButtonTool("NewLayoutFolder");
            ButtonTool btnRenameLayout = new ButtonTool("RenameLayout");
            ButtonTool btnDuplicateLayout = new ButtonTool("DuplicateLayout");
            ButtonTool btnSaveLayoutToFile = new ButtonTool("SaveLayoutToFile");
            ButtonTool btnSaveLayoutAsTemplate = new ButtonTool("SaveLayoutAsTemplate");
            ButtonTool btnSaveLayoutAsDefaultTemplate = new ButtonTool("SaveLayoutAsDefaultTemplate");
            ButtonTool btnImportLayoutFromFile = new ButtonTool("ImportLayoutFromFile");
            ButtonTool btnImportLayoutFromTemplate = new ButtonTool("ImportLayoutFromTemplate");

            _LayerContextMenu = new PopupMenuTool("LayerContextMenu");
            ButtonTool btnOpenLayer = new ButtonTool("OpenLayer");
            ButtonTool btnOpenLayerDesign = new ButtonTool("OpenLayerDesign");
            ButtonTool btnDeleteLayer = new ButtonTool("DeleteLayer");
            ButtonTool btnNewLayerFolder = new ButtonTool("NewLayerFolder");
            ButtonTool btnRenameLayer = new ButtonTool("RenameLayer");
            ButtonTool btnCopyLayer = new ButtonTool("CopyLayer");
            ButtonTool btnPasteLayer = new ButtonTool("PasteLayer");
            ButtonTool btnExportLayer = new ButtonTool("ExportLayer");
            ButtonTool btnCreateLayerCentroidLayer = new ButtonTool("CreateCentroidLayer");
            // The three aggregation tools exist only when the "District" feature is supported.
            // Every later use of them is guarded by the same feature check.
            ButtonTool btnNewAggregation = null;
            ButtonTool btnActivateAggregation = null;
            ButtonTool btnDuplicateActiveAggregation = null;
            if (FeatureManager.SupportsFeature("District"))
            {
                btnActivateAggregation = new ButtonTool("ActivateAggregation");
                btnNewAggregation = new ButtonTool("NewAggregation");
                btnDuplicateActiveAggregation = new ButtonTool("DuplicateActiveAggregation");
            }

            _DocStructureMenu = new PopupMenuTool("DocStructureMenu");
            ButtonTool btnDocStructureMenu_Delete = new ButtonTool("DocCtxMnu_Delete");
            ButtonTool btnDocStructureMenu_NewPage = new ButtonTool("DocCtxMnu_NewPage");
            ButtonTool btnDocStructureMenu_NewSection = new ButtonTool("DocCtxMnu_NewSection");
            ButtonTool btnDocStructureMenu_DuplicatePage = new ButtonTool("DocCtxMnu_DuplicatePage");
            ButtonTool btnDocStructureMenu_DuplicateSection = new ButtonTool("DocCtxMnu_DuplicateSection");
            StateButtonTool btnDocStructureMenu_MasterPage = new StateButtonTool("DocCtxMnu_MasterPage");
            StateButtonTool btnDocStructureMenu_FullScreenMap = new StateButtonTool("DocCtxMnu_FullScreenMap");
            #endregion

            #region Toolbar init
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit();
            this.SuspendLayout();

            // The manager needs a container to attach its popup menus to.
            ultraToolbarsManager1.DockWithinContainer = this;
            ultraToolbarsManager1.ShowFullMenusDelay = 500;

            toolbar.DockedColumn = 0;
            toolbar.DockedRow = 0;
            toolbar.Text = "UltraToolbar1";

            // Every tool is registered with the manager before it is placed in a popup menu. The
            // keys given here are the names that BeforePopup and the click dispatch look up later.
            ultraToolbarsManager1.Tools.AddRange(new ToolBase[] { _LayoutContextMenu, btnOpenLayout, btnNewLayout, btnDeleteLayout,
                                btnNewLayoutFolder, btnRenameLayout, btnDuplicateLayout, btnSaveLayoutToFile, btnSaveLayoutAsTemplate,
                                btnSaveLayoutAsDefaultTemplate, btnImportLayoutFromFile, btnImportLayoutFromTemplate });
            ultraToolbarsManager1.Tools.AddRange(new ToolBase[] { _LayerContextMenu, 
                                btnOpenLayer, btnOpenLayerDesign, btnDeleteLayer, btnNewLayerFolder, btnRenameLayer, btnCopyLayer,
                                btnPasteLayer, btnCreateLayerCentroidLayer, btnExportLayer });
            ultraToolbarsManager1.Tools.AddRange(new ToolBase[] {
                                _DocStructureMenu, btnDocStructureMenu_Delete, btnDocStructureMenu_NewPage, btnDocStructureMenu_NewSection, 
                                    btnDocStructureMenu_DuplicatePage, btnDocStructureMenu_DuplicateSection, btnDocStructureMenu_MasterPage, 
                                    btnDocStructureMenu_FullScreenMap});
            if (FeatureManager.SupportsFeature("District"))
            {
                ultraToolbarsManager1.Tools.AddRange(new ToolBase[] { btnActivateAggregation, btnNewAggregation, btnDuplicateActiveAggregation });
            }

            // Only the two resource menus are placed on the toolbar; the structure menu exists
            // only in the manager's tools.
            toolbar.Tools.AddRange(new ToolBase[] { _LayoutContextMenu, _LayerContextMenu });

            // Add toolbar to manager
            ultraToolbarsManager1.Toolbars.AddRange(new UltraToolbar[] { toolbar });
            #endregion

            #region DocStructureMenu
            _DocStructureMenu.SharedProps.Caption = "DocStructureMenu";
            _DocStructureMenu.Tools.AddRange(new ToolBase[] {
                                    btnDocStructureMenu_Delete, btnDocStructureMenu_NewPage, btnDocStructureMenu_NewSection, 
                                    btnDocStructureMenu_DuplicatePage, btnDocStructureMenu_DuplicateSection, btnDocStructureMenu_MasterPage, 
                                    btnDocStructureMenu_FullScreenMap});
            btnDocStructureMenu_Delete.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_Delete");
            // The structure menu tools have their own click handlers instead of
            // Handle_ContextMenu_Click, because they act on the activated layout view rather than
            // on project resources.
            btnDocStructureMenu_Delete.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(CtxMnu_Delete_ToolClick);
            btnDocStructureMenu_NewPage.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_NewPage");
            btnDocStructureMenu_NewPage.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(CtxMnu_NewPage_ToolClick);
            btnDocStructureMenu_NewSection.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_NewSection");
            btnDocStructureMenu_NewSection.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(CtxMnu_NewSection_ToolClick);
            btnDocStructureMenu_DuplicatePage.SharedProps.Caption = GuiManager.StringTable.Get("tbLayoutNavigationDuplicatePage_Caption");
            btnDocStructureMenu_DuplicatePage.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(CtxMnu_DuplicatePage_ToolClick);
            btnDocStructureMenu_DuplicateSection.SharedProps.Caption = GuiManager.StringTable.Get("tbLayoutNavigationDuplicateSection_Caption");
            btnDocStructureMenu_DuplicateSection.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(CtxMnu_DuplicateSection_ToolClick);
            btnDocStructureMenu_MasterPage.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_MasterPage");
            btnDocStructureMenu_MasterPage.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(CtxMnu_MasterPage_ToolClick);
            btnDocStructureMenu_FullScreenMap.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_MapMaximized");
            btnDocStructureMenu_FullScreenMap.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(CtxMnu_FullScreenMap_ToolClick);
            #endregion

            #region LayoutContextMenu
            _LayoutContextMenu.SharedProps.Caption = "LayoutContextMenu";
            // The layout menu reuses the NewPage and MasterPage tools of the structure menu. A
            // click on them therefore reaches CtxMnu_NewPage_ToolClick and
            // CtxMnu_MasterPage_ToolClick, which handle a selected layout node as well.
            _LayoutContextMenu.Tools.AddRange(new ToolBase[] { 
                                btnOpenLayout, btnDeleteLayout, btnRenameLayout, btnNewLayout, btnNewLayoutFolder,
                                btnDuplicateLayout, btnSaveLayoutAsTemplate, btnSaveLayoutAsDefaultTemplate, 
                                btnImportLayoutFromTemplate, btnSaveLayoutToFile, btnImportLayoutFromFile, 
                                btnDocStructureMenu_NewPage, btnDocStructureMenu_MasterPage});

            btnOpenLayout.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxOpenLayout");
            btnOpenLayout.SharedProps.AppearancesSmall.Appearance.Image = IconResources.document_earth_16;
            btnOpenLayout.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            btnNewLayout.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxNewLayout");
            btnNewLayout.SharedProps.AppearancesSmall.Appearance.Image = IconResources.document_empty_16;
            btnNewLayout.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            btnDeleteLayout.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxDeleteLayout");
            btnDeleteLayout.SharedProps.AppearancesSmall.Appearance.Image = IconResources.delete_16;
            btnDeleteLayout.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            btnNewLayoutFolder.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxNewFolder");
            btnNewLayoutFolder.SharedProps.AppearancesSmall.Appearance.Image = IconResources.folder_new_16;
            btnNewLayoutFolder.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            btnRenameLayout.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxRename");
            btnRenameLayout.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            btnDuplicateLayout.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxDuplicateLayout");
            btnDuplicateLayout.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            btnSaveLayoutToFile.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxExportLayoutToFile_Inactive");
            // Export captions start in their "_Inactive" form. BeforePopup switches them to the
            // "_Active" form with the layout or layer name when exactly one resource is selected.
            btnSaveLayoutToFile.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            btnSaveLayoutAsTemplate.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxExportLayoutAsTemplate_Inactive");
            btnSaveLayoutAsTemplate.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            btnSaveLayoutAsDefaultTemplate.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxExportLayoutAsDefaultTemplate_Inactive");
            btnSaveLayoutAsDefaultTemplate.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            btnImportLayoutFromFile.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxImportLayoutFromFile");
            btnImportLayoutFromFile.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            btnImportLayoutFromTemplate.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxImportLayoutFromTemplate");
            btnImportLayoutFromTemplate.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            #endregion

            #region LayerContextMenu
            _LayerContextMenu.SharedProps.Caption = "LayerContextMenu";
            _LayerContextMenu.Tools.AddRange(new ToolBase[] { 
                                btnOpenLayer, btnOpenLayerDesign, btnDeleteLayer, btnRenameLayer, btnNewLayerFolder, btnCopyLayer,
                                btnPasteLayer, btnExportLayer, btnCreateLayerCentroidLayer});

            // The aggregation tools are appended after the common layer tools, so NewAggregation
            // opens its own group below.
            if (FeatureManager.SupportsFeature("District"))
            {
                _LayerContextMenu.Tools.AddRange(new ToolBase[] { btnNewAggregation, btnActivateAggregation, btnDuplicateActiveAggregation });
            }

            btnOpenLayer.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxOpenLayer");
            btnOpenLayer.SharedProps.AppearancesSmall.Appearance.Image = IconResources.window_table_16;
            btnOpenLayer.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            btnOpenLayerDesign.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxOpenLayerDesign");
            btnOpenLayerDesign.SharedProps.AppearancesSmall.Appearance.Image = IconResources.window_table_16;
            btnOpenLayerDesign.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            btnDeleteLayer.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxDeleteLayer");
            btnDeleteLayer.SharedProps.AppearancesSmall.Appearance.Image = IconResources.delete_16;
            btnDeleteLayer.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            btnNewLayerFolder.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxNewFolder");
            btnNewLayerFolder.SharedProps.AppearancesSmall.Appearance.Image = IconResources.folder_new_16;
            btnNewLayerFolder.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            btnRenameLayer.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxRename");
            btnRenameLayer.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            btnCopyLayer.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxCopyLayer_Inactive");
            btnCopyLayer.SharedProps.AppearancesSmall.Appearance.Image = IconResources.copy_16;
            btnCopyLayer.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            btnPasteLayer.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxPasteLayer");
            btnPasteLayer.SharedProps.AppearancesSmall.Appearance.Image = IconResources.clipboard_paste_16;
            btnPasteLayer.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            btnExportLayer.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxExportLayer_Inactive");
            btnExportLayer.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            btnCreateLayerCentroidLayer.SharedProps.Caption = GuiManager.StringTable.Get("TA_CreateCentroidLayer");
            btnCreateLayerCentroidLayer.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            if (FeatureManager.SupportsFeature("District"))
            {
                btnNewAggregation.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxNewAggregation");
                btnNewAggregation.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
                btnDuplicateActiveAggregation.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxDuplicateAggregation");
                btnDuplicateActiveAggregation.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
                btnActivateAggregation.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxActivateAggregation");
                btnActivateAggregation.ToolClick += new ToolClickEventHandler(Handle_ContextMenu_Click);
            }
            #endregion

            // IsFirstInGroup puts a separator line above these items.
            _LayoutContextMenu.Tools["DuplicateLayout"].InstanceProps.IsFirstInGroup = true;
            _LayoutContextMenu.Tools["SaveLayoutAsTemplate"].InstanceProps.IsFirstInGroup = true;
            _LayoutContextMenu.Tools["DocCtxMnu_NewPage"].InstanceProps.IsFirstInGroup = true;

            _LayerContextMenu.Tools["CopyLayer"].InstanceProps.IsFirstInGroup = true;
            if (FeatureManager.SupportsFeature("District"))
            {
                _LayerContextMenu.Tools["NewAggregation"].InstanceProps.IsFirstInGroup = true;
            }

            // One handler serves all three menus and tells them apart by the tool key. It
            // recomputes the enabled states every time a menu opens.
            _LayoutContextMenu.BeforeToolDropdown += new BeforeToolDropdownEventHandler(Handle_ContextMenu_BeforePopup);
            _LayerContextMenu.BeforeToolDropdown += new BeforeToolDropdownEventHandler(Handle_ContextMenu_BeforePopup);
            _DocStructureMenu.BeforeToolDropdown += new BeforeToolDropdownEventHandler(Handle_ContextMenu_BeforePopup);

            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
            this.ResumeLayout(false);
        }

        private void Handle_ContextMenu_BeforePopup(object sender, BeforeToolDropdownEventArgs e)
        {
            try
            {
                // The layout menu first disables everything and resets the captions, then enables
                // items from the selection. An item is enabled only if the plugin controller has
                // not already fixed its state; IsToolEnabledStateDefinedByPlugin then sets that
                // state itself.
                if (e.Tool.Key == "LayoutContextMenu")
                {
                     // Soft-reset all
                    _LayoutContextMenu.Tools["DocCtxMnu_NewPage"].SharedProps.Enabled = false;
                    _LayoutContextMenu.Tools["DocCtxMnu_MasterPage"].SharedProps.Enabled = false;

                    _LayoutContextMenu.Tools["OpenLayout"].SharedProps.Enabled = false;
                    _LayoutContextMenu.Tools["NewLayout"].SharedProps.Enabled = false;
                    _LayoutContextMenu.Tools["DeleteLayout"].SharedProps.Enabled = false;
                    _LayoutContextMenu.Tools["NewLayoutFolder"].SharedProps.Enabled = false;
                    _LayoutContextMenu.Tools["RenameLayout"].SharedProps.Enabled = false;
                    _LayoutContextMenu.Tools["DuplicateLayout"].SharedProps.Enabled = false;
                    _LayoutContextMenu.Tools["SaveLayoutToFile"].SharedProps.Enabled = false;
                    _LayoutContextMenu.Tools["SaveLayoutAsTemplate"].SharedProps.Enabled = false;
                    _LayoutContextMenu.Tools["SaveLayoutAsDefaultTemplate"].SharedProps.Enabled = false;
                    _LayoutContextMenu.Tools["ImportLayoutFromFile"].SharedProps.Enabled = false;
                    _LayoutContextMenu.Tools["ImportLayoutFromTemplate"].SharedProps.Enabled = false;

                        // Disable text dependent
                    _LayoutContextMenu.Tools["SaveLayoutToFile"].SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxExportLayoutToFile_Inactive");
                    _LayoutContextMenu.Tools["SaveLayoutAsTemplate"].SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxExportLayoutAsTemplate_Inactive");
                    _LayoutContextMenu.Tools["SaveLayoutAsDefaultTemplate"].SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxExportLayoutAsDefaultTemplate_Inactive");

                    // Selectively enable
                    if (!ProjectLoaded || (tvResources.SelectedNodes.Count == 0)) return;

                    // A single layout folder or the layout root counts as a folder target. Any
                    // other selection is treated as a resource selection.
                    bool ParentIsFolder = IsOneFolderSelected(ProjectResourceType.Layout) || IsRootSelected(ProjectResourceType.Layout);

                    if (ParentIsFolder)
                    {
                        // Can always create new folder and insert layout
                        if (!IsToolEnabledStateDefinedByPlugin(_LayoutContextMenu, "NewLayout")) _LayoutContextMenu.Tools["NewLayout"].SharedProps.Enabled = true;
                        if (!IsToolEnabledStateDefinedByPlugin(_LayoutContextMenu, "NewLayoutFolder")) _LayoutContextMenu.Tools["NewLayoutFolder"].SharedProps.Enabled = true;
                        if (!IsToolEnabledStateDefinedByPlugin(_LayoutContextMenu, "ImportLayoutFromFile")) _LayoutContextMenu.Tools["ImportLayoutFromFile"].SharedProps.Enabled = true;
                        if (!IsToolEnabledStateDefinedByPlugin(_LayoutContextMenu, "ImportLayoutFromTemplate")) _LayoutContextMenu.Tools["ImportLayoutFromTemplate"].SharedProps.Enabled = true;

                        // The root accepts new layouts, folders and imports, but it cannot be
                        // deleted or renamed.
                        if (!IsRootSelected(ProjectResourceType.Layout))
                        {
                            // But not delete or rename root folder
                            if (!IsToolEnabledStateDefinedByPlugin(_LayoutContextMenu, "DeleteLayout")) _LayoutContextMenu.Tools["DeleteLayout"].SharedProps.Enabled = true;
                            if (!IsToolEnabledStateDefinedByPlugin(_LayoutContextMenu, "RenameLayout")) _LayoutContextMenu.Tools["RenameLayout"].SharedProps.Enabled = true;
                        }
                    }
                    else
                    {
                        if (IsAtLeastOneResourceSelected(ProjectResourceType.Layout))
                        {
                            if (!IsToolEnabledStateDefinedByPlugin(_LayoutContextMenu, "OpenLayout")) _LayoutContextMenu.Tools["OpenLayout"].SharedProps.Enabled = true;
                            if (!IsToolEnabledStateDefinedByPlugin(_LayoutContextMenu, "DeleteLayout")) _LayoutContextMenu.Tools["DeleteLayout"].SharedProps.Enabled = true;
                        }

                        if (IsOneResourceSelected(ProjectResourceType.Layout))
                        {
                            // The first selected node's text is inserted into the export captions,
                            // for example "export N" when the layout is named N.
                            string layoutName = tvResources.SelectedNodes[0].Text;
                            if (!IsToolEnabledStateDefinedByPlugin(_LayoutContextMenu, "RenameLayout")) _LayoutContextMenu.Tools["RenameLayout"].SharedProps.Enabled = true;
                            if (!IsToolEnabledStateDefinedByPlugin(_LayoutContextMenu, "DuplicateLayout")) _LayoutContextMenu.Tools["DuplicateLayout"].SharedProps.Enabled = true;
                            if (!IsToolEnabledStateDefinedByPlugin(_LayoutContextMenu, "SaveLayoutToFile")) _LayoutContextMenu.Tools["SaveLayoutToFile"].SharedProps.Enabled = true;
                            if (!IsToolEnabledStateDefinedByPlugin(_LayoutContextMenu, "SaveLayoutAsTemplate"))
                            {
                                _LayoutContextMenu.Tools["SaveLayoutAsTemplate"].SharedProps.Enabled = true;
                                // The default-template export follows the template export's plugin
                                // state rather than being checked separately.
                                _LayoutContextMenu.Tools["SaveLayoutAsDefaultTemplate"].SharedProps.Enabled = true;
                            }

                            _LayoutContextMenu.Tools["SaveLayoutToFile"].SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxExportLayoutToFile_Active", layoutName);
                            _LayoutContextMenu.Tools["SaveLayoutAsTemplate"].SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxExportLayoutAsTemplate_Active", layoutName);
                            _LayoutContextMenu.Tools["SaveLayoutAsDefaultTemplate"].SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxExportLayoutAsDefaultTemplate_Active", layoutName);
                        }

                        // Page commands are offered only when the single selected layout is the
                        // one currently activated in a view, and the master page check mark
                        // mirrors that view.
                        if (tvResources.SelectedNodes.Count == 1 && tvResources.SelectedNodes[0].Tag is Layout &&
                            GuiComponentAccessor.Instance.ActivatedLayout != null &&
                            ((Layout)tvResources.SelectedNodes[0].Tag).Key.Equals(GuiComponentAccessor.Instance.ActivatedLayout.Key))
                        {
                            // Bei einem aktiven Selektierten Layout die Seiten-Operationen freigeben
                            _LayoutContextMenu.Tools["DocCtxMnu_NewPage"].SharedProps.Enabled = true;
                            _LayoutContextMenu.Tools["DocCtxMnu_MasterPage"].SharedProps.Enabled = true;
                            ((StateButtonTool)_LayoutContextMenu.Tools["DocCtxMnu_MasterPage"]).Checked = ((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ShowMasterPage;
                        }
                    }
                }
                else if (e.Tool.Key == "LayerContextMenu")
                {
                    // Soft-Reset all
                    _LayerContextMenu.Tools["OpenLayer"].SharedProps.Enabled = false;
                    _LayerContextMenu.Tools["OpenLayerDesign"].SharedProps.Enabled = false;
                    _LayerContextMenu.Tools["DeleteLayer"].SharedProps.Enabled = false;
                    _LayerContextMenu.Tools["NewLayerFolder"].SharedProps.Enabled = false;
                    _LayerContextMenu.Tools["RenameLayer"].SharedProps.Enabled = false;
                    _LayerContextMenu.Tools["CopyLayer"].SharedProps.Enabled = false;
                    _LayerContextMenu.Tools["PasteLayer"].SharedProps.Enabled = false;
                    _LayerContextMenu.Tools["ExportLayer"].SharedProps.Enabled = false;
                    _LayerContextMenu.Tools["CreateCentroidLayer"].SharedProps.Enabled = false;
                    // The centroid command stays hidden unless the first selected node is an area
                    // layer. This is decided before the ProjectLoaded check, so it applies even
                    // without a project.
                    _LayerContextMenu.Tools["CreateCentroidLayer"].SharedProps.Visible = false;
                    if (FeatureManager.SupportsFeature("District"))
                    {
                        _LayerContextMenu.Tools["NewAggregation"].SharedProps.Enabled = false;
                        _LayerContextMenu.Tools["DuplicateActiveAggregation"].SharedProps.Enabled = false;
                        _LayerContextMenu.Tools["ActivateAggregation"].SharedProps.Enabled = false;
                    }
                    if (tvResources.SelectedNodes.Count > 0)
                    {
                        UltraTreeNode utn = tvResources.SelectedNodes[0];
                        if ((utn.Tag is Layer) && (((Layer)utn.Tag).Type == LayerType.Area))
                        {
                            _LayerContextMenu.Tools["CreateCentroidLayer"].SharedProps.Enabled = true;
                            _LayerContextMenu.Tools["CreateCentroidLayer"].SharedProps.Visible = true;
                        }
                    }
                    // The captions return to their inactive form on every opening, so a caption
                    // with a stale layer name does not survive a selection change.
                    _LayerContextMenu.Tools["CopyLayer"].SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxCopyLayer_Inactive");
                    _LayerContextMenu.Tools["ExportLayer"].SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxExportLayer_Inactive");

                    // Selectively enable
                    if (!ProjectLoaded) return;

                    // Special case, Paste as a member layer needs active selection only for member layers

                    if (IsLayerTemplateInClipboard())
                    {
                        // Paste depends only on the clipboard content, not on the selection.
                        if (!IsToolEnabledStateDefinedByPlugin(_LayerContextMenu, "PasteLayer"))
                            _LayerContextMenu.Tools["PasteLayer"].SharedProps.Enabled = true;
                    }

                    // As with layouts, a single layer folder or the layer root counts as a folder
                    // target.
                    bool ParentIsFolder = IsOneFolderSelected(ProjectResourceType.Layer) || IsRootSelected(ProjectResourceType.Layer);

                    if (ParentIsFolder)
                    {
                        if (!IsToolEnabledStateDefinedByPlugin(_LayerContextMenu, "NewLayerFolder")) _LayerContextMenu.Tools["NewLayerFolder"].SharedProps.Enabled = true;

                        if (!IsRootSelected(ProjectResourceType.Layer))
                        {
                            if (!IsToolEnabledStateDefinedByPlugin(_LayerContextMenu, "DeleteLayer")) _LayerContextMenu.Tools["DeleteLayer"].SharedProps.Enabled = true;
                            if (!IsToolEnabledStateDefinedByPlugin(_LayerContextMenu, "RenameLayer")) _LayerContextMenu.Tools["RenameLayer"].SharedProps.Enabled = true;
                        }
                    }
                    else
                    {
                        if (IsAtLeastOneResourceSelected(ProjectResourceType.Layer))
                        {
                            if (!IsToolEnabledStateDefinedByPlugin(_LayerContextMenu, "OpenLayer")) _LayerContextMenu.Tools["OpenLayer"].SharedProps.Enabled = true;

                            if (!IsToolEnabledStateDefinedByPlugin(_LayerContextMenu, "OpenLayerDesign"))
                            {
                                // The first selected node is used to decide the design command.
                                // Object layers have no design view, so the command stays disabled
                                // for them.
                                Layer layer = (Layer)tvResources.SelectedNodes[0].Tag;
                                if (layer.Type != LayerType.Object)
                                {
                                    _LayerContextMenu.Tools["OpenLayerDesign"].SharedProps.Enabled = true;
                                }
                            }

                            // Delete is turned off when the first two selected layers both have a
                            // member layer, which are the layers AddLayer placed under another
                            // layer's node.
                            if (!IsToolEnabledStateDefinedByPlugin(_LayerContextMenu, "DeleteLayer")) _LayerContextMenu.Tools["DeleteLayer"].SharedProps.Enabled = !AreMultipleOwnerLayersSelected();
                        }
                        if (IsOneResourceSelected(ProjectResourceType.Layer))
                        {
                            string layerName = tvResources.SelectedNodes[0].Text;

                            if (!IsToolEnabledStateDefinedByPlugin(_LayerContextMenu, "RenameLayer")) _LayerContextMenu.Tools["RenameLayer"].SharedProps.Enabled = true;
                            if (!IsToolEnabledStateDefinedByPlugin(_LayerContextMenu, "CopyLayer")) _LayerContextMenu.Tools["CopyLayer"].SharedProps.Enabled = true;
                            if (!IsToolEnabledStateDefinedByPlugin(_LayerContextMenu, "ExportLayer")) _LayerContextMenu.Tools["ExportLayer"].SharedProps.Enabled = true;
                            // The aggregation items ignore plugin state. Activate is offered for
                            // an alternative owner; DuplicateActive for a layer with a member
                            // layer that is not an alternative owner; New for any layer with an
                            // owner layer.
                            if (FeatureManager.SupportsFeature("District"))
                            {
                                // Check if alternatives are present
                                Layer node = (Layer)tvResources.SelectedNodes[0].Tag;
                                if (node.IsAlternativeOwner)
                                {
                                    _LayerContextMenu.Tools["ActivateAggregation"].SharedProps.Enabled = true;
                                }
                                else if (node.MemberLayer != null)
                                {
                                    _LayerContextMenu.Tools["DuplicateActiveAggregation"].SharedProps.Enabled = true;
                                }
                                if (node.OwnerLayer != null)
                                {
                                    _LayerContextMenu.Tools["NewAggregation"].SharedProps.Enabled = true;
                                }
                            }
                            _LayerContextMenu.Tools["CopyLayer"].SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxCopyLayer_Active", layerName);
                            _LayerContextMenu.Tools["ExportLayer"].SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxExportLayer_Active", layerName);
                        }
                    }
                }
                else if (e.Tool.Key == "DocStructureMenu")
                {
                    // Get the currently selected node
                    if (tvResources.SelectedNodes.Count > 0)
                    {
                        // The structure menu has no reset step. Each branch below sets every item
                        // it depends on, but when the first selected node is not a structure node,
                        // the previous states remain.
                        UltraTreeNode node = tvResources.SelectedNodes[0];
                        if (node.Tag is ApiDocumentStructureElement)
                        {
                            // Enable menu items depending on selected node.
                            ApiDocumentStructureElement el = (ApiDocumentStructureElement)node.Tag;

                            // Fullscreen only activate for maps
                            if (el.Type == DocumentStructureElementType.Map)
                            {
                                // The full-screen check mark shows whether the activated layout
                                // view currently has a maximized map.
                                _DocStructureMenu.Tools["DocCtxMnu_FullScreenMap"].SharedProps.Enabled = true;
                                ((StateButtonTool)_DocStructureMenu.Tools["DocCtxMnu_FullScreenMap"]).Checked = ((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).MaximizedMap != null;
                            }
                            else
                            {
                                _DocStructureMenu.Tools["DocCtxMnu_FullScreenMap"].SharedProps.Enabled = false;
                                ((StateButtonTool)_DocStructureMenu.Tools["DocCtxMnu_FullScreenMap"]).Checked = false;
                            }

                            // Master pages cannot be deleted; CtxMnu_Delete_ToolClick repeats this
                            // rule.
                            if (el.Type == DocumentStructureElementType.MarkedAsMasterPage || el.Type == DocumentStructureElementType.MasterPage)
                            {
                                _DocStructureMenu.Tools["DocCtxMnu_Delete"].SharedProps.Enabled = false;
                            }
                            else
                            {
                                _DocStructureMenu.Tools["DocCtxMnu_Delete"].SharedProps.Enabled = true;
                            }

                            // Some items are only visible, if a page is selected
                            if (el.Type == DocumentStructureElementType.Page || el.Type == DocumentStructureElementType.Section)
                            {
                                // Page and section commands are offered for Page and Section
                                // nodes. A section then loses NewSection again below.
                                _DocStructureMenu.Tools["DocCtxMnu_NewSection"].SharedProps.Enabled = true;
                                _DocStructureMenu.Tools["DocCtxMnu_MasterPage"].SharedProps.Enabled = true;
                                _DocStructureMenu.Tools["DocCtxMnu_NewPage"].SharedProps.Enabled = true;
                                _DocStructureMenu.Tools["DocCtxMnu_DuplicatePage"].SharedProps.Enabled = true;
                                _DocStructureMenu.Tools["DocCtxMnu_DuplicateSection"].SharedProps.Enabled = true;
                            }
                            else
                            {
                                _DocStructureMenu.Tools["DocCtxMnu_NewSection"].SharedProps.Enabled = false;
                                _DocStructureMenu.Tools["DocCtxMnu_MasterPage"].SharedProps.Enabled = false;
                                _DocStructureMenu.Tools["DocCtxMnu_NewPage"].SharedProps.Enabled = false;
                                _DocStructureMenu.Tools["DocCtxMnu_DuplicatePage"].SharedProps.Enabled = false;
                                _DocStructureMenu.Tools["DocCtxMnu_DuplicateSection"].SharedProps.Enabled = false;
                            }
                            if (el.Type == DocumentStructureElementType.Section)
                            {
                                // We cannot add sections to Sections
                                _DocStructureMenu.Tools["DocCtxMnu_NewSection"].SharedProps.Enabled = false;
                            }

                            // The master page toggle acts on the activated view, so it is enabled
                            // only when the structure node belongs to the layout of that view.
                            if (((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ApiLayout.Key.Equals(((ApiDocumentStructureElement)node.Tag).LayoutKey))
                            {
                                // Set master page button state
                                ((StateButtonTool)_DocStructureMenu.Tools["DocCtxMnu_MasterPage"]).Checked = ((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ShowMasterPage;
                                _DocStructureMenu.Tools["DocCtxMnu_MasterPage"].SharedProps.Enabled = true;
                            }
                            else
                            {
                                _DocStructureMenu.Tools["DocCtxMnu_MasterPage"].SharedProps.Enabled = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
        }

		private void Handle_ContextMenu_Click(object sender, ToolClickEventArgs e)
		{
			try
			{
				// Every action receives its own tool key, so plugins can recognise which menu item
				// was clicked. Unknown keys do nothing.
				switch(e.Tool.Key)	
				{
					// Layouts
					case "OpenLayout": CtxMnuOpenSelectedResources("OpenLayout"); break;
					case "NewLayout": CtxMnuNewLayout("NewLayout"); break;

					case "DeleteLayout":
                        CtxMnuDeleteSelectedResources("DeleteLayout"); break;
					case "NewLayoutFolder":
                        CtxMnuCreateNewFolder("NewLayoutFolder"); break;
					case "RenameLayout": CtxMnuRenameResource("RenameLayout"); break;
					case "DuplicateLayout": CtxMnuDuplicateLayout("DuplicateLayout"); break;
					case "SaveLayoutToFile": CtxMnuExportLayout(false, "SaveLayoutToFile"); break;
					case "SaveLayoutAsTemplate": CtxMnuExportLayout(true, "SaveLayoutAsTemplate"); break;
					case "SaveLayoutAsDefaultTemplate": CtxMnuExportLayout(true, "SaveLayoutAsDefaultTemplate"); break;
					case "ImportLayoutFromFile": CtxMnuImportLayout(false, "ImportLayoutFromFile"); break;
					case "ImportLayoutFromTemplate": CtxMnuImportLayout(true, "ImportLayoutFromTemplate"); break;

					// Layers
					case "OpenLayer": CtxMnuOpenSelectedResources("OpenLayer"); break;
					case "OpenLayerDesign": CtxMnuOpenSelectedResources("OpenLayerDesign"); break;

					case "DeleteLayer":
                        CtxMnuDeleteSelectedResources("DeleteLayer"); break;
					case "NewLayerFolder":
                        CtxMnuCreateNewFolder("NewLayerFolder"); break;
					case "RenameLayer": CtxMnuRenameResource("RenameLayer"); break;
					case "CopyLayer": CtxMnuCopyResource("CopyLayer"); break;
					case "PasteLayer": CtxMnuPasteResource("PasteLayer"); break;
					case "ExportLayer": CtxMnuExportLayer("ExportLayer"); break;
					case "NewAggregation": CtxMnuNewAggregation("NewAggregation"); break;
					case "DuplicateActiveAggregation": CtxMnuDuplicateActiveAggregation("DuplicateActiveAggregation"); break;
					case "ActivateAggregation": CtxMnuActivateAggregation("ActivateAggregation"); break;
                    case "CreateCentroidLayer": CtxMnuCreateCentroidLayer("CreateCentroidLayer"); break;
                }
			}	
			catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

        private void CtxMnu_Delete_ToolClick(object sender, ToolClickEventArgs e)
        {
            // Only the first selected node counts, and it must be a structure node.
            if (tvResources.SelectedNodes.Count > 0)
            {
                UltraTreeNode node = tvResources.SelectedNodes[0];
                ApiDocumentStructureElement struc = null;
                if (node.Tag is ApiDocumentStructureElement)
                {
                    struc = (ApiDocumentStructureElement)node.Tag;
                }
                else
                {
                    return;
                }

                if (struc.Type == DocumentStructureElementType.Page)
                {
                    // Pages are deleted by the activated view's active page index. Selecting a
                    // page node changes the active page through SelectLayoutElement and
                    // ElementActivated.
                    GuiManager.Instance.DeletePage(((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ActivePageIndex);
                }
                else if (struc.Type == DocumentStructureElementType.Section)
                {
                    ((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ApiLayout.DeleteSection(((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ApiLayout.GetSections()[struc.Key]);
                }
                else if (struc.Type == DocumentStructureElementType.MasterPage || struc.Type == DocumentStructureElementType.MarkedAsMasterPage)
                {
                    // Masterpage not deletable
                    return;
                }
                else
                {
                    ((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).DeleteSelectedElements();
                }
            }
        }

        private void CtxMnu_NewPage_ToolClick(object sender, ToolClickEventArgs e)
        {
            // Expects a selected node. A layout node appends at the end, a section node inserts
            // after that section's last page, and any other node inserts at the active page.
            if ( tvResources.SelectedNodes[0].Tag is Layout )
            {
                // Insert new page at the end
                GuiManager.Instance.InsertPage(((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ApiLayout.PageCount - 1);
            }
            else if (tvResources.SelectedNodes[0].Tag is ApiDocumentStructureElement &&
                ((ApiDocumentStructureElement)tvResources.SelectedNodes[0].Tag).Type == DocumentStructureElementType.Section)
            {
                // Insert in selected section at the end.
                ApiDocumentStructureElement struc = (ApiDocumentStructureElement)tvResources.SelectedNodes[0].Tag;
                // Sections are indexed by the structure element's Key. If the section's pages sit
                // at layout indices 3, 4 and 5, GetPageIndex returns 5 and InsertPage(5) is
                // called.
                Page[] pages = ((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ApiLayout.GetSections()[struc.Key].GetPages();
                int index = ((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ApiLayout.GetPageIndex(pages[pages.Length-1]);
                GuiManager.Instance.InsertPage(index);
            }
            else
            {
                // Other structure nodes use the active page index of the activated view.
                GuiManager.Instance.InsertPage(((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ActivePageIndex);
            }
        }

        private void CtxMnu_NewSection_ToolClick(object sender, ToolClickEventArgs e)
        {
            GuiManager.Instance.NewSection(((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ActivePageIndex);
        }

        private void CtxMnu_DuplicatePage_ToolClick(object sender, ToolClickEventArgs e)
        {
            if (DuplicatePage != null &&
                tvResources.SelectedNodes[0].Tag is ApiDocumentStructureElement &&
                ((ApiDocumentStructureElement)tvResources.SelectedNodes[0].Tag).Type == DocumentStructureElementType.Page)
            {
                // The layout is looked up by the structure element's LayoutKey and the page by its
                // Key. The event then receives the page's position in that layout.
                Layout layout = GuiComponentAccessor.Instance.RegioApplication.Project.Layouts[((ApiDocumentStructureElement)tvResources.SelectedNodes[0].Tag).LayoutKey];
                DuplicatePage( layout.GetPageIndex( layout.GetPageByKey(((ApiDocumentStructureElement)tvResources.SelectedNodes[0].Tag).Key)));
            }
        }

        private void CtxMnu_DuplicateSection_ToolClick(object sender, ToolClickEventArgs e)
        {
            // Raises DuplicateSection with the layout page index of the selected node, found the
            // same way as for DuplicatePage.
            if (DuplicateSection != null &&
                tvResources.SelectedNodes[0].Tag is ApiDocumentStructureElement &&
                ((ApiDocumentStructureElement)tvResources.SelectedNodes[0].Tag).Type == DocumentStructureElementType.Page)
            {
                Layout layout = GuiComponentAccessor.Instance.RegioApplication.Project.Layouts[((ApiDocumentStructureElement)tvResources.SelectedNodes[0].Tag).LayoutKey];
                DuplicateSection(layout.GetPageIndex(layout.GetPageByKey(((ApiDocumentStructureElement)tvResources.SelectedNodes[0].Tag).Key)));
            }
        }

        private void CtxMnu_MasterPage_ToolClick(object sender, ToolClickEventArgs e)
        {
            // The new check state is passed to the main toolbar's LayoutNavigationMasterPage tool,
            // so the main toolbar's handling of that tool applies.
            bool down = ((StateButtonTool)e.Tool).Checked;
            StateButtonTool stateButton =
            (StateButtonTool)GuiManager.Instance.Toolbar.UltraToolbarsManager.Tools["LayoutNavigationMasterPage"];
            stateButton.Checked = down;
        }

        private void CtxMnu_FullScreenMap_ToolClick(object sender, ToolClickEventArgs e)
        {
            // Selektierte und aktive Karte auf ganze Seite bringen
            if (tvResources.SelectedNodes.Count > 0)
            {
                // Only a selected Map structure node is acted on; any other selection leaves the
                // view unchanged.
                UltraTreeNode node = tvResources.SelectedNodes[0];
                bool down = ((StateButtonTool)e.Tool).Checked;

                // Get the currently selected node
                if (node.Tag is ApiDocumentStructureElement)
                {
                    ApiDocumentStructureElement element = (ApiDocumentStructureElement)node.Tag;
                    if (element.Type == DocumentStructureElementType.Map)
                    {
                        // Get the actual map
                        Layout layout = GuiComponentAccessor.Instance.ActivatedLayout;
                        Map map = null;
                        // The map is found by comparing map keys with the structure element key
                        // within the activated layout.
                        foreach (Map m in layout.AllMaps13)
                        {
                            if (m.Key == element.Key)
                            {
                                map = m;
                                break;
                            }
                        }
                        if (map == null) return;

                        LayoutControl ctrl = (LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl;
                        // Unchecking only clears the main toolbar's ViewMappingOnly tool; the
                        // active map stays as it was.
                        if (down == false)
                        {
                            StateButtonTool maximizeEditMode =
                                        (StateButtonTool)GuiManager.Instance.Toolbar.UltraToolbarsManager.Tools["ViewMappingOnly"];
                            maximizeEditMode.Checked = false;

                            return;
                        }
                        // The map is made active before ViewMappingOnly is checked, so the switch
                        // applies to the selected map.
                        ctrl.ActiveMap = map;

                        StateButtonTool maximizeEditMode2 =
                                        (StateButtonTool)GuiManager.Instance.Toolbar.UltraToolbarsManager.Tools["ViewMappingOnly"];
                        maximizeEditMode2.Checked = true;
                    }
                }
            }
        }

        private void CtxMnuOpenSelectedResources(string ToolKey)
		{
		    // The same switch as for double-click also disables Open and OpenLayerDesign from the
		    // menu.
		    if (!_ThrowOpenEventOnDoubleClick) return;

			// Request resources to open
			string[] resources = GetSelectedResources();
			
			// A plugin that handles the click stops the event. The resource array is wrapped in an
			// object array so that it arrives as a single argument.
			if (RaiseClickForPlugins(ToolKey, new object[] { resources })) return;

			// Design view and normal view are opened through separate events. An empty selection
			// raises neither.
			if (ToolKey == "OpenLayerDesign")
			{
                if (resources != null && resources.Length > 0)
                {
                    if (OpenResourcesInDesignClicked != null)
                        OpenResourcesInDesignClicked(new object[] { resources });
                }
			}
			else
			{
			    if (resources != null && resources.Length > 0)
                {
                    if (OpenResourcesClicked != null)
                        OpenResourcesClicked(new object[] { resources });
                }
			}
		}

		private void CtxMnuNewLayout(string ToolKey)
		{
            UltraTreeNode selected = GetSelectedFolder();
			// Plugins are asked only when a single folder or root is selected.
			if (selected != null && RaiseClickForPlugins(ToolKey, selected.Key)) return;

		    if ((NewLayoutClicked != null) && (selected != null))
			{
				// Sich den selektierte Key speichern, da das Event das Wiederherstellen des Zustands
				// triggered. Nach diesem Event ist 'tvResources.GetSelectedFolder() == null'.

				string SelectedKey = selected.Key;
                // The existing keys are captured before the event so the new layout can be told
                // apart afterwards.
                string[] ExistingResourceKeys = GetFolderResources(selected.Key);

                // The handler may rebuild the tree, so the node object held in selected is not
                // reused afterwards.
                NewLayoutClicked(new object[] { selected.Key });
				
				// Folder wieder öffnen, da dieser beim wiederherstellen des vorherigen Zustands geschlossen wird
				selected = tvResources.GetNodeByKey(SelectedKey);
				// The folder is found again by key, expanded, and the layouts that were not there
				// before are selected. Example: with L1 and L2 before and L1, L2, L3 after, only
				// L3 ends up selected.
				selected.Expanded = true;
				SelectNewResources(selected, ExistingResourceKeys);
			}
		}

		private void CtxMnuDeleteSelectedResources(string ToolKey)
		{
			// Folder or layout selected?
			UltraTreeNode selected = GetSelectedFolder();
		    // A single non-root folder is deleted as a folder. In every other case the selected
		    // resources are deleted; a selected root yields no resources and so deletes nothing.
		    if (selected != null && !IsRootFolderKey(selected.Key))
			{
                if (RaiseClickForPlugins(ToolKey, selected.Key)) return;

				if (DeleteFolderClicked != null) 
					DeleteFolderClicked(new object[] { selected.Key });

			}
			else
			{
				string[] resources = GetSelectedResources();
			    if (resources != null && resources.Length > 0)
				{
                    // Plugins are asked only when at least one resource is selected.
                    if (RaiseClickForPlugins(ToolKey, new object[] { resources })) return;

					if (RemoveResourcesClicked != null)
						RemoveResourcesClicked(new object[] { resources });
				}
			}
		}

		private void CtxMnuCreateNewFolder(string ToolKey)
		{
			UltraTreeNode selected = GetSelectedFolder();
		    if (selected != null) 
			{
				// The folder's own key and resource type are sent. The roots carry ProjectFolder
				// tags, so a selected root takes this branch as well.
				if (selected.Tag is ProjectFolder)
				{
					ProjectFolder folder = (ProjectFolder)selected.Tag;
				    if (RaiseClickForPlugins(ToolKey, selected.Key, folder.ResourceType)) return;

					if (NewFolderClicked != null) 
						NewFolderClicked(new object[] { selected.Key, folder.ResourceType });
				}
				else if (selected.Key == LayoutRootKey)
				{
				    if (RaiseClickForPlugins(ToolKey, "", ProjectResourceType.Layout)) return;

					if (NewFolderClicked != null) 
						NewFolderClicked(new object[] { "", ProjectResourceType.Layout });
				}
				else if (selected.Key == LayerRootKey)
				{
				    if (RaiseClickForPlugins(ToolKey, "", ProjectResourceType.Layer)) return;

					if (NewFolderClicked != null) 
						NewFolderClicked(new object[] { "", ProjectResourceType.Layer });
				}
			}
			// If the host set EditFolderKey while handling NewFolderClicked, that node is
			// activated, scrolled into view and put into label edit. ValidateLabelEdit and
			// AfterLabelEdit then handle the rename.
			if (EditFolderKey != "" && EditFolderKey != null)
			{
				UltraTreeNode node = tvResources.GetNodeByKey(EditFolderKey);
				if (node != null)
				{
					tvResources.ActiveNode = node;
					tvResources.ActiveNode.BringIntoView();
					tvResources.ActiveNode.BeginEdit();
				}
			}

		}

		private void CtxMnuRenameResource(string ToolKey)
		{
			string[] resources = GetSelectedResources();

            // Plugins are consulted only for a single selected resource. Label editing starts for
            // any single selected node, folders included; structure nodes are refused in
            // BeforeLabelEdit.
            if (resources != null && resources.Length == 1 && RaiseClickForPlugins(ToolKey, resources[0])) return;

			if (tvResources.SelectedNodes.Count == 1)
			{
				tvResources.SelectedNodes[0].BeginEdit();
			}
		}

		private void CtxMnuCopyResource(string ToolKey)
		{
			string[] resources = GetSelectedResources();

			// Copying needs exactly one selected resource; folders do not count.
			if (resources != null && resources.Length == 1)
			{
                if (RaiseClickForPlugins(ToolKey, resources[0])) return;

				if (CopyResourceToClipboardClicked != null)
					CopyResourceToClipboardClicked(new object[] { resources[0] });
			}
		}

		private void CtxMnuPasteResource(string ToolKey)
		{
			if (tvResources.SelectedNodes.Count > 0)
			{
				// 1st try to find a basefolder.
				UltraTreeNode node = tvResources.SelectedNodes[0];
				// Walks up from the first selected node to the nearest folder or root, which is
				// used as the paste target. A structure node therefore leads to the folder of its
				// layout.
				while (!IsFolderNode(node)) { node = node.Parent; }

                if (RaiseClickForPlugins(ToolKey, node.Key)) return;

				if (PasteResourceFromClipboardClicked != null)
					PasteResourceFromClipboardClicked(new object[] { node.Key });
			}
		}

		private void CtxMnuDuplicateLayout(string ToolKey)
		{
			string[] resources = GetSelectedResources();

			if (resources != null && resources.Length == 1)
			{
                if (RaiseClickForPlugins(ToolKey, resources[0])) return;

				if (DuplicateLayout != null)
					DuplicateLayout(new object[] { resources[0] });
			}
		}

		private void CtxMnuImportLayout(bool AsTemplate, string ToolKey)
		{
			if (tvResources.SelectedNodes.Count > 0)
			{
				// 1st try to find an appropriate basefolder (Layout folder)
				UltraTreeNode node = tvResources.SelectedNodes[0];

				// Finds the nearest folder above the selection and falls back to the layout root
				// when it is a layer folder, so layouts are always imported into a layout folder.
				while (!IsFolderNode(node)) { node = node.Parent; }
				if (!IsLayoutFolderNode(node))
				{
					node = tvResources.GetNodeByKey(LayoutRootKey);
				}

                if (RaiseClickForPlugins(ToolKey, AsTemplate, node.Key)) return;

				if (ImportLayoutClicked != null)
					ImportLayoutClicked(new object[] { AsTemplate, node.Key });
			}
		}

		private void CtxMnuExportLayout(bool ExportAsTemplate, string ToolKey)
		{
			// Is always a single layout
			string[] layout = GetSelectedResources();

			if (layout != null && layout.Length == 1 && ExportResourceClicked != null &&
                RaiseClickForPlugins(ToolKey, layout[0], ExportAsTemplate)) return;

            // The default template export passes only the layout key. The other two exports pass
            // the key and the template flag, false for a plain file and true for a template.
            if (ToolKey == "SaveLayoutAsDefaultTemplate")
            {
                if (ExportDefaultLayoutTemplateClicked != null)
                    ExportDefaultLayoutTemplateClicked(new object[] { layout[0] });
            }
            else
            {
                if (ExportResourceClicked != null)
				    ExportResourceClicked(new object[] { layout[0], ExportAsTemplate });
            }
		}

		private void CtxMnuExportLayer(string ToolKey)
		{
			// Is always a single layer
			string[] layer = GetSelectedResources();

			// Exactly one selected layer is required. Unlike the layout export, only its key is
			// passed.
			if (layer != null && layer.Length == 1)
			{
                if (RaiseClickForPlugins(ToolKey, layer[0])) return;
            
				if (ExportResourceClicked != null)
					ExportResourceClicked(new object[] { layer[0] });
			}
		}

        private void CtxMnuActivateAggregation(string ToolKey)
        {
            // Does nothing without the "District" feature, matching the tools that exist only
            // under that feature.
            if (!FeatureManager.SupportsFeature("District")) return;

            string[] layers = GetSelectedResources();

            if (layers != null && layers.Length == 1 && RaiseClickForPlugins(ToolKey, layers[0])) return;

            Layer layer = GuiComponentAccessor.Instance.RegioApplication.Project.Layers[layers[0]];
            // Load non-owner layer
            bool localClose = layer.LocalOpenInstances == 0;
            // The layer is loaded for the change and closed again in the finally block, so the
            // load and close stay paired even when the change throws. It is saved only when it had
            // no local open instances beforehand, as recorded just before loading.
            layer.Project.LoadResource(layer);
            try
            {
                Column member = layer.MemberColumn;
                Layer memberLayer = layer.MemberLayer;
                // Activation assigns the layer's MemberColumn to its member layer's OwnerColumn.
                memberLayer.OwnerColumn = member;

                if (localClose) layer.Save();
            }
            finally
            {
                layer.Project.CloseResource(layer);
            }
        }

        private void CtxMnuCreateCentroidLayer(string ToolKey)
        {
            string[] layers = GetSelectedResources();

            // Needs exactly one selected layer; the host creates the centroid layer.
            if (layers != null && layers.Length == 1)
            {
                if (RaiseClickForPlugins(ToolKey, layers[0])) return;

                if (CreateCentroidLayerClicked != null)
                    CreateCentroidLayerClicked(new object[] { layers[0] });
            }
        }

        private void CtxMnuDuplicateActiveAggregation(string ToolKey)
        {
            if (!FeatureManager.SupportsFeature("District")) return;

            string[] layers = GetSelectedResources();

            if (layers != null && layers.Length == 1 && RaiseClickForPlugins(ToolKey, layers[0])) return;

            Layer layer = GuiComponentAccessor.Instance.RegioApplication.Project.Layers[layers[0]];
            // Load non-owner layer
            bool localClose = layer.LocalOpenInstances == 0;
            layer.Project.LoadResource(layer);
            try
            {
                // Clones a scenario on the loaded layer, using the same load, optional save and
                // close sequence as CtxMnuActivateAggregation.
                layer.CloneScenario(null, -1);
                if (localClose) layer.Save();
            }
            finally
            {
                layer.Project.CloseResource(layer);
            }
        }

        private void CtxMnuNewAggregation(string ToolKey)
        {
            if (!FeatureManager.SupportsFeature("District")) return;

            string[] layers = GetSelectedResources();

            if (layers != null && layers.Length == 1 && RaiseClickForPlugins(ToolKey, layers[0])) return;

            Layer layer = GuiComponentAccessor.Instance.RegioApplication.Project.Layers[layers[0]];
            // Load non-owner layer
            bool localClose = layer.LocalOpenInstances == 0;
            layer.Project.LoadResource(layer);
            try
            {
                // Creates an empty scenario on the loaded layer, then saves and closes it in the
                // same way.
                layer.CreateEmptyScenario(-1);
                if (localClose) layer.Save();
            }
            finally
            {
                layer.Project.CloseResource(layer);
            }
        }
		#endregion ------------------------------------------

		#region ------------------------------------------------ Helper Methods

		/// <summary>
		/// Determines, whether the current open project is loaded or not.
		/// </summary>
		private bool ProjectLoaded
		{
			// Backing value for the project state. Methods such as AddLayout and the layout menu
			// refuse to act while it is false.
			get { return _Loaded; }
			set
			{
				_Loaded = value;
				// Setting it to true creates the roots, fills the tree and enables it. Setting it
				// to false removes all nodes and disables the tree. The value is stored first, so
				// AddLayout calls made during RebuildTree pass their ProjectLoaded check.
				if (value == true)
				{
					Init();
					RebuildTree();
					Enabled = true;
				}
				else
				{
					Clear();
					Enabled = false;
				}
			}
		}

		/// <summary>
		/// Layouts root folder key
		/// </summary>
		private string LayoutRootKey
		{
			get 
			{
				// Looked up from the project on each call. It is null without a project, and every
				// root comparison uses it.
				if (_RegioApplication.Project != null)
				{
					return _RegioApplication.Project.ProjectFolderRoot(ProjectResourceType.Layout).RootFolder.Key;
				}
				return null;
			}
		}

		/// <summary>
		/// Layers root folder key
		/// </summary>
		private string LayerRootKey
		{
			get 
			{
				if (_RegioApplication.Project != null)
				{
					return _RegioApplication.Project.ProjectFolderRoot(ProjectResourceType.Layer).RootFolder.Key;
				}
				return null;
			}
		}
		
		/// <summary>
		/// Adds folders in a recursion.
		/// </summary>
		private void AddFolders(string ParentKey, ProjectFolderCollection pfc)
		{
			// Parents are created before their subfolders, so CreateFolder always finds the parent
			// node it inserts into.
			for (int i = 0; i < pfc.Count; ++i)
			{
				ProjectFolder folder = pfc[i];

				// Hinzufügen.
				CreateFolder(folder, ParentKey);
			
				// Rekursiv nach unten.
				ProjectFolderCollection subfolders = folder.Folders;
				if (subfolders.Count > 0)
					AddFolders(folder.Key, subfolders);
			}
		}
 
		/// <summary>
		/// Returns a UltraTreeNode of the currently selected folder, whose tag is of type
		/// ProjectFolder if only one folder is selected and all resources in the selection
		/// belongs to the same type (layouts or layer). 
		/// If more than one node is selected then null is returned.
		/// </summary>
		private UltraTreeNode GetSelectedFolder()
		{
			// Returns a node only when exactly one node is selected and it is a folder or root.
			if (tvResources.SelectedNodes.Count == 1)
			{
				if (tvResources.SelectedNodes[0].Tag is ProjectFolder 
					|| IsRootFolderKey(tvResources.SelectedNodes[0].Key))
				{
					return tvResources.SelectedNodes[0]; 
				}
			}
			return null;
		}

		/// <summary>
		/// This method notifies the parent and child folders that the specified folder has
		/// been moved and a new folder has been assigned to this folder.
		/// </summary>
		/// <param name="folder">the folder</param>
		private void ChangeFolderParent(ProjectFolder folder)
		{
            // Rebuild the complete tree because of folder movements with subfolders
            // into an asynchronous tree
            RebuildTree();
		}

		/// <summary>
		/// Returns true each if a folder has been selected and all selected resources
		/// belongs to the 'Layout' type.
		/// </summary>
		private bool IsOneFolderSelected()
		{
			if (tvResources.SelectedNodes.Count == 1 && (tvResources.SelectedNodes[0].Tag is ProjectFolder))
				return true;
			return false;
		}

		/// <summary>
		/// Returns true each if a folder of the specified type has been selected.
		/// </summary>
		private bool IsOneFolderSelected(ProjectResourceType rt)
		{
            // True only for a single selected folder whose resource type matches. The roots carry
            // ProjectFolder tags and so pass too, which the layout and layer menus also check
            // explicitly with IsRootSelected.
            return (tvResources.SelectedNodes.Count == 1 &&
                    (tvResources.SelectedNodes[0].Tag is ProjectFolder) &&
                    (((ProjectFolder)tvResources.SelectedNodes[0].Tag).ResourceType == rt));
		}

		/// <summary>
		/// Returns true each if one resource has been selected and belongs to the 'Layout' type.
		/// </summary>
		private bool IsAtLeastOneResourceSelected()
		{
			if (IsRootSelected()) // Never select root folder
				return false;

            // Only the first selected node's Tag is checked.
            if (tvResources.SelectedNodes.Count > 0 && (tvResources.SelectedNodes[0].Tag is ProjectResource))
                return true;
			return false;
		}

		/// <summary>
		/// Returns true each if one resource of the specified type has been selected.
		/// </summary>
		private bool IsAtLeastOneResourceSelected(ProjectResourceType rt)
		{
			if (IsRootSelected()) // Never select root folder
				return false;

		    if (tvResources.SelectedNodes.Count > 0)
            {
                // Only the first selected node decides the result. A selection starting with a
                // layout returns true for Layout even when layers follow.
                if (rt == ProjectResourceType.Layout) return tvResources.SelectedNodes[0].Tag is Layout;
                if (rt == ProjectResourceType.Layer) return tvResources.SelectedNodes[0].Tag is Layer;
            }

			return false;
		}

        /// <summary>
        /// Returns true each if more than one resource has been selected and all selected 
        /// resources are owner layers
        /// </summary>
        private bool AreMultipleOwnerLayersSelected()
        {
            if (IsRootSelected()) // Never select root folder
                return false;

            // Only the first two selected nodes are compared, and both must be layers that have a
            // member layer.
            if (tvResources.SelectedNodes.Count > 1
                && (tvResources.SelectedNodes[0].Tag is Layer) && (tvResources.SelectedNodes[1].Tag is Layer))
            {
                Layer first = (Layer)tvResources.SelectedNodes[0].Tag;
                Layer second = (Layer)tvResources.SelectedNodes[1].Tag;
                return first.MemberLayer != null && second.MemberLayer != null;
            }
            return false;
        }

		/// <summary>
		/// Returns true each if only one resource has been selected.
		/// </summary>
		private bool IsOneResourceSelected()
		{
			if (IsRootSelected()) // Never select root folder
				return false;

            if (tvResources.SelectedNodes.Count == 1 && (tvResources.SelectedNodes[0].Tag is ProjectResource))
                return true;
			return false;
		}

		/// <summary>
		/// Returns true each if only one resource of the specified type has been selected.
		/// </summary>
		private bool IsOneResourceSelected(ProjectResourceType rt)
		{
			if (IsRootSelected()) // Never select root folder
				return false;

		    // Exactly one selected node whose Tag matches the type.
		    if (tvResources.SelectedNodes.Count == 1)
            {
                if (rt == ProjectResourceType.Layout) return tvResources.SelectedNodes[0].Tag is Layout;
                if (rt == ProjectResourceType.Layer) return tvResources.SelectedNodes[0].Tag is Layer;
            }

			return false;
		}

		/// <summary>
		/// Returns true, if the project root folder is selected.
		/// </summary>
		private bool IsRootSelected()
		{
            // True only when exactly one node is selected and it is one of the two root nodes.
            if (tvResources.SelectedNodes.Count == 1 && IsRootFolderKey(tvResources.SelectedNodes[0].Key)) return true;
			return false;
		}

		/// <summary>
		/// Returns true, if the project root folder of the specified resource type is selected.
		/// </summary>
		private bool IsRootSelected(ProjectResourceType rt)
		{
			if (tvResources.SelectedNodes.Count == 1)
			{
		        // Matches the selected key against the root key for the requested type only.
		        if (((tvResources.SelectedNodes[0].Key) == LayoutRootKey) && (rt == ProjectResourceType.Layout)) return true;
		        if (((tvResources.SelectedNodes[0].Key) == LayerRootKey) && (rt == ProjectResourceType.Layer)) return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true, of one of the base folders is selected
		/// </summary>
		private bool IsRootFolderKey(string Key)
		{
			// Compares the key with both root keys, which are looked up from the project on every
			// call.
			return ((Key == LayoutRootKey) || (Key == LayerRootKey));
		}

		internal bool IsRootFolderKey(string Key, ProjectResourceType rt)
		{
			// True only when the key is the root of the requested type. DragOver uses it to keep
			// resources out of the other type's root.
			return (((Key == LayoutRootKey) && (rt == ProjectResourceType.Layout))
					|| ((Key == LayerRootKey) && (rt == ProjectResourceType.Layer)));
		}

		/// <summary>
		/// Determines, whether a layout template in the clibboard is present or not
		/// </summary>
		private bool IsLayerTemplateInClipboard()
		{
			return GuiManager.IsLayerTemplateInClipboard();
		}

		/// <summary>
		/// Determines, whether a layouts in the clibboard is present or not
		/// (copied/cut using Ctrl-C/Ctrl-V)
		/// </summary>
		private bool IsLayoutInClipboard()
		{
			return GuiManager.IsLayoutInClipboard();
		}

		/// <summary>
		/// Selects all newly added layouts. This function is to be called before all
		/// existing folders will be reloaded.
		/// </summary>
		private void SelectNewResources(UltraTreeNode node, string[] ExistingResourceKeys)
		{
			// Only the direct non-folder children of the node are examined. Every child whose key
			// is missing from the list of keys that existed before gets selected, and with a null
			// list all of them do.
			tvResources.SelectedNodes.Clear();
		    for (int i = 0; i < node.Nodes.Count; ++i)
			{
				if (!IsFolderNode(node.Nodes[i])) // Must be layouts, non-folders
				{
					bool TriggerSelection = false;

                    if (ExistingResourceKeys != null)
                    {
                        for (int j = 0; j < ExistingResourceKeys.Length; ++j)
                        {
                            if (node.Nodes[i].Key == ExistingResourceKeys[j])
                            {
                                TriggerSelection = true;
                                break;
                            }
                        }
                    }

					if (!TriggerSelection)
					{
						node.Nodes[i].Selected = true;
					}
				}
			}
		}

		/// <summary>
		/// Returns true, if the specified node belongs to a layout folder (root or child)
		/// </summary>
		private bool IsLayoutFolderNode(UltraTreeNode node)
		{
			if (node.Key == LayoutRootKey)
            {
                return true;
            }
			// The layout root is recognised by key; other layout folders by their tag's resource
			// type.
			return (node.Tag is ProjectFolder) && (((ProjectFolder)node.Tag).ResourceType == ProjectResourceType.Layout);
		}

		/// <summary>
		/// Returns true, if the specified node belongs to a layer folder (root or child)
		/// </summary>
		private bool IsLayerFolderNode(UltraTreeNode node)
		{
			if (node.Key == LayerRootKey)
				return true;
			return (node.Tag is ProjectFolder) && (((ProjectFolder)node.Tag).ResourceType == ProjectResourceType.Layer);
		}

		/// <summary>
		/// Determines, whether one or more layouts or a layout folder has been selected in the tree
		/// </summary>
		private bool IsLayoutOrLayoutFolderSelected()
		{
            // Checked in this order: the layout root, then the first selected node tagged Layout,
            // then a first selected layout folder.
            if (tvResources.SelectedNodes.Count > 0)
			{
				if (IsRootSelected(ProjectResourceType.Layout))
					return true;

				if (tvResources.SelectedNodes[0].Tag is Layout)
					return true;

				if (tvResources.SelectedNodes[0].Tag is ProjectFolder)
					return ((ProjectFolder)tvResources.SelectedNodes[0].Tag).ResourceType == ProjectResourceType.Layout;
			}
			return false;
		}

		/// <summary>
		/// Determines, whether one or more layers or a layer folder has been selected in the tree
		/// </summary>
		private bool IsLayerOrLayerFolderSelected()
		{
			if (tvResources.SelectedNodes.Count > 0)
			{
				// The same checks as the layout version, for layers and layer folders.
				if (IsRootSelected(ProjectResourceType.Layer))
					return true;

				if (tvResources.SelectedNodes[0].Tag is Layer)
					return true;

				if (tvResources.SelectedNodes[0].Tag is ProjectFolder)
					return ((ProjectFolder)tvResources.SelectedNodes[0].Tag).ResourceType == ProjectResourceType.Layer;
			}
			return false;
		}

        /// <summary>
        /// Determines, whether a document structure element has been selected in the tree
        /// </summary>
        private bool IsDocumentStructureElementSelected()
        {
            if (tvResources.SelectedNodes.Count > 0)
            {
                // Only the first selected node is examined.
                if (tvResources.SelectedNodes[0].Tag is ApiDocumentStructureElement)
                    return true;
            }
            return false;
        }

		/// <summary>
		/// This function returns all underlying projectresource keys of the specified folder.
		/// This function will be used prior to drag and drop operations.
		/// </summary>
		private string[] GetFolderResources(string FolderKey)
		{
			// Collects every resource key below the folder, descending only through subfolders.
			// Returns an empty array when the key has no node.
			List<string> list = new List<string>(10);
			UltraTreeNode node = tvResources.GetNodeByKey(FolderKey);
			if (node != null) 
			{
				AddFolderResources(node, list);
			}
			return list.ToArray();
		}

		private void AddFolderResources(UltraTreeNode node, List<string> list)
		{
			for (int i = 0; i < node.Nodes.Count; ++i) 
			{
                // Layout nodes are not descended into, so their structure children are never
                // collected.
                if (node.Nodes[i].Tag is ProjectFolder)
                    AddFolderResources(node.Nodes[i], list);
                else
                    list.Add(node.Nodes[i].Key);
			}
		}

		/// <summary>
		/// Deselects all currently selected folders.
		/// <para>Reason:</para>
		/// <list type="bullet">
		///		<item>
		///			The resource copy/cut function invokes the SelectionDragStart event, which     
		///			determines whether one or more layouts folders are selected, because a resource 
		///			may be dragged and dropped, else a single folder is selected with all underlying 
		///			resources will be drag-&amp;-dropped.
		///		</item>
		///		<item>
		///			Because of the :Right-Button-Selection" feature all nodes remain selected 
		///			(=no right-button selection). 
		///			This method unselects any folder, so that they cannot selected  simultanously
		///			with layouts (or other folders), and therefore all layouts will  *not* regarded
		///			as a folder drag &amp; drop operation.
		///		</item>
		/// </list>
		/// </summary>
		private void UnselectFolders()
		{
			// Clearing Selected may change SelectedNodes while the index loop runs, so the loop
			// runs from the end.
			for (int i = tvResources.SelectedNodes.Count - 1; i >= 0; --i)
			{
			    // Roots are deselected as well as ordinary folders.
			    if ((tvResources.SelectedNodes[i].Tag is ProjectFolder) || IsRootFolderKey(tvResources.SelectedNodes[i].Key))
			    {
			        tvResources.SelectedNodes[i].Selected = false;
			    }
			}
		}

        private int GetFolderInsertIndex(UltraTreeNode node)
        {
            // Returns the position of the first non-folder child, or the child count when all
            // children are folders. Children F, F, L give 2; F, F give 2; none gives 0.
            if (node.Nodes.Count == 0) return 0;

            // Search first non Folder element
            for (int i = 0; i < node.Nodes.Count; i++)
            {
                if (!(node.Nodes[i].Tag is ProjectFolder) && !IsRootFolderKey(node.Nodes[i].Key))
                {
                    return i;
                }
            }

            return node.Nodes.Count;
        }

		/// <summary>
		/// Determines, whether a folder with the specified name already exists.
		/// </summary>
		private bool FolderNameExists(string name, TreeNodesCollection nodes)
		{
			for (int i = 0; i < nodes.Count; ++i)
			{
				// Compares the exact label text, and only folder nodes in the given collection
				// count.
				if ((nodes[i].Text == name) && IsFolderNode(nodes[i]))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns true, if the specified node contains a project folder or is a project folder base folder
		/// </summary>
		internal bool IsFolderNode(UltraTreeNode node)
		{
			// The roots count as folders even though their tags are the root ProjectFolders; the
			// key check covers them by key.
			return (node.Tag is ProjectFolder) || IsRootFolderKey(node.Key);
		}

	
	#region helper for drag/drop
		/// <summary>
		/// Determines, whether n0 is the parent node of n1
		/// </summary>
		/// <param name="n0">The Node, which may be the parent node</param>
		/// <param name="n1">The Node, whose ancestors will be checked for n0</param>
		/// <returns>true, if n0 is any ancestor of n1</returns>
		private bool IsParentNode(UltraTreeNode n0, UltraTreeNode n1)
		{
            if (n1.Parent == null) return false; // This is the root node that we've reached.
            if (n1.Parent.Equals(n0)) return true;

            return IsParentNode(n0, n1.Parent);
		}

        /// <summary>
        /// Returns true, if the specified node contains a layer
        /// </summary>
        internal bool IsLayerNode(UltraTreeNode node, out Layer layer)
        {
            layer = null;
            if (node.Tag is Layer)
            {
                layer = (Layer)node.Tag;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true, if the specified node contains a layout
        /// </summary>
        internal bool IsLayoutNode(UltraTreeNode node, out Layout layout)
        {
            // Used by the preview tooltip to get the layout from the node under the mouse.
            layout = null;
            if (node.Tag is Layout)
            {
                layout = (Layout)node.Tag;
                return true;
            }
            return false;
        }

		/// <summary>
		/// Sets the drag callback node to the specified node.
		/// </summary>
		/// <param name="node">the node to be set</param>
		private void SetDropNode(UltraTreeNode node)
		{
			if (node != null) 
			{
				// A null node leaves the current drop node unchanged.
				_DropNode = node;
				_DropNode.Override.NodeAppearance.BackColor = System.Drawing.SystemColors.Highlight;
				_DropNode.Override.NodeAppearance.ForeColor = System.Drawing.SystemColors.HighlightText;
			}
		}

		/// <summary>
		/// Resets the drop node and set it to null.
		/// </summary>
		private void ResetDropNode()
		{
			if (_DropNode != null)
			{
				// The colours are set back to the window defaults rather than to any earlier
				// appearance of the node.
				_DropNode.Override.NodeAppearance.BackColor = System.Drawing.SystemColors.Window;
				_DropNode.Override.NodeAppearance.ForeColor = System.Drawing.SystemColors.WindowText;
				_DropNode = null; 
			}
		}

		/// <summary>
		/// Returns true, if both nodes are of the same type and equal, else returns false.
		/// </summary>
		/// <returns></returns>
		private bool EqualsDropNode(UltraTreeNode node)
		{
			// False when either node is null.
			return (_DropNode != null) && (node != null) && _DropNode.Equals(node);
		}

		/// <summary>
		/// gets the current drag node selection (drop target!).
		/// </summary>
		private UltraTreeNode GetDropNode()
		{
			return _DropNode;       
		}
	#endregion


		/// <summary>
		/// Gets the appropriate icon for the specified layer.
		/// </summary>
	    private int GetLayerTypeIcon(Layer layer)
		{
            // An alternative owner uses lock icons for point and line layers. A normal layer uses
            // the plain icons. A member layer, one with a MemberLayer, uses the active icons for
            // areas. Areas choose between region and area icons by IsSegmented. A segmented area
            // member layer, for example, gets LayerTypeRegionActive, position 22.
            if (layer.IsAlternativeOwner) // Active owner layer
            {
                switch (layer.Type)
                {
                    case LayerType.Point:
                        return LayerTypePointLock;
                    case LayerType.Line:
                        return LayerTypeLineLock;
                    case LayerType.Area:
                        return layer.IsSegmented ? LayerTypeRegion : LayerTypeArea;
                    case LayerType.Object:
                        return LayerTypeObject;
                }
            }
            else
            {
                if (layer.MemberLayer == null) // Normal layer
                {
                    switch (layer.Type)
                    {
                        case LayerType.Point:
                            return LayerTypePoint;
                        case LayerType.Line:
                            return LayerTypeLine;
                        case LayerType.Area:
                            return layer.IsSegmented ? LayerTypeRegion : LayerTypeArea;
                        case LayerType.Object:
                            return LayerTypeObject;
                    }
                }
                else // Member layer
                {
                    switch (layer.Type)
                    {
                        case LayerType.Point:
                            return LayerTypePoint;
                        case LayerType.Line:
                            return LayerTypeLine;
                        case LayerType.Area:
                            return layer.IsSegmented ? LayerTypeRegionActive : LayerTypeAreaActive;
                        case LayerType.Object:
                            return LayerTypeObject;
                    }
                }
            }
			// Any type not listed falls back to position 0, the open-folder icon.
			return 0;
		}

        private UltraTreeNode SearchResource(string Key, UltraTreeNode node)
        {
            // Depth-first search: each child's subtree is searched before the child itself is
            // compared, and the first match is returned.
            foreach (UltraTreeNode n in node.Nodes)
            {
                if (n.Nodes != null)
                {
                    UltraTreeNode found = SearchResource(Key, n);
                    if (found != null) return found;
                }

                // Only resource-tagged nodes can match, so folder and structure nodes are passed
                // over.
                if (n.Tag is ProjectResource && ((ProjectResource)n.Tag).Key == Key)
                {
                    return n;
                }
            }
            return null;
        }

		/// <summary>
		/// Organize drop of tree nodes during node drag and drop.
		/// </summary>
		private void DropNodes(object sender, DragEventArgs e)
		{
            
		    // Drops only onto the folder highlighted during DragOver. A missing or non-folder
		    // target cancels the drop.
		    UltraTreeNode node = GetDropNode();
			if ((node == null) || !(node.Tag is ProjectFolder)) 
			{
				ResetDropNode(); 
				return; 
			}

			// The dragged nodes come from the live collection captured at drag start.
			ProjectExplorerDragObject DragData = (ProjectExplorerDragObject)e.Data.GetData(typeof(ProjectExplorerDragObject));
			SelectedNodesCollection Nodes = (SelectedNodesCollection)DragData.SelectedNodes;

			if ((Nodes == null) || (Nodes.Count == 0))
			{
				ResetDropNode();
				return;
			}
            
			ProjectFolder Folder = (ProjectFolder)node.Tag;

			// Wird ein Ordner bewegt müssen nur die Ordner der gleichen Resourcetypen verschoben werden können.
			if ((Nodes.Count == 1) && (Nodes[0].Tag is ProjectFolder))
			{
				// A single folder moves only into a folder of the same resource type. It never
				// moves into itself or where the IsFolderBelow test holds, the same test DragOver
				// applies.
				ProjectFolder sourceFolder = (ProjectFolder)Nodes[0].Tag;
				// Derselbe Resource-Typ erforderlich

				if (sourceFolder.ResourceType != Folder.ResourceType)
				{
					ResetDropNode();
					return;
				}

				if (IsFolderNode(Nodes[0]))	// dragging a single folder...
				{
					if (FolderMoved != null &&
						!sourceFolder.IsFolderBelow(Folder) && !sourceFolder.Equals(Folder))
					{
						FolderMoved(new object[] { sourceFolder, Folder });
					}
				}
			}
			else // ...or some files
			{
				// Same resource type required

				ProjectResource sourceResource = (ProjectResource)Nodes[0].Tag;
				// The first dragged resource decides the type check for all of them.
				if (sourceResource.ResourceType != Folder.ResourceType)
				{
					ResetDropNode();
					return;
				}

				// The target is the folder node key, and every dragged node key is sent.
				string TargetKey		= node.Key;
				string[] SourceResources = new string[Nodes.Count];

				for (int i = 0;  i < Nodes.Count; i++)
				{
					SourceResources[i] = Nodes[i].Key;
				}

				if (ResourcesMoved != null)
					ResourcesMoved(new object[] { TargetKey, SourceResources });
			}
			// Reached on every successful path, so the highlight ends with the drop.
			ResetDropNode();
		}

		/// <summary>
		/// Organize drop of files (as in e.g. the Layout Explorer) from either FileDrop or a specialized source like Template Explorer.
		/// </summary>
		private void DropLayers(object sender, DragEventArgs e)
		{
			ArrayList layers = null;
			UltraTreeNode node = GetDropNode();
			// Template explorer lists are forwarded as they are, with the drop node key and a null
			// project string.
			if (SourceIsTemplateExplorer(e.Data))
			{
				layers = (ArrayList)e.Data.GetData(typeof(ArrayList));
				if (TemplateFilesDropped != null)
					TemplateFilesDropped(new object[] { layers, node.Key, null });
			}
			else if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				string supersivorProject;
				// The project string returned next to the files is passed on as the third payload
				// entry.
				string[] files = Shared.Tools.GetDroppedFiles(e.Data, out supersivorProject);
				layers = new ArrayList();
				for (int i = 0; i < files.Length; i++)
				{
					// Only files the application can import as templates are kept.
					if (GuiManager.RegioApplication.CanImportTemplate(files[i]))
					{
						layers.Add(files[i]);
					}
				}
				if (layers.Count == 0)
				{
                    string error;
                    if (GuiTools.CanDragDropImportAny(new ArrayList(files), out error)) layers.Add(error);
				}
				// The event is raised for file drops even when the list ends up empty; the host
				// decides what to do with it.
				if (TemplateFilesDropped != null)
					TemplateFilesDropped(new object[]
                       {layers, node.Key, supersivorProject});
				return;
			}
		}

		private bool SourceIsTemplateExplorer(IDataObject data)
		{
			bool isTemplateExplorer = false;
			try
			{
				// Some data objects throw when asked for a type they cannot provide, which counts
				// as "not from the template explorer".
				isTemplateExplorer = data.GetDataPresent(typeof(ArrayList));
			}
			catch
			{
				isTemplateExplorer = false;
			}
			if (isTemplateExplorer)
			{
                ArrayList content = (ArrayList)data.GetData(typeof(ArrayList));
                if ((content != null) && (content.Count > 0))
                {
                    // The list must be non-empty and its first item must be exactly a
                    // TemplateFolder or TemplateFile. Derived types do not pass this exact type
                    // test.
                    if ((content[0].GetType() == typeof(TemplateFolder))
                        || (content[0].GetType() == typeof(TemplateFile)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool Raise_QueryContextMenuLocked()
        {
            // No subscriber means "not locked".
            return (QueryContextMenuLocked != null) && (QueryContextMenuLocked());
        }

	    private bool RaiseClickForPlugins(string toolKey, params object[] args)
	    {
            // True means a plugin handled the click and the built-in action must be skipped. The
            // params array lets each caller pass its own argument shape.
            if (_IntrinsicMenuController.Raise_ToolClick(toolKey, args)) return true;
	        return false;
	    }

        private bool IsToolEnabledStateDefinedByPlugin(PopupMenuTool pmt, string toolKey)
        {
            // A plugin can force a tool on or off. The state is applied here, and true tells the
            // caller to skip its own enabling rule.
            if (_IntrinsicMenuController.IsToolEnabled(toolKey))
            {
                pmt.Tools[toolKey].SharedProps.Enabled = true;
                return true;
            }

            if (_IntrinsicMenuController.IsToolDisabled(toolKey))
            {
                pmt.Tools[toolKey].SharedProps.Enabled = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Activates the layout, section, page and element belonging to the selected structure node.
        /// </summary>
        private void SelectLayoutElement()
        {
            // Does nothing when the first selected node is not a structure node.
            String key = GetSelectedElementKeyPath();
            if (key != null)
            {
                // The key path is split on '-': layout key, section index, page key, then element
                // keys. For a path "A-1-7-3", layout A, sections[1], the page with Key 7 (or the
                // section's master page) and the element found by SearchElement(3) are taken.
                String[] indices = key.Split('-');
                // The layout comes from the project, not from the accessor's activated layout.
                Layout l = GuiComponentAccessor.Instance.RegioApplication.Project.Layouts[indices[0]];
                Section s = null;

                // get the section..
                if (indices.Length > 1)
                {
                    Section[] sections = l.GetSections();
                    int sindex = -1;
                    // The second part is a position in the section array, checked against the
                    // upper bound.
                    if (int.TryParse(indices[1], out sindex) && sindex < sections.Length)
                    {
                        s = sections[sindex];
                    }
                }
                // Without a resolvable section, nothing is activated.
                if (s == null) return;

                // get the page..
                Page p = null;
                if (indices.Length > 2 && s != null)
                {
                    Page[] pages = s.GetPages();
                    int pindex = -1;
                    // The third part is a page key, not a position. An unparsable value ends the
                    // method.
                    if (!int.TryParse(indices[2], out pindex)) return;
                    foreach (Page tmp in pages)
                    {
                        if (tmp.Key == pindex) { p = tmp; break; }
                    }
                    // Pages are searched first; the section's master page is the fallback, so
                    // master page nodes resolve too.
                    if (p == null && s.MasterPage.Key == pindex)
                        p = s.MasterPage;

                    // A page key that matches neither a page nor the master page ends the method
                    // without raising the event.
                    if (p == null) return;
                }

                LayoutElement e = null;
                if (indices.Length > 3)
                {
                    // get the element..
                    int eindex = -1;
                    // Only the last part is used as the element key, so any parts between the page
                    // key and the last one do not affect the lookup.
                    if (int.TryParse(indices[indices.Length - 1], out eindex))
                    {
                        e = p.SearchElement(eindex);
                    }
                }

                try
                {
                    if (ElementActivated != null)
                    {
                        // The flag is set only when a subscriber exists and is always reset in
                        // finally. Accessor events raised while the host reacts therefore skip
                        // rebuilding the tree.
                        _IAmSelectingAnElement = true;
                        ElementActivated(l, s, p, e);
                    }
                }
                finally
                {
                    _IAmSelectingAnElement = false;
                }
            }
        }

        #endregion
    }
}
