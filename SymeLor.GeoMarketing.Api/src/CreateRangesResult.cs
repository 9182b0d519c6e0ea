/*
 * Mutable value type that groups decimal low and high value arrays, an int count array, and a
 * decimal minimum and maximum.
 */
namespace SymeLor.GeoMarketing.Api
{
    public struct CreateRangesResult
    {
        public decimal[] LowValues;
        public decimal[] HighValues;
        public decimal MinValue;
        public decimal MaxValue;
        public int[] Counts;
    }
}
