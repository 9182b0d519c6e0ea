namespace SymeLor.GeoMarketing.Gui {
    internal partial class GuiStrings {
        
        internal static string frmObjectLegendNoTargetLayersSelected {
            get {
                return ResourceManager.GetString("frmObjectLegendNoTargetLayersSelected", resourceCulture);
            }
        }
        
        internal static string frmOptions_ApplicationStartAction_NewUnsavedProjekt {
            get {
                return ResourceManager.GetString("frmOptions_ApplicationStartAction_NewUnsavedProjekt", resourceCulture);
            }
        }
        
        internal static string frmOptions_ApplicationStartAction_Nothing {
            get {
                return ResourceManager.GetString("frmOptions_ApplicationStartAction_Nothing", resourceCulture);
            }
        }
        
        internal static string frmOptions_ApplicationStartAction_OpenApplicationStartProject {
            get {
                return ResourceManager.GetString("frmOptions_ApplicationStartAction_OpenApplicationStartProject", resourceCulture);
            }
        }
        
        internal static string frmOptions_ApplicationStartAction_OpenLastUsedProject {
            get {
                return ResourceManager.GetString("frmOptions_ApplicationStartAction_OpenLastUsedProject", resourceCulture);
            }
        }
        
        internal static string frmOptions_ApplicationStartAction_ShowStartDialog {
            get {
                return ResourceManager.GetString("frmOptions_ApplicationStartAction_ShowStartDialog", resourceCulture);
            }
        }
        
        internal static string frmOptions_Category_AutoSave {
            get {
                return ResourceManager.GetString("frmOptions_Category_AutoSave", resourceCulture);
            }
        }
        
        internal static string frmOptions_Category_BackgroundProject {
            get {
                return ResourceManager.GetString("frmOptions_Category_BackgroundProject", resourceCulture);
            }
        }
        
        internal static string frmOptions_Category_Directories {
            get {
                return ResourceManager.GetString("frmOptions_Category_Directories", resourceCulture);
            }
        }
        
        internal static string frmOptions_Category_Districting {
            get {
                return ResourceManager.GetString("frmOptions_Category_Districting", resourceCulture);
            }
        }
        
        internal static string frmOptions_Category_General {
            get {
                return ResourceManager.GetString("frmOptions_Category_General", resourceCulture);
            }
        }
        
        internal static string frmOptions_Category_InfoTools {
            get {
                return ResourceManager.GetString("frmOptions_Category_InfoTools", resourceCulture);
            }
        }
        
        internal static string frmOptions_Category_Language {
            get {
                return ResourceManager.GetString("frmOptions_Category_Language", resourceCulture);
            }
        }
        
        internal static string frmOptions_Category_LayoutTemplates {
            get {
                return ResourceManager.GetString("frmOptions_Category_LayoutTemplates", resourceCulture);
            }
        }
        
        internal static string frmOptions_Category_Print {
            get {
                return ResourceManager.GetString("frmOptions_Category_Print", resourceCulture);
            }
        }
        
        internal static string frmOptions_Category_Start {
            get {
                return ResourceManager.GetString("frmOptions_Category_Start", resourceCulture);
            }
        }
        
        internal static string frmOptions_Category_Units {
            get {
                return ResourceManager.GetString("frmOptions_Category_Units", resourceCulture);
            }
        }
        
        internal static string frmOptions_CoordDisplayStyle_Decimal {
            get {
                return ResourceManager.GetString("frmOptions_CoordDisplayStyle_Decimal", resourceCulture);
            }
        }
        
        internal static string frmOptions_CoordDisplayStyle_Degrees {
            get {
                return ResourceManager.GetString("frmOptions_CoordDisplayStyle_Degrees", resourceCulture);
            }
        }
        
        internal static string frmOptions_CoordDisplayStyle_DegreesMinutes {
            get {
                return ResourceManager.GetString("frmOptions_CoordDisplayStyle_DegreesMinutes", resourceCulture);
            }
        }
        
        internal static string frmOptions_CoordDisplayStyle_DegreesMinutesSeconds {
            get {
                return ResourceManager.GetString("frmOptions_CoordDisplayStyle_DegreesMinutesSeconds", resourceCulture);
            }
        }
        
        internal static string frmOptions_DistanceDisplayUnits_Feet {
            get {
                return ResourceManager.GetString("frmOptions_DistanceDisplayUnits_Feet", resourceCulture);
            }
        }
        
        internal static string frmOptions_DistanceDisplayUnits_Kilometer {
            get {
                return ResourceManager.GetString("frmOptions_DistanceDisplayUnits_Kilometer", resourceCulture);
            }
        }
        
        internal static string frmOptions_DistanceDisplayUnits_Meter {
            get {
                return ResourceManager.GetString("frmOptions_DistanceDisplayUnits_Meter", resourceCulture);
            }
        }
        
        internal static string frmOptions_DistanceDisplayUnits_Miles {
            get {
                return ResourceManager.GetString("frmOptions_DistanceDisplayUnits_Miles", resourceCulture);
            }
        }
        
        internal static string frmOptions_DistanceDisplayUnits_Yards {
            get {
                return ResourceManager.GetString("frmOptions_DistanceDisplayUnits_Yards", resourceCulture);
            }
        }
        
        internal static string frmOptions_DrawCache_DirectDraw {
            get {
                return ResourceManager.GetString("frmOptions_DrawCache_DirectDraw", resourceCulture);
            }
        }
        
        internal static string frmOptions_DrawCache_OnlyWithBackground {
            get {
                return ResourceManager.GetString("frmOptions_DrawCache_OnlyWithBackground", resourceCulture);
            }
        }
        
        internal static string frmOptions_DrawCache_UseAlways {
            get {
                return ResourceManager.GetString("frmOptions_DrawCache_UseAlways", resourceCulture);
            }
        }
        
        internal static string frmOptions_NewProject_DefaultMap {
            get {
                return ResourceManager.GetString("frmOptions_NewProject_DefaultMap", resourceCulture);
            }
        }
        
        internal static string frmOptions_NewProject_EmptyProject {
            get {
                return ResourceManager.GetString("frmOptions_NewProject_EmptyProject", resourceCulture);
            }
        }
        
        internal static string frmOptions_NewProject_EmptyWorksheet {
            get {
                return ResourceManager.GetString("frmOptions_NewProject_EmptyWorksheet", resourceCulture);
            }
        }
        
        internal static string frmOptions_QuickInfoMode_AllLayers {
            get {
                return ResourceManager.GetString("frmOptions_QuickInfoMode_AllLayers", resourceCulture);
            }
        }
        
        internal static string frmOptions_QuickInfoMode_SelectedLayers {
            get {
                return ResourceManager.GetString("frmOptions_QuickInfoMode_SelectedLayers", resourceCulture);
            }
        }
        
        internal static string frmPluginLoadErrors_Description {
            get {
                return ResourceManager.GetString("frmPluginLoadErrors_Description", resourceCulture);
            }
        }
        
        internal static string frmPluginLoadErrors_ErrorText {
            get {
                return ResourceManager.GetString("frmPluginLoadErrors_ErrorText", resourceCulture);
            }
        }
        
        internal static string frmPluginLoadErrors_MethodName {
            get {
                return ResourceManager.GetString("frmPluginLoadErrors_MethodName", resourceCulture);
            }
        }
        
        internal static string frmProjectPropertiesParameter {
            get {
                return ResourceManager.GetString("frmProjectPropertiesParameter", resourceCulture);
            }
        }
        
        internal static string frmProjectPropertiesValue {
            get {
                return ResourceManager.GetString("frmProjectPropertiesValue", resourceCulture);
            }
        }
        
        internal static string frmPropertiesCaptionSizeInvalid {
            get {
                return ResourceManager.GetString("frmPropertiesCaptionSizeInvalid", resourceCulture);
            }
        }
        
        internal static string frmPropertiesSizeInvalid {
            get {
                return ResourceManager.GetString("frmPropertiesSizeInvalid", resourceCulture);
            }
        }
        
        internal static string frmResolveFormatChange_Label {
            get {
                return ResourceManager.GetString("frmResolveFormatChange_Label", resourceCulture);
            }
        }
        
        internal static string frmSelection_BrowserType_Add {
            get {
                return ResourceManager.GetString("frmSelection_BrowserType_Add", resourceCulture);
            }
        }
        
        internal static string frmSelection_BrowserType_Nothing {
            get {
                return ResourceManager.GetString("frmSelection_BrowserType_Nothing", resourceCulture);
            }
        }
        
        internal static string frmSelection_BrowserType_Replace {
            get {
                return ResourceManager.GetString("frmSelection_BrowserType_Replace", resourceCulture);
            }
        }
        
        internal static string frmSelectionAdvanced {
            get {
                return ResourceManager.GetString("frmSelectionAdvanced", resourceCulture);
            }
        }
        
        internal static string frmSelectionDefault {
            get {
                return ResourceManager.GetString("frmSelectionDefault", resourceCulture);
            }
        }
        
        internal static string frmSelectionEmpty {
            get {
                return ResourceManager.GetString("frmSelectionEmpty", resourceCulture);
            }
        }
        
        internal static string frmSelectionError {
            get {
                return ResourceManager.GetString("frmSelectionError", resourceCulture);
            }
        }
        
        internal static string frmSelectionError_Click {
            get {
                return ResourceManager.GetString("frmSelectionError_Click", resourceCulture);
            }
        }
        
        internal static string frmSelectionErrorCaption {
            get {
                return ResourceManager.GetString("frmSelectionErrorCaption", resourceCulture);
            }
        }
        
        internal static string frmSelectionOK {
            get {
                return ResourceManager.GetString("frmSelectionOK", resourceCulture);
            }
        }
        
        internal static string frmSelectionOKCaption {
            get {
                return ResourceManager.GetString("frmSelectionOKCaption", resourceCulture);
            }
        }
        
        internal static string frmSelectionTitle {
            get {
                return ResourceManager.GetString("frmSelectionTitle", resourceCulture);
            }
        }
        
        internal static string frmSelectMapCaption {
            get {
                return ResourceManager.GetString("frmSelectMapCaption", resourceCulture);
            }
        }
        
        internal static string frmSilverScreenBack {
            get {
                return ResourceManager.GetString("frmSilverScreenBack", resourceCulture);
            }
        }
        
        internal static string frmSilverScreenDefault {
            get {
                return ResourceManager.GetString("frmSilverScreenDefault", resourceCulture);
            }
        }
        
        internal static string frmStatisticsAverage {
            get {
                return ResourceManager.GetString("frmStatisticsAverage", resourceCulture);
            }
        }
        
        internal static string frmStatisticsColumnName {
            get {
                return ResourceManager.GetString("frmStatisticsColumnName", resourceCulture);
            }
        }
        
        internal static string frmStatisticsMaximum {
            get {
                return ResourceManager.GetString("frmStatisticsMaximum", resourceCulture);
            }
        }
        
        internal static string frmStatisticsMinimum {
            get {
                return ResourceManager.GetString("frmStatisticsMinimum", resourceCulture);
            }
        }
        
        internal static string frmStatisticsSum {
            get {
                return ResourceManager.GetString("frmStatisticsSum", resourceCulture);
            }
        }
        
        internal static string frmTaskUpdateProjectLayer_BackupFilenamePrefix {
            get {
                return ResourceManager.GetString("frmTaskUpdateProjectLayer_BackupFilenamePrefix", resourceCulture);
            }
        }
        
        internal static string FtpNewFolder {
            get {
                return ResourceManager.GetString("FtpNewFolder", resourceCulture);
            }
        }
        
        internal static string Fullscreen_Map {
            get {
                return ResourceManager.GetString("Fullscreen_Map", resourceCulture);
            }
        }
        
        internal static string Fullscreen_MapControlCaption {
            get {
                return ResourceManager.GetString("Fullscreen_MapControlCaption", resourceCulture);
            }
        }
        
        internal static string Fullscreen_MapSelectionTooltip {
            get {
                return ResourceManager.GetString("Fullscreen_MapSelectionTooltip", resourceCulture);
            }
        }
        
        internal static string Fullscreen_NoMaps {
            get {
                return ResourceManager.GetString("Fullscreen_NoMaps", resourceCulture);
            }
        }
        
        internal static string Fullscreen_PresentationControlCaption {
            get {
                return ResourceManager.GetString("Fullscreen_PresentationControlCaption", resourceCulture);
            }
        }
        
        internal static string Fullscreen_ToolbarText {
            get {
                return ResourceManager.GetString("Fullscreen_ToolbarText", resourceCulture);
            }
        }
        
        internal static string Fullscreen_Tooltip_AddBookmark {
            get {
                return ResourceManager.GetString("Fullscreen_Tooltip_AddBookmark", resourceCulture);
            }
        }
        
        internal static string Fullscreen_Tooltip_Close {
            get {
                return ResourceManager.GetString("Fullscreen_Tooltip_Close", resourceCulture);
            }
        }
        
        internal static string Fullscreen_Tooltip_Collapse {
            get {
                return ResourceManager.GetString("Fullscreen_Tooltip_Collapse", resourceCulture);
            }
        }
        
        internal static string Fullscreen_Tooltip_Expand {
            get {
                return ResourceManager.GetString("Fullscreen_Tooltip_Expand", resourceCulture);
            }
        }
        
        internal static string Fullscreen_Tooltip_LayoutsCombo {
            get {
                return ResourceManager.GetString("Fullscreen_Tooltip_LayoutsCombo", resourceCulture);
            }
        }
        
        internal static string Generate_BorderLayer {
            get {
                return ResourceManager.GetString("Generate_BorderLayer", resourceCulture);
            }
        }
        
        internal static string Generate_Compactness {
            get {
                return ResourceManager.GetString("Generate_Compactness", resourceCulture);
            }
        }
        
        internal static string Generate_GivenBorders {
            get {
                return ResourceManager.GetString("Generate_GivenBorders", resourceCulture);
            }
        }
        
        internal static string Generate_NoWeightCol {
            get {
                return ResourceManager.GetString("Generate_NoWeightCol", resourceCulture);
            }
        }
        
        internal static string Generate_Title {
            get {
                return ResourceManager.GetString("Generate_Title", resourceCulture);
            }
        }
        
        internal static string Generate_WeightCol {
            get {
                return ResourceManager.GetString("Generate_WeightCol", resourceCulture);
            }
        }
        
        internal static string GeneratorExecuteStepDescription {
            get {
                return ResourceManager.GetString("GeneratorExecuteStepDescription", resourceCulture);
            }
        }
        
        internal static string GeneratorExecuteStepTitle {
            get {
                return ResourceManager.GetString("GeneratorExecuteStepTitle", resourceCulture);
            }
        }
        
        internal static string Geocode {
            get {
                return ResourceManager.GetString("Geocode", resourceCulture);
            }
        }
        
        internal static string GeocodeAddress_AddressNotFound {
            get {
                return ResourceManager.GetString("GeocodeAddress_AddressNotFound", resourceCulture);
            }
        }
        
        internal static string GeocodeAddress_AllCountriesSlow {
            get {
                return ResourceManager.GetString("GeocodeAddress_AllCountriesSlow", resourceCulture);
            }
        }
        
        internal static string GeocodeAddress_DrawMap {
            get {
                return ResourceManager.GetString("GeocodeAddress_DrawMap", resourceCulture);
            }
        }
        
        internal static string GeocodeAddress_GeocoderNotFound {
            get {
                return ResourceManager.GetString("GeocodeAddress_GeocoderNotFound", resourceCulture);
            }
        }
        
        internal static string GeocodeAddress_InitializeMap {
            get {
                return ResourceManager.GetString("GeocodeAddress_InitializeMap", resourceCulture);
            }
        }
        
        internal static string GeocodeAddress_MapNotFound {
            get {
                return ResourceManager.GetString("GeocodeAddress_MapNotFound", resourceCulture);
            }
        }
        
        internal static string GeocodeAddress_NewLayer {
            get {
                return ResourceManager.GetString("GeocodeAddress_NewLayer", resourceCulture);
            }
        }
        
        internal static string GeocodeAddress_Preview {
            get {
                return ResourceManager.GetString("GeocodeAddress_Preview", resourceCulture);
            }
        }
        
        internal static string GeocodeAddress_Result {
            get {
                return ResourceManager.GetString("GeocodeAddress_Result", resourceCulture);
            }
        }
        
        internal static string GeocodeDoneCaption {
            get {
                return ResourceManager.GetString("GeocodeDoneCaption", resourceCulture);
            }
        }
        
        internal static string GeocodeMatchLayerNotFound {
            get {
                return ResourceManager.GetString("GeocodeMatchLayerNotFound", resourceCulture);
            }
        }
        
        internal static string GeocodeSettingsName {
            get {
                return ResourceManager.GetString("GeocodeSettingsName", resourceCulture);
            }
        }
        
        internal static string Geocoding {
            get {
                return ResourceManager.GetString("Geocoding", resourceCulture);
            }
        }
        
        internal static string GeofixedObject {
            get {
                return ResourceManager.GetString("GeofixedObject", resourceCulture);
            }
        }
        
        internal static string GeoPen {
            get {
                return ResourceManager.GetString("GeoPen", resourceCulture);
            }
        }
        
        internal static string GeoPoint {
            get {
                return ResourceManager.GetString("GeoPoint", resourceCulture);
            }
        }
        
        internal static string GeoPolygonColor {
            get {
                return ResourceManager.GetString("GeoPolygonColor", resourceCulture);
            }
        }
        
        internal static string GeoPolygonPen {
            get {
                return ResourceManager.GetString("GeoPolygonPen", resourceCulture);
            }
        }
        
        internal static string GeoStartLine {
            get {
                return ResourceManager.GetString("GeoStartLine", resourceCulture);
            }
        }
        
        internal static string GetBackupFilenameDialogCaption {
            get {
                return ResourceManager.GetString("GetBackupFilenameDialogCaption", resourceCulture);
            }
        }
        
        internal static string GetBooleanFormula {
            get {
                return ResourceManager.GetString("GetBooleanFormula", resourceCulture);
            }
        }
        
        internal static string GetNumericConstant {
            get {
                return ResourceManager.GetString("GetNumericConstant", resourceCulture);
            }
        }
        
        internal static string GetNumericFormula {
            get {
                return ResourceManager.GetString("GetNumericFormula", resourceCulture);
            }
        }
        
        internal static string GetTextConstant {
            get {
                return ResourceManager.GetString("GetTextConstant", resourceCulture);
            }
        }
        
        internal static string GetTextFormula {
            get {
                return ResourceManager.GetString("GetTextFormula", resourceCulture);
            }
        }
        
        internal static string SymeLorGeoMarketingHotline {
            get {
                return ResourceManager.GetString("SymeLorGeoMarketingHotline", resourceCulture);
            }
        }
        
        internal static string SymeLorGeoMarketingSupportPortal {
            get {
                return ResourceManager.GetString("SymeLorGeoMarketingSupportPortal", resourceCulture);
            }
        }
        
        internal static string SymeLorGeoMarketingSupportPortalRegister {
            get {
                return ResourceManager.GetString("SymeLorGeoMarketingSupportPortalRegister", resourceCulture);
            }
        }
        
        internal static string SymeLorGeoMarketingWebsite {
            get {
                return ResourceManager.GetString("SymeLorGeoMarketingWebsite", resourceCulture);
            }
        }
        
        internal static string SymeLorGeoMarketingWebsiteConsulting {
            get {
                return ResourceManager.GetString("SymeLorGeoMarketingWebsiteConsulting", resourceCulture);
            }
        }
        
        internal static string SymeLorGeoMarketingWebsiteFirstSteps {
            get {
                return ResourceManager.GetString("SymeLorGeoMarketingWebsiteFirstSteps", resourceCulture);
            }
        }
        
        internal static string SymeLorGeoMarketingWebsiteMaps {
            get {
                return ResourceManager.GetString("SymeLorGeoMarketingWebsiteMaps", resourceCulture);
            }
        }
        
        internal static string SymeLorGeoMarketingWebsiteMarketData {
            get {
                return ResourceManager.GetString("SymeLorGeoMarketingWebsiteMarketData", resourceCulture);
            }
        }
        
        internal static string SymeLorGeoMarketingWebsiteOverview {
            get {
                return ResourceManager.GetString("SymeLorGeoMarketingWebsiteOverview", resourceCulture);
            }
        }
        
        internal static string GifDescription {
            get {
                return ResourceManager.GetString("GifDescription", resourceCulture);
            }
        }
        
        internal static string GlobalChartType_Combined {
            get {
                return ResourceManager.GetString("GlobalChartType_Combined", resourceCulture);
            }
        }
        
        internal static string GlobalLabelControlOff {
            get {
                return ResourceManager.GetString("GlobalLabelControlOff", resourceCulture);
            }
        }
        
        internal static string GlobalLabelControlOn {
            get {
                return ResourceManager.GetString("GlobalLabelControlOn", resourceCulture);
            }
        }
        
        internal static string GotoResult {
            get {
                return ResourceManager.GetString("GotoResult", resourceCulture);
            }
        }
        
        internal static string GradientStyleBevelLinearFromLowerLeft {
            get {
                return ResourceManager.GetString("GradientStyleBevelLinearFromLowerLeft", resourceCulture);
            }
        }
        
        internal static string GradientStyleBevelLinearFromLowerRight {
            get {
                return ResourceManager.GetString("GradientStyleBevelLinearFromLowerRight", resourceCulture);
            }
        }
        
        internal static string GradientStyleBevelLinearFromUpperLeft {
            get {
                return ResourceManager.GetString("GradientStyleBevelLinearFromUpperLeft", resourceCulture);
            }
        }
        
        internal static string GradientStyleBevelLinearFromUpperRight {
            get {
                return ResourceManager.GetString("GradientStyleBevelLinearFromUpperRight", resourceCulture);
            }
        }
        
        internal static string GradientStyleBevelOut {
            get {
                return ResourceManager.GetString("GradientStyleBevelOut", resourceCulture);
            }
        }
        
        internal static string GradientStyleCircleOut {
            get {
                return ResourceManager.GetString("GradientStyleCircleOut", resourceCulture);
            }
        }
        
        internal static string GradientStyleLinear {
            get {
                return ResourceManager.GetString("GradientStyleLinear", resourceCulture);
            }
        }
        
        internal static string GradientStyleLinearOut {
            get {
                return ResourceManager.GetString("GradientStyleLinearOut", resourceCulture);
            }
        }
        
        internal static string GradientStyleRectangleOut {
            get {
                return ResourceManager.GetString("GradientStyleRectangleOut", resourceCulture);
            }
        }
        
        internal static string GridBuffer {
            get {
                return ResourceManager.GetString("GridBuffer", resourceCulture);
            }
        }
        
        internal static string GridCalcModeAddUpOverlapping {
            get {
                return ResourceManager.GetString("GridCalcModeAddUpOverlapping", resourceCulture);
            }
        }
        
        internal static string GridCalcModeCircleBuffer {
            get {
                return ResourceManager.GetString("GridCalcModeCircleBuffer", resourceCulture);
            }
        }
        
        internal static string GridCalcModeProportionalSumLine {
            get {
                return ResourceManager.GetString("GridCalcModeProportionalSumLine", resourceCulture);
            }
        }
        
        internal static string GridCalcModeProportionalSumPoint {
            get {
                return ResourceManager.GetString("GridCalcModeProportionalSumPoint", resourceCulture);
            }
        }
        
        internal static string GridCalcModeProportionalSumPolygon {
            get {
                return ResourceManager.GetString("GridCalcModeProportionalSumPolygon", resourceCulture);
            }
        }
        
        internal static string GridCalcModeSpline {
            get {
                return ResourceManager.GetString("GridCalcModeSpline", resourceCulture);
            }
        }
        
        internal static string GridCalcModeValueAtCenter {
            get {
                return ResourceManager.GetString("GridCalcModeValueAtCenter", resourceCulture);
            }
        }
        
        internal static string GridErrorLayerNameInvalid {
            get {
                return ResourceManager.GetString("GridErrorLayerNameInvalid", resourceCulture);
            }
        }
        
        internal static string GridErrorNoProvider {
            get {
                return ResourceManager.GetString("GridErrorNoProvider", resourceCulture);
            }
        }
        
        internal static string GridErrorTooLarge {
            get {
                return ResourceManager.GetString("GridErrorTooLarge", resourceCulture);
            }
        }
        
        internal static string GridErrorUndefined {
            get {
                return ResourceManager.GetString("GridErrorUndefined", resourceCulture);
            }
        }
        
        internal static string GridErrorWidthInvalid {
            get {
                return ResourceManager.GetString("GridErrorWidthInvalid", resourceCulture);
            }
        }
        
        internal static string GridNoObjects {
            get {
                return ResourceManager.GetString("GridNoObjects", resourceCulture);
            }
        }
        
        internal static string GridRadius {
            get {
                return ResourceManager.GetString("GridRadius", resourceCulture);
            }
        }
        
        internal static string GridSize {
            get {
                return ResourceManager.GetString("GridSize", resourceCulture);
            }
        }
        
        internal static string GridUndefinedError {
            get {
                return ResourceManager.GetString("GridUndefinedError", resourceCulture);
            }
        }
        
        internal static string GridUnitDegree {
            get {
                return ResourceManager.GetString("GridUnitDegree", resourceCulture);
            }
        }
        
        internal static string GridUnitMeter {
            get {
                return ResourceManager.GetString("GridUnitMeter", resourceCulture);
            }
        }
        
        internal static string GroupElement {
            get {
                return ResourceManager.GetString("GroupElement", resourceCulture);
            }
        }
        
        internal static string GroupNameOthers {
            get {
                return ResourceManager.GetString("GroupNameOthers", resourceCulture);
            }
        }
        
        internal static string GroupOnMasterPage {
            get {
                return ResourceManager.GetString("GroupOnMasterPage", resourceCulture);
            }
        }
        
        internal static string GroupOnPage {
            get {
                return ResourceManager.GetString("GroupOnPage", resourceCulture);
            }
        }
        
        internal static string GuiManagerLayoutGeneratorFoundNoLayers {
            get {
                return ResourceManager.GetString("GuiManagerLayoutGeneratorFoundNoLayers", resourceCulture);
            }
        }
        
        internal static string HalfPie2D {
            get {
                return ResourceManager.GetString("HalfPie2D", resourceCulture);
            }
        }
        
        internal static string HalfPieLying {
            get {
                return ResourceManager.GetString("HalfPieLying", resourceCulture);
            }
        }
        
        internal static string HalfPieStanding {
            get {
                return ResourceManager.GetString("HalfPieStanding", resourceCulture);
            }
        }
        
        internal static string HalfRing2D {
            get {
                return ResourceManager.GetString("HalfRing2D", resourceCulture);
            }
        }
        
        internal static string HalfRingLying {
            get {
                return ResourceManager.GetString("HalfRingLying", resourceCulture);
            }
        }
        
        internal static string HalfRingStanding {
            get {
                return ResourceManager.GetString("HalfRingStanding", resourceCulture);
            }
        }
        
        internal static string HalfSegments2D {
            get {
                return ResourceManager.GetString("HalfSegments2D", resourceCulture);
            }
        }
        
        internal static string HalfSegmentsLying {
            get {
                return ResourceManager.GetString("HalfSegmentsLying", resourceCulture);
            }
        }
        
        internal static string HalfSegmentsStanding {
            get {
                return ResourceManager.GetString("HalfSegmentsStanding", resourceCulture);
            }
        }
        
        internal static string HelpUrlRegister {
            get {
                return ResourceManager.GetString("HelpUrlRegister", resourceCulture);
            }
        }
        
        internal static string HistogramObjectCount {
            get {
                return ResourceManager.GetString("HistogramObjectCount", resourceCulture);
            }
        }
        
        internal static string HtmlBitmapAndFolderStepDescription {
            get {
                return ResourceManager.GetString("HtmlBitmapAndFolderStepDescription", resourceCulture);
            }
        }
        
        internal static string HtmlBitmapAndFolderStepTitle {
            get {
                return ResourceManager.GetString("HtmlBitmapAndFolderStepTitle", resourceCulture);
            }
        }
        
        internal static string HtmlClickActionsStepDescription {
            get {
                return ResourceManager.GetString("HtmlClickActionsStepDescription", resourceCulture);
            }
        }
        
        internal static string HtmlClickActionsStepTitle {
            get {
                return ResourceManager.GetString("HtmlClickActionsStepTitle", resourceCulture);
            }
        }
        
        internal static string Huff_AddressNotFound {
            get {
                return ResourceManager.GetString("Huff_AddressNotFound", resourceCulture);
            }
        }
        
        internal static string Huff_AllLocations {
            get {
                return ResourceManager.GetString("Huff_AllLocations", resourceCulture);
            }
        }
        
        internal static string Huff_AllLocationsRepresentation {
            get {
                return ResourceManager.GetString("Huff_AllLocationsRepresentation", resourceCulture);
            }
        }
        
        internal static string Huff_AsIsState {
            get {
                return ResourceManager.GetString("Huff_AsIsState", resourceCulture);
            }
        }
        
        internal static string Huff_Attraction {
            get {
                return ResourceManager.GetString("Huff_Attraction", resourceCulture);
            }
        }
        
        internal static string Huff_AttractionColumn {
            get {
                return ResourceManager.GetString("Huff_AttractionColumn", resourceCulture);
            }
        }
        
        internal static string Huff_AttractionColumnLabel {
            get {
                return ResourceManager.GetString("Huff_AttractionColumnLabel", resourceCulture);
            }
        }
        
        internal static string Huff_AttractionToolTip {
            get {
                return ResourceManager.GetString("Huff_AttractionToolTip", resourceCulture);
            }
        }
        
        internal static string Huff_ButtonText_Add {
            get {
                return ResourceManager.GetString("Huff_ButtonText_Add", resourceCulture);
            }
        }
        
        internal static string Huff_ButtonText_Relocate {
            get {
                return ResourceManager.GetString("Huff_ButtonText_Relocate", resourceCulture);
            }
        }
        
        internal static string Huff_ChooseAddress {
            get {
                return ResourceManager.GetString("Huff_ChooseAddress", resourceCulture);
            }
        }
        
        internal static string Huff_ChooseColorProfile {
            get {
                return ResourceManager.GetString("Huff_ChooseColorProfile", resourceCulture);
            }
        }
        
        internal static string Huff_ChooseColors {
            get {
                return ResourceManager.GetString("Huff_ChooseColors", resourceCulture);
            }
        }
        
        internal static string Huff_ChooseDistributionMode2_StepDescription {
            get {
                return ResourceManager.GetString("Huff_ChooseDistributionMode2_StepDescription", resourceCulture);
            }
        }
        
        internal static string Huff_ChooseDistributionMode2_StepTitle {
            get {
                return ResourceManager.GetString("Huff_ChooseDistributionMode2_StepTitle", resourceCulture);
            }
        }
        
        internal static string Huff_ChooseFunction2_StepDescription {
            get {
                return ResourceManager.GetString("Huff_ChooseFunction2_StepDescription", resourceCulture);
            }
        }
        
        internal static string Huff_ChooseFunction2_StepTitle {
            get {
                return ResourceManager.GetString("Huff_ChooseFunction2_StepTitle", resourceCulture);
            }
        }
        
        internal static string Huff_ChooseLayers2_StepDescription_FixMarketShare {
            get {
                return ResourceManager.GetString("Huff_ChooseLayers2_StepDescription_FixMarketShare", resourceCulture);
            }
        }
        
        internal static string Huff_ChooseLayers2_StepDescription_Huff {
            get {
                return ResourceManager.GetString("Huff_ChooseLayers2_StepDescription_Huff", resourceCulture);
            }
        }
        
        internal static string Huff_ChooseLayers2_StepTitle {
            get {
                return ResourceManager.GetString("Huff_ChooseLayers2_StepTitle", resourceCulture);
            }
        }
        
        internal static string Huff_ChooseLocation {
            get {
                return ResourceManager.GetString("Huff_ChooseLocation", resourceCulture);
            }
        }
        
        internal static string Huff_ChooseOneLocation {
            get {
                return ResourceManager.GetString("Huff_ChooseOneLocation", resourceCulture);
            }
        }
        
        internal static string Huff_ChoosePotential_StepDescription {
            get {
                return ResourceManager.GetString("Huff_ChoosePotential_StepDescription", resourceCulture);
            }
        }
        
        internal static string Huff_ChoosePotential_StepTitle {
            get {
                return ResourceManager.GetString("Huff_ChoosePotential_StepTitle", resourceCulture);
            }
        }
        
        internal static string Huff_ChooseRepresentation_StepDescription {
            get {
                return ResourceManager.GetString("Huff_ChooseRepresentation_StepDescription", resourceCulture);
            }
        }
        
        internal static string Huff_ChooseRepresentation_StepTitle {
            get {
                return ResourceManager.GetString("Huff_ChooseRepresentation_StepTitle", resourceCulture);
            }
        }
        
        internal static string Huff_ChooseRoutingModus_StepDescription {
            get {
                return ResourceManager.GetString("Huff_ChooseRoutingModus_StepDescription", resourceCulture);
            }
        }
    }
}
