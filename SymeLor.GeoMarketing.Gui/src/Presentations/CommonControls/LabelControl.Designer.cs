namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
	partial class LabelControl
	{
		/// <summary> 
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary> 
		/// Verwendete Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Komponenten-Designer generierter Code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LabelControl));
			this.label1 = new System.Windows.Forms.Label();
			this.cbFontSize = new System.Windows.Forms.ComboBox();
			this.cbFontFamily = new System.Windows.Forms.ComboBox();
			this.cbFontEffect = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.rbLabelsAuto = new System.Windows.Forms.RadioButton();
			this.rbLabelsOff = new System.Windows.Forms.RadioButton();
			this.rbLabelsOn = new System.Windows.Forms.RadioButton();
			this.ckbFontStrikeout = new System.Windows.Forms.CheckBox();
			this.ckbFontUnderline = new System.Windows.Forms.CheckBox();
			this.ckbFontItalic = new System.Windows.Forms.CheckBox();
			this.ckbFontBold = new System.Windows.Forms.CheckBox();
			this.btnDown = new System.Windows.Forms.Button();
			this.btnUp = new System.Windows.Forms.Button();
			this.ultraToolTipManager1 = new Infragistics.Win.UltraWinToolTip.UltraToolTipManager(this.components);
			this.btnManageColumns = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.toolTip2 = new System.Windows.Forms.ToolTip(this.components);
			this.infoControl_DifferentLabelFormat1 = new InfoControl_DifferentLabelFormat();
			this.infoControl_LabelsInvisible1 = new InfoControl_LabelsInvisible();
			this._toolbar = new LabelControlToolbar();
			this.fbColorSelector = new ForeBackColorSelector();
			this.labelPreview = new LabelColumnDefinerControl();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.labelPreview)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// cbFontSize
			// 
			resources.ApplyResources(this.cbFontSize, "cbFontSize");
			this.cbFontSize.Name = "cbFontSize";
			// 
			// cbFontFamily
			// 
			resources.ApplyResources(this.cbFontFamily, "cbFontFamily");
			this.cbFontFamily.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbFontFamily.Name = "cbFontFamily";
			// 
			// cbFontEffect
			// 
			resources.ApplyResources(this.cbFontEffect, "cbFontEffect");
			this.cbFontEffect.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cbFontEffect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbFontEffect.Items.AddRange(new object[] {
			resources.GetString("cbFontEffect.Items"),
			resources.GetString("cbFontEffect.Items1"),
			resources.GetString("cbFontEffect.Items2")});
			this.cbFontEffect.Name = "cbFontEffect";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.rbLabelsAuto);
			this.panel1.Controls.Add(this.rbLabelsOff);
			this.panel1.Controls.Add(this.rbLabelsOn);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// rbLabelsAuto
			// 
			resources.ApplyResources(this.rbLabelsAuto, "rbLabelsAuto");
			this.rbLabelsAuto.Cursor = System.Windows.Forms.Cursors.Hand;
			this.rbLabelsAuto.FlatAppearance.BorderSize = 0;
			this.rbLabelsAuto.Image = IconResources.label_16;
			this.rbLabelsAuto.Name = "rbLabelsAuto";
			this.rbLabelsAuto.TabStop = true;
			this.rbLabelsAuto.UseVisualStyleBackColor = true;
			// 
			// rbLabelsOff
			// 
			resources.ApplyResources(this.rbLabelsOff, "rbLabelsOff");
			this.rbLabelsOff.Cursor = System.Windows.Forms.Cursors.Hand;
			this.rbLabelsOff.FlatAppearance.BorderSize = 0;
			this.rbLabelsOff.Image = IconResources.label_hide_16;
			this.rbLabelsOff.Name = "rbLabelsOff";
			this.rbLabelsOff.TabStop = true;
			this.rbLabelsOff.UseVisualStyleBackColor = true;
			// 
			// rbLabelsOn
			// 
			resources.ApplyResources(this.rbLabelsOn, "rbLabelsOn");
			this.rbLabelsOn.Cursor = System.Windows.Forms.Cursors.Hand;
			this.rbLabelsOn.FlatAppearance.BorderSize = 0;
			this.rbLabelsOn.Image = IconResources.label_show_16;
			this.rbLabelsOn.Name = "rbLabelsOn";
			this.rbLabelsOn.TabStop = true;
			this.rbLabelsOn.UseVisualStyleBackColor = true;
			// 
			// ckbFontStrikeout
			// 
			resources.ApplyResources(this.ckbFontStrikeout, "ckbFontStrikeout");
			this.ckbFontStrikeout.BackColor = System.Drawing.Color.Transparent;
			this.ckbFontStrikeout.FlatAppearance.BorderSize = 0;
			this.ckbFontStrikeout.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.ControlLight;
			this.ckbFontStrikeout.Image = IconResources.font_style_strikethrough_16;
			this.ckbFontStrikeout.Name = "ckbFontStrikeout";
			this.ckbFontStrikeout.UseVisualStyleBackColor = false;
			// 
			// ckbFontUnderline
			// 
			resources.ApplyResources(this.ckbFontUnderline, "ckbFontUnderline");
			this.ckbFontUnderline.BackColor = System.Drawing.Color.Transparent;
			this.ckbFontUnderline.FlatAppearance.BorderSize = 0;
			this.ckbFontUnderline.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.ControlLight;
			this.ckbFontUnderline.Image = IconResources.font_style_underline_16;
			this.ckbFontUnderline.Name = "ckbFontUnderline";
			this.ckbFontUnderline.UseVisualStyleBackColor = false;
			// 
			// ckbFontItalic
			// 
			resources.ApplyResources(this.ckbFontItalic, "ckbFontItalic");
			this.ckbFontItalic.BackColor = System.Drawing.Color.Transparent;
			this.ckbFontItalic.FlatAppearance.BorderSize = 0;
			this.ckbFontItalic.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.ControlLight;
			this.ckbFontItalic.Image = IconResources.font_style_italics_16;
			this.ckbFontItalic.Name = "ckbFontItalic";
			this.ckbFontItalic.UseVisualStyleBackColor = false;
			// 
			// ckbFontBold
			// 
			resources.ApplyResources(this.ckbFontBold, "ckbFontBold");
			this.ckbFontBold.BackColor = System.Drawing.Color.Transparent;
			this.ckbFontBold.FlatAppearance.BorderSize = 0;
			this.ckbFontBold.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.ControlLight;
			this.ckbFontBold.Image = IconResources.font_style_bold_16;
			this.ckbFontBold.Name = "ckbFontBold";
			this.ckbFontBold.UseVisualStyleBackColor = false;
			// 
			// btnDown
			// 
			resources.ApplyResources(this.btnDown, "btnDown");
			this.btnDown.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnDown.ForeColor = System.Drawing.SystemColors.Control;
			this.btnDown.Image = IconResources.arrow_down_16;
			this.btnDown.Name = "btnDown";
			// 
			// btnUp
			// 
			resources.ApplyResources(this.btnUp, "btnUp");
			this.btnUp.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnUp.ForeColor = System.Drawing.SystemColors.Control;
			this.btnUp.Image = IconResources.arrow_up_16;
			this.btnUp.Name = "btnUp";
			// 
			// ultraToolTipManager1
			// 
			this.ultraToolTipManager1.ContainingControl = this;
			// 
			// btnManageColumns
			// 
			resources.ApplyResources(this.btnManageColumns, "btnManageColumns");
			this.btnManageColumns.BackColor = System.Drawing.Color.Transparent;
			this.btnManageColumns.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnManageColumns.ForeColor = System.Drawing.SystemColors.ControlText;
			this.btnManageColumns.Name = "btnManageColumns";
			this.btnManageColumns.UseVisualStyleBackColor = false;
			// 
			// infoControl_DifferentLabelFormat1
			// 
			resources.ApplyResources(this.infoControl_DifferentLabelFormat1, "infoControl_DifferentLabelFormat1");
			this.infoControl_DifferentLabelFormat1.BackColor = System.Drawing.SystemColors.Info;
			this.infoControl_DifferentLabelFormat1.Name = "infoControl_DifferentLabelFormat1";
			// 
			// infoControl_LabelsInvisible1
			// 
			resources.ApplyResources(this.infoControl_LabelsInvisible1, "infoControl_LabelsInvisible1");
			this.infoControl_LabelsInvisible1.BackColor = System.Drawing.SystemColors.Info;
			this.infoControl_LabelsInvisible1.Name = "infoControl_LabelsInvisible1";
			// 
			// _toolbar
			// 
			resources.ApplyResources(this._toolbar, "_toolbar");
			this._toolbar.IgnoreToolClickEvents = false;
			this._toolbar.IsToolVisible_ObjectAlign_OnLine = true;
			this._toolbar.Name = "_toolbar";
			// 
			// fbColorSelector
			// 
			resources.ApplyResources(this.fbColorSelector, "fbColorSelector");
			this.fbColorSelector.Background = System.Drawing.Color.White;
			this.fbColorSelector.Cursor = System.Windows.Forms.Cursors.Hand;
			this.fbColorSelector.Foreground = System.Drawing.Color.Red;
			this.fbColorSelector.Name = "fbColorSelector";
			// 
			// labelPreview
			// 
			resources.ApplyResources(this.labelPreview, "labelPreview");
			this.labelPreview.BackgroundColor = System.Drawing.SystemColors.Window;
			this.labelPreview.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.labelPreview.Name = "labelPreview";
			// 
			// LabelControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.infoControl_DifferentLabelFormat1);
			this.Controls.Add(this.btnManageColumns);
			this.Controls.Add(this.infoControl_LabelsInvisible1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this._toolbar);
			this.Controls.Add(this.fbColorSelector);
			this.Controls.Add(this.labelPreview);
			this.Controls.Add(this.cbFontEffect);
			this.Controls.Add(this.ckbFontStrikeout);
			this.Controls.Add(this.ckbFontUnderline);
			this.Controls.Add(this.ckbFontItalic);
			this.Controls.Add(this.ckbFontBold);
			this.Controls.Add(this.cbFontSize);
			this.Controls.Add(this.cbFontFamily);
			this.Controls.Add(this.btnDown);
			this.Controls.Add(this.btnUp);
			this.Controls.Add(this.label1);
			this.MinimumSize = new System.Drawing.Size(312, 278);
			this.Name = "LabelControl";
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.labelPreview)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnDown;
		private System.Windows.Forms.Button btnUp;
		private System.Windows.Forms.ComboBox cbFontSize;
		private System.Windows.Forms.ComboBox cbFontFamily;
		private System.Windows.Forms.CheckBox ckbFontBold;
		private System.Windows.Forms.CheckBox ckbFontItalic;
		private System.Windows.Forms.CheckBox ckbFontUnderline;
		private System.Windows.Forms.CheckBox ckbFontStrikeout;
		private System.Windows.Forms.ComboBox cbFontEffect;
		private LabelColumnDefinerControl labelPreview;
		private ForeBackColorSelector fbColorSelector;
		private LabelControlToolbar _toolbar;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.RadioButton rbLabelsAuto;
		private System.Windows.Forms.RadioButton rbLabelsOff;
		private System.Windows.Forms.RadioButton rbLabelsOn;
		private InfoControl_LabelsInvisible infoControl_LabelsInvisible1;
		private Infragistics.Win.UltraWinToolTip.UltraToolTipManager ultraToolTipManager1;
		private System.Windows.Forms.Button btnManageColumns;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.ToolTip toolTip2;
		private InfoControl_DifferentLabelFormat infoControl_DifferentLabelFormat1;
	}
}
