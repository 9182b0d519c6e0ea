/*
 * Gives typed access to localized strings embedded in this assembly: export filter names, layer
 * names for GPX and KML data, a column name and an error message. Each property passes its own key
 * and the shared Culture value to one lazily created ResourceManager, so the culture set
 * beforehand decides which localized variant every later read returns.
 */
namespace SymeLor.GeoMarketing.Filters {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class FilterStrings {
        
        /// <summary>
        /// Null until ResourceManager is first read; that read creates it and later reads reuse the
        /// same instance.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Stays null unless Culture is set, and GetString with a null culture uses the current
        /// thread's UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// All members are static, so nothing needs an instance; the attribute silences the
        /// analyzer warning about a constructor no code calls.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal FilterStrings() {
        }
        

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the embedded resource's manifest name, namespace
                    // plus class; otherwise every lookup throws MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SymeLor.GeoMarketing.Filters.FilterStrings", typeof(FilterStrings).Assembly);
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
            // The field is static, so setting it here changes the culture for every property in
            // the process, not just for one caller.
            set {
                resourceCulture = value;
            }
        }
        

        internal static string ColumnName_ID {
            get {
                // GetString falls back through parent cultures to the neutral resources, and
                // returns null if no resource set holds the key.
                return ResourceManager.GetString("ColumnName_ID", resourceCulture);
            }
        }
        
        internal static string Err_UnknownShapeType {
            get {
                return ResourceManager.GetString("Err_UnknownShapeType", resourceCulture);
            }
        }
        

        internal static string Filter_GPX {
            get {
                return ResourceManager.GetString("Filter_GPX", resourceCulture);
            }
        }
        

        internal static string Filter_KML {
            get {
                return ResourceManager.GetString("Filter_KML", resourceCulture);
            }
        }
        

        internal static string Filter_MidMif {
            get {
                return ResourceManager.GetString("Filter_MidMif", resourceCulture);
            }
        }
        

        internal static string Filter_Native {
            get {
                return ResourceManager.GetString("Filter_Native", resourceCulture);
            }
        }
        

        internal static string Filter_Rx5 {
            get {
                return ResourceManager.GetString("Filter_Rx5", resourceCulture);
            }
        }
        

        internal static string Filter_Shp {
            get {
                return ResourceManager.GetString("Filter_Shp", resourceCulture);
            }
        }
        
        /// <summary>
        /// The GPX layer names below are separate keys for points, routes and tracks, so each can
        /// be translated independently.
        /// </summary>
        internal static string Layername_GPX_Point {
            get {
                return ResourceManager.GetString("Layername_GPX_Point", resourceCulture);
            }
        }
        

        internal static string Layername_GPX_Route {
            get {
                return ResourceManager.GetString("Layername_GPX_Route", resourceCulture);
            }
        }
        

        internal static string Layername_GPX_Track {
            get {
                return ResourceManager.GetString("Layername_GPX_Track", resourceCulture);
            }
        }
        

        internal static string Layername_KML_Areas {
            get {
                return ResourceManager.GetString("Layername_KML_Areas", resourceCulture);
            }
        }
        

        internal static string Layername_KML_Line {
            get {
                return ResourceManager.GetString("Layername_KML_Line", resourceCulture);
            }
        }
        

        internal static string Layername_KML_Point {
            get {
                return ResourceManager.GetString("Layername_KML_Point", resourceCulture);
            }
        }
    }
}
