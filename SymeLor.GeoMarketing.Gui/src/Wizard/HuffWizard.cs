/*
 * Runs the Huff model wizard around a single HuffHandler. The constructor creates that handler for
 * the project and, if saved dialog settings exist, copies them into it. The LoadSteps handler
 * builds eight steps that all receive the same handler, so every page reads and writes one shared
 * state. Steps are chained by string names through PreviousStep and NextStep, and each name must
 * equal the key its step is added under. Rollback passes straight through to the handler.
 */
#region using
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinChart;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win.UltraWinToolTip;
using Infragistics.UltraChart.Shared.Styles;
using Infragistics.UltraChart.Shared.Styles.Composite;
using Infragistics.UltraChart.Resources.Appearance;
using Infragistics.UltraChart.Core.Primitives;
using Infragistics.UltraChart.Core.Layers;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Reporting.Layout;
using Infragistics.UltraChart.Data.Series;

#endregion
namespace SymeLor.GeoMarketing.Gui.Wizard
{
	/// <summary>
	/// Wizard for the spatial market model Huff
	/// </summary>
    internal class HuffWizard : BaseWizard
	{

		#region Fields

        /// <summary>
        /// This handler is given to every step, and it also receives the wizard itself.
        /// </summary>
        private HuffHandler _HuffHandler;
        private System.ComponentModel.IContainer components;

		#endregion

		#region Init
		public HuffWizard(Project project, GuiManager manager)
		{
			InitializeComponent();
			_HelpTopic = "huff-modell_berechnen.htm";
            _HuffHandler = new HuffHandler(project, manager, this);
            // Saved settings are copied only when the stored constant factor is nonzero. With 0.0,
            // the handler keeps the values it had after construction. Some names differ between
            // the two sides: _IsNewLocationScenario feeds IsWhatIfScenario, and _SourceColumnID
            // feeds SourceIDColumn.
            if (DialogManager.Instance.HuffSettings._ConstantFactor != 0.0)
            {
                _HuffHandler.CalculationMethod = DialogManager.Instance.HuffSettings._CalculationMethod;
                _HuffHandler.ConstantFactor = DialogManager.Instance.HuffSettings._ConstantFactor;
                _HuffHandler.HuffFunction = DialogManager.Instance.HuffSettings._HuffFunction;
                _HuffHandler.Lambda = DialogManager.Instance.HuffSettings._Lambda;
                _HuffHandler.RoutingLimit = DialogManager.Instance.HuffSettings._RoutingLimit;
                _HuffHandler.SpeedProfile = DialogManager.Instance.HuffSettings._SpeedProfile;
                _HuffHandler.RepresentationType = DialogManager.Instance.HuffSettings._RepresentationType;
                _HuffHandler.IsWhatIfScenario = DialogManager.Instance.HuffSettings._IsNewLocationScenario;
                _HuffHandler.PotentialProjectName = DialogManager.Instance.HuffSettings._PotentialProjectName;
                _HuffHandler.PotentialLayerName = DialogManager.Instance.HuffSettings._PotentialLayerName;
                _HuffHandler.PotentialColumnID = DialogManager.Instance.HuffSettings._PotentialColumnID;
                _HuffHandler.CompetitionColumnID = DialogManager.Instance.HuffSettings._CompetitionColumnID;
                _HuffHandler.SourceLayerName = DialogManager.Instance.HuffSettings._SourceLayerName;
                _HuffHandler.AttractionColumnID = DialogManager.Instance.HuffSettings._AttractionColumnID;
                _HuffHandler.RoutingProjectName = DialogManager.Instance.HuffSettings._RoutingProjectName;
                _HuffHandler.SourceIDColumn = DialogManager.Instance.HuffSettings._SourceColumnID;
                _HuffHandler.Author = DialogManager.Instance.HuffSettings._Author;
                _HuffHandler.Logo = DialogManager.Instance.HuffSettings._Logo;
                _HuffHandler.OwnLocationsString = DialogManager.Instance.HuffSettings._OwnLocationString;
            }
            Closed += new EventHandler(HuffWizard_Closed);
        }

        private void HuffWizard_Closed(object sender, EventArgs e)
        {
        }

		/// <summary>
		/// Runs through the LoadSteps event, which InitializeComponent subscribes. The steps form a
		/// linear chain, from choosing the distribution mode to the finished page.
		/// </summary>
		private void HuffWizard_LoadSteps(object sender, EventArgs e)
		{
			// This must match the key of the first step added below, as must the designer's
			// FirstStepName.
			this.FirstStepName = "ChooseDistributionMode";
			ChooseDistributionMode2 chooseDistributionModus = new ChooseDistributionMode2();
			chooseDistributionModus.NextStep = "ChoosePotential";
            chooseDistributionModus.HuffHandler = _HuffHandler;
			this.Steps.Add("ChooseDistributionMode", chooseDistributionModus);

			ChoosePotential potential = new ChoosePotential();
			potential.PreviousStep = "ChooseDistributionMode";
			potential.NextStep = "ChooseLayers";
            potential.HuffHandler = _HuffHandler;
			this.Steps.Add("ChoosePotential", potential);

			ChooseLayers2 chooseLayers = new ChooseLayers2();
			chooseLayers.PreviousStep = "ChoosePotential";
			chooseLayers.NextStep = "ChooseRepresentation";
            chooseLayers.HuffHandler = _HuffHandler;
			this.Steps.Add("ChooseLayers", chooseLayers);

			ChooseRepresentation chooseRepresentation = new ChooseRepresentation();
			chooseRepresentation.PreviousStep = "ChooseLayers";
			chooseRepresentation.NextStep = "ChooseRoutingModus";
			chooseRepresentation.HuffHandler = _HuffHandler;
			this.Steps.Add("ChooseRepresentation", chooseRepresentation);

			ChooseRoutingModus routing = new ChooseRoutingModus();
			routing.PreviousStep = "ChooseRepresentation";
			routing.NextStep = "ChooseFunction";
            routing.HuffHandler = _HuffHandler;
			this.Steps.Add("ChooseRoutingModus", routing);

			ChooseFunction2 function = new ChooseFunction2();
			function.PreviousStep = "ChooseRoutingModus";
			function.NextStep = "ReportOptions";
            function.HuffHandler = _HuffHandler;
			this.Steps.Add("ChooseFunction", function);

			HuffReportOptions report = new HuffReportOptions();
			report.PreviousStep = "ChooseFunction";
			report.NextStep = "HuffFinished";
            report.HuffHandler = _HuffHandler;
			this.Steps.Add("ReportOptions", report);

			HuffFinished step = new HuffFinished();
			step.PreviousStep = "ReportOptions";
			// This is the last step. IsFinished is set and no NextStep is given.
			step.IsFinished = true;
            step.HuffHandler = _HuffHandler;
			this.Steps.Add("HuffFinished", step);
		}

        /// <summary>
        /// The wizard holds no result state of its own, so undoing work is left entirely to the
        /// handler.
        /// </summary>
        public void Rollback()
        {
            _HuffHandler.Rollback();
        }

		#region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here. Base class resources go through
            // base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		/// <summary>
		/// Applies localized resources to the step panel and the form, sets the logos and side bar
		/// image, and subscribes HuffWizard_LoadSteps. Layout is suspended until all of this is
		/// done.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HuffWizard));
            this.SuspendLayout();
            // 
            // panelStep
            // 
            this.panelStep.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.panelStep, "panelStep");
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.FirstStepName = "ChooseDistributionMode";
            this.Logo = SymeLor.GeoMarketing.Gui.IconResources.huff_64;
            this.Name = "HuffWizard";
            this.ShowInTaskbar = false;
            this.SideBarImage = SymeLor.GeoMarketing.Gui.WizardResources.wizard;
            this.SideBarLogo = SymeLor.GeoMarketing.Gui.IconResources.huff_64;
            this.LoadSteps += new System.EventHandler(this.HuffWizard_LoadSteps);
            this.ResumeLayout(false);
        }
		#endregion
	}
}
#endregion
