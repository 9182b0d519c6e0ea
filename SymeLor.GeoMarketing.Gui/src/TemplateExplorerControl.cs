/*
 * Shows templates, background maps and, when the "OnlineMaps" feature is supported, tile providers
 * as three branches of one tree, with a right-click menu run by an Infragistics toolbars manager.
 * The constructor builds the root nodes and fills the background and tile branches; Init must
 * follow to hand over the GuiManager, template folder and path and to build the popup menu, which
 * the right-click handler shows. Template folders load lazily: expanding a folder node re-reads
 * that folder and rebuilds its children. Dragging packs the objects behind the selected nodes into
 * an ArrayList. Menu clicks go to plugins first, and path changes are only reported through
 * events, not applied here.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinTree;
using Debug = System.Diagnostics.Debug;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Gui
{
	///<summary>
	/// UserControl to display templates, background maps and map tiles in a hierarchical manner.
	///</summary>
	internal class TemplateExplorerControl : System.Windows.Forms.UserControl
	{
		#region Components
		// required designer variable
		private System.ComponentModel.Container components;
		private MyUltraTree _ultraTree1;
		/// <summary>
		/// Root folder behind the templates branch; set through the TemplateFolder property, which
		/// reloads the branch at once.
		/// </summary>
		private TemplateFolder _TemplateDirectory;
		/// <summary>
		/// Start folder for the folder dialog and the value a new choice is compared with to decide
		/// whether TemplatePathChanged fires; no template loading reads it here.
		/// </summary>
		private string _TemplatePath;
		private UltraToolbarsManager ultraToolbarsManager1;
		private UltraToolbarsDockArea _TemplateExplorerControl_Toolbars_Dock_Area_Left;
		private UltraToolbarsDockArea _TemplateExplorerControl_Toolbars_Dock_Area_Right;
		private UltraToolbarsDockArea _TemplateExplorerControl_Toolbars_Dock_Area_Top;
		private UltraToolbarsDockArea _TemplateExplorerControl_Toolbars_Dock_Area_Bottom;

		#endregion Components

		#region TreeView Stuff

		/// <summary>
		/// Created in initContextMenues, so it exists only after Init has run; _ultraTree1_MouseUp
		/// shows it on right mouse up.
		/// </summary>
		private PopupMenuTool _ContextMenu;
		private GuiManager				_GuiManager;
		/// <summary>
		/// Local lock that suppresses the popup in addition to the GuiManager's lock for the tree
		/// context menu.
		/// </summary>
		private bool           _ContextMenuLocked;
		/// <summary>
		/// Gives plugins the first say on tool clicks and on tool enabled states.
		/// </summary>
		private IntrinsicMenuController   _IntrinsicMenuController;
		private System.Windows.Forms.ImageList _imageList = new System.Windows.Forms.ImageList();

		/// <summary>
		/// The three branch roots; _tilesRootNode stays null when "OnlineMaps" is unsupported, so
		/// every use of it checks the feature first.
		/// </summary>
		private UltraTreeNode _templatesRootNode;
		private UltraTreeNode _backgroundMapsRootNode;
		private UltraTreeNode _tilesRootNode;

		private const string NODE_KEY_TEMPLATES_ROOT = "TemplatesRoot";
		private const string NODE_KEY_BACKGROUNDMAPS_ROOT = "BackgroundMapsRoot";
		private const string NODE_KEY_TILES_ROOT = "TilesRoot";

		/// <summary>
		/// Positions in _imageList, set by InitImageList to match the order the images are added,
		/// e.g. FolderOpen is 0 because its image is added first.
		/// </summary>
		int FolderOpen;
		int FolderClosed;
		int LayerTypePoint;
		int LayerTypeLine;
		int LayerTypeRegion;
		int LayerTypeArea;
		int LayerTypeObject;
		int LayerTypePointInc;
		int LayerTypeLineInc;
		int LayerTypeRegionInc;
		int LayerTypeAreaInc;
		int InsertMap;
		int InsertTile;

		/// <summary>
		/// Each index field must equal the position of its Add call; inserting an image in the
		/// middle shifts every later image and requires renumbering the fields after it.
		/// </summary>
		private void InitImageList()
		{
			_imageList.ColorDepth = ColorDepth.Depth32Bit;
			_imageList.ImageSize = new Size(16, 16);
			
			_imageList.Images.Add(IconResources.folder_open_16);
			FolderOpen = 0;
			_imageList.Images.Add(IconResources.folder_16);
			FolderClosed = 1;
			_imageList.Images.Add(IconResources.LayerTypePoint_16);
			LayerTypePoint = 2;
			_imageList.Images.Add(IconResources.LayerTypeLine_16);
			LayerTypeLine = 3;
			_imageList.Images.Add(IconResources.LayerTypeRegion_16);
			LayerTypeRegion = 4;
			_imageList.Images.Add(IconResources.LayerTypeArea_16);
			LayerTypeArea = 5;
			_imageList.Images.Add(IconResources.LayerTypeObject_16);
			LayerTypeObject = 6;
			_imageList.Images.Add(IconResources.LayerTypePointInc_16);
			LayerTypePointInc = 7;
			_imageList.Images.Add(IconResources.LayerTypeLineInc_16);
			LayerTypeLineInc = 8;
			_imageList.Images.Add(IconResources.LayerTypeRegionInc_16);
			LayerTypeRegionInc = 9;
			_imageList.Images.Add(IconResources.LayerTypeAreaInc_16);
			LayerTypeAreaInc = 10;
			_imageList.Images.Add(IconResources.earth_16);
			InsertMap = 11;
			_imageList.Images.Add(IconResources.map_roads_16);
			InsertTile = 12;
		}

		#endregion TreeView Stuff

		/// <summary>
		/// Both events carry the chosen folder as a one-element object array and fire only when the
		/// user picks a folder different from the current one.
		/// </summary>
		public event CommonEventHandler TemplatePathChanged;
		public event CommonEventHandler BackgroundMapsPathChanged;

		/// <summary>
		/// Constructor
		/// </summary>
		public TemplateExplorerControl()
		{
			// Must come first because it creates the toolbars manager and the tree that the
			// following lines configure.
			InitializeComponent();
			// Replaces the OfficeXP style set in InitializeComponent with the application-wide
			// context menu style.
			ultraToolbarsManager1.Style = GuiConstants.ContextMenuStyle;
			InitImageList();
			_ultraTree1.ImageList = this._imageList;

			this._IntrinsicMenuController = new IntrinsicMenuController(ultraToolbarsManager1);

			_templatesRootNode = new UltraTreeNode(NODE_KEY_TEMPLATES_ROOT, GuiManager.StringTable.Get("TemplateExplorer_TemplateRootText"));
			this._templatesRootNode.Override.NodeAppearance.Image =
				this.FolderClosed;
			this._templatesRootNode.Override.ExpandedNodeAppearance.Image =
				this.FolderOpen;

			this._backgroundMapsRootNode = new UltraTreeNode(NODE_KEY_BACKGROUNDMAPS_ROOT, GuiManager.StringTable.Get("TemplateExplorer_BackgroundMapsRootText"));
			this._backgroundMapsRootNode.Override.NodeAppearance.Image =
				this.FolderClosed;
			this._backgroundMapsRootNode.Override.ExpandedNodeAppearance.Image =
				this.FolderOpen;

			// The tiles root is created and added only under this feature, keeping the tree to two
			// roots otherwise.
			if (FeatureManager.SupportsFeature("OnlineMaps"))
			{
				_tilesRootNode = new UltraTreeNode(NODE_KEY_TILES_ROOT, GuiManager.StringTable.Get("TemplateExplorer_TilesRootText"));
				this._tilesRootNode.Override.NodeAppearance.Image =
					this.FolderClosed;
				this._tilesRootNode.Override.ExpandedNodeAppearance.Image =
					this.FolderOpen;
			}
			
			_ultraTree1.Nodes.Add(this._templatesRootNode);
			_ultraTree1.Nodes.Add(this._backgroundMapsRootNode);
			
			if (FeatureManager.SupportsFeature("OnlineMaps"))
			{
				_ultraTree1.Nodes.Add(this._tilesRootNode);
			}
			
			// TemplateFolder is still null here, so the template part is skipped; only the
			// background and tile branches are filled now.
			RefreshExplorer();
		}

		/// <summary>
		/// Used for component programming.
		/// </summary>
		public void Init(GuiManager gm, TemplateFolder tf, string tp)
		{
			// TemplateFolder is set after the GuiManager because its setter reloads the templates
			// branch immediately.
			_GuiManager = gm;
			_TemplatePath = tp;
			TemplateFolder = tf;
			// Must run before the user can right-click, since the popup shown on mouse up is
			// created here.
			initContextMenues();
		}

		/// <summary>
		/// Rebuilds all three branches; the null node argument makes refreshTemplates rebuild the
		/// templates root's children.
		/// </summary>
		public void RefreshExplorer()
		{
			this.refreshTemplates(this.TemplateFolder, null);
			this.refreshBackgroundProjects();
			this.refreshMapTiles();
		}

		/// <summary>
		/// Rebuilds the background branch from the current BackgroundProjectTree without re-reading
		/// it; the Refresh menu item calls its Refresh first.
		/// </summary>
		public void RefreshBackgroundMaps()
		{
			refreshBackgroundProjects();
		}

		/// <summary>
		/// Handling of intrinsic context menus
		/// </summary>
		public IntrinsicMenuController IntrinsicMenuController
		{
			get { return _IntrinsicMenuController; }
		}

		/// <summary>
		/// TemplateFolder
		/// </summary>
		public TemplateFolder TemplateFolder
		{
			get
			{
				return _TemplateDirectory;
			}

			set
			{
				// Setting null leaves the existing template nodes in place, because
				// refreshTemplates does nothing for a null folder.
				_TemplateDirectory = value;
				this.refreshTemplates(_TemplateDirectory, null);
			}
		}

		/// <summary>
		/// GuiManager
		/// </summary>
		public GuiManager GuiManager
		{
			get
			{
				return _GuiManager;
			}

			set
			{
				_GuiManager = value;
			}
		}

		/// <summary>
		/// ContextMenuLocked
		/// </summary>
		public bool ContextMenuLocked
		{
			get
			{
				return _ContextMenuLocked;
			}

			set
			{
				_ContextMenuLocked = value;
			}
		}

		/// <summary>
		/// TemplatePath
		/// </summary>
		public string TemplatePath
		{
			get
			{
				return _TemplatePath;
			}

			set
			{
				_TemplatePath = value;
			}
		}

		/// <summary>
		/// Tree
		/// </summary>
		public UltraTree Tree
		{
			get
			{
				return _ultraTree1;
			}
		}

		/// <summary>
		/// Hides UserControl.Enabled so that only the tree is switched; a caller holding the
		/// control as a base type still reaches the inherited Enabled.
		/// </summary>
		public new bool Enabled
		{
			get
			{
				return _ultraTree1.Enabled;
			}
			set
			{
				_ultraTree1.Enabled = value;
			}
		}

		#region Context Menues
		private void initContextMenues()
		{
			// The Exists check keeps a repeated Init from adding the popup twice; the three button
			// tools themselves already exist from InitializeComponent and are only placed and
			// captioned here.
			if (!ultraToolbarsManager1.Tools.Exists("ContextMenu"))
			{
				// Init context-menu
				this._ContextMenu = new PopupMenuTool("ContextMenu");
				this.ultraToolbarsManager1.Tools.Add(this._ContextMenu);
				this._ContextMenu.Tools.AddTool("Refresh");
				this.ultraToolbarsManager1.Tools["Refresh"].SharedProps.Caption = GuiManager.StringTable.Get("TemplExpl_ctxRefresh");

				// In client-server mode the popup offers only Refresh, since both path-changing
				// entries are left out.
				if (!GuiManager.RegioApplication.ClientServerMode)
				{
					this._ContextMenu.Tools.AddTool("ChangePath");
					this.ultraToolbarsManager1.Tools["ChangePath"].SharedProps.Caption = GuiManager.StringTable.Get("TemplExpl_ctxGetDirectory");
					this._ContextMenu.Tools.AddTool("ChangeBackgroundMapsPath");
					this.ultraToolbarsManager1.Tools["ChangeBackgroundMapsPath"].SharedProps.Caption = GuiManager.StringTable.Get("TemplExpl_ctxChangeBackgroundMapsPath");
				}
			}
		} // initContextMenues

		#endregion Context Menues

		/// <summary>
		/// Re-reads f, then fills either the templates root (tn null) or the folder node tn with
		/// sorted subfolders followed by sorted template files, picking each file's icon from its
		/// preview type; a wait cursor is shown until the finally block.
		/// </summary>
		private void refreshTemplates(TemplateFolder f, UltraTreeNode tn)
		{
			if (f != null)
			{
				this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
				try
				{
					f.Refresh();

					// A non-null node that is not a folder node is not cleared, so new children
					// would be appended to what it already holds.
					if (tn != null && tn is TemplateFolderUltraTreeNode)
					{
						tn.Nodes.Clear();
					}
					else if (tn == null)
					{
						this._templatesRootNode.Nodes.Clear();
					}

					UltraTreeNode node;

					// Both lists are copied into ArrayLists so sorting does not reorder the
					// folder's own collections.
					ArrayList folders = new ArrayList(f.Folders);
					folders.Sort(new TemplateFolderComparer());

					ArrayList templates = new ArrayList(f.Templates);
					templates.Sort(new TemplateFileComparer());

					// Folders are added before templates, so folders always appear above files at
					// each level.
					foreach (TemplateFolder folder in folders)
					{
						node = new TemplateFolderUltraTreeNode(folder);
						node.Override.NodeAppearance.Image = this.FolderClosed;
						node.Override.ExpandedNodeAppearance.Image = this.FolderOpen;						

						if (tn == null)
						{
							this._templatesRootNode.Nodes.Add(node);
						}
						else
						{
							tn.Nodes.Add(node);
						}
					}

					foreach (TemplateFile template in templates)
					{
						node = new TemplateFileUltraTreeNode(template);

						// Example: a Line template marked incomplete gets LayerTypeLineInc (index
						// 8), a complete one LayerTypeLine (index 3).
						switch ((LayerType)template.PreviewType)
						{
							case LayerType.Line:
			
								if (template.IsIncomplete)
								{
									node.Override.NodeAppearance.Image = this.LayerTypeLineInc;
								}
								else
								{
									node.Override.NodeAppearance.Image = this.LayerTypeLine;
								}
								break;

							case LayerType.Point:
			
								if (template.IsIncomplete)
								{
									node.Override.NodeAppearance.Image = this.LayerTypePointInc;
								}
								else
								{
									node.Override.NodeAppearance.Image = this.LayerTypePoint;
								}
								break;

							// Region icons depend on two flags: segmented previews use the Region
							// icons, others the Area icons, each with an incomplete variant, e.g.
							// incomplete and not segmented gives LayerTypeAreaInc (index 10).
							case LayerType.Region:

								if (template.IsIncomplete)
								{
									if (template.PreviewSegmented)
									{
				   						node.Override.NodeAppearance.Image = this.LayerTypeRegionInc;
									}
									else
									{
										node.Override.NodeAppearance.Image = this.LayerTypeAreaInc;
									}
								}
								else
								{
									if (template.PreviewSegmented)
									{
										node.Override.NodeAppearance.Image = this.LayerTypeRegion;
									}
									else
									{
										node.Override.NodeAppearance.Image = this.LayerTypeArea;
									}
								}

								break;

							// Object templates have no incomplete variant and get the same icon
							// either way.
							case LayerType.Object:

								node.Override.NodeAppearance.Image = this.LayerTypeObject;
								break;

							// Any other preview type falls back to the complete Region icon.
							default:

								node.Override.NodeAppearance.Image = this.LayerTypeRegion;
								break;
						}

						if (tn == null)
						{
							this._templatesRootNode.Nodes.Add(node);
						}
						else
						{
							tn.Nodes.Add(node);
						}
					}

					// Only a full rebuild updates the root text; an empty root shows the prompt to
					// set a path, which a double-click on that root answers with a folder dialog.
					if (tn == null)
					{
						if (this._templatesRootNode.Nodes.Count == 0)
						{
							this._templatesRootNode.Text = GuiManager.StringTable.Get("TemplateExplorerSetTemplatePath");
						}
						else
						{
							this._templatesRootNode.Text = GuiManager.StringTable.Get("TemplateExplorer_TemplateRootText");
						}

						if (this._templatesRootNode.Nodes.Count > 0)
						{
							this._templatesRootNode.Expanded = true;
						}
					}
				}
				finally
				{
					this.Cursor = System.Windows.Forms.Cursors.Default;
				}
			}
		}

		/// <summary>
		/// The root's Tag is set to the tree root even when that is null; the branch is then filled
		/// recursively, and an empty result switches the root text to the set-path prompt.
		/// </summary>
		private void refreshBackgroundProjects()
		{
			this._backgroundMapsRootNode.Nodes.Clear();
			this._backgroundMapsRootNode.Tag = GuiManager.RegioApplication.BackgroundProjectTree.Root;
			if (GuiManager.RegioApplication.BackgroundProjectTree.Root != null)
			{
				initBackgroundProjectNode(this._backgroundMapsRootNode, GuiManager.RegioApplication.BackgroundProjectTree.Root);
			}
			if (this._backgroundMapsRootNode.Nodes.Count == 0)
			{
				this._backgroundMapsRootNode.Text = GuiManager.StringTable.Get("TemplateExplorerSetBackgroundMapsPath");
			}
			else
			{
				this._backgroundMapsRootNode.Text = GuiManager.StringTable.Get("TemplateExplorer_BackgroundMapsRootText");
				this._backgroundMapsRootNode.Expanded = true;
			}

		} // refreshBackgroundProjects
		private void refreshMapTiles()
		{
			// Without the feature _tilesRootNode was never created, so returning here avoids
			// touching it.
			if (!FeatureManager.SupportsFeature("OnlineMaps"))
			{
				return;
			}
			this._tilesRootNode.Nodes.Clear();
			foreach (ITileProvider tileProvider in GuiManager.RegioApplication.TileProviders)
			{
				UltraTreeNode node = new UltraTreeNode();
				// The provider object is stored in the Tag so dragging the node can hand it over.
				node.Tag = tileProvider;
				node.Text = tileProvider.Name;
				node.Override.NodeAppearance.Image = this.InsertTile;

				_tilesRootNode.Nodes.Add(node);
			}

		} // refreshMapTiles


		/// <summary>
		/// True for a background folder node, a background project node, or a map node whose parent
		/// is a project node.
		/// </summary>
		private bool isBackgroundProjectsStructureNode( UltraTreeNode node )
		{
			if ( node.Tag is BackgroundProjectTreeNode ) {
				return true;
			}
			if ( node.Tag is BackgroundProject ) {
				return true;
			}
			if ( node.Parent != null && node.Parent.Tag is BackgroundProject ) {
				return true;
			}
			return false;
		}	// isBackgroundProjectStructureNode
		
		/// <summary>
		/// Depth first: subfolders are added in their existing order, each filled before it is
		/// attached, then projects are sorted by name and each gets its maps sorted by name.
		/// </summary>
		private void initBackgroundProjectNode(UltraTreeNode uNode, BackgroundProjectTreeNode bptNode )
		{
			for ( int i = 0; i < bptNode.Folders.Count; i++ )
			{
				UltraTreeNode node = new UltraTreeNode();
				node.Text = bptNode.Folders[i].DirectoryName;
				node.Tag = bptNode.Folders[i];

				node.Override.NodeAppearance.Image = this.FolderClosed;
				node.Override.ExpandedNodeAppearance.Image = this.FolderOpen;

				initBackgroundProjectNode(node, bptNode.Folders[i] );
				uNode.Nodes.Add(node);
			}
			BackgroundProject[] bArray = new BackgroundProject[bptNode.BackgroundProjects.Count];	
			string[] sArray = new string[bptNode.BackgroundProjects.Count];	
			for ( int i = 0; i < bptNode.BackgroundProjects.Count; i++ )
			{
				bArray[i] = bptNode.BackgroundProjects[i];	
				sArray[i] = bptNode.BackgroundProjects[i].BackgroundProjectName ;	
			}
			NaturalStringComparer comparer = new NaturalStringComparer();
			// Sorts the name array with the comparer and moves the project array in step, so
			// bArray ends up ordered by name.
			Array.Sort( sArray, bArray, comparer );
			for ( int i = 0; i < bArray.Length; i++ )
			{
				UltraTreeNode node = new UltraTreeNode();
				node.Text = bArray[i].BackgroundProjectName;
				node.Tag = bArray[i];

				BackgroundMap[] bmArray = new BackgroundMap[bArray[i].BackgroundMaps.Count];
				string[] smArray = new string[bArray[i].BackgroundMaps.Count];
				// The maps are walked with foreach, so r supplies the array index.
				int r = 0;
				foreach (BackgroundMap bm in bArray[i].BackgroundMaps) 
				{
					bmArray[r] = bm;	
					smArray[r] = bm.Name ;	
					r++;
				}
				Array.Sort( smArray, bmArray, comparer );
				for ( int m = 0; m < bmArray.Length; m++ )
				{
					UltraTreeNode bnode = new UltraTreeNode();
					bnode.Text = bmArray[m].Name;
					bnode.Tag = bmArray[m];
					 				
					bnode.Override.NodeAppearance.Image = this.InsertMap;
					
					node.Nodes.Add(bnode);
				}
				uNode.Nodes.Add(node);
			}
		} // initBackgroundProjectNode

		#region Dispose

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed components are disposed when called from Dispose(); the finalizer path
			// goes straight to the base class.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion Dispose

		#region Plugin stuff
		/// <summary>
		/// True means a plugin handled the click and the built-in handling is skipped.
		/// </summary>
		private bool raiseClickForPlugins(string toolKey, object[] args)
		{
			return this._IntrinsicMenuController.Raise_ToolClick(
				toolKey, args);
		}

		/// <summary>
		/// True when a plugin fixes the tool's state, which is then applied; the enabled check
		/// comes first, so it wins if a plugin reports both.
		/// </summary>
		private bool isToolEnabledStateDefinedByPlugin(string toolKey)
		{
			if (this._IntrinsicMenuController.IsToolEnabled(toolKey))
			{
				this.ultraToolbarsManager1.Tools[toolKey].SharedProps.Enabled = true;
				return true;
			}

			if (this._IntrinsicMenuController.IsToolDisabled(toolKey))
			{
				this.ultraToolbarsManager1.Tools[toolKey].SharedProps.Enabled = false;
				return true;
			}

			return false;
		}
		#endregion Plugin stuff

		#region Component DesignerLayout
		/// <summary>
		/// Initialisierung von InitializeComponent
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TemplateExplorerControl));
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Refresh");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ChangePath");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool3 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ChangeBackgroundMapsPath");
            Infragistics.Win.Appearance RefreshAppearance = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTree.Override _ultraTree1_Override = new Infragistics.Win.UltraWinTree.Override();
            this._TemplateExplorerControl_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
            this._TemplateExplorerControl_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._TemplateExplorerControl_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._TemplateExplorerControl_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._ultraTree1 = new SymeLor.GeoMarketing.Gui.MyUltraTree();
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._ultraTree1)).BeginInit();
            this.SuspendLayout();
            // 
            // _TemplateExplorerControl_Toolbars_Dock_Area_Left
            // 
            this._TemplateExplorerControl_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._TemplateExplorerControl_Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(158)))), ((int)(((byte)(190)))), ((int)(((byte)(245)))));
            this._TemplateExplorerControl_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
            this._TemplateExplorerControl_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._TemplateExplorerControl_Toolbars_Dock_Area_Left, "_TemplateExplorerControl_Toolbars_Dock_Area_Left");
            this._TemplateExplorerControl_Toolbars_Dock_Area_Left.Name = "_TemplateExplorerControl_Toolbars_Dock_Area_Left";
            this._TemplateExplorerControl_Toolbars_Dock_Area_Left.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // ultraToolbarsManager1
            // 
            this.ultraToolbarsManager1.DesignerFlags = 1;
            this.ultraToolbarsManager1.DockWithinContainer = this;
            this.ultraToolbarsManager1.ImageTransparentColor = System.Drawing.Color.Teal;
            this.ultraToolbarsManager1.ShowFullMenusDelay = 500;
            this.ultraToolbarsManager1.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.OfficeXP;
            RefreshAppearance.Image = IconResources.refresh_16;
            buttonTool1.SharedPropsInternal.AppearancesSmall.Appearance = RefreshAppearance;
            resources.ApplyResources(buttonTool1.SharedPropsInternal, "buttonTool1.SharedPropsInternal");
            buttonTool1.ForceApplyResources = "SharedPropsInternal";
            resources.ApplyResources(buttonTool2.SharedPropsInternal, "buttonTool2.SharedPropsInternal");
            buttonTool2.ForceApplyResources = "SharedPropsInternal";
            resources.ApplyResources(buttonTool3.SharedPropsInternal, "buttonTool3.SharedPropsInternal");
            buttonTool3.ForceApplyResources = "SharedPropsInternal";
            this.ultraToolbarsManager1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool1,
            buttonTool2,
            buttonTool3});
            this.ultraToolbarsManager1.BeforeToolDropdown += new Infragistics.Win.UltraWinToolbars.BeforeToolDropdownEventHandler(this.ultraToolbarsManager1_BeforeToolDropdown);
            this.ultraToolbarsManager1.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.ultraToolbarsManager1_ToolClick);
            // 
            // _TemplateExplorerControl_Toolbars_Dock_Area_Right
            // 
            this._TemplateExplorerControl_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._TemplateExplorerControl_Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(158)))), ((int)(((byte)(190)))), ((int)(((byte)(245)))));
            this._TemplateExplorerControl_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
            this._TemplateExplorerControl_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._TemplateExplorerControl_Toolbars_Dock_Area_Right, "_TemplateExplorerControl_Toolbars_Dock_Area_Right");
            this._TemplateExplorerControl_Toolbars_Dock_Area_Right.Name = "_TemplateExplorerControl_Toolbars_Dock_Area_Right";
            this._TemplateExplorerControl_Toolbars_Dock_Area_Right.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _TemplateExplorerControl_Toolbars_Dock_Area_Top
            // 
            this._TemplateExplorerControl_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._TemplateExplorerControl_Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(158)))), ((int)(((byte)(190)))), ((int)(((byte)(245)))));
            this._TemplateExplorerControl_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
            this._TemplateExplorerControl_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._TemplateExplorerControl_Toolbars_Dock_Area_Top, "_TemplateExplorerControl_Toolbars_Dock_Area_Top");
            this._TemplateExplorerControl_Toolbars_Dock_Area_Top.Name = "_TemplateExplorerControl_Toolbars_Dock_Area_Top";
            this._TemplateExplorerControl_Toolbars_Dock_Area_Top.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _TemplateExplorerControl_Toolbars_Dock_Area_Bottom
            // 
            this._TemplateExplorerControl_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._TemplateExplorerControl_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(158)))), ((int)(((byte)(190)))), ((int)(((byte)(245)))));
            this._TemplateExplorerControl_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            this._TemplateExplorerControl_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._TemplateExplorerControl_Toolbars_Dock_Area_Bottom, "_TemplateExplorerControl_Toolbars_Dock_Area_Bottom");
            this._TemplateExplorerControl_Toolbars_Dock_Area_Bottom.Name = "_TemplateExplorerControl_Toolbars_Dock_Area_Bottom";
            this._TemplateExplorerControl_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _ultraTree1
            // 
            this._ultraTree1.BorderStyle = Infragistics.Win.UIElementBorderStyle.None;
            resources.ApplyResources(this._ultraTree1, "_ultraTree1");
            this._ultraTree1.Name = "_ultraTree1";
            _ultraTree1_Override.SelectionType = Infragistics.Win.UltraWinTree.SelectType.Extended;
            this._ultraTree1.Override = _ultraTree1_Override;
            this._ultraTree1.Scrollable = Infragistics.Win.UltraWinTree.Scrollbar.Both;
            this._ultraTree1.ScrollBounds = Infragistics.Win.UltraWinTree.ScrollBounds.ScrollToFill;
            this._ultraTree1.BeforeExpand += new Infragistics.Win.UltraWinTree.BeforeNodeChangedEventHandler(this.eh_ultraTree1_BeforeExpand);
            this._ultraTree1.DoubleClick += new System.EventHandler(this._ultraTree1_DoubleClick);
            this._ultraTree1.KeyDown += new System.Windows.Forms.KeyEventHandler(this._ultraTree1_KeyDown);
            this._ultraTree1.MouseLeave += new System.EventHandler(this._ultraTree1_MouseLeave);
            this._ultraTree1.MouseHover += new System.EventHandler(this._ultraTree1_MouseHover);
            this._ultraTree1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.eh_ultraTree1_MouseMove);
            this._ultraTree1.MouseUp += new System.Windows.Forms.MouseEventHandler(this._ultraTree1_MouseUp);
            // 
            // TemplateExplorerControl
            // 
            this.Controls.Add(this._ultraTree1);
            this.Controls.Add(this._TemplateExplorerControl_Toolbars_Dock_Area_Left);
            this.Controls.Add(this._TemplateExplorerControl_Toolbars_Dock_Area_Right);
            this.Controls.Add(this._TemplateExplorerControl_Toolbars_Dock_Area_Bottom);
            this.Controls.Add(this._TemplateExplorerControl_Toolbars_Dock_Area_Top);
            this.Name = "TemplateExplorerControl";
            resources.ApplyResources(this, "$this");
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._ultraTree1)).EndInit();
            this.ResumeLayout(false);

		}
        #endregion
		/// <summary>
		/// Each expansion re-reads the folder, so changes on disk show up whenever a folder node is
		/// opened.
		/// </summary>
		private void eh_ultraTree1_BeforeExpand(object sender, CancelableNodeEventArgs e)
		{
			try
			{
				if (e.TreeNode is TemplateFolderUltraTreeNode)
				{
					this.refreshTemplates(
						((TemplateFolderUltraTreeNode)e.TreeNode).TemplateFolder,
						e.TreeNode);
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}		

		/// <summary>
		/// Starts a drag while the left button is held over a node. The selection may be one
		/// template folder or any number of template files; a folder after anything, or a file
		/// after a folder, clears the selection and cancels, e.g. [file, folder] fails at the
		/// folder because foundFile is already true.
		/// </summary>
		private void eh_ultraTree1_MouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				if (e.Button != MouseButtons.Left)
				{
					return;
				}
			
				UltraTreeNode clickedNode = _ultraTree1.GetNodeFromPoint(e.X, e.Y);
				if (clickedNode == null || _ultraTree1.SelectedNodes.Count == 0)
				{
					return;
				}

				ArrayList al = new ArrayList(_ultraTree1.SelectedNodes.Count);
				bool foundFolder = false;
				bool foundFile = false;
				// first checking
				foreach (UltraTreeNode iNode in _ultraTree1.SelectedNodes)
				{
					if (iNode is TemplateFolderUltraTreeNode)
					{
						if (foundFolder || foundFile)
						{
							this._ultraTree1.SelectedNodes.Clear();
							return;
						}
						al.Add(((TemplateFolderUltraTreeNode)iNode).TemplateFolder);
						foundFolder = true;
					}
					else if (iNode is TemplateFileUltraTreeNode)
					{
						if (foundFolder)
						{
							this._ultraTree1.SelectedNodes.Clear();
							return;
						}
						al.Add(((TemplateFileUltraTreeNode)iNode).TemplateFile);
						foundFile = true;
					}
					else if (iNode.Tag != null && iNode.Tag is BackgroundMap)
					{
						al.Add(iNode.Tag);			
					}
					else if (iNode.Tag != null && iNode.Tag is BackgroundProject)
					{
						BackgroundProject bp = (BackgroundProject)iNode.Tag;
						// A project contributes each of its maps, not the project itself.
						foreach (object backgroundMap in bp.BackgroundMaps)
						{
							BackgroundMap bm = (BackgroundMap)backgroundMap;
							al.Add(bm);
						}
					}
					else if (iNode.Tag != null && iNode.Tag is ITileProvider)
					{
						al.Add(iNode.Tag);
					}
				}

				// Nodes matching none of the branches, such as the roots, add nothing, so the list
				// can be empty when the drag starts.
				this._ultraTree1.DoDragDrop(al, DragDropEffects.Copy | DragDropEffects.Move);
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Same selection rules as the drag but only for template nodes: an invalid mix clears the
		/// selection and returns null, and any other node is ignored.
		/// </summary>
		public ArrayList GetSelected()
		{			
			ArrayList al = new ArrayList(_ultraTree1.SelectedNodes.Count);
			bool foundFolder = false;
			bool foundFile = false;
			// first checking
			foreach (UltraTreeNode iNode in _ultraTree1.SelectedNodes)
			{
				if (iNode is TemplateFolderUltraTreeNode)
				{
					if (foundFolder || foundFile)
					{
						this._ultraTree1.SelectedNodes.Clear();
						return null;
					}
					al.Add(((TemplateFolderUltraTreeNode)iNode).TemplateFolder);
					foundFolder = true;
				}
				else if (iNode is TemplateFileUltraTreeNode)
				{
					if (foundFolder)
					{
						this._ultraTree1.SelectedNodes.Clear();
						return null;
					}
					al.Add(((TemplateFileUltraTreeNode)iNode).TemplateFile);
					foundFile = true;
				}
			}
			return al;
		}

		private void _ultraTree1_KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				// Ctrl+R reloads templates and rebuilds the background branch from the existing
				// tree; tile providers are not reloaded.
				if (e.KeyData == (Keys.R | Keys.Control))
				{
					refreshTemplates(this.TemplateFolder, null);
					RefreshBackgroundMaps();
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void _ultraTree1_MouseLeave (object sender, EventArgs e)
		{
		}

		private void _ultraTree1_MouseHover(object sender, EventArgs e)
		{
		}

		public void RereadTemplates()
		{
			refreshTemplates (this.TemplateFolder, null);
		}

		private void ultraToolbarsManager1_BeforeToolDropdown(object sender, BeforeToolDropdownEventArgs e)
		{
			// Each entry is enabled unless a plugin decides its state; all three tools exist in
			// the manager even when the popup lacks the path entries.
			if (e.Tool.Key == "ContextMenu")
			{
				if (!this.isToolEnabledStateDefinedByPlugin("Refresh"))
				{
					ultraToolbarsManager1.Tools["Refresh"].SharedProps.Enabled = true;
				}
				       
				if (!this.isToolEnabledStateDefinedByPlugin("ChangePath"))
				{
					ultraToolbarsManager1.Tools["ChangePath"].SharedProps.Enabled = true;
				}

				if (!this.isToolEnabledStateDefinedByPlugin("ChangeBackgroundMapsPath"))
				{
					ultraToolbarsManager1.Tools["ChangeBackgroundMapsPath"].SharedProps.Enabled = true;
				}
			}
		}

		private void ultraToolbarsManager1_ToolClick(object sender, ToolClickEventArgs e)
		{
			try
			{
				// Plugins get the click first with no arguments; a true result ends handling here.
				if (this.raiseClickForPlugins(e.Tool.Key, null))
				{
					return;
				}

				switch (e.Tool.Key)
				{
					case "Refresh":

						// Templates are reloaded first, then the background tree is re-read under
						// a wait cursor, then its branch is rebuilt.
						this.refreshTemplates(this.TemplateFolder, null);

						try
						{
							this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
							GuiManager.RegioApplication.BackgroundProjectTree.Refresh();
						}
						finally
						{
							this.Cursor = System.Windows.Forms.Cursors.Default;
						}

						RefreshBackgroundMaps();
						break;

					case "ChangePath":

						// The control does not change TemplatePath itself; the new folder is only
						// passed to the event's handlers.
						string s = GuiTools.AskUserForFolder(this.TemplatePath, GuiManager.StringTable.Get("ChooseFolder"), this);
						if (s != null && !s.Equals(this.TemplatePath) && this.TemplatePathChanged != null)
						{
							this.TemplatePathChanged(new object[] {s});
						}

						break;

					case "ChangeBackgroundMapsPath":
						string s2 = GuiTools.AskUserForFolder(GuiManager.RegioApplication.Settings.BackgroundMapsPath, GuiManager.StringTable.Get("ChooseFolder"), this);
						if (s2 != null && !s2.Equals(GuiManager.RegioApplication.Settings.BackgroundMapsPath) && this.BackgroundMapsPathChanged != null)
						{
							this.BackgroundMapsPathChanged(new object[] {s2});
						}
						break;
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void _ultraTree1_MouseUp(object sender, MouseEventArgs e)
		{
			try
			{
				// The popup needs the right button and neither the GuiManager lock for the tree
				// context nor the local lock.
				if (e.Button == MouseButtons.Right &&
					!this._GuiManager.IsContextMenuLocked(ApplicationContextMenu.WfTreeControlContext) &&
					!this._ContextMenuLocked)
				{
					this._ContextMenu.ShowPopup();
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void _ultraTree1_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				// EventArgs carries no position, so the current mouse position is converted to
				// tree coordinates to find the clicked node.
				Point p = _ultraTree1.PointToClient(Control.MousePosition);
				UltraTreeNode n = _ultraTree1.GetNodeFromPoint(p);
				if (n == null)
				{
					return;
				}
				// Only an empty templates root opens the folder dialog, matching the set-path
				// prompt shown as its text.
				if (n.Equals(this._templatesRootNode) && this._templatesRootNode.Nodes.Count == 0)
				{
					string s = GuiTools.AskUserForFolder(this.TemplatePath, GuiManager.StringTable.Get("ChooseFolder"), this);
					if (s != null && !s.Equals(this.TemplatePath) && this.TemplatePathChanged != null)
					{
						this.TemplatePathChanged(new object[] {s});
					}
				}

				// Same for an empty background maps root, checked against the background maps path
				// in the application settings.
				if (n.Equals(this._backgroundMapsRootNode) && this._backgroundMapsRootNode.Nodes.Count == 0)
				{
						string s = GuiTools.AskUserForFolder(GuiManager.RegioApplication.Settings.BackgroundMapsPath, GuiManager.StringTable.Get("ChooseFolder"), this);
						if (s != null && !s.Equals(GuiManager.RegioApplication.Settings.BackgroundMapsPath) && this.BackgroundMapsPathChanged != null)
						{
							this.BackgroundMapsPathChanged(new object[] {s});
						}					
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}

		}
	}
}
