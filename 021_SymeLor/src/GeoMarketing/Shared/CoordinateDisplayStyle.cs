using System;

namespace SymeLor.GeoMarketing.Shared
{
	public enum CoordinateDisplayStyle
	{
		/// <summary>
		/// The numbers grow with precision, from 0 up to 2, and Decimal is 3.
		/// </summary>
		Degrees					= 0,
		DegreesMinutes			= 1,
		DegreesMinutesSeconds	= 2,
		Decimal					= 3
	}
}
