/*
 * Answers distinct-value queries on a column and splits numeric column values into categories,
 * then counts how many objects fall into each category. Each public entry point checks disposal,
 * opens a layer transaction with a read lock, and then scans physical object indices. Objects that
 * are deleted or grouped are skipped, null values are skipped, and so are objects not visible in a
 * given map layer. The collected values and a PartitionReply go to a private dispatcher. The
 * dispatcher fills the category bounds in place with one of five strategies, counts values per
 * category if asked, and widens the outer bounds to round powers of ten. GetCategoryIndex maps a
 * value to its category for counting, and NiceBound picks a rounded cut value between two
 * neighbouring sorted values.
 */
namespace SymeLor.GeoMarketing.Backend
{
	#region Using Directives

	using System;
	using System.Collections;
	using System.Collections.Generic;

	using SymeLor.GeoMarketing.Interfaces;
	using SymeLor.GeoMarketing.Shared;

	
	#endregion

	/// <summary>
	/// Logical Class, representing a column within a layer.
	/// </summary>
	public partial class Column : IColumn
	{
        #region Non Public Method Declarations
        /// <summary>
        /// select distinct(itsx)
        /// </summary>
        public object[] GetDistinctValues(int maxValueCount, int maxObjectCount, out Boolean incomplete, bool returnEmptyClass, int[] selectedKeys)
        {
            // Works from an explicit list of object keys rather than the current selection. Only
            // the first maxObjectCount keys are looked at. Each key is turned into a physical
            // index before the scan.
            if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName); }
            Transaction transaction = _layer.StartAndGetTransaction();
            try
            {
                _layer.ReadLock(transaction);
                // The Hashtable serves as a set: values are keys and the stored value is always
                // null, so ContainsKey gives the duplicate check. It is built before the zero
                // check, so the capacity argument is evaluated even on the early-return path.
                Hashtable hashtable = new System.Collections.Hashtable(maxValueCount);
                if (maxValueCount == 0)
                {
                    // A zero value limit counts as incomplete straight away, with no objects read.
                    incomplete = true;
                    return new object[0];
                }
                // Example: 10 selected keys and maxObjectCount 4 give 4 indices, taken from
                // selectedKeys[0..3].
                int[] indices = new int[Math.Min(selectedKeys.Length, maxObjectCount)];
                for (int i = 0; i < indices.Length; i++)
                {
                    // Keys are mapped to unsorted physical object indices, the same index space
                    // used by IsDeletedOrGrouped_Impl, IsNull_Impl and the indexer below.
                    indices[i] = _layer.GetUnsortedObjectIndex(selectedKeys[i]);
                }

                object cur;
                foreach (int objectIndex in indices)
                {
                    
                    if (_layer.IsDeletedOrGrouped_Impl(objectIndex))
                    {
                        continue;
                    }

                    // The null test only runs for nullable columns, so a non-nullable column reads
                    // every non-deleted value.
                    if (_nullable && IsNull_Impl(objectIndex))
                    {
                        continue;
                    }

                    cur = this[objectIndex];
                    if (hashtable.ContainsKey(cur))
                    {
                        continue;
                    }

                    // Only a value equal to the empty string matches here, so this filter affects
                    // only string columns. It runs after the duplicate check, so an empty string
                    // is never put into the set when returnEmptyClass is false.
                    if (!returnEmptyClass && cur.Equals(""))
                    {
                        continue;
                    }

                    hashtable.Add(cur, null);

                    // Reaching the value limit ends the scan with incomplete set to true. The flag
                    // is set even when the value just added was the last distinct one, so it means
                    // the limit was hit, not that more values surely exist.
                    if (hashtable.Count >= maxValueCount)
                    {
                        object[] valArray = new object[hashtable.Count];
                        hashtable.Keys.CopyTo(valArray, 0);

                        // String values use the natural comparer, so embedded numbers order by
                        // their numeric value. Other types fall back to their own IComparable
                        // order.
                        if (_type == ColumnType._STRING)
                        {
                            Array.Sort(valArray, new NaturalStringComparer());
                        }
                        else
                        {
                            Array.Sort(valArray);
                        }
                        incomplete = true;
                        return valArray;
                    }
                }

                object[] rc = new object[hashtable.Count];
                hashtable.Keys.CopyTo(rc, 0);

                if (_type == ColumnType._STRING)
                {
                    Array.Sort(rc, new NaturalStringComparer());
                }
                else
                {
                    Array.Sort(rc);
                }

                // Without hitting the value limit, the result counts as incomplete only when the
                // object limit is below the number of selected keys. This compares against
                // the number of selected keys, not the physical count.
                incomplete = maxObjectCount < selectedKeys.Length;
                return rc;
            }
            catch
            {
                // Any exception rolls back and is rethrown. The finally block runs on both the
                // normal and the exception path.
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// select distinct(itsx) from this [selection]
        /// </summary>
        public object[] GetDistinctValuesInSelection(int maxCount, out Boolean incomplete)
        {
            // Scans every physical object and keeps those selected in the current user view. The
            // view is cast to UserLayerView, so a view of any other type throws
            // InvalidCastException.
            if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName); }
            Transaction transaction = _layer.StartAndGetTransaction();
            try
            {
                _layer.ReadLock(transaction);
                Hashtable hashtable = new System.Collections.Hashtable(maxCount);
                UserLayerView userLayerView = (UserLayerView)_layer.CurrentUserView;
                // The flag starts false and becomes true only when the limit breaks the loop.
                // Unlike GetDistinctValues, reaching the end of the scan never sets it.
                incomplete = false;

                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
                {
                    if (_layer.IsDeletedOrGrouped_Impl(i))
                    {
                        continue;
                    }

                    // The selection test uses the unsorted index i, matching the physical scan
                    // order of this loop.
                    if (!userLayerView.IsSelected_Unsorted(i))
                    {
                        continue;
                    }

                    if (_nullable && IsNull_Impl(i))
                    {
                        continue;
                    }

                    object cur = this[i];
                    if (hashtable.ContainsKey(cur))
                    {
                        continue;
                    }

                    // Empty strings are kept here, since no returnEmptyClass filter exists in this
                    // method.
                    hashtable.Add(cur, null);

                    // The check comes after the Add, so a maxCount of 0 or 1 still returns exactly
                    // one value, with incomplete set to true.
                    if (hashtable.Count >= maxCount)
                    {
                        incomplete = true;
                        break;
                    }
                }

                // After the break, the keys collected so far are sorted the same way as in
                // GetDistinctValues and returned as a partial result.
                object[] rc = new object[hashtable.Count];
                hashtable.Keys.CopyTo(rc, 0);

                if (_type == ColumnType._STRING)
                {
                    Array.Sort(rc, new NaturalStringComparer());
                }
                else
                {
                    Array.Sort(rc);
                }
                return rc;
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
        /// Builds a new PartitionReply from a caller-supplied array of values. The array is indexed
        /// by physical object index, so values[i] must line up with object i of layer. A null layer
        /// turns off the deleted/grouped filter, and a null mapLayer turns off the visibility
        /// filter.
        /// </summary>
        internal static PartitionReply CreatePartition(decimal[] values, PartitionType type, BoundInclusionMode boundInclusion, int categoryCount, Layer layer, MapLayer mapLayer)
        {
            // create the partition reply and initialize it
            PartitionReply partition = new PartitionReply();
            partition.Categories = new CategoryRange[categoryCount];
            partition.Counts = new int[categoryCount];
            // Minimum and Maximum start at the opposite extremes, so the first kept value replaces
            // both.
            partition.Minimum = decimal.MaxValue;
            partition.Maximum = decimal.MinValue;
            // With no categories or an empty layer, the reply keeps zeroed categories and counts,
            // and its Minimum and Maximum are both 0.
            if (categoryCount == 0 || (layer != null && layer.LogicalObjectCount_Impl == 0)) 
            {
                partition.Minimum = partition.Maximum = 0;
                return partition;
            }
            for (int i = 0; i < partition.Categories.Length; i++)
            {
                partition.Categories[i].InclusionMode = boundInclusion;
                partition.Categories[i].LowerBound = 0;
                partition.Categories[i].UpperBound = 0;
            }

            // collect the column values into a list
            List<decimal> valList = new List<decimal>();
            for (int i = 0; i < values.Length; i++)
            {
                if (layer != null && layer.IsDeletedOrGrouped_Impl(i))
                {
                    continue;
                }
                // decimal.MaxValue marks a null entry and is left out of the minimum, the maximum
                // and the list.
                if (values[i] == decimal.MaxValue)
                {
                    continue;
                }
                // The minimum and maximum cover every non-deleted, non-null object, even ones
                // hidden in the map layer. Only visible objects go into valList, so the strategies
                // split the visible values while the outer bounds can reach hidden ones.
                partition.Minimum = Math.Min(partition.Minimum, values[i]);
                partition.Maximum = Math.Max(partition.Maximum, values[i]);
                if (mapLayer == null || mapLayer.IsObjectVisible_Impl(i))
                {
                    valList.Add(values[i]);
                }
            }
            // Maximum below Minimum means no value passed the filters, so both are zeroed and no
            // strategy runs.
            if (partition.Maximum < partition.Minimum)
            {
                partition.Minimum = partition.Maximum = 0;
                return partition;
            }
            decimal[] valSort = valList.ToArray();

            // call the partition algorithm
            CreatePartition(partition, type, valSort, true);

            return partition;
        }

        /// <summary>
        /// Runs the chosen strategy on pr in place, then optionally counts the values per category,
        /// then rounds the two outer bounds. An unknown type returns at once, skipping both the
        /// counting and the rounding.
        /// </summary>
        private static void CreatePartition(PartitionReply pr, PartitionType type, decimal[] values, bool count)
        {
            switch (type)
            {
                case PartitionType.EqualDistance:
                    CreateEqualDistancePartition(pr);
                    break;
                case PartitionType.EqualCount:
                    CreateEqualCountPartition(pr, values);
                    break;
                case PartitionType.NaturalBreaks:
                    CreateNaturalBreaksPartition(pr, values);
                    break;
                case PartitionType.Logarithmic:
                    CreateLogarithmicPartition(pr, values);
                    break;
                case PartitionType.Statistical:
                    CreateStatisticalPartition(pr, values);
                    break;
                default:
                    return;
            }

			// Counting uses the bounds set by the strategy, before the outer bounds are rounded.
			// Values outside every category (index -1) are not counted.
			if (count)
			{
				// count the values in each category
				for (int i = 0; i < values.Length; i++)
				{
					int index = GetCategoryIndex(values[i], pr.Categories);
					if (index >= 0)
					{
						pr.Counts[index]++;
					}
				}
			}

            // round the bounds
            decimal lower = pr.Categories[0].LowerBound;
            decimal upper = pr.Categories[pr.Categories.Length - 1].UpperBound;
            
            // A negative lower bound moves down to the next multiple of the power of ten just
            // below its size. Example: lower -37 gives p = 1 and digit -10. v then steps -10, -20,
            // -30, -40 and stops at -40, because -40 is less than -37.
            if (lower < 0)
            {
                int p = (int) Math.Log10((double) -lower);
                decimal digit = Tools.SafeDecimalCast(-Math.Pow(10, p));
                decimal v = digit;
                while (v >= lower)
                {
                    v += digit;
                }
                lower = v;
            }
            else
            {
				// Any lower bound of zero or above is replaced by 0, so a positive minimum such as
				// 5 still yields a first category starting at 0.
				lower = 0;
            }

            // The upper bound moves strictly above itself. Example: upper 37 gives p = 1 and steps
            // to 40, and upper 40 steps past 40 to 50. For values below 1, the cast truncates the
            // logarithm toward zero: 0.5 gives p = 0 and a result of 1, while 0.05 gives p = -1
            // and a result of 0.1.
            if (upper > 0)
            {
                int p = (int) Math.Log10((double) upper);
                decimal digit = Tools.SafeDecimalCast(Math.Pow(10, p));
                decimal v = digit;
                while (v <= upper)
                {
                    v += digit;
                }
                upper = v;
            }
            else
            {
                upper = 0;
            }

            // Only the two outer bounds are rewritten; inner bounds keep the values chosen by the
            // strategy.
            pr.Categories[0].LowerBound = lower;
            pr.Categories[pr.Categories.Length - 1].UpperBound = upper;
        }


        /// <summary>
        /// in.sql: select min(x),max(x),... count(x)... group by...
        /// </summary>
        public void CreatePartition(PartitionType type, BoundInclusionMode boundInclusion, CategoryRange[] classBounds, IMapLayer mapLayer)
        {
            // Fills the caller's classBounds array in place. pr.Categories refers to that same
            // array, so every bound the strategy writes ends up in classBounds. Counts are not
            // computed here, because false is passed to the dispatcher.
            if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName); }
            Transaction transaction = _layer.StartAndGetTransaction();
            try
            {
                _layer.ReadLock(transaction);
                
                // check parameters, initialize the partition reply
                if (classBounds == null || classBounds.Length == 0 || _layer.LogicalObjectCount_Impl == 0)
                {
                    // Null, empty or empty-layer input leaves classBounds untouched, including its
                    // inclusion modes.
                    return;
                }
                for (int i = 0; i < classBounds.Length; i++)
                {
                    classBounds[i].InclusionMode = boundInclusion;
                    classBounds[i].LowerBound = 0;
                    classBounds[i].UpperBound = 0;
                }
                PartitionReply pr = new PartitionReply();
                pr.Categories = classBounds;
                pr.Counts = new int[classBounds.Length];
                pr.Maximum = decimal.MinValue;
                pr.Minimum = decimal.MaxValue;
                decimal[] values = null;
                // Equal distance needs only the range, so it takes the column's Minimum and
                // Maximum and collects no values. values stays null, which is fine only because
                // counting is switched off below.
                if (type == PartitionType.EqualDistance)
                {
                    pr.Maximum = Maximum;
                    pr.Minimum = Minimum;
                }
                else
                {
                    // collect the column values into a list
                    values = CreateValueArray(mapLayer as MapLayer, pr);
                }

                CreatePartition(pr, type, values, false);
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
        /// Collects the decimal values of non-deleted, non-null objects. It updates pr.Minimum and
        /// pr.Maximum over all of them, but adds to the returned array only the objects visible in
        /// mapLayer, or every object when mapLayer is null.
        /// </summary>
        private decimal[] CreateValueArray(MapLayer mapLayer, PartitionReply pr)
        {
            List<decimal> valList = new List<decimal>();
            for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
            {
                if (_layer.IsDeletedOrGrouped_Impl(i))
                {
                    continue;
                }

                if (IsNullable_Impl && IsNull_Impl(i))
                {
                    continue;
                }

                decimal v = GetValueAsDecimal(i);

                pr.Minimum = Math.Min(pr.Minimum, v);
                pr.Maximum = Math.Max(pr.Maximum, v);
                if (mapLayer == null || mapLayer.IsObjectVisible_Impl(i))
                {
                    valList.Add(v);
                }
            }
            // When no object passed the filters, the range collapses to 0..0 and an empty array is
            // returned.
            if (pr.Maximum < pr.Minimum)
            {
                pr.Minimum = pr.Maximum = 0;
            }

            return valList.ToArray();
        }

        /// <summary>
        /// Splits the range into equal widths. Example: Minimum 0, Maximum 10 and 4 categories give
        /// the bounds 0, 2.5, 5, 7.5 and 10.
        /// </summary>
        private static void CreateEqualDistancePartition(PartitionReply pr)
        {
            decimal vmin = pr.Minimum;
            decimal vmax = pr.Maximum;
            decimal vBorder = vmin;
            decimal vAdvance = (vmax - vmin) / pr.Categories.Length;
            for (int i = 0; i < pr.Categories.Length; i++)
            {
                pr.Categories[i].LowerBound = vBorder;
                vBorder += vAdvance;
                pr.Categories[i].UpperBound = vBorder;
            }
            // Decimal division can leave a remainder, as with 10/3, so adding the step n times may
            // fall just short of the maximum. Setting the last upper bound to vmax makes the range
            // end exactly on it.
            pr.Categories[pr.Categories.Length - 1].UpperBound = vmax;
        }


        /// <summary>
        /// Spaces the bounds evenly on a log scale, so each category spans the same ratio. Example:
        /// range 1..1000 with 3 categories gives log steps of about 2.3 and bounds 1, 10, 100,
        /// 1000. Ranges that lie wholly at or below zero are mirrored through their absolute
        /// values.
        /// </summary>
        private static void CreateLogarithmicPartition(PartitionReply pr, decimal[] values)
        {
            double vminLog = (double) pr.Minimum;
            double vmaxLog = (double) pr.Maximum;
            if (vminLog == 0 && vmaxLog == 0)
            {
                // edge case: only zeroes
                for (int i = 0; i < pr.Categories.Length; i++)
                {
                    pr.Categories[i].LowerBound = pr.Categories[i].UpperBound = 0;
                }
                return;
            }

            // When the maximum is zero, the logarithm would be undefined, so the largest negative
            // value in values is used in its place. The bounds are then -exp of evenly spaced logs
            // between log(-min) and log(-max). Example: -1000..-10 in 2 classes gives -1000, -100,
            // -10.
            if (vmaxLog <= 0)
            {
                // non-positive values; if the maximum is zero, use the largest negative value instead
                if (vmaxLog == 0)
                {
                    vmaxLog = double.MinValue;
                    for (int i = 0; i < values.Length; i++)
                    {
                        double d = (double) values[i];
                        if (d >= 0)
                        {
                            continue;
                        }
                        vmaxLog = Math.Max(vmaxLog, d);
                    }
                }

                vminLog = Math.Log(-vminLog);
                vmaxLog = Math.Log(-vmaxLog);

                double border = vminLog;
                double advance = (vmaxLog - vminLog) / pr.Categories.Length;
                for (int i = 0; i < pr.Categories.Length; i++)
                {
                    pr.Categories[i].LowerBound = Tools.SafeDecimalCast(-Math.Exp(border));
                    border += advance;
                    pr.Categories[i].UpperBound = Tools.SafeDecimalCast(-Math.Exp(border));
                }
                // The outer bounds are reset to the true minimum and maximum, because the exp/log
                // round trip only approximates them.
                pr.Categories[0].LowerBound = pr.Minimum;
                pr.Categories[pr.Categories.Length - 1].UpperBound = pr.Maximum;
                return;
            }

            // A minimum at or below zero cannot be logged, so the log scale starts at the smallest
            // positive value in values. The first category still starts at pr.Minimum, set below.
            if (vminLog <= 0)
            {
                // non-positive minimum; find the smallest positive value
                vminLog = double.MaxValue;
                for (int i = 0; i < values.Length; i++)
                {
                    double d = (double) values[i];
                    if (d <= 0)
                    {
                        continue;
                    }
                    vminLog = Math.Min(vminLog, d);
                }
            }

            vminLog = Math.Log(vminLog);
            vmaxLog = Math.Log(vmaxLog);

            double border2 = vminLog;
            double advance2 = (vmaxLog - vminLog) / pr.Categories.Length;
            for (int i = 0; i < pr.Categories.Length; i++)
            {
                pr.Categories[i].LowerBound = Tools.SafeDecimalCast(Math.Exp(border2));
                border2 += advance2;
                pr.Categories[i].UpperBound = Tools.SafeDecimalCast(Math.Exp(border2));
            }
            pr.Categories[0].LowerBound = pr.Minimum;
            pr.Categories[pr.Categories.Length - 1].UpperBound = pr.Maximum;
        }


        /// <summary>
        /// Places the bounds around the mean in steps measured in standard deviations, using the
        /// population variance E[x²] − E[x]². Minimum and Maximum are recomputed from values, so
        /// only the visible values collected by the caller set them.
        /// </summary>
        private static void CreateStatisticalPartition(PartitionReply pr, decimal[] values)
        {
            int n = values.Length;
            if (n == 0)
            {
                return;
            }
            decimal x = 0, x2 = 0;
            pr.Minimum = decimal.MaxValue;
            pr.Maximum = decimal.MinValue;
            for (int i = 0; i < values.Length; i++)
            {
                // Each term is divided by n before it is added, so the running sums stay near the
                // size of the values instead of growing to n times that size.
                x += values[i]/n;
                x2 += (values[i]*values[i]/n);
                pr.Minimum = Math.Min(pr.Minimum, values[i]);
                pr.Maximum = Math.Max(pr.Maximum, values[i]);
            }
            decimal s = (decimal) Math.Sqrt((double) (x2 - x*x));

            pr.Categories[0].LowerBound = pr.Minimum; 
            pr.Categories[pr.Categories.Length - 1].UpperBound = pr.Maximum;
            if (pr.Categories.Length == 1) // 1 class, only min should be used as a class border
            {
                return;
            }
            if (pr.Categories.Length == 2) // 2 classes, just split at the mean
            {
                pr.Categories[0].UpperBound = pr.Categories[1].LowerBound = x;
                return;
            }
            // With k categories (k ≥ 3), the step is 4s/(k−2) and the offset is k/2. Example: k =
            // 4 gives a step of 2s and an offset of 2, so the bounds are x−4s, x−2s, x, x+2s and
            // x+4s. k = 3 gives x−6s, x−2s, x+2s and x+6s.
            decimal advance = 4*s/(pr.Categories.Length - 2);
            decimal vOffset = 5 * (decimal) pr.Categories.Length/10;
            for (int i = 0; i < pr.Categories.Length; i++)
            {
                pr.Categories[i].LowerBound = x + (i - vOffset)*advance;
                pr.Categories[i].UpperBound = x + (i + 1 - vOffset)*advance;
            }

            // min/max are within the standard deviation; use them to complete the border classes
            if (pr.Categories[0].LowerBound > pr.Minimum)
            {
                pr.Categories[0].LowerBound = pr.Minimum;
            }
            if (pr.Categories[pr.Categories.Length - 1].UpperBound < pr.Maximum)
            {
                pr.Categories[pr.Categories.Length - 1].UpperBound = pr.Maximum;
            }
        }

        /// <summary>
        /// Sorts values in place and picks cut indices that make the class sizes as equal as they
        /// can be without splitting a run of equal values. Each cut is then turned into a bound
        /// between the neighbouring sorted values.
        /// </summary>
        private static void CreateEqualCountPartition(PartitionReply pr, decimal[] values)
        {
            int n = values.Length;
            if (n == 0)
            {
                return;
            }
            Array.Sort(values);

            // classStarts[i] is the index of the first value in class i. Element 0 stays 0, and
            // the search fills elements 1 to k−1.
            int[] classStarts = new int[pr.Categories.Length];
            EqualCount_FindOptimalCut(values, classStarts, 0, pr.Categories.Length, new Dictionary<EqualCountMemoKey, int[]>());

            pr.Categories[0].LowerBound = pr.Minimum;
            pr.Categories[pr.Categories.Length - 1].UpperBound = pr.Maximum;
            for (int i = 1; i < pr.Categories.Length; i++)
            {
                int cut = classStarts[i];
                if (cut == 0)
                {
                    pr.Categories[i].LowerBound = values[0];
                }
                else if (cut >= values.Length)
                {
                    pr.Categories[i].LowerBound = values[values.Length - 1];
                }
                else
                {
                    // The bound lies between the last value of the class below and the first value
                    // of the class above. NiceBound rounds it within that gap.
                    pr.Categories[i].LowerBound = NiceBound(values[cut - 1], values[cut], pr.Categories[i].InclusionMode);
                }
                // Neighbouring categories share one value, the upper bound of one and the lower
                // bound of the next, so they leave no gap between them.
                pr.Categories[i - 1].UpperBound = pr.Categories[i].LowerBound;
            }
        }

        /// <summary>
        /// Recursively sets classStarts[from+1 .. to-1] for classes from..to-1. Those classes span
        /// values from classStarts[from] up to the start of class to, or up to values.Count when to
        /// is past the last class. The values must be sorted. Results are memoized by start, end
        /// and class count, so a subproblem reached again copies its stored cuts.
        /// </summary>
        internal static void EqualCount_FindOptimalCut(IList<decimal> values, int[] classStarts, int from, int to, Dictionary<EqualCountMemoKey, int[]> memoTable)
        {
            // A single class needs no inner cut.
            if ((from + 1) >= to)
            {
                return;
            }

            int subval_from = classStarts[from];
            int subval_to = to >= classStarts.Length ? values.Count : classStarts[to];
            EqualCountMemoKey memoKey = new EqualCountMemoKey(subval_from, subval_to, to - from);
            int[] memoOptimalCut; 
            if (memoTable.ContainsKey(memoKey))
            {
                memoOptimalCut = memoTable[memoKey];
                Array.Copy(memoOptimalCut, 0, classStarts, from + 1, to - from - 1);
                return;
            }

            // The ideal size is the number of values divided by the number of classes, kept as a
            // fraction so the rounded cuts spread evenly.
            float optimalClassSize = (float)(subval_to - subval_from) / (to - from);
            for (int n = from + 1; n < to; n++)
            {
                int goodCut = (int)Math.Round((double)(subval_from + (n - from) * optimalClassSize));
                // An empty class, or a cut at the very end, is taken as is. Taking it here also
                // keeps the next test from reading values[goodCut] past the end of the list.
                if (goodCut == classStarts[n - 1] || goodCut == values.Count)
                {
                    classStarts[n] = goodCut;
                }
                else if (values[goodCut - 1] != values[goodCut])
                {
                    classStarts[n] = goodCut;
                }
                else
                {
                    // The ideal cut falls inside a run of equal values, so it is moved either to
                    // the start of the run or just past its end. Each choice is scored by the
                    // squared deviation of the class sizes from the ideal. Example: values
                    // 1,2,2,2,3,4 in 2 classes give a goodCut of 3. Cutting at 1 gives sizes 1 and
                    // 5, with error 8. Cutting at 4 gives sizes 4 and 2, with error 2, so the
                    // upper cut wins.
                    decimal v = values[goodCut];

                    // try cutting below the belt
                    int ruggedCut = goodCut - 1;
                    while (ruggedCut > 0 && values[ruggedCut - 1] == v)
                    {
                        ruggedCut--;
                    }
                    classStarts[n] = ruggedCut;
                    // The recursive calls settle every remaining cut on both sides of n. That is
                    // why the loop breaks after this branch instead of moving on to n+1.
                    EqualCount_FindOptimalCut(values, classStarts, from, n, memoTable);
                    EqualCount_FindOptimalCut(values, classStarts, n, to, memoTable);
                    
                    // The whole rugged solution is kept before classStarts is overwritten by the
                    // safe attempt, so it can be put back.
                    int[] ruggedClassStarts = (int[]) classStarts.Clone();
                    
                    float ruggedSquareError = 0.0f;
                    for (int i = from; i < to; i++)
                    {
                        int nextptr = i >= classStarts.Length - 1 ? values.Count : classStarts[i + 1];
                        ruggedSquareError += (nextptr - classStarts[i] - optimalClassSize) * (nextptr - classStarts[i] - optimalClassSize);
                    }

                    // try cutting above the belt
                    int safeCut = goodCut;
                    while (safeCut < values.Count && values[safeCut] == v)
                    {
                        safeCut++;
                    }
                    classStarts[n] = safeCut;
                    EqualCount_FindOptimalCut(values, classStarts, from, n, memoTable);
                    EqualCount_FindOptimalCut(values, classStarts, n, to, memoTable);
                    
                    float squareError = 0.0f;
                    for (int i = from; i < to; i++)
                    {
                        int nextptr = i >= classStarts.Length - 1 ? values.Count : classStarts[i + 1];
                        squareError += (nextptr - classStarts[i] - optimalClassSize) * (nextptr - classStarts[i] - optimalClassSize);
                    }

                    // Equal errors keep the rugged (lower) cut.
                    if (squareError < ruggedSquareError)
                    {
                        break;
                    }
                    // else restore rugged cut solution
                    Array.Copy(ruggedClassStarts, from, classStarts, from, to - from);
                    break;
                }
            }
            {
                // Every path that gets this far stores its cuts in the memo table, including paths
                // where no run of equal values was met.
                int[] subval_classStarts = new int[to - from - 1];
                Array.Copy(classStarts, from + 1, subval_classStarts, 0, to - from - 1);
                memoTable[memoKey] = subval_classStarts;
            }
        }

        /// <summary>
        /// Picks a rounded value in the gap between lower and upper, which are neighbouring sorted
        /// values with lower below upper. Zero is preferred when it lies in the gap. Negative gaps
        /// are handled by mirroring, and positive gaps by trying coarser powers of ten first, then
        /// finer ones.
        /// </summary>
        internal static decimal NiceBound(decimal lower, decimal upper, BoundInclusionMode inclusion)
        {
            if (lower == upper)
            {
                return lower; // shouldn't happen
            }

            // check whether we can pass a "nice" zero
            if (lower < 0 || ((((inclusion & BoundInclusionMode.UpperExlusive) != 0) && lower == 0)))
            {
                if (upper > 0 || ((((inclusion & BoundInclusionMode.LowerExlusive) != 0) && upper == 0)))
                {
                    return 0;
                }
            }

            // handle negative ranges by transferring to zero & applying the positive algorithm
            if (lower <= 0 && upper <= 0)
            {
                // Negating the pair swaps which end is which, so the two exclusivity flags are
                // swapped before the positive routine is applied.
                BoundInclusionMode transInclusion = 0;
                if ((inclusion & BoundInclusionMode.LowerExlusive) != 0)
                {
                    transInclusion |= BoundInclusionMode.UpperExlusive;
                }
                if ((inclusion & BoundInclusionMode.UpperExlusive) != 0)
                {
                    transInclusion |= BoundInclusionMode.LowerExlusive;
                }
                return -NiceBound(-upper, -lower, transInclusion);
            }

            // first check the significance of the actual difference between upper and lower
            decimal rangeSig = 1;
            // rangeSig becomes the largest power of ten that is less than upper but whose tenfold
            // is not. Example: upper 370 gives 100.
            while (rangeSig * 10 < upper)
            {
                rangeSig *= 10;
            }
            for (; ; )
            {
                // Both ends are rounded down to multiples of rangeSig. Example: lower 120 and
                // upper 370 give intLower 100 and intUpper 300. minSteps is then (int)(200/100/2)
                // = 1, and the result is 300 − 100 = 200.
                decimal intLower = Tools.SafeDecimalCast(lower < 0 ? Math.Ceiling((double)(lower / rangeSig)) : Math.Floor((double)(lower / rangeSig))) * rangeSig;
                decimal intUpper = Tools.SafeDecimalCast(Math.Floor((double) (upper / rangeSig))) * rangeSig;
                if (intLower != intUpper) // intLower < intUpper
                {
                    // this significance can be used as step size and yields a reasonably small number of step values
					if (intUpper != upper || (inclusion & BoundInclusionMode.LowerExlusive) != 0)
					{
						// this special case prevents a fully zero class: when extra space is needed because the upper border has to be rounded downward
						// instead of upward, it uses all the extra space at one of the classes near the middle using round()
						int minSteps = (int) ((intUpper - intLower)/rangeSig/2.0m);
						return intUpper - minSteps*rangeSig;
					}
				    // When upper is itself a multiple and its lower end is inclusive, the bound
				    // steps one unit below it, as long as that stays above intLower. Example:
				    // lower 120 and upper 150 at rangeSig 10 give 140.
				    if (intUpper - rangeSig > intLower)
				    {
				        return intUpper - rangeSig;
				    }
                }
                if (intLower == lower && (inclusion & BoundInclusionMode.UpperExlusive) != 0)
                {
                    return intLower;
                }
                // When this power of ten cannot separate the two values, the next finer one is
                // tried. Example: 120 and 150 both round to 100 at rangeSig 100, so the loop moves
                // on to 10.
                rangeSig *= 0.1m;
            }
        }

        /// <summary>
        /// Runs a one-dimensional k-means style iteration twice. One run uses linear class centres
        /// and means, the other uses geometric centres and means. The run whose class sizes are
        /// closer to equal supplies the cuts, which NiceBound then rounds.
        /// </summary>
        private static void CreateNaturalBreaksPartition(PartitionReply pr, decimal[] values)
        {
            int n = values.Length;
            if (n == 0)
            {
                return;
            }

            // With no more values than categories, or fewer than two categories, the equal-count
            // strategy is used instead.
            if (n <= pr.Categories.Length || pr.Categories.Length < 2)
            {
                CreateEqualCountPartition(pr, values);
                return;
            }
            
            // variable definitions and value arrays
            Array.Sort(values);

            decimal min = values[0];
            decimal max = values[n-1];

            bool needsMore = false; // need more iterations?
            bool forceEqualCount = false;
            // optCuts[j] is the index of the first value of class j+1, and the arrays ending in 2
            // hold the cuts of the previous pass for the convergence check.
            int[] optCuts = new int[pr.Categories.Length - 1]; // optimal partitions
            int[] logCuts = new int[pr.Categories.Length - 1]; // ..using logarithmic method
            int[] optCuts2 = new int[pr.Categories.Length - 1]; // helper values
            int[] logCuts2 = new int[pr.Categories.Length - 1]; // helper values
            decimal[] classBounds = new decimal[pr.Categories.Length]; // class medians to start with
            double[] classBoundsL = new double[pr.Categories.Length]; // logarithmic class medians to start with

            // initialize class medians
            decimal advance = (max - min) / (pr.Categories.Length - 1);
            for (int i = 0; i < classBounds.Length; i++)
            {
                classBounds[i] = min + advance * i;
            }
            
            // initialize the logarithmic class medians
            double logMin = 0.0f;
            int logStart = 0;
            // The log run happens only when the value a quarter of the way into the sorted list is
            // positive. logStart and logMin then mark the first positive value, and the starting
            // centres rise geometrically from logMin to max.
            if (values[values.Length / 4] > 0)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] > 0.0m)
                    {
                        logStart = i;
                        logMin = (double)values[i];
                        break;
                    }
                }
                double logAdv = Math.Log((double)max / logMin) / (pr.Categories.Length - 1);
                for (int i = 0; i < classBoundsL.Length; i++)
                {
                    classBoundsL[i] = logMin * Math.Exp(logAdv * i);
                }
            }
            else
            {
                forceEqualCount = true;
            }

            do
            {
                // needsMore works as a converged flag. It starts true and is cleared when any cut
                // moved since the last pass, so the loop repeats until a pass leaves every cut
                // unchanged. optCuts2 starts at zeros, so the first pass always repeats unless
                // every cut is 0.
                needsMore = true;

                // calculate optimal category cuts
                for (int j = 0; j < pr.Categories.Length - 1; j++)
                {
                    decimal middle = (classBounds[j] + classBounds[j+1]) / 2.0m;
                    // The cut is the index where the midpoint would be inserted, so values below
                    // the midpoint fall into the lower class. Example: 1,2,3,10,11,12 with centres
                    // 1 and 12 give a midpoint of 6.5 and a cut at 3. The class means are 2 and
                    // 11, which give 6.5 again, so the iteration stops.
                    int cutPos = Array.BinarySearch(values, middle);
                    if (cutPos < 0)
                    {
                        cutPos = ~cutPos;
                    }
                    optCuts[j] = cutPos;
                    if (optCuts[j] != optCuts2[j])
                    {
                        needsMore = false;
                    }
                }

                // recalculate class bounds
                for (int c = 0; c < pr.Categories.Length; c++)
                {
                    int l = (c == 0) ? 0 : optCuts[c - 1];
                    int h = (c == pr.Categories.Length - 1) ? values.Length : optCuts[c];
                    // An empty class keeps its old centre, which avoids a division by zero.
                    if (l != h)
                    {
                        classBounds[c] = 0;
                        for (int i = l; i < h; i++)
                        {
                            classBounds[c] += values[i];
                        }
                        classBounds[c] /= (h - l);
                    }
                }
                Array.Copy(optCuts, 0, optCuts2, 0, optCuts.Length);
            } while (!needsMore);

            if (values[values.Length / 4] > 0)
            {
                do
                {
                    forceEqualCount = true;

                    // calculate optimal category cuts
                    for (int j = 0; j < pr.Categories.Length - 1; j++)
                    {
                        // The log run splits at the geometric midpoint of neighbouring centres.
                        // Any cut that lands on a non-positive value moves one step up.
                        decimal middle = Tools.SafeDecimalCast(Math.Sqrt(classBoundsL[j] * classBoundsL[j+1]));
                        int cutPos = Array.BinarySearch(values, middle);
                        if (cutPos < 0)
                        {
                            cutPos = ~cutPos;
                        }
                        if (cutPos < values.Length && values[cutPos] <= 0.0m)
                            cutPos++;

                        // test: logarithmic cut values are invalid at the zero border. prevent this by moving it
                        logCuts[j] = cutPos;
                        if (logCuts[j] != logCuts2[j])
                        {
                            forceEqualCount = false;
                        }
                    }

                    // recalculate class bounds
                    for (int c = 0; c < pr.Categories.Length; c++)
                    {
                        int l = (c == 0) ? 0 : logCuts[c - 1];
                        int h = (c == pr.Categories.Length - 1) ? values.Length : logCuts[c];
                        // have to skip the zeroes in case of logarithmic cut values
                        int tot = h - Math.Max(l, logStart);
                        if (tot != 0)
                        {
                            classBoundsL[c] = 1;
                            for (int i = Math.Max(l, logStart); i < h; i++)
                            {
                                if (values[i] > 0)
                                {
                                    classBoundsL[c] *= Math.Pow((double) values[i], 1.0 / tot);
                                }
                            }
                            // The centre is clamped to at least the smallest positive value, which
                            // keeps the next geometric midpoint well defined.
                            if (classBoundsL[c] < logMin)
                                classBoundsL[c] = logMin;
                        }
                    }
                    Array.Copy(logCuts, 0, logCuts2, 0, logCuts.Length);
                } while (!forceEqualCount);
            }

            // (one of) the optimal cuts is the log cut if they're well separated
            if (values[values.Length / 4] <= 0.0m)
            {
                forceEqualCount = false;
            }
            else
            {
                // Each run is scored by the squared deviation of its class sizes from
                // values.Length / k.
                float avg = (float) values.Length / pr.Categories.Length;
                float errorSum1 = 0.0f;
                float errorSum2 = 0.0f;
                for (int c = 0; c < pr.Categories.Length; c++)
                {
                    int l = (c == 0) ? 0 : optCuts[c - 1];
                    int h = (c == pr.Categories.Length - 1) ? values.Length : optCuts[c];
                    float v = h - l - avg;
                    errorSum1 += v*v;
                    l = (c == 0) ? 0 : logCuts[c - 1];
                    h = (c == pr.Categories.Length - 1) ? values.Length : logCuts[c];
                    v = h - l - avg;
                    errorSum2 += v*v;
                }

                // use regular cut positions if the error from the equal count method is smaller
                if (errorSum1 > errorSum2)
                {
                    // Clearing needsMore here selects the log cuts below.
                    needsMore = false;
                }
                else
                {
                    forceEqualCount = false;
                }
            }

            // set actual category values
            if (needsMore)
            {
                for (int j = 0; j < pr.Categories.Length - 1; j++)
                {
                    decimal val;
                    if (optCuts[j] == 0)
                    {
                        val = values[0];
                    }
                    else if (optCuts[j] == values.Length)
                    {
                        val = values[values.Length - 1];
                    }
                    else
                    {
                        val = NiceBound(values[optCuts[j] - 1], values[optCuts[j]], pr.Categories[j].InclusionMode);
                    }
                    pr.Categories[j].UpperBound = pr.Categories[j + 1].LowerBound = val;
                }
            }
            else
            {
                for (int j = 0; j < pr.Categories.Length - 1; j++)
                {
                    decimal val;
                    if (logCuts[j] == 0)
                    {
                        val = values[0];
                    }
                    else if (logCuts[j] == values.Length)
                    {
                        val = values[values.Length - 1];
                    }
                    else
                    {
                        val = NiceBound(values[logCuts[j] - 1], values[logCuts[j]], pr.Categories[j].InclusionMode);
                    }
                    pr.Categories[j].UpperBound = pr.Categories[j + 1].LowerBound = val;
                }
            }
            // The outer bounds are always the reply's own Minimum and Maximum, whatever the
            // iteration found.
            pr.Categories[0].LowerBound = pr.Minimum;
            pr.Categories[pr.Categories.Length - 1].UpperBound = pr.Maximum;
        }

        /// <summary>
        /// Returns -1 when value lies below the range, 1 when above and 0 when inside, honouring
        /// the include flags on each end: a value equal to a bound that is not included compares
        /// as outside.
        /// </summary>
        private static int CategoryComparer(decimal value, BoundInclusionMode bim, decimal low, decimal high)
        {
            // With the LowerExlusive flag set, only values strictly below low are outside, so a
            // value equal to low is inside. Without the flag, a value equal to low is already
            // outside.
            if ((bim & BoundInclusionMode.LowerExlusive) != 0)
            { // [... 
                if (value < low)  
                {
                    return -1; 
                }
            }
            else
            { // (... 
                if (value <= low) 
                { 
                    return -1; 
                }
            }
            // The same rule holds at the top: the UpperExlusive flag keeps a value equal to high
            // inside, while without it such a value is outside.
            if ((bim & BoundInclusionMode.UpperExlusive) != 0)
            { // ...]
                if (value > high) 
                { 
                    return 1; 
                }
            }
            else
            { // ...)
                if (value >= high) 
                { 
                    return 1; 
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns index of matching class from a sorted class array or -1 if none match.
        /// Special case: an empty category array or a NULL value always returns -1,
        /// because there cannot be a category containing NULL.
        /// </summary>
        internal static int GetCategoryIndex(decimal value, CategoryRange[] categories)
        {
            if (value == decimal.MaxValue)
            { // this equals the decimal column Num.NullVal
                return -1;
            }
            if (categories.Length == 0)
            {
                return -1;
            }

            // When the first category has both unbound flags, each category is checked against its
            // own bounds in order, and the first one that matches wins. No sorting is assumed in
            // that case.
            if ((categories[0].InclusionMode & BoundInclusionMode.InclusiveUnbound) != 0 &&
                (categories[0].InclusionMode & BoundInclusionMode.ExclusiveUnbound) != 0)
            {
                for (int i = 0; i < categories.Length; i++)
                {
                    if (CategoryComparer(value, categories[i].InclusionMode, categories[i].LowerBound, categories[i].UpperBound) == 0)
                    {
                        return i;
                    }
                }
                return -1;
            }

            // Binary search over categories sorted by their bounds. A category without
            // InclusiveUnbound borrows its lower edge from the previous category's upper bound,
            // and one without ExclusiveUnbound borrows its upper edge from the next category's
            // lower bound. The first and last categories are then open to MinValue and MaxValue.
            int left = 0;
            int right = categories.Length;
            while (left < right)
            {
                int mid = (left + right) >> 1;
                decimal lower, upper;

                // Example with no flags and bounds 0–10, 10–20, 20–30: the middle category is
                // checked against 10..20, borrowed from its neighbours. A value of 15 returns 1,
                // and 25 moves on to category 2, which is checked against 20..MaxValue.
                if ((categories[mid].InclusionMode & BoundInclusionMode.InclusiveUnbound) != 0)
                {
                    lower = categories[mid].LowerBound;
                }
                else if (mid > 0)
                {
                    lower = categories[mid - 1].UpperBound;
                }
                else
                {
                    lower = decimal.MinValue;
                }

                if ((categories[mid].InclusionMode & BoundInclusionMode.ExclusiveUnbound) != 0)
                {
                    upper = categories[mid].UpperBound;
                }
                else if (mid < categories.Length - 1)
                {
                    upper = categories[mid + 1].LowerBound;
                }
                else
                {
                    upper = decimal.MaxValue;
                }

                int c = CategoryComparer(value, categories[mid].InclusionMode, lower, upper);
                if (c == 0)
                {
                    return mid;
                }
                if (c < 0)
                {
                    right = mid;
                }
                else
                {
                    left = mid + 1;
                }
            }
            // A value that falls below every category goes to category 0 unless that category has
            // InclusiveUnbound. One above every category goes to the last category unless it has
            // ExclusiveUnbound. Any other miss returns -1.
            if (right <= 0)
            {
                if ((categories[0].InclusionMode & BoundInclusionMode.InclusiveUnbound) == 0)
                {
                    return 0;
                }
            }
            else if (left >= categories.Length)
            {
                if ((categories[categories.Length - 1].InclusionMode & BoundInclusionMode.ExclusiveUnbound) == 0)
                {
                    return categories.Length - 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Count the number of objects in each category
        /// </summary>
        public void CountPartition(CategoryRange[] classBounds, int[] objectCount, IMapLayer mapLayer)
        {
            // Counts objects per category using bounds the caller supplies, without changing them.
            // The two arrays must be non-null and of equal length, or ArgumentException is thrown.
            // Empty arrays return before any transaction starts.
            if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName); }
            if (objectCount == null || classBounds == null || classBounds.Length != objectCount.Length)
            {
                throw new ArgumentException();
            }
            if (classBounds.Length == 0)
            {
                return;
            }
            Transaction transaction = _layer.StartAndGetTransaction();
            try
            {
                _layer.ReadLock(transaction);
                // With a map layer, the map's layout is read-locked in the same transaction as the
                // layer, because the loop checks visibility in that map.
                if (mapLayer != null)
                {
                    ((Layout)mapLayer.Map.Layout).ReadLock(transaction);
                }
                // Counts are reset first, so the caller's old contents never add to the result.
                for (int i = 0; i < classBounds.Length; i++)
                {
                    objectCount[i] = 0;
                }
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
                {
                    if (_layer.IsDeletedOrGrouped_Impl(i))
                    {
                        continue;
                    }
                    if (_nullable && IsNull_Impl(i))
                    {
                        continue;
                    }
                    if (mapLayer != null && !((MapLayer)mapLayer).IsObjectVisible_Impl(i))
                    {
                        continue;
                    }
                    decimal v = GetValueAsDecimal(i);
                    // Values that match no category, including decimal.MaxValue, which
                    // GetCategoryIndex treats as null, are left out of every count.
                    int index = GetCategoryIndex(v, classBounds);
                    if (index >= 0)
                    {
                        objectCount[index]++;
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
		#endregion
	}
}
