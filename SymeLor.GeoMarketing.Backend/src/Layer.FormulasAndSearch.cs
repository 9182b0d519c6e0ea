using System;
#if !PLUGIN
using SymeLor.GeoMarketing.Backend.Formulas;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
#endif
#if !COMPATIBILITY
using SymeLor.GeoMarketing.Shared;
#endif
using SymeLor.GeoMarketing.Compatibility;
#if !COMPATIBILITY && !MIGRATE && !PLUGIN && !REPORTS
using SymeLor.GeoMarketing.Filters;
#endif
using System.Drawing;
using System.Collections.Generic;
using System.Linq;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Layer : ProjectMember, ILayer
    {
        #region Implementation of ILayer

        public void AdjustFixation(bool pensLayoutFixed, bool symbolsLayoutFixed, bool fontsLayoutFixed)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction ta = StartAndGetTransaction("TA_AdjustFixation");
            try
            {
                WriteLock(ta);
                if (!_extendedDataCached)
                {
                    LoadExtendedData();
                }

                ta.SaveObjectMemento(this);
                
                _fixFlags=GeoMarketing.Backend.FixFlags.GeoFixed;
                if (pensLayoutFixed)
                {
                    _fixFlags |=GeoMarketing.Backend.FixFlags.PensLayoutFixed;
                }
                if (symbolsLayoutFixed)
                {
                    _fixFlags |=GeoMarketing.Backend.FixFlags.SymbolsLayoutFixed;
                }
                if (fontsLayoutFixed)
                {
                    _fixFlags |=GeoMarketing.Backend.FixFlags.FontsLayoutFixed;
                }
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
        }

        public bool PensAreLayoutFixed
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }

                Transaction ta = StartAndGetTransaction();
                try
                {
                    ReadLock(ta);
                    if (!_extendedDataCached)
                    {
                        LoadExtendedData();
                    }

                    return (FixFlags & GeoMarketing.Backend.FixFlags.PensLayoutFixed) != 0;
                }
                catch
                {
                    RollbackTransaction();
                    throw;
                }
                finally
                {
                    CommitTransaction();
                }
            }
        }

        public bool SymbolsAreLayoutFixed
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }

                Transaction ta = StartAndGetTransaction();
                try
                {
                    ReadLock(ta);
                    if (!_extendedDataCached)
                    {
                        LoadExtendedData();
                    }

                    return (FixFlags & GeoMarketing.Backend.FixFlags.SymbolsLayoutFixed) != 0;
                }
                catch
                {
                    RollbackTransaction();
                    throw;
                }
                finally
                {
                    CommitTransaction();
                }
            }
        }

        public bool FontsAreLayoutFixed
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }

                Transaction ta = StartAndGetTransaction();
                try
                {
                    ReadLock(ta);
                    if (!_extendedDataCached)
                    {
                        LoadExtendedData();
                    }

                    return (FixFlags & GeoMarketing.Backend.FixFlags.FontsLayoutFixed) != 0;
                }
                catch
                {
                    RollbackTransaction();
                    throw;
                }
                finally
                {
                    CommitTransaction();
                }
            }
        }

        #endregion

        #region Implementation of ILayerInternal
        public void CountPartition2D(int xColumnID, CategoryRange[] xClassBounds, int yColumnID, CategoryRange[] yClassBounds, int[,] objectCount, IMapLayer mapLayer)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction ta = StartAndGetTransaction();
            try
            {
                ReadLock(ta);
                if (!_extendedDataCached)
                {
                    LoadExtendedData();
                }

                if (mapLayer != null)
                {
                    ((Page)((ILayoutElement)((IMapItem)mapLayer).Map).Page).Layout.ReadLock(ta);
                }

                for (int x = 0; x < xClassBounds.Length; x++)
                {
                    for (int y = 0; y < yClassBounds.Length; y++)
                    {
                        objectCount[x, y] = 0;
                    }
                }

                Column xColumn = (Column)GetColumnByID(xColumnID);
                Column yColumn = (Column)GetColumnByID(yColumnID);
                if (xColumn == null || yColumn == null)
                {
                    return;
                }

                for (int i = 0; i < PhysicalObjectCount_Impl; i++)
                {
                    if (IsDeletedOrGrouped_Impl(i))
                    {
                        continue;
                    }
                    if (mapLayer != null && !((MapLayer)mapLayer).IsObjectVisible_Impl(i))
                    {
                        continue;
                    }
                    if (xColumn.IsNullable_Impl && xColumn.IsNull_Impl(i))
                    {
                        continue;
                    }
                    if (yColumn.IsNullable_Impl && yColumn.IsNull_Impl(i))
                    {
                        continue;
                    }

                    decimal xValue = xColumn.GetValueAsDecimal(i);
                    decimal yValue = yColumn.GetValueAsDecimal(i);

                    int x = Column.GetCategoryIndex(xValue, xClassBounds);
                    int y = Column.GetCategoryIndex(yValue, yClassBounds);

                    if (x < 0 || y < 0)
                    {
                        continue;
                    }

                    object counter = objectCount[x, y];
                    objectCount[x, y] = (int)counter + 1;


                }
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
        }

        #endregion
        #region Implementation of ILayerInternal: Tests, Data Retrieval

        /// <summary>
        /// Checks whether a selection formula is valid
        /// </summary>
        /// <param name="formula">The formula</param>
        /// <returns>null if the formula is valid, or a corresponding parse exception</returns>
        public ParseException TestSelectionFormula(string formula)
        {
            return TestFormula(formula, FormulaDataType.Boolean);
        }

        public ParseException TestFormula(string formula, FormulaDataType requiredType)
        {
            Scanner sc = new Scanner(formula);
            Parser pa = new Parser(sc);
            pa.Layer = this;
            try
            {
                pa.Parse();
            }
            catch (ParseException pe)
            {
                return pe;
            }
            if (pa.Result != null)
            {
                pa.Result.Dispose();
            }

            if (pa.Result == null)
            {
                return new ParseException("Err_InvalidExpression", formula.Length);
            }

            switch (requiredType)
            {
                case FormulaDataType.Numeric:
                    if (pa.Result.Type() != FormulaDataType.Numeric)
                    {
                        return new ParseException("Err_ExpressionMustBeNumeric", pa.Result.Position);
                    }
                    break;
                case FormulaDataType.Boolean:
                    if (pa.Result.Type() != FormulaDataType.Boolean)
                    {
                        return new ParseException("Err_ExpressionMustBeBoolean", pa.Result.Position);
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Replaces every occurence (only once) of a translateable column-name within a formulastring 
        /// with with its corresponding database reference.
        /// </summary>
        /// <param name="formulaString">The formula string to be (de)coded</param>
        /// <returns>The uncoded formula string</returns>
        public string NormalizeFormula(string formulaString)
        {
            try 
	        {	        
                Scanner sc = new Scanner(formulaString);
                Parser pa = new Parser(sc);
                pa.Layer = this;
                pa.Parse();
                if (pa.Result != null)
                {
                    pa.Result.Dispose();
                }
                return pa.UncodeColumns(formulaString);
	        }
	        catch
	        {
		        return formulaString;
	        }
        }

        /// <summary>
        /// Gets the ID of all geographic objects that match a certain formula
        /// </summary>
        /// <param name="formula">The formula</param>
        /// <returns>An array of IDs</returns>
        /// <exception cref="System.ObjectDisposedException">Thrown when the object has been disposed</exception>
        /// <exception cref="System.Exception">Thrown when the formula is invalid as a predicate</exception>
        public int[] GetMatchingKeys(string formula)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction ta = StartAndGetTransaction();
            try
            {
                ReadLock(ta);

                List<int> keys = new List<int>();
                using (FormulaBrick brick = ParsePredicate(formula))
                {
                    Progress prog = new Progress("Progress_EvaluateFormula", 0, PhysicalObjectCount_Impl, 0, false);
                    EventProgressParam ep = _project.Backend.CreateProgress( prog);
                    ep.FireStart();
                    try
                    {
                        for (int i = 0; i < PhysicalObjectCount_Impl; i++)
                        {
                            if (IsDeletedOrGrouped_Impl(i))
                            {
                                continue;
                            }
                            ep.FireStep(i);

                            object result = brick.Evaluate(i);
                            if (!Convert.IsDBNull(result) &&
                                (bool)result)
                            {
                                keys.Add(UnsortedIndexToKey_Impl(i));
                            }
                        }
                    }
                    finally
                    {
                        ep.FireReset();
                    }
                }

                return keys.ToArray();
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
        }

        /// <summary>
        /// Filters a set of keys using a certain expression
        /// </summary>
        /// <param name="formulaString">An expression which matches geographic objects</param>
        /// <param name="keyList">An array of keys</param>
        /// <exception cref="System.ObjectDisposedException">Thrown when the object has been disposed</exception>
        public int[] FilterKeys(string formulaString, int[] keyList)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction ta = StartAndGetTransaction();
            try
            {
                ReadLock(ta);

                List<int> result = new List<int>();
                using (FormulaBrick brick = ParsePredicate(formulaString))
                {
                    foreach (int key in keyList)
                    {
                        int index = GetUnsortedObjectIndex(key);
                        if (IsDeletedOrGrouped_Impl(index))
                        {
                            continue;
                        }
                        object o = brick.Evaluate(index);
                        if (!Convert.IsDBNull(o) && (bool)o)
                        {
                            result.Add(key);
                        }
                    }
                }

                return result.ToArray();
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
        }

        /// <summary>
        /// Parses a string into a predicate, that is a formula evaluating to a boolean value
        /// </summary>
        /// <param name="formula">The string to be parsed</param>
        /// <returns>The root element of the parsed formula object tree representation</returns>
        /// <exception cref="ParseException">Thrown when the formula could not be parsed.</exception>
        internal FormulaBrick ParsePredicate(string formula)
        {
            Scanner sc = new Scanner(formula);
            Parser pa = new Parser(sc);
            pa.Layer = this;
            pa.Parse();

            FormulaBrick fb = pa.Result.CollapseConstants();
            if (fb.Type() != FormulaDataType.Boolean)
            {
                fb.Dispose();
                throw new ParseException("Err_ExpressionMustBeBoolean", fb.Position);
            }

            return fb;
        }

        /// <summary>
        /// Analyzes a formula
        /// </summary>
        /// <param name="formula">The formula</param>
        /// <param name="formulaType">The type of the formula (constant, column reference, operation)</param>
        /// <param name="dataType">The data type the formula evaluates to</param>
        /// <param name="name">The name of the column (if the formula is a column reference) or the operator (if the formula is an operation), otherwise empty</param>
        /// <param name="children">The child formulas (if the formula is a column reference, this is an array of one string, if the formula is a operation, this is an array of as many strings as the operator has arguments, if the formula is a constant this as an array of one empty string)</param>
        /// <exception cref="System.ObjectDisposedException">Thrown when the object has been disposed</exception>
        /// <exception cref="System.Exception">Thrown when the formula could not be parsed</exception>
        public void AnalyzeFormula(string formula, out FormulaType formulaType, out FormulaDataType dataType, out string name, out string[] children)
        {
            Scanner sc = new Scanner(formula);
            Parser pa = new Parser(sc);
            pa.Layer = this;
            pa.Parse();
            using (FormulaBrick result = pa.Result)
            {
                dataType = result.Type();

                if (result is NumberBrick ||
                    result is StringBrick)
                {
                    formulaType = FormulaType.Literal;
                }
                else if (result is ColumnBrick)
                {
                    formulaType = FormulaType.ColumnReference;
                }
                else
                {
                    formulaType = FormulaType.Expression;
                }

                name = result.Name;
                children = result.Children(formula);
            }
        }

        /// <summary>
        /// Returns all geographic objects in this layer which are accessible by a given route from a given starting point
        /// </summary>
        /// <param name="routingIndices">All routing indices of the project</param>
        /// <param name="centralPoint">The starting point</param>
        /// <param name="kmDistance">The maximum driving distance in kilometers</param>
        /// <param name="direction">Whether to travel inward (ending at the starting point) or outward (starting from the starting point)</param>
        /// <param name="ml">The map layer corresponding to the layer used to eliminate objects that are not visible in the map. May be null.</param>
        internal int[] GetDriveDistanceIndices(IRoutingIndex[] routingIndices, Point centralPoint, float kmDistance, IsochronDirection direction, MapLayer ml)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction ta = StartAndGetTransaction();
            try
            {
                ReadLock(ta);
                return GetDriveDistanceIndices_Impl(routingIndices, centralPoint, kmDistance, direction, new Layer[]{this}, new MapLayer[]{ml}, _project.Backend, ta)[0];
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
        }
        /// <summary>
        /// Returns all geographic objects in this layer which are accessible by a given route from a given starting point
        /// </summary>
        /// <param name="routingIndices">All routing indices of the project</param>
        /// <param name="centralPoint">The starting point</param>
        /// <param name="minutes">The maximum traveling duration in minutes</param>
        /// <param name="direction">Whether to travel inward (ending at the starting point) or outward (starting from the starting point)</param>
        /// <param name="ml">The map layer corresponding to the layer used to eliminate objects that are not visible in the map. May be null.</param>
        internal int[] GetDriveTimeIndices(IRoutingIndex[] routingIndices, Point centralPoint, float minutes, SpeedProfile speedProfile, IsochronDirection direction, MapLayer ml)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction ta = StartAndGetTransaction();
            try
            {
                ReadLock(ta);
                return GetDriveTimeIndices_Impl(routingIndices, centralPoint, minutes, speedProfile, direction, new Layer[]{this}, new MapLayer[]{ml}, _project.Backend, ta)[0];
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
        }

        internal static int[][] GetDriveDistanceIndices_Impl(IRoutingIndex[] routingIndices, Point centralPoint, float kmDistance, IsochronDirection direction, Layer[] layers, MapLayer[] mls, Backend backend, Transaction ta)
        {
            RoutingVertex? startingVertex = RoutingIndex.NextVertex(routingIndices, centralPoint, true, 0.020f);
            if (!startingVertex.HasValue)
            {
                startingVertex = RoutingIndex.NextVertex(routingIndices, centralPoint, false, 10.0f);
            }

            if (!startingVertex.HasValue)
            {
                int[][] errResult = new int[layers.Length][];
                for (int i = 0; i < errResult.Length; i++)
                {
                    errResult[i] = new int[0];
                }
                return errResult;
            }

            List<int>[] resultList = new List<int>[layers.Length];

            BoundingBox totalBoundingBox = new BoundingBox(startingVertex.Value.GeoPosition);
            using (CachedBTree<RoutingVertex, bool> reachedList = new CachedBTree<RoutingVertex, bool>(Backend.CacheManager, false))
            {
                backend.RouteOutward(routingIndices, startingVertex.Value, IsochronCalcMode.Kilometers, kmDistance, new SpeedProfile(), direction, reachedList, ref totalBoundingBox, null, ta);

                //make the bounding box a bit bigger to enhance matching speed
                totalBoundingBox.ExtendBuffer(10f);

                //Build Column to Layer array to avoid repeated calls to overlap indices calculation in case of multiple identical layers.
                Dictionary<Layer, List<int>> colToLayerArr = new Dictionary<Layer, List<int>>();
                Dictionary<Layer, int[]> overlaps = new Dictionary<Layer, int[]>();
                int totalNumberOfObjects = 0;
                for (int i = 0; i < layers.Length; i++)
                {
                    resultList[i] = new List<int>();
                    if (colToLayerArr.ContainsKey(layers[i]))
                    {
                        colToLayerArr[layers[i]].Add(i);
                    }
                    else
                    {
                        List<int> result = new List<int>();
                        result.Add(i);
                        colToLayerArr[layers[i]] = result;

                        int[] layerOverlaps = layers[i].GetOverlappingUnsortedIndices_Impl(totalBoundingBox);
                        totalNumberOfObjects += layerOverlaps.Length;
                        overlaps[layers[i]] = layerOverlaps;
                    }
                }

                Progress prog = new Progress("Progress_MatchObjects", 0, totalNumberOfObjects, 0);
                EventProgressParam ep = backend.CreateProgress(prog);
                ep.FireStart();
                try
                {
                    int c = 0;
                    foreach (KeyValuePair<Layer, List<int>> kvp in colToLayerArr)
                    {
                        Layer layer = kvp.Key;
                        List<int> responsibleIndices = kvp.Value;
                        int[] rowOverlaps = overlaps[layer];

                        for (int i = 0; i < rowOverlaps.Length; i++)
                        {
                            ep.FireStep(c++);
                            if (ep.Cancelled)
                            {
                                throw new TransactionCancelledException();
                            }
                            int keyToMatch = rowOverlaps[i];

                            bool atLeastOneVisible = false;
                            foreach (int index in responsibleIndices)
                            {
                                if (mls[index] == null || mls[index].IsObjectVisible_Impl(keyToMatch))
                                {
                                    atLeastOneVisible = true;
                                    break;
                                }                                
                            }
                            if (!atLeastOneVisible)
                            {
                                continue;
                            }

                            RoutingVertex? matchedVertex = RoutingIndex.NextVertex(routingIndices, layer.GetGeoObjectCentroid_Unsorted_Impl(keyToMatch), true, 0.020f);
                            if (!matchedVertex.HasValue)
                            {
                                matchedVertex = RoutingIndex.NextVertex(routingIndices, layer.GetGeoObjectCentroid_Unsorted_Impl(keyToMatch), false, 10.0f);
                            }

                            if (matchedVertex != null && reachedList.ContainsKey(matchedVertex.Value))
                            {
                                foreach (int index in responsibleIndices)
                                {
                                    if (mls[index] == null || mls[index].IsObjectVisible_Impl(keyToMatch))
                                    {
                                        resultList[index].Add(keyToMatch);
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    ep.FireReset();
                }
            }

            int[][] result2 = new int[resultList.Length][];
            for (int i = 0; i < result2.Length; i++)
            {
                result2[i] = resultList[i].ToArray();
            }
            return result2;
        }

        internal static int[][] GetDriveTimeIndices_Impl(IRoutingIndex[] routingIndices, Point centralPoint, float minutes, SpeedProfile profile, IsochronDirection direction, Layer[] layers, MapLayer[] mls, Backend backend, Transaction ta)
        {
            RoutingVertex? startingVertex = RoutingIndex.NextVertex(routingIndices, centralPoint, true, 0.020f);
            if (!startingVertex.HasValue)
            {
                startingVertex = RoutingIndex.NextVertex(routingIndices, centralPoint, false, 10.0f);
            }

            if (!startingVertex.HasValue)
            {
                int[][] errResult = new int[layers.Length][];
                for (int i = 0; i < errResult.Length; i++)
                {
                    errResult[i] = new int[0];
                }
                return errResult;
            }

            BoundingBox totalBoundingBox = new BoundingBox(startingVertex.Value.GeoPosition);
            List<int>[] resultList = new List<int>[layers.Length];

            using (CachedBTree<RoutingVertex, bool> reachedList = new CachedBTree<RoutingVertex, bool>(Backend.CacheManager, false))
            {
                backend.RouteOutward(routingIndices, startingVertex.Value, IsochronCalcMode.Minutes, minutes, profile, direction, reachedList, ref totalBoundingBox, null, ta);

                //make the bounding box a bit bigger to enhance matching speed
                totalBoundingBox.ExtendBuffer(10f);

                //Build Column to Layer array to avoid repeated calls to overlap indices calculation in case of multiple identical layers.
                Dictionary<Layer, List<int>> colToLayerArr = new Dictionary<Layer, List<int>>();
                Dictionary<Layer, int[]> overlaps = new Dictionary<Layer, int[]>();
                int totalNumberOfObjects = 0;
                for (int i = 0; i < layers.Length; i++)
                {
                    resultList[i] = new List<int>();
                    if (colToLayerArr.ContainsKey(layers[i]))
                    {
                        colToLayerArr[layers[i]].Add(i);
                    }
                    else
                    {
                        List<int> result = new List<int>();
                        result.Add(i);
                        colToLayerArr[layers[i]] = result;

                        int[] layerOverlaps = layers[i].GetOverlappingUnsortedIndices_Impl(totalBoundingBox);
                        totalNumberOfObjects += layerOverlaps.Length;
                        overlaps[layers[i]] = layerOverlaps;
                    }
                }

                Progress prog = new Progress("Progress_MatchObjects", 0, totalNumberOfObjects, 0);
                EventProgressParam ep = backend.CreateProgress(prog);
                ep.FireStart();
                try
                {
                    int c = 0;
                    foreach (KeyValuePair<Layer, List<int>> kvp in colToLayerArr)
                    {
                        Layer layer = kvp.Key;
                        List<int> responsibleIndices = kvp.Value;
                        int[] rowOverlaps = overlaps[layer];

                        for (int i = 0; i < rowOverlaps.Length; i++)
                        {
                            ep.FireStep(c++);
                            if (ep.Cancelled)
                            {
                                throw new TransactionCancelledException();
                            }
                            int keyToMatch = rowOverlaps[i];

                            bool atLeastOneVisible = false;
                            foreach (int index in responsibleIndices)
                            {
                                if (mls[index] == null || mls[index].IsObjectVisible_Impl(keyToMatch))
                                {
                                    atLeastOneVisible = true;
                                    break;
                                }
                            }
                            if (!atLeastOneVisible)
                            {
                                continue;
                            }

                            RoutingVertex? matchedVertex = RoutingIndex.NextVertex(routingIndices, layer.GetGeoObjectCentroid_Unsorted_Impl(keyToMatch), true, 0.020f);
                            if (!matchedVertex.HasValue)
                            {
                                matchedVertex = RoutingIndex.NextVertex(routingIndices, layer.GetGeoObjectCentroid_Unsorted_Impl(keyToMatch), false, 10.0f);
                            }

                            if (matchedVertex != null && reachedList.ContainsKey(matchedVertex.Value))
                            {
                                foreach (int index in responsibleIndices)
                                {
                                    if (mls[index] == null || mls[index].IsObjectVisible_Impl(keyToMatch))
                                    {
                                        resultList[index].Add(keyToMatch);
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    ep.FireReset();
                }
            }

            int[][] result2 = new int[resultList.Length][];
            for (int i = 0; i < result2.Length; i++)
            {
                result2[i] = resultList[i].ToArray();
            }
            return result2;
        }

        #endregion
        #region Implementation of ILayerInternal: Misc.

        /// <summary>
        /// Finds the first value in a column that matches a given value exactly.
        /// </summary>
        /// <param name="columnIndex">The column index</param>
        /// <param name="value">The value to match</param>
        /// <returns>Key-index. -1 if no object with the given value is present.</returns>
        public int FindValue(int columnIndex, object value)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction ta = StartAndGetTransaction();
            try
            {
                ReadLock(ta);
                if (!_extendedDataCached)
                {
                    LoadExtendedData();
                }

                int unsortedResult = _columns[columnIndex].FindValue(value);
                if (unsortedResult < 0)
                {
                    return unsortedResult;
                }
                else
                {
                    return UnsortedIndexToSortedIndex_Impl(unsortedResult);
                }
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
        }

        
        /// <summary>
        /// Finds the first value in a column that matches a given value
        /// </summary>
        /// <param name="columnIndex">The column index</param>
        /// <param name="value">The value to match</param>
        /// <param name="matchType">The match type that specifies how the values are compared</param>
        /// <returns>Key-index of the matching value. -1 if no match was found.</returns>
        public int FindValue(int columnIndex, object value, ImportMatchType matchType)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction ta = StartAndGetTransaction();
            try
            {
                ReadLock(ta);
                if (!_extendedDataCached)
                {
                    LoadExtendedData();
                }

                int unsortedResult = _columns[columnIndex].FindValue(value, matchType, 0);
                if (unsortedResult < 0)
                {
                    return unsortedResult;
                }
                else
                {
                    return UnsortedIndexToSortedIndex_Impl(unsortedResult);
                }
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
        }


        /// <summary>
        /// Iterates to the next match of a given string within the specified columns .
        /// </summary>
        /// <param name="value">The value to match</param>
        /// <param name="columnIDs">An array of IDs specifying the columns which are to be examined</param>
        /// <param name="findType">The matching condition</param>
        /// <param name="lastMatchIndex">On call, this is the index of the geographic object that was matched on the last call, on return of the method call, this is the index of the next geographic object in the direction given by the function parameters. If no new match was found, this value remains unchanged. To start a new query, set this to -1</param>
        /// <param name="lastMatchColumn">On call, this is the index of the column that was matched on the last call, on return of the method call, this is the index of the next column in the direction given by the function parameters. If no new match was found, this value remains unchanged. To start a new query, set this to -1</param>
        public void FindValue(string value, int[] columnIDs, FindFlags findType, ref int lastMatchIndex, ref int lastMatchColumn)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction ta = StartAndGetTransaction();
            try
            {
                FindValue_Impl(value, columnIDs, findType, ref lastMatchIndex, ref lastMatchColumn, null, ta);
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
        }

        #endregion
    }
}
