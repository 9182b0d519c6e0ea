using System;

namespace SymeLor.GeoMarketing.Gui
{
    #region Contextual tab group keys

    /// <summary>
    /// Keys of contextual tab groups in the ribbon. Renaming a value breaks lookups of ribbon items
    /// created under the old key.
    /// </summary>
    public class ContextualTabGroupKeys
    {
      /// <summary>
      /// Used by the table design tab group of the map window.
      /// </summary>
      public const string DesignContextualTabGroup = "DesignContextualTabGroup";
      /// <summary>
      /// Used by the ctgMap group of the map window.
      /// </summary>
      public const string ctgMap = "ctgMap";
      /// <summary>
      /// Used by the ctgLocation ribbon contextual tab
      /// group of the map address window.
      /// </summary>
      public const string ctgLocation = "ctgLocation";

        public const string ctgTerritory = "ctgTerritory";

        public const string ctgMy = "ctgMy";
    }

    #endregion

    /// <summary>
    /// Keys of ribbon tabs. These are const because GetGroupKeys uses them as switch case labels.
    /// </summary>
    public class RibbonTabKeys
    {
        /// <summary>
        /// Used by the generalizoom version of the application.
        /// </summary>
        public const string Start                    = "Start";
        /// <summary>
        /// Used by the generalizoom version of the application.
        /// </summary>
        public const string Document                 = "Document";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public const string Map                      = "Map";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public const string Data                     = "Data";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public const string Reports                  = "Reports";
        /// <summary>
        /// Used by the generalizoom version of the application.
        /// </summary>
        public const string Addins                   = "Addins";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public const string View                     = "View";
        /// <summary>
        /// Used by the development version of the application.
        /// </summary>
        public const string District                 = "District";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public const string TableDesignTab           = "TableDesignTab";
        /// <summary>
        /// Used by the generalizoom version of the application.
        /// </summary>
        public const string Insert                   = "Insert";

        /// <summary>
        /// These tabs get a group list that starts with the Switch radio group.
        /// </summary>
        public const string MyMaps = "MyMaps";
        public const string MyTerritory = "MyTerritory";
        public const string MyLocation = "MyLocation";
        public const string MyPersonal = "MyPersonal";
    }

    /// <summary>
    /// Keys of ribbon groups, and the list of group keys for each tab.
    /// </summary>
    public class RibbonGroupKeys
    {
        /// <summary>
        /// The My* group keys are const, so their values are compiled into every assembly that uses
        /// them.
        /// </summary>
        public const string MyPersonalGroupDataSource = "MyPersonalGroupDataSource";
        public const string MyPersonalGroupMap = "MyPersonalGroupMap";
        public const string MyPersonalGroupMyOwnTools = "MyPersonalGroupMyOwnTools";
        public const string MyPersonalGroupOutput = "MyPersonalGroupOutput";
        
        public const string MyLocationGroupDataSource = "MyLocationGroupDataSource";
        public const string MyLocationGroupMap = "MyLocationGroupMap";
        public const string MyLocationGroupLayerObjects = "MyLocationGroupLayerObjects";
        public const string MyLocationGroupDataDisplay = "MyLocationGroupDataDisplay";
        public const string MyLocationGroupLocationStrategy = "MyLocationGroupLocationStrategy";
        public const string MyLocationGroupOutput = "MyLocationGroupOutput";

    public const string MyMapGroupDataSource = "MyMapGroupDataSource";
    public const string MyMapGroupDocument = "MyMapGroupDocument";
    public const string MyMapGroupMap = "MyMapGroupMap";
    public const string MyMapGroupAnalysis = "MyMapGroupAnalysis";
    public const string MyMapGroupFilter = "MyMapGroupFilter";
    /// <summary>
    /// The field name ends in Output but the key value is "MyMapGroupExport". Lookups must use this
    /// string.
    /// </summary>
    public const string MyMapGroupOutput = "MyMapGroupExport";
    
   public const string MyTerritoryGroupDataSource = "MyTerritoryGroupDataSource";
   public const string MyTerritoryGroupAggregation = "MyTerritoryGroupAggregation";
   public const string MyTerritoryGroupPlanning = "MyTerritoryGroupPlanning";
   public const string MyTerritoryGroupTerritoryStructure = "MyTerritoryGroupTerritoryStructure";
   public const string MyTerritoryGroupTools = "MyTerritoryGroupTools";
   public const string MyTerritoryGroupLayerObjects = "MyTerritoryGroupLayerObjects";
   public const string MyTerritoryGroupOutput = "MyTerritoryGroupOutput";
   public const string MyTerritoryGroupMap = "MyTerritoryGroupMap";


        /// <summary>
        /// Used by the generalizoom version of the application.
        /// </summary>
        public static string StartClipboard          = "StartClipboard"; 
        /// <summary>
        /// When the lifecycle tools are active, this name will be used instead of
        /// the original name of the group.
        /// </summary>
        public static string StartDataSource         = "StartDataSource";
        /// <summary>
        /// Used by the generalizoom version of the application.
        /// </summary>
        public static string StartLabels             = "StartLabels";
        /// <summary>
        /// Used by the generalizoom version of the application.
        /// </summary>
        public static string StartFormat             = "StartFormat";
        /// <summary>
        /// These two have no summary but belong to the Start tab list below.
        /// </summary>
        public static string StartBookmarks          = "StartBookmarks";
        public static string StartAnalyse            = "StartAnalyse";
        /// <summary>
        /// Used by the generalizoom version of the application.
        /// </summary>
        public static string StartDefault            = "StartDefault";
        /// <summary>
        /// Used by the generalizoom version of the application.
        /// </summary>
        public static string InsertInLayer           = "InsertInLayer";
        /// <summary>
        /// Used by the generalizoom version of the application.
        /// </summary>
        public static string InsertInLayout          = "InsertInLayout";
        /// <summary>
        /// Used by the generalizoom version of the application.
        /// </summary>
        public static string DocumentExport          = "DocumentExport";
        /// <summary>
        /// Used by the generalizoom version of the application.
        /// </summary>
        public static string DocumentDocument        = "DocumentDocument";
        /// <summary>
        /// Used by the generalizoom version of the application.
        /// </summary>
        public static string DocumentEdit            = "DocumentEdit";
        /// <summary>
        /// Used by the generalizoom version of the application.
        /// </summary>
        public static string DocumentTable           = "DocumentTable";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public static string MapTools                = "MapTools";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public static string MapLayerObjects         = "MapLayerObjects";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public static string MapView                 = "MapView";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public static string MapFilter               = "MapFilter";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public static string MapLabels               = "MapLabels";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public static string DataStart               = "DataStart";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public static string DataSort                = "DataSort";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public static string DataSelection           = "DataSelection";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public static string DataCalculate           = "DataCalculate";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public static string DataDisplay             = "DataDisplay";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public static string AddinLegacy             = "AddinLegacy";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public static string ViewInterface           = "ViewInterface";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public static string ViewWorkspace           = "ViewWorkspace";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public static string ViewWindow              = "ViewWindow";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public static string ReportsTools            = "ReportsTools";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public static string ReportsWebApp           = "ReportsWebApp";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public static string ReportsLocationPlanning = "ReportsLocationPlanning";
        /// <summary>
        /// Used by the development version of the application.
        /// </summary>
        public static string DistrictAggregate       = "DistrictAggregate";
        /// <summary>
        /// Used by the development version of the application.
        /// </summary>
        public static string DistrictReports         = "DistrictReports";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public static string TableDesignExecute      = "TableDesignExecute";
        /// <summary>
        /// Used by the map window.
        /// </summary>
        public static string TableDesignTools        = "TableDesignTools";

        /// <summary>
        /// This is the radio group in the group index portal.
        /// </summary>
        public static string Switch                  = "rgSwitch";


    /// <summary>
    /// Returns a new array of the current group keys for a tab. Static fields are read on each
    /// call, so a key changed at run time shows up here. The order in each case is fixed and not
    /// alphabetical; for Start, StartDataSource comes first. An unknown or null tab key gives an
    /// empty array, never null.
    /// </summary>
    public static string[] GetGroupKeys(string tabKey)
    {
      switch (tabKey)
      {
            case RibbonTabKeys.Start:
                {
                    return new string[] { StartDataSource, 
                                          StartClipboard,
                                          StartFormat,
                                          StartLabels,
                                          StartBookmarks,
                                          StartAnalyse,
                                          StartDefault };
                }
            case RibbonTabKeys.Document:
                {
                    return new string[] { DocumentTable,
                                          DocumentExport, 
                                          DocumentDocument,
                                          DocumentEdit };
                }
            case RibbonTabKeys.Map:
                {
                    return new string[] { MapFilter,
                                          MapLabels,
                                          MapTools, 
                                          MapLayerObjects,
                                          MapView };
                }
            case RibbonTabKeys.Data:
                {
                    return new string[] { DataStart,
                                          DataSort,
                                          DataSelection,
                                          DataCalculate,
                                          DataDisplay };
                }
            case RibbonTabKeys.Reports:
                {
                    return new string[] { ReportsLocationPlanning,
                                          ReportsTools,
                                          ReportsWebApp };
                }
            case RibbonTabKeys.Addins:
                {
                    return new string[] { AddinLegacy };
                }
            case RibbonTabKeys.View:
                {
                    return new string[] { ViewInterface,
                                          ViewWorkspace,
                                          ViewWindow };
                }
            case RibbonTabKeys.District:
                {
                    return new string[] { DistrictAggregate,
                                          DistrictReports };
                }
            case RibbonTabKeys.TableDesignTab:
                {
                    return new string[] { TableDesignExecute,
                                          TableDesignTools };
                }
            case RibbonTabKeys.Insert:
                {
                    return new string[] { InsertInLayer,
                                          InsertInLayout };
                }
            case RibbonTabKeys.MyLocation:
          {
            // Switch comes first for all four My* tabs, and the same key is shared by all of them.
            return new string[] { Switch,
                                  MyLocationGroupDataDisplay,
                                  MyLocationGroupDataSource,
                                  MyLocationGroupLayerObjects,
                                  MyLocationGroupLocationStrategy, 
                                  MyLocationGroupMap,
                                  MyLocationGroupOutput};
          }
          case RibbonTabKeys.MyMaps:
          {
            return new string[] { Switch, 
                                  MyMapGroupDataSource,
                                  MyMapGroupDocument,
                                  MyMapGroupOutput,
                                  MyMapGroupFilter,
                                  MyMapGroupMap, 
                                  MyMapGroupAnalysis };
          }
          case RibbonTabKeys.MyPersonal:
          {
            return new string[] { Switch,
                                  MyPersonalGroupDataSource,
                                  MyPersonalGroupMap,
                                  MyPersonalGroupMyOwnTools,
                                  MyPersonalGroupOutput };
          }
          case RibbonTabKeys.MyTerritory:
          {
            // MyTerritoryGroupMap is listed last even though it was declared among the other
            // territory groups.
            return new string[] { Switch, 
                                  MyTerritoryGroupAggregation,
                                  MyTerritoryGroupDataSource,
                                  MyTerritoryGroupLayerObjects,
                                  MyTerritoryGroupOutput,
                                  MyTerritoryGroupPlanning,
                                  MyTerritoryGroupTerritoryStructure,
                                  MyTerritoryGroupTools,
                                  MyTerritoryGroupMap };
          }
      }

            // A tab without a case gets an empty array, so callers can loop over the result
            // without a null check.
            return new string[]{};
        }
    }

    #region menu toolbar keys

    /// <summary>
    /// Kept only so that existing references still compile. Using it raises the obsolete warning.
    /// </summary>
    [Obsolete("No longer used")]
    public class MenuToolbarKeys
    {
        [Obsolete("No longer used")]
        public const string Main             = "Main";
        [Obsolete("No longer used")]
        public const string Standard         = "Standard";
        [Obsolete("No longer used")]
        public const string Map              = "Map";
        [Obsolete("No longer used")]
        public const string Format           = "Format";
        [Obsolete("No longer used")]
        public const string Help             = "Help";
        [Obsolete("No longer used")]
        public const string AddIns           = "AddIns";
        [Obsolete("No longer used")]
        public const string FastFormat       = "FastFormat";
        [Obsolete("No longer used")]
        public const string FastFormatLabel  = "FastFormatLabel";
        [Obsolete("No longer used")]
        public const string MapCaption       = "MapCaption";
        [Obsolete("No longer used")]
        public const string GoTo = "GoTo";
        [Obsolete("No longer used")]
        public const string LayoutNavigation = "LayoutNavigation";
    }

    #endregion
}
