using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// A dialog or pane that holds the chart presentation being edited. The chart controls on it
	/// (e.g. the chart legend control) read the description from it and hand a changed one back.
	/// </summary>
	internal interface IChartPresentationOwner
	{
		ChartPresentationDescription PresentationDescription { get; set; }
	}
}
