/*
 * Declares two wizard enums, one for page layout and one for whether closing is allowed, plus a
 * handler delegate for ShowStepEventArgs.
 */
namespace SymeLor.GeoMarketing.DistrictApi.Wizard 
{
    internal enum PageLayout
    {
        InteriorPage,
        ExteriorPage,
        None
    }

    internal enum AllowClose
    {
        Ask, 
        AlwaysAllow
    }

    internal delegate void ShowStepEventHandler(object sender, ShowStepEventArgs e);

}
