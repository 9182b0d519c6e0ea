namespace SymeLor.GeoMarketing.Gui {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class GuiStrings {

        /// <summary>
        ///   Looks up a localized string similar to Size....
        /// </summary>
        internal static string tbFastFormatSymbolSize_ToolTip {
            get {
                return ResourceManager.GetString("tbFastFormatSymbolSize_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Define the size of the chart in centimetres..
        /// </summary>
        internal static string tbFastFormatSymbolSize_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFastFormatSymbolSize_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Smaller.
        /// </summary>
        internal static string tbFastFormatSymbolSmaller_Caption {
            get {
                return ResourceManager.GetString("tbFastFormatSymbolSmaller_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Smaller....
        /// </summary>
        internal static string tbFastFormatSymbolSmaller_ToolTip {
            get {
                return ResourceManager.GetString("tbFastFormatSymbolSmaller_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Makes charts smaller. This option only affects selected charts..
        /// </summary>
        internal static string tbFastFormatSymbolSmaller_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFastFormatSymbolSmaller_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;File.
        /// </summary>
        internal static string tbFile {
            get {
                return ResourceManager.GetString("tbFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Close Project.
        /// </summary>
        internal static string tbFileCloseProject_Caption {
            get {
                return ResourceManager.GetString("tbFileCloseProject_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Close Project....
        /// </summary>
        internal static string tbFileCloseProject_ToolTip {
            get {
                return ResourceManager.GetString("tbFileCloseProject_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Closes the active SymeLor 5 GeoMarketing project..
        /// </summary>
        internal static string tbFileCloseProject_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileCloseProject_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Duplicate Layout.
        /// </summary>
        internal static string tbFileDuplicateLayout_Caption {
            get {
                return ResourceManager.GetString("tbFileDuplicateLayout_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Duplicate Layout....
        /// </summary>
        internal static string tbFileDuplicateLayout_ToolTip {
            get {
                return ResourceManager.GetString("tbFileDuplicateLayout_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Duplicates the active layout..
        /// </summary>
        internal static string tbFileDuplicateLayout_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileDuplicateLayout_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to E&amp;xit.
        /// </summary>
        internal static string tbFileExit_Caption {
            get {
                return ResourceManager.GetString("tbFileExit_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exit....
        /// </summary>
        internal static string tbFileExit_ToolTip {
            get {
                return ResourceManager.GetString("tbFileExit_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quits the program..
        /// </summary>
        internal static string tbFileExit_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileExit_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to E&amp;xport.
        /// </summary>
        internal static string tbFileExport_Caption {
            get {
                return ResourceManager.GetString("tbFileExport_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exports multiple objects to SymeLor 5 GeoMarketing templates....
        /// </summary>
        internal static string tbFileExport_ToolTip {
            get {
                return ResourceManager.GetString("tbFileExport_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opens the window for exporting objects from different SymeLor 5 GeoMarketing projects..
        /// </summary>
        internal static string tbFileExport_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileExport_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import.
        /// </summary>
        internal static string tbFileImport_Caption {
            get {
                return ResourceManager.GetString("tbFileImport_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import Objects....
        /// </summary>
        internal static string tbFileImport_ToolTip {
            get {
                return ResourceManager.GetString("tbFileImport_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Imports multiple objects from other SymeLor 5 GeoMarketing projects..
        /// </summary>
        internal static string tbFileImport_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileImport_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opens the window for importing objects from other SymeLor 5 GeoMarketing projects..
        /// </summary>
        internal static string tbFileImport_ToolTipDescription1 {
            get {
                return ResourceManager.GetString("tbFileImport_ToolTipDescription1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Map.
        /// </summary>
        internal static string tbFileNewDefaultMap_Caption {
            get {
                return ResourceManager.GetString("tbFileNewDefaultMap_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Map....
        /// </summary>
        internal static string tbFileNewDefaultMap_ToolTip {
            get {
                return ResourceManager.GetString("tbFileNewDefaultMap_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creates a new map in the currently active layout..
        /// </summary>
        internal static string tbFileNewDefaultMap_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileNewDefaultMap_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Layout.
        /// </summary>
        internal static string tbFileNewLayout_Caption {
            get {
                return ResourceManager.GetString("tbFileNewLayout_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Layout....
        /// </summary>
        internal static string tbFileNewLayout_ToolTip {
            get {
                return ResourceManager.GetString("tbFileNewLayout_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opens the dialogue box for creating a layout with options for various newspaper formats..
        /// </summary>
        internal static string tbFileNewLayout_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileNewLayout_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Layout.
        /// </summary>
        internal static string tbFileNewLayoutLandscape_Caption {
            get {
                return ResourceManager.GetString("tbFileNewLayoutLandscape_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Landscape Layout....
        /// </summary>
        internal static string tbFileNewLayoutLandscape_ToolTip {
            get {
                return ResourceManager.GetString("tbFileNewLayoutLandscape_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creates a new layout in landscape format..
        /// </summary>
        internal static string tbFileNewLayoutLandscape_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileNewLayoutLandscape_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Layout.
        /// </summary>
        internal static string tbFileNewLayoutPortrait_Caption {
            get {
                return ResourceManager.GetString("tbFileNewLayoutPortrait_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Portrait Layout....
        /// </summary>
        internal static string tbFileNewLayoutPortrait_ToolTip {
            get {
                return ResourceManager.GetString("tbFileNewLayoutPortrait_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creates a new layout in portrait format..
        /// </summary>
        internal static string tbFileNewLayoutPortrait_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileNewLayoutPortrait_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;New Project.
        /// </summary>
        internal static string tbFileNewProject_Caption {
            get {
                return ResourceManager.GetString("tbFileNewProject_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Project....
        /// </summary>
        internal static string tbFileNewProject_ToolTip {
            get {
                return ResourceManager.GetString("tbFileNewProject_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creates a SymeLor 5 GeoMarketing project..
        /// </summary>
        internal static string tbFileNewProject_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileNewProject_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Open Project.
        /// </summary>
        internal static string tbFileOpenProject_Caption {
            get {
                return ResourceManager.GetString("tbFileOpenProject_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open Project....
        /// </summary>
        internal static string tbFileOpenProject_ToolTip {
            get {
                return ResourceManager.GetString("tbFileOpenProject_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opens an existing SymeLor 5 GeoMarketing project..
        /// </summary>
        internal static string tbFileOpenProject_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileOpenProject_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Page setup.
        /// </summary>
        internal static string tbFilePageSetup_Caption {
            get {
                return ResourceManager.GetString("tbFilePageSetup_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Page Setup....
        /// </summary>
        internal static string tbFilePageSetup_ToolTip {
            get {
                return ResourceManager.GetString("tbFilePageSetup_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Defines settings for active layout..
        /// </summary>
        internal static string tbFilePageSetup_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFilePageSetup_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Print.
        /// </summary>
        internal static string tbFilePrint_Caption {
            get {
                return ResourceManager.GetString("tbFilePrint_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print....
        /// </summary>
        internal static string tbFilePrint_ToolTip {
            get {
                return ResourceManager.GetString("tbFilePrint_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prints the active layout..
        /// </summary>
        internal static string tbFilePrint_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFilePrint_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Printer Setup.
        /// </summary>
        internal static string tbFilePrinterSetup_Caption {
            get {
                return ResourceManager.GetString("tbFilePrinterSetup_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print Template Pages.
        /// </summary>
        internal static string tbFilePrintMultipleLayouts_Caption {
            get {
                return ResourceManager.GetString("tbFilePrintMultipleLayouts_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print Template Pages....
        /// </summary>
        internal static string tbFilePrintMultipleLayouts_ToolTip {
            get {
                return ResourceManager.GetString("tbFilePrintMultipleLayouts_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Runs multiple layouts together as a batch prints them..
        /// </summary>
        internal static string tbFilePrintMultipleLayouts_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFilePrintMultipleLayouts_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print Preview.
        /// </summary>
        internal static string tbFilePrintPreview_Caption {
            get {
                return ResourceManager.GetString("tbFilePrintPreview_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print Preview....
        /// </summary>
        internal static string tbFilePrintPreview_ToolTip {
            get {
                return ResourceManager.GetString("tbFilePrintPreview_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Displays the active layout in the printer output preview..
        /// </summary>
        internal static string tbFilePrintPreview_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFilePrintPreview_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Project Properties.
        /// </summary>
        internal static string tbFileProjectProperties_Caption {
            get {
                return ResourceManager.GetString("tbFileProjectProperties_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Project Properties....
        /// </summary>
        internal static string tbFileProjectProperties_ToolTip {
            get {
                return ResourceManager.GetString("tbFileProjectProperties_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Displays the properties of the active project..
        /// </summary>
        internal static string tbFileProjectProperties_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileProjectProperties_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recent Projects.
        /// </summary>
        internal static string tbFileRecentProjects_Caption {
            get {
                return ResourceManager.GetString("tbFileRecentProjects_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Project.
        /// </summary>
        internal static string tbFileRecentProjects_ToolTip {
            get {
                return ResourceManager.GetString("tbFileRecentProjects_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lists recently opened projects..
        /// </summary>
        internal static string tbFileRecentProjects_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileRecentProjects_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reorg.
        /// </summary>
        internal static string tbFileReorg_Caption {
            get {
                return ResourceManager.GetString("tbFileReorg_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reorg....
        /// </summary>
        internal static string tbFileReorg_ToolTip {
            get {
                return ResourceManager.GetString("tbFileReorg_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reorganises projects to make sure that they are consistent..
        /// </summary>
        internal static string tbFileReorg_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileReorg_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replace Layer.
        /// </summary>
        internal static string tbFileReplaceLayer_Caption {
            get {
                return ResourceManager.GetString("tbFileReplaceLayer_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replace Layer....
        /// </summary>
        internal static string tbFileReplaceLayer_ToolTip {
            get {
                return ResourceManager.GetString("tbFileReplaceLayer_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replaces the layer used in the current map..
        /// </summary>
        internal static string tbFileReplaceLayer_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileReplaceLayer_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save Project.
        /// </summary>
        internal static string tbFileSave_Caption {
            get {
                return ResourceManager.GetString("tbFileSave_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save Project....
        /// </summary>
        internal static string tbFileSave_ToolTip {
            get {
                return ResourceManager.GetString("tbFileSave_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Saves this project on the hard drive..
        /// </summary>
        internal static string tbFileSave_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileSave_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save All Projects.
        /// </summary>
        internal static string tbFileSaveAll_Caption {
            get {
                return ResourceManager.GetString("tbFileSaveAll_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save All Projects....
        /// </summary>
        internal static string tbFileSaveAll_ToolTip {
            get {
                return ResourceManager.GetString("tbFileSaveAll_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Saves all modified SymeLor 5 GeoMarketing projects..
        /// </summary>
        internal static string tbFileSaveAll_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileSaveAll_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save As.
        /// </summary>
        internal static string tbFileSaveAs_Caption {
            get {
                return ResourceManager.GetString("tbFileSaveAs_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save As....
        /// </summary>
        internal static string tbFileSaveAs_ToolTip {
            get {
                return ResourceManager.GetString("tbFileSaveAs_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Saves the project under a different name or in a different folder..
        /// </summary>
        internal static string tbFileSaveAs_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileSaveAs_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send.
        /// </summary>
        internal static string tbFileSendMapAsMail_Caption {
            get {
                return ResourceManager.GetString("tbFileSendMapAsMail_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send....
        /// </summary>
        internal static string tbFileSendMapAsMail_ToolTip {
            get {
                return ResourceManager.GetString("tbFileSendMapAsMail_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sends the current page as an e-mail..
        /// </summary>
        internal static string tbFileSendMapAsMail_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileSendMapAsMail_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Loop Presentation.
        /// </summary>
        internal static string tbFileSlideshow_Caption {
            get {
                return ResourceManager.GetString("tbFileSlideshow_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Loop Presentation....
        /// </summary>
        internal static string tbFileSlideshow_ToolTip {
            get {
                return ResourceManager.GetString("tbFileSlideshow_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Starts a slideshow of the map presentation..
        /// </summary>
        internal static string tbFileSlideshow_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileSlideshow_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Toggle Page Format.
        /// </summary>
        internal static string tbFileTogglePageFormat_Caption {
            get {
                return ResourceManager.GetString("tbFileTogglePageFormat_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Toggle Page Format....
        /// </summary>
        internal static string tbFileTogglePageFormat_ToolTip {
            get {
                return ResourceManager.GetString("tbFileTogglePageFormat_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Switches the layout between Portrait and Landscape format.
        ///The sizes and positions of all items within the layout will be proportionately adjusted..
        /// </summary>
        internal static string tbFileTogglePageFormat_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileTogglePageFormat_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Copy Layer Data.
        /// </summary>
        internal static string tbFileTransferLayerData_Caption {
            get {
                return ResourceManager.GetString("tbFileTransferLayerData_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy Layer Data....
        /// </summary>
        internal static string tbFileTransferLayerData_ToolTip {
            get {
                return ResourceManager.GetString("tbFileTransferLayerData_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Transfers layer data from file or database..
        /// </summary>
        internal static string tbFileTransferLayerData_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileTransferLayerData_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Import.
        /// </summary>
        internal static string tbFileUpdateImport_Caption {
            get {
                return ResourceManager.GetString("tbFileUpdateImport_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update of the Project &lt;Projektname&gt; from &lt;Quelle&gt;....
        /// </summary>
        internal static string tbFileUpdateImport_ToolTip {
            get {
                return ResourceManager.GetString("tbFileUpdateImport_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Import of the project referred to from an external source..
        /// </summary>
        internal static string tbFileUpdateImport_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileUpdateImport_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start Web Browser.
        /// </summary>
        internal static string tbFileWebApplication_Caption {
            get {
                return ResourceManager.GetString("tbFileWebApplication_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Runs SymeLor 5 GeoMarketing via a web interface in a web browser..
        /// </summary>
        internal static string tbFileWebApplication_ToolTip {
            get {
                return ResourceManager.GetString("tbFileWebApplication_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Runs SymeLor 5 GeoMarketing via banners..
        /// </summary>
        internal static string tbFileWebApplication_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFileWebApplication_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Format.
        /// </summary>
        internal static string tbFormat {
            get {
                return ResourceManager.GetString("tbFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bottom.
        /// </summary>
        internal static string tbFormatAlignBottom_Caption {
            get {
                return ResourceManager.GetString("tbFormatAlignBottom_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Align Bottom....
        /// </summary>
        internal static string tbFormatAlignBottom_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatAlignBottom_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Positions the selected map ojects at equal distance from the lower edge of the label..
        /// </summary>
        internal static string tbFormatAlignBottom_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatAlignBottom_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Horizontal.
        /// </summary>
        internal static string tbFormatAlignHorizontal_Caption {
            get {
                return ResourceManager.GetString("tbFormatAlignHorizontal_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Align Horizontal....
        /// </summary>
        internal static string tbFormatAlignHorizontal_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatAlignHorizontal_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lines up the objects in the allocation of the responsibilities..
        /// </summary>
        internal static string tbFormatAlignHorizontal_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatAlignHorizontal_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Left.
        /// </summary>
        internal static string tbFormatAlignLeft_Caption {
            get {
                return ResourceManager.GetString("tbFormatAlignLeft_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Align Left....
        /// </summary>
        internal static string tbFormatAlignLeft_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatAlignLeft_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Positions the selected map ojects at equal distance from the anterior edge of the label..
        /// </summary>
        internal static string tbFormatAlignLeft_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatAlignLeft_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Align.
        /// </summary>
        internal static string tbFormatAlignment_Caption {
            get {
                return ResourceManager.GetString("tbFormatAlignment_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Align....
        /// </summary>
        internal static string tbFormatAlignment_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatAlignment_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lines up the selected map objects on the bottom, middle or top; left, centre or right..
        /// </summary>
        internal static string tbFormatAlignment_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatAlignment_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Right.
        /// </summary>
        internal static string tbFormatAlignRight_Caption {
            get {
                return ResourceManager.GetString("tbFormatAlignRight_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Align Right....
        /// </summary>
        internal static string tbFormatAlignRight_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatAlignRight_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Positions the selected map ojects at equal distance from the posterior edge of the label..
        /// </summary>
        internal static string tbFormatAlignRight_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatAlignRight_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top.
        /// </summary>
        internal static string tbFormatAlignTop_Caption {
            get {
                return ResourceManager.GetString("tbFormatAlignTop_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Align Top....
        /// </summary>
        internal static string tbFormatAlignTop_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatAlignTop_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Positions the selected map ojects at equal distance from the upper edge of the label..
        /// </summary>
        internal static string tbFormatAlignTop_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatAlignTop_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vertical.
        /// </summary>
        internal static string tbFormatAlignVertical_Caption {
            get {
                return ResourceManager.GetString("tbFormatAlignVertical_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Align Vertical....
        /// </summary>
        internal static string tbFormatAlignVertical_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatAlignVertical_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lines up the objects in the depth, distance from one another..
        /// </summary>
        internal static string tbFormatAlignVertical_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatAlignVertical_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arrange.
        /// </summary>
        internal static string tbFormatArrange_Caption {
            get {
                return ResourceManager.GetString("tbFormatArrange_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arrange....
        /// </summary>
        internal static string tbFormatArrange_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatArrange_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arranges selected map ojects horizontal or vertical..
        /// </summary>
        internal static string tbFormatArrange_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatArrange_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Horizontal.
        /// </summary>
        internal static string tbFormatArrangeHorizontal_Caption {
            get {
                return ResourceManager.GetString("tbFormatArrangeHorizontal_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arrange Horizontal....
        /// </summary>
        internal static string tbFormatArrangeHorizontal_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatArrangeHorizontal_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arranges the selected map ojects by lining them up from left to right..
        /// </summary>
        internal static string tbFormatArrangeHorizontal_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatArrangeHorizontal_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vertical.
        /// </summary>
        internal static string tbFormatArrangeVertical_Caption {
            get {
                return ResourceManager.GetString("tbFormatArrangeVertical_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arrange Vertical....
        /// </summary>
        internal static string tbFormatArrangeVertical_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatArrangeVertical_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arranges the selected map ojects by lining them underneath one another..
        /// </summary>
        internal static string tbFormatArrangeVertical_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatArrangeVertical_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Center.
        /// </summary>
        internal static string tbFormatCenter_Caption {
            get {
                return ResourceManager.GetString("tbFormatCenter_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Center....
        /// </summary>
        internal static string tbFormatCenter_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatCenter_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Positions the selected map ojects vertically or horizontally in the centre..
        /// </summary>
        internal static string tbFormatCenter_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatCenter_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Horizontal.
        /// </summary>
        internal static string tbFormatCenterHorizontal_Caption {
            get {
                return ResourceManager.GetString("tbFormatCenterHorizontal_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Center Horizontal....
        /// </summary>
        internal static string tbFormatCenterHorizontal_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatCenterHorizontal_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Positions the selected map ojects in the center horizontally..
        /// </summary>
        internal static string tbFormatCenterHorizontal_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatCenterHorizontal_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vertical.
        /// </summary>
        internal static string tbFormatCenterVertical_Caption {
            get {
                return ResourceManager.GetString("tbFormatCenterVertical_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Center Vertical....
        /// </summary>
        internal static string tbFormatCenterVertical_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatCenterVertical_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Positions the selected map ojects vertically in the centre..
        /// </summary>
        internal static string tbFormatCenterVertical_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatCenterVertical_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Layout.
        /// </summary>
        internal static string tbFormatDescription {
            get {
                return ResourceManager.GetString("tbFormatDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fill.
        /// </summary>
        internal static string tbFormatFill_Caption {
            get {
                return ResourceManager.GetString("tbFormatFill_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fill....
        /// </summary>
        internal static string tbFormatFill_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatFill_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sets the background color for the selected map items. If nothing is selected then it will use the active items..
        /// </summary>
        internal static string tbFormatFill_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatFill_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fill Spread (if applicable).
        /// </summary>
        internal static string tbFormatFillSpread_Caption {
            get {
                return ResourceManager.GetString("tbFormatFillSpread_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fill Spread (if applicable)....
        /// </summary>
        internal static string tbFormatFillSpread_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatFillSpread_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sets some values of Spread so that the width is automagically filled of selected charts..
        /// </summary>
        internal static string tbFormatFillSpread_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatFillSpread_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Font....
        /// </summary>
        internal static string tbFormatFont_Caption {
            get {
                return ResourceManager.GetString("tbFormatFont_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Font....
        /// </summary>
        internal static string tbFormatFont_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatFont_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open the font dialog box. It will change the font attributes of the selected map items if appropriate..
        /// </summary>
        internal static string tbFormatFont_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatFont_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Line.
        /// </summary>
        internal static string tbFormatLine_Caption {
            get {
                return ResourceManager.GetString("tbFormatLine_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Line....
        /// </summary>
        internal static string tbFormatLine_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatLine_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sets the background color for the selected map items. If nothing is selected then the active items will be used..
        /// </summary>
        internal static string tbFormatLine_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatLine_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bring Forward.
        /// </summary>
        internal static string tbFormatOrder_Caption {
            get {
                return ResourceManager.GetString("tbFormatOrder_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bring Forward....
        /// </summary>
        internal static string tbFormatOrder_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatOrder_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Moves the selected map ojects one level further up in the hierachy..
        /// </summary>
        internal static string tbFormatOrder_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatOrder_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Move downwards.
        /// </summary>
        internal static string tbFormatOrderOneDown_Caption {
            get {
                return ResourceManager.GetString("tbFormatOrderOneDown_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Move downwards....
        /// </summary>
        internal static string tbFormatOrderOneDown_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatOrderOneDown_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Moves the selected map ojects one level further down in the hierachy..
        /// </summary>
        internal static string tbFormatOrderOneDown_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatOrderOneDown_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Move Upwards.
        /// </summary>
        internal static string tbFormatOrderOneUp_Caption {
            get {
                return ResourceManager.GetString("tbFormatOrderOneUp_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Move Upwards....
        /// </summary>
        internal static string tbFormatOrderOneUp_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatOrderOneUp_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Moves the selected map ojects one level further up in the hierachy, underneath the upper items..
        /// </summary>
        internal static string tbFormatOrderOneUp_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatOrderOneUp_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send To Back.
        /// </summary>
        internal static string tbFormatOrderToBack_Caption {
            get {
                return ResourceManager.GetString("tbFormatOrderToBack_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sends selected items to the rear....
        /// </summary>
        internal static string tbFormatOrderToBack_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatOrderToBack_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Places the selected map objects in the bottom of the hierarchy and the other the selected items over them..
        /// </summary>
        internal static string tbFormatOrderToBack_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatOrderToBack_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bring To Front.
        /// </summary>
        internal static string tbFormatOrderToFront_Caption {
            get {
                return ResourceManager.GetString("tbFormatOrderToFront_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Brings selected items to the front....
        /// </summary>
        internal static string tbFormatOrderToFront_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatOrderToFront_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Places the selected map objects in the top of the hierarchy and the other the selected items underneath them..
        /// </summary>
        internal static string tbFormatOrderToFront_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatOrderToFront_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Palette....
        /// </summary>
        internal static string tbFormatPalette_Caption {
            get {
                return ResourceManager.GetString("tbFormatPalette_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Palette....
        /// </summary>
        internal static string tbFormatPalette_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatPalette_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open the colors dialog box. It will change the palette attributes of the selected map items if appropriate..
        /// </summary>
        internal static string tbFormatPalette_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatPalette_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color Ramp.
        /// </summary>
        internal static string tbFormatPaletteColorRamp_Caption {
            get {
                return ResourceManager.GetString("tbFormatPaletteColorRamp_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color Ramp....
        /// </summary>
        internal static string tbFormatPaletteColorRamp_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatPaletteColorRamp_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open the dialog box for adjusting values of the current map colors..
        /// </summary>
        internal static string tbFormatPaletteColorRamp_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatPaletteColorRamp_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Back to Default.
        /// </summary>
        internal static string tbFormatPaletteDefault_Caption {
            get {
                return ResourceManager.GetString("tbFormatPaletteDefault_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Back to Default....
        /// </summary>
        internal static string tbFormatPaletteDefault_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatPaletteDefault_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resets formats of the selected map items. The original colors will be displayed..
        /// </summary>
        internal static string tbFormatPaletteDefault_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatPaletteDefault_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load Color Scheme.
        /// </summary>
        internal static string tbFormatPaletteLoad_Caption {
            get {
                return ResourceManager.GetString("tbFormatPaletteLoad_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load Color Scheme....
        /// </summary>
        internal static string tbFormatPaletteLoad_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatPaletteLoad_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open a dialog box for selecting color profiles which are to be loaded..
        /// </summary>
        internal static string tbFormatPaletteLoad_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatPaletteLoad_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save Color Scheme.
        /// </summary>
        internal static string tbFormatPaletteSave_Caption {
            get {
                return ResourceManager.GetString("tbFormatPaletteSave_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save Color Scheme....
        /// </summary>
        internal static string tbFormatPaletteSave_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatPaletteSave_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open a dialog box for selecting the color profile which is to be saved..
        /// </summary>
        internal static string tbFormatPaletteSave_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatPaletteSave_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Property.
        /// </summary>
        internal static string tbFormatProperty_Caption {
            get {
                return ResourceManager.GetString("tbFormatProperty_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Property....
        /// </summary>
        internal static string tbFormatProperty_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatProperty_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Displays the properties of the selected map items. If nothing is selected then the properties of the active items will be displayed..
        /// </summary>
        internal static string tbFormatProperty_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatProperty_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Shadow.
        /// </summary>
        internal static string tbFormatShadow_Caption {
            get {
                return ResourceManager.GetString("tbFormatShadow_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Shadow....
        /// </summary>
        internal static string tbFormatShadow_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatShadow_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sets the shadow color for the selected map items. If nothing is selected, then the active items will be used..
        /// </summary>
        internal static string tbFormatShadow_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatShadow_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Size.
        /// </summary>
        internal static string tbFormatSize_Caption {
            get {
                return ResourceManager.GetString("tbFormatSize_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Size....
        /// </summary>
        internal static string tbFormatSize_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatSize_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Makes charts larger or smaller. This option only affects selected charts..
        /// </summary>
        internal static string tbFormatSize_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatSize_ToolTipDescription", resourceCulture);
            }
        }
    }
}
