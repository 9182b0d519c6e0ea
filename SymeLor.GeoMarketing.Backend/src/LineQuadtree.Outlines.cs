using System;
using System.Drawing;
using System.Collections.Generic;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Quadtreen zum Erstellen von Äußeren von GiS-Objekten
    /// </summary>
    /// <remarks>
    /// Hiermit können von GiS-Layouts die Äußeren der GiS-Objekte erstellt werden.
    /// Dazu die Segmente der Äußeren dem Quadtree mit AddSegment(System.Drawing.Point[] lineSegment, int ownerCode)
    /// hinzufügen. Anschließend mit GetOutline(int ownerCode) die Äußeren abfragen.
    /// </remarks>
    internal class LineQuadtree : IDisposable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bbox">Bounding-Box des zu verwaltenden Bereichs</param>
        /// <param name="minXResolution">kleinste auflösbare Länge in x-Richtung</param>
        /// <param name="minYResolution">kleinste auflösbare Länge in y-Richtung</param>
        public LineQuadtree(BoundingBox bbox, int minXResolution, int minYResolution)
        {
            // The root index is set to the "no child" marker before the real root exists, so the
            // field never holds a random index while the first node is being written.
            _root = UInt32.MaxValue;
            _bbox = bbox;
            this._cacheManager = Backend.CacheManager;
            // Every node lives in this temporary cache project at byte offset
            // sizeof(LineQuadtreeNode) * index. The project is closed again only in Dispose.
            _projectID = this._cacheManager.CreateTempProject();
            // Node indices are handed out consecutively from zero, so the root created next always
            // gets index 0 and is stored at offset 0.
            _nextFreeIndex = 0;
            this._disposed = false;
            // Int32.MinValue as owner code means "no owner" throughout the class, and
            // UInt32.MaxValue as child index means "leaf".
            _root = this.CreateNode(int.MinValue);

            // Resolutions below MINIMAL_RESOLUTION (1000) are raised to it. This bounds how deep
            // the pre-split can go, and therefore how many nodes the cache receives.
            minXResolution = Math.Max(minXResolution, MINIMAL_RESOLUTION);
            minYResolution = Math.Max(minYResolution, MINIMAL_RESOLUTION);
            // The tree is split in advance down to the requested resolution, so AddLine mostly
            // finds existing children and only rarely splits further.
            this.Split(_root, _bbox, minXResolution, minYResolution);
        }

        // Recursive splitting of quadtree nodes
        private unsafe void Split(uint nodeIndex, BoundingBox bbox, int minXResolution, int minYResolution)
        {
            // If the node size reaches the minimum resolution, stop splitting.
            if (bbox.Width <= minXResolution && bbox.Height <= minYResolution)
                return;

            // Read node data.
            LineQuadtreeNode node = new LineQuadtreeNode();
            // The node is read, its child indices are filled in, and it is written back. Without
            // the write-back the cached node would stay a leaf while its children still occupy
            // cache slots.
            this._cacheManager.ReadTo(_projectID, (uint)sizeof(LineQuadtreeNode) * nodeIndex, &node, (uint)sizeof(LineQuadtreeNode));

            // Create four child nodes.
            node.UpperLeft  = this.CreateNode(Int32.MinValue);
            node.UpperRight = this.CreateNode(Int32.MinValue);
            node.LowerLeft  = this.CreateNode(Int32.MinValue);
            node.LowerRight = this.CreateNode(Int32.MinValue);
            _cacheManager.WriteFrom(_projectID, (uint)sizeof(LineQuadtreeNode) * nodeIndex, &node, (uint)sizeof(LineQuadtreeNode));

            // Prepare splitted bounding boxes
            int west = bbox.West;
            int east = bbox.East;
            // When the box is smaller from the back side, the back edges are used for the
            // horizontal split.
            if (bbox.SmallerFromBack)
            {
                west = bbox.BackWest;
                east = bbox.BackEast;
            }
            // These child boxes start one unit past the centre. The boxes rebuilt in AddLine,
            // CollectBoxes and SmoothOut are built from the same centre but without the offset.
            BoundingBox bboxUL = new BoundingBox(west, bbox.LatCenter + 1, bbox.LongCenter, bbox.North);
            BoundingBox bboxUR = new BoundingBox(bbox.LongCenter + 1, bbox.LatCenter + 1, east, bbox.North);
            BoundingBox bboxLL = new BoundingBox(west, bbox.South, bbox.LongCenter, bbox.LatCenter);
            BoundingBox bboxLR = new BoundingBox(bbox.LongCenter + 1, bbox.South, east, bbox.LatCenter);

            // Recursive call
            this.Split(node.UpperLeft, bboxUL, minXResolution, minYResolution);
            this.Split(node.UpperRight, bboxUR, minXResolution, minYResolution);
            this.Split(node.LowerLeft, bboxLL, minXResolution, minYResolution);
            this.Split(node.LowerRight, bboxLR, minXResolution, minYResolution);
        }

        // Destructor
        ~LineQuadtree()
        {
            // The finalizer only closes the cache project if Dispose has not run yet.
            if (!this._disposed)
            {
                this.Dispose();
            }
        }
        #region IDisposable Members

        public void Dispose()
        {
            if (this._disposed)
                return;

            // Closing the project frees every node. After this, no method may read or write nodes.
            this._cacheManager.CloseProject(this._projectID);
            this._disposed = true;
            // The project is already closed at this point, so the finalizer has nothing left to
            // do.
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Fügt dem Quadtree ein LineSegment hinzu.
        /// </summary>
        /// <param name="lineSegment">Array mit Eckpunkten des Liniensegments in Klartext-Koordinaten</param>
        /// <param name="ownerCode">Code des GiS-Objekts, wegen dem die umgebende Line gespeichert werden soll</param>
        /// <returns>Im Falle eines Errors wird false zurückgegeben</returns>
        public bool AddSegment(Point[] lineSegment, int ownerCode)
        {
            // The result is true only if at least one leaf was split on the way. It does not
            // signal an error. A segment with fewer than two points adds nothing and returns
            // false.
            bool anyLinesAdded = false;
            for (int c = 0; c < lineSegment.Length - 1; c++)
            {
                // Each pair of consecutive points is inserted as its own straight line, always
                // starting from the root and the full world box.
                anyLinesAdded |= this.AddLine(lineSegment[c], lineSegment[c + 1], ownerCode, this._root, this._bbox, true);
            }

            return anyLinesAdded;
        }

        // Adds the part of a line to the quadtree that lies in a specific tree node
        private unsafe bool AddLine(Point from, Point to, int ownerCode, uint nodeIndex, BoundingBox bbox, bool allowSplit)
        {
            // Read node data
            LineQuadtreeNode node = new LineQuadtreeNode();
            this._cacheManager.ReadTo(this._projectID, (uint)sizeof(LineQuadtreeNode) * nodeIndex, &node, (uint)sizeof(LineQuadtreeNode));

            // return value
            bool anyLinesAdded = false;

            // If this is a node with no children...
            if (node.UpperLeft == UInt32.MaxValue)
            {
                // If this node already belongs to the owner or is still empty
                if (node.OwnerCode == ownerCode)
                    return false;

                // An empty leaf simply takes the owner. Nothing is split, so the return value
                // stays false.
                if (node.OwnerCode == Int32.MinValue)
                {
                    node.OwnerCode = ownerCode;
                    _cacheManager.WriteFrom(this._projectID, (uint)sizeof(LineQuadtreeNode) * nodeIndex, &node, (uint)sizeof(LineQuadtreeNode));
                    return false;
                }

                // Not splittable to preserve performance?
                if (Math.Min(bbox.Width, bbox.Height) <= MINIMAL_RESOLUTION)
                {
                    // Leaves too small to split are shared by several owners. The higher owner
                    // code wins, so for example owners 12 and 40 meeting in one small cell leave
                    // 40.
                    if (ownerCode > node.OwnerCode)
                    {
                        node.OwnerCode = ownerCode;
                        _cacheManager.WriteFrom(this._projectID, (uint)sizeof(LineQuadtreeNode) * nodeIndex, &node, (uint)sizeof(LineQuadtreeNode));
                    }
                    return false;
                }

                // Below a node that was split for this same line, leaves are overwritten instead
                // of split again. A foreign owner is then replaced by the current one.
                if(!allowSplit)
                {
                    node.OwnerCode = ownerCode;
                    _cacheManager.WriteFrom(this._projectID, (uint)sizeof(LineQuadtreeNode) * nodeIndex, &node, (uint)sizeof(LineQuadtreeNode));
                    return false;
                }

                // Split the tree node
                node.UpperLeft  = this.CreateNode(node.OwnerCode);
                node.UpperRight = this.CreateNode(node.OwnerCode);
                node.LowerLeft  = this.CreateNode(node.OwnerCode);
                node.LowerRight = this.CreateNode(node.OwnerCode);
                // The split node stops being an owned leaf. Its old owner is copied into the
                // new children, and the recursive calls that follow overwrite the crossed ones.
                node.OwnerCode  = Int32.MinValue;
                _cacheManager.WriteFrom(this._projectID, (uint)sizeof(LineQuadtreeNode) * nodeIndex, &node, (uint)sizeof(LineQuadtreeNode));

                // Forbid tree node creation bellow this node, because it gets to dangerous in terms of memory usage
                // Else we might create 4 child nodes, because any other of the four bounding boxes can be covered by the line, even if the parent tree node is.
                allowSplit = false;
                // From here on, the child with index allowSplit false limits growth to one extra
                // level per line and node.
                anyLinesAdded = true;
            }

            int west = bbox.West;
            int east = bbox.East;
            if (bbox.SmallerFromBack)
            {
                west = bbox.BackWest;
                east = bbox.BackEast;
            }

            // Upper left child node...
            BoundingBox bboxUL = new BoundingBox(west, bbox.LatCenter, bbox.LongCenter, bbox.North);
            // A line crossing several quadrants is passed to each child it overlaps, so one line
            // can mark up to four subtrees.
            if (bboxUL.OverlapsLine(from, to))
            {
                anyLinesAdded |= this.AddLine(from, to, ownerCode, node.UpperLeft, bboxUL, allowSplit);
            }

            // Upper right child node...
            BoundingBox bboxUR = new BoundingBox(bbox.LongCenter, bbox.LatCenter, east, bbox.North);
            if (bboxUR.OverlapsLine(from, to))
            {
                anyLinesAdded |= this.AddLine(from, to, ownerCode, node.UpperRight, bboxUR, allowSplit);
            }

            // Lower left child node...
            BoundingBox bboxLL = new BoundingBox(west, bbox.South, bbox.LongCenter, bbox.LatCenter);
            if (bboxLL.OverlapsLine(from, to))
            {
                anyLinesAdded |= this.AddLine(from, to, ownerCode, node.LowerLeft, bboxLL, allowSplit);
            }

            // Lower right child node...
            BoundingBox bboxLR = new BoundingBox(bbox.LongCenter, bbox.South, east, bbox.LatCenter);
            if (bboxLR.OverlapsLine(from, to))
            {
                anyLinesAdded |= this.AddLine(from, to, ownerCode, node.LowerRight, bboxLR, allowSplit);
            }

            // Return value.
            return anyLinesAdded;
        }

        // Creates a new node with no children
        private unsafe uint CreateNode(int ownerCode)
        {
            // A new node is always a leaf: all four child indices hold the UInt32.MaxValue marker.
            LineQuadtreeNode node = new LineQuadtreeNode();
            node.UpperLeft = UInt32.MaxValue;
            node.UpperRight = UInt32.MaxValue;
            node.LowerLeft = UInt32.MaxValue;
            node.LowerRight = UInt32.MaxValue;
            node.OwnerCode = ownerCode;
            // The node is written at the current end of the cache. The returned index is the slot
            // just written, and the counter then advances by one.
            _cacheManager.WriteFrom(this._projectID, (uint)sizeof(LineQuadtreeNode) * this._nextFreeIndex, &node, (uint)sizeof(LineQuadtreeNode));
            return this._nextFreeIndex++;
        }

        // Returns west edge of bounding box, regarding SmallerFromBack
        private int WestEdge(BoundingBox bbox)
        {
            int w = bbox.West;
            if (bbox.SmallerFromBack)
                w = bbox.BackWest;
            // When the world box crosses the date line, negative longitudes are shifted by
            // 360000000 so that edges east of the line sort after those west of it. For example,
            // -179000000 becomes 181000000.
            if (this._bbox.SmallerFromBack && w < 0)
            {
                w += 360000000;
            }
            return w;
        }

        // Returns east edge of bounding box, regarding SmallerFromBack
        private int EastEdge(BoundingBox bbox)
        {
            int e = bbox.East;
            if (bbox.SmallerFromBack)
                e = bbox.BackEast;
            if (this._bbox.SmallerFromBack && e < 0)
            {
                e += 360000000;
            }
            return e;
        }

        // Compares the western edge of bounding box A and bounding box B
        private int CompareWest(BoundingBox aBox, BoundingBox bBox)
        {
            int a = this.WestEdge(aBox);
            int b = this.WestEdge(bBox);
            return a.CompareTo(b);
        }

        /// <summary>
        /// Erstellt die Umrisse des GiS-Objekts mit dem angegebenen Code.
        /// </summary>
        /// <param name="ownerCode">Zu betrachtender GiS-Objekt-Code</param>
        /// <returns>
        /// Liste der Punkte-Arrays; pro GiS-Objekt mehrere Outlines möglich
        /// </returns>
        public Point[][] GetOutline(int ownerCode)
        {
            //  Horizontal line, from west to east.
            Dictionary<int, LineAggregator> horizLines = new Dictionary<int, LineAggregator>();
            //  Vertical line, from north to south.
            Dictionary<int, LineAggregator> vertLines = new Dictionary<int, LineAggregator>();

            // Every leaf owned by ownerCode adds its four edges. Edges shared by two owned cells
            // cancel, so only the region border remains.
            this.CollectBoxes(this._root, this._bbox, ownerCode, horizLines, vertLines);

            // If no cell belongs to the owner, an empty array is returned.
            if (horizLines.Count == 0)
                return new Point[0][];

            // CleanUp relabels each line's sorted points as alternating start and end markers, so
            // the tracing below can pair them by position in the list.
            foreach (LineAggregator aggregator in vertLines.Values)
                aggregator.CleanUp();

            foreach (LineAggregator aggregator in horizLines.Values)
                aggregator.CleanUp();

            // Now we can hop from bounding box segment end to bounding box segment end. :D
            List<Point[]> result = new List<Point[]>();

            while (vertLines.Count > 0)
            {
                List<Point> polygon = new List<Point>();

                // This is a coordinate on the vertical line.
                Point p = new Point(Int32.MaxValue, 0);
                // Tracing starts on the westernmost vertical line, at its lowest point. A start
                // point that lies on the outline is therefore always found.
                foreach (int keyX in vertLines.Keys)
                    p.X = Math.Min(p.X, keyX);
                p.Y = vertLines[p.X].Points.Keys[0].Position;

                // goRight records which side of the current line the outline continues on, and
                // therefore whether the partner point is the next or the previous entry.
                bool goRight = true;
                while (true)
                {
                    polygon.Add(p);

                    // Remove coordinate from vertical line.
                    LineAggregator vertLine = vertLines[p.X];
                    if (goRight)
                    {
                        LineAggregator.DirectedPoint nextHorzMarkerRight = new LineAggregator.DirectedPoint();
                        nextHorzMarkerRight.Position = p.Y;
                        nextHorzMarkerRight.Direction = LineAggregator.DirectedPointDirection.OutRight;
                        // The matching point is next to the marker in the sorted list. Both points
                        // of a used pair are removed, so each edge is walked only once, and the
                        // higher index is removed first so the lower one keeps its position.
                        if (vertLine.Points.ContainsKey(nextHorzMarkerRight))
                        {
                            int index = vertLine.Points.IndexOfKey(nextHorzMarkerRight);
                            p.Y = vertLine.Points.Keys[index + 1].Position;
                            vertLine.Points.RemoveAt(index + 1);    // vertical line at horizontal position
                            vertLine.Points.RemoveAt(index);        // horizontal line at vertical position
                            goRight = false;
                        }
                        else
                        {
                            nextHorzMarkerRight.Direction = LineAggregator.DirectedPointDirection.OutLeft;
                            int index = vertLine.Points.IndexOfKey(nextHorzMarkerRight);
                            p.Y = vertLine.Points.Keys[index - 1].Position;
                            vertLine.Points.RemoveAt(index);        // horizontal line at vertical position
                            vertLine.Points.RemoveAt(index - 1);    // vertical line at horizontal position
                            goRight = true;
                        }
                    }
                    else
                    {
                        LineAggregator.DirectedPoint nextHorzMarkerRight = new LineAggregator.DirectedPoint();
                        nextHorzMarkerRight.Position = p.Y;
                        nextHorzMarkerRight.Direction = LineAggregator.DirectedPointDirection.OutLeft;
                        if (vertLine.Points.ContainsKey(nextHorzMarkerRight))
                        {
                            int index = vertLine.Points.IndexOfKey(nextHorzMarkerRight);
                            p.Y = vertLine.Points.Keys[index - 1].Position;
                            vertLine.Points.RemoveAt(index);        // horizontal line at vertical position
                            vertLine.Points.RemoveAt(index - 1);    // vertical line at horizontal position
                            goRight = true;
                        }
                        else
                        {
                            nextHorzMarkerRight.Direction = LineAggregator.DirectedPointDirection.OutRight;
                            int index = vertLine.Points.IndexOfKey(nextHorzMarkerRight);
                            p.Y = vertLine.Points.Keys[index + 1].Position;
                            vertLine.Points.RemoveAt(index + 1);    // vertical line at horizontal position
                            vertLine.Points.RemoveAt(index);        // horizontal line at vertical position
                            goRight = false;
                        }
                    }

                    // Remove empty aggregators, in case the polygon is done with them.
                    if (vertLine.Empty)
                        vertLines.Remove(p.X);

                    polygon.Add(p);

                    // Remove coordinate from horizontal line.
                    LineAggregator horizLine = horizLines[p.Y];
                    if (goRight)
                    {
                        LineAggregator.DirectedPoint nextVertMarkerDown = new LineAggregator.DirectedPoint();
                        nextVertMarkerDown.Position = p.X;
                        nextVertMarkerDown.Direction = LineAggregator.DirectedPointDirection.OutLeft;
                        if (horizLine.Points.ContainsKey(nextVertMarkerDown))
                        {
                            int index = horizLine.Points.IndexOfKey(nextVertMarkerDown);
                            p.X = horizLine.Points.Keys[index - 1].Position;
                            horizLine.Points.RemoveAt(index);       // vertical line at horizontal position
                            horizLine.Points.RemoveAt(index - 1);   // horizontal line at vertical position
                            goRight = true;
                        }
                        else
                        {
                            nextVertMarkerDown.Direction = LineAggregator.DirectedPointDirection.OutRight;
                            int index = horizLine.Points.IndexOfKey(nextVertMarkerDown);
                            p.X = horizLine.Points.Keys[index + 1].Position;
                            horizLine.Points.RemoveAt(index + 1);   // horizontal line at vertical position
                            horizLine.Points.RemoveAt(index);       // vertical line at horizontal position
                            goRight = false;
                        }
                    }
                    else
                    {
                        LineAggregator.DirectedPoint nextVertMarkerDown = new LineAggregator.DirectedPoint();
                        nextVertMarkerDown.Position = p.X;
                        nextVertMarkerDown.Direction = LineAggregator.DirectedPointDirection.OutRight;
                        if (horizLine.Points.ContainsKey(nextVertMarkerDown))
                        {
                            int index = horizLine.Points.IndexOfKey(nextVertMarkerDown);
                            p.X = horizLine.Points.Keys[index + 1].Position;
                            horizLine.Points.RemoveAt(index + 1);   // horizontal line at vertical position
                            horizLine.Points.RemoveAt(index);       // vertical line at horizontal position
                            goRight = false;
                        }
                        else
                        {
                            nextVertMarkerDown.Direction = LineAggregator.DirectedPointDirection.OutLeft;
                            int index = horizLine.Points.IndexOfKey(nextVertMarkerDown);
                            p.X = horizLine.Points.Keys[index - 1].Position;
                            horizLine.Points.RemoveAt(index);       // vertical line at horizontal position
                            horizLine.Points.RemoveAt(index - 1);   // horizontal line at vertical position
                            goRight = true;
                        }
                    }

                    // Remove empty aggregators, in case the polygon is done with them.
                    if (horizLine.Empty)
                        horizLines.Remove(p.Y);

                    // Break out once the polygon is closed.
                    if (p.X == polygon[0].X)
                        if (p.Y == polygon[0].Y)
                            break;
                }

                result.Add(polygon.ToArray());
            }

            return result.ToArray();
        }

        // Collect bounding boxes that need to be covered, grouped in horizontal and vertical lines
        private unsafe void CollectBoxes(uint nodeIndex, BoundingBox bbox, int ownerCode, Dictionary<int, LineAggregator> horizLines, Dictionary<int, LineAggregator> vertLines)
        {
            // Read node data.
            LineQuadtreeNode node = new LineQuadtreeNode();
            this._cacheManager.ReadTo(this._projectID, (uint)sizeof(LineQuadtreeNode) * nodeIndex, &node, (uint)sizeof(LineQuadtreeNode));

            if (node.UpperLeft == UInt32.MaxValue)
            {
                if (node.OwnerCode == ownerCode)
                {
                    // The east and west edges are normalised in the same way as in WestEdge and
                    // EastEdge, so edges from both sides of the date line fall onto the same keys.
                    int w = this.WestEdge(bbox);
                    int e = this.EastEdge(bbox);

                    // Add the edges of the box to the aggregated lines.
                    if (!horizLines.ContainsKey(bbox.North))
                        horizLines.Add(bbox.North, new LineAggregator());
                    if (!horizLines.ContainsKey(bbox.South))
                        horizLines.Add(bbox.South, new LineAggregator());
                    if (!vertLines.ContainsKey(w))
                        vertLines.Add(w, new LineAggregator());
                    if (!vertLines.ContainsKey(e))
                        vertLines.Add(e, new LineAggregator());
                    // The edges run counter-clockwise: west edge south to north, top edge west to
                    // east, east edge north to south, bottom edge east to west. A neighbouring box
                    // produces the same edge reversed, and AddLineSegment cancels the pair.
                    vertLines[w].AddLineSegment(bbox.South, bbox.North);
                    horizLines[bbox.North].AddLineSegment(w, e);
                    vertLines[e].AddLineSegment(bbox.North, bbox.South);
                    horizLines[bbox.South].AddLineSegment(e, w);

                    //  Remove aggregator if it turned empty.
                    if (horizLines[bbox.North].Empty)
                        horizLines.Remove(bbox.North);
                    if (horizLines[bbox.South].Empty)
                        horizLines.Remove(bbox.South);
                    if (vertLines[w].Empty)
                        vertLines.Remove(w);
                    if (vertLines[e].Empty)
                        vertLines.Remove(e);
                }
                return;
            }

            int west = bbox.West;
            int east = bbox.East;
            if (bbox.SmallerFromBack)
            {
                west = bbox.BackWest;
                east = bbox.BackEast;
            }
            // Recursive call to node childs
            BoundingBox bboxUL = new BoundingBox(west, bbox.LatCenter, bbox.LongCenter, bbox.North);
            this.CollectBoxes(node.UpperLeft, bboxUL, ownerCode, horizLines, vertLines);

            BoundingBox bboxUR = new BoundingBox(bbox.LongCenter, bbox.LatCenter, east, bbox.North);
            this.CollectBoxes(node.UpperRight, bboxUR, ownerCode, horizLines, vertLines);

            BoundingBox bboxLL = new BoundingBox(west, bbox.South, bbox.LongCenter, bbox.LatCenter);
            this.CollectBoxes(node.LowerLeft, bboxLL, ownerCode, horizLines, vertLines);

            BoundingBox bboxLR = new BoundingBox(bbox.LongCenter, bbox.South, east, bbox.LatCenter);
            this.CollectBoxes(node.LowerRight, bboxLR, ownerCode, horizLines, vertLines);
        }

        /// <summary>
        /// Glättet den Quadtree, wird das umgebende Objekt von 3 oder 4 Children umschlossen,
        /// wird der OwnerCode der Node auf den die Children umschließenden OwnerCode gesetzt, welcher die Children ersetzt
        /// </summary>
        public void SmoothOut()
        {
            // This runs bottom-up. Afterwards, empty leaves whose siblings are owned by one owner
            // at least three times carry that owner, which closes small gaps before the outline
            // is traced.
            this.SmoothOut(this._root);
        }

        // Processing of tree
        private unsafe int SmoothOut(uint nodeIndex)
        {
            // Read node data.
            LineQuadtreeNode node = new LineQuadtreeNode();
            this._cacheManager.ReadTo(this._projectID, (uint)sizeof(LineQuadtreeNode) * nodeIndex, &node, (uint)sizeof(LineQuadtreeNode));

            // Leaf node? Return, there is nothing to do here.
            if (node.UpperLeft == UInt32.MaxValue)
                return node.OwnerCode;

            // Determine states of child nodes.
            int[] owners = new int[4];
            // All four children are processed first, so each value here is either a leaf owner or
            // the common owner of a fully uniform subtree.
            owners[0] = this.SmoothOut(node.UpperLeft);
            owners[1] = this.SmoothOut(node.UpperRight);
            owners[2] = this.SmoothOut(node.LowerLeft);
            owners[3] = this.SmoothOut(node.LowerRight);

            // Count the owners of the child nodes.
            Dictionary<int, int> colorCounts = new Dictionary<int, int>();
            for (int c = 0; c < 4; c++)
            {
                if (owners[c] != Int32.MinValue)
                {
                    if (colorCounts.ContainsKey(owners[c]))
                        colorCounts[owners[c]]++;
                    else
                        colorCounts[owners[c]] = 1;
                }
            }

            // If no child has an owner, there is nothing to push down.
            if (colorCounts.Count == 0)
                return Int32.MinValue;

            // And determine which is best.
            int bestColor = Int32.MinValue;
            int bestCount = 0;
            foreach (KeyValuePair<int, int> pair in colorCounts)
            {
                // Only a strictly larger count replaces the current best, so on a tie the owner
                // reached first in the dictionary's enumeration wins.
                if (pair.Value > bestCount)
                {
                    bestColor = pair.Key;
                    bestCount = pair.Value;
                }
            }

            // Push down color only when three or four children are enclosed by it.
            if (bestCount < 3)
                return Int32.MinValue;

            // Push down color.
            if (owners[0] == Int32.MinValue)
            {
                owners[0] = bestColor;
                this.SmoothOut_Push(node.UpperLeft, bestColor);
            }
            if (owners[1] == Int32.MinValue)
            {
                owners[1] = bestColor;
                this.SmoothOut_Push(node.UpperRight, bestColor);
            }
            if (owners[2] == Int32.MinValue)
            {
                owners[2] = bestColor;
                this.SmoothOut_Push(node.LowerLeft, bestColor);
            }
            if (owners[3] == Int32.MinValue)
            {
                owners[3] = bestColor;
                this.SmoothOut_Push(node.LowerRight, bestColor);
            }

            // If each color matches this...
            if (owners[0] == bestColor && owners[1] == bestColor &&
                owners[2] == bestColor && owners[3] == bestColor)
            {
                // ... pop back up the common owner.
                return bestColor;
            }

            // Return invalid color.
            return Int32.MinValue;
        }

        // Push down color of child nodes.
        private unsafe void SmoothOut_Push(uint nodeIndex, int bestColor)
        {
            LineQuadtreeNode node = new LineQuadtreeNode();
            this._cacheManager.ReadTo(this._projectID, (uint)sizeof(LineQuadtreeNode) * nodeIndex, &node, (uint)sizeof(LineQuadtreeNode));

            // Inner nodes and leaves that already have an owner are never overwritten here.
            if (node.UpperLeft != UInt32.MaxValue)
                return;

            if (node.OwnerCode != Int32.MinValue)
                return;

            node.OwnerCode = bestColor;
            this._cacheManager.WriteFrom(this._projectID, (uint)sizeof(LineQuadtreeNode) * nodeIndex, &node, (uint)sizeof(LineQuadtreeNode));
        }

        /// <summary>
        /// Sammelt die Anfangs- und Endpunkte der Kanten auf einer horizontalen oder vertikalen Linie
        /// </summary>
        private class LineAggregator
        {
            /// <summary>
            /// Constructor
            /// </summary>
            public LineAggregator()
            {
                Points = new SortedList<DirectedPoint, bool>();
            }

            /// <summary>
            /// Adds a line segment to a single horizontal or vertical line in the aggregator
            /// if there is no line segment at this position (covered and now uncovered when the this line segment would be added),
            /// removes otherwise
            /// </summary>
            /// <param name="from">
            /// Geographical beginning
            /// Depending on which aggregator this is added to this can reference a latitude or longitude
            /// </param>
            /// <param name="to">
            /// Geographical ending
            /// Depending on which aggregator this is added to this can reference a latitude or longitude
            /// </param>
            public void AddLineSegment(int from, int to)
            {
                // The direction follows the order of the arguments. from < to records a start
                // pointing right and an end arriving from the left. Otherwise it records a start
                // pointing left and an end arriving from the right.
                if (from < to)
                {
                    DirectedPoint dirFrom = new DirectedPoint();
                    dirFrom.Position = from;
                    dirFrom.Direction = DirectedPointDirection.OutRight;
                    // Adding a point that compares equal to one already present removes both. This
                    // is how an edge shared by two boxes disappears. For example, one box adds
                    // OutLeft at the north end of a shared edge, and the neighbour adds InLeft at
                    // the same position; the two compare equal.
                    if (Points.ContainsKey(dirFrom))
                    {
                        this.Points.Remove(dirFrom);
                    }
                    else
                    {
                        this.Points.Add(dirFrom, false);
                    }
                    DirectedPoint dirTo = new DirectedPoint();
                    dirTo.Position = to;
                    dirTo.Direction = DirectedPointDirection.InLeft;
                    if (Points.ContainsKey(dirTo))
                    {
                        this.Points.Remove(dirTo);
                    }
                    else
                    {
                        this.Points.Add(dirTo, false);
                    }
                }
                else
                {
                    DirectedPoint dirFrom = new DirectedPoint();
                    dirFrom.Position = from;
                    dirFrom.Direction = DirectedPointDirection.OutLeft;
                    if (Points.ContainsKey(dirFrom))
                    {
                        this.Points.Remove(dirFrom);
                    }
                    else
                    {
                        this.Points.Add(dirFrom, false);
                    }
                    DirectedPoint dirTo = new DirectedPoint();
                    dirTo.Position = to;
                    dirTo.Direction = DirectedPointDirection.InRight;
                    if (Points.ContainsKey(dirTo))
                    {
                        this.Points.Remove(dirTo);
                    }
                    else
                    {
                        this.Points.Add(dirTo, false);
                    }
                }
            }

            /// <summary>
            /// Determines if this aggregator is empty
            /// </summary>
            public bool Empty
            {
                get
                {
                    return Points.Count == 0;
                }
            }

            /// <summary>
            /// Ensures that the points alternate between OutRight and OutLeft
            /// </summary>
            public void CleanUp()
            {
                bool isOut = true;
                // The list is copied before it is cleared, because the loop rebuilds Points from
                // the copy in sorted order.
                SortedList<DirectedPoint, bool> clone = new SortedList<DirectedPoint, bool>(this.Points);
                Points.Clear();
                foreach (DirectedPoint p in clone.Keys)
                {
                    DirectedPoint r = p;
                    // The first point of the sorted line becomes OutRight, the second OutLeft, and
                    // so on. Consecutive pairs are then the runs of the border line that the
                    // tracing in GetOutline pairs up.
                    if (isOut)
                    {
                        r.Direction = DirectedPointDirection.OutRight;
                    }
                    else
                    {
                        r.Direction = DirectedPointDirection.OutLeft;
                    }

                    this.Points.Add(r, false);
                    isOut = !isOut;
                }
            }

            public SortedList<DirectedPoint, bool> Points;

            /// <summary>
            /// Identifies a beginning or end on a point on a line
            /// </summary>
            public struct DirectedPoint : IComparable<DirectedPoint>, IEquatable<DirectedPoint>
            {
                /// <summary>
                /// If the aggregator this point is used in is a horizontal one, this is
                /// a longitude. If it is a vertical one, this is a latitude.
                /// </summary>
                public int Position;
                public DirectedPointDirection Direction;

                /// <summary>
                /// Compares two directed points
                /// </summary>
                /// <param name="other">The other DirectedPoint</param>
                /// <returns>
                /// Zero if this equals other
                /// Lower than zero if this has an out-left or is lower than other
                /// Grater than zero if this has in-right or is greater than other
                /// </returns>
                public int CompareTo(DirectedPoint other)
                {
                    // Points are ordered first by position. At equal positions, only OutLeft
                    // against OutRight, and InRight against InLeft, count as different. Every
                    // other pair of directions counts as equal, so one position holds at most two
                    // keys.
                    if (this.Position != other.Position)
                    {
                        return this.Position.CompareTo(other.Position);
                    }
                    else
                    {
                        if (this.Direction == other.Direction)
                        {
                            return 0;
                        }

                        if (this.Direction == DirectedPointDirection.OutLeft && other.Direction != DirectedPointDirection.OutRight)
                            return 0;
                        if (this.Direction == DirectedPointDirection.InRight && other.Direction != DirectedPointDirection.InLeft)
                            return 0;

                        if (this.Direction == DirectedPointDirection.OutRight && other.Direction != DirectedPointDirection.OutLeft)
                            return 0;
                        if (this.Direction == DirectedPointDirection.InLeft && other.Direction != DirectedPointDirection.InRight)
                            return 0;

                        // For the two distinguishable pairs, the enum order decides: OutLeft
                        // before OutRight, and InRight before InLeft.
                        return this.Direction.CompareTo(other.Direction);
                    }
                }

                /// <summary>
                /// Compares this DirectedPoint with another
                /// </summary>
                /// <param name="other">The other one</param>
                /// <returns>True if this and other refer to an identical point with identical direction.</returns>
                public bool Equals(DirectedPoint other)
                {
                    // Equality is based on the same loose comparison, so points with different
                    // directions can be equal.
                    return this.CompareTo(other) == 0;
                }
            }

            /// <summary>
            /// Defines the direction a point is directed to
            /// </summary>
            /// <remarks>
            /// Left should be interpreted as minus from the given coordinate, Right as plus.
            /// </remarks>
            public enum DirectedPointDirection : byte
            {
                /// <summary>
                /// Direction to smaller values than the given one. This is an beginning of a line.
                /// </summary>
                OutLeft,

                /// <summary>
                /// The ending of a line, which began in larger values than the given coordinate.
                /// </summary>
                InRight,

                /// <summary>
                /// The beginning of a line.
                /// </summary>
                OutRight,

                /// <summary>
                /// The ending of a line, which began in smaller coordinates than the given one.
                /// </summary>
                InLeft
            }
        }

        #region Variablen
        /// <summary>
        /// Wurzelknotenindex
        /// </summary>
        private uint _root;

        /// <summary>
        /// <see cref="CacheManager" /> zur Verwaltung der Quadtree-Knoten im temporären Projektcache
        /// </summary>
        private CacheManager _cacheManager;

        /// <summary>
        /// temporär verwendeter Projektindex im <see cref="CacheManager" />
        /// </summary>
        private int _projectID;

        /// <summary>
        /// Index des nächsten freien Knotens im temporären Projektcache. Es kann immer nur bis zum höchsten Knotenindex + 1 inkrementiert werden.
        /// </summary>
        private uint _nextFreeIndex;

        /// <summary>
        /// minimal auflösbare Länge
        /// </summary>
        private int MINIMAL_RESOLUTION = 1000;

        /// <summary>
        /// Welt-Bounding-Box des Quadtrees
        /// </summary>
        private BoundingBox _bbox;

        private bool _disposed;
        #endregion

        #region Subclasses
        /// <summary>
        /// Quadtree-Struktur
        /// </summary>
        private struct LineQuadtreeNode
        {
            /// <summary>
            /// Int32.MinValue means the cell has no owner.
            /// </summary>
            public int OwnerCode;
            /// <summary>
            /// UInt32.MaxValue in UpperLeft marks a leaf. The code checks only this field and
            /// always sets all four children together.
            /// </summary>
            public UInt32 UpperLeft;
            public UInt32 UpperRight;
            public UInt32 LowerLeft;
            public UInt32 LowerRight;
        }
        #endregion

    }
}
