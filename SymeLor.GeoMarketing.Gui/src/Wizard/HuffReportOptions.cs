/*
 * Shows the handler's stored author and logo when the step appears, checks them and writes them
 * back when it is left, then runs the handler's Execute with a temporary progress control laid
 * over the step. During the outermost progress, the wizard's Cancel button is wired to cancel that
 * control, and the wiring is removed when that progress ends. HuffHandler must be set before the
 * step is shown or left, because both handlers dereference it without a check.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Huff wizard step for the report: the author named in it and the logo image printed in its
    /// header (an empty path uses the default logo). Leaving it runs the model.
    /// </summary>
    internal class HuffReportOptions : BaseInteriorStep
    {
        private Label lbAuthor;
        private TextBox tbAuthor;
        private Label lbLogo;
        private TextBox tbLogo;
        private Button btnLogo;
        private HuffHandler _HuffHandler;
        private ProgressControl _ProgressControl;

        public HuffHandler HuffHandler
        {
            get { return _HuffHandler; }
            set { _HuffHandler = value; }
        }

        public HuffReportOptions()
        {
            InitializeComponent();
            StepTitle = GuiManager.StringTable.Get("HuffReportOptionsStepTitle");
            StepDescription = GuiManager.StringTable.Get("HuffReportOptionsStepDescription");
            lbAuthor.Text = GuiManager.StringTable.Get("HuffReportOptions_Author");
            lbLogo.Text = GuiManager.StringTable.Get("HuffReportOptions_Logo");
        }

        private void InitializeComponent()
        {
            this.lbAuthor = new Label();
            this.tbAuthor = new TextBox();
            this.lbLogo = new Label();
            this.tbLogo = new TextBox();
            this.btnLogo = new Button();
            this.SuspendLayout();
            this.lbAuthor.Location = new Point(16, 80);
            this.lbAuthor.Size = new Size(400, 20);
            this.tbAuthor.Location = new Point(16, 102);
            this.tbAuthor.Size = new Size(400, 20);
            this.tbAuthor.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbAuthor.Name = "tbAuthor";
            this.lbLogo.Location = new Point(16, 136);
            this.lbLogo.Size = new Size(400, 20);
            this.tbLogo.Location = new Point(16, 158);
            this.tbLogo.Size = new Size(360, 20);
            this.tbLogo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbLogo.Name = "tbLogo";
            this.btnLogo.Location = new Point(382, 156);
            this.btnLogo.Size = new Size(30, 23);
            this.btnLogo.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnLogo.Text = "...";
            this.btnLogo.Name = "btnLogo";
            this.btnLogo.Click += new EventHandler(this.btnLogo_Click);
            this.BackColor = Color.White;
            this.Controls.AddRange(new Control[] { lbAuthor, tbAuthor, lbLogo, tbLogo, btnLogo });
            this.Name = "HuffReportOptions";
            this.ShowStep += new ShowStepEventHandler(this.HuffReportOptions_ShowStep);
            this.ValidateStep += new CancelEventHandler(this.HuffReportOptions_ValidateStep);
            this.ResumeLayout(false);
        }

        private void HuffReportOptions_ShowStep(object sender, ShowStepEventArgs e)
        {
            // The null fallbacks make an unset author or logo show as an empty box.
            tbAuthor.Text = _HuffHandler.Author ?? "";
            tbLogo.Text = _HuffHandler.Logo ?? "";
        }

        /// <summary>A logo path that names no file keeps the wizard on this step.</summary>
        private void HuffReportOptions_ValidateStep(object sender, CancelEventArgs e)
        {
            // After trimming, a path of only spaces counts as no logo. The trimmed path is what
            // gets stored, while the author is stored exactly as typed.
            string logo = tbLogo.Text.Trim();
            if (logo != "" && !File.Exists(logo))
            {
                GuiMessages.ShowError(GuiManager.StringTable.Get("Msg_CannotOpenFile", logo));
                e.Cancel = true;
                return;
            }
            _HuffHandler.Author = tbAuthor.Text;
            _HuffHandler.Logo = logo;

            // The model runs when the last settings step is left, as the circle wizard's data step
            // runs its handler; the finished step shows its summary. A failed run keeps the wizard
            // on this step (Execute tells the user why).
            _ProgressControl = new ProgressControl();
            // Filling the step and bringing the control to the front covers the author and logo
            // inputs for the length of the run.
            _ProgressControl.Dock = DockStyle.Fill;
            Controls.Add(_ProgressControl);
            _ProgressControl.BringToFront();
            _ProgressControl.ProgressStarted += new ProgressHandler(progressControl_ProgressStarted);
            _ProgressControl.ProgressEnd += new ProgressHandler(progressControl_ProgressEnd);
            try
            {
                // A false return from Execute sets Cancel, so the wizard stays on this step.
                e.Cancel = !_HuffHandler.Execute(_ProgressControl);
            }
            finally
            {
                // The finally block runs whether Execute returns or throws. Either way the
                // handlers are detached and the control is removed and disposed, and an exception
                // still reaches whoever raised ValidateStep.
                _ProgressControl.ProgressStarted -= new ProgressHandler(progressControl_ProgressStarted);
                _ProgressControl.ProgressEnd -= new ProgressHandler(progressControl_ProgressEnd);
                Controls.Remove(_ProgressControl);
                _ProgressControl.Dispose();
                // Clearing the field makes a late Cancel click skip the Cancel call once the run
                // is over.
                _ProgressControl = null;
            }
        }

        // While the run's progress goes only Cancel can be pressed, and Cancel stops the run, as
        // in the circle wizard's data step. Only the run's outer progress counts: its parts start
        // and end inside it, and the run steps on between them.
        private void progressControl_ProgressStarted(Progress prg)
        {
            try
            {
                if (!prg.IsRoot) return;
                Wizard.EnableProgress();
                // This is undone in progressControl_ProgressEnd, where a new delegate for the same
                // method removes the matching subscription.
                Wizard.CancelClicked += new EventHandler(Wizard_CancelClicked);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void Wizard_CancelClicked(object sender, EventArgs e)
        {
            try
            {
                if (_ProgressControl != null)
                {
                    _ProgressControl.Cancel();
                }
                // The buttons are re-enabled right after the cancel request, whether or not a run
                // was active.
                Wizard.EnableButtons(true);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void progressControl_ProgressEnd(Progress prg)
        {
            try
            {
                if (!prg.IsRoot) return;
                Wizard.DisableProgress();
                Wizard.CancelClicked -= new EventHandler(Wizard_CancelClicked);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void btnLogo_Click(object sender, EventArgs e)
        {
            try
            {
                using (OpenFileDialog dlg = new OpenFileDialog())
                {
                    dlg.Filter = GuiManager.StringTable.Get("DlgFilter_Pictures");
                    // The dialog starts at the current path only when that file exists.
                    if (File.Exists(tbLogo.Text)) dlg.FileName = tbLogo.Text;
                    // Any result other than OK leaves the text unchanged; the path is checked only
                    // when the step is left.
                    if (dlg.ShowDialog(this) == DialogResult.OK) tbLogo.Text = dlg.FileName;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
    }
}
