/*
 * A modal dialog that collects the settings for a composition list, pairing a zones layer with a
 * base layer, and passes them to whoever handles OkClicked. When it is built, it loads each zone
 * and city layer of the current project and preselects layers from saved settings, or failing that
 * by sampling the sizes of object boxes. The PanelManager's visible panel (parameters, progress or
 * result) acts as the dialog's state, and both buttons behave differently in each one. OK
 * validates the input, builds TaskParams, saves the settings and invokes the handler. Closing the
 * form releases every layer it loaded.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;

namespace SymeLor.GeoMarketing.Gui.TaskCompositionList
{
    /// <summary>
    /// The same OK and Cancel buttons serve all three panels, so each click handler first asks
    /// _panelManager which panel is showing.
    /// </summary>
    internal class frmCompositionList : DefaultModalFormBase
    {
        #region Fields

        /// <summary>
        /// Holds the progress and result panels inside pnlParameters, and answers IsPanelVisible
        /// queries that stand in for the dialog's current step.
        /// </summary>
        private PanelManager _panelManager;
        private SaveFileDialog _saveFileDialog;
        /// <summary>
        /// Every layer init opens with LoadResource is recorded here so that Handle_FormClosed can
        /// call CloseResource on each one.
        /// </summary>
        private Collection<Layer> _loadedLayers = new Collection<Layer>();

        private IContainer components;
        private Panel panel1;
        private Panel panel2;
        private Label lblDescription;
        private Panel panel4;
        private Button btnCancel;
        private Button btnOK;
        private Panel pnlParameters;
        private GroupBox groupBox2;
        private GroupBox groupBox1;
        private ComboBox cmbZones;
        private Label label2;
        private Label label1;
        private GroupBox grbSeparator;
        private Label label3;
        private ComboBox cmbBaseLayer;
        private TextBox textBox2;
        private CheckBox cbCityPoints;
        private CheckBox cbPDF;
        private CheckBox cbExcel;
        private Infragistics.Win.Misc.UltraButton bExcelPath;
        private CheckBox cbOnlySelected;
        private Panel panel3;
        private DragCheckedListBox dragCheckedListBox1;
        
        #endregion
        #region Event (public)

        /// <summary>
        /// Only the handler's boolean result is read back; with several subscribers, C# returns the
        /// last one's value.
        /// </summary>
        public event OkClickedHandler OkClicked;
        public delegate bool OkClickedHandler(TaskParams taskParams);

        #endregion
        #region Constructor

        /// <summary>
        /// InitializeComponent must run first because every later step touches controls. The
        /// SelectedIndexChanged handler is attached before init, so setting the initial base layer
        /// already fills the column list.
        /// </summary>
        public frmCompositionList()
        {
            InitializeComponent();

            // Initialize dialog
            initDialog();

            // Add event handler
            FormClosed += new FormClosedEventHandler(Handle_FormClosed);
            btnOK.Click += new EventHandler(Handle_btnOK_Click);
            btnCancel.Click += new EventHandler(Handle_btnCancel_Click);
            cmbBaseLayer.SelectedIndexChanged += new EventHandler(Handle_cmbBaseLayer_SelectedIndexChanged);

            // Add content panels
            _panelManager = new PanelManager(this, pnlParameters);
            _panelManager.CreatePanel(PanelManager.PanelType.CompositionList_Progress);
            _panelManager.CreatePanel(PanelManager.PanelType.CompositionList_Result);

            // Set parameter panel visible
            setPanelVisible(PanelManager.PanelType.Parameters);
            btnOK.Visible = true;
            btnCancel.Visible = true;
            _saveFileDialog = new SaveFileDialog();
            init();
        }
        #endregion
        #region Content Initialisation

        /// <summary>
        /// Sets the help page and localizes the button captions from the string table.
        /// </summary>
        private void initDialog()
        {
            ShowInTaskbar = false;
            HelpTopic = "Zuordnungslisten_erstellen.htm";

            btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
        }

        #endregion Content Initialisation

        #region init
        /// <summary>
        /// Only Zone and City layers are kept: zones go only into cmbZones, while both types go
        /// into cmbBaseLayer. Each kept layer is loaded so that its objects and columns can be
        /// read.
        /// </summary>
        private void init()
        {
            Project p = GuiComponentAccessor.Instance.RegioApplication.Project;
            cmbZones.Items.Clear();
            cmbBaseLayer.Items.Clear();

            for (int i = 0; i < p.Layers.Count; i++)
            {
                if (p.Layers[i].Type == LayerType.Zone || p.Layers[i].Type == LayerType.City)
                {
                    if (p.Layers[i].Type == LayerType.Zone)
                        cmbZones.Items.Add(p.Layers[i]);
                    cmbBaseLayer.Items.Add(p.Layers[i]);
                    p.LoadResource(p.Layers[i]);
                    _loadedLayers.Add(p.Layers[i]);
                }
            }
            // Calculate biggest average layer area of layers in cmbZones
            double biggestAverageArea = 0;
            int biggestAverageAreaIndex = -1;
            for (int i = 0; i < cmbZones.Items.Count; i++)
            {
                Layer layer = cmbZones.Items[i] as Layer;
                double area = 0;
                int maxCount = Math.Min(10, layer.ObjectCount);
                for (int j = 0; j < maxCount; j++)
                {
                    GeoBox box = layer.GetGeoObjectBox(j);
                    area += box.InternalBox.Width * box.InternalBox.Height;
                }
                double averageArea = 0;
                if (maxCount > 0)
                    averageArea = area / maxCount;
                if (averageArea > biggestAverageArea)
                {
                    biggestAverageArea = averageArea;
                    biggestAverageAreaIndex = i;
                }
            }
            // Calculate smallest average layer area of layers in cmbBaseLayer
            double smallestAverageArea = double.MaxValue;
            int smallestAverageAreaIndex = -1;
            for (int i = 0; i < cmbBaseLayer.Items.Count; i++)
            {
                Layer layer = cmbBaseLayer.Items[i] as Layer;
                double area = 0;
                int maxCount = Math.Min(10, layer.ObjectCount);
                for (int j = 0; j < maxCount; j++)
                {
                    GeoBox box = layer.GetGeoObjectBox(j);
                    area += box.InternalBox.Width * box.InternalBox.Height;
                }
                double averageArea = 0;
                if (maxCount > 0)
                    averageArea = area / maxCount;
                if (averageArea > 0 && averageArea < smallestAverageArea)
                {
                    smallestAverageArea = averageArea;
                    smallestAverageAreaIndex = i;
                }
            }

            // Columns are built after selection, so the list reflects the chosen base layer even
            // when no SelectedIndexChanged fired, for example when cmbBaseLayer is empty.
            setInitialLayers(biggestAverageAreaIndex, smallestAverageAreaIndex);
            // Get attributes of layer, which is initially displayed
            initColumns();
            initFormatChoice();
        }

        /// <summary>
        /// If there were layers used for compositionlist (saved in settings),
        /// set the combobox to them
        /// Otherwise set layer with biggest geoObjects for zones
        /// and the one with the smalles geoObjects for the baseLayer.
        /// </summary>
        private void setInitialLayers(int biggestAverageAreaIndex, int smallestAverageAreaIndex)
        {
            // Found settings?
            if (!string.IsNullOrEmpty(TaskCompositionListSettings.LastUsedZonesLayer))
            {
                // Matching is by exact layer name and the first match wins; a saved name that no
                // longer exists leaves SelectedIndex at -1 for the fallback below.
                for (int i = 0; i < cmbZones.Items.Count; i++)
                {
                    Layer layer = cmbZones.Items[i] as Layer;
                    if (layer.Name.Equals(TaskCompositionListSettings.LastUsedZonesLayer))
                    {
                        cmbZones.SelectedIndex = i;
                        break;
                    }
                }
            }
            if (!string.IsNullOrEmpty(TaskCompositionListSettings.LastUsedBaseLayer))
            {
                for (int i = 0; i < cmbBaseLayer.Items.Count; i++)
                {
                    Layer layer = cmbBaseLayer.Items[i] as Layer;
                    if (layer.Name.Equals(TaskCompositionListSettings.LastUsedBaseLayer))
                    {
                        cmbBaseLayer.SelectedIndex = i;
                        break;
                    }
                }
            }
            // no saved settings found
            if (cmbZones.SelectedIndex == -1 && cmbZones.Items.Count > 0)
                cmbZones.SelectedIndex = biggestAverageAreaIndex;
            // For zones, an index of -1 (no layer with area) leaves nothing selected, which
            // validateInput later rejects. For the base layer, Math.Max falls back to the first
            // item instead.
            if (cmbBaseLayer.SelectedIndex == -1 && cmbBaseLayer.Items.Count > 0)
                cmbBaseLayer.SelectedIndex = Math.Max(0, smallestAverageAreaIndex);
        }
        #endregion init

        #region Layers

        /// <summary>
        /// Null when nothing is selected; validateInput guards against that before the value is
        /// used.
        /// </summary>
        private Layer ZonesLayer
        {
            get { return (Layer)cmbZones.SelectedItem; }
        }

        private Layer BaseLayer
        {
            get { return (Layer)cmbBaseLayer.SelectedItem; }
        }

        /// <summary>
        /// Closes each recorded layer through the project but does not empty the list; it is called
        /// only from Handle_FormClosed.
        /// </summary>
        private void closeLoadedLayers()
        {
            foreach (Layer layer in _loadedLayers)
            {
                GuiComponentAccessor.Instance.RegioApplication.Project.CloseResource(layer);
            }
        }

        #endregion Layers

        #region Panel visibility

        /// <summary>
        /// Sets the description for the given panel before showing it. The result panel gets an
        /// empty text here, which is why Handle_btnOK_Click sets the result text itself and
        /// switches panels directly.
        /// </summary>
        private void setPanelVisible(PanelManager.PanelType panelType)
        {
            switch (panelType)
            {
                case PanelManager.PanelType.Parameters:
                    lblDescription.Text = GuiManager.StringTable.Get("InfoText_CompositionList_Parameters");
                    break;
                case PanelManager.PanelType.CompositionList_Progress:
                    lblDescription.Text = GuiManager.StringTable.Get("InfoText_CompositionList_Progress");
                    break;

                default:
                    lblDescription.Text = "";
                    break;
            }

            _panelManager.SetPanelVisible(panelType);
        }

        #endregion Panel visibility

        #region save Settings for next time

        /// <summary>
        /// Stores layer names because setInitialLayers reselects by name. The Excel path is only
        /// overwritten when one was given, so a PDF-only run keeps the last path for next time.
        /// </summary>
        private void saveSettings(TaskParams taskParams)
        {
            TaskCompositionListSettings.LastUsedZonesLayer = taskParams.ZonesLayer.Name;
            TaskCompositionListSettings.LastUsedBaseLayer = taskParams.BaseLayer.Name;

            if (!string.IsNullOrEmpty(taskParams.ExcelPath))
                TaskCompositionListSettings.LastUsedExcelPath = taskParams.ExcelPath;

            TaskCompositionListSettings.LastCreatedExcel = cbExcel.Checked;
            TaskCompositionListSettings.LastCreatedPdf = taskParams.CreateLayout;
            TaskCompositionListSettings.LastUsedCityPoints = taskParams.UseCityPoints;
        }
        #endregion 
        #region  Input validation
        /// <summary>
        /// The checks run in order and only the first failure is shown: a format must be chosen,
        /// then a path if Excel is on, then both layers.
        /// </summary>
        private bool validateInput()
        {
            if (!cbExcel.Checked && !cbPDF.Checked)
            {
                MessageBox.Show(GuiManager.StringTable.Get("Task_CompositionList_Msg_ChooseFormat"));
                return false;
            }
            if (cbExcel.Checked && string.IsNullOrEmpty(textBox2.Text))
            {
                MessageBox.Show(GuiManager.StringTable.Get("Task_CompositionList_Msg_ChoosePath"));
                return false;
            }
            if (cmbZones.SelectedItem == null || cmbBaseLayer.SelectedItem == null)
            {
                MessageBox.Show(GuiManager.StringTable.Get("Task_CompositionList_Msg_ChooseLayer"));
                return false;
            }
            return true;
        }
        #endregion Input validation


        #region createTask
        /// <summary>
        /// ExcelPath is set to empty whenever Excel is off; Handle_btnOK_Click uses that empty
        /// value to decide between closing and showing the result panel.
        /// </summary>
        private TaskParams createTaskParams()
        {
            TaskParams taskParams = new TaskParams();
            taskParams.ProgressControl = _panelManager.CompositionListProgressControl;
            taskParams.ZonesLayer = ZonesLayer;
            taskParams.BaseLayer = BaseLayer;
            taskParams.BaseLayerColumnsInReport = GetBaseLayerColumnsInReport();
            taskParams.UseCityPoints = cbCityPoints.Checked;
            if (cbExcel.Checked && !string.IsNullOrEmpty(textBox2.Text))
                taskParams.ExcelPath = textBox2.Text;
            else
                taskParams.ExcelPath = string.Empty;
            taskParams.CreateLayout = cbPDF.Checked;
            taskParams.OnlySelected = cbOnlySelected.Checked;
            return taskParams;
        }

        /// <summary>
        /// Collects the Key of each checked column in the order CheckedItems yields them, and
        /// returns an empty array when nothing is checked.
        /// </summary>
        private string[] GetBaseLayerColumnsInReport()
        {
            var temp = new System.Collections.Generic.List<string>();

            for (int i = 0; i < this.dragCheckedListBox1.CheckedItems.Count; i++)
            {
                var o = this.dragCheckedListBox1.CheckedItems[i];
                var wrapper = (ColumnWrapper)o;
                Column c = wrapper.Column;
                temp.Add(c.Key);
            }

            return temp.ToArray();
        }
        #endregion



        #region Event handler (controls)

        /// <summary>
        /// On parameters, Cancel closes the dialog; on progress, it stops the task; on the result
        /// panel, the button has been relabelled Close and ends the dialog with OK.
        /// </summary>
        private void Handle_btnCancel_Click(object sender, EventArgs e)
        {
            if (_panelManager.IsPanelVisible(PanelManager.PanelType.Parameters))
            {
                DialogResult = DialogResult.Cancel;
            }
            else if (_panelManager.IsPanelVisible(PanelManager.PanelType.CompositionList_Progress))
            {
                // OK is shown again because it was hidden when the task started.
                _panelManager.CompositionListProgressControl.ProgressControl.Cancel();
                setPanelVisible(PanelManager.PanelType.Parameters);
                btnOK.Visible = true;
            }
            else if (_panelManager.IsPanelVisible(PanelManager.PanelType.CompositionList_Result))
            {
                DialogResult = DialogResult.OK;
            }
        }


        /// <summary>
        /// The progress panel is shown before the handler runs so that its ProgressControl is on
        /// screen while the task reports progress.
        /// </summary>
        private void Handle_btnOK_Click(object sender, EventArgs e)
        {
            if (_panelManager.IsPanelVisible(PanelManager.PanelType.Parameters))
            {
                if (!validateInput())
                       return;

                setPanelVisible(PanelManager.PanelType.CompositionList_Progress);

                if (OkClicked != null)
                {
                    btnOK.Visible = false;
                    TaskParams taskParams = createTaskParams();
                    saveSettings(taskParams);
                    // Invoked directly, so Cancelled is only read after the handler has returned.
                    bool executed = OkClicked(taskParams);

                    // Task executed successful and not cancelled by user? -> Display result panel
                    if (!_panelManager.CompositionListProgressControl.ProgressControl.Cancelled)
                    {
                        // Error in Task? -> Close dialog
                        if (!executed)
                            DialogResult = DialogResult.Cancel;

                        // The result panel appears only when an Excel file was requested; a
                        // PDF-only run ends straight away with OK.
                        if (!string.IsNullOrEmpty(taskParams.ExcelPath))
                        {
                            // Switch to result panel
                            _panelManager.SetPanelVisible(PanelManager.PanelType.CompositionList_Result);
                            _panelManager.CompositionListResultControl.ShowExcelPath(taskParams.ExcelPath);
                            lblDescription.Text = GuiManager.StringTable.Get("InfoText_CompositionList_Result");
                            btnCancel.Text = GuiManager.StringTable.Get("Task_CompositionList_Close");
                        }
                        else
                        {
                            DialogResult = DialogResult.OK;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the column list for the new base layer; any checks made for the previous layer
        /// are discarded.
        /// </summary>
        private void Handle_cmbBaseLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            initColumns();
        }
        #endregion
        #region Gui Helpers

        /// <summary>
        /// Initialize columns
        /// </summary>
        private void initColumns()
        {
            // Each column becomes a ColumnWrapper entry, and ID columns start checked so the
            // report includes them unless the user unticks them.
            dragCheckedListBox1.Items.Clear();
            if (cmbBaseLayer.SelectedIndex > -1)
            {
                Layer layer = (Layer)cmbBaseLayer.SelectedItem;
                for (int i = 0; i < layer.Columns.Count; i++)
                {
                    CheckState checkedState = layer.Columns[i].IsIdColumn ? CheckState.Checked : CheckState.Unchecked;
                    dragCheckedListBox1.Items.Add(new ColumnWrapper(layer.Columns[i]), checkedState);
                }
            }
        }

        /// <summary>
        /// Restores the last output choices. The saved Excel path is reused only if its directory
        /// still exists, so a removed folder leaves the box empty.
        /// </summary>
        private void initFormatChoice()
        {
            // set path if found and still valid
            if (!string.IsNullOrEmpty(TaskCompositionListSettings.LastUsedExcelPath)
                && Directory.Exists(Path.GetDirectoryName(TaskCompositionListSettings.LastUsedExcelPath)))
            {
                textBox2.Text = TaskCompositionListSettings.LastUsedExcelPath;
            }
            else
            {
                textBox2.Text = string.Empty;
            }

            if(TaskCompositionListSettings.LastCreatedExcel)
            {
                cbExcel.Checked = true;
            }
            else
            {
                cbExcel.Checked = false;
            }

            if (TaskCompositionListSettings.LastCreatedPdf)
            {
                cbPDF.Checked = true;
            }
            else
            {
                cbPDF.Checked = false;
            }

            cbCityPoints.Checked = TaskCompositionListSettings.LastUsedCityPoints;

            // enable / disable checkboxes based on choices before
            cbPDF_CheckedChanged(this, null);
            // Both handlers are called directly because setting Checked to the value it already
            // has raises no CheckedChanged, which would leave the enabled states out of step.
            cbExcel_CheckedChanged(this, null);

            // The only-selected option is never saved and always starts unchecked.
            cbOnlySelected.Checked = false;
        }

        /// <summary>
        /// City points can only be toggled while PDF is on; the box keeps its checked value when
        /// disabled, and that value still goes into TaskParams.
        /// </summary>
        private void cbPDF_CheckedChanged(object sender, EventArgs e)
        {
            if (cbPDF.Checked)
                cbCityPoints.Enabled = true;
            else
                cbCityPoints.Enabled = false;
        }

        /// <summary>
        /// The path box and browse button follow the Excel checkbox, since a path is only needed
        /// for Excel output.
        /// </summary>
        private void cbExcel_CheckedChanged(object sender, EventArgs e)
        {
            if (cbExcel.Checked)
            {
                textBox2.Enabled = true;
                bExcelPath.Enabled = true;
            }
            else
            {
                textBox2.Enabled = false;
                bExcelPath.Enabled = false;
            }
        }

        /// <summary>
        /// Opens the save dialog at the directory already typed, or at the project path if that
        /// directory does not exist. Returns null when the user cancels. With LRUExport set, the
        /// chosen folder becomes the new ExportPath.
        /// </summary>
        private string getFileFromDialog()
        {
            string dir;
            string name;
            Tools.ExtractFileName(textBox2.Text, out dir, out name);
            if (Directory.Exists(dir))
                _saveFileDialog.InitialDirectory = dir;
            else _saveFileDialog.InitialDirectory = GuiComponentAccessor.Instance.RegioApplication.Settings.ProjectPath;
            _saveFileDialog.FileName = name;
            _saveFileDialog.Title = GuiManager.StringTable.Get("Task_CompositionList_GetExcelFilenameDialogCaption");
            _saveFileDialog.Filter = GuiManager.StringTable.Get("DlgFilter_ExcelFiles");
            _saveFileDialog.CheckFileExists = false;
            DialogResult res = _saveFileDialog.ShowDialog();
            if(res == DialogResult.OK)
            {
                if(GuiComponentAccessor.Instance.RegioApplication.Settings.LRUExport)
                {
                    GuiComponentAccessor.Instance.RegioApplication.Settings.ExportPath = Path.GetDirectoryName(_saveFileDialog.FileName);
                }

                return _saveFileDialog.FileName;
            }

            return null;
        }

        /// <summary>
        /// A cancelled dialog leaves the current text unchanged.
        /// </summary>
        private void bExcelPath_Click(object sender, EventArgs e)
        {
            string f = getFileFromDialog();
            if (f != null)
                textBox2.Text = f;
        }

        #endregion

        /// <summary>
        /// Wraps a Column so that the list box shows its name followed by a code derived from the
        /// column's index.
        /// </summary>
        internal class ColumnWrapper
        {
            Column column;

            public ColumnWrapper(Column col)
            {
                column = col;
            }

            /// <summary>
            /// The list box calls ToString to draw each entry, so this first reloads the column's
            /// layer if it is not open locally, then reads the name.
            /// </summary>
            public override string ToString()
            {
                if (!column.Layer.IsLocalOpen)
                    GuiComponentAccessor.Instance.RegioApplication.Project.LoadResource(column.Layer);

                return column.Name + " (" + SymeLor.GeoMarketing.Shared.Tools.ColumnIndexToCode(column.Index) + ")";
            }

            public Column Column
            {
                get { return column; }
            }
        }
        #region Resource Handling

        /// <summary>
        /// Items are cleared before the layers are closed, so no ColumnWrapper.ToString can reload
        /// a layer in the middle of closing.
        /// </summary>
        private void Handle_FormClosed(object sender, FormClosedEventArgs e)
        {
            dragCheckedListBox1.Items.Clear();
            closeLoadedLayers();
        }

        #endregion // Resource Handling

        #region Windows Form Designer generated code

        /// <summary>
        /// Disposes the designer's component container and then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Most layout comes from the form's resource file. Only bExcelPath, cbExcel and cbPDF are
        /// wired here; the button and combo handlers are attached in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmCompositionList));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            this.panel1 = new Panel();
            this.panel2 = new Panel();
            this.panel3 = new Panel();
            this.lblDescription = new Label();
            this.panel4 = new Panel();
            this.grbSeparator = new GroupBox();
            this.btnCancel = new Button();
            this.btnOK = new Button();
            this.pnlParameters = new Panel();
            this.groupBox2 = new GroupBox();
            this.bExcelPath = new Infragistics.Win.Misc.UltraButton();
            this.cbExcel = new CheckBox();
            this.cbPDF = new CheckBox();
            this.cbCityPoints = new CheckBox();
            this.textBox2 = new TextBox();
            this.groupBox1 = new GroupBox();
            this.cbOnlySelected = new CheckBox();
            this.cmbBaseLayer = new ComboBox();
            this.label3 = new Label();
            this.cmbZones = new ComboBox();
            this.label2 = new Label();
            this.label1 = new Label();
            this.dragCheckedListBox1 = new DragCheckedListBox();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel4.SuspendLayout();
            this.pnlParameters.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackColor = Color.White;
            this.panel1.BorderStyle = BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.lblDescription);
            this.panel1.Name = "panel1";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Name = "panel2";
            // 
            // panel3
            // 
            this.panel3.BackgroundImage = IconResources.compositionlist_64;
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // lblDescription
            // 
            resources.ApplyResources(this.lblDescription, "lblDescription");
            this.lblDescription.BackColor = Color.White;
            this.lblDescription.Name = "lblDescription";
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.grbSeparator);
            this.panel4.Controls.Add(this.btnCancel);
            this.panel4.Controls.Add(this.btnOK);
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Name = "panel4";
            // 
            // grbSeparator
            // 
            resources.ApplyResources(this.grbSeparator, "grbSeparator");
            this.grbSeparator.Name = "grbSeparator";
            this.grbSeparator.TabStop = false;
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // pnlParameters
            // 
            resources.ApplyResources(this.pnlParameters, "pnlParameters");
            this.pnlParameters.Controls.Add(this.groupBox2);
            this.pnlParameters.Controls.Add(this.groupBox1);
            this.pnlParameters.Name = "pnlParameters";
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.bExcelPath);
            this.groupBox2.Controls.Add(this.cbExcel);
            this.groupBox2.Controls.Add(this.cbPDF);
            this.groupBox2.Controls.Add(this.cbCityPoints);
            this.groupBox2.Controls.Add(this.textBox2);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // bExcelPath
            // 
            resources.ApplyResources(this.bExcelPath, "bExcelPath");
            appearance1.Image = IconResources.folder_document_16;
            this.bExcelPath.Appearance = appearance1;
            this.bExcelPath.ButtonStyle = Infragistics.Win.UIElementButtonStyle.Office2007RibbonButton;
            this.bExcelPath.Name = "bExcelPath";
            this.bExcelPath.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            this.bExcelPath.Click += new EventHandler(this.bExcelPath_Click);
            // 
            // cbExcel
            // 
            resources.ApplyResources(this.cbExcel, "cbExcel");
            this.cbExcel.Name = "cbExcel";
            this.cbExcel.UseVisualStyleBackColor = true;
            this.cbExcel.CheckedChanged += new EventHandler(this.cbExcel_CheckedChanged);
            // 
            // cbPDF
            // 
            resources.ApplyResources(this.cbPDF, "cbPDF");
            this.cbPDF.Name = "cbPDF";
            this.cbPDF.UseVisualStyleBackColor = true;
            this.cbPDF.CheckedChanged += new EventHandler(this.cbPDF_CheckedChanged);
            // 
            // cbCityPoints
            // 
            resources.ApplyResources(this.cbCityPoints, "cbCityPoints");
            this.cbCityPoints.Name = "cbCityPoints";
            this.cbCityPoints.UseVisualStyleBackColor = true;
            // 
            // textBox2
            // 
            resources.ApplyResources(this.textBox2, "textBox2");
            this.textBox2.Name = "textBox2";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.dragCheckedListBox1);
            this.groupBox1.Controls.Add(this.cbOnlySelected);
            this.groupBox1.Controls.Add(this.cmbBaseLayer);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.cmbZones);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // cbOnlySelected
            // 
            resources.ApplyResources(this.cbOnlySelected, "cbOnlySelected");
            this.cbOnlySelected.Name = "cbOnlySelected";
            this.cbOnlySelected.UseVisualStyleBackColor = true;
            // 
            // cmbBaseLayer
            // 
            resources.ApplyResources(this.cmbBaseLayer, "cmbBaseLayer");
            this.cmbBaseLayer.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbBaseLayer.FormattingEnabled = true;
            this.cmbBaseLayer.Name = "cmbBaseLayer";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // cmbZones
            // 
            resources.ApplyResources(this.cmbZones, "cmbZones");
            this.cmbZones.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbZones.FormattingEnabled = true;
            this.cmbZones.Name = "cmbZones";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // dragCheckedListBox1
            // 
            resources.ApplyResources(this.dragCheckedListBox1, "dragCheckedListBox1");
            this.dragCheckedListBox1.Name = "dragCheckedListBox1";
            this.dragCheckedListBox1.SelectedIndex = -1;
            this.dragCheckedListBox1.SelectedValue = null;
            this.dragCheckedListBox1.SelectionMode = SelectionMode.One;
            // 
            // frmCompositionList
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.pnlParameters);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.panel1);
            this.Name = "frmCompositionList";
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.pnlParameters.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

    }
}
