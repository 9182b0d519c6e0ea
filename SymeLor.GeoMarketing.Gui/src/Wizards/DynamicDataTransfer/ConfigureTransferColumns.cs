/*
 * A wizard step in which the user picks which columns are transferred into the target layer. Both
 * the embedded column settings control and the advanced selection dialog edit the column list.
 * Each change is passed to the shared transfer handler by resetting its target, setting the
 * columns and starting the target again. On leaving the step, the handler's columns are checked
 * for duplicate target keys before the neighbouring steps are refreshed. Initialize must supply
 * the handler before the step is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Import;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui.DynamicWizard;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer
{
    internal partial class ConfigureTransferColumns : BaseExteriorStep
    {
        private TransferHandler _TransferHandler;

        public ConfigureTransferColumns()
        {
            InitializeComponent();

            InitializeStrings();
        }

        private void InitializeStrings()
        {
            StepTitle = GuiManager.StringTable.Get("DynamicDataTransfer_ConfigureTransfer_Title");
            StepDescription = GuiManager.StringTable.Get("DynamicDataTransfer_ConfigureTransfer_Description");
        }

        internal void Initialize(TransferHandler transferHandler)
        {
            _TransferHandler = transferHandler;
        }

        private void ConfigureTransferColumns_ShowStep(object sender, ShowStepEventArgs e)
        {
            // The settings control receives the handler every time the step is shown, not only the
            // first time.
            columnImportSettings1.Initialize(_TransferHandler);

            PreviousStep = ((DynamicDataTransferWizard)Wizard).GetPreviousStep(this);
            NextStep = ((DynamicDataTransferWizard)Wizard).GetNextStep(this);
        }

        private void UpdateDataImporter()
        {
            // Reset, set and start run in this order on every change, so the handler drops its
            // previous target state before the new columns take effect.
            _TransferHandler.ResetTarget();
            TargetColumnConfiguration[] configs = columnImportSettings1.GetTargetColumns();
            _TransferHandler.SetTargetColumns(configs);
            _TransferHandler.StartTarget();
        }

        private void ConfigureTransferColumns_ValidateStep(object sender, CancelEventArgs e)
        {
            // Checks the columns stored in the handler, not the ones shown in the control. The
            // first target key seen twice shows an error naming the column, or "-" if the target
            // layer has no column with that key, and cancels leaving the step.
            TargetColumnConfiguration[] configurations = _TransferHandler.GetTargetColumns();

            List<string> columnKeys = new List<string>();
            foreach (TargetColumnConfiguration tcc in configurations)
            {
                // Entries whose key equals this fixed value are excluded from the duplicate check.
                if (tcc.TargetColumnKey != "-2147483648")
                {
                    if (!columnKeys.Contains(tcc.TargetColumnKey))
                        columnKeys.Add(tcc.TargetColumnKey);
                    else
                    {
                        Column column = _TransferHandler.TargetLayer.Columns[tcc.TargetColumnKey];
                        GuiMessages.ShowError(
                            GuiManager.StringTable.Get("ImportDuplicateColumn", column == null ? "-" : column.Name));
                        e.Cancel = true;
                        return;
                    }
                }
            }

            PreviousStep = ((DynamicDataTransferWizard)Wizard).GetPreviousStep(this);
            NextStep = ((DynamicDataTransferWizard)Wizard).GetNextStep(this);
            return;
        }

        private void columnImportSettings1_SettingsChanged(object sender, EventArgs e)
        {
            UpdateDataImporter();
        }

        private void btnAdvanced_Click(object sender, EventArgs e)
        {
            SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.frmAdvancedColumnSelection advForm
                = new SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.frmAdvancedColumnSelection();
            advForm.ShowAutoIdCheckbox = false;

            advForm.Initialize(_TransferHandler);

            // The dialog's columns are applied only on OK. The settings control is re-initialized
            // before StartTarget so it shows the columns chosen in the dialog. The dialog is
            // disposed whatever its result.
            if (advForm.ShowDialog(ParentForm) == DialogResult.OK)
            {
                _TransferHandler.ResetTarget();

                TargetColumnConfiguration[] configs = advForm.GetTargetColumns();
                _TransferHandler.SetTargetColumns(configs);
                columnImportSettings1.Initialize( _TransferHandler );
                _TransferHandler.StartTarget();
            }
            advForm.Dispose();
        }
    }
}
