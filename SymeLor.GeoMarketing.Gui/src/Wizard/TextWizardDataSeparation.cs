/*
 * ShowStep loads the DataHandler's settings into the controls with _Initializing set, so the
 * change events they fire do not rebuild the preview, and then builds the preview once. Afterwards
 * every control change goes through settings_Changed to updatePreview, which hands the choices to
 * the preview and cuts the lines again. ValidateStep writes the choices back to the DataHandler,
 * with the column names taken from the preview's last Reset.
 */
using System;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
  /// <summary>
  /// Text import step for delimited text: the separator, the text marker and whether the first line
  /// holds the column names, with a preview of the source cut into columns. It follows
  /// TextWizardDataDefinition and leads to TextWizardColumnDefinition.
  /// </summary>
  internal class TextWizardDataSeparation : BaseInteriorStep
  {
    // the separators of the radio buttons, in the order of _SeparatorButtons; "other" is last
    private static readonly char[] _Separators = { '\t', ';', ',', ' ' };

    /// <summary>
    /// Built in InitializeComponent so that button i stands for _Separators[i].
    /// </summary>
    private RadioButton[] _SeparatorButtons;
    private RadioButton rbOther;
    private TextBox tbOther;
    private Label lbSeparator;
    private Label lbTextMarker;
    private ComboBox cbTextMarker;
    private CheckBox ckbFirstLineIsColumnHeader;
    private SymeLor.GeoMarketing.RegioControls.TextImportFilePreview textImportFilePreview1;
    private bool _Initializing;

    public TextWizardDataSeparation() {
      InitializeComponent();
      StepTitle = GuiStrings.TextWizardDataSeparationStepTitle;
      StepDescription = GuiStrings.TextWizardDataSeparationStepDescription;
    }

    /// <summary>The separator the controls show; the other character when "other" is chosen.</summary>
    private char SelectedSeparator {
      get {
        for (int i = 0; i < _Separators.Length; i++) {
          if (_SeparatorButtons[i].Checked)
            return _Separators[i];
        }
        // tbOther.MaxLength is 1; with "other" chosen and empty this gives '\0', which
        // ValidateStep refuses.
        return tbOther.Text.Length > 0 ? tbOther.Text[0] : '\0';
      }
    }

    /// <summary>Index 0 is "no text marker", which the DataHandler writes as a space.</summary>
    private char SelectedTextMarker {
      get {
        // Items 1 and 2 are the quote characters themselves, so the item text gives the marker.
        return cbTextMarker.SelectedIndex <= 0 ? ' ' : cbTextMarker.Text[0];
      }
    }

    private void TextWizardDataSeparation_ShowStep(object sender, ShowStepEventArgs e) {
      try {
        _Initializing = true;
        DataHandler handler = ((DataHandlerWizard)this.Wizard).DataHandler;
        // A separator missing from the buttons is shown as "other" with that character.
        int index = Array.IndexOf(_Separators, handler.Separator);
        if (index >= 0) {
          _SeparatorButtons[index].Checked = true;
        } else {
          rbOther.Checked = true;
          tbOther.Text = handler.Separator.ToString();
        }
        // Any marker other than the two quotes, a space included, selects index 0.
        cbTextMarker.SelectedIndex = handler.TextMarker == '"' ? 1 : handler.TextMarker == '\'' ? 2 : 0;
        ckbFirstLineIsColumnHeader.Checked = handler.FirstLineIsColumnHeader;
        // The lines are set before updatePreview, because Reset cuts whatever lines the preview
        // holds.
        textImportFilePreview1.PreviewLines = handler.PreviewLines;
        _Initializing = false;
        updatePreview();
      } catch (Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void TextWizardDataSeparation_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e) {
      try {
        // "other" without a character cuts nothing: the step stays
        if (SelectedSeparator == '\0') {
          e.Cancel = true;
          tbOther.Focus();
          return;
        }
        DataHandler handler = ((DataHandlerWizard)this.Wizard).DataHandler;
        handler.Separator = SelectedSeparator;
        handler.TextMarker = SelectedTextMarker;
        handler.FirstLineIsColumnHeader = ckbFirstLineIsColumnHeader.Checked;
        // the names of the first line (or the preview's default names) become the column names
        handler.ColumnHeaders = textImportFilePreview1.ColumnHeaders;
        NextStep = "TextWizardColumnDefinition";
      } catch (Exception ex) {
        e.Cancel = true;
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void settings_Changed(object sender, EventArgs e) {
      // Runs even while initializing, so tbOther's state follows rbOther from the start.
      tbOther.Enabled = rbOther.Checked;
      if (!_Initializing)
        updatePreview();
    }

    private void updatePreview() {
      // The same preview type also cuts fixed-width text, so delimited mode is set each time.
      textImportFilePreview1.UseFixedWidth = false;
      textImportFilePreview1.Separator = SelectedSeparator;
      textImportFilePreview1.TextMarker = SelectedTextMarker;
      textImportFilePreview1.FirstLineIsColumnHeader = ckbFirstLineIsColumnHeader.Checked;
      textImportFilePreview1.Reset();
      // Refresh repaints at once instead of waiting for a later paint.
      textImportFilePreview1.Refresh();
    }

    private void InitializeComponent() {
      this.rbOther = new RadioButton();
      this.tbOther = new TextBox();
      this.lbSeparator = new Label();
      this.lbTextMarker = new Label();
      this.cbTextMarker = new ComboBox();
      this.ckbFirstLineIsColumnHeader = new CheckBox();
      this.textImportFilePreview1 = new SymeLor.GeoMarketing.RegioControls.TextImportFilePreview();
      this.SuspendLayout();

      this.lbSeparator.AutoSize = true;
      this.lbSeparator.Location = new System.Drawing.Point(8, 8);
      this.lbSeparator.Text = GuiManager.StringTable.Get("ImportSeparator");
      this.Controls.Add(this.lbSeparator);
      string[] names = {
        GuiManager.StringTable.Get("ImportSeparatorTabulator"),
        GuiManager.StringTable.Get("ImportSeparatorSemicolon"),
        GuiManager.StringTable.Get("ImportSeparatorComma"),
        GuiManager.StringTable.Get("ImportSeparatorSpace") };
      _SeparatorButtons = new RadioButton[_Separators.Length];
      for (int i = 0; i < _Separators.Length; i++) {
        _SeparatorButtons[i] = new RadioButton();
        _SeparatorButtons[i].Name = "rbSeparator" + i;
        _SeparatorButtons[i].Text = names[i];
        _SeparatorButtons[i].Location = new System.Drawing.Point(16 + i * 92, 28);
        _SeparatorButtons[i].Size = new System.Drawing.Size(90, 20);
        _SeparatorButtons[i].CheckedChanged += new EventHandler(this.settings_Changed);
        this.Controls.Add(_SeparatorButtons[i]);
      }
      this.rbOther.Name = "rbOther";
      this.rbOther.Text = GuiManager.StringTable.Get("ImportSeparatorOther");
      this.rbOther.Location = new System.Drawing.Point(16, 52);
      this.rbOther.Size = new System.Drawing.Size(90, 20);
      this.rbOther.CheckedChanged += new EventHandler(this.settings_Changed);
      this.tbOther.Name = "tbOther";
      this.tbOther.MaxLength = 1;
      this.tbOther.Location = new System.Drawing.Point(108, 52);
      this.tbOther.Size = new System.Drawing.Size(24, 20);
      this.tbOther.TextChanged += new EventHandler(this.settings_Changed);

      this.lbTextMarker.AutoSize = true;
      this.lbTextMarker.Location = new System.Drawing.Point(200, 55);
      this.lbTextMarker.Text = GuiManager.StringTable.Get("ImportTextMarker");
      this.cbTextMarker.Name = "cbTextMarker";
      this.cbTextMarker.DropDownStyle = ComboBoxStyle.DropDownList;
      this.cbTextMarker.Items.AddRange(new object[] { GuiManager.StringTable.Get("ImportStringIdentifierNone"), "\"", "'" });
      this.cbTextMarker.Location = new System.Drawing.Point(290, 52);
      this.cbTextMarker.Size = new System.Drawing.Size(100, 21);
      this.cbTextMarker.SelectedIndexChanged += new EventHandler(this.settings_Changed);

      this.ckbFirstLineIsColumnHeader.Name = "ckbFirstLineIsColumnHeader";
      this.ckbFirstLineIsColumnHeader.Text = GuiManager.StringTable.Get("ImportFirstLineIsColumnHeader");
      this.ckbFirstLineIsColumnHeader.Location = new System.Drawing.Point(16, 78);
      this.ckbFirstLineIsColumnHeader.Size = new System.Drawing.Size(300, 20);
      this.ckbFirstLineIsColumnHeader.CheckedChanged += new EventHandler(this.settings_Changed);

      this.textImportFilePreview1.Name = "textImportFilePreview1";
      this.textImportFilePreview1.Location = new System.Drawing.Point(8, 104);
      this.textImportFilePreview1.Size = new System.Drawing.Size(456, 124);
      this.textImportFilePreview1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.textImportFilePreview1.OnlyText = false;
      this.textImportFilePreview1.SelectColumns = false;
      this.textImportFilePreview1.DrawSelection = false;

      this.Controls.Add(this.rbOther);
      this.Controls.Add(this.tbOther);
      this.Controls.Add(this.lbTextMarker);
      this.Controls.Add(this.cbTextMarker);
      this.Controls.Add(this.ckbFirstLineIsColumnHeader);
      this.Controls.Add(this.textImportFilePreview1);
      this.Name = "TextWizardDataSeparation";
      this.NextStep = "TextWizardColumnDefinition";
      this.PreviousStep = "TextWizardDataDefinition";
      this.ShowStep += new ShowStepEventHandler(this.TextWizardDataSeparation_ShowStep);
      this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.TextWizardDataSeparation_ValidateStep);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
