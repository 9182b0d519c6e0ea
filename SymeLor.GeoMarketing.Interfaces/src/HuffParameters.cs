/*
 * Collects in one object the settings for a calculation chosen by HuffFunctions and
 * CalculationMethods. These cover source and potential columns, locations to add and indices of
 * locations to close, routing settings, Lambda and Factor, and the names of the layers, columns
 * and captions to produce. It has only public fields and the default constructor, so every
 * reference field starts null and every number zero until a caller sets it.
 */
using SymeLor.GeoMarketing.Shared.Huff;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	public class HuffParameters
	{
		public IColumn SourceNameColumn;
		public IColumn AttractionColumn;
		public IColumn CompetitionColumn;
		public string OwnLocationsString;
		public IColumn PotentialColumn;
		public HuffWhatIfLocation[] NewLocations;
		/// <summary>
		/// The indices are stored as given, and nothing here checks them against any list.
		/// </summary>
		public int[] ClosingLocationIndices;
		public IProject ReferenceProject;
		public IColumn[] AbsoluteColumns;
		public IRouteCouplingIndex RouteCouplingIndex;
		public SpeedProfile SpeedProfile;
		public float RoutingLimit;

		public HuffFunctions FunctionType;
		public float Lambda;
		public float Factor;
		public Color[] Colors;
		public string MarketShareLayerName;
		public string SalesZonesLayerName;
		public string OwnerColumnName;
		public string DistanceColumnName;
		public string CoverageLayerName;
		public string CoverageColumnName;
		public string AllocationLayerName;
		public string ProbabilityString;
		public string CompletePotentialString;
		public string AllocatedPotentialString;
		public string PotentialLossToMarket;
		public string PotentialWinFromMarket;
		public string ZoneAround;
		public string ZonesAround;
		public string Total;
		public string FolderName;
		public IProjection Projection;
		public string DistanceUnitString;
		public GeoLengthUnit GeoLengthUnit;
		public RepresentationType RepresentationType;
		public string NewLocationsLayerName;
		public string UnchangedLocationsLayerName;
		public string ClosingLocationsLayerName;
		public CalculationMethods CalculationMethod;

		/// <summary>
		/// The output names and captions from here on are plain strings with no default value.
		/// </summary>
		public string MarketShareChangesTo;
		public string MarketShareColumnName;
		public string MarketShareChangesColumnName;
		public string From;
		public string To;
		public string ReallocationSourceLayerName;
		public string ReallocationTargetLayerName;
		public string NettoChangesLayerName;
		public string NettoChangesColumnName;
		public string NegatedNettoChangesColumnName;
	}
}
