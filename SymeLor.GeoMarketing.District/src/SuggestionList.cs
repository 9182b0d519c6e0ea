/*
 * Keeps an ordered list of suggested moves of base-layer members from their current owner to an
 * adjacent owner in the owner layer. A move is kept only when its weighted score from Evaluate is
 * below 100, or equal to 100 when neutral suggestions are shown. Per-owner value and target totals
 * come from the DistrictLayer and are updated in place as moves are accepted. The list is rebuilt
 * from the distance graph on recalculation, when the owner filter changes and whenever the owner
 * layer reports an aggregation. Selection methods mark entries, AcceptAllSelected applies them as
 * one multi-aggregation, and a virtual map made by CloneForDistrict draws the selection through
 * its AdditionalDraw hook and is zoomed to it. Most operations run under a read lock inside a
 * layer transaction, and _updating and _handlingBackendEvent keep the list's own changes from
 * triggering rebuilds or redraws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.District
{
	partial class SuggestionList : IDistrictSuggestionList, IDisposable
	{

		#region Implementation

		/// <summary>
		/// Fraction of the visible width and height trimmed from each side before testing whether a
		/// member is already in view; a view 1000 units wide loses 150 on the left and 150 on the
		/// right.
		/// </summary>
		const double SHOWONMAP_TESTBORDER = 0.15;
		/// <summary>
		/// Multiple of a member's own width and height added on each side of the area to zoom to; a
		/// box 200 wide grows by 1000 on each side, to 2200.
		/// </summary>
		const float SHOWONMAP_ZOOMBORDER = 5.0f;
		/// <summary>
		/// An in-view member is still redrawn when the view is less than this many times its width
		/// or height; with a view 1000 wide, a member 60 wide gives 16.7 and is redrawn, while one
		/// 40 wide gives 25 and is not.
		/// </summary>
		const double SHOWONMAP_SIZEFACTOR = 19.0;
		DistrictLayer _layer;
		bool _disposed;

		/// <summary>
		/// Virtual map created by CloneForDistrict with DrawSuggestions hooked to its
		/// AdditionalDraw; it is null until then, and every map-related method returns early while
		/// it is null.
		/// </summary>
		Map _map;
		/// <summary>
		/// Ordered by target owner, then source owner; each entry's list index is reset to its
		/// position at the end of every Recalculate_Internal.
		/// </summary>
		List<Suggestion> _suggestionList;
		/// <summary>
		/// Both dictionaries are used as sets keyed by unsorted member index, with values always
		/// true: members that have any suggestion, and members that have a selected one.
		/// </summary>
		Dictionary<int, bool> _suggestionLookup;
		Dictionary<int, bool> _selectedMembers;
		/// <summary>
		/// For each owner key, one total per objective column and its matching target; FillInValues
		/// fills them and ShiftMember updates the totals in place.
		/// </summary>
		Dictionary<int, double[]> _ownerValue;
		Dictionary<int, double[]> _ownerTarget;
		/// <summary>
		/// Owner filter; -3 means no filter, so IsOwnerActive is true for every key.
		/// </summary>
		int _activeOwner;

		/// <summary>
		/// Subscribes to aggregation events on the base column's OwnerLayer, loads the owner totals
		/// and builds the first list without raising suggestion events, since no handler can be
		/// attached while the constructor runs.
		/// </summary>
		public SuggestionList(DistrictLayer dl)
		{
			_layer = dl;
			Layer baseLayer = (Layer)dl.BaseColumn.OwnerLayer;
			EventHub.Register(ManualAggregationUpdate, baseLayer, EventHub.EventType.ObjectAggregated);
			_map = null;
			_suggestionList = new List<Suggestion>();
			_suggestionLookup = new Dictionary<int, bool>();
			_selectedMembers = new Dictionary<int, bool>();
			_ownerValue = new Dictionary<int, double[]>();
			_ownerTarget = new Dictionary<int, double[]>();
			_layer.FillInValues(_ownerValue, _ownerTarget);
			_activeOwner = -3;
			Recalculate_Internal(false);
			_disposed = false;
		}
		/// <summary>
		/// Builds a layout holding a copy of the given map's content and makes that copy the one
		/// map that draws suggestions; any earlier map is unhooked first, so only one map carries
		/// DrawSuggestions. Throws ObjectDisposedException after Dispose.
		/// </summary>
		public ILayout CloneForDistrict(IMap map)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction ta = ((Layout)map.Owner).StartAndGetTransaction();
			ILayout result;
			try
			{
				ta.DisableRollback();
				((Layout)map.Owner).ReadLock(ta);
				if (_map != null)
				{
					_map.AdditionalDraw -= DrawSuggestions;
					_map = null;
				}
				Map baseMap = (Map)map;
				// The virtual layout takes the size of the source map's rectangle, and the new map
				// fills the whole layout.
				Layout vl = (Layout)((Project)map.Owner.Project).CreateVirtualLayout(map.Rectangle.SizeL, 0, 0);
				Map ma = (Map)vl.AddMap(new RECTANGLE(0, vl.Size.Height, vl.Size.Width, 0));
				ma.Pen = PenDescription.CreateInvisible();
				ma.Brush = BrushDescription.CreateDefault();
				// The layer tree is cloned first; then work layer index and projection are copied
				// and rotation and tilt are cleared, so the clone is unrotated and untilted before
				// FitInAll.
				map.RootGroup.CloneContentsTo(ma.RootGroup);
				ma.WorkLayerIndex = baseMap.WorkLayerIndex;
				ma.Projection = baseMap.Projection;
				ma.RotationAngle = 0;
				ma.TiltAngle = 0;
				ma.TiltAxisAngle = 0;
				ma.FitInAll();
				ma.UserToDefault();
				ma.AdditionalDraw += this.DrawSuggestions;
				_map = ma;
				result = vl;
			}
			catch
			{
				map.Owner.RollbackTransaction();
				throw;
			}
			finally
			{
				map.Owner.CommitTransaction();
			}
			return result;
		}
		/// <summary>
		/// Runs as the map's AdditionalDraw, so the drawing order decides the layering. A
		/// translucent white box over the whole map rectangle, with alpha from SuggestionFadeGrade,
		/// fades the base map; then members, the facade's DrawLocks pass, owners and arrows are
		/// drawn above it. The manager is first set to this map's reference point, rectangle,
		/// transformation and projection so that later coordinates convert correctly.
		/// </summary>
		void DrawSuggestions(Map map, BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance)
		{
			drawManager.ReferencePoint = map.CentralPoint;
			drawManager.EffectiveMapRectangle = map.EffectiveRectangle;
			drawManager.Transformation = map.Transformation;
			drawManager.Projection = map.Projection;
			DistrictPreferences dpr = Facade.Instance.Preferences;
			BrushDescription bd = BrushDescription.CreateDefault();
			bd.Foreground = Color.FromArgb((int)dpr.SuggestionFadeGrade, Color.White);
			drawManager.InitBrushes(1);
			drawManager.SetupBrush(0, bd);
			drawManager.LayerType = LayerType.Polygons;
			drawManager.ClearObject(dmBuffer);
			drawManager.AddLayoutBox(map.EffectiveRectangle, dmBuffer);
			drawManager.DrawObject(-1, -1, 0, dmBuffer);
			DrawMembers(geoBox, drawManager, dmBuffer, map);
			GeoMarketing.District.Facade.DrawLocks(map, geoBox, drawManager, dmBuffer, safeGeoDistance);
			PenDescription pd = PenDescription.CreateDefault();
			pd.Size = 50;
			pd.Fixation = SizeFixationType.Layout;
			DrawOwners(drawManager, dmBuffer, pd);
			DrawArrows(geoBox, drawManager);
		}
		/// <summary>
		/// Draws one arrow per selected suggestion, from its member toward the nearest member of
		/// the target owner. Nearest means the lowest edge weight in the distance graph among
		/// direct neighbours that are live and owned by ToOwner; a suggestion with no such
		/// neighbour gets no arrow.
		/// </summary>
		void DrawArrows(BoundingBox geoBox, DrawManager drawManager)
		{
			// Arrow geometry in layout units: length is the smaller side of the member's box,
			// raised to at least 3000, times alpha, and capped at the distance to the neighbour's
			// centroid. The line starts beta·length behind the box centre and ends gamma·length
			// ahead of it; a 10000×4000 box with its neighbour 20000 away gives 4000·0.8 = 3200,
			// drawn from 640 behind to 1600 ahead.
			const float alpha = 0.8f;
			const float beta = 0.2f;
			const float gamma = 0.5f;
			PenDescription pd = PenDescription.CreateDefault();
			pd.Size = 50;
			pd.Fixation = SizeFixationType.Layout;
			pd.Parts[0].Foreground = Color.FromArgb(192, Color.Black);
			pd.EndArrow.Style = ArrowStyle.TriangleArrow;
			pd.EndArrow.Width = 5;
			pd.EndArrow.Length = 5;
			drawManager.LayerType = LayerType.Lines;
			drawManager.InitPens(1);
			drawManager.SetupPen(0, pd);
			Layer baseLayer = (Layer)_layer.BaseLayer;
			DistanceGraph graph = (DistanceGraph)_layer.DistanceGraph;
			Column baseColumn = (Column)_layer.BaseColumn;
			foreach (Suggestion sugg in _suggestionList)
			{
				if (sugg.Selected)
				{
					int otherMemberUnsortedIndex = -1;
					float otherDist = float.PositiveInfinity;
					// Edge keys are unsorted indices; keys out of range, deleted or grouped are
					// skipped before the owner lookup.
					foreach (KeyValuePair<int, float> p in graph.GetEdges_Direct(sugg.UnsortedMemberIndex))
					{
						if (p.Key >= 0 &&
							p.Key < baseLayer.PhysicalObjectCount_Impl &&
							!baseLayer.IsDeletedOrGrouped_Impl(p.Key))
						{
							int otherOwner = baseColumn.GetOwnerKey(p.Key);
							// Negative owner keys stand for unassigned members and never match.
							if (otherOwner >= 0 &&
								otherOwner == sugg.ToOwner &&
								p.Value < otherDist)
							{
								otherMemberUnsortedIndex = p.Key;
								otherDist = p.Value;
							}
						}
					}
					if (otherMemberUnsortedIndex >= 0)
					{
						Point otherPoint = baseLayer.GetGeoObjectCentroid_Unsorted_Impl(otherMemberUnsortedIndex);
						BoundingBox bbox = baseLayer.GetGeoObjectBox_Unsorted_Impl(sugg.UnsortedMemberIndex);
						// Both positions go from geo coordinates through the projection to layout
						// coordinates; the member uses its box centre and the neighbour uses its
						// centroid.
						PointF otherPtF = drawManager.Transformation.ApplyForward(drawManager.Projection.Project(otherPoint));
						RectF bboxF = drawManager.Transformation.ApplyForward(drawManager.Projection.Project(bbox), true);
						PointF memberCenter = new PointF(0.5f * (bboxF.Left + bboxF.Right), 0.5f * (bboxF.Top + bboxF.Bottom));
						float dx = otherPtF.X - memberCenter.X;
						float dy = otherPtF.Y - memberCenter.Y;
						double alth = Math.Atan2(dy, dx);

						float length = Math.Min(bboxF.AbsWidth, bboxF.AbsHeight);
						length = Math.Max(length, 3000);
						length *= alpha;
						length = Math.Min(length, (float)Math.Sqrt(dx * dx + dy * dy));
						PointF start = new PointF(
							(float)(memberCenter.X - beta * length * Math.Cos(alth)),
							(float)(memberCenter.Y - beta * length * Math.Sin(alth)));
						PointF end = new PointF(
							(float)(memberCenter.X + gamma * length * Math.Cos(alth)),
							(float)(memberCenter.Y + gamma * length * Math.Sin(alth)));
						// Layout points become clip-box pixels for the draw call, which uses pen 0
						// set up above.
						drawManager.DrawPixelLine(
							drawManager.LDC.FromLayoutToClipBoxPixel_Float(start),
							drawManager.LDC.FromLayoutToClipBoxPixel_Float(end),
							0);
					}
				}
			}
		}
		/// <summary>
		/// Hit-tests the owner layer (baseLayer here is the base column's OwnerLayer) for a click
		/// inside rect on g, without using the map view. The layer's projected extent, widened by
		/// 5% on each side, is mapped onto rect, the click is mapped back to geo coordinates, and
		/// it is tested against every polygon whose box overlaps it. Returns the owner key, or -1
		/// for a miss or a layer that is not polygons.
		/// </summary>
		public int GetOwnerAt(Point clickPosition, Graphics g, RECTANGLE rect)
		{
			Layer baseLayer = (Layer)_layer.BaseColumn.OwnerLayer;
			if (baseLayer.Type != LayerType.Polygons)
			{
				return -1;
			}
			Transaction ta = baseLayer.StartAndGetTransaction();
			try
			{
				baseLayer.ReadLock(ta);
				IProjection theProjection;
				if (_map != null)
				{
					theProjection = _map.Projection;
				}
				else
				{
					Backend.Backend bk = (Backend.Backend)baseLayer.Project.Backend;
					theProjection = bk.CreateDefaultProjection();
				}
				// The extent is projected with the map's projection when a map exists, otherwise
				// with the backend default, and the same projection unprojects the click.
				RectF bbox = baseLayer.CalcProjectedBoundingBox(null, theProjection);
				SizeF diff = new SizeF(bbox.AbsWidth, bbox.AbsHeight);
				// A 1000 by 600 extent becomes 1100 by 660; Top grows and Bottom shrinks, so Top
				// holds the larger Y value here.
				bbox.Left -= 0.05f * diff.Width;
				bbox.Right += 0.05f * diff.Width;
				bbox.Top += 0.05f * diff.Height;
				bbox.Bottom -= 0.05f * diff.Height;
				LayoutDisplayContext ldc = new LayoutDisplayContext();
				// The last argument is the DPI aspect ratio of g.
				ldc.Init(new RECTANGLE(bbox), rect, g.DpiX / g.DpiY);
				System.Drawing.Point klickProj = theProjection.Unproject(ldc.FromClipBoxPixelToLayout(clickPosition));
				int[] keys = baseLayer.GetOverlappingKeys_Impl(new BoundingBox(klickProj));
				foreach (int k in keys)
				{
					int unsorted = baseLayer.GetUnsortedObjectIndex(k);
					IGeoObject graphic = baseLayer.GetGeoObject_Unsorted_Impl(unsorted);
					Point[][] parts = graphic.GetCoords();
					// Even-odd rule over all rings: a point inside an odd number of rings counts
					// as inside, so a point in a hole (inside two rings) is outside.
					bool ins = false;
					foreach (Point[] pts in parts)
					{
						if (GeometryTools.PointInPolygon(klickProj, pts))
						{
							ins = !ins;
						}
					}
					if (ins)
					{
						// The first key whose polygon contains the click is returned.
						return k;
					}
				}
				return -1;
			}
			catch
			{
				baseLayer.RollbackTransaction();
				throw;
			}
			finally
			{
				baseLayer.CommitTransaction();
			}
		}
		/// <summary>
		/// Unhooks the map handler and every EventHub registration of this instance; the finalizer
		/// also calls this if Dispose was never called.
		/// </summary>
		public void Dispose()
		{
			_disposed = true;
			if (_map != null)
			{
				_map.AdditionalDraw -= DrawSuggestions;
				_map = null;
			}
			EventHub.DeregisterAllForListener(this);
			GC.SuppressFinalize(this);
		}
		~SuggestionList()
		{
			if (!_disposed)
			{
				Dispose();
			}
		}

		#endregion

		#region Externals

		/// <summary>
		/// Indices are positions in the ordered list and become stale after any recalculation or
		/// removal.
		/// </summary>
		public int Count
		{
			get { return _suggestionList.Count; }
		}
		public IDistrictSuggestion this[int index]
		{
			get { return _suggestionList[index]; }
		}
		/// <summary>
		/// Each event gets a list index; Recalculate_Internal raises the first two only when
		/// fireEvents is true, and AcceptAllSelected raises SuggestionRemoved once for each entry
		/// it removes.
		/// </summary>
		public event SuggestionToggledHandler SuggestionAdded;
		public event SuggestionToggledHandler SuggestionRemoved;
		public event ListChangedHandler ListChanged;

		/// <summary>
		/// Raises a single ListChanged after all changes instead of one event per item, then
		/// redraws the box covering the members that were added or removed.
		/// </summary>
		public void Recalculate()
		{
			Layer baseLayer = (Layer)_layer.BaseLayer;
			Transaction ta = baseLayer.StartAndGetTransaction();
			try
			{
				baseLayer.ReadLock(ta);
				BoundingBox bbox = Recalculate_Internal(false);
				if (ListChanged != null)
				{
					ListChanged();
				}
				RedrawBox(bbox);
			}
			catch
			{
				baseLayer.RollbackTransaction();
				throw;
			}
			finally
			{
				baseLayer.CommitTransaction();
			}
		}
		/// <summary>
		/// Updates the list in two passes and returns the geo box of every member whose entry was
		/// added or removed. The first pass rechecks existing entries. The second adds each missing
		/// move of a live, unlocked member to a neighbouring owner that passes the owner filter and
		/// scores low enough. Finally the list indices and both lookup sets are rebuilt.
		/// </summary>
		internal BoundingBox Recalculate_Internal(bool fireEvents)
		{
			Layer baseLayer = (Layer)_layer.BaseLayer;
			BoundingBox bbox = BoundingBox.CreateEmptyBoundingBox();
			IComparer<Suggestion> comparer =
				new ComparerFromComparison<Suggestion>(CompareSuggestions);
			DistanceGraph baseGraph = (DistanceGraph)_layer.DistanceGraph;
			double[] values = new double[_layer.ObjectiveColumnCount];
			Dictionary<int, bool> adjOwners = new Dictionary<int, bool>();
			Column baseColumn = (Column)_layer.BaseColumn;
			// Runs backwards so that RemoveAt does not shift entries still to be visited. An entry
			// is dropped when its member no longer touches any live member of ToOwner, or when its
			// score is above 100, or exactly 100 without ShowNeutralSuggestions.
			for (int i = _suggestionList.Count - 1; i >= 0; i--)
			{
				_layer.LoadValues(values, _suggestionList[i].UnsortedMemberIndex);
				bool stillConnected = false;
				foreach (int unsortedMemberIndex in baseGraph.GetEdges_Direct(_suggestionList[i].UnsortedMemberIndex).Keys)
				{
					if (unsortedMemberIndex >= 0 &&
						unsortedMemberIndex < baseLayer.PhysicalObjectCount_Impl &&
						!baseLayer.IsDeletedOrGrouped_Impl(unsortedMemberIndex) &&
						baseColumn.GetOwnerKey(unsortedMemberIndex) == _suggestionList[i].ToOwner)
					{
						stillConnected = true;
						break;
					}
				}
				if (!stillConnected)
				{
					bbox.Merge(baseLayer.GetGeoObjectBox_Unsorted_Impl(_suggestionList[i].UnsortedMemberIndex));
					_suggestionList.RemoveAt(i);
					if (fireEvents && SuggestionRemoved != null)
					{
						SuggestionRemoved(i);
					}
					continue;
				}
				// The score is recomputed because the owner totals may have changed since the
				// entry was created.
				double valueFactor = Evaluate(values, _suggestionList[i].FromOwner, _suggestionList[i].ToOwner);
				if (valueFactor < 100 || (valueFactor == 100 && Facade.Instance.Preferences.ShowNeutralSuggestions))
				{
					_suggestionList[i].UpdateValueFactor(valueFactor);
				}
				else
				{
					bbox.Merge(baseLayer.GetGeoObjectBox_Unsorted_Impl(_suggestionList[i].UnsortedMemberIndex));
					_suggestionList.RemoveAt(i);
					if (fireEvents && SuggestionRemoved != null)
					{
						SuggestionRemoved(i);
					}
				}
			}
			// aghigh is the owner layer; locks are checked both on the member and on its owner
			// objects.
			Layer aghigh = (Layer)baseColumn.OwnerLayer;
			for (int unsortedMemberIndex = 0; unsortedMemberIndex < baseLayer.PhysicalObjectCount_Impl; unsortedMemberIndex++)
			{
				if (baseLayer.IsDeletedOrGrouped_Impl(unsortedMemberIndex))
				{
					continue;
				}
				// Locked members, and members of locked owners, get no suggestions.
				if (baseLayer.IsObjectAggregationLocked_Unsorted_Impl(unsortedMemberIndex))
				{
					continue;
				}
				int sortedMemberIndex = baseLayer.UnsortedIndexToSortedIndex_Impl(unsortedMemberIndex);
				int nKey = baseLayer.UnsortedIndexToKey_Impl(unsortedMemberIndex);
				int from = baseColumn.GetOwnerKey(unsortedMemberIndex);
				// Owner keys are turned into unsorted indices of the owner layer so that its lock
				// can be queried.
				int fromHigh = aghigh == null ? -1 : aghigh.GetUnsortedObjectIndex(from);
				if (from >= 0 && aghigh.IsObjectAggregationLocked_Unsorted_Impl(fromHigh))
					continue;
				bool loaded = false;
				// adjOwners records each target owner once per member, so a member with many
				// neighbours in the same owner yields a single suggestion for it.
				adjOwners.Clear();
				foreach (int adjMemberUnsortedIndex in baseGraph.GetEdges_Direct(unsortedMemberIndex).Keys)
				{
					if (adjMemberUnsortedIndex < 0 ||
						adjMemberUnsortedIndex >= baseLayer.PhysicalObjectCount_Impl ||
						baseLayer.IsDeletedOrGrouped_Impl(adjMemberUnsortedIndex))
					{
						continue;
					}
					int to = baseColumn.GetOwnerKey(adjMemberUnsortedIndex);
					int toHigh = aghigh == null ? -1 : aghigh.GetUnsortedObjectIndex(to);
					if (to == from || to < 0 || adjOwners.ContainsKey(to) ||
						(aghigh.IsObjectAggregationLocked_Unsorted_Impl(toHigh)))
						continue;
					// With a filter set, an assigned member qualifies if either its owner or the
					// target is the active one; an unassigned member qualifies only if the target
					// is.
					if (from >= 0 && !IsOwnerActive(from) && !IsOwnerActive(to))
						continue;
					if (from < 0 && !IsOwnerActive(to))
						continue;

					adjOwners[to] = true;

					// The suggestion is created before the search because the search compares its
					// owner keys.
					Suggestion s = new Suggestion(nKey, unsortedMemberIndex, to, 0, this, 0);

					// binary search suggestion list for ordering to, from, and
					// member index
					int starti = 0;
					// Trace: with ToOwner values [2, 5, 7] and a new target 6, mid 1 sets starti
					// and posi to 2, then mid 2 sets endi to 2, so the entry goes in at 2. When
					// both owner keys match, the run is walked back to its start and then scanned
					// to its end; posi becomes the index after the run, or -1 if this member is
					// already in it.
					int endi = _suggestionList.Count;
					int posi = 0;
					while (starti < endi)
					{
						int mid = (starti + endi) / 2;
						posi = mid;
						if (_suggestionList[mid].ToOwner < s.ToOwner)
						{
							starti = mid + 1;
							++posi;
						}
						else if (_suggestionList[mid].ToOwner > s.ToOwner)
						{
							endi = mid;
						}
						else if (_suggestionList[mid].FromOwner < s.FromOwner)
						{
							starti = mid + 1;
							++posi;
						}
						else if (_suggestionList[mid].FromOwner > s.FromOwner)
						{
							endi = mid;
						}
						else
						{
							// ...continue further search for member index
							while (mid > 0 &&
								_suggestionList[mid - 1].FromOwner == s.FromOwner &&
								_suggestionList[mid - 1].ToOwner == s.ToOwner)
							{
								--mid;
							}
							while (mid < _suggestionList.Count &&
								_suggestionList[mid].FromOwner == s.FromOwner &&
								_suggestionList[mid].ToOwner == s.ToOwner)
							{
								if (_suggestionList[mid].UnsortedMemberIndex == s.UnsortedMemberIndex)
								{
									posi = -1;
									break;
								}
								++mid;
								posi = mid;
							}
							break;
						}
					}
					// Column values are loaded at most once per member, however many target owners
					// it has.
					if (posi >= 0)
					{
						if (!loaded)
						{
							_layer.LoadValues(values, unsortedMemberIndex);
							loaded = true;
						}
						double valueFactor = Evaluate(values, from, to);
						// An unassigned member scores 0 in Evaluate, so its moves are always
						// added.
						if (valueFactor < 100 || (valueFactor == 100 && Facade.Instance.Preferences.ShowNeutralSuggestions))
						{
							s.UpdateValueFactor(valueFactor);
							_suggestionList.Insert(posi, s);
							bbox.Merge(baseLayer.GetGeoObjectBox_Unsorted_Impl(unsortedMemberIndex));
							if (fireEvents && SuggestionAdded != null)
							{
								SuggestionAdded(posi);
							}
						}
					}
				}
			}
			// set list indices
			for (int i = 0; i < _suggestionList.Count; i++)
			{
				_suggestionList[i].SetListIndex(i);
			}
			// The lookup sets are rebuilt from the list, so members of removed entries drop out of
			// _selectedMembers.
			RebuildSuggestionLookup();
			return bbox;
		}
		/// <summary>
		/// Scores a move of a member with column values localValues as 100 × (the sum over columns
		/// of weight·(value/target)² for both owners after the move) ÷ (the same sum now);
		/// sumSigmaAfter holds the current state and sumSigmaBefore the state after the move. With
		/// one column of weight 1, source 60/50, target 40/50 and member value 10: now 1.44 + 0.64
		/// = 2.08, after 1 + 1 = 2, score 96.2. An unassigned source scores 0.
		/// </summary>
		double Evaluate(double[] localValues, int fromOwner, int toOwner)
		{
			if (fromOwner < 0)
			{
				return 0;
			}
			double sumSigmaAfter = 0;
			double sumSigmaBefore = 0;
			for (int i = 0; i < _layer.ObjectiveColumnCount; i++)
			{
				double weight = _layer.GetObjectiveColumnWeight(i);
				double temp = _ownerValue[fromOwner][i] / _ownerTarget[fromOwner][i];
				sumSigmaAfter += weight * temp * temp;
				temp = _ownerValue[toOwner][i] / _ownerTarget[toOwner][i];
				sumSigmaAfter += weight * temp * temp;
				temp = (_ownerValue[fromOwner][i] - localValues[i]) / _ownerTarget[fromOwner][i];
				sumSigmaBefore += weight * temp * temp;
				temp = (_ownerValue[toOwner][i] + localValues[i]) / _ownerTarget[toOwner][i];
				sumSigmaBefore += weight * temp * temp;
			}
			return 100 * sumSigmaBefore / sumSigmaAfter;
		}
		/// <summary>
		/// Orders by ToOwner, then FromOwner, then unsorted member index; the binary search in
		/// Recalculate_Internal compares the first two keys.
		/// </summary>
		int CompareSuggestions(Suggestion a, Suggestion b)
		{
			if (a.ToOwner != b.ToOwner)
			{
				return a.ToOwner.CompareTo(b.ToOwner);
			}
			else if (a.FromOwner != b.FromOwner)
			{
				return a.FromOwner.CompareTo(b.FromOwner);
			}
			else
			{
				return a.UnsortedMemberIndex.CompareTo(b.UnsortedMemberIndex);
			}
		}
		/// <summary>
		/// Applies one move: subtracts the member's column values from the source owner's totals,
		/// adds them to the target's, then reassigns the member in the base column, passing the
		/// multi-aggregation handle through. A negative toOwner reassigns with null. Because
		/// AcceptAllSelected sets _updating, the resulting aggregation event is ignored, so these
		/// in-place updates are what keep the totals current for the Recalculate_Internal that
		/// follows.
		/// </summary>
		void ShiftMember(int memberIndex, int fromOwner, int toOwner, object aggregationStatus)
		{
			Layer baseLayer = (Layer)_layer.BaseLayer;
			Transaction ta = baseLayer.StartAndGetTransaction();
			try
			{
				baseLayer.ReadLock(ta);
				double[] values = new double[_layer.ObjectiveColumnCount];
				_layer.LoadValues(values, memberIndex);
				if (fromOwner >= 0)
				{
					for (int i = 0; i < values.Length; i++)
					{
						_ownerValue[fromOwner][i] -= values[i];
					}
				}
				Column bc = (Column)_layer.BaseColumn;
				if (toOwner >= 0)
				{
					for (int i = 0; i < values.Length; i++)
					{
						_ownerValue[toOwner][i] += values[i];
					}
					Layer trgLayer = (Layer)bc.OwnerLayer;
					int uiTrg = trgLayer.GetUnsortedObjectIndex(toOwner);
					// AggregateObject takes the member's sorted index and the owner's ID-column
					// string, not its key.
					string toOID = trgLayer.IDColumn[uiTrg].ToString();
					bc.AggregateObject(baseLayer.UnsortedIndexToSortedIndex_Impl(memberIndex), toOID, aggregationStatus);
				}
				else
				{
					bc.AggregateObject(baseLayer.UnsortedIndexToSortedIndex_Impl(memberIndex), null, aggregationStatus);
				}
			}
			catch
			{
				baseLayer.RollbackTransaction();
				throw;
			}
			finally
			{
				baseLayer.CommitTransaction();
			}
		}
		internal DistrictLayer DistrictLayer
		{
			get
			{
				return _layer;
			}
		}
		/// <summary>
		/// The sentinel -3 matches every key, negative ones included.
		/// </summary>
		public bool IsOwnerActive(int ownerKey)
		{
			return _activeOwner == ownerKey || _activeOwner == -3;
		}
		/// <summary>
		/// Changes the owner filter and rebuilds the list. A key of 0 or more first removes every
		/// entry that doesn't involve that owner; any negative key clears the filter. If no
		/// selected entry is left afterwards, the first entry is selected and the map fitted to it;
		/// otherwise only the changed area is redrawn.
		/// </summary>
		public void SetActiveOwner(int ownerKey)
		{
			if (ownerKey == _activeOwner)
			{
				return;
			}
			Layer baseLayer = (Layer)_layer.BaseLayer;
			Transaction ta = baseLayer.StartAndGetTransaction();
			try
			{
				baseLayer.ReadLock(ta);
				BoundingBox bbox = BoundingBox.CreateEmptyBoundingBox();
				IComparer<Suggestion> comparer =
					new ComparerFromComparison<Suggestion>(CompareSuggestions);
				if (ownerKey >= 0)
				{
					for (int i = _suggestionList.Count - 1; i >= 0; i--)
					{
						if (_suggestionList[i].FromOwner != ownerKey &&
							_suggestionList[i].ToOwner != ownerKey)
						{
							bbox.Merge(baseLayer.GetGeoObjectBox_Unsorted_Impl(_suggestionList[i].UnsortedMemberIndex));
							_suggestionList.RemoveAt(i);
						}
					}
					_activeOwner = ownerKey;
				}
				else
				{
					_activeOwner = -3;
				}
				// Adds the entries the new filter allows and rechecks the rest.
				bbox.Merge(Recalculate_Internal(false));
				if (ListChanged != null)
				{
					ListChanged();
				}
				// find selected item on new filtered list
				bool containsSelected = false;
				foreach (Suggestion s in _suggestionList)
				{
					if (s.Selected)
					{
						containsSelected = true;
						break;
					}
				}
				// The box includes the newly selected member so that ShowSelectionOnMap can redraw
				// it when no zoom is needed.
				if (!containsSelected && _suggestionList.Count > 0)
				{
					_suggestionList[0].UpdateSelected(true);
					bbox.Merge(baseLayer.GetGeoObjectBox_Unsorted_Impl(_suggestionList[0].UnsortedMemberIndex));
					ShowSelectionOnMap(bbox, false);
				}
				else
				{
					RedrawBox(bbox);
				}
			}
			catch
			{
				baseLayer.RollbackTransaction();
				throw;
			}
			finally
			{
				baseLayer.CommitTransaction();
			}
		}
		/// <summary>
		/// Both sets are rebuilt from scratch, so a member appears once however many entries it
		/// has.
		/// </summary>
		void RebuildSuggestionLookup()
		{
			_suggestionLookup.Clear();
			_selectedMembers.Clear();
			for (int i = 0; i < _suggestionList.Count; i++)
			{
				_suggestionLookup[_suggestionList[i].UnsortedMemberIndex] = true;
				if (_suggestionList[i].Selected)
				{
					_selectedMembers[_suggestionList[i].UnsortedMemberIndex] = true;
				}
			}
		}
		/// <summary>
		/// Throws KeyNotFoundException for an owner key that has no totals.
		/// </summary>
		public double GetOwnerValue(int ownerKey, int objectiveColumnIndex)
		{
			return _ownerValue[ownerKey][objectiveColumnIndex];
		}
		public double GetOwnerTarget(int ownerKey, int objectiveColumnIndex)
		{
			return _ownerTarget[ownerKey][objectiveColumnIndex];
		}
		/// <summary>
		/// Brings one entry's member into view. If its layout box already lies inside the view
		/// shrunk by 15% on each side, nothing zooms, and the member is redrawn only when it isn't
		/// tiny relative to the view. Otherwise the map zooms to the member box intersected with
		/// the union of the source and target owner boxes. With SuggestionKeepScaleOnFit and no
		/// override, the old zoom factor is restored, and the view is recentred at that scale if
		/// the member box padded by five times its size still doesn't fit.
		/// </summary>
		internal void ShowOnMap(int listIndex, bool overrideScaleChange)
		{
			if (_map == null)
			{
				return;
			}
			Layer baseLayer = (Layer)_layer.BaseLayer;
			Transaction ta = baseLayer.StartAndGetTransaction();
			try
			{
				baseLayer.ReadLock(ta);
				IProjection prj = _map.Projection;
				RectF memberBox = prj.Project(baseLayer.GetGeoObjectBox_Unsorted_Impl(_suggestionList[listIndex].UnsortedMemberIndex));
				RectF region = memberBox;
				RECTANGLE memberBoxL = new RECTANGLE(_map.Transformation.ApplyForward(memberBox, true));
				RECTANGLE visbl = _map.EffectiveRectangle;
				int w = visbl.AbsWidth;
				int h = visbl.AbsHeight;
				visbl.Left += (int)(SHOWONMAP_TESTBORDER * (double)w);
				visbl.Right -= (int)(SHOWONMAP_TESTBORDER * (double)w);
				visbl.Top -= (int)(SHOWONMAP_TESTBORDER * (double)h);
				visbl.Bottom += (int)(SHOWONMAP_TESTBORDER * (double)h);
				if (visbl.IsRectInsideL(memberBoxL))
				{
					if ((float)w / (float)memberBoxL.AbsWidth < SHOWONMAP_SIZEFACTOR ||
						(float)h / (float)memberBoxL.AbsHeight < SHOWONMAP_SIZEFACTOR)
					{
						if (!_handlingBackendEvent)
						{
							// prevent undo/redo causing redraw as well as event
							_map.FireRedraw(baseLayer.GetGeoObjectBox_Unsorted_Impl(_suggestionList[listIndex].UnsortedMemberIndex));
						}
					}
					// Returns without zooming even when no redraw was fired.
					return;
				}
				float dx = memberBox.AbsWidth;
				float dy = memberBox.AbsHeight;
				memberBox.Left -= SHOWONMAP_ZOOMBORDER * dx;
				memberBox.Right += SHOWONMAP_ZOOMBORDER * dx;
				memberBox.Top += SHOWONMAP_ZOOMBORDER * dy;
				memberBox.Bottom -= SHOWONMAP_ZOOMBORDER * dy;
				RectF ownersBox = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
				Layer distLayer = (Layer)_layer.BaseColumn.OwnerLayer;
				if (_suggestionList[listIndex].FromOwner >= 0)
				{
					int indexer = distLayer.GetUnsortedObjectIndex(_suggestionList[listIndex].FromOwner);
					ownersBox = ownersBox.CombineL(prj.Project(distLayer.GetGeoObjectBox_Unsorted_Impl(indexer)));
				}
				if (_suggestionList[listIndex].ToOwner >= 0)
				{
					int indexer = distLayer.GetUnsortedObjectIndex(_suggestionList[listIndex].ToOwner);
					ownersBox = ownersBox.CombineL(prj.Project(distLayer.GetGeoObjectBox_Unsorted_Impl(indexer)));
				}
				if (_suggestionList[listIndex].FromOwner >= 0 ||
					_suggestionList[listIndex].ToOwner >= 0)
				{
					region = region.IntersectL(ownersBox);
				}
				// Saved before SetZoomRectangle changes it, so that the scale can be restored.
				float zoomFactor = _map.ZoomFactor;
				{
					_map.SetZoomRectangle(new RECTANGLE(_map.Transformation.ApplyForward(region, true)));
				}
				if (!overrideScaleChange && Facade.Instance.Preferences.SuggestionKeepScaleOnFit)
				{
					_map.ZoomFactor = zoomFactor;
					// re-shift if string is clipped
					RECTANGLE fitL = new RECTANGLE(_map.Transformation.ApplyForward(memberBox, true));
					if (!(_map.EffectiveRectangle.IsRectInsideL(fitL)))
					{
						_map.SetZoomRectangle(fitL);
						_map.ZoomFactor = zoomFactor;
					}
				}
				((LayoutElement)_map).ManagedPage.FireRedrawNeeded(_map.EffectiveRectangle, true);
			}
			catch
			{
				baseLayer.RollbackTransaction();
				throw;
			}
			finally
			{
				baseLayer.CommitTransaction();
			}
		}
		/// <summary>
		/// Fits the map to all selected entries and returns true only when it zoomed. It returns
		/// false without zooming when there is no map, when nothing is selected (bbox is then
		/// redrawn) or when the selection is already in view. With SuggestionKeepScaleOnFit and no
		/// override, the test border is 0 and the size factor infinite, so a selection already in
		/// view is just redrawn.
		/// </summary>
		bool ShowSelectionOnMap(BoundingBox bbox, bool overrideScaleChange)
		{
			if (_map == null)
			{
				return false;
			}
			Layer baseLayer = (Layer)_layer.BaseLayer;
			Transaction ta = baseLayer.StartAndGetTransaction();
			try
			{
				baseLayer.ReadLock(ta);
				IProjection prj = _map.Projection;
				RectF memberBox = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
				RectF region = memberBox;
				Dictionary<int, bool> owners = new Dictionary<int, bool>();
				bool foundSelected = false;
				foreach (Suggestion s in _suggestionList)
				{
					if (s.Selected)
					{
						foundSelected = true;
						RectF currBox = prj.Project(baseLayer.GetGeoObjectBox_Unsorted_Impl(s.UnsortedMemberIndex));
						memberBox = memberBox.CombineL(currBox);
						float dx = currBox.AbsWidth;
						float dy = currBox.AbsHeight;
						currBox.Left -= SHOWONMAP_ZOOMBORDER * dx;
						currBox.Right += SHOWONMAP_ZOOMBORDER * dx;
						currBox.Top += SHOWONMAP_ZOOMBORDER * dy;
						currBox.Bottom -= SHOWONMAP_ZOOMBORDER * dy;
						// Negative owner keys go into the set too, but they are skipped when
						// ownersBox is built.
						owners[s.FromOwner] = true;
						owners[s.ToOwner] = true;
						region = region.CombineL(currBox);
					}
				}
				if (!foundSelected)
				{
					if (!_handlingBackendEvent)
					{
						// prevent undo/redo causing redraw as well as event
						_map.FireRedraw(bbox);
					}
					return false;
				}
				double testBRes = SHOWONMAP_TESTBORDER;
				double sizeFa = SHOWONMAP_SIZEFACTOR;
				if (!overrideScaleChange && Facade.Instance.Preferences.SuggestionKeepScaleOnFit)
				{
					testBRes = 0.0;
					sizeFa = double.PositiveInfinity;
				}
				{
					RECTANGLE memberBoxL = new RECTANGLE(_map.Transformation.ApplyForward(memberBox, true));
					RECTANGLE visbl = _map.EffectiveRectangle;
					int w = visbl.AbsWidth;
					int h = visbl.AbsHeight;
					visbl.Left += (int)(testBRes * (double)w);
					visbl.Right -= (int)(testBRes * (double)w);
					visbl.Top -= (int)(testBRes * (double)h);
					visbl.Bottom += (int)(testBRes * (double)h);
					if (visbl.IsRectInsideL(memberBoxL))
					{
						if ((float)w / (float)memberBoxL.AbsWidth < sizeFa ||
							(float)h / (float)memberBoxL.AbsHeight < sizeFa)
						{
							if (!_handlingBackendEvent)
							{
								// prevent undo/redo causing redraw as well as event
								_map.FireRedraw(bbox);
							}
						}
						return false;
					}
				}
				RectF ownersBox = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
				Layer distLayer = (Layer)_layer.BaseColumn.OwnerLayer;
				foreach (int k in owners.Keys)
				{
					if (k >= 0)
					{
						int uid = distLayer.GetUnsortedObjectIndex(k);
						ownersBox = ownersBox.CombineL(prj.Project(distLayer.GetGeoObjectBox_Unsorted_Impl(uid)));
					}
				}
				if (owners.Count > 0)
				{
					region = region.IntersectL(ownersBox);
				}
				float zoomFactor = _map.ZoomFactor;
				{
					_map.SetZoomRectangle(new RECTANGLE(_map.Transformation.ApplyForward(region, true)));
				}
				if (!overrideScaleChange && Facade.Instance.Preferences.SuggestionKeepScaleOnFit)
				{
					_map.ZoomFactor = zoomFactor;
					// re-shift if string is clipped
					RECTANGLE memberBoxL = new RECTANGLE(_map.Transformation.ApplyForward(memberBox, true));
					if (!(_map.EffectiveRectangle.IsRectInsideL(memberBoxL)))
					{
						_map.SetZoomRectangle(memberBoxL);
						_map.ZoomFactor = zoomFactor;
					}
				}
				((LayoutElement)_map).ManagedPage.FireRedrawNeeded(_map.EffectiveRectangle, true);
				return true;
			}
			catch
			{
				baseLayer.RollbackTransaction();
				throw;
			}
			finally
			{
				baseLayer.CommitTransaction();
			}
		}
		/// <summary>
		/// Always zooms to the selection, without the in-view test of the private overload, and
		/// pads each member by twice its size instead of five times; does nothing when there is no
		/// map or no selection.
		/// </summary>
		public void ShowSelectionOnMap(bool overrideScaleChange)
        {
			if (_map == null)
			{
				return;
			}
			Layer baseLayer = (Layer)_layer.BaseLayer;
			Transaction ta = baseLayer.StartAndGetTransaction();
			try
			{
				baseLayer.ReadLock(ta);
				IProjection prj = _map.Projection;
				RectF memberBox = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
				RectF region = memberBox;
				Dictionary<int, bool> owners = new Dictionary<int, bool>();
				bool foundSelected = false;

				foreach (Suggestion s in _suggestionList)
				{
					if (s.Selected)
					{
						foundSelected = true;
						RectF currBox = prj.Project(baseLayer.GetGeoObjectBox_Unsorted_Impl(s.UnsortedMemberIndex));
						memberBox = memberBox.CombineL(currBox);
						float dx = currBox.AbsWidth;
						float dy = currBox.AbsHeight;
						float bufferFactor = 2f;
						currBox.Left -= bufferFactor * dx;
						currBox.Right += bufferFactor * dx;
						currBox.Top += bufferFactor * dy;
						currBox.Bottom -= bufferFactor * dy;
						owners[s.FromOwner] = true;
						owners[s.ToOwner] = true;
						region = region.CombineL(currBox);
					}
				}
				if (!foundSelected)
				{
					return;
				}
				{
					RectF ownersBox = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
					Layer distLayer = (Layer)_layer.BaseColumn.OwnerLayer;
					foreach (int k in owners.Keys)
					{
						if (k >= 0)
						{
							int uid = distLayer.GetUnsortedObjectIndex(k);
							ownersBox = ownersBox.CombineL(prj.Project(distLayer.GetGeoObjectBox_Unsorted_Impl(uid)));
						}
					}
					if (owners.Count > 0)
					{
						region = region.IntersectL(ownersBox);
					}
					float zoomFactor = _map.ZoomFactor;
					{
						_map.SetZoomRectangle(new RECTANGLE(_map.Transformation.ApplyForward(region, true)));
					}
					if (!overrideScaleChange && Facade.Instance.Preferences.SuggestionKeepScaleOnFit)
					{
						_map.ZoomFactor = zoomFactor;
						// re-shift if string is clipped
						RECTANGLE memberBoxL = new RECTANGLE(_map.Transformation.ApplyForward(memberBox, true));
						if (!(_map.EffectiveRectangle.IsRectInsideL(memberBoxL)))
						{
							_map.SetZoomRectangle(memberBoxL);
							_map.ZoomFactor = zoomFactor;
						}
					}
					((LayoutElement)_map).ManagedPage.FireRedrawNeeded(_map.EffectiveRectangle, true);
				}
			}
			catch
			{
				baseLayer.RollbackTransaction();
				throw;
			}
			finally
			{
				baseLayer.CommitTransaction();
			}
		}
		/// <summary>
		/// Takes read locks on the layer and on the map's layout before redrawing the member's box;
		/// skipped while a backend event is being handled.
		/// </summary>
		internal void RedrawMember(int unsortedIndex)
		{
			if (_map == null)
			{
				return;
			}
			if (_handlingBackendEvent)
			{
				// prevent undo/redo causing redraw as well as event
				return;
			}
			Layer baseLayer = (Layer)_layer.BaseLayer;
			Transaction ta = baseLayer.StartAndGetTransaction();
			try
			{
				baseLayer.ReadLock();
				((Layout)(((LayoutElement)_map).Layout)).ReadLock(ta);
				_map.FireRedraw(baseLayer.GetGeoObjectBox_Unsorted_Impl(unsortedIndex));
			}
			catch
			{
				baseLayer.RollbackTransaction();
				throw;
			}
			finally
			{
				baseLayer.CommitTransaction();
			}
		}
		internal void RedrawBox(BoundingBox bbox)
		{
			if (_map == null)
			{
				return;
			}
			if (_handlingBackendEvent)
			{
				// prevent undo/redo causing redraw as well as event
				return;
			}
			_map.FireRedraw(bbox);
		}
		/// <summary>
		/// Adds the member to the selected set; it is redrawn only when it was newly added.
		/// </summary>
		internal void AddSelectedMember(int unsortedIndex, bool redraw)
		{
			if (_selectedMembers.ContainsKey(unsortedIndex))
			{
				return;
			}
			_selectedMembers[unsortedIndex] = true;
			if (redraw && _map != null)
			{
				RedrawMember(unsortedIndex);
			}
		}
		/// <summary>
		/// Removes a member from the selected set only when no selected entry still refers to it; a
		/// member can have one entry per target owner, so deselecting one of them must not clear
		/// the member.
		/// </summary>
		internal void CheckSelectedMember(int unsortedIndex, bool redraw)
		{
			foreach (Suggestion s in _suggestionList)
			{
				if (s.UnsortedMemberIndex == unsortedIndex && s.Selected)
				{
					return;
				}
			}
			_selectedMembers.Remove(unsortedIndex);
			if (redraw && _map != null)
			{
				RedrawMember(unsortedIndex);
			}
		}
		/// <summary>
		/// Replaces the selection with listIndices, then fits the map. unselect ends up holding the
		/// indices whose state changed: previously {1, 3} and now {3, 4} gives {1, 4}, and their
		/// boxes are passed on for redraw. Selection flags change even without a map, in which case
		/// false is returned; an index given twice toggles out of the changed set.
		/// </summary>
		public bool SelectAndFit(int[] listIndices, bool overrideScaleChange)
		{
			Dictionary<int, bool> unselect = new Dictionary<int, bool>();
			for (int i = 0; i < _suggestionList.Count; i++)
            {
				Suggestion s = _suggestionList[i];
				if (s.Selected)
				{
					unselect[i] = true;
					s.UpdateSelected(false);
                }
            }
			foreach (int index in listIndices)
			{
				_suggestionList[index].UpdateSelected(true);
				if (unselect.ContainsKey(index))
                {
					unselect.Remove(index);
                }
				else
				{
					unselect[index] = true;
				}
			}
			if (_map == null)
			{
				return false;
			}
			Layer baseLayer = (Layer)_layer.BaseLayer;
			Transaction ta = baseLayer.StartAndGetTransaction();
			try
			{
				baseLayer.ReadLock();
				((Layout)(((LayoutElement)_map).Layout)).ReadLock(ta);
				BoundingBox visibleBox = BoundingBox.CreateEmptyBoundingBox();
				foreach (int k in unselect.Keys)
				{
					int unsortedIndex = _suggestionList[k].UnsortedMemberIndex;
					visibleBox.Merge(baseLayer.GetGeoObjectBox_Unsorted_Impl(unsortedIndex));
				}
				return ShowSelectionOnMap(visibleBox, overrideScaleChange);
			}
			catch
			{
				baseLayer.RollbackTransaction();
				throw;
			}
			finally
			{
				baseLayer.CommitTransaction();
			}
		}
		/// <summary>
		/// Selects the entries whose members are among the given sorted object indices and returns
		/// the selected list indices in ascending order. A member may keep only one selected entry:
		/// when several of a member's entries end up selected, all of them are cleared and the one
		/// whose target owner receives the most other selected moves is selected again.
		/// </summary>
		public int[] SelectByObjectIndex(int[] objectIndices)
		{
			// fine-cut sorted to unsorted
			Layer baseLayer = (Layer)_layer.BaseLayer;
			Transaction ta = baseLayer.StartAndGetTransaction();
			try
			{
				baseLayer.ReadLock();
				int[] unsorted = new int[objectIndices.Length];
				for (int i = 0; i < objectIndices.Length; i++)
				{
					unsorted[i] = baseLayer.SortedIndexToUnsortedIndex_Impl(objectIndices[i]);
				}
				// Sorted so that membership can be tested with BinarySearch.
				Array.Sort(unsorted);



				// deselect all not present, select all present
				List<int> newSelections = new List<int>();
				Dictionary<int, int> movedSuggestionList = new Dictionary<int, int>();
				Dictionary<int, int> directedCounter = new Dictionary<int, int>();
				BoundingBox bbox = BoundingBox.CreateEmptyBoundingBox();
				for (int nSugg = 0; nSugg < _suggestionList.Count; nSugg++)
				{
					Suggestion s = _suggestionList[nSugg];
					if (s.Selected)
					{
						if (Array.BinarySearch(unsorted, s.UnsortedMemberIndex) < 0)
						{
							s.UpdateSelected(false);
							bbox.Merge(baseLayer.GetGeoObjectBox_Unsorted_Impl(s.UnsortedMemberIndex));
						}
						else
						{
							newSelections.Add(nSugg);
						}
					}
					else
					{
						if (Array.BinarySearch(unsorted, s.UnsortedMemberIndex) >= 0)
						{
							s.UpdateSelected(true);
							bbox.Merge(baseLayer.GetGeoObjectBox_Unsorted_Impl(s.UnsortedMemberIndex));
							newSelections.Add(nSugg);

						}
					}
					// double things inside? deselect them and select first target
					if (s.Selected)
					{
						// movedSuggestionList maps a member to its one selected entry, or to -1
						// once a second one was seen; directedCounter counts selected entries per
						// target owner, and conflicting entries are taken out of both counts.
						if (movedSuggestionList.ContainsKey(s.UnsortedMemberIndex))
						{
							if (movedSuggestionList[s.UnsortedMemberIndex] >= 0)
							{
								int otherIndex = movedSuggestionList[s.UnsortedMemberIndex];
								directedCounter[_suggestionList[otherIndex].ToOwner]--;
								_suggestionList[otherIndex].UpdateSelected(false);
								newSelections.Remove(otherIndex);
								movedSuggestionList[s.UnsortedMemberIndex] = -1;
							}
							s.UpdateSelected(false);
							// The current entry was the last one appended to newSelections just
							// above.
							newSelections.RemoveAt(newSelections.Count - 1);
						}
						else
						{
							movedSuggestionList[s.UnsortedMemberIndex] = nSugg;
							if (directedCounter.ContainsKey(s.ToOwner))
							{
								directedCounter[s.ToOwner]++;
							}
							else
							{
								directedCounter[s.ToOwner] = 1;
							}
						}
					}
				}
				// For each conflicted member, picks the entry whose ToOwner has the highest count;
				// n starts at -1 so the first candidate is always taken, and ties keep the earlier
				// entry. For example, a member with entries to A and B, where the other selected
				// moves give A 1 and B 2, ends up moving to B.
				Dictionary<int, int> firstTargetRefs = new Dictionary<int, int>();
				for (int nSugg = 0; nSugg < _suggestionList.Count; nSugg++)
				{
					if (movedSuggestionList.ContainsKey(_suggestionList[nSugg].UnsortedMemberIndex) &&
						movedSuggestionList[_suggestionList[nSugg].UnsortedMemberIndex] < 0)
					{
						int n = -1;
						if (firstTargetRefs.ContainsKey(_suggestionList[nSugg].UnsortedMemberIndex))
						{
							n = 0;
							int previousTargetOwnerKey = _suggestionList[firstTargetRefs[_suggestionList[nSugg].UnsortedMemberIndex]].ToOwner;
							if (directedCounter.ContainsKey(previousTargetOwnerKey))
							{
								n = directedCounter[previousTargetOwnerKey];
							}
						}
						int n2 = 0;
						if (directedCounter.ContainsKey(_suggestionList[nSugg].ToOwner))
						{
							n2 = directedCounter[_suggestionList[nSugg].ToOwner];
						}
						if (n2 > n)
						{
							firstTargetRefs[_suggestionList[nSugg].UnsortedMemberIndex] = nSugg;
						}
					}
				}
				// These indices are appended after the others, hence the Sort before returning.
				foreach (int nSugg in firstTargetRefs.Values)
				{
					_suggestionList[nSugg].UpdateSelected(true);
					newSelections.Add(nSugg);
				}
				newSelections.Sort();
				if (_map != null)
				{
					((Layout)(((LayoutElement)_map).Layout)).ReadLock(ta);
					RedrawBox(bbox);
				}
				return newSelections.ToArray();
			}
			catch
			{
				baseLayer.RollbackTransaction();
				throw;
			}
			finally
			{
				baseLayer.CommitTransaction();
			}
		}
		/// <summary>
		/// Applies every selected suggestion as one multi-aggregation inside a named transaction,
		/// then rebuilds the list and redraws. _updating stays set throughout, so the aggregation
		/// events it causes don't trigger the full rebuild in ManualAggregationUpdate.
		/// </summary>
		public void AcceptAllSelected()
		{
			_updating = true;
			try
			{
				Layer baseLayer = (Layer)_layer.BaseLayer;
				baseLayer.StartAndGetTransaction("TA_DistrictAcceptSuggestion");
				try
				{
					baseLayer.ReadLock();
					bool doUpdate = false;
					BoundingBox bbox = BoundingBox.CreateEmptyBoundingBox();
					object aggHnd = baseLayer.StartMultiAggregation();
					try
					{
						// Walks backwards. After a member moves, all of its entries, including
						// those to other owners, are removed, SuggestionRemoved is raised for
						// each, and i is lowered for every removal below it. Example: a member at
						// 2, 5 and 7 with i = 5: removing 7 and 5 leaves i at 5, removing 2 makes
						// it 4, so the next step visits the old index 4, now at 3.
						for (int i = _suggestionList.Count - 1; i >= 0; i--)
						{
							if (_suggestionList[i].Selected)
							{
								doUpdate = true;
								int memberIndex = _suggestionList[i].UnsortedMemberIndex;
								ShiftMember(
									memberIndex,
									_suggestionList[i].FromOwner,
									_suggestionList[i].ToOwner,
									aggHnd);
								BoundingBox movedBox = baseLayer.GetGeoObjectBox_Unsorted_Impl(memberIndex);
								bbox.Merge(movedBox);
								for (int j = _suggestionList.Count - 1; j >= 0; j--)
								{
									if (_suggestionList[j].UnsortedMemberIndex == memberIndex)
									{
										_suggestionList.RemoveAt(j);
										if (SuggestionRemoved != null)
										{
											SuggestionRemoved(j);
										}
										if (i > j)
										{
											--i;
										}
									}
								}
							}
						}
					}
					finally
					{
						// Closed even when an exception is thrown, before the recalculation reads
						// the updated column.
						baseLayer.FinishMultiAggregation(aggHnd);
					}
					// When nothing was selected, the finally block still commits the transaction,
					// but nothing is recalculated or redrawn.
					if (!doUpdate)
					{
						return;
					}
					bbox.Merge(Recalculate_Internal(false));
					if (ListChanged != null)
					{
						ListChanged();
					}
					RedrawBox(bbox);
				}
				catch
				{
					baseLayer.RollbackTransaction();
					throw;
				}
				finally
				{
					baseLayer.CommitTransaction();
				}
			}
			finally
			{
				_updating = false;
			}
		}
		/// <summary>
		/// _updating is set by AcceptAllSelected; _handlingBackendEvent is set while an aggregation
		/// event is handled, which makes the redraw helpers skip their redraws.
		/// </summary>
		bool _updating;
		bool _handlingBackendEvent;
		/// <summary>
		/// Reacts to ObjectAggregated on the owner layer, after the change only, and not while
		/// AcceptAllSelected runs. Totals are reloaded and the list is rebuilt from empty, which
		/// drops every selection. ListChanged is queued on the event's transaction instead of being
		/// raised at once.
		/// </summary>
		void ManualAggregationUpdate(
			Transaction ta,
			IEventSource sender,
			EventHub.EventType type,
			bool postEvent,
			params object[] args)
		{
			if (_updating)
			{
				return;
			}
			if (!postEvent)
			{
				return;
			}
			// if we are updating the filters we don't need to react on events
			// first update valObj, then recalc suggestions
			_handlingBackendEvent = true;
			try
			{
				_ownerValue.Clear();
				_ownerTarget.Clear();
				_layer.FillInValues(_ownerValue, _ownerTarget);
				_suggestionList.Clear();
				Recalculate_Internal(false);
				ta.QueueAction((dummy) =>
				{
					if (ListChanged != null)
					{
						ListChanged();
					}
				});
			}
			finally
			{
				_handlingBackendEvent = false;
			}
		}
		/// <summary>
		/// Works like GetOwnerAt but on the base layer in _map's view: pixel to layout through ldc,
		/// layout to geo through the map, then the same even-odd hit test. Returns the member's
		/// sorted index, or -1 for a miss or when there is no map.
		/// </summary>
		public int FindMemberIndexOnMap(LayoutDisplayContext ldc, System.Drawing.Point pixelPosition)
		{
			if (_map == null)
			{
				return -1;
			}
			Layer baseLayer = (Layer)_layer.BaseLayer;
			Transaction ta = baseLayer.StartAndGetTransaction();
			try
			{
				baseLayer.ReadLock(ta);
				// to layout, then unshift via LayoutUnshifter
				System.Drawing.Point ldcClickLoc = ldc.FromClipBoxPixelToLayout(pixelPosition);
				bool offMapClick;
				System.Drawing.Point layerClickLoc = _map.LayoutToGeo(ldcClickLoc, out offMapClick);
				int[] keys = baseLayer.GetOverlappingKeys_Impl(new BoundingBox(layerClickLoc));
				foreach (int k in keys)
				{
					int unsorted = baseLayer.GetUnsortedObjectIndex(k);
					IGeoObject graphic = baseLayer.GetGeoObject_Unsorted_Impl(unsorted);
					System.Drawing.Point[][] parts = graphic.GetCoords();
					bool ins = false;
					foreach (System.Drawing.Point[] pts in parts)
					{
						if (GeometryTools.PointInPolygon(layerClickLoc, pts))
						{
							ins = !ins;
						}
					}
					if (ins)
					{
						return baseLayer.UnsortedIndexToSortedIndex_Impl(unsorted);
					}
				}
				return -1;
			}
			catch
			{
				baseLayer.RollbackTransaction();
				throw;
			}
			finally
			{
				baseLayer.CommitTransaction();
			}
		}
		#endregion

	}
}
