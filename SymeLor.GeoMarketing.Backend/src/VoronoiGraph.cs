using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Builds the Voronoi graph of the points of a point layer (the aggregation cells).
    /// </summary>
    internal static class Fortune
    {
        /// <summary>
        /// The sites are the points (geo coordinates, with their unsorted object index), taken
        /// in the plane of the projection. The cells are made by ApplyHull.
        /// </summary>
        public static VoronoiGraph ComputeVoronoiGraph(IEnumerable<KeyValuePair<Point, int>> points, IProjection projection)
        {
            return new VoronoiGraph(points, projection);
        }
    }

    /// <summary>
    /// The Voronoi cells of a point layer inside a hull, stored as segments: an edge between two
    /// cells is stored once as a two-point segment and referenced by both cells (in opposite
    /// directions); the border of a cell along the hull is stored as its own segment. A cell is
    /// the ring of its segments, each segment starting where the one before ends.
    /// </summary>
    internal class VoronoiGraph
    {
        private struct Vertex
        {
            public double X, Y;
            // Label of the edge that starts at this vertex: a site index for an edge between two
            // cells, or -1 - k for the hull edge k.
            public int Label;

            public Vertex(double x, double y, int label)
            {
                X = x;
                Y = y;
                Label = label;
            }
        }

        private IProjection _projection;
        private List<double> _x = new List<double>();
        private List<double> _y = new List<double>();
        private List<int> _siteObject = new List<int>();
        // Object index -> site index, or -1 for a point that lies on an earlier site.
        private Dictionary<int, int> _objectSite = new Dictionary<int, int>();

        // Results of ApplyHull.
        private List<Point[]> _internalSegments = new List<Point[]>();
        private List<Point[]> _hullSegments = new List<Point[]>();
        private List<RGX_SegmentReference>[] _cellRefs;
        private int _hullPointCount;

        public VoronoiGraph(IEnumerable<KeyValuePair<Point, int>> points, IProjection projection)
        {
            _projection = projection;
            Dictionary<PointF, int> seen = new Dictionary<PointF, int>();
            foreach (KeyValuePair<Point, int> kvp in points)
            {
                PointF p = projection.Project(kvp.Key);
                int site;
                if (seen.TryGetValue(p, out site))
                {
                    _objectSite[kvp.Value] = -1;
                    continue;
                }
                site = _x.Count;
                seen[p] = site;
                _x.Add(p.X);
                _y.Add(p.Y);
                _siteObject.Add(kvp.Value);
                _objectSite[kvp.Value] = site;
            }
        }

        /// <summary>Number of edges between two cells.</summary>
        public int InternalEdgeCount
        {
            get { return _internalSegments.Count; }
        }

        /// <summary>Number of segments along the hull.</summary>
        public int HullEdgeCount
        {
            get { return _hullSegments.Count; }
        }

        /// <summary>Number of points of all segments along the hull.</summary>
        public int HullEdgePointCount
        {
            get { return _hullPointCount; }
        }

        /// <summary>
        /// Makes the cells inside the (convex) hull, given in the plane of the projection. When
        /// the hull has no area or all points lie on one spot, the object defaultIndex gets the
        /// whole hull and the other cells stay empty.
        /// </summary>
        public void ApplyHull(PointF[] hull, int defaultIndex)
        {
            _cellRefs = new List<RGX_SegmentReference>[_x.Count];
            for (int i = 0; i < _cellRefs.Length; i++)
                _cellRefs[i] = new List<RGX_SegmentReference>();

            int n = hull.Length;
            if (n > 1 && hull[0] == hull[n - 1])
                n--;
            List<Vertex> hullRing = new List<Vertex>();
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            for (int k = 0; k < n; k++)
            {
                hullRing.Add(new Vertex(hull[k].X, hull[k].Y, -1 - k));
                minX = Math.Min(minX, hull[k].X);
                minY = Math.Min(minY, hull[k].Y);
                maxX = Math.Max(maxX, hull[k].X);
                maxY = Math.Max(maxY, hull[k].Y);
            }
            double extent = Math.Max(maxX - minX, maxY - minY);
            double eps = 1e-9 * extent;
            RemoveShortEdges(hullRing, eps);

            List<Vertex>[] cells = new List<Vertex>[_x.Count];
            if (hullRing.Count < 3 || Math.Abs(Area(hullRing)) <= eps * extent || _x.Count < 2)
            {
                foreach (int obj in new List<int>(_objectSite.Keys))
                    _objectSite[obj] = -1;
                if (hullRing.Count >= 3 && cells.Length > 0)
                {
                    _objectSite[defaultIndex] = 0;
                    cells[0] = hullRing;
                }
            }
            else
            {
                SiteGrid grid = new SiteGrid(_x, _y);
                for (int s = 0; s < _x.Count; s++)
                    cells[s] = MakeCell(s, hullRing, grid, eps);
            }
            MakeSegments(cells);
        }

        private static double Area(List<Vertex> ring)
        {
            double a = 0;
            for (int i = 0; i < ring.Count; i++)
            {
                Vertex p = ring[i], q = ring[(i + 1) % ring.Count];
                a += p.X * q.Y - q.X * p.Y;
            }
            return a / 2;
        }

        /// <summary>
        /// The hull cut down by the bisectors of the site and its neighbours, nearest first. A
        /// site farther than twice the largest distance from the site to its cell cannot cut the
        /// cell any more.
        /// </summary>
        private List<Vertex> MakeCell(int s, List<Vertex> hullRing, SiteGrid grid, double eps)
        {
            List<Vertex> cell = hullRing;
            double sx = _x[s], sy = _y[s];
            int cx, cy;
            grid.CellOf(sx, sy, out cx, out cy);
            for (int r = 0; r <= grid.MaxRing; r++)
            {
                foreach (int t in grid.Ring(cx, cy, r))
                {
                    if (t == s)
                        continue;
                    cell = Clip(cell, sx, sy, _x[t], _y[t], t, eps);
                    if (cell.Count < 3)
                        return new List<Vertex>();
                }
                double maxR = 0;
                foreach (Vertex v in cell)
                    maxR = Math.Max(maxR, Math.Sqrt((v.X - sx) * (v.X - sx) + (v.Y - sy) * (v.Y - sy)));
                if (r * grid.CellSize > 2 * maxR)
                    break;
            }
            return cell;
        }

        /// <summary>
        /// Keeps the part of the convex ring that is nearer to site s than to site t. The new
        /// edge along the bisector gets the label t; every other edge keeps its label.
        /// </summary>
        private static List<Vertex> Clip(List<Vertex> ring, double sx, double sy, double tx, double ty, int t, double eps)
        {
            double dx = tx - sx, dy = ty - sy;
            double mx = (sx + tx) / 2, my = (sy + ty) / 2;
            double len = Math.Sqrt(dx * dx + dy * dy);
            List<Vertex> result = new List<Vertex>(ring.Count + 1);
            bool cut = false;
            for (int i = 0; i < ring.Count; i++)
            {
                Vertex a = ring[i], b = ring[(i + 1) % ring.Count];
                double fa = ((a.X - mx) * dx + (a.Y - my) * dy) / len;
                double fb = ((b.X - mx) * dx + (b.Y - my) * dy) / len;
                bool aIn = fa <= eps, bIn = fb <= eps;
                if (aIn)
                {
                    result.Add(a);
                    if (!bIn)
                    {
                        double u = fa / (fa - fb);
                        result.Add(new Vertex(a.X + u * (b.X - a.X), a.Y + u * (b.Y - a.Y), t));
                        cut = true;
                    }
                }
                else if (bIn)
                {
                    double u = fa / (fa - fb);
                    result.Add(new Vertex(a.X + u * (b.X - a.X), a.Y + u * (b.Y - a.Y), a.Label));
                    cut = true;
                }
                else
                    cut = true;
            }
            if (!cut)
                return ring;
            RemoveShortEdges(result, eps);
            return result;
        }

        /// <summary>
        /// Drops edges shorter than eps; the vertex keeps the label of the edge after it.
        /// </summary>
        private static void RemoveShortEdges(List<Vertex> ring, double eps)
        {
            for (int i = 0; ring.Count > 0 && i < ring.Count; )
            {
                int j = (i + 1) % ring.Count;
                if (j != i && Math.Abs(ring[i].X - ring[j].X) <= eps && Math.Abs(ring[i].Y - ring[j].Y) <= eps)
                {
                    Vertex v = ring[i];
                    v.Label = ring[j].Label;
                    ring[i] = v;
                    ring.RemoveAt(j);
                    if (j < i)
                        i--;
                }
                else
                    i++;
            }
        }

        private Point Unproject(Vertex v)
        {
            return _projection.Unproject(new PointF((float)v.X, (float)v.Y));
        }

        /// <summary>
        /// Turns the cells into segments and segment references. The segment offsets are byte
        /// offsets into the segment data: first the edges between cells, then the hull parts.
        /// </summary>
        private void MakeSegments(List<Vertex>[] cells)
        {
            // An edge between cells a and b is stored by the first of the two cells that meets
            // it; the other one runs along it backwards.
            Dictionary<long, int> shared = new Dictionary<long, int>();
            List<KeyValuePair<int, bool>>[] refs = new List<KeyValuePair<int, bool>>[cells.Length];
            // Reference targets: internal segment i is i, hull segment j is -1 - j.
            for (int c = 0; c < cells.Length; c++)
            {
                refs[c] = new List<KeyValuePair<int, bool>>();
                List<Vertex> cell = cells[c];
                if (cell == null || cell.Count < 3)
                    continue;
                // The ring starts at an edge between two cells, so that no hull part is split;
                // a cell made of the hull alone is one closed hull part.
                int start = -1;
                for (int i = 0; i < cell.Count; i++)
                {
                    int prev = cell[(i + cell.Count - 1) % cell.Count].Label;
                    if (cell[i].Label >= 0 || prev >= 0)
                    {
                        start = i;
                        break;
                    }
                }
                if (start < 0)
                {
                    Point[] ring = new Point[cell.Count + 1];
                    for (int i = 0; i < cell.Count; i++)
                        ring[i] = Unproject(cell[i]);
                    ring[cell.Count] = ring[0];
                    _hullSegments.Add(ring);
                    refs[c].Add(new KeyValuePair<int, bool>(-_hullSegments.Count, true));
                    continue;
                }
                for (int k = 0; k < cell.Count; )
                {
                    int i = (start + k) % cell.Count;
                    Vertex v = cell[i];
                    if (v.Label >= 0)
                    {
                        int other = v.Label;
                        long key = Math.Min(c, other) * (long)int.MaxValue + Math.Max(c, other);
                        int segment;
                        if (shared.TryGetValue(key, out segment))
                            refs[c].Add(new KeyValuePair<int, bool>(segment, false));
                        else
                        {
                            segment = _internalSegments.Count;
                            _internalSegments.Add(new Point[] { Unproject(v), Unproject(cell[(i + 1) % cell.Count]) });
                            shared[key] = segment;
                            refs[c].Add(new KeyValuePair<int, bool>(segment, true));
                        }
                        k++;
                    }
                    else
                    {
                        List<Point> part = new List<Point>();
                        part.Add(Unproject(v));
                        while (k < cell.Count && cell[(start + k) % cell.Count].Label < 0)
                        {
                            k++;
                            part.Add(Unproject(cell[(start + k) % cell.Count]));
                        }
                        _hullSegments.Add(part.ToArray());
                        refs[c].Add(new KeyValuePair<int, bool>(-_hullSegments.Count, true));
                    }
                }
            }

            _hullPointCount = 0;
            long[] hullOffsets = new long[_hullSegments.Count];
            long offset = 8L * 2 * _internalSegments.Count;
            for (int j = 0; j < _hullSegments.Count; j++)
            {
                hullOffsets[j] = offset;
                offset += 8L * _hullSegments[j].Length;
                _hullPointCount += _hullSegments[j].Length;
            }
            for (int c = 0; c < cells.Length; c++)
            {
                foreach (KeyValuePair<int, bool> r in refs[c])
                {
                    RGX_SegmentReference sr = new RGX_SegmentReference();
                    if (r.Key >= 0)
                    {
                        sr.Offset = 8L * 2 * r.Key;
                        sr.Length = 2;
                    }
                    else
                    {
                        sr.Offset = hullOffsets[-1 - r.Key];
                        sr.Length = _hullSegments[-1 - r.Key].Length;
                    }
                    sr.Forward = (byte)(r.Value ? 1 : 0);
                    _cellRefs[c].Add(sr);
                }
            }
        }

        /// <summary>
        /// Writes the segment points, the cells (a count and the segment references of each
        /// object that is not deleted) and, per physical object, the offset of its cell.
        /// </summary>
        public void StoreData(Stream segStream, Stream cellStream, Stream cellRefStream, Layer layer)
        {
            BinaryWriter segWriter = new BinaryWriter(segStream);
            foreach (Point[] segment in _internalSegments)
                WritePoints(segWriter, segment);
            foreach (Point[] segment in _hullSegments)
                WritePoints(segWriter, segment);
            segWriter.Flush();

            BinaryWriter cellWriter = new BinaryWriter(cellStream);
            BinaryWriter refWriter = new BinaryWriter(cellRefStream);
            for (int i = 0; i < layer.PhysicalObjectCount_Impl; i++)
            {
                if (layer.IsDeletedOrGrouped_Impl(i))
                {
                    refWriter.Write(0L);
                    continue;
                }
                refWriter.Write(cellStream.Position);
                int site;
                if (!_objectSite.TryGetValue(i, out site) || site < 0)
                {
                    cellWriter.Write(0);
                    continue;
                }
                cellWriter.Write(_cellRefs[site].Count);
                foreach (RGX_SegmentReference sr in _cellRefs[site])
                    sr.WriteTo(cellWriter);
                cellWriter.Flush();
            }
            cellWriter.Flush();
            refWriter.Flush();
        }

        private static void WritePoints(BinaryWriter writer, Point[] points)
        {
            foreach (Point p in points)
            {
                writer.Write(p.X);
                writer.Write(p.Y);
            }
        }

        /// <summary>
        /// Buckets of sites in a square grid, about one site per bucket, to visit the sites
        /// around a point ring by ring.
        /// </summary>
        private class SiteGrid
        {
            private List<double> _x, _y;
            private double _minX, _minY;
            private int _cols, _rows;
            private List<int>[] _buckets;

            public double CellSize;

            public SiteGrid(List<double> x, List<double> y)
            {
                _x = x;
                _y = y;
                double maxX = double.MinValue, maxY = double.MinValue;
                _minX = double.MaxValue;
                _minY = double.MaxValue;
                for (int i = 0; i < x.Count; i++)
                {
                    _minX = Math.Min(_minX, x[i]);
                    _minY = Math.Min(_minY, y[i]);
                    maxX = Math.Max(maxX, x[i]);
                    maxY = Math.Max(maxY, y[i]);
                }
                double w = maxX - _minX, h = maxY - _minY;
                CellSize = Math.Sqrt(w * h / x.Count);
                if (!(CellSize > 0))
                    CellSize = Math.Max(w, h) / x.Count;
                if (!(CellSize > 0))
                    CellSize = 1;
                _cols = (int)Math.Min(w / CellSize, 4096) + 1;
                _rows = (int)Math.Min(h / CellSize, 4096) + 1;
                CellSize = Math.Max(CellSize, Math.Max(w / _cols, h / _rows));
                _buckets = new List<int>[_cols * _rows];
                for (int i = 0; i < x.Count; i++)
                {
                    int cx, cy;
                    CellOf(x[i], y[i], out cx, out cy);
                    int b = cy * _cols + cx;
                    if (_buckets[b] == null)
                        _buckets[b] = new List<int>();
                    _buckets[b].Add(i);
                }
            }

            public int MaxRing
            {
                get { return Math.Max(_cols, _rows); }
            }

            public void CellOf(double x, double y, out int cx, out int cy)
            {
                cx = Math.Max(0, Math.Min(_cols - 1, (int)((x - _minX) / CellSize)));
                cy = Math.Max(0, Math.Min(_rows - 1, (int)((y - _minY) / CellSize)));
            }

            /// <summary>
            /// The sites in the buckets at Chebyshev distance r from bucket (cx, cy).
            /// </summary>
            public IEnumerable<int> Ring(int cx, int cy, int r)
            {
                for (int gy = cy - r; gy <= cy + r; gy++)
                {
                    if (gy < 0 || gy >= _rows)
                        continue;
                    bool edgeRow = gy == cy - r || gy == cy + r;
                    for (int gx = cx - r; gx <= cx + r; gx += (edgeRow || r == 0) ? 1 : 2 * r)
                    {
                        if (gx < 0 || gx >= _cols)
                            continue;
                        List<int> bucket = _buckets[gy * _cols + gx];
                        if (bucket != null)
                            foreach (int i in bucket)
                                yield return i;
                    }
                }
            }
        }
    }
}
