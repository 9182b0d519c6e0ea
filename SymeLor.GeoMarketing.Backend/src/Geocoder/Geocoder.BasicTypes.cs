/*
 * Declares private helpers for Geocoder: a point-sum and count accumulator, a string-to-string
 * delegate type, and a settlement record of names, codes, postcode, index and street id.
 */
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Compatibility;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    public partial class Geocoder : ProjectMember, IGeocoder
    {
        #region Basic data types

        /// <summary>
        /// Being a struct, it is copied on assignment, so changes made to a copy must be stored
        /// back.
        /// </summary>
        private struct CentroidHelper
        {
            public PointD PointSum;
            public int Count;
        }

        private delegate string NormalizeDelegate(string s);

        private struct Settlement
        {
            public string Name;
            public string Name_ASCII;
            public string CityCode;
            public string CityName;
            public string Postcode;
            public long ExtendedObjectIndex;
            public String30 NearestStreetId;
        }

        #endregion
    }
}
