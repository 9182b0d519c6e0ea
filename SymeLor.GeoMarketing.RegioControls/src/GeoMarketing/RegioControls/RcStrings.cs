namespace SymeLor.GeoMarketing.RegioControls {
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class RcStrings {
        
        private static System.Resources.ResourceManager resourceMan;
        
        private static System.Globalization.CultureInfo resourceCulture;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal RcStrings() {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if ((object.ReferenceEquals(resourceMan, null))) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("SymeLor.GeoMarketing.RegioControls.RcStrings", typeof(RcStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string Average {
            get {
                return ResourceManager.GetString("Average", resourceCulture);
            }
        }
        
        internal static string ButtonText_Cancel {
            get {
                return ResourceManager.GetString("ButtonText_Cancel", resourceCulture);
            }
        }
        
        internal static string ButtonText_OK {
            get {
                return ResourceManager.GetString("ButtonText_OK", resourceCulture);
            }
        }
        
        internal static string CantPasteToOwnerLayer {
            get {
                return ResourceManager.GetString("CantPasteToOwnerLayer", resourceCulture);
            }
        }
        
        internal static string CantPasteToSegmentedLayer {
            get {
                return ResourceManager.GetString("CantPasteToSegmentedLayer", resourceCulture);
            }
        }

        internal static string DeleteExternalLayoutElements {
            get {
                return ResourceManager.GetString("DeleteExternalLayoutElements", resourceCulture);
            }
        }
        
        internal static string DeleteExternalLayoutElementsCaption {
            get {
                return ResourceManager.GetString("DeleteExternalLayoutElementsCaption", resourceCulture);
            }
        }
        
        internal static string DistanceTooltip_Label_LastSection {
            get {
                return ResourceManager.GetString("DistanceTooltip_Label_LastSection", resourceCulture);
            }
        }
        
        internal static string DistanceTooltip_Label_Total {
            get {
                return ResourceManager.GetString("DistanceTooltip_Label_Total", resourceCulture);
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

        internal static string Layout_ctxCopy {
            get {
                return ResourceManager.GetString("Layout_ctxCopy", resourceCulture);
            }
        }
        
        internal static string Layout_ctxCut {
            get {
                return ResourceManager.GetString("Layout_ctxCut", resourceCulture);
            }
        }
        
        internal static string Layout_ctxPaste {
            get {
                return ResourceManager.GetString("Layout_ctxPaste", resourceCulture);
            }
        }
        
        internal static string Layout_ctxUndo {
            get {
                return ResourceManager.GetString("Layout_ctxUndo", resourceCulture);
            }
        }

        internal static string LayoutTooSmallToInsertTable {
            get {
                return ResourceManager.GetString("LayoutTooSmallToInsertTable", resourceCulture);
            }
        }
        
        internal static string Maximum {
            get {
                return ResourceManager.GetString("Maximum", resourceCulture);
            }
        }
        
        internal static string Minimum {
            get {
                return ResourceManager.GetString("Minimum", resourceCulture);
            }
        }
        
        internal static string Msg_CannotAllocateClipboardBuffer {
            get {
                return ResourceManager.GetString("Msg_CannotAllocateClipboardBuffer", resourceCulture);
            }
        }
        
        internal static string Msg_IdExists {
            get {
                return ResourceManager.GetString("Msg_IdExists", resourceCulture);
            }
        }
        
        internal static string Msg_IdNotExists {
            get {
                return ResourceManager.GetString("Msg_IdNotExists", resourceCulture);
            }
        }

        internal static string MsgCantCopyTableAreas {
            get {
                return ResourceManager.GetString("MsgCantCopyTableAreas", resourceCulture);
            }
        }

        internal static string MsgTitle_Error {
            get {
                return ResourceManager.GetString("MsgTitle_Error", resourceCulture);
            }
        }
        
        internal static string MsgTitle_Warning {
            get {
                return ResourceManager.GetString("MsgTitle_Warning", resourceCulture);
            }
        }
        
        internal static string str_BackgroundMapGroupName {
            get {
                return ResourceManager.GetString("str_BackgroundMapGroupName", resourceCulture);
            }
        }
        
        internal static string str_DefaultMapLayerGroupName {
            get {
                return ResourceManager.GetString("str_DefaultMapLayerGroupName", resourceCulture);
            }
        }
        
        internal static string str_DistanceUnits_Feet {
            get {
                return ResourceManager.GetString("str_DistanceUnits_Feet", resourceCulture);
            }
        }
        
        internal static string str_DistanceUnits_Kilometer {
            get {
                return ResourceManager.GetString("str_DistanceUnits_Kilometer", resourceCulture);
            }
        }
        
        internal static string str_DistanceUnits_Meter {
            get {
                return ResourceManager.GetString("str_DistanceUnits_Meter", resourceCulture);
            }
        }
        
        internal static string str_DistanceUnits_Miles {
            get {
                return ResourceManager.GetString("str_DistanceUnits_Miles", resourceCulture);
            }
        }
        
        internal static string str_DistanceUnits_Yards {
            get {
                return ResourceManager.GetString("str_DistanceUnits_Yards", resourceCulture);
            }
        }
        
        internal static string Sum {
            get {
                return ResourceManager.GetString("Sum", resourceCulture);
            }
        }
        
        internal static string TooltipAggregatedValues {
            get {
                return ResourceManager.GetString("TooltipAggregatedValues", resourceCulture);
            }
        }
    }
}
