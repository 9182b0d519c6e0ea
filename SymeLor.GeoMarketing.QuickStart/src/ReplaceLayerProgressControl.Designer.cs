namespace SymeLor.GeoMarketing.QuickStart
{
    partial class ReplaceLayerProgressControl
    {
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReplaceLayerProgressControl));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.pnlSaveLayouts = new System.Windows.Forms.Panel();
            this.pnlSaveLayoutsOkImage = new System.Windows.Forms.Panel();
            this.lblSaveLAyouts = new System.Windows.Forms.Label();
            this.pnlUpdateRelations = new System.Windows.Forms.Panel();
            this.pnlUpdateRelationsOkImage = new System.Windows.Forms.Panel();
            this.lblUpdateRelations = new System.Windows.Forms.Label();
            this.lblProgress = new System.Windows.Forms.Label();
            this.pnlCurrentJobImage = new System.Windows.Forms.Panel();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.pnlReplaceMapLayers = new System.Windows.Forms.Panel();
            this.pnlReplaceMapLayersOkImage = new System.Windows.Forms.Panel();
            this.lblReplaceMapLayers = new System.Windows.Forms.Label();
            this.pnlUpdateLayer = new System.Windows.Forms.Panel();
            this.pnlUpdateLayerOkImage = new System.Windows.Forms.Panel();
            this.lblUpdateLayer = new System.Windows.Forms.Label();
            this.pnlBackup = new System.Windows.Forms.Panel();
            this.pnlBackupOkImage = new System.Windows.Forms.Panel();
            this.lblBackup = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.pnlSaveLayouts.SuspendLayout();
            this.pnlUpdateRelations.SuspendLayout();
            this.pnlReplaceMapLayers.SuspendLayout();
            this.pnlUpdateLayer.SuspendLayout();
            this.pnlBackup.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.pnlSaveLayouts);
            this.groupBox1.Controls.Add(this.pnlUpdateRelations);
            this.groupBox1.Controls.Add(this.lblProgress);
            this.groupBox1.Controls.Add(this.pnlCurrentJobImage);
            this.groupBox1.Controls.Add(this.progressBar1);
            this.groupBox1.Controls.Add(this.pnlReplaceMapLayers);
            this.groupBox1.Controls.Add(this.pnlUpdateLayer);
            this.groupBox1.Controls.Add(this.pnlBackup);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // pnlSaveLayouts
            // 
            this.pnlSaveLayouts.Controls.Add(this.pnlSaveLayoutsOkImage);
            this.pnlSaveLayouts.Controls.Add(this.lblSaveLAyouts);
            resources.ApplyResources(this.pnlSaveLayouts, "pnlSaveLayouts");
            this.pnlSaveLayouts.Name = "pnlSaveLayouts";
            // 
            // pnlSaveLayoutsOkImage
            // 
            resources.ApplyResources(this.pnlSaveLayoutsOkImage, "pnlSaveLayoutsOkImage");
            this.pnlSaveLayoutsOkImage.Name = "pnlSaveLayoutsOkImage";
            // 
            // lblSaveLAyouts
            // 
            resources.ApplyResources(this.lblSaveLAyouts, "lblSaveLAyouts");
            this.lblSaveLAyouts.Name = "lblSaveLAyouts";
            // 
            // pnlUpdateRelations
            // 
            this.pnlUpdateRelations.Controls.Add(this.pnlUpdateRelationsOkImage);
            this.pnlUpdateRelations.Controls.Add(this.lblUpdateRelations);
            resources.ApplyResources(this.pnlUpdateRelations, "pnlUpdateRelations");
            this.pnlUpdateRelations.Name = "pnlUpdateRelations";
            // 
            // pnlUpdateRelationsOkImage
            // 
            resources.ApplyResources(this.pnlUpdateRelationsOkImage, "pnlUpdateRelationsOkImage");
            this.pnlUpdateRelationsOkImage.Name = "pnlUpdateRelationsOkImage";
            // 
            // lblUpdateRelations
            // 
            resources.ApplyResources(this.lblUpdateRelations, "lblUpdateRelations");
            this.lblUpdateRelations.Name = "lblUpdateRelations";
            // 
            // lblProgress
            // 
            resources.ApplyResources(this.lblProgress, "lblProgress");
            this.lblProgress.Name = "lblProgress";
            // 
            // pnlCurrentJobImage
            // 
            resources.ApplyResources(this.pnlCurrentJobImage, "pnlCurrentJobImage");
            this.pnlCurrentJobImage.Name = "pnlCurrentJobImage";
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // pnlReplaceMapLayers
            // 
            this.pnlReplaceMapLayers.Controls.Add(this.pnlReplaceMapLayersOkImage);
            this.pnlReplaceMapLayers.Controls.Add(this.lblReplaceMapLayers);
            resources.ApplyResources(this.pnlReplaceMapLayers, "pnlReplaceMapLayers");
            this.pnlReplaceMapLayers.Name = "pnlReplaceMapLayers";
            // 
            // pnlReplaceMapLayersOkImage
            // 
            resources.ApplyResources(this.pnlReplaceMapLayersOkImage, "pnlReplaceMapLayersOkImage");
            this.pnlReplaceMapLayersOkImage.Name = "pnlReplaceMapLayersOkImage";
            // 
            // lblReplaceMapLayers
            // 
            resources.ApplyResources(this.lblReplaceMapLayers, "lblReplaceMapLayers");
            this.lblReplaceMapLayers.Name = "lblReplaceMapLayers";
            // 
            // pnlUpdateLayer
            // 
            this.pnlUpdateLayer.Controls.Add(this.pnlUpdateLayerOkImage);
            this.pnlUpdateLayer.Controls.Add(this.lblUpdateLayer);
            resources.ApplyResources(this.pnlUpdateLayer, "pnlUpdateLayer");
            this.pnlUpdateLayer.Name = "pnlUpdateLayer";
            // 
            // pnlUpdateLayerOkImage
            // 
            resources.ApplyResources(this.pnlUpdateLayerOkImage, "pnlUpdateLayerOkImage");
            this.pnlUpdateLayerOkImage.Name = "pnlUpdateLayerOkImage";
            // 
            // lblUpdateLayer
            // 
            resources.ApplyResources(this.lblUpdateLayer, "lblUpdateLayer");
            this.lblUpdateLayer.Name = "lblUpdateLayer";
            // 
            // pnlBackup
            // 
            this.pnlBackup.Controls.Add(this.pnlBackupOkImage);
            this.pnlBackup.Controls.Add(this.lblBackup);
            resources.ApplyResources(this.pnlBackup, "pnlBackup");
            this.pnlBackup.Name = "pnlBackup";
            // 
            // pnlBackupOkImage
            // 
            resources.ApplyResources(this.pnlBackupOkImage, "pnlBackupOkImage");
            this.pnlBackupOkImage.Name = "pnlBackupOkImage";
            // 
            // lblBackup
            // 
            resources.ApplyResources(this.lblBackup, "lblBackup");
            this.lblBackup.Name = "lblBackup";
            // 
            // ReplaceLayerProgressControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.groupBox1);
            this.Name = "ReplaceLayerProgressControl";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.pnlSaveLayouts.ResumeLayout(false);
            this.pnlSaveLayouts.PerformLayout();
            this.pnlUpdateRelations.ResumeLayout(false);
            this.pnlUpdateRelations.PerformLayout();
            this.pnlReplaceMapLayers.ResumeLayout(false);
            this.pnlReplaceMapLayers.PerformLayout();
            this.pnlUpdateLayer.ResumeLayout(false);
            this.pnlUpdateLayer.PerformLayout();
            this.pnlBackup.ResumeLayout(false);
            this.pnlBackup.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Panel pnlBackup;
        private System.Windows.Forms.Label lblBackup;
        private System.Windows.Forms.Panel pnlBackupOkImage;
        private System.Windows.Forms.Panel pnlReplaceMapLayers;
        private System.Windows.Forms.Panel pnlReplaceMapLayersOkImage;
        private System.Windows.Forms.Label lblReplaceMapLayers;
        private System.Windows.Forms.Panel pnlUpdateLayer;
        private System.Windows.Forms.Panel pnlUpdateLayerOkImage;
        private System.Windows.Forms.Label lblUpdateLayer;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Panel pnlCurrentJobImage;
        private System.Windows.Forms.Label lblProgress;
        private System.Windows.Forms.Panel pnlUpdateRelations;
        private System.Windows.Forms.Panel pnlUpdateRelationsOkImage;
        private System.Windows.Forms.Label lblUpdateRelations;
        private System.Windows.Forms.Panel pnlSaveLayouts;
        private System.Windows.Forms.Label lblSaveLAyouts;
        private System.Windows.Forms.Panel pnlSaveLayoutsOkImage;
    }
}
