/*
 * Holds the string codes used to label import errors: two numbered match codes each for city, IP,
 * latitude, longitude, column, postcode and street, plus one format code. The codes sit in static
 * fields, so they are read through the class name and no instance is needed.
 */
namespace SymeLor.GeoMarketing.Api.Import
{
    public class ErrorCodes
    {
        public static string MATCH_CITY_1 = "M_CITY_1";
        public static string MATCH_IP_1 = "M_IP_1";
        public static string MATCH_LATITUDE_1 = "M_LATITUDE_1";
        public static string MATCH_LONGITUDE_1 = "M_LONGITUDE_1";
        public static string MATCH_COLUMN_1 = "M_COLUMN_1";
        public static string MATCH_POSTCODE_1 = "M_POSTCODE_1";
        public static string MATCH_STREET_1 = "M_STREET_1";

        public static string MATCH_CITY_2 = "M_CITY_2";
        public static string MATCH_IP_2 = "M_IP_2";
        public static string MATCH_LATITUDE_2 = "M_LATITUDE_2";
        public static string MATCH_LONGITUDE_2 = "M_LONGITUDE_2";
        public static string MATCH_COLUMN_2 = "M_COLUMN_2";
        public static string MATCH_POSTCODE_2 = "M_POSTCODE_2";
        public static string MATCH_STREET_2 = "M_STREET_2";

        public static string FORMAT = "F";

        public ErrorCodes()
        {
        }
    }
}
