namespace SymeLor.GeoMarketing.Reporting {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ReportStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ReportStrings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SymeLor.GeoMarketing.Reporting.ReportStrings", typeof(ReportStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Caption.
        /// </summary>
        internal static string ReportFontStyleCaption {
            get {
                return ResourceManager.GetString("ReportFontStyleCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Chart1.
        /// </summary>
        internal static string ReportFontStyleChart1 {
            get {
                return ResourceManager.GetString("ReportFontStyleChart1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Chart2.
        /// </summary>
        internal static string ReportFontStyleChart2 {
            get {
                return ResourceManager.GetString("ReportFontStyleChart2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default.
        /// </summary>
        internal static string ReportFontStyleDefault {
            get {
                return ResourceManager.GetString("ReportFontStyleDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Footer.
        /// </summary>
        internal static string ReportFontStyleFooter {
            get {
                return ResourceManager.GetString("ReportFontStyleFooter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to GridCell.
        /// </summary>
        internal static string ReportFontStyleGridCell {
            get {
                return ResourceManager.GetString("ReportFontStyleGridCell", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to GridHeader.
        /// </summary>
        internal static string ReportFontStyleGridHeader {
            get {
                return ResourceManager.GetString("ReportFontStyleGridHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to H1.
        /// </summary>
        internal static string ReportFontStyleH1 {
            get {
                return ResourceManager.GetString("ReportFontStyleH1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to H2.
        /// </summary>
        internal static string ReportFontStyleH2 {
            get {
                return ResourceManager.GetString("ReportFontStyleH2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to H3.
        /// </summary>
        internal static string ReportFontStyleH3 {
            get {
                return ResourceManager.GetString("ReportFontStyleH3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to H4.
        /// </summary>
        internal static string ReportFontStyleH4 {
            get {
                return ResourceManager.GetString("ReportFontStyleH4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to H5.
        /// </summary>
        internal static string ReportFontStyleH5 {
            get {
                return ResourceManager.GetString("ReportFontStyleH5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Report printed from {0} on {1} at {2}.
        /// </summary>
        internal static string ReportFooterText {
            get {
                return ResourceManager.GetString("ReportFooterText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Header.
        /// </summary>
        internal static string ReportHeaderText {
            get {
                return ResourceManager.GetString("ReportHeaderText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Page %PAGENUMBER% of %TOTALPAGES%.
        /// </summary>
        internal static string ReportPageNumberTemplate {
            get {
                return ResourceManager.GetString("ReportPageNumberTemplate", resourceCulture);
            }
        }
    }
}
