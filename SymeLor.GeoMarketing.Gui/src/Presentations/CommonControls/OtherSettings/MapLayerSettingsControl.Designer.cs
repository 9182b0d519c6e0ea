namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings
{
	partial class MapLayerSettingsControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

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

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MapLayerSettingsControl));
			this.pnlControlContainer = new System.Windows.Forms.Panel();
			this.lblDetail_100 = new System.Windows.Forms.Label();
			this.lblDetail_500 = new System.Windows.Forms.Label();
			this.lblDetail_5 = new System.Windows.Forms.Label();
			this.trbMapDetail = new System.Windows.Forms.TrackBar();
			this.lblMapDetail = new System.Windows.Forms.Label();
			this.cbSkin = new System.Windows.Forms.ComboBox();
			this.lblSkin = new System.Windows.Forms.Label();
			this.ckbHasConstantFonts = new System.Windows.Forms.CheckBox();
			this.ckbHasConstantLines = new System.Windows.Forms.CheckBox();
			this.ckbHasConstantSymbols = new System.Windows.Forms.CheckBox();
			this.ckbVisible = new System.Windows.Forms.CheckBox();
			this.ckbLabelOverlapGlobal = new System.Windows.Forms.CheckBox();
			this.ckbLabelsOnTop = new System.Windows.Forms.CheckBox();
			this.btnChangeLabelVisibilityRange = new System.Windows.Forms.Button();
			this.tbLabelVisibilityRange = new System.Windows.Forms.TextBox();
			this.lblLabelVisibilityRange = new System.Windows.Forms.Label();
			this.btnChangeObjectVisibilityRange = new System.Windows.Forms.Button();
			this.tbObjectVisibilityRange = new System.Windows.Forms.TextBox();
			this.lblObjectVisibilityRange = new System.Windows.Forms.Label();
			this.btnChangeQuickInfoColumns = new System.Windows.Forms.Button();
			this.tbQuickInfoColumns = new System.Windows.Forms.TextBox();
			this.lblQuickInfoColumns = new System.Windows.Forms.Label();
			this.tbLayerName = new System.Windows.Forms.TextBox();
			this.lblName = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.pnlControlContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trbMapDetail)).BeginInit();
			this.SuspendLayout();
			// 
			// pnlControlContainer
			// 
			resources.ApplyResources(this.pnlControlContainer, "pnlControlContainer");
			this.pnlControlContainer.Controls.Add(this.lblDetail_100);
			this.pnlControlContainer.Controls.Add(this.lblDetail_500);
			this.pnlControlContainer.Controls.Add(this.lblDetail_5);
			this.pnlControlContainer.Controls.Add(this.trbMapDetail);
			this.pnlControlContainer.Controls.Add(this.lblMapDetail);
			this.pnlControlContainer.Controls.Add(this.cbSkin);
			this.pnlControlContainer.Controls.Add(this.lblSkin);
			this.pnlControlContainer.Controls.Add(this.ckbHasConstantFonts);
			this.pnlControlContainer.Controls.Add(this.ckbHasConstantLines);
			this.pnlControlContainer.Controls.Add(this.ckbHasConstantSymbols);
			this.pnlControlContainer.Controls.Add(this.ckbVisible);
			this.pnlControlContainer.Controls.Add(this.ckbLabelOverlapGlobal);
			this.pnlControlContainer.Controls.Add(this.ckbLabelsOnTop);
			this.pnlControlContainer.Controls.Add(this.btnChangeLabelVisibilityRange);
			this.pnlControlContainer.Controls.Add(this.tbLabelVisibilityRange);
			this.pnlControlContainer.Controls.Add(this.lblLabelVisibilityRange);
			this.pnlControlContainer.Controls.Add(this.btnChangeObjectVisibilityRange);
			this.pnlControlContainer.Controls.Add(this.tbObjectVisibilityRange);
			this.pnlControlContainer.Controls.Add(this.lblObjectVisibilityRange);
			this.pnlControlContainer.Controls.Add(this.btnChangeQuickInfoColumns);
			this.pnlControlContainer.Controls.Add(this.tbQuickInfoColumns);
			this.pnlControlContainer.Controls.Add(this.lblQuickInfoColumns);
			this.pnlControlContainer.Controls.Add(this.tbLayerName);
			this.pnlControlContainer.Controls.Add(this.lblName);
			this.pnlControlContainer.Name = "pnlControlContainer";
			// 
			// lblDetail_100
			// 
			resources.ApplyResources(this.lblDetail_100, "lblDetail_100");
			this.lblDetail_100.Name = "lblDetail_100";
			// 
			// lblDetail_500
			// 
			resources.ApplyResources(this.lblDetail_500, "lblDetail_500");
			this.lblDetail_500.Name = "lblDetail_500";
			// 
			// lblDetail_5
			// 
			resources.ApplyResources(this.lblDetail_5, "lblDetail_5");
			this.lblDetail_5.Name = "lblDetail_5";
			// 
			// trbMapDetail
			// 
			resources.ApplyResources(this.trbMapDetail, "trbMapDetail");
			this.trbMapDetail.BackColor = System.Drawing.Color.White;
			this.trbMapDetail.Maximum = 200;
			this.trbMapDetail.Name = "trbMapDetail";
			this.trbMapDetail.TickFrequency = 100;
			this.trbMapDetail.Value = 100;
			// 
			// lblMapDetail
			// 
			resources.ApplyResources(this.lblMapDetail, "lblMapDetail");
			this.lblMapDetail.Name = "lblMapDetail";
			// 
			// cbSkin
			// 
			resources.ApplyResources(this.cbSkin, "cbSkin");
			this.cbSkin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSkin.FormattingEnabled = true;
			this.cbSkin.Name = "cbSkin";
			// 
			// lblSkin
			// 
			resources.ApplyResources(this.lblSkin, "lblSkin");
			this.lblSkin.Name = "lblSkin";
			// 
			// ckbHasConstantFonts
			// 
			resources.ApplyResources(this.ckbHasConstantFonts, "ckbHasConstantFonts");
			this.ckbHasConstantFonts.Name = "ckbHasConstantFonts";
			this.ckbHasConstantFonts.UseVisualStyleBackColor = true;
			// 
			// ckbHasConstantLines
			// 
			resources.ApplyResources(this.ckbHasConstantLines, "ckbHasConstantLines");
			this.ckbHasConstantLines.Name = "ckbHasConstantLines";
			this.ckbHasConstantLines.UseVisualStyleBackColor = true;
			// 
			// ckbHasConstantSymbols
			// 
			resources.ApplyResources(this.ckbHasConstantSymbols, "ckbHasConstantSymbols");
			this.ckbHasConstantSymbols.Name = "ckbHasConstantSymbols";
			this.ckbHasConstantSymbols.UseVisualStyleBackColor = true;
			// 
			// ckbVisible
			// 
			resources.ApplyResources(this.ckbVisible, "ckbVisible");
			this.ckbVisible.Name = "ckbVisible";
			this.ckbVisible.UseVisualStyleBackColor = true;
			// 
			// ckbLabelOverlapGlobal
			// 
			resources.ApplyResources(this.ckbLabelOverlapGlobal, "ckbLabelOverlapGlobal");
			this.ckbLabelOverlapGlobal.Name = "ckbLabelOverlapGlobal";
			this.ckbLabelOverlapGlobal.UseVisualStyleBackColor = true;
			// 
			// ckbLabelsOnTop
			// 
			resources.ApplyResources(this.ckbLabelsOnTop, "ckbLabelsOnTop");
			this.ckbLabelsOnTop.Name = "ckbLabelsOnTop";
			this.ckbLabelsOnTop.UseVisualStyleBackColor = true;
			// 
			// btnChangeLabelVisibilityRange
			// 
			resources.ApplyResources(this.btnChangeLabelVisibilityRange, "btnChangeLabelVisibilityRange");
			this.btnChangeLabelVisibilityRange.Name = "btnChangeLabelVisibilityRange";
			this.btnChangeLabelVisibilityRange.UseVisualStyleBackColor = true;
			// 
			// tbLabelVisibilityRange
			// 
			resources.ApplyResources(this.tbLabelVisibilityRange, "tbLabelVisibilityRange");
			this.tbLabelVisibilityRange.Name = "tbLabelVisibilityRange";
			this.tbLabelVisibilityRange.ReadOnly = true;
			// 
			// lblLabelVisibilityRange
			// 
			resources.ApplyResources(this.lblLabelVisibilityRange, "lblLabelVisibilityRange");
			this.lblLabelVisibilityRange.Name = "lblLabelVisibilityRange";
			// 
			// btnChangeObjectVisibilityRange
			// 
			resources.ApplyResources(this.btnChangeObjectVisibilityRange, "btnChangeObjectVisibilityRange");
			this.btnChangeObjectVisibilityRange.Name = "btnChangeObjectVisibilityRange";
			this.btnChangeObjectVisibilityRange.UseVisualStyleBackColor = true;
			// 
			// tbObjectVisibilityRange
			// 
			resources.ApplyResources(this.tbObjectVisibilityRange, "tbObjectVisibilityRange");
			this.tbObjectVisibilityRange.Name = "tbObjectVisibilityRange";
			this.tbObjectVisibilityRange.ReadOnly = true;
			// 
			// lblObjectVisibilityRange
			// 
			resources.ApplyResources(this.lblObjectVisibilityRange, "lblObjectVisibilityRange");
			this.lblObjectVisibilityRange.Name = "lblObjectVisibilityRange";
			// 
			// btnChangeQuickInfoColumns
			// 
			resources.ApplyResources(this.btnChangeQuickInfoColumns, "btnChangeQuickInfoColumns");
			this.btnChangeQuickInfoColumns.Name = "btnChangeQuickInfoColumns";
			this.btnChangeQuickInfoColumns.UseVisualStyleBackColor = true;
			// 
			// tbQuickInfoColumns
			// 
			resources.ApplyResources(this.tbQuickInfoColumns, "tbQuickInfoColumns");
			this.tbQuickInfoColumns.Name = "tbQuickInfoColumns";
			this.tbQuickInfoColumns.ReadOnly = true;
			// 
			// lblQuickInfoColumns
			// 
			resources.ApplyResources(this.lblQuickInfoColumns, "lblQuickInfoColumns");
			this.lblQuickInfoColumns.Name = "lblQuickInfoColumns";
			// 
			// tbLayerName
			// 
			resources.ApplyResources(this.tbLayerName, "tbLayerName");
			this.tbLayerName.Name = "tbLayerName";
			// 
			// lblName
			// 
			resources.ApplyResources(this.lblName, "lblName");
			this.lblName.Name = "lblName";
			// 
			// MapLayerSettingsControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.pnlControlContainer);
			this.MinimumSize = new System.Drawing.Size(219, 452);
			this.Name = "MapLayerSettingsControl";
			this.pnlControlContainer.ResumeLayout(false);
			this.pnlControlContainer.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.trbMapDetail)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Panel pnlControlContainer;
		private System.Windows.Forms.TextBox tbQuickInfoColumns;
		private System.Windows.Forms.Label lblQuickInfoColumns;
		private System.Windows.Forms.TextBox tbLayerName;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.CheckBox ckbHasConstantFonts;
		private System.Windows.Forms.CheckBox ckbHasConstantLines;
		private System.Windows.Forms.CheckBox ckbHasConstantSymbols;
		private System.Windows.Forms.CheckBox ckbVisible;
		private System.Windows.Forms.CheckBox ckbLabelOverlapGlobal;
		private System.Windows.Forms.CheckBox ckbLabelsOnTop;
		private System.Windows.Forms.Button btnChangeLabelVisibilityRange;
		private System.Windows.Forms.TextBox tbLabelVisibilityRange;
		private System.Windows.Forms.Label lblLabelVisibilityRange;
		private System.Windows.Forms.Button btnChangeObjectVisibilityRange;
		private System.Windows.Forms.TextBox tbObjectVisibilityRange;
		private System.Windows.Forms.Label lblObjectVisibilityRange;
		private System.Windows.Forms.Button btnChangeQuickInfoColumns;
		private System.Windows.Forms.ComboBox cbSkin;
		private System.Windows.Forms.Label lblSkin;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Label lblDetail_100;
		private System.Windows.Forms.Label lblDetail_500;
		private System.Windows.Forms.Label lblDetail_5;
		private System.Windows.Forms.TrackBar trbMapDetail;
		private System.Windows.Forms.Label lblMapDetail;
	}
}
