/*
 * Exposes the calculate-growth options as static properties that read and write matching static
 * fields on TaskSettings, so every caller shares one set of values. The class holds no state of
 * its own and does no validation, so null strings or any double pass straight through.
 */
namespace SymeLor.GeoMarketing.QuickStart
{
	using Shared;
	using Api;
	using Gui;
	
	/// <summary>
	/// Static pass-throughs to fields on TaskSettings; nothing is cached here, so a read
	/// always sees the latest write from any caller.
	/// </summary>
	internal class TaskCalcGrowthOptionsSettings
	{
        public static string LastUsedLayer
		{
            get { return TaskSettings._taskCalcGrowthOptions_LastUsedLayer; }
            set { TaskSettings._taskCalcGrowthOptions_LastUsedLayer = value; }
		}
        public static string LastUsedRevenueColumn
		{
            get { return TaskSettings._taskCalcGrowthOptions_LastUsedRevenueColumn; }
            set { TaskSettings._taskCalcGrowthOptions_LastUsedRevenueColumn = value; }
		}
        public static string LastUsedPotentialColumn
        {
            get { return TaskSettings._taskCalcGrowthOptions_LastUsedPotentialColumn; }
            set { TaskSettings._taskCalcGrowthOptions_LastUsedPotentialColumn = value; }
        }
        /// <summary>
        /// Stored independently of UseGrowth; writing a growth value does not switch UseGrowth on,
        /// and turning UseGrowth off leaves this value in place.
        /// </summary>
        public static double LastUsedGrowth
		{
            get { return TaskSettings._taskCalcGrowthOptions_LastUsedGrowth; }
            set { TaskSettings._taskCalcGrowthOptions_LastUsedGrowth = value; }
		}
        public static bool UseGrowth
        {
            get { return TaskSettings._taskCalcGrowthOptions_UseGrowth; }
            set { TaskSettings._taskCalcGrowthOptions_UseGrowth = value; }
        }
        /// <summary>
        /// Returns the stored array itself, so changing its entries changes what every later reader
        /// sees.
        /// </summary>
        public static RgBrush[] RangeColors
        {
            get { return TaskSettings._taskCalcGrowthOptions_RangeColors; }
            set { TaskSettings._taskCalcGrowthOptions_RangeColors = value; }
        }
	}
}
