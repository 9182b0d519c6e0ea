namespace SymeLor.GeoMarketing.Gui {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class GuiStrings {
        
        /// <summary>
        ///   Looks up a localized string similar to Delete current page..
        /// </summary>
        internal static string tbLayoutNavigationDeletePage_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbLayoutNavigationDeletePage_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Duplicate current page.
        /// </summary>
        internal static string tbLayoutNavigationDuplicatePage_Caption {
            get {
                return ResourceManager.GetString("tbLayoutNavigationDuplicatePage_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Duplicate page.
        /// </summary>
        internal static string tbLayoutNavigationDuplicatePage_ToolTip {
            get {
                return ResourceManager.GetString("tbLayoutNavigationDuplicatePage_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Duplicate current page and all corresponding sections..
        /// </summary>
        internal static string tbLayoutNavigationDuplicatePage_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbLayoutNavigationDuplicatePage_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Duplicate current section.
        /// </summary>
        internal static string tbLayoutNavigationDuplicateSection_Caption {
            get {
                return ResourceManager.GetString("tbLayoutNavigationDuplicateSection_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Duplicate section.
        /// </summary>
        internal static string tbLayoutNavigationDuplicateSection_ToolTip {
            get {
                return ResourceManager.GetString("tbLayoutNavigationDuplicateSection_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Duplicate current section.
        /// </summary>
        internal static string tbLayoutNavigationDuplicateSection_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbLayoutNavigationDuplicateSection_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First page.
        /// </summary>
        internal static string tbLayoutNavigationFirst_Caption {
            get {
                return ResourceManager.GetString("tbLayoutNavigationFirst_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First page.
        /// </summary>
        internal static string tbLayoutNavigationFirst_ToolTip {
            get {
                return ResourceManager.GetString("tbLayoutNavigationFirst_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Jump to first page..
        /// </summary>
        internal static string tbLayoutNavigationFirst_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbLayoutNavigationFirst_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert empty page before active.
        /// </summary>
        internal static string tbLayoutNavigationInsertPage_Caption {
            get {
                return ResourceManager.GetString("tbLayoutNavigationInsertPage_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert page.
        /// </summary>
        internal static string tbLayoutNavigationInsertPage_ToolTip {
            get {
                return ResourceManager.GetString("tbLayoutNavigationInsertPage_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert new, empty page before active page..
        /// </summary>
        internal static string tbLayoutNavigationInsertPage_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbLayoutNavigationInsertPage_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last page.
        /// </summary>
        internal static string tbLayoutNavigationLast_Caption {
            get {
                return ResourceManager.GetString("tbLayoutNavigationLast_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last page.
        /// </summary>
        internal static string tbLayoutNavigationLast_ToolTip {
            get {
                return ResourceManager.GetString("tbLayoutNavigationLast_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Jump to last page..
        /// </summary>
        internal static string tbLayoutNavigationLast_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbLayoutNavigationLast_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change master page.
        /// </summary>
        internal static string tbLayoutNavigationMasterPage_Caption {
            get {
                return ResourceManager.GetString("tbLayoutNavigationMasterPage_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set master page for all pages.
        /// </summary>
        internal static string tbLayoutNavigationMasterPage_ToolTip {
            get {
                return ResourceManager.GetString("tbLayoutNavigationMasterPage_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set master page for selected pages  and all corresponding sections..
        /// </summary>
        internal static string tbLayoutNavigationMasterPage_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbLayoutNavigationMasterPage_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add section.
        /// </summary>
        internal static string tbLayoutNavigationNewSection_Caption {
            get {
                return ResourceManager.GetString("tbLayoutNavigationNewSection_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add section.
        /// </summary>
        internal static string tbLayoutNavigationNewSection_ToolTip {
            get {
                return ResourceManager.GetString("tbLayoutNavigationNewSection_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create new section based on the current admin settings..
        /// </summary>
        internal static string tbLayoutNavigationNewSection_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbLayoutNavigationNewSection_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Next page.
        /// </summary>
        internal static string tbLayoutNavigationNext_Caption {
            get {
                return ResourceManager.GetString("tbLayoutNavigationNext_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Next page.
        /// </summary>
        internal static string tbLayoutNavigationNext_ToolTip {
            get {
                return ResourceManager.GetString("tbLayoutNavigationNext_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Jump to next page..
        /// </summary>
        internal static string tbLayoutNavigationNext_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbLayoutNavigationNext_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to GoTo a specific page.
        /// </summary>
        internal static string tbLayoutNavigationPage_Caption {
            get {
                return ResourceManager.GetString("tbLayoutNavigationPage_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to GoTo a specific page.
        /// </summary>
        internal static string tbLayoutNavigationPage_ToolTip {
            get {
                return ResourceManager.GetString("tbLayoutNavigationPage_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select page number to jump to..
        /// </summary>
        internal static string tbLayoutNavigationPage_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbLayoutNavigationPage_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Previous page.
        /// </summary>
        internal static string tbLayoutNavigationPrevious_Caption {
            get {
                return ResourceManager.GetString("tbLayoutNavigationPrevious_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Previous page.
        /// </summary>
        internal static string tbLayoutNavigationPrevious_ToolTip {
            get {
                return ResourceManager.GetString("tbLayoutNavigationPrevious_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Jump to previous page..
        /// </summary>
        internal static string tbLayoutNavigationPrevious_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbLayoutNavigationPrevious_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Map Management.
        /// </summary>
        internal static string tbMap {
            get {
                return ResourceManager.GetString("tbMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add to new object collection.
        /// </summary>
        internal static string tbMapAddToOwner_Caption {
            get {
                return ResourceManager.GetString("tbMapAddToOwner_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add to owner.
        /// </summary>
        internal static string tbMapAddToOwner_ToolTip {
            get {
                return ResourceManager.GetString("tbMapAddToOwner_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add selected map objects to a new object collection..
        /// </summary>
        internal static string tbMapAddToOwner_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapAddToOwner_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aggregate selected objects.
        /// </summary>
        internal static string tbMapAggregate_Caption {
            get {
                return ResourceManager.GetString("tbMapAggregate_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aggregate.
        /// </summary>
        internal static string tbMapAggregate_ToolTip {
            get {
                return ResourceManager.GetString("tbMapAggregate_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Combine selected objects to aggregated ones..
        /// </summary>
        internal static string tbMapAggregate_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapAggregate_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aggregated objects.
        /// </summary>
        internal static string tbMapAggregateObjects_Caption {
            get {
                return ResourceManager.GetString("tbMapAggregateObjects_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aggregated objects.
        /// </summary>
        internal static string tbMapAggregateObjects_ToolTip {
            get {
                return ResourceManager.GetString("tbMapAggregateObjects_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aggregate selected objects and insert name of aggregated objects as font label.
        /// </summary>
        internal static string tbMapAggregateObjects_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapAggregateObjects_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Map background scale.
        /// </summary>
        internal static string tbMapBackgroundScale_Caption {
            get {
                return ResourceManager.GetString("tbMapBackgroundScale_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Map background scale.
        /// </summary>
        internal static string tbMapBackgroundScale_ToolTip {
            get {
                return ResourceManager.GetString("tbMapBackgroundScale_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit settings for map background scale..
        /// </summary>
        internal static string tbMapBackgroundScale_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapBackgroundScale_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export current area.
        /// </summary>
        internal static string tbMapBookmarkExport_Caption {
            get {
                return ResourceManager.GetString("tbMapBookmarkExport_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export current area.
        /// </summary>
        internal static string tbMapBookmarkExport_ToolTip {
            get {
                return ResourceManager.GetString("tbMapBookmarkExport_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export current section view..
        /// </summary>
        internal static string tbMapBookmarkExport_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapBookmarkExport_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import saved area.
        /// </summary>
        internal static string tbMapBookmarkImport_Caption {
            get {
                return ResourceManager.GetString("tbMapBookmarkImport_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import saved area.
        /// </summary>
        internal static string tbMapBookmarkImport_ToolTip {
            get {
                return ResourceManager.GetString("tbMapBookmarkImport_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import saved section view..
        /// </summary>
        internal static string tbMapBookmarkImport_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapBookmarkImport_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show next area.
        /// </summary>
        internal static string tbMapBookmarkNext_Caption {
            get {
                return ResourceManager.GetString("tbMapBookmarkNext_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show next area.
        /// </summary>
        internal static string tbMapBookmarkNext_ToolTip {
            get {
                return ResourceManager.GetString("tbMapBookmarkNext_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show next section view..
        /// </summary>
        internal static string tbMapBookmarkNext_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapBookmarkNext_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show previous area.
        /// </summary>
        internal static string tbMapBookmarkPrevious_Caption {
            get {
                return ResourceManager.GetString("tbMapBookmarkPrevious_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show previous area.
        /// </summary>
        internal static string tbMapBookmarkPrevious_ToolTip {
            get {
                return ResourceManager.GetString("tbMapBookmarkPrevious_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show previous section view..
        /// </summary>
        internal static string tbMapBookmarkPrevious_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapBookmarkPrevious_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Map caption.
        /// </summary>
        internal static string tbMapCaption_Caption {
            get {
                return ResourceManager.GetString("tbMapCaption_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Map caption.
        /// </summary>
        internal static string tbMapCaption_ToolTip {
            get {
                return ResourceManager.GetString("tbMapCaption_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show the map caption..
        /// </summary>
        internal static string tbMapCaption_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapCaption_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arrange map caption.
        /// </summary>
        internal static string tbMapCaptionArrange_Caption {
            get {
                return ResourceManager.GetString("tbMapCaptionArrange_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arrange map caption.
        /// </summary>
        internal static string tbMapCaptionArrange_ToolTip {
            get {
                return ResourceManager.GetString("tbMapCaptionArrange_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arrange map caption..
        /// </summary>
        internal static string tbMapCaptionArrange_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapCaptionArrange_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Automatic..
        /// </summary>
        internal static string tbMapCaptionAuto_Caption {
            get {
                return ResourceManager.GetString("tbMapCaptionAuto_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Toggle map caption.
        /// </summary>
        internal static string tbMapCaptionAuto_ToolTip {
            get {
                return ResourceManager.GetString("tbMapCaptionAuto_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Toggle automatic map caption display..
        /// </summary>
        internal static string tbMapCaptionAuto_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapCaptionAuto_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adapt max. number of shown columns of letters and digits for map caption.
        /// </summary>
        internal static string tbMapCaptionColumns_Caption {
            get {
                return ResourceManager.GetString("tbMapCaptionColumns_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adapt max. number of shown columns of letters and digits.
        /// </summary>
        internal static string tbMapCaptionColumns_ToolTip {
            get {
                return ResourceManager.GetString("tbMapCaptionColumns_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adapt max. number of shown columns of letters and digits for map caption..
        /// </summary>
        internal static string tbMapCaptionColumns_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapCaptionColumns_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure map caption.
        /// </summary>
        internal static string tbMapCaptionConfig_Caption {
            get {
                return ResourceManager.GetString("tbMapCaptionConfig_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure map caption.
        /// </summary>
        internal static string tbMapCaptionConfig_ToolTip {
            get {
                return ResourceManager.GetString("tbMapCaptionConfig_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Customize map caption..
        /// </summary>
        internal static string tbMapCaptionConfig_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapCaptionConfig_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Format Map Caption.
        /// </summary>
        internal static string tbMapCaptionFormat_Caption {
            get {
                return ResourceManager.GetString("tbMapCaptionFormat_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Format Map Caption.
        /// </summary>
        internal static string tbMapCaptionFormat_ToolTip {
            get {
                return ResourceManager.GetString("tbMapCaptionFormat_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Switch to format map caption mode..
        /// </summary>
        internal static string tbMapCaptionFormat_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapCaptionFormat_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Map caption off.
        /// </summary>
        internal static string tbMapCaptionOff_Caption {
            get {
                return ResourceManager.GetString("tbMapCaptionOff_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Toggle map caption off.
        /// </summary>
        internal static string tbMapCaptionOff_ToolTip {
            get {
                return ResourceManager.GetString("tbMapCaptionOff_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Toggle caption display on all pages off..
        /// </summary>
        internal static string tbMapCaptionOff_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapCaptionOff_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Map caption on.
        /// </summary>
        internal static string tbMapCaptionOn_Caption {
            get {
                return ResourceManager.GetString("tbMapCaptionOn_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Toggle map caption on.
        /// </summary>
        internal static string tbMapCaptionOn_ToolTip {
            get {
                return ResourceManager.GetString("tbMapCaptionOn_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Toggle caption display on all pages off..
        /// </summary>
        internal static string tbMapCaptionOn_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapCaptionOn_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy area.
        /// </summary>
        internal static string tbMapCopyArea_Caption {
            get {
                return ResourceManager.GetString("tbMapCopyArea_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create circles.
        /// </summary>
        internal static string tbMapCreateCircles_Caption {
            get {
                return ResourceManager.GetString("tbMapCreateCircles_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create circles.
        /// </summary>
        internal static string tbMapCreateCircles_ToolTip {
            get {
                return ResourceManager.GetString("tbMapCreateCircles_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create filled or unfilled circles. Select the mode, the size and the style..
        /// </summary>
        internal static string tbMapCreateCircles_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapCreateCircles_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Freeze map.
        /// </summary>
        internal static string tbMapCutLayers_Caption {
            get {
                return ResourceManager.GetString("tbMapCutLayers_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Freeze map.
        /// </summary>
        internal static string tbMapCutLayers_ToolTip {
            get {
                return ResourceManager.GetString("tbMapCutLayers_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use map in GeoBuilder with chosen details respecting to the zoom levels given up. Select one or more layers to be considered in details, which are included.  You can not change the detail levels afterwards..
        /// </summary>
        internal static string tbMapCutLayers_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapCutLayers_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Detail level.
        /// </summary>
        internal static string tbMapDetailLevel_ToolTip {
            get {
                return ResourceManager.GetString("tbMapDetailLevel_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Detail level.
        /// </summary>
        internal static string tbMapDetailLevel_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapDetailLevel_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show distance and travel time table.
        /// </summary>
        internal static string tbMapFilterEdit_Caption {
            get {
                return ResourceManager.GetString("tbMapFilterEdit_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show distance table.
        /// </summary>
        internal static string tbMapFilterEdit_ToolTip {
            get {
                return ResourceManager.GetString("tbMapFilterEdit_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show a table listing all map objects, sorted by distance and travel time. You can choose if distances are measured direct or along roads..
        /// </summary>
        internal static string tbMapFilterEdit_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapFilterEdit_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter table off.
        /// </summary>
        internal static string tbMapFilterOnOff_Caption {
            get {
                return ResourceManager.GetString("tbMapFilterOnOff_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter table off.
        /// </summary>
        internal static string tbMapFilterOnOff_ToolTip {
            get {
                return ResourceManager.GetString("tbMapFilterOnOff_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Toggle distance table filter to switch between showing all elements and the elements on default view..
        /// </summary>
        internal static string tbMapFilterOnOff_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapFilterOnOff_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove filter.
        /// </summary>
        internal static string tbMapFilterRemove_Caption {
            get {
                return ResourceManager.GetString("tbMapFilterRemove_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove filter.
        /// </summary>
        internal static string tbMapFilterRemove_ToolTip {
            get {
                return ResourceManager.GetString("tbMapFilterRemove_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restore the list to the initial state showing all elements sorted by travel time..
        /// </summary>
        internal static string tbMapFilterRemove_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapFilterRemove_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Grid.
        /// </summary>
        internal static string tbMapGrid_Caption {
            get {
                return ResourceManager.GetString("tbMapGrid_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Grid.
        /// </summary>
        internal static string tbMapGrid_ToolTip {
            get {
                return ResourceManager.GetString("tbMapGrid_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arrange objects in a grid..
        /// </summary>
        internal static string tbMapGrid_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapGrid_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hide all except selected.
        /// </summary>
        internal static string tbMapHideAllObjectsExceptSelected_Caption {
            get {
                return ResourceManager.GetString("tbMapHideAllObjectsExceptSelected_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hide all except selected.
        /// </summary>
        internal static string tbMapHideAllObjectsExceptSelected_ToolTip {
            get {
                return ResourceManager.GetString("tbMapHideAllObjectsExceptSelected_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hide all selected map objects..
        /// </summary>
        internal static string tbMapHideAllObjectsExceptSelected_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapHideAllObjectsExceptSelected_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete selected map objects.
        /// </summary>
        internal static string tbMapHideObjects_Caption {
            get {
                return ResourceManager.GetString("tbMapHideObjects_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hide objects.
        /// </summary>
        internal static string tbMapHideObjects_ToolTip {
            get {
                return ResourceManager.GetString("tbMapHideObjects_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete all or certainl selected objects from current section page. Do this by pen (all), circle or polygon graphic..
        /// </summary>
        internal static string tbMapHideObjects_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapHideObjects_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show table.
        /// </summary>
        internal static string tbMapInfos_Caption {
            get {
                return ResourceManager.GetString("tbMapInfos_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show table.
        /// </summary>
        internal static string tbMapInfos_ToolTip {
            get {
                return ResourceManager.GetString("tbMapInfos_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show attribute table or single attributes (ovals) in a separate window and list selected ovals in a table..
        /// </summary>
        internal static string tbMapInfos_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapInfos_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) by circle.
        /// </summary>
        internal static string tbMapInfosByCircle_Caption {
            get {
                return ResourceManager.GetString("tbMapInfosByCircle_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) by circle.
        /// </summary>
        internal static string tbMapInfosByCircle_ToolTip {
            get {
                return ResourceManager.GetString("tbMapInfosByCircle_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) by circle..
        /// </summary>
        internal static string tbMapInfosByCircle_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapInfosByCircle_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) by click.
        /// </summary>
        internal static string tbMapInfosByClick_Caption {
            get {
                return ResourceManager.GetString("tbMapInfosByClick_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) by click.
        /// </summary>
        internal static string tbMapInfosByClick_ToolTip {
            get {
                return ResourceManager.GetString("tbMapInfosByClick_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) by click..
        /// </summary>
        internal static string tbMapInfosByClick_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapInfosByClick_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show lists or tables for sections..
        /// </summary>
        internal static string tbMapInfosByCondition_Caption {
            get {
                return ResourceManager.GetString("tbMapInfosByCondition_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) by condition.
        /// </summary>
        internal static string tbMapInfosByCondition_ToolTip {
            get {
                return ResourceManager.GetString("tbMapInfosByCondition_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) by condition..
        /// </summary>
        internal static string tbMapInfosByCondition_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapInfosByCondition_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) by polygon.
        /// </summary>
        internal static string tbMapInfosByPolygon_Caption {
            get {
                return ResourceManager.GetString("tbMapInfosByPolygon_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) by polygon.
        /// </summary>
        internal static string tbMapInfosByPolygon_ToolTip {
            get {
                return ResourceManager.GetString("tbMapInfosByPolygon_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) by polygon..
        /// </summary>
        internal static string tbMapInfosByPolygon_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapInfosByPolygon_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SelectvDriving distance.
        /// </summary>
        internal static string tbMapInfosInDriveDistance_Caption {
            get {
                return ResourceManager.GetString("tbMapInfosInDriveDistance_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Driving distance.
        /// </summary>
        internal static string tbMapInfosInDriveDistance_ToolTip {
            get {
                return ResourceManager.GetString("tbMapInfosInDriveDistance_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create distance selection..
        /// </summary>
        internal static string tbMapInfosInDriveDistance_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapInfosInDriveDistance_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) by driving time.
        /// </summary>
        internal static string tbMapInfosInDriveTime_Caption {
            get {
                return ResourceManager.GetString("tbMapInfosInDriveTime_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) by driving time.
        /// </summary>
        internal static string tbMapInfosInDriveTime_ToolTip {
            get {
                return ResourceManager.GetString("tbMapInfosInDriveTime_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) by driving time..
        /// </summary>
        internal static string tbMapInfosInDriveTime_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapInfosInDriveTime_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) inside buffer.
        /// </summary>
        internal static string tbMapInfosInsideBuffer_Caption {
            get {
                return ResourceManager.GetString("tbMapInfosInsideBuffer_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) inside buffer.
        /// </summary>
        internal static string tbMapInfosInsideBuffer_ToolTip {
            get {
                return ResourceManager.GetString("tbMapInfosInsideBuffer_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) inside buffer..
        /// </summary>
        internal static string tbMapInfosInsideBuffer_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapInfosInsideBuffer_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) inside radius.
        /// </summary>
        internal static string tbMapInfosInsideRadius_Caption {
            get {
                return ResourceManager.GetString("tbMapInfosInsideRadius_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) inside radius.
        /// </summary>
        internal static string tbMapInfosInsideRadius_ToolTip {
            get {
                return ResourceManager.GetString("tbMapInfosInsideRadius_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) inside radius..
        /// </summary>
        internal static string tbMapInfosInsideRadius_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapInfosInsideRadius_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) inside region.
        /// </summary>
        internal static string tbMapInfosInsideRegion_Caption {
            get {
                return ResourceManager.GetString("tbMapInfosInsideRegion_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select ovel(s) inside region.
        /// </summary>
        internal static string tbMapInfosInsideRegion_ToolTip {
            get {
                return ResourceManager.GetString("tbMapInfosInsideRegion_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select oval(s) inside region..
        /// </summary>
        internal static string tbMapInfosInsideRegion_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapInfosInsideRegion_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attribute table.
        /// </summary>
        internal static string tbMapInfosSettings_Caption {
            get {
                return ResourceManager.GetString("tbMapInfosSettings_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attribute table.
        /// </summary>
        internal static string tbMapInfosSettings_ToolTip {
            get {
                return ResourceManager.GetString("tbMapInfosSettings_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adapt settings for attribute views..
        /// </summary>
        internal static string tbMapInfosSettings_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapInfosSettings_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert object legend.
        /// </summary>
        internal static string tbMapInsertObjectLegend_Caption {
            get {
                return ResourceManager.GetString("tbMapInsertObjectLegend_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert object legend.
        /// </summary>
        internal static string tbMapInsertObjectLegend_ToolTip {
            get {
                return ResourceManager.GetString("tbMapInsertObjectLegend_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert legend and adjust size..
        /// </summary>
        internal static string tbMapInsertObjectLegend_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapInsertObjectLegend_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Geo object search / layout wizard.
        /// </summary>
        internal static string tbMapLayoutGenerator_Caption {
            get {
                return ResourceManager.GetString("tbMapLayoutGenerator_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Layout template database.
        /// </summary>
        internal static string tbMapLayoutGenerator_ToolTip {
            get {
                return ResourceManager.GetString("tbMapLayoutGenerator_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add pages to database based on geo objects in selection..
        /// </summary>
        internal static string tbMapLayoutGenerator_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapLayoutGenerator_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load default layer settings for map.
        /// </summary>
        internal static string tbMapLoadLayerDefaultSettings_Caption {
            get {
                return ResourceManager.GetString("tbMapLoadLayerDefaultSettings_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load default layer settings for map.
        /// </summary>
        internal static string tbMapLoadLayerDefaultSettings_ToolTip {
            get {
                return ResourceManager.GetString("tbMapLoadLayerDefaultSettings_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load default layer settings for current section..
        /// </summary>
        internal static string tbMapLoadLayerDefaultSettings_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapLoadLayerDefaultSettings_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage sections.
        /// </summary>
        internal static string tbMapManageSections_Caption {
            get {
                return ResourceManager.GetString("tbMapManageSections_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage sections.
        /// </summary>
        internal static string tbMapManageSections_ToolTip {
            get {
                return ResourceManager.GetString("tbMapManageSections_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show table to manage sections for current page..
        /// </summary>
        internal static string tbMapManageSections_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapManageSections_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Optimize layer order.
        /// </summary>
        internal static string tbMapOptimizeLayerOrder_Caption {
            get {
                return ResourceManager.GetString("tbMapOptimizeLayerOrder_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set layer order..
        /// </summary>
        internal static string tbMapOptimizeLayerOrder_ToolTip {
            get {
                return ResourceManager.GetString("tbMapOptimizeLayerOrder_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set order of layers for map based on standard.
        /// </summary>
        internal static string tbMapOptimizeLayerOrder_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapOptimizeLayerOrder_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paste area.
        /// </summary>
        internal static string tbMapPasteArea_Caption {
            get {
                return ResourceManager.GetString("tbMapPasteArea_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Perspective plakatieren.
        /// </summary>
        internal static string tbMapPerspective_Caption {
            get {
                return ResourceManager.GetString("tbMapPerspective_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Perspective plakatieren.
        /// </summary>
        internal static string tbMapPerspective_ToolTip {
            get {
                return ResourceManager.GetString("tbMapPerspective_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Projisieren Sie einen Kartenausschnitt in verzerrender Sicht in einem ansonsten normal dargestellten Umfeld..
        /// </summary>
        internal static string tbMapPerspective_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapPerspective_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Projection selection typ.
        /// </summary>
        internal static string tbMapProjection_Caption {
            get {
                return ResourceManager.GetString("tbMapProjection_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Projection type.
        /// </summary>
        internal static string tbMapProjection_ToolTip {
            get {
                return ResourceManager.GetString("tbMapProjection_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose between projections for pages with sections..
        /// </summary>
        internal static string tbMapProjection_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapProjection_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rearrange selected objects.
        /// </summary>
        internal static string tbMapRearrangeObjects_Caption {
            get {
                return ResourceManager.GetString("tbMapRearrangeObjects_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rearrange objects.
        /// </summary>
        internal static string tbMapRearrangeObjects_ToolTip {
            get {
                return ResourceManager.GetString("tbMapRearrangeObjects_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Apply changes in source to selected, aggregated objects..
        /// </summary>
        internal static string tbMapRearrangeObjects_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapRearrangeObjects_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove duplicate points.
        /// </summary>
        internal static string tbMapRemoveDuplicatePoints_Caption {
            get {
                return ResourceManager.GetString("tbMapRemoveDuplicatePoints_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove duplicate points.
        /// </summary>
        internal static string tbMapRemoveDuplicatePoints_ToolTip {
            get {
                return ResourceManager.GetString("tbMapRemoveDuplicatePoints_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Removes duplicate points from selected objects. For two points to be considered duplicate the difference between x / y coordinates has to get a threshold set in configuration dialog..
        /// </summary>
        internal static string tbMapRemoveDuplicatePoints_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapRemoveDuplicatePoints_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove from owner.
        /// </summary>
        internal static string tbMapRemoveFromOwner_Caption {
            get {
                return ResourceManager.GetString("tbMapRemoveFromOwner_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove from owner.
        /// </summary>
        internal static string tbMapRemoveFromOwner_ToolTip {
            get {
                return ResourceManager.GetString("tbMapRemoveFromOwner_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove objects from owner collection..
        /// </summary>
        internal static string tbMapRemoveFromOwner_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapRemoveFromOwner_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save current layering to map file.
        /// </summary>
        internal static string tbMapSaveLayerDefaultSettings_Caption {
            get {
                return ResourceManager.GetString("tbMapSaveLayerDefaultSettings_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save current layering to map file.
        /// </summary>
        internal static string tbMapSaveLayerDefaultSettings_ToolTip {
            get {
                return ResourceManager.GetString("tbMapSaveLayerDefaultSettings_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save current layering to map file..
        /// </summary>
        internal static string tbMapSaveLayerDefaultSettings_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbMapSaveLayerDefaultSettings_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Section management.
        /// </summary>
        internal static string tbMapSection {
            get {
                return ResourceManager.GetString("tbMapSection", resourceCulture);
            }
        }
    }
}
