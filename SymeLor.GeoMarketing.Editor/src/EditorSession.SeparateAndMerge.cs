using System;
using System.Collections.Generic;
using System.Drawing;

using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.Editor;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Editor
{
    /// <summary>
    /// Editor Session
    /// </summary>
    public partial class EditorSession : IEditorSession, IDisposable
    {
        /// <summary>
        /// Separates the partial objects of an object.
        /// This is only possible for objects which consist of several parts. 
        /// It is accessable for text and region layers.
        /// </summary>
        /// <param name="objectIndex">Index of the object in the editing layer</param>
        /// <returns>
        /// An array of indices of the resulting objects. They are the same as the indices 
        /// of the objects in the database after the partial polygons are separated.
        /// </returns>
        public int[] SeparatePartialObjects(int objectIndex)
        {
            if (objectIndex < 0)
            {
                return new int[] { };
            }

            var mapLayer = _editorMap.WorkLayer as MapLayer;
            if (mapLayer == null)
            {
                return new int[] { };
            }

            var layer = mapLayer.Layer as Layer;
            if (layer.MemberLayer != null)
            {
                throw new InvalidOperationException("Err_CantEditOwnerLayer");
            }

            // should only work for polygon and text layers.
            if (layer.Type != LayerType.Polygon && layer.Type != LayerType.Line)
            {
                return new int[] { };
            }

            if (layer.MemberLayer != null)
            {
                return new int[] {};
            }
            // The distance graph is needed to copy the distances 
            // from/to the neighbours to the new objects.

            var transaction = layer.StartAndGetTransaction("TA_Editor_SplitObject");
            try
            {
                layer.WriteLock(transaction);


                DistanceGraph graph = null;
                if (layer.HasDistanceGraph)
                {
                    // Create distance graph from database:
                    graph = new DistanceGraph(layer, DistanceGraphCreate.Load);
                    // Remove additional, "dirty" distances
                    graph.Cleanup();
                }

                // Sorted indices are used for layer edits and unsorted indices for columns and the
                // distance graph; both are needed below.
                int objectIndexUnsorted = layer.SortedIndexToUnsortedIndex_Impl(objectIndex);
                if (objectIndexUnsorted < 0)
                {
                    return new int[] { };
                }

                // Create a list for later use which contains the values of each column for the object.
                object[] tableValueList = new object[layer.ColumnCount];
                for (int i = 0; i < layer.ColumnCount; i++)
                {
                    Column col = (Column)layer.GetColumn(i);
                    tableValueList[i] = col[objectIndexUnsorted];
                }

                // This list stores the indices of the objects after the partial polygons are separated.
                List<int> resultObjectIndices = new List<int>();

                if (layer.Segmented)
                {
                    SegmentedGeoObject selectedObject = (SegmentedGeoObject)layer.GetGeoObject_Unsorted_Impl(objectIndexUnsorted);

                    // Calculate the properties which are needed for the distance graph creation.
                    // These only need to be calculated for the neighbor objects as all other 
                    // distances will be recalculated for the new objects.
                    Point centroidOfToSplitObject = selectedObject.Centroid;
                    // These define the edges to the object to split.
                    // We use a dictionary for serveral functions later on.
                    IDictionary<int, float> neighborEdges = null;
                    // sum of quotients distanceOfToSplitObject/distanceTo
                    // normalized at the end with the number of neighbors used for the calculation
                    float sumNeighborEdgeDistance = 0f;
                    // number of neighbors used for 
                    int countNeighbors = 0;

                    if (graph != null)
                    {
                        neighborEdges = graph.GetEdges(objectIndexUnsorted);

                        foreach (KeyValuePair<int, float> edge in neighborEdges)
                        {
                            // only regard the "inner" edges of the object.
                            // as the distance graph may have some error it could contain edges to 
                            // patches which lie within the patch of the object to split.
                            if (edge.Key < 0)
                            {
                                continue;
                            }
                            // The distance graph contains distances only for the bounding boxes of 
                            // the segmented objects, so we calculate the real distance between both
                            // centroids and build the quotient distanceOfToSplitObject/distanceTo
                            float distanceTo = GeometryTools.GeoDistance(centroidOfToSplitObject, layer.GetGeoObjectCentroid_Unsorted_Impl(edge.Key));
                            // Neighbours at zero centroid distance are skipped so the division
                            // cannot produce infinity.
                            if (distanceTo <= 0f)
                            {
                                continue;
                            }

                            // The ratio of graph distance to centroid distance gives a scale
                            // factor. For example, graph distance 12 over centroid distance 10
                            // gives 1.2, and the averaged factor later scales the distances
                            // between the new parts.
                            sumNeighborEdgeDistance += edge.Value / distanceTo;
                            countNeighbors++;
                        }
                    }

                    // Calculate the number and indices of the holes inside this polygon.
                    int[] polygonHoles = UnboundGeoObject.CalcHoles_Detailed(selectedObject.GetCoords());
                    // Associates each part index with a list of the corresponding coordinates
                    // The part dictionary is used to group the parts together belonging to one
                    // main part *including* all its holes
                    var parts = new Dictionary<int, List<SGO_SegmentDescription[]>>();

                    // For each part, store it in its dictionary entry.
                    for (int curPart = 0; curPart < selectedObject.PartCount; ++curPart)
                    {
                        int curMain = curPart;

                        // polygonHoles[i] has the following values:
                        // -1 -> Not a hole (no main part)
                        // 0 to partCount-1 -> Main part
                        if (polygonHoles[curPart] >= 0)
                        {
                            curMain = polygonHoles[curPart];
                        }

                        List<SGO_SegmentDescription[]> actParts = null;
                        // Tries to get the list of parts belonging to one main polygon
                        // NOTE: For a part to show up in this dictionary, its main part
                        // MUST have been found _earlier_. Else, the program will yield
                        // unexpected behaviour.
                        if (parts.ContainsKey(curMain))
                        {
                            actParts = parts[curMain];
                        }
                        // If there was no part list for the main polygon yet, initialize it
                        else
                        {
                            actParts = new List<SGO_SegmentDescription[]>();
                            parts[curMain] = actParts; // Link to dictionary
                        }
                        // Add the part to the main polygons list
                        actParts.Add(selectedObject.GetSegmentedCoords(curPart));
                    }
                    //Abort if only one main part found, i.e. list of parts contains only one element
                    if (parts.Count < 2)
                    {
                        return new int[] { };
                    }
                    // If splitting the polygon, the original object then contains
                    // a new polygon INCLUDING all its holes.
                    bool first = true;
                    // For each part with all its holes, create a polygon and insert
                    // it in the database.

                    foreach (List<SGO_SegmentDescription[]> holedPartCoord in parts.Values)
                    {
                        SegmentedGeoObject geo = new SegmentedGeoObject(layer, holedPartCoord.ToArray(), new Point(0, 0));
                        geo.Centroid = UnboundGeoObject.CalcCentroid(LayerType.RegionLayer, geo);
                        // Replace the original object with its first part. After that, 
                        // add all the other parts to the layer as new objects.
                        if (first)
                        {
                            // The first group reuses the original object's slot, so its row and
                            // column values stay in place.
                            layer.SetGeoObject(objectIndex, geo);
                            first = false;
                            resultObjectIndices.Add(objectIndex);
                        }
                        // For the other objects this is done:
                        else
                        {
                            int newSortedIndex = layer.InsertGeoObject(geo);
                            // Set the table values for the new object the same as the original object.
                            int newUnsortedIndex = layer.SortedIndexToUnsortedIndex_Impl(newSortedIndex);
                            for (int i = 0; i < layer.ColumnCount; i++)
                            {
                                Column col = (Column)layer.GetColumn(i);
                                // Do not copy values for calculated columns.
                                if (col.AggregationMode == ColumnAggregationMode.Formula)
                                {
                                    continue;
                                }
                                col[newUnsortedIndex] = tableValueList[i];
                            }


                            if (graph != null)
                            {
                                // Join the new object to all the neighbors of the old one.
                                foreach (var neighborEdge in neighborEdges)
                                {
                                    // Each new part inherits the original object's neighbour edges
                                    // with their distances unchanged.
                                    graph.AddEdge(newUnsortedIndex, neighborEdge.Key, neighborEdge.Value);
                                }

                                // Every object that has already been found is getting connected to this one.
                                foreach (int formerObjectIndex in resultObjectIndices)
                                {
                                    int myFormerObjectIndex = layer.SortedIndexToUnsortedIndex_Impl(formerObjectIndex);

                                    // Calculate the new distance between the former object and the new one.
                                    // We use our heuristic and normalize it with the number of neighbors
                                    // that were regarded earlier.
                                    float newDistance = 0f;
                                    // Without usable neighbours the distance between parts stays
                                    // 0.
                                    if (countNeighbors > 0)
                                    {
                                        newDistance = GeometryTools.GeoDistance(layer.GetGeoObjectCentroid_Unsorted_Impl(myFormerObjectIndex), geo.Centroid);
                                        newDistance *= (sumNeighborEdgeDistance / countNeighbors);
                                    }

                                    graph.AddEdge(newUnsortedIndex, myFormerObjectIndex, newDistance);
                                }
                            }
                            resultObjectIndices.Add(newSortedIndex);
                        }
                    }
                    if (resultObjectIndices.Count > 0)
                    {
                        // The reused original index is dropped, so the result lists only newly
                        // inserted objects.
                        resultObjectIndices.RemoveAt(0); // Remove the first object.
                    }
                }
                // Same method but for objects with only one polygon (no holes).
                else
                {
                    var originalObject = layer.GetGeoObject_Unsorted_Impl(objectIndexUnsorted);

                    // Calculate the properties which are needed for the distance graph creation.
                    // These only need to be calculated for the neighbor objects as all other 
                    // distances will be recalculated for the new objects.
                    Point centroidOfToSplitObject = originalObject.Centroid;
                    // These define the edges to the object to split.
                    // We use a dictionary for serveral functions later on.
                    IDictionary<int, float> neighborEdges = null;
                    // sum of quotients distanceOfToSplitObject/distanceTo
                    // normalized at the end with the number of neighbors used for the calculation
                    float sumNeighborEdgeDistance = 0f;
                    // number of neighbors used for 
                    int countNeighbors = 0;

                    if (graph != null)
                    {
                        neighborEdges = graph.GetEdges(objectIndexUnsorted);

                        foreach (KeyValuePair<int, float> edge in neighborEdges)
                        {
                            // only regard the "inner" edges of the object.
                            // as the distance graph may have some error it could contain edges to 
                            // patches which lie within the patch of the object to split.
                            if (edge.Key < 0)
                            {
                                continue;
                            }
                            // The distance graph contains distances only for the bounding boxes of 
                            // the segmented objects, so we calculate the real distance between both
                            // centroids and build the quotient distanceOfToSplitObject/distanceTo
                            float distanceTo = GeometryTools.GeoDistance(centroidOfToSplitObject, layer.GetGeoObjectCentroid_Unsorted_Impl(edge.Key));
                            if (distanceTo <= 0f)
                            {
                                continue;
                            }

                            sumNeighborEdgeDistance += edge.Value / distanceTo;
                            countNeighbors++;
                        }
                    }

                    // Calculate the number and indices of the holes inside this polygon.
                    int[] polygonHoles;
                    // For text layers every part is treated as a main part, so each part becomes
                    // its own object.
                    if (layer.Type == LayerType.RegionLayer)
                    {
                        polygonHoles = UnboundGeoObject.CalcHoles_Detailed(originalObject.GetCoords());
                    }
                    else
                    {
                        polygonHoles = new int[originalObject.PartCount];
                        for (int i = 0; i < polygonHoles.Length; i++)
                        {
                            polygonHoles[i] = -1;
                        }
                    }
                    // Associates each part index with a list of the corresponding coordinates
                    // The part dictionary is used to group the parts together belonging to one
                    // main part *including* all its holes
                    var parts = new Dictionary<int, List<Point[]>>();

                    // For each part, store it in its dictionary entry.
                    for (int i = 0; i < originalObject.PartCount; i++)
                    {
                        int para_main = i;

                        // polygonHoles[i] has the following values:
                        // -1 -> Not a hole (no main part)
                        // 0 to partCount-1 -> Main part
                        if (polygonHoles[i] >= 0)
                        {
                            para_main = polygonHoles[i];
                        }

                        List<Point[]> newP = null;
                        // Tries to get the list of parts belonging to one main polygon
                        // NOTE: For a part to show up in this dictionary, its main part
                        // MUST have been found _earlier_. Else, the program will yield
                        // unexpected behaviour.
                        if (parts.ContainsKey(para_main))
                        {
                            newP = parts[para_main];
                        }
                        // If there was no part list for the main polygon yet, initialize it
                        else
                        {
                            newP = new List<Point[]>();
                            parts[para_main] = newP; // Link to dictionary
                        }
                        // Add the part to the main polygons list
                        newP.Add(originalObject.GetCoords(i));
                    }
                    //Abort if only one main part found, i.e. list of parts contains only one element
                    if (parts.Count < 2)
                    {
                        return new int[] { };
                    }
                    // If splitting the polygon, the original object then contains
                    // a new polygon INCLUDING all its holes.
                    bool first = true;
                    // For each part with all its holes, create a polygon and insert
                    // it in the database.

                    foreach (var holedPartCoords in parts.Values)
                    {
                        Point[][] partCoords = holedPartCoords.ToArray();

                        UnboundGeoObject geo = new UnboundGeoObject(partCoords, new Point(0, 0));
                        geo.Centroid = UnboundGeoObject.CalcCentroid(layer.Type, geo);

                        // Replace the original object with its first part. After that, 
                        // add all the other parts to the layer as new objects.
                        if (first)
                        {
                            layer.SetGeoObject(objectIndex, geo);
                            first = false;
                            resultObjectIndices.Add(objectIndex);
                        }
                        // For the other objects this is done:
                        else
                        {
                            int newSortedIndex = layer.InsertGeoObject(geo);
                            // Set the table values for the new object the same as the original object.
                            int newUnsortedIndex = layer.SortedIndexToUnsortedIndex_Impl(newSortedIndex);
                            for (int i = 0; i < layer.ColumnCount; i++)
                            {
                                Column col = (Column)layer.GetColumn(i);
                                // Do not copy column values for aggregated columns (values are calculated later).
                                if (col.AggregationMode == ColumnAggregationMode.Formula)
                                {
                                    continue;
                                }
                                col[newUnsortedIndex] = tableValueList[i];
                            }

                            if (graph != null)
                            {
                                // Join the new object to all the neighbors of the old one.
                                foreach (var neighborEdge in neighborEdges)
                                {
                                    graph.AddEdge(newUnsortedIndex, neighborEdge.Key, neighborEdge.Value);
                                }

                                // Every object that has already been found is getting connected to this one.
                                foreach (int formerObjectIndex in resultObjectIndices)
                                {
                                    int myFormerObjectIndex = layer.SortedIndexToUnsortedIndex_Impl(formerObjectIndex);

                                    // Calculate the new distance between the former object and the new one.
                                    // We use our heuristic and normalize it with the number of neighbors
                                    // that were regarded earlier.
                                    float newDistance = 0f;
                                    if (countNeighbors > 0)
                                    {
                                        newDistance = GeometryTools.GeoDistance(layer.GetGeoObjectCentroid_Unsorted_Impl(myFormerObjectIndex), geo.Centroid);
                                        newDistance *= (sumNeighborEdgeDistance / countNeighbors);
                                    }

                                    graph.AddEdge(newUnsortedIndex, myFormerObjectIndex, newDistance);

                                }
                            }
                            // Store the index of the created object in the result variable.
                            resultObjectIndices.Add(newSortedIndex);
                        }
                    }
                    //  Remove the first object.
                    if (resultObjectIndices.Count > 0)
                    {
                        resultObjectIndices.RemoveAt(0);
                    }
                }

                // Update the distance graph to commit the changes to the database.
                if (resultObjectIndices.Count >= 0)
                {
                    if (graph != null)
                    {
                        graph.Commit();
                    }
                }

                return resultObjectIndices.ToArray();
            }
            catch
            {
                layer.RollbackTransaction();
                throw;
            }
            finally
            {
                // This commit also runs after an early return inside the try block and after a
                // rollback in the catch block.
                layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Merges the selected objects in the editing layer into a single object.
        /// </summary>
        /// <param name="tableValues">
        /// If this is null, the column values of the first selected object will be used
        /// for the resulting polygon. If this is not null, the column values are taken
        /// from this parameter.
        /// </param>
        /// <returns>Index (=SortedIndex) of the new object</returns>
        public int MergeSelectedObjects(object[] tableValues)
        {
            var mapLayer = _editorMap.WorkLayer as MapLayer;
            if (mapLayer == null)
            {
                return -1;
            }

            var layer = mapLayer.Layer as Layer;

            // should only work for polygon and text layers.
            if (layer.Type != LayerType.Polygon && layer.Type != LayerType.Line)
            {
                return -1;
            }
            if (layer.MemberLayer != null)
            {
                throw new InvalidOperationException("Err_CantEditOwnerLayer");
            }

            // The selection is read as unsorted indices, which is what MergeObjects expects.
            int[] selectedIndices = ((Backend.UserLayerView)layer.CurrentUserView).SelectedUnsortedIndices;

            // Do nothing if there is no object selected
            if (selectedIndices.Length == 0)
            {
                return -1;
            }

            // Do not create a DZ if only one object is selected.
            if (selectedIndices.Length == 1)
            {
                return layer.UnsortedIndexToSortedIndex_Impl(selectedIndices[0]);
            }


            Transaction transaction = layer.StartAndGetTransaction("TA_Editor_MergeObjects");
            try
            {
                layer.WriteLock(transaction);
                // Passing no progress object makes MergeObjects create and reset its own progress.
                return MergeObjects(tableValues, layer, selectedIndices, null, transaction);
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

        private int MergeObjects(object[] tableValues, Layer layer, int[] indices, EventProgressParam epp, Transaction ta)
        {
            // A supplied progress object means the caller owns the progress lifecycle; otherwise
            // MergeObjects creates one and resets it in the finally block.
            bool triggerEvents = (epp != null);

            DistanceGraph graph = null;

            // We need the edge distances outside the area to be merged.
            Dictionary<int, float> neighbors = null;
            if (layer.HasDistanceGraph)
            {
                graph = new DistanceGraph(layer, DistanceGraphCreate.Load);

                // The centroid of the selected objects is used to sort the edges of the 
                // graph according to the distance. 
                // (objects nearer to the centroid are computed first)
                BoundingBox mergedBoudingBox = BoundingBox.CreateEmptyBoundingBox();

                // For the selected objects: Edges between them must be removed.
                // We need to know each and every selected element in the graph 
                // to filter out these edges during Dijkstra.
                Dictionary<int, bool> selectedObjects = new Dictionary<int, bool>();


                // Collect all selected objects.
                foreach (int i in indices)
                {
                    // This i should be the UnsortedIndex of the selected element.
                    selectedObjects[i] = true;
                    mergedBoudingBox.Merge(layer.GetGeoObjectBox_Unsorted_Impl(i));
                }

                Point centroidOfMergedObjects = mergedBoudingBox.Center;

                // Find the selected object that is nearest the centroid of the merged objects.
                double minCentroidDistance = Double.PositiveInfinity;
                int nearestCentroidIndex = -1;
                foreach (int selectedObjectTemp in indices)
                {
                    double tempCentroidDistance = GeometryTools.GeoDistance(layer.GetGeoObjectCentroid_Unsorted_Impl(selectedObjectTemp), centroidOfMergedObjects);
                    if (tempCentroidDistance < minCentroidDistance)
                    {
                        minCentroidDistance = tempCentroidDistance;
                        nearestCentroidIndex = selectedObjectTemp;
                    }
                }

                // Collect selected object's neighbors.
                Dictionary<int, bool> neighbourObjects = new Dictionary<int, bool>();
                foreach (int i in indices) // For each selected object
                {
                    // And for every neighbor
                    foreach (int edge in graph.GetEdges_Direct(i).Keys)
                    {
                        // If this neighbor is not selected, insert him into our list
                        if (selectedObjects.ContainsKey(edge) == false)
                        {
                            neighbourObjects[edge] = true;
                        }
                    }
                }

                // Perform Dijkstra to calculate the external edges of the merged patch.
                // We use a priority queue to preferably expand the edges that are near the graph's centroid.
                PriorityQueue<float, int> queue = new PriorityQueue<float, int>(true);
                // The search starts from the selected object nearest the bounding-box center. The
                // edges found are attached to that index, and MergeObjects reads them back from
                // the same index before it deletes the selection.
                queue.Enqueue(0f, nearestCentroidIndex);
                // store all visited objects (not efficient since all visited vertices must be kept in mind...)
                Dictionary<int, bool> visitedObjects = new Dictionary<int, bool>();
                // Dijkstra-Algorithm starts here:
                while (queue.Count > 0)
                {
                    KeyValuePair<float, int> next = queue.Dequeue();
                    // Found a new, shortest path...
                    if (visitedObjects.ContainsKey(next.Value) == false)
                    {
                        // if neighbor of the merged patch: add connection to rebuild distance graph.
                        if (neighbourObjects.ContainsKey(next.Value))
                        {
                            // use "Value"="length of shortest path" and "Key"="node index" 
                            graph.AddEdge(nearestCentroidIndex, next.Value, next.Key);
                        }

                        // state this node as expanded
                        visitedObjects[next.Value] = true;

                        // is this a node which will be deleted? then we need to expand it 
                        // and seek further patches that lie "behind" this one.
                        if (selectedObjects.ContainsKey(next.Value))
                        {
                            foreach (KeyValuePair<int, float> edge in graph.GetEdges_Direct(next.Value))
                            {
                                // we expand only "inner edges", only edges between the neighbour boundaries
                                if (selectedObjects.ContainsKey(edge.Key) || neighbourObjects.ContainsKey(edge.Key))
                                {
                                    // only add this node, if it hasn't been expanded already
                                    if (visitedObjects.ContainsKey(edge.Key) == false)
                                    {
                                        // The priority is the accumulated path length, with edge
                                        // weights summed along the path.
                                        queue.Enqueue(next.Key + edge.Value, edge.Key);
                                    }
                                }
                            }
                        }
                    }
                }

                // get the new and the old edges of the merged group
                IDictionary<int, float> oldEdges = graph.GetEdges(nearestCentroidIndex);
                neighbors = new Dictionary<int, float>();
                // cleanup edges between the merged patches first, cause they must not be joined.
                foreach (KeyValuePair<int, float> oldEdge in oldEdges)
                {
                    if (selectedObjects.ContainsKey(oldEdge.Key) == false)
                    {
                        neighbors[oldEdge.Key] = oldEdge.Value;
                    }
                }
                // remove old edges from the graph in DB
                foreach (int i in indices)
                {
                    var edges = graph.GetEdges(i);
                    
                    var enumerator = edges.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        graph.RemoveEdge(i, enumerator.Current.Key);
                    }

                }
            }


            int resultIndex = -1;
            if (triggerEvents == false)
            {
                var prog = new Shared.Progress("Progress_MergeObjects", 0, indices.Length);
                epp = _virtualLayout.Project.Backend.CreateProgress(prog);
                epp.FireStart();
            }
            try
            {
                // if polygon, we can use sophisticated merge operations
                if (layer.Type == LayerType.RegionLayer)
                {
                    if (layer.Segmented)
                    {
                        AggregationHelper aggHelper = new AggregationHelper();
                        foreach (var i in indices)
                        {
                            epp.FireStep();
                            // Cancelling throws, so the caller's catch rolls back the transaction
                            // and nothing is deleted.
                            if (epp.Cancelled)
                            {
                                throw new TransactionCancelledException();
                            }
                            ++epp.Progress.Value;
                            var sourceObject = (SegmentedGeoObject)layer.GetGeoObject_Unsorted_Impl(i);
                            // The segmented parts are combined by XOR, so an area covered by an
                            // even number of selected objects drops out of the result.
                            aggHelper.XorWithObject(sourceObject.GetSegmentedCoords(), false);
                        }
                        // The source objects are deleted only after all geometry has been read and
                        // combined, and before the result is inserted.
                        layer.DeleteGeoObjects_Unsorted_Impl(indices, ta, false);
                        SegmentedGeoObject geo = new SegmentedGeoObject(layer, aggHelper.GetResult(), new Point(0, 0));
                        geo.Centroid = UnboundGeoObject.CalcCentroid(LayerType.RegionLayer, geo);
                        resultIndex = layer.InsertGeoObject(geo);
                    }
                    else
                    {
                        PolygonClipper clipper = new PolygonClipper();
                        foreach (var i in indices)
                        {
                            epp.FireStep();
                            if (epp.Cancelled)
                            {
                                throw new TransactionCancelledException();
                            }
                            ++epp.Progress.Value;
                            IGeoObject sourceObject = layer.GetGeoObject_Unsorted_Impl(i);
                            Point[][] side = sourceObject.GetCoords();
                            // Hole flags let the clipper tell which rings subtract from the union.
                            bool[] holes = UnboundGeoObject.CalcHoles(side);
                            clipper.Union(side, holes);
                        }
                        layer.DeleteGeoObjects_Unsorted_Impl(indices, ta, false);
                        UnboundGeoObject geo = new UnboundGeoObject(clipper.GetResult(), new Point(0, 0));
                        geo.Centroid = UnboundGeoObject.CalcCentroid(LayerType.RegionLayer, geo);
                        resultIndex = layer.InsertGeoObject(geo);
                    }
                }
                else
                {
                    List<Point[]> segments = new List<Point[]>();
                    // We will combine segments to result into sequences and
                    // then extract a polygon of sequences
                    foreach (var i in indices)
                    {
                        epp.FireStep();
                        if (epp.Cancelled)
                        {
                            throw new TransactionCancelledException();
                        }
                        ++epp.Progress.Value;
                        IGeoObject current = layer.GetGeoObject_Unsorted_Impl(i);
                        segments.AddRange(current.GetCoords());
                    }
                    List<Sequence> sequences = CombineSegmentsToSequences(segments);
                    List<Point[]> polygons = new List<Point[]>();
                    foreach (var polygon in sequences)
                    {
                        List<Point> resultPoints = new List<Point>();
                        // The sequence start is emitted once, and every segment then contributes
                        // only its points after the shared joint.
                        resultPoints.Add(polygon.Start);
                        for (var seg = polygon.Segments.First; seg != null; seg = seg.Next)
                        {
                            // A negative entry stores the bitwise complement of a segment index
                            // and marks a reversed segment, so ~seg.Value recovers the index. For
                            // example, -3 means segment 2 walked from its end back to its start.
                            if (seg.Value < 0)
                            {
                                // Start at Length - 2 because the segment's last point is the
                                // shared point already added; this avoids duplicating joint
                                // points.
                                for (int i = segments[~seg.Value].Length - 2; i >= 0; --i)
                                {
                                    resultPoints.Add(segments[~seg.Value][i]);
                                }
                            }
                            else
                            {
                                // Index 0 is skipped for the same reason: it equals the point
                                // already appended for the previous joint.
                                for (int i = 1; i < segments[seg.Value].Length; ++i)
                                {
                                    resultPoints.Add(segments[seg.Value][i]);
                                }
                            }
                        }
                        polygons.Add(resultPoints.ToArray());
                    }
                    layer.DeleteGeoObjects_Unsorted_Impl(indices, ta, false);
                    UnboundGeoObject geo = new UnboundGeoObject(polygons.ToArray(), new Point(0, 0));
                    geo.Centroid = UnboundGeoObject.CalcCentroid(LayerType.Line, geo);
                    resultIndex = layer.InsertGeoObject(geo);
                }
            }
            finally
            {
                if (triggerEvents == false)
                {
                    epp.FireReset();
                }
            }

            // Transfer table values:
            int resultSortedIndex = layer.SortedIndexToUnsortedIndex_Impl(resultIndex);
            if (tableValues != null)
            {
                for (int i = 0; i < layer.ColumnCount; i++)
                {
                    // tableValues can be shorter than the column list; columns past its end keep
                    // their defaults.
                    if (i >= tableValues.Length) // can happen if text is merged
                    {
                        break;
                    }
                    Column col = (Column)layer.GetColumn(i);
                    // Do not copy column values for aggregated columns.
                    if (col.AggregationMode == ColumnAggregationMode.Formula)
                    {
                        continue;
                    }
                    col[resultSortedIndex] = tableValues[i];
                }
            }

            // Join the new object to all the neighbors of the old one.
            if (graph != null)
            {
                // The neighbour edges saved before deletion are reattached to the new object's
                // unsorted index, and then the graph is committed.
                int newUnsortedIndex = layer.SortedIndexToUnsortedIndex_Impl(resultIndex);
                foreach (var neighborEdge in neighbors)
                {
                    graph.AddEdge(newUnsortedIndex, neighborEdge.Key, neighborEdge.Value);
                }
                graph.Commit();
            }

            return resultIndex;
        }

        /// <summary>
        /// This combines segments into sequences, represented by QuickLinkedLists.
        /// First, let S0 .. Sn be the given segments and v1, v2 be start and end point 
        /// (WLOG v1 < v2) of a segment S. 
        /// It creates a sequence Q so that for all 1 <= i <= n Si is in Q iff there exist
        /// j with Si_nextSeg = S_j or Si_prevSeg = S_j, where Si_nextSeg is the segment with
        /// starts/ends in v1/v2 and Si_prevSeg starts/ends in v2/v1
        /// </summary>
        /// <param name="segments">The segments</param>
        /// <returns>A list with the segment sequences</returns>
        private List<EditorSession.Sequence> CombineSegmentsToSequences(List<Point[]> segments)
        {
            // Store start and end point and a segment iindex in one object for further use
            List<EditorSession.Sequence> resultList = new List<EditorSession.Sequence>();
            // Create the bounding boxes/ start and end point infos/indices of the segments
            for (int i = 0; i < segments.Count; ++i)
            {
                // Each sequence begins as one segment, identified by its index into segments and
                // by its first and last points.
                EditorSession.Sequence newSeg =
                    new EditorSession.Sequence(segments[i][0], segments[i][segments[i].Length - 1], i);
                resultList.Add(newSeg);
            }

            // Create information about the segments containing a point.
            Dictionary<Point, int> pointsContained = new Dictionary<Point, int>();
            for (int i = 0; i < resultList.Count; i++)
            {
                Sequence el = resultList[i];
                // Count how many segment ends touch each point. A closed segment whose start
                // equals its end counts its point only once.
                if (pointsContained.ContainsKey(el.Start))
                {
                    pointsContained[el.Start]++;
                }
                else
                {
                    pointsContained.Add(el.Start, 1);
                }
                if (pointsContained.ContainsKey(el.End) && el.Start != el.End)
                {
                    pointsContained[el.End]++;
                }
                else if (!pointsContained.ContainsKey(el.End))
                {
                    pointsContained.Add(el.End, 1);
                }
            }


            // Combines the segments.
            foreach (KeyValuePair<Point, int> el in pointsContained)
            {
                // Combine if segments have same start/end point;
                if (el.Value == 2)
                {
                    Sequence start = null;
                    Sequence end = null;

                    // Find the segments with the same end.
                    for (int i = 0; end == null; i++)
                    {
                        if (resultList[i].Start == el.Key || resultList[i].End == el.Key)
                        {
                            if (start == null)
                            {
                                start = resultList[i];
                                // A segment whose start and end are the same point is already
                                // closed and is not joined to anything.
                                if (resultList[i].Start == el.Key && resultList[i].End == el.Key)
                                {
                                    break;
                                }
                                continue;
                            }
                            end = resultList[i];
                        }
                    }
                    // Connect the two segments to a new triple. Start and end point are the
                    // points of the start and end segment which are not the same.
                    if (end != null)
                    {
                        // Which end of start touches the shared point decides whether end is added
                        // in front of or behind it.
                        if (start.Start == el.Key)
                        {
                            start.AddFirstSequence(end);
                        }
                        else
                        {
                            start.AddLastSequence(end);
                        }
                        // The absorbed sequence is removed so that only the combined sequence
                        // carries these segments forward.
                        resultList.Remove(end);
                    }
                }
            }
            return resultList;
        }


        /// <summary>
        /// Perform grouping on a column.
        /// </summary>
        /// <param name="mergeColumnIndex">Index of the column which contains the grouping values (character or category column).</param>
        /// <param name="charactersToKeep">Number of characters to keep when merging objects with the same values in the grouping column.</param>
        /// <param name="mergeActions">An array containing the merge actions for each column.</param>
        public void MergeByValue(int mergeColumnIndex, int charactersToKeep, ImportAction[] mergeActions)
        {
            var mapLayer = _editorMap.WorkLayer as MapLayer;
            if (mapLayer == null)
            {
                return;
            }

            var layer = mapLayer.Layer as Layer;
            if (layer.MemberLayer != null)
            {
                throw new InvalidOperationException("Err_CantEditOwnerLayer");
            }

            Transaction transaction = layer.StartAndGetTransaction("TA_Editor_MergeByValue");
            try
            {
                layer.WriteLock(transaction);
                // Checked after the write lock, so this early return still passes through the
                // finally block and commits the transaction.
                if (mergeColumnIndex >= layer.ColumnCount)
                {
                    return;
                }
                var column = layer.GetColumn(mergeColumnIndex) as Column;

                // This creates an array with the *unsorted indices* of the rows sorted by the column value.
                int[] indexArray = column.CreateStringIndex();

                // One buffer is reused for all groups; every column is overwritten before each
                // merge.
                object[] tableValues = new object[layer.ColumnCount];

                Shared.Progress prog = new Shared.Progress("Progress_MergeObjects", 0, indexArray.Length);
                EventProgressParam epp = layer.Project.Backend.CreateProgress(prog);
                epp.FireStart();
                try
                {
                    for (int i = 0; i < indexArray.Length; i++)
                    {
                        List<int> sortedGroup = new List<int>();

                        String formattedValue = column.GetFormattedValue(indexArray[i]);

                        // Shorten the value to the number of characters to keep
                        if (formattedValue.Length > charactersToKeep)
                        {
                            formattedValue = formattedValue.Substring(0, charactersToKeep);
                        }

                        sortedGroup.Add(indexArray[i]);
                        // indexArray is ordered by the column value, so rows that share a prefix
                        // are contiguous and one forward scan collects each group.
                        int groupEnd = i + 1;
                        for (; groupEnd < indexArray.Length; groupEnd++)
                        {
                            String tmpString = column.GetFormattedValue(indexArray[groupEnd]);
                            if (tmpString.Length > charactersToKeep)
                            {
                                tmpString = tmpString.Substring(0, charactersToKeep);
                            }
                            // Stop the group before the first row whose shortened value differs;
                            // stepping groupEnd back one leaves it on the group's last row, so the
                            // outer loop's i++ starts the next group on the differing row.
                            if (!tmpString.Equals(formattedValue))
                            {
                                groupEnd--;
                                break;
                            }
                            sortedGroup.Add(indexArray[groupEnd]);
                        }
                        // Skip past the whole group. When the inner loop runs to the end, groupEnd
                        // equals indexArray.Length and the outer loop ends right after the
                        // increment.
                        i = groupEnd;  // Note that i gets incremented in the for loop!

                        // Get the indices of the rows of this group
                        int[] minSortedIndices = sortedGroup.ToArray();

                        // Fill the tableValues with data:
                        for (int j = 0; j < layer.ColumnCount; j++)
                        {
                            // Use the category/character column text for every object.
                            if (j == mergeColumnIndex)
                            {
                                // The merged object gets the shortened text that defined its group
                                // rather than a statistic over the group rows.
                                tableValues[j] = formattedValue;
                                continue;
                            }
                            Column col = layer.GetColumn(j) as Column;

                            // mergeActions is indexed by column, so it needs at least ColumnCount
                            // entries.
                            tableValues[j] = col.CalcStatForIndices(mergeActions[j], minSortedIndices);

                            // A null statistic is replaced by a zero-like default for text, int
                            // and double columns; other column types keep the null.
                            if (tableValues[j] == null)
                            {
                                switch (col.Type)
                                {
                                    case ColumnType.Text: tableValues[j] = String.Empty; break;
                                    case ColumnType.INT: tableValues[j] = 0; break;
                                    case ColumnType.DOUBLE: tableValues[j] = 0.0; break;
                                }
                            }
                        }
                        // The shared progress object is passed in, so MergeObjects neither starts
                        // nor resets its own progress for each group.
                        MergeObjects(tableValues, layer, minSortedIndices, epp, transaction);
                    }
                }
                finally
                {
                    epp.FireReset();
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
        /// Indicates if a polygon layer and a object index suits 
        /// the requirements of SplitPolygonObject
        /// </summary>
        /// <param name="objectIndex">The object index</param>
        /// <param name="start">The start point of the split path</param>
        /// <param name="end">The end point of the split path</param>
        public bool CanSplitPolygonObject(int objectIndex, Point start, Point end)
        {
            // A path whose start equals its end cannot split anything.
            if (start.Equals(end))
            {
                return false;
            }
            var mapLayer = _editorMap.WorkLayer as MapLayer;
            if (mapLayer == null)
            {
                return false;
            }

            var layer = mapLayer.Layer as Layer;

            if (layer.Type != LayerType.RegionLayer)
            {
                throw new InvalidOperationException("Err_WrongLayerType");
            }

            // The lock is read-only, and the commit in the finally block ends the transaction on
            // every return path.
            Transaction transaction = layer.StartAndGetTransaction();
            try
            {
                layer.ReadLock(transaction);

                // The object's coordinates are read by unsorted index.
                int objectIndexUnsorted = layer.SortedIndexToUnsortedIndex_Impl(objectIndex);

                // Get neccessary information about the new part indices:
                Point[][] points = layer.GetGeoObject_Unsorted_Impl(objectIndexUnsorted).GetCoords();
                int pointStartPart = -1;
                int pointEndPart = -1;
                for (int i = 0; i < points.Length; i++)
                {
                    for (int j = 0; j < points[i].Length; j++)
                    {
                        if (pointStartPart < 0 && points[i][j].Equals(start))
                        {
                            pointStartPart = i;
                        }
                        if (pointEndPart < 0 && points[i][j].Equals(end))
                        {
                            pointEndPart = i;
                        }
                        if (pointStartPart >= 0 && pointEndPart >= 0)
                        {
                            break;
                        }
                    }
                    if (pointStartPart >= 0 && pointEndPart >= 0)
                    {
                        break;
                    }
                }

                // This should never happen because of how path drawing function works.
                if (pointStartPart < 0 || pointEndPart < 0)
                {
                    return false;
                }

                // Both start and end point are in the same polygon, so there will be no split.
                if (pointStartPart == pointEndPart)
                {
                    return true;
                }

                // Both start and end of the path must be in a part with the same color.
                // We also have to check if the *other* part is actually an interior
                // of a main part, because otherwise it would simply cut off parts of
                // the polygon, which results into an erased region, what looks
                // very much like a bug in the UI ...
                if (!GeometryTools.PointInPolygon(start, points[pointEndPart])
                    && !GeometryTools.PointInPolygon(end, points[pointStartPart]))
                {
                    return false;
                }

                // Check if the points are in a main part and its hole:
                int[] holesDetailed = UnboundGeoObject.CalcHoles_Detailed(points);
                // Accepted only when one end lies on a hole and the other on that hole's own main
                // part.
                if (holesDetailed[pointStartPart] == pointEndPart
                    || holesDetailed[pointEndPart] == pointStartPart)
                {
                    return true;
                }

                return false;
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
    }
}
