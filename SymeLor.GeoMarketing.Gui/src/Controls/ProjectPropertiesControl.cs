/*
 * Shows the open project's layouts, layers and columns in a tree next to four property panels, and
 * writes edits back through metadata containers. FillProjectTree builds the tree and attaches a
 * container to each layout, layer and column node. The project gets its own container, kept in a
 * field rather than on its node. Selecting a node fills the matching panel from its container and
 * makes that container the active one. Leaving a box or changing the selection copies the box
 * texts back and sets Changed. SaveOptions saves the project container and every tree container
 * once any flag is set, and every rebuild replaces all containers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Security.Permissions;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Infragistics.Win.UltraWinTree;
using SymeLor.GeoMarketing.Interfaces;
using Infragistics.Win.UltraWinDock;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;

namespace SymeLor.GeoMarketing.Gui.Controls {
	#region ProjectPropertiesControl.

	/// <summary>
	/// Holds at most one active container per kind (layer, layout, column) plus the project
	/// container. The active fields point at the same objects stored as node Tags, so buffering
	/// through them changes exactly what SaveNodesRecursive later saves. A rebuild resets all four
	/// fields together so that no field points into a discarded tree.
	/// </summary>
	internal class ProjectPropertiesControl : System.Windows.Forms.UserControl {
		/// <summary>Container for currently buffered layer-properties.</summary>
		private LayerMetaDataContainer _ActiveLayerData = null;

		/// <summary>Container for currently buffered layout-properties.</summary>
        private LayoutMetaDataContainer _ActiveLayoutData = null;

		/// <summary>Container for currently buffered column-properties.</summary>
		private ColumnMetaDataContainer _ActiveColumnData = null;

		/// <summary>Container for currently buffered project-properties.</summary>
		private ProjectMetaDataContainer _ProjectData = null;

		private List<Layer> _LayersToClose = new List<Layer>();

		#region Constructors.

		/// <summary>
		/// The three application-wide handlers added here are removed again in Dispose. A new
		/// subscription added here needs a matching removal there, because an event source keeps a
		/// reference to its subscriber and would otherwise keep the disposed control alive and keep
		/// calling it.
		/// </summary>
		public ProjectPropertiesControl() {
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
    
			InitializeComponent();	
			// Showing the control rebuilds the tree, which discards buffered edits that were not
			// saved.
			this.VisibleChanged += new EventHandler(Handle_ProjectPropertiesControl_VisibleChanged);			

			// Both application events rebuild the whole tree. This replaces every container, so
			// edits buffered but not yet saved are lost.
			GuiComponentAccessor.Instance.RegioApplication.ProjectResourceMetaDataChanged += new ResourceMetaDataChangedHandler(Handle_RegioApplication_ProjectResourceMetaDataChanged);
			GuiComponentAccessor.Instance.RegioApplication.ColumnChanged += new ColumnChangedHandler(Handle_RegioApplication_ColumnChanged);
			// This event is the point at which pending edits get written. The handler never sets
			// Cancel on its arguments, so closing the menu is never held back, whatever the save
			// does.
			GuiComponentAccessor.Instance.ApplicationMenuClosing += new CancelEventHandler(Handle_Gui_ApplicationMenuClosing);
		}

		#endregion

		#region Event-Handling.

		/// <summary>
		/// Saving only happens while the panel is shown. Edits buffered while it was hidden are
		/// kept until it is shown again or the tree is rebuilt.
		/// </summary>
		private void Handle_Gui_ApplicationMenuClosing(object sender, CancelEventArgs e) {
			if (this.Visible)
				SaveOptions();
		}

		/// <summary>Column meta data changed</summary>
		private void Handle_RegioApplication_ColumnChanged(Column Column, ColumnChangeEventInfo[] changes) {
			// Only a metadata change triggers a rebuild; other column changes are ignored.
			for (int i = 0; i < changes.Length; ++i) {
				//Label is changed
				if (changes[i] == ColumnChangeEventInfo.ColumnMetaData) {
					// Initialize rebuilds the whole tree, so one rebuild covers any number of
					// metadata entries in the array. The break keeps a second matching entry from
					// rebuilding again.
					Initialize();
					break;
				}
			}
		}

		/// <summary>Project resource meta data changed</summary>
		private void Handle_RegioApplication_ProjectResourceMetaDataChanged(ProjectResource resource) {
			// Any resource triggers a full rebuild; there is no update of a single node, so the
			// current selection and any unsaved buffered text are replaced.
			Initialize();
		}

		/// <summary>Saves/changes all settings only if something has changed.</summary>
		public void SaveOptions() {
			// Once any single Changed flag is found, SaveSettings buffers the visible panel again
			// and saves every container in the tree, changed or not. If no flag is set, nothing is
			// written at all.
			if (HasSomethingChanged()) {
				SaveSettings();
			}
		}

		#endregion

		#region Tree-Handling.

		/// <summary>Checks if settings have changed.</summary>
		private bool HasSomethingChanged() {			
			// The visible panel is buffered first, because its last edited text box may not have
			// fired Leave yet and so its container would not yet be marked Changed.
			if (pnlProject.Visible)
				BufferProjectProperties();
			if (pnlLayer.Visible)
				BufferLayerProperties();
			if (pnlLayout.Visible)
				BufferLayoutProperties();
			if (pnlColumn.Visible)
				BufferColumnProperties();

			// Project data is not in the tree, so it is checked separately before the node walk.
			if (_ProjectData != null && _ProjectData.Changed) {
				return true;
			}

			// The tree's top level holds only the project node, whose Tag is the Project itself.
			// That matches none of the container types, so the walk only descends through it into
			// the two root folders.
			return HaveNodesChangedRecursive(this.tvResources.Nodes);
		}

		/// <summary>Checks recursively if settings have changed.</summary>
		private bool HaveNodesChangedRecursive(TreeNodesCollection treeNodesCollection) {
			// A node's own container is checked before its children. The walk stops at the first
			// Changed flag found.
			foreach (UltraTreeNode node in treeNodesCollection) {
				// Folder and project nodes carry ProjectFolder or Project Tags and fall through
				// all three checks, but their children are still searched below.
				if (node.Tag is LayoutMetaDataContainer) {
					if (((LayoutMetaDataContainer)node.Tag).Changed) {
						return true;
					}
				} else if (node.Tag is LayerMetaDataContainer) {
					if (((LayerMetaDataContainer)node.Tag).Changed) {
						return true;
					}
				} else if (node.Tag is ColumnMetaDataContainer) {
					if (((ColumnMetaDataContainer)node.Tag).Changed) {
						return true;
					}
				}
				// Column nodes sit beneath layer nodes, so a changed column is found through this
				// recursion even when its layer is unchanged.
				if (HaveNodesChangedRecursive(node.Nodes)) {
					return true;
				}
			}
			return false;
		}

		#endregion

		#region Initialiaztion.

		/// <summary>Initializes all entries (like combo-boxes etc.)</summary>
		public void Initialize() {

            // The tooltip is set again on every call, so repeated calls simply overwrite it with
            // the same lookup result.
            toolTip1.SetToolTip(btnCancel, GuiManager.StringTable.Get("ProjectPropertiesDiscardChanges"));

			// The project is read from the application on each call rather than kept, so a project
			// replaced since the last call is picked up here.
			Project Project = GuiComponentAccessor.Instance.RegioApplication.Project;

            // Without a project the title and the previous tree are left as they are.
            if (Project != null)
            {
                // A null FileName marks a project that was never saved. Otherwise only the
                // file-name part is shown; for example, a path ending in \data\shop.prj shows as
                // shop.prj.
                if (Project.FileName == null)
                    lbTitle.Text = GuiManager.StringTable.Get("ProjectPropertiesTitleEmptyProject");
                else
                    lbTitle.Text = GuiManager.StringTable.Get("ProjectPropertiesTitle", Path.GetFileName(Project.FileName));

                // FillProjectTree ends by filling the project panel from the new container and
                // selecting the project node.
                FillProjectTree(Project);
            }
		}

        /// <summary>
        /// Visible is read after the change, so only the switch to shown calls Initialize; hiding
        /// leaves the tree and its containers as they are.
        /// </summary>
        private void Handle_ProjectPropertiesControl_VisibleChanged(object sender, EventArgs e) {
            if (Visible)
                Initialize();
        }

		/// <summary>Creates the project-tree with all projects, layouts, layers and columns.</summary>
		/// <param name="project"></param>
		private void FillProjectTree(Project project) {
			// Clearing the nodes drops every container they carried. Once the active fields below
			// are also reset, this control holds no reference to them.
			tvResources.Nodes.Clear();

            // The active containers are reset so that a later buffering call cannot write text-box
            // contents into containers that belonged to the discarded tree.
            _ActiveColumnData = null;
			_ActiveLayerData = null;
            _ActiveLayoutData = null;
			_ProjectData = null;

            // With no project the tree stays empty and _ProjectData stays null. The panels and
            // their text boxes are not touched.
            if (project == null)
                return;

			// _ProjectData has to be set before folders are created, because GetFolderInsertIndex
			// calls IsRootFolderKey, which reads the project from it.
			_ProjectData = new ProjectMetaDataContainer(project);

			// ProjectFolder anlegen
			ProjectFolder LayoutRootFolder = project.ProjectFolderRoot(ProjectResourceType.Layout).RootFolder;
			// The two root folders get fixed nodes below, keyed by their folder keys. AddFolders
			// attaches subfolders to them, and AddLayout and AddLayer find their parent nodes
			// through these keys.
			ProjectFolder LayerRootFolder = project.ProjectFolderRoot(ProjectResourceType.Layer).RootFolder;
          
			// The root node key "root" is what AddLayer uses to start its member-layer search.
			UltraTreeNode projectNode = new UltraTreeNode("root", project.FileName == null ? GuiManager.StringTable.Get("NewProject") : System.IO.Path.GetFileNameWithoutExtension(project.FileName));
			// The Project object as Tag is what AfterSelect tests for to show the project panel.
			projectNode.Tag = project;
			// Selection type is set per node because the tree-wide override set in
			// InitializeComponent uses SelectType.None. Without this line the node could not be
			// selected.
			projectNode.Override.SelectionType = SelectType.SingleAutoDrag;
			projectNode.Override.ExpandedNodeAppearance.Image = IconResources.folder_open_16;
			projectNode.Override.NodeAppearance.Image = IconResources.folder_16;
			projectNode.Override.LabelEdit = Infragistics.Win.DefaultableBoolean.False;
			projectNode.Expanded = true;
			tvResources.Nodes.Add(projectNode);
			// Label editing is switched off tree-wide; names are changed through the text boxes
			// only.
			tvResources.Override.LabelEdit = Infragistics.Win.DefaultableBoolean.False;

			// The node key equals the folder key, so GetNodeByKey finds this node for any layout
			// whose Folder is the layout root.
			UltraTreeNode layoutfolderNode = new UltraTreeNode(LayoutRootFolder.Key, GuiManager.StringTable.Get("PrjExpl_TabCaption_Layout"));
			layoutfolderNode.Tag = LayoutRootFolder;
			layoutfolderNode.Override.SelectionType = SelectType.SingleAutoDrag;
			layoutfolderNode.Override.ExpandedNodeAppearance.Image = IconResources.folder_open_16;
			layoutfolderNode.Override.NodeAppearance.Image = IconResources.folder_16;
			layoutfolderNode.Override.LabelEdit = Infragistics.Win.DefaultableBoolean.False;
			layoutfolderNode.Expanded = true;
			projectNode.Nodes.Add(layoutfolderNode);

			// Same rule for layers: the key is the layer root folder's key, which base layers in
			// that root look up.
			UltraTreeNode layerfolderNode = new UltraTreeNode(LayerRootFolder.Key, GuiManager.StringTable.Get("PrjExpl_TabCaption_Layer"));
			layerfolderNode.Tag = LayerRootFolder;
			layerfolderNode.Override.SelectionType = SelectType.SingleAutoDrag;
			layerfolderNode.Override.ExpandedNodeAppearance.Image = IconResources.folder_open_16;
			layerfolderNode.Override.NodeAppearance.Image = IconResources.folder_16;
			layerfolderNode.Override.LabelEdit = Infragistics.Win.DefaultableBoolean.False;
			layerfolderNode.Expanded = true;
			projectNode.Nodes.Add(layerfolderNode);

			// Folder nodes must exist before layouts and layers are added, because those look up
			// their parent by folder key and are left out of the tree when it is missing.
			ProjectFolderTree ptree = project.ProjectFolderRoot(ProjectResourceType.Layout);
			ProjectFolderCollection pfc = ptree.Folders;
			// Folderschleife
			AddFolders(ptree.RootFolder.Key, pfc);
			ptree = project.ProjectFolderRoot(ProjectResourceType.Layer);
			pfc = ptree.Folders;
			AddFolders(ptree.RootFolder.Key, pfc);

			// Layouts are added in collection order. Each one is appended to its folder node,
			// after any subfolders, because folders were inserted first.
			for (int j = 0; j < project.Layouts.Count; j++) {
				// Layoutnode erzeugen
				AddLayout(project.Layouts[j]);
			}

            // Each array is one layer structure with its alternatives. The same layer can occur in
            // more than one array; AddLayer skips keys already in the tree.
            List<Layer[]> LayerArrayCollectionList = project.CreateLayerStructuresWithAlternatives();

            // Example: with arrays [A, B] and [A, C], A gets a node from the first array. On the
            // second pass the GetNodeByKey check in AddLayer finds A's key and skips it.
            for (int x = 0; x < LayerArrayCollectionList.Count; x++)
            {
                Layer[] StructureArray = LayerArrayCollectionList[x];
	            for (int i = 0; i < StructureArray.Length; i++)
	            {
		            // Knoten erzeugen
		            AddLayer(StructureArray[i]);
	            }
            }

			// Fills the project text boxes from the new container before the project node is
			// selected, so the project panel never shows values from the discarded tree.
			FillProjectProperties();
			projectNode.Selected = true;
		}

		/// <summary>Creates a tree-node for the given layout and inserts it at the appropriate position in the tree.</summary>
		/// <param name="layout"></param>
		private void AddLayout(Layout layout) {
			UltraTreeNode layoutNode = new UltraTreeNode(layout.Key, layout.Name);
			// This container is both what the layout panel edits and what SaveNodesRecursive saves
			// for the layout.
			layoutNode.Tag = new LayoutMetaDataContainer(layout);
			layoutNode.Override.NodeAppearance.Image = IconResources.document_earth_16;
			layoutNode.Override.SelectionType = SelectType.SingleAutoDrag;

			ProjectFolder pfold = layout.Folder;
			UltraTreeNode parentFolderNode = tvResources.GetNodeByKey(pfold.Key);

			// A layout whose folder has no node is left out of the tree, so this control neither
			// shows nor saves it.
			if (parentFolderNode != null)
				parentFolderNode.Nodes.Add(layoutNode);
		}

		/// <summary>Creates a tree-node for the given layer and inserts it at the appropriate position in the tree.</summary>
		/// <param name="layer"></param>
		private void AddLayer(Layer layer) {
            // Stays null whenever no node is inserted. That null is what keeps columns from being
            // added below.
            UltraTreeNode layerNode = null;
			if (layer.IsBaseLayer) {
				// A base layer hangs directly under the node of its own folder.
				layerNode = new UltraTreeNode(layer.Key, layer.Name);
				layerNode.Tag = new LayerMetaDataContainer(layer);
				layerNode.Override.SelectionType = SelectType.SingleAutoDrag;
				layerNode.Override.NodeAppearance.Image = GetLayerTypeIcon(layer);

				// Folder ermitteln
				UltraTreeNode parentFolderNode = tvResources.GetNodeByKey(layer.Folder.Key);
				// und einfügen
				if (parentFolderNode != null && tvResources.GetNodeByKey(layerNode.Key) == null)
					parentFolderNode.Nodes.Add(layerNode);
				else
					layerNode = null;
			} else {
				// A non-base layer hangs under the node of its member layer. It is dropped if that
				// layer has no node yet, so member layers must be added first. The structure list
				// from CreateLayerStructuresWithAlternatives supplies that order.
				UltraTreeNode parentLayerNode = SearchResource(layer.MemberLayer.Key, tvResources.Nodes["root"]);

				// A null result drops the layer without a node. Layers that depend on it then fail
				// the same lookup and are dropped as well.
				if (parentLayerNode != null) {

					layerNode = new UltraTreeNode(layer.Key, layer.Name);
					layerNode.Tag = new LayerMetaDataContainer(layer);
					layerNode.Override.SelectionType = SelectType.SingleAutoDrag;
					layerNode.Override.NodeAppearance.Image = GetLayerTypeIcon(layer);

					// und einfügen
					if (tvResources.GetNodeByKey(layerNode.Key) == null)
						parentLayerNode.Nodes.Add(layerNode);
					else
						layerNode = null;
				}
			}

			// Column nodes are only built when the ConfigureDataGroups feature is on, and only for
			// a layer that got a node.
			if (FeatureManager.SupportsFeature("ConfigureDataGroups") && layerNode != null) {
				AddColumns(layerNode, layer);
			}
					
		}

		/// <summary>Creates a tree-node for all columns given in the layer and inserts the columns in the tree as child-nodes of the given node.</summary>
		/// <param name="layerNode"></param>
		/// <param name="layer"></param>
		private void AddColumns(UltraTreeNode layerNode, Layer layer) {
			// Disposed columns get no node and so are neither shown nor saved.
			foreach (Column column in layer.Columns) {
				if (column.IsDisposed)
					continue;

				// Tree keys must be unique across the whole tree. The layer key is prefixed so the
				// same column key can appear under several layers. Example: layer "L1" and column
				// "pop" give "L1-pop".
				UltraTreeNode colNode = new UltraTreeNode(layer.Key + "-" + column.Key, column.Name);
				colNode.Tag = new ColumnMetaDataContainer(column);
				colNode.Override.SelectionType = SelectType.SingleAutoDrag;

				// Columns are added right after their layer node is inserted. Non-base layers that
				// hang under this layer are added later and so follow its columns.
				layerNode.Nodes.Add(colNode);
			}
		}
		
		/// <summary>
		/// The walk is depth-first: each folder node is inserted before its subfolders are added.
		/// CreateFolder looks up the parent by key and would drop the children of a parent that
		/// does not exist yet.
		/// </summary>
		private void AddFolders(string ParentKey, ProjectFolderCollection pfc) {

			for (int i = 0; i < pfc.Count; i++) {
				ProjectFolder folder = pfc[i];
				// erstellhelfer aufrufen
				CreateFolder(folder, ParentKey);
				ProjectFolderCollection sfolders = folder.Folders;
				// recursiv unterordner ertsellen
				if (sfolders.Count > 0)
					AddFolders(folder.Key, sfolders);
			}
		}

		/// <summary>Insert a new folder in the tree for the given folder under the given parent.</summary>
		/// <param name="folder"></param>
		/// <param name="ParentKey"></param>
		public void CreateFolder(ProjectFolder folder, string ParentKey) {
			// The folder's Key becomes the node key, and the lookups for subfolders, layouts and
			// base layers rely on it.
			UltraTreeNode node = new UltraTreeNode(folder.Key, folder.Name);
			node.Tag = folder;
			node.Override.SelectionType = SelectType.SingleAutoDrag;
			node.Override.ExpandedNodeAppearance.Image = IconResources.folder_open_16;
			node.Override.NodeAppearance.Image = IconResources.folder_16;
			UltraTreeNode ParentNode = tvResources.GetNodeByKey(ParentKey);

			// Without a parent node the folder is left out, and through AddFolders its subfolders
			// are left out too.
			if (ParentNode != null) {
				// Inserting instead of appending keeps folders grouped ahead of layout and layer
				// nodes, even under a parent that already has such children.
				int Index = GetFolderInsertIndex(ParentNode);
				ParentNode.Nodes.Insert(Index, node);
			}
		}

		/// <summary>Gets the index of a folder-node.</summary>
		/// <param name="node"></param>
		private int GetFolderInsertIndex(UltraTreeNode node) {
			// Folders are kept ahead of layout and layer nodes. The new folder goes before the
			// first child that is neither a folder nor a root folder, or at the end. Example:
			// children [FolderA, Layout1] give index 1.
			if (node.Nodes.Count == 0)
				return 0;

			for (int i = 0; i < node.Nodes.Count; i++) {
				if (!(node.Nodes[i].Tag is ProjectFolder) && !IsRootFolderKey(node.Nodes[i].Key))
					return i;
			}

			// Every child is a folder, so the new folder goes at the end.
			return node.Nodes.Count;
		}

		/// <summary>Checks whether the given key is the key of one of the project's root folders.</summary>
		/// <param name="Key"></param>
		private bool IsRootFolderKey(string Key) {
			// Both root keys are looked up again on every call, which happens once for each child
			// that GetFolderInsertIndex checks.
			string KeyLayoutRoot = _ProjectData.Project.ProjectFolderRoot(ProjectResourceType.Layout).RootFolder.Key;
			string KeyLayerRoot = _ProjectData.Project.ProjectFolderRoot(ProjectResourceType.Layer).RootFolder.Key;

			return Key == KeyLayoutRoot || Key == KeyLayerRoot;
		}

		/// <summary>
		/// Depth-first search in which a node's children are checked before the node itself. The
		/// first layer node with a matching key is returned, or null if none matches.
		/// </summary>
		private UltraTreeNode SearchResource(string Key, UltraTreeNode node) {
			// AddLayer starts the search at the "root" node, so folders, layouts and columns are
			// walked too. Only nodes with a layer container can match.
			foreach (UltraTreeNode currnode in node.Nodes) {
				// Because AddLayer keeps layer node keys unique, at most one layer node can match,
				// so searching children first does not change the result.
				if (currnode.Nodes != null) {
					UltraTreeNode tmpnode = SearchResource(Key, currnode);
					if (tmpnode != null) {
						return tmpnode;
					}
				}
				if (currnode.Tag is LayerMetaDataContainer) {
					// The comparison uses the container's layer key, not the node key. For layer
					// nodes the two are the same, because AddLayer builds the node from layer.Key.
					if (((LayerMetaDataContainer)currnode.Tag).Layer.Key == Key) {
						return currnode;
					}
				}
			}

			return null;
		}

		/// <summary>Gets the icon for the given layer depending on the layers type.</summary>
		/// <param name="layer"></param>
		private Image GetLayerTypeIcon(Layer layer) {
			switch (layer.Type) {
				case LayerType.Point:
					return IconResources.LayerTypePoint_16;
				case LayerType.Line:
					return IconResources.LayerTypeLine_16;
				case LayerType.Polygon:
					// Segmented polygon layers get the region icon, plain ones the area icon.
					if (!layer.IsSegmented)
						return IconResources.LayerTypeArea_16;

					return IconResources.LayerTypeRegion_16;
				case LayerType.Networkline:
					return IconResources.LayerTypeObject_16;
			}
			// Layer types not listed get no icon.
			return null;
		}

		/// <summary>
		/// The panel that is still visible belongs to the previous selection. Its text boxes are
		/// buffered before the Fill method overwrites them with the new item, otherwise edits not
		/// yet taken by a Leave handler would be lost.
		/// </summary>
		private void Handle_tvResources_AfterSelect(object sender, SelectEventArgs e) {
			if (pnlProject.Visible)
				BufferProjectProperties();
			if (pnlLayer.Visible)
				BufferLayerProperties();
			if (pnlLayout.Visible)
				BufferLayoutProperties();
			if (pnlColumn.Visible)
				BufferColumnProperties();

			// Exactly one of the four panels is visible afterwards. Folder nodes hide all of them,
			// which also stops buffering until another item is chosen.
			if (e.NewSelections != null && e.NewSelections.Count > 0) {
				// Only the first entry of NewSelections decides the panel. When the selection is
				// cleared, all panels keep their visibility, so Leave events go on writing to the
				// same active container.
				if (e.NewSelections[0].Tag is LayerMetaDataContainer) {
					pnlLayer.Visible = true;
					pnlLayout.Visible = false;
					pnlProject.Visible = false;
					pnlColumn.Visible = false;
					// FillLayerProperties makes this container the active one, so later Leave
					// events write into it.
					FillLayerProperties((LayerMetaDataContainer)e.NewSelections[0].Tag);
				} else if (e.NewSelections[0].Tag is LayoutMetaDataContainer) {
					pnlLayer.Visible = false;
					pnlLayout.Visible = true;
					pnlProject.Visible = false;
					pnlColumn.Visible = false;
					FillLayoutProperties((LayoutMetaDataContainer)e.NewSelections[0].Tag);
                } else if (e.NewSelections[0].Tag is ColumnMetaDataContainer) {
                    pnlLayer.Visible = false;
					pnlLayout.Visible = false;
					pnlProject.Visible = false;
					pnlColumn.Visible = true;
					FillColumnProperties((ColumnMetaDataContainer)e.NewSelections[0].Tag);
				} else if (e.NewSelections[0].Tag is Project) {
					pnlLayer.Visible = false;
					pnlLayout.Visible = false;
					pnlProject.Visible = true;
					pnlColumn.Visible = false;
					// Refills from _ProjectData, the project's own container, rather than from the
					// node's Tag, which holds the Project itself.
					FillProjectProperties();
                } else {
                    pnlLayer.Visible = false;
					pnlLayout.Visible = false;
					pnlProject.Visible = false;
					pnlColumn.Visible = false;
                }
			}
		}

		/// <summary>
		/// Sets the active container first, then copies its fields into the boxes. The created and
		/// saved labels are emptied before parsing, so dates from the previous layout never remain.
		/// </summary>
		private void FillLayoutProperties(LayoutMetaDataContainer layoutMetaDataContainer) {
			_ActiveLayoutData = layoutMetaDataContainer;

			tbLayoutKey.Text = _ActiveLayoutData.LayoutKey;
			tbLayoutVersion.Text = _ActiveLayoutData.LayoutVersion;
			tbLayoutCategory.Text = _ActiveLayoutData.LayoutCategory;
			tbLayoutComment.Text = _ActiveLayoutData.LayoutComment;
			tbLayoutKeywords.Text = _ActiveLayoutData.LayoutKeywords;
			tbLayoutStatus.Text = _ActiveLayoutData.LayoutStatus;
			tbLayoutThema.Text = _ActiveLayoutData.LayoutThema;
			lbLayoutCreated.Text = "";
			lbLayoutSaved.Text = "";

			DateTime dt;
			// A date string that does not parse leaves the label empty instead of throwing.
			if (DateTime.TryParse(_ActiveLayoutData.LayoutCreated, out dt)) {
				// Example: a parsed value is shown as the short date, a comma and the short time,
				// both in the current culture.
				lbLayoutCreated.Text = dt.ToShortDateString() + ", " + dt.ToShortTimeString();
			}

			if (DateTime.TryParse(_ActiveLayoutData.LayoutSaved, out dt)) {
				lbLayoutSaved.Text = dt.ToShortDateString() + ", " + dt.ToShortTimeString();
			}

			// A null or empty preview clears the picture box so the previous layout's image is not
			// shown.
			if (_ActiveLayoutData.LayoutPreview != null && _ActiveLayoutData.LayoutPreview != "") {
				// The preview string is decoded from base64, and the resulting bytes are read as
				// an image by GDI+.
				byte[] imageData = Tools.DecodeBase64(_ActiveLayoutData.LayoutPreview);
				System.Drawing.Image image = null;
				// A Bitmap built from a stream needs that stream open for its whole lifetime.
				// Copying it into a new Bitmap detaches the image, so both the stream and the
				// first bitmap can be disposed.
				using (MemoryStream ms = new MemoryStream(imageData)) {
					using (Bitmap streamImage = new Bitmap(ms)) {
						image = new Bitmap(streamImage);
					}
				}
				// The old image is disposed only after the picture box points at the new one, so
				// the box never paints a disposed image.
				System.Drawing.Image oldImage = pbPreview.Image;
				pbPreview.Image = image;
				if (oldImage != null)
					oldImage.Dispose();
			} else {
				System.Drawing.Image oldImage = pbPreview.Image;
				pbPreview.Image = null;
				if (oldImage != null)
					oldImage.Dispose();
			}
		}

		/// <summary>
		/// Copies every layer field into its box. btnFillAutomatically_Click calls this again to
		/// refresh the boxes after deriving values.
		/// </summary>
		private void FillLayerProperties(LayerMetaDataContainer layerMetaDataContainer) {
			_ActiveLayerData = layerMetaDataContainer;

			tbLayerKey.Text = _ActiveLayerData.LayerKey;
			tbLayerVersion.Text = _ActiveLayerData.LayerVersion;
			tbLayerCountry.Text = _ActiveLayerData.LayerCountry;
			tbLayerDomain.Text = _ActiveLayerData.LayerDomain;
			tbLayerLanguage.Text = _ActiveLayerData.LayerLanguage;
			tbLayerScale.Text = _ActiveLayerData.LayerScale;
			tbLayerSource.Text = _ActiveLayerData.LayerSource;
			tbLayerSubtype.Text = _ActiveLayerData.LayerSubtype;
			tbLayerComment.Text = _ActiveLayerData.LayerComment;
			tbLayerNameDE.Text = _ActiveLayerData.LayerNameDE;
			tbLayerNameEN.Text = _ActiveLayerData.LayerNameEN;
			tbLegendDE.Text = _ActiveLayerData.LayerLegendNameDE;
			tbLegendEN.Text = _ActiveLayerData.LayerLegendNameEN;

		}

		private void FillColumnProperties(ColumnMetaDataContainer columnMetaDataContainer) {
			_ActiveColumnData = columnMetaDataContainer;
			tbColumnKey.Text = _ActiveColumnData.ColumnKey;
			tbColumnNameDE.Text = _ActiveColumnData.ColumnNameDE;
			tbColumnNameEN.Text = _ActiveColumnData.ColumnNameEN;
			tbShortNameDE.Text = _ActiveColumnData.ColumnShortNameDE;
			tbShortNameEN.Text = _ActiveColumnData.ColumnShortNameEN;
			tbColumnDescriptionDE.Text = _ActiveColumnData.ColumnDescriptionDE;
			tbColumnDescriptionEN.Text = _ActiveColumnData.ColumnDescriptionEN;
			tbMatchLayerKey.Text = _ActiveColumnData.ColumnMatchLayerKey;

            

            // Clearing removes the earlier column's rows. The grid's empty new-row line remains,
            // and FreeTextsChanged allows for it.
            dgvColumnFreeTexts.Rows.Clear();
            // Column 0 always shows the German text and column 1 the English text. Stored pairs
            // are keyed by the column's language. Example: with Language "en", the entry {"Sales"
            // -> "Umsatz"} shows as "Umsatz" | "Sales". Any language other than "de" or "en" shows
            // no rows.
            foreach (KeyValuePair<string, string> FreeText in _ActiveColumnData.FreeTexts) {
                if (_ActiveColumnData.Language.Equals("de"))
                    dgvColumnFreeTexts.Rows.Add(FreeText.Key, FreeText.Value);
                else if (_ActiveColumnData.Language.Equals("en"))
                    dgvColumnFreeTexts.Rows.Add(FreeText.Value, FreeText.Key);
            }            

			
			// The prefix and suffix boxes are editable only for columns with a default quickinfo.
			if (_ActiveColumnData.HasDefaultQuickinfo) {
                tbQuickinfoPrefixDE.Enabled = true;
                tbQuickinfoPrefixEN.Enabled = true;
                tbQuickinfoSuffixDE.Enabled = true;
                tbQuickinfoSuffixEN.Enabled = true;
                lQIPrefix.Enabled = true;
                lQISuffix.Enabled = true;

                tbQuickinfoPrefixDE.Text = _ActiveColumnData.QuickinfoPrefixDE;
                tbQuickinfoPrefixEN.Text = _ActiveColumnData.QuickinfoPrefixEN;
                tbQuickinfoSuffixDE.Text = _ActiveColumnData.QuickinfoSuffixDE;
                tbQuickinfoSuffixEN.Text = _ActiveColumnData.QuickinfoSuffixEN;

            } else {
                tbQuickinfoPrefixDE.Enabled = false;
                tbQuickinfoPrefixEN.Enabled = false;
                tbQuickinfoSuffixDE.Enabled = false;
                tbQuickinfoSuffixEN.Enabled = false;
                lQIPrefix.Enabled = false;
                lQISuffix.Enabled = false;

                tbQuickinfoPrefixDE.Text = string.Empty;
                tbQuickinfoPrefixEN.Text = string.Empty;
                tbQuickinfoSuffixDE.Text = string.Empty;
                tbQuickinfoSuffixEN.Text = string.Empty;
			}
		}

        /// <summary>
        /// Reads only from _ProjectData, so it must run after FillProjectTree has created that
        /// container.
        /// </summary>
        private void FillProjectProperties() {
            tbAuthor.Text = _ProjectData.ProjectAuthor;
            tbCategory.Text = _ProjectData.ProjectCategory;
            tbComment.Text = _ProjectData.ProjectComment;
            tbCompany.Text = _ProjectData.ProjectCompany;
            tbKeywords.Text = _ProjectData.ProjectKeywords;
            tbStatus.Text = _ProjectData.ProjectStatus;
            tbThema.Text = _ProjectData.ProjectThema;
            tbTitle.Text = _ProjectData.ProjectTitle;

            // A project that was never saved has no file, so no file dates can be shown.
            if (_ProjectData.Project.FileName != null) {
                // The dates come from the file system rather than from the project data. The
                // changed date is the file's last write time.
                FileInfo prjFileInfo = new FileInfo(_ProjectData.Project.FileName);
                lbCreated.Text = prjFileInfo.CreationTime.ToShortDateString() + ", " + prjFileInfo.CreationTime.ToShortTimeString();
                lbChanged.Text = prjFileInfo.LastWriteTime.ToShortDateString() + ", " + prjFileInfo.LastWriteTime.ToShortTimeString();
            } else {
                lbCreated.Text = "";
                lbChanged.Text = "";
            }
        }

		/// <summary>
		/// Each container field is compared with its box. The container holds the edited value
		/// until Save is called on it.
		/// </summary>
		private void BufferProjectProperties() {
			// Null only while no tree has been built for a project.
			if (_ProjectData == null)
				return;

			// Each field sets Changed only when the text differs, so leaving a box unchanged does
			// not cause a save. Changed is never reset here.
			if (_ProjectData.ProjectAuthor != tbAuthor.Text) {
				_ProjectData.ProjectAuthor = tbAuthor.Text;
				_ProjectData.Changed = true;
			}
			if (_ProjectData.ProjectCategory != tbCategory.Text) {
				_ProjectData.ProjectCategory = tbCategory.Text;
				_ProjectData.Changed = true;
			}
			if (_ProjectData.ProjectComment != tbComment.Text) {
				_ProjectData.ProjectComment = tbComment.Text;
				_ProjectData.Changed = true;
			}
			if (_ProjectData.ProjectCompany != tbCompany.Text) {
				_ProjectData.ProjectCompany = tbCompany.Text;
				_ProjectData.Changed = true;
			}
			if (_ProjectData.ProjectKeywords != tbKeywords.Text) {
				_ProjectData.ProjectKeywords = tbKeywords.Text;
				_ProjectData.Changed = true;
			}
			if (_ProjectData.ProjectStatus != tbStatus.Text) {
				_ProjectData.ProjectStatus = tbStatus.Text;
				_ProjectData.Changed = true;
			}
			if (_ProjectData.ProjectThema != tbThema.Text) {
				_ProjectData.ProjectThema = tbThema.Text;
				_ProjectData.Changed = true;
			}
			if (_ProjectData.ProjectTitle != tbTitle.Text) {
				_ProjectData.ProjectTitle = tbTitle.Text;
				_ProjectData.Changed = true;
			}
		}

		private void BufferLayerProperties() {
			
			// Nothing is buffered before a layer was selected since the last rebuild.
			if (_ActiveLayerData == null)
				return;

			// Every box of the layer panel is compared, including the key box, so an edited key is
			// buffered like any other field.
			if (_ActiveLayerData.LayerKey != tbLayerKey.Text) {
				_ActiveLayerData.LayerKey = tbLayerKey.Text;
				_ActiveLayerData.Changed = true;
			}
            if (_ActiveLayerData.LayerVersion != tbLayerVersion.Text) {
                _ActiveLayerData.LayerVersion = tbLayerVersion.Text;
                _ActiveLayerData.Changed = true;
            }
			if (_ActiveLayerData.LayerCountry != tbLayerCountry.Text) {
				_ActiveLayerData.LayerCountry = tbLayerCountry.Text;
				_ActiveLayerData.Changed = true;
			}
			if (_ActiveLayerData.LayerDomain != tbLayerDomain.Text) {
				_ActiveLayerData.LayerDomain = tbLayerDomain.Text;
				_ActiveLayerData.Changed = true;
			}
			if (_ActiveLayerData.LayerLanguage != tbLayerLanguage.Text) {
				_ActiveLayerData.LayerLanguage = tbLayerLanguage.Text;
				_ActiveLayerData.Changed = true;
			}
			if (_ActiveLayerData.LayerScale != tbLayerScale.Text) {
				_ActiveLayerData.LayerScale = tbLayerScale.Text;
				_ActiveLayerData.Changed = true;
			}
			if (_ActiveLayerData.LayerSource != tbLayerSource.Text) {
				_ActiveLayerData.LayerSource = tbLayerSource.Text;
				_ActiveLayerData.Changed = true;
			}
			if (_ActiveLayerData.LayerSubtype != tbLayerSubtype.Text) {
				_ActiveLayerData.LayerSubtype = tbLayerSubtype.Text;
				_ActiveLayerData.Changed = true;
			}
			if (_ActiveLayerData.LayerComment != tbLayerComment.Text) {
				_ActiveLayerData.LayerComment = tbLayerComment.Text;
				_ActiveLayerData.Changed = true;
			}
			if (_ActiveLayerData.LayerNameDE != tbLayerNameDE.Text) {
				_ActiveLayerData.LayerNameDE = tbLayerNameDE.Text;
				_ActiveLayerData.Changed = true;
			}
			if (_ActiveLayerData.LayerNameEN != tbLayerNameEN.Text) {
				_ActiveLayerData.LayerNameEN = tbLayerNameEN.Text;
				_ActiveLayerData.Changed = true;
			}
			if (_ActiveLayerData.LayerLegendNameDE != tbLegendDE.Text) {
				_ActiveLayerData.LayerLegendNameDE = tbLegendDE.Text;
				_ActiveLayerData.Changed = true;
			}
			if (_ActiveLayerData.LayerLegendNameEN != tbLegendEN.Text) {
				_ActiveLayerData.LayerLegendNameEN = tbLegendEN.Text;
				_ActiveLayerData.Changed = true;
			}

		}

		private void BufferColumnProperties() {
			if (_ActiveColumnData == null)
				return;

			if (_ActiveColumnData.ColumnKey != tbColumnKey.Text) {
				_ActiveColumnData.ColumnKey = tbColumnKey.Text;
				_ActiveColumnData.Changed = true;
			}
			if (_ActiveColumnData.ColumnNameDE != tbColumnNameDE.Text) {
				_ActiveColumnData.ColumnNameDE = tbColumnNameDE.Text;
				_ActiveColumnData.Changed = true;
			}
			if (_ActiveColumnData.ColumnNameEN != tbColumnNameEN.Text) {
				_ActiveColumnData.ColumnNameEN = tbColumnNameEN.Text;
				_ActiveColumnData.Changed = true;
			}
			if (_ActiveColumnData.ColumnShortNameDE != tbShortNameDE.Text) {
				_ActiveColumnData.ColumnShortNameDE = tbShortNameDE.Text;
				_ActiveColumnData.Changed = true;
			}
			if (_ActiveColumnData.ColumnShortNameEN != tbShortNameEN.Text) {
				_ActiveColumnData.ColumnShortNameEN = tbShortNameEN.Text;
				_ActiveColumnData.Changed = true;
			}
			if (_ActiveColumnData.ColumnDescriptionDE != tbColumnDescriptionDE.Text) {
				_ActiveColumnData.ColumnDescriptionDE = tbColumnDescriptionDE.Text;
				_ActiveColumnData.Changed = true;
			}
			if (_ActiveColumnData.ColumnDescriptionEN != tbColumnDescriptionEN.Text) {
				_ActiveColumnData.ColumnDescriptionEN = tbColumnDescriptionEN.Text;
				_ActiveColumnData.Changed = true;
			}
			if (_ActiveColumnData.ColumnMatchLayerKey != tbMatchLayerKey.Text) {
				_ActiveColumnData.ColumnMatchLayerKey = tbMatchLayerKey.Text;
				_ActiveColumnData.Changed = true;
			}
			// Quickinfo texts are taken only when the column has a default quickinfo. Otherwise
			// the boxes are disabled and emptied, and their empty text must not overwrite stored
			// values.
			if (_ActiveColumnData.HasDefaultQuickinfo) {
                if (_ActiveColumnData.QuickinfoPrefixDE != tbQuickinfoPrefixDE.Text) {
					_ActiveColumnData.QuickinfoPrefixDE = tbQuickinfoPrefixDE.Text;
					_ActiveColumnData.Changed = true;
				}
				if (_ActiveColumnData.QuickinfoPrefixEN != tbQuickinfoPrefixEN.Text) {
					_ActiveColumnData.QuickinfoPrefixEN = tbQuickinfoPrefixEN.Text;
					_ActiveColumnData.Changed = true;
				}
				if (_ActiveColumnData.QuickinfoSuffixDE != tbQuickinfoSuffixDE.Text) {
					_ActiveColumnData.QuickinfoSuffixDE = tbQuickinfoSuffixDE.Text;
					_ActiveColumnData.Changed = true;
				}
				if (_ActiveColumnData.QuickinfoSuffixEN != tbQuickinfoSuffixEN.Text) {
					_ActiveColumnData.QuickinfoSuffixEN = tbQuickinfoSuffixEN.Text;
					_ActiveColumnData.Changed = true;
				}
            }

            // FreeTexts is rebuilt from the grid rather than patched, so deleted rows disappear.
            // Rows missing either text are dropped. The key follows Language the same way
            // FillColumnProperties reads it. For a duplicate key the last row's text is kept.
            if (FreeTextsChanged()) {
                // A new dictionary replaces the old one instead of being cleared, so the
                // dictionary that FillColumnProperties enumerated is left as it was.
                _ActiveColumnData.FreeTexts = new Dictionary<string, string>();
                for (int i = 0; i < dgvColumnFreeTexts.Rows.Count; i++) {
                    // A cell value is null for an empty cell and for the new-row line, which this
                    // loop also visits.
                    string DE = dgvColumnFreeTexts.Rows[i].Cells[0].Value == null ? null : (string)dgvColumnFreeTexts.Rows[i].Cells[0].Value;
                    string EN = dgvColumnFreeTexts.Rows[i].Cells[1].Value == null ? null : (string)dgvColumnFreeTexts.Rows[i].Cells[1].Value;
                    if (!string.IsNullOrEmpty(DE) && !string.IsNullOrEmpty(EN))
                        if (_ActiveColumnData.Language.Equals("de"))
                            _ActiveColumnData.FreeTexts[DE] = EN;
                        else if (_ActiveColumnData.Language.Equals("en"))
                            _ActiveColumnData.FreeTexts[EN] = DE;
                }
                // Changed is set even when every row was dropped as incomplete, so a column whose
                // free texts were all removed is still saved.
                _ActiveColumnData.Changed = true;
            }
		}

		/// <summary>
		/// The grid's count is reduced by one because a DataGridView that lets users add rows keeps
		/// an empty new-row line at the end. Example: two stored pairs show as three rows, so 3 - 1
		/// = 2 means no change in count. Rows where either cell is empty are skipped when comparing
		/// pairs.
		/// </summary>
		private bool FreeTextsChanged() {
            if (dgvColumnFreeTexts.Rows.Count - 1 != _ActiveColumnData.FreeTexts.Count)
                return true;
            
            // This loop also visits the new-row line, whose empty cells are skipped by the check
            // below.
            for (int i = 0; i < dgvColumnFreeTexts.Rows.Count; i++) {
                string DE = (string)dgvColumnFreeTexts.Rows[i].Cells[0].Value;
                string EN = (string)dgvColumnFreeTexts.Rows[i].Cells[1].Value;
                if (!string.IsNullOrEmpty(DE) && !string.IsNullOrEmpty(EN))
                    if (_ActiveColumnData.Language.Equals("de")) {
                        if (!_ActiveColumnData.FreeTexts.ContainsKey(DE) || !_ActiveColumnData.FreeTexts[DE].Equals(EN))
                            return true;
                    } else if (!_ActiveColumnData.FreeTexts.ContainsKey(EN) || !_ActiveColumnData.FreeTexts[EN].Equals(DE))
                        return true;
            }
            // Every complete row matched a stored pair and the counts agree, so the grid counts as
            // unchanged.
            return false;
		}

		private void BufferLayoutProperties() {
			if (_ActiveLayoutData == null)
				return;

			if (_ActiveLayoutData.LayoutKey != tbLayoutKey.Text) {
				_ActiveLayoutData.LayoutKey = tbLayoutKey.Text;
				_ActiveLayoutData.Changed = true;
			}
            if (_ActiveLayoutData.LayoutVersion != tbLayoutVersion.Text) {
                _ActiveLayoutData.LayoutVersion = tbLayoutVersion.Text;
                _ActiveLayoutData.Changed = true;
            }
			if (_ActiveLayoutData.LayoutCategory != tbLayoutCategory.Text) {
				_ActiveLayoutData.LayoutCategory = tbLayoutCategory.Text;
				_ActiveLayoutData.Changed = true;
			}
			if (_ActiveLayoutData.LayoutComment != tbLayoutComment.Text) {
				_ActiveLayoutData.LayoutComment = tbLayoutComment.Text;
				_ActiveLayoutData.Changed = true;
			}
			if (_ActiveLayoutData.LayoutKeywords != tbLayoutKeywords.Text) {
				_ActiveLayoutData.LayoutKeywords = tbLayoutKeywords.Text;
				_ActiveLayoutData.Changed = true;
			}
			if (_ActiveLayoutData.LayoutStatus != tbLayoutStatus.Text) {
				_ActiveLayoutData.LayoutStatus = tbLayoutStatus.Text;
				_ActiveLayoutData.Changed = true;
			}
			if (_ActiveLayoutData.LayoutThema != tbLayoutThema.Text) {
				_ActiveLayoutData.LayoutThema = tbLayoutThema.Text;
				_ActiveLayoutData.Changed = true;
			}
		}

		/// <summary>Saves all buffered changes.</summary>
		private void SaveSettings() {
			// Buffers again so that edits made since the last check are saved too. _ProjectData
			// must be non-null here; it is only null before the tree was first filled.
			if (pnlProject.Visible)
				BufferProjectProperties();
			if (pnlLayer.Visible)
				BufferLayerProperties();
			if (pnlLayout.Visible)
				BufferLayoutProperties();
			if (pnlColumn.Visible)
				BufferColumnProperties();

			// The project container is saved first. The tree containers follow in tree order, so
			// layouts under the layout folder come before layers.
			_ProjectData.Save();
			_LayersToClose.Clear();
			SaveNodesRecursive(this.tvResources.Nodes);
		}

		/// <summary>
		/// Every container in the tree is saved, not only the changed ones. Folder and project
		/// nodes carry no container and are only walked through.
		/// </summary>
		private void SaveNodesRecursive(TreeNodesCollection treeNodesCollection) {
			foreach (UltraTreeNode node in treeNodesCollection) {
				if (node.Tag is LayoutMetaDataContainer) {
					((LayoutMetaDataContainer)node.Tag).Save();
				} else if (node.Tag is LayerMetaDataContainer) {
					((LayerMetaDataContainer)node.Tag).Save();
				} else if (node.Tag is ColumnMetaDataContainer) {
					// Column nodes are only ever added as children of a layer node by AddColumns,
					// so the parent's Tag is a LayerMetaDataContainer. The column needs that layer
					// to save into.
					Layer layer = ((LayerMetaDataContainer)node.Parent.Tag).Layer;
					((ColumnMetaDataContainer)node.Tag).Save(layer);
				}
				// Recursion continues below nodes that were just saved; this is how column nodes
				// under a layer node are reached.
				SaveNodesRecursive(node.Nodes);
			}
		}

		/// <summary>
		/// Changed is set even if the derived values equal the old ones, so the layer is saved
		/// anyway. Refilling the boxes keeps a later buffer call from writing the old texts back.
		/// </summary>
		private void btnFillAutomatically_Click(object sender, EventArgs e) {
			// Nothing happens if no layer has been selected since the last rebuild.
			if (_ActiveLayerData != null) {
				_ActiveLayerData.InitializeUsingName();
				_ActiveLayerData.Changed = true;
				FillLayerProperties(_ActiveLayerData);
			}
		}

		/// <summary>
		/// Every text box of the layer panel is wired to this handler in InitializeComponent.
		/// </summary>
		private void Handle_tbLayer_Leave(object sender, EventArgs e) {
			BufferLayerProperties();
		}

		private void Handle_tbLayout_Leave(object sender, EventArgs e) {
			BufferLayoutProperties();
		}

		private void Handle_tbProject_Leave(object sender, EventArgs e) {
			BufferProjectProperties();
		}

		/// <summary>
		/// The free-text grid uses this handler too, so leaving the grid runs FreeTextsChanged and
		/// may rebuild FreeTexts.
		/// </summary>
		private void Handle_tbColumn_Leave(object sender, EventArgs e) {
			BufferColumnProperties();
		}

		/// <summary>
		/// Discarding works by rebuilding the tree from the project. Buffered values live only in
		/// the node containers, so new containers drop them.
		/// </summary>
		private void Handle_btnCancel_Click(object sender, EventArgs e) {
			// Reads the current project again from the application. A null project leaves an empty
			// tree and a null _ProjectData.
			FillProjectTree(GuiComponentAccessor.Instance.RegioApplication.Project);
		}

		#endregion

		#region Windows Form Designer Generated Code.

		/// <summary>Overloaded dispose method.</summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing) {
			// Handlers are removed with new delegate instances. Delegate equality compares target
			// and method, so these match the delegates added in the constructor.
			if (disposing) {
				GuiComponentAccessor.Instance.RegioApplication.ProjectResourceMetaDataChanged -= new ResourceMetaDataChangedHandler(Handle_RegioApplication_ProjectResourceMetaDataChanged);
				GuiComponentAccessor.Instance.RegioApplication.ColumnChanged -= new ColumnChangedHandler(Handle_RegioApplication_ColumnChanged);
				GuiComponentAccessor.Instance.ApplicationMenuClosing -= new CancelEventHandler(Handle_Gui_ApplicationMenuClosing);
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out the tree beside pnlRight, which holds the four panels. Most properties come
		/// from the resource file through ApplyResources, and each editable box gets the Leave
		/// handler of its panel.
		/// </summary>
		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProjectPropertiesControl));
            Infragistics.Win.UltraWinTree.Override _override1 = new Infragistics.Win.UltraWinTree.Override();
            this.tvResources = new Infragistics.Win.UltraWinTree.UltraTree();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.pnlColumn = new System.Windows.Forms.Panel();
            this.label33 = new System.Windows.Forms.Label();
            this.tbColumnDescriptionDE = new System.Windows.Forms.TextBox();
            this.tbQuickinfoSuffixEN = new System.Windows.Forms.TextBox();
            this.tbQuickinfoSuffixDE = new System.Windows.Forms.TextBox();
            this.tbQuickinfoPrefixEN = new System.Windows.Forms.TextBox();
            this.tbQuickinfoPrefixDE = new System.Windows.Forms.TextBox();
            this.dgvColumnFreeTexts = new System.Windows.Forms.DataGridView();
            this.colDE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colEN = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tbShortNameEN = new System.Windows.Forms.TextBox();
            this.tbColumnNameDE = new System.Windows.Forms.TextBox();
            this.tbColumnNameEN = new System.Windows.Forms.TextBox();
            this.tbMatchLayerKey = new System.Windows.Forms.TextBox();
            this.tbColumnDescriptionEN = new System.Windows.Forms.TextBox();
            this.tbColumnKey = new System.Windows.Forms.TextBox();
            this.tbShortNameDE = new System.Windows.Forms.TextBox();
            this.lQISuffix = new System.Windows.Forms.Label();
            this.lQIPrefix = new System.Windows.Forms.Label();
            this.lColumnDE = new System.Windows.Forms.Label();
            this.lColumnContent = new System.Windows.Forms.Label();
            this.lColumnEN = new System.Windows.Forms.Label();
            this.label32 = new System.Windows.Forms.Label();
            this.lColumnDescription = new System.Windows.Forms.Label();
            this.label29 = new System.Windows.Forms.Label();
            this.label30 = new System.Windows.Forms.Label();
            this.lColumnName = new System.Windows.Forms.Label();
            this.pnlLayer = new System.Windows.Forms.Panel();
            this.label34 = new System.Windows.Forms.Label();
            this.tbLegendEN = new System.Windows.Forms.TextBox();
            this.tbLegendDE = new System.Windows.Forms.TextBox();
            this.tbLayerNameEN = new System.Windows.Forms.TextBox();
            this.tbLayerNameDE = new System.Windows.Forms.TextBox();
            this.tbLayerComment = new System.Windows.Forms.TextBox();
            this.btnFillAutomatically = new System.Windows.Forms.Button();
            this.tbLayerDomain = new System.Windows.Forms.TextBox();
            this.tbLayerSubtype = new System.Windows.Forms.TextBox();
            this.tbLayerSource = new System.Windows.Forms.TextBox();
            this.tbLayerLanguage = new System.Windows.Forms.TextBox();
            this.tbLayerCountry = new System.Windows.Forms.TextBox();
            this.tbLayerScale = new System.Windows.Forms.TextBox();
            this.tbLayerVersion = new System.Windows.Forms.TextBox();
            this.tbLayerKey = new System.Windows.Forms.TextBox();
            this.lLAyerEN = new System.Windows.Forms.Label();
            this.lLayerDE = new System.Windows.Forms.Label();
            this.lLayerName = new System.Windows.Forms.Label();
            this.lLayerLegendName = new System.Windows.Forms.Label();
            this.label27 = new System.Windows.Forms.Label();
            this.label31 = new System.Windows.Forms.Label();
            this.label26 = new System.Windows.Forms.Label();
            this.label25 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.pnlLayout = new System.Windows.Forms.Panel();
            this.label35 = new System.Windows.Forms.Label();
            this.pbPreview = new System.Windows.Forms.PictureBox();
            this.lbLayoutSaved = new System.Windows.Forms.Label();
            this.tbLayoutStatus = new System.Windows.Forms.TextBox();
            this.tbLayoutComment = new System.Windows.Forms.TextBox();
            this.tbLayoutKeywords = new System.Windows.Forms.TextBox();
            this.tbLayoutCategory = new System.Windows.Forms.TextBox();
            this.tbLayoutThema = new System.Windows.Forms.TextBox();
            this.tbLayoutVersion = new System.Windows.Forms.TextBox();
            this.tbLayoutKey = new System.Windows.Forms.TextBox();
            this.lbLayoutCreated = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.label23 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pnlProject = new System.Windows.Forms.Panel();
            this.label36 = new System.Windows.Forms.Label();
            this.lbChanged = new System.Windows.Forms.Label();
            this.lbCreated = new System.Windows.Forms.Label();
            this.tbStatus = new System.Windows.Forms.TextBox();
            this.tbComment = new System.Windows.Forms.TextBox();
            this.tbKeywords = new System.Windows.Forms.TextBox();
            this.tbCategory = new System.Windows.Forms.TextBox();
            this.tbCompany = new System.Windows.Forms.TextBox();
            this.tbThema = new System.Windows.Forms.TextBox();
            this.tbAuthor = new System.Windows.Forms.TextBox();
            this.tbTitle = new System.Windows.Forms.TextBox();
            this.label22 = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.lbTitle = new System.Windows.Forms.Label();
            this.label28 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.tvResources)).BeginInit();
            this.pnlRight.SuspendLayout();
            this.pnlColumn.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvColumnFreeTexts)).BeginInit();
            this.pnlLayer.SuspendLayout();
            this.pnlLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbPreview)).BeginInit();
            this.pnlProject.SuspendLayout();
            this.SuspendLayout();
            // 
            // tvResources
            // 
            resources.ApplyResources(this.tvResources, "tvResources");
            this.tvResources.BorderStyle = Infragistics.Win.UIElementBorderStyle.None;
            this.tvResources.HideSelection = false;
            this.tvResources.Name = "tvResources";
            _override1.SelectionType = Infragistics.Win.UltraWinTree.SelectType.None;
            this.tvResources.Override = _override1;
            this.tvResources.AfterSelect += new Infragistics.Win.UltraWinTree.AfterNodeSelectEventHandler(this.Handle_tvResources_AfterSelect);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Image = global::SymeLor.GeoMarketing.Gui.IconResources.refresh_32;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.Handle_btnCancel_Click);
            // 
            // pnlRight
            // 
            resources.ApplyResources(this.pnlRight, "pnlRight");
            this.pnlRight.Controls.Add(this.pnlColumn);
            this.pnlRight.Controls.Add(this.pnlLayer);
            this.pnlRight.Controls.Add(this.pnlLayout);
            this.pnlRight.Controls.Add(this.pnlProject);
            this.pnlRight.Name = "pnlRight";
            // 
            // pnlColumn
            // 
            this.pnlColumn.Controls.Add(this.label33);
            this.pnlColumn.Controls.Add(this.tbColumnDescriptionDE);
            this.pnlColumn.Controls.Add(this.tbQuickinfoSuffixEN);
            this.pnlColumn.Controls.Add(this.tbQuickinfoSuffixDE);
            this.pnlColumn.Controls.Add(this.tbQuickinfoPrefixEN);
            this.pnlColumn.Controls.Add(this.tbQuickinfoPrefixDE);
            this.pnlColumn.Controls.Add(this.dgvColumnFreeTexts);
            this.pnlColumn.Controls.Add(this.tbShortNameEN);
            this.pnlColumn.Controls.Add(this.tbColumnNameDE);
            this.pnlColumn.Controls.Add(this.tbColumnNameEN);
            this.pnlColumn.Controls.Add(this.tbMatchLayerKey);
            this.pnlColumn.Controls.Add(this.tbColumnDescriptionEN);
            this.pnlColumn.Controls.Add(this.tbColumnKey);
            this.pnlColumn.Controls.Add(this.tbShortNameDE);
            this.pnlColumn.Controls.Add(this.lQISuffix);
            this.pnlColumn.Controls.Add(this.lQIPrefix);
            this.pnlColumn.Controls.Add(this.lColumnDE);
            this.pnlColumn.Controls.Add(this.lColumnContent);
            this.pnlColumn.Controls.Add(this.lColumnEN);
            this.pnlColumn.Controls.Add(this.label32);
            this.pnlColumn.Controls.Add(this.lColumnDescription);
            this.pnlColumn.Controls.Add(this.label29);
            this.pnlColumn.Controls.Add(this.label30);
            this.pnlColumn.Controls.Add(this.lColumnName);
            resources.ApplyResources(this.pnlColumn, "pnlColumn");
            this.pnlColumn.Name = "pnlColumn";
            this.pnlColumn.TabStop = true;
            // 
            // label33
            // 
            resources.ApplyResources(this.label33, "label33");
            this.label33.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(65)))), ((int)(((byte)(134)))));
            this.label33.Name = "label33";
            // 
            // tbColumnDescriptionDE
            // 
            resources.ApplyResources(this.tbColumnDescriptionDE, "tbColumnDescriptionDE");
            this.tbColumnDescriptionDE.Name = "tbColumnDescriptionDE";
            this.tbColumnDescriptionDE.Leave += new System.EventHandler(this.Handle_tbColumn_Leave);
            // 
            // tbQuickinfoSuffixEN
            // 
            resources.ApplyResources(this.tbQuickinfoSuffixEN, "tbQuickinfoSuffixEN");
            this.tbQuickinfoSuffixEN.Name = "tbQuickinfoSuffixEN";
            this.tbQuickinfoSuffixEN.TabStop = false;
            this.tbQuickinfoSuffixEN.Leave += new System.EventHandler(this.Handle_tbColumn_Leave);
            // 
            // tbQuickinfoSuffixDE
            // 
            resources.ApplyResources(this.tbQuickinfoSuffixDE, "tbQuickinfoSuffixDE");
            this.tbQuickinfoSuffixDE.Name = "tbQuickinfoSuffixDE";
            this.tbQuickinfoSuffixDE.Leave += new System.EventHandler(this.Handle_tbColumn_Leave);
            // 
            // tbQuickinfoPrefixEN
            // 
            resources.ApplyResources(this.tbQuickinfoPrefixEN, "tbQuickinfoPrefixEN");
            this.tbQuickinfoPrefixEN.Name = "tbQuickinfoPrefixEN";
            this.tbQuickinfoPrefixEN.Leave += new System.EventHandler(this.Handle_tbColumn_Leave);
            // 
            // tbQuickinfoPrefixDE
            // 
            resources.ApplyResources(this.tbQuickinfoPrefixDE, "tbQuickinfoPrefixDE");
            this.tbQuickinfoPrefixDE.Name = "tbQuickinfoPrefixDE";
            this.tbQuickinfoPrefixDE.Leave += new System.EventHandler(this.Handle_tbColumn_Leave);
            // 
            // dgvColumnFreeTexts
            // 
            resources.ApplyResources(this.dgvColumnFreeTexts, "dgvColumnFreeTexts");
            this.dgvColumnFreeTexts.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvColumnFreeTexts.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvColumnFreeTexts.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvColumnFreeTexts.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colDE,
            this.colEN});
            this.dgvColumnFreeTexts.Name = "dgvColumnFreeTexts";
            this.dgvColumnFreeTexts.Leave += new System.EventHandler(this.Handle_tbColumn_Leave);
            // 
            // colDE
            // 
            resources.ApplyResources(this.colDE, "colDE");
            this.colDE.Name = "colDE";
            // 
            // colEN
            // 
            resources.ApplyResources(this.colEN, "colEN");
            this.colEN.Name = "colEN";
            // 
            // tbShortNameEN
            // 
            resources.ApplyResources(this.tbShortNameEN, "tbShortNameEN");
            this.tbShortNameEN.Name = "tbShortNameEN";
            this.tbShortNameEN.Leave += new System.EventHandler(this.Handle_tbColumn_Leave);
            // 
            // tbColumnNameDE
            // 
            resources.ApplyResources(this.tbColumnNameDE, "tbColumnNameDE");
            this.tbColumnNameDE.Name = "tbColumnNameDE";
            this.tbColumnNameDE.Leave += new System.EventHandler(this.Handle_tbColumn_Leave);
            // 
            // tbColumnNameEN
            // 
            resources.ApplyResources(this.tbColumnNameEN, "tbColumnNameEN");
            this.tbColumnNameEN.Name = "tbColumnNameEN";
            this.tbColumnNameEN.Leave += new System.EventHandler(this.Handle_tbColumn_Leave);
            // 
            // tbMatchLayerKey
            // 
            resources.ApplyResources(this.tbMatchLayerKey, "tbMatchLayerKey");
            this.tbMatchLayerKey.Name = "tbMatchLayerKey";
            this.tbMatchLayerKey.Leave += new System.EventHandler(this.Handle_tbColumn_Leave);
            // 
            // tbColumnDescriptionEN
            // 
            resources.ApplyResources(this.tbColumnDescriptionEN, "tbColumnDescriptionEN");
            this.tbColumnDescriptionEN.Name = "tbColumnDescriptionEN";
            this.tbColumnDescriptionEN.Leave += new System.EventHandler(this.Handle_tbColumn_Leave);
            // 
            // tbColumnKey
            // 
            resources.ApplyResources(this.tbColumnKey, "tbColumnKey");
            this.tbColumnKey.Name = "tbColumnKey";
            this.tbColumnKey.Leave += new System.EventHandler(this.Handle_tbColumn_Leave);
            // 
            // tbShortNameDE
            // 
            resources.ApplyResources(this.tbShortNameDE, "tbShortNameDE");
            this.tbShortNameDE.Name = "tbShortNameDE";
            this.tbShortNameDE.Leave += new System.EventHandler(this.Handle_tbColumn_Leave);
            // 
            // lQISuffix
            // 
            resources.ApplyResources(this.lQISuffix, "lQISuffix");
            this.lQISuffix.Name = "lQISuffix";
            // 
            // lQIPrefix
            // 
            resources.ApplyResources(this.lQIPrefix, "lQIPrefix");
            this.lQIPrefix.Name = "lQIPrefix";
            // 
            // lColumnDE
            // 
            resources.ApplyResources(this.lColumnDE, "lColumnDE");
            this.lColumnDE.Name = "lColumnDE";
            // 
            // lColumnContent
            // 
            resources.ApplyResources(this.lColumnContent, "lColumnContent");
            this.lColumnContent.Name = "lColumnContent";
            // 
            // lColumnEN
            // 
            resources.ApplyResources(this.lColumnEN, "lColumnEN");
            this.lColumnEN.Name = "lColumnEN";
            // 
            // label32
            // 
            resources.ApplyResources(this.label32, "label32");
            this.label32.Name = "label32";
            // 
            // lColumnDescription
            // 
            resources.ApplyResources(this.lColumnDescription, "lColumnDescription");
            this.lColumnDescription.Name = "lColumnDescription";
            // 
            // label29
            // 
            resources.ApplyResources(this.label29, "label29");
            this.label29.Name = "label29";
            // 
            // label30
            // 
            resources.ApplyResources(this.label30, "label30");
            this.label30.Name = "label30";
            // 
            // lColumnName
            // 
            resources.ApplyResources(this.lColumnName, "lColumnName");
            this.lColumnName.Name = "lColumnName";
            // 
            // pnlLayer
            // 
            this.pnlLayer.Controls.Add(this.label34);
            this.pnlLayer.Controls.Add(this.tbLegendEN);
            this.pnlLayer.Controls.Add(this.tbLegendDE);
            this.pnlLayer.Controls.Add(this.tbLayerNameEN);
            this.pnlLayer.Controls.Add(this.tbLayerNameDE);
            this.pnlLayer.Controls.Add(this.tbLayerComment);
            this.pnlLayer.Controls.Add(this.btnFillAutomatically);
            this.pnlLayer.Controls.Add(this.tbLayerDomain);
            this.pnlLayer.Controls.Add(this.tbLayerSubtype);
            this.pnlLayer.Controls.Add(this.tbLayerSource);
            this.pnlLayer.Controls.Add(this.tbLayerLanguage);
            this.pnlLayer.Controls.Add(this.tbLayerCountry);
            this.pnlLayer.Controls.Add(this.tbLayerScale);
            this.pnlLayer.Controls.Add(this.tbLayerVersion);
            this.pnlLayer.Controls.Add(this.tbLayerKey);
            this.pnlLayer.Controls.Add(this.lLAyerEN);
            this.pnlLayer.Controls.Add(this.lLayerDE);
            this.pnlLayer.Controls.Add(this.lLayerName);
            this.pnlLayer.Controls.Add(this.lLayerLegendName);
            this.pnlLayer.Controls.Add(this.label27);
            this.pnlLayer.Controls.Add(this.label31);
            this.pnlLayer.Controls.Add(this.label26);
            this.pnlLayer.Controls.Add(this.label25);
            this.pnlLayer.Controls.Add(this.label24);
            this.pnlLayer.Controls.Add(this.label5);
            this.pnlLayer.Controls.Add(this.label3);
            this.pnlLayer.Controls.Add(this.label12);
            this.pnlLayer.Controls.Add(this.label15);
            resources.ApplyResources(this.pnlLayer, "pnlLayer");
            this.pnlLayer.Name = "pnlLayer";
            // 
            // label34
            // 
            resources.ApplyResources(this.label34, "label34");
            this.label34.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(65)))), ((int)(((byte)(134)))));
            this.label34.Name = "label34";
            // 
            // tbLegendEN
            // 
            resources.ApplyResources(this.tbLegendEN, "tbLegendEN");
            this.tbLegendEN.Name = "tbLegendEN";
            this.tbLegendEN.Leave += new System.EventHandler(this.Handle_tbLayer_Leave);
            // 
            // tbLegendDE
            // 
            resources.ApplyResources(this.tbLegendDE, "tbLegendDE");
            this.tbLegendDE.Name = "tbLegendDE";
            this.tbLegendDE.Leave += new System.EventHandler(this.Handle_tbLayer_Leave);
            // 
            // tbLayerNameEN
            // 
            resources.ApplyResources(this.tbLayerNameEN, "tbLayerNameEN");
            this.tbLayerNameEN.Name = "tbLayerNameEN";
            this.tbLayerNameEN.Leave += new System.EventHandler(this.Handle_tbLayer_Leave);
            // 
            // tbLayerNameDE
            // 
            resources.ApplyResources(this.tbLayerNameDE, "tbLayerNameDE");
            this.tbLayerNameDE.Name = "tbLayerNameDE";
            this.tbLayerNameDE.Leave += new System.EventHandler(this.Handle_tbLayer_Leave);
            // 
            // tbLayerComment
            // 
            resources.ApplyResources(this.tbLayerComment, "tbLayerComment");
            this.tbLayerComment.Name = "tbLayerComment";
            this.tbLayerComment.Leave += new System.EventHandler(this.Handle_tbLayer_Leave);
            // 
            // btnFillAutomatically
            // 
            resources.ApplyResources(this.btnFillAutomatically, "btnFillAutomatically");
            this.btnFillAutomatically.Name = "btnFillAutomatically";
            this.btnFillAutomatically.UseVisualStyleBackColor = true;
            this.btnFillAutomatically.Click += new System.EventHandler(this.btnFillAutomatically_Click);
            // 
            // tbLayerDomain
            // 
            resources.ApplyResources(this.tbLayerDomain, "tbLayerDomain");
            this.tbLayerDomain.Name = "tbLayerDomain";
            this.tbLayerDomain.Leave += new System.EventHandler(this.Handle_tbLayer_Leave);
            // 
            // tbLayerSubtype
            // 
            resources.ApplyResources(this.tbLayerSubtype, "tbLayerSubtype");
            this.tbLayerSubtype.Name = "tbLayerSubtype";
            this.tbLayerSubtype.Leave += new System.EventHandler(this.Handle_tbLayer_Leave);
            // 
            // tbLayerSource
            // 
            resources.ApplyResources(this.tbLayerSource, "tbLayerSource");
            this.tbLayerSource.Name = "tbLayerSource";
            this.tbLayerSource.Leave += new System.EventHandler(this.Handle_tbLayer_Leave);
            // 
            // tbLayerLanguage
            // 
            resources.ApplyResources(this.tbLayerLanguage, "tbLayerLanguage");
            this.tbLayerLanguage.Name = "tbLayerLanguage";
            this.tbLayerLanguage.Leave += new System.EventHandler(this.Handle_tbLayer_Leave);
            // 
            // tbLayerCountry
            // 
            resources.ApplyResources(this.tbLayerCountry, "tbLayerCountry");
            this.tbLayerCountry.Name = "tbLayerCountry";
            this.tbLayerCountry.Leave += new System.EventHandler(this.Handle_tbLayer_Leave);
            // 
            // tbLayerScale
            // 
            resources.ApplyResources(this.tbLayerScale, "tbLayerScale");
            this.tbLayerScale.Name = "tbLayerScale";
            this.tbLayerScale.Leave += new System.EventHandler(this.Handle_tbLayer_Leave);
            // 
            // tbLayerVersion
            // 
            resources.ApplyResources(this.tbLayerVersion, "tbLayerVersion");
            this.tbLayerVersion.Name = "tbLayerVersion";
            this.tbLayerVersion.Leave += new System.EventHandler(this.Handle_tbLayer_Leave);
            // 
            // tbLayerKey
            // 
            resources.ApplyResources(this.tbLayerKey, "tbLayerKey");
            this.tbLayerKey.Name = "tbLayerKey";
            this.tbLayerKey.Leave += new System.EventHandler(this.Handle_tbLayer_Leave);
            // 
            // lLAyerEN
            // 
            resources.ApplyResources(this.lLAyerEN, "lLAyerEN");
            this.lLAyerEN.Name = "lLAyerEN";
            // 
            // lLayerDE
            // 
            resources.ApplyResources(this.lLayerDE, "lLayerDE");
            this.lLayerDE.Name = "lLayerDE";
            // 
            // lLayerName
            // 
            resources.ApplyResources(this.lLayerName, "lLayerName");
            this.lLayerName.Name = "lLayerName";
            // 
            // lLayerLegendName
            // 
            resources.ApplyResources(this.lLayerLegendName, "lLayerLegendName");
            this.lLayerLegendName.Name = "lLayerLegendName";
            // 
            // label27
            // 
            resources.ApplyResources(this.label27, "label27");
            this.label27.Name = "label27";
            // 
            // label31
            // 
            resources.ApplyResources(this.label31, "label31");
            this.label31.Name = "label31";
            // 
            // label26
            // 
            resources.ApplyResources(this.label26, "label26");
            this.label26.Name = "label26";
            // 
            // label25
            // 
            resources.ApplyResources(this.label25, "label25");
            this.label25.Name = "label25";
            // 
            // label24
            // 
            resources.ApplyResources(this.label24, "label24");
            this.label24.Name = "label24";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // pnlLayout
            // 
            this.pnlLayout.Controls.Add(this.label35);
            this.pnlLayout.Controls.Add(this.pbPreview);
            this.pnlLayout.Controls.Add(this.lbLayoutSaved);
            this.pnlLayout.Controls.Add(this.tbLayoutStatus);
            this.pnlLayout.Controls.Add(this.tbLayoutComment);
            this.pnlLayout.Controls.Add(this.tbLayoutKeywords);
            this.pnlLayout.Controls.Add(this.tbLayoutCategory);
            this.pnlLayout.Controls.Add(this.tbLayoutThema);
            this.pnlLayout.Controls.Add(this.tbLayoutVersion);
            this.pnlLayout.Controls.Add(this.tbLayoutKey);
            this.pnlLayout.Controls.Add(this.lbLayoutCreated);
            this.pnlLayout.Controls.Add(this.label2);
            this.pnlLayout.Controls.Add(this.label6);
            this.pnlLayout.Controls.Add(this.label13);
            this.pnlLayout.Controls.Add(this.label14);
            this.pnlLayout.Controls.Add(this.label20);
            this.pnlLayout.Controls.Add(this.label23);
            this.pnlLayout.Controls.Add(this.label7);
            this.pnlLayout.Controls.Add(this.label4);
            this.pnlLayout.Controls.Add(this.label1);
            resources.ApplyResources(this.pnlLayout, "pnlLayout");
            this.pnlLayout.Name = "pnlLayout";
            // 
            // label35
            // 
            resources.ApplyResources(this.label35, "label35");
            this.label35.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(65)))), ((int)(((byte)(134)))));
            this.label35.Name = "label35";
            // 
            // pbPreview
            // 
            resources.ApplyResources(this.pbPreview, "pbPreview");
            this.pbPreview.BackColor = System.Drawing.Color.White;
            this.pbPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbPreview.Name = "pbPreview";
            this.pbPreview.TabStop = false;
            // 
            // lbLayoutSaved
            // 
            resources.ApplyResources(this.lbLayoutSaved, "lbLayoutSaved");
            this.lbLayoutSaved.Name = "lbLayoutSaved";
            // 
            // tbLayoutStatus
            // 
            resources.ApplyResources(this.tbLayoutStatus, "tbLayoutStatus");
            this.tbLayoutStatus.Name = "tbLayoutStatus";
            this.tbLayoutStatus.Leave += new System.EventHandler(this.Handle_tbLayout_Leave);
            // 
            // tbLayoutComment
            // 
            resources.ApplyResources(this.tbLayoutComment, "tbLayoutComment");
            this.tbLayoutComment.Name = "tbLayoutComment";
            this.tbLayoutComment.Leave += new System.EventHandler(this.Handle_tbLayout_Leave);
            // 
            // tbLayoutKeywords
            // 
            resources.ApplyResources(this.tbLayoutKeywords, "tbLayoutKeywords");
            this.tbLayoutKeywords.Name = "tbLayoutKeywords";
            this.tbLayoutKeywords.Leave += new System.EventHandler(this.Handle_tbLayout_Leave);
            // 
            // tbLayoutCategory
            // 
            resources.ApplyResources(this.tbLayoutCategory, "tbLayoutCategory");
            this.tbLayoutCategory.Name = "tbLayoutCategory";
            this.tbLayoutCategory.Leave += new System.EventHandler(this.Handle_tbLayout_Leave);
            // 
            // tbLayoutThema
            // 
            resources.ApplyResources(this.tbLayoutThema, "tbLayoutThema");
            this.tbLayoutThema.Name = "tbLayoutThema";
            this.tbLayoutThema.Leave += new System.EventHandler(this.Handle_tbLayout_Leave);
            // 
            // tbLayoutVersion
            // 
            resources.ApplyResources(this.tbLayoutVersion, "tbLayoutVersion");
            this.tbLayoutVersion.Name = "tbLayoutVersion";
            this.tbLayoutVersion.Leave += new System.EventHandler(this.Handle_tbLayout_Leave);
            // 
            // tbLayoutKey
            // 
            resources.ApplyResources(this.tbLayoutKey, "tbLayoutKey");
            this.tbLayoutKey.Name = "tbLayoutKey";
            this.tbLayoutKey.Leave += new System.EventHandler(this.Handle_tbLayout_Leave);
            // 
            // lbLayoutCreated
            // 
            resources.ApplyResources(this.lbLayoutCreated, "lbLayoutCreated");
            this.lbLayoutCreated.Name = "lbLayoutCreated";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // label20
            // 
            resources.ApplyResources(this.label20, "label20");
            this.label20.Name = "label20";
            // 
            // label23
            // 
            resources.ApplyResources(this.label23, "label23");
            this.label23.Name = "label23";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // pnlProject
            // 
            this.pnlProject.Controls.Add(this.label36);
            this.pnlProject.Controls.Add(this.lbChanged);
            this.pnlProject.Controls.Add(this.lbCreated);
            this.pnlProject.Controls.Add(this.tbStatus);
            this.pnlProject.Controls.Add(this.tbComment);
            this.pnlProject.Controls.Add(this.tbKeywords);
            this.pnlProject.Controls.Add(this.tbCategory);
            this.pnlProject.Controls.Add(this.tbCompany);
            this.pnlProject.Controls.Add(this.tbThema);
            this.pnlProject.Controls.Add(this.tbAuthor);
            this.pnlProject.Controls.Add(this.tbTitle);
            this.pnlProject.Controls.Add(this.label22);
            this.pnlProject.Controls.Add(this.label21);
            this.pnlProject.Controls.Add(this.label10);
            this.pnlProject.Controls.Add(this.label19);
            this.pnlProject.Controls.Add(this.label18);
            this.pnlProject.Controls.Add(this.label17);
            this.pnlProject.Controls.Add(this.label16);
            this.pnlProject.Controls.Add(this.label8);
            this.pnlProject.Controls.Add(this.label9);
            this.pnlProject.Controls.Add(this.label11);
            resources.ApplyResources(this.pnlProject, "pnlProject");
            this.pnlProject.Name = "pnlProject";
            // 
            // label36
            // 
            resources.ApplyResources(this.label36, "label36");
            this.label36.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(65)))), ((int)(((byte)(134)))));
            this.label36.Name = "label36";
            // 
            // lbChanged
            // 
            resources.ApplyResources(this.lbChanged, "lbChanged");
            this.lbChanged.Name = "lbChanged";
            // 
            // lbCreated
            // 
            resources.ApplyResources(this.lbCreated, "lbCreated");
            this.lbCreated.Name = "lbCreated";
            // 
            // tbStatus
            // 
            resources.ApplyResources(this.tbStatus, "tbStatus");
            this.tbStatus.Name = "tbStatus";
            this.tbStatus.Leave += new System.EventHandler(this.Handle_tbProject_Leave);
            // 
            // tbComment
            // 
            resources.ApplyResources(this.tbComment, "tbComment");
            this.tbComment.Name = "tbComment";
            this.tbComment.Leave += new System.EventHandler(this.Handle_tbProject_Leave);
            // 
            // tbKeywords
            // 
            resources.ApplyResources(this.tbKeywords, "tbKeywords");
            this.tbKeywords.Name = "tbKeywords";
            this.tbKeywords.Leave += new System.EventHandler(this.Handle_tbProject_Leave);
            // 
            // tbCategory
            // 
            resources.ApplyResources(this.tbCategory, "tbCategory");
            this.tbCategory.Name = "tbCategory";
            this.tbCategory.Leave += new System.EventHandler(this.Handle_tbProject_Leave);
            // 
            // tbCompany
            // 
            resources.ApplyResources(this.tbCompany, "tbCompany");
            this.tbCompany.Name = "tbCompany";
            this.tbCompany.Leave += new System.EventHandler(this.Handle_tbProject_Leave);
            // 
            // tbThema
            // 
            resources.ApplyResources(this.tbThema, "tbThema");
            this.tbThema.Name = "tbThema";
            this.tbThema.Leave += new System.EventHandler(this.Handle_tbProject_Leave);
            // 
            // tbAuthor
            // 
            resources.ApplyResources(this.tbAuthor, "tbAuthor");
            this.tbAuthor.Name = "tbAuthor";
            this.tbAuthor.Leave += new System.EventHandler(this.Handle_tbProject_Leave);
            // 
            // tbTitle
            // 
            resources.ApplyResources(this.tbTitle, "tbTitle");
            this.tbTitle.Name = "tbTitle";
            this.tbTitle.Leave += new System.EventHandler(this.Handle_tbProject_Leave);
            // 
            // label22
            // 
            resources.ApplyResources(this.label22, "label22");
            this.label22.Name = "label22";
            // 
            // label21
            // 
            resources.ApplyResources(this.label21, "label21");
            this.label21.Name = "label21";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label19
            // 
            resources.ApplyResources(this.label19, "label19");
            this.label19.Name = "label19";
            // 
            // label18
            // 
            resources.ApplyResources(this.label18, "label18");
            this.label18.Name = "label18";
            // 
            // label17
            // 
            resources.ApplyResources(this.label17, "label17");
            this.label17.Name = "label17";
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.Name = "label16";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // lbTitle
            // 
            resources.ApplyResources(this.lbTitle, "lbTitle");
            this.lbTitle.ForeColor = System.Drawing.SystemColors.GrayText;
            this.lbTitle.Name = "lbTitle";
            // 
            // label28
            // 
            resources.ApplyResources(this.label28, "label28");
            this.label28.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(65)))), ((int)(((byte)(134)))));
            this.label28.Name = "label28";
            // 
            // ProjectPropertiesControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label28);
            this.Controls.Add(this.lbTitle);
            this.Controls.Add(this.tvResources);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.pnlRight);
            this.MaximumSize = new System.Drawing.Size(1280, 560);
            this.MinimumSize = new System.Drawing.Size(700, 560);
            this.Name = "ProjectPropertiesControl";
            ((System.ComponentModel.ISupportInitialize)(this.tvResources)).EndInit();
            this.pnlRight.ResumeLayout(false);
            this.pnlColumn.ResumeLayout(false);
            this.pnlColumn.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvColumnFreeTexts)).EndInit();
            this.pnlLayer.ResumeLayout(false);
            this.pnlLayer.PerformLayout();
            this.pnlLayout.ResumeLayout(false);
            this.pnlLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbPreview)).EndInit();
            this.pnlProject.ResumeLayout(false);
            this.pnlProject.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

		#region Designer variables.

		/// <summary>
		/// Holds components such as the tooltip, so that Dispose can release them together.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Every node Tag is a Project, a ProjectFolder or one of the three container types.
		/// </summary>
		private Infragistics.Win.UltraWinTree.UltraTree tvResources;
		/// <summary>
		/// Its click rebuilds the tree from the project, which drops buffered edits.
		/// </summary>
		private Button btnCancel;
		/// <summary>
		/// Holds the four panels. AfterSelect leaves at most one of them visible, and that panel
		/// decides which buffer method runs.
		/// </summary>
		private System.Windows.Forms.Panel pnlRight;
		private Panel pnlColumn;
		private TextBox tbColumnDescriptionDE;
        private Label lQISuffix;
		private Label lQIPrefix;
		private TextBox tbQuickinfoSuffixEN;
		private TextBox tbQuickinfoSuffixDE;
		private TextBox tbQuickinfoPrefixEN;
		private TextBox tbQuickinfoPrefixDE;
		private Label lColumnDE;
        /// <summary>
        /// colDE sits at cell index 0 and colEN at index 1, matching the indexes read by
        /// BufferColumnProperties and FreeTextsChanged.
        /// </summary>
        private DataGridView dgvColumnFreeTexts;
		private DataGridViewTextBoxColumn colDE;
		private DataGridViewTextBoxColumn colEN;
		private TextBox tbShortNameEN;
		private Label lColumnContent;
		private TextBox tbColumnNameDE;
		private TextBox tbColumnNameEN;
		private Label lColumnEN;
		private Label label32;
		private TextBox tbMatchLayerKey;
		private Label lColumnDescription;
		private TextBox tbColumnDescriptionEN;
		private TextBox tbColumnKey;
		private Label label29;
		private TextBox tbShortNameDE;
		private Label label30;
		private Label lColumnName;
		private Panel pnlLayer;
		private TextBox tbLegendEN;
		private TextBox tbLegendDE;
		private TextBox tbLayerNameEN;
		private Label lLAyerEN;
		private Label lLayerDE;
		private Label lLayerName;
		private Label lLayerLegendName;
		private TextBox tbLayerNameDE;
		private Label label27;
		private TextBox tbLayerComment;
		/// <summary>
		/// Derives layer fields through InitializeUsingName and refreshes the boxes.
		/// </summary>
		private Button btnFillAutomatically;
		private TextBox tbLayerDomain;
		private TextBox tbLayerSubtype;
		private TextBox tbLayerSource;
		private Label label31;
		private TextBox tbLayerLanguage;
		private Label label26;
		private TextBox tbLayerCountry;
		private Label label25;
		private Label label24;
		private TextBox tbLayerScale;
		private Label label5;
		private Label label3;
		private Label label12;
		private TextBox tbLayerVersion;
		private TextBox tbLayerKey;
		private Label label15;
		private Panel pnlLayout;
		/// <summary>
		/// Owns the decoded preview bitmap. FillLayoutProperties disposes the previous image
		/// whenever it replaces or clears it.
		/// </summary>
		private PictureBox pbPreview;
		private Label label2;
		private Label lbLayoutSaved;
		private Label label6;
		private TextBox tbLayoutStatus;
		private Label label13;
		private TextBox tbLayoutComment;
		private Label label14;
		private TextBox tbLayoutKeywords;
		private Label label20;
		private TextBox tbLayoutCategory;
		private Label label23;
		private TextBox tbLayoutThema;
		private Label label7;
		private TextBox tbLayoutVersion;
		private Label label4;
		private TextBox tbLayoutKey;
		private Label lbLayoutCreated;
		private Label label1;
		private Panel pnlProject;
		private Label label22;
		private Label label21;
		private Label lbChanged;
		private Label lbCreated;
		private Label label10;
		private TextBox tbStatus;
		private Label label19;
		private TextBox tbComment;
		private Label label18;
		private TextBox tbKeywords;
		private Label label17;
		private TextBox tbCategory;
		private Label label16;
		private TextBox tbCompany;
		private Label label8;
		private TextBox tbThema;
		private Label label9;
		private TextBox tbAuthor;
		private Label label11;
		private TextBox tbTitle;
		/// <summary>
		/// Shows the project file name or the empty-project title set by Initialize.
		/// </summary>
		private Label lbTitle;
		private Label label34;
		private Label label35;
		private Label label36;
		private Label label33;
		private Label label28;
	    /// <summary>
	    /// Carries the discard button's tooltip, set on each Initialize.
	    /// </summary>
	    private ToolTip toolTip1;

		#endregion
	}

	#endregion

}
