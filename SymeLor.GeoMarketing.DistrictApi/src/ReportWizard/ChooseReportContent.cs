/*
 * Lets the user choose which of the available columns go into the district report, and whether the
 * map, the chart of all owners and the per-owner charts are included. The shared ReportManager
 * must be assigned before the step is shown. Each time the step is shown, it rebuilds the
 * checklist and the check boxes from that manager. On leaving, the step refuses an empty column
 * choice and otherwise writes every choice back to the same manager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.Wizard;

namespace SymeLor.GeoMarketing.DistrictApi.ReportWizard
{
    /// <summary>
    /// Step of the district report wizard: the numeric columns the report shows and which
    /// sections (map, chart of all owners, owner charts) it holds.
    /// </summary>
    internal class ChooseReportContent : BaseInteriorStep
    {
        /// <summary>
        /// Shared with the wizard through the ReportManager property; both handlers use it without
        /// a null check, so it must be set before the step is shown.
        /// </summary>
        private ReportManager _ReportManager;
        private CheckedListBox clbColumns = new CheckedListBox();
        private CheckBox ckbShowLayout = new CheckBox();
        private CheckBox ckbShowDiagramms = new CheckBox();
        private CheckBox ckbShowOwnerDiagramms = new CheckBox();

        public ReportManager ReportManager
        {
            get { return _ReportManager; }
            set { _ReportManager = value; }
        }

        public ChooseReportContent()
        {
            StepTitle = DistrictManager.StringTable.Get("ChooseReportContentStepTitle");
            StepDescription = DistrictManager.StringTable.Get("ChooseReportContentStepDescription");
            ckbShowLayout.Text = DistrictManager.StringTable.Get("ReportContentShowLayout");
            ckbShowDiagramms.Text = DistrictManager.StringTable.Get("ReportContentShowDiagramms");
            ckbShowOwnerDiagramms.Text = DistrictManager.StringTable.Get("ReportContentShowOwnerDiagramms");
            // One click toggles the check mark; without this the first click only selects the row.
            clbColumns.CheckOnClick = true;
            clbColumns.SetBounds(20, 60, 300, 150);
            ckbShowLayout.SetBounds(20, 220, 300, 20);
            ckbShowDiagramms.SetBounds(20, 245, 300, 20);
            ckbShowOwnerDiagramms.SetBounds(20, 270, 300, 20);
            Controls.AddRange(new Control[] { clbColumns, ckbShowLayout, ckbShowDiagramms, ckbShowOwnerDiagramms });
            ShowStep += new ShowStepEventHandler(ChooseReportContent_ShowStep);
            ValidateStep += new CancelEventHandler(ChooseReportContent_ValidateStep);
        }

        /// <summary>
        /// Lists the columns the layer step found; the columns chosen before stay checked, and all
        /// are checked before any was chosen.
        /// </summary>
        private void ChooseReportContent_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                clbColumns.Items.Clear();
                // A null ReportColumns means no choice has been made yet; the empty array only
                // keeps the list constructor from getting null.
                List<string> chosen = new List<string>(_ReportManager.ReportColumns ?? new string[0]);
                // The items are the Column objects themselves, so validation can read their keys
                // back. Each item is checked if nothing was chosen yet or if its key was chosen
                // before; e.g. chosen {"A","C"} checks only A and C of A, B, C.
                foreach (Column c in _ReportManager.AvailableColumns)
                    clbColumns.Items.Add(c, _ReportManager.ReportColumns == null || chosen.Contains(c.Key));
                ckbShowLayout.Checked = _ReportManager.ShowLayout;
                ckbShowDiagramms.Checked = _ReportManager.ShowDiagramms;
                ckbShowOwnerDiagramms.Checked = _ReportManager.ShowOwnerDiagramms;
            }
            catch (Exception ex)
            {
                // Errors are reported, but the step stays shown.
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// At least one column must be chosen; the choices are written to the report manager only
        /// when the step is left.
        /// </summary>
        private void ChooseReportContent_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                if (clbColumns.CheckedItems.Count == 0)
                {
                    Messages.ShowInformation(DistrictManager.StringTable.Get("ReportContentNoColumn"));
                    // Cancelling keeps the wizard on this step and writes nothing to the manager.
                    e.Cancel = true;
                    return;
                }
                List<string> keys = new List<string>();
                // CheckedItems follow the list order, so ReportColumns keeps the order of
                // AvailableColumns, not the order in which items were clicked.
                foreach (Column c in clbColumns.CheckedItems)
                    keys.Add(c.Key);
                _ReportManager.ReportColumns = keys.ToArray();
                _ReportManager.ShowLayout = ckbShowLayout.Checked;
                _ReportManager.ShowDiagramms = ckbShowDiagramms.Checked;
                _ReportManager.ShowOwnerDiagramms = ckbShowOwnerDiagramms.Checked;
            }
            catch (Exception ex)
            {
                // On failure the wizard stays on this step; any fields set before the exception
                // remain in the manager.
                e.Cancel = true;
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }
    }
}
