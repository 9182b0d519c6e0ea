using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Backend;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    /// <summary>
    /// Daten für das Zeichnen von Straßenkreuzungen
    /// </summary>
    /// <see cref="LayoutElementStreetRenderer" />
    internal class StreetCrossingData
    {
        /// <summary>
        /// Liste der Koordinaten von <see cref="StreetCrossings" /> in 10**7 Integerkoordinaten (AllClipBox) in denen das <see cref="LayoutElementStreetRenderer" />
        /// aktuell gerendert wird,
        /// der Bool-Parameter bedeutet nichts, Dictionary wird wegen der komplexitätsschonenden <see cref="Dictionary.ContainsKey" />-Methode verwendet statt HashSet
        /// <remarks>
        /// Point.X = Longitude
        /// Point.Y = Latitude
        /// </remarks>
        /// </summary>
        public Dictionary<Point, bool> GeoCrossingPoints = new Dictionary<Point, bool>();

        /// <summary>
        /// Liste der Koordinaten von <see cref="StreetCrossings" /> in 10**7 Integerkoordinaten (AllClipBox) in denen das <see cref="LayoutElementStreetRenderer" />
        /// aktuell gerendert wird,
        /// der Bool-Parameter bedeutet nichts, Dictionary wird wegen der komplexitätsschonenden <see cref="Dictionary.ContainsKey" />-Methode verwendet statt HashSet
        /// </summary>
        public Dictionary<Point, bool> LayoutCrossingPoints = new Dictionary<Point, bool>();
    }
}
