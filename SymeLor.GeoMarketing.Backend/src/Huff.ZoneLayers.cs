/*
 * Builds result layers for a Huff market model from per-location edge data. Two zone builders
 * split one location's street edges into zones, either by quantiles of its share values or by
 * adding up probability-weighted potential along edges in queue order. Each zone builder writes
 * one merged line object per non-empty zone, with a label, a source name and totals. The changes
 * layer and the two reallocation layers each open a read-locked transaction on the location layer,
 * create a new point layer, fill it with progress reporting and cancellation, and save it. On
 * failure they roll back and delete the new layer. Router layers found for edges are cached in a
 * dictionary the caller supplies, keyed by router index and the high 32 bits of the edge's
 * extended object index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Shared.Huff;
using Transaction = SymeLor.GeoMarketing.Backend.Transaction;


namespace SymeLor.GeoMarketing.Backend
{
	public partial class Huff : IHuff, IDisposable
	{
		/// <summary>
		/// Splits one location's edges into zones by their share values and writes one line object
		/// per non-empty zone into targetLayer. zones is overwritten with each zone's upper border.
		/// Both column arrays are indexed up to _allPotentialColumns.Length, so each needs at least
		/// that many entries. layers and zoneMapping are filled as side effects.
		/// </summary>
		void CreateMarketShareZones(Layer targetLayer, CachedBTree<LocationEdgePair, double> dataSource, int locationIndex, double[] zones, Column huffIdColumn, Column huffZonesSourceColumn, Column[] shareZonesDataColumn, Column[] wholeShareZonesDataColumn, string zoneAroundPattern, string locName, Dictionary<PairOf<int>, Layer> layers, Dictionary<PairOf<int>, int> zoneMapping, Color[] hlsColors)
		{
			List<double> uniqueDistances = new List<double>();
			// Starts at the smallest key for this location (minimum router and object index) and
			// walks forward. Keys are ordered by location first, so the loop stops at the first
			// key of another location or at the end, where the index is below zero.
			for (var i = dataSource.PositionOrNext(new LocationEdgePair(locationIndex, new MultiRouterEdgeId(int.MinValue, long.MinValue))); i[0] >= 0; i = dataSource.Next(i))
			{
				var kvp = dataSource.Get(i);
				if (kvp.Key.LocationId != locationIndex)
					break;
				if (kvp.Value != 0) // skip 0 values
				{
					uniqueDistances.Add(kvp.Value);
				}
			}
			// Every non-zero value is kept, duplicates included, so the sorted array ranks all
			// values rather than distinct ones.
			var sortedUniqueDistances = uniqueDistances.ToArray();
			Array.Sort(sortedUniqueDistances);
			// minDistance only feeds the lower label of zone 0, and it is 0 when the location has
			// no non-zero values.
			var minDistance = sortedUniqueDistances.Length > 0 ? sortedUniqueDistances[0] : 0;
			if (sortedUniqueDistances.Length <= zones.Length)
			{
				for (int i = 0; i < zones.Length; i++)
				{
					// With no more distinct values than zones, zone i gets the i-th smallest
					// value. The smallest value is also the lower label of zone 0. Zones
					// past the data get double.MinValue, so no value can fall into them and they
					// stay empty.
					if (i < sortedUniqueDistances.Length)
						zones[i] = sortedUniqueDistances[i];
					else
						zones[i] = double.MinValue;
				}
			}
			else
			{
				for (int i = 0; i < zones.Length; i++)
				{
					// Quantile borders: zone i ends at the value whose rank is (i+1)*n/zones,
					// truncated, minus one. Example: n=10 and 4 zones give a ratio of 2.5 and
					// indices 1, 4, 6, 9. The last zone therefore ends at the largest value, and
					// every non-zero value fits some zone.
					zones[i] = sortedUniqueDistances[(int)((i + 1) * ((float)sortedUniqueDistances.Length / (float)zones.Length)) - 1];
				}
			}

			// One list of edge geometries per zone; each list becomes the parts of a single
			// multi-part line object.
			var geos = new List<Point[]>[zones.Length];
			for (int i = 0; i < geos.Length; i++)
			{
				geos[i] = new List<Point[]>();
			}
			// Per potential column and zone, nominators sum potential times share and denominators
			// sum plain potential.
			var nominators = new double[shareZonesDataColumn.Length, zones.Length];
			var denominators = new double[wholeShareZonesDataColumn.Length, zones.Length];
			var values = new double[_allPotentialColumns.Length];
			// Second pass over the same key range. Zero values are included here, so they land in
			// the first zone whose border is not below zero.
			for (var i = dataSource.PositionOrNext(new LocationEdgePair(locationIndex, new MultiRouterEdgeId(int.MinValue, long.MinValue))); i[0] >= 0; i = dataSource.Next(i))
			{
				var kvp = dataSource.Get(i);
				if (kvp.Key.LocationId != locationIndex)
					break;
				for (int j = 0; j < zones.Length; j++)
				{
					// Zones are scanned in order and the first border at or above the value wins.
					// Borders ascend, so this is the lowest fitting zone. Zones set to
					// double.MinValue never match.
					if (kvp.Value <= zones[j])
					{
						// The router layer is found by router index plus the high 32 bits of
						// ExtendedObjectIndex. The low 32 bits select the object inside that
						// layer, below.
						PairOf<int> key = new PairOf<int>(kvp.Key.EdgeId.RouterIndex, (int)(kvp.Key.EdgeId.ExtendedObjectIndex >> 32));
						Layer routerLayer;
						if (layers.ContainsKey(key))
							routerLayer = layers[key];
						else
						{
							routerLayer = routerLayer = (Layer)_routingIndices[key[0]].Project.GetLayer(Tools.CreateResourceKey(ProjectResourceType.Layer, key[1]));
							layers[key] = routerLayer;
						}
						geos[j].Add(routerLayer.GetGeoObject_Unsorted_Impl((int)kvp.Key.EdgeId.ExtendedObjectIndex).GetCoords(0));

						// GetPotentialsOnEdge fills values with one entry per potential column for
						// this edge; the same buffer is reused for each edge.
						GetPotentialsOnEdge(kvp.Key.EdgeId, values);

						for (int k = 0; k < _allPotentialColumns.Length; k++)
						{
							denominators[k, j] += values[k];
							nominators[k, j] += values[k] * kvp.Value;
						}
						break;
					}
				}
			}

			// Negative location indices pass through unchanged. Others are converted from unsorted
			// to sorted numbering, which zoneMapping keys use.
			int remappedLocationIndex = locationIndex < 0 ? locationIndex : _locationLayer.UnsortedIndexToSortedIndex_Impl(locationIndex);

			for (int i = 0; i < zones.Length; i++)
			{
				// Empty zones create no object and get no zoneMapping entry.
				if (geos[i].Count > 0)
				{
					var geo = new UnboundGeoObject(geos[i].ToArray(), Point.Empty);
					geo.CalcCentroid(LayerType.Line);
					var insertedSortedIndex = targetLayer.InsertGeoObject(geo);
					// The sorted index goes into zoneMapping, while attribute values are written
					// at the unsorted index.
					var unsortedIndex = targetLayer.SortedIndexToUnsortedIndex_Impl(insertedSortedIndex);
					zoneMapping[new PairOf<int>(remappedLocationIndex, i)] = insertedSortedIndex;
					// Borders are stored as fractions and shown as percentages. The lower bound of
					// zone 0 is minDistance, also shown as a percentage.
					var str = string.Format(zoneAroundPattern, i == 0 ? (minDistance * 100).ToString("N1") : (zones[i - 1] * 100).ToString("N1"), "<" + (zones[i] * 100).ToString("N1"), locName);
					huffIdColumn[unsortedIndex] = str;
					huffZonesSourceColumn[unsortedIndex] = locName;
					for (int j = 0; j < shareZonesDataColumn.Length; j++)
					{
						shareZonesDataColumn[j][unsortedIndex] = nominators[j, i];
					}
					for (int j = 0; j < wholeShareZonesDataColumn.Length; j++)
					{
						wholeShareZonesDataColumn[j][unsortedIndex] = denominators[j, i];
					}
					ColorZones(targetLayer, hlsColors, i, insertedSortedIndex);
				}
			}
		}


		/// <summary>
		/// Builds sales zones for one location. Edges are taken from distanceSortedEdges in queue
		/// order, and zone i closes once the accumulated probability-weighted potential reaches
		/// (i+1)/zones.Length of potential. zones only supplies label values, and the queue is
		/// emptied. salesZonesDataColumns needs two entries per potential column.
		/// </summary>
		void CreateSalesZones(Layer layer, double potential, CachedBTree<LocationEdgePair, double> dataSource, PriorityQueue<float, MultiRouterEdgeId> distanceSortedEdges, int locationIndex, double[] zones, Column salesZonesIDColumn, Column distancesColumn, Column salesZonesSourceColumn, Column[] salesZonesDataColumns, string zoneAroundPattern, string distanceStringPattern, string locName, Dictionary<PairOf<int>, Layer> layers, Dictionary<PairOf<int>, int> zoneMapping, Color[] hlsColors)
		{
			// Zone 0's label uses 0 instead of lowerBorder, and lowerBorder only moves forward
			// after a non-empty zone.
			double lowerBorder = zones[0];

			var geos = new List<Point[]>[zones.Length];
			for (int i = 0; i < geos.Length; i++)
			{
				geos[i] = new List<Point[]>();
			}
			var actualValues = new double[_allPotentialColumns.Length, zones.Length];
			var thresholds = new double[_allPotentialColumns.Length, zones.Length];
			double accumulatedPotentials = 0;
			int currentZone = 0;
			// zoneBorders keeps the edge distance at which each zone closed; the last entry is set
			// to _maximumDistance after the loop.
			double[] zoneBorders = new double[zones.Length];
			bool found;
			double[] edgeSumPotentials = new double[_allPotentialColumns.Length];
			double[] edgeSumCounts = new double[_allPotentialColumns.Length];
			while (distanceSortedEdges.Count > 0) // foreach sorted minimum distance edge
			{
				KeyValuePair<float, MultiRouterEdgeId> kvp = distanceSortedEdges.Dequeue();
				// Edges with no entry for this location are skipped entirely, adding neither
				// geometry nor potential.
				double edgeProb = dataSource.Search(new LocationEdgePair(locationIndex, kvp.Value), out found);
				if (found) // found edge for location
				{
					double edgePotential = 0;
					bool edgeExists = false;
					// Without _polygonStreetCount, the potential objects lying on the edge are
					// summed directly. Otherwise the edge maps to one polygon, whose potential is
					// split evenly over that polygon's street count. Negative potentials are
					// clamped to 0 in both cases.
					if (_polygonStreetCount == null)
					{
						foreach (var id in GetPotentialIdsOn(kvp.Value))
						{
							edgeExists = true;
							double pot = Math.Max(0, _potentialColumn.GetValueAsDouble(id));
							double actualPotential = pot * edgeProb;
							edgePotential += actualPotential;

							for (int i = 0; i < _allPotentialColumns.Length; i++)
							{
								if (_allPotentialColumns[i] != null)
								{
									pot = Math.Max(0, _allPotentialColumns[i].GetValueAsDouble(id));
									// edgeSumPotentials holds probability-weighted sums and
									// edgeSumCounts holds unweighted ones. Both are cleared after
									// the edge is booked into a zone.
									edgeSumPotentials[i] += pot * edgeProb;
									edgeSumCounts[i] += pot;
								}
							}
						}
					}
					else
					{
						int id = _streetPolygonMapping.Search(kvp.Value, out edgeExists);
						if (edgeExists)
						{
							double pot = Math.Max(0, _potentialColumn.GetValueAsDouble(id)) / _polygonStreetCount[id];
							double actualPotential = pot * edgeProb;
							edgePotential += actualPotential;

							for (int i = 0; i < _allPotentialColumns.Length; i++)
							{
								if (_allPotentialColumns[i] != null)
								{
									pot = Math.Max(0, _allPotentialColumns[i].GetValueAsDouble(id)) / _polygonStreetCount[id];
									edgeSumPotentials[i] += pot * edgeProb;
									edgeSumCounts[i] += pot;
								}
							}
						}
					}
					if (edgeExists)
					{
						// One edge can close several zones at once. Example: potential 900 and 3
						// zones give targets 300 and 600. With 250 accumulated and an edge
						// bringing 400, the total of 650 passes both targets, so zones 0 and 1
						// close at this distance and the edge is booked to zone 2, leaving zone 1
						// empty. The last zone never closes here.
						while ((accumulatedPotentials + edgePotential >= potential / zones.Length * (currentZone + 1)) && currentZone < zones.Length - 1)
						{
							zoneBorders[currentZone] = kvp.Key;
							currentZone++;
						}

						for (int i = 0; i < _allPotentialColumns.Length; i++)
						{
							thresholds[i, currentZone] += edgeSumPotentials[i];
							actualValues[i, currentZone] += edgeSumCounts[i];
							edgeSumPotentials[i] = 0;
							edgeSumCounts[i] = 0;
						}
						accumulatedPotentials += edgePotential;
					}

					Layer routerLayer;
					PairOf<int> key = new PairOf<int>(kvp.Value.RouterIndex, (int)(kvp.Value.ExtendedObjectIndex >> 32));
					if (layers.ContainsKey(key))
						routerLayer = layers[key];
					else
					{
						routerLayer = routerLayer = (Layer)_routingIndices[key[0]].Project.GetLayer(Tools.CreateResourceKey(ProjectResourceType.Layer, key[1]));
						layers[key] = routerLayer;
					}
					// Geometry is added for every edge that has an entry for this location, even
					// one without potential, so such edges are still drawn in the current zone.
					geos[currentZone].Add(routerLayer.GetGeoObject_Unsorted_Impl((int)kvp.Value.ExtendedObjectIndex).GetCoords(0));
				}
			}
			zoneBorders[zones.Length - 1] = _maximumDistance;

			int remappedLocationIndex = locationIndex < 0 ? locationIndex : _locationLayer.UnsortedIndexToSortedIndex_Impl(locationIndex);

			for (int i = 0; i < zones.Length; i++)
			{
				// An empty zone takes the previous border, so the next zone's distance range
				// starts where the last filled zone ended.
				if (geos[i].Count == 0)
				{
					if (i > 0)
						zoneBorders[i] = zoneBorders[i - 1];
				}
				else
				{
					// The label's upper value is written as "100" when zones[i] is exactly 100 and
					// as "<" plus the value otherwise.
					var str = string.Format(zoneAroundPattern, i == 0 ? 0 : lowerBorder, zones[i] == 100 ? "100" : "<" + zones[i], locName);
					var geo = new UnboundGeoObject(geos[i].ToArray(), Point.Empty);
					geo.CalcCentroid(LayerType.Line);
					var insertedSortedIndex = layer.InsertGeoObject(geo);
					var unsortedIndex = layer.SortedIndexToUnsortedIndex_Impl(insertedSortedIndex);
					zoneMapping[new PairOf<int>(remappedLocationIndex, i)] = insertedSortedIndex;
					salesZonesIDColumn[unsortedIndex] = str;
					string distanceString;
					// Without a speed profile, borders are read as kilometres and converted to
					// _distanceUnit. With one, they pass through Convert and get the unit "min".
					if (_speedProfile == null)
					{
						if (i == 0)
							distanceString = string.Format(
								distanceStringPattern,
								(0).ToString("N2"),
								(UnitConverter.Convert(GeoLengthUnit.Kilometer, _distanceUnit, zoneBorders[0])).ToString("N2"),
								_distanceUnitText);
						else
							distanceString = string.Format(
								distanceStringPattern,
								 (UnitConverter.Convert(GeoLengthUnit.Kilometer, _distanceUnit, zoneBorders[i - 1])).ToString("N2"),
								(UnitConverter.Convert(GeoLengthUnit.Kilometer, _distanceUnit, zoneBorders[i])).ToString("N2"),
								_distanceUnitText);
					}
					else
					{
						if (i == 0)
							distanceString = string.Format(distanceStringPattern,
								Convert(0), Convert(zoneBorders[0]), "min");
						else
							distanceString = string.Format(distanceStringPattern,
								Convert(zoneBorders[i - 1]), Convert(zoneBorders[i]), "min");
					}
					distancesColumn[unsortedIndex] = distanceString;
					salesZonesSourceColumn[unsortedIndex] = locName;
					for (int j = 0; j < _allPotentialColumns.Length; j++)
					{
						// Columns alternate per potential column: the even index gets the weighted
						// sum and the odd index the unweighted sum.
						salesZonesDataColumns[j * 2][unsortedIndex] = thresholds[j, i];
						salesZonesDataColumns[j * 2 + 1][unsortedIndex] = actualValues[j, i];
					}
					ColorZones(layer, hlsColors, i, insertedSortedIndex);

					// Because lowerBorder advances only here, after an empty zone the next label
					// starts at the last non-empty zone's value.
					lowerBorder = zones[i];
				}
			}
		}


		/// <summary>
		/// Creates a point layer holding the probability changes of one location, one point per
		/// matching delta entry. unsafe is needed for sizeof on the header structs. A sortedIndex
		/// below zero is used as it is.
		/// </summary>
		unsafe void CreateMarketShareChangesLayer(int sortedIndex, string layerName, string probabilityChangeColumnName, IProjection projection, Progress outerProgress, out Layer createdLayer, out Column marketShareColumn)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			createdLayer = null;
			// The whole build runs in one read-locked transaction on the location layer. The catch
			// block rolls back and deletes the new layer, and finally calls CommitTransaction on
			// both paths.
			Transaction transaction = _locationLayer.StartAndGetTransaction();
			try
			{
				_locationLayer.ReadLock(transaction);
				//we are just reading in this transaction, not rollback required
				transaction.DisableRollback();

				// _delta is computed on first use and kept for later calls.
				if (_delta == null)
					CreateDeltas(outerProgress, transaction);

				createdLayer = (Layer)_locationLayer.Project.CreateLayer(layerName, LayerType.Point, _layerTargetFolder);
				createdLayer.DefaultProjection = projection;
				marketShareColumn = (Column)createdLayer.AddColumn(createdLayer.ColumnCount, probabilityChangeColumnName, ColumnType.Double, -1);

				InitPotentialBinding(outerProgress);

				Dictionary<PairOf<int>, Layer> layers = new Dictionary<PairOf<int>, Layer>();

				List<Point> points = new List<Point>();
				List<double> values = new List<double>();

				int remappedLocationIndex;
				if (sortedIndex >= 0)
					remappedLocationIndex = _locationLayer.SortedIndexToUnsortedIndex_Impl(sortedIndex);
				else
					remappedLocationIndex = sortedIndex;

				// _delta is walked from its first entry to its end and filtered by location, so
				// every entry is visited on each call.
				for (var i = _delta.First(); i[0] >= 0; i = _delta.Next(i))
				{
					KeyValuePair<EdgeLocationPair, double> kvp = _delta.Get(i);
					if (remappedLocationIndex == kvp.Key.LocationId)
					{
						// In polygon mode each edge gives one point at its own geometry's
						// centroid. Otherwise each potential object on the edge gives a point, and
						// all of them carry the same change value.
						if (_polygonStreetCount != null)
						{
							Layer routerLayer;
							PairOf<int> key = new PairOf<int>(kvp.Key.EdgeId.RouterIndex, (int)(kvp.Key.EdgeId.ExtendedObjectIndex >> 32));
							if (layers.ContainsKey(key))
								routerLayer = layers[key];
							else
							{
								routerLayer = routerLayer = (Layer)_routingIndices[key[0]].Project.GetLayer(Tools.CreateResourceKey(ProjectResourceType.Layer, key[1]));
								layers[key] = routerLayer;
							}
							int index = (int)kvp.Key.EdgeId.ExtendedObjectIndex;
							points.Add(routerLayer.GetGeoObjectCentroid_Unsorted_Impl(index));
							values.Add(kvp.Value);
						}
						else
						{
							foreach (var id in GetPotentialIdsOn(kvp.Key.EdgeId))
							{
								points.Add(_potentialLayer.GetGeoObjectCentroid_Unsorted_Impl(id));
								values.Add(kvp.Value);
							}
						}
					}
				}


				var progress = outerProgress == null ? new Progress("Progress_CreateAllocationChangeLayer", 0, points.Count, 0) : outerProgress.CreateChild("Progress_CreateAllocationChangeLayer", 0, points.Count);
				var progressParam = _locationLayer.Project.Backend.CreateProgress(progress);
				progressParam.FireStart();
				long lastBlockHeader = -1;
				try
				{
					int currentSortedIndex = 0;

					// Reserves storage before inserting: points.Count objects, the current column
					// count, and a byte estimate of one block header plus a header and a fixed
					// amount per point.
					createdLayer.AllocationHint(points.Count, createdLayer.ColumnCount, sizeof(RGX_BlockHeader) + points.Count * (sizeof(RGX_GeoObjectHeader) + 8L), -1);
					for (int i = 0; i < points.Count; i++)
					{
						progressParam.FireStep(currentSortedIndex++);
						// Cancellation raises an exception, so the catch block removes the partly
						// filled layer.
						if (progressParam.Cancelled)
							throw new TransactionCancelledException();

						UnboundGeoObject geo = new UnboundGeoObject(
							new[] { new[] { points[i] } }
								, new Point(0, 0));
						geo.CalcCentroid(LayerType.Point);
						// lastBlockHeader is passed by ref so consecutive unsorted inserts
						// continue in the same block. ret is the unsorted index used for the
						// column write.
						int ret = createdLayer.InsertGeoObject_Unsorted_Impl(geo, transaction, ref lastBlockHeader, -1);
						marketShareColumn[ret] = values[i];
					}
				}
				finally
				{
					// Runs on success, cancellation or error, so the progress display is always
					// reset.
					progressParam.FireReset();
				}
				createdLayer.Save();
			}
			catch
			{
				_locationLayer.RollbackTransaction();
				if (createdLayer != null)
				{
					_locationLayer.Project.DeleteMember(createdLayer.Key);
					createdLayer = null;
				}
				throw;
			}
			finally 
			{
				_locationLayer.CommitTransaction();
			}
		}


		/// <summary>
		/// Creates a point layer with one point per reallocation flow, placed at the flow's
		/// destination. Keys are (from, to) pairs: int.MinValue means unallocated and is shown as
		/// emptyID, other negative values are additional locations found by bitwise complement, and
		/// non-negative values are unsorted location layer indices. The out parameters return the
		/// from, to and flow column IDs.
		/// </summary>
		ILayer CreateReallocationTargetLayer(string name, IProjection projection, string flowColumnName, string sourceColumnName, string destColumnName, string emptyID, Progress outerProgress, out int reallocationTargetFromColumnID, out int reallocationTargetToColumnID, out int[] reallocationTargetFlowColumnIDs)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Layer layer = null;
			Transaction transaction = _locationLayer.StartAndGetTransaction();
			try
			{
				_locationLayer.ReadLock(transaction);
				//we are just reading in this transaction, not rollback required
				transaction.DisableRollback();

				layer = (Layer)_locationLayer.Project.CreateLayer(CreateUniqueName(name), LayerType.Point, _layerTargetFolder);
				// ID values are built below as two names joined by " - ".
				layer.IDColumn.Length = 100;
				layer.DefaultProjection = projection;



				// CalcReallocationFlows fills _reallocationFlows inside this transaction; the
				// progress range below reads its count afterwards.
				CalcReallocationFlows(outerProgress, transaction);




				var idColumn = (Column)layer.IDColumn;

				// The from and to columns take their string length from the location layer's ID
				// column.
				Column reallocationTargetFromColumn = (Column)layer.AddColumn(layer.ColumnCount, sourceColumnName, ColumnType.String, _locationLayer.IDColumn.Length);
				reallocationTargetFromColumnID = reallocationTargetFromColumn.ColumnID;

				Column reallocationTargetToColumn = (Column)layer.AddColumn(layer.ColumnCount, destColumnName, ColumnType.String, _locationLayer.IDColumn.Length);
				reallocationTargetToColumnID = reallocationTargetToColumn.ColumnID;

				Column reallocationTargetFlowColumn = (Column)layer.AddColumn(layer.ColumnCount, flowColumnName, ColumnType.Double, -1);
				reallocationTargetFlowColumnIDs = new[] { reallocationTargetFlowColumn.ColumnID };




				var progress = outerProgress == null ? new Progress("Progress_CreateReAllocationLayer", 0, _reallocationFlows.Count, 0) : outerProgress.CreateChild("Progress_CreateReAllocationLayer", 0, _reallocationFlows.Count);
				var progressParam = _locationLayer.Project.Backend.CreateProgress(progress);
				progressParam.FireStart();
				try
				{
					int step = 0;
					foreach (var kvp in _reallocationFlows)
					{
						progressParam.FireStep(step++);
						if (progressParam.Cancelled)
							throw new TransactionCancelledException();

						string fromName;
						if (kvp.Key[0] == int.MinValue)
							fromName = emptyID;
						else if (kvp.Key[0] < 0)
							fromName = _additionalLocations[~kvp.Key[0]].Name;
						else
							fromName = (string)_locationNameColumn[kvp.Key[0]];

						int sortedIndex;
						int unsortedIndex;
						string toName;
						if (kvp.Key[1] == int.MinValue)
						{
							UnboundGeoObject geo = new UnboundGeoObject(
							new[] { new[] { _unallocatedLocation } }
								, Point.Empty);
							geo.CalcCentroid(LayerType.Point);
							sortedIndex = layer.InsertGeoObject(geo);
							unsortedIndex = layer.SortedIndexToUnsortedIndex_Impl(sortedIndex);
							toName = emptyID;
						}
						else if (kvp.Key[1] < 0)
						{
							UnboundGeoObject geo = new UnboundGeoObject(
							new[] { new[] { _additionalLocations[~kvp.Key[1]].GeoLocation } }
								, Point.Empty);
							geo.CalcCentroid(LayerType.Point);
							sortedIndex = layer.InsertGeoObject(geo);
							unsortedIndex = layer.SortedIndexToUnsortedIndex_Impl(sortedIndex);
							toName = _additionalLocations[~kvp.Key[1]].Name;
						}
						else
						{
							// A location's point is copied from the coordinates of its own
							// geometry in the location layer.
							var geo = _locationLayer.GetGeoObject_Unsorted_Impl(kvp.Key[1]).GetCoords();
							UnboundGeoObject targetGeo = new UnboundGeoObject(
								geo
								, Point.Empty);
							targetGeo.CalcCentroid(LayerType.Point);
							sortedIndex = layer.InsertGeoObject(targetGeo);
							unsortedIndex = layer.SortedIndexToUnsortedIndex_Impl(sortedIndex);
							toName = (string)_locationNameColumn[kvp.Key[1]];
						}
						reallocationTargetFlowColumn[unsortedIndex] = kvp.Value;
						reallocationTargetFromColumn[unsortedIndex] = fromName;
						reallocationTargetToColumn[unsortedIndex] = toName;
						idColumn[unsortedIndex] = fromName + " - " + toName;
					}
				}
				finally
				{
					progressParam.FireReset();
				}
				layer.Save();
				return layer;
			}
			catch
			{
				_locationLayer.RollbackTransaction();
				if (layer != null)
				{
					_locationLayer.Project.DeleteMember(layer.Key);
					layer = null;
				}
				throw;
			}
			finally
			{
				_locationLayer.CommitTransaction();
			}
		}


		/// <summary>
		/// Works like the target layer, but each point is placed at the flow's source. On the from
		/// side only int.MinValue gets special handling, and every other key is read as a location
		/// layer index. The to names handle all three key kinds.
		/// </summary>
		ILayer CreateReallocationSourceLayer(string name, IProjection projection, string flowColumnName, string sourceColumnName, string destColumnName, string emptyID, Progress outerProgress, out int reallocationSourceFromColumnID, out int reallocationSourceToColumnID, out int[] reallocationSourceFlowColumnIDs)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Layer layer = null;
			Transaction transaction = _locationLayer.StartAndGetTransaction();
			try
			{
				_locationLayer.ReadLock(transaction);
				//we are just reading in this transaction, not rollback required
				transaction.DisableRollback();

				layer = (Layer)_locationLayer.Project.CreateLayer(CreateUniqueName(name), LayerType.Point, _layerTargetFolder);
				layer.IDColumn.Length = 100;
				layer.DefaultProjection = projection;



				CalcReallocationFlows(outerProgress, transaction);



				var idColumn = (Column)layer.IDColumn;

				Column reallocationSourceFromColumn = (Column)layer.AddColumn(layer.ColumnCount, sourceColumnName, ColumnType.String, _locationLayer.IDColumn.Length);
				reallocationSourceFromColumnID = reallocationSourceFromColumn.ColumnID;

				Column reallocationSourceToColumn = (Column)layer.AddColumn(layer.ColumnCount, destColumnName, ColumnType.String, _locationLayer.IDColumn.Length);
				reallocationSourceToColumnID = reallocationSourceToColumn.ColumnID;

				Column reallocationSourceFlowColumn = (Column)layer.AddColumn(layer.ColumnCount, flowColumnName, ColumnType.Double, -1);
				reallocationSourceFlowColumnIDs = new[] { reallocationSourceFlowColumn.ColumnID };





				var progress = outerProgress == null ? new Progress("Progress_CreateReAllocationLayer", 0, _reallocationFlows.Count, 0) : outerProgress.CreateChild("Progress_CreateReAllocationLayer", 0, _reallocationFlows.Count);
				var progressParam = _locationLayer.Project.Backend.CreateProgress(progress);
				progressParam.FireStart();
				try
				{
					int step = 0;
					foreach (var kvp in _reallocationFlows)
					{
						progressParam.FireStep(step++);
						if (progressParam.Cancelled)
							throw new TransactionCancelledException();

						int sortedIndex;
						int unsortedIndex;
						string fromName;
						if (kvp.Key[0] == int.MinValue)
						{
							UnboundGeoObject geo = new UnboundGeoObject(
							new[] { new[] { _unallocatedLocation } }
								, Point.Empty);
							geo.CalcCentroid(LayerType.Point);
							sortedIndex = layer.InsertGeoObject(geo);
							unsortedIndex = layer.SortedIndexToUnsortedIndex_Impl(sortedIndex);
							fromName = emptyID;
						}
						else
						{
							var geo = _locationLayer.GetGeoObject_Unsorted_Impl(kvp.Key[0]).GetCoords();
							UnboundGeoObject sourceGeo = new UnboundGeoObject(
								geo
								, Point.Empty);
							sourceGeo.CalcCentroid(LayerType.Point);
							sortedIndex = layer.InsertGeoObject(sourceGeo);
							unsortedIndex = layer.SortedIndexToUnsortedIndex_Impl(sortedIndex);
							fromName = (string)_locationNameColumn[kvp.Key[0]];
						}
						string toName;
						if (kvp.Key[1] == int.MinValue)
							toName = emptyID;
						else if (kvp.Key[1] < 0)
							toName = _additionalLocations[~kvp.Key[1]].Name;
						else
							toName = (string)_locationNameColumn[kvp.Key[1]];
						reallocationSourceFlowColumn[unsortedIndex] = kvp.Value;
						reallocationSourceFromColumn[unsortedIndex] = fromName;
						reallocationSourceToColumn[unsortedIndex] = toName;
						idColumn[unsortedIndex] = fromName + " - " + toName;
					}
				}
				finally
				{
					progressParam.FireReset();
				}
				layer.Save();
				return layer;
			}
			catch
			{
				_locationLayer.RollbackTransaction();
				if (layer != null)
				{
					_locationLayer.Project.DeleteMember(layer.Key);
					layer = null;
				}
				throw;
			}
			finally
			{
				_locationLayer.CommitTransaction();
			}
		}


	}
}
