namespace SymeLor.GeoMarketing.QuickStart
{
    using Shared;
    using Api;

    /// <summary>
    /// Remembers the last choices of the location ranking task; each property reads and writes one
    /// QuickStartSettings field, with no checks on the value.
    /// </summary>
    internal class TaskLocationRankingSettings
    {
        public static string LastUsedLocationLayer
        {
            get { return QuickStartSettings._taskLocationRanking_LastUsedLocationLayer; }
            set { QuickStartSettings._taskLocationRanking_LastUsedLocationLayer = value; }
        }
        public static string LastUsedDataLayer
        {
            get { return QuickStartSettings._taskLocationRanking_LastUsedDataLayer; }
            set { QuickStartSettings._taskLocationRanking_LastUsedDataLayer = value; }
        }
        public static string LastUsedDataLayerColumn
        {
            get { return QuickStartSettings._taskLocationRanking_LastUsedDataLayerColumn; }
            set { QuickStartSettings._taskLocationRanking_LastUsedDataLayerColumn = value; }
        }
        /// <summary>
        /// Together with ZoneCalcMode, DistanceOrTime sets the zone size; the int is stored
        /// unvalidated, so zero or negative values pass through unchanged.
        /// </summary>
        public static IsochronCalcMode ZoneCalcMode
        {
            get { return QuickStartSettings._taskLocationRanking_ZoneCalcMode; }
            set { QuickStartSettings._taskLocationRanking_ZoneCalcMode = value; }
        }
        public static int DistanceOrTime
        {
            get { return QuickStartSettings._taskLocationRanking_DistanceOrTime; }
            set { QuickStartSettings._taskLocationRanking_DistanceOrTime = value; }
        }
        public static SpeedProfileType SpeedProfileType
        {
            get { return QuickStartSettings._taskLocationRanking_SpeedProfileType; }
            set { QuickStartSettings._taskLocationRanking_SpeedProfileType = value; }
        }
        /// <summary>
        /// Stored separately from SpeedProfileType; setting one never updates the other, so callers
        /// must keep the pair consistent.
        /// </summary>
        public static string SpeedProfileName
        {
            get { return QuickStartSettings._taskLocationRanking_SpeedProfileName; }
            set { QuickStartSettings._taskLocationRanking_SpeedProfileName = value; }
        }
        public static IsochronOverlapMode ZoneType
        {
            get { return QuickStartSettings._taskLocationRanking_ZoneType; }
            set { QuickStartSettings._taskLocationRanking_ZoneType = value; }
        }
        /// <summary>
        /// The array reference is shared with QuickStartSettings; editing its entries in place
        /// alters the saved list too.
        /// </summary>
        public static string[] RoutingProviderNames
        {
            get { return QuickStartSettings._taskLocationRanking_RoutingProviderNames;}
            set { QuickStartSettings._taskLocationRanking_RoutingProviderNames = value; }
        }
        public static int ZoneSmoothingFactor
        {
            get { return QuickStartSettings._taskLocationRanking_ZoneSmoothingFactor; }
            set { QuickStartSettings._taskLocationRanking_ZoneSmoothingFactor = value; }
        }
        public static bool MakeZonesCompact
        {
            get { return QuickStartSettings._taskLocationRanking_MakeZonesCompact; }
            set { QuickStartSettings._taskLocationRanking_MakeZonesCompact = value; }
        }
        /// <summary>
        /// The brush object itself is stored, so later changes to it are also what gets remembered.
        /// </summary>
        public static RgBrush ZoneBrush
        {
            get { return QuickStartSettings._taskLocationRanking_ZoneBrush; }
            set { QuickStartSettings._taskLocationRanking_ZoneBrush = value; }
        }
    }
}
