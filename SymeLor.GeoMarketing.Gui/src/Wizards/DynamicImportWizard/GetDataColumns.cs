using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Import;
using SymeLor.GeoMarketing.Gui.DynamicWizard;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    /// <summary>
    /// interaction logic for the dynamic
    /// </summary>
    internal partial class GetDataColumns : BaseStep
    {
        DynamicImportHandler _DataHandler = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetDataColumns"/> class.
        /// </summary>
        public GetDataColumns()
        {
            InitializeComponent();
            InitializeStrings();
        }

        /// <summary>
        /// Initializes the step title and description of the step.
        /// </summary>
        private void InitializeStrings()
        {
            this.StepTitle = GuiManager.StringTable.Get("DynamicImportWizard_GetDataColumns_Title");
            this.StepDescription = GuiManager.StringTable.Get("DynamicImportWizard_GetDataColumns_Description");
        }

        /// <summary>
        /// delivers the data handler to this object
        /// </summary>
        /// <param name="dataHandler"></param>
        public void Initialize(DynamicImportHandler dataHandler)
        {
            _DataHandler = dataHandler;   
        }

        /// <summary>
        /// called by the framework as soon as the step is shown to the user
        /// </summary>
        private void GeocodeGetDataColumns_ShowStep(object sender, ShowStepEventArgs e)
        {
            this.Parent.Refresh();  //ohne dies zeigt das UI Müll an..?!
            this.columnImportSettings1.Initialize(_DataHandler);

            this.PreviousStep = ((DynamicImportWizard)e.Wizard).GetPreviousStep(this);
            this.NextStep = ((DynamicImportWizard)e.Wizard).GetNextStep(this);
        }

        /// <summary>
        /// updates the settings for the current data import
        /// </summary>
        void UpdateDataImporter()
        {
            // Compares the new column settings element by element with the ones already on the
            // handler, so an unchanged configuration does not restart the target.
            TargetColumnConfiguration[] nextTarget = this.columnImportSettings1.GetTargetColumns();
            TargetColumnConfiguration[] currentTarget = _DataHandler.GetTargetColumns();

            bool changed = true;

            // Arrays of different length always count as changed; equal length is only unchanged
            // when every entry is equal at the same index.
            if (nextTarget.Length == currentTarget.Length)
            {
                changed = false;
                for (int i = 0; i < nextTarget.Length; i++)
                {
                    if (!nextTarget[i].Equals(currentTarget[i]))
                    {
                        changed = true;
                        break;
                    }
                }
            }
            if (changed)
            {
                // The target is reset before new columns are set and started again only after
                // them; StartTarget therefore always sees the complete new configuration.
                _DataHandler.ResetTarget();

                //hotfix für #1257. 
                //VR voreinstellungen wüdrungen bei Import auf update/in-place flags ==> bereinigen
                if (_DataHandler.ImportMode != DataImportMode.ImportMerge)
                {
                    // Outside merge mode every column is forced to plain import with no clearing,
                    // so update or in-place flags from presets are dropped.
                    // TargetColumnConfiguration is copied out, changed and written back, which
                    // keeps the change whether it is a struct or a class.
                    for (int i = 0; i < nextTarget.Length; i++)
                    {
                        TargetColumnConfiguration col = nextTarget[i];
                        col.ClearBeforeImport = false;
                        col.Action = ColumnImportAction.Import;                 
                        nextTarget[i] = col;
                    }
                }

                _DataHandler.SetTargetColumns(nextTarget);
            }
            // Unchanged columns keep a running target; otherwise the target starts here, which
            // also starts matching for imports into an existing layer.
            _DataHandler.StartTarget();
        }

        /// <summary>
        /// handles the event if the column settings are changed
        /// </summary>
        private void columnImportSettings1_SettingsChanged(object sender, EventArgs e)
        {
            UpdateDataImporter();
        }


        /// <summary>
        /// cancels the step, if a target column is assigned more than once
        /// </summary>
        private void GetDataColumns_ValidateStep(object sender, CancelEventArgs e)
        {
            //check for unique columns
            TargetColumnConfiguration[] targetColumns = _DataHandler.GetTargetColumns();
            List<string> coll = new List<string>();
            foreach (TargetColumnConfiguration col in targetColumns)
            {
                // Columns keyed "-2147483648" (the text of int.MinValue) are left out of the
                // duplicate check, so any number of source columns may carry that key.
                if (col.TargetColumnKey != "-2147483648")
                {
                    // The first repeated key stops validation with an error naming the target
                    // column, or "-" when the layer has no column for that key; the step is
                    // cancelled.
                    if (!coll.Contains(col.TargetColumnKey))
                        coll.Add(col.TargetColumnKey);
                    else
                    {
                        Column column = _DataHandler.TargetLayer.Columns[col.TargetColumnKey];
                        GuiMessages.ShowError(GuiManager.StringTable.Get("ImportDuplicateColumn", (column == null ? "-" : column.Name)));
                        e.Cancel = true;
                        return;
                    }
                }
            }

            // Neighbouring steps are looked up again after a successful check, since the wizard
            // can choose them from the current settings.
            this.PreviousStep = ((DynamicImportWizard)this.Wizard).GetPreviousStep(this);
            this.NextStep = ((DynamicImportWizard)this.Wizard).GetNextStep(this);
            return;
        }

        private void btnAdvanced_Click(object sender, EventArgs e)
        {
            frmAdvancedColumnSelection frm = new frmAdvancedColumnSelection();
            
            // The auto-id option is hidden in merge mode.
            if (_DataHandler.ImportMode == DataImportMode.ImportMerge)
                frm.ShowAutoIdCheckbox = false;
            frm.Initialize( _DataHandler);
            if (frm.ShowDialog(this.ParentForm) == DialogResult.OK)
            {
                // Only an OK result changes the handler; the settings control is set up again from
                // the handler before the target restarts, so it shows what the dialog chose.
                _DataHandler.ResetTarget();
                _DataHandler.CreateAutoIncrementKey = frm.CreateAutoIncrementKey;
                TargetColumnConfiguration[] configs = frm.GetTargetColumns();
                _DataHandler.SetTargetColumns(configs);
                columnImportSettings1.Initialize(_DataHandler);
                _DataHandler.StartTarget();
            }
            frm.Dispose();
        }
    }
}
