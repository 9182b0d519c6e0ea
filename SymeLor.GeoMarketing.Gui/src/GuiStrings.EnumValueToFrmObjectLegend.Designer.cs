namespace SymeLor.GeoMarketing.Gui {
    internal partial class GuiStrings {
        
        internal static string EnumValue_OnOffBool_On {
            get {
                return ResourceManager.GetString("EnumValue_OnOffBool_On", resourceCulture);
            }
        }
        
        internal static string EnumValue_YesNoBool_No {
            get {
                return ResourceManager.GetString("EnumValue_YesNoBool_No", resourceCulture);
            }
        }
        
        internal static string EnumValue_YesNoBool_Yes {
            get {
                return ResourceManager.GetString("EnumValue_YesNoBool_Yes", resourceCulture);
            }
        }
        
        internal static string Err_ExcelSizeLimit {
            get {
                return ResourceManager.GetString("Err_ExcelSizeLimit", resourceCulture);
            }
        }
        
        internal static string Err_InvalidDemandLimit {
            get {
                return ResourceManager.GetString("Err_InvalidDemandLimit", resourceCulture);
            }
        }
        
        internal static string errLabel_DirectoryNotExist {
            get {
                return ResourceManager.GetString("errLabel_DirectoryNotExist", resourceCulture);
            }
        }
        
        internal static string ErrMsg_BitmapCreationFailed {
            get {
                return ResourceManager.GetString("ErrMsg_BitmapCreationFailed", resourceCulture);
            }
        }
        
        internal static string ErrMsg_CannotCreateBestLocationsDialog {
            get {
                return ResourceManager.GetString("ErrMsg_CannotCreateBestLocationsDialog", resourceCulture);
            }
        }
        
        internal static string ErrMsg_CopyToClipboardFailed {
            get {
                return ResourceManager.GetString("ErrMsg_CopyToClipboardFailed", resourceCulture);
            }
        }
        
        internal static string ErrMsg_ImportTemplateFailed {
            get {
                return ResourceManager.GetString("ErrMsg_ImportTemplateFailed", resourceCulture);
            }
        }
        
        internal static string ErrMsg_InvalidIDColumnValue {
            get {
                return ResourceManager.GetString("ErrMsg_InvalidIDColumnValue", resourceCulture);
            }
        }
        
        internal static string ErrMsg_NewMapLayerFailed {
            get {
                return ResourceManager.GetString("ErrMsg_NewMapLayerFailed", resourceCulture);
            }
        }
        
        internal static string ErrMsg_NoWritingRights {
            get {
                return ResourceManager.GetString("ErrMsg_NoWritingRights", resourceCulture);
            }
        }
        
        internal static string ErrMsg_PathInvalid {
            get {
                return ResourceManager.GetString("ErrMsg_PathInvalid", resourceCulture);
            }
        }
        
        internal static string ErrMsg_PathNotFound {
            get {
                return ResourceManager.GetString("ErrMsg_PathNotFound", resourceCulture);
            }
        }
        
        internal static string Error_FileOpened {
            get {
                return ResourceManager.GetString("Error_FileOpened", resourceCulture);
            }
        }
        
        internal static string ErrorCreatingZones {
            get {
                return ResourceManager.GetString("ErrorCreatingZones", resourceCulture);
            }
        }
        
        internal static string ErrorFileNameInvalid {
            get {
                return ResourceManager.GetString("ErrorFileNameInvalid", resourceCulture);
            }
        }
        
        internal static string ErrorFileNameMissing {
            get {
                return ResourceManager.GetString("ErrorFileNameMissing", resourceCulture);
            }
        }
        
        internal static string ErrorIndexColumnName {
            get {
                return ResourceManager.GetString("ErrorIndexColumnName", resourceCulture);
            }
        }
        
        internal static string ErrorMessage {
            get {
                return ResourceManager.GetString("ErrorMessage", resourceCulture);
            }
        }
        
        internal static string ErrorMessageNotSent {
            get {
                return ResourceManager.GetString("ErrorMessageNotSent", resourceCulture);
            }
        }
        
        internal static string ErrorModule {
            get {
                return ResourceManager.GetString("ErrorModule", resourceCulture);
            }
        }
        
        internal static string ErrorProtocol {
            get {
                return ResourceManager.GetString("ErrorProtocol", resourceCulture);
            }
        }
        
        internal static string ErrorProtocolExplanation {
            get {
                return ResourceManager.GetString("ErrorProtocolExplanation", resourceCulture);
            }
        }
        
        internal static string ErrorTableName {
            get {
                return ResourceManager.GetString("ErrorTableName", resourceCulture);
            }
        }
        
        internal static string ExponentialFunction {
            get {
                return ResourceManager.GetString("ExponentialFunction", resourceCulture);
            }
        }
        
        internal static string Export_NoSelection {
            get {
                return ResourceManager.GetString("Export_NoSelection", resourceCulture);
            }
        }
        
        internal static string ExportAsGraphicDescription {
            get {
                return ResourceManager.GetString("ExportAsGraphicDescription", resourceCulture);
            }
        }
        
        internal static string ExportAsHtmlDescription {
            get {
                return ResourceManager.GetString("ExportAsHtmlDescription", resourceCulture);
            }
        }
        
        internal static string ExportAsTextDescription {
            get {
                return ResourceManager.GetString("ExportAsTextDescription", resourceCulture);
            }
        }
        
        internal static string ExportBitmapCustomResolution {
            get {
                return ResourceManager.GetString("ExportBitmapCustomResolution", resourceCulture);
            }
        }
        
        internal static string ExportBitmapCustomWidth {
            get {
                return ResourceManager.GetString("ExportBitmapCustomWidth", resourceCulture);
            }
        }
        
        internal static string ExportBitmapPrint {
            get {
                return ResourceManager.GetString("ExportBitmapPrint", resourceCulture);
            }
        }
        
        internal static string ExportBitmapPrintFine {
            get {
                return ResourceManager.GetString("ExportBitmapPrintFine", resourceCulture);
            }
        }
        
        internal static string ExportBitmapPrintRough {
            get {
                return ResourceManager.GetString("ExportBitmapPrintRough", resourceCulture);
            }
        }
        
        internal static string ExportBitmapScreen {
            get {
                return ResourceManager.GetString("ExportBitmapScreen", resourceCulture);
            }
        }
        
        internal static string ExportFinishedStepDescription {
            get {
                return ResourceManager.GetString("ExportFinishedStepDescription", resourceCulture);
            }
        }
        
        internal static string ExportFinishedStepTitle {
            get {
                return ResourceManager.GetString("ExportFinishedStepTitle", resourceCulture);
            }
        }
        
        internal static string ExportingHTML {
            get {
                return ResourceManager.GetString("ExportingHTML", resourceCulture);
            }
        }
        
        internal static string ExportingLayerToPdf {
            get {
                return ResourceManager.GetString("ExportingLayerToPdf", resourceCulture);
            }
        }
        
        internal static string ExportingTable {
            get {
                return ResourceManager.GetString("ExportingTable", resourceCulture);
            }
        }
        
        internal static string ExportLayertableStepDescription {
            get {
                return ResourceManager.GetString("ExportLayertableStepDescription", resourceCulture);
            }
        }
        
        internal static string ExportLayertableStepTitle {
            get {
                return ResourceManager.GetString("ExportLayertableStepTitle", resourceCulture);
            }
        }
        
        internal static string ExportLayoutAsClickableMapStepDescription {
            get {
                return ResourceManager.GetString("ExportLayoutAsClickableMapStepDescription", resourceCulture);
            }
        }
        
        internal static string ExportLayoutAsClickableMapStepTitle {
            get {
                return ResourceManager.GetString("ExportLayoutAsClickableMapStepTitle", resourceCulture);
            }
        }
        
        internal static string ExportLayoutAsGraphicStepDescription {
            get {
                return ResourceManager.GetString("ExportLayoutAsGraphicStepDescription", resourceCulture);
            }
        }
        
        internal static string ExportLayoutAsGraphicStepTitle {
            get {
                return ResourceManager.GetString("ExportLayoutAsGraphicStepTitle", resourceCulture);
            }
        }
        
        internal static string ExportWizardAskOverwrite {
            get {
                return ResourceManager.GetString("ExportWizardAskOverwrite", resourceCulture);
            }
        }
        
        internal static string ExportWizardAskOverwriteCap {
            get {
                return ResourceManager.GetString("ExportWizardAskOverwriteCap", resourceCulture);
            }
        }
        
        internal static string ExportWizardAskOverwriteExcelAccess {
            get {
                return ResourceManager.GetString("ExportWizardAskOverwriteExcelAccess", resourceCulture);
            }
        }
        
        internal static string ExportWizardCannotExport {
            get {
                return ResourceManager.GetString("ExportWizardCannotExport", resourceCulture);
            }
        }
        
        internal static string ExportWizardClipboard {
            get {
                return ResourceManager.GetString("ExportWizardClipboard", resourceCulture);
            }
        }
        
        internal static string ExportWizardClipboardException {
            get {
                return ResourceManager.GetString("ExportWizardClipboardException", resourceCulture);
            }
        }
        
        internal static string ExportWizardEnterFileName {
            get {
                return ResourceManager.GetString("ExportWizardEnterFileName", resourceCulture);
            }
        }
        
        internal static string ExportWizardEnterResolution {
            get {
                return ResourceManager.GetString("ExportWizardEnterResolution", resourceCulture);
            }
        }
        
        internal static string ExportWizardExcelException {
            get {
                return ResourceManager.GetString("ExportWizardExcelException", resourceCulture);
            }
        }
        
        internal static string ExportWizardException {
            get {
                return ResourceManager.GetString("ExportWizardException", resourceCulture);
            }
        }
        
        internal static string ExportWizardFile {
            get {
                return ResourceManager.GetString("ExportWizardFile", resourceCulture);
            }
        }
        
        internal static string ExportWizardFileNameInvalid {
            get {
                return ResourceManager.GetString("ExportWizardFileNameInvalid", resourceCulture);
            }
        }
        
        internal static string ExportWizardFilenameMissing {
            get {
                return ResourceManager.GetString("ExportWizardFilenameMissing", resourceCulture);
            }
        }
        
        internal static string ExportWizardFilterCSV {
            get {
                return ResourceManager.GetString("ExportWizardFilterCSV", resourceCulture);
            }
        }
        
        internal static string ExportWizardFilterPDF {
            get {
                return ResourceManager.GetString("ExportWizardFilterPDF", resourceCulture);
            }
        }
        
        internal static string ExportWizardHeightNaN {
            get {
                return ResourceManager.GetString("ExportWizardHeightNaN", resourceCulture);
            }
        }
        
        internal static string ExportWizardHeightZero {
            get {
                return ResourceManager.GetString("ExportWizardHeightZero", resourceCulture);
            }
        }
        
        internal static string ExportWizardHtmlDataPageException {
            get {
                return ResourceManager.GetString("ExportWizardHtmlDataPageException", resourceCulture);
            }
        }
        
        internal static string ExportWizardHtmlFilter {
            get {
                return ResourceManager.GetString("ExportWizardHtmlFilter", resourceCulture);
            }
        }
        
        internal static string ExportWizardHtmlImageException {
            get {
                return ResourceManager.GetString("ExportWizardHtmlImageException", resourceCulture);
            }
        }
        
        internal static string ExportWizardHtmlIndexPageException {
            get {
                return ResourceManager.GetString("ExportWizardHtmlIndexPageException", resourceCulture);
            }
        }
        
        internal static string ExportWizardManyMaps {
            get {
                return ResourceManager.GetString("ExportWizardManyMaps", resourceCulture);
            }
        }
        
        internal static string ExportWizardMDBMissing {
            get {
                return ResourceManager.GetString("ExportWizardMDBMissing", resourceCulture);
            }
        }
        
        internal static string ExportWizardNoColumns {
            get {
                return ResourceManager.GetString("ExportWizardNoColumns", resourceCulture);
            }
        }
        
        internal static string ExportWizardNoLayers {
            get {
                return ResourceManager.GetString("ExportWizardNoLayers", resourceCulture);
            }
        }
        
        internal static string ExportWizardNoLayouts {
            get {
                return ResourceManager.GetString("ExportWizardNoLayouts", resourceCulture);
            }
        }
        
        internal static string ExportWizardNoLayoutSelected {
            get {
                return ResourceManager.GetString("ExportWizardNoLayoutSelected", resourceCulture);
            }
        }
        
        internal static string ExportWizardNoMaps {
            get {
                return ResourceManager.GetString("ExportWizardNoMaps", resourceCulture);
            }
        }
        
        internal static string ExportWizardNoWritingRights {
            get {
                return ResourceManager.GetString("ExportWizardNoWritingRights", resourceCulture);
            }
        }
        
        internal static string ExportWizardOutOfMemoryException {
            get {
                return ResourceManager.GetString("ExportWizardOutOfMemoryException", resourceCulture);
            }
        }
        
        internal static string ExportWizardPathInvalid {
            get {
                return ResourceManager.GetString("ExportWizardPathInvalid", resourceCulture);
            }
        }
        
        internal static string ExportWizardPathNotFound {
            get {
                return ResourceManager.GetString("ExportWizardPathNotFound", resourceCulture);
            }
        }
        
        internal static string ExportWizardResXNaN {
            get {
                return ResourceManager.GetString("ExportWizardResXNaN", resourceCulture);
            }
        }
        
        internal static string ExportWizardResYNaN {
            get {
                return ResourceManager.GetString("ExportWizardResYNaN", resourceCulture);
            }
        }
        
        internal static string ExportWizardTooManyRows {
            get {
                return ResourceManager.GetString("ExportWizardTooManyRows", resourceCulture);
            }
        }
        
        internal static string ExportWizardWidthNaN {
            get {
                return ResourceManager.GetString("ExportWizardWidthNaN", resourceCulture);
            }
        }
        
        internal static string ExportWizardWidthZero {
            get {
                return ResourceManager.GetString("ExportWizardWidthZero", resourceCulture);
            }
        }
        
        internal static string FailedToCloseSourceLayer {
            get {
                return ResourceManager.GetString("FailedToCloseSourceLayer", resourceCulture);
            }
        }
        
        internal static string FailedToCloseSourceLayerCaption {
            get {
                return ResourceManager.GetString("FailedToCloseSourceLayerCaption", resourceCulture);
            }
        }
        
        internal static string FailedToLoadSourceLayer {
            get {
                return ResourceManager.GetString("FailedToLoadSourceLayer", resourceCulture);
            }
        }
        
        internal static string FailedToLoadSourceLayerCaption {
            get {
                return ResourceManager.GetString("FailedToLoadSourceLayerCaption", resourceCulture);
            }
        }
        
        internal static string FileDoesNotExist {
            get {
                return ResourceManager.GetString("FileDoesNotExist", resourceCulture);
            }
        }
        
        internal static string FileDoesNotExistCaption {
            get {
                return ResourceManager.GetString("FileDoesNotExistCaption", resourceCulture);
            }
        }
        
        internal static string FileFilter_LayoutFiles {
            get {
                return ResourceManager.GetString("FileFilter_LayoutFiles", resourceCulture);
            }
        }
        
        internal static string FileFilter_LayoutTemplates {
            get {
                return ResourceManager.GetString("FileFilter_LayoutTemplates", resourceCulture);
            }
        }
        
        internal static string FileFilterAccess {
            get {
                return ResourceManager.GetString("FileFilterAccess", resourceCulture);
            }
        }
        
        internal static string FileFilterAccess2007 {
            get {
                return ResourceManager.GetString("FileFilterAccess2007", resourceCulture);
            }
        }
        
        internal static string FileFilterAll {
            get {
                return ResourceManager.GetString("FileFilterAll", resourceCulture);
            }
        }
        
        internal static string FileFilterDbase5 {
            get {
                return ResourceManager.GetString("FileFilterDbase5", resourceCulture);
            }
        }
        
        internal static string FileFilterDbaseIII {
            get {
                return ResourceManager.GetString("FileFilterDbaseIII", resourceCulture);
            }
        }
        
        internal static string FileFilterDbaseIV {
            get {
                return ResourceManager.GetString("FileFilterDbaseIV", resourceCulture);
            }
        }
        
        internal static string FileFilterDefault {
            get {
                return ResourceManager.GetString("FileFilterDefault", resourceCulture);
            }
        }
        
        internal static string FileFilterExcel {
            get {
                return ResourceManager.GetString("FileFilterExcel", resourceCulture);
            }
        }
        
        internal static string FileFilterExcel2007 {
            get {
                return ResourceManager.GetString("FileFilterExcel2007", resourceCulture);
            }
        }
        
        internal static string FileFilterText {
            get {
                return ResourceManager.GetString("FileFilterText", resourceCulture);
            }
        }
        
        internal static string FilterNotSet {
            get {
                return ResourceManager.GetString("FilterNotSet", resourceCulture);
            }
        }
        
        internal static string FirstAndSecondColumnEqual {
            get {
                return ResourceManager.GetString("FirstAndSecondColumnEqual", resourceCulture);
            }
        }
        
        internal static string FixedToEightPixel {
            get {
                return ResourceManager.GetString("FixedToEightPixel", resourceCulture);
            }
        }
        
        internal static string FixErrorsAddresses_btnGeocode_Text {
            get {
                return ResourceManager.GetString("FixErrorsAddresses_btnGeocode_Text", resourceCulture);
            }
        }
        
        internal static string FixErrorsCoordinates_btnGeocode_Text {
            get {
                return ResourceManager.GetString("FixErrorsCoordinates_btnGeocode_Text", resourceCulture);
            }
        }
        
        internal static string FixErrorsDataImport_btnImport_Text {
            get {
                return ResourceManager.GetString("FixErrorsDataImport_btnImport_Text", resourceCulture);
            }
        }
        
        internal static string FixErrorsPlzMatching_btnGeocode_Text {
            get {
                return ResourceManager.GetString("FixErrorsPlzMatching_btnGeocode_Text", resourceCulture);
            }
        }
        
        internal static string FixErrorsPositionChosen_btnGeocode_Text {
            get {
                return ResourceManager.GetString("FixErrorsPositionChosen_btnGeocode_Text", resourceCulture);
            }
        }
        
        internal static string FloatingpointColumn {
            get {
                return ResourceManager.GetString("FloatingpointColumn", resourceCulture);
            }
        }
        
        internal static string FontControlFormPreviewText {
            get {
                return ResourceManager.GetString("FontControlFormPreviewText", resourceCulture);
            }
        }
        
        internal static string FontEffect_Contour {
            get {
                return ResourceManager.GetString("FontEffect_Contour", resourceCulture);
            }
        }
        
        internal static string FontEffect_None {
            get {
                return ResourceManager.GetString("FontEffect_None", resourceCulture);
            }
        }
        
        internal static string FontEffect_Rectangle {
            get {
                return ResourceManager.GetString("FontEffect_Rectangle", resourceCulture);
            }
        }
        
        internal static string FontEffectKontur {
            get {
                return ResourceManager.GetString("FontEffectKontur", resourceCulture);
            }
        }
        
        internal static string FontEffectNone {
            get {
                return ResourceManager.GetString("FontEffectNone", resourceCulture);
            }
        }
        
        internal static string FontEffectSquare {
            get {
                return ResourceManager.GetString("FontEffectSquare", resourceCulture);
            }
        }
        
        internal static string FontStyleBold {
            get {
                return ResourceManager.GetString("FontStyleBold", resourceCulture);
            }
        }
        
        internal static string FontStyleBoldItalic {
            get {
                return ResourceManager.GetString("FontStyleBoldItalic", resourceCulture);
            }
        }
        
        internal static string FontStyleItalic {
            get {
                return ResourceManager.GetString("FontStyleItalic", resourceCulture);
            }
        }
        
        internal static string FontStyleLegend1 {
            get {
                return ResourceManager.GetString("FontStyleLegend1", resourceCulture);
            }
        }
        
        internal static string FontStyleLegend2 {
            get {
                return ResourceManager.GetString("FontStyleLegend2", resourceCulture);
            }
        }
        
        internal static string FontStyleLegend3 {
            get {
                return ResourceManager.GetString("FontStyleLegend3", resourceCulture);
            }
        }
        
        internal static string FontStyleLegendContent {
            get {
                return ResourceManager.GetString("FontStyleLegendContent", resourceCulture);
            }
        }
        
        internal static string FontStyleRegular {
            get {
                return ResourceManager.GetString("FontStyleRegular", resourceCulture);
            }
        }
        
        internal static string Foot {
            get {
                return ResourceManager.GetString("Foot", resourceCulture);
            }
        }
        
        internal static string FormatAskForAll {
            get {
                return ResourceManager.GetString("FormatAskForAll", resourceCulture);
            }
        }
        
        internal static string FormatAskForAllHeader {
            get {
                return ResourceManager.GetString("FormatAskForAllHeader", resourceCulture);
            }
        }
        
        internal static string FormatAskForIndividual {
            get {
                return ResourceManager.GetString("FormatAskForIndividual", resourceCulture);
            }
        }
        
        internal static string FormatAskForIndividualHeader {
            get {
                return ResourceManager.GetString("FormatAskForIndividualHeader", resourceCulture);
            }
        }
        
        internal static string FormatNotSupported {
            get {
                return ResourceManager.GetString("FormatNotSupported", resourceCulture);
            }
        }
        
        internal static string FormatNotSupportedCaption {
            get {
                return ResourceManager.GetString("FormatNotSupportedCaption", resourceCulture);
            }
        }
        
        internal static string FormatTabHeader {
            get {
                return ResourceManager.GetString("FormatTabHeader", resourceCulture);
            }
        }
        
        internal static string FormatTocControl_Background {
            get {
                return ResourceManager.GetString("FormatTocControl_Background", resourceCulture);
            }
        }
        
        internal static string FormatTocControl_Heading1 {
            get {
                return ResourceManager.GetString("FormatTocControl_Heading1", resourceCulture);
            }
        }
        
        internal static string FormatTocControl_Heading2 {
            get {
                return ResourceManager.GetString("FormatTocControl_Heading2", resourceCulture);
            }
        }
        
        internal static string FormatTocControl_Heading3 {
            get {
                return ResourceManager.GetString("FormatTocControl_Heading3", resourceCulture);
            }
        }
        
        internal static string FormatTocControl_Heading4 {
            get {
                return ResourceManager.GetString("FormatTocControl_Heading4", resourceCulture);
            }
        }
        
        internal static string FormatTocControl_Heading5 {
            get {
                return ResourceManager.GetString("FormatTocControl_Heading5", resourceCulture);
            }
        }
        
        internal static string FormatTocControl_PageNo1 {
            get {
                return ResourceManager.GetString("FormatTocControl_PageNo1", resourceCulture);
            }
        }
        
        internal static string FormatTocControl_PageNo2 {
            get {
                return ResourceManager.GetString("FormatTocControl_PageNo2", resourceCulture);
            }
        }
        
        internal static string FormatTocControl_PageNo3 {
            get {
                return ResourceManager.GetString("FormatTocControl_PageNo3", resourceCulture);
            }
        }
        
        internal static string FormatTocControl_PageNo4 {
            get {
                return ResourceManager.GetString("FormatTocControl_PageNo4", resourceCulture);
            }
        }
        
        internal static string FormatTocControl_PageNo5 {
            get {
                return ResourceManager.GetString("FormatTocControl_PageNo5", resourceCulture);
            }
        }
        
        internal static string FormulaBoolean {
            get {
                return ResourceManager.GetString("FormulaBoolean", resourceCulture);
            }
        }
        
        internal static string FormulaConstant {
            get {
                return ResourceManager.GetString("FormulaConstant", resourceCulture);
            }
        }
        
        internal static string FormulaFalse {
            get {
                return ResourceManager.GetString("FormulaFalse", resourceCulture);
            }
        }
        
        internal static string FormulaInvalid {
            get {
                return ResourceManager.GetString("FormulaInvalid", resourceCulture);
            }
        }
        
        internal static string FormulaInvalidCaption {
            get {
                return ResourceManager.GetString("FormulaInvalidCaption", resourceCulture);
            }
        }
        
        internal static string FormulaNumeric {
            get {
                return ResourceManager.GetString("FormulaNumeric", resourceCulture);
            }
        }
        
        internal static string FormulaNumericConstant {
            get {
                return ResourceManager.GetString("FormulaNumericConstant", resourceCulture);
            }
        }
        
        internal static string FormulaString {
            get {
                return ResourceManager.GetString("FormulaString", resourceCulture);
            }
        }
        
        internal static string FormulaStringConstant {
            get {
                return ResourceManager.GetString("FormulaStringConstant", resourceCulture);
            }
        }
        
        internal static string FormulaTrue {
            get {
                return ResourceManager.GetString("FormulaTrue", resourceCulture);
            }
        }
        
        internal static string frmAddressGeocodeResultSelectAdress {
            get {
                return ResourceManager.GetString("frmAddressGeocodeResultSelectAdress", resourceCulture);
            }
        }
        
        internal static string frmCalculation_ABCPercent {
            get {
                return ResourceManager.GetString("frmCalculation_ABCPercent", resourceCulture);
            }
        }
        
        internal static string frmCalculation_ABCText {
            get {
                return ResourceManager.GetString("frmCalculation_ABCText", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewABCColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewABCColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewAbsAvgDistColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewAbsAvgDistColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewAreaColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewAreaColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewDiffColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewDiffColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewDistanceToAssignedLocationColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewDistanceToAssignedLocationColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewDistanceToLocationColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewDistanceToLocationColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewIndexColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewIndexColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewLengthColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewLengthColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewLocationIDColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewLocationIDColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewMatrixColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewMatrixColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewPercentAvgDistColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewPercentAvgDistColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewPercentMaxColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewPercentMaxColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewPercentSumColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewPercentSumColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewPerimeterColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewPerimeterColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewPermilleSumColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewPermilleSumColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewQuotColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewQuotColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewRadialColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewRadialColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewRankingColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewRankingColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewTimeToLocationColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewTimeToLocationColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_DefNewTrendColumnName {
            get {
                return ResourceManager.GetString("frmCalculation_DefNewTrendColumnName", resourceCulture);
            }
        }
        
        internal static string frmCalculation_NoLayersWith2NumericColumnsInProject {
            get {
                return ResourceManager.GetString("frmCalculation_NoLayersWith2NumericColumnsInProject", resourceCulture);
            }
        }
        
        internal static string frmCalculation_NoLayersWithNumericColumnsInProject {
            get {
                return ResourceManager.GetString("frmCalculation_NoLayersWithNumericColumnsInProject", resourceCulture);
            }
        }
        
        internal static string frmCalculation_NoPolygonLayerFound {
            get {
                return ResourceManager.GetString("frmCalculation_NoPolygonLayerFound", resourceCulture);
            }
        }
        
        internal static string frmCalculation_NoPolygonOrLineLayerFound {
            get {
                return ResourceManager.GetString("frmCalculation_NoPolygonOrLineLayerFound", resourceCulture);
            }
        }
        
        internal static string frmCalculation_NotEnoughLayersForDistanceCalcs {
            get {
                return ResourceManager.GetString("frmCalculation_NotEnoughLayersForDistanceCalcs", resourceCulture);
            }
        }
        
        internal static string frmCalculation_NotEnoughLayersForNeighbourCalcs {
            get {
                return ResourceManager.GetString("frmCalculation_NotEnoughLayersForNeighbourCalcs", resourceCulture);
            }
        }
        
        internal static string frmColumnSortParams_ClickIcon {
            get {
                return ResourceManager.GetString("frmColumnSortParams_ClickIcon", resourceCulture);
            }
        }
        
        internal static string frmDataTransferContainingObjects {
            get {
                return ResourceManager.GetString("frmDataTransferContainingObjects", resourceCulture);
            }
        }
        
        internal static string frmDataTransferDistributeData {
            get {
                return ResourceManager.GetString("frmDataTransferDistributeData", resourceCulture);
            }
        }
        
        internal static string frmDataTransferHierarchy {
            get {
                return ResourceManager.GetString("frmDataTransferHierarchy", resourceCulture);
            }
        }
        
        internal static string frmDataTransferMatchColumn {
            get {
                return ResourceManager.GetString("frmDataTransferMatchColumn", resourceCulture);
            }
        }
        
        internal static string frmDataTransferNextLocation {
            get {
                return ResourceManager.GetString("frmDataTransferNextLocation", resourceCulture);
            }
        }
        
        internal static string frmDataTransferPointsContained {
            get {
                return ResourceManager.GetString("frmDataTransferPointsContained", resourceCulture);
            }
        }
        
        internal static string frmDeleteResourceDenied_IsInInfoBrowserArchiv {
            get {
                return ResourceManager.GetString("frmDeleteResourceDenied_IsInInfoBrowserArchiv", resourceCulture);
            }
        }
        
        internal static string frmDeleteResourceDenied_IsInLayouts {
            get {
                return ResourceManager.GetString("frmDeleteResourceDenied_IsInLayouts", resourceCulture);
            }
        }
        
        internal static string frmDeleteResourceDenied_IsOpenElsewhere {
            get {
                return ResourceManager.GetString("frmDeleteResourceDenied_IsOpenElsewhere", resourceCulture);
            }
        }
        
        internal static string frmDeleteResourceDenied_IsOpenLocal {
            get {
                return ResourceManager.GetString("frmDeleteResourceDenied_IsOpenLocal", resourceCulture);
            }
        }
        
        internal static string frmGetFontAndAlignment_Title {
            get {
                return ResourceManager.GetString("frmGetFontAndAlignment_Title", resourceCulture);
            }
        }
        
        internal static string frmLegendFormatCategories_Title {
            get {
                return ResourceManager.GetString("frmLegendFormatCategories_Title", resourceCulture);
            }
        }
        
        internal static string frmObjectLegendLayer {
            get {
                return ResourceManager.GetString("frmObjectLegendLayer", resourceCulture);
            }
        }
        
        internal static string frmObjectLegendLegendText {
            get {
                return ResourceManager.GetString("frmObjectLegendLegendText", resourceCulture);
            }
        }
    }
}
