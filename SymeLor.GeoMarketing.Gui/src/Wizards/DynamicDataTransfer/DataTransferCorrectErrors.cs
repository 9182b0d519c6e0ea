/*
 * Drives the wizard step where rows that failed matching or formatting are corrected. Each button
 * forwards to the TransferErrorWorker attached as this step's worker, then calls CheckNextEnabled,
 * which gates the wizard's Next button and the save button on whether the import is still running
 * and whether error rows remain. Initialize must run before the step is shown, because it stores
 * the shared TransferHandler and subscribes to the importer's ResultReady. ShowStep subscribes to
 * the worker's SelectionChanged and records that in _EventAdded; ValidateStep removes the
 * subscription, and Dispose removes whatever is still attached.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui.DynamicWizard;
using SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer
{
    internal partial class DataTransferCorrectErrors : SymeLor.GeoMarketing.Gui.DynamicWizard.BaseExteriorStep
    {
        #region Construction

        /// <summary>
        /// The designer sets a fixed German title and description, and InitializeStrings then
        /// overwrites them from the string table, so the two calls must stay in this order.
        /// </summary>
        public DataTransferCorrectErrors()
            : base()
        {            
            InitializeComponent();
            InitializeStrings();
        }


        private void InitializeStrings()
        {
            this.StepTitle = GuiManager.StringTable.Get("DynamicDataTransfer_CorrectErrors_Title");
            this.StepDescription = GuiManager.StringTable.Get("DynamicDataTransfer_CorrectErrors_Description");
        }
        #endregion
        #region Lifetime

        public void Initialize(TransferHandler transferHandler)
        {
            _TransferHandler = transferHandler;
            // Next and Save are re-evaluated whenever the importer reports results; Dispose
            // removes this handler again when the handler and its importer are still present.
            _TransferHandler.DataImporter.ResultReady += new EventHandler(DataImporter_ResultReady);
        }
        #endregion

        #region Events

        /// <summary>
        /// The worker reports whether the current selection holds match errors and format errors.
        /// For example, match=true and format=false, with the first match column compared as text,
        /// enables Next and Previous but leaves Nearest and both format buttons disabled. With no
        /// match columns at all, Nearest stays disabled whatever match is.
        /// </summary>
        private void ErrorWorker_SelectionChanged(bool match, bool format)
        {
            btnFormatEmpty.Enabled = format;
            btnFormatZero.Enabled = format;
            if ((_TransferHandler.FirstPointConfiguration.MatchColumns != null) && (_TransferHandler.FirstPointConfiguration.MatchColumns.Length > 0))
            {
                btnNearest.Enabled = _TransferHandler.FirstPointConfiguration.MatchColumns[0].CompareAsText ? false : match;
            }
            else
            {
                btnNearest.Enabled = false;
            }
            btnNext.Enabled = match;
            btnPrev.Enabled = match;
        }

        private void DataImporter_ResultReady(object sender, EventArgs e)
        {
            CheckNextEnabled();
        }

        /// <summary>
        /// Every correction handler below follows the same pattern: it delegates to the worker,
        /// then recomputes Next and Save, because the number of remaining error rows may have
        /// changed.
        /// </summary>
        private void btnRetry_Click(object sender, EventArgs e)
        {
            ((TransferErrorWorker)MyWorkerControl).Retry();
            CheckNextEnabled();
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            ((TransferErrorWorker)MyWorkerControl).MatchToNext();
            CheckNextEnabled();
        }

        private void btnPrev_Click(object sender, EventArgs e)
        {
            ((TransferErrorWorker)MyWorkerControl).MatchToPrevious();
            CheckNextEnabled();
        }

        private void btnNearest_Click(object sender, EventArgs e)
        {
            ((TransferErrorWorker)MyWorkerControl).MatchToNearest();
            CheckNextEnabled();
        }

        private void btnFormatZero_Click(object sender, EventArgs e)
        {
            ((TransferErrorWorker)MyWorkerControl).FormatZero();
            CheckNextEnabled();
        }

        private void btnFormatEmpty_Click(object sender, EventArgs e)
        {
            ((TransferErrorWorker)MyWorkerControl).FormatEmpty();
            CheckNextEnabled();
        }

        private void btnIgnoreAll_Click(object sender, EventArgs e)
        {
            ((TransferErrorWorker)MyWorkerControl).RemoveSelected();
            CheckNextEnabled();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Any exception from the size check, the dialog or the export ends in one error
            // message naming the file name currently in the dialog.
            try
            {
                // The hint does not stop the export; the dialog still opens while the import runs.
                if (_TransferHandler.ImportInProgress)
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("ImportNotFinished"));
                }
                // The result only chooses between the filter list with and without the old Excel
                // format.
                bool old = ErrorWriter.CheckDataSizeForExcel("test.xls", _TransferHandler.ImportErrors, _TransferHandler.FullErrorCount);
                saveFileDialog1.Title = GuiManager.StringTable.Get("SaveImportErrorCaption");
                if (old)
                {
                    saveFileDialog1.Filter = GuiManager.StringTable.Get("SaveErrorsFileFilter");
                }
                else
                {
                    saveFileDialog1.Filter = GuiManager.StringTable.Get("SaveErrorsFileFilterWithoutOldExcel");
                }
                saveFileDialog1.FilterIndex = 0;
                saveFileDialog1.InitialDirectory = GuiComponentAccessor.Instance.RegioApplication.Settings.ImportPath;
                saveFileDialog1.OverwritePrompt = true;
                saveFileDialog1.FileName = GuiManager.StringTable.Get("Import_ErrorFileName", _TransferHandler.Source.Name);
                if (saveFileDialog1.ShowDialog((IWin32Window)(this.ParentForm)) == DialogResult.OK)
                {
                    ErrorWriter.Export(saveFileDialog1.FileName, _TransferHandler.ImportErrors, _TransferHandler.FullErrorCount, _TransferHandler.FullErrorData);
                    // The folder of the saved file becomes the next default folder only when the
                    // LRUImport setting is on.
                    if (GuiComponentAccessor.Instance.RegioApplication.Settings.LRUImport)
                    {
                        GuiComponentAccessor.Instance.RegioApplication.Settings.ImportPath = System.IO.Path.GetDirectoryName(saveFileDialog1.FileName);
                    }
                }
            }
            catch
            {
                GuiMessages.ShowError(GuiManager.StringTable.Get("Msg_ErrorWritingToFile", saveFileDialog1.FileName));
            }
        }


        /// <summary>
        /// The routing targets are recomputed on leaving. The worker is then detached so it no
        /// longer calls into this step, and _EventAdded is cleared so Dispose does not try to
        /// detach it again.
        /// </summary>
        private void CorrectErrors_ValidateStep(object sender, CancelEventArgs e)
        {
            this.PreviousStep = ((DynamicDataTransferWizard)Wizard).GetPreviousStep(this);
            this.NextStep = ((DynamicDataTransferWizard)Wizard).GetNextStep(this);
            ((TransferErrorWorker)MyWorkerControl).SelectionChanged -= new TransferErrorWorker.SelectionChangedEventHandler(this.ErrorWorker_SelectionChanged);
            _EventAdded = false;
            _MyWorker = null;
        }

        private void CorrectErrors_ShowStep(object sender, ShowStepEventArgs e)
        {
            ((TransferErrorWorker)MyWorkerControl).ShowNecessaryErrorControl();
            ((TransferErrorWorker)MyWorkerControl).SelectionChanged += new TransferErrorWorker.SelectionChangedEventHandler(this.ErrorWorker_SelectionChanged);
            _MyWorker = MyWorkerControl;
            _EventAdded = true;
            // When the step is reached going backward and there are no error rows, it skips itself
            // by moving back once more; nothing else is set up in that case.
            if (e.Direction == BaseWizard.StepDirection.PreviousStep)
            {
                if (_TransferHandler.ImportErrors.Tables[0].Rows.Count == 0)
                {
                    Wizard.MoveBack();
                }
                return;
            }
            // Next, Previous and Nearest only apply when matching is by a key column or Name1/Name2. This
            // branch reads MatchColumns[0] without a length check, so those modes need at least
            // one match column.
            switch (_TransferHandler.FirstPointConfiguration.MatchMode)
            {
                case ImportPositionMode.KeyPointColumn:
                case ImportPositionMode.InitialPositionName1Name2:
                    lblMatchErrors.Visible = true;
                    btnNext.Visible       = true;
                    btnPrev.Visible       = true;
                    if (_TransferHandler.FirstPointConfiguration.MatchColumns[0].CompareAsText)
                    {
                        btnNearest.Visible    = false;
                    }
                    else
                    {
                        btnNearest.Visible    = true;
                    }
                    break;
                default:
                    lblMatchErrors.Visible = false;
                    btnNext.Visible = false;
                    btnPrev.Visible = false;
                    btnNearest.Visible = false;
                    break;
            }
            // The routing targets are set only after the visibility switch, on every forward
            // arrival.
            this.PreviousStep = ((DynamicDataTransferWizard)Wizard).GetPreviousStep(this);
            this.NextStep = ((DynamicDataTransferWizard)Wizard).GetNextStep(this);
            CheckNextEnabled();
            // The step skips itself only after the import has finished; while the import runs it
            // stays, even with zero rows.
            if (!_TransferHandler.ImportInProgress && _TransferHandler.ImportErrors.Tables[0].Rows.Count == 0)
            {
                Wizard.MoveNext();
            }
            // Wizard is checked again after a possible MoveNext. Firing SelectionChanged through
            // the worker registered under this step's Worker key makes
            // ErrorWorker_SelectionChanged set the buttons' Enabled states from the current
            // selection.
            if (Wizard != null)
            {
                ((TransferErrorWorker)Wizard.Workers[this.Worker]).FireSelectionChanged();
            }
        }

        private void Wizard_ProgressReset(object sender, EventArgs e)
        {
            CheckNextEnabled();
        }
        #endregion
        #region Utils
        /// <summary>
        /// Next is blocked while the import runs. Once it has finished, Next is always allowed, and
        /// Save is enabled only when table 0 of ImportErrors still has rows. For example, a
        /// finished import with 3 error rows gives Next on and Save on; with 0 rows, Next on and
        /// Save off. Nothing happens while the step has no wizard.
        /// </summary>
        private void CheckNextEnabled()
        {
            if (Wizard != null)
            {
                if (_TransferHandler.ImportInProgress)
                {
                    Wizard.NextEnabled = false;
                    btnSave.Enabled = false;
                }
                else
                {
                    Wizard.NextEnabled = true;
                    if (_TransferHandler.ImportErrors.Tables[0].Rows.Count > 0)
                    {
                        btnSave.Enabled = true;
                    }
                    else
                    {
                        btnSave.Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Stretches every child that is not a label to the panel width minus 6, so a panel 200
        /// wide gives buttons 194 wide; labels keep their own sizing.
        /// </summary>
        private void flowLayoutPanel1_SizeChanged(object sender, EventArgs e)
        {
            foreach (Control c in flowLayoutPanel1.Controls)
            {
                if (!(c is Label))
                {
                    c.Width = flowLayoutPanel1.Width - 6;
                }
            }
        }
        #endregion
    }
}
