using System;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// The log window of AppLog: a read-only text box that the log lines are appended to.
    /// </summary>
    public class frmLog : Form
    {
        private TextBox txtLog;

        public frmLog()
        {
            txtLog = new TextBox();
            txtLog.Multiline = true;
            txtLog.ReadOnly = true;
            txtLog.ScrollBars = ScrollBars.Both;
            txtLog.WordWrap = false;
            txtLog.Dock = DockStyle.Fill;
            Controls.Add(txtLog);
            Text = "Log";
            Width = 600;
            Height = 400;
        }

        /// <summary>
        /// Appends s as it is; a "\n" in it starts a new line.
        /// </summary>
        public void WriteLine(string s)
        {
            txtLog.AppendText(s.Replace("\n", Environment.NewLine));
        }
    }
}
