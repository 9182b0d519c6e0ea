/*
 * Turns the XML import record stored under a layer's "LayerImportData" metadata key into read-only
 * properties covering the data source, positioning mode, refresh options and column matchings. The
 * constructor keeps the layer and calls LoadedRecordedData once. That method walks the XML
 * forward-only and branches on element names compared case-insensitively: IMPORTRECORDERFILE,
 * ACTION, REFRESH, SOURCE and COLUMN. Each element overwrites the fields it carries, so a repeated
 * element leaves the last values. Fields whose element never appears keep their initializer
 * defaults.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.Wizard;

namespace SymeLor.GeoMarketing.QuickStart
{
	/// <summary>
	/// Reads the data saved in the recorded import metadata of a layer.
	/// </summary>
	internal class RecordedImportData
	{
        #region public members

		/// <summary>
		/// Constructor for an instance which gets data from the recorded import metadata string of the given layer.
		/// </summary>
		public RecordedImportData(Layer layer)
		{
			this._layer = layer;
			// Malformed XML, or a missing or unparsable attribute (Int32.Parse, Boolean.Parse and
			// Enum.Parse throw on null or bad text), lands in the catch below. The object then
			// reports no recorded import. Fields read before the failure keep their values, and
			// the column collection may be partly filled.
			try
			{
				this.LoadedRecordedData();
			}
			catch (Exception)
			{
				this._hasRecordedImport = false;
			}
		}

		public Layer Layer
		{
			get { return this._layer; }
		}

		public bool HasRecordedImport
		{
			get { return this._hasRecordedImport; }
		}

		public ImportType ImportType
		{
			get { return this._importType; }
		}

		public DataSourceType DataSourceType
		{
			get { return this._dataSourceType; }
		}
		public FileType FileType
		{
			get { return this._fileType; }
		}
		public string TableName
		{
			get { return this._tableName; }
		}
		public string ConnectionString
		{
			get { return this._connectionString; }
		}
		public string SourceFilename
		{
			get { return this._sourceFileName; }
		}
		public string EncodingString
		{
			get { return this._encodingString; }
		}

		public PositioningMode PositioningMode
		{
			get { return this._positioningMode; }
		}

		/// <summary>
		/// True only when the Date attribute parsed; otherwise ImportDateTime stays
		/// DateTime.MinValue.
		/// </summary>
		public bool HasImportDateTime
		{
			get { return this._hasImportDateTime; }
		}
		public DateTime ImportDateTime
		{
			get { return this._importDateTime; }
		}
		public string CountryCode
		{
			get { return this._countryCode; }
		}
		public string SourceColNameAddressPlz
		{
			get { return this._sourceColNameAddressPlz; }
		}
		public string SourceColNameAddressLocation
		{
			get { return this._sourceColNameAddressLocation; }
		}
		public string SourceColNameAddressStreet
		{
			get { return this._sourceColNameAddressStreet; }
		}
		public string SourceColNameCoordinateLong
		{
			get { return this._sourceColNameCoordinateLong; }
		}
		public string SourceColNameCoordinateLat
		{
			get { return this._sourceColNameCoordinateLat; }
		}
		public string SourceColNamePlz
		{
			get { return this._sourceColNamePlz; }
		}
		/// <summary>
		/// Null when the layer has no "LayerImportData" entry, because the collection is created
		/// only after that key check passes.
		/// </summary>
		public System.Collections.ObjectModel.Collection<UserTaskImportColumnMatching> UTImportColumnMatchings
		{
			get { return this._importColumnMatching; }
		}
        
		public bool UpdateExistingData
		{
			get { return this._updateExistingData; }
		}
		public bool RemoveUnupdatedObjects
		{
			get { return this._removeUnupdatedObjects; }
		}
		public bool RepositionUpdatedObjects
		{
			get { return this._repositionUpdatedObjects; }
		}
		public bool CreateTimestampColumns
		{
			get { return this._createTimestampColumns; }
		}
		public string CreateTimestampColumnKey
		{
			get { return this._createTimestampColumnKey; }
		}
		public string UpdateTimestampColumnKey
		{
			get { return this._updateTimestampColumnKey; }
		}
		public string CreateTimestampColumnName
		{
			get { return this._createTimestampColumnName; }
		}
		public string UpdateTimestampColumnName
		{
			get { return this._updateTimestampColumnName; }
		}
		public int SourceMatchColumnIndex
		{
			get { return this._sourceMatchColumnIndex; }
		}
		public string TargetMatchColumnName
		{
			get { return this._targetMatchColumnName; }
		}
		public bool CompareAsText
		{
			get { return this._compareAsText; }
		}
        /// <summary>
        /// Read from every ACTION element whatever its type, so the last ACTION element decides the
        /// value.
        /// </summary>
        public int CutDigits
        {
            get { return this._cutDigits; }
        }
        /// <summary>
        /// Set only by an import action or a geocode action of type "Match"; otherwise it keeps the
        /// enum's default value.
        /// </summary>
        public LayerImportMatching MatchType
        {
            get { return this._matchType; }
        }

		/// <summary>
		/// The object shows as the layer's name wherever it is converted to text.
		/// </summary>
		public override string ToString()
		{
			return this._layer.Name;
		}

        #endregion // public members


        #region private methods

        /// <summary>
		/// Loads the complete recorded data from the metadata string
		/// </summary>
		/// 
		private void LoadedRecordedData()
		{
			UserTaskImportColumnMatching utImportColumnMatching = null;

			// Returns before the collection is created, so UTImportColumnMatchings stays null for
			// layers without a record.
			if (!this._layer.Metadata.ContainsKey("LayerImportData"))
            { 
                this._hasRecordedImport = false;
				return;
			}

            this._hasRecordedImport = true;
			this._importColumnMatching = new System.Collections.ObjectModel.Collection<UserTaskImportColumnMatching>();

			String metadataString = this._layer.Metadata["LayerImportData"];

			// The stored string is encoded as UTF-8 bytes so the XmlTextReader can read it from a
			// stream.
			MemoryStream stringStream = new MemoryStream(Encoding.UTF8.GetBytes(metadataString));

			XmlTextReader reader = new XmlTextReader(stringStream);
			// With no resolver, the reader does not fetch external resources referenced by the
			// XML.
			reader.XmlResolver = null;
			try
			{
				while (reader.Read())
				{
					if (reader.IsStartElement() && reader.Name.ToUpper(CultureInfo.InvariantCulture) == "IMPORTRECORDERFILE")
					{
						string dateString = reader.GetAttribute("Date");
						// TryParse uses the current culture, so the Date text is read under the
						// machine's culture settings. A failure only leaves HasImportDateTime
						// false.
						if (DateTime.TryParse(dateString, out this._importDateTime))
                        { 
                            this._hasImportDateTime = true;
                        }
					}
					else if (reader.IsStartElement() && reader.Name.ToUpper(CultureInfo.InvariantCulture) == "ACTION")
					{
						string atri = reader.GetAttribute("type");
						if (atri == "import")
						{
							this._importType = ImportType.DataImport;
							// The import action requires sourcecolindex, compareastext and
							// matchtype. Any of them missing throws and ends the load.
							this._sourceMatchColumnIndex = Int32.Parse(reader.GetAttribute("sourcecolindex"));
							this._targetMatchColumnName = reader.GetAttribute("targetcolname");
							this._compareAsText = Boolean.Parse(reader.GetAttribute("compareastext"));
							// The ignoreCase argument lets matchtype name an enum value in any
							// letter case.
							this._matchType = (LayerImportMatching)Enum.Parse(typeof(LayerImportMatching), reader.GetAttribute("matchtype"), true);
						}
						else if (atri == "geocode")
						{
							this._importType = ImportType.Geocode;
							string geocodeType = reader.GetAttribute("geocodeType");
							// The geocodeType text is compared case-sensitively. A value other
							// than Match, Coordinates or Address leaves PositioningMode at its
							// default.
							if (geocodeType == "Match")
							{
								this._positioningMode = PositioningMode.PlzMatching;
								this._sourceColNamePlz = reader.GetAttribute("sourcecolname");
								this._matchType = (LayerImportMatching)Enum.Parse(typeof(LayerImportMatching), reader.GetAttribute("matchtype"), true);
								this._compareAsText = Boolean.Parse(reader.GetAttribute("compareastext"));
							}
							else if (geocodeType == "Coordinates")
							{
								this._positioningMode = PositioningMode.Coordinates;
								this._sourceColNameCoordinateLong = reader.GetAttribute("sourcecolnamex");
								this._sourceColNameCoordinateLat = reader.GetAttribute("sourcecolnamey");
							}
							if (geocodeType == "Address")
							{
								this._positioningMode = PositioningMode.Address;
								this._countryCode = reader.GetAttribute("geocodercode");
								this._sourceColNameAddressPlz = reader.GetAttribute("sourcecolnamestartzip");
								this._sourceColNameAddressLocation = reader.GetAttribute("sourcecolnamestartcity");
								this._sourceColNameAddressStreet = reader.GetAttribute("sourcecolnamestartstreet");
							}
						}
						// Required on every ACTION, including actions whose type is neither import
						// nor geocode. A missing cutdigits attribute throws.
						this._cutDigits = Int32.Parse(reader.GetAttribute("cutdigits"));
					}
					else if (reader.IsStartElement() && reader.Name.ToUpper(CultureInfo.InvariantCulture) == "REFRESH")
					{
						// All four flags must be present and read "true" or "false" (Boolean.Parse
						// ignores case and surrounding whitespace). Any other text throws.
						this._updateExistingData = Boolean.Parse(reader.GetAttribute("updateexistingdata"));
						this._removeUnupdatedObjects = Boolean.Parse(reader.GetAttribute("removeunupdatedobjects"));
						this._repositionUpdatedObjects = Boolean.Parse(reader.GetAttribute("repositionupdatedobjects"));
						this._createTimestampColumns = Boolean.Parse(reader.GetAttribute("createtimestampcolumns"));
						this._createTimestampColumnKey = reader.GetAttribute("createtimestampcolumnkey");
						this._updateTimestampColumnKey = reader.GetAttribute("updatetimestampcolumnkey");
						this._createTimestampColumnName = reader.GetAttribute("createtimestampcolumnname");
						this._updateTimestampColumnName = reader.GetAttribute("updatetimestampcolumnname");
					}
					else if (reader.IsStartElement() && reader.Name.ToUpper(CultureInfo.InvariantCulture) == "SOURCE")
					{
						this._dataSourceType = (DataSourceType)Enum.Parse(typeof(DataSourceType), reader.GetAttribute("sourcetype"), true);
						if (this._dataSourceType == DataSourceType.File)
						{
							// FileType and SourceFilename are read only for file sources; for
							// other sources FileType keeps its EXCEL default.
							this._fileType = (FileType)Enum.Parse(typeof(FileType), reader.GetAttribute("filetype"), true);
							this._sourceFileName = reader.GetAttribute("sourcefilename");
						}
						// OLE DB files and ODBC sources store a table name as an attribute and the
						// connection string as the element's text.
						if ((this._dataSourceType == DataSourceType.File && this._fileType == FileType.OleDb) || (this._dataSourceType == DataSourceType.ODBC))
						{
							this._tableName = reader.GetAttribute("tablename");
							// ReadString consumes the element's text content and advances the
							// reader past it.
							this._connectionString = reader.ReadString();
						}
						if ((this._dataSourceType == DataSourceType.File && this._fileType == FileType.Text))
						{
							// Only text files record an encoding; for every other source
							// EncodingString stays empty.
							this._encodingString = reader.GetAttribute("encoding");
						}
					}
					else if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "COLUMN")
					{
						if (reader.IsStartElement())
						{
							// Every column gets the same fixed key string as its second argument.
							// The new NumberFormatInfo instance is culture-independent, so no
							// local number formatting is applied.
							ImportColumnMatching importColumnMatching = new ImportColumnMatching(
								reader.GetAttribute("targetname"),
								"-2147483648",
								reader.GetAttribute("sourcename"),
								(LayerColumnType)Enum.Parse(typeof(LayerColumnType), reader.GetAttribute("coltype"), true),
								(ColumnImportAction)Enum.Parse(typeof(ColumnImportAction), reader.GetAttribute("action"), true),
								Int32.Parse(reader.GetAttribute("sourceindex")),
								Boolean.Parse(reader.GetAttribute("initialize")),
								new NumberFormatInfo());

							
							// Both flags are required attributes. The result is held across loop
							// iterations until the matching closing tag arrives.
							utImportColumnMatching = new UserTaskImportColumnMatching(
								importColumnMatching,
								bool.Parse(reader.GetAttribute("targetcolumn_is_idcolumn")),
                                bool.Parse(reader.GetAttribute("targetcolumn_is_ownercolumn")));
						}
						else
						{
							// Adds the matching built from the most recent opening Column tag.
							this._importColumnMatching.Add(utImportColumnMatching);
						}
					}
				}
			}
			finally
			{
				// Runs even when parsing throws, closing the reader and stream before the
				// exception reaches the constructor's catch.
				reader.Close();
				stringStream.Close();
			}
		}
		#endregion // private methods

		#region private members
		private Layer _layer;
		private bool _hasRecordedImport = false;
		private ImportType _importType;
		private FileType _fileType = FileType.EXCEL;
		private DataSourceType _dataSourceType;
		private string _tableName = "";
		private string _connectionString = "";
		private string _sourceFileName = "";
		private string _encodingString = "";
		private PositioningMode _positioningMode;
		// import recorded file part
		private bool _hasImportDateTime = false;
		private DateTime _importDateTime = DateTime.MinValue;
		// action recorded part
		private string _countryCode = null;
		private string _sourceColNameAddressPlz = null;
		private string _sourceColNameAddressLocation = null;
		private string _sourceColNameAddressStreet = null;
        private string _sourceColNameCoordinateLong = null;
        private string _sourceColNameCoordinateLat = null;
        private string _sourceColNamePlz = null;
		// refresh recorded part
		private bool _updateExistingData = true;
		private bool _removeUnupdatedObjects = false;
		private bool _repositionUpdatedObjects = false;
		private bool _createTimestampColumns = false;
		/// <summary>
		/// This default key uses the same fixed string that every column matching receives.
		/// </summary>
		private string _createTimestampColumnKey = "-2147483648";
		private string _updateTimestampColumnKey = "-2147483648";
		private string _createTimestampColumnName = "";
		private string _updateTimestampColumnName = "";
		/// <summary>
		/// Stays -1 unless an import action supplies sourcecolindex.
		/// </summary>
		private int _sourceMatchColumnIndex = -1;
		private string _targetMatchColumnName = "";
		private bool _compareAsText = true;
		private System.Collections.ObjectModel.Collection<UserTaskImportColumnMatching> _importColumnMatching;
        private int _cutDigits;
        private LayerImportMatching _matchType;
        #endregion // private members
    }
}
