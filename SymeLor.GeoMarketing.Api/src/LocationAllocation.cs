using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// What the location allocation minimises or maximises. Weighted variants use
	/// LocationAllocationSettings.WeightColumnKey, unweighted ones count the demand objects.
	/// </summary>
	public enum LocationAllocationOptimizationType
	{
		MinImpedanceUnweighted,
		MinImpedanceWeighted,
		MaxCoverageUnweighted,
		MaxCoverageWeighted
	}

	/// <summary>
	/// The parameters of one location allocation run, filled by the location allocation dialog.
	/// Empty layer keys mean "not used"; "-2147483648" as WeightColumnKey means no weight column.
	/// </summary>
	public struct LocationAllocationSettings
	{
		public KeyValuePair<string, string[]>[] DialogSettings;
		public string DemandLayerKey;
		public string CandidateLocationsLayerKey;
		public bool UseSelectionForCandidates;
		public string FixedLocationsLayerKey;
		public int NumberOfLocations;
		public int NumberOfRuns;
		public LocationAllocationOptimizationType OptimizationType;
		public int RoutingLimit;
		public float DemandLimit;
		public string WeightColumnKey;
		public GeoLengthUnit GeoLengthUnit;
		public bool UseInfrastructure;
		public string LocationLayerName;
		public string OwnerLayerName;
		public bool CreateNewOwnerLayer;
	}

	/// <summary>
	/// Runs a location allocation on a project. Project.GetLocationAllocationManager hands out a
	/// new instance per run.
	/// </summary>
	public class LocationAllocationManager : IDisposable
	{
		Project _Project;
		float _Coverage;
		string _AverageDistance = "";
		bool _ResultAvailable;
		bool _WriteResult = true;

		internal LocationAllocationManager(Project project)
		{
			_Project = project;
		}

		/// <summary>Share of the demand covered by the chosen locations (0..1).</summary>
		public float Coverage { get { return _Coverage; } }

		/// <summary>Average distance of the demand to its location, formatted with its unit.</summary>
		public string AverageDistance { get { return _AverageDistance; } }

		/// <summary>True once a run has an intermediate result that can be accepted.</summary>
		public bool ResultAvailable { get { return _ResultAvailable; } }

		/// <summary>Whether a cancelled run still writes its best result so far.</summary>
		public bool WriteResult
		{
			get { return _WriteResult; }
			set { _WriteResult = value; }
		}

		/// <summary>
		/// Checks that every layer the settings name exists in the project. Returns false with the
		/// message in error otherwise.
		/// </summary>
		public bool Check(LocationAllocationSettings settings, ref string error)
		{
			foreach (string key in new string[] { settings.DemandLayerKey, settings.CandidateLocationsLayerKey, settings.FixedLocationsLayerKey })
			{
				if (!String.IsNullOrEmpty(key) && _Project.Layers[key] == null)
				{
					error = ApiStrings.Err_MemberKeyNotFound;
					return false;
				}
			}
			if (String.IsNullOrEmpty(settings.DemandLayerKey))
			{
				error = ApiStrings.Err_MemberKeyNotFound;
				return false;
			}
			return true;
		}

		/// <summary>
		/// With the demand limit ticked, whether some demand object fits in it (its weight no more
		/// than the limit); else no object could be assigned and a run would have no owners to write.
		/// </summary>
		public bool DemandLimitFits(LocationAllocationSettings settings)
		{
			if (settings.DemandLimit == float.MinValue)
				return true;
			Layer demand = _Project.Layers[settings.DemandLayerKey];
			bool openBefore = !demand.IsLocalOpen;
			if (openBefore)
				_Project.LoadResource(demand);
			try
			{
				return Weights(settings, demand).Any(weight => weight <= settings.DemandLimit);
			}
			finally
			{
				if (openBefore)
					_Project.CloseResource(demand);
			}
		}

		/// <summary>Each demand object's weight: its weight column's value (empty: 0), 1 in the unweighted types.</summary>
		static double[] Weights(LocationAllocationSettings settings, Layer demand)
		{
			bool weighted = settings.OptimizationType == LocationAllocationOptimizationType.MinImpedanceWeighted
				|| settings.OptimizationType == LocationAllocationOptimizationType.MaxCoverageWeighted;
			Column weightColumn = weighted ? demand.Columns[settings.WeightColumnKey] : null;
			double[] weights = new double[demand.ObjectCount];
			for (int i = 0; i < weights.Length; i++)
			{
				object value = weightColumn == null ? null : demand.GetValue(i, weightColumn.Index);
				weights[i] = weightColumn == null ? 1 : (value == null || value == DBNull.Value ? 0 : Convert.ToDouble(value));
			}
			return weights;
		}

		/// <summary>
		/// Runs the optimisation and returns the key of the created location layer, or "" when a
		/// run was cancelled without WriteResult. NumberOfLocations are chosen among the candidates
		/// (a point layer, or the centroids of all or the selected demand objects) beside the
		/// fixed locations; each run starts from a random choice and swaps locations while the
		/// measure improves, and the best run is written.
		/// </summary>
		public string Run(LocationAllocationSettings settings)
		{
			Layer demand = _Project.Layers[settings.DemandLayerKey];
			_Project.LoadResource(demand);
			Shared.GeoLengthUnit unit = ApiTools.ToShared(settings.GeoLengthUnit);
			bool coverage = settings.OptimizationType == LocationAllocationOptimizationType.MaxCoverageUnweighted
				|| settings.OptimizationType == LocationAllocationOptimizationType.MaxCoverageWeighted;

			double[] weights = Weights(settings, demand);
			Point[] demandPoints = new Point[demand.ObjectCount];
			for (int i = 0; i < demandPoints.Length; i++)
				demandPoints[i] = demand.GetObjectCentroid(i);

			// the sites: fixed locations first, then the candidates, with their IDs
			List<Point> sites = new List<Point>();
			List<string> ids = new List<string>();
			Layer fixedLayer = String.IsNullOrEmpty(settings.FixedLocationsLayerKey) ? null : _Project.Layers[settings.FixedLocationsLayerKey];
			if (fixedLayer != null)
				AddSites(fixedLayer, false, sites, ids);
			int fixedCount = sites.Count;
			Layer candidateLayer = String.IsNullOrEmpty(settings.CandidateLocationsLayerKey) ? demand : _Project.Layers[settings.CandidateLocationsLayerKey];
			AddSites(candidateLayer, settings.UseSelectionForCandidates, sites, ids);
			int candidateCount = sites.Count - fixedCount;
			int chooseCount = Math.Min(settings.NumberOfLocations, candidateCount);

			float[][] distances = settings.UseInfrastructure
				? GraphDistances(demand, demandPoints, sites, unit)
				: AirDistances(demandPoints, sites, unit);
			double limit = settings.RoutingLimit > 0 ? settings.RoutingLimit : double.MaxValue;

			Progress progress = new Progress("Progress_ComputeLocationAllocation", 0, Math.Max(1, settings.NumberOfRuns), 1, true);
			_Project.Application.Raise_ProgressStart(progress);
			int[] best = null;
			double[] bestScore = null;
			try
			{
				Random random = new Random(0);
				for (int run = 0; run < settings.NumberOfRuns && !progress.Cancelled; run++)
				{
					Progress runProgress = progress.CreateChild("Progress_ComputeLocationAllocation", 0, 1);
					_Project.Application.Raise_ProgressStart(runProgress);
					// a random start among the candidates, then swaps while they improve the measure
					List<int> pool = new List<int>();
					for (int c = fixedCount; c < sites.Count; c++)
						pool.Insert(random.Next(pool.Count + 1), c);
					int[] chosen = pool.GetRange(0, chooseCount).ToArray();
					double[] score = Score(chosen, fixedCount, distances, weights, limit, coverage, settings.DemandLimit);
					bool improved = true;
					while (improved && !progress.Cancelled)
					{
						improved = false;
						for (int k = 0; k < chosen.Length; k++)
						{
							for (int c = fixedCount; c < sites.Count; c++)
							{
								if (Array.IndexOf(chosen, c) >= 0)
									continue;
								int old = chosen[k];
								chosen[k] = c;
								double[] tried = Score(chosen, fixedCount, distances, weights, limit, coverage, settings.DemandLimit);
								if (Better(tried, score))
								{
									score = tried;
									improved = true;
								}
								else
									chosen[k] = old;
							}
						}
					}
					if (best == null || Better(score, bestScore))
					{
						best = (int[])chosen.Clone();
						bestScore = score;
					}
					_ResultAvailable = true;
					_Project.Application.Raise_ProgressReset(runProgress);
					progress.Value = run + 1;
					_Project.Application.Raise_ProgressStep(progress);
				}
			}
			finally
			{
				_Project.Application.Raise_ProgressReset(progress);
			}

			if (best == null || (progress.Cancelled && !_WriteResult))
				return "";
			return WriteLayers(settings, demand, best, fixedCount, sites, ids, distances, weights, limit, unit);
		}

		/// <summary>Writes the distance of each location to its assigned demand objects, on average, to the location layer.</summary>
		public void AddProperties(string locationLayerName)
		{
			Layer locations = null;
			foreach (Layer layer in _Project.Layers)
			{
				if (layer.Name == locationLayerName) locations = layer;
			}
			Column column = locations.InsertColumn(locations.GetUniqueColumnName(ApiStrings.DistanceToAssignedLocation), LayerColumnType.FloatingPoint, -1);
			for (int i = 0; i < _LocationAverages.Length; i++)
				locations.SetValue(i, column.Index, _LocationAverages[i]);
		}

		double[] _LocationAverages = new double[0];

		void AddSites(Layer layer, bool selectedOnly, List<Point> sites, List<string> ids)
		{
			_Project.LoadResource(layer);
			for (int i = 0; i < layer.ObjectCount; i++)
			{
				if (selectedOnly && !layer.IsSelected(i))
					continue;
				sites.Add(layer.GetObjectCentroid(i));
				ids.Add(layer.GetFormattedValue(i, layer.IdColumn.Index));
			}
		}

		static float[][] AirDistances(Point[] demandPoints, List<Point> sites, Shared.GeoLengthUnit unit)
		{
			float[][] distances = new float[demandPoints.Length][];
			for (int i = 0; i < demandPoints.Length; i++)
			{
				distances[i] = new float[sites.Count];
				for (int s = 0; s < sites.Count; s++)
					distances[i][s] = (float)UnitConverter.Convert(Shared.GeoLengthUnit.Kilometer, unit, GeometryTools.GeoDistance(demandPoints[i], sites[s]));
			}
			return distances;
		}

		/// <summary>
		/// Shortest paths through the demand layer's distance graph (its infrastructure data, made
		/// with the routing index) from the demand object nearest to each site; unreachable is
		/// float.MaxValue.
		/// </summary>
		float[][] GraphDistances(Layer demand, Point[] demandPoints, List<Point> sites, Shared.GeoLengthUnit unit)
		{
			Interfaces.District.IDistanceGraph graph = _Project.Application.InternalApplication.DistrictFacade.LoadDistanceGraph(demand.InternalLayer);
			float[][] distances = new float[demandPoints.Length][];
			for (int i = 0; i < demandPoints.Length; i++)
				distances[i] = new float[sites.Count];
			// the graph's vertices are the demand objects' unsorted indices
			int[] vertices = new int[demandPoints.Length];
			demand.StartTransaction(null);
			try
			{
				for (int i = 0; i < vertices.Length; i++)
					vertices[i] = graph.GetVertexID(demand.InternalLayer.SortedIndexToUnsortedIndex_Impl(i));
			}
			finally
			{
				demand.CommitTransaction();
			}
			for (int s = 0; s < sites.Count; s++)
			{
				float[] air = AirDistances(new Point[] { sites[s] }, new List<Point>(demandPoints), unit)[0];
				int start = Array.IndexOf(air, Min(air));
				Dictionary<int, float> reached = new Dictionary<int, float>();
				SortedSet<KeyValuePair<float, int>> open = new SortedSet<KeyValuePair<float, int>>(Comparer<KeyValuePair<float, int>>.Create((a, b) => a.Key != b.Key ? a.Key.CompareTo(b.Key) : a.Value.CompareTo(b.Value)));
				open.Add(new KeyValuePair<float, int>(0, vertices[start]));
				while (open.Count > 0)
				{
					KeyValuePair<float, int> next = open.Min;
					open.Remove(next);
					if (reached.ContainsKey(next.Value))
						continue;
					reached[next.Value] = next.Key;
					foreach (KeyValuePair<int, float> edge in graph.GetEdges(next.Value))
					{
						if (!reached.ContainsKey(edge.Key))
							open.Add(new KeyValuePair<float, int>(next.Key + edge.Value, edge.Key));
					}
				}
				for (int i = 0; i < demandPoints.Length; i++)
				{
					float d;
					distances[i][s] = !reached.TryGetValue(vertices[i], out d) ? float.MaxValue
						: graph.IsDriveTime ? d : (float)UnitConverter.Convert(graph.LengthUnit, unit, d);
				}
			}
			return distances;
		}

		static float Min(float[] values)
		{
			float min = float.MaxValue;
			foreach (float v in values) min = Math.Min(min, v);
			return min;
		}

		/// <summary>
		/// The nearest of the chosen sites (fixed ones included) for demand object i, -1 if none is
		/// reached; with a load (not null), only the sites where the weight still fits in demandLimit.
		/// </summary>
		static int Nearest(int[] chosen, int fixedCount, float[] row, double[] load, double weight, float demandLimit)
		{
			int nearest = -1;
			for (int k = -fixedCount; k < chosen.Length; k++)
			{
				int s = k < 0 ? k + fixedCount : chosen[k];
				if (row[s] < float.MaxValue && (load == null || load[s] + weight <= demandLimit) && (nearest < 0 || row[s] < row[nearest]))
					nearest = s;
			}
			return nearest;
		}

		/// <summary>
		/// The site of each demand object (-1 for none): its nearest chosen site, or with a demand
		/// limit (float.MinValue: none) the nearest with room for its weight, the demand objects
		/// nearest to their nearest site placed first.
		/// </summary>
		static int[] Assign(int[] chosen, int fixedCount, float[][] distances, double[] weights, float demandLimit)
		{
			int[] assigned = distances.Select(row => Nearest(chosen, fixedCount, row, null, 0, 0)).ToArray();
			if (demandLimit == float.MinValue || distances.Length == 0)
				return assigned;
			double[] load = new double[distances[0].Length];
			foreach (int i in Enumerable.Range(0, distances.Length).OrderBy(j => assigned[j] < 0 ? float.MaxValue : distances[j][assigned[j]]).ToArray())
			{
				assigned[i] = Nearest(chosen, fixedCount, distances[i], load, weights[i], demandLimit);
				if (assigned[i] >= 0)
					load[assigned[i]] += weights[i];
			}
			return assigned;
		}

		/// <summary>
		/// The measure of a choice as { primary, secondary }, larger is better: the covered demand
		/// and minus the weighted distance for coverage, minus the weighted distance and the
		/// covered demand for impedance.
		/// </summary>
		static double[] Score(int[] chosen, int fixedCount, float[][] distances, double[] weights, double limit, bool coverage, float demandLimit)
		{
			double covered = 0, impedance = 0;
			int[] assigned = Assign(chosen, fixedCount, distances, weights, demandLimit);
			for (int i = 0; i < distances.Length; i++)
			{
				int s = assigned[i];
				if (s < 0)
					continue;
				impedance += weights[i] * distances[i][s];
				if (distances[i][s] <= limit)
					covered += weights[i];
			}
			return coverage ? new double[] { covered, -impedance } : new double[] { -impedance, covered };
		}

		static bool Better(double[] a, double[] b)
		{
			return a[0] > b[0] + 1e-9 || (Math.Abs(a[0] - b[0]) <= 1e-9 && a[1] > b[1] + 1e-9);
		}

		/// <summary>
		/// Writes the location layer and assigns each demand object to its location (see Assign) in the
		/// demand layer's owner layer (a new one named OwnerLayerName when asked or when there is
		/// none); fills Coverage and AverageDistance.
		/// </summary>
		string WriteLayers(LocationAllocationSettings settings, Layer demand, int[] chosen, int fixedCount, List<Point> sites, List<string> ids,
			float[][] distances, double[] weights, double limit, Shared.GeoLengthUnit unit)
		{
			List<int> written = new List<int>();
			for (int s = 0; s < fixedCount; s++)
				written.Add(s);
			written.AddRange(chosen);

			Layer locations = _Project.NewLayer(settings.LocationLayerName, LayerType.Point, null);
			_Project.LoadResource(locations);
			foreach (int s in written)
			{
				int index = locations.AddGeoObject(new Point[] { sites[s] });
				locations.SetValue(index, locations.IdColumn.Index, ids[s]);
			}

			// A new owner level (a scenario) only when the demand layer already has owners and a new
			// one is asked for; otherwise the owner column takes the locations' IDs as its owners.
			bool newOwner = settings.CreateNewOwnerLayer || demand.OwnerLayer == null;
			Column ownerColumn = settings.CreateNewOwnerLayer && demand.OwnerLayer != null
				? demand.CreateEmptyScenario(demand.Columns.Count)
				: demand.OwnerColumn;
			double total = 0, covered = 0, distanceSum = 0, assignedWeight = 0;
			double[] locationSums = new double[written.Count];
			double[] locationWeights = new double[written.Count];
			List<int>[] members = new List<int>[written.Count];
			int[] assigned = Assign(chosen, fixedCount, distances, weights, settings.DemandLimit);
			for (int i = 0; i < distances.Length; i++)
			{
				total += weights[i];
				int s = assigned[i];
				if (s < 0)
					continue;
				int k = written.IndexOf(s);
				(members[k] = members[k] ?? new List<int>()).Add(demand.GetObjectKey(i));
				distanceSum += weights[i] * distances[i][s];
				assignedWeight += weights[i];
				locationSums[k] += weights[i] * distances[i][s];
				locationWeights[k] += weights[i];
				if (distances[i][s] <= limit)
					covered += weights[i];
			}
			for (int k = 0; k < written.Count; k++)
			{
				if (members[k] != null)
					ownerColumn.BackendColumn.AggregateObjects(members[k].ToArray(), ids[written[k]]);
			}
			_Project.Refresh();
			if (newOwner)
				ownerColumn.OwnerLayer.Name = settings.OwnerLayerName;

			_LocationAverages = new double[written.Count];
			for (int k = 0; k < written.Count; k++)
				_LocationAverages[k] = locationWeights[k] > 0 ? locationSums[k] / locationWeights[k] : 0;
			_Coverage = total > 0 ? (float)(covered / total) : 0;
			_AverageDistance = (assignedWeight > 0 ? distanceSum / assignedWeight : 0).ToString("N2") + " " + UnitConverter.UnitToString(unit);
			return locations.Key;
		}

		public void Dispose()
		{
			_Project = null;
		}
	}

	public partial class Project
	{
		/// <summary>Returns a new manager for one location allocation run on this project.</summary>
		public LocationAllocationManager GetLocationAllocationManager()
		{
			return new LocationAllocationManager(this);
		}

		/// <summary>Returns the info of the layer with the given name, or null if there is none.</summary>
		public LayerInfo GetLayerInfo(string layerName)
		{
			foreach (Layer layer in Layers)
			{
				if (layer.Name == layerName) return new LayerInfo(layer);
			}
			return null;
		}
	}

	public partial class Layer
	{
		/// <summary>True when the layer stores a distance graph (see the district facade).</summary>
		public bool HasDistanceGraph
		{
			get { return Application.InternalApplication.DistrictFacade.HasDistanceGraph(_backendLayer); }
		}
	}
}
