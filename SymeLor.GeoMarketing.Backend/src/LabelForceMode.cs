/*
 * Declares three internal label forcing modes, numbered 0 to 2 in order.
 */
namespace SymeLor.GeoMarketing.Backend
{
    internal enum LabelForceMode
    {
        Forced,
        Unforced,
        Additional,
    }
}
