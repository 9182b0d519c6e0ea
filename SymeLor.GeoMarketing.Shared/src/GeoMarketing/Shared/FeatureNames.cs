/*
 * String constants naming product features, grouped as the editor and data features, renderers,
 * import and export formats, quick start tasks and a few data tools. Every value except Any spells
 * its own member name exactly. Each value is a separate literal, so renaming a member leaves its
 * string unchanged, and any stored or compared strings keep working only if the literal stays the
 * same.
 */
namespace SymeLor.GeoMarketing.Shared
{
    public static class FeatureNames
    {
        /// <summary>
        /// Lowercase, unlike every other value here, so a case-sensitive comparison with "Any" does
        /// not match it.
        /// </summary>
        public const string Any = "any";

        public const string District = "District";

        public const string Editor = "Editor";
        public const string Data = "Data";

        /// <summary>
        /// Names of the map renderers, one per rendering style.
        /// </summary>
        public const string CategoryRenderer = "CategoryRenderer";
        public const string PortfolioRenderer = "PortfolioRenderer";
        public const string ValueBasedRenderer = "ValueBasedRenderer";
        public const string SymbolCategoryRenderer = "SymbolCategoryRenderer";
        public const string SymbolPortfolioRenderer = "SymbolPortfolioRenderer";
        public const string DotDensityRenderer = "DotDensityRenderer";
        public const string GridRenderer = "GridRenderer";
        public const string PrismRenderer = "PrismRenderer";
        public const string ChartRenderer = "ChartRenderer";
        public const string AbcRenderer = "AbcRenderer";
        public const string LocationDistanceRenderer = "LocationDistanceRenderer";
        public const string RadialRenderer = "RadialRenderer";
        public const string StarRenderer = "StarRenderer";
        public const string RubiniRenderer = "RubiniRenderer";
        public const string PictogramRenderer = "PictogramRenderer";
        public const string Symbol3DPortfolioRenderer = "Symbol3DPortfolioRenderer";
        public const string DelaunayRenderer = "DelaunayRenderer";
        public const string FlowRenderer = "FlowRenderer";


        /// <summary>
        /// Import formats; Rx5Import and R5Import are different strings and name different
        /// features.
        /// </summary>
        public const string LayImport = "LayImport";
        public const string Rx5Import = "Rx5Import";
        public const string R5Import = "R5Import";
        public const string ShpImport = "ShpImport";
        public const string MidMifImport = "MidMifImport";
        public const string KMLImport = "KMLImport";
        public const string GPXImport = "GPXImport";

        /// <summary>
        /// Export formats; Huff is listed among them but carries no Export suffix.
        /// </summary>
        public const string LayExport = "LayExport";
        public const string Rx5Export = "Rx5Export";
        public const string ShpExport = "ShpExport";
        public const string MidMifExport = "MidMifExport";
        public const string KMLExport = "KMLExport";
        public const string Huff = "Huff";

        /// <summary>
        /// Analysis and data features that are not tied to one import or export format.
        /// </summary>
        public const string DistanceMatrix = "DistanceMatrix";
        public const string BackgroundData = "BackgroundData";

        /// <summary>
        /// Every quick start task shares the QuickStartTask_ prefix followed by the task name.
        /// </summary>
        public const string QuickStartTask_CreateDefaultMap = "QuickStartTask_CreateDefaultMap";
        public const string QuickStartTask_UpdateProjectLayer = "QuickStartTask_UpdateProjectLayer";
        public const string QuickStartTask_ShowPresentationWizard = "QuickStartTask_ShowPresentationWizard";
        public const string QuickStartTask_ShowDistrictWizard = "QuickStartTask_ShowDistrictWizard";
        public const string QuickStartTask_CalcGrowthOptions = "QuickStartTask_CalcGrowthOptions";
        public const string QuickStartTask_CompareDistricts = "QuickStartTask_CompareDistricts";
        public const string QuickStartTask_LocationRanking = "QuickStartTask_LocationRanking";
        public const string QuickStartTask_CompositionList = "QuickStartTask_CompositionList";
        
        public const string DataDistribution_Infrastructure = "DataDistribution_Infrastructure";
        public const string ConfigureDataGroups = "ConfigureDataGroups";
        public const string CSVExport = "CSVExport";
    }
}
