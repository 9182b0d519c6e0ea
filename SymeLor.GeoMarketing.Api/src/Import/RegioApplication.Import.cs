using System.Collections.Generic;
using SymeLor.GeoMarketing.Api.Import;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// The import members of the application: the data importer and the additional data sources
    /// that the import wizard offers beside text, database and clipboard.
    /// </summary>
    public partial class RegioApplication
    {
        List<IImportDataSourceFactory> _ImportDataSourceFactories;

        /// <summary>Creates a new data importer on this application.</summary>
        public DataImporter CreateDataImporter()
        {
            return new DataImporter(this);
        }

        /// <summary>
        /// Gets the factories of the additional import data sources. Plug-ins add their own
        /// factories; the first one creates an empty layer as data source.
        /// </summary>
        public List<IImportDataSourceFactory> ImportDataSourceFactories
        {
            get
            {
                if (_ImportDataSourceFactories == null)
                {
                    LayerDataSourceFactory layerFactory = new LayerDataSourceFactory();
                    layerFactory.SetApplication(this);
                    _ImportDataSourceFactories = new List<IImportDataSourceFactory> { layerFactory };
                }
                return _ImportDataSourceFactories;
            }
        }
    }
}
