/*
 * Holds the per-user application preferences in memory and moves them to and from an XML file made
 * of flat Setting elements, each carrying a key and a value attribute. The constructor sets
 * built-in defaults and also sets the static report and routing file names. Load() reads report
 * and routing settings, then compares the Version entries of the user file and the default file to
 * decide whether to read only the user file or the default file first with the user file on top.
 * Load(string) walks one file and overwrites only the fields whose keys it meets, so absent keys
 * keep their earlier values. Save() writes the settings back under the same keys, joining lists
 * with '?', '|' or ';', the same characters the loader splits on, so both sides must change
 * together.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Collections;
using SymeLor.GeoMarketing.Shared;
using System.IO;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// One instance carries all preferences. Most setters store the value directly; the exceptions
    /// normalize paths, trim the recent-file lists, or copy the incoming array, and two getters
    /// replace non-positive limits on read.
    /// </summary>
    internal class UserSettings
    {
        /// <summary>
        /// Written by Save as the Version setting. Load() compares the versions read from the
        /// files, while Load(string) skips the Version key. A default file whose Version is higher
        /// than the user file's causes the default file to be loaded first, with the user file
        /// merged on top.
        /// </summary>
        private int _Version = 3;

        private string _TemplatePath;
        private string _BackgroundMapsPath;
        private string _ProjectPath;
        private string _ExportPath;
        private string _ImportPath;
        private CoordinateDisplayStyle _CoordinateDisplayStyle;
        private Size _DefaultLayoutSize;
        private bool _IsDefaultLayoutSizeDynamic;
        private int _MaxNoRecentProjects;
        private int _MaxNoRecentDataFiles;
        /// <summary>
        /// Most-recently-used lists with the newest entry at index 0. The add methods remove the
        /// entry at the MaxNo index once an insert pushes the count past it, and the MaxNo setters
        /// cut the list from the end.
        /// </summary>
        private ArrayList _RecentProjects;
        private ArrayList _RecentDataFiles;
        private int _PrintOverlappingRange;
        private bool _AdjustPrint;
        /// <summary>
        /// Stored under the file key InfoToolPerimeter but exposed through the InfoToolRadius
        /// property.
        /// </summary>
        private float _InfoToolPerimeter;
        private float _InfoToolBufferWidth;
        private float _InfoToolDriveTime;
        private float _InfoToolDriveDistance;
        private bool _ActivateMapOnLoad;
        private QuickInfoMode _QuickInfoMode;
        private bool _ShowQuickInfo;
        private InfoBrowserDisplayMode _InfoBrowserDisplayMode;
        private bool _AutoSortMapLayers;
        private bool _CreateGroupForNewMapLayers;
        private GeoLengthUnit _DistanceDisplayUnits;
        private ApplicationStartAction _ApplicationStartAction;
        private string _ApplicationStartProject;
        private NewProjectAction _NewProjectAction;

        /// <summary>
        /// Saved as one value joined with '?' and split on '?' again when loaded.
        /// </summary>
        private string[] _DefaultBackgroundProjects;
        private bool _ShowWarningBeforeDeleteLayerObjects;
        private string _LandscapeLayoutTemplate;
        private string _PortraitLayoutTemplate;
        private bool _UseDefaultTemplates;

        private int _AutoSaveMinutes;
        private bool _AutoSave;

        private bool _AdjustNavigation;
        private bool _LRUProject;
        private bool _LRUImport;
        private bool _LRUExport;

        private bool _ShiftElementsUnderTable;
        private bool _SnapOnGrid;
        private bool _SnapOnLayoutElements;
        private int _LayoutSnapSize;
        private ExceptionBehaviour _ExceptionBehaviour;
        /// <summary>
        /// Per-language territory names and patterns, saved joined with '|' and read back through
        /// SplitList.
        /// </summary>
        private string[] _TerritoryLayerNames_de;
        private string[] _TerritoryLayerNames_en;
        private string[] _TerritoryObjectPattern_de;
        private string[] _TerritoryObjectPattern_en;

        private bool _FullScreenMapping;

        private bool _RestoreWorkspace;

        private DrawCacheStrategy _DrawCacheStrategy;

        /// <summary>
        /// These are static, yet each constructor call assigns them, so the most recently created
        /// instance decides these file names for all code that reads them.
        /// </summary>
        internal static string ReportSettingsFile;
        internal static string DefaultReportSettingsFile;
        internal static string RoutingSettingsFile;

        private string _Culture;

        private ReportSettings _reportSettings;
        private RoutingSettings _routingSettings;

        private bool _useAttributeSizingMode;

        /// <summary>
        /// Starts as an empty array, not null, so Save can read its Length without a check; the
        /// setter keeps it non-null by ignoring null.
        /// </summary>
        private float[] _defaultMapScales = new float[0];

        /// <summary>
        /// Rebuilt from the SpeedProfile entries each time Load(string) reads a whole file. Only a
        /// getter is exposed, so callers cannot swap the array.
        /// </summary>
        private SpeedProfile[] _CustomSpeedProfiles = new SpeedProfile[0];

        /// <summary>
        /// Readable from outside but never settable through a property; only a Serial entry in a
        /// loaded file changes it, and Save writes it back.
        /// </summary>
        private string _Serial = "XXXXX-XXXXX-XXXXX";

        /// <summary>
        /// Raw SpeedProfile strings exactly as read, kept so Save can write them back unchanged;
        /// the parsed objects live in _CustomSpeedProfiles.
        /// </summary>
        private List<string> _SpeedProfiles = new List<string>();

        private int _defNoOfColorCombinationColors = 5;

        /// <summary>
        /// Stored limits. A stored value of zero or less is reported by the properties as 1000000,
        /// while Save writes the stored value itself.
        /// </summary>
        private int _limitOfCategories = 500;
        private int _limitOfCategories_3DSymbols = 50;

        /// <summary>
        /// Sets the defaults that stay in effect for every key a loaded file does not contain.
        /// Load() relies on this when it reads only the user file and that file lacks newer keys.
        /// </summary>
        public UserSettings()
        {
            _TemplatePath = ApiTools.GetDefaultTemplateDirectory();
            _BackgroundMapsPath = ApiTools.GetDefaultBackgroundMapsDirectory();
            _ProjectPath = ApiTools.GetDefaultDocumentDirectory();
            _ExportPath = ApiTools.GetDefaultExportDirectory();
            _ImportPath = ApiTools.GetDefaultImportDirectory();
            _DrawCacheStrategy = DrawCacheStrategy.OnlyWithBackground;

            _LandscapeLayoutTemplate = "";
            _PortraitLayoutTemplate = "";
            _UseDefaultTemplates = false;

            _CoordinateDisplayStyle = CoordinateDisplayStyle.DMSFMS;

            // Load can replace width and height one at a time through the DefaultLayoutWidth and
            // DefaultLayoutHeight keys.
            _DefaultLayoutSize = new Size(21000, 29700);
            _IsDefaultLayoutSizeDynamic = true;

            _MaxNoRecentProjects = 4;
            _MaxNoRecentDataFiles = 4;
            // The arguments are only initial capacities; both lists start empty.
            _RecentProjects = new ArrayList(_MaxNoRecentProjects);
            _RecentDataFiles = new ArrayList(_MaxNoRecentDataFiles);

            _PrintOverlappingRange = 5;

            _AdjustPrint = true;

            _InfoToolPerimeter = 10f;
            _InfoToolBufferWidth = 10f;
            _InfoToolDriveTime = 10f;
            _InfoToolDriveDistance = 10f;

            _ActivateMapOnLoad = true;
            _QuickInfoMode = QuickInfoMode.ShowForSelectedLayers;
            _ShowQuickInfo = true;
            _InfoBrowserDisplayMode = InfoBrowserDisplayMode.SelectedLayers;

            _AutoSortMapLayers = true;
            _CreateGroupForNewMapLayers = true;

            _DistanceDisplayUnits = GeoLengthUnit.Kilometer;

            _ApplicationStartAction = ApplicationStartAction.CreateUnsavedProject;
            _NewProjectAction = NewProjectAction.DefaultMap;
            _ApplicationStartProject = "";

            _DefaultBackgroundProjects = new string[0];

            _ShowWarningBeforeDeleteLayerObjects = true;

            _AutoSaveMinutes = 5;
            _AutoSave = true;

            _AdjustNavigation = true;

            _ShiftElementsUnderTable = true;

            _SnapOnGrid = false;
            _SnapOnLayoutElements = false;
            _LayoutSnapSize = 500;
            _ExceptionBehaviour = ExceptionBehaviour.ShowDialog;
            _TerritoryLayerNames_de = new string[0];
            _TerritoryLayerNames_en = new string[0];
            _TerritoryObjectPattern_de = new string[0];
            _TerritoryObjectPattern_en = new string[0];

            _FullScreenMapping = true;

            _RestoreWorkspace = true;

            _Culture = "DE";

            _useAttributeSizingMode = false;

            _Serial = "XXXXX-XXXXX-XXXXX";

            _defNoOfColorCombinationColors = 5;

            _limitOfCategories = 500;
            _limitOfCategories_3DSymbols = 50;

            // The user directory is joined to the file name by plain concatenation, while the
            // default report file adds a backslash to the executable's folder.
            ReportSettingsFile = RegioApplication.UserDirectory + "report.config";
            DefaultReportSettingsFile = Path.GetDirectoryName(Application.ExecutablePath) + "\\reportdef.config";
            RoutingSettingsFile = RegioApplication.UserDirectory + "routing.config";

            // Created after the static file names above have been assigned.
            _reportSettings = new ReportSettings();
            _routingSettings = new RoutingSettings();
        }

        public string Serial
        {
            get { return _Serial; }
        }

        public string Culture
        {
            get { return _Culture; }
            set { _Culture = value; }
        }

        public ReportSettings ReportSettings
        {
            get { return _reportSettings; }
            set { _reportSettings = value; }
        }

        public RoutingSettings RoutingSettings
        {
            get { return _routingSettings; }
            set { _routingSettings = value; }
        }

        /// <summary>
        /// Returns the stored array itself; it stays empty until a loaded file has SpeedProfile
        /// entries.
        /// </summary>
        public SpeedProfile[] CustomSpeedProfiles
        {
            get { return _CustomSpeedProfiles; }
        }

        public int AutoSaveMinutes
        {
            get { return _AutoSaveMinutes; }
            set { _AutoSaveMinutes = value; }
        }

        public bool AutoSave
        {
            get { return _AutoSave; }
            set { _AutoSave = value; }
        }

        public DrawCacheStrategy DrawCacheStrategy
        {
            get
            {
                return _DrawCacheStrategy;
            }
            set
            {
                _DrawCacheStrategy = value;
            }
        }

        public string TemplatePath
        {
            get
            {
                return _TemplatePath;
            }
            set
            {
                // The incoming value goes through Tools.FinalizePath before the comparison, so the
                // stored value is always the finalized form, and setting an equal path leaves the
                // field untouched. Load(string) writes _TemplatePath directly and skips this step.
                var path = Tools.FinalizePath(value);
                if (_TemplatePath != path)
                {
                    _TemplatePath = path;
                }

            }
        }

        public string BackgroundMapsPath
        {
            get
            {
                return _BackgroundMapsPath;
            }
            set
            {
                // Same normalize-then-compare step as TemplatePath.
                var path = Tools.FinalizePath(value);
                if (_BackgroundMapsPath != path)
                {
                    _BackgroundMapsPath = path;
                }
            }
        }

        public string ProjectPath
        {
            get
            {
                return _ProjectPath;
            }
            set
            {
                // Same normalize-then-compare step as TemplatePath.
                var path = Tools.FinalizePath(value);
                if (_ProjectPath != path)
                {
                    _ProjectPath = path;
                }
            }
        }

        public string ExportPath
        {
            get
            {
                return _ExportPath;
            }
            set
            {
                // Same normalize-then-compare step as TemplatePath.
                var path = Tools.FinalizePath(value);
                if (_ExportPath != path)
                {
                    _ExportPath = path;
                }
            }
        }

        public string ImportPath
        {
            get
            {
                return _ImportPath;
            }
            set
            {
                // Same normalize-then-compare step as TemplatePath.
                var path = Tools.FinalizePath(value);
                if (_ImportPath != path)
                {
                    _ImportPath = path;
                }
            }
        }

        public string LandscapeLayoutTemplate
        {
            get { return _LandscapeLayoutTemplate; }
            set { _LandscapeLayoutTemplate = value; }
        }

        public string PortraitLayoutTemplate
        {
            get { return _PortraitLayoutTemplate; }
            set { _PortraitLayoutTemplate = value; }
        }

        public bool UseDefaultTemplates
        {
            get { return _UseDefaultTemplates; }
            set { _UseDefaultTemplates = value; }
        }

        public CoordinateDisplayStyle CoordinateDisplayStyle
        {
            get
            {
                return _CoordinateDisplayStyle;
            }
            set
            {
                _CoordinateDisplayStyle = value;
            }
        }

        public int MaxNoRecentProjects
        {
            get
            {
                return _MaxNoRecentProjects;
            }
            set
            {
                // The field is set first and the list is then cut from the end, so the oldest
                // entries go. Example: with 4 recent projects and a new value of 2, RemoveRange(2,
                // 2) drops indexes 2 and 3. A negative value makes RemoveRange throw after the
                // field has already been assigned.
                _MaxNoRecentProjects = value;
                if (_MaxNoRecentProjects < _RecentProjects.Count)
                {
                    _RecentProjects.RemoveRange(_MaxNoRecentProjects, _RecentProjects.Count - _MaxNoRecentProjects);
                }
            }
        }

        public int MaxNoRecentDataFiles
        {
            get
            {
                return _MaxNoRecentDataFiles;
            }
            set
            {
                // Same trimming as MaxNoRecentProjects, applied to the data-file list.
                _MaxNoRecentDataFiles = value;
                if (_MaxNoRecentDataFiles < _RecentDataFiles.Count)
                {
                    _RecentDataFiles.RemoveRange(_MaxNoRecentDataFiles, _RecentDataFiles.Count - _MaxNoRecentDataFiles);
                }
            }
        }

        public int PrintOverlappingRange
        {
            get
            {
                return _PrintOverlappingRange;
            }
            set
            {
                _PrintOverlappingRange = value;
            }
        }

        public bool AdjustPrint
        {
            get
            {
                return _AdjustPrint;
            }
            set
            {
                _AdjustPrint = value;
            }
        }

        /// <summary>
        /// Reads and writes _InfoToolPerimeter; the key in the file remains InfoToolPerimeter.
        /// </summary>
        public float InfoToolRadius
        {
            get
            {
                return _InfoToolPerimeter;
            }
            set
            {
                _InfoToolPerimeter = value;
            }
        }

        public float InfoToolBufferWidth
        {
            get
            {
                return _InfoToolBufferWidth;
            }
            set
            {
                _InfoToolBufferWidth = value;
            }
        }

        public float InfoToolDriveTime
        {
            get
            {
                return _InfoToolDriveTime;
            }
            set
            {
                _InfoToolDriveTime = value;
            }
        }

        public float InfoToolDriveDistance
        {
            get
            {
                return _InfoToolDriveDistance;
            }
            set
            {
                _InfoToolDriveDistance = value;
            }
        }

        public bool ActivateMapOnLoad
        {
            get
            {
                return _ActivateMapOnLoad;
            }
            set
            {
                _ActivateMapOnLoad = value;
            }
        }

        public QuickInfoMode QuickInfoMode
        {
            get
            {
                return _QuickInfoMode;
            }
            set
            {
                _QuickInfoMode = value;
            }
        }

        public bool ShowQuickInfo
        {
            get
            {
                return _ShowQuickInfo;
            }
            set
            {
                _ShowQuickInfo = value;
            }
        }

        public InfoBrowserDisplayMode InfoBrowserDisplayMode
        {
            get
            {
                return _InfoBrowserDisplayMode;
            }
            set
            {
                _InfoBrowserDisplayMode = value;
            }
        }

        public bool AutoSortMapLayers
        {
            get
            {
                return _AutoSortMapLayers;
            }
            set
            {
                _AutoSortMapLayers = value;
            }
        }

        public bool CreateGroupForNewMapLayers
        {
            get
            {
                return _CreateGroupForNewMapLayers;
            }
            set
            {
                _CreateGroupForNewMapLayers = value;
            }
        }

        public GeoLengthUnit DistanceDisplayUnits
        {
            get
            {
                return _DistanceDisplayUnits;
            }
            set
            {
                _DistanceDisplayUnits = value;
            }
        }

        /// <summary>
        /// Size is a struct, so the getter returns a copy; changing Width on the returned value
        /// does not change the stored size. Load assigns the halves on the field itself, which is
        /// why the change sticks there.
        /// </summary>
        public Size DefaultLayoutSize
        {
            get
            {
                return _DefaultLayoutSize;
            }
            set
            {
                _DefaultLayoutSize = value;
            }
        }

        public bool IsDefaultLayoutSizeDynamic
        {
            get
            {
                return _IsDefaultLayoutSizeDynamic;
            }
            set
            {
                _IsDefaultLayoutSizeDynamic = value;
            }
        }

        public ApplicationStartAction ApplicationStartAction
        {
            get
            {
                return _ApplicationStartAction;
            }
            set
            {
                _ApplicationStartAction = value;
            }
        }

        public string ApplicationStartProject
        {
            get
            {
                return _ApplicationStartProject;
            }
            set
            {
                _ApplicationStartProject = value;
            }
        }

        public NewProjectAction NewProjectAction
        {
            get
            {
                return _NewProjectAction;
            }
            set
            {
                _NewProjectAction = value;
            }
        }

        /// <summary>
        /// The array is stored and returned as is, so changes made through a caller's reference
        /// show up here and in the next Save.
        /// </summary>
        public string[] DefaultBackgroundProjects
        {
            get
            {
                return _DefaultBackgroundProjects;
            }
            set
            {
                _DefaultBackgroundProjects = value;
            }
        }

        public bool ShowWarningBeforeDeleteLayerObjects
        {
            get
            {
                return _ShowWarningBeforeDeleteLayerObjects;
            }
            set
            {
                _ShowWarningBeforeDeleteLayerObjects = value;
            }
        }

        public bool AdjustNavigation
        {
            get
            {
                return _AdjustNavigation;
            }
            set
            {
                _AdjustNavigation = value;
            }
        }

        public bool SnapOnGrid
        {
            get
            {
                return _SnapOnGrid;
            }
            set
            {
                _SnapOnGrid = value;
            }
        }

        public bool SnapOnLayoutElements
        {
            get
            {
                return _SnapOnLayoutElements;
            }
            set
            {
                _SnapOnLayoutElements = value;
            }
        }

        public int LayoutSnapSize
        {
            get
            {
                return _LayoutSnapSize;
            }
            set
            {
                _LayoutSnapSize = value;
            }
        }

        public ExceptionBehaviour ExceptionBehaviour
        {
            get
            {
                return _ExceptionBehaviour;
            }
            set
            {
                _ExceptionBehaviour = value;
            }
        }

        public string[] TerritoryLayerNames_de
        {
            get
            {
                return _TerritoryLayerNames_de;
            }
            set
            {
                _TerritoryLayerNames_de = value;
            }
        }

        public string[] TerritoryLayerNames_en
        {
            get
            {
                return _TerritoryLayerNames_en;
            }
            set
            {
                _TerritoryLayerNames_en = value;
            }
        }

        public string[] TerritoryObjectPattern_de
        {
            get
            {
                return _TerritoryObjectPattern_de;
            }
            set
            {
                _TerritoryObjectPattern_de = value;
            }
        }

        public string[] TerritoryObjectPattern_en
        {
            get
            {
                return _TerritoryObjectPattern_en;
            }
            set
            {
                _TerritoryObjectPattern_en = value;
            }
        }

        /// <summary>
        /// Lists are stored as one value, the entries separated by '|'; an empty value is an empty
        /// list.
        /// </summary>
        private static string[] SplitList(string value)
        {
            // Split keeps empty entries, so "a||b" gives three items with an empty middle one. A
            // missing value attribute arrives as null, reading Length then throws, and
            // Load(string) turns that into a false result.
            return value.Length == 0 ? new string[0] : value.Split('|');
        }

        public bool LRUProject
        {
            get
            {
                return _LRUProject;
            }
            set
            {
                _LRUProject = value;
            }
        }

        public bool LRUImport
        {
            get
            {
                return _LRUImport;
            }
            set
            {
                _LRUImport = value;
            }
        }

        public bool LRUExport
        {
            get
            {
                return _LRUExport;
            }
            set
            {
                _LRUExport = value;
            }
        }

        public bool ShiftElementsUnderTable
        {
            get
            {
                return _ShiftElementsUnderTable;
            }
            set
            {
                _ShiftElementsUnderTable = value;
            }
        }

        public bool FullScreenMapping
        {
            get
            {
                return _FullScreenMapping;
            }
            set
            {
                _FullScreenMapping = value;
            }
        }

        public bool RestoreWorkspace
        {
            get
            {
                return _RestoreWorkspace;
            }
            set
            {
                _RestoreWorkspace = value;
            }
        }



        public bool UseAttributeSizingMode
        {
            get
            {
                return _useAttributeSizingMode;
            }
            set
            {
                _useAttributeSizingMode = value;
            }
        }

        /// <summary>
        /// The getter returns the internal array itself, while the setter stores a copy of the
        /// incoming one, so later changes to the caller's array do not reach these settings.
        /// </summary>
        public float[] DefaultMapScales
        {
            get
            {
                return (_defaultMapScales);
            }
            set
            {
                // A null value is ignored and the previous scales stay; an empty array replaces
                // them with a new empty one.
                if (value != null)
                {
                    _defaultMapScales = new float[value.Length];
                    if (value.Length > 0)
                    {
                        value.CopyTo(_defaultMapScales, 0);
                    }
                }
            }
        }
        public int DefNoOfColorCombinationColors
        {
            get
            {
                return _defNoOfColorCombinationColors;
            }
            set
            {
                _defNoOfColorCombinationColors = value;
            }
        }

        public int LimitOfCategories
        {
            get
            {
                // Non-positive values mean no practical limit: a stored 0 or -5 is both reported
                // as 1000000.
                if (_limitOfCategories > 0)
                {
                    return _limitOfCategories;
                }
                return 1000000;
            }
            set
            {
                _limitOfCategories = value;
            }
        }

        public int LimitOfCategories_3DSymbols
        {
            get
            {
                // Same rule as LimitOfCategories: a stored value of zero or less is reported as
                // 1000000.
                if (_limitOfCategories_3DSymbols > 0)
                {
                    return _limitOfCategories_3DSymbols;
                }

                return 1000000;
            }
            set
            {
                _limitOfCategories_3DSymbols = value;
            }
        }

        /// <summary>
        /// Moves filename to the front of the recent-project list, or inserts it there if it is
        /// new. Matching is exact, case-sensitive string equality, and only the first match is
        /// removed. Example with a maximum of 4: [A,B,C,D] plus C gives [C,A,B,D]; adding E then
        /// gives [E,C,A,B,D], and RemoveAt(4) drops D.
        /// </summary>
        internal void AddToRecentProjects(string filename)
        {
            // per Walk, wenn gefunden, raus, an den Anfang stellen

            for (int i = 0; i < _RecentProjects.Count; i++)
            {
                if (filename == (string)_RecentProjects[i])
                {
                    _RecentProjects.RemoveAt(i);
                    break;
                }
            }
            // einfügen an den Anfang
            _RecentProjects.Insert(0, filename);
            // Anzahl ggf. gemäß MaxNoRecentProjects verkürzen
            if (_RecentProjects.Count > _MaxNoRecentProjects)
            {
                // The insert grew the list by exactly one, so removing the entry at index max
                // restores the length a full list had before.
                _RecentProjects.RemoveAt(_MaxNoRecentProjects);
            }
        }

        /// <summary>
        /// Same move-to-front rule as AddToRecentProjects, applied to data files.
        /// </summary>
        internal void AddToRecentDataFiles(string filename)
        {
            // per Walk, wenn gefunden, raus, an den Anfang stellen
            for (int i = 0; i < _RecentDataFiles.Count; i++)
            {
                if (filename == (string)_RecentDataFiles[i])
                {
                    _RecentDataFiles.RemoveAt(i);
                    break;
                }
            }
            // einfügen an den Anfang
            _RecentDataFiles.Insert(0, filename);
            // Anzahl ggf. gemäß MaxNoRecentDataFiles verkürzen
            if (_RecentDataFiles.Count > _MaxNoRecentDataFiles)
            {
                // One removal undoes the single insert above for a list that was already full.
                _RecentDataFiles.RemoveAt(_MaxNoRecentDataFiles);
            }
        }

        /// <summary>
        /// Returns the live list, so changes made by callers act on the stored entries directly.
        /// </summary>
        internal ArrayList RecentProjects
        {
            get
            {
                return _RecentProjects;
            }
        }

        internal ArrayList RecentDataFiles
        {
            get
            {
                return _RecentDataFiles;
            }
        }

        /// <summary>
        /// Scans the file for the first Setting element whose key attribute is exactly Version and
        /// returns its value as an integer. Returns -1 if no such element exists, and also when the
        /// file cannot be opened, the XML breaks before that element, or the value does not parse.
        /// Element names are compared case-insensitively, keys case-sensitively.
        /// </summary>
        internal int ReadVersion(string filename)
        {
            XmlTextReader xmlrdr = null;
            var version = -1;
            try
            {
                const string keyVersion = "Version";

                xmlrdr = new XmlTextReader(filename);
                // Stops the reader from resolving external resources, such as DTDs, referenced by
                // the file.
                xmlrdr.XmlResolver = null;
                while (xmlrdr.Read())
                {
                    // The name test and the start-element test must both hold, so closing Setting
                    // tags are passed over.
                    if ((xmlrdr.Name.ToUpper(CultureInfo.InvariantCulture) == "SETTING") && (xmlrdr.IsStartElement()))
                    {
                        if (xmlrdr.GetAttribute("key") == keyVersion)
                        {
                            // A value that int.Parse rejects throws and lands in the catch, giving
                            // -1.
                            version = int.Parse(xmlrdr.GetAttribute("value"));
                            // Reading stops at the first Version key; later elements are not
                            // examined.
                            break;
                        }
                    }
                }
                xmlrdr.Close();
            }
            catch
            {
                // ungueltige Datei
                if (xmlrdr != null)
                {
                    xmlrdr.Close();
                }
                // Any failure counts as an unusable file; Load() treats a negative result for the
                // user file as a reason to rename it.
                return (-1);
            }
            return (version);
        }

        /// <summary>
        /// Loads report and routing settings first and returns false if either fails, before the
        /// main files are touched. Without the default settings file nothing more is loaded and the
        /// result is false. If only the default file exists, it is loaded alone. With both present,
        /// their versions decide: user 2 against default 3 loads the default first and then the
        /// user file over it, so keys missing from the older user file keep the default's values;
        /// an equal or newer user version loads only the user file, leaving missing keys at the
        /// constructor's values.
        /// </summary>
        internal bool Load()
        {
            //load user-configured loading of print/report configuration
            if (_reportSettings.Load() == false)
            {
                return false;
            }
            if (_routingSettings.Load() == false)
            {
                return false;
            }

            // Load(string) only appends to this list, so it is cleared here before any file is
            // read.
            _SpeedProfiles.Clear();

            FileInfo defaultInfo = new FileInfo(Settings.DefaultUserSettingsFile);
            FileInfo userInfo = new FileInfo(Settings.UserSettingsFile);

            // The default file is required even when a user file exists.
            if (defaultInfo.Exists == false)
            {
                return (false);
            }
            // userInfo kann existieren oder auch nicht, wenn nicht dann werden die Defaults geladen
            if (userInfo.Exists == false)
            {
                // loaddefs2current
                return (Load(Settings.DefaultUserSettingsFile));
            }
            // else - beide Dateien sind vorhanden

            int currentversion = ReadVersion(Settings.UserSettingsFile);
            int defaultversion = ReadVersion(Settings.DefaultUserSettingsFile);
            // A negative version means ReadVersion failed or found no Version key. The user file
            // is then renamed with an .err suffix, so the next call to Load() finds no user file
            // and falls back to the default file. A failing rename, for example because an .err
            // file already exists, is ignored, and false is returned in either case.
            if (currentversion < 0)
            {
                // nix zu machen, current-Version ist eine falsche Datei
                try
                {
                    userInfo.MoveTo(Settings.UserSettingsFile + ".err");
                }
                catch
                {
                }
                return (false);
            }
            else
            {
                // A default version of -1 is never greater than a valid user version, so an
                // unreadable default file leads to the user file being loaded alone.
                if (defaultversion > currentversion)
                {
                    // Default ist neuer, zuerst Default laden, dann aus Current nachladen

                    if (Load(Settings.DefaultUserSettingsFile) == false)
                    {
                        return (false);
                    }
                    // The default values are already in place if this fails; the user file is
                    // still renamed and false returned.
                    if (Load(Settings.UserSettingsFile) == false)
                    {
                        // nix zu machen, current-Version ist eine falsche Datei
                        try
                        {
                            userInfo.MoveTo(Settings.UserSettingsFile + ".err");
                        }
                        catch
                        {
                        }
                        return (false);
                    }
                    return (true);
                }
                else
                {
                    // aus Current wird einfach geladen
                    if (Load(Settings.UserSettingsFile) == false)
                    {
                        // nix zu machen, current-Version ist eine falsche Datei
                        try
                        {
                            // Same rename-and-fail handling as in the merge path above.
                            userInfo.MoveTo(Settings.UserSettingsFile + ".err");
                        }
                        catch
                        {
                        }
                        return (false);
                    }
                    return (true);
                }
            }
        }

        /// <summary>
        /// Reads one settings file and assigns each recognised key to its field; unknown keys are
        /// skipped, and keys may appear in any order. Any exception, from malformed XML to a value
        /// that int.Parse, bool.Parse, float.Parse or Enum.Parse rejects, stops reading and returns
        /// false, but fields assigned before the failing entry keep their new values. The
        /// speed-profile array is replaced only when the whole file was read.
        /// </summary>
        internal bool Load(string filename)
        {
            XmlTextReader xmlrdr = null;

            // Collects parsed speed profiles; they reach _CustomSpeedProfiles only after the loop
            // finishes.
            var profiles = new List<SpeedProfile>();

            // German number format, used for DefaultMapScales so that '.' is read as the group
            // separator, matching what Save writes.
            var usCulture = new CultureInfo("de-DE");

            try
            {
                xmlrdr = new XmlTextReader(filename);
                xmlrdr.XmlResolver = null;

                while (xmlrdr.Read())
                {
                    if ((xmlrdr.Name.ToUpper(CultureInfo.InvariantCulture) == "SETTING") && (xmlrdr.IsStartElement()))
                    {
                        switch (xmlrdr.GetAttribute("key"))
                        {
                            // The Version entry matters only to ReadVersion; this method skips it.
                            case "Version":
                                break;
                            // currently not really used, only saved

                            case "TemplatePath":
                                {
                                    // An empty value leaves the current path in place, so an empty
                                    // entry in the user file does not override a path from the
                                    // default file or the constructor. The value is stored as
                                    // read, without Tools.FinalizePath.
                                    string x = xmlrdr.GetAttribute("value");
                                    if (x != "")
                                        _TemplatePath = x;
                                }
                                break;
                            case "BackgroundMapsPath":
                                {
                                    string x = xmlrdr.GetAttribute("value");
                                    if (x != "")
                                        _BackgroundMapsPath = x;
                                }
                                break;
                            case "ProjectPath":
                                {
                                    string x = xmlrdr.GetAttribute("value");
                                    if (x != "")
                                        _ProjectPath = x;
                                }
                                break;
                            case "ExportPath":
                                {
                                    string x = xmlrdr.GetAttribute("value");
                                    if (x != "")
                                        _ExportPath = x;
                                }
                                break;
                            case "ImportPath":
                                {
                                    string x = xmlrdr.GetAttribute("value");
                                    if (x != "")
                                        _ImportPath = x;
                                }
                                break;
                            case "LandscapeLayoutTemplate":
                                {
                                    // Empty template names are skipped in the same way as empty
                                    // paths.
                                    string x = xmlrdr.GetAttribute("value");
                                    if (x != "")
                                        _LandscapeLayoutTemplate = x;
                                }
                                break;
                            case "PortraitLayoutTemplate":
                                {
                                    string x = xmlrdr.GetAttribute("value");
                                    if (x != "")
                                        _PortraitLayoutTemplate = x;
                                }
                                break;
                            case "UseDefaultTemplates":
                                // bool.Parse accepts True and False in any letter case, which
                                // covers the bool.ToString output that Save writes.
                                _UseDefaultTemplates = bool.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "CoordinateDisplayStyle":
                                // Enum.Parse takes the enum type from the current field value and
                                // matches member names case-sensitively; an unknown name throws
                                // and makes the whole load return false.
                                _CoordinateDisplayStyle = (CoordinateDisplayStyle)System.Enum.Parse(CoordinateDisplayStyle.GetType(), xmlrdr.GetAttribute("value"));
                                break;
                            case "DrawCacheStrategy":
                                _DrawCacheStrategy = (DrawCacheStrategy)System.Enum.Parse(DrawCacheStrategy.GetType(), xmlrdr.GetAttribute("value"));
                                break;
                            case "DefaultLayoutWidth":
                                // This works because _DefaultLayoutSize is a field, so the struct
                                // is changed in place rather than through a copy.
                                _DefaultLayoutSize.Width = int.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "DefaultLayoutHeight":
                                _DefaultLayoutSize.Height = int.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "PrintOverlappingRange":
                                _PrintOverlappingRange = int.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "AdjustPrint":
                                _AdjustPrint = bool.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "InfoToolPerimeter":
                                // Parsed with the current culture, the same culture Save's
                                // ToString uses for these floats.
                                _InfoToolPerimeter = float.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "InfoToolBufferWidth":
                                _InfoToolBufferWidth = float.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "InfoToolDriveTime":
                                _InfoToolDriveTime = float.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "InfoToolDriveDistance":
                                _InfoToolDriveDistance = float.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "ActivateMapOnLoad":
                                _ActivateMapOnLoad = bool.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "QuickInfoMode":
                                _QuickInfoMode = (QuickInfoMode)System.Enum.Parse(QuickInfoMode.GetType(), xmlrdr.GetAttribute("value"));
                                break;
                            case "ShowQuickInfo":
                                _ShowQuickInfo = bool.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "InfoBrowserDisplayMode":
                                _InfoBrowserDisplayMode = (InfoBrowserDisplayMode)System.Enum.Parse(InfoBrowserDisplayMode.GetType(), xmlrdr.GetAttribute("value"));
                                break;
                            case "AutoSortMapLayers":
                                _AutoSortMapLayers = bool.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "CreateGroupForNewMapLayers":
                                _CreateGroupForNewMapLayers = bool.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "DistanceDisplayUnits":
                                // DistanceDisplayUnits is read here only to obtain its enum type.
                                _DistanceDisplayUnits = (GeoLengthUnit)System.Enum.Parse(DistanceDisplayUnits.GetType(), xmlrdr.GetAttribute("value"));
                                break;
                            case "ApplicationStartAction":
                                _ApplicationStartAction = (ApplicationStartAction)System.Enum.Parse(ApplicationStartAction.GetType(), xmlrdr.GetAttribute("value"));
                                break;
                            case "NewProjectAction":
                                _NewProjectAction = (NewProjectAction)System.Enum.Parse(NewProjectAction.GetType(), xmlrdr.GetAttribute("value"));
                                break;
                            case "ApplicationStartProject":
                                _ApplicationStartProject = xmlrdr.GetAttribute("value");
                                break;
                            case "MaxNoRecentProjects":
                                // Assigned to the field directly, so the trimming the property
                                // setter does is not applied; the recent lists read below are also
                                // added without checking this limit.
                                _MaxNoRecentProjects = int.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "MaxNoRecentDataFiles":
                                _MaxNoRecentDataFiles = int.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "RecentProjects":
                                // in String[] spalten
                                // direkt in ArrayList schreiben
                                {
                                    // The list is cleared even for an empty value, so an empty
                                    // entry means no recent projects rather than keeping earlier
                                    // ones. Entries are split on '?', the separator Save joins
                                    // them with: "a?b" becomes [a, b].
                                    var recentprojects = xmlrdr.GetAttribute("value");
                                    _RecentProjects.Clear();
                                    if (recentprojects != "")
                                    {
                                        string[] rcp = recentprojects.Split('?');
                                        for (var i = 0; i < rcp.Length; i++)
                                        {
                                            _RecentProjects.Add(rcp[i]);
                                        }

                                    }
                                }
                                break;
                            case "RecentDataFiles":
                                // in String[] spalten
                                // direkt in ArrayList schreiben
                                {
                                    // Same clearing and '?' splitting as RecentProjects.
                                    var recentdatafiles = xmlrdr.GetAttribute("value");
                                    _RecentDataFiles.Clear();
                                    if (recentdatafiles != "")
                                    {
                                        string[] rcdf = recentdatafiles.Split('?');
                                        for (var i = 0; i < rcdf.Length; i++)
                                        {
                                            _RecentDataFiles.Add(rcdf[i]);
                                        }

                                    }
                                }
                                break;
                            case "DefaultBackgroundProjects":
                                {
                                    // Unlike the recent lists, an empty value here leaves the
                                    // current array unchanged instead of clearing it.
                                    var projects = xmlrdr.GetAttribute("value");
                                    if (projects != "")
                                    {
                                        string[] prjcts = projects.Split('?');
                                        _DefaultBackgroundProjects = prjcts;

                                    }
                                }
                                break;
                            case "ShowWarningBeforeDeleteLayerObjects":
                                _ShowWarningBeforeDeleteLayerObjects = bool.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "AutoSaveMinutes":
                                _AutoSaveMinutes = int.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "AutoSave":
                                _AutoSave = bool.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "Culture":
                                _Culture = xmlrdr.GetAttribute("value");
                                break;
                            case "AdjustNavigation":
                                _AdjustNavigation = bool.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "LRUProject":
                                _LRUProject = bool.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "LRUImport":
                                _LRUImport = bool.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "LRUExport":
                                _LRUExport = bool.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            // The file key says Objects while the field and property say Elements;
                            // Save writes this same key, so the two stay matched.
                            case "ShiftObjectsUnderTable":
                                _ShiftElementsUnderTable = bool.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "FullScreenMapping":
                                _FullScreenMapping = bool.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "SnapOnGrid":
                                {
                                    string v = xmlrdr.GetAttribute("value");
                                    _SnapOnGrid = bool.Parse(v);
                                }
                                break;
                            case "SnapOnLayoutElements":
                                {
                                    string v = xmlrdr.GetAttribute("value");
                                    _SnapOnLayoutElements = bool.Parse(v);
                                }
                                break;
                            case "LayoutSnapSize":
                                {
                                    string v = xmlrdr.GetAttribute("value");
                                    _LayoutSnapSize = int.Parse(v);
                                }
                                break;
                            case "ExceptionBehaviour":
                                {
                                    string v = xmlrdr.GetAttribute("value");
                                    // Here the enum type is given with typeof instead of being
                                    // taken from the field's value; the matching rules are the
                                    // same.
                                    _ExceptionBehaviour = (ExceptionBehaviour)Enum.Parse(typeof(ExceptionBehaviour), v);
                                }
                                break;
                            case "TerritoryLayerNames_de":
                                {
                                    string v = xmlrdr.GetAttribute("value");
                                    // Unlike DefaultBackgroundProjects, an empty value here does
                                    // reset the list, because SplitList returns an empty array for
                                    // it.
                                    _TerritoryLayerNames_de = SplitList(v);
                                }
                                break;
                            case "TerritoryLayerNames_en":
                                {
                                    string v = xmlrdr.GetAttribute("value");
                                    _TerritoryLayerNames_en = SplitList(v);
                                }
                                break;
                            case "TerritoryObjectPattern_de":
                                {
                                    string v = xmlrdr.GetAttribute("value");
                                    _TerritoryObjectPattern_de = SplitList(v);
                                }
                                break;
                            case "TerritoryObjectPattern_en":
                                {
                                    string v = xmlrdr.GetAttribute("value");
                                    _TerritoryObjectPattern_en = SplitList(v);
                                }
                                break;
                            case "RestoreWorkspace":
                                _RestoreWorkspace = bool.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "UseAttributeSizingMode":
                                _useAttributeSizingMode = bool.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "Serial":
                                _Serial = xmlrdr.GetAttribute("value");
                                break;
                            case "DefNoOfColorCombinationColors":
                                _defNoOfColorCombinationColors = int.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "LimitOfCategories":
                                _limitOfCategories = int.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "LimitOfCategories_3DSymbols":
                                _limitOfCategories_3DSymbols = int.Parse(xmlrdr.GetAttribute("value"));
                                break;
                            case "DefaultMapScales":
                                {
                                    // Scales are separated by ';' and written by Save with de-DE
                                    // group separators, so "25.000;50.000" reads back as 25000 and
                                    // 50000.
                                    var defaultscales = xmlrdr.GetAttribute("value");
                                    if (!String.IsNullOrEmpty(defaultscales))
                                    {
                                        var values = defaultscales.Split(';');
                                        if (values.Length > 0)
                                        {
                                            List<float> scalelist = new List<float>();
                                            for (int i = 0; i < values.Length; i++)
                                            {
                                                var val = float.NaN;
                                                // AllowThousands lets the '.' group separators
                                                // through. An entry that still fails to parse is
                                                // dropped instead of failing the load, so "25.000;x"
                                                // yields a single scale.
                                                if (float.TryParse(values[i], NumberStyles.Float | NumberStyles.AllowThousands, usCulture, out val))
                                                {
                                                    scalelist.Add(val);
                                                }
                                            }
                                            // Replaced even when no entry parsed, which leaves an
                                            // empty array.
                                            _defaultMapScales = new float[scalelist.Count];
                                            scalelist.CopyTo(_defaultMapScales);
                                        }

                                    }
                                }
                                break;
                            case "SpeedProfile":
                                // The SpeedProfile key may repeat, one profile per entry; the raw
                                // string and its parsed form are both kept.
                                var pfl = xmlrdr.GetAttribute("value");
                                _SpeedProfiles.Add(pfl);
                                profiles.Add(GetSpeedProfile(pfl));
                                break;
                        }


                    }
                }
                xmlrdr.Close();
                // Reached only when the whole file was read, so a failed load keeps the previous
                // profile array.
                _CustomSpeedProfiles = profiles.ToArray();
            }
            catch
            {
                // ungueltige Datei
                if (xmlrdr != null)
                {
                    xmlrdr.Close();
                }
                // Returns false without undoing fields that were already assigned from this file.
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Parses a string of the form name?segment-speed?segment-speed. Example: "City?1-30?2-50"
        /// gives the name City with segments 1 and 2 mapped to speeds 30 and 50. Both numbers go
        /// through int.Parse and are stored as floats. A repeated segment makes Dictionary.Add
        /// throw, and a part without '-' makes split[1] throw; either exception ends Load(string)
        /// with false.
        /// </summary>
        private SpeedProfile GetSpeedProfile(string profile)
        {
            var values = new Dictionary<float, float>();
            var parts = profile.Split('?');
            var name = parts[0];

            for (var i = 1; i < parts.Length; i++)
            {
                var split = parts[i].Split('-');
                var segment = int.Parse(split[0]);
                var speed = int.Parse(split[1]);
                values.Add(segment, speed);
            }
            var p = new SpeedProfile(name, values);
            // Every profile read from the settings file is typed as a custom profile, whatever its name.
            p.Type = SpeedProfileType.Car;
            return p;
        }

        /// <summary>
        /// Saves report and routing settings first without checking their results, then writes the
        /// main file to Settings.UserSettingsFile; the default settings file is never written here.
        /// Returns false if creating or writing the XML fails, true otherwise.
        /// </summary>
        internal bool Save()
        {
            _reportSettings.Save();
            _routingSettings.Save();

            XmlTextWriter xmlwr = null;

            // Entries are joined by hand with '?' between them and none at the end: [A,B,C]
            // becomes "A?B?C", and an empty list becomes an empty value, which Load reads back as
            // an empty list.
            var recentProjects = "";
            for (var i = 0; i < _RecentProjects.Count; i++)
            {
                recentProjects = recentProjects + (string)_RecentProjects[i];
                if (i < _RecentProjects.Count - 1)
                {
                    recentProjects = recentProjects + "?";
                }
            }

            var recentDataFiles = "";
            for (var i = 0; i < _RecentDataFiles.Count; i++)
            {
                recentDataFiles = recentDataFiles + (string)_RecentDataFiles[i];
                if (i < _RecentDataFiles.Count - 1)
                {
                    recentDataFiles = recentDataFiles + "?";
                }
            }

            // Same joining. An empty array gives an empty value, which Load leaves unapplied
            // rather than using it to clear the array.
            var defaultBGProjects = "";
            for (var i = 0; i < _DefaultBackgroundProjects.Length; i++)
            {
                defaultBGProjects = defaultBGProjects + _DefaultBackgroundProjects[i];
                if (i < _DefaultBackgroundProjects.Length - 1)
                {
                    defaultBGProjects = defaultBGProjects + "?";
                }
            }

            var defaultScales = "";
            var usCulture = new CultureInfo("de-DE");
            for (var i = 0; i < _defaultMapScales.Length; i++)
            {
                // The format "0,0" under de-DE writes whole numbers with '.' grouping and at least
                // two digits: 25000 becomes "25.000", 5 becomes "05", and 2500.6 is rounded to
                // "2.501", so fractions are not kept.
                defaultScales = defaultScales + string.Format(usCulture, "{0:0,0}", _defaultMapScales[i]);
                if (i < _defaultMapScales.Length - 1)
                {
                    defaultScales = defaultScales + ";";
                }
            }

            try
            {
                // The writer creates the file or overwrites an existing one.
                xmlwr = new XmlTextWriter(Settings.UserSettingsFile, Encoding.UTF8);
                xmlwr.Formatting = Formatting.Indented;
                // Writes the XML declaration with standalone set to yes.
                xmlwr.WriteStartDocument(true);
                xmlwr.WriteStartElement("UserSettings");

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "Version");
                // Written first; ReadVersion stops at the first Version key it meets.
                xmlwr.WriteAttributeString("value", _Version.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "TemplatePath");
                xmlwr.WriteAttributeString("value", _TemplatePath);
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "BackgroundMapsPath");
                xmlwr.WriteAttributeString("value", _BackgroundMapsPath);
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "ProjectPath");
                xmlwr.WriteAttributeString("value", _ProjectPath);
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "ExportPath");
                xmlwr.WriteAttributeString("value", _ExportPath);
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "ImportPath");
                xmlwr.WriteAttributeString("value", _ImportPath);
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "LandscapeLayoutTemplate");
                xmlwr.WriteAttributeString("value", _LandscapeLayoutTemplate);
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "PortraitLayoutTemplate");
                xmlwr.WriteAttributeString("value", _PortraitLayoutTemplate);
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "UseDefaultTemplates");
                xmlwr.WriteAttributeString("value", _UseDefaultTemplates.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "CoordinateDisplayStyle");
                xmlwr.WriteAttributeString("value", _CoordinateDisplayStyle.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "DrawCacheStrategy");
                xmlwr.WriteAttributeString("value", _DrawCacheStrategy.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "DefaultLayoutWidth");
                xmlwr.WriteAttributeString("value", _DefaultLayoutSize.Width.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "DefaultLayoutHeight");
                xmlwr.WriteAttributeString("value", _DefaultLayoutSize.Height.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "PrintOverlappingRange");
                xmlwr.WriteAttributeString("value", _PrintOverlappingRange.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "AdjustPrint");
                xmlwr.WriteAttributeString("value", _AdjustPrint.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "InfoToolPerimeter");
                // Written under the key InfoToolPerimeter even though the property is
                // InfoToolRadius, and formatted with the current culture, as Load parses it.
                xmlwr.WriteAttributeString("value", _InfoToolPerimeter.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "InfoToolBufferWidth");
                xmlwr.WriteAttributeString("value", _InfoToolBufferWidth.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "InfoToolDriveTime");
                xmlwr.WriteAttributeString("value", _InfoToolDriveTime.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "InfoToolDriveDistance");
                xmlwr.WriteAttributeString("value", _InfoToolDriveDistance.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "ActivateMapOnLoad");
                xmlwr.WriteAttributeString("value", _ActivateMapOnLoad.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "QuickInfoMode");
                xmlwr.WriteAttributeString("value", _QuickInfoMode.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "ShowQuickInfo");
                xmlwr.WriteAttributeString("value", _ShowQuickInfo.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "InfoBrowserDisplayMode");
                xmlwr.WriteAttributeString("value", _InfoBrowserDisplayMode.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "AutoSortMapLayers");
                xmlwr.WriteAttributeString("value", _AutoSortMapLayers.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "CreateGroupForNewMapLayers");
                xmlwr.WriteAttributeString("value", _CreateGroupForNewMapLayers.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "DistanceDisplayUnits");
                xmlwr.WriteAttributeString("value", _DistanceDisplayUnits.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "ApplicationStartAction");
                xmlwr.WriteAttributeString("value", _ApplicationStartAction.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "NewProjectAction");
                xmlwr.WriteAttributeString("value", _NewProjectAction.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "ApplicationStartProject");
                xmlwr.WriteAttributeString("value", _ApplicationStartProject.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "MaxNoRecentProjects");
                xmlwr.WriteAttributeString("value", _MaxNoRecentProjects.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "MaxNoRecentDataFiles");
                xmlwr.WriteAttributeString("value", _MaxNoRecentDataFiles.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "RecentProjects");
                xmlwr.WriteAttributeString("value", recentProjects);
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "RecentDataFiles");
                xmlwr.WriteAttributeString("value", recentDataFiles);
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "DefaultBackgroundProjects");
                xmlwr.WriteAttributeString("value", defaultBGProjects);
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "ShowWarningBeforeDeleteLayerObjects");
                xmlwr.WriteAttributeString("value", _ShowWarningBeforeDeleteLayerObjects.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "AutoSaveMinutes");
                xmlwr.WriteAttributeString("value", _AutoSaveMinutes.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "AutoSave");
                xmlwr.WriteAttributeString("value", _AutoSave.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "Culture");
                xmlwr.WriteAttributeString("value", _Culture.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "AdjustNavigation");
                xmlwr.WriteAttributeString("value", _AdjustNavigation.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "LRUProject");
                xmlwr.WriteAttributeString("value", _LRUProject.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "LRUImport");
                xmlwr.WriteAttributeString("value", _LRUImport.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "LRUExport");
                xmlwr.WriteAttributeString("value", _LRUExport.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "ShiftObjectsUnderTable");
                xmlwr.WriteAttributeString("value", _ShiftElementsUnderTable.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "FullScreenMapping");
                xmlwr.WriteAttributeString("value", _FullScreenMapping.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "SnapOnGrid");
                xmlwr.WriteAttributeString("value", _SnapOnGrid.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "SnapOnLayoutElements");
                xmlwr.WriteAttributeString("value", _SnapOnLayoutElements.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "LayoutSnapSize");
                xmlwr.WriteAttributeString("value", _LayoutSnapSize.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "ExceptionBehaviour");
                xmlwr.WriteAttributeString("value", _ExceptionBehaviour.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "TerritoryLayerNames_de");
                // Joining with '|' mirrors SplitList; an empty array is written as an empty value.
                xmlwr.WriteAttributeString("value", string.Join("|", _TerritoryLayerNames_de));
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "TerritoryLayerNames_en");
                xmlwr.WriteAttributeString("value", string.Join("|", _TerritoryLayerNames_en));
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "TerritoryObjectPattern_de");
                xmlwr.WriteAttributeString("value", string.Join("|", _TerritoryObjectPattern_de));
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "TerritoryObjectPattern_en");
                xmlwr.WriteAttributeString("value", string.Join("|", _TerritoryObjectPattern_en));
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "RestoreWorkspace");
                xmlwr.WriteAttributeString("value", _RestoreWorkspace.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "UseAttributeSizingMode");
                xmlwr.WriteAttributeString("value", _useAttributeSizingMode.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "DefaultMapScales");
                xmlwr.WriteAttributeString("value", defaultScales);
                xmlwr.WriteEndElement();

                // One Setting element per stored profile string, in the order they were read;
                // Load(string) appends each one again.
                foreach (string prfl in _SpeedProfiles)
                {
                    xmlwr.WriteStartElement("Setting");
                    xmlwr.WriteAttributeString("key", "SpeedProfile");
                    xmlwr.WriteAttributeString("value", prfl);
                    xmlwr.WriteEndElement();
                }

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "Serial");
                xmlwr.WriteAttributeString("value", _Serial);
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "DefNoOfColorCombinationColors");
                xmlwr.WriteAttributeString("value", _defNoOfColorCombinationColors.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "LimitOfCategories");
                xmlwr.WriteAttributeString("value", _limitOfCategories.ToString());
                xmlwr.WriteEndElement();

                xmlwr.WriteStartElement("Setting");
                xmlwr.WriteAttributeString("key", "LimitOfCategories_3DSymbols");
                xmlwr.WriteAttributeString("value", _limitOfCategories_3DSymbols.ToString());
                xmlwr.WriteEndElement();

                // Closes the root UserSettings element; Close then flushes the writer and releases
                // the file.
                xmlwr.WriteEndElement();
                xmlwr.Close();
            }
            catch
            {
                if (xmlwr != null)
                {
                    xmlwr.Close();
                }
                // The report and routing files were already saved above, whatever happens to the
                // main file here.
                return (false);
            }
            return (true);
        }
    }
}
