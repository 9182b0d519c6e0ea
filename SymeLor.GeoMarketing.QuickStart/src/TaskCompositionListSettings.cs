/*
 * Holds the composition list task's last-used layers, Excel path and output and city-point flags,
 * forwarding each get and set to a static TaskSettings field. Since the values live on
 * TaskSettings, code that writes those fields directly is seen through these properties, and the
 * other way round.
 */
namespace SymeLor.GeoMarketing.QuickStart
{
	using Shared;
	using Api;
	using Gui;
	
    /// <summary>
    /// Remembers the last choices of the composition list task; every property maps one-to-one onto
    /// a TaskSettings field.
    /// </summary>
    internal class TaskCompositionListSettings
	{	
        public static string LastUsedZonesLayer
		{
            get { return TaskSettings._taskCompositionList_LastUsedZonesLayer; }
            set { TaskSettings._taskCompositionList_LastUsedZonesLayer = value; }
		}
        public static string LastUsedBaseLayer
		{
            get { return TaskSettings._taskCompositionList_LastUsedBaseLayer; }
            set { TaskSettings._taskCompositionList_LastUsedBaseLayer = value; }
		}
        /// <summary>
        /// Stored exactly as given; no check is made here that the path exists or is non-null.
        /// </summary>
        public static string LastUsedExcelPath
		{
            get { return TaskSettings._taskCompositionList_LastUsedExcelPath; }
            set { TaskSettings._taskCompositionList_LastUsedExcelPath = value; }
		}
        public static bool LastCreatedExcel
		{
            get { return TaskSettings._taskCompositionList_LastCreatedExcel; }
            set { TaskSettings._taskCompositionList_LastCreatedExcel = value; }
		}
        /// <summary>
        /// Kept separately from LastCreatedExcel, so both flags can be true at once, or both false.
        /// </summary>
        public static bool LastCreatedPdf
		{
            get { return TaskSettings._taskCompositionList_LastCreatedPdf; }
            set { TaskSettings._taskCompositionList_LastCreatedPdf = value; }
		}
        public static bool LastUsedCityPoints
		{
            get { return TaskSettings._taskCompositionList_LastUsedCityPoints; }
            set { TaskSettings._taskCompositionList_LastUsedCityPoints = value; }
		}
	}
}
