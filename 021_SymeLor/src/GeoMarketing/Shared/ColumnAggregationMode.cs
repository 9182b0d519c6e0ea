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
        AlternativeOwnerColumn = 256,
		/// <summary>bitwise or of the values below (bitmap columns)</summary>
		BitmapOr		= 512,
		/// <summary>bitwise and of the values below (bitmap columns)</summary>
		BitmapAnd		= 1024,
		/// <summary>filter column: the most restrictive filter of the values below</summary>
		MostRestrictiveFilter = 2048,
		/// <summary>filter column: all filters of the values below</summary>
		AllFilters		= 4096,
		/// <summary>the column is not joined to a column below</summary>
		DontJoin		= 8192
	}
}
