using System;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	/// <summary>
	/// Reports the state of long operations through events: start, steps and reset.
	/// </summary>
	public interface IProgress
	{
		/// <summary>
		/// Occurs at the beginning of the progress.
		/// </summary>
		event ProgressHandler ProgressStart;
			
		/// <summary>
		/// Occurs at the start of every progress step.
		/// </summary>
		event ProgressHandler ProgressStep;

		/// <summary>
		/// Occurs at the end of the progress.
		/// </summary>
		event ProgressHandler ProgressReset;

		/// <summary>
		/// Wraps a Progress into event parameters for the handlers.
		/// </summary>
		EventProgressParam CreateProgress( Progress pp );

		/// <summary>
		/// Raised while waiting so the caller can process pending events.
		/// </summary>
		event DoEventsHandler ServerSpinWait;
	}
}
