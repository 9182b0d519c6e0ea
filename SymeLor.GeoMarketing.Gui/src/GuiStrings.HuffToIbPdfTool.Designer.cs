namespace SymeLor.GeoMarketing.Gui {
    internal partial class GuiStrings {
        
        internal static string Huff_ChooseRoutingModus_StepTitle {
            get {
                return ResourceManager.GetString("Huff_ChooseRoutingModus_StepTitle", resourceCulture);
            }
        }
        
        internal static string Huff_City {
            get {
                return ResourceManager.GetString("Huff_City", resourceCulture);
            }
        }
        
        internal static string Huff_ClosingLocations {
            get {
                return ResourceManager.GetString("Huff_ClosingLocations", resourceCulture);
            }
        }
        
        internal static string Huff_ClosingLocationsDescription {
            get {
                return ResourceManager.GetString("Huff_ClosingLocationsDescription", resourceCulture);
            }
        }
        
        internal static string Huff_ClosingLocationsDialogName {
            get {
                return ResourceManager.GetString("Huff_ClosingLocationsDialogName", resourceCulture);
            }
        }
        
        internal static string Huff_CompetitionColumnLabel {
            get {
                return ResourceManager.GetString("Huff_CompetitionColumnLabel", resourceCulture);
            }
        }
        
        internal static string Huff_ComputingFailedOrCancelled {
            get {
                return ResourceManager.GetString("Huff_ComputingFailedOrCancelled", resourceCulture);
            }
        }
        
        internal static string Huff_CreatingReportFailed {
            get {
                return ResourceManager.GetString("Huff_CreatingReportFailed", resourceCulture);
            }
        }
        
        internal static string Huff_DifferentLocationColors {
            get {
                return ResourceManager.GetString("Huff_DifferentLocationColors", resourceCulture);
            }
        }
        
        internal static string Huff_DistanceFunction {
            get {
                return ResourceManager.GetString("Huff_DistanceFunction", resourceCulture);
            }
        }
        
        internal static string Huff_DriveDistance {
            get {
                return ResourceManager.GetString("Huff_DriveDistance", resourceCulture);
            }
        }
        
        internal static string Huff_DriveTime {
            get {
                return ResourceManager.GetString("Huff_DriveTime", resourceCulture);
            }
        }
        
        internal static string Huff_EqualAttraction {
            get {
                return ResourceManager.GetString("Huff_EqualAttraction", resourceCulture);
            }
        }
        
        internal static string Huff_ExtendedHuffMethod {
            get {
                return ResourceManager.GetString("Huff_ExtendedHuffMethod", resourceCulture);
            }
        }
        
        internal static string Huff_ExtendedHuffMethodInfoText {
            get {
                return ResourceManager.GetString("Huff_ExtendedHuffMethodInfoText", resourceCulture);
            }
        }
        
        internal static string Huff_FixSharedMethodInfoText {
            get {
                return ResourceManager.GetString("Huff_FixSharedMethodInfoText", resourceCulture);
            }
        }
        
        internal static string Huff_FixSharePotential {
            get {
                return ResourceManager.GetString("Huff_FixSharePotential", resourceCulture);
            }
        }
        
        internal static string Huff_FixSharePotentialMethod {
            get {
                return ResourceManager.GetString("Huff_FixSharePotentialMethod", resourceCulture);
            }
        }
        
        internal static string Huff_GeocoderNotFound {
            get {
                return ResourceManager.GetString("Huff_GeocoderNotFound", resourceCulture);
            }
        }
        
        internal static string Huff_Huff {
            get {
                return ResourceManager.GetString("Huff_Huff", resourceCulture);
            }
        }
        
        internal static string Huff_HuffFinished_StepDescription {
            get {
                return ResourceManager.GetString("Huff_HuffFinished_StepDescription", resourceCulture);
            }
        }
        
        internal static string Huff_HuffFinished_StepTitle {
            get {
                return ResourceManager.GetString("Huff_HuffFinished_StepTitle", resourceCulture);
            }
        }
        
        internal static string Huff_HuffMethod {
            get {
                return ResourceManager.GetString("Huff_HuffMethod", resourceCulture);
            }
        }
        
        internal static string Huff_HuffMethodInfoText {
            get {
                return ResourceManager.GetString("Huff_HuffMethodInfoText", resourceCulture);
            }
        }
        
        internal static string Huff_HuffPlusAttractionCoverage {
            get {
                return ResourceManager.GetString("Huff_HuffPlusAttractionCoverage", resourceCulture);
            }
        }
        
        internal static string Huff_IDColumn {
            get {
                return ResourceManager.GetString("Huff_IDColumn", resourceCulture);
            }
        }
        
        internal static string Huff_LocationsLayerName {
            get {
                return ResourceManager.GetString("Huff_LocationsLayerName", resourceCulture);
            }
        }
        
        internal static string Huff_LogTitle {
            get {
                return ResourceManager.GetString("Huff_LogTitle", resourceCulture);
            }
        }
        
        internal static string Huff_MarketShareColumn {
            get {
                return ResourceManager.GetString("Huff_MarketShareColumn", resourceCulture);
            }
        }
        
        internal static string Huff_MarketShareColumnLabel {
            get {
                return ResourceManager.GetString("Huff_MarketShareColumnLabel", resourceCulture);
            }
        }
        
        internal static string Huff_MarketShareToolTip {
            get {
                return ResourceManager.GetString("Huff_MarketShareToolTip", resourceCulture);
            }
        }
        
        internal static string Huff_MinuteAbbreviation {
            get {
                return ResourceManager.GetString("Huff_MinuteAbbreviation", resourceCulture);
            }
        }
        
        internal static string Huff_Name {
            get {
                return ResourceManager.GetString("Huff_Name", resourceCulture);
            }
        }
        
        internal static string Huff_NewAddress {
            get {
                return ResourceManager.GetString("Huff_NewAddress", resourceCulture);
            }
        }
        
        internal static string Huff_NewLocation {
            get {
                return ResourceManager.GetString("Huff_NewLocation", resourceCulture);
            }
        }
        
        internal static string Huff_NewLocationsAndRelocations {
            get {
                return ResourceManager.GetString("Huff_NewLocationsAndRelocations", resourceCulture);
            }
        }
        
        internal static string Huff_NewLocationsDialogName {
            get {
                return ResourceManager.GetString("Huff_NewLocationsDialogName", resourceCulture);
            }
        }
        
        internal static string Huff_NoAttraction {
            get {
                return ResourceManager.GetString("Huff_NoAttraction", resourceCulture);
            }
        }
        
        internal static string Huff_NoLocationName {
            get {
                return ResourceManager.GetString("Huff_NoLocationName", resourceCulture);
            }
        }
        
        internal static string Huff_NoNameSource {
            get {
                return ResourceManager.GetString("Huff_NoNameSource", resourceCulture);
            }
        }
        
        internal static string Huff_NoPointLayersFound {
            get {
                return ResourceManager.GetString("Huff_NoPointLayersFound", resourceCulture);
            }
        }
        
        internal static string Huff_OneLocationRepresentation {
            get {
                return ResourceManager.GetString("Huff_OneLocationRepresentation", resourceCulture);
            }
        }
        
        internal static string Huff_OnlyLocation {
            get {
                return ResourceManager.GetString("Huff_OnlyLocation", resourceCulture);
            }
        }
        
        internal static string Huff_OnlyTableValues {
            get {
                return ResourceManager.GetString("Huff_OnlyTableValues", resourceCulture);
            }
        }
        
        internal static string Huff_OnlyTableValuesText {
            get {
                return ResourceManager.GetString("Huff_OnlyTableValuesText", resourceCulture);
            }
        }
        
        internal static string Huff_OverviewReport {
            get {
                return ResourceManager.GetString("Huff_OverviewReport", resourceCulture);
            }
        }
        
        internal static string Huff_OwnLocationsID {
            get {
                return ResourceManager.GetString("Huff_OwnLocationsID", resourceCulture);
            }
        }
        
        internal static string Huff_Postcode {
            get {
                return ResourceManager.GetString("Huff_Postcode", resourceCulture);
            }
        }
        
        internal static string Huff_PotentialColumn {
            get {
                return ResourceManager.GetString("Huff_PotentialColumn", resourceCulture);
            }
        }
        
        internal static string Huff_PotentialLayer {
            get {
                return ResourceManager.GetString("Huff_PotentialLayer", resourceCulture);
            }
        }
        
        internal static string Huff_PotentialProject {
            get {
                return ResourceManager.GetString("Huff_PotentialProject", resourceCulture);
            }
        }
        
        internal static string Huff_Project {
            get {
                return ResourceManager.GetString("Huff_Project", resourceCulture);
            }
        }
        
        internal static string Huff_RelocatedFrom {
            get {
                return ResourceManager.GetString("Huff_RelocatedFrom", resourceCulture);
            }
        }
        
        internal static string Huff_RelocationDescription {
            get {
                return ResourceManager.GetString("Huff_RelocationDescription", resourceCulture);
            }
        }
        
        internal static string Huff_RelocationDialogName {
            get {
                return ResourceManager.GetString("Huff_RelocationDialogName", resourceCulture);
            }
        }
        
        internal static string Huff_Report_AbsoluteMarketShareChanges {
            get {
                return ResourceManager.GetString("Huff_Report_AbsoluteMarketShareChanges", resourceCulture);
            }
        }
        
        internal static string Huff_Report_Address {
            get {
                return ResourceManager.GetString("Huff_Report_Address", resourceCulture);
            }
        }
        
        internal static string Huff_Report_Allocated {
            get {
                return ResourceManager.GetString("Huff_Report_Allocated", resourceCulture);
            }
        }
        
        internal static string Huff_Report_AllocatedPotential {
            get {
                return ResourceManager.GetString("Huff_Report_AllocatedPotential", resourceCulture);
            }
        }
        
        internal static string Huff_Report_AllocatedPotentialMapDescription {
            get {
                return ResourceManager.GetString("Huff_Report_AllocatedPotentialMapDescription", resourceCulture);
            }
        }
        
        internal static string Huff_Report_Attractiveness {
            get {
                return ResourceManager.GetString("Huff_Report_Attractiveness", resourceCulture);
            }
        }
        
        internal static string Huff_Report_AverageAllocatedPotential {
            get {
                return ResourceManager.GetString("Huff_Report_AverageAllocatedPotential", resourceCulture);
            }
        }
        
        internal static string Huff_Report_AveragePotentialToDistance {
            get {
                return ResourceManager.GetString("Huff_Report_AveragePotentialToDistance", resourceCulture);
            }
        }
        
        internal static string Huff_Report_AverageTotalPotential {
            get {
                return ResourceManager.GetString("Huff_Report_AverageTotalPotential", resourceCulture);
            }
        }
        
        internal static string Huff_Report_Belonging {
            get {
                return ResourceManager.GetString("Huff_Report_Belonging", resourceCulture);
            }
        }
        
        internal static string Huff_Report_BruttoInFlow {
            get {
                return ResourceManager.GetString("Huff_Report_BruttoInFlow", resourceCulture);
            }
        }
        
        internal static string Huff_Report_BruttoOutFlow {
            get {
                return ResourceManager.GetString("Huff_Report_BruttoOutFlow", resourceCulture);
            }
        }
        
        internal static string Huff_Report_Change {
            get {
                return ResourceManager.GetString("Huff_Report_Change", resourceCulture);
            }
        }
        
        internal static string Huff_Report_ChosenLocations {
            get {
                return ResourceManager.GetString("Huff_Report_ChosenLocations", resourceCulture);
            }
        }
        
        internal static string Huff_Report_ClosedLocations {
            get {
                return ResourceManager.GetString("Huff_Report_ClosedLocations", resourceCulture);
            }
        }
        
        internal static string Huff_Report_CompetitorsComplete {
            get {
                return ResourceManager.GetString("Huff_Report_CompetitorsComplete", resourceCulture);
            }
        }
        
        internal static string Huff_Report_Coverage {
            get {
                return ResourceManager.GetString("Huff_Report_Coverage", resourceCulture);
            }
        }
        
        internal static string Huff_Report_CoverageDescription {
            get {
                return ResourceManager.GetString("Huff_Report_CoverageDescription", resourceCulture);
            }
        }
        
        internal static string Huff_Report_CoverageLegendSubtitle {
            get {
                return ResourceManager.GetString("Huff_Report_CoverageLegendSubtitle", resourceCulture);
            }
        }
        
        internal static string Huff_Report_CumulatedAveragePotentialToDistance {
            get {
                return ResourceManager.GetString("Huff_Report_CumulatedAveragePotentialToDistance", resourceCulture);
            }
        }
        
        internal static string Huff_Report_CumulatedPotentialToDistance {
            get {
                return ResourceManager.GetString("Huff_Report_CumulatedPotentialToDistance", resourceCulture);
            }
        }
        
        internal static string Huff_Report_DetailsForLocations {
            get {
                return ResourceManager.GetString("Huff_Report_DetailsForLocations", resourceCulture);
            }
        }
        
        internal static string Huff_Report_Distance {
            get {
                return ResourceManager.GetString("Huff_Report_Distance", resourceCulture);
            }
        }
        
        internal static string Huff_Report_FixShare_AllocatedPotentialMapDescription {
            get {
                return ResourceManager.GetString("Huff_Report_FixShare_AllocatedPotentialMapDescription", resourceCulture);
            }
        }
        
        internal static string Huff_Report_FixShare_MarketShareDescription {
            get {
                return ResourceManager.GetString("Huff_Report_FixShare_MarketShareDescription", resourceCulture);
            }
        }
        
        internal static string Huff_Report_FixShare_MarketShareZonesDescriptionText {
            get {
                return ResourceManager.GetString("Huff_Report_FixShare_MarketShareZonesDescriptionText", resourceCulture);
            }
        }
        
        internal static string Huff_Report_FlowForLocation {
            get {
                return ResourceManager.GetString("Huff_Report_FlowForLocation", resourceCulture);
            }
        }
        
        internal static string Huff_Report_FlowsFromClosingLocation {
            get {
                return ResourceManager.GetString("Huff_Report_FlowsFromClosingLocation", resourceCulture);
            }
        }
        
        internal static string Huff_Report_FlowsFromClosingLocationDescription {
            get {
                return ResourceManager.GetString("Huff_Report_FlowsFromClosingLocationDescription", resourceCulture);
            }
        }
        
        internal static string Huff_Report_FlowsToNewLocation {
            get {
                return ResourceManager.GetString("Huff_Report_FlowsToNewLocation", resourceCulture);
            }
        }
        
        internal static string Huff_Report_FlowsToNewLocationDescription {
            get {
                return ResourceManager.GetString("Huff_Report_FlowsToNewLocationDescription", resourceCulture);
            }
        }
        
        internal static string Huff_Report_From {
            get {
                return ResourceManager.GetString("Huff_Report_From", resourceCulture);
            }
        }
        
        internal static string Huff_Report_FurtherExistingLocations {
            get {
                return ResourceManager.GetString("Huff_Report_FurtherExistingLocations", resourceCulture);
            }
        }
        
        internal static string Huff_Report_InFlowSum {
            get {
                return ResourceManager.GetString("Huff_Report_InFlowSum", resourceCulture);
            }
        }
        
        internal static string Huff_Report_InfluencedLocationsList {
            get {
                return ResourceManager.GetString("Huff_Report_InfluencedLocationsList", resourceCulture);
            }
        }
        
        internal static string Huff_Report_IsReportTitle {
            get {
                return ResourceManager.GetString("Huff_Report_IsReportTitle", resourceCulture);
            }
        }
        
        internal static string Huff_Report_IsState {
            get {
                return ResourceManager.GetString("Huff_Report_IsState", resourceCulture);
            }
        }
        
        internal static string Huff_Report_Location {
            get {
                return ResourceManager.GetString("Huff_Report_Location", resourceCulture);
            }
        }
        
        internal static string Huff_Report_LocationName {
            get {
                return ResourceManager.GetString("Huff_Report_LocationName", resourceCulture);
            }
        }
        
        internal static string Huff_Report_LocationPotentialDistribution {
            get {
                return ResourceManager.GetString("Huff_Report_LocationPotentialDistribution", resourceCulture);
            }
        }
        
        internal static string Huff_Report_LocationPotentialMap {
            get {
                return ResourceManager.GetString("Huff_Report_LocationPotentialMap", resourceCulture);
            }
        }
        
        internal static string Huff_Report_LocationPotentialTable {
            get {
                return ResourceManager.GetString("Huff_Report_LocationPotentialTable", resourceCulture);
            }
        }
        
        internal static string Huff_Report_LocationTo {
            get {
                return ResourceManager.GetString("Huff_Report_LocationTo", resourceCulture);
            }
        }
        
        internal static string Huff_Report_MarketShare {
            get {
                return ResourceManager.GetString("Huff_Report_MarketShare", resourceCulture);
            }
        }
        
        internal static string Huff_Report_MarketShareChanges {
            get {
                return ResourceManager.GetString("Huff_Report_MarketShareChanges", resourceCulture);
            }
        }
        
        internal static string Huff_Report_MarketShareChangesTo {
            get {
                return ResourceManager.GetString("Huff_Report_MarketShareChangesTo", resourceCulture);
            }
        }
        
        internal static string Huff_Report_MarketShareDescription {
            get {
                return ResourceManager.GetString("Huff_Report_MarketShareDescription", resourceCulture);
            }
        }
        
        internal static string Huff_Report_MarketShares {
            get {
                return ResourceManager.GetString("Huff_Report_MarketShares", resourceCulture);
            }
        }
        
        internal static string Huff_Report_MarketSharesTo {
            get {
                return ResourceManager.GetString("Huff_Report_MarketSharesTo", resourceCulture);
            }
        }
        
        internal static string Huff_Report_MarketShareZonesDescriptionText {
            get {
                return ResourceManager.GetString("Huff_Report_MarketShareZonesDescriptionText", resourceCulture);
            }
        }
        
        internal static string Huff_Report_Min {
            get {
                return ResourceManager.GetString("Huff_Report_Min", resourceCulture);
            }
        }
        
        internal static string Huff_Report_NettoChangesDescription {
            get {
                return ResourceManager.GetString("Huff_Report_NettoChangesDescription", resourceCulture);
            }
        }
        
        internal static string Huff_Report_NettoFlow {
            get {
                return ResourceManager.GetString("Huff_Report_NettoFlow", resourceCulture);
            }
        }
        
        internal static string Huff_Report_NewLocationsAndRelocations {
            get {
                return ResourceManager.GetString("Huff_Report_NewLocationsAndRelocations", resourceCulture);
            }
        }
        
        internal static string Huff_Report_NoPdfPath {
            get {
                return ResourceManager.GetString("Huff_Report_NoPdfPath", resourceCulture);
            }
        }
        
        internal static string Huff_Report_NumberOfStreetSections {
            get {
                return ResourceManager.GetString("Huff_Report_NumberOfStreetSections", resourceCulture);
            }
        }
        
        internal static string Huff_Report_OutFlowSum {
            get {
                return ResourceManager.GetString("Huff_Report_OutFlowSum", resourceCulture);
            }
        }
        
        internal static string Huff_Report_Overview {
            get {
                return ResourceManager.GetString("Huff_Report_Overview", resourceCulture);
            }
        }
        
        internal static string Huff_Report_OverviewBranchNetwork {
            get {
                return ResourceManager.GetString("Huff_Report_OverviewBranchNetwork", resourceCulture);
            }
        }
        
        internal static string Huff_Report_OverviewMap {
            get {
                return ResourceManager.GetString("Huff_Report_OverviewMap", resourceCulture);
            }
        }
        
        internal static string Huff_Report_OwnColors {
            get {
                return ResourceManager.GetString("Huff_Report_OwnColors", resourceCulture);
            }
        }
        
        internal static string Huff_Report_OwnLocationsComplete {
            get {
                return ResourceManager.GetString("Huff_Report_OwnLocationsComplete", resourceCulture);
            }
        }
        
        internal static string Huff_Report_Potential {
            get {
                return ResourceManager.GetString("Huff_Report_Potential", resourceCulture);
            }
        }
        
        internal static string Huff_Report_PotentialChangeComparedToCompetitors {
            get {
                return ResourceManager.GetString("Huff_Report_PotentialChangeComparedToCompetitors", resourceCulture);
            }
        }
        
        internal static string Huff_Report_PotentialTable {
            get {
                return ResourceManager.GetString("Huff_Report_PotentialTable", resourceCulture);
            }
        }
        
        internal static string Huff_Report_PotentialTo {
            get {
                return ResourceManager.GetString("Huff_Report_PotentialTo", resourceCulture);
            }
        }
        
        internal static string Huff_Report_PotentialToDistance {
            get {
                return ResourceManager.GetString("Huff_Report_PotentialToDistance", resourceCulture);
            }
        }
        
        internal static string Huff_Report_PotentialToDistanceDescription {
            get {
                return ResourceManager.GetString("Huff_Report_PotentialToDistanceDescription", resourceCulture);
            }
        }
        
        internal static string Huff_Report_PotentialValue {
            get {
                return ResourceManager.GetString("Huff_Report_PotentialValue", resourceCulture);
            }
        }
        
        internal static string Huff_Report_PotentialZones {
            get {
                return ResourceManager.GetString("Huff_Report_PotentialZones", resourceCulture);
            }
        }
        
        internal static string Huff_Report_RelativeChange {
            get {
                return ResourceManager.GetString("Huff_Report_RelativeChange", resourceCulture);
            }
        }
        
        internal static string Huff_Report_Relocation {
            get {
                return ResourceManager.GetString("Huff_Report_Relocation", resourceCulture);
            }
        }
        
        internal static string Huff_Report_RelocationFromTo {
            get {
                return ResourceManager.GetString("Huff_Report_RelocationFromTo", resourceCulture);
            }
        }
        
        internal static string Huff_Report_RelocationNettoChanges {
            get {
                return ResourceManager.GetString("Huff_Report_RelocationNettoChanges", resourceCulture);
            }
        }
        
        internal static string Huff_Report_RelocationNettoChangesDescription {
            get {
                return ResourceManager.GetString("Huff_Report_RelocationNettoChangesDescription", resourceCulture);
            }
        }
        
        internal static string Huff_Report_RelocationPotentialChangesDescription {
            get {
                return ResourceManager.GetString("Huff_Report_RelocationPotentialChangesDescription", resourceCulture);
            }
        }
        
        internal static string Huff_Report_Relocations {
            get {
                return ResourceManager.GetString("Huff_Report_Relocations", resourceCulture);
            }
        }
        
        internal static string Huff_Report_Scenario {
            get {
                return ResourceManager.GetString("Huff_Report_Scenario", resourceCulture);
            }
        }
        
        internal static string Huff_Report_StandardColors {
            get {
                return ResourceManager.GetString("Huff_Report_StandardColors", resourceCulture);
            }
        }
        
        internal static string Huff_Report_To {
            get {
                return ResourceManager.GetString("Huff_Report_To", resourceCulture);
            }
        }
        
        internal static string Huff_Report_TOC {
            get {
                return ResourceManager.GetString("Huff_Report_TOC", resourceCulture);
            }
        }
        
        internal static string Huff_Report_Total {
            get {
                return ResourceManager.GetString("Huff_Report_Total", resourceCulture);
            }
        }
        
        internal static string Huff_Report_TotalValue {
            get {
                return ResourceManager.GetString("Huff_Report_TotalValue", resourceCulture);
            }
        }
        
        internal static string Huff_Report_WhatIfReportTitle {
            get {
                return ResourceManager.GetString("Huff_Report_WhatIfReportTitle", resourceCulture);
            }
        }
        
        internal static string Huff_Report_WhatIfScenario {
            get {
                return ResourceManager.GetString("Huff_Report_WhatIfScenario", resourceCulture);
            }
        }
        
        internal static string Huff_RepresentationType {
            get {
                return ResourceManager.GetString("Huff_RepresentationType", resourceCulture);
            }
        }
        
        internal static string Huff_RouteCouplingIndex {
            get {
                return ResourceManager.GetString("Huff_RouteCouplingIndex", resourceCulture);
            }
        }
        
        internal static string Huff_RoutingLimitDistance {
            get {
                return ResourceManager.GetString("Huff_RoutingLimitDistance", resourceCulture);
            }
        }
        
        internal static string Huff_RoutingLimitTime {
            get {
                return ResourceManager.GetString("Huff_RoutingLimitTime", resourceCulture);
            }
        }
        
        internal static string Huff_RoutingProject {
            get {
                return ResourceManager.GetString("Huff_RoutingProject", resourceCulture);
            }
        }
        
        internal static string Huff_SalesPotential {
            get {
                return ResourceManager.GetString("Huff_SalesPotential", resourceCulture);
            }
        }
        
        internal static string Huff_SameLocationColors {
            get {
                return ResourceManager.GetString("Huff_SameLocationColors", resourceCulture);
            }
        }
        
        internal static string Huff_Scenario {
            get {
                return ResourceManager.GetString("Huff_Scenario", resourceCulture);
            }
        }
        
        internal static string Huff_SelectedLocations {
            get {
                return ResourceManager.GetString("Huff_SelectedLocations", resourceCulture);
            }
        }
        
        internal static string Huff_SelectedLocationsRepresentation {
            get {
                return ResourceManager.GetString("Huff_SelectedLocationsRepresentation", resourceCulture);
            }
        }
        
        internal static string Huff_SourceLayer {
            get {
                return ResourceManager.GetString("Huff_SourceLayer", resourceCulture);
            }
        }
        
        internal static string Huff_SourceLayerIDColumnNotProperlySet {
            get {
                return ResourceManager.GetString("Huff_SourceLayerIDColumnNotProperlySet", resourceCulture);
            }
        }
        
        internal static string Huff_SourceObjectName {
            get {
                return ResourceManager.GetString("Huff_SourceObjectName", resourceCulture);
            }
        }
        
        internal static string Huff_SpeedProfile {
            get {
                return ResourceManager.GetString("Huff_SpeedProfile", resourceCulture);
            }
        }
        
        internal static string Huff_Street {
            get {
                return ResourceManager.GetString("Huff_Street", resourceCulture);
            }
        }
        
        internal static string Huff_TotalMarketShare {
            get {
                return ResourceManager.GetString("Huff_TotalMarketShare", resourceCulture);
            }
        }
        
        internal static string Huff_TotalPotential {
            get {
                return ResourceManager.GetString("Huff_TotalPotential", resourceCulture);
            }
        }
        
        internal static string Huff_TotalPotentialMethod {
            get {
                return ResourceManager.GetString("Huff_TotalPotentialMethod", resourceCulture);
            }
        }
        
        internal static string Huff_UnchangedLocationsLayerName {
            get {
                return ResourceManager.GetString("Huff_UnchangedLocationsLayerName", resourceCulture);
            }
        }
        
        internal static string Huff_Unknown {
            get {
                return ResourceManager.GetString("Huff_Unknown", resourceCulture);
            }
        }
        
        internal static string Huff_WhatIfScenario {
            get {
                return ResourceManager.GetString("Huff_WhatIfScenario", resourceCulture);
            }
        }
        
        internal static string Huff_WhatIfScenario_Amount {
            get {
                return ResourceManager.GetString("Huff_WhatIfScenario_Amount", resourceCulture);
            }
        }
        
        internal static string Huff_WhatIfScenario_CompareTable {
            get {
                return ResourceManager.GetString("Huff_WhatIfScenario_CompareTable", resourceCulture);
            }
        }
        
        internal static string Huff_WhatIfScenario_Decrease {
            get {
                return ResourceManager.GetString("Huff_WhatIfScenario_Decrease", resourceCulture);
            }
        }
        
        internal static string Huff_WhatIfScenario_Increase {
            get {
                return ResourceManager.GetString("Huff_WhatIfScenario_Increase", resourceCulture);
            }
        }
        
        internal static string Huff_WhatIfScenario_Redirection {
            get {
                return ResourceManager.GetString("Huff_WhatIfScenario_Redirection", resourceCulture);
            }
        }
        
        internal static string Huff_WhatIfScenario_Relocation {
            get {
                return ResourceManager.GetString("Huff_WhatIfScenario_Relocation", resourceCulture);
            }
        }
        
        internal static string Huff_WhatIfScenario_RelocationPotentialChanges {
            get {
                return ResourceManager.GetString("Huff_WhatIfScenario_RelocationPotentialChanges", resourceCulture);
            }
        }
        
        internal static string Huff_WhatIfScenario_RelocationTo {
            get {
                return ResourceManager.GetString("Huff_WhatIfScenario_RelocationTo", resourceCulture);
            }
        }
        
        internal static string HuffLocationFont {
            get {
                return ResourceManager.GetString("HuffLocationFont", resourceCulture);
            }
        }
        
        internal static string HuffLocationFontClosed {
            get {
                return ResourceManager.GetString("HuffLocationFontClosed", resourceCulture);
            }
        }
        
        internal static string HuffLocationFontNew {
            get {
                return ResourceManager.GetString("HuffLocationFontNew", resourceCulture);
            }
        }
        
        internal static string HuffReportOptionsStepDescription {
            get {
                return ResourceManager.GetString("HuffReportOptionsStepDescription", resourceCulture);
            }
        }
        
        internal static string HuffReportOptionsStepTitle {
            get {
                return ResourceManager.GetString("HuffReportOptionsStepTitle", resourceCulture);
            }
        }
        
        internal static string HuffSupplyRateColor1 {
            get {
                return ResourceManager.GetString("HuffSupplyRateColor1", resourceCulture);
            }
        }
        
        internal static string HuffSupplyRateColor2 {
            get {
                return ResourceManager.GetString("HuffSupplyRateColor2", resourceCulture);
            }
        }
        
        internal static string HuffSupplyRateColor3 {
            get {
                return ResourceManager.GetString("HuffSupplyRateColor3", resourceCulture);
            }
        }
        
        internal static string HuffSymbol {
            get {
                return ResourceManager.GetString("HuffSymbol", resourceCulture);
            }
        }
        
        internal static string HuffSymbolClosed {
            get {
                return ResourceManager.GetString("HuffSymbolClosed", resourceCulture);
            }
        }
        
        internal static string HuffSymbolDecrease {
            get {
                return ResourceManager.GetString("HuffSymbolDecrease", resourceCulture);
            }
        }
        
        internal static string HuffSymbolIncrease {
            get {
                return ResourceManager.GetString("HuffSymbolIncrease", resourceCulture);
            }
        }
        
        internal static string HuffSymbolMarketShareChange {
            get {
                return ResourceManager.GetString("HuffSymbolMarketShareChange", resourceCulture);
            }
        }
        
        internal static string HuffSymbolNew {
            get {
                return ResourceManager.GetString("HuffSymbolNew", resourceCulture);
            }
        }
        
        internal static string HuffSymbolScaledPotential {
            get {
                return ResourceManager.GetString("HuffSymbolScaledPotential", resourceCulture);
            }
        }
        
        internal static string ib_PdfTool_First {
            get {
                return ResourceManager.GetString("ib_PdfTool_First", resourceCulture);
            }
        }
        
        internal static string ib_PdfTool_Last {
            get {
                return ResourceManager.GetString("ib_PdfTool_Last", resourceCulture);
            }
        }
        
        internal static string ib_PdfTool_Next {
            get {
                return ResourceManager.GetString("ib_PdfTool_Next", resourceCulture);
            }
        }
        
        internal static string ib_PdfTool_OriginalSize {
            get {
                return ResourceManager.GetString("ib_PdfTool_OriginalSize", resourceCulture);
            }
        }
        
        internal static string ib_PdfTool_PageNumber {
            get {
                return ResourceManager.GetString("ib_PdfTool_PageNumber", resourceCulture);
            }
        }
        
        internal static string ib_PdfTool_PageZoom {
            get {
                return ResourceManager.GetString("ib_PdfTool_PageZoom", resourceCulture);
            }
        }
        
        internal static string ib_PdfTool_Previous {
            get {
                return ResourceManager.GetString("ib_PdfTool_Previous", resourceCulture);
            }
        }
        
        internal static string ib_PdfTool_Print {
            get {
                return ResourceManager.GetString("ib_PdfTool_Print", resourceCulture);
            }
        }
        
        internal static string ib_PdfTool_ReportSettings {
            get {
                return ResourceManager.GetString("ib_PdfTool_ReportSettings", resourceCulture);
            }
        }
        
        internal static string ib_PdfTool_Save {
            get {
                return ResourceManager.GetString("ib_PdfTool_Save", resourceCulture);
            }
        }
        
        internal static string ib_PdfTool_WindowHeight {
            get {
                return ResourceManager.GetString("ib_PdfTool_WindowHeight", resourceCulture);
            }
        }
        
        internal static string ib_PdfTool_WindowSize {
            get {
                return ResourceManager.GetString("ib_PdfTool_WindowSize", resourceCulture);
            }
        }
        
        internal static string ib_PdfTool_WindowWidth {
            get {
                return ResourceManager.GetString("ib_PdfTool_WindowWidth", resourceCulture);
            }
        }
        
        internal static string ib_PdfTool_ZoomIn {
            get {
                return ResourceManager.GetString("ib_PdfTool_ZoomIn", resourceCulture);
            }
        }
    }
}
