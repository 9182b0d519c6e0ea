namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// The size a tool takes in a ribbon group; unspecified leaves it to the ribbon.
    /// </summary>
    public enum ToolViewOnRibbon
    {
        unspecified,
        large,
        smallWithText,
        smallWithTextGroupingText
    }
}
