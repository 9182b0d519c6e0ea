/*
 * Shows a modal dialog for viewing and editing the metadata of a project, its layouts and layers,
 * and also their columns when the ConfigureDataGroups feature is on. The constructor builds a tree
 * of folders and resources. Each resource node's Tag holds a metadata container that wraps that
 * resource. Selecting a node shows one of four panels and copies the container's values into its
 * controls. Edits flow back into the same containers through the Buffer methods, which run when a
 * field loses focus, before another node is shown, and on OK. OK then calls Save on the project
 * container and on every container found in the tree; the Cancel path calls no Save.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Infragistics.Win.UltraWinTree;

namespace SymeLor.GeoMarketing.Gui
{
    using LayerType = SymeLor.GeoMarketing.Api.LayerType;
    using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;
    internal partial class frmProjectProperties : DefaultModalFormBase
    {
        /// <summary>
        /// Containers for the layer, layout and column currently shown; each Fill method sets its
        /// field, and the matching Buffer method writes the controls back into whatever object the
        /// field holds at that moment.
        /// </summary>
        LayerMetaDataContainer _ActiveLayerData = null;
        LayoutMetaDataContainer _ActiveLayoutData = null;
        ColumnMetaDataContainer _ActiveColumnData = null;
        /// <summary>
        /// Created once in FillProjectTree and kept for the dialog's lifetime; IsRootFolderKey also
        /// reads the project through it, so it must be set before any folder node is inserted.
        /// </summary>
        ProjectMetaDataContainer _ProjectData = null;
        private List<Layer> _LayersToClose = new List<Layer>();

        /// <summary>
        /// The tree is filled right after the designer controls exist, because FillProjectTree adds
        /// nodes to tvResources.
        /// </summary>
        public frmProjectProperties(Project project)
        {
            InitializeComponent();
            FillProjectTree(project);
        }

        /// <summary>
        /// Builds the tree in a fixed order: project node, the two root folder nodes, all
        /// subfolders, then layouts, then layers. Layouts, layers and folders find their parent by
        /// node key with GetNodeByKey, so every folder node has to exist before the resources
        /// inside it are added.
        /// </summary>
        private void FillProjectTree(Project project)
        {
            // The project node's Tag is the Project itself, not a container;
            // tvResources_AfterSelect relies on that type to pick the project panel.
            _ProjectData = new ProjectMetaDataContainer(project);
            ProjectFolder layoutRootFolder = project.ProjectFolderRoot(ProjectResourceType.Layout).RootFolder;
            ProjectFolder layerRootFolder = project.ProjectFolderRoot(ProjectResourceType.Layer).RootFolder;
            // The key "root" is fixed because AddLayer looks the node up by that key; the caption
            // is the file name without path or extension.
            UltraTreeNode proj = new UltraTreeNode("root", Path.GetFileNameWithoutExtension(project.FileName));
            proj.Tag = project;
            proj.Override.SelectionType = SelectType.SingleAutoDrag;
            proj.Override.ExpandedNodeAppearance.Image = IconResources.folder_open_16;
            proj.Override.NodeAppearance.Image = IconResources.folder_16;
            proj.Override.LabelEdit = Infragistics.Win.DefaultableBoolean.False;
            proj.Expanded = true;
            tvResources.Nodes.Add(proj);

            // Label editing is turned off both for the whole tree and for each folder node, so
            // node captions cannot be renamed in this dialog.
            tvResources.Override.LabelEdit = Infragistics.Win.DefaultableBoolean.False;

            // The node key is the root folder's own key, so GetNodeByKey on a layout whose folder
            // is the root finds this node directly.
            UltraTreeNode layout = new UltraTreeNode(layoutRootFolder.Key, GuiManager.StringTable.Get("PrjExpl_TabCaption_Layout"));
            layout.Tag = layoutRootFolder;
            layout.Override.SelectionType = SelectType.SingleAutoDrag;
            layout.Override.ExpandedNodeAppearance.Image = IconResources.folder_open_16;
            layout.Override.NodeAppearance.Image = IconResources.folder_16;
            layout.Override.LabelEdit = Infragistics.Win.DefaultableBoolean.False;
            layout.Expanded = true;
            proj.Nodes.Add(layout);

            UltraTreeNode layer = new UltraTreeNode(layerRootFolder.Key, GuiManager.StringTable.Get("PrjExpl_TabCaption_Layer"));
            layer.Tag = layerRootFolder;
            layer.Override.SelectionType = SelectType.SingleAutoDrag;
            layer.Override.ExpandedNodeAppearance.Image = IconResources.folder_open_16;
            layer.Override.NodeAppearance.Image = IconResources.folder_16;
            layer.Override.LabelEdit = Infragistics.Win.DefaultableBoolean.False;
            layer.Expanded = true;
            proj.Nodes.Add(layer);

            // Subfolders are added recursively under each root folder's key, layouts first and
            // then layers, mirroring the two root nodes above.
            ProjectFolderTree layerOrLayoutRoot = project.ProjectFolderRoot(ProjectResourceType.Layout);
            ProjectFolderCollection subfolders = layerOrLayoutRoot.Folders;
            AddFolders(layerOrLayoutRoot.RootFolder.Key, subfolders);

            layerOrLayoutRoot = project.ProjectFolderRoot(ProjectResourceType.Layer);
            subfolders = layerOrLayoutRoot.Folders;
            AddFolders(layerOrLayoutRoot.RootFolder.Key, subfolders);

            for (int index = 0; index < project.Layouts.Count; index++)
            {
                AddLayout(project.Layouts[index]);
            }

            // Each array holds a layer followed by its alternatives. A non-base layer is attached
            // under its base layer's node, which must already be in the tree, so the order of this
            // list decides whether an alternative can be placed at all.
            List<Layer[]> LayerList = project.CreateLayerStructuresWithAlternatives();
            for (int index = 0; index < LayerList.Count; index++)
            {
                Layer[] layerstruc = LayerList[index];
                for (int layerindex = 0; layerindex < layerstruc.Length; layerindex++)
                {
                    AddLayer(layerstruc[layerindex]);
                }
            }

            // Selecting the project node makes it the current selection, so the dialog opens with
            // the project entry chosen.
            proj.Selected = true;
        }

        /// <summary>
        /// Wraps the layout in a new LayoutMetaDataContainer stored as the node's Tag. A layout
        /// whose folder node is not in the tree is not shown and will not be saved, because
        /// SaveNodesRecursive only walks the tree.
        /// </summary>
        private void AddLayout(Layout layout)
        {
            UltraTreeNode layoutNode = new UltraTreeNode(layout.Key, layout.Name);
            layoutNode.Tag = new LayoutMetaDataContainer(layout);
            layoutNode.Override.NodeAppearance.Image = IconResources.document_earth_16;
            layoutNode.Override.SelectionType = SelectType.SingleAutoDrag;
            UltraTreeNode parentNode = tvResources.GetNodeByKey(layout.Folder.Key);
            if (parentNode != null)
            {
                parentNode.Nodes.Add(layoutNode);
            }
        }

        /// <summary>
        /// Base layers go under their folder node. Every other layer goes under the node of its
        /// MemberLayer, found by a depth-first search from the root, so alternatives appear as
        /// children of the layer they belong to.
        /// </summary>
        private void AddLayer(Layer layer)
        {
            UltraTreeNode layerNode = null;
            if (layer.IsBaseLayer)
            {
                layerNode = new UltraTreeNode(layer.Key, layer.Name);
                layerNode.Tag = new LayerMetaDataContainer(layer);
                layerNode.Override.SelectionType = SelectType.SingleAutoDrag;
                layerNode.Override.NodeAppearance.Image = GetLayerTypeIcon(layer);
                UltraTreeNode parentNode = tvResources.GetNodeByKey(layer.Folder.Key);
                if (parentNode != null)
                {
                    parentNode.Nodes.Add(layerNode);
                }
            }
            else
            {
                // SearchResource compares the wrapped Layer's key, not the node key, so the match
                // still works when both node keys differ.
                UltraTreeNode baseNode = SearchResource(layer.MemberLayer.Key, tvResources.Nodes["root"]);
                if (baseNode != null)
                {
                    layerNode = new UltraTreeNode(layer.Key, layer.Name);
                    layerNode.Tag = new LayerMetaDataContainer(layer);
                    layerNode.Override.SelectionType = SelectType.SingleAutoDrag;
                    layerNode.Override.NodeAppearance.Image = GetLayerTypeIcon(layer);
                    baseNode.Nodes.Add(layerNode);
                }
            }
            
            // layerNode can be null here, either when the folder or base node was not found or
            // when the layer is skipped. AddColumns is then not called.
            if (layerNode != null && FeatureManager.SupportsFeature("ConfigureDataGroups"))
            {
                // Columns are only listed when the ConfigureDataGroups feature is available;
                // without it no ColumnMetaDataContainer exists and the column panel can never be
                // shown.
                AddColumns(layerNode, layer);
            }
        }

        /// <summary>
        /// Column node keys combine the layer key and the column key, so a column key used in
        /// several layers still yields distinct node keys. For example, layer "A1" with column
        /// "POP" gets the node key "A1-POP".
        /// </summary>
        private void AddColumns(UltraTreeNode layerNode, Layer layer)
        {
            foreach (Column c in layer.Columns)
            {
                UltraTreeNode columnNode = new UltraTreeNode(layer.Key + "-" + c.Key, c.Name);
                columnNode.Tag = new ColumnMetaDataContainer(c);
                columnNode.Override.SelectionType = SelectType.SingleAutoDrag;
                layerNode.Nodes.Add(columnNode);
            }
        }

        /// <summary>
        /// Walks the folder collection depth first. Each folder is created before its own
        /// subfolders, so the recursive call always finds its parent node by pf.Key.
        /// </summary>
        private void AddFolders(string ParentKey, ProjectFolderCollection pfc)
        {
            for (int index = 0; index < pfc.Count; index++)
            {
                ProjectFolder pf = pfc[index];
                CreateFolder(pf, ParentKey);
                ProjectFolderCollection pfc1 = pf.Folders;
                if (pfc1.Count > 0)
                {
                    AddFolders(pf.Key, pfc1);
                }
            }
        }

        /// <summary>
        /// Folder nodes keep the ProjectFolder itself as Tag; GetFolderInsertIndex uses that type
        /// to keep folders ahead of resources. A folder whose parent key is not in the tree is
        /// dropped silently.
        /// </summary>
        public void CreateFolder(ProjectFolder folder, string ParentKey)
        {
            UltraTreeNode folderNode = new UltraTreeNode(folder.Key, folder.Name);
            folderNode.Tag = folder;
            folderNode.Override.SelectionType = SelectType.SingleAutoDrag;
            folderNode.Override.ExpandedNodeAppearance.Image = IconResources.folder_open_16;
            folderNode.Override.NodeAppearance.Image = IconResources.folder_16;

            UltraTreeNode parentNode = tvResources.GetNodeByKey(ParentKey);
            if (parentNode != null)
            {
                int index = GetFolderInsertIndex(parentNode);
                parentNode.Nodes.Insert(index, folderNode);
            }
        }

        /// <summary>
        /// Returns the position just after the leading run of folder nodes, counting root folder
        /// nodes as folders. For children [folderA, folderB, layoutX] the result is 2; with no
        /// children it is 0; with only folders it is the child count, so the new folder is
        /// appended.
        /// </summary>
        private int GetFolderInsertIndex(UltraTreeNode node)
        {
            if (node.Nodes.Count == 0)
            {
                return 0;
            }

            for (int index = 0; index < node.Nodes.Count; index++)
            {
                if (!(node.Nodes[index].Tag is ProjectFolder) && !IsRootFolderKey(node.Nodes[index].Key))
                {
                    return index;
                }
            }
            return node.Nodes.Count;
        }

        /// <summary>
        /// True for the key of either the layout or the layer root folder, read fresh from the
        /// project on every call.
        /// </summary>
        private bool IsRootFolderKey(string Key)
        {
            Project project = _ProjectData.Project;
            string layoutRootKey = project.ProjectFolderRoot(ProjectResourceType.Layout).RootFolder.Key;
            string layerRootKey = project.ProjectFolderRoot(ProjectResourceType.Layer).RootFolder.Key;

            return ((Key == layoutRootKey) || (Key == layerRootKey));
        }

        /// <summary>
        /// Depth first: a node's subtree is searched before the node itself is tested, and the
        /// first match wins. Only nodes whose Tag is a LayerMetaDataContainer can match; null means
        /// no such layer is in the tree.
        /// </summary>
        private UltraTreeNode SearchResource(string Key, UltraTreeNode node)
        {
            foreach (UltraTreeNode tn in node.Nodes)
            {
                if (tn.Nodes != null)
                {
                    var temp = SearchResource(Key, tn);
                    if (temp != null)
                    {
                        return temp;
                    }
                }

                if (tn.Tag is LayerMetaDataContainer)
                {
                    if (((LayerMetaDataContainer)tn.Tag).Layer.Key == Key)
                    {
                        return tn;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Polygon layers get the region icon when segmented and the area icon otherwise. Any layer
        /// type not listed yields null, so its node shows no image.
        /// </summary>
        private Image GetLayerTypeIcon(Layer layer)
        {
            switch (layer.Type)
            {
                case LayerType.Point:
                    return IconResources.LayerTypePoint_16;

                case LayerType.Line:
                    return IconResources.LayerTypeLine_16;

                case LayerType.Polygon:
                    if (!layer.IsSegmented)
                    {
                        return IconResources.LayerTypeArea_16;
                    }
                    return IconResources.LayerTypeRegion_16;

                case LayerType.Object:
                    return IconResources.LayerTypeObject_16;
            }

            return null;
        }

        /// <summary>
        /// Before switching panels, whichever panel is visible is buffered into its container, so
        /// the edits made for the old node are stored before the controls are filled with the new
        /// one. Only the first entry of NewSelections is used.
        /// </summary>
        private void tvResources_AfterSelect(object sender, SelectEventArgs e)
        {
            if (pnlProject.Visible)
            {
                BufferProjectProperties();
            }
            if (pnlLayer.Visible)
            {
                BufferLayerProperties();
            }
            if (pnlLayout.Visible)
            {
                BufferLayoutProperties();
            }
            if (pnlColumn.Visible)
            {
                BufferColumnProperties();
            }

            // An empty selection leaves the panels as they are.
            if ((e.NewSelections != null) && (e.NewSelections.Count > 0))
            {
                if (e.NewSelections[0].Tag is LayerMetaDataContainer)
                {
                    pnlLayer.Visible = true;
                    pnlLayout.Visible = false;
                    pnlProject.Visible = false;
                    pnlColumn.Visible = false;
                    FillLayerProperties((LayerMetaDataContainer)e.NewSelections[0].Tag);
                }
                else if (e.NewSelections[0].Tag is LayoutMetaDataContainer)
                {
                    pnlLayer.Visible = false;
                    pnlLayout.Visible = true;
                    pnlProject.Visible = false;
                    pnlColumn.Visible = false;
                    FillLayoutProperties((LayoutMetaDataContainer)e.NewSelections[0].Tag);
                }
                else if (e.NewSelections[0].Tag is ColumnMetaDataContainer)
                {
                    pnlLayer.Visible = false;
                    pnlLayout.Visible = false;
                    pnlProject.Visible = false;
                    pnlColumn.Visible = true;
                    FillColumnProperties((ColumnMetaDataContainer)e.NewSelections[0].Tag);
                }
                else if (e.NewSelections[0].Tag is Project)
                {
                    pnlLayer.Visible = false;
                    pnlLayout.Visible = false;
                    pnlProject.Visible = true;
                    pnlColumn.Visible = false;
                    FillProjectProperties();
                }
                else
                {
                    pnlLayer.Visible = false;
                    pnlLayout.Visible = false;
                    pnlProject.Visible = false;
                    pnlColumn.Visible = false;
                }
            }
        }

        /// <summary>
        /// Copies the container's values into the layout panel. Created and saved times are strings
        /// in the container and are shown only when DateTime.TryParse accepts them; otherwise the
        /// label stays empty.
        /// </summary>
        private void FillLayoutProperties(LayoutMetaDataContainer layoutMetaDataContainer)
        {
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
            DateTime d;
            if (DateTime.TryParse(_ActiveLayoutData.LayoutCreated, out d))
            {
                lbLayoutCreated.Text = d.ToShortDateString() + ", " + d.ToShortTimeString();
            }
            if (DateTime.TryParse(_ActiveLayoutData.LayoutSaved, out d))
            {
                lbLayoutSaved.Text = d.ToShortDateString() + ", " + d.ToShortTimeString();
            }
            // A null or empty preview string means no preview, which is also how
            // btnDeletePreview_Click clears it.
            if (_ActiveLayoutData.LayoutPreview != null && _ActiveLayoutData.LayoutPreview != "")
            {
                Byte[] data = Tools.DecodeBase64(_ActiveLayoutData.LayoutPreview);
                Image img = null;
                // The decoded bitmap is copied into a new Bitmap so the MemoryStream can be
                // disposed; a GDI+ Bitmap built on a stream needs that stream to stay open for its
                // whole lifetime.
                using (MemoryStream stream = new MemoryStream(data))
                using (Bitmap streamBitmap = new Bitmap(stream))
                {
                    img = new Bitmap(streamBitmap);
                }
                pbPreview.Image = img;
            }
            else
            {
                pbPreview.Image = null;
            }

        }

        /// <summary>
        /// Copies the container's values into the layer panel, overwriting whatever the panel
        /// showed before; callers must buffer earlier edits first, as tvResources_AfterSelect does.
        /// </summary>
        private void FillLayerProperties(LayerMetaDataContainer layerMetaDataContainer)
        {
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

        /// <summary>
        /// Copies the column container into the column panel and rebuilds the free text grid from
        /// its dictionary.
        /// </summary>
        private void FillColumnProperties(ColumnMetaDataContainer columnMetaDataContainer)
        {
            _ActiveColumnData = columnMetaDataContainer;
            tbColumnKey.Text = _ActiveColumnData.ColumnKey;

            tbColumnNameDE.Text = _ActiveColumnData.ColumnNameDE;
            tbColumnNameEN.Text = _ActiveColumnData.ColumnNameEN;

            tbShortNameDE.Text = _ActiveColumnData.ColumnShortNameDE;
            tbShortNameEN.Text = _ActiveColumnData.ColumnShortNameEN;

            tbColumnDescriptionDE.Text = _ActiveColumnData.ColumnDescriptionDE;
            tbColumnDescriptionEN.Text = _ActiveColumnData.ColumnDescriptionEN;

            tbMatchLayerKey.Text = _ActiveColumnData.ColumnMatchLayerKey;

            // The grid's first column holds DE text and the second holds EN text. With language
            // "de" the dictionary key is the DE text; with "en" the key is the EN text and goes to
            // the second cell. For any other language no rows are added.
            dgvColumnFreeTexts.Rows.Clear();
            foreach (var freetext in _ActiveColumnData.FreeTexts)
            {
                if (_ActiveColumnData.Language.Equals("de"))
                {
                    dgvColumnFreeTexts.Rows.Add(new string[] { freetext.Key, freetext.Value });
                }
                else if (_ActiveColumnData.Language.Equals("en"))
                {
                    dgvColumnFreeTexts.Rows.Add(new string[] { freetext.Value, freetext.Key });
                }
            }

            // The quickinfo boxes are editable only for columns with a default quickinfo.
            // Otherwise they are disabled and blanked, and BufferColumnProperties skips them, so
            // the blank text never reaches the container.
            if (_ActiveColumnData.HasDefaultQuickinfo)
            {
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
            }
            else
            {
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
        /// Created and changed times come from the project file on disk, not from the metadata; a
        /// project without a file name shows both labels empty.
        /// </summary>
        private void FillProjectProperties()
        {
            tbAuthor.Text = _ProjectData.ProjectAuthor;
            tbCategory.Text = _ProjectData.ProjectCategory;
            tbComment.Text = _ProjectData.ProjectComment;
            tbCompany.Text = _ProjectData.ProjectCompany;
            tbKeywords.Text = _ProjectData.ProjectKeywords;
            tbStatus.Text = _ProjectData.ProjectStatus;
            tbThema.Text = _ProjectData.ProjectThema;
            tbTitle.Text = _ProjectData.ProjectTitle;
            if (_ProjectData.Project.FileName != null)
            {
                FileInfo fi = new FileInfo(_ProjectData.Project.FileName);
                lbCreated.Text = fi.CreationTime.ToShortDateString() + ", " + fi.CreationTime.ToShortTimeString();
                lbChanged.Text = fi.LastWriteTime.ToShortDateString() + ", " + fi.LastWriteTime.ToShortTimeString();
            }
            else
            {
                lbCreated.Text = "";
                lbChanged.Text = "";
            }
        }

        /// <summary>
        /// Each field is written back only when it differs from the control's text, and only then
        /// is Changed set to true. Nothing here resets Changed to false, so once raised it stays
        /// raised for the dialog's lifetime.
        /// </summary>
        private void BufferProjectProperties()
        {
            if (_ProjectData.ProjectAuthor != tbAuthor.Text)
            {
                _ProjectData.ProjectAuthor = tbAuthor.Text;
                _ProjectData.Changed = true;
            }
            if (_ProjectData.ProjectCategory != tbCategory.Text)
            {
                _ProjectData.ProjectCategory = tbCategory.Text;
                _ProjectData.Changed = true;
            }
            if (_ProjectData.ProjectComment != tbComment.Text)
            {
                _ProjectData.ProjectComment = tbComment.Text;
                _ProjectData.Changed = true;
            }
            if (_ProjectData.ProjectCompany != tbCompany.Text)
            {
                _ProjectData.ProjectCompany = tbCompany.Text;
                _ProjectData.Changed = true;
            }
            if (_ProjectData.ProjectKeywords != tbKeywords.Text)
            {
                _ProjectData.ProjectKeywords = tbKeywords.Text;
                _ProjectData.Changed = true;
            }
            if (_ProjectData.ProjectStatus != tbStatus.Text)
            {
                _ProjectData.ProjectStatus = tbStatus.Text;
                _ProjectData.Changed = true;
            }
            if (_ProjectData.ProjectThema != tbThema.Text)
            {
                _ProjectData.ProjectThema = tbThema.Text;
                _ProjectData.Changed = true;
            }
            if (_ProjectData.ProjectTitle != tbTitle.Text)
            {
                _ProjectData.ProjectTitle = tbTitle.Text;
                _ProjectData.Changed = true;
            }
        }

        /// <summary>
        /// Same compare-then-assign pattern as the project fields, applied to _ActiveLayerData.
        /// Since the whole panel is buffered at once, the Leave of any single layer box stores
        /// every layer field.
        /// </summary>
        private void BufferLayerProperties()
        {
            if (_ActiveLayerData.LayerKey != tbLayerKey.Text)
            {
                _ActiveLayerData.LayerKey = tbLayerKey.Text;
                _ActiveLayerData.Changed = true;
            }
            if (_ActiveLayerData.LayerVersion != tbLayerVersion.Text)
            {
                _ActiveLayerData.LayerVersion = tbLayerVersion.Text;
                _ActiveLayerData.Changed = true;
            }
            if (_ActiveLayerData.LayerCountry != tbLayerCountry.Text)
            {
                _ActiveLayerData.LayerCountry = tbLayerCountry.Text;
                _ActiveLayerData.Changed = true;
            }
            if (_ActiveLayerData.LayerDomain != tbLayerDomain.Text)
            {
                _ActiveLayerData.LayerDomain = tbLayerDomain.Text;
                _ActiveLayerData.Changed = true;
            }
            if (_ActiveLayerData.LayerLanguage != tbLayerLanguage.Text)
            {
                _ActiveLayerData.LayerLanguage = tbLayerLanguage.Text;
                _ActiveLayerData.Changed = true;
            }
            if (_ActiveLayerData.LayerScale != tbLayerScale.Text)
            {
                _ActiveLayerData.LayerScale = tbLayerScale.Text;
                _ActiveLayerData.Changed = true;
            }
            if (_ActiveLayerData.LayerSource != tbLayerSource.Text)
            {
                _ActiveLayerData.LayerSource = tbLayerSource.Text;
                _ActiveLayerData.Changed = true;
            }
            if (_ActiveLayerData.LayerSubtype != tbLayerSubtype.Text)
            {
                _ActiveLayerData.LayerSubtype = tbLayerSubtype.Text;
                _ActiveLayerData.Changed = true;
            }
            if (_ActiveLayerData.LayerComment != tbLayerComment.Text)
            {
                _ActiveLayerData.LayerComment = tbLayerComment.Text;
                _ActiveLayerData.Changed = true;
            }
            if (_ActiveLayerData.LayerNameDE != tbLayerNameDE.Text)
            {
                _ActiveLayerData.LayerNameDE = tbLayerNameDE.Text;
                _ActiveLayerData.Changed = true;
            }
            if (_ActiveLayerData.LayerNameEN != tbLayerNameEN.Text)
            {
                _ActiveLayerData.LayerNameEN = tbLayerNameEN.Text;
                _ActiveLayerData.Changed = true;
            }
            if (_ActiveLayerData.LayerLegendNameDE != tbLegendDE.Text)
            {
                _ActiveLayerData.LayerLegendNameDE = tbLegendDE.Text;
                _ActiveLayerData.Changed = true;
            }
            if (_ActiveLayerData.LayerLegendNameEN != tbLegendEN.Text)
            {
                _ActiveLayerData.LayerLegendNameEN = tbLegendEN.Text;
                _ActiveLayerData.Changed = true;
            }
        }

        /// <summary>
        /// Copies the column panel back into _ActiveColumnData field by field. The free text
        /// dictionary is replaced as a whole, and only when FreeTextsChanged reports a difference.
        /// </summary>
        private void BufferColumnProperties()
        {
            if (_ActiveColumnData.ColumnKey != tbColumnKey.Text)
            {
                _ActiveColumnData.ColumnKey = tbColumnKey.Text;
                _ActiveColumnData.Changed = true;
            }

            if (_ActiveColumnData.ColumnNameDE != tbColumnNameDE.Text)
            {
                _ActiveColumnData.ColumnNameDE = tbColumnNameDE.Text;
                _ActiveColumnData.Changed = true;
            }
            if (_ActiveColumnData.ColumnNameEN != tbColumnNameEN.Text)
            {
                _ActiveColumnData.ColumnNameEN = tbColumnNameEN.Text;
                _ActiveColumnData.Changed = true;
            }
            if (_ActiveColumnData.ColumnShortNameDE != tbShortNameDE.Text)
            {
                _ActiveColumnData.ColumnShortNameDE = tbShortNameDE.Text;
                _ActiveColumnData.Changed = true;
            }
            if (_ActiveColumnData.ColumnShortNameEN != tbShortNameEN.Text)
            {
                _ActiveColumnData.ColumnShortNameEN = tbShortNameEN.Text;
                _ActiveColumnData.Changed = true;
            }
            if (_ActiveColumnData.ColumnDescriptionDE != tbColumnDescriptionDE.Text)
            {
                _ActiveColumnData.ColumnDescriptionDE = tbColumnDescriptionDE.Text;
                _ActiveColumnData.Changed = true;
            }
            if (_ActiveColumnData.ColumnDescriptionEN != tbColumnDescriptionEN.Text)
            {
                _ActiveColumnData.ColumnDescriptionEN = tbColumnDescriptionEN.Text;
                _ActiveColumnData.Changed = true;
            }
            if (_ActiveColumnData.ColumnMatchLayerKey != tbMatchLayerKey.Text)
            {
                _ActiveColumnData.ColumnMatchLayerKey = tbMatchLayerKey.Text;
                _ActiveColumnData.Changed = true;
            }

            if (_ActiveColumnData.HasDefaultQuickinfo)
            {
                if (_ActiveColumnData.QuickinfoPrefixDE != tbQuickinfoPrefixDE.Text)
                {
                    _ActiveColumnData.QuickinfoPrefixDE = tbQuickinfoPrefixDE.Text;
                    _ActiveColumnData.Changed = true;
                }
                if (_ActiveColumnData.QuickinfoPrefixEN != tbQuickinfoPrefixEN.Text)
                {
                    _ActiveColumnData.QuickinfoPrefixEN = tbQuickinfoPrefixEN.Text;
                    _ActiveColumnData.Changed = true;
                }
                if (_ActiveColumnData.QuickinfoSuffixDE != tbQuickinfoSuffixDE.Text)
                {
                    _ActiveColumnData.QuickinfoSuffixDE = tbQuickinfoSuffixDE.Text;
                    _ActiveColumnData.Changed = true;
                }
                if (_ActiveColumnData.QuickinfoSuffixEN != tbQuickinfoSuffixEN.Text)
                {
                    _ActiveColumnData.QuickinfoSuffixEN = tbQuickinfoSuffixEN.Text;
                    _ActiveColumnData.Changed = true;
                }
            }

            if (FreeTextsChanged())
            {
                // The dictionary is rebuilt from the grid, not patched. With language "de" the DE
                // cell is the key, with "en" the EN cell is the key. Rows missing either text are
                // dropped, and for a repeated key the last row's text is kept.
                _ActiveColumnData.FreeTexts = new Dictionary<string, string>();
                for (int i = 0; i < dgvColumnFreeTexts.Rows.Count; i++)
                {
                    // A cell left empty has a null Value; the null check keeps the cast from
                    // producing anything but a string or null.
                    string keyDE = dgvColumnFreeTexts.Rows[i].Cells[0].Value == null ? null : (string)dgvColumnFreeTexts.Rows[i].Cells[0].Value;
                    string keyEN = dgvColumnFreeTexts.Rows[i].Cells[1].Value == null ? null : (string)dgvColumnFreeTexts.Rows[i].Cells[1].Value;
                    if (!string.IsNullOrEmpty(keyDE) && !string.IsNullOrEmpty(keyEN))
                    {
                        if (_ActiveColumnData.Language.Equals("de"))
                        {
                            _ActiveColumnData.FreeTexts[keyDE] = keyEN;
                        }
                        else if (_ActiveColumnData.Language.Equals("en"))
                        {
                            _ActiveColumnData.FreeTexts[keyEN] = keyDE;
                        }
                    }
                }
                _ActiveColumnData.Changed = true;
            }
        }

        /// <summary>
        /// Reports a change when the number of filled-in data rows differs from the dictionary
        /// size, or when a complete row's pair is not found in the dictionary. For example, a
        /// dictionary with two entries and a grid of three rows passes the count test, and then
        /// each of the two rows is looked up.
        /// </summary>
        private bool FreeTextsChanged()
        {
            if (dgvColumnFreeTexts.Rows.Count - 1 != _ActiveColumnData.FreeTexts.Count) //DataGridView contains an extra empty row at the end
            {
                return true;
            }

            for (int i = 0; i < dgvColumnFreeTexts.Rows.Count; i++)
            {
                string keyDE = (string)dgvColumnFreeTexts.Rows[i].Cells[0].Value;
                string keyEN = (string)dgvColumnFreeTexts.Rows[i].Cells[1].Value;
                if (!string.IsNullOrEmpty(keyDE) && !string.IsNullOrEmpty(keyEN))
                {
                    if (_ActiveColumnData.Language.Equals("de"))
                    {
                        if (!_ActiveColumnData.FreeTexts.ContainsKey(keyDE) || !_ActiveColumnData.FreeTexts[keyDE].Equals(keyEN))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (!_ActiveColumnData.FreeTexts.ContainsKey(keyEN) || !_ActiveColumnData.FreeTexts[keyEN].Equals(keyDE))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the layout panel back into _ActiveLayoutData. The preview is not handled here,
        /// because only the preview buttons set LayoutPreview.
        /// </summary>
        private void BufferLayoutProperties()
        {
            if (_ActiveLayoutData.LayoutKey != tbLayoutKey.Text)
            {
                _ActiveLayoutData.LayoutKey = tbLayoutKey.Text;
                _ActiveLayoutData.Changed = true;
            }
            if (_ActiveLayoutData.LayoutVersion != tbLayoutVersion.Text)
            {
                _ActiveLayoutData.LayoutVersion = tbLayoutVersion.Text;
                _ActiveLayoutData.Changed = true;
            }

            // Metadaten
            if (_ActiveLayoutData.LayoutCategory != tbLayoutCategory.Text)
            {
                _ActiveLayoutData.LayoutCategory = tbLayoutCategory.Text;
                _ActiveLayoutData.Changed = true;
            }
            if (_ActiveLayoutData.LayoutComment != tbLayoutComment.Text)
            {
                _ActiveLayoutData.LayoutComment = tbLayoutComment.Text;
                _ActiveLayoutData.Changed = true;
            }
            if (_ActiveLayoutData.LayoutKeywords != tbLayoutKeywords.Text)
            {
                _ActiveLayoutData.LayoutKeywords = tbLayoutKeywords.Text;
                _ActiveLayoutData.Changed = true;
            }
            if (_ActiveLayoutData.LayoutStatus != tbLayoutStatus.Text)
            {
                _ActiveLayoutData.LayoutStatus = tbLayoutStatus.Text;
                _ActiveLayoutData.Changed = true;
            }
            if (_ActiveLayoutData.LayoutThema != tbLayoutThema.Text)
            {
                _ActiveLayoutData.LayoutThema = tbLayoutThema.Text;
                _ActiveLayoutData.Changed = true;
            }
        }

        /// <summary>
        /// The visible panel is buffered again here, because pressing Enter triggers AcceptButton
        /// without the focused text box losing focus, so its Leave handler would not have run.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (pnlProject.Visible)
            {
                BufferProjectProperties();
            }
            if (pnlLayer.Visible)
            {
                BufferLayerProperties();
            }
            if (pnlLayout.Visible)
            {
                BufferLayoutProperties();
            }
            if (pnlColumn.Visible)
            {
                BufferColumnProperties();
            }

            // The project container is saved first, then every container in the tree in tree
            // order.
            _ProjectData.Save();
            _LayersToClose.Clear();
            SaveNodesRecursive(tvResources.Nodes);

            Close();
        }

        /// <summary>
        /// Pre-order walk over the whole tree, so a layer is saved before its columns. Nodes whose
        /// Tag is a folder or the Project are only descended into.
        /// </summary>
        private void SaveNodesRecursive(TreeNodesCollection treeNodesCollection)
        {
            foreach (UltraTreeNode treeNode in treeNodesCollection)
            {
                if (treeNode.Tag is LayoutMetaDataContainer)
                {
                    ((LayoutMetaDataContainer)treeNode.Tag).Save();
                }
                else if (treeNode.Tag is LayerMetaDataContainer)
                {
                    ((LayerMetaDataContainer)treeNode.Tag).Save();
                }
                else if (treeNode.Tag is ColumnMetaDataContainer)
                {
                    // Column nodes are only ever added under layer nodes by AddColumns, so the
                    // parent's Tag holds the layer the column belongs to.
                    Layer layer = ((LayerMetaDataContainer)treeNode.Parent.Tag).Layer;
                    ((ColumnMetaDataContainer)treeNode.Tag).Save(layer);
                }


                SaveNodesRecursive(treeNode.Nodes);
            }
        }

        /// <summary>
        /// Renders the first page of the active layout at four times the preview box size and
        /// scales it down with bicubic interpolation into a bitmap of the box's size. For a 200 by
        /// 150 box that means an 800 by 600 render. The result is stored as base64 encoded PNG, the
        /// form FillLayoutProperties decodes.
        /// </summary>
        private void btnCreatePreview_Click(object sender, EventArgs e)
        {
            Image bigImage = new Bitmap(pbPreview.ClientSize.Width * 4, pbPreview.ClientSize.Height * 4);
            Image smallImage = new Bitmap(pbPreview.ClientSize.Width, pbPreview.ClientSize.Height);
            Graphics g = Graphics.FromImage(bigImage);

            bool LayoutWasClosed = false;
            // A layout that is not open is loaded just for drawing and closed again afterwards, so
            // it is left in the open or closed state it had before.
            if (!_ActiveLayoutData.Layout.IsLocalOpen)
            {
                _ActiveLayoutData.Layout.Project.LoadResource(_ActiveLayoutData.Layout);
                LayoutWasClosed = true;
            }
            // The target rectangle ends at width minus one and height minus one, so the drawing
            // stays inside the bitmap's pixel range.
            _ActiveLayoutData.Layout.GetFirstPage().DrawTo(g, new RECTANGLE(0, 0, bigImage.Width - 1, bigImage.Height - 1), true);
            if (LayoutWasClosed)
            {
                _ActiveLayoutData.Layout.Project.CloseResource(_ActiveLayoutData.Layout);
            }
            g.Dispose();

            g = Graphics.FromImage(smallImage);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.DrawImage(bigImage, new Rectangle(0, 0, pbPreview.ClientSize.Width, pbPreview.ClientSize.Height));
            g.Dispose();
            bigImage.Dispose();
            // smallImage is not disposed, since the picture box keeps displaying it.
            pbPreview.Image = smallImage;

            using (MemoryStream ms = new MemoryStream())
            {
                smallImage.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                Byte[] data = ms.ToArray();
                _ActiveLayoutData.LayoutPreview = Tools.EncodeBase64(data);
                _ActiveLayoutData.Changed = true;
            }
        }

        /// <summary>
        /// An empty preview string is what FillLayoutProperties reads as no preview, so the picture
        /// stays blank the next time this layout is selected.
        /// </summary>
        private void btnDeletePreview_Click(object sender, EventArgs e)
        {
            pbPreview.Image = null;
            _ActiveLayoutData.LayoutPreview = "";
            _ActiveLayoutData.Changed = true;
        }

        /// <summary>
        /// Clicking the button moves focus to it, so the Leave handler of a layer box has already
        /// buffered typed text. The container then fills its own fields, and the panel is refilled
        /// so the boxes show the new values.
        /// </summary>
        private void btnFillAutomatically_Click(object sender, EventArgs e)
        {
            if (_ActiveLayerData != null)
            {
                _ActiveLayerData.InitializeUsingName();
                _ActiveLayerData.Changed = true;
                FillLayerProperties(_ActiveLayerData);
            }
        }

        /// <summary>
        /// Each Leave handler buffers its whole panel, not just the box that lost focus; for the
        /// column panel this includes the free text grid.
        /// </summary>
        private void tbLayer_Leave(object sender, EventArgs e)
        {
            BufferLayerProperties();
        }

        private void tbLayout_Leave(object sender, EventArgs e)
        {
            BufferLayoutProperties();
        }

        private void tbProject_Leave(object sender, EventArgs e)
        {
            BufferProjectProperties();
        }

        private void tbColumn_Leave(object sender, EventArgs e)
        {
            BufferColumnProperties();
        }
    }
}
