namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// How much of a clickable SVG map is built at run time in the browser: None and
    /// FullyDynamic keep the layers dynamic, FullyStatic draws everything into the file.
    /// </summary>
    public enum SvgDynamicMode
    {
        None = 0,
        FullyDynamic = 1,
        FullyStatic = 2
    }
}
