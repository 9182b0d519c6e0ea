using System;

namespace SymeLor.GeoMarketing.Shared
{
	public enum ColumnType
	{
		/// <summary>
		/// The explicit numbers keep each member's value stable if the members are reordered.
		/// </summary>
		String			= 0,
		Integer			= 1,
		LongInteger		= 2,
		FloatingPoint	= 3,
		Decimal			= 4,
		DateTime		= 5,
		/// <summary>no valid type</summary>
		Invalid			= -1,
	}
}
