/*
 * Edits the vertices of objects in the editor's work layer. It inserts points into an edge,
 * replaces a run of vertices, deletes selected or single vertices, and splits off or deletes parts
 * of an object. Each editing method takes the layer from _editorMap.WorkLayer, refuses a layer
 * that has a MemberLayer, opens a named transaction, takes the write lock and rewrites coordinate
 * arrays part by part. A changed object is rebuilt, passed through Repair for the layer type and
 * written back by sorted index, or deleted when Repair leaves it with no parts. Reads use unsorted
 * indices and writes use sorted ones, so each path converts between the two. Vertex selections
 * come from _selectedVertices, which is keyed by layer key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.Editor;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Editor
{
    public partial class EditorSession : IEditorSession, IDisposable
    {

        #region IEditorSession Members


        /// <summary>
        /// Inserts insertedPoints into every edge that runs from geoPrevPoint to geoNextPoint, in
        /// either direction, in objects whose box covers both points. For example, with prev P,
        /// next N and inserted [X,Y], part A,P,N,B becomes A,P,X,Y,N,B, and part B,N,P,A becomes
        /// B,N,Y,X,P,A, so the path stays continuous.
        /// </summary>
        public void InsertPoints(Point geoPrevPoint, Point geoNextPoint, Point[] insertedPoints, bool onlyInSelectedObjects)
        {
            MapLayer mapLayer = _editorMap.WorkLayer as MapLayer;
            if (mapLayer == null) return;

            Layer layer = (Layer)mapLayer.Layer;
            if (layer.MemberLayer != null)
                throw new InvalidOperationException("Err_CantEditOwnerLayer");

            // Every edit below belongs to this transaction. On an exception it is rolled back and
            // the exception is rethrown.
            Transaction tr = layer.StartAndGetTransaction("TA_Editor_InsertVertices");
            try
            {
                layer.WriteLock();

                UserLayerView uView = null;
                if (onlyInSelectedObjects)
                    uView = (UserLayerView)layer.CurrentUserView;

                // The search box spans the two endpoints of the edge, so the spatial query returns
                // only objects that could contain that edge.
                BoundingBox searchBox = new BoundingBox(geoPrevPoint);
                searchBox.Extend(geoNextPoint);
                int[] overlappingKeys = layer.GetOverlappingKeys_Impl(searchBox);

                List<Point> points = new List<Point>();
                // create reversed list if needed
                Point[] reversedInsertedPoints = insertedPoints;
                if (reversedInsertedPoints.Length > 1)
                {
                    reversedInsertedPoints = (Point[])reversedInsertedPoints.Clone();
                    Array.Reverse(reversedInsertedPoints);
                }

                foreach (int key in overlappingKeys)
                {
                    int objectIndex = layer.GetUnsortedObjectIndex(key);
                    // uView is null when onlyInSelectedObjects is false, but short-circuit
                    // evaluation then skips IsSelected_Unsorted.
                    if (!onlyInSelectedObjects || uView.IsSelected_Unsorted(objectIndex))
                    {
                        BoundingBox box = layer.GetGeoObjectBox_Unsorted_Impl(objectIndex);
                        // Any object that has the edge must contain both endpoints, so this box
                        // test is a cheap filter before the coordinates are read.
                        if (box.Contains(searchBox))
                        {
                            IGeoObject go = layer.GetGeoObject_Unsorted_Impl(objectIndex);
                            Point[][] coords = go.GetCoords();
                            bool changed = false;
                            for (int p = 0; p < coords.Length; p++)
                            {
                                points.Clear();
                                bool pChanged = false;
                                int count = coords[p].Length;
                                if (layer.Type != LayerType.Area)
                                    count -= 1;

                                for (int i = 0; i < count; i++)
                                {
                                    Point a = coords[p][i];
                                    // For a ring, the successor of the last vertex is vertex 0.
                                    Point b = coords[p][(i + 1) % coords[p].Length];

                                    points.Add(a);
                                    if (a.X == geoPrevPoint.X && a.Y == geoPrevPoint.Y &&
                                        b.X == geoNextPoint.X && b.Y == geoNextPoint.Y)
                                    {
                                        // Each matching edge gets its own copy of the points. A
                                        // part that holds the edge twice therefore receives them
                                        // twice.
                                        points.AddRange(insertedPoints);
                                        pChanged = true;
                                    }
                                    else if (a.X == geoNextPoint.X && a.Y == geoNextPoint.Y &&
                                        b.X == geoPrevPoint.X && b.Y == geoPrevPoint.Y)
                                    {
                                        points.AddRange(reversedInsertedPoints);
                                        pChanged = true;
                                    }
                                }

                                // For lines the loop never added the final vertex, so it is
                                // appended here.
                                if (layer.Type != LayerType.Area)
                                    points.Add(coords[p][coords[p].Length - 1]);

                                // A part without a matching edge keeps its original array.
                                if (pChanged)
                                {
                                    coords[p] = points.ToArray();
                                    changed = true;
                                }
                            }

                            if (changed)
                            {
                                // Reads used the unsorted index, but SetGeoObject takes the sorted
                                // one.
                                int index = layer.UnsortedIndexToSortedIndex_Impl(objectIndex);
                                // The new object keeps the old centroid. Repair then normalises
                                // the geometry for the layer type.
                                UnboundGeoObject newGo = new UnboundGeoObject(coords, go.Centroid);
                                newGo.Repair(layer.Type);
                                layer.SetGeoObject(index, newGo);
                            }
                        }
                    }
                }
            }
            catch
            {
                layer.RollbackTransaction();
                throw;
            }
            finally
            {
                layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Replaces a run of vertices equal to oldSection with newSection in the selected objects
        /// of the work layer. The sections must share both endpoints. If their first points differ,
        /// newSection is reversed in place. If the endpoints still differ after that, the call does
        /// nothing. For example, old [A,B,C] and new [C,D,A] become new [A,D,C], which matches.
        /// </summary>
        public void ReplaceSection(Point[] oldSection, Point[] newSection)
        {
            if (!oldSection[0].Equals(newSection[0]))
                Array.Reverse(newSection);
            if (!oldSection[0].Equals(newSection[0]) || !oldSection[oldSection.Length - 1].Equals(newSection[newSection.Length - 1]))
                return;


            MapLayer mapLayer = _editorMap.WorkLayer as MapLayer;
            if (mapLayer == null) return;

            Layer layer = (Layer)mapLayer.Layer;

            if (layer.MemberLayer != null)
                throw new InvalidOperationException("Err_CantEditOwnerLayer");

            // Without a vertex selection entry for this layer, the method returns before any
            // transaction is opened.
            if (!_selectedVertices.ContainsKey(layer.Key))
                return;


            Transaction tr = layer.StartAndGetTransaction("TA_Editor_DeleteVertices");
            try
            {
                layer.WriteLock();

                UserLayerView uView = (UserLayerView)layer.CurrentUserView;
                // Only the selected objects are searched, by unsorted index.
                int[] selectedIndices = uView.SelectedUnsortedIndices;


                Dictionary<Point, Point> translations = new Dictionary<Point, Point>();
                Transformation trafo = _editorMap.Transformation;
                IProjection proj = _editorMap.Projection;
                Dictionary<Point, bool> selectedLayerVertices
                    = _selectedVertices[layer.Key];


                // edit the selected objects: replace old with new section
                 Replace(oldSection, newSection, layer, tr, selectedIndices);
                // if done with foreward direction, do it backward   
                 Array.Reverse(oldSection);
                 Array.Reverse(newSection);
                 Replace(oldSection, newSection, layer, tr, selectedIndices);
            }
            catch
            {
                layer.RollbackTransaction();
                throw;
            }
            finally
            {
                layer.CommitTransaction();
            }
        }



        /// <summary>
        /// For each selected object and each part, finds the first start index where every point of
        /// oldSection matches consecutively, wrapping past the end. The part is then rebuilt with
        /// length n - old + new. The first point of newSection equals the old start point, so it is
        /// not copied again.
        /// </summary>
        private static void Replace(Point[] oldSection, Point[] newSection, Layer l, Transaction ta, int[] selectedIndices)
        {

            foreach (int uIdx in selectedIndices)
            {
                IGeoObject go = l.GetGeoObject_Unsorted_Impl(uIdx);

                Point[][] coords = go.GetCoords();
                bool changed = false;

                // replace in all parts
                for (int p = 0; p < coords.Length; p++)
                {
                    // find first point of old section
                    for (int startIdx = 0; startIdx < coords[p].Length; startIdx++)
                    {
                        Point startPt = coords[p][startIdx];
                        if (oldSection[0].Equals(startPt))
                        {
                            // check all points of old section
                            bool allEqual = true;
                            int start = startIdx;
                            // end is the index of the last matched old point, wrapped for rings.
                            // For n=6, startIdx=1 and an old length of 3, end is 3.
                            int end = (startIdx + oldSection.Length - 1) % coords[p].Length;

                            for (int i = 0; i < oldSection.Length; i++)
                            {
                                Point q = coords[p][(i + startIdx) % coords[p].Length];
                                if (!q.Equals(oldSection[i]))
                                {
                                    allEqual = false;
                                    break;
                                }
                            }

                            // if all equal, cut out all old points and insert new ones
                            if (allEqual)
                            {
                                // Example: part [P0..P5], old [P1,P2,P3] and new [P1,X,Y,P3] give
                                // a length of 6-3+4=7.
                                Point[] points = new Point[coords[p].Length - oldSection.Length + newSection.Length];
                                // start insertion after last old point
                                int src = end;
                                // dst is chosen so that the old end point lands where newSection
                                // will finish. In the example, 3+4-3+7=11, and 11 mod 7 gives 4.
                                // Adding points.Length keeps dst non-negative, and the loop covers
                                // larger shrinkage.
                                int dst = src + newSection.Length - oldSection.Length + points.Length;
                                while (dst < 0)
                                    dst += points.Length;
                                dst %= points.Length;

                                // copy from src to dst, looping the arrays
                                points[dst] = coords[p][src];
                                // Copies from the old end point forward around the ring up to the
                                // old start point. In the example this writes P3,P4,P5,P0,P1 to
                                // slots 4,5,6,0,1.
                                while (src != start)
                                {
                                    dst = (dst + 1) % points.Length;
                                    src = (src + 1) % coords[p].Length;
                                    points[dst] = coords[p][src];
                                }

                                // skip first point of new section
                                for (int i = 1; i < newSection.Length; i++)
                                {
                                    dst = (dst + 1) % points.Length;
                                    points[dst] = newSection[i];
                                }

                                coords[p] = points;
                                changed = true;
                                // Only the first match in a part is replaced. The search then
                                // moves on to the next part.
                                break;
                            }
                        }
                    }
                }

                if (changed)
                {
                    int index = l.UnsortedIndexToSortedIndex_Impl(uIdx);

                    UnboundGeoObject newGo = new UnboundGeoObject(coords, go.Centroid);
                    newGo.Repair(l.Type);
                    // Repair can drop every part. The object is then deleted inside the same
                    // transaction rather than stored empty.
                    if (newGo.PartCount == 0)
                        l.DeleteGeoObject_Unsorted_Impl(index, uIdx, ta);
                    else
                        l.SetGeoObject(index, newGo);
                }
            }
        }


        /// <summary>
        /// Removes, from every selected object, each vertex whose point is a key in the layer's
        /// selected-vertex dictionary. Matching is by position, so every vertex at a selected
        /// position is removed, including repeats and those in other parts. The method returns
        /// early when the layer has no selection entry.
        /// </summary>
        public void DeleteSelectedVertices()
        {
            MapLayer mapLayer = _editorMap.WorkLayer as MapLayer;
            if (mapLayer == null) return;

            Layer layer = (Layer)mapLayer.Layer;
            if (layer.MemberLayer != null)
                throw new InvalidOperationException("Err_CantEditOwnerLayer");

            if (!_selectedVertices.ContainsKey(layer.Key))
                return;


            // All changes to the selected objects go into one transaction and are rolled back
            // together on an exception.
            Transaction tr = layer.StartAndGetTransaction("TA_Editor_DeleteVertices");
            try
            {
                layer.WriteLock();

                UserLayerView uView = (UserLayerView)layer.CurrentUserView;
                int[] selectedIndices = uView.SelectedUnsortedIndices;

                
                Dictionary<Point, Point> translations = new Dictionary<Point, Point>();

                Transformation trafo = _editorMap.Transformation;
                IProjection proj = _editorMap.Projection;

                Dictionary<Point, bool> selectedLayerVertices = _selectedVertices[layer.Key];

                List<Point> points = new List<Point>();
                foreach (int uIdx in selectedIndices)
                {
                    IGeoObject go = layer.GetGeoObject_Unsorted_Impl(uIdx);

                    Point[][] coords = go.GetCoords();
                    bool changed = false;

                    // delete in all parts
                    for (int p = 0; p < coords.Length; p++)
                    {
                        points.Clear();
                        bool pChanged = false;

                        for (int i = 0; i < coords[p].Length; i++)
                        {
                            Point pt = coords[p][i];
                            // The lookup uses Point equality, so a vertex matches only when both
                            // coordinates are equal.
                            if (!selectedLayerVertices.ContainsKey(pt))
                                points.Add(pt);
                            else
                                pChanged = true;
                        }

                        // An untouched part keeps its original array. The object is rebuilt only
                        // when at least one part lost a vertex.
                        if (pChanged)
                        {
                            coords[p] = points.ToArray();
                            changed = true;
                        }
                    }

                    if (changed)
                    {
                        int index = layer.UnsortedIndexToSortedIndex_Impl(uIdx);

                        UnboundGeoObject newGo = new UnboundGeoObject(coords, go.Centroid);
                        newGo.Repair(layer.Type);
                        // An object whose remaining parts all fail Repair is removed from the
                        // layer, not kept empty.
                        if (newGo.PartCount == 0)
                            layer.DeleteGeoObject_Unsorted_Impl(index, uIdx, tr);
                        else
                            layer.SetGeoObject(index, newGo);
                    }
                }
            }
            catch
            {
                layer.RollbackTransaction();
                throw;
            }
            finally
            {
                layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Removes every vertex at exactly geoPosition from the overlapping objects, or only from
        /// selected objects. As in the bulk delete, an object left with no parts after Repair is
        /// deleted.
        /// </summary>
        public void DeleteSingleVertex(Point geoPosition, bool onlyInSelectedObjects)
        {
            MapLayer mapLayer = _editorMap.WorkLayer as MapLayer;
            if (mapLayer == null) return;

            Layer layer = (Layer)mapLayer.Layer;
            if (layer.MemberLayer != null)
                throw new InvalidOperationException("Err_CantEditOwnerLayer");

            Transaction tr = layer.StartAndGetTransaction("TA_Editor_DeleteVertices");
            try
            {
                layer.WriteLock();

                UserLayerView uView = null;
                if (onlyInSelectedObjects)
                    uView = (UserLayerView)layer.CurrentUserView;

                // A point-sized box makes the spatial query return only objects whose box covers
                // geoPosition.
                BoundingBox searchBox = new BoundingBox(geoPosition);

                int[] overlappingKeys = layer.GetOverlappingKeys_Impl(searchBox);

                List<Point> points = new List<Point>();
                foreach (int key in overlappingKeys)
                {
                    int objectIndex = layer.GetUnsortedObjectIndex(key);
                    // As in InsertPoints, uView is read only when the selection filter is on.
                    if (!onlyInSelectedObjects || uView.IsSelected_Unsorted(objectIndex))
                    {
                        IGeoObject go = layer.GetGeoObject_Unsorted_Impl(objectIndex);

                        Point[][] coords = go.GetCoords();
                        bool changed = false;

                        for (int p = 0; p < coords.Length; p++)
                        {
                            points.Clear();
                            bool pChanged = false;
                            for (int i = 0; i < coords[p].Length; i++)
                            {
                                Point pt = coords[p][i];
                                // Exact coordinate comparison: a vertex at a position that differs
                                // in either X or Y is kept.
                                if (pt.X != geoPosition.X || pt.Y != geoPosition.Y)
                                    points.Add(pt);
                                else
                                    pChanged = true;
                            }

                            if (pChanged)
                            {
                                coords[p] = points.ToArray();
                                changed = true;
                            }
                        }

                        if (changed)
                        {
                            int index = layer.UnsortedIndexToSortedIndex_Impl(objectIndex);

                            UnboundGeoObject newGo = new UnboundGeoObject(coords, go.Centroid);
                            newGo.Repair(layer.Type);
                            if (newGo.PartCount == 0)
                                layer.DeleteGeoObject_Unsorted_Impl(index, objectIndex, tr);
                            else
                                layer.SetGeoObject(index, newGo);
                        }
                    }
                }
                // if we extract a vertex from an object, it's no longer selected
                {
                    // Removing geoPosition from the layer's vertex selection keeps a later
                    // DeleteSelectedVertices from acting on a point that was just deleted.
                    // Dictionary.Remove does nothing when the key is absent.
                    Dictionary<Point, bool> selectedLayerVertices;
                    if (_selectedVertices.ContainsKey(layer.Key))
                    {
                        selectedLayerVertices = _selectedVertices[layer.Key];
                        selectedLayerVertices.Remove(geoPosition);
                    }
                }
            }
            catch
            {
                layer.RollbackTransaction();
                throw;
            }
            finally
            {
                layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Splits the part into a new object. Returns the new object's sorted index, or -1 when
        /// nothing was inserted.
        /// </summary>
        public int SeparatePartialObject(int objectIndex, int partIndex)
        {
            return this.SeparatePartialObject(objectIndex, partIndex, true);
        }

        /// <summary>
        /// Uses the same path with reinsertRemoved false. The removed parts are discarded, and no
        /// distance graph or attribute copying takes place.
        /// </summary>
        public void DeletePartialObject(int objectIndex, int partIndex)
        {
            this.SeparatePartialObject(objectIndex, partIndex, false);
        }

        /// <summary>
        /// objectIndex is a sorted index. partTree gives each part's parent, and a negative value
        /// means a top-level part. A hole (parent &gt;= 0) is only cut from the object and never
        /// reinserted, because the removed list stays empty. An outer part is removed together with
        /// every part whose parent it is. The method returns -1 for negative indices, a missing
        /// work layer, a layer that is neither a line nor an area layer, a part index out of range,
        /// or when nothing would remain.
        /// </summary>
        public int SeparatePartialObject(int objectIndex, int partIndex, bool reinsertRemoved)
        {
            if (objectIndex < 0 || partIndex < 0)
                return -1;

            MapLayer ml = _editorMap.WorkLayer as MapLayer;
            if (ml == null)
                return -1;

            Layer l = ml.Layer as Layer;
            if (l.MemberLayer != null)
                throw new InvalidOperationException("Err_CantEditOwnerLayer");

            // stop if the layer isn't an area or line layer
            if (l.Type != LayerType.Line && l.Type != LayerType.Area)
                return -1;

            if (l.MemberLayer != null)
                return -1;

            Transaction ta = reinsertRemoved ?
                    l.StartAndGetTransaction("TA_Editor_SplitObject")
                  : l.StartAndGetTransaction("TA_Editor_DeleteObjectPart");

            try
            {
                l.WriteLock(ta);

                DistanceGraph distGraph = null;
                // The distance graph is loaded and cleaned up only when splitting. For deletion
                // distGraph stays null, so all edge handling below is skipped.
                if (l.HasDistanceGraph)
                {
                    if (reinsertRemoved)
                    {
                        distGraph = new DistanceGraph(l, DistanceGraphCreate.Load);
                        distGraph.Cleanup();
                    }
                }

                // A negative unsorted index means no object exists at that sorted index.
                int oldUIdx = l.SortedIndexToUnsortedIndex_Impl(objectIndex);
                if (oldUIdx < 0)
                    return -1;

                // Attribute values are read from the old row before the geometry changes, and only
                // when they will be copied to the new object.
                object[] columnValues = new object[l.ColumnCount];
                if (reinsertRemoved)
                {
                    for (int j = 0; j < l.ColumnCount; j++)
                    {
                        Column col = (Column)l.GetColumn(j);
                        columnValues[j] = col[oldUIdx];
                    }
                }

                int newIndex = -1;
                // Segmented objects keep segment descriptions, so parts are copied as
                // SGO_SegmentDescription arrays. Apart from that, the logic matches the unbound
                // branch.
                if (l.Segmented)
                {
                    SegmentedGeoObject sgo = (SegmentedGeoObject)l.GetGeoObject_Unsorted_Impl(oldUIdx);
                    if (sgo.PartCount <= partIndex)
                        return -1;

                    Point oldCentroid = sgo.Centroid;
                    int[] partTree = UnboundGeoObject.CalcHoles_Detailed(sgo.GetCoords());
                    List<SGO_SegmentDescription[]> remainingGeoObject = new List<SGO_SegmentDescription[]>();
                    List<SGO_SegmentDescription[]> removedGeoObject = new List<SGO_SegmentDescription[]>();
                    // A hole: every part except partIndex stays, and removedGeoObject stays empty.
                    if (partTree[partIndex] >= 0)
                    {
                        for (int p = 0; p < sgo.PartCount; p++)
                        {
                            if (p != partIndex)
                                remainingGeoObject.Add(sgo.GetSegmentedCoords(p));
                        }
                    }
                    else // its an object, remove only the object + its holes
                    {
                        for (int p = 0; p < sgo.PartCount; p++)
                        {
                            if (p == partIndex || partTree[p] == partIndex)
                                removedGeoObject.Add(sgo.GetSegmentedCoords(p));
                            else
                                remainingGeoObject.Add(sgo.GetSegmentedCoords(p));
                        }
                    }

                    // For example, a single-part object with partIndex 0 would leave nothing
                    // behind, so it is refused and left unchanged.
                    if (remainingGeoObject.Count == 0)
                        return -1;

                    // The new object starts with an empty centroid, which is then computed from
                    // its remaining parts.
                    SegmentedGeoObject sgoNew = new SegmentedGeoObject(l, remainingGeoObject.ToArray(), new Point());
                    sgoNew.Centroid = UnboundGeoObject.CalcCentroid(LayerType.Area, sgoNew);
                    l.SetGeoObject(objectIndex, sgoNew);
                    if (reinsertRemoved && removedGeoObject.Count > 0)
                    {
                        SegmentedGeoObject sgoNew2 = new SegmentedGeoObject(l, removedGeoObject.ToArray(), new Point());
                        sgoNew2.Centroid = UnboundGeoObject.CalcCentroid(LayerType.Area, sgoNew2);
                        newIndex = l.InsertGeoObject(sgoNew2);
                        int newUIdx = l.SortedIndexToUnsortedIndex_Impl(newIndex);
                        // Only columns whose AggregationMode is Add receive the old row's value on
                        // the new object. Other columns keep what InsertGeoObject gave them.
                        for (int j = 0; j < l.ColumnCount; j++)
                        {
                            Column col = (Column)l.GetColumn(j);
                            if (col.AggregationMode == ColumnAggregationMode.Add)
                                col[newUIdx] = columnValues[j];
                        }
                        if (distGraph != null)
                        {
                            // The new object inherits every edge of the old one with the same
                            // weight. Edges to geo objects (non-negative keys) at a positive
                            // centroid distance also yield a weight-to-distance ratio, and the
                            // ratios are averaged.
                            IDictionary<int, float> edges = distGraph.GetEdges(oldUIdx);
                            float distSum = 0f;
                            int knownEdgeDist = 0;
                            foreach (KeyValuePair<int, float> edge in edges)
                            {
                                distGraph.AddEdge(newUIdx, edge.Key, edge.Value); // add all outgoing edges from the new object with the old weight
                                if (edge.Key >= 0) // geo index
                                {
                                    float fDist = GeometryTools.GeoDistance(oldCentroid, l.GetGeoObjectCentroid_Unsorted_Impl(edge.Key));
                                    if (fDist > 0)
                                    {
                                        distSum += edge.Value / fDist;
                                        knownEdgeDist++;
                                    }
                                }
                            }
                            // The edge between the two halves is the centroid distance times the
                            // average ratio. For example, weights 10 and 30 at distances 5 and 10
                            // give ratios 2 and 3, averaging 2.5, so centroids 4 apart give 10.
                            // With no usable edge, the weight is 0.
                            float avgDist = 0f;
                            if (knownEdgeDist > 0)
                                avgDist = GeometryTools.GeoDistance(sgoNew.Centroid, sgoNew2.Centroid) * distSum / knownEdgeDist;
                            distGraph.AddEdge(oldUIdx, newUIdx, avgDist); // add an edge between the old and the new object (like a sort of distance line)
                        }
                    }
                    else
                        newIndex = -1;
                }
                else
                {
                    // Same steps as the segmented branch, but parts are plain point arrays and
                    // centroids use the layer's own type.
                    IGeoObject go = l.GetGeoObject_Unsorted_Impl(oldUIdx);
                    Point oldCentroid = go.Centroid;
                    if (go.PartCount <= partIndex)
                        return -1;

                    int[] partTree;
                    // Line layers have no holes, so every part is marked top-level and is removed
                    // alone.
                    if (l.Type == LayerType.Area) // only areas have holes
                        partTree = UnboundGeoObject.CalcHoles_Detailed(go.GetCoords());
                    else
                    {   // initialize indices with -1 (no parent)
                        partTree = new int[go.PartCount];
                        for (int idx = 0; idx < partTree.Length; idx++)
                            partTree[idx] = -1;
                    }
                    List<Point[]> remainingGeoObject = new List<Point[]>();
                    List<Point[]> removedGeoObject = new List<Point[]>();
                    if (partTree[partIndex] >= 0)
                    {
                        for (int p = 0; p < go.PartCount; p++)
                        {
                            if (p != partIndex)
                                remainingGeoObject.Add(go.GetCoords(p));
                        }
                    }
                    else // its an object, remove only the object + its holes
                    {
                        for (int p = 0; p < go.PartCount; p++)
                        {
                            if (p == partIndex || partTree[p] == partIndex)
                                removedGeoObject.Add(go.GetCoords(p));
                            else
                                remainingGeoObject.Add(go.GetCoords(p));
                        }
                    }

                    if (remainingGeoObject.Count == 0)
                        return -1;

                    UnboundGeoObject ugoNew = new UnboundGeoObject(remainingGeoObject.ToArray(), new Point());
                    ugoNew.Centroid = UnboundGeoObject.CalcCentroid(l.Type, ugoNew);
                    l.SetGeoObject(objectIndex, ugoNew);
                    if (reinsertRemoved && removedGeoObject.Count > 0)
                    {
                        UnboundGeoObject ugoNew2 = new UnboundGeoObject(removedGeoObject.ToArray(), new Point());
                        ugoNew2.Centroid = UnboundGeoObject.CalcCentroid(l.Type, ugoNew2);
                        newIndex = l.InsertGeoObject(ugoNew2);
                        int newUIdx = l.SortedIndexToUnsortedIndex_Impl(newIndex);
                        for (int j = 0; j < l.ColumnCount; j++)
                        {
                            var col = (Column)l.GetColumn(j);
                            if (col.AggregationMode == ColumnAggregationMode.Add)
                                col[newUIdx] = columnValues[j];
                        }
                        if (distGraph != null)
                        {
                            IDictionary<int, float> edges = distGraph.GetEdges(oldUIdx);
                            float distSum = 0f;
                            int knownEdgeDist = 0;
                            foreach (KeyValuePair<int, float> edge in edges)
                            {
                                distGraph.AddEdge(newUIdx, edge.Key, edge.Value); // add all outgoing edges from the new object with the old weight
                                if (edge.Key >= 0) // geo index
                                {
                                    float fDist = GeometryTools.GeoDistance(oldCentroid, l.GetGeoObjectCentroid_Unsorted_Impl(edge.Key));
                                    if (fDist > 0)
                                    {
                                        distSum += edge.Value / fDist;
                                        knownEdgeDist++;
                                    }
                                }
                            }
                            float avgDist = 0f;
                            if (knownEdgeDist > 0)
                                avgDist = GeometryTools.GeoDistance(ugoNew.Centroid, ugoNew2.Centroid) * distSum / knownEdgeDist;
                            distGraph.AddEdge(oldUIdx, newUIdx, avgDist); // add an edge between the old and the new object (like a sort of distance line)
                        }
                    }
                    else
                        newIndex = -1;
                }

                // The graph changes are committed only when a new object was actually inserted.
                if (reinsertRemoved && newIndex >= 0 && distGraph != null)
                    distGraph.Commit();

                // Returns the sorted index of the inserted object, or -1 when the parts were only
                // deleted or a hole was removed.
                return newIndex;
            }
            catch
            {
                l.RollbackTransaction();
                throw;
            }
            finally
            {
                l.CommitTransaction();
            }
        }

        #endregion


    }
}
