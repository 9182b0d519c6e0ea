namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Category of a text element as the backend stores it: the heading level from 0, -1 for
    /// standard text.
    /// </summary>
    internal enum TextElementCategoryInternal
    {
        Unknown = -2,
        Standard = -1,
        Heading1 = 0,
        Heading2 = 1,
        Heading3 = 2,
        Heading4 = 3,
        Heading5 = 4
    }
}
