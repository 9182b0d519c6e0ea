using System;
using System.Collections.Generic;
using System.Drawing;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// this interface allows to push data from a ContainedObjectsTransferStream
    /// to a backend layer. During the import session it will be important
    /// to deal with messages from the layer as to which column IDs to push
    /// the data to. 
    /// </summary>
    public interface IImportAdapter
    {
        /// <summary>
        /// the layer for which the matching will take place, 
        /// usually this would be the layer the layers ImportStream is pushed to
        /// </summary>
        ILayer MatchLayer
        {
            // The layer that incoming rows are matched against.
            get;
            set;
        }

        /// <summary>
        /// the "layer" column in the ContainedObjectsTransferStream
        /// </summary>
        ImportColumnConfig LayerCompareColumn
        {
            // The column in the incoming stream whose values are compared against the layer.
            get;
            set;
        }

        /// <summary>
        /// the whereabouts of the count column in the ContainedObjectsTransferStream, 
        /// 1 based column ID. -1 for unset. if the ContainedObjectsTransferStream has got a count column, 
		/// but this is set to -1, the count column will be ignored and instead, the layer count will be set to 1
        /// (compare with ObjectCountHint). 
        /// 
        /// if the ContainedObjectsTransferStream does not have got a count column, 
        /// ObjectCountHint is respected to set a fixed insert count.
        /// </summary>
        int CountColumnID
        {
            // This ID is 1-based, and -1 means unset. When the stream has a count column but this
            // is -1, each row counts as 1.
            get;
            set;
        }

        /// <summary>
        /// when used for geocoding, this defines the column IDs of postcode, City and street columns,
        /// one column per input component. 1 based column ID. -1 for unset. -1 if not needed.
        /// </summary>
        int[] AddressColumnIDs
        {
            // One entry per address component, in the order postcode, city, street. IDs are
            // 1-based, and -1 marks a component that is not used.
            get;
            set;
        }

        /// <summary>
        /// when used for geocoding, this defines the column IDs of city and street quality is passed in,
        /// one column per input component. 1 based column ID. -1 for unset.
        /// -1 if not needed.
        /// </summary>
        int[] QualityColumnIDs
        {
            // One entry per quality component (city, street). IDs are 1-based, and -1 means not
            // used.
            get;
            set;
        }

        /// <summary>
        /// defines wether the comparison shall be made
        /// exact or fuzzy (lowercasing the values, trimming spaces).
        /// </summary>
        ImportMatchType MatchType
        {
            // Fuzzy matching lowercases values and trims spaces before comparing. Exact matching
            // compares values unchanged.
            get;
            set;
        }

        /// <summary>
        /// if to setup the compare column as <see cref="IMemoryTable"/>
        /// or use a <see cref="C5.IDictionary&lt;T&gt;"/> when adding objects by comparing.
        /// </summary>
        bool CompareAsText
        {
            // Switches how the compare column is keyed while objects are being matched.
            get;
            set;
        }

        /// <summary>
        /// a column configuration table that is used to pair the individual columns of
        /// the contained objects transfer stream and the layer columns.
        /// 
        /// LayerCompareColumnIndex is an exception: it describes the particular column
        /// to compare data rows against. it can be set to null, if not other criterion
        /// is to be used for the matching. In that case a new record to the layer
        /// is always added.
        /// PairColumnIndex must stay null, as the compare column is using LayerCompareColumnIndex
        /// to indicate wether is contains DBNull or not.
        /// The IDColumnIndex is used as the key of the hashtable (per default).
        /// </summary>
        ImportColumnConfig[] ImportColumnConfigs
        {
            // When LayerCompareColumnIndex is null, every row adds a new record. PairColumnIndex
            // of the compare entry must stay null.
            get;
            set;
        }

        /// <summary>
        /// dito, only used when the ContainedObjectsTransferStream does not know an count column
        /// </summary>
        int ObjectCountHint
        {
            // Used only when the stream has no count column. It gives a fixed insert count.
            get;
            set;
        }

        /// <summary>
        /// start a session for adding objects to the layer by comparing 
        /// with existing layer data
        /// </summary>
        void BeginImport();

        /// <summary>
        /// setup object matching for direct XY geocoding
        /// </summary>
        void BeginGeocodeXY();

        /// <summary>
        /// setup object matching for geocoding addresses
        /// into POINT location objects
        /// </summary>
        /// <param name="minCityQuality"></param>
        /// <param name="minStreetQuality"></param>
        /// <param name="geocoders"></param>
        void BeginGeocodeAddress(int minCityQuality, int minStreetQuality,
            IGeocoder[] geocoders);

        /// <summary>
		/// setup object matching for geocoding objects by comparing 
		/// addresses or longitude/latitude into POLYGON area objects
		/// 
		/// each line of data will cover all objects that lie between both given addresses.
		/// The geocoder will try to identify the position on the left and right of the
		/// address-address line relative to the location and choose the objects
		/// in between the objects closest to the street position.
        /// </summary>
        void BeginGeocodeMatch();

        /// <summary>
        /// end a previously started import session
        /// </summary>
        /// <param name="canceled"></param>
        void EndImport(bool canceled);

        /// <summary>
        /// for normal object matching operations
        /// when the incoming data from the ContainedObjectsTransferStream
        /// is already reduced to a single value representing
        /// the objects compare value of the layer and
        /// we found the layer already to contain an object that matches,
        /// we do ok and count it up. if not, we will create a new
        /// object and insert data.
        /// </summary>
        /// <param name="compareValue"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        ImportResult ImportData(object compareValue, object[] data);

        /// <summary>
        /// - used to geocode a POINT or POLYGON when usually geocoding by XY address or address/address
        /// - when we have found a location for the postcode/city/street, we destroy the geometry
        /// of the current location (visiting geocoder) and add the POINT or POLYGON position instead
        /// 
        /// 
        /// Use this method to try a match based on the contents of the comparison column.
        /// The match result is decided being the <see cref="ImportResult.PickedIndex"/>.
        /// </summary>
        /// <param name="compareValue"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        ImportResult GeocodeData(object compareValue, object[] data);

        /// <summary>
		/// used to geocode POLYGON <b>lines</b> when usually geocoding by XY address or address/address.
		/// compared to GeocodeData(compareValue, data), this is always done with POLYGON's and 
		/// we first try to find the downgrading postcode/city/street search and identify the
		/// address line in the a line out mode,
		/// compareFrom and CompareTo have to contain the address the street points to
		/// </summary>
		/// <param name="compareFrom"></param>
		/// <param name="compareTo"></param>
		/// <param name="data"></param>
		/// <returns></returns>
        ImportResult GeocodeData(object compareFrom, object compareTo, object[] data);

        /// <summary>
        /// used to geocode POINT or POLYGON when usually geocoding by XY.
        /// when we have found a location for the postcode/city/street, we destroy the geometry
        /// of the current location (visiting geocoder) and add the POINT or POLYGON position instead
        /// </summary>
        /// <param name="position"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        ImportResult GeocodeData(Point position, object[] data);

        /// <summary>
        /// used to create a {fromPosition, toPosition, robustGeoLineFilling, lineOut} matching importer.
        /// </summary>
        /// <param name="fromPosition"></param>
        /// <param name="toPosition"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        ImportResult GeocodeData(Point fromPosition, Point toPosition, object[] data);

        /// <summary>
        /// used to geocode POINT or POLYGON when usually geocoding by XY.
        /// when we have found a location for the postcode/city/street, we destroy the geometry
        /// of the current location (visiting geocoder) and add the POINT or POLYGON position instead
        /// </summary>
        /// <param name="postCode"></param>
        /// <param name="city"></param>
        /// <param name="street"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        ImportResult GeocodeData(string postCode, string city,
            string street, object[] data);

        /// <summary>
		/// used to geocode POINT or POLYGON when usually geocoding by XY.
        /// when we have found a location for the postcode/city/street, we destroy the geometry
        /// of the current location (visiting geocoder) and add the POINT or POLYGON position instead
        /// </summary>
        /// <param name="position"></param>
        /// <param name="data"></param>
		/// <param name="postcode"></param>
        /// <param name="city"></param>
        /// <param name="street"></param>
        /// <param name="cityQuality"></param>
		/// <param name="streetQuality"></param>
        /// <returns></returns>
        ImportResult GeocodeData(
            Point position, object[] data,
            string postcode, string city,
            string street, int cityQuality, int streetQuality);

        /// <summary>
		/// Geocode POLYGON <b>lines</b> when usually geocoding by XY address or address/address.
		/// compared to GeocodeData(fromPostcode, fromCity, fromStreet, toPostcode, toCity, toStreet, data), 
		/// this is always done with POLYGON's and 
		/// we first try to find the downgrading postcode/city/street search and identify the
		/// address line in the a line out mode,
        /// compareFrom and CompareTo have to contain postcode/city/street to the street point to.
        /// </summary>
        /// <param name="fromPostCode"></param>
        /// <param name="fromCity"></param>
        /// <param name="fromStreet"></param>
        /// <param name="toPostCode"></param>
        /// <param name="toCity"></param>
        /// <param name="toStreet"></param>
        /// <param name="data"></param>
		/// <returns></returns>
        ImportResult GeocodeData(
            string fromPostCode, string fromCity, string fromStreet,
            string toPostCode, string toCity, string toStreet,
            object[] data);

        /// <summary>
		/// used to geocode POLYGON <b>lines</b> when usually geocoding by XY address or address/address.
		/// compared to GeocodeData(fromPostcode, fromCity, fromStreet, toPostcode, toCity, toStreet, data), 
		/// this is always done with POLYGON's and 
		/// we first try to find the downgrading postcode/city/street search and identify the
		/// address line in the a line out mode,
        /// compareFrom and CompareTo have to contain postcode/city/street to the street point to.
        /// </summary>
        /// <param name="fromPostcode"></param>
        /// <param name="fromCity"></param>
        /// <param name="fromStreet"></param>
        /// <param name="toPostcode"></param>
        /// <param name="toCity"></param>
        /// <param name="toStreet"></param>
        /// <param name="data"></param>
        /// <param name="fromPosition"></param>
        /// <param name="toPosition"></param>
        /// <param name="fromCityQuality"></param>
        /// <param name="fromStreetQuality"></param>
        /// <param name="toCityQuality"></param>
        /// <param name="toStreetQuality"></param>
        /// <returns></returns>
        ImportResult GeocodeData(
            Point fromPosition, Point toPosition,
			object[] data,
			string fromPostcode, string fromCity, string fromStreet,
            string toPostcode, string toCity, string toStreet,
            int fromCityQuality, int fromStreetQuality, int toCityQuality, int toStreetQuality);

        /// <summary>
        /// finds the best matching object field 
        /// </summary>
        /// <param name="value"></param>
        /// <param name="matchType"></param>
        /// <returns></returns>
        int FindBestMatch(object value, ImportMatchType matchType);

        /// <summary>
        /// Switches on the extended geocoding mode. ExtendedGcCompareColumn supplies its compare
        /// column.
        /// </summary>
        bool ExtendedGeocode
        {
            get;
            set;
        }

        /// <summary>
        /// Decides whether geocoding may create objects that do not yet exist in MatchLayer.
        /// </summary>
        bool CreateObjectsOnGeocode
        {
            get;
            set;
        }

        /// <summary>
        /// Decides whether column data of matched objects is overwritten during geocoding.
        /// </summary>
        bool UpdateDataOnGeocode
        {
            get;
            set;
        }

        /// <summary>
        /// Decides whether objects not touched by this import are removed at the end.
        /// </summary>
        bool RemoveUnupdatedObjects
        {
            get;
            set;
        }

        /// <summary>
        /// Decides whether matched objects get the newly geocoded position.
        /// </summary>
        bool RepositionUpdatedObjects
        {
            get;
            set;
        }

        /// <summary>
        /// The compare column used only in the extended geocoding mode.
        /// </summary>
        ImportColumnConfig ExtendedGcCompareColumn
        {
            get;
            set;
        }

        /// <summary>
        /// Column that receives the creation time of new objects. IDs are 1-based, as with the
        /// other column IDs here.
        /// </summary>
        int CreateTimestampColumnID
        {
            get;
            set;
        }

        /// <summary>
        /// Column that receives the time of updated objects. IDs are 1-based.
        /// </summary>
        int UpdateTimestampColumnID
        {
            get;
            set;
        }

        /// <summary>
        /// Count of begin/end transaction pairs for the import.
        /// </summary>
        int BeginEndTransactionsCounts
        {
            get;
            set;
        }

        /// <summary>
        /// Only meaningful where the target layer's SupportsAdditionalMatchings is true.
        /// </summary>
        bool UseAdditionalMatchings
        {
            get;
            set;
        }

        /// <summary>
        /// Read-only. It reports how many additional matches were made.
        /// </summary>
        int AdditionalMatchCount
        {
            get;
        }
    }
}
