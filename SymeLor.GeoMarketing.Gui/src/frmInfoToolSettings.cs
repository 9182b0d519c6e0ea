using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using GeoLengthUnit = SymeLor.GeoMarketing.Api.GeoLengthUnit;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// The settings of the info tool: the radius and the buffer width of the areas it reports
	/// on, and the drive distance and drive time of its drive-time areas. The distances are kept in
	/// metres and shown in the distance display unit, as the ribbon captions show them.
	/// </summary>
	internal class frmInfoToolSettings : DefaultModalFormBase
	{
		private NumericUpDown nudRadius;
		private NumericUpDown nudBuffer;
		private NumericUpDown nudDriveDistance;
		private NumericUpDown nudDriveTime;
		private Button btnOK;
		private Button btnCancel;

		public frmInfoToolSettings()
		{
			SuspendLayout();
			string unit = GuiTools.GetDistanceUnitString(GuiManager.RegioApplication.Settings.DistanceDisplayUnits);
			nudRadius = addRow(0, "frmInfoToolSettings_Radius", unit);
			nudBuffer = addRow(1, "frmInfoToolSettings_Buffer", unit);
			nudDriveDistance = addRow(2, "frmInfoToolSettings_DriveDistance", unit);
			nudDriveTime = addRow(3, "frmInfoToolSettings_DriveTime", GuiManager.StringTable.Get("str_Minutes_short"));
			// the boxes stand right of the widest label (its unit included), the buttons and the form's width follow them
			int left = 20 + Controls.OfType<Label>().Max(l => l.PreferredWidth);
			foreach (NumericUpDown nud in Controls.OfType<NumericUpDown>())
				nud.Left = left;
			btnOK = new Button();
			btnCancel = new Button();
			btnOK.DialogResult = DialogResult.OK;
			btnOK.Location = new Point(left - 66, 132);
			btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(left + 15, 132);
			btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
			Controls.Add(btnOK);
			Controls.Add(btnCancel);
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			ClientSize = new Size(left + 100, 164);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			Text = GuiManager.StringTable.Get("frmInfoToolSettings_Caption");
			ResumeLayout(false);
			PerformLayout();
		}

		private NumericUpDown addRow(int row, string textKey, string unit)
		{
			Label label = new Label();
			label.AutoSize = true;
			label.Location = new Point(10, 14 + row * 28);
			label.Text = GuiManager.StringTable.Get(textKey) + " (" + unit + ")";
			NumericUpDown nud = new NumericUpDown();
			nud.DecimalPlaces = 2;
			nud.Maximum = 100000;
			nud.Top = 12 + row * 28;
			nud.Size = new Size(90, 20);
			nud.ValueChanged += delegate { nud.Tag = null; };
			Controls.Add(label);
			Controls.Add(nud);
			return nud;
		}

		private static void set(NumericUpDown nud, float value)
		{
			nud.Value = System.Math.Max(nud.Minimum, System.Math.Min(nud.Maximum, (decimal)value));
		}

		private static float shown(float metres)
		{
			return (float)ApiTools.ConvertDistanceUnits(metres, GeoLengthUnit.Meter, GuiManager.RegioApplication.Settings.DistanceDisplayUnits);
		}

		/// <summary>The metres the box was set to while it still shows them (no round trip through the display unit),
		/// else its value converted to metres.</summary>
		private static float metres(NumericUpDown nud)
		{
			return nud.Tag != null ? (float)nud.Tag : (float)ApiTools.ConvertDistanceUnits((double)nud.Value, GuiManager.RegioApplication.Settings.DistanceDisplayUnits, GeoLengthUnit.Meter);
		}

		public float Radius
		{
			get { return metres(nudRadius); }
			set { set(nudRadius, shown(value)); nudRadius.Tag = value; }
		}

		public float Buffer
		{
			get { return metres(nudBuffer); }
			set { set(nudBuffer, shown(value)); nudBuffer.Tag = value; }
		}

		public float DriveDistance
		{
			get { return metres(nudDriveDistance); }
			set { set(nudDriveDistance, shown(value)); nudDriveDistance.Tag = value; }
		}

		public float DriveTime
		{
			get { return (float)nudDriveTime.Value; }
			set { set(nudDriveTime, value); }
		}
	}
}
