/*
 * Exposes a backend import adapter in API types. Most members forward to the backend unchanged,
 * using ApiTools to convert column keys, column configs, match types and results between API and
 * backend forms. The match layer, the column matchings and the compare column are also stored
 * here, so their getters read that stored value instead of asking the backend. Begin, import,
 * geocode and end calls are forwarded as they come, with no order checked in this class.
 */
using System.Linq;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;

namespace SymeLor.GeoMarketing.Api
{
    public class ImportAdapter
    {
        /// <summary>
        /// Nearly every member dereferences this. It must be set through the internal constructor
        /// or the setter before use, because the parameterless constructor leaves it null.
        /// </summary>
        private IImportAdapter _BackendAdapter;
        /// <summary>
        /// Stored in API form so the getter returns the array that was set; the backend receives
        /// only the converted configs.
        /// </summary>
        private ImportColumnMatching[] _ImportColumnMatching;
        /// <summary>
        /// Stored API layer; the backend sees only its BackendLayer.
        /// </summary>
        private Layer _MatchLayer;
        /// <summary>
        /// Stored in backend form, so the getter converts it back to API form on every read.
        /// </summary>
        private ImportColumnConfig _LayerCompareColumn;
        
        internal ImportAdapter(IImportAdapter myAdapter)
        {
            _BackendAdapter = myAdapter;
        }

        public ImportAdapter() { }

        public IImportAdapter BackendAdapter
        {
            get { return _BackendAdapter; }
            set { _BackendAdapter = value; }
        }

        /// <summary>
        /// Maps to the backend's ExtendedGeocode flag; UpdateExistingData controls
        /// UpdateDataOnGeocode.
        /// </summary>
        public bool UpdateOnGeocode
        {
            get { return _BackendAdapter.ExtendedGeocode; }
            set { _BackendAdapter.ExtendedGeocode = value; }
        }


        public bool UpdateExistingData
        {
            get { return _BackendAdapter.UpdateDataOnGeocode; }
            set { _BackendAdapter.UpdateDataOnGeocode = value; }
        }

        public bool RemoveUnupdatedObjects
        {
            get { return _BackendAdapter.RemoveUnupdatedObjects; }
            set { _BackendAdapter.RemoveUnupdatedObjects = value; }
        }

        public bool RepositionUpdatedObjects
        {
            get { return _BackendAdapter.RepositionUpdatedObjects; }
            set { _BackendAdapter.RepositionUpdatedObjects = value; }
        }

        public ImportColumnMatching ExtendedGcCompareColumn
        {
            get { return ApiTools.ToApi(_BackendAdapter.ExtendedGcCompareColumn); }
            set { _BackendAdapter.ExtendedGcCompareColumn = ApiTools.ToShared(value); }
        }

        /// <summary>
        /// The backend holds integer column IDs. ApiTools translates between them and the string
        /// keys the API uses, in both directions.
        /// </summary>
        public string CreateTimestampColumnKey
        {
            get { return ApiTools.ToApiColumnKey(_BackendAdapter.CreateTimestampColumnID); }
            set { _BackendAdapter.CreateTimestampColumnID = ApiTools.ToBackendColumnKey(value); }
        }

        public string UpdateTimestampColumnKey
        {
            get { return ApiTools.ToApiColumnKey(_BackendAdapter.UpdateTimestampColumnID); }
            set { _BackendAdapter.UpdateTimestampColumnID = ApiTools.ToBackendColumnKey(value); }
        }

        /// <summary>
        /// Returns the number of matched objects from one geocode call.
        /// </summary>
        public int AdditionalMatchCount
        {
            get
            {
                return this.BackendAdapter.AdditionalMatchCount;
            }
        }


        public Layer GeocodeMatchLayer
        {
            get
            { return _MatchLayer; }
            // The backend is given value.BackendLayer, so value must not be null.
            set
            {
                _MatchLayer = value;
                _BackendAdapter.MatchLayer = _MatchLayer.BackendLayer;
            }
        }

        public string CountColumnKey
        {
            get { return ApiTools.ToApiColumnKey(_BackendAdapter.CountColumnID); }
            set { _BackendAdapter.CountColumnID = ApiTools.ToBackendColumnKey(value); }
        }

        public string[] QualityColumnKeys
        {
            get
            {
                // IDs are converted one by one in order, so positions match. For example, backend
                // IDs {3, 7} give a two-element array holding the API keys for 3 and then 7.
                int[] qualityColumns = _BackendAdapter.QualityColumnIDs;

                string[] columnKeys = new string[qualityColumns.Length];

                for (int i = 0; i < columnKeys.Length; i++)
                    columnKeys[i] = ApiTools.ToApiColumnKey(qualityColumns[i]);

                return columnKeys;
            }
            set
            {
                // A null array throws on value.Length; an empty array sends an empty ID list to
                // the backend.
                int[] columnKeys = new int[value.Length];

                for (int i = 0; i < columnKeys.Length; i++)
                    columnKeys[i] = ApiTools.ToBackendColumnKey(value[i]);

                _BackendAdapter.QualityColumnIDs = columnKeys;
            }
        }

        public string[] AddressColumnKeys
        {
            get
            {
                // Same position-preserving conversion as QualityColumnKeys, applied to the address
                // column IDs.
                int[] qualityColumns = _BackendAdapter.AddressColumnIDs;

                string[] columnKeys = new string[qualityColumns.Length];

                for (int i = 0; i < columnKeys.Length; i++)
                    columnKeys[i] = ApiTools.ToApiColumnKey(qualityColumns[i]);

                return columnKeys;
            }
            set
            {
                int[] columnKeys = new int[value.Length];

                for (int i = 0; i < columnKeys.Length; i++)
                    columnKeys[i] = ApiTools.ToBackendColumnKey(value[i]);

                _BackendAdapter.AddressColumnIDs = columnKeys;
            }
        }

        public LayerImportMatching MatchType
        {
            get { return ApiTools.ToApi(_BackendAdapter.MatchType); }
            set { _BackendAdapter.MatchType = ApiTools.ToInterfaces(value); }
        }

        public bool CompareAsText
        {
            get { return _BackendAdapter.CompareAsText; }
            set { _BackendAdapter.CompareAsText = value; }
        }

        public bool UseAdditionalMatchings
        {
            get { return BackendAdapter.UseAdditionalMatchings; }
            set { BackendAdapter.UseAdditionalMatchings = value; }
        }

        public void EndImport(bool cancel)
        {
            _BackendAdapter.EndImport(cancel);
        }

        public ImportColumnMatching[] ImportColumnMatchings
        {
            get
            { return _ImportColumnMatching; }
            set
            {
                _ImportColumnMatching = value;
                _BackendAdapter.ImportColumnConfigs = ApiTools.ToShared(value);
            }
        }

        /// <summary>
        /// Imports data for one object with a given comparation value.
        /// </summary>
        public LayerImportResult ImportData(object CompareValue, object[] data)
        {
            // The backend result is converted to the API LayerImportResult.
            return ApiTools.ToApi(_BackendAdapter.ImportData(CompareValue, data));
        }

           /// <summary>
           /// The overloads geocode by a single point, by a match value, or by a from/to pair of
           /// points or of values. Each passes data unchanged and converts the result.
           /// </summary>
           public LayerImportResult GeocodeData(Point p, object[] data)
        {
            return ApiTools.ToApi(_BackendAdapter.GeocodeData(p, data));
        }
           public LayerImportResult GeocodeData(object match, object[] data)
        {
            return ApiTools.ToApi(_BackendAdapter.GeocodeData(match, data));
        }
           public LayerImportResult GeocodeData(Point fromP, Point toP, object[] data)
        {
            return ApiTools.ToApi(_BackendAdapter.GeocodeData(fromP, toP, data));
        }
        public LayerImportResult GeocodeData(object from, object to, object[] data)
        {
            return ApiTools.ToApi(_BackendAdapter.GeocodeData(from, to, data));
        }

        public void BeginGeocodeMatch()
        {
            _BackendAdapter.BeginGeocodeMatch();
        }

        public void BeginGeocodeXY()
        {
            _BackendAdapter.BeginGeocodeXY();
        }

        public void BeginImport()
        {
            _BackendAdapter.BeginImport();
        }

        public ImportColumnMatching LayerCompareColumn
        {
            get { return ApiTools.ToApi(_LayerCompareColumn); }
            set
            {
                _LayerCompareColumn = ApiTools.ToShared(value);
                _BackendAdapter.LayerCompareColumn = _LayerCompareColumn;
            }
        }

        /// <summary>
        /// Forwarded straight to the backend's ObjectCountHint.
        /// </summary>
        public void SetObjectCountHint(int count)
        {
            _BackendAdapter.ObjectCountHint = count;
        }

        /// <summary>
        /// Passes the match type converted to the backend enum. FirstWordOnly looks for the text
        /// before the first blank of the value, exactly.
        /// </summary>
        public int FindBestMatch(object value, LayerImportMatching importMatchType)
        {
            // FirstWordOnly is handled here, so the backend only ever gets Exact for it. Splitting
            // with a null separator splits on whitespace, and RemoveEmptyEntries drops leading
            // blanks. For example, "  Main Street 5" becomes "Main", while an empty or all-blank
            // string becomes null. Values that are not strings pass through unchanged but are
            // still matched as Exact.
            if (importMatchType == LayerImportMatching.FirstWordOnly)
            {
                if (value is string)
                {
                    string[] words = ((string)value).Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
                    value = words.Length == 0 ? null : words[0];
                }
                importMatchType = LayerImportMatching.Exact;
            }
            return _BackendAdapter.FindBestMatch(value, ApiTools.ToInterfaces(importMatchType));
        }
    }
}
