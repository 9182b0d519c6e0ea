namespace SymeLor.GeoMarketing.Gui {
    internal partial class GuiStrings {
        
        internal static string LayoutsToCreateFormat {
            get {
                return ResourceManager.GetString("LayoutsToCreateFormat", resourceCulture);
            }
        }
        
        internal static string LayoutsToCreateName {
            get {
                return ResourceManager.GetString("LayoutsToCreateName", resourceCulture);
            }
        }
        
        internal static string LayoutsToCreateScale {
            get {
                return ResourceManager.GetString("LayoutsToCreateScale", resourceCulture);
            }
        }
        
        internal static string LayoutsToCreateStepDescription {
            get {
                return ResourceManager.GetString("LayoutsToCreateStepDescription", resourceCulture);
            }
        }
        
        internal static string LayoutsToCreateStepTitle {
            get {
                return ResourceManager.GetString("LayoutsToCreateStepTitle", resourceCulture);
            }
        }
        
        internal static string LayoutsToCreateTemplate {
            get {
                return ResourceManager.GetString("LayoutsToCreateTemplate", resourceCulture);
            }
        }
        
        internal static string LayoutTableContentControl_All {
            get {
                return ResourceManager.GetString("LayoutTableContentControl_All", resourceCulture);
            }
        }
        
        internal static string LayoutTableContentControl_FilteredByFormula {
            get {
                return ResourceManager.GetString("LayoutTableContentControl_FilteredByFormula", resourceCulture);
            }
        }
        
        internal static string LayoutTableContentControl_SelectedInLayer {
            get {
                return ResourceManager.GetString("LayoutTableContentControl_SelectedInLayer", resourceCulture);
            }
        }
        
        internal static string LayoutTableContentControl_SelectedInTable {
            get {
                return ResourceManager.GetString("LayoutTableContentControl_SelectedInTable", resourceCulture);
            }
        }
        
        internal static string LayoutTableContentControl_StaticData {
            get {
                return ResourceManager.GetString("LayoutTableContentControl_StaticData", resourceCulture);
            }
        }
        
        internal static string LayoutTableContentControl_VisibleInMap {
            get {
                return ResourceManager.GetString("LayoutTableContentControl_VisibleInMap", resourceCulture);
            }
        }
        
        internal static string Legend {
            get {
                return ResourceManager.GetString("Legend", resourceCulture);
            }
        }
        
        internal static string LegendControl_SortCaptions {
            get {
                return ResourceManager.GetString("LegendControl_SortCaptions", resourceCulture);
            }
        }
        
        internal static string LegendControl_SortFrequencies {
            get {
                return ResourceManager.GetString("LegendControl_SortFrequencies", resourceCulture);
            }
        }
        
        internal static string LegendFontDefault {
            get {
                return ResourceManager.GetString("LegendFontDefault", resourceCulture);
            }
        }
        
        internal static string LegendFontHeading1 {
            get {
                return ResourceManager.GetString("LegendFontHeading1", resourceCulture);
            }
        }
        
        internal static string LegendFontHeading2 {
            get {
                return ResourceManager.GetString("LegendFontHeading2", resourceCulture);
            }
        }
        
        internal static string LegendFontHeading3 {
            get {
                return ResourceManager.GetString("LegendFontHeading3", resourceCulture);
            }
        }
        
        internal static string LegendFontIndividual {
            get {
                return ResourceManager.GetString("LegendFontIndividual", resourceCulture);
            }
        }
        
        internal static string LegendText {
            get {
                return ResourceManager.GetString("LegendText", resourceCulture);
            }
        }
        
        internal static string LessThanTwoLayersFound {
            get {
                return ResourceManager.GetString("LessThanTwoLayersFound", resourceCulture);
            }
        }
        
        internal static string LicenseFileName {
            get {
                return ResourceManager.GetString("LicenseFileName", resourceCulture);
            }
        }
        
        internal static string LicenseInvalid {
            get {
                return ResourceManager.GetString("LicenseInvalid", resourceCulture);
            }
        }
        
        internal static string LicenseValidUntil {
            get {
                return ResourceManager.GetString("LicenseValidUntil", resourceCulture);
            }
        }
        
        internal static string Line {
            get {
                return ResourceManager.GetString("Line", resourceCulture);
            }
        }
        
        internal static string Linear {
            get {
                return ResourceManager.GetString("Linear", resourceCulture);
            }
        }
        
        internal static string LineChartPen {
            get {
                return ResourceManager.GetString("LineChartPen", resourceCulture);
            }
        }
        
        internal static string LineTooLong {
            get {
                return ResourceManager.GetString("LineTooLong", resourceCulture);
            }
        }
        
        internal static string LineWithArea {
            get {
                return ResourceManager.GetString("LineWithArea", resourceCulture);
            }
        }
        
        internal static string LinkColumnCountFormula {
            get {
                return ResourceManager.GetString("LinkColumnCountFormula", resourceCulture);
            }
        }
        
        internal static string LinkColumnFilterFormula {
            get {
                return ResourceManager.GetString("LinkColumnFilterFormula", resourceCulture);
            }
        }
        
        internal static string LinkDialogCaption {
            get {
                return ResourceManager.GetString("LinkDialogCaption", resourceCulture);
            }
        }
        
        internal static string LinkFilter {
            get {
                return ResourceManager.GetString("LinkFilter", resourceCulture);
            }
        }
        
        internal static string LinkTypeColumns {
            get {
                return ResourceManager.GetString("LinkTypeColumns", resourceCulture);
            }
        }
        
        internal static string LinkTypeColumnValues {
            get {
                return ResourceManager.GetString("LinkTypeColumnValues", resourceCulture);
            }
        }
        
        internal static string LinkTypeCustom {
            get {
                return ResourceManager.GetString("LinkTypeCustom", resourceCulture);
            }
        }
        
        internal static string LinkTypeGeoPosition {
            get {
                return ResourceManager.GetString("LinkTypeGeoPosition", resourceCulture);
            }
        }
        
        internal static string LinkTypeHierarchy {
            get {
                return ResourceManager.GetString("LinkTypeHierarchy", resourceCulture);
            }
        }
        
        internal static string LinkTypeInferred {
            get {
                return ResourceManager.GetString("LinkTypeInferred", resourceCulture);
            }
        }
        
        internal static string LinkTypeNearestPoint {
            get {
                return ResourceManager.GetString("LinkTypeNearestPoint", resourceCulture);
            }
        }
        
        internal static string LoadedDLLs {
            get {
                return ResourceManager.GetString("LoadedDLLs", resourceCulture);
            }
        }
        
        internal static string LoadFromStandard {
            get {
                return ResourceManager.GetString("LoadFromStandard", resourceCulture);
            }
        }
        
        internal static string LoadFromStandardText {
            get {
                return ResourceManager.GetString("LoadFromStandardText", resourceCulture);
            }
        }
        
        internal static string LoadRangesDialogTitle {
            get {
                return ResourceManager.GetString("LoadRangesDialogTitle", resourceCulture);
            }
        }
        
        internal static string LoadSaveDefaultSettingsAttributeBehaviour {
            get {
                return ResourceManager.GetString("LoadSaveDefaultSettingsAttributeBehaviour", resourceCulture);
            }
        }
        
        internal static string LoadSaveDefaultSettingsBrushes {
            get {
                return ResourceManager.GetString("LoadSaveDefaultSettingsBrushes", resourceCulture);
            }
        }
        
        internal static string LoadSaveDefaultSettingsFonts {
            get {
                return ResourceManager.GetString("LoadSaveDefaultSettingsFonts", resourceCulture);
            }
        }
        
        internal static string LoadSaveDefaultSettingsLabelPosition {
            get {
                return ResourceManager.GetString("LoadSaveDefaultSettingsLabelPosition", resourceCulture);
            }
        }
        
        internal static string LoadSaveDefaultSettingsLabelVisibility {
            get {
                return ResourceManager.GetString("LoadSaveDefaultSettingsLabelVisibility", resourceCulture);
            }
        }
        
        internal static string LoadSaveDefaultSettingsObjectVisibility {
            get {
                return ResourceManager.GetString("LoadSaveDefaultSettingsObjectVisibility", resourceCulture);
            }
        }
        
        internal static string LoadSaveDefaultSettingsPens {
            get {
                return ResourceManager.GetString("LoadSaveDefaultSettingsPens", resourceCulture);
            }
        }
        
        internal static string LoadSaveDefaultSettingsProjection {
            get {
                return ResourceManager.GetString("LoadSaveDefaultSettingsProjection", resourceCulture);
            }
        }
        
        internal static string LoadSaveDefaultSettingsQuickinfo {
            get {
                return ResourceManager.GetString("LoadSaveDefaultSettingsQuickinfo", resourceCulture);
            }
        }
        
        internal static string LoadSaveDefaultSettingsShadow {
            get {
                return ResourceManager.GetString("LoadSaveDefaultSettingsShadow", resourceCulture);
            }
        }
        
        internal static string LoadSaveDefaultSettingsSymbolPoints {
            get {
                return ResourceManager.GetString("LoadSaveDefaultSettingsSymbolPoints", resourceCulture);
            }
        }
        
        internal static string LoadSaveDefaultSettingsSymbols {
            get {
                return ResourceManager.GetString("LoadSaveDefaultSettingsSymbols", resourceCulture);
            }
        }
        
        internal static string LoadSaveDefaultSettingsVisibilityRanges {
            get {
                return ResourceManager.GetString("LoadSaveDefaultSettingsVisibilityRanges", resourceCulture);
            }
        }
        
        internal static string LocationAllocationAllBaseObjectsAreCandidates {
            get {
                return ResourceManager.GetString("LocationAllocationAllBaseObjectsAreCandidates", resourceCulture);
            }
        }
        
        internal static string LocationAllocationAskNewOwner {
            get {
                return ResourceManager.GetString("LocationAllocationAskNewOwner", resourceCulture);
            }
        }
        
        internal static string LocationAllocationLocationLayerName {
            get {
                return ResourceManager.GetString("LocationAllocationLocationLayerName", resourceCulture);
            }
        }
        
        internal static string LocationAllocationMaxCoverage {
            get {
                return ResourceManager.GetString("LocationAllocationMaxCoverage", resourceCulture);
            }
        }
        
        internal static string LocationAllocationMinImpedance {
            get {
                return ResourceManager.GetString("LocationAllocationMinImpedance", resourceCulture);
            }
        }
        
        internal static string LocationAllocationNoBaseLayerAvailable {
            get {
                return ResourceManager.GetString("LocationAllocationNoBaseLayerAvailable", resourceCulture);
            }
        }
        
        internal static string LocationAllocationNoFixedLocations {
            get {
                return ResourceManager.GetString("LocationAllocationNoFixedLocations", resourceCulture);
            }
        }
        
        internal static string LocationAllocationNumberOfObjects {
            get {
                return ResourceManager.GetString("LocationAllocationNumberOfObjects", resourceCulture);
            }
        }
        
        internal static string LocationAllocationOwnerName {
            get {
                return ResourceManager.GetString("LocationAllocationOwnerName", resourceCulture);
            }
        }
        
        internal static string LocationAllocationResult {
            get {
                return ResourceManager.GetString("LocationAllocationResult", resourceCulture);
            }
        }
        
        internal static string LocationAllocationSelectedBaseObjectsAreCandidates {
            get {
                return ResourceManager.GetString("LocationAllocationSelectedBaseObjectsAreCandidates", resourceCulture);
            }
        }
        
        internal static string LocationChangesNotDefined {
            get {
                return ResourceManager.GetString("LocationChangesNotDefined", resourceCulture);
            }
        }
        
        internal static string LocationLayerNotProperlySet {
            get {
                return ResourceManager.GetString("LocationLayerNotProperlySet", resourceCulture);
            }
        }
        
        internal static string LocationMatching_LabelText {
            get {
                return ResourceManager.GetString("LocationMatching_LabelText", resourceCulture);
            }
        }
        
        internal static string LocationNotProperlyChosen {
            get {
                return ResourceManager.GetString("LocationNotProperlyChosen", resourceCulture);
            }
        }
        
        internal static string LocationScenarioNotDefined {
            get {
                return ResourceManager.GetString("LocationScenarioNotDefined", resourceCulture);
            }
        }
        
        internal static string Lower {
            get {
                return ResourceManager.GetString("Lower", resourceCulture);
            }
        }
        
        internal static string LowerFourth {
            get {
                return ResourceManager.GetString("LowerFourth", resourceCulture);
            }
        }
        
        internal static string LowerThird {
            get {
                return ResourceManager.GetString("LowerThird", resourceCulture);
            }
        }
        
        internal static string MailText {
            get {
                return ResourceManager.GetString("MailText", resourceCulture);
            }
        }
        
        internal static string ManageColorCombis_btnAdd_Tooltip {
            get {
                return ResourceManager.GetString("ManageColorCombis_btnAdd_Tooltip", resourceCulture);
            }
        }
        
        internal static string ManageColorCombis_btnRemove_Tooltip {
            get {
                return ResourceManager.GetString("ManageColorCombis_btnRemove_Tooltip", resourceCulture);
            }
        }
        
        internal static string ManageColorCombis_btnReverse_Tooltip {
            get {
                return ResourceManager.GetString("ManageColorCombis_btnReverse_Tooltip", resourceCulture);
            }
        }
        
        internal static string ManageColorCombis_List_Tooltip {
            get {
                return ResourceManager.GetString("ManageColorCombis_List_Tooltip", resourceCulture);
            }
        }
        
        internal static string ManuallySelectedCity {
            get {
                return ResourceManager.GetString("ManuallySelectedCity", resourceCulture);
            }
        }
        
        internal static string ManuallySelectedPostcode {
            get {
                return ResourceManager.GetString("ManuallySelectedPostcode", resourceCulture);
            }
        }
        
        internal static string ManuallySelectedStreet {
            get {
                return ResourceManager.GetString("ManuallySelectedStreet", resourceCulture);
            }
        }
        
        internal static string Map {
            get {
                return ResourceManager.GetString("Map", resourceCulture);
            }
        }
        
        internal static string MapBackground {
            get {
                return ResourceManager.GetString("MapBackground", resourceCulture);
            }
        }
        
        internal static string MapBookmarkExportFilter {
            get {
                return ResourceManager.GetString("MapBookmarkExportFilter", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxAssignLayerFormat {
            get {
                return ResourceManager.GetString("MapControl_ctxAssignLayerFormat", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxAssignLayerFormat_ToolTip {
            get {
                return ResourceManager.GetString("MapControl_ctxAssignLayerFormat_ToolTip", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxAssignLayerFormat_ToolTipDescription {
            get {
                return ResourceManager.GetString("MapControl_ctxAssignLayerFormat_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxCopyLayer_Active {
            get {
                return ResourceManager.GetString("MapControl_ctxCopyLayer_Active", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxCopyLayer_Inactive {
            get {
                return ResourceManager.GetString("MapControl_ctxCopyLayer_Inactive", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxCreateGroup {
            get {
                return ResourceManager.GetString("MapControl_ctxCreateGroup", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxExportLayer_Active {
            get {
                return ResourceManager.GetString("MapControl_ctxExportLayer_Active", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxExportLayer_Inactive {
            get {
                return ResourceManager.GetString("MapControl_ctxExportLayer_Inactive", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxGoToMemberLayer {
            get {
                return ResourceManager.GetString("MapControl_ctxGoToMemberLayer", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxGoToOwnerLayer {
            get {
                return ResourceManager.GetString("MapControl_ctxGoToOwnerLayer", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxLoadDefaults {
            get {
                return ResourceManager.GetString("MapControl_ctxLoadDefaults", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxNewLayer {
            get {
                return ResourceManager.GetString("MapControl_ctxNewLayer", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxNewLayerArea {
            get {
                return ResourceManager.GetString("MapControl_ctxNewLayerArea", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxNewLayerLine {
            get {
                return ResourceManager.GetString("MapControl_ctxNewLayerLine", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxNewLayerObject {
            get {
                return ResourceManager.GetString("MapControl_ctxNewLayerObject", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxNewLayerPoint {
            get {
                return ResourceManager.GetString("MapControl_ctxNewLayerPoint", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxNewLayerSegmentedPolygon {
            get {
                return ResourceManager.GetString("MapControl_ctxNewLayerSegmentedPolygon", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxOpenTable {
            get {
                return ResourceManager.GetString("MapControl_ctxOpenTable", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxPasteLayer {
            get {
                return ResourceManager.GetString("MapControl_ctxPasteLayer", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxProperties {
            get {
                return ResourceManager.GetString("MapControl_ctxProperties", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxRemoveLayer {
            get {
                return ResourceManager.GetString("MapControl_ctxRemoveLayer", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxRemoveLayerWithName {
            get {
                return ResourceManager.GetString("MapControl_ctxRemoveLayerWithName", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxRename {
            get {
                return ResourceManager.GetString("MapControl_ctxRename", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxSaveDefaults {
            get {
                return ResourceManager.GetString("MapControl_ctxSaveDefaults", resourceCulture);
            }
        }
        
        internal static string MapControl_ctxUngroup {
            get {
                return ResourceManager.GetString("MapControl_ctxUngroup", resourceCulture);
            }
        }
        
        internal static string MapGridDecimalDegree {
            get {
                return ResourceManager.GetString("MapGridDecimalDegree", resourceCulture);
            }
        }
        
        internal static string MapGridFont {
            get {
                return ResourceManager.GetString("MapGridFont", resourceCulture);
            }
        }
        
        internal static string MapGridGradMinSec {
            get {
                return ResourceManager.GetString("MapGridGradMinSec", resourceCulture);
            }
        }
        
        internal static string MapLabelFont {
            get {
                return ResourceManager.GetString("MapLabelFont", resourceCulture);
            }
        }
        
        internal static string MapLayerSettings {
            get {
                return ResourceManager.GetString("MapLayerSettings", resourceCulture);
            }
        }
        
        internal static string MapLegendElement {
            get {
                return ResourceManager.GetString("MapLegendElement", resourceCulture);
            }
        }
        
        internal static string MapNotSent {
            get {
                return ResourceManager.GetString("MapNotSent", resourceCulture);
            }
        }
        
        internal static string MapPen {
            get {
                return ResourceManager.GetString("MapPen", resourceCulture);
            }
        }
        
        internal static string MapScaleElement {
            get {
                return ResourceManager.GetString("MapScaleElement", resourceCulture);
            }
        }
        
        internal static string MapScaleParseError {
            get {
                return ResourceManager.GetString("MapScaleParseError", resourceCulture);
            }
        }
        
        internal static string MapScaleParseErrorCaption {
            get {
                return ResourceManager.GetString("MapScaleParseErrorCaption", resourceCulture);
            }
        }
        
        internal static string MarketShareColumnNotProperlySet {
            get {
                return ResourceManager.GetString("MarketShareColumnNotProperlySet", resourceCulture);
            }
        }
        
        internal static string MatchColumn {
            get {
                return ResourceManager.GetString("MatchColumn", resourceCulture);
            }
        }
        
        internal static string MatchColumnInClipboard {
            get {
                return ResourceManager.GetString("MatchColumnInClipboard", resourceCulture);
            }
        }
        
        internal static string MatchColumnInFile {
            get {
                return ResourceManager.GetString("MatchColumnInFile", resourceCulture);
            }
        }
        
        internal static string MatchColumnName {
            get {
                return ResourceManager.GetString("MatchColumnName", resourceCulture);
            }
        }
        
        internal static string MatchColumnNotFound {
            get {
                return ResourceManager.GetString("MatchColumnNotFound", resourceCulture);
            }
        }
        
        internal static string MatchColumnsStepDescription {
            get {
                return ResourceManager.GetString("MatchColumnsStepDescription", resourceCulture);
            }
        }
        
        internal static string MatchColumnsStepTitle {
            get {
                return ResourceManager.GetString("MatchColumnsStepTitle", resourceCulture);
            }
        }
        
        internal static string MatchDataTransferColumnsStepDescription {
            get {
                return ResourceManager.GetString("MatchDataTransferColumnsStepDescription", resourceCulture);
            }
        }
        
        internal static string MatchDataTransferColumnsStepTitle {
            get {
                return ResourceManager.GetString("MatchDataTransferColumnsStepTitle", resourceCulture);
            }
        }
        
        internal static string MatchExactSaveErrors {
            get {
                return ResourceManager.GetString("MatchExactSaveErrors", resourceCulture);
            }
        }
        
        internal static string MatchNearest {
            get {
                return ResourceManager.GetString("MatchNearest", resourceCulture);
            }
        }
        
        internal static string MatchNext {
            get {
                return ResourceManager.GetString("MatchNext", resourceCulture);
            }
        }
        
        internal static string MatchPrevious {
            get {
                return ResourceManager.GetString("MatchPrevious", resourceCulture);
            }
        }
        
        internal static string MatchSkip {
            get {
                return ResourceManager.GetString("MatchSkip", resourceCulture);
            }
        }
        
        internal static string Max {
            get {
                return ResourceManager.GetString("Max", resourceCulture);
            }
        }
        
        internal static string MaximumArea {
            get {
                return ResourceManager.GetString("MaximumArea", resourceCulture);
            }
        }
        
        internal static string MaximumElementNumber {
            get {
                return ResourceManager.GetString("MaximumElementNumber", resourceCulture);
            }
        }
        
        internal static string Meter {
            get {
                return ResourceManager.GetString("Meter", resourceCulture);
            }
        }
        
        internal static string MethodLogResultHeader {
            get {
                return ResourceManager.GetString("MethodLogResultHeader", resourceCulture);
            }
        }
        
        internal static string Mile {
            get {
                return ResourceManager.GetString("Mile", resourceCulture);
            }
        }
        
        internal static string Millimeter {
            get {
                return ResourceManager.GetString("Millimeter", resourceCulture);
            }
        }
        
        internal static string Min {
            get {
                return ResourceManager.GetString("Min", resourceCulture);
            }
        }
        
        internal static string MinimumArea {
            get {
                return ResourceManager.GetString("MinimumArea", resourceCulture);
            }
        }
        
        internal static string MinimumElementNumber {
            get {
                return ResourceManager.GetString("MinimumElementNumber", resourceCulture);
            }
        }
        
        internal static string MirroredHalfPies2D {
            get {
                return ResourceManager.GetString("MirroredHalfPies2D", resourceCulture);
            }
        }
        
        internal static string MirroredHalfPiesLying {
            get {
                return ResourceManager.GetString("MirroredHalfPiesLying", resourceCulture);
            }
        }
        
        internal static string MirroredHalfPiesStanding {
            get {
                return ResourceManager.GetString("MirroredHalfPiesStanding", resourceCulture);
            }
        }
        
        internal static string MnuLoadCategories {
            get {
                return ResourceManager.GetString("MnuLoadCategories", resourceCulture);
            }
        }
        
        internal static string MnuLoadRanges {
            get {
                return ResourceManager.GetString("MnuLoadRanges", resourceCulture);
            }
        }
        
        internal static string MnuSaveCategories {
            get {
                return ResourceManager.GetString("MnuSaveCategories", resourceCulture);
            }
        }
        
        internal static string MnuSaveRanges {
            get {
                return ResourceManager.GetString("MnuSaveRanges", resourceCulture);
            }
        }
        
        internal static string MoreThanMaximumColumnsAllowed {
            get {
                return ResourceManager.GetString("MoreThanMaximumColumnsAllowed", resourceCulture);
            }
        }
        
        internal static string Msg_AccessDeniedOnProjectFile {
            get {
                return ResourceManager.GetString("Msg_AccessDeniedOnProjectFile", resourceCulture);
            }
        }
        
        internal static string Msg_ApplyColumn {
            get {
                return ResourceManager.GetString("Msg_ApplyColumn", resourceCulture);
            }
        }
        
        internal static string Msg_ApplyFilename {
            get {
                return ResourceManager.GetString("Msg_ApplyFilename", resourceCulture);
            }
        }
        
        internal static string Msg_ApplyLayername {
            get {
                return ResourceManager.GetString("Msg_ApplyLayername", resourceCulture);
            }
        }
        
        internal static string Msg_ApplyLayoutname {
            get {
                return ResourceManager.GetString("Msg_ApplyLayoutname", resourceCulture);
            }
        }
        
        internal static string Msg_ApplyValidLatitude {
            get {
                return ResourceManager.GetString("Msg_ApplyValidLatitude", resourceCulture);
            }
        }
        
        internal static string Msg_ApplyValidLongtitude {
            get {
                return ResourceManager.GetString("Msg_ApplyValidLongtitude", resourceCulture);
            }
        }
        
        internal static string Msg_ApplyValidScale {
            get {
                return ResourceManager.GetString("Msg_ApplyValidScale", resourceCulture);
            }
        }
        
        internal static string Msg_BadProjectFileFormat {
            get {
                return ResourceManager.GetString("Msg_BadProjectFileFormat", resourceCulture);
            }
        }
        
        internal static string Msg_BadSessionFileFormat {
            get {
                return ResourceManager.GetString("Msg_BadSessionFileFormat", resourceCulture);
            }
        }
        
        internal static string Msg_CalculationNotAvailable {
            get {
                return ResourceManager.GetString("Msg_CalculationNotAvailable", resourceCulture);
            }
        }
        
        internal static string Msg_CannotAllocateClipboardBuffer {
            get {
                return ResourceManager.GetString("Msg_CannotAllocateClipboardBuffer", resourceCulture);
            }
        }
        
        internal static string Msg_CannotCloseResources {
            get {
                return ResourceManager.GetString("Msg_CannotCloseResources", resourceCulture);
            }
        }
        
        internal static string Msg_CannotCreateFile {
            get {
                return ResourceManager.GetString("Msg_CannotCreateFile", resourceCulture);
            }
        }
        
        internal static string Msg_CannotCreateFileDirectoryReadOnly {
            get {
                return ResourceManager.GetString("Msg_CannotCreateFileDirectoryReadOnly", resourceCulture);
            }
        }
        
        internal static string Msg_CannotCreateOrOpenFile {
            get {
                return ResourceManager.GetString("Msg_CannotCreateOrOpenFile", resourceCulture);
            }
        }
        
        internal static string Msg_CannotImportLayout {
            get {
                return ResourceManager.GetString("Msg_CannotImportLayout", resourceCulture);
            }
        }
        
        internal static string Msg_CannotOpenFile {
            get {
                return ResourceManager.GetString("Msg_CannotOpenFile", resourceCulture);
            }
        }
        
        internal static string Msg_CannotOpenProject {
            get {
                return ResourceManager.GetString("Msg_CannotOpenProject", resourceCulture);
            }
        }
        
        internal static string Msg_CannotOverwriteWriteProtectedFile {
            get {
                return ResourceManager.GetString("Msg_CannotOverwriteWriteProtectedFile", resourceCulture);
            }
        }
        
        internal static string Msg_ChangeToIndividual {
            get {
                return ResourceManager.GetString("Msg_ChangeToIndividual", resourceCulture);
            }
        }
        
        internal static string Msg_DistanceMatrixLayerChoiceNotOptimal {
            get {
                return ResourceManager.GetString("Msg_DistanceMatrixLayerChoiceNotOptimal", resourceCulture);
            }
        }
        
        internal static string Msg_DoForAll {
            get {
                return ResourceManager.GetString("Msg_DoForAll", resourceCulture);
            }
        }
        
        internal static string Msg_EmptyFormula {
            get {
                return ResourceManager.GetString("Msg_EmptyFormula", resourceCulture);
            }
        }
        
        internal static string Msg_EnterGrowth {
            get {
                return ResourceManager.GetString("Msg_EnterGrowth", resourceCulture);
            }
        }
        
        internal static string Msg_ErrorCreatingBackupProject {
            get {
                return ResourceManager.GetString("Msg_ErrorCreatingBackupProject", resourceCulture);
            }
        }
        
        internal static string Msg_ErrorReadingFromFile {
            get {
                return ResourceManager.GetString("Msg_ErrorReadingFromFile", resourceCulture);
            }
        }
        
        internal static string Msg_ErrorWritingImportSettings {
            get {
                return ResourceManager.GetString("Msg_ErrorWritingImportSettings", resourceCulture);
            }
        }
        
        internal static string Msg_ErrorWritingToFile {
            get {
                return ResourceManager.GetString("Msg_ErrorWritingToFile", resourceCulture);
            }
        }
        
        internal static string Msg_ErrPrintDocument {
            get {
                return ResourceManager.GetString("Msg_ErrPrintDocument", resourceCulture);
            }
        }
        
        internal static string Msg_ErrPrinterAccess {
            get {
                return ResourceManager.GetString("Msg_ErrPrinterAccess", resourceCulture);
            }
        }
        
        internal static string Msg_ErrPrintMultipleLayouts {
            get {
                return ResourceManager.GetString("Msg_ErrPrintMultipleLayouts", resourceCulture);
            }
        }
        
        internal static string Msg_ErrSaveDocument {
            get {
                return ResourceManager.GetString("Msg_ErrSaveDocument", resourceCulture);
            }
        }
        
        internal static string Msg_ErrSetIdColumnWidth {
            get {
                return ResourceManager.GetString("Msg_ErrSetIdColumnWidth", resourceCulture);
            }
        }
        
        internal static string Msg_ExportLayerFailed {
            get {
                return ResourceManager.GetString("Msg_ExportLayerFailed", resourceCulture);
            }
        }
        
        internal static string Msg_FileNotExist {
            get {
                return ResourceManager.GetString("Msg_FileNotExist", resourceCulture);
            }
        }
        
        internal static string Msg_FileNotFound {
            get {
                return ResourceManager.GetString("Msg_FileNotFound", resourceCulture);
            }
        }
        
        internal static string Msg_IdExists {
            get {
                return ResourceManager.GetString("Msg_IdExists", resourceCulture);
            }
        }
        
        internal static string Msg_IdNotExists {
            get {
                return ResourceManager.GetString("Msg_IdNotExists", resourceCulture);
            }
        }
        
        internal static string Msg_IdsNotUnique {
            get {
                return ResourceManager.GetString("Msg_IdsNotUnique", resourceCulture);
            }
        }
        
        internal static string Msg_InvalidColumnLength {
            get {
                return ResourceManager.GetString("Msg_InvalidColumnLength", resourceCulture);
            }
        }
        
        internal static string Msg_InvalidDecimalLength {
            get {
                return ResourceManager.GetString("Msg_InvalidDecimalLength", resourceCulture);
            }
        }
        
        internal static string Msg_InvalidFilename {
            get {
                return ResourceManager.GetString("Msg_InvalidFilename", resourceCulture);
            }
        }
        
        internal static string Msg_InvalidInput {
            get {
                return ResourceManager.GetString("Msg_InvalidInput", resourceCulture);
            }
        }
        
        internal static string Msg_InvalidLayoutTemplateFile {
            get {
                return ResourceManager.GetString("Msg_InvalidLayoutTemplateFile", resourceCulture);
            }
        }
        
        internal static string Msg_LabelsNotSupportedByLayerType {
            get {
                return ResourceManager.GetString("Msg_LabelsNotSupportedByLayerType", resourceCulture);
            }
        }
        
        internal static string Msg_LabelsNotSupportedByPresentation {
            get {
                return ResourceManager.GetString("Msg_LabelsNotSupportedByPresentation", resourceCulture);
            }
        }
        
        internal static string Msg_LayerNotFoundInProject {
            get {
                return ResourceManager.GetString("Msg_LayerNotFoundInProject", resourceCulture);
            }
        }
    }
}
