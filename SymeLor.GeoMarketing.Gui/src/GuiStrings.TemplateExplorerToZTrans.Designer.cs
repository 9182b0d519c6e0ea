namespace SymeLor.GeoMarketing.Gui {
    using System;


    internal partial class GuiStrings {

        internal static string TemplateExplorerSetTemplatePath {
            get {
                return ResourceManager.GetString("TemplateExplorerSetTemplatePath", resourceCulture);
            }
        }

        internal static string TemplExpl_ctxChangeBackgroundMapsPath {
            get {
                return ResourceManager.GetString("TemplExpl_ctxChangeBackgroundMapsPath", resourceCulture);
            }
        }

        internal static string TemplExpl_ctxGetDirectory {
            get {
                return ResourceManager.GetString("TemplExpl_ctxGetDirectory", resourceCulture);
            }
        }

        internal static string TemplExpl_ctxRefresh {
            get {
                return ResourceManager.GetString("TemplExpl_ctxRefresh", resourceCulture);
            }
        }

        internal static string TemplExpl_ctxTemplateManager {
            get {
                return ResourceManager.GetString("TemplExpl_ctxTemplateManager", resourceCulture);
            }
        }

        internal static string TerritoryLevel {
            get {
                return ResourceManager.GetString("TerritoryLevel", resourceCulture);
            }
        }

        internal static string TerritoryNamePattern {
            get {
                return ResourceManager.GetString("TerritoryNamePattern", resourceCulture);
            }
        }

        internal static string TerritoryObjectPattern {
            get {
                return ResourceManager.GetString("TerritoryObjectPattern", resourceCulture);
            }
        }

        internal static string TextBackground {
            get {
                return ResourceManager.GetString("TextBackground", resourceCulture);
            }
        }

        internal static string TextColumn {
            get {
                return ResourceManager.GetString("TextColumn", resourceCulture);
            }
        }

        internal static string TextElement {
            get {
                return ResourceManager.GetString("TextElement", resourceCulture);
            }
        }

        internal static string TextPen {
            get {
                return ResourceManager.GetString("TextPen", resourceCulture);
            }
        }

        internal static string TextWizardColumnDefinitionStepDescription {
            get {
                return ResourceManager.GetString("TextWizardColumnDefinitionStepDescription", resourceCulture);
            }
        }

        internal static string TextWizardColumnDefinitionStepTitle {
            get {
                return ResourceManager.GetString("TextWizardColumnDefinitionStepTitle", resourceCulture);
            }
        }

        internal static string TextWizardDataDefinitionStepDescription {
            get {
                return ResourceManager.GetString("TextWizardDataDefinitionStepDescription", resourceCulture);
            }
        }

        internal static string TextWizardDataDefinitionStepTitle {
            get {
                return ResourceManager.GetString("TextWizardDataDefinitionStepTitle", resourceCulture);
            }
        }

        internal static string TextWizardDataSeparationStepDescription {
            get {
                return ResourceManager.GetString("TextWizardDataSeparationStepDescription", resourceCulture);
            }
        }

        internal static string TextWizardDataSeparationStepTitle {
            get {
                return ResourceManager.GetString("TextWizardDataSeparationStepTitle", resourceCulture);
            }
        }

        internal static string TextWizardFixedWidthSeparationStepDescription {
            get {
                return ResourceManager.GetString("TextWizardFixedWidthSeparationStepDescription", resourceCulture);
            }
        }

        internal static string TextWizardFixedWidthSeparationStepTitle {
            get {
                return ResourceManager.GetString("TextWizardFixedWidthSeparationStepTitle", resourceCulture);
            }
        }

        internal static string TextWizardWrongNumberFormat {
            get {
                return ResourceManager.GetString("TextWizardWrongNumberFormat", resourceCulture);
            }
        }

        internal static string TextWizardWrongNumberFormatCaption {
            get {
                return ResourceManager.GetString("TextWizardWrongNumberFormatCaption", resourceCulture);
            }
        }

        internal static string TiffDescription {
            get {
                return ResourceManager.GetString("TiffDescription", resourceCulture);
            }
        }

        internal static string TimeContraint {
            get {
                return ResourceManager.GetString("TimeContraint", resourceCulture);
            }
        }

        internal static string TimestampNewColumn {
            get {
                return ResourceManager.GetString("TimestampNewColumn", resourceCulture);
            }
        }

        internal static string Timestamps {
            get {
                return ResourceManager.GetString("Timestamps", resourceCulture);
            }
        }

        internal static string TOCElement {
            get {
                return ResourceManager.GetString("TOCElement", resourceCulture);
            }
        }

        internal static string TocHeading1 {
            get {
                return ResourceManager.GetString("TocHeading1", resourceCulture);
            }
        }

        internal static string TocHeading2 {
            get {
                return ResourceManager.GetString("TocHeading2", resourceCulture);
            }
        }

        internal static string toolbarAddIns {
            get {
                return ResourceManager.GetString("toolbarAddIns", resourceCulture);
            }
        }

        internal static string ToolbarCategoryCalculations {
            get {
                return ResourceManager.GetString("ToolbarCategoryCalculations", resourceCulture);
            }
        }

        internal static string ToolbarCategoryEdit {
            get {
                return ResourceManager.GetString("ToolbarCategoryEdit", resourceCulture);
            }
        }

        internal static string ToolbarCategoryExtras {
            get {
                return ResourceManager.GetString("ToolbarCategoryExtras", resourceCulture);
            }
        }

        internal static string ToolbarCategoryFastFormat {
            get {
                return ResourceManager.GetString("ToolbarCategoryFastFormat", resourceCulture);
            }
        }

        internal static string ToolbarCategoryFile {
            get {
                return ResourceManager.GetString("ToolbarCategoryFile", resourceCulture);
            }
        }

        internal static string ToolbarCategoryFormat {
            get {
                return ResourceManager.GetString("ToolbarCategoryFormat", resourceCulture);
            }
        }

        internal static string ToolbarCategoryGoTo {
            get {
                return ResourceManager.GetString("ToolbarCategoryGoTo", resourceCulture);
            }
        }

        internal static string ToolbarCategoryHelp {
            get {
                return ResourceManager.GetString("ToolbarCategoryHelp", resourceCulture);
            }
        }

        internal static string ToolbarCategoryInsert {
            get {
                return ResourceManager.GetString("ToolbarCategoryInsert", resourceCulture);
            }
        }

        internal static string ToolbarCategoryLayoutNavigation {
            get {
                return ResourceManager.GetString("ToolbarCategoryLayoutNavigation", resourceCulture);
            }
        }

        internal static string ToolbarCategoryLayoutReport {
            get {
                return ResourceManager.GetString("ToolbarCategoryLayoutReport", resourceCulture);
            }
        }

        internal static string ToolbarCategoryMain {
            get {
                return ResourceManager.GetString("ToolbarCategoryMain", resourceCulture);
            }
        }

        internal static string ToolbarCategoryMap {
            get {
                return ResourceManager.GetString("ToolbarCategoryMap", resourceCulture);
            }
        }

        internal static string ToolbarCategoryShading {
            get {
                return ResourceManager.GetString("ToolbarCategoryShading", resourceCulture);
            }
        }

        internal static string ToolbarCategoryTable {
            get {
                return ResourceManager.GetString("ToolbarCategoryTable", resourceCulture);
            }
        }

        internal static string ToolbarCategoryView {
            get {
                return ResourceManager.GetString("ToolbarCategoryView", resourceCulture);
            }
        }

        internal static string ToolbarCategoryWindow {
            get {
                return ResourceManager.GetString("ToolbarCategoryWindow", resourceCulture);
            }
        }

        internal static string toolbarFastFormat {
            get {
                return ResourceManager.GetString("toolbarFastFormat", resourceCulture);
            }
        }

        internal static string toolbarFormat {
            get {
                return ResourceManager.GetString("toolbarFormat", resourceCulture);
            }
        }

        internal static string toolbarGoTo {
            get {
                return ResourceManager.GetString("toolbarGoTo", resourceCulture);
            }
        }

        internal static string toolbarHelp {
            get {
                return ResourceManager.GetString("toolbarHelp", resourceCulture);
            }
        }

        internal static string toolbarLayoutNavigation {
            get {
                return ResourceManager.GetString("toolbarLayoutNavigation", resourceCulture);
            }
        }

        internal static string toolbarMain {
            get {
                return ResourceManager.GetString("toolbarMain", resourceCulture);
            }
        }

        internal static string toolbarMap {
            get {
                return ResourceManager.GetString("toolbarMap", resourceCulture);
            }
        }

        internal static string toolbarMapCaption {
            get {
                return ResourceManager.GetString("toolbarMapCaption", resourceCulture);
            }
        }

        internal static string toolbarStandard {
            get {
                return ResourceManager.GetString("toolbarStandard", resourceCulture);
            }
        }

        internal static string ToolTip_AddColor {
            get {
                return ResourceManager.GetString("ToolTip_AddColor", resourceCulture);
            }
        }

        internal static string Tooltip_ColumnTitleInput {
            get {
                return ResourceManager.GetString("Tooltip_ColumnTitleInput", resourceCulture);
            }
        }

        internal static string Tooltip_DecimalPlacesInput {
            get {
                return ResourceManager.GetString("Tooltip_DecimalPlacesInput", resourceCulture);
            }
        }

        internal static string ToolTip_RemoveFromFillDistList {
            get {
                return ResourceManager.GetString("ToolTip_RemoveFromFillDistList", resourceCulture);
            }
        }

        internal static string Tooltip_ReplaceLayerResult_Copy {
            get {
                return ResourceManager.GetString("Tooltip_ReplaceLayerResult_Copy", resourceCulture);
            }
        }

        internal static string TooManyCharacteristics {
            get {
                return ResourceManager.GetString("TooManyCharacteristics", resourceCulture);
            }
        }

        internal static string TooManyCharacteristics50 {
            get {
                return ResourceManager.GetString("TooManyCharacteristics50", resourceCulture);
            }
        }

        internal static string TooManyErrorsCaption {
            get {
                return ResourceManager.GetString("TooManyErrorsCaption", resourceCulture);
            }
        }

        internal static string TooManyErrorsText {
            get {
                return ResourceManager.GetString("TooManyErrorsText", resourceCulture);
            }
        }

        internal static string Topology {
            get {
                return ResourceManager.GetString("Topology", resourceCulture);
            }
        }

        internal static string TotalArea {
            get {
                return ResourceManager.GetString("TotalArea", resourceCulture);
            }
        }

        internal static string TotalElementNumber {
            get {
                return ResourceManager.GetString("TotalElementNumber", resourceCulture);
            }
        }

        internal static string TransferingLayerData {
            get {
                return ResourceManager.GetString("TransferingLayerData", resourceCulture);
            }
        }

        internal static string TransferLayerName {
            get {
                return ResourceManager.GetString("TransferLayerName", resourceCulture);
            }
        }

        internal static string TransparentLine {
            get {
                return ResourceManager.GetString("TransparentLine", resourceCulture);
            }
        }

        internal static string TT_BtnOpenLayerCalculations {
            get {
                return ResourceManager.GetString("TT_BtnOpenLayerCalculations", resourceCulture);
            }
        }

        internal static string TT_LabelControl_BtnDown {
            get {
                return ResourceManager.GetString("TT_LabelControl_BtnDown", resourceCulture);
            }
        }

        internal static string TT_LabelControl_BtnManageColumns {
            get {
                return ResourceManager.GetString("TT_LabelControl_BtnManageColumns", resourceCulture);
            }
        }

        internal static string TT_LabelControl_BtnNew {
            get {
                return ResourceManager.GetString("TT_LabelControl_BtnNew", resourceCulture);
            }
        }

        internal static string TT_LabelControl_BtnRemove {
            get {
                return ResourceManager.GetString("TT_LabelControl_BtnRemove", resourceCulture);
            }
        }

        internal static string TT_LabelControl_BtnUp {
            get {
                return ResourceManager.GetString("TT_LabelControl_BtnUp", resourceCulture);
            }
        }

        internal static string TT_PresentationButton_CombinedChart {
            get {
                return ResourceManager.GetString("TT_PresentationButton_CombinedChart", resourceCulture);
            }
        }

        internal static string TT_PresentationButton_DataDistribution {
            get {
                return ResourceManager.GetString("TT_PresentationButton_DataDistribution", resourceCulture);
            }
        }

        internal static string TT_PresentationButton_DefineSizes {
            get {
                return ResourceManager.GetString("TT_PresentationButton_DefineSizes", resourceCulture);
            }
        }

        internal static string TT_PresentationButton_GridSettings {
            get {
                return ResourceManager.GetString("TT_PresentationButton_GridSettings", resourceCulture);
            }
        }

        internal static string TT_PresentationButton_LegendSettings {
            get {
                return ResourceManager.GetString("TT_PresentationButton_LegendSettings", resourceCulture);
            }
        }

        internal static string TT_PresentationButton_StreamSettings {
            get {
                return ResourceManager.GetString("TT_PresentationButton_StreamSettings", resourceCulture);
            }
        }

        internal static string TT_PresentationTab_Data {
            get {
                return ResourceManager.GetString("TT_PresentationTab_Data", resourceCulture);
            }
        }

        internal static string TT_PresentationTab_Fill {
            get {
                return ResourceManager.GetString("TT_PresentationTab_Fill", resourceCulture);
            }
        }

        internal static string TT_PresentationTab_Font {
            get {
                return ResourceManager.GetString("TT_PresentationTab_Font", resourceCulture);
            }
        }

        internal static string TT_PresentationTab_FontInMap {
            get {
                return ResourceManager.GetString("TT_PresentationTab_FontInMap", resourceCulture);
            }
        }

        internal static string TT_PresentationTab_LayoutChart {
            get {
                return ResourceManager.GetString("TT_PresentationTab_LayoutChart", resourceCulture);
            }
        }

        internal static string TT_PresentationTab_LayoutLegend {
            get {
                return ResourceManager.GetString("TT_PresentationTab_LayoutLegend", resourceCulture);
            }
        }

        internal static string TT_PresentationTab_LayoutMapScale {
            get {
                return ResourceManager.GetString("TT_PresentationTab_LayoutMapScale", resourceCulture);
            }
        }

        internal static string TT_PresentationTab_LayoutNorthArrow {
            get {
                return ResourceManager.GetString("TT_PresentationTab_LayoutNorthArrow", resourceCulture);
            }
        }

        internal static string TT_PresentationTab_LayoutTable {
            get {
                return ResourceManager.GetString("TT_PresentationTab_LayoutTable", resourceCulture);
            }
        }

        internal static string TT_PresentationTab_Pen {
            get {
                return ResourceManager.GetString("TT_PresentationTab_Pen", resourceCulture);
            }
        }

        internal static string TT_PresentationTab_Settings {
            get {
                return ResourceManager.GetString("TT_PresentationTab_Settings", resourceCulture);
            }
        }

        internal static string TT_PresentationTab_Shadow {
            get {
                return ResourceManager.GetString("TT_PresentationTab_Shadow", resourceCulture);
            }
        }

        internal static string TT_PresentationTab_Symbol {
            get {
                return ResourceManager.GetString("TT_PresentationTab_Symbol", resourceCulture);
            }
        }

        internal static string TT_PresentationTab_TableThemes {
            get {
                return ResourceManager.GetString("TT_PresentationTab_TableThemes", resourceCulture);
            }
        }

        internal static string TTBtnRangebounds {
            get {
                return ResourceManager.GetString("TTBtnRangebounds", resourceCulture);
            }
        }

        internal static string TTBtnRanges {
            get {
                return ResourceManager.GetString("TTBtnRanges", resourceCulture);
            }
        }

        internal static string TTDrawObjects {
            get {
                return ResourceManager.GetString("TTDrawObjects", resourceCulture);
            }
        }

        internal static string TTEqualPens {
            get {
                return ResourceManager.GetString("TTEqualPens", resourceCulture);
            }
        }

        internal static string TTEqualSymbols {
            get {
                return ResourceManager.GetString("TTEqualSymbols", resourceCulture);
            }
        }

        internal static string TTFarbverlauf {
            get {
                return ResourceManager.GetString("TTFarbverlauf", resourceCulture);
            }
        }

        internal static string TTHideLayerObjects {
            get {
                return ResourceManager.GetString("TTHideLayerObjects", resourceCulture);
            }
        }

        internal static string TTKeepLineWidths {
            get {
                return ResourceManager.GetString("TTKeepLineWidths", resourceCulture);
            }
        }

        internal static string TTLoadSaveCategories {
            get {
                return ResourceManager.GetString("TTLoadSaveCategories", resourceCulture);
            }
        }

        internal static string TTLoadSaveRanges {
            get {
                return ResourceManager.GetString("TTLoadSaveRanges", resourceCulture);
            }
        }

        internal static string TTPenDistribution {
            get {
                return ResourceManager.GetString("TTPenDistribution", resourceCulture);
            }
        }

        internal static string TTRangesLaden {
            get {
                return ResourceManager.GetString("TTRangesLaden", resourceCulture);
            }
        }

        internal static string TTRangesSpeichern {
            get {
                return ResourceManager.GetString("TTRangesSpeichern", resourceCulture);
            }
        }

        internal static string TTReverseSizeScaling {
            get {
                return ResourceManager.GetString("TTReverseSizeScaling", resourceCulture);
            }
        }

        internal static string TTSameLines {
            get {
                return ResourceManager.GetString("TTSameLines", resourceCulture);
            }
        }

        internal static string TTSameSymbols {
            get {
                return ResourceManager.GetString("TTSameSymbols", resourceCulture);
            }
        }

        internal static string TTShowLayerObjects {
            get {
                return ResourceManager.GetString("TTShowLayerObjects", resourceCulture);
            }
        }

        internal static string TTSymbolDistribution {
            get {
                return ResourceManager.GetString("TTSymbolDistribution", resourceCulture);
            }
        }

        internal static string TTVerteilung {
            get {
                return ResourceManager.GetString("TTVerteilung", resourceCulture);
            }
        }

        internal static string TwoNumericColumnsNeeded {
            get {
                return ResourceManager.GetString("TwoNumericColumnsNeeded", resourceCulture);
            }
        }

        internal static string TwoNumericColumnsNeededCaption {
            get {
                return ResourceManager.GetString("TwoNumericColumnsNeededCaption", resourceCulture);
            }
        }

        internal static string Type {
            get {
                return ResourceManager.GetString("Type", resourceCulture);
            }
        }

        internal static string UICultureChanged_Restart {
            get {
                return ResourceManager.GetString("UICultureChanged_Restart", resourceCulture);
            }
        }

        internal static string UnexpectedExceptionDescription {
            get {
                return ResourceManager.GetString("UnexpectedExceptionDescription", resourceCulture);
            }
        }

        internal static string UnexpectedExceptionText {
            get {
                return ResourceManager.GetString("UnexpectedExceptionText", resourceCulture);
            }
        }

        internal static string UnexpectedExceptionTitle {
            get {
                return ResourceManager.GetString("UnexpectedExceptionTitle", resourceCulture);
            }
        }

        internal static string UnitsPerCubeIsZero {
            get {
                return ResourceManager.GetString("UnitsPerCubeIsZero", resourceCulture);
            }
        }

        internal static string UnsuitableLayer {
            get {
                return ResourceManager.GetString("UnsuitableLayer", resourceCulture);
            }
        }

        internal static string UpdateAndUpgradeAvailable {
            get {
                return ResourceManager.GetString("UpdateAndUpgradeAvailable", resourceCulture);
            }
        }

        internal static string UpdateAvailable {
            get {
                return ResourceManager.GetString("UpdateAvailable", resourceCulture);
            }
        }

        internal static string UpdateLoadError {
            get {
                return ResourceManager.GetString("UpdateLoadError", resourceCulture);
            }
        }

        internal static string UpdateLoadErrorCaption {
            get {
                return ResourceManager.GetString("UpdateLoadErrorCaption", resourceCulture);
            }
        }

        internal static string UpdatesAvailableCaption {
            get {
                return ResourceManager.GetString("UpdatesAvailableCaption", resourceCulture);
            }
        }

        internal static string UpdateSearching {
            get {
                return ResourceManager.GetString("UpdateSearching", resourceCulture);
            }
        }

        internal static string UpdateSearchingCaption {
            get {
                return ResourceManager.GetString("UpdateSearchingCaption", resourceCulture);
            }
        }

        internal static string UpdateSettingsName {
            get {
                return ResourceManager.GetString("UpdateSettingsName", resourceCulture);
            }
        }

        internal static string UpdatesUnavailable {
            get {
                return ResourceManager.GetString("UpdatesUnavailable", resourceCulture);
            }
        }

        internal static string UpdatesUnavailableCaption {
            get {
                return ResourceManager.GetString("UpdatesUnavailableCaption", resourceCulture);
            }
        }

        internal static string UpgradeAvailable {
            get {
                return ResourceManager.GetString("UpgradeAvailable", resourceCulture);
            }
        }

        internal static string Upper {
            get {
                return ResourceManager.GetString("Upper", resourceCulture);
            }
        }

        internal static string UpperFourth {
            get {
                return ResourceManager.GetString("UpperFourth", resourceCulture);
            }
        }

        internal static string UpperThird {
            get {
                return ResourceManager.GetString("UpperThird", resourceCulture);
            }
        }

        internal static string Variance {
            get {
                return ResourceManager.GetString("Variance", resourceCulture);
            }
        }

        internal static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }

        internal static string WebApplication_ApplicationSettings_AjaxPhp {
            get {
                return ResourceManager.GetString("WebApplication_ApplicationSettings_AjaxPhp", resourceCulture);
            }
        }

        internal static string WebApplication_ApplicationSettings_ClientLocal {
            get {
                return ResourceManager.GetString("WebApplication_ApplicationSettings_ClientLocal", resourceCulture);
            }
        }

        internal static string WebApplication_ApplicationSettings_StepDescription {
            get {
                return ResourceManager.GetString("WebApplication_ApplicationSettings_StepDescription", resourceCulture);
            }
        }

        internal static string WebApplication_ApplicationSettings_StepTitle {
            get {
                return ResourceManager.GetString("WebApplication_ApplicationSettings_StepTitle", resourceCulture);
            }
        }

        internal static string WebApplication_ConfigureColumns_ItemForAll {
            get {
                return ResourceManager.GetString("WebApplication_ConfigureColumns_ItemForAll", resourceCulture);
            }
        }

        internal static string WebApplication_ConfigureColumns_ItemForGroup {
            get {
                return ResourceManager.GetString("WebApplication_ConfigureColumns_ItemForGroup", resourceCulture);
            }
        }

        internal static string WebApplication_ConfigureColumns_StepDescription {
            get {
                return ResourceManager.GetString("WebApplication_ConfigureColumns_StepDescription", resourceCulture);
            }
        }

        internal static string WebApplication_ConfigureColumns_StepTitle {
            get {
                return ResourceManager.GetString("WebApplication_ConfigureColumns_StepTitle", resourceCulture);
            }
        }

        internal static string WebApplication_ConfigureColumns_TitleColumn {
            get {
                return ResourceManager.GetString("WebApplication_ConfigureColumns_TitleColumn", resourceCulture);
            }
        }

        internal static string WebApplication_ConfigureColumns_TitleDataVisible {
            get {
                return ResourceManager.GetString("WebApplication_ConfigureColumns_TitleDataVisible", resourceCulture);
            }
        }

        internal static string WebApplication_TargetDirectory_StepDescription {
            get {
                return ResourceManager.GetString("WebApplication_TargetDirectory_StepDescription", resourceCulture);
            }
        }

        internal static string WebApplication_UploadFiles_StepDescription {
            get {
                return ResourceManager.GetString("WebApplication_UploadFiles_StepDescription", resourceCulture);
            }
        }

        internal static string WebApplicationErrorWhileLoggingIn {
            get {
                return ResourceManager.GetString("WebApplicationErrorWhileLoggingIn", resourceCulture);
            }
        }

        internal static string WebApplicationErrorWhileUploading {
            get {
                return ResourceManager.GetString("WebApplicationErrorWhileUploading", resourceCulture);
            }
        }

        internal static string WebShopAddress {
            get {
                return ResourceManager.GetString("WebShopAddress", resourceCulture);
            }
        }

        internal static string WizardCalculate {
            get {
                return ResourceManager.GetString("WizardCalculate", resourceCulture);
            }
        }

        internal static string WizardClose {
            get {
                return ResourceManager.GetString("WizardClose", resourceCulture);
            }
        }

        internal static string WizardFinish {
            get {
                return ResourceManager.GetString("WizardFinish", resourceCulture);
            }
        }

        internal static string WizardGettingLayerInformation {
            get {
                return ResourceManager.GetString("WizardGettingLayerInformation", resourceCulture);
            }
        }

        internal static string WizardGettingLayerPleaseWait {
            get {
                return ResourceManager.GetString("WizardGettingLayerPleaseWait", resourceCulture);
            }
        }

        internal static string WizardNext {
            get {
                return ResourceManager.GetString("WizardNext", resourceCulture);
            }
        }

        internal static string XColumnName {
            get {
                return ResourceManager.GetString("XColumnName", resourceCulture);
            }
        }

        internal static string Yard {
            get {
                return ResourceManager.GetString("Yard", resourceCulture);
            }
        }

        internal static string YColumnName {
            get {
                return ResourceManager.GetString("YColumnName", resourceCulture);
            }
        }

        internal static string ZipColumnName {
            get {
                return ResourceManager.GetString("ZipColumnName", resourceCulture);
            }
        }

        internal static string ZoneBoundsColumnName {
            get {
                return ResourceManager.GetString("ZoneBoundsColumnName", resourceCulture);
            }
        }

        internal static string ZoneColumnLabel {
            get {
                return ResourceManager.GetString("ZoneColumnLabel", resourceCulture);
            }
        }

        internal static string ZoneExportNoTargetLayer {
            get {
                return ResourceManager.GetString("ZoneExportNoTargetLayer", resourceCulture);
            }
        }

        internal static string ZoneLocationColumnName {
            get {
                return ResourceManager.GetString("ZoneLocationColumnName", resourceCulture);
            }
        }

        internal static string ZoneProfileColumnName {
            get {
                return ResourceManager.GetString("ZoneProfileColumnName", resourceCulture);
            }
        }

        internal static string Zones_ExportCancelled {
            get {
                return ResourceManager.GetString("Zones_ExportCancelled", resourceCulture);
            }
        }

        internal static string Zones_ExportSuccessfull {
            get {
                return ResourceManager.GetString("Zones_ExportSuccessfull", resourceCulture);
            }
        }

        internal static string Zones_ImportSuccessfull {
            get {
                return ResourceManager.GetString("Zones_ImportSuccessfull", resourceCulture);
            }
        }

        internal static string Zones_NoRoutingProviderSelected {
            get {
                return ResourceManager.GetString("Zones_NoRoutingProviderSelected", resourceCulture);
            }
        }

        internal static string ZonesClippingGeocodeStepTitle {
            get {
                return ResourceManager.GetString("ZonesClippingGeocodeStepTitle", resourceCulture);
            }
        }

        internal static string ZonesClippingStepDescription {
            get {
                return ResourceManager.GetString("ZonesClippingStepDescription", resourceCulture);
            }
        }

        internal static string ZonesFinishedStepDescription {
            get {
                return ResourceManager.GetString("ZonesFinishedStepDescription", resourceCulture);
            }
        }

        internal static string ZonesFinishedStepTitle {
            get {
                return ResourceManager.GetString("ZonesFinishedStepTitle", resourceCulture);
            }
        }

        internal static string ZonesImportDataStepDescription {
            get {
                return ResourceManager.GetString("ZonesImportDataStepDescription", resourceCulture);
            }
        }

        internal static string ZonesImportDataStepTitle {
            get {
                return ResourceManager.GetString("ZonesImportDataStepTitle", resourceCulture);
            }
        }

        internal static string ZonesMustBeAscending {
            get {
                return ResourceManager.GetString("ZonesMustBeAscending", resourceCulture);
            }
        }

        internal static string ZonesNewZoneLayerName {
            get {
                return ResourceManager.GetString("ZonesNewZoneLayerName", resourceCulture);
            }
        }

        internal static string ZonesNoClipping {
            get {
                return ResourceManager.GetString("ZonesNoClipping", resourceCulture);
            }
        }

        internal static string ZonesNoZoneBoundsSelected {
            get {
                return ResourceManager.GetString("ZonesNoZoneBoundsSelected", resourceCulture);
            }
        }

        internal static string ZonesNumberAndSizesGeocodeStepTitle {
            get {
                return ResourceManager.GetString("ZonesNumberAndSizesGeocodeStepTitle", resourceCulture);
            }
        }

        internal static string ZonesNumberAndSizesStepDescription {
            get {
                return ResourceManager.GetString("ZonesNumberAndSizesStepDescription", resourceCulture);
            }
        }

        internal static string ZonesNumbersAndSizesFilling {
            get {
                return ResourceManager.GetString("ZonesNumbersAndSizesFilling", resourceCulture);
            }
        }

        internal static string ZonesNumbersAndSizesValue {
            get {
                return ResourceManager.GetString("ZonesNumbersAndSizesValue", resourceCulture);
            }
        }

        internal static string ZonesRoutingParametersStepDescription {
            get {
                return ResourceManager.GetString("ZonesRoutingParametersStepDescription", resourceCulture);
            }
        }

        internal static string ZonesRoutingParametersStepTitle {
            get {
                return ResourceManager.GetString("ZonesRoutingParametersStepTitle", resourceCulture);
            }
        }

        internal static string ZonesSizesInUnit {
            get {
                return ResourceManager.GetString("ZonesSizesInUnit", resourceCulture);
            }
        }

        internal static string ZonesStartStepDescription {
            get {
                return ResourceManager.GetString("ZonesStartStepDescription", resourceCulture);
            }
        }

        internal static string ZonesStartStepTitle {
            get {
                return ResourceManager.GetString("ZonesStartStepTitle", resourceCulture);
            }
        }

        internal static string ZonesUsingDistance {
            get {
                return ResourceManager.GetString("ZonesUsingDistance", resourceCulture);
            }
        }

        internal static string ZonesUsingTime {
            get {
                return ResourceManager.GetString("ZonesUsingTime", resourceCulture);
            }
        }

        internal static string ZoneTypeColumnName {
            get {
                return ResourceManager.GetString("ZoneTypeColumnName", resourceCulture);
            }
        }

        internal static string ZoneWizardNoColumnSelected {
            get {
                return ResourceManager.GetString("ZoneWizardNoColumnSelected", resourceCulture);
            }
        }

        internal static string ZTransNegValue {
            get {
                return ResourceManager.GetString("ZTransNegValue", resourceCulture);
            }
        }

        internal static string ZTransPosValue {
            get {
                return ResourceManager.GetString("ZTransPosValue", resourceCulture);
            }
        }

        internal static string ZTransValue {
            get {
                return ResourceManager.GetString("ZTransValue", resourceCulture);
            }
        }
    }
}
