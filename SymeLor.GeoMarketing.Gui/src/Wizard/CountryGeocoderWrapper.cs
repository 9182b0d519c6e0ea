/*
 * Holds one country's geocoding setup: its code, its display name, an optional address locator and
 * an optional base postal template file. HasGeocoder and HasLayer report which optional part is
 * present, and ToString returns the name so list controls show it.
 */
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    class CountryGeocoderWrapper
    {
        public int SubType = -1;

        public string CountryCode = "";

        public string CountryName = "";

        public IAddressLocator Geocoder;

        public TemplateFile BasePostalLayer;

        public override string ToString()
        {
            return CountryName;
        }

        public bool HasGeocoder
        {
            get
            {
                return Geocoder != null;
            }
        }

        public bool HasLayer
        {
            get
            {
                return BasePostalLayer != null;
            }
        }
    }
}
