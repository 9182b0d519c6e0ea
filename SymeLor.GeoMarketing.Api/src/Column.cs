using System;
using System.Collections;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Represents a column of a SymeLor GeoMarketing layer.
    /// </summary>
    public class Column
    {
        /// <summary>
        /// Key that names no column: a matching or setting with this key has no column yet.
        /// </summary>
        public const string InvalidColumnKey = "-1";
        /// <summary>
        /// The API layer that owns this wrapper; OwnerLayer, LinkRelation and LinkSourceLayer are
        /// resolved through its project.
        /// </summary>
        Layer _Layer;
        IColumn _backendColumn;
        /// <summary>
        /// Cached at construction so IntKey still answers after the backend column is disposed.
        /// </summary>
        int _Key;
        bool _Disposed = false;

        #region Properties
        /// <summary>
        /// Returns the maximal value for a numeric column
        /// </summary>
        public Decimal Maximum
        {
            get { return _backendColumn.Maximum; }
        }
        /// <summary>
        /// Returns the minimal value for a numeric column
        /// </summary>
        public Decimal Minimum
        {
            get { return _backendColumn.Minimum; }
        }
        /// <summary>
        /// Returns the average for a numeric column
        /// </summary>
        public Decimal Average
        {
            get { return _backendColumn.Average; }
        }
        /// <summary>
        /// Calculates a single statisic value for all selected MapObjects of this Column. If GeoMarketing
        /// cannot calculate a the requested statistic it returns null.
        /// </summary>
        /// <param name="stat">The statistic to calculate.</param>
        /// <returns>Returns the statistic value. Returns null, if GeoMarketing can not
        /// calculate the requested statistic.</returns>
        public object CalcStatForSelectedObjects(ColumnImportAction stat)
        {
            // The API enum is mapped to the shared enum, so a value with no mapping fails in
            // ApiTools rather than in the backend.
            return _backendColumn.CalcStatForSelectedObjects(ApiTools.ToShared(stat));
        }
        /// <summary>
        /// Resolves this column from the relation causing its unavailability.
        /// This will cause the column to become a plain text column with a
        /// single value which is equal to the data at the time of the unlinking
        /// multiplied by the number of linked objects in the relation dataset.
        /// This function has no effect on owner columns.
        /// </summary>
        public void Unlink()
        {
            _backendColumn.Unlink();
        }
        /// <summary>
        /// Index this column to enable faster searching. Indexed columns will not
        /// allow non-unique values!
        /// Index may not be false if IsIdColumn is true!
        /// </summary>
        public bool Indexed
        {
            get { return _backendColumn.Indexed; }
            set { _backendColumn.Indexed = value; }
        }
        /// <summary>
        /// Links this column to a source column. If the linksource column is nonnumeric
        /// use a different call. The calculation mode may not be
        /// LinkSum if the linksource column is non-numeric.
        /// </summary>
        /// <param name="relation">The relation from the columns layer to the sources layer 
        /// used for linking.</param>
        /// <param name="linkSource">The source column to link to or null to unlink</param>
        /// <param name="calculationMode">The calculation mode to use for the linking</param>
        /// <param name="filterFormula">A filter to use for the linking mode. NULL does not
        /// apply any additional filtering.</param>
        public void LinkToSourceColumn(Relation relation, Column linkSource, ColumnCalculationMode calculationMode, string filterFormula)
        {
            // Only linkSource may be null, which unlinks; a null relation throws a
            // NullReferenceException before the backend is reached.
            _backendColumn.LinkToSourceColumn(relation.InternalRelation, linkSource != null ? linkSource.InternalColumn : null, ApiTools.ToSharedColumnCalculationMode(calculationMode), filterFormula);
        }
        /// <summary>
        /// Links this column to a numeric source column using the LinkSum calculation mode.
        /// </summary>
        /// <param name="linkSource">The source column to link to, may not be null.</param>
        public void LinkToSourceColumn(Column linkSource)
        {
            if (linkSource == null)
                throw new ArgumentException("No link source provided");

            // Only String is rejected here. Other non-numeric types are passed on with LinkSum and
            // left to the backend.
            if (linkSource.Type == LayerColumnType.String)
                throw new ArgumentException("String columns not supported. Use a different LinkToSourceColumn methode");

            LinkToSourceColumn(linkSource, ColumnCalculationMode.LinkSum, null);
        }
        /// <summary>
        /// Links this column to a source column.  If the linksource column is nonnumeric
        /// use a different call. The calculation mode may not be LinkSum if 
        /// the linksource column is non-numeric.
        /// </summary>
        /// <param name="linkSource">The source column to link to, may not be null.</param>
        /// <param name="calculationMode">The calculation mode to use for linking.</param>
        /// <param name="filterFormula">A filter to use for the linking mode. NULL does not
        /// apply any additional filtering.</param>
        public void LinkToSourceColumn(Column linkSource, ColumnCalculationMode calculationMode, string filterFormula)
        {
            if (linkSource == null)
                throw new ArgumentException("No link source provided");

            // Finds or creates the relation from the source layer to this layer, so calling this
            // can add a relation to the project.
            Relation foreignR = Layer.Project.GetOrCreateRelation(linkSource.Layer, Layer);
            LinkToSourceColumn(foreignR, linkSource, calculationMode, filterFormula);
        }
        /// <summary>
        /// Returns the filter formula used for linking this column or NULL if none existant
        /// </summary>
        public string LinkFilterFormula
        {
            get
            {
                return _backendColumn.LinkFilterFormula;
            }
        }
        #region Basic
        /// <summary>
        /// The column name. A column with the given name must not allready exist in this layer.
        /// </summary>
        public string Name
        {
            get
            {
                return _backendColumn.Name;
            }
            set
            {
                _backendColumn.Name = value;
            }
        }
        /// <summary>
        /// The column type for this column. Only string columns can store text of length > 255 and only
        /// numeric columns can be used for particular calculation modes (see CalculationMode property).
        /// Changing the type of an owner column is not allowed.
        /// </summary>
        public LayerColumnType Type
        {
            get
            {
                return ApiTools.ToApiColumnType(_backendColumn.Type);
            }
            set
            {
                _backendColumn.Type = ApiTools.ToSharedColumnType(value);
            }
        }
        /// <summary>
        /// Returns the SymeLor GeoMarketing internal key of this column. This key is unique over the lifetime
        /// of the column, but is it not gwaranteed, that a new column is created with a new key after the
        /// application restarts.
        /// </summary>
        public string Key
        {
            get { return _backendColumn.ColumnID.ToString(); }
        }
        /// <summary>
        /// The layer, which holds this column
        /// </summary>
        public Layer Layer
        {
            get { return _Layer; }
        }
        /// <summary>
        /// Gets the owner layer, if this is an owner column, else NULL
        /// </summary>
        public Layer OwnerLayer
        {
            get
            {
                ILayer iol = _backendColumn.OwnerLayer;
                if (iol == null) return null;
                // The owner layer is resolved by key within this project only; an owner in another
                // project fails in the indexer or comes back null.
                return Layer.Project.Layers[iol.Key];
            }
        }
        /// <summary>
        /// Returns the index of this column in the ColumnCollection of its Layer.
        /// </summary>
        public int Index
        {
            get
            {
                // Looked up on every call, so the value changes when columns are reordered or
                // removed.
                return _Layer.Columns.GetIndexOf(this.Key);
            }
        }
        /// <summary>
        /// Gets a value indicating wether or not this column is formatted as numeric.
        /// This property will return true, if the column is of type Integer or Float.
        /// </summary>
        public bool IsNumeric
        {
            get { return (Type == LayerColumnType.Integer || Type == LayerColumnType.FloatingPoint); }
        }
        /// <summary>
        /// Returns true, if this column a result of a relation joining the value 
        /// from another layer (that means, this column is a link column)
        /// </summary>
        public bool IsLinkedIn
        {
            get { return _backendColumn.IsLinkedIn; }
        }
        /// <summary>
        /// If this is a link-in column, the LinkRelation property returns the relation, which is used to get the data.
        /// </summary>
        public Relation LinkRelation
        {
            get
            {
                IRelation ir = _backendColumn.LinkRelation;
                if (ir != null)
                    return _Layer.Project.Relations[ir.Key];
                return null;
            }
        }
        /// <summary>
        /// If this is a link-in column, the LinkSourceKey returns the key of the column, where the 
        /// data is got from.
        /// </summary>
        public string LinkSourceColumnKey
        {
            get
            {
                IColumn s = _backendColumn.LinkSource;
                // This sentinel is int.MinValue written as text and means there is no link source.
                // Callers compare against this string, not null.
                if (s == null) return "-2147483648";
                return ApiTools.ToApiColumnKey(s.ColumnID);
            }
        }
        /// <summary>
        /// If this is a link-in column, the LinkSourceLayer property returns the layer, where 
        /// the data is got from.
        /// </summary>
        public Layer LinkSourceLayer
        {
            get
            {
                IRelation ir = _backendColumn.LinkRelation;
                if (ir == null) return null;
                if (!ir.IsValid) return null;
                ILayer sl = null;
                // A relation can point either way, so the source is whichever end is not this
                // column's layer.
                if (ir.FromLayer == Layer.InternalLayer)
                    sl = ir.ToLayer;
                else
                    sl = ir.FromLayer;
                if (sl == null) return null;
                // Layers of this project are found by key. Layers of a background project have to
                // be matched by their internal layer, so every available background project is
                // searched in turn.
                if (sl.Project == Layer.Project.InternalProject)
                {
                    return Layer.Project.Layers[sl.Key];
                }
                else
                {
                    foreach (BackgroundProject p in Layer.Application.BackgroundProjectTree.AvailableBackgroundProjects)
                    {
                        if (sl.Project == p.InternalProject)
                        {
                            foreach (Layer li in p.Layers)
                            {
                                if (li.InternalLayer == sl)
                                {
                                    return li;
                                }
                            }
                        }
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Determines, if linking to a sourcecolumn causes a circular reference. This can be used to check
        /// links manualy, which can cause long delays for large layers. Link checks will always return false 
        /// if a relation is not made within the same project.
        /// Self linking returns false.
        /// </summary>
        /// <param name="relation">The relation from this columns layer to the source columns layer. 
        /// Target column of the relation will get changed!</param>
        /// <param name="sourceColumn">The source column to check or null to check linking to nothing</param>
        /// <param name="filter">A filter to use for the linking calculation. NULL does not apply any filtering</param>
        /// <returns>True, if a circular reference is created or an existing circular reference structure will produce wrong results</returns>
        public bool LinkCreatesCircularReference(Relation relation, Column sourceColumn, string filter)
        {
            IColumn sc = null;
            if (sourceColumn != null)
                sc = sourceColumn.InternalColumn;
            // The relation is not checked for null and is dereferenced before the call.
            return _backendColumn.LinkCreatesCircularReference(relation.InternalRelation, sc, filter);
        }
        /// <summary>
        /// Determines, if the aggregation settings done for this column cause a circular reference
        /// </summary>
        /// <returns>True, if a circular reference is created or an existing circular reference structure will produce wrong results</returns>
        public bool AggregationCreatesCircularReference()
        {
            return _backendColumn.AggregationCreatesCircularReference();
        }
        /// <summary>
        /// Access the Metadata dictionary of this column. Key and Value are free for use.
        /// </summary>
        public System.Collections.Generic.IDictionary<string, string> Metadata
        {
            get
            {
                return _backendColumn.Metadata;
            }
        }
        /// <summary>
        /// Determines if a string can be converted to the type of this column. Always true for string fields.
        /// </summary>
        /// <param name="value">The value to test</param>
        /// <returns>true if convertable</returns>
        public bool CanConvert(string value)
        {
            LayerColumnType tp = this.Type;
            // Integer columns use the integer parser. Every other non-string type is tested with
            // the double parser.
            double d; int i;
            if (tp == LayerColumnType.String)
                return true;
            else if (tp == LayerColumnType.Integer)
                return Tools.StringToInteger(value, out i);
            return Tools.StringToDouble(value, out d);
        }
        #endregion
        #region Numeric specific
        /// <summary>
        /// Determines if this is a numeric column, if the values will be shown with a thousand separator (as
        /// specified in the operating systems locale). May not be changed, if IsNumeric returns false.
        /// </summary>
        public bool ShowSeparator
        {
            get
            {
                return _backendColumn.ShowThousandSeparator;
            }
            set
            {
                // The getter has no such check and reads the flag for any type; only writes are
                // restricted to numeric columns.
                if (!this.IsNumeric)
                    throw new RegioApplicationException(ExceptionReason.InvalidColumnTypeForOperation);
                _backendColumn.ShowThousandSeparator = value;
            }
        }
        /// <summary>
        /// The number of decimals shown. The value will be trimmed to a maximum of 15.
        /// </summary>
        public int DecimalPlaces
        {
            get
            {
                return _backendColumn.DecimalPlaces;
            }
            set
            {
                // Only the top is clamped: 20 becomes 15. Negative values are passed on unchanged.
                _backendColumn.DecimalPlaces = Math.Min(value, 15);
            }
        }
        #endregion
        #region String specific
        /// <summary>
        /// The maximal length of the strings held in a column. Should be a multiple of 100 and within 1 to 65536 because of database limitations.
        /// Missing strings will be filled with space characters. Get/Set are for String type columns only, use
        /// 0 otherwise.
        /// </summary>
        public int Length
        {
            get
            {
                // Non-string columns always report 0. A setter call on them is silently ignored.
                if (Type != LayerColumnType.String) return 0;
                return _backendColumn.Length;
            }
            set
            {
                try
                {
                    if (Type == LayerColumnType.String)
                        _backendColumn.Length = value;
                }
                catch (Exception e)
                {
                    // The backend reports a duplicate ID by message text, for example when a
                    // shorter length truncates ID values into duplicates. That text is mapped to
                    // the API reason, and any other failure is rethrown unchanged.
                    if (e.Message == "Err_DuplicateValueInIDColumn")
                        throw new RegioApplicationException(ExceptionReason.DuplicateIdValues);
                    throw;
                }
            }
        }
        /// <summary>
        /// Returns the longest string within this column
        /// </summary>
        /// <returns>The longest string</returns>
        public string GetLongestString()
        {
            return _backendColumn.GetLongestString();
        }
        /// <summary>
        /// Returns true, if this is the column holding the ID property for the layer. This column MUST be unique and sortable.
        /// </summary>
        public bool IsIdColumn
        {
            get
            {
                return _backendColumn.IsIDColumn;
            }
        }
        /// <summary>
        /// Returns true, if this is the owner column property of the layer. This column must be unique and sortable. Its data
        /// contains the ids of the objects that are aggregated by the objects containing it.
        /// </summary>
        public bool IsOwnerColumn
        {
            get { return _backendColumn.IsOwnerColumn; }
        }
        /// <summary>
        /// Returns true if this column is an alternative owner column. Its data contains the ids of the objects
        /// that are aggregated by the objects containing it.
        /// </summary>
        public bool IsAlternativeOwnerColumn
        {
            get { return _backendColumn.IsAlternativeOwnerColumn; }
        }

        /// <summary>
        /// If this is an owner column this functoin returns an index to the object that owns the map object with the
        /// given index
        /// </summary>
        /// <param name="memberObjectIndex">The sorted index of the object that is aggregated by some object.</param>
        /// <returns>The sorted index of the owner of the object or -1 if memberObjectIndex is invalid, the owner does not exist
        /// or this is no owner column.</returns>
        public int GetOwnerObjectIndex(int memberObjectIndex)
        {
            // Only owner and alternative owner columns have owner keys; every other column answers
            // -1 without starting a transaction.
            if (!IsOwnerColumn && !IsAlternativeOwnerColumn) return -1;
            // The index lookups run inside a layer transaction. The finally block commits it on
            // every exit path, including the early -1 returns and exceptions.
            Layer.StartTransaction(null);
            try
            {
                // Sorted and unsorted object indices differ. Owner keys are read by unsorted
                // index, and the owner is then returned by its sorted index.
                int unsorted = Layer.InternalLayer.SortedIndexToUnsortedIndex_Impl(memberObjectIndex);
                if (unsorted < 0) return -1;
                int ownerKey = _backendColumn.GetOwnerKey(unsorted);
                if (ownerKey < 0) return -1;
                // OwnerLayer is dereferenced without a null check. An alternative owner column
                // with no owner layer would throw here.
                return OwnerLayer.InternalLayer.GetSortedObjectIndex(ownerKey);
            }
            finally
            {
                Layer.CommitTransaction();
            }
        }
        public bool IsAggregatedFromBelow
        {
            get { return _backendColumn.IsAggregatedFromBelow; }
        }

        public bool ExistsBelow
        {
            get
            {
                return _backendColumn.ExistsBelow;
            }
        }

        #endregion
        #region Calculation mode/formula
        /// <summary>
        /// Determines, how this column is created from within the SymeLor GeoMarketing GUI.
        /// </summary>
        public ColumnDisplayStyle DisplayStyle
        {
            get
            {
                return ApiTools.ToApi(_backendColumn.DisplayMode);
            }
            set
            {
                _backendColumn.DisplayMode = ApiTools.ToShared(value);
            }
        }
        /// <summary>
        /// True when the display style shows a text computed from the raw value (distance from
        /// average, percentages) rather than the value itself or a bar.
        /// </summary>
        public bool DisplayStyleShowsText
        {
            get
            {
                switch (DisplayStyle)
                {
                    case ColumnDisplayStyle.DistanceFromAverageAbsolute:
                    case ColumnDisplayStyle.DistanceFromAveragePercent:
                    case ColumnDisplayStyle.PercentOfSum:
                    case ColumnDisplayStyle.PercentOfMaximum:
                        return true;
                    default:
                        return false;
                }
            }
        }
        /// <summary>
        /// Reflects the calculation mode used to fill this column with values. Linked columns must have
        /// their own calculation modes. Also a formula based column needs this property to be set to
        /// Formula. Checking the formula is a time consuming task (database objects need to be created
        /// and dropped afterwards), so order of setting of CalculationMode and FormulaString 
        /// properties effects the required time:
        /// When setting the formula string first, the formula is checked and then applied. When setting
        /// the calculation mode first, the new column does not have a valid calculation mode and therefore
        /// the formula is checked when actually setting the FormulaString property and the new value
        /// must then be checked again when actually activating the value.
        /// This property must be set to None or Sum for an owner or alternative owner column.
        /// Use the Unlink function to unlink a column.
        /// </summary>
        public ColumnCalculationMode CalculationMode
        {
            get
            {
                // IsLinkedIn is passed in because the returned mode for a linked column depends on
                // it, not on the aggregation mode alone.
                ColumnCalculationMode mode = ApiTools.ToApiColumnCalculationMode(_backendColumn.AggregationMode, IsLinkedIn);
                return mode;
            }
            set
            {
                if (value == ColumnCalculationMode.Formula)
                {
                    // Formula mode is switched on only when a formula already exists.
                    // FormulaString must be set first, and that order also saves a second check.
                    if (FormulaString == "")
                        throw new RegioApplicationException(ExceptionReason.NoFormulaStringDefined);
                    // Formula mode goes through UseFormula and not AggregationMode, because the
                    // shared calculation modes are not used for formulas.
                    _backendColumn.UseFormula = true;
                }
                else
                {
                    _backendColumn.AggregationMode = ApiTools.ToSharedColumnCalculationMode(value);
                }
            }
        }
        /// <summary>
        /// If the CalculationMode property is set to Formula, this property holds the formula used to
        /// calculate the column values. The formula is checked before it is set; if the check fails, an
        /// exception containing the error message and the error position is thrown.
        /// </summary>
        public string FormulaString
        {
            get
            {
                return _backendColumn.FormulaString;
            }
            set
            {
                string error;
                int position;
                // The formula is validated before it is stored, so an invalid string never reaches
                // the backend column.
                if (CheckFormula(value, out error, out position))
                {
                    _backendColumn.FormulaString = value;
                    return;
                }
                throw new RegioApplicationException(ExceptionReason.FormulaParsingError,
                    error,
                    position);
            }
        }
        /// <summary>
        /// Returns true with error "" and position -1 when the backend reports no parse error.
        /// Otherwise it returns the translated message and the error position.
        /// </summary>
        public bool CheckFormula(string f, out string error, out int position)
        {
            error = "";
            position = -1;
            var pe = _backendColumn.TestFormula(f);
            if (pe != null)
            {
                error = RegioApplication.StringTable.Get(pe.Message);
                position = pe.Position;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Fills the column with the values produced by the formula.
        /// </summary>
        /// <param name="formula">The formula to use or null for the column values</param>
        public void FillFromFormula(string formula)
        {
            _backendColumn.FillFromFormula(formula);
        }
        #endregion
        /// <summary>
        /// Creates a histogram for the contents of this column. Works only for numeric
        /// columns.
        /// </summary>
        /// <param name="length">The number of buckets to create</param>
        /// <param name="mapLayer">A maplayer whose selection state constitutes a zero column weight. A weight
        /// of 0 will create an unweighted histogram. Null is allowed also</param>
        /// <param name="minValue">Returns the smallest entry that was taken into account. A weight equal 
        /// 1 has been assumed here.</param>
        /// <param name="maxValue">Returns the largest entry that was taken into account. A weight equal 
        /// 1 has been assumed here.</param>
        /// <returns>An array with length entries. Sum of entries of the array is the number of non-empty
        /// columns (sum of weights of entries in the column).</returns>
        public uint[] CreateHistogram(int length, MapLayer mapLayer, out decimal minValue, out decimal maxValue)
        {
            // The caller picks the bucket count. A negative length throws when the array is
            // created, and 0 gives an empty array passed to the backend.
            uint[] res = new uint[length];
            IMapLayer iml = null;
            if (mapLayer != null)
                iml = mapLayer.BackendMapLayer;
            _backendColumn.CreateHistogram(res, iml, out minValue, out maxValue);
            return res;
        }
        #region Appearance
        /// <summary>
        /// The width of this column in tabular view.
        /// </summary>
        public int DisplayWidth
        {
            get
            {
                return _backendColumn.DisplayWidth;
            }
            set
            {
                _backendColumn.DisplayWidth = value;
            }
        }
        /// <summary>
        /// Controls wether or not this column should be shown in the map view. Note that changing a columns
        /// visibility will not change the map. All map layers will have to be notified that the columns
        /// visibility has changed.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return _backendColumn.IsVisible;
            }
            set
            {
                _backendColumn.IsVisible = value;
            }
        }
        /// <summary>
        /// Determines, if the column values can be changed. 
        /// Changes to the column are always allowed throug this API. This property is only suited
        /// to protect the column of accidential changes in the user interface.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return _backendColumn.IsLocked;
            }
            set
            {
                _backendColumn.IsLocked = value;
            }
        }
        /// <summary>
        /// Determines, if the column values may not be edited by input, which is the case if this
        /// column is locked, is not displayed in the regular style or has a calculation mode.
        /// </summary>
        public bool IsInputLocked
        {
            get
            {
                return IsLocked || DisplayStyle != ColumnDisplayStyle.Regular || CalculationMode != ColumnCalculationMode.None;
            }
        }
        /// <summary>
        /// Determines, if this is a string column, if the values will be separated by return characters (\n)
        /// </summary>
        public bool MultiLine
        {
            get
            {
                return _backendColumn.IsMultiline;
            }
            set
            {
                _backendColumn.IsMultiline = value;
            }
        }

        /// <summary>
        /// Returns, the sum of values of this column or 0 if this column is not numeric.
        /// </summary>
        public double Sum
        {
            get
            {
                // Numeric columns only; the backend sum is cast through Double, so a boxed value
                // of another type fails the unboxing cast.
                if (IsNumeric)
                    return (double)((Double)_backendColumn.ColumnSum);
                return 0;
            }
        }
        /// <summary>
        /// Returns the median of the values of this column, 0 if this column is not numeric or
        /// holds no values. Empty cells are left out.
        /// </summary>
        public double GetMedian()
        {
            if (!IsNumeric)
                return 0;
            List<double> values = new List<double>();
            for (int i = 0; i < _Layer.ObjectCount; i++)
            {
                object value = _backendColumn[i];
                if (value != null && value != DBNull.Value)
                    values.Add(Convert.ToDouble(value));
            }
            if (values.Count == 0)
                return 0;
            values.Sort();
            int middle = values.Count / 2;
            if (values.Count % 2 == 1)
                return values[middle];
            return (values[middle - 1] + values[middle]) / 2;
        }
        /// <summary>
        /// Gets or sets the text color of the column
        /// </summary>
        public Color Textcolor
        {
            get {  return _backendColumn.TableFont.Foreground; }
            set
            {
                // TableFont is read, changed and written back as a whole. Writing the copy back is
                // what applies the change and can raise a Font or color change event.
                var d = _backendColumn.TableFont;
                d.Foreground = value;
                _backendColumn.TableFont = d;
            }
        }
        /// <summary>
        /// Gets or sets the background color of the column
        /// </summary>
        public Color Backcolor
        {
            get { return _backendColumn.TableFont.Background; }
            set
            {
                var d = _backendColumn.TableFont;
                d.Background = value;
                _backendColumn.TableFont = d;
            }
        }

        /// <summary>
        /// Gets/Sets the color used for displaying negative values as bars
        /// </summary>
        public System.Drawing.Color NegativeBarColor
        {
            get { return _backendColumn.NegativeBarColor; }
            set { _backendColumn.NegativeBarColor = value; }
        }
        /// <summary>
        /// Gets/Sets the color used for displaying positive values as bars
        /// </summary>
        public System.Drawing.Color PositiveBarColor
        {
            get { return _backendColumn.PositiveBarColor; }
            set { _backendColumn.PositiveBarColor = value; }
        }
        /// <summary>
        /// Gets or sets the Font for the column
        /// </summary>
        public System.Drawing.Font TableFont
        {
            get
            {
                return  _backendColumn.TableFont.GetFont();
            }
            set
            {
                var d = _backendColumn.TableFont;
                d.ChangeFontTo(value);
                _backendColumn.TableFont = d;
            }
        }

        #region obsolete
        public string Prefix
        {
            // The obsolete Prefix and Suffix pass straight through to the backend column with no
            // type check.
            get { return BackendColumn.Prefix; }
            set { BackendColumn.Prefix = value; }
        }

        public string Suffix
        {
            get { return BackendColumn.Suffix; }
            set { BackendColumn.Suffix = value; }
        }
        #endregion

        /// <summary>
        /// Returns true, if this column is already disposed. You may no longer use it in this case.
        /// All operations on a disposed column will cause exceptions to be thrown.
        /// </summary>
        public bool IsDisposed
        {
            // This reads the backend state, not the _Disposed flag. _Disposed only records whether
            // this wrapper has detached its listeners.
            get { return _backendColumn.IsDisposed; }
        }
        public override string ToString()
        {
            return this.Name;
        }
        #endregion
        #endregion

        /// <summary>
        /// Used by GeoMarketing GUI to convert from Api data to backend data. You
        /// have no need to call this function.
        /// </summary>
        public IColumn InternalColumn
        {
            get
            {
                return _backendColumn;
            }
        }
        /// <summary>
        /// Transfers the formula to a different layer. Usefull for transfering columns between projects.
        /// Format of a formula is:
        /// #layerkey.columnkey# (criterion)
        /// </summary>
        /// <param name="columnKeys">A dictionary mapping old column keys (keys) to new column keys (values). If a layer key or column key
        /// is not found in a formula, the transfer will fail.</param>
        /// <param name="layer">The new layer which the returned formula refers to</param>
        /// <returns>The new formula</returns>
        public string TransferFormula(Dictionary<string, string> columnKeys, Layer layer)
        {
            if (layer == null)
                throw new ArgumentException("No layer provided");
            if (columnKeys == null)
                throw new ArgumentException("No column key mapper provided");
            // The layer and map are checked here; keys missing from the map are left to the
            // backend to reject.
            return _backendColumn.TransferFormula(columnKeys, layer.InternalLayer);
        }
        /// <summary>
        /// Creates and assigns an owner layer for this column.
        /// </summary>
        public void CreateOwnerLayer()
        {
            _backendColumn.CreateOwnerLayer();
        }
        /// <summary>
        /// Enumerates possible link directions for a link in column. This function has nothing to 
        /// do with possible link data transfer directions realized using linking, it was developed
        /// to support the filter tool.
        /// </summary>
        /// <returns>An array containing all pairs of layer key/column key, which the layer of this column could be
        /// linked with</returns>
        public PairOf<string>[] GetLinkTargets()
        {
            var res = new List<PairOf<string>>();
            var cols = _backendColumn.GetLinkTargets();
            if (cols != null)
            {
                var proj = this.Layer.Project;
                for (int i = 0; i < cols.Length; i++)
                {
                    // Each backend column is matched against every column of every layer. Each
                    // layer is loaded as a resource and closed in the finally block only if the
                    // load succeeded.
                    foreach (Layer l in proj.Layers)
                    {
                        bool open = false;
                        try
                        {
                            // The cost grows with links times layers times columns, and each pass
                            // loads a layer.
                            proj.LoadResource(l);
                            open = true;
                            foreach (Column c in l.Columns)
                            {
                                if (c.InternalColumn == cols[i])
                                {
                                    res.Add(new PairOf<string>(c.Layer.Key, c.Key));
                                }
                            }
                        }
                        catch { throw; }
                        finally { if (open) proj.CloseResource(l); }
                    }
                }
            }
            return res.ToArray();
        }
        void InitListeners()
        {
            _backendColumn.Changed += new ChangeEventHandler(Handle_backendColumn_Changed);
        }
        void DetachListeners()
        {
            // A new delegate for the same instance method compares equal, so this removes the
            // handler added in InitListeners.
            _backendColumn.Changed -= new ChangeEventHandler(Handle_backendColumn_Changed);
        }
        void Handle_backendColumn_Changed(object sender, int changes, bool causedByYou, object[] data)
        {
            // Backend change flags are converted to API event values one at a time. Either bar
            // color flag produces one BarColor entry, and flags not listed are dropped.
            ColumnChangeTypes types = (ColumnChangeTypes)changes;
            ArrayList a = new ArrayList();
            if ((types & ColumnChangeTypes.Type) != 0) a.Add(ColumnChangeEventInfo.Type);
            if ((types & ColumnChangeTypes.Name) != 0) a.Add(ColumnChangeEventInfo.Name);
            if ((types & ColumnChangeTypes.DecimalPlaces) != 0) a.Add(ColumnChangeEventInfo.DecimalPlaces);
            if ((types & ColumnChangeTypes.ShowSeparator) != 0) a.Add(ColumnChangeEventInfo.ShowSeparator);
            if ((types & ColumnChangeTypes.Textcolor) != 0) a.Add(ColumnChangeEventInfo.Textcolor);
            if ((types & ColumnChangeTypes.Backcolor) != 0) a.Add(ColumnChangeEventInfo.Backcolor);
            if ((types & ColumnChangeTypes.Font) != 0) a.Add(ColumnChangeEventInfo.Font);
            if ((types & ColumnChangeTypes.DisplayStyle) != 0) a.Add(ColumnChangeEventInfo.DisplayStyle);
            if ((types & ColumnChangeTypes.AggregationMode) != 0) a.Add(ColumnChangeEventInfo.CalculationMode);
            if ((types & ColumnChangeTypes.Visible) != 0) a.Add(ColumnChangeEventInfo.Visible);
            if ((types & ColumnChangeTypes.Width) != 0) a.Add(ColumnChangeEventInfo.Width);
            if ((types & ColumnChangeTypes.Locked) != 0) a.Add(ColumnChangeEventInfo.Locked);
            if ((types & ColumnChangeTypes.MultiLine) != 0) a.Add(ColumnChangeEventInfo.MultiLine);
            if ((types & ColumnChangeTypes.NegativeBarColor) != 0 || (types & ColumnChangeTypes.PositiveBarColor) != 0) a.Add(ColumnChangeEventInfo.BarColor);
            if ((types & ColumnChangeTypes.Addition) != 0) a.Add(ColumnChangeEventInfo.Addition);
            if ((types & ColumnChangeTypes.Extrema) != 0) a.Add(ColumnChangeEventInfo.Extrema);
            if ((types & ColumnChangeTypes.Length) != 0) a.Add(ColumnChangeEventInfo.Length);
            if ((types & ColumnChangeTypes.Nullable) != 0) a.Add(ColumnChangeEventInfo.Nullable);
            if ((types & ColumnChangeTypes.OwnerStatusChanged) != 0) a.Add(ColumnChangeEventInfo.OwnerStatusChanged);
            ColumnChangeEventInfo[] i = (ColumnChangeEventInfo[])a.ToArray(typeof(ColumnChangeEventInfo));
            // Every change, including those caused by this API, is forwarded to the application
            // with the decoded list, which can be empty.
            _Layer.Application.Raise_ColumnChanged(this, i);
        }
        internal Column(Layer layer, IColumn ic)
        {
            _backendColumn = ic;
            _Key = ic.ColumnID;
            _Layer = layer;
            // Listeners are attached at construction, so each live wrapper keeps receiving backend
            // events until Dispose detaches them.
            InitListeners();
            _Disposed = false;
        }
        internal void Dispose()
        {
            // Dispose is idempotent, so a second call does not detach the handler again.
            if (!_Disposed)
            {
                DetachListeners();
                _Disposed = true;
                System.GC.SuppressFinalize(this);
            }
        }
        internal IColumn BackendColumn { get { return _backendColumn; } }
        /// <summary>
        /// Key as an integer, taken at construction, while Key reads the backend each time as a
        /// string.
        /// </summary>
        internal int IntKey { get { return _Key; } }
    }
}
