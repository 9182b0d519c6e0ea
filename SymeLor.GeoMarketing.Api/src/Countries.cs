using System;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api {
    /// <summary>
    /// Implements methods for working with Countries
    /// </summary>
    public class Countries {

        /// <summary>
        /// The global instance
        /// </summary>
        private static Countries _Instance = null;
        private static RegioApplication _RegioApplication;

        /// <summary>
        /// Indicates whether a string matches the post code format of a country.
        /// </summary>
        /// <param name="value">The string to check</param>
        /// <param name="countryId">The country code</param>
        public static bool HasPostcodeFormat(string value, string countryId) {
            // Returns false for a country that has no geocoder instead of throwing, so an unknown
            // country reads as "not a postcode".
            IGeocoder geocoder = getGeocoder(countryId);
            if (geocoder == null) {
                return false;
            }
            return geocoder.HasPostcodeFormat(value);
        }

        /// <summary>
        /// Returns the accepted column headings of a content type; for ColumnContentType.Id the
        /// customer number headings.
        /// </summary>
        /// <param name="type">The content type of the column</param>
        /// <param name="countryId">The country code</param>
        public static string[] GetColumnTerms(ColumnContentType type, string countryId) {
            if (type == ColumnContentType.Id) {
                return Import.ImportTools.COSTUMER_COLUMN_TERMS;
            }
            return Import.ImportTools.GetColumnTerms(type);
        }

        #region Methods for RegioApplication use only
        /// <summary>
        /// Methods for reagio initialization use only
        /// </summary>
        internal static void Initialize(RegioApplication app) {
            if (_Instance == null) {
                _Instance = new Countries();
            }
            // The application is replaced on every call, while the instance is created only once.
            // HasPostcodeFormat needs this call first, otherwise _RegioApplication is null and the
            // lookup throws.
            _RegioApplication = app;
        }
        #endregion Methods for RegioApplication use only

        private static IGeocoder getGeocoder(string countryId) {
            if (_RegioApplication.BackendGeocoders == null) {
                return null;
            }
            foreach (IGeocoder geocoder in _RegioApplication.BackendGeocoders) {
                // Exact, case-sensitive match on the country code. The first geocoder registered
                // for a code wins.
                if (geocoder.CountryCode.Equals(countryId)) {
                    return geocoder;
                }
            }
            return null;
        }
    }
}
