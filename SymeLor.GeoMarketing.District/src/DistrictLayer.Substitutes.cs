using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Linq.Expressions;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.District {
	internal partial class DistrictLayer : IDistrictLayer {
		private static Random random = new Random();

		private class ObjectiveColumn {
			public Column Column;
			public double Weight;
		}

		#region Substitutes
		/// <summary>
		/// Fills each target column with the nearest other location's name, nearest first, by
		/// running one shortest-path search per location over the distance graph at the same time.
		/// A vertex gets one name per target column; distances above maxDistance leave the
		/// remaining columns empty.
		/// </summary>
		public void AssignSubstitutes(ILayer locationLayer, int locationColumnId, int[] assignedColumnIDs, int[] targetColumnIDs, float maxDistance) {
			Transaction tr = this._layer.StartAndGetTransaction("TA_DistrictAssignSubstitutes");
			try {
				this._layer.WriteLock(tr);

				object multiTr = this._layer.StartMultiAggregation();
				try {
					Layer locationLayerInternal = (Layer)locationLayer;

					locationLayerInternal.ReadLock(tr);
					locationLayerInternal.LoadNow();

					int lLCount = locationLayerInternal.LogicalObjectCount_Impl;
					// Sort the district names to be able to do a binary search
					string[] centroidDistrictNames = new string[lLCount];
					int[] centroidVertexIDs = new int[lLCount];
					int objectCount = 0;
					Column locationIdentityColumn = locationLayerInternal.GetColumnByID(locationColumnId) as Column;
					if (locationIdentityColumn == null) {
						throw new ArgumentException("Err_UnknownColumn");
					}
					for (int i = 0; i < locationLayerInternal.PhysicalObjectCount_Impl; i++) {
						if (!locationLayerInternal.IsDeletedOrGrouped_Impl(i)) {
							centroidDistrictNames[objectCount] = locationIdentityColumn.GetFormattedValue(i);
							Point pt = locationLayerInternal.GetGeoObjectCentroid_Unsorted_Impl(i);
							int vertexID = -1;
							// find containing zip polygon -> central vertex
							if (this._layer.Type == LayerType.Geo) {
								int key = this._layer.GetPolygonKeyAt(pt);
								if (key >= 0) {
									vertexID = this._layer.GetUnsortedObjectIndex(key);
								}
							}
							if (vertexID < 0) {
								vertexID = this._layer.FindBestCentroidIndex_Impl(pt);
							}
							// vertex may be in another, already assigned, district,
							//  but its first edge can point to target or source vertices

							centroidVertexIDs[objectCount] = vertexID;
							objectCount++;
						}
					}
					// Sorting names together with their vertex IDs keeps the two arrays aligned,
					// so a binary-search position later serves as the owner index for both.
					// Entries past objectCount stay null and sort first.
					Array.Sort(centroidDistrictNames, centroidVertexIDs);

					List<Column> assignedColumns = new List<Column>();
					for (int i = 0; i < assignedColumnIDs.Length; i++) {
						Column assignedColumn = this._layer.GetColumnByID(assignedColumnIDs[i]) as Column;
						if (assignedColumn != null) {
							assignedColumns.Add(assignedColumn);
						}
					}
					List<Column> targetColumns = new List<Column>();
					for (int i = 0; i < targetColumnIDs.Length; i++) {
						Column writeColumn = this._layer.GetColumnByID(targetColumnIDs[i]) as Column;
						if (writeColumn != null) {
							targetColumns.Add(writeColumn);
						}
						else {
							continue;
						}
						// Owner columns are cleared through the member column's aggregation, and
						// other columns by writing an empty string, so every target column starts
						// blank before any names are written.
						if (writeColumn.IsOwnerColumn) {
							for (int j = 0; j < this._layer.LogicalObjectCount_Impl; j++) {
								this._memberColumn.AggregateObject(j, null, multiTr);
							}
						}
						else {
							for (int j = 0; j < this._layer.PhysicalObjectCount_Impl; j++) {
								writeColumn.SetValue(j, "", tr);
							}
						}
					}

					// 2.1.2. Create a double index and an list to record the new relations:
					// Zip/DC, substitute district column index/target district column
					Dictionary<int, int[]> existingOwners = new Dictionary<int, int[]>(this._layer.LogicalObjectCount_Impl);
					Dictionary<int, int> assignedMembers = new Dictionary<int, int>(this._layer.LogicalObjectCount_Impl);
					int remainingSources = this._layer.LogicalObjectCount_Impl;
					for (int sourceVertexID = 0; sourceVertexID < this._layer.PhysicalObjectCount_Impl; sourceVertexID++) {
						if (!this._layer.IsDeletedOrGrouped_Impl(sourceVertexID)) {
							// Each row holds the positions of the locations already assigned to
							// this vertex: first the assigned columns, then one slot per target
							// column as it is filled. A value of -1 marks a slot that is empty or
							// unmatched.
							int[] existingOwnerRow = new int[assignedColumns.Count + targetColumns.Count];
							existingOwners[sourceVertexID] = existingOwnerRow;
							assignedMembers[sourceVertexID] = 0;
							for (int cIt = 0; cIt < assignedColumns.Count; cIt++) {
								string districtName = assignedColumns[cIt].GetFormattedValue(sourceVertexID);
								// The position is only valid because centroidDistrictNames was
								// sorted; a name that is not found gives a negative result and is
								// stored as -1.
								int pos = Array.BinarySearch(centroidDistrictNames, districtName);
								//2.1.3. Find the index of the source vertex in each existing district column and write it to the double index.
								if (pos < 0) {
									existingOwnerRow[cIt] = -1;
								}
								else {
									existingOwnerRow[cIt] = pos;
								}
							}
							for (int i = assignedColumns.Count; i < existingOwnerRow.Length; i++) {
								existingOwnerRow[i] = -1;
							}
						}
					}

					// 2.2. Select a vertex
					using (CachedBTree<SubstituteVertex, bool> queued = new CachedBTree<SubstituteVertex, bool>(Backend.Backend.CacheManager, false))
					using (CachedList<KeyValuePair<float, SubstituteVertex>> queuedStore = new CachedList<KeyValuePair<float, SubstituteVertex>>(Backend.Backend.CacheManager))
					{
						// Items come out in order of increasing distance, so the first time a
						// vertex is reached for an owner, it is reached by that owner's shortest
						// path.
						PriorityQueue<float, SubstituteVertex> buffer = new PriorityQueue<float, SubstituteVertex>(true, queuedStore);
						// 2.2.1.1 : Insert as many vertices to the list.
						for (int sourceVertexID = 0; sourceVertexID < centroidVertexIDs.Length; sourceVertexID++) {
							if (centroidVertexIDs[sourceVertexID] >= 0) {
								SubstituteVertex point = new SubstituteVertex();
								point.Owner = sourceVertexID;
								point.VertexID = centroidVertexIDs[sourceVertexID];
								// distance is 0 -> do not calculate priority
								buffer.Enqueue(0f, point);
							}
						}

						Shared.Progress solveProgressMax = new Shared.Progress("Progress_DistrictAssignSubstitutes", 0, remainingSources, 0);
						EventProgressParam eventProgressMax = this._layer.Project.Backend.CreateProgress(solveProgressMax);
						eventProgressMax.FireStart();
						try {
							while (buffer.Count > 0) {
								KeyValuePair<float, SubstituteVertex> bufferFront = buffer.Dequeue();
								// 2.2.2.1 : Stop algorithm if the distance of the item is above the maximum distance
								// 2.2.2.2 : Remove the item from the vertex queue
								if (bufferFront.Key > maxDistance) {
									break;
								}
								// The key is the pair of owner and vertex, so each location
								// searches the graph on its own and one location can reach a
								// vertex that another location has already reached.
								if (!queued.ContainsKey(bufferFront.Value)) {
									// 2.2.2.3 : Add the item to the finished vertex list
									queued.Insert(bufferFront.Value, true);
									// 2.2.2.4 : If the vertex is associated with a source polygon:
									if (bufferFront.Value.VertexID >= 0 && bufferFront.Value.VertexID < this._layer.PhysicalObjectCount_Impl) {
										if (!this._layer.IsDeletedOrGrouped_Impl(bufferFront.Value.VertexID)) {
											int assignedCount = assignedMembers[bufferFront.Value.VertexID];
											if (assignedCount < targetColumns.Count) {
												// 2.2.2.4.1 : Check whether the owner district is already a substitute at another target column
												bool foundOwner = true;
												int[] existingOwnerRow = existingOwners[bufferFront.Value.VertexID];
												// Only the filled slots are checked: the assigned
												// columns plus the target slots written so far. This
												// keeps the same location from appearing twice for
												// one vertex.
												for (int i = 0; i < assignedCount + assignedColumns.Count; i++) {
													if (existingOwnerRow[i] == bufferFront.Value.Owner) {
														foundOwner = false;
														break;
													}
												}
												if (foundOwner) {
													// 2.2.2.4.3 : Write the current owner district name to the destination field.
													existingOwnerRow[assignedCount + assignedColumns.Count] = bufferFront.Value.Owner;
													Column writeColumn = targetColumns[assignedCount];
													if (writeColumn.IsOwnerColumn) {
														// The aggregation call takes a sorted index, while
														// SetValue below takes the unsorted vertex ID.
														this._memberColumn.AggregateObject(this._layer.UnsortedIndexToSortedIndex_Impl(bufferFront.Value.VertexID), centroidDistrictNames[bufferFront.Value.Owner], multiTr);
													}
													else {
														writeColumn.SetValue(bufferFront.Value.VertexID, centroidDistrictNames[bufferFront.Value.Owner], tr);
													}
													assignedCount++;
													assignedMembers[bufferFront.Value.VertexID] = assignedCount;
													// 2.2.3.1 : Reduce the number of remaining polygons by one.
													if (assignedCount == targetColumns.Count) {
														remainingSources--;
														eventProgressMax.FireStep(this._layer.LogicalObjectCount_Impl - remainingSources);
														if (eventProgressMax.Cancelled) {
															throw new TransactionCancelledException();
														}
														// 2.2.3.2 : If there are no more polygons: Finish algorithm.
														if (remainingSources == 0) {
															break;
														}
													}
												}
											}
										}
									}
									// 2.2.2.5 : Add all adjacent vertices to the vertex queue.
									foreach (KeyValuePair<int, float> pair in this._distanceGraph.GetEdges_Direct(bufferFront.Value.VertexID)) {
										SubstituteVertex point = new SubstituteVertex();
										point.Owner = bufferFront.Value.Owner;
										point.VertexID = pair.Key;
										if (!queued.ContainsKey(point)) {
											// The new distance is the path length to this vertex
											// plus the edge length. Duplicates may be queued, and
											// the check on queued when they are dequeued skips the
											// later, longer copies.
											buffer.Enqueue(bufferFront.Key + pair.Value, point);
										}
									}
								}
								// 2.2.3 : Go back to step 2.2.
							}
						} finally {
							eventProgressMax.FireReset();
						}
					}
				} finally {
					this._layer.FinishMultiAggregation(multiTr);
				}
			} catch {
				// Both the rollback and the commit in finally run when an exception occurs, with
				// the rollback first.
				this._layer.RollbackTransaction();
				throw;
			} finally {
				this._layer.CommitTransaction();
			}
		}
		#endregion
	}
}
