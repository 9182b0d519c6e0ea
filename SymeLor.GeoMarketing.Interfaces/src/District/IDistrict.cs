using System;
using System.Drawing;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces.District
{
	/// <summary>
	/// statistics on the complete territories
	/// </summary>
	public struct DistrictStats
	{
		/// <summary>
		/// number of territories to fill with objects
		/// </summary>
		public int OwnerCount;
		/// <summary>
		/// number of objects in the layer
		/// </summary>
		public int TotalMemberCount;
		/// <summary>
		/// number of objects without territory
		/// </summary>
		public int UnassignedMemberCount;
		/// <summary>
		/// number of objects in each territory (only filled territories)
		/// </summary>
		public int[] MemberCountInOwners;
		/// <summary>
		/// total area of the layer
		/// </summary>
		public double TotalArea;
		/// <summary>
		/// unused area of the layer
		/// </summary>
		public double UnassignedArea;
		/// <summary>
		/// used area by each territory (only filled territories)
		/// </summary>
		public double[] AreaInOwners;

		/// <summary>
		/// sum of all objective data values
		/// </summary>
		public decimal[] TotalValues;
		/// <summary>
		/// sum of all unused objective data values
		/// </summary>
		public decimal[] UnassignedValues;
		/// <summary>
		/// target values of each objective data in each territory (only filled territories)
		/// </summary>
		public decimal[,] TargetValues;
		/// <summary>
		/// values of each objective data in each territory (only filled territories)
		/// </summary>
		public decimal[,] OwnerValues;
		/// <summary>
		/// number of distance connected components in each territory (only filled territories)
		/// </summary>
		public int[] ComponentCounts;
	}

	/// <summary>
	/// Callback invoked from optimize when done
	/// </summary>
	public delegate void DistrictOptimizeComplete();

	/// <summary>
	/// Callback invoked from optimize every second to inform user
	/// </summary>
	public delegate void DistrictOptimizeFeedback(object[][] values, int highlight);

	/// <summary>
	/// General constructor interface and storage for districting
	/// </summary>
	public interface IDistrictFacade
	{
		/// <summary>
		/// creates a new actual district layer operating on an existing layer
		/// </summary>
		/// <param name="layer">layer to access as a district layer, must have a data table that has valid columns to us as objective data</param>
		/// <returns>new district layer facade</returns>
		IDistrictLayer CreateDistrictLayer(ILayer layer);
		/// <summary>
		/// creates a new actual district layer continuing a districting process
		/// </summary>
		/// <param name="memberColumn">member column of the layer to create from</param>
		/// <returns>new district layer facade</returns>
		IDistrictLayer CreateDistrictLayer(IColumn memberColumn);
		/// <summary>
		/// creates a new district layer operating on an existing layer and a given distance graph
		/// </summary>
		/// <param name="distanceGraph">distance graph, must be connected for the whole layer and weighted with distances or travel times being consistent with the layer's geocoders</param>
		/// <returns>new district layer facade</returns>
		IDistrictLayer CreateDistrictLayer(IDistanceGraph distanceGraph);
		/// <summary>
		/// creates a new district layer continuing a districting process using a given distance graph
		/// </summary>
		/// <param name="memberColumn">member column of the layer to create from</param>
		/// <param name="distanceGraph">distance graph, must be connected for the whole layer and weighted with distances or travel times being consistent with the layer's geocoders</param>
		/// <returns>new district layer facade</returns>
		IDistrictLayer CreateDistrictLayer(IColumn memberColumn, IDistanceGraph distanceGraph);

		/// <summary>
		/// check whether a distance graph has been saved with the project directory
		/// </summary>
		/// <param name="layer">layer</param>
		/// <returns>true if a distance graph is there</returns>
		bool HasDistanceGraph(ILayer layer);
		/// <summary>
		/// load a saved distance graph from the project directory
		/// </summary>
		/// <param name="layer">layer</param>
		/// <returns>distance graph</returns>
		IDistanceGraph LoadDistanceGraph(ILayer layer);
		/// <summary>
		/// delete a saved distance graph from the project directory
		/// </summary>
		/// <param name="layer">layer</param>
		void DeleteStoredDistanceGraph(ILayer layer);

		/// <summary>
		/// creates a new distance graph by only connecting shapes that have common border points
		/// 
		/// the graph must be connected when fully enlarged, otherwise an error will occur when using the graph
		/// </summary>
		/// <param name="layer">layer</param>
		/// <returns>distance graph</returns>
		IDistanceGraph CreateBasicDistanceGraph(ILayer layer);
		/// <summary>
		/// creates a new distance graph by basing on streets and assigning the edges of the layer
		/// </summary>
		/// <param name="baseLayer">layer</param>
		/// <param name="locationLayer">layer with city location points</param>
		/// <param name="streetLayers">street layers with valid from, to, length and speed attributes</param>
		/// <param name="useSpeed">whether speed values are valid for first time user to fill in, or whether to use default speed for all</param>
		/// <param name="lengthUnit">the unit flowing into "length" attributes, also determines the output unit</param>
		[Obsolete("Use the methods with routing indices instead.")]
		IDistanceGraph CreateDistanceGraph(ILayer baseLayer, ILayer locationLayer, IsochronesLayerData[] streetLayers, bool useSpeed, GeoLengthUnit lengthUnit, float globalDefaultSpeed, float minExpressSpeed);

		/// <summary>
		/// creates a distance graph for a base layer and a layer of location points from stored files
		/// </summary>
		[Obsolete("Use the methods with settlement areas instead.")]
		IDistanceGraph CreateDistanceGraph(ILayer baseLayer, ILayer locationLayer, string fileNamePrefix);

		/// <summary>
		/// creates a distance graph for a base layer and several layers of location points from stored files
		/// </summary>
		[Obsolete("Use the methods with settlement areas instead.")]
		IDistanceGraph CreateDistanceGraph(ILayer baseLayer, ILayer[] locationLayers, string fileNamePrefix);

		/// <summary>
		/// creates a distance graph for driving times based on routing indices
		/// </summary>
		[Obsolete("Use the method with settlement areas instead.")]
		IDistanceGraph CreateDistanceGraph(ILayer baseLayer, ILayer locationLayer, IRoutingIndex[] routingIndices, SpeedProfile speedProfile);

		/// <summary>
		/// Create a distance graph for driving times, base on assignable graph, reconnectable edges and settlement areas.
		/// </summary>
		IDistanceGraph CreateDistanceGraph(ILayer baseLayer, ILayer[] locationLayers, ILayer[] settlementAreas, IRoutingIndex[] routingIndices, SpeedProfile speedProfile, string filePath);

		/// <summary>
		/// Create a distance graph for driving times, base on assignable graph, reconnectable edges and settlement areas.
		/// </summary>
		IDistanceGraph CreateDistanceGraph(ILayer baseLayer, ILayer[] locationLayers, ILayer[] settlementAreas, IRoutingIndex[] routingIndices, SpeedProfile speedProfile);

		/// <summary>
		/// Creates a graph with no edges for the base layer; the unit and the drive-time flag are
		/// fixed here and reported back through IDistanceGraph.LengthUnit and IsDriveTime.
		/// </summary>
		IDistanceGraph CreateEmptyDistanceGraph(ILayer baseLayer, GeoLengthUnit lengthUnit, bool isDriveTime);
		
		/// <summary>
		/// creates a new distance graph by basing on streets and assigning the edges of the layer and stores the result as a street index, when done load the stored street index using CreateDistanceGraph
		/// </summary>
		/// <param name="project">project</param>
		/// <param name="streetLayers">street layers with valid from, to, length and speed attributes</param>
		/// <param name="useSpeed">whether speed values are valid for first time user to fill in, or whether to use default speed for all</param>
		/// <param name="lengthUnit">the unit flowing into "length" attributes, also determines the output unit</param>
		/// <param name="fileNamePrefix">filename prefix for both street index files, should be specific to the base layer or naming conflicts will occur</param>
		[Obsolete("Use routing indices instead.")]
		void CreateStreetIndex(IProject project, IsochronesLayerData[] streetLayers, bool useSpeed, GeoLengthUnit lengthUnit, float globalDefaultSpeed, float minExpressSpeed, string fileNamePrefix);

		/// <summary>
		/// layer preferences
		/// settings used by all district layers (of all projects)
		/// </summary>
		DistrictPreferences Preferences { get; set; }
	}

	/// <summary>
	/// common functionality for a district layer
	/// </summary>
	public interface IDistrictLayer
	{
		/// <summary>
		/// Layer whose objects are the members being assigned to territories.
		/// </summary>
		ILayer BaseLayer { get; }
		/// <summary>
		/// Column of the base layer that holds each member's territory.
		/// </summary>
		IColumn BaseColumn { get; }

		/// <summary>
		/// assign names of territories from column in a layer (at the moment, only support for "Area" districting)
		/// </summary>
		/// <param name="nameLayers">layer</param>
		/// <param name="nameColumnIDs">column</param>
		void AutoNameOwners(ILayer[] nameLayers, int[] nameColumnIDs);
		/// <summary>
		/// get or set the name pattern for new territories
		/// (possibilities are: "$Name" for the layer/column name or "$Name[no]" for a replaced name of format "Name[no]")
		/// </summary>
		string OwnerNamePattern { get; set; }

		/// <summary>
		/// add an objective of a given weight to the aggregation
		/// </summary>
		/// <param name="columnID">id of the column to count for in the base layer</param>
		/// <param name="weight">weight of this column in the optimize function</param>
		void AddObjectiveColumn(int columnID, double weight);
		/// <summary>
		/// territory size as compared to load balancing:
		/// 0.0 for just optimal size as resulting from number of members, 1.0 for just load balancing between objectives
		/// </summary>
		double Tolerance { get; set; }
		/// <summary>
		/// remove an objective from the objective list
		/// </summary>
		/// <param name="columnID">id of the column to remove from the list</param>
		void RemoveObjectiveColumn(int columnID);
		/// <summary>
		/// set or reset a structuring region column aggregation objective
		/// </summary>
		/// <param name="structuringRegions">Structuring regions</param>
		/// <param name="weight">structuring region number weight (0.0 to remove)</param>
		void SetStructuringRegionObjectiveWeight(ILayer structuringRegions, double weight);

		/// <summary>
		/// with the objective objects of the layer form the basis of best districting, set the percentage of that each district has
		/// </summary>
		/// <param name="columnID">column to count</param>
		void AdjustOwnerWeightsFromColumn(int columnID);

		/// <summary>
		/// optimize members for districting into a given number of territories
		/// </summary>
		/// <param name="territoryCount">number of territories to assign members to at the end, for changes use Optimize()</param>
		/// <param name="keepOwnerOwners">if we overwrite an existing districting, should we remeber who owned the old territory</param>
		void Generate(int territoryCount, bool keepOwnerOwners);
		/// <summary>
		/// Same as the overload above, but optimization stops on its own once autoTimeout has
		/// elapsed.
		/// </summary>
		void Generate(int territoryCount, bool keepOwnerOwners, TimeSpan autoTimeout);
		/// <summary>
		/// set maximum values per aggregation district
		/// </summary>
		/// <param name="maxValues">maximum values per objective on member level</param>
		/// <param name="combineOr">if false, maximum values are logically or'ed, when true, the maximum values may added over several columns</param>
		/// <param name="keepOwnerOwners">keep owner owners</param>
		void GenerateMaxValues(double[] maxValues, bool combineOr, bool keepOwnerOwners);
		/// <summary>
		/// Same as the overload above, with an automatic stop after autoTimeout.
		/// </summary>
		void GenerateMaxValues(double[] maxValues, bool combineOr, bool keepOwnerOwners, TimeSpan autoTimeout);
		/// <summary>
		/// set minimum values per aggregation district
		/// </summary>
		/// <param name="minValues">minimum values per objective on member level</param>
		/// <param name="combineOr">if false, minimum values are logically or'ed, when true, the minimum values may added over several columns</param>
		/// <param name="keepOwnerOwners">keep owner owners</param>
		void GenerateMinValues(double[] minValues, bool combineOr, bool keepOwnerOwners);
		/// <summary>
		/// Same as the overload above, with an automatic stop after autoTimeout.
		/// </summary>
		void GenerateMinValues(double[] minValues, bool combineOr, bool keepOwnerOwners, TimeSpan autoTimeout);

		/// <summary>
		/// optimize members for districting into a given number of territories, given a list of location members to assign first
		/// </summary>
		/// <param name="territoryCount">number of territories to assign</param>
		/// <param name="locations">locations of the territories, null allowed to schedule a territory for automatic location choice</param>
		/// <param name="weights">overview weights of the locations (territy sizes are also determined by this value)</param>
		/// <param name="territoryNames">wanted territory names for the given locations</param>
		/// <param name="keepOwnerOwners">if we overwrite an existing districting, should we remeber who owned the old territory</param>
		void Generate(int territoryCount, Point[] locations, double[] weights, string[] territoryNames, bool keepOwnerOwners);
		/// <summary>
		/// Same as the overload above, with an automatic stop after autoTimeout; locations, weights
		/// and territoryNames are indexed per territory.
		/// </summary>
		void Generate(int territoryCount, Point[] locations, double[] weights, string[] territoryNames, bool keepOwnerOwners, TimeSpan autoTimeout);

		/// <summary>
		/// optimize districting by iterative transitions (can be interrupted)
		/// </summary>
		/// <param name="useOwnerSelection">allow only selected owner objects (upstream) to be transitioned (select at least one object!)</param>
		/// <param name="keepOwnerOwners">if we overwrite an existing districting, should we remeber who owned the old territory</param>
		void Optimize(bool useOwnerSelection, bool keepOwnerOwners);
		/// <summary>
		/// Same as the overload above, with an automatic stop after autoTimeout; EndOptimization
		/// can still stop it earlier.
		/// </summary>
		void Optimize(bool useOwnerSelection, bool keepOwnerOwners, TimeSpan autoTimeout);

		/// <summary>
		/// consider locations
		/// </summary>
		/// <param name="useOwnerSelection">allow only selected owner objects (upstream) to be transitioned (select at least one object!)</param>
		/// <param name="disruptionCostColumnId">if given, limit the fragmentation of the resulting territories</param>
		/// <param name="maxLocalDisruptionCost">allow exchanging objects before and while being optimized</param>
		/// <param name="keepOwnerOwners">if we overwrite an existing districting, should we remeber who owned the old territory</param>
		void Optimize(bool useOwnerSelection, int disruptionCostColumnId, double maxLocalDisruptionCost, bool keepOwnerOwners);
		/// <summary>
		/// Same as the overload above, with an automatic stop after autoTimeout.
		/// </summary>
		void Optimize(bool useOwnerSelection, int disruptionCostColumnId, double maxLocalDisruptionCost, bool keepOwnerOwners, TimeSpan autoTimeout);

		/// <summary>
		/// consider locations
		/// </summary>
		/// <param name="useOwnerSelection">allow only selected owner objects (upstream) to be transitioned (select at least one object!)</param>
		/// <param name="disruptionCostColumnId">if given, limit the fragmentation of the resulting territories</param>
		/// <param name="maxLocalDisruptionCost">allow exchanging objects before and while being optimized</param>
		/// <param name="locationLayer">layer of location points</param>
		/// <param name="matchColumnId">matching columns for destination locations</param>
		/// <param name="keepOwnerOwners">if we overwrite an existing districting, should we remeber who owned the old territory</param>
		void Optimize(bool useOwnerSelection, int disruptionCostColumnId, double maxLocalDisruptionCost, ILayer locationLayer, int matchColumnId, bool keepOwnerOwners);
		/// <summary>
		/// Same as the overload above, with an automatic stop after autoTimeout.
		/// </summary>
		void Optimize(bool useOwnerSelection, int disruptionCostColumnId, double maxLocalDisruptionCost, ILayer locationLayer, int matchColumnId, bool keepOwnerOwners, TimeSpan autoTimeout);

		/// <summary>
		/// consider a few locations
		/// </summary>
		/// <param name="useOwnerSelection">allow only selected owner objects (upstream) to be transitioned (select at least one object!)</param>
		/// <param name="disruptionCostColumnId">if given, limit the fragmentation of the resulting territories</param>
		/// <param name="maxLocalDisruptionCost">allow exchanging objects before and while being optimized</param>
		/// <param name="locations">if given, overwite optimize locations with these locations (provide one for each district that should have a fixed location, use null for other districts)</param>
		/// <param name="keepOwnerOwners">if we overwrite an existing districting, should we remeber who owned the old territory</param>
		void Optimize(bool useOwnerSelection, int disruptionCostColumnId, double maxLocalDisruptionCost, Point?[] locations, bool keepOwnerOwners);
		/// <summary>
		/// Same as the overload above, with an automatic stop after autoTimeout; a null entry in
		/// locations leaves that district free to move.
		/// </summary>
		void Optimize(bool useOwnerSelection, int disruptionCostColumnId, double maxLocalDisruptionCost, Point?[] locations, bool keepOwnerOwners, TimeSpan autoTimeout);

		/// <summary>
		/// Raised while an optimization runs; highlight selects one row of values for emphasis.
		/// </summary>
		event DistrictOptimizeFeedback OptimizeFeedback;
		/// <summary>
		/// Raised once an optimization has finished, whether it ran to the end, timed out or was
		/// stopped.
		/// </summary>
		event DistrictOptimizeComplete OptimizeComplete;

		/// <summary>
		/// stop the (thread function of) optimize and SplitMerge prematurely
		/// </summary>
		void EndOptimization();

		/// <summary>
		/// change to a defined number of districts by splitting and merging
		/// </summary>
		/// <param name="usedOwnerKeys">list of selected owner objects to assign to (must have at least newCount entries) or null for automatic splitting/merging</param>
		/// <param name="newCount">new territory count</param>
		/// <param name="keepOwnerOwners">flag layer compatibility</param>
		/// <returns>number of members changed in the whole operation</returns>
		int SplitMerge(int[] usedOwnerKeys, int newCount, bool keepOwnerOwners);
		/// <summary>
		/// Same as the overload above, with an automatic stop after autoTimeout; the return value
		/// still counts every member changed up to the stop.
		/// </summary>
		int SplitMerge(int[] usedOwnerKeys, int newCount, bool keepOwnerOwners, TimeSpan autoTimeout);

		/// <summary>
		/// create a list of suggestions that can be given by the current situation
		/// </summary>
		/// <returns>suggestion list containing all possible suggestions</returns>
		IDistrictSuggestionList CreateSuggestionList();

		/// <summary>
		/// generate districting from a point layer
		/// </summary>
		/// <param name="pointLayer">layer containing the points</param>
		/// <param name="matchColumnID">column of the point layer that identifies the member objects by value</param>
		void GenerateFromPoints(ILayer pointLayer, int matchColumnID);
		/// <summary>
		/// generate districting from a point layer, optimize territories by locations
		/// </summary>
		/// <param name="pointLayer">layer containing the points</param>
		/// <param name="matchColumnID">column of the point layer that identifies the member objects by value</param>
		/// <param name="locations">locations to fix the owners to</param>
		/// <param name="territoryNames">new names for the territories</param>
		void GenerateFromPoints(ILayer pointLayer, int matchColumnID, Point[] locations, string[] territoryNames);
		/// <summary>
		/// generate new districts by enlarging around a given point
		/// </summary>
		/// <param name="ownerName">name of new owner or null/empty for automatic name</param>
		/// <param name="centralPoint">central point to generate the districts from</param>
		/// <param name="radius">maximum distance to central point</param>
		/// <param name="maxValues">maximum dat to violate the circle to inlcude desired objects anyway (null for no overflow)</param>
		/// <returns>owner key of new district</returns>
		int GenerateFromRadius(string ownerName, Point centralPoint, double radius, double[] maxValues);

		/// <summary>
		/// Builds districts around the points of locationLayer, bounded by maxDistance in the
		/// distance graph's unit, with maxValues capping the objective totals.
		/// </summary>
		void GenerateFromDistance(ILayer locationLayer, int locationColumnId, float maxDistance, double[] maxValues);

		/// <summary>
		/// calculate and get global statistics on the layer, overall and for a given district
		/// </summary>
		/// <param name="ownerKey">district key or 0 for overall (unassigned objects belong to owner 0)</param>
		/// <param name="outerProgress">progress object for progress user feedback</param>
		/// <param name="optimalLocation">calculate optimal central location (distance to location)</param>
		/// <param name="lengthUnitIfDistance">return format for distances, only effective for distance graphs that actually use distance values</param>
		/// <param name="isDriveTime">whether distances is actually drive time if distances are used</param>
		/// <param name="maxDistAllToAll">maximum distance between any two objects in the district when routed via the comprising objects</param>
		/// <param name="weightedAvgDistAllToAll">weighted average distance between any two objects in the district when routed via the comprising objects</param>
		void CalculateGlobalStats(int ownerKey, Progress outerProgress, out int optimalLocation, GeoLengthUnit lengthUnitIfDistance, out bool isDriveTime, out double maxDistAllToAll, out double weightedAvgDistAllToAll);
		/// <summary>
		/// distance graph used for aggregation
		/// </summary>
		IDistanceGraph DistanceGraph { get; }
		/// <summary>
		/// count the number of connected components in the layer after fragmentation is removed
		/// </summary>
		/// <param name="ownerKey">district key or 0 for layer components</param>
		/// <returns>number of connected components</returns>
		int CountComponents(int ownerKey);
		/// <summary>
		/// calculate distances and times to a given location in a given district
		/// </summary>
		/// <param name="ownerKey">district key or 0 for overall (unassigned objects belong to owner 0)</param>
		/// <param name="centralMemberKey">central object</param>
		/// <param name="lengthUnitIfDistance">return format for distances, only effective for distance graphs that actually use distance values</param>
		/// <param name="isDriveTime">whether distances is actually drive time if distances are used</param>
		/// <param name="maximumDistance">maximum length of the connecting way from any point to central</param>
		/// <param name="weightedAverageDistance">average length of the connecting way from points to central, weighted with number of inhabitants</param>
		void CalcDistances(int ownerKey, int centralMemberKey, GeoLengthUnit lengthUnitIfDistance, out bool isDriveTime, out double maximumDistance, out double weightedAverageDistance);
		/// <summary>
		/// create a bitmap showing differences in distance by palette colors
		/// </summary>
		/// <param name="ownerKey">district key or 0 for overall (unassigned objects belong to owner 0)</param>
		/// <param name="centralMemberKey">central object</param>
		/// <param name="size">bitmamp size</param>
		/// <param name="above">color to paint distances above the owner median, "background" for background color (full transparency is impossble)</param>
		/// <param name="below">color to paint distances below the overall median, "above" for "above" color</param>
		/// <returns>bitmap containing the color gradient</returns>
		Bitmap CreateDistanceChart(int ownerKey, int centralMemberKey, Size size, Color above, Color below);

		/// <summary>
		/// Renders one district against a district of another layer on the same chart; the out
		/// values report the larger distance, the potentials and whether distances are drive times.
		/// </summary>
		Bitmap CreateComparingDistanceChart(IDistrictLayer compareLayer, int compareKey, int compareCentralMemberKey, int ownerKey, int centralMemberKey, Size size, Color background, Color owner, Color compareOwner, out double maximumDistance, out double[] maximumPotential, out bool isDriveTime);

		/// <summary>
		/// This method is only a temporary solution.
		/// </summary>
		/// <param name="ownerValues"></param>
		/// <param name="ownerTargets"></param>
		void FillInValues(double[,] ownerValues, double[,] ownerTargets);
		/// <summary>
		/// calculate statistics of the whole districting layer
		/// </summary>
		/// <param name="lengthUnit">unit for distance given in the stats, only used for distance bases and when an apropriate distance graph has been used</param>
		/// <returns>statistics of the layer</returns>
		DistrictStats CalcDistrictStats(GeoLengthUnit lengthUnit);

		/// <summary>
		/// Fills targetColumnIds from assignedColumnIds by using locations within maxDistance; the
		/// two column arrays are paired by index.
		/// </summary>
		void AssignSubstitutes(ILayer locationLayer, int locationColumnId, int[] assignedColumnIds, int[] targetColumnIds, float maxDistance);
	}

	/// <summary>
	/// a suggestion to transform a layer's districting "the right way"
	/// </summary>
	public interface IDistrictSuggestion
	{
		/// <summary>
		/// member key of the object to change
		/// </summary>
		int MemberKey { get; }
		/// <summary>
		/// former district key of the object to change
		/// </summary>
		int FromOwner { get; }
		/// <summary>
		/// new district key of the object to change
		/// </summary>
		int ToOwner { get; }
		/// <summary>
		/// local value impact of the new state over the old state (&lt;0: improvement, &gt;0: worsening)
		/// </summary>
		double ValueFactor { get; }
		/// <summary>
		/// Marks a suggestion that breaks a constraint; it stays in the list so it can be shown,
		/// but it is not a valid transition.
		/// </summary>
		bool Illegal { get; }
		/// <summary>
		/// accept this suggestion for a later accept all
		/// </summary>
		bool Selected { get; set; }

		/// <summary>
		/// get the approximate impact on an objective column, good to print the object set
		/// </summary>
		/// <param name="objectiveColumnIndex">objective column index</param>
		/// <returns>value change to this objective</returns>
		double GetColumnValue(int objectiveColumnIndex);

		/// <summary>
		/// zoom to this object (not changing the scale of the map)
		/// </summary>
		void ShowOnMap(bool overrideScaleChange);
	}

	/// <summary>
	/// Receives the index of the suggestion that was added or removed.
	/// </summary>
	public delegate void SuggestionToggledHandler(int index);
	/// <summary>
	/// Signals that the whole list changed, so cached indices are no longer valid.
	/// </summary>
	public delegate void ListChangedHandler();

	/// <summary>
	/// a list of suggestions that can be made by the districting
	/// </summary>
	public interface IDistrictSuggestionList : IDisposable
	{
		/// <summary>
		/// Builds a layout copy bound to the given map, used to display the suggestions.
		/// </summary>
		ILayout CloneForDistrict(IMap map);

		/// <summary>
		/// number of members in the suggestion list
		/// </summary>
		int Count { get; }
		/// <summary>
		/// suggestion by index
		/// </summary>
		/// <param name="index">index of the suggestion to access</param>
		/// <returns>suggestion with the given index</returns>
		IDistrictSuggestion this[int index] { get; }

		/// <summary>
		/// Index refers to the position in this list at the time the event is raised.
		/// </summary>
		event SuggestionToggledHandler SuggestionAdded;
		/// <summary>
		/// After removal, the indices of later suggestions shift down by one.
		/// </summary>
		event SuggestionToggledHandler SuggestionRemoved;
		/// <summary>
		/// Raised after a bulk change such as Recalculate or AcceptAllSelected.
		/// </summary>
		event ListChangedHandler ListChanged;

		/// <summary>
		/// generate a new all-zero selection and set to the owner of the lowest key
		/// </summary>
		void Recalculate();

		/// <summary>
		/// Reports whether suggestions of this territory are currently shown.
		/// </summary>
		bool IsOwnerActive(int ownerKey);

		/// <summary>
		/// Limits the list to suggestions that involve this territory.
		/// </summary>
		void SetActiveOwner(int ownerKey);

		/// <summary>
		/// Current total of the objective column for the territory; objectiveColumnIndex is the
		/// position in the objective list, not a column ID.
		/// </summary>
		double GetOwnerValue(int ownerKey, int objectiveColumnIndex);
		/// <summary>
		/// Target total that the optimizer aims for in this territory and objective.
		/// </summary>
		double GetOwnerTarget(int ownerKey, int objectiveColumnIndex);

		/// <summary>
		/// Draws the territory overview into rect; GetOwnerAt must use the same rect and graphics
		/// to hit the same positions.
		/// </summary>
		void DrawOwners(Graphics g, RECTANGLE rect);
		/// <summary>
		/// Returns the owner key drawn at clickPosition, using the layout from DrawOwners.
		/// </summary>
		int GetOwnerAt(Point clickPosition, Graphics g, RECTANGLE rect);

		/// <summary>
		/// highlight all selected owners on the current map
		/// </summary>
		void ShowSelectionOnMap(bool overrideScaleChange);
		/// <summary>
		/// Selects the given suggestions and fits the map to them; overrideScaleChange allows the
		/// scale to change.
		/// </summary>
		bool SelectAndFit(int[] listIndices, bool overrideScaleChange);
		/// <summary>
		/// Maps object indices to the matching list indices.
		/// </summary>
		int[] SelectByObjectIndex(int[] objectIndices);

		/// <summary>
		/// accept all suggestions in the list
		/// </summary>
		void AcceptAllSelected();
		/// <summary>
		/// identify a member near the given point position
		/// </summary>
		/// <param name="ldc">display context to use</param>
		/// <param name="pixelPosition">center of the target region in pixels</param>
		/// <returns>topmost member that belongs to the owner layer of the lis</returns>
		int FindMemberIndexOnMap(LayoutDisplayContext ldc, Point pixelPosition);
		/// <summary>
		/// identify member indices near the given point position
		/// </summary>
		/// <param name="g">graphics context to measure in</param>
		/// <param name="ldc">display context to use</param>
		/// <param name="pixelRect">target region in pixels</param>
		/// <returns>all member indices in the region (no vertices or object parts, no duplicates)</returns>
		int[] FindListIndicesOnMap(Graphics g, LayoutDisplayContext ldc, RECTANGLE pixelRect);
	}
}
