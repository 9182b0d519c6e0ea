/*
 * Flags enum with four single bits: IncludeLower 0x01, IncludeUpper 0x02, ShowLower 0x04 and
 * ShowUpper 0x08. The comparison members are fixed combinations of these bits. Most other names
 * are aliases that share one of those values, so turning a stored number back into a name yields
 * whichever alias the runtime picks.
 */
using System;

namespace SymeLor.GeoMarketing.Interfaces
{
    [Serializable]
    [Flags]
    public enum BoundInclusionMode
    {
        // Other versions' names of these values, which callers in this code use:
        LowerExlusive = IncludeLower,
        InclusiveInclusive = IncludeLower,
        IncludeLower = 0x01,
        UpperExlusive = IncludeUpper,
        IncludeUpper = 0x02,
        InclusiveUnbound = ShowLower,
        ShowLower = 0x04,
        ShowUpper = 0x08,
        ExclusiveUnbound = ShowUpper,
        LessThan = 0x09,
        Less = LessThan,
        LessEqThan = 0x0A,
        Invalid = LessEqThan,
        LessEq = LessEqThan,
        LessEqual = LessEqThan,
        GreaterThan = 0x06,
        Greater = GreaterThan,
        Greater_Less = GreaterThan,
        GreaterEqThan = 0x05,
        GreaterThanEqual = GreaterEqThan,
        GreaterThanEqual_LessThan = GreaterEqAndLessThan,
        DEFAULT_03 = GreaterEqAndLessThan,
        Between = GreaterEqAndLessThan,
        /// <summary>
        /// 0x0D is ShowUpper | ShowLower | IncludeLower (0x08 + 0x04 + 0x01), and Default and
        /// Between are aliases of it.
        /// </summary>
        GreaterEqAndLessThan = 0x0D,
        GreaterEqual_Less_Greater = GreaterEqAndLessThan,
        FromAToZLessThanEnd = GreaterEqAndLessThan,
        Default = GreaterEqAndLessThan,
        GreaterThan_LessThanEqual = GreaterAndLessEqThan,
        BetweenLessEq = GreaterAndLessEqThan,
        Greater_LessEqual_Greater = GreaterAndLessEqThan,
        GreaterAndLessEqThan = 0x0E,
    }
}
