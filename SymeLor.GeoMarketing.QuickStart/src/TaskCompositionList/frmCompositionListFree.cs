/*
 * Shows a modal dialog that collects settings for a composition list report, runs it through the
 * OkClicked event and then shows its progress and result. The constructor fills the zones and base
 * layer lists with the project's polygon and point layers, which stay open until the form closes,
 * picks starting layers from saved settings or sampled object sizes, and restores the saved output
 * choices. The OK button validates the input, packs the choices into a TaskParams, saves them as
 * settings and hands them to the OkClicked handler. The parameter, progress and result panels are
 * switched by a PanelManager, and both buttons act on whichever panel is visible.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Forms;

using Infragistics.Win.Misc;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.QuickStart.TaskCompositionList
{
    internal partial class frmCompositionList : DefaultModalFormBase
    {
        /// <summary>
        /// Items for the column list; the CheckedListBox shows an item through its ToString, so the
        /// wrapper's ToString reopens the column's layer if it is not open before returning the
        /// column name.
        /// </summary>
        internal class ColumnWrapper
        {
            private Column column;

            public ColumnWrapper(Column col)
            {
                column = col;
            }

            public override string ToString()
            {
                if (!column.Layer.IsLocalOpen)
                {
                    QuickStartManager.RegioApplication.Project.LoadResource(column.Layer);
                }

                return column.Name;
            }

            public Column Column { get { return column; } }
        }

        /// <summary>
        /// The handler runs the report and returns false on failure, which closes the dialog with
        /// DialogResult.Cancel.
        /// </summary>
        public delegate bool OkClickedHandler(TaskParams taskParams);
        public event OkClickedHandler OkClicked;
    
        /// <summary>
        /// Every layer opened in init is recorded here so that Handle_FormClosed can close each one
        /// again.
        /// </summary>
        private Collection<Layer> _loadedLayers = new Collection<Layer>();
        private PanelManager _panelManager;

        /// <summary>
        /// Set to false while updateAllColumnsCheckbox changes the "all columns" box, so its
        /// CheckedChanged handler does not push that state back onto every item.
        /// </summary>
        private bool _chkAllColumns_CheckedChanged_Enabled = true;
        private SaveFileDialog _saveFileDialog;


        /// <summary>
        /// The handlers are attached before init runs, so choosing the starting base layer there
        /// already fills the column list through Handle_cmbBaseLayer_SelectedIndexChanged.
        /// </summary>
        public frmCompositionList()
        {
            InitializeComponent();

            initDialog();
            FormClosed += Handle_FormClosed;
            btnOK.Click += Handle_btnOK_Click;
            btnCancel.Click += Handle_btnCancel_Click;
            cmbBaseLayer.SelectedIndexChanged += Handle_cmbBaseLayer_SelectedIndexChanged;
            checkedListBox1.CheckOnClick = true;
            chkAllColumns.CheckedChanged += Handle_chkAllColumns_CheckedChanged;
            checkedListBox1.SelectedIndexChanged += Handle_checkedListBox1_SelectedIndexChanged;
            // A toggle that keeps the selection (a click on the selected item, the space key)
            // raises no SelectedIndexChanged; ItemCheck comes before the change, so the refresh is posted.
            checkedListBox1.ItemCheck += (s, ev) => BeginInvoke(new MethodInvoker(updateAllColumnsCheckbox));

            // The panel manager must exist before setPanelVisible, which passes the panel type on
            // to it.
            _panelManager = new PanelManager(this, pnlParameters);
            _panelManager.CreatePanel(PanelManager.PanelType.CompositionList_Progress);
            _panelManager.CreatePanel(PanelManager.PanelType.CompositionList_Result);

            setPanelVisible(PanelManager.PanelType.Parameters);
            btnOK.Visible = true;
            btnCancel.Visible = true;

            _saveFileDialog = new SaveFileDialog();

            init();
        }

        private void initDialog()
        {
            ShowInTaskbar = false;
            HelpTopic = "TaskCompositionListDialog.htm"; 
            btnOK.Text = QuickStartTools.GetGuiString("ButtonText_OK");
            btnCancel.Text = QuickStartTools.GetGuiString("ButtonText_Cancel");
        }


        /// <summary>
        /// Only polygon layers can be zones, but both polygon and point layers can be the base
        /// layer; each of these layers is opened once here and closed when the form closes.
        /// </summary>
        private void init()
        {
            Project project = QuickStartManager.RegioApplication.Project;

            cmbZones.Items.Clear();
            cmbBaseLayer.Items.Clear();

            for (int i = 0; i < project.Layers.Count; i++)
            {
                if (project.Layers[i].Type == LayerType.PolygonData || project.Layers[i].Type == LayerType.PointData)
                {
                    if (project.Layers[i].Type == LayerType.PolygonData)
                    {
                        cmbZones.Items.Add(project.Layers[i]);
                    }
                    cmbBaseLayer.Items.Add(project.Layers[i]);
                    project.LoadResource(project.Layers[i]);
                    _loadedLayers.Add(project.Layers[i]);
                }
            }

            // A layer's size is the mean bounding-box area of its first 10 objects at most; for
            // example three boxes of 2x3, 4x1 and 1x1 give (6+4+1)/3, about 3.67. The zone layer
            // with the largest mean is proposed.
            double maxAverageArea = 0;
            int maxAverageAreaIndex = -1;
            for (int i = 0; i < cmbZones.Items.Count; i++)
            {
                Layer layer = (Layer)cmbZones.Items[i];
                double layerAreaSum = 0;
                int lookingAt = Math.Min(10, layer.ObjectCount);

                for (int j = 0; j < lookingAt; j++)
                {
                    GeoBox gb = layer.GetGeoObjectBox(j);
                    layerAreaSum += gb.InternalBox.Width * gb.InternalBox.Height;
                }

                double layerAverageArea = 0;
                // A layer without objects keeps a mean of 0, so it is never picked as the largest.
                if (lookingAt > 0)
                {
                    layerAverageArea = (layerAreaSum / lookingAt);
                }

                if (layerAverageArea > maxAverageArea)
                {
                    maxAverageArea = layerAverageArea;
                    maxAverageAreaIndex = i;
                }
            }

            // For the base layer the smallest mean wins, but only when it is above 0, so empty
            // layers and layers with zero-sized boxes are passed over.
            double minAverageArea = double.MaxValue;
            int minAverageAreaIndex = -1;
            for (int i = 0; i < cmbBaseLayer.Items.Count; i++)
            {
                Layer layer = (Layer)cmbBaseLayer.Items[i];
                double layerAreaSum = 0;
                int lookingAt = Math.Min(10, layer.ObjectCount);

                for (int j = 0; j < lookingAt; j++)
                {
                    GeoBox gb = layer.GetGeoObjectBox(j);
                    layerAreaSum += gb.InternalBox.Width * gb.InternalBox.Height;
                }

                double layerAverageArea = 0;
                if (lookingAt > 0)
                {
                    layerAverageArea = (layerAreaSum / lookingAt);
                }
                
                if (layerAverageArea > 0 && layerAverageArea < minAverageArea)
                {
                    minAverageArea = layerAverageArea;
                    minAverageAreaIndex = i;
                }
            }

            setInitialLayers(maxAverageAreaIndex, minAverageAreaIndex);
            initColumns();

            initFormatChoice();
        }


        /// <summary>
        /// Settings come first: a saved layer name is matched against the list items by exact name,
        /// and the first match is selected. The sampled sizes are used only where no saved name
        /// matched.
        /// </summary>
        private void setInitialLayers(int biggestAverageAreaIndex, int smallestAverageAreaIndex)
        {         
            if (!string.IsNullOrEmpty(TaskCompositionListSettings.LastUsedZonesLayer))
            {
                for (int i = 0; i < cmbZones.Items.Count; i++)
                {
                    Layer item = (Layer)cmbZones.Items[i];
                    if (item.Name.Equals(TaskCompositionListSettings.LastUsedZonesLayer))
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
                    Layer item = (Layer)cmbBaseLayer.Items[i];
                    if (item.Name.Equals(TaskCompositionListSettings.LastUsedBaseLayer))
                    {
                        cmbBaseLayer.SelectedIndex = i;
                        break;
                    }
                }
            }

            
            // If no zone layer had a mean above 0 the index is still -1, and the zones list stays
            // without a selection, which validateInput later reports.
            if (cmbZones.SelectedIndex == -1 && cmbZones.Items.Count > 0)
            {               
                cmbZones.SelectedIndex = biggestAverageAreaIndex;       
            }
            if (cmbBaseLayer.SelectedIndex == -1 && cmbBaseLayer.Items.Count > 0)
            {
                // With no usable size, the first base layer is chosen instead.
                cmbBaseLayer.SelectedIndex = Math.Max(0, smallestAverageAreaIndex);
            }
        }

        /// <summary>
        /// Null while nothing is selected; validateInput checks both lists before createTaskParams
        /// reads these properties.
        /// </summary>
        private Layer ZonesLayer
        {
            get { return (Layer)cmbZones.SelectedItem; }
        }

        private Layer BaseLayer
        {
            get { return (Layer)cmbBaseLayer.SelectedItem; }
        }

        private void closeLoadedLayers()
        {
            foreach (var layer in _loadedLayers)
            {
                QuickStartManager.RegioApplication.Project.CloseResource(layer);
            }
        }

        /// <summary>
        /// Only the parameter and progress panels get a description here; any other panel clears
        /// it, and the result text is set in Handle_btnOK_Click.
        /// </summary>
        private void setPanelVisible(PanelManager.PanelType panelType)
        {
            switch (panelType)
            {
                case PanelManager.PanelType.Parameters:
                    lblDescription.Text = QuickStartTools.GetLocalString("InfoText_CompositionList_Parameters");
                    break;

                case PanelManager.PanelType.CompositionList_Progress:
                    lblDescription.Text = QuickStartTools.GetLocalString("InfoText_CompositionList_Progress");
                    break;
                default:
                    lblDescription.Text = "";
                    break;
            }
            _panelManager.SetPanelVisible(panelType);
        }


        /// <summary>
        /// The Excel path is kept only when one was used, so turning Excel off leaves the last path
        /// in place for the next run, while the Excel flag is taken from the checkbox itself.
        /// </summary>
        private void saveSettings(TaskParams taskParams)
        {
            TaskCompositionListSettings.LastUsedZonesLayer = taskParams.ZonesLayer.Name;
            TaskCompositionListSettings.LastUsedBaseLayer = taskParams.BaseLayer.Name;
            if (!string.IsNullOrEmpty(taskParams.ExcelPath))
            {
                TaskCompositionListSettings.LastUsedExcelPath = taskParams.ExcelPath;
            }
            TaskCompositionListSettings.LastCreatedExcel = cbExcel.Checked;
            TaskCompositionListSettings.LastCreatedPdf = taskParams.CreatePDF;
            TaskCompositionListSettings.LastUsedCityPoints = taskParams.UseCityPoints;
        }

        /// <summary>
        /// The checks run in a fixed order, output format, then Excel path, then layers, and only
        /// the first failing one is shown.
        /// </summary>
        private bool validateInput()
        {
            if (!cbExcel.Checked && !cbPDF.Checked)
            {
                MessageBox.Show(QuickStartTools.GetLocalString("Task_CompositionList_Msg_ChooseFormat"));
                return false;
            }

            if (cbExcel.Checked && string.IsNullOrEmpty(textBox2.Text))
            {
                MessageBox.Show(QuickStartTools.GetLocalString("Task_CompositionList_Msg_ChoosePath"));
                return false;
            }

            if (cmbZones.SelectedItem == null || cmbBaseLayer.SelectedItem == null)
            {
                MessageBox.Show(QuickStartTools.GetLocalString("Task_CompositionList_Msg_ChooseLayer"));
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// ExcelPath is empty whenever Excel output is off, and Handle_btnOK_Click uses that empty
        /// value to skip the result panel.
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
            {
                taskParams.ExcelPath = textBox2.Text;
            }
            else
            {
                taskParams.ExcelPath = string.Empty;
            }

            taskParams.CreatePDF = cbPDF.Checked;

            taskParams.OnlySelected = cbOnlySelected.Checked;

            return taskParams;
        }

        /// <summary>
        /// The base layer's ID column key always comes first, followed by the checked columns in
        /// list order; for example checking two columns A and B gives [ID key, A key, B key]. ID
        /// columns among the checked items are skipped, so the ID key appears only once.
        /// </summary>
        private string[] GetBaseLayerColumnsInReport()
        {
            List<string> columns = new List<string>();
            if (!this.BaseLayer.IsLocalOpen)
            {
                QuickStartManager.RegioApplication.Project.LoadResource(this.BaseLayer);
            }

            columns.Add(BaseLayer.IdColumn.Key);
            
            for (int i = 0; i < checkedListBox1.CheckedItems.Count; i++)
            {
                Column col = ((ColumnWrapper)checkedListBox1.CheckedItems[i]).Column;
                if (!col.IsIdColumn)
                {
                    columns.Add(col.Key);
                }
            }
            
            return columns.ToArray();
        }


       

        /// <summary>
        /// One button with three meanings: close on the parameter panel, stop the run and return to
        /// the parameters on the progress panel, and close with OK on the result panel, where its
        /// text reads "Close".
        /// </summary>
        private void Handle_btnCancel_Click(object sender, EventArgs e)
        {
            if (_panelManager.IsPanelVisible(PanelManager.PanelType.Parameters))
            {
                this.DialogResult = DialogResult.Cancel;
            }
            else if (_panelManager.IsPanelVisible(PanelManager.PanelType.CompositionList_Progress))
            {
                // The progress control is cancelled before the panel switch, so Handle_btnOK_Click
                // sees Cancelled once OkClicked returns and does nothing more.
                _panelManager.CompositionListProgressControl.ProgressControl.Cancel();
                this.setPanelVisible(PanelManager.PanelType.Parameters);
                this.btnOK.Visible = true;
            }
            else if (_panelManager.IsPanelVisible(PanelManager.PanelType.CompositionList_Result))
            {
                this.DialogResult = DialogResult.OK;
            } 
        }

        /// <summary>
        /// The settings are saved before the report runs, so they are kept even if it fails or is
        /// cancelled.
        /// </summary>
        private void Handle_btnOK_Click(object sender, EventArgs e)
        {
            if (_panelManager.IsPanelVisible(PanelManager.PanelType.Parameters))
            {
                if (!this.validateInput())
                {
                    return;
                }
                
                setPanelVisible(PanelManager.PanelType.CompositionList_Progress);
                if (OkClicked != null)
                {
                    this.btnOK.Visible = false;
                    TaskParams taskParams = this.createTaskParams();
                    this.saveSettings(taskParams);
                    // The report runs within this call; Cancelled is read only once the handler
                    // has returned.
                    bool success = OkClicked(taskParams);
                    if (!_panelManager.CompositionListProgressControl.ProgressControl.Cancelled)
                    {
                        if (!success)
                        {
                            this.DialogResult = DialogResult.Cancel;
                            return;
                        }
                        // With an Excel file written, the dialog stays open on the result panel to
                        // show its path; without one, it closes straight away with OK.
                        if (!string.IsNullOrEmpty(taskParams.ExcelPath))
                        {
                            _panelManager.SetPanelVisible(PanelManager.PanelType.CompositionList_Result);
                            _panelManager.CompositionListResultControl.ShowExcelPath(taskParams.ExcelPath);
                            lblDescription.Text = QuickStartTools.GetLocalString("InfoText_CompositionList_Result");
                            this.btnCancel.Text = QuickStartTools.GetLocalString("Task_CompositionList_Close");
                            return;
                        }

                        this.DialogResult = DialogResult.OK;
                    }
                }
            }
        }

        private void Handle_cmbBaseLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            initColumns();
           
        }

        /// <summary>
        /// The list is cleared first, so it holds only the non-ID columns of the current base
        /// layer, all unchecked, however often this runs.
        /// </summary>
        private void initColumns()
        {
            this.checkedListBox1.Items.Clear();
            if (this.cmbBaseLayer.SelectedIndex > -1)
            {
                Layer layer = (Layer)this.cmbBaseLayer.SelectedItem;
                for (int i = 0; i < layer.Columns.Count; i++)
                {
                    if (!layer.Columns[i].IsIdColumn)
                    {
                        // Create a wrapper around the Column so layer.Load will be called automatically.
                        this.checkedListBox1.Items.Add(new ColumnWrapper(layer.Columns[i]), CheckState.Unchecked);
                    }
                }
            }

            // With every item unchecked, this sets the "all columns" box to unchecked, and also
            // when the list is empty.
            updateAllColumnsCheckbox();
        }

        /// <summary>
        /// A saved Excel path is restored only when its folder still exists.
        /// </summary>
        private void initFormatChoice()
        {
            if (!String.IsNullOrEmpty(TaskCompositionListSettings.LastUsedExcelPath) && Directory.Exists(Path.GetDirectoryName(TaskCompositionListSettings.LastUsedExcelPath)))
            {
                textBox2.Text = TaskCompositionListSettings.LastUsedExcelPath;
            }
            else
            {
                textBox2.Text = String.Empty;
            }
            if (TaskCompositionListSettings.LastCreatedExcel)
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
            // The handlers are called directly because setting Checked to the value it already has
            // raises no CheckedChanged, which would leave the enabled states unset.
            cbPDF_CheckedChanged(this, null);
            cbExcel_CheckedChanged(this, null);

            cbOnlySelected.Checked = false;
        }

        /// <summary>
        /// City points can only be chosen when a PDF is created.
        /// </summary>
        private void cbPDF_CheckedChanged(object sender, EventArgs e)
        {
            if (cbPDF.Checked)
            {
                cbCityPoints.Enabled = true;
            }
            else
            {
                cbCityPoints.Enabled = false;
            }
        }

        /// <summary>
        /// The path box and the browse button are usable only while Excel output is on.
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
        /// The box mirrors the items: none checked gives Unchecked, all checked gives Checked,
        /// anything else Indeterminate; for example 2 of 5 checked gives Indeterminate.
        /// </summary>
        private void updateAllColumnsCheckbox()
        {
            _chkAllColumns_CheckedChanged_Enabled = false;

            try
            {
                if (checkedListBox1.CheckedItems.Count == 0)
                {
                    chkAllColumns.CheckState = CheckState.Unchecked;
                }
                else if (checkedListBox1.CheckedItems.Count == checkedListBox1.Items.Count)
                {
                    chkAllColumns.CheckState = CheckState.Checked;
                }
                else
                {
                    chkAllColumns.CheckState = CheckState.Indeterminate;
                }
            }
            catch { }
            finally
            {
                _chkAllColumns_CheckedChanged_Enabled = true;
            }
        }

        private void Handle_checkedListBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            updateAllColumnsCheckbox();
        }

        /// <summary>
        /// A user click sets every item to the box's new Checked value; each item change raises
        /// ItemCheck, whose posted refresh then sets the box to match the items.
        /// </summary>
        private void Handle_chkAllColumns_CheckedChanged(object sender, EventArgs e)
        {
            if (_chkAllColumns_CheckedChanged_Enabled)
            {
                for (int i = 0; i < checkedListBox1.Items.Count; i++)
                {
                    checkedListBox1.SetItemChecked(i, chkAllColumns.Checked);
                }
            }
        }

        /// <summary>
        /// The first value from Tools.ExtractFileName is the dialog's start folder if that folder
        /// exists, otherwise the project path is used; the second value is the proposed file name.
        /// </summary>
        private String getFileFromDialog()
        {
            String fileName;
            String extension;
            Tools.ExtractFileName(textBox2.Text, out fileName, out extension);
            String fileDir = fileName;

            if (Directory.Exists(fileDir))
            {
                _saveFileDialog.InitialDirectory = fileDir;
            }
            else
            {
                _saveFileDialog.InitialDirectory = QuickStartManager.RegioApplication.Settings.ProjectPath;
            }
            _saveFileDialog.FileName = extension;

            //setting the common dialog properties
            _saveFileDialog.Title =
              QuickStartTools.GetLocalString("Task_CompositionList_GetExcelFilenameDialogCaption");
            _saveFileDialog.Filter =
              QuickStartTools.GetLocalString("DlgFilter_ExcelFiles");

            // Turned off because the dialog names a file to create, which need not exist yet.
            _saveFileDialog.CheckFileExists = false;

            if (_saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                return _saveFileDialog.FileName;
            }

            // Null means the dialog was cancelled, and bExcelPath_Click then leaves the path box
            // as it was.
            return null;
        }

        private void bExcelPath_Click(object sender, EventArgs e)
        {
            String result = getFileFromDialog();

            if (result != null)
            {
                textBox2.Text = result;
            }
        }

        /// <summary>
        /// The list is emptied before the layers are closed, so no ColumnWrapper is left whose
        /// ToString would reopen a closed layer.
        /// </summary>
        private void Handle_FormClosed(object sender, FormClosedEventArgs e)
        {
            checkedListBox1.Items.Clear();

            closeLoadedLayers();
        }

    }
}
