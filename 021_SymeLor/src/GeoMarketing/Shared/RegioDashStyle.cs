using System;
using System.Drawing.Drawing2D;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Dash style for lines in maps and layouts.
    /// </summary>
   [Serializable]
	public enum RegioDashStyle
	{
		/// <summary>Continuous line</summary>
		Solid			= 0,
		/// <summary>Dashed line</summary>
		Dash			= 1,
		/// <summary>Dotted line</summary>
		Dot				= 2,
		/// <summary>Dash-dot line</summary>
		DashDot			= 3,
		/// <summary>Dash-dot dot line</summary>
		DashDotDot		= 4,
		/// <summary>Wide dashes</summary>
		WideDash		= 5,
		/// <summary>Longer dashes</summary>
		LongDash		= 6,
        /// <summary>Wide dash dot</summary>
        WideDashDot		= 7,
		/// <summary>Wide dash long dot dot</summary>
		LongDashDotDot	= 8,
		/// <summary>Wide dash dot dot dot</summary>
		DashDotDotDot	= 9,
		/// <summary>Long dense dashed line</summary>
		LongDenseDash	= 10,
		/// <summary>Short wide dash line</summary>
		ShortWideDash	= 11,
		/// <summary>Wide Dot dashed line.</summary>
		WideDot			= 12
	}
}
