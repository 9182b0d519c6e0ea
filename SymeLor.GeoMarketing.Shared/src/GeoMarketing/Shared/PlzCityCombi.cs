namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// A postcode and city (or city district) that the geocoder found for an address, with the
    /// indices into its name tables. PartIndex is -1 for the whole city, PostcodeIndex -1 when no
    /// postcode matched. Two combis are equal when their indices are; Quality (0 to 100) and
    /// the names do not count.
    /// </summary>
    public class PlzCityCombi
    {
        public int CityIndex;
        public int PartIndex;
        public int PostcodeIndex;
        public string CityName;
        public string PostCode;
        public int Quality;
        public string Country;

        public PlzCityCombi(int cityIndex, int partIndex, int postcodeIndex, string cityName, string postCode)
        {
            CityIndex = cityIndex;
            PartIndex = partIndex;
            PostcodeIndex = postcodeIndex;
            CityName = cityName;
            PostCode = postCode;
        }

        public override bool Equals(object obj)
        {
            PlzCityCombi other = obj as PlzCityCombi;
            return other != null && other.CityIndex == CityIndex && other.PartIndex == PartIndex && other.PostcodeIndex == PostcodeIndex;
        }

        public override int GetHashCode()
        {
            return (CityIndex * 397 ^ PartIndex) * 397 ^ PostcodeIndex;
        }
    }
}
