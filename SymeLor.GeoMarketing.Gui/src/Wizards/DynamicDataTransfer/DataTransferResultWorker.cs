/*
 * Shows the first table of the transfer handler's result preview in a read-only grid. The grid is
 * rebuilt each time the handler's importer raises ResultPreviewChanged. Initialize must run first:
 * it stores the handler and subscribes to that event, and Dispose unsubscribes from whichever
 * handler was stored last. The constructor restyles the designer-built grid with flat borders,
 * white backgrounds and bold, auto-height headers. Any exception while rebinding is caught and
 * shown in a message box.
 */
using SymeLor.GeoMarketing.Gui.DynamicWizard;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data.OleDb;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer
{
    /// <summary>
    /// Shows the result preview grid and refreshes it whenever the importer raises
    /// ResultPreviewChanged.
    /// </summary>
    internal class DataTransferResultWorker : BaseWorker
    {
        /// <summary>
        /// Assigned only by Initialize and null until then, which is why Dispose checks it before
        /// unsubscribing.
        /// </summary>
        private TransferHandler _TransferHandler;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Label label3;

        public DataTransferResultWorker()
            : base()
        {
            // The styling below must follow InitializeComponent, because the grid does not exist
            // before it, and it overrides some designer settings.
            this.InitializeComponent();
            this.dataGridView1.BorderStyle = BorderStyle.None;
            this.dataGridView1.CellBorderStyle = DataGridViewCellBorderStyle.None;

            this.dataGridView1.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            this.dataGridView1.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;

            this.dataGridView1.EnableHeadersVisualStyles = false;
            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView1.ColumnHeadersDefaultCellStyle.Padding = new Padding(0, 3, 0, 3);

            this.dataGridView1.ColumnHeadersDefaultCellStyle.BackColor = Color.White;
            // Builds a new font from the current header font, keeping its family and size and
            // making it bold.
            this.dataGridView1.ColumnHeadersDefaultCellStyle.Font =
                new Font(this.dataGridView1.ColumnHeadersDefaultCellStyle.Font, FontStyle.Bold);
            this.dataGridView1.RowHeadersDefaultCellStyle.BackColor = Color.White;
            this.dataGridView1.BackgroundColor = Color.White;
        }

        /// <summary>
        /// Unsubscribes so the importer stops calling into this control once it is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this._TransferHandler != null)
            {
                this._TransferHandler.DataImporter.ResultPreviewChanged -= this.Handle_DataImporter_ResultPreviewChanged;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Detaches from the previous handler's importer first, so calling this again leaves one
        /// subscription and one refresh per event.
        /// </summary>
        public void Initialize(TransferHandler transferHandler)
        {
            if (this._TransferHandler != null)
            {
                this._TransferHandler.DataImporter.ResultPreviewChanged -= this.Handle_DataImporter_ResultPreviewChanged;
            }

            this._TransferHandler = transferHandler;
            // transferHandler and its DataImporter must be non-null, or this line throws.
            this._TransferHandler.DataImporter.ResultPreviewChanged += this.Handle_DataImporter_ResultPreviewChanged;
        }

        private void Handle_DataImporter_ResultPreviewChanged(object sender, EventArgs e)
        {
            try
            {
                // The grid is rebuilt only while the control is placed on a parent.
                if (this.Parent != null)
                {
                    this.dataGridView1.SuspendLayout();
                    // Headers stay hidden while the old source is dropped and the new table bound.
                    this.dataGridView1.ColumnHeadersVisible = false;
                    this.dataGridView1.DataSource = null;
                    // Cell selection must be set before binding. The generated columns get
                    // automatic sort mode, which the grid rejects under column selection.
                    this.dataGridView1.SelectionMode = DataGridViewSelectionMode.CellSelect;
                    // Only the first table is bound, so ResultPreview must hold at least one
                    // table; otherwise the indexer throws and the catch below reports it.
                    this.dataGridView1.DataSource = this._TransferHandler.ResultPreview.Tables[0];
                    this.dataGridView1.ColumnHeadersVisible = true;
                    // Column widths follow the rows currently in view, so they are recomputed
                    // after each rebinding.
                    this.dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
                    this.dataGridView1.ResumeLayout();
                }
            }
            catch (Exception ex)
            {
                // The failure may come after the headers were hidden and layout was suspended, so
                // both are restored before the message is shown.
                this.dataGridView1.ColumnHeadersVisible = true;
                this.dataGridView1.ResumeLayout();
                MessageBox.Show(this, ex.Message);
            }
        }

        /// <summary>
        /// Designer layout: the grid is read-only, users cannot add, delete or resize rows, and
        /// copying includes header text. The FullColumnSelect mode set here is replaced by
        /// CellSelect at each rebinding.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataTransferResultWorker));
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
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.DisplayedCells;
            this.dataGridView1.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullColumnSelect;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // DataTransferResultWorker
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.label3);
            this.Name = "DataTransferResultWorker";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
