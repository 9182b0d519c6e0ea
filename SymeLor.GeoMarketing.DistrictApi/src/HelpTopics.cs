/*
 * Collects the help page file names, one string constant for each district dialog, wizard, report
 * or command that has a help topic.
 */
namespace SymeLor.GeoMarketing.DistrictApi
{
	internal class HelpTopics
	{
		/// <summary>
		/// Each value is a bare file name with the .htm extension and no folder, so any base path
		/// must be added by the code that opens the page.
		/// </summary>
		public const string BestLocationsDialog = @"BestLocationsDialog.htm";
		public const string GenerateDialog = @"GenerateDialog.htm";
		public const string GenerateWithLocationsDialog = @"GenerateWithLocationsDialog.htm";
		public const string GenerateWithRadiusDialog = @"GenerateWithRadiusDialog.htm";
		public const string OptimizeDialog = @"OptimizeDialog.htm";
		public const string SetOwnerNamesDialog = @"SetOwnerNamesDialog.htm";
		public const string SplitMergeDialog = @"SplitMergeDialog.htm";
		public const string SuggestionPreferencesDialog = @"SuggestionPreferencesDialog.htm";
		public const string SuggestionsOptionsDialog = @"SuggestionsOptionsDialog.htm";
		public const string SuggestionsValuesDialog = @"SuggestionsValuesDialog.htm";
		public const string DistrictWizard = @"DistrictWizard.htm";
		public const string DistrictReport = @"DistrictReport.htm";
		public const string StatisticsReport = @"StatisticsReport.htm";
		public const string Substitutes = @"Substitutes.htm";
        public const string RecalculateInfrastructures = @"RecalculateInfrastructures.htm";
        public const string ExpandHierarchy = @"ExpandHierarchy.htm";
        public const string GenerateWithMaximumValues = @"GenerateWithMaximumValues.htm";
	}
}
