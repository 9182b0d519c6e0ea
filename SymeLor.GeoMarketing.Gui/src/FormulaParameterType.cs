namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// The type of a formula's result or of one argument slot of a formula brick (frmSetFormula).
    /// NumericColumn is a slot that takes only a number column. The values start at 1, so the
    /// default value stands for "not set" and differs from every type.
    /// </summary>
    internal enum FormulaParameterType
    {
        Bool = 1,
        Numeric,
        Text,
        NumericAndText,
        NumericColumn
    }
}
