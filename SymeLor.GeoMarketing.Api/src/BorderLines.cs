namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Slots of the border pens of a table area, in the order the backend keeps them.
    /// </summary>
    public enum BorderLines
    {
        Row = 0,
        Column = 1,
        Top = 2,
        Bottom = 3,
        Left = 4,
        Right = 5
    }
}
