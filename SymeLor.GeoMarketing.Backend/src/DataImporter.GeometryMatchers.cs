/*
 * Supplies the matchers that tie import records to objects of the importer's target layer, each
 * reading the importer's private _source and _targetLayer fields. Two IMatcher types link a source
 * object to target objects: one through the layers' ownership hierarchy, one by point-in-polygon
 * tests after a bounding-box search. NearestLocationMatcher works in reverse, from a target object
 * to the nearest source record location. The two IProportionateMatcher types yield weighted
 * matches, and AreaProportionateMatcher's weight is the share of the source area that overlaps
 * each target. Results are sorted target indices converted from the unsorted indices the spatial
 * queries return, and the IMatcher members that do not apply are no-ops, return null, -1 or empty
 * arrays, or throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Provides functions for importing data into a layer.
    /// </summary>
    internal partial class DataImporter : IDataImporter, IDisposable
    {
        /// <summary>
        /// Matches a source layer object to target objects by following ownership links between
        /// layers rather than geometry.
        /// </summary>
        private class HierarchyMatcher : IDisposable, IMatcher
        {
            private DataImporter _importer;
            private Layer _sourceLayer;
            private Layer _targetLayer;
            private IList<ILayer> _ownerPath;

            public HierarchyMatcher(DataImporter importer)
            {
                _importer = importer;
                // The direct casts throw InvalidCastException unless the importer's source is an
                // ILayerDataSource whose Layer is a Layer.
                _sourceLayer = (Layer)((ILayerDataSource)_importer._source).Layer;
                _targetLayer = _importer._targetLayer;

                // When the target is at a higher aggregation level, each source object climbs to
                // at most one owner, so an owner path is precomputed; otherwise _ownerPath stays
                // null and target members are searched instead.
                if (_targetLayer.AggregationLevel > _sourceLayer.AggregationLevel)
                {
                    _ownerPath = _sourceLayer.GetOwnerPath(_targetLayer);
                }
                else
                {
                    _ownerPath = null;
                }
            }

            #region IMatcher Members

            public void InitUpdateGC()
            {
                return;
            }

            public MatchColumnConfiguration[] UpdatePreGCCheckConfig
            {
                get { return null; }
            }

            public IEnumerable<KeyValuePair<int, bool>> GetTargetIndices(int rowIndex, object[] row, ImportMatchType? matchTypeOverride)
            {
                // Because this is an iterator, the transaction starts only on the first MoveNext,
                // and the finally block commits it when enumeration ends, breaks early, or the
                // enumerator is disposed.
                _targetLayer.StartAndGetTransaction();

                try
                {
                    if (_ownerPath != null)
                    {
                        // rowIndex is a sorted index and is converted once here; every later step
                        // of the walk uses unsorted indices.
                        int unsortedIndex = _sourceLayer.SortedIndexToUnsortedIndex_Impl(rowIndex);

                        // Starts at 1, so entry 0 of the path is never used as a step; each later
                        // entry supplies the member column that turns the current object into its
                        // owner's key.
                        for (int i = 1; i < _ownerPath.Count; i++)
                        {
                            int foreignKey = ((Column)_ownerPath[i].MemberColumn).GetOwnerKey(unsortedIndex);

                            // A negative owner key means the object has no owner at this level, so
                            // the record yields no match at all.
                            if (foreignKey < 0)
                            {
                                yield break;
                            }

                            unsortedIndex = ((Layer)_ownerPath[i]).GetUnsortedObjectIndex(foreignKey);
                        }

                        // The index left after the walk is mapped through the target layer's sort
                        // order, so the path's last entry is treated as the target layer.
                        yield return new KeyValuePair<int, bool>(_targetLayer.UnsortedIndexToSortedIndex_Impl(unsortedIndex), false);
                    }
                    else
                    {
                        // Get keys whose referenced object spans the new one.
                        int[] foreignKeys = _targetLayer.GetMemberKeys_Transitive(_sourceLayer, _sourceLayer.GetObjectKey(rowIndex), false);

                        for (int i = 0; i < foreignKeys.Length; i++)
                        {
                            int foreignKey = foreignKeys[i];

                            // Every member key becomes one match, so a source object can yield
                            // many target objects, or none when the array is empty.
                            yield return new KeyValuePair<int, bool>(_targetLayer.GetSortedObjectIndex(foreignKey), false);
                        }
                    }
                }
                finally
                {
                    _targetLayer.CommitTransaction();
                }
            }

            public int FindBestMatch(object compareValue, ImportMatchType imt)
            {
                return -1;
            }

            public System.Drawing.Point? GetGeometry(object[] row, ref GeocodeResult? gcr, ref Geocoder.Geocoder gc,
                ImportMatchType? matchTypeOverride, ref bool autoCorrected)
            {
                throw new NotSupportedException();
            }

            public void StoreMatchError(int index, object[] row)
            {
                return;
            }

            public IEnumerable<int> SourceColumnIndices
            {
                // No source columns are read, because matching uses only the source layer's object
                // relations.
                get { return new int[0]; }
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
            }

            #endregion
        }

        /// <summary>
        /// Matches a source record to target objects by spatial containment of the source record's
        /// geometry.
        /// </summary>
        private class SourceGeometryMatcher : IDisposable, IMatcher
        {
            private DataImporter _importer;

            public SourceGeometryMatcher(DataImporter importer)
            {
                _importer = importer;
            }

            #region IMatcher Members

            public void InitUpdateGC()
            {
                return;
            }

            public MatchColumnConfiguration[] UpdatePreGCCheckConfig
            {
                get { return null; }
            }

            public IEnumerable<KeyValuePair<int, bool>> GetTargetIndices(int srcIndex, object[] row, ImportMatchType? matchTypeOverride)
            {
                // A null or empty geometry, or a target layer that is neither Line nor Geo, yields
                // no matches.
                Point[][] geometry = _importer.GetSourceGeometry(srcIndex);

                if (geometry != null && geometry.Length > 0)
                {
                    if (_importer._targetLayer.Type == LayerType.Line)
                    {
                        // All parts are merged into one box so a single spatial query covers the
                        // whole source geometry.
                        BoundingBox bounds = BoundingBox.CreateEmptyBoundingBox();

                        foreach (Point[] part in geometry)
                        {
                            BoundingBox partBounds = new BoundingBox(part);

                            bounds.Merge(partBounds);
                        }

                        // The bounding-box query is only a prefilter; each candidate is then
                        // tested exactly below.
                        int[] indices = _importer._targetLayer.GetOverlappingUnsortedIndices_Impl(bounds);

                        for (int i = 0; i < indices.Length; i++)
                        {
                            int index = indices[i];
                            Point center = _importer._targetLayer.GetGeoObjectCentroid_Unsorted_Impl(index);

                            // A line object matches when its centroid lies inside the source
                            // polygon, so a line that only crosses the source's edge is kept or
                            // dropped by where its centroid falls.
                            if (GeometryTools.PointInPolygon(center, geometry))
                            {
                                yield return new KeyValuePair<int,bool>(_importer._targetLayer.UnsortedIndexToSortedIndex_Impl(index), false);
                            }
                        }
                    }
                    else if (_importer._targetLayer.Type == LayerType.Geo && geometry[0].Length > 0)
                    {
                        // geometry is a single point
                        BoundingBox bounds = new BoundingBox(geometry[0][0]);

                        // Only the first point of the source geometry is used, and a degenerate
                        // box around it selects the candidates whose polygons are then tested for
                        // containing that point.
                        int[] indices = _importer._targetLayer.GetOverlappingUnsortedIndices_Impl(bounds);

                        for (int i = 0; i < indices.Length; i++)
                        {
                            int index = indices[i];
                            Point[][] obj = _importer._targetLayer.GetGeoObject_Unsorted_Impl(index).GetCoords();

                            if (GeometryTools.PointInPolygon(geometry[0][0], obj))
                            {
                                yield return new KeyValuePair<int,bool>(_importer._targetLayer.UnsortedIndexToSortedIndex_Impl(index), false);
                            }
                        }
                    }
                }
            }

            public int FindBestMatch(object compareValue, ImportMatchType imt)
            {
                return -1;
            }

            public Point? GetGeometry(object[] row, ref GeocodeResult? gcr, ref Geocoder.Geocoder gc,
                ImportMatchType? matchTypeOverride, ref bool autoCorrected)
            {
                throw new NotSupportedException();
            }

            public void StoreMatchError(int index, object[] row)
            {
                return;
            }

            public IEnumerable<int> SourceColumnIndices
            {
                get { return new int[0]; }
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
            }

            #endregion
        }

        /// <summary>
        /// Maps a target object back to the nearest source record, within a maximum distance.
        /// </summary>
        public class NearestLocationMatcher : IReverseMatcher, IDisposable
        {
            private DataImporter _importer;
            private Future<KeyValuePair<Point[], int[]>> _locations;
            private double _maxDistance;

            public NearestLocationMatcher(DataImporter importer, double maxDistance)
            {
                this._importer = importer;
                // An area's location is its centroid (the one an imported area gets), as the
                // layers' own nearest-location transfer takes it; any other record's is its first
                // point.
                ILayerDataSource layerSource = importer._source as ILayerDataSource;
                bool areas = layerSource != null && layerSource.Layer.Type == LayerType.Polygon;
                // The record scan is wrapped in a Future so that it can be cancelled by Dispose
                // and its result is read through Value in GetSourceIndices.
                this._locations = new Future<KeyValuePair<Point[], int[]>>(delegate(FutureCancelCallback cancelled) {
                    List<Point> locations = new List<Point>();
                    List<int> indices = new List<int>();

                    // The loop has no bound; it ends when GetRecord returns null or the cancel
                    // callback reports true, and a cancelled scan keeps only the records read so
                    // far.
                    for (int i = 0; ; i++)
                    {
                        if (cancelled != null && cancelled())
                            break;
 
                        Point[][] geometry;
                        object[] row = importer.GetRecord(i, out geometry);

                        if (row == null)
                            break;

                        // Records without a usable point are skipped, so positions in the location
                        // array differ from record numbers and the parallel index list maps them
                        // back.
                        if (geometry != null && geometry.Length > 0 && geometry[0].Length > 0)
                        {
                            locations.Add(areas ? UnboundGeoObject.CalcPolygonCentroid(new UnboundGeoObject(geometry, geometry[0][0])) : geometry[0][0]);
                            indices.Add(i);
                        }
                    }

                    return new KeyValuePair<Point[], int[]>(locations.ToArray(), indices.ToArray());
                });
                this._maxDistance = maxDistance;
            }

            public IEnumerable<KeyValuePair<int, bool>> GetSourceIndices(int targetIndex)
            {
                int unsortedIndex = _importer._targetLayer.SortedIndexToUnsortedIndex_Impl(targetIndex);
                // The nearest-location search returns a position in the location array, or a
                // negative value when no location lies within _maxDistance.
                int bestMatch = _importer._targetLayer.GetNearestLocationIndex_Unsorted_Impl(_locations.Value.Key, unsortedIndex, _maxDistance);

                if (bestMatch >= 0)
                {
                    // Example: if records 0 and 2 have geometry and record 1 does not, the arrays
                    // are [p0, p2] and [0, 2], so bestMatch 1 yields source record 2.
                    yield return new KeyValuePair<int,bool>(_locations.Value.Value[bestMatch], false);
                }
            }

            public IEnumerable<int> SourceColumnIndices
            {
                get { return new int[0]; }
            }

            #region IDisposable Members

            public void Dispose()
            {
                // Cancelling stops a scan that is still running.
                _locations.Cancel();
            }

            #endregion
        }

        /// <summary>
        /// Splits a source area among the target objects it overlaps, weighting each by the
        /// overlapping area.
        /// </summary>
        public class AreaProportionateMatcher : IProportionateMatcher, IDisposable
        {
            private DataImporter _importer;

            public AreaProportionateMatcher(DataImporter importer)
            {
                _importer = importer;
            }

            #region IProportionateMatcher Members

            public IEnumerable<ProportionateMatch> GetTargetIndices(int srcIndex, Point[][] geometry)
            {
                // A null geometry yields nothing, and an empty one gives an empty bounding box.
                if (geometry == null) yield break;

                BoundingBox sourceBounds = BoundingBox.CreateEmptyBoundingBox();

                foreach (Point[] part in geometry)
                {
                    sourceBounds.Merge(new BoundingBox(part));
                }

                bool[] sourceHolePattern = null;
                double sourceArea = 0;

                // One clipper is reused for all candidates, which is why it is cleared before each
                // one.
                PolygonClipper clip = new PolygonClipper();

                int[] indices = _importer._targetLayer.GetOverlappingUnsortedIndices_Impl(sourceBounds);

                for (int i = 0; i < indices.Length; i++)
                {
                    int index = indices[i];

                    // The importer's cancel flag is checked before each candidate and again during
                    // each area sum, so a long match can stop between steps.
                    if (_importer._matchCancelling)
                    {
                        yield break;
                    }
                    Point[][] targetObject = _importer._targetLayer.GetGeoObject_Unsorted_Impl(index).GetCoords();
                    clip.Clear();

                    if (sourceHolePattern == null)
                    {
                        // Need to calc either here or in constructor, so that we don't run into
                        // overhead or errors if nothing ever supplies a geometry.
                        sourceHolePattern = UnboundGeoObject.CalcHoles(geometry);

                        // Hole parts subtract their area and others add it, for example an outer
                        // ring of 100 with a hole of 20 gives 80.
                        for (int iPart = 0; iPart < geometry.Length; iPart++)
                        {
                            if (sourceHolePattern[iPart])
                                sourceArea -= Math.Abs(GeometryTools.PolygonArea(geometry[iPart]));
                            else
                                sourceArea += Math.Abs(GeometryTools.PolygonArea(geometry[iPart]));
                        }
                    }

                    // The clip result is the source union intersected with the target object, that
                    // is, their overlapping region.
                    clip.Union(geometry);
                    clip.Intersect(targetObject);

                    Point[][] result = clip.GetResult();

                    if (result != null && result.Length > 0)
                    {
                        bool[] resultHolePattern = UnboundGeoObject.CalcHoles(result);

                        double resultArea = 0;
                        for (int iPart = 0; iPart < result.Length; iPart++)
                        {
                            if (_importer._matchCancelling)
                            {
                                yield break;
                            }

                            if (resultHolePattern[iPart])
                                resultArea -= Math.Abs(GeometryTools.PolygonArea(result[iPart]));
                            else
                                resultArea += Math.Abs(GeometryTools.PolygonArea(result[iPart]));
                        }

                        // A zero or negative net area, for example from a touching edge only, is
                        // not reported as a match.
                        if (resultArea > 0)
                        {
                            ProportionateMatch pm = new ProportionateMatch();
                            pm.TargetIndex = _importer._targetLayer.UnsortedIndexToSortedIndex_Impl(index);
                            pm.TargetAbsoluteValue = resultArea;
                            // For example, a source area of 80 overlapping a target by 20 gives
                            // TargetAbsoluteValue 20 and SourceFraction 0.25; the fraction is
                            // capped at 1 when the clipped area comes out larger than the computed
                            // source area.
                            pm.SourceFraction = Math.Min(resultArea / sourceArea, 1);

                            yield return pm;
                        }
                    }
                }
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
            }

            #endregion
        }

        public partial class StreetProportionateMatcher : IProportionateMatcher, IDisposable
        {
            private DataImporter _importer;
            private Layer[] _transferLayers;

            /// <summary>
            /// The transfer layers are only stored here.
            /// </summary>
            public StreetProportionateMatcher(Layer[] transferLayers, DataImporter importer)
            {
                _importer = importer;
                _transferLayers = transferLayers;
            }

            #region IProportionateMatcher Members

            /// <summary>
            /// Builds the merged source bounds and a point index over every line part, then yields
            /// the matches YieldMatchesForPolyline finds for the line.
            /// </summary>
            public IEnumerable<ProportionateMatch> GetTargetIndices(int srcIndex, Point[][] geometry)
            {
                // A null geometry yields no matches.
                if (geometry == null) yield break;

                int lineIndex = 0;

                PointGeoIndex pointsIndex = new PointGeoIndex();

                BoundingBox sourceBounds = BoundingBox.CreateEmptyBoundingBox();

                foreach (Point[] part in geometry)
                {
                    sourceBounds.Merge(new BoundingBox(part));

                    foreach (Point p in part)
                        pointsIndex.Add(p);

                    lineIndex++;
                }
                pointsIndex.Dispose();

                // The polyline matches are passed through one by one, so they are computed only as
                // the caller enumerates.
                foreach (ProportionateMatch match in YieldMatchesForPolyline(geometry))
                    yield return match;
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
            }

            #endregion
        }
    }
}
