using SymeLor.GeoMarketing.Gui.DynamicWizard;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer
{
    internal class DataTransferSourceWorker : BaseWorker
    {
        private TransferHandler _TransferHandler;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.DataGridView dataGridView2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.SplitContainer splitContainer1;

        public DataTransferSourceWorker()
            : base()
        {
            this.InitializeComponent();
            this.dataGridView1.BorderStyle = BorderStyle.None;
            this.dataGridView1.CellBorderStyle = DataGridViewCellBorderStyle.None;

            this.dataGridView1.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            this.dataGridView1.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;

            this.dataGridView1.EnableHeadersVisualStyles = false;
            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView1.ColumnHeadersDefaultCellStyle.Padding = new Padding(0, 3, 0, 3);

            this.dataGridView1.ColumnHeadersDefaultCellStyle.BackColor = Color.White;
            this.dataGridView1.ColumnHeadersDefaultCellStyle.Font =
                new Font(this.dataGridView1.ColumnHeadersDefaultCellStyle.Font, FontStyle.Bold);
            this.dataGridView1.RowHeadersDefaultCellStyle.BackColor = Color.White;
            this.dataGridView1.BackgroundColor = Color.White;

            this.dataGridView2.BorderStyle = BorderStyle.None;
            this.dataGridView2.CellBorderStyle = DataGridViewCellBorderStyle.None;

            this.dataGridView2.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            this.dataGridView2.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;

            this.dataGridView2.EnableHeadersVisualStyles = false;
            dataGridView2.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView2.ColumnHeadersDefaultCellStyle.Padding = new Padding(0, 3, 0, 3);

            this.dataGridView2.ColumnHeadersDefaultCellStyle.BackColor = Color.White;
            this.dataGridView2.ColumnHeadersDefaultCellStyle.Font =
                new Font(this.dataGridView1.ColumnHeadersDefaultCellStyle.Font, FontStyle.Bold);
            this.dataGridView2.RowHeadersDefaultCellStyle.BackColor = Color.White;
            this.dataGridView2.BackgroundColor = Color.White;
        }

        protected override void Dispose(bool disposing)
        {
            if (this._TransferHandler != null)
            {
                this._TransferHandler.DataImporter.SourcePreviewChanged -= this.Handle_DataImporter_SourcePreviewChanged;
                this._TransferHandler.DataImporter.TargetPreviewChanged -= this.Handle_DataImporter_TargetPreviewChanged;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public void Initialize(TransferHandler transferHandler)
        {
            if (this._TransferHandler != null)
            {
                this._TransferHandler.DataImporter.SourcePreviewChanged -= this.Handle_DataImporter_SourcePreviewChanged;
                this._TransferHandler.DataImporter.TargetPreviewChanged -= this.Handle_DataImporter_TargetPreviewChanged;
            }

            this._TransferHandler = transferHandler;
            this._TransferHandler.DataImporter.SourcePreviewChanged += this.Handle_DataImporter_SourcePreviewChanged;
            this._TransferHandler.DataImporter.TargetPreviewChanged += this.Handle_DataImporter_TargetPreviewChanged;
        }

        private void Handle_DataImporter_TargetPreviewChanged(object sender, EventArgs e)
        {
            this.dataGridView2.SuspendLayout();
            try
            {
                this.dataGridView2.DataSource = null;
                this.dataGridView2.SelectionMode = DataGridViewSelectionMode.CellSelect;

                if (this._TransferHandler.TargetLayer != null)
                {
                    this.dataGridView2.ColumnHeadersVisible = false;
                    this.dataGridView2.DataSource = this._TransferHandler.TargetLayerPreview.Tables[0];
                    foreach (DataGridViewColumn column in this.dataGridView2.Columns)
                    {
                        column.SortMode = DataGridViewColumnSortMode.NotSortable;
                    }
                    this.dataGridView2.SelectionMode = DataGridViewSelectionMode.ColumnHeaderSelect;
                    this.dataGridView2.ColumnHeadersVisible = true;
                    this.dataGridView2.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
                }

            }
            finally
            {
                this.dataGridView2.ResumeLayout();
            }
        }

        private void Handle_DataImporter_SourcePreviewChanged(object sender, EventArgs e)
        {
            try
            {
                this.dataGridView1.SuspendLayout();
                this.dataGridView1.DataSource = null;
                this.dataGridView1.SelectionMode = DataGridViewSelectionMode.CellSelect;

                if (this._TransferHandler.Source != null)
                {
                    this.dataGridView1.ColumnHeadersVisible = false;
                    this.dataGridView1.DataSource = this._TransferHandler.SourcePreview.Tables[0];
                    foreach (DataGridViewColumn column in this.dataGridView1.Columns)
                    {
                        column.SortMode = DataGridViewColumnSortMode.NotSortable;
                    }
                    this.dataGridView1.ColumnHeadersVisible = true;
                    this.dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
                    this.dataGridView1.SelectionMode = DataGridViewSelectionMode.ColumnHeaderSelect;
                }

            }
            finally
            {
                this.dataGridView1.ResumeLayout();
            }
        }

        private void splitContainer1_Resize(object sender, EventArgs e)
        {
            this.splitContainer1.SplitterDistance = this.splitContainer1.Height / 2;
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataTransferSourceWorker));
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.label3 = new System.Windows.Forms.Label();
            this.dataGridView2 = new System.Windows.Forms.DataGridView();
            this.label1 = new System.Windows.Forms.Label();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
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
            // dataGridView2
            // 
            this.dataGridView2.AllowUserToAddRows = false;
            this.dataGridView2.AllowUserToDeleteRows = false;
            this.dataGridView2.AllowUserToResizeRows = false;
            resources.ApplyResources(this.dataGridView2, "dataGridView2");
            this.dataGridView2.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.DisplayedCells;
            this.dataGridView2.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
            this.dataGridView2.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView2.Name = "dataGridView2";
            this.dataGridView2.ReadOnly = true;
            this.dataGridView2.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullColumnSelect;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.label3);
            this.splitContainer1.Panel1.Controls.Add(this.dataGridView1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.label1);
            this.splitContainer1.Panel2.Controls.Add(this.dataGridView2);
            this.splitContainer1.Resize += new System.EventHandler(this.splitContainer1_Resize);
            // 
            // DataTransferSourceWorker
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.splitContainer1);
            this.Name = "DataTransferSourceWorker";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView2)).EndInit();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
