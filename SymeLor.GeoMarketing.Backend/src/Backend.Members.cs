using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Backend
    {
        /// <summary>
        /// Off-road speed (km/h) with which an area spreads from the reached roads, as in the
        /// isochrones of a line layer.
        /// </summary>
        private const float IsochronCrawlSpeed = 5;

        /// <summary>
        /// Computes the drive-time or distance zones around the centers as areas. The roads are
        /// routed from every center (NearestCenter: all centers at once, a road belongs to the
        /// center that reaches it first); the reached roads of each center are rasterized zone by
        /// zone into a grid and spread off-road (LineGrid), and the outline of every zone becomes
        /// an area. With AsOverlap the parts where zones of several centers overlap become areas
        /// of their own that list all those zones; with AsObjects and NearestCenter every zone
        /// stays one area (NearestCenter: the other centers' roads steer each grid's fill, so the
        /// zones only touch).
        /// </summary>
        public List<IsochronAreaDescription> CreateIsochronAreas(IRoutingIndex[] routingIndices, Point[] geoCenters,
            string[] centerNames, IsochronCalcMode calcMode, IsochronDirection direction, IsochronOverlapMode overlap,
            SpeedProfile speedProfile, bool makeCompact, int smoothingFactor, RouteCouplingIndex[] couplingIndices,
            IsochronBounds bounds, Dictionary<long, float>[] distanceFactors)
        {
            int centerCount = geoCenters.Length;
            List<IsochronAreaDescription> areas = new List<IsochronAreaDescription>();
            Progress progress = new Progress("Progress_CalcIsochrones", 0, centerCount + 2, 1);
            EventProgressParam epp = CreateProgress(progress);
            epp.FireStart();

            TempCacheStream[] resultStreams = new TempCacheStream[centerCount];
            int gridKey = -1;
            try
            {
                RoutingIndex.RoadSnap?[] roadSnaps = new RoutingIndex.RoadSnap?[centerCount];
                BoundingBox[] maximumBBox = new BoundingBox[centerCount];
                for (int i = 0; i < centerCount; i++)
                {
                    roadSnaps[i] = RoutingIndex.SnapOnRoad(routingIndices, geoCenters[i], 0.02f, 10f);
                    maximumBBox[i] = new BoundingBox(geoCenters[i]);
                    // the snapped road is written to the center's result as well, so its grid must hold it
                    if (roadSnaps[i].HasValue)
                    {
                        maximumBBox[i].Add(roadSnaps[i].Value.Edge.StartPoint.GeoPosition);
                        maximumBBox[i].Add(roadSnaps[i].Value.Edge.EndPoint.GeoPosition);
                    }
                    resultStreams[i] = new TempCacheStream(CacheManager);
                }
                float[,] distanceBounds = new float[centerCount, bounds.ZoneCount];
                double[,,] zonePotentials = new double[centerCount, bounds.ZoneCount, bounds.DimensionCount];

                if (overlap == IsochronOverlapMode.NearestCenter)
                    CalcRouting_WithoutOverlap_Impl(routingIndices, roadSnaps, calcMode, direction, bounds, speedProfile, resultStreams,
                        maximumBBox, CurrentTransaction, progress, couplingIndices, distanceBounds, zonePotentials, distanceFactors);
                else
                    CalcRouting_WithOverlap_Impl(routingIndices, roadSnaps, calcMode, direction, bounds, speedProfile, resultStreams,
                        maximumBBox, CurrentTransaction, progress, couplingIndices, distanceBounds, zonePotentials, distanceFactors);
                epp.FireStep(1);

                // All grids share one tile size, so that their tiles line up where they overlap.
                int maxSide = 0;
                for (int i = 0; i < centerCount; i++)
                    maxSide = Math.Max(maxSide, Math.Max(maximumBBox[i].Width, maximumBBox[i].Height));
                double spacing = maxSide / 1000.0;
                Map.RoundSpacing(ref spacing, GridLabelStyle.DecimalDegree);
                int tileSize = Math.Max(1, (int)Math.Round(spacing));

                gridKey = CacheManager.CreateTempProject();
                CacheManager.SetLogName(gridKey, "Temp grid data");
                long gridData = 0;
                LineGrid[] grids = new LineGrid[centerCount];
                Dictionary<long, Layer> edgeLayers = new Dictionary<long, Layer>();
                double[] potentials = new double[bounds.DimensionCount];
                // NearestCenter: where the fronts of two centers meet on a road, each one's part
                // of it ends at the meeting point.
                Dictionary<MultiRouterEdgeId, List<ZoneEdgeRecord>> roadRecords = overlap == IsochronOverlapMode.NearestCenter
                    ? ReadZoneEdgeRecords(resultStreams, potentials) : null;
                float maxDiag = 0;
                for (int i = 0; i < centerCount; i++)
                {
                    float maxDist = 0;
                    for (int z = 0; z < bounds.ZoneCount; z++)
                        if (!float.IsInfinity(distanceBounds[i, z]))
                            maxDist = Math.Max(maxDist, distanceBounds[i, z]);
                    if (maxDist <= 0 || i >= ushort.MaxValue - 1)
                    {
                        epp.FireStep(i + 2);
                        continue;
                    }

                    LineGrid grid = new LineGrid(maximumBBox[i], tileSize, IsochronCrawlSpeed, maxDist, gridKey, ref gridData);
                    // NearestCenter: the roads the other centers reach go into this grid as seat records
                    // (owner 65534): they steer the fill, so off the roads a tile goes to the nearest road
                    // and the zones of two centers meet without overlapping.
                    for (int j = 0; j < centerCount; j++)
                    {
                        if (j != i && (overlap != IsochronOverlapMode.NearestCenter || !grid.BoundingBox.Overlaps(maximumBBox[j])))
                            continue;
                        ushort owner = j == i ? (ushort)i : (ushort)65534;
                        resultStreams[j].Position = 0;
                        BinaryReader br = new BinaryReader(resultStreams[j]);
                        while (resultStreams[j].Position < resultStreams[j].Length)
                        {
                            int idxIdx;
                            long extObjIndex;
                            Point endPos;
                            float startDist, endDist;
                            ReadEdge(br, out idxIdx, out extObjIndex, out endPos, out startDist, out endDist, potentials);
                            // Point potentials (negative router index) have no geometry.
                            if (idxIdx < 0)
                                continue;
                            List<Point> line = new List<Point>(GetRouteSegment(idxIdx, extObjIndex, 0, 100, endPos, routingIndices, edgeLayers));
                            if (line.Count < 2)
                                continue;
                            Point[] segment = line.ToArray();
                            float meeting = MeetingDistance(roadRecords, j, new MultiRouterEdgeId(idxIdx, extObjIndex), endPos, startDist);
                            for (int z = 0; z < bounds.ZoneCount; z++)
                            {
                                float zoneStart = z == 0 ? 0 : distanceBounds[j, z - 1];
                                float zoneEnd = distanceBounds[j, z];
                                if (float.IsInfinity(zoneEnd) || zoneEnd <= zoneStart)
                                    continue;
                                grid.AddSegment(segment, owner, (ushort)z, startDist, endDist, zoneStart, Math.Min(zoneEnd, meeting));
                            }
                        }
                    }
                    grid.FloodFill(this, progress, makeCompact, geoCenters[i], centerNames[i], smoothingFactor);
                    grids[i] = grid;
                    maxDiag = Math.Max(maxDiag, grid.DiagonalDistance);
                    epp.FireStep(i + 2);
                }

                List<Point[][]> outlines = new List<Point[][]>();
                for (int i = 0; i < centerCount; i++)
                {
                    if (grids[i] == null)
                        continue;
                    List<LineGrid> overlapGrids = new List<LineGrid>();
                    if (overlap == IsochronOverlapMode.AsOverlap)
                        for (int j = 0; j < centerCount; j++)
                            if (j != i && grids[j] != null && grids[i].Overlaps(grids[j]))
                                overlapGrids.Add(grids[j]);
                    for (int z = 0; z < bounds.ZoneCount; z++)
                    {
                        foreach (KeyValuePair<Point[][], List<PairOf<int>>> outline in grids[i].GetOutlines((ushort)i, (ushort)z, overlapGrids))
                        {
                            if (outline.Key.Length == 0)
                                continue;
                            IsochronAreaDescription area = new IsochronAreaDescription();
                            area.OverlappingZones = outline.Value;
                            area.MinimumDistanceBound = float.PositiveInfinity;
                            foreach (PairOf<int> pair in outline.Value)
                                area.MinimumDistanceBound = Math.Min(area.MinimumDistanceBound, distanceBounds[pair[0], pair[1]]);
                            // The potentials are those of the zone the area is drawn for.
                            area.Potentials = new double[bounds.DimensionCount];
                            for (int d = 0; d < bounds.DimensionCount; d++)
                                area.Potentials[d] = zonePotentials[i, z, d];
                            areas.Add(area);
                            outlines.Add(outline.Key);
                        }
                    }
                }

                // The stepped grid outlines are smoothed like the isochrones of a line layer.
                if (outlines.Count > 0)
                    GeneralizeAll(outlines, maxDiag, 20 * maxDiag, progress);
                for (int a = 0; a < areas.Count; a++)
                {
                    IsochronAreaDescription area = areas[a];
                    UnboundGeoObject geo = new UnboundGeoObject(outlines[a], new Point());
                    geo.CalcCentroid(LayerType.Polygon);
                    area.GeoData = geo;
                    areas[a] = area;
                }
            }
            finally
            {
                foreach (TempCacheStream stream in resultStreams)
                    if (stream != null)
                        stream.Dispose();
                if (gridKey >= 0)
                    CacheManager.CloseProject(gridKey);
                epp.FireReset();
            }
            return areas;
        }

        /// <summary>One road record of a center's routing result.</summary>
        private struct ZoneEdgeRecord
        {
            public int Center;
            public Point EndPos;
            public float StartDist, EndDist;
        }

        /// <summary>The road records of all centers' results, by road.</summary>
        private static Dictionary<MultiRouterEdgeId, List<ZoneEdgeRecord>> ReadZoneEdgeRecords(TempCacheStream[] resultStreams, double[] potentials)
        {
            Dictionary<MultiRouterEdgeId, List<ZoneEdgeRecord>> records = new Dictionary<MultiRouterEdgeId, List<ZoneEdgeRecord>>();
            for (int i = 0; i < resultStreams.Length; i++)
            {
                resultStreams[i].Position = 0;
                BinaryReader br = new BinaryReader(resultStreams[i]);
                while (resultStreams[i].Position < resultStreams[i].Length)
                {
                    ZoneEdgeRecord record = new ZoneEdgeRecord { Center = i };
                    int idxIdx;
                    long extObjIndex;
                    ReadEdge(br, out idxIdx, out extObjIndex, out record.EndPos, out record.StartDist, out record.EndDist, potentials);
                    if (idxIdx < 0)
                        continue;
                    MultiRouterEdgeId id = new MultiRouterEdgeId(idxIdx, extObjIndex);
                    List<ZoneEdgeRecord> list;
                    if (!records.TryGetValue(id, out list))
                        records[id] = list = new List<ZoneEdgeRecord>();
                    list.Add(record);
                }
            }
            return records;
        }

        /// <summary>
        /// The distance at which a center's record of a road meets the nearest front of another
        /// center coming the other way along it: halfway between this record's start and the other
        /// record's end (as CalcRouting splits a road where two fronts meet); infinity when none.
        /// </summary>
        private static float MeetingDistance(Dictionary<MultiRouterEdgeId, List<ZoneEdgeRecord>> records, int center, MultiRouterEdgeId road, Point endPos, float startDist)
        {
            float meeting = float.PositiveInfinity;
            List<ZoneEdgeRecord> list;
            if (records != null && records.TryGetValue(road, out list))
                foreach (ZoneEdgeRecord other in list)
                    if (other.Center != center && other.EndPos != endPos)
                        meeting = Math.Min(meeting, (startDist + other.EndDist) / 2);
            return meeting;
        }
    }
}
