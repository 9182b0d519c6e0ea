using System;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Comparison of a column value with the value of a selection condition.
    /// </summary>
    public enum SelectionOperator
    {
        Equal,
        NotEqual,
        Greater,
        Smaller,
        GreaterEqual,
        SmallerEqual,
        StartsWith,
        StartsNotWith,
        EndsWith,
        EndsNotWith,
        Contains,
        ContainsNot,
        IsEmpty,
        IsNotEmpty
    }

    /// <summary>
    /// One simple condition of an object filter: the column at ColumnIndex compared by Operator
    /// with CompareValue (null for the empty tests).
    /// </summary>
    public class SelectionCondition
    {
        public SelectionCondition(int columnIndex, SelectionOperator selectionOperator, object compareValue)
        {
            ColumnIndex = columnIndex;
            Operator = selectionOperator;
            CompareValue = compareValue;
        }

        public int ColumnIndex { get; private set; }

        public SelectionOperator Operator { get; private set; }

        public object CompareValue { get; private set; }
    }
}
