/*
 * Shows an error report read-only and leaves saving and mailing to the two delegates passed to its
 * constructor, so the form never writes a file or sends mail itself. The out-of-memory flag picks
 * which of two messages the label shows. Close is both the accept and the cancel button, so Enter
 * and Escape also close the form with OK.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Shows the report of an unexpected error; it can be saved to a file or mailed with the
    /// handlers the exception manager hands in.
    /// </summary>
    internal class frmUnexpectedException : DefaultModalFormBase
    {
        private readonly ExceptionManager.SaveErrorReportDelegate _Save;
        private readonly ExceptionManager.SendMailDelegate _Send;
        private readonly string _ErrorText;
        private Label lblInfo;
        private TextBox txtError;
        private Button btnSave;
        private Button btnSend;
        private Button btnClose;

        public frmUnexpectedException(ExceptionManager.SaveErrorReportDelegate save, ExceptionManager.SendMailDelegate send, string errorText, bool isOutOfMemoryException)
        {
            InitializeComponent();
            _Save = save;
            _Send = send;
            // Both click handlers pass this stored text rather than reading the text box.
            _ErrorText = errorText;
            txtError.Text = errorText;
            lblInfo.Text = isOutOfMemoryException
                ? "The program ran out of memory. Please save your work and restart the program."
                : "An unexpected error occurred.";
        }

        private void Handle_btnSave_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "Text (*.txt)|*.txt";
                dlg.FileName = "ErrorReport.txt";
                // Cancelling the dialog skips the delegate, so nothing is saved and the form stays
                // open.
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    _Save(_ErrorText, dlg.FileName);
            }
        }

        private void Handle_btnSend_Click(object sender, EventArgs e)
        {
            _Send(_ErrorText, false, true);
        }

        private void InitializeComponent()
        {
            this.lblInfo = new Label();
            this.txtError = new TextBox();
            this.btnSave = new Button();
            this.btnSend = new Button();
            this.btnClose = new Button();
            this.SuspendLayout();
            this.lblInfo.Location = new System.Drawing.Point(12, 9);
            this.lblInfo.Size = new System.Drawing.Size(460, 30);
            this.txtError.Location = new System.Drawing.Point(12, 42);
            this.txtError.Size = new System.Drawing.Size(460, 200);
            this.txtError.Multiline = true;
            this.txtError.ReadOnly = true;
            this.txtError.ScrollBars = ScrollBars.Both;
            this.txtError.Name = "txtError";
            this.btnSave.Location = new System.Drawing.Point(235, 252);
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.Name = "btnSave";
            this.btnSave.Text = "Save...";
            this.btnSave.Click += new EventHandler(Handle_btnSave_Click);
            this.btnSend.Location = new System.Drawing.Point(316, 252);
            this.btnSend.Size = new System.Drawing.Size(75, 23);
            this.btnSend.Name = "btnSend";
            this.btnSend.Text = "Send...";
            this.btnSend.Click += new EventHandler(Handle_btnSend_Click);
            this.btnClose.DialogResult = DialogResult.OK;
            this.btnClose.Location = new System.Drawing.Point(397, 252);
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.Name = "btnClose";
            this.btnClose.Text = "Close";
            this.AcceptButton = this.btnClose;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(484, 287);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.txtError);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.btnClose);
            this.Name = "frmUnexpectedException";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Error";
            this.ResumeLayout(false);
        }
    }
}
