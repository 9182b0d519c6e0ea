using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Xml;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.Interfaces.Editor;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// Represents the actually running GeoMarketing program.
    /// </summary>
    public interface IBackend : IDisposable, IProgress
    {
        /// <summary>
        /// Creates a new project interface from an existing project file
        /// </summary>
        IProject OpenProject(string filename);

        /// <summary>
        /// Creates a new project interface from an existing project file
        /// </summary>
        IProject OpenProject(string filename, bool readOnly);

        /// <summary>
        /// Checks whether a project can be recovered from the specified file
        /// </summary>
        /// <returns>true, if a project within this file would be recoverable</returns>
        bool CanRecoverProject(string filename);

        /// <summary>
        /// Recovers as many project elements as can be recovered from the specified file.
        /// </summary>
        /// <param name="filename">file to recover</param>
        /// <returns>recovered members</returns>
        KeyValuePair<IProject, IProjectMember[]> RecoverProject(string filename);

        /// <summary>
        /// Creates a new project interface from a nonexistent project file.
        /// </summary>
        IProject CreateProject(string filename);

        /// <summary>
        /// Creates a new huff interface.
        /// </summary>
        /// <returns>The created object.</returns>
        IHuff CreateHuff();

        /// <summary>
        /// Turns an older project file into a new one at the new path and returns the opened
        /// result.
        /// </summary>
        IProject ConvertOldProject(string oldFilename, string newFilename);

        /// <summary>
        /// Saves all opened projects
        /// </summary>
        void SaveAll();

        /// <summary>
        /// A list of reference projects. Returns an empty list if no reference projects could be found
        /// (obsolete, no longer used).
        /// </summary>
        IProject[] ReferenceProjects { get; }

        /// <summary>
        /// A list of reference projects that have a valid <see cref="IProject.Overview"/> layer.
        /// (obsolete, no longer used).
        /// </summary>
        IEnumerable<IProject> ReferenceProjectsWithOverview { get; }

        /// <summary>
        /// Search for reference projects (obsolete, no longer used).
        /// </summary>
        void InitReferenceProjects(string path);

        /// <summary>
        /// Searches for overview projects (obsolete, no longer used).
        /// </summary>
        bool InitOverviewProject(string filename);

        /// <summary>
        /// Adds a reference project from the given file path (obsolete, no longer used).
        /// </summary>
        void AddReferenceProject(string filename);

        /// <summary>
        /// Creates a nested dictionary with all mixins in all reference projects. 
        /// The dictionary maps project names to dictionaries of key / string value pairs.
        /// </summary>
        IDictionary<string, string> CreateGlobalMixinList();

        /// <summary>
        /// Retrieves the available projections. All projections are lazy-initialized
        /// (obsolete, no longer used).
        /// </summary>
        IProjectionFactory[] ProjectionFactories { get; }

        /// <summary>
        /// Creates a projection object from a string (obsolete).
        /// </summary>
        unsafe IProjection CreateProjection(byte* projectionCode);

        /// <summary>
        /// Creates a projection object from a string.
        /// </summary>
        IProjection CreateProjection(byte[] projectionCode);

        /// <summary>
        /// Gets the root folder for project templates
        /// (obsolete, no longer used - folder now specified within wizard call).
        /// </summary>
        ITemplateFolder TemplateRoot { get; }
 
        /// <summary>
        /// Sets the base path for project templates
        /// (obsolete, no longer used - path is now specified within wizard call).
        /// </summary>
        void SetTemplateRootDir(string path);

        /// <summary>
        /// Whether layout elements are shifted underneath a table.
        /// </summary>
        bool ShiftElementsUnderTable { get; set; }

        /// <summary>
        /// True if at least one of the given paths can be imported.
        /// </summary>
        bool CanImportAny(string[] paths);

        bool CanImport(Stream stream);

        IProjectFSFolder ProjectRoot { get; }

        /// <summary>
        /// True when the backend runs against a server rather than local files.
        /// </summary>
        bool IsClientServer { get; }

        /// <summary>
        /// Replaces the user interface string table.
        /// </summary>
        void SetStrings(StringTabItem[] strings);

        void SetLayerAutosortOrder(string[] sortKeys);

        void SetUserAppDataPath(string path);

        IExportFilter[] ExportFilters { get; }

        IImportFilter[] ImportFilters { get; }

        /// <summary>
        /// Checks whether the stream is a layout template. If so, it returns the template's name
        /// and size through the out parameters.
        /// </summary>
        bool IsLayoutTemplate(Stream stream, out string name, out Size layoutSize);

        IDistrictFacade DistrictFacade { get; }

        IEditorFacade EditorFacade { get; }

        /// <summary>
        /// Indices found in the background and available for geocoding, routing and go-to searches.
        /// </summary>
        IGeocoder[] BackgroundGeocoders { get; }

        IIPGeocoder[] BackgroundIPGeocoders { get; }

        IRoutingIndex[] BackgroundRoutingIndices { get; }

        IRouteCouplingIndex[] BackgroundRouteCouplingIndices { get; }

        IGoToIndex[] BackgroundGoToIndices { get; }

        IRelation[] ActiveRelations { get; }

        /// <summary>
        /// Relations that involve the given layer.
        /// </summary>
        IRelation[] GetLayerRelations(ILayer layer);

        /// <summary>
        /// Every chain of relations that leads from one layer to another. Each inner array is one
        /// path.
        /// </summary>
        IRelation[][] GetRelationPaths(ILayer fromLayer, ILayer toLayer);

        string[] GetActiveDataColumnNames(IRoutingIndex[] routingIndices);

        IDictionary<string, string> GetLayerMetadata(string layerName);

        void OrderLayers(ILayer[] layers);

        void OrderMixins(string[] metadataKeys);

        /// <summary>
        /// Queues work to run off the calling thread.
        /// </summary>
        void QueueAction(WaitCallback action);

        void CleanupCache();

        /// <summary>
        /// Cache entries by name, each with a pair of int figures.
        /// </summary>
        List<KeyValuePair<string, PairOf<int>>> GetCacheStatus();

        void MemoryCleanup();

        /// <summary>
        /// Called before shutdown so that pending work can finish.
        /// </summary>
        void PrepareShutdown();

        DrawCacheStrategy DrawCacheStrategy
        {
            get;
            set;
        }

        AccessCheckStrategy AccessCheckStrategy
        {
            get;
            set;
        }

        IDataImporter CreateDataImporter();

        /// <summary>
        /// Used to marshal callbacks back onto the main thread.
        /// </summary>
        MarshalToMainThreadDelegate AsyncMarshalDelegate { get; set; }

        void AddSkin(XmlDocument document);

        IEnumerable<SkinDescription> AvailableSkins { get; }

        /// <summary>
        /// Temporary stream for cache data. The caller disposes it.
        /// </summary>
        Stream CreateTempCacheStream();

        bool PrefetchEnabled { get; set; }

        /// <summary>
        /// Looks up a template file by path.
        /// </summary>
        ITemplateFile GetTemplateFile(string filePath);
    }
}
