/*
 * Defines a set of string keys, each set to exactly the text of its own identifier, so callers can
 * use a checked name in place of repeating the literal.
 */
namespace SymeLor.GeoMarketing.DistrictApi {
    /// <summary>
    /// With no access modifier the class is internal to its assembly. Because the members are
    /// const, their values are copied into the calling code at compile time, so editing one means
    /// rebuilding every assembly that uses it.
    /// </summary>
    class ToolKey {
        public const string District = "District";
        public const string DistrictSuggestions = "DistrictSuggestions";
        public const string DistrictGenerate = "DistrictGenerate";
        public const string DistrictGenerateWithLocations = "DistrictGenerateWithLocations";
        public const string DistrictOptimize = "DistrictOptimize";
        public const string DistrictSplitMerge = "DistrictSplitMerge";
        public const string DistrictGenerateRadius = "DistrictGenerateRadius";
        public const string DistrictRegionReport = "DistrictRegionReport";
        public const string DistrictBestLocations = "DistrictBestLocations";
        public const string DistrictSetOwnerNames = "DistrictSetOwnerNames";
        public const string DistrictGenerateWizard = "DistrictGenerateWizard";
        public const string DistrictStatisticReport = "DistrictStatisticReport";
        public const string DistrictSubstitutes = "DistrictSubstitutes";
        public const string DistrictRecalcInfrastructure = "DistrictRecalcInfrastructure";
        public const string DistrictGenerateMaxValue = "DistrictGenerateMaxValue";
        public const string DistrictInsertOwnerLayer = "DistrictInsertOwnerLayer";

        /// <summary>
        /// The lock-related keys are set apart by a blank line. Like the district keys above, each
        /// value is distinct within the class.
        /// </summary>
        public const string DistrictLock = "DistrictLock";
        public const string DistrictUnlock = "DistrictUnlock";
        public const string DistrictUnlockAll = "DistrictUnlockAll";
        public const string DistrictLockMenu = "DistrictLockMenu";
    }
}
