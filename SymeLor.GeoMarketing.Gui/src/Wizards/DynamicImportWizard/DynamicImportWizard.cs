/*
 * Runs a multi-step import wizard in which every step and helper worker shares one
 * DynamicImportHandler, which holds the import mode, the match settings and the running counts.
 * The LoadSteps handler registers the workers and steps under string keys and subscribes to the
 * application's progress events. GetNextStep and GetPreviousStep route between those keys using
 * the handler's import mode, its first point match mode and whether a target layer was created.
 * While no application progress is active, a 500 ms timer polls the handler to animate the
 * activity indicator and write status counts. While progress is active, the progress event
 * handlers drive the same controls instead, and Cancel clicks are passed on to the running
 * progress.
 */
using SymeLor.GeoMarketing.Api.Import;
using SymeLor.GeoMarketing.Gui.Import;
using SymeLor.GeoMarketing.Gui.DynamicWizard;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Infragistics.Win;
using Infragistics.Win.UltraWinEditors;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    internal partial class DynamicImportWizard : BaseWizard
    {
        #region Variables
        /// <summary>
        /// Created in the constructor and handed to every worker and step, so ImportUserAction can
        /// already read and write it before the steps exist.
        /// </summary>
        DynamicImportHandler _DataHandler;

        /// <summary>
        /// Flag, um zu signalisieren, dass die Bearbeitung abgebrochen werden soll
        /// </summary>
        private bool _Cancelled;

        /// <summary>
        /// Gibt an, ob ein Fortschritt gerade läuft
        /// </summary>
        private bool _ProgressActive = false;

        /// <summary>
        /// Holds the global ignore-progress-events setting as it was before LoadSteps switched it
        /// on, so Dispose can restore it; it stays false if LoadSteps never ran.
        /// </summary>
        private bool _OldIgnoreProgressEvents = false;

        /// <summary>
        /// Records that a tick saw an import running, so the first tick after it stops halts the
        /// indicator and raises the matching-changed notification exactly once.
        /// </summary>
        private bool _WasRunning = false;

        /// <summary>
        /// Only read in LoadSteps, so it must be set before the steps load to reach the DataSource
        /// step.
        /// </summary>
        private string _PresetPath;

        #endregion

        /// <summary>
        /// Relativer Pfad einer Preset-Datei, die geladen werden soll.
        /// </summary>
        public string PresetPath
        {
            get
            {
                return _PresetPath;
            }
            set
            {
                _PresetPath = value;
            }
        }

        /// <summary>
        /// Nutzeraktion, die verwendet werden soll.
        /// </summary>
        public ImportUserAction ImportUserAction
        {
            get
            {
                // Passes straight through to the handler; the wizard stores no copy of this value.
                return _DataHandler.ImportUserAction;
            }
            set
            {
                _DataHandler.ImportUserAction = value;
            }
        }

        public DynamicImportWizard()
        {
            InitializeComponent();
            // Overrides the designer's setting, which turns the finish-now button on.
            FinishNowButtonVisible = false;

            _DataHandler = new DynamicImportHandler();
            _DataHandler.StoreOwners();
            _DataHandler.Wizard = this;

            // Starts before the steps load, so ticks already poll the handler and its counts from
            // the first interval.
            this.trUpdateStats.Start();
            _HelpTopic = "importieren.htm";
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // If the user declines, returning true marks Escape as handled, so the base wizard
            // never closes; a confirmed Escape and every other key go to the base handling.
            if (keyData == Keys.Escape)
            {
                if (!GuiMessages.Ask(GuiManager.StringTable.Get("ReallyCloseWizardQuestion")))
                {
                    return true;
                }

                return base.ProcessCmdKey(ref msg, keyData);
            }
            else
            {
                return base.ProcessCmdKey(ref msg, keyData);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // All cleanup runs in one try block, so an exception stops it at that point and the
            // exception is discarded.
            try
            {
                // The timer and the progress subscriptions are removed before steps, workers and
                // the handler are disposed, so no tick or event reaches disposed objects.
                this.trUpdateStats.Stop();

                GuiComponentAccessor.Instance.RegioApplication.ProgressStart -= RegioApplication_ProgressStart;
                GuiComponentAccessor.Instance.RegioApplication.ProgressStep -= RegioApplication_ProgressStep;
                GuiComponentAccessor.Instance.RegioApplication.ProgressReset -= RegioApplication_ProgressReset;

                BaseStep[] steps = Steps.GetAllSteps();
                foreach (BaseStep step in steps)
                {
                    step.Dispose();
                }
                steps = null;

                foreach (BaseWorker worker in Workers.Values)
                {
                    worker.Dispose();
                }

                _DataHandler.Dispose();

                if (disposing && (components != null))
                {
                    components.Dispose();
                }

                base.Dispose(disposing);

                // Runs after base disposal and puts back the value saved in LoadSteps.
                GuiComponentAccessor.Instance.IgnoreProgressEvents(_OldIgnoreProgressEvents);
            }
            catch { }
        }

        /// <summary>
        /// Gibt den Namen des nachfolgenden Schrittes an
        /// </summary>
        /// <param name="step">Aktueller Schritt</param>
        /// <returns>Namen des nächsten Schrittes bzw. Leerstring wenn ohne Warnung abgebrochen werden kann, oder null wenn abgebrochen werden soll.</returns>
        internal string GetNextStep(BaseStep step)
        {
            // Keys match those registered in LoadSteps. The last step yields "FINISHED" and an
            // unknown key yields null. Example: for a non-attribute import whose first point match
            // mode is GeocodingResult, ImportAction leads straight to GetDataColumns and skips
            // both MatchColumn and GeocodeAction.
            switch (Steps.GetKey(step))
            {
                case "DataSource":
                    return "ImportAction";
                case "ImportAction":
                    // Attribute imports always take MatchColumn. Other imports take GeocodeAction
                    // unless positions already come from a geocoding result.
                    if (_DataHandler.ImportMode == DataImportMode.AttributesData)
                    {
                        return "MatchColumn";
                    }
                    else if (_DataHandler.ImportMode != DataImportMode.AttributesData && _DataHandler.FirstPointConfiguration.MatchMode != ImportPositionMode.GeocodingResult)
                    {
                        return "GeocodeAction";
                    }
                    else
                    {
                        return "GetDataColumns";
                    }
                case "MatchColumn":
                    return "GetDataColumns";
                case "GeocodeAction":
                    return "GetDataColumns";
                case "GetDataColumns":
                    if (_DataHandler.ImportMode == DataImportMode.AttributesData)
                    {
                        return "CorrectErrors";
                    }
                    else
                    {
                        // A created target layer skips UpdateGeocode, so errors are corrected
                        // right after the column step.
                        if (_DataHandler.TargetLayerCreated)
                        {
                            return "CorrectErrors";
                        }
                        else
                        {
                            return "UpdateGeocode";
                        }
                    }
                case "UpdateGeocode":
                    return "CorrectErrors";
                case "CorrectErrors":
                    return "ImportFinished";
                case "ImportFinished":
                    return "FINISHED";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gibt den Namen des vorhergehenden Schrittes an
        /// </summary>
        /// <param name="step">Aktueller Schritt</param>
        /// <returns>Namen des vorhergehenden Schrittes bzw. Leerstring wenn ohne Warnung abgebrochen werden kann, oder null wenn abgebrochen werden soll.</returns>
        internal string GetPreviousStep(BaseStep step)
        {
            // The conditions mirror GetNextStep, so Back retraces the path taken forward; changing
            // one method without the other would send Back to a step that was never shown. The
            // empty string for DataSource marks the first step.
            switch (Steps.GetKey(step))
            {
                case "DataSource":
                    return "";
                case "ImportAction":
                    return "DataSource";
                case "MatchColumn":
                    return "ImportAction";
                case "GeocodeAction":
                    return "ImportAction";
                case "GetDataColumns":
                    if (_DataHandler.ImportMode == DataImportMode.AttributesData)
                    {
                        return "MatchColumn";
                    }
                    else if (_DataHandler.ImportMode != DataImportMode.AttributesData && _DataHandler.FirstPointConfiguration.MatchMode != ImportPositionMode.GeocodingResult)
                    {
                        return "GeocodeAction";
                    }
                    else
                    {
                        return "ImportAction";
                    }
                case "UpdateGeocode":
                    return "GetDataColumns";
                case "CorrectErrors":
                    if (_DataHandler.ImportMode == DataImportMode.AttributesData)
                    {
                        return "GetDataColumns";
                    }
                    else
                    {
                        // Example: in a non-attribute import with no created target layer, Back
                        // goes from CorrectErrors to UpdateGeocode and then to GetDataColumns.
                        if (_DataHandler.TargetLayerCreated)
                        {
                            return "GetDataColumns";
                        }
                        else
                        {
                            return "UpdateGeocode";
                        }
                    }
                case "ImportFinished":
                    return "CorrectErrors";
                default:
                    return null;
            }
        }

        private void DynamicImportWizard_LoadSteps(object sender, EventArgs e)
        {
            // Workers are registered before the steps because each step names its worker by this
            // key string. Some workers serve several steps: ResultWorker serves MatchColumn,
            // GetDataColumns and ImportFinished, and GeometryWorker serves GeocodeAction and
            // UpdateGeocode.
            SourceWorker sourceWorker = new SourceWorker();
            sourceWorker.Initialize(_DataHandler);
            this.AddWorker("SourceWorker", sourceWorker);

            TargetWorker targetWorker = new TargetWorker();
            targetWorker.Initialize(_DataHandler);
            this.AddWorker("TargetWorker", targetWorker);

            ResultWorker resultWorker = new ResultWorker();
            resultWorker.Initialize(_DataHandler);
            this.AddWorker("ResultWorker", resultWorker);

            ErrorWorker errorWorker = new ErrorWorker();
            errorWorker.Initialize(_DataHandler);
            this.AddWorker("ErrorWorker", errorWorker);

            GeometryWorker geometryWorker = new GeometryWorker();
            geometryWorker.Initialize(_DataHandler);
            this.AddWorker("GeometryWorker", geometryWorker);

            DataSource dsSource = new DataSource();
            dsSource.Worker = "SourceWorker"; // weist Schritt einen "Helfer" zu
            this.Steps.Add("DataSource", dsSource); // 1) Schritte zunächst hinzufügen
            dsSource.Initialize(_DataHandler); // 2) Schritte initialisieren
            // Copied once at load time, so later changes to the wizard's PresetPath do not reach
            // the step.
            dsSource.PresetPath = _PresetPath;

            ImportAction actImport = new ImportAction();
            actImport.Worker = "TargetWorker";
            this.Steps.Add("ImportAction", actImport);
            actImport.Initialize(_DataHandler);

            MatchColumn mpColumn = new MatchColumn();
            mpColumn.Worker = "ResultWorker";
            this.Steps.Add("MatchColumn", mpColumn);
            mpColumn.Initialize(_DataHandler);

            GeocodeAction geoNow = new GeocodeAction();
            geoNow.Worker = "GeometryWorker";
            this.Steps.Add("GeocodeAction", geoNow);
            geoNow.Initialize(_DataHandler);

            UpdateGeocode geoUpdate = new UpdateGeocode();
            geoUpdate.Worker = "GeometryWorker";
            this.Steps.Add("UpdateGeocode", geoUpdate);
            geoUpdate.Initialize(_DataHandler);

            GetDataColumns dsResultColumns = new GetDataColumns();
            dsResultColumns.Worker = "ResultWorker";
            this.Steps.Add("GetDataColumns", dsResultColumns);
            dsResultColumns.Initialize(_DataHandler);

            CorrectErrors dcErrors = new CorrectErrors();
            dcErrors.Worker = "ErrorWorker";
            this.Steps.Add("CorrectErrors", dcErrors);
            dcErrors.Initialize(_DataHandler);

            DynamicImportFinished wiResult = new DynamicImportFinished();
            wiResult.Worker = "ResultWorker";
            this.Steps.Add("ImportFinished", wiResult);
            wiResult.Initialize(_DataHandler);

            // Removed again in Dispose; from here on the progress handlers share the indicator and
            // label with the timer.
            GuiComponentAccessor.Instance.RegioApplication.ProgressStart += RegioApplication_ProgressStart;
            GuiComponentAccessor.Instance.RegioApplication.ProgressStep += RegioApplication_ProgressStep;
            GuiComponentAccessor.Instance.RegioApplication.ProgressReset += RegioApplication_ProgressReset;

            CancelClicked += Wizard_CancelClicked;

            // IgnoreProgressEvents returns the previous setting, which is kept for Dispose to
            // restore.
            _OldIgnoreProgressEvents = GuiComponentAccessor.Instance.IgnoreProgressEvents(true);
        }

        /// <summary>
        /// Returns the geometry worker's map scale and central point. Before that worker is
        /// registered, the result is -1 with a point of (-1, -1).
        /// </summary>
        public float GetDefaultMapScale(out Point centralPoint)
        {
            centralPoint = new Point(-1, -1);
            GeometryWorker worker = (GeometryWorker)GetWorker("GeometryWorker");
            if (worker != null)
            {
                centralPoint = worker.CentralPoint;
                return worker.MapScale;
            }
            else
                return -1;
        }

        private void Wizard_CancelClicked(object sender, EventArgs e)
        {
            // Only sets a flag; the running progress is cancelled on its next ProgressStep event.
            _Cancelled = true;
        }

        private void RegioApplication_ProgressReset(Progress p)
        {
            ultraActivityIndicator1.Stop();
            ultraActivityIndicator1.ResetAnimation();

            // Cleared before the direct tick call, so that tick is not skipped and refreshes the
            // status text with the final counts at once.
            _ProgressActive = false;

            trUpdateStats_Tick(this, EventArgs.Empty);
            DisableProgress();
            // Processes pending window messages so the indicator and label repaint while the
            // progress caller still holds the UI thread.
            System.Windows.Forms.Application.DoEvents();
        }

        private void RegioApplication_ProgressStep(Progress p)
        {
            // The flag is cleared even when the progress cannot be cancelled, so a click during
            // one progress does not cancel a later one.
            if (this._Cancelled)
            {
                if (p.CanCancel)
                {
                    p.Cancelled = true;
                }

                this._Cancelled = false;
            }

            lbActivity.Text = p.Text;
            System.Windows.Forms.Application.DoEvents();
        }

        private void RegioApplication_ProgressStart(Progress p)
        {
            ultraActivityIndicator1.Start();
            lbActivity.Text = p.Text;

            // Keeps timer ticks away from the indicator and label until ProgressReset clears the
            // flag.
            _ProgressActive = true;

            EnableProgress();
            System.Windows.Forms.Application.DoEvents();
        }

        private void trUpdateStats_Tick(object sender, EventArgs e)
        {
            // The same indicator and label are written by both paths, so the timer steps aside
            // while a progress is running.
            if (_ProgressActive)
            {
                // don't fiddle with control while the progress indicator has control
                return;
            }

            if (_DataHandler.ImportInProgress)
            {
                ultraActivityIndicator1.Start();
                _WasRunning = true;
            }
            else if (_WasRunning)
            {
                ultraActivityIndicator1.Stop();
                ultraActivityIndicator1.ResetAnimation();

                // Raised once on the tick after the import stops, not on every idle tick.
                _DataHandler.FireMatchingChanged();

                _WasRunning = false;
            }

            // Example: with IndexPercentage at 40, the label shows the rows read so far and 40. At
            // 100 it shows rows read, matches, targeted rows and the summed errors, so 3 match
            // errors plus 2 target errors show as 5.
            if (_DataHandler.Counts.IndexPercentage < 100)
            {
                lbActivity.Text = GuiManager.StringTable.Get("DynamicImportWizardStatusCreatingIndex", new object[]{_DataHandler.Counts.ReadFromSource, _DataHandler.Counts.IndexPercentage});
            }
            else
            {
                lbActivity.Text = GuiManager.StringTable.Get("DynamicImportWizardStatus", new object[]{_DataHandler.Counts.ReadFromSource, _DataHandler.Counts.TotalMatches, _DataHandler.Counts.TotalTargeted, (_DataHandler.Counts.ActiveMatchErrors + _DataHandler.Counts.ActiveTargetErrors)});
            }
        }

        private void DynamicImportWizard_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops polling as soon as closing begins, so no tick touches the controls or the
            // handler while the form is torn down.
            this.trUpdateStats.Stop();
        }
    }
}
