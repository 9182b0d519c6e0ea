/*
 * Builds a quadtree over a fixed world coordinate box in which each leaf records the nearest
 * street segment (owner and zone) and its distances, then grows those claims outward and exports
 * one owner's and zone's leaves as rectangles. Tile records are fixed-size structs kept in a
 * temporary cache project and addressed by index through Get and Set, with _nextTileIndex handing
 * out slots. AddSegment clips each polyline to a zone's distance range, gives every vertex a
 * distance and pushes each piece down to the leaves, splitting leaves that are too wide or that
 * another owner or zone already holds; every piece is also stored in _segments. FloodFill seeds a
 * priority queue with the owned leaves and spreads candidates to edge-adjacent leaves up to
 * _maxDist, splitting tiles where different owners or zones meet. Segments are expected before
 * FloodFill, and GetOutline reads the result; Dispose releases the cache project and the segment
 * index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;
using System.Runtime.InteropServices;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Implements a 3D quad-tree for fast lookup of nearest value over distance
    /// </summary>
    public class LineQuadTree : IDisposable
    {
        /// <summary>
        /// Smallest width that may still be split: leaves of this width or less are not split over
        /// an owner or zone conflict, whether during insertion or during the flood fill.
        /// </summary>
        private const int MIN_SIZE = 100;

        /// <summary>
        /// Leaves wider than this are always split before a segment is stored, so a leaf only takes
        /// a segment once it is at most this wide.
        /// </summary>
        private const int MAX_SIZE = 1000000;

        private readonly static Point INVALID_POINT = new Point(int.MaxValue, int.MaxValue);

        
        /// <summary>
        /// Divisor used to turn the geometric distance from a segment to a tile centre into
        /// RoadDistance (the result is then multiplied by 60).
        /// </summary>
        private float _crawlSpeed;

        
        /// <summary>
        /// Upper bound on TotalDistance: flood-fill candidates above it are dropped, and external
        /// segments are given twice this value so that they never spread.
        /// </summary>
        private float _maxDist;

        
        /// <summary>
        /// Next free tile slot. Slot 0 is the root, each split takes four consecutive slots and no
        /// slot is reused, so every index below this value holds a tile record.
        /// </summary>
        private uint _nextTileIndex;


        /// <summary>
        /// The tile records live in this cache project as fixed-size records, one per index, and
        /// are reached only through Get and Set.
        /// </summary>
        private CacheManager _cacheManager;
        private int _tempProjectId;

        /// <summary>
        /// Holds every segment inserted into the tree with its start and end distances; Split
        /// reinserts segments from it, and the flood fill reads a segment's distances from it.
        /// </summary>
        private StreetSegmentGeoIndex _segments;

        #region Data Structs

        // Optimizing struct to save space
        //    Tile Struct     
        // --------------------
        // byte Flags
        // bool IsLeaf : Flags(Bit 0)
        // bool Hit : Flags(Bit 1)
        // --------------------
        // int Parent 
        // when IsLeaf is TRUE
        // ushort Owner
        // ushort Zone
        // Point P
        // Point Q
        // --------------------
        // when IsLeaf is FALSE
        // 4x int [4] : Quad Tree
        //
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        private struct TileDescription : IComparable<TileDescription>
        {
            /// <summary>
            /// With Pack = 1 the record has no padding: Flags 1 byte, Parent 4, Owner and Zone 2
            /// each, P and Q 8 each, and the two floats 4 each, ending at byte 33.
            /// </summary>
            [FieldOffset(0)]
            public byte Flags;
            public bool IsLeaf
            {
                get { return (Flags & 0x01) != 0; }
                set { if (value) Flags |= 0x01; else Flags &= 0xFE; }
            }
            public bool Hit
            {
                get { return (Flags & 0x02) != 0; }
                set { if (value) Flags |= 0x02; else Flags &= 0xFD; }
            }
            [FieldOffset(1)]
            public uint Parent;
            [FieldOffset(5)]
            public ushort Owner;
            [FieldOffset(7)]
            public ushort Zone;
            [FieldOffset(9)]
            public Point P;
            [FieldOffset(17)]
            public Point Q;
            /// <summary>
            /// For a hit leaf, RoadDistance is the scaled distance from the tile centre to segment
            /// P–Q, and BaseDistance is the segment's accumulated distance interpolated at the
            /// nearest point. Both sit after the child indices, so splitting a leaf leaves them in
            /// place.
            /// </summary>
            [FieldOffset(25)]
            public float RoadDistance;
            [FieldOffset(29)]
            public float BaseDistance;
            /// <summary>
            /// Child indices of a node share bytes 5–20 with Owner, Zone, P and Q. Reading leaf
            /// fields on a node, or child indices on a leaf, therefore yields bytes from the other
            /// meaning, which is why callers check IsLeaf first.
            /// </summary>
            [FieldOffset(5)]
            public uint Northwest;
            [FieldOffset(9)]
            public uint Northeast;
            [FieldOffset(13)]
            public uint Southwest;
            [FieldOffset(17)]
            public uint Southeast;

            public float TotalDistance
            {
                get { return BaseDistance + RoadDistance; }
            }

            /// <summary>
            /// A smaller result means a better claim on the tile. AddSegment and PullZone store a
            /// candidate only when it compares below the current record, and the flood fill keeps a
            /// neighbour that compares at or below its candidate.
            /// </summary>
            public int CompareTo(TileDescription other)
            {
                // Hit tiles sort ahead of non-hit ones. With this.Hit true and other.Hit false,
                // false.CompareTo(true) is -1, so this comes first.
                if (this.Hit != other.Hit)
                    return other.Hit.CompareTo(this.Hit);

                if (this.Hit)
                {
                    // Between two hit tiles the zone decides before any distance does: zone 1 at
                    // BaseDistance 50 beats zone 2 at BaseDistance 5. Equal zones then compare
                    // base distance, then road distance, then owner.
                    if (this.Zone != other.Zone)
                        return this.Zone.CompareTo(other.Zone);
                    if (!this.BaseDistance.Equals(other.BaseDistance))
                        return this.BaseDistance.CompareTo(other.BaseDistance);
                    if (!this.RoadDistance.Equals(other.RoadDistance))
                        return this.RoadDistance.CompareTo(other.RoadDistance);
                    return this.Owner.CompareTo(other.Owner);
                }
                else
                {
                    // Between non-hit tiles road distance comes first, so a new leaf with infinite
                    // distances loses to any finite candidate.
                    if (!this.RoadDistance.Equals(other.RoadDistance))
                        return this.RoadDistance.CompareTo(other.RoadDistance);
                    if (this.Zone != other.Zone)
                        return this.Zone.CompareTo(other.Zone);
                    return this.Owner.CompareTo(other.Owner);
                }
            }
        }

        #endregion Data Structs

        /// <summary>
        /// Initialize a new instance of LineQuadTree
        /// </summary>
        public LineQuadTree(float crawlSpeed, float maxDist)
        {
            this._crawlSpeed = crawlSpeed;
            this._maxDist = maxDist;
            // Slot 0 is taken by the root created below, so split children start at index 1.
            this._nextTileIndex = 1;

            _cacheManager = Backend.CacheManager;
            _tempProjectId = _cacheManager.CreateTempProject();

            // Create first tile
            TileDescription first = NewLeafTile(0);
            // The root's Parent is 0, its own index. The neighbour and bounding-box routines test
            // for index 0 before reading a parent, so this self-reference is never followed.
            Set(0, first);

            _segments = new StreetSegmentGeoIndex();
        }

        public static double MaxError { get { return 0.02; } }

        /// <summary>
        /// Adds an externally blocked segment to the line quad tree.
        /// </summary>
        /// <param name="lineSegment"></param>
        public void AddExternalSegment(Point[] lineSegment)
        {
            // External segments use owner and zone ushort.MaxValue - 1 with an unbounded zone
            // range, so neither the early return nor the clipping in AddSegment applies. The owner
            // code then selects CreateExternalDistances, which puts them at twice _maxDist.
            AddSegment(lineSegment, ushort.MaxValue - 1, ushort.MaxValue - 1, 0, 0, float.NegativeInfinity, float.PositiveInfinity);
        }
        
        /// <summary>
        /// Adds a segment to the line quad tree.
        /// </summary>
        /// <param name="lineSegment">Points or the street segment</param>
        /// <param name="ownerCode">Daughter code of the street</param>
        /// <param name="startDistance">Accumulated distance at the first point of the street segment</param>
        /// <param name="endDistance">Accumulated distance at the last point of the street segment</param>
        public void AddSegment(Point[] lineSegment, ushort ownerCode, ushort zone, float startDistance, float endDistance, float zoneStart, float zoneEnd)
        {
            // Skips a polyline whose distance range doesn't overlap the zone. For example,
            // distances 10..30 against zone 30..50 return here because 30 >= 30. Passing this test
            // also means ClipToZone never needs a vertex before index 0.
            if ((zoneStart >= endDistance) || (zoneEnd <= startDistance)) return;

            // After this call startDistance and endDistance are narrowed to the zone, and the
            // polyline starts and ends at the zone limits.
            lineSegment = ClipToZone(lineSegment, ref startDistance, ref endDistance, zoneStart, zoneEnd);

            // The owner code ushort.MaxValue - 1, used by AddExternalSegment, gets a flat 2 *
            // _maxDist at every vertex. Any other owner gets distances spread along the line by
            // length.
            float[] distances = ownerCode == ushort.MaxValue - 1 ? CreateExternalDistances(lineSegment.Length) 
                                                                 : CalcDistances(lineSegment, startDistance, endDistance);

            // Each consecutive pair of vertices becomes one straight piece, so a polyline of n
            // points adds n - 1 pieces and a single point adds none.
            for (int i = 1; i < lineSegment.Length; i++)
            {
                AddSegment(lineSegment[i - 1], distances[i - 1],
                           lineSegment[i], distances[i],
                           ownerCode, zone);
            }
        }

        private float[] CreateExternalDistances(int length)
        {
            float[] result = new float[length];
            // Every vertex gets 2 * _maxDist. Any flood-fill candidate built from such a segment
            // therefore exceeds _maxDist, while the hit leaves it occupies still win over non-hit
            // candidates.
            for (int i = 0; i < result.Length; i++)
                result[i] = 2 * _maxDist;
            return result;
        }

        /// <summary>
        /// Cumulative geometric lengths are rescaled so the first vertex gets startDistance and the
        /// last gets endDistance. For lengths 100 and 300 with start 10 and end 50: the sums are 0,
        /// 100, 400, the factor is 40 / 400 = 0.1, and the result is 10, 20, 50.
        /// </summary>
        private float[] CalcDistances(Point[] lineSegment, float startDistance, float endDistance)
        {
            float[] distances = new float[lineSegment.Length];
            for (int i = 1; i < lineSegment.Length; i++)
                distances[i] = distances[i - 1] + GeometryTools.GeoDistance(lineSegment[i - 1], lineSegment[i]);
            float factor = (endDistance - startDistance) / distances[distances.Length - 1];
            for (int i = 0; i < lineSegment.Length; i++)
                distances[i] = distances[i] * factor + startDistance;
            return distances;
        }

        /// <summary>
        /// Cuts the polyline to the part whose distances lie in [zoneStart, zoneEnd], adding
        /// interpolated end points. For vertex distances 0, 10, 20, 30 and zone 5..25 it returns
        /// the midpoint of edge 0–1, vertices 1 and 2, and the midpoint of edge 2–3, and updates
        /// the distances to 5..25.
        /// </summary>
        private Point[] ClipToZone(Point[] original, ref float startDist, ref float endDist, float zoneStart, float zoneEnd)
        {
            // When the whole range lies inside the zone, the input array itself is returned, with
            // no copy and with the distances unchanged.
            if (zoneStart <= startDist && zoneEnd >= endDist) return original;
            float[] distances = CalcDistances(original, startDist, endDist);
            // Starts as "below" (-1) when the polyline begins before the zone, so the first vertex
            // at or past zoneStart triggers a cut on the edge before it.
            int prevInside = zoneStart <= startDist ? 0 : -1;
            var clipped = new List<Point>();
            for (int i = 0; i < original.Length; i++)
            {
                bool inside = (distances[i] >= zoneStart && distances[i] <= zoneEnd);
                // Classifies the vertex: -1 below the zone, 0 inside it, 1 beyond it.
                int isInside = 0;
                if (!inside)
                {
                    if (distances[i] < zoneStart) isInside = -1; else isInside = 1;
                }
                // Entering the zone from below adds the point at zoneStart. Here i is at least 1,
                // because vertex 0 can only be below the zone when prevInside starts at -1. If one
                // edge jumps over the whole zone, this cut and the zoneEnd cut are both added.
                if (prevInside < 0 && isInside >= 0)
                {
                    Point start = Cut(original[i - 1], original[i], distances[i - 1], distances[i], zoneStart);
                    clipped.Add(start);
                }
                if (isInside == 0)
                {
                    // Skips a vertex that equals the last point added, for example when a vertex
                    // sits exactly on the cut at zoneStart.
                    if (clipped.Count == 0 || clipped[clipped.Count - 1] != original[i])
                        clipped.Add(original[i]);
                }
                else if (isInside > 0)
                {
                    // The first vertex beyond zoneEnd ends the walk after adding the point where
                    // the edge crosses zoneEnd. The list is never empty here: either an earlier
                    // vertex was inside, or the zoneStart cut was just added.
                    Point end = Cut(original[i - 1], original[i], distances[i - 1], distances[i], zoneEnd);
                    if (end != clipped[clipped.Count - 1])
                    {
                        clipped.Add(end);
                        break;
                    }
                    break;
                }
                prevInside = isInside;
            }
            // Clamps the distance range to the zone, so CalcDistances spreads zoneStart..zoneEnd
            // over the clipped points.
            startDist = Math.Max(startDist, zoneStart);
            endDist = Math.Min(endDist, zoneEnd);

            return clipped.ToArray();
        }

        /// <summary>
        /// Linear interpolation by distance along p–q, rounded to whole coordinates. For p = (0,0),
        /// q = (100,0), pDist 10, qDist 30 and cutDist 15, partialDist / distSpan = 5 / 20 and the
        /// result is (25,0).
        /// </summary>
        private Point Cut(Point p, Point q, float pDist, float qDist, float cutDist)
        {
            float distSpan = qDist - pDist;
            float partialDist = cutDist - pDist;
            float cutX = p.X + (q.X - p.X) * partialDist / distSpan;
            float cutY = p.Y + (q.Y - p.Y) * partialDist / distSpan;
            return new Point((int)Math.Round(cutX), (int)Math.Round(cutY));
        }

        public void AddSegment(Point p, float pDist, Point q, float qDist, ushort owner, ushort zone)
        {
            // Insertion starts at the root with the full world box. The piece is added to
            // _segments only afterwards, so any split this insertion causes reinserts earlier
            // segments only, and the current piece reaches the new children through the ongoing
            // descent.
            AddSegment(0, new BoundingBox(-180000000, -90000000, 180000000, 90000000), p, pDist, q, qDist, owner, zone, INVALID_POINT, INVALID_POINT);
            _segments.Add(p, pDist, q, qDist, owner, zone, p, q);
        }

        /// <summary>
        /// Walks from tileId down to the leaves whose boxes the piece crosses. Leaves that are too
        /// wide, or held by another owner or zone, are split and descended into; any other leaf
        /// keeps whichever of its record and the new candidate compares lower.
        /// </summary>
        private void AddSegment(uint tileId, BoundingBox bbox, Point p, float pDist, Point q, float qDist, ushort owner, ushort zone, Point overwriteP, Point overwriteQ)
        {
            TileDescription currentTile = Get(tileId);

            if (currentTile.IsLeaf)
            {
                // A leaf wider than MAX_SIZE is always split first, and the refreshed record (now
                // a node) sends control to the descent below.
                if (bbox.Width > MAX_SIZE)
                {
                    Split(tileId, bbox);
                    currentTile = Get(tileId);
                }
                else if ((currentTile.Owner != owner || currentTile.Zone != zone) && currentTile.Hit && bbox.Width > MIN_SIZE)
                {
                    Split(tileId, bbox);
                    currentTile = Get(tileId);
                }
                else
                {
                    // Reached by leaves that are empty, already hold this owner and zone, or are
                    // too small to split. The candidate is built at the leaf's centre and keeps
                    // the leaf's parent link.
                    TileDescription newTile = NewLeafTile(currentTile.Parent);
                    newTile.P = p;
                    newTile.Q = q;
                    newTile.Hit = true;

                    float partial;
                    // SegmentDistance gives the distance from p–q to the box centre, and partial
                    // serves as the fraction from p toward q. The distance is divided by
                    // _crawlSpeed and multiplied by 60 to give RoadDistance.
                    newTile.RoadDistance = GeometryTools.SegmentDistance(p, q, new Point(bbox.LongCenter, bbox.LatCenter), out partial) / _crawlSpeed * 60;
                    // Interpolates the accumulated distance at the nearest point. With pDist 10,
                    // qDist 30 and partial 0.25, BaseDistance is 30 * 0.25 + 10 * 0.75 = 15.
                    newTile.BaseDistance = qDist * partial + pDist * (1 - partial);
                    newTile.Owner = owner;
                    newTile.Zone = zone;

                    // The candidate replaces the record only if it compares lower. An empty leaf,
                    // which is not hit, always loses to this hit candidate.
                    if (newTile.CompareTo(currentTile) < 0)
                        Set(tileId, newTile);

                    return;
                }
            }

            // North and east children start one past the centre, so the centre row and column
            // belong only to the south and west children. CalcBoundingBox and EnqueueForFloodFill
            // must use these same formulas or the boxes would disagree.
            BoundingBox nw = new BoundingBox(bbox.West, bbox.LatCenter + 1, bbox.LongCenter, bbox.North);
            BoundingBox ne = new BoundingBox(bbox.LongCenter + 1, bbox.LatCenter + 1, bbox.East, bbox.North);
            BoundingBox sw = new BoundingBox(bbox.West, bbox.South, bbox.LongCenter, bbox.LatCenter);
            BoundingBox se = new BoundingBox(bbox.LongCenter + 1, bbox.South, bbox.East, bbox.LatCenter);

            // The tests are independent, so a piece that crosses several quadrants is inserted
            // into each of them.
            if (nw.OverlapsLine(p, q))
            {
                AddSegment(currentTile.Northwest, nw, p, pDist, q, qDist, owner, zone, overwriteP, overwriteQ);
            }
            if (ne.OverlapsLine(p, q))
            {
                AddSegment(currentTile.Northeast, ne, p, pDist, q, qDist, owner, zone, overwriteP, overwriteQ);
            }
            if (sw.OverlapsLine(p, q))
            {
                AddSegment(currentTile.Southwest, sw, p, pDist, q, qDist, owner, zone, overwriteP, overwriteQ);
            }
            if (se.OverlapsLine(p, q))
            {
                AddSegment(currentTile.Southeast, se, p, pDist, q, qDist, owner, zone, overwriteP, overwriteQ);
            }
        }

        /// <summary>
        /// Clips p–q to bbox edge by edge, moving whichever endpoint lies outside onto the edge and
        /// interpolating its distance. At most one endpoint moves per edge, and nothing changes
        /// when both endpoints are already inside.
        /// </summary>
        private void CutToBox(ref Point p, ref Point q, ref float pDist, ref float qDist, BoundingBox bbox)
        {
            if (bbox.Contains(p) && bbox.Contains(q)) return;

            if (p.X < bbox.West)
            {
                // factor is the fraction of the way from q to p at which the line meets the west
                // edge. For p = (-10,0), q = (10,20) and West 0, the factor is 0.5, p becomes
                // (0,10) and pDist becomes the midpoint of the two distances.
                float factor = (float)(bbox.West - q.X) / (p.X - q.X);
                p.X = bbox.West;
                p.Y = (int)Math.Round(q.Y + factor * (p.Y - q.Y));
                pDist = qDist + factor * (pDist - qDist);
            }
            else
                if (q.X < bbox.West)
                {
                    float factor = (float)(bbox.West - p.X) / (q.X - p.X);
                    q.X = bbox.West;
                    q.Y = (int)Math.Round(p.Y + factor * (q.Y - p.Y));
                    qDist = pDist + factor * (qDist - pDist);
                }

            if (p.X > bbox.East)
            {
                float factor = (float)(bbox.East - q.X) / (p.X - q.X);
                p.X = bbox.East;
                p.Y = (int)Math.Round(q.Y + factor * (p.Y - q.Y));
                pDist = qDist + factor * (pDist - qDist);
            }
            else
                if (q.X > bbox.East)
                {
                    float factor = (float)(bbox.East - p.X) / (q.X - p.X);
                    q.X = bbox.East;
                    q.Y = (int)Math.Round(p.Y + factor * (q.Y - p.Y));
                    qDist = pDist + factor * (qDist - pDist);
                }

            if (p.Y < bbox.South)
            {
                float factor = (float)(bbox.South - q.Y) / (p.Y - q.Y);
                p.X = (int)Math.Round(q.X + factor * (p.X - q.X));
                p.Y = bbox.South;
                pDist = qDist + factor * (pDist - qDist);
            }
            else
                if (q.Y < bbox.South)
                {
                    float factor = (float)(bbox.South - p.Y) / (q.Y - p.Y);
                    q.X = (int)Math.Round(p.X + factor * (q.X - p.X));
                    q.Y = bbox.South;
                    qDist = pDist + factor * (qDist - pDist);
                }

            if (p.Y > bbox.North)
            {
                float factor = (float)(bbox.North - q.Y) / (p.Y - q.Y);
                p.X = (int)Math.Round(q.X + factor * (p.X - q.X));
                p.Y = bbox.North;
                pDist = qDist + factor * (pDist - qDist);
            }
            else if (q.Y > bbox.North)
            {
                float factor = (float)(bbox.North - p.Y) / (q.Y - p.Y);
                q.X = (int)Math.Round(p.X + factor * (q.X - p.X));
                q.Y = bbox.North;
                qDist = pDist + factor * (qDist - pDist);
            }
        }

        /// <summary>
        /// Turns a leaf into a node with four empty leaf children taken from the next free slots,
        /// then reinserts the stored segments into the children if the leaf had an owner. Called on
        /// a node, it does nothing.
        /// </summary>
        private void Split(uint tileIndex, BoundingBox bbox)
        {
            TileDescription tile = Get(tileIndex);

            if (!tile.IsLeaf)
                return; // Already split;

            TileDescription newTile = NewLeafTile(tileIndex);
            // The owner must be read now, because setting the child indices below overwrites the
            // bytes that hold Owner.
            ushort originalOwner = tile.Owner;
            newTile.Owner = ushort.MaxValue; //This new tile is empty: no owner marked
            newTile.Zone = ushort.MaxValue;
            newTile.BaseDistance = float.PositiveInfinity;
            newTile.RoadDistance = float.PositiveInfinity;
            newTile.Hit = false;
            // The four children take slots _nextTileIndex to _nextTileIndex + 3 in the order NW,
            // NE, SW, SE, each with tileIndex as parent.
            Set(_nextTileIndex + 0, newTile);
            Set(_nextTileIndex + 1, newTile);
            Set(_nextTileIndex + 2, newTile);
            Set(_nextTileIndex + 3, newTile);

            // Only the leaf bit changes in Flags; the Hit bit and both distances stay on the node
            // as they were.
            tile.IsLeaf = false;
            tile.Northwest = _nextTileIndex + 0;
            tile.Northeast = _nextTileIndex + 1;
            tile.Southwest = _nextTileIndex + 2;
            tile.Southeast = _nextTileIndex + 3;

            Set(tileIndex, tile);

            _nextTileIndex += 4;

            // Children of an empty leaf stay empty. Children of an owned leaf get every indexed
            // segment that overlaps them, which can split them further in turn.
            if (originalOwner != ushort.MaxValue)
            {
                ReapplySegments(tile.Northwest, new BoundingBox(bbox.West, bbox.LatCenter + 1, bbox.LongCenter, bbox.North));
                ReapplySegments(tile.Northeast, new BoundingBox(bbox.LongCenter + 1, bbox.LatCenter + 1, bbox.East, bbox.North));
                ReapplySegments(tile.Southwest, new BoundingBox(bbox.West, bbox.South, bbox.LongCenter, bbox.LatCenter));
                ReapplySegments(tile.Southeast, new BoundingBox(bbox.LongCenter + 1, bbox.South, bbox.East, bbox.LatCenter));
            }
        }

        private void ReapplySegments(uint tileId, BoundingBox bbox)
        {
            // Queries by the child's box. Each segment goes through the same descent as a fresh
            // insertion, including further splits.
            foreach (StreetSegmentGeoIndex.Record s in _segments.Query(bbox))
                    AddSegment(tileId, bbox, s.StartPoint, s.StartDistance, s.EndPoint, s.EndDistance, s.Owner, s.Zone, s.StartPoint, s.EndPoint);
        }


        /// <summary>
        /// Owner and Zone at ushort.MaxValue mark an empty leaf, and the infinite distances make
        /// any finite non-hit candidate compare lower.
        /// </summary>
        private TileDescription NewLeafTile(uint parent)
        {
            return new TileDescription()
            {
                IsLeaf = true,
                Parent = parent,
                Owner = ushort.MaxValue,
                Zone = ushort.MaxValue,
                RoadDistance = float.PositiveInfinity,
                BaseDistance = float.PositiveInfinity,
                P = Point.Empty,
                Q = Point.Empty,
                Hit = false
            };
        }

        /// <summary>
        /// Returns the tile of equal or larger size that touches tileIndex on the west, which may
        /// be a node, or uint.MaxValue at the west edge of the world box. There is no wrap-around.
        /// </summary>
        private uint West(uint tileIndex, uint parentIndex)
        {
            if (tileIndex == 0)
                return uint.MaxValue;

            TileDescription parent = Get(parentIndex);
            // An east child's western neighbour is its sibling on the same row.
            if (parent.Northeast == tileIndex)
                return parent.Northwest;
            if (parent.Southeast == tileIndex)
                return parent.Southwest;

            // A west child looks across its parent's west edge: the parent's own western neighbour
            // is found recursively.
            uint uncleId = West(parentIndex, parent.Parent);
            if (uncleId == uint.MaxValue)
                return uint.MaxValue;

            TileDescription uncle = Get(uncleId);
            // A leaf uncle is larger than the tile and touches its whole west side, so it is the
            // answer as it stands.
            if (uncle.IsLeaf)
                return uncleId;

            // Otherwise the mirrored child of the uncle is taken: the NW tile's neighbour is the
            // uncle's NE child, and the SW tile's is the uncle's SE child.
            if (parent.Northwest == tileIndex)
                return uncle.Northeast;

            // parent.Southwest == tileIndex
            return uncle.Southeast;
        }

        /// <summary>
        /// Lists every leaf touching the tile's west edge. It expands the western neighbour into
        /// that neighbour's leaves along its own east side.
        /// </summary>
        private IEnumerable<uint> WestLeaves(uint tileIndex)
        {
            if (tileIndex == 0)
                yield break;

            uint start = West(tileIndex, Get(tileIndex).Parent);
            foreach (uint id in EastBorder(start))
                yield return id;
        }

        /// <summary>
        /// Yields the leaves along a tile's east edge from north to south, or the tile itself if it
        /// is a leaf, and nothing for uint.MaxValue.
        /// </summary>
        private IEnumerable<uint> EastBorder(uint tileIndex)
        {
            if (tileIndex == uint.MaxValue)
                yield break;

            TileDescription tile = Get(tileIndex);
            if (tile.IsLeaf)
            {
                yield return tileIndex;
                yield break;

            }

            foreach (uint id in EastBorder(tile.Northeast))
                yield return id;

            foreach (uint id in EastBorder(tile.Southeast))
                yield return id;

        }

        /// <summary>
        /// Mirror of West: a west child's sibling, otherwise the eastern neighbour of the parent,
        /// descended into its west-side child on the same row.
        /// </summary>
        private uint East(uint tileIndex, uint parentIndex)
        {
            if (tileIndex == 0)
                return uint.MaxValue;

            TileDescription parent = Get(parentIndex);
            if (parent.Northwest == tileIndex)
                return parent.Northeast;
            if (parent.Southwest == tileIndex)
                return parent.Southeast;

            uint unkleId = East(parentIndex, parent.Parent);
            if (unkleId == uint.MaxValue)
                return uint.MaxValue;

            TileDescription uncle = Get(unkleId);
            if (uncle.IsLeaf)
                return unkleId;

            if (parent.Northeast == tileIndex)
                return uncle.Northwest;

            // parent.Southeast == tileIndex
            return uncle.Southwest;
        }

        /// <summary>
        /// Expands the eastern neighbour into its leaves along its west side.
        /// </summary>
        private IEnumerable<uint> EastLeaves(uint tileIndex)
        {
            if (tileIndex == 0)
                yield break;

            uint start = East(tileIndex, Get(tileIndex).Parent);
            foreach (uint id in WestBorder(start))
                yield return id;
        }

        private IEnumerable<uint> WestBorder(uint tileIndex)
        {
            if (tileIndex == uint.MaxValue)
                yield break;

            TileDescription tile = Get(tileIndex);
            if (tile.IsLeaf)
            {
                yield return tileIndex;
                yield break;

            }

            foreach (uint id in WestBorder(tile.Northwest))
                yield return id;

            foreach (uint id in WestBorder(tile.Southwest))
                yield return id;

        }

        /// <summary>
        /// Same scheme vertically: a south child's sibling, otherwise the northern neighbour of the
        /// parent, descended into its south-side child in the same column.
        /// </summary>
        private uint North(uint tileIndex, uint parentIndex)
        {
            if (tileIndex == 0)
                return uint.MaxValue;

            TileDescription parent = Get(parentIndex);
            if (parent.Southwest == tileIndex)
                return parent.Northwest;
            if (parent.Southeast == tileIndex)
                return parent.Northeast;

            uint unkleId = North(parentIndex, parent.Parent);
            if (unkleId == uint.MaxValue)
                return uint.MaxValue;

            TileDescription uncle = Get(unkleId);
            if (uncle.IsLeaf)
                return unkleId;

            if (parent.Northwest == tileIndex)
                return uncle.Southwest;

            // parent.Northeast == tileIndex
            return uncle.Southeast;
        }

        /// <summary>
        /// Expands the northern neighbour into its leaves along its south side.
        /// </summary>
        private IEnumerable<uint> NorthLeaves(uint tileIndex)
        {
            if (tileIndex == 0)
                yield break;

            uint start = North(tileIndex, Get(tileIndex).Parent);
            foreach (uint id in SouthBorder(start))
                yield return id;
        }

        private IEnumerable<uint> SouthBorder(uint tileIndex)
        {
            if (tileIndex == uint.MaxValue)
                yield break;

            TileDescription tile = Get(tileIndex);
            if (tile.IsLeaf)
            {
                yield return tileIndex;
                yield break;
            }

            foreach (uint id in SouthBorder(tile.Southwest))
                yield return id;

            foreach (uint id in SouthBorder(tile.Southeast))
                yield return id;

        }

        /// <summary>
        /// Mirror of North for the southern neighbour.
        /// </summary>
        private uint South(uint tileIndex, uint parentIndex)
        {
            if (tileIndex == 0)
                return uint.MaxValue;

            TileDescription parent = Get(parentIndex);
            if (parent.Northwest == tileIndex)
                return parent.Southwest;
            if (parent.Northeast == tileIndex)
                return parent.Southeast;

            uint unkleId = South(parentIndex, parent.Parent);
            if (unkleId == uint.MaxValue)
                return uint.MaxValue;

            TileDescription uncle = Get(unkleId);
            if (uncle.IsLeaf)
                return unkleId;

            if (parent.Southwest == tileIndex)
                return uncle.Northwest;

            // parent.Southeast == tileIndex
            return uncle.Northeast;
        }

        /// <summary>
        /// Expands the southern neighbour into its leaves along its north side.
        /// </summary>
        private IEnumerable<uint> SouthLeaves(uint tileIndex)
        {
            if (tileIndex == 0)
                yield break;

            uint start = South(tileIndex, Get(tileIndex).Parent);
            foreach (uint id in NorthBorder(start))
                yield return id;
        }

        private IEnumerable<uint> NorthBorder(uint tileIndex)
        {
            if (tileIndex == uint.MaxValue)
                yield break;

            TileDescription tile = Get(tileIndex);
            if (tile.IsLeaf)
            {
                yield return tileIndex;
                yield break;
            }

            foreach (uint id in NorthBorder(tile.Northwest))
                yield return id;

            foreach (uint id in NorthBorder(tile.Northeast))
                yield return id;

        }

        /// <summary>
        /// Leaves sharing an edge with the tile in the order north, east, south, west. Diagonal
        /// neighbours are not included, and the root yields none.
        /// </summary>
        private IEnumerable<uint> NeighborLeaves(uint tileIndex)
        {
            foreach (uint id in NorthLeaves(tileIndex))
                yield return id;
            foreach (uint id in EastLeaves(tileIndex))
                yield return id;
            foreach (uint id in SouthLeaves(tileIndex))
                yield return id;
            foreach (uint id in WestLeaves(tileIndex))
                yield return id;
        }

        /// <summary>
        /// Writes the struct by value at byte offset tileIndex * record size; tile 3, for example,
        /// starts at byte 99. A record changes only through this call.
        /// </summary>
        private unsafe void Set(uint tileIndex, TileDescription tile)
        {
            _cacheManager.WriteFrom(_tempProjectId, tileIndex * sizeof(TileDescription), &tile, sizeof(TileDescription));
        }

        /// <summary>
        /// Returns a copy, so edits to it persist only through Set. After any split, callers must
        /// Get the tile again to see its new child indices.
        /// </summary>
        private unsafe TileDescription Get(uint tileIndex)
        {
            TileDescription res = new TileDescription();
            _cacheManager.ReadTo(_tempProjectId, tileIndex * sizeof(TileDescription), &res, sizeof(TileDescription));
            return res;
        }

        #region Disposable

        bool _disposed = false;

        /// <summary>
        /// The _disposed flag makes repeated calls, and the finalizer after an explicit Dispose, do
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _cacheManager.CloseProject(_tempProjectId);
            _segments.Dispose();
            GC.SuppressFinalize(this);
            _disposed = true;
        }

        ~LineQuadTree()
        {
            if (!_disposed) Dispose();
        }

        #endregion Disposable


        /// <summary>
        /// Spreads each owned leaf's claim to adjacent leaves in a priority queue keyed by
        /// RoadDistance. A neighbour is overwritten when the candidate built from the tile's
        /// segment compares lower. Where claims of different owners or zones meet, tiles are split
        /// down to MIN_SIZE and the children are refilled through PullZone.
        /// </summary>
        public void FloodFill(Backend be, Progress outerProgress, bool makeCompact, Point startPoint, string locationName, int smoothingFactor)
        {
            Progress innerProgress = null;
            int maxProgress;
            // The progress maximum is chosen from the two flags: 400 when compact and smoothed,
            // 200 when only one of them holds, and MIN_SIZE (100) when neither does.
            if (makeCompact)
            {
                if (smoothingFactor > 0)
                    maxProgress = 400;
                else
                    maxProgress = 200;
            }
            else
            {
                if (smoothingFactor > 0)
                    maxProgress = 200;
                else
                    maxProgress = MIN_SIZE;
            }

            if (outerProgress == null)
                innerProgress = new Progress("Progress_FloodFill", 0, maxProgress, 0);
            else
                innerProgress = outerProgress.CreateChild("Progress_FloodFill", 0, maxProgress);

            #region "Set Arguments"

            innerProgress.SetFormatArgs(new object[] { locationName });

            #endregion

            EventProgressParam progressParam = be.CreateProgress(innerProgress);

            progressParam.FireStart();
            try
            {
                int progressMarker = 0;

                // A tile can be enqueued several times. Entries whose key is above the tile's
                // current RoadDistance are stale and are skipped on dequeue rather than removed.
                PriorityQueue<float, uint> fillQueue = new PriorityQueue<float, uint>(true);
                // Seeds the queue with every owned leaf, external ones included, found by walking
                // the tree from the root.
                EnqueueForFloodFill(0, CalcBoundingBox(0, 0), fillQueue);

                while (fillQueue.Count > 0)
                {
                    KeyValuePair<float, uint> item = fillQueue.Dequeue();
                    TileDescription tile = Get(item.Value);

                    // Skips nodes (a split can turn a queued leaf into one), empty leaves, and
                    // stale entries whose tile has since improved.
                    if (!tile.IsLeaf || (tile.Owner == ushort.MaxValue) || (tile.RoadDistance < item.Key)) continue;

                    progressMarker++;
                    // Progress is reported and cancellation checked every 256 tiles. Cancelling
                    // throws out of the loop, and the finally block still resets the progress.
                    if ((progressMarker & 0xFF) == 0)
                    {
                        // The square root is taken after capping at 1, so progress is 50 when the
                        // current key reaches a quarter of _maxDist.
                        double prog = Math.Min(item.Key / _maxDist, 1.0);
                        progressParam.FireStep((int)(Math.Sqrt(prog) * 100.0));
                        if (progressParam.Cancelled) throw new TransactionCancelledException();
                    }

                    bool mustSplit = false;

                    foreach (uint neighborId in NeighborLeaves(item.Value))
                    {
                        TileDescription neighbor = Get(neighborId);

                        BoundingBox nbbox = CalcBoundingBox(neighborId, neighbor.Parent);
                        Point hit = new Point(nbbox.LongCenter, nbbox.LatCenter);
                        // The candidate is the current tile's segment claim measured at the
                        // neighbour's centre. It is never marked hit, so it can never displace a
                        // leaf that a segment runs through.
                        TileDescription showUp = NewLeafTile(neighbor.Parent);
                        showUp.Owner = tile.Owner;
                        showUp.Zone = tile.Zone;

                        float partial;
                        showUp.RoadDistance = GeometryTools.SegmentDistance(tile.P, tile.Q, hit, out partial) / _crawlSpeed * 60;
                        showUp.Hit = false;

                        // BaseDistance uses the indexed segment's own start and end distances with
                        // the new partial. With distances 10..30 and partial 0.5, it is 20.
                        StreetSegmentGeoIndex.Record segment = _segments.Get(tile.P, tile.Q, tile.Owner, tile.Zone);
                        showUp.BaseDistance = segment.EndDistance * partial + segment.StartDistance * (1 - partial);

                        showUp.P = tile.P;
                        showUp.Q = tile.Q;

                        // A candidate beyond _maxDist is dropped. A different owner or zone there
                        // marks a border to refine.
                        if (showUp.TotalDistance > _maxDist)
                        {
                            if ((neighbor.Owner != tile.Owner) || (neighbor.Zone != tile.Zone))
                                mustSplit = true;
                        }

                        else if (neighbor.CompareTo(showUp) <= 0)
                        {
                            // Reached when the neighbour compares at or below the candidate, which
                            // always holds for hit neighbours. If the neighbour belongs to another
                            // owner or zone, the border between them is refined.
                            if ((neighbor.Owner != tile.Owner) || (neighbor.Zone != tile.Zone))
                                mustSplit = true;
                        }

                        else
                        {
                            // The neighbour now carries the same segment as the current tile and
                            // is queued to spread further.
                            Set(neighborId, showUp);
                            fillQueue.Enqueue(showUp.RoadDistance, neighborId);
                        }
                    }

                    // The current tile is split while wider than MIN_SIZE. Once it is that small,
                    // contesting neighbours that are still wider are split instead, so borders end
                    // at MIN_SIZE resolution.
                    if (mustSplit)
                    {
                        BoundingBox bbox = CalcBoundingBox(item.Value, tile.Parent);
                        if (bbox.Width > MIN_SIZE)
                        {
                            // The tile is owned (checked on dequeue), so Split reinserts its
                            // segments before PullZone refills the empty children.
                            Split(item.Value, bbox);
                            tile = Get(item.Value);
                            PullZone(tile.Northwest, fillQueue);
                            PullZone(tile.Northeast, fillQueue);
                            PullZone(tile.Southwest, fillQueue);
                            PullZone(tile.Southeast, fillQueue);
                        }
                        else // Split neighbors
                        {
                            foreach (uint neighborId in NeighborLeaves(item.Value))
                            {
                                TileDescription neighbor = Get(neighborId);
                                // Only neighbours with a different owner or zone are split; leaves
                                // of the same claim are left whole.
                                if ((neighbor.Owner == tile.Owner) && (neighbor.Zone == tile.Zone)) continue;
                                BoundingBox nbbox = CalcBoundingBox(neighborId, neighbor.Parent);
                                if (nbbox.Width <= MIN_SIZE) continue;
                                Split(neighborId, nbbox);
                                neighbor = Get(neighborId);
                                PullZone(neighbor.Northwest, fillQueue);
                                PullZone(neighbor.Northeast, fillQueue);
                                PullZone(neighbor.Southwest, fillQueue);
                                PullZone(neighbor.Southeast, fillQueue);
                            }
                        }
                    }
                }
            }
            finally
            {
                progressParam.FireReset();
            }

        }

        /// <summary>
        /// Refills a freshly split child and requeues its surroundings. A hit child is queued as it
        /// stands; an empty child takes the best in-range claim among its neighbours' segments.
        /// </summary>
        private void PullZone(uint tileId, PriorityQueue<float, uint> fillQueue)
        {
            TileDescription tile = Get(tileId);
            // A hit child already holds a segment claim. It and all its neighbours are queued so
            // that the flood fill re-spreads across the new boundaries.
            if (tile.Hit)
            {
                fillQueue.Enqueue(tile.RoadDistance, tileId);
                foreach (uint neighborId in NeighborLeaves(tileId))
                {
                    TileDescription neighbor = Get(neighborId);
                    fillQueue.Enqueue(neighbor.RoadDistance, neighborId);
                }
                return;
            }

            BoundingBox bbox = CalcBoundingBox(tileId, tile.Parent);
            Point hit = new Point(bbox.LongCenter, bbox.LatCenter);
            // The child's own record is the starting point, so a neighbour's claim is stored only
            // if it compares lower than what the child already has.
            TileDescription best = tile;
            bool found = false;
            {
                // One scratch record is reused for every neighbour. Assigning it to best copies
                // the struct, so later changes don't alter the chosen claim.
                TileDescription showUp = NewLeafTile(tile.Parent);
                foreach (uint neihborId in NeighborLeaves(tileId))
                {
                    TileDescription neighbor = Get(neihborId);
                    // Every neighbour is requeued with its current distance, empty ones included;
                    // dequeue then drops the empty ones through the owner check.
                    fillQueue.Enqueue(neighbor.RoadDistance, neihborId);
                    if (neighbor.Owner != ushort.MaxValue)
                    {
                        float partial;
                        showUp.RoadDistance = GeometryTools.SegmentDistance(neighbor.P, neighbor.Q, hit, out partial) / _crawlSpeed * 60;
                        StreetSegmentGeoIndex.Record segment = _segments.Get(neighbor.P, neighbor.Q, neighbor.Owner, neighbor.Zone);
                        showUp.BaseDistance = segment.EndDistance * partial + segment.StartDistance * (1 - partial);

                        // Claims beyond _maxDist are not considered for this child.
                        if (showUp.TotalDistance > _maxDist)
                            continue;

                        showUp.P = neighbor.P;
                        showUp.Q = neighbor.Q;
                        showUp.Owner = neighbor.Owner;
                        showUp.Zone = neighbor.Zone;

                        if (showUp.CompareTo(best) < 0)
                        {
                            best = showUp;
                            found = true;
                        }
                    }
                }

                if (found)
                    Set(tileId, best);

                // The child is queued even when nothing was found. If it is still empty, dequeue
                // skips it.
                fillQueue.Enqueue(best.RoadDistance, tileId);
            }
        }

        /// <summary>
        /// Rebuilds a tile's box by walking parent links to the root and applying the quadrant
        /// formulas on the way down, reading one record per level.
        /// </summary>
        private BoundingBox CalcBoundingBox(uint tileId, uint parentId)
        {
            if (tileId == 0)
                return new BoundingBox(-180000000, -90000000, 180000000, 90000000);

            TileDescription parent = Get(parentId);
            BoundingBox pbbox = CalcBoundingBox(parentId, parent.Parent);

            // These formulas must match the ones used in AddSegment and EnqueueForFloodFill, or
            // boxes and centres would shift.
            if (parent.Northwest == tileId)
                return new BoundingBox(pbbox.West, pbbox.LatCenter + 1, pbbox.LongCenter, pbbox.North);

            if (parent.Northeast == tileId)
                return new BoundingBox(pbbox.LongCenter + 1, pbbox.LatCenter + 1, pbbox.East, pbbox.North);

            if (parent.Southwest == tileId)
                return new BoundingBox(pbbox.West, pbbox.South, pbbox.LongCenter, pbbox.LatCenter);

            // parent.Southeast == tileId
            return new BoundingBox(pbbox.LongCenter + 1, pbbox.South, pbbox.East, pbbox.LatCenter);
        }

        /// <summary>
        /// Recursively visits every leaf below tileId and queues those with an owner at their
        /// current RoadDistance.
        /// </summary>
        private void EnqueueForFloodFill(uint tileId, BoundingBox bbox, PriorityQueue<float, uint> fillQueue)
        {
            TileDescription tile = Get(tileId);
            if (tile.IsLeaf)
            {
                if (tile.Owner != ushort.MaxValue)
                    fillQueue.Enqueue(tile.RoadDistance, tileId);
            }
            else
            {
                BoundingBox nw = new BoundingBox(bbox.West, bbox.LatCenter + 1, bbox.LongCenter, bbox.North);
                BoundingBox ne = new BoundingBox(bbox.LongCenter + 1, bbox.LatCenter + 1, bbox.East, bbox.North);
                BoundingBox sw = new BoundingBox(bbox.West, bbox.South, bbox.LongCenter, bbox.LatCenter);
                BoundingBox se = new BoundingBox(bbox.LongCenter + 1, bbox.South, bbox.East, bbox.LatCenter);

                EnqueueForFloodFill(tile.Northwest, nw, fillQueue);
                EnqueueForFloodFill(tile.Northeast, ne, fillQueue);
                EnqueueForFloodFill(tile.Southwest, sw, fillQueue);
                EnqueueForFloodFill(tile.Southeast, se, fillQueue);
            }
        }

        /// <summary>
        /// Scans every allocated slot and returns one rectangle for each leaf held by the given
        /// owner and zone. Adjacent rectangles are not merged.
        /// </summary>
        internal Point[][] GetOutline(ushort ownerCode, ushort zone)
        {
            List<Point[]> outlines = new List<Point[]>();

            for (uint i = 0; i < _nextTileIndex; i++)
            {
                TileDescription tile = Get(i);
                // IsLeaf is checked first because on a node the Owner and Zone bytes hold child
                // indices.
                if (tile.IsLeaf && (tile.Owner == ownerCode) && (tile.Zone == zone))
                {
                    BoundingBox bbox = CalcBoundingBox(i, tile.Parent);
                    // Corners are listed NW, NE, SE, SW. East and North are extended by 1 so that
                    // the rectangle covers the last column and row of the box and adjacent tiles
                    // share edges.
                    outlines.Add(new Point[]
                     {new Point(bbox.West, bbox.North+1),
                      new Point(bbox.East+1, bbox.North+1),
                      new Point(bbox.East+1, bbox.South  ),
                      new Point(bbox.West,   bbox.South  )});
                }
            }

            return outlines.ToArray();
        }

        /// <summary>
        /// Links the stored horizontal and vertical edge runs into closed rings. Each ring starts
        /// at the lowest x still present and alternates vertical and horizontal moves until it
        /// returns to its starting point.
        /// </summary>
        private List<Point[]> BuildOutline(Dictionary<int, LineGrid.LineAggregator> horizLines, Dictionary<int, LineGrid.LineAggregator> vertLines)
        {
            foreach (LineGrid.LineAggregator a in vertLines.Values)
                a.CleanUp();

            foreach (LineGrid.LineAggregator a in horizLines.Values)
                a.CleanUp();

            List<Point[]> returnValue = new List<Point[]>();

            // Each ring removes the points it uses, and emptied aggregators are removed from both
            // dictionaries, so the loop ends once every vertical run has been consumed.
            while (vertLines.Count > 0)
            {
                List<Point> railway = new List<Point>();
                Point location = new Point();
                location.X = int.MaxValue;
                // Starts at the smallest remaining x, at the first point stored on that line.
                foreach (int key in vertLines.Keys)
                        location.X = Math.Min(location.X, key);                  

                location.Y = vertLines[location.X].Points.Keys[0].Position;

                bool traverseDirection = true; // on vertical lines, true = up, false = down
                while (true)
                {
                    railway.Add(location);

                    LineGrid.LineAggregator aggregator = vertLines[location.X];
                    bool wasUpDownYet;
                    // On a vertical line an OutRight point pairs with the key after it and an
                    // OutLeft point with the key before it. Whichever form is present at the
                    // current y gives the other end.
                    if (traverseDirection)
                    {
                        LineGrid.LineAggregator.DirectedPoint pair = new LineGrid.LineAggregator.DirectedPoint();
                        pair.Position = location.Y;
                        pair.Direction = LineGrid.LineAggregator.DirectedPointDirection.OutRight;
                        if (aggregator.Points.ContainsKey(pair))
                        {
                            int index = aggregator.Points.IndexOfKey(pair);
                            location.Y = aggregator.Points.Keys[index + 1].Position;
                            // The higher index is removed first so that the lower index still
                            // points at the right entry.
                            aggregator.Points.RemoveAt(index + 1);
                            aggregator.Points.RemoveAt(index);

                            wasUpDownYet = false; //to right
                        }
                        else
                        {
                            pair.Direction = LineGrid.LineAggregator.DirectedPointDirection.OutLeft;
                            int index = aggregator.Points.IndexOfKey(pair);
                            location.Y = aggregator.Points.Keys[index - 1].Position;
                            aggregator.Points.RemoveAt(index);
                            aggregator.Points.RemoveAt(index - 1);

                            wasUpDownYet = true; //to left
                        }

                    }
                    else
                    {
                        LineGrid.LineAggregator.DirectedPoint pair = new LineGrid.LineAggregator.DirectedPoint();
                        pair.Position = location.Y;
                        pair.Direction = LineGrid.LineAggregator.DirectedPointDirection.OutLeft;
                        if (aggregator.Points.ContainsKey(pair))
                        {
                            int index = aggregator.Points.IndexOfKey(pair);
                            location.Y = aggregator.Points.Keys[index - 1].Position;
                            aggregator.Points.RemoveAt(index);
                            aggregator.Points.RemoveAt(index - 1);

                            wasUpDownYet = true; //to left
                        }
                        else
                        {
                            pair.Direction = LineGrid.LineAggregator.DirectedPointDirection.OutRight;
                            int index = aggregator.Points.IndexOfKey(pair);
                            location.Y = aggregator.Points.Keys[index + 1].Position;
                            aggregator.Points.RemoveAt(index + 1);
                            aggregator.Points.RemoveAt(index);

                            wasUpDownYet = false; //to right
                        }
                    }

                    // A vertical line with no points left is dropped so that it is not chosen as a
                    // starting line again.
                    if (aggregator.Empty)
                        vertLines.Remove(location.X);

                    railway.Add(location);

                    // The horizontal run is taken at the y just reached, and wasUpDownYet picks
                    // whether its partner lies before or after the current x.
                    aggregator = horizLines[location.Y];

                    if (wasUpDownYet)
                    {
                        LineGrid.LineAggregator.DirectedPoint pair = new LineGrid.LineAggregator.DirectedPoint();
                        pair.Position = location.X;
                        pair.Direction = LineGrid.LineAggregator.DirectedPointDirection.OutLeft;
                        if (aggregator.Points.ContainsKey(pair))
                        {
                            int index = aggregator.Points.IndexOfKey(pair);
                            location.X = aggregator.Points.Keys[index - 1].Position;
                            aggregator.Points.RemoveAt(index);
                            aggregator.Points.RemoveAt(index - 1);

                            traverseDirection = true; // drive up
                        }
                        else
                        {
                            pair.Direction = LineGrid.LineAggregator.DirectedPointDirection.OutRight;
                            int index = aggregator.Points.IndexOfKey(pair);
                            location.X = aggregator.Points.Keys[index + 1].Position;
                            aggregator.Points.RemoveAt(index + 1);
                            aggregator.Points.RemoveAt(index);

                            traverseDirection = false; // drive down
                        }
                    }
                    else
                    {
                        LineGrid.LineAggregator.DirectedPoint pair = new LineGrid.LineAggregator.DirectedPoint();
                        pair.Position = location.X;
                        pair.Direction = LineGrid.LineAggregator.DirectedPointDirection.OutRight;

                        if (aggregator.Points.ContainsKey(pair))
                        {
                            int index = aggregator.Points.IndexOfKey(pair);
                            location.X = aggregator.Points.Keys[index + 1].Position;
                            aggregator.Points.RemoveAt(index + 1);
                            aggregator.Points.RemoveAt(index);

                            traverseDirection = false; // drive down
                        }
                        else
                        {
                            pair.Direction = LineGrid.LineAggregator.DirectedPointDirection.OutLeft;
                            int index = aggregator.Points.IndexOfKey(pair);
                            location.X = aggregator.Points.Keys[index - 1].Position;
                            aggregator.Points.RemoveAt(index);
                            aggregator.Points.RemoveAt(index - 1);

                            traverseDirection = true; // drive up
                        }
                    }

                    if (aggregator.Empty)
                        horizLines.Remove(location.Y);

                    // The ring closes when a horizontal move lands on its first point. That point
                    // isn't added again, so each corner appears once.
                    if ((location.X == railway[0].X) && (location.Y == railway[0].Y))
                        break;
                }

                returnValue.Add(railway.ToArray());
            }
            return returnValue;
        }

        /// <summary>
        /// Adds the four edges of a tile's box, using the same +1 extension as GetOutline, in one
        /// rotation: up the left side, right along the top, down the right side, left along the
        /// bottom. An edge shared with an already marked neighbour is therefore added in the
        /// opposite direction.
        /// </summary>
        private void MarkTileForOutline(uint tileId, uint parentId, Dictionary<int, LineGrid.LineAggregator> horizLines, Dictionary<int, LineGrid.LineAggregator> vertLines)
        {
            BoundingBox bbox = CalcBoundingBox(tileId, parentId);
            int topY = bbox.North + 1;
            int botY = bbox.South;
            int leftX = bbox.West;
            int rightX = bbox.East + 1;

            if (!horizLines.ContainsKey(topY)) horizLines.Add(topY, new LineGrid.LineAggregator());
            if (!horizLines.ContainsKey(botY)) horizLines.Add(botY, new LineGrid.LineAggregator());

            if (!vertLines.ContainsKey(leftX)) vertLines.Add(leftX, new LineGrid.LineAggregator());
            if (!vertLines.ContainsKey(rightX)) vertLines.Add(rightX, new LineGrid.LineAggregator());

            vertLines[leftX].AddLineSegment(botY, topY);
            horizLines[topY].AddLineSegment(leftX, rightX);

            vertLines[rightX].AddLineSegment(topY, botY);
            horizLines[botY].AddLineSegment(rightX, leftX);

            // Aggregators that report Empty after the additions are removed, so only coordinates
            // with remaining edges stay in the dictionaries.
            if (horizLines[topY].Empty) horizLines.Remove(topY);
            if (horizLines[botY].Empty) horizLines.Remove(botY);
            if (vertLines[leftX].Empty) vertLines.Remove(leftX);
            if (vertLines[rightX].Empty) vertLines.Remove(rightX);
        }
    }
}
