/*
 * Shows the transfer summary as the last wizard step and writes the result into the target layer
 * when the step is validated. Showing the step fills the text box and starts a 500 ms timer that
 * refreshes it, so the summary can change while the transfer still runs. Validating or going back
 * stops the timer. Initialize must supply the handler before the step is shown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui.DynamicWizard;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer
{
    /// <summary>
    /// Last step of the data transfer wizard: shows what the transfer will write (refreshed while
    /// the transfer still runs) and, on finishing, writes the result into the target layer.
    /// </summary>
    internal class TransferFinished : BaseExteriorStep
    {
        private TransferHandler _TransferHandler;
        private TextBox tbResult;
        private Timer timer1;

        public TransferFinished()
        {
            InitializeComponent();
            StepTitle = GuiManager.StringTable.Get("DynamicDataTransfer_TransferFinished_Title");
            StepDescription = GuiManager.StringTable.Get("DynamicDataTransfer_TransferFinished_Description");
        }

        internal void Initialize(TransferHandler transferHandler)
        {
            _TransferHandler = transferHandler;
        }

        private void InitializeComponent()
        {
            this.tbResult = new TextBox();
            this.timer1 = new Timer();
            this.SuspendLayout();
            this.tbResult.Location = new Point(8, 8);
            this.tbResult.Size = new Size(308, 297);
            this.tbResult.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tbResult.Multiline = true;
            this.tbResult.ReadOnly = true;
            this.tbResult.ScrollBars = ScrollBars.Vertical;
            this.tbResult.Name = "tbResult";
            this.timer1.Interval = 500;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            this.BackColor = Color.White;
            this.Controls.Add(this.tbResult);
            this.Name = "TransferFinished";
            this.ShowStep += new ShowStepEventHandler(this.TransferFinished_ShowStep);
            this.ValidateStep += new CancelEventHandler(this.TransferFinished_ValidateStep);
            this.ResumeLayout(false);
        }

        private void TransferFinished_ShowStep(object sender, ShowStepEventArgs e)
        {
            // The wizard is asked for the previous step each time this step is shown.
            PreviousStep = ((DynamicDataTransferWizard)Wizard).GetPreviousStep(this);
            ShowResult();
            timer1.Start();
        }

        /// <summary>The result is written only once the transfer has stopped running.</summary>
        private void TransferFinished_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                if (_TransferHandler.ImportInProgress)
                {
                    e.Cancel = true;
                    return;
                }
                // The timer is stopped only after the in-progress check passes, so a refused step
                // keeps refreshing.
                timer1.Stop();
                _TransferHandler.WriteResult();
            }
            catch (Exception ex)
            {
                // A failed write keeps the wizard on this step.
                e.Cancel = true;
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        protected override void OnBack()
        {
            timer1.Stop();
            base.OnBack();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Ticks that arrive while the step has no wizard are ignored.
            if (Wizard == null)
                return;
            ShowResult();
        }

        private void ShowResult()
        {
            // Line endings are normalised to CRLF so the multiline box breaks lines; "a\nb" and
            // "a\r\nb" both become "a\r\nb". The text is only reassigned when it differs.
            string text = _TransferHandler.GetResultString().Replace("\r\n", "\n").Replace("\n", "\r\n");
            if (tbResult.Text != text)
                tbResult.Text = text;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timer1.Dispose();
            base.Dispose(disposing);
        }
    }
}
