namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    partial class DynamicImportWizard
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.DynamicImportWizard));
            this.panel2 = new System.Windows.Forms.Panel();
            this.lbActivity = new System.Windows.Forms.Label();
            this.ultraActivityIndicator1 = new Infragistics.Win.UltraActivityIndicator.UltraActivityIndicator();
            this.trUpdateStats = new System.Windows.Forms.Timer(this.components);
            this.bottomPanel.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            // 
            // bottomPanel
            // 
            this.bottomPanel.Controls.Add(this.panel2);
            this.bottomPanel.Controls.SetChildIndex(this.next, 0);
            this.bottomPanel.Controls.SetChildIndex(this.back, 0);
            this.bottomPanel.Controls.SetChildIndex(this.cancel, 0);
            this.bottomPanel.Controls.SetChildIndex(this.help, 0);
            this.bottomPanel.Controls.SetChildIndex(this.finishNow, 0);
            this.bottomPanel.Controls.SetChildIndex(this.panel2, 0);
            // 
            // panelStep
            // 
            resources.ApplyResources(this.panelStep, "panelStep");
            this.panelStep.BackColor = System.Drawing.Color.White;
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.BackColor = System.Drawing.Color.White;
            this.panel2.Controls.Add(this.lbActivity);
            this.panel2.Controls.Add(this.ultraActivityIndicator1);
            this.panel2.Name = "panel2";
            // 
            // lbActivity
            // 
            resources.ApplyResources(this.lbActivity, "lbActivity");
            this.lbActivity.BackColor = System.Drawing.Color.White;
            this.lbActivity.Name = "lbActivity";
            // 
            // ultraActivityIndicator1
            // 
            resources.ApplyResources(this.ultraActivityIndicator1, "ultraActivityIndicator1");
            this.ultraActivityIndicator1.CausesValidation = true;
            this.ultraActivityIndicator1.Name = "ultraActivityIndicator1";
            this.ultraActivityIndicator1.TabStop = true;
            // 
            // trUpdateStats
            // 
            this.trUpdateStats.Interval = 500;
            this.trUpdateStats.Tick += new System.EventHandler(this.trUpdateStats_Tick);
            // 
            // DynamicImportWizard
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.FinishNowButtonVisible = true;
            this.FirstStepName = "DataSource";
            this.Logo = global::SymeLor.GeoMarketing.Gui.IconResources.inbox_into_64;
            this.Name = "DynamicImportWizard";
            this.LoadSteps += new System.EventHandler(this.DynamicImportWizard_LoadSteps);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DynamicImportWizard_FormClosing);
            this.bottomPanel.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label lbActivity;
        private Infragistics.Win.UltraActivityIndicator.UltraActivityIndicator ultraActivityIndicator1;
        private System.Windows.Forms.Timer trUpdateStats;
    }
}
