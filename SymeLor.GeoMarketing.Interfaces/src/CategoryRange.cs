/*
 * One class interval: decimal lower and upper bounds plus their BoundInclusionMode.
 */
using System;

namespace SymeLor.GeoMarketing.Interfaces
{
    [Serializable]
    public struct CategoryRange
    {
        public decimal LowerBound;
        public decimal UpperBound;
        public BoundInclusionMode InclusionMode;
    }
}
