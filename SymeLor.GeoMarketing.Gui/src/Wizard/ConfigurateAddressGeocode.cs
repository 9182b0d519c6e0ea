/*
 * Provides a wizard step where the user sets the city and street match thresholds (0 to 100 on two
 * track bars), chooses whether unmatched or badly formatted records are skipped, optionally names
 * an error file, and chooses whether quality and geocoded address columns are added to the layer.
 * ShowStep copies the current settings from the wizard's DataHandler into the controls, and
 * ValidateStep writes them back. ValidateStep then runs DataHandler.Execute with progress shown
 * and a cancel handler attached. The string that Execute returns is either a known error code,
 * which keeps the wizard on this step, or the name of the step to go to next.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;


namespace SymeLor.GeoMarketing.Gui.Wizard
{
	internal class ConfigurateAddressGeocode : BaseInteriorStep
    {
        /// <summary>
        /// Holds the two choices shared by both combo boxes, which hold the same instances. Index 0
        /// means records are kept and written as errors (Skip false); index 1 means they are
        /// skipped. ShowStep and ValidateStep rely on this index order rather than on the Skip
        /// flag, so the order must not change.
        /// </summary>
        private LayerImportMatchingWrapper[] _SkipItems;

        #region Windows Forms Designer generated code
		System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TrackBar trackBar1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TrackBar trackBar2;
        private CheckBox ckbAddQualityColumns;

        private Label label7;
        private Label label8;
        private Label label5;
        private Label label6;
        private Button btnSaveErrors;
        private TextBox tbSavedErrors;
        private CheckBox ckbSaveErrors;
        private ComboBox cbFormatErrorAction;
        private ComboBox cbNotFoundAction;
        private SaveFileDialog saveFileDialog1;
        private CheckBox ckbAddAddressColumns;

		#endregion

		public ConfigurateAddressGeocode()
        {
			InitializeComponent();
            // Runs after InitializeComponent because saveFileDialog1 is created there.
            saveFileDialog1.Filter = GuiManager.StringTable.Get("SaveErrorsFileFilter");
            _SkipItems = new LayerImportMatchingWrapper[2];
            _SkipItems[0] = new LayerImportMatchingWrapper();
            _SkipItems[0].MatchingMode = LayerImportMatching.Exact;
            _SkipItems[0].Skip = false;
            _SkipItems[0].Text = GuiManager.StringTable.Get("MatchExactSaveErrors");
            _SkipItems[1] = new LayerImportMatchingWrapper();
            _SkipItems[1].MatchingMode = LayerImportMatching.Exact;
            _SkipItems[1].Skip = true;
            _SkipItems[1].Text = GuiManager.StringTable.Get("MatchSkip");
            // Runs last so the string table title and description replace the fixed texts that
            // InitializeComponent assigns.
            InitStrings();
		}

		/// <summary>
		/// Get all strings from string table
		/// </summary>
		private void InitStrings()
		{
			StepTitle       = GuiManager.StringTable.Get("ConfigurateAddressGeocodeStepTitle");
			StepDescription = GuiManager.StringTable.Get("ConfigurateAddressGeocodeStepDescription");
		}

		private void trackbar_ValueChanged(object sender, EventArgs e)
		{
			// Both track bars share this handler, so the control is taken from sender; a value of
			// 75 shows the tooltip "75%".
			toolTip1.SetToolTip(((TrackBar)sender), ((TrackBar)sender).Value + "%");
		}

		private void ConfigurateAddressGeocode_ShowStep(object sender, ShowStepEventArgs e)
		{
			try
			{
                // Clearing first keeps the list at exactly two entries when the step is shown more
                // than once.
                cbNotFoundAction.Items.Clear();
                cbNotFoundAction.Items.AddRange(_SkipItems);
                // SkipUnmatched true selects index 1, the skip item; false selects index 0.
                if (((DataHandlerWizard)Wizard).DataHandler.SkipUnmatched)
                {
                    cbNotFoundAction.SelectedIndex = 1;
                }
                else
                {
                    cbNotFoundAction.SelectedIndex = 0;
                }

                cbFormatErrorAction.Items.Clear();
                cbFormatErrorAction.Items.AddRange(_SkipItems);
                if (((DataHandlerWizard)Wizard).DataHandler.SkipFormatError)
                {
                    cbFormatErrorAction.SelectedIndex = 1;
                }
                else
                {
                    cbFormatErrorAction.SelectedIndex = 0;
                }

                // A null ErrorFilePath means no error file. Setting Checked raises CheckedChanged
                // only when the value actually changes, and that handler toggles the path
                // controls.
                if (((DataHandlerWizard)Wizard).DataHandler.ErrorFilePath != null)
                {
                    this.ckbSaveErrors.Checked = true;
                    tbSavedErrors.Text = ((DataHandlerWizard)Wizard).DataHandler.ErrorFilePath;
                }
                else
                {
                    this.ckbSaveErrors.Checked = false;
                    tbSavedErrors.Text = "";
                }
                // TrackBar throws ArgumentOutOfRangeException for values outside 0 to 100. A
                // stored quality outside that range therefore ends in the catch below, and the
                // remaining controls are not updated.
                trackBar1.Value = ((DataHandlerWizard)Wizard).DataHandler.CityQuality;
                trackBar2.Value = ((DataHandlerWizard)Wizard).DataHandler.StreetQuality;
                this.ckbAddQualityColumns.Checked = ((DataHandlerWizard)Wizard).DataHandler.SaveQualityInLayer;
                this.ckbAddAddressColumns.Checked = ((DataHandlerWizard)Wizard).DataHandler.SaveGCAddressInLayer;
			}
			catch(Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		/// <summary>
		/// Stores the settings, checks the error file choice, runs the import synchronously, and
		/// then decides whether the wizard may move on. The thresholds, skip flags and column
		/// options are written before the file name check, so they are kept even when that check
		/// cancels the step.
		/// </summary>
		private void ConfigurateAddressGeocode_ValidateStep(object sender, CancelEventArgs e)
		{
			try
			{
				((DataHandlerWizard)Wizard).DataHandler.CityQuality = trackBar1.Value;
				((DataHandlerWizard)Wizard).DataHandler.StreetQuality = trackBar2.Value;
                ((DataHandlerWizard)Wizard).DataHandler.SkipUnmatched = (this.cbNotFoundAction.SelectedIndex == 1);
                ((DataHandlerWizard)Wizard).DataHandler.SkipFormatError = (this.cbFormatErrorAction.SelectedIndex == 1);
                ((DataHandlerWizard)Wizard).DataHandler.SaveQualityInLayer = ckbAddQualityColumns.Checked;
                ((DataHandlerWizard)Wizard).DataHandler.SaveGCAddressInLayer = ckbAddAddressColumns.Checked;

                // Trim makes a path of only spaces count as missing. The text box is read-only, so
                // it is normally filled only through btnSaveErrors.
                if (ckbSaveErrors.Checked && tbSavedErrors.Text.Trim() == "")
                {
                    e.Cancel = true;
                    GuiMessages.ShowMessage(GuiManager.StringTable.Get("ErrorFileNameMissing"));
                    tbSavedErrors.Focus();
                    return;
                }

                // Writing null when the box is unchecked matches the null test in ShowStep.
                if (ckbSaveErrors.Checked)
                {
                    ((DataHandlerWizard)Wizard).DataHandler.ErrorFilePath = tbSavedErrors.Text;
                }
                else
                {
                    ((DataHandlerWizard)Wizard).DataHandler.ErrorFilePath = null;
                }

                // Progress and the cancel handler are active only while Execute runs. The finally
                // block undoes both and restores the title and description even if Execute throws.
                this.Wizard.EnableProgress();
                this.Wizard.CancelClicked += new EventHandler(Wizard_CancelClicked);
                string errorstring = "";
                string oldStepTitle = StepTitle;
                string oldStepDescription = StepDescription;
                // The step header shows the geocoding text while Execute runs, and the description
                // is blanked.
                StepTitle = GuiManager.StringTable.Get("Geocoding");
                StepDescription = "";
                try
                {
                    // Execute receives the wizard. Its result is either an error code known to
                    // handleErrorString or the name of the next step.
                    errorstring = ((DataHandlerWizard)Wizard).DataHandler.Execute(Wizard);
                }
                finally
                {
                    this.Wizard.DisableProgress();
                    // Removing a newly built delegate works because delegate equality compares the
                    // target and the method.
                    this.Wizard.CancelClicked -= new EventHandler(Wizard_CancelClicked);
                    StepTitle = oldStepTitle;
                    StepDescription = oldStepDescription;
                }

                // A true result for any known error code keeps the wizard on this step.
                e.Cancel = handleErrorString(errorstring);

                if (!e.Cancel)
                {
                    // Any other string becomes the next step's name, for example "ImportFinished".
                    // The target step's PreviousStep is pointed back here so that Back returns to
                    // this step.
                    NextStep = errorstring;
                    Wizard.GetStep(NextStep).PreviousStep = "ConfigurateAddressGeocode";
                }
			}
			catch(Exception exc)
			{
                // Any exception, including one from Execute, blocks navigation before the error is
                // reported.
                e.Cancel = true;
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}
        /// <summary>
        /// Only sets the Cancelled flag on the DataHandler; any reaction to it happens inside
        /// Execute.
        /// </summary>
        private void Wizard_CancelClicked(object sender, EventArgs e)
        {
            try
            {
                ((DataHandlerWizard)Wizard).DataHandler.Cancelled = true;
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

		/// <summary>
		/// Returns true for every code listed and false for anything else, which the caller then
		/// treats as a step name. A new error code must be added here, or it would be passed to
		/// Wizard.GetStep. ErrorOpenDB and ErrorAccessDB show the same message, and so do
		/// ErrorCancel and ErrorInternal.
		/// </summary>
		private bool handleErrorString(string error)
	    {
			switch(error)
			{
		        case "ErrorFileNotFound":
			        MessageBox.Show(this, GuiManager.StringTable.Get("FileDoesNotExist"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
			        break;
	            case "ErrorIllegalFileName":
		            MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_IllegalFilename"),	GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
		            break;
	            case "ErrorOpenDB":
		            MessageBox.Show(this, GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorOpenDB"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
		            break;
	            case "ErrorAccessDB":
		            MessageBox.Show(this, GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorOpenDB"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
		            break;
	            case "ErrorNoTablePresent":
		            MessageBox.Show(this, GuiManager.StringTable.Get("ImportWzrd_Msg_NoTables"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
		            break;
	            case "ErrorNoDataPresent":
		            MessageBox.Show(this, GuiManager.StringTable.Get("NoStringPresent"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
		            break;
				// Returns true with no message box, so navigation is cancelled without showing
				// anything.
				case "ErrorUserInterrupt":
					break;
				case "ErrorCantImportInColumn":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_CantImportInColumn"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
					break;
				case "ErrorNoMatchCol":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_NoMatchCol"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
					break;
				case "ErrorNoCols":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_NoCols"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
					break;
				case "ErrorCancel":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_Cancel"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
					break;
				case "ErrorSavedImportDoesNotExist":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_SavedImportDoesNotExist"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
					break;
				case "ErrorAccessFile":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorRead"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
					break;
				case "ErrorInternal":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_Cancel"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
					break;
				case "ErrorConcurrency":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_Concurrency"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
					break;
				case "ErrorXml":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_XML"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
					break;
				case "ErrorLayerNotFound":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_LayerNotFound"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
					break;
				case "ErrorColumnNotFound":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_ColumnNotFound"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
					break;
				case "ErrorInvalidConfiguration":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_InvalidConfiguration"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
					break;
				case "ErrorPluginInterrupt":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_PluginInterrupt"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
					break;
                case "ErrorNoGeocoder":
                    MessageBox.Show(this, GuiManager.StringTable.Get("NoGeocoder"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
				// Unknown strings are not errors here; the caller uses them as the next step's
				// name.
				default:
					return false;
			}
			return true;
	    }

        /// <summary>
        /// The path text box and browse button are usable only while saving errors is checked.
        /// </summary>
        private void ckbSaveErrors_CheckedChanged(object sender, EventArgs e)
        {
            tbSavedErrors.Enabled = ckbSaveErrors.Checked;
            btnSaveErrors.Enabled = ckbSaveErrors.Checked;
        }
        
        private void btnSaveErrors_Click(object sender, EventArgs e)
        {
            try
            {
                saveFileDialog1.Title = GuiManager.StringTable.Get("SaveImportErrorCaption");
                // OverwritePrompt is false in the designer, so choosing an existing file asks no
                // question here. The path is accepted only if CheckForWritableFilename returns
                // true. Otherwise the text box keeps its previous value.
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    string fname = saveFileDialog1.FileName;
                    if (GuiTools.CheckForWritableFilename(fname))
                    {
                        tbSavedErrors.Text = fname;
                    }
                }
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container owns toolTip1, so it is disposed only on the managed
            // disposing path.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigurateAddressGeocode));
            this.label1 = new System.Windows.Forms.Label();
            this.trackBar1 = new System.Windows.Forms.TrackBar();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label4 = new System.Windows.Forms.Label();
            this.trackBar2 = new System.Windows.Forms.TrackBar();
            this.ckbAddQualityColumns = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.btnSaveErrors = new System.Windows.Forms.Button();
            this.tbSavedErrors = new System.Windows.Forms.TextBox();
            this.ckbSaveErrors = new System.Windows.Forms.CheckBox();
            this.cbFormatErrorAction = new System.Windows.Forms.ComboBox();
            this.cbNotFoundAction = new System.Windows.Forms.ComboBox();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.ckbAddAddressColumns = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar2)).BeginInit();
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
            // trackBar1
            // 
            resources.ApplyResources(this.trackBar1, "trackBar1");
            this.trackBar1.Maximum = 100;
            this.trackBar1.Name = "trackBar1";
            this.trackBar1.TickFrequency = 10;
            this.trackBar1.Value = 50;
            this.trackBar1.ValueChanged += new System.EventHandler(this.trackbar_ValueChanged);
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
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // trackBar2
            // 
            resources.ApplyResources(this.trackBar2, "trackBar2");
            this.trackBar2.Maximum = 100;
            this.trackBar2.Name = "trackBar2";
            this.trackBar2.TickFrequency = 10;
            this.trackBar2.Value = 50;
            this.trackBar2.ValueChanged += new System.EventHandler(this.trackbar_ValueChanged);
            // 
            // ckbAddQualityColumns
            // 
            resources.ApplyResources(this.ckbAddQualityColumns, "ckbAddQualityColumns");
            this.ckbAddQualityColumns.Name = "ckbAddQualityColumns";
            this.ckbAddQualityColumns.UseVisualStyleBackColor = true;
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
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
            // ckbSaveErrors
            // 
            resources.ApplyResources(this.ckbSaveErrors, "ckbSaveErrors");
            this.ckbSaveErrors.Name = "ckbSaveErrors";
            this.ckbSaveErrors.UseVisualStyleBackColor = true;
            this.ckbSaveErrors.CheckedChanged += new System.EventHandler(this.ckbSaveErrors_CheckedChanged);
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
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "imp";
            resources.ApplyResources(this.saveFileDialog1, "saveFileDialog1");
            this.saveFileDialog1.OverwritePrompt = false;
            // 
            // ckbAddAddressColumns
            // 
            resources.ApplyResources(this.ckbAddAddressColumns, "ckbAddAddressColumns");
            this.ckbAddAddressColumns.Name = "ckbAddAddressColumns";
            this.ckbAddAddressColumns.UseVisualStyleBackColor = true;
            // 
            // ConfigurateAddressGeocode
            // 
            this.Controls.Add(this.ckbAddAddressColumns);
            this.Controls.Add(this.btnSaveErrors);
            this.Controls.Add(this.tbSavedErrors);
            this.Controls.Add(this.ckbSaveErrors);
            this.Controls.Add(this.cbFormatErrorAction);
            this.Controls.Add(this.cbNotFoundAction);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.ckbAddQualityColumns);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.trackBar1);
            this.Controls.Add(this.trackBar2);
            this.Name = "ConfigurateAddressGeocode";
            this.NextStep = "ImportFinished";
            this.PreviousStep = "MatchColumns";
            this.StepDescription = "Geben Sie an, wie genau ein Datensatz zu einer Adresse passen muss, um einen Treff" +
                "er zu erzielen.";
            this.StepTitle = "Wie genau sollen die Adressen zugeordnet werden?";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ConfigurateAddressGeocode_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ConfigurateAddressGeocode_ValidateStep);
            this.Controls.SetChildIndex(this.trackBar2, 0);
            this.Controls.SetChildIndex(this.trackBar1, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.ckbAddQualityColumns, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.label8, 0);
            this.Controls.SetChildIndex(this.label7, 0);
            this.Controls.SetChildIndex(this.label6, 0);
            this.Controls.SetChildIndex(this.label5, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.cbNotFoundAction, 0);
            this.Controls.SetChildIndex(this.cbFormatErrorAction, 0);
            this.Controls.SetChildIndex(this.ckbSaveErrors, 0);
            this.Controls.SetChildIndex(this.tbSavedErrors, 0);
            this.Controls.SetChildIndex(this.btnSaveErrors, 0);
            this.Controls.SetChildIndex(this.ckbAddAddressColumns, 0);
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
