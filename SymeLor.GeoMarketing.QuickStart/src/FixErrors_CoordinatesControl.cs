using System;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.Misc;

namespace SymeLor.GeoMarketing.QuickStart
{
	/// <summary>
	/// This is a control for assigning the position of a record whose coordinates could not be
	/// read. FixErrorsControl hands it the coordinate texts of the active error; the button passes
	/// them on as degrees.
	/// </summary>
	internal class FixErrors_CoordinatesControl : System.Windows.Forms.UserControl
	{
		IImportSettings _importSettings;

		float _longtitude;
		float _latitude;

		private GroupBox grpCoordinates;
		private UltraButton btnGeocodeLocation;

		public FixErrors_CoordinatesControl()
		{
			grpCoordinates = new GroupBox();
			btnGeocodeLocation = new UltraButton();
			grpCoordinates.Dock = DockStyle.Fill;
			grpCoordinates.TabStop = false;
			btnGeocodeLocation.Dock = DockStyle.Bottom;
			btnGeocodeLocation.Cursor = Cursors.Hand;
			btnGeocodeLocation.Enabled = false;
			btnGeocodeLocation.Click += new EventHandler(Handle_btnGeocodeLocation_Click);
			grpCoordinates.Controls.Add(btnGeocodeLocation);
			Controls.Add(grpCoordinates);
			Size = new Size(300, 160);
		}

		public void Initialize(IImportSettings importSettings)
		{
			_importSettings = importSettings;
		}

		/// <summary>
		/// Texts that are no coordinates in range disable the button.
		/// </summary>
		public void SetCoordinates(string longtitude, string latitude)
		{
			bool valid = QuickStartTools.ConvertStringsToFloatCoordinates(longtitude, latitude, out _longtitude, out _latitude);
			btnGeocodeLocation.Enabled = valid;
			btnGeocodeLocation.Text = valid ? QuickStartTools.GetLocalString("FixErrorsCoordinates_btnGeocode_Text", longtitude, latitude) : "";
		}

		public void DisableAll()
		{
			grpCoordinates.Enabled = false;
		}

		private void Handle_btnGeocodeLocation_Click(object sender, EventArgs e)
		{
			if (GeocodeClicked != null)
				GeocodeClicked(_longtitude, _latitude);
		}

		public event GeocodeClickedHandler GeocodeClicked;
		internal delegate void GeocodeClickedHandler(float longtitude, float latitude);
	}
}
