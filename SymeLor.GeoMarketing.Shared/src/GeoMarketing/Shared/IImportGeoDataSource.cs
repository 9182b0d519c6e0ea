using System.Collections.Generic;
using System.Drawing;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// An import source whose rows come with geometry: each row's values with its parts, each
    /// part a list of points.
    /// </summary>
    public interface IImportGeoDataSource : IImportDataSource
    {
        LayerType GeometryType { get; }

        IEnumerable<KeyValuePair<object[], Point[][]>> GetGeoData();
    }
}
