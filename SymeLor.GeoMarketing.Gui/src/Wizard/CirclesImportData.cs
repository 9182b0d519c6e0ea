/*
 * Provides the wizard step that chooses whether and how column data from another layer is copied
 * into the circle layer, and then runs the circle creation. Showing the step fills the
 * source-layer list from the shared CreateCircleHandler. Picking a layer opens it if needed and
 * lists its non-text columns, all checked. Validating writes the choices into the handler and
 * calls Execute behind a full-size progress overlay. While that runs, the wizard's Cancel button
 * is wired to the overlay, and a cancelled run suppresses the error hint.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui.Properties;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    using LayerType = SymeLor.GeoMarketing.Api.LayerType;
    internal partial class CirclesImportData : BaseInteriorStep
    {
        /// <summary>
        /// Exists only while ValidateStep runs Execute and is null at all other times, which
        /// Wizard_CancelClicked checks before calling Cancel.
        /// </summary>
        private ProgressControl _ProgressControl = null;
        /// <summary>
        /// Set by a Cancel click so that a failed Execute caused by cancelling shows no error hint;
        /// ValidateStep clears it after each failed run.
        /// </summary>
        private bool _Cancelled = false;

         /// <summary>
         /// The location layer and target layer the combo box was last filled for. ShowStep refills
         /// the list only when either one differs, so coming back to this step unchanged keeps the
         /// user's selection.
         /// </summary>
         private SymeLor.GeoMarketing.Api.Layer _OldLocation = null;
        private SymeLor.GeoMarketing.Api.Layer _OldZones = null;
        /// <summary>
        /// The layer whose columns are listed. _SourceLayerOpened is true only when GetColumns
        /// loaded it, so only such a layer is closed on a switch. Both values are passed to the
        /// handler on validation.
        /// </summary>
        private SymeLor.GeoMarketing.Api.Layer _SourceLayer = null;
        private bool _SourceLayerOpened = false;
        /// <summary>
        /// Assigned by the wizard in LoadSteps before the step is shown; the handlers here use it
        /// without a null check.
        /// </summary>
        private CreateCircleHandler _CreateCircleHandler = null;


        public CreateCircleHandler CreateCircleHandler
        {
            get
            {
                return _CreateCircleHandler;
            }
            set
            {
                _CreateCircleHandler = value;
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the CirclesImportData class.
        /// </summary>
        public CirclesImportData()
        {
            InitializeComponent();
            // Starting with an empty list makes ShowStep's item-count test fill the combo box on
            // the first showing.
            cbImportSourceLayer.Items.Clear();
            InitStrings();
        }


        private void InitStrings()
        {
            // Replaces the title and description set in the designer with texts from the string
            // table.
            StepTitle = GuiManager.StringTable.Get("CirclesImportDataTitle");
            StepDescription = GuiManager.StringTable.Get("CirclesImportDataDescription");
        }


        private void CirclesImportData_ShowStep(object sender, ShowStepEventArgs e)
        {
            // Validating this step runs the circle creation, so Next carries the calculate
            // caption; a successful run changes it back.
            Wizard.NextButtonText = GuiManager.StringTable.Get("WizardCalculate");

            // Called on every showing, before TargetLayer is read in the comparison below.
            SymeLor.GeoMarketing.Api.Layer l = _CreateCircleHandler.CreateAndGetTargetLayer();

            // For example, on the first showing Items is empty and the list is filled. If the user
            // goes back and picks another location layer, the list is filled again. Otherwise the
            // existing list and selection are kept.
            if (cbImportSourceLayer.Items.Count == 0 || _OldLocation != _CreateCircleHandler.LocationLayer
                || _OldZones != _CreateCircleHandler.TargetLayer)
            {
                cbImportSourceLayer.Items.Clear();
                cbImportSourceLayer.Items.AddRange(_CreateCircleHandler.GetExportImportLayers());
                if (cbImportSourceLayer.Items.Count > 0)
                {
                    // The combo box is sorted, so index 0 is the first layer in display order.
                    // Changing the index raises SelectedIndexChanged, which loads that layer's
                    // columns.
                    cbImportSourceLayer.SelectedIndex = 0;
                }
                _OldZones = _CreateCircleHandler.TargetLayer;
                _OldLocation = _CreateCircleHandler.LocationLayer;
            }

            // Import can only be switched on when at least one source layer exists; otherwise it
            // is forced off.
            if (cbImportSourceLayer.Items.Count > 0)
            {
                ckbImportData.Enabled = true;
                ckbImportData.Checked = _CreateCircleHandler.ImportData;
            }
            else
            {
                ckbImportData.Enabled = false;
                ckbImportData.Checked = false;
            }
            // A changed value raises ckbLinked_CheckedChanged, which rebuilds the column list.
            ckbLinked.Checked = _CreateCircleHandler.LinkColumns;
            // Called directly because assigning an unchanged Checked or check state raises no
            // event, yet the enabled states and the all-checkbox must still match.
            ckbImportData_CheckedChanged(this, null);
            checkedListBox1_SelectedIndexChanged(this, null);
        }


        private void ckbImportData_CheckedChanged(object sender, EventArgs e)
        {
            // Every import-related control follows the import checkbox.
            cbImportSourceLayer.Enabled = ckbImportData.Checked;
            label1.Enabled = ckbImportData.Checked;
            checkedListBox1.Enabled = ckbImportData.Checked;
            cbAll.Enabled = ckbImportData.Checked;
            ckbLinked.Enabled = ckbImportData.Checked;
            rbArea.Enabled = ckbImportData.Checked;
            rbInfrastructure.Enabled = ckbImportData.Checked;
        }
        
        
        private void cbImportSourceLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The list is rebuilt and every column is added checked, so earlier unchecking is lost
            // on any layer change or linked toggle.
            checkedListBox1.Items.Clear();

            // For a non-zone source, the distribution choice is hidden and the linked option is
            // shown.
            if (((SymeLor.GeoMarketing.Api.Layer)cbImportSourceLayer.SelectedItem).Type != LayerType.Zone)
            {
                pnlDistribution.Visible = false;
                ckbLinked.Visible = true;
            }

            // For a zone source, the linked option is hidden and the distribution panel appears
            // only if the infrastructure feature is supported. A hidden control counts as false
            // when the step is validated.
            if (((SymeLor.GeoMarketing.Api.Layer)cbImportSourceLayer.SelectedItem).Type == SymeLor.GeoMarketing.Api.LayerType.Zone)
            {
                if (SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("DataDistribution_Infrastructure"))
                {
                    pnlDistribution.Visible = true;
                }
                else
                {
                    pnlDistribution.Visible = false;
                }

                ckbLinked.Visible = false;
            }
            
            if (cbImportSourceLayer.SelectedItem != null)
            {
                // GetColumns also opens the chosen layer if it is not open yet.
                ImportColumnMatching[] cols = GetColumns((SymeLor.GeoMarketing.Api.Layer)cbImportSourceLayer.SelectedItem);

                for (int i = 0; i < cols.Length; i++)
                {
                    checkedListBox1.Items.Add(cols[i], true);
                }
            }
        }
       
        /// <summary>
        /// Builds one matching per importable column. For example, a grid layer with one text and
        /// two other columns gives a count entry plus two entries when linked is checked, and only
        /// the two entries when it is not. The count entry comes first, with index -1, marking it
        /// as not tied to a source column.
        /// </summary>
        public SymeLor.GeoMarketing.Api.ImportColumnMatching[] GetColumns(SymeLor.GeoMarketing.Api.Layer l)
        {
            if (_SourceLayer != l)
            {
                // Only a layer this step loaded is closed; a layer that was already open locally
                // stays open.
                if (_SourceLayerOpened)
                {
                    _SourceLayer.Project.CloseResource(_SourceLayer);
                    _SourceLayerOpened = false;
                }
                _SourceLayer = l;

                if (!_SourceLayer.IsLocalOpen)
                {
                    _SourceLayer.Project.LoadResource(_SourceLayer);
                    _SourceLayerOpened = true;
                }
                else
                {
                    _SourceLayerOpened = false;
                }
            }

            List<ImportColumnMatching> cols = new List<ImportColumnMatching>();
            if (_SourceLayer.Type == LayerType.Grid && ckbLinked.Checked)
            {
                ImportColumnMatching m = new ImportColumnMatching();

                m.SourceColumnName = GuiManager.StringTable.Get("TableDesignCountColumnName");
                m.SourceColumnDisplayName = GuiManager.StringTable.Get("TableDesignCountColumnName");
                m.SourceColumnIndex = -1;
                // Every entry starts with the same fixed target key; ValidateStep replaces it with
                // the key of a target column of the same name, if one exists.
                m.TargetColumnKey = "-2147483648";
                m.TargetColumnName = m.SourceColumnName;
                // New entries always use the AddUp action.
                m.Action = ColumnImportAction.AddUp;
                m.Format = null;
                m.TargetColumnType = LayerColumnType.Benchmark;
                cols.Add(m);
            }
            // Text columns are skipped. SourceColumnIndex keeps the position in the source layer,
            // so the indexes can have gaps.
            for (int i = 0; i < _SourceLayer.Columns.Count; i++)
            {
                if (_SourceLayer.Columns[i].Type != LayerColumnType.Text)
                {
                    ImportColumnMatching m = new ImportColumnMatching();

                    m.SourceColumnName = _SourceLayer.Columns[i].Name;
                    m.SourceColumnDisplayName = _SourceLayer.Columns[i].ToString();
                    m.SourceColumnIndex = i;
                    m.TargetColumnKey = "-2147483648";
                    m.TargetColumnName = m.SourceColumnName;
                    m.Action = ColumnImportAction.AddUp;
                    m.Format = null;
                    m.TargetColumnType = _SourceLayer.Columns[i].Type;
                    cols.Add(m);
                }

            }
            return cols.ToArray();
        }


        private void CirclesImportData_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                // The target layer must exist before the column matching below looks up its
                // columns by name.
                if (_CreateCircleHandler.TargetLayer == null)
                {
                    _CreateCircleHandler.CreateAndGetTargetLayer();
                }

                _CreateCircleHandler.ImportData = ckbImportData.Checked;
                _CreateCircleHandler.ImportSourceLayer = _SourceLayer;
                _CreateCircleHandler.ImportSourceLayerOpened = _SourceLayerOpened;
                // Link and infrastructure options count only while their controls are visible, so
                // a zone source never links and a non-zone source never uses infrastructure.
                _CreateCircleHandler.LinkColumns = ckbLinked.Visible && ckbLinked.Checked;
                _CreateCircleHandler.UseInfrastructure = pnlDistribution.Visible && rbInfrastructure.Checked;

                // Checked entries are matched by source column name. An entry with no same-named
                // target column keeps its placeholder key, its name and its type.
                if (checkedListBox1.CheckedItems.Count > 0)
                {
                    ImportColumnMatching[] colmatch = new ImportColumnMatching[checkedListBox1.CheckedItems.Count];
                    for (int i = 0; i < colmatch.Length; i++)
                    {
                        colmatch[i] = (ImportColumnMatching)checkedListBox1.CheckedItems[i];
                        Column c = _CreateCircleHandler.TargetLayer.Columns.GetFirstColumnWithName(colmatch[i].SourceColumnName);
                        if (c != null)
                        {
                            colmatch[i].TargetColumnKey = c.Key;
                            colmatch[i].TargetColumnName = c.Name;
                            colmatch[i].TargetColumnType = c.Type;
                        }
                    }
                    _CreateCircleHandler.ImportColumnMatching = colmatch;
                }
                else if (_CreateCircleHandler.ImportData)
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("NoColumnsSelected"));
                    checkedListBox1.Focus();
                    e.Cancel = true;
                    return;
                }

                // The overlay is docked to fill the step and brought to the front, so it covers
                // the other controls while Execute runs.
                SuspendLayout();

                //
                // Create and add the progress control
                //
                _ProgressControl = new ProgressControl();
                _ProgressControl.BackColor = Color.White;
                _ProgressControl.Dock = DockStyle.Fill;
                _ProgressControl.Location = new Point(0, 0);
                _ProgressControl.Name = "progressControl1";
                _ProgressControl.Size = this.Size;
                this.Controls.Add(_ProgressControl);
                _ProgressControl.BringToFront();

                //
                // Register for progress manager events
                //
                _ProgressControl.ProgressStarted += new ProgressHandler(progressControl_ProgressStarted);
                _ProgressControl.ProgressEnd += new ProgressHandler(progressControl_ProgressEnd);

                //    
                // Change the WizardStepName and WizardStepDescription
                //
                String oldStepTitle = StepTitle;
                String oldStepDescription = StepDescription;
                StepTitle = GuiManager.StringTable.Get("CreatingCircles");
                StepDescription = "";
                ResumeLayout();

                // A false result keeps the wizard on this step. The error hint is shown only when
                // the user did not cancel, and the flag is reset for the next attempt.
                if (!_CreateCircleHandler.Execute(_ProgressControl))
                {
                    if (!_Cancelled)
                    {
                        GuiMessages.ShowHint(GuiManager.StringTable.Get("CreateCircles_ErrorCheckSettings"));
                    }
                    _Cancelled = false;
                    e.Cancel = true;
                }
                else
                {
                    Wizard.NextButtonText = GuiManager.StringTable.Get("WizardNext");
                }

                //
                // Unregister Progress Manager Events
                //
                _ProgressControl.ProgressStarted -= new ProgressHandler(progressControl_ProgressStarted);
                _ProgressControl.ProgressEnd -= new ProgressHandler(progressControl_ProgressEnd);
                
                //
                // Remove and dispose the progress control 
                //
                Controls.Remove(_ProgressControl);
                // Setting the field to null makes later Cancel clicks skip calling Cancel on a
                // disposed control.
                _ProgressControl.Dispose();
                _ProgressControl = null;

                //
                // Change the WizardStepName and WizardStepDescription back
                //
                StepTitle = oldStepTitle;
                StepDescription = oldStepDescription;
            }
            catch (Exception ex)
            {
                // Any failure keeps the wizard on this step, so the Next button keeps the
                // calculate caption.
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, ex);
                Wizard.NextButtonText = GuiManager.StringTable.Get("WizardCalculate");
            }
        }

        
        /// <summary>
        /// Subscribes to the wizard's Cancel click once per run; progressControl_ProgressEnd
        /// removes the subscription.
        /// </summary>
        private void progressControl_ProgressStarted(Progress prg)
        {
            try
            {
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
            try
            {
                // The flag is set before cancelling, so ValidateStep's failure branch sees it and
                // skips the error hint.
                _Cancelled = true;
                if (_ProgressControl != null)
                {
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
                Wizard.DisableProgress();
                Wizard.CancelClicked -= new EventHandler(Wizard_CancelClicked);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }


        /// <summary>
        /// Indeterminate counts as Checked, so moving to it from Unchecked raises this event. The
        /// guard then leaves the items as they are and applies only a clear all-on or all-off
        /// choice.
        /// </summary>
        private void cbAll_CheckedChanged(object sender, EventArgs e)
        {
            if (cbAll.CheckState == CheckState.Checked ||
                cbAll.CheckState == CheckState.Unchecked)
            {
                checkedListBox1.SuspendLayout();
                for (int i = 0; i < checkedListBox1.Items.Count; i++)
                {
                    checkedListBox1.SetItemChecked(i, cbAll.CheckState == CheckState.Checked);
                }
                checkedListBox1.ResumeLayout();
            }
        }

        private void checkedListBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // For example, 0 of 5 checked gives Unchecked, 5 of 5 gives Checked, and 3 of 5 gives
            // Indeterminate.
            if (checkedListBox1.CheckedItems.Count == 0)
            {
                cbAll.CheckState = CheckState.Unchecked;
            }
            else if (checkedListBox1.CheckedItems.Count == checkedListBox1.Items.Count)
            {
                cbAll.CheckState = CheckState.Checked;
            }
            else
            {
                cbAll.CheckState = CheckState.Indeterminate;
            }
        }

        private void ckbLinked_CheckedChanged(object sender, EventArgs e)
        {
            // Rebuilds the list because the grid count entry depends on the linked option.
            cbImportSourceLayer_SelectedIndexChanged(this, EventArgs.Empty);
        }
    }
}
