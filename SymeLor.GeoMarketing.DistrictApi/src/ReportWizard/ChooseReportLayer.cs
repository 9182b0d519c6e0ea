/*
 * Wizard step for choosing the map layer a report is built on, the output folder and the output
 * format, HTML or PDF. When the step is shown, the current settings of the assigned ReportManager
 * are copied into the controls. When the step is validated, the input is checked and then written
 * back to the same manager. ReportManager must be assigned before the step is shown, because both
 * handlers use it directly. The folder button and the two change handlers only keep the path box
 * and the tooltips in step with what is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using SymeLor.GeoMarketing.Gui.Wizard;

namespace SymeLor.GeoMarketing.DistrictApi.ReportWizard
{
    internal partial class ChooseReportLayer : SymeLor.GeoMarketing.Gui.Wizard.BaseExteriorStep
    {
        /// <summary>
        /// Shared settings object: this step reads its starting values from it and stores the
        /// user's choices back into it.
        /// </summary>
        private ReportManager _ReportManager;

        public ReportManager ReportManager
        {
            get { return _ReportManager; }
            set { _ReportManager = value; }
        }

        public ChooseReportLayer()
        {
            InitializeComponent();

            // InitializeComponent applies the resource layout first; the localized title and
            // description are then taken from the string table.
            InitStrings();
        }

        private void InitStrings()
        {
            StepTitle = DistrictManager.StringTable.Get("ChooseReportLayerStepTitle");
            StepDescription = DistrictManager.StringTable.Get("ChooseReportLayerStepDescription");
        }

        private void ChooseReportLayer_ShowStep(object sender, SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventArgs e)
        {
            try
            {
                Wizard.CancelEnabled = true;

                // The list is rebuilt on every show, so returning to this step shows the manager's
                // current layers. An earlier choice is reselected; otherwise the first layer is
                // used.
                cbOwnerLayer.Items.Clear();
                cbOwnerLayer.Items.AddRange(_ReportManager.AvailableMapLayers.ToArray());
                if (_ReportManager.OwnerMapLayer != null)
                {
                    cbOwnerLayer.SelectedItem = _ReportManager.OwnerMapLayer;
                }
                else
                {
                    cbOwnerLayer.SelectedIndex = 0;
                }

                // The folder dialog starts at the stored path, so browsing begins in the folder
                // already chosen.
                folderBrowserDialog1.SelectedPath = _ReportManager.SavePath;
                tbPath.Text = _ReportManager.SavePath;

                // ExportPdf false maps to the HTML option, so one of the two radio buttons is
                // always checked after showing.
                if (_ReportManager.ExportPdf)
                {
                    rbPDF.Checked = true;
                }
                else
                {
                    rbHTML.Checked = true;
                }
            }
            catch (Exception ex)
            {
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        private void ChooseReportLayer_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Only non-string columns of the owner layer's member layer are collected. For
                // example, a member layer with Name (String), Population and Area yields the two
                // columns Population and Area. If none remain, the step is refused with a message.
                List<SymeLor.GeoMarketing.Api.Column> avCol = new List<SymeLor.GeoMarketing.Api.Column>();
                SymeLor.GeoMarketing.Api.MapLayer owner = (SymeLor.GeoMarketing.Api.MapLayer)cbOwnerLayer.SelectedItem;

                for (int i = 0; i < owner.Layer.MemberLayer.Columns.Count; i++)
                {
                    SymeLor.GeoMarketing.Api.Column c = owner.Layer.MemberLayer.Columns[i];
                    if (c.Type != SymeLor.GeoMarketing.Api.LayerColumnType.String)
                        avCol.Add(c);
                }

                if (avCol.Count == 0)
                {
                    MessageBox.Show(DistrictManager.StringTable.Get("ReportNoNumericColumnText"), DistrictManager.StringTable.Get("ReportNoNumericColumnCaption"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    e.Cancel = true;
                    return;
                }

                // The checks run in order (columns, empty path, path format). The first one that
                // fails cancels the step and returns, so the manager is changed only when all of
                // them pass.
                if (tbPath.Text == "")
                {
                    e.Cancel = true;
                    MessageBox.Show(DistrictManager.StringTable.Get("ReportInputNoPath"), DistrictManager.StringTable.Get("ReportInputNoPathCaption"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    tbPath.Focus();
                    return;
                }

                // Constructing a DirectoryInfo throws for a malformed path but not for a folder
                // that does not exist, so this checks only the form of the text.
                try
                {
                    System.IO.DirectoryInfo di = new DirectoryInfo(tbPath.Text);
                }
                catch
                {
                    e.Cancel = true;
                    MessageBox.Show(DistrictManager.StringTable.Get("ReportInputNotAPath"), DistrictManager.StringTable.Get("ReportInputNotAPathCaption"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    tbPath.Focus();
                    return;
                }

                if (rbHTML.Checked)
                {
                    _ReportManager.ExportPdf = false;
                }
                else
                {
                    _ReportManager.ExportPdf = true;
                }

                // AvailableColumns receives the filtered list built above, matching the owner
                // layer stored here.
                _ReportManager.SavePath = tbPath.Text;
                _ReportManager.OwnerMapLayer = (SymeLor.GeoMarketing.Api.MapLayer)cbOwnerLayer.SelectedItem;
                _ReportManager.AvailableColumns = avCol;

            }
            catch (Exception ex)
            {
                // An unexpected error also cancels, keeping the wizard on this step.
                e.Cancel = true;
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                // pathExist becomes true only when the text can be parsed as a directory path;
                // whether the folder exists on disk is not tested.
                bool pathExist = false;
                if (tbPath.Text != "")
                {
                    try
                    {
                        System.IO.DirectoryInfo di = new DirectoryInfo(tbPath.Text);
                        pathExist = true;
                    }
                    catch
                    {
                        pathExist = false;
                    }
                }
                if (pathExist)
                {
                    folderBrowserDialog1.SelectedPath = tbPath.Text;
                }

                // If the dialog is cancelled, the text box keeps its previous value.
                if (folderBrowserDialog1.ShowDialog(this) == DialogResult.OK)
                {
                    tbPath.Text = folderBrowserDialog1.SelectedPath;
                }
            }
            catch (Exception ex)
            {
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        private void cbOwnerLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The tooltip repeats the selected layer's text.
            toolTip1.SetToolTip(cbOwnerLayer, cbOwnerLayer.Text);
        }

        private void tbPath_TextChanged(object sender, EventArgs e)
        {
            toolTip1.SetToolTip(tbPath, tbPath.Text);
        }
    }
}
