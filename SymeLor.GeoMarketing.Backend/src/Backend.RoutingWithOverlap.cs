/*
 * Seeds and runs isochrone routing from one or more snapped road positions, and cuts stored edge
 * coverage back to a distance limit. For an edge snap, each seeding method turns the snap into
 * priority-queue events at both ends of the snapped edge and at coupling points on it, writes two
 * partial-edge records through WriteEdge, and then hands the queue, the edge-distance tree and the
 * writers to CalcRouting. The overlap variant routes each center separately with its own tree and
 * queue; the other variant seeds every center into one shared queue and tree and routes once.
 * RemovePotential reads WriteEdge records back with ReadEdge and removes the parts lying within a
 * distance limit from interval pairs stored in a value cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Drawing.Text;
using System.CodeDom.Compiler;
using X = System.Xml;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Filters;
using System.Linq.Expressions;
using SymeLor.GeoMarketing.Compatibility;


namespace SymeLor.GeoMarketing.Backend
{
    public partial class Backend : IBackend
    {
        #region geomarketing_routing_priqueue_and_stuff

        /// <summary>
        /// Scans edge records and, for each edge that has a live value-cache entry, removes the
        /// stretch lying between distance 0 and maxRemoveDist from that entry's two stored
        /// percentage intervals. An edge lying wholly inside the limit has its offset replaced by
        /// -1; otherwise the remaining intervals are rewritten in place at the entry's offset.
        /// </summary>
        private void RemovePotential(CachedBTree<MultiRouterEdgeId, long> streetOffset,
                Stream valueCache, Stream streetStream, long streetStreamLength, float maxRemoveDist,
                int columnCount)
        {
            // Records are read from the start, and the loop stops at streetStreamLength rather
            // than at the stream's own length, so only that prefix is scanned.
            streetStream.Position = 0;
            using (BinaryReader brStreet = new BinaryReader(new StreamCloseBlocker(streetStream)))
            using (BinaryReader br = new BinaryReader(new StreamCloseBlocker(valueCache)))
            using (BinaryWriter bw = new BinaryWriter(new StreamCloseBlocker(valueCache)))
            {
                int idxIdx;
                long extObjIndex;
                Point endPos = new Point();
                float startDist = 0, endDist = 0;
                // Filled by ReadEdge for each record and not used otherwise; its length must equal
                // the number of doubles each record was written with, or every following record is
                // misread.
                double[] potentials = new double[columnCount];
                List<PairOf<float>> newIntervals = new List<PairOf<float>>();

                while (streetStream.Position < streetStreamLength)
                {
                    ReadEdge(brStreet, out idxIdx, out extObjIndex, out endPos, out startDist, out endDist, potentials);
                    // Skips edges with a negative routing index, edges starting at or beyond the
                    // limit and edges ending at or before zero, since no part of them lies inside
                    // 0..maxRemoveDist; this also keeps both denominators below positive.
                    if (idxIdx < 0 || startDist >= maxRemoveDist || endDist <= 0)
                        continue;
                    var edgeId = new MultiRouterEdgeId(idxIdx, extObjIndex);
                    bool exactMatch;
                    // Only an exact key match with a non-negative offset points at a value-cache
                    // entry; -1 is the marker this method itself writes for an edge with nothing
                    // left.
                    long oldOffset = streetOffset.Search(edgeId, out exactMatch);
                    if (!exactMatch || oldOffset < 0)
                        continue;

                    // min and max are the percentages of the edge, measured from the record's
                    // start, that fall inside 0..maxRemoveDist. Example: startDist -2, endDist 8
                    // and limit 5 give min 2/10*100 = 20 and max 7/10*100 = 70.
                    float min = 0;
                    float max = 100;
                    if (0 > startDist)
                        min = (0 - startDist) / (endDist - startDist) * 100;
                    if (maxRemoveDist < endDist)
                        max = (maxRemoveDist - startDist) / (endDist - startDist) * 100;
                    // When the whole edge lies inside the limit, the entry is dropped by setting
                    // its offset to -1 instead of rewriting intervals; a zero-width cut (min equal
                    // to max) leaves the entry untouched.
                    if (min == 0 && max == 100)
                        streetOffset.Replace(edgeId, -1);
                    else if (min != max)
                    {
                        // The value-cache entry holds a point as two ints, then two float
                        // intervals; an unused slot written as -1,-1 fails the min<max test below
                        // and is ignored.
                        br.BaseStream.Position = oldOffset;
                        Point P = new Point(br.ReadInt32(), br.ReadInt32());
                        // The stored intervals are measured from the entry's own point, so when
                        // the record's end point differs the cut is mirrored. Example: 20..70
                        // becomes 30..80.
                        if (!P.Equals(endPos))
                        {
                            float tmp = min;
                            min = 100 - max;
                            max = 100 - tmp;
                        }
                        float origMin1 = br.ReadSingle();
                        float origMax1 = br.ReadSingle();
                        float origMin2 = br.ReadSingle();
                        float origMax2 = br.ReadSingle();

                        newIntervals.Clear();

                        // A valid stored interval is kept whole if it does not overlap the cut;
                        // otherwise only its parts left of min and right of max survive, so one
                        // interval yields zero, one or two pieces.
                        if (origMin1 < origMax1)
                        {
                            if (origMax1 <= min || origMin1 >= max)
                                newIntervals.Add(new PairOf<float>(origMin1, origMax1));
                            else
                            {
                                if (origMin1 < min)
                                    newIntervals.Add(new PairOf<float>(origMin1, min));
                                if (origMax1 > max)
                                    newIntervals.Add(new PairOf<float>(max, origMax1));
                            }

                        }
                        // The same subtraction for the second stored interval, adding to the same
                        // list.
                        if (origMin2 < origMax2)
                        {
                            if (origMax2 <= min || origMin2 >= max)
                                newIntervals.Add(new PairOf<float>(origMin2, origMax2));
                            else
                            {
                                if (origMin2 < min)
                                    newIntervals.Add(new PairOf<float>(origMin2, min));
                                if (origMax2 > max)
                                    newIntervals.Add(new PairOf<float>(max, origMax2));
                            }
                        }
                        // Sorting by start puts the pieces in edge order; only the first two fit
                        // the entry's two slots, so any further pieces are not written.
                        newIntervals.Sort(CompareIntervals);
                        // If the cut swallowed every stored interval, the entry is dropped the
                        // same way as a fully covered edge.
                        if (newIntervals.Count == 0)
                            streetOffset.Replace(edgeId, -1);
                        else
                        {
                            // Skips the point's two ints so that only the interval slots are
                            // overwritten and the point stays as it was.
                            bw.BaseStream.Position = oldOffset + 2 * 4;
                            bw.Write(newIntervals[0][0]);
                            bw.Write(newIntervals[0][1]);
                            if (newIntervals.Count > 1)
                            {
                                bw.Write(newIntervals[1][0]);
                                bw.Write(newIntervals[1][1]);
                            }
                            else
                            {
                                // -1,-1 marks the second slot as empty, matching the layout read
                                // above.
                                bw.Write(-1F);
                                bw.Write(-1F);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Orders intervals by their start along the edge, then by their end.
        /// </summary>
        private static int CompareIntervals(PairOf<float> a, PairOf<float> b)
        {
            int result = a[0].CompareTo(b[0]);
            return result != 0 ? result : a[1].CompareTo(b[1]);
        }

        /// <summary>
        /// Writes one edge record: int routing index, long object index, the point as two ints,
        /// start and end distance as floats, then one double per potential, 28 bytes plus 8 per
        /// potential. With potentials null nothing follows the distances, so reader and writer must
        /// agree on whether a record carries potentials and how many.
        /// </summary>
        private static void WriteEdge(BinaryWriter bw, int idxIdx, long extObjIndex, Point endPos, float startDist,
                float endDist, double[] potentials)
        {
            bw.Write(idxIdx);
            bw.Write(extObjIndex);
            bw.Write(endPos.X);
            bw.Write(endPos.Y);
            bw.Write(startDist);
            bw.Write(endDist);
            if (potentials != null)
            {
                for (int j = 0; j < potentials.Length; j++)
                    bw.Write(potentials[j]);
            }
        }

        /// <summary>
        /// Reads a record in the exact field order of WriteEdge; potentials is filled in place
        /// rather than allocated, and its length decides how many doubles are consumed.
        /// </summary>
        private static void ReadEdge(BinaryReader br, out int idxIdx, out long extObjIndex, out Point endPos,
                out float startDist, out float endDist, double[] potentials)
        {
            idxIdx = br.ReadInt32();
            extObjIndex = br.ReadInt64();
            endPos = new Point(br.ReadInt32(), br.ReadInt32());
            startDist = br.ReadSingle();
            endDist = br.ReadSingle();
            if (potentials != null)
            {
                for (int j = 0; j < potentials.Length; j++)
                    potentials[j] = br.ReadDouble();
            }
        }

        /// <summary>
        /// Routes each road snap as its own search: every center gets a fresh edge-distance tree
        /// and priority queue, so edges reached by one center do not affect another's search and
        /// results may overlap. Centers run in index order, each through one CalcRouting call
        /// writing into that center's result stream.
        /// </summary>
        internal void CalcRouting_WithOverlap_Impl(IRoutingIndex[] routingIndices,
                RoutingIndex.RoadSnap?[] roadSnaps, IsochronCalcMode calcMode, IsochronDirection direction,
                IsochronBounds bounds, SpeedProfile profile, TempCacheStream[] resultStreams,
                BoundingBox[] maximumBBox, Transaction ta, Progress outerProgress,
                RouteCouplingIndex[] couplingIndices, float[,] distanceBounds, double[,,] zonePotentials,
                Dictionary<long, float>[] distanceFactors)
        {
            // Per-center arrays indexed like roadSnaps; a null snap leaves its entries null.
            double[][] globalInitialPotentials = new double[roadSnaps.Length][];
            double[][] globalTotalPotentials = new double[roadSnaps.Length][];
            double[] subtractFactors = null;
            List<RouteCouplingIndex.PointPotential> pointPotentials = new List<RouteCouplingIndex.PointPotential>();
            Dictionary<long, Column[]> columnHelper = new Dictionary<long, Column[]>();
            // Allocated once with one value per bound dimension and reused for every center.
            subtractFactors = new double[bounds.DimensionCount];
            BinaryWriter[] bwStreets = new BinaryWriter[roadSnaps.Length];
            // The child progress has 100 units per center; totalProgress below gives center i the
            // range starting at 100*i.
            Progress progress = outerProgress.CreateChild("Progress_CalcRoutes", 0, roadSnaps.Length * 100);
            progress.IsLast = false;
            EventProgressParam eventProgress = CreateProgress(progress);
            eventProgress.FireStart();
            try
            {
              
              // Each pass disposes its own tree and writer at the end, before the next center
              // starts.
              for (int i = 0; i < roadSnaps.Length; i++)
              {
                  using (CachedBTree<MultiRouterEdgeId, float> streetOffset =
                          new CachedBTree<MultiRouterEdgeId, float>(CacheManager, false))
                  {
                      // The writer is stored in bwStreets as well as held by the using block,
                      // because CalcRouting receives the whole array.
                      bwStreets[i] = new BinaryWriter(new StreamCloseBlocker(resultStreams[i]));
                      using (BinaryWriter bw = bwStreets[i])
                      {
                          PriorityQueue<float, RoutingEvent> currentStreets = new PriorityQueue<float, RoutingEvent>(true);
                          int totalProgress = 100 * i;
                          // A null snap skips seeding and still reaches CalcRouting with an empty
                          // queue.
                          if (roadSnaps[i].HasValue)
                          {
                              if (roadSnaps[i].Value.PercentAlongEdge == 0)
                              {
                                  // snapped exactly ON a vertex
                                  var rev = new RoutingEvent();
                                  // A vertex snap seeds one event at the start vertex with
                                  // distance 0, no edge (both id parts -1) and zero potentials; no
                                  // edge record is written and nothing is put into streetOffset.
                                  rev.Type = RoutingEventType.GraphVertex;
                                  rev.CenterIndex = i;
                                  rev.EndVertex = roadSnaps[i].Value.Edge.StartPoint;
                                  rev.EdgeId.RouterIndex = -1;
                                  rev.EdgeId.ExtendedObjectIndex = -1;
                                  rev.EdgeStartDistance = 0;
                                  rev.EdgeEndDistance = 0;
                                  rev.TotalEdgePotential = new double[bounds.DimensionCount];
                                  currentStreets.Enqueue(0, rev);
                                  globalInitialPotentials[i] = new double[bounds.DimensionCount];
                                  globalTotalPotentials[i] = new double[bounds.DimensionCount];
                              }
                              else
                              {
                                  // dont forget the potential along the snapped edge itself
                                  float totalDist = calcMode == IsochronCalcMode.Minutes
                                      ? roadSnaps[i].Value.Edge.Minutes(profile)
                                      : roadSnaps[i].Value.Edge.Kilometers;
                                  // The snapped edge's length, in minutes or kilometers by
                                  // calcMode, is scaled by this center's factor for the edge's
                                  // object before it is split.
                                  totalDist *= EdgeFactor(distanceFactors, i, roadSnaps[i].Value.Edge.ExtendedObjectIndex);
                                  // Example: PercentAlongEdge 30 and a scaled length of 10 give
                                  // edgeToStart 3 and edgeToEnd 7.
                                  float edgeToStart = 0.01f * roadSnaps[i].Value.PercentAlongEdge * totalDist;
                                  float edgeToEnd = totalDist - edgeToStart;
                                  if (couplingIndices != null)
                                  {
                                      int idx = roadSnaps[i].Value.RoutingIndexId;
                                      // Receives subtractFactors as its last argument; whatever
                                      // the array holds afterwards is cloned just below.
                                      RouteCouplingIndex.GetDistributedPotentialValues(couplingIndices, routingIndices[idx],
                                              roadSnaps[i].Value.Edge.ExtendedObjectIndex, bounds.ColumnNames, columnHelper,
                                              subtractFactors);
                                      // spread out across edge
                                  }
                                  // Cloned so that later use of the shared buffer does not change
                                  // this center's initial potentials; the running totals start at
                                  // zero.
                                  globalInitialPotentials[i] = (double[])subtractFactors.Clone();
                                  globalTotalPotentials[i] = new double[subtractFactors.Length];
                                  // The snapped edge is written twice, once for each direction.
                                  // The negative startDist marks the part that lies behind the
                                  // snap point. With the numbers above, the records cover -3..7
                                  // towards EndPoint and -7..3 towards StartPoint.
                                  WriteEdge(bwStreets[i], roadSnaps[i].Value.RoutingIndexId,
                                          roadSnaps[i].Value.Edge.ExtendedObjectIndex,
                                          roadSnaps[i].Value.Edge.StartPoint.GeoPosition, -edgeToEnd, edgeToStart,
                                          subtractFactors);
                                  WriteEdge(bwStreets[i], roadSnaps[i].Value.RoutingIndexId,
                                          roadSnaps[i].Value.Edge.ExtendedObjectIndex,
                                          roadSnaps[i].Value.Edge.EndPoint.GeoPosition, -edgeToStart, edgeToEnd,
                                          subtractFactors);
                                  {
                                      // Two seed events leave the snap point: one towards
                                      // StartPoint with priority edgeToStart and one towards
                                      // EndPoint with priority edgeToEnd, 3 and 7 in the example,
                                      // each given its own clone of the potentials.
                                      RoutingEvent rev2 = new RoutingEvent();
                                      rev2.Type = RoutingEventType.GraphVertex;
                                      rev2.CenterIndex = i;
                                      rev2.EndVertex = roadSnaps[i].Value.Edge.StartPoint;
                                      rev2.EdgeStartDistance = -edgeToEnd;
                                      rev2.EdgeEndDistance = edgeToStart;
                                      rev2.TotalEdgePotential = (double[])subtractFactors.Clone();
                                      rev2.EdgeId = new MultiRouterEdgeId(roadSnaps[i].Value.RoutingIndexId,
                                              roadSnaps[i].Value.Edge.ExtendedObjectIndex);
                                      currentStreets.Enqueue(edgeToStart, rev2);
                                      rev2.EndVertex = roadSnaps[i].Value.Edge.EndPoint;
                                      rev2.EdgeStartDistance = -edgeToStart;
                                      rev2.EdgeEndDistance = edgeToEnd;
                                          rev2.TotalEdgePotential = (double[]) subtractFactors.Clone();
                                      currentStreets.Enqueue(edgeToEnd, rev2);
                                  }
                                  if (couplingIndices != null)
                                  {
                                      int idx = roadSnaps[i].Value.RoutingIndexId;
                                      // pointPotentials is passed here and enumerated below; the
                                      // same list instance serves every center.
                                      RouteCouplingIndex.GetPointPotentialValues(
                                              couplingIndices, routingIndices[idx], roadSnaps[i].Value.Edge.ExtendedObjectIndex,
                                              bounds.ColumnNames, columnHelper, pointPotentials);
                                  }
                                  foreach (RouteCouplingIndex.PointPotential pointPotential in pointPotentials)
                                  {
                                      RoutingEvent rev3 = new RoutingEvent();
                                      // Each point potential becomes a PotentialVertex event
                                      // queued at its distance from the snap point, carrying its
                                      // coupling index and object index.
                                      rev3.Type = RoutingEventType.PotentialVertex;
                                      rev3.CenterIndex = i;
                                      rev3.TotalEdgePotential = pointPotential.Potentials;
                                      rev3.EdgeId = new MultiRouterEdgeId(roadSnaps[i].Value.RoutingIndexId,
                                              roadSnaps[i].Value.Edge.ExtendedObjectIndex);
                                      rev3.RciIndex = pointPotential.RciIndex;
                                      rev3.ExtendedObjectIndex = pointPotential.ExtendedObjectIndex;
                                      float distFromSnap = 0;
                                      // Fractions at or below the snap percentage are scaled into
                                      // edgeToStart, the rest into edgeToEnd. With snap 30,
                                      // edgeToStart 3 and edgeToEnd 7: fraction 15 gives
                                      // 3*(1-15/30) = 1.5, fraction 65 gives 7*(35/70) = 3.5, and
                                      // fraction 30 gives 0.
                                      if (pointPotential.EdgeFraction <= roadSnaps[i].Value.PercentAlongEdge)
                                          //its between end and snap point
                                          distFromSnap = edgeToStart * (1 - (pointPotential.EdgeFraction /
                                                  roadSnaps[i].Value.PercentAlongEdge));
                                      else // [1-(x/100)]*( (y-x)/( 100-x ) )
                                          // its between snap and start
                                          distFromSnap = edgeToEnd * ((pointPotential.EdgeFraction -
                                                  roadSnaps[i].Value.PercentAlongEdge) /
                                                  (100 - roadSnaps[i].Value.PercentAlongEdge));
                                      currentStreets.Enqueue(distFromSnap, rev3);
                                  }

                                  // The snapped edge is entered with the shorter of its two
                                  // distances, 3 in the example.
                                  streetOffset.Insert(
                                          new MultiRouterEdgeId(roadSnaps[i].Value.RoutingIndexId, roadSnaps[i].Value.Edge.ExtendedObjectIndex),
                                          Math.Min(edgeToStart, edgeToEnd));
                              }

                          }
                          // Runs the search for this center only, with its own queue and tree and
                          // this center's progress offset.
                          CalcRouting(routingIndices, calcMode, direction, bounds, profile, maximumBBox, ta, couplingIndices,
                                  distanceBounds, zonePotentials, globalInitialPotentials, globalTotalPotentials, columnHelper,
                                  streetOffset, bwStreets, eventProgress, currentStreets, totalProgress, distanceFactors);
                      }
                  }
              }
          }
              catch
              {
                  // On failure the child progress is marked last before the exception is rethrown
                  // unchanged; the finally block resets the event progress whether or not an
                  // exception occurred.
                  progress.IsLast = true;
                  throw;
              }
            finally
            {
                eventProgress.FireReset();
            }
        }

        /// <summary>
        /// Routes all road snaps in one search: every center is seeded into a single shared
        /// priority queue and edge-distance tree, and CalcRouting runs once, so centers share the
        /// edges they reach and events are told apart by CenterIndex. Seeding of each center
        /// follows the same steps as in the overlap variant.
        /// </summary>
        internal void CalcRouting_WithoutOverlap_Impl(IRoutingIndex[] routingIndices,
                RoutingIndex.RoadSnap?[] roadSnaps, IsochronCalcMode calcMode, IsochronDirection direction,
                IsochronBounds bounds, SpeedProfile profile, TempCacheStream[] resultStreams,
                BoundingBox[] maximumBBox, Transaction ta, Progress outerProgress,
                RouteCouplingIndex[] couplingIndices, float[,] distanceBounds, double[,,] zonePotentials,
                Dictionary<long, float>[] distanceFactors)
        {
            double[][] globalInitialPotentials = new double[roadSnaps.Length][];
            double[][] globalTotalPotentials = new double[roadSnaps.Length][];
            double[] subtractFactors = null;
            List<RouteCouplingIndex.PointPotential> pointPotentials = new List<RouteCouplingIndex.PointPotential>();
            Dictionary<long, Column[]> columnHelper = new Dictionary<long, Column[]>();
            subtractFactors = new double[bounds.DimensionCount];
            BinaryWriter[] bwStreets = new BinaryWriter[roadSnaps.Length];
            // One queue for all centers, created before the loop so that every seed lands in it.
            PriorityQueue<float, RoutingEvent> currentStreets = new PriorityQueue<float, RoutingEvent>(true);
            // Only 100 progress units, since there is one routing run, started at offset 0.
            Progress progress = outerProgress.CreateChild("Progress_CalcRoutes", 0, 100);
            progress.IsLast = false;
            EventProgressParam eventProgress = CreateProgress(progress);
            eventProgress.FireStart();
            try
            {
              using (CachedBTree<MultiRouterEdgeId, float> streetOffset =
                        new CachedBTree<MultiRouterEdgeId, float>(CacheManager, false))
              {
                  for (int i = 0; i < roadSnaps.Length; i++)
                  {
                      // Writers stay open across the whole run and are closed in the finally
                      // block.
                      bwStreets[i] = new BinaryWriter(new StreamCloseBlocker(resultStreams[i]));
                      if (roadSnaps[i].HasValue)
                      {
                          if (roadSnaps[i].Value.PercentAlongEdge == 0)
                          {
                              // snapped exactly ON a vertex
                              var rev = new RoutingEvent();
                              rev.Type = RoutingEventType.GraphVertex;
                              rev.CenterIndex = i;
                              rev.EndVertex = roadSnaps[i].Value.Edge.StartPoint;
                              rev.EdgeId.RouterIndex = -1;
                              rev.EdgeId.ExtendedObjectIndex = -1;
                              rev.EdgeStartDistance = 0;
                              rev.EdgeEndDistance = 0;
                              rev.TotalEdgePotential = new double[bounds.DimensionCount];
                              currentStreets.Enqueue(0, rev);
                              globalInitialPotentials[i] = new double[bounds.DimensionCount];
                              globalTotalPotentials[i] = new double[bounds.DimensionCount];
                          }
                          else
                          {
                              float totalDist = calcMode == IsochronCalcMode.Minutes
                                  ? roadSnaps[i].Value.Edge.Minutes(profile)
                                  : roadSnaps[i].Value.Edge.Kilometers;
                              totalDist *= EdgeFactor(distanceFactors, i, roadSnaps[i].Value.Edge.ExtendedObjectIndex);
                              // dont forget the potential along the snapped edge itself
                              float edgeToStart = 0.01f * roadSnaps[i].Value.PercentAlongEdge * totalDist;
                              float edgeToEnd = totalDist - edgeToStart;
                              if (couplingIndices != null)
                              {
                                  int idx = roadSnaps[i].Value.RoutingIndexId;
                                  RouteCouplingIndex.GetDistributedPotentialValues(couplingIndices, routingIndices[idx],
                                          roadSnaps[i].Value.Edge.ExtendedObjectIndex, bounds.ColumnNames, columnHelper,
                                          subtractFactors);
                                  // spread out across edge
                              }
                              // Each center still gets its own clone of the shared buffer.
                              globalInitialPotentials[i] = (double[])subtractFactors.Clone();
                              globalTotalPotentials[i] = new double[subtractFactors.Length];

                              WriteEdge(bwStreets[i], roadSnaps[i].Value.RoutingIndexId,
                                      roadSnaps[i].Value.Edge.ExtendedObjectIndex,
                                      roadSnaps[i].Value.Edge.StartPoint.GeoPosition, -edgeToEnd, edgeToStart,
                                      subtractFactors);
                              WriteEdge(bwStreets[i], roadSnaps[i].Value.RoutingIndexId,
                                      roadSnaps[i].Value.Edge.ExtendedObjectIndex,
                                      roadSnaps[i].Value.Edge.EndPoint.GeoPosition, -edgeToStart, edgeToEnd,
                                      subtractFactors);
                              {
                                  RoutingEvent rev2 = new RoutingEvent();
                                  rev2.Type = RoutingEventType.GraphVertex;
                                  rev2.CenterIndex = i;
                                  rev2.EndVertex = roadSnaps[i].Value.Edge.StartPoint;
                                  rev2.EdgeStartDistance = -edgeToEnd;
                                  rev2.EdgeEndDistance = edgeToStart;
                                  rev2.TotalEdgePotential = (double[])subtractFactors.Clone();
                                  rev2.EdgeId = new MultiRouterEdgeId(roadSnaps[i].Value.RoutingIndexId,
                                          roadSnaps[i].Value.Edge.ExtendedObjectIndex);
                                  currentStreets.Enqueue(edgeToStart, rev2);
                                  rev2.EndVertex = roadSnaps[i].Value.Edge.EndPoint;
                                  rev2.EdgeStartDistance = -edgeToStart;
                                  rev2.EdgeEndDistance = edgeToEnd;
                                      rev2.TotalEdgePotential = (double[]) subtractFactors.Clone();
                                  currentStreets.Enqueue(edgeToEnd, rev2);
                              }
                              if (couplingIndices != null)
                              {
                                  int idx = roadSnaps[i].Value.RoutingIndexId;
                                  RouteCouplingIndex.GetPointPotentialValues(
                                          couplingIndices, routingIndices[idx], roadSnaps[i].Value.Edge.ExtendedObjectIndex,
                                          bounds.ColumnNames, columnHelper, pointPotentials);
                              }
                              foreach (RouteCouplingIndex.PointPotential pointPotential in pointPotentials)
                              {
                                  RoutingEvent rev3 = new RoutingEvent();
                                  rev3.Type = RoutingEventType.PotentialVertex;
                                  rev3.CenterIndex = i;
                                  rev3.TotalEdgePotential = pointPotential.Potentials;
                                  rev3.EdgeId = new MultiRouterEdgeId(roadSnaps[i].Value.RoutingIndexId,
                                          roadSnaps[i].Value.Edge.ExtendedObjectIndex);
                                  rev3.RciIndex = pointPotential.RciIndex;
                                  rev3.ExtendedObjectIndex = pointPotential.ExtendedObjectIndex;
                                  float distFromSnap = 0;
                                  if (pointPotential.EdgeFraction <= roadSnaps[i].Value.PercentAlongEdge)
                                      //its between end and snap point
                                      distFromSnap =
                                              edgeToStart *
                                              (1 - (pointPotential.EdgeFraction /
                                                      roadSnaps[i].Value.PercentAlongEdge));
                                  else // [1-(x/100)]*( (y-x)/( 100-x ) )
                                      // its between snap and start
                                      distFromSnap =
                                              edgeToEnd *
                                              ((pointPotential.EdgeFraction -
                                                      roadSnaps[i].Value.PercentAlongEdge) /
                                                      (100 - roadSnaps[i].Value.PercentAlongEdge));
                                  currentStreets.Enqueue(distFromSnap, rev3);
                              }

                              // Entries from all centers accumulate in the one tree that the
                              // single CalcRouting call receives.
                              streetOffset.Insert(
                                      new MultiRouterEdgeId(roadSnaps[i].Value.RoutingIndexId, roadSnaps[i].Value.Edge.ExtendedObjectIndex),
                                      Math.Min(edgeToStart, edgeToEnd));
                          }
                      }
                  }
                  // Called once, after every center has been seeded.
                  CalcRouting(routingIndices, calcMode, direction, bounds, profile, maximumBBox, ta, couplingIndices, distanceBounds,
                          zonePotentials, globalInitialPotentials, globalTotalPotentials, columnHelper,
                          streetOffset, bwStreets, eventProgress, currentStreets, 0, distanceFactors);
              }
              }
              catch
              {
                  // Marks the progress last and rethrows the exception unchanged.
                  progress.IsLast = true;
                  throw;
              }
              finally
              {
                  eventProgress.FireReset();
                  // Closes every writer that was created, also after an exception; entries stay
                  // null when the loop stopped early.
                  foreach (BinaryWriter bwStreet in bwStreets)
                      if (bwStreet != null)
                          bwStreet.Close();
              }
        }
  
             
        #endregion
    }

}
