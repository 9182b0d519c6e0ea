/*
 * Holds the application's user options as a front over a single UserSettings object and reports
 * every announced change to the owning RegioApplication. Most setters follow one sequence: ignore
 * an equal value, capture the old value, raise a before event, store the new value, then raise an
 * after event. Some setters skip the equality check and raise on every call, and a few store
 * without raising at all. Copy pushes a fixed subset of options into another Settings through that
 * object's own setters. CopyWithCheck uses two temporary copies and reflection to set on the
 * target only the options in that subset that differ. Load and Save hand persistence to
 * UserSettings and turn a failure into a LoadSaveResult plus a log line.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using System.IO;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Stores all the settings for the application
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// The owning application, which receives every change event through the two Raise methods
        /// at the end. Null is allowed and turns all events off, which CopyWithCheck relies on for
        /// its temporary instances.
        /// </summary>
        private RegioApplication _RegioApplication;

        /// <summary>
        /// The backing store behind nearly every property. The constructor creates it empty and
        /// only Load fills it, so until then each getter returns whatever a new UserSettings starts
        /// with.
        /// </summary>
        private UserSettings _userSettings;

        /// <summary>
        /// Static, so one value is shared by every instance and every constructor call overwrites
        /// it, including the temporary instances CopyWithCheck creates.
        /// </summary>
        internal static string UserSettingsFile;
        /// <summary>
        /// Also static and also reassigned on every construction. It is the executable's folder
        /// followed by the fixed name userdef.config.
        /// </summary>
        internal static string DefaultUserSettingsFile;

        /// <summary>
        /// Returns a clone, so the caller may edit the result freely. Those edits only take effect,
        /// and only raise events, when the object is passed back through SetReportSettings.
        /// </summary>
        public ReportSettings GetReportSettings()
        {
            return (ReportSettings)_userSettings.ReportSettings.Clone();
        }

        /// <summary>
        /// Follows the same cloning rule as the report settings: changes to the returned object
        /// stay local until it is handed to SetRoutingSettings.
        /// </summary>
        public RoutingSettings GetRoutingSettings()
        {
            return (RoutingSettings)_userSettings.RoutingSettings.Clone();
        }

        /// <summary>
        /// Unlike most setters here, it makes no equality check. Both events fire on every call,
        /// even when the new routing settings match the stored ones.
        /// </summary>
        public void SetRoutingSettings(RoutingSettings settings)
        {
            // The old value passed to listeners is the stored instance itself, not a clone, so a
            // listener receives the very object that is about to be replaced.
            RoutingSettings oldSettings = _userSettings.RoutingSettings;

            // Listeners get a clone as the new value, but the caller's own object is what gets
            // stored. Later edits the caller makes to that object therefore change the stored
            // routing settings without any event.
            this.Raise_BeforeSettingChanged(SettingType.Routing, oldSettings, (RoutingSettings)settings.Clone());

            // Storing happens only after the before event returns. If a before listener throws,
            // the old routing settings stay in place and no after event is raised.
            _userSettings.RoutingSettings = settings;

            this.Raise_SettingChanged(SettingType.Routing, oldSettings, (RoutingSettings)settings.Clone());
        }

        /// <summary>
        /// Works like SetRoutingSettings: both events fire on every call with a clone as the new
        /// value, the caller's instance is stored, and old and new are never compared.
        /// </summary>
        public void SetReportSettings(ReportSettings settings)
        {
            ReportSettings oldSettings = _userSettings.ReportSettings;

            this.Raise_BeforeSettingChanged(SettingType.Report, oldSettings, (ReportSettings)settings.Clone());

            _userSettings.ReportSettings = settings;

            this.Raise_SettingChanged(SettingType.Report, oldSettings, (ReportSettings)settings.Clone());

        }
        /// <summary>
        /// Tells listeners which option a change event concerns. Values can be shared: all four
        /// territory name and pattern arrays report TerritoryNames, and the ShiftElementsUnderTable
        /// property reports ShiftObjectsUnderTable.
        /// </summary>
        public enum SettingType
        {
            Culture,
            DrawCacheStrategy,
            CoordinateDisplayStyle,
            ProjectPath,
            TemplatePath,
            BackgroundMapsPath,
            ExportPath,
            ImportPath,
            PortraitLayoutTemplate,
            LandscapeLayoutTemplate,
            UseDefaultTemplates,
            PrintOverlappingRange,
            AdjustPrint,
            ShowAppStartDialog,
            ShowSplashScreen,
            InfoToolRadius,
            InfoToolBufferWidth,
            InfoToolDriveTime,
            InfoToolDriveDistance,
            SelectToolDriveTime,
            SelectToolDriveDistance,
            ActivateMapOnLoad,
            QuickInfoMode,
            ShowQuickInfo,
            InfoBrowserDisplayMode,
            AutoSortMapLayers,
            CreateGroupForNewMapLayers,
            DistanceDisplayUnits,
            MaxNoRecentProjects,
            DefaultLayoutSize,
            IsDefaultLayoutSizeDynamic,
            ApplicationStartAction,
            ApplicationStartProject,
            DefaultBackgroundProjects,
            ShowWarningBeforeDeleteLayerObjects,
            AutoSaveMinutes,
            AutoSave,
            AdjustNavigation,
            LRUProject,
            LRUImport,
            LRUExport,
            ShiftObjectsUnderTable,
            FullScreenMapping,
            /// <summary>
            /// Report and Routing stand for a whole group of settings. They are raised by
            /// SetReportSettings and SetRoutingSettings, not by single properties.
            /// </summary>
            Report,
            NewProjectAction,
            RestoreWorkspace,
            DefNoOfColorCombinationColors,
            LimitOfCategories,
            LimitOfCategories_3DSymbols,
            Routing,
            DataBrowserUseZoomRect,
            SnapOnGrid,
            SnapOnLayoutElements,
            LayoutSnapSize,
            ExceptionBehaviour,
            TerritoryNames,
            // Settings another version raised changes for; this version keeps them in the
            // program's configuration, so no change is raised for them.
            OverviewMapPath,
            DecimalPlacesColor,
            // A setting of another version (the allocation network in use) that this one does
            // not have, so no change is raised for it.
            ActiveAllocationNetwork,
            // The name another version gave to the background projects in use.
            LoadBgProject = DefaultBackgroundProjects,
        }

        #region Constructor

        /// <summary>
        /// The application may be null, and such an instance raises no events. Every call also
        /// rewrites both static file paths for all existing instances.
        /// </summary>
        public Settings(RegioApplication RegioApp)
        {
            this._RegioApplication = RegioApp;

            // UserDirectory is joined by plain concatenation. The file lands inside that directory
            // only if the directory value ends with a path separator.
            UserSettingsFile = RegioApplication.UserDirectory + @"user.config";

            // GetDirectoryName returns the folder without a trailing separator, which is why the
            // file name here begins with a backslash.
            DefaultUserSettingsFile = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + @"\userdef.config";

            // A new, empty UserSettings. Nothing is read from disk until Load is called.
            this._userSettings = new UserSettings();

        }

        #endregion

        #region Properties

        /// <summary>
        /// Read-only. Because it has no setter, CopyWithCheck's reflection loop skips it.
        /// </summary>
        public RegioApplication RegioApplication
        {
            get
            {
                return this._RegioApplication;
            }
        }

        /// <summary>
        /// The standard guarded setter. An equal value is ignored with no events. A different value
        /// has its predecessor captured, the before event raised, the value stored, and the after
        /// event raised with the same old and new pair.
        /// </summary>
        public DrawCacheStrategy DrawCacheStrategy
        {
            set
            {
                if (this._userSettings.DrawCacheStrategy != value)
                {
                    DrawCacheStrategy oldValue = this._userSettings.DrawCacheStrategy;

                    // A before listener that reads DrawCacheStrategy back from this object still
                    // sees oldValue, because the store happens only on the next step.
                    this.Raise_BeforeSettingChanged(SettingType.DrawCacheStrategy, oldValue, value);

                    this._userSettings.DrawCacheStrategy = value;

                    this.Raise_SettingChanged(SettingType.DrawCacheStrategy, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.DrawCacheStrategy;
            }
        }

        /// <summary>
        /// Read-only, so Copy and CopyWithCheck never carry it. It is whatever UserSettings holds,
        /// which after Load is the loaded value.
        /// </summary>
        public string Serial
        {
            get { return this._userSettings.Serial; }
        }

        /// <summary>
        /// Read-only and not carried by Copy. It returns whatever UserSettings currently holds.
        /// </summary>
        public SpeedProfile[] CustomSpeedProfiles
        {
            get { return this._userSettings.CustomSpeedProfiles; }
        }

        /// <summary>
        /// An enum comparison, so choosing the style that is already set raises nothing.
        /// </summary>
        public CoordinateDisplayStyle CoordinateDisplayStyle
        {
            set
            {
                if (this._userSettings.CoordinateDisplayStyle != value)
                {
                    CoordinateDisplayStyle oldValue = this._userSettings.CoordinateDisplayStyle;

                    this.Raise_BeforeSettingChanged(SettingType.CoordinateDisplayStyle, oldValue, value);

                    this._userSettings.CoordinateDisplayStyle = value;

                    this.Raise_SettingChanged(SettingType.CoordinateDisplayStyle, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.CoordinateDisplayStyle;
            }
        }

        /// <summary>
        /// Path setters ignore null completely, with no event and no change. The comparison calls
        /// Equals on the stored path, so that stored path must be non-null for any new value to get
        /// through.
        /// </summary>
        public string ProjectPath
        {
            set
            {
                // String Equals is ordinal and case-sensitive, so C:\Maps and c:\maps count as
                // different paths and raise both events.
                if (value != null && !this._userSettings.ProjectPath.Equals(value))
                {
                    string oldValue = this._userSettings.ProjectPath;

                    this.Raise_BeforeSettingChanged(SettingType.ProjectPath, oldValue, value);

                    this._userSettings.ProjectPath = value;

                    this.Raise_SettingChanged(SettingType.ProjectPath, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.ProjectPath;
            }
        }

        /// <summary>
        /// Guarded by reference rather than by content, as the check below shows.
        /// </summary>
        public string[] DefaultBackgroundProjects
        {
            set
            {
                // Equals on an array compares references only. Assigning a new array with the same
                // items still raises both events, while changing items inside the stored array
                // raises none.
                if (value != null && !this._userSettings.DefaultBackgroundProjects.Equals(value))
                {
                    string[] oldValue = this._userSettings.DefaultBackgroundProjects;

                    this.Raise_BeforeSettingChanged(SettingType.DefaultBackgroundProjects, oldValue, value);

                    this._userSettings.DefaultBackgroundProjects = value;

                    this.Raise_SettingChanged(SettingType.DefaultBackgroundProjects, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.DefaultBackgroundProjects;
            }
        }

        /// <summary>
        /// Follows the same rule as ProjectPath: null is ignored, and any other value is compared
        /// ordinally with the stored template path.
        /// </summary>
        public string TemplatePath
        {
            set
            {
                if (value != null && !this._userSettings.TemplatePath.Equals(value))
                {
                    string oldValue = this._userSettings.TemplatePath;

                    this.Raise_BeforeSettingChanged(SettingType.TemplatePath, oldValue, value);

                    this._userSettings.TemplatePath = value;

                    this.Raise_SettingChanged(SettingType.TemplatePath, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.TemplatePath;
            }
        }

        /// <summary>
        /// Uses the same null-ignoring, case-sensitive guard as the other path setters.
        /// </summary>
        public string BackgroundMapsPath
        {
            set
            {
                if (value != null && !this._userSettings.BackgroundMapsPath.Equals(value))
                {
                    string oldValue = this._userSettings.BackgroundMapsPath;

                    this.Raise_BeforeSettingChanged(SettingType.BackgroundMapsPath, oldValue, value);

                    this._userSettings.BackgroundMapsPath = value;

                    this.Raise_SettingChanged(SettingType.BackgroundMapsPath, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.BackgroundMapsPath;
            }
        }

        /// <summary>
        /// Uses the same guard as the other path setters, so an unchanged export path raises
        /// nothing.
        /// </summary>
        public string ExportPath
        {
            set
            {
                if (value != null && !this._userSettings.ExportPath.Equals(value))
                {
                    string oldValue = this._userSettings.ExportPath;

                    this.Raise_BeforeSettingChanged(SettingType.ExportPath, oldValue, value);

                    this._userSettings.ExportPath = value;

                    this.Raise_SettingChanged(SettingType.ExportPath, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.ExportPath;
            }
        }

        /// <summary>
        /// Uses the same guard as the other path setters, so an unchanged import path raises
        /// nothing.
        /// </summary>
        public string ImportPath
        {
            set
            {
                if (value != null && !this._userSettings.ImportPath.Equals(value))
                {
                    string oldValue = this._userSettings.ImportPath;

                    this.Raise_BeforeSettingChanged(SettingType.ImportPath, oldValue, value);

                    this._userSettings.ImportPath = value;

                    this.Raise_SettingChanged(SettingType.ImportPath, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.ImportPath;
            }
        }

        /// <summary>
        /// Template names use the path setter guard: null is ignored and equality is ordinal.
        /// </summary>
        public string PortraitLayoutTemplate
        {
            set
            {
                if (value != null && !this._userSettings.PortraitLayoutTemplate.Equals(value))
                {
                    string oldValue = this._userSettings.PortraitLayoutTemplate;

                    this.Raise_BeforeSettingChanged(SettingType.PortraitLayoutTemplate, oldValue, value);

                    this._userSettings.PortraitLayoutTemplate = value;

                    this.Raise_SettingChanged(SettingType.PortraitLayoutTemplate, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.PortraitLayoutTemplate;
            }
        }

        /// <summary>
        /// Uses the same guard as the portrait template.
        /// </summary>
        public string LandscapeLayoutTemplate
        {

            set
            {
                if (value != null && !this._userSettings.LandscapeLayoutTemplate.Equals(value))
                {
                    string oldValue = this._userSettings.LandscapeLayoutTemplate;

                    this.Raise_BeforeSettingChanged(SettingType.LandscapeLayoutTemplate, oldValue, value);

                    this._userSettings.LandscapeLayoutTemplate = value;

                    this.Raise_SettingChanged(SettingType.LandscapeLayoutTemplate, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.LandscapeLayoutTemplate;
            }
        }

        /// <summary>
        /// A guarded boolean: events fire only when the flag actually flips.
        /// </summary>
        public bool UseDefaultTemplates
        {
            set
            {
                if (this._userSettings.UseDefaultTemplates != value)
                {
                    bool oldValue = this._userSettings.UseDefaultTemplates;

                    this.Raise_BeforeSettingChanged(SettingType.UseDefaultTemplates, oldValue, value);

                    this._userSettings.UseDefaultTemplates = value;

                    this.Raise_SettingChanged(SettingType.UseDefaultTemplates, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.UseDefaultTemplates;
            }
        }

        /// <summary>
        /// Any int is accepted here, including zero or a negative number. This class checks no
        /// range, only equality.
        /// </summary>
        public int PrintOverlappingRange
        {
            set
            {
                if (this._userSettings.PrintOverlappingRange != value)
                {
                    int oldValue = this._userSettings.PrintOverlappingRange;

                    this.Raise_BeforeSettingChanged(SettingType.PrintOverlappingRange, oldValue, value);

                    this._userSettings.PrintOverlappingRange = value;

                    this.Raise_SettingChanged(SettingType.PrintOverlappingRange, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.PrintOverlappingRange;
            }
        }

        /// <summary>
        /// A guarded boolean with the usual before, store, after sequence.
        /// </summary>
        public bool AdjustPrint
        {
            set
            {
                if (this._userSettings.AdjustPrint != value)
                {
                    bool oldValue = this._userSettings.AdjustPrint;

                    this.Raise_BeforeSettingChanged(SettingType.AdjustPrint, oldValue, value);

                    this._userSettings.AdjustPrint = value;

                    this.Raise_SettingChanged(SettingType.AdjustPrint, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.AdjustPrint;
            }
        }

        /// <summary>
        /// Floats are compared with exact !=, so a value that differs only in its last bit raises
        /// events. NaN never equals itself, so assigning NaN raises both events on every call.
        /// </summary>
        public float InfoToolRadius
        {
            set
            {
                if (this._userSettings.InfoToolRadius != value)
                {
                    float oldValue = this._userSettings.InfoToolRadius;

                    this.Raise_BeforeSettingChanged(SettingType.InfoToolRadius, oldValue, value);

                    this._userSettings.InfoToolRadius = value;

                    this.Raise_SettingChanged(SettingType.InfoToolRadius, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.InfoToolRadius;
            }
        }


        /// <summary>
        /// The same guarded float sequence; only the local variable's spelling differs.
        /// </summary>
        public float InfoToolBufferWidth
        {

            set
            {
                if (this._userSettings.InfoToolBufferWidth != value)
                {
                    float oldvalue = this._userSettings.InfoToolBufferWidth;

                    this.Raise_BeforeSettingChanged(SettingType.InfoToolBufferWidth, oldvalue, value);

                    this._userSettings.InfoToolBufferWidth = value;

                    this.Raise_SettingChanged(SettingType.InfoToolBufferWidth, oldvalue, value);
                }
            }

            get
            {
                return this._userSettings.InfoToolBufferWidth;
            }
        }

        /// <summary>
        /// A guarded float, with the same exact-comparison behaviour as InfoToolRadius.
        /// </summary>
        public float InfoToolDriveDistance
        {
            set
            {
                if (this._userSettings.InfoToolDriveDistance != value)
                {
                    float oldValue = this._userSettings.InfoToolDriveDistance;

                    this.Raise_BeforeSettingChanged(SettingType.InfoToolDriveDistance, oldValue, value);

                    this._userSettings.InfoToolDriveDistance = value;

                    this.Raise_SettingChanged(SettingType.InfoToolDriveDistance, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.InfoToolDriveDistance;
            }
        }

        /// <summary>
        /// A guarded float, with the same exact-comparison behaviour as InfoToolRadius.
        /// </summary>
        public float InfoToolDriveTime
        {
            set
            {
                if (this._userSettings.InfoToolDriveTime != value)
                {
                    float oldValue = this._userSettings.InfoToolDriveTime;

                    this.Raise_BeforeSettingChanged(SettingType.InfoToolDriveTime, oldValue, value);

                    this._userSettings.InfoToolDriveTime = value;

                    this.Raise_SettingChanged(SettingType.InfoToolDriveTime, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.InfoToolDriveTime;
            }
        }


        /// <summary>
        /// A guarded boolean; events fire only on an actual change.
        /// </summary>
        public bool ActivateMapOnLoad
        {
            set
            {
                if (this._userSettings.ActivateMapOnLoad != value)
                {
                    bool oldValue = this._userSettings.ActivateMapOnLoad;

                    this.Raise_BeforeSettingChanged(SettingType.ActivateMapOnLoad, oldValue, value);

                    this._userSettings.ActivateMapOnLoad = value;

                    this.Raise_SettingChanged(SettingType.ActivateMapOnLoad, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.ActivateMapOnLoad;
            }
        }

        /// <summary>
        /// An enum comparison; an equal mode raises nothing.
        /// </summary>
        public QuickInfoMode QuickInfoMode
        {
            set
            {
                if (this._userSettings.QuickInfoMode != value)
                {
                    QuickInfoMode oldValue = this._userSettings.QuickInfoMode;

                    this.Raise_BeforeSettingChanged(SettingType.QuickInfoMode, oldValue, value);

                    this._userSettings.QuickInfoMode = value;

                    this.Raise_SettingChanged(SettingType.QuickInfoMode, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.QuickInfoMode;
            }
        }

        /// <summary>
        /// A guarded boolean with the usual event pair.
        /// </summary>
        public bool ShowQuickInfo
        {
            set
            {
                if (this._userSettings.ShowQuickInfo != value)
                {
                    bool oldValue = this._userSettings.ShowQuickInfo;

                    this.Raise_BeforeSettingChanged(SettingType.ShowQuickInfo, oldValue, value);

                    this._userSettings.ShowQuickInfo = value;

                    this.Raise_SettingChanged(SettingType.ShowQuickInfo, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.ShowQuickInfo;
            }
        }

        /// <summary>
        /// Despite the Obsolete mark, it still stores the value and raises events. CopyWithCheck's
        /// reflection sees it, but because Copy does not carry it, both temporary copies keep the
        /// default and it is never copied.
        /// </summary>
        [Obsolete("This property is no longer used")]
        public InfoBrowserDisplayMode InfoBrowserDisplayMode
        {
            set
            {
                if (this._userSettings.InfoBrowserDisplayMode != value)
                {
                    InfoBrowserDisplayMode oldValue = this._userSettings.InfoBrowserDisplayMode;

                    this.Raise_BeforeSettingChanged(SettingType.InfoBrowserDisplayMode, oldValue, value);

                    this._userSettings.InfoBrowserDisplayMode = value;

                    this.Raise_SettingChanged(SettingType.InfoBrowserDisplayMode, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.InfoBrowserDisplayMode;
            }
        }

        /// <summary>
        /// Same situation as InfoBrowserDisplayMode: still active and event-raising, and skipped in
        /// effect by CopyWithCheck because Copy leaves it out.
        /// </summary>
        [Obsolete("This option is no longer used")]
        public bool AutoSortMapLayers
        {


            set
            {
                if (this._userSettings.AutoSortMapLayers != value)
                {
                    bool oldValue = this._userSettings.AutoSortMapLayers;

                    this.Raise_BeforeSettingChanged(SettingType.AutoSortMapLayers, oldValue, value);

                    this._userSettings.AutoSortMapLayers = value;

                    this.Raise_SettingChanged(SettingType.AutoSortMapLayers, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.AutoSortMapLayers;
            }
        }

        /// <summary>
        /// A guarded boolean; events fire only on an actual change.
        /// </summary>
        public bool CreateGroupForNewMapLayers
        {


            set
            {
                if (this._userSettings.CreateGroupForNewMapLayers != value)
                {
                    bool oldValue = this._userSettings.CreateGroupForNewMapLayers;

                    this.Raise_BeforeSettingChanged(SettingType.CreateGroupForNewMapLayers, oldValue, value);

                    this._userSettings.CreateGroupForNewMapLayers = value;

                    this.Raise_SettingChanged(SettingType.CreateGroupForNewMapLayers, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.CreateGroupForNewMapLayers;
            }
        }

        /// <summary>
        /// An enum comparison, so selecting the current unit raises nothing.
        /// </summary>
        public GeoLengthUnit DistanceDisplayUnits
        {

            set
            {
                if (this._userSettings.DistanceDisplayUnits != value)
                {
                    GeoLengthUnit oldValue = this._userSettings.DistanceDisplayUnits;

                    this.Raise_BeforeSettingChanged(SettingType.DistanceDisplayUnits, oldValue, value);

                    this._userSettings.DistanceDisplayUnits = value;

                    this.Raise_SettingChanged(SettingType.DistanceDisplayUnits, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.DistanceDisplayUnits;
            }
        }

        /// <summary>
        /// Any int is accepted. Nothing in this class trims RecentProjects when the maximum
        /// changes.
        /// </summary>
        public int MaxNoRecentProjects
        {
            set
            {
                if (this._userSettings.MaxNoRecentProjects != value)
                {
                    int oldValue = this._userSettings.MaxNoRecentProjects;

                    this.Raise_BeforeSettingChanged(SettingType.MaxNoRecentProjects, oldValue, value);

                    this._userSettings.MaxNoRecentProjects = value;

                    this.Raise_SettingChanged(SettingType.MaxNoRecentProjects, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.MaxNoRecentProjects;
            }
        }

        /// <summary>
        /// Read-only. Entries are added through AddToRecentProjects, which raises no change event.
        /// </summary>
        public System.Collections.ArrayList RecentProjects
        {
            get
            {
                return this._userSettings.RecentProjects;
            }
        }

        /// <summary>
        /// Read-only. Entries are added through AddToRecentDataFiles, which also raises no change
        /// event.
        /// </summary>
        public System.Collections.ArrayList RecentDataFiles
        {
            get
            {
                return this._userSettings.RecentDataFiles;
            }
        }

        /// <summary>
        /// Size is a struct, so Equals compares width and height. Assigning 800x600 over 800x600
        /// raises nothing, while 800x601 raises both events.
        /// </summary>
        public Size DefaultLayoutSize
        {
            set
            {
                if (!this._userSettings.DefaultLayoutSize.Equals(value))
                {
                    Size oldValue = this._userSettings.DefaultLayoutSize;

                    this.Raise_BeforeSettingChanged(SettingType.DefaultLayoutSize, oldValue, value);

                    this._userSettings.DefaultLayoutSize = value;

                    this.Raise_SettingChanged(SettingType.DefaultLayoutSize, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.DefaultLayoutSize;
            }
        }

        /// <summary>
        /// A guarded boolean; events fire only when the flag flips.
        /// </summary>
        public bool IsDefaultLayoutSizeDynamic
        {

            set
            {
                if (this._userSettings.IsDefaultLayoutSizeDynamic != value)
                {
                    bool oldValue = this._userSettings.IsDefaultLayoutSizeDynamic;

                    this.Raise_BeforeSettingChanged(SettingType.IsDefaultLayoutSizeDynamic, oldValue, value);

                    this._userSettings.IsDefaultLayoutSizeDynamic = value;

                    this.Raise_SettingChanged(SettingType.IsDefaultLayoutSizeDynamic, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.IsDefaultLayoutSizeDynamic;
            }
        }

        /// <summary>
        /// An enum comparison with the usual before, store, after sequence.
        /// </summary>
        public ApplicationStartAction ApplicationStartAction
        {

            set
            {
                if (this._userSettings.ApplicationStartAction != value)
                {
                    ApplicationStartAction oldValue = this._userSettings.ApplicationStartAction;

                    this.Raise_BeforeSettingChanged(SettingType.ApplicationStartAction, oldValue, value);

                    this._userSettings.ApplicationStartAction = value;

                    this.Raise_SettingChanged(SettingType.ApplicationStartAction, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.ApplicationStartAction;
            }
        }

        /// <summary>
        /// An enum comparison with the usual event pair.
        /// </summary>
        public NewProjectAction NewProjectAction
        {

            set
            {
                if (this._userSettings.NewProjectAction != value)
                {
                    NewProjectAction oldValue = this._userSettings.NewProjectAction;

                    this.Raise_BeforeSettingChanged(SettingType.NewProjectAction, oldValue, value);

                    this._userSettings.NewProjectAction = value;

                    this.Raise_SettingChanged(SettingType.NewProjectAction, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.NewProjectAction;
            }
        }

        /// <summary>
        /// String != compares by value and accepts null. Unlike the path setters, this one can
        /// store null, and clearing to null raises events.
        /// </summary>
        public string ApplicationStartProject
        {
            set
            {
                if (this._userSettings.ApplicationStartProject != value)
                {
                    string oldValue = this._userSettings.ApplicationStartProject;

                    this.Raise_BeforeSettingChanged(SettingType.ApplicationStartProject, oldValue, value);

                    this._userSettings.ApplicationStartProject = value;

                    this.Raise_SettingChanged(SettingType.ApplicationStartProject, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.ApplicationStartProject;
            }
        }

        /// <summary>
        /// A guarded boolean; events fire only on an actual change.
        /// </summary>
        public bool ShowWarningBeforeDeleteLayerObjects
        {
            set
            {
                if (this._userSettings.ShowWarningBeforeDeleteLayerObjects != value)
                {
                    bool oldValue = this._userSettings.ShowWarningBeforeDeleteLayerObjects;

                    this.Raise_BeforeSettingChanged(SettingType.ShowWarningBeforeDeleteLayerObjects, oldValue, value);

                    this._userSettings.ShowWarningBeforeDeleteLayerObjects = value;

                    this.Raise_SettingChanged(SettingType.ShowWarningBeforeDeleteLayerObjects, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.ShowWarningBeforeDeleteLayerObjects;
            }
        }

        /// <summary>
        /// An unguarded setter: both events fire on every assignment, even when the minutes stay
        /// the same. Copy therefore raises AutoSaveMinutes on its target every time it runs.
        /// </summary>
        public int AutoSaveMinutes
        {

            set
            {
                int oldValue = this._userSettings.AutoSaveMinutes;

                this.Raise_BeforeSettingChanged(SettingType.AutoSaveMinutes, oldValue, value);

                this._userSettings.AutoSaveMinutes = value;

                this.Raise_SettingChanged(SettingType.AutoSaveMinutes, oldValue, value);
            }

            get
            {
                return this._userSettings.AutoSaveMinutes;
            }
        }

        /// <summary>
        /// Also unguarded, so assigning the current flag still raises both events.
        /// </summary>
        public bool AutoSave
        {
            set
            {
                bool oldValue = this._userSettings.AutoSave;

                this.Raise_BeforeSettingChanged(SettingType.AutoSave, oldValue, value);

                this._userSettings.AutoSave = value;

                this.Raise_SettingChanged(SettingType.AutoSave, oldValue, value);
            }

            get
            {
                return this._userSettings.AutoSave;
            }
        }

        /// <summary>
        /// Unguarded and not checked for null. Any string, including null or an unknown culture
        /// name, is stored and announced.
        /// </summary>
        public string Culture
        {
            set
            {
                string oldValue = this._userSettings.Culture;

                this.Raise_BeforeSettingChanged(SettingType.Culture, oldValue, value);

                this._userSettings.Culture = value;

                this.Raise_SettingChanged(SettingType.Culture, oldValue, value);
            }

            get
            {
                return this._userSettings.Culture;
            }
        }


        /// <summary>
        /// Gets or sets if the folder last used is kept as the default folder (project).
        /// </summary>
        public bool LRUProject
        {
            // Unguarded: every assignment raises both events, whatever the old value.
            set
            {
                bool oldValue = this._userSettings.LRUProject;

                this.Raise_BeforeSettingChanged(SettingType.LRUProject, oldValue, value);

                this._userSettings.LRUProject = value;

                this.Raise_SettingChanged(SettingType.LRUProject, oldValue, value);
            }

            get
            {
                return this._userSettings.LRUProject;
            }
        }

        /// <summary>
        /// Gets or sets if the folder last used is kept as the default folder (import).
        /// </summary>
        public bool LRUImport
        {
            // Unguarded, like LRUProject.
            set
            {
                bool oldValue = this._userSettings.LRUImport;

                this.Raise_BeforeSettingChanged(SettingType.LRUImport, oldValue, value);

                this._userSettings.LRUImport = value;

                this.Raise_SettingChanged(SettingType.LRUImport, oldValue, value);
            }

            get
            {
                return this._userSettings.LRUImport;
            }
        }

        /// <summary>
        /// Gets or sets if the folder last used is kept as the default folder (export).
        /// </summary>
        public bool LRUExport
        {
            // Unguarded, like LRUProject.
            set
            {
                bool oldValue = this._userSettings.LRUExport;

                this.Raise_BeforeSettingChanged(SettingType.LRUExport, oldValue, value);

                this._userSettings.LRUExport = value;

                this.Raise_SettingChanged(SettingType.LRUExport, oldValue, value);
            }

            get
            {
                return this._userSettings.LRUExport;
            }
        }

        public bool AdjustNavigation
        {


            // Unguarded: every assignment raises both events.
            set
            {
                bool oldValue = this._userSettings.AdjustNavigation;

                this.Raise_BeforeSettingChanged(SettingType.AdjustNavigation, oldValue, value);

                this._userSettings.AdjustNavigation = value;

                this.Raise_SettingChanged(SettingType.AdjustNavigation, oldValue, value);
            }

            get
            {
                return this._userSettings.AdjustNavigation;
            }
        }

        /// <summary>
        /// The public name differs from the event type it reports, ShiftObjectsUnderTable.
        /// Listeners must filter on that value. The setter is unguarded.
        /// </summary>
        public bool ShiftElementsUnderTable
        {
            set
            {
                bool oldValue = this._userSettings.ShiftElementsUnderTable;

                this.Raise_BeforeSettingChanged(SettingType.ShiftObjectsUnderTable, oldValue, value);

                this._userSettings.ShiftElementsUnderTable = value;

                this.Raise_SettingChanged(SettingType.ShiftObjectsUnderTable, oldValue, value);
            }

            get
            {
                return this._userSettings.ShiftElementsUnderTable;
            }
        }

        public bool SnapOnGrid
        {
            // Unguarded: every assignment raises both events.
            set
            {
                bool oldValue = this._userSettings.SnapOnGrid;

                this.Raise_BeforeSettingChanged(SettingType.SnapOnGrid, oldValue, value);

                this._userSettings.SnapOnGrid = value;

                this.Raise_SettingChanged(SettingType.SnapOnGrid, oldValue, value);
            }

            get
            {
                return this._userSettings.SnapOnGrid;
            }
        }

        public bool SnapOnLayoutElements
        {
            // Unguarded, like SnapOnGrid.
            set
            {
                bool oldValue = this._userSettings.SnapOnLayoutElements;

                this.Raise_BeforeSettingChanged(SettingType.SnapOnLayoutElements, oldValue, value);

                this._userSettings.SnapOnLayoutElements = value;

                this.Raise_SettingChanged(SettingType.SnapOnLayoutElements, oldValue, value);
            }

            get
            {
                return this._userSettings.SnapOnLayoutElements;
            }
        }

        public int LayoutSnapSize
        {
            // Unguarded, and no range is enforced, so zero or a negative size is stored as given.
            set
            {
                int oldValue = this._userSettings.LayoutSnapSize;

                this.Raise_BeforeSettingChanged(SettingType.LayoutSnapSize, oldValue, value);

                this._userSettings.LayoutSnapSize = value;

                this.Raise_SettingChanged(SettingType.LayoutSnapSize, oldValue, value);
            }

            get
            {
                return this._userSettings.LayoutSnapSize;
            }
        }

        public ExceptionBehaviour ExceptionBehaviour
        {
            // Unguarded: assigning the current behaviour still raises both events.
            set
            {
                ExceptionBehaviour oldValue = this._userSettings.ExceptionBehaviour;

                this.Raise_BeforeSettingChanged(SettingType.ExceptionBehaviour, oldValue, value);

                this._userSettings.ExceptionBehaviour = value;

                this.Raise_SettingChanged(SettingType.ExceptionBehaviour, oldValue, value);
            }

            get
            {
                return this._userSettings.ExceptionBehaviour;
            }
        }

        public string[] TerritoryLayerNames_de
        {
            // All four territory arrays report TerritoryNames, so a listener can tell which one
            // changed only by comparing the old and new values. The setter is unguarded.
            set
            {
                string[] oldValue = this._userSettings.TerritoryLayerNames_de;

                this.Raise_BeforeSettingChanged(SettingType.TerritoryNames, oldValue, value);

                this._userSettings.TerritoryLayerNames_de = value;

                this.Raise_SettingChanged(SettingType.TerritoryNames, oldValue, value);
            }

            get
            {
                return this._userSettings.TerritoryLayerNames_de;
            }
        }

        public string[] TerritoryLayerNames_en
        {
            // Unguarded, and it reports TerritoryNames like the German layer names.
            set
            {
                string[] oldValue = this._userSettings.TerritoryLayerNames_en;

                this.Raise_BeforeSettingChanged(SettingType.TerritoryNames, oldValue, value);

                this._userSettings.TerritoryLayerNames_en = value;

                this.Raise_SettingChanged(SettingType.TerritoryNames, oldValue, value);
            }

            get
            {
                return this._userSettings.TerritoryLayerNames_en;
            }
        }

        public string[] TerritoryObjectPattern_de
        {
            // Unguarded, and it reports TerritoryNames like the other territory arrays.
            set
            {
                string[] oldValue = this._userSettings.TerritoryObjectPattern_de;

                this.Raise_BeforeSettingChanged(SettingType.TerritoryNames, oldValue, value);

                this._userSettings.TerritoryObjectPattern_de = value;

                this.Raise_SettingChanged(SettingType.TerritoryNames, oldValue, value);
            }

            get
            {
                return this._userSettings.TerritoryObjectPattern_de;
            }
        }

        public string[] TerritoryObjectPattern_en
        {
            // Unguarded, and it reports TerritoryNames like the other territory arrays.
            set
            {
                string[] oldValue = this._userSettings.TerritoryObjectPattern_en;

                this.Raise_BeforeSettingChanged(SettingType.TerritoryNames, oldValue, value);

                this._userSettings.TerritoryObjectPattern_en = value;

                this.Raise_SettingChanged(SettingType.TerritoryNames, oldValue, value);
            }

            get
            {
                return this._userSettings.TerritoryObjectPattern_en;
            }
        }

        /// <summary>
        /// Copies the settings that Copy hands on and that differ into dest through dest's own
        /// properties, so dest raises its change events for exactly the settings that change. The
        /// other settings (those a copy made by Copy does not hold) keep what dest holds.
        /// </summary>
        public void CopyWithCheck(Settings dest)
        {
            // Copy onto fresh settings takes the copied settings only; the others stay at their defaults in both
            Settings before = new Settings(null);
            // The temporary instances have a null application, so filling them through Copy raises
            // no events.
            dest.Copy(before);
            // The second snapshot holds this instance's values for the same subset, so each side
            // passed through the same setters and defaults.
            Settings after = new Settings(null);
            this.Copy(after);
            // GetProperties has no guaranteed order, so the order in which dest raises its events
            // follows reflection and not Copy's order.
            foreach (System.Reflection.PropertyInfo pi in typeof(Settings).GetProperties())
            {
                // Skips read-only members such as Serial, RecentProjects and RegioApplication, any
                // write-only member, and indexers.
                if (!pi.CanRead || !pi.CanWrite || pi.GetIndexParameters().Length > 0)
                    continue;
                // The values come from the temporary copies, so only options that Copy carries can
                // differ. Everything else stays at the UserSettings defaults on both sides and is
                // skipped.
                object value = pi.GetValue(after, null);
                object old = pi.GetValue(before, null);
                // Arrays go through SameItems because Equals only matches the same array instance.
                // For example, {"a","b"} held in two different arrays counts as unchanged. If
                // ProjectPath is X here and Y in dest, dest is set to X and raises its events,
                // while an equal Culture is never touched, which avoids that setter's unguarded
                // events.
                if (!Equals(value, old) && !(value is Array && old is Array && SameItems((Array)value, (Array)old)))
                    pi.SetValue(dest, pi.GetValue(this, null), null);
            }
        }

        /// <summary>
        /// Compares two arrays element by element with object.Equals. Different lengths give false,
        /// two empty arrays give true, and null elements match each other.
        /// </summary>
        private static bool SameItems(Array a, Array b)
        {
            if (a.Length != b.Length)
                return false;
            // Stops at the first pair that differs, so {1,2,3} against {1,9,3} returns false at
            // index 1.
            for (int i = 0; i < a.Length; i++)
                if (!Equals(a.GetValue(i), b.GetValue(i)))
                    return false;
            return true;
        }

        /// <summary>
        /// Unguarded: every assignment raises both events.
        /// </summary>
        public bool FullScreenMapping
        {



            set
            {
                bool oldValue = this._userSettings.FullScreenMapping;

                this.Raise_BeforeSettingChanged(SettingType.FullScreenMapping, oldValue, value);

                this._userSettings.FullScreenMapping = value;

                this.Raise_SettingChanged(SettingType.FullScreenMapping, oldValue, value);
            }

            get
            {
                return this._userSettings.FullScreenMapping;
            }
        }

        public bool RestoreWorkspace
        {
            // Unguarded, like FullScreenMapping.
            set
            {
                bool oldValue = this._userSettings.RestoreWorkspace;

                this.Raise_BeforeSettingChanged(SettingType.RestoreWorkspace, oldValue, value);

                this._userSettings.RestoreWorkspace = value;

                this.Raise_SettingChanged(SettingType.RestoreWorkspace, oldValue, value);
            }

            get
            {
                return this._userSettings.RestoreWorkspace;
            }
        }

        /// <summary>
        /// Stores without raising any event, so listeners never learn of a change. Copy does not
        /// carry it, so Copy and CopyWithCheck leave dest's value alone.
        /// </summary>
        public bool UseAttributeSizingMode
        {

            set
            {
                this._userSettings.UseAttributeSizingMode = value;
            }

            get
            {
                return this._userSettings.UseAttributeSizingMode;
            }
        }

        /// <summary>
        /// Stores without events. Copy does carry it, so CopyWithCheck compares it item by item and
        /// may set it on dest without anyone being notified.
        /// </summary>
        public float[] DefaultMapScales
        {
            set
            {
                this._userSettings.DefaultMapScales = value;
            }

            get
            {
                return this._userSettings.DefaultMapScales;
            }
        }

        public int DefNoOfColorCombinationColors
        {
            // A guarded int; any value is accepted, and events fire only on an actual change.
            set
            {
                if (this._userSettings.DefNoOfColorCombinationColors != value)
                {
                    int oldValue = this._userSettings.DefNoOfColorCombinationColors;

                    this.Raise_BeforeSettingChanged(SettingType.DefNoOfColorCombinationColors, oldValue, value);

                    this._userSettings.DefNoOfColorCombinationColors = value;

                    this.Raise_SettingChanged(SettingType.DefNoOfColorCombinationColors, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.DefNoOfColorCombinationColors;
            }
        }

        public int LimitOfCategories
        {

            // A guarded int with no range check.
            set
            {
                if (this._userSettings.LimitOfCategories != value)
                {
                    int oldValue = this._userSettings.LimitOfCategories;

                    this.Raise_BeforeSettingChanged(SettingType.LimitOfCategories, oldValue, value);

                    this._userSettings.LimitOfCategories = value;

                    this.Raise_SettingChanged(SettingType.LimitOfCategories, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.LimitOfCategories;
            }
        }

        public int LimitOfCategories_3DSymbols
        {
            // A guarded int with no range check, separate from LimitOfCategories.
            set
            {
                if (this._userSettings.LimitOfCategories_3DSymbols != value)
                {
                    int oldValue = this._userSettings.LimitOfCategories_3DSymbols;

                    this.Raise_BeforeSettingChanged(SettingType.LimitOfCategories_3DSymbols, oldValue, value);

                    this._userSettings.LimitOfCategories_3DSymbols = value;

                    this.Raise_SettingChanged(SettingType.LimitOfCategories_3DSymbols, oldValue, value);
                }
            }

            get
            {
                return this._userSettings.LimitOfCategories_3DSymbols;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Writes through dest's setters so that dest raises its own events. Guarded setters stay
        /// quiet for equal values, while unguarded ones such as AutoSave, Culture, the LRU flags
        /// and the snapping options raise on every call. Report and routing settings,
        /// UseAttributeSizingMode, the obsolete options and read-only values are not carried.
        /// </summary>
        public void Copy(Settings dest)
        {
            // The order of these assignments is the order in which dest's listeners see the
            // events.
            dest.TemplatePath = this.TemplatePath;
            dest.BackgroundMapsPath = this.BackgroundMapsPath;
            // If this instance's path is null, dest's setter ignores it and dest keeps its own
            // path.
            dest.ProjectPath = this.ProjectPath;
            dest.ExportPath = this.ExportPath;
            dest.ImportPath = this.ImportPath;
            dest.CoordinateDisplayStyle = this.CoordinateDisplayStyle;
            dest.PrintOverlappingRange = this.PrintOverlappingRange;
            dest.AdjustPrint = this.AdjustPrint;
            dest.InfoToolRadius = this.InfoToolRadius;
            dest.InfoToolBufferWidth = this.InfoToolBufferWidth;
            dest.ActivateMapOnLoad = this.ActivateMapOnLoad;
            dest.QuickInfoMode = this.QuickInfoMode;
            dest.ShowQuickInfo = this.ShowQuickInfo;
            dest.CreateGroupForNewMapLayers = this.CreateGroupForNewMapLayers;
            dest.DistanceDisplayUnits = this.DistanceDisplayUnits;
            dest.MaxNoRecentProjects = this.MaxNoRecentProjects;
            dest.DefaultLayoutSize = this.DefaultLayoutSize;
            dest.IsDefaultLayoutSizeDynamic = this.IsDefaultLayoutSizeDynamic;
            dest.ApplicationStartAction = this.ApplicationStartAction;
            dest.NewProjectAction = this.NewProjectAction;
            // This setter accepts null, so a null start project here clears dest's value.
            dest.ApplicationStartProject = this.ApplicationStartProject;


            dest.DefaultBackgroundProjects = this.DefaultBackgroundProjects;

            dest.ShowWarningBeforeDeleteLayerObjects = this.ShowWarningBeforeDeleteLayerObjects;

            dest.UseDefaultTemplates = this.UseDefaultTemplates;
            dest.PortraitLayoutTemplate = this.PortraitLayoutTemplate;
            dest.LandscapeLayoutTemplate = this.LandscapeLayoutTemplate;

            // AutoSave is assigned before AutoSaveMinutes, so AutoSave listeners still see dest's
            // old minutes.
            dest.AutoSave = this.AutoSave;
            dest.AutoSaveMinutes = this.AutoSaveMinutes;

            dest.Culture = this.Culture;
            // InfoToolBufferWidth and InfoToolRadius were already assigned above. These guarded
            // setters raise nothing the second time because dest already holds the values.
            dest.InfoToolBufferWidth = this.InfoToolBufferWidth;
            dest.InfoToolDriveDistance = this.InfoToolDriveDistance;
            dest.InfoToolDriveTime = this.InfoToolDriveTime;
            dest.InfoToolRadius = this.InfoToolRadius;

            dest.AdjustNavigation = this.AdjustNavigation;
            dest.LRUProject = this.LRUProject;
            dest.LRUImport = this.LRUImport;
            dest.LRUExport = this.LRUExport;
            dest.ShiftElementsUnderTable = this.ShiftElementsUnderTable;
            dest.FullScreenMapping = this.FullScreenMapping;
            dest.RestoreWorkspace = this.RestoreWorkspace;
            dest.DrawCacheStrategy = this.DrawCacheStrategy;

            // This setter raises no events, so the scales reach dest silently.
            dest.DefaultMapScales = this.DefaultMapScales;

            dest.DefNoOfColorCombinationColors = this.DefNoOfColorCombinationColors;

            // The layout snapping and the territory names, which the options page shows as well.
            dest.LayoutSnapSize = this.LayoutSnapSize;
            dest.SnapOnGrid = this.SnapOnGrid;
            dest.SnapOnLayoutElements = this.SnapOnLayoutElements;
            dest.TerritoryLayerNames_de = this.TerritoryLayerNames_de;
            dest.TerritoryLayerNames_en = this.TerritoryLayerNames_en;
            dest.TerritoryObjectPattern_de = this.TerritoryObjectPattern_de;
            dest.TerritoryObjectPattern_en = this.TerritoryObjectPattern_en;
        }



        /// <summary>
        /// Only delegates to UserSettings; no change event is raised for the recent-project list.
        /// </summary>
        internal void AddToRecentProjects(string filename)
        {
            this._userSettings.AddToRecentProjects(filename);
        }

        /// <summary>
        /// Only delegates to UserSettings; no change event is raised for the recent data files.
        /// </summary>
        internal void AddToRecentDataFiles(string filename)
        {
            this._userSettings.AddToRecentDataFiles(filename);
        }

        #endregion


        #region Load/Save Methods

        /// <summary>
        /// Load and Save here return only Ok or UserSettingsFailed; CommonSettingsFailed is never
        /// produced by them.
        /// </summary>
        internal enum LoadSaveResult
        {
            Ok,
            UserSettingsFailed,
            CommonSettingsFailed
        }



        /// <summary>
        /// Reads through UserSettings and reports a failure both as a log line and as
        /// UserSettingsFailed. No change events are raised for the values it loads.
        /// </summary>
        internal LoadSaveResult Load()
        {
            // A false result from UserSettings is the only failure signal checked here; an
            // exception from it is not caught in this method.
            bool rc = this._userSettings.Load();

            if (!rc)
            {
                AppLog.WriteLine("Loading User Settings from file failed " );
                return LoadSaveResult.UserSettingsFailed;
            }
            else
            {
                return LoadSaveResult.Ok;
            }

        }

        /// <summary>
        /// Writes through UserSettings. A false result is logged and returned as
        /// UserSettingsFailed.
        /// </summary>
        internal LoadSaveResult Save()
        {
            bool rc = this._userSettings.Save();

            if (!rc)
            {
                AppLog.WriteLine("Writing User Settings to file failed");
                return LoadSaveResult.UserSettingsFailed;
            }
            else
            {
                return LoadSaveResult.Ok;
            }

        }
        #endregion




        #region "raise_Setting_Changed Event"

        /// <summary>
        /// The after notification. It forwards the type, old value and new value unchanged to the
        /// application, or does nothing when the application is null.
        /// </summary>
        internal void Raise_SettingChanged(SettingType st, object OldValue, object NewValue)
        {
            if (_RegioApplication != null)
            {
                _RegioApplication.Raise_SettingChanged(st, OldValue, NewValue);
            }

        }


        /// <summary>
        /// The before notification, raised while the old value is still stored. It does nothing
        /// when the application is null, as in CopyWithCheck's temporary copies.
        /// </summary>
        internal void Raise_BeforeSettingChanged(SettingType st, object OldValue, object NewValue)
        {
            if (_RegioApplication != null)
            {
                _RegioApplication.Raise_BeforeSettingChanged(st, OldValue, NewValue);
            }

        }


        #endregion





    }
}
