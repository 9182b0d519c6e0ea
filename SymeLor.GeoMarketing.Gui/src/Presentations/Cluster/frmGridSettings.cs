/*
 * Builds a dialog that hosts a grid-settings control above two buttons, relabels the buttons from
 * the string table once the designer layout exists, and frees its designer components when
 * disposed.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Presentations.Cluster
{
    /// <summary>
    /// Modal OK/Cancel dialog around a GridSettingsControl; the caller reads the values through the
    /// GridSettingsControl property after the dialog closes.
    /// </summary>
    internal class frmGridSettings : SymeLor.GeoMarketing.Shared.DefaultModalFormBase
    {
        private System.ComponentModel.IContainer components;
        private Button btnOk;
        private Button btnCancel;
        private GridSettingsControl gridSettingsControl1;
        #region --- Constructors ---

        public frmGridSettings()
        {
            InitializeComponent();
            base.HelpTopic = "3D-Gitternetz.htm";
            // Called after InitializeComponent because it writes to the buttons that call creates;
            // before it, btnOk and btnCancel are still null.
            this.initStrings();
        }

        #endregion

        #region --- Public ---

        public GridSettingsControl GridSettingsControl
        {
            // Returns the hosted control itself rather than a copy of its values.
            get { return gridSettingsControl1; }
        }
        #endregion

        #region --- Private ---

        private void initStrings()
        {
            // Without the GuiManager (design time) the designer texts stay on the buttons.
            if (GuiManager.Instance != null)
            {
                btnOk.Text = GuiStrings.ButtonText_OK;
                btnCancel.Text = GuiStrings.ButtonText_Cancel;
            }
        }

        #endregion

        #region --- Dispose ---

        protected override void Dispose(bool disposing)
        {
            // The null check lets Dispose run even when no designer components were created.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Runs last so the base form releases its own resources after the components above.
            base.Dispose(disposing);
        }

        #endregion

        #region --- InitializeComponent ---

        /// <summary>
        /// AcceptButton and CancelButton bind Enter and Esc to the buttons, whose DialogResult
        /// values close the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGridSettings));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.gridSettingsControl1 = new SymeLor.GeoMarketing.Gui.Presentations.GridSettingsControl();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // gridSettingsControl1
            // 
            resources.ApplyResources(this.gridSettingsControl1, "gridSettingsControl1");
            this.gridSettingsControl1.Name = "gridSettingsControl1";
            // 
            // frmGridSettings
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.gridSettingsControl1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "frmGridSettings";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
