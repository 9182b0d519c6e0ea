/*
 * Carries the direction of a step change and the wizard that raises it; both are fixed at
 * construction and read-only for handlers.
 */
using System;

namespace SymeLor.GeoMarketing.Gui.DynamicWizard
{
	/// <summary>
	/// Event data for showing a wizard step.
	/// </summary>
	internal class ShowStepEventArgs : EventArgs
	{
		private BaseWizard.StepDirection direction;
		private BaseWizard wizard;

		public ShowStepEventArgs(BaseWizard.StepDirection direction, BaseWizard wizard)
		{
			this.direction = direction;
			this.wizard = wizard;
		}

		public BaseWizard.StepDirection Direction {get {return this.direction;}}
		public BaseWizard Wizard {get {return this.wizard;}}
	}
}
