using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;


namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>Wizard for transfering columns from a source layer to other layers.</summary>
    internal class DataTansferWizard : BaseWizard
    {
        public DataTansferWizard(Project project, GuiManager manager)
            : base()
        {
            InitializeComponent();
            // One handler instance is created per wizard and later shared by every step.
            _DataTransferHandler = new DataTransferHandler(project, manager, this);

            // Closing the window by any route, finished or cancelled, runs the handler's Abort.
            Closed += new EventHandler(DataTansferWizard_Closed);
            // Help page opened for this wizard.
            _HelpTopic = "layerdaten_transferieren.htm";

            this.Text = GuiManager.StringTable.Get("DataTransferWizardText");
        }

        #region Wizardlesen, Stepeinlesen

        /// <summary>The wizard has been closed.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An EventArgs that contains no event data.</param>
        private void DataTansferWizard_Closed(object sender, EventArgs e)
        {
            try
            {
                // Errors from Abort are reported here, because nothing after the closed window
                // would catch them.
                _DataTransferHandler.Abort();
            }
            catch(Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>Loads all steps.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An EventArgs that contains no event data.</param>
        private void DataTansferWizard_LoadSteps(object sender, EventArgs e)
        {
            // Step names must match FirstStepName and the NextStep and PreviousStep strings the
            // steps use. Every step gets the same _DataTransferHandler, so the choices made in one
            // step are visible to the later ones.
            try
            {
                // Step 1: "ChooseDataTransferLayers"
                AddStep("ChooseDataTransferLayers", new ChooseDataTransferLayers());
                ((ChooseDataTransferLayers)GetStep("ChooseDataTransferLayers")).DataTransferHandler = _DataTransferHandler;

                // Step 2: "ConfigureDataTransferCalculation"
                AddStep("ConfigureDataTransferCalculation", new ConfigureDataTransferCalculation());
                ((ConfigureDataTransferCalculation)GetStep("ConfigureDataTransferCalculation")).DataTransferHandler = _DataTransferHandler;

                // Step 3: "MatchDataTransferColumns"
                AddStep("MatchDataTransferColumns", new MatchDataTransferColumns());
                ((MatchDataTransferColumns)GetStep("MatchDataTransferColumns")).DataTransferHandler = _DataTransferHandler;

                // Step 4: "ConfigureDataTransferMatching"
                AddStep("ConfigureDataTransferMatching", new ConfigureDataTransferMatching());
                ((ConfigureDataTransferMatching)GetStep("ConfigureDataTransferMatching")).DataTransferHandler = _DataTransferHandler;

                // Step 5: "DataTransferFinished"
                AddStep("DataTransferFinished", new DataTransferFinished());
                ((DataTransferFinished)GetStep("DataTransferFinished")).DataTransferHandler = _DataTransferHandler;
            }
            catch(Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        #endregion

        #region Dispose

        /// <summary>Cleans up all used resources.</summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataTansferWizard));
            this.SuspendLayout();
            // 
            // panelStep
            // 
            this.panelStep.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.panelStep, "panelStep");
            // 
            // DataTansferWizard
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.FirstStepName = "ChooseDataTransferLayers";
            this.Logo = ((System.Drawing.Image)(resources.GetObject("$this.Logo")));
            this.Name = "DataTansferWizard";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SideBarImage = ((System.Drawing.Image)(resources.GetObject("$this.SideBarImage")));
            this.SideBarLogo = ((System.Drawing.Image)(resources.GetObject("$this.SideBarLogo")));
            this.LoadSteps += new System.EventHandler(this.DataTansferWizard_LoadSteps);
            this.ResumeLayout(false);

        }

        #endregion

        #region Private Membervariablen

        private DataTransferHandler _DataTransferHandler;

        private System.ComponentModel.IContainer components;
        #endregion Private Membervariablen


    }
}
