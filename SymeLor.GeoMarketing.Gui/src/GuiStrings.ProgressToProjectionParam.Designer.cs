namespace SymeLor.GeoMarketing.Gui {
    internal partial class GuiStrings {

        internal static string Progress_BuildImageMap {
            get {
                return ResourceManager.GetString("Progress_BuildImageMap", resourceCulture);
            }
        }
        
        internal static string Progress_BuildNetwork {
            get {
                return ResourceManager.GetString("Progress_BuildNetwork", resourceCulture);
            }
        }
        
        internal static string Progress_BuildRoutingTree {
            get {
                return ResourceManager.GetString("Progress_BuildRoutingTree", resourceCulture);
            }
        }
        
        internal static string Progress_CalcAllocationTable {
            get {
                return ResourceManager.GetString("Progress_CalcAllocationTable", resourceCulture);
            }
        }
        
        internal static string Progress_CalcDataOfSelectedObjects {
            get {
                return ResourceManager.GetString("Progress_CalcDataOfSelectedObjects", resourceCulture);
            }
        }
        
        internal static string Progress_CalcIsochrones {
            get {
                return ResourceManager.GetString("Progress_CalcIsochrones", resourceCulture);
            }
        }
        
        internal static string Progress_CalcRoutes {
            get {
                return ResourceManager.GetString("Progress_CalcRoutes", resourceCulture);
            }
        }
        
        internal static string Progress_CalcTrees {
            get {
                return ResourceManager.GetString("Progress_CalcTrees", resourceCulture);
            }
        }
        
        internal static string Progress_CalculateGrid {
            get {
                return ResourceManager.GetString("Progress_CalculateGrid", resourceCulture);
            }
        }
        
        internal static string Progress_ChangeColumnLength {
            get {
                return ResourceManager.GetString("Progress_ChangeColumnLength", resourceCulture);
            }
        }
        
        internal static string Progress_ChangeColumnType {
            get {
                return ResourceManager.GetString("Progress_ChangeColumnType", resourceCulture);
            }
        }
        
        internal static string Progress_CloseBackgroundMaps {
            get {
                return ResourceManager.GetString("Progress_CloseBackgroundMaps", resourceCulture);
            }
        }
        
        internal static string Progress_CollectSaveData {
            get {
                return ResourceManager.GetString("Progress_CollectSaveData", resourceCulture);
            }
        }
        
        internal static string Progress_CollectTemplates {
            get {
                return ResourceManager.GetString("Progress_CollectTemplates", resourceCulture);
            }
        }
        
        internal static string Progress_ComparPoints {
            get {
                return ResourceManager.GetString("Progress_ComparPoints", resourceCulture);
            }
        }
        
        internal static string Progress_CompressingProject {
            get {
                return ResourceManager.GetString("Progress_CompressingProject", resourceCulture);
            }
        }
        
        internal static string Progress_ComputeHuff {
            get {
                return ResourceManager.GetString("Progress_ComputeHuff", resourceCulture);
            }
        }
        
        internal static string Progress_ComputeLocationAllocation {
            get {
                return ResourceManager.GetString("Progress_ComputeLocationAllocation", resourceCulture);
            }
        }
        
        internal static string Progress_ComputePotential {
            get {
                return ResourceManager.GetString("Progress_ComputePotential", resourceCulture);
            }
        }
        
        internal static string Progress_ComputeReAllocation {
            get {
                return ResourceManager.GetString("Progress_ComputeReAllocation", resourceCulture);
            }
        }
        
        internal static string Progress_ComputeReAllocationBruttoChanges {
            get {
                return ResourceManager.GetString("Progress_ComputeReAllocationBruttoChanges", resourceCulture);
            }
        }
        
        internal static string Progress_ComputeStatistics {
            get {
                return ResourceManager.GetString("Progress_ComputeStatistics", resourceCulture);
            }
        }
        
        internal static string Progress_ConvertLayer {
            get {
                return ResourceManager.GetString("Progress_ConvertLayer", resourceCulture);
            }
        }
        
        internal static string Progress_ConvertLayout {
            get {
                return ResourceManager.GetString("Progress_ConvertLayout", resourceCulture);
            }
        }
        
        internal static string Progress_ConvertProject {
            get {
                return ResourceManager.GetString("Progress_ConvertProject", resourceCulture);
            }
        }
        
        internal static string Progress_ConvertToOwnerColumn {
            get {
                return ResourceManager.GetString("Progress_ConvertToOwnerColumn", resourceCulture);
            }
        }
        
        internal static string Progress_CookieCutting {
            get {
                return ResourceManager.GetString("Progress_CookieCutting", resourceCulture);
            }
        }
        
        internal static string Progress_CopyDataToTargetLayer {
            get {
                return ResourceManager.GetString("Progress_CopyDataToTargetLayer", resourceCulture);
            }
        }
        
        internal static string Progress_CopyGeoObjects {
            get {
                return ResourceManager.GetString("Progress_CopyGeoObjects", resourceCulture);
            }
        }
        
        internal static string Progress_CopyRegions {
            get {
                return ResourceManager.GetString("Progress_CopyRegions", resourceCulture);
            }
        }
        
        internal static string Progress_CorrectImportErrors {
            get {
                return ResourceManager.GetString("Progress_CorrectImportErrors", resourceCulture);
            }
        }
        
        internal static string Progress_CorrectPoints {
            get {
                return ResourceManager.GetString("Progress_CorrectPoints", resourceCulture);
            }
        }
        
        internal static string Progress_CorrectVoronoiLayer {
            get {
                return ResourceManager.GetString("Progress_CorrectVoronoiLayer", resourceCulture);
            }
        }
        
        internal static string Progress_CreateAllocatedLayer {
            get {
                return ResourceManager.GetString("Progress_CreateAllocatedLayer", resourceCulture);
            }
        }
        
        internal static string Progress_CreateAllocationChangeLayer {
            get {
                return ResourceManager.GetString("Progress_CreateAllocationChangeLayer", resourceCulture);
            }
        }
        
        internal static string Progress_CreateBackgroundMap {
            get {
                return ResourceManager.GetString("Progress_CreateBackgroundMap", resourceCulture);
            }
        }
        
        internal static string Progress_CreateCircles {
            get {
                return ResourceManager.GetString("Progress_CreateCircles", resourceCulture);
            }
        }
        
        internal static string Progress_CreateCoverageLayer {
            get {
                return ResourceManager.GetString("Progress_CreateCoverageLayer", resourceCulture);
            }
        }
        
        internal static string Progress_CreateCSVFile {
            get {
                return ResourceManager.GetString("Progress_CreateCSVFile", resourceCulture);
            }
        }
        
        internal static string Progress_CreateExcelWorksheet {
            get {
                return ResourceManager.GetString("Progress_CreateExcelWorksheet", resourceCulture);
            }
        }
        
        internal static string Progress_CreateFlagLayer {
            get {
                return ResourceManager.GetString("Progress_CreateFlagLayer", resourceCulture);
            }
        }
        
        internal static string Progress_CreateHtmlDatapages {
            get {
                return ResourceManager.GetString("Progress_CreateHtmlDatapages", resourceCulture);
            }
        }
        
        internal static string Progress_CreateHuffReport {
            get {
                return ResourceManager.GetString("Progress_CreateHuffReport", resourceCulture);
            }
        }
        
        internal static string Progress_CreateIsochronAreas {
            get {
                return ResourceManager.GetString("Progress_CreateIsochronAreas", resourceCulture);
            }
        }
        
        internal static string Progress_CreateLayout {
            get {
                return ResourceManager.GetString("Progress_CreateLayout", resourceCulture);
            }
        }
        
        internal static string Progress_CreateOwnerLayer {
            get {
                return ResourceManager.GetString("Progress_CreateOwnerLayer", resourceCulture);
            }
        }
        
        internal static string Progress_CreatePDF {
            get {
                return ResourceManager.GetString("Progress_CreatePDF", resourceCulture);
            }
        }
        
        internal static string Progress_CreatePotentialLayer {
            get {
                return ResourceManager.GetString("Progress_CreatePotentialLayer", resourceCulture);
            }
        }
        
        internal static string Progress_CreateReAllocationLayer {
            get {
                return ResourceManager.GetString("Progress_CreateReAllocationLayer", resourceCulture);
            }
        }
        
        internal static string Progress_CreateRightsColumns {
            get {
                return ResourceManager.GetString("Progress_CreateRightsColumns", resourceCulture);
            }
        }
        
        internal static string Progress_CreateSearchIndex {
            get {
                return ResourceManager.GetString("Progress_CreateSearchIndex", resourceCulture);
            }
        }
        
        internal static string Progress_CreateStatisticalReport {
            get {
                return ResourceManager.GetString("Progress_CreateStatisticalReport", resourceCulture);
            }
        }
        
        internal static string Progress_CreateSVG {
            get {
                return ResourceManager.GetString("Progress_CreateSVG", resourceCulture);
            }
        }
        
        internal static string Progress_CreateTempRCI {
            get {
                return ResourceManager.GetString("Progress_CreateTempRCI", resourceCulture);
            }
        }
        
        internal static string Progress_CreateVoronoiLayer {
            get {
                return ResourceManager.GetString("Progress_CreateVoronoiLayer", resourceCulture);
            }
        }
        
        internal static string Progress_CreateZoneLayer {
            get {
                return ResourceManager.GetString("Progress_CreateZoneLayer", resourceCulture);
            }
        }
        
        internal static string Progress_DeleteAggregation {
            get {
                return ResourceManager.GetString("Progress_DeleteAggregation", resourceCulture);
            }
        }
        
        internal static string Progress_DeleteObjects {
            get {
                return ResourceManager.GetString("Progress_DeleteObjects", resourceCulture);
            }
        }
        
        internal static string Progress_DetermineZoneBorders {
            get {
                return ResourceManager.GetString("Progress_DetermineZoneBorders", resourceCulture);
            }
        }
        
        internal static string Progress_DirectRoute {
            get {
                return ResourceManager.GetString("Progress_DirectRoute", resourceCulture);
            }
        }
        
        internal static string Progress_DirectRouteSingle {
            get {
                return ResourceManager.GetString("Progress_DirectRouteSingle", resourceCulture);
            }
        }
        
        internal static string Progress_DistributePolygonPotential {
            get {
                return ResourceManager.GetString("Progress_DistributePolygonPotential", resourceCulture);
            }
        }
        
        internal static string Progress_DistrictAreaWeight {
            get {
                return ResourceManager.GetString("Progress_DistrictAreaWeight", resourceCulture);
            }
        }
        
        internal static string Progress_DistrictAssignSubstitutes {
            get {
                return ResourceManager.GetString("Progress_DistrictAssignSubstitutes", resourceCulture);
            }
        }
        
        internal static string Progress_DistrictAutoNameOwners {
            get {
                return ResourceManager.GetString("Progress_DistrictAutoNameOwners", resourceCulture);
            }
        }
        
        internal static string Progress_DistrictCalcInfrastructure {
            get {
                return ResourceManager.GetString("Progress_DistrictCalcInfrastructure", resourceCulture);
            }
        }
        
        internal static string Progress_DistrictCalcOptimalLocation {
            get {
                return ResourceManager.GetString("Progress_DistrictCalcOptimalLocation", resourceCulture);
            }
        }
        
        internal static string Progress_DistrictCalcOptimalLocationOuter {
            get {
                return ResourceManager.GetString("Progress_DistrictCalcOptimalLocationOuter", resourceCulture);
            }
        }
        
        internal static string Progress_DistrictCalcStats {
            get {
                return ResourceManager.GetString("Progress_DistrictCalcStats", resourceCulture);
            }
        }
        
        internal static string Progress_DistrictCommit {
            get {
                return ResourceManager.GetString("Progress_DistrictCommit", resourceCulture);
            }
        }
        
        internal static string Progress_DistrictConnectComponents {
            get {
                return ResourceManager.GetString("Progress_DistrictConnectComponents", resourceCulture);
            }
        }
        
        internal static string Progress_DistrictGenerateFromDistance {
            get {
                return ResourceManager.GetString("Progress_DistrictGenerateFromDistance", resourceCulture);
            }
        }
        
        internal static string Progress_DistrictGenerateInit {
            get {
                return ResourceManager.GetString("Progress_DistrictGenerateInit", resourceCulture);
            }
        }
        
        internal static string Progress_DistrictMatchLocations {
            get {
                return ResourceManager.GetString("Progress_DistrictMatchLocations", resourceCulture);
            }
        }
        
        internal static string Progress_DistrictMatchToLayer {
            get {
                return ResourceManager.GetString("Progress_DistrictMatchToLayer", resourceCulture);
            }
        }
        
        internal static string Progress_Drawing {
            get {
                return ResourceManager.GetString("Progress_Drawing", resourceCulture);
            }
        }
        
        internal static string Progress_DuplicateProject {
            get {
                return ResourceManager.GetString("Progress_DuplicateProject", resourceCulture);
            }
        }
        
        internal static string Progress_EvaluateFormula {
            get {
                return ResourceManager.GetString("Progress_EvaluateFormula", resourceCulture);
            }
        }
        
        internal static string Progress_Export {
            get {
                return ResourceManager.GetString("Progress_Export", resourceCulture);
            }
        }
        
        internal static string Progress_ExportLayer {
            get {
                return ResourceManager.GetString("Progress_ExportLayer", resourceCulture);
            }
        }
        
        internal static string Progress_ExportLayout {
            get {
                return ResourceManager.GetString("Progress_ExportLayout", resourceCulture);
            }
        }
        
        internal static string Progress_ExportMultipleLayouts {
            get {
                return ResourceManager.GetString("Progress_ExportMultipleLayouts", resourceCulture);
            }
        }
        
        internal static string Progress_ExportPDF {
            get {
                return ResourceManager.GetString("Progress_ExportPDF", resourceCulture);
            }
        }
        
        internal static string Progress_ExportPDF_Page {
            get {
                return ResourceManager.GetString("Progress_ExportPDF_Page", resourceCulture);
            }
        }
        
        internal static string Progress_ExportTable {
            get {
                return ResourceManager.GetString("Progress_ExportTable", resourceCulture);
            }
        }
        
        internal static string Progress_FindCompetitors {
            get {
                return ResourceManager.GetString("Progress_FindCompetitors", resourceCulture);
            }
        }

        
        internal static string Progress_FitIn {
            get {
                return ResourceManager.GetString("Progress_FitIn", resourceCulture);
            }
        }
        
        internal static string Progress_FloodFill {
            get {
                return ResourceManager.GetString("Progress_FloodFill", resourceCulture);
            }
        }
        
        internal static string Progress_GeneralizePolygons {
            get {
                return ResourceManager.GetString("Progress_GeneralizePolygons", resourceCulture);
            }
        }
        
        internal static string Progress_GetOutline {
            get {
                return ResourceManager.GetString("Progress_GetOutline", resourceCulture);
            }
        }
        
        internal static string Progress_GroupValues {
            get {
                return ResourceManager.GetString("Progress_GroupValues", resourceCulture);
            }
        }
        
        internal static string Progress_HuffCalcCoverage {
            get {
                return ResourceManager.GetString("Progress_HuffCalcCoverage", resourceCulture);
            }
        }
        
        internal static string Progress_HuffCreateCoverageLayer {
            get {
                return ResourceManager.GetString("Progress_HuffCreateCoverageLayer", resourceCulture);
            }
        }
        
        internal static string Progress_Import {
            get {
                return ResourceManager.GetString("Progress_Import", resourceCulture);
            }
        }
        
        internal static string Progress_ImportLayout {
            get {
                return ResourceManager.GetString("Progress_ImportLayout", resourceCulture);
            }
        }
        
        internal static string Progress_ImportLayoutTemplate {
            get {
                return ResourceManager.GetString("Progress_ImportLayoutTemplate", resourceCulture);
            }
        }
        
        internal static string Progress_ImportTemplates {
            get {
                return ResourceManager.GetString("Progress_ImportTemplates", resourceCulture);
            }
        }
        
        internal static string Progress_InitDistrictOptimize {
            get {
                return ResourceManager.GetString("Progress_InitDistrictOptimize", resourceCulture);
            }
        }
        
        internal static string Progress_InitSegmentation {
            get {
                return ResourceManager.GetString("Progress_InitSegmentation", resourceCulture);
            }
        }
        
        internal static string Progress_InsertAndFormatZones {
            get {
                return ResourceManager.GetString("Progress_InsertAndFormatZones", resourceCulture);
            }
        }
        
        internal static string Progress_InsertPotential {
            get {
                return ResourceManager.GetString("Progress_InsertPotential", resourceCulture);
            }
        }
        
        internal static string Progress_InsertRadial {
            get {
                return ResourceManager.GetString("Progress_InsertRadial", resourceCulture);
            }
        }
        
        internal static string Progress_InsertRoutedDistances {
            get {
                return ResourceManager.GetString("Progress_InsertRoutedDistances", resourceCulture);
            }
        }
        
        internal static string Progress_LayoutManagerSaveLayouts {
            get {
                return ResourceManager.GetString("Progress_LayoutManagerSaveLayouts", resourceCulture);
            }
        }
        
        internal static string Progress_LoadAndTranslateBackgroundMaps {
            get {
                return ResourceManager.GetString("Progress_LoadAndTranslateBackgroundMaps", resourceCulture);
            }
        }
        
        internal static string Progress_LoadConnections {
            get {
                return ResourceManager.GetString("Progress_LoadConnections", resourceCulture);
            }
        }
        
        internal static string Progress_MatchObjects {
            get {
                return ResourceManager.GetString("Progress_MatchObjects", resourceCulture);
            }
        }
        
        internal static string Progress_Multibrush {
            get {
                return ResourceManager.GetString("Progress_Multibrush", resourceCulture);
            }
        }
        
        internal static string Progress_OptimizeLocationAllocation {
            get {
                return ResourceManager.GetString("Progress_OptimizeLocationAllocation", resourceCulture);
            }
        }
        
        internal static string Progress_OverlappedObjects {
            get {
                return ResourceManager.GetString("Progress_OverlappedObjects", resourceCulture);
            }
        }
        
        internal static string Progress_ParallelRouting {
            get {
                return ResourceManager.GetString("Progress_ParallelRouting", resourceCulture);
            }
        }
        
        internal static string Progress_PasteAdjustMapLayer {
            get {
                return ResourceManager.GetString("Progress_PasteAdjustMapLayer", resourceCulture);
            }
        }
        
        internal static string Progress_PasteGeoObjects {
            get {
                return ResourceManager.GetString("Progress_PasteGeoObjects", resourceCulture);
            }
        }
        
        internal static string Progress_PreparePrint {
            get {
                return ResourceManager.GetString("Progress_PreparePrint", resourceCulture);
            }
        }
        
        internal static string Progress_PrepareRouting {
            get {
                return ResourceManager.GetString("Progress_PrepareRouting", resourceCulture);
            }
        }
        
        internal static string Progress_PrepareZones {
            get {
                return ResourceManager.GetString("Progress_PrepareZones", resourceCulture);
            }
        }
        
        internal static string Progress_ReadTOC {
            get {
                return ResourceManager.GetString("Progress_ReadTOC", resourceCulture);
            }
        }
        
        internal static string Progress_RebuildingIndices {
            get {
                return ResourceManager.GetString("Progress_RebuildingIndices", resourceCulture);
            }
        }
        
        internal static string Progress_ReclaimLostPages {
            get {
                return ResourceManager.GetString("Progress_ReclaimLostPages", resourceCulture);
            }
        }
        
        internal static string Progress_Recover {
            get {
                return ResourceManager.GetString("Progress_Recover", resourceCulture);
            }
        }
        
        internal static string Progress_ReduceLayers {
            get {
                return ResourceManager.GetString("Progress_ReduceLayers", resourceCulture);
            }
        }
        
        internal static string Progress_RefreshBackgroundMapsTree {
            get {
                return ResourceManager.GetString("Progress_RefreshBackgroundMapsTree", resourceCulture);
            }
        }
        
        internal static string Progress_Remove_Cleanup {
            get {
                return ResourceManager.GetString("Progress_Remove_Cleanup", resourceCulture);
            }
        }
        
        internal static string Progress_RemoveColumns {
            get {
                return ResourceManager.GetString("Progress_RemoveColumns", resourceCulture);
            }
        }
        
        internal static string Progress_RemoveGeoObjects {
            get {
                return ResourceManager.GetString("Progress_RemoveGeoObjects", resourceCulture);
            }
        }
        
        internal static string Progress_Reorg {
            get {
                return ResourceManager.GetString("Progress_Reorg", resourceCulture);
            }
        }
        
        internal static string Progress_ReorgFolders {
            get {
                return ResourceManager.GetString("Progress_ReorgFolders", resourceCulture);
            }
        }
        
        internal static string Progress_ReorgGeocoders {
            get {
                return ResourceManager.GetString("Progress_ReorgGeocoders", resourceCulture);
            }
        }
        
        internal static string Progress_ReorgLayer {
            get {
                return ResourceManager.GetString("Progress_ReorgLayer", resourceCulture);
            }
        }
        
        internal static string Progress_ReorgLayer0 {
            get {
                return ResourceManager.GetString("Progress_ReorgLayer0", resourceCulture);
            }
        }
        
        internal static string Progress_ReorgLayout {
            get {
                return ResourceManager.GetString("Progress_ReorgLayout", resourceCulture);
            }
        }
        
        internal static string Progress_ReorgResources {
            get {
                return ResourceManager.GetString("Progress_ReorgResources", resourceCulture);
            }
        }
        
        internal static string Progress_ReorgRoutingIndices {
            get {
                return ResourceManager.GetString("Progress_ReorgRoutingIndices", resourceCulture);
            }
        }
        
        internal static string Progress_ReorgSlideShows {
            get {
                return ResourceManager.GetString("Progress_ReorgSlideShows", resourceCulture);
            }
        }
        
        internal static string Progress_ReplaceGlobally {
            get {
                return ResourceManager.GetString("Progress_ReplaceGlobally", resourceCulture);
            }
        }
        
        internal static string Progress_ResolveHoles {
            get {
                return ResourceManager.GetString("Progress_ResolveHoles", resourceCulture);
            }
        }
        
        internal static string Progress_Retrench {
            get {
                return ResourceManager.GetString("Progress_Retrench", resourceCulture);
            }
        }
        
        internal static string Progress_Route {
            get {
                return ResourceManager.GetString("Progress_Route", resourceCulture);
            }
        }
        
        internal static string Progress_RouteFromExpress {
            get {
                return ResourceManager.GetString("Progress_RouteFromExpress", resourceCulture);
            }
        }
        
        internal static string Progress_RouteHuff {
            get {
                return ResourceManager.GetString("Progress_RouteHuff", resourceCulture);
            }
        }
        
        internal static string Progress_RouteHuffCompetitor {
            get {
                return ResourceManager.GetString("Progress_RouteHuffCompetitor", resourceCulture);
            }
        }
        
        internal static string Progress_RouteInExpress {
            get {
                return ResourceManager.GetString("Progress_RouteInExpress", resourceCulture);
            }
        }
        
        internal static string Progress_RouteToExpress {
            get {
                return ResourceManager.GetString("Progress_RouteToExpress", resourceCulture);
            }
        }
        
        internal static string Progress_Save {
            get {
                return ResourceManager.GetString("Progress_Save", resourceCulture);
            }
        }
        
        internal static string Progress_SaveConnections {
            get {
                return ResourceManager.GetString("Progress_SaveConnections", resourceCulture);
            }
        }
        
        internal static string Progress_SaveLayouts {
            get {
                return ResourceManager.GetString("Progress_SaveLayouts", resourceCulture);
            }
        }
        
        internal static string Progress_Segmentation {
            get {
                return ResourceManager.GetString("Progress_Segmentation", resourceCulture);
            }
        }
        
        internal static string Progress_SerialPrint {
            get {
                return ResourceManager.GetString("Progress_SerialPrint", resourceCulture);
            }
        }
        
        internal static string Progress_ServerUpload {
            get {
                return ResourceManager.GetString("Progress_ServerUpload", resourceCulture);
            }
        }
        
        internal static string Progress_SetSpecialColumns {
            get {
                return ResourceManager.GetString("Progress_SetSpecialColumns", resourceCulture);
            }
        }
        
        internal static string Progress_SetValues {
            get {
                return ResourceManager.GetString("Progress_SetValues", resourceCulture);
            }
        }
        
        internal static string Progress_SmoothGrid {
            get {
                return ResourceManager.GetString("Progress_SmoothGrid", resourceCulture);
            }
        }
        
        internal static string Progress_SnapPointsToNetwork {
            get {
                return ResourceManager.GetString("Progress_SnapPointsToNetwork", resourceCulture);
            }
        }
        
        internal static string Progress_SortConnections {
            get {
                return ResourceManager.GetString("Progress_SortConnections", resourceCulture);
            }
        }
        
        internal static string Progress_SortPoints {
            get {
                return ResourceManager.GetString("Progress_SortPoints", resourceCulture);
            }
        }
        
        internal static string Progress_SVGClickMap {
            get {
                return ResourceManager.GetString("Progress_SVGClickMap", resourceCulture);
            }
        }
        
        internal static string Progress_SVGSave {
            get {
                return ResourceManager.GetString("Progress_SVGSave", resourceCulture);
            }
        }
        
        internal static string Progress_SVGZoomLevel {
            get {
                return ResourceManager.GetString("Progress_SVGZoomLevel", resourceCulture);
            }
        }
        
        internal static string Progress_SyncLock {
            get {
                return ResourceManager.GetString("Progress_SyncLock", resourceCulture);
            }
        }
        
        internal static string Progress_TourTerritories {
            get {
                return ResourceManager.GetString("Progress_TourTerritories", resourceCulture);
            }
        }
        
        internal static string Progress_Unsegmentation {
            get {
                return ResourceManager.GetString("Progress_Unsegmentation", resourceCulture);
            }
        }
        
        internal static string Progress_UpdateAggregation {
            get {
                return ResourceManager.GetString("Progress_UpdateAggregation", resourceCulture);
            }
        }
        
        internal static string Progress_UpdateLayer {
            get {
                return ResourceManager.GetString("Progress_UpdateLayer", resourceCulture);
            }
        }
        
        internal static string Progress_UpdateLayout {
            get {
                return ResourceManager.GetString("Progress_UpdateLayout", resourceCulture);
            }
        }
        
        internal static string Progress_WriteAllocation {
            get {
                return ResourceManager.GetString("Progress_WriteAllocation", resourceCulture);
            }
        }
        
        internal static string Progress_WriteImageMap {
            get {
                return ResourceManager.GetString("Progress_WriteImageMap", resourceCulture);
            }
        }
        
        internal static string Progress_WriteImportResult {
            get {
                return ResourceManager.GetString("Progress_WriteImportResult", resourceCulture);
            }
        }
        
        internal static string Progress_WriteIsochronesResult {
            get {
                return ResourceManager.GetString("Progress_WriteIsochronesResult", resourceCulture);
            }
        }
        
        internal static string Progress_WritePotential {
            get {
                return ResourceManager.GetString("Progress_WritePotential", resourceCulture);
            }
        }
        
        internal static string Progress_WriteProject {
            get {
                return ResourceManager.GetString("Progress_WriteProject", resourceCulture);
            }
        }
        
        internal static string Progress_xOFy {
            get {
                return ResourceManager.GetString("Progress_xOFy", resourceCulture);
            }
        }

        internal static string ProgressText_CreateReport {
            get {
                return ResourceManager.GetString("ProgressText_CreateReport", resourceCulture);
            }
        }
        
        internal static string ProgressText_CreateReportMap {
            get {
                return ResourceManager.GetString("ProgressText_CreateReportMap", resourceCulture);
            }
        }
        
        internal static string ProjectFileNameStepDescription {
            get {
                return ResourceManager.GetString("ProjectFileNameStepDescription", resourceCulture);
            }
        }
        
        internal static string ProjectFileNameStepTitle {
            get {
                return ResourceManager.GetString("ProjectFileNameStepTitle", resourceCulture);
            }
        }
        
        internal static string ProjectFinishStepDescription {
            get {
                return ResourceManager.GetString("ProjectFinishStepDescription", resourceCulture);
            }
        }
        
        internal static string ProjectFinishStepTitle {
            get {
                return ResourceManager.GetString("ProjectFinishStepTitle", resourceCulture);
            }
        }
        
        internal static string Projection_AlbersConicEqualarea {
            get {
                return ResourceManager.GetString("Projection_AlbersConicEqualarea", resourceCulture);
            }
        }
        
        internal static string Projection_AzimuthalEquidistant {
            get {
                return ResourceManager.GetString("Projection_AzimuthalEquidistant", resourceCulture);
            }
        }
        
        internal static string Projection_Bonne {
            get {
                return ResourceManager.GetString("Projection_Bonne", resourceCulture);
            }
        }
        
        internal static string Projection_ConicEquidistant {
            get {
                return ResourceManager.GetString("Projection_ConicEquidistant", resourceCulture);
            }
        }
        
        internal static string Projection_CylindricalEqualarea {
            get {
                return ResourceManager.GetString("Projection_CylindricalEqualarea", resourceCulture);
            }
        }
        
        internal static string Projection_CylindricalEquidistant {
            get {
                return ResourceManager.GetString("Projection_CylindricalEquidistant", resourceCulture);
            }
        }
        
        internal static string Projection_EckertIII {
            get {
                return ResourceManager.GetString("Projection_EckertIII", resourceCulture);
            }
        }
        
        internal static string Projection_EckertIV {
            get {
                return ResourceManager.GetString("Projection_EckertIV", resourceCulture);
            }
        }
        
        internal static string Projection_EckertV {
            get {
                return ResourceManager.GetString("Projection_EckertV", resourceCulture);
            }
        }
        
        internal static string Projection_EckertVI {
            get {
                return ResourceManager.GetString("Projection_EckertVI", resourceCulture);
            }
        }
        
        internal static string Projection_Gnomonic {
            get {
                return ResourceManager.GetString("Projection_Gnomonic", resourceCulture);
            }
        }
        
        internal static string Projection_LambertAzimuthalEqualarea {
            get {
                return ResourceManager.GetString("Projection_LambertAzimuthalEqualarea", resourceCulture);
            }
        }
        
        internal static string Projection_LambertConicConformal {
            get {
                return ResourceManager.GetString("Projection_LambertConicConformal", resourceCulture);
            }
        }
        
        internal static string Projection_Mercator {
            get {
                return ResourceManager.GetString("Projection_Mercator", resourceCulture);
            }
        }
        
        internal static string Projection_Mollweide {
            get {
                return ResourceManager.GetString("Projection_Mollweide", resourceCulture);
            }
        }
        
        internal static string Projection_ObliqueMercator {
            get {
                return ResourceManager.GetString("Projection_ObliqueMercator", resourceCulture);
            }
        }
        
        internal static string Projection_Orthographic {
            get {
                return ResourceManager.GetString("Projection_Orthographic", resourceCulture);
            }
        }
        
        internal static string Projection_Sinusoidal {
            get {
                return ResourceManager.GetString("Projection_Sinusoidal", resourceCulture);
            }
        }
        
        internal static string Projection_Stereographic {
            get {
                return ResourceManager.GetString("Projection_Stereographic", resourceCulture);
            }
        }
        
        internal static string Projection_TransverseMercator {
            get {
                return ResourceManager.GetString("Projection_TransverseMercator", resourceCulture);
            }
        }
        
        internal static string Projection_VanDerGrinten {
            get {
                return ResourceManager.GetString("Projection_VanDerGrinten", resourceCulture);
            }
        }
        
        internal static string ProjectionParam_CentralMeridian {
            get {
                return ResourceManager.GetString("ProjectionParam_CentralMeridian", resourceCulture);
            }
        }
        
        internal static string ProjectionParam_CentralPointLatitude {
            get {
                return ResourceManager.GetString("ProjectionParam_CentralPointLatitude", resourceCulture);
            }
        }
        
        internal static string ProjectionParam_CentralPointLongitude {
            get {
                return ResourceManager.GetString("ProjectionParam_CentralPointLongitude", resourceCulture);
            }
        }
        
        internal static string ProjectionParam_CPLatitude1 {
            get {
                return ResourceManager.GetString("ProjectionParam_CPLatitude1", resourceCulture);
            }
        }
        
        internal static string ProjectionParam_CPLatitude2 {
            get {
                return ResourceManager.GetString("ProjectionParam_CPLatitude2", resourceCulture);
            }
        }
        
        internal static string ProjectionParam_CPLongitude1 {
            get {
                return ResourceManager.GetString("ProjectionParam_CPLongitude1", resourceCulture);
            }
        }
        
        internal static string ProjectionParam_CPLongitude2 {
            get {
                return ResourceManager.GetString("ProjectionParam_CPLongitude2", resourceCulture);
            }
        }
        
        internal static string ProjectionParam_StandardParallel {
            get {
                return ResourceManager.GetString("ProjectionParam_StandardParallel", resourceCulture);
            }
        }
        
        internal static string ProjectionParam_StandardParallel1 {
            get {
                return ResourceManager.GetString("ProjectionParam_StandardParallel1", resourceCulture);
            }
        }

    }
}
