namespace SymeLor.GeoMarketing.Gui.ColorCombinations
{
	/// <summary>
	/// What a colour combination list entry asks of the list or combo box that shows it: how many
	/// colours to draw and whether the entry is enabled.
	/// </summary>
	internal interface IColorCombinationDisplayParams
	{
		int DefaultNumberOfColors { get; }
		int LimitedNumberOfColors { get; }
		bool UseLimitedNumberOfColors { get; }
		bool IsEntryEnabled(ColorCombinationListEntry entry);
	}
}
