/*
 * Computes a statistic over a whole column, or a per-row value measured against such a statistic,
 * for use inside a formula. The constructor maps a case-insensitive mode string to a statistic
 * kind, casts the given bricks to ColumnBrick, sets ForwardAllEvents on them and registers
 * HandleEvent with EventHub. HandleEvent turns column events (sum, minimum, maximum and non-null
 * count changes) into DataChanged on this brick, but only for the kinds whose result reads that
 * value, so dependent formulas recompute. Evaluate reads the aggregates from the referenced Column
 * and returns DBNull for an empty column, a DBNull row value or a zero divisor. Dispose releases
 * both column bricks, which this brick owns.
 */
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class ColStatBrick : FormulaBrick
    {
        /// <summary>
        /// The first four kinds give one column-wide value that is the same for every row; the rest
        /// combine the current row's value with an aggregate.
        /// </summary>
        enum ColStatType
        {
            Sum,
            Average,
            Minimum,
            Maximum,
            PercentSum,
            PermilleSum,
            PercentMax,
            AbsAvgDist,
            PercentAvgDist,
            Index
        }

        /// <summary>
        /// Column whose values are aggregated; Column, Decimals and Separator all read from it.
        /// </summary>
        ColumnBrick _columnBrick;
        /// <summary>
        /// Set only for the Index kind and null otherwise, so BaseColumn may be read only on Index
        /// paths or behind a null check.
        /// </summary>
        ColumnBrick _baseBrick;
        ColStatType _type;

        /// <summary>
        /// The span runs from the column argument to eolPosition inclusive, e.g. position 10 and
        /// eolPosition 24 give length 15; colBrick and baseBrick must be ColumnBrick instances or
        /// the casts throw InvalidCastException.
        /// </summary>
        public ColStatBrick(FormulaBrick colBrick, FormulaBrick baseBrick, string mode, int funcPos, int eolPosition)
            : base(colBrick.Position, eolPosition - colBrick.Position + 1)
        {
            _columnBrick = (ColumnBrick)colBrick;
            // Upper-casing makes the match case-insensitive, so "percentSum" selects PercentSum.
            switch (mode.ToUpperInvariant())
            {
                case "SUM":
                    _type = ColStatType.Sum;
                    break;
                case "AVERAGE":
                    _type = ColStatType.Average;
                    break;
                case "MINIMUM":
                    _type = ColStatType.Minimum;
                    break;
                case "MAXIMUM":
                    _type = ColStatType.Maximum;
                    break;
                case "PERCENTSUM":
                    _type = ColStatType.PercentSum;
                    break;
                case "PERCENTMAX":
                    _type = ColStatType.PercentMax;
                    break;
                case "PERMILLESUM":
                    _type = ColStatType.PermilleSum;
                    break;
                case "ABSAVGDIST":
                    _type = ColStatType.AbsAvgDist;
                    break;
                case "PERCENTAVGDIST":
                    _type = ColStatType.PercentAvgDist;
                    break;
                case "INDEX":
                    // INDEX needs a second column; without one it is reported as an unknown
                    // function at funcPos, like an unknown mode.
                    if (baseBrick == null)
                        throw new ParseException("Err_UnknownFunction", funcPos);
                    _baseBrick = (ColumnBrick)baseBrick;
                    _type = ColStatType.Index;
                    break;
                // For every mode except INDEX, baseBrick is neither stored, registered nor
                // disposed here.
                default:
                    throw new ParseException("Err_UnknownFunction", funcPos);
            }
            _columnBrick.ForwardAllEvents = true; // _columnBrick behaves differently when used as a column statistics function
            // Registering without an event-type filter lets HandleEvent pick the events it needs.
            EventHub.Register(HandleEvent, _columnBrick);
            if (_baseBrick != null)
            {
                _baseBrick.ForwardAllEvents = true; // _baseBrick behaves differently when used as a column statistics function
                EventHub.Register(HandleEvent, _baseBrick);
            }
        }

        Column Column
        {
            get { return _columnBrick.Column; }
        }

        Column BaseColumn
        {
            get { return _baseBrick.Column; }
        }

        /// <summary>
        /// Events from both the column and the base brick arrive here; each branch relays an event
        /// only to the kinds whose result it can change, and aggregate-level events are re-fired as
        /// DataChanged with no arguments.
        /// </summary>
        void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, params object[] args)
        {
            // Decimals and separator changes matter only from _columnBrick, because Decimals and
            // Separator read its column. Row-level DataChanged is skipped for Sum, Average,
            // Minimum and Maximum, which depend only on aggregates. ColumnSumChanged affects every
            // kind that reads ColumnSum or Average, MinimumChanged only Minimum, MaximumChanged
            // Maximum and PercentMax, and NonNullObjectCountChanged the average-based kinds.
            if ((type == EventHub.EventType.DecimalsChanged || type == EventHub.EventType.SeparatorChanged) &&
                sender == _columnBrick)
                EventHub.FireEvent(ta, this, type, postEvent, args);
            else if (type == EventHub.EventType.DataUpdatePending)
                EventHub.FireEvent(ta, this, EventHub.EventType.DataUpdatePending, postEvent, args);
            else if (type == EventHub.EventType.DataChanged &&
                (_type == ColStatType.AbsAvgDist || _type == ColStatType.Index ||
                _type == ColStatType.PercentAvgDist || _type == ColStatType.PercentMax ||
                _type == ColStatType.PercentSum || _type == ColStatType.PermilleSum))
                EventHub.FireEvent(ta, this, EventHub.EventType.DataChanged, postEvent, args);
            else if (type == EventHub.EventType.ColumnSumChanged &&
                (_type == ColStatType.AbsAvgDist || _type == ColStatType.Average ||
                _type == ColStatType.Index || _type == ColStatType.PercentAvgDist ||
                _type == ColStatType.PercentSum || _type == ColStatType.PermilleSum ||
                _type == ColStatType.Sum))
                EventHub.FireEvent(ta, this, EventHub.EventType.DataChanged, postEvent, new object[0]);
            else if (type == EventHub.EventType.MinimumChanged && _type == ColStatType.Minimum)
                EventHub.FireEvent(ta, this, EventHub.EventType.DataChanged, postEvent, new object[0]);
            else if (type == EventHub.EventType.MaximumChanged &&
                (_type == ColStatType.Maximum || _type == ColStatType.PercentMax))
                EventHub.FireEvent(ta, this, EventHub.EventType.DataChanged, postEvent, new object[0]);
            else if (type == EventHub.EventType.NonNullObjectCountChanged &&
                (_type == ColStatType.AbsAvgDist || _type == ColStatType.Average ||
                _type == ColStatType.PercentAvgDist))
                EventHub.FireEvent(ta, this, EventHub.EventType.DataChanged, postEvent, new object[0]);
        }

        /// <summary>
        /// The column bricks are disposed before the base class.
        /// </summary>
        public override void Dispose()
        {
            if (_columnBrick != null)
                _columnBrick.Dispose();
            if (_baseBrick != null)
                _baseBrick.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// A column with no non-null values yields DBNull for every kind, aggregates included;
        /// otherwise unsortedIndex is passed to the column brick for the per-row kinds.
        /// </summary>
        public override object Evaluate(int unsortedIndex)
        {
            if (Column.NonNullObjectCount_Impl == 0)
                return DBNull.Value;
            switch (_type)
            {
                // The four aggregate kinds ignore unsortedIndex and return the column-wide value.
                case ColStatType.Sum:
                    return (double)Column.ColumnSum;
                case ColStatType.Average:
                    return (double)Column.Average;
                case ColStatType.Minimum:
                    return (double)Column.Minimum;
                case ColStatType.Maximum:
                    return (double)Column.Maximum;
                // Value 25 with column sum 200 gives 100 * 25 / 200 = 12.5; a zero sum gives
                // DBNull instead of a division by zero.
                case ColStatType.PercentSum:
                    {
                        object evalResult = _columnBrick.Evaluate(unsortedIndex);
                        if (Convert.IsDBNull(evalResult))
                            return evalResult;
                        double sum = (double)Column.ColumnSum;
                        if (sum == 0)
                            return DBNull.Value;
                        return 100 * (double)evalResult / sum;
                    }
                // Value 30 with maximum 120 gives 25; a zero maximum gives DBNull.
                case ColStatType.PercentMax:
                    {
                        object evalResult = _columnBrick.Evaluate(unsortedIndex);
                        if (Convert.IsDBNull(evalResult))
                            return evalResult;
                        double max = (double)Column.Maximum;
                        if (max == 0)
                            return DBNull.Value;
                        return 100 * (double)evalResult / max;
                    }
                // Same as PercentSum scaled by 1000: value 25 with sum 200 gives 125.
                case ColStatType.PermilleSum:
                    {
                        object evalResult = _columnBrick.Evaluate(unsortedIndex);
                        if (Convert.IsDBNull(evalResult))
                            return evalResult;
                        double sum = (double)Column.ColumnSum;
                        if (sum == 0)
                            return DBNull.Value;
                        return 1000 * (double)evalResult / sum;
                    }
                // Signed difference from the mean, with no division and so no zero check: value 8
                // with average 5 gives 3, value 2 gives -3.
                case ColStatType.AbsAvgDist:
                    {
                        object evalResult = _columnBrick.Evaluate(unsortedIndex);
                        if (Convert.IsDBNull(evalResult))
                            return evalResult;
                        return (double)evalResult - (double)Column.Average;
                    }
                // Value 6 with average 4 gives 100 * (6 - 4) / 4 = 50, and value 2 gives -50; a
                // zero average gives DBNull.
                case ColStatType.PercentAvgDist:
                    {
                        object evalResult = _columnBrick.Evaluate(unsortedIndex);
                        if (Convert.IsDBNull(evalResult))
                            return evalResult;
                        double avg = (double)Column.Average;
                        if (avg == 0)
                            return DBNull.Value;
                        return 100 * ((double)evalResult - avg) / avg;
                    }
                // The row's share of the column sum divided by the base value's share of the base
                // sum, times 100: value 20, sum 100, base value 50 and base sum 500 give 100 * 20
                // / 100 / (50 / 500) = 200. An empty base column, a DBNull on either side, or a
                // zero base value, column sum or base sum gives DBNull.
                case ColStatType.Index:
                    {
                        if (BaseColumn.NonNullObjectCount_Impl == 0)
                            return DBNull.Value;
                        object evalResult = _columnBrick.Evaluate(unsortedIndex);
                        if (Convert.IsDBNull(evalResult))
                            return evalResult;
                        object baseValue = _baseBrick.Evaluate(unsortedIndex);
                        if (Convert.IsDBNull(baseValue))
                            return baseValue;
                        // The base value is converted to floating point only to test it for zero.
                        double bv = (double)Column.ConvertToColumnType_TypeSafe(baseValue, ColumnType.FloatingPoint, null, true);
                        if (bv == 0)
                            return DBNull.Value;
                        double eq = (double)Column.ColumnSum;
                        if (eq == 0)
                            return DBNull.Value;
                        double bq = (double)BaseColumn.ColumnSum;
                        if (bq == 0)
                            return DBNull.Value;
                        return 100 * (double)evalResult / eq / ((double)baseValue / bq);
                    }
                default:
                    return DBNull.Value; // Not in a consistent state
            }
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Numeric;
        }

        /// <summary>
        /// Taken from the column, which is why HandleEvent forwards DecimalsChanged from
        /// _columnBrick.
        /// </summary>
        public override int Decimals
        {
            get { return Column.DecimalPlaces; }
        }

        public override bool Separator
        {
            get { return Column.ShowThousandSeparator; }
        }

        public override bool IsConstant
        {
            get
            {
                // Even if the result of the formula created by this statistics function doesn't depend on a variable column
                // (e.g. the standard deviation of a column that doesn't depend on a variable column), the function itself will
                // still depend on this column
                return false;
            }
        }

        /// <summary>
        /// Both columns are registered with the flag true, the base column only when an Index brick
        /// has one.
        /// </summary>
        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            AddColRef(colRefs, Column.ColumnID, true);
            if (_baseBrick != null)
                AddColRef(colRefs, BaseColumn.ColumnID, true);
            // If those values of a column that will be taken to compute a statistical value aren't valid
            // in a row to be evaluated, it must not be displayed there - even if _columnBrick's formula is invalid
            // in this row; thus each column must have its own context
        }

        /// <summary>
        /// A fixed value, not combined with the column bricks' own MinimumVersion.
        /// </summary>
        public override ushort MinimumVersion
        {
            get
            {
                return 3072;
            }
        }

        /// <summary>
        /// The kind name upper-cased, e.g. Index gives "COLSTAT_INDEX" and PercentSum gives
        /// "COLSTAT_PERCENTSUM".
        /// </summary>
        public override string Name
        {
            get { return "COLSTAT_" + _type.ToString().ToUpperInvariant(); }
        }

        /// <summary>
        /// Index returns two argument texts (column, then base); every other kind returns one.
        /// </summary>
        public override string[] Children(string originalFormula)
        {
            if (_type == ColStatType.Index)
                return new string[] { _columnBrick.OriginalText(originalFormula), _baseBrick.OriginalText(originalFormula) };
            return new string[] { _columnBrick.OriginalText(originalFormula) };
        }
    }
}
