/*
 * Draws a comparison chart of how much objective potential two districts gather as distance grows
 * from each central member, and names district owners after objects of other layers. The chart
 * method walks the distance graph outward from the central member and adds each member's weighted,
 * column-normalised potential as it is reached. Both districts share one distance scale and one
 * potential scale so that their filled polygons overlap on the same axes. Auto-naming first keeps
 * the current names of unselected owners. It then takes names from the given name layers in order,
 * makes clashing names unique, and gives generated names to owners still left unnamed. All work
 * runs inside a layer transaction that is rolled back and rethrown on an exception.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.District
{
    partial class DistrictLayer : IDistrictLayer
    {
        /// <summary>
        /// Returns a 24-bit bitmap with one filled curve per district: x is path distance from the
        /// central member and y is accumulated potential. A key of -1 for either district skips its
        /// curve. The out values report the shared distance scale, the larger raw objective sums of
        /// the two districts, and the drive-time flag from the last CalcDistances call.
        /// </summary>
        public Bitmap CreateComparingDistanceChart(IDistrictLayer compareLayer, int compareKey, int compareCentralMemberKey, int ownerKey, int centralMemberKey, Size bitmapSize, Color backgroundColor, Color ownerColor, Color compareOwnerColor, out double maximumDistance, out double[] maximumPotentials, out bool isDriveTime)
        {
            // A read-only transaction that holds the read locks on this layer and, when used, on
            // the compare layer until the finally block commits it.
            Transaction ta = _layer.StartAndGetTransaction(null);
            try
            {
                // Arrays keep at least one slot, so index 0 can count members when a layer has no
                // objective columns.
                maximumPotentials = new double[Math.Max(ObjectiveColumnCount, 1)];
                // Sized for the larger column count of the two layers, because the compare loop
                // indexes it by the compare layer's own columns.
                double[] compareMaximumPotentials = new double[Math.Max(Math.Max(ObjectiveColumnCount, compareLayer is DistrictLayer ? ((DistrictLayer) compareLayer)._objectiveColumns.Count : 0), 1)];
                for (int l = 0; l < maximumPotentials.Length; l++) {
                    maximumPotentials[l] = 0;
                    compareMaximumPotentials[l] = 0;
                }
                _layer.ReadLock(ta);
                // The graph's components are connected before any distance is computed, so the
                // walk below can reach members across separate parts of the graph.
                _distanceGraph.ConnectComponents();
                isDriveTime = false;
                double compareMaxDist = 0;
                double distance = 0;
                double centralityMeasure;

                // The distance reported by CalcDistances becomes the right end of this district's
                // curve.
                if (centralMemberKey != -1 && ownerKey != -1) {
                    CalcDistances(ownerKey, centralMemberKey, _distanceGraph.LengthUnit, out isDriveTime, out distance, out centralityMeasure);
                } else {
                    distance = 1;
                }
                // A zero or missing distance is replaced by 1 so the x scaling below never divides
                // by zero.
                if (distance == 0) {
                    distance = 1;
                }

                DistrictLayer compareLayerImpl = null;
                if (compareLayer != null && compareCentralMemberKey != -1 && compareKey != -1) {
                    compareLayerImpl = (DistrictLayer) compareLayer;
                    compareLayerImpl._layer.ReadLock(ta);
                    compareLayerImpl._distanceGraph.ConnectComponents();
                    // Runs after the owner's CalcDistances call, so isDriveTime reports the
                    // compare layer's value whenever a compare district is given.
                    compareLayerImpl.CalcDistances(compareKey, compareCentralMemberKey, compareLayerImpl._distanceGraph.LengthUnit, out isDriveTime, out compareMaxDist, out centralityMeasure);
                }
                if (compareMaxDist == 0) {
                    compareMaxDist = 1;
                }

                // Both curves divide by this common maximum, so the farther-reaching district
                // spans the full width. Example: distances 8 and 10 give maxDist 10, and the
                // nearer curve ends at 80% of the width.
                double maxDist = Math.Max(distance, compareMaxDist);
                double maxDistPot = 0;
                double compareMaxDistPot = 0;
                double[] pots = null;
                double[] comparePots = null;
                int[] sortedMemberKeys = null;
                int[] compareSortedMemberKeys = null;
                // Fills pots (indexed by unsorted object index) for this district's members and
                // sums them into maxDistPot, the district's total potential.
                if (ownerKey != -1 && centralMemberKey != -1) {
                    pots = new double[_layer.PhysicalObjectCount_Impl];
                    sortedMemberKeys = _memberColumn.OwnerLayer.GetMemberKeys(ownerKey);
                    for (int l = 0; l < sortedMemberKeys.Length; l++) {
                        // Member keys become unsorted indices, which index pots and the graph
                        // nodes. Sorting them lets the walk test membership with a binary search.
                        sortedMemberKeys[l] = _layer.GetUnsortedObjectIndex(sortedMemberKeys[l]);
                    }
                    Array.Sort(sortedMemberKeys);
                    foreach (int k in sortedMemberKeys) {
                        pots[k] = 0;
                        // With no objective columns, each member counts 1, so the curve shows the
                        // share of members reached and maximumPotentials[0] holds the member
                        // count.
                        if (_objectiveColumns.Count == 0) {
                            pots[k] = 1;
                            maximumPotentials[0]++;
                        } else {
                            for (int l = 0; l < _objectiveColumns.Count; l++) {
                                // Each column adds its weight times the member's share of the
                                // column total. Example: weight 2, value 50 and column sum 1000
                                // add 0.1 to the member's potential.
                                pots[k] += _objectiveColumns[l].Weight * (double)_objectiveColumns[l].Column.GetValueAsDecimal(k) / (double)_objectiveColumns[l].Column.ColumnSum;
                                // The raw value is summed separately, so maximumPotentials reports
                                // plain column totals for the district, not weighted shares.
                                maximumPotentials[l] += (double) _objectiveColumns[l].Column.GetValueAsDecimal(k);
                            }

                            // A member with a negative potential is clamped to 0, so the
                            // accumulated curve can only rise.
                            if (pots[k] < 0) pots[k] = 0;
                        }

                        maxDistPot += pots[k];
                    }
                }
                // Repeats the potential pass for the compare district, using that layer's own
                // columns, weights and index mapping.
                if (compareLayer != null && compareKey != -1 && compareCentralMemberKey != -1) {
                    comparePots = new double[compareLayerImpl._layer.PhysicalObjectCount_Impl];
                    compareSortedMemberKeys = compareLayerImpl._memberColumn.OwnerLayer.GetMemberKeys(compareKey);
                    for (int l = 0; l < compareSortedMemberKeys.Length; l++) {
                        compareSortedMemberKeys[l] = compareLayerImpl._layer.GetUnsortedObjectIndex(compareSortedMemberKeys[l]);
                    }
                    Array.Sort(compareSortedMemberKeys);
                    foreach (int k in compareSortedMemberKeys) {
                        comparePots[k] = 0;
                        if (compareLayerImpl._objectiveColumns.Count == 0) {
                            comparePots[k] = 1;
                            compareMaximumPotentials[0]++;
                        } else {
                            for (int l = 0; l < compareLayerImpl._objectiveColumns.Count; l++) {
                                comparePots[k] += compareLayerImpl._objectiveColumns[l].Weight * (double)compareLayerImpl._objectiveColumns[l].Column.GetValueAsDecimal(k) / (double)compareLayerImpl._objectiveColumns[l].Column.ColumnSum;
                                compareMaximumPotentials[l] += (double) compareLayerImpl._objectiveColumns[l].Column.GetValueAsDecimal(k);
                            }

                            if (comparePots[k] < 0) comparePots[k] = 0;
                        }

                        compareMaxDistPot += comparePots[k];
                    }
                }

                // One vertical scale for both curves: the district with the larger total reaches
                // the top edge, and the other stays below it.
                maxDistPot = Math.Max(maxDistPot, compareMaxDistPot);


                PointF[] polyPoints = null;
                if (ownerKey != -1 && centralMemberKey != -1)
                {
                    // Walks the distance graph from the central member with a priority queue keyed
                    // by accumulated path length, adding a polygon vertex each time a member of
                    // the district is expanded.
                    int startIndex = _layer.GetUnsortedObjectIndex(centralMemberKey);
                    PriorityQueue<float, int> queue = new PriorityQueue<float, int>(true);
                    Dictionary<int, bool> processed = new Dictionary<int, bool>();
                    int milestone = 0;
                    double val = 0.0;

                    queue.Enqueue(0f, startIndex);

                    List<PointF> polyPointList = new List<PointF>();
                    // The polygon starts at the bottom-left corner, which is zero distance and
                    // zero potential.
                    polyPointList.Add(new PointF(0f, bitmapSize.Height - 1));

                    while (queue.Count > 0)
                    {
                        KeyValuePair<float, int> item = queue.Dequeue();

                        // A node can be queued several times through different edges. Only its
                        // first dequeue is expanded, and later entries are ignored.
                        if (!processed.ContainsKey(item.Value))
                        {
                            processed[item.Value] = true;

                            if (Array.BinarySearch<int>(sortedMemberKeys, item.Value) >= 0)
                            {
                                milestone++;
                                val += pots[item.Value];

                                // Example with a 201×101 bitmap, maxDist 10 and maxDistPot 0.6: a
                                // member reached at distance 5 with running total 0.3 maps to x =
                                // 100 and y = 100 − 50 = 50.
                                PointF pt = new PointF((float)(item.Key / maxDist * (bitmapSize.Width - 1)), bitmapSize.Height - 1 - (float)(val / maxDistPot * (bitmapSize.Height - 1)));
                                polyPointList.Add(pt);
                            }

                            // The walk stops as soon as every member has been reached, so
                            // non-member nodes beyond the district are not explored.
                            if (milestone == sortedMemberKeys.Length)
                                break;

                            // Until the first member is found, each visited node adds a point on
                            // the baseline, which keeps the curve flat along the bottom edge.
                            if (milestone == 0) {
                                polyPointList.Add(new PointF((float) (item.Key / maxDist * (bitmapSize.Width - 1)), bitmapSize.Height - 1));
                            }

                            // Each edge gives a neighbour index and an edge length. Neighbours
                            // that are already expanded are not queued again.
                            foreach (KeyValuePair<int, float> next in _distanceGraph.GetEdges_Direct(item.Value))
                            {
                                if (!processed.ContainsKey(next.Key))
                                {
                                    queue.Enqueue(item.Key + next.Value, next.Key);
                                }
                            }
                        }
                    }

                    // Closes the polygon down to the baseline at this district's own distance, not
                    // at the shared maximum.
                    polyPointList.Add(new PointF((float)(distance / maxDist * (bitmapSize.Width - 1)), bitmapSize.Height - 1));
                    polyPoints = polyPointList.ToArray();
                }

                PointF[] polyPoints2 = null;
                // Same walk for the compare district on its own graph, scaled with the shared
                // maxDist and maxDistPot so both curves are comparable.
                if (compareLayer != null && compareKey != -1 && compareCentralMemberKey != -1)
                {
                    int startIndex = compareLayerImpl._layer.GetUnsortedObjectIndex(compareCentralMemberKey);
                    PriorityQueue<float, int> queue = new PriorityQueue<float, int>(true);
                    Dictionary<int, bool> processed = new Dictionary<int, bool>();
                    int milestone = 0;
                    double val = 0.0;

                    queue.Enqueue(0f, startIndex);

                    List<PointF> polyPointList = new List<PointF>();
                    polyPointList.Add(new PointF(0f, bitmapSize.Height - 1));

                    while (queue.Count > 0)
                    {
                        KeyValuePair<float, int> item = queue.Dequeue();

                        if (!processed.ContainsKey(item.Value))
                        {
                            processed[item.Value] = true;

                            if (Array.BinarySearch(compareSortedMemberKeys, item.Value) >= 0)
                            {
                                milestone++;
                                val += comparePots[item.Value];

                                PointF pt = new PointF((float)(item.Key / maxDist * (bitmapSize.Width - 1)), bitmapSize.Height - 1 - (float)(val / maxDistPot * (bitmapSize.Height - 1)));
                                polyPointList.Add(pt);
                            }

                            if (milestone == compareSortedMemberKeys.Length)
                                break;

                            if (milestone == 0) {
                                polyPointList.Add(new PointF((float) (item.Key / maxDist * (bitmapSize.Width - 1)), bitmapSize.Height - 1));
                            }

                            foreach (KeyValuePair<int, float> next in compareLayerImpl._distanceGraph.GetEdges_Direct(item.Value))
                            {
                                if (!processed.ContainsKey(next.Key))
                                {
                                    queue.Enqueue(item.Key + next.Value, next.Key);
                                }
                            }
                        }
                    }

                    // The compare curve is closed at its own distance, compareMaxDist.
                    polyPointList.Add(new PointF((float)(compareMaxDist / maxDist * (bitmapSize.Width - 1)), bitmapSize.Height - 1));
                    polyPoints2 = polyPointList.ToArray();
                }

                Bitmap bitmap = new Bitmap(bitmapSize.Width, bitmapSize.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                using (Graphics gfx = Graphics.FromImage(bitmap))
                {
                    gfx.Clear(backgroundColor);

                    if (polyPoints != null)
                    {
                        using (Brush brush = new SolidBrush(ownerColor))
                        {
                            // The owner curve is drawn first, so the compare curve is painted over
                            // it where the two overlap.
                            gfx.FillPolygon(brush, polyPoints);
                            gfx.DrawPolygon(Pens.Black, polyPoints);
                        }
                    }
                    if (polyPoints2 != null)
                    {
                        using (Brush brush2 = new SolidBrush(compareOwnerColor))
                        {
                            gfx.FillPolygon(brush2, polyPoints2);
                            gfx.DrawPolygon(Pens.Black, polyPoints2);
                        }
                    }

                    // Faint grid lines at the top edge and at quarter steps of height and width,
                    // drawn over both curves.
                    using (Pen pen = new Pen(Color.FromArgb(18, Color.Black)))
                    {
                        gfx.DrawLine(pen, 0, 0, bitmapSize.Width, 0);
                        gfx.DrawLine(pen, 0, 0.25f * (bitmapSize.Height - 1), bitmapSize.Width, 0.25f * (bitmapSize.Height - 1));
                        gfx.DrawLine(pen, 0, 0.50f * (bitmapSize.Height - 1), bitmapSize.Width, 0.50f * (bitmapSize.Height - 1));
                        gfx.DrawLine(pen, 0, 0.75f * (bitmapSize.Height - 1), bitmapSize.Width, 0.75f * (bitmapSize.Height - 1));
                        gfx.DrawLine(pen, 0.25f * (bitmapSize.Width - 1), 0, 0.25f * (bitmapSize.Width - 1), bitmapSize.Height);
                        gfx.DrawLine(pen, 0.50f * (bitmapSize.Width - 1), 0, 0.50f * (bitmapSize.Width - 1), bitmapSize.Height);
                        gfx.DrawLine(pen, 0.75f * (bitmapSize.Width - 1), 0, 0.75f * (bitmapSize.Width - 1), bitmapSize.Height);
                    }
                    // Thick black lines along the left and bottom edges form the axes.
                    using (Pen pen = new Pen(Color.Black, 3))
                    {
                        gfx.DrawLine(pen, 1, 0, 1, bitmapSize.Height);
                        gfx.DrawLine(pen, 0, bitmapSize.Height - 2, bitmapSize.Width, bitmapSize.Height - 2);
                    }
                }

                maximumDistance = maxDist;
                // Reports, per objective column, the larger raw total of the two districts. The
                // loop covers only the owner layer's slot count.
                if (compareLayer != null) {
                    for (int l = 0; l < maximumPotentials.Length; l++) {
                        if (compareMaximumPotentials[l] > maximumPotentials[l])
                            maximumPotentials[l] = compareMaximumPotentials[l];
                    }
                }

                return bitmap;
            }
            catch
            {
                // Any exception, including a failed cast of compareLayer, rolls the transaction
                // back and is rethrown.
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        public string OwnerNamePattern
        {
            // Returns the stored pattern. The setter makes sure it always contains at least one
            // '#'.
            get { return _ownerNamePattern; }
            set
            {
                _ownerNamePattern = value;
                // Appends a '#' placeholder when none is present. For example, "Area" becomes
                // "Area#", so the name inserted later is placed at the end.
                if (!_ownerNamePattern.Contains("#"))
                    _ownerNamePattern += '#';
            }
        }

        /// <summary>
        /// Renames district owners: the selected owners, or every owner when none is selected.
        /// nameLayers and nameColumnIDs are parallel arrays, and an earlier layer wins because
        /// owners already named are skipped by later ones.
        /// </summary>
        public void AutoNameOwners(ILayer[] nameLayers, int[] nameColumnIDs)
        {
            // A named write transaction spans every ID change below, so a failure rolls all the
            // renames back together.
            Transaction ta = _layer.StartAndGetTransaction("TA_DistrictAutoNameOwners");
            try {
                _layer.WriteLock(ta);

                Layer ownerLayer = (Layer) _memberColumn.OwnerLayer;
                // With no owner layer there is nothing to rename. The return still passes through
                // the finally block.
                if (ownerLayer == null)
                    return;

                Dictionary<int, string> ownerNames = new Dictionary<int, string>();
                int ownerCount = ownerLayer.ObjectCount;
                Column ownerIdCol = (Column)ownerLayer.IDColumn;

                // Unselected owners keep their current IDs by being entered in ownerNames as
                // already named. One selected owner is enough to turn off renaming of all owners.
                bool useAll = true;
                UserLayerView ownerLayerView = (UserLayerView)ownerLayer.CurrentUserView;

                for (int l = 0; l < ownerLayer.PhysicalObjectCount_Impl; l++)
                {
                    if (ownerLayer.IsDeletedOrGrouped_Impl(l))
                        continue;

                    if (ownerLayerView.IsSelected_Unsorted(l)) {
                        useAll = false;
                        continue;
                    }

                    int objKey = ownerLayer.UnsortedIndexToKey_Impl(l);
                    ownerNames[objKey] = (string) ownerIdCol[l];
                }

                // With nothing selected, every owner is renamed, so the kept names are dropped
                // again.
                if (useAll) {
                    ownerNames.Clear();
                }

                // Add names for remaining owners extracted from name layer(s)

                for (int i = 0; i < nameLayers.Length; i++)
                {
                    // Stops consulting further name layers once every owner has a name.
                    if (ownerNames.Count == ownerCount) // all owners are done...
                        break;
                    AutoNameOwners((Layer) nameLayers[i], nameColumnIDs[i], ownerNames, ta);
                }

                // Fix duplicate IDs

                Dictionary<string, bool> allIds = new Dictionary<string, bool>();

                // Records the IDs that stay in place and gives each owner being renamed a unique
                // temporary ID (its index plus "~~~"), so old names do not block the new ones.
                for (int l = 0; l < ownerLayer.PhysicalObjectCount_Impl; l++)
                {
                    if (ownerLayer.IsDeletedOrGrouped_Impl(l))
                        continue;

                    if (!useAll && !ownerLayerView.IsSelected_Unsorted(l)) {
                        allIds[(string) ownerIdCol[l]] = true;
                    }
                    else {
                        ownerIdCol.SetValue(l, l + "~~~", ta);
                    }
                }

                for (int l = 0; l < ownerLayer.PhysicalObjectCount_Impl; l++)
                {
                    if (ownerLayer.IsDeletedOrGrouped_Impl(l))
                        continue;

                    // Assigns the names taken from name layers to the owners being renamed. The
                    // kept names are all in allIds before this loop starts.
                    if (useAll || ownerLayerView.IsSelected_Unsorted(l)) {
                        int objKey = ownerLayer.UnsortedIndexToKey_Impl(l);
                        if (ownerNames.ContainsKey(objKey))
                        {
                            string ownerName = ownerNames[objKey];
                            if (allIds.ContainsKey(ownerName))
                            {
                                // A name that is already taken, for example two districts whose
                                // centres fall in the same town, goes through CreateUniqueID with
                                // a " (#)" suffix pattern.
                                ownerName = ownerLayer.CreateUniqueID(ownerName + " (#)");
                            }
                            ownerIdCol.SetValue(l, ownerName, ta);
                            // Each assigned name is recorded, so a later duplicate within this
                            // loop is also made unique.
                            allIds[ownerName] = true;
                        }
                    }
                }

                // If there are still any region without a name, create one.

                int unnamedLastCounter = 1;
                // Walks owners in sorted order and gives any renamed owner that no name layer
                // matched a generated name. The shared counter carries across the calls.
                for (int a = 0; a < ownerLayer.LogicalObjectCount_Impl; a++) {
                    if (!useAll && !ownerLayerView.IsSelected(a))
                        continue;
                    int objKey = ownerLayer.GetObjectKey(a);
                    if (!ownerNames.ContainsKey(objKey)) {
                        int objIndex = ownerLayer.SortedIndexToUnsortedIndex_Impl(a);
                        ownerIdCol.SetValue(objIndex, CreateNewOwnerName(allIds, true, ref unnamedLastCounter), ta);
                    }
                }
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Adds to ownerNames an entry for each unnamed owner whose area contains the centroid of a
        /// name-layer object, preferring the candidate closest to the owner's centroid. The name is
        /// the chosen object's formatted column value inserted into the pattern.
        /// </summary>
        private void AutoNameOwners(Layer nameLayer, int nameColumnID, Dictionary<int, string> ownerNames, Transaction ta)
        {
            // The name layer is read-locked under the caller's transaction, so the lock lasts
            // until that transaction ends.
            nameLayer.ReadLock(ta);

            // 1. pick the nameLayer geo that is really central inside each district

            Dictionary<int, int> ownerNameGeoIndices = new Dictionary<int, int>();

            Column nameLayerCol = (Column) nameLayer.GetColumnByID(nameColumnID);
            // An unknown column ID throws before any progress is started.
            if (nameLayerCol == null)
                throw new ArgumentException("Err_InvalidColumnID");

            // Anchors are indexed by sorted position. This index is what ownerNameGeoIndices
            // stores and what step 2 converts back to an unsorted index.
            Point[] nameAnchors = new Point[nameLayer.LogicalObjectCount_Impl];
            for (int i = 0; i < nameLayer.LogicalObjectCount_Impl; i++)
            {
                nameAnchors[i] = nameLayer.GetObjectCentroid(i);
            }

            Layer ownerLayer = (Layer) _memberColumn.OwnerLayer;
            Dictionary<int, Point> ownerCentroids = new Dictionary<int, Point>();

            // On a base layer, the members' own polygons are tested and each member is mapped to
            // its owner. Otherwise, the owner layer's polygons are tested directly.
            if (_layer.Type == LayerType.Base) {
                Progress progr = new Progress("Progress_DistrictAutoNameOwners", 0, _layer.PhysicalObjectCount_Impl, 0);
                progr.SetFormatArgs(new object[] { nameLayer.Name });
                EventProgressParam param = ((IProgress)_layer.Project.Backend).CreateProgress(progr);

                param.FireStart();

            try {
                for (int l = 0; l < _layer.PhysicalObjectCount_Impl; l++)
                {
                    param.FireStep(l);
                    // Cancelling throws TransactionCancelledException, which reaches the public
                    // method's catch and rolls back every rename.
                    if (param.Cancelled)
                        throw new TransactionCancelledException();

                    if (_layer.IsDeletedOrGrouped_Impl(l))
                        continue;

                    int ownerKey = _memberColumn.GetOwnerKey(l);

                    if (ownerKey < 0)
                        continue;
                    // Owners that are already named, whether kept or matched by an earlier name
                    // layer, are skipped.
                    if (ownerNames.ContainsKey(ownerKey))
                        continue;

                    int objectCount = nameAnchors.Length;
                    // The bounding box is a cheap first test. The polygon coordinates are loaded
                    // only once some anchor passes it.
                    var bbox = _layer.GetGeoObjectBox_Unsorted_Impl(l);

                    Point[][] coords = null;

                    for (int a = 0; a < objectCount; a++)
                    {
                        if (!bbox.Contains(nameAnchors[a]))
                            continue;

                        if (coords == null)
                            coords = _layer.GetGeoObject_Unsorted_Impl(l).GetCoords();

                        // if inside our member polygon...
                        bool insidePoly = false;
                        // Each ring that contains the point flips the flag. A point inside an
                        // outer ring and also inside a hole therefore counts as outside.
                        foreach (Point[] poly in coords) {
                            if (GeometryTools.PointInPolygon(nameAnchors[a], poly)) {
                                insidePoly = !insidePoly;
                            }
                        }

                        if (insidePoly) {
                            bool benchmarkObj = true;
                            // When the owner already has a candidate, the new anchor replaces it
                            // only if it lies strictly closer to the owner's centroid. A tie keeps
                            // the earlier one.
                            if (ownerNameGeoIndices.ContainsKey(ownerKey)) {
                                // get or calc owner centroid
                                if (!ownerCentroids.ContainsKey(ownerKey))
                                {
                                    ownerCentroids[ownerKey] = ownerLayer.GetGeoObjectCentroid_Unsorted_Impl(ownerLayer.GetUnsortedObjectIndex(ownerKey));
                                }
                                // ... and compare distances between member anchor and owner anchor
                                double innerDist1 = GeometryTools.GeoDistance(nameAnchors[ownerNameGeoIndices[ownerKey]], ownerCentroids[ownerKey]);
                                double innerDist2 = GeometryTools.GeoDistance(nameAnchors[a], ownerCentroids[ownerKey]);
                                benchmarkObj = innerDist1 > innerDist2;
                            }

                            // Either way, the search stops at the first anchor found inside this
                            // member, so each member offers at most one candidate: its
                            // lowest-index inside anchor.
                            if (!benchmarkObj)
                                break;

                            ownerNameGeoIndices[ownerKey] = a;
                            break;
                        }

                    }
                }
            } finally { param.FireReset(); }
            }
            else {
                // Owner-layer branch: the same test, run against the owners' own polygons.
                Progress progr = new Progress("Progress_DistrictAutoNameOwners", 0, ownerLayer.PhysicalObjectCount_Impl, 0);
                progr.SetFormatArgs(new object[] { nameLayer.Name });
                EventProgressParam param = ((IProgress)_layer.Project.Backend).CreateProgress(progr);

                param.FireStart();

            try {
                for (int l = 0; l < ownerLayer.PhysicalObjectCount_Impl; l++)
                {
                    param.FireStep(l);
                    if (param.Cancelled)
                        throw new TransactionCancelledException();

                    // The deleted or grouped test here uses ownerLayer with the owner's index.
                    if (ownerLayer.IsDeletedOrGrouped_Impl(l))
                        continue;

                    // The owner key comes straight from the owner layer, since each object here is
                    // itself an owner.
                    int ownerKey = ownerLayer.UnsortedIndexToKey_Impl(l);

                    if (ownerKey < 0)
                        continue;
                    if (ownerNames.ContainsKey(ownerKey))
                        continue;

                    int objectCount = nameAnchors.Length;
                    var bbox = ownerLayer.GetGeoObjectBox_Unsorted_Impl(l);

                    Point[][] coords = null;

                    for (int a = 0; a < objectCount; a++)
                    {
                        if (!bbox.Contains(nameAnchors[a]))
                            continue;

                        if (coords == null)
                            coords = ownerLayer.GetGeoObject_Unsorted_Impl(l).GetCoords();

                        // if inside our member polygon...
                        bool insidePoly = false;
                        foreach (Point[] poly in coords) {
                            if (GeometryTools.PointInPolygon(nameAnchors[a], poly)) {
                                insidePoly = !insidePoly;
                            }
                        }

                        if (insidePoly) {
                            bool benchmarkObj = true;
                            if (ownerNameGeoIndices.ContainsKey(ownerKey)) {
                                // get or calc owner centroid
                                if (!ownerCentroids.ContainsKey(ownerKey))
                                {
                                    ownerCentroids[ownerKey] = ownerLayer.GetGeoObjectCentroid_Unsorted_Impl(ownerLayer.GetUnsortedObjectIndex(ownerKey));
                                }
                                // ... and compare distances between member anchor and owner anchor
                                double innerDist1 = GeometryTools.GeoDistance(nameAnchors[ownerNameGeoIndices[ownerKey]], ownerCentroids[ownerKey]);
                                double innerDist2 = GeometryTools.GeoDistance(nameAnchors[a], ownerCentroids[ownerKey]);
                                benchmarkObj = innerDist1 > innerDist2;
                            }

                            // Unlike the base branch, the search goes on over all anchors, keeping
                            // whichever inside anchor is closest to the owner's centroid.
                            if (benchmarkObj)
                                ownerNameGeoIndices[ownerKey] = a;
                        }

                    }
                }
            } finally { param.FireReset(); }
            }

            // 2. copy name layer's ids into center members

            foreach (KeyValuePair<int, int> kv in ownerNameGeoIndices)
            {
                // The stored sorted index is converted back, because GetFormattedValue takes an
                // unsorted index. With the pattern "Area #" and the value "North", the name
                // becomes "Area North".
                int idx = nameLayer.SortedIndexToUnsortedIndex_Impl(kv.Value);
                ownerNames[kv.Key] = _ownerNamePattern.Replace("#", nameLayerCol.GetFormattedValue(idx));
            }
        }
    }
}
