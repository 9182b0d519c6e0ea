namespace SymeLor.GeoMarketing.Gui {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder-Klasse
    // über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    internal partial class GuiStrings {
        
        internal static string ib_PdfTool_ZoomOut {
            get {
                return ResourceManager.GetString("ib_PdfTool_ZoomOut", resourceCulture);
            }
        }
        
        internal static string ibArrange {
            get {
                return ResourceManager.GetString("ibArrange", resourceCulture);
            }
        }
        
        internal static string ibArrangeHorizontal {
            get {
                return ResourceManager.GetString("ibArrangeHorizontal", resourceCulture);
            }
        }
        
        internal static string ibArrangeTabs {
            get {
                return ResourceManager.GetString("ibArrangeTabs", resourceCulture);
            }
        }
        
        internal static string ibArrangeVertical {
            get {
                return ResourceManager.GetString("ibArrangeVertical", resourceCulture);
            }
        }
        
        internal static string ibCopy {
            get {
                return ResourceManager.GetString("ibCopy", resourceCulture);
            }
        }
        
        internal static string ibDefaultSelectionName {
            get {
                return ResourceManager.GetString("ibDefaultSelectionName", resourceCulture);
            }
        }
        
        internal static string ibFillUp {
            get {
                return ResourceManager.GetString("ibFillUp", resourceCulture);
            }
        }
        
        internal static string ibFitInMap {
            get {
                return ResourceManager.GetString("ibFitInMap", resourceCulture);
            }
        }
        
        internal static string ibLayers {
            get {
                return ResourceManager.GetString("ibLayers", resourceCulture);
            }
        }
        
        internal static string ibNavigationCtxMnuCaption_Remove {
            get {
                return ResourceManager.GetString("ibNavigationCtxMnuCaption_Remove", resourceCulture);
            }
        }
        
        internal static string ibNavigationCtxMnuCaption_Rename {
            get {
                return ResourceManager.GetString("ibNavigationCtxMnuCaption_Rename", resourceCulture);
            }
        }
        
        internal static string ibNavigationCtxMnuCaption_Store {
            get {
                return ResourceManager.GetString("ibNavigationCtxMnuCaption_Store", resourceCulture);
            }
        }
        
        internal static string ibPaste {
            get {
                return ResourceManager.GetString("ibPaste", resourceCulture);
            }
        }
        
        internal static string ibPrint {
            get {
                return ResourceManager.GetString("ibPrint", resourceCulture);
            }
        }
        
        internal static string ibRemove {
            get {
                return ResourceManager.GetString("ibRemove", resourceCulture);
            }
        }
        
        internal static string ibReportView_Caption {
            get {
                return ResourceManager.GetString("ibReportView_Caption", resourceCulture);
            }
        }
        
        internal static string ibSelectInMap {
            get {
                return ResourceManager.GetString("ibSelectInMap", resourceCulture);
            }
        }
        
        internal static string ibShowInMap {
            get {
                return ResourceManager.GetString("ibShowInMap", resourceCulture);
            }
        }
        
        internal static string ibSortAsc {
            get {
                return ResourceManager.GetString("ibSortAsc", resourceCulture);
            }
        }
        
        internal static string ibSortDesc {
            get {
                return ResourceManager.GetString("ibSortDesc", resourceCulture);
            }
        }
        
        internal static string ibToggleStatistics {
            get {
                return ResourceManager.GetString("ibToggleStatistics", resourceCulture);
            }
        }
        
        internal static string Image {
            get {
                return ResourceManager.GetString("Image", resourceCulture);
            }
        }
        
        internal static string ImageBackground {
            get {
                return ResourceManager.GetString("ImageBackground", resourceCulture);
            }
        }
        
        internal static string Import {
            get {
                return ResourceManager.GetString("Import", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_Count {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_Count", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_FirstPoint_GcCityQuality {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_FirstPoint_GcCityQuality", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_FirstPoint_GcCorrectedCity {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_FirstPoint_GcCorrectedCity", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_FirstPoint_GcCorrectedCityAndDistrict {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_FirstPoint_GcCorrectedCityAndDistrict", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_FirstPoint_GcCorrectedCountryCode {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_FirstPoint_GcCorrectedCountryCode", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_FirstPoint_GcCorrectedDistrict {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_FirstPoint_GcCorrectedDistrict", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_FirstPoint_GcCorrectedPostcode {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_FirstPoint_GcCorrectedPostcode", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_FirstPoint_GcCorrectedStreet {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_FirstPoint_GcCorrectedStreet", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_FirstPoint_GcInputCity {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_FirstPoint_GcInputCity", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_FirstPoint_GcInputPostcode {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_FirstPoint_GcInputPostcode", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_FirstPoint_GcInputStreet {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_FirstPoint_GcInputStreet", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_FirstPoint_GcStreetQuality {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_FirstPoint_GcStreetQuality", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_FirstPoint_GcTotalQuality {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_FirstPoint_GcTotalQuality", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_GcCityQuality {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_GcCityQuality", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_GcCorrectedCity {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_GcCorrectedCity", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_GcCorrectedCityAndDistrict {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_GcCorrectedCityAndDistrict", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_GcCorrectedCountryCode {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_GcCorrectedCountryCode", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_GcCorrectedDistrict {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_GcCorrectedDistrict", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_GcCorrectedPostcode {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_GcCorrectedPostcode", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_GcCorrectedStreet {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_GcCorrectedStreet", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_GcInputCity {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_GcInputCity", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_GcInputPostcode {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_GcInputPostcode", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_GcInputStreet {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_GcInputStreet", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_GcStreetQuality {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_GcStreetQuality", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_GcTotalQuality {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_GcTotalQuality", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_SecondPoint_GcCityQuality {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_SecondPoint_GcCityQuality", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_SecondPoint_GcCorrectedCity {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_SecondPoint_GcCorrectedCity", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_SecondPoint_GcCorrectedCityAndDistrict {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_SecondPoint_GcCorrectedCityAndDistrict", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_SecondPoint_GcCorrectedCountryCode {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_SecondPoint_GcCorrectedCountryCode", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_SecondPoint_GcCorrectedDistrict {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_SecondPoint_GcCorrectedDistrict", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_SecondPoint_GcCorrectedPostcode {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_SecondPoint_GcCorrectedPostcode", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_SecondPoint_GcCorrectedStreet {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_SecondPoint_GcCorrectedStreet", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_SecondPoint_GcInputCity {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_SecondPoint_GcInputCity", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_SecondPoint_GcInputPostcode {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_SecondPoint_GcInputPostcode", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_SecondPoint_GcInputStreet {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_SecondPoint_GcInputStreet", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_SecondPoint_GcStreetQuality {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_SecondPoint_GcStreetQuality", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_SecondPoint_GcTotalQuality {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_SecondPoint_GcTotalQuality", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_TimestampCreated {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_TimestampCreated", resourceCulture);
            }
        }
        
        internal static string Import_DefaultColumnName_TimestampUpdated {
            get {
                return ResourceManager.GetString("Import_DefaultColumnName_TimestampUpdated", resourceCulture);
            }
        }
        
        internal static string Import_ErrorFileName {
            get {
                return ResourceManager.GetString("Import_ErrorFileName", resourceCulture);
            }
        }
        
        internal static string Import_FixErrors_NoLocationSelected {
            get {
                return ResourceManager.GetString("Import_FixErrors_NoLocationSelected", resourceCulture);
            }
        }
        
        internal static string ImportActionImport {
            get {
                return ResourceManager.GetString("ImportActionImport", resourceCulture);
            }
        }
        
        internal static string ImportActionTest {
            get {
                return ResourceManager.GetString("ImportActionTest", resourceCulture);
            }
        }
        
        internal static string ImportAllSourceColumns {
            get {
                return ResourceManager.GetString("ImportAllSourceColumns", resourceCulture);
            }
        }
        
        internal static string ImportColumn {
            get {
                return ResourceManager.GetString("ImportColumn", resourceCulture);
            }
        }
        
        internal static string ImportDoneCaption {
            get {
                return ResourceManager.GetString("ImportDoneCaption", resourceCulture);
            }
        }
        
        internal static string ImportDuplicateColumn {
            get {
                return ResourceManager.GetString("ImportDuplicateColumn", resourceCulture);
            }
        }
        
        internal static string ImportError {
            get {
                return ResourceManager.GetString("ImportError", resourceCulture);
            }
        }
        
        internal static string ImportErrorCaption {
            get {
                return ResourceManager.GetString("ImportErrorCaption", resourceCulture);
            }
        }
        
        internal static string ImportErrorText {
            get {
                return ResourceManager.GetString("ImportErrorText", resourceCulture);
            }
        }
        
        internal static string ImportException {
            get {
                return ResourceManager.GetString("ImportException", resourceCulture);
            }
        }
        
        internal static string ImportFinishedStepDescription {
            get {
                return ResourceManager.GetString("ImportFinishedStepDescription", resourceCulture);
            }
        }
        
        internal static string ImportFinishedStepTitle {
            get {
                return ResourceManager.GetString("ImportFinishedStepTitle", resourceCulture);
            }
        }
        
        internal static string Importing {
            get {
                return ResourceManager.GetString("Importing", resourceCulture);
            }
        }
        
        internal static string ImportInLayer {
            get {
                return ResourceManager.GetString("ImportInLayer", resourceCulture);
            }
        }
        
        internal static string ImportMultipleSourceColumns {
            get {
                return ResourceManager.GetString("ImportMultipleSourceColumns", resourceCulture);
            }
        }
        
        internal static string ImportNotFinished {
            get {
                return ResourceManager.GetString("ImportNotFinished", resourceCulture);
            }
        }
        
        internal static string ImportResultColumnName {
            get {
                return ResourceManager.GetString("ImportResultColumnName", resourceCulture);
            }
        }
        
        internal static string ImportSeparatorComma {
            get {
                return ResourceManager.GetString("ImportSeparatorComma", resourceCulture);
            }
        }
        
        internal static string ImportSeparatorOther {
            get {
                return ResourceManager.GetString("ImportSeparatorOther", resourceCulture);
            }
        }
        
        internal static string ImportSeparatorSemicolon {
            get {
                return ResourceManager.GetString("ImportSeparatorSemicolon", resourceCulture);
            }
        }
        
        internal static string ImportSeparatorSpace {
            get {
                return ResourceManager.GetString("ImportSeparatorSpace", resourceCulture);
            }
        }
        
        internal static string ImportSeparatorTabulator {
            get {
                return ResourceManager.GetString("ImportSeparatorTabulator", resourceCulture);
            }
        }
        
        internal static string ImportSettingsName {
            get {
                return ResourceManager.GetString("ImportSettingsName", resourceCulture);
            }
        }
        
        internal static string ImportStringIdentifierNone {
            get {
                return ResourceManager.GetString("ImportStringIdentifierNone", resourceCulture);
            }
        }
        
        internal static string ImportTableNotAccessable {
            get {
                return ResourceManager.GetString("ImportTableNotAccessable", resourceCulture);
            }
        }
        
        internal static string ImportTTAddOverwrite {
            get {
                return ResourceManager.GetString("ImportTTAddOverwrite", resourceCulture);
            }
        }
        
        internal static string ImportTTCalcMode {
            get {
                return ResourceManager.GetString("ImportTTCalcMode", resourceCulture);
            }
        }
        
        internal static string ImportTTFloat {
            get {
                return ResourceManager.GetString("ImportTTFloat", resourceCulture);
            }
        }
        
        internal static string ImportTTInitialize {
            get {
                return ResourceManager.GetString("ImportTTInitialize", resourceCulture);
            }
        }
        
        internal static string ImportTTInteger {
            get {
                return ResourceManager.GetString("ImportTTInteger", resourceCulture);
            }
        }
        
        internal static string ImportTTMatchCol {
            get {
                return ResourceManager.GetString("ImportTTMatchCol", resourceCulture);
            }
        }
        
        internal static string ImportTTString {
            get {
                return ResourceManager.GetString("ImportTTString", resourceCulture);
            }
        }
        
        internal static string ImportWizard_Cancel {
            get {
                return ResourceManager.GetString("ImportWizard_Cancel", resourceCulture);
            }
        }
        
        internal static string ImportWizard_CantImportInColumn {
            get {
                return ResourceManager.GetString("ImportWizard_CantImportInColumn", resourceCulture);
            }
        }
        
        internal static string ImportWizard_ColumnNotFound {
            get {
                return ResourceManager.GetString("ImportWizard_ColumnNotFound", resourceCulture);
            }
        }
        
        internal static string ImportWizard_Concurrency {
            get {
                return ResourceManager.GetString("ImportWizard_Concurrency", resourceCulture);
            }
        }
        
        internal static string ImportWizard_IllegalFilename {
            get {
                return ResourceManager.GetString("ImportWizard_IllegalFilename", resourceCulture);
            }
        }
        
        internal static string ImportWizard_InvalidConfiguration {
            get {
                return ResourceManager.GetString("ImportWizard_InvalidConfiguration", resourceCulture);
            }
        }
        
        internal static string ImportWizard_LayerNotFound {
            get {
                return ResourceManager.GetString("ImportWizard_LayerNotFound", resourceCulture);
            }
        }
        
        internal static string ImportWizard_NoCols {
            get {
                return ResourceManager.GetString("ImportWizard_NoCols", resourceCulture);
            }
        }
        
        internal static string ImportWizard_NoMatchCol {
            get {
                return ResourceManager.GetString("ImportWizard_NoMatchCol", resourceCulture);
            }
        }
        
        internal static string ImportWizard_PluginInterrupt {
            get {
                return ResourceManager.GetString("ImportWizard_PluginInterrupt", resourceCulture);
            }
        }
        
        internal static string ImportWizard_SavedImportDoesNotExist {
            get {
                return ResourceManager.GetString("ImportWizard_SavedImportDoesNotExist", resourceCulture);
            }
        }
        
        internal static string ImportWizard_XML {
            get {
                return ResourceManager.GetString("ImportWizard_XML", resourceCulture);
            }
        }
        
        internal static string ImportWizardClipboardCaptionPart {
            get {
                return ResourceManager.GetString("ImportWizardClipboardCaptionPart", resourceCulture);
            }
        }
        
        internal static string ImportWizardCounterColumnName {
            get {
                return ResourceManager.GetString("ImportWizardCounterColumnName", resourceCulture);
            }
        }
        
        internal static string ImportWizardGeocodeDescription {
            get {
                return ResourceManager.GetString("ImportWizardGeocodeDescription", resourceCulture);
            }
        }
        
        internal static string ImportWizardGeocodeMatchCaption {
            get {
                return ResourceManager.GetString("ImportWizardGeocodeMatchCaption", resourceCulture);
            }
        }
        
        internal static string ImportWizardImportDescription {
            get {
                return ResourceManager.GetString("ImportWizardImportDescription", resourceCulture);
            }
        }
        
        internal static string ImportWizardMatchGeocodeStepTitle {
            get {
                return ResourceManager.GetString("ImportWizardMatchGeocodeStepTitle", resourceCulture);
            }
        }
        
        internal static string ImportWizardMatchImportStepTitle {
            get {
                return ResourceManager.GetString("ImportWizardMatchImportStepTitle", resourceCulture);
            }
        }
        
        internal static string ImportWizardReportGeocode {
            get {
                return ResourceManager.GetString("ImportWizardReportGeocode", resourceCulture);
            }
        }
        
        internal static string ImportWizardReportGeocodePO {
            get {
                return ResourceManager.GetString("ImportWizardReportGeocodePO", resourceCulture);
            }
        }
        
        internal static string ImportWizardReportImport {
            get {
                return ResourceManager.GetString("ImportWizardReportImport", resourceCulture);
            }
        }
        
        internal static string ImportWizardReportImportPO {
            get {
                return ResourceManager.GetString("ImportWizardReportImportPO", resourceCulture);
            }
        }
        
        internal static string ImportWizardReportSaved {
            get {
                return ResourceManager.GetString("ImportWizardReportSaved", resourceCulture);
            }
        }
        
        internal static string ImportWizardReportSavedPO {
            get {
                return ResourceManager.GetString("ImportWizardReportSavedPO", resourceCulture);
            }
        }
        
        internal static string ImportWizardSavedDescription {
            get {
                return ResourceManager.GetString("ImportWizardSavedDescription", resourceCulture);
            }
        }
        
        internal static string ImportWizardTextFileCaptionPart {
            get {
                return ResourceManager.GetString("ImportWizardTextFileCaptionPart", resourceCulture);
            }
        }
        
        internal static string ImportWizardUnableToLoadResource {
            get {
                return ResourceManager.GetString("ImportWizardUnableToLoadResource", resourceCulture);
            }
        }
        
        internal static string ImportWizardUnknownError {
            get {
                return ResourceManager.GetString("ImportWizardUnknownError", resourceCulture);
            }
        }
        
        internal static string ImportWzrd_btnFinish {
            get {
                return ResourceManager.GetString("ImportWzrd_btnFinish", resourceCulture);
            }
        }
        
        internal static string ImportWzrd_btnNext {
            get {
                return ResourceManager.GetString("ImportWzrd_btnNext", resourceCulture);
            }
        }
        
        internal static string ImportWzrd_Msg_ErrorOpenDB {
            get {
                return ResourceManager.GetString("ImportWzrd_Msg_ErrorOpenDB", resourceCulture);
            }
        }
        
        internal static string ImportWzrd_Msg_ErrorRead {
            get {
                return ResourceManager.GetString("ImportWzrd_Msg_ErrorRead", resourceCulture);
            }
        }
        
        internal static string ImportWzrd_Msg_FileAlreadyOpen {
            get {
                return ResourceManager.GetString("ImportWzrd_Msg_FileAlreadyOpen", resourceCulture);
            }
        }
        
        internal static string ImportWzrd_Msg_NoTables {
            get {
                return ResourceManager.GetString("ImportWzrd_Msg_NoTables", resourceCulture);
            }
        }
        
        internal static string ImportWzrd_Msg_NoTextLines {
            get {
                return ResourceManager.GetString("ImportWzrd_Msg_NoTextLines", resourceCulture);
            }
        }
        
        internal static string ImportWzrd_Msg_uaNone {
            get {
                return ResourceManager.GetString("ImportWzrd_Msg_uaNone", resourceCulture);
            }
        }
        
        internal static string ImportWzrd_Msg_uaOnlyCompare {
            get {
                return ResourceManager.GetString("ImportWzrd_Msg_uaOnlyCompare", resourceCulture);
            }
        }
        
        internal static string ImportWzrd_Msg_uaOnlyConnections {
            get {
                return ResourceManager.GetString("ImportWzrd_Msg_uaOnlyConnections", resourceCulture);
            }
        }
        
        internal static string ImportWzrd_Msg_uaOnlyNewColumns {
            get {
                return ResourceManager.GetString("ImportWzrd_Msg_uaOnlyNewColumns", resourceCulture);
            }
        }
        
        internal static string ImportWzrd_strImporttable {
            get {
                return ResourceManager.GetString("ImportWzrd_strImporttable", resourceCulture);
            }
        }
        
        internal static string ImportWzrd_strLayertable {
            get {
                return ResourceManager.GetString("ImportWzrd_strLayertable", resourceCulture);
            }
        }
        
        internal static string Inch {
            get {
                return ResourceManager.GetString("Inch", resourceCulture);
            }
        }
        
        internal static string IndexCircularReference {
            get {
                return ResourceManager.GetString("IndexCircularReference", resourceCulture);
            }
        }
        
        internal static string InfoBrowser_Navigation_RootText_ActiveSelections {
            get {
                return ResourceManager.GetString("InfoBrowser_Navigation_RootText_ActiveSelections", resourceCulture);
            }
        }
        
        internal static string InfoBrowser_Navigation_RootText_StoredSelections {
            get {
                return ResourceManager.GetString("InfoBrowser_Navigation_RootText_StoredSelections", resourceCulture);
            }
        }
        
        internal static string InfoLayerControlAvg {
            get {
                return ResourceManager.GetString("InfoLayerControlAvg", resourceCulture);
            }
        }
        
        internal static string InfoLayerControlMax {
            get {
                return ResourceManager.GetString("InfoLayerControlMax", resourceCulture);
            }
        }
        
        internal static string InfoLayerControlMin {
            get {
                return ResourceManager.GetString("InfoLayerControlMin", resourceCulture);
            }
        }
        
        internal static string InfoLayerControlSum {
            get {
                return ResourceManager.GetString("InfoLayerControlSum", resourceCulture);
            }
        }
        
        internal static string InfoText_CannotShowLegend {
            get {
                return ResourceManager.GetString("InfoText_CannotShowLegend", resourceCulture);
            }
        }
        
        internal static string InfoText_CompositionList_Parameters {
            get {
                return ResourceManager.GetString("InfoText_CompositionList_Parameters", resourceCulture);
            }
        }
        
        internal static string InfoText_CompositionList_Progress {
            get {
                return ResourceManager.GetString("InfoText_CompositionList_Progress", resourceCulture);
            }
        }
        
        internal static string InfoText_CompositionList_Result {
            get {
                return ResourceManager.GetString("InfoText_CompositionList_Result", resourceCulture);
            }
        }
        
        internal static string InfoText_GeocodeErrorFixing_Address {
            get {
                return ResourceManager.GetString("InfoText_GeocodeErrorFixing_Address", resourceCulture);
            }
        }
        
        internal static string InfoText_GeocodeErrorFixing_Coordinates {
            get {
                return ResourceManager.GetString("InfoText_GeocodeErrorFixing_Coordinates", resourceCulture);
            }
        }
        
        internal static string InfoText_GeocodeErrorFixing_Plz {
            get {
                return ResourceManager.GetString("InfoText_GeocodeErrorFixing_Plz", resourceCulture);
            }
        }
        
        internal static string InfoText_ImportErrorFixing_Lines {
            get {
                return ResourceManager.GetString("InfoText_ImportErrorFixing_Lines", resourceCulture);
            }
        }
        
        internal static string InfoText_ImportErrorFixing_Points {
            get {
                return ResourceManager.GetString("InfoText_ImportErrorFixing_Points", resourceCulture);
            }
        }
        
        internal static string InfoText_ImportErrorFixing_Polygons {
            get {
                return ResourceManager.GetString("InfoText_ImportErrorFixing_Polygons", resourceCulture);
            }
        }
        
        internal static string InfoText_ImportFinish {
            get {
                return ResourceManager.GetString("InfoText_ImportFinish", resourceCulture);
            }
        }
        
        internal static string InfoText_LocationRanking_Parameters {
            get {
                return ResourceManager.GetString("InfoText_LocationRanking_Parameters", resourceCulture);
            }
        }
        
        internal static string InfoText_LocationRanking_Progress {
            get {
                return ResourceManager.GetString("InfoText_LocationRanking_Progress", resourceCulture);
            }
        }
        
        internal static string InfoText_Progress_Geocoding {
            get {
                return ResourceManager.GetString("InfoText_Progress_Geocoding", resourceCulture);
            }
        }
        
        internal static string InfoText_ReplaceLayer_Parameters {
            get {
                return ResourceManager.GetString("InfoText_ReplaceLayer_Parameters", resourceCulture);
            }
        }
        
        internal static string InfoText_ReplaceLayer_Parameters1 {
            get {
                return ResourceManager.GetString("InfoText_ReplaceLayer_Parameters1", resourceCulture);
            }
        }
        
        internal static string InfoText_ReplaceLayer_Progress {
            get {
                return ResourceManager.GetString("InfoText_ReplaceLayer_Progress", resourceCulture);
            }
        }
        
        internal static string InfoText_ReplaceLayer_Progress1 {
            get {
                return ResourceManager.GetString("InfoText_ReplaceLayer_Progress1", resourceCulture);
            }
        }
        
        internal static string InfoText_ReplaceLayer_Result {
            get {
                return ResourceManager.GetString("InfoText_ReplaceLayer_Result", resourceCulture);
            }
        }
        
        internal static string InfoText_ReplaceLayer_Result1 {
            get {
                return ResourceManager.GetString("InfoText_ReplaceLayer_Result1", resourceCulture);
            }
        }
        
        internal static string Initialize {
            get {
                return ResourceManager.GetString("Initialize", resourceCulture);
            }
        }
        
        internal static string InsertAreaValue {
            get {
                return ResourceManager.GetString("InsertAreaValue", resourceCulture);
            }
        }
        
        internal static string InsertDifference {
            get {
                return ResourceManager.GetString("InsertDifference", resourceCulture);
            }
        }
        
        internal static string InsertPerimeterValue {
            get {
                return ResourceManager.GetString("InsertPerimeterValue", resourceCulture);
            }
        }
        
        internal static string InsertQuotient {
            get {
                return ResourceManager.GetString("InsertQuotient", resourceCulture);
            }
        }
        
        internal static string IntegerColumn {
            get {
                return ResourceManager.GetString("IntegerColumn", resourceCulture);
            }
        }
        
        internal static string IPStartLine {
            get {
                return ResourceManager.GetString("IPStartLine", resourceCulture);
            }
        }
        
        internal static string IPStartPoint {
            get {
                return ResourceManager.GetString("IPStartPoint", resourceCulture);
            }
        }
        
        internal static string IsochroneCalculator_Distance {
            get {
                return ResourceManager.GetString("IsochroneCalculator_Distance", resourceCulture);
            }
        }
        
        internal static string IsochronesAreaLayerCreated {
            get {
                return ResourceManager.GetString("IsochronesAreaLayerCreated", resourceCulture);
            }
        }
        
        internal static string IsochronesCalculated {
            get {
                return ResourceManager.GetString("IsochronesCalculated", resourceCulture);
            }
        }
        
        internal static string IsochronesCancelled {
            get {
                return ResourceManager.GetString("IsochronesCancelled", resourceCulture);
            }
        }
        
        internal static string IsochronesColumnCreationCancelled {
            get {
                return ResourceManager.GetString("IsochronesColumnCreationCancelled", resourceCulture);
            }
        }
        
        internal static string IsochronesCumulatedDataInColumn {
            get {
                return ResourceManager.GetString("IsochronesCumulatedDataInColumn", resourceCulture);
            }
        }
        
        internal static string IsochronesDataFor {
            get {
                return ResourceManager.GetString("IsochronesDataFor", resourceCulture);
            }
        }
        
        internal static string IsochronesDistanceInColumn {
            get {
                return ResourceManager.GetString("IsochronesDistanceInColumn", resourceCulture);
            }
        }
        
        internal static string IsochronesFinishedStepDescription {
            get {
                return ResourceManager.GetString("IsochronesFinishedStepDescription", resourceCulture);
            }
        }
        
        internal static string IsochronesFinishedStepTitle {
            get {
                return ResourceManager.GetString("IsochronesFinishedStepTitle", resourceCulture);
            }
        }
        
        internal static string IsochronesInCumulated {
            get {
                return ResourceManager.GetString("IsochronesInCumulated", resourceCulture);
            }
        }
        
        internal static string IsochronesInDistance {
            get {
                return ResourceManager.GetString("IsochronesInDistance", resourceCulture);
            }
        }
        
        internal static string IsochronesInMinutes {
            get {
                return ResourceManager.GetString("IsochronesInMinutes", resourceCulture);
            }
        }
        
        internal static string IsochronesInsertDistanceckb {
            get {
                return ResourceManager.GetString("IsochronesInsertDistanceckb", resourceCulture);
            }
        }
        
        internal static string IsochronesInsertTimeckb {
            get {
                return ResourceManager.GetString("IsochronesInsertTimeckb", resourceCulture);
            }
        }
        
        internal static string IsochronesLocationColumnName {
            get {
                return ResourceManager.GetString("IsochronesLocationColumnName", resourceCulture);
            }
        }
    }
}
