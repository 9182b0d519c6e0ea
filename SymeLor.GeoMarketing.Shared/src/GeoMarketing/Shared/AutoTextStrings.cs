/*
 * Bracketed placeholder tokens held as string constants, grouped into document properties, layout
 * creation and save times, path and names, and page and section counters.
 */
namespace SymeLor.GeoMarketing.Shared
{
	public static class AutoTextStrings
	{
		/// <summary>
		/// Each value is the constant's own name in square brackets; for example, Date is "[Date]".
		/// </summary>
		public const string Date						= "[Date]";
		public const string Time						= "[Time]";
		public const string Author						= "[Author]";
		public const string Company						= "[Company]";
		public const string Topic						= "[Topic]";

		public const string LayoutCreatedDate			= "[LayoutCreatedDate]";
		public const string LayoutCreatedTime			= "[LayoutCreatedTime]";
		public const string LayoutSavedTime				= "[LayoutSavedTime]";
		public const string LayoutSavedDate				= "[LayoutSavedDate]";

		public const string Path						= "[Path]";
		public const string LayoutName					= "[LayoutName]";
		public const string ProjectName					= "[ProjectName]";

		/// <summary>
		/// Page and section counters come as position and count pairs, for the section, for the
		/// whole layout, and for sections themselves.
		/// </summary>
		public const string PagePositionInSection		= "[PagePositionInSection]";
		public const string PageCountInSection			= "[PageCountInSection]";
		public const string PagePositionInLayout		= "[PagePositionInLayout]";
		public const string PageCountInLayout			= "[PageCountInLayout]";
		public const string SectionPosition				= "[SectionPosition]";
		public const string SectionCount				= "[SectionCount]";
	}
}
