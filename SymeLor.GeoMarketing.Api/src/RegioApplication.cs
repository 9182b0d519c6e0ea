using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Api.Routing;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// The running SymeLor GeoMarketing application: root of the public object model. It owns the
    /// backend (loaded by name like the Gui), the settings, the Gui and the open project, and it
    /// raises the application events.
    /// </summary>
    public partial class RegioApplication
    {
        #region fields
        static StringTable _StringTable;
        static string _Name;
        static bool _IsRunning;

        IBackend _InternalApplication;
        Settings _Settings;
        Gui _Gui;
        Project _Project;
        PluginManager _PluginManager;
        BackgroundProjectTree _BackgroundProjectTree;
        IGeocoderApi _GeocoderApi;
        IRouterApi _RouterApi;
        PrintDocument _PrintDocument;
        bool _CanRaiseProjectContentChangedEvent = true;
        #endregion

        #region start and stop
        /// <summary>
        /// Starts the application: loads the settings, the backend and the Gui, and shows the main
        /// window.
        /// </summary>
        public RegioApplication()
        {
            if (AppConfig.LoggingType == LoggingType.File)
                AppLog.OpenFile(AppConfig.Logfile);
            else if (AppConfig.LoggingType == LoggingType.Window)
                AppLog.OpenWindow();

            StartupLog("Loading settings.");
            _Settings = new Settings(this);
            _Settings.Load();
            // the export steps propose the default export folder, saving a layout to a file the default project folder, the import steps the default import folder
            foreach (string defaultDir in new[] { ApiTools.GetDefaultExportDirectory(), ApiTools.GetDefaultDocumentDirectory(), ApiTools.GetDefaultImportDirectory() })
                if (defaultDir.Length > 0 && !Directory.Exists(defaultDir))
                    Directory.CreateDirectory(defaultDir);

            StartupLog("Loading backend.");
            _InternalApplication = LoadBackend(_Settings.TemplatePath, _Settings.ShiftElementsUnderTable);
            _InternalApplication.SetUserAppDataPath(UserDirectory);
            _InternalApplication.SetStrings(CreateStringTabItems());
            if (AppConfig.LayerOrder != null && AppConfig.LayerOrder.Length > 0)
                _InternalApplication.SetLayerAutosortOrder(AppConfig.LayerOrder);
            _InternalApplication.DrawCacheStrategy = (SymeLor.GeoMarketing.Interfaces.DrawCacheStrategy)(int)_Settings.DrawCacheStrategy;
            if (!String.IsNullOrEmpty(AppConfig.AccessCheckStrategy))
            {
                try
                {
                    _InternalApplication.AccessCheckStrategy = (AccessCheckStrategy)Enum.Parse(typeof(AccessCheckStrategy), AppConfig.AccessCheckStrategy, true);
                }
                catch (ArgumentException)
                {
                }
            }
            _InternalApplication.ProgressStart += new ProgressHandler(Raise_ProgressStart);
            _InternalApplication.ProgressStep += new ProgressHandler(Raise_ProgressStep);
            _InternalApplication.ProgressReset += new ProgressHandler(Raise_ProgressReset);

            _GeocoderApi = (IGeocoderApi)LoadOptional("SymeLor.GeoMarketing.GeocoderApi", "SymeLor.GeoMarketing.GeocoderApi.GeocoderApi");
            _RouterApi = (IRouterApi)LoadOptional("SymeLor.GeoMarketing.RouterApi", "SymeLor.GeoMarketing.RouterApi.RouterApi");
            Countries.Initialize(this);
            _BackgroundProjectTree = new BackgroundProjectTree(this);
            _PrintDocument = new PrintDocument();
            _IsRunning = true;

            StartupLog("Loading plug-ins.");
            _PluginManager = new PluginManager(this);
            _PluginManager.LoadPlugins();

            StartupLog("Loading Gui.");
            _Gui = new Gui(this);
            if (!_Gui.LoadFromGuiAssembly())
                throw new RegioApplicationException(ExceptionReason.InternalError, "SymeLor.GeoMarketing.Gui");
            _PluginManager.SetApplication();
            // the template explorer shows the background projects found here
            _BackgroundProjectTree.Refresh();
            _Gui.Initialize(this, new TemplateFolder(_InternalApplication.TemplateRoot));
            _InternalApplication.AsyncMarshalDelegate = new MarshalToMainThreadDelegate(MarshalToMainThread);
            _Gui.Show();
            RunStartAction();
        }

        /// <summary>
        /// Does what the settings ask for when the application has started: open the last used
        /// or the start project, show the start dialog, or create an unsaved project.
        /// </summary>
        void RunStartAction()
        {
            switch (_Settings.ApplicationStartAction)
            {
                case ApplicationStartAction.OpenLastUsedProject:
                    if (_Settings.RecentProjects.Count > 0 && File.Exists((string)_Settings.RecentProjects[0]))
                        OpenProject((string)_Settings.RecentProjects[0]);
                    break;
                case ApplicationStartAction.OpenApplicationStartProject:
                    if (!String.IsNullOrEmpty(_Settings.ApplicationStartProject) && File.Exists(_Settings.ApplicationStartProject))
                        OpenProject(_Settings.ApplicationStartProject);
                    break;
                case ApplicationStartAction.ShowStartDialog:
                    _Gui.ShowAppStartDialog();
                    break;
                case ApplicationStartAction.CreateUnsavedProject:
                    _Gui.CreateEmptyProject(null);
                    break;
            }
        }

        /// <summary>
        /// Loads the backend assembly by name, with the version and public key token of this
        /// assembly, and creates its Backend over the template folder.
        /// </summary>
        IBackend LoadBackend(string templateDir, bool shiftElementsUnderTable)
        {
            if (!Directory.Exists(templateDir))
                Directory.CreateDirectory(templateDir);
            return (IBackend)LoadByName("SymeLor.GeoMarketing.Backend", "SymeLor.GeoMarketing.Backend.Backend",
                templateDir, new MarshalToMainThreadDelegate(MarshalToMainThread), shiftElementsUnderTable);
        }

        /// <summary>
        /// Loads an optional module of the application (geocoder or router API); without it the
        /// application runs on and the property stays null.
        /// </summary>
        object LoadOptional(string assemblyName, string typeName)
        {
            try
            {
                return LoadByName(assemblyName, typeName, this);
            }
            catch (Exception e)
            {
                StartupLog("Could not load " + assemblyName + ":", e);
                return null;
            }
        }

        /// <summary>
        /// Loads an assembly of the program by name, with the version and public key token of
        /// this assembly (as the Gui is loaded), and creates an instance of the type.
        /// </summary>
        static object LoadByName(string assemblyName, string typeName, params object[] args)
        {
            AssemblyName own = typeof(RegioApplication).Assembly.GetName();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (byte b in own.GetPublicKeyToken())
                sb.Append(String.Format("{0:x2}", b));
            Assembly assembly = Assembly.Load(assemblyName + ", Version=" + own.Version.ToString() +
                ", Culture=neutral, PublicKeyToken=" + sb.ToString());
            return Activator.CreateInstance(assembly.GetType(typeName, true), args);
        }

        /// <summary>
        /// Runs a backend callback on the thread of the main window.
        /// </summary>
        void MarshalToMainThread(Delegate method, object[] parameters)
        {
            Form form = _Gui != null ? _Gui.MdiParent : null;
            if (form != null && form.InvokeRequired)
                form.Invoke(method, parameters);
            else
                method.DynamicInvoke(parameters);
        }

        /// <summary>
        /// The strings of the API string table, handed to the backend for its messages.
        /// </summary>
        static StringTabItem[] CreateStringTabItems()
        {
            List<StringTabItem> items = new List<StringTabItem>();
            ResourceSet set = ApiStrings.ResourceManager.GetResourceSet(System.Globalization.CultureInfo.CurrentUICulture, true, true);
            if (set != null)
            {
                foreach (System.Collections.DictionaryEntry entry in set)
                {
                    if (entry.Value is string)
                        items.Add(new StringTabItem { Key = (string)entry.Key, Value = (string)entry.Value });
                }
            }
            return items.ToArray();
        }

        /// <summary>
        /// Closes the project and ends the application. Returns false when the project was not
        /// closed (a handler vetoed).
        /// </summary>
        public bool Quit()
        {
            if (IsProjectOpen && !CloseProject())
                return false;
            if (BeforeApplicationQuit != null)
            {
                CancelEventArgs e = new CancelEventArgs(false);
                BeforeApplicationQuit(e);
                if (e.Cancel)
                    return false;
            }
            _PluginManager.ApplicationQuitting();
            _Settings.Save();
            _InternalApplication.PrepareShutdown();
            if (_Gui != null)
                _Gui.ShutDown();
            _PluginManager.Dispose();
            _InternalApplication.Dispose();
            _IsRunning = false;
            if (ApplicationQuitted != null)
                ApplicationQuitted();
            AppLog.Close();
            return true;
        }
        #endregion

        #region static members
        /// <summary>
        /// The string table of the API.
        /// </summary>
        public static StringTable StringTable
        {
            get
            {
                if (_StringTable == null)
                    _StringTable = new StringTable("SymeLor.GeoMarketing.Api.ApiStrings", typeof(RegioApplication).Assembly);
                return _StringTable;
            }
        }

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        public static string Name
        {
            get
            {
                if (String.IsNullOrEmpty(_Name))
                    return AppConfig.ApplicationName;
                return _Name;
            }
        }

        /// <summary>
        /// Sets the name shown as the application name.
        /// </summary>
        public void SetName(string name)
        {
            _Name = name;
        }

        /// <summary>
        /// True while an application instance runs.
        /// </summary>
        public static bool IsRunning
        {
            get { return _IsRunning; }
        }

        /// <summary>
        /// Gets the path of the help file.
        /// </summary>
        public static string HelpFile
        {
            get { return Path.Combine(Application.StartupPath, AppConfig.HelpFileName); }
        }

        /// <summary>
        /// Gets the directory of the user's files, ending with a separator.
        /// </summary>
        public static string UserDirectory
        {
            get
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppConfig.ApplicationName) + Path.DirectorySeparatorChar;
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// Gets the directory of the files common to all users, ending with a separator.
        /// </summary>
        public static string CommonDirectory
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AppConfig.ApplicationName) + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// Gets the directory of the user's SVG templates.
        /// </summary>
        public static string SvgTemplateDirectory
        {
            get { return UserDirectory + "SvgTemplates"; }
        }

        /// <summary>
        /// Gets the directory of the SVG templates that ship with the application.
        /// </summary>
        public static string DefaultSvgTemplateDirectory
        {
            get { return Path.Combine(Application.StartupPath, "SvgTemplates"); }
        }

        /// <summary>
        /// Writes a line to the application log.
        /// </summary>
        public static void StartupLog(string text, params object[] args)
        {
            AppLog.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + text, args);
        }

        /// <summary>
        /// Writes a line and an exception to the application log.
        /// </summary>
        public static void StartupLog(string text, Exception e)
        {
            AppLog.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + text + " {0}", e);
        }

        /// <summary>
        /// Opens the log window.
        /// </summary>
        public static void ShowLog()
        {
            AppLog.OpenWindow();
        }

        /// <summary>
        /// Turns an exception of the backend into a <see cref="RegioApplicationException"/> and
        /// throws it. A RegioApplicationException is thrown as it is.
        /// </summary>
        public static void HandleBackendException(Exception e)
        {
            if (e is RegioApplicationException)
                throw e;
            ProjectFileException pfe = e as ProjectFileException;
            if (pfe != null)
                throw new RegioApplicationException(ToExceptionReason(pfe.Reason), StringTable.Get("Err_ProjectFileException_" + pfe.Reason.ToString(), pfe.FileName), e);
            throw new RegioApplicationException(ExceptionReason.BackendException, e.Message, e);
        }

        static ExceptionReason ToExceptionReason(ProjectFileExceptionReason reason)
        {
            switch (reason)
            {
                case ProjectFileExceptionReason.VersionTooHigh: return ExceptionReason.ProjectFileVersionTooHigh;
                case ProjectFileExceptionReason.VersionTooLow: return ExceptionReason.ProjectFileVersionTooLow;
                case ProjectFileExceptionReason.ReadOnly: return ExceptionReason.ProjectFileReadOnly;
                case ProjectFileExceptionReason.InsufficientAccessRights: return ExceptionReason.ProjectFileInsufficientAccessRights;
                case ProjectFileExceptionReason.SharingViolation: return ExceptionReason.ProjectFileSharingViolation;
                case ProjectFileExceptionReason.ProjectFileAlreadyLocked: return ExceptionReason.ProjectFileSharingViolation;
                default: return ExceptionReason.BadProjectFileFormat;
            }
        }

        /// <summary>
        /// Gets the API projection type of a projection factory.
        /// </summary>
        public static ProjectionType ProjectionTypeFromFactory(IProjectionFactory factory)
        {
            ProjectionType type;
            if (factory == null || !ProjectionTypesByTag.TryGetValue(factory.ProjectionType, out type))
                return ProjectionType.Unknown;
            return type;
        }

        // The type tag of each projection factory (family, class bits and running number, as
        // 017 ProjectionEnum) and the projection it names.
        static readonly Dictionary<ushort, ProjectionType> ProjectionTypesByTag = new Dictionary<ushort, ProjectionType>
        {
            { 0x010, ProjectionType.CylindricalEquidistant }, { 0x020, ProjectionType.CylindricalEqualArea },
            { 0x040, ProjectionType.Mercator }, { 0x0C0, ProjectionType.TransverseMercator },
            { 0x210, ProjectionType.ConicEquidistant }, { 0x220, ProjectionType.AlbersConicEqualArea },
            { 0x240, ProjectionType.LambertConicConformal }, { 0x590, ProjectionType.AzimuthalEquidistant },
            { 0x5A0, ProjectionType.AzimuthalEqualArea }, { 0x5C0, ProjectionType.Stereographic },
            { 0x580, ProjectionType.Orthographic }, { 0x581, ProjectionType.Gnomonic },
            { 0x610, ProjectionType.EckertIII }, { 0x621, ProjectionType.EckertIV },
            { 0x611, ProjectionType.EckertV }, { 0x622, ProjectionType.EckertVI },
            { 0x620, ProjectionType.Mollweide }, { 0x630, ProjectionType.Sinusoidal }
        };

        #endregion

        #region properties
        /// <summary>Gets the backend of the application.</summary>
        public IBackend InternalApplication { get { return _InternalApplication; } }
        /// <summary>Gets the open project, or null.</summary>
        public Project Project { get { return _Project; } }
        /// <summary>True if a project is open.</summary>
        public bool IsProjectOpen { get { return _Project != null; } }
        /// <summary>Gets the settings.</summary>
        public Settings Settings { get { return _Settings; } }
        /// <summary>Gets the user interface.</summary>
        public Gui Gui { get { return _Gui; } }
        /// <summary>Gets the manager of the loaded plug-ins.</summary>
        public IGuiPluginManager PluginManager { get { return _PluginManager; } }
        /// <summary>Gets the errors that occurred while plug-ins were loaded or called.</summary>
        public Collection<PluginCallError> PluginLoadErrors { get { return _PluginManager.Errors; } }
        /// <summary>Gets the tree of the background projects.</summary>
        public BackgroundProjectTree BackgroundProjectTree { get { return _BackgroundProjectTree; } }
        /// <summary>Gets the geocoder API.</summary>
        public IGeocoderApi GeocoderApi { get { return _GeocoderApi; } }
        /// <summary>Gets the router API.</summary>
        public IRouterApi RouterApi { get { return _RouterApi; } }
        /// <summary>Gets the print document of the application.</summary>
        public PrintDocument PrintDocument { get { return _PrintDocument; } }
        /// <summary>True if a geocoder index is available.</summary>
        public bool IsGeocoderPresent { get { return BackendGeocoders != null && BackendGeocoders.Length > 0; } }
        /// <summary>True if an IP geocoder index is available.</summary>
        public bool IsIPGeocoderPresent
        {
            get
            {
                IIPGeocoder[] geocoders = _InternalApplication.BackgroundIPGeocoders;
                return geocoders != null && geocoders.Length > 0;
            }
        }
        /// <summary>True if a routing index is available.</summary>
        public bool IsRouterPresent
        {
            get
            {
                IRoutingIndex[] indices = _InternalApplication.BackgroundRoutingIndices;
                return indices != null && indices.Length > 0;
            }
        }
        /// <summary>Gets the geocoder indices of the background projects.</summary>
        public IGeocoder[] BackendGeocoders { get { return _InternalApplication.BackgroundGeocoders; } }
        /// <summary>True when the backend runs against a server.</summary>
        public bool ClientServerMode { get { return _InternalApplication.IsClientServer; } }
        /// <summary>Gets the root folder of the layer templates.</summary>
        public TemplateFolder TemplateRoot { get { return new TemplateFolder(_InternalApplication.TemplateRoot); } }
        /// <summary>Gets the skins the backend knows.</summary>
        public IEnumerable<SkinDescription> AvailableSkins
        {
            get
            {
                foreach (SymeLor.GeoMarketing.Interfaces.SkinDescription skin in _InternalApplication.AvailableSkins)
                {
                    SkinDescription description = new SkinDescription();
                    description.ID = skin.ID;
                    description.Name = skin.Name;
                    description.Description = skin.Description;
                    yield return description;
                }
            }
        }
        /// <summary>Registers the map skin in the given skin file with the backend.</summary>
        public void AddMapSkin(string fileName)
        {
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            document.XmlResolver = null;
            document.Load(fileName);
            _InternalApplication.AddSkin(document);
        }
        /// <summary>Gets the projections the backend offers.</summary>
        public Projection[] Projections
        {
            get
            {
                IProjectionFactory[] factories = _InternalApplication.ProjectionFactories;
                Projection[] projections = new Projection[factories.Length];
                for (int i = 0; i < factories.Length; i++)
                    projections[i] = new Projection(factories[i]);
                return projections;
            }
        }
        /// <summary>
        /// While false, ProjectContentChanged is not raised (set during background refreshes).
        /// </summary>
        public bool CanRaiseProjectContentChangedEvent
        {
            get { return _CanRaiseProjectContentChangedEvent; }
            set { _CanRaiseProjectContentChangedEvent = value; }
        }
        #endregion

        #region projects
        /// <summary>
        /// Creates a new project file and opens it.
        /// </summary>
        public Project NewProject(string filename)
        {
            if (IsProjectOpen && !CloseProject())
                return null;
            IProject backendProject = null;
            try
            {
                backendProject = _InternalApplication.CreateProject(filename);
            }
            catch (Exception e)
            {
                HandleBackendException(e);
            }
            if (filename != null)
                AddToRecentProjectFiles(filename);
            return SetProject(filename, backendProject);
        }

        /// <summary>
        /// Creates a new project in a folder of the project server and opens it.
        /// </summary>
        public Project NewProject(CSProjectFolder parentFolder, string filename)
        {
            if (IsProjectOpen && !CloseProject())
                return null;
            IProject backendProject = null;
            try
            {
                backendProject = parentFolder.CreateProject(filename);
            }
            catch (Exception e)
            {
                HandleBackendException(e);
            }
            return SetProject(filename, backendProject);
        }

        /// <summary>
        /// Gets the top folder of the project server.
        /// </summary>
        public CSProjectFolder ProjectRoot
        {
            get { return new CSProjectFolder(_InternalApplication.ProjectRoot); }
        }

        /// <summary>
        /// Opens a project file. Returns null when it cannot be opened; the Gui is told why.
        /// </summary>
        public Project OpenProject(string filename)
        {
            if (IsProjectOpen && !CloseProject())
                return null;
            IProject backendProject = null;
            try
            {
                backendProject = _InternalApplication.OpenProject(filename);
            }
            catch (Exception e)
            {
                try
                {
                    HandleBackendException(e);
                }
                catch (RegioApplicationException rae)
                {
                    if (_Gui == null)
                        throw;
                    _Gui.HandleOpenProjectException(filename, rae);
                    return null;
                }
            }
            AddToRecentProjectFiles(filename);
            return SetProject(filename, backendProject);
        }

        /// <summary>
        /// Opens a project of the project server.
        /// </summary>
        public Project OpenProject(CSProjectFile file)
        {
            if (IsProjectOpen && !CloseProject())
                return null;
            IProject backendProject = null;
            try
            {
                backendProject = file.Open();
            }
            catch (Exception e)
            {
                HandleBackendException(e);
            }
            return SetProject(file.Filename, backendProject);
        }

        /// <summary>
        /// Opens a damaged project file, keeping every member that can be recovered.
        /// </summary>
        public Project OpenProjectWithRecovery(string filename)
        {
            if (IsProjectOpen && !CloseProject())
                return null;
            KeyValuePair<IProject, IProjectMember[]> recovered = new KeyValuePair<IProject, IProjectMember[]>();
            try
            {
                recovered = _InternalApplication.RecoverProject(filename);
            }
            catch (Exception e)
            {
                HandleBackendException(e);
            }
            AddToRecentProjectFiles(filename);
            Project project = SetProject(filename, recovered.Key, recovered.Value);
            if (ProjectMembersRecovered != null && recovered.Value != null)
            {
                string[] keys = new string[recovered.Value.Length];
                for (int i = 0; i < keys.Length; i++)
                    keys[i] = recovered.Value[i].Key;
                ProjectMembersRecovered(keys);
            }
            return project;
        }

        /// <summary>
        /// True if a project can be recovered from the file.
        /// </summary>
        public bool CanRecoverProject(string filename)
        {
            return _InternalApplication.CanRecoverProject(filename);
        }

        /// <summary>
        /// Converts a project of an older version into a new project file.
        /// </summary>
        public void ConvertRg6Project(string oldFilename, string newFilename)
        {
            if (IsProjectOpen && !CloseProject())
                return;
            IProject backendProject = null;
            try
            {
                backendProject = _InternalApplication.ConvertOldProject(oldFilename, newFilename);
            }
            catch (Exception e)
            {
                HandleBackendException(e);
            }
            AddToRecentProjectFiles(newFilename);
            SetProject(newFilename, backendProject);
        }

        Project SetProject(string filename, IProject backendProject, IProjectMember[] recovered = null)
        {
            _Project = new Project(this, filename, backendProject);
            _Project.Refresh();
            // A recovered layer stays loaded, as in the session that changed it: its last close
            // reverts it to the saved state (the bookmarks below open and close every layout, and
            // with it the layers of its maps). A recovered layout keeps its state by StoreRecovered.
            foreach (IProjectMember member in recovered ?? new IProjectMember[0])
                if (_Project.Layers[member.Key] != null)
                    _Project.LoadResource(_Project.Layers[member.Key]);
            _Project.LoadBookmarksFromProject();
            if (ProjectLoaded != null)
                ProjectLoaded();
            return _Project;
        }

        /// <summary>
        /// Closes the open project. Returns false when a handler or a plug-in vetoed.
        /// </summary>
        public bool CloseProject()
        {
            if (_Project == null)
                return true;
            if (BeforeCloseProject != null)
            {
                CancelEventArgs e = new CancelEventArgs(false);
                BeforeCloseProject(e);
                if (e.Cancel)
                    return false;
            }
            if (StartClosingProject != null)
                StartClosingProject();
            _PluginManager.ProjectClosing();
            if (!_Project.CloseResources())
                return false;
            _Project.Close();
            _Project = null;
            if (ProjectClosed != null)
                ProjectClosed();
            return true;
        }

        /// <summary>
        /// Adds a file to the recent projects of the settings.
        /// </summary>
        public void AddToRecentProjectFiles(string filename)
        {
            _Settings.AddToRecentProjects(filename);
            if (RecentProjectFilesChanged != null)
                RecentProjectFilesChanged();
        }

        /// <summary>
        /// Adds a data file to the recent data files of the settings.
        /// </summary>
        public void AddToRecentDataFiles(string filename)
        {
            _Settings.AddToRecentDataFiles(filename);
        }

        /// <summary>
        /// Sets the default printer on the print document.
        /// </summary>
        public void SetDefaultPrinter()
        {
            _PrintDocument.PrinterSettings = new PrinterSettings();
        }

        /// <summary>
        /// Lets the backend free memory it can do without.
        /// </summary>
        public void MemoryCleanup()
        {
            _InternalApplication.MemoryCleanup();
        }

        /// <summary>
        /// Orders the layers like the automatic layer order of the backend.
        /// </summary>
        public void SortLayers(Layer[] layers)
        {
            ILayer[] backendLayers = new ILayer[layers.Length];
            for (int i = 0; i < layers.Length; i++)
                backendLayers[i] = layers[i].InternalLayer;
            _InternalApplication.OrderLayers(backendLayers);
            Layer[] sorted = (Layer[])layers.Clone();
            for (int i = 0; i < backendLayers.Length; i++)
                layers[i] = Array.Find(sorted, l => l.InternalLayer == backendLayers[i]);
        }

        /// <summary>
        /// Gets the metadata the background projects hold for a layer name.
        /// </summary>
        public IDictionary<string, string> GetLayerMetaData(string layerName)
        {
            return _InternalApplication.GetLayerMetadata(layerName);
        }

        /// <summary>
        /// Gets the layers of the background projects that provide background data (the external
        /// data beside the open project's own layers), of the given types.
        /// </summary>
        public Layer[] GetExternalDataLayers(LayerType[] types)
        {
            List<Layer> result = new List<Layer>();
            if (_Project == null)
                return result.ToArray();
            foreach (BackgroundProject bp in _BackgroundProjectTree.AvailableBackgroundProjects)
                foreach (Layer layer in bp.Layers)
                {
                    if (Array.IndexOf(types, layer.Type) >= 0 && layer.Metadata.ContainsKey("LayerProvidesBackgroundData")
                        && layer.Metadata["LayerProvidesBackgroundData"].ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("true"))
                        result.Add(layer);
                }
            return result.ToArray();
        }

        /// <summary>
        /// Creates a projection from its code.
        /// </summary>
        public Projection CreateProjection(string code)
        {
            return new Projection(_InternalApplication.CreateProjection(Projection.ToByteCode(code)));
        }

        /// <summary>
        /// Gets the layer export formats the backend offers.
        /// </summary>
        public LayerExportFormat[] GetAvailableLayerExportFormats()
        {
            IExportFilter[] filters = _InternalApplication.ExportFilters;
            LayerExportFormat[] formats = new LayerExportFormat[filters.Length];
            for (int i = 0; i < filters.Length; i++)
                formats[i] = new LayerExportFormat(this, filters[i]);
            return formats;
        }

        /// <summary>
        /// Gets the default layer export format (the first the backend offers).
        /// </summary>
        public LayerExportFormat GetDefaultLayerExportFormat()
        {
            IExportFilter[] filters = _InternalApplication.ExportFilters;
            return filters.Length == 0 ? null : new LayerExportFormat(this, filters[0]);
        }
        #endregion

        #region templates
        /// <summary>True if the file can be imported as a layer template.</summary>
        public bool CanImportTemplate(string filename)
        {
            return _InternalApplication.CanImportAny(new string[] { filename });
        }

        /// <summary>True if at least one of the files can be imported as a layer template.</summary>
        public bool CanImportAnyTemplateOf(string[] filenames)
        {
            return _InternalApplication.CanImportAny(filenames);
        }

        /// <summary>Gets a layer template file by its path.</summary>
        public TemplateFile GetTemplateFile(string filePath)
        {
            ITemplateFile file = _InternalApplication.GetTemplateFile(filePath);
            return file == null ? null : new TemplateFile(file);
        }

        /// <summary>Gets the layer name of a template file, or null.</summary>
        public string GetLayerNameOfTemplateFile(string filePath)
        {
            try
            {
                ITemplateFile file = _InternalApplication.GetTemplateFile(filePath);
                return file == null ? null : new TemplateFile(file).Name;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>True if the stream holds a layout template; gives its name and size.</summary>
        public bool IsLayoutTemplate(Stream stream, out string name, out Size size)
        {
            return _InternalApplication.IsLayoutTemplate(stream, out name, out size);
        }
        #endregion

        #region Gui forwarding
        internal bool GuiManager_EnableLayoutRefresh(Layout layout, bool enable)
        {
            return _Gui != null && _Gui.EnableLayoutRefresh(layout, enable);
        }

        internal void GuiManager_SetResourceVisible(ProjectResource resource, bool visible)
        {
            if (_Gui != null)
                _Gui.SetResourceVisible(resource, visible);
        }

        /// <summary>
        /// Hands the toolbar state the Gui has just applied to its own tools on to the plug-ins,
        /// so they apply their own rules last.
        /// </summary>
        public void UpdatePluginToolbarState(MenuToolState state)
        {
            Raise_guiToolbarStateUpdated(state);
        }

        public bool IsPluginLoaded(Guid guid)
        {
            return _PluginManager.IsLoaded(guid);
        }

        internal void BackgroundProjectTreeRefreshed()
        {
            if (AfterRefreshBackgroundProjectsForMapUpdates != null)
                AfterRefreshBackgroundProjectsForMapUpdates();
        }

        internal void OnLayoutSizeChanged(Layout layout)
        {
            if (LayoutSizeChanged != null)
                LayoutSizeChanged(layout);
        }

        internal void OnPageSizeChanged(Layout layout, Page page)
        {
            if (PageSizeChanged != null)
                PageSizeChanged(page);
        }
        #endregion
    }
}
