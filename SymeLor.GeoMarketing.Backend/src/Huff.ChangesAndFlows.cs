using SymeLor.GeoMarketing.Shared;
using IntInt = SymeLor.GeoMarketing.Shared.PairOf<int>;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Interfaces;
using System.Collections.Generic;
using System;
using System.Drawing;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Shared.Huff;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Huff : SymeLor.GeoMarketing.Interfaces.IHuff, System.IDisposable
	{
		#region Marketshare changes layer(s)
		/// <summary>
		/// Returns a newly created and filled layer containing the re-allocation (aka netto changes) flows. For each location 
		/// with a net change there will be one object within the layer, with one column describing the positive (inflow) and 
		/// another one describing the negative (outflow) value. 
		/// </summary>
		/// <param name="positiveFlowColumnName">The name of the new layer's column reporting the net change.</param>
		/// <param name="negativeFlowColumnName">The name of the new layer's column reporting the negated net change.</param>
		/// <param name="outerProgress">The progress container of the calling function.</param>
		/// <returns>A data filled ILayer containing one object per changed location (see above).</returns>
		private ILayer CreateNettoChangesLayer(
			string name,
			IProjection projection,
			string positiveFlowColumnName,
			string negativeFlowColumnName,
			Progress outerProgress)
		{
			// Every public entry on this instance checks disposal first, since the layers and
			// caches it reads are released on dispose.
			if (_disposed)
				throw new System.ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Layer retVal = null;
			Transaction transaction = _locationLayer.StartAndGetTransaction(null);
			try
			{
				_locationLayer.ReadLock(transaction);
				transaction.DisableRollback();

				// The layer is created before the flows are computed so that the catch block can
				// delete it if computing the flows fails or is cancelled.
				retVal = (Layer)_locationLayer.Project.CreateLayer(CreateUniqueName(name), LayerType.Point, _layerTargetFolder);
				retVal.DefaultProjection = projection;
				// Flows are cached in _reallocationFlows, so this only computes them on the first
				// call and later calls reuse them.
				CalcReallocationFlows(outerProgress, transaction);

				Column positiveFlowColumn = (Column)retVal.AddColumn(retVal.ColumnCount, positiveFlowColumnName, ColumnType.Double, -1);
				Column negativeFlowColumn = (Column)retVal.AddColumn(retVal.ColumnCount, negativeFlowColumnName, ColumnType.Double, -1);
				Column idColumn = (Column)retVal.IDColumn;

				// The step count is the number of flow pairs, matching the one FireStep per pair
				// in the first loop below.
				Progress childProgress = (outerProgress == null) ?
					new Progress("Progress_CreateReAllocationLayer", 0, _reallocationFlows.Count, 0, true) :
					outerProgress.CreateChild("Progress_CreateReAllocationLayer", 0, _reallocationFlows.Count, true);

				EventProgressParam param = _locationLayer.Project.Backend.CreateProgress(childProgress);

				param.FireStart();
				try
				{
					int i = 0;
					// Each flow is booked twice, as a loss at its source and a gain at its target.
					// For example, flows 3→5 of 10 and 5→7 of 4 give 3: -10, 5: +6 and 7: +4.
					Dictionary<int, double> netChangesPerGeoLocationId = new Dictionary<int, double>();
					foreach (KeyValuePair<IntInt, double> kvp in _reallocationFlows)
					{
						param.FireStep(i++);
						if (param.Cancelled)
							throw new TransactionCancelledException();

						// kvp.Key holds the source [0] and the target [1] of the flow.
						if (kvp.Key[0] != int.MinValue) // i.e. if it's not the additional location
						{
							double value = -kvp.Value;
							if (netChangesPerGeoLocationId.ContainsKey(kvp.Key[0])) value += netChangesPerGeoLocationId[kvp.Key[0]];
							netChangesPerGeoLocationId[kvp.Key[0]] = value;
						}

						if (kvp.Key[1] != int.MinValue)
						{ // i.e. if it's not the additional location
							double value = kvp.Value;
							if (netChangesPerGeoLocationId.ContainsKey(kvp.Key[1])) value += netChangesPerGeoLocationId[kvp.Key[1]];
							netChangesPerGeoLocationId[kvp.Key[1]] = value;
						}
					}



					foreach (var pair in netChangesPerGeoLocationId)
					{
						string name2;
						Point[][] locationCoords;

						// Negative ids other than int.MinValue are additional what-if locations
						// stored as the bitwise complement of their index. For example, -1 maps to
						// index 0 and -3 maps to index 2.
						if (pair.Key < 0)
						{
							HuffWhatIfLocation addLocation = _additionalLocations[~pair.Key];
							name2 = addLocation.Name;
							locationCoords = new Point[1][];
							locationCoords[0] = new Point[] { addLocation.GeoLocation };
						}
						else
						{
							locationCoords = _locationLayer.GetGeoObject_Unsorted_Impl(pair.Key).GetCoords();
							name2 = (string)_locationNameColumn[pair.Key];
						}
						// The centroid passed in is a placeholder and is replaced by the next
						// call.
						UnboundGeoObject ugo = new UnboundGeoObject(locationCoords, new Point(0, 0));  // (0,0) is not the centroid here
						ugo.CalcCentroid(LayerType.Point);

						// Column values must be written at the unsorted index, so the sorted
						// position returned by the insert is converted first.
						int sortedIndex = retVal.InsertGeoObject(ugo);
						int unsortedIndex = retVal.SortedIndexToUnsortedIndex_Impl(sortedIndex);

						idColumn[unsortedIndex] = name2;
						positiveFlowColumn[unsortedIndex] = pair.Value;
						negativeFlowColumn[unsortedIndex] = -pair.Value;
					}
				}
				finally
				{
					param.FireReset();
				}

				retVal.Save();
				return retVal;
			}
			catch
			{
				// The new layer is removed so that a failed or cancelled run leaves no partial
				// layer in the project.
				_locationLayer.RollbackTransaction();
				if (retVal != null)
				{
					_locationLayer.Project.DeleteMember(retVal.Key);
					retVal = null;
				}
				throw;
			}
			finally
			{
				// The commit runs on every path, including after the rollback, so the transaction
				// opened above is always closed.
				_locationLayer.CommitTransaction();
			}
		}

		/// <summary>
		/// Creates multiple layers representing the market share changes.
		/// </summary>
		/// <param name="marketShareChangesLayerName">A name to be used for the market share changes layer (the 
		/// source location's name will be added to the name).</param>
		/// <param name="probabilityChangeColumnName">The name of the layer's column reporting the probability changes.</param>
		/// <param name="sourceKeys">One entry for each layer to be calculated: the object key of the source location 
		/// (must be a location of the previously used location layer or negative if it is an "additional" location).</param>
		/// <param name="layerKeys">The output parameter will be receiving the keys of the newly created layers.</param>
		/// <param name="columnIDs">The output parameter will be receiving the columnIDs</param>
		/// <param name="outerProgress">Progress reporting values.</param>
		private void CreateMarketShareChangesLayers(
			string marketShareChangesLayerName,
			string probabilityChangeColumnName,
			int[] sourceKeys,
			string[] sourceNames,
			IProjection projection,
			Progress outerProgress,
			out string[] layerKeys,
			out int[] columnIDs
			)
		{
			// All per-source layers are created inside this one transaction. A failure on any
			// source rolls back the whole batch.
			Transaction transaction = _locationLayer.StartAndGetTransaction(null);
			try
			{
				_locationLayer.ReadLock();
				transaction.DisableRollback();
				List<string> keys = new List<string>();
				List<int> IDs = new List<int>();
				for (int i = 0; i < sourceKeys.Length; i++)
				{
					string source = string.Empty;
					int sIndex;
					// Additional locations keep their negative, complemented key as the index.
					// Layer locations are converted from the object key to the sorted index, which
					// is what CreateMarketShareChangesLayer receives.
					if (sourceKeys[i] < 0)
					{ // it's an "additional" location
						source = _additionalLocations[~sourceKeys[i]].Name;
						sIndex = sourceKeys[i];
					}
					else
					{
						// sourceNames must be parallel to sourceKeys. It is only read for
						// non-negative keys.
						source = sourceNames[i];
						sIndex = _locationLayer.UnsortedIndexToSortedIndex_Impl(_locationLayer.GetUnsortedObjectIndex(sourceKeys[i]));
					}
					string name2 = marketShareChangesLayerName + " " + source;
					Layer layer;
					Column column;
					CreateMarketShareChangesLayer(sIndex, name2, probabilityChangeColumnName, projection, outerProgress, out layer, out column);
					keys.Add(layer.Key);
					IDs.Add(column.ColumnID);
				}
				layerKeys = keys.ToArray();
				columnIDs = IDs.ToArray();
			}
			catch
			{
				_locationLayer.RollbackTransaction();
				throw;
			}
			finally
			{
				_locationLayer.CommitTransaction();
			}
		}
		#endregion


		/// <summary>
		/// Builds two copies of the location layer: one without the removed locations, and, only if
		/// some were removed, one holding just those locations.
		/// </summary>
		private void CreateUnchangedAndClosingLocationsLayer(out string unchangedLocationsLayerKey, out string closingLocationsLayerKey, string unchangedLayerName, string closingLayerName, Progress outerProgress)
		{
			// create the unchangedLocationsLayerKey from the location layer duplicate
			Layer unchangedLocationsLayer = ((Layer)LocationLayer).Duplicate(LocationLayer.Project, false, outerProgress);
			unchangedLocationsLayer.Name = CreateUniqueName(unchangedLayerName);
			if (unchangedLocationsLayer.Metadata != null)
				unchangedLocationsLayer.Metadata["LayerLegendName"] = unchangedLayerName;
			unchangedLocationsLayer.Folder = _layerTargetFolder;
            RemoveUnnecessaryColumns(unchangedLocationsLayer, null);
			unchangedLocationsLayerKey = unchangedLocationsLayer.Key;
			closingLocationsLayerKey = null;

			// When nothing is removed, closingLocationsLayerKey stays null.
			if (RemovedLocationIndices != null && RemovedLocationIndices.Length > 0)
			{
				#region Determine the removed locations
				Transaction transaction = _locationLayer.StartAndGetTransaction("Create location layers");
				try
				{
					_locationLayer.ReadLock(transaction);
					Layer layerRemoved = ((Layer)LocationLayer).Duplicate(LocationLayer.Project, false, outerProgress);
					layerRemoved.Name = CreateUniqueName(closingLayerName);
					if (layerRemoved.Metadata != null)
						layerRemoved.Metadata["LayerLegendName"] = closingLayerName;
					layerRemoved.Folder = _layerTargetFolder;
                    RemoveUnnecessaryColumns(layerRemoved, null);
					closingLocationsLayerKey = layerRemoved.Key;

					UserLayerView layerRemovedView = (UserLayerView)layerRemoved.CurrentUserView;
					UserLayerView unchangedView = (UserLayerView)unchangedLocationsLayer.CurrentUserView;

					// unselect everything in both layers
					layerRemovedView.ClearSelection(-3);
					unchangedView.ClearSelection(-3);

					// Now select the removed ones
					for (int i = 0; i < RemovedLocationIndices.Length; i++)
					{
						int objectKey = LocationLayer.GetObjectKey(RemovedLocationIndices[i]);
						layerRemovedView.SetSelectedByKey(objectKey, true);
						unchangedView.SetSelectedByKey(objectKey, true);
					}
					// invert the selection and delete everything BUT the removed locations in the removed locations layer
					layerRemovedView.ToggleAll();
					layerRemoved.DeleteObject(-2);
					// delete the selected objects in the unchanged locations layer
					unchangedLocationsLayer.DeleteObject(-2);
					// and un-select everything again
					unchangedView.ClearSelection(-3);
					layerRemovedView.ClearSelection(-3);

					layerRemoved.Save();
				}
				catch
				{
					_locationLayer.RollbackTransaction();
					throw;
				}
				finally
				{
					_locationLayer.CommitTransaction();
				}
				#endregion
			}

			unchangedLocationsLayer.Save();
		}

		/// <summary>
		/// Like the unchanged layer, but it also keeps the result potential columns listed in
		/// resultPotentialColumnIDs.
		/// </summary>
		private void CreateChosenLocationsLayer(out string unchangedLocationsLayerKey, string unchangedLayerName, int[] resultPotentialColumnIDs, Progress outerProgress)
		{
			// create the unchangedLocationsLayerKey from the location layer duplicate
			Layer unchangedLocationsLayer = ((Layer)LocationLayer).Duplicate(LocationLayer.Project, false, outerProgress);
			unchangedLocationsLayer.Name = CreateUniqueName(unchangedLayerName);
			if (unchangedLocationsLayer.Metadata != null)
				unchangedLocationsLayer.Metadata["LayerLegendName"] = unchangedLayerName;
			unchangedLocationsLayer.Folder = _layerTargetFolder;
			RemoveUnnecessaryColumns(unchangedLocationsLayer, resultPotentialColumnIDs);
			unchangedLocationsLayerKey = unchangedLocationsLayer.Key;

			unchangedLocationsLayer.Save();
		}


		/// <summary>
		/// Calculates the changes in allocated potential for one specific location;
		/// this location being flown to or away from or has attraction changes.
		/// Note: This method also calculates the potentials (if not calculated yet).
		/// </summary>
		/// <param name="bruttoChanges">Mapping of each relocation pair to the column collections containing value changes.
		/// The double[][] contains the gained [0] and the lost [1] allocated potentials per potential column.
		/// </param>
		/// <param name="outerProgress">Progress reporting values.</param>
		private void GetRelocationBruttoChanges(
			Dictionary<IntInt, double[][]> bruttoChanges,
			Progress outerProgress)
		{
			// Routing and both allocations are brought up to date first, because the merge walk
			// below reads both allocation containers.
			Transaction transaction = _locationLayer.StartAndGetTransaction(null);

			try
			{
				_locationLayer.ReadLock();

				if (FocusedUnsortedIndices == null)
				{
					if (!RoutingCompleteForWhatIf_Complete || !RoutingCompleteForIs_Complete)
						RouteAll(transaction, outerProgress);
				}
				else
				{
					if (!RoutingCompleteForWhatIf_Focused || !RoutingCompleteForIs_Focused)
						RouteFocusedLocations(transaction, outerProgress);
				}

				// The keys are copied into a list because the loop writes back into bruttoChanges.
				// Assigning through the indexer while enumerating its Keys would throw.
				List<IntInt> changesKeys = new List<IntInt>();
				foreach (var key in bruttoChanges.Keys)
				{
					changesKeys.Add(key);
				}

				if (!_allocationValidForIs)
					CalculatePotential_Is(transaction, outerProgress);
				if (!_allocationValidForWhatIf)
					CalculatePotential_WhatIf(transaction, outerProgress);

				foreach (IntInt bruttoChange in changesKeys)
				{
					#region initialize co-routines bunny style
					// bruttoChange[0] is a sorted index, while the allocation containers hold
					// unsorted indices, so it is converted. bruttoChange[1] is compared as it
					// stands.
					int sourceUnsortedIndex = _locationLayer.SortedIndexToUnsortedIndex_Impl(bruttoChange[0]);
					int locationId = bruttoChange[1];
					var value = new double[2][];
					value[0] = new double[_allPotentialColumns.Length];
					value[1] = new double[_allPotentialColumns.Length];
					// Both containers are walked in key order at the same time, like a merge. A
					// cursor whose [0] is negative means that container is exhausted.
					IntInt myIs = _allocationPercentageIs.First();
					IntInt myWhatIf = _allocationPercentageWhatIf.First();
					#endregion

					#region calculate the allocated potential change for given location
					Progress childProgress = (outerProgress == null) ?
					new Progress("Progress_ComputeReAllocationBruttoChanges", 0, _allocationPercentageIs.Count, 0, true) :
					outerProgress.CreateChild("Progress_ComputeReAllocationBrutto", 0, _allocationPercentageIs.Count, true);

					EventProgressParam param = _locationLayer.Project.Backend.CreateProgress(childProgress);

					param.FireStart();
					try
					{
						int i = 0;
						// Progress only advances when an Is entry is consumed (i++). Steps that
						// consume only what-if entries report the same i, so the step count
						// matches _allocationPercentageIs.Count.
						while (myIs[0] >= 0 || myWhatIf[0] >= 0)
						{
							if (myIs[0] < 0)
							{
								param.FireStep(i);
								if (param.Cancelled)
									throw new TransactionCancelledException();
								KeyValuePair<LocationEdgePair, double> pv = _allocationPercentageWhatIf.Get(myWhatIf);
								if (pv.Key.LocationId.Equals(locationId))
								{
									double[] altPots = new double[_allPotentialColumns.Length];
									GetPotentialsOnEdge(pv.Key.EdgeId, altPots);
									for (int i2 = 0; i2 < altPots.Length; i2++)
									{
										value[0][i2] += altPots[i2] * pv.Value;
									}
								}
								myWhatIf = _allocationPercentageWhatIf.Next(myWhatIf);
							}
							else if (myWhatIf[0] < 0)
							{
								param.FireStep(i++);
								if (param.Cancelled)
									throw new TransactionCancelledException();
								KeyValuePair<LocationEdgePair, double> pv = _allocationPercentageIs.Get(myIs);
								if (pv.Key.LocationId.Equals(sourceUnsortedIndex))
								{
									double[] altPots = new double[_allPotentialColumns.Length];
									GetPotentialsOnEdge(pv.Key.EdgeId, altPots);
									for (int i2 = 0; i2 < altPots.Length; i2++)
									{
										value[1][i2] += altPots[i2] * pv.Value;
									}
								}
								myIs = _allocationPercentageIs.Next(myIs);
							}
							else
							{ // both are >= 0
								KeyValuePair<LocationEdgePair, double> isPair = _allocationPercentageIs.Get(myIs);
								KeyValuePair<LocationEdgePair, double> whatIfpair = _allocationPercentageWhatIf.Get(myWhatIf);
								// What-if entries of other locations are skipped one by one. Each
								// branch advances at least one cursor, so the loop always ends.
								if (!whatIfpair.Key.LocationId.Equals(locationId))
								{// if the location I want to measure has no more entries in the second container,
									// abandon all whatIf entries of the current location
									myWhatIf = _allocationPercentageWhatIf.Next(myWhatIf);
								}
								else
								{
									if (!isPair.Key.LocationId.Equals(sourceUnsortedIndex))
									{// if the location I want to measure has no more entries in the first container,
										// abandon all Is entries of the current location
										myIs = _allocationPercentageIs.Next(myIs);
									}
									else
									{
										MultiRouterEdgeId isEdgeId = isPair.Key.EdgeId;
										// both pairs are associated with the locations I want to measure.
										// now the edge must determine what to do
										if (isEdgeId.Equals(whatIfpair.Key.EdgeId))
										{ // if edge id is the same in both pairs, calculate the difference in alloc. pot. and 
											// continue with next item in both containers
											param.FireStep(i++);
											if (param.Cancelled)
												throw new TransactionCancelledException();
											// The gain or loss is the change in share times the
											// potential on the edge. For example, a share rising
											// from 0.2 to 0.5 on an edge holding 100 adds 30 to
											// the gains.
											if (whatIfpair.Value != isPair.Value)
											{
												double delta = whatIfpair.Value - isPair.Value;
												double[] altPots = new double[_allPotentialColumns.Length];
												GetPotentialsOnEdge(whatIfpair.Key.EdgeId, altPots);
												for (int i2 = 0; i2 < altPots.Length; i2++)
												{
													if (delta > 0)
													{
														value[0][i2] += altPots[i2] * delta;
													}
													else
													{
														// delta is negative here, so subtracting it adds a
														// positive amount to the losses.
														value[1][i2] -= altPots[i2] * delta;
													}
												}
											}
											myIs = _allocationPercentageIs.Next(myIs);
											myWhatIf = _allocationPercentageWhatIf.Next(myWhatIf);
										}
										else if (isEdgeId.CompareTo(whatIfpair.Key.EdgeId) < 0)
										{ // this edge is only present in Is
											param.FireStep(i++);
											if (param.Cancelled)
												throw new TransactionCancelledException();
											double[] altPots = new double[_allPotentialColumns.Length];
											GetPotentialsOnEdge(isPair.Key.EdgeId, altPots);
											for (int i2 = 0; i2 < altPots.Length; i2++)
											{
												value[1][i2] += altPots[i2] * isPair.Value;
											}
											myIs = _allocationPercentageIs.Next(myIs);
										}
										else
										{ // this edge is added in what If
											param.FireStep(i);
											if (param.Cancelled)
												throw new TransactionCancelledException();
											double[] altPots = new double[_allPotentialColumns.Length];
											GetPotentialsOnEdge(whatIfpair.Key.EdgeId, altPots);
											for (int i2 = 0; i2 < altPots.Length; i2++)
											{
												value[0][i2] += altPots[i2] * whatIfpair.Value;
											}
											myWhatIf = _allocationPercentageWhatIf.Next(myWhatIf);
										}
									}
								}
							}
						}
						// Writing back through the indexer replaces the entry for this key, which
						// is allowed because the loop runs over the copied key list.
						bruttoChanges[bruttoChange] = value;
					}
					finally
					{
						param.FireReset();
					}
					#endregion
				}
			}
			catch
			{
				_locationLayer.RollbackTransaction();
				throw;
			}
			finally
			{
				_locationLayer.CommitTransaction();
			}
		}

		/// <summary>
		/// Builds _delta as the what-if minus Is allocation share for every (edge, location).
		/// Entries present on only one side count as fully gained or fully lost, and unchanged
		/// shares are left out.
		/// </summary>
		private void CreateDeltas(Progress outerProgress, Transaction ta)
		{
			if (FocusedUnsortedIndices == null)
			{
				if (!RoutingCompleteForWhatIf_Complete || !RoutingCompleteForIs_Complete)
				{
					RouteAll(ta, outerProgress);
				}
			}
			else
			{
				if (!RoutingCompleteForWhatIf_Focused || !RoutingCompleteForIs_Focused)
				{
					RouteFocusedLocations(ta, outerProgress);
				}
			}

			if (!_allocationValidForIs)
				CalculatePotential_Is(ta, outerProgress);
			if (!_allocationValidForWhatIf)
				CalculatePotential_WhatIf(ta, outerProgress);

			// _delta is keyed edge-first, which lets CalcReallocationFlows group consecutive
			// entries by edge.
			_delta = new CachedBTree<EdgeLocationPair, double>(Backend.CacheManager, false);

			IntInt myIs = _allocationPercentageIs.First();
			IntInt myWhatIf = _allocationPercentageWhatIf.First();

			Progress childProgress = (outerProgress == null) ?
				new Progress("Progress_ComputeReAllocation", 0, _allocationPercentageIs.Count, 0, true) :
				outerProgress.CreateChild("Progress_ComputeReAllocation", 0, _allocationPercentageIs.Count, true);


			EventProgressParam param = _locationLayer.Project.Backend.CreateProgress(childProgress);

			param.FireStart();
			try
			{
				int i = 0;
				while (myIs[0] >= 0 || myWhatIf[0] >= 0)
				{
					if (myIs[0] < 0)
					{
						param.FireStep(i);
						if (param.Cancelled)
							throw new TransactionCancelledException();
						KeyValuePair<LocationEdgePair, double> pv = _allocationPercentageWhatIf.Get(myWhatIf);
						_delta.Insert(new EdgeLocationPair(pv.Key.EdgeId, pv.Key.LocationId), pv.Value);
						myWhatIf = _allocationPercentageWhatIf.Next(myWhatIf);
					}
					else if (myWhatIf[0] < 0)
					{
						param.FireStep(i++);
						if (param.Cancelled)
							throw new TransactionCancelledException();
						KeyValuePair<LocationEdgePair, double> pv = _allocationPercentageIs.Get(myIs);
						_delta.Insert(new EdgeLocationPair(pv.Key.EdgeId, pv.Key.LocationId), -pv.Value);
						myIs = _allocationPercentageIs.Next(myIs);
					}
					else
					{ // both are >= 0
						KeyValuePair<LocationEdgePair, double> isPair = _allocationPercentageIs.Get(myIs);
						KeyValuePair<LocationEdgePair, double> whatIfpair = _allocationPercentageWhatIf.Get(myWhatIf);
						// The key is copied into a local before calling Equals and CompareTo on
						// it.
						LocationEdgePair isKey = isPair.Key; //necessary for compiler
						if (isKey.Equals(whatIfpair.Key))
						{
							param.FireStep(i++);
							if (param.Cancelled)
								throw new TransactionCancelledException();
							if (whatIfpair.Value != isPair.Value)
							{
								_delta.Insert(new EdgeLocationPair(isPair.Key.EdgeId, isPair.Key.LocationId), whatIfpair.Value - isPair.Value);
							}
							myIs = _allocationPercentageIs.Next(myIs);
							myWhatIf = _allocationPercentageWhatIf.Next(myWhatIf);
						}
						else if (isKey.CompareTo(whatIfpair.Key) < 0)
						{
							param.FireStep(i++);
							if (param.Cancelled)
								throw new TransactionCancelledException();
							_delta.Insert(new EdgeLocationPair(isPair.Key.EdgeId, isPair.Key.LocationId), -isPair.Value);
							myIs = _allocationPercentageIs.Next(myIs);
						}
						else
						{ // this edge is added in what If
							param.FireStep(i);
							if (param.Cancelled)
								throw new TransactionCancelledException();
							_delta.Insert(new EdgeLocationPair(whatIfpair.Key.EdgeId, whatIfpair.Key.LocationId), whatIfpair.Value);
							myWhatIf = _allocationPercentageWhatIf.Next(myWhatIf);
						}
					}
				}
			}
			finally
			{
				param.FireReset();
			}
		}

		#region Flows
		private void CalcReallocationFlows(Progress outerProgress, Transaction ta)
		{
			// An earlier result is returned as is. _reallocationFlows must be reset to null for
			// the flows to be recomputed.
			if (_reallocationFlows != null)
				return;
			if (_delta == null) CreateDeltas(outerProgress, ta);
			_reallocationFlows = new Dictionary<IntInt, double>();
			// The stored unallocated location is cleared here, and UpdateFlows sets it at most
			// once per computation.
			_unallocatedLocation = Point.Empty;

			Progress childProgress = (outerProgress == null) ?
				new Progress("Progress_ComputeReAllocation", 0, _delta.Count, 0, true) :
				outerProgress.CreateChild("Progress_ComputeReAllocation", 0, _delta.Count, true);

			EventProgressParam param = _locationLayer.Project.Backend.CreateProgress(childProgress);

			param.FireStart();
			try
			{
				int i = 0;

				// This placeholder edge has a negative router index, which the check below uses to
				// tell it apart from a real edge.
				MultiRouterEdgeId edgeId = new MultiRouterEdgeId(int.MinValue, long.MinValue);
				Dictionary<int, double> localDelta = new Dictionary<int, double>();
				IntInt sk = _delta.First();
				while (sk[0] >= 0)
				{
					param.FireStep(i++);
					if (param.Cancelled)
						throw new TransactionCancelledException();
					KeyValuePair<EdgeLocationPair, double> pv = _delta.Get(sk);
					MultiRouterEdgeId newEdgeId = pv.Key.EdgeId;
					// Entries arrive grouped by edge, so a change of edge means the previous
					// edge's deltas are complete and can be turned into flows.
					if (!newEdgeId.Equals(edgeId))
					{
						if (edgeId.RouterIndex >= 0)
						{ // skip the initial placeholder edge
							UpdateFlows(localDelta, edgeId);
						}
						localDelta.Clear();
						edgeId = pv.Key.EdgeId;
					}

					localDelta[pv.Key.LocationId] = pv.Value;

					sk = _delta.Next(sk);
				}
				// The last edge has no following edge to trigger it, so it is flushed here.
				if (localDelta.Count != 0)
				{
					UpdateFlows(localDelta, edgeId);
				}
			}
			finally
			{
				param.FireReset();
			}
		}

		/// <summary>
		/// Turns the share deltas on one edge into flows between locations, weighted by the
		/// potential on that edge.
		/// </summary>
		private void UpdateFlows(Dictionary<int, double> localDelta, MultiRouterEdgeId multiRouterEdgeId)
		{
			// The potential value is increased by the delta-value which gets allocated to each location
			double totalPotential = GetMainPotentialOnEdge(multiRouterEdgeId);
			// An edge with no potential moves no shoppers, so it adds no flows.
			if (totalPotential == 0)
				return;
			double plus = 0, minus = 0;


			foreach (KeyValuePair<int, double> pair in localDelta)
			{
				if (pair.Value < 0)
					minus -= pair.Value;
				else
					plus += pair.Value;
			}
			// this section assures that in either direction the values match exactly(!)
			// thus perfectly feasible flows are asserted.
			if (Math.Abs(minus - plus) > 1e-6)
			{
				// int.MinValue never maps to a location in the layer. _unallocatedLocation records
				// a point for it, taken from the first potential object on the first unbalanced
				// edge.
				localDelta[int.MinValue] = minus - plus;
				minus = plus = Math.Max(minus, plus);
				if (_unallocatedLocation == Point.Empty)
				{
					foreach (int id in GetPotentialIdsOn(multiRouterEdgeId))
					{
						_unallocatedLocation = _potentialLayer.GetGeoObjectCentroid_Unsorted_Impl(id);
						break;
					}
				}
			}
			else
			{
				minus = plus;
			}

			{
				Dictionary<int, double> plusLocations = new Dictionary<int, double>();
				foreach (KeyValuePair<int, double> pair in localDelta)
				{
					if (pair.Value > 0)
						plusLocations[pair.Key] = pair.Value;
				}
				// With a single gaining location, every loss flows to it in full.
				if (plusLocations.Count == 1)
				{
					// The plus is where the minus goes to
					foreach (int key in plusLocations.Keys)
					{
						foreach (KeyValuePair<int, double> pair in localDelta)
						{
							if (pair.Value < 0)
								AddToFlow(pair.Key, key, -totalPotential * pair.Value);
						}
					}
				}
				else
				{

					Dictionary<int, double> minusLocations = new Dictionary<int, double>();
					foreach (KeyValuePair<int, double> pair in localDelta)
					{
						if (pair.Value < 0)
							minusLocations[pair.Key] = -pair.Value / minus;
					}
					if (minusLocations.Count == 1)
					{
						// The minus is where the plus comes from
						foreach (int key in minusLocations.Keys)
						{
							foreach (KeyValuePair<int, double> pair in localDelta)
							{
								if (pair.Value > 0)
									AddToFlow(key, pair.Key, totalPotential * pair.Value);
							}
						}

					}
					else
					{
						foreach (KeyValuePair<int, double> plusPair in plusLocations)
						{
							foreach (KeyValuePair<int, double> minusPair in minusLocations)
							{
								int source = minusPair.Key;
								int target = plusPair.Key;
								// Each gain is split across the losers by their fraction. For
								// example, with losers at 0.2 and 0.3 (minus 0.5), a gain of 0.5
								// and potential 100, the flows are 20 and 30.
								double norm = plusPair.Value * minusPair.Value * totalPotential;
								AddToFlow(source, target, norm);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Keeps at most one entry per unordered pair, holding the net amount in its positive
		/// direction.
		/// </summary>
		private void AddToFlow(int from, int to, double amount)
		{
			if (amount < 0)
			{ // need to add as inverse quantity
				// A negative amount is stored as a positive flow in the opposite direction.
				AddToFlow(to, from, -amount);
				return;
			}
			PairOf<int> flowKey = new PairOf<int>(from, to);

			if (_reallocationFlows.ContainsKey(flowKey))
			{ // only add this value
				amount += _reallocationFlows[flowKey];
				if (amount == 0)
					_reallocationFlows.Remove(flowKey);
				else
					_reallocationFlows[flowKey] = amount;
				return;
			}

			PairOf<int> inversKey = new PairOf<int>(to, from);
			if (_reallocationFlows.ContainsKey(inversKey))
			{ // need to check netto flows
				// Opposite flows cancel out. For example, an existing 7→3 of 4 plus a new 3→7 of
				// 10 leaves only 3→7 of 6.
				amount -= _reallocationFlows[inversKey];
				if (amount > 0)
				{
					_reallocationFlows[flowKey] = amount;
					_reallocationFlows.Remove(inversKey);
					return;
				}
				else if (amount < 0)
				{
					_reallocationFlows[inversKey] = -amount;
					return;
				}
				else
				{ // equal to zero
					_reallocationFlows.Remove(inversKey);
					return;
				}
			}

			// only if amount really is != 0 we want to create an entry
			if (amount != 0)
				_reallocationFlows[flowKey] = amount;
		}


		/// <summary>
		/// Sums up the potential values of all potential geo objects intersecting the given edge
		/// </summary>
		/// <param name="mrei">The edge</param>
		/// <returns>The sum</returns>
		private double GetMainPotentialOnEdge(MultiRouterEdgeId mrei)
		{
			double retVal = 0;
			if (_polygonStreetCount == null)
			{
				// Negative potentials are clamped to 0 so they never reduce an edge's total.
				foreach (int objKey in GetPotentialIdsOn(mrei))
				{
					retVal += Math.Max(0, _potentialColumn.GetValueAsDouble(objKey));
				}
			}
			else
			{
				bool exists;
				int pKey = _streetPolygonMapping.Search(mrei, out exists);
				if (exists)
					retVal = Math.Max(0, _potentialColumn.GetValueAsDouble(pKey) / _polygonStreetCount[pKey]);
			}
			return retVal;
		}

		private void GetPotentialsOnEdge(MultiRouterEdgeId mrei, double[] valueBuffer)
		{
			// The buffer is cleared first because the values below are added on top of it.
			for (int i = 0; i < valueBuffer.Length; i++)
			{
				valueBuffer[i] = 0.0;
			}
			if (_polygonStreetCount == null)
			{
				foreach (int objKey in GetPotentialIdsOn(mrei))
				{
					for (int i = 0; i < _allPotentialColumns.Length; i++)
					{
						// Null potential columns leave their slot at 0.
						if (_allPotentialColumns[i] != null)
							valueBuffer[i] += Math.Max(0, _allPotentialColumns[i].GetValueAsDouble(objKey));
					}
				}
			}
			else
			{
				bool exists;
				int pKey = _streetPolygonMapping.Search(mrei, out exists);
				if (exists)
					for (int i = 0; i < _allPotentialColumns.Length; i++)
					{
						if (_allPotentialColumns[i] != null)
							valueBuffer[i] += Math.Max(0, _allPotentialColumns[i].GetValueAsDouble(pKey)) / _polygonStreetCount[pKey];
					}
			}
		}
		#endregion
		private double DistanceFunction(double distance)
		{
			// A non-positive maximum distance makes every location unreachable, which also avoids
			// dividing by zero below.
			if (_maximumDistance <= 0)
				return 0;

			switch (_function)
			{
				case HuffFunctions.LinearDecreasing:
					// For example, with factor 1, distance 5 and maximum 10, the weight is 0.5.
					// Every weight is clamped to the range 0..1.
					return Math.Min(1, Math.Max(0, (1 - _functionFactor * (distance / _maximumDistance))));
				case HuffFunctions.QuadraticDecreasing:
					return Math.Min(1, Math.Max(0, (1 - _functionFactor * Math.Pow(distance / _maximumDistance, 2))));
				case HuffFunctions.PowerDecreasing:
					return Math.Min(1, Math.Max(0, (1 - _functionFactor * Math.Pow(distance / _maximumDistance, _functionLambda))));
				case HuffFunctions.ExponentialDecreasing:
					return Math.Min(1, Math.Max(0, _functionFactor * Math.Exp((-_functionLambda) * (distance) / _maximumDistance)));
				case HuffFunctions.ExponentialSquareDecreasing:
					return Math.Min(1, Math.Max(0, _functionFactor * Math.Exp((-_functionLambda) * ((distance * distance) / (_maximumDistance * _maximumDistance)))));
				default:
					// An unknown function returns -1, which is outside the 0..1 range the other
					// cases return.
					return -1;
			}
		}

		/// <summary>
		/// Returns the keys of the locations whose formatted competition value equals
		/// ownLocationsString. The result is null, never empty, when nothing matches or an input is
		/// missing.
		/// </summary>
		private int[] GetOwnLocationKeys(string ownLocationsString, IColumn competitionColumn)
		{
			List<int> retVal = new List<int>();
			if (competitionColumn != null && !string.IsNullOrEmpty(ownLocationsString))
			{
				int colIndex = -1;
				// find the column to be used in the location layer
				for (int i = 0; i < _locationLayer.ColumnCount; i++)
				{
					if (_locationLayer.GetColumn(i).ColumnID == competitionColumn.ColumnID)
					{
						colIndex = i;
						break;
					}
				}

				if (colIndex >= 0)
				{
					// iterate through location layer and search for location names corresponding to "Own Locations" parameter
					for (int i = 0; i < _locationLayer.ObjectCount; i++)
					{
						if (ownLocationsString.Equals(_locationLayer.GetFormattedValue(colIndex, i)))
						{
							retVal.Add(_locationLayer.GetObjectKey(i));
						}
					}
				}

			}
			if (retVal.Count == 0)
				return null;
			else
				return retVal.ToArray();
		}
		/// <summary>
		/// Formats decimal hours as h:mm, truncating the minutes. For example, 1.75 becomes "1:45"
		/// and 2.05 becomes "2:03".
		/// </summary>
		private static string Convert(double time)
		{
			int hrs = (int)Math.Floor(time);
			int min = (int)Math.Floor((((decimal)time - hrs) * 60));
			string retValHrs = hrs.ToString();

			string retValMin = string.Empty;
			if (min < 10)
			{
				retValMin = "0" + min.ToString();
			}
			else
				retValMin = min.ToString();
			return retValHrs + ":" + retValMin;
		}
		private void RemoveUnnecessaryColumns(Layer layer, int[] columnIDs)
		{
			// remove all columns that are not needed
			List<int> deadColumns = new List<int>();
			// Columns are collected first and removed after the loop, so layer.Columns is not
			// changed while it is being enumerated.
			foreach (Column col in layer.Columns)
			{
				bool ok = false;
				if (col.IsIDColumn || col.IsOwnerColumn)
					ok = true;
				if (_locationAttractivityColumn != null && col.ColumnID == _locationAttractivityColumn.ColumnID)
					ok = true;
				if (_locationCompetitionColumn != null && col.ColumnID == _locationCompetitionColumn.ColumnID)
					ok = true;
				// _locationNameColumn is read without a null check, so it must be set before this
				// is called.
				if (col.ColumnID == _locationNameColumn.ColumnID)
					ok = true;
				if (!ok && columnIDs != null)
				{
					for (int i = 0; i < columnIDs.Length; i++)
					{
						if (columnIDs[i] == col.ColumnID)
						{
							ok = true;
							break;
						}
					}
				}
				if (!ok)
					deadColumns.Add(col.ColumnID);
			}
			foreach (int columnID in deadColumns)
			{
				layer.RemoveColumn(columnID);
			}
		}
	}
}
