using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Shows the state of the installed licence as the licence check reports it. It only shows
	/// it: it neither makes nor changes a licence.
	/// </summary>
	internal class frmLicense : DefaultModalFormBase
	{
		private Label lblState;
		private Button btnClose;

		public frmLicense()
		{
			lblState = new Label();
			btnClose = new Button();
			SuspendLayout();
			lblState.Location = new Point(10, 12);
			lblState.Size = new Size(300, 60);
			btnClose.DialogResult = DialogResult.Cancel;
			btnClose.Location = new Point(235, 80);
			btnClose.Text = GuiManager.StringTable.Get("ButtonText_Close");
			Controls.Add(lblState);
			Controls.Add(btnClose);
			AcceptButton = btnClose;
			CancelButton = btnClose;
			ClientSize = new Size(320, 112);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			Text = GuiManager.StringTable.Get("frmLicense_Caption");
			ResumeLayout(false);

			LicenseData license = LicenseManager.CheckLicense(null);
			if (license.Status == LicenseStatus.Known_Valid)
				lblState.Text = GuiManager.StringTable.Get("LicenseValidUntil", license.Expires.ToShortDateString());
			else
				lblState.Text = GuiManager.StringTable.Get("LicenseInvalid");
		}
	}
}
