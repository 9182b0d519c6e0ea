/*
 * Assigns the objects of a district layer to named owners. It either matches point locations to
 * polygons, or grows districts outward from seed locations across a distance graph. Each method
 * runs inside one layer transaction and one multi-aggregation. It first clears the owner of every
 * object that is not deleted, grouped or locked, then seeds owners, then expands them in order of
 * accumulated edge distance from _distanceGraph, writing results through
 * _memberColumn.AggregateObject. Objects whose member or owner is locked are never rewritten; they
 * only block growth or count toward a district's sums. Owner names are mapped to dense integer
 * ids, so queue entries carry ints rather than strings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.District
{
	internal partial class DistrictLayer : IDistrictLayer
	{
		#region public methods

		/// <summary>
		/// Gives each unlocked object the matchColumnID value of the point lying inside it, then
		/// spreads those names along _distanceGraph edges to objects with no point, nearest seed
		/// first. Objects containing points with two different names keep the empty owner. An
		/// unknown column id throws ArgumentException, and cancelling the progress throws
		/// TransactionCancelledException.
		/// </summary>
		public void GenerateFromPoints(ILayer pointLayer, int matchColumnID)
		{
			// The cast requires the concrete Layer type; any other ILayer implementation throws
			// InvalidCastException here.
			Layer pointLayerImpl = (Layer)pointLayer;
			Transaction transaction = _layer.StartAndGetTransaction( "TA_DistrictGenerateFromPoints" );

			try
			{
				// The district layer is written and the point layer only read, so both locks are
				// taken under the same transaction before any data is touched.
				_layer.WriteLock(transaction);
				pointLayerImpl.ReadLock(transaction);

				LockChecker lockChecker = new LockChecker(_memberColumn);

				// All AggregateObject calls below pass this object; the inner finally makes
				// FinishMultiAggregation run even when an exception escapes.
				object multiAgr = _layer.StartMultiAggregation();
				try
				{
					Column pointColumn = (Column)pointLayerImpl.GetColumnByID(matchColumnID);
					if (pointColumn == null) 
						throw new ArgumentException("Err_InvalidColumnID");

					// compute bound and delete old objects
					for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
					{
						// Clears ownership by aggregating with an empty owner name. The physical
						// (unsorted) slot is converted to a sorted index because AggregateObject
						// takes sorted indices. Objects with a locked member or owner keep their
						// current owner.
						if (_layer.IsDeletedOrGrouped_Impl(i)) 
							continue;
						if (lockChecker.IsMemberLocked(i) || lockChecker.IsOwnerLocked(i))
							continue;

						int sortedIdx = _layer.UnsortedIndexToSortedIndex_Impl(i);
						_memberColumn.AggregateObject(sortedIdx, "", multiAgr);
					}

					// no points ?
					if (pointLayerImpl.LogicalObjectCount_Impl == 0) 
						return;

					// Reached only with at least one point. The clearing above stays in effect on
					// the early return, so an empty point layer just empties every unlocked
					// district. The graph is prepared here, before any traversal of it below.
					_distanceGraph.ConnectComponents();

					// compute centroid
					Point[] dests = new Point[pointLayerImpl.LogicalObjectCount_Impl];
					// dests is indexed by sorted point index; the same index is converted with
					// SortedIndexToUnsortedIndex_Impl later to read the point's column value.
					for(int i = 0 ; i < pointLayerImpl.LogicalObjectCount_Impl ; ++i)
					{
						dests[i] = pointLayerImpl.GetObjectCentroid(i);
					}

					// The owner layer must exist before owner names are written into the member
					// column.
					Layer ownerLayer = (Layer)_memberColumn.OwnerLayer;
					if (ownerLayer == null)
					{
						// not yet existing, create
						_memberColumn.CreateOwnerLayer();
						ownerLayer = (Layer)_memberColumn.OwnerLayer;
					}

					// Create ownerLayerColumn
					EnsureIDColumnSize(pointColumn.Length,null);

					// Progress runs over physical slots and is stepped with mainIndex, so deleted
					// slots still advance it.
					Progress prog = new Progress("Progress_CopyDataToTargetLayer",0,_layer.PhysicalObjectCount_Impl, 0, true);
					EventProgressParam fireProgress = _layer.Project.Backend.CreateProgress(prog);

					// An owner id is the position of its name in listOwnerNames. Example: names
					// seen in the order "North", "South", "North" get ids 0, 1, 0.
					Dictionary<string, int> mapOwnerNameToOwnerID = new Dictionary<string, int>();
					List<string> listOwnerNames = new List<string>();

					// Keys are accumulated distances, dequeued lowest first; each value pair is
					// (unsorted object index, owner id), and owner id -1 means the object must not
					// be written.
					PriorityQueue<double, PairOf<int>> sortedObjects = new PriorityQueue<double, PairOf<int>>(true);

					fireProgress.FireStart();
					try
					{
						for ( int mainIndex=0; mainIndex<_layer.PhysicalObjectCount_Impl; mainIndex++ )
						{
							fireProgress.FireStep( mainIndex );
							if (fireProgress.Cancelled)
							{
								throw new TransactionCancelledException();
							}

							if( _layer.IsDeletedOrGrouped_Impl( mainIndex ) )
							{
								continue;
							}

							// Locked objects enter at distance 0 with owner -1, so the unfold loop
							// marks them filled before any propagated name can reach them.
							if (lockChecker.IsMemberLocked(mainIndex) || lockChecker.IsOwnerLocked(mainIndex))
							{
								// delegate to main loop
								sortedObjects.Enqueue(0.0, new PairOf<int>(mainIndex, -1));
								continue;
							}

							// find ownerID by locating point in geo object
							int newOwnerID = int.MinValue;
							// The bounding box is a cheap filter. Polygon rings are loaded into
							// coordCache at most once per object, and only when some point passes
							// the box test.
							BoundingBox box = _layer.GetGeoObjectBox_Unsorted_Impl(mainIndex);
							Point[][] coordCache = null;
							// newOwnerID stays int.MinValue when no point lies inside, holds an id
							// of 0 or more for a single owner, and becomes -1 when points of two
							// owners lie inside.
							for ( int pi = 0; pi < dests.Length ; ++pi )
							{
								// point location within geo object's bounding box ?
								if (box.Contains(dests[pi]))
								{
									// add owner name if not exists
									int pk = pointLayerImpl.SortedIndexToUnsortedIndex_Impl(pi);
									// A name is registered as soon as its point is inside the box,
									// even if the polygon test then fails, so listOwnerNames can
									// hold names that are never written.
									string ownerName = pointColumn.GetFormattedValue(pk);
									int tempOwnerID;
									if( !mapOwnerNameToOwnerID.ContainsKey(ownerName))
									{
										tempOwnerID = listOwnerNames.Count;
										listOwnerNames.Add(ownerName);
										mapOwnerNameToOwnerID[ownerName] = tempOwnerID;
									}
									else
									{
										tempOwnerID = mapOwnerNameToOwnerID[ownerName];
									}

									// same owner?
									if ( tempOwnerID != newOwnerID )
									{
										// check polygon
										// point in polygon?
										if (coordCache == null)
										{
											coordCache = _layer.GetGeoObject_Unsorted_Impl(mainIndex).GetCoords();
										}
										// Even-odd rule over all rings: the point is inside only
										// when an odd number of rings contain it. Example: a point
										// inside the outer ring and inside one hole ring toggles
										// twice and ends outside.
										bool insideCompletePolygon = false;
										foreach (Point[] polygonCoords in coordCache)
										{
											if (GeometryTools.PointInPolygon(dests[pi], polygonCoords))
											{
												insideCompletePolygon = !insideCompletePolygon;
											}
										}
										if (insideCompletePolygon)
										{
											// The first inside point fixes the owner. A later
											// point with the same id is already skipped by the id
											// comparison above. One with a different id marks the
											// object as split and stops the scan.
											if (newOwnerID == int.MinValue)
											{
												// first point
												newOwnerID = tempOwnerID;
											}
											else if( newOwnerID != tempOwnerID )
											{
												// second point -> split object
												newOwnerID = -1;
												break;
											}
										}
									}
								}
							}

							// do we fill this object with values?
							if (newOwnerID != int.MinValue)
							{
								// first directly fill member column
								sortedObjects.Enqueue(0.0, new PairOf<int>(mainIndex, newOwnerID));
							}
						}
					}
					finally
					{
						// Reset sits in a finally so the progress is cleared on cancellation as
						// well.
						fireProgress.FireReset();
					}

					// unfold sorted objects
					Dictionary<int, bool> alreadyFilled = new Dictionary<int, bool>();
					// Multi-source shortest-path expansion: each vertex takes the owner of the
					// first entry dequeued for it, i.e. the seed with the smallest accumulated
					// distance, and alreadyFilled discards later entries. Example: seed A has an
					// edge of 3 to v, and seed B reaches v via w with edges 1 and 1. B's entry for
					// v arrives at 2, before A's at 3, so v gets B's name.
					while (sortedObjects.Count > 0)
					{
						// next one with lowest distance
						KeyValuePair<double, PairOf<int>> newObject = sortedObjects.Dequeue();

						// already filled?
						if (!alreadyFilled.ContainsKey(newObject.Value[0]))
						{
							alreadyFilled[newObject.Value[0]] = true;

							// Graph vertices outside the object range, or deleted or grouped, are
							// not written but still relay distance to their neighbours. Entries
							// with owner -1 (locked or split objects) hit the continue below
							// before the neighbour loop, so they act as barriers and spread
							// nothing.
							if (newObject.Value[0] >= 0 &&  // filled directly
								newObject.Value[0] < _layer.PhysicalObjectCount_Impl &&
								!_layer.IsDeletedOrGrouped_Impl(newObject.Value[0]))
							{
								// member already locked?
								if (newObject.Value[1] < 0) continue;

								int sortedIndex = _layer.UnsortedIndexToSortedIndex_Impl(newObject.Value[0]);
								_memberColumn.AggregateObject(sortedIndex, listOwnerNames[newObject.Value[1]], multiAgr);
							}

							DistanceGraph dg = _distanceGraph;
							// Filled neighbours are skipped to keep the queue small; duplicate
							// entries for one vertex can still be queued and are filtered when
							// dequeued.
							foreach (KeyValuePair<int, float> nextVertex in dg.GetEdges_Direct(newObject.Value[0]))
							{
								if (alreadyFilled.ContainsKey(nextVertex.Key))
									continue;

								sortedObjects.Enqueue(newObject.Key + nextVertex.Value, 
									new PairOf<int>(nextVertex.Key, newObject.Value[1]));
							}
						}
					}
				}
				finally
				{
					// Closes the batch opened by StartMultiAggregation, on both the normal and the
					// exceptional path.
					_layer.FinishMultiAggregation(multiAgr);
				}
			}
			catch
			{
				// Rethrows the original exception after rolling back.
				_layer.RollbackTransaction();
				throw;
			}
			finally
			{
				// Runs on every exit, including the early return and after the rollback in the
				// catch block.
				_layer.CommitTransaction();
			}
		}

		/// <summary>
		///This method creates a district layer using point layer.
		/// </summary>
		/// <param name="pointLayer">Point layer</param>
		/// <param name="matchColumnID">Match Column ID</param>
		/// <param name="locations">An array of points</param>
		/// <param name="regionNames">Region names associated to the points specified above.</param>
		public void GenerateFromPoints(ILayer pointLayer, int matchColumnID, Point[] locations, string[] regionNames)
		{
			// Same algorithm as the two-argument overload, but each object is also tested against
			// the extra locations, whose owner names come from regionNames at the same index.
			// regionNames must therefore be at least as long as locations. regionNames is also
			// passed to EnsureIDColumnSize.
			Layer pointLayerImpl = (Layer)pointLayer;
			Transaction transaction = _layer.StartAndGetTransaction( "TA_DistrictGenerateFromPoints" );

			try
			{
				_layer.WriteLock(transaction);
				pointLayerImpl.ReadLock(transaction);

				LockChecker lockChecker = new LockChecker(_memberColumn);

				object multiAgr = _layer.StartMultiAggregation();
				try
				{
					Column pointColumn = (Column)pointLayerImpl.GetColumnByID(matchColumnID);
					if (pointColumn == null)
						throw new ArgumentException("Err_InvalidColumnID");

					// Compute bound and delete old objects
					for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
					{
						if (_layer.IsDeletedOrGrouped_Impl(i))
							continue;
						if (lockChecker.IsMemberLocked(i) || lockChecker.IsOwnerLocked(i))
							continue;

						int sortedIdx = _layer.UnsortedIndexToSortedIndex_Impl(i);
						_memberColumn.AggregateObject(sortedIdx, "", multiAgr);
					}

					// no points ?
					if (pointLayerImpl.LogicalObjectCount_Impl == 0 && locations.Length == 0)
						return;

					// The early return above happens only when both the point layer and locations
					// are empty; with no layer points, dests is empty and only locations seed
					// owners.
					_distanceGraph.ConnectComponents();

					// compute centroid
					Point[] dests = new Point[pointLayerImpl.LogicalObjectCount_Impl];
					for(int i = 0 ; i < pointLayerImpl.LogicalObjectCount_Impl ; ++i)
					{
						dests[i] = pointLayerImpl.GetObjectCentroid(i);
					}

					Layer ownerLayer = (Layer)_memberColumn.OwnerLayer;
					if (ownerLayer == null)
					{
						// not yet existing, create
						_memberColumn.CreateOwnerLayer();
						ownerLayer = (Layer)_memberColumn.OwnerLayer;
					}

					// Create ownerLayerColumn
					EnsureIDColumnSize(pointColumn.Length,regionNames);

					Progress prog = new Progress("Progress_CopyDataToTargetLayer",0,_layer.PhysicalObjectCount_Impl, 0, true);
					EventProgressParam fireProgress = _layer.Project.Backend.CreateProgress (prog);

					Dictionary<string, int> mapOwnerNameToOwnerID = new Dictionary<string, int>();
					List<string> listOwnerNames = new List<string>();
					PriorityQueue<double, PairOf<int>> sortedObjects = new PriorityQueue<double, PairOf<int>>(true);

					fireProgress.FireStart();
					try
					{
						for ( int mainIndex=0; mainIndex<_layer.PhysicalObjectCount_Impl; mainIndex++ )
						{
							fireProgress.FireStep( mainIndex );
							if (fireProgress.Cancelled)
							{
								throw new TransactionCancelledException();
							}

							if( _layer.IsDeletedOrGrouped_Impl( mainIndex ) )
							{
								continue;
							}

							if (lockChecker.IsMemberLocked(mainIndex) || lockChecker.IsOwnerLocked(mainIndex))
							{
								// delegate to main loop
								sortedObjects.Enqueue(0.0, new PairOf<int>(mainIndex, -1));
								continue;
							}

							// find ownerID by locating point in geo object
							int newOwnerID = int.MinValue;
							BoundingBox box = _layer.GetGeoObjectBox_Unsorted_Impl(mainIndex);
							Point[][] coordCache = null;
							for ( int pi = 0; pi < dests.Length ; ++pi )
							{
								// point location within geo object's bounding box ?
								if (box.Contains(dests[pi]))
								{
									// add owner name if not exists
									int pk = pointLayerImpl.SortedIndexToUnsortedIndex_Impl(pi);
									string ownerName = pointColumn.GetFormattedValue(pk);
									int tempOwnerID;
									if( !mapOwnerNameToOwnerID.ContainsKey(ownerName))
									{
										tempOwnerID = listOwnerNames.Count;
										listOwnerNames.Add(ownerName);
										mapOwnerNameToOwnerID[ownerName] = tempOwnerID;
									}
									else
									{
										tempOwnerID = mapOwnerNameToOwnerID[ownerName];
									}

									// same owner?
									if ( tempOwnerID != newOwnerID )
									{
										// check polygon
										// point in polygon?
										if (coordCache == null)
										{
											coordCache = _layer.GetGeoObject_Unsorted_Impl(mainIndex).GetCoords();
										}
										bool insideCompletePolygon = false;
										foreach (Point[] polygonCoords in coordCache)
										{
											if (GeometryTools.PointInPolygon(dests[pi], polygonCoords))
											{
												insideCompletePolygon = !insideCompletePolygon;
											}
										}
										if (insideCompletePolygon)
										{
											if (newOwnerID == int.MinValue)
											{
												// first point
												newOwnerID = tempOwnerID;
											}
											else if( newOwnerID != tempOwnerID )
											{
												// second point -> split object
												newOwnerID = -1;
												break;
											}
										}
									}
								}
							}

							// Extra locations are tested only when the layer points did not
							// already split the object. They continue from the newOwnerID the
							// layer points left, and names from both sources share one id space. A
							// layer point and a location with different names in the same polygon
							// therefore also split it, while equal strings from either source map
							// to the same id.
							if (newOwnerID != -1)
							{
								for (int pi = 0; pi < locations.Length; ++pi)
								{
									// point location within geo object's bounding box ?
									if (box.Contains(locations[pi]))
									{
										// add owner name if not exists
										string ownerName = regionNames[pi];
										int tempOwnerID;
										if (mapOwnerNameToOwnerID.ContainsKey(ownerName) == false)
										{
											tempOwnerID = listOwnerNames.Count;
											listOwnerNames.Add(ownerName);
											mapOwnerNameToOwnerID[ownerName] = tempOwnerID;
										}
										else
										{
											tempOwnerID = mapOwnerNameToOwnerID[ownerName];
										}

										// same owner?
										if (tempOwnerID != newOwnerID)
										{
											// check polygon
											// point in polygon?
											if (coordCache == null)
											{
												coordCache = _layer.GetGeoObject_Unsorted_Impl(mainIndex).GetCoords();
											}
											bool insideCompletePolygon = false;
											foreach (Point[] polygonCoords in coordCache)
											{
												if (GeometryTools.PointInPolygon(locations[pi], polygonCoords))
												{
													insideCompletePolygon = !insideCompletePolygon;
												}
											}
											if (insideCompletePolygon)
											{
												if (newOwnerID == int.MinValue)
												{
													// first point
													newOwnerID = tempOwnerID;
												}
												else if (newOwnerID != tempOwnerID)
												{
													// second point -> split object
													newOwnerID = -1;
													break;
												}
											}
										}
									}
								}
							}

							// do we fill this object with values?
							if (newOwnerID != int.MinValue)
							{
								// first directly fill member column
								sortedObjects.Enqueue(0.0, new PairOf<int>(mainIndex, newOwnerID));
							}
						}
					}
					finally
					{
						fireProgress.FireReset();
					}

					// unfold sorted objects
					Dictionary<int, bool> alreadyFilled = new Dictionary<int, bool>();
					while (sortedObjects.Count > 0)
					{
						// next one with lowest distance
						KeyValuePair<double, PairOf<int>> newObject = sortedObjects.Dequeue();

						// already filled?
						if (!alreadyFilled.ContainsKey(newObject.Value[0]))
						{
							alreadyFilled[newObject.Value[0]] = true;

							if (newObject.Value[0] >= 0 &&  // filled directly
								newObject.Value[0] < _layer.PhysicalObjectCount_Impl &&
								!_layer.IsDeletedOrGrouped_Impl(newObject.Value[0]))
							{
								// member already locked?
								if (newObject.Value[1] < 0) continue;
								// aggregate object
								int sortedIndex = _layer.UnsortedIndexToSortedIndex_Impl(newObject.Value[0]);
								_memberColumn.AggregateObject(sortedIndex, listOwnerNames[newObject.Value[1]], multiAgr);
							}

							DistanceGraph dg = _distanceGraph;
							foreach (KeyValuePair<int, float> nextVertex in dg.GetEdges_Direct(newObject.Value[0]))
							{
								if (alreadyFilled.ContainsKey(nextVertex.Key))
									continue;

								sortedObjects.Enqueue(newObject.Key + nextVertex.Value, 
									new PairOf<int>(nextVertex.Key, newObject.Value[1]));
							}
						}
					}
				}
				finally
				{
					_layer.FinishMultiAggregation(multiAgr);
				}
			}
			catch
			{
				_layer.RollbackTransaction();
				throw;
			}
			finally
			{
				_layer.CommitTransaction();
			}
		}

		/// <summary>
		/// District is generated from distance.
		/// </summary>
		/// <param name="locationLayer">Location layer</param>
		/// <param name="locationColumnId">Location column id</param>
		/// <param name="maxDistance">Maximum distance</param>
		/// <param name="maxValues">All maximum values are computed on screen. The array is used to check the constraints and based on checking it is decided whether the object is added to district or not.</param>
		public void GenerateFromDistance(ILayer locationLayer, int locationColumnId, 
			float maxDistance, double[] maxValues)
		{
			// Grows one district per selected location, or per location when nothing is selected.
			// Each starts from the object containing the location's centroid (polygon layers) or
			// the object with the closest centroid (other types). Growth follows _distanceGraph in
			// distance order until maxDistance is passed or every object is filled. maxValues caps
			// each owner's sums of the objective columns and needs at least
			// _objectiveColumns.Count entries.
			Layer locationLayerImpl = (Layer)locationLayer;
			_layer.StartAndGetTransaction( "TA_DistrictGenerateFromDistance" );
			try
			{
				_layer.WriteLock();

				LockChecker lockChecker = new LockChecker(_memberColumn);

				object multiAgr = _layer.StartMultiAggregation();
				try
				{
					UserLayerView uv = (UserLayerView)locationLayerImpl.CurrentUserView;
					// An empty selection means every location object is used.
					bool hasSelection = (uv.SelectionCount > 0);

					List<int> destVertices = new List<int>();
					List<string> ownerNames = new List<string>();

					Column locationColumn = (Column)locationLayerImpl.GetColumnByID(locationColumnId);
					if (locationColumn == null) 
						throw new ArgumentException("Err_InvalidColumnID");

					for(int i = 0; i < locationLayerImpl.LogicalObjectCount_Impl; ++i)
					{
						if (!hasSelection || uv.IsSelected(i))
						{
							Point center = locationLayerImpl.GetObjectCentroid(i);
							// Locations with no matching object (key -1) are dropped, so
							// destVertices and ownerNames stay parallel and index i serves as the
							// owner id.
							int polykey = -1;
							if (_layer.Type == LayerType.Polygon)
							{
								polykey = _layer.GetPolygonKeyAt(center);
							}
							else
							{
								polykey = _layer.GetClosestCentroidKeyTo(center);
							}

							if (polykey >= 0)
							{
								int unsortedIndex = _layer.GetUnsortedObjectIndex(polykey);

								destVertices.Add(unsortedIndex);
								ownerNames.Add(locationColumn.GetFormattedValue(locationLayerImpl.SortedIndexToUnsortedIndex_Impl(i)));
							}
						}
					}

					if (destVertices.Count == 0) return;

					// hold objective column sums for existing owners
					double[,] ownerObjectiveSums = new double[ownerNames.Count,_objectiveColumns.Count];
					bool[] ownerObjectiveIsFull = new bool[ownerNames.Count];

					// first delete the remaining objects and fill
					// objective values of existing owners
					Dictionary<int, int> mapVertexIDToOwnerID = new Dictionary<int, int>();
					// Locked objects are not cleared. When their current owner name equals a raw
					// location name (compared before the pattern is applied), their objective
					// values count toward that owner and mark it full. Lookups are cached per
					// owner key. IndexOf takes the first match and gives -1 when there is none,
					// and then nothing is summed.
					for(int i = 0 ; i < _layer.PhysicalObjectCount_Impl ; ++i)
					{
						if (_layer.IsDeletedOrGrouped_Impl(i)) continue;

						// aggregate objective values for existing owners
						if (lockChecker.IsMemberLocked(i) || lockChecker.IsOwnerLocked(i))
						{
							int ownerID = -1;
							int ownerKey = _memberColumn.GetOwnerKey(i);
							if (mapVertexIDToOwnerID.ContainsKey(ownerKey))
								ownerID = mapVertexIDToOwnerID[ownerKey];
							else
							{
								string ownerName = _memberColumn.GetFormattedValue(i);
								ownerID = ownerNames.IndexOf(ownerName);
								mapVertexIDToOwnerID[ownerKey] = ownerID;
							}

							if (ownerID >= 0)
							{
								for(int j = 0 ; j < _objectiveColumns.Count ; ++j)
								{
									ownerObjectiveSums[ownerID,j] += _objectiveColumns[j].Column.GetValueAsDouble(i);
								}

								ownerObjectiveIsFull[ownerID] = true;
							}
							continue;
						}

						// delete old ownership
						int sortedIdx = _layer.UnsortedIndexToSortedIndex_Impl(i);
						_memberColumn.AggregateObject(sortedIdx, "", multiAgr);
					}
					// nothing to fill with ?
					if (locationLayerImpl.LogicalObjectCount_Impl == 0) return;

					// The graph is prepared before the traversal below.
					_distanceGraph.ConnectComponents();

					Layer ownerLayer = (Layer)_memberColumn.OwnerLayer;
					if (ownerLayer == null)
					{
						// not yet existing, create
						_memberColumn.CreateOwnerLayer();
						ownerLayer = (Layer)_memberColumn.OwnerLayer;
					}

					//Create OwnerIdColumn
					EnsureIDColumnSize(locationColumn.Length + _ownerNamePattern.Length,null);

					// create distinct owner names
					Dictionary<string, bool> ownerNameMap = new Dictionary<string, bool>();
					// name that explicitly refers an empty owner id must not be used
					ownerNameMap[_ownerNamePattern.Replace("#", "")] = true;
					// Each location name replaces '#' in _ownerNamePattern. The pattern with '#'
					// removed is reserved first, so no owner gets the name of an empty id.
					// Colliding names get a name from CreateNewOwnerName, with copyCount carried
					// across calls. Example: with pattern "Area #" and two locations named "A",
					// the first becomes "Area A" and the second collides.
					int copyCount = 1;
					for(int i = 0 ; i < ownerNames.Count ; ++i)
					{
						string ownerName = _ownerNamePattern.Replace("#", ownerNames[i]);
						if (ownerNameMap.ContainsKey(ownerName))
							ownerName = CreateNewOwnerName(ownerNameMap, false, ref copyCount);
						ownerNames[i] = ownerName;
						ownerNameMap[ownerName] = true;
					}

					// Counts down once per accepted vertex; growth stops when it reaches zero.
					int numObjectsLeftToFill = _layer.LogicalObjectCount_Impl;

					// filledVertices holds vertices already assigned or relayed. priorityMap
					// stores, per queued (owner, vertex) value, the best distance seen: negative
					// once that distance has been queued, positive when it was only recorded.
					// Readers always take the absolute value.
					Dictionary<int, bool> filledVertices = new Dictionary<int, bool>();

					// (vertex, strength)
					Dictionary<SubstituteVertex, float> priorityMap = new Dictionary<SubstituteVertex, float>();

					// initialize priority queue
					PriorityQueue<float, SubstituteVertex> substitutionSet = 
						new PriorityQueue<float, SubstituteVertex>(true);

					// Every seed starts at distance 0 with its owner index; when two locations
					// fall in the same object, the first one dequeued takes it.
					for ( int i = 0 ; i < destVertices.Count ; ++i )
					{
						if (destVertices[i] >= 0)
						{
							SubstituteVertex sv = new SubstituteVertex();
							sv.Owner = i;
							sv.VertexID = destVertices[i];
							substitutionSet.Enqueue(0, sv);
						}
					}

					// Scratch buffer reused for each candidate vertex.
					double[] objectiveValues = new double[_objectiveColumns.Count];
					
					Progress prog = new Progress("Progress_DistrictGenerateFromDistance",0,numObjectsLeftToFill,0);
					EventProgressParam fireProgress = _layer.Project.Backend.CreateProgress (prog);

					fireProgress.FireStart();
					try
					{
						// connection map
						while (substitutionSet.Count > 0)
						{
							// next substitute with minimal distance
							KeyValuePair<float, SubstituteVertex> sub = substitutionSet.Dequeue();						
							// A smaller distance stored in priorityMap replaces the queued key.
							// Because entries come out lowest first, the first one beyond
							// maxDistance ends all growth.
							if ( priorityMap.ContainsKey ( sub.Value ) )
							{
								float old_substrength = Math.Abs(priorityMap[sub.Value]);
								if ( old_substrength < sub.Key )
								{
									sub = new KeyValuePair<float, SubstituteVertex>(old_substrength, sub.Value); 
								}
							}

							// object too far away?
							if (sub.Key > maxDistance) break;

							// object already generated?
							if (filledVertices.ContainsKey(sub.Value.VertexID))
								continue;

							// Once dequeued, this (owner, vertex) value no longer has a pending
							// distance.
							priorityMap.Remove(sub.Value);

							if (sub.Value.VertexID >= 0 && 
								sub.Value.VertexID < _layer.PhysicalObjectCount_Impl &&
								!_layer.IsDeletedOrGrouped_Impl(sub.Value.VertexID))
							{
								// read and check objective values
								bool withinLimits = true;
								// Null and DBNull count as 0 and negative values are clamped to 0.
								// A vertex is over the limit as soon as one objective would push
								// the owner's sum above maxValues[i].
								for(int i = 0 ; i < objectiveValues.Length ; ++i)
								{
									object valueObj = _objectiveColumns[i].Column[sub.Value.VertexID];
									if (valueObj == null || Convert.IsDBNull(valueObj))
										objectiveValues[i] = 0;
									else
										objectiveValues[i] = Math.Max(0, Convert.ToDouble(valueObj));

									// Example: maxValues {100}, an owner with no members, and a
									// vertex value of 150. The check fails, but the vertex is
									// still accepted because the owner is not full; the sum
									// becomes 150 and the owner becomes full. The next vertex,
									// valued 10, gives 160 > 100 and is rejected.
									if (objectiveValues[i] + ownerObjectiveSums[sub.Value.Owner,i] > maxValues[i])
									{
										withinLimits = false;
										break;
									}
								}

								// new substitute added and it was not filled maximal ?
								if (withinLimits || !ownerObjectiveIsFull[sub.Value.Owner])
								{
									// add substitute to distritct
									for(int i = 0 ; i < objectiveValues.Length ; ++i)
									{
										// A rejected vertex is not marked filled, so another owner
										// may still take it, and this owner does not expand beyond
										// it.
										ownerObjectiveSums[sub.Value.Owner,i] += objectiveValues[i];
									}

									// A reached locked vertex counts as filled and toward the
									// sums, but its existing owner name is kept.
									filledVertices[sub.Value.VertexID] = true;

									if (!lockChecker.IsMemberLocked(sub.Value.VertexID) && !lockChecker.IsOwnerLocked(sub.Value.VertexID))
									{
										_memberColumn.AggregateObject(_layer.UnsortedIndexToSortedIndex_Impl(sub.Value.VertexID), 
											ownerNames[sub.Value.Owner], multiAgr);
									}

									ownerObjectiveIsFull[sub.Value.Owner] = true;
									// update number of free objects
									--numObjectsLeftToFill;
									// update progress
									fireProgress.FireStep(_layer.LogicalObjectCount_Impl - numObjectsLeftToFill);
									if (fireProgress.Cancelled)
									{
										throw new TransactionCancelledException();
									}
									// break condition
									if (numObjectsLeftToFill == 0) break;

									// add neighbours to list of substitutions
									foreach (KeyValuePair<int, float> edge in _distanceGraph.GetEdges_Direct(sub.Value.VertexID))
									{
										if (filledVertices.ContainsKey(edge.Key)) 
											continue;

										SubstituteVertex nextSub = new SubstituteVertex();
										nextSub.Owner = sub.Value.Owner;
										nextSub.VertexID = edge.Key;										
										// The neighbour's distance is the accumulated distance,
										// lowered to any magnitude already stored for the same
										// value. It is stored negated to mark it as queued;
										// negative vertex ids are queued but never stored.
										float distance = sub.Key + edge.Value;
										if ( priorityMap.ContainsKey(nextSub) )
										{
											float old_substrength = Math.Abs(priorityMap[nextSub]);
											distance = Math.Min (distance, old_substrength);
										}
										substitutionSet.Enqueue(distance, nextSub);
										if (nextSub.VertexID >= 0)
										{
											priorityMap[nextSub] = -distance;
										}
									}
								}
							}
							else
							{
								// add neighbours to list of substitutions (also handle non existing destinations)
								filledVertices[sub.Value.VertexID] = true;

								// Vertices that are not live objects are marked filled without
								// decreasing numObjectsLeftToFill and only relay distance to their
								// neighbours.
								foreach (KeyValuePair<int, float> edge in _distanceGraph.GetEdges_Direct(sub.Value.VertexID))
								{
									if (filledVertices.ContainsKey(edge.Key)) 
										continue;

									SubstituteVertex nextSub = new SubstituteVertex();
									nextSub.Owner = sub.Value.Owner;
									nextSub.VertexID = edge.Key;
									float distance = sub.Key + edge.Value;
									bool old_closed = false;
									if ( priorityMap.ContainsKey(nextSub) )
									{
										float old_substrength = priorityMap[nextSub];
										old_closed = ( old_substrength < 0 );
										old_substrength = Math.Abs(old_substrength);
										// A value already queued at a strictly shorter distance is
										// not queued again.
										if ( old_closed )
										{
											if ( old_substrength < distance )
											{
												continue;
											}
										}
									}

									if (nextSub.VertexID < 0)
									{
										substitutionSet.Enqueue(distance, nextSub);
									}
									else
									{
										// The value is queued and marked negative when it is new
										// or its queued distance was not shorter. A positive entry
										// is only overwritten, without queuing.
										if (old_closed || !priorityMap.ContainsKey(nextSub))
										{
											substitutionSet.Enqueue(distance, nextSub);
											priorityMap[nextSub] = -distance;
										}
										else
										{
											priorityMap[nextSub] = distance;
										}
									}
								}
							}
						}
					}
					finally
					{
						// Reset runs on cancellation as well.
						fireProgress.FireReset();
					}
				}
				finally
				{
					// Closes the aggregation batch on every path.
					_layer.FinishMultiAggregation(multiAgr);
				}
			}
			catch
			{
				// Rethrows the original exception after rolling back.
				_layer.RollbackTransaction();
				throw;
			}
			finally
			{
				// Runs on every exit, including both early returns.
				_layer.CommitTransaction();
			}
		}

		#endregion
	}
}
