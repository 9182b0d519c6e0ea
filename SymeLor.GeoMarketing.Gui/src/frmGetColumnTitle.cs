/*
 * Builds a fixed-size modal dialog with one text box; its label, buttons and caption come from the
 * string table. A caller may set Title to prefill the box before showing the dialog, then reads
 * Title back after OK.
 */
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Asks for the title of a column.
	/// </summary>
	internal class frmGetColumnTitle : DefaultModalFormBase
	{
		private Label lblTitle;
		private TextBox tbTitle;
		private Button btnOK;
		private Button btnCancel;

		public frmGetColumnTitle()
		{
			lblTitle = new Label();
			tbTitle = new TextBox();
			btnOK = new Button();
			btnCancel = new Button();
			SuspendLayout();
			lblTitle.AutoSize = true;
			lblTitle.Location = new Point(10, 12);
			lblTitle.Text = GuiManager.StringTable.Get("frmGetColumnTitle_Title");
			tbTitle.Location = new Point(10, 32);
			tbTitle.Size = new Size(260, 20);
			btnOK.DialogResult = DialogResult.OK;
			btnOK.Location = new Point(114, 64);
			btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(195, 64);
			btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
			Controls.AddRange(new Control[] { lblTitle, tbTitle, btnOK, btnCancel });
			// Enter clicks OK and Escape clicks Cancel. Both buttons close the dialog through
			// their DialogResult, and no handler checks the text first.
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			ClientSize = new Size(280, 96);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			Text = GuiManager.StringTable.Get("frmGetColumnTitle_Caption");
			ResumeLayout(false);
			PerformLayout();
		}

		/// <summary>
		/// Reads and writes the text box directly, with no trimming or check, so an empty or blank
		/// title comes back exactly as typed.
		/// </summary>
		public string Title
		{
			get { return tbTitle.Text; }
			set { tbTitle.Text = value; }
		}
	}
}
