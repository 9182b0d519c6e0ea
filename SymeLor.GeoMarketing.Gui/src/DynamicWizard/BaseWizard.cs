/*
 * A wizard dialog that shows one named step at a time, optionally beside a worker control shared
 * by any steps that name it. LoadSteps handlers fill Steps and Workers when the form loads, and
 * then the step named by FirstStepName is shown. MoveNext and MoveBack choose the target step and
 * keep a history stack of steps left going forward, while ShowStep swaps the controls, updates the
 * header and buttons, and notifies the step. Button clicks are raised as events, and step handlers
 * only hear the click when their step is the one shown at that moment.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.DynamicWizard
{
    /// <summary>
    /// Wizard dialog of the dynamic wizards: a header with logo, title and description of the shown step,
    /// the step beside the worker it names (a shared panel that previews the data), and the button row
    /// (Back, Next/Finish, Finish now, Cancel, Help). Steps and workers are added by name in LoadSteps;
    /// the first step shown is FirstStepName.
    /// </summary>
    internal class BaseWizard : Form
    {
        /// <summary>
        /// Tells a step whether it is entered moving forward or back.
        /// </summary>
        internal enum StepDirection
        {
            NextStep,
            PreviousStep
        }

        public event EventHandler LoadSteps;
        public event EventHandler NextClicked;
        public event EventHandler BackClicked;
        public event EventHandler FinishClicked;
        public event EventHandler FinishNowClicked;
        public event EventHandler CancelClicked;

        protected string _HelpTopic;

        protected Panel panel1;
        protected PictureBox pbLogo;
        protected Label lbTitle;
        protected Label lbDescription;
        protected Panel panelStep;
        protected Panel bottomPanel;
        protected Button back;
        protected Button next;
        protected Button finishNow;
        protected Button cancel;
        protected Button help;

        /// <summary>
        /// Steps looked up by name; ShowStep throws ArgumentException for a name that is not found
        /// here.
        /// </summary>
        private readonly WizardStepDictionary _Steps = new WizardStepDictionary();
        private readonly Dictionary<string, BaseWorker> _Workers = new Dictionary<string, BaseWorker>();
        private BaseWorker _CurrentWorker;
        /// <summary>
        /// Names of steps left through MoveNext, newest on top; MoveBack pops them when a step
        /// gives no PreviousStep.
        /// </summary>
        private readonly Stack<string> _History = new Stack<string>();
        private string _FirstStepName = "";
        private string _CurrentStepName;
        private Image _SideBarImage;
        private Image _SideBarLogo;
        /// <summary>
        /// Next is enabled only when both flags are true, so a step's NextEnabled choice survives a
        /// call to EnableButtons(false) and is restored by EnableButtons(true).
        /// </summary>
        private bool _ButtonsEnabled = true;
        private bool _NextEnabled = true;

        public BaseWizard()
        {
            InitializeComponent();
        }

        #region Properties

        public WizardStepDictionary Steps
        {
            get { return _Steps; }
        }

        public Dictionary<string, BaseWorker> Workers
        {
            get { return _Workers; }
        }

        public string FirstStepName
        {
            get { return _FirstStepName; }
            set { _FirstStepName = value; }
        }

        public BaseStep CurrentStep
        {
            // Null until the first ShowStep runs, which happens in OnLoad.
            get { return _CurrentStepName != null ? _Steps[_CurrentStepName] : null; }
        }

        public Image Logo
        {
            get { return pbLogo.Image; }
            set { pbLogo.Image = value; }
        }

        public Image SideBarImage
        {
            get { return _SideBarImage; }
            set { _SideBarImage = value; }
        }

        public Image SideBarLogo
        {
            get { return _SideBarLogo; }
            set { _SideBarLogo = value; }
        }

        public bool FinishNowButtonVisible
        {
            get { return finishNow.Visible; }
            set { finishNow.Visible = value; }
        }

        public string NextButtonText
        {
            get { return next.Text; }
            set { next.Text = value; }
        }

        public bool NextEnabled
        {
            get { return _NextEnabled; }
            set { _NextEnabled = value; next.Enabled = value && _ButtonsEnabled; }
        }

        public bool CancelEnabled
        {
            get { return cancel.Enabled; }
            set { cancel.Enabled = value; }
        }

        #endregion

        #region Steps

        public BaseStep GetStep(string name)
        {
            return name != null ? _Steps[name] : null;
        }

        public void AddWorker(string name, BaseWorker worker)
        {
            // Dictionary.Add throws on a duplicate name, so each worker name can be registered
            // only once.
            _Workers.Add(name, worker);
            worker.Wizard = this;
        }

        public BaseWorker GetWorker(string name)
        {
            BaseWorker worker;
            // Returns null for an unknown name, and ShowStep then lays out the step alone.
            return _Workers.TryGetValue(name, out worker) ? worker : null;
        }

        /// <summary>
        /// Moves to the step named by the shown step's NextStep, or finishes when that is FinishStep.
        /// </summary>
        public void MoveNext()
        {
            BaseStep step = CurrentStep;
            if (step == null)
            {
                return;
            }
            // On a finishing step, Next closes the dialog with OK and pushes nothing onto the
            // history.
            if (step.IsFinished)
            {
                DialogResult = DialogResult.OK;
                Close();
                return;
            }
            _History.Push(_CurrentStepName);
            ShowStep(step.NextStep, StepDirection.NextStep);
        }

        /// <summary>
        /// Moves to the step named by the shown step's PreviousStep, else to the step shown before it.
        /// </summary>
        public void MoveBack()
        {
            BaseStep step = CurrentStep;
            if (step == null)
            {
                return;
            }
            // With A→B→C reached by Next, the history holds A and B, so an empty PreviousStep on C
            // returns to B. If C names B explicitly and B is on top, B is popped too, so that a
            // later Back from B does not come back to B.
            string name = step.PreviousStep;
            if (string.IsNullOrEmpty(name))
            {
                if (_History.Count == 0)
                {
                    return;
                }
                name = _History.Pop();
            }
            else if (_History.Count > 0 && _History.Peek() == name)
            {
                _History.Pop();
            }
            ShowStep(name, StepDirection.PreviousStep);
        }

        public void FinishNow()
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// The order of steps matters: the old step and worker are captured before _CurrentStepName
        /// changes, controls are swapped while layout is suspended, and the step is notified last,
        /// when header and buttons already match it.
        /// </summary>
        private void ShowStep(string name, StepDirection direction)
        {
            BaseStep step = GetStep(name);
            if (step == null)
            {
                throw new ArgumentException("Unknown wizard step: " + name);
            }
            BaseStep old = CurrentStep;
            _CurrentStepName = name;
            panelStep.SuspendLayout();
            // Showing the step that is already shown keeps its control in place.
            if (old != null && old != step)
            {
                panelStep.Controls.Remove(old);
            }
            // The worker that was shown is remembered, so OnWorkerShown fires only when the worker
            // actually changes, not for each step that uses the same worker.
            BaseWorker shownWorker = _CurrentWorker;
            BaseWorker worker = GetWorker(step.Worker);
            if (_CurrentWorker != null && _CurrentWorker != worker)
            {
                panelStep.Controls.Remove(_CurrentWorker);
                _CurrentWorker.OnWorkerHidden();
            }
            _CurrentWorker = worker;
            if (worker != null)
            {
                worker.Dock = DockStyle.Fill;
                if (!panelStep.Controls.Contains(worker))
                {
                    panelStep.Controls.Add(worker);
                }
            }
            // With a worker, the step takes the left side and the worker fills the rest of the
            // panel; without one, the step fills the whole panel.
            step.Dock = worker != null ? DockStyle.Left : DockStyle.Fill;
            if (!panelStep.Controls.Contains(step))
            {
                panelStep.Controls.Add(step);
            }
            panelStep.ResumeLayout();
            // Called after ResumeLayout, so the worker is already docked and sized.
            if (worker != null && worker != shownWorker)
            {
                worker.OnWorkerShown();
            }
            UpdateHeader(step);
            // Uses the same rule as MoveBack: Back works if the step names a previous step or the
            // history is not empty.
            back.Enabled = _ButtonsEnabled && (!string.IsNullOrEmpty(step.PreviousStep) || _History.Count > 0);
            next.Text = step.IsFinished ? GuiStrings.WizardFinish : GuiStrings.WizardNext;
            // Resets any disabling done by the previous step, and runs before the show event so
            // that the new step's handler can disable Next again.
            NextEnabled = true;
            step.FireShowEvent(new ShowStepEventArgs(direction, this));
        }

        private void UpdateHeader(BaseStep step)
        {
            lbTitle.Text = step.StepTitle;
            lbDescription.Text = step.StepDescription;
            // A step without its own logo leaves the previous image in place.
            if (step.Logo != null)
            {
                pbLogo.Image = step.Logo;
            }
        }

        private void Step_HeaderChanged(object sender, EventArgs e)
        {
            // Title and description changes from steps that are not shown are ignored.
            if (sender == CurrentStep)
            {
                UpdateHeader(CurrentStep);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (DesignMode)
            {
                return;
            }
            if (LoadSteps != null)
            {
                // Handlers must fill Steps and Workers here, because the loop below wires only the
                // steps that exist at this point.
                LoadSteps(this, EventArgs.Empty);
            }
            foreach (BaseStep step in _Steps.GetAllSteps())
            {
                step.Wizard = this;
                step.StepTitleChanged += new EventHandler(Step_HeaderChanged);
                step.StepDescriptionChanged += new EventHandler(Step_HeaderChanged);
                step.FireResetStepEvent();
            }
            // FirstStepName must name a step in Steps, else ShowStep throws.
            if (_Steps.Count > 0)
            {
                ShowStep(_FirstStepName, StepDirection.NextStep);
            }
        }

        #endregion

        #region Buttons

        public void EnableButtons(bool enable)
        {
            _ButtonsEnabled = enable;
            BaseStep step = CurrentStep;
            // Help is never disabled here, and Back also needs a shown step.
            back.Enabled = enable && step != null && (!string.IsNullOrEmpty(step.PreviousStep) || _History.Count > 0);
            next.Enabled = enable && _NextEnabled;
            finishNow.Enabled = enable;
            cancel.Enabled = enable;
        }

        /// <summary>
        /// A job runs: only Cancel can be pressed until DisableProgress.
        /// </summary>
        public void EnableProgress()
        {
            EnableButtons(false);
            // Cancel stays usable while _ButtonsEnabled is false, and cancel_Click relies on that
            // flag to keep the wizard open.
            cancel.Enabled = true;
            Cursor = Cursors.WaitCursor;
        }

        public void DisableProgress()
        {
            EnableButtons(true);
            Cursor = Cursors.Default;
        }

        public void ActivateNext()
        {
            if (next.Enabled)
            {
                next.Focus();
            }
        }

        /// <summary>
        /// Raises a button's event: every step listens to the wizard, but only the step shown at
        /// the click acts on it (a step that the move shows must not act on the same click).
        /// </summary>
        private void RaiseForShownStep(EventHandler handler)
        {
            if (handler == null)
            {
                return;
            }
            BaseStep step = CurrentStep;
            // The shown step is captured before any handler runs. If step A's handler moves to
            // step B, B's handler in the same list is skipped, because B is not the captured step.
            // Handlers whose target is not a step, including static ones, are always called.
            foreach (EventHandler h in handler.GetInvocationList())
            {
                if (!(h.Target is BaseStep) || h.Target == step)
                {
                    h(this, EventArgs.Empty);
                }
            }
        }

        private void back_Click(object sender, EventArgs e)
        {
            RaiseForShownStep(BackClicked);
        }

        private void next_Click(object sender, EventArgs e)
        {
            BaseStep step = CurrentStep;
            // The step's state at the time of the click decides whether Finish or Next handlers
            // are raised.
            RaiseForShownStep(step != null && step.IsFinished ? FinishClicked : NextClicked);
        }

        private void finishNow_Click(object sender, EventArgs e)
        {
            RaiseForShownStep(FinishNowClicked);
        }

        private void cancel_Click(object sender, EventArgs e)
        {
            // Every cancel handler runs, whichever step is shown.
            if (CancelClicked != null)
            {
                CancelClicked(this, EventArgs.Empty);
            }
            // EnableProgress sets _ButtonsEnabled to false while leaving Cancel enabled, so this
            // check applies during a job or when a handler has disabled Cancel.
            if (!cancel.Enabled || !_ButtonsEnabled)
            {
                // a running job was asked to stop; the wizard stays open
                return;
            }
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void help_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, Api.RegioApplication.HelpFile, HelpNavigator.Topic, _HelpTopic);
        }

        #endregion

        /// <summary>
        /// panelStep is added first, so the top and bottom panels are docked before it and it fills
        /// only the space between them. Each button is 88 wide and placed at x = 8 + i*96: Cancel
        /// (i = 4) sits at 392–480 in a 488-wide panel. Right anchoring keeps that 8-pixel gap when
        /// the panel widens to the form's width, while Help alone stays anchored left.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.pbLogo = new PictureBox();
            this.lbTitle = new Label();
            this.lbDescription = new Label();
            this.panelStep = new Panel();
            this.bottomPanel = new Panel();
            this.back = new Button();
            this.next = new Button();
            this.finishNow = new Button();
            this.cancel = new Button();
            this.help = new Button();
            this.SuspendLayout();

            this.panel1.Dock = DockStyle.Top;
            this.panel1.Height = 64;
            this.panel1.BackColor = Color.White;
            this.panel1.Name = "panel1";
            this.pbLogo.Dock = DockStyle.Right;
            this.pbLogo.Width = 64;
            this.pbLogo.SizeMode = PictureBoxSizeMode.CenterImage;
            this.lbTitle.Location = new Point(12, 8);
            this.lbTitle.AutoSize = true;
            this.lbTitle.Font = new Font(this.Font, FontStyle.Bold);
            this.lbDescription.Location = new Point(24, 28);
            this.lbDescription.Size = new Size(400, 32);
            this.panel1.Controls.Add(this.lbDescription);
            this.panel1.Controls.Add(this.lbTitle);
            this.panel1.Controls.Add(this.pbLogo);

            this.panelStep.Dock = DockStyle.Fill;
            this.panelStep.Name = "panelStep";

            this.bottomPanel.Dock = DockStyle.Bottom;
            this.bottomPanel.Height = 44;
            this.bottomPanel.Name = "bottomPanel";
            Button[] buttons = { this.help, this.finishNow, this.back, this.next, this.cancel };
            // The buttons fill the panel as placed below, so the right-anchored ones keep to its
            // right edge when the panel takes the form's width.
            this.bottomPanel.Width = 8 + buttons.Length * 96;
            string[] names = { "help", "finishNow", "back", "next", "cancel" };
            string[] texts = { "Help", "Finish now", "< Back", GuiStrings.WizardNext, "Cancel" };
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].Name = names[i];
                buttons[i].Text = texts[i];
                buttons[i].Size = new Size(88, 26);
                buttons[i].Location = new Point(8 + i * 96, 9);
                buttons[i].Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                this.bottomPanel.Controls.Add(buttons[i]);
            }
            this.help.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.back.Click += new EventHandler(this.back_Click);
            this.next.Click += new EventHandler(this.next_Click);
            this.finishNow.Click += new EventHandler(this.finishNow_Click);
            this.cancel.Click += new EventHandler(this.cancel_Click);
            this.help.Click += new EventHandler(this.help_Click);

            this.ClientSize = new Size(600, 460);
            this.Controls.Add(this.panelStep);
            this.Controls.Add(this.bottomPanel);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Name = "BaseWizard";
            this.ResumeLayout(false);
        }
    }
}
