namespace SymeLor.GeoMarketing.Gui
{
    using System;

    internal partial class GuiStrings {

        internal static string Msg_LoadCategoriesFailed {
            get {
                return ResourceManager.GetString("Msg_LoadCategoriesFailed", resourceCulture);
            }
        }

        internal static string Msg_LoadPluginFailed {
            get {
                return ResourceManager.GetString("Msg_LoadPluginFailed", resourceCulture);
            }
        }

        internal static string Msg_LocationRanking_NoZonesCreated {
            get {
                return ResourceManager.GetString("Msg_LocationRanking_NoZonesCreated", resourceCulture);
            }
        }

        internal static string Msg_NoColumnsSelected {
            get {
                return ResourceManager.GetString("Msg_NoColumnsSelected", resourceCulture);
            }
        }

        internal static string Msg_NoDataLayers {
            get {
                return ResourceManager.GetString("Msg_NoDataLayers", resourceCulture);
            }
        }

        internal static string Msg_NoOwnerLayer {
            get {
                return ResourceManager.GetString("Msg_NoOwnerLayer", resourceCulture);
            }
        }

        internal static string Msg_NoPointLayerInProject {
            get {
                return ResourceManager.GetString("Msg_NoPointLayerInProject", resourceCulture);
            }
        }

        internal static string Msg_NoPolygonLayerInProject {
            get {
                return ResourceManager.GetString("Msg_NoPolygonLayerInProject", resourceCulture);
            }
        }

        internal static string Msg_NoPrinter {
            get {
                return ResourceManager.GetString("Msg_NoPrinter", resourceCulture);
            }
        }

        internal static string Msg_NoPrintPreview {
            get {
                return ResourceManager.GetString("Msg_NoPrintPreview", resourceCulture);
            }
        }

        internal static string Msg_NoProjectOpen {
            get {
                return ResourceManager.GetString("Msg_NoProjectOpen", resourceCulture);
            }
        }

        internal static string Msg_NoRegionLayerForUpdate {
            get {
                return ResourceManager.GetString("Msg_NoRegionLayerForUpdate", resourceCulture);
            }
        }

        internal static string Msg_NoRoutingProviders {
            get {
                return ResourceManager.GetString("Msg_NoRoutingProviders", resourceCulture);
            }
        }

        internal static string Msg_NothingSelected {
            get {
                return ResourceManager.GetString("Msg_NothingSelected", resourceCulture);
            }
        }

        internal static string Msg_NoValidLayerForShadingWizard {
            get {
                return ResourceManager.GetString("Msg_NoValidLayerForShadingWizard", resourceCulture);
            }
        }

        internal static string Msg_NoValidPrinter {
            get {
                return ResourceManager.GetString("Msg_NoValidPrinter", resourceCulture);
            }
        }

        internal static string Msg_ObjectOrNewOwnerLocked {
            get {
                return ResourceManager.GetString("Msg_ObjectOrNewOwnerLocked", resourceCulture);
            }
        }

        internal static string Msg_OverwriteFile {
            get {
                return ResourceManager.GetString("Msg_OverwriteFile", resourceCulture);
            }
        }

        internal static string Msg_PreDeleteLayerObjects {
            get {
                return ResourceManager.GetString("Msg_PreDeleteLayerObjects", resourceCulture);
            }
        }

        internal static string Msg_PreOverwriteIds {
            get {
                return ResourceManager.GetString("Msg_PreOverwriteIds", resourceCulture);
            }
        }

        internal static string Msg_ProjectFileInsufficientAccessRights {
            get {
                return ResourceManager.GetString("Msg_ProjectFileInsufficientAccessRights", resourceCulture);
            }
        }

        internal static string Msg_ProjectFilenameRequired {
            get {
                return ResourceManager.GetString("Msg_ProjectFilenameRequired", resourceCulture);
            }
        }

        internal static string Msg_ProjectFileReadOnly {
            get {
                return ResourceManager.GetString("Msg_ProjectFileReadOnly", resourceCulture);
            }
        }

        internal static string Msg_ProjectFileSharingViolation {
            get {
                return ResourceManager.GetString("Msg_ProjectFileSharingViolation", resourceCulture);
            }
        }

        internal static string Msg_ProjectFileVersionTooHigh {
            get {
                return ResourceManager.GetString("Msg_ProjectFileVersionTooHigh", resourceCulture);
            }
        }

        internal static string Msg_ProjectFileVersionTooLow {
            get {
                return ResourceManager.GetString("Msg_ProjectFileVersionTooLow", resourceCulture);
            }
        }

        internal static string Msg_ReorgFailed {
            get {
                return ResourceManager.GetString("Msg_ReorgFailed", resourceCulture);
            }
        }

        internal static string Msg_ReorgFailed_ProjectNotExclusiveOpen {
            get {
                return ResourceManager.GetString("Msg_ReorgFailed_ProjectNotExclusiveOpen", resourceCulture);
            }
        }

        internal static string Msg_ReorgFailed_ResourceIsOpen {
            get {
                return ResourceManager.GetString("Msg_ReorgFailed_ResourceIsOpen", resourceCulture);
            }
        }

        internal static string Msg_SelectProjectFile {
            get {
                return ResourceManager.GetString("Msg_SelectProjectFile", resourceCulture);
            }
        }

        internal static string Msg_UnknownException {
            get {
                return ResourceManager.GetString("Msg_UnknownException", resourceCulture);
            }
        }

        internal static string Msg_UpdateProjectLayer_NoProjectOpen {
            get {
                return ResourceManager.GetString("Msg_UpdateProjectLayer_NoProjectOpen", resourceCulture);
            }
        }

        internal static string Msg_ValueChangeNotAllowed_ObjectIsLocked {
            get {
                return ResourceManager.GetString("Msg_ValueChangeNotAllowed_ObjectIsLocked", resourceCulture);
            }
        }

        internal static string MsgAdjustColumnLength {
            get {
                return ResourceManager.GetString("MsgAdjustColumnLength", resourceCulture);
            }
        }

        internal static string MsgHeader_ChangeToIndividual {
            get {
                return ResourceManager.GetString("MsgHeader_ChangeToIndividual", resourceCulture);
            }
        }

        internal static string MsgStartImporterNoLayerSelected {
            get {
                return ResourceManager.GetString("MsgStartImporterNoLayerSelected", resourceCulture);
            }
        }

        internal static string MsgTitle_Error {
            get {
                return ResourceManager.GetString("MsgTitle_Error", resourceCulture);
            }
        }

        internal static string MsgTitle_InvalidFormula {
            get {
                return ResourceManager.GetString("MsgTitle_InvalidFormula", resourceCulture);
            }
        }

        internal static string MsgTitle_Question {
            get {
                return ResourceManager.GetString("MsgTitle_Question", resourceCulture);
            }
        }

        internal static string MsgTitle_Warning {
            get {
                return ResourceManager.GetString("MsgTitle_Warning", resourceCulture);
            }
        }

        internal static string MsgWrongBaseLayerType {
            get {
                return ResourceManager.GetString("MsgWrongBaseLayerType", resourceCulture);
            }
        }

        internal static string MultiCount {
            get {
                return ResourceManager.GetString("MultiCount", resourceCulture);
            }
        }

        internal static string MultiCount25D {
            get {
                return ResourceManager.GetString("MultiCount25D", resourceCulture);
            }
        }

        internal static string MyLocation {
            get {
                return ResourceManager.GetString("MyLocation", resourceCulture);
            }
        }

        internal static string MyLocationGroupDataDisplay {
            get {
                return ResourceManager.GetString("MyLocationGroupDataDisplay", resourceCulture);
            }
        }

        internal static string MyLocationGroupDataSource {
            get {
                return ResourceManager.GetString("MyLocationGroupDataSource", resourceCulture);
            }
        }

        internal static string MyLocationGroupGenerate {
            get {
                return ResourceManager.GetString("MyLocationGroupGenerate", resourceCulture);
            }
        }

        internal static string MyLocationGroupLayerObjects {
            get {
                return ResourceManager.GetString("MyLocationGroupLayerObjects", resourceCulture);
            }
        }

        internal static string MyLocationGroupLocationStrategy {
            get {
                return ResourceManager.GetString("MyLocationGroupLocationStrategy", resourceCulture);
            }
        }

        internal static string MyLocationGroupMap {
            get {
                return ResourceManager.GetString("MyLocationGroupMap", resourceCulture);
            }
        }

        internal static string MyLocationGroupOutput {
            get {
                return ResourceManager.GetString("MyLocationGroupOutput", resourceCulture);
            }
        }

        internal static string MyLocationGroupTools {
            get {
                return ResourceManager.GetString("MyLocationGroupTools", resourceCulture);
            }
        }

        internal static string MyMap {
            get {
                return ResourceManager.GetString("MyMap", resourceCulture);
            }
        }

        internal static string MyMapGroupAnalysis {
            get {
                return ResourceManager.GetString("MyMapGroupAnalysis", resourceCulture);
            }
        }

        internal static string MyMapGroupDataSource {
            get {
                return ResourceManager.GetString("MyMapGroupDataSource", resourceCulture);
            }
        }

        internal static string MyMapGroupDocument {
            get {
                return ResourceManager.GetString("MyMapGroupDocument", resourceCulture);
            }
        }

        internal static string MyMapGroupFilter {
            get {
                return ResourceManager.GetString("MyMapGroupFilter", resourceCulture);
            }
        }

        internal static string MyMapGroupMap {
            get {
                return ResourceManager.GetString("MyMapGroupMap", resourceCulture);
            }
        }

        internal static string MyMapGroupOutput {
            get {
                return ResourceManager.GetString("MyMapGroupOutput", resourceCulture);
            }
        }

        internal static string MyPersonal {
            get {
                return ResourceManager.GetString("MyPersonal", resourceCulture);
            }
        }

        internal static string MyPersonalGroupDataSource {
            get {
                return ResourceManager.GetString("MyPersonalGroupDataSource", resourceCulture);
            }
        }

        internal static string MyPersonalGroupMap {
            get {
                return ResourceManager.GetString("MyPersonalGroupMap", resourceCulture);
            }
        }

        internal static string MyPersonalGroupMyOwnTools {
            get {
                return ResourceManager.GetString("MyPersonalGroupMyOwnTools", resourceCulture);
            }
        }

        internal static string MyPersonalGroupOutput {
            get {
                return ResourceManager.GetString("MyPersonalGroupOutput", resourceCulture);
            }
        }

        internal static string MyTerritory {
            get {
                return ResourceManager.GetString("MyTerritory", resourceCulture);
            }
        }

        internal static string MyTerritoryGroupAggregation {
            get {
                return ResourceManager.GetString("MyTerritoryGroupAggregation", resourceCulture);
            }
        }

        internal static string MyTerritoryGroupDataSource {
            get {
                return ResourceManager.GetString("MyTerritoryGroupDataSource", resourceCulture);
            }
        }

        internal static string MyTerritoryGroupLayerObjects {
            get {
                return ResourceManager.GetString("MyTerritoryGroupLayerObjects", resourceCulture);
            }
        }

        internal static string MyTerritoryGroupMap {
            get {
                return ResourceManager.GetString("MyTerritoryGroupMap", resourceCulture);
            }
        }

        internal static string MyTerritoryGroupOutput {
            get {
                return ResourceManager.GetString("MyTerritoryGroupOutput", resourceCulture);
            }
        }

        internal static string MyTerritoryGroupPlanning {
            get {
                return ResourceManager.GetString("MyTerritoryGroupPlanning", resourceCulture);
            }
        }

        internal static string MyTerritoryGroupTerritoryStructure {
            get {
                return ResourceManager.GetString("MyTerritoryGroupTerritoryStructure", resourceCulture);
            }
        }

        internal static string MyTerritoryGroupTools {
            get {
                return ResourceManager.GetString("MyTerritoryGroupTools", resourceCulture);
            }
        }

        internal static string NewBookmarkNoName {
            get {
                return ResourceManager.GetString("NewBookmarkNoName", resourceCulture);
            }
        }

        internal static string NewCircleLayerName {
            get {
                return ResourceManager.GetString("NewCircleLayerName", resourceCulture);
            }
        }

        internal static string NewColorRamp {
            get {
                return ResourceManager.GetString("NewColorRamp", resourceCulture);
            }
        }

        internal static string NewColumnDialogTitle {
            get {
                return ResourceManager.GetString("NewColumnDialogTitle", resourceCulture);
            }
        }

        internal static string NewColumnDotDotDot {
            get {
                return ResourceManager.GetString("NewColumnDotDotDot", resourceCulture);
            }
        }

        internal static string NewDistanceMatrixName {
            get {
                return ResourceManager.GetString("NewDistanceMatrixName", resourceCulture);
            }
        }

        internal static string NewFolderName {
            get {
                return ResourceManager.GetString("NewFolderName", resourceCulture);
            }
        }

        internal static string NewGridLayer {
            get {
                return ResourceManager.GetString("NewGridLayer", resourceCulture);
            }
        }

        internal static string NewGridLayerName {
            get {
                return ResourceManager.GetString("NewGridLayerName", resourceCulture);
            }
        }

        internal static string NewLayoutWithDefaultMapName {
            get {
                return ResourceManager.GetString("NewLayoutWithDefaultMapName", resourceCulture);
            }
        }

        internal static string NewLine {
            get {
                return ResourceManager.GetString("NewLine", resourceCulture);
            }
        }

        internal static string NewLineCaption {
            get {
                return ResourceManager.GetString("NewLineCaption", resourceCulture);
            }
        }

        internal static string NewPoint {
            get {
                return ResourceManager.GetString("NewPoint", resourceCulture);
            }
        }

        internal static string NewPointCaption {
            get {
                return ResourceManager.GetString("NewPointCaption", resourceCulture);
            }
        }

        internal static string NewProject {
            get {
                return ResourceManager.GetString("NewProject", resourceCulture);
            }
        }

        internal static string NewProjectCaption {
            get {
                return ResourceManager.GetString("NewProjectCaption", resourceCulture);
            }
        }

        internal static string NewSlideshow {
            get {
                return ResourceManager.GetString("NewSlideshow", resourceCulture);
            }
        }

        internal static string NewTableFormat {
            get {
                return ResourceManager.GetString("NewTableFormat", resourceCulture);
            }
        }

        internal static string NewZoneAreaLayer {
            get {
                return ResourceManager.GetString("NewZoneAreaLayer", resourceCulture);
            }
        }

        internal static string NewZoneAreaLayerName {
            get {
                return ResourceManager.GetString("NewZoneAreaLayerName", resourceCulture);
            }
        }

        internal static string NoAddressColumn {
            get {
                return ResourceManager.GetString("NoAddressColumn", resourceCulture);
            }
        }

        internal static string NoBackgroundProjectsAvailable {
            get {
                return ResourceManager.GetString("NoBackgroundProjectsAvailable", resourceCulture);
            }
        }

        internal static string NoColsAdded {
            get {
                return ResourceManager.GetString("NoColsAdded", resourceCulture);
            }
        }

        internal static string NoColsAddedCaption {
            get {
                return ResourceManager.GetString("NoColsAddedCaption", resourceCulture);
            }
        }

        internal static string NoColumnChosen {
            get {
                return ResourceManager.GetString("NoColumnChosen", resourceCulture);
            }
        }

        internal static string NoColumnChosenOnlyGeocoder {
            get {
                return ResourceManager.GetString("NoColumnChosenOnlyGeocoder", resourceCulture);
            }
        }

        internal static string NoColumnChosenOnlyPlz {
            get {
                return ResourceManager.GetString("NoColumnChosenOnlyPlz", resourceCulture);
            }
        }

        internal static string NoColumnChosenPlzOrAll {
            get {
                return ResourceManager.GetString("NoColumnChosenPlzOrAll", resourceCulture);
            }
        }

        internal static string NoColumnFound {
            get {
                return ResourceManager.GetString("NoColumnFound", resourceCulture);
            }
        }

        internal static string NoColumns {
            get {
                return ResourceManager.GetString("NoColumns", resourceCulture);
            }
        }

        internal static string NoColumnsClose {
            get {
                return ResourceManager.GetString("NoColumnsClose", resourceCulture);
            }
        }

        internal static string NoColumnsSelected {
            get {
                return ResourceManager.GetString("NoColumnsSelected", resourceCulture);
            }
        }

        internal static string NoDataLayersInProject {
            get {
                return ResourceManager.GetString("NoDataLayersInProject", resourceCulture);
            }
        }

        internal static string NoGeocodeColumn {
            get {
                return ResourceManager.GetString("NoGeocodeColumn", resourceCulture);
            }
        }

        internal static string NoGeocodeMatchlayer {
            get {
                return ResourceManager.GetString("NoGeocodeMatchlayer", resourceCulture);
            }
        }

        internal static string NoGeocoder {
            get {
                return ResourceManager.GetString("NoGeocoder", resourceCulture);
            }
        }

        internal static string NoGotoResult {
            get {
                return ResourceManager.GetString("NoGotoResult", resourceCulture);
            }
        }

        internal static string NoGroupColumn {
            get {
                return ResourceManager.GetString("NoGroupColumn", resourceCulture);
            }
        }

        internal static string NoLabelFontMinSize {
            get {
                return ResourceManager.GetString("NoLabelFontMinSize", resourceCulture);
            }
        }

        internal static string NoLayerForLocationAllocation {
            get {
                return ResourceManager.GetString("NoLayerForLocationAllocation", resourceCulture);
            }
        }

        internal static string NoLocations {
            get {
                return ResourceManager.GetString("NoLocations", resourceCulture);
            }
        }

        internal static string NoMapsInLayoutForLegend {
            get {
                return ResourceManager.GetString("NoMapsInLayoutForLegend", resourceCulture);
            }
        }

        internal static string NoMapsInLayoutForMapScale {
            get {
                return ResourceManager.GetString("NoMapsInLayoutForMapScale", resourceCulture);
            }
        }

        internal static string NoMapsInLayoutForNorthArrow {
            get {
                return ResourceManager.GetString("NoMapsInLayoutForNorthArrow", resourceCulture);
            }
        }

        internal static string NoMatchCol {
            get {
                return ResourceManager.GetString("NoMatchCol", resourceCulture);
            }
        }

        internal static string NoMatchColTitle {
            get {
                return ResourceManager.GetString("NoMatchColTitle", resourceCulture);
            }
        }

        internal static string NoMatchColumn {
            get {
                return ResourceManager.GetString("NoMatchColumn", resourceCulture);
            }
        }

        internal static string NoMatchingLayersInProject {
            get {
                return ResourceManager.GetString("NoMatchingLayersInProject", resourceCulture);
            }
        }

        internal static string NoNumericColumnFound {
            get {
                return ResourceManager.GetString("NoNumericColumnFound", resourceCulture);
            }
        }

        internal static string NoNumericColumnFoundHeader {
            get {
                return ResourceManager.GetString("NoNumericColumnFoundHeader", resourceCulture);
            }
        }

        internal static string NoPointLayerFound {
            get {
                return ResourceManager.GetString("NoPointLayerFound", resourceCulture);
            }
        }

        internal static string NoPointLayerPresent {
            get {
                return ResourceManager.GetString("NoPointLayerPresent", resourceCulture);
            }
        }

        internal static string NoPolygonLayersFound {
            get {
                return ResourceManager.GetString("NoPolygonLayersFound", resourceCulture);
            }
        }

        internal static string NoPolygonLayersWithDataFound {
            get {
                return ResourceManager.GetString("NoPolygonLayersWithDataFound", resourceCulture);
            }
        }

        internal static string NoPolygonOrPointLayersWithDataFound {
            get {
                return ResourceManager.GetString("NoPolygonOrPointLayersWithDataFound", resourceCulture);
            }
        }

        internal static string NoReplaceOnLockedColumn {
            get {
                return ResourceManager.GetString("NoReplaceOnLockedColumn", resourceCulture);
            }
        }

        internal static string NoResultFilesWritten {
            get {
                return ResourceManager.GetString("NoResultFilesWritten", resourceCulture);
            }
        }

        internal static string NorthArrowElement {
            get {
                return ResourceManager.GetString("NorthArrowElement", resourceCulture);
            }
        }

        internal static string NoSearchableBackgroundMapContained {
            get {
                return ResourceManager.GetString("NoSearchableBackgroundMapContained", resourceCulture);
            }
        }

        internal static string NoStringPresent {
            get {
                return ResourceManager.GetString("NoStringPresent", resourceCulture);
            }
        }

        internal static string NoStringPresentCaption {
            get {
                return ResourceManager.GetString("NoStringPresentCaption", resourceCulture);
            }
        }

        internal static string NoTableDataInClipboard {
            get {
                return ResourceManager.GetString("NoTableDataInClipboard", resourceCulture);
            }
        }

        internal static string NotANumberCaption {
            get {
                return ResourceManager.GetString("NotANumberCaption", resourceCulture);
            }
        }

        internal static string NoTargetColumnSelected {
            get {
                return ResourceManager.GetString("NoTargetColumnSelected", resourceCulture);
            }
        }

        internal static string notConnected {
            get {
                return ResourceManager.GetString("notConnected", resourceCulture);
            }
        }

        internal static string NotEnoughLayersForTransfer {
            get {
                return ResourceManager.GetString("NotEnoughLayersForTransfer", resourceCulture);
            }
        }

        internal static string NoTextSeparator {
            get {
                return ResourceManager.GetString("NoTextSeparator", resourceCulture);
            }
        }

        internal static string NumberOfDistricts {
            get {
                return ResourceManager.GetString("NumberOfDistricts", resourceCulture);
            }
        }

        internal static string NumberOfElements {
            get {
                return ResourceManager.GetString("NumberOfElements", resourceCulture);
            }
        }

        internal static string NumberOfImportedObjects {
            get {
                return ResourceManager.GetString("NumberOfImportedObjects", resourceCulture);
            }
        }

        internal static string Object {
            get {
                return ResourceManager.GetString("Object", resourceCulture);
            }
        }

        internal static string ObjectLegendSubtitle {
            get {
                return ResourceManager.GetString("ObjectLegendSubtitle", resourceCulture);
            }
        }

        internal static string ObjectLegendTitle {
            get {
                return ResourceManager.GetString("ObjectLegendTitle", resourceCulture);
            }
        }

        internal static string ObjectProp_MapControlItem_HasConstantFonts {
            get {
                return ResourceManager.GetString("ObjectProp_MapControlItem_HasConstantFonts", resourceCulture);
            }
        }

        internal static string ObjectProp_MapControlItem_HasConstantPens {
            get {
                return ResourceManager.GetString("ObjectProp_MapControlItem_HasConstantPens", resourceCulture);
            }
        }

        internal static string ObjectProp_MapControlItem_HasConstantSymbols {
            get {
                return ResourceManager.GetString("ObjectProp_MapControlItem_HasConstantSymbols", resourceCulture);
            }
        }

        internal static string ObjectProp_MapControlItem_LabelColumnKeys {
            get {
                return ResourceManager.GetString("ObjectProp_MapControlItem_LabelColumnKeys", resourceCulture);
            }
        }

        internal static string ObjectProp_MapControlItem_LabelOverlappingControlActive {
            get {
                return ResourceManager.GetString("ObjectProp_MapControlItem_LabelOverlappingControlActive", resourceCulture);
            }
        }

        internal static string ObjectProp_MapControlItem_LabelVisibility {
            get {
                return ResourceManager.GetString("ObjectProp_MapControlItem_LabelVisibility", resourceCulture);
            }
        }

        internal static string ObjectProp_MapControlItem_LabelVisibility_FromScale {
            get {
                return ResourceManager.GetString("ObjectProp_MapControlItem_LabelVisibility_FromScale", resourceCulture);
            }
        }

        internal static string ObjectProp_MapControlItem_LabelVisibility_ToScale {
            get {
                return ResourceManager.GetString("ObjectProp_MapControlItem_LabelVisibility_ToScale", resourceCulture);
            }
        }

        internal static string ObjectProp_MapControlItem_LegendVisible {
            get {
                return ResourceManager.GetString("ObjectProp_MapControlItem_LegendVisible", resourceCulture);
            }
        }

        internal static string ObjectProp_MapControlItem_MinimumLabelDistance {
            get {
                return ResourceManager.GetString("ObjectProp_MapControlItem_MinimumLabelDistance", resourceCulture);
            }
        }

        internal static string ObjectProp_MapControlItem_Name {
            get {
                return ResourceManager.GetString("ObjectProp_MapControlItem_Name", resourceCulture);
            }
        }

        internal static string ObjectProp_MapControlItem_ObjectVisibility {
            get {
                return ResourceManager.GetString("ObjectProp_MapControlItem_ObjectVisibility", resourceCulture);
            }
        }

        internal static string ObjectProp_MapControlItem_ObjectVisibility_FromScale {
            get {
                return ResourceManager.GetString("ObjectProp_MapControlItem_ObjectVisibility_FromScale", resourceCulture);
            }
        }

        internal static string ObjectProp_MapControlItem_ObjectVisibility_ToScale {
            get {
                return ResourceManager.GetString("ObjectProp_MapControlItem_ObjectVisibility_ToScale", resourceCulture);
            }
        }

        internal static string ObjectProp_MapControlItem_QuickInfoColumnKeys {
            get {
                return ResourceManager.GetString("ObjectProp_MapControlItem_QuickInfoColumnKeys", resourceCulture);
            }
        }

        internal static string ObjectProp_MapControlItem_Shading {
            get {
                return ResourceManager.GetString("ObjectProp_MapControlItem_Shading", resourceCulture);
            }
        }

        internal static string ObjectProp_MapControlItem_ShowLabelsOnTop {
            get {
                return ResourceManager.GetString("ObjectProp_MapControlItem_ShowLabelsOnTop", resourceCulture);
            }
        }

        internal static string ObjectProp_MapControlItem_Skin {
            get {
                return ResourceManager.GetString("ObjectProp_MapControlItem_Skin", resourceCulture);
            }
        }

        internal static string ObjectProp_MapControlItem_Type {
            get {
                return ResourceManager.GetString("ObjectProp_MapControlItem_Type", resourceCulture);
            }
        }

        internal static string ObjectProp_MapControlItem_Visible {
            get {
                return ResourceManager.GetString("ObjectProp_MapControlItem_Visible", resourceCulture);
            }
        }

        internal static string Objects {
            get {
                return ResourceManager.GetString("Objects", resourceCulture);
            }
        }

        internal static string ODBCSource {
            get {
                return ResourceManager.GetString("ODBCSource", resourceCulture);
            }
        }

        internal static string OLE_Element {
            get {
                return ResourceManager.GetString("OLE_Element", resourceCulture);
            }
        }

        internal static string OneNumericColumnNeeded {
            get {
                return ResourceManager.GetString("OneNumericColumnNeeded", resourceCulture);
            }
        }

        internal static string OneNumericColumnNeededCaption {
            get {
                return ResourceManager.GetString("OneNumericColumnNeededCaption", resourceCulture);
            }
        }

        internal static string OnePixel {
            get {
                return ResourceManager.GetString("OnePixel", resourceCulture);
            }
        }

        internal static string OnlyOneTocAllowed {
            get {
                return ResourceManager.GetString("OnlyOneTocAllowed", resourceCulture);
            }
        }

        internal static string OnlyTableValues {
            get {
                return ResourceManager.GetString("OnlyTableValues", resourceCulture);
            }
        }

        internal static string OpenDocTabControl_Tooltip_Left {
            get {
                return ResourceManager.GetString("OpenDocTabControl_Tooltip_Left", resourceCulture);
            }
        }

        internal static string OpenDocTabControl_Tooltip_Open {
            get {
                return ResourceManager.GetString("OpenDocTabControl_Tooltip_Open", resourceCulture);
            }
        }

        internal static string OpenDocTabControl_Tooltip_Right {
            get {
                return ResourceManager.GetString("OpenDocTabControl_Tooltip_Right", resourceCulture);
            }
        }

        internal static string OpenImportCaption {
            get {
                return ResourceManager.GetString("OpenImportCaption", resourceCulture);
            }
        }

        internal static string OtherCategoryMode_BelowFrequency {
            get {
                return ResourceManager.GetString("OtherCategoryMode_BelowFrequency", resourceCulture);
            }
        }

        internal static string OtherCategoryMode_BelowMostFrequent {
            get {
                return ResourceManager.GetString("OtherCategoryMode_BelowMostFrequent", resourceCulture);
            }
        }

        internal static string OtherCategoryMode_None {
            get {
                return ResourceManager.GetString("OtherCategoryMode_None", resourceCulture);
            }
        }

        internal static string OtherFiles {
            get {
                return ResourceManager.GetString("OtherFiles", resourceCulture);
            }
        }

        internal static string Others {
            get {
                return ResourceManager.GetString("Others", resourceCulture);
            }
        }

        internal static string OutOfMemoryDescription {
            get {
                return ResourceManager.GetString("OutOfMemoryDescription", resourceCulture);
            }
        }

        internal static string OutOfMemoryExceptionText {
            get {
                return ResourceManager.GetString("OutOfMemoryExceptionText", resourceCulture);
            }
        }

        internal static string OutOfMemoryTitle {
            get {
                return ResourceManager.GetString("OutOfMemoryTitle", resourceCulture);
            }
        }

        internal static string Overview {
            get {
                return ResourceManager.GetString("Overview", resourceCulture);
            }
        }

        internal static string OverviewMap {
            get {
                return ResourceManager.GetString("OverviewMap", resourceCulture);
            }
        }

        internal static string Overwrite {
            get {
                return ResourceManager.GetString("Overwrite", resourceCulture);
            }
        }

        internal static string PageCannotBeDuplicated {
            get {
                return ResourceManager.GetString("PageCannotBeDuplicated", resourceCulture);
            }
        }

        internal static string PageNumbering {
            get {
                return ResourceManager.GetString("PageNumbering", resourceCulture);
            }
        }

        internal static string PageNumberingSection {
            get {
                return ResourceManager.GetString("PageNumberingSection", resourceCulture);
            }
        }

        internal static string PaletteFileInvalid {
            get {
                return ResourceManager.GetString("PaletteFileInvalid", resourceCulture);
            }
        }

        internal static string ParagraphStyleDefault {
            get {
                return ResourceManager.GetString("ParagraphStyleDefault", resourceCulture);
            }
        }

        internal static string ParagraphStyleHeading1 {
            get {
                return ResourceManager.GetString("ParagraphStyleHeading1", resourceCulture);
            }
        }

        internal static string ParagraphStyleHeading2 {
            get {
                return ResourceManager.GetString("ParagraphStyleHeading2", resourceCulture);
            }
        }

        internal static string ParagraphStyleHeading3 {
            get {
                return ResourceManager.GetString("ParagraphStyleHeading3", resourceCulture);
            }
        }

        internal static string ParagraphStyleHeading4 {
            get {
                return ResourceManager.GetString("ParagraphStyleHeading4", resourceCulture);
            }
        }

        internal static string ParagraphStyleHeading5 {
            get {
                return ResourceManager.GetString("ParagraphStyleHeading5", resourceCulture);
            }
        }

        internal static string ParameterizedLayoutName {
            get {
                return ResourceManager.GetString("ParameterizedLayoutName", resourceCulture);
            }
        }

        internal static string PdfDescription {
            get {
                return ResourceManager.GetString("PdfDescription", resourceCulture);
            }
        }

        internal static string PdfExportManagerLayerTable {
            get {
                return ResourceManager.GetString("PdfExportManagerLayerTable", resourceCulture);
            }
        }

        internal static string PdfExportManagerPageNumberTemplate {
            get {
                return ResourceManager.GetString("PdfExportManagerPageNumberTemplate", resourceCulture);
            }
        }

        internal static string PdfReportCategory {
            get {
                return ResourceManager.GetString("PdfReportCategory", resourceCulture);
            }
        }

        internal static string PdfReportFooter {
            get {
                return ResourceManager.GetString("PdfReportFooter", resourceCulture);
            }
        }

        internal static string PdfReportKeywordsLayer {
            get {
                return ResourceManager.GetString("PdfReportKeywordsLayer", resourceCulture);
            }
        }
    }
}
