using System;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Properties
{
	/// <summary>
	/// A modal dialog showing one format control above an OK and a Cancel button.
	/// </summary>
	internal class FormatDialogBase : SymeLor.GeoMarketing.Shared.DefaultModalFormBase
	{
		private Panel pnlButtons;
		private Button btnOK;
		private Button btnCancel;

		protected FormatDialogBase()
		{
			pnlButtons = new Panel();
			btnOK = new Button();
			btnCancel = new Button();
			SuspendLayout();
			btnOK.DialogResult = DialogResult.OK;
			btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			btnOK.Size = new Size(75, 23);
			btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
			btnCancel.Size = new Size(75, 23);
			btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			pnlButtons.Dock = DockStyle.Bottom;
			pnlButtons.Height = 34;
			pnlButtons.Controls.Add(btnOK);
			pnlButtons.Controls.Add(btnCancel);
			Controls.Add(pnlButtons);
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			ShowInTaskbar = false;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new Size(260, 300);
			ResumeLayout(false);
			layoutButtons();
			pnlButtons.Resize += new EventHandler(handle_pnlButtons_Resize);
		}

		/// <summary>
		/// Shows the format control in the space above the buttons.
		/// </summary>
		protected void AddFormatControl(Control control)
		{
			control.Dock = DockStyle.Fill;
			Controls.Add(control);
			control.BringToFront();
		}

		/// <summary>
		/// A double click on a palette entry takes it and closes the dialog.
		/// </summary>
		protected void handle_ItemDoubleClicked(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		private void layoutButtons()
		{
			btnCancel.Location = new Point(pnlButtons.Width - btnCancel.Width - 8, 5);
			btnOK.Location = new Point(btnCancel.Left - btnOK.Width - 6, 5);
		}

		private void handle_pnlButtons_Resize(object sender, EventArgs e)
		{
			layoutButtons();
		}
	}
}
