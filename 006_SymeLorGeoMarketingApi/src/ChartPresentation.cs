using System;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Presentation that draws a chart for each object.
    /// </summary>
    public class ChartPresentation : Presentation
    {
        /// <summary>
        /// Built only inside the library and registered with the base as type Charts.
        /// </summary>
        internal ChartPresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations)
            : base(ml, ilr, LayerPresentationType.Charts, presentations)
        {
        }

        /// <summary>
        /// Number of columns a chart type needs, 0 when it takes any number. Scaled symbols show
        /// one value each; Klaiber charts compare two values.
        /// </summary>
        public static int GetRequiredColumnCountStatic(ChartType type, bool singleObjects)
        {
            switch (type)
            {
                case ChartType.ScaledSymbol:
                case ChartType.ScaledCube:
                case ChartType.ScaledSphere:
                    return 1;
                case ChartType.Klaiber2D:
                case ChartType.Klaiber3D:
                    return 2;
                default:
                    return 0;
            }
        }
    }
}
