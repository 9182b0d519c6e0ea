using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api.Import
{
    /// <summary>
    /// Called with the entered user name and password. It returns a string array to the data
    /// source.
    /// </summary>
    public delegate string[] CredentialsDelegate(string user, string password);

    /// <summary>
    /// Data sources implement this interface to request and supply
    /// login credentials
    /// </summary>
    public interface ICredentialsDataSource
    {
        /// <summary>
        /// Set by the host so the data source can ask for credentials when it needs them.
        /// </summary>
        CredentialsDelegate CredentialsDelegate { get; set; }
        bool SaveCredentials { get; set; }  
    }

    

    /// <summary>
    /// All import plugins must create an ImportDataSourceFactory
    /// implementing this interface
    /// </summary>
    public interface IImportDataSourceFactory : IDisposable
    {
        /// <summary>
        /// Name of the importer displayed in the GUI
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Unique identifier of the importer
        /// </summary>
        Guid Guid { get; }
    
        /// <summary>
        /// Type of the datasource the ImportDataSourceFactory creates
        /// Should match the result of datasource.GetType().Name
        /// </summary>
        string Type { get; }

        /// <summary>
        /// Creates an import data source
        /// </summary>
        /// <param name="owner">The parent window for configuration pop ups or null</param>
        /// <returns>The data source of null if it couldn't be created</returns>
        IImportDataSource CreateDataSource(IWin32Window owner);
        
        /// <summary>
        /// Creates a control that allows configuration of this data source
        /// Must implement IDataSourceConfigurationControl
        /// </summary>
        Control CreateConfigurationControl(IImportDataSource dataSource);

        /// <summary>
        /// This method is called by RegioGraph before any other method on the factory is called. 
        /// It allows the importer to get access to RegioGraphs public interface.
        /// </summary>
        /// <param name="application"></param>
        void SetApplication(RegioApplication application);
    }

    public interface IImportSettingsControl
    {
        event EventHandler SourcePreviewNeeded;
        /// <summary>
        /// The result of this property is undefined before the datasource became attached/shown
        /// by the configuration control
        /// </summary>
        IImportDataSource DataSource { get; set; }       
    }

    /// <summary>
    /// The importer datasource factory can implement this interface to get initialized
    /// </summary>
    public interface IInitializableDataSource
    {
        /// <summary>
        /// Passes in the importer and the currently active layer, which may be null when no layer
        /// is active.
        /// </summary>
        void Initialize(DataImporter dataImporter, Layer activeLayer);
    }

    /// <summary>
    /// This enum is obsolete. Use LayerImportMatching instead.
    /// </summary>
    public enum MatchType
    {
        // Other versions' names of these values, which callers in this code use:
        ExactSaveErrors = Exact,
        /// <summary>
        /// Numbers match LayerImportMatching member for member, so existing stored values still
        /// convert by a numeric cast.
        /// </summary>
        Exact = 0,
        ChooseNext = 1,
        Next = ChooseNext,
        ChoosePrev = 2,
        Previous = ChoosePrev,
        Prev = ChoosePrev,
        ChooseNearest = 3,
        Nearest = ChooseNearest
    }

}
