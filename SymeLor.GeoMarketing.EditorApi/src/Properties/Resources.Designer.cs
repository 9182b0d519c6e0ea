namespace SymeLor.GeoMarketing.EditorApi.Properties {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SymeLor.GeoMarketing.EditorApi.Properties.Resources", typeof(Resources).Assembly);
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
        
        internal static System.Drawing.Bitmap ButtonImage_AdjustImage {
            get {
                object obj = ResourceManager.GetObject("ButtonImage_AdjustImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ButtonImage_ChangeSegmentation {
            get {
                object obj = ResourceManager.GetObject("ButtonImage_ChangeSegmentation", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ButtonImage_CopyTo {
            get {
                object obj = ResourceManager.GetObject("ButtonImage_CopyTo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ButtonImage_Delete {
            get {
                object obj = ResourceManager.GetObject("ButtonImage_Delete", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ButtonImage_DeleteImageRefPoints {
            get {
                object obj = ResourceManager.GetObject("ButtonImage_DeleteImageRefPoints", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ButtonImage_DeleteObjectPart {
            get {
                object obj = ResourceManager.GetObject("ButtonImage_DeleteObjectPart", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ButtonImage_ErrorChecker {
            get {
                object obj = ResourceManager.GetObject("ButtonImage_ErrorChecker", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ButtonImage_Generalize {
            get {
                object obj = ResourceManager.GetObject("ButtonImage_Generalize", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ButtonImage_MergeByValue {
            get {
                object obj = ResourceManager.GetObject("ButtonImage_MergeByValue", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ButtonImage_MergeObjects {
            get {
                object obj = ResourceManager.GetObject("ButtonImage_MergeObjects", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ButtonImage_RefPointsVisible {
            get {
                object obj = ResourceManager.GetObject("ButtonImage_RefPointsVisible", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ButtonImage_SeparateObjectPart {
            get {
                object obj = ResourceManager.GetObject("ButtonImage_SeparateObjectPart", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ButtonImage_SeparateObjectToParts {
            get {
                object obj = ResourceManager.GetObject("ButtonImage_SeparateObjectToParts", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ButtonImage_SetImageRefPoints {
            get {
                object obj = ResourceManager.GetObject("ButtonImage_SetImageRefPoints", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ButtonImage_SplitObject {
            get {
                object obj = ResourceManager.GetObject("ButtonImage_SplitObject", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ButtonImage_StartEditor {
            get {
                object obj = ResourceManager.GetObject("ButtonImage_StartEditor", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static byte[] Cursor_CanMove {
            get {
                object obj = ResourceManager.GetObject("Cursor_CanMove", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Cursor_DeleteObjectPart {
            get {
                object obj = ResourceManager.GetObject("Cursor_DeleteObjectPart", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Cursor_DeletePoint {
            get {
                object obj = ResourceManager.GetObject("Cursor_DeletePoint", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Cursor_InsertObject_Point {
            get {
                object obj = ResourceManager.GetObject("Cursor_InsertObject_Point", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Cursor_InsertObject_Polygon {
            get {
                object obj = ResourceManager.GetObject("Cursor_InsertObject_Polygon", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Cursor_InsertObject_Polyline {
            get {
                object obj = ResourceManager.GetObject("Cursor_InsertObject_Polyline", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Cursor_InsertPoint {
            get {
                object obj = ResourceManager.GetObject("Cursor_InsertPoint", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Cursor_InvalidGeoPosition {
            get {
                object obj = ResourceManager.GetObject("Cursor_InvalidGeoPosition", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Cursor_MovePoint {
            get {
                object obj = ResourceManager.GetObject("Cursor_MovePoint", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Cursor_MoveSpecialPoints {
            get {
                object obj = ResourceManager.GetObject("Cursor_MoveSpecialPoints", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Cursor_SeparateObjectPart {
            get {
                object obj = ResourceManager.GetObject("Cursor_SeparateObjectPart", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Cursor_SetAdjustImageRefPoint {
            get {
                object obj = ResourceManager.GetObject("Cursor_SetAdjustImageRefPoint", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Cursor_SplitObject {
            get {
                object obj = ResourceManager.GetObject("Cursor_SplitObject", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static System.Drawing.Icon Editor {
            get {
                object obj = ResourceManager.GetObject("Editor", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ErrorChecker_AutoCorrect {
            get {
                object obj = ResourceManager.GetObject("ErrorChecker_AutoCorrect", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ErrorChecker_AutoCorrectAll {
            get {
                object obj = ResourceManager.GetObject("ErrorChecker_AutoCorrectAll", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ErrorChecker_Options {
            get {
                object obj = ResourceManager.GetObject("ErrorChecker_Options", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ErrorChecker_Options_DeselectAll {
            get {
                object obj = ResourceManager.GetObject("ErrorChecker_Options_DeselectAll", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ErrorChecker_Options_SelectAll {
            get {
                object obj = ResourceManager.GetObject("ErrorChecker_Options_SelectAll", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ErrorChecker_ReferenceLayers {
            get {
                object obj = ResourceManager.GetObject("ErrorChecker_ReferenceLayers", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ErrorChecker_Refresh {
            get {
                object obj = ResourceManager.GetObject("ErrorChecker_Refresh", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ErrorChecker_ShowError {
            get {
                object obj = ResourceManager.GetObject("ErrorChecker_ShowError", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MapControlImage_NoSnapLayer {
            get {
                object obj = ResourceManager.GetObject("MapControlImage_NoSnapLayer", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MapControlImage_ShowVerticesOff {
            get {
                object obj = ResourceManager.GetObject("MapControlImage_ShowVerticesOff", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MapControlImage_ShowVerticesOn {
            get {
                object obj = ResourceManager.GetObject("MapControlImage_ShowVerticesOn", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MapControlImage_SnapLayer {
            get {
                object obj = ResourceManager.GetObject("MapControlImage_SnapLayer", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
