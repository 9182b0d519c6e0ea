/*
 * Builds a fixed-size modal dialog with one text box, labelled and captioned from the string
 * table. A caller may prefill it through StringConstant and reads it back after OK.
 */
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Asks for a text constant of a formula (frmSetFormula): the text itself, without quotes.
	/// </summary>
	internal class frmGetStringConstant : DefaultModalFormBase
	{
		private Label lblValue;
		private TextBox tbValue;
		private Button btnOK;
		private Button btnCancel;

		public frmGetStringConstant()
		{
			lblValue = new Label();
			tbValue = new TextBox();
			btnOK = new Button();
			btnCancel = new Button();
			SuspendLayout();
			lblValue.AutoSize = true;
			lblValue.Location = new Point(10, 12);
			lblValue.Text = GuiManager.StringTable.Get("FormulaString");
			tbValue.Location = new Point(10, 32);
			tbValue.Size = new Size(260, 20);
			btnOK.DialogResult = DialogResult.OK;
			btnOK.Location = new Point(114, 64);
			btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(195, 64);
			btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
			Controls.AddRange(new Control[] { lblValue, tbValue, btnOK, btnCancel });
			// Enter and Escape close the dialog with OK or Cancel through the buttons'
			// DialogResult, and no check runs before closing.
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			ClientSize = new Size(280, 96);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			Text = GuiManager.StringTable.Get("GetTextConstant");
			ResumeLayout(false);
			PerformLayout();
		}

		/// <summary>
		/// Passes the text through unchanged, with no trimming, so an empty text is returned as an
		/// empty constant. Setting null shows an empty box.
		/// </summary>
		public string StringConstant
		{
			get { return tbValue.Text; }
			set { tbValue.Text = value ?? ""; }
		}
	}
}
