namespace SymeLor.GeoMarketing.Gui.Presentations
{
	partial class frmValues
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmValues));
			this.characteristicsControl1 = new SymeLor.GeoMarketing.Gui.CharacteristicsControl();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.lblTooManyObjects = new System.Windows.Forms.Label();
			this.cbColorCombinations = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
			this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
			this.SuspendLayout();
			// 
			// characteristicsControl1
			// 
			resources.ApplyResources(this.characteristicsControl1, "characteristicsControl1");
			this.characteristicsControl1.BackColor = System.Drawing.SystemColors.Control;
			this.characteristicsControl1.ControlMode = ((byte)(0));
			this.characteristicsControl1.Name = "characteristicsControl1";
			this.characteristicsControl1.Sizes = new float[0];
			this.characteristicsControl1.Values = new object[0];
			this.characteristicsControl1.CharacteristicsChanged += new System.EventHandler(this.characteristicsControl1_CharacteristicsChanged);
			this.characteristicsControl1.ToggleColorRampDirection += new System.EventHandler(this.characteristicsControl1_ToggleColorRampDirection);
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Name = "btnOK";
			// 
			// lblTooManyObjects
			// 
			resources.ApplyResources(this.lblTooManyObjects, "lblTooManyObjects");
			this.lblTooManyObjects.Name = "lblTooManyObjects";
			// 
			// cbColorCombinations
			// 
			this.cbColorCombinations.AddToPaletteEntryAvailable = true;
			resources.ApplyResources(this.cbColorCombinations, "cbColorCombinations");
			this.cbColorCombinations.DisplayColorCount = 0;
			this.cbColorCombinations.DisplayMode = SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox.ListMode.All;
			this.cbColorCombinations.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
			this.cbColorCombinations.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbColorCombinations.FormattingEnabled = true;
			this.cbColorCombinations.Name = "cbColorCombinations";
			this.cbColorCombinations.SelectedItem = null;
			this.cbColorCombinations.SelectedObject = null;
			// 
			// _toolbar
			// 
			resources.ApplyResources(this._toolbar, "_toolbar");
            this._toolbar.ButtonTooltip_Settings = SymeLor.GeoMarketing.Gui.GuiStrings.CategoryControlCategoryFormat;
			this._toolbar.ButtonVisible_DefineSizes = true;
			this._toolbar.ButtonVisible_Distribution = false;
			this._toolbar.ButtonVisible_EqualAttributes = false;
			this._toolbar.ButtonVisible_LegendSettings = false;
			this._toolbar.ButtonVisible_LoadSaveRanges = false;
			this._toolbar.ButtonVisible_RangeBounds = false;
			this._toolbar.ButtonVisible_RangeCount = false;
			this._toolbar.ButtonVisible_Settings = false;
			this._toolbar.ButtonVisible_ShowDataDistribution = false;
			this._toolbar.ButtonVisible_ShowHideLayerObjects = false;
			this._toolbar.Name = "_toolbar";
			// 
			// frmValues
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this._toolbar);
			this.Controls.Add(this.cbColorCombinations);
			this.Controls.Add(this.lblTooManyObjects);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.characteristicsControl1);
			this.Name = "frmValues";
            this.Text = SymeLor.GeoMarketing.Gui.GuiStrings.CategoryControlCategoryFormat;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
