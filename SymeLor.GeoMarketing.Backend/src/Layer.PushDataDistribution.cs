/*
 * Pushes attribute values from this layer's objects into a target layer through an import adapter,
 * in three ways. One clips source and target polygons and weights values by shared area. One
 * spreads values over transfer-layer centroids that fall inside each target. One follows member
 * links between aggregation levels of one hierarchy. Each push method starts the import on the
 * adapter, validates the layers, takes a read lock on this layer and walks objects in sorted order
 * with cancellable progress, handing rows of values to ImportData_Index; failures come back as
 * ImportResult entries and a cancelled run returns null. The two _Correct methods re-import a
 * single failed source row with supplied values, recomputing the same distribution for just that
 * object.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using System.Diagnostics.CodeAnalysis;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Layer : ProjectMember, ILayer
    {
        #region Import / Export

        #region Special transfer methods

        /// <summary>
        /// Only used in scenarios 1 to 3, DataAggregation!
        /// Makes only sense between countries. Clipping is used to calculate weighting factors.
        /// </summary>
        /// <param name="adapter">Import adapter</param>
        /// <returns>List of errors or empty array</returns>
        public ImportResult[] PushData_Clipped(IImportAdapter adapter)
        {
            // Every entry point refuses to run on a disposed layer; the exception carries the
            // declaring type's full name.
            if (this._disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            //Get target layer from adapter
            var adapterImpl = (ImportAdapter)adapter;
            // The import is started before any validation, so the TargetLayer read next is the
            // layer this adapter will write to; the other push methods also pass false here.
            adapterImpl.BeginImport(false);

            // The destination comes from the adapter, not from a parameter, and
            // ImportColumnConfigs on the same adapter decide which source column feeds each result
            // slot.
            Layer targetLayer = adapterImpl.TargetLayer;

            #region Error messages

            // Clipping transfers only run from a Source layer into a Target layer; any other
            // combination stops with an exception before the lock is taken.
            if (this.Type != LayerType.Source)
                throw new InvalidOperationException("Err_WrongSourceLayerType");

            if (targetLayer.Type != LayerType.Target)
                throw new InvalidOperationException("Err_WrongTargetLayerType");

            #endregion

            #region Setup

            //Lock all
            this.ReadLock();

            //Get source columns
            Column[] sourceColumns = new Column[adapter.ImportColumnConfigs.Length];
            // These flags record which area figures the configured actions need, so area and hole
            // computations below only run when some column uses them: CalcFromSource needs source
            // areas, CalcFromTarget the target area, and BiggestArea the intersection area itself.
            Boolean needsSourceArea = false;
            Boolean needsTargetArea = false;
            Boolean needsMax = false;
            for (int i = 0; i < adapter.ImportColumnConfigs.Length; i++)
            {
                // sourceColumns is indexed in step with ImportColumnConfigs, so index i in every
                // later loop refers to the same configuration, source column and result slot.
                sourceColumns[i] = (Column)this.GetColumn(adapter.ImportColumnConfigs[i].SourceColIndex);

                if (adapter.ImportColumnConfigs[i].Action == ImportAction.CalcFromSource)
                    needsSourceArea = true;
                else if (adapter.ImportColumnConfigs[i].Action == ImportAction.CalcFromTarget)
                    needsTargetArea = true;
                else if (adapter.ImportColumnConfigs[i].Action == ImportAction.BiggestArea)
                    needsMax = true;
            }

            //Import error list
            List<ImportResult> errors = new List<ImportResult>();

            //Array for source areas
            Double[] sourceArea = null;
            // Source areas are cached per physical source object and start as NaN, meaning not
            // measured yet; a source polygon overlapping several targets is measured only once for
            // the whole run.
            if (needsSourceArea)
            {
                sourceArea = new Double[this.PhysicalObjectCount_Impl];
                for (int i = 0; i < this.PhysicalObjectCount_Impl; i++)
                    sourceArea[i] = Double.NaN;
            }

            // One clipper is reused for every source-target pair and cleared before each use.
            PolygonClipper clipper = new PolygonClipper();
            #endregion

            #region Import
            
            // Progress runs over the target objects; the inner loop reports the same step again so
            // cancellation is noticed even while one target has many candidate sources.
            Progress progress = new Progress("Progress_CopyDataToTargetLayer", 0, targetLayer.LogicalObjectCount_Impl, 0, true);
            EventProgressParam eventParams = this._project.Backend.CreateProgress(progress);

            //Fire progress
            eventParams.FireStart();

            // The finally block resets the progress whether the loop finishes, is cancelled (which
            // returns null instead of an array) or throws.
            try
            {
                //Iterate target layers objects
                for (int sortedTargetIndex = 0; sortedTargetIndex < targetLayer.LogicalObjectCount_Impl; sortedTargetIndex++)
                {
                    //Fire progress
                    eventParams.FireStep(sortedTargetIndex);

                    //Test cancelled
                    if (eventParams.Cancelled)
                        return null;

                    //Convert index to unsorted
                    Int32 unsortedTargetIndex = targetLayer.SortedIndexToUnsortedIndex_Impl(sortedTargetIndex);

                    //Fill with undefined and conditional init values.
                    //Use double intentionally, so we can use PositiveInfinity as undefined
                    object[] resultValues = new object[adapter.ImportColumnConfigs.Length];
                    // resultValues is rebuilt for each target, so sums, minima and maxima never
                    // carry over from one target to the next.
                    for (int i = 0; i < resultValues.Length; i++)
                    {
                        switch (adapter.ImportColumnConfigs[i].Action)
                        {
                            case ImportAction.CalcFromSource:
                            case ImportAction.CalcFromTarget:
                                // Area shares add up from zero. Maximum and Minimum start
                                // at negative and positive infinity so that any real source value
                                // replaces them.
                                resultValues[i] = (Double)0;
                                break;
                            // Disregard and BiggestArea slots stay null when no overlapping source
                            // supplies a value, and null is then what gets imported for them.
                            case ImportAction.Disregard:
                            case ImportAction.BiggestArea:
                                resultValues[i] = null;
                                break;
                            case ImportAction.LargestPart:
                                resultValues[i] = Double.NegativeInfinity;
                                break;
                            case ImportAction.SmallestPart:
                                resultValues[i] = Double.PositiveInfinity;
                                break;
                        }
                    }

                    //Get target Area
                    double targetGeoArea = 0;
                    // The target area is read only for CalcFromTarget; otherwise it stays 0 and is
                    // not used for capping below either.
                    if (needsTargetArea == true)
                    {
                        targetGeoArea = targetLayer.GetGeoArea_Unsorted_Impl(unsortedTargetIndex);
                    }

                    //Get boundingbox for quick check
                    double highestWeight = Double.NegativeInfinity;
                    // The bounding-box lookup returns source keys whose boxes overlap the target
                    // box, a cheap prefilter; a candidate may still share no real area, which the
                    // clipper below detects.
                    BoundingBox targetGeoBox = targetLayer.GetGeoObjectBox_Unsorted_Impl(unsortedTargetIndex);
                    int[] sourceIndices = GetOverlappingKeys_Impl(targetGeoBox);

                    // foundResult turns true only after at least one source gives a non-empty
                    // intersection that passes the area check; targets without one are never
                    // passed to the adapter, so whatever they held stays unchanged.
                    bool foundResult = false;

                    //Execute only if there is a reason for it :)
                    if (sourceIndices.Length > 0)
                    {
                        //Get geo object
                        //And create boundingbox for quick check
                        Point[][] targetCoords = targetLayer.GetGeoObject_Unsorted_Impl(unsortedTargetIndex).GetCoords();

                        //Iterate source area
                        foreach (int sourceKey in sourceIndices)
                        {
                            //Fire progress
                            eventParams.FireStep(sortedTargetIndex);

                            //Test cancelled
                            if (eventParams.Cancelled)
                                return null;

                            //Convert source index
                            int unsortedSourceIndex = GetUnsortedObjectIndex(sourceKey);

                            //Cache source area
                            if ((needsSourceArea == true) && Double.IsNaN(sourceArea[unsortedSourceIndex]))
                                sourceArea[unsortedSourceIndex] = GetGeoArea_Unsorted_Impl(unsortedSourceIndex);

                            //Get geo object
                            Point[][] sourceCoords = GetGeoObject_Unsorted_Impl(unsortedSourceIndex).GetCoords();

                            //Intersect geo objects
                            clipper.Clear();
                            // Unioning the source rings into the cleared clipper and then
                            // intersecting with the target rings leaves exactly the region both
                            // polygons share.
                            clipper.Union(sourceCoords);
                            clipper.Intersect(targetCoords);

                            //Check for empty intersection
                            if (clipper.IsEmpty == false)
                            {
                                //Get intersection polygons
                                Point[][] polygons = clipper.GetResult();

                                //Sum up surface, subtracting holes
                                double intersectionArea = 0;

                                // Area is measured only when an action needs it; if none does,
                                // intersectionArea stays 0, the positivity test is skipped and any
                                // non-empty clip counts as an overlap.
                                if (needsSourceArea || needsTargetArea || needsMax)
                                {
                                    // CalcHoles marks which result rings are holes, so their areas
                                    // are subtracted and outer rings added; taking the absolute
                                    // value makes this independent of ring orientation. Example:
                                    // an outer ring of 30 with a hole of 5 gives 25, both after
                                    // the same scaling.
                                    Boolean[] holes = UnboundGeoObject.CalcHoles(polygons);

                                    for (int i = 0; i < polygons.Length; i++)
                                    {
                                        if (holes[i])
                                            intersectionArea -= Math.Abs(GeometryTools.UnprojPolygonArea(polygons[i])) * 1e6;
                                        else
                                            intersectionArea += Math.Abs(GeometryTools.UnprojPolygonArea(polygons[i])) * 1e6;
                                    }

                                    //Only proceed if we have actual intersection
                                    if( intersectionArea <= 0 )
                                        continue;

                                    //Getting a too big intersection is possible, correct for that
                                    if( needsTargetArea && intersectionArea > targetGeoArea )
                                        intersectionArea = targetGeoArea;
                                    // The intersection is capped at the target area and at the
                                    // source area, so every share computed below is at most 1; for
                                    // example a reported 52 against a source area of 50 becomes 50
                                    // and passes on the full source value.
                                    if (needsSourceArea && intersectionArea > sourceArea[unsortedSourceIndex])
                                        intersectionArea = sourceArea[unsortedSourceIndex];
                                }

                                // Reached only for a real overlap, or for any non-empty clip when
                                // no area was measured.
                                foundResult = true;

                                //Handle attributes
                                for (int i = 0; i < resultValues.Length; i++)
                                {
                                    // A null in a nullable source column contributes nothing for
                                    // this source to any action, BiggestArea included;
                                    // non-nullable columns are always read.
                                    if ((sourceColumns[i].IsNullable_Impl == false) || (sourceColumns[i].IsNull_Impl(unsortedSourceIndex) == false))
                                    {
                                        switch (adapter.ImportColumnConfigs[i].Action)
                                        {
                                            case ImportAction.CalcFromSource:
                                                {
                                                    // CalcFromSource splits the source value by the
                                                    // fraction of the source polygon lying in this
                                                    // target, so when targets cover the source without
                                                    // overlap the parts add back up to the source value.
                                                    // Example: value 1000, source area 50, intersection
                                                    // 20 adds 1000 × 20 / 50 = 400 here.
                                                    Double wert = (Double)sourceColumns[i].GetValueAsDecimal (unsortedSourceIndex);

                                                    //Calculate the area share
                                                    wert *= (intersectionArea / sourceArea[unsortedSourceIndex]);

                                                    // A zero share is skipped with continue, which jumps
                                                    // to the next column. The BiggestArea check further down is
                                                    // then never reached for this column.
                                                    if (wert == 0)
                                                        continue;

                                                    //Add the area share to previous ones
                                                    Double result_wert = (Double)resultValues[i];
                                                    // Adds this source's share to the running sum that
                                                    // started at 0 for this target.
                                                    resultValues[i] = (Object)(result_wert + wert);
                                                    break;
                                                }
                                            // Disregard copies the raw source value unchanged;
                                            // with several overlapping sources the last one
                                            // visited, in the order GetOverlappingKeys_Impl
                                            // returned them, is the one imported.
                                            case ImportAction.Disregard:
                                                {
                                                    //Copy source result, no change
                                                    resultValues[i] = (Object)(sourceColumns[i][unsortedSourceIndex]);
                                                    break;
                                                }
                                            // CalcFromTarget weights each source value by the
                                            // fraction of the target it covers, giving an
                                            // area-weighted mean. Example: target area 100, source
                                            // A value 10 covering 60 and source B value 20
                                            // covering 40 give 10 × 0.6 + 20 × 0.4 = 14.
                                            case ImportAction.CalcFromTarget:
                                                {
                                                    Double wert = (Double)sourceColumns[i].GetValueAsDecimal(unsortedSourceIndex);

                                                    //Calculate the area share
                                                    wert *= intersectionArea / targetGeoArea;

                                                    // A zero contribution leaves the sum unchanged and
                                                    // moves straight on to the next column.
                                                    if (wert == 0)
                                                        continue;

                                                    //Add the area share to previous ones
                                                    Double result_wert = (Double)resultValues[i];
                                                    resultValues[i] = (Object)(result_wert + wert);
                                                    break;
                                                }
                                            // SmallestPart keeps the lowest value of any
                                            // overlapping source no matter how small its overlap;
                                            // the slot started at positive infinity so the first
                                            // real value always replaces it.
                                            case ImportAction.SmallestPart:
                                                {
                                                    Double result_value = (Double)resultValues[i];
                                                    Double src_value = (Double)sourceColumns[i].GetValueAsDecimal(unsortedSourceIndex);
                                                    if (src_value < result_value)
                                                        resultValues[i] = src_value;
                                                    break;
                                                }
                                            case ImportAction.LargestPart:
                                                {
                                                    //Use highest value
                                                    Double result_value = (Double)resultValues[i];
                                                    Double src_value = (Double)sourceColumns[i].GetValueAsDecimal(unsortedSourceIndex);
                                                    if (src_value > result_value)
                                                        resultValues[i] = src_value;
                                                    break;
                                                }
                                            // BiggestArea and any unlisted action do nothing in
                                            // the switch; BiggestArea is handled by the test after
                                            // it, which copies the raw value of a source whose
                                            // intersection exceeds the largest seen so far for
                                            // this target, so ties keep the earlier source and
                                            // every BiggestArea column of one source compares
                                            // against the same earlier maximum.
                                            default:		// no value import from this column
                                                break;
                                        }

                                        //Use source value of highest-intersection shape
                                        if (intersectionArea > highestWeight && adapter.ImportColumnConfigs[i].Action == ImportAction.BiggestArea)
                                            resultValues[i] = (Object)sourceColumns[i][unsortedSourceIndex];
                                    }
                                }

                                //Store highest percentage
                                highestWeight = Math.Max(highestWeight, intersectionArea);
                            }
                        }
                    }

                    //Correct undefined
                    for (int i = 0; i < resultValues.Length; i++)
                    {
                        // A SmallestPart or LargestPart slot still at infinity got no value,
                        // because every overlapping source was null there, and is imported as 0.
                        if ((adapter.ImportColumnConfigs[i].Action == ImportAction.SmallestPart) || (adapter.ImportColumnConfigs[i].Action == ImportAction.LargestPart))
                        {
                            if (Double.IsInfinity((Double)resultValues[i]))
                                resultValues[i] = 0d;
                        }
                    }

                    //Aggregate data
                    if (foundResult)
                    {
                        //Import data and collect errors
                        ImportResult newResult = adapterImpl.ImportData_Index(unsortedTargetIndex, resultValues);
                        // Failures are kept with RowIndex set to -1, tied to no single source row,
                        // since one target row here combines several source objects.
                        if (newResult.ResultType != ImportResultType.Success)
                        {
                            newResult.RowIndex = -1;
                            errors.Add(newResult);
                        }
                    }
                }
            }
            finally
            {
                eventParams.FireReset();
            }

            #endregion

            // An empty array means every imported target succeeded; null comes back only on
            // cancellation.
            return errors.ToArray();
        }

        /// <summary>
        /// Only used in scenario DataDistribution_PointsToClipping!
        /// Calculate weighting factors via distribution of points in clipping units.
        /// </summary>
        /// <param name="adapter">Import adapter</param>
        /// <param name="itransferLayer">Middle or aggregate layers to use for distribution calculation</param>
        /// <param name="iweightsColumn">If weighting should not be done by the count of points, but by their weighting values, submit one weighting column per transfer layer</param>
        /// <returns>List of errors or empty array</returns>
        public ImportResult[] PushData_PointDistribution(IImportAdapter adapter, ILayer[] itransferLayer, IColumn[] iweightsColumn)
        {
            if (this._disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            // The method needs the DataDistribution_Infrastructure feature and throws
            // NotSupportedException without it.
            if (!FeatureManager.SupportsFeature("DataDistribution_Infrastructure"))
                throw new NotSupportedException();

            var adapterImpl = (ImportAdapter)adapter;
            // As in the clipping transfer, the import starts before validation so the adapter's
            // target layer can be checked.
            adapterImpl.BeginImport(false);

            Layer targetLayer = adapterImpl.TargetLayer;

            // Weight columns are optional; when given there must be exactly one per transfer
            // layer, matched by position, and a null entry makes that layer count its objects
            // instead of summing weights.
            if (iweightsColumn != null && iweightsColumn.Length > 0 && itransferLayer.Length != iweightsColumn.Length)
                throw new InvalidOperationException("Err_WrongNumberOfWeightColumns");

            Layer[] transferLayer = new Layer[itransferLayer.Length];
            for (int i = 0; i < transferLayer.Length; i++)
            {
                transferLayer[i] = (Layer)itransferLayer[i];

                // Transfer layers must be Aggregate or Middle layers; a null entry is rejected
                // with the same error.
                if ((transferLayer[i] == null) || ((transferLayer[i].Type != LayerType.Aggregate) && (transferLayer[i].Type != LayerType.Middle)))
                    throw new InvalidOperationException("Err_WrongTransferLayerType");
            }

            // With no weight columns the array stays empty, and every Length > 0 test below then
            // falls back to counting each transfer object as 1.
            Column[] weightsColumn = new Column[0];
            if ((iweightsColumn != null) && (iweightsColumn.Length > 0))
            {
                weightsColumn = new Column[iweightsColumn.Length];
                for (int i = 0; i < iweightsColumn.Length; i++)
                    weightsColumn[i] = (Column)iweightsColumn[i];
            }

            #region Error messages

            if (this.Type != LayerType.Source)
                throw new InvalidOperationException("Err_WrongSourceLayerType");

            if (targetLayer.Type != LayerType.Target)
                throw new InvalidOperationException("Err_WrongTargetLayerType");

            #endregion

            #region Setup

            //Lock all
            this.ReadLock();

            //Get source columns
            Column[] sourceColumns = new Column[adapter.ImportColumnConfigs.Length];
            for (int i = 0; i < adapter.ImportColumnConfigs.Length; i++)
            {
                sourceColumns[i] = (Column)this.GetColumn(adapter.ImportColumnConfigs[i].SourceColIndex);
            }

            List<ImportResult> returnErrors = new List<ImportResult>();

            //Distribution area for every transfer layers part
            Decimal[] globalWeightSurface = new Decimal[this.PhysicalObjectCount_Impl];
            // borderIDda caches, per unsorted source index, the transfer-layer keys found for that
            // source in each transfer layer, so the centroid lookup runs once per source object
            // even when it overlaps many targets.
            Dictionary<int, int[][]> borderIDda = new Dictionary<int, int[][]>();
            // Decimal.MinValue marks a source whose total weight is not computed yet, keeping a
            // computed total of 0 distinguishable from it.
            for (int i = 0; i < this.PhysicalObjectCount_Impl; i++)
                globalWeightSurface[i] = Decimal.MinValue;

            //Preallocate Array to store values temporarily
            object[] resultValues = new object[adapter.ImportColumnConfigs.Length];
            // resultValues is allocated once and reused for every source-target pair; only
            // CalcFromSource and Disregard slots are ever set by this method, so slots of other
            // actions stay null throughout.
            for (int i = 0; i < resultValues.Length; i++)
            {
                switch (adapter.ImportColumnConfigs[i].Action)
                {
                    case ImportAction.CalcFromSource:
                        resultValues[i] = (Decimal)0;
                        break;
                    case ImportAction.Disregard:
                        resultValues[i] = DBNull.Value;
                        break;
                }
            }
            #endregion

            #region Importloop

            // Progress runs over the target objects and is stepped again inside the source loop so
            // cancellation is noticed there too.
            Progress progress = new Progress("Progress_CopyDataToTargetLayer", 0, targetLayer.LogicalObjectCount_Impl, 0, true);
            EventProgressParam eventParams = this._project.Backend.CreateProgress(progress);

            //Fire progress
            eventParams.FireStart();

            try
            {
                //Iterate all target layers objects
                for (int sortedTargetIndex = 0; sortedTargetIndex < targetLayer.LogicalObjectCount_Impl; sortedTargetIndex++)
                {

                    //Fire progress
                    eventParams.FireStep(sortedTargetIndex);

                    //Test cancelled
                    if (eventParams.Cancelled)
                        return null;

                    //Convert index to unsorted
                    Int32 unsortedTargetIndex = targetLayer.SortedIndexToUnsortedIndex_Impl(sortedTargetIndex);

                    //Get boundingbox for quick check
                    BoundingBox targetGeoBox = targetLayer.GetGeoObjectBox_Unsorted_Impl(unsortedTargetIndex);
                    // The same bounding-box prefilter as the clipping transfer; candidates are
                    // never clipped, only used to choose which sources get distributed into this
                    // target.
                    Int32[] sourceIndices = GetOverlappingKeys_Impl(targetGeoBox);

                    if (sourceIndices.Length > 0)
                    {
                        //Get geo object
                        //And create boundingbox for quick check
                        Point[][] targetCoords = targetLayer.GetGeoObject_Unsorted_Impl(unsortedTargetIndex).GetCoords();

                        //Check intersecting objects of source layer
                        foreach (Int32 sourceKey in sourceIndices)
                        {

                            //Fire progress
                            eventParams.FireStep(sortedTargetIndex);

                            //Test cancelled
                            if (eventParams.Cancelled)
                                return null;

                            int sourceUnsortedObjectIndex = GetUnsortedObjectIndex(sourceKey);
                            ImportResult errorInCalculation = null;

                            // The first time a source object is met, its total weight is computed
                            // from the transfer objects GetOverlappedCentroids returns for it,
                            // counted or summed by weight across all transfer layers.
                            if (globalWeightSurface[sourceUnsortedObjectIndex] == Decimal.MinValue)
                            {			// if we haven't done our distribution before
                                //Decimal is used, as the original importer used this instead of double
                                //Double-Point distribution will throw an overflow in large import, because the .Net Implementation throws an overflow if
                                // multiplication occurs that will exceed the value range of the resulting type

                                Decimal instanceProportion = 0;

                                // GetOverlappedCentroids takes an array of keys; here it holds
                                // only this source's key.
                                int[] keys = new int[1] { this.UnsortedIndexToKey_Impl(sourceUnsortedObjectIndex) };

                                int[][] borderIDs = new int[transferLayer.Length][];
                                //Now interpunct own space by different layers, sum up overlapping points in a hashtable, save the specific IDs of each to pass it to 
                                //the final importer

                                for (int transferLayerIndex = 0; transferLayerIndex < transferLayer.Length; transferLayerIndex++)
                                {
                                    borderIDs[transferLayerIndex] = transferLayer[transferLayerIndex].GetOverlappedCentroids(this, keys, true);
                                }

                                for (int transferLayerIndex = 0; transferLayerIndex < transferLayer.Length; transferLayerIndex++)
                                {
                                    for (int borderID = 0; borderID < borderIDs[transferLayerIndex].Length; borderID++)
                                    {
                                        // Example: without weights, 3 objects found in one
                                        // transfer layer and 7 in another give a total of 10; with
                                        // a weight column the total is the sum of their weight
                                        // values instead.
                                        if (weightsColumn != null && weightsColumn.Length > 0 && weightsColumn[transferLayerIndex] != null)
                                            instanceProportion += weightsColumn[transferLayerIndex].GetValueAsDecimal(transferLayer[transferLayerIndex].GetUnsortedObjectIndex(borderIDs[transferLayerIndex][borderID]));
                                        else
                                            instanceProportion++;
                                    }
                                }

                                //Child objects that are void of instances are actionable
                                if (instanceProportion == 0)
                                {
                                    // A source with zero total weight cannot be distributed; it is
                                    // reported as UnderfilledGridPoint together with its sorted
                                    // index and is never imported into any target.
                                    errorInCalculation = new ImportResult(ImportResultType.UnderfilledGridPoint, -1, this.GetSortedObjectIndex(sourceKey));
                                    returnErrors.Add(errorInCalculation);
                                }

                                // The total and the found keys are stored even when the total is
                                // 0, so later targets overlapping the same source skip this
                                // computation and, through the check below, skip the source
                                // without reporting it again.
                                globalWeightSurface[sourceUnsortedObjectIndex] = instanceProportion;
                                borderIDda.Add(sourceUnsortedObjectIndex, borderIDs);
                            }

                            //Skip pushing this geo object if errorInCalculation is found!
                            if (errorInCalculation == null)
                            {		// child objects that are void of instances dont need actions
                                // Guards the division below; it also catches later encounters with
                                // a zero-weight source, when errorInCalculation is null again.
                                if (globalWeightSurface[sourceUnsortedObjectIndex] != 0)
                                {		// division through zero -> System.NotSupportedException

                                    // This sums the weights (or counts) of the source's transfer
                                    // objects whose centroid lies inside the target polygon; it is
                                    // not an area.
                                    Decimal intersectionArea = 0;

                                    // Only count the ones within the bounding polygon, not elsewhere outside
                                    for (int transferLayerIndex = 0; transferLayerIndex < transferLayer.Length; transferLayerIndex++)
                                    {
                                        // Only the keys cached for this source are tested, so
                                        // transfer objects outside the source never count toward
                                        // any target.
                                        foreach (int transferKey in borderIDda[sourceUnsortedObjectIndex][transferLayerIndex])
                                        {
                                            Int32 transferLayerUnsortedObjectIndex = transferLayer[transferLayerIndex].GetUnsortedObjectIndex(transferKey);
                                            Point centroid = transferLayer[transferLayerIndex].GetGeoObjectCentroid_Unsorted_Impl(transferLayerUnsortedObjectIndex);

                                            // A centroid inside the target polygon assigns that
                                            // transfer object's whole weight to this target;
                                            // objects crossing the target border are not split.
                                            if (GeometryTools.PointInPolygon(centroid, targetCoords))
                                            {
                                                if (weightsColumn != null && weightsColumn.Length > 0 && weightsColumn[transferLayerIndex] != null)
                                                    intersectionArea += weightsColumn[transferLayerIndex].GetValueAsDecimal(transferLayer[transferLayerIndex].GetUnsortedObjectIndex(transferKey));
                                                else
                                                    intersectionArea++;
                                            }
                                        }
                                    }

                                    //Handle attributes
                                    for (int i = 0; i < resultValues.Length; i++)
                                    {
                                        // Same null rule as the clipping transfer; a null from a
                                        // nullable source column goes to the else branch.
                                        if ((sourceColumns[i].IsNullable_Impl == false) || (sourceColumns[i].IsNull_Impl(sourceUnsortedObjectIndex) == false))
                                        {
                                            switch (adapter.ImportColumnConfigs[i].Action)
                                            {
                                                case ImportAction.CalcFromSource:
                                                    {
                                                        Decimal wert = sourceColumns[i].GetValueAsDecimal(sourceUnsortedObjectIndex);

                                                        //Calculate the area share
                                                        if (globalWeightSurface[sourceUnsortedObjectIndex] == 0)
                                                            continue;

                                                        // The source value is split by the target's share of
                                                        // the source's total weight. Example: total weight
                                                        // 10, 4 of it inside this target, value 500 gives
                                                        // 500 × 4 / 10 = 200.
                                                        wert *= (intersectionArea / globalWeightSurface[sourceUnsortedObjectIndex]);

                                                        // The share replaces the slot instead of adding to
                                                        // it, and one import call is made per source-target
                                                        // pair, so each call carries only this source's
                                                        // contribution.
                                                        resultValues[i] = wert;
                                                        break;
                                                    }
                                                case ImportAction.Disregard: //Copy source result, no change
                                                    // Disregard passes the source value converted to
                                                    // decimal, whereas the clipping transfer copies the
                                                    // raw value.
                                                    resultValues[i] = sourceColumns[i].GetValueAsDecimal(sourceUnsortedObjectIndex);
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            // Null source values are sent as 0 for CalcFromSource
                                            // and DBNull for Disregard, so nothing from the
                                            // previous pair remains in the reused array.
                                            switch (adapter.ImportColumnConfigs[i].Action)
                                            {
                                                case ImportAction.CalcFromSource:
                                                    {
                                                        resultValues[i] = 0.0m;
                                                        break;
                                                    }
                                                case ImportAction.Disregard:
                                                    resultValues[i] = DBNull.Value;
                                                    break;
                                            }
                                        }
                                    }


                                    //Import data and collect errors
                                    ImportResult newResult = adapterImpl.ImportData_Index(unsortedTargetIndex, resultValues);
                                    // The import runs even when no centroid fell inside the
                                    // target, then with a zero share. Failures carry the sorted
                                    // source index as RowIndex, which
                                    // PushData_PointDistribution_Correct turns back into the
                                    // source object.
                                    if (newResult.ResultType != ImportResultType.Success)
                                    {
                                        newResult.RowIndex = this.GetSortedObjectIndex(sourceKey);
                                        returnErrors.Add(newResult);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Resets the progress on normal end, on cancellation and on exceptions alike.
                eventParams.FireReset();
            }
            #endregion

            // An empty array means every pair imported without error, apart from the
            // UnderfilledGridPoint entries added above.
            return returnErrors.ToArray();
        }

        /// <summary>
        /// Re-imports one failed point-distribution source row with corrected values. It recomputes
        /// that source's total weight, visits every target whose bounding box overlaps the source's
        /// box, reads the target's current values, adds the corrected value times that target's
        /// weight share and imports the row again. correctedValues is indexed like
        /// ImportColumnConfigs, and DBNull entries keep the loaded target value. It fires no
        /// progress, cannot be cancelled and returns the first failure or Success, both carrying
        /// the original row index.
        /// </summary>
        public ImportResult PushData_PointDistribution_Correct(ImportResult originalResult, IImportAdapter adapter, Object[] correctedValues, ILayer[] itransferLayer, IColumn[] iweightsColumn)
        {
            if (this._disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            if (!FeatureManager.SupportsFeature("DataDistribution_Infrastructure"))
                throw new NotSupportedException();

            var adapterImpl = (ImportAdapter)adapter;

            Layer targetLayer = adapterImpl.TargetLayer;

            // Same rule as the push method: a non-empty weight array needs one entry per transfer
            // layer.
            if (iweightsColumn != null && iweightsColumn.Length != 0 && itransferLayer.Length != iweightsColumn.Length)
                throw new InvalidOperationException("Err_WrongNumberOfWeightColumns");

            Layer[] transferLayer = new Layer[itransferLayer.Length];
            for (int i = 0; i < transferLayer.Length; i++)
            {
                transferLayer[i] = (Layer)itransferLayer[i];

                if ((transferLayer[i].Type != LayerType.Aggregate) && (transferLayer[i].Type != LayerType.Middle))
                    throw new InvalidOperationException("Err_WrongTransferLayerType");
            }

            Column[] weightsColumn = new Column[0];
            if ((iweightsColumn != null) && (iweightsColumn.Length > 0))
            {
                weightsColumn = new Column[iweightsColumn.Length];
                for (int i = 0; i < iweightsColumn.Length; i++)
                    weightsColumn[i] = (Column)iweightsColumn[i];
            }

            #region Error messages

            if (this.Type != LayerType.Source)
                throw new InvalidOperationException("Err_WrongSourceLayerType");

            if (targetLayer.Type != LayerType.Target)
                throw new InvalidOperationException("Err_WrongTargetLayerType");

            #endregion

            #region Setup

            //Lock all
            this.ReadLock();

            //Get source columns
            Column[] sourceColumns = new Column[adapter.ImportColumnConfigs.Length];
            for (int i = 0; i < adapter.ImportColumnConfigs.Length; i++)
            {
                sourceColumns[i] = (Column)this.GetColumn(adapter.ImportColumnConfigs[i].SourceColIndex);
            }

            //Distribution area for every transfer layer part
            Decimal globalWeightSurface = Decimal.MinValue;
            // globalWeightSurface above uses Decimal.MinValue again as not computed; borderIDs
            // will hold, per transfer layer, the keys found inside the source object, filled once
            // on the first overlapping target and reused for the rest.
            int[][] borderIDs = new int[transferLayer.Length][];
            #endregion

            #region Localize and Reimport to Target Layer

            // originalResult.RowIndex is the sorted source index recorded by the push method; the
            // box read here belongs to that source object, although the variable is named
            // targetGeoBox.
            int unsortedSourceIndex = this.SortedIndexToUnsortedIndex_Impl(originalResult.RowIndex);
            BoundingBox targetGeoBox = this.GetGeoObjectBox_Unsorted_Impl(unsortedSourceIndex);

            // Every target is tested against the source box directly, not through an overlap
            // index; each target whose box overlaps is re-imported, even when no centroid lies
            // inside it and its added share is zero.
            for (Int32 sortedTargetIndex = 0; sortedTargetIndex < targetLayer.LogicalObjectCount_Impl; sortedTargetIndex++)
            {
                //Convert index to unsorted
                Int32 unsortedTargetIndex = targetLayer.SortedIndexToUnsortedIndex_Impl(sortedTargetIndex);

                BoundingBox targetReferenceBox = targetLayer.GetGeoObjectBox_Unsorted_Impl(unsortedTargetIndex);

                if (targetReferenceBox.Overlaps(targetGeoBox))
                {
                    //If this is the first proper overlap between sourceobj and targetobj, calculate overlap again

                    if (globalWeightSurface == Decimal.MinValue)
                    {			// if we haven't done our distribution before

                        // Setting 0 before summing also marks the total as computed for the
                        // following targets.
                        globalWeightSurface = 0;

                        int[] keys = new int[1] { this.UnsortedIndexToKey_Impl(unsortedSourceIndex) };

                        borderIDs = new int[transferLayer.Length][];
                        //Now interpunct own space by different layer, save the specific IDs of each to pass it to the final importer

                        for (int transferLayerIndex = 0; transferLayerIndex < transferLayer.Length; transferLayerIndex++)
                        {
                            borderIDs[transferLayerIndex] = transferLayer[transferLayerIndex].GetOverlappedCentroids(this, keys, true);
                        }

                        for (int transferLayerIndex = 0; transferLayerIndex < transferLayer.Length; transferLayerIndex++)
                        {
                            // Without a weight column each found object counts 1, so adding the
                            // key count gives the same total as the push method's one-by-one
                            // counting.
                            if (weightsColumn != null && weightsColumn.Length > 0 && weightsColumn[transferLayerIndex] != null)
                            {
                                for (int borderID = 0; borderID < borderIDs[transferLayerIndex].Length; borderID++)
                                    globalWeightSurface += weightsColumn[transferLayerIndex].GetValueAsDecimal(transferLayer[transferLayerIndex].GetUnsortedObjectIndex(borderIDs[transferLayerIndex][borderID]));
                            }
                            else
                                globalWeightSurface += borderIDs[transferLayerIndex].Length;			// if we don't have a user-defined weighting column, just count each centroid equally
                        }
                    }

                    Point[][] targetCoords = targetLayer.GetGeoObject_Unsorted_Impl(unsortedTargetIndex).GetCoords();

                    Decimal intersectionArea = 0;

                    for (int transferLayerIndex = 0; transferLayerIndex < transferLayer.Length; transferLayerIndex++)
                    {
                        foreach (int transferKey in borderIDs[transferLayerIndex])
                        {
                            Int32 transferLayerUnsortedObjectIndex = transferLayer[transferLayerIndex].GetUnsortedObjectIndex(transferKey);
                            Point centroid = transferLayer[transferLayerIndex].GetGeoObjectCentroid_Unsorted_Impl(transferLayerUnsortedObjectIndex);

                            // The same centroid-in-target test as the push method, so the shares
                            // match those computed there.
                            if (GeometryTools.PointInPolygon(centroid, targetCoords))
                            {
                                if (weightsColumn != null && weightsColumn.Length > 0 && weightsColumn[transferLayerIndex] != null)
                                    intersectionArea += weightsColumn[transferLayerIndex].GetValueAsDecimal(transferLayer[transferLayerIndex].GetUnsortedObjectIndex(transferKey));
                                else intersectionArea++;
                            }
                        }
                    }

                    //Load original data
                    Object[] resultValues = new Object[adapter.ImportColumnConfigs.Length];
                    // Current target values are looked up by target column key and sorted target
                    // index and converted to decimal; any failure in lookup or conversion, DBNull
                    // included, falls back to 0 for CalcFromSource and DBNull for Disregard.
                    for (int i = 0; i < resultValues.Length; i++)
                    {
                        try
                        {
                            int columnIndex = targetLayer.GetColumnIndex(adapter.ImportColumnConfigs[i].TargetColKey);
                            Object columnEntry = targetLayer[columnIndex, sortedTargetIndex];

                            resultValues[i] = Convert.ToDecimal(columnEntry);
                        }
                        catch
                        {
                            switch (adapter.ImportColumnConfigs[i].Action)
                            {
                                case ImportAction.CalcFromSource:
                                    resultValues[i] = (Decimal)0;
                                    break;
                                case ImportAction.Disregard:
                                    resultValues[i] = DBNull.Value;
                                    break;
                            }
                        }
                    }

                    //Correct result values
                    for (int i = 0; i < resultValues.Length; i++)
                    {
                        // Only corrected entries other than DBNull change a slot; CalcFromSource
                        // entries must be boxed decimals for the cast below.
                        if (correctedValues[i] != DBNull.Value)
                        {
                            switch (adapter.ImportColumnConfigs[i].Action)
                            {
                                case ImportAction.CalcFromSource:
                                    {
                                        Decimal correctedValue = (Decimal)correctedValues[i];

                                        //Calculate the area share
                                        if (globalWeightSurface == 0)
                                            continue;
                                        // Example: corrected value 300, total weight 6, 2 of it
                                        // inside this target, adds 300 × 2 / 6 = 100.
                                        correctedValue *= intersectionArea / globalWeightSurface;
                                        if (correctedValue == 0)
                                            continue;

                                        Decimal result_value = (Decimal)resultValues[i];
                                        // The share is added to the value read from the target, so
                                        // what other sources already put there stays in place.
                                        resultValues[i] = result_value + correctedValue;
                                        break;
                                    }
                                case ImportAction.Disregard:
                                    {
                                        //Copy source result, no change
                                        resultValues[i] = correctedValues[i];
                                        break;
                                    }
                            }
                        }
                    }

                    //Aggregate data
                    ImportResult newResult = adapterImpl.ImportData_Index(unsortedTargetIndex, resultValues);
                    // The first failing target ends the method; later targets are not re-imported.
                    if (newResult.ResultType != ImportResultType.Success)
                    {
                        newResult.RowIndex = originalResult.RowIndex;
                        return newResult;
                    }
                }
            }
            #endregion

            // Success is also returned when no target box overlaps the source and nothing was
            // imported.
            return new ImportResult(ImportResultType.Success, -1, originalResult.RowIndex);
        }

        /// <summary>
        /// This is only used in data aggregation of hierarchies
        /// </summary>
        /// <param name="adapter">Import adapter</param>
        /// <returns>List of errors or empty array</returns>
        public ImportResult[] PushData_Hierarchy(IImportAdapter adapter)
        {
            if (this._disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            var adapterImpl = (ImportAdapter)adapter;
            adapterImpl.BeginImport(false);
            // Both layers must share a base layer and one must be an ancestor of the other;
            // pushing a layer into itself is rejected.
            if (adapterImpl.TargetLayer == this
                || adapterImpl.TargetLayer.BaseLayer != this.BaseLayer
                || (!this.IsAncestorOf(adapterImpl.TargetLayer) && !adapterImpl.TargetLayer.IsAncestorOf(this)))
                throw new InvalidOperationException("Err_LayersMustBeInSameHierarchy");

            this.ReadLock();

            Layer targetLayer = adapterImpl.TargetLayer;
            // The levels choose the branch below: when the source level is greater, each source
            // object's values go to all its target members, otherwise each target receives the
            // values of all its source members.
            int sourceLevel = this.AggregationLevel;
            int targetLevel = targetLayer.AggregationLevel;

            // values is reused for every import call and holds raw source values; this method
            // applies no action-specific calculation itself.
            object[] values = new object[adapter.ImportColumnConfigs.Length];
            Column[] sourceColumns = new Column[adapter.ImportColumnConfigs.Length];
            // needsMax is set by any CalcFromSource column and passed negated as the third
            // argument of GetMemberKeys_Transitive when source members are collected.
            bool needsMax = false;
            for (int i = 0; i < adapter.ImportColumnConfigs.Length; i++)
            {
                sourceColumns[i] = (Column)this.GetColumn(adapter.ImportColumnConfigs[i].SourceColIndex);

                if (adapter.ImportColumnConfigs[i].Action == ImportAction.CalcFromSource)
                    needsMax = true;
            }
            List<ImportResult> errors = new List<ImportResult>();

            if (sourceLevel > targetLevel)
            {
                // Source object membervalue is copied to all target objects below if source object is smaller than target object
                Progress progress = new Progress("Progress_CopyDataToTargetLayer", 0, this.LogicalObjectCount_Impl, 0, true);
                EventProgressParam eventParams = this._project.Backend.CreateProgress(progress);

                eventParams.FireStart();

                try
                {
                    // Copy values from higher layer to lower layer
                    for (Int32 sortedSourceIndex = 0; sortedSourceIndex < this.LogicalObjectCount_Impl; sortedSourceIndex++)
                    {
                        eventParams.FireStep(sortedSourceIndex);
                        if (eventParams.Cancelled)
                            return null;

                        Int32 unsortedSourceIndex = this.SortedIndexToUnsortedIndex_Impl(sortedSourceIndex);
                        Int32 sourceKey = this.UnsortedIndexToKey_Impl(unsortedSourceIndex);
                        // The target members of this source object are found transitively through
                        // the hierarchy.
                        Int32[] targetKeys = targetLayer.GetMemberKeys_Transitive(this, sourceKey, false);

                        // The same raw row goes to every member found above.
                        for (int i = 0; i < values.Length; i++)
                            values[i] = sourceColumns[i][unsortedSourceIndex];

                        foreach (Int32 targetKey in targetKeys)
                        {
                            eventParams.FireStep(sortedSourceIndex);
                            if (eventParams.Cancelled)
                                return null;

                            Int32 unsortedTargetIndex = targetLayer.GetUnsortedObjectIndex(targetKey);

                            ImportResult newResult = adapterImpl.ImportData_Index(unsortedTargetIndex, values);
                            if (newResult.ResultType != ImportResultType.Success)
                            {
                                newResult.RowIndex = sortedSourceIndex;
                                errors.Add(newResult);
                                // After the first failed target the remaining members of this
                                // source are skipped, so at most one error per source is recorded,
                                // carrying its sorted source index.
                                break;
                            }
                        }
                    }
                }
                finally
                {
                    eventParams.FireReset();
                }
            }
            else
            {
                // Sum values from from lower layer to higher layer
                Progress progress = new Progress("Progress_CopyDataToTargetLayer", 0, targetLayer.LogicalObjectCount_Impl, 0, true);
                EventProgressParam eventParams = this._project.Backend.CreateProgress(progress);

                eventParams.FireStart();

                try
                {
                    // Progress here counts target objects, whereas the other branch counts source
                    // objects.
                    for (Int32 sortedTargetIndex = 0; sortedTargetIndex < targetLayer.LogicalObjectCount_Impl; sortedTargetIndex++)
                    {
                        eventParams.FireStep(sortedTargetIndex);
                        if (eventParams.Cancelled)
                            return null;

                        Int32 unsortedTargetIndex = targetLayer.SortedIndexToUnsortedIndex_Impl(sortedTargetIndex);
                        Int32 targetKey = targetLayer.UnsortedIndexToKey_Impl(unsortedTargetIndex);
                        // Each source member is imported in its own adapter call for the same
                        // target row.
                        Int32[] sourceKeys = this.GetMemberKeys_Transitive(targetLayer, targetKey, !needsMax);

                        foreach (Int32 sourceKey in sourceKeys)
                        {
                            eventParams.FireStep(sortedTargetIndex);
                            if (eventParams.Cancelled)
                                return null;

                            Int32 unsortedSourceIndex = this.GetUnsortedObjectIndex(sourceKey);

                            for (int i = 0; i < values.Length; i++)
                                values[i] = sourceColumns[i][unsortedSourceIndex];

                            ImportResult newResult = adapterImpl.ImportData_Index(unsortedTargetIndex, values);
                            if (newResult.ResultType != ImportResultType.Success)
                            {
                                // Every failing member is recorded with its sorted source index,
                                // and the loop carries on with the next member.
                                newResult.RowIndex = this.UnsortedIndexToSortedIndex_Impl(unsortedSourceIndex);
                                errors.Add(newResult);
                            }
                        }
                    }
                }
                finally
                {
                    eventParams.FireReset();
                }
            }

            // An empty array means every call succeeded; null is returned only on cancellation.
            return errors.ToArray();
        }

        /// <summary>
        /// Re-imports one failed hierarchy row with corrected values, using the same layer checks
        /// and level rule as PushData_Hierarchy and passing correctedValues to the adapter
        /// unchanged. It fires no progress and returns the first failure or Success, each with the
        /// original row index.
        /// </summary>
        public ImportResult PushData_Hierarchy_Correct(ImportResult originalResult, IImportAdapter adapter, Object[] correctedValues)
        {
            if (this._disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            var adapterImpl = (ImportAdapter)adapter;
            if (adapterImpl.TargetLayer == this
                || adapterImpl.TargetLayer.BaseLayer != this.BaseLayer
                || (!this.IsAncestorOf(adapterImpl.TargetLayer) && !adapterImpl.TargetLayer.IsAncestorOf(this)))
                throw new InvalidOperationException("Err_LayersMustBeInSameHierarchy");
            this.ReadLock();

            Layer targetLayer = adapterImpl.TargetLayer;
            int sourceLevel = this.AggregationLevel;
            int targetLevel = targetLayer.AggregationLevel;


            if (sourceLevel > targetLevel)
            {
                // Source object membervalue is copied to all target objects below if source object is smaller than target object
                Int32 unsortedSourceIndex = this.SortedIndexToUnsortedIndex_Impl(originalResult.RowIndex);
                Int32 sourceKey = this.UnsortedIndexToKey_Impl(unsortedSourceIndex);
                // Every target member of the failed source receives the same corrected row.
                Int32[] targetKeys = targetLayer.GetMemberKeys_Transitive(this, sourceKey, false);

                foreach (Int32 targetKey in targetKeys)
                {
                    Int32 unsortedTargetIndex = targetLayer.GetUnsortedObjectIndex(targetKey);

                    ImportResult newResult = adapterImpl.ImportData_Index(unsortedTargetIndex, correctedValues);
                    if (newResult.ResultType != ImportResultType.Success)
                    {
                        newResult.RowIndex = originalResult.RowIndex;
                        return newResult;
                    }
                }
            }
            else
            {
                // Sum values from from lower layer to higher layer
                Int32 unsortedSourceIndex = this.SortedIndexToUnsortedIndex_Impl(originalResult.RowIndex);
                Int32 sourceKey = this.UnsortedIndexToKey_Impl(unsortedSourceIndex);

                // The walk starts at the failed source object and moves up one owner level for
                // each layer on the path until it reaches the target object.
                int lastUnsortedIndex = unsortedSourceIndex;
                int lastKey = sourceKey;

                // Iterate over complete path from source to target, skipping the source itself
                foreach (Layer p in GetOwnerPath(targetLayer))
                {
                    // For each layer p other than this one, the owner key is read from p's member
                    // column at the index reached so far and then turned into an index in p.
                    if (p != this)
                    {
                        // And get owner from previous object
                        lastKey = ((Column)p.MemberColumn).GetOwnerKey(lastUnsortedIndex);

                        // Check if owner is present, if not leave method (can also be that it is not in memory)
                        if (lastKey < 0)
                            return new ImportResult(ImportResultType.OwnerLayerMissing, -1, originalResult.RowIndex);

                        lastUnsortedIndex = p.GetUnsortedObjectIndex(lastKey);
                    }
                }

                // Only the single owning target object is re-imported, and the adapter's result is
                // returned whatever its type, with the original row index.
                ImportResult result = adapterImpl.ImportData_Index(lastUnsortedIndex, correctedValues);
                result.RowIndex = originalResult.RowIndex;
                return result;
            }

            // Reached only by the member-copy branch after every import succeeded, including when
            // the source had no members.
            return new ImportResult(ImportResultType.Success, -1, originalResult.RowIndex);
        }

        #endregion

        #endregion
    }
}
