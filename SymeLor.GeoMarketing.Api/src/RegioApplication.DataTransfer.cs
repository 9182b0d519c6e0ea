using System.Collections.Generic;
using System.Globalization;

namespace SymeLor.GeoMarketing.Api
{
    public partial class RegioApplication
    {
        /// <summary>
        /// Gets the background-project layers that data can be distributed over (street points):
        /// those whose metadata flag "LayerProvidesDataDistribution" reads "true" in any letter case.
        /// </summary>
        public Layer[] GetDataTransferLayers()
        {
            List<Layer> ret = new List<Layer>();
            foreach (BackgroundProject p in BackgroundProjectTree.AvailableBackgroundProjects)
            {
                foreach (Layer l in p.Layers)
                {
                    if (l.Metadata != null && l.Metadata.ContainsKey("LayerProvidesDataDistribution") && l.Metadata["LayerProvidesDataDistribution"].ToLower(CultureInfo.InvariantCulture).Equals("true"))
                        ret.Add(l);
                }
            }
            return ret.ToArray();
        }
    }
}
