namespace SymeLor.GeoMarketing.Gui {
    internal partial class GuiStrings {
        
        internal static string DescribeErrorWorkflow {
            get {
                return ResourceManager.GetString("DescribeErrorWorkflow", resourceCulture);
            }
        }
        
        internal static string DescribeHere {
            get {
                return ResourceManager.GetString("DescribeHere", resourceCulture);
            }
        }
        
        internal static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        internal static string DesktopAlertButtonDismiss {
            get {
                return ResourceManager.GetString("DesktopAlertButtonDismiss", resourceCulture);
            }
        }
        
        internal static string DesktopAlertButtonInfo {
            get {
                return ResourceManager.GetString("DesktopAlertButtonInfo", resourceCulture);
            }
        }
        
        internal static string DesktopAlertButtonLater {
            get {
                return ResourceManager.GetString("DesktopAlertButtonLater", resourceCulture);
            }
        }
        
        internal static string Deviation {
            get {
                return ResourceManager.GetString("Deviation", resourceCulture);
            }
        }
        
        internal static string DistanceContraint {
            get {
                return ResourceManager.GetString("DistanceContraint", resourceCulture);
            }
        }
        
        internal static string DistanceTableChooseDestinationStepDescription {
            get {
                return ResourceManager.GetString("DistanceTableChooseDestinationStepDescription", resourceCulture);
            }
        }
        
        internal static string DistanceTableChooseDestinationStepTitle {
            get {
                return ResourceManager.GetString("DistanceTableChooseDestinationStepTitle", resourceCulture);
            }
        }
        
        internal static string DistanceTableCreatedBy {
            get {
                return ResourceManager.GetString("DistanceTableCreatedBy", resourceCulture);
            }
        }
        
        internal static string DistanceTableDistanceColumnName {
            get {
                return ResourceManager.GetString("DistanceTableDistanceColumnName", resourceCulture);
            }
        }
        
        internal static string DistanceTableDriveDistanceTableName {
            get {
                return ResourceManager.GetString("DistanceTableDriveDistanceTableName", resourceCulture);
            }
        }
        
        internal static string DistanceTableDriveTimeTableName {
            get {
                return ResourceManager.GetString("DistanceTableDriveTimeTableName", resourceCulture);
            }
        }
        
        internal static string DistanceTableFinishedLayerCreated {
            get {
                return ResourceManager.GetString("DistanceTableFinishedLayerCreated", resourceCulture);
            }
        }
        
        internal static string DistanceTableFinishedOneFile {
            get {
                return ResourceManager.GetString("DistanceTableFinishedOneFile", resourceCulture);
            }
        }
        
        internal static string DistanceTableFinishedStepTitle {
            get {
                return ResourceManager.GetString("DistanceTableFinishedStepTitle", resourceCulture);
            }
        }
        
        internal static string DistanceTableFinishedTwoFiles {
            get {
                return ResourceManager.GetString("DistanceTableFinishedTwoFiles", resourceCulture);
            }
        }
        
        internal static string DistanceTableFromColumnName {
            get {
                return ResourceManager.GetString("DistanceTableFromColumnName", resourceCulture);
            }
        }
        
        internal static string DistanceTableLengthUnitString0 {
            get {
                return ResourceManager.GetString("DistanceTableLengthUnitString0", resourceCulture);
            }
        }
        
        internal static string DistanceTableLengthUnitString1 {
            get {
                return ResourceManager.GetString("DistanceTableLengthUnitString1", resourceCulture);
            }
        }
        
        internal static string DistanceTableLengthUnitString2 {
            get {
                return ResourceManager.GetString("DistanceTableLengthUnitString2", resourceCulture);
            }
        }
        
        internal static string DistanceTableNoCSVPath {
            get {
                return ResourceManager.GetString("DistanceTableNoCSVPath", resourceCulture);
            }
        }
        
        internal static string DistanceTableNoExcelPath {
            get {
                return ResourceManager.GetString("DistanceTableNoExcelPath", resourceCulture);
            }
        }
        
        internal static string DistanceTableNoLocations {
            get {
                return ResourceManager.GetString("DistanceTableNoLocations", resourceCulture);
            }
        }
        
        internal static string DistanceTableNoNewLineLayerName {
            get {
                return ResourceManager.GetString("DistanceTableNoNewLineLayerName", resourceCulture);
            }
        }
        
        internal static string DistanceTableNoOutput {
            get {
                return ResourceManager.GetString("DistanceTableNoOutput", resourceCulture);
            }
        }
        
        internal static string DistanceTableNoPdfPath {
            get {
                return ResourceManager.GetString("DistanceTableNoPdfPath", resourceCulture);
            }
        }
        
        internal static string DistanceTableNoResult {
            get {
                return ResourceManager.GetString("DistanceTableNoResult", resourceCulture);
            }
        }
        
        internal static string DistanceTableOneResult {
            get {
                return ResourceManager.GetString("DistanceTableOneResult", resourceCulture);
            }
        }
        
        internal static string DistanceTableOutputFormatNewLineLayer {
            get {
                return ResourceManager.GetString("DistanceTableOutputFormatNewLineLayer", resourceCulture);
            }
        }
        
        internal static string DistanceTableOutputFormatStepDescription {
            get {
                return ResourceManager.GetString("DistanceTableOutputFormatStepDescription", resourceCulture);
            }
        }
        
        internal static string DistanceTableOutputFormatStepTitle {
            get {
                return ResourceManager.GetString("DistanceTableOutputFormatStepTitle", resourceCulture);
            }
        }
        
        internal static string DistanceTablePageOfPages {
            get {
                return ResourceManager.GetString("DistanceTablePageOfPages", resourceCulture);
            }
        }
        
        internal static string DistanceTableReportTitle {
            get {
                return ResourceManager.GetString("DistanceTableReportTitle", resourceCulture);
            }
        }
        
        internal static string DistanceTableResult {
            get {
                return ResourceManager.GetString("DistanceTableResult", resourceCulture);
            }
        }
        
        internal static string DistanceTableRoutingParametersAirlineDistance {
            get {
                return ResourceManager.GetString("DistanceTableRoutingParametersAirlineDistance", resourceCulture);
            }
        }
        
        internal static string DistanceTableRoutingParametersAirlineInfo {
            get {
                return ResourceManager.GetString("DistanceTableRoutingParametersAirlineInfo", resourceCulture);
            }
        }
        
        internal static string DistanceTableRoutingParametersLowestDriveTime {
            get {
                return ResourceManager.GetString("DistanceTableRoutingParametersLowestDriveTime", resourceCulture);
            }
        }
        
        internal static string DistanceTableRoutingParametersMaximumDistance {
            get {
                return ResourceManager.GetString("DistanceTableRoutingParametersMaximumDistance", resourceCulture);
            }
        }
        
        internal static string DistanceTableRoutingParametersMaximumDriveDistance {
            get {
                return ResourceManager.GetString("DistanceTableRoutingParametersMaximumDriveDistance", resourceCulture);
            }
        }
        
        internal static string DistanceTableRoutingParametersMaximumDriveTime {
            get {
                return ResourceManager.GetString("DistanceTableRoutingParametersMaximumDriveTime", resourceCulture);
            }
        }
        
        internal static string DistanceTableRoutingParametersMaximumZero {
            get {
                return ResourceManager.GetString("DistanceTableRoutingParametersMaximumZero", resourceCulture);
            }
        }
        
        internal static string DistanceTableRoutingParametersMinutes {
            get {
                return ResourceManager.GetString("DistanceTableRoutingParametersMinutes", resourceCulture);
            }
        }
        
        internal static string DistanceTableRoutingParametersNoOptimizingType {
            get {
                return ResourceManager.GetString("DistanceTableRoutingParametersNoOptimizingType", resourceCulture);
            }
        }
        
        internal static string DistanceTableRoutingParametersNoRoutingProviders {
            get {
                return ResourceManager.GetString("DistanceTableRoutingParametersNoRoutingProviders", resourceCulture);
            }
        }
        
        internal static string DistanceTableRoutingParametersShortestDistance {
            get {
                return ResourceManager.GetString("DistanceTableRoutingParametersShortestDistance", resourceCulture);
            }
        }
        
        internal static string DistanceTableRoutingParametersShortestDistanceInfo {
            get {
                return ResourceManager.GetString("DistanceTableRoutingParametersShortestDistanceInfo", resourceCulture);
            }
        }
        
        internal static string DistanceTableRoutingParametersShortestTimeInfo {
            get {
                return ResourceManager.GetString("DistanceTableRoutingParametersShortestTimeInfo", resourceCulture);
            }
        }
        
        internal static string DistanceTableRoutingParametersSpeedProfileNegative {
            get {
                return ResourceManager.GetString("DistanceTableRoutingParametersSpeedProfileNegative", resourceCulture);
            }
        }
        
        internal static string DistanceTableRoutingParametersStepDescription {
            get {
                return ResourceManager.GetString("DistanceTableRoutingParametersStepDescription", resourceCulture);
            }
        }
        
        internal static string DistanceTableRoutingParametersStepTitle {
            get {
                return ResourceManager.GetString("DistanceTableRoutingParametersStepTitle", resourceCulture);
            }
        }
        
        internal static string DistanceTableStartLayerStepTitle {
            get {
                return ResourceManager.GetString("DistanceTableStartLayerStepTitle", resourceCulture);
            }
        }
        
        internal static string DistanceTableTimeColumnName {
            get {
                return ResourceManager.GetString("DistanceTableTimeColumnName", resourceCulture);
            }
        }
        
        internal static string DistanceTableToColumnName {
            get {
                return ResourceManager.GetString("DistanceTableToColumnName", resourceCulture);
            }
        }
        
        internal static string DistanceToAssignedLocationLegendSubTitle {
            get {
                return ResourceManager.GetString("DistanceToAssignedLocationLegendSubTitle", resourceCulture);
            }
        }
        
        internal static string DistrictArea {
            get {
                return ResourceManager.GetString("DistrictArea", resourceCulture);
            }
        }
        
        internal static string DistrictID {
            get {
                return ResourceManager.GetString("DistrictID", resourceCulture);
            }
        }
        
        internal static string DistrictLockColor {
            get {
                return ResourceManager.GetString("DistrictLockColor", resourceCulture);
            }
        }
        
        internal static string DlgAssignMapLayerFormat_Brush {
            get {
                return ResourceManager.GetString("DlgAssignMapLayerFormat_Brush", resourceCulture);
            }
        }
        
        internal static string DlgAssignMapLayerFormat_Font {
            get {
                return ResourceManager.GetString("DlgAssignMapLayerFormat_Font", resourceCulture);
            }
        }
        
        internal static string DlgAssignMapLayerFormat_Msg_NoLocationLayer {
            get {
                return ResourceManager.GetString("DlgAssignMapLayerFormat_Msg_NoLocationLayer", resourceCulture);
            }
        }
        
        internal static string DlgAssignMapLayerFormat_Msg_NoMapLayers {
            get {
                return ResourceManager.GetString("DlgAssignMapLayerFormat_Msg_NoMapLayers", resourceCulture);
            }
        }
        
        internal static string DlgAssignMapLayerFormat_Msg_StartReached {
            get {
                return ResourceManager.GetString("DlgAssignMapLayerFormat_Msg_StartReached", resourceCulture);
            }
        }
        
        internal static string DlgAssignMapLayerFormat_Pen {
            get {
                return ResourceManager.GetString("DlgAssignMapLayerFormat_Pen", resourceCulture);
            }
        }
        
        internal static string DlgAssignMapLayerFormat_Presentation {
            get {
                return ResourceManager.GetString("DlgAssignMapLayerFormat_Presentation", resourceCulture);
            }
        }
        
        internal static string DlgAssignMapLayerFormat_Symbol {
            get {
                return ResourceManager.GetString("DlgAssignMapLayerFormat_Symbol", resourceCulture);
            }
        }
        
        internal static string DlgAssignMapLayerFormat_Visibility {
            get {
                return ResourceManager.GetString("DlgAssignMapLayerFormat_Visibility", resourceCulture);
            }
        }
        
        internal static string DlgCaption_ExportLayerTemplate {
            get {
                return ResourceManager.GetString("DlgCaption_ExportLayerTemplate", resourceCulture);
            }
        }
        
        internal static string DlgCaption_ExportLayoutAsDefaultTemplate {
            get {
                return ResourceManager.GetString("DlgCaption_ExportLayoutAsDefaultTemplate", resourceCulture);
            }
        }
        
        internal static string DlgCaption_ExportLayoutAsTemplate {
            get {
                return ResourceManager.GetString("DlgCaption_ExportLayoutAsTemplate", resourceCulture);
            }
        }
        
        internal static string DlgCaption_ExportLayoutToFile {
            get {
                return ResourceManager.GetString("DlgCaption_ExportLayoutToFile", resourceCulture);
            }
        }
        
        internal static string DlgCaption_ImportLayoutFromFile {
            get {
                return ResourceManager.GetString("DlgCaption_ImportLayoutFromFile", resourceCulture);
            }
        }
        
        internal static string DlgCaption_ImportLayoutTemplate {
            get {
                return ResourceManager.GetString("DlgCaption_ImportLayoutTemplate", resourceCulture);
            }
        }
        
        internal static string DlgCaption_LoadLayerobjectSelection {
            get {
                return ResourceManager.GetString("DlgCaption_LoadLayerobjectSelection", resourceCulture);
            }
        }
        
        internal static string DlgCaption_LoadPalette {
            get {
                return ResourceManager.GetString("DlgCaption_LoadPalette", resourceCulture);
            }
        }
        
        internal static string DlgCaption_MapBookmarks {
            get {
                return ResourceManager.GetString("DlgCaption_MapBookmarks", resourceCulture);
            }
        }
        
        internal static string DlgCaption_NewProject {
            get {
                return ResourceManager.GetString("DlgCaption_NewProject", resourceCulture);
            }
        }
        
        internal static string DlgCaption_OpenPalette {
            get {
                return ResourceManager.GetString("DlgCaption_OpenPalette", resourceCulture);
            }
        }
        
        internal static string DlgCaption_OpenProject {
            get {
                return ResourceManager.GetString("DlgCaption_OpenProject", resourceCulture);
            }
        }
        
        internal static string DlgCaption_SaveConvertedProjectAs {
            get {
                return ResourceManager.GetString("DlgCaption_SaveConvertedProjectAs", resourceCulture);
            }
        }
        
        internal static string DlgCaption_SaveErrorReport {
            get {
                return ResourceManager.GetString("DlgCaption_SaveErrorReport", resourceCulture);
            }
        }
        
        internal static string DlgCaption_SaveLayerobjectSelection {
            get {
                return ResourceManager.GetString("DlgCaption_SaveLayerobjectSelection", resourceCulture);
            }
        }
        
        internal static string DlgCaption_SavePalette {
            get {
                return ResourceManager.GetString("DlgCaption_SavePalette", resourceCulture);
            }
        }
        
        internal static string DlgCaption_SaveProjectAs {
            get {
                return ResourceManager.GetString("DlgCaption_SaveProjectAs", resourceCulture);
            }
        }
        
        internal static string DlgCaption_SelectPicture {
            get {
                return ResourceManager.GetString("DlgCaption_SelectPicture", resourceCulture);
            }
        }
        
        internal static string DlgExtension_SymelorProject {
            get {
                return ResourceManager.GetString("DlgExtension_SymelorProject", resourceCulture);
            }
        }
        
        internal static string DlgExtension_Import {
            get {
                return ResourceManager.GetString("DlgExtension_Import", resourceCulture);
            }
        }
        
        internal static string DlgExtension_LayerObjectSelections {
            get {
                return ResourceManager.GetString("DlgExtension_LayerObjectSelections", resourceCulture);
            }
        }
        
        internal static string DlgExtension_Layout {
            get {
                return ResourceManager.GetString("DlgExtension_Layout", resourceCulture);
            }
        }
        
        internal static string DlgExtension_LayoutTemplate {
            get {
                return ResourceManager.GetString("DlgExtension_LayoutTemplate", resourceCulture);
            }
        }
        
        internal static string DlgExtension_Palette {
            get {
                return ResourceManager.GetString("DlgExtension_Palette", resourceCulture);
            }
        }
        
        internal static string DlgExtension_Ranges {
            get {
                return ResourceManager.GetString("DlgExtension_Ranges", resourceCulture);
            }
        }
        
        internal static string DlgFilter_ErrorReport {
            get {
                return ResourceManager.GetString("DlgFilter_ErrorReport", resourceCulture);
            }
        }
        
        internal static string DlgFilter_ExcelFiles {
            get {
                return ResourceManager.GetString("DlgFilter_ExcelFiles", resourceCulture);
            }
        }
        
        internal static string DlgFilter_LayerObjectSelections {
            get {
                return ResourceManager.GetString("DlgFilter_LayerObjectSelections", resourceCulture);
            }
        }
        
        internal static string DlgFilter_NewRegioProjects {
            get {
                return ResourceManager.GetString("DlgFilter_NewRegioProjects", resourceCulture);
            }
        }
        
        internal static string DlgFilter_OpenRegioProjects {
            get {
                return ResourceManager.GetString("DlgFilter_OpenRegioProjects", resourceCulture);
            }
        }
        
        internal static string DlgFilter_Palettes {
            get {
                return ResourceManager.GetString("DlgFilter_Palettes", resourceCulture);
            }
        }
        
        internal static string DlgFilter_Pictures {
            get {
                return ResourceManager.GetString("DlgFilter_Pictures", resourceCulture);
            }
        }
        
        internal static string DlgFilter_SavedImport {
            get {
                return ResourceManager.GetString("DlgFilter_SavedImport", resourceCulture);
            }
        }
        
        internal static string DlgFilter_SavedRanges {
            get {
                return ResourceManager.GetString("DlgFilter_SavedRanges", resourceCulture);
            }
        }
        
        internal static string DlgFilter_XmlFiles {
            get {
                return ResourceManager.GetString("DlgFilter_XmlFiles", resourceCulture);
            }
        }
        
        internal static string DlgFilterName_LayoutFiles {
            get {
                return ResourceManager.GetString("DlgFilterName_LayoutFiles", resourceCulture);
            }
        }
        
        internal static string DlgFilterName_LayoutTemplates {
            get {
                return ResourceManager.GetString("DlgFilterName_LayoutTemplates", resourceCulture);
            }
        }
        
        internal static string DlgGetId_AddToOwnerLabel {
            get {
                return ResourceManager.GetString("DlgGetId_AddToOwnerLabel", resourceCulture);
            }
        }
        
        internal static string DlgGetId_NewAreaLabel {
            get {
                return ResourceManager.GetString("DlgGetId_NewAreaLabel", resourceCulture);
            }
        }
        
        internal static string DlgGetId_NewLineLabel {
            get {
                return ResourceManager.GetString("DlgGetId_NewLineLabel", resourceCulture);
            }
        }
        
        internal static string DlgGetId_NewPointLabel {
            get {
                return ResourceManager.GetString("DlgGetId_NewPointLabel", resourceCulture);
            }
        }
        
        internal static string DlgGetId_NewRegionLabel {
            get {
                return ResourceManager.GetString("DlgGetId_NewRegionLabel", resourceCulture);
            }
        }
        
        internal static string DlgLoadCategoriesTitle {
            get {
                return ResourceManager.GetString("DlgLoadCategoriesTitle", resourceCulture);
            }
        }
        
        internal static string DlgLoadSavedImport {
            get {
                return ResourceManager.GetString("DlgLoadSavedImport", resourceCulture);
            }
        }
        
        internal static string DlgMapBookmarks_TT_DeleteButton {
            get {
                return ResourceManager.GetString("DlgMapBookmarks_TT_DeleteButton", resourceCulture);
            }
        }
        
        internal static string DlgMapBookmarks_TT_DownButton {
            get {
                return ResourceManager.GetString("DlgMapBookmarks_TT_DownButton", resourceCulture);
            }
        }
        
        internal static string DlgMapBookmarks_TT_NewButton {
            get {
                return ResourceManager.GetString("DlgMapBookmarks_TT_NewButton", resourceCulture);
            }
        }
        
        internal static string DlgMapBookmarks_TT_UpButton {
            get {
                return ResourceManager.GetString("DlgMapBookmarks_TT_UpButton", resourceCulture);
            }
        }
        
        internal static string DlgSaveCategoriesExtension {
            get {
                return ResourceManager.GetString("DlgSaveCategoriesExtension", resourceCulture);
            }
        }
        
        internal static string DlgSaveCategoriesFilter {
            get {
                return ResourceManager.GetString("DlgSaveCategoriesFilter", resourceCulture);
            }
        }
        
        internal static string DlgSaveCategoriesTitle {
            get {
                return ResourceManager.GetString("DlgSaveCategoriesTitle", resourceCulture);
            }
        }
        
        internal static string DlgTitle_SearchReplace_All {
            get {
                return ResourceManager.GetString("DlgTitle_SearchReplace_All", resourceCulture);
            }
        }
        
        internal static string DlgTitle_SearchReplace_Subset {
            get {
                return ResourceManager.GetString("DlgTitle_SearchReplace_Subset", resourceCulture);
            }
        }
        
        internal static string DotDensityHint {
            get {
                return ResourceManager.GetString("DotDensityHint", resourceCulture);
            }
        }
        
        internal static string DuplicateColumnName {
            get {
                return ResourceManager.GetString("DuplicateColumnName", resourceCulture);
            }
        }
        
        internal static string DynamicDataTransfer_ConfigureCalculation_Description {
            get {
                return ResourceManager.GetString("DynamicDataTransfer_ConfigureCalculation_Description", resourceCulture);
            }
        }
        
        internal static string DynamicDataTransfer_ConfigureCalculation_Title {
            get {
                return ResourceManager.GetString("DynamicDataTransfer_ConfigureCalculation_Title", resourceCulture);
            }
        }
        
        internal static string DynamicDataTransfer_ConfigureTransfer_Description {
            get {
                return ResourceManager.GetString("DynamicDataTransfer_ConfigureTransfer_Description", resourceCulture);
            }
        }
        
        internal static string DynamicDataTransfer_ConfigureTransfer_Title {
            get {
                return ResourceManager.GetString("DynamicDataTransfer_ConfigureTransfer_Title", resourceCulture);
            }
        }
        
        internal static string DynamicDataTransfer_CorrectErrors_Description {
            get {
                return ResourceManager.GetString("DynamicDataTransfer_CorrectErrors_Description", resourceCulture);
            }
        }
        
        internal static string DynamicDataTransfer_CorrectErrors_Title {
            get {
                return ResourceManager.GetString("DynamicDataTransfer_CorrectErrors_Title", resourceCulture);
            }
        }
        
        internal static string DynamicDataTransfer_MatchColumns_Description {
            get {
                return ResourceManager.GetString("DynamicDataTransfer_MatchColumns_Description", resourceCulture);
            }
        }
        
        internal static string DynamicDataTransfer_MatchColumns_Title {
            get {
                return ResourceManager.GetString("DynamicDataTransfer_MatchColumns_Title", resourceCulture);
            }
        }
        
        internal static string DynamicDataTransfer_SelectSource_Description {
            get {
                return ResourceManager.GetString("DynamicDataTransfer_SelectSource_Description", resourceCulture);
            }
        }
        
        internal static string DynamicDataTransfer_SelectSource_Title {
            get {
                return ResourceManager.GetString("DynamicDataTransfer_SelectSource_Title", resourceCulture);
            }
        }
        
        internal static string DynamicDataTransfer_TransferFinished_Description {
            get {
                return ResourceManager.GetString("DynamicDataTransfer_TransferFinished_Description", resourceCulture);
            }
        }
        
        internal static string DynamicDataTransfer_TransferFinished_Title {
            get {
                return ResourceManager.GetString("DynamicDataTransfer_TransferFinished_Title", resourceCulture);
            }
        }
        
        internal static string DynamicImportCorrectedMatchErrors {
            get {
                return ResourceManager.GetString("DynamicImportCorrectedMatchErrors", resourceCulture);
            }
        }
        
        internal static string DynamicImportCorrectedTargetErrors {
            get {
                return ResourceManager.GetString("DynamicImportCorrectedTargetErrors", resourceCulture);
            }
        }
        
        internal static string DynamicImportMatchedPerfectly {
            get {
                return ResourceManager.GetString("DynamicImportMatchedPerfectly", resourceCulture);
            }
        }
        
        internal static string DynamicImportMatchedWithAutomaticCorrection {
            get {
                return ResourceManager.GetString("DynamicImportMatchedWithAutomaticCorrection", resourceCulture);
            }
        }
        
        internal static string DynamicImportReadFromSource {
            get {
                return ResourceManager.GetString("DynamicImportReadFromSource", resourceCulture);
            }
        }
        
        internal static string DynamicImportSkippedOnMatch {
            get {
                return ResourceManager.GetString("DynamicImportSkippedOnMatch", resourceCulture);
            }
        }
        
        internal static string DynamicImportTargetedCorrectly {
            get {
                return ResourceManager.GetString("DynamicImportTargetedCorrectly", resourceCulture);
            }
        }
        
        internal static string DynamicImportTargetRowsChanged {
            get {
                return ResourceManager.GetString("DynamicImportTargetRowsChanged", resourceCulture);
            }
        }
        
        internal static string DynamicImportTargetRowsCreated {
            get {
                return ResourceManager.GetString("DynamicImportTargetRowsCreated", resourceCulture);
            }
        }
        
        internal static string DynamicImportTargetRowsDeleted {
            get {
                return ResourceManager.GetString("DynamicImportTargetRowsDeleted", resourceCulture);
            }
        }
        
        internal static string DynamicImportTotalMatches {
            get {
                return ResourceManager.GetString("DynamicImportTotalMatches", resourceCulture);
            }
        }
        
        internal static string DynamicImportTotalTargeted {
            get {
                return ResourceManager.GetString("DynamicImportTotalTargeted", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_CorrectErrors_Description {
            get {
                return ResourceManager.GetString("DynamicImportWizard_CorrectErrors_Description", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_CorrectErrors_Title {
            get {
                return ResourceManager.GetString("DynamicImportWizard_CorrectErrors_Title", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_DataSource_Description {
            get {
                return ResourceManager.GetString("DynamicImportWizard_DataSource_Description", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_DataSource_Title {
            get {
                return ResourceManager.GetString("DynamicImportWizard_DataSource_Title", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_GeocodeAction_Description {
            get {
                return ResourceManager.GetString("DynamicImportWizard_GeocodeAction_Description", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_GeocodeAction_Title {
            get {
                return ResourceManager.GetString("DynamicImportWizard_GeocodeAction_Title", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_GetDataColumns_Description {
            get {
                return ResourceManager.GetString("DynamicImportWizard_GetDataColumns_Description", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_GetDataColumns_Title {
            get {
                return ResourceManager.GetString("DynamicImportWizard_GetDataColumns_Title", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_ImportAction_Description {
            get {
                return ResourceManager.GetString("DynamicImportWizard_ImportAction_Description", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_ImportAction_GeocodeLine {
            get {
                return ResourceManager.GetString("DynamicImportWizard_ImportAction_GeocodeLine", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_ImportAction_GeocodeNewLine {
            get {
                return ResourceManager.GetString("DynamicImportWizard_ImportAction_GeocodeNewLine", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_ImportAction_GeocodeNewPoint {
            get {
                return ResourceManager.GetString("DynamicImportWizard_ImportAction_GeocodeNewPoint", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_ImportAction_GeocodeNewSourceGeometry {
            get {
                return ResourceManager.GetString("DynamicImportWizard_ImportAction_GeocodeNewSourceGeometry", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_ImportAction_GeocodePoint {
            get {
                return ResourceManager.GetString("DynamicImportWizard_ImportAction_GeocodePoint", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_ImportAction_GeocodeUpdateSourceGeometry {
            get {
                return ResourceManager.GetString("DynamicImportWizard_ImportAction_GeocodeUpdateSourceGeometry", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_ImportAction_Import {
            get {
                return ResourceManager.GetString("DynamicImportWizard_ImportAction_Import", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_ImportAction_Title {
            get {
                return ResourceManager.GetString("DynamicImportWizard_ImportAction_Title", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_ImportFinished_Description {
            get {
                return ResourceManager.GetString("DynamicImportWizard_ImportFinished_Description", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_ImportFinished_Title {
            get {
                return ResourceManager.GetString("DynamicImportWizard_ImportFinished_Title", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_MatchColumns_Description {
            get {
                return ResourceManager.GetString("DynamicImportWizard_MatchColumns_Description", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_MatchColumns_Title {
            get {
                return ResourceManager.GetString("DynamicImportWizard_MatchColumns_Title", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_MultipleGeocodersAreSlow {
            get {
                return ResourceManager.GetString("DynamicImportWizard_MultipleGeocodersAreSlow", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_NoValueChosen {
            get {
                return ResourceManager.GetString("DynamicImportWizard_NoValueChosen", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_UpdateGeocode_Description {
            get {
                return ResourceManager.GetString("DynamicImportWizard_UpdateGeocode_Description", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizard_UpdateGeocode_Title {
            get {
                return ResourceManager.GetString("DynamicImportWizard_UpdateGeocode_Title", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizardStatus {
            get {
                return ResourceManager.GetString("DynamicImportWizardStatus", resourceCulture);
            }
        }
        
        internal static string DynamicImportWizardStatusCreatingIndex {
            get {
                return ResourceManager.GetString("DynamicImportWizardStatusCreatingIndex", resourceCulture);
            }
        }
        
        internal static string ElementExplanation {
            get {
                return ResourceManager.GetString("ElementExplanation", resourceCulture);
            }
        }
        
        internal static string Elements {
            get {
                return ResourceManager.GetString("Elements", resourceCulture);
            }
        }
        
        internal static string Ellipse {
            get {
                return ResourceManager.GetString("Ellipse", resourceCulture);
            }
        }
        
        internal static string ProjectStructureDescription {
            get {
                return ResourceManager.GetString("ProjectStructureDescription", resourceCulture);
            }
        }
        
        internal static string Rectangle {
            get {
                return ResourceManager.GetString("Rectangle", resourceCulture);
            }
        }
        
        internal static string RoundedRectangle {
            get {
                return ResourceManager.GetString("RoundedRectangle", resourceCulture);
            }
        }
        
        internal static string EmfDescription {
            get {
                return ResourceManager.GetString("EmfDescription", resourceCulture);
            }
        }
        
        internal static string EndCityColumnName {
            get {
                return ResourceManager.GetString("EndCityColumnName", resourceCulture);
            }
        }
        
        internal static string EndMatchColumnName {
            get {
                return ResourceManager.GetString("EndMatchColumnName", resourceCulture);
            }
        }
        
        internal static string EndStreetColumnName {
            get {
                return ResourceManager.GetString("EndStreetColumnName", resourceCulture);
            }
        }
        
        internal static string EndXColumnName {
            get {
                return ResourceManager.GetString("EndXColumnName", resourceCulture);
            }
        }
        
        internal static string EndYColumnName {
            get {
                return ResourceManager.GetString("EndYColumnName", resourceCulture);
            }
        }
        
        internal static string EndZipColumnName {
            get {
                return ResourceManager.GetString("EndZipColumnName", resourceCulture);
            }
        }
        
        internal static string EnterNewColumnName {
            get {
                return ResourceManager.GetString("EnterNewColumnName", resourceCulture);
            }
        }
        
        internal static string EnumValue_OnOffBool_Off {
            get {
                return ResourceManager.GetString("EnumValue_OnOffBool_Off", resourceCulture);
            }
        }
    }
}
