/*
 * Shows the summary of a finished Huff calculation as the wizard's last step and undoes the
 * calculation when the user goes back. The wizard's ShowStep event calls HuffFinished_ShowStep,
 * which reads the Summary of the HuffHandler that the caller assigned. OnBack calls the wizard's
 * Rollback before it navigates.
 */
using System;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    internal partial class HuffFinished : BaseExteriorStep
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Set from outside through HuffHandler and may stay null; HuffFinished_ShowStep checks for
        /// that case.
        /// </summary>
        private HuffHandler _HuffHandler;

        public HuffHandler HuffHandler
        {
            get { return _HuffHandler; }
            set { _HuffHandler = value; }
        }

        public HuffFinished() : base()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();
            InitStrings();
		}

        #region Implement base class members

        private void InitStrings()
		{
            StepTitle = GuiManager.StringTable.Get("Huff_HuffFinished_StepTitle");
            StepDescription = GuiManager.StringTable.Get("Huff_HuffFinished_StepDescription");
		}

		
		/// <summary>
		/// Each time the step is shown, the text box is rebuilt: the log title, a blank line, then
		/// the summary. With no handler or an empty summary the box is cleared, so no text from an
		/// earlier run stays visible.
		/// </summary>
		private void HuffFinished_ShowStep(object sender, ShowStepEventArgs e)
        {
            if (this._HuffHandler != null && !string.IsNullOrEmpty(_HuffHandler.Summary))
            {
                tbSummary.Text = GuiManager.StringTable.Get("Huff_LogTitle") + "\r\n\r\n" + this._HuffHandler.Summary;
            }
            else
            {
                tbSummary.Text = string.Empty;
            }
        }

        protected override void OnBack()
		{
			// Rollback runs first, so if it throws, base.OnBack is skipped and the step stays put.
			// If Wizard is not a HuffWizard, the cast throws, and that error is also reported
			// through GuiTools.
			try
			{
				((HuffWizard)Wizard).Rollback();
				base.OnBack();                
			}
			catch (Exception Ex)
			{
				GuiTools.HandleUnexpectedException(this, Ex);
			}
		}

		private void HuffFinished_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
		{
					
		}

		#endregion

		#region Cleanup

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#endregion

    }
}
