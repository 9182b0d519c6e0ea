/*
 * The first step of the import wizard offers three modes: import into an existing layer, geocode
 * into a point or line layer, or run a saved import from a file. ShowStep fills both layer lists
 * from the wizard's DataHandler and restores the mode that the handler last held. The three radio
 * CheckedChanged handlers enable only the inputs that belong to the chosen mode and update the
 * help text. ValidateStep writes the choice back to the DataHandler and sets NextStep. In saved
 * mode it runs the import at once, with progress shown and Cancel wired, and turns the returned
 * error code into a message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// A wizard step that reads and writes its state through the DataHandler of the hosting wizard;
    /// the handlers cast Wizard to both DataHandlerWizard and ImportWizard, so the host must
    /// satisfy both.
    /// </summary>
    internal class SelectImportGeocode : BaseExteriorStep
    {
        private Label label1;
        private RadioButton rbGeocode;
        private RadioButton rbImport;
        /// <summary>
        /// Owns toolTip1, which is created with this container, so disposing the container also
        /// disposes the tooltip.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private ComboBox cbImportLayer;
        private RadioButton rbRecordedImport;
        private Button btnOpenImport;
        private TextBox tbSavedImport;
        /// <summary>
        /// InitialDirectory and Filter are assigned in ShowStep, not in the designer code.
        /// </summary>
        private OpenFileDialog openFileDialog1;
        private TextBox tbLayerName;
        private Label label3;
        private ComboBox cbGeoCodelayer;
        private Label lbHelp;
        private PictureBox pictureBox1;
        private ToolTip toolTip1;
        /// <summary>
        /// The three help texts are looked up once, when the step is constructed, and are then
        /// swapped into lbHelp as the mode changes.
        /// </summary>
        private string _ImportDescription = GuiManager.StringTable.Get("ImportWizardImportDescription");
        private string _GeocodeDescription = GuiManager.StringTable.Get("ImportWizardGeocodeDescription");
        private string _SavedDescription = GuiManager.StringTable.Get("ImportWizardSavedDescription");

        public SelectImportGeocode()
            : base()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because the designer code assigns fixed
            // StepTitle and StepDescription values that these localized strings replace.
            InitStrings();
        }

        private void InitStrings()
        {
            StepTitle = GuiManager.StringTable.Get("SelectImportGeocodeStepTitle");
            StepDescription = GuiManager.StringTable.Get("SelectImportGeocodeStepDescription");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Besides building the controls, this sets the default NextStep to SelectDataSource and
        /// hooks ShowStep and ValidateStep, the two entry points the wizard uses for this step.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectImportGeocode));
            this.label1 = new System.Windows.Forms.Label();
            this.lbHelp = new System.Windows.Forms.Label();
            this.rbGeocode = new System.Windows.Forms.RadioButton();
            this.rbImport = new System.Windows.Forms.RadioButton();
            this.cbImportLayer = new System.Windows.Forms.ComboBox();
            this.cbGeoCodelayer = new System.Windows.Forms.ComboBox();
            this.rbRecordedImport = new System.Windows.Forms.RadioButton();
            this.btnOpenImport = new System.Windows.Forms.Button();
            this.tbSavedImport = new System.Windows.Forms.TextBox();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.tbLayerName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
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
            // lbHelp
            // 
            this.lbHelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            resources.ApplyResources(this.lbHelp, "lbHelp");
            this.lbHelp.Name = "lbHelp";
            // 
            // rbGeocode
            // 
            resources.ApplyResources(this.rbGeocode, "rbGeocode");
            this.rbGeocode.Name = "rbGeocode";
            this.rbGeocode.CheckedChanged += new System.EventHandler(this.rbGeocode_CheckedChanged);
            // 
            // rbImport
            // 
            resources.ApplyResources(this.rbImport, "rbImport");
            this.rbImport.Name = "rbImport";
            this.rbImport.CheckedChanged += new System.EventHandler(this.rbImport_CheckedChanged);
            // 
            // cbImportLayer
            // 
            this.cbImportLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbImportLayer, "cbImportLayer");
            this.cbImportLayer.Name = "cbImportLayer";
            this.cbImportLayer.SelectedIndexChanged += new System.EventHandler(this.cb_SelectedIndexChanged);
            // 
            // cbGeoCodelayer
            // 
            this.cbGeoCodelayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbGeoCodelayer.Items.AddRange(new object[] {
            resources.GetString("cbGeoCodelayer.Items"),
            resources.GetString("cbGeoCodelayer.Items1")});
            resources.ApplyResources(this.cbGeoCodelayer, "cbGeoCodelayer");
            this.cbGeoCodelayer.Name = "cbGeoCodelayer";
            this.cbGeoCodelayer.SelectedIndexChanged += new System.EventHandler(this.cbGeoCodelayer_SelectedIndexChanged);
            // 
            // rbRecordedImport
            // 
            resources.ApplyResources(this.rbRecordedImport, "rbRecordedImport");
            this.rbRecordedImport.Name = "rbRecordedImport";
            this.rbRecordedImport.CheckedChanged += new System.EventHandler(this.rbRecordedImport_CheckedChanged);
            // 
            // btnOpenImport
            // 
            this.btnOpenImport.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.btnOpenImport, "btnOpenImport");
            this.btnOpenImport.Name = "btnOpenImport";
            this.btnOpenImport.UseVisualStyleBackColor = false;
            this.btnOpenImport.Click += new System.EventHandler(this.btnOpenImport_Click);
            // 
            // tbSavedImport
            // 
            this.tbSavedImport.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.tbSavedImport, "tbSavedImport");
            this.tbSavedImport.Name = "tbSavedImport";
            this.tbSavedImport.ReadOnly = true;
            this.tbSavedImport.TextChanged += new System.EventHandler(this.tb_TextChanged);
            // 
            // openFileDialog1
            // 
            resources.ApplyResources(this.openFileDialog1, "openFileDialog1");
            // 
            // tbLayerName
            // 
            resources.ApplyResources(this.tbLayerName, "tbLayerName");
            this.tbLayerName.Name = "tbLayerName";
            this.tbLayerName.TextChanged += new System.EventHandler(this.tb_TextChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // SelectImportGeocode
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.tbLayerName);
            this.Controls.Add(this.btnOpenImport);
            this.Controls.Add(this.tbSavedImport);
            this.Controls.Add(this.cbGeoCodelayer);
            this.Controls.Add(this.cbImportLayer);
            this.Controls.Add(this.rbImport);
            this.Controls.Add(this.rbGeocode);
            this.Controls.Add(this.lbHelp);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.rbRecordedImport);
            this.Controls.Add(this.label3);
            this.Name = "SelectImportGeocode";
            this.NextStep = "SelectDataSource";
            this.StepDescription = "Willkommen im Import-Assistenten!";
            this.StepTitle = "Schritt 1";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.SelectImportGeocode_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.SelectImportGeocode_ValidateStep);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.rbRecordedImport, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.lbHelp, 0);
            this.Controls.SetChildIndex(this.rbGeocode, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.rbImport, 0);
            this.Controls.SetChildIndex(this.cbImportLayer, 0);
            this.Controls.SetChildIndex(this.cbGeoCodelayer, 0);
            this.Controls.SetChildIndex(this.tbSavedImport, 0);
            this.Controls.SetChildIndex(this.btnOpenImport, 0);
            this.Controls.SetChildIndex(this.tbLayerName, 0);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void SelectImportGeocode_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                // Fetched on every show so the lists reflect the project's current layers rather
                // than those at construction time.
                DataHandler dhandler = ((DataHandlerWizard)Wizard).DataHandler;
                openFileDialog1.InitialDirectory = dhandler.Project.Application.Settings.ImportPath;
                // Both lists are cleared before refilling, so showing the step again never
                // duplicates entries.
                cbImportLayer.Items.Clear();
                cbGeoCodelayer.Items.Clear();

                cbImportLayer.Items.AddRange(dhandler.GetAllLayers());

                // The import mode is offered only when the project has at least one layer; with
                // none, both its radio and combo are disabled.
                if (cbImportLayer.Items.Count == 0)
                {
                    rbImport.Enabled = false;
                    cbImportLayer.Enabled = false;
                }
                else
                {
                    rbImport.Enabled = true;
                    cbImportLayer.Enabled = true;
                }

                cbGeoCodelayer.Items.AddRange(dhandler.GetPointAndLineLayers());

                // Restores the previous import layer. If that layer is not among the items,
                // SelectedItem stays null and the first entry is picked instead.
                cbImportLayer.SelectedItem = dhandler.ImportLayer;
                if (cbImportLayer.SelectedItem == null && cbImportLayer.Items.Count > 0)
                    cbImportLayer.SelectedIndex = 0;

								// Changing the selection here fires
								// cbGeoCodelayer_SelectedIndexChanged, which fills or clears
								// tbLayerName.
								cbGeoCodelayer.SelectedItem = dhandler.GeocodeLayer;
								if (cbGeoCodelayer.SelectedItem == null)
									cbGeoCodelayer.SelectedIndex = 0;
								// A stored Import mode is honoured only while the import radio is
								// enabled. Otherwise control falls through to the final else and
								// Geocode is chosen, so with no layers a saved Import mode opens
								// as Geocode.
								if (dhandler.TransferMode == DataTransferMode.Import && rbImport.Enabled)
								{
									rbImport.Checked = true;
									// The help text is also set here directly, because when the
									// radio is already checked no CheckedChanged event fires to
									// set it.
									lbHelp.Text = _ImportDescription;

								}
								else if (dhandler.TransferMode == DataTransferMode.Geocode)
								{
									rbGeocode.Checked = true;
									lbHelp.Text = _GeocodeDescription;
								}
								else if (dhandler.TransferMode == DataTransferMode.Recorded)
								{
									rbRecordedImport.Checked = true;
									lbHelp.Text = _SavedDescription;

								}
								else
								{
									rbGeocode.Checked = true;
									lbHelp.Text = _GeocodeDescription;

								}
                

            
            }
            catch (Exception ex)
            {
                // Any failure while filling the lists is reported here, and the rest of the setup
                // in the try is skipped.
                GuiTools.HandleUnexpectedException(this, ex);
            }

    
            // Placed after the try, so the dialog filter is set even when the list setup above
            // threw.
            openFileDialog1.Filter = GuiManager.StringTable.Get("DlgFilter_SavedImport");
        }


        #region Events

        /// <summary>
        /// Each radio handler acts only for the radio that became checked, so the handler fired for
        /// the radio being unchecked changes nothing.
        /// </summary>
        private void rbImport_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (rbImport.Checked)
                {
                    cbImportLayer.Enabled = true;
                    cbGeoCodelayer.Enabled = false;
                    tbSavedImport.Enabled = false;
                    tbLayerName.Enabled = false;

                    lbHelp.Text = _ImportDescription;

                    // The bitmap on the wizard is switched only when the step is attached to a
                    // wizard.
                    if (Wizard != null)
                        ((ImportWizard)Wizard).showImportBitmap();
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void rbGeocode_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (rbGeocode.Checked)
                {
                    cbImportLayer.Enabled = false;
                    cbGeoCodelayer.Enabled = true;
                    tbSavedImport.Enabled = false;
                    // Indices 0 and 1 are the choices for a new point or line layer, which need a
                    // name; a higher index is an existing layer, so the name box is disabled.
                    if (cbGeoCodelayer.SelectedIndex > 1)
                        tbLayerName.Enabled = false;
                    else
                        tbLayerName.Enabled = true;

                    lbHelp.Text = _GeocodeDescription;

                    if (Wizard != null)
                        ((ImportWizard)Wizard).showGeocodeBitmap();
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }

        }

        /// <summary>
        /// Unlike the other two modes, this one leaves the wizard's bitmap unchanged.
        /// </summary>
        private void rbRecordedImport_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (rbRecordedImport.Checked)
                {
                    cbImportLayer.Enabled = false;
                    cbGeoCodelayer.Enabled = false;
                    tbSavedImport.Enabled = true;
                    tbLayerName.Enabled = false;

                    lbHelp.Text = _SavedDescription;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }

        }

        #endregion

        /// <summary>
        /// Setting e.Cancel to true keeps the wizard on this step. Otherwise it moves to NextStep,
        /// which every branch assigns before returning.
        /// </summary>
        private void SelectImportGeocode_ValidateStep(object sender, CancelEventArgs e)
        {
			DataHandler dhandler = ((DataHandlerWizard)Wizard).DataHandler;
			try
			{
				if (rbImport.Checked)
				{
					dhandler.TransferMode = DataTransferMode.Import;
					dhandler.ImportLayer = (Api.Layer)cbImportLayer.SelectedItem;
                    // The additional-matching option is taken from the chosen layer's own support
                    // for it each time the step is validated.
                    dhandler.UseAdditionalMatchings = dhandler.ImportLayer.SupportsAdditionalMatchings;
					this.NextStep = "SelectDataSource";
				}
				else if (rbGeocode.Checked)
				{
					dhandler.TransferMode = DataTransferMode.Geocode;

					// The index decides the target. For example, index 3 assigns the selected
					// existing layer, index 0 asks for a new point layer and index 1 for a new
					// line layer, both named from tbLayerName.
					if (cbGeoCodelayer.SelectedIndex > 1)
						dhandler.GeocodeLayer = (Api.Layer)cbGeoCodelayer.SelectedItem;
					else if (cbGeoCodelayer.SelectedIndex == 0)
                        dhandler.SetNewPointLayer(tbLayerName.Text);
					else if (cbGeoCodelayer.SelectedIndex == 1)
                        dhandler.SetNewLineLayer(tbLayerName.Text);

					this.NextStep = "SelectDataSource";

				}
				else
				{
					// The saved-import path first checks that the file exists; only then does it
					// store the mode and filename and run the import.
					if (CheckFileExists(tbSavedImport.Text))
					{
						dhandler.TransferMode = DataTransferMode.Recorded;
						dhandler.SavedImportFilename = tbSavedImport.Text;

						// Progress is enabled and the cancel handler is attached only while
						// Execute runs. The finally block undoes both even if Execute throws,
						// after which the outer catches report the error.
						Wizard.EnableProgress();
						Wizard.CancelClicked += new EventHandler(Wizard_CancelClicked);
						string error = "";

						try
						{
							error = dhandler.Execute(Wizard);
						}
						finally
						{
							Wizard.DisableProgress();
							// Removal works with a fresh delegate because delegates compare equal
							// when they have the same target and method.
							Wizard.CancelClicked -= new EventHandler(Wizard_CancelClicked);

						}

						// Any code that handleErrorString does not list returns false, so the step
						// proceeds. Listed codes and ErrorUserInterrupt keep the wizard here.
						e.Cancel = handleErrorString(error);

						if (!e.Cancel)
						{
							// After a successful saved import the wizard skips the configuration
							// steps and goes straight to ImportFinished.
							this.NextStep = "ImportFinished";
							// ImportFinished's PreviousStep is pointed back here, so Back from
							// that step returns to this step rather than to a skipped one.
							Wizard.GetStep("ImportFinished").PreviousStep = "SelectImportGeocode";
						}
					}
					else
					{
						e.Cancel = true;
						// The return value is not used here, because Cancel is already set; the
						// call only shows the message.
						handleErrorString("ErrorSavedImportDoesNotExist");
					}
				}
			}
			catch (Api.RegioApplicationException)
			{
				// The error type is told apart only for Api.RegioApplicationException; every other
				// exception gets the generic message in the bare catch below, and both cancel the
				// step.
				MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizardUnableToLoadResource"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				e.Cancel = true;
			}
			catch
			{
				MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizardUnknownError"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				e.Cancel = true;
			}
        }

        /// <summary>
        /// Returns false both when the file is absent and when File.Exists throws, so a bad path
        /// ends in the "does not exist" message.
        /// </summary>
        private bool CheckFileExists(string path)
        {
            try
            {
                return System.IO.File.Exists(path);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only sets the Cancelled flag on the DataHandler. The handler is subscribed just for the
        /// duration of Execute in ValidateStep.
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
        #region Events

        private void btnOpenImport_Click(object sender, EventArgs e)
        {
            try
            {
                // Checking the radio first fires rbRecordedImport_CheckedChanged, which enables
                // tbSavedImport before a file name is written into it.
                if (!rbRecordedImport.Checked)
                    rbRecordedImport.Checked = true;

                // The text box changes only when the dialog returns OK, so a cancelled dialog
                // keeps the earlier path.
                if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
                    tbSavedImport.Text = openFileDialog1.FileName;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void cbGeoCodelayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // For the two new-layer choices the name box is enabled and pre-filled with a name
                // the project builds from the point or line caption. An existing layer, or no
                // selection (index -1 after Clear), disables and empties it.
                if (cbGeoCodelayer.SelectedIndex == 0)
                {
                    tbLayerName.Enabled = true;
                    tbLayerName.Text = ((ImportWizard)Wizard).Project.GetUniqueResourceName(GuiManager.StringTable.Get("NewPointCaption"), Api.ProjectResourceType.Layer);
                }
                else if (cbGeoCodelayer.SelectedIndex == 1)
                {
                    tbLayerName.Enabled = true;
                    tbLayerName.Text = ((ImportWizard)Wizard).Project.GetUniqueResourceName(GuiManager.StringTable.Get("NewLineCaption"), Api.ProjectResourceType.Layer);
                }
                else
                {
                    tbLayerName.Enabled = false;
                    tbLayerName.Text = "";
                }

                // Sets the combo's tooltip to its current text.
                toolTip1.SetToolTip((Control)sender, ((ComboBox)sender).Text);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Turns an error code from Execute into a warning box and returns whether the step must be
        /// cancelled. Each listed code shows its localized message and returns true.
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

                // Shares the ErrorOpenDB message text.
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

                // Shares the ErrorCancel message text.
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
                case "ErrorUserInterrupt":
                    // A user interrupt cancels the step without showing any message.
                    return true;
            

                // Unlisted codes show nothing and return false, which lets the wizard continue.
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Used by cbImportLayer. cbGeoCodelayer updates its tooltip inside its own handler.
        /// </summary>
        private void cb_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                toolTip1.SetToolTip((Control)sender, ((ComboBox)sender).Text);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Shared by tbSavedImport and tbLayerName; it sets the box's tooltip to its current text.
        /// </summary>
        private void tb_TextChanged(object sender, EventArgs e)
        {
            try
            {
                toolTip1.SetToolTip((Control)sender, ((TextBox)sender).Text);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
        #endregion
    }
}
