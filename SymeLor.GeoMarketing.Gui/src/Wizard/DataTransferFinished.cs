/*
 * The step holds a DataTransferHandler that is set from outside before the step is shown. Its
 * ShowStep handler reads the result text into a read-only box. Leaving by Back or Finish settles
 * the transfer before the base class moves on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Last page of the data transfer wizard: shows DataTransferHandler.GetResult after the
    /// transfer that the step before ran. Finish commits the transfer into the target layer, Back
    /// undoes it.
    /// </summary>
    internal class DataTransferFinished : BaseExteriorStep
    {
        private DataTransferHandler _DataTransferHandler;
        private TextBox tbResult;

        public DataTransferHandler DataTransferHandler
        {
            get { return _DataTransferHandler; }
            set { _DataTransferHandler = value; }
        }

        public DataTransferFinished()
        {
            InitializeComponent();
            StepTitle = GuiManager.StringTable.Get("DataTransferFinishedStepTitle");
            StepDescription = GuiManager.StringTable.Get("DataTransferFinishedStepDescription");
        }

        protected override void OnBack()
        {
            // Rollback comes before base.OnBack, so the transfer is undone before the wizard
            // returns to ConfigureDataTransferMatching, the step named in PreviousStep.
            _DataTransferHandler.Rollback();
            base.OnBack();
        }

        protected override void OnFinish()
        {
            _DataTransferHandler.Commit();
            base.OnFinish();
        }

        private void DataTransferFinished_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                // If GetResult fails, the error is reported and the box keeps its earlier text,
                // because the exception stops here.
                tbResult.Text = _DataTransferHandler.GetResult();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void InitializeComponent()
        {
            this.tbResult = new TextBox();
            this.SuspendLayout();
            this.tbResult.BackColor = Color.White;
            this.tbResult.Location = new Point(16, 64);
            this.tbResult.Multiline = true;
            this.tbResult.Name = "tbResult";
            this.tbResult.ReadOnly = true;
            this.tbResult.ScrollBars = ScrollBars.Vertical;
            this.tbResult.Size = new Size(290, 160);
            this.Controls.Add(this.tbResult);
            this.IsFinished = true;
            this.Name = "DataTransferFinished";
            this.PreviousStep = "ConfigureDataTransferMatching";
            this.ShowStep += new ShowStepEventHandler(this.DataTransferFinished_ShowStep);
            this.Controls.SetChildIndex(this.tbResult, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
