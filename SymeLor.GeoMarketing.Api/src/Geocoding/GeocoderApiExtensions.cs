using System.Collections.Generic;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api.Geocoding
{
    /// <summary>
    /// Look-ups of the geocoder API over several address locators at once.
    /// </summary>
    public static class GeocoderApiExtensions
    {
        /// <summary>
        /// Gets the best postcode and city combinations that the given locators find for a postcode
        /// and a city, in the order of the locators.
        /// </summary>
        public static PlzCityCombi[] GetBestPlzCityCombinations(this IGeocoderApi geocoderApi, IAddressLocator[] geocoders, string postcode, string city)
        {
            List<PlzCityCombi> result = new List<PlzCityCombi>();
            if (geocoders != null)
            {
                foreach (IAddressLocator geocoder in geocoders)
                {
                    PlzCityCombi[] combis = geocoder.GetBestPlzCityCombinations(postcode, city);
                    if (combis != null)
                        result.AddRange(combis);
                }
            }
            return result.ToArray();
        }
    }
}
