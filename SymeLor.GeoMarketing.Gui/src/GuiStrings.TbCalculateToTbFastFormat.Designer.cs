namespace SymeLor.GeoMarketing.Gui {
    internal partial class GuiStrings {

        internal static string tbCalculateLocationAllocation_Caption {
            get {
                return ResourceManager.GetString("tbCalculateLocationAllocation_Caption", resourceCulture);
            }
        }

        internal static string tbCalculateLocationAllocation_ToolTip {
            get {
                return ResourceManager.GetString("tbCalculateLocationAllocation_ToolTip", resourceCulture);
            }
        }

        internal static string tbCalculateLocationAllocation_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbCalculateLocationAllocation_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbCalculateRoutedDistance_Caption {
            get {
                return ResourceManager.GetString("tbCalculateRoutedDistance_Caption", resourceCulture);
            }
        }

        internal static string tbCalculateRoutedDistance_ToolTip {
            get {
                return ResourceManager.GetString("tbCalculateRoutedDistance_ToolTip", resourceCulture);
            }
        }

        internal static string tbCalculateRoutedDistance_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbCalculateRoutedDistance_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbCalculateScore_Caption {
            get {
                return ResourceManager.GetString("tbCalculateScore_Caption", resourceCulture);
            }
        }

        internal static string tbCalculateScore_ToolTip {
            get {
                return ResourceManager.GetString("tbCalculateScore_ToolTip", resourceCulture);
            }
        }

        internal static string tbCalculateScore_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbCalculateScore_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbCalculateTableValues_Caption {
            get {
                return ResourceManager.GetString("tbCalculateTableValues_Caption", resourceCulture);
            }
        }

        internal static string tbCalculateTableValues_ToolTip {
            get {
                return ResourceManager.GetString("tbCalculateTableValues_ToolTip", resourceCulture);
            }
        }

        internal static string tbCalculateTableValues_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbCalculateTableValues_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbCalculateVoronoi_Caption {
            get {
                return ResourceManager.GetString("tbCalculateVoronoi_Caption", resourceCulture);
            }
        }

        internal static string tbCalculateVoronoi_ToolTip {
            get {
                return ResourceManager.GetString("tbCalculateVoronoi_ToolTip", resourceCulture);
            }
        }

        internal static string tbCalculateVoronoi_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbCalculateVoronoi_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbCalculateZones_Caption {
            get {
                return ResourceManager.GetString("tbCalculateZones_Caption", resourceCulture);
            }
        }

        internal static string tbCalculateZones_ToolTip {
            get {
                return ResourceManager.GetString("tbCalculateZones_ToolTip", resourceCulture);
            }
        }

        internal static string tbCalculateZones_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbCalculateZones_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbCalculationIsochrones_Caption {
            get {
                return ResourceManager.GetString("tbCalculationIsochrones_Caption", resourceCulture);
            }
        }

        internal static string tbCalculationIsochrones_ToolTip {
            get {
                return ResourceManager.GetString("tbCalculationIsochrones_ToolTip", resourceCulture);
            }
        }

        internal static string tbCalculationIsochrones_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbCalculationIsochrones_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbCalculationLayerTable_Caption {
            get {
                return ResourceManager.GetString("tbCalculationLayerTable_Caption", resourceCulture);
            }
        }

        internal static string tbCalculationLayerTable_ToolTip {
            get {
                return ResourceManager.GetString("tbCalculationLayerTable_ToolTip", resourceCulture);
            }
        }

        internal static string tbCalculationLayerTable_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbCalculationLayerTable_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbCalculations {
            get {
                return ResourceManager.GetString("tbCalculations", resourceCulture);
            }
        }

        internal static string tbCalculationsLinkColumn_Caption {
            get {
                return ResourceManager.GetString("tbCalculationsLinkColumn_Caption", resourceCulture);
            }
        }

        internal static string tbCalculationsLinkColumn_ToolTip {
            get {
                return ResourceManager.GetString("tbCalculationsLinkColumn_ToolTip", resourceCulture);
            }
        }

        internal static string tbCalculationsLinkColumn_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbCalculationsLinkColumn_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbDataSortAsc_Caption {
            get {
                return ResourceManager.GetString("tbDataSortAsc_Caption", resourceCulture);
            }
        }

        internal static string tbDataSortAsc_ToolTip {
            get {
                return ResourceManager.GetString("tbDataSortAsc_ToolTip", resourceCulture);
            }
        }

        internal static string tbDataSortAsc_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbDataSortAsc_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbDataSortDesc_Caption {
            get {
                return ResourceManager.GetString("tbDataSortDesc_Caption", resourceCulture);
            }
        }

        internal static string tbDataSortDesc_ToolTip {
            get {
                return ResourceManager.GetString("tbDataSortDesc_ToolTip", resourceCulture);
            }
        }

        internal static string tbDataSortDesc_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbDataSortDesc_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbDataSortDel_Caption {
            get {
                return ResourceManager.GetString("tbDataSortDel_Caption", resourceCulture);
            }
        }

        internal static string tbDataSortDel_ToolTip {
            get {
                return ResourceManager.GetString("tbDataSortDel_ToolTip", resourceCulture);
            }
        }

        internal static string tbDataSortDel_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbDataSortDel_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbDataSortMulti_Caption {
            get {
                return ResourceManager.GetString("tbDataSortMulti_Caption", resourceCulture);
            }
        }

        internal static string tbDataSortMulti_ToolTip {
            get {
                return ResourceManager.GetString("tbDataSortMulti_ToolTip", resourceCulture);
            }
        }

        internal static string tbDataSortMulti_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbDataSortMulti_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbDataTableDesign_Caption {
            get {
                return ResourceManager.GetString("tbDataTableDesign_Caption", resourceCulture);
            }
        }

        internal static string tbDataTableDesign_ToolTip {
            get {
                return ResourceManager.GetString("tbDataTableDesign_ToolTip", resourceCulture);
            }
        }

        internal static string tbDataTableDesign_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbDataTableDesign_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEdit {
            get {
                return ResourceManager.GetString("tbEdit", resourceCulture);
            }
        }

        internal static string tbEditCopy_Caption {
            get {
                return ResourceManager.GetString("tbEditCopy_Caption", resourceCulture);
            }
        }

        internal static string tbEditCopy_ToolTip {
            get {
                return ResourceManager.GetString("tbEditCopy_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditCopy_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditCopy_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditCut_Caption {
            get {
                return ResourceManager.GetString("tbEditCut_Caption", resourceCulture);
            }
        }

        internal static string tbEditCut_ToolTip {
            get {
                return ResourceManager.GetString("tbEditCut_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditCut_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditCut_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditDelete_Caption {
            get {
                return ResourceManager.GetString("tbEditDelete_Caption", resourceCulture);
            }
        }

        internal static string tbEditDelete_ToolTip {
            get {
                return ResourceManager.GetString("tbEditDelete_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditDelete_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditDelete_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditFind_Caption {
            get {
                return ResourceManager.GetString("tbEditFind_Caption", resourceCulture);
            }
        }

        internal static string tbEditFind_ToolTip {
            get {
                return ResourceManager.GetString("tbEditFind_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditFind_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditFind_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditGroup_Caption {
            get {
                return ResourceManager.GetString("tbEditGroup_Caption", resourceCulture);
            }
        }

        internal static string tbEditGroup_ToolTip {
            get {
                return ResourceManager.GetString("tbEditGroup_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditGroup_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditGroup_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditGroupGroup_Caption {
            get {
                return ResourceManager.GetString("tbEditGroupGroup_Caption", resourceCulture);
            }
        }

        internal static string tbEditGroupGroup_ToolTip {
            get {
                return ResourceManager.GetString("tbEditGroupGroup_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditGroupGroup_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditGroupGroup_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditGroupUngroup_Caption {
            get {
                return ResourceManager.GetString("tbEditGroupUngroup_Caption", resourceCulture);
            }
        }

        internal static string tbEditGroupUngroup_ToolTip {
            get {
                return ResourceManager.GetString("tbEditGroupUngroup_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditGroupUngroup_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditGroupUngroup_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditPaste_Caption {
            get {
                return ResourceManager.GetString("tbEditPaste_Caption", resourceCulture);
            }
        }

        internal static string tbEditPaste_ToolTip {
            get {
                return ResourceManager.GetString("tbEditPaste_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditPaste_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditPaste_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditPasteFormat_Caption {
            get {
                return ResourceManager.GetString("tbEditPasteFormat_Caption", resourceCulture);
            }
        }

        internal static string tbEditPasteFormat_ToolTip {
            get {
                return ResourceManager.GetString("tbEditPasteFormat_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditPasteFormat_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditPasteFormat_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditRedo_Caption {
            get {
                return ResourceManager.GetString("tbEditRedo_Caption", resourceCulture);
            }
        }

        internal static string tbEditRedo_ToolTip {
            get {
                return ResourceManager.GetString("tbEditRedo_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditRedo_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditRedo_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditSelect_Caption {
            get {
                return ResourceManager.GetString("tbEditSelect_Caption", resourceCulture);
            }
        }

        internal static string tbEditSelect_ToolTip {
            get {
                return ResourceManager.GetString("tbEditSelect_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditSelect_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditSelect_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditSelectAll_Caption {
            get {
                return ResourceManager.GetString("tbEditSelectAll_Caption", resourceCulture);
            }
        }

        internal static string tbEditSelectAll_ToolTip {
            get {
                return ResourceManager.GetString("tbEditSelectAll_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditSelectAll_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditSelectAll_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditSelectByDriveDistance_Caption {
            get {
                return ResourceManager.GetString("tbEditSelectByDriveDistance_Caption", resourceCulture);
            }
        }

        internal static string tbEditSelectByDriveDistance_ToolTip {
            get {
                return ResourceManager.GetString("tbEditSelectByDriveDistance_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditSelectByDriveDistance_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditSelectByDriveDistance_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditSelectByDriveTime_Caption {
            get {
                return ResourceManager.GetString("tbEditSelectByDriveTime_Caption", resourceCulture);
            }
        }

        internal static string tbEditSelectByDriveTime_ToolTip {
            get {
                return ResourceManager.GetString("tbEditSelectByDriveTime_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditSelectByDriveTime_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditSelectByDriveTime_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditSelectByPolygon_Caption {
            get {
                return ResourceManager.GetString("tbEditSelectByPolygon_Caption", resourceCulture);
            }
        }

        internal static string tbEditSelectByPolygon_ToolTip {
            get {
                return ResourceManager.GetString("tbEditSelectByPolygon_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditSelectByPolygon_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditSelectByPolygon_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditSelectByRadius_Caption {
            get {
                return ResourceManager.GetString("tbEditSelectByRadius_Caption", resourceCulture);
            }
        }

        internal static string tbEditSelectByRadius_ToolTip {
            get {
                return ResourceManager.GetString("tbEditSelectByRadius_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditSelectByRadius_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditSelectByRadius_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditSelectClick_Caption {
            get {
                return ResourceManager.GetString("tbEditSelectClick_Caption", resourceCulture);
            }
        }

        internal static string tbEditSelectClick_ToolTip {
            get {
                return ResourceManager.GetString("tbEditSelectClick_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditSelectClick_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditSelectClick_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditSelectDownToLast_Caption {
            get {
                return ResourceManager.GetString("tbEditSelectDownToLast_Caption", resourceCulture);
            }
        }

        internal static string tbEditSelectDownToLast_ToolTip {
            get {
                return ResourceManager.GetString("tbEditSelectDownToLast_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditSelectDownToLast_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditSelectDownToLast_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditSelectedToTop_Caption {
            get {
                return ResourceManager.GetString("tbEditSelectedToTop_Caption", resourceCulture);
            }
        }

        internal static string tbEditSelectedToTop_ToolTip {
            get {
                return ResourceManager.GetString("tbEditSelectedToTop_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditSelectedToTop_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditSelectedToTop_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditSelectReset_Caption {
            get {
                return ResourceManager.GetString("tbEditSelectReset_Caption", resourceCulture);
            }
        }

        internal static string tbEditSelectReset_ToolTip {
            get {
                return ResourceManager.GetString("tbEditSelectReset_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditSelectReset_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditSelectReset_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditSelectReverse_Caption {
            get {
                return ResourceManager.GetString("tbEditSelectReverse_Caption", resourceCulture);
            }
        }

        internal static string tbEditSelectReverse_ToolTip {
            get {
                return ResourceManager.GetString("tbEditSelectReverse_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditSelectReverse_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditSelectReverse_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditSelectRoutingSettings_Caption {
            get {
                return ResourceManager.GetString("tbEditSelectRoutingSettings_Caption", resourceCulture);
            }
        }

        internal static string tbEditSelectRoutingSettings_ToolTip {
            get {
                return ResourceManager.GetString("tbEditSelectRoutingSettings_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditSelectRoutingSettings_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditSelectRoutingSettings_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditSelectUpToFirst_Caption {
            get {
                return ResourceManager.GetString("tbEditSelectUpToFirst_Caption", resourceCulture);
            }
        }

        internal static string tbEditSelectUpToFirst_ToolTip {
            get {
                return ResourceManager.GetString("tbEditSelectUpToFirst_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditSelectUpToFirst_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditSelectUpToFirst_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbEditUndo_Caption {
            get {
                return ResourceManager.GetString("tbEditUndo_Caption", resourceCulture);
            }
        }

        internal static string tbEditUndo_ToolTip {
            get {
                return ResourceManager.GetString("tbEditUndo_ToolTip", resourceCulture);
            }
        }

        internal static string tbEditUndo_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbEditUndo_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbExtras {
            get {
                return ResourceManager.GetString("tbExtras", resourceCulture);
            }
        }

        internal static string tbExtrasAddIns_Caption {
            get {
                return ResourceManager.GetString("tbExtrasAddIns_Caption", resourceCulture);
            }
        }

        internal static string tbExtrasAddIns_ToolTip {
            get {
                return ResourceManager.GetString("tbExtrasAddIns_ToolTip", resourceCulture);
            }
        }

        internal static string tbExtrasAddIns_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbExtrasAddIns_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbExtrasOptions_Caption {
            get {
                return ResourceManager.GetString("tbExtrasOptions_Caption", resourceCulture);
            }
        }

        internal static string tbExtrasOptions_ToolTip {
            get {
                return ResourceManager.GetString("tbExtrasOptions_ToolTip", resourceCulture);
            }
        }

        internal static string tbExtrasOptions_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbExtrasOptions_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbExtrasReportConfig_Caption {
            get {
                return ResourceManager.GetString("tbExtrasReportConfig_Caption", resourceCulture);
            }
        }

        internal static string tbExtrasReportConfig_ToolTip {
            get {
                return ResourceManager.GetString("tbExtrasReportConfig_ToolTip", resourceCulture);
            }
        }

        internal static string tbExtrasReportConfig_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbExtrasReportConfig_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbFastFormatCaptionBoxed_Caption {
            get {
                return ResourceManager.GetString("tbFastFormatCaptionBoxed_Caption", resourceCulture);
            }
        }

        internal static string tbFastFormatCaptionBoxed_ToolTip {
            get {
                return ResourceManager.GetString("tbFastFormatCaptionBoxed_ToolTip", resourceCulture);
            }
        }

        internal static string tbFastFormatCaptionBoxed_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFastFormatCaptionBoxed_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbFastFormatCaptionHalo_Caption {
            get {
                return ResourceManager.GetString("tbFastFormatCaptionHalo_Caption", resourceCulture);
            }
        }

        internal static string tbFastFormatCaptionHalo_ToolTip {
            get {
                return ResourceManager.GetString("tbFastFormatCaptionHalo_ToolTip", resourceCulture);
            }
        }

        internal static string tbFastFormatCaptionHalo_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFastFormatCaptionHalo_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbFastFormatFontBigger_Caption {
            get {
                return ResourceManager.GetString("tbFastFormatFontBigger_Caption", resourceCulture);
            }
        }

        internal static string tbFastFormatFontBigger_ToolTip {
            get {
                return ResourceManager.GetString("tbFastFormatFontBigger_ToolTip", resourceCulture);
            }
        }

        internal static string tbFastFormatFontBigger_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFastFormatFontBigger_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbFastFormatFontBold_Caption {
            get {
                return ResourceManager.GetString("tbFastFormatFontBold_Caption", resourceCulture);
            }
        }

        internal static string tbFastFormatFontBold_ToolTip {
            get {
                return ResourceManager.GetString("tbFastFormatFontBold_ToolTip", resourceCulture);
            }
        }

        internal static string tbFastFormatFontBold_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFastFormatFontBold_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbFastFormatFontColor_Caption {
            get {
                return ResourceManager.GetString("tbFastFormatFontColor_Caption", resourceCulture);
            }
        }

        internal static string tbFastFormatFontColor_ToolTip {
            get {
                return ResourceManager.GetString("tbFastFormatFontColor_ToolTip", resourceCulture);
            }
        }

        internal static string tbFastFormatFontColor_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFastFormatFontColor_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbFastFormatFontFamily_Caption {
            get {
                return ResourceManager.GetString("tbFastFormatFontFamily_Caption", resourceCulture);
            }
        }

        internal static string tbFastFormatFontFamily_ToolTip {
            get {
                return ResourceManager.GetString("tbFastFormatFontFamily_ToolTip", resourceCulture);
            }
        }

        internal static string tbFastFormatFontFamily_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFastFormatFontFamily_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbFastFormatFontItalic_Caption {
            get {
                return ResourceManager.GetString("tbFastFormatFontItalic_Caption", resourceCulture);
            }
        }

        internal static string tbFastFormatFontItalic_ToolTip {
            get {
                return ResourceManager.GetString("tbFastFormatFontItalic_ToolTip", resourceCulture);
            }
        }

        internal static string tbFastFormatFontItalic_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFastFormatFontItalic_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbFastFormatFontSize_Caption {
            get {
                return ResourceManager.GetString("tbFastFormatFontSize_Caption", resourceCulture);
            }
        }

        internal static string tbFastFormatFontSize_ToolTip {
            get {
                return ResourceManager.GetString("tbFastFormatFontSize_ToolTip", resourceCulture);
            }
        }

        internal static string tbFastFormatFontSize_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFastFormatFontSize_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbFastFormatFontSmaller_Caption {
            get {
                return ResourceManager.GetString("tbFastFormatFontSmaller_Caption", resourceCulture);
            }
        }

        internal static string tbFastFormatFontSmaller_ToolTip {
            get {
                return ResourceManager.GetString("tbFastFormatFontSmaller_ToolTip", resourceCulture);
            }
        }

        internal static string tbFastFormatFontSmaller_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFastFormatFontSmaller_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbFastFormatLineColor_Caption {
            get {
                return ResourceManager.GetString("tbFastFormatLineColor_Caption", resourceCulture);
            }
        }

        internal static string tbFastFormatLineColor_ToolTip {
            get {
                return ResourceManager.GetString("tbFastFormatLineColor_ToolTip", resourceCulture);
            }
        }

        internal static string tbFastFormatLineColor_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFastFormatLineColor_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbFastFormatParagraphStyle_Caption {
            get {
                return ResourceManager.GetString("tbFastFormatParagraphStyle_Caption", resourceCulture);
            }
        }

        internal static string tbFastFormatParagraphStyle_ToolTip {
            get {
                return ResourceManager.GetString("tbFastFormatParagraphStyle_ToolTip", resourceCulture);
            }
        }

        internal static string tbFastFormatParagraphStyle_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFastFormatParagraphStyle_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbFastFormatPen_Caption {
            get {
                return ResourceManager.GetString("tbFastFormatPen_Caption", resourceCulture);
            }
        }

        internal static string tbFastFormatPen_ToolTip {
            get {
                return ResourceManager.GetString("tbFastFormatPen_ToolTip", resourceCulture);
            }
        }

        internal static string tbFastFormatPen_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFastFormatPen_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbFastFormatPenBigger_Caption {
            get {
                return ResourceManager.GetString("tbFastFormatPenBigger_Caption", resourceCulture);
            }
        }

        internal static string tbFastFormatPenBigger_ToolTip {
            get {
                return ResourceManager.GetString("tbFastFormatPenBigger_ToolTip", resourceCulture);
            }
        }

        internal static string tbFastFormatPenBigger_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFastFormatPenBigger_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbFastFormatPenSmaller_Caption {
            get {
                return ResourceManager.GetString("tbFastFormatPenSmaller_Caption", resourceCulture);
            }
        }

        internal static string tbFastFormatPenSmaller_ToolTip {
            get {
                return ResourceManager.GetString("tbFastFormatPenSmaller_ToolTip", resourceCulture);
            }
        }

        internal static string tbFastFormatPenSmaller_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFastFormatPenSmaller_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbFastFormatPenWidth_Caption {
            get {
                return ResourceManager.GetString("tbFastFormatPenWidth_Caption", resourceCulture);
            }
        }

        internal static string tbFastFormatPenWidth_ToolTip {
            get {
                return ResourceManager.GetString("tbFastFormatPenWidth_ToolTip", resourceCulture);
            }
        }

        internal static string tbFastFormatPenWidth_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFastFormatPenWidth_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbFastFormatSolidBrush_Caption {
            get {
                return ResourceManager.GetString("tbFastFormatSolidBrush_Caption", resourceCulture);
            }
        }

        internal static string tbFastFormatSolidBrush_ToolTip {
            get {
                return ResourceManager.GetString("tbFastFormatSolidBrush_ToolTip", resourceCulture);
            }
        }

        internal static string tbFastFormatSolidBrush_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFastFormatSolidBrush_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbFastFormatSymbol_Caption {
            get {
                return ResourceManager.GetString("tbFastFormatSymbol_Caption", resourceCulture);
            }
        }

        internal static string tbFastFormatSymbol_ToolTip {
            get {
                return ResourceManager.GetString("tbFastFormatSymbol_ToolTip", resourceCulture);
            }
        }

        internal static string tbFastFormatSymbol_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFastFormatSymbol_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbFastFormatSymbolBigger_Caption {
            get {
                return ResourceManager.GetString("tbFastFormatSymbolBigger_Caption", resourceCulture);
            }
        }

        internal static string tbFastFormatSymbolBigger_ToolTip {
            get {
                return ResourceManager.GetString("tbFastFormatSymbolBigger_ToolTip", resourceCulture);
            }
        }

        internal static string tbFastFormatSymbolBigger_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFastFormatSymbolBigger_ToolTipDescription", resourceCulture);
            }
        }

        internal static string tbFastFormatSymbolSize_Caption {
            get {
                return ResourceManager.GetString("tbFastFormatSymbolSize_Caption", resourceCulture);
            }
        }
    }
}
