namespace SymeLor.GeoMarketing.Gui.Presentations {
    partial class TocControl {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TocControl));
            this.label1 = new System.Windows.Forms.Label();
            this.lbTocItems = new System.Windows.Forms.ListBox();
            this.pnlFormatControlContainer = new System.Windows.Forms.Panel();
            this.ckbAutoNumerate = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // lbTocItems
            // 
            resources.ApplyResources(this.lbTocItems, "lbTocItems");
            this.lbTocItems.FormattingEnabled = true;
            this.lbTocItems.Name = "lbTocItems";
            this.lbTocItems.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            // 
            // pnlFormatControlContainer
            // 
            resources.ApplyResources(this.pnlFormatControlContainer, "pnlFormatControlContainer");
            this.pnlFormatControlContainer.Name = "pnlFormatControlContainer";
            // 
            // ckbAutoNumerate
            // 
            resources.ApplyResources(this.ckbAutoNumerate, "ckbAutoNumerate");
            this.ckbAutoNumerate.Name = "ckbAutoNumerate";
            this.ckbAutoNumerate.UseVisualStyleBackColor = true;
            // 
            // TocControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ckbAutoNumerate);
            this.Controls.Add(this.pnlFormatControlContainer);
            this.Controls.Add(this.lbTocItems);
            this.Controls.Add(this.label1);
            this.MinimumSize = new System.Drawing.Size(265, 500);
            this.Name = "TocControl";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListBox lbTocItems;
        private System.Windows.Forms.Panel pnlFormatControlContainer;
        private System.Windows.Forms.CheckBox ckbAutoNumerate;
    }
}
