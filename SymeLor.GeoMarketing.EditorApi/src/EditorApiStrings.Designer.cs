namespace SymeLor.GeoMarketing.EditorApi {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class EditorApiStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal EditorApiStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SymeLor.GeoMarketing.EditorApi.EditorApiStrings", typeof(EditorApiStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ButtonText_Cancel {
            get {
                return ResourceManager.GetString("ButtonText_Cancel", resourceCulture);
            }
        }
        
        internal static string ButtonText_ErrorCheckerOptions_DeselectAll {
            get {
                return ResourceManager.GetString("ButtonText_ErrorCheckerOptions_DeselectAll", resourceCulture);
            }
        }
        
        internal static string ButtonText_ErrorCheckerOptions_SelectAll {
            get {
                return ResourceManager.GetString("ButtonText_ErrorCheckerOptions_SelectAll", resourceCulture);
            }
        }
        
        internal static string ButtonText_No {
            get {
                return ResourceManager.GetString("ButtonText_No", resourceCulture);
            }
        }
        
        internal static string ButtonText_OK {
            get {
                return ResourceManager.GetString("ButtonText_OK", resourceCulture);
            }
        }
        
        internal static string ButtonText_Yes {
            get {
                return ResourceManager.GetString("ButtonText_Yes", resourceCulture);
            }
        }
        
        internal static string Calc_Average {
            get {
                return ResourceManager.GetString("Calc_Average", resourceCulture);
            }
        }
        
        internal static string Calc_BiggestArea {
            get {
                return ResourceManager.GetString("Calc_BiggestArea", resourceCulture);
            }
        }
        
        internal static string Calc_Individual {
            get {
                return ResourceManager.GetString("Calc_Individual", resourceCulture);
            }
        }
        
        internal static string Calc_Max {
            get {
                return ResourceManager.GetString("Calc_Max", resourceCulture);
            }
        }
        
        internal static string Calc_Min {
            get {
                return ResourceManager.GetString("Calc_Min", resourceCulture);
            }
        }
        
        internal static string Calc_None {
            get {
                return ResourceManager.GetString("Calc_None", resourceCulture);
            }
        }
        
        internal static string Calc_Overwrite {
            get {
                return ResourceManager.GetString("Calc_Overwrite", resourceCulture);
            }
        }
        
        internal static string Calc_Sum {
            get {
                return ResourceManager.GetString("Calc_Sum", resourceCulture);
            }
        }
        
        internal static string DefaultNewObjectLayerName {
            get {
                return ResourceManager.GetString("DefaultNewObjectLayerName", resourceCulture);
            }
        }
        
        internal static string DefaultSaveAsLayoutName {
            get {
                return ResourceManager.GetString("DefaultSaveAsLayoutName", resourceCulture);
            }
        }
        
        internal static string DialogAdjustImage_ColumnText_Latitude {
            get {
                return ResourceManager.GetString("DialogAdjustImage_ColumnText_Latitude", resourceCulture);
            }
        }
        
        internal static string DialogAdjustImage_ColumnText_Longtitude {
            get {
                return ResourceManager.GetString("DialogAdjustImage_ColumnText_Longtitude", resourceCulture);
            }
        }
        
        internal static string DialogAdjustImage_ColumnText_X {
            get {
                return ResourceManager.GetString("DialogAdjustImage_ColumnText_X", resourceCulture);
            }
        }
        
        internal static string DialogAdjustImage_ColumnText_Y {
            get {
                return ResourceManager.GetString("DialogAdjustImage_ColumnText_Y", resourceCulture);
            }
        }
        
        internal static string DialogAdjustImage_ToolCaption_DeleteRefPoint {
            get {
                return ResourceManager.GetString("DialogAdjustImage_ToolCaption_DeleteRefPoint", resourceCulture);
            }
        }
        
        internal static string DialogAdjustImage_ToolCaption_RefPointsVisible {
            get {
                return ResourceManager.GetString("DialogAdjustImage_ToolCaption_RefPointsVisible", resourceCulture);
            }
        }
        
        internal static string DialogAdjustImage_ToolCaption_SetRefPoint {
            get {
                return ResourceManager.GetString("DialogAdjustImage_ToolCaption_SetRefPoint", resourceCulture);
            }
        }
        
        internal static string DialogAdjustImage_ToolTipText_PointNumber {
            get {
                return ResourceManager.GetString("DialogAdjustImage_ToolTipText_PointNumber", resourceCulture);
            }
        }
        
        internal static string DialogGetMergedObjectData_ColumnCalculation {
            get {
                return ResourceManager.GetString("DialogGetMergedObjectData_ColumnCalculation", resourceCulture);
            }
        }
        
        internal static string DialogGetMergedObjectData_ColumnTitle {
            get {
                return ResourceManager.GetString("DialogGetMergedObjectData_ColumnTitle", resourceCulture);
            }
        }
        
        internal static string DialogGetMergedObjectData_ColumnValue {
            get {
                return ResourceManager.GetString("DialogGetMergedObjectData_ColumnValue", resourceCulture);
            }
        }
        
        internal static string DialogGetNewObjectID_Label {
            get {
                return ResourceManager.GetString("DialogGetNewObjectID_Label", resourceCulture);
            }
        }
        
        internal static string DialogMergeObjectsUsingData_ColumnTitle {
            get {
                return ResourceManager.GetString("DialogMergeObjectsUsingData_ColumnTitle", resourceCulture);
            }
        }
        
        internal static string DialogOptions_Category_Editing {
            get {
                return ResourceManager.GetString("DialogOptions_Category_Editing", resourceCulture);
            }
        }
        
        internal static string DialogOptions_Category_ErrorCheck {
            get {
                return ResourceManager.GetString("DialogOptions_Category_ErrorCheck", resourceCulture);
            }
        }
        
        internal static string DialogSave_SaveInRootMap {
            get {
                return ResourceManager.GetString("DialogSave_SaveInRootMap", resourceCulture);
            }
        }
        
        internal static string DlgCaption_SelectPicture {
            get {
                return ResourceManager.GetString("DlgCaption_SelectPicture", resourceCulture);
            }
        }
        
        internal static string DlgFilter_Pictures {
            get {
                return ResourceManager.GetString("DlgFilter_Pictures", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ButtonToolTip_AutoCorrect {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ButtonToolTip_AutoCorrect", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ButtonToolTip_AutoCorrectAll {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ButtonToolTip_AutoCorrectAll", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ButtonToolTip_Options {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ButtonToolTip_Options", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ButtonToolTip_ReferenceLayers {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ButtonToolTip_ReferenceLayers", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ButtonToolTip_ShowError {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ButtonToolTip_ShowError", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ButtonToolTip_StartErrorCheck {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ButtonToolTip_StartErrorCheck", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_Column_Description {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_Column_Description", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_Column_Id {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_Column_Id", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_Column_Objects {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_Column_Objects", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorText_AcuteAngle {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorText_AcuteAngle", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorText_CentroidOutsidePolygon {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorText_CentroidOutsidePolygon", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorText_ConnectedObjectParts {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorText_ConnectedObjectParts", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorText_DegeneratedObject {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorText_DegeneratedObject", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorText_DuplicateObject {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorText_DuplicateObject", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorText_DuplicateVertex {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorText_DuplicateVertex", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorText_EmptyHole {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorText_EmptyHole", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorText_EmptyObject {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorText_EmptyObject", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorText_GapOrOverlap {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorText_GapOrOverlap", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorText_Hierarchy {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorText_Hierarchy", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorText_Intersection {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorText_Intersection", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorText_InvalidEnclave {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorText_InvalidEnclave", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorText_LineGap {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorText_LineGap", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorText_ObjectsTooNarrow {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorText_ObjectsTooNarrow", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorText_VerticesTooNarrow {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorText_VerticesTooNarrow", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorText_VerticesTooWide {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorText_VerticesTooWide", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorTypeText_AcuteAngle {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorTypeText_AcuteAngle", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorTypeText_CentroidOutsidePolygon {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorTypeText_CentroidOutsidePolygon", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorTypeText_ConnectedObjectParts {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorTypeText_ConnectedObjectParts", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorTypeText_DegeneratedObject {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorTypeText_DegeneratedObject", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorTypeText_DuplicateObject {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorTypeText_DuplicateObject", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorTypeText_DuplicateVertex {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorTypeText_DuplicateVertex", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorTypeText_EmptyHole {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorTypeText_EmptyHole", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorTypeText_EmptyObject {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorTypeText_EmptyObject", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorTypeText_GapOrOverlap {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorTypeText_GapOrOverlap", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorTypeText_Hierarchy {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorTypeText_Hierarchy", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorTypeText_Intersection {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorTypeText_Intersection", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorTypeText_InvalidEnclave {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorTypeText_InvalidEnclave", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorTypeText_LineGap {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorTypeText_LineGap", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorTypeText_ObjectsTooNarrow {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorTypeText_ObjectsTooNarrow", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorTypeText_VerticesTooNarrow {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorTypeText_VerticesTooNarrow", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_ErrorTypeText_VerticesTooWide {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_ErrorTypeText_VerticesTooWide", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_Text {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_Text", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_Text_Active {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_Text_Active", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_Text_Error {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_Text_Error", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_Text_Layer {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_Text_Layer", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_Text_NotActive {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_Text_NotActive", resourceCulture);
            }
        }
        
        internal static string ErrorCheckerControl_Text_State {
            get {
                return ResourceManager.GetString("ErrorCheckerControl_Text_State", resourceCulture);
            }
        }
        
        internal static string ExceptionMessage_NoEditorSession {
            get {
                return ResourceManager.GetString("ExceptionMessage_NoEditorSession", resourceCulture);
            }
        }
        
        internal static string LongSegmentCorrectionMode_Loxodrome {
            get {
                return ResourceManager.GetString("LongSegmentCorrectionMode_Loxodrome", resourceCulture);
            }
        }
        
        internal static string LongSegmentCorrectionMode_Orthodrome {
            get {
                return ResourceManager.GetString("LongSegmentCorrectionMode_Orthodrome", resourceCulture);
            }
        }
        
        internal static string Msg_ActionNotValidForOwnerLayers {
            get {
                return ResourceManager.GetString("Msg_ActionNotValidForOwnerLayers", resourceCulture);
            }
        }
        
        internal static string Msg_ApplyValueGTLT {
            get {
                return ResourceManager.GetString("Msg_ApplyValueGTLT", resourceCulture);
            }
        }
        
        internal static string Msg_CannotFindRootMap {
            get {
                return ResourceManager.GetString("Msg_CannotFindRootMap", resourceCulture);
            }
        }
        
        internal static string Msg_EditorDllNotLoaded {
            get {
                return ResourceManager.GetString("Msg_EditorDllNotLoaded", resourceCulture);
            }
        }
        
        internal static string Msg_InvalidInput {
            get {
                return ResourceManager.GetString("Msg_InvalidInput", resourceCulture);
            }
        }
        
        internal static string Msg_PolygonToLinesErrorCaption {
            get {
                return ResourceManager.GetString("Msg_PolygonToLinesErrorCaption", resourceCulture);
            }
        }
        
        internal static string Msg_PolygonToLinesErrorText {
            get {
                return ResourceManager.GetString("Msg_PolygonToLinesErrorText", resourceCulture);
            }
        }
        
        internal static string Msg_SelectAtLeastTwoObjects {
            get {
                return ResourceManager.GetString("Msg_SelectAtLeastTwoObjects", resourceCulture);
            }
        }
        
        internal static string Msg_SelectOneObjectToSplit {
            get {
                return ResourceManager.GetString("Msg_SelectOneObjectToSplit", resourceCulture);
            }
        }
        
        internal static string MsgTitle_Error {
            get {
                return ResourceManager.GetString("MsgTitle_Error", resourceCulture);
            }
        }
        
        internal static string MsgTitle_Hint {
            get {
                return ResourceManager.GetString("MsgTitle_Hint", resourceCulture);
            }
        }
        
        internal static string PluginName {
            get {
                return ResourceManager.GetString("PluginName", resourceCulture);
            }
        }
        
        internal static string Progress_Autocorrect {
            get {
                return ResourceManager.GetString("Progress_Autocorrect", resourceCulture);
            }
        }
        
        internal static string Progress_CheckGapOverlap {
            get {
                return ResourceManager.GetString("Progress_CheckGapOverlap", resourceCulture);
            }
        }
        
        internal static string Progress_CheckInterlayerGaps {
            get {
                return ResourceManager.GetString("Progress_CheckInterlayerGaps", resourceCulture);
            }
        }
        
        internal static string Progress_FindGeneralizationAnchors {
            get {
                return ResourceManager.GetString("Progress_FindGeneralizationAnchors", resourceCulture);
            }
        }
        
        internal static string Progress_Generalize {
            get {
                return ResourceManager.GetString("Progress_Generalize", resourceCulture);
            }
        }
        
        internal static string Progress_GeneralizeAnalyzeLayer {
            get {
                return ResourceManager.GetString("Progress_GeneralizeAnalyzeLayer", resourceCulture);
            }
        }
        
        internal static string Progress_GeneralizeLayer {
            get {
                return ResourceManager.GetString("Progress_GeneralizeLayer", resourceCulture);
            }
        }
        
        internal static string Progress_InitErrorList {
            get {
                return ResourceManager.GetString("Progress_InitErrorList", resourceCulture);
            }
        }
        
        internal static string Progress_InitReferenceLayer {
            get {
                return ResourceManager.GetString("Progress_InitReferenceLayer", resourceCulture);
            }
        }
        
        internal static string Progress_MergeObjects {
            get {
                return ResourceManager.GetString("Progress_MergeObjects", resourceCulture);
            }
        }
        
        internal static string TA_Autocorrect {
            get {
                return ResourceManager.GetString("TA_Autocorrect", resourceCulture);
            }
        }
        
        internal static string TA_Editor_DeleteObjectPart {
            get {
                return ResourceManager.GetString("TA_Editor_DeleteObjectPart", resourceCulture);
            }
        }
        
        internal static string TA_Editor_DeleteVertices {
            get {
                return ResourceManager.GetString("TA_Editor_DeleteVertices", resourceCulture);
            }
        }
        
        internal static string TA_Editor_InsertVertices {
            get {
                return ResourceManager.GetString("TA_Editor_InsertVertices", resourceCulture);
            }
        }
        
        internal static string TA_Editor_MergeByValue {
            get {
                return ResourceManager.GetString("TA_Editor_MergeByValue", resourceCulture);
            }
        }
        
        internal static string TA_Editor_MergeObjects {
            get {
                return ResourceManager.GetString("TA_Editor_MergeObjects", resourceCulture);
            }
        }
        
        internal static string TA_Editor_NewGeoObject {
            get {
                return ResourceManager.GetString("TA_Editor_NewGeoObject", resourceCulture);
            }
        }
        
        internal static string TA_Editor_SeparateObjectToParts {
            get {
                return ResourceManager.GetString("TA_Editor_SeparateObjectToParts", resourceCulture);
            }
        }
        
        internal static string TA_Editor_ShiftVertices {
            get {
                return ResourceManager.GetString("TA_Editor_ShiftVertices", resourceCulture);
            }
        }
        
        internal static string TA_Editor_SplitObject {
            get {
                return ResourceManager.GetString("TA_Editor_SplitObject", resourceCulture);
            }
        }
        
        internal static string TA_GeneralizeLayer {
            get {
                return ResourceManager.GetString("TA_GeneralizeLayer", resourceCulture);
            }
        }
        
        internal static string tbAdjustImage_Caption {
            get {
                return ResourceManager.GetString("tbAdjustImage_Caption", resourceCulture);
            }
        }
        
        internal static string tbAdjustImage_Tooltip {
            get {
                return ResourceManager.GetString("tbAdjustImage_Tooltip", resourceCulture);
            }
        }
        
        internal static string tbChangeSegmentation_ToSegmented_Caption {
            get {
                return ResourceManager.GetString("tbChangeSegmentation_ToSegmented_Caption", resourceCulture);
            }
        }
        
        internal static string tbChangeSegmentation_ToSegmented_Tooltip {
            get {
                return ResourceManager.GetString("tbChangeSegmentation_ToSegmented_Tooltip", resourceCulture);
            }
        }
        
        internal static string tbChangeSegmentation_ToUnsegmented_Caption {
            get {
                return ResourceManager.GetString("tbChangeSegmentation_ToUnsegmented_Caption", resourceCulture);
            }
        }
        
        internal static string tbChangeSegmentation_ToUnsegmented_Tooltip {
            get {
                return ResourceManager.GetString("tbChangeSegmentation_ToUnsegmented_Tooltip", resourceCulture);
            }
        }
        
        internal static string tbChangeSegmentation_Undefined_Caption {
            get {
                return ResourceManager.GetString("tbChangeSegmentation_Undefined_Caption", resourceCulture);
            }
        }
        
        internal static string tbChangeSegmentation_Undefined_Tooltip {
            get {
                return ResourceManager.GetString("tbChangeSegmentation_Undefined_Tooltip", resourceCulture);
            }
        }
        
        internal static string tbCopyObjectsTo_Caption {
            get {
                return ResourceManager.GetString("tbCopyObjectsTo_Caption", resourceCulture);
            }
        }
        
        internal static string tbCopyObjectsTo_Tooltip {
            get {
                return ResourceManager.GetString("tbCopyObjectsTo_Tooltip", resourceCulture);
            }
        }
        
        internal static string tbDeleteObjectPart_Caption {
            get {
                return ResourceManager.GetString("tbDeleteObjectPart_Caption", resourceCulture);
            }
        }
        
        internal static string tbDeleteObjectPart_Tooltip {
            get {
                return ResourceManager.GetString("tbDeleteObjectPart_Tooltip", resourceCulture);
            }
        }
        
        internal static string tbEditor_Caption {
            get {
                return ResourceManager.GetString("tbEditor_Caption", resourceCulture);
            }
        }
        
        internal static string tbEditor_Tooltip {
            get {
                return ResourceManager.GetString("tbEditor_Tooltip", resourceCulture);
            }
        }
        
        internal static string tbErrorCheck_Caption {
            get {
                return ResourceManager.GetString("tbErrorCheck_Caption", resourceCulture);
            }
        }
        
        internal static string tbErrorCheck_Tooltip {
            get {
                return ResourceManager.GetString("tbErrorCheck_Tooltip", resourceCulture);
            }
        }
        
        internal static string tbGeneralize_Caption {
            get {
                return ResourceManager.GetString("tbGeneralize_Caption", resourceCulture);
            }
        }
        
        internal static string tbGeneralize_Tooltip {
            get {
                return ResourceManager.GetString("tbGeneralize_Tooltip", resourceCulture);
            }
        }
        
        internal static string tbInsertObject_Caption {
            get {
                return ResourceManager.GetString("tbInsertObject_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertObject_Tooltip {
            get {
                return ResourceManager.GetString("tbInsertObject_Tooltip", resourceCulture);
            }
        }
        
        internal static string tbMergeByValue_Caption {
            get {
                return ResourceManager.GetString("tbMergeByValue_Caption", resourceCulture);
            }
        }
        
        internal static string tbMergeByValue_Tooltip {
            get {
                return ResourceManager.GetString("tbMergeByValue_Tooltip", resourceCulture);
            }
        }
        
        internal static string tbMergeObjects_Caption {
            get {
                return ResourceManager.GetString("tbMergeObjects_Caption", resourceCulture);
            }
        }
        
        internal static string tbMergeObjects_Tooltip {
            get {
                return ResourceManager.GetString("tbMergeObjects_Tooltip", resourceCulture);
            }
        }
        
        internal static string tbSeparateObjectPart_Caption {
            get {
                return ResourceManager.GetString("tbSeparateObjectPart_Caption", resourceCulture);
            }
        }
        
        internal static string tbSeparateObjectPart_Tooltip {
            get {
                return ResourceManager.GetString("tbSeparateObjectPart_Tooltip", resourceCulture);
            }
        }
        
        internal static string tbSeparateObjectToParts_Caption {
            get {
                return ResourceManager.GetString("tbSeparateObjectToParts_Caption", resourceCulture);
            }
        }
        
        internal static string tbSeparateObjectToParts_Tooltip {
            get {
                return ResourceManager.GetString("tbSeparateObjectToParts_Tooltip", resourceCulture);
            }
        }
        
        internal static string tbSplitObject_Caption {
            get {
                return ResourceManager.GetString("tbSplitObject_Caption", resourceCulture);
            }
        }
        
        internal static string tbSplitObject_Tooltip {
            get {
                return ResourceManager.GetString("tbSplitObject_Tooltip", resourceCulture);
            }
        }
        
        internal static string tbStartEditor_Caption {
            get {
                return ResourceManager.GetString("tbStartEditor_Caption", resourceCulture);
            }
        }
        
        internal static string tbStartEditor_Tooltip {
            get {
                return ResourceManager.GetString("tbStartEditor_Tooltip", resourceCulture);
            }
        }
        
        internal static string ToolbarText_Editor {
            get {
                return ResourceManager.GetString("ToolbarText_Editor", resourceCulture);
            }
        }
        
        internal static string ToolCategory_Editor {
            get {
                return ResourceManager.GetString("ToolCategory_Editor", resourceCulture);
            }
        }
        
        internal static string TooltipText_ShowVertices {
            get {
                return ResourceManager.GetString("TooltipText_ShowVertices", resourceCulture);
            }
        }
        
        internal static string TooltipText_Snap {
            get {
                return ResourceManager.GetString("TooltipText_Snap", resourceCulture);
            }
        }
        
        internal static string ValuesOf {
            get {
                return ResourceManager.GetString("ValuesOf", resourceCulture);
            }
        }
        
        internal static string WindowText_Editor {
            get {
                return ResourceManager.GetString("WindowText_Editor", resourceCulture);
            }
        }
    }
}
