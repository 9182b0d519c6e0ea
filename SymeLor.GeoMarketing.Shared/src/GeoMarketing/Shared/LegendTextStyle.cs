namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Text style of a legend line. Normal and the three headings have their own fonts in a
    /// legend; every other style is drawn with the normal font.
    /// </summary>
    public enum LegendTextStyle
    {
        Normal = 0,
        Heading1 = 1,
        Heading2 = 2,
        Heading3 = 3,
        Default = 4,
        Individual = 5,
        Title,
        Subtitle,
        CategoryTitle,
        CategorySubtitle,
        Big,
        Middle,
        Single,
        Text,
        Item,
        ItemText,
        Indicates,
        NormalTextCentered
    }
}
