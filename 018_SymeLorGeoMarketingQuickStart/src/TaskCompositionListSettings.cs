namespace SymeLor.GeoMarketing.QuickStart
{
	using Shared;
	using Api;
	
    /// <summary>
    /// Remembers the last choices of the composition list task; every property maps one-to-one onto
    /// a QuickStartSettings field.
    /// </summary>
    internal class TaskCompositionListSettings
	{	
        public static string LastUsedZonesLayer
		{
            get { return QuickStartSettings._taskCompositionList_LastUsedZonesLayer; }
            set { QuickStartSettings._taskCompositionList_LastUsedZonesLayer = value; }
		}
        public static string LastUsedBaseLayer
		{
            get { return QuickStartSettings._taskCompositionList_LastUsedBaseLayer; }
            set { QuickStartSettings._taskCompositionList_LastUsedBaseLayer = value; }
		}
        /// <summary>
        /// Stored as given, with no check that the path exists or is writable.
        /// </summary>
        public static string LastUsedExcelPath
		{
            get { return QuickStartSettings._taskCompositionList_LastUsedExcelPath; }
            set { QuickStartSettings._taskCompositionList_LastUsedExcelPath = value; }
		}
        /// <summary>
        /// LastCreatedExcel and LastCreatedPdf are independent flags; both, either or neither may
        /// be true.
        /// </summary>
        public static bool LastCreatedExcel
		{
            get { return QuickStartSettings._taskCompositionList_LastCreatedExcel; }
            set { QuickStartSettings._taskCompositionList_LastCreatedExcel = value; }
		}
        public static bool LastCreatedPdf
		{
            get { return QuickStartSettings._taskCompositionList_LastCreatedPdf; }
            set { QuickStartSettings._taskCompositionList_LastCreatedPdf = value; }
		}
        public static bool LastUsedCityPoints
		{
            get { return QuickStartSettings._taskCompositionList_LastUsedCityPoints; }
            set { QuickStartSettings._taskCompositionList_LastUsedCityPoints = value; }
		}
	}
}
