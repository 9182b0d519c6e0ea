namespace SymeLor.GeoMarketing.CACopyData
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Shows the progress of copying the additional data and lets the user cancel it.
    /// </summary>
    public partial class Progress : Form
    {
        /// <summary>
        /// raised when the user cancels copying
        /// </summary>
        public event EventHandler CancelAction;

        public Progress()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the progress bar and the texts and lets the form repaint
        /// </summary>
        /// <param name="max">number of steps</param>
        /// <param name="value">steps done</param>
        /// <param name="caption">what is done</param>
        /// <param name="text">the current item</param>
        public void Set(int max, int value, string caption, string text)
        {
            progressBar.Maximum = max;
            progressBar.Value = Math.Min(value, max);
            lblCaption.Text = caption;
            lblText.Text = text;
            Application.DoEvents();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            btnCancel.Enabled = false;
            if (CancelAction != null)
                CancelAction(this, EventArgs.Empty);
        }
    }
}
