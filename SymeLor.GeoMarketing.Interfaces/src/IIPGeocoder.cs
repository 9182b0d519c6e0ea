/*
 * Declares no members; IBackend exposes its instances as BackgroundIPGeocoders.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
    public interface IIPGeocoder
    {
    }
}
