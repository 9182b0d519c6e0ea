/*
 * Modal dialog for choosing label columns. The caller sets AvailableColumns and, if needed,
 * LabelColumnKeys, shows the dialog and reads LabelColumnKeys back afterwards. Both properties
 * pass straight through to the embedded column chooser, and the two buttons only set DialogResult.
 */
using System;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    internal class frmLabelColumns : SymeLor.GeoMarketing.Shared.DefaultModalFormBase
    {
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ToolTip toolTip1;
        private ChooseLabelColumnsControl chooseLabelColumnsControl1;
        private System.ComponentModel.IContainer components;

        public frmLabelColumns()
        {
            this.InitializeComponent();

            this.InitStrings();

            this.HelpTopic = "beschriftung.htm";

            this.btnOK.Click += new EventHandler(btnOK_Click);
            this.btnCancel.Click += new EventHandler(btnCancel_Click);
        }

        /// <summary>
        /// Write-only; the list is held by the chooser.
        /// </summary>
        public SymeLor.GeoMarketing.Api.Column[] AvailableColumns
        {
            set
            {
                this.chooseLabelColumnsControl1.AvailableColumns = value;
            }
        }

        /// <summary>
        /// Returns the chooser's current selection no matter which button closed the dialog.
        /// </summary>
        public string[] LabelColumnKeys
        {
            get
            {
                return this.chooseLabelColumnsControl1.SelectedColumnKeys;
            }
            set
            {
                this.chooseLabelColumnsControl1.SelectedColumnKeys = value;
            }
        }

        /// <summary>
        /// Button captions come from the string table at run time and replace any text applied from
        /// resources in InitializeComponent.
        /// </summary>
        private void InitStrings()
        {
            this.btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
            this.btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
        }

        /// <summary>
        /// This button is also the AcceptButton, so Enter raises this click too. Setting
        /// DialogResult closes the modal form.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// The designer already gives btnCancel the Cancel result, so this handler sets the same
        /// value again.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                // components owns the tooltip, so disposing components also releases the tooltip.
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLabelColumns));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.chooseLabelColumnsControl1 = new SymeLor.GeoMarketing.Gui.ChooseLabelColumnsControl();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            // 
            // chooseLabelColumnsControl1
            // 
            resources.ApplyResources(this.chooseLabelColumnsControl1, "chooseLabelColumnsControl1");
            this.chooseLabelColumnsControl1.Name = "chooseLabelColumnsControl1";
            this.chooseLabelColumnsControl1.SelectedColumnKeys = null;
            // 
            // frmLabelColumns
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.chooseLabelColumnsControl1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Name = "frmLabelColumns";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
