/*
 * Renders one numeric column of a layer as a coloured surface: the centroids of visible objects
 * that have a value are triangulated, and each triangle is filled band by band according to the
 * configured category ranges. Draw collects the points and lets Extend add points from outside the
 * view. It then adds outer points around the convex hull, triangulates in layout space and passes
 * each triangle in clip-box pixels to DrawTriangle, which places band crossings with Logistic and
 * hands border cases to the Generate helpers. All settings sit in one DelaunayRendererData held in
 * _data: LoadData or SetParameter fill it, CreateXml writes it, and mementos keep deep clones of
 * it for undo. Guarded accessors run inside transactions on _owner and fire pre- and post-events
 * around each change, while InitDependencies registers the subscriptions that lead to
 * RedrawOnEvent and Dispose removes them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using System.IO;
using System.Reflection;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    /// <summary>
    /// Object symbols are not drawn by this class itself; when DrawObjects is set they come from
    /// the map layer's individual renderer, which is looked up by type.
    /// </summary>
    public class DelaunayRenderer : IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource
    {
        /// <summary>
        /// Transaction and lock owner for every guarded accessor: the layer itself for the Layer
        /// constructors, the map's layout for the MapLayer constructors.
        /// </summary>
        private ProjectMember _owner;
        /// <summary>
        /// Null for the Layer constructors; HandleEvents returns early when it is null.
        /// </summary>
        private MapLayer _mapLayer;
        /// <summary>
        /// Source of objects, centroids, columns and spatial queries; every constructor sets it,
        /// either from the owner or from the map layer's layer.
        /// </summary>
        private Layer _layer;
        /// <summary>
        /// Set by Dispose; the finalizer calls Dispose only while it is still false.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Current settings. LoadData and SetParameter replace the whole object, RestoreState swaps
        /// in a memento's copy, and Dispose sets it to null.
        /// </summary>
        private DelaunayRendererData _data;

        /// <summary>
        /// The map layer's individual renderer, matched by its Type. InitDependencies resets and
        /// resolves it, and Draw, SupportsRectangle and GetLayoutRectangle retry the lookup while
        /// DrawObjects is set and it is still null.
        /// </summary>
        private IndividualRenderer _objectRenderer;

        /// <summary>
        /// Upper limit on triangulated points, shared by Draw and Extend.
        /// </summary>
        private static int _MaxPoints = 100000;

        /// <summary>
        /// Starts with default settings; the Layer is both the owner and the data source, and no
        /// map layer is attached.
        /// </summary>
        public DelaunayRenderer(Layer owner)
        {
            _owner = owner;
            _layer = owner;
            _mapLayer = null;

            _data = new DelaunayRendererData();

            _disposed = false;

        }
        /// <summary>
        /// The map's layout becomes the transaction owner, and the map layer's layer supplies
        /// objects and columns; settings start at their defaults.
        /// </summary>
        public DelaunayRenderer(MapLayer owner)
        {
            _owner = (Layout)owner.Map.Layout;
            _layer = (Layer)owner.Layer;
            _mapLayer = owner;

            _data = new DelaunayRendererData();

            _disposed = false;
        }

        /// <summary>
        /// _data is not set here because LoadData creates it from the element.
        /// </summary>
        public DelaunayRenderer(Layer owner, XmlElement element)
        {
            _owner = owner;
            _layer = owner;
            _mapLayer = null;

            _disposed = false;

            LoadData(element);
        }

        /// <summary>
        /// Same as the Layer XML constructor, but bound to a map layer with the layout as owner.
        /// </summary>
        public DelaunayRenderer(MapLayer owner, XmlElement element)
        {
            _owner = (Layout)owner.Map.Layout;
            _layer = (Layer)owner.Layer;
            _mapLayer = owner;

            _disposed = false;

            LoadData(element);
        }

        /// <summary>
        /// Forwards the change path of the map layer when one is attached, otherwise that of the
        /// layer.
        /// </summary>
        public object[] ChangePath
        {
            get
            {
                if (_mapLayer != null)
                {
                    return _mapLayer.ChangePath;
                }
                else
                {
                    return _layer.ChangePath;
                }
            }
        }

        /// <summary>
        /// Reports true for every event type.
        /// </summary>
        public bool SaveForReplay(EventHub.EventType type)
        {
            return true;
        }
        /// <summary>
        /// Reads one renderer element into a fresh DelaunayRendererData. The last argument of each
        /// XmlTools call is the value used when the attribute is absent, for example a cut distance
        /// of 1 and column -1. Each category child adds one range, one caption and one brush at the
        /// same index, so the three arrays keep the same length. Every range takes the
        /// renderer-wide inclusion mode.
        /// </summary>
        private void LoadData(XmlElement element)
        {
            if (_layer == null) return;

            _data = new DelaunayRendererData();

            _data.MaxDistanceInKm = XmlTools.ParseFloatAttribute(element, "cutDistance", 1);
            _data.ColumnID = XmlTools.ParseIntAttribute(element, "columnId", -1);
            _data.BoundInclusionMode = XmlTools.ParseEnumAttribute<BoundInclusionMode>(element, "boundType", BoundInclusionMode.IncludeLower);
            _data.DrawObjects = XmlTools.ParseBooleanAttribute(element, "drawObjects", false);

            List<CategoryRange> ranges = new List<CategoryRange>();
            List<string> descriptions = new List<string>();
            List<BrushDescription> brushes = new List<BrushDescription>();
            // The document order of the category children becomes the category index used by
            // brushes, captions, legend rows and drawing.
            foreach (XmlElement catElem in element.SelectNodes("category"))
            {
                CategoryRange range;
                range.InclusionMode = _data.BoundInclusionMode;
                range.LowerBound = XmlTools.ParseDecimalAttribute(catElem, "lower", 0);
                range.UpperBound = XmlTools.ParseDecimalAttribute(catElem, "upper", 0);
                ranges.Add(range);
                descriptions.Add(XmlTools.GetStringAttribute(catElem, "description", ""));
                
                // A category without a brush child gets the default brush, so Brushes still lines
                // up with Categories.
                XmlElement brushElem = (XmlElement)catElem.SelectSingleNode("brush");
                if (brushElem != null)
                {
                    brushes.Add(XmlTools.ParseBrushElement(brushElem));
                }
                else
                {
                    brushes.Add(BrushDescription.CreateDefault());
                }
            }
            _data.Categories = ranges.ToArray();
            _data.Brushes = brushes.ToArray();
            _data.CategoryCaptions = descriptions.ToArray();

            // Without a legend element, the legend fields keep the defaults of the new data
            // object.
            XmlElement legendElement = (XmlElement)element.SelectSingleNode("legend");
            if (legendElement != null)
            {
                _data.AdjustLegendAutomatically = XmlTools.ParseBooleanAttribute(legendElement, "autoText", true);
                _data.LegendColumns = XmlTools.ParseIntAttribute(legendElement, "columns", 1);
                _data.LegendTitle = XmlTools.GetStringAttribute(legendElement, "title", "");
                _data.LegendSubtitle = XmlTools.GetStringAttribute(legendElement, "subtitle", "");
            }
        }

        /// <summary>
        /// Resets _objectRenderer before the lookup, so it ends up null when the map layer has no
        /// individual renderer, and then registers all event subscriptions through RegisterEvents.
        /// </summary>
        public void InitDependencies()
        {
            _objectRenderer = null;
            foreach (ILayerRenderer ilr in _mapLayer.Renderers)
            {
                // Every renderer of the map layer is cast to IBackendRenderer, and the first whose
                // Type matches the individual renderer type is taken.
                IBackendRenderer br = (IBackendRenderer)ilr;
                if (br.Type == (int)BuiltinLayerRendererType.IndividualRenderer)
                {
                    _objectRenderer = (IndividualRenderer)br;
                    break;
                }
            }

            RegisterEvents();
        }
        #region IBackendRenderer Members

        /// <summary>
        /// Throws NotImplementedException for any call; settings are written through CreateXml.
        /// </summary>
        public void SaveTo(BinaryWriter bw, bool saveBlocks,
        object exportHints)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reports zero bytes for any export hints.
        /// </summary>
        public int GetDataSize(object exportHints)
        {
            return 0;
        }

        /// <summary>
        /// Euclidean length of a 2D vector; Draw uses it to normalise the edge vectors at each hull
        /// vertex.
        /// </summary>
        private double VectorLength(double first, double second)
        {
            return Math.Sqrt(first * first + second * second);
        }

        /// <summary>
        /// Renders the surface for geoBox in stages. It finds the value column, sets up one brush
        /// per category, collects and extends the points, and derives layout and pixel scales from
        /// the box diagonal. It adds outer points when the hull leaves a view corner uncovered,
        /// triangulates, fills each triangle, and finally draws object symbols when DrawObjects is
        /// set. The returns before triangulation leave the view without a surface when the column
        /// is missing or the point count is out of range.
        /// </summary>
        public void Draw(BoundingBox geoBox, DrawManager drawManager,
        DrawManagerBuffer dmBuffer,
        int safeGeoDistance, int[] sortedIndices)
        {
            // Repeats the InitDependencies lookup while no individual renderer is known, so one
            // added later is still found.
            if (_data.DrawObjects && _objectRenderer == null)
            {
                foreach (ILayerRenderer ilr in _mapLayer.Renderers)
                {
                    IBackendRenderer br = (IBackendRenderer)ilr;
                    if (br.Type == (int)BuiltinLayerRendererType.IndividualRenderer)
                    {
                        _objectRenderer = (IndividualRenderer)br;
                        break;
                    }
                }
            }

            Column col = null;
            // The as cast gives null for anything that is not a Column, and the draw then ends
            // before any brush is set.
            col = (_layer.GetColumnByID(_data.ColumnID) as Column);
            if (col == null) return;

            // Brush slot i matches category i, the index DrawTriangle passes for every band it
            // fills.
            drawManager.InitBrushes(_data.Categories.Length);
            for (int i = 0; i < _data.Categories.Length; ++i)
            {
                drawManager.SetupBrush(i, _data.Brushes[i]);
            }

            // Caps the cut-off distance at 20000, so a very large configured distance cannot push
            // the outer points far outside the layout.
            double cutDistanceInM = (double)_data.MaxDistanceInKm;
            cutDistanceInM = Math.Min(20000.0, cutDistanceInM); 

            drawManager.LayerType = LayerType.AREA;
            // From here on, drawing goes to the area layer. LayerType is switched back to ACTUAL
            // before the object symbols are drawn on top.
            int[] actualIndices = _layer.GetOverlappingUnsortedIndices_Impl(geoBox);

            // Keeps only objects that are visible and have a value. A null value cannot be placed
            // in any band.
            List<int> actVisIndices = new List<int>();
            for (int i = 0; i < actualIndices.Length; ++i)
            {
                if (!_mapLayer.IsObjectVisible_Impl(actualIndices[i])) continue;
                if (col.IsNull_Impl(actualIndices[i])) continue;
                actVisIndices.Add(actualIndices[i]);
            }
            actualIndices = actVisIndices.ToArray();
            // Adds visible, non-null objects from outside the view, so the triangles reach across
            // the view edges and do not stop at the outermost visible point.
            Extend(ref actualIndices, ref geoBox, col);

            // Nothing is drawn when there are more than _MaxPoints points or fewer than three.
            // Three points are the least that can form a triangle.
            if (actualIndices.Length > _MaxPoints) return;
            if (actualIndices.Length < 3) return;

            // Geo points go through Project and then ApplyForward to reach layout coordinates;
            // drawManager.LDC then turns layout points into clip-box pixels.
            IProjection projection = drawManager.Projection;
            Transformation transformation = drawManager.Transformation;

            // Both start at -1 and are always overwritten below before they are used.
            double maxDistanceInPixelY = -1;
            double maxDistanceInPixelX = -1;

            // geoBox is the box as Extend left it, normally widened, so these corners and the
            // scales below come from the larger box and not from the view that was passed in.
            Point westSouth = new Point(geoBox.West, geoBox.South);
            Point eastSouth = new Point(geoBox.East, geoBox.South);
            Point westNorth = new Point(geoBox.West, geoBox.North);
            Point eastNorth = new Point(geoBox.East, geoBox.North);


            // Measures ground length along the box diagonal, from the west-south corner to the
            // east-north corner. It is the common denominator for both scale factors below.
            float geoLengthY = GeometryTools.GeoDistance(westSouth, eastNorth);

            PointF posWestSouth = transformation.ApplyForward(projection.Project(westSouth));
            PointF posEastNorth = transformation.ApplyForward(projection.Project(eastNorth));

            // A corner that cannot be projected gives NaN. Every distance derived from it would
            // then be NaN, so drawing stops.
            if (Single.IsNaN(posWestSouth.X) || Single.IsNaN(posWestSouth.Y)
                || Single.IsNaN(posEastNorth.X) || Single.IsNaN(posEastNorth.Y)) return;

            // The same two corners are turned into clip-box pixels, so layDist and pixDist measure
            // one diagonal in layout units and in pixels.
            Point pixelWestSouth = drawManager.LDC.FromLayoutToClipBoxPixel(new Point((int)Math.Round(posWestSouth.X),
                        (int)Math.Round(posWestSouth.Y)));
            Point pixelEastNorth = drawManager.LDC.FromLayoutToClipBoxPixel(new Point((int)Math.Round(posEastNorth.X),
                (int)Math.Round(posEastNorth.Y)));

            double layDist = LayoutDistance(posWestSouth, posEastNorth);
            double pixDist = PixelDistance(pixelWestSouth, pixelEastNorth);

            // Layout units per ground unit. The names are crossed: this ratio scales
            // maxDistanceLayoutX, which offsets the outer points in layout space.
            maxDistanceInPixelY = layDist / geoLengthY;
            // Clip-box pixels per ground unit. It scales maxDistanceLayoutY, the fade border that
            // DrawTriangle applies in pixels.
            maxDistanceInPixelX = pixDist / geoLengthY;

            // Example: 400 px over a ground diagonal of 20000 with a cut distance of 500 gives
            // 0.02 * 500 = 10 px of border.
            double maxDistanceLayoutY = maxDistanceInPixelX * cutDistanceInM;
            // Example: 800 layout units over a ground diagonal of 20000, with a cut distance of
            // 500, give 0.04 * 500 = 20 layout units of hull offset.
            double maxDistanceLayoutX = maxDistanceInPixelY * cutDistanceInM;

            // Maps each centroid to its value so hull vertices can look their value up. Coincident
            // centroids keep the value of the first object only.
            var centroidValues = new Dictionary<Point, double>();
            // centroids and values stay index-aligned with actualIndices, while centroidValues
            // keeps one entry per distinct centroid.
            Point[] centroids = new Point[actualIndices.Length];
            double[] values = new double[actualIndices.Length];
            for (int i = 0; i < actualIndices.Length; ++i)
            {
                Point centreIndex = _layer.GetGeoObjectCentroid_Unsorted_Impl(actualIndices[i]);
                var val = (double)col.GetValueAsDecimal(actualIndices[i]);
                if (!centroidValues.ContainsKey(centreIndex)) centroidValues.Add(centreIndex, val);
                centroids[i] = centreIndex;
                values[i] = val;
            }

            // The hull is built over all points, including the ones Extend added.
            Point[] convex = GeometryTools.ConvexHull(centroids);
            List<Point> uniqueConvex = new List<Point>();
            // Removes repeated hull vertices, so each vertex gets exactly one outer point and one
            // value.
            for (int i = 0; i < convex.Length; ++i )
            {
                if (!uniqueConvex.Contains(convex[i])) uniqueConvex.Add(convex[i]);
            }

            convex = uniqueConvex.ToArray();
            // Each hull vertex is looked up by its coordinates, so a vertex shared by several
            // objects gets the value of the first of them in actualIndices.
            double[] convexVals = new double[convex.Length];
            for (int i = 0; i < convex.Length; ++i)
            {
                convexVals[i] = centroidValues[convex[i]];
            }
            // Free memory
            centroidValues.Clear();


            // The hull and the corner tests run on geo points. Only the hull vertices are
            // projected here, so the outward offsets below are in layout units.
            PointF[] convexPos = new PointF[convex.Length];
            for (int i = 0; i < convex.Length; ++i)
            {
                convexPos[i] = transformation.ApplyForward(projection.Project(convex[i]));
            }

            // Left empty when all four corners are inside the hull, so fullPoints then holds only
            // the centroids.
            PointF[] outerPoints = new PointF[0];
            // Limiting points are needed only when some view corner lies outside the hull.
            // Otherwise the triangles already cover the whole view.
            if (!(GeometryTools.PointInPolygon(westSouth, convex) &&
                GeometryTools.PointInPolygon(eastSouth, convex) &&
                GeometryTools.PointInPolygon(westNorth, convex) &&
                GeometryTools.PointInPolygon(eastNorth, convex)))
            {
                // outer points        
                outerPoints = new PointF[convexPos.Length];
                // Each hull vertex is pushed outward along the bisector of its two edges. The unit
                // vectors i->prev and i->next point away from the neighbours, so their sum points
                // away from the hull.
                for (int i = 0; i < convexPos.Length; ++i)
                {
                    // Indices wrap around, so vertex 0 pairs with the last vertex and the last
                    // vertex pairs with vertex 0.
                    int prev = i - 1;
                    if (prev < 0) prev = convexPos.Length - 1;
                    int next = i + 1;
                    if (next >= convexPos.Length) next = 0;
                    // i->prev
                    double prevX = convexPos[i].X - convexPos[prev].X;
                    double prevY = convexPos[i].Y - convexPos[prev].Y;
                    double lp = VectorLength(prevX, prevY);
                    // A zero length, from coincident neighbours, leaves the vector unnormalised
                    // instead of dividing by zero.
                    if (lp != 0)
                    {
                        prevX /= lp;
                        prevY /= lp;
                    }

                    // i->next
                    double nextX = convexPos[i].X - convexPos[next].X;
                    double nextY = convexPos[i].Y - convexPos[next].Y;
                    double ln = VectorLength(nextX, nextY);
                    if (ln != 0)
                    {
                        nextX /= ln;
                        nextY /= ln;
                    }

                    // Example: at the square corner (0,0) with neighbours (10,0) and (0,10), the
                    // unit vectors are (-1,0) and (0,-1). Their normalised sum, (-0.707,-0.707),
                    // points away from the square.
                    double sum1 = prevX + nextX;
                    double sum2 = prevY + nextY;
                    double sumLength = VectorLength(sum1, sum2);
                    // A zero sum, from a straight angle, leaves the offset direction at zero, so
                    // the outer point falls on the vertex itself.
                    if (sumLength != 0)
                    {
                        sum1 /= sumLength;
                        sum2 /= sumLength;
                    }

                    // The offset is the cut distance in layout units. The outer point keeps the
                    // vertex value, so bands extend flat up to the fade.
                    sum1 = convexPos[i].X + sum1 * maxDistanceLayoutX;
                    sum2 = convexPos[i].Y + sum2 * maxDistanceLayoutX;
                    // Example: vertex (100,50) with direction (-0.707,-0.707) and an offset of 20
                    // moves to about (85.9,35.9).
                    outerPoints[i] = new PointF((float)sum1, (float)sum2);
                }
            }

            //Add limiting Points
            double[] fullValues = new double[centroids.Length + outerPoints.Length];
            // Centroids take the first slots and outer points follow, so one triangulation index
            // addresses a point, its pixel position and its value alike.
            Point[] fullPoints = new Point[centroids.Length + outerPoints.Length];
            Point[] fullPixelPoints = new Point[centroids.Length + outerPoints.Length];
            for (int i = 0; i < centroids.Length; ++i)
            {
                PointF pointF = transformation.ApplyForward(projection.Project(centroids[i]));
                // Triangulation runs on rounded layout coordinates, while the fill is drawn with
                // the matching clip-box pixel coordinates.
                fullPoints[i] = new Point((int)Math.Round(pointF.X), (int)Math.Round(pointF.Y));
                fullPixelPoints[i] =
                    drawManager.LDC.FromLayoutToClipBoxPixel(fullPoints[i]);
                fullValues[i] = values[i];
            }


            // outerPoints has one entry per deduplicated hull vertex, so convexVals[i] is the
            // value of the vertex that outer point i came from.
            for (int i = 0; i < outerPoints.Length; ++i)
            {
                // An outer point that projects to NaN aborts the whole draw. A partial
                // triangulation would leave gaps.
                if (Single.IsNaN(outerPoints[i].X) || Single.IsNaN(outerPoints[i].Y))
                {
                    return;
                }

                fullPoints[centroids.Length + i] =
                    new Point((int)Math.Round(outerPoints[i].X), (int)Math.Round(outerPoints[i].Y));
                fullPixelPoints[centroids.Length + i] =
                    drawManager.LDC.FromLayoutToClipBoxPixel(fullPoints[centroids.Length + i]);
                fullValues[centroids.Length + i] = convexVals[i];
            }
            // The triangulation works on rounded layout points, while DrawTriangle gets the pixel
            // points at the same indices.
            DelaunayTriangulation dt = new DelaunayTriangulation();
            // Each triangle is filled per band. pixelBorder lets DrawTriangle fade the fill near
            // edges longer than twice the border.
            foreach (Triangle tri in dt.Triangulate(fullPoints))
            {
                // GetPoints gives three indices into fullPoints, and the same indices address
                // fullValues and fullPixelPoints.
                int[] points = tri.GetPoints();
                DrawTriangle(fullValues[points[0]], fullValues[points[1]],
                    fullValues[points[2]],
                    fullPixelPoints[points[0]], fullPixelPoints[points[1]],
                    fullPixelPoints[points[2]], drawManager, dmBuffer, maxDistanceLayoutY);
            }


            drawManager.LayerType = LayerType.ACTUAL;
            // Object symbols are drawn last, over the surface, and only when an individual
            // renderer exists.
            if (_data.DrawObjects && _objectRenderer != null)
            {
                // The individual renderer gets the box as widened by Extend, together with the
                // buffer, safe distance and sorted indices of this call.
                _objectRenderer.Draw(geoBox, drawManager, dmBuffer, safeGeoDistance, sortedIndices);
            }
        }

        /// <summary>
        /// Euclidean distance between two integer points; the conditional differences only make
        /// each term non-negative before it is squared.
        /// </summary>
        private double PixelDistance(Point p1, Point p2)
        {
            double xDistance = (p1.X > p2.X) ? (p1.X - p2.X) : (p2.X - p1.X);
            double yDistance = (p1.Y > p2.Y) ? (p1.Y - p2.Y) : (p2.Y - p1.Y);
            return Math.Sqrt(xDistance * xDistance + yDistance * yDistance);
        }
        /// <summary>
        /// Same computation for float layout positions; Draw uses it for the layout length of the
        /// view diagonal.
        /// </summary>
        private double LayoutDistance(PointF p1, PointF p2)
        {
            double xDistance = (p1.X > p2.X) ? (p1.X - p2.X) : (p2.X - p1.X);
            double yDistance = (p1.Y > p2.Y) ? (p1.Y - p2.Y) : (p2.Y - p1.Y);
            return Math.Sqrt(xDistance * xDistance + yDistance * yDistance);
        }

        /// <summary>
        /// Copies the polygon to the stack because DrawManager takes a raw pointer. Large polygons
        /// use stack space in proportion to their length.
        /// </summary>
        private void DrawPixelPolygon(Point[] polygon,
        int category, DrawManager drawManager)
        {
            unsafe
            {
                Point* plgPointer = stackalloc Point[polygon.Length];
                for (int i = 0; i < polygon.Length; ++i)
                {
                    plgPointer[i] = polygon[i];
                }
                drawManager.DrawPixelPolygon(plgPointer, polygon.Length, category, -1);
            }
        }

        /*
         * Example:
         * e=extend point
         * 
         * 
         +--e--e--+
         e  . .   e
         e . *    e
         e . .    e
         +--e--e--+
         */
        private void Extend(ref int[] objectIndices, ref BoundingBox geoBox, Column col)
        {
            // Holds the indices already inside the view. New indices are tested against it so none
            // is added twice.
            var inner = new Dictionary<int, bool>();
            // Dictionary.Add throws on a repeated key, so objectIndices must name each object only
            // once.
            for (int i = 0; i < objectIndices.Length; ++i)
            {
                inner.Add(objectIndices[i], true);
            }

            // These corners come from the box before widening, and every hull test below compares
            // against them even after geoBox has grown.
            Point westSouth = new Point(geoBox.West, geoBox.South);
            Point westNorth = new Point(geoBox.West, geoBox.North);
            Point eastSouth = new Point(geoBox.East, geoBox.South);
            Point eastNorth = new Point(geoBox.East, geoBox.North);

            // Example: a view 30 high and 50 wide in ground distance gives geoLength 50, so the
            // first widening adds 100.
            float geoLengthY = GeometryTools.GeoDistance(westSouth, westNorth);
            float geoLengthX = GeometryTools.GeoDistance(westSouth, eastSouth);

            // The first widening uses twice the longer side of the view, in ground units.
            float geoLength = Math.Max(geoLengthY, geoLengthX);

            // Keeps the box as passed in, including BackWest and BackEast, for the fallback when
            // widening reaches the full extent.
            BoundingBox oldBox = new BoundingBox(geoBox.West, geoBox.South, geoBox.East, geoBox.North,
                geoBox.BackWest, geoBox.BackEast);
            // If widening makes the box span the full width (360000000) or height (90000000), the
            // result is treated as invalid and the original box is kept.
            geoBox.ExtendBuffer(2 * geoLength);
            if (geoBox.Width == 360000000 || geoBox.Height == 90000000)
            {
                // There was an overflow -> non valid values
                geoBox = oldBox;
            }

            // The widened box also returns the view's own objects; the inner check below removes
            // them.
            int[] newIndices = _layer.GetOverlappingUnsortedIndices_Impl(geoBox);

            List<int> retList = new List<int>();
            for (int i = 0; i < newIndices.Length; ++i)
            {

                // Outside points follow the same visibility and null rules as the view points in
                // Draw, and indices already in inner are left out.
                if (_mapLayer.IsObjectVisible_Impl(newIndices[i])
                        && !col.IsNull_Impl(newIndices[i]) &&
                        !inner.ContainsKey(newIndices[i])) retList.Add(newIndices[i]);
            }

            newIndices = retList.ToArray();

            // When the extra points would exceed _MaxPoints, the view points are returned
            // unchanged. Draw then still runs on them alone.
            if (newIndices.Length + objectIndices.Length > _MaxPoints)
            {
                return;
            }

            // The search stops early once the hull of the outside points covers all four view
            // corners, because the surface then spans the view.
            if (newIndices.Length > 2)
            {
                // The centroids are needed only for the hull test; the indices themselves are what
                // Extend returns.
                Point[] newCentroids = new Point[newIndices.Length];
                for (int i = 0; i < newIndices.Length; ++i)
                {
                    newCentroids[i] = _layer.GetGeoObjectCentroid_Unsorted_Impl(newIndices[i]);
                }

                Point[] convex = GeometryTools.ConvexHull(newCentroids);
                if (GeometryTools.PointInPolygon(westSouth, convex) &&
                    GeometryTools.PointInPolygon(eastSouth, convex) &&
                    GeometryTools.PointInPolygon(westNorth, convex) &&
                    GeometryTools.PointInPolygon(eastNorth, convex))
                {
                    // objectIndices is replaced through ref, so Draw continues with the outside
                    // points and the view points together.
                    objectIndices = Together(newIndices, inner);
                    return;
                }
            }
            // When the first widening already gives at least 50 points, the loop body never runs
            // and the first result is returned.
            int counter = 0;
            // Keeps widening until at least 50 points are found. It also stops when the hull
            // covers the corners, when every non-null object has been found, or after 10 rounds.
            while (newIndices.Length + inner.Count < 50)
            {
                counter++;
                var localWestSouth = new Point(geoBox.West, geoBox.South);
                var localEastNorth = new Point(geoBox.East, geoBox.North);

                // The diagonal is measured on the current, already widened box, so each round adds
                // more than the round before.
                float geoL = GeometryTools.GeoDistance(localWestSouth, localEastNorth);

                // Each round widens the box by its current diagonal, so the box grows quickly.
                geoBox.ExtendBuffer(geoL);
                
                // Each round re-queries the whole widened box and replaces newIndices. Only the
                // last round's outside points are kept.
                newIndices = _layer.GetOverlappingUnsortedIndices_Impl(geoBox);

                List<int> retIndices = new List<int>();

                for (int i = 0; i < newIndices.Length; ++i)
                {
                    if (_mapLayer.IsObjectVisible_Impl(newIndices[i])
                        && !col.IsNull_Impl(newIndices[i]) &&
                        !inner.ContainsKey(newIndices[i])) retIndices.Add(newIndices[i]);
                }
                newIndices = retIndices.ToArray();

                // Same early-stop test as before the loop, still against the corners of the
                // original view.
                if (newIndices.Length > 2)
                {
                    Point[] newCentroids = new Point[newIndices.Length];
                    for (int i = 0; i < newIndices.Length; ++i)
                    {
                        newCentroids[i] = _layer.GetGeoObjectCentroid_Unsorted_Impl(newIndices[i]);
                    }

                    Point[] convex = GeometryTools.ConvexHull(newCentroids);
                    if (GeometryTools.PointInPolygon(westSouth, convex) &&
                        GeometryTools.PointInPolygon(eastSouth, convex) &&
                        GeometryTools.PointInPolygon(westNorth, convex) &&
                        GeometryTools.PointInPolygon(eastNorth, convex))
                    {

                        break;
                    }
                }

                if ((newIndices.Length + inner.Count == col.NonNullObjectCount_Impl) || (counter >= 10)) break;
            }
            // Every loop exit ends here, and only the outside points of the last round are joined
            // with the view points.
            objectIndices = Together(newIndices, inner);
        }

        /// <summary>
        /// Puts the outside points first and the inner points after them. The order of the inner
        /// points follows dictionary enumeration, and Draw does not rely on it.
        /// </summary>
        private static int[] Together(int[] outer, Dictionary<int, bool> inner)
        {
            // outer was filtered against inner, so no index appears in both parts.
            int[] ret = new int[outer.Length + inner.Count];
            for (int i = 0; i < outer.Length; ++i)
            {
                ret[i] = outer[i];
            }

            int innerCounter = 0;
            foreach (KeyValuePair<int, bool> kvp in inner)
            {
                ret[innerCounter + outer.Length] = kvp.Key;
                innerCounter++;
            }

            return ret;
        }

        /// <summary>
        /// Fills every category band that crosses one triangle. Band boundaries are placed along
        /// the edges by Logistic. Within pixelBorder of an edge, the fill is cut back by the
        /// Generate* helpers.
        /// </summary>
        private void DrawTriangle(double val1, double val2, double val3,
        Point pos1, Point pos2, Point pos3,
        DrawManager drawManager, DrawManagerBuffer dmBuffer, double pixelBorder)
        {
            // Sort so that val1 <= val2 <= val3
            double tmp;
            Point tmpP;
            // Three compare-and-swap steps sort the values and move each position with its value.
            // Example: values 5, 2, 8 become 2, 5, 8 after the first swap, and the other two tests
            // change nothing.
            if (val1 > val2)
            {
                tmp = val1;
                val1 = val2;
                val2 = tmp;
                tmpP = pos1;
                pos1 = pos2;
                pos2 = tmpP;
            }
            if (val1 > val3)
            {
                tmp = val1;
                val1 = val3;
                val3 = tmp;
                tmpP = pos1;
                pos1 = pos3;
                pos3 = tmpP;
            }
            if (val2 > val3)
            {
                tmp = val2;
                val2 = val3;
                val3 = tmp;
                tmpP = pos2;
                pos2 = pos3;
                pos3 = tmpP;
            }

            // pXY is a fraction along edge X->Y, measured from X, where the border distance is
            // reached. Example: a 100 px edge with a 20 px border gives p12 = 0.2 and p21 = 0.8.
            // The value -1 marks an edge too short for the border on both ends.
            double p12 = -1;
            double p21 = -1;
            double p23 = -1;
            double p32 = -1;
            double p13 = -1;
            double p31 = -1;
            // draw3 is set to true here, so the border fractions are computed whenever pixelBorder
            // is positive.
            bool draw3 = true;
            if (draw3)
            {
                // With a zero or negative border, every fraction stays -1 and each band falls
                // through to the whole-polygon draw.
                if (pixelBorder > 0)
                {
                    double pixelDistance = PixelDistance(pos1, pos2);
                    p12 = pixelBorder / pixelDistance;
                    p21 = (pixelDistance - pixelBorder) / pixelDistance;
                    // Example: a 30 px edge with a 20 px border gives p12 = 0.667 and p21 = 0.333.
                    // The borders overlap, so the edge is treated as having no border.
                    if (p12 >= p21)
                    {
                        p12 = -1;
                        p21 = -1;
                    }
                    // Edge pos2->pos3 gets the same rule: p23 is measured from pos2, and p32 lies
                    // at the border distance before pos3.
                    pixelDistance = PixelDistance(pos2, pos3);
                    p23 = pixelBorder / pixelDistance;
                    p32 = (pixelDistance - pixelBorder) / pixelDistance;
                    if (p23 >= p32)
                    {
                        p23 = -1;
                        p32 = -1;
                    }
                    // Edge pos1->pos3 likewise: p13 is measured from pos1, and p31 lies at the
                    // border distance before pos3.
                    pixelDistance = PixelDistance(pos1, pos3);
                    p13 = pixelBorder / pixelDistance;
                    p31 = (pixelDistance - pixelBorder) / pixelDistance;
                    if (p13 >= p31)
                    {
                        p13 = -1;
                        p31 = -1;
                    }
                }
            }

            // Check for all categories, if they lie within the triangle
            List<Point> pointList = new List<Point>();
            // Each category that the triangle's values reach is drawn on its own with brush slot
            // i.
            for (int i = 0; i < _data.Categories.Length; ++i)
            {
                decimal lowerBound = _data.Categories[i].LowerBound;
                decimal upperBound = _data.Categories[i].UpperBound;

                // Skips bands that the sorted values val1..val3 cannot reach. The comparison
                // against the bounds depends on the inclusion mode.
                switch (_data.BoundInclusionMode)
                {
                    // Example with band 10 to 20 and values 20, 25, 30: these modes skip the band
                    // because 20 >= 20. The default branch keeps it, because 20 > 20 is false and
                    // 25 <= 10 is false.
                    case BoundInclusionMode.IncludeLower | BoundInclusionMode.IncludeUpper:
                    case BoundInclusionMode.InclusiveInclusive:
                    case BoundInclusionMode.IncludeUpper:
                    case (BoundInclusionMode)0:
                        if ((decimal)val1 >= upperBound) continue;
                        if ((decimal)val2 < lowerBound && (decimal)val3 < lowerBound) continue;
                        break;

                    default:
                        if ((decimal)val1 > upperBound) continue;
                        if ((decimal)val2 <= lowerBound && (decimal)val3 <= lowerBound) continue;
                        break;
                }

                // catPointList is the band polygon used when no border cut applies; the Generate
                // helpers build their own polygons from the crossing fractions instead.
                List<Point> catPointList = new List<Point>();

                // lu and ou are the fractions where the lower and upper bound cross the edge. eu
                // and eo name that edge: 1 for pos1->pos2, 2 for pos2->pos3. lmixed and lm are the
                // lower and upper crossing fractions on pos1->pos3. The value -1 means unset.
                double lu = -1;
                int eu = -1;
                double ou = -1;
                int eo = -1;
                double lmixed = -1;
                double lm = -1;
                // nextIsMinVal records that the lower side starts at pos1 or on pos1->pos2, so
                // pos2 can follow in the polygon when it lies inside the band.
                bool nextIsMinVal = false;
                // If the lowest value is already in the band, pos1 is a corner of the band
                // polygon, at fraction 0 on both edges.
                if (lowerBound <= (decimal)val1)
                {
                    nextIsMinVal = true;
                    catPointList.Add(pos1);
                    lu = 0;
                    lmixed = 0;
                    eu = 1;
                }
                else
                {
                    // The lower bound lies above val2, so it crosses only edge pos2->pos3.
                    if (lowerBound > (decimal)val2)
                    {
                        // Example: values 0, 4, 10 and lower bound 6 give Logistic(4, 10, 6) =
                        // 0.437 along pos2->pos3.
                        double t = Logistic(val2, val3, lowerBound);
                        Point s = GetPosition(pos2, pos3, t);
                        catPointList.Add(s);

                        lu = t;
                        eu = 2;
                    }
                    else
                    {
                        // Example: values 0, 4, 10 and lower bound 2 give Logistic(0, 4, 2) = 0.5,
                        // the middle of pos1->pos2.
                        double t = Logistic(val1, val2, lowerBound);
                        Point s = GetPosition(pos1, pos2, t);
                        catPointList.Add(s);

                        lu = t;
                        eu = 1;
                        nextIsMinVal = true;
                    }
                }

                // The upper bound reaches val2, so pos2 belongs to the band and the upper crossing
                // lies on pos2->pos3. Otherwise the upper crossing lies on pos1->pos2.
                if (upperBound >= (decimal)val2)
                {
                    // pos2 is added only after a lower crossing on pos1->pos2 or at pos1. With the
                    // crossing on pos2->pos3, pos2 lies below the band.
                    if (nextIsMinVal && (!catPointList.Contains(pos2)))
                    {
                        catPointList.Add(pos2);
                    }

                    // When the band also reaches val3, the upper side ends at pos3, fraction 1 on
                    // pos2->pos3.
                    if (upperBound >= (decimal)val3)
                    {
                        ou = 1;
                        eo = 2;
                    }
                    else
                    {
                        // Example: values 0, 4, 10 and upper bound 7 give Logistic(4, 10, 7) = 0.5
                        // along pos2->pos3.
                        double t = Logistic(val2, val3, upperBound);
                        ou = t;
                        eo = 2;
                        Point s = GetPosition(pos2, pos3, t);
                        if (!catPointList.Contains(s))
                        {
                            catPointList.Add(s);
                        }
                    }
                }
                else
                {
                    // Equal val1 and val2 would make Logistic divide by zero, so the crossing is
                    // set to the end of the edge instead.
                    if ((decimal)val1 == (decimal)val2)
                    {
                        ou = 1;
                        eo = 1;
                        if (!catPointList.Contains(pos2))
                        {
                            catPointList.Add(pos2);
                        }
                    }
                    else
                    {
                        // Example: values 0, 8, 10 and upper bound 2 give Logistic(0, 8, 2) =
                        // 0.397 along pos1->pos2.
                        double t = Logistic(val1, val2, upperBound);
                        ou = t;
                        eo = 1;
                        Point s = GetPosition(pos1, pos2, t);
                        if (!catPointList.Contains(s))
                        {
                            catPointList.Add(s);
                        }
                    }
                }


                // Crossings on the long edge pos1->pos3 close the band polygon on the far side.
                if (upperBound >= (decimal)val3)
                {
                    // Fraction 1 puts the upper long-edge crossing at pos3, and pos3 itself is
                    // added only when the lower bound does not lie above val3.
                    lm = 1;
                    if ((!catPointList.Contains(pos3)) && (lowerBound <= (decimal)val3))
                    {
                        catPointList.Add(pos3);
                    }
                }
                else if ((decimal)val1 == (decimal)val3)
                {
                    // Because the values are sorted, equal val1 and val3 mean all three values are
                    // equal, so pos3 is used instead of a Logistic call.
                    lm = 1;
                    if (!catPointList.Contains(pos3))
                    {
                        catPointList.Add(pos3);
                    }
                }
                else
                {
                    // Example: values 0, 8, 10 and upper bound 2 give Logistic(0, 10, 2) = 0.368
                    // along pos1->pos3.
                    double t = Logistic(val1, val3, upperBound);
                    lm = t;
                    Point s = GetPosition(pos1, pos3, t);
                    if (!catPointList.Contains(s))
                    {
                        catPointList.Add(s);
                    }
                }

                // Only a band that starts above val1 has a lower crossing on the long edge;
                // otherwise lmixed keeps the 0 set above.
                if (lowerBound > (decimal)val1)
                {
                    // Example: values 0, 4, 10 and lower bound 5 give Logistic(0, 10, 5) = 0.5,
                    // the middle of pos1->pos3.
                    double t = Logistic(val1, val3, lowerBound);
                    lmixed = t;
                    Point s = GetPosition(pos1, pos3, t);
                    if (!catPointList.Contains(s))
                    {
                        catPointList.Add(s);
                    }
                }

                if (draw3)
                {
                    // Overlapping cases


                    if (eu > -1 && eo > -1 && lu > -1 && ou > -1 && lmixed > -1 && lm > -1)
                    {
                        // Every edge has a border here. Each corner helper fills the band part
                        // inside the border region around its own vertex, bounded by the line
                        // between that vertex's two border points.
                        if (p12 > -1 && p21 > -1 && p13 > -1 && p31 > -1 && p23 > -1 && p32 > -1)
                        {
                            GenerateP1Polygon(ref pos1, ref pos2, ref pos3, drawManager, p12, p13, i, lu, eu,
                                ou, eo, lmixed, lm, pointList);

                            GenerateP2Polygon(ref pos1, ref pos2, ref pos3, drawManager, p21, p23, i, lu, eu,
                                ou, eo, lmixed, lm, pointList);

                            GenerateP3Polygon(ref pos1, ref pos2, ref pos3, drawManager, p32, p31, i, lu, eu,
                                ou, eo, lmixed, lm, pointList);
                        }
                        else if (p12 > -1 && p21 > -1 && p13 > -1 && p31 > -1 && p23 == -1 && p32 == -1)
                        {
                            // Only edge pos2->pos3 lacks a border, since p23 and p32 are -1:
                            // vertex 1 keeps its corner, and GenerateP2P3Polygon handles the strip
                            // next to edge 2-3.
                            GenerateP1Polygon(ref pos1, ref pos2, ref pos3, drawManager, p12, p13, i, lu, eu,
                                ou, eo, lmixed, lm, pointList);

                            GenerateP2P3Polygon(ref pos1, ref pos2, ref pos3, drawManager, p21, p31, pointList, i, lu,
                                eu, ou, eo, lmixed, lm);
                        }
                        else if (p12 > -1 && p21 > -1 && p23 > -1 && p32 > -1 && p13 == -1 && p31 == -1)
                        {
                            // Only edge pos1->pos3 lacks a border: vertex 2 keeps its corner, and
                            // GenerateP1P3Polygon handles the strip next to edge 1-3.
                            GenerateP2Polygon(ref pos1, ref pos2, ref pos3, drawManager, p21, p23, i, lu, eu,
                                ou, eo, lmixed, lm, pointList);

                            GenerateP1P3Polygon(ref pos1, ref pos2, ref pos3, drawManager, p12, p32, p31, pointList, i, lu,
                                eu, ou, eo, lmixed, lm);
                        }
                        else if (p23 > -1 && p32 > -1 && p13 > -1 && p31 > -1 && p12 == -1 && p21 == -1)
                        {
                            // Only edge pos1->pos2 lacks a border: vertex 3 keeps its corner, and
                            // GenerateP1P2Polygon handles the strip next to edge 1-2.
                            GenerateP3Polygon(ref pos1, ref pos2, ref pos3, drawManager, p32, p31, i, lu, eu,
                                ou, eo, lmixed, lm, pointList);

                            GenerateP1P2Polygon(ref pos1, ref pos2, ref pos3, drawManager, p12, p23, p13, pointList, i, lu,
                                eu, ou, eo, lmixed, lm);

                        }
                        else
                        {
                            // When two or more edges lack a border, the whole band polygon is
                            // drawn without any cut.
                            DrawPixelPolygon(catPointList.ToArray(), i, drawManager);
                        }
                    }
                }

                if (!draw3)
                {
                    DrawPixelPolygon(catPointList.ToArray(), i, drawManager);
                    continue;
                }
            }
        }

        /// <summary>
        /// Draws the band part inside the borders of vertices 1 and 2, when only edge 2-3 is too
        /// short. The border line runs from c13 to c23, and GetCutPoint places band boundaries on
        /// it.
        /// </summary>
        private void GenerateP1P2Polygon(ref Point pos1, ref Point pos2, ref Point pos3, DrawManager drawManager,
            double p12, double p23, double p13,
            List<Point> pointList, int i, double posu1, int edgeu1, double poso1, int edgeo1, double posu2, double poso2)
        {

            // pointList is shared by all helpers, so it is cleared first. Each branch draws one
            // polygon and returns.
            pointList.Clear();
            // posu1 on edge edgeu1 and poso1 on edge edgeo1 are the lower and upper band
            // crossings, where edge 1 is pos1->pos2 and edge 2 is pos2->pos3. posu2 and poso2 are
            // the lower and upper crossings on pos1->pos3. c13 and c23 lie at the border distance
            // from pos1 and pos2, so the line between them closes off the strip next to edge 1-2.
            // Branches are tested in order, and the first one that matches draws and returns.
            if ((edgeu1 == 1 || posu1 <= p23) &&
                (edgeo1 == 2 && poso1 >= p23 && posu2 >= p13))
            {
                // First case: the lower side starts in the strip, the upper crossing lies at or
                // past p23 on edge 2-3, and the long-edge lower crossing lies at or past p13. Only
                // the lower boundary crosses the border line, so the polygon runs through down,
                // pos2 when needed, c23 and the cut of that boundary.
                Point down;
                if (edgeu1 == 1)
                {
                    down = GetPosition(pos1, pos2, posu1);
                }
                else
                {
                    down = GetPosition(pos2, pos3, posu1);
                }
                Point up0 = GetPosition(pos1, pos3, posu2);
                Point c13 = GetPosition(pos1, pos3, p13);
                Point c23 = GetPosition(pos2, pos3, p23);
                pointList.Add(down);
                // pos2 is a corner only when the lower and upper crossings lie on different edges.
                if (edgeu1 != edgeo1)
                {
                    pointList.Add(pos2);
                }
                pointList.Add(c23);
                // GetCutPoint meets the border line c23-c13 with the lower band boundary from down
                // to up0, which gives the corner where the band leaves the strip.
                pointList.Add(GetCutPoint(c23, c13, down, up0));

                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;
            }

            // Second case: the upper crossing also lies in the strip and the long-edge lower
            // crossing lies at or past p13, so both band boundaries cross the border line and the
            // polygon closes with both cut points.
            if ((edgeo1 == 1 || poso1 <= p23) && (posu2 >= p13))
            {
                Point c13 = GetPosition(pos1, pos3, p13);
                Point c23 = GetPosition(pos2, pos3, p23);

                Point down;
                if (edgeu1 == 1)
                {
                    down = GetPosition(pos1, pos2, posu1);
                }
                else
                {
                    down = GetPosition(pos2, pos3, posu1);
                }

                Point p1;
                if (edgeo1 == 1)
                {
                    p1 = GetPosition(pos1, pos2, poso1);
                }
                else
                {
                    p1 = GetPosition(pos2, pos3, poso1);
                }
                Point up0 = GetPosition(pos1, pos3, posu2);
                Point u1 = GetPosition(pos1, pos3, poso2);
                pointList.Add(down);
                if (edgeu1 != edgeo1)
                {
                    pointList.Add(pos2);
                }
                pointList.Add(p1);
                pointList.Add(GetCutPoint(c23, c13, p1, u1));
                pointList.Add(GetCutPoint(c23, c13, down, up0));
                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;

            }

            // Third case: the lower crossing is on edge 2-3 at or past p23 while the long-edge
            // crossings straddle p13. Only the small triangle at c13, between the border line and
            // the lower boundary, is left to draw.
            if (edgeu1 == 2 && posu1 >= p23 && posu2 <= p13 && poso2 >= p13)
            {
                Point c13 = GetPosition(pos1, pos3, p13);
                Point c23 = GetPosition(pos2, pos3, p23);

                Point p1 = GetPosition(pos2, pos3, posu1);
                Point up0 = GetPosition(pos1, pos3, posu2);
                pointList.Add(up0);
                pointList.Add(GetCutPoint(c13, c23, p1, up0));
                pointList.Add(c13);
                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }

                return;
            }

            // Fourth case: the lower side starts in the strip, the upper crossing is past p23, and
            // the long-edge crossings straddle p13, so the border segment from c13 to c23 forms
            // one side of the polygon.
            if ((edgeu1 == 1 || posu1 <= p23) && (edgeo1 == 2 && poso1 >= p23) && (posu2 <= p13) && (poso2 >= p13))
            {
                Point c13 = GetPosition(pos1, pos3, p13);
                Point c23 = GetPosition(pos2, pos3, p23);
                Point down;
                if (edgeu1 == 1)
                {
                    down = GetPosition(pos1, pos2, posu1);
                }
                else
                {
                    down = GetPosition(pos2, pos3, posu1);
                }
                Point up1 = GetPosition(pos1, pos3, posu2);

                pointList.Add(up1);
                pointList.Add(c13);
                pointList.Add(c23);
                if (edgeu1 != edgeo1)
                {
                    pointList.Add(pos2);
                }
                pointList.Add(down);

                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;
            }

            // Fifth case: the upper crossing is in the strip and the long-edge crossings straddle
            // p13. The polygon runs along the band's side, cuts the upper boundary on the border
            // line and returns through c13.
            if ((edgeo1 == 1 || poso1 <= p23) && posu2 <= p13 && poso2 >= p13)
            {
                Point c13 = GetPosition(pos1, pos3, p13);
                Point c23 = GetPosition(pos2, pos3, p23);

                Point down;
                if (edgeu1 == 1)
                {
                    down = GetPosition(pos1, pos2, posu1);
                }
                else
                {
                    down = GetPosition(pos2, pos3, posu1);
                }

                Point p1;
                if (edgeo1 == 1)
                {
                    p1 = GetPosition(pos1, pos2, poso1);
                }
                else
                {
                    p1 = GetPosition(pos2, pos3, poso1);
                }
                Point up1 = GetPosition(pos1, pos3, posu2);
                Point u1 = GetPosition(pos1, pos3, poso2);


                pointList.Add(down);

                if (edgeu1 != edgeo1)
                {
                    pointList.Add(pos2);
                }
                pointList.Add(p1);
                pointList.Add(GetCutPoint(c23, c13, p1, u1));
                pointList.Add(c13);
                pointList.Add(up1);
                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;

            }

            // Sixth case: the lower crossing is on edge 2-3 at or past p23, and the upper
            // long-edge crossing is at or before p13. Both boundaries are cut by the border line,
            // and the piece between them at the long edge is drawn.
            if (edgeu1 == 2 && posu1 >= p23 && poso2 <= p13)
            {
                Point c13 = GetPosition(pos1, pos3, p13);
                Point c23 = GetPosition(pos2, pos3, p23);

                Point up0 = GetPosition(pos1, pos3, posu2);
                Point u1 = GetPosition(pos1, pos3, poso2);
                Point p0 = GetPosition(pos2, pos3, posu1);
                Point p1 = GetPosition(pos2, pos3, poso1);

                pointList.Add(u1);
                pointList.Add(up0);
                pointList.Add(GetCutPoint(c13, c23, p0, up0));
                pointList.Add(GetCutPoint(c13, c23, p1, u1));

                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;
            }

            // Seventh case: the lower side starts in the strip, the upper crossing is past p23,
            // and the upper long-edge crossing is before p13, so the polygon follows the border
            // from c23 to the cut of the upper boundary.
            if ((edgeu1 == 1 || posu1 <= p23) && edgeo1 == 2 && poso1 >= p23 && poso2 < p13)
            {
                Point c13 = GetPosition(pos1, pos3, p13);
                Point c23 = GetPosition(pos2, pos3, p23);

                Point down;
                if (edgeu1 == 1)
                {
                    down = GetPosition(pos1, pos2, posu1);
                }
                else
                {
                    down = GetPosition(pos2, pos3, posu1);
                }

                Point up0 = GetPosition(pos1, pos3, posu2);
                Point p1 = GetPosition(pos2, pos3, poso1);
                Point u1 = GetPosition(pos1, pos3, poso2);
                pointList.Add(up0);
                pointList.Add(down);

                if (edgeu1 != edgeo1)
                {
                    pointList.Add(pos2);
                }
                pointList.Add(c23);
                pointList.Add(GetCutPoint(c13, c23, p1, u1));
                pointList.Add(u1);

                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;
            }
            // The remaining case draws only when the upper crossing is below the border on edge
            // 2-3 and the long-edge crossing is below p13.
            if (!(edgeo1 == 1 || poso1 < p23))
            {
                return;
            }

            if (poso2 >= p13)
            {
                return;
            }


            // With both tests passed, no boundary meets the border line, so the polygon is built
            // from up, d, p and u, plus pos2 when the crossings lie on different edges.
            Point d;
            if (edgeu1 == 1)
            {
                d = GetPosition(pos1, pos2, posu1);
            }
            else
            {
                d = GetPosition(pos2, pos3, posu1);
            }
            Point up = GetPosition(pos1, pos3, posu2);
            Point p;
            if (edgeo1 == 1)
            {
                p = GetPosition(pos1, pos2, poso1);
            }
            else
            {
                p = GetPosition(pos2, pos3, poso1);
            }
            Point u = GetPosition(pos1, pos3, poso2);

            pointList.Add(up);
            pointList.Add(d);
            if (edgeu1 != edgeo1)
            {
                pointList.Add(pos2);
            }
            pointList.Add(p);
            pointList.Add(u);
            if (pointList.Count > 2)
            {
                DrawPixelPolygon(pointList.ToArray(), i, drawManager);
            }
        }

        /// <summary>
        /// Draws the band part inside the borders of vertices 1 and 3, when only edge 1-3 is too
        /// short. The border line runs from c12 to c32.
        /// </summary>
        private void GenerateP1P3Polygon(ref Point pos1, ref Point pos2, ref Point pos3, DrawManager drawManager,
            double p12, double p32, double p31,
            List<Point> pointList, int i, double posu1, int edgeu1, double poso1, int edgeo1, double posu2, double poso2)
        {
            pointList.Clear();

            // c12 lies at the border distance from pos1 on edge 1-2, and c32 at the border
            // distance from pos3 on edge 2-3, so the line between them closes off the strip next
            // to edge 1-3; the crossing parameters mean the same as in GenerateP1P2Polygon. First
            // case: the lower crossing is on edge 2-3 or at or past p12, and the upper crossing is
            // on edge 1-2 or at or before p32, so both boundaries are cut by the border line.
            if ((edgeu1 == 2 || posu1 >= p12) && (edgeo1 == 1 || poso1 <= p32))
            {

                Point c12 = GetPosition(pos1, pos2, p12);
                Point c32 = GetPosition(pos2, pos3, p32);

                Point p1;
                if (edgeo1 == 1)
                {
                    p1 = GetPosition(pos1, pos2, poso1);
                }
                else
                {
                    p1 = GetPosition(pos2, pos3, poso1);
                }
                Point u1 = GetPosition(pos1, pos3, poso2);
                Point p0;
                if (edgeu1 == 1)
                {
                    p0 = GetPosition(pos1, pos2, posu1);
                }
                else
                {
                    p0 = GetPosition(pos2, pos3, posu1);
                }
                Point u0 = GetPosition(pos1, pos3, posu2);

                pointList.Add(u1);
                pointList.Add(u0);
                // Each cut point joins the border line with one band boundary, which runs from its
                // edge crossing to its long-edge crossing.
                pointList.Add(GetCutPoint(c32, c12, p0, u0));
                pointList.Add(GetCutPoint(c32, c12, p1, u1));

                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;
            }
            // Second case: the lower crossing lies past c12 or before c32, and the upper crossing
            // lies on edge 2-3 at or past p32, so only the lower boundary is cut and the border
            // runs on to c32.
            if (((edgeu1 == 1 && posu1 >= p12) || (edgeu1 == 2 && posu1 <= p32)) && (edgeo1 == 2 && poso1 >= p32))
            {
                Point c12 = GetPosition(pos1, pos2, p12);
                Point c32 = GetPosition(pos2, pos3, p32);

                Point p0;
                if (edgeu1 == 1)
                {
                    p0 = GetPosition(pos1, pos2, posu1);
                }
                else
                {
                    p0 = GetPosition(pos2, pos3, posu1);
                }
                Point u0 = GetPosition(pos1, pos3, posu2);
                Point p2 = GetPosition(pos2, pos3, poso1);
                Point u2 = GetPosition(pos1, pos3, poso2);


                pointList.Add(u0);
                pointList.Add(GetCutPoint(c32, c12, p0, u0));
                pointList.Add(c32);
                pointList.Add(p2);
                pointList.Add(u2);

                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;

            }
            // Third case: both crossings lie on edge 2-3 at or past p32, inside the strip, so the
            // band piece is drawn from its four crossings with no cut.
            if ((edgeu1 == 2) && (edgeo1 == 2) && (posu1 >= p32))
            {
                Point p0 = GetPosition(pos2, pos3, posu1);
                Point u0 = GetPosition(pos1, pos3, posu2);

                Point p2 = GetPosition(pos2, pos3, poso1);
                Point u2 = GetPosition(pos1, pos3, poso2);

                pointList.Add(p2);
                pointList.Add(p0);
                pointList.Add(u0);
                pointList.Add(u2);

                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;

            }
            // Fourth case: the lower crossing is at or before p12 and the upper one at or past
            // p32, so the band spans the whole strip and the polygon includes the border segment
            // from c12 to c32.
            if (((edgeu1 == 1 && posu1 <= p12) && edgeo1 == 2 && poso1 >= p32))
            {
                Point c12 = GetPosition(pos1, pos2, p12);
                Point c32 = GetPosition(pos2, pos3, p32);
                Point p1 = GetPosition(pos2, pos3, poso1);

                Point p0 = GetPosition(pos1, pos2, posu1);
                Point u0 = GetPosition(pos1, pos3, posu2);
                Point u1 = GetPosition(pos1, pos3, poso2);
                pointList.Add(p1);
                pointList.Add(u1);
                pointList.Add(u0);
                pointList.Add(p0);
                pointList.Add(c12);
                pointList.Add(c32);
                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;
            }
            // Fifth case: the upper crossing lies on edge 1-2 at or before p12, so the band piece
            // sits inside the strip next to pos1 and is drawn from its four crossings.
            if ((edgeo1 == 1 && poso1 <= p12))
            {
                Point u0 = GetPosition(pos1, pos3, posu2);
                Point u1 = GetPosition(pos1, pos3, poso2);
                Point p1 = GetPosition(pos1, pos2, poso1);
                Point p0 = GetPosition(pos1, pos2, posu1);
                pointList.Add(p0);
                pointList.Add(p1);
                pointList.Add(u1);
                pointList.Add(u0);

                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;
            }
            // Last case: the lower crossing is at or before p12 on edge 1-2, and the upper
            // crossing falls between the two border ends, so only the upper boundary is cut. If
            // the inner test fails, nothing is drawn for this band here.
            if (edgeu1 == 1 && posu1 <= p12)
            {
                if ((edgeo1 == 1 && poso1 >= p12) || (edgeo1 == 2 && poso1 <= p32))
                {
                    Point c12 = GetPosition(pos1, pos2, p12);
                    Point c32 = GetPosition(pos2, pos3, p32);

                    Point p0 = GetPosition(pos1, pos2, posu1);
                    Point u0 = GetPosition(pos1, pos3, posu2);
                    Point u1 = GetPosition(pos1, pos3, poso2);

                    Point p1;
                    if (edgeo1 == 1)
                    {
                        p1 = GetPosition(pos1, pos2, poso1);
                    }
                    else
                    {
                        p1 = GetPosition(pos2, pos3, poso1);
                    }

                    pointList.Add(u0);
                    pointList.Add(p0);
                    pointList.Add(c12);
                    pointList.Add(GetCutPoint(c12, c32, p1, u1));
                    pointList.Add(u1);
                    if (pointList.Count > 2)
                    {
                        DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                    }
                }
            }
        }
        /// <summary>
        /// Draws the band part inside the borders of vertices 2 and 3, when only edge 1-2 is too
        /// short. The border line runs from c21 to c31.
        /// </summary>
        private void GenerateP2P3Polygon(ref Point pos1, ref Point pos2, ref Point pos3, DrawManager drawManager,
            double p21, double p31,
            List<Point> pointList, int i, double posu1, int edgeu1, double poso1, int edgeo1, double posu2, double poso2)
        {
            pointList.Clear();

            // c21 lies at the border distance from pos2 on edge 1-2, and c31 at the border
            // distance from pos3 on edge 1-3, so the line between them closes off the strip next
            // to edge 2-3. First case: the lower crossing is at or before p21 on edge 1-2, the
            // upper crossing is on edge 2-3 or at or past p21, and the upper long-edge crossing is
            // at or before p31. Only the upper boundary is cut, and p0 holds the upper crossing
            // here.
            if ((edgeo1 == 2 || poso1 >= p21) && (edgeu1 == 1 && posu1 <= p21 && poso2 <= p31))
            {

                Point p0;
                if (edgeo1 == 1)
                {
                    p0 = GetPosition(pos1, pos2, poso1);
                }
                else
                {
                    p0 = GetPosition(pos2, pos3, poso1);
                }
                Point up0 = GetPosition(pos1, pos3, poso2);
                Point c21 = GetPosition(pos1, pos2, p21);
                Point c31 = GetPosition(pos1, pos3, p31);

                pointList.Add(c21);
                if (edgeo1 == 2)
                {
                    pointList.Add(pos2);
                }
                pointList.Add(p0);
                pointList.Add(GetCutPoint(c21, c31, p0, up0));

                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;

            }

            // Second case: both crossings are on edge 2-3 or at or past p21, and the upper
            // long-edge crossing is at or before p31, so both boundaries are cut by the border
            // line.
            if ((edgeo1 == 2 || poso1 >= p21) && (edgeu1 == 2 || posu1 >= p21))
            {
                if (poso2 <= p31)
                {

                    Point p0;
                    if (edgeu1 == 1)
                    {
                        p0 = GetPosition(pos1, pos2, posu1);
                    }
                    else
                    {
                        p0 = GetPosition(pos2, pos3, posu1);
                    }
                    Point p1;
                    if (edgeo1 == 1)
                    {
                        p1 = GetPosition(pos1, pos2, poso1);
                    }
                    else
                    {
                        p1 = GetPosition(pos2, pos3, poso1);
                    }
                    Point up1 = GetPosition(pos1, pos3, poso2);
                    Point up0 = GetPosition(pos1, pos3, posu2);
                    Point c31 = GetPosition(pos1, pos3, p31);
                    Point c21 = GetPosition(pos1, pos2, p21);


                    pointList.Add(p0);
                    if (edgeu1 != edgeo1)
                    {
                        pointList.Add(pos2);
                    }
                    pointList.Add(p1);
                    pointList.Add(GetCutPoint(c21, c31, p1, up1));
                    pointList.Add(GetCutPoint(c21, c31, p0, up0));


                    if (pointList.Count > 2)
                    {
                        DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                    }
                    return;
                }
            }

            // Third case: both crossings are at or before p21 on edge 1-2 and the long-edge
            // crossings straddle p31. This leaves the triangle at c31 between the border line and
            // the upper boundary.
            if ((edgeu1 == 1 && posu1 <= p21) && (edgeo1 == 1 && poso1 <= p21) && (posu2 <= p31 && poso2 >= p31))
            {
                Point c21 = GetPosition(pos1, pos2, p21);
                Point c31 = GetPosition(pos1, pos3, p31);
                Point down = GetPosition(pos1, pos2, poso1);
                Point up = GetPosition(pos1, pos3, poso2);

                pointList.Add(up);
                pointList.Add(c31);
                pointList.Add(GetCutPoint(c21, c31, down, up));

                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;

            }

            // Fourth case: both crossings are at or before p21 and both long-edge crossings at or
            // past p31, so both boundaries are cut and the piece along the long edge is drawn. The
            // names c22 and c32 here and below hold band crossings, not border points.
            if ((edgeu1 == 1 && edgeo1 == 1 && posu1 <= p21 && poso1 <= p21 && posu2 >= p31 && poso2 >= p31))
            {
                Point c21 = GetPosition(pos1, pos2, p21);
                Point c31 = GetPosition(pos1, pos3, p31);

                Point c32 = GetPosition(pos1, pos2, poso1);
                Point up = GetPosition(pos1, pos3, poso2);

                Point c22 = GetPosition(pos1, pos2, posu1);
                Point up0 = GetPosition(pos1, pos3, posu2);

                pointList.Add(up);
                pointList.Add(up0);
                pointList.Add(GetCutPoint(c21, c31, c22, up0));
                pointList.Add(GetCutPoint(c21, c31, c32, up));


                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;
            }

            // Fifth case: the lower crossing is before the border, the upper one inside the strip,
            // and the long-edge crossings straddle p31, so the border segment from c21 to c31
            // closes the polygon with no cut.
            if ((edgeu1 == 1 && posu1 <= p21))
            {
                if ((edgeo1 == 2 || poso1 >= p21))
                {
                    if ((posu2 <= p31 && poso2 >= p31))
                    {

                        Point c21 = GetPosition(pos1, pos2, p21);
                        Point c31 = GetPosition(pos1, pos3, p31);

                        Point u2;
                        if (edgeo1 == 1)
                        {
                            u2 = GetPosition(pos1, pos2, poso1);
                        }
                        else
                        {
                            u2 = GetPosition(pos2, pos3, poso1);
                        }
                        Point up = GetPosition(pos1, pos3, poso2);


                        pointList.Add(c21);
                        if (edgeo1 == 2)
                        {
                            pointList.Add(pos2);
                        }
                        pointList.Add(u2);
                        pointList.Add(up);
                        pointList.Add(c31);

                        if (pointList.Count > 2)
                        {
                            DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                        }
                        return;
                    }
                }
            }

            // Sixth case: both crossings are inside the strip and the long-edge crossings straddle
            // p31, so only the lower boundary is cut and the polygon returns through c31.
            if ((edgeu1 == 2 || posu1 >= p21))
            {
                if ((edgeo1 == 2 || poso1 >= p21))
                {
                    if ((posu2 <= p31 && poso2 >= p31))
                    {
                        Point c22;
                        if (edgeu1 == 1)
                        {
                            c22 = GetPosition(pos1, pos2, posu1);
                        }
                        else
                        {
                            c22 = GetPosition(pos2, pos3, posu1);
                        }
                        Point up0 = GetPosition(pos1, pos3, posu2);

                        Point c32;
                        if (edgeo1 == 1)
                        {
                            c32 = GetPosition(pos1, pos2, poso1);
                        }
                        else
                        {
                            c32 = GetPosition(pos2, pos3, poso1);
                        }
                        Point up = GetPosition(pos1, pos3, poso2);
                        Point c21 = GetPosition(pos1, pos2, p21);
                        Point c31 = GetPosition(pos1, pos3, p31);
                        pointList.Add(c22);
                        if (edgeu1 != edgeo1)
                        {
                            pointList.Add(pos2);
                        }
                        pointList.Add(c32);
                        pointList.Add(up);
                        pointList.Add(c31);
                        pointList.Add(GetCutPoint(c21, c31, c22, up0));

                        if (pointList.Count > 2)
                        {
                            DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                        }
                        return;
                    }
                }
            }

            // Seventh case: the lower crossing is before the border, the upper one inside, and the
            // lower long-edge crossing at or past p31, so the lower boundary is cut and the border
            // part starts at c21.
            if ((edgeu1 == 1 && posu1 <= p21))
            {
                if ((edgeo1 == 2 || poso1 >= p21))
                {
                    if ((posu2 >= p31))
                    {
                        Point c21 = GetPosition(pos1, pos2, p21);
                        Point c31 = GetPosition(pos1, pos3, p31);

                        Point c22 = GetPosition(pos1, pos2, posu1);
                        Point up0 = GetPosition(pos1, pos3, posu2);

                        Point c32;
                        if (edgeo1 == 1)
                        {
                            c32 = GetPosition(pos1, pos2, poso1);
                        }
                        else
                        {
                            c32 = GetPosition(pos2, pos3, poso1);
                        }

                        Point up = GetPosition(pos1, pos3, poso2);


                        pointList.Add(c21);
                        if (edgeo1 == 2)
                        {
                            pointList.Add(pos2);
                        }

                        pointList.Add(c32);
                        pointList.Add(up);
                        pointList.Add(up0);
                        pointList.Add(GetCutPoint(c21, c31, c22, up0));
                        if (pointList.Count > 2)
                        {
                            DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                        }
                        return;
                    }
                }
            }
            // Last case: both crossings and the lower long-edge crossing lie inside the strip, so
            // the band piece is drawn from its own crossings. If none of the tests match, nothing
            // is drawn for this band here.
            if ((edgeu1 == 2 || posu1 >= p21))
            {
                if ((edgeo1 == 2 || poso1 >= p21))
                {
                    if ((posu2 >= p31))
                    {
                        Point c32;
                        if (edgeo1 == 1)
                        {
                            c32 = GetPosition(pos1, pos2, poso1);
                        }
                        else
                        {
                            c32 = GetPosition(pos2, pos3, poso1);
                        }

                        Point c22;
                        if (edgeu1 == 1)
                        {
                            c22 = GetPosition(pos1, pos2, posu1);
                        }
                        else
                        {
                            c22 = GetPosition(pos2, pos3, posu1);
                        }

                        Point up0 = GetPosition(pos1, pos3, posu2);
                        Point up = GetPosition(pos1, pos3, poso2);

                        pointList.Add(c22);
                        if (edgeu1 != edgeo1)
                        {
                            pointList.Add(pos2);
                        }
                        pointList.Add(c32);
                        pointList.Add(up);
                        pointList.Add(up0);
                        if (pointList.Count > 2)
                        {
                            DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Draws the band part in the border corner of vertex 3. The border line runs from p32 on
        /// edge 2-3 to p31 on edge 1-3.
        /// </summary>
        private void GenerateP3Polygon(ref Point pos1, ref Point pos2, ref Point pos3, DrawManager drawManager,
            double p32, double p31, int i, double posu1, int edgeu1, double poso1, int edgeo1,
            double posu2, double poso2, List<Point> pointList)
        {

            pointList.Clear();
            // c23, taken at p32, and c13, taken at p31, lie at the border distance from pos3 on
            // edges 2-3 and 1-3, so the line between them cuts off the corner at pos3. Inside the
            // corner means at or past p32 on edge 2-3, or at or past p31 on the long edge. First
            // case: both crossings are outside the corner and the long-edge crossings straddle
            // p31, so only the upper boundary is cut and a triangle at c13 is drawn.
            if ((edgeu1 == 1 || posu1 <= p32) && (edgeo1 == 1 || poso1 <= p32))
            {
                if (posu2 <= p31 && poso2 >= p31)
                {
                    Point c23 = GetPosition(pos2, pos3, p32);
                    Point c13 = GetPosition(pos1, pos3, p31);

                    Point c2;
                    if (edgeo1 == 1)
                    {
                        c2 = GetPosition(pos1, pos2, poso1);
                    }
                    else
                    {
                        c2 = GetPosition(pos2, pos3, poso1);
                    }
                    Point up = GetPosition(pos1, pos3, poso2);
                    
                    pointList.Add(up);
                    pointList.Add(c13);
                    pointList.Add(GetCutPoint(c23, c13, c2, up));

                    if (pointList.Count > 2)
                    {
                        DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                    }
                    return;
                }
            }
            // Second case: both crossings are outside the corner and both long-edge crossings are
            // inside it, so both boundaries are cut and the piece along the long edge is drawn.
            if ((edgeu1 == 1 || posu1 <= p32) && (edgeo1 == 1 || poso1 <= p32))
            {
                if (posu2 >= p31 && poso2 >= p31)
                {
                    Point c23 = GetPosition(pos2, pos3, p32);
                    Point c13 = GetPosition(pos1, pos3, p31);

                    Point c2;
                    if (edgeo1 == 1)
                    {
                        c2 = GetPosition(pos1, pos2, poso1);
                    }
                    else
                    {
                        c2 = GetPosition(pos2, pos3, poso1);
                    }
                    Point up = GetPosition(pos1, pos3, poso2);
                    Point c22;
                    if (edgeu1 == 1)
                    {
                        c22 = GetPosition(pos1, pos2, posu1);
                    }
                    else
                    {
                        c22 = GetPosition(pos2, pos3, posu1);
                    }
                    Point up0 = GetPosition(pos1, pos3, posu2);

                    
                    pointList.Add(up);
                    pointList.Add(up0);
                    pointList.Add(GetCutPoint(c23, c13, c22, up0));
                    pointList.Add(GetCutPoint(c23, c13, c2, up));
                    
                    if (pointList.Count > 2)
                    {
                        DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                    }
                    return;
                }
            }
            // Third case: the lower crossing is outside, the upper one is inside on edge 2-3, and
            // the upper long-edge crossing is at or before p31. The triangle from c23 to the cut
            // of the upper boundary is drawn.
            if ((edgeu1 == 1 || posu1 <= p32) && (edgeo1 == 2 && poso1 >= p32))
            {
                if (poso2 <= p31)
                {
                    Point c23 = GetPosition(pos2, pos3, p32);
                    Point c13 = GetPosition(pos1, pos3, p31);
                    Point c3 = GetPosition(pos2, pos3, poso1);
                    Point u3 = GetPosition(pos1, pos3, poso2);

                    pointList.Add(c23);
                    pointList.Add(c3);

                    pointList.Add(GetCutPoint(c23, c13, c3, u3));
                    if (pointList.Count > 2)
                    {
                        DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                    }
                    return;
                }
            }
            // Fourth case: both crossings are inside on edge 2-3 and the upper long-edge crossing
            // is at or before p31, so both boundaries are cut and the piece along edge 2-3 is
            // drawn.
            if ((edgeu1 == 2 && posu1 >= p32 && edgeo1 == 2 && poso1 >= p32 && poso2 <= p31))
            {
                Point c23 = GetPosition(pos2, pos3, p32);
                Point c13 = GetPosition(pos1, pos3, p31);
                Point c3 = GetPosition(pos2, pos3, poso1);
                Point u3 = GetPosition(pos1, pos3, poso2);
                Point c2 = GetPosition(pos2, pos3, posu1);
                Point up = GetPosition(pos1, pos3, posu2);

                pointList.Add(c2);
                pointList.Add(c3);
                pointList.Add(GetCutPoint(c23, c13, c3, u3));
                pointList.Add(GetCutPoint(c23, c13, c2, up));

                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;
            }
            // Fifth case: the lower crossing is outside, the upper one inside, and the long-edge
            // crossings straddle p31. The band covers the corner up to its upper boundary, so the
            // border segment closes the polygon with no cut; up2 and c32 are the border points at
            // p31 and p32.
            if ((edgeu1 == 1 || posu1 <= p32) && edgeo1 == 2 && poso1 >= p32 && posu2 <= p31 && poso2 >= p31)
            {
                Point d = GetPosition(pos2, pos3, poso1);
                Point up = GetPosition(pos1, pos3, poso2);
                Point up2 = GetPosition(pos1, pos3, p31);
                Point c32 = GetPosition(pos2, pos3, p32);

                pointList.Add(d);
                pointList.Add(up);
                pointList.Add(up2);
                pointList.Add(c32);

                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;

            }
            // Sixth case: both crossings are inside on edge 2-3 and the long-edge crossings
            // straddle p31, so only the lower boundary is cut.
            if ((edgeu1 == 2 && posu1 >= p32))
            {
                if (edgeo1 == 2 && poso1 >= p32)
                {
                    if (posu2 <= p31 && poso2 >= p31)
                    {

                        Point c23 = GetPosition(pos2, pos3, p32);
                        Point c13 = GetPosition(pos1, pos3, p31);

                        Point up1 = GetPosition(pos2, pos3, posu1);
                        Point up0 = GetPosition(pos1, pos3, posu2);

                        pointList.Add(up1);
                        pointList.Add(GetPosition(pos2, pos3, poso1));
                        pointList.Add(GetPosition(pos1, pos3, poso2));
                        pointList.Add(c13);
                        pointList.Add(GetCutPoint(c23, c13, up1, up0));


                        if (pointList.Count > 2)
                        {
                            DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                        }
                        return;
                    }
                }
            }

            // Seventh case: the lower crossing is outside, the upper one inside on edge 2-3, and
            // both long-edge crossings inside, so the lower boundary is cut and the polygon starts
            // at c23.
            if ((edgeu1 == 1 || posu1 <= p32))
            {
                if (edgeo1 == 2 && poso1 >= p32)
                {
                    if ((posu2 >= p31 && poso2 >= p31))
                    {
                        Point c23 = GetPosition(pos2, pos3, p32);
                        Point c13 = GetPosition(pos1, pos3, p31);

                        Point c22;
                        if (edgeu1 == 1)
                        {
                            c22 = GetPosition(pos1, pos2, posu1);
                        }
                        else
                        {
                            c22 = GetPosition(pos2, pos3, posu1);
                        }
                        Point up0 = GetPosition(pos1, pos3, posu2);
                        Point c3 = GetPosition(pos2, pos3, poso1);
                        pointList.Add(c23);
                        pointList.Add(c3);
                        pointList.Add(GetPosition(pos1, pos3, poso2));
                        pointList.Add(up0);
                        pointList.Add(GetCutPoint(c23, c13, c22, up0));
                        if (pointList.Count > 2)
                        {
                            DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                        }
                        return;
                    } 
                }
            }
            // Last case: all four crossings lie inside the corner, so the band piece is drawn from
            // them with no cut. For any other combination nothing is drawn here.
            if ((edgeu1 == 2 && edgeo1 == 2 && posu1 >= p32 && poso1 >= p32 && posu2 >= p31 && poso2 >= p31))
            {
                pointList.Add(GetPosition(pos2, pos3, posu1));
                pointList.Add(GetPosition(pos2, pos3, poso1));
                pointList.Add(GetPosition(pos1, pos3, poso2));
                pointList.Add(GetPosition(pos1, pos3, posu2));

                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;
            }
        }

        /// <summary>
        /// Draws the band part in the border corner of vertex 2. The border line runs from p21 on
        /// edge 1-2 to p23 on edge 2-3.
        /// </summary>
        private void GenerateP2Polygon(ref Point pos1, ref Point pos2, ref Point pos3, DrawManager drawManager,
            double p21, double p23,int i, double posu1, int edgeu1, double poso1, int edgeo1,
            double posu2, double poso2, List<Point> pointList)
        {
            pointList.Clear();
            // c21 and c23 lie at the border distance from pos2 on edges 1-2 and 2-3, so the line
            // between them cuts off the corner at pos2. Inside the corner means at or past p21 on
            // edge 1-2, or at or before p23 on edge 2-3. First case: the lower crossing is before
            // the corner and the upper one past it, so the band covers the whole corner and the
            // triangle c21, pos2, c23 is drawn.
            if (edgeu1 == 1 && posu1 <= p21 && edgeo1 == 2 && poso1 >= p23)
            {
                Point c21 = GetPosition(pos1, pos2, p21);
                Point c23 = GetPosition(pos2, pos3, p23);

                pointList.Add(c21);
                pointList.Add(pos2);
                pointList.Add(c23);

                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;
            }
            // Second case: both crossings are inside the corner, so both boundaries are cut by the
            // border line. pos2 is added when the lower crossing is on edge 1-2 and the upper one
            // on edge 2-3.
            if ((edgeu1 == 1 && posu1 >= p21) || (edgeu1 == 2 && posu1 <= p23))
            {
                if ((edgeo1 == 1 && poso1 >= p21) || (edgeo1 == 2 && poso1 <= p23))
                {
                    Point c21 = GetPosition(pos1, pos2, p21);
                    Point c23 = GetPosition(pos2, pos3, p23);
                    Point p0;
                    if (edgeo1 == 1)
                    {
                        p0 = GetPosition(pos1, pos2, poso1);
                    }
                    else
                    {
                        p0 = GetPosition(pos2, pos3, poso1);
                    }
                    Point up = GetPosition(pos1, pos3, poso2);

                    Point p1;
                    if (edgeu1 == 1)
                    {
                        p1 = GetPosition(pos1, pos2, posu1);
                    }
                    else
                    {
                        p1 = GetPosition(pos2, pos3, posu1);
                    }
                    Point up0 = GetPosition(pos1, pos3, posu2);



                    pointList.Add(p1);
                    if (edgeu1 == 1 && edgeo1 == 2)
                    {
                        pointList.Add(pos2);
                    }
                    pointList.Add(p0);
                    pointList.Add(GetCutPoint(c21, c23, p0, up));
                    pointList.Add(GetCutPoint(c21, c23, p1, up0));

                    if (pointList.Count > 2)
                    {
                        DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                    }
                    return;
                }
            }
            // Third case: the lower crossing is before the corner and the upper one inside, so the
            // polygon runs from c21 around the corner and closes with the cut of the upper
            // boundary.
            if ((edgeu1 == 1 && posu1 <= p21))
            {
                if ((edgeo1 == 1 && poso1 >= p21) || (edgeo1 == 2 && poso1 <= p23))
                {

                    Point c21 = GetPosition(pos1, pos2, p21);
                    Point c23 = GetPosition(pos2, pos3, p23);

                    Point p1;
                    if (edgeo1 == 1)
                    {
                        p1 = GetPosition(pos1, pos2, poso1);
                    }
                    else
                    {
                        p1 = GetPosition(pos2, pos3, poso1);
                    }
                    Point up0 = GetPosition(pos1, pos3, poso2);

                    pointList.Add(c21);
                    if (edgeo1 == 2)
                    {
                        pointList.Add(pos2);
                    }
                    pointList.Add(p1);
                    pointList.Add(GetCutPoint(c21, c23, p1, up0));

                    if (pointList.Count > 2)
                    {
                        DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                    }
                    return;
                }
            }
            // Last case: the upper crossing is past the corner and the lower one inside, so the
            // polygon runs to c23 and closes with the cut of the lower boundary. Other
            // combinations draw nothing.
            if ((edgeo1 == 2 && poso1 >= p23))
            {
                if ((edgeu1 == 1 && posu1 >= p21) || (edgeu1 == 2 && posu1 <= p23))
                {
                    Point c21 = GetPosition(pos1, pos2, p21);
                    Point c23 = GetPosition(pos2, pos3, p23);

                    Point u1;
                    if (edgeu1 == 1)
                    {
                        u1 = GetPosition(pos1, pos2, posu1);
                    }
                    else
                    {
                        u1 = GetPosition(pos2, pos3, posu1);
                    }

                    Point up0 = GetPosition(pos1, pos3, posu2);

                    pointList.Add(u1);
                    if (edgeu1 == 1)
                    {
                        pointList.Add(pos2);
                    }
                    pointList.Add(c23);
                    pointList.Add(GetCutPoint(c21, c23, u1, up0));

                    if (pointList.Count > 2)
                    {
                        DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                    }
                    return;
                }
            }
        }
        /// <summary>
        /// Draws the band part in the border corner of vertex 1. The border line runs from p12 to
        /// p13.
        /// </summary>
        private void GenerateP1Polygon(ref Point pos1, ref Point pos2, ref Point pos3, DrawManager drawManager,
            double p12,double p13, int i, double posu1, int edgeu1, double poso1, int edgeo1,
            double posu2, double poso2, List<Point> pointList)
        {

            pointList.Clear();
            // c12 and c13 lie at the border distance from pos1 on edges 1-2 and 1-3, so the line
            // between them cuts off the corner at pos1. Inside the corner means at or before p12
            // on edge 1-2, or at or before p13 on the long edge. First case: all four crossings
            // are inside, so the band piece is drawn from them with no cut.
            if (edgeu1 == 1 && edgeo1 == 1 && posu1 <= p12 && poso1 <= p12 && posu2 <= p13 && poso2 <= p13)
            {
                pointList.Add(GetPosition(pos1, pos2, posu1));
                pointList.Add(GetPosition(pos1, pos2, poso1));
                pointList.Add(GetPosition(pos1, pos3, poso2));
                pointList.Add(GetPosition(pos1, pos3, posu2));
                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;
            }

            // Second case: the lower crossing is inside, the upper one outside, and both long-edge
            // crossings inside, so the upper boundary is cut and the polygon passes c12.
            if ((edgeu1 == 1 && posu1 <= p12) && (edgeo1 == 2 || poso1 >= p12))
            {
                if ((posu2 <= p13) && (poso2 <= p13))
                {
                    Point c12 = GetPosition(pos1, pos2, p12);
                    Point c13 = GetPosition(pos1, pos3, p13);
                    Point u2 = GetPosition(pos1, pos3, poso2);
                    Point p1;
                    if (edgeo1 == 1)
                    {
                        p1 = GetPosition(pos1, pos2, poso1);
                    }
                    else
                    {
                        p1 = GetPosition(pos2, pos3, poso1);
                    }

                    pointList.Add(GetPosition(pos1, pos2, posu1));
                    pointList.Add(c12);
                    pointList.Add(GetCutPoint(c12, c13, p1, u2));
                    pointList.Add(u2);
                    pointList.Add(GetPosition(pos1, pos3, posu2));

                    if (pointList.Count > 2)
                    {
                        DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                    }
                    return;
                }
            }
            // Third case: both edge crossings are inside on edge 1-2, and on the long edge the
            // lower crossing is inside and the upper one outside, so the upper boundary is cut and
            // the polygon passes c13.
            if (edgeu1 == 1 && edgeo1 == 1 && posu1 <= p12 && poso1 <= p12 && posu2 <= p13 && poso2 >= p13)
            {
                Point c12 = GetPosition(pos1, pos2, p12);
                Point c13 = GetPosition(pos1, pos3, p13);

                Point u2 = GetPosition(pos1, pos3, poso2);
                Point p1 = GetPosition(pos1, pos2, poso1);

                pointList.Add(GetPosition(pos1, pos2, posu1));
                pointList.Add(p1);
                pointList.Add(GetCutPoint(c12, c13, p1, u2));
                pointList.Add(c13);
                pointList.Add(GetPosition(pos1, pos3, posu2));

                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;
            }

            // Fourth case: both lower crossings are inside and both upper crossings outside, so
            // the band covers the far part of the corner and the border segment from c12 to c13
            // closes the polygon.
            if (edgeu1 == 1 && posu1 <= p12 && (edgeo1 == 2 || poso1 >= p12) &&
                posu2 <= p13 && poso2 >= p13)
            {
                pointList.Add(GetPosition(pos1, pos2, posu1));
                pointList.Add(GetPosition(pos1, pos2, p12));
                pointList.Add(GetPosition(pos1, pos3, p13));
                pointList.Add(GetPosition(pos1, pos3, posu2));

                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;
            }

            // Fifth case: the lower crossing is outside and both long-edge crossings are inside,
            // so both boundaries are cut, giving the piece along the long edge.
            if (edgeu1 == 2 || posu1 >= p12)
            {
                if (posu2 <= p13 && poso2 <= p13)
                {
                    Point c12 = GetPosition(pos1, pos2, p12);
                    Point c13 = GetPosition(pos1, pos3, p13);
                    Point u1;
                    if (edgeu1 == 1)
                    {
                        u1 = GetPosition(pos1, pos2, posu1);
                    }
                    else
                    {
                        u1 = GetPosition(pos2, pos3, posu1);
                    }
                    Point p0 = GetPosition(pos1, pos3, posu2);
                    Point p1;
                    if (edgeo1 == 1)
                    {
                        p1 = GetPosition(pos1, pos2, poso1);
                    }
                    else
                    {
                        p1 = GetPosition(pos2, pos3, poso1);
                    }
                    Point q1 = GetPosition(pos1, pos3, poso2);

                    pointList.Add(GetCutPoint(c12, c13, u1, p0));
                    pointList.Add(GetCutPoint(c12, c13, p1, q1));
                    pointList.Add(q1);
                    pointList.Add(p0);
                    if (pointList.Count > 2)
                    {
                        DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                    }
                    return;
                }
            }

            // Sixth case: both edge crossings are inside and both long-edge crossings outside, so
            // both boundaries are cut, giving the piece along edge 1-2.
            if (edgeu1 == 1 && edgeo1 == 1 && posu1 <= p12 && poso1 <= p12 && posu2 >= p13)
            {
                Point c12 = GetPosition(pos1, pos2, p12);
                Point c13 = GetPosition(pos1, pos3, p13);

                Point u0 = GetPosition(pos1, pos2, poso1);
                Point u2 = GetPosition(pos1, pos3, poso2);
                Point u1 = GetPosition(pos1, pos2, posu1);
                Point up0 = GetPosition(pos1, pos3, posu2);

                pointList.Add(GetCutPoint(c12, c13, u0, u2));
                pointList.Add(GetCutPoint(c12, c13, u1, up0));
                pointList.Add(u1);
                pointList.Add(u0);

                if (pointList.Count > 2)
                {
                    DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                }
                return;
            }
            // Seventh case: the lower crossing is outside and the long-edge crossings straddle
            // p13, which leaves the triangle at c13 between the border line and the lower
            // boundary.
            if (edgeu1 == 2 || posu1 >= p12)
            {
                if (posu2 <= p13 && poso2 >= p13)
                {
                    Point c13 = GetPosition(pos1, pos3, p13);
                    Point c12 = GetPosition(pos1, pos2, p12);

                    Point u1;
                    if (edgeu1 == 1)
                    {
                        u1 = GetPosition(pos1, pos2, posu1);
                    }
                    else
                    {
                        u1 = GetPosition(pos2, pos3, posu1);
                    }

                    Point up0 = GetPosition(pos1, pos3, posu2);

                    pointList.Add(GetCutPoint(c13, c12, u1, up0));
                    pointList.Add(c13);
                    pointList.Add(up0);
                    if (pointList.Count > 2)
                    {
                        DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                    }
                    return;
                }
            }
            // Last case: the lower crossing is inside, the upper one outside, and the lower
            // long-edge crossing outside, which leaves the triangle at c12 beyond the lower
            // boundary. Other combinations draw nothing.
            if (edgeu1 == 1 && posu1 <= p12)
            {
                if (edgeo1 == 2 || poso1 >= p12)
                {
                    if (posu2 >= p13)
                    {
                        Point c13 = GetPosition(pos1, pos3, p13);
                        Point c12 = GetPosition(pos1, pos2, p12);

                        Point u2 = GetPosition(pos1, pos2, posu1);
                        Point up0 = GetPosition(pos1, pos3, posu2);



                        pointList.Add(c12);
                        pointList.Add(GetCutPoint(c12, c13, u2, up0));
                        pointList.Add(u2);


                        if (pointList.Count > 2)
                        {
                            DrawPixelPolygon(pointList.ToArray(), i, drawManager);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Maps a value to a fraction along an edge with a cube-root S-curve, so boundaries move
        /// towards the edge ends. Example with val1=0 and val2=10: val=2 gives 0.368, val=5 gives
        /// 0.5, and val=8 gives 0.632.
        /// </summary>
        private double Logistic(double val1, double val2, decimal val)
        {
            // The first branch covers the half of the edge nearer val1. The ratio there is
            // non-negative, so the cube root stays defined for Math.Pow.
            if ((val1 <= val2 && (double)val <= val1 + (val2 - val1) / 2.0) ||
                (val2 <= val1 && (double)val <= val2 + (val1 - val2) / 2.0))
            {
                // Logistic gives 0 at val1 and 1 at val2, and both branches meet at the midpoint,
                // where the ratio is 1/8 and its cube root is 0.5.
                return Math.Pow((val1 - (double)val) / (4 * (val1 - val2)), 1.0 / 3.0);
            }
            else
            {
                return 1 - Math.Pow((val2 - (double)val) / (4 * (val2 - val1)), 1.0 / 3.0);
            }
        }
        /// <summary>
        /// Linear interpolation rounded to whole pixels. t=0 gives p1 and t=1 gives p2.
        /// </summary>
        private Point GetPosition(Point p1, Point p2, double t)
        {
            // Example: (0,0) to (10,5) at t 0.25 gives (2.5, 1.25), which becomes (2, 1) because
            // Math.Round rounds halves to even by default.
            return new Point((int)Math.Round(p1.X + t * (p2.X - p1.X)), (int)Math.Round(p1.Y + t * (p2.Y - p1.Y)));
        }

        /// <summary>
        /// Returns the intersection of the infinite lines a-b and c-d, not of the segments.
        /// Parallel lines give a zero denominator.
        /// </summary>
        private Point GetCutPoint(Point a, Point b, Point c, Point d)
        {
            double x1 = a.X;
            double y1 = a.Y;

            double x2 = b.X;
            double y2 = b.Y;

            double x3 = c.X;
            double y3 = c.Y;

            double x4 = d.X;
            double y4 = d.Y;

            // Example: the lines (0,0)-(10,10) and (0,10)-(10,0) give a denominator of (-10)(10) -
            // (-10)(-10) = -200 and meet at (5,5).
            double x = ((x1 * y2 - y1 * x2) * (x3 - x4) - (x1 - x2) * (x3 * y4 - y3 * x4)) /
                       ((x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4));

            double y = ((x1 * y2 - y1 * x2) * (y3 - y4) - (y1 - y2) * (x3 * y4 - y3 * x4)) /
                       ((x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4));

            return new Point((int)Math.Round(x), (int)Math.Round(y));
        }
        public void DrawSelection(BoundingBox geoBox, DrawManager drawManager,
        DrawManagerBuffer dmBuffer, int safeGeoDistance,
        bool toggle)
        {
            // Uses the layer's current user view, cast to UserLayerView, for the overload below.
            DrawSelection((UserLayerView)_layer.CurrentUserView, geoBox, drawManager, dmBuffer, safeGeoDistance, toggle);
        }
        /// <summary>
        /// Marks selected objects with the individual renderer's symbol. This relies on
        /// _objectRenderer having been resolved.
        /// </summary>
        public void DrawSelection(UserLayerView ulv, BoundingBox geoBox, DrawManager drawManager,
         DrawManagerBuffer dmBuffer, int safeGeoDistance,
         bool toggle)
        {
            // Only ACTUAL layers get selection marks.
            if (_layer.Type != LayerType.ACTUAL) return;
            // The clip box is widened by the draw offset, so markers near the view edge are still
            // checked.
            RectF layoutBox = drawManager.Transformation.ApplyForward(drawManager.Projection.Project(geoBox), true);
            RECTANGLE offset = GetMaxDrawOffset(drawManager.SkinItem,
                drawManager.Transformation, drawManager.Projection, drawManager.ReferencePoint);

            layoutBox.Left += offset.Left;
            layoutBox.Right += offset.Right;
            layoutBox.Top += offset.Top;
            layoutBox.Bottom += offset.Bottom;

            // Walks every physical object instead of the indices in geoBox, and the widened layout
            // box does the spatial filtering.
            for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
            {
                if (_layer.IsDeletedOrGrouped_Impl(i)) continue;
                bool drawIt = false;
                // With toggle set, objects whose selection changed are marked; otherwise every
                // selected object is marked.
                if (toggle)
                {
                    if (ulv.SelectionChanged_Unsorted(i)) drawIt = true;
                }
                else
                {
                    if (ulv.IsSelected_Unsorted(i)) drawIt = true;
                }
                if (!drawIt) continue;
                Point centroid = _layer.GetGeoObjectCentroid_Unsorted_Impl(i);
                PointF posc =
                        drawManager.Transformation.ApplyForward(
                                                drawManager.Projection.Project(centroid));
                
                if (!layoutBox.ContainsL(posc)) continue;
                // Each object's symbol comes from the individual renderer under key SYMBOL_I for
                // index i, and symbol slot 0 is set up again for every marked object.
                SymbolDescription markerSymbol = (SymbolDescription)_objectRenderer.GetParameter("SYMBOL_I",i);
                drawManager.InitSymbols(1);
                drawManager.SetupSymbol(0, markerSymbol, Owner.Project); 
                drawManager.MarkSymbol(centroid, 0);
            }
        }

        public void DrawIndices(BoundingBox geoBox, DrawManager drawManager,
        DrawManagerBuffer dmBuffer, int safeGeoDistance,
             List<int> mapping, bool visible)
        {
            // Nothing is drawn unless object symbols are on and the layer is ACTUAL.
            if (!_data.DrawObjects) return;
            if (_layer.Type != LayerType.ACTUAL) return;
            RectF layoutBox = drawManager.Transformation.ApplyForward(
                                drawManager.Projection.Project(geoBox), true);
            RECTANGLE offset = GetMaxDrawOffset(drawManager.SkinItem,
                drawManager.Transformation, drawManager.Projection, drawManager.ReferencePoint);

            layoutBox.Left += offset.Left;
            layoutBox.Right += offset.Right;
            layoutBox.Top += offset.Top;
            layoutBox.Bottom += offset.Bottom;

            for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
            {
                if (_layer.IsDeletedOrGrouped_Impl(i)) continue;
                // Keeps only objects whose visibility equals the requested one. XOR skips the
                // mismatches.
                if (visible ^ _mapLayer.IsObjectVisible_Impl(i)) continue;
                Point centroid = _layer.GetGeoObjectCentroid_Unsorted_Impl(i);
                PointF posc =
                        drawManager.Transformation.ApplyForward(
                                                drawManager.Projection.Project(centroid));

                if (!layoutBox.ContainsL(posc)) continue;
                SymbolDescription markerSymbol = 
                    (SymbolDescription)_objectRenderer.GetParameter("SYMBOL_I", i);
                drawManager.InitSymbols(1);
                drawManager.SetupSymbol(0, markerSymbol, Owner.Project);

                int index;
                // The mapping list may be shared across threads. The index is taken and the
                // element added under one lock, so the two stay paired.
                ThreadSync.Enter(mapping);
                try
                {
                    index = mapping.Count;
                    mapping.Add(i);
                }
                finally
                {
                    ThreadSync.Exit(mapping);
                }
                // The symbol is drawn with the mapping index rather than the object index, so hits
                // can be mapped back through the list.
                drawManager.DrawSymbolID(centroid, 0, index);
            }
        }

        /// <summary>
        /// Calls action with the unsorted index of each matching object; with DrawObjects off or a
        /// layer that is not ACTUAL, it calls nothing.
        /// </summary>
        public void ForEachObjectInsideRegion(BoundingBox geoBox,
        DrawManager drawManager, DrawManagerBuffer dmBuffer,
        int safeGeoDistance, GraphicObjectAction action,
        bool testInvisibleObjects)
        {
            if (!_data.DrawObjects) return;
            if (_layer.Type != LayerType.ACTUAL) return;

            for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
            {
                if (_layer.IsDeletedOrGrouped_Impl(i)) continue;
                // With testInvisibleObjects set, hidden objects are tested as well.
                if ((!testInvisibleObjects) && (!_mapLayer.IsObjectVisible_Impl(i))) 
                    continue;
                Point curY = _layer.GetGeoObjectCentroid_Unsorted_Impl(i);
                // The centroid must lie both in geoBox and in the region drawManager tests, so an
                // object whose shape overlaps the region but whose centroid lies outside it is not
                // reported.
                if (geoBox.Contains(curY) && drawManager.GeoPointInsideRegion(curY))
                {
                    action(i);
                }
            }
        }

        /// <summary>
        /// The getter returns 0 and the setter discards its value.
        /// </summary>
        public long WriteBackInternalOffset
        {
            get { return 0; }
            set { }
        }

        #endregion

        #region IBackendObject Members

        /// <summary>
        /// Reverting disposes the renderer, which removes its subscriptions and clears its
        /// settings.
        /// </summary>
        public void Revert()
        {
            Dispose();
        }

        #endregion
        #region ILegendBlockProvider Members

        /// <summary>
        /// Every object may carry a label.
        /// </summary>
        public bool AllowLabel(int unsortedObjectIndex)
        {
            return true;
        }

        /// <summary>
        /// Returns labelPoint unchanged with centred alignment.
        /// </summary>
        public System.Drawing.Point GetAnchorPoint(int unsortedObjectIndex,
             LabelPositionType lpt,
        System.Drawing.Point labelPoint,
        ref System.Drawing.ContentAlignment alignment,
        IMapItem skinItem, IProjection proj,
        Transformation tf, System.Drawing.Point centralPoint)
        {
            alignment = System.Drawing.ContentAlignment.MiddleCenter;
            return labelPoint;
        }

        /// <summary>
        /// Bounds the layout positions of selected or visible objects, limited to keyList when one
        /// is given, and then grows the result by the cut distance.
        /// </summary>
        public RectF GetFitRectangle(bool onlySelected, IMapItem skinItem,
                                     UserLayerView ulv, int[] keyList)
        {
            int[] orderedKeys;
            // A null keyList means no key filter.
            if (keyList == null) orderedKeys = null;
            else
            {
                orderedKeys = (int[])keyList.Clone();
                Array.Sort(orderedKeys);
            }
            ((Layout)_mapLayer.Map.Layout).ReadLock();
            _layer.ReadLock();
            // Starts as an empty rectangle: Left and Bottom at MaxValue, Top and Right at
            // MinValue. The first AddL replaces it.
            RectF retVal = new RectF(Single.MaxValue, Single.MinValue, Single.MinValue, Single.MaxValue);
            IMap map = skinItem.Map;
            Transformation transformation = map.Transformation;
            IProjection projection = map.Projection;

            // Iterates from the last object down; the order has no effect on the bounding result.
            for (int i = _layer.PhysicalObjectCount_Impl - 1; i >= 0; --i)
            {
                if (_layer.IsDeletedOrGrouped_Impl(i)) continue;
                if (onlySelected)
                {
                    if (!ulv.IsSelected_Unsorted(i)) continue;
                }
                else
                {
                    if (!_mapLayer.IsObjectVisible_Impl(i)) continue;
                }
                // keyList is sorted on a clone, so BinarySearch can be used without reordering the
                // caller's array.
                if ( (orderedKeys==null) || ((Array.BinarySearch(orderedKeys,_layer.UnsortedIndexToKey_Impl(i))>=0)))
                {
                    Point geoStart = _layer.GetGeoObjectCentroid_Unsorted_Impl(i);
                    PointF layStart = transformation.ApplyForward(projection.Project(geoStart));
                    retVal = retVal.AddL(layStart);
                }
            }
            // The result is enlarged by the cut distance, because the fade reaches that far past
            // the points.
            float d = (float)Map.GeoToLayout(transformation, _data.MaxDistanceInKm);
            // Top grows up and Bottom down, matching a box whose Top is above its Bottom. With no
            // matching object the extreme start values remain, so the result is still an empty,
            // inverted box.
            retVal.Left -= d;
            retVal.Right += d;
            retVal.Top += d;
            retVal.Bottom -= d;

            return retVal;
        }
        /// <summary>
        /// Reports an offset of twice the cut distance on every side. Redraw and selection boxes
        /// use the same factor.
        /// </summary>
        public RECTANGLE GetMaxDrawOffset(IMapItem skinItem,
        Transformation transf, IProjection proj,
        Point refPoint)
        {
            // Example: a cut distance that maps to 3.2 layout units rounds up to 4, giving 8 on
            // each side, negative for Left and Bottom.
            double delta = Map.GeoToLayout(transf,_data.MaxDistanceInKm);
            int deltaI = (int)Math.Ceiling(delta);

            return new RECTANGLE(-2 * deltaI, 2 * deltaI, 2 * deltaI, -2 * deltaI);
        }


        #endregion

        /// <summary>
        /// The copy gets its settings through SetParameter, which deep-clones them and records an
        /// undo step on the new renderer.
        /// </summary>
        public IBackendRenderer CreateCopy(IMapLayer forMapLayer)
        {
            // The copy is bound to forMapLayer and its layout and starts with default data until
            // SetParameter replaces it.
            DelaunayRenderer newRenderer = new DelaunayRenderer((MapLayer)forMapLayer);
            newRenderer.SetParameter("DATA", _data);
            return newRenderer;
        }

        #region ILayerRenderer Members

        public void AdjustFixation(bool pensAreLayout, bool symbolsAreLayout,
        bool fontsAreLayout, Transaction ta)
        {
            // Not Used anymore.
        }
        public bool AdjustLegendAutomatically
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                // A read uses an unnamed transaction; the value is read inside try, and finally
                // still commits.
                Transaction ta = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(ta);
                    return _data.AdjustLegendAutomatically;
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                // Each setter follows the same order. It returns early when nothing changes, fires
                // the pre-event, saves the memento, changes the data, then fires the post-event.
                // Undo depends on saving the memento before the change.
                Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendAdjustAutomatically");
                try
                {
                    _owner.WriteLock(ta);
                    // An unchanged value returns inside try, so finally commits but no event fires
                    // and no memento is saved.
                    if (value == _data.AdjustLegendAutomatically)
                    {
                        return;
                    }
                    EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                    ta.SaveObjectMemento(this);

                    _data.AdjustLegendAutomatically = value;
                    // Turning automatic text on regenerates the title and subtitle at once.
                    if (value)
                    {
                        MapLegendElement.UpdateLegendAutoText(_data.Categories, _data.CategoryCaptions, 
                            (Column)_layer.GetColumnByID(_data.ColumnID), _layer, out _data.LegendTitle, out _data.LegendSubtitle);
                    }
                    EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }
        /// <summary>
        /// Always false; assignments are discarded.
        /// </summary>
        public bool ShowLegendObjectCount
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public string LegendTitle
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                Transaction ta = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(ta);
                    return _data.LegendTitle;
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendTitle");
                try
                {
                    _owner.WriteLock(ta);
                    // null is stored as an empty string, so null and empty count as the same title
                    // and cause no change.
                    if (value == null)
                    {
                        value = "";
                    }
                    if (value.Equals(_data.LegendTitle))
                    {
                        return;
                    }
                    EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                    ta.SaveObjectMemento(this);

                    // Editing the title by hand turns automatic legend text off, so the next
                    // update does not overwrite the edit.
                    _data.AdjustLegendAutomatically = false;
                    _data.LegendTitle = value;

                    EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }

        public string LegendSubtitle
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                Transaction ta = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(ta);
                    return _data.LegendSubtitle;
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendSubtitle");
                try
                {
                    _owner.WriteLock(ta);
                    if (value == null)
                    {
                        value = "";
                    }
                    if (value.Equals(_data.LegendSubtitle))
                    {
                        return;
                    }
                    EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                    ta.SaveObjectMemento(this);

                    // As with the title, a manual subtitle turns automatic text off.
                    _data.AdjustLegendAutomatically = false;
                    _data.LegendSubtitle = value;

                    EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }
        public int LegendColumns
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                Transaction ta = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(ta);
                    return _data.LegendColumns;
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendColumns");
                try
                {
                    _owner.WriteLock(ta);
                    // The column count is clamped to at least 1.
                    if (value < 1)
                    {
                        value = 1;
                    }
                    // Example: setting 0 becomes 1, and if the current value is already 1, nothing
                    // changes and no event fires.
                    if (value == _data.LegendColumns)
                    {
                        return;
                    }
                    EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                    ta.SaveObjectMemento(this);

                    _data.LegendColumns = value;

                    EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// field -2 edits the title and field -1 the subtitle. Fields 0 and up edit part 'part' of
        /// a category caption, whose parts are separated by '#'. Out-of-range fields or parts
        /// return null.
        /// </summary>
        public MapLegendTextEditInfo.UpdateTextDelegate CreateLegendTextCallback(int field, int part)
        {
            // field is compared with the caption count first, and negative fields pass this test
            // and go on to the title and subtitle cases.
            if (field >= _data.CategoryCaptions.Length) return null;
            if (field < -2) return null;
            if (field == -2)
            {
                // Unlike the property setter, the callback has no equality check: it always fires
                // both events, saves a memento, turns automatic text off and stores newText as
                // given.
                return (string newText) =>
                {
                    if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                    Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");
                    try
                    {
                        _owner.WriteLock(ta);
                        EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                        ta.SaveObjectMemento(this);
                        _data.AdjustLegendAutomatically = false;
                        _data.LegendTitle = newText;
                        EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                    }
                    catch
                    {
                        _owner.RollbackTransaction();
                        throw;
                    }
                    finally
                    {
                        _owner.CommitTransaction();
                    }
                };
            }
            else if (field == -1)
            {
                return (string newText) =>
                {
                    if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                    Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");
                    try
                    {
                        _owner.WriteLock(ta);
                        EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                        ta.SaveObjectMemento(this);
                        _data.AdjustLegendAutomatically = false;
                        _data.LegendSubtitle = newText;
                        EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                    }
                    catch
                    {
                        _owner.RollbackTransaction();
                        throw;
                    }
                    finally
                    {
                        _owner.CommitTransaction();
                    }
                };
            }
            string[] itemSplit = _data.CategoryCaptions[field].Split('#');
            // Example: caption "A#B" splits into two parts, so parts 0 and 1 give callbacks and
            // part 2 returns null.
            if (part < 0 || part >= itemSplit.Length) return null;

            return (string newText) =>
            {
                if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");
                try
                {
                    _owner.WriteLock(ta);
                    EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                    ta.SaveObjectMemento(this);

                    _data.AdjustLegendAutomatically = false;
                    // The caption is split again when the callback runs, because it may have
                    // changed since the callback was created.
                    string[] items = _data.CategoryCaptions[field].Split('#');
                    // If the caption now has fewer parts than when the callback was made, this
                    // index throws, and the catch rolls the transaction back and rethrows.
                    items[part] = newText;
                    // Example: caption "A#B" with part 1 set to "C" becomes "A#C".
                    _data.CategoryCaptions[field] = string.Join("#", items);

                    EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            };
        }
        /// <summary>
        /// Builds a group with the title and subtitle blocks when they are not empty, followed by
        /// one table with a row per category.
        /// </summary>
        public MapLegendBlock GetLegendBlock(MapItem skinItem, float effectiveScale)
        {
            GroupLegendBlock result = new GroupLegendBlock();

            if (_data.LegendTitle != null && !_data.LegendTitle.Equals(String.Empty))
            {
                result.AddChild(new TextLegendBlock(_data.LegendTitle,
                                                    LegendTextStyle.Title, StringAlignment.Near, CreateLegendTextCallback(-2, 0)));
            }
            if (_data.LegendSubtitle != null && !_data.LegendSubtitle.Equals(String.Empty))
            {
                result.AddChild(new TextLegendBlock(_data.LegendSubtitle,
                                                    LegendTextStyle.Subtitle, StringAlignment.Near, CreateLegendTextCallback(-1, 0)));
            }
            List<string[]> itemSplitted = new List<string[]>();
            int maxLabelParts = 0;
            // Example: captions "A#B" and "C" give maxLabelParts 2 and a table three columns wide,
            // and the second row leaves its last cell unset.
            for (int i = 0; i < _data.Categories.Length; ++i)
            {
                string[] itemSplit = _data.CategoryCaptions[i].Split('#');
                maxLabelParts = Math.Max(itemSplit.Length, maxLabelParts);
                itemSplitted.Add(itemSplit);
            }
            // One row per category. Column 0 holds the brush swatch, and caption parts fill the
            // columns after it.
            TableLegendBlock objectCatTable = new TableLegendBlock(_data.Categories.Length, maxLabelParts + 1,
                _data.LegendColumns);
            result.AddChild(objectCatTable);


            for (int j = 0; j < _data.Categories.Length; ++j)
            {
                objectCatTable.SetChild(j, 0, new BrushLegendBlock(_data.Brushes[j]));
                for (int k = 0; k < itemSplitted[j].Length; ++k)
                {
                    objectCatTable.SetChild(j, k + 1,
                         new TextLegendBlock(itemSplitted[j][k],
                         LegendTextStyle.Default, StringAlignment.Far,
                         CreateLegendTextCallback(j, k)));
                }

            }

            return result;

        }
        /// <summary>
        /// Registered for name changes of the layer and of the value column; only the post-event
        /// triggers LegendUpdate.
        /// </summary>
        private void HandlePotentialLegendUpdate(Transaction ta, IEventSource sender, EventHub.EventType type,
                       bool postEvent, object[] args)
        {
            if (postEvent)
            {
                LegendUpdate();
            }
        }
        public bool LegendUpdate()
        {
            // Only automatic legends are rewritten. The return value tells the caller whether
            // anything changed.
            if (_data.AdjustLegendAutomatically)
            {
                // Fires its events under Backend.CurrentTransaction instead of starting a
                // transaction of its own.
                EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, false);
               

                Column col = (Column)_layer.GetColumnByID(_data.ColumnID);
                MapLegendElement.UpdateLegendAutoText(_data.Categories,
                    _data.CategoryCaptions, col, _layer, 
                    out _data.LegendTitle, out _data.LegendSubtitle);
                EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, true);
                
                
                return true;
            }
            return false;
        }
        #endregion

        #region IBackendRenderer Members


        public void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable)
        {
            // No values
        }

        /// <summary>
        /// No resources are exported, and exportHints is always null.
        /// </summary>
        public void ExportResources(Stream destination, ObjectOrderDictionary exportedKeyTable, out object exportHints, List<IProjectMember> exportedMembers)
        {
            exportHints = null;
        }

        public void ExportBlocks(Stream destination, IList<ImportObjectDescription> objectOrder, object exportHints)
        {

        }

        public void DuplicateBlocks(IBackendRenderer copiedRenderer, IList<ImportObjectDescription> objectOrder, 
            object exportHints)
        {

        }

        /// <summary>
        /// True only when DrawObjects is set and an individual renderer exists; the lookup fills
        /// _objectRenderer as a side effect.
        /// </summary>
        public bool SupportsRectangle
        {
            get
            {
                if (_data.DrawObjects && _objectRenderer == null)
                {
                    foreach (ILayerRenderer ilr in _mapLayer.Renderers)
                    {
                        IBackendRenderer br = (IBackendRenderer)ilr;
                        if (br.Type == (int)BuiltinLayerRendererType.IndividualRenderer)
                        {
                            _objectRenderer = (IndividualRenderer)br;
                            break;
                        }
                    }
                }
                if (_data.DrawObjects && _objectRenderer != null)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Delegates to the individual renderer, and throws NotSupportedException when DrawObjects
        /// is off or no individual renderer is found.
        /// </summary>
        public RectF GetLayoutRectangle(int objectIndex, IMapItem skinItem)
        {
            if (_data.DrawObjects && _objectRenderer == null)
            {
                foreach (ILayerRenderer ilr in _mapLayer.Renderers)
                {
                    IBackendRenderer br = (IBackendRenderer)ilr;
                    if (br.Type == (int)BuiltinLayerRendererType.IndividualRenderer)
                    {
                        _objectRenderer = (IndividualRenderer)br;
                        break;
                    }
                }
            }

            if (_data.DrawObjects && _objectRenderer != null)
            {
                return _objectRenderer.GetLayoutRectangle(objectIndex, skinItem);
            }

            throw new NotSupportedException();
        }

        public void GetUsedResources(Dictionary<string, bool> usedResourceKeys)
        {
            // Nothing
        }

        /// <summary>
        /// Converts the label point from layout back to geo coordinates with the given projection
        /// and transformation.
        /// </summary>
        public Point UnprojectLabelPoint(int unsortedIndex, Point labelPoint, IProjection projection,
            Transformation transformation)
        {
            bool dummy;
            return Map.LayoutToGeo(projection, transformation, labelPoint, out dummy);
        }

        public void UpdateReferences()
        {
            // Not needed.
        }
        /// <summary>
        /// Returns the same value for either keepLow.
        /// </summary>
        public ushort GetMinimumVersion(bool keepLow)
        {
            return 3072;
        }

        public void TestRealloc(Dictionary<string, long> updates)
        {
            // We should only save to XML so no Realloc needed.
        }

        public void DestroyUnnecessaryBlocks(Dictionary<string, long> updates)
        {
        }

        /// <summary>
        /// Writes the same attribute and child names that LoadData reads, so a saved element can be
        /// passed back to the XML constructors.
        /// </summary>
        public XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints)
        {
            if (saveBlocks)
            {
                // A non-zero offset marks the renderer as saved. Its value is not used otherwise.
                WriteBackInternalOffset = 1; // Just != 0
            }

            XmlElement xElem = xmlDoc.CreateElement("delaunayRenderer");
            xElem.SetAttribute("cutDistance", XmlTools.Format(_data.MaxDistanceInKm));
            xElem.SetAttribute("columnId", XmlTools.Format(_data.ColumnID));
            // boundType is written with ToString, and LoadData reads it back with
            // ParseEnumAttribute.
            xElem.SetAttribute("boundType", _data.BoundInclusionMode.ToString());
            xElem.SetAttribute("drawObjects", XmlTools.Format(_data.DrawObjects));

            for (int j = 0; j < _data.Categories.Length; ++j)
            {
                XmlElement catElem = xmlDoc.CreateElement("category");
                xElem.AppendChild(catElem);

                catElem.SetAttribute("lower", XmlTools.Format(_data.Categories[j].LowerBound));
                catElem.SetAttribute("upper", XmlTools.Format(_data.Categories[j].UpperBound));
                // A null caption leaves out the attribute, and LoadData then reads an empty
                // string.
                if (_data.CategoryCaptions[j] != null)
                    catElem.SetAttribute("description", _data.CategoryCaptions[j]);
                catElem.AppendChild(XmlTools.CreateBrushElement(xmlDoc, "brush", _data.Brushes[j]));
            }

            XmlElement legendElem = xmlDoc.CreateElement("legend");
            xElem.AppendChild(legendElem);

            legendElem.SetAttribute("autoText", XmlTools.Format(_data.AdjustLegendAutomatically));
            legendElem.SetAttribute("columns", XmlTools.Format(_data.LegendColumns));
            // A null title or subtitle leaves out its attribute, and LoadData then reads an empty
            // string.
            if (_data.LegendTitle != null)
                legendElem.SetAttribute("title", _data.LegendTitle);
            if (_data.LegendSubtitle != null)
                legendElem.SetAttribute("subtitle", _data.LegendSubtitle);

            return xElem;
        }

        public void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable, XmlElement rendererElement,
            Queue<XPathNavigator> pathQueue)
        {
        }

        #endregion

        #region IRenderer Members

        public ushort Type
        {
            get { return (int)BuiltinLayerRendererType.DelaunayRenderer; }
        }
        /// <summary>
        /// Reads a value by key inside a transaction under a read lock; unknown keys return null.
        /// </summary>
        public object GetParameter(string paramKey, params object[] keys)
        {
            if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            Transaction ta = _owner.StartAndGetTransaction(null);
            try
            {
                _owner.ReadLock(ta);
                switch (paramKey)
                {
                    // A deep clone, so callers can edit it and pass it back through SetParameter
                    // without touching _data.
                    case "DATA":
                        return _data.DeepClone();

                    case "LEGEND_DEFAULT_TEXTS":
                        {
                            // Always fresh.

                            _layer.ReadLock(ta);
                            // Fills default legend texts into the caller's object, not into _data.
                            // Captions are resized to the category count first.
                            DelaunayRendererData param = (DelaunayRendererData)keys[0];
                            // Example: three categories with a one-element caption array get a new
                            // three-element array, and the old captions are not copied into it.
                            if (param.CategoryCaptions == null ||
                                param.CategoryCaptions.Length != param.Categories.Length)
                            {
                                param.CategoryCaptions = new string[param.Categories.Length];
                            }
                            Column col = (Column)_layer.GetColumnByID(param.ColumnID);
                            MapLegendElement.UpdateLegendAutoText(param.Categories, param.CategoryCaptions, col,
                                _layer, out param.LegendTitle, out param.LegendSubtitle);
                            return param;
                        }
                    default:
                        return null;
                }
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Writes settings by key inside a write transaction. RendererDataChanged fires before and
        /// after for any key, even one that changes nothing.
        /// </summary>
        public void SetParameter(string paramKey, params object[] parameters)
        {
            if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            Transaction ta = _owner.StartAndGetTransaction("TA_FormatObject");
            try
            {
                _owner.WriteLock(ta);

                // The pre-event fires while _data still has the old ColumnID, so HandleDataChanged
                // drops the old column's subscriptions. The post-event below fires after the
                // replacement and subscribes to the new column.
                EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, false);
                switch (paramKey)
                {
                    case "DATA":
                        ta.SaveObjectMemento(this);
                        // The incoming data is deep-cloned, so later changes by the caller do not
                        // reach the renderer.
                        _data = ((DelaunayRendererData)parameters[0]).DeepClone();
                        // Brushes and captions are padded or cut to the category count. Drawing
                        // and the legend index them by category.
                        if (_data.Brushes.Length != _data.Categories.Length)
                        {
                            BrushDescription[] newBrushes =
                                new BrushDescription[_data.Categories.Length];
                            // Example: four categories with two brushes keep both brushes and get
                            // defaults in slots 2 and 3, while six brushes would be cut to four.
                            Array.Copy(_data.Brushes, newBrushes,
                                Math.Min(_data.Brushes.Length, newBrushes.Length));
                            for (int j = _data.Brushes.Length; j < newBrushes.Length; ++j)
                            {
                                newBrushes[j] = BrushDescription.CreateDefault();
                            }
                            _data.Brushes = newBrushes;
                        }
                        if (_data.CategoryCaptions.Length != _data.Categories.Length)
                        {
                            string[] newCats = new string[_data.Categories.Length];
                            System.Array.Copy(_data.CategoryCaptions, newCats,
                                Math.Min(_data.CategoryCaptions.Length, newCats.Length));
                            for (int j = _data.CategoryCaptions.Length; j < newCats.Length; ++j)
                            {
                                newCats[j] = "";
                            }
                            _data.CategoryCaptions = newCats;
                        }
                        // Automatic text is regenerated after the padding, so UpdateLegendAutoText
                        // gets one caption per category.
                        if (_data.AdjustLegendAutomatically)
                        {
                            MapLegendElement.UpdateLegendAutoText(_data.Categories, _data.CategoryCaptions,
                                (Column)_layer.GetColumnByID(_data.ColumnID), _layer, out _data.LegendTitle, out _data.LegendSubtitle);
                        }

                        // Newlines in captions are replaced with spaces, so each caption stays on
                        // one legend line.
                        for (int j = 0; j < _data.CategoryCaptions.Length; ++j)
                        {
                            // Runs after the automatic text, so generated captions are cleaned as
                            // well.
                            if (_data.CategoryCaptions[j].IndexOf('\n') >= 0)
                                _data.CategoryCaptions[j] = _data.CategoryCaptions[j].Replace('\n', ' ');
                        }
                        break;

                }
                EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, true);
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Subscribes to the layer's centroid, geometry, object, column-list and name changes, the
        /// map layer's visibility and renderer changes, and the value column's data and name
        /// changes. It also subscribes to this renderer's own data changes and to the individual
        /// renderer's pen and symbol changes.
        /// </summary>
        private void RegisterEvents()
        {
            EventHub.Register(this.HandleEvents, _layer, EventHub.EventType.CentroidChanged);
            EventHub.Register(this.HandleEvents, _layer, EventHub.EventType.GeometryChanged);
            EventHub.Register(this.HandleEvents, _layer, EventHub.EventType.ObjectsChanged);
            EventHub.Register(this.HandleEvents, _mapLayer, EventHub.EventType.ObjectVisibilityChanged);
            // The column's DataChanged and NameChanged subscriptions follow ColumnID.
            // HandleDataChanged moves them when the data changes.
            EventHub.Register(this.HandleEvents, _layer.GetColumnByID(_data.ColumnID) as Column,
                EventHub.EventType.DataChanged);
            // Listening to its own RendererDataChanged ties the column subscriptions to changes
            // made through SetParameter.
            EventHub.Register(this.HandleDataChanged, this, EventHub.EventType.RendererDataChanged);
            EventHub.Register(this.HandleDataChanged, _layer, EventHub.EventType.ColumnsChanged);
            // Pen and symbol changes on the individual renderer lead to a redraw, because the
            // object symbols come from it.
            EventHub.Register(this.HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
            EventHub.Register(this.HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.SymbolChanged);
            EventHub.Register(this.HandleRenderersChanged, _mapLayer, EventHub.EventType.RenderersChanged);

            EventHub.Register(this.HandlePotentialLegendUpdate, _layer, EventHub.EventType.NameChanged);
            EventHub.Register(this.HandlePotentialLegendUpdate, _layer.GetColumnByID(_data.ColumnID) as Column,
                EventHub.EventType.NameChanged);
        }

        /// <summary>
        /// Removes every subscription of this listener at once, including those moved to new
        /// columns or renderers.
        /// </summary>
        private void DeregisterEvents()
        {
            EventHub.DeregisterAllForListener(this);
        }
        private void HandleRenderersChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent,
                    object[] args)
        {
            // The pen and symbol subscriptions are moved from the old individual renderer to the
            // new one across the change.
            if (!postEvent)
            {
                EventHub.Deregister(this.HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
                EventHub.Deregister(this.HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.SymbolChanged);
            }
            else
            {
                EventHub.Register(this.HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
                EventHub.Register(this.HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.SymbolChanged);
            }
            // After the subscriptions are moved, the event also goes through HandleEvents, which
            // may queue a redraw.
            HandleEvents(ta, sender, type, postEvent, args);
        }
        private void HandleDataChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent,
            object[] args)
        {
            // Example: ColumnsChanged with args {3, 7} and ColumnID 7 goes on, while args {3} or
            // null returns at once.
            if (type == EventHub.EventType.ColumnsChanged)
            {
                // ColumnsChanged matters only when its arguments include the column in use.
                if ((args == null) || (Array.IndexOf(args, _data.ColumnID) < 0))
                    return;
            }
            // Before the change, the subscription is removed from the old column. After the
            // change, it is added to the column that ColumnID now names.
            if (!postEvent)
            {
                EventHub.Deregister(this.HandleEvents, _layer.GetColumnByID(_data.ColumnID) as Column,
                    EventHub.EventType.DataChanged);
                EventHub.Deregister(this.HandlePotentialLegendUpdate, _layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.NameChanged);
            }
            else
            {
                EventHub.Register(this.HandleEvents, _layer.GetColumnByID(_data.ColumnID) as Column,
                    EventHub.EventType.DataChanged);
                EventHub.Register(this.HandlePotentialLegendUpdate, _layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.NameChanged);
            }
            HandleEvents(ta, sender, type, postEvent, args);
        }

        private void HandleEvents(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent,
            object[] args)
        {
            // Returns for a missing or deleted map layer and for a layer that is not visible at
            // the map's current scale.
            if ((_mapLayer == null) || _mapLayer.Deleted)
                return;
            if (!_mapLayer.CurrentlyVisible(_mapLayer.Map.Scale))
                return;
            // Only the active renderer of a visible, live map layer triggers redraws.
            if (!Object.ReferenceEquals(_mapLayer.ActiveRenderer, this))
                return;
            if (type == EventHub.EventType.CentroidChanged || type == EventHub.EventType.ObjectsChanged ||
                type == EventHub.EventType.ObjectVisibilityChanged)
            {
                // These events can move points anywhere, so the whole layer is redrawn.
                args = null; // Empty argument forces complete redraw!
            }
            // Other event types keep their arguments, so an ObjectRange in args[0] can narrow the
            // redraw.
            RedrawOnEvent(args);
        }
        /// <summary>
        /// Queues redraw rectangles on the map layer: one box per object for small ranges,
        /// otherwise the layer's box or the whole map.
        /// </summary>
        public void RedrawOnEvent(object[] args)
        {
            IProjection activeProjection = _mapLayer.Map.Projection;
            Transformation activeTransformation = _mapLayer.Map.Transformation;

            // Up to 25 changed objects redraw only their neighbourhoods, each widened by twice the
            // cut distance. Larger changes redraw the whole layer.
            if ((args != null) && (args.Length > 0) && (args[0] is EventHub.ObjectRange) &&
                ((EventHub.ObjectRange)args[0]).MaxSpan <= 25)
            {
                EventHub.ObjectRange range = (EventHub.ObjectRange)args[0];
                // Each changed object queues its own box around its current layout position.
                foreach (int uidx in range.UnsortedIndices(_layer))
                {
                    Point geoStart = _layer.GetGeoObjectCentroid_Unsorted_Impl(uidx);
                    PointF layStart = activeTransformation.ApplyForward(activeProjection.Project(geoStart));
                    RectF box = new RectF(layStart.X, layStart.Y,layStart.X,layStart.Y);
                    float d = (float)Map.GeoToLayout(activeTransformation, _data.MaxDistanceInKm);
                    box = box.ExtendL(2 * d);
                    _mapLayer.AddRedrawRectangle(box, false);
                }
            }
            else
            {
                // With the layer's own projection, its projected bounding box can be transformed
                // straight into layout coordinates.
                if (_layer.DefaultProjection.Equals(activeProjection))
                {
                    RectF box = activeTransformation.ApplyForward(_layer.ProjectedBoundingBox, true);

                    float d = (float)Map.GeoToLayout(activeTransformation, _data.MaxDistanceInKm);
                    box = box.ExtendL(2 * d);
                    _mapLayer.AddRedrawRectangle(box, false);
                }
                else
                {
                    
                    // When the active projection differs from the layer's own, the layer box
                    // cannot be reused, so the whole map is redrawn.
                    _mapLayer.AddRedrawRectangle(new RectF(Single.NegativeInfinity, Single.PositiveInfinity,
                          Single.PositiveInfinity, Single.NegativeInfinity), false);
                }
            }
        }

        public void Destroy()
        {
            Dispose();
        }


        public IProjectMember Owner
        {
            get { return _owner; }
        }

        public IMapLayer MapLayer
        {
            get { return _mapLayer; }
        }

        /// <summary>
        /// This renderer refers to no other layer.
        /// </summary>
        public ILayer ReferencedLayer
        {
            get { return null; }
        }

        public bool SupportsAttributeQuery
        {
            get { return false; }
        }
        public bool UsesIndividualPens
        {
            get { return false; }
        }

        public bool UsesIndividualBrushes
        {
            get { return false; }
        }

        /// <summary>
        /// Object symbols are used only when objects are drawn on an ACTUAL layer.
        /// </summary>
        public bool UsesIndividualSymbols
        {
            get
            {
                if (_data.DrawObjects && _layer.Type == LayerType.ACTUAL)
                {
                    return true;
                }

                return false;
            }
        }

        #endregion
        #region IUndoSubject Members

        /// <summary>
        /// Deep-clones _data, so later edits to the renderer do not change the snapshot.
        /// </summary>
        public IMemento CreateMemento()
        {
            var memento = new Memento();
            memento.Data = _data.DeepClone();
            return memento;
        }

        public void GetUndoReferenceCountChanges(IMemento memento, Dictionary<string, int> changes)
        {
        }

        public void RestoreState(IMemento memento)
        {
            // The memento's data is taken over directly. Every memento holds its own deep clone,
            // made in CreateMemento.
            _data = ((Memento)memento).Data;
        }

        #endregion
        #region IDuplicable Members

        /// <summary>
        /// Throws for every block code.
        /// </summary>
        public long GetBaseOffset(int blockCode)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            DeregisterEvents();
            // Disposing clears _data and event subscriptions. The guarded members throw
            // ObjectDisposedException afterwards.
            _data = null;

            _disposed = true;
            // Once Dispose has run, the finalizer no longer runs for this instance.
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Reached only when Dispose was never called, since Dispose suppresses finalization.
        /// </summary>
        ~DelaunayRenderer()
        {
            if (!_disposed) Dispose();
        }

        /// <summary>
        /// Holds one deep copy of the settings for undo, together with a size estimate.
        /// </summary>
        class Memento : IMemento
        {
            public DelaunayRendererData Data;

            /// <summary>
            /// This is a rough byte estimate of the stored state.
            /// </summary>
            public unsafe int MemorySize
            {
                get
                {
                    // Starts from a fixed base and adds sizeof(CategoryRange) per category, 20 per
                    // brush and 0x40 per caption, then a further 0x100; arrays that are null add
                    // nothing.
                    int result = 0x12c;
                    if (Data.Categories != null)
                    {
                        result += Data.Categories.Length * sizeof(CategoryRange);
                    }
                    if (Data.Brushes != null)
                    {
                        result += Data.Brushes.Length * 20;
                    }
                    if (Data.CategoryCaptions != null)
                    {
                        result += Data.CategoryCaptions.Length * 0x40;
                    }
                    result += 0x100;
                    return result;
                }
            }
        }

        
    }
}
