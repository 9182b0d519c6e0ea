namespace SymeLor.GeoMarketing.QuickStart
{
	using Shared;
	using Api;
	
	/// <summary>
	/// Static pass-throughs to fields on QuickStartSettings; nothing is cached here, so a read
	/// always sees the latest write from any caller.
	/// </summary>
	internal class TaskCalcGrowthOptionsSettings
	{
        public static string LastUsedLayer
		{
            get { return QuickStartSettings._taskCalcGrowthOptions_LastUsedLayer; }
            set { QuickStartSettings._taskCalcGrowthOptions_LastUsedLayer = value; }
		}
        public static string LastUsedRevenueColumn
		{
            get { return QuickStartSettings._taskCalcGrowthOptions_LastUsedRevenueColumn; }
            set { QuickStartSettings._taskCalcGrowthOptions_LastUsedRevenueColumn = value; }
		}
        public static string LastUsedPotentialColumn
        {
            get { return QuickStartSettings._taskCalcGrowthOptions_LastUsedPotentialColumn; }
            set { QuickStartSettings._taskCalcGrowthOptions_LastUsedPotentialColumn = value; }
        }
        public static double LastUsedGrowth
		{
            get { return QuickStartSettings._taskCalcGrowthOptions_LastUsedGrowth; }
            set { QuickStartSettings._taskCalcGrowthOptions_LastUsedGrowth = value; }
		}
        public static bool UseGrowth
        {
            get { return QuickStartSettings._taskCalcGrowthOptions_UseGrowth; }
            set { QuickStartSettings._taskCalcGrowthOptions_UseGrowth = value; }
        }
        /// <summary>
        /// The array is handed out and stored as is, so changing its elements changes the
        /// remembered colors without going through the setter.
        /// </summary>
        public static RgBrush[] RangeColors
        {
            get { return QuickStartSettings._taskCalcGrowthOptions_RangeColors; }
            set { QuickStartSettings._taskCalcGrowthOptions_RangeColors = value; }
        }
	}
}
