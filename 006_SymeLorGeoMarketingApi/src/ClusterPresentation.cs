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
    }
}
