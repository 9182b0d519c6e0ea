using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Asks for a number constant of a formula (frmSetFormula). The number is typed in the user's
	/// culture and given back in the formula's form (invariant culture); OK keeps the dialog
	/// open while the text is no number.
	/// </summary>
	internal class frmGetNumericConstant : DefaultModalFormBase
	{
		private Label lblValue;
		private TextBox tbValue;
		private Button btnOK;
		private Button btnCancel;

		public frmGetNumericConstant()
		{
			lblValue = new Label();
			tbValue = new TextBox();
			btnOK = new Button();
			btnCancel = new Button();
			SuspendLayout();
			lblValue.AutoSize = true;
			lblValue.Location = new Point(10, 12);
			lblValue.Text = GuiManager.StringTable.Get("FormulaNumericConstant");
			tbValue.Location = new Point(10, 32);
			tbValue.Size = new Size(260, 20);
			btnOK.DialogResult = DialogResult.OK;
			btnOK.Location = new Point(114, 64);
			btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(195, 64);
			btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
			Controls.AddRange(new Control[] { lblValue, tbValue, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			ClientSize = new Size(280, 96);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			Text = GuiManager.StringTable.Get("GetNumericConstant");
			FormClosing += new FormClosingEventHandler(handle_FormClosing);
			ResumeLayout(false);
			PerformLayout();
		}

		/// <summary>
		/// The number in the formula's form, e.g. "1234.5"; set, it is shown in the user's form.
		/// </summary>
		public string NumericConstant
		{
			get
			{
				double value;
				if (double.TryParse(tbValue.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
					return value.ToString("R", CultureInfo.InvariantCulture);
				return tbValue.Text;
			}
			set
			{
				double number;
				if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
					tbValue.Text = number.ToString(CultureInfo.CurrentCulture);
				else
					tbValue.Text = value ?? "";
			}
		}

		private void handle_FormClosing(object sender, FormClosingEventArgs e)
		{
			double value;
			if (DialogResult == DialogResult.OK && !double.TryParse(tbValue.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
			{
				e.Cancel = true;
				GuiMessages.ShowError(GuiManager.StringTable.Get("FormulaInvalid"), GuiManager.StringTable.Get("FormulaInvalidCaption"));
			}
		}
	}
}
