using System;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Presentation that draws the values of a column as a grid of cells.
    /// </summary>
    public class GridPresentation : Presentation
    {
        /// <summary>
        /// Built only inside the library and registered with the base as type Grid.
        /// </summary>
        internal GridPresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations)
            : base(ml, ilr, LayerPresentationType.Grid, presentations)
        {
        }

    }
}
