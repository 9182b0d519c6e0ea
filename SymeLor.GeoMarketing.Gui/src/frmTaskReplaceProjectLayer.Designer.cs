namespace SymeLor.GeoMarketing.Gui
{
  internal partial class frmTaskReplaceProjectLayer
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTaskReplaceProjectLayer));
      Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
      this.panel1 = new System.Windows.Forms.Panel();
      this.panel2 = new System.Windows.Forms.Panel();
      this.panel3 = new System.Windows.Forms.Panel();
      this.lblDescription = new System.Windows.Forms.Label();
      this.panel4 = new System.Windows.Forms.Panel();
      this.btnNextLayer = new System.Windows.Forms.Button();
      this.grbSeparator = new System.Windows.Forms.GroupBox();
      this.btnClose = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.btnOK = new System.Windows.Forms.Button();
      this.pnlParameters = new System.Windows.Forms.Panel();
      this.grpBoxBackupProject = new System.Windows.Forms.GroupBox();
      this.btnSearchBackupFile = new Infragistics.Win.Misc.UltraButton();
      this.txtBackupFile = new System.Windows.Forms.TextBox();
      this.rbBackup = new System.Windows.Forms.RadioButton();
      this.rbNoBackup = new System.Windows.Forms.RadioButton();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.lbTemplates = new System.Windows.Forms.ListBox();
      this.label2 = new System.Windows.Forms.Label();
      this.cmbProjectLayers = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.panel1.SuspendLayout();
      this.panel2.SuspendLayout();
      this.panel4.SuspendLayout();
      this.pnlParameters.SuspendLayout();
      this.grpBoxBackupProject.SuspendLayout();
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();
      // 
      // panel1
      // 
      resources.ApplyResources(this.panel1, "panel1");
      this.panel1.BackColor = System.Drawing.Color.White;
      this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.panel1.Controls.Add(this.panel2);
      this.panel1.Controls.Add(this.lblDescription);
      this.panel1.Name = "panel1";
      // 
      // panel2
      // 
      resources.ApplyResources(this.panel2, "panel2");
      this.panel2.Controls.Add(this.panel3);
      this.panel2.Name = "panel2";
      // 
      // panel3
      // 
      this.panel3.BackgroundImage = IconResources.update_layer_64;
      resources.ApplyResources(this.panel3, "panel3");
      this.panel3.Name = "panel3";
      // 
      // lblDescription
      // 
      this.lblDescription.BackColor = System.Drawing.Color.White;
      resources.ApplyResources(this.lblDescription, "lblDescription");
      this.lblDescription.Name = "lblDescription";
      // 
      // panel4
      // 
      this.panel4.Controls.Add(this.btnNextLayer);
      this.panel4.Controls.Add(this.grbSeparator);
      this.panel4.Controls.Add(this.btnClose);
      this.panel4.Controls.Add(this.btnCancel);
      this.panel4.Controls.Add(this.btnOK);
      resources.ApplyResources(this.panel4, "panel4");
      this.panel4.Name = "panel4";
      // 
      // btnNextLayer
      // 
      resources.ApplyResources(this.btnNextLayer, "btnNextLayer");
      this.btnNextLayer.Name = "btnNextLayer";
      this.btnNextLayer.UseVisualStyleBackColor = true;
      // 
      // grbSeparator
      // 
      resources.ApplyResources(this.grbSeparator, "grbSeparator");
      this.grbSeparator.Name = "grbSeparator";
      this.grbSeparator.TabStop = false;
      // 
      // btnClose
      // 
      resources.ApplyResources(this.btnClose, "btnClose");
      this.btnClose.Name = "btnClose";
      this.btnClose.UseVisualStyleBackColor = true;
      // 
      // btnCancel
      // 
      resources.ApplyResources(this.btnCancel, "btnCancel");
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // btnOK
      // 
      resources.ApplyResources(this.btnOK, "btnOK");
      this.btnOK.Name = "btnOK";
      this.btnOK.UseVisualStyleBackColor = true;
      // 
      // pnlParameters
      // 
      this.pnlParameters.Controls.Add(this.groupBox1);
      this.pnlParameters.Controls.Add(this.grpBoxBackupProject);
      resources.ApplyResources(this.pnlParameters, "pnlParameters");
      this.pnlParameters.Name = "pnlParameters";
      // 
      // grpBoxBackupProject
      // 
      this.grpBoxBackupProject.Controls.Add(this.btnSearchBackupFile);
      this.grpBoxBackupProject.Controls.Add(this.txtBackupFile);
      this.grpBoxBackupProject.Controls.Add(this.rbBackup);
      this.grpBoxBackupProject.Controls.Add(this.rbNoBackup);
      resources.ApplyResources(this.grpBoxBackupProject, "grpBoxBackupProject");
      this.grpBoxBackupProject.Name = "grpBoxBackupProject";
      this.grpBoxBackupProject.TabStop = false;
      // 
      // btnSearchBackupFile
      // 
      appearance1.Image = IconResources.folder_document_16;
      this.btnSearchBackupFile.Appearance = appearance1;
      this.btnSearchBackupFile.ButtonStyle = (Infragistics.Win.UIElementButtonStyle)12;
      resources.ApplyResources(this.btnSearchBackupFile, "btnSearchBackupFile");
      this.btnSearchBackupFile.Name = "btnSearchBackupFile";
      this.btnSearchBackupFile.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
      // 
      // txtBackupFile
      // 
      resources.ApplyResources(this.txtBackupFile, "txtBackupFile");
      this.txtBackupFile.Name = "txtBackupFile";
      // 
      // rbBackup
      // 
      resources.ApplyResources(this.rbBackup, "rbBackup");
      this.rbBackup.Name = "rbBackup";
      this.rbBackup.TabStop = true;
      this.rbBackup.UseVisualStyleBackColor = true;
      // 
      // rbNoBackup
      // 
      resources.ApplyResources(this.rbNoBackup, "rbNoBackup");
      this.rbNoBackup.Name = "rbNoBackup";
      this.rbNoBackup.TabStop = true;
      this.rbNoBackup.UseVisualStyleBackColor = true;
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.lbTemplates);
      this.groupBox1.Controls.Add(this.label2);
      this.groupBox1.Controls.Add(this.cmbProjectLayers);
      this.groupBox1.Controls.Add(this.label1);
      resources.ApplyResources(this.groupBox1, "groupBox1");
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.TabStop = false;
      // 
      // lbTemplates
      // 
      this.lbTemplates.FormattingEnabled = true;
      resources.ApplyResources(this.lbTemplates, "lbTemplates");
      this.lbTemplates.Name = "lbTemplates";
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // cmbProjectLayers
      // 
      this.cmbProjectLayers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbProjectLayers.FormattingEnabled = true;
      resources.ApplyResources(this.cmbProjectLayers, "cmbProjectLayers");
      this.cmbProjectLayers.Name = "cmbProjectLayers";
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // frmTaskReplaceProjectLayer
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.pnlParameters);
      this.Controls.Add(this.panel4);
      this.Controls.Add(this.panel1);
      this.Name = "frmTaskReplaceProjectLayer";
      this.panel1.ResumeLayout(false);
      this.panel2.ResumeLayout(false);
      this.panel4.ResumeLayout(false);
      this.pnlParameters.ResumeLayout(false);
      this.grpBoxBackupProject.ResumeLayout(false);
      this.grpBoxBackupProject.PerformLayout();
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Label lblDescription;
    private System.Windows.Forms.Panel panel2;
    private System.Windows.Forms.Panel panel4;
    private System.Windows.Forms.GroupBox grbSeparator;
    private System.Windows.Forms.Button btnClose;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.Button btnOK;
    private System.Windows.Forms.Panel pnlParameters;
    private System.Windows.Forms.GroupBox grpBoxBackupProject;
    private Infragistics.Win.Misc.UltraButton btnSearchBackupFile;
    private System.Windows.Forms.TextBox txtBackupFile;
    private System.Windows.Forms.RadioButton rbBackup;
    private System.Windows.Forms.RadioButton rbNoBackup;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.ListBox lbTemplates;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.ComboBox cmbProjectLayers;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button btnNextLayer;
    private System.Windows.Forms.Panel panel3;
  }
}
