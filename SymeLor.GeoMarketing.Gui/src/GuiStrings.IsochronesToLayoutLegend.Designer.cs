namespace SymeLor.GeoMarketing.Gui {
    internal partial class GuiStrings {
        
        internal static string IsochronesLocationInColumn {
            get {
                return ResourceManager.GetString("IsochronesLocationInColumn", resourceCulture);
            }
        }
        
        internal static string IsochronesNewColumn {
            get {
                return ResourceManager.GetString("IsochronesNewColumn", resourceCulture);
            }
        }
        
        internal static string IsochronesNewCumu {
            get {
                return ResourceManager.GetString("IsochronesNewCumu", resourceCulture);
            }
        }
        
        internal static string IsochronesNewCumulateColumnName {
            get {
                return ResourceManager.GetString("IsochronesNewCumulateColumnName", resourceCulture);
            }
        }
        
        internal static string IsochronesNewDist {
            get {
                return ResourceManager.GetString("IsochronesNewDist", resourceCulture);
            }
        }
        
        internal static string IsochronesNewDistanceColumnName {
            get {
                return ResourceManager.GetString("IsochronesNewDistanceColumnName", resourceCulture);
            }
        }
        
        internal static string IsochronesNewLocationColumnName {
            get {
                return ResourceManager.GetString("IsochronesNewLocationColumnName", resourceCulture);
            }
        }
        
        internal static string IsochronesNewTime {
            get {
                return ResourceManager.GetString("IsochronesNewTime", resourceCulture);
            }
        }
        
        internal static string IsochronesNewTimeColumnName {
            get {
                return ResourceManager.GetString("IsochronesNewTimeColumnName", resourceCulture);
            }
        }
        
        internal static string IsochronesNewZoneColumnName {
            get {
                return ResourceManager.GetString("IsochronesNewZoneColumnName", resourceCulture);
            }
        }
        
        internal static string IsochronesNoAreas {
            get {
                return ResourceManager.GetString("IsochronesNoAreas", resourceCulture);
            }
        }
        
        internal static string IsochronesNoLayerSelected {
            get {
                return ResourceManager.GetString("IsochronesNoLayerSelected", resourceCulture);
            }
        }
        
        internal static string IsochronesNoLineLayer {
            get {
                return ResourceManager.GetString("IsochronesNoLineLayer", resourceCulture);
            }
        }
        
        internal static string IsochronesNoPointLayer {
            get {
                return ResourceManager.GetString("IsochronesNoPointLayer", resourceCulture);
            }
        }
        
        internal static string IsochronesNoRoutingProviders {
            get {
                return ResourceManager.GetString("IsochronesNoRoutingProviders", resourceCulture);
            }
        }
        
        internal static string IsochronesNoSnap {
            get {
                return ResourceManager.GetString("IsochronesNoSnap", resourceCulture);
            }
        }
        
        internal static string IsochronesNoSpeedColumn {
            get {
                return ResourceManager.GetString("IsochronesNoSpeedColumn", resourceCulture);
            }
        }
        
        internal static string IsochronesTargetIsSegemented {
            get {
                return ResourceManager.GetString("IsochronesTargetIsSegemented", resourceCulture);
            }
        }
        
        internal static string IsochronesTimeInColumn {
            get {
                return ResourceManager.GetString("IsochronesTimeInColumn", resourceCulture);
            }
        }
        
        internal static string IsochronesUseCumulate {
            get {
                return ResourceManager.GetString("IsochronesUseCumulate", resourceCulture);
            }
        }
        
        internal static string IsochronesUseDistance {
            get {
                return ResourceManager.GetString("IsochronesUseDistance", resourceCulture);
            }
        }
        
        internal static string IsochronesUseSpeed {
            get {
                return ResourceManager.GetString("IsochronesUseSpeed", resourceCulture);
            }
        }
        
        internal static string IsochronesWizard_AreaLayerName {
            get {
                return ResourceManager.GetString("IsochronesWizard_AreaLayerName", resourceCulture);
            }
        }
        
        internal static string IsochronesWizardNoDataWillBeTransfered {
            get {
                return ResourceManager.GetString("IsochronesWizardNoDataWillBeTransfered", resourceCulture);
            }
        }
        
        internal static string IsochronesZoneBoundColumnName {
            get {
                return ResourceManager.GetString("IsochronesZoneBoundColumnName", resourceCulture);
            }
        }
        
        internal static string IsochronesZonesIn {
            get {
                return ResourceManager.GetString("IsochronesZonesIn", resourceCulture);
            }
        }
        
        internal static string IsochronesZonesInColumn {
            get {
                return ResourceManager.GetString("IsochronesZonesInColumn", resourceCulture);
            }
        }
        
        internal static string JpgDescription {
            get {
                return ResourceManager.GetString("JpgDescription", resourceCulture);
            }
        }
        
        internal static string Kilometer {
            get {
                return ResourceManager.GetString("Kilometer", resourceCulture);
            }
        }
        
        internal static string Klaiber2D {
            get {
                return ResourceManager.GetString("Klaiber2D", resourceCulture);
            }
        }
        
        internal static string Klaiber3D {
            get {
                return ResourceManager.GetString("Klaiber3D", resourceCulture);
            }
        }
        
        internal static string KM {
            get {
                return ResourceManager.GetString("KM", resourceCulture);
            }
        }
        
        internal static string Label_DefineVisibilityRange_Labels {
            get {
                return ResourceManager.GetString("Label_DefineVisibilityRange_Labels", resourceCulture);
            }
        }
        
        internal static string Label_DefineVisibilityRange_Objects {
            get {
                return ResourceManager.GetString("Label_DefineVisibilityRange_Objects", resourceCulture);
            }
        }
        
        internal static string LabelAlignmentControl_Text_BottomCenter {
            get {
                return ResourceManager.GetString("LabelAlignmentControl_Text_BottomCenter", resourceCulture);
            }
        }
        
        internal static string LabelAlignmentControl_Text_BottomLeft {
            get {
                return ResourceManager.GetString("LabelAlignmentControl_Text_BottomLeft", resourceCulture);
            }
        }
        
        internal static string LabelAlignmentControl_Text_BottomRight {
            get {
                return ResourceManager.GetString("LabelAlignmentControl_Text_BottomRight", resourceCulture);
            }
        }
        
        internal static string LabelAlignmentControl_Text_MiddleCenter {
            get {
                return ResourceManager.GetString("LabelAlignmentControl_Text_MiddleCenter", resourceCulture);
            }
        }
        
        internal static string LabelAlignmentControl_Text_MiddleLeft {
            get {
                return ResourceManager.GetString("LabelAlignmentControl_Text_MiddleLeft", resourceCulture);
            }
        }
        
        internal static string LabelAlignmentControl_Text_MiddleRight {
            get {
                return ResourceManager.GetString("LabelAlignmentControl_Text_MiddleRight", resourceCulture);
            }
        }
        
        internal static string LabelAlignmentControl_Text_TopCenter {
            get {
                return ResourceManager.GetString("LabelAlignmentControl_Text_TopCenter", resourceCulture);
            }
        }
        
        internal static string LabelAlignmentControl_Text_TopLeft {
            get {
                return ResourceManager.GetString("LabelAlignmentControl_Text_TopLeft", resourceCulture);
            }
        }
        
        internal static string LabelAlignmentControl_Text_TopRight {
            get {
                return ResourceManager.GetString("LabelAlignmentControl_Text_TopRight", resourceCulture);
            }
        }
        
        internal static string LabelColumnsControl_CheckBox_Tooltip {
            get {
                return ResourceManager.GetString("LabelColumnsControl_CheckBox_Tooltip", resourceCulture);
            }
        }
        
        internal static string LabelControl_Alignment_Free {
            get {
                return ResourceManager.GetString("LabelControl_Alignment_Free", resourceCulture);
            }
        }
        
        internal static string LabelControl_Alignment_FreeWithLine {
            get {
                return ResourceManager.GetString("LabelControl_Alignment_FreeWithLine", resourceCulture);
            }
        }
        
        internal static string LabelControl_Alignment_Line {
            get {
                return ResourceManager.GetString("LabelControl_Alignment_Line", resourceCulture);
            }
        }
        
        internal static string LabelControl_Alignment_Symbol {
            get {
                return ResourceManager.GetString("LabelControl_Alignment_Symbol", resourceCulture);
            }
        }
        
        internal static string LabelControl_ArrangeLabels {
            get {
                return ResourceManager.GetString("LabelControl_ArrangeLabels", resourceCulture);
            }
        }
        
        internal static string LabelControl_ColumnAlignment_Center {
            get {
                return ResourceManager.GetString("LabelControl_ColumnAlignment_Center", resourceCulture);
            }
        }
        
        internal static string LabelControl_ColumnAlignment_Left {
            get {
                return ResourceManager.GetString("LabelControl_ColumnAlignment_Left", resourceCulture);
            }
        }
        
        internal static string LabelControl_ColumnAlignment_Right {
            get {
                return ResourceManager.GetString("LabelControl_ColumnAlignment_Right", resourceCulture);
            }
        }
        
        internal static string LabelControl_DecreaseFont {
            get {
                return ResourceManager.GetString("LabelControl_DecreaseFont", resourceCulture);
            }
        }
        
        internal static string LabelControl_HideLabels {
            get {
                return ResourceManager.GetString("LabelControl_HideLabels", resourceCulture);
            }
        }
        
        internal static string LabelControl_IncreaseFont {
            get {
                return ResourceManager.GetString("LabelControl_IncreaseFont", resourceCulture);
            }
        }
        
        internal static string LabelControl_LabelVisibilityAuto {
            get {
                return ResourceManager.GetString("LabelControl_LabelVisibilityAuto", resourceCulture);
            }
        }
        
        internal static string LabelControl_ShowLabels {
            get {
                return ResourceManager.GetString("LabelControl_ShowLabels", resourceCulture);
            }
        }
        
        internal static string LabelControl_TT_ShowSettings {
            get {
                return ResourceManager.GetString("LabelControl_TT_ShowSettings", resourceCulture);
            }
        }
        
        internal static string LabelPen {
            get {
                return ResourceManager.GetString("LabelPen", resourceCulture);
            }
        }
        
        internal static string LabelsConstant {
            get {
                return ResourceManager.GetString("LabelsConstant", resourceCulture);
            }
        }
        
        internal static string LabelSettngsControl_LabelColumnAlign_Center {
            get {
                return ResourceManager.GetString("LabelSettngsControl_LabelColumnAlign_Center", resourceCulture);
            }
        }
        
        internal static string LabelSettngsControl_LabelColumnAlign_Left {
            get {
                return ResourceManager.GetString("LabelSettngsControl_LabelColumnAlign_Left", resourceCulture);
            }
        }
        
        internal static string LabelSettngsControl_LabelColumnAlign_Prefix {
            get {
                return ResourceManager.GetString("LabelSettngsControl_LabelColumnAlign_Prefix", resourceCulture);
            }
        }
        
        internal static string LabelSettngsControl_LabelColumnAlign_Right {
            get {
                return ResourceManager.GetString("LabelSettngsControl_LabelColumnAlign_Right", resourceCulture);
            }
        }
        
        internal static string LabelSettngsControl_LabelColumnAlign_Undefined {
            get {
                return ResourceManager.GetString("LabelSettngsControl_LabelColumnAlign_Undefined", resourceCulture);
            }
        }
        
        internal static string LabelSettngsControl_ObjectAlign_BottomCenter {
            get {
                return ResourceManager.GetString("LabelSettngsControl_ObjectAlign_BottomCenter", resourceCulture);
            }
        }
        
        internal static string LabelSettngsControl_ObjectAlign_BottomLeft {
            get {
                return ResourceManager.GetString("LabelSettngsControl_ObjectAlign_BottomLeft", resourceCulture);
            }
        }
        
        internal static string LabelSettngsControl_ObjectAlign_BottomRight {
            get {
                return ResourceManager.GetString("LabelSettngsControl_ObjectAlign_BottomRight", resourceCulture);
            }
        }
        
        internal static string LabelSettngsControl_ObjectAlign_Center {
            get {
                return ResourceManager.GetString("LabelSettngsControl_ObjectAlign_Center", resourceCulture);
            }
        }
        
        internal static string LabelSettngsControl_ObjectAlign_CenterLeft {
            get {
                return ResourceManager.GetString("LabelSettngsControl_ObjectAlign_CenterLeft", resourceCulture);
            }
        }
        
        internal static string LabelSettngsControl_ObjectAlign_CenterRight {
            get {
                return ResourceManager.GetString("LabelSettngsControl_ObjectAlign_CenterRight", resourceCulture);
            }
        }
        
        internal static string LabelSettngsControl_ObjectAlign_Free {
            get {
                return ResourceManager.GetString("LabelSettngsControl_ObjectAlign_Free", resourceCulture);
            }
        }
        
        internal static string LabelSettngsControl_ObjectAlign_FreeWithLine {
            get {
                return ResourceManager.GetString("LabelSettngsControl_ObjectAlign_FreeWithLine", resourceCulture);
            }
        }
        
        internal static string LabelSettngsControl_ObjectAlign_OnLine {
            get {
                return ResourceManager.GetString("LabelSettngsControl_ObjectAlign_OnLine", resourceCulture);
            }
        }
        
        internal static string LabelSettngsControl_ObjectAlign_Prefix {
            get {
                return ResourceManager.GetString("LabelSettngsControl_ObjectAlign_Prefix", resourceCulture);
            }
        }
        
        internal static string LabelSettngsControl_ObjectAlign_TopCenter {
            get {
                return ResourceManager.GetString("LabelSettngsControl_ObjectAlign_TopCenter", resourceCulture);
            }
        }
        
        internal static string LabelSettngsControl_ObjectAlign_TopLeft {
            get {
                return ResourceManager.GetString("LabelSettngsControl_ObjectAlign_TopLeft", resourceCulture);
            }
        }
        
        internal static string LabelSettngsControl_ObjectAlign_TopRight {
            get {
                return ResourceManager.GetString("LabelSettngsControl_ObjectAlign_TopRight", resourceCulture);
            }
        }
        
        internal static string LabelSettngsControl_ObjectAlign_Undefined {
            get {
                return ResourceManager.GetString("LabelSettngsControl_ObjectAlign_Undefined", resourceCulture);
            }
        }
        
        internal static string LabelsOnTop {
            get {
                return ResourceManager.GetString("LabelsOnTop", resourceCulture);
            }
        }
        
        internal static string LabelVisibilityAuto {
            get {
                return ResourceManager.GetString("LabelVisibilityAuto", resourceCulture);
            }
        }
        
        internal static string LabelVisibilityOff {
            get {
                return ResourceManager.GetString("LabelVisibilityOff", resourceCulture);
            }
        }
        
        internal static string LabelVisibilityOn {
            get {
                return ResourceManager.GetString("LabelVisibilityOn", resourceCulture);
            }
        }
        
        internal static string LabelVisibilityUndefined {
            get {
                return ResourceManager.GetString("LabelVisibilityUndefined", resourceCulture);
            }
        }
        
        internal static string Landscape {
            get {
                return ResourceManager.GetString("Landscape", resourceCulture);
            }
        }
        
        internal static string LayerDesignDeleteColumn {
            get {
                return ResourceManager.GetString("LayerDesignDeleteColumn", resourceCulture);
            }
        }
        
        internal static string LayerDesignDeleteNode {
            get {
                return ResourceManager.GetString("LayerDesignDeleteNode", resourceCulture);
            }
        }
        
        internal static string LayerDesignNoNodesSelected {
            get {
                return ResourceManager.GetString("LayerDesignNoNodesSelected", resourceCulture);
            }
        }
        
        internal static string LayerIsEmptyError {
            get {
                return ResourceManager.GetString("LayerIsEmptyError", resourceCulture);
            }
        }
        
        internal static string LayerIsEmptyErrorCaption {
            get {
                return ResourceManager.GetString("LayerIsEmptyErrorCaption", resourceCulture);
            }
        }
        
        internal static string LayerNotFoundCaption {
            get {
                return ResourceManager.GetString("LayerNotFoundCaption", resourceCulture);
            }
        }
        
        internal static string LayerStartLine {
            get {
                return ResourceManager.GetString("LayerStartLine", resourceCulture);
            }
        }
        
        internal static string LayerStartPoint {
            get {
                return ResourceManager.GetString("LayerStartPoint", resourceCulture);
            }
        }
        
        internal static string LayerStatistic_WindowTitle {
            get {
                return ResourceManager.GetString("LayerStatistic_WindowTitle", resourceCulture);
            }
        }
        
        internal static string LayerTable_ctxAdjustColWidth {
            get {
                return ResourceManager.GetString("LayerTable_ctxAdjustColWidth", resourceCulture);
            }
        }
        
        internal static string LayerTable_ctxCopy {
            get {
                return ResourceManager.GetString("LayerTable_ctxCopy", resourceCulture);
            }
        }
        
        internal static string LayerTable_ctxCreateCountCols {
            get {
                return ResourceManager.GetString("LayerTable_ctxCreateCountCols", resourceCulture);
            }
        }
        
        internal static string LayerTable_ctxCreateIDs {
            get {
                return ResourceManager.GetString("LayerTable_ctxCreateIDs", resourceCulture);
            }
        }
        
        internal static string LayerTable_ctxCreateTerritoryFromColumn {
            get {
                return ResourceManager.GetString("LayerTable_ctxCreateTerritoryFromColumn", resourceCulture);
            }
        }
        
        internal static string LayerTable_ctxDeleteColumns {
            get {
                return ResourceManager.GetString("LayerTable_ctxDeleteColumns", resourceCulture);
            }
        }
        
        internal static string LayerTable_ctxFillUp {
            get {
                return ResourceManager.GetString("LayerTable_ctxFillUp", resourceCulture);
            }
        }
        
        internal static string LayerTable_ctxFindDuplicates {
            get {
                return ResourceManager.GetString("LayerTable_ctxFindDuplicates", resourceCulture);
            }
        }
        
        internal static string LayerTable_ctxLinkColumn {
            get {
                return ResourceManager.GetString("LayerTable_ctxLinkColumn", resourceCulture);
            }
        }
        
        internal static string LayerTable_CtxMnu_Properties {
            get {
                return ResourceManager.GetString("LayerTable_CtxMnu_Properties", resourceCulture);
            }
        }
        
        internal static string LayerTable_CtxMnu_Structure {
            get {
                return ResourceManager.GetString("LayerTable_CtxMnu_Structure", resourceCulture);
            }
        }
        
        internal static string LayerTable_ctxNewColumn {
            get {
                return ResourceManager.GetString("LayerTable_ctxNewColumn", resourceCulture);
            }
        }
        
        internal static string LayerTable_ctxPaste {
            get {
                return ResourceManager.GetString("LayerTable_ctxPaste", resourceCulture);
            }
        }
        
        internal static string LayerTable_ctxSetTitle {
            get {
                return ResourceManager.GetString("LayerTable_ctxSetTitle", resourceCulture);
            }
        }
        
        internal static string LayerTable_ctxShowHideColumns {
            get {
                return ResourceManager.GetString("LayerTable_ctxShowHideColumns", resourceCulture);
            }
        }
        
        internal static string LayerTable_ctxSort {
            get {
                return ResourceManager.GetString("LayerTable_ctxSort", resourceCulture);
            }
        }
        
        internal static string LayerTable_ctxSortDown {
            get {
                return ResourceManager.GetString("LayerTable_ctxSortDown", resourceCulture);
            }
        }
        
        internal static string LayerTable_ctxSortMultiple {
            get {
                return ResourceManager.GetString("LayerTable_ctxSortMultiple", resourceCulture);
            }
        }
        
        internal static string LayerTable_ctxSortUp {
            get {
                return ResourceManager.GetString("LayerTable_ctxSortUp", resourceCulture);
            }
        }
        
        internal static string LayerTableFont {
            get {
                return ResourceManager.GetString("LayerTableFont", resourceCulture);
            }
        }
        
        internal static string LayerTransferAskContinue {
            get {
                return ResourceManager.GetString("LayerTransferAskContinue", resourceCulture);
            }
        }
        
        internal static string LayerTransferDontImportInIDColumn {
            get {
                return ResourceManager.GetString("LayerTransferDontImportInIDColumn", resourceCulture);
            }
        }
        
        internal static string LayerTransferDontImportInOwnerColumn {
            get {
                return ResourceManager.GetString("LayerTransferDontImportInOwnerColumn", resourceCulture);
            }
        }
        
        internal static string LayerTransferErrorCaption {
            get {
                return ResourceManager.GetString("LayerTransferErrorCaption", resourceCulture);
            }
        }
        
        internal static string LayerTransferErrorWillBeZero {
            get {
                return ResourceManager.GetString("LayerTransferErrorWillBeZero", resourceCulture);
            }
        }
        
        internal static string LayerTransferNoColumnsSelected {
            get {
                return ResourceManager.GetString("LayerTransferNoColumnsSelected", resourceCulture);
            }
        }
        
        internal static string LayerTransferNoErrors {
            get {
                return ResourceManager.GetString("LayerTransferNoErrors", resourceCulture);
            }
        }
        
        internal static string LayerTransferNoMatchColumn {
            get {
                return ResourceManager.GetString("LayerTransferNoMatchColumn", resourceCulture);
            }
        }
        
        internal static string LayerTransferTypeConversionError {
            get {
                return ResourceManager.GetString("LayerTransferTypeConversionError", resourceCulture);
            }
        }
        
        internal static string LayerTransferXErrors {
            get {
                return ResourceManager.GetString("LayerTransferXErrors", resourceCulture);
            }
        }
        
        internal static string Layout_ctxChartSettings {
            get {
                return ResourceManager.GetString("Layout_ctxChartSettings", resourceCulture);
            }
        }
        
        internal static string Layout_ctxCopy {
            get {
                return ResourceManager.GetString("Layout_ctxCopy", resourceCulture);
            }
        }
        
        internal static string Layout_ctxCopyLayer {
            get {
                return ResourceManager.GetString("Layout_ctxCopyLayer", resourceCulture);
            }
        }
        
        internal static string Layout_ctxCut {
            get {
                return ResourceManager.GetString("Layout_ctxCut", resourceCulture);
            }
        }
        
        internal static string Layout_ctxDelete {
            get {
                return ResourceManager.GetString("Layout_ctxDelete", resourceCulture);
            }
        }
        
        internal static string Layout_ctxDeleteTableColumn {
            get {
                return ResourceManager.GetString("Layout_ctxDeleteTableColumn", resourceCulture);
            }
        }
        
        internal static string Layout_ctxDeleteTableRow {
            get {
                return ResourceManager.GetString("Layout_ctxDeleteTableRow", resourceCulture);
            }
        }
        
        internal static string Layout_ctxEdit {
            get {
                return ResourceManager.GetString("Layout_ctxEdit", resourceCulture);
            }
        }
        
        internal static string Layout_ctxEditMap {
            get {
                return ResourceManager.GetString("Layout_ctxEditMap", resourceCulture);
            }
        }
        
        internal static string Layout_ctxEditTextbox {
            get {
                return ResourceManager.GetString("Layout_ctxEditTextbox", resourceCulture);
            }
        }
        
        internal static string Layout_ctxFormatTableCells {
            get {
                return ResourceManager.GetString("Layout_ctxFormatTableCells", resourceCulture);
            }
        }
        
        internal static string Layout_ctxGroup {
            get {
                return ResourceManager.GetString("Layout_ctxGroup", resourceCulture);
            }
        }
        
        internal static string Layout_ctxHyperlink {
            get {
                return ResourceManager.GetString("Layout_ctxHyperlink", resourceCulture);
            }
        }
        
        internal static string Layout_ctxInsertTableColumnAfter {
            get {
                return ResourceManager.GetString("Layout_ctxInsertTableColumnAfter", resourceCulture);
            }
        }
        
        internal static string Layout_ctxInsertTableColumnBefore {
            get {
                return ResourceManager.GetString("Layout_ctxInsertTableColumnBefore", resourceCulture);
            }
        }
        
        internal static string Layout_ctxInsertTableRowAfter {
            get {
                return ResourceManager.GetString("Layout_ctxInsertTableRowAfter", resourceCulture);
            }
        }
        
        internal static string Layout_ctxInsertTableRowBefore {
            get {
                return ResourceManager.GetString("Layout_ctxInsertTableRowBefore", resourceCulture);
            }
        }
        
        internal static string Layout_ctxLayoutMode {
            get {
                return ResourceManager.GetString("Layout_ctxLayoutMode", resourceCulture);
            }
        }
        
        internal static string Layout_ctxLegendSettings {
            get {
                return ResourceManager.GetString("Layout_ctxLegendSettings", resourceCulture);
            }
        }
        
        internal static string Layout_ctxPaste {
            get {
                return ResourceManager.GetString("Layout_ctxPaste", resourceCulture);
            }
        }
        
        internal static string Layout_ctxPasteLayer {
            get {
                return ResourceManager.GetString("Layout_ctxPasteLayer", resourceCulture);
            }
        }
        
        internal static string Layout_ctxPresentation {
            get {
                return ResourceManager.GetString("Layout_ctxPresentation", resourceCulture);
            }
        }
        
        internal static string Layout_ctxProperties {
            get {
                return ResourceManager.GetString("Layout_ctxProperties", resourceCulture);
            }
        }
        
        internal static string Layout_ctxSeparate {
            get {
                return ResourceManager.GetString("Layout_ctxSeparate", resourceCulture);
            }
        }
        
        internal static string Layout_ctxShowTable {
            get {
                return ResourceManager.GetString("Layout_ctxShowTable", resourceCulture);
            }
        }
        
        internal static string Layout_ctxSortAsc {
            get {
                return ResourceManager.GetString("Layout_ctxSortAsc", resourceCulture);
            }
        }
        
        internal static string Layout_ctxSortDesc {
            get {
                return ResourceManager.GetString("Layout_ctxSortDesc", resourceCulture);
            }
        }
        
        internal static string Layout_ctxTableSettings {
            get {
                return ResourceManager.GetString("Layout_ctxTableSettings", resourceCulture);
            }
        }
        
        internal static string Layout_ctxTextBoxAutoWrap {
            get {
                return ResourceManager.GetString("Layout_ctxTextBoxAutoWrap", resourceCulture);
            }
        }
        
        internal static string Layout_ctxUngroup {
            get {
                return ResourceManager.GetString("Layout_ctxUngroup", resourceCulture);
            }
        }
        
        internal static string LayoutElement_HyperlinkError {
            get {
                return ResourceManager.GetString("LayoutElement_HyperlinkError", resourceCulture);
            }
        }
        
        internal static string LayoutGenerator_Calculating {
            get {
                return ResourceManager.GetString("LayoutGenerator_Calculating", resourceCulture);
            }
        }
        
        internal static string LayoutGenerator_CreateBookmarks {
            get {
                return ResourceManager.GetString("LayoutGenerator_CreateBookmarks", resourceCulture);
            }
        }
        
        internal static string LayoutGenerator_CreateHtml {
            get {
                return ResourceManager.GetString("LayoutGenerator_CreateHtml", resourceCulture);
            }
        }
        
        internal static string LayoutGenerator_CreateHtml_Title {
            get {
                return ResourceManager.GetString("LayoutGenerator_CreateHtml_Title", resourceCulture);
            }
        }
        
        internal static string LayoutGenerator_CreateLayouts {
            get {
                return ResourceManager.GetString("LayoutGenerator_CreateLayouts", resourceCulture);
            }
        }
        
        internal static string LayoutGenerator_CreateLayouts_Title {
            get {
                return ResourceManager.GetString("LayoutGenerator_CreateLayouts_Title", resourceCulture);
            }
        }
        
        internal static string LayoutGenerator_Feature {
            get {
                return ResourceManager.GetString("LayoutGenerator_Feature", resourceCulture);
            }
        }
        
        internal static string LayoutGenerator_PrintLayouts {
            get {
                return ResourceManager.GetString("LayoutGenerator_PrintLayouts", resourceCulture);
            }
        }
        
        internal static string LayoutGenerator_PrintLayouts_Title {
            get {
                return ResourceManager.GetString("LayoutGenerator_PrintLayouts_Title", resourceCulture);
            }
        }
        
        internal static string LayoutGenerator_Representation {
            get {
                return ResourceManager.GetString("LayoutGenerator_Representation", resourceCulture);
            }
        }
        
        internal static string LayoutGeneratorBookmarksCreated {
            get {
                return ResourceManager.GetString("LayoutGeneratorBookmarksCreated", resourceCulture);
            }
        }
        
        internal static string LayoutGeneratorCantDeleteFolder {
            get {
                return ResourceManager.GetString("LayoutGeneratorCantDeleteFolder", resourceCulture);
            }
        }
        
        internal static string LayoutGeneratorFailedToLoadTemplateFile {
            get {
                return ResourceManager.GetString("LayoutGeneratorFailedToLoadTemplateFile", resourceCulture);
            }
        }
        
        internal static string LayoutGeneratorFolderDoesNotExist {
            get {
                return ResourceManager.GetString("LayoutGeneratorFolderDoesNotExist", resourceCulture);
            }
        }
        
        internal static string LayoutGeneratorHeightNotANumber {
            get {
                return ResourceManager.GetString("LayoutGeneratorHeightNotANumber", resourceCulture);
            }
        }
        
        internal static string LayoutGeneratorHtmlCreated {
            get {
                return ResourceManager.GetString("LayoutGeneratorHtmlCreated", resourceCulture);
            }
        }
        
        internal static string LayoutGeneratorLayoutsCreated {
            get {
                return ResourceManager.GetString("LayoutGeneratorLayoutsCreated", resourceCulture);
            }
        }
        
        internal static string LayoutGeneratorLayoutsCreatedAndFusioned {
            get {
                return ResourceManager.GetString("LayoutGeneratorLayoutsCreatedAndFusioned", resourceCulture);
            }
        }
        
        internal static string LayoutGeneratorNewFolder {
            get {
                return ResourceManager.GetString("LayoutGeneratorNewFolder", resourceCulture);
            }
        }
        
        internal static string LayoutGeneratorNoAction {
            get {
                return ResourceManager.GetString("LayoutGeneratorNoAction", resourceCulture);
            }
        }
        
        internal static string LayoutGeneratorNoTemplate {
            get {
                return ResourceManager.GetString("LayoutGeneratorNoTemplate", resourceCulture);
            }
        }
        
        internal static string LayoutGeneratorPointLayers {
            get {
                return ResourceManager.GetString("LayoutGeneratorPointLayers", resourceCulture);
            }
        }
        
        internal static string LayoutGeneratorPointLayersOnOffUsing {
            get {
                return ResourceManager.GetString("LayoutGeneratorPointLayersOnOffUsing", resourceCulture);
            }
        }
        
        internal static string LayoutGeneratorPointUseColumn {
            get {
                return ResourceManager.GetString("LayoutGeneratorPointUseColumn", resourceCulture);
            }
        }
        
        internal static string LayoutGeneratorPointUseGeoPosition {
            get {
                return ResourceManager.GetString("LayoutGeneratorPointUseGeoPosition", resourceCulture);
            }
        }
        
        internal static string LayoutGeneratorPrintoutsCreated {
            get {
                return ResourceManager.GetString("LayoutGeneratorPrintoutsCreated", resourceCulture);
            }
        }
        
        internal static string LayoutGeneratorSelectCutLayerColumns {
            get {
                return ResourceManager.GetString("LayoutGeneratorSelectCutLayerColumns", resourceCulture);
            }
        }
        
        internal static string LayoutGeneratorSuccessfull {
            get {
                return ResourceManager.GetString("LayoutGeneratorSuccessfull", resourceCulture);
            }
        }
        
        internal static string LayoutGeneratorWidthNotANumber {
            get {
                return ResourceManager.GetString("LayoutGeneratorWidthNotANumber", resourceCulture);
            }
        }
        
        internal static string LayoutLegendControl_Tooltip_btnDown {
            get {
                return ResourceManager.GetString("LayoutLegendControl_Tooltip_btnDown", resourceCulture);
            }
        }
        
        internal static string LayoutLegendControl_Tooltip_btnFont {
            get {
                return ResourceManager.GetString("LayoutLegendControl_Tooltip_btnFont", resourceCulture);
            }
        }
        
        internal static string LayoutLegendControl_Tooltip_btnNewFreeText {
            get {
                return ResourceManager.GetString("LayoutLegendControl_Tooltip_btnNewFreeText", resourceCulture);
            }
        }
        
        internal static string LayoutLegendControl_Tooltip_btnRemoveFreeText {
            get {
                return ResourceManager.GetString("LayoutLegendControl_Tooltip_btnRemoveFreeText", resourceCulture);
            }
        }
        
        internal static string LayoutLegendControl_Tooltip_btnShowPresentation {
            get {
                return ResourceManager.GetString("LayoutLegendControl_Tooltip_btnShowPresentation", resourceCulture);
            }
        }
        
        internal static string LayoutLegendControl_Tooltip_btnUp {
            get {
                return ResourceManager.GetString("LayoutLegendControl_Tooltip_btnUp", resourceCulture);
            }
        }
    }
}
