/*
 * Lists three value kinds, numbered 0 to 2 in declared order.
 */
using System;

namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public enum BrickType
    {
        /// <summary>
        /// Value 0, so a default BrickType is Numeric.
        /// </summary>
        Numeric,
        String,
        Boolean
    }
}
