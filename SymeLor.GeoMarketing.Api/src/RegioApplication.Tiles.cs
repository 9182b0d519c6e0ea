using System.Collections.ObjectModel;

namespace SymeLor.GeoMarketing.Api
{
    public partial class RegioApplication
    {
        /// <summary>
        /// Gets the providers of online map tiles the program has. None are configured.
        /// </summary>
        public ReadOnlyCollection<ITileProvider> TileProviders
        {
            get { return new ReadOnlyCollection<ITileProvider>(new ITileProvider[0]); }
        }
    }
}
