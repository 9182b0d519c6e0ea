/*
 * Keeps the location ranking task's last layer, zone, speed-profile and routing choices as static
 * properties over TaskSettings fields. Nothing is stored in this class, so all readers and writers
 * share the TaskSettings values, and a later write simply overwrites an earlier one. Related
 * values such as layer and column, or profile type and name, are separate fields that are never
 * synchronised here.
 */
namespace SymeLor.GeoMarketing.QuickStart
{
    using Shared;
    using Api;
    using Gui;

    /// <summary>
    /// Remembers the last choices of the location ranking task; each property reads and writes one
    /// TaskSettings field, with no checks on the value.
    /// </summary>
    internal class TaskLocationRankingSettings
    {
        public static string LastUsedLocationLayer
        {
            get { return TaskSettings._taskLocationRanking_LastUsedLocationLayer; }
            set { TaskSettings._taskLocationRanking_LastUsedLocationLayer = value; }
        }
        public static string LastUsedDataLayer
        {
            get { return TaskSettings._taskLocationRanking_LastUsedDataLayer; }
            set { TaskSettings._taskLocationRanking_LastUsedDataLayer = value; }
        }
        /// <summary>
        /// The column name is kept apart from the layer name, so storing a new data layer leaves
        /// the previously stored column in place.
        /// </summary>
        public static string LastUsedDataLayerColumn
        {
            get { return TaskSettings._taskLocationRanking_LastUsedDataLayerColumn; }
            set { TaskSettings._taskLocationRanking_LastUsedDataLayerColumn = value; }
        }
        public static IsochronCalcMode ZoneCalcMode
        {
            get { return TaskSettings._taskLocationRanking_ZoneCalcMode; }
            set { TaskSettings._taskLocationRanking_ZoneCalcMode = value; }
        }
        /// <summary>
        /// One int holds whichever quantity the caller stores; it is neither converted nor
        /// range-checked, so zero or negative values pass through unchanged.
        /// </summary>
        public static int DistanceOrTime
        {
            get { return TaskSettings._taskLocationRanking_DistanceOrTime; }
            set { TaskSettings._taskLocationRanking_DistanceOrTime = value; }
        }
        /// <summary>
        /// The property shares its type's name, which C# permits; setting it does not update
        /// SpeedProfileName, so the two can disagree.
        /// </summary>
        public static SpeedProfileType SpeedProfileType
        {
            get { return TaskSettings._taskLocationRanking_SpeedProfileType; }
            set { TaskSettings._taskLocationRanking_SpeedProfileType = value; }
        }
        public static string SpeedProfileName
        {
            get { return TaskSettings._taskLocationRanking_SpeedProfileName; }
            set { TaskSettings._taskLocationRanking_SpeedProfileName = value; }
        }
        public static IsochronOverlapMode ZoneType
        {
            get { return TaskSettings._taskLocationRanking_ZoneType; }
            set { TaskSettings._taskLocationRanking_ZoneType = value; }
        }
        /// <summary>
        /// The array reference is shared with TaskSettings; editing its entries in place
        /// alters the saved list too.
        /// </summary>
        public static string[] RoutingProviderNames
        {
            get { return TaskSettings._taskLocationRanking_RoutingProviderNames;}
            set { TaskSettings._taskLocationRanking_RoutingProviderNames = value; }
        }
        /// <summary>
        /// No range is enforced here; any int, including a negative one, is stored as given.
        /// </summary>
        public static int ZoneSmoothingFactor
        {
            get { return TaskSettings._taskLocationRanking_ZoneSmoothingFactor; }
            set { TaskSettings._taskLocationRanking_ZoneSmoothingFactor = value; }
        }
        public static bool MakeZonesCompact
        {
            get { return TaskSettings._taskLocationRanking_MakeZonesCompact; }
            set { TaskSettings._taskLocationRanking_MakeZonesCompact = value; }
        }
        /// <summary>
        /// Whether callers get a shared object or a copy depends on whether RgBrush is a class or a
        /// struct.
        /// </summary>
        public static RgBrush ZoneBrush
        {
            get { return TaskSettings._taskLocationRanking_ZoneBrush; }
            set { TaskSettings._taskLocationRanking_ZoneBrush = value; }
        }
    }
}
