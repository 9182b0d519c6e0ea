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
		WideDot			= 12,
		/// <summary>The last style that GDI+ draws by itself, under the same number; the styles
		/// after it are drawn with their own dash pattern.</summary>
		CustomDash		= DashDotDot,
		/// <summary>No line: the part is not drawn.</summary>
		Blank			= 13,
		NoLine			= Blank,
		ShortDash		= 14,
		DenseDash		= 15,
		SparseDash		= 16,
		LongDashDot		= 17,
		ShortDashDotDot	= 18,
		DenseDot		= 19,
		Dash4_1			= 20,
		Dash6_1			= 21,
		Dash12_1		= 22,
		Dash12_2		= 23,
		DashLargeGap	= 24,
		DashDotSmall	= 25,
		DashDotDotSmall	= 26,
		DashDotDotMedium = 27,
		Fine			= 28,
		Small			= 29,
		Medium			= 30,
		Large			= 31,
		Beeline			= 32,
		Small_Fine_Placeholder = 33,
		Medium_Fine_Placeholder = 34,
		DashDot_Fine_Placeholder = 35,
		Beeline_Fine_Placeholder = 36
	}
}
