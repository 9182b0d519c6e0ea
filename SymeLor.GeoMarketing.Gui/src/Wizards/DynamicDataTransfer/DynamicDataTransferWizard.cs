/*
 * Hosts the layer-data transfer wizard. One TransferHandler is created in the constructor and
 * handed to every worker and step built in LoadSteps, and the wizard routes between steps by key
 * through GetNextStep and GetPreviousStep. A timer polls the handler every 500 ms to show import
 * state and counts in the bottom status label, while the application's progress events take over
 * that label during long operations. LoadSteps subscribes to those events and switches the
 * component accessor to ignore progress events, keeping the old flag. Dispose reverses both, stops
 * the timer, and disposes every step and then the handler.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui.DynamicWizard;
using SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer
{
    internal class DynamicDataTransferWizard : BaseWizard
    {
        #region Construction

        public DynamicDataTransferWizard()
        {
            InitializeComponent();
            finishNow.Visible = false; // Gleich am Anfang muss Weitergeben aktiv sein.
            _TransferHandler = new TransferHandler();
            _TransferHandler.Wizard = this;
            // The timer starts at once and reads only _TransferHandler, which exists by this
            // point.
            trUpdateStats.Start();
            _HelpTopic = "layerdaten_transferieren.htm";            
        }


        /// <summary>
        /// Escape asks for confirmation first. Returning true marks the key as handled, so the
        /// wizard stays open when the user declines; a yes passes Escape on to the base handling.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                // Bei Abbrechen nachfragen, Escape fällt wohl manchmal flach.
                if (!GuiMessages.Ask(GuiManager.StringTable.Get("ReallyCloseWizardQuestion")))
                {
                    return true;
                }
                else
                {
                    return base.ProcessCmdKey(ref msg, keyData);
                }
            }
            else
            {
                return base.ProcessCmdKey(ref msg, keyData);
            }
        }
        #endregion
        #region Lifetime

        /// <summary>
        /// Teardown order matters. The timer stops first so no tick touches the handler, then the
        /// progress events are detached. Every step is disposed before the handler, so
        /// subscriptions such as the CorrectErrors step's ResultReady handler are removed while the
        /// handler still exists. The accessor's ignore flag is restored only after base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            trUpdateStats.Stop();
            _TransferHandler.ResetMatching();
            GuiComponentAccessor.Instance.RegioApplication.ProgressStart -= new ProgressHandler(RegioApplication_ProgressStart);
            GuiComponentAccessor.Instance.RegioApplication.ProgressStep -= new ProgressHandler(RegioApplication_ProgressStep);
            GuiComponentAccessor.Instance.RegioApplication.ProgressReset -= new ProgressHandler(RegioApplication_ProgressReset);
            BaseStep[] lAllSteps = Steps.GetAllSteps();
            foreach (var step in lAllSteps)
            {
                step.Dispose();
            }
            lAllSteps = null;
            _TransferHandler.Dispose();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            GuiComponentAccessor.Instance.IgnoreProgressEvents(_OldIgnoreProgressEvents);
        }
        #endregion

        #region Steuerung der Schritte
        //Nach dem SelectSource-Step und Configure
        internal string GetNextStep(BaseStep step)
        {

            // Forward routing. Matching by a key column (or Name1/Name2) adds the MatchColumns step; other
            // modes go straight to ConfigureTransferColumns. GetPreviousStep must mirror this.
            switch (Steps.GetKey(step))
            {
                // The full forward path in key or Name1/Name2 mode is SelectSource,
                // ConfigureCalculation, MatchColumns, ConfigureTransferColumns, CorrectErrors,
                // TransferFinished, then the string FINISHED. Unknown keys yield null.
                case "ConfigureCalculation":

                    if (((_TransferHandler.FirstPointConfiguration.MatchMode == ImportPositionMode.KeyPointColumn) || (_TransferHandler.FirstPointConfiguration.MatchMode == ImportPositionMode.InitialPositionName1Name2))
                           )
                    {
                        //Geoid zeigt dass es Punkdaten sind
                        return "MatchColumns";
                      
                    }
                    else
                    {
                        return "ConfigureTransferColumns";
                    }
                    
                   
                case "ConfigureTransferColumns": return "CorrectErrors";
                case "MatchColumns": return "ConfigureTransferColumns";
                case "SelectSource": return "ConfigureCalculation";
                case "CorrectErrors": return "TransferFinished";
                case "TransferFinished": return "FINISHED";
                default: return null;
            }
        }

        /// <summary>
        /// SelectSource yields an empty string as the first step, and unknown keys yield null.
        /// ConfigureTransferColumns returns to MatchColumns only in the same two match modes that
        /// lead forward into it.
        /// </summary>
        internal string GetPreviousStep(BaseStep step)
        {
            switch (Steps.GetKey(step))
            {
                case "ConfigureCalculation": return "SelectSource";
                case "ConfigureTransferColumns": 
                if (((_TransferHandler.FirstPointConfiguration.MatchMode == ImportPositionMode.KeyPointColumn) || (_TransferHandler.FirstPointConfiguration.MatchMode == ImportPositionMode.InitialPositionName1Name2))
                           )
                    {
                        //Geoid zeigt dass es Punkdaten sind
                        return "MatchColumns";
                      
                    }
                    else
                    {
                        return "ConfigureCalculation";
                    }
                
                case "MatchColumns": return "ConfigureCalculation";
                case "SelectSource": return "";
                case "CorrectErrors": return "ConfigureTransferColumns";
                case "TransferFinished": return "CorrectErrors";
                default: return null;
            }
        }
        #endregion
        /// <summary>
        /// Three workers are registered by name, and each step binds to one through its Worker key;
        /// SourceWorker and ResultWorker are each shared by several steps. The order in which steps
        /// are added does not define the path: FirstStepName starts at SelectSource even though it
        /// is added after ConfigureCalculation.
        /// </summary>
        private void DynamicDataTransferWizard_LoadSteps(object sender, EventArgs e)
        {
            DataTransferSourceWorker sourceWorker = new DataTransferSourceWorker();
            sourceWorker.Initialize(_TransferHandler);
            AddWorker("SourceWorker", sourceWorker);
            DataTransferResultWorker resultWorker = new DataTransferResultWorker();
            resultWorker.Initialize(_TransferHandler);
            AddWorker("ResultWorker", resultWorker);
            TransferErrorWorker errorWorker = new TransferErrorWorker();
            errorWorker.Initialize(_TransferHandler);
            AddWorker("TransferErrorWorker", errorWorker);

            ConfigureCalculation calcStep = new ConfigureCalculation();
            calcStep.Initialize(_TransferHandler);
            calcStep.Worker = "SourceWorker";
            Steps.Add("ConfigureCalculation", calcStep);            

            ConfigureTransferColumns configTCStep = new ConfigureTransferColumns();
            configTCStep.Initialize(_TransferHandler);
            configTCStep.Worker = "ResultWorker";
            Steps.Add("ConfigureTransferColumns", configTCStep);
            DataTransferMatchColumns matchStep = new DataTransferMatchColumns();
            matchStep.Initialize(_TransferHandler);
            matchStep.Worker = "ResultWorker";
            Steps.Add("MatchColumns", matchStep);

            SelectSource selSrcStep = new SelectSource();
            selSrcStep.Initialize(_TransferHandler);
            selSrcStep.Worker = "SourceWorker";
            Steps.Add("SelectSource", selSrcStep);
            DataTransferCorrectErrors corrErrStep = new DataTransferCorrectErrors();
            corrErrStep.Initialize(_TransferHandler);
            corrErrStep.Worker = "TransferErrorWorker";
            Steps.Add("CorrectErrors", corrErrStep);
    
            TransferFinished finalStep = new TransferFinished();
            finalStep.Initialize(_TransferHandler);
            finalStep.Worker = "ResultWorker";
            // Only the final step is flagged as finished.
            finalStep.IsFinished = true;
            Steps.Add("TransferFinished", finalStep);
            
            FirstStepName = "SelectSource";
            GuiComponentAccessor.Instance.RegioApplication.ProgressStart += new ProgressHandler(RegioApplication_ProgressStart);
            GuiComponentAccessor.Instance.RegioApplication.ProgressStep += new ProgressHandler(RegioApplication_ProgressStep);
            GuiComponentAccessor.Instance.RegioApplication.ProgressReset += new ProgressHandler(RegioApplication_ProgressReset);
            CancelClicked += new EventHandler(Wizard_CancelClicked);
            // The previous flag returned here is kept and restored at the very end of Dispose.
            _OldIgnoreProgressEvents = GuiComponentAccessor.Instance.IgnoreProgressEvents(true);
        }

        private void Wizard_CancelClicked(object sender, EventArgs e)
        {
            // The flag does not stop anything by itself; the next ProgressStep hands it to the
            // running Progress.
            _Cancelled = true;
        }

        /// <summary>
        /// The whole tick is skipped while an application progress is active, because the progress
        /// handlers own the label then.
        /// </summary>
        private void trUpdateStats_Tick(object sender, EventArgs e)
        {
            if (_ProgressActive)
            {
                return;
            }
            // The indicator is started on every tick while importing. _WasRunning makes the stop
            // and reset happen only once, on the first tick after the import ends.
            if (_TransferHandler.ImportInProgress)
            {
                ultraActivityIndicator1.Start();
                _WasRunning = true;
            }
            else
            {
                if (_WasRunning)
                {
                    ultraActivityIndicator1.Stop();
                    ultraActivityIndicator1.ResetAnimation();
                    _WasRunning = false;
                }
            }
            // While the index is still being built, the label shows the read count and the index
            // percentage, for example 45. Only at 100 percent does it switch to matches, targeted
            // rows and the sum of active match and target errors.
            if (_TransferHandler.Counts.IndexPercentage < 100)
            {
                lbActivity.Text = GuiManager.StringTable.Get("DynamicImportWizardStatusCreatingIndex", _TransferHandler.Counts.ReadFromSource, _TransferHandler.Counts.IndexPercentage);
                return;
            }
            lbActivity.Text = GuiManager.StringTable.Get("DynamicImportWizardStatus", _TransferHandler.Counts.ReadFromSource, _TransferHandler.Counts.TotalMatches, _TransferHandler.Counts.TotalTargeted, _TransferHandler.Counts.ActiveMatchErrors + _TransferHandler.Counts.ActiveTargetErrors);
        }

        /// <summary>
        /// _ProgressActive is cleared before the direct tick call, otherwise the tick would return
        /// early and the label would keep the last progress text instead of the counts.
        /// </summary>
        private void RegioApplication_ProgressReset(SymeLor.GeoMarketing.Shared.Progress p)
        {
            ultraActivityIndicator1.Stop();
            ultraActivityIndicator1.ResetAnimation();
            _ProgressActive = false;
            trUpdateStats_Tick(this, EventArgs.Empty);
            this.DisableProgress();
        }

        private void RegioApplication_ProgressStep(SymeLor.GeoMarketing.Shared.Progress p)
        {
            // The flag is consumed once: it moves to this Progress and is reset, so a later
            // progress is not cancelled by an old click.
            if (_Cancelled)
            {
                p.Cancelled = true;
                _Cancelled = false;
            }

            lbActivity.Text = p.Text;
        }

        private void RegioApplication_ProgressStart(SymeLor.GeoMarketing.Shared.Progress p)
        {
            ultraActivityIndicator1.Start();
            lbActivity.Text = p.Text;
            // While this is true, the timer leaves lbActivity and the indicator alone.
            _ProgressActive = true;
            this.EnableProgress();
        }

        /// <summary>
        /// The status panel holding the label and the activity indicator is placed into the base
        /// bottom panel. The timer is created with components, so it is disposed with that
        /// container.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DynamicDataTransferWizard));
            this.panel2 = new System.Windows.Forms.Panel();
            this.lbActivity = new System.Windows.Forms.Label();
            this.ultraActivityIndicator1 = new Infragistics.Win.UltraActivityIndicator.UltraActivityIndicator();
            this.trUpdateStats = new System.Windows.Forms.Timer(this.components);
            this.bottomPanel.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panel1, "panel1");
            // 
            // finishNow
            // 
            resources.ApplyResources(this.finishNow, "finishNow");
            // 
            // bottomPanel
            // 
            this.bottomPanel.Controls.Add(this.panel2);
            this.bottomPanel.Controls.SetChildIndex(this.next, 0);
            this.bottomPanel.Controls.SetChildIndex(this.back, 0);
            this.bottomPanel.Controls.SetChildIndex(this.cancel, 0);
            this.bottomPanel.Controls.SetChildIndex(this.help, 0);
            this.bottomPanel.Controls.SetChildIndex(this.finishNow, 0);
            this.bottomPanel.Controls.SetChildIndex(this.panel2, 0);
            // 
            // panelStep
            // 
            resources.ApplyResources(this.panelStep, "panelStep");
            this.panelStep.BackColor = System.Drawing.Color.White;
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.BackColor = System.Drawing.Color.White;
            this.panel2.Controls.Add(this.lbActivity);
            this.panel2.Controls.Add(this.ultraActivityIndicator1);
            this.panel2.Name = "panel2";
            // 
            // lbActivity
            // 
            resources.ApplyResources(this.lbActivity, "lbActivity");
            this.lbActivity.Name = "lbActivity";
            // 
            // ultraActivityIndicator1
            // 
            resources.ApplyResources(this.ultraActivityIndicator1, "ultraActivityIndicator1");
            this.ultraActivityIndicator1.CausesValidation = true;
            this.ultraActivityIndicator1.Name = "ultraActivityIndicator1";
            this.ultraActivityIndicator1.TabStop = true;
            // 
            // trUpdateStats
            // 
            this.trUpdateStats.Interval = 500;
            this.trUpdateStats.Tick += new System.EventHandler(this.trUpdateStats_Tick);
            // 
            // DynamicDataTransferWizard
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.FinishNowButtonVisible = true;
            this.Logo = global::SymeLor.GeoMarketing.Gui.IconResources.layerdata_transfer_64;
            this.Name = "DynamicDataTransferWizard";
            this.LoadSteps += new System.EventHandler(this.DynamicDataTransferWizard_LoadSteps);
            this.bottomPanel.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        TransferHandler _TransferHandler;
        bool _ProgressActive;
        /// <summary>
        /// Holds the accessor's ignore-progress flag from before LoadSteps, so Dispose can put it
        /// back.
        /// </summary>
        bool _OldIgnoreProgressEvents;
        bool _Cancelled;
        /// <summary>
        /// True from the first tick that sees an import running until the tick that stops the
        /// indicator.
        /// </summary>
        bool _WasRunning;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label lbActivity;
        private Infragistics.Win.UltraActivityIndicator.UltraActivityIndicator ultraActivityIndicator1;
        private System.Windows.Forms.Timer trUpdateStats;

    }
}
