using System;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    partial class ColumnLookupIndex
    {
        /// <summary>
        /// Compares a value of the column's type (externalKey) with the value of the row the tree
        /// record holds, in the order of CompareKeys: a null row sorts before every value. A null
        /// externalKey stands for no value and equals the null rows.
        /// </summary>
        private unsafe int CompareExternal(void* externalKey, void* intIndexPtr)
        {
            int internalIndex = *(int*)intIndexPtr;
            if (_column.IsNullable_Impl && _column.IsNull(internalIndex))
                return externalKey == null ? 0 : 1;
            if (externalKey == null)
                return -1;
            switch (_column.Type)
            {
                case ColumnType.Integer:
                    return (*(int*)externalKey).CompareTo(_column.GetInteger(internalIndex));
                case ColumnType.FloatingPoint:
                    return (*(double*)externalKey).CompareTo(_column.GetFloatingPoint(internalIndex));
                case ColumnType.LongInteger:
                    return (*(long*)externalKey).CompareTo(_column.GetLongInteger(internalIndex));
                case ColumnType.Decimal:
                    return (*(decimal*)externalKey).CompareTo(_column.GetDecimal(internalIndex));
                case ColumnType.DateTime:
                    return (*(DateTime*)externalKey).CompareTo(_column.GetDateTime(internalIndex));
                default:
                    throw new Exception("Except_InvalidColumnTypeForOperation");
            }
        }
    }
}
