/*
 * Final wizard step: when shown, it puts the handler's ExecutionMessage into a read-only,
 * scrollable text box, and on Back it calls the handler's Rollback before the base navigation. The
 * handler must be assigned through the property before the step is shown or Back is pressed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Last page of the circle wizard: shows the message of CreateCircleHandler.Execute, which
    /// CirclesImportData runs during its validation. Going back undoes the circles made.
    /// </summary>
    internal class CreateCirclesFinished : BaseExteriorStep
    {
        private CreateCircleHandler _CreateCircleHandler;
        private TextBox textBox1;

        public CreateCircleHandler CreateCircleHandler
        {
            get { return _CreateCircleHandler; }
            set { _CreateCircleHandler = value; }
        }

        public CreateCirclesFinished()
        {
            InitializeComponent();
            StepTitle = GuiManager.StringTable.Get("CirclesFinishedStepTitle");
            StepDescription = GuiManager.StringTable.Get("CirclesFinishedStepDescription");
        }

        protected override void OnBack()
        {
            // Rollback runs before base.OnBack, so the handler's work is undone before the wizard
            // returns to CirclesImportData.
            _CreateCircleHandler.Rollback();
            base.OnBack();
        }

        private void CreateCirclesFinished_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                // Any exception here, such as a NullReferenceException from an unassigned handler,
                // goes to HandleUnexpectedException instead of leaving the event handler.
                textBox1.Text = _CreateCircleHandler.ExecutionMessage;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void InitializeComponent()
        {
            this.textBox1 = new TextBox();
            this.SuspendLayout();
            this.textBox1.BackColor = Color.White;
            this.textBox1.Location = new Point(16, 64);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = ScrollBars.Vertical;
            this.textBox1.Size = new Size(290, 160);
            this.Controls.Add(this.textBox1);
            this.IsFinished = true;
            this.Name = "CreateCirclesFinished";
            this.PreviousStep = "CirclesImportData";
            this.ShowStep += new ShowStepEventHandler(this.CreateCirclesFinished_ShowStep);
            this.Controls.SetChildIndex(this.textBox1, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
