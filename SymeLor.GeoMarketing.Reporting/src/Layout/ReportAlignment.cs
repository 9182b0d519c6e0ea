namespace SymeLor.GeoMarketing.Reporting.Layout
{
	/// <summary>
	/// Horizontal place of an element within the width available to it (the page between the
	/// margins, or the current flow column).
	/// </summary>
	public enum ReportAlignment
	{
		Left,
		Center,
		Right
	}
}
