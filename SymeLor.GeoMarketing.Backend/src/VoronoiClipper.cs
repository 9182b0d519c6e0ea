using System.Collections.Generic;
using System.Drawing;
using System;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using Vector3D = SymeLor.GeoMarketing.Shared.GeometryTools.Vector3D;

namespace SymeLor.GeoMarketing.Backend
{
    internal class VoronoiClipper
    {
        /// <summary>
        /// Representa un punto que pertenece al outline actual.
        /// <para/>
        /// OriginalPart cambia al punto correspondiente al centro que se esta procesando. ( -1 para vertices sobre la marco).
        /// <para/>
        /// FirstCut y SecondCut representan los indices (en la matriz de puntos globales _points) de los puntos que originaron el corte contra el centro correpondiente a OriginalPart. 
        /// Estos valores se fijan en los puntos originales del marco (no en los puntos nuevos introducidos a raiz de los cortes). Si un punto no pertenece a la linea de corte, entonces FirstCut=SecondCut=-1.
        /// </summary>
        private struct IndexedPoint
        {
            public GeometryTools.Vector3D Coords;
            public int OriginalPart;
            public int FirstCut;
            public int SecondCut;

            public IndexedPoint(GeometryTools.Vector3D coords, int part, int firstCut, int secondCut) {
                Coords = coords;
                OriginalPart = part;
                FirstCut = firstCut;
                SecondCut = secondCut;
            }
        }
        /// <summary>
        /// Structure that holds the information about a point that has been inserted in the original clipping. 
        /// The point are shows as geo-coordinates in order to avoid rounded vector3d and thus be apply the insertion on double or unsigned short vector representations
        /// </summary>
        public struct GeoPointInsertion: IComparable<GeoPointInsertion>
        {
            /// <summary>
            /// Sort index
            /// </summary>
            public int SortIndex;
            /// <summary>
            /// Original difused point from where the insertion come from.
            /// </summary>
            public System.Drawing.Point OriginalP;
            /// <summary>
            /// Original difused point from where the insertion come from.
            /// </summary>
            public System.Drawing.Point OriginalQ;
            /// <summary>
            /// Inserted Point
            /// </summary>
            public System.Drawing.Point InsertedPoint;
            /// <summary>
            /// Compare the insertions based on the insertion index (where the insertion is generated globaly in th clip procedures)
            /// </summary>
            /// <param name="other"></param>
            /// <returns></returns>
            public int CompareTo(GeoPointInsertion other) {
                return SortIndex.CompareTo(other.SortIndex);
            }
            /// <summary>
            /// Boundingbox of the insertions statement
            /// </summary>
            public BoundingBox BoundingBox {
                get {
                    BoundingBox bb = new BoundingBox(this.OriginalP);
                    bb.Extend(this.InsertedPoint);
                    bb.Extend(this.OriginalQ);
                    return bb;
                }
            }
        }

        /// <summary>
        /// Represeta una terna de puntos del frontiera. Si se ven como puntos de la esfera unitaria su medio des-esferizado es el centro del circuncirculo de esos
        /// puntos (mediante circuncentro) y el radio es la distancia euclidiana de cada uno de lps puntos al circuncentro.
        /// </summary>
        private struct IndexTriple
        {
            public int A;
            public int B;
            public int C;

            public IndexTriple(int a, int b, int c) {
                A = a;
                B = b;
                C = c;
            }
        }

        /// <summary>
        /// Representa un punto proyectado sobre la unitaria y una de las direciones de busqueda con incrementos de 1 grado intercalando direccion negativa y positiva:
        /// 0: 0º a la derecha, 1: 1º a la izquierda, 2: 1º a la derecha, 3: 2º a la izquierda, ...
        /// </summary>
        private struct PointDirection
        {
            public GeometryTools.Vector3D Point;
            public int Direction;

            public PointDirection(GeometryTools.Vector3D p, int dir) {
                Point = p;
                // Negative directions are shifted by 1000 before the modulo, so the result is
                // always in 0 to 99. For example, -3 becomes 997 % 100 = 97.
                if (dir < 0)
                    Direction = (1000 + dir) % 100;
                else
                    Direction = dir % 100;
            }
        }

        private struct BBox3D
        {
            public double MinX, MaxX, MinY, MaxY, MinZ, MaxZ;

            public static BBox3D Create() {
                return new BBox3D { MinX = double.PositiveInfinity, MaxX = double.NegativeInfinity, MinY = double.PositiveInfinity, MaxY = double.NegativeInfinity, MinZ = double.PositiveInfinity, MaxZ = double.NegativeInfinity };
            }

            public bool Empty {
                get { return MinX > MaxX || MinY > MaxY || MinZ > MaxZ; }
            }

            public void Add(GeometryTools.Vector3D pt) {
                MinX = Math.Min(MinX, pt.X);
                MaxX = Math.Max(MaxX, pt.X);
                MinY = Math.Min(MinY, pt.Y);
                MaxY = Math.Max(MaxY, pt.Y);
                MinZ = Math.Min(MinZ, pt.Z);
                MaxZ = Math.Max(MaxZ, pt.Z);
            }

            internal bool Contains(GeometryTools.Vector3D pt) {
                return pt.X >= MinX && pt.X <= MaxX &&
                    pt.Y >= MinY && pt.Y <= MaxY &&
                    pt.Z >= MinZ && pt.Z <= MaxZ;
            }
        }

        private class Polygon
        {
            private List<DualPoint> points;

            public Polygon(DualPoint[] pol) {
                points = new List<DualPoint>();
                for (int i = 0; i < pol.Length; i++)
                    points.Add(pol[i]);
            }

            public void Insert(int position, DualPoint point) {
                points.Insert(position, point);
            }

            public void Change(int position, DualPoint point) {
                points[position] = point;
            }

            public DualPoint GetPoint(int position) {
                return points[position];
            }

            public DualPoint[] GetPointArray() {
                return points.ToArray();
            }

            public Point[] GetGeoPoints() {
                Point[] result = new Point[points.Count];
                for (int i = 0; i < result.Length; i++) {
                    result[i] = points[i].GetGeoPoint();
                }
                return result;
            }

            public Vector3D[] GetPoints3D() {
                Vector3D[] result = new Vector3D[points.Count];
                for (int i = 0; i < result.Length; i++) {
                    result[i] = points[i].GetPoint3D();
                }
                return result;
            }
        }

        private class MultiPolygon
        {
            private List<Polygon> polygons;

            public MultiPolygon(Polygon[] multi) {
                polygons = new List<Polygon>();
                for (int i = 0; i < multi.Length; i++)
                    polygons.Add(multi[i]);

            }

            public MultiPolygon(DualPoint[][] multi) {
                polygons = new List<Polygon>();
                for (int i = 0; i < multi.Length; i++) {
                    Polygon polygon = new Polygon(multi[i]);
                    polygons.Add(polygon);
                }
            }

            public MultiPolygon(Point[][] multi) {
                polygons = new List<Polygon>();
                for (int i = 0; i < multi.Length; i++) {
                    DualPoint[] aux = new DualPoint[multi[i].Length];
                    for (int j = 0; j < multi[i].Length; j++) {
                        aux[j] = new DualPoint(multi[i][j]);
                    }
                    Polygon polygon = new Polygon(aux);
                    polygons.Add(polygon);
                }
            }

            public MultiPolygon(Vector3D[][] multi) {
                polygons = new List<Polygon>();
                for (int i = 0; i < multi.Length; i++) {
                    DualPoint[] aux = new DualPoint[multi[i].Length];
                    for (int j = 0; j < multi[i].Length; j++) {
                        aux[j] = new DualPoint(multi[i][j]);
                    }
                    Polygon polygon = new Polygon(aux);
                    polygons.Add(polygon);
                }
            }

            public Polygon[] GetPolygonArray() {
                return polygons.ToArray();
            }

            public Polygon GetPolygon(int position) {
                return polygons[position];
            }

            public Point[][] GetGeoPoints() {
                Point[][] result = new Point[polygons.Count][];
                for (int i = 0; i < polygons.Count; i++) {
                    result[i] = polygons[i].GetGeoPoints();
                }
                return result;
            }

            public int GetPolygonNumber() {
                return polygons.Count;
            }
        }

        public class DualPoint
        {
            private System.Drawing.Point point;
            private Vector3D vector;

            public DualPoint(Vector3D point3D) {
                vector = point3D;
                point = GeometryTools.ToGeoPoint(point3D);
            }

            public DualPoint(System.Drawing.Point geoPoint) {
                vector = GeometryTools.ToPoint3D(geoPoint);
                point = geoPoint;
            }

            public System.Drawing.Point GetGeoPoint() {
                return point;
            }

            public Vector3D GetPoint3D() {
                return vector;
            }


        }

        public class Edge
        {
            public Vector3D A;
            public Vector3D B;

            public Edge(Vector3D a, Vector3D b) {
                A = a;
                B = b;
            }
        }

        public struct PointInsertion
        {
            public Vector3D OriginalP;
            public Vector3D OriginalQ;
            public Vector3D InsertedPoint;
        }


        private int[] PLUSMINUS1 = new int[] { 0, 1, -1 };

        //El poligono de recorte
        private Vector3D[][] _origClip;

        //Lista de anillos del poligono resultante (contien puntos nuevos junto a los orignales
        private List<List<IndexedPoint>> _mainClip;

        // Los centros de los circuncirculos de los puntos originales del frontiera (usado para conexion vectores de direccion en los
        // puntos de acceso de los poligonos)
        private Dictionary<IndexTriple, Vector3D> _centers;

        //Lista de puntos de los poligonos del resultado
        private List<Vector3D> _points;

        //Puntos de control de insercion de nuevos puntos en los contornos
        private List<List<PointInsertion>> _insertions;

        //Puntos de corte de los rayos proyectados. El contenido son los puntos de corte en el poliedro original
        private Dictionary<PointDirection, PairOf<Vector3D>> _originalCutPoints;

        //base de datos to store this information
        private CachedBTree<Vector3D, int> _cachedPointToChains;
        private CachedList<Vector3D> _cachedChains;

        /// <summary>
        /// Constructor: recibe el poliedro sobre el que realizar los cortes
        /// </summary>
        /// <param name="clipPolygon"></param>
        public VoronoiClipper(GeometryTools.Vector3D[][] clipPolygon,List<GeometryTools.Vector3D> points) {
            _origClip = clipPolygon;
            _mainClip = null;
            //tomar los puntos de los centros
            _points = points;

            _centers = new Dictionary<IndexTriple, Vector3D>();

            _insertions = new List<List<PointInsertion>>();
            for (int i = 0; i < clipPolygon.Length; i++) {
                _insertions.Add(new List<PointInsertion>());
            }

            _originalCutPoints = new Dictionary<PointDirection, PairOf<Vector3D>>();
        }

        /// <summary>
        /// The three indices are sorted ascending so that any permutation of the same triple hits
        /// the same cache entry. Each circumcenter is computed once and is bitwise identical for
        /// every region that shares it.
        /// </summary>
        private Vector3D GetCenter(int a, int b, int c) {
            int aux;
            if (a > b) {
                aux = a; a = b; b = aux;
            }
            if (b > c) {
                aux = b; b = c; c = aux;
                if (a > b) {
                    aux = a; a = b; b = aux;
                }
            }
            IndexTriple t = new IndexTriple(a, b, c);
            if (_centers.ContainsKey(t))
                return _centers[t];
            Vector3D center = GeometryTools.CircumCenter(_points[a], _points[b], _points[c]);
            _centers[t] = center;
            return center;
        }

        /// <summary>
        /// Realiza el corte del poliedro recogido en el constructor. Retorna el poliedro resultante.
        /// </summary>
        /// <param name="centerIndex">Punto con el que centrar el corte (areas de influencia)</param>
        /// <returns></returns>
        public Vector3D[][] VoronoiClip(int centerIndex) {
            // With zero or one generating point there is nothing to cut against. The original
            // rings are returned as they are, by reference and not as a copy.
            if (_points.Count <= 1)
                return _origClip;

            //El corte comienza con el poliedro original
            _mainClip = new List<List<IndexedPoint>>();
            for (int i = 0; i < _origClip.Length; i++) {
                List<IndexedPoint> ring = new List<IndexedPoint>();
                for (int j = 0; j < _origClip[i].Length; j++) {
                    ring.Add(new IndexedPoint(_origClip[i][j], i, -1, -1));
                }
                _mainClip.Add(ring);
            }
            List<List<IndexedPoint>> currentOutline = _mainClip;


            Dictionary<Vector3D, Boolean> visitedPoints = new Dictionary<Vector3D, bool>();
            visitedPoints[_points[centerIndex]] = true;

            //Ordenar los puntos con los que hacer el corte por distancia respecto del centro
            int[] index = new int[_points.Count];
            double[] dist = new double[index.Length];
            for (int i = 0; i < dist.Length; i++) {
                index[i] = i;
                dist[i] = GeometryTools.Distance3D(_points[centerIndex], _points[i]);
            }
            // Points are cut nearest first. The nearer bisectors shrink the outline early, so the
            // bounding box test skips most farther points without clipping.
            Array.Sort(dist, index); //ordenar de menor a maor distancia a _points[centerIndex]

            bool outlineBBNotReady = true;
            BBox3D currentOutlineBoundingBox = BBox3D.Create();
            for (int i = 0; i < _points.Count; i++) {
                int searchPoint = index[i];
                // A point whose coordinates equal the center's or an already visited point is
                // skipped. This prevents a degenerate bisector between coincident points.
                if (searchPoint != centerIndex && !visitedPoints.ContainsKey(_points[searchPoint])) {
                    visitedPoints[_points[searchPoint]] = true;
                    if (outlineBBNotReady) {
                        currentOutlineBoundingBox = BBox3D.Create();
                        for (int k = 0; k < currentOutline.Count; k++) {
                            for (int j = 0; j < currentOutline[k].Count; j++) {
                                currentOutlineBoundingBox.Add(currentOutline[k][j].Coords);
                            }
                        }
                        outlineBBNotReady = false;
                    }

                    Vector3D clipPlane = GeometryTools.CentralPlane(_points[centerIndex], _points[searchPoint]);
                    // The outline is clipped only when the plane splits its box. A box lying
                    // wholly outside the half-space leaves an empty outline. The box
                    // is rebuilt only after a clip changes the outline.
                    if (BoxCrossesPlane(currentOutlineBoundingBox, clipPlane)) {
                        currentOutline = Clip(currentOutline, clipPlane, currentOutlineBoundingBox, centerIndex, searchPoint);
                        outlineBBNotReady = true;
                    } else if (!currentOutlineBoundingBox.Empty && !GeometryTools.PointInHalfSpace(new Vector3D(currentOutlineBoundingBox.MinX, currentOutlineBoundingBox.MinY, currentOutlineBoundingBox.MinZ), clipPlane)) {
                        currentOutline = new List<List<IndexedPoint>>();
                        outlineBBNotReady = true;
                    }
                }
            }

            //Integrate  all insertions
            Dictionary<Vector3D, bool> importantInsertedPoints = new Dictionary<Vector3D, bool>();
            foreach (List<PointInsertion> part in _insertions) {
                foreach (PointInsertion pi in part) {
                    importantInsertedPoints[pi.InsertedPoint] = true;
                }
            }
            foreach (List<IndexedPoint> part in currentOutline) {
                foreach (IndexedPoint ip in part) {
                    importantInsertedPoints.Remove(ip.Coords);
                }
            }

            for (int p = 0; p < _origClip.Length; p++) {
                foreach (Vector3D vector in importantInsertedPoints.Keys) {
                    RemoveInsertions(p, vector);
                }
                List<PointInsertion> list = _insertions[p];

                // Insertions that coincide with one of their own endpoints would add a duplicate
                // vertex, so they are removed before they are applied.
                for (int i = list.Count - 1; i >= 0; i--) {
                    PointInsertion pi = list[i];
                    if (pi.OriginalP == pi.InsertedPoint || pi.OriginalQ == pi.InsertedPoint)
                        list.RemoveAt(i);
                }
                // _origClip is modified in place here. Later calls on the same instance clip rings
                // that already contain these points.
                ApplyInsertions(list, ref _origClip[p]);
            }

            //Copiar el resultado en la salida
            Vector3D[][] result = new Vector3D[currentOutline.Count][];
            for (int i = 0; i < currentOutline.Count; i++) {
                result[i] = new Vector3D[currentOutline[i].Count];
                for (int j = 0; j < currentOutline[i].Count; j++) {
                    result[i][j] = currentOutline[i][j].Coords;
                }
            }

            return result;

        }

        /// <summary>
        /// Realiza el corte de la figura outline que representa un conjunto de anillos, por el plano clipPlane.
        /// </summary>
        /// <param name="outline"></param>
        /// <param name="clipPlane"></param>
        /// <returns></returns>
        private List<List<IndexedPoint>> Clip(List<List<IndexedPoint>> outline, Vector3D clipPlane, BBox3D bbox, int center, int partner) {
            List<int> openIndices = new List<int>();
            List<List<IndexedPoint>> result = ClipOnPlane(outline, clipPlane, center, partner, openIndices, null, null);

            // With no open piece, either no ring crossed the plane or each crossed and was
            // rejoined through its own wrap-around, so nothing needs merging. A single open piece
            // has no partner and is returned as it is, with its endpoints implicitly joined.
            if (openIndices.Count == 0)
                return result;

            if (openIndices.Count == 1)
                return result;

            MergeOpenRings(clipPlane, openIndices, result, null);

            return result;
        }

        private List<List<IndexedPoint>> ClipOnPlane(List<List<IndexedPoint>> outline, Vector3D clipPlane,
            int center, int partner, List<int> openIndices, List<List<Edge>> edges, List<List<Edge>> resultEdges) {
            List<List<IndexedPoint>> result = new List<List<IndexedPoint>>();

            for (int g = 0; g < outline.Count; g++) {
                List<IndexedPoint> ring = outline[g];
                List<Edge> ringEdges = edges != null ? edges[g] : null;
                List<IndexedPoint> newRing = new List<IndexedPoint>();
                List<IndexedPoint> currentRing = newRing;
                int newIndex = result.Count;
                // The walk starts with current set to the last vertex, so the closing edge (last,
                // first) is handled in the first iteration and every edge is visited exactly once.
                IndexedPoint current = ring[ring.Count - 1];
                Boolean currInHS = GeometryTools.PointInHalfSpace(current.Coords, clipPlane);


                for (int i = 0; i < ring.Count; i++) {
                    IndexedPoint other = ring[i];
                    Boolean otherInHS = GeometryTools.PointInHalfSpace(other.Coords, clipPlane);
                    if (otherInHS) {
                        if (!currInHS) {
                            if (currentRing == null)
                                currentRing = new List<IndexedPoint>();
                            // Both endpoints carry cut indices, so they lie on earlier bisector
                            // cuts. If they share a cut partner, the new crossing is the common
                            // circumcenter of center, partner and that shared point. It comes from
                            // GetCenter and is not intersected numerically, so neighbouring
                            // regions produce the identical vertex.
                            if (current.FirstCut >= 0 && other.FirstCut >= 0) {
                                if (current.FirstCut == other.FirstCut || current.FirstCut == other.SecondCut) {
                                    currentRing.Add(new IndexedPoint(GetCenter(center, partner, current.FirstCut), -1, partner, current.FirstCut));
                                    // The shared edge keeps the end that lies inside the
                                    // half-space and has its outside end moved to the
                                    // circumcenter. Which of A and B moves depends on how the edge
                                    // was stored.
                                    if (ringEdges != null) {
                                        for (int k = 0; k < ringEdges.Count; k++) {
                                            if (EqualPosition(ringEdges[k].A, current.Coords) && EqualPosition(ringEdges[k].B, other.Coords)) {
                                                Edge ee = ringEdges[k];
                                                ee.A = GetCenter(center, partner, current.FirstCut);
                                                ringEdges[k] = ee;
                                                break;
                                            } else if (EqualPosition(ringEdges[k].B, current.Coords) && EqualPosition(ringEdges[k].A, other.Coords)) {
                                                Edge ee = ringEdges[k];
                                                ee.B = GetCenter(center, partner, current.FirstCut);
                                                ringEdges[k] = ee;
                                                break;
                                            }
                                        }
                                    }
                                } else if (current.SecondCut == other.FirstCut || (current.SecondCut >= 0 && current.SecondCut == other.SecondCut)) {
                                    currentRing.Add(new IndexedPoint(GetCenter(center, partner, current.SecondCut), -1, partner, current.SecondCut));
                                    if (ringEdges != null) {
                                        for (int k = 0; k < ringEdges.Count; k++) {
                                            if (EqualPosition(ringEdges[k].A, current.Coords) && EqualPosition(ringEdges[k].B, other.Coords)) {
                                                Edge ee = ringEdges[k];
                                                ee.A = GetCenter(center, partner, current.SecondCut);
                                                ringEdges[k] = ee;
                                                break;
                                            } else if (EqualPosition(ringEdges[k].B, current.Coords) && EqualPosition(ringEdges[k].A, other.Coords)) {
                                                Edge ee = ringEdges[k];
                                                ee.B = GetCenter(center, partner, current.SecondCut);
                                                ringEdges[k] = ee;
                                                break;
                                            }
                                        }
                                    }
                                } else {
                                    // Otherwise the crossing point is computed by intersection. If
                                    // the point belongs to an original ring (OriginalPart >= 0),
                                    // an insertion is recorded so the same point can later be
                                    // spliced into the source polygon between P and Q.
                                    Vector3D clipped = GetCrossPoint(current.Coords, outline[g][i].Coords, clipPlane);
                                    currentRing.Add(new IndexedPoint(clipped, current.OriginalPart, partner, -1));
                                    if (current.OriginalPart >= 0) {
                                        PointInsertion pi = new PointInsertion();
                                        pi.InsertedPoint = clipped;
                                        pi.OriginalP = current.Coords;
                                        pi.OriginalQ = other.Coords;
                                        _insertions[current.OriginalPart].Add(pi);
                                    }
                                }
                            } else {
                                Vector3D clipped = GetCrossPoint(current.Coords, outline[g][i].Coords, clipPlane);
                                currentRing.Add(new IndexedPoint(clipped, current.OriginalPart, partner, -1));
                                if (current.OriginalPart >= 0) {
                                    PointInsertion pi = new PointInsertion();
                                    pi.InsertedPoint = clipped;
                                    pi.OriginalP = current.Coords;
                                    pi.OriginalQ = other.Coords;
                                    _insertions[current.OriginalPart].Add(pi);
                                }
                            }
                        }
                        currentRing.Add(other);
                    } else {
                        if (currInHS) {
                            if (current.FirstCut >= 0 && other.FirstCut >= 0) {
                                if (current.FirstCut == other.FirstCut || current.FirstCut == other.SecondCut) {
                                    currentRing.Add(new IndexedPoint(GetCenter(center, partner, current.FirstCut), -1, partner, current.FirstCut));
                                    if (ringEdges != null) {
                                        for (int k = 0; k < ringEdges.Count; k++) {
                                            if (EqualPosition(ringEdges[k].A, current.Coords) && EqualPosition(ringEdges[k].B, other.Coords)) {
                                                Edge ee = ringEdges[k];
                                                ee.B = GetCenter(center, partner, current.FirstCut);
                                                ringEdges[k] = ee;
                                                break;
                                            } else if (EqualPosition(ringEdges[k].B, current.Coords) && EqualPosition(ringEdges[k].A, other.Coords)) {
                                                Edge ee = ringEdges[k];
                                                ee.A = GetCenter(center, partner, current.FirstCut);
                                                ringEdges[k] = ee;
                                                break;
                                            }
                                        }
                                    }
                                } else if (current.SecondCut == other.FirstCut || (current.SecondCut >= 0 && current.SecondCut == other.SecondCut)) {
                                    currentRing.Add(new IndexedPoint(GetCenter(center, partner, current.SecondCut), -1, partner, current.SecondCut));
                                    if (ringEdges != null) {
                                        for (int k = 0; k < ringEdges.Count; k++) {
                                            if (EqualPosition(ringEdges[k].A, current.Coords) && EqualPosition(ringEdges[k].B, other.Coords)) {
                                                Edge ee = ringEdges[k];
                                                ee.B = GetCenter(center, partner, current.SecondCut);
                                                ringEdges[k] = ee;
                                                break;
                                            } else if (EqualPosition(ringEdges[k].B, current.Coords) && EqualPosition(ringEdges[k].A, other.Coords)) {
                                                Edge ee = ringEdges[k];
                                                ee.A = GetCenter(center, partner, current.SecondCut);
                                                ringEdges[k] = ee;
                                                break;
                                            }
                                        }
                                    }
                                } else {
                                    Vector3D clipped = GetCrossPoint(current.Coords, outline[g][i].Coords, clipPlane);
                                    currentRing.Add(new IndexedPoint(clipped, current.OriginalPart, partner, -1));
                                    if (current.OriginalPart >= 0) {
                                        PointInsertion pi = new PointInsertion();
                                        pi.InsertedPoint = clipped;
                                        pi.OriginalP = current.Coords;
                                        pi.OriginalQ = other.Coords;
                                        _insertions[current.OriginalPart].Add(pi);
                                    }
                                }
                            } else {
                                Vector3D clipped = GetCrossPoint(current.Coords, outline[g][i].Coords, clipPlane);
                                currentRing.Add(new IndexedPoint(clipped, current.OriginalPart, partner, -1));
                                if (current.OriginalPart >= 0) {
                                    PointInsertion pi = new PointInsertion();
                                    pi.InsertedPoint = clipped;
                                    pi.OriginalP = current.Coords;
                                    pi.OriginalQ = other.Coords;
                                    _insertions[current.OriginalPart].Add(pi);
                                }
                            }
                            // Leaving the half-space ends an open piece. Its index is stored for
                            // MergeOpenRings, and currentRing is set to null so that a later entry
                            // starts a new piece.
                            openIndices.Add(result.Count);
                            result.Add(currentRing);
                            if (resultEdges != null) {
                                resultEdges.Add(AddContainedEdges(ringEdges, currentRing));
                            }
                            currentRing = null;
                        }
                    }
                    currInHS = otherInHS;
                    current = other;
                }
                // If currentRing is still newRing, the ring was never left. It was either fully
                // inside and is kept whole, or it never entered and is empty and dropped.
                if (currentRing == newRing) { // The ring was never left, it is kept whole.
                    if (currentRing.Count > 0) {
                        result.Add(currentRing);
                        if (resultEdges != null) {
                            resultEdges.Add(AddContainedEdges(ringEdges, currentRing));
                        }
                    }
                } else {
                    // The ring was left at least once and re-entered before the wrap. The points
                    // gathered before the first exit, in newRing, are appended to the last piece,
                    // which replaces newRing at its reserved index newIndex. For a ring that ended
                    // outside, currentRing is null and the open piece already stored for newRing
                    // is left in place.
                    if (currentRing != null) { // Continue a ring dwelling already in the half space.
                        currentRing.AddRange(newRing);
                        if (resultEdges != null) {
                            resultEdges[newIndex] = AddContainedEdges(ringEdges, currentRing);
                        }
                        result[newIndex] = currentRing;
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Realiza el corte del poliedro recogido en el constructor. Retorna el poliedro resultante + la lista de aristas que realizan el corte.
        /// </summary>
        /// <param name="centerIndex">Punto con el que centrar el corte (areas de influencia)</param>
        /// <returns></returns>
        public Vector3D[][] VoronoiClipPlus(int centerIndex, out List<List<Edge>> edges) {
            edges = new List<List<Edge>>();
            // si no hay puntos con que cortar o solamente hay un centro, el resultado es el poliedro inicial
            if (_points.Count <= 1) {
                for (int i = 0; i < _origClip.GetLength(0); i++) {
                    edges.Add(new List<Edge>());
                }
                return _origClip;
            }

            //El corte comienza con el poliedro original
            _mainClip = new List<List<IndexedPoint>>();
            for (int i = 0; i < _origClip.Length; i++) {
                List<IndexedPoint> ring = new List<IndexedPoint>();
                for (int j = 0; j < _origClip[i].Length; j++) {
                    ring.Add(new IndexedPoint(_origClip[i][j], i, -1, -1));
                }
                _mainClip.Add(ring);
            }
            List<List<IndexedPoint>> currentOutline = _mainClip;


            Dictionary<Vector3D, Boolean> visitedPoints = new Dictionary<Vector3D, bool>();
            visitedPoints[_points[centerIndex]] = true;

            //Ordenar los puntos con los que hacer el corte por distancia respecto del centro
            int[] index = new int[_points.Count];
            double[] dist = new double[index.Length];
            for (int i = 0; i < dist.Length; i++) {
                index[i] = i;
                dist[i] = GeometryTools.Distance3D(_points[centerIndex], _points[i]);
            }
            Array.Sort(dist, index); //ordenar de menor a maor distancia a _points[centerIndex]

            bool outlineBBNotReady = true;
            BBox3D currentOutlineBoundingBox = BBox3D.Create();
            for (int i = 0; i < currentOutline.Count; i++) {
                edges.Add(new List<Edge>());
            }
            for (int i = 0; i < _points.Count; i++) {
                int searchPoint = index[i];
                if (searchPoint != centerIndex && !visitedPoints.ContainsKey(_points[searchPoint])) {
                    visitedPoints[_points[searchPoint]] = true;
                    if (outlineBBNotReady) {
                        currentOutlineBoundingBox = BBox3D.Create();
                        for (int k = 0; k < currentOutline.Count; k++) {
                            for (int j = 0; j < currentOutline[k].Count; j++) {
                                currentOutlineBoundingBox.Add(currentOutline[k][j].Coords);
                            }
                        }
                        outlineBBNotReady = false;
                    }

                    Vector3D clipPlane = GeometryTools.CentralPlane(_points[centerIndex], _points[searchPoint]);

                    if (BoxCrossesPlane(currentOutlineBoundingBox, clipPlane)) {
                        currentOutline = ClipPlus(currentOutline, clipPlane, currentOutlineBoundingBox, centerIndex, searchPoint, ref edges);
                        outlineBBNotReady = true;
                    } else if (!currentOutlineBoundingBox.Empty && !GeometryTools.PointInHalfSpace(new Vector3D(currentOutlineBoundingBox.MinX, currentOutlineBoundingBox.MinY, currentOutlineBoundingBox.MinZ), clipPlane)) {
                        currentOutline = new List<List<IndexedPoint>>();
                        edges = new List<List<Edge>>();
                        outlineBBNotReady = true;
                    }
                }
            }

            //Integrate  all insertions
            Dictionary<Vector3D, bool> importantInsertedPoints = new Dictionary<Vector3D, bool>();
            foreach (List<PointInsertion> part in _insertions) {
                foreach (PointInsertion pi in part) {
                    importantInsertedPoints[pi.InsertedPoint] = true;
                }
            }
            foreach (List<IndexedPoint> part in currentOutline) {
                foreach (IndexedPoint ip in part) {
                    importantInsertedPoints.Remove(ip.Coords);
                }
            }

            for (int p = 0; p < _origClip.Length; p++) {
                foreach (Vector3D vector in importantInsertedPoints.Keys) {
                    RemoveInsertions(p, vector);
                }
                List<PointInsertion> list = _insertions[p];


                for (int i = list.Count - 1; i >= 0; i--) {
                    PointInsertion pi = list[i];
                    if (pi.OriginalP == pi.InsertedPoint || pi.OriginalQ == pi.InsertedPoint)
                        list.RemoveAt(i);
                }
                ApplyInsertions(list, ref _origClip[p]);
            }

            //Copiar el resultado en la salida
            Vector3D[][] result = new Vector3D[currentOutline.Count][];
            for (int i = 0; i < currentOutline.Count; i++) {
                result[i] = new Vector3D[currentOutline[i].Count];
                for (int j = 0; j < currentOutline[i].Count; j++) {
                    result[i][j] = currentOutline[i][j].Coords;
                }
            }

            return result;

        }

        private static bool BoxCrossesPlane(BBox3D bbox, Vector3D clipPlane) {
            // simple detection by sampling each of the 8 corners
            bool current = GeometryTools.PointInHalfSpace(new Vector3D(bbox.MinX, bbox.MinY, bbox.MinZ), clipPlane);
            bool other = GeometryTools.PointInHalfSpace(new Vector3D(bbox.MinX, bbox.MinY, bbox.MaxZ), clipPlane);
            if (other != current) return true;
            other = GeometryTools.PointInHalfSpace(new Vector3D(bbox.MinX, bbox.MaxY, bbox.MinZ), clipPlane);
            if (other != current) return true;
            other = GeometryTools.PointInHalfSpace(new Vector3D(bbox.MinX, bbox.MaxY, bbox.MaxZ), clipPlane);
            if (other != current) return true;
            other = GeometryTools.PointInHalfSpace(new Vector3D(bbox.MaxX, bbox.MinY, bbox.MinZ), clipPlane);
            if (other != current) return true;
            other = GeometryTools.PointInHalfSpace(new Vector3D(bbox.MaxX, bbox.MinY, bbox.MaxZ), clipPlane);
            if (other != current) return true;
            other = GeometryTools.PointInHalfSpace(new Vector3D(bbox.MaxX, bbox.MaxY, bbox.MinZ), clipPlane);
            if (other != current) return true;
            other = GeometryTools.PointInHalfSpace(new Vector3D(bbox.MaxX, bbox.MaxY, bbox.MaxZ), clipPlane);
            if (other != current) return true;

            return false;
        }

        private List<List<IndexedPoint>> ClipPlus(List<List<IndexedPoint>> outline, Vector3D clipPlane,
            BBox3D bbox, int center, int partner, ref List<List<Edge>> edges) {
            List<int> openIndices = new List<int>();
            List<List<Edge>> resultEdges = new List<List<Edge>>();
            List<List<IndexedPoint>> result = ClipOnPlane(outline, clipPlane, center, partner, openIndices, edges, resultEdges);

            if (openIndices.Count == 0) {
                edges = resultEdges;
                return result;
            }

            // A single open ring is closed by one cut edge from its first to its last point. That
            // edge is recorded so later merging can find it on both neighbouring regions.
            if (openIndices.Count == 1) {
                Edge tt = new Edge(result[openIndices[0]][0].Coords, result[openIndices[0]][result[openIndices[0]].Count - 1].Coords);
                resultEdges[openIndices[0]].Add(tt);
                edges = resultEdges;
                return result;
            }


            MergeOpenRings(clipPlane, openIndices, result, resultEdges);

            edges = resultEdges;

            return result;
        }

        private static void MergeOpenRings(Vector3D clipPlane, List<int> openIndices, List<List<IndexedPoint>> result, List<List<Edge>> resultEdges) {
            int[] indices = new int[2 * openIndices.Count];
            double[] sortedCoordinates = new double[2 * openIndices.Count];

            // The endpoints of the open rings are sorted along the axis where the plane normal has
            // its smallest absolute component. That axis lies most nearly along the cut line, so
            // the sort orders the endpoints along the line. If two components tie, the earlier
            // test, X before Y, decides.
            if (Math.Abs(clipPlane.X) <= Math.Abs(clipPlane.Z) && Math.Abs(clipPlane.X) <= Math.Abs(clipPlane.Y)) {
                for (int k = 0; k < openIndices.Count; k++) {
                    sortedCoordinates[2 * k] = result[openIndices[k]][0].Coords.X;
                    indices[2 * k] = openIndices[k];
                    sortedCoordinates[2 * k + 1] = result[openIndices[k]][result[openIndices[k]].Count - 1].Coords.X;
                    // Start points are stored as the ring index and end points as its bitwise
                    // complement (~i, which is -i-1). One int array can then carry both the ring
                    // and which end of it is meant, and a negative value always means "end". For
                    // example, ring 3 gives 3 for its start and -4 for its end.
                    indices[2 * k + 1] = ~openIndices[k];
                }
            } else if (Math.Abs(clipPlane.Y) <= Math.Abs(clipPlane.Z) && Math.Abs(clipPlane.Y) <= Math.Abs(clipPlane.X)) {
                for (int k = 0; k < openIndices.Count; k++) {
                    sortedCoordinates[2 * k] = result[openIndices[k]][0].Coords.Y;
                    indices[2 * k] = openIndices[k];
                    sortedCoordinates[2 * k + 1] = result[openIndices[k]][result[openIndices[k]].Count - 1].Coords.Y;
                    indices[2 * k + 1] = ~openIndices[k];
                }
            } else {
                for (int k = 0; k < openIndices.Count; k++) {
                    sortedCoordinates[2 * k] = result[openIndices[k]][0].Coords.Z;
                    indices[2 * k] = openIndices[k];
                    sortedCoordinates[2 * k + 1] = result[openIndices[k]][result[openIndices[k]].Count - 1].Coords.Z;
                    indices[2 * k + 1] = ~openIndices[k];
                }
            }

            Array.Sort(sortedCoordinates, indices);

            // After sorting, consecutive pairs (2k, 2k+1) are endpoints that face each other
            // across the cut line and are joined by a segment along it. This assumes the open
            // rings alternate in and out along the line.
            for (int k = 0; k < openIndices.Count; k++) {
                int current = indices[2 * k];
                int next = indices[2 * k + 1];

                // make sure the smaller abs(index) is first
                int cooC = current >= 0 ? current : ~current;
                int cooN = next >= 0 ? next : ~next;
                if (cooC > cooN) {
                    int aux = current;
                    current = next;
                    next = aux;
                }

                // check whether the outline is already complete
                if (current == ~next) {
                    if (resultEdges != null) {
                        if (current < 0) {
                            Edge ss = new Edge(result[~current][0].Coords, result[next][result[next].Count - 1].Coords);
                            resultEdges[~current].Add(ss);
                        } else {
                            Edge ss = new Edge(result[current][0].Coords, result[~next][result[~next].Count - 1].Coords);
                            resultEdges[current].Add(ss);
                        }
                    }

                    continue;
                }

                // Now there are four possible combinations that have to be considered.
                if (current < 0) {
                    if (next < 0) {
                        // both indices are negative, i.e. both polygons remain open and have to be 
                        // connected by a third segment going from the end of polygon[~current] to 
                        // the start of polygon[~next]. The remaining items in result are merged
                        // into polygon[~current], so polygon[~next] can be discarded.
                        if (resultEdges != null) {
                            Edge ss = new Edge(result[~current][result[~current].Count - 1].Coords, result[~next][result[~next].Count - 1].Coords);
                            resultEdges[~current].Add(ss);
                            foreach (Edge ii in resultEdges[~next]) {
                                resultEdges[~current].Add(ii);
                            }
                            resultEdges.RemoveAt(~next);
                        }

                        // The end of ~current joins the end of ~next, so ~next is reversed before
                        // it is appended. This keeps the walk direction continuous through the cut
                        // segment.
                        result[~next].Reverse();
                        result[~current].AddRange(result[~next]);
                        result.RemoveAt(~next);
                        // A ring has just been removed from result, so every later entry in
                        // indices is shifted to the new numbering. The merged-away ring's other
                        // end is redirected to the ring that absorbed it. Complemented indices
                        // move in the opposite direction, because ~x grows as x shrinks.
                        for (int m = 2 * k + 2; m < indices.Length; m++) {
                            if (indices[m] == ~next)
                                indices[m] = current;
                            else if (indices[m] < next)
                                indices[m]++;
                            else if (indices[m] > ~next)
                                indices[m]--;
                        }
                    } else {
                        // ~current is outside next. The remaining items in result are merged into
                        // the end of polygon[~current].
                        if (resultEdges != null) {
                            Edge ss = new Edge(result[~current][result[~current].Count - 1].Coords, result[next][0].Coords);
                            resultEdges[~current].Add(ss);
                            foreach (Edge ii in resultEdges[next]) {
                                resultEdges[~current].Add(ii);
                            }
                            resultEdges.RemoveAt(next);
                        }
                        result[~current].AddRange(result[next]);
                        result.RemoveAt(next);
                        for (int m = 2 * k + 2; m < indices.Length; m++) {
                            if (indices[m] == ~next)
                                indices[m] = current;
                            else if (indices[m] > next)
                                indices[m]--;
                            else if (indices[m] < ~next)
                                indices[m]++;
                        }
                    }
                } else if (next < 0) {
                    // current is positive, ~next is negative, and the indices are in the order
                    // (current, ~next) -- i.e. the positive index comes first. The remaining 
                    // items in result are inserted at the beginning of polygon[~next].
                    if (resultEdges != null) {
                        Edge ss = new Edge(result[current][0].Coords, result[~next][result[~next].Count - 1].Coords);
                        resultEdges[current].Add(ss);
                        foreach (Edge ii in resultEdges[~next]) {
                            resultEdges[current].Add(ii);
                        }
                        resultEdges.RemoveAt(~next);
                    }
                    result[current].InsertRange(0, result[~next]);
                    result.RemoveAt(~next);
                    for (int m = 2 * k + 2; m < indices.Length; m++) {
                        if (indices[m] == ~next)
                            indices[m] = current;
                        else if (indices[m] < next)
                            indices[m]++;
                        else if (indices[m] > ~next)
                            indices[m]--;
                    }
                } else {
                    // both indices are positive, i.e. the start of polygon[current] is close to
                    // the end of polygon[next]. The remaining items in result are inserted in reverse 
                    // order at the beginning of polygon[current].
                    if (resultEdges != null) {
                        Edge ss = new Edge(result[current][0].Coords, result[next][0].Coords);
                        resultEdges[current].Add(ss);
                        foreach (Edge ii in resultEdges[next]) {
                            resultEdges[current].Add(ii);
                        }
                        resultEdges.RemoveAt(next);
                    }
                    // Here the start of current meets the start of next. Reversing next lets it be
                    // prepended so that its original start ends up right before current's start.
                    result[next].Reverse();
                    result[current].InsertRange(0, result[next]);
                    result.RemoveAt(next);
                    for (int m = 2 * k + 2; m < indices.Length; m++) {
                        if (indices[m] == ~next)
                            indices[m] = current;
                        else if (indices[m] > next)
                            indices[m]--;
                        else if (indices[m] < ~next)
                            indices[m]++;
                    }
                }
            }
        }


        private List<Edge> AddContainedEdges(List<Edge> currentEdges, List<IndexedPoint> currentRing) {
            List<Edge> newEdges = new List<Edge>();
            for (int k = 0; k < currentEdges.Count; k++) {

                Edge ee = currentEdges[k];
                int auxIndex;
                for (int i = 0; i < currentRing.Count; i++) {
                    if (i < currentRing.Count - 1)
                        auxIndex = i + 1;
                    else
                        auxIndex = 0;

                    if ((EqualPosition(currentRing[i].Coords, ee.A) && EqualPosition(currentRing[auxIndex].Coords, ee.B)) ||
                        (EqualPosition(currentRing[i].Coords, ee.B) && EqualPosition(currentRing[auxIndex].Coords, ee.A)))
                        newEdges.Add(ee);
                }
            }
            return newEdges;
        }

        private Vector3D GetCrossPoint(Vector3D p, Vector3D q, Vector3D cutPlane) {

            #region step0+step1
            // step 0 + step 1
            double maxX = Math.Max(p.X, p.Y);
            double maxY = Math.Max(q.X, q.Y);
            double theta = Math.Atan2(q.Z - p.Z, maxY - maxX);

            int direction = (int)Math.Round(theta / Math.PI * 100);
            #endregion

            PairOf<Vector3D> pt;
            Vector3D clipped;
            // The offsets 0, +1 and -1 tolerate rounding of the quantised direction. A hit reuses
            // the original edge a point was cut from, so repeated cuts intersect the original
            // segment and not an already rounded one.
            foreach (int p1 in PLUSMINUS1) {
                if (_originalCutPoints.ContainsKey(new PointDirection(p, direction + p1))) {
                    pt = _originalCutPoints[new PointDirection(p, direction + p1)];
                    clipped = GeometryTools.CrossingPoint(pt[0], pt[1], cutPlane);
                    // The new point is registered under the same original pair, so a later cut
                    // through an edge that ends at it can again reach the original segment.
                    _originalCutPoints[new PointDirection(clipped, direction)] = pt;
                    return clipped;
                }

                if (_originalCutPoints.ContainsKey(new PointDirection(q, direction + p1))) {
                    pt = _originalCutPoints[new PointDirection(q, direction + p1)];
                    clipped = GeometryTools.CrossingPoint(pt[0], pt[1], cutPlane);
                    _originalCutPoints[new PointDirection(clipped, direction)] = pt;
                    return clipped;
                }
            }

            #region step 4
            Vector3D res = GeometryTools.CrossingPoint(p, q, cutPlane);

            _originalCutPoints[new PointDirection(res, direction)] = new PairOf<Vector3D>(p, q);
            #endregion

            return res;
        }

        /// <summary>
        /// Removing an insertion reroutes any later insertion that was anchored on the removed
        /// point. Its endpoint is replaced by the removed point's own endpoint, so the chain of
        /// splits on one original edge stays connected.
        /// </summary>
        private void RemoveInsertions(int partIndex, Vector3D point) {
            if (partIndex < 0)
                return;
            List<PointInsertion> list = _insertions[partIndex];

            for (int i = list.Count - 1; i >= 0; i--) {
                PointInsertion pi = list[i];
                // The loop runs backwards because RemoveAt shifts the entries after i. The inner
                // loop from i looks only at insertions recorded after the removed one.
                if (pi.InsertedPoint == point) {
                    list.RemoveAt(i);
                    for (int j = i; j < list.Count; j++) {
                        PointInsertion pto = list[j];
                        if (pi.InsertedPoint == pto.OriginalP) {
                            if (pi.OriginalP == pto.OriginalQ) {
                                pto.OriginalP = pi.OriginalQ;
                                pi.OriginalP = pto.InsertedPoint;
                            } else if (pi.OriginalQ == pto.OriginalQ) {
                                pto.OriginalP = pi.OriginalP;
                                pi.OriginalQ = pto.InsertedPoint;
                            }
                            list[j] = pto;
                        } else if (pi.InsertedPoint == pto.OriginalQ) {
                            if (pi.OriginalP == pto.OriginalP) {
                                pto.OriginalQ = pi.OriginalQ;
                                pi.OriginalP = pto.InsertedPoint;
                            } else if (pi.OriginalQ == pto.OriginalP) {
                                pto.OriginalQ = pi.OriginalP;
                                pi.OriginalQ = pto.InsertedPoint;
                            }
                            list[j] = pto;
                        }

                    }

                }
            }
        }

        public  static bool ApplyInsertions(List<PointInsertion> insertions, ref Vector3D[] coords) {
            if (insertions == null)
                return false;
            if (insertions.Count == 0)
                return false;
            if (coords == null)
                return false;

            BBox3D bbox = BBox3D.Create();
            for (int i = 0; i < coords.Length; i++) {
                bbox.Add(coords[i]);
            }

            List<Vector3D> aux = null;
            foreach (PointInsertion pi in insertions) {
                // Insertions whose endpoints lie outside this ring's bounding box are skipped
                // without a scan. This keeps insertions recorded on other rings from being
                // searched for here.
                if (bbox.Contains(pi.OriginalP) && bbox.Contains(pi.OriginalQ)) {

                    // When an earlier insertion has already copied the ring into aux, later
                    // insertions search aux. Each one therefore sees the points added before it,
                    // and a second cut on an already split edge finds the right sub-edge.
                    Vector3D prev = aux == null ? coords[0] : aux[0];
                    int len = aux == null ? coords.Length : aux.Count;
                    // The ring is walked backwards with prev starting at element 0, so the first
                    // pair tested is the closing edge (last, first). An insertion therefore lands
                    // between the two ends of the edge it was recorded on, in either winding
                    // direction.
                    for (int i = len - 1; i >= 0; i--) {
                        Vector3D next = aux == null ? coords[i] : aux[i];
                        if ((prev == pi.OriginalP && next == pi.OriginalQ) ||
                            (prev == pi.OriginalQ && next == pi.OriginalP)) {
                            if (aux == null)
                                aux = new List<Vector3D>(coords);
                            // Inserting at i + 1 puts the new point between next (at i) and prev
                            // (now at i + 2). Adding 2 to i and then letting the loop decrement it
                            // makes the next iteration see i + 1, the inserted point itself, as
                            // next. Its neighbours P and Q are then no longer adjacent, so the
                            // same insertion cannot match twice.
                            aux.Insert(i + 1, pi.InsertedPoint);
                            i += 2;
                        } else
                            prev = next;
                    }
                }
            }

            // The ref array is replaced only when at least one insertion matched. A false return
            // means coords is still the same array that was passed in.
            if (aux != null) {
                coords = aux.ToArray();
                return true;
            }
            return false;
        }
        public static bool ApplyInsertions(List<GeoPointInsertion> insertions, ref System.Drawing.Point[] coords) {
            if (insertions == null)
                return false;
            if (insertions.Count == 0)
                return false;
            if (coords == null)
                return false;

            RECTANGLE cbbox = new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);
            for (int i = 0; i < coords.Length; i++) {
                cbbox = cbbox.AddL(coords[i]);
            }

            List<System.Drawing.Point> aux = null;
            foreach (GeoPointInsertion pi in insertions) {
                System.Drawing.Point prev = aux == null ? coords[0] : aux[0];
                int len = aux == null ? coords.Length : aux.Count;
                for (int i = len - 1; i >= 0; i--) {
                    System.Drawing.Point next = aux == null ? coords[i] : aux[i];
                    if ((prev == pi.OriginalP && next == pi.OriginalQ) ||
                        (prev == pi.OriginalQ && next == pi.OriginalP)) {
                        if (aux == null)
                            aux = new List<System.Drawing.Point>(coords);
                        aux.Insert(i + 1, pi.InsertedPoint);
                        i += 2;
                    } else
                        prev = next;
                }
            }


            if (aux != null) {
                coords = aux.ToArray();
                return true;
            }
            return false;
        }

        public List<PointInsertion> Insertions {
            get {
                List<PointInsertion> result = new List<PointInsertion>();
                foreach (List<PointInsertion> part in _insertions) {
                    result.AddRange(part);
                }
                return result;
            }
        }

        public static List<GeoPointInsertion> Convert(List<PointInsertion> lpi, ref int nextIndex) {
            List<GeoPointInsertion> lgpi = new List<GeoPointInsertion>();
            foreach (PointInsertion pi in lpi) {
                GeoPointInsertion gpi = new GeoPointInsertion();
                gpi.SortIndex = nextIndex++;
                gpi.InsertedPoint = GeometryTools.ToGeoPoint(pi.InsertedPoint);
                gpi.OriginalP = GeometryTools.ToGeoPoint(pi.OriginalP);
                gpi.OriginalQ = GeometryTools.ToGeoPoint(pi.OriginalQ);
                // An insertion that rounds onto one of its endpoints in map coordinates is
                // dropped, since it would produce a duplicate point. The skipped entry still uses
                // up a SortIndex.
                if ((gpi.InsertedPoint == gpi.OriginalP) || (gpi.InsertedPoint == gpi.OriginalQ))
                    continue;
                lgpi.Add(gpi);
            }
            return lgpi;
        }

        internal void ClearInsertions() {
            foreach (List<PointInsertion> ls in _insertions) {
                ls.Clear();
            }
        }

        public List<Point[][]> VoronoiClip2() {
            // trasform all points in 3D points in the unity sphere
        
            DualPoint[] genPoints = new DualPoint[this._points.Count];
            for (int i = 0; i < genPoints.Length; i++) {
                genPoints[i] = new DualPoint(this._points[i]);
            }

            // create voronoi regions (clipping voroni regions centered on a generating point using the points inside each generating point area of influence) 
            // for each generating point
            List<MultiPolygon> voronoiPart = new List<MultiPolygon>();
            List<List<Edge>>[] calculatedEdges = new List<List<Edge>>[genPoints.Length];

            // Each region gets a fresh clipper over a deep copy of the rings and the point list,
            // because VoronoiClipPlus changes its own _origClip through ApplyInsertions.
            for (int i = 0; i < genPoints.Length; i++) {
                //recuperar la figura original lo que hace falta u olvidar la generacion de esta figura pues se parte de esa misma figura cada vez
                Vector3D[][] multi = new GeometryTools.Vector3D[this._origClip.GetLength(0)][];
                for (int j = 0; j < multi.GetLength(0); j++) {
                    multi[j] = new Vector3D[this._origClip[j].Length];
                    for (int k = 0; k < multi[j].Length; k++) {
                        multi[j][k] = this._origClip[j][k];
                    }
                }

                // para cada clipping voronoi region, inicializar el cliper voronoi con: 
                // el area con cuyos puntos se recortara la figura original
                List<Vector3D> points3D = new List<Vector3D>();

                for (int ii = 0; ii < this._points.Count; ii++) {
                    points3D.Add(this._points[ii]);
                }

                VoronoiClipper vclip = new VoronoiClipper(multi, points3D);

                List<List<Edge>> edges = null;
                voronoiPart.Add(new MultiPolygon(vclip.VoronoiClipPlus(i, out edges)));
                List<PointInsertion> insertion = vclip.Insertions;
                for (int j = 0; j < insertion.Count; j++) {
                    insertion[j] = AdjustInsertion(insertion[j]);
                }
                // The adjusted insertions are appended after the per-ring lists created by the
                // constructor. _insertions therefore grows by one list per generating point.
                this._insertions.Add(insertion);
                calculatedEdges[i] = edges;
            }

            // compute non-connected regions for each voronoiPart
            // an auxiliary set of edges is stored where we are going to keep the information about common edges
            List<List<Edge>> previousEdges = new List<List<Edge>>(); // for each polygon in the freePart
            List<List<Edge>> finalEdges = new List<List<Edge>>(); // for each polygon in the voronoiPart to connect free pieces
            List<Polygon> freePart = new List<Polygon>(); // represents the polygons that are left in the voronoiPart
            List<MultiPolygon> finalPart = new List<MultiPolygon>(); // represents the polygons of the image that we are finally returning
            for (int i = 0; i < voronoiPart.Count; i++) {
                // contiene el inicio y fin de cada serie de puntos originalmente conectada por una linea de corte
                //en la lista siguiente se guarda que punto en comienzo de la serie
                List<int> removedIndexes = new List<int>();

                // contiene los poligonos que han sido eliminados de una serie conectada por una linea de corte
                // porque lo que viene a suceder es que un poligono y su complementario estan conectados por una linea de corte -> eliminar los dos.
                List<Polygon> removedPolygons = new List<Polygon>();
                for (int j = 0; j < voronoiPart[i].GetPolygonNumber(); j++) {
                    // The pieces of a region that contain their own generating point form its main
                    // body. All other pieces are set aside in freePart as cut-off fragments to be
                    // reattached.
                    if (GeometryTools.PointInPolygon(genPoints[i].GetGeoPoint(), voronoiPart[i].GetPolygon(j).GetGeoPoints())) {
                        finalEdges.Add(calculatedEdges[i][j]);
                        removedPolygons.Add(voronoiPart[i].GetPolygon(j));
                        removedIndexes.Add(j);
                    }
                }

                // had the vPart only 1 polygon and for some reason we have not take it? just copy it.
                if (removedPolygons.Count == 0 && voronoiPart[i].GetPolygonNumber() > 0) {
                    finalEdges.Add(calculatedEdges[i][0]);
                    removedPolygons.Add(voronoiPart[i].GetPolygon(0));
                    removedIndexes.Add(0);
                }

                if (removedPolygons.Count == 0) {
                    finalEdges.Add(new List<Edge>());
                }
                finalPart.Add(new MultiPolygon(removedPolygons.ToArray()));

                for (int j = 0; j < voronoiPart[i].GetPolygonNumber(); j++) {
                    if (!removedIndexes.Contains(j)) {
                        previousEdges.Add(calculatedEdges[i][j]);
                        freePart.Add(voronoiPart[i].GetPolygon(j));
                    }
                }
            }
            voronoiPart.Clear();

            // el siguiente bucle comprueba si en las series de puntos que quedan en freePart coinciden alguna linea de corte
            // ( mas bien que solo lo hagan la lineas iniciales y finales de la serie y las coincidencias se seran solo dos)
            // si se da este caso quiere decir que los dos poligonos en realidad son uno solo, y se deben juntar
            while (freePart.Count > 0) {

                bool coincidences = false;
                List<int>[] candidatesForUnification = new List<int>[freePart.Count]; // lista de indices que indica el orden en el cual se va anadiendo
                // lo que queda de freePart en finalPart, segun la importarcia relativa entre las lineas de corte que da
                // prioridad a aquellos poligonos que tengan linea de corte mas larga con poligonos ya almacenados en finalPart
                for (int i = 0; i < candidatesForUnification.Length; i++)
                    candidatesForUnification[i] = new List<int>();

                // para cada poligono plausible a ser insertado de antes
                for (int i = 0; i < freePart.Count; i++) {
                    // para cada poligono ya insertado de antes
                    for (int j = 0; j < finalPart.Count; j++) {
                        // si tiene lineas de corte en comun, apuntar como candidato y marcar para realizar la iteracion extra
                        if (HaveCommonEdges(previousEdges[i], finalEdges[j])) {
                            if (!candidatesForUnification[i].Contains(j))
                                candidatesForUnification[i].Add(j);
                            coincidences = true;
                        }
                    }
                }

                // si no hay coincidencias, quiere decir que lo que queda de freePart corresponde a las islas --> break;
                if (!coincidences)
                    break;

                List<int> deleteIndexes = new List<int>(); // aqui se guardan los indices de aquellos poligonos que se han unido
                for (int i = 0; i < freePart.Count; i++) {
                    int biggest = 0;
                    // se revisa si el poligono en cuestion tiene coincidencias
                    if (candidatesForUnification[i].Count == 1)
                        biggest = candidatesForUnification[i][0];
                    else {
                        // sin coincidencias el poligono se deja para una siguiente iteracion
                        if (candidatesForUnification[i].Count <= 1)
                            continue;
                        // si tiene varias coincidencias el criterio de desempante comprueba cual es la linea de corte mas larga y anade el poligono a elegir
                        double biggestEdges = double.MinValue;
                        for (int j = 0; j < candidatesForUnification[i].Count; j++) {
                            double compareEdges = GetLongestCommonEdge(finalEdges, candidatesForUnification[i].ToArray(),
                                j, previousEdges[i]);
                            if (compareEdges > biggestEdges) {
                                biggestEdges = compareEdges;
                                biggest = candidatesForUnification[i][j];
                            }
                        }
                    }

                // en primer lugar guardamos todos los puntos del poligono a insertar
                Dictionary<Points, bool> descriptionOfallPossiblePoints = new Dictionary<Points, bool>();
                // Edges are combined by symmetric difference. An edge that occurs in both polygons
                // cancels out, which removes the shared border and leaves the outline of the
                // union.
                AddPolygon(descriptionOfallPossiblePoints, freePart[i]);
                // luego del poligono ya insertado
                for (int j = 0; j < finalPart[biggest].GetPolygonNumber(); j++) {
                    AddPolygon(descriptionOfallPossiblePoints, finalPart[biggest].GetPolygon(j));
                }

                // luego se recontruye el poligono almacenado
                finalPart[biggest] = GetMultiPolygon(descriptionOfallPossiblePoints);

                // necesario borrar en primer lugar lineas de corte similares en los dos conjuntos de lineas
                List<Edge> aux1 = finalEdges[biggest];
                List<Edge> aux2 = previousEdges[i];
                DeleteCommonEdges(ref aux1, ref aux2);
                finalEdges[biggest] = aux1;
                previousEdges[i] = aux2;

                // despues a su conjunto de lineas de corte se le anaden todas las del poligono a insertar
                foreach (Edge ee in previousEdges[i]) {
                    finalEdges[biggest].Add(ee);
                }

                // indicar el poligono insertado para su posterior eliminacion
                deleteIndexes.Add(i);
            }

            // elminar los poligonos marcados
            for (int i = deleteIndexes.Count - 1; i >= 0; i--) {
                freePart.RemoveAt(deleteIndexes[i]);
                previousEdges.RemoveAt(deleteIndexes[i]);
            }
        }

        //completar en el caso de que nos queden islas
        if (freePart.Count > 0) {
            // en caso que nos queden poligonos en freePart quiere decir que esos poligonos eran piezas de las islas,
            // entonces lo que se hace es fusionar esas piezas de forma que obtenemos islas completas en lugar de a trozos
            this.BuildIsles(previousEdges, freePart);
            AssignIslesToNearestLands(freePart, finalPart);
        }


        // en el paso final obtenemos los puntos en su valor en el mapa.
        List<Point[][]> result = new List<Point[][]>();
        for (int i = 0; i < finalPart.Count; i++) {
            result.Add(finalPart[i].GetGeoPoints());
        }
        return result;
        }

        // metodos auxiliares desde donde se realizan las operaciones de consulta a la base de datos

        /// <summary>
        /// Prepara las estructuras en las que se guarda los datos a consultar que representan los centroides de los triangulos y los triangulos en si
        /// </summary>
        internal void InitializeData() {
            // Each original edge is stored as a three-entry chain of start, end and the (-1,-1,-1)
            // separator. Both endpoints map to the chain's start offset, so AdjustInsertion can
            // find the chain holding a given edge.
            _cachedPointToChains = new CachedBTree<GeometryTools.Vector3D, int>(Backend.CacheManager, true); 
            _cachedChains = new CachedList<GeometryTools.Vector3D>(Backend.CacheManager);
            // Introducir en la base de datos los puntos involucrados en el poligono
            GeometryTools.Vector3D linePoint = new GeometryTools.Vector3D(-1, -1, -1);
            for (int i = 0; i < _origClip.GetLength(0); i++) {
                for (int j = 0; j < _origClip[i].Length; j++) {
                    GeometryTools.Vector3D vector1 = _origClip[i][j];
                    GeometryTools.Vector3D vector2 = new GeometryTools.Vector3D();
                    if (j == _origClip[i].Length - 1)
                        vector2 = _origClip[i][0];
                    else
                        vector2 = _origClip[i][j + 1];
                    _cachedPointToChains.Insert(vector1, _cachedChains.Count);
                    _cachedPointToChains.Insert(vector2, _cachedChains.Count);
                    _cachedChains.Add(vector1);
                    _cachedChains.Add(vector2);
                    _cachedChains.Add(linePoint);
                }
            }
        }

        /// <summary>
        /// Puede ser que el control para un punto que ha sido insertado no corresponde con la posicion final del mismo.
        /// Este metodo recalcula estos puntos accediendo a los datos iniciales de los poligonos fijando el punto a su estado
        /// original.
        /// </summary>
        /// <param name="pi"></param>
        /// <returns></returns>
        private PointInsertion AdjustInsertion(PointInsertion pi) {

            //devuelve de lo que hay almacenado los chains que contienen el punto
            List<int> containsP = _cachedPointToChains.SearchAll(pi.OriginalP);
            List<int> containsQ = _cachedPointToChains.SearchAll(pi.OriginalQ);

            //ajusta la pareja de indice y direccion del punto a la serie de puntos que tiene a ese punto
            int auxChain = -1;
            foreach (int i in containsP) {
                if (containsQ.Contains(i)) {
                    auxChain = i;
                    break;
                }
            }
            GeometryTools.Vector3D original1 = new GeometryTools.Vector3D();
            GeometryTools.Vector3D original2 = new GeometryTools.Vector3D();
            // de este punto se recupera su rango de indices en lo que habria sido el array referente solo a la serie de puntos
            // incluida la separacion con el final de esta misma
            List<GeometryTools.Vector3D> chain = new List<GeometryTools.Vector3D>();
            int counter = auxChain;
            GeometryTools.Vector3D linePoint = new GeometryTools.Vector3D(-1, -1, -1);
            // The (-1,-1,-1) separator marks the end of a chain. The chain found must contain it,
            // or the walk runs past the stored entries.
            while (!_cachedChains[counter].Equals(linePoint)) {
                chain.Add(_cachedChains[counter]);
                counter++;
            }

            GeometryTools.Vector3D firstChain = chain[0];
            double originalLength = GeometryTools.Distance3D(firstChain, pi.InsertedPoint);

            int control = 1;
            // Counts how many chain points lie no farther from the chain start than the inserted
            // point. The inserted point then goes between chain[control-1] and chain[control], and
            // the endpoint wraps to chain[0] when control reaches the chain length.
            for (int i = 1; i < chain.Count; i++) {
                if (GeometryTools.Distance3D(
                    firstChain, chain[i]) > originalLength) break;

                control++;
            }

            if (control == 0)
                original1 = chain[chain.Count - 1];
            else
                original1 = chain[control - 1];

            if (control == chain.Count)
                original2 = chain[0];
            else
                original2 = chain[control];

            /* ahora insertamos el punto en la serie original en la posicion correspondiente.
             * Si colocaramos el punto en su posicion por defecto provocaria un fallo de codigo puesto que el punto sobre la serie de puntos deberia aparecer 
             * en los dos extremos cosa que en affect actual no pasa.
             */
            _cachedChains.Insert(auxChain + control, pi.InsertedPoint);

            // finalmente se actualizan los indices para que sepan este nuevo desfase que existe.
            PairOf<int> itOfChai = _cachedPointToChains.First();
            // Inserting into the chain list shifts every later chain by one, so all stored offsets
            // above auxChain are increased to match.
            while (itOfChai[0] != -1) {
                KeyValuePair<GeometryTools.Vector3D, int> kvp = _cachedPointToChains.Get(itOfChai);
                if (kvp.Value > auxChain)
                    _cachedPointToChains.ReplaceAt(itOfChai, kvp.Value + 1);
                itOfChai = _cachedPointToChains.Next(itOfChai);
            }

            if (!_cachedPointToChains.SearchAll(pi.InsertedPoint).Contains(auxChain))
                _cachedPointToChains.Insert(pi.InsertedPoint, auxChain);


            pi.OriginalP = original1;
            pi.OriginalQ = original2;
            return pi;
        }

        /// <summary>
        /// Each edge is stored with its endpoints in a fixed order (X, then Y), so an edge seen in
        /// either direction gives the same key. A second occurrence removes the key. Zero-length
        /// edges are never added.
        /// </summary>
        private void AddPolygon(Dictionary<Points, bool> dict, Polygon pol) {
            Point[] points = pol.GetGeoPoints();
            Point first = points[points.Length - 1];
            Point second = points[0];
            Points test;
            if (first.X < second.X || (first.X == second.X && first.Y < second.Y)) {
                test.P1 = first;
                test.P2 = second;
            } else {
                test.P1 = second;
                test.P2 = first;
            }
            if (dict.ContainsKey(test)) {
                dict.Remove(test);
            }
            else if (test.P1.X !=
                test.P2.X || test.P1.Y != test.P2.Y) {
                dict.Add(test, true);
            }
            for (int i = 1; i < points.Length; i++) {
                Point first1 = points[i - 1];
                Point second1 = points[i];
                Points test1;
                if (first1.X < second1.X || (first1.X == second1.X && first1.Y < second1.Y)) {
                    test1.P1 = first1;
                    test1.P2 = second1;
                } else {
                    test1.P1 = second1;
                    test1.P2 = first1;
                }
                if (dict.ContainsKey(test1)) {
                    dict.Remove(test1);
                }
                else if (test1.P1.X != test1.P2.X || test1.P1.Y != test1.P2.Y) {
                    dict.Add(test1, true);
                }
            }
        }

        private struct Points {
            public Point P1;
            public Point P2;
        }

        /// <summary>
        /// The unordered edges are chained into rings. Each open chain is a deque indexed by both
        /// of its end points. An edge whose two ends belong to the same deque closes that ring, and
        /// an edge joining two different deques concatenates them.
        /// </summary>
        private MultiPolygon GetMultiPolygon(Dictionary<Points, bool> dict) {
            List<Point[]> points = new List<Point[]>();
            Dictionary<Point, Deque<Point>> auxDict = new Dictionary<Point, Deque<Point>>();
            foreach (Points pt in dict.Keys) {

                if (!auxDict.ContainsKey(pt.P1) && !auxDict.ContainsKey(pt.P2)) {
                    Deque<Point> deck = new Deque<Point>();
                    deck.EnqueueBack(pt.P1);
                    deck.EnqueueBack(pt.P2);
                    auxDict.Add(pt.P1, deck);
                    auxDict.Add(pt.P2, deck);
                } else if (auxDict.ContainsKey(pt.P1) && auxDict.ContainsKey(pt.P2)) {
                    if (auxDict[pt.P1] == auxDict[pt.P2]) {
                        List<Point> piece = new List<Point>();
                        Deque<Point> deck = auxDict[pt.P1];
                        while (deck.Count > 0) {
                            piece.Add(deck.DequeueFront());
                        }
                        auxDict.Remove(pt.P1);
                        auxDict.Remove(pt.P2);
                        points.Add(piece.ToArray());
                    } else {
                        Point toAddTestPt1 = new Point();
                        Point toAddTestPt2 = new Point();
                        Point fromTestPtPt1 = new Point();
                        Point toTestPtPt2 = new Point();
                        Deque<Point> deckOfTestPt1 = auxDict[pt.P1];
                        Deque<Point> deckOfTestPt2 = auxDict[pt.P2];

                        // These front/back peeks read both ends of each deque without removing
                        // them, so the end keys can be dropped from the map before the deques are
                        // joined.
                        toAddTestPt1 = deckOfTestPt1.DequeueFront();
                        deckOfTestPt1.EnqueueFront(toAddTestPt1);
                        toAddTestPt2 = deckOfTestPt1.DequeueBack();
                        deckOfTestPt1.EnqueueBack(toAddTestPt2);
                        auxDict.Remove(toAddTestPt1);
                        auxDict.Remove(toAddTestPt2);

                        toAddTestPt1 = deckOfTestPt2.DequeueFront();
                        deckOfTestPt2.EnqueueFront(toAddTestPt1);
                        toAddTestPt2 = deckOfTestPt2.DequeueBack();
                        deckOfTestPt2.EnqueueBack(toAddTestPt2);
                        auxDict.Remove(toAddTestPt1);
                        auxDict.Remove(toAddTestPt2);

                        fromTestPtPt1 = deckOfTestPt1.DequeueFront();
                        deckOfTestPt1.EnqueueFront(fromTestPtPt1);
                        toTestPtPt2 = deckOfTestPt2.DequeueFront();
                        deckOfTestPt2.EnqueueFront(toTestPtPt2);
                        if (fromTestPtPt1.X == pt.P1.X &&
                            fromTestPtPt1.Y == pt.P1.Y) {
                            if (toTestPtPt2.X == pt.P2.X &&
                                toTestPtPt2.Y == pt.P2.Y) {
                                while (deckOfTestPt2.Count > 0) {
                                    deckOfTestPt1.EnqueueFront(deckOfTestPt2.DequeueFront());
                                }
                                Point lo = deckOfTestPt1.DequeueFront();
                                deckOfTestPt1.EnqueueFront(lo);
                                Point lu = deckOfTestPt1.DequeueBack();
                                deckOfTestPt1.EnqueueBack(lu);
                                auxDict.Add(lo, deckOfTestPt1);
                                auxDict.Add(lu, deckOfTestPt1);
                            } else {
                                while (deckOfTestPt2.Count > 0) {
                                    deckOfTestPt1.EnqueueFront(deckOfTestPt2.DequeueBack());
                                }
                                Point lu = deckOfTestPt1.DequeueBack();
                                deckOfTestPt1.EnqueueBack(lu);
                                auxDict.Add(toTestPtPt2, deckOfTestPt1);
                                auxDict.Add(lu, deckOfTestPt1);
                            }
                            continue;
                        }

                        if (toTestPtPt2.X == pt.P2.X &&
                            toTestPtPt2.Y == pt.P2.Y) {
                            while (deckOfTestPt2.Count > 0) {
                                deckOfTestPt1.EnqueueBack(deckOfTestPt2.DequeueFront());
                            }
                            Point lt = deckOfTestPt1.DequeueBack();
                            deckOfTestPt1.EnqueueBack(lt);
                            auxDict.Add(fromTestPtPt1, deckOfTestPt1);
                            auxDict.Add(lt, deckOfTestPt1);
                        } else {
                            while (deckOfTestPt2.Count > 0) {
                                deckOfTestPt1.EnqueueBack(deckOfTestPt2.DequeueBack());
                            }
                            auxDict.Add(fromTestPtPt1, deckOfTestPt1);
                            auxDict.Add(toTestPtPt2, deckOfTestPt1);
                        }
                    }
                } else if (auxDict.ContainsKey(pt.P1)) {
                    Deque<Point> deckOfTestPt1 = auxDict[pt.P1];
                    auxDict.Remove(pt.P1);
                    Point fromTestPtPt1 = deckOfTestPt1.DequeueFront();
                    deckOfTestPt1.EnqueueFront(fromTestPtPt1);
                    if (fromTestPtPt1.X == pt.P1.X &&
                        fromTestPtPt1.Y == pt.P1.Y) {
                        deckOfTestPt1.EnqueueFront(pt.P2);
                    }else {
                        deckOfTestPt1.EnqueueBack(pt.P2);
                    }

                    auxDict.Add(pt.P2, deckOfTestPt1);
                } else if (auxDict.ContainsKey(pt.P2)) {
                    Deque<Point> deckOfTestPt2 = auxDict[pt.P2];
                    auxDict.Remove(pt.P2);
                    Point toTestPtPt2 = deckOfTestPt2.DequeueFront();
                    deckOfTestPt2.EnqueueFront(toTestPtPt2);
                    if (toTestPtPt2.X == pt.P2.X &&
                        toTestPtPt2.Y == pt.P2.Y) {
                        deckOfTestPt2.EnqueueFront(pt.P1);
                    }else {
                        deckOfTestPt2.EnqueueBack(pt.P1);
                    }
                  
                    auxDict.Add(pt.P1, deckOfTestPt2);
                }
            }
            return new MultiPolygon(points.ToArray());
        }

        /// <summary>
        /// Follows the nearest-polygon links until it reaches an index at or past
        /// freePolygonNumber, which is one of the final-region polygons appended after the free
        /// ones.
        /// </summary>
        private static int GetFinalPolygon(ref int[] assignedPolygons,int a, int freePolygonNumber) {
            if (a < freePolygonNumber)
                return GetFinalPolygon(ref assignedPolygons, assignedPolygons[a], freePolygonNumber);
            return a;
        }

        /// <summary>
        /// A chain of links is followed only through lower indices. It reaching current means that
        /// linking to assignment would close a loop of fragments that all point at one another and
        /// never reach a final region.
        /// </summary>
        private static bool IsCycle(ref int[] assignedPolygons, int assignment, int current) {
            if (assignment > current)
                return false;
            if (assignment == current)
                return true;
            return IsCycle(ref assignedPolygons, assignedPolygons[assignment], current);
        }

        private static void AssignIslesToNearestLands(List<Polygon> freePolygons, List<MultiPolygon> finalPolygons) {
            List<Point[]> polygons = new List<Point[]>();
            List<BoundingBox> boundingBoxes = new List<BoundingBox>();
            List<Point> start = new List<Point>();
            for (int i = 0; i < freePolygons.Count; i++) {
                Point[] aux = freePolygons[i].GetGeoPoints();
                boundingBoxes.Add(new BoundingBox(aux));
                polygons.Add(aux);
                start.Add(aux[0]);
            }
            List<int> indexConnections = new List<int>();
            for (int i = 0; i < finalPolygons.Count; i++) {
                for (int j = 0; j < finalPolygons[i].GetPolygonNumber(); j++) {
                    indexConnections.Add(i);
                    Point[] auxPoints = finalPolygons[i].GetPolygon(j).GetGeoPoints();
                    polygons.Add(auxPoints);
                    boundingBoxes.Add(new BoundingBox(auxPoints));
                    start.Add(auxPoints[0]);
                }
            }

            //ubicar los, posiblemente, multiples poligonos libres en una lista distinta a la lista de los poligonos libres
            //ubicar los poligonos que estan contenidos en otros poligonos libres
            bool[] contained = new bool[freePolygons.Count];
            for (int i = 0; i < freePolygons.Count; i++)
                contained[i] = false;
            //reordenar la prioridad de los poligonos contenidos respecto de los poligonos que alojan a los contenidos.
            for (int i = 0; i < freePolygons.Count; i++) {
                for (int j = 0; j < freePolygons.Count; j++) {
                    if (i != j) {
                        BoundingBox firstBoundBox = boundingBoxes[i];
                        if (firstBoundBox.Overlaps(boundingBoxes[j]) &&
                                GeometryTools.PointInPolygon(polygons[i][0], polygons[j]))
                        {
                            contained[i] = true;
                            break;
                        }
                    }
                }
            }
            //devolver en una lista el conjunto de los poligonos que no contienen a otros poligonos libres
            Dictionary<int, List<int>> collons = new Dictionary<int, List<int>>();
            for (int i = 0; i < freePolygons.Count; i++) {
                if (!contained[i])
                    collons.Add(i, new List<int>());
            }
            //devolver en una lista el resto de poligono con indincaciones directas de los poligonos que los contienen.
            Dictionary<int, int> toRemove = new Dictionary<int, int>();
            for (int i = 0; i < freePolygons.Count; i++) {
                if (contained[i]) {
                    foreach (int j in collons.Keys) {
                        if (boundingBoxes[i].Overlaps(boundingBoxes[j]) && GeometryTools.PointInPolygon(
                            polygons[i][0], polygons[j])) {
                            collons[j].Add(i);
                            toRemove.Add(i, j);
                            break;
                        }
                    }
                }
            }

            int[] logic = new int[freePolygons.Count];
            // assign polygon to the nearest polygon
            // this means : 1 connect the polygon with the polygon that is nearest to the polygons first point
            // however this connection shouldnt be made to an island -> use dictionary toRemove
            double distance;
            for (int i = 0; i < freePolygons.Count; i++) {
                if (toRemove.ContainsKey(i)) {
                    // Contained fragments get -1 and are never chosen as a target. They travel
                    // with the fragment listed for them in collons.
                    logic[i] = -1; // marcar para indicar que ese poligono no es el nunca el mas cercano a otro y que no se querra aglutinar
                } else {
                    Point[] points = polygons[i];
                    distance = double.MaxValue;
                    int makingClosest = -1;
                    for (int j = 0; j < polygons.Count; j++) {
                        if (!toRemove.ContainsKey(j) && // no buscar entre los poligonos contenidos en otros
                            i != j && GeometryTools.GeoDistance(start[i], start[j]) < distance) {
                            if (j > i || !IsCycle(ref logic, j, i)) {
                                distance = GeometryTools.GeoDistance(start[i], start[j]);
                                makingClosest = j;
                            }
                        }
                    }
                    #region

                    // comprobar que los puntos no excedan las fronteras aportadas
                    BoundingBox[] boundingLines = new BoundingBox[boundingBoxes.Count];
                    for (int j = 0; j < polygons.Count; j++) {
                        BoundingBox bb = boundingBoxes[j];
                        bb.ExtendBuffer((float)distance + 1);
                        boundingLines[j] = bb;
                    }

                    for (int j = 0; j < polygons.Count; j++) {
                        if (i != j && !toRemove.ContainsKey(j) && boundingLines[i].Overlaps(boundingLines[j])) {
                            for (int k = 0; k < points.Length; k++) {
                                if (boundingLines[j].Contains(points[k])) {
                                    for (int k2 = 0; k2 < polygons[j].Length; k2++) {
                                        if (boundingLines[i].Contains(polygons[j][k2])) {
                                            double calculatingDist = GeometryTools.GeoDistance(points[k], polygons[j][k2]);
                                            if (calculatingDist < distance) {
                                                if (j > i || !IsCycle(ref logic, j, i)) {
                                                    distance = calculatingDist;
                                                    makingClosest = j;
                                                    for (int p2 = i; p2 < polygons.Count; p2++) {
                                                        BoundingBox bb1 = boundingBoxes[p2];
                                                        bb1.ExtendBuffer((float)distance + 1f);
                                                        boundingLines[p2] = bb1;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                    logic[i] = makingClosest;
                }
            }

            for (int i = 0; i < freePolygons.Count; i++) {
                
                if (logic[i] > -1) {
                    logic[i] = GetFinalPolygon(ref logic, logic[i], freePolygons.Count);
                    // logic holds indices into the combined polygon list, where free fragments
                    // come first. Subtracting their count gives the position in indexConnections,
                    // which maps to the owning final region.
                    int numberOfFinalPolygon = indexConnections[logic[i] - freePolygons.Count];
                    int number = 0;
                    if (collons.ContainsKey(i)) {
                        number = collons[i].Count;
                    }
                    Polygon[] auxPolygons = new Polygon[finalPolygons[numberOfFinalPolygon].GetPolygonNumber() + number + 1];
                    for (int j = 0; j < finalPolygons[numberOfFinalPolygon].GetPolygonNumber(); j++) {
                        auxPolygons[j] = finalPolygons[numberOfFinalPolygon].GetPolygon(j);
                    }
                    auxPolygons[finalPolygons[numberOfFinalPolygon].GetPolygonNumber()] = freePolygons[i];
                    
                    if (number > 0) {
                        for (int j = 0; j < collons[i].Count; j++) {
                            auxPolygons[finalPolygons[numberOfFinalPolygon].GetPolygonNumber() + j + 1] = freePolygons[collons[i][j]];
                        }
                    }

                    finalPolygons[numberOfFinalPolygon] = new MultiPolygon(auxPolygons);
                }
            }
        }

        /// <summary>
        /// Recibe la lista de lineas de corte de los poligonos, los diferencia en islas y conectados 
        /// </summary>
        /// <param name="freeEdges"></param>
        /// <param name="freePolygons"></param>
        private void BuildIsles(List<List<Edge>> freeEdges, List<Polygon> freePolygons) {
            // Free fragments that share a cut edge are grouped into islands. When two existing
            // groups are linked, the second is folded into the first and marked for removal
            // afterwards, so the group indices stay stable during the scan.
            List<List<int>> polygonsOfIslands = new List<List<int>>();
            Dictionary<int, int> relationBetweenIslandsAndIndexedPolygons = new Dictionary<int, int>();
            BoundingBox[] polygonsBoundaries = new BoundingBox[freePolygons.Count];

            //preparar el array de boundingBoxes
            for (int i = 0; i < freePolygons.Count; i++) {
                polygonsBoundaries[i] = new BoundingBox(freePolygons[i].GetGeoPoints());
            }
            List<int> indicesToRemove = new List<int>();
            // rellenar la lista relationBetweenIslandAdnIndexedPolygons para cuando la linea de corte sea entre poligonos
            // guaradr la relacion con un indice en polygonWithIsles, esta lista se rellenara cuando sea preciso
            for (int i = 0; i < freePolygons.Count; i++) {
                for (int j = 0; j < freePolygons.Count; j++) {
                    if (i != j &&
                        polygonsBoundaries[i].Overlaps(polygonsBoundaries[j])
                        && HaveCommonEdges(freeEdges[i], freeEdges[j])) {
                        if (relationBetweenIslandsAndIndexedPolygons.ContainsKey(i) ||
                            relationBetweenIslandsAndIndexedPolygons.ContainsKey(j)) {
                            if (relationBetweenIslandsAndIndexedPolygons.ContainsKey(i) &&
                                relationBetweenIslandsAndIndexedPolygons.ContainsKey(j)) {
                                if (relationBetweenIslandsAndIndexedPolygons[i] !=
                                    relationBetweenIslandsAndIndexedPolygons[j]) {

                                    for (int k = 0; k < polygonsOfIslands[relationBetweenIslandsAndIndexedPolygons[j]].Count; k++) {
                                        if (
                                            !(polygonsOfIslands[
                                            relationBetweenIslandsAndIndexedPolygons[i]].Contains(
                                            polygonsOfIslands[
                                            relationBetweenIslandsAndIndexedPolygons[j]][k])))
                                            polygonsOfIslands[
                                            relationBetweenIslandsAndIndexedPolygons[i]].Add(
                                            polygonsOfIslands[
                                            relationBetweenIslandsAndIndexedPolygons[j]][k]);
                                    }

                                    indicesToRemove.Add(relationBetweenIslandsAndIndexedPolygons[j]);
                                    int index = relationBetweenIslandsAndIndexedPolygons[j];
                                    List<int> aux = new List<int>();
                                    foreach (KeyValuePair<int, int> item in relationBetweenIslandsAndIndexedPolygons) {
                                        if (item.Value.Equals(index))
                                            aux.Add(item.Key);
                                    }
                                    foreach (int key in aux) {
                                        relationBetweenIslandsAndIndexedPolygons[key] =
                                            relationBetweenIslandsAndIndexedPolygons[i];
                                    }

                                }
                            }
                            else {
                                if (relationBetweenIslandsAndIndexedPolygons.ContainsKey(j)) {
                                    relationBetweenIslandsAndIndexedPolygons.Add(i, relationBetweenIslandsAndIndexedPolygons[j]);
                                    polygonsOfIslands[relationBetweenIslandsAndIndexedPolygons[j]].Add(i);

                                }
                                else {
                                    relationBetweenIslandsAndIndexedPolygons.Add(j, relationBetweenIslandsAndIndexedPolygons[i]);
                                    polygonsOfIslands[relationBetweenIslandsAndIndexedPolygons[i]].Add(j);
                                }
                            }
                        }
                        else {
                            // en caso de que no se encuentre en el diccionario hay que anadir nuevos datos
                            List<int> forIsland = new List<int>();
                            forIsland.Add(i);
                            forIsland.Add(j);
                            relationBetweenIslandsAndIndexedPolygons.Add(i, polygonsOfIslands.Count);
                            relationBetweenIslandsAndIndexedPolygons.Add(j, polygonsOfIslands.Count);
                            polygonsOfIslands.Add(forIsland);

                        }
                    }
                }
            }
            // eliminar los piedes de islands
            int[] indicesToRemoveAsArray = indicesToRemove.ToArray();
            Array.Sort(indicesToRemoveAsArray);
            Array.Reverse(indicesToRemoveAsArray);
            for (int k = 0; k < indicesToRemoveAsArray.Length; k++) {
                polygonsOfIslands.RemoveAt(indicesToRemoveAsArray[k]);
            }

            // limpiar la lista de poligonos y aniadir los poligonos procedentes de las islas
            List<Polygon> islands = new List<Polygon>();
            for (int i = 0; i < polygonsOfIslands.Count; i++) {
                Dictionary<Points, bool> pointsFromPolygons = new Dictionary<Points, bool>();
                for (int k = 0; k < polygonsOfIslands[i].Count; k++)
                    AddPolygon(pointsFromPolygons, freePolygons[polygonsOfIslands[i][k]]);
                Point[][] points = GetMultiPolygon(pointsFromPolygons).GetGeoPoints();

                for (int j = 0; j < points.GetLength(0); j++) {
                    DualPoint[] aux = new DualPoint[points[j].Length];
                    for (int k = 0; k < points[j].Length; k++) {
                        aux[k] = new DualPoint(points[j][k]);
                    }
                    islands.Add(new Polygon(aux));
                }
            }
            // Fragments that were grouped are replaced by the merged island outlines. Ungrouped
            // fragments stay in the list as they are.
            for (int i = freePolygons.Count - 1; i >= 0; i--) {
                if (relationBetweenIslandsAndIndexedPolygons.ContainsKey(i))
                    freePolygons.RemoveAt(i);
            }
            for (int i = 0; i < islands.Count; i++) {
                freePolygons.Add(islands[i]);
            }

        }

        /// <summary>
        /// Elimina las lineas de corte que coinciden entre dos poligonos. Lo hacen basandose en que las lineas ordenadas por puntos inicial y final y coma
        /// coincidan los dos poligonos ante dichas lineas de corte.
        /// </summary>
        /// <param name="list1"></param>
        /// <param name="list2"></param>
        private void DeleteCommonEdges(ref List<Edge> list1, ref List<Edge> list2) {
            List<int> index1 = new List<int>();
            List<int> index2 = new List<int>();

            for (int i = 0; i < list1.Count; i++) {
                for (int j = 0; j < list2.Count; j++) {
                    if ((EqualPosition(list1[i].A, list2[j].A) &&
                        EqualPosition(list1[i].B, list2[j].B)) ||
                        (EqualPosition(list1[i].A, list2[j].B) &&
                        EqualPosition(list1[i].B, list2[j].A))) {
                        index1.Add(i);
                        index2.Add(j);
                    }
                }
            }

            // Both index lists are sorted independently before removal. The matched pairs are not
            // kept together, but each list loses exactly its matched entries from the highest
            // down.
            int[] arrayForI = index1.ToArray();
            int[] arrayForJ = index2.ToArray();
            Array.Sort(arrayForI);
            Array.Sort(arrayForJ);
            for (int i = arrayForI.Length - 1; i >= 0; i--) {
                list1.RemoveAt(arrayForI[i]);
                list2.RemoveAt(arrayForJ[i]);
            }
        }

        /// <summary>
        /// Se comprueba si existen las dos lineas de corte que une dos poligonos es decir un punto de una linea tendra como  pareja un punto de otra linea y no 
        /// cualquier otro punto, si eso pasa es menos probable que dos poligonos se esten tocando en lugar de haber una union de lineas de corte.
        /// </summary>
        /// <param name="list1"></param>
        /// <param name="list2"></param>
        /// <returns></returns>
        private bool HaveCommonEdges(List<Edge> list1, List<Edge> list2) {
            if (list1 == null || list1.Count == 0 || list2 == null || list2.Count == 0)
                return false;
            for (int i = 0; i < list1.Count; i++) {
                for (int j = 0; j < list2.Count; j++) {
                    if ((EqualPosition(list1[i].A, list2[j].A) &&
                        EqualPosition(list1[i].B, list2[j].B)) ||
                        (EqualPosition(list1[i].A, list2[j].B) &&
                        EqualPosition(list1[i].B, list2[j].A)))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Se realiza una comprovacion de pareja de lineas de corte donde solo se tendra un valor en caso de que dos poligonos no contengan otros
        /// poligonos que tambien tengan la pareja de lineas de corte. Es importante saber que poligono se esta comprobando ya que se guarda en el metodo 
        /// una variable local que representa la mayor linea de corte.
        /// </summary>
        /// <param name="finalEdges"></param>
        /// <param name="candidates"></param>
        /// <param name="candidate"></param>
        /// <param name="freeEdges"></param>
        /// <returns></returns>
        private double GetLongestCommonEdge(List<List<Edge>> finalEdges, int[] candidates, int candidate, List<Edge> freeEdges) {
            List<Edge> list1 = finalEdges[candidates[candidate]];
            double longest = 0;
            if (list1 == null || list1.Count == 0 || freeEdges == null || freeEdges.Count == 0) {
                return 0;
            }

            for (int i = 0; i < list1.Count; i++) {
                for (int j = 0; j < freeEdges.Count; j++) {
                    if ((EqualPosition(list1[i].A, freeEdges[j].A) &&
                        EqualPosition(list1[i].B, freeEdges[j].B)) ||
                        (EqualPosition(list1[i].A, freeEdges[j].B) &&
                        EqualPosition(list1[i].B, freeEdges[j].A))) {
                        double sizeChain = GeometryTools.Distance3D(list1[i].A, list1[i].B);
                        if (sizeChain > longest) {
                            // An edge counts only if no other candidate region also shares it with
                            // the fragment. The result is the longest edge that is unique to this
                            // candidate, or 0 if there is none.
                            bool accepted = false;
                            for (int k = 0; k < candidates.Length; k++) {
                                if (k != candidate) {
                                    List<Edge> checkForlength = finalEdges[candidates[k]];
                                    for (int z = 0; z < checkForlength.Count; z++) {
                                        if ((EqualPosition(checkForlength[z].A, freeEdges[j].A) &&
                                            EqualPosition(checkForlength[z].B, freeEdges[j].B)) ||
                                            (EqualPosition(checkForlength[z].A, freeEdges[j].B) &&
                                            EqualPosition(checkForlength[z].B, freeEdges[j].A))) {
                                            accepted = true;
                                        }
                                    }
                                }
                            }
                            if (!accepted)
                                longest = sizeChain;
                        }
                    }
                }
            }
            return longest;
        }

        private System.Drawing.Point[][] ToGeo(Vector3D[][] coords3d) {
            Point[][] geo = new Point[coords3d.Length][];
            for (int i = 0; i < geo.Length; i++) {
                geo[i] = ToGeo(coords3d[i]);
            }

            return geo;
        }

        private System.Drawing.Point[] ToGeo(Vector3D[] coords3d) {
            Point[] geo = new Point[coords3d.Length];
            for (int i = 0; i < geo.Length; i++) {
                geo[i] = GeometryTools.ToGeoPoint(coords3d[i]);
            }

            return geo;
        }

        //varios

        private static bool SimilarPosition(Vector3D p1, Vector3D p2) {
            const double POINT_SIMILARITY_THRESHOLD = 1E-7;
            if (Math.Abs(p1.X - p2.X) < POINT_SIMILARITY_THRESHOLD &&
                Math.Abs(p1.Y - p2.Y) < POINT_SIMILARITY_THRESHOLD &&
                Math.Abs(p1.Z - p2.Z) < POINT_SIMILARITY_THRESHOLD)
                return true;
            return false;
        }

        private static bool EqualPosition(Point p1, Point p2) {
            return p1.X == p2.X && p1.Y == p2.Y;
        }

        private static bool EqualPosition(Vector3D p1, Vector3D p2) {
            return p1.X == p2.X && p1.Y == p2.Y && p1.Z == p2.Z;
        }

        private static double GeoDistance(Vector3D v1, Vector3D v2)
        {
            // This is the angle between two vectors, and it equals the great-circle distance only
            // for unit vectors. A dot product that rounds just past 1 gives NaN.
            return Math.Acos(v1.X * v2.X + v1.Y * v2.Y + v1.Z * v2.Z);
        }
    }
}
