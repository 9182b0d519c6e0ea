using System;

namespace SymeLor.GeoMarketing.Interfaces
{
    [Serializable]
    [Flags]
    public enum BoundInclusionMode
    {
        /// <summary>
        /// Bits 1 and 2 decide whether the lower or upper bound belongs to the range. Bits 4 and 8
        /// decide whether that bound is shown.
        /// </summary>
        IncludeLower = 0x01,
        IncludeUpper = 0x02,
        ShowLower = 0x04,
        ShowUpper = 0x08,
        /// <summary>
        /// Combined values are bit unions. For example, LessThan is 0x09, which is IncludeLower
        /// plus ShowUpper, and GreaterEqAndLessThan is 0x0D, which is 0x01 + 0x04 + 0x08.
        /// </summary>
        LessThan = 0x09,
        LessEqThan = 0x0A,
        GreaterThan = 0x06,
        GreaterEqThan = 0x05,
        GreaterEqAndLessThan = 0x0D,
        GreaterAndLessEqThan = 0x0E,
    }
}
