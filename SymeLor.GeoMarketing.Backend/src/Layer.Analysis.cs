/*
 * Computes distances between the objects of this layer (the A side) and either the objects of a
 * location layer or the other objects of the same layer (the B side), then writes the results out.
 * InitDistanceSources chooses the pairing mode and the ID-sorted index orders, and
 * InitDistanceMatrix derives the B-side row names from those orders. RouteDistanceMatrix hands off
 * to an air-line or road-routing iterator that yields DistanceMatrixPair values grouped by A. Each
 * pair can then go to a result line layer through WriteToDistanceLayer and to a temporary binary
 * matrix file through WriteToDistanceMatrix. The iterators change the shared DistanceMatrixSources
 * object: they trim or rebuild its index orders and set ResultCount and VertexCount, but only once
 * enumeration starts, so a caller can read those values only after the first MoveNext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using System.IO;
using System.Drawing;
using System.Collections;

namespace SymeLor.GeoMarketing.Backend
{
    partial class Layer
    {
        #region IAnalysisProvider Members

        #region CalcDistanceMatrix

        /// <summary>
        /// Prepares writing into an existing result layer and returns its end-of-data write offset
        /// and the columns that receive the pair ID, the two names, the drive time and the
        /// distance. When resultLayer is null, every out column is null and nextGeoPos stays -1.
        /// </summary>
        private static void InitDistanceResultColumns(DistanceMatrixSettings settings, DistanceMatrixSources sources, Layer resultLayer,
            out long nextGeoPos, out Column targetId, out Column targetA, out Column targetB,
            out Column targetTime, out Column targetDistance)
        {
            // Stays -1 when the result layer is null or holds no live objects.
            nextGeoPos = -1;
            if (resultLayer != null)
            {
                // if the result layer is full of garbage, we write at the end of it
                for (int i = 0; i < resultLayer.PhysicalObjectCount_Impl; ++i)
                {
                    if (!resultLayer.IsDeletedOrGrouped_Impl(i))
                    {
                        long l1 = resultLayer.GetGeoObjectOffset_Unsorted_Impl(i);
                        // Tracks the end of the live object with the highest offset, so new
                        // objects are appended after it and skip deleted or grouped ones. Example:
                        // live objects at offset 0 with size 10 and at offset 10 with size 5 give
                        // nextGeoPos = 15.
                        if (l1 >= nextGeoPos)
                            nextGeoPos = l1 + resultLayer.GetGeoObjectSize_Unsorted_Impl(i);
                    }
                }

                // The ID text is NameA + " - " + NameB (see WriteToDistanceLayer), so the width is
                // the sum of both ID widths plus 3 for the separator. Example: widths 20 and 30
                // need 53. The width only grows and is never shrunk.
                targetId = resultLayer.IDColumn as Column;
                if (targetId != null)
                    targetId.Length = Math.Max(targetId.Length, sources.IdColumnA.Length + sources.IdColumnB.Length + 3);

                // The A and B name columns are widened to hold the full IDs of their source
                // columns, again only ever growing.
                targetA = resultLayer.GetColumnByID(settings.BaseNameColumnId) as Column;
                if (targetA != null)
                    targetA.Length = Math.Max(targetA.Length, sources.IdColumnA.Length);

                targetB = resultLayer.GetColumnByID(settings.LocationNameColumnId) as Column;
                if (targetB != null)
                    targetB.Length = Math.Max(targetB.Length, sources.IdColumnB.Length);

                // For road routing with fastest routes, the optimized column holds the drive time
                // and the dependent column holds the distance.
                if (settings.FastestRoutes && !settings.UseAirLineDistance)
                {
                    targetTime = resultLayer.GetColumnByID(settings.OptimizedDistanceColumnId) as Column;
                    targetDistance = resultLayer.GetColumnByID(settings.DependentDistanceColumnId) as Column;
                }
                else
                {
                    // For shortest road routes, and for every air-line run, the optimized column
                    // holds the distance. Air-line pairs carry an infinite drive time, so
                    // WriteToDistanceLayer never writes the dependent column in that case.
                    targetDistance = resultLayer.GetColumnByID(settings.OptimizedDistanceColumnId) as Column;
                    targetTime = resultLayer.GetColumnByID(settings.DependentDistanceColumnId) as Column;
                }
            }
            else
            {
                // All columns are null without a result layer, so WriteToDistanceLayer's null
                // checks skip every attribute write.
                targetId = targetA = targetB = targetTime = null;
                targetDistance = null;
            }
        }

        /// <summary>
        /// Turns a pair's route into a single-part line object, inserts it into the target layer
        /// and fills the attribute columns that are not null. It returns the new physical record
        /// number, or -1 when the repaired route has no parts or only one point, and in that case
        /// nothing is inserted.
        /// </summary>
        private int WriteToDistanceLayer(DistanceMatrixPair dmp, Layer target, Column targetId, Column targetDistance,
            Column targetTime, Column targetA, Column targetB, ref long nextGeoPos, Transaction ta)
        {
            UnboundGeoObject ugo = new UnboundGeoObject(new Point[][] { dmp.Route }, Point.Empty);
            ugo.Repair(LayerType.Lines);
            // The zero-distance routes built by the iterators are a two-point diagonal stub around
            // the location, so they pass this check.
            if (ugo.PartCount == 0 || ugo.TotalPointCount == 1)
            {
                // If the route is a single point, i.e. just the location itself, it is not valid!
                return -1;
            }
            // The centroid is computed before the insert so the stored object carries it.
            ugo.CalcCentroid(LayerType.Lines);
            // nextGeoPos is passed by reference so the insert can advance it for the next object
            // written in the same run.
            int physRecordNo = target.InsertGeoObject_Unsorted_Impl(ugo, ta, ref nextGeoPos);
            // The " - " separator is the reason for the +3 in InitDistanceResultColumns.
            if (targetId != null) targetId[physRecordNo] = dmp.NameA + " - " + dmp.NameB;
            if (targetA != null) targetA[physRecordNo] = dmp.NameA;
            if (targetB != null) targetB[physRecordNo] = dmp.NameB;
            if (targetDistance != null) targetDistance[physRecordNo] = dmp.Distance;
            // Air-line pairs carry float.PositiveInfinity as their drive time, and this check
            // leaves the time cell unwritten for them.
            if (targetTime != null && !float.IsInfinity(dmp.DriveTime)) targetTime[physRecordNo] = dmp.DriveTime;
            return physRecordNo;
        }

        /// <summary>
        /// Appends the pair to a temporary matrix file made of rows, one per A object. Each row is
        /// the A name written by BinaryWriter with its length prefix, followed by one block of N
        /// floats, or two blocks when road routing is used, where N is data.Names.Length. Pairs
        /// must arrive grouped by A: a change of SortedIndexA against previousLine starts a new row
        /// at the end of the stream. If the same A appeared again later, it would get a second row.
        /// </summary>
        private void WriteToDistanceMatrix(DistanceMatrixPair dmp, DistanceMatrixSettings settings, DistanceMatrixSources sources,
            DistanceMatrixData data, BinaryWriter bw, List<long> tempFilePositions, ref long tempFileLineStart, List<string> tfpNames,
            ref int previousLine)
        {
            int sortedIndexA = dmp.SortedIndexA; // now we need the sorted indices for writing
            int sortedIndexB = dmp.SortedIndexB;
            // In Within mode data.Names was reversed, so the B column index is mirrored to match.
            // Example: with N = 5, B index 1 becomes 5 - 1 - 1 = 3.
            if (sources.Mode == DistanceMatrixSources.RoutingMode.Within)
                sortedIndexB = data.Names.Length - sortedIndexB - 1; // reverse the order

            string nameA = dmp.NameA;
            // A new row is written only when the A index changes, so previousLine must start at a
            // value no A index can have.
            if (sortedIndexA != previousLine)
            {
                previousLine = sortedIndexA;

                // Rows are always appended at the end, because earlier cell writes may have left
                // the position in the middle of a row.
                bw.BaseStream.Position = bw.BaseStream.Length;
                tfpNames.Add(nameA);
                // tfpNames and tempFilePositions stay parallel: entry k holds the name and the
                // byte offset of row k's name string.
                tempFilePositions.Add(bw.BaseStream.Position);
                bw.Write(nameA);

                // tempFileLineStart marks the first float cell of the row, just after the
                // length-prefixed name, and all cell offsets are relative to it.
                tempFileLineStart = bw.BaseStream.Position;
                // Every cell starts as +infinity, so A-B combinations the routing never yields
                // stay marked as unavailable.
                for (int i = 0; i < data.Names.Length; ++i)
                {
                    bw.Write(float.PositiveInfinity);
                    if (!settings.UseAirLineDistance)
                        bw.Write(float.PositiveInfinity);
                }
            }

            // DistancesCount counts pairs written, not matrix cells.
            ++data.DistancesCount;

            // write to matrix
            float convertedDistance = (float)UnitConverter.Convert(GeoLengthUnit.Kilometer, settings.ExportLengthUnit, dmp.Distance);
            // Air-line rows have a single block, so a cell sits at 4 bytes per float times the B
            // index.
            if (settings.UseAirLineDistance)
            {
                bw.BaseStream.Position = tempFileLineStart + 4 * sortedIndexB;
                bw.Write(convertedDistance);
            }
            else
                if (settings.FastestRoutes)
                {
                    // With fastest routes the first block holds drive times and the second holds
                    // distances.
                    bw.BaseStream.Position = tempFileLineStart + 4 * sortedIndexB;
                    bw.Write(dmp.DriveTime);

                    // The second block begins after N floats. Example: N = 3 and B index 2 put the
                    // time at offset 8 and the distance at 12 + 8 = 20 from the row start.
                    bw.BaseStream.Position = tempFileLineStart + 4 * data.Names.Length + 4 * sortedIndexB;
                    bw.Write(convertedDistance);
                }
                else
                {
                    // For shortest routes the blocks are swapped: distances first, then drive
                    // times.
                    bw.BaseStream.Position = tempFileLineStart + 4 * sortedIndexB;
                    bw.Write(convertedDistance);

                    bw.BaseStream.Position = tempFileLineStart + 4 * data.Names.Length + 4 * sortedIndexB;
                    bw.Write(dmp.DriveTime);
                }
        }

        #region Sources

        /// <summary>
        /// Decides which objects are paired and how. This layer is always the A side. Without a
        /// location layer, B is this same layer (Within). With one, OnlyNearestTarget gives
        /// Nearest, two resolved matching columns give Assigned, and otherwise every A is paired
        /// with every B (All). Both index orders list unsorted physical indices in ID-sorted order.
        /// </summary>
        private DistanceMatrixSources InitDistanceSources(DistanceMatrixSettings settings)
        {
            DistanceMatrixSources sources = new DistanceMatrixSources();

            Layer locLayer = _project.GetLayer(settings.LocationLayerKey) as Layer;
            Column matchingColumnA = null;
            Column matchingColumnB = null;
            if (locLayer != null)
            {
                // The location-side matching column comes from the location layer and the
                // base-side one from this layer. Both stay null without a location layer.
                matchingColumnA = locLayer.GetColumnByID(settings.MatchingColumnIdLocation) as Column;
                matchingColumnB = GetColumnByID(settings.MatchingColumnIdBase) as Column;
            }

            sources = new DistanceMatrixSources();

            // The A side always uses this layer's ID column and its base-side matching column.
            sources.LayerA = this;
            sources.IdColumnA = IDColumn as Column;
            sources.MatchColumnA = matchingColumnB;
            // With OnlySelected set, only selected objects are included, provided any are
            // selected.
            sources.IndexOrderA = GetSortedUnsortedIndices(settings.OnlySelected);

            // Within mode: B mirrors A so the layer is compared with itself.
            if (locLayer == null)
            {
                sources.Mode = DistanceMatrixSources.RoutingMode.Within;

                sources.LayerB = sources.LayerA;
                sources.IdColumnB = sources.IdColumnA;
                sources.MatchColumnB = sources.MatchColumnA;
                // The B order is a separate copy, because the Within iterators trim A and B
                // differently and must not alias one array.
                sources.IndexOrderB = new int[sources.IndexOrderA.Length];
                Array.Copy(sources.IndexOrderA, sources.IndexOrderB, sources.IndexOrderA.Length);
            }
            else
            {
                // The B side draws its ID, matching column and index order from the location
                // layer.
                sources.LayerB = locLayer;
                sources.IdColumnB = locLayer.IDColumn as Column;
                sources.MatchColumnB = matchingColumnA;
                sources.IndexOrderB = locLayer.GetSortedUnsortedIndices(settings.OnlySelected);

                Column idColB = locLayer.IDColumn as Column;
                // Nearest takes precedence over Assigned, so the matching columns are ignored when
                // OnlyNearestTarget is set.
                if (settings.OnlyNearestTarget)
                {
                    sources.Mode = DistanceMatrixSources.RoutingMode.Nearest;
                }
                else if (matchingColumnA != null && matchingColumnB != null)
                {
                    sources.Mode = DistanceMatrixSources.RoutingMode.Assigned;
                }
                else
                {
                    sources.Mode = DistanceMatrixSources.RoutingMode.All;
                }
            }
            return sources;
        }

        /// <summary>
        /// Builds the matrix metadata with one name per B object, in the same order as
        /// sources.IndexOrderB, and a zero distance count.
        /// </summary>
        private DistanceMatrixData InitDistanceMatrix(DistanceMatrixSources sources, string tempPath)
        {
            DistanceMatrixData data = new DistanceMatrixData();
            data.TempPath = tempPath;
            data.DistancesCount = 0;
            data.Transpose = false;
            data.Names = new string[sources.IndexOrderB.Length];
            for (int i = 0; i < data.Names.Length; ++i)
            {
                // IndexOrderB maps a sorted position to a physical record, so Names[i] is the ID
                // of the i-th B object in ID order.
                data.Names[i] = sources.IdColumnB[sources.IndexOrderB[i]].ToString(); // unsorted to sorted
            }

            // The reversed names pair with the mirrored B index in WriteToDistanceMatrix for
            // Within mode.
            if (sources.Mode == DistanceMatrixSources.RoutingMode.Within)
                Array.Reverse(data.Names);
            return data;
        }

        /// <summary>
        /// Returns unsorted physical indices in ascending ID-column order. If onlySelected is set
        /// and at least one object is selected, only the selected ones are returned. Otherwise
        /// every logical object is returned, including when onlySelected is set but nothing is
        /// selected. Example: IDs C, A, B at physical rows 0, 1, 2 give [1, 2, 0].
        /// </summary>
        private int[] GetSortedUnsortedIndices(bool onlySelected)
        {
            int idColIndex = -1;
            // Finds the first column flagged as the ID column, which is the sort key for the
            // resorted view.
            for (int i = 0; i < _columns.Count; ++i)
            {
                if (_columns[i].IsIDColumn)
                {
                    idColIndex = i;
                    break;
                }
            }

            UserLayerView userView = CurrentUserView as UserLayerView;
            // The resorted view maps each sorted position back to its unsorted physical index
            // through GetOriginalUnsortedIndex.
            ResortedLayerView sortedView = GetResortedLayerView(new int[] { idColIndex }) as ResortedLayerView;

            int[] order = null;
            List<int> olist = new List<int>();
            bool anySel = userView != null && userView.IsAnySelected();
            // Walking the sorted view and filtering by selection keeps the ID order among the
            // selected objects.
            if (onlySelected && anySel)
            {
                for (int i = 0; i < LogicalObjectCount_Impl; ++i)
                {
                    int unsortedIdx = sortedView.GetOriginalUnsortedIndex(i);
                    if (userView.IsSelected_Unsorted(unsortedIdx))
                        olist.Add(unsortedIdx);
                }
                order = olist.ToArray();
            }
            else
            {
                // Without filtering, the array has exactly LogicalObjectCount_Impl entries.
                order = new int[LogicalObjectCount_Impl];
                for (int i = 0; i < LogicalObjectCount_Impl; ++i)
                {
                    order[i] = sortedView.GetOriginalUnsortedIndex(i);
                }
            }
            return order;
        }

        #endregion Sources

        #region RouteDistanceMatrix

        /// <summary>
        /// Chooses the iterator for the distance kind (air line or road) and the pairing mode.
        /// Nothing runs until the returned sequence is enumerated, and each iterator changes the
        /// sources object it is given.
        /// </summary>
        private IEnumerable<DistanceMatrixPair> RouteDistanceMatrix(DistanceMatrixSettings settings, DistanceMatrixSources sources)
        {
            Layer locLayer = _project.GetLayer(settings.LocationLayerKey) as Layer;
            Column matchingColumnA = locLayer != null ? locLayer.GetColumnByID(settings.MatchingColumnIdLocation) as Column : null;

            // distance matrix - air line
            if (settings.UseAirLineDistance)
            {
                // Air-line variants take only the routing limit as the largest allowed distance.
                switch (sources.Mode)
                {
                    case DistanceMatrixSources.RoutingMode.Within:
                        return RouteDistanceMatrix_AirLine_WithinLayer(sources, settings.RoutingLimit);

                    case DistanceMatrixSources.RoutingMode.All:
                        return RouteDistanceMatrix_AirLine_AllLocations(sources, settings.RoutingLimit);

                    case DistanceMatrixSources.RoutingMode.Assigned:
                        return RouteDistanceMatrix_AirLine_AssignedLocation(sources, settings.RoutingLimit);

                    case DistanceMatrixSources.RoutingMode.Nearest:
                        return RouteDistanceMatrix_AirLine_NearestLocation(sources, settings.RoutingLimit);
                }
            }
            // distance matrix - road server
            else
            {
                // Road variants need the full settings for routing indices, the speed profile and
                // the snapping options.
                switch (sources.Mode)
                {
                    case DistanceMatrixSources.RoutingMode.Within:
                        return RouteDistanceMatrix_Road_WithinLayer(settings, sources);

                    case DistanceMatrixSources.RoutingMode.All:
                        return RouteDistanceMatrix_Road_AllLocations(settings, sources);

                    case DistanceMatrixSources.RoutingMode.Assigned:
                        return RouteDistanceMatrix_Road_AssignedLocation(settings, sources);

                    case DistanceMatrixSources.RoutingMode.Nearest:
                        return RouteDistanceMatrix_Road_NearestLocation(settings, sources);
                }
            }

            // Reached only for a mode value outside the four handled cases.
            return null;
        }

        /// <summary>
        /// Returns the position of the given column instance in _columns, compared by reference, or
        /// -1 when it is not there.
        /// </summary>
        private int IndexOf(Column col)
        {
            for (int i = 0; i < _columns.Count; ++i)
            {
                if (_columns[i] == col)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Yields each unordered pair of this layer's objects once, with their straight-line
        /// distance. A drops its last element and B drops its first, and the inner loop starts at
        /// i. Example: objects p, q, r, s give A = [p, q, r] and B = [q, r, s], which yields pq,
        /// pr, ps, qr, qs, rs, so 6 pairs = 4·3/2.
        /// </summary>
        private IEnumerable<DistanceMatrixPair> RouteDistanceMatrix_AirLine_WithinLayer(DistanceMatrixSources sources, float distanceLimit)
        {
            // We don't want to calculate (and return!) A to A (always zero) and we won't calculate B to y, as both points have been added already. That means:
            // 1: We remove the last entry in the indices list of A
            // 2: We remove the first entry in the indices list of B
            if (sources.IndexOrderA.Length > 0)
            {
                // With an empty order no trimming happens and the loops below yield nothing.
                int[] newIndicesA = new int[sources.IndexOrderA.Length - 1];
                Array.Copy(sources.IndexOrderA, newIndicesA, sources.IndexOrderA.Length - 1);
                sources.IndexOrderA = newIndicesA;
            }
            if (sources.IndexOrderB.Length > 0)
            {
                // B is shifted by one, so B position j is the original object j+1.
                int[] newIndicesB = new int[sources.IndexOrderB.Length - 1];
                Array.Copy(sources.IndexOrderB, 1, newIndicesB, 0, sources.IndexOrderB.Length - 1);
                sources.IndexOrderB = newIndicesB;
            }
            
            // and proceed as normal
            List<DistanceMatrixPair> results = new List<DistanceMatrixPair>();

            // Progress advances once per A object.
            Progress progress = new Progress("Progress_CalcRoutes", 0, sources.IndexOrderA.Length);
            EventProgressParam pp = _project.Backend.CreateProgress(progress);
            pp.FireStart();

            try
            {
                // All results are gathered before the first yield, so the distance work, any
                // cancellation exception and the progress reset happen during the first MoveNext.
                for (int i = 0; i < sources.IndexOrderA.Length; ++i)
                {
                    DistanceMatrixPair dmp = new DistanceMatrixPair();
                    dmp.UnsortedIndexA = sources.IndexOrderA[i];
                    dmp.SortedIndexA = i; // before call to ResortedLayerView
                    dmp.NameA = sources.IdColumnA[dmp.UnsortedIndexA].ToString();
                    Point ptA = GetGeoObjectCentroid_Unsorted_Impl(dmp.UnsortedIndexA);

                    // Starting at i skips the pairs already produced from the other side, because
                    // B position i is the object right after A position i.
                    for (int j = i; j < sources.IndexOrderB.Length; ++j)
                    {
                        dmp.UnsortedIndexB = sources.IndexOrderB[j];
                        dmp.SortedIndexB = j; // before call to ResortedLayerView
                        dmp.NameB = sources.IdColumnB[dmp.UnsortedIndexB].ToString();
                        Point ptB = GetGeoObjectCentroid_Unsorted_Impl(dmp.UnsortedIndexB);

                        // Both centroids come from this layer, since A and B are the same layer
                        // here.
                        dmp.Distance = GeometryTools.GeoDistance(ptA, ptB);
                        // Pairs farther than the limit are dropped entirely; a pair exactly at the
                        // limit is kept.
                        if (dmp.Distance > distanceLimit)
                            continue;
                        // Coincident points get a diagonal stub of two distinct points, one unit
                        // either side, so a zero-length route still becomes a valid line.
                        if (dmp.Distance == 0)
                        {
                            dmp.Route = new Point[] { new Point(ptA.X - 1, ptA.Y - 1), new Point(ptA.X + 1, ptA.Y + 1) };
                        }
                        else
                        {
                            dmp.Route = new Point[] { ptA, ptB };
                        }
                        dmp.LayerA = this;
                        dmp.LayerB = this;
                        // An infinite drive time marks the value as unavailable, and both writers
                        // leave it out.
                        dmp.DriveTime = float.PositiveInfinity;
                        results.Add(dmp);
                    }

                    // Cancellation is checked after each A row and aborts by exception; the
                    // finally block still resets the progress bar.
                    pp.FireStep(i);
                    if (pp.Cancelled)
                        throw new TransactionCancelledException();
                }
            }
            finally
            {
                // set progress bar back to 0%
                if (pp != null)
                    pp.FireReset();
            }

            // Each air-line route has exactly two vertices, so the vertex total is twice the
            // result count.
            sources.ResultCount = results.Count;
            sources.VertexCount = 2 * sources.ResultCount;
            foreach (DistanceMatrixPair dmp1 in results)
            {
                yield return dmp1;
            }
        }

        /// <summary>
        /// Yields every A-B combination within the distance limit, with straight-line distance. The
        /// pairs come out grouped by A in ascending sorted order, as WriteToDistanceMatrix
        /// requires, without a sort.
        /// </summary>
        private IEnumerable<DistanceMatrixPair> RouteDistanceMatrix_AirLine_AllLocations(DistanceMatrixSources sources, float distanceLimit)
        {
            // euclidean
            // create all object pairs
            // calc distance for 1 pair
            // if valid, write to results list
            // if not valid, dismiss
            List<DistanceMatrixPair> results = new List<DistanceMatrixPair>();

            Progress progress = new Progress("Progress_CalcRoutes", 0, sources.IndexOrderA.Length);
            EventProgressParam pp = _project.Backend.CreateProgress(progress);
            pp.FireStart();

            try
            {
                DistanceMatrixPair dmp = new DistanceMatrixPair();
                for (int i = 0; i < sources.IndexOrderA.Length; ++i)
                {
                    dmp.UnsortedIndexA = sources.IndexOrderA[i];
                    dmp.SortedIndexA = i; // before call to ResortedLayerView
                    dmp.NameA = sources.IdColumnA[dmp.UnsortedIndexA].ToString();
                    Point ptA = GetGeoObjectCentroid_Unsorted_Impl(dmp.UnsortedIndexA);

                    // Unlike Within, every B is visited for every A, including coincident objects.
                    for (int j = 0; j < sources.IndexOrderB.Length; ++j)
                    {
                        dmp.UnsortedIndexB = sources.IndexOrderB[j];
                        dmp.SortedIndexB = j; // before call to ResortedLayerView
                        dmp.NameB = sources.IdColumnB[dmp.UnsortedIndexB].ToString();
                        // B centroids come from the location layer, while A centroids come from
                        // this layer.
                        Point ptB = sources.LayerB.GetGeoObjectCentroid_Unsorted_Impl(dmp.UnsortedIndexB);

                        dmp.Distance = GeometryTools.GeoDistance(ptA, ptB);
                        if (dmp.Distance > distanceLimit)
                            continue;
                        if (dmp.Distance == 0f)
                        {
                            dmp.Route = new Point[] { new Point(ptA.X - 1, ptA.Y - 1), new Point(ptA.X + 1, ptA.Y + 1) };
                        }
                        else
                        {
                            dmp.Route = new Point[] { ptA, ptB };
                        }
                        dmp.LayerA = this;
                        dmp.LayerB = sources.LayerB;
                        dmp.DriveTime = float.PositiveInfinity;
                        results.Add(dmp);
                    }

                    pp.FireStep(i);
                    if (pp.Cancelled)
                        throw new TransactionCancelledException();
                }
            }
            finally
            {
                // set progress bar back to 0%
                if (pp != null)
                    pp.FireReset();
            }

            // The counts are set before the first yield, so they are readable after the first
            // MoveNext.
            sources.ResultCount = results.Count;
            sources.VertexCount = 2 * sources.ResultCount;
            foreach (DistanceMatrixPair dmp1 in results)
            {
                yield return dmp1;
            }
        }

        // this differs from All: there the target will appear multiple times!
        private IEnumerable<DistanceMatrixPair> RouteDistanceMatrix_AirLine_AssignedLocation(DistanceMatrixSources sources, float distanceLimit)
        {
            // euclidean
            // create all object pairs determined by A.col_x and B.col_y
            // calc distance for 1 pair
            // if valid, write to results list
            // if not valid, dismiss
            List<DistanceMatrixPair> results = new List<DistanceMatrixPair>();
            List<string> locationsX = new List<string>();

            // Pairs an A only with the B objects whose matching-column value equals its own. The
            // results are sorted before they are yielded.
            Progress progress = new Progress("Progress_CalcRoutes", 0, sources.IndexOrderA.Length);
            EventProgressParam pp = _project.Backend.CreateProgress(progress);
            pp.FireStart();

            try
            {
                DistanceMatrixPair dmp = new DistanceMatrixPair();
                for (int i = 0; i < sources.IndexOrderA.Length; ++i)
                {
                    dmp.UnsortedIndexA = sources.IndexOrderA[i];
                    dmp.SortedIndexA = i; // before call to ResortedLayerView
                    dmp.NameA = sources.IdColumnA[dmp.UnsortedIndexA].ToString();
                    Point ptA = GetGeoObjectCentroid_Unsorted_Impl(dmp.UnsortedIndexA);
                    // The A value is read once per A row from this layer's matching column.
                    object valA = sources.MatchColumnA[dmp.UnsortedIndexA];

                    for (int j = 0; j < sources.IndexOrderB.Length; ++j)
                    {
                        dmp.UnsortedIndexB = sources.IndexOrderB[j];
                        dmp.SortedIndexB = j; // before call to ResortedLayerView
                        object valB = sources.MatchColumnB[dmp.UnsortedIndexB];

                        // Two values match when both are null or when Equals holds. A null never
                        // matches a non-null value, and values of different types match only if
                        // their Equals allows it.
                        if (valA == null && valB == null || valA != null && valB != null && valA.Equals(valB))
                        {
                            dmp.NameB = sources.IdColumnB[dmp.UnsortedIndexB].ToString();
                            Point ptB = sources.LayerB.GetGeoObjectCentroid_Unsorted_Impl(dmp.UnsortedIndexB);

                            dmp.Distance = GeometryTools.GeoDistance(ptA, ptB);
                            if (dmp.Distance > distanceLimit)
                                continue;
                            if (dmp.Distance == 0f)
                            {
                                dmp.Route = new Point[] { new Point(ptA.X - 1, ptA.Y - 1), new Point(ptA.X + 1, ptA.Y + 1) };
                            }
                            else
                            {
                                dmp.Route = new Point[] { ptA, ptB };
                            }
                            dmp.LayerA = this;
                            dmp.LayerB = sources.LayerB;
                            dmp.DriveTime = float.PositiveInfinity;
                            results.Add(dmp);
                        }
                    }

                    pp.FireStep(i);
                    if (pp.Cancelled)
                        throw new TransactionCancelledException();
                }
            }
            finally
            {
                // set progress bar back to 0%
                if (pp != null)
                    pp.FireReset();
            }

            // results must be sorted by A also, so that the matrix gets filled right!
            results.Sort(CompareASortedBSorted);

            // Each route again has two vertices.
            sources.ResultCount = results.Count;
            sources.VertexCount = 2 * sources.ResultCount;
            foreach (DistanceMatrixPair dmp1 in results)
            {
                yield return dmp1;
            }
        }

        /// <summary>
        /// Yields at most one pair per A: the B whose centroid is strictly nearest and strictly
        /// below the limit. A objects without such a B are dropped. The index orders are compacted
        /// to the A and B objects actually used, and the yielded sorted indices refer to the
        /// compacted orders.
        /// </summary>
        private IEnumerable<DistanceMatrixPair> RouteDistanceMatrix_AirLine_NearestLocation(DistanceMatrixSources sources, float distanceLimit)
        {
            // We return 1 pair for each A, containing the P which was closest to A
            PartnerDistancePair[] nearest = new PartnerDistancePair[sources.IndexOrderA.Length];
            // The B positions are computed once in the original B order, so they stay indexed by
            // the old B positions after the rebuild.
            Point[] locPos = GetLocationPositions(sources.LayerB, sources.IndexOrderB);
            bool[] usedA = new bool[sources.IndexOrderA.Length];
            bool[] usedB = new bool[sources.IndexOrderB.Length];
            // Maps a compacted A index to its original A index. Keys are handed out in increasing
            // order, so key k is the k-th A that found a partner.
            Dictionary<int, int> oldSortedIndicesA = new Dictionary<int, int>(); // new index -> old index
            
            Progress progress = new Progress("Progress_CalcRoutes", 0, sources.IndexOrderA.Length);
            EventProgressParam pp = _project.Backend.CreateProgress(progress);
            pp.FireStart();

            try
            {
                for (int i = 0; i < sources.IndexOrderA.Length; ++i)
                {
                    Point ptA = GetGeoObjectCentroid_Unsorted_Impl(sources.IndexOrderA[i]);
                    // Partner -1 with infinite distance marks an A that has found no B yet.
                    nearest[i].Partner = -1;
                    nearest[i].Distance = float.PositiveInfinity;

                    for (int j = 0; j < sources.IndexOrderB.Length; ++j)
                    {
                        Point ptB = locPos[j];
                        float distance = GeometryTools.GeoDistance(ptA, ptB);
                        // The strict comparison keeps the first B on ties, and a B exactly at the
                        // limit is never chosen.
                        if (distance < nearest[i].Distance && distance < distanceLimit)
                        {
                            nearest[i].Partner = j;
                            nearest[i].Distance = distance;
                        }
                    }

                    // Only A objects with a partner are recorded; a B can be the partner of
                    // several A objects.
                    if (nearest[i].Partner >= 0)
                    {
                        usedA[i] = true;
                        oldSortedIndicesA.Add(oldSortedIndicesA.Count, i);
                        usedB[nearest[i].Partner] = true;
                    }

                    pp.FireStep(i);
                    if (pp.Cancelled)
                        throw new TransactionCancelledException();
                }
            }
            finally
            {
                // set progress bar back to 0%
                if (pp != null)
                    pp.FireReset();
            }

            // remove all outlaws from source lists and update the order arrays
            sources.RebuildIndexOrderA(usedA);
            // replacementB maps an old B index to its position in the compacted B order, as used
            // below. The A rebuild's return value is not needed because oldSortedIndicesA already
            // holds that mapping.
            int[] replacementB = sources.RebuildIndexOrderB(usedB);

            // route from each A to its nearest B
            List<DistanceMatrixPair> results = new List<DistanceMatrixPair>();
            // After the rebuild, i runs over the compacted A order only.
            for (int i = 0; i < sources.IndexOrderA.Length; ++i)
            {
                DistanceMatrixPair dmp = new DistanceMatrixPair();
                dmp.SortedIndexA = i;
                dmp.UnsortedIndexA = sources.IndexOrderA[i];
                dmp.NameA = sources.IdColumnA[dmp.UnsortedIndexA].ToString();

                // The compacted A index is turned back into the original index, because nearest
                // was filled in the original order.
                int oldSortedIdxOfA = oldSortedIndicesA[i];
                int nearestIdxOfB = nearest[oldSortedIdxOfA].Partner;
                // The partner's old B index is converted into the compacted order for the matrix
                // column.
                dmp.SortedIndexB = replacementB[nearestIdxOfB];
                dmp.UnsortedIndexB = sources.IndexOrderB[dmp.SortedIndexB];
                dmp.NameB = sources.IdColumnB[dmp.UnsortedIndexB].ToString();
                dmp.Distance = nearest[oldSortedIdxOfA].Distance;

                if (dmp.Distance > distanceLimit)
                    continue;

                Point ptA = GetGeoObjectCentroid_Unsorted_Impl(sources.IndexOrderA[i]);
                if (dmp.Distance == 0)
                {
                    dmp.Route = new Point[] { new Point(ptA.X - 1, ptA.Y - 1), new Point(ptA.X + 1, ptA.Y + 1) };
                }
                else
                {
                    // locPos is indexed by the old B position, so nearestIdxOfB is used here
                    // without conversion.
                    dmp.Route = new Point[] { ptA, locPos[nearestIdxOfB] };
                }
                dmp.LayerA = this;
                dmp.LayerB = sources.LayerB;
                dmp.DriveTime = float.PositiveInfinity;
                results.Add(dmp);
            }

            // Every route here has two vertices as well.
            sources.ResultCount = results.Count;
            sources.VertexCount = 2 * sources.ResultCount;
            foreach (DistanceMatrixPair dmp1 in results)
            {
                yield return dmp1;
            }
        }

        /// <summary>
        /// Returns the centroid of each listed object in the given order. Deleted or grouped
        /// objects keep the default Point value.
        /// </summary>
        private static Point[] GetLocationPositions(Layer layer, int[] indices)
        {
            Point[] pts = new Point[indices.Length];
            for (int i = 0; i < indices.Length; ++i)
            {
                // Skipping these avoids reading centroids of objects that are no longer live.
                if (!layer.IsDeletedOrGrouped_Impl(indices[i]))
                    pts[i] = layer.GetGeoObjectCentroid_Unsorted_Impl(indices[i]);
            }
            return pts;
        }

        /// <summary>
        /// The road-network counterpart of the air-line Within case. The same trimming keeps each
        /// unordered pair once. The network is routed once per B location towards all A customers,
        /// and only the combinations with A index ≤ B index are kept. Route vertices are pooled in
        /// a cached list and copied into each pair just before it is yielded.
        /// </summary>
        private IEnumerable<DistanceMatrixPair> RouteDistanceMatrix_Road_WithinLayer(DistanceMatrixSettings settings, DistanceMatrixSources sources)
        {
            // We don't want to calculate (and return!) A to A (always zero) and we won't calculate B to y, as both points have been added already. That means:
            // 1: We remove the last entry in the indices list of A
            // 2: We remove the first entry in the indices list of B
            if (sources.IndexOrderA.Length > 0)
            {
                int[] newIndicesA = new int[sources.IndexOrderA.Length - 1];
                Array.Copy(sources.IndexOrderA, newIndicesA, sources.IndexOrderA.Length - 1);
                sources.IndexOrderA = newIndicesA;
            }
            if (sources.IndexOrderB.Length > 0)
            {
                int[] newIndicesB = new int[sources.IndexOrderB.Length - 1];
                Array.Copy(sources.IndexOrderB, 1, newIndicesB, 0, sources.IndexOrderB.Length - 1);
                sources.IndexOrderB = newIndicesB;
            }

            // and proceed as normal
            DistanceMatrixPair pair = new DistanceMatrixPair();
            // One pair value is reused and its fields are overwritten for every result.
            pair.LayerA = this;
            pair.LayerB = this;

            List<SnappedVertex> customers = new List<SnappedVertex>();
            List<SnappedVertex> locations = new List<SnappedVertex>();
            // Fills customers for the A objects and locations for the B objects, indexed like the
            // trimmed orders, each with a centroid and an optional road snap.
            SnapCustomersAndLocations(settings, sources, customers, locations);

            // The cached list lives until the iterator finishes or its enumerator is disposed, so
            // a consumer that stops early should dispose it (foreach does this).
            using (CachedList<Point> routes = new CachedList<Point>(Backend.CacheManager, null))
            {
                List<KeyValuePair<DistanceMatrixPair, PairOf<int>>> results =
                    new List<KeyValuePair<DistanceMatrixPair, PairOf<int>>>(); // arbitrary DMP, start value of its route subrange

                // The targets are the A customer centroids and their snaps, the same for every B
                // routing call.
                Point[] geoTo = new Point[sources.IndexOrderA.Length];
                RoutingIndex.RoadSnap?[] endSnaps = new RoutingIndex.RoadSnap?[geoTo.Length];
                for (int i = 0; i < geoTo.Length; ++i)
                {
                    geoTo[i] = customers[i].Centroid;
                    endSnaps[i] = customers[i].Snap;
                }
                // Output buffers for RoutedDistance, reused on every call: route vertices, the two
                // result values and the start-point numbers for each target.
                Point[][] vertices = new Point[geoTo.Length][];
                float[] result = new float[geoTo.Length];
                float[] otherResult = new float[geoTo.Length];
                int[] startPointNumbers = new int[geoTo.Length];
                // Progress advances once per B location, and the progress object is also handed to
                // the routing call.
                Progress progress = new Progress("Progress_CalcRoutes", 0, sources.IndexOrderB.Length, 1);
                EventProgressParam pp = _project.Backend.CreateProgress(progress);
                pp.FireStart();
                try
                {
                    // Cancellation is checked before each routing call.
                    for (int j = 0; j < sources.IndexOrderB.Length; ++j)
                    {
                        pp.FireStep(j);
                        if (pp.Cancelled)
                            throw new TransactionCancelledException();

                        pair.UnsortedIndexB = sources.IndexOrderB[j];
                        pair.SortedIndexB = j;
                        pair.NameB = sources.IdColumnB[pair.UnsortedIndexB].ToString();

                        // The fastest-route search runs only when a speed profile exceeding 10 is
                        // set, and only then are Hilbert codes computed for the start and end
                        // snaps.
                        bool calcFastestRoutes = settings.FastestRoutes && settings.SpeedProfile.MaximumSpeed > 10f;
                        // A single call routes from this B location to all A customers and fills
                        // the buffers in place.
                        _project.Backend.RoutedDistance(settings.RoutingIndices, new Point[] { locations[j].Centroid },
                            geoTo, settings.FastestRoutes, true, progress, vertices, settings.SpeedProfile, settings.RoutingLimit,
                            result, otherResult, startPointNumbers, settings.DrawRoutedLines, IsochronDirection.FromCenter, calcFastestRoutes,
                            Backend.CurrentTransaction, calcFastestRoutes ? GetHilbertCodes(locations[j].Snap, endSnaps) : null,
                            new RoutingIndex.RoadSnap?[] { locations[j].Snap }, endSnaps, settings.AddSnapDistance);

                        // only the pairs not seen before: each node of A up to the current node of B
                        for (int i = 0; i <= j && i < startPointNumbers.Length; ++i)
                        {
                            // A negative start-point number is treated as no result for that
                            // target.
                            if (startPointNumbers[i] < 0)
                                continue;

                            pair.UnsortedIndexA = sources.IndexOrderA[i];
                            pair.SortedIndexA = i;
                            pair.NameA = sources.IdColumnA[pair.UnsortedIndexA].ToString();

                            // If the target is the same as the start, this indicates zero distance
                            Point tst = locations[j].Centroid;
                            // With AddSnapDistance, identical start and target centroids force a
                            // zero distance, which yields the stub route below.
                            if (settings.AddSnapDistance && tst.Equals(geoTo[i]))
                                pair.Distance = 0;
                            else
                                pair.Distance = settings.FastestRoutes ? otherResult[i] : result[i];
                            // With FastestRoutes, result carries the drive time and otherResult
                            // the distance; otherwise the roles are swapped.
                            pair.DriveTime = settings.FastestRoutes ? result[i] : otherResult[i];

                            // ind is where this pair's vertices begin in the pooled list, stored
                            // with the vertex count.
                            int ind = routes.Count;
                            // Zero distance gets the two-point stub around the target so the pair
                            // is still written as a line.
                            if (pair.Distance == 0)
                            {
                                Point target = geoTo[i];
                                Point pt1 = new Point(target.X - 1, target.Y - 1);
                                Point pt2 = new Point(target.X + 1, target.Y + 1);
                                routes.Add(pt1);
                                routes.Add(pt2);
                                results.Add(new KeyValuePair<DistanceMatrixPair, PairOf<int>>(pair, new PairOf<int>(ind, 2)));
                            }
                            else
                            {
                                // The routed vertices are appended in order, so each pair's slice
                                // stays contiguous.
                                foreach (Point route in vertices[i])
                                {
                                    routes.Add(route);
                                }
                                results.Add(new KeyValuePair<DistanceMatrixPair, PairOf<int>>(pair, new PairOf<int>(ind, vertices[i].Length)));
                            }
                        }
                    }
                }
                finally
                {
                    // set progress bar back to 0%
                    if (pp != null)
                        pp.FireReset();
                }

                // Sorting groups the pairs by A for the matrix writer. Each slice keeps its start
                // and length, so reordering does not break the route lookup.
                results.Sort(CompareASortedBSorted);

                sources.ResultCount = results.Count;
                // The vertex total is the real pooled count, unlike the fixed two per pair of the
                // air-line variants.
                sources.VertexCount = routes.Count;

                // Each yielded pair gets its own Route array copied from its slice of the pooled
                // list.
                foreach (KeyValuePair<DistanceMatrixPair, PairOf<int>> kvp in results)
                {
                    DistanceMatrixPair resultPair = kvp.Key;
                    int position = kvp.Value[0];
                    resultPair.Route = new Point[kvp.Value[1]];
                    // copy the cached list slice into the result array
                    for (int i = 0; i < resultPair.Route.Length; ++i)
                        resultPair.Route[i] = routes[position++];
                    yield return resultPair;
                }
            }
        }

        /// <summary>
        /// Routes the road network from each B location to every A customer and keeps every result
        /// that has a valid start-point number. Afterwards the A and B orders are compacted to the
        /// objects that took part in at least one result, and the yielded sorted indices are
        /// remapped to the compacted orders.
        /// </summary>
        private IEnumerable<DistanceMatrixPair> RouteDistanceMatrix_Road_AllLocations(DistanceMatrixSettings settings, DistanceMatrixSources sources)
        {
            DistanceMatrixPair pair = new DistanceMatrixPair();
            pair.LayerA = sources.LayerA;
            pair.LayerB = sources.LayerB;

            List<SnappedVertex> customers = new List<SnappedVertex>();
            List<SnappedVertex> locations = new List<SnappedVertex>();
            // customers and locations are indexed like IndexOrderA and IndexOrderB, which this
            // method does not trim.
            SnapCustomersAndLocations(settings, sources, customers, locations);

            // Every direction case is empty. Routing below always runs with FromCenter.
            switch (settings.IsochronDirection)
            {
                // The direction is on the upper level here!
                case IsochronDirection.ToCenter:
                    break;
                case IsochronDirection.FromCenter:
                    break;
                case IsochronDirection.IgnoreOneWay:
                    break;
            }

            // Route vertices of all pairs share this cached list until enumeration ends.
            using (CachedList<Point> routes = new CachedList<Point>(Backend.CacheManager, null))
            {
                // Flags, by sorted index, which A and B objects got at least one result and so
                // survive the rebuild.
                bool[] usedA = new bool[sources.IndexOrderA.Length];
                bool[] usedB = new bool[sources.IndexOrderB.Length];
                List<KeyValuePair<DistanceMatrixPair, PairOf<int>>> results =
                    new List<KeyValuePair<DistanceMatrixPair, PairOf<int>>>(); // arbitrary DMP, start value of its route subrange

                Point[] geoTo = new Point[sources.IndexOrderA.Length];
                RoutingIndex.RoadSnap?[] endSnaps = new RoutingIndex.RoadSnap?[geoTo.Length];
                for (int i = 0; i < geoTo.Length; ++i)
                {
                    geoTo[i] = customers[i].Centroid;
                    endSnaps[i] = customers[i].Snap;
                }
                Point[][] vertices = new Point[geoTo.Length][];
                float[] result = new float[geoTo.Length];
                float[] otherResult = new float[geoTo.Length];
                int[] startPointNumbers = new int[geoTo.Length];
                Progress progress = new Progress("Progress_CalcRoutes", 0, sources.IndexOrderB.Length, 1);
                EventProgressParam pp = _project.Backend.CreateProgress(progress);
                pp.FireStart();
                try
                {
                    // One routing call per B location.
                    for (int j = 0; j < sources.IndexOrderB.Length; ++j)
                    {
                        pp.FireStep(j);
                        if (pp.Cancelled)
                            throw new TransactionCancelledException();

                        pair.UnsortedIndexB = sources.IndexOrderB[j];
                        pair.SortedIndexB = j;
                        pair.NameB = sources.IdColumnB[pair.UnsortedIndexB].ToString();

                        bool calcFastestRoutes = settings.FastestRoutes && settings.SpeedProfile.MaximumSpeed > 10f;
                        _project.Backend.RoutedDistance(settings.RoutingIndices, new Point[] { locations[j].Centroid },
                            geoTo, settings.FastestRoutes, true, progress, vertices, settings.SpeedProfile, settings.RoutingLimit,
                            result, otherResult, startPointNumbers, settings.DrawRoutedLines, IsochronDirection.FromCenter, calcFastestRoutes,
                            Backend.CurrentTransaction, calcFastestRoutes ? GetHilbertCodes(locations[j].Snap, endSnaps) : null,
                            new RoutingIndex.RoadSnap?[] { locations[j].Snap }, endSnaps, settings.AddSnapDistance);
                        // Every A customer is considered for each B, not only those up to j as in
                        // the Within case.
                        for (int i = 0; i < startPointNumbers.Length; ++i)
                        {
                            if (startPointNumbers[i] < 0)
                                continue;

                            // extract the distances matching the start and end point
                            pair.UnsortedIndexA = sources.IndexOrderA[i];
                            pair.SortedIndexA = i;
                            pair.NameA = sources.IdColumnA[pair.UnsortedIndexA].ToString();
                            // The result slots are read as in the Within case: time first with
                            // FastestRoutes, distance first otherwise.
                            if (settings.FastestRoutes)
                            {
                                if (settings.AddSnapDistance)
                                {
                                    // If the target is the same as the start, this should indicate zero distance and potentially
                                    // suppress the drawn route, even though the RoadJam center node may be between these points.
                                    Point tst = locations[j].Centroid;
                                    if (tst.Equals(geoTo[i]))
                                        pair.Distance = 0;
                                    else
                                        pair.Distance = otherResult[i];
                                }
                                else
                                    pair.Distance = otherResult[i];
                                pair.DriveTime = result[i];
                            }
                            else
                            {
                                if (settings.AddSnapDistance)
                                {
                                    Point tst = locations[j].Centroid;
                                    if (tst.Equals(geoTo[i]))
                                        pair.Distance = 0;
                                    else
                                        pair.Distance = result[i];
                                }
                                else
                                    pair.Distance = result[i];
                                pair.DriveTime = otherResult[i];
                            }
                            int ind = routes.Count;
                            // An object counts as used as soon as it takes part in any pair,
                            // including zero-distance pairs.
                            usedA[pair.SortedIndexA] = true;
                            usedB[pair.SortedIndexB] = true;
                            if (pair.Distance == 0)
                            {
                                // the distance is zero because start and end are identical. This is important, because the target layer
                                // may differentiate between routes with length zero and distance unavailable
                                Point target = geoTo[i];
                                Point pt1 = new Point(target.X - 1, target.Y - 1);
                                Point pt2 = new Point(target.X + 1, target.Y + 1);
                                routes.Add(pt1);
                                routes.Add(pt2);
                                results.Add(new KeyValuePair<DistanceMatrixPair, PairOf<int>>(pair, new PairOf<int>(ind, 2)));
                            }
                            else
                            {
                                foreach (Point route in vertices[i])
                                {
                                    routes.Add(route);
                                }
                                results.Add(new KeyValuePair<DistanceMatrixPair, PairOf<int>>(pair, new PairOf<int>(ind, vertices[i].Length)));
                            }
                        }
                    }
                }
                finally
                {
                    // set progress bar back to 0%
                    if (pp != null)
                        pp.FireReset();
                }

                // The replacement arrays map old sorted indices to positions in the compacted
                // orders.
                int[] replacementA = sources.RebuildIndexOrderA(usedA);
                int[] replacementB = sources.RebuildIndexOrderB(usedB);

                // The sort works on the old indices; the remapping is applied while yielding.
                results.Sort(CompareASortedBSorted);

                // now we know both the number of results and the number of line vertices total
                sources.ResultCount = results.Count;
                sources.VertexCount = routes.Count;


                foreach (KeyValuePair<DistanceMatrixPair, PairOf<int>> kvp in results)
                {
                    DistanceMatrixPair resultPair = kvp.Key;
                    // These indices must match the compacted orders that InitDistanceMatrix and
                    // the matrix writer see.
                    resultPair.SortedIndexA = replacementA[resultPair.SortedIndexA];
                    resultPair.SortedIndexB = replacementB[resultPair.SortedIndexB];
                    int position = kvp.Value[0];
                    resultPair.Route = new Point[kvp.Value[1]];
                    // copy the cached list slice into the result array
                    for (int i = 0; i < resultPair.Route.Length; ++i)
                        resultPair.Route[i] = routes[position++];
                    yield return resultPair;
                }
            }
        }

        /// <summary>
        /// Routes from each B location only to the A customers whose matching value equals that B's
        /// value. Objects without any result are dropped from the index orders, and the yielded
        /// indices are remapped like in the All variant.
        /// </summary>
        private IEnumerable<DistanceMatrixPair> RouteDistanceMatrix_Road_AssignedLocation(DistanceMatrixSettings settings, DistanceMatrixSources sources)
        {
            DistanceMatrixPair pair = new DistanceMatrixPair();
            pair.LayerA = sources.LayerA;
            pair.LayerB = sources.LayerB;

            List<SnappedVertex> customers = new List<SnappedVertex>();
            List<SnappedVertex> locations = new List<SnappedVertex>();
            SnapCustomersAndLocations(settings, sources, customers, locations);

            switch (settings.IsochronDirection)
            {
                // The direction is on the upper level here!
                case IsochronDirection.ToCenter:
                    break;
                case IsochronDirection.FromCenter:
                    break;
                case IsochronDirection.IgnoreOneWay:
                    break;
            }

            using (CachedList<Point> routes = new CachedList<Point>(Backend.CacheManager, null))
            {
                // Used flags by original sorted index, later given to the rebuild.
                bool[] usedA = new bool[sources.IndexOrderA.Length];
                bool[] usedB = new bool[sources.IndexOrderB.Length];
                List<KeyValuePair<DistanceMatrixPair, PairOf<int>>> results =
                    new List<KeyValuePair<DistanceMatrixPair, PairOf<int>>>(); // arbitrary DMP, start value of its route subrange
                Progress progress = new Progress("Progress_CalcRoutes", 0, sources.IndexOrderB.Length, 1);
                EventProgressParam pp = _project.Backend.CreateProgress(progress);
                pp.FireStart();
                try
                {
                    // prepare the geographic source positions which only need to be evaluated once
                    Point[] geoFrom = new Point[sources.IndexOrderA.Length];
                    for (int i = 0; i < geoFrom.Length; ++i)
                    {
                        // if this location is included in the snapping table, its position shouldn't be queried directly
                        geoFrom[i] = customers[i].Centroid;
                    }

                    // Progress advances per B location, even when no A matches and no routing is
                    // done.
                    for (int j = 0; j < sources.IndexOrderB.Length; ++j)
                    {
                        pp.FireStep(j);
                        if (pp.Cancelled)
                            throw new TransactionCancelledException();

                        pair.UnsortedIndexB = sources.IndexOrderB[j];
                        pair.SortedIndexB = j;
                        // The B matching value is read from the location layer's matching column.
                        object valB = sources.MatchColumnB[pair.UnsortedIndexB];
                        pair.NameB = sources.IdColumnB[pair.UnsortedIndexB].ToString();

                        // prepare the geographic sources per A - only those of which match B
                        List<Point> geoTo = new List<Point>();
                        List<int> geoIndices = new List<int>();
                        {
                            for (int i = 0; i < sources.IndexOrderA.Length; ++i)
                            {
                                object valA = sources.MatchColumnA[sources.IndexOrderA[i]];
                                // The same match rule as the air-line Assigned case: both null, or
                                // equal by Equals.
                                if (valA == null && valB == null || valA != null && valB != null && valA.Equals(valB))
                                {
                                    // send the customer nodes queried using the snapping table
                                    // This will return (almost always) valid results, because the snapped points have been added
                                    // to the graph (if they were added successfully).
                                    geoTo.Add(customers[i].Centroid);
                                    geoIndices.Add(i);
                                }
                            }

                            // When no A matches, the routing call is skipped and this B stays
                            // unused unless another pass marks it.
                            if (geoTo.Count > 0)
                            {
                                Point[] targets = geoTo.ToArray();
                                // geoIndices maps each compacted target position back to the A
                                // sorted index, so the right customer snap is taken.
                                RoutingIndex.RoadSnap?[] endSnaps = new RoutingIndex.RoadSnap?[targets.Length];
                                for (int i = 0; i < targets.Length; ++i)
                                    endSnaps[i] = customers[geoIndices[i]].Snap;
                                Point[][] vertices = new Point[targets.Length][];
                                float[] time = new float[targets.Length];
                                float[] dist = new float[targets.Length];
                                int[] startPointNumbers = new int[targets.Length];

                                // Buffers are sized to the matching targets only and are allocated
                                // anew for each B.
                                bool calcFastestRoutes = settings.FastestRoutes && settings.SpeedProfile.MaximumSpeed > 10f;
                                _project.Backend.RoutedDistance(settings.RoutingIndices, new Point[] { locations[j].Centroid }, targets,
                                    settings.FastestRoutes, true, progress, vertices, settings.SpeedProfile, settings.RoutingLimit,
                                    time, dist, startPointNumbers, settings.DrawRoutedLines, IsochronDirection.FromCenter,
                                    calcFastestRoutes, Backend.CurrentTransaction, calcFastestRoutes ? GetHilbertCodes(locations[j].Snap, endSnaps) : null,
                                    new RoutingIndex.RoadSnap?[] { locations[j].Snap }, endSnaps, settings.AddSnapDistance);

                                // Result position i refers to the matched target i, not to A index
                                // i.
                                for (int i = 0; i < geoTo.Count; ++i)
                                {
                                    if (startPointNumbers[i] < 0)
                                        continue;

                                    // extract the distances matching the start and end point
                                    pair.UnsortedIndexA = sources.IndexOrderA[geoIndices[i]];
                                    // geoIndices turns the target position back into the A sorted
                                    // index used in the matrix.
                                    pair.SortedIndexA = geoIndices[i];
                                    pair.NameA = sources.IdColumnA[pair.UnsortedIndexA].ToString();
                                    if (settings.FastestRoutes)
                                    {
                                        if (settings.AddSnapDistance)
                                        {
                                            Point tst = locations[j].Centroid;
                                            if (tst.Equals(geoTo[i]))
                                                pair.Distance = 0;
                                            else
                                                pair.Distance = dist[i];
                                        }
                                        else
                                            pair.Distance = dist[i];
                                        pair.DriveTime = time[i];
                                    }
                                    else
                                    {
                                        // Without FastestRoutes, the first buffer is read as the
                                        // distance and the second as the drive time. These are the
                                        // same argument slots that result and otherResult fill in
                                        // the other road methods.
                                        if (settings.AddSnapDistance)
                                        {
                                            Point tst = locations[j].Centroid;
                                            if (tst.Equals(geoTo[i]))
                                                pair.Distance = 0;
                                            else
                                                pair.Distance = time[i];
                                        }
                                        else
                                            pair.Distance = time[i];
                                        pair.DriveTime = dist[i];
                                    }
                                    int ind = routes.Count;
                                    // Used flags are set only for pairs that routed successfully.
                                    usedA[pair.SortedIndexA] = true;
                                    usedB[pair.SortedIndexB] = true;

                                    if (pair.Distance == 0)
                                    {
                                        // the distance is zero because start and end are identical. This is important, because the target layer
                                        // may differentiate between routes with length zero and distance unavailable
                                        Point target = geoTo[i];
                                        Point pt1 = new Point(target.X - 1, target.Y - 1);
                                        Point pt2 = new Point(target.X + 1, target.Y + 1);
                                        routes.Add(pt1);
                                        routes.Add(pt2);
                                        results.Add(new KeyValuePair<DistanceMatrixPair, PairOf<int>>(pair, new PairOf<int>(ind, 2)));
                                    }
                                    else
                                    {
                                        foreach (Point route in vertices[i])
                                        {
                                            routes.Add(route);
                                        }
                                        results.Add(new KeyValuePair<DistanceMatrixPair, PairOf<int>>(pair, new PairOf<int>(ind, vertices[i].Length)));
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // set progress bar back to 0%
                    if (pp != null)
                        pp.FireReset();
                }

                // Compacts both orders to the objects used, and returns old-to-new index maps for
                // the loop below.
                int[] replacementA = sources.RebuildIndexOrderA(usedA);
                int[] replacementB = sources.RebuildIndexOrderB(usedB);

                // now we know both the number of results and the number of line vertices total
                results.Sort(CompareASortedBSorted);
                sources.ResultCount = results.Count;
                sources.VertexCount = routes.Count;

                // Each pair's route slice is copied out and its indices are remapped just before
                // the pair is yielded.
                foreach (KeyValuePair<DistanceMatrixPair, PairOf<int>> kvp in results)
                {
                    DistanceMatrixPair resultPair = kvp.Key;
                    resultPair.SortedIndexA = replacementA[resultPair.SortedIndexA];
                    resultPair.SortedIndexB = replacementB[resultPair.SortedIndexB];
                    int position = kvp.Value[0];
                    resultPair.Route = new Point[kvp.Value[1]];
                    // copy the cached list slice into the result array
                    for (int i = 0; i < resultPair.Route.Length; ++i)
                        resultPair.Route[i] = routes[position++];
                    yield return resultPair;
                }
            }
        }

        #endregion RouteDistanceMatrix

        #endregion CalcDistanceMatrix
        #endregion
    }
}
