/*
 * Edits label options in a modal dialog. The visibility range and connection pen are kept in
 * fields that only their sub-dialogs, opened from two buttons, replace. Distance, angle and the
 * three label flags are held by the input controls and read back through the properties. The
 * seven-argument Init runs the four-argument one, then reveals three extra checkboxes and enlarges
 * the form to fit them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
	/// <summary>
	/// Extended label settings of the LabelControl: visibility range, connection line pen, the
	/// minimum distance of line labels and the label angle. Init takes the current values; after
	/// OK the caller reads them back. A negative label distance (not a line layer) hides that
	/// setting and is returned unchanged; an undefined angle (NaN) stays NaN unless the user sets
	/// one; a null pen stays null unless the user picks one.
	/// </summary>
	internal class frmLabelSettings : Form
	{
		/// <summary>
		/// These start as the values passed to Init; only the two button handlers replace them.
		/// </summary>
		private VisibilityRange _visibilityRange;
		private RgPen _connectionPen;

		private Button btnVisibilityRange;
		private Button btnConnectionPen;
		private Label lblDistance;
		private NumericUpDown nudDistance;
		private CheckBox ckbAngle;
		private NumericUpDown nudAngle;
		private CheckBox ckbOverlapping;
		private CheckBox ckbLabelsOnTop;
		private CheckBox ckbConstantFonts;
		private Button btnOK;
		private Button btnCancel;

		public frmLabelSettings()
		{
			// Localised texts are set after InitializeComponent; the connection-pen button, the
			// angle box, OK, Cancel and the form title keep the fixed texts set there.
			InitializeComponent();

			this.btnVisibilityRange.Text = GuiStrings.Label_DefineVisibilityRange_Labels;
			this.lblDistance.Text = GuiStrings.ObjectProp_MapControlItem_MinimumLabelDistance;
			this.ckbOverlapping.Text = GuiStrings.ObjectProp_MapControlItem_LabelOverlappingControlActive;
			this.ckbLabelsOnTop.Text = GuiStrings.ObjectProp_MapControlItem_ShowLabelsOnTop;
			this.ckbConstantFonts.Text = GuiStrings.ObjectProp_MapControlItem_HasConstantFonts;
			this.btnVisibilityRange.Click += new EventHandler(handle_btnVisibilityRange_Click);
			this.btnConnectionPen.Click += new EventHandler(handle_btnConnectionPen_Click);
			this.ckbAngle.CheckedChanged += new EventHandler(handle_ckbAngle_CheckedChanged);
		}

		public void Init(VisibilityRange visibilityRange, RgPen connectionPen, int labelDistance, float labelAngle)
		{
			_visibilityRange = visibilityRange;
			_connectionPen = connectionPen;

			// A negative distance hides both the label and the box; a value above the box's
			// Maximum is cut down, so 25000 is shown as 10000.
			lblDistance.Visible = labelDistance >= 0;
			nudDistance.Visible = labelDistance >= 0;
			if (labelDistance >= 0)
				nudDistance.Value = Math.Min(nudDistance.Maximum, labelDistance);

			// CheckedChanged fires only when Checked actually changes, so Enabled is also set here
			// directly. Angles are clamped to the box's range: 400 becomes 360 and -500 becomes
			// -360.
			ckbAngle.Checked = !float.IsNaN(labelAngle);
			nudAngle.Enabled = ckbAngle.Checked;
			if (!float.IsNaN(labelAngle))
				nudAngle.Value = (decimal)Math.Max(-360f, Math.Min(360f, labelAngle));
		}

		/// <summary>
		/// The layer's label options as well (ChooseLabelFormatControl): overlap control, labels
		/// drawn on top and constant font size, shown below the other settings.
		/// </summary>
		public void Init(VisibilityRange visibilityRange, RgPen connectionPen, int labelDistance, float labelAngle,
			bool labelOverlappingControlActive, bool labelsOnTop, bool constantFonts)
		{
			Init(visibilityRange, connectionPen, labelDistance, labelAngle);
			ckbOverlapping.Checked = labelOverlappingControlActive;
			ckbLabelsOnTop.Checked = labelsOnTop;
			ckbConstantFonts.Checked = constantFonts;
			// Shows the three checkboxes and makes room for them. The 72 pixels are three 24-pixel
			// rows (y 130, 154, 178), which move OK and Cancel from y 136 to 208 and the client
			// height from 171 to 243.
			if (!ckbOverlapping.Visible)
			{
				ckbOverlapping.Visible = ckbLabelsOnTop.Visible = ckbConstantFonts.Visible = true;
				btnOK.Top += 72;
				btnCancel.Top += 72;
				ClientSize = new Size(ClientSize.Width, ClientSize.Height + 72);
			}
		}

		public bool LabelOverlappingControlActive
		{
			get { return ckbOverlapping.Checked; }
		}

		public bool LabelsOnTop
		{
			get { return ckbLabelsOnTop.Checked; }
		}

		public bool ConstantFonts
		{
			get { return ckbConstantFonts.Checked; }
		}

		public VisibilityRange VisibilityRange
		{
			get { return _visibilityRange; }
		}

		public RgPen ConnectionPen
		{
			get { return _connectionPen; }
		}

		/// <summary>
		/// -1 when the setting is hidden (no line layer).
		/// </summary>
		public int LabelDistance
		{
			get { return nudDistance.Visible ? (int)nudDistance.Value : -1; }
		}

		/// <summary>
		/// NaN when no angle is set.
		/// </summary>
		public float LabelAngle
		{
			get { return ckbAngle.Checked ? (float)nudAngle.Value : float.NaN; }
		}

		private void handle_btnVisibilityRange_Click(object sender, EventArgs e)
		{
			using (frmDefineVisibilityRange dialog = new frmDefineVisibilityRange())
			{
				dialog.SetDescriptionText(GuiStrings.Label_DefineVisibilityRange_Labels);
				dialog.VisibilityRange = _visibilityRange;
				// A cancelled sub-dialog leaves the previous range in place.
				if (dialog.ShowDialog(this) == DialogResult.OK)
					_visibilityRange = dialog.VisibilityRange;
			}
		}

		private void handle_btnConnectionPen_Click(object sender, EventArgs e)
		{
			using (SymeLor.GeoMarketing.Gui.Properties.PenDialog dialog = new SymeLor.GeoMarketing.Gui.Properties.PenDialog())
			{
				dialog.init();
				// Without a current pen, the dialog opens as init() left it.
				if (_connectionPen != null)
					dialog.SelectedPen = _connectionPen;
				if (dialog.ShowDialog(this) == DialogResult.OK && dialog.SelectedPen != null)
					_connectionPen = dialog.SelectedPen;
			}
		}

		private void handle_ckbAngle_CheckedChanged(object sender, EventArgs e)
		{
			// While unchecked, the angle box is disabled and LabelAngle ignores its value.
			nudAngle.Enabled = ckbAngle.Checked;
		}

		/// <summary>
		/// Fixed pixel layout: the three extra checkboxes start hidden, and OK and Cancel sit at y
		/// 136 until the seven-argument Init moves them down.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnVisibilityRange = new Button();
			this.btnConnectionPen = new Button();
			this.lblDistance = new Label();
			this.nudDistance = new NumericUpDown();
			this.ckbAngle = new CheckBox();
			this.nudAngle = new NumericUpDown();
			this.ckbOverlapping = new CheckBox();
			this.ckbLabelsOnTop = new CheckBox();
			this.ckbConstantFonts = new CheckBox();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			((System.ComponentModel.ISupportInitialize)(this.nudDistance)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAngle)).BeginInit();
			this.SuspendLayout();
			// 
			// btnVisibilityRange
			// 
			this.btnVisibilityRange.Location = new Point(12, 12);
			this.btnVisibilityRange.Size = new Size(260, 23);
			this.btnVisibilityRange.Name = "btnVisibilityRange";
			// 
			// btnConnectionPen
			// 
			this.btnConnectionPen.Location = new Point(12, 41);
			this.btnConnectionPen.Size = new Size(260, 23);
			this.btnConnectionPen.Name = "btnConnectionPen";
			this.btnConnectionPen.Text = "Connection line...";
			// 
			// lblDistance
			// 
			this.lblDistance.Location = new Point(12, 74);
			this.lblDistance.Size = new Size(180, 18);
			this.lblDistance.Name = "lblDistance";
			// 
			// nudDistance
			// 
			this.nudDistance.Location = new Point(200, 72);
			this.nudDistance.Size = new Size(72, 20);
			this.nudDistance.Maximum = 10000;
			this.nudDistance.Name = "nudDistance";
			// 
			// ckbAngle
			// 
			this.ckbAngle.Location = new Point(12, 100);
			this.ckbAngle.Size = new Size(180, 20);
			this.ckbAngle.Name = "ckbAngle";
			this.ckbAngle.Text = "Angle";
			// 
			// nudAngle
			// 
			this.nudAngle.Location = new Point(200, 100);
			this.nudAngle.Size = new Size(72, 20);
			this.nudAngle.Minimum = -360;
			this.nudAngle.Maximum = 360;
			this.nudAngle.DecimalPlaces = 1;
			this.nudAngle.Name = "nudAngle";
			// 
			// ckbOverlapping, ckbLabelsOnTop, ckbConstantFonts (shown by the second Init only)
			// 
			this.ckbOverlapping.Location = new Point(12, 130);
			this.ckbOverlapping.Size = new Size(260, 20);
			this.ckbOverlapping.Name = "ckbOverlapping";
			this.ckbOverlapping.Visible = false;
			this.ckbLabelsOnTop.Location = new Point(12, 154);
			this.ckbLabelsOnTop.Size = new Size(260, 20);
			this.ckbLabelsOnTop.Name = "ckbLabelsOnTop";
			this.ckbLabelsOnTop.Visible = false;
			this.ckbConstantFonts.Location = new Point(12, 178);
			this.ckbConstantFonts.Size = new Size(260, 20);
			this.ckbConstantFonts.Name = "ckbConstantFonts";
			this.ckbConstantFonts.Visible = false;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new Point(116, 136);
			this.btnOK.Size = new Size(75, 23);
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(197, 136);
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = "Cancel";
			// 
			// frmLabelSettings
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(284, 171);
			this.Controls.Add(this.btnVisibilityRange);
			this.Controls.Add(this.btnConnectionPen);
			this.Controls.Add(this.lblDistance);
			this.Controls.Add(this.nudDistance);
			this.Controls.Add(this.ckbAngle);
			this.Controls.Add(this.nudAngle);
			this.Controls.Add(this.ckbOverlapping);
			this.Controls.Add(this.ckbLabelsOnTop);
			this.Controls.Add(this.ckbConstantFonts);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.Name = "frmLabelSettings";
			this.Text = "Label settings";
			((System.ComponentModel.ISupportInitialize)(this.nudDistance)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAngle)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
