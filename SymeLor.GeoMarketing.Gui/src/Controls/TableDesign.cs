/*
 * Shows one layer's columns in a list view, the source layers added by the user in a tree, and the
 * pending links in a list box. AttachLayer resets the tree and the link list, and DetachLayer
 * empties everything. Column edits (create, delete, cut, paste) go straight to the layer, then
 * FillColumns rebuilds the list from it. Dragging a column node from the tree onto a column item
 * adds a PendingLink with LinkSum mode, and CreateLinks calls Link on every pending link and then
 * empties the list. _Layer and _PendingLinks hold all state, and FillColumns and FillLinks redraw
 * the views from them after each change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Controls
{
    /// <summary>
    /// The design view of a layer window: the columns of the layer, the tables (layers) added as
    /// sources, and the links waiting to be created. Dragging a source column onto a column of
    /// the layer adds a pending link; CreateLinks creates them.
    /// </summary>
    internal class TableDesign : UserControl
    {
        /// <summary>
        /// Null while no layer is attached; AddTable, CreateColumn, DeleteOnTable and
        /// ClipboardPaste then return at once.
        /// </summary>
        private Layer _Layer;
        /// <summary>
        /// Kept in the same order as lbLinks rows, because FillLinks adds them in list order;
        /// Delete relies on that when it removes by the selected row index.
        /// </summary>
        private readonly List<PendingLink> _PendingLinks = new List<PendingLink>();
        private ListView lvColumns;
        private TreeView tvTables;
        private ListBox lbLinks;
        private SplitContainer splitMain;
        private SplitContainer splitRight;

        public TableDesign()
        {
            InitializeComponent();
        }

        public int PendingLinkCount
        {
            get { return _PendingLinks.Count; }
        }

        /// <summary>
        /// Shows the columns of the layer; added tables and pending links start empty.
        /// </summary>
        public void AttachLayer(Layer layer)
        {
            _Layer = layer;
            // Source tables and pending links of a previously attached layer are dropped so none
            // of them carry over to the new layer.
            tvTables.Nodes.Clear();
            _PendingLinks.Clear();
            FillColumns();
            FillLinks();
        }

        public void DetachLayer()
        {
            _Layer = null;
            _PendingLinks.Clear();
            lvColumns.Items.Clear();
            tvTables.Nodes.Clear();
            lbLinks.Items.Clear();
        }

        private void FillColumns()
        {
            lvColumns.Items.Clear();
            if (_Layer == null)
                return;
            for (int i = 0; i < _Layer.Columns.Count; i++)
            {
                Column column = _Layer.Columns[i];
                ListViewItem item = new ListViewItem(column.Name);
                item.SubItems.Add(column.Type.ToString());
                // The Tag holds the Column itself; SelectedColumns and the drop handler read it
                // back from there.
                item.Tag = column;
                lvColumns.Items.Add(item);
            }
        }

        private void FillLinks()
        {
            lbLinks.Items.Clear();
            foreach (PendingLink link in _PendingLinks)
                lbLinks.Items.Add(link.SourceLayer.Name + "." + link.SourceLayer.Columns[link.SourceColumnKey].Name + " -> " + link.TargetColumn.Name);
        }

        /// <summary>
        /// Asks for a project layer and adds it with its columns as a source table.
        /// </summary>
        public void AddTable()
        {
            if (_Layer == null)
                return;
            // The cast throws InvalidCastException if the attached layer is not a ProjectResource.
            Project project = ((ProjectResource)_Layer).Project;
            using (Form dlg = new Form())
            using (ListBox lb = new ListBox())
            using (Button ok = new Button())
            {
                dlg.Text = GuiManager.StringTable.Get("TableDesign_ContextMenu_OpenLayer");
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.MinimizeBox = dlg.MaximizeBox = dlg.ShowInTaskbar = false;
                dlg.ClientSize = new Size(260, 230);
                lb.SetBounds(10, 10, 240, 180);
                lb.DisplayMember = "Name";
                for (int i = 0; i < project.Layers.Count; i++)
                {
                    // The attached layer is left out so it cannot be chosen as its own source.
                    if (project.Layers[i] != _Layer)
                        lb.Items.Add(project.Layers[i]);
                }
                ok.SetBounds(175, 198, 75, 23);
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                dlg.Controls.Add(lb);
                dlg.Controls.Add(ok);
                dlg.AcceptButton = ok;
                // Cancelling, or pressing OK with nothing selected, adds nothing.
                if (dlg.ShowDialog(FindForm()) != DialogResult.OK || lb.SelectedItem == null)
                    return;
                AddSourceLayer((Layer)lb.SelectedItem);
            }
        }

        private void AddSourceLayer(Layer layer)
        {
            foreach (TreeNode node in tvTables.Nodes)
            {
                // A layer already in the tree is not added a second time.
                if (node.Tag == layer)
                    return;
            }
            TreeNode layerNode = new TreeNode(layer.Name);
            layerNode.Tag = layer;
            for (int i = 0; i < layer.Columns.Count; i++)
            {
                TreeNode columnNode = new TreeNode(layer.Columns[i].Name);
                // Only these column nodes carry a Column tag, and only they can be dragged (see
                // Handle_tvTables_ItemDrag).
                columnNode.Tag = layer.Columns[i];
                layerNode.Nodes.Add(columnNode);
            }
            tvTables.Nodes.Add(layerNode);
            layerNode.Expand();
        }

        /// <summary>
        /// Inserts a new column in front of the given position; a negative position appends it.
        /// </summary>
        public void CreateColumn(int position)
        {
            if (_Layer == null)
                return;
            string baseName = GuiManager.StringTable.Get("TableDesign_NewColumnName");
            string name = baseName;
            // Counts up from 2 until neither lookup finds the name. Example: if the base name and
            // the base name with " 2" both exist, the result is the base name with " 3".
            for (int i = 2; _Layer.Columns.Search(name) != null || ColumnNameUsed(name); i++)
                name = baseName + " " + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
            _Layer.InsertColumn(name, LayerColumnType.FloatingPoint, position);
            FillColumns();
        }

        private bool ColumnNameUsed(string name)
        {
            for (int i = 0; i < _Layer.Columns.Count; i++)
            {
                // Case-insensitive, so an existing "Sales" blocks "sales".
                if (string.Equals(_Layer.Columns[i].Name, name, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        private Column[] SelectedColumns
        {
            get
            {
                List<Column> columns = new List<Column>();
                foreach (ListViewItem item in lvColumns.SelectedItems)
                    columns.Add((Column)item.Tag);
                return columns.ToArray();
            }
        }

        /// <summary>
        /// Deletes the selected columns of the layer, after asking.
        /// </summary>
        public void DeleteOnTable()
        {
            Column[] columns = SelectedColumns;
            if (_Layer == null || columns.Length == 0)
                return;
            if (!GuiMessages.Ask(GuiManager.StringTable.Get("TableDesign_ContextMenu_DeleteColumn") + "?"))
                return;
            // Pending links that target a deleted column are removed first, so CreateLinks never
            // sees a target that no longer exists.
            _PendingLinks.RemoveAll(link => Array.IndexOf(columns, link.TargetColumn) >= 0);
            _Layer.DeleteColumns(columns);
            FillColumns();
            FillLinks();
        }

        /// <summary>
        /// Deletes what is selected: a pending link, an added table, or else the selected columns.
        /// </summary>
        public void Delete()
        {
            // Keyboard focus picks the pane; when neither the link list nor the tree has focus
            // with a selection, the selected columns are deleted.
            if (lbLinks.Focused && lbLinks.SelectedIndex >= 0)
            {
                _PendingLinks.RemoveAt(lbLinks.SelectedIndex);
                FillLinks();
            }
            else if (tvTables.Focused && tvTables.SelectedNode != null)
            {
                // A selected column node stands for its parent layer, so the whole source table is
                // removed either way.
                TreeNode node = tvTables.SelectedNode.Parent ?? tvTables.SelectedNode;
                Layer layer = (Layer)node.Tag;
                // Links from that source layer go too, since their source columns would no longer
                // be shown.
                _PendingLinks.RemoveAll(link => link.SourceLayer == layer);
                node.Remove();
                FillLinks();
            }
            else
            {
                DeleteOnTable();
            }
        }

        /// <summary>
        /// Creates the pending links and empties the list.
        /// </summary>
        public void CreateLinks()
        {
            // All pending links are created in list order before the list is emptied.
            foreach (PendingLink link in _PendingLinks)
                link.Link();
            _PendingLinks.Clear();
            FillLinks();
        }

        /// <summary>
        /// Copies the names of the selected columns, one a line.
        /// </summary>
        public void ClipboardCopy()
        {
            Column[] columns = SelectedColumns;
            if (columns.Length == 0)
                return;
            StringBuilder sb = new StringBuilder();
            foreach (Column column in columns)
                sb.AppendLine(column.Name);
            Clipboard.SetText(sb.ToString());
        }

        public void ClipboardCut()
        {
            // Copy runs before delete; if the user declines the delete question, the names are on
            // the clipboard but the columns stay.
            ClipboardCopy();
            DeleteOnTable();
        }

        /// <summary>
        /// Appends a column for each line of the clipboard text that names no column yet.
        /// </summary>
        public void ClipboardPaste()
        {
            if (_Layer == null || !Clipboard.ContainsText())
                return;
            // Splitting on both CR and LF with RemoveEmptyEntries means CRLF line ends and blank
            // lines give no empty entries. Example: "A\r\nB\r\n\r\nA" yields A, B, A, and the
            // second A is skipped because the first is already in the layer.
            foreach (string line in Clipboard.GetText().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string name = line.Trim();
                if (name.Length > 0 && !ColumnNameUsed(name))
                    _Layer.InsertColumn(name, LayerColumnType.FloatingPoint, -1);
            }
            FillColumns();
        }

        private void Handle_tvTables_ItemDrag(object sender, ItemDragEventArgs e)
        {
            TreeNode node = e.Item as TreeNode;
            // Layer nodes start no drag; only a column node's Column is offered, with the Link
            // effect.
            if (node != null && node.Tag is Column)
                DoDragDrop(node.Tag, DragDropEffects.Link);
        }

        private void Handle_lvColumns_DragOver(object sender, DragEventArgs e)
        {
            ListViewItem target = lvColumns.GetItemAt(lvColumns.PointToClient(new Point(e.X, e.Y)).X, lvColumns.PointToClient(new Point(e.X, e.Y)).Y);
            // The link cursor is shown only over a column item and only when the dragged data is a
            // Column.
            e.Effect = (target != null && e.Data.GetDataPresent(typeof(Column))) ? DragDropEffects.Link : DragDropEffects.None;
        }

        private void Handle_lvColumns_DragDrop(object sender, DragEventArgs e)
        {
            Point p = lvColumns.PointToClient(new Point(e.X, e.Y));
            ListViewItem target = lvColumns.GetItemAt(p.X, p.Y);
            Column source = e.Data.GetData(typeof(Column)) as Column;
            if (target == null || source == null)
                return;
            // Every drop adds a new entry; dropping the same source on the same target twice gives
            // two pending links.
            _PendingLinks.Add(new PendingLink((Column)target.Tag, source, ColumnCalculationMode.LinkSum, null, RelationType.Simple, null, null));
            FillLinks();
        }

        /// <summary>
        /// Columns fill the left pane and the right pane splits into the tree above the link list.
        /// HideSelection is off so the selection stays visible after focus moves, which matters
        /// because Delete decides by focus; AllowDrop must stay on for the drag handlers to receive
        /// events.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitMain = new SplitContainer();
            this.splitRight = new SplitContainer();
            this.lvColumns = new ListView();
            this.tvTables = new TreeView();
            this.lbLinks = new ListBox();
            this.splitMain.Dock = DockStyle.Fill;
            this.splitRight.Dock = DockStyle.Fill;
            this.splitRight.Orientation = Orientation.Horizontal;
            this.lvColumns.Dock = DockStyle.Fill;
            this.lvColumns.View = View.Details;
            this.lvColumns.FullRowSelect = true;
            this.lvColumns.HideSelection = false;
            this.lvColumns.AllowDrop = true;
            this.lvColumns.Columns.Add(GuiManager.StringTable.Get("TableDesign_Name"), 160);
            this.lvColumns.Columns.Add(GuiManager.StringTable.Get("TableDesign_ColumnFormat"), 100);
            this.lvColumns.DragOver += new DragEventHandler(Handle_lvColumns_DragOver);
            this.lvColumns.DragDrop += new DragEventHandler(Handle_lvColumns_DragDrop);
            this.tvTables.Dock = DockStyle.Fill;
            this.tvTables.HideSelection = false;
            this.tvTables.ItemDrag += new ItemDragEventHandler(Handle_tvTables_ItemDrag);
            this.lbLinks.Dock = DockStyle.Fill;
            this.lbLinks.IntegralHeight = false;
            this.splitMain.Panel1.Controls.Add(this.lvColumns);
            this.splitMain.Panel2.Controls.Add(this.splitRight);
            this.splitRight.Panel1.Controls.Add(this.tvTables);
            this.splitRight.Panel2.Controls.Add(this.lbLinks);
            this.Controls.Add(this.splitMain);
            this.Name = "TableDesign";
        }
    }
}
