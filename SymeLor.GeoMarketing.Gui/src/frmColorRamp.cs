using System;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui.ColorCombinations;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Defines a new colour ramp: its type, its two or three colours and a preview in the number
	/// of colours the caller shows. With "add to palette" checked, OK also appends the ramp to the
	/// colour ramps of the PaletteManager and UserDefinedSaved is true.
	/// </summary>
	internal class frmColorRamp : DefaultModalFormBase
	{
		private ComboBox cbType;
		private AdjustColorRampControl adjustColorRampControl1;
		private Panel pnlPreview;
		private CheckBox ckbAddToPalette;
		private Button btnOK;
		private Button btnCancel;

		private int _colorCount;
		private bool _userDefinedSaved;
		private bool _updating;

		public frmColorRamp()
		{
			InitializeComponent();
			// The type box offers the ramp types of the colour combination editor, in its order;
			// individual combinations are no ramps.
			cbType.Items.AddRange(new object[] {
				GuiStrings.ColorRampHls2,
				GuiStrings.ColorRampHls3,
				GuiStrings.ColorRampRgb2,
				GuiStrings.ColorRampRgb3,
				GuiStrings.ColorRampTwoAreas,
				GuiStrings.ColorRampThreeAreas,
				GuiStrings.ColorRampMixed });
			ckbAddToPalette.Text = GuiStrings.ColorCombisComboboxEntry_AddToPalette;
			btnOK.Text = GuiStrings.ButtonText_OK;
			btnCancel.Text = GuiStrings.ButtonText_Cancel;
			HelpTopic = "farbe_einstellen.htm";

			cbType.SelectedIndexChanged += new EventHandler(handle_cbType_SelectedIndexChanged);
			adjustColorRampControl1.ColorRampChanged += new EventHandler(handle_adjustColorRampControl1_ColorRampChanged);
			pnlPreview.Paint += new PaintEventHandler(handle_pnlPreview_Paint);
			btnOK.Click += new EventHandler(handle_btnOK_Click);
		}

		/// <summary>
		/// Starts from the given ramp (a copy is edited) and previews it in colorCount colours.
		/// </summary>
		public void Initialize(RgColorRamp colorRamp, int colorCount)
		{
			_colorCount = colorCount;
			_updating = true;
			adjustColorRampControl1.Init();
			adjustColorRampControl1.ColorRamp = colorRamp.CreateCopy();
			cbType.SelectedIndex = ManageColorCombinationsControl.getTypeIndex(adjustColorRampControl1.ColorRamp);
			_updating = false;
			pnlPreview.Invalidate();
		}

		/// <summary>
		/// A copy of the defined ramp.
		/// </summary>
		public RgColorRamp ColorRamp
		{
			get { return adjustColorRampControl1.ColorRamp.CreateCopy(); }
		}

		/// <summary>
		/// True after OK with "add to palette" checked: the ramp is then the last colour ramp of
		/// the palette.
		/// </summary>
		public bool UserDefinedSaved
		{
			get { return _userDefinedSaved; }
		}

		private void handle_cbType_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_updating || cbType.SelectedIndex == -1)
				return;
			adjustColorRampControl1.UpdateType((ManageColorCombinationsControl.ColorCombinationIndex)cbType.SelectedIndex);
		}

		private void handle_adjustColorRampControl1_ColorRampChanged(object sender, EventArgs e)
		{
			// The ramp caches its colours; colours picked on the buttons are written into its
			// array, so the cache is dropped before the preview reads it.
			adjustColorRampControl1.ColorRamp.Refresh();
			pnlPreview.Invalidate();
		}

		private void handle_pnlPreview_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				if (_colorCount <= 0)
					return;
				Color[] colors = adjustColorRampControl1.ColorRamp.GetColors(_colorCount, false);
				if (colors == null || colors.Length == 0)
					return;
				float width = (float)pnlPreview.ClientSize.Width / colors.Length;
				for (int i = 0; i < colors.Length; i++)
				{
					using (SolidBrush b = new SolidBrush(colors[i]))
						e.Graphics.FillRectangle(b, width * i, 0, width, pnlPreview.ClientSize.Height);
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_btnOK_Click(object sender, EventArgs e)
		{
			try
			{
				if (ckbAddToPalette.Checked)
				{
					PaletteManager.GetManager().GetColorRampPalette().Add(this.ColorRamp);
					_userDefinedSaved = true;
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void InitializeComponent()
		{
			this.cbType = new ComboBox();
			this.adjustColorRampControl1 = new AdjustColorRampControl();
			this.pnlPreview = new Panel();
			this.ckbAddToPalette = new CheckBox();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			// 
			// cbType
			// 
			this.cbType.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbType.Location = new Point(12, 12);
			this.cbType.Size = new Size(260, 21);
			this.cbType.Name = "cbType";
			// 
			// adjustColorRampControl1
			// 
			this.adjustColorRampControl1.Location = new Point(12, 42);
			this.adjustColorRampControl1.Size = new Size(260, 60);
			this.adjustColorRampControl1.Name = "adjustColorRampControl1";
			// 
			// pnlPreview
			// 
			this.pnlPreview.BackColor = Color.White;
			this.pnlPreview.BorderStyle = BorderStyle.FixedSingle;
			this.pnlPreview.Location = new Point(12, 110);
			this.pnlPreview.Size = new Size(260, 24);
			this.pnlPreview.Name = "pnlPreview";
			// 
			// ckbAddToPalette
			// 
			this.ckbAddToPalette.Location = new Point(12, 142);
			this.ckbAddToPalette.Size = new Size(260, 20);
			this.ckbAddToPalette.Name = "ckbAddToPalette";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new Point(116, 172);
			this.btnOK.Size = new Size(75, 23);
			this.btnOK.Name = "btnOK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(197, 172);
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.Name = "btnCancel";
			// 
			// frmColorRamp
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(284, 207);
			this.Controls.Add(this.cbType);
			this.Controls.Add(this.adjustColorRampControl1);
			this.Controls.Add(this.pnlPreview);
			this.Controls.Add(this.ckbAddToPalette);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.Name = "frmColorRamp";
			this.ResumeLayout(false);
		}
	}
}
