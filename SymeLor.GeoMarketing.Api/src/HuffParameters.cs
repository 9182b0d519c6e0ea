/*
 * Mutable value type that bundles the columns, reference project, routing, function, colour,
 * projection, unit and scenario settings of a Huff calculation into one value. It holds only
 * public fields and does no checking of its own, so any consistency between them is up to the code
 * that fills and reads it.
 */
namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// An unset instance holds null in every reference and array field and zero in RoutingLimit,
    /// Lambda and Factor. Copying the struct copies the array references, so both copies then share
    /// the same Colors, AbsoluteColumns, NewLocations and ClosingLocationIndices arrays.
    /// </summary>
    public struct HuffParameters
    {
        public Column SourceNameColumn;
        public Column AttractionColumn;
        public Column PotentialColumn;
        public Column CompetitionColumn;
        public Shared.Huff.CalculationMethods CalculationMethod;
        public BackgroundProject ReferenceProject;
        public Column[] AbsoluteColumns;
        public string RouteCouplingKey;
        public Shared.SpeedProfile SpeedProfile;
        public float RoutingLimit;
        public Shared.Huff.HuffFunctions FunctionType;
        public float Lambda;
        public float Factor;
        public System.Drawing.Color[] Colors;
        public Projection Projection;
        public string DistanceUnitString;
        public GeoLengthUnit GeoLengthUnit;
        public Shared.Huff.RepresentationType RepresentationType;
        public string ScenarioName;
        public string OwnLocationsString;
        public Shared.Huff.HuffWhatIfLocation[] NewLocations;
        public int[] ClosingLocationIndices;
        public string LocationsLayerName;
    }
}
