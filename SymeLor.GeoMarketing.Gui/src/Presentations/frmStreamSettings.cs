/*
 * Modal dialog for editing stream label and arrow options. The caller passes current values to
 * Init, shows the dialog, and after OK reads them back through the read-only properties. The
 * minimum font size combo's first entry means "no minimum" and is reported as -1. Typed-in sizes
 * are accepted, but text that does not parse as a float is reset to that first entry.
 */
using System;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui.Properties;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	internal class frmStreamSettings : DefaultModalFormBase
	{
		#region member variables

		private CheckBox ckbShowLabels;
		private Button btnLabelFont;
		private ComboBox cbMinFontSize;
		private Label lblMinFontSize;
		private CheckBox ckbArrowsIncoming;
		private CheckBox ckbShowPercentValues;
		private System.ComponentModel.IContainer components;
		private Button btnOk;
		private Button btnCancel;
		private RgFont _labelFont;

		#endregion // member variables

		#region Ctor and dtor

		public frmStreamSettings()
		{
			InitializeComponent();

			// When GuiManager.Instance is null the constructor stops here, so button texts, event
			// handlers and the preset list from initMinLabelFontSizeCombo are never set up.
			if (GuiManager.Instance == null)
				return;

			initStrings();

			this.btnOk.Click              += handle_btnOk_Click;
			this.btnCancel.Click          += handle_btnCancel_Click;
			this.ckbShowLabels.CheckedChanged += handle_ckbShowLabels_CheckedChanged;
			this.cbMinFontSize.KeyDown    += handle_cbMinFontSize_KeyDown;
			this.cbMinFontSize.LostFocus  += hande_cbMinFontSize_LostFocus;
			this.btnLabelFont.Click       += handle_btnLabelFont_Click;

			initMinLabelFontSizeCombo();
		}

		#endregion // Ctor and dtor

		#region Public API

		public void Init(bool showLabels, RgFont labelFont, float minLabelFontSize,
		                 bool showPercentValues, bool arrowsIncoming)
		{
			if (labelFont == null)
				throw new System.ArgumentException("Label font must not be null");

			ckbShowLabels.Checked = showLabels;

			// Keeps a clone, so LabelFont returns a separate object from the one passed in even if
			// the user never picks a new font.
			_labelFont = (RgFont)labelFont.Clone();

			// Zero or negative selects the no-minimum entry. Other sizes are rounded by "f0": 9.6
			// becomes "10" and selects that preset, while 9 is not a preset and is written as free
			// text.
			if (minLabelFontSize <= 0)
			{
				this.cbMinFontSize.SelectedIndex = 0;
			}
			else
			{
				if (cbMinFontSize.Items.Contains(minLabelFontSize.ToString("f0")))
				{
					cbMinFontSize.SelectedItem = minLabelFontSize.ToString("f0");
				}
				else
				{
					this.cbMinFontSize.Text = minLabelFontSize.ToString("f0");
				}
			}

			ckbShowPercentValues.Checked = showPercentValues;
			ckbArrowsIncoming.Checked = arrowsIncoming;

			updateLabelOptionsEnabledState();
		}        

		public bool ShowLabels
		{
			get { return ckbShowLabels.Checked; }
		}

		public RgFont LabelFont
		{
			get { return _labelFont; }
		}

		public float MinimumLabelFontSize
		{
			get
			{
				// Index 0 is the no-minimum entry, so it maps to -1 before any parsing. Otherwise
				// typed text such as "16" gives 16, and unparseable text gives -1.
				if (cbMinFontSize.SelectedIndex == 0)
					return -1;

				float result;

				if (float.TryParse(cbMinFontSize.Text, out result))
					return result;

				return -1;
			}
		}

		public bool ShowPercentValues
		{
			get { return ckbShowPercentValues.Checked; }
		}

		public bool ArrowsIncoming
		{
			get { return ckbArrowsIncoming.Checked; }
		}

		#endregion // Public API

		#region Helper methods

		/// <summary>
		/// Index 0 must stay the no-minimum entry, because Init, MinimumLabelFontSize and
		/// validateMinLabelFontSizeText all treat index 0 as "no minimum".
		/// </summary>
		private void initMinLabelFontSizeCombo()
		{
			this.cbMinFontSize.Items.Clear();
            cbMinFontSize.Items.Add(GuiStrings.NoLabelFontMinSize);
			cbMinFontSize.Items.Add("6");
			cbMinFontSize.Items.Add("8");
			cbMinFontSize.Items.Add("10");
			cbMinFontSize.Items.Add("12");
			cbMinFontSize.Items.Add("14");
			cbMinFontSize.Items.Add("20");
			cbMinFontSize.Items.Add("24");
			cbMinFontSize.Items.Add("48");
		}

		private void initStrings()
		{
			this.btnOk.Text     = GuiStrings.ButtonText_OK;
			this.btnCancel.Text = GuiStrings.ButtonText_Cancel;
		}

		/// <summary>
		/// Font, minimum size and percent options depend on the show-labels checkbox; the
		/// incoming-arrows checkbox stays enabled either way.
		/// </summary>
		private void updateLabelOptionsEnabledState()
		{
			btnLabelFont.Enabled          = ckbShowLabels.Checked;
			lblMinFontSize.Enabled        = ckbShowLabels.Checked;
			cbMinFontSize.Enabled         = ckbShowLabels.Checked;
			ckbShowPercentValues.Enabled  = ckbShowLabels.Checked;
		}

		/// <summary>
		/// Runs on focus loss and on Enter; text that does not parse as a float falls back to the
		/// no-minimum entry instead of being kept.
		/// </summary>
		private void validateMinLabelFontSizeText()
		{
			float newFontSize = float.NaN;
			if (!float.TryParse(cbMinFontSize.Text, out newFontSize))
			{
				this.cbMinFontSize.SelectedIndex = 0;
			}
		}

		#endregion // Helper methods

		#region Event Handlers
		
		private void handle_btnCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		private void handle_btnOk_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}

		private void handle_btnLabelFont_Click(object sender, EventArgs e)
		{
			// Size selection is turned off, so only face and style can change here; on Cancel the
			// previous _labelFont is kept.
			Properties.FontDialog fontDialog = new Properties.FontDialog();
			fontDialog.ChooseSize = false;
			fontDialog.Init(_labelFont);

			fontDialog.Location = GuiTools.GetDialogLocation(this, fontDialog.Size);

			System.Windows.Forms.DialogResult dialogResult = fontDialog.ShowDialog(this);

			if (dialogResult == DialogResult.OK)
			{
				_labelFont = fontDialog.SelectedFont;
			}
			
			fontDialog.Dispose();
		}

		private void handle_ckbShowLabels_CheckedChanged(object sender, EventArgs e)
		{
			updateLabelOptionsEnabledState();
		}

		private void hande_cbMinFontSize_LostFocus(object sender, EventArgs e)
		{
			validateMinLabelFontSizeText();
		}

		private void handle_cbMinFontSize_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				validateMinLabelFontSizeText();
			}
		}

		#endregion // Event handlers

		#region Windows Form Designer generated code

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmStreamSettings));
            this.ckbShowLabels = new System.Windows.Forms.CheckBox();
            this.btnLabelFont = new System.Windows.Forms.Button();
            this.cbMinFontSize = new System.Windows.Forms.ComboBox();
            this.lblMinFontSize = new System.Windows.Forms.Label();
            this.ckbArrowsIncoming = new System.Windows.Forms.CheckBox();
            this.ckbShowPercentValues = new System.Windows.Forms.CheckBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ckbShowLabels
            // 
            resources.ApplyResources(this.ckbShowLabels, "ckbShowLabels");
            this.ckbShowLabels.Name = "ckbShowLabels";
            this.ckbShowLabels.UseVisualStyleBackColor = true;
            // 
            // btnLabelFont
            // 
            this.btnLabelFont.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.btnLabelFont, "btnLabelFont");
            this.btnLabelFont.ForeColor = System.Drawing.SystemColors.Control;
            this.btnLabelFont.Image = global::SymeLor.GeoMarketing.Gui.IconResources.font_16;
            this.btnLabelFont.Name = "btnLabelFont";
            // 
            // cbMinFontSize
            // 
            this.cbMinFontSize.Items.AddRange(new object[] {
            resources.GetString("cbMinFontSize.Items"),
            resources.GetString("cbMinFontSize.Items1"),
            resources.GetString("cbMinFontSize.Items2"),
            resources.GetString("cbMinFontSize.Items3"),
            resources.GetString("cbMinFontSize.Items4"),
            resources.GetString("cbMinFontSize.Items5"),
            resources.GetString("cbMinFontSize.Items6"),
            resources.GetString("cbMinFontSize.Items7"),
            resources.GetString("cbMinFontSize.Items8")});
            resources.ApplyResources(this.cbMinFontSize, "cbMinFontSize");
            this.cbMinFontSize.Name = "cbMinFontSize";
            // 
            // lblMinFontSize
            // 
            resources.ApplyResources(this.lblMinFontSize, "lblMinFontSize");
            this.lblMinFontSize.Name = "lblMinFontSize";
            // 
            // ckbArrowsIncoming
            // 
            resources.ApplyResources(this.ckbArrowsIncoming, "ckbArrowsIncoming");
            this.ckbArrowsIncoming.Name = "ckbArrowsIncoming";
            this.ckbArrowsIncoming.UseVisualStyleBackColor = true;
            // 
            // ckbShowPercentValues
            // 
            resources.ApplyResources(this.ckbShowPercentValues, "ckbShowPercentValues");
            this.ckbShowPercentValues.Name = "ckbShowPercentValues";
            this.ckbShowPercentValues.UseVisualStyleBackColor = true;
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmStreamSettings
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.ckbShowLabels);
            this.Controls.Add(this.btnLabelFont);
            this.Controls.Add(this.cbMinFontSize);
            this.Controls.Add(this.lblMinFontSize);
            this.Controls.Add(this.ckbArrowsIncoming);
            this.Controls.Add(this.ckbShowPercentValues);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "frmStreamSettings";
            this.ResumeLayout(false);

		}

		#endregion // Windows Form Designer generated code
	}
}
