namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer
{
    internal partial class DataTransferCorrectErrors
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label lblManualChange;
        private System.Windows.Forms.Button btnRetry;
        private System.Windows.Forms.Label lblMatchErrors;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnPrev;
        private System.Windows.Forms.Button btnNearest;
        private System.Windows.Forms.Label lblFormatErrors;
        private System.Windows.Forms.Button btnFormatZero;
        private System.Windows.Forms.Button btnFormatEmpty;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnIgnoreAll;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        TransferHandler _TransferHandler;
        bool _EventAdded;
        SymeLor.GeoMarketing.Gui.DynamicWizard.BaseWorker _MyWorker;
        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            
            if ((_TransferHandler != null) && (_TransferHandler.DataImporter != null))
            {
                _TransferHandler.DataImporter.ResultReady -= new System.EventHandler(DataImporter_ResultReady);
            }
            if (_EventAdded)
            {
                if (MyWorkerControl != null)
                {
                    ((TransferErrorWorker)MyWorkerControl).SelectionChanged -= new TransferErrorWorker.SelectionChangedEventHandler(this.ErrorWorker_SelectionChanged);
                }
            }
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataTransferCorrectErrors));
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.lblManualChange = new System.Windows.Forms.Label();
            this.btnRetry = new System.Windows.Forms.Button();
            this.btnIgnoreAll = new System.Windows.Forms.Button();
            this.lblMatchErrors = new System.Windows.Forms.Label();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnPrev = new System.Windows.Forms.Button();
            this.btnNearest = new System.Windows.Forms.Button();
            this.lblFormatErrors = new System.Windows.Forms.Label();
            this.btnFormatZero = new System.Windows.Forms.Button();
            this.btnFormatEmpty = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.BackColor = System.Drawing.Color.White;
            this.flowLayoutPanel1.Controls.Add(this.lblManualChange);
            this.flowLayoutPanel1.Controls.Add(this.btnRetry);
            this.flowLayoutPanel1.Controls.Add(this.btnIgnoreAll);
            this.flowLayoutPanel1.Controls.Add(this.lblMatchErrors);
            this.flowLayoutPanel1.Controls.Add(this.btnNext);
            this.flowLayoutPanel1.Controls.Add(this.btnPrev);
            this.flowLayoutPanel1.Controls.Add(this.btnNearest);
            this.flowLayoutPanel1.Controls.Add(this.lblFormatErrors);
            this.flowLayoutPanel1.Controls.Add(this.btnFormatZero);
            this.flowLayoutPanel1.Controls.Add(this.btnFormatEmpty);
            this.flowLayoutPanel1.Controls.Add(this.label1);
            this.flowLayoutPanel1.Controls.Add(this.btnSave);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.SizeChanged += new System.EventHandler(this.flowLayoutPanel1_SizeChanged);
            // 
            // lblManualChange
            // 
            resources.ApplyResources(this.lblManualChange, "lblManualChange");
            this.flowLayoutPanel1.SetFlowBreak(this.lblManualChange, true);
            this.lblManualChange.Name = "lblManualChange";
            // 
            // btnRetry
            // 
            resources.ApplyResources(this.btnRetry, "btnRetry");
            this.flowLayoutPanel1.SetFlowBreak(this.btnRetry, true);
            this.btnRetry.Name = "btnRetry";
            this.btnRetry.UseVisualStyleBackColor = true;
            this.btnRetry.Click += new System.EventHandler(this.btnRetry_Click);
            // 
            // btnIgnoreAll
            // 
            resources.ApplyResources(this.btnIgnoreAll, "btnIgnoreAll");
            this.flowLayoutPanel1.SetFlowBreak(this.btnIgnoreAll, true);
            this.btnIgnoreAll.Name = "btnIgnoreAll";
            this.btnIgnoreAll.UseVisualStyleBackColor = true;
            this.btnIgnoreAll.Click += new System.EventHandler(this.btnIgnoreAll_Click);
            // 
            // lblMatchErrors
            // 
            resources.ApplyResources(this.lblMatchErrors, "lblMatchErrors");
            this.flowLayoutPanel1.SetFlowBreak(this.lblMatchErrors, true);
            this.lblMatchErrors.Name = "lblMatchErrors";
            // 
            // btnNext
            // 
            resources.ApplyResources(this.btnNext, "btnNext");
            this.flowLayoutPanel1.SetFlowBreak(this.btnNext, true);
            this.btnNext.Name = "btnNext";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnPrev
            // 
            resources.ApplyResources(this.btnPrev, "btnPrev");
            this.flowLayoutPanel1.SetFlowBreak(this.btnPrev, true);
            this.btnPrev.Name = "btnPrev";
            this.btnPrev.UseVisualStyleBackColor = true;
            this.btnPrev.Click += new System.EventHandler(this.btnPrev_Click);
            // 
            // btnNearest
            // 
            resources.ApplyResources(this.btnNearest, "btnNearest");
            this.flowLayoutPanel1.SetFlowBreak(this.btnNearest, true);
            this.btnNearest.Name = "btnNearest";
            this.btnNearest.UseVisualStyleBackColor = true;
            this.btnNearest.Click += new System.EventHandler(this.btnNearest_Click);
            // 
            // lblFormatErrors
            // 
            resources.ApplyResources(this.lblFormatErrors, "lblFormatErrors");
            this.flowLayoutPanel1.SetFlowBreak(this.lblFormatErrors, true);
            this.lblFormatErrors.Name = "lblFormatErrors";
            // 
            // btnFormatZero
            // 
            resources.ApplyResources(this.btnFormatZero, "btnFormatZero");
            this.flowLayoutPanel1.SetFlowBreak(this.btnFormatZero, true);
            this.btnFormatZero.Name = "btnFormatZero";
            this.btnFormatZero.UseVisualStyleBackColor = true;
            this.btnFormatZero.Click += new System.EventHandler(this.btnFormatZero_Click);
            // 
            // btnFormatEmpty
            // 
            resources.ApplyResources(this.btnFormatEmpty, "btnFormatEmpty");
            this.flowLayoutPanel1.SetFlowBreak(this.btnFormatEmpty, true);
            this.btnFormatEmpty.Name = "btnFormatEmpty";
            this.btnFormatEmpty.UseVisualStyleBackColor = true;
            this.btnFormatEmpty.Click += new System.EventHandler(this.btnFormatEmpty_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // btnSave
            // 
            resources.ApplyResources(this.btnSave, "btnSave");
            this.flowLayoutPanel1.SetFlowBreak(this.btnSave, true);
            this.btnSave.Name = "btnSave";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "imp";
            resources.ApplyResources(this.saveFileDialog1, "saveFileDialog1");
            // 
            // DataTransferCorrectErrors
            // 
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "DataTransferCorrectErrors";
            resources.ApplyResources(this, "$this");
            this.StepDescription = "Wählen Sie die Datensätze aus, die Sie korrigieren wollen, und ändern sie die fehl" +
                "erhaften Werte.";
            this.StepTitle = "Was soll mit den fehlerhaften Datensätzen passieren?";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.DynamicWizard.ShowStepEventHandler(this.CorrectErrors_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.CorrectErrors_ValidateStep);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
