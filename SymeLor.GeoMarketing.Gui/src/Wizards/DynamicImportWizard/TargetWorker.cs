/*
 * Shows the first table of the target layer preview in a read-only grid with no column picking.
 * Initialize hooks the importer's TargetPreviewChanged event, and each firing rebinds the grid and
 * turns off sorting. When the target layer is locally open, each firing also formats non-string
 * columns as right-aligned numbers. Hiding the page switches column auto-sizing off until the page
 * is shown again.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using SymeLor.GeoMarketing.Gui.DynamicWizard;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    internal class TargetWorker : BaseWorker
    {
        private DynamicImportHandler _DataHandler;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Label label3;

        /// <summary>
        /// Same borderless white styling as the source page, without the select-all cell.
        /// </summary>
        public TargetWorker()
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
            this.dataGridView1.BackgroundColor = System.Drawing.Color.White;
        }

        /// <summary>
        /// Detaches from the importer's event whether or not disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_DataHandler != null)
            {
                _DataHandler.DataImporter.TargetPreviewChanged -= Handle_DataImporter_TargetPreviewChanged;
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public void Initialize(DynamicImportHandler dataHandler)
        {
            // Detaching first leaves one subscription even if Initialize runs again with the same
            // handler.
            if (_DataHandler != null)
            {
                _DataHandler.DataImporter.TargetPreviewChanged -= Handle_DataImporter_TargetPreviewChanged;
            }
            _DataHandler = dataHandler;
            _DataHandler.DataImporter.TargetPreviewChanged += Handle_DataImporter_TargetPreviewChanged;
        }

        private void Handle_DataImporter_TargetPreviewChanged(object sender, EventArgs e)
        {
            // The finally block resumes layout and clears the current cell even if binding throws.
            try
            {
                dataGridView1.SuspendLayout();
                dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
                dataGridView1.ColumnHeadersVisible = false;
                // Unbinding before switching to cell selection lets the grid regenerate its
                // columns from the new table; those columns start out sortable.
                dataGridView1.DataSource = null;
                dataGridView1.SelectionMode = DataGridViewSelectionMode.CellSelect;
                // A null preview unbinds the grid, leaving it empty.
                dataGridView1.DataSource = _DataHandler.TargetLayerPreview == null ? null : _DataHandler.TargetLayerPreview.Tables[0];

                foreach (DataGridViewColumn column in dataGridView1.Columns)
                {
                    column.SortMode = DataGridViewColumnSortMode.NotSortable;
                    // Without a locally open target layer, columns keep the grid's default style.
                    if (_DataHandler.TargetLayer != null && _DataHandler.TargetLayer.IsLocalOpen)
                    {
                        // Each numeric column gets a copy of the current culture's number format;
                        // under en-US, "N" shows 1234.5 as 1,234.50.
                        NumberFormatInfo numberFormatInfo = (NumberFormatInfo)NumberFormatInfo.CurrentInfo.Clone();
                        if (column.ValueType != typeof(System.String))
                        {
                            column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            column.DefaultCellStyle.FormatProvider = numberFormatInfo;
                            column.DefaultCellStyle.Format = "N";
                        }
                        else
                        {
                            column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                        }
                    }
                }
                dataGridView1.ColumnHeadersVisible = true;
                dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
                // Set only after every column is NotSortable, which column-header selection
                // requires.
                dataGridView1.SelectionMode = DataGridViewSelectionMode.ColumnHeaderSelect;
            }
            finally
            {
                dataGridView1.ResumeLayout();
                dataGridView1.CurrentCell = null;
            }
        }

        /// <summary>
        /// While the page is hidden, the grid is hidden and stops sizing columns to the displayed
        /// cells; showing the page restores both.
        /// </summary>
        private void TargetWorker_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
                dataGridView1.Visible = true;
            }
            else
            {
                dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
                dataGridView1.Visible = false;
            }
        }

        /// <summary>
        /// Designer layout. The grid starts in full-column selection, which the preview handler
        /// replaces with column-header selection.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TargetWorker));
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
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
            this.dataGridView1.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.SelectionMode = DataGridViewSelectionMode.FullColumnSelect;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // TargetWorker
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.label3);
            this.Name = "TargetWorker";
            this.VisibleChanged += new System.EventHandler(this.TargetWorker_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
