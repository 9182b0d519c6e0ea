/*
 * Shows a ColumnSelectorControl in a resizable tool-window dialog with OK and Cancel buttons. Init
 * passes the layer and the preselected columns to the control. After the dialog closes,
 * GetSelectedColumns returns the checked columns in the order the user left them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    class ColumnSelectorForm : Form
    {
        private System.ComponentModel.IContainer components;
        private ColumnSelectorControl columnSelectorControl1;
        private Button btnOk;
        private Button btnCancel;
        private ToolTip toolTip1;

        /// <summary>
        /// Button texts come from GuiStrings and are set after InitializeComponent, so they replace
        /// any text from the resources.
        /// </summary>
        public ColumnSelectorForm()
            : base()
        {
            InitializeComponent();
            btnOk.Text = GuiStrings.ButtonText_OK;
            btnCancel.Text = GuiStrings.ButtonText_Cancel;
            btnOk.Click += handle_btnOk_Click;
            btnCancel.Click += handle_btnCancel_Click;
        }

        public void Init(Layer layer, List<Column> selectedColumns)
        {
            columnSelectorControl1.Init(layer, selectedColumns);
        }

        public List<Column> GetSelectedColumns()
        {
            return columnSelectorControl1.GetCheckedColumns();
        }

        private void handle_btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// When the form is shown modally, setting DialogResult closes it and makes ShowDialog
        /// return OK.
        /// </summary>
        private void handle_btnOk_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnSelectorForm));
            this.columnSelectorControl1 = new ColumnSelectorControl();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.toolTip1 = new ToolTip(this.components);
            this.SuspendLayout();
            // 
            // columnSelectorControl1
            // 
            resources.ApplyResources(this.columnSelectorControl1, "columnSelectorControl1");
            this.columnSelectorControl1.Name = "columnSelectorControl1";
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // ColumnSelectorForm
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.columnSelectorControl1);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.Name = "ColumnSelectorForm";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
        }


    }
}
