namespace SymeLor.GeoMarketing.QuickStart {
	partial class frmTaskReplaceProjectLayer {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing ) {
			if ( disposing && (components != null) ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( frmTaskReplaceProjectLayer ) );
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			panel1 = new System.Windows.Forms.Panel();
			panel2 = new System.Windows.Forms.Panel();
			lblDescription = new System.Windows.Forms.Label();
			panel4 = new System.Windows.Forms.Panel();
			btnNextLayer = new System.Windows.Forms.Button();
			grbSeparator = new System.Windows.Forms.GroupBox();
			btnClose = new System.Windows.Forms.Button();
			btnCancel = new System.Windows.Forms.Button();
			btnOK = new System.Windows.Forms.Button();
			pnlParameters = new System.Windows.Forms.Panel();
			grpBoxBackupProject = new System.Windows.Forms.GroupBox();
			btnSearchBackupFile = new Infragistics.Win.Misc.UltraButton();
			txtBackupFile = new System.Windows.Forms.TextBox();
			rbBackup = new System.Windows.Forms.RadioButton();
			rbNoBackup = new System.Windows.Forms.RadioButton();
			groupBox1 = new System.Windows.Forms.GroupBox();
			lbTemplates = new System.Windows.Forms.ListBox();
			label2 = new System.Windows.Forms.Label();
			cmbProjectLayers = new System.Windows.Forms.ComboBox();
			label1 = new System.Windows.Forms.Label();
			panel1.SuspendLayout();
			panel4.SuspendLayout();
			pnlParameters.SuspendLayout();
			grpBoxBackupProject.SuspendLayout();
			groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			panel1.BackColor = System.Drawing.Color.White;
			panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			panel1.Controls.Add( panel2 );
			panel1.Controls.Add( lblDescription );
			resources.ApplyResources( panel1, "panel1" );
			panel1.Name = "panel1";
			// 
			// panel2
			// 
			resources.ApplyResources( panel2, "panel2" );
			panel2.Name = "panel2";
			// 
			// lblDescription
			// 
			lblDescription.BackColor = System.Drawing.Color.White;
			resources.ApplyResources( lblDescription, "lblDescription" );
			lblDescription.Name = "lblDescription";
			// 
			// panel4
			// 
			panel4.Controls.Add( btnNextLayer );
			panel4.Controls.Add( grbSeparator );
			panel4.Controls.Add( btnClose );
			panel4.Controls.Add( btnCancel );
			panel4.Controls.Add( btnOK );
			resources.ApplyResources( panel4, "panel4" );
			panel4.Name = "panel4";
			// 
			// btnNextLayer
			// 
			resources.ApplyResources( btnNextLayer, "btnNextLayer" );
			btnNextLayer.Name = "btnNextLayer";
			btnNextLayer.UseVisualStyleBackColor = true;
			// 
			// grbSeparator
			// 
			resources.ApplyResources( grbSeparator, "grbSeparator" );
			grbSeparator.Name = "grbSeparator";
			grbSeparator.TabStop = false;
			// 
			// btnClose
			// 
			resources.ApplyResources( btnClose, "btnClose" );
			btnClose.Name = "btnClose";
			btnClose.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			resources.ApplyResources( btnCancel, "btnCancel" );
			btnCancel.Name = "btnCancel";
			btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnOK
			// 
			resources.ApplyResources( btnOK, "btnOK" );
			btnOK.Name = "btnOK";
			btnOK.UseVisualStyleBackColor = true;
			// 
			// pnlParameters
			// 
			pnlParameters.Controls.Add( grpBoxBackupProject );
			pnlParameters.Controls.Add( groupBox1 );
			resources.ApplyResources( pnlParameters, "pnlParameters" );
			pnlParameters.Name = "pnlParameters";
			// 
			// grpBoxBackupProject
			// 
			grpBoxBackupProject.Controls.Add( btnSearchBackupFile );
			grpBoxBackupProject.Controls.Add( txtBackupFile );
			grpBoxBackupProject.Controls.Add( rbBackup );
			grpBoxBackupProject.Controls.Add( rbNoBackup );
			resources.ApplyResources( grpBoxBackupProject, "grpBoxBackupProject" );
			grpBoxBackupProject.Name = "grpBoxBackupProject";
			grpBoxBackupProject.TabStop = false;
			// 
			// btnSearchBackupFile
			// 
			appearance1.Image = global::SymeLor.GeoMarketing.QuickStart.Properties.Resources.FileOpen;
			resources.ApplyResources( appearance1.FontData, "appearance1.FontData" );
			resources.ApplyResources( appearance1, "appearance1" );
			appearance1.ForceApplyResources = "FontData|";
			btnSearchBackupFile.Appearance = appearance1;
			btnSearchBackupFile.ButtonStyle = Infragistics.Win.UIElementButtonStyle.WindowsVista;
			resources.ApplyResources( btnSearchBackupFile, "btnSearchBackupFile" );
			btnSearchBackupFile.Name = "btnSearchBackupFile";
			btnSearchBackupFile.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
			// 
			// txtBackupFile
			// 
			resources.ApplyResources( txtBackupFile, "txtBackupFile" );
			txtBackupFile.Name = "txtBackupFile";
			// 
			// rbBackup
			// 
			resources.ApplyResources( rbBackup, "rbBackup" );
			rbBackup.Name = "rbBackup";
			rbBackup.TabStop = true;
			rbBackup.UseVisualStyleBackColor = true;
			// 
			// rbNoBackup
			// 
			resources.ApplyResources( rbNoBackup, "rbNoBackup" );
			rbNoBackup.Name = "rbNoBackup";
			rbNoBackup.TabStop = true;
			rbNoBackup.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			groupBox1.Controls.Add( lbTemplates );
			groupBox1.Controls.Add( label2 );
			groupBox1.Controls.Add( cmbProjectLayers );
			groupBox1.Controls.Add( label1 );
			resources.ApplyResources( groupBox1, "groupBox1" );
			groupBox1.Name = "groupBox1";
			groupBox1.TabStop = false;
			// 
			// lbTemplates
			// 
			lbTemplates.FormattingEnabled = true;
			resources.ApplyResources( lbTemplates, "lbTemplates" );
			lbTemplates.Name = "lbTemplates";
			// 
			// label2
			// 
			resources.ApplyResources( label2, "label2" );
			label2.Name = "label2";
			// 
			// cmbProjectLayers
			// 
			cmbProjectLayers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			cmbProjectLayers.FormattingEnabled = true;
			resources.ApplyResources( cmbProjectLayers, "cmbProjectLayers" );
			cmbProjectLayers.Name = "cmbProjectLayers";
			// 
			// label1
			// 
			resources.ApplyResources( label1, "label1" );
			label1.Name = "label1";
			// 
			// frmTaskReplaceProjectLayer
			// 
			resources.ApplyResources( this, "$this" );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add( pnlParameters );
			this.Controls.Add( panel4 );
			this.Controls.Add( panel1 );
			this.Name = "frmTaskReplaceProjectLayer";
			panel1.ResumeLayout( false );
			panel4.ResumeLayout( false );
			pnlParameters.ResumeLayout( false );
			grpBoxBackupProject.ResumeLayout( false );
			grpBoxBackupProject.PerformLayout();
			groupBox1.ResumeLayout( false );
			groupBox1.PerformLayout();
			this.ResumeLayout( false );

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
	}
}
