/*
 * Wraps MessageBox calls and one modal id dialog so GUI code can ask yes/no questions and show
 * errors, warnings and plain messages, with captions taken from GuiManager.StringTable by key or
 * from GuiManager.ProductName.
 */
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
	public class GuiMessages
	{
        public GuiMessages()
		{ }


		/// <summary>
		/// Returns true only when the user picks Yes.
		/// </summary>
		public static bool Ask(string msg)
		{
            return (MessageBox.Show(msg, GuiManager.StringTable.Get("MsgTitle_Question") , MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);
		}

		public static void ShowError(string msg)
		{
            MessageBox.Show(msg, GuiManager.StringTable.Get("MsgTitle_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
        public static void ShowError(string msg, string caption)
        {
            MessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowHint(string msg)
		{
            MessageBox.Show(msg, GuiManager.StringTable.Get("MsgTitle_Warning"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}

        public static void ShowMessage(string msg)
        {
            MessageBox.Show(msg, GuiManager.ProductName , MessageBoxButtons.OK);
        }


        public static bool OverwriteExistingFile(string filename) 
    	{
            // The filename goes to StringTable.Get together with the message key, so the prompt
            // text is built from both.
            DialogResult result = MessageBox.Show(GuiManager.StringTable.Get("Msg_OverwriteFile", filename), GuiManager.StringTable.Get("MsgTitle_Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);


			return result == DialogResult.Yes;
		}

        /// <summary>
        /// With a selection present it returns -2 without asking; otherwise Yes to the Msg_DoForAll
        /// prompt returns -3 and No returns -1.
        /// </summary>
        public static int RequestAssignKey(bool IsAnySelected)
        {
            if (IsAnySelected) return -2;
            DialogResult qryret = MessageBox.Show(GuiManager.StringTable.Get("Msg_DoForAll"), GuiManager.ProductName, MessageBoxButtons.YesNo);
            if (qryret == DialogResult.Yes) return -3; else return -1;
        }

        public static string RequestNewObjectId(Form OwnerForm, string LabelText, Api.Layer layer, CheckIdType chkType) 
        {
            // Stays empty unless the dialog closes with OK, so callers get an empty string for any
            // other dialog result.
            string resId = "";
            frmGetId frm = new frmGetId();
            frm.Init(LabelText, layer, chkType);
            frm.StartPosition = FormStartPosition.CenterScreen;
            if (frm.ShowDialog(OwnerForm) == DialogResult.OK)
                resId = frm.Id;
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here
            // after Id has been read.
            frm.Dispose();
            return resId;
        }

	}
}
