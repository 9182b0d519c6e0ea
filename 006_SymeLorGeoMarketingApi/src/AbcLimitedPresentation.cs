using System;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Presentation that draws ABC classes of a column limited by the values of a second column.
    /// </summary>
    public class AbcLimitedPresentation : Presentation
    {
        /// <summary>
        /// Built only inside the library and registered with the base as type AbcLimited.
        /// </summary>
        internal AbcLimitedPresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations)
            : base(ml, ilr, LayerPresentationType.AbcLimited, presentations)
        {
        }

    }
}
