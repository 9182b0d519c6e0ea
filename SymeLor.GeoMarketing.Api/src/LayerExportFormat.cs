using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// A format in which to export a layer
	/// </summary>
	public class LayerExportFormat
	{
		private RegioApplication _RegioApplication;

		/// <summary>
		/// The file filter in FileName|*.ext|FileName|*.ext2|* format to be
		/// used in common file dialogs
		/// </summary>
		public string FileFilter
		{
            // All members delegate to the wrapped export filter, so values reflect the filter's
            // current state. The filter gives its bare pattern ("*.shp"); the dialog's pair is
            // the format's name with it.
            get { return _ExportFilter.Name + " (" + _ExportFilter.FileFilter + ")|" + _ExportFilter.FileFilter; }
		}

        /// <summary>
        /// Determines whether the provided layer may be exported by this format
        /// </summary>
        /// <param name="maplayer">maplayer to export</param>
        /// <returns>true if the layer may be exported</returns>
        public bool CanExport(MapLayer maplayer)
        {
            // The check is made against the backend layer behind the wrapper. A null maplayer
            // throws here.
            return _ExportFilter.CanExport(maplayer.BackendMapLayer);
        }

        /// <summary>
        /// Determines whether the provided layer may be exported by this format
        /// </summary>
        /// <param name="layer">layer to export</param>
        /// <returns>true if the layer may be exported</returns>
        public bool CanExport(Layer layer)
        {
            return _ExportFilter.CanExport(layer.BackendLayer);
        }

        /// <summary>
        /// Gets whether hierarchies (zone hierarchies/streets) are included (true) or suppressed
        /// </summary>
        public bool HierarchiesSupported
        {
            get { return _ExportFilter.SupportsHierarchies; }
        }

        /// <summary>
        /// Gets whether corresponding streams are exported along with the layer 
        /// </summary>
        public bool StreamsSupported
        {
            get { return _ExportFilter.SupportsStreams; }
        }

        /// <summary>
        /// Returns true if the layer export in this format should use the default 
        /// layer export format by auto-selection of the format
        /// </summary>
        public bool IsDefault
        {
            get { return _ExportFilter.IsDefault; }
        }


        private SymeLor.GeoMarketing.Interfaces.IExportFilter _ExportFilter;

        /// <summary>
        /// Creates a wrapper for the given export filter.
        /// </summary>
        /// <param name="app">The application</param>
        /// <param name="ExportFilter">The filter to wrap</param>
        internal LayerExportFormat(RegioApplication app, IExportFilter ExportFilter)
		{
			// The application reference is stored only and is not used by any member of this
			// class.
			_RegioApplication =app;
			_ExportFilter = ExportFilter;
		}

        /// <summary>
        /// The internal filter being wrapped
        /// </summary>
        internal SymeLor.GeoMarketing.Interfaces.IExportFilter InternalFilter
        {
            get { return _ExportFilter; }
        }

        /// <summary>
        /// The name of the format
        /// </summary>
        public string Name
        {
            get { return _ExportFilter.Name; }
        }

		}

		}
