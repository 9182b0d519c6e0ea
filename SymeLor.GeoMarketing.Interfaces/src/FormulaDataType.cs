/*
 * Result type of a formula: numeric, string or boolean, numbered 0 to 2.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
    public enum FormulaDataType
    {
        Numeric = 0,
        String = 1,
        Boolean = 2,
    }
}
