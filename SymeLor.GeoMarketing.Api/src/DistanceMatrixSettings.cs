using SymeLor.GeoMarketing.Api.Routing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// holds setting for <see cref="ApiMethods.CreateDistanceMatrix"/>, can be created by <see cref="CreateDefault"/>
	/// </summary>
	public struct DistanceMatrixSettings
	{
		/// <summary>
		/// use airline distances when routing fails?
		/// </summary>
		public bool UseAirLineDistance;
		/// <summary>
		/// the array to use for routing, when not initialized <see cref="ApiMethods.CreateDistanceMatrix"/> will use <see cref="ApiMethods.RoutingProviders"/>
		/// </summary>
		public IRoutingProvider[] RoutingProviders;
		/// <summary>
		/// the speed profile to use for routing
		/// </summary>
		public SpeedProfile SpeedProfile;
		/// <summary>
		/// distance limit that has to be reached before the distance matrix is enlarged automatically
		/// </summary>
		public float RoutingLimit;
		/// <summary>
		/// `true` for the fastest, `false` for the shortest route
		/// </summary>
		public bool FastestRoutes;
		/// <summary>
		/// only routing the nearest location/customer
		/// </summary>
		public bool OnlyNearestTarget;
		/// <summary>
		/// key of the dependent layer in <see cref="LayerCollection"/>
		/// </summary>
		public string CustomerLayerKey;
		/// <summary>
		/// column index or key, which is used to match locations and customers which lay on the same spot
		/// </summary>
		public string MatchingColumnKeyCustomer;
		/// <summary>
		/// column index or key, which is used to match locations and customers which lay on the same spot
		/// </summary>
		public string MatchingColumnKeyLocation;
		/// <summary>
		/// key of the new created result layer
		/// </summary>
		public string ResultLayerKey;
		/// <summary>
		/// column index or key, where the value for the optimized distance is stored
		/// </summary>
		public string OptimizedDistanceColumnKey;
		/// <summary>
		/// column index or key, where the value for the dependent distance is stored
		/// </summary>
		public string DependentDistanceColumnKey;
		/// <summary>
		/// column index or key, whose value represents each location in the distance matrix (besides the id)
		/// </summary>
		public string LocationNameColumnKey;
		/// <summary>
		/// column index or key, whose value represents each customer in the distance matrix (besides the id)
		/// </summary>
		public string CustomerNameColumnKey;
		/// <summary>
		/// create an Excel file?
		/// </summary>
		public bool ExportExcel;
		/// <summary>
		/// path of the Excel file
		/// </summary>
		public string ExcelPath;
		/// <summary>
		/// draw the routes?
		/// </summary>
		public bool ExportPdf;
		/// <summary>
		/// path of the PDF file
		/// </summary>
		public string PdfPath;
		/// <summary>
		/// create a CSV file with matrix layout
		/// </summary>
		public bool ExportCSVMatrix;
		/// <summary>
		/// create a CSV file with list layout
		/// </summary>
		public bool ExportCSVList;
		/// <summary>
		/// path of the CSV file
		/// </summary>
		public string CSVPath;
		/// <summary>
		/// pdf report name
		/// </summary>
		public string PdfReportName;
		/// <summary>
		/// table name of the optimized
		/// </summary>
		public string OptimizedTableName;
		/// <summary>
		/// table name of the dependent
		/// </summary>
		public string DependentTableName;
		/// <summary>
		/// use which length unit when printing the route lengths
		/// </summary>
		public GeoLengthUnit ExportLengthUnit;
		/// <summary>
		/// capution of route length to PDF and Excel
		/// {0} is length unit, {1} is HH, {2} is MM, {3} is km
		/// </summary>
		public string[] ExportLengthUnitStrings;
		/// <summary>
		/// take only selected into the result table?
		/// </summary>
		public bool OnlySelected;
		/// <summary>
		/// route, or draw simple lines between locations and customers?
		/// </summary>
		public bool DrawRoutedLines;
		/// <summary>
		/// how many pages for table numbering
		/// </summary>
		public string PageNumberingString;
		/// <summary>
		/// print creation user, timestamp and copyright string on PDF?
		/// </summary>
		public string CreationText;
		/// <summary>
		/// By default the distance matrix calculates distances between every source cluster and its target cluster. Because that might 
		/// be a lot of routing requests it can be disabled by setting this value to false. This requires both input layers to be  
		/// non-clustered layers, for both layers(!) a column key has to be set. Then for every row in the column the distance is 
		/// calculated. 
		/// </summary>
		public bool UseTriangulation;

		/// <summary>
		/// The maximum count of columns in a PDF table.
		/// </summary>
		public int PdfColumnNumberPerTable;

		/// <summary>
		/// Defaults to false in CreateDefault.
		/// </summary>
		public bool IsNewLayer;

		/// <summary>
		/// creates default settings
		/// </summary>
		public static DistanceMatrixSettings CreateDefault()
		{
			// A struct, so every field starts at its zero value; all fields are still set
			// explicitly below so the defaults are visible in one place.
			DistanceMatrixSettings settings = new DistanceMatrixSettings();

			// Routing failures fall back to straight-line distances instead of leaving gaps in the
			// table.
			settings.UseAirLineDistance = true;
			// Column keys are strings holding an index or a key; int.MinValue as text is the value
			// used here for every column key that is not yet chosen.
			settings.DependentDistanceColumnKey = int.MinValue.ToString();
			settings.DependentTableName = null;
			settings.ExcelPath = null;
			settings.ExportExcel = false;
			settings.ExportPdf = false;
			settings.ExportCSVMatrix = false;
			settings.ExportCSVList = false;
			settings.FastestRoutes = true;
			settings.MatchingColumnKeyLocation = int.MinValue.ToString();
			settings.MatchingColumnKeyCustomer = int.MinValue.ToString();
			settings.OnlyNearestTarget = true;
			settings.OptimizedDistanceColumnKey = int.MinValue.ToString();
			settings.OptimizedTableName = null;
			settings.PdfPath = null;
			settings.CSVPath = null;
			settings.PdfReportName = null;
			// Empty rather than null, unlike the paths and table names, which stay null until an
			// export is enabled.
			settings.ResultLayerKey = "";
			// Routing continues up to this distance before the matrix is enlarged automatically;
			// the unit is not stated here.
			settings.RoutingLimit = 50.0f;
			// Left null so CreateDistanceMatrix falls back to ApiMethods.RoutingProviders.
			settings.RoutingProviders = null;
			settings.LocationNameColumnKey = int.MinValue.ToString();
			settings.SpeedProfile = new SpeedProfile();
			settings.CustomerLayerKey = "";
			settings.CustomerNameColumnKey = int.MinValue.ToString();
			settings.ExportLengthUnit = GeoLengthUnit.Kilometer;
			// Entries line up with the placeholders documented on ExportLengthUnitStrings: the
			// unit caption, then the hour, minute and kilometre labels. Callers replacing the
			// array should keep that order and count of four.
			settings.ExportLengthUnitStrings = new string[] { "Einheit: {0}", "h", "min", "km"};
			settings.PageNumberingString = "";
			settings.CreationText = "";
			settings.OnlySelected = false;
			settings.DrawRoutedLines = false;
			// True keeps the cluster-to-cluster calculation; setting false requires non-clustered
			// input layers and column keys on both layers.
			settings.UseTriangulation = true;
			// Caps the number of columns in each PDF table.
			settings.PdfColumnNumberPerTable = 10;
			settings.IsNewLayer = false;
			return settings;
		}
	}
}
