/*
 * Wizard step where the user picks the encoding of a text source and whether its data is separated
 * by a character or laid out in fixed-width columns. The constructor builds a table of 30
 * encodings and lists their names in comboBox1 in the same order, so a combo index is also an
 * array index. Choosing an encoding writes it straight to the wizard's DataHandler and reloads the
 * preview from the handler's PreviewLines. ShowStep restores the controls from the handler, and
 * ValidateStep stores them and sets NextStep to the separator or fixed-width step.
 */
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.RegioControls;

namespace SymeLor.GeoMarketing.Gui.Wizard {

  /// <summary>
  /// 	<para>
  ///     Creation date:      10.10.2005
  ///     Description:        Step for getting the form of the data.
  ///     Remarks:            -
  ///  </para>
  /// </summary>
  internal class TextWizardDataDefinition : BaseInteriorStep {
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.ComboBox comboBox1;
    private System.Windows.Forms.Label label3;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ToolTip toolTip1;
    private System.Windows.Forms.RadioButton rbSeparator;
    private System.Windows.Forms.RadioButton rbFixedWidth;
    private TextImportFilePreview textImportFilePreview1;
    /// <summary>
    /// The length must match the assignments in the constructor, because comboBox1 gets one entry
    /// per element and its index is used to read this array.
    /// </summary>
    private Encoding[] _Encodings = new Encoding[30];


    #region Constructor

    public TextWizardDataDefinition() {
      // InitializeComponent must run first because it creates comboBox1 and toolTip1.
      InitializeComponent();
      // Aufbau der Dropdownbox für die Zeichensätze
      _Encodings[0] = System.Text.Encoding.GetEncoding("windows-1256");
      _Encodings[1] = System.Text.Encoding.GetEncoding("windows-1257");
      _Encodings[2] = System.Text.Encoding.GetEncoding("iso-8859-2");
      _Encodings[3] = System.Text.Encoding.GetEncoding("windows-1250");
      _Encodings[4] = System.Text.Encoding.GetEncoding("gb2312");
      _Encodings[5] = System.Text.Encoding.GetEncoding("big5");
      _Encodings[6] = System.Text.Encoding.GetEncoding("koi8-r");
      _Encodings[7] = System.Text.Encoding.GetEncoding("windows-1251");
      _Encodings[8] = System.Text.Encoding.GetEncoding("ibm863");
      _Encodings[9] = System.Text.Encoding.GetEncoding("windows-1253");
      _Encodings[10] = System.Text.Encoding.GetEncoding("windows-1255");
      _Encodings[11] = System.Text.Encoding.GetEncoding("ibm861");
      _Encodings[12] = System.Text.Encoding.GetEncoding("shift_jis");
      _Encodings[13] = System.Text.Encoding.GetEncoding("ks_c_5601-1987");
      _Encodings[14] = System.Text.Encoding.GetEncoding("iso-8859-15");
      _Encodings[15] = System.Text.Encoding.GetEncoding("ibm865");
      _Encodings[16] = System.Text.Encoding.GetEncoding("ibm437");
      // This name also appears at index 2; the search in ShowStep stops at the first equal entry,
      // so this encoding is shown at index 2.
      _Encodings[17] = System.Text.Encoding.GetEncoding("iso-8859-2");
      _Encodings[18] = System.Text.Encoding.GetEncoding("ibm860");
      _Encodings[19] = System.Text.Encoding.GetEncoding("windows-874");
      _Encodings[20] = System.Text.Encoding.GetEncoding("windows-1254");
      _Encodings[21] = System.Text.Encoding.GetEncoding("utf-7");
      _Encodings[22] = System.Text.Encoding.GetEncoding("utf-8");
      _Encodings[23] = System.Text.Encoding.GetEncoding("utf-16");
      _Encodings[24] = System.Text.Encoding.GetEncoding("unicodeFFFE");
      _Encodings[25] = System.Text.Encoding.GetEncoding("us-ascii");
      _Encodings[26] = System.Text.Encoding.GetEncoding("windows-1258");
      _Encodings[27] = System.Text.Encoding.GetEncoding("ibm850");
      _Encodings[28] = System.Text.Encoding.GetEncoding("iso-8859-1");
      _Encodings[29] = System.Text.Encoding.GetEncoding("windows-1252");

      comboBox1.Items.Clear();
      foreach (Encoding enc in _Encodings) {
        comboBox1.Items.Add(enc.EncodingName);
      }
      // Index 27 is ibm850. Setting it raises comboBox1_SelectedIndexChanged, which returns at
      // once while Wizard is null, so the tooltip is set here directly.
      comboBox1.SelectedIndex = 27;
      toolTip1.SetToolTip(comboBox1, "(" + _Encodings[27].CodePage + " / " + _Encodings[27].BodyName + ")");

      InitStrings();
    }


    private void InitStrings() {
      StepTitle = GuiManager.StringTable.Get("TextWizardDataDefinitionStepTitle");
      StepDescription = GuiManager.StringTable.Get("TextWizardDataDefinitionStepDescription");
    }
    #endregion


    #region Implementation

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
    #endregion



    #region Eventhandling

    private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e) {
      try {
        if (this.Wizard==null) return;
        // The cast throws if the hosting wizard is not a DataHandlerWizard, and the catch below
        // reports it.
        DataHandler handler = ((DataHandlerWizard)this.Wizard).DataHandler;

        handler.Encoding = _Encodings[comboBox1.SelectedIndex];

        toolTip1.SetToolTip(comboBox1, "(" + handler.Encoding.CodePage + " / " + handler.Encoding.BodyName + ")");
        initPreviewText();
      } catch (Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }
    #endregion

    private void initPreviewText() {
      DataHandler handler = ((DataHandlerWizard)this.Wizard).DataHandler;

      textImportFilePreview1.PreviewLines = handler.PreviewLines;
      textImportFilePreview1.Reset();
    }

    private void TextWizardDataDefinition_ShowStep(object sender, ShowStepEventArgs e) {
      try {
        DataHandler handler = ((DataHandlerWizard)this.Wizard).DataHandler;

        // The encoding can be chosen only for file sources.
        if(handler.DataSourceType == DataSourceType.File) {
          comboBox1.Enabled = true;
        } else {
          comboBox1.Enabled = false;
          
        }
        if(handler.UseFixedWidth) {
          rbFixedWidth.Checked = true;
        } else {
          rbSeparator.Checked = true;
        }

        // When no entry equals the handler's encoding, comboBox1 keeps its current selection; when
        // one does, the index change raises comboBox1_SelectedIndexChanged, which writes that same
        // encoding back.
        for (int i=0; i<_Encodings.Length; i++) {
          if (_Encodings[i].Equals(handler.Encoding)) {
            comboBox1.SelectedIndex=i;
            break;
          }
        }
        initPreviewText();
      } catch (Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void TextWizardDataDefinition_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e) {
      try{
        // Datenportation festhalten

        DataHandler handler = ((DataHandlerWizard)this.Wizard).DataHandler;

        // The encoding is written again so the handler matches the combo box even if no index
        // change reached it.
        handler.Encoding = _Encodings[comboBox1.SelectedIndex];
        handler.UseFixedWidth = rbFixedWidth.Checked;
        if(rbSeparator.Checked) {
          NextStep = "TextWizardDataSeparation";
        } else {
          NextStep = "TextWizardFixedWidthSeparation";
        }
      } catch(Exception ex) {
        e.Cancel = true;
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TextWizardDataDefinition));
      this.rbSeparator = new System.Windows.Forms.RadioButton();
      this.label1 = new System.Windows.Forms.Label();
      this.rbFixedWidth = new System.Windows.Forms.RadioButton();
      this.label2 = new System.Windows.Forms.Label();
      this.comboBox1 = new System.Windows.Forms.ComboBox();
      this.label3 = new System.Windows.Forms.Label();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.textImportFilePreview1 = new SymeLor.GeoMarketing.RegioControls.TextImportFilePreview();
      this.SuspendLayout();
      // 
      // Description
      // 
      resources.ApplyResources(this.Description, "Description");
      // 
      // rbSeparator
      // 
      this.rbSeparator.Checked = true;
      resources.ApplyResources(this.rbSeparator, "rbSeparator");
      this.rbSeparator.Name = "rbSeparator";
      this.rbSeparator.TabStop = true;
      this.rbSeparator.CheckedChanged += new System.EventHandler(this.rbSeparator_CheckedChanged);
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // rbFixedWidth
      // 
      resources.ApplyResources(this.rbFixedWidth, "rbFixedWidth");
      this.rbFixedWidth.Name = "rbFixedWidth";
      this.rbFixedWidth.CheckedChanged += new System.EventHandler(this.rbSeparator_CheckedChanged);
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // comboBox1
      // 
      this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      resources.ApplyResources(this.comboBox1, "comboBox1");
      this.comboBox1.Name = "comboBox1";
      this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // textImportFilePreview1
      // 
      this.textImportFilePreview1.ColumnHeaders = null;
      this.textImportFilePreview1.ColumnIndices = ((System.Collections.SortedList)(resources.GetObject("textImportFilePreview1.ColumnIndices")));
      this.textImportFilePreview1.DrawRuler = false;
      this.textImportFilePreview1.DrawSelection = true;
      this.textImportFilePreview1.FirstLineIsColumnHeader = false;
      resources.ApplyResources(this.textImportFilePreview1, "textImportFilePreview1");
      this.textImportFilePreview1.Name = "textImportFilePreview1";
      this.textImportFilePreview1.OnlyText = true;
      this.textImportFilePreview1.PreviewLines = new string[] {
        "Regio.NET;Regio.NET;Regio.NET;Regio.NET",
        "Regio.NET;Regio.NET;Regio.NET;Regio.NET;",
        "Regio.NET;Regio.NET;Regio.NET;Regio.NET;"};
      this.textImportFilePreview1.SelectColumns = true;
      this.textImportFilePreview1.SelectedColumns = ((System.Collections.ArrayList)(resources.GetObject("textImportFilePreview1.SelectedColumns")));
      this.textImportFilePreview1.SelectionColor = System.Drawing.Color.LightBlue;
      this.textImportFilePreview1.Separator = ';';
      this.textImportFilePreview1.TextMarker = '\0';
      this.textImportFilePreview1.UseFixedWidth = true;
      // 
      // TextWizardDataDefinition
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.textImportFilePreview1);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.comboBox1);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.rbFixedWidth);
      this.Controls.Add(this.rbSeparator);
      this.Controls.Add(this.label1);
      this.Name = "TextWizardDataDefinition";
      this.NextStep = "TextWizardDataSeparation";
      this.PreviousStep = "SelectDataSource";
      this.StepDescription = "Wählen Sie die Form, in der Ihre Daten vorliegen.";
      this.StepTitle = "Wie sind Ihre Daten strukturiert?";
      this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.TextWizardDataDefinition_ShowStep);
      this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.TextWizardDataDefinition_ValidateStep);
      this.Controls.SetChildIndex(this.label1, 0);
      this.Controls.SetChildIndex(this.rbSeparator, 0);
      this.Controls.SetChildIndex(this.Description, 0);
      this.Controls.SetChildIndex(this.rbFixedWidth, 0);
      this.Controls.SetChildIndex(this.label2, 0);
      this.Controls.SetChildIndex(this.comboBox1, 0);
      this.Controls.SetChildIndex(this.label3, 0);
      this.Controls.SetChildIndex(this.textImportFilePreview1, 0);
      this.ResumeLayout(false);

    }

    #endregion

    /// <summary>
    /// Both radio buttons are wired to this empty handler; their state reaches the handler only in
    /// ValidateStep.
    /// </summary>
    private void rbSeparator_CheckedChanged(object sender, System.EventArgs e) {
    }

  }
}
