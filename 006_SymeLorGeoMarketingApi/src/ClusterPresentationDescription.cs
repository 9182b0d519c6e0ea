using System;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Presentation description for cluster maps of point layers. It is a class, so a cache
    /// lookup can answer null when it holds no description for a layer.
    /// </summary>
    [Serializable]
    public class ClusterPresentationDescription
    {
    }
}
