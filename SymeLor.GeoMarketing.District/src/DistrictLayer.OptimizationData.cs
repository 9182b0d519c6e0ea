/*
 * Copies a district layer's owners (districts) and their members into parallel arrays so an
 * optimizer can work on plain indices: owner arrays are indexed by owner position and member
 * arrays by the base layer's physical object index. The constructor reads owner keys, names,
 * selection and locks, and the current assignment. AddNewOwners appends owners.
 * CalculateMemberValues, CalculateCurrentOwnerData and CalculateTargets then run in that order,
 * because each reads arrays the one before fills. RememberBestAssignment keeps snapshots of the
 * best assignment, and CommitCurrent or CommitBest writes an assignment back through the owner
 * column.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.District {
	internal partial class DistrictLayer {
		public partial class OptimizationData {
			private DistrictLayer _districtLayer;
			/// <summary>
			/// Owner positions below this value come from the owner layer; positions from it on
			/// were appended by AddNewOwners.
			/// </summary>
			public int NewOwnersStartAt;

			/// <summary>
			/// Per member physical index: position in the owner arrays, or -1 when the member is
			/// deleted or grouped or its owner key is not among the owners.
			/// </summary>
			public int[] OwnerAssignment;
			/// <summary>
			/// True for deleted or grouped members and for members locked either directly or
			/// through their owner.
			/// </summary>
			public bool[] MemberLocked;
			/// <summary>
			/// Per owner position, the member indices used as a set; CalculateOwnerData only ever
			/// stores true.
			/// </summary>
			public Dictionary<int, bool>[] MemberLists;

			/// <summary>
			/// The owner arrays below are parallel and follow the owner layer's sorted order.
			/// </summary>
			public int[] OwnerKeys;
			public string[] OwnerNames;
			public Point?[] OwnerLocations;
			public bool[] OwnerLocked;
			/// <summary>
			/// Starts as a copy of OwnerLocked and is also set for an owner when any of its
			/// assigned members is locked.
			/// </summary>
			public bool[] OwnerOrAnyMemberLocked;
			/// <summary>
			/// When no owner is selected in the current view, every owner is marked selected.
			/// </summary>
			public bool[] OwnerSelected;
			// per district: target value
			public double[] OwnerTarget;
			// per district: target value - tolerance
			public double[] OwnerLowerTarget;
			// per district: target value + tolerance
			public double[] OwnerUpperTarget;
			/// <summary>
			/// Per member: sum over objective columns of weight times value divided by that
			/// column's total (see CalculateMemberValues).
			/// </summary>
			public double[] MemberValue;
			public double[] OwnerValue;
			/// <summary>
			/// Per objective column: the sum over members that count toward the optimization.
			/// </summary>
			public double[] ObjectiveTotals;

			public int[] BestOwnerAssignment;
			public int[] BestOwnerKeys;
			public string[] BestOwnerNames;
			/// <summary>
			/// Snapshot of the assignment at the end of construction.
			/// </summary>
			public int[] OriginalOwnerAssignment;
			public double[] MemberDisruptionCost;
			public double[] OwnerDisruptionCost;

			/// <summary>
			/// When MaxMode or MinMode is set, the Detailed arrays are allocated with raw
			/// per-column values.
			/// </summary>
			public bool MaxMode;
			public bool MinMode;

			public bool CombineOr;

			/// <summary>
			/// Start at the worst values so the first finite result passed to
			/// RememberBestAssignment_Global is accepted.
			/// </summary>
			public double BestObjectiveValue = double.PositiveInfinity;
			public int BestOwnersOutsideTolerance = int.MaxValue;

			public double[,] DetailedOwnerValues;
			public double[,] DetailedMemberValues;
			public double[] DetailedOwnerTargets;
			public bool LocalMode;
			/// <summary>
			/// Null unless set elsewhere; while null, GetOwnerOwner returns -1 and SetOwnerOwner
			/// does nothing.
			/// </summary>
			private int[] OwnerOwners;
			public Dictionary<int, double> BestObjectiveValues_OwnerOwner;
			public Dictionary<int, int> BestOwnersOutsideTolerance_OwnerOwner;

			public OptimizationData(DistrictLayer dl) {
				this._districtLayer = dl;

				// calculate what should be assigned
				this.OwnerAssignment = new int[((Layer)this._districtLayer.BaseLayer).PhysicalObjectCount_Impl];

				// Maps an owner key to its owner position so member owner keys can be translated.
				Dictionary<int, int> key2index = new Dictionary<int, int>();
				Layer ownerLayer = dl._memberColumn.OwnerLayer as Layer;
				LockChecker lc = new LockChecker(dl._memberColumn);
				if (ownerLayer != null) {
					UserLayerView currentView = (UserLayerView)ownerLayer.CurrentUserView;
					this.OwnerLocked = new bool[ownerLayer.LogicalObjectCount_Impl];
					this.OwnerKeys = new int[this.OwnerLocked.Length];
					this.OwnerNames = new string[this.OwnerLocked.Length];
					this.OwnerSelected = new bool[this.OwnerLocked.Length];
					Column identityColumn = ownerLayer.IDColumn as Column;
					bool noOwnerSelected = true;
					for (int i = 0; i < ownerLayer.LogicalObjectCount_Impl; i++) {
						// Owner positions follow sorted order, while key, name and selection are
						// read by unsorted index.
						int unsortedIndex = ownerLayer.SortedIndexToUnsortedIndex_Impl(i);
						this.OwnerKeys[i] = ownerLayer.UnsortedIndexToKey_Impl(unsortedIndex);
						this.OwnerLocked[i] = lc.IsOwnerKeyLocked(this.OwnerKeys[i]);
						this.OwnerNames[i] = identityColumn.GetFormattedValue(unsortedIndex);
						if (currentView.IsSelected_Unsorted(unsortedIndex)) {
							this.OwnerSelected[i] = true;
							noOwnerSelected = false;
						}
						key2index[this.OwnerKeys[i]] = i;
					}
					if (noOwnerSelected) {
						for (int i = 0; i < this.OwnerSelected.Length; i++) {
							this.OwnerSelected[i] = true;
						}
					}
				}
				else {
					this.OwnerLocked = new bool[0];
					this.OwnerKeys = new int[0];
					this.OwnerNames = new string[0];
					this.OwnerSelected = new bool[0];
				}
				// Cloned so member locks can be added without changing OwnerLocked.
				this.OwnerOrAnyMemberLocked = (bool[])this.OwnerLocked.Clone();
				this.MemberLocked = new bool[this.OwnerAssignment.Length];
				for (int i = 0; i < this.OwnerAssignment.Length; i++) {
					// Deleted or grouped members are unassigned and locked so that later passes
					// skip them.
					if (((Layer)this._districtLayer.BaseLayer).IsDeletedOrGrouped_Impl(i)) {
						this.OwnerAssignment[i] = -1;
						this.MemberLocked[i] = true;
					} else {
						int key = this._districtLayer._memberColumn.GetOwnerKey(i);
						// A member whose owner key has no matching owner stays unassigned but
						// unlocked, so AssignUnassignedMembers can still place it.
						if (key2index.ContainsKey(key)) {
							this.OwnerAssignment[i] = key2index[key];
							// A lock on the member or on its owner locks the member and marks its
							// owner in OwnerOrAnyMemberLocked.
							if (lc.IsOwnerLocked(i) || lc.IsMemberLocked(i)) {
								this.MemberLocked[i] = true;
								this.OwnerOrAnyMemberLocked[this.OwnerAssignment[i]] = true;
							}
						}
						else {
							this.OwnerAssignment[i] = -1;
						}
					}
				}
				this.OwnerLocations = new Point?[this.OwnerNames.Length];
				this.OwnerDisruptionCost = new double[this.OwnerNames.Length];
				this.OriginalOwnerAssignment = (int[])this.OwnerAssignment.Clone();
				this.MemberDisruptionCost = new double[this.OwnerAssignment.Length];
				this.NewOwnersStartAt = this.OwnerKeys.Length;
			}

			/// <summary>
			/// Names of the owners taken from the owner layer, excluding those added by
			/// AddNewOwners.
			/// </summary>
			public IList<string> ExistingOwnerNames {
				get {
					List<string> names = new List<string>();
					for (int i = 0; i < this.NewOwnersStartAt; i++) {
						names.Add(this.OwnerNames[i]);
					}
					return names;
				}
			}

			/// <summary>
			/// Existing owners that are locked or have at least one locked member.
			/// </summary>
			public IList<string> ExistingKeptOwnerNames {
				get {
					List<string> names = new List<string>();
					for (int i = 0; i < this.NewOwnersStartAt; i++) {
						if (this.OwnerOrAnyMemberLocked[i]) {
							names.Add(this.OwnerNames[i]);
						}
					}
					return names;
				}
			}

			/// <summary>
			/// Returns a new array of the given length; a shorter length truncates, a longer one
			/// pads with default values.
			/// </summary>
			private static T[] Realloc<T>(T[] oldArray, int count) {
				T[] newArray = new T[count];
				Array.Copy(oldArray, newArray, Math.Min(count, oldArray.Length));
				return newArray;
			}

			/// <summary>
			/// Appends owners at NewOwnersStartAt with fresh keys; they stay unlocked, selected and
			/// without a location. OwnerTarget and MemberLists are not grown here, so call this
			/// before CalculateCurrentOwnerData and CalculateTargets, which size from
			/// OwnerKeys.Length.
			/// </summary>
			public void AddNewOwners(IList<string> newOwners) {
				this.OwnerLocked = Realloc(this.OwnerLocked, this.NewOwnersStartAt + newOwners.Count);
				this.OwnerOrAnyMemberLocked = Realloc(this.OwnerOrAnyMemberLocked, this.NewOwnersStartAt + newOwners.Count);
				this.OwnerNames = Realloc(this.OwnerNames, this.NewOwnersStartAt + newOwners.Count);
				// Taken before OwnerKeys is grown, so the zero padding is not counted; existing
				// keys 3 and 7 give new keys 8, 9, and so on.
				int newKeyStart = this.OwnerKeys.Length == 0 ? 0 : this.OwnerKeys.Max() + 1;
				this.OwnerKeys = Realloc(this.OwnerKeys, this.NewOwnersStartAt + newOwners.Count);
				this.OwnerLocations = Realloc(this.OwnerLocations, this.NewOwnersStartAt + newOwners.Count);
				this.OwnerSelected = Realloc(this.OwnerSelected, this.NewOwnersStartAt + newOwners.Count);
				this.OwnerDisruptionCost = Realloc(this.OwnerDisruptionCost, this.NewOwnersStartAt + newOwners.Count);
				for (int i = 0; i < newOwners.Count; i++) {
					this.OwnerSelected[this.NewOwnersStartAt + i] = true;
					this.OwnerKeys[this.NewOwnersStartAt + i] = newKeyStart + i;
					this.OwnerNames[this.NewOwnersStartAt + i] = newOwners[i];
				}
			}

			/// <summary>
			/// Number of owners in the base column's owner layer, or 0 without one; DoCommit uses
			/// it to tell existing owners from new ones.
			/// </summary>
			private static int CalcOwnerCount(DistrictLayer dl) {
				Layer ownerLayer = (Layer)dl.BaseColumn.OwnerLayer;
				int ownerCount = ownerLayer == null ? 0 : ownerLayer.LogicalObjectCount_Impl;
				return ownerCount;
			}

			/// <summary>
			/// In the first pass, objective columns are summed over members assigned to unlocked
			/// owners, or unassigned and not aggregation locked. In the second pass each member
			/// gets weight times value over total per column: a weight of 1, a total of 200 and a
			/// value of 50 add 0.25. A zero total uses the raw weighted value.
			/// </summary>
			public void CalculateMemberValues() {
				Layer layer = (Layer)this._districtLayer.BaseLayer;
				this.ObjectiveTotals = new double[this._districtLayer._objectiveColumns.Count];
				for (int i = 0; i < layer.PhysicalObjectCount_Impl; i++) {
					if (!layer.IsDeletedOrGrouped_Impl(i)) {
						int owner = this.OwnerAssignment[i];
						if ((owner >= 0 && !this.OwnerLocked[owner]) || (owner < 0 && !layer.IsObjectAggregationLocked_Unsorted_Impl(i))) {
							for (int j = 0; j < this._districtLayer._objectiveColumns.Count; j++) {
								this.ObjectiveTotals[j] += (double)this._districtLayer._objectiveColumns[j].Column.GetValueAsDecimal(i);
							}
						}
					}
				}
				this.MemberValue = new double[layer.PhysicalObjectCount_Impl];
				if (this.MaxMode || this.MinMode) {
					// These hold the raw column values, not the normalized ones.
					this.DetailedMemberValues = new double[layer.PhysicalObjectCount_Impl, this._districtLayer.ObjectiveColumnCount];
				}
				for (int i = 0; i < layer.PhysicalObjectCount_Impl; i++) {
					this.MemberValue[i] = 0;
					if (!layer.IsDeletedOrGrouped_Impl(i)) {
						// Without objective columns every member counts 1, so targets balance
						// polygon counts.
						if (this._districtLayer._objectiveColumns.Count == 0) {
							// simply count the polygons
							this.MemberValue[i] = 1;
						}
						else {
							for (int j = 0; j < this._districtLayer._objectiveColumns.Count; j++) {
								double v = (double)this._districtLayer._objectiveColumns[j].Column.GetValueAsDecimal(i);
								if (this.ObjectiveTotals[j] == 0) {
									this.MemberValue[i] += (double)this._districtLayer._objectiveColumns[j].Weight * v;
								}
								else {
									this.MemberValue[i] += (double)this._districtLayer._objectiveColumns[j].Weight * v / this.ObjectiveTotals[j];
								}
								if (this.DetailedMemberValues != null) {
									this.DetailedMemberValues[i, j] = v;
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// Needs MemberValue and MemberLists. The value to distribute is the sum over members
			/// assigned to unlocked owners or unassigned and unlocked. Each eligible owner's target
			/// is that sum times its weight over the total weight: a sum of 100 and weights 1, 1, 2
			/// give 25, 25, 50. Locked owners keep 0 targets.
			/// </summary>
			public void CalculateTargets() {
				Layer layer = (Layer)this._districtLayer.BaseLayer;
				int ownerCount = this.OwnerKeys.Length;
				// calculate target values for each district
				double totalCount = 0;
				for (int i = 0; i < layer.PhysicalObjectCount_Impl; i++) {
					if (!layer.IsDeletedOrGrouped_Impl(i)) {
						int owner = this.OwnerAssignment[i];
						if (owner >= 0 || !this.MemberLocked[i]) {
							if (owner < 0 || !this.OwnerLocked[owner]) {
								totalCount += this.MemberValue[i];
							}
						}
					}
				}
				double totalWeight = 0;
				for (int i = 0; i < ownerCount; i++) {
					// Only unlocked owners that have members, or are new, share the weight, so empty
					// existing owners do not dilute the targets of the others.
					if (!this.OwnerLocked[i] && (i >= this.NewOwnersStartAt || this.MemberLists[i].Count != 0)) { // make sure all other districts get a good value
						int key = this.OwnerKeys[i];
						totalWeight += this._districtLayer.GetOwnerWeight(key);
					}
				}
				this.OwnerTarget = new double[ownerCount];
				this.OwnerLowerTarget = new double[ownerCount];
				this.OwnerUpperTarget = new double[ownerCount];
				for (int i = 0; i < ownerCount; i++) {
					if (!this.OwnerLocked[i]) {
						// Existing owners with no members get zero targets, matching their
						// exclusion from totalWeight.
						if (i < this.NewOwnersStartAt && this.MemberLists[i].Count == 0) {
							this.OwnerTarget[i] = 0;
							this.OwnerLowerTarget[i] = 0;
							this.OwnerUpperTarget[i] = 0;
						}
						else {
							int key = this.OwnerKeys[i];
							this.OwnerTarget[i] = totalCount / totalWeight * this._districtLayer.GetOwnerWeight(key);
							// The lower and upper bounds scale the target down and up by Tolerance
							// divided by 100.
							this.OwnerLowerTarget[i] = (1 - this._districtLayer.Tolerance / 100) * this.OwnerTarget[i];
							this.OwnerUpperTarget[i] = (1 + this._districtLayer.Tolerance / 100) * this.OwnerTarget[i];
						}
					}
				}
			}

			/// <summary>
			/// Reads a per-member disruption cost; null or DBNull gives 0 and negative values are
			/// raised to 0. Deleted or grouped members keep the value already in the array.
			/// </summary>
			internal void InitDisruptionData(Column disruptionColumn) {
				Layer layer = this._districtLayer.BaseLayer as Layer;
				for (int i = 0; i < layer.PhysicalObjectCount_Impl; i++) {
					if (!layer.IsDeletedOrGrouped_Impl(i)) {
						object val = ((Column)disruptionColumn)[i];
						if (val == null || Convert.IsDBNull(val)) {
							this.MemberDisruptionCost[i] = 0;
						}
						else {
							this.MemberDisruptionCost[i] = Math.Max(0,Convert.ToDouble(val));
						}
					}
				}
			}

			/// <summary>
			/// Returns -1 for an unassigned index or while OwnerOwners is null.
			/// </summary>
			public int GetOwnerOwner(int ownerIndex) {
				if (ownerIndex < 0) {
					return -1;
				}
				if (this.OwnerOwners == null) {
					// this is not a structure optimizaton, so no owner-owners exist
					return -1;
				}
				return this.OwnerOwners[ownerIndex];
			}

			public void SetOwnerOwner(int ownerIndex, int value) {
				if (ownerIndex < 0) {
					return;
				}
				if (this.OwnerOwners == null) {
					// this is not a structure optimizaton, so no owner-owners exist
					return;
				}
				this.OwnerOwners[ownerIndex] = value;
			}

			/// <summary>
			/// Maps the unassigned position -1 to key -1 and otherwise looks up the current owner
			/// keys.
			/// </summary>
			private int ToOwnerKey(int ownerIndex) {
				if (ownerIndex < 0) {
					return -1;
				}
				return this.OwnerKeys[ownerIndex];
			}

			private int ToBestOwnerKey(int ownerIndex) {
				if (ownerIndex < 0) {
					return -1;
				}
				return this.BestOwnerKeys[ownerIndex];
			}

			public void CommitCurrent(object aggregationStatus) {
				DoCommit(this.OwnerAssignment, this.OwnerNames, aggregationStatus);
			}

			/// <summary>
			/// Owners below CalcOwnerCount already exist and receive members by name. Owners beyond
			/// it get a temporary name made from their position, and once aggregation creates them
			/// the owner object is renamed to the real name. names must have at least
			/// CalcOwnerCount entries.
			/// </summary>
			private void DoCommit(int[] assignment, string[] names, object aggregationStatus) {
				Layer layer = (Layer)this._districtLayer.BaseLayer;
				Column ownerColumn = (Column)this._districtLayer.BaseColumn;
				bool[] allowLocks = new bool[names.Length];
				int[] helpsLock = new int[names.Length];
				for (int i = 0; i < CalcOwnerCount(this._districtLayer); i++) {
					allowLocks[i] = true;
				}
				for (int i = 0; i < helpsLock.Length; i++) {
					helpsLock[i] = -1;
				}
				Shared.Progress progress = new Shared.Progress("Progress_DistrictCommit", 0, assignment.Length, 0);
				EventProgressParam eventProgress = layer.Project.Backend.CreateProgress(progress);
				eventProgress.FireStart();
				try {
					int[] sortIndex = new int[assignment.Length];
					int[] assignmentCopy = new int[assignment.Length];
					for (int i = 0; i < assignment.Length; i++) {
						sortIndex[i] = i;
						assignmentCopy[i] = assignment[i];
					}
					// Sorts the owner positions and carries member indices along: assignment [2,
					// -1, 0] gives positions [-1, 0, 2] and members [1, 2, 0], so each owner's
					// members are handled one after another, unassigned first.
					Array.Sort(assignmentCopy, sortIndex);
					// rather than comparing district keys, take a more efficient, but also functionally
					// correct way to test whether something changed.
					for (int i = 0; i < sortIndex.Length; i++) {
						eventProgress.FireStep(i);
						if (eventProgress.Cancelled) {
							// Cancelling aborts the commit through an exception; the finally block
							// still resets the progress.
							throw new TransactionCancelledException();
						}
						int unsortedIndex = sortIndex[i];
						int ownerIndex = assignmentCopy[i];
						// Only members whose current owner key differs from the target key are
						// reaggregated.
						if (!layer.IsDeletedOrGrouped_Impl(unsortedIndex) && ownerColumn.GetOwnerKey(unsortedIndex) != this.ToOwnerKey(ownerIndex)) {
							// AggregateObject takes a sorted index, while the loop works with
							// unsorted indices.
							int sortedIndex = layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex);
							if (ownerIndex < 0) {
								ownerColumn.AggregateObject(sortedIndex, null, aggregationStatus);
							}
							else if (allowLocks[ownerIndex]) {
								ownerColumn.AggregateObject(sortedIndex, names[ownerIndex], aggregationStatus);
							}
							else {
								// district key doesn't exist, need temporary name
								ownerColumn.AggregateObject(sortedIndex, "~~~" + ownerIndex, aggregationStatus);
								// The first member moved into a new owner supplies the key of the
								// owner object created for it.
								if (helpsLock[ownerIndex] < 0) {
									helpsLock[ownerIndex] = ownerColumn.GetOwnerKey(unsortedIndex);
								}
							}
						}
					}
					// Cleanup runs before the rename, after all members have been moved.
					layer.CleanupMultiAggregation(aggregationStatus);
					Layer ownerLayer = ownerColumn.OwnerLayer as Layer;
					Column nameColumn = ownerLayer.IDColumn as Column;
					for (int i = 0; i < helpsLock.Length; i++) {
						if (helpsLock[i] >= 0) {
							int index = ownerLayer.GetUnsortedObjectIndex(helpsLock[i]);
							nameColumn[index] = names[i];
						}
					}
				} finally {
					eventProgress.FireReset();
				}
			}

			public void CommitBest(object aggregationStatus) {
				DoCommit(this.BestOwnerAssignment, this.BestOwnerNames, aggregationStatus);
			}

			/// <summary>
			/// Sized by OwnerKeys.Length, so new owners must already be added. In MaxMode or
			/// MinMode this reads ObjectiveTotals, so CalculateMemberValues must run first.
			/// </summary>
			public void CalculateCurrentOwnerData() {
				this.MemberLists = new Dictionary<int, bool>[this.OwnerKeys.Length];
				for (int i = 0; i < this.MemberLists.Length; i++) {
					this.MemberLists[i] = new Dictionary<int, bool>();
				}
				this.OwnerValue = new double[this.OwnerKeys.Length];
				if (this.MaxMode || this.MinMode) {
					this.DetailedOwnerValues = new double[this.OwnerKeys.Length, this.ObjectiveTotals.Length];
				}
				this.CalculateOwnerData(this.OwnerAssignment, this.OwnerValue, this.DetailedOwnerValues, this.MemberLists);
			}

			/// <summary>
			/// Adds into the given arrays without clearing them, so callers pass fresh arrays.
			/// memberLists and detailedOwnerValues may be null, and detailedOwnerValues needs
			/// DetailedMemberValues filled.
			/// </summary>
			public void CalculateOwnerData(int[] assignment, double[] ownerValues, double[,] detailedOwnerValues, Dictionary<int, bool>[] memberLists) {
				Layer layer = (Layer)this._districtLayer.BaseLayer;
				for (int i = 0; i < layer.PhysicalObjectCount_Impl; i++) {
					if (!layer.IsDeletedOrGrouped_Impl(i) && assignment[i] >= 0) {
						// ! maintain member lists
						if (memberLists != null) {
							memberLists[assignment[i]][i] = true;
						}
						ownerValues[assignment[i]] += this.MemberValue[i];
						if (detailedOwnerValues != null) {
							for (int j = 0; j < detailedOwnerValues.GetLength(1); j++) {
								detailedOwnerValues[assignment[i], j] += this.DetailedMemberValues[i, j];
							}
						}
					}
				}
			}

			/// <summary>
			/// Runs in rounds: each unassigned member takes the owner of its nearest direct
			/// neighbour in the distance graph whose owner is unlocked and selected. A member
			/// placed in one round can pass its owner on to later members in the same round.
			/// Members still left go to the owner of the nearest eligible member centroid.
			/// </summary>
			public void AssignUnassignedMembers() {
				Layer layer = this._districtLayer._layer;
				List<int> unassignedMembers = new List<int>();
				for (int i = 0; i < layer.PhysicalObjectCount_Impl; i++) {
					// Aggregation-locked members are never placed.
					if (!layer.IsDeletedOrGrouped_Impl(i) && !layer.IsObjectAggregationLocked_Unsorted_Impl(i) && this.OwnerAssignment[i] < 0) {
						unassignedMembers.Add(i);
					}
				}
				int unassignedMemberCount = unassignedMembers.Count;
				double bestDist = double.PositiveInfinity;
				// Assignment of points to closest district, until none remains
				while (unassignedMembers.Count > 0) {
					// Walks backwards so RemoveAt does not shift entries still to be visited.
					for (int i = unassignedMembers.Count - 1; i >= 0; i--) {
						int bestOwner = -1;
						bestDist = double.PositiveInfinity;
						foreach (KeyValuePair<int, float> newNeighbour in this._districtLayer._distanceGraph.GetEdges_Direct(unassignedMembers[i])) {
							// Edges may point outside the layer or to deleted objects, and those
							// are ignored.
							if (newNeighbour.Key < 0 || newNeighbour.Key >= layer.PhysicalObjectCount_Impl || layer.IsDeletedOrGrouped_Impl(newNeighbour.Key)) {
								continue;
							}
							int neighbourOwnerIndex = this.OwnerAssignment[newNeighbour.Key];
							if (neighbourOwnerIndex >= 0 && !this.OwnerLocked[neighbourOwnerIndex] && this.OwnerSelected[neighbourOwnerIndex]) {
								if (newNeighbour.Value < bestDist) {
									bestDist = newNeighbour.Value;
									bestOwner = neighbourOwnerIndex;
								}
							}
						}
						if (bestOwner >= 0) {
							this.OwnerAssignment[unassignedMembers[i]] = bestOwner;
							unassignedMembers.RemoveAt(i);
						}
					}
					// A round that places nobody means the rest have no neighbour with an eligible
					// owner, so further rounds cannot help.
					if (unassignedMembers.Count == unassignedMemberCount) {
						break; // out of while loop
					}
					unassignedMemberCount = unassignedMembers.Count;
				}
				if (unassignedMembers.Count > 0) {
					// Assign the remaining members to the district of the closest assigned member
					List<Point> cachedMembers = new List<Point>();
					List<int> assignedOwner = new List<int>();
					for (int i = 0; i < layer.PhysicalObjectCount_Impl; i++) {
						if (!layer.IsDeletedOrGrouped_Impl(i)) {
							int ownerIndex = this.OwnerAssignment[i];
							if (ownerIndex >= 0 && !this.OwnerLocked[ownerIndex] && this.OwnerSelected[ownerIndex]) {
								cachedMembers.Add(layer.GetGeoObjectCentroid_Unsorted_Impl(i));
								assignedOwner.Add(this.OwnerAssignment[i]);
							}
						}
					}
					if (cachedMembers.Count > 0) {
						Point[] pointArray = cachedMembers.ToArray();
						foreach (int i in unassignedMembers) {
							double dist;
							// Returns a position in pointArray that matches assignedOwner; a
							// negative result leaves the member unassigned.
							int index = layer.FindBestLocation_Impl(pointArray, i, out dist);
							if (index >= 0) {
								this.OwnerAssignment[i] = assignedOwner[index];
							}
						}
					}
				}
			}

			/// <summary>
			/// Dispatches on LocalMode; true means the current assignment became the new best.
			/// </summary>
			public bool RememberBestAssignment() {
				if (this.LocalMode) {
					return RememberBestAssignment_Local();
				}
				else {
					return RememberBestAssignment_Global();
				}
			}

			/// <summary>
			/// Fewer owners outside tolerance always wins, because the stored best is reset to
			/// infinity. More owners outside never wins, because the new value becomes infinity.
			/// With equal counts the value must be lower by a relative margin: against a best of
			/// 100, 99.99999999 is not below 99.9999999 and is rejected.
			/// </summary>
			private bool RememberBestAssignment_Global() {
				double value = 0;
				int ownersOutsideTolerance = 0;
				this.CalculateObjectiveValue(out value, out ownersOutsideTolerance);
				// maximum weight only if value within tolerance
				if (this.BestOwnersOutsideTolerance > ownersOutsideTolerance) {
					this.BestObjectiveValue = double.PositiveInfinity;
				}
				else if (this.BestOwnersOutsideTolerance < ownersOutsideTolerance) {
					value = double.PositiveInfinity;
				}

				if (value < this.BestObjectiveValue * (1 - 1e-9)) { // value without tolerance; lower only by rounding counts as equal
					this.BestOwnersOutsideTolerance = ownersOutsideTolerance;
					this.BestObjectiveValue = value;
					// Clones, so later changes to the working arrays leave the snapshot unchanged.
					this.BestOwnerAssignment = (int[])this.OwnerAssignment.Clone();
					this.BestOwnerKeys = (int[])this.OwnerKeys.Clone();
					this.BestOwnerNames = (string[])this.OwnerNames.Clone();
					return true;
				}
				return false;
			}
		}
	}
}
