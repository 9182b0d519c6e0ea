/*
 * A wizard page that links itself to a BaseWizard and answers that wizard's Next, Back, Finish and
 * FinishNow buttons. Every step attached to the wizard hears each button, but only the step that
 * is the wizard's CurrentStep acts on it. Next, Finish and FinishNow first ask the ValidateStep
 * subscribers and stop if Cancel is set. Back moves without asking. FinishNow repeats itself on
 * each following step until one finishes the wizard or stops moving. The two subclasses differ
 * only in whether the description label is shown in the page, and ShowStepEventArgs carries the
 * direction and wizard to ShowStep handlers through FireShowEvent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// A page of a BaseWizard: its title and description for the wizard's header, the names of the steps
    /// before and after it, and the events the wizard raises when the page is shown or left.
    /// </summary>
    [DefaultEvent("ShowStep")]
    internal class BaseStep : UserControl
    {
        /// <summary>
        /// The NextStep value that marks the last page; IsFinished tests for it and writes it.
        /// </summary>
        public const string FinishStep = "FINISHED";

        public event ShowStepEventHandler ShowStep;
        public event CancelEventHandler ValidateStep;

        protected Label Description;

        private BaseWizard _Wizard;
        private string _Title = "";
        private string _StepDescription = "";
        private string _NextStep = "";
        private string _PreviousStep = "";
        private Image _Logo;
        private Image _SideBarLogo;

        public BaseStep()
        {
            // Hidden by default, so interior steps keep their text here unseen; BaseExteriorStep
            // shows it docked to the top.
            this.Description = new Label();
            this.Description.Name = "Description";
            this.Description.AutoSize = false;
            this.Description.Location = new Point(8, 8);
            this.Description.Size = new Size(300, 40);
            this.Description.Visible = false;
            this.Controls.Add(this.Description);
            this.Size = new Size(472, 236);
        }

        [Browsable(false)]
        public BaseWizard Wizard
        {
            get { return _Wizard; }
            // The old wizard's handlers are removed before the new ones are added, so setting the
            // same wizard again still leaves one handler per event, and null only detaches.
            set
            {
                if (_Wizard != null)
                {
                    _Wizard.NextClicked -= new EventHandler(Wizard_NextClicked);
                    _Wizard.BackClicked -= new EventHandler(Wizard_BackClicked);
                    _Wizard.FinishClicked -= new EventHandler(Wizard_FinishClicked);
                    _Wizard.FinishNowClicked -= new EventHandler(Wizard_FinishNowClicked);
                }
                _Wizard = value;
                if (_Wizard != null)
                {
                    _Wizard.NextClicked += new EventHandler(Wizard_NextClicked);
                    _Wizard.BackClicked += new EventHandler(Wizard_BackClicked);
                    _Wizard.FinishClicked += new EventHandler(Wizard_FinishClicked);
                    _Wizard.FinishNowClicked += new EventHandler(Wizard_FinishNowClicked);
                }
            }
        }

        public string StepTitle
        {
            get { return _Title; }
            // The change is reported through StepHeaderChanged only while a wizard is set; before
            // that only the field changes.
            set { _Title = value; if (_Wizard != null) _Wizard.StepHeaderChanged(this); }
        }

        public string StepDescription
        {
            get { return _StepDescription; }
            set
            {
                _StepDescription = value;
                Description.Text = value;
                if (_Wizard != null) _Wizard.StepHeaderChanged(this);
            }
        }

        public string NextStep
        {
            get { return _NextStep; }
            set { _NextStep = value; }
        }

        public string PreviousStep
        {
            get { return _PreviousStep; }
            set { _PreviousStep = value; }
        }

        /// <summary>
        /// Setting true overwrites any named NextStep with the marker; setting false clears it to
        /// "", not to the step name it held before.
        /// </summary>
        public bool IsFinished
        {
            get { return _NextStep == FinishStep; }
            set { _NextStep = value ? FinishStep : ""; }
        }

        public Image Logo
        {
            get { return _Logo; }
            set { _Logo = value; }
        }

        public Image SideBarLogo
        {
            get { return _SideBarLogo; }
            set { _SideBarLogo = value; }
        }

        internal void FireShowEvent(ShowStepEventArgs e)
        {
            if (ShowStep != null)
            {
                ShowStep(this, e);
            }
        }

        /// <summary>
        /// This is the filter that keeps the other attached steps from reacting to a click meant
        /// for the shown one.
        /// </summary>
        private bool IsShown
        {
            get { return _Wizard != null && _Wizard.CurrentStep == this; }
        }

        private void Wizard_NextClicked(object sender, EventArgs e)
        {
            if (IsShown) OnNext();
        }

        private void Wizard_BackClicked(object sender, EventArgs e)
        {
            if (IsShown) OnBack();
        }

        private void Wizard_FinishClicked(object sender, EventArgs e)
        {
            if (IsShown) OnFinish();
        }

        private void Wizard_FinishNowClicked(object sender, EventArgs e)
        {
            if (IsShown) OnFinishNow();
        }

        private bool ValidateThisStep()
        {
            // All subscribers share one args object, so whatever Cancel holds after the last one
            // runs decides; with no subscribers the step is valid.
            CancelEventArgs args = new CancelEventArgs();
            if (ValidateStep != null)
            {
                ValidateStep(this, args);
            }
            return !args.Cancel;
        }

        protected virtual void OnNext()
        {
            if (ValidateThisStep())
            {
                Wizard.MoveNext();
            }
        }

        /// <summary>
        /// Back skips validation, so the user can leave a page whose input is still invalid.
        /// </summary>
        protected virtual void OnBack()
        {
            Wizard.MoveBack();
        }

        protected virtual void OnFinish()
        {
            if (ValidateThisStep())
            {
                // DialogResult is set before Close so the caller of the wizard sees OK.
                Wizard.DialogResult = DialogResult.OK;
                Wizard.Close();
            }
        }

        /// <summary>
        /// The steps after this one are taken as they stand: each is shown and left as Next leaves
        /// it, and the last one finishes the wizard; a step that refuses stays shown.
        /// </summary>
        protected virtual void OnFinishNow()
        {
            if (!ValidateThisStep())
            {
                return;
            }
            if (IsFinished)
            {
                Wizard.FinishNow();
                return;
            }
            Wizard.MoveNext();
            // If MoveNext left this step current, the chain ends here; otherwise the new step
            // continues it, one nested call per remaining page.
            if (Wizard.CurrentStep != this)
            {
                Wizard.CurrentStep.OnFinishNow();
            }
        }
    }

    /// <summary>
    /// A page shown inside the wizard's frame, under its header.
    /// </summary>
    internal class BaseInteriorStep : BaseStep
    {
    }

    /// <summary>
    /// A welcome or closing page: its description stands in the page itself, beside the side bar image.
    /// </summary>
    internal class BaseExteriorStep : BaseStep
    {
        private Image _SideBarImage;

        public BaseExteriorStep()
        {
            // Docking to the top makes the description the page's heading text instead of the
            // header's.
            Description.Visible = true;
            Description.Dock = DockStyle.Top;
        }

        public Image SideBarImage
        {
            get { return _SideBarImage; }
            set { _SideBarImage = value; }
        }
    }

    /// <summary>
    /// Event data for showing a wizard step.
    /// </summary>
    internal class ShowStepEventArgs : EventArgs
    {
        private BaseWizard.StepDirection direction;
        private BaseWizard wizard;

        /// <summary>
        /// Both values are fixed at construction and exposed read-only.
        /// </summary>
        public ShowStepEventArgs(BaseWizard.StepDirection direction, BaseWizard wizard)
        {
            this.direction = direction;
            this.wizard = wizard;
        }

        public BaseWizard.StepDirection Direction { get { return this.direction; } }
        public BaseWizard Wizard { get { return this.wizard; } }
    }
}
