/*
 * Provides the import wizard page where the user chooses how imported values are compared, what
 * happens to unmatched or badly formatted records, and where rejected records are written. Each
 * time the page is shown, ConfigurateImport_ShowStep loads the current settings from the
 * DataHandler of the DataHandlerWizard into the controls. cbCompareType_SelectedIndexChanged swaps
 * the list of not-found actions between the text and numeric sets and keeps the equivalent choice.
 * When the user moves on, ConfigurateImport_ValidateStep checks the error-file name, copies every
 * control value back into the DataHandler and runs Execute with a progress display and a cancel
 * hook. handleErrorString then sorts the returned string into an error to report or the name of
 * the next step. The wrapper arrays built in InitStrings must exist before either combo-filling
 * handler runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using System.IO;
using System.Security;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Configure value matching.
    /// </summary>
    internal class ConfigurateImport : BaseInteriorStep
    {
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        /// <summary>
        /// Its value is truncated to an int and stored as DataHandler.CutDigits when the step is
        /// validated.
        /// </summary>
        private NumericUpDown nudCutChars;
        private ComboBox cbCompareType;
        private Label lblAction;
        private ComboBox cbNotFoundAction;
        private ComboBox cbFormatErrorAction;
        private CheckBox ckbSaveErrors;
        private Button btnSaveErrors;
        private TextBox tbSavedErrors;
        private SaveFileDialog saveFileDialog1;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Not-found actions offered when comparing as text: Exact, Next, Previous and Skip, at
        /// indices 0 to 3. ShowStep and cbCompareType_SelectedIndexChanged select entries by these
        /// fixed positions, so reordering the array means changing those indices too.
        /// </summary>
        private LayerImportMatchingWrapper[] _TextModeItems;
        /// <summary>
        /// Not-found actions offered when comparing as values. This list also has MatchNearest at
        /// index 3, which pushes Skip to index 4.
        /// </summary>
        private LayerImportMatchingWrapper[] _NumericModeItems;
        /// <summary>
        /// Shown only when the DataHandler reports SupportsAdditionalMatchings. ValidateStep sends
        /// its value only while it is visible.
        /// </summary>
        private CheckBox ckbUsePOBoxData;
        
        
        /// <summary>
        /// The two format-error actions, exact with saved errors (index 0) and skip (index 1). Only
        /// their Skip flag is read back.
        /// </summary>
        private LayerImportMatchingWrapper[] _FormatErrorItems;
        /// <summary>
        /// Konstruktor
        /// </summary>
        public ConfigurateImport()
        {
            // The designer has already wired cbCompareType_SelectedIndexChanged at this point, so
            // the SelectedIndex assignment below will run it.
            InitializeComponent();

            // Set up elements in combobox that can't be set up in the designer at development time.
            this.cbCompareType.Items.Clear();
            // Replaces the designer's resource strings with localized ones. Index 0 means text
            // comparison and index 1 means value comparison, and the rest of the class relies on
            // that order.
            this.cbCompareType.Items.AddRange(new string[] {GuiManager.StringTable.Get("CompareAsText"),
                                                            GuiManager.StringTable.Get("CompareAsValue")});

            // This must run before SelectedIndex is set. The change handler fills cbNotFoundAction
            // from _TextModeItems, and that array does not exist until InitStrings creates it.
            InitStrings();
            // Moving from -1 to 0 fires the change handler, which fills cbNotFoundAction with the
            // text list and selects Exact, because nothing was selected before.
            this.cbCompareType.SelectedIndex = 0;
        }

        /// <summary>
        /// Sets the localized titles and dialog filter, then builds the three wrapper arrays that
        /// the combo boxes display.
        /// </summary>
        private void InitStrings()
        {
            StepTitle = GuiManager.StringTable.Get("ConfigurateImportStepTitle");
            StepDescription = GuiManager.StringTable.Get("ConfigurateImportStepDescription");
            saveFileDialog1.Filter = GuiManager.StringTable.Get("SaveErrorsFileFilter");

            // Five numeric-mode entries. The last one uses Exact as its mode with Skip set, so
            // choosing it makes ValidateStep write MatchType = Exact together with SkipUnmatched =
            // true.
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

            // The text list has no MatchNearest entry, so its Skip entry sits at index 3 instead
            // of 4.
            _TextModeItems = new LayerImportMatchingWrapper[4];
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

            // Both format-error entries carry Exact as their mode. ValidateStep reads only the
            // Skip flag from this combo.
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

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases components created by the designer only on an explicit dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Designer generierter Code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigurateImport));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.cbCompareType = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.nudCutChars = new System.Windows.Forms.NumericUpDown();
            this.lblAction = new System.Windows.Forms.Label();
            this.cbNotFoundAction = new System.Windows.Forms.ComboBox();
            this.cbFormatErrorAction = new System.Windows.Forms.ComboBox();
            this.ckbSaveErrors = new System.Windows.Forms.CheckBox();
            this.btnSaveErrors = new System.Windows.Forms.Button();
            this.tbSavedErrors = new System.Windows.Forms.TextBox();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.ckbUsePOBoxData = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.nudCutChars)).BeginInit();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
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
            // lblAction
            // 
            resources.ApplyResources(this.lblAction, "lblAction");
            this.lblAction.Name = "lblAction";
            // 
            // cbNotFoundAction
            // 
            this.cbNotFoundAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbNotFoundAction.FormattingEnabled = true;
            resources.ApplyResources(this.cbNotFoundAction, "cbNotFoundAction");
            this.cbNotFoundAction.Name = "cbNotFoundAction";
            // 
            // cbFormatErrorAction
            // 
            this.cbFormatErrorAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFormatErrorAction.FormattingEnabled = true;
            resources.ApplyResources(this.cbFormatErrorAction, "cbFormatErrorAction");
            this.cbFormatErrorAction.Name = "cbFormatErrorAction";
            // 
            // ckbSaveErrors
            // 
            resources.ApplyResources(this.ckbSaveErrors, "ckbSaveErrors");
            this.ckbSaveErrors.Name = "ckbSaveErrors";
            this.ckbSaveErrors.UseVisualStyleBackColor = true;
            this.ckbSaveErrors.CheckedChanged += new System.EventHandler(this.ckbSaveErrors_CheckedChanged);
            // 
            // btnSaveErrors
            // 
            this.btnSaveErrors.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.btnSaveErrors, "btnSaveErrors");
            this.btnSaveErrors.Name = "btnSaveErrors";
            this.btnSaveErrors.UseVisualStyleBackColor = false;
            this.btnSaveErrors.Click += new System.EventHandler(this.btnSaveErrors_Click);
            // 
            // tbSavedErrors
            // 
            this.tbSavedErrors.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.tbSavedErrors, "tbSavedErrors");
            this.tbSavedErrors.Name = "tbSavedErrors";
            this.tbSavedErrors.ReadOnly = true;
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "imp";
            resources.ApplyResources(this.saveFileDialog1, "saveFileDialog1");
            this.saveFileDialog1.OverwritePrompt = false;
            // 
            // ckbUsePOBoxData
            // 
            resources.ApplyResources(this.ckbUsePOBoxData, "ckbUsePOBoxData");
            this.ckbUsePOBoxData.Name = "ckbUsePOBoxData";
            this.ckbUsePOBoxData.UseVisualStyleBackColor = true;
            // 
            // ConfigurateImport
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ckbUsePOBoxData);
            this.Controls.Add(this.btnSaveErrors);
            this.Controls.Add(this.tbSavedErrors);
            this.Controls.Add(this.ckbSaveErrors);
            this.Controls.Add(this.cbFormatErrorAction);
            this.Controls.Add(this.lblAction);
            this.Controls.Add(this.cbNotFoundAction);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cbCompareType);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.nudCutChars);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Name = "ConfigurateImport";
            this.NextStep = "ImportFinished";
            this.PreviousStep = "MatchColumns";
            this.StepDescription = "Wählen Sie die Art des Vergleichs und die Vorgehensweise bei der Fehlerkorrektur v" +
                "on nicht zuzuordnenden oder falsch formatierten Datensätzen.";
            this.StepTitle = "Wie sollen Daten verglichen und korrigiert werden?";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ConfigurateImport_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ConfigurateImport_ValidateStep);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.nudCutChars, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.cbCompareType, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.cbNotFoundAction, 0);
            this.Controls.SetChildIndex(this.lblAction, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.cbFormatErrorAction, 0);
            this.Controls.SetChildIndex(this.ckbSaveErrors, 0);
            this.Controls.SetChildIndex(this.tbSavedErrors, 0);
            this.Controls.SetChildIndex(this.btnSaveErrors, 0);
            this.Controls.SetChildIndex(this.ckbUsePOBoxData, 0);
            ((System.ComponentModel.ISupportInitialize)(this.nudCutChars)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Runs when the user leaves the page forward, and setting e.Cancel keeps the user on it.
        /// The order is: validate the error file, copy the settings into the DataHandler, run
        /// Execute while progress is shown, then turn the result into either an error or the next
        /// step name. Any exception also cancels the move.
        /// </summary>
        private void ConfigurateImport_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                // A name made only of spaces counts as missing, because it is trimmed before the
                // comparison.
                if (this.ckbSaveErrors.Checked && tbSavedErrors.Text.Trim() == "")
                {
                    e.Cancel = true;
                    GuiMessages.ShowMessage(GuiManager.StringTable.Get("ErrorFileNameMissing"));
                    this.tbSavedErrors.Focus();
                    return;
                }
                FileInfo file;
                if (this.ckbSaveErrors.Checked)
                {
                    try
                    {
                        // The FileInfo constructor throws for malformed paths, such as invalid
                        // characters or unsupported formats. The catch below reports that as an
                        // invalid file name.
                        file = new FileInfo(tbSavedErrors.Text);
                        if (file.Exists)
                        {
                            // Only existing files whose trimmed, upper-cased name ends in XLS or
                            // MDB trigger the overwrite question. For example, "errors.xls "
                            // becomes "ERRORS.XLS" and asks. Any other existing file is accepted
                            // without asking, since the save dialog has OverwritePrompt turned
                            // off.
                            if (tbSavedErrors.Text.ToUpper(CultureInfo.InvariantCulture).Trim().EndsWith("XLS") ||
                                tbSavedErrors.Text.ToUpper(CultureInfo.InvariantCulture).Trim().EndsWith("MDB"))
                            {
                                if (MessageBox.Show(this,
                                            GuiManager.StringTable.Get("ExportWizardAskOverwriteExcelAccess"),
                                            GuiManager.StringTable.Get("ExportWizardAskOverwriteCap"),
                                            MessageBoxButtons.YesNo,
                                            MessageBoxIcon.Question) == DialogResult.No)
                                {
                                    // Answering No keeps the user on this page with the settings
                                    // unchanged.
                                    e.Cancel = true;
                                    return;
                                }
                            }
                        }
                    }
                    catch
                    {
                        // This catch covers only the file checks, so a bad path stops the step
                        // before any DataHandler setting is written.
                        e.Cancel = true;

                        GuiMessages.ShowMessage(GuiManager.StringTable.Get("ErrorFileNameInvalid"));
                        this.tbSavedErrors.Focus();
                        
                        return;
                    }
                }


                ((DataHandlerWizard)Wizard).DataHandler.MatchType = ((LayerImportMatchingWrapper)this.cbNotFoundAction.SelectedItem).MatchingMode;
                ((DataHandlerWizard)Wizard).DataHandler.SkipUnmatched = ((LayerImportMatchingWrapper)this.cbNotFoundAction.SelectedItem).Skip;
                ((DataHandlerWizard)Wizard).DataHandler.SkipFormatError = ((LayerImportMatchingWrapper)this.cbFormatErrorAction.SelectedItem).Skip;
                ((DataHandlerWizard)Wizard).DataHandler.UseAdditionalMatchings = ckbUsePOBoxData.Checked && ckbUsePOBoxData.Visible;

                // Index 0 is the text entry added in the constructor, and any other index means
                // compare as values.
                if (cbCompareType.SelectedIndex == 0)
                {
                    ((DataHandlerWizard)Wizard).DataHandler.CompareAsText = true;
                }
                else
                {
                    ((DataHandlerWizard)Wizard).DataHandler.CompareAsText = false;    
                }

                // Clearing the path when the box is unchecked ensures a name typed earlier is not
                // used.
                if (ckbSaveErrors.Checked)
                {
                    ((DataHandlerWizard)Wizard).DataHandler.ErrorFilePath = tbSavedErrors.Text;
                }
                else
                {
                    ((DataHandlerWizard)Wizard).DataHandler.ErrorFilePath = null;
                }

                ((DataHandlerWizard)Wizard).DataHandler.CutDigits = (int)nudCutChars.Value;


                // Progress is enabled and the cancel hook is attached before Execute runs. This
                // lets a click on the wizard's Cancel button set DataHandler.Cancelled while the
                // run is in progress.
                this.Wizard.EnableProgress();
                this.Wizard.CancelClicked += new System.EventHandler(Wizard_CancelClicked);
                // Stays empty only if Execute throws. In that case the outer catch cancels the
                // step and the empty value is never used.
                string step = "";
                // The title and description are saved here so they can be restored in the finally
                // block after being replaced during the run.
                string oldTitle = StepTitle;
                string oldDesc = StepDescription;
                // Only the page title shows which kind of run is in progress. The description is
                // blanked for the duration.
                if (((DataHandlerWizard)Wizard).DataHandler.DoGeocode == true)
                {
                    StepTitle = GuiManager.StringTable.Get("Geocoding");
                    
                }
                else
                {
                    StepTitle = GuiManager.StringTable.Get("Importing");
                }
                StepDescription = "";
                try
                {
                    // Execute returns either an error key known to handleErrorString or the name
                    // of the wizard step to show next.
                    step = ((DataHandlerWizard)Wizard).DataHandler.Execute(Wizard);
                }
                finally
                {
                    // Runs even when Execute throws, so progress is switched off and the handler
                    // is detached. Removing with a new delegate works because C# delegates compare
                    // equal by target and method.
                    this.Wizard.DisableProgress();
                    this.Wizard.CancelClicked -= new System.EventHandler(Wizard_CancelClicked);

                    StepTitle = oldTitle;
                    StepDescription = oldDesc;
                }

                // Known error keys and ErrorUserInterrupt return true and keep the page. Any other
                // string counts as success. For example, "ErrorOpenDB" shows a warning and stays,
                // while "ImportFinished" falls to the default case and becomes NextStep.
                e.Cancel = handleErrorString(step);
                if (!e.Cancel)
                {
                    NextStep = step;
                    // Points the target step's PreviousStep back at this page, so going back from
                    // the result returns here whichever step Execute chose.
                    Wizard.GetStep(NextStep).PreviousStep = "ConfigurateImport";
                }
                
                
            }
            catch (Exception ex)
            {
                // An unexpected failure is reported and the user stays on this page.
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Attached only for the duration of Execute in ValidateStep. It just raises the
        /// DataHandler's Cancelled flag and leaves stopping the run to the DataHandler.
        /// </summary>
        private void Wizard_CancelClicked(object sender, EventArgs e)
        {
            try
            {
                ((DataHandlerWizard)Wizard).DataHandler.Cancelled = true;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Loads the DataHandler's current settings into the controls every time the page is shown.
        /// Because of that, returning to the page reflects what was last validated.
        /// </summary>
        private void ConfigurateImport_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                // For geocoding, Address enables and Coordinates disables the compare type, cut
                // digits and format-error controls. Any other GeocodeType, and the Import mode,
                // leave their Enabled state as it was.
                if (((DataHandlerWizard)Wizard).DataHandler.TransferMode == DataTransferMode.Geocode)
                {
                    lblAction.Text = GuiManager.StringTable.Get("ConfigGeocodeLabel");
                    if (((DataHandlerWizard)Wizard).DataHandler.GeocodeType == GeocodeType.Address)
                    {
                        cbCompareType.Enabled = true;
                        nudCutChars.Enabled = true;
                        cbFormatErrorAction.Enabled = true;
                    }
                    else if (((DataHandlerWizard)Wizard).DataHandler.GeocodeType == GeocodeType.Coordinates)
                    {
                        cbCompareType.Enabled = false;
                        nudCutChars.Enabled = false;
                        cbFormatErrorAction.Enabled = false;
                    }
                }
                else if (((DataHandlerWizard)Wizard).DataHandler.TransferMode == DataTransferMode.Import)
                {
                    lblAction.Text = GuiManager.StringTable.Get("ConfigImportLabel");
                }
                // Visibility matters beyond display, because ValidateStep sends
                // UseAdditionalMatchings as true only while this box is visible.
                ckbUsePOBoxData.Visible = ((DataHandlerWizard)Wizard).DataHandler.SupportsAdditionalMatchings;
                ckbUsePOBoxData.Checked = ((DataHandlerWizard)Wizard).DataHandler.UseAdditionalMatchings;
                // Setting SelectedIndex may fire cbCompareType_SelectedIndexChanged, which fills
                // the list from the previous selection. The explicit Clear and AddRange that
                // follow then rebuild it from the stored DataHandler values, so those values win.
                if (((DataHandlerWizard)Wizard).DataHandler.CompareAsText == true)
                {
                    this.cbCompareType.SelectedIndex = 0;
                    this.cbNotFoundAction.Items.Clear();
                    this.cbNotFoundAction.Items.AddRange(_TextModeItems);
                    if (((DataHandlerWizard)Wizard).DataHandler.SkipUnmatched == true)
                    {
                        // Index 3 is the Skip entry of the text list. SkipUnmatched takes
                        // precedence over MatchType.
                        this.cbNotFoundAction.SelectedIndex = 3;
                    }
                    else
                    {
                        // Text mode has no MatchNearest entry, so a stored MatchNearest falls to
                        // the default and selects Exact.
                        switch (((DataHandlerWizard)Wizard).DataHandler.MatchType)
                        {
                            case LayerImportMatching.ChooseNext:
                                this.cbNotFoundAction.SelectedIndex = 1;
                                break;
                            case LayerImportMatching.ChoosePrev:
                                this.cbNotFoundAction.SelectedIndex = 2;
                                break;
                            case LayerImportMatching.Exact:
                                this.cbNotFoundAction.SelectedIndex = 0;
                                break;
                            default:
                                    this.cbNotFoundAction.SelectedIndex = 0;
                                break;
                        }
                    }
                }
                else
                {
                    this.cbCompareType.SelectedIndex = 1;
                    this.cbNotFoundAction.Items.Clear();
                    this.cbNotFoundAction.Items.AddRange(_NumericModeItems);
                    if (((DataHandlerWizard)Wizard).DataHandler.SkipUnmatched == true)
                    {
                        // Index 4 is the Skip entry of the numeric list.
                        this.cbNotFoundAction.SelectedIndex = 4;
                    }
                    else
                    {
                        switch (((DataHandlerWizard)Wizard).DataHandler.MatchType)
                        {
                            case LayerImportMatching.ChooseNext:
                                this.cbNotFoundAction.SelectedIndex = 1;
                                break;
                            case LayerImportMatching.ChoosePrev:
                                this.cbNotFoundAction.SelectedIndex = 2;
                                break;
                            case LayerImportMatching.MatchNearest:
                                this.cbNotFoundAction.SelectedIndex = 3;
                                break;
                            case LayerImportMatching.Exact:
                                this.cbNotFoundAction.SelectedIndex = 0;
                                break;
                            default:
                                this.cbNotFoundAction.SelectedIndex = 0;
                                break;
                        }
                    }
                }

                // The format-error list is filled and selected only on the first showing. Later
                // showings keep whatever the user picked instead of reloading SkipFormatError.
                if (cbFormatErrorAction.Items.Count == 0)
                {
                    this.cbFormatErrorAction.Items.AddRange(_FormatErrorItems);
                    if (((DataHandlerWizard)Wizard).DataHandler.SkipFormatError == true)
                    {
                        this.cbFormatErrorAction.SelectedIndex = 1;
                    }
                    else
                    {
                        this.cbFormatErrorAction.SelectedIndex = 0;
                    }
                }

                // Called directly with a null argument only to sync the enabled state of the file
                // controls. The handler reads neither of its arguments.
                ckbSaveErrors_CheckedChanged(this, null);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Rebuilds the not-found list for the newly chosen comparison type and keeps the
        /// equivalent action where the new list has one.
        /// </summary>
        private void cbCompareType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The index is -1 when the combo has been cleared or has no selection, and nothing
                // is rebuilt then.
                if (this.cbCompareType.SelectedIndex < 0)
                    return;

                // These defaults apply when nothing was selected yet, as on the constructor's
                // first call, and lead to the Exact entry.
                LayerImportMatching oldMode = LayerImportMatching.Exact;
                bool oldSkip = false;
                if (cbNotFoundAction.SelectedItem != null)
                {
                    oldMode = ((LayerImportMatchingWrapper)this.cbNotFoundAction.SelectedItem).MatchingMode;
                    oldSkip = ((LayerImportMatchingWrapper)this.cbNotFoundAction.SelectedItem).Skip;
                }

                // Clear drops the current selection, which is why the old mode and Skip flag were
                // captured above first.
                this.cbNotFoundAction.Items.Clear();
                if (this.cbCompareType.SelectedIndex == 0)
                {
                    this.cbNotFoundAction.Items.AddRange(_TextModeItems);
                    if (oldSkip == true)
                    {
                        // Skip carries over between lists: numeric index 4 maps to text index 3.
                        this.cbNotFoundAction.SelectedIndex = 3;
                    }
                    else
                    {
                        // A numeric MatchNearest has no text counterpart and falls to the default,
                        // Exact at index 0.
                        switch (oldMode)
                        {
                            case LayerImportMatching.ChooseNext:
                                this.cbNotFoundAction.SelectedIndex = 1;
                                break;
                            case LayerImportMatching.ChoosePrev:
                                this.cbNotFoundAction.SelectedIndex = 2;
                                break;
                            default:
                                this.cbNotFoundAction.SelectedIndex = 0;
                                break;
                        }
                    }
                }
                else
                {
                    this.cbNotFoundAction.Items.AddRange(_NumericModeItems);
                    if (oldSkip == true)
                    {
                        this.cbNotFoundAction.SelectedIndex = 4;
                    }
                    else
                    {
                        // Going from text to numeric, Next and Previous keep indices 1 and 2. A
                        // text selection can never be MatchNearest, but the case keeps the mapping
                        // complete.
                        switch (oldMode)
                        {
                            case LayerImportMatching.ChooseNext:
                                this.cbNotFoundAction.SelectedIndex = 1;
                                break;
                            case LayerImportMatching.ChoosePrev:
                                this.cbNotFoundAction.SelectedIndex = 2;
                                break;
                            case LayerImportMatching.MatchNearest:
                                this.cbNotFoundAction.SelectedIndex = 3;
                                break;
                            default:
                                this.cbNotFoundAction.SelectedIndex = 0;
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Returns true when the string is a known error key, showing a warning for all of them
        /// except ErrorUserInterrupt. It returns false for anything else, which ValidateStep then
        /// treats as a step name.
        /// </summary>
        private bool handleErrorString(string error)
        {
            switch (error)
            {
                case "ErrorFileNotFound":
                    MessageBox.Show(this, GuiManager.StringTable.Get("FileDoesNotExist"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case "ErrorIllegalFileName":
                    MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_IllegalFilename"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case "ErrorOpenDB":
                    MessageBox.Show(this, GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorOpenDB"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                // Shares its message text with ErrorOpenDB.
                case "ErrorAccessDB":
                    MessageBox.Show(this, GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorOpenDB"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case "ErrorNoTablePresent":
                    MessageBox.Show(this, GuiManager.StringTable.Get("ImportWzrd_Msg_NoTables"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case "ErrorNoDataPresent":
                    MessageBox.Show(this, GuiManager.StringTable.Get("NoStringPresent"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case "ErrorCantImportInColumn":
                    MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_CantImportInColumn"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case "ErrorNoMatchCol":
                    MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_NoMatchCol"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case "ErrorNoCols":
                    MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_NoCols"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case "ErrorCancel":
                    MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_Cancel"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case "ErrorSavedImportDoesNotExist":
                    MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_SavedImportDoesNotExist"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case "ErrorAccessFile":
                    MessageBox.Show(this, GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorRead"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                // Shows the same message text as ErrorCancel.
                case "ErrorInternal":
                    MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_Cancel"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case "ErrorConcurrency":
                    MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_Concurrency"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case "ErrorXml":
                    MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_XML"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case "ErrorLayerNotFound":
                    MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_LayerNotFound"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case "ErrorColumnNotFound":
                    MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_ColumnNotFound"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case "ErrorInvalidConfiguration":
                    MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_InvalidConfiguration"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case "ErrorPluginInterrupt":
                    MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_PluginInterrupt"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                // Keeps the user on the page without showing a message box.
                case "ErrorUserInterrupt":
                    return true;
                // An empty string also ends up here. ValidateStep would then use it as NextStep.
                default:
                    return false;
            }
            // Reached after every warning case above.
            return true;
        }

        /// <summary>
        /// The file name is kept while the box is unchecked, but ValidateStep uses it only while
        /// the box is checked.
        /// </summary>
        private void ckbSaveErrors_CheckedChanged(object sender, EventArgs e)
        {
            tbSavedErrors.Enabled = ckbSaveErrors.Checked;
            btnSaveErrors.Enabled = ckbSaveErrors.Checked;
        }

        #region btnSaveErrors_Click
        /// <summary>
        /// Saving the errors. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSaveErrors_Click(object sender, EventArgs e)
        {

            // Lets the user pick the error file. Because the dialog has OverwritePrompt turned
            // off, overwriting an existing XLS or MDB file is confirmed later in ValidateStep.
            try
            {
                
                // The title is set on every click because the same dialog instance is reused.
                saveFileDialog1.Title = GuiManager.StringTable.Get("SaveImportErrorCaption");

                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    
                    string fileName = saveFileDialog1.FileName;
                    // A name that fails the writability check is dropped, and the text box keeps
                    // its earlier value.
                    if (GuiTools.CheckForWritableFilename(fileName))
                    {
                        tbSavedErrors.Text = fileName;
                    }
                }

            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
        #endregion
    }
}
