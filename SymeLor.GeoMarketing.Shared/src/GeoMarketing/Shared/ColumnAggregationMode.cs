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
		// Other versions' names of these values, which callers in this code use:
		Regular = NoAggregation,
		Temporary = NoAggregation,
		Static = NoAggregation,
		New = NoAggregation,
		eDisabled = NoAggregation,
		NoAggregation	= 0,
		UseSpecial = NoAggregation,
		Exact = NoAggregation,
		Sum				= 1,
		Add = Sum,
		eEqualDistribution = Sum,
		Average			= 2,
		Avg = Average,
		Mean = Average,
		Minimum			= 3,
		Maximum			= 4,
		LinkCount = Count,
		Count			= 5,
		FirstValue		= 6,
		LinkFirstValue = FirstValue,
		ID = IDColumn,
		Key = IDColumn,
		Id = IDColumn,
		IDColumn		= 32,
		OwnerDefinedID = IDColumn,
		Owner = OwnerColumn,
		OwnerIndex = OwnerColumn,
		OwnerReference = OwnerColumn,
		eDivision = OwnerColumn,
		OwnerColumn		= 64,
		Member = OwnerColumn,
		SumPP = OwnerColumn,
		AggregateOwner = OwnerColumn,
        Formula			= 128,
        eExpression = Formula,
        AlternativeOwnerColumn = 256,
        AlternativeOwner = AlternativeOwnerColumn,
        MemberCount = AlternativeOwnerColumn,
        AltOwner = AlternativeOwnerColumn,
        AlternativeOwnerReference = AlternativeOwnerColumn,
        eDivisionWithFactor = AlternativeOwnerColumn,
        AggregateMemberOwner = AlternativeOwnerColumn,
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
