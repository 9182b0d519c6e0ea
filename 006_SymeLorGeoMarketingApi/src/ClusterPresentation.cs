using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Presentation Cluster (point layers). The backend offers no cluster renderer, so
    /// <see cref="Presentations.Cluster"/> refuses it and answers null.
    /// </summary>
    public class ClusterPresentation : Presentation
    {
        private ClusterPresentationDescription _description = new ClusterPresentationDescription();

        internal ClusterPresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations) : base(ml, ilr, LayerPresentationType.Cluster, presentations) { }

        /// <summary>
        /// Initialize Presentation Cluster
        /// </summary>
        public void Initialize(ClusterPresentationDescription description)
        {
            _description = description.DeepClone();
        }

        /// <summary>
        /// Get the Cluster description
        /// </summary>
        public ClusterPresentationDescription GetData()
        {
            return _description.DeepClone();
        }

        /// <summary>
        /// True if the clusters count their elements or the cluster column is a numeric column
        /// of the layer.
        /// </summary>
        public bool IsColumnValid()
        {
            string key = _description.ClusterColumnKey;
            return key == "-2147483648" || (MapLayer.Layer.Columns[key] != null && MapLayer.Layer.Columns[key].IsNumeric);
        }

        /// <summary>
        /// Fills the default legend texts into the description and returns it: as in the other
        /// legends the title names the column (none for element counts) and the subtitle the
        /// layer.
        /// </summary>
        public ClusterPresentationDescription SetDefaultLegendStrings(ClusterPresentationDescription description)
        {
            Column column = MapLayer.Layer.Columns[description.ClusterColumnKey];
            description.LegendTitle = column != null ? column.Name : "";
            description.LegendSubTitle = MapLayer.Layer.Name;
            description.LegendSinglePointSymbolLabel = ApiStrings.ClusterLegend_SinglePointSymbol;
            description.LegendClusterSymbolLabel = ApiStrings.ClusterLegend_ClusterSymbol;
            return description;
        }
    }
}
