/*
 * Kind of formula: literal, column reference or expression, numbered 0 to 2.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
    public enum FormulaType
    {
        Literal = 0,
        ColumnReference = 1,
        Expression = 2,
    }
}
