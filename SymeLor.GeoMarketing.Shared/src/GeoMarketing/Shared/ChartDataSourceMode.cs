namespace SymeLor.GeoMarketing.Shared
{
	/// <summary>
	/// Implicit values from 0. New members belong at the end to keep the existing numbers.
	/// </summary>
	public enum ChartDataSourceMode
	{
		All,
		Selection,
		Formula,
		Visibility,
		// Other versions' names of these values, which callers in this code use:
		VisibilityGroup = Visibility,
		MapSelection = Visibility,
		Objects
	}
}
