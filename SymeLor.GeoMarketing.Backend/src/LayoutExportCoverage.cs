/*
 * Declares three internal layout export scopes, numbered 0 to 2 in order.
 */
namespace SymeLor.GeoMarketing.Backend

{
    internal enum LayoutExportCoverage
    {
        Complete,
        WithoutLayers,
        AsTemplate,
    }

}
