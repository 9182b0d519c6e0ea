/*
 * A wizard step where the user picks one of three export kinds by radio button. Each change of
 * button updates the description label. Validation checks that the current project has layouts
 * (graphic, HTML) or layers (text), then sets NextStep to the matching step name. A failed check
 * shows a warning and cancels, and any exception goes to GuiTools.HandleUnexpectedException with
 * the step cancelled.
 */
using System;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
  internal partial class ChooseAction : BaseExteriorStep
  {
    #region Init
    #region Constructor
    public ChooseAction()
      : base()
    {
      //
      // Required for Windows Form Designer support
      //
      this.InitializeComponent();

      // Set here because the graphic button starts checked and rb_CheckedChanged changes the label
      // only once Wizard is set.
      this.lblDescription.Text = GuiManager.StringTable.Get("ExportAsGraphicDescription");
      
      // Replaces the designer's fixed title and description with string-table text.
      this.InitStrings();
    }
    #endregion

    #region InitStrings
    private void InitStrings()
    {
      this.StepTitle = GuiManager.StringTable.Get("ChooseActionStepTitle");
      this.StepDescription = GuiManager.StringTable.Get("ChooseActionStepDescription");
    }

    #endregion
    #endregion

    #region Public methods
    #region Public Methods
    #endregion
    #endregion

    #region Private Methods
    private void ChooseAction_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
    {
      try
      {
        // Branches follow the checked button; NextStep is set only after its check passes, so a
        // cancelled validation leaves it unchanged.
        if (this.rbGraphic.Checked)
        {
          // Assumes the hosting wizard is an ExportWizard; a failing cast ends in the catch block,
          // which cancels.
          if (((ExportWizard)this.Wizard).CurrentProject.Layouts.Count == 0)
          {
            System.Windows.Forms.MessageBox.Show(this, GuiManager.StringTable.Get("ExportWizardNoLayouts"), GuiManager.StringTable.Get("ExportWizardCannotExport"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            e.Cancel = true;
            return;
          }

          this.NextStep = "ChooseLayouts";
        }
        else if (this.rbHtml.Checked)
        {
          if (((ExportWizard)this.Wizard).CurrentProject.Layouts.Count == 0)
          {
            System.Windows.Forms.MessageBox.Show(this, GuiManager.StringTable.Get("ExportWizardNoLayouts"), GuiManager.StringTable.Get("ExportWizardCannotExport"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            e.Cancel = true;
            return;
          }

          this.NextStep = "ExportLayoutAsClickableMap";
        }
				else if (this.rbText.Checked)
				{
					// Text export needs layers rather than layouts.
					if (((ExportWizard)this.Wizard).CurrentProject.Layers.Count == 0)
					{
						System.Windows.Forms.MessageBox.Show(this, GuiManager.StringTable.Get("ExportWizardNoLayers"), GuiManager.StringTable.Get("ExportWizardCannotExport"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
						e.Cancel = true;
						return;
					}

					this.NextStep = "ExportLayertable";
				}
				else
				{
					// Reached only if no button is checked.
					throw new ArgumentException("Dialog not properly initialized");
				}
      }
      catch (Exception ex)
      {
        // Cancelling keeps the wizard on this step after an unexpected error.
        e.Cancel = true;
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    #endregion
    #region Eventhandlers
    /// <summary>
    /// Shared by all three buttons; it reads the checked states instead of the sender, so the label
    /// matches the selected button whichever one raised the event.
    /// </summary>
    private void rb_CheckedChanged(object sender, EventArgs e)
    {
      try
      {
        // Does nothing until the step is attached to a wizard.
        if (this.Wizard != null)
        {
          if (this.rbGraphic.Checked)
          {
            this.lblDescription.Text = GuiManager.StringTable.Get("ExportAsGraphicDescription");
          }
          else if (this.rbHtml.Checked)
          {
            this.lblDescription.Text = GuiManager.StringTable.Get("ExportAsHtmlDescription");
          }
          else if (this.rbText.Checked)
          {
            this.lblDescription.Text = GuiManager.StringTable.Get("ExportAsTextDescription");
          }
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void ChooseAction_ShowStep(object sender, ShowStepEventArgs e)
    {
      try
      {
        object wizard = this.Wizard;
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }
    #endregion

  }
}
