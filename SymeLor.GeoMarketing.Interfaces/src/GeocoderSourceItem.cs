/*
 * A geocoder source record with an id and a name, then each address attribute in a left and a
 * right variant. The attributes are city code, postcode, city name and language, district, and a
 * house-number range given as a structure byte with from and to strings.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
    public struct GeocoderSourceItem
    {
        public string Id;
        public string Name;
        public string CityCodeLeft;
        public string CityCodeRight;
        public string PostcodeLeft;
        public string PostcodeRight;
        public string CityNameLeft;
        public string CityNameRight;
        public string CityLanguageCodeLeft;
        public string CityLanguageCodeRight;
        public string CityDistrictNameLeft;
        public string CityDistrictNameRight;
        public byte HouseNumberStructLeft;
        public string FromHouseNumberLeft;
        public string ToHouseNumberLeft;
        public byte HouseNumberStructRight;
        public string FromHouseNumberRight;
        public string ToHouseNumberRight;
    }
}
