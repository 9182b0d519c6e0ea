/*
 * Loads the header flag, preview lines and column ends from the wizard's DataHandler into a ruler
 * preview when the step is shown. It redraws the preview whenever the header flag changes. Flag,
 * ends and the headers the preview reports go back to the handler only when the step is left with
 * at least one column end.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
  /// <summary>
  /// Text import step for fixed-width text: a click on the ruler above the preview (which cuts the
  /// lines again itself) sets or removes the end of a column there; whether the first line holds the column names. It follows
  /// TextWizardDataDefinition and leads to TextWizardColumnDefinition.
  /// </summary>
  internal class TextWizardFixedWidthSeparation : BaseInteriorStep
  {
    private CheckBox ckbFirstLineIsColumnHeader;
    private SymeLor.GeoMarketing.RegioControls.TextImportFilePreview textImportFilePreview1;

    public TextWizardFixedWidthSeparation() {
      InitializeComponent();
      StepTitle = GuiStrings.TextWizardFixedWidthSeparationStepTitle;
      StepDescription = GuiStrings.TextWizardFixedWidthSeparationStepDescription;
    }

    private void TextWizardFixedWidthSeparation_ShowStep(object sender, ShowStepEventArgs e) {
      try {
        // The cast requires the hosting wizard to be a DataHandlerWizard; with any other wizard it
        // throws and the catch reports it.
        DataHandler handler = ((DataHandlerWizard)this.Wizard).DataHandler;
        ckbFirstLineIsColumnHeader.Checked = handler.FirstLineIsColumnHeader;
        textImportFilePreview1.PreviewLines = handler.PreviewLines;
        // the preview edits its own copy: the handler learns the ends when the step is left
        textImportFilePreview1.ColumnIndices = handler.ColumnIndices != null ? new SortedList(handler.ColumnIndices) : null;
        // Runs after lines and ends are in place, so the first drawing already shows them.
        updatePreview();
      } catch (Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void TextWizardFixedWidthSeparation_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e) {
      try {
        // without a column end there is no column to import: the step stays
        if (textImportFilePreview1.ColumnIndices.Count == 0) {
          e.Cancel = true;
          return;
        }
        DataHandler handler = ((DataHandlerWizard)this.Wizard).DataHandler;
        handler.FirstLineIsColumnHeader = ckbFirstLineIsColumnHeader.Checked;
        handler.ColumnIndices = textImportFilePreview1.ColumnIndices;
        handler.ColumnHeaders = textImportFilePreview1.ColumnHeaders;
        // Set again on every successful leave, so the step always moves on to the column
        // definition whatever NextStep held before.
        NextStep = "TextWizardColumnDefinition";
      } catch (Exception ex) {
        // Any failure keeps the wizard on this step after it is reported.
        e.Cancel = true;
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void ckbFirstLineIsColumnHeader_CheckedChanged(object sender, EventArgs e) {
      updatePreview();
    }

    private void updatePreview() {
      textImportFilePreview1.UseFixedWidth = true;
      textImportFilePreview1.FirstLineIsColumnHeader = ckbFirstLineIsColumnHeader.Checked;
      // UseFixedWidth and the header flag are set before Reset so the preview rebuilds with the
      // current settings; Refresh then repaints it.
      textImportFilePreview1.Reset();
      textImportFilePreview1.Refresh();
    }

    private void InitializeComponent() {
      this.ckbFirstLineIsColumnHeader = new CheckBox();
      this.textImportFilePreview1 = new SymeLor.GeoMarketing.RegioControls.TextImportFilePreview();
      this.SuspendLayout();

      this.ckbFirstLineIsColumnHeader.Name = "ckbFirstLineIsColumnHeader";
      this.ckbFirstLineIsColumnHeader.Text = GuiManager.StringTable.Get("ImportFirstLineIsColumnHeader");
      this.ckbFirstLineIsColumnHeader.Location = new System.Drawing.Point(8, 8);
      this.ckbFirstLineIsColumnHeader.Size = new System.Drawing.Size(300, 20);
      this.ckbFirstLineIsColumnHeader.CheckedChanged += new EventHandler(this.ckbFirstLineIsColumnHeader_CheckedChanged);

      this.textImportFilePreview1.Name = "textImportFilePreview1";
      this.textImportFilePreview1.Location = new System.Drawing.Point(8, 36);
      this.textImportFilePreview1.Size = new System.Drawing.Size(456, 192);
      this.textImportFilePreview1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.textImportFilePreview1.DrawRuler = true;
      this.textImportFilePreview1.OnlyText = false;
      this.textImportFilePreview1.SelectColumns = false;
      this.textImportFilePreview1.DrawSelection = false;

      this.Controls.Add(this.ckbFirstLineIsColumnHeader);
      this.Controls.Add(this.textImportFilePreview1);
      this.Name = "TextWizardFixedWidthSeparation";
      this.NextStep = "TextWizardColumnDefinition";
      this.PreviousStep = "TextWizardDataDefinition";
      this.ShowStep += new ShowStepEventHandler(this.TextWizardFixedWidthSeparation_ShowStep);
      this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.TextWizardFixedWidthSeparation_ValidateStep);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
