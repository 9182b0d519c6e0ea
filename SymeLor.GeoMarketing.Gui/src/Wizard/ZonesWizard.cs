using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	/// <summary>
	/// Wizard for drive-time and distance zones around the locations of a point layer. The steps
	/// share one ZoneHandler, which does the work and holds the choices made.
	/// </summary>
	internal class ZonesWizard : BaseWizard
	{
		private Project _Project = null;
		private ZoneHandler _ZoneHandler;

		public ZonesWizard(Project project)
		{
			if (project == null)
			{
				throw new RegioApplicationException(ExceptionReason.ProjectMissing);
			}
			_Project = project;
			InitializeComponent();
			_ZoneHandler = new ZoneHandler(project, this);
			Closed += new EventHandler(Wizard_Closed);
			_HelpTopic = HelpTopics.CreateZones;
		}

		/// <summary>
		/// Cancel rolls back and OK commits the handler's work; the layers the handler opened are
		/// closed after either result.
		/// </summary>
		private void Wizard_Closed(object sender, EventArgs e)
		{
			if (DialogResult == DialogResult.Cancel)
			{
				_ZoneHandler.Rollback();
			}
			else if (DialogResult == DialogResult.OK)
			{
				_ZoneHandler.Commit();
			}

			_ZoneHandler.Close();
		}

		/// <summary>
		/// Step names here must match the NextStep and PreviousStep strings set on the steps, since
		/// navigation is by name.
		/// </summary>
		private void ZonesWizard_LoadSteps(object sender, EventArgs e)
		{
			try
			{
				Steps.Add("ZonesStart", new ZonesStart());
				((ZonesStart)GetStep("ZonesStart")).ZoneHandler = _ZoneHandler;

				Steps.Add("ZonesRoutingParameters", new ZonesRoutingParameters());
				((ZonesRoutingParameters)GetStep("ZonesRoutingParameters")).ZoneHandler = _ZoneHandler;

				Steps.Add("ZonesNumberAndSizes", new ZonesNumberAndSizes());
				((ZonesNumberAndSizes)GetStep("ZonesNumberAndSizes")).ZoneHandler = _ZoneHandler;

				Steps.Add("ZonesClipping", new ZonesClipping());
				((ZonesClipping)GetStep("ZonesClipping")).ZoneHandler = _ZoneHandler;

				Steps.Add("ZonesImportData", new ZonesImportData());
				((ZonesImportData)GetStep("ZonesImportData")).ZoneHandler = _ZoneHandler;

				Steps.Add("ZonesFinished", new ZonesFinished());
				((ZonesFinished)GetStep("ZonesFinished")).ZoneHandler = _ZoneHandler;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.panelStep.BackColor = System.Drawing.SystemColors.Control;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.FirstStepName = "ZonesStart";
			this.Name = "ZonesWizard";
			this.Text = GuiManager.StringTable.Get("tbCalculateZones_Caption");
			this.ShowInTaskbar = false;
			this.SideBarImage = global::SymeLor.GeoMarketing.Gui.WizardResources.wizard;
			this.LoadSteps += new System.EventHandler(this.ZonesWizard_LoadSteps);
			this.ResumeLayout(false);
		}
	}
}
