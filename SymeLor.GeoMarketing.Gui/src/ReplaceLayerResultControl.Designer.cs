namespace SymeLor.GeoMarketing.Gui
{
    partial class ReplaceLayerResultControl
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReplaceLayerResultControl));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnCopy = new Infragistics.Win.Misc.UltraButton();
            this.pnlListView = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.rbEqualIdsInSource = new System.Windows.Forms.RadioButton();
            this.rbEmptyTargetObjects = new System.Windows.Forms.RadioButton();
            this.rbUnmatchingSourceObjects = new System.Windows.Forms.RadioButton();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnCopy);
            this.groupBox1.Controls.Add(this.pnlListView);
            this.groupBox1.Controls.Add(this.panel2);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // btnCopy
            // 
            this.btnCopy.ButtonStyle = (Infragistics.Win.UIElementButtonStyle)14;
            resources.ApplyResources(this.btnCopy, "btnCopy");
            this.btnCopy.Name = "btnCopy";
            // 
            // pnlListView
            // 
            resources.ApplyResources(this.pnlListView, "pnlListView");
            this.pnlListView.Name = "pnlListView";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.rbEqualIdsInSource);
            this.panel2.Controls.Add(this.rbEmptyTargetObjects);
            this.panel2.Controls.Add(this.rbUnmatchingSourceObjects);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // rbEqualIdsInSource
            // 
            resources.ApplyResources(this.rbEqualIdsInSource, "rbEqualIdsInSource");
            this.rbEqualIdsInSource.Name = "rbEqualIdsInSource";
            this.rbEqualIdsInSource.UseVisualStyleBackColor = true;
            // 
            // rbEmptyTargetObjects
            // 
            resources.ApplyResources(this.rbEmptyTargetObjects, "rbEmptyTargetObjects");
            this.rbEmptyTargetObjects.Name = "rbEmptyTargetObjects";
            this.rbEmptyTargetObjects.UseVisualStyleBackColor = true;
            // 
            // rbUnmatchingSourceObjects
            // 
            this.rbUnmatchingSourceObjects.Checked = true;
            resources.ApplyResources(this.rbUnmatchingSourceObjects, "rbUnmatchingSourceObjects");
            this.rbUnmatchingSourceObjects.Name = "rbUnmatchingSourceObjects";
            this.rbUnmatchingSourceObjects.TabStop = true;
            this.rbUnmatchingSourceObjects.UseVisualStyleBackColor = true;
            // 
            // ReplaceLayerResultControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.groupBox1);
            this.Name = "ReplaceLayerResultControl";
            this.groupBox1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.RadioButton rbEqualIdsInSource;
        private System.Windows.Forms.RadioButton rbEmptyTargetObjects;
        private System.Windows.Forms.RadioButton rbUnmatchingSourceObjects;
        private System.Windows.Forms.ToolTip toolTip1;
        private Infragistics.Win.Misc.UltraButton btnCopy;
        private System.Windows.Forms.Panel pnlListView;
    }
}
