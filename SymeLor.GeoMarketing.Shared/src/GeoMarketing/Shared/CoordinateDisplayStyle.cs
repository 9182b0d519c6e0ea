using System;

namespace SymeLor.GeoMarketing.Shared
{
	public enum CoordinateDisplayStyle
	{
		// Other versions' names of these values, which callers in this code use:
		Degree = Degrees,
		/// <summary>
		/// The numbers grow with precision, from 0 up to 2, and Decimal is 3.
		/// </summary>
		Degrees					= 0,
		DegreesMinutes			= 1,
		DegreeMinutes = DegreesMinutes,
		DegreesMinutesSeconds	= 2,
		DegreeMinutesSeconds = DegreesMinutesSeconds,
		DMSFMS = DegreesMinutesSeconds,
		Decimal					= 3,
		DecimalDegrees = Decimal
	}
}
