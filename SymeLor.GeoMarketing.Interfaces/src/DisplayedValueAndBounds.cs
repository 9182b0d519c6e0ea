/*
 * A decimal value with its minimum and maximum, plus a null flag.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
    public struct DisplayedValueAndBounds
    {
        public decimal Value;
        public decimal Minimum;
        public decimal Maximum;
        public bool IsNull;
    }
}
