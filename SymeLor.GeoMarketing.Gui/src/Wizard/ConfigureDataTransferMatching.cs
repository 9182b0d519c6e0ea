/*
 * Wizard step where the user chooses how imported values are compared (as text or as numbers),
 * what happens to values with no match, what happens to badly formatted values, and how many
 * characters to cut, and which then runs the import. ShowStep copies the settings from the
 * DataTransferHandler into the controls, and ValidateStep writes them back and calls Execute while
 * a temporary ProgressControl covers the step. The DataTransferHandler property must be set before
 * the step is shown, because both handlers use it directly. The choice lists are wrapper arrays
 * built once in InitStrings, and the selection code hard-codes positions in them, so reordering an
 * array means updating every index that refers to it.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.RegioControls;


namespace SymeLor.GeoMarketing.Gui.Wizard {
  /// <summary>
  /// 	<para>
  ///     Creation date:      24.09.2005
  ///     Description:        Configuration for Dataimport of handled shapefiles
  ///     Remarks:            -
  ///  </para>
  /// </summary>
  internal class ConfigureDataTransferMatching : BaseInteriorStep {
    private DataTransferHandler _DataTransferHandler;
    private ProgressControl _ProgressControl;
    /// <summary>
    /// No-match choices for text comparison: Exact, ChooseNext, ChoosePrev and the skip entry at
    /// index 3.
    /// </summary>
    private LayerImportMatchingWrapper[] _TextModeItems;
    /// <summary>
    /// No-match choices for numeric comparison: the text choices plus MatchNearest at index 3,
    /// which moves the skip entry to index 4.
    /// </summary>
    private LayerImportMatchingWrapper[] _NumericModeItems;
    /// <summary>
    /// Choices for format errors; ValidateStep reads only their Skip flag.
    /// </summary>
    private LayerImportMatchingWrapper[] _FormatErrorItems;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label lblAction;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.ComboBox cbCompareType;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.NumericUpDown nudCutChars;
    private System.Windows.Forms.ComboBox cbFormatErrorAction;
    private System.Windows.Forms.ComboBox cbNotFoundAction;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;

    #region Properties

    public DataTransferHandler DataTransferHandler {
      get { return _DataTransferHandler; }
      set { _DataTransferHandler = value; }
    }

    #endregion

    public ConfigureDataTransferMatching() {
      InitializeComponent();

      // The designer items are replaced by string-table texts; ShowStep and ValidateStep treat
      // index 0 as text comparison and index 1 as value comparison.
      cbCompareType.Items.Clear();
      cbCompareType.Items.AddRange(new string[] { 
							     GuiManager.StringTable.Get("CompareAsText"), 
							     GuiManager.StringTable.Get("CompareAsValue") } );

      InitStrings();
      // InitStrings must run first: setting the index raises cbCompareType_SelectedIndexChanged,
      // which fills cbNotFoundAction from _TextModeItems.
      cbCompareType.SelectedIndex = 0;
    }

    private void InitStrings() {
      StepTitle = GuiManager.StringTable.Get("ConfigureDataTransferMatchingStepTitle");
      StepDescription = GuiManager.StringTable.Get("ConfigureDataTransferMatchingStepDescription");

      // Each skip entry carries MatchingMode Exact with Skip true, so choosing it stores Exact
      // together with IgnoreNoMatch = true.
      _NumericModeItems = new LayerImportMatchingWrapper[5];
      _NumericModeItems[0] = new LayerImportMatchingWrapper();
      _NumericModeItems[0].MatchingMode = LayerImportMatching.Exact;
      _NumericModeItems[0].Skip = false;
      _NumericModeItems[0].Text = GuiManager.StringTable.Get("MatchExactSaveErrors");

      _NumericModeItems[1] = new LayerImportMatchingWrapper();
      _NumericModeItems[1].MatchingMode = LayerImportMatching.ChooseNext;
      _NumericModeItems[1].Skip = false;
      _NumericModeItems[1].Text = GuiManager.StringTable.Get("MatchNext");

      _NumericModeItems[2] = new LayerImportMatchingWrapper();
      _NumericModeItems[2].MatchingMode = LayerImportMatching.ChoosePrev;
      _NumericModeItems[2].Skip = false;
      _NumericModeItems[2].Text = GuiManager.StringTable.Get("MatchPrevious");

      _NumericModeItems[3] = new LayerImportMatchingWrapper();
      _NumericModeItems[3].MatchingMode = LayerImportMatching.MatchNearest;
      _NumericModeItems[3].Skip = false;
      _NumericModeItems[3].Text = GuiManager.StringTable.Get("MatchNearest");

      _NumericModeItems[4] = new LayerImportMatchingWrapper();
      _NumericModeItems[4].MatchingMode = LayerImportMatching.Exact;
      _NumericModeItems[4].Skip = true;
      _NumericModeItems[4].Text = GuiManager.StringTable.Get("MatchSkip");

      _TextModeItems= new LayerImportMatchingWrapper[4];
      _TextModeItems[0] = new LayerImportMatchingWrapper();
      _TextModeItems[0].MatchingMode = LayerImportMatching.Exact;
      _TextModeItems[0].Skip = false;
      _TextModeItems[0].Text = GuiManager.StringTable.Get("MatchExactSaveErrors");

      _TextModeItems[1] = new LayerImportMatchingWrapper();
      _TextModeItems[1].MatchingMode = LayerImportMatching.ChooseNext;
      _TextModeItems[1].Skip = false;
      _TextModeItems[1].Text = GuiManager.StringTable.Get("MatchNext");

      _TextModeItems[2] = new LayerImportMatchingWrapper();
      _TextModeItems[2].MatchingMode = LayerImportMatching.ChoosePrev;
      _TextModeItems[2].Skip = false;
      _TextModeItems[2].Text = GuiManager.StringTable.Get("MatchPrevious");

      _TextModeItems[3] = new LayerImportMatchingWrapper();
      _TextModeItems[3].MatchingMode = LayerImportMatching.Exact;
      _TextModeItems[3].Skip = true;
      _TextModeItems[3].Text = GuiManager.StringTable.Get("MatchSkip");

      _FormatErrorItems = new LayerImportMatchingWrapper[2];
      _FormatErrorItems[0] = new LayerImportMatchingWrapper();
      _FormatErrorItems[0].MatchingMode = LayerImportMatching.Exact;
      _FormatErrorItems[0].Skip = false;
      _FormatErrorItems[0].Text = GuiManager.StringTable.Get("MatchExactSaveErrors");

      _FormatErrorItems[1] = new LayerImportMatchingWrapper();
      _FormatErrorItems[1].MatchingMode = LayerImportMatching.Exact;
      _FormatErrorItems[1].Skip = true;
      _FormatErrorItems[1].Text = GuiManager.StringTable.Get("MatchSkip");
    }

    #region eVentHandling

    /// <summary>
    /// The Next button is relabelled because leaving this step through ValidateStep starts the
    /// import.
    /// </summary>
    private void ConfigureDataTransferMatching_ShowStep(object sender, ShowStepEventArgs e) {
      try {
        this.Wizard.NextButtonText = GuiManager.StringTable.Get("WizardCalculate");

        if(_DataTransferHandler.CompareAsText) {
          // Setting the index can raise cbCompareType_SelectedIndexChanged, which fills the list
          // from the current selection; the Clear and AddRange below replace that, so the
          // selection comes from the handler's state.
          cbCompareType.SelectedIndex=0;
          cbNotFoundAction.Items.Clear();
          cbNotFoundAction.Items.AddRange(_TextModeItems);
          if(_DataTransferHandler.IgnoreNoMatch) {
            cbNotFoundAction.SelectedIndex = 3;
          } else {
            // MatchNearest has no entry in the text list, so a stored MatchNearest falls to
            // default and shows as Exact at index 0.
            switch (_DataTransferHandler.ImportMatchType) {
              case LayerImportMatching.ChooseNext:
                cbNotFoundAction.SelectedIndex = 1;
                break;
              case LayerImportMatching.ChoosePrev:
                cbNotFoundAction.SelectedIndex = 2;
                break;
              case LayerImportMatching.Exact:
                cbNotFoundAction.SelectedIndex = 0;
                break;
              default:
                cbNotFoundAction.SelectedIndex = 0;
                break;
            }
          }
        } else {
          cbCompareType.SelectedIndex = 1;
          cbNotFoundAction.Items.Clear();
          cbNotFoundAction.Items.AddRange(_NumericModeItems);
          if(_DataTransferHandler.IgnoreNoMatch) {
            // Index 4 is the skip entry in the five-item numeric list.
            cbNotFoundAction.SelectedIndex=4;
          } else {
            switch (_DataTransferHandler.ImportMatchType) {
              case LayerImportMatching.ChooseNext:
                cbNotFoundAction.SelectedIndex = 1;
                break;
              case LayerImportMatching.ChoosePrev:
                cbNotFoundAction.SelectedIndex = 2;
                break;
              case LayerImportMatching.MatchNearest:
                cbNotFoundAction.SelectedIndex = 3;
                break;
              case LayerImportMatching.Exact:
                cbNotFoundAction.SelectedIndex = 0;
                break;
              default:
                cbNotFoundAction.SelectedIndex = 0;
                break;
            }
          }
        }

        // The format-error list is filled only on the first show; on later shows the user's last
        // choice stays and IgnoreFormatErrors is not read again.
        if (cbFormatErrorAction.Items.Count==0) {
          cbFormatErrorAction.Items.AddRange(_FormatErrorItems);
          if (_DataTransferHandler.IgnoreFormatErrors) {
            cbFormatErrorAction.SelectedIndex = 1;
          } else {
            cbFormatErrorAction.SelectedIndex = 0;
          }
        }
        // Assigning a value outside the control's Minimum and Maximum throws
        // ArgumentOutOfRangeException, which the catch below handles.
        nudCutChars.Value = _DataTransferHandler.CutCharCount;
      } catch (Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// Setting e.Cancel keeps the wizard on this step, either when Execute returns false or when an
    /// exception is caught.
    /// </summary>
    private void ConfigureDataTransferMatching_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e) {
      try {
        if(cbCompareType.SelectedIndex==0) {
          _DataTransferHandler.CompareAsText=true;
        } else {
          _DataTransferHandler.CompareAsText=false;
        }
        // If nothing is selected, the cast yields null and the member access throws; the outer
        // catch then cancels the step.
        _DataTransferHandler.ImportMatchType = ((LayerImportMatchingWrapper) cbNotFoundAction.SelectedItem).MatchingMode;
        _DataTransferHandler.IgnoreNoMatch = ((LayerImportMatchingWrapper) cbNotFoundAction.SelectedItem).Skip;
        _DataTransferHandler.IgnoreFormatErrors = ((LayerImportMatchingWrapper) cbFormatErrorAction.SelectedItem).Skip;
        _DataTransferHandler.CutCharCount = (int)nudCutChars.Value;

        this.SuspendLayout();
        // IgnoreProgressEvents returns the earlier setting; the outer finally restores it even
        // when Execute throws.
        bool prevProgressValue = _DataTransferHandler.GuiManager.IgnoreProgressEvents(true);
        try {
          // ProgressControl einblenden
          // ACHTUNG: NICHT einfügen, wenn gar nicht importiert wird (Test der SPALTENZUORDNUNG)
          _ProgressControl = new ProgressControl();
          // Docked to fill and brought to the front, the control covers the settings controls
          // during the import.
          _ProgressControl.Dock = DockStyle.Fill;
          _ProgressControl.Location = new System.Drawing.Point(0, 0);
          _ProgressControl.Name = "progressControl1";
          _ProgressControl.Size = this.Size;

          this.Controls.Add(_ProgressControl);
          _ProgressControl.BringToFront();
          
          // Through these handlers the wizard's progress display and Cancel button follow the
          // import's start and end.
          _ProgressControl.ProgressStarted += new ProgressHandler(progressControl_ProgressStarted);
          _ProgressControl.ProgressEnd += new ProgressHandler(progressControl_ProgressEnd);

          // The title and description are saved so the finally block can restore them after the
          // import.
          string prevStepTitle =  this.StepTitle;
          string prevStepDescription =  this.StepDescription;
          StepTitle = GuiManager.StringTable.Get("TransferingLayerData");
          StepDescription = "";
          this.ResumeLayout();

          try {
            // A false result cancels the step; a true result sets the button text back to Next.
            if (!_DataTransferHandler.Execute(_ProgressControl)) e.Cancel=true;			// Dies läßt Importstart hier scheitern
            else this.Wizard.NextButtonText = GuiManager.StringTable.Get("WizardNext");
          } finally {
            // ProgressControl ausblenden und freigeben
            _ProgressControl.ProgressStarted -= new ProgressHandler(progressControl_ProgressStarted);
            // A new delegate instance removes the earlier subscription because delegates are equal
            // when their target and method match.
            _ProgressControl.ProgressEnd -= new ProgressHandler(progressControl_ProgressEnd);

            this.Controls.Remove(_ProgressControl);
            _ProgressControl.Dispose();
            // Setting the field to null makes a later Wizard_CancelClicked do nothing.
            _ProgressControl = null;

            StepTitle = prevStepTitle;
            StepDescription = prevStepDescription;
          }
        } finally {
          _DataTransferHandler.GuiManager.IgnoreProgressEvents(prevProgressValue);
        }
      } catch(Exception ex) {
        e.Cancel=true;
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    #region ChangeEvent: cbCompareType	
    /// <summary>
    /// Keeps the user's no-match choice when the comparison type changes by mapping it to the same
    /// entry in the new list. For example, numeric skip at index 4 becomes text index 3, and
    /// numeric MatchNearest at index 3 becomes text Exact at index 0 because the text list lacks
    /// it.
    /// </summary>
    private void cbCompareType_SelectedIndexChanged(object sender, System.EventArgs e) {
      try {
        // Abbruch wenn keine Auswahl vorhanden
        if(cbCompareType.SelectedIndex<0) {
          // The index is -1 while the combo box has no selection, and then there is nothing to
          // map.
          return;
        }

        LayerImportMatching previousMode = LayerImportMatching.Exact;
        bool previousSkip = false;

        if(cbNotFoundAction.SelectedItem!=null) {
          previousMode = ((LayerImportMatchingWrapper) cbNotFoundAction.SelectedItem).MatchingMode;
          previousSkip = ((LayerImportMatchingWrapper) cbNotFoundAction.SelectedItem).Skip;
        }

        cbNotFoundAction.Items.Clear();
        if(cbCompareType.SelectedIndex==0) {
          // Textvergleich
          cbNotFoundAction.Items.AddRange(_TextModeItems);
          if(previousSkip) {
            cbNotFoundAction.SelectedIndex=3;
          } else {
            switch (previousMode) {
              case LayerImportMatching.ChooseNext:
                cbNotFoundAction.SelectedIndex = 1;
                break;
              case LayerImportMatching.ChoosePrev:
                cbNotFoundAction.SelectedIndex = 2;
                break;
              default:
                cbNotFoundAction.SelectedIndex = 0;
                break;
            }
          }
        } else {
          // Numerischer Vergleich
          cbNotFoundAction.Items.AddRange(_NumericModeItems);
          if(previousSkip) {
            cbNotFoundAction.SelectedIndex=4;
          } else {
            switch (previousMode) {
              case LayerImportMatching.ChooseNext:
                cbNotFoundAction.SelectedIndex = 1;
                break;
              case LayerImportMatching.ChoosePrev:
                cbNotFoundAction.SelectedIndex = 2;
                break;
              case LayerImportMatching.MatchNearest:
                cbNotFoundAction.SelectedIndex = 3;
                break;
              default:
                cbNotFoundAction.SelectedIndex = 0;
                break;
            }
          }
        }
      } catch (Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }


    #endregion

    #region ProgressControl

    /// <summary>
    /// Paired with progressControl_ProgressEnd, which disables progress and removes the same Cancel
    /// subscription.
    /// </summary>
    private void progressControl_ProgressStarted(Progress prg) {
      try {
        this.Wizard.EnableProgress();
        this.Wizard.CancelClicked += new EventHandler(Wizard_CancelClicked);
      } catch (Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void Wizard_CancelClicked(object sender, EventArgs e) {
      try {
        // Cancel is forwarded only while an import's ProgressControl exists.
        if(_ProgressControl!=null) _ProgressControl.Cancel();
      } catch(Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void progressControl_ProgressEnd(Progress prg) {
      try {
        this.Wizard.DisableProgress();
        this.Wizard.CancelClicked -= new EventHandler(Wizard_CancelClicked);
      } catch(Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }
    #endregion

    #endregion

    #region Implementation

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
    #endregion

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigureDataTransferMatching));
      this.lblAction = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.cbCompareType = new System.Windows.Forms.ComboBox();
      this.label4 = new System.Windows.Forms.Label();
      this.nudCutChars = new System.Windows.Forms.NumericUpDown();
      this.cbFormatErrorAction = new System.Windows.Forms.ComboBox();
      this.cbNotFoundAction = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      ((System.ComponentModel.ISupportInitialize)(this.nudCutChars)).BeginInit();
      this.SuspendLayout();
      // 
      // Description
      // 
      resources.ApplyResources(this.Description, "Description");
      // 
      // lblAction
      // 
      resources.ApplyResources(this.lblAction, "lblAction");
      this.lblAction.Name = "lblAction";
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // cbCompareType
      // 
      this.cbCompareType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbCompareType.Items.AddRange(new object[] {
        resources.GetString("cbCompareType.Items"),
        resources.GetString("cbCompareType.Items1")});
      resources.ApplyResources(this.cbCompareType, "cbCompareType");
      this.cbCompareType.Name = "cbCompareType";
      this.cbCompareType.SelectedIndexChanged += new System.EventHandler(this.cbCompareType_SelectedIndexChanged);
      // 
      // label4
      // 
      resources.ApplyResources(this.label4, "label4");
      this.label4.Name = "label4";
      // 
      // nudCutChars
      // 
      resources.ApplyResources(this.nudCutChars, "nudCutChars");
      this.nudCutChars.Name = "nudCutChars";
      // 
      // cbFormatErrorAction
      // 
      this.cbFormatErrorAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbFormatErrorAction.FormattingEnabled = true;
      resources.ApplyResources(this.cbFormatErrorAction, "cbFormatErrorAction");
      this.cbFormatErrorAction.Name = "cbFormatErrorAction";
      // 
      // cbNotFoundAction
      // 
      this.cbNotFoundAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbNotFoundAction.FormattingEnabled = true;
      resources.ApplyResources(this.cbNotFoundAction, "cbNotFoundAction");
      this.cbNotFoundAction.Name = "cbNotFoundAction";
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // ConfigureDataTransferMatching
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.cbFormatErrorAction);
      this.Controls.Add(this.cbNotFoundAction);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.lblAction);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.nudCutChars);
      this.Controls.Add(this.cbCompareType);
      this.Controls.Add(this.label3);
      this.Name = "ConfigureDataTransferMatching";
      this.NextStep = "DataTransferFinished";
      this.PreviousStep = "MatchDataTransferColumns";
      this.StepDescription = "Wählen Sie die Vergleichsstrategie und entscheiden Sie, was mit nicht zuordenbaren bzw. falsch formatierten Daten geschehen soll.";
      this.StepTitle = "Wie werden Daten verglichen und korrigiert?";
      this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ConfigureDataTransferMatching_ShowStep);
      this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ConfigureDataTransferMatching_ValidateStep);
      this.Controls.SetChildIndex(this.label3, 0);
      this.Controls.SetChildIndex(this.cbCompareType, 0);
      this.Controls.SetChildIndex(this.nudCutChars, 0);
      this.Controls.SetChildIndex(this.label4, 0);
      this.Controls.SetChildIndex(this.lblAction, 0);
      this.Controls.SetChildIndex(this.Description, 0);
      this.Controls.SetChildIndex(this.label2, 0);
      this.Controls.SetChildIndex(this.label1, 0);
      this.Controls.SetChildIndex(this.cbNotFoundAction, 0);
      this.Controls.SetChildIndex(this.cbFormatErrorAction, 0);
      ((System.ComponentModel.ISupportInitialize)(this.nudCutChars)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion
  }
}
