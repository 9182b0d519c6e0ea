using System;
using System.Collections.Generic;
using System.Drawing;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Shared.Huff;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// The Huff class provides functionality to calculate places' spread of power.
    /// The method implemented in this class is a classic concept in market analysis.
    /// </summary>
    public interface IHuff : IDisposable    
    {
		/// <summary>
		/// runs a Huff for the current layer etc. and returns the results.
		/// </summary>
		/// <param name="parameters"></param>
		/// <param name="result"></param>
		/// <returns></returns>
		bool RunWhatIfScenario(HuffParameters parameters, out HuffResult result);

		/// <summary>
		/// runs a Huff for the given layer etc. and returns the results.
		/// </summary>
		/// <param name="parameters"></param>
		/// <param name="result"></param>
		/// <returns></returns>
		bool RunHuff(HuffParameters parameters, out HuffResult result, bool extendLocationLayer);
		
		/// <summary>
        /// Gets or sets the location layer.
        /// </summary>
        /// <value>The location layer.</value>
        ILayer LocationLayer
        {
            // The Huff run reads locations from this layer. The name, attractivity and competition
            // columns below are expected to be columns of this layer.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the location name column.
        /// </summary>
        /// <value>The location name column.</value>
        IColumn LocationNameColumn
        {
            // Names from this column identify each location in the created layers and reports.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the location attractivity column.
        /// </summary>
        /// <value>The location attractivity column.</value>
        IColumn LocationAttractivityColumn
        {
            // Holds the attractivity weight that the Huff model gives each location.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the location competition column.
        /// </summary>
        /// <value>The location competition column.</value>
        IColumn LocationCompetitionColumn
        {
            // Used together with the attractivity column when the Huff run rates locations against
            // each other.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the potential layer.
        /// </summary>
        /// <value>The potential layer.</value>
        ILayer PotentialLayer
        {
            // The potential (demand) layer whose objects the locations compete for.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the potential column.
        /// </summary>
        /// <value>The potential column.</value>
        IColumn PotentialColumn
        {
            // The single potential column used for the main run. It is expected to be a column of
            // PotentialLayer.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the all potential columns.
        /// </summary>
        /// <value>The all potential columns.</value>
        IColumn[] AllPotentialColumns
        {
            // The full set of potential columns on PotentialLayer, kept apart from the single
            // PotentialColumn.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the routing index.
        /// </summary>
        /// <value>The routing index.</value>
        IRoutingIndex[] RoutingIndices
        {
            // An array, so several routing indices can be supplied for one run. They apply when
            // distances are routed rather than straight-line.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the currently active speed profile.
        /// </summary>
        /// <value>The speed profile.</value>
        SpeedProfile SpeedProfile
        {
            // The speed profile used to turn routed distances into travel times.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the maximum distance.
        /// </summary>
        /// <value>The maximum distance.</value>
        double MaximumDistance
        {
            // Read in DistanceUnit. Pairs farther apart than this are expected to take no part in
            // the run.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the calculation method.
        /// </summary>
        /// <value>The calculation method.</value>
        CalculationMethods CalculationMethod
        {
            // Chooses how distances between potential and locations are measured.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the function.
        /// </summary>
        /// <value>The function.</value>
        HuffFunctions Function
        {
            // Selects the distance decay function. FunctionLambda and FunctionFactor are its
            // parameters.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the function lambda.
        /// </summary>
        /// <value>The function lambda.</value>
        double FunctionLambda
        {
            // Exponent-like parameter of the chosen HuffFunctions decay. Its meaning depends on
            // Function.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the function factor.
        /// </summary>
        /// <value>The function factor.</value>
        double FunctionFactor
        {
            // Scaling parameter of the chosen decay. Its meaning depends on Function.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the additional locations.
        /// </summary>
        /// <value>The additional locations.</value>
        HuffWhatIfLocation[] AdditionalLocations
        {
            // New locations that exist only in the what-if scenario. They are used by
            // RunWhatIfScenario and by the methods called with useWhatIfScenario = true.
            get;
            set;
        }

		/// <summary>
		/// Gets or sets the removed location indices.
		/// </summary>
		int[] RemovedLocationIndices
		{
			// Indices into LocationLayer of locations left out in the what-if scenario. They are
			// indices, not object keys.
			get;
			set;
		}

		/// <summary>
		/// Indexes inside the location layer that are colored individually (according to <see cref="Colors"/>)
		/// </summary>
		int[] FocusedIndices
		{
			// Paired by position with Colors, so both arrays should have the same length.
			get;
			set;
		}

        /// <summary>
        /// Gets or sets a value indicating whether [color by location].
        /// </summary>
        /// <value><c>true</c> if [color by location]; otherwise, <c>false</c>.</value>
        bool ColorByLocation
        {
            // When true, the created layers are coloured per location instead of by value.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the layer target folder.
        /// </summary>
        /// <value>The layer target folder.</value>
        IProjectFolder LayerTargetFolder
        {
            // The folder that receives the layers created by the Create...Layer methods.
            get;
            set;
        }

		/// <summary>
		/// colors for the FocusedIndices.
		/// </summary>
		Color[] Colors
		{
			// Colors[i] belongs to FocusedIndices[i].
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the distance unit.
		/// </summary>
		/// <value>The distance unit.</value>
		GeoLengthUnit DistanceUnit
		{
			// The unit in which MaximumDistance and the distance columns are given.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the distance unit text.
		/// </summary>
		/// <value>The distance unit text.</value>
		string DistanceUnitText
		{
			// The display label for DistanceUnit. It is kept separately so reports do not have to
			// derive it.
			get;
			set;
		}
		/// <summary>
		/// Writes the data to location layer.
		/// </summary>
		/// <param name="useWhatIfScenario">if set to <c>true</c> [use what if scenario].</param>
		/// <param name="outerProgress">The outer progress.</param>
		/// <returns>list of created columns. 0 Locationaffordance, 1 Marketshare</returns>
		IColumn[] WriteDataToLocationLayer(bool useWhatIfScenario, Progress outerProgress);

		/// <summary>
		/// Creates the new location layer.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="projection">The projection.</param>
		/// <param name="outerProgress">The outer progress.</param>
		/// <returns></returns>
		ILayer CreateNewLocationLayer(string name, IProjection projection, Progress outerProgress);

        /// <summary>
        /// Creates the coverage layer.
        /// </summary>
        /// <param name="useWhatIfScenario">if set to <c>true</c> [use what if scenario].</param>
        /// <param name="name">The name.</param>
        /// <param name="projection">The projection.</param>
        /// <param name="coverageColumnName">Name of the coverage column.</param>
        /// <param name="outerProgress">The outer progress.</param>
        /// <param name="createdLayer">The created layer.</param>
        /// <param name="coverageColumn">The coverage column.</param>
        void CreateCoverageLayer(bool useWhatIfScenario, string name,
            IProjection projection, string coverageColumnName, Progress outerProgress,
            out ILayer createdLayer, out IColumn coverageColumn);

		/// <summary>
		/// Creates the market share layer.
		/// </summary>
		/// <param name="useWhatIfScenario">if set to <c>true</c> [use what if scenario].</param>
		/// <param name="name">The name.</param>
		/// <param name="projection">The projection.</param>
		/// <param name="locationColumnName">Name of the location column.</param>
		/// <param name="marketShareColumnName">Name of the market share column.</param>
		/// <param name="zoneAroundPattern">The zone around pattern.</param>
		/// <param name="outerProgress">The outer progress.</param>
		/// <param name="createdLayer">The created layer.</param>
		/// <param name="locationColumn">The location column.</param>
		/// <param name="zoneMapping">Mapping from local LocationLayer to LocationLayer and RingZone inside createdLayer</param>
		void CreateMarketShareLayer(bool useWhatIfScenario, string name,
			IProjection projection, string locationColumnName, string marketShareColumnName,
			string zoneAroundPattern, string totalText, Progress outerProgress,
			out ILayer createdLayer, out IColumn locationColumn, out Dictionary<PairOf<int>, int> zoneMapping);

		/// <summary>
		/// Creates the sales zones layer.
		/// </summary>
		/// <param name="useWhatIfScenario">if set to <c>true</c> [use what if scenario].</param>
		/// <param name="name">The name.</param>
		/// <param name="projection">The projection.</param>
		/// <param name="locationColumnName">Name of the location column.</param>
		/// <param name="zoneAroundText">The zone around text.</param>
		/// <param name="zonesAroundText">The zones around text.</param>
		/// <param name="distanceColumnName">Name of the distance column.</param>
		/// <param name="total">The total.</param>
		/// <param name="outerProgress">The outer progress.</param>
		/// <param name="createdLayer">The created layer.</param>
		/// <param name="locationColumn">The location column.</param>
		/// <param name="zoneMapping">Mapping from local LocationLayer to LocationLayer and RingZone inside createdLayer</param>
		void CreateSalesZonesLayer(bool useWhatIfScenario, string name,IProjection projection, 
			string locationColumnName, string zoneAroundText, string zonesAroundText, 
			string distanceColumnName, string total, Progress outerProgress,
			out ILayer createdLayer, out IColumn locationColumn, out Dictionary<PairOf<int>, int> zoneMapping);

		/// <summary>
		/// Creates the allocation layer.
		/// </summary>
		/// <param name="useWhatIfScenario">if set to <c>true</c> [use what if scenario].</param>
		/// <param name="name">The name.</param>
		/// <param name="focusedIndex">Focused locationindex.</param>
		/// <param name="projection">The projection.</param>
		/// <param name="probabilityColumnName">Name of the probability column.</param>
		/// <param name="completePotentialColumnName">Name of the complete potential column.</param>
		/// <param name="allocatedPotentialColumnName">Name of the allocated potential column.</param>
		/// <param name="outerProgress">The outer progress.</param>
		/// <param name="createdLayer">The created layer.</param>
		/// <param name="allocatedPotentialColumn">The allocated potential column.</param>
		/// <param name="marketShareColumn">The market share column.</param>
		void CreateAllocationLayer(bool useWhatIfScenario, string name, int focusedIndex,
			IProjection projection, string probabilityColumnName, string completePotentialColumnName, 
			string allocatedPotentialColumnName, Progress outerProgress,
			out ILayer createdLayer, out IColumn allocatedPotentialColumn, out IColumn marketShareColumn);

		/// <summary>
		/// Gets the chart data.
		/// </summary>
		/// <param name="useWhatIfScenario">if set to <c>true</c> [use what if scenario].</param>
		/// <param name="zoneCount">The zone count.</param>
		/// <param name="outerProgress">The outer progress.</param>
		/// <returns></returns>
		HuffReportData GetChartData(bool useWhatIfScenario, int zoneCount, Progress outerProgress);

		/// <summary>
		/// Gets the reallocation chart data.
		/// </summary>
		/// <param name="zoneCount">The zone count.</param>
		/// <param name="outerProgress">The outer progress.</param>
		/// <returns></returns>
		HuffReportData GetReallocationChartData(int zoneCount, Progress outerProgress);

		/// <summary>
		/// Gets the reallocation table data.
		/// </summary>
		/// <param name="useWhatIfScenario">if set to <c>true</c> [use what if scenario].</param>
		/// <param name="outerProgress">The outer progress.</param>
		/// <returns></returns>
		HuffReportData GetReallocationTableData(bool useWhatIfScenario, Progress outerProgress);
    }
}
