using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.DynamicWizard
{
    [DefaultEvent("ShowStep")]
    internal class BaseStep : System.Windows.Forms.UserControl
    {
        public BaseStep()
        {
            InitializeComponent();
        }

        #region Events

        #region NextStepChanged

        /// <summary>
        /// Fired when the NextStep property has changed
        /// </summary>
        [Browsable(true), Category("Wizard Step"),
        Description("Fired when the NextStep property has changed")]
        public event EventHandler NextStepChanged
        {
            add { this.Events.AddHandler(nextStepChanged, value); }
            remove { this.Events.RemoveHandler(nextStepChanged, value); }
        }
        private static readonly object nextStepChanged = new object();
        /// <summary>
        /// Raises the NextStepChanged event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnNextStepChanged(EventArgs e)
        {
            EventHandler eh = (EventHandler)this.Events[nextStepChanged];
            if (eh != null)
            {
                eh(this, e);
            }
        }

        #endregion

        #region PreviousStepChanged

        /// <summary>
        /// Fired when the PreviousStep property has changed
        /// </summary>
        [Browsable(true), Category("Wizard Step"),
        Description("Fired when the PreviousStep property has changed")]
        public event EventHandler PreviousStepChanged
        {
            add { this.Events.AddHandler(previousStepChanged, value); }
            remove { this.Events.RemoveHandler(previousStepChanged, value); }
        }
        private static readonly object previousStepChanged = new object();
        /// <summary>
        /// Raises the PreviousStepChangedEventHandler event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPreviousStepChanged(EventArgs e)
        {
            EventHandler eh = (EventHandler)this.Events[previousStepChanged];
            if (eh != null)
            {
                eh(this, e);
            }
        }

        #endregion
        #region WorkerChanged

        /// <summary>
        /// Fired when the Worker changed
        /// </summary>
        [Browsable(true), Category("Worker"),
        Description("Fired when the Worker changed")]
        public event EventHandler WorkerChanged
        {
            add { this.Events.AddHandler(workerChanged, value); }
            remove { this.Events.RemoveHandler(workerChanged, value); }
        }
        private static readonly object workerChanged = new object();
        /// <summary>
        /// Raises the WorkerChangedEventHandler event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnWorkerChanged(EventArgs e)
        {
            EventHandler eh = (EventHandler)this.Events[workerChanged];
            if (eh != null)
            {
                eh(this, e);
            }
        }

        #endregion
        #region StepTitleChanged

        /// <summary>
        /// Fired when the StepTitle property has changed
        /// </summary>
        [Browsable(true), Category("Wizard Step"),
        Description("Fired when the StepTitle property has changed")]
        public event EventHandler StepTitleChanged
        {
            add { this.Events.AddHandler(stepTitleChanged, value); }
            remove { this.Events.RemoveHandler(stepTitleChanged, value); }
        }
        private static readonly object stepTitleChanged = new object();
        /// <summary>
        /// Raises the StepTitleChanged event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnStepTitleChanged(EventArgs e)
        {
            EventHandler eh = (EventHandler)this.Events[stepTitleChanged];
            if (eh != null)
            {
                eh(this, e);
            }
        }

        #endregion
        #region StepDescriptionChanged

        /// <summary>
        /// Fired when the StepDescription property has changed
        /// </summary>
        [Browsable(true), Category("Wizard Step"),
        Description("Fired when the StepDescription property has changed")]
        public event EventHandler StepDescriptionChanged
        {
            add { this.Events.AddHandler(stepDescriptionChanged, value); }
            remove { this.Events.RemoveHandler(stepDescriptionChanged, value); }
        }
        private static readonly object stepDescriptionChanged = new object();
        /// <summary>
        /// Raises the StepDescriptionChanged event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnStepDescriptionChanged(EventArgs e)
        {
            EventHandler eh = (EventHandler)this.Events[stepDescriptionChanged];
            if (eh != null)
            {
                eh(this, e);
            }
        }

        #endregion

        #region ShowStep

        /// <summary>
        /// Fired every time the step is shown in the wizard
        /// </summary>
        [Browsable(true), Category("Wizard"),
        Description("Fired every time the step is shown in the wizard")]
        public event ShowStepEventHandler ShowStep
        {
            add { this.Events.AddHandler(showStep, value); }
            remove { this.Events.RemoveHandler(showStep, value); }
        }
        private static readonly object showStep = new object();
        /// <summary>
        /// Raises the ShowStepEventHandler event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnShowStep(ShowStepEventArgs e)
        {
            ShowStepEventHandler eh = (ShowStepEventHandler)this.Events[showStep];
            if (eh != null)
            {
                eh(this, e);
            }
        }

        #endregion

        #region LogoChanged

        /// <summary>
        /// Fired when the Logo property has changed
        /// </summary>
        [Browsable(true), Category("Wizard Step"),
        Description("Fired when the Logo property has changed")]
        public event EventHandler LogoChanged
        {
            add { this.Events.AddHandler(logoChanged, value); }
            remove { this.Events.RemoveHandler(logoChanged, value); }
        }
        private static readonly object logoChanged = new object();
        /// <summary>
        /// Raises the LogoChanged event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnLogoChanged(EventArgs e)
        {
            EventHandler eh = (EventHandler)this.Events[logoChanged];
            if (eh != null)
            {
                eh(this, e);
            }
        }

        #endregion

        #region ResetStep

        /// <summary>
        /// Fired when the step needs to reset itself, this is fired when the wizard 
        /// is reset and when the wizard is first shown
        /// </summary>
        [Browsable(true), Category("Wizard"),
        Description("Fired when the step needs to reset itself, this is fired when the wizard is reset and when the wizard is first shown")]
        public event EventHandler ResetStep
        {
            add { this.Events.AddHandler(resetStep, value); }
            remove { this.Events.RemoveHandler(resetStep, value); }
        }
        private static readonly object resetStep = new object();
        /// <summary>
        /// Raises the ResetStepEventHandler event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnResetStep(EventArgs e)
        {
            EventHandler eh = (EventHandler)this.Events[resetStep];
            if (eh != null)
            {
                eh(this, e);
            }
        }

        #endregion

        #region ValidateStep

        /// <summary>
        /// Fired when moving to the next step
        /// </summary>
        [Browsable(true), Category("Wizard Step"),
        Description("Fired when moving to the next step")]
        public event System.ComponentModel.CancelEventHandler ValidateStep
        {
            add { this.Events.AddHandler(validateStep, value); }
            remove { this.Events.RemoveHandler(validateStep, value); }
        }
        private static readonly object validateStep = new object();
        /// <summary>
        /// Raises the ValidateStepEventHandler event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnValidateStep(System.ComponentModel.CancelEventArgs e)
        {
            System.ComponentModel.CancelEventHandler eh = (System.ComponentModel.CancelEventHandler)this.Events[validateStep];
            if (eh != null)
            {
                eh(this, e);
            }
        }
        #endregion

        #region PageLayoutChanged

        /// <summary>
        /// Fired when the PageLayout property has changed
        /// </summary>
        [Browsable(true), Category("Wizard"),
        Description("Fired when the PageLayout property has changed")]
        public event EventHandler PageLayoutChanged
        {
            add { this.Events.AddHandler(pageLayoutChanged, value); }
            remove { this.Events.RemoveHandler(pageLayoutChanged, value); }
        }
        private static readonly object pageLayoutChanged = new object();
        /// <summary>
        /// Raises the PageLayoutChangedEventHandler event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPageLayoutChanged(EventArgs e)
        {
            EventHandler eh = (EventHandler)this.Events[pageLayoutChanged];
            if (eh != null)
            {
                eh(this, e);
            }
        }

        #endregion



        #endregion
        #region Protected Methods

        /// <summary>
        /// Demands UI permission for all windows after loading
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Demand Window API access
            System.Security.Permissions.UIPermission p = new System.Security.Permissions.UIPermission(
                System.Security.Permissions.UIPermissionWindow.AllWindows);
            p.Demand();
        }
        /// <summary>
        /// In design mode, paint dotted guide lines near the left and right edges
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.DesignMode)
            {
                Point p1 = new Point(8, 0);
                Point p2 = new Point(8, this.Height);
                Graphics g = e.Graphics;
                using (Pen p = new Pen(SystemColors.ControlText))
                {
                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    //Draw some lines to indicate the sizing area
                    //these will not be shown when the page is created
                    //at runtime and will not be serialized, they are
                    //only used to help the developer align his controls
                    //so they are not on the outside margin.
                    for (int i = 0; i < numLinesToDraw; i++)
                    {
                        g.DrawLine(p, p1, p2);
                        p1.Offset(16, 0);
                        p2.Offset(16, 0);
                    }
                    p1 = new Point(this.Width - 8, 0);
                    p2 = new Point(this.Width - 8, this.Height);
                    for (int i = 0; i < numLinesToDraw; i++)
                    {
                        g.DrawLine(p, p1, p2);
                        p1.Offset(-16, 0);
                        p2.Offset(-16, 0);
                    }
                }
            }
        }
        #endregion


        #region Wizard Property

        private BaseWizard wizard;
        /// <summary>
        /// Property for accessing the wizard this step is a member of
        /// </summary>
        [Browsable(false)]
        public BaseWizard Wizard
        {
            get
            {
                return wizard;
            }
            set
            {
                if (wizard != null)
                {
                    // Remove Events from old wizard
                    DetachWizard();
                }
                wizard = value;
                if (value != null)
                {
                    // Attach Events to new wizard
                    AttachWizard();
                }
            }
        }
        private void DetachWizard()
        {
            this.Wizard.NextClicked -= new System.EventHandler(Wizard_OnNextClicked);
            this.Wizard.BackClicked -= new System.EventHandler(Wizard_OnBackClicked);
            this.Wizard.FinishClicked -= new System.EventHandler(Wizard_OnFinishClicked);
            this.Wizard.FinishNowClicked -= new System.EventHandler(Wizard_OnFinishNowClicked);
        }
        private void AttachWizard()
        {
            this.Wizard.NextClicked += new System.EventHandler(Wizard_OnNextClicked);
            this.Wizard.BackClicked += new System.EventHandler(Wizard_OnBackClicked);
            this.Wizard.FinishClicked += new System.EventHandler(Wizard_OnFinishClicked);
            this.Wizard.FinishNowClicked += new System.EventHandler(Wizard_OnFinishNowClicked);
        }

        #region Wizard event handlers

        private void Wizard_OnNextClicked(object o, EventArgs e)
        {
            this.OnNext();
        }

        private void Wizard_OnBackClicked(object o, EventArgs e)
        {
            this.OnBack();
        }

        private void Wizard_OnFinishNowClicked(object o, EventArgs e)
        {
            this.OnFinishNow();
        }

        private void Wizard_OnFinishClicked(object o, EventArgs e)
        {
            this.OnFinish();
        }
        #endregion
        #endregion

        #region IsLast Property
        /// <summary>
        /// Property for getting and setting if this is the last step in the wizard
        /// </summary>
        [Browsable(true), Category("Wizard Step"),
        Description("Gets/Sets whether this is the last step of the wizard"),
        DefaultValue(false)]
        public bool IsFinished
        {
            get
            {
                return (nextStep == FinishStep);
            }
            set
            {
                if (value)
                {
                    NextStep = FinishStep;
                }
                else
                {
                    NextStep = "";
                }
            }
        }
        /// <summary>
        /// The next step value that indicates that the current step is the last one in the process
        /// </summary>
        public const string FinishStep = "FINISHED";
        #endregion

        #region Logo Property

        private Image logo;
        /// <summary>
        /// Property for getting and setting the custom logo for this step
        /// </summary>
        [Browsable(true), Category("Wizard Step"),
        Description("Gets/Sets the custom logo for this step"),
        DefaultValue((string)null)]
        public Image Logo
        {
            get
            {
                return logo;
            }
            set
            {
                logo = value;
                OnLogoChanged(EventArgs.Empty);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Used by the wizard control to notify this control that it needs to show, 
        /// this fires the ShowStep event
        /// </summary>
        /// <param name="e"></param>
        internal void FireShowEvent(ShowStepEventArgs e)
        {
            OnShowStep(e);
        }
        /// <summary>
        /// Used by the wizard control to notify this step that it needs to reset, 
        /// this fires the ResetStep event
        /// </summary>
        internal void FireResetStepEvent()
        {
            OnResetStep(EventArgs.Empty);
        }
        /// <summary>
        /// Called when the user has clicked next.  First it fires the ValidateStep event, 
        /// then calls MoveNext if it passed.
        /// </summary>
        protected virtual void OnNext()
        {
            System.ComponentModel.CancelEventArgs validateEArgs =
                new System.ComponentModel.CancelEventArgs();
            OnValidateStep(validateEArgs);
            if (!validateEArgs.Cancel)
            {
                Wizard.MoveNext();
            }

        }
        /// <summary>
        /// Called when the user has clicked back
        /// </summary>
        protected virtual void OnBack()
        {
            Wizard.MoveBack();
        }
        /// <summary>
        /// Called when the user has clicked finish now, forces a call to Finish regardless 
        /// of the value of NextStep.  
        /// </summary>
        protected virtual void OnFinishNow()
        {
            Wizard.FinishNow();
        }
        /// <summary>
        /// Called when the user has clicked finish.  First it fires the ValidateStep event, 
        /// then sets the Wizard DialogResult to OK and calls the wizards Close() method.
        /// </summary>
        protected virtual void OnFinish()
        {
            System.ComponentModel.CancelEventArgs validateEArgs =
                new System.ComponentModel.CancelEventArgs();
            OnValidateStep(validateEArgs);
            if (!validateEArgs.Cancel)
            {
                Wizard.DialogResult = DialogResult.OK;
                Wizard.Close();
            }
        }

        #endregion
        #region StepTitle Property

        private string title = "";
        /// <summary>
        /// Property for getting and setting the step title, this is displayed 
        /// in the white area above the control area
        /// </summary>
        [Browsable(true), Category("Wizard Step"),
        Description("Gets/Sets the text that will be displayed in the white portion above the step"),
        DefaultValue("")]
        public string StepTitle
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                OnStepTitleChanged(EventArgs.Empty);
            }
        }
        #endregion
        #region StepDescription Property

        private string description = "";
        /// <summary>
        /// Property for getting and setting the step description, this is displayed 
        /// in the white area above the control area
        /// </summary>
        [Browsable(true), Category("Wizard Step"),
        Description("Gets/Sets the text that will be displayed in the white portion above the step"),
        DefaultValue("")]
        public string StepDescription
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                OnStepDescriptionChanged(EventArgs.Empty);
            }
        }
        #endregion
        #region PreviousStep Property

        private string previousStep = "";
        /// <summary>
        /// Gets or sets the previous step in the wizard process
        /// </summary>
        [Browsable(true), Category("Wizard Step"),
        Description("Gets/Sets the previous step in the wizard process"),
        DefaultValue("")]
        public string PreviousStep
        {
            get
            {
                return previousStep;
            }
            set
            {
                previousStep = value;
                OnPreviousStepChanged(EventArgs.Empty);
            }
        }

        #endregion
        #region NextStep Property

        private string nextStep = "";
        /// <summary>
        /// Gets or sets the next step in the wizard process
        /// </summary>
        [Browsable(true), Category("Wizard Step"),
        Description("Gets/Sets the next step in the wizard process"),
        DefaultValue("")]
        public string NextStep
        {
            get
            {
                return nextStep;
            }
            set
            {
                nextStep = value;
                OnNextStepChanged(EventArgs.Empty);
            }
        }
        #endregion

        #region Worker Property

        private string worker = "";
        /// <summary>
        /// The name of the worker to show in the wizard for this step.
        /// </summary>
        [Browsable(true), Category("Worker"),
        Description("Gets/Sets the worker to show in the wizard"),
        DefaultValue("")]
        public string Worker
        {
            get
            {
                return worker;
            }
            set
            {
                worker = value;
                OnWorkerChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Gets a reference to the actual control for the worker defined by the Worker property.
        /// </summary>
        [Browsable(false)]
        public BaseWorker WorkerControl
        {
            get
            {
                return Wizard.Workers[Worker];
            }
        }

        /// <summary>
        /// Gets the wizard's worker control named by the Worker property.
        /// Null if there is no wizard or the wizard has no such worker.
        /// </summary>
        public BaseWorker MyWorkerControl
        {
            get
            {
                if (Wizard != null && Wizard.Workers.ContainsKey(Worker))
                {
                    return Wizard.Workers[Worker];
                }
                return null;
            }
        }
        #endregion

        #region NumberLinesToDraw Property

        /// <summary>
        /// The number of lines to draw on the outside of this control as an aid to the user 
        /// to keep him from placing his controls in a non-standard place, this is not 
        /// used at runtime.
        /// </summary>
        [Browsable(true), Category("Design"),
        Description("The number of lines to draw on the outside to help with placing controls, not used at runtime"),
        DefaultValue(3),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int NumLinesToDraw
        {
            get
            {
                return numLinesToDraw;
            }
            set
            {
                numLinesToDraw = value;
                this.Invalidate();
                this.Refresh();
            }
        }
        private int numLinesToDraw = 3;
        #endregion

        #region Meta code - do not edit

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // BaseStep
            // 
            this.Name = "BaseStep";
            this.Size = new System.Drawing.Size(472, 236);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
