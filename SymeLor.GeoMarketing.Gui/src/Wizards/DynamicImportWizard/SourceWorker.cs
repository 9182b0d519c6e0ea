/*
 * Shows the first table of the source preview in a read-only grid and lets the user pick columns
 * from it. Initialize hooks the importer's SourcePreviewChanged event. Each firing rebinds the
 * grid, aligns columns by schema type, restores the scroll position when the table name is
 * unchanged and reapplies the remembered column indices. User selection changes are stored and
 * raised through ColumnsSelected, while two guard flags keep selection changes made from code from
 * being reported.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui.DynamicWizard;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    internal class SourceWorker : BaseWorker
    {
        private DynamicImportHandler _DataHandler;
        /// <summary>
        /// True while a preview is being rebound, so the selection changes that rebinding causes
        /// are not reported as a user choice.
        /// </summary>
        private bool _InitializingPreview;
        /// <summary>
        /// True while the selection is set from code or being reported, so re-entering
        /// SelectionChanged calls are dropped.
        /// </summary>
        private bool _ChangingColumns;
        private System.ComponentModel.IContainer components;
        private MyDataGridView dataGridView1;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// Last known selection as grid column indices. It may hold indices beyond the current
        /// column count, and those are applied once a preview has that many columns.
        /// </summary>
        private int[] _SelectedColumns;
        public event MultipleColumnsSelectedEventHandler ColumnsSelected;

        /// <summary>
        /// Styles the grid borderless and white, and turns the top-left header cell into a
        /// select-all link whose clicks MyDataGridView handles.
        /// </summary>
        public SourceWorker()
        {
            InitializeComponent();
            this.dataGridView1.BorderStyle = BorderStyle.None;
            this.dataGridView1.CellBorderStyle = DataGridViewCellBorderStyle.None;
            this.dataGridView1.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            this.dataGridView1.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            this.dataGridView1.EnableHeadersVisualStyles = false;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.ColumnHeadersDefaultCellStyle.Padding = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.dataGridView1.ColumnHeadersDefaultCellStyle.BackColor = System.Drawing.Color.White;
            this.dataGridView1.ColumnHeadersDefaultCellStyle.Font = new System.Drawing.Font(this.dataGridView1.ColumnHeadersDefaultCellStyle.Font, System.Drawing.FontStyle.Bold);
            this.dataGridView1.RowHeadersDefaultCellStyle.BackColor = System.Drawing.Color.White;
            this.dataGridView1.TopLeftHeaderCell.Style.Font = new System.Drawing.Font(this.dataGridView1.ColumnHeadersDefaultCellStyle.Font, System.Drawing.FontStyle.Underline);
            this.dataGridView1.TopLeftHeaderCell.Style.ForeColor = System.Drawing.SystemColors.Highlight;
            this.dataGridView1.TopLeftHeaderCell.Value = GuiManager.StringTable.Get("SelectAllLink");
            this.dataGridView1.TopLeftHeaderCell.ToolTipText = GuiManager.StringTable.Get("SelectAllTooltip");
            this.dataGridView1.TopLeftHeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.dataGridView1.BackgroundColor = System.Drawing.Color.White;
        }

        /// <summary>
        /// Detaches from the importer's event whether or not disposing is true, so the importer
        /// stops calling into this control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_DataHandler != null)
            {
                _DataHandler.DataImporter.SourcePreviewChanged -= Handle_DataImporter_SourcePreviewChanged;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public void Initialize(DynamicImportHandler dataHandler)
        {
            // Detaching first means a repeat call, even with the same handler, leaves exactly one
            // subscription on the current importer.
            if (_DataHandler != null)
            {
                _DataHandler.DataImporter.SourcePreviewChanged -= Handle_DataImporter_SourcePreviewChanged;
            }

            _DataHandler = dataHandler;
            _DataHandler.DataImporter.SourcePreviewChanged += Handle_DataImporter_SourcePreviewChanged;
        }

        /// <summary>
        /// The guard flag stops SelectionChanged from echoing these indices back through
        /// ColumnsSelected. Example: [0, 5] on a three-column grid selects only column 0, yet 5 is
        /// kept and gets selected after a rebind brings six or more columns.
        /// </summary>
        public void SetSelectedColumns(int[] columnIndices)
        {
            _SelectedColumns = columnIndices;
            _ChangingColumns = true;
            dataGridView1.ClearSelection();
            for (int i = 0; i < columnIndices.Length; i++)
            {
                int j = columnIndices[i];
                if (j < dataGridView1.ColumnCount)
                    dataGridView1.Columns[j].Selected = true;
            }
            _ChangingColumns = false;
        }

        private void Handle_DataImporter_SourcePreviewChanged(object sender, EventArgs e)
        {
            _InitializingPreview = true;
            int offset = dataGridView1.HorizontalScrollingOffset;
            int firstDisplayedRow = -1;
            int firstDisplayedColumn = -1;

            if (dataGridView1.FirstDisplayedCell != null)
            {
                firstDisplayedRow = dataGridView1.FirstDisplayedCell.RowIndex;
                firstDisplayedColumn = dataGridView1.FirstDisplayedCell.ColumnIndex;
            }

            bool dataTableAlreadyExisted = false;

            // Header selection is switched off while the grid is rebound (the old columns deselected
            // first), and the columns are made not sortable before it is switched back on at the end.
            dataGridView1.ClearSelection();
            // Cell selection lets binding create columns that are still sortable; column-header
            // selection mode does not accept sortable columns.
            dataGridView1.SelectionMode = DataGridViewSelectionMode.CellSelect;
            dataGridView1.SuspendLayout();
            dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            dataGridView1.ColumnHeadersVisible = false;
            if (_DataHandler.Source == null)
            {
                dataGridView1.DataSource = null;
            }
            else
            {
                // Only a text source gets clickable column selection and the select-all link.
                // Other sources get a blank top-left cell, and the ClickingActivated setter clears
                // any selection.
                if (_DataHandler.Source is Api.Import.TextDataSource)
                {
                    dataGridView1.ClickingActivated = true;
                    dataGridView1.TopLeftHeaderCell.Value = GuiManager.StringTable.Get("SelectAllLink");
                    dataGridView1.TopLeftHeaderCell.ToolTipText = GuiManager.StringTable.Get("SelectAllTooltip");
                }
                else
                {
                    dataGridView1.ClickingActivated = false;
                    dataGridView1.TopLeftHeaderCell.Value = "";
                    dataGridView1.TopLeftHeaderCell.ToolTipText = "";
                }

                // A table name equal to the bound table's counts as the same data, so the old
                // scroll position is kept; the bound source is cast as a DataTable.
                if ((dataGridView1.DataSource != null) && ((DataTable)dataGridView1.DataSource).TableName.Equals(_DataHandler.SourcePreview.Tables[0].TableName))
                {
                    dataTableAlreadyExisted = true;
                }

                // Unbinding first makes the grid generate its columns anew from the new table.
                dataGridView1.DataSource = null;
                dataGridView1.DataSource = _DataHandler.SourcePreview.Tables[0];

                for (int i = 0; i < _DataHandler.SourcePreview.Tables[0].Columns.Count; i++)
                {
                    // Schema entries are read by the same index as the table columns; any type
                    // other than Text is right-aligned, header included.
                    if (_DataHandler.Source.Schema[i].Type != ColumnType.Text)
                    {
                        dataGridView1.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                        dataGridView1.Columns[i].HeaderCell.Style.Alignment = DataGridViewContentAlignment.TopRight;
                    }
                    else
                    {
                        dataGridView1.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                        dataGridView1.Columns[i].HeaderCell.Style.Alignment = DataGridViewContentAlignment.TopLeft;
                    }
                }

                // Any exception while restoring the view is caught and dropped, so the rebind
                // still finishes.
                try
                {
                    if (dataTableAlreadyExisted)
                    {
                        // Both indices stay -1 when nothing was displayed, and the row must still
                        // exist; for example, row 40 is skipped when the new table has 30 rows.
                        if ((firstDisplayedRow > -1) && (firstDisplayedRow < dataGridView1.RowCount) && (firstDisplayedColumn < dataGridView1.ColumnCount))
                        {
                            dataGridView1.FirstDisplayedCell = dataGridView1[firstDisplayedColumn, firstDisplayedRow];
                        }

                        dataGridView1.HorizontalScrollingOffset = offset;
                    }
                }
                catch
                {
                }

                foreach (DataGridViewColumn dataGridViewColumn in dataGridView1.Columns)
                {
                    dataGridViewColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
                }
            }

            dataGridView1.ColumnHeadersVisible = true;
            dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
            // Set only after the sort modes are cleared, since this mode does not accept sortable
            // columns.
            dataGridView1.SelectionMode = DataGridViewSelectionMode.ColumnHeaderSelect;
            dataGridView1.ResumeLayout();

            // Reapplied while _InitializingPreview is still true, so restoring the selection
            // raises no ColumnsSelected.
            if (_SelectedColumns != null)
            {
                foreach (int columnIndex in _SelectedColumns)
                {
                    if (columnIndex < dataGridView1.ColumnCount)
                        dataGridView1.Columns[columnIndex].Selected = true;
                }
            }

            // Clearing the current cell leaves no focus cell highlighted after the rebind.
            dataGridView1.CurrentCell = null;
            _InitializingPreview = false;
        }

        private void FireColumnsSelected(int[] columnIds)
        {
            if (ColumnsSelected != null)
            {
                ColumnsSelected(this, columnIds);
            }
        }

        /// <summary>
        /// Collects the grid's selected column indices, stores them and reports them. Two separate
        /// arrays are made, so a subscriber changing its copy leaves _SelectedColumns untouched.
        /// </summary>
        private void dataGridView1_SelectionChanged(object sender, EventArgs e)
        {
            if (_ChangingColumns || _InitializingPreview)
            {
                return;
            }
            _ChangingColumns = true;

            List<int> indices = new List<int>();
            foreach (DataGridViewColumn column in dataGridView1.SelectedColumns)
            {
                indices.Add(column.Index);
            }

            _SelectedColumns = indices.ToArray();
            FireColumnsSelected(indices.ToArray());

            _ChangingColumns = false;
        }

        /// <summary>
        /// Indices are grid column positions, which match the columns of the preview's first table.
        /// </summary>
        public delegate void MultipleColumnsSelectedEventHandler(object sender, int[] indices);

        /// <summary>
        /// Designer layout. SelectionChanged is wired here, and the grid starts in column-header
        /// selection.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SourceWorker));
            this.dataGridView1 = new MyDataGridView();
            this.label3 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToResizeRows = false;
            resources.ApplyResources(this.dataGridView1, "dataGridView1");
            this.dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
            this.dataGridView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dataGridView1.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.SelectionMode = DataGridViewSelectionMode.ColumnHeaderSelect;
            this.dataGridView1.SelectionChanged += dataGridView1_SelectionChanged;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // SourceWorker
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.label3);
            this.Name = "SourceWorker";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
