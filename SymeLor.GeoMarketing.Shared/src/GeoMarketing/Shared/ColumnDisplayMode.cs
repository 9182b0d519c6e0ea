/*
 * Display modes for column values: numeric modes 0 to 4 and bar modes 16 to 18, plus many further
 * names, each equal to one of these values.
 */
namespace SymeLor.GeoMarketing.Shared
{
	public enum ColumnDisplayMode
	{
		// Other versions' names of these values, which callers in this code use:
		Unchanged = NumAbsolute,
		NotZero = NumAbsolute,
		Minimum = NumAbsolute,
		Medium = NumAbsolute,
		UnchangedOrReading = NumAbsolute,
		Absolute = NumAbsolute,
		AsIs = NumAbsolute,
		/// <summary>
		/// Because names share values, a switch can hold only one case label per value, and
		/// ToString on a shared value may return any of its names.
		/// </summary>
		NumAbsolute					= 0,
		eRegular = NumAbsolute,
		FormattedString = NumAbsolute,
		PercentOfSum = NumPercentOfSum,
		NumPercentOfSum				= 1,
		Plain = NumPercentOfSum,
		GeometricObject = NumPercentOfSum,
		Quota = NumPercentOfSum,
		DistanceFromAverageAbsolute = NumDistanceFromAverage,
		NumDistanceFromAverage		= 2,
		RelDiff = NumDistanceFromAverage,
		PercentOfMax = NumPercentOfMaxValue,
		Percent = NumPercentOfMaxValue,
		NumPercentOfMaxValue		= 3,
		Normal = NumPercentOfMaxValue,
		Index = NumPercentOfMaxValue,
		DistanceFromAveragePercent = NumPercentFromAverage,
		NumPercentFromAverage		= 4,
		PercentMinusUnity = NumPercentFromAverage,
		SupplementaryValue1 = NumPercentFromAverage,
		PercRelDiff = NumPercentFromAverage,
		/// <summary>
		/// Bar modes start at 16, so they never collide with the numeric modes 0 to 4.
		/// </summary>
		BarAbsolute					= 16,
		LogAbsolute = BarAbsolute,
		BarDistanceFromAverage		= 17,
		BarLogarithmic				= 18,
		SickleValue = BarLogarithmic
	}
}
