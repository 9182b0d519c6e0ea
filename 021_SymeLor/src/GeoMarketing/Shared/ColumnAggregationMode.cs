#region Using Directives


#endregion

namespace SymeLor.GeoMarketing.Shared
{
	/// <summary>
	/// Values 0–6 are plain modes. From IDColumn on, the values are distinct powers of two above
	/// that range.
	/// </summary>
	public enum ColumnAggregationMode
	{
		NoAggregation	= 0,
		Sum				= 1,
		Average			= 2,
		Minimum			= 3,
		Maximum			= 4,
		Count			= 5,
		FirstValue		= 6,
		IDColumn		= 32,
		OwnerColumn		= 64,
        Formula			= 128,
        AlternativeOwnerColumn = 256
	}
}
