/*
 * Output step of the wizard, where the user picks any mix of a polyline result layer, an Excel
 * file, a PDF file and a CSV file in list or matrix form, plus line options. ShowStep refreshes
 * the controls that depend on features and on the routing step at every visit, and fills the
 * result layer combo once. The check box handlers keep each output's controls enabled in step with
 * its check box. ValidateStep checks that at least one output is chosen and that each has a name
 * or path, then lays a ProgressControl over the step and runs the wizard's Execute. While a root
 * progress runs, the progress handlers hook the wizard's Cancel button; the public properties hand
 * the choices to the wizard.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Summary description for TableOutputFormat.
    /// </summary>
    internal class TableOutputFormat : BaseInteriorStep
    {
        #region public properties

        public bool SaveInLineLayer
        {
            get { return cbLineLayer.Checked; }
        }
        public bool SaveInExcel
        {
            get { return cbExcel.Checked; }
        }
        public bool SaveInPdf
        {
            get { return cbPDF.Checked; }
        }
        public bool SaveInCSVMatrix
        {
            // The CSV mode only counts while cbCSV is checked; cb_CheckedChanged sets rbList when
            // CSV is checked and neither mode is chosen.
            get { return cbCSV.Checked && rbMatrix.Checked; }
        }
        public bool SaveInCSVList
        {
            get { return cbCSV.Checked && rbList.Checked; }
        }
        public string ExcelPath
        {
            // The Excel path comes from saveFileDialogXml through button1, since the text box is
            // read-only.
            get { return textBox1.Text; }
        }
        public string PdfPath
        {
            get { return textBox2.Text; }
        }
        public string CSVPath
        {
            get { return textBox3.Text; }
        }
        public string ResultLayerName
        {
            get { return tbNewLayerName.Text; }
        }
        public Layer ResultLayer
        {
            get
            {
                // Index 0 of cmbResultLayer is the string entry for a new line layer, so it maps
                // to null and ResultLayerName applies instead.
                if (cmbResultLayer.SelectedItem is string) return null;
                return (Layer)cmbResultLayer.SelectedItem;
            }
        }
        public bool DrawRoutedLines
        {
            get
            {
                // Routed lines need the DistanceMatrixOnStreets feature; without it the panel
                // holding the route option is hidden and this is false even if rbRoute is checked.
                return FeatureManager.SupportsFeature("DistanceMatrixOnStreets") && rbRoute.Checked;
            }
        }
        public bool HideCrossingLines
        {
            get { return ckbHideCrossingLines.Checked; }
        }
        #endregion

        /// <summary>
        /// Guards the one-time setup in ShowStep; the refresh of visibility and enabled states
        /// above the guard runs at every visit.
        /// </summary>
        private bool _Initialized = false;

        /// <summary>
        /// Overlay created for one Execute call in ValidateStep and disposed afterwards; it is null
        /// otherwise, which Wizard_CancelClicked checks.
        /// </summary>
        private ProgressControl _ProgressControl = null;
        /// <summary>
        /// True between the root ProgressStarted and ProgressEnd, so the Cancel handler is attached
        /// once and removed once.
        /// </summary>
        private bool _ProgressRunning = false;

        public TableOutputFormat()
        {
            InitializeComponent();

            InitStrings();
        }

        private void InitStrings()
        {
            StepTitle = GuiManager.StringTable.Get("DistanceTableOutputFormatStepTitle");
            StepDescription = GuiManager.StringTable.Get("DistanceTableOutputFormatStepDescription");

            try
            {
                // All three dialogs start in the export folder; any exception while reading the
                // setting is swallowed and the dialogs keep their default folder.
                saveFileDialogCSV.InitialDirectory = GuiComponentAccessor.Instance.RegioApplication.Settings.ExportPath;
                saveFileDialogPdf.InitialDirectory = GuiComponentAccessor.Instance.RegioApplication.Settings.ExportPath;
                saveFileDialogXml.InitialDirectory = GuiComponentAccessor.Instance.RegioApplication.Settings.ExportPath;
            }
            catch { }
        }

        #region Form code

        private void TableOutputFormat_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                // These states depend on earlier steps and can change between visits, so they are
                // refreshed before the _Initialized guard.
                if (FeatureManager.SupportsFeature("DistanceMatrixOnStreets"))
                {
                    panel2.Visible = true;
                }
                else
                {
                    panel2.Visible = false;
                }
                // When airline distance is chosen on the Routing step, both line style options are
                // disabled.
                if (((RoutingParameters)Wizard.GetStep("Routing")).UseAirlineDistance)
                {
                    rbRoute.Enabled = false;
                    rbDirectLine.Enabled = false;
                }
                else
                {
                    rbRoute.Enabled = true;
                    rbDirectLine.Enabled = true;
                }

                // The option to hide crossing lines is offered only when the Destination step has
                // no target layer.
                if (((ChooseDestination)Wizard.GetStep("Destination")).TargetLayer == null)
                {
                    //Database
                    ckbHideCrossingLines.Visible = true;
                }
                else
                {
                    //Layer
                    ckbHideCrossingLines.Visible = false;
                }

                if (_Initialized) return;

                // Next shows the calculate text, because validating this step runs the
                // calculation.
                Wizard.NextButtonText = GuiManager.StringTable.Get("WizardCalculate");

                // Default name for a new result layer, made unique among the project's layer
                // resources.
                tbNewLayerName.Text = GuiComponentAccessor.Instance.RegioApplication.Project.GetUniqueResourceName(GuiManager.StringTable.Get("NewDistanceMatrixName"), ProjectResourceType.Layer);
                
                cmbResultLayer.Items.Clear();
                // The string entry at index 0 stands for a new line layer; existing polyline
                // layers follow it, sorted with LayerComparer.
                cmbResultLayer.Items.Add(GuiManager.StringTable.Get("DistanceTableOutputFormatNewLineLayer"));

                List<Layer> layers = new List<Layer>();
                foreach (Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
                {
                    if (layer.Type == LayerType.PolylineLayer)
                    {
                        layers.Add(layer);
                    }
                }
                if (layers.Count > 0)
                {
                    layers.Sort(new LayerComparer());
                    cmbResultLayer.Items.AddRange(layers.ToArray());
                }

                if (cmbResultLayer.Items.Count > 0) cmbResultLayer.SelectedIndex = 0;

                ckbHideCrossingLines.Checked = true;

                // cb_CheckedChanged enables the name box whenever cbLineLayer is checked, so
                // cmbResultLayer_SelectedIndexChanged must run after it to disable the box again
                // when an existing layer is selected.
                cb_CheckedChanged(this, null);
                cmbResultLayer_SelectedIndexChanged(this, null);

                _Initialized = true;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void cmbResultLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Only the new-layer entry at index 0 takes a name; choosing any existing layer
                // disables the name controls.
                if (cmbResultLayer.SelectedIndex == 0)
                {
                    tbNewLayerName.Enabled = true;
                    lblNewLayerName.Enabled = true;
                }
                else
                {
                    tbNewLayerName.Enabled = false;
                    lblNewLayerName.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void cb_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Unchecking the line layer output disables every line-related control; checking
                // it enables them again, while the line style options still follow the airline
                // distance setting.
                if (cbLineLayer.Checked)
                {
                    cmbResultLayer.Enabled = true;
                    lblNewLayerName.Enabled = true;
                    tbNewLayerName.Enabled = true;
                    ckbHideCrossingLines.Enabled = true;
                    if (((RoutingParameters)Wizard.GetStep("Routing")).UseAirlineDistance)
                    {
                        rbRoute.Enabled = false;
                        rbDirectLine.Enabled = false;
                    }
                    else
                    {
                        rbRoute.Enabled = true;
                        rbDirectLine.Enabled = true;
                    }
                }
                else
                {
                    cmbResultLayer.Enabled = false;
                    lblNewLayerName.Enabled = false;
                    tbNewLayerName.Enabled = false;
                    rbDirectLine.Enabled = false;
                    rbRoute.Enabled = false;
                    ckbHideCrossingLines.Enabled = false;
                }

                if (cbExcel.Checked)
                {
                    textBox1.Enabled = true;
                    button1.Enabled = true;
                }
                else
                {
                    textBox1.Enabled = false;
                    button1.Enabled = false;
                }

                if (cbPDF.Checked)
                {
                    textBox2.Enabled = true;
                    button2.Enabled = true;
                }
                else
                {
                    textBox2.Enabled = false;
                    button2.Enabled = false;
                }

                if (cbCSV.Checked)
                {
                    // When CSV is switched on with no mode chosen, list is the default.
                    if (!rbList.Checked && !rbMatrix.Checked)
                    {
                        rbList.Checked = true;
                    }
                    textBox3.Enabled = true;
                    button3.Enabled = true;
                    rbList.Enabled = true;
                    rbMatrix.Enabled = true;
                }
                else
                {
                    textBox3.Enabled = false;
                    button3.Enabled = false;
                    rbList.Enabled = false;
                    rbMatrix.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                // saveFileDialogXml supplies the Excel path, with default extension xlsx;
                // cancelling the dialog leaves the current path unchanged.
                if (saveFileDialogXml.ShowDialog(ParentForm) == DialogResult.OK)
                {
                    textBox1.Text = saveFileDialogXml.FileName;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            try
            {
                if (saveFileDialogPdf.ShowDialog(ParentForm) == DialogResult.OK)
                {
                    textBox2.Text = saveFileDialogPdf.FileName;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void button3_Click(object sender, EventArgs e)
        {
            try
            {
                if (saveFileDialogCSV.ShowDialog(ParentForm) == DialogResult.OK)
                {
                    textBox3.Text = saveFileDialogCSV.FileName;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void TableOutputFormat_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // The checks run in order and stop at the first failure: at least one output, then
                // a name for a new line layer, then a path for each checked file output; each
                // failure shows a hint, focuses the control and cancels.
                if (!cbLineLayer.Checked && !cbExcel.Checked && !cbPDF.Checked && !cbCSV.Checked)
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("DistanceTableNoOutput"));
                    e.Cancel = true;
                    return;
                }

                // A name is only required when the new-layer entry, a string item, is selected; an
                // existing layer needs no name.
                if (cbLineLayer.Checked && cmbResultLayer.SelectedItem is string && tbNewLayerName.Text.Trim() == "")
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("DistanceTableNoNewLineLayerName"));
                    tbNewLayerName.Focus();
                    e.Cancel = true;
                    return;
                }

                if (cbExcel.Checked && textBox1.Text.Trim() == "")
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("DistanceTableNoExcelPath"));
                    button1.Focus();
                    e.Cancel = true;
                    return;
                }

                if (cbPDF.Checked && textBox2.Text.Trim() == "")
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("DistanceTableNoPdfPath"));
                    button2.Focus();
                    e.Cancel = true;
                    return;
                }
                if (cbCSV.Checked && textBox3.Text.Trim() == "")
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("DistanceTableNoCSVPath"));
                    button3.Focus();
                    e.Cancel = true;
                    return;
                }

                // --- do calculations ---
                SuspendLayout();
                // The ProgressControl fills the step and is brought to the front, covering the
                // option controls during the calculation.
                _ProgressControl = new ProgressControl();
                this._ProgressControl.Dock = System.Windows.Forms.DockStyle.Fill;
                this._ProgressControl.BackColor = System.Drawing.Color.White;
                this._ProgressControl.Location = new System.Drawing.Point(0, 0);
                this._ProgressControl.Name = "progressControl1";
                this._ProgressControl.Size = Size;
                this.Controls.Add(this._ProgressControl);
                this._ProgressControl.BringToFront();

                _ProgressControl.ProgressStarted += new ProgressHandler(progressControl_ProgressStarted);
                _ProgressControl.ProgressEnd += new ProgressHandler(progressControl_ProgressEnd);

                // Title and description are saved here and restored in the finally block after
                // Execute.
                string sOldTitle = StepTitle;
                string sOldDescription = StepDescription;

                StepTitle = GuiManager.StringTable.Get("CreatingDistanceTables");
                StepDescription = "";

                ResumeLayout();

                try
                {
                    // Execute receives the overlay to report progress; a false result means
                    // nothing was calculated, and the step is cancelled so the user stays here.
                    bool ok = ((DistanceTableWizard)Wizard).Execute(_ProgressControl);

                    if (ok == false) // no results to calculate
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        // After success the Next button returns to the normal next text.
                        Wizard.NextButtonText = GuiManager.StringTable.Get("WizardNext");
                    }
                }
                finally
                {
                    // Removing the handlers with new delegates works because delegates compare
                    // equal by target and method; the overlay is then removed, disposed and
                    // cleared whether Execute returned or threw.
                    _ProgressControl.ProgressStarted -= new ProgressHandler(progressControl_ProgressStarted);
                    _ProgressControl.ProgressEnd -= new ProgressHandler(progressControl_ProgressEnd);

                    this.Controls.Remove(_ProgressControl);
                    _ProgressControl.Dispose();
                    _ProgressControl = null;

                    StepTitle = sOldTitle;
                    StepDescription = sOldDescription;
                }
            }
            catch (Exception ex)
            {
                // Any failure keeps the wizard on this step, so the Next button keeps the
                // calculate text.
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, ex);
                Wizard.NextButtonText = GuiManager.StringTable.Get("WizardCalculate");
            }
        }

        private void progressControl_ProgressStarted(Progress prg)
        {
            try
            {
                // Nested progresses are ignored; only the root one switches the wizard into
                // progress mode, and _ProgressRunning blocks a second attachment.
                if (!prg.IsRoot) return;
                if (_ProgressRunning) return;

                _ProgressRunning = true;

                Wizard.EnableProgress();
                Wizard.CancelClicked += new EventHandler(Wizard_CancelClicked);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void Wizard_CancelClicked(object sender, EventArgs e)
        {
            // Cancel progress manually as the root progress control is not visible
            try
            {
                if (_ProgressControl != null)
                {
                    // Cancel goes to the overlay only while a calculation runs; the buttons are
                    // enabled again either way.
                    _ProgressControl.Cancel();
                }
                Wizard.EnableButtons(true);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void progressControl_ProgressEnd(Progress prg)
        {
            try
            {
                if (!prg.IsRoot) return;

                // Progress mode is left and Cancel detached only if ProgressStarted set them up,
                // which keeps attach and detach paired.
                if (_ProgressRunning == true)
                {
                    Wizard.DisableProgress();
                    Wizard.CancelClicked -= new EventHandler(Wizard_CancelClicked);
                    _ProgressRunning = false;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
        #endregion

        private void rbList_CheckedChanged(object sender, EventArgs e)
        {
            // Each handler keeps the other button as its complement; setting the other button to
            // the value it already has raises no further CheckedChanged, so the pair does not
            // loop.
            if (rbList.Checked) rbMatrix.Checked = false;
            else rbMatrix.Checked = true;
        }

        private void rbMatrix_CheckedChanged(object sender, EventArgs e)
        {
            // Mirror of rbList_CheckedChanged, so whichever button the user changes, exactly one
            // of list and matrix stays checked.
            if (rbMatrix.Checked) rbList.Checked = false;
            else rbList.Checked = true;
        }

        #region Windows Forms Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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

        #region Component Designer generated code
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TableOutputFormat));
            this.button2 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.tbNewLayerName = new System.Windows.Forms.TextBox();
            this.cmbResultLayer = new System.Windows.Forms.ComboBox();
            this.cbPDF = new System.Windows.Forms.CheckBox();
            this.cbLineLayer = new System.Windows.Forms.CheckBox();
            this.cbExcel = new System.Windows.Forms.CheckBox();
            this.lblNewLayerName = new System.Windows.Forms.Label();
            this.saveFileDialogPdf = new System.Windows.Forms.SaveFileDialog();
            this.saveFileDialogXml = new System.Windows.Forms.SaveFileDialog();
            this.rbDirectLine = new System.Windows.Forms.RadioButton();
            this.ckbHideCrossingLines = new System.Windows.Forms.CheckBox();
            this.cbCSV = new System.Windows.Forms.CheckBox();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.button3 = new System.Windows.Forms.Button();
            this.saveFileDialogCSV = new System.Windows.Forms.SaveFileDialog();
            this.rbList = new System.Windows.Forms.RadioButton();
            this.rbMatrix = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.rbRoute = new System.Windows.Forms.RadioButton();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // button2
            // 
            resources.ApplyResources(this.button2, "button2");
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // textBox2
            // 
            this.textBox2.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.textBox2, "textBox2");
            this.textBox2.Name = "textBox2";
            this.textBox2.ReadOnly = true;
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            // 
            // tbNewLayerName
            // 
            resources.ApplyResources(this.tbNewLayerName, "tbNewLayerName");
            this.tbNewLayerName.Name = "tbNewLayerName";
            // 
            // cmbResultLayer
            // 
            this.cmbResultLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cmbResultLayer, "cmbResultLayer");
            this.cmbResultLayer.Name = "cmbResultLayer";
            this.cmbResultLayer.SelectedIndexChanged += new System.EventHandler(this.cmbResultLayer_SelectedIndexChanged);
            // 
            // cbPDF
            // 
            resources.ApplyResources(this.cbPDF, "cbPDF");
            this.cbPDF.Name = "cbPDF";
            this.cbPDF.UseVisualStyleBackColor = true;
            this.cbPDF.CheckedChanged += new System.EventHandler(this.cb_CheckedChanged);
            // 
            // cbLineLayer
            // 
            this.cbLineLayer.Checked = true;
            this.cbLineLayer.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.cbLineLayer, "cbLineLayer");
            this.cbLineLayer.Name = "cbLineLayer";
            this.cbLineLayer.UseVisualStyleBackColor = true;
            this.cbLineLayer.CheckedChanged += new System.EventHandler(this.cb_CheckedChanged);
            // 
            // cbExcel
            // 
            resources.ApplyResources(this.cbExcel, "cbExcel");
            this.cbExcel.Name = "cbExcel";
            this.cbExcel.UseVisualStyleBackColor = true;
            this.cbExcel.CheckedChanged += new System.EventHandler(this.cb_CheckedChanged);
            // 
            // lblNewLayerName
            // 
            resources.ApplyResources(this.lblNewLayerName, "lblNewLayerName");
            this.lblNewLayerName.Name = "lblNewLayerName";
            // 
            // saveFileDialogPdf
            // 
            resources.ApplyResources(this.saveFileDialogPdf, "saveFileDialogPdf");
            // 
            // saveFileDialogXml
            // 
            resources.ApplyResources(this.saveFileDialogXml, "saveFileDialogXml");
            this.saveFileDialogXml.DefaultExt = "xlsx";
            // 
            // rbDirectLine
            // 
            resources.ApplyResources(this.rbDirectLine, "rbDirectLine");
            this.rbDirectLine.Checked = true;
            this.rbDirectLine.Name = "rbDirectLine";
            this.rbDirectLine.TabStop = true;
            this.rbDirectLine.UseVisualStyleBackColor = true;
            // 
            // ckbHideCrossingLines
            // 
            resources.ApplyResources(this.ckbHideCrossingLines, "ckbHideCrossingLines");
            this.ckbHideCrossingLines.Name = "ckbHideCrossingLines";
            this.ckbHideCrossingLines.UseVisualStyleBackColor = true;
            // 
            // cbCSV
            // 
            resources.ApplyResources(this.cbCSV, "cbCSV");
            this.cbCSV.Name = "cbCSV";
            this.cbCSV.UseVisualStyleBackColor = true;
            this.cbCSV.CheckedChanged += new System.EventHandler(this.cb_CheckedChanged);
            // 
            // textBox3
            // 
            this.textBox3.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.textBox3, "textBox3");
            this.textBox3.Name = "textBox3";
            this.textBox3.ReadOnly = true;
            // 
            // button3
            // 
            resources.ApplyResources(this.button3, "button3");
            this.button3.Name = "button3";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // saveFileDialogCSV
            // 
            resources.ApplyResources(this.saveFileDialogCSV, "saveFileDialogCSV");
            // 
            // rbList
            // 
            resources.ApplyResources(this.rbList, "rbList");
            this.rbList.Name = "rbList";
            this.rbList.TabStop = true;
            this.rbList.UseVisualStyleBackColor = true;
            this.rbList.CheckedChanged += new System.EventHandler(this.rbList_CheckedChanged);
            // 
            // rbMatrix
            // 
            resources.ApplyResources(this.rbMatrix, "rbMatrix");
            this.rbMatrix.Name = "rbMatrix";
            this.rbMatrix.TabStop = true;
            this.rbMatrix.UseVisualStyleBackColor = true;
            this.rbMatrix.CheckedChanged += new System.EventHandler(this.rbMatrix_CheckedChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.rbMatrix);
            this.panel1.Controls.Add(this.rbList);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // rbRoute
            // 
            resources.ApplyResources(this.rbRoute, "rbRoute");
            this.rbRoute.Name = "rbRoute";
            this.rbRoute.UseVisualStyleBackColor = true;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.rbDirectLine);
            this.panel2.Controls.Add(this.rbRoute);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // TableOutputFormat
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.ckbHideCrossingLines);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.textBox3);
            this.Controls.Add(this.cbCSV);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.tbNewLayerName);
            this.Controls.Add(this.cmbResultLayer);
            this.Controls.Add(this.cbPDF);
            this.Controls.Add(this.cbLineLayer);
            this.Controls.Add(this.cbExcel);
            this.Controls.Add(this.lblNewLayerName);
            this.Logo = ((System.Drawing.Image)(resources.GetObject("$this.Logo")));
            this.Name = "TableOutputFormat";
            this.StepDescription = "Wählen Sie die Speicherformate und evtl. passende Dateinamen aus.";
            this.StepTitle = "In welchem Format soll gespeichert werden?";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.TableOutputFormat_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.TableOutputFormat_ValidateStep);
            this.Controls.SetChildIndex(this.lblNewLayerName, 0);
            this.Controls.SetChildIndex(this.cbExcel, 0);
            this.Controls.SetChildIndex(this.cbLineLayer, 0);
            this.Controls.SetChildIndex(this.cbPDF, 0);
            this.Controls.SetChildIndex(this.cmbResultLayer, 0);
            this.Controls.SetChildIndex(this.tbNewLayerName, 0);
            this.Controls.SetChildIndex(this.textBox1, 0);
            this.Controls.SetChildIndex(this.textBox2, 0);
            this.Controls.SetChildIndex(this.button1, 0);
            this.Controls.SetChildIndex(this.button2, 0);
            this.Controls.SetChildIndex(this.cbCSV, 0);
            this.Controls.SetChildIndex(this.textBox3, 0);
            this.Controls.SetChildIndex(this.button3, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.panel2, 0);
            this.Controls.SetChildIndex(this.ckbHideCrossingLines, 0);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.TextBox tbNewLayerName;
        private System.Windows.Forms.ComboBox cmbResultLayer;
        private System.Windows.Forms.CheckBox cbPDF;
        private System.Windows.Forms.CheckBox cbLineLayer;
        private System.Windows.Forms.CheckBox cbExcel;
        private System.Windows.Forms.Label lblNewLayerName;
        private System.Windows.Forms.SaveFileDialog saveFileDialogPdf;
        private System.Windows.Forms.SaveFileDialog saveFileDialogXml;
        /// <summary>
        /// Checked by default, so straight lines are drawn unless the user picks routed lines.
        /// </summary>
        private System.Windows.Forms.RadioButton rbDirectLine;
        private System.Windows.Forms.CheckBox ckbHideCrossingLines;
        private System.Windows.Forms.CheckBox cbCSV;
        /// <summary>
        /// The CSV path box is read-only like the Excel and PDF boxes, so all three paths are set
        /// only through their save dialogs.
        /// </summary>
        private System.Windows.Forms.TextBox textBox3;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.SaveFileDialog saveFileDialogCSV;
        private System.Windows.Forms.RadioButton rbList;
        private System.Windows.Forms.RadioButton rbMatrix;
        /// <summary>
        /// Groups the list and matrix options, which are enabled only while cbCSV is checked.
        /// </summary>
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RadioButton rbRoute;
        /// <summary>
        /// Holds the straight and routed line options and is visible only with the
        /// DistanceMatrixOnStreets feature.
        /// </summary>
        private System.Windows.Forms.Panel panel2;
        #endregion
    }
}
