/*
 * Builds and queries a tiled index of routing start points kept in two project blocks. BuildFrom
 * writes the points as 8 bytes each in list order, then bisects the uint keys bit by bit into
 * tiles and stores their descriptions in a second block. FindClosest tries a road snap first, and
 * otherwise scans the tiles, starting with the one holding the query point so the search radius
 * shrinks early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SymeLor.GeoMarketing.Interfaces;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using System.IO;

namespace SymeLor.GeoMarketing.Backend
{
    class SnapIndex
    {

        /// <summary>
        /// Returns the first index in [firstIndex, lastIndex) whose key is not below hilbertCode,
        /// or lastIndex if there is none; the list must be ordered by key. Example: for keys
        /// 3,5,5,9 and code 5 it returns 1.
        /// </summary>
        static int FindDivider(IList<KeyValuePair<uint, Point>> startPointList, int firstIndex, int lastIndex, uint hilbertCode)
        {
            while (firstIndex < lastIndex)
            {
                var dividerIndex = (firstIndex + lastIndex)/2;
                var dividerPoint = startPointList[dividerIndex];
                var comp = dividerPoint.Key.CompareTo(hilbertCode);

                if (comp<0)
                    firstIndex = dividerIndex+1;
                else if (comp>0)
                    lastIndex = dividerIndex;
                else
                {
                    // On an exact hit, steps back over equal keys to the first of them.
                    while (dividerIndex > firstIndex && startPointList[dividerIndex - 1].Key == hilbertCode)
                        dividerIndex--;

                    return dividerIndex;
                }
            }
            return firstIndex;
        }

        /// <summary>
        /// Ranges with fewer than twice this many points become one tile.
        /// </summary>
        const int TARGET_POINTS_PER_TILE = 256;
        static List<RGX_TileDescription> CreateTiles(IList<KeyValuePair<uint, Point>> startPointList)
        {
            return CreateTiles(startPointList, 0, startPointList.Count, 0, 0);
        }

        static List<RGX_TileDescription> CreateTiles(IList<KeyValuePair<uint, Point>> startPointList, int firstIndex, int lastIndex, uint baseHilbertCode, int hilbertShift)
        {
            int count = lastIndex - firstIndex;

            // Splitting stops when the range is small or all 32 bits are fixed; only then, with
            // over 511 equal keys, can a tile exceed 511 points. An empty list yields one empty
            // tile.
            if (hilbertShift >= 32 || count < 2*TARGET_POINTS_PER_TILE)
                return new List<RGX_TileDescription>()
                {
                    CreateTile(startPointList, firstIndex, count)
                };

            // Sets the next bit below the fixed prefix. Example: base 0, shift 0 gives 0x80000000;
            // if 300 of 1000 keys are below it, they form one tile and the other 700 split again
            // at 0xC0000000.
            uint divider = baseHilbertCode | (0x80000000u >> hilbertShift);
            int dividerIndex = FindDivider(startPointList, firstIndex, lastIndex, divider);

            // Every key has this bit set, so the prefix takes the bit and the same range moves on
            // to the next bit; the next check covers the case where no key has it.
            if (dividerIndex == firstIndex)
                return CreateTiles(startPointList, firstIndex, lastIndex, divider, hilbertShift + 1);
            if (dividerIndex == lastIndex)
                return CreateTiles(startPointList, firstIndex, lastIndex, baseHilbertCode, hilbertShift + 1);

            var left = CreateTiles(startPointList, firstIndex, dividerIndex, baseHilbertCode, hilbertShift + 1);
            var right = CreateTiles(startPointList, dividerIndex, lastIndex, divider, hilbertShift + 1);
            left.AddRange(right);
            return left;
        }

        static RGX_TileDescription CreateTile(IList<KeyValuePair<uint, Point>> startPointList, int firstIndex, int objectCount)
        {
            RGX_TileDescription td = new RGX_TileDescription();
            td.FirstObjectIndex = firstIndex;
            td.ObjectCount = objectCount;
            td.Offset = 0;
            // The box covers each point of the tile and is what FindClosest uses to pick and prune
            // tiles.
            BoundingBox bbox = BoundingBox.CreateEmptyBoundingBox();
            for (int i = 0; i < objectCount; i++)
                bbox.Add(startPointList[firstIndex + i].Value);
            td.BoundingBox = new RGX_BoundingBox(bbox);

            return td;
        }

        Project _project;
        long _pointOffset;
        long _tileOffset;
        string _ownerKey;

        public SnapIndex(Project proj, long pointOffset, long tileOffset, string ownerKey)
        {
            _project = proj;
            _pointOffset = pointOffset;
            _tileOffset = tileOffset;
            _ownerKey = ownerKey;
        }

        public static unsafe SnapIndex BuildFrom(RoutingTree tree, Project proj, string key)
        {
            var si = new SnapIndex(proj, -1, -1, key);
            using(var sortedStartPointList = new CachedList<KeyValuePair<uint, Point>>(Backend.CacheManager))
            {
                foreach (var startpoint in tree.GetStartPoints())
                    sortedStartPointList.Add(startpoint);

                //write start points:
                si._pointOffset = proj.AllocateBlock(Tools.GetIntKey(key), sizeof(RGX_BlockHeader) + 8 * (long)sortedStartPointList.Count);
                // Point i sits at header plus 8·i, the index that FirstObjectIndex counts in, so
                // the list order must stay the same up to CreateTiles.
                for (int i = 0; i < sortedStartPointList.Count; i++)
                {
                    var ps = sortedStartPointList[i].Value ;
                    unsafe
                    {
                        proj.WriteFrom(si._pointOffset, sizeof(RGX_BlockHeader) + 8 * (long)i, &ps, 8, key);
                    }
                }

                //write tiles:
                var tiles = CreateTiles(sortedStartPointList);
                // Layout is header, an int tile count, then the descriptions back to back, which
                // is how FindClosest reads it.
                si._tileOffset = proj.AllocateBlock(Tools.GetIntKey(key), sizeof(RGX_BlockHeader) + 4 + (long)sizeof(RGX_TileDescription) * tiles.Count);
                using(var cbs = new CacheBlockStream(proj, si._tileOffset,key,false))
                using (var bw = new BinaryWriter(cbs))
                {
                    bw.Write(tiles.Count);
                    foreach (var tile in tiles)
                        tile.WriteTo(bw);
                }
                proj.Save(si._pointOffset, key);
                proj.Save(si._tileOffset, key);

                return si;
            }
        }

        public long PointOffset { get { return _pointOffset; } }
        public long TileOffset { get { return _tileOffset; } }

        /// <summary>
        /// compareDistance is the largest accepted distance on input and, if a vertex is returned,
        /// the distance to it; it is left unchanged when null is returned.
        /// </summary>
        public unsafe RoutingVertex? FindClosest(Point geoPos, bool snapOnRoad, RoutingIndex routingIndex, ref float compareDistance)
        {
            var tileCount = _project.ReadInt(_tileOffset, sizeof(RGX_BlockHeader), _ownerKey);
            RGX_TileDescription td = new RGX_TileDescription();
            float outerDistance = compareDistance;

            if (snapOnRoad)
            {
                var rs = routingIndex.SnapOnRoad_Impl(geoPos, ref outerDistance);
                if (rs != null)
                {
                    compareDistance = outerDistance;
                    // Picks the nearer end of the edge: at 70 percent along it returns EndPoint.
                    if (rs.Value.PercentAlongEdge > 50f)
                        return rs.Value.Edge.EndPoint;
                    else
                        return rs.Value.Edge.StartPoint;
                }
            }

            Point? bestPoint = null;

            // Only points inside this box are measured; CheckTile shrinks it with each closer
            // point.
            BoundingBox searchBounds = BoundingBox.CreateBuffer(geoPos, outerDistance);

            int containingTile = -1;
            for (int i = 0; i < tileCount; i++)
            {
                _project.ReadTo(_tileOffset, sizeof(RGX_BlockHeader) + 4 + (long)i * sizeof(RGX_TileDescription), &td, sizeof(RGX_TileDescription), _ownerKey);
                var tileBounds = td.BoundingBox.ToBoundingBox();

                // Scanning the tile that contains geoPos first lets a close point shrink the box
                // before other tiles are tested; only the first such tile is used.
                if (tileBounds.Contains(geoPos))
                {
                    containingTile = i;
                    CheckTile(geoPos, td, ref outerDistance, ref bestPoint, ref searchBounds);
                    break;
                }
            }

            // Other tiles are scanned only while their box overlaps the shrinking search box; the
            // containing tile is skipped so it is not scanned twice.
            for (int i = 0; i < tileCount; i++)
            {
                if (i != containingTile)
                {
                    _project.ReadTo(_tileOffset, sizeof(RGX_BlockHeader) + 4 + (long)i * sizeof(RGX_TileDescription), &td, sizeof(RGX_TileDescription), _ownerKey);
                    var tileBounds = td.BoundingBox.ToBoundingBox();
                    if (tileBounds.Overlaps(searchBounds))
                        CheckTile(geoPos, td, ref outerDistance, ref bestPoint, ref searchBounds);
                }
            }

            if (bestPoint != null)
            {
                compareDistance = outerDistance;
                return routingIndex.GetVertex(bestPoint.Value);
            }
            return null;
        }

        /// <summary>
        /// Keeps the best point across tiles through its ref arguments, so successive calls must
        /// share them.
        /// </summary>
        unsafe void CheckTile(Point geoPos, RGX_TileDescription tile, ref float bestDist, ref Point? bestPoint, ref BoundingBox clipBox)
        {
            Point p = new Point();

            for (
                int pi = tile.FirstObjectIndex;
                pi < tile.FirstObjectIndex + tile.ObjectCount;
                pi++
                )
            {
                _project.ReadTo(_pointOffset, sizeof(RGX_BlockHeader) + 8L * pi, &p, 8, _ownerKey);
                if (clipBox.Contains(p))
                {
                    var dist = GeometryTools.GeoDistance(p, geoPos);
                    // Strictly less, so of equally close points the first one scanned wins.
                    if (dist < bestDist)
                    {
                        bestPoint = p;
                        bestDist = dist;
                        clipBox = BoundingBox.CreateBuffer(geoPos, bestDist);
                    }
                }
            }
        }

        public void Destroy()
        {
            _project.DeallocateBlock(_pointOffset);
            _pointOffset = -1;
            _project.DeallocateBlock(_tileOffset);
            _tileOffset = -1;
        }
    }
}
