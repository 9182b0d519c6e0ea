/*
 * Rasterizes line geometry of several owners and zones into a tile grid kept in the backend cache,
 * spreads those values across neighbouring tiles, and traces the resulting areas back into polygon
 * rings. The constructor sizes the grid from a bounding box plus a margin derived from crawl speed
 * and maximum distance, reserves space for two equally sized grids at the caller's offset, and
 * clears the first. AddSegment, AddVertex and AddLine write candidate tiles that replace stored
 * ones only when TileDescription.CompareTo ranks them lower. FloodFill then runs a Dijkstra-style
 * spread from every owned tile, optionally followed by MakeCompact and a median smoothing that
 * reads from the second grid. GetOutline and GetOutlines collect tile edges in LineAggregator
 * objects, where shared edges cancel, and BuildOutline walks the remaining runs into closed rings,
 * so outlines show spread areas only after FloodFill has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Tiles are addressed by (x, y), with x growing east from _west and y growing north from
    /// _south; each index maps to one fixed-size record in the cache, stored row by row.
    /// </summary>
    public class LineGrid
    {
        /// <summary>
        /// Distance covered per 60 units of road distance; every geodesic distance becomes road
        /// distance as distance / _crawlSpeed * 60, so a distance of 5 at crawl speed 30 gives 10.
        /// </summary>
        float _crawlSpeed;
        /// <summary>
        /// Upper bound on BaseDistance + RoadDistance for tiles claimed in FloodFill, and the scale
        /// for its progress report.
        /// </summary>
        float _maxDist;
        /// <summary>
        /// Set when the constructor used the box's back-side bounds; AddVertex and AddLine then add
        /// 360000000 to negative X values before indexing.
        /// </summary>
        bool _useBackSide;
        /// <summary>
        /// Coordinates of the south-west corner of tile (0, 0), snapped to a multiple of _tileSize
        /// and then moved out by the margin.
        /// </summary>
        int _west, _south;
        /// <summary>
        /// Edge length of one tile in coordinate units; a coordinate falls in tile
        /// floor((coordinate - origin) / _tileSize).
        /// </summary>
        int _tileSize;
        /// <summary>
        /// Tile counts of one grid; the cache holds two grids of _xTiles * _yTiles records each,
        /// the second starting at row _yTiles.
        /// </summary>
        int _xTiles, _yTiles;

        /// <summary>
        /// Cache project and byte offset where this grid's records begin; both grids lie after
        /// _projectOffset, the second directly behind the first.
        /// </summary>
        int _projectID;
        long _projectOffset;
        /// <summary>
        /// Taken from Backend.CacheManager when the grid is built; every Get, Set and block copy
        /// goes through it.
        /// </summary>
        CacheManager _cacheManager;

        /// <summary>
        /// Creates a grid for the bounding box with tileSize and calculates how big a
        /// grid is needed along the lines of different owners with a given crawlspeed
        /// </summary>
        public unsafe LineGrid(BoundingBox bbox, int tileSize, float crawlSpeed, float maxDist, int tempProjectId, ref long offset)
        {
            _tileSize = tileSize;
            _crawlSpeed = crawlSpeed;
            _maxDist = maxDist;

            // use average lat to not scatter extra tiles all about the place
            double latAverage = Math.Cos(Math.PI * bbox.LatCenter / 180 / 1000000);
            // Reach within _maxDist at the crawl speed, the inverse of the road-distance
            // conversion: speed 60 and maximum 10 give 10.
            float dist = (crawlSpeed * maxDist) / 60;
            // Turns that reach into coordinate units along a parallel at the average latitude; the
            // same count is used for rows and columns.
            double pixels = dist / latAverage / 6378.1372070312500 / Math.PI * (180 * 1000000);
            // Margin in whole tiles, rounded up, so 4500 units with tiles of 1000 give 5.
            int margin = (int)Math.Ceiling(pixels / _tileSize);
            // HACK: This shouldn't happen, but in rare cases it would
            margin = Math.Min(margin, 100);


            // make the grid a little larger than necessary
            _south = (int)(tileSize * Math.Floor((double)bbox.South / (double)tileSize));
            // South is snapped down and north up to tile multiples before the margin is added on
            // both sides: south 12345, north 15678, tiles of 1000 and margin 5 give _south 7000
            // and 4 + 10 = 14 rows.
            int north = (int)(tileSize * Math.Ceiling((double)bbox.North / (double)tileSize));
            _south -= tileSize * margin;
            _yTiles = (north - _south) / tileSize + 2 * margin;

            int east;
            int west;
            // When the box reports SmallerFromBack its BackWest and BackEast bounds are used, and
            // _useBackSide makes later points shift their negative X values into the same range.
            if (bbox.SmallerFromBack)
            {
                _useBackSide = true;
                _west = (int)(tileSize * Math.Floor((double)bbox.BackWest / (double)tileSize));
                east = (int)(tileSize * Math.Ceiling((double)bbox.BackEast / (double)tileSize));
                _xTiles = (east - _west) / tileSize;
            }
            else
            {
                _useBackSide = false;
                _west = (int)(tileSize * Math.Floor((double)bbox.West / (double)tileSize));
                west = (int)(tileSize * Math.Ceiling((double)bbox.East / (double)tileSize));
                _xTiles = (west - _west) / tileSize;
            }
            // The margin is applied to the west edge and to both sides of the column count after
            // either branch.
            _west -= tileSize * margin;
            _xTiles += 2 * margin;

            _cacheManager = Backend.CacheManager;

            _projectID = tempProjectId;
            _projectOffset = offset;
            // Advances the caller's offset past room for two grids, so anything later placed at
            // the new offset does not overlap them; the second grid is the copy used by StoreOld
            // and GetOld.
            offset += 2L * sizeof(TileDescription) * _xTiles * _yTiles;

            // The empty tile has maximum owner and zone and infinite distances, so a hit or any
            // candidate with a finite road distance ranks better than it.
            TileDescription emptyTile = new TileDescription();
            emptyTile.Owner = ushort.MaxValue;
            emptyTile.Zone = ushort.MaxValue;
            emptyTile.RoadDistance = float.PositiveInfinity;
            emptyTile.BaseDistance = float.PositiveInfinity;
            emptyTile.NextPoint = Point.Empty;
            emptyTile.Hit = false;
            // Only the first grid is cleared here; the second is filled by StoreOld before GetOld
            // reads it.
            for (int iy = 0; iy < _yTiles; iy++)
            {
                for (int ix = 0; ix < _xTiles; ix++)
                {
                    Set(ix, iy, emptyTile);
                }
            }
        }

        /// <summary>
        /// Derived from the snapped, margin-extended origin and the tile counts, so it is larger
        /// than the box given to the constructor.
        /// </summary>
        public BoundingBox BoundingBox
        {
            get
            {
                return new BoundingBox(_west, _south, _west + (_xTiles + 1) * _tileSize, _south + (_yTiles + 1) * _tileSize);
            }
        }

        /// <summary>
        /// Gets the values of a Pixel/TileDescription at index
        /// </summary>
        /// <param name="x">x-index of the Pixel</param>
        /// <param name="y">y-index of the Pixel</param>
        private unsafe TileDescription Get(int x, int y)
        {
            TileDescription value = new TileDescription();
            // Reads one record at index y * _xTiles + x; the byte offset is computed in long so
            // large grids stay in range. Indices are not checked, so callers keep x below _xTiles,
            // and y at or above _yTiles reaches the second grid.
            _cacheManager.ReadTo(_projectID, _projectOffset + (long)sizeof(TileDescription) * (y * _xTiles + x), &value, sizeof(TileDescription));
            return value;
        }


        /// <summary>
        /// Gets the second (old) Grid which is the same as calling Get(x, y + _hieght) 
        /// Only use on first grid creation and in stacking mode.
        /// </summary>
        /// <param name="x">x-index of the Pixel</param>
        /// <param name="y">y-index of the Pixel</param>
        private TileDescription GetOld(int x, int y)
        {
            // Row offset _yTiles lands exactly on the copy written by StoreOld, because both grids
            // share the same row width.
            return Get(x, y + _yTiles);
        }


        private unsafe void Set(int x, int y, TileDescription value)
        {
            TileDescription tempValue = value;
            // Writes at the same row-major index that Get reads, copying the packed struct bytes.
            _cacheManager.WriteFrom(_projectID, _projectOffset + (long)sizeof(TileDescription) * (y * _xTiles + x), &tempValue, sizeof(TileDescription));
        }


        /// <summary>
        /// Copies the first Grid to the second anticipating smoothing. 
        /// Do not use in Stacking mode.
        /// </summary>
        private unsafe void StoreOld()
        {
            // Copies all _xTiles * _yTiles records of the first grid onto the second in one block,
            // so smoothing reads tiles as they were before any were overwritten.
            _cacheManager.BlockCopy(_projectID, _projectOffset, _projectID, _projectOffset + (long)sizeof(TileDescription) * _xTiles * _yTiles, (long)sizeof(TileDescription) * _xTiles * _yTiles, false);
        }

        /// <summary>
        /// Rasterizes a line representing the given distances in this linegrid
        /// </summary>
        /// <param name="lineSegment">The array containing the points for the line.</param>
        /// <param name="ownerCode">The owner of the given territory</param>
        /// <param name="zone">The zone of the given territory</param>
        /// <param name="startDistance">The distance to the first point</param>
        /// <param name="endDistance">The distance to the last point</param>
        /// <param name="zoneStart">The lowest distance of the points to add</param>
        /// <param name="zoneEnd">The highest distance of the points to add</param>
        public void AddSegment(Point[] lineSegment, ushort ownerCode, ushort zone, float startDistance, float endDistance, float zoneStart, float zoneEnd)
        {
            // The segment's range [startDistance, endDistance] must overlap the wanted band; a
            // segment from 2 to 5 with zoneStart 5 is skipped because the test uses >=.
            if (zoneStart >= endDistance || zoneEnd <= startDistance)
            {
                return;
            }

            // The segment's box decides which tiles it can touch; its own back-side bounds are
            // used when that box reports SmallerFromBack.
            BoundingBox lineBB = new BoundingBox(lineSegment);

            int west = lineBB.SmallerFromBack ? lineBB.BackWest : lineBB.West;
            int east = lineBB.SmallerFromBack ? lineBB.BackEast : lineBB.East;

            // find the tiles the BB spans
            int ixFrom = (int)Math.Floor((double)(west - _west) / (double)_tileSize);
            // Tile columns are the half-open range [ixFrom, ixTo); a segment wholly east or west
            // of the grid is dropped, otherwise the range is clamped. The +1 keeps the tile that
            // starts exactly at the east coordinate, e.g. an east edge 1000 units past _west with
            // tiles of 1000 gives ixTo 2.
            if (ixFrom >= _xTiles)
            {
                return;
            }
            ixFrom = Math.Max(ixFrom, 0);
            int ixTo = (int)Math.Ceiling((double)(east + 1 - _west) / (double)_tileSize);
            if (ixTo <= 0)
            {
                return;
            }
            ixTo = Math.Min(ixTo, _xTiles);

            // Rows are clipped the same way as columns.
            int iyFrom = (int)Math.Floor((double)(lineBB.South - _south) / (double)_tileSize);
            if (iyFrom >= _yTiles)
            {
                return;
            }
            iyFrom = Math.Max(iyFrom, 0);
            int iyTo = (int)Math.Ceiling((double)(lineBB.North + 1 - _south) / (double)_tileSize);
            if (iyTo <= 0)
            {
                return;
            }
            iyTo = Math.Min(iyTo, _yTiles);


            // A segment whose clipped box covers at most one tile in each direction is written to
            // that single tile, without densifying or per-vertex work.
            if (ixTo - ixFrom <= 1 && iyTo - iyFrom <= 1)
            {
                TileDescription oldValue = Get(ixFrom, iyFrom);
                TileDescription value = new TileDescription();
                value.Owner = ownerCode;
                value.Zone = zone;
                // A single-tile segment takes the mean of its end distances, so 4 and 6 give 5.
                value.BaseDistance = (startDistance + endDistance) / 2;
                value.RoadDistance = 0;
                value.Hit = true;
                // This first candidate uses road distance 0, the best it can have; if even that
                // does not rank below the stored tile, the nearest-vertex search is skipped.
                if (value.ZoneCompareTo(oldValue) >= 0)
                {
                    return;
                }

                // Inclusive tile corners, one unit short of the next tile's origin.
                BoundingBox tileBB = new BoundingBox(
                    ixFrom * _tileSize + _west, iyFrom * _tileSize + _south,
                    ixFrom * _tileSize + _west + _tileSize - 1, iyFrom * _tileSize + _south + _tileSize - 1);

                Point tileCenter = tileBB.Center;

                float minDist = float.PositiveInfinity;
                Point nextPoint = Point.Empty;

                // The segment vertex nearest the tile center becomes NextPoint, and its distance,
                // turned into road distance, replaces the 0 used above.
                foreach (Point segmentPoint in lineSegment)
                {
                    float dist = GeometryTools.GeoDistance(segmentPoint, tileCenter);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        nextPoint = segmentPoint;
                    }
                }

                value.RoadDistance = minDist / _crawlSpeed * 60f;
                value.NextPoint = nextPoint;
                value.Hit = true;

                // Compared again, because the real road distance may now lose to the stored tile.
                if (value.ZoneCompareTo(oldValue) < 0)
                {
                    Set(ixFrom, iyFrom, value);
                }

                return;
            }

            // Densified so consecutive vertices are at most a quarter tile apart on either axis,
            // since this overload writes vertices, not lines.
            lineSegment = ImproveResolution(lineSegment);

            // Each vertex gets a distance interpolated along the line between startDistance and
            // endDistance.
            float[] distances = CalcDistances(lineSegment, startDistance, endDistance);

            for (int i = 0; i < lineSegment.Length; i++)
            {
                // Only vertices whose distance lies inside the band, ends included, are written;
                // the rest of the segment leaves the grid unchanged.
                if (distances[i] >= zoneStart && distances[i] <= zoneEnd)
                {
                    AddVertex(lineSegment[i], ownerCode, zone, distances[i]);
                }
            }
        }

        /// <summary>
        /// Walks the geodesic length along the line and maps it linearly onto [startDistance,
        /// endDistance]: legs of 1 and 3 with start 10 and end 18 give cumulative 0, 1, 4, factor 8
        /// / 4 = 2 and values 10, 12, 18. With a non-zero total length the first value equals
        /// startDistance and the last endDistance.
        /// </summary>
        private float[] CalcDistances(Point[] lineSegment, float startDistance, float endDistance)
        {
            float[] distances = new float[lineSegment.Length];
            for (int i = 1; i < lineSegment.Length; i++)
            {
                distances[i] = distances[i - 1] + GeometryTools.GeoDistance(lineSegment[i - 1], lineSegment[i]);
            }

            float factor = (endDistance - startDistance) / distances[distances.Length - 1];
            for (int i = 0; i < lineSegment.Length; i++)
            {
                distances[i] = distances[i] * factor + startDistance;
            }

            return distances;
        }


        /// <summary>
        /// Writes one point into the tile containing it, ranked by CompareTo against the stored
        /// tile; points outside the grid are ignored. NextPoint is the point itself, and
        /// RoadDistance is its distance to the tile center turned into road distance.
        /// </summary>
        public void AddVertex(Point p, ushort ownerCode, ushort zone, float distance)
        {
            // Matches the back-side X range chosen in the constructor.
            if (_useBackSide && p.X < 0)
            {
                p.X += 360000000;
            }

            // determine the tile index
            int ix = (int)Math.Floor((double)(p.X - _west) / (double)_tileSize);
            // Floor keeps points just west or south of the origin at index -1, so the checks below
            // reject them instead of truncating them into tile 0.
            int iy = (int)Math.Floor((double)(p.Y - _south) / (double)_tileSize);
            // Computed before the bounds checks but only used once the index is known to be inside
            // the grid.
            Point tileCenter = new Point(_west + ix * _tileSize + _tileSize / 2, _south + iy * _tileSize + _tileSize / 2);


            if (ix < 0)
            {
                return;
            }
            if (ix >= _xTiles)
            {
                return;
            }
            if (iy < 0)
            {
                return;
            }
            if (iy >= _yTiles)
            {
                return;
            }

            // and modify the point if it has got a better value
            TileDescription oldValue = Get(ix, iy);
            TileDescription value = new TileDescription();
            value.Owner = ownerCode;
            value.Zone = zone;
            value.BaseDistance = distance;
            value.NextPoint = p;
            value.Hit = true;
            // With Hit set, CompareTo ranks this point against other hits by zone, then
            // BaseDistance, then RoadDistance, then owner.
            value.RoadDistance = GeometryTools.GeoDistance(p, tileCenter) / _crawlSpeed * 60f;
            // Strictly lower wins, so on a full tie the tile written first keeps its place.
            if (value.ZoneCompareTo(oldValue) < 0)
            {
                Set(ix, iy, value);
            }
        }


        /// <summary>
        /// Rasterizes a line representing the given distance in this linegrid
        /// </summary>
        /// <param name="lineSegment">The array containing the points for the line.</param>
        /// <param name="ownerCode">The owner of the given territory</param>
        /// <param name="zone">The zone of the given territory</param>
        /// <param name="distance">The base distance for all points in linesegment</param>
        public void AddSegment(Point[] lineSegment, ushort ownerCode, ushort zone, float distance)
        {
            // get the bounding box of the line segment to determine where it maps to in this lineGrid
            BoundingBox lineBB = new BoundingBox(lineSegment);

            // Same tile clipping and single-tile shortcut as the banded overload, except that
            // every tile receives the one given distance.
            int west = lineBB.SmallerFromBack ? lineBB.BackWest : lineBB.West;
            int east = lineBB.SmallerFromBack ? lineBB.BackEast : lineBB.East;

            // find the tiles the BB spans
            int ixFrom = (int)Math.Floor((double)(west - _west) / (double)_tileSize);
            if (ixFrom >= _xTiles)
            {
                return;
            }
            ixFrom = Math.Max(ixFrom, 0);
            int ixTo = (int)Math.Ceiling((double)(east + 1 - _west) / (double)_tileSize);
            if (ixTo <= 0)
            {
                return;
            }
            ixTo = Math.Min(ixTo, _xTiles);

            int iyFrom = (int)Math.Floor((double)(lineBB.South - _south) / (double)_tileSize);
            if (iyFrom >= _yTiles)
            {
                return;
            }
            iyFrom = Math.Max(iyFrom, 0);
            int iyTo = (int)Math.Ceiling((double)(lineBB.North + 1 - _south) / (double)_tileSize);
            if (iyTo <= 0)
            {
                return;
            }
            iyTo = Math.Min(iyTo, _yTiles);

            // As in the banded overload, road distance 0 is tried first, then the vertex nearest
            // the tile center.
            if (ixTo - ixFrom <= 1 && iyTo - iyFrom <= 1)
            {
                TileDescription oldValue = Get(ixFrom, iyFrom);
                TileDescription value = new TileDescription();
                value.Owner = ownerCode;
                value.Zone = zone;
                value.BaseDistance = distance;
                value.RoadDistance = 0;
                value.Hit = true;
                if (value.ZoneCompareTo(oldValue) >= 0)
                {
                    return;
                }

                BoundingBox tileBB = new BoundingBox(
                    ixFrom * _tileSize + _west, iyFrom * _tileSize + _south,
                    ixFrom * _tileSize + _west + _tileSize - 1, iyFrom * _tileSize + _south + _tileSize - 1);

                Point tileCenter = tileBB.Center;

                float minDist = float.PositiveInfinity;
                Point nextPoint = Point.Empty;

                foreach (Point segmentPoint in lineSegment)
                {
                    float dist = GeometryTools.GeoDistance(segmentPoint, tileCenter);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        nextPoint = segmentPoint;
                    }
                }

                value.RoadDistance = minDist / _crawlSpeed * 60f;
                value.NextPoint = nextPoint;
                value.Hit = true;

                if (value.ZoneCompareTo(oldValue) < 0)
                {
                    Set(ixFrom, iyFrom, value);
                }

                return;
            }

            // this makes sure our gridresolution is the same in all directions.
            lineSegment = ImproveResolution(lineSegment);

            // iterate linesegment
            for (int i = 0; i < lineSegment.Length - 1; i++)
            {
                // Unlike the banded overload, each pair of consecutive vertices is rasterized as a
                // line, so every tile the line crosses is tested.
                AddLine(lineSegment[i], lineSegment[i + 1], ownerCode, zone, distance);
            }
        }


        /// <summary>
        /// If we have some lines, that exceed the gridResolution do add some points to fix it
        /// also handle tricky situations like multi pixel lines
        /// </summary>
        /// <param name="original">The originalArray which contains the distances</param>
        /// <returns>A new Array with new 'connection' points</returns>
        private Point[] ImproveResolution(Point[] original)
        {
            // Stays null until the first long leg, so a line needing no extra points is returned
            // as the same array; once created, the list first receives all earlier points.
            List<Point> newPoints = null;

            // a quarter of the tile size, at least 2
            int minLineDistance = Math.Max(_tileSize / 4, 2);

            for (int i = 1; i < original.Length; i++)
            {
                // Leg length is the larger of the X and Y differences.
                int dother = original[i].X - original[i - 1].X;
                int eother = original[i].Y - original[i - 1].Y;
                int distanceMax = Math.Max(Math.Abs(dother), Math.Abs(eother));

                // Long legs are split into equal parts no longer than minLineDistance: with tiles
                // of 100 the limit is 25, and a leg of dx 60, dy 10 becomes 3 parts, inserting
                // points at offsets (20, 3) and (40, 7) after rounding.
                if (distanceMax > minLineDistance)
                {
                    if (newPoints == null)
                    {
                        newPoints = new List<Point>();
                        for (int j = 0; j < i; j++)
                        {
                            newPoints.Add(original[j]);
                        }
                    }

                    int segmentCnt = (int)Math.Ceiling((1d * distanceMax) / minLineDistance);

                    double dX = (1d * dother) / segmentCnt;
                    double dY = (1d * eother) / segmentCnt;

                    // Only interior points are added here; the leg's end point is added below with
                    // the other original points.
                    for (int j = 1; j < segmentCnt; j++)
                    {
                        int newX = (int)Math.Round(original[i - 1].X + j * dX);
                        int newY = (int)Math.Round(original[i - 1].Y + j * dY);
                        newPoints.Add(new Point(newX, newY));
                    }
                }

                // Each original point after the first is copied once the list exists, keeping the
                // original order.
                if (newPoints != null)
                {
                    newPoints.Add(original[i]);
                }
            }

            if (newPoints != null)
            {
                return newPoints.ToArray();
            }
            else
            {
                return original;
            }
        }


        /// <summary>
        /// Given two points of a line, this method calculates all tiles
        /// that the line spans in the way that all squares have a sharing point with the line
        /// </summary>
        /// <param name="from">The first point</param>
        /// <param name="to">The second point</param>
        /// <param name="ownerCode"></param>
        /// <param name="zone"></param>
        /// <param name="distance"></param>
        private void AddLine(Point from, Point to, ushort ownerCode, ushort zone, float distance)
        {
            // this for behind the back fix
            if (_useBackSide)
            {
                if (from.X < 0)
                {
                    from.X += 360000000;
                }
                if (to.X < 0)
                {
                    to.X += 360000000;
                }
            }

            // Tile range of the pair's box, clamped without an early return; a pair wholly outside
            // the grid leaves an empty range, so the loops below do nothing.
            int ixFrom = (int)Math.Floor((double)(Math.Min(from.X, to.X) - _west) / (double)_tileSize);
            ixFrom = Math.Max(ixFrom, 0);
            int ixTo = (int)Math.Ceiling((double)(Math.Max(from.X, to.X) + 1 - _west) / (double)_tileSize);
            ixTo = Math.Min(ixTo, _xTiles);
            int iyFrom = (int)Math.Floor((double)(Math.Min(from.Y, to.Y) - _south) / (double)_tileSize);
            iyFrom = Math.Max(iyFrom, 0);
            int iyTo = (int)Math.Ceiling((double)(Math.Max(from.Y, to.Y) + 1 - _south) / (double)_tileSize);
            iyTo = Math.Min(iyTo, _yTiles);

            // iterate all potential tiles 
            for (int iy = iyFrom; iy < iyTo; iy++)
            {
                for (int ix = ixFrom; ix < ixTo; ix++)
                {
                    BoundingBox tileBB = new BoundingBox(
                        ix * _tileSize + _west, iy * _tileSize + _south,
                        ix * _tileSize + _west + _tileSize - 1, iy * _tileSize + _south + _tileSize - 1);

                    // Only tiles the line actually crosses are written, not every tile in the box.
                    if (tileBB.OverlapsLine(from, to))
                    {
                        TileDescription oldValue = Get(ix, iy);
                        TileDescription value = new TileDescription();
                        value.Owner = ownerCode;
                        value.Zone = zone;
                        value.BaseDistance = distance;
                        value.NextPoint = from;
                        value.Hit = true;
                        // NextPoint becomes whichever endpoint is nearer the tile center, and
                        // RoadDistance is measured from that endpoint, not from the nearest point
                        // on the line.
                        value.RoadDistance = GeometryTools.GeoDistance(from, tileBB.Center) / _crawlSpeed * 60f;
                        float distanceToTo = GeometryTools.GeoDistance(to, tileBB.Center) / _crawlSpeed * 60f;
                        if (distanceToTo < value.RoadDistance)
                        {
                            value.NextPoint = to;
                            value.RoadDistance = distanceToTo;
                        }

                        if (value.ZoneCompareTo(oldValue) < 0)
                        {
                            Set(ix, iy, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Center of tile (x, y) in coordinates; an odd tile size rounds the half down, so size 5
        /// puts the center 2 units in.
        /// </summary>
        private Point GetCenter(int x, int y)
        {
            return new Point() { X = x * _tileSize + _west + _tileSize / 2, Y = y * _tileSize + _south + _tileSize / 2 };
        }

        /// <summary>
        /// Creates an array of arrays of points which outline the area which belongs to ownerCode and zone starting from a seat.
        /// </summary>
        /// <param name="ownerCode"></param>
        /// <param name="zone"></param>
        /// <returns></returns>
        public Point[][] GetOutline(ushort ownerCode, ushort zone)
        {
            // Edges are keyed by coordinate, horizontal ones by Y and vertical ones by X; each
            // LineAggregator keeps only the ends of edge runs that are not shared by two matching
            // tiles.
            Dictionary<int, LineAggregator> horizLines = new Dictionary<int, LineAggregator>();
            Dictionary<int, LineAggregator> vertLines = new Dictionary<int, LineAggregator>();
            for (int y = 0; y < _yTiles; ++y)
            {
		for (int x = 0; x < _xTiles; ++x)
                {
			TileDescription t = Get(x, y);
			// A tile counts only when both owner and zone match; all such tiles of the grid are
			// outlined, whether or not they touch.
			if (t.Owner == ownerCode && t.Zone == zone) {
				MarkTileForOutline(x, y, horizLines, vertLines);
			}
		}
	}

            // return no Outline if we have an empty Bounding Box
            if (horizLines.Count == 0) return new Point[0][];

            // The collected runs are traced into closed rings of corner points.
            List<Point[]> cummulatedLines = BuildOutline(horizLines, vertLines);
            return cummulatedLines.ToArray();
        }

        /// <summary>
        /// This takes the two horizontal and vertical _lineGroups and built a polyline
        /// from it.
        /// </summary>
        /// <param name="horizLines">All Horizontal Lines</param>
        /// <param name="vertLines">All Vertical Lines</param>
        /// <returns>Some points</returns>
        private List<Point[]> BuildOutline(Dictionary<int, LineAggregator> horizLines, Dictionary<int, LineAggregator> vertLines)
        {
            // CleanUp relabels each aggregator's run ends so the lookups below can tell the start
            // of a run from its end.
            foreach (LineAggregator vertLine in vertLines.Values)
            {
                vertLine.CleanUp();
            }

            foreach (LineAggregator horizLine in horizLines.Values)
            {
                horizLine.CleanUp();
            }

            List<Point[]> cummulatedLines = new List<Point[]>();
            // Each round traces one ring and removes the run ends it uses; rounds continue until
            // no vertical run is left.
            while (vertLines.Count > 0)
            {
                // start with the ownerCode with all west values in it
                List<Point> points = new List<Point>();
                Point p = new Point();
                p.X = Int32.MaxValue;
                // The ring starts on the westmost vertical line at its lowest key, where a run of
                // that line begins.
                foreach (int west in vertLines.Keys)
                {
                    p.X = Math.Min(p.X, west);
                }
                p.Y = vertLines[p.X].Points.Keys[0].Position;
                // vertDirection decides which end type is tried first on the next vertical line;
                // the walk then alternates between vertical and horizontal runs.
                bool vertDirection = true;

                Point oldPoint = p;
                do
                {
                    points.Add(p);

                    oldPoint = p;
                    LineAggregator vertLine = vertLines[p.X];
                    int nextPosition;
                    bool outDir;
                    // From a run's OutRight end the walk moves to the next key, the run's far end;
                    // from an OutLeft end it moves to the previous key. Both ends are removed, and
                    // outDir records which of the two moves was taken.
                    if (vertDirection)
                    {
                        LineAggregator.DirectedPoint search = new LineAggregator.DirectedPoint();
                        search.Position = p.Y;
                        search.Direction = LineAggregator.DirectedPointDirection.OutRight;
                        // After CleanUp every key is OutRight or OutLeft, and DirectedPoint tells
                        // these two apart at one position, so ContainsKey shows which end of a run
                        // p.Y is.
                        if (vertLine.Points.ContainsKey(search))
                        {
                            int outValueIndex = vertLine.Points.IndexOfKey(search);
                            p.Y = vertLine.Points.Keys[outValueIndex + 1].Position;
                            vertLine.Points.RemoveAt(outValueIndex + 1);
                            vertLine.Points.RemoveAt(outValueIndex);
                            outDir = false;
                        }
                        else
                        {
                            search.Direction = LineAggregator.DirectedPointDirection.OutLeft;
                            int outValueIndex = vertLine.Points.IndexOfKey(search);
                            p.Y = vertLine.Points.Keys[outValueIndex - 1].Position;
                            vertLine.Points.RemoveAt(outValueIndex);
                            vertLine.Points.RemoveAt(outValueIndex - 1);
                            outDir = true;
                        }
                    }
                    else
                    {
                        // With the opposite preference the OutLeft end is tried first; otherwise
                        // the steps are the same.
                        LineAggregator.DirectedPoint search = new LineAggregator.DirectedPoint();
                        search.Position = p.Y;
                        search.Direction = LineAggregator.DirectedPointDirection.OutLeft;
                        if (vertLine.Points.ContainsKey(search))
                        {
                            int outValueIndex = vertLine.Points.IndexOfKey(search);
                            p.Y = vertLine.Points.Keys[outValueIndex - 1].Position;
                            vertLine.Points.RemoveAt(outValueIndex);
                            vertLine.Points.RemoveAt(outValueIndex - 1);
                            outDir = true;
                        }
                        else
                        {
                            search.Direction = LineAggregator.DirectedPointDirection.OutRight;
                            int outValueIndex = vertLine.Points.IndexOfKey(search);
                            p.Y = vertLine.Points.Keys[outValueIndex + 1].Position;
                            vertLine.Points.RemoveAt(outValueIndex + 1);
                            vertLine.Points.RemoveAt(outValueIndex);
                            outDir = false;
                        }
                    }

                    // Lines with no runs left are dropped, which lets the outer loop end once
                    // every vertical run is used.
                    if (vertLine.Empty)
                    {
                        vertLines.Remove(p.X);
                    }

                    // Between corners a point is added at every tile step, so a run from Y 1000 to
                    // 4000 with tiles of 1000 adds 2000 and 3000.
                    if (oldPoint.Y < p.Y)
                    {
                        for (int i = oldPoint.Y + _tileSize; i < p.Y; i += _tileSize)
                        {
                            points.Add(new Point(p.X, i));
                        }
                    }
                    else
                    {
                        for (int i = oldPoint.Y - _tileSize; i > p.Y; i -= _tileSize)
                        {
                            points.Add(new Point(p.X, i));
                        }
                    }
                    points.Add(p);
                    oldPoint = p;

                    // The horizontal line at the new Y is followed the same way, trying a westward
                    // run first when outDir is set and an eastward one otherwise; a westward move
                    // makes the next vertical step prefer OutRight.
                    LineAggregator horizLine = horizLines[p.Y];
                    if (outDir)
                    {
                        LineAggregator.DirectedPoint search = new LineAggregator.DirectedPoint();
                        search.Position = p.X;
                        search.Direction = LineAggregator.DirectedPointDirection.OutLeft;
                        if (horizLine.Points.ContainsKey(search))
                        {
                            int outValueIndex = horizLine.Points.IndexOfKey(search);
                            p.X = horizLine.Points.Keys[outValueIndex - 1].Position;
                            horizLine.Points.RemoveAt(outValueIndex);
                            horizLine.Points.RemoveAt(outValueIndex - 1);
                            vertDirection = true;
                        }
                        else
                        {
                            search.Direction = LineAggregator.DirectedPointDirection.OutRight;
                            int outValueIndex = horizLine.Points.IndexOfKey(search);
                            p.X = horizLine.Points.Keys[outValueIndex + 1].Position;
                            horizLine.Points.RemoveAt(outValueIndex + 1);
                            horizLine.Points.RemoveAt(outValueIndex);
                            vertDirection = false;
                        }
                    }
                    else
                    {
                        LineAggregator.DirectedPoint search = new LineAggregator.DirectedPoint();
                        search.Position = p.X;
                        search.Direction = LineAggregator.DirectedPointDirection.OutRight;
                        if (horizLine.Points.ContainsKey(search))
                        {
                            int outValueIndex = horizLine.Points.IndexOfKey(search);
                            p.X = horizLine.Points.Keys[outValueIndex + 1].Position;
                            horizLine.Points.RemoveAt(outValueIndex + 1);
                            horizLine.Points.RemoveAt(outValueIndex);
                            vertDirection = false;
                        }
                        else
                        {
                            search.Direction = LineAggregator.DirectedPointDirection.OutLeft;
                            int outValueIndex = horizLine.Points.IndexOfKey(search);
                            p.X = horizLine.Points.Keys[outValueIndex - 1].Position;
                            horizLine.Points.RemoveAt(outValueIndex);
                            horizLine.Points.RemoveAt(outValueIndex - 1);
                            vertDirection = true;
                        }
                    }

                    if (horizLine.Empty)
                    {
                        horizLines.Remove(p.Y);
                    }

                    if (oldPoint.X < p.X)
                    {
                        for (int i = oldPoint.X + _tileSize; i < p.X; i += _tileSize)
                        {
                            points.Add(new Point(i, p.Y));
                        }
                    }
                    else
                    {
                        for (int i = oldPoint.X - _tileSize; i > p.X; i -= _tileSize)
                        {
                            points.Add(new Point(i, p.Y));
                        }
                    }
                } while (p.X != points[0].X || p.Y != points[0].Y);
                cummulatedLines.Add(points.ToArray());
            }
            return cummulatedLines;
        }

        /// <summary>
        /// Trys to differentiate all Lines into horizontal and vertical lines.
        /// </summary>
        /// <param name="x">The tile X coordinate</param>
        /// <param name="y">The tile Y Coordinate</param>
        /// <param name="horizLines">All Horizontal Lines</param>
        /// <param name="vertLines">All Vertical Lines</param>
        private void MarkTileForOutline(int x, int y, Dictionary<int, LineAggregator> horizLines, Dictionary<int, LineAggregator> vertLines)
        {
            // Corner coordinates of the tile; top and right equal the next tile's bottom and left,
            // which is why neighbouring tiles share dictionary keys.
            int left = x * _tileSize + _west;
            int right = left + _tileSize;
            int bottom = y * _tileSize + _south;
            int top = bottom + _tileSize;

            if (!horizLines.ContainsKey(top))
            {
                horizLines.Add(top, new LineAggregator());
            }

            if (!horizLines.ContainsKey(bottom))
            {
                horizLines.Add(bottom, new LineAggregator());
            }

            if (!vertLines.ContainsKey(left))
            {
                vertLines.Add(left, new LineAggregator());
            }

            if (!vertLines.ContainsKey(right))
            {
                vertLines.Add(right, new LineAggregator());
            }

            // Edges are added clockwise with north up: up the west side, east along the top, down
            // the east side, west along the bottom. An edge shared with a tile marked earlier runs
            // the opposite way there, so its ends cancel inside LineAggregator.
            vertLines[left].AddLineSegment(bottom, top);

            horizLines[top].AddLineSegment(left, right);

            vertLines[right].AddLineSegment(top, bottom);

            horizLines[bottom].AddLineSegment(right, left);

            // Aggregators emptied by cancellation are removed, so the dictionaries hold only lines
            // with outline left on them.
            if (horizLines[top].Empty)
            {
                horizLines.Remove(top);
            }

            if (horizLines[bottom].Empty)
            {
                horizLines.Remove(bottom);
            }

            if (vertLines[left].Empty)
            {
                vertLines.Remove(left);
            }

            if (vertLines[right].Empty)
            {
                vertLines.Remove(right);
            }
        }

        /// <summary>
        /// For each tile of this owner and zone, gathers the (owner, zone) pairs the other grids
        /// hold at the same place, and returns one outline per distinct set of pairs together with
        /// that set. A set in which another pair sorts before this grid's own pair under
        /// ZoneCompare is skipped here.
        /// </summary>
        internal List<KeyValuePair<Point[][], List<PairOf<int>>>> GetOutlines(ushort ownerCode, ushort zone, List<LineGrid> overlapGrids)
        {
            // Tile offsets into each other grid: tile (x, y) here is (x + shift.X, y + shift.Y)
            // there.
            Point[] shifts = new Point[overlapGrids.Count];
            for (int i = 0; i < overlapGrids.Count; i++)
            {
                shifts[i] = CalcGridShift(overlapGrids[i]);
            }

            List<List<PairOf<int>>> overlaps = new List<List<PairOf<int>>>();
            List<PairOf<int>> list = new List<PairOf<int>>();
            for (int y = 0; y < _yTiles; ++y)
            {
                for (int x = 0; x < _xTiles; ++x)
                {
                    TileDescription t = Get(x, y);
                    if (t.Owner == ownerCode && t.Zone == zone)
                    {
                        // The list starts with this grid's own pair, then gets each distinct
                        // non-empty pair that the other grids hold at this tile.
                        list.Add(new PairOf<int>((int)ownerCode, (int)zone));
                        for (int i = 0; i < overlapGrids.Count; i++)
                        {
                            int cmpX = x + shifts[i].X;
                            int cmpY = y + shifts[i].Y;
                            // Other grids that do not cover this tile add nothing.
                            if (cmpX >= 0 && cmpX < overlapGrids[i]._xTiles && cmpY >= 0 && cmpY < overlapGrids[i]._yTiles)
                            {
                                TileDescription other = overlapGrids[i].Get(cmpX, cmpY);
                                // Tiles with the maximum zone value are empty in the other grid
                                // and are skipped.
                                if (other.Zone != ushort.MaxValue)
                                {
                                    PairOf<int> otherPair = new PairOf<int>((int)other.Owner, (int)other.Zone);
                                    if (!list.Contains(otherPair))
                                    {
                                        list.Add(otherPair);
                                    }
                                }
                            }
                        }
                        // Sorting makes the list independent of grid order, so equal sets match
                        // element by element in ListsAreEqual.
                        list.Sort(ZoneCompare);
                        // Besides skipping sets led by another pair, this guarantees the own pair
                        // sits at index 0 of every stored set, which the private GetOutline
                        // depends on.
                        if (list[0][0] != ownerCode || list[0][1] != zone)
                        {
                            list.Clear();
                            continue;
                        }

                        // The flag stays true when no equal set has been stored yet.
                        bool allreadyInList = true;
                        foreach (List<PairOf<int>> overlapSet in overlaps)
                        {
                            if (ListsAreEqual(overlapSet, list))
                            {
                                allreadyInList = false;
                                break;
                            }
                        }
                        // A stored list is handed over and replaced by a fresh one, so the Clear
                        // below never empties a stored set.
                        if (allreadyInList)
                        {
                            overlaps.Add(list);
                            list = new List<PairOf<int>>();
                        }
                        list.Clear();
                    }
                }
            }

            List<KeyValuePair<Point[][], List<PairOf<int>>>> outlines = new List<KeyValuePair<Point[][], List<PairOf<int>>>>();
            // Each distinct set is traced separately by the private GetOutline, using the same
            // shifts.
            foreach (List<PairOf<int>> overlap in overlaps)
            {
                Point[][] lines = GetOutline(ownerCode, zone, overlap, overlapGrids, shifts);
                outlines.Add(new KeyValuePair<Point[][], List<PairOf<int>>>(lines, overlap));
            }
            return outlines;
        }

        /// <summary>
        /// Orders pairs by zone, then owner, both ascending; index 1 of a pair is the zone and
        /// index 0 the owner, as built in GetOutlines.
        /// </summary>
        private int ZoneCompare(PairOf<int> a, PairOf<int> b)
        {
            if (a[1] != b[1])
            {
                // zones differ
                return a[1].CompareTo(b[1]);
            }
            else
            {
                // zone matches- sort by owner
                return a[0].CompareTo(b[0]);
            }
        }

        /// <summary>
        /// Creates an array of arrays of points which outline the area which intersects all given grids.
        /// </summary>
        /// <returns></returns>
        private Point[][] GetOutline(ushort ownerCode, ushort zone, List<PairOf<int>> overlap, List<LineGrid> overlapGrids, Point[] shifts)
        {
            Dictionary<int, LineAggregator> horizLines = new Dictionary<int, LineAggregator>();
            Dictionary<int, LineAggregator> vertLines = new Dictionary<int, LineAggregator>();
            // One bit per member of the overlap set; bit 0 stands for this grid's own pair, first
            // in the sorted set.
            BitArray overlapMask = new BitArray(overlap.Count);
            for (int y = 0; y < _yTiles; ++y)
            {
                for (int x = 0; x < _xTiles; ++x)
                {
                    TileDescription t = Get(x, y);
                    // A tile is outlined only when the pairs found at it in the other grids form
                    // exactly this set: none outside it and every member present.
                    if (t.Owner == ownerCode && t.Zone == zone)
                    {
                        overlapMask.SetAll(false);
                        // mark self
                        overlapMask.Set(0, true);
                        bool ok = true;
                        for (int i = 0; i < overlapGrids.Count; i++)
                        {
                            int ix = x + shifts[i].X;
                            int iy = y + shifts[i].Y;
                            if (ix >= 0 && ix < overlapGrids[i]._xTiles && iy >= 0 && iy < overlapGrids[i]._yTiles)
                            {
                                TileDescription tOther = overlapGrids[i].Get(ix, iy);
                                if (tOther.Zone != ushort.MaxValue)
                                {
                                    PairOf<int> pOther = new PairOf<int>((int)tOther.Owner, (int)tOther.Zone);
                                    // Members are found through IndexOf, which relies on PairOf's
                                    // equality.
                                    int indx = overlap.IndexOf(pOther);
                                    if (indx < 0)
                                    {
                                        // pair not in list
                                        ok = false;
                                        break;
                                    }
                                    else
                                    {
                                        overlapMask.Set(indx, true);
                                    }
                                }
                            }
                        }
                        if (ok)
                        {
                            // Bit 0 was set above, so the check starts at 1; any unmarked member
                            // keeps the tile out of this set's outline.
                            for (int i = 1; i < overlapMask.Count; i++)
                            {
                                if (!overlapMask[i])
                                {
                                    ok = false;
                                    break;
                                }
                            }
                        }
                        if (ok)
                        {
                            MarkTileForOutline(x, y, horizLines, vertLines);
                        }
                    }
                }
            }

            // return no Outline if we have an empty Bounding Box
            if (horizLines.Count == 0) return new Point[0][];

            List<Point[]> cummulatedLines = BuildOutline(horizLines, vertLines);
            return cummulatedLines.ToArray();
        }

        /// <summary>
        /// Element-wise and order-sensitive; GetOutlines sorts each list first, so equal sets
        /// compare equal.
        /// </summary>
        private bool ListsAreEqual(List<PairOf<int>> a, List<PairOf<int>> b)
        {
            if (a.Count != b.Count) return false;
            for (int i = 0; i < a.Count; i++)
            {
                if (!a[i].Equals(b[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Check if the bounding boxes overlap or not
        /// </summary>
        /// <param name="lineGrid">The other grid</param>
        /// <returns>True if they lap</returns>
        internal bool Overlaps(LineGrid lineGrid)
        {

            // Extents are half-open, so grids that only touch along an edge do not overlap; each
            // grid's extent uses its own tile size.
            if (_west >= (lineGrid._west + lineGrid._xTiles * lineGrid._tileSize))
            {
                return false;
            }
            if (lineGrid._west >= (_west + _xTiles * _tileSize))
            {
                return false;
            }
            if (_south >= lineGrid._south + lineGrid._yTiles * lineGrid._tileSize)
            {
                return false;
            }
            if (lineGrid._south >= _south + _yTiles * _tileSize)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Calculates one pixel's diagonal distance
        /// </summary>
        internal float DiagonalDistance
        {
            get
            {
                // Measures from the corner of the middle tile, since the geodesic length of one
                // coordinate step depends on where it is taken.
                Point p1 = new Point(_west + (_xTiles / 2) * _tileSize, _south + (_yTiles / 2) * _tileSize);
                Point p2 = new Point(p1.X + _tileSize, p1.Y + _tileSize);


                return GeometryTools.GeoDistance(p1, p2);
            }
        }


        /// <summary>
        /// Calculates the multiple of _tileSize between the bounding boxes of the grids
        /// </summary>
        /// <param name="otherGrid">The other grid</param>
        /// <returns>A point with X and Y displacementFactors</returns>
        private Point CalcGridShift(LineGrid otherGrid)
        {
            // Integer division truncates toward zero, so the shift is exact only when the origins
            // differ by a whole number of this grid's tiles; west 5000 here and 3000 there with
            // tiles of 1000 give 2.
            int shiftX = (_west - otherGrid._west) / _tileSize;
            int shiftY = (_south - otherGrid._south) / _tileSize;
            return new Point(shiftX, shiftY);
        }


        /// <summary>
        /// Handles not only the creation of zones but also stacking mode and smoothing
        /// </summary>
        /// <param name="be">The backend</param>
        /// <param name="outerProgress">the progress param</param>
        /// <param name="makeCompact">Does the zone need to be compact</param>
        /// <param name="startPoint">Where is our point of Origin</param>
        /// <param name="locationName">The loc's name</param>
        /// <param name="smoothingFactor">By how many tiles to majority smooth</param>
        public void FloodFill(Backend be, Progress outerProgress, bool makeCompact, Point startPoint, string locationName, int smoothingFactor)
        {
            // only continue if any tiles exist
            if (_xTiles <= 0 || _yTiles <= 0) return;


            // init progress
            Progress progress = null;
            int progressSteps;

            // The step budget gives 100 to the distance spread, 100 to each MakeCompact call and
            // 100 to smoothing; with both options MakeCompact runs before and after smoothing,
            // hence 400.
            if (makeCompact)
            {
                if (smoothingFactor > 0)
                {
                    progressSteps = 200 + 100 + 100;
                }
                else
                {
                    progressSteps = 100 + 100;
                }
            }
            else
            {
                if (smoothingFactor > 0)
                {
                    progressSteps = 100 + 100;
                }
                else
                {
                    progressSteps = 100;
                }
            }

            // Without an outer progress a standalone one is created; otherwise this run reports as
            // its child.
            if (outerProgress == null)
            {
                progress = new Progress("Progress_FloodFill", 0, progressSteps);
            }
            else
            {
                progress = outerProgress.CreateChild("Progress_FloodFill", 0, progressSteps);
            }
            progress.SetFormatArgs(locationName);
            EventProgressParam epp = be.CreateProgress(progress);
            epp.FireStart();

            // The finally block resets the progress whether the run ends normally or through
            // TransactionCancelledException.
            try
            {
                int tempCounter = 0;

                // Keys are road distances; entries are not removed when a tile improves, so
                // outdated ones are skipped after dequeuing.
                PriorityQueue<float, Point> queue = new PriorityQueue<float, Point>(true);

                // all seats should now start the process with their starting distance.
                for (int iy = 0; iy < _yTiles; ++iy)
                {
                    for (int ix = 0; ix < _xTiles; ++ix)
                    {
                        TileDescription tile = Get(ix, iy);


                        tempCounter++;
                        // Progress and cancellation are checked every 256 counted tiles, via the
                        // low eight bits of the counter.
                        if ((tempCounter & 255) == 0)
                        {
                            epp.FireStep(0);

                            if (epp.Cancelled)
                            {
                                throw new TransactionCancelledException();
                            }
                        }

                        // Every owned tile seeds the spread with its current road distance,
                        // including seat records with owner 65534.
                        if (tile.Owner != ushort.MaxValue)
                        {
                            queue.Enqueue(tile.RoadDistance, new Point(ix, iy));
                        }
                    }
                }

                // use Dijkstra to calculate the actual distances
                while (queue.Count > 0)
                {
                    KeyValuePair<float, Point> pair = queue.Dequeue();
                    // skip the old points
                    TileDescription oldTd = Get(pair.Value.X, pair.Value.Y);
                    // A stored road distance below this entry's key means the tile improved after
                    // being queued, and its newer entry handles the expansion.
                    if (oldTd.RoadDistance < pair.Key)
                    {
                        continue;
                    }

                    tempCounter++;
                    if ((tempCounter & 255) == 0)
                    {
                        // Progress grows with the square root of key / _maxDist, capped at 1, so a
                        // key of a quarter of _maxDist reports 50.
                        double tempD = Math.Min(pair.Key / _maxDist, 1);
                        epp.FireStep((int)(Math.Sqrt(tempD) * 100));

                        if (epp.Cancelled)
                        {
                            throw new TransactionCancelledException();
                        }
                    }


                    // All eight neighbours inside the grid are tried.
                    for (int i = -1; i <= 1; i++)
                    {
                        if (pair.Value.Y + i < 0)
                        {
                            continue;
                        }
                        if (pair.Value.Y + i >= _yTiles)
                        {
                            continue;
                        }
                        for (int j = -1; j <= 1; j++)
                        {
                            if (i == 0 && j == 0)
                            {
                                continue;
                            }
                            if (pair.Value.X + j < 0)
                            {
                                continue;
                            }
                            if (pair.Value.X + j >= _xTiles)
                            {
                                continue;
                            }

                            // this is the new pixel
                            Point referencePoint = new Point(pair.Value.X + j, pair.Value.Y + i);
                            // now calculate the actual distance we want to put in the referencedPoint
                            Point referencePointCenter = GetCenter(referencePoint.X, referencePoint.Y);
                            TileDescription newTd = new TileDescription();
                            newTd.Owner = oldTd.Owner;
                            newTd.Zone = oldTd.Zone;
                            // The neighbour's road distance is the straight distance from its
                            // center to the source's NextPoint, not a sum of steps, so tiles
                            // reached from one road point all measure directly to that point.
                            newTd.RoadDistance = GeometryTools.GeoDistance(referencePointCenter, oldTd.NextPoint) / _crawlSpeed * 60f;
                            // Spread tiles are not hits, so CompareTo ranks them by road distance,
                            // and a hit tile keeps its place against them.
                            newTd.Hit = false;
                            newTd.BaseDistance = oldTd.BaseDistance;
                            newTd.NextPoint = oldTd.NextPoint;

                            // Tiles whose base plus road distance exceeds _maxDist are not
                            // claimed, which bounds the spread.
                            if (newTd.RoadDistance + newTd.BaseDistance > _maxDist)
                            {
                                continue;
                            }

                            // get the pixel we want to modify
                            TileDescription oldValue = Get(referencePoint.X, referencePoint.Y);
                            // Replaced only when the stored tile ranks worse; each replacement is
                            // queued again so its neighbours are revisited from it.
                            if (oldValue.CompareTo(newTd) > 0)
                            {
                                Set(referencePoint.X, referencePoint.Y, newTd);
                                queue.Enqueue(newTd.RoadDistance, referencePoint);
                            }
                        }
                    }
                }

                TileDescription emptyTile = new TileDescription();
                emptyTile.Owner = ushort.MaxValue;
                emptyTile.Zone = ushort.MaxValue;
                emptyTile.RoadDistance = float.PositiveInfinity;
                emptyTile.BaseDistance = float.PositiveInfinity;
                emptyTile.NextPoint = Point.Empty;
                emptyTile.Hit = false;
                // now make the 65534Tiles neutral again
                for (int iy = 0; iy < _yTiles; ++iy)
                {
                    for (int ix = 0; ix < _xTiles; ++ix)
                    {
                        // Tiles still owned by the seat value 65534 are reset, so seat records
                        // competed for tiles during the spread but end up empty.
                        if (Get(ix, iy).Owner == 65534)
                        {
                            Set(ix, iy, emptyTile);
                        }
                    }
                }

                // This MakeCompact call reports progress from 100 to 200.
                if (makeCompact)
                {
                    MakeCompact(startPoint, epp, 0);
                }

                if (smoothingFactor > 0)
                {
                    int baseCnt = makeCompact ? 200 : 100;

                    // The current grid is copied so every median reads tiles from before
                    // smoothing, while results go to the current grid.
                    StoreOld();

                    // Buffer for a square window of 2 * smoothingFactor + 1 tiles per side, e.g.
                    // 25 tiles for a factor of 2; helperArray holds index permutations for Median.
                    TileDescription[] historyArray = new TileDescription[(2 * smoothingFactor + 1) * (2 * smoothingFactor + 1)];
                    int[] helperArray = new int[historyArray.Length];

                    // neutral zone
                    TileDescription emptyZone = Get(0, 0);

                    // The buffer is first filled with rows -smoothingFactor to smoothingFactor -
                    // 1; the last window row is loaded at the start of row 0. MakeValid clamps
                    // coordinates, so border tiles repeat outside the grid.
                    int hisCnt = 0;
                    for (int j = -smoothingFactor; j < smoothingFactor; j++)
                    {
                        for (int i = -smoothingFactor; i <= smoothingFactor; i++)
                        {
                            historyArray[hisCnt++] = GetOld(MakeValid(i, _xTiles), MakeValid(j, _yTiles));
                        }
                    }

                    // historyX and historyY point at the buffer column and row slots written next;
                    // Median ignores order, so a slot need not match a window position.
                    int historyX = 2 * smoothingFactor;
                    int historyY = 2 * smoothingFactor;
                    // to make the outline smooth we need to iterate over the field in a snake-like manner
                    bool forwardX = true;
                    // Rows alternate direction in a snake pattern, so each step along a row
                    // replaces one column of 2 * smoothingFactor + 1 tiles and each new row
                    // replaces one row, instead of rereading the whole window.
                    for (int iy = 0; iy < _yTiles; iy++)
                    {
                        tempCounter++;
                        if ((tempCounter & 255) == 0)
                        {
                            // Smoothing progress runs from baseCnt to baseCnt + 100 by row.
                            float temTempD = ((float)iy / _yTiles);
                            epp.FireStep(baseCnt + (int)(temTempD * 100));
                            if (epp.Cancelled)
                            {
                                throw new TransactionCancelledException();
                            }
                        }

                        int ixFrom;
                        int ixTo;
                        int ixDir;
                        // Going east, the row entering the window is iy + smoothingFactor over
                        // columns -smoothingFactor to smoothingFactor; going west it covers the
                        // last columns instead.
                        if (forwardX)
                        {
                            ixFrom = 0;
                            ixTo = _xTiles;
                            ixDir = 1;
                            for (int i = -smoothingFactor; i <= smoothingFactor; i++)
                            {
                                historyX++;
                                if (historyX == 2 * smoothingFactor + 1)
                                {
                                    historyX = 0;
                                }
                                historyArray[(2 * smoothingFactor + 1) * historyY + historyX] = GetOld(MakeValid(i, _xTiles), MakeValid(iy + smoothingFactor, _yTiles));
                            }

                            historyX++;
                            if (historyX == 2 * smoothingFactor + 1)
                            {
                                historyX = 0;
                            }
                        }
                        else
                        {
                            ixFrom = _xTiles - 1;
                            ixTo = -1;
                            ixDir = -1;
                            for (int i = -smoothingFactor; i <= smoothingFactor; i++)
                            {
                                historyX++;
                                if (historyX == 2 * smoothingFactor + 1)
                                {
                                    historyX = 0;
                                }
                                historyArray[(2 * smoothingFactor + 1) * historyY + historyX] = GetOld(MakeValid(_xTiles - 1 + i, _xTiles), MakeValid(iy + smoothingFactor, _yTiles));
                            }
                        }
                        // Advances to the row slot written next.
                        historyY++;
                        if (historyY == 2 * smoothingFactor + 1)
                        {
                            historyY = 0;
                        }
                        for (int ix = ixFrom; ix != ixTo; ix += ixDir)
                        {
                            // The first tile of each row uses the window loaded above; later tiles
                            // bring in the column smoothingFactor ahead in the walking direction.
                            if (ix != ixFrom)
                            {
                                for (int i = -smoothingFactor; i <= smoothingFactor; i++)
                                {
                                    historyArray[(2 * smoothingFactor + 1) * historyY + historyX] = GetOld(MakeValid(ix + smoothingFactor * ixDir, _xTiles), MakeValid(iy + i, _yTiles));
                                    historyY++;
                                    if (historyY == 2 * smoothingFactor + 1)
                                    {
                                        historyY = 0;
                                    }
                                }
                                historyX += ixDir;
                                if (historyX < 0)
                                {
                                    historyX = 2 * smoothingFactor;
                                }
                                else if (historyX == 2 * smoothingFactor + 1)
                                {
                                    historyX = 0;
                                }
                            }

                            // The previous result serves as pivot, because neighbouring windows
                            // share most tiles and Median then often confirms it after one
                            // counting pass; the first pivot is tile (0, 0).
                            emptyZone = Median(historyArray, helperArray, emptyZone);

                            // The chosen tile is copied whole, distances and NextPoint included.
                            Set(ix, iy, emptyZone);
                        }
                        forwardX = !forwardX;
                    }
                    // MakeCompact runs again on the smoothed grid, reporting from baseCnt + 100.
                    if (makeCompact)
                    {
                        MakeCompact(startPoint, epp, baseCnt);
                    }
                }
            }
            finally
            {
                epp.FireReset();
            }
        }


        /// <summary>
        /// Solves the island problem of neutral owner zones
        /// </summary>
        /// <param name="startPoint">Where the company location originally is</param>
        /// <param name="epp"></param>
        /// <param name="progressBaseCount"></param>
        private void MakeCompact(Point startPoint, EventProgressParam epp, int progressBaseCount)
        {
            int tempCounter = 0;
            bool hasStartPointFlag = false;
            // the owner found at the start point
            ushort ownerFlag = 0; // this could be the default-value





            // Tile holding startPoint; floor keeps points just outside the grid negative so the
            // test below rejects them.
            int startX = (int)Math.Floor((double)(startPoint.X - _west) / (double)_tileSize);
            int startY = (int)Math.Floor((double)(startPoint.Y - _south) / (double)_tileSize);
            Point start = new Point(startX, startY);
            // Only a start inside the grid sets ownerFlag from its tile; otherwise ownerFlag stays
            // 0 and the second pass is skipped.
            if (startX >= 0 && startY >= 0 && startX < _xTiles && startY < _yTiles)
            {
                hasStartPointFlag = true;
                TileDescription startID = Get(startX, startY);
                ownerFlag = startID.Owner;
            }

            // first of all, we make all Owner Zones compact to not have any islands inside outher zones
            Queue<Point> queue = new Queue<Point>();
            // Every border tile seeds the first pass and is marked visited.
            bool[,] visited = new bool[_xTiles, _yTiles];
            for (int x = 0; x < _xTiles; x++)
            {
                queue.Enqueue(new Point(x, 0));
                visited[x, 0] = true;
                queue.Enqueue(new Point(x, _yTiles - 1));
                visited[x, _yTiles - 1] = true;
            }
            for (int y = 0; y < _yTiles; y++)
            {
                queue.Enqueue(new Point(0, y));
                visited[0, y] = true;
                queue.Enqueue(new Point(_xTiles - 1, y));
                visited[_xTiles - 1, y] = true;
            }
            // The first pass runs in rounds: each round handles tiles whose zone reaches the
            // previous round's limit, starting at ushort.MaxValue, and postpones lower zones to
            // the next round, whose limit is the highest postponed zone.
            ushort currentZone = ushort.MaxValue;
            int visitedCount = 0;

            // iterate all points
            while (queue.Count > 0)
            {
                ushort lowestZone = currentZone;
                Queue<Point> readyQueue = queue;
                queue = new Queue<Point>();
                currentZone = 0;

                while (readyQueue.Count > 0)
                {
                    tempCounter++;
                    if ((tempCounter & 255) == 0)
                    {
                        epp.FireStep(progressBaseCount + 100 + (int)((double)visitedCount / ((double)_xTiles * _yTiles) * 50));

                        if (epp.Cancelled)
                        {
                            throw new TransactionCancelledException();
                        }
                    }


                    Point currentPoint = readyQueue.Dequeue();
                    TileDescription td = Get(currentPoint.X, currentPoint.Y);

                    // tiles of other owners count as outside of all zones
                    if (td.Owner != ownerFlag)
                    {
                        // Only the local copy changes here; it is written back only when the zone
                        // is lowered below.
                        td.Zone = ushort.MaxValue;
                        td.Owner = ownerFlag;
                    }

                    // postpone points that are too close to the home
                    if (td.Zone < lowestZone)
                    {
                        currentZone = Math.Max(td.Zone, currentZone);

                        queue.Enqueue(currentPoint);
                        continue;
                    }

                    // A higher zone reached through lower-zone tiles is lowered to that zone, so a
                    // zone-3 patch enclosed by zone-1 tiles becomes zone 1; a tile of another
                    // owner rewritten here gets ownerFlag as owner.
                    if (td.Zone > lowestZone)
                    {
                        td.Zone = lowestZone;
                        Set(currentPoint.X, currentPoint.Y, td);
                    }

                    visitedCount++;
                    for (int i = -1; i <= 1; i++)
                    {
                        // bounds check
                        if (currentPoint.Y + i < 0)
                        {
                            continue;
                        }
                        if (currentPoint.Y + i >= _yTiles)
                        {
                            continue;
                        }
                        for (int j = -1; j <= 1; j++)
                        {
                            // bounds check
                            if (currentPoint.X + j < 0)
                            {
                                continue;
                            }
                            if (currentPoint.X + j >= _xTiles)
                            {
                                continue;
                            }

                            // only direct neighbours, no diagonals
                            if (j == 0 && i == 0 || j != 0 && i != 0)
                            {
                                continue;
                            }
                            Point np = new Point(currentPoint.X + j, currentPoint.Y + i);
                            if (visited[np.X, np.Y])
                            {
                                continue;
                            }
                            // Neighbours are marked visited when queued, so each tile is expanded
                            // once per pass; postponed tiles enter the next round without that
                            // check.
                            readyQueue.Enqueue(np);
                            visited[np.X, np.Y] = true;
                        }
                    }
                }

            }

            // now do the same bfs again, this time for the actual map

            if (hasStartPointFlag)
            {
                // The second pass mirrors the first from the start tile outward: rounds start with
                // limit 0, higher zones wait for later rounds, and a lower zone reached only
                // across higher-zone tiles is raised, so a zone-0 patch behind zone-2 tiles
                // becomes zone 2.
                currentZone = 0;
                queue = new Queue<Point>();
                queue.Enqueue(start);
                visited = new bool[_xTiles, _yTiles];
                visited[startX, startY] = true;
                visitedCount = 0;
                while (queue.Count > 0)
                {
                    ushort highestZone = currentZone;
                    Queue<Point> readyQueue = queue;
                    queue = new Queue<Point>();
                    currentZone = ushort.MaxValue;
                    // iterate all points
                    while (readyQueue.Count > 0)
                    {
                        tempCounter++;
                        if ((tempCounter & 255) == 0)
                        {
                            epp.FireStep(progressBaseCount + 100 + 50 + (int)((double)visitedCount / ((double)_xTiles * _yTiles) * 50));

                            if (epp.Cancelled)
                            {
                                throw new TransactionCancelledException();
                            }
                        }

                        Point currentPoint = readyQueue.Dequeue();
                        TileDescription td = Get(currentPoint.X, currentPoint.Y);

                        // tiles of other owners count as outside of all zones
                        if (td.Owner != ownerFlag)
                        {
                            td.Zone = ushort.MaxValue;
                            td.Owner = ownerFlag;
                        }

                        // postpone points that are too far from the home
                        if (td.Zone > highestZone)
                        {
                            currentZone = Math.Min(td.Zone, currentZone);
                            queue.Enqueue(currentPoint);
                            continue;
                        }

                        // Only tiles already owned by ownerFlag can be raised, since other owners
                        // read as the maximum zone and never lie below the limit.
                        if (td.Zone < highestZone)
                        {
                            td.Zone = highestZone;
                            Set(currentPoint.X, currentPoint.Y, td);
                        }

                        visitedCount++;
                        for (int i = -1; i <= 1; i++)
                        {
                            // bounds check
                            if (currentPoint.Y + i < 0)
                            {
                                continue;
                            }
                            if (currentPoint.Y + i >= _yTiles)
                            {
                                continue;
                            }
                            for (int j = -1; j <= 1; j++)
                            {
                                // bounds check
                                if (currentPoint.X + j < 0)
                                {
                                    continue;
                                }
                                if (currentPoint.X + j >= _xTiles)
                                {
                                    continue;
                                }

                                // only direct neighbours, no diagonals
                                if (j == 0 && i == 0 || j != 0 && i != 0)
                                {
                                    continue;
                                }

                                Point np = new Point(currentPoint.X + j, currentPoint.Y + i);
                                if (visited[np.X, np.Y])
                                {
                                    continue;
                                }
                                readyQueue.Enqueue(np);
                                visited[np.X, np.Y] = true;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns a value thats the same or the first valid up if the given value is negative
        /// or the last valid if the given value is exceeds max.
        /// </summary>
        private int MakeValid(int val, int max)
        {
            // Clamps to [0, max - 1]: with max 10, -2 gives 0 and 12 gives 9.
            return Math.Min(Math.Max(val, 0), max - 1);
        }


        /// <summary>
        /// Starts the median function off
        /// </summary>
        private TileDescription Median(TileDescription[] list, int[] helperArray, TileDescription pivot)
        {
            // Splits the window's indices into those ranking at or below the pivot, counted by
            // first from the front, and those above it, filled from the back.
            int first = 0;
            int last = list.Length;

            int reallyEqual = 0;
            for (int i = 0; i < list.Length; i++)
            {
                int comp = SmoothingComparison(list[i], pivot);
                if (comp == 0)
                {
                    helperArray[first++] = i;
                    reallyEqual++;
                }
                else if (comp < 0)
                {
                    helperArray[first++] = i;
                }
                else
                {
                    helperArray[--last] = i;
                }
            }

            // The element at sorted position Length / 2 equals the pivot when more than half rank
            // at or below it and no more than half strictly below; in a window of 9 with 6 at or
            // below and 3 equal, positions 3 to 5 hold the pivot, including position 4.
            if (first > list.Length / 2 && first - reallyEqual <= list.Length / 2)
            {
                return pivot;
            }

            // Otherwise the search continues in the part that contains position Length / 2.
            if (first > list.Length / 2)
            {
                return Median(list, helperArray, 0, first);
            }

            return Median(list, helperArray, first, list.Length);
        }


        /// <summary>
        /// Continues Quickselect Median
        /// A median finding algorithm not only for numbers.
        /// Except with numbers median() returns the array element which has medium value.
        /// This version of median has a few parameters.
        /// </summary>
        private TileDescription Median(TileDescription[] list, int[] helperArray, int first, int last)
        {
            // only one element left, so return that one, its value should be between
            if (last - first < 2)
            {
                // A range of one index is the answer; position Length / 2 is absolute, so it stays
                // valid through every level of recursion.
                return list[helperArray[first]];
            }

            // Hoare partition of helperArray[first, last) around its first element, ranked by
            // SmoothingComparison; after the loop and the increment, [first, rightPos) ranks at or
            // below the pivot and [rightPos, last) at or above.
            TileDescription pivot = list[helperArray[first]];
            int leftPos = first - 1;
            int rightPos = last;


            while (true)
            {
                do
                {
                    rightPos--;
                } while (SmoothingComparison(list[helperArray[rightPos]], pivot) > 0);

                do
                {
                    leftPos++;
                } while (SmoothingComparison(list[helperArray[leftPos]], pivot) < 0);

                if (leftPos >= rightPos)
                {
                    break;
                }

                int temp = helperArray[leftPos];
                helperArray[leftPos] = helperArray[rightPos];
                helperArray[rightPos] = temp;
            }

            rightPos++;

            // Recurses into the side that holds absolute position Length / 2, which is position 12
            // in a window of 25.
            if (rightPos > list.Length / 2)
            {
                return Median(list, helperArray, first, rightPos);
            }
            else
            {
                return Median(list, helperArray, rightPos, last);
            }


        }

        /// <summary>
        /// Gradually try to compare what is best.
        /// Zone over Owner
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        private int SmoothingComparison(TileDescription a, TileDescription b)
        {
            // Distances, NextPoint and Hit are ignored, so tiles with the same zone and owner
            // count as equal for the median.
            if (a.Zone != b.Zone)
            {
                return a.Zone.CompareTo(b.Zone);
            }
            else
            {
                return a.Owner.CompareTo(b.Owner);
            }
        }

        /// <summary>
        /// A Single pixel (Pixel = Tile) of the Grid
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TileDescription : IComparable<TileDescription>
        {
            /// <summary>
            /// Pack = 1 leaves no padding, so a record is 20 bytes: two ushorts, a Point of two
            /// ints and two floats, the size Get and Set copy. Owner ushort.MaxValue marks an empty
            /// tile and 65534 a seat record.
            /// </summary>
            public ushort Owner;
            public ushort Zone;
            /// <summary>
            /// Holds NextPoint with Hit folded into the sign bit of Y: XOR with int.MinValue moves
            /// any Y between -90000000 and 90000000 outside that range, and Hit is read from
            /// whether the stored Y is outside it.
            /// </summary>
            private Point NextPoint_Hit;
            /// <summary>
            /// Distance from the nearest road point, converted by _crawlSpeed.
            /// </summary>
            public float RoadDistance;
            /// <summary>
            /// Distance carried over from the line the tile came from, kept unchanged through the
            /// spread.
            /// </summary>
            public float BaseDistance;

            public Point NextPoint
            {
                // Encoding and decoding use the current Hit, so NextPoint and Hit can be set in
                // either order and NextPoint reads back the same point, as long as its Y lies
                // within ±90000000.
                get { return Hit ? new Point(NextPoint_Hit.X, NextPoint_Hit.Y ^ int.MinValue) : NextPoint_Hit; }
                set { NextPoint_Hit = Hit ? new Point(value.X, value.Y ^ int.MinValue) : value; }
            }
            public bool Hit
            {
                get { return NextPoint_Hit.Y > 90000000 || NextPoint_Hit.Y < -90000000; }
                set
                {
                    // Flipping only on a change means repeated assignments, such as Hit = true
                    // twice, leave the flag set.
                    if (Hit == value)
                    {
                        return;
                    }
                    NextPoint_Hit.Y ^= int.MinValue;
                }
            }

            /// <summary>
            /// Lower means preferred: the rasterizing methods store a candidate only when it ranks
            /// below the stored tile, and FloodFill only when the stored tile ranks above the
            /// candidate.
            /// </summary>
            public int CompareTo(TileDescription other)
            {
                // for seat record
                if (Owner == 65534)
                {
                    // is also seat record
                    if (other.Owner == 65534)
                    {
                        return RoadDistance.CompareTo(other.RoadDistance);
                    }

                    // is occupied by entry
                    if (other.Hit == true)
                    {
                        return 1;
                    }

                    // A seat record against a non-hit loses ties within 0.05: seat 1.00 against
                    // 1.04 compares 1.05 with 1.04 and ranks worse, while against 1.06 it ranks
                    // better.
                    return (RoadDistance + 0.05f).CompareTo(other.RoadDistance);
                }


                // is other seat record
                if (other.Owner == 65534)
                {
                    // is occupied by entry
                    if (Hit == true)
                    {
                        return -1;
                    }
                    // Mirror of the seat case above, so the 0.05 margin favours the non-seat tile
                    // from either side.
                    return RoadDistance.CompareTo(other.RoadDistance + 0.05f);
                }

                // case one: only one hit
                if (Hit != other.Hit)
                {
                    // When only one is a hit, the hit ranks lower, since false sorts before true.
                    return other.Hit.CompareTo(Hit);
                }

                // case two: both hit
                if (Hit)
                {
                    // Among hits the lower zone wins first, then the smaller base distance, then
                    // road distance, then owner.
                    if (Zone != other.Zone)
                    {
                        return Zone.CompareTo(other.Zone);
                    }

                    if (!BaseDistance.Equals(other.BaseDistance))
                    {
                        return BaseDistance.CompareTo(other.BaseDistance);
                    }

                    if (!RoadDistance.Equals(other.RoadDistance))
                    {
                        return RoadDistance.CompareTo(other.RoadDistance);
                    }
                    return Owner.CompareTo(other.Owner);
                }

                // case three miss
                if (!RoadDistance.Equals(other.RoadDistance))
                {
                    return RoadDistance.CompareTo(other.RoadDistance);
                }

                if (Zone != other.Zone)
                {
                    return Zone.CompareTo(other.Zone);
                }

                return Owner.CompareTo(other.Owner);
            }

            public int ZoneCompareTo(TileDescription other)
            {
                return CompareTo(other);
            }



        }

        /// <summary>
        /// Holds the ends of directed runs on one grid line, keyed by position; adding a segment
        /// toggles its two ends, so segments meeting end to end merge and opposite segments cancel.
        /// </summary>
        internal class LineAggregator
        {
            /// <summary>
            /// Values are unused; only the keys carry data.
            /// </summary>
            public SortedList<DirectedPoint, bool> Points;

            public LineAggregator()
            {
                Points = new SortedList<DirectedPoint, bool>();
            }

            /// <summary>
            /// Upward segments leave OutRight at from and InLeft at to, downward ones OutLeft at
            /// from and InRight at to. Left edges from 0 to 1000 and from 1000 to 2000 leave
            /// OutRight at 0 and InLeft at 2000, since OutRight and InLeft at 1000 compare equal
            /// and remove each other.
            /// </summary>
            public void AddLineSegment(int from, int to)
            {
                if (from < to)
                {
                    DirectedPoint dp = new DirectedPoint();
                    dp.Position = from;
                    dp.Direction = DirectedPointDirection.OutRight;

                    // Remove from resolvePoints
                    if (Points.ContainsKey(dp))
                    {
                        Points.Remove(dp);
                    }
                    else
                    {
                        Points.Add(dp, false);
                    }

                    dp.Position = to;
                    dp.Direction = DirectedPointDirection.InLeft;

                    // add into Points
                    if (Points.ContainsKey(dp))
                    {
                        Points.Remove(dp);
                    }
                    else
                    {
                        Points.Add(dp, false);
                    }
                }
                else
                {
                    DirectedPoint dp = new DirectedPoint();
                    dp.Position = from;
                    dp.Direction = DirectedPointDirection.OutLeft;
                    // Remove from resolvePoints
                    if (Points.ContainsKey(dp))
                    {
                        Points.Remove(dp);
                    }
                    else
                    {
                        Points.Add(dp, false);
                    }

                    dp.Position = to;
                    dp.Direction = DirectedPointDirection.InRight;
                    // add into Points
                    if (Points.ContainsKey(dp))
                    {
                        Points.Remove(dp);
                    }
                    else
                    {
                        Points.Add(dp, false);
                    }
                }
            }


            public bool Empty
            {
                get { return Points.Count == 0; }
            }


            /// <summary>
            /// Relabels the sorted ends alternately OutRight and OutLeft from the lowest position
            /// up; BuildOutline then pairs each OutRight key with the key after it and each OutLeft
            /// key with the key before it.
            /// </summary>
            public void CleanUp()
            {
                bool flipDir = true;
                // Copied first, because Points is cleared and refilled while the old keys are
                // walked.
                SortedList<DirectedPoint, bool> oldPoints = new SortedList<DirectedPoint, bool>(Points);
                Points.Clear();
                foreach (DirectedPoint p in oldPoints.Keys)
                {
                    DirectedPoint tempValue = p;
                    if (flipDir)
                    {
                        tempValue.Direction = DirectedPointDirection.OutRight;
                    }
                    else
                    {
                        tempValue.Direction = DirectedPointDirection.OutLeft;
                    }

                    Points.Add(tempValue, false);
                    flipDir = !flipDir;
                }
            }

            /// <summary>
            /// Numeric order matters: at one position OutLeft sorts before OutRight and InRight
            /// before InLeft.
            /// </summary>
            public enum DirectedPointDirection : byte
            {
                OutLeft = 0,
                InRight = 1,
                OutRight = 2,
                InLeft = 3
            }

            public struct DirectedPoint : IComparable<DirectedPoint>, IEquatable<DirectedPoint>
            {
                public int Position;
                public DirectedPointDirection Direction;


                /// <summary>
                /// Orders by position; at one position only OutLeft against OutRight and InRight
                /// against InLeft are told apart, and every other pair of directions compares
                /// equal, which lets a start and an end at the same point find and remove each
                /// other in AddLineSegment.
                /// </summary>
                public int CompareTo(DirectedPoint other)
                {
                    if (Position != other.Position)
                    {
                        return Position.CompareTo(other.Position);
                    }

                    if (Direction == other.Direction)
                    {
                        return 0;
                    }

                    if (Direction == DirectedPointDirection.OutLeft && other.Direction != DirectedPointDirection.OutRight)
                    {
                        return 0;
                    }

                    if (Direction == DirectedPointDirection.InRight && other.Direction != DirectedPointDirection.InLeft)
                    {
                        return 0;
                    }

                    if (Direction == DirectedPointDirection.OutRight && other.Direction != DirectedPointDirection.OutLeft)
                    {
                        return 0;
                    }

                    if (Direction == DirectedPointDirection.InLeft && other.Direction != DirectedPointDirection.InRight)
                    {
                        return 0;
                    }

                    return Direction.CompareTo(other.Direction);
                }

                /// <summary>
                /// Equality follows CompareTo, so it shares the same loose matching at one
                /// position.
                /// </summary>
                public bool Equals(DirectedPoint other)
                {
                    return CompareTo(other) == 0;
                }
            }
        }
    }
}
