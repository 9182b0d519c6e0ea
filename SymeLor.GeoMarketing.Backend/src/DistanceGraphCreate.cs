/*
 * Declares a public enum of four values, numbered 0 to 3 in declaration order.
 */
namespace SymeLor.GeoMarketing.Backend
{
    public enum DistanceGraphCreate { Empty, Load, Basic, Auto };
}
