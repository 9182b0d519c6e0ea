namespace SymeLor.GeoMarketing.Shared
{
	public enum ColumnDisplayMode
	{
		/// <summary>
		/// Numeric modes use 0–4 and bar modes start at 16, so the two groups do not overlap.
		/// </summary>
		NumAbsolute					= 0,
		NumPercentOfSum				= 1,
		NumDistanceFromAverage		= 2,
		NumPercentOfMaxValue		= 3,
		NumPercentFromAverage		= 4,
		BarAbsolute					= 16,
		BarDistanceFromAverage		= 17,
		BarLogarithmic				= 18
	}
}
