/*
 * Replays a recorded import or geocode for a layer whose metadata holds the recorded settings as
 * XML under the key LayerImportData. ExecuteSavedImport first reads that XML node by node into
 * local settings. It then checks that the source can be reached (the text file exists, the
 * database opens, the clipboard holds text) and that the needed layers and columns exist. Next it
 * resolves column keys by name, builds the source column wrappers, picks a geocoder and starts a
 * transaction on the layer. It then hands everything to one of six execute methods, chosen by
 * source kind (database, text file or clipboard) and by import versus geocode. The result is
 * always a string: empty on success, otherwise an error code; a caught exception is mapped to a
 * code after the layer's transaction is rolled back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Xml;
using Infragistics.Win;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win.Misc;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// this partial class implements the execution of a saved import
    /// </summary>
    public partial class DataHandler
    {
        #region Saved Import processing procedure
        /// <summary>
        /// this procedure processes a saved import using the xml data
        /// from the layer passed as parameter
        /// the import is configured from the route use "saved import"
        /// </summary>
        /// <param name="layer">the layer with the configuration xml data</param>
        /// <param name="importProgress"></param>
        /// <returns>string with "" or error mark</returns>
        internal string ExecuteSavedImport(Layer layer, ImportProgress importProgress)
        {
            // Without the recorded XML there is nothing to replay, so this literal code is
            // returned before any field is touched; the progress object and the layer fields keep
            // whatever values they held before.
            if (! layer.Metadata.ContainsKey("LayerImportData"))
            {
                return "NODATAINLAYER";
            }

            // The progress object is kept in a field rather than passed to the execute calls
            // below, so any use of it during the run goes through this field.
            _ImportProgress = importProgress;

            // Everything from parsing to execution runs inside this try, so the catch blocks at
            // the end turn exceptions into error strings; an attribute value that fails
            // bool.Parse, int.Parse or Enum.Parse, or is missing where one of these needs it, ends
            // in the general catch with ERROR_CANCEL.
            try
            {
            #region Saved Import execution
            // ----------------------------------------
            // step 2: process the settings and decide
            // IMPORT or GEOCODE
            // ----------------------------------------
            bool isgeocode = false;
            // These defaults hold when the XML does not set a value: Match geocoding, exact
            // matching, and -1 for every source column index that no attribute fills.
            GeocodeType geocodeType = GeocodeType.Match;
            string _geomatchlayer = "";
            LayerType geocodelayertype = LayerType.None;
            int matchtextindex = -1;
            int matchtextendindex = -1;
            string geomatchcolumnname = "";
            int startxindex = -1;
            int startyindex = -1;
            int endxindex = -1;
            int endyindex = -1;
            int importindex = -1;
            string filename = "";
            bool firstLineHeader = false;
            bool fixedwidth = false;
            // For fixed-width text this holds the column boundary positions from the indices
            // attribute, each stored as both key and value, so they are kept in ascending order.
            SortedList _ColWidthIndizes = new SortedList();
            string encoding = "";
            // Text marker and separator default to a space; only a SOURCE element for a clipboard
            // or text file source overrides them.
            char _importTextMarker = ' ';
            char _importSeparator = ' ';
            string importtargetcolumnname = "";
            LayerImportMatching _importMatching = LayerImportMatching.Exact;
            bool skipImportFormat = false;
            bool skipImportUnmatched = false;
            bool compareText = false;
            SymeLor.GeoMarketing.Gui.Wizard.DataSourceType dataSourceType = Wizard.DataSourceType.Undefined;
            SymeLor.GeoMarketing.Gui.Wizard.FileType fileType = Wizard.FileType.Undefined;
            string connectionstringoledb = "";
            string tablename = "";

            // colConfigs collects one ImportColumnMatching for each closed COLUMN element;
            // extendedcolumnconfig is the entry currently being built, which DECIMALSEP and
            // GROUPSEP elements adjust before it is added.
            ArrayList colConfigs = new ArrayList();
            ImportColumnMatching extendedcolumnconfig = new ImportColumnMatching("","-2147483648","", LayerColumnType.String, ColumnImportAction.NoOperation, -1, true, new NumberFormatInfo());

            // cutdigits, count and countercolname come from the ACTION element; the counting pair
            // is passed only to the import calls.
            int cutdigits = 0;
            bool count = false;
            string countercolname = "";

            int cityindex = -1;
            int zipindex = -1;
            int streetindex = -1;
            int cityendindex = -1;
            int zipendindex = -1;
            int streetendindex = -1;

            // geocoding variables
            // min quality for geocode: city = 90, street = 90
            int[] _GeocoderMinLevels = new int[] { 90, 90 };

            // geocodelocator stays null unless the locator search after parsing finds one whose
            // name or country code equals geocodername; it is passed on inside a one-element array
            // either way.
            IAddressLocator geocodelocator = null;
            string geocodername = "";
            
            // just for check if upgrade support is needed
            // will be assigned from saved import script
            bool _SaveQualityInLayer = true ;
            // Both flags stay true unless an ACTION element for an address geocode sets them.
            bool _SaveGcAddressInLayer = true ; 

            bool importUseAdditionalMatchings = false;

            // By default existing objects are updated and updated objects repositioned, without
            // updating on geocode or removing objects that were not updated; a REFRESH element
            // replaces all four values.
            bool _RefreshUpdateOnGeocode = false; 
            bool _RefreshUpdateExisting = true; 
            bool _RefreshRemoveUnUpdated = false; 
            bool _RefreshRepositionUpdated = true;

            // Starts as an empty default and is replaced when an EXTENDEDCOMPARECOLUMN element
            // closes.
            ImportColumnMatching recordedCompareColumn = new ImportColumnMatching();

            // The timestamp keys go to the geocode calls by reference, so those calls may change
            // them; their values after the calls are not read here.
            bool _CreateTimestampColumns = false;
            string _CreateTimestampColumnKey = "-2147483648";
            string _CreateTimestampColumnName = "";
            string _UpdateTimestampColumnKey = "-2147483648";
            string _UpdateTimestampColumnName = "";

            // Defaults to 1.3 but is replaced by the version attribute of IMPORTRECORDERFILE. That
            // element must come before ACTION, because the version-specific branches read this
            // value while ACTION is parsed. A missing version attribute makes it null, and then no
            // version-specific branch runs.
            string xmlschemaversion = "1.3";

            string tmpData = layer.Metadata["LayerImportData"];
            // The metadata string is turned into UTF-8 bytes so that XmlTextReader can read it
            // from a stream.
            MemoryStream stream = new MemoryStream(System.Text.UTF8Encoding.UTF8.GetBytes(tmpData));

            XmlTextReader xtr = new XmlTextReader(stream);
            // With no resolver, external DTDs or entities named in the XML are not fetched.
            xtr.XmlResolver = null;
            try
            {
                // Read visits every node, start and end tags alike. Element names are upper-cased
                // with the invariant culture so they match in any case, while GetAttribute looks
                // up attribute names exactly as spelled in these calls.
                while (xtr.Read())
                {
                    switch (xtr.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                    {
                        case "IMPORTRECORDERFILE":
                            // ----------------------------------------
                            // <IMPORTRECORDERFILE VERSION="1.2" ...
                            // ----------------------------------------
                            if (!xtr.IsStartElement())
                            {
                                // End tags of this element also reach the switch; continue skips
                                // to the next node.
                                continue;
                            }

                            xmlschemaversion = xtr.GetAttribute("version");

                            break;
                        case "ACTION":
                            // ----------------------------------------
                            // <ACTION TYPE="IMPORT" COUNTDATA="TRUE" COUNTERCOLUMNNAME="" >
                            // ----------------------------------------
                            if (!xtr.IsStartElement())
                            {
                                continue;
                            }

                            // The comparison is case-sensitive: only the exact value "geocode"
                            // selects geocoding, and any other value or a missing type attribute
                            // means an import. The choice is also copied to _RecordedGeocode.
                            isgeocode = xtr.GetAttribute("type") == "geocode";
                            // countdata is read for both actions, so bool.Parse needs a valid
                            // value even for geocodes.
                            count = bool.Parse(xtr.GetAttribute("countdata"));
                            countercolname = xtr.GetAttribute("countercolumnname");

                            _RecordedGeocode = isgeocode;

                            if (isgeocode)
                            {
                                // targetlayertype decides which index attributes are read below:
                                // Area layers use start and end indices and Point layers single
                                // ones; for any other layer type no index attribute is read and
                                // all indices stay -1.
                                geocodelayertype = (LayerType)Enum.Parse(typeof(LayerType), xtr.GetAttribute("targetlayertype"), true);

                                // From schema 1.1 on, geocodeType holds an enum name, parsed
                                // case-sensitively; a missing or unknown value is swallowed, which
                                // leaves the Match default.
                                if(xmlschemaversion=="1.2" || xmlschemaversion=="1.3")
                                {
                                    try
                                    {
                                        geocodeType = (GeocodeType)Enum.Parse(typeof(GeocodeType), xtr.GetAttribute("geocodeType"));
                                        _RecordedGeocodeType = geocodeType;
                                    }
                                    catch{}
                                }

                                if(xmlschemaversion=="1.1")
                                {
                                    try
                                    {
                                        geocodeType = (GeocodeType)Enum.Parse(typeof(GeocodeType), xtr.GetAttribute("geocodeType"));
                                        _RecordedGeocodeType = geocodeType;
                                    }
                                    catch{}
                                }

                                if(xmlschemaversion=="1.0")
                                {
                                    try
                                    {
                                        // Schema 1.0 only has a usematchlayer flag: true maps to
                                        // Match and false to Coordinates, so a 1.0 file never
                                        // selects an address geocode.
                                        bool geomatch = bool.Parse(xtr.GetAttribute("usematchlayer"));
                                        if(geomatch)
                                        {
                                            geocodeType = GeocodeType.Match;
                                            _RecordedGeocodeType = GeocodeType.Match;
                                        }
                                        else
                                        {
                                            geocodeType = GeocodeType.Coordinates;
                                            _RecordedGeocodeType = GeocodeType.Coordinates;
                                        }
                                    }
                                    catch{}
                                }

                                // ----------------------------------------
                                // <ACTION TYPE="GEOCODE" TARGETLAYERTYPE="AREA" MATCHLAYER="Europe/Germany/Employee 50 groups"
                                // COMPARECOLNAME="STAFFSIZE" SOURCECOLINDEX="3" COMPARETEXT="false" MATCHTYPE="EXACT"
                                // SKIPFORMAT="false" SKIPUNMATCHED="False" CUTDIGITS="0" STREETINDEX="0" CITYINDEX="0"
                                // >
                                // ----------------------------------------
                                if(geocodeType==GeocodeType.Match)
                                {
                                    // A Match geocode names the match layer and its compare
                                    // column; matchtype is parsed ignoring case, and both skip
                                    // flags are required.
                                    _geomatchlayer = xtr.GetAttribute("matchlayer");
                                    geomatchcolumnname = xtr.GetAttribute("comparecolname");
                                    _importMatching = (LayerImportMatching)Enum.Parse(typeof(LayerImportMatching), xtr.GetAttribute("matchtype"), true);
                                    skipImportFormat = bool.Parse(xtr.GetAttribute("skipformat"));
                                    skipImportUnmatched = bool.Parse(xtr.GetAttribute("skipunmatched"));

                                    if (geocodelayertype == LayerType.Area)
                                    {
                                        // Area targets take the matching text from a start and an
                                        // end source column, Point targets from a single one.
                                        matchtextindex = int.Parse(xtr.GetAttribute("sourcecolindexstart"));
                                        matchtextendindex = int.Parse(xtr.GetAttribute("sourcecolindexend"));
                                    }
                                    else if (geocodelayertype == LayerType.Point)
                                    {
                                        matchtextindex = int.Parse(xtr.GetAttribute("sourcecolindex"));
                                    }

                                    compareText = bool.Parse(xtr.GetAttribute("compareastext"));

                                    // Only schema 1.3 knows useadditionalmatchingsdata. When it is
                                    // absent the value is false, and when it cannot be parsed the
                                    // exception is swallowed, so the flag keeps its false initial
                                    // value.
                                    if (xmlschemaversion == "1.3")
                                    {
                                        try
                                        {
                                            string useadds = xtr.GetAttribute("useadditionalmatchingsdata");

                                            if (useadds != null)
                                            {
                                                importUseAdditionalMatchings = bool.Parse (useadds);
                                            }
                                            else
                                            {
                                                importUseAdditionalMatchings = false;
                                            }

                                            _RecordedGeocodeType = geocodeType;
                                        }
                                        catch {} // independent from matchtype, backward compatible
                                    }
                                }

                                // ----------------------------------------
                                // <ACTION TYPE="GEOCODE" TARGETLAYERTYPE="POINT" MATCHLAYER="Europe/Germany/Employee 50 groups" COMPARECOLNAME="STAFFSIZE"
                                // SOURCECOLINDEX="3" STARTXINDEX="0" STARTYINDEX="0" ENDXINDEX="-1" ENDYINDEX="-1" COMPARETEXT="false" MATCHTYPE="EXACT" SKIPFORMAT="false" SKIPUNMATCHED="False"
                                // CUTDIGITS="0" STREETINDEX="0" CITYINDEX="0" ZIPINDEX="0" REGIOINDEX=""
                                // >
                                // ----------------------------------------
                                else if(geocodeType==GeocodeType.Coordinates)
                                {
                                    if (geocodelayertype == LayerType.Area)
                                    {
                                        // An Area target reads start and end coordinate columns, a
                                        // Point target only one x and one y column; the end
                                        // indices then stay -1.
                                        startxindex = int.Parse(xtr.GetAttribute("sourcecolindexstartx"));
                                        startyindex = int.Parse(xtr.GetAttribute("sourcecolindexstarty"));
                                        endxindex = int.Parse(xtr.GetAttribute("sourcecolindexendx"));
                                        endyindex = int.Parse(xtr.GetAttribute("sourcecolindexendy"));
                                    }
                                    else if (geocodelayertype == LayerType.Point)
                                    {
                                        string _strtx = xtr.GetAttribute("sourcecolindexx");
                                        string _strty = xtr.GetAttribute("sourcecolindexy");

                                        startxindex = int.Parse(_strtx);
                                        startyindex = int.Parse(_strty);
                                    }

                                    skipImportFormat = bool.Parse(xtr.GetAttribute("skipformat"));
                                }
                                else
                                {
                                    if (geocodelayertype == LayerType.Area)
                                    {
                                        
                                        // Any geocode type other than Match and Coordinates is
                                        // read as an address geocode: start indices for city, zip
                                        // and street, plus end indices for Area targets.
                                        cityindex = int.Parse(xtr.GetAttribute("sourcecolindexstartcity"));
                                        zipindex  = int.Parse(xtr.GetAttribute("sourcecolindexstartzip"));
                                        streetindex = int.Parse(xtr.GetAttribute("sourcecolindexstartstreet"));
                                        
                                        cityendindex = int.Parse(xtr.GetAttribute("sourcecolindexendcity"));
                                        zipendindex = int.Parse(xtr.GetAttribute("sourcecolindexendzip"));
                                        streetendindex = int.Parse(xtr.GetAttribute("sourcecolindexendstreet"));
                                        
                                    }
                                    else if (geocodelayertype == LayerType.Point)
                                    {
                                        cityindex = int.Parse(xtr.GetAttribute("sourcecolindexstartcity"));
                                        zipindex = int.Parse(xtr.GetAttribute("sourcecolindexstartzip"));
                                        streetindex = int.Parse(xtr.GetAttribute("sourcecolindexstartstreet"));
                                        
                                    }

                                    // The quality thresholds replace the default of 90 in
                                    // _GeocoderMinLevels, index 0 for city and index 1 for street,
                                    // and are passed on in that order.
                                    _SaveQualityInLayer = bool.Parse(xtr.GetAttribute("saveQualityInLayer"));
                                    _SaveGcAddressInLayer = bool.Parse(xtr.GetAttribute("saveGcAddressInLayer"));
                                    _GeocoderMinLevels[0] = int.Parse(xtr.GetAttribute("mincityquality"));
                                    _GeocoderMinLevels[1] = int.Parse(xtr.GetAttribute("minstreetquality"));

                                    // Versions 1.0 and 1.1 identify the geocoder by name and later
                                    // ones by code; the locator search after parsing makes the
                                    // same split, comparing Name or CountryCode.
                                    if(xmlschemaversion=="1.0" || xmlschemaversion=="1.1")
                                    {
                                        geocodername = xtr.GetAttribute("geocodername");
                                    }
                                    else
                                    {
                                        geocodername = xtr.GetAttribute("geocodercode");
                                    }
                                }
                            }
                            else // save import
                            {
                                // ----------------------------------------
                                // <ACTION TYPE="IMPORT" SOURCECOLINDEX="5" TARGETCOLNAME="Street indicator.Value" COMPARETEXT="False"
                                // MATCHTYPE="EXACT" CHARSET="Western European (Windows)" CUTDIGITS="1 digit"
                                // SKIPFORMAT="False" SKIPUNMATCHED="False">
                                // ----------------------------------------

                                importindex = int.Parse(xtr.GetAttribute("sourcecolindex"));
                                // targetcolname must name an existing column of the layer, or the
                                // run stops with ERROR_COLUMNNOTFOUND; together with
                                // sourcecolindex it forms the dummymanagedcolconfig passed to the
                                // import.
                                importtargetcolumnname = xtr.GetAttribute("targetcolname");

                                compareText = bool.Parse(xtr.GetAttribute("compareastext"));
                                _importMatching = (LayerImportMatching)Enum.Parse(typeof(LayerImportMatching), xtr.GetAttribute("matchtype"), true);

                                skipImportFormat = bool.Parse(xtr.GetAttribute("skipformat"));
                                skipImportUnmatched = bool.Parse(xtr.GetAttribute("skipunmatched"));

                                // Same 1.3-only handling of useadditionalmatchingsdata as in the
                                // Match geocode branch.
                                if (xmlschemaversion == "1.3")
                                {
                                    try
                                    {
                                        string useadds = xtr.GetAttribute("useadditionalmatchingsdata");

                                        if (useadds != null)
                                        {
                                            importUseAdditionalMatchings = bool.Parse (useadds);
                                        }
                                        else
                                        {
                                            importUseAdditionalMatchings = false;
                                        }

                                        _RecordedGeocodeType = geocodeType;
                                    }
                                    catch {} // independent from matchtype, backward compatible
                                }
                            }
                
                            // cutdigits is read after the branch for every action, so it must be
                            // present and numeric for imports and geocodes alike.
                            cutdigits = int.Parse(xtr.GetAttribute("cutdigits"));
                            break;
                
                        case "SOURCE":
                            // ----------------------------------------
                            // <SOURCE SOURCETYPE="FILE" FILETYPE="DBASE">
                            // ----------------------------------------
                            if (!xtr.IsStartElement())
                            {
                                continue;
                            }

                            // sourcetype is parsed ignoring case; filetype is read only for file
                            // sources, so for ODBC and clipboard sources fileType stays Undefined.
                            dataSourceType = (DataSourceType)Enum.Parse(typeof(DataSourceType), xtr.GetAttribute("sourcetype"), true);

                            if (dataSourceType == SymeLor.GeoMarketing.Gui.Wizard.DataSourceType.File)
                            {
                                fileType = (SymeLor.GeoMarketing.Gui.Wizard.FileType)Enum.Parse(typeof(SymeLor.GeoMarketing.Gui.Wizard.FileType), xtr.GetAttribute("filetype"), true);
                            }

                            if (dataSourceType == SymeLor.GeoMarketing.Gui.Wizard.DataSourceType.File && fileType == SymeLor.GeoMarketing.Gui.Wizard.FileType.OleDb 
                                || dataSourceType == SymeLor.GeoMarketing.Gui.Wizard.DataSourceType.ODBC)
                            {
                                // OleDb files and ODBC sources keep the table name in an attribute
                                // and the connection string as the element's text, which
                                // ReadString returns.
                                tablename = xtr.GetAttribute("tablename");
                                connectionstringoledb = xtr.ReadString();
                            }

                            if (dataSourceType == SymeLor.GeoMarketing.Gui.Wizard.DataSourceType.File && fileType == SymeLor.GeoMarketing.Gui.Wizard.FileType.OleDb 
                                && connectionstringoledb.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Contains("EXCEL"))
                            {
                                // True only for OleDb file sources whose connection string
                                // contains EXCEL in any case; every SOURCE element sets the field
                                // again.
                                _ForceSquareBrackets = true;
                            }
                            else
                            {
                                _ForceSquareBrackets = false;
                            }

                            if (dataSourceType == SymeLor.GeoMarketing.Gui.Wizard.DataSourceType.File && fileType == SymeLor.GeoMarketing.Gui.Wizard.FileType.Text)
                            {
                                // Text file sources supply a path and an encoding name; the name
                                // is later given to Encoding.GetEncoding, so it must be one that
                                // method knows.
                                filename = xtr.GetAttribute("sourcename");
                            }

                            if (dataSourceType == SymeLor.GeoMarketing.Gui.Wizard.DataSourceType.File && fileType == SymeLor.GeoMarketing.Gui.Wizard.FileType.Text)
                            {
                                encoding = xtr.GetAttribute("encoding");
                            }

                            if ((dataSourceType == SymeLor.GeoMarketing.Gui.Wizard.DataSourceType.Clipboard)
                                || (dataSourceType == SymeLor.GeoMarketing.Gui.Wizard.DataSourceType.File
                                     && fileType == SymeLor.GeoMarketing.Gui.Wizard.FileType.Text)
                                )
                            {
                                // Clipboard and text file sources share the header, marker and
                                // column-splitting settings.
                                firstLineHeader = bool.Parse(xtr.GetAttribute("firstlineisheader"));

                                // ----------------------------------------
                                // <SOURCE SOURCETYPE="FILE" FILETYPE="TEXT" SOURCENAME="c:\temp\test.csv" FIRSTLINEISHEADER="True" TEXTMARKER="' '" FIXEDWIDTH="False" SEPARATOR="';'">
                                // ----------------------------------------
                                string xxtextmarker = xtr.GetAttribute("textmarker");
                                // Only a double quote, a space or a single quote is recognised as
                                // a text marker; any other value leaves the marker as it was, by
                                // default a space.
                                if (xxtextmarker == "\"")
                                {
                                    _importTextMarker = '\"';
                                }
                                else if (xxtextmarker == " ")
                                {
                                    _importTextMarker = ' ';
                                }
                                else if (xxtextmarker == "'")
                                {
                                    _importTextMarker = '\'';
                                }

                                fixedwidth = bool.Parse(xtr.GetAttribute("fixedwidth"));

                                if (fixedwidth)
                                {
                                    // indices is a semicolon-separated list of integers; for
                                    // example "0;10;25" gives the keys 0, 10 and 25. The list is
                                    // cleared first, so a later SOURCE element replaces earlier
                                    // boundaries, and a repeated number makes SortedList.Add
                                    // throw, which ends in the general catch.
                                    string xxindices = xtr.GetAttribute("indices");
                                    string[] xxix = xxindices.Split(';');
                                    _ColWidthIndizes.Clear();
                                    for (int i = 0; i < xxix.Length; i++)
                                    {
                                        _ColWidthIndizes.Add(int.Parse(xxix[i]), int.Parse(xxix[i]));
                                    }
                                }
                                else
                                {
                                    string xxsepara = xtr.GetAttribute("separator");
                                    // An empty separator falls back to a space; otherwise only the
                                    // first character counts, so ";;" gives ';'.
                                    if (xxsepara == "")
                                    {
                                        _importSeparator = ' ';
                                    }
                                    else
                                    {
                                        _importSeparator = xxsepara[0];
                                    }
                                }
                            }
                
                            break;
                        
                        case "TARGET":
                            // ----------------------------------------
                            // <TARGET TARGETTYPE="LAYER" LAYERTYPE="AREA" NAME="Europe/Germany/Employee 50 groups"/>
                            // ----------------------------------------
                            if (!xtr.IsStartElement())
                            {
                                continue;
                            }

                            string tmplayername = xtr.GetAttribute("name");
                            break;
                            
                        case "COLUMN":
                            // <COLUMN TARGETNAME="Inhabitants" COLTYPE="INTEGER" ACTION="NONE" SOURCEINDEX="1" INITIALIZE="True"/>
                            if (xtr.IsStartElement())
                            {
                                // targetkey is optional; without it the same fallback key string
                                // as the default entry is used, until the name lookup after
                                // parsing puts a matching layer column's key in its place.
                                string _targetkey = xtr.GetAttribute("targetkey");
                                if(_targetkey==null)
                                {
                                    _targetkey = "-2147483648";
                                }
                                // targetname fills both the first and the third constructor
                                // argument; coltype and action are parsed ignoring case, and each
                                // entry starts with its own new NumberFormatInfo that DECIMALSEP
                                // and GROUPSEP then adjust.
                                extendedcolumnconfig = new ImportColumnMatching(
                                    xtr.GetAttribute("targetname")
                                    , _targetkey
                                    , xtr.GetAttribute("targetname")
                                    , (LayerColumnType)Enum.Parse(typeof(LayerColumnType), xtr.GetAttribute("coltype"), true)
                                    , (ColumnImportAction)Enum.Parse(typeof(ColumnImportAction), xtr.GetAttribute("action"), true)
                                    , int.Parse(xtr.GetAttribute("sourceindex"))
                                    , bool.Parse(xtr.GetAttribute("initialize"))
                                    , new NumberFormatInfo());
                            }
                            else
                            {
                                // The entry is added on the closing COLUMN tag, after any
                                // DECIMALSEP and GROUPSEP children have set its separators.
                                colConfigs.Add(extendedcolumnconfig);
                            }
                            break;
                            
                        // The separator text goes to whichever entry was built last, so these
                        // elements take effect on the COLUMN or EXTENDEDCOMPARECOLUMN entry that
                        // encloses or precedes them.
                        case "DECIMALSEP":
                            // <DECIMALSEP>,</DECIMALSEP>
                            if (!xtr.IsStartElement())
                            {
                                continue;
                            }
                            ((NumberFormatInfo)extendedcolumnconfig.Format).NumberDecimalSeparator = xtr.ReadString();
                            break;
                            
                        case "GROUPSEP":
                            // <GROUPSEP>.</GROUPSEP>
                            if (!xtr.IsStartElement())
                            {
                                continue;
                            }
                            ((NumberFormatInfo)extendedcolumnconfig.Format).NumberGroupSeparator = xtr.ReadString();
                            break;

                        case "REFRESH":
                            if (!xtr.IsStartElement())
                            {
                                continue;
                            }

                            // Once a REFRESH element is present, all four refresh flags and
                            // createtimestampcolumns must parse as booleans; the timestamp keys
                            // and names are taken as given, null when missing.
                            _RefreshUpdateOnGeocode = bool.Parse(xtr.GetAttribute("updateongeocode"));
                            _RefreshUpdateExisting = bool.Parse(xtr.GetAttribute("updateexistingdata"));
                            _RefreshRemoveUnUpdated = bool.Parse(xtr.GetAttribute("removeunupdatedobjects"));
                            _RefreshRepositionUpdated = bool.Parse(xtr.GetAttribute("repositionupdatedobjects"));


                            _CreateTimestampColumns = bool.Parse(xtr.GetAttribute("createtimestampcolumns"));
                            _CreateTimestampColumnKey = xtr.GetAttribute("createtimestampcolumnkey");                            
                            _UpdateTimestampColumnKey = xtr.GetAttribute("updatetimestampcolumnkey");
                            _CreateTimestampColumnName = xtr.GetAttribute("createtimestampcolumnname");
                            _UpdateTimestampColumnName = xtr.GetAttribute("updatetimestampcolumnname");

                            break;

                        case "EXTENDEDCOMPARECOLUMN":
                            if (xtr.IsStartElement())
                            {
                                // Takes the same attributes as COLUMN but always uses the fallback
                                // key. It reuses extendedcolumnconfig, so its closing tag stores
                                // it as the compare column without adding it to colConfigs.
                                extendedcolumnconfig = 
                                    new ImportColumnMatching(
                                    xtr.GetAttribute("targetname")
                                    , "-2147483648"
                                    , xtr.GetAttribute("targetname")
                                    , (LayerColumnType)Enum.Parse(typeof(LayerColumnType), xtr.GetAttribute("coltype"), true)
                                    , (ColumnImportAction)Enum.Parse(typeof(ColumnImportAction), xtr.GetAttribute("action"), true)
                                    , int.Parse(xtr.GetAttribute("sourceindex"))
                                    , bool.Parse(xtr.GetAttribute("initialize"))
                                    , new NumberFormatInfo());
                            }
                            else
                            {
                                recordedCompareColumn = extendedcolumnconfig;
                            }
                            break;
                    }
                }
            }
            finally
            {
                // The reader is closed even when parsing throws; the exception still reaches the
                // catch blocks below.
                xtr.Close();
            }

            // The additional-matchings flag read from the XML is published to the shared field
            // before any precondition check.
            _UseAdditionalMatchings = importUseAdditionalMatchings;

            Layer geomatchlayer = null;

            // ----------------------------------------
            // step 3: check precondtions for import/geocode specific settings
            // ----------------------------------------
            if (dataSourceType == SymeLor.GeoMarketing.Gui.Wizard.DataSourceType.File && fileType == SymeLor.GeoMarketing.Gui.Wizard.FileType.Text && !File.Exists(filename))
            {
                // A missing text file stops the run before any layer state or transaction is
                // touched.
                return ERROR_FILENOTFOUND;
            }

            if (dataSourceType == SymeLor.GeoMarketing.Gui.Wizard.DataSourceType.ODBC
                || (dataSourceType == SymeLor.GeoMarketing.Gui.Wizard.DataSourceType.File && fileType == SymeLor.GeoMarketing.Gui.Wizard.FileType.OleDb))
            {
                System.Data.IDbConnection tconn = null;

                // This connection only probes access. An empty connection string is a
                // configuration error; a string containing OLEDB anywhere, in any case, opens
                // through OleDb, and every other string through ODBC.
                if (connectionstringoledb != "")
                {
                    if (connectionstringoledb.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Contains("OLEDB"))
                    {
                        tconn = new OleDbConnection(connectionstringoledb);
                    }
                    else
                    {
                        // The string returned by CheckForPassword replaces the stored one, so the
                        // connection used later for the real run gets the same value.
                        connectionstringoledb = CheckForPassword(connectionstringoledb);
                        tconn = new OdbcConnection(connectionstringoledb);
                    }
                }
                else
                {
                    return ERROR_INVALIDCONFIGURATION;
                }

                try
                {
                    // The identifier quote for SQL is derived from the connection string, with the
                    // MDI parent window passed along; any failure counts as a database access
                    // error.
                    _SQLIdentifierQuote = Wizard.DataHandler.GetIdentifierQuote(connectionstringoledb, GuiComponentAccessor.Instance.MdiParent);
                }
                catch
                {
                    return ERROR_ACCESSDB;
                }

                try
                {
                    // The probe connection is opened and closed right away. A failure to open
                    // gives ERROR_ACCESSDB, and the finally closes the connection only if it
                    // actually reached the Open state.
                    tconn.Open();
                }
                catch
                {
                    return ERROR_ACCESSDB;
                }
                finally
                {
                    if (tconn.State == ConnectionState.Open)
                    {
                        tconn.Close();
                    }

                    tconn = null;
                }
            }

            if (dataSourceType == SymeLor.GeoMarketing.Gui.Wizard.DataSourceType.Clipboard)
            {
                // just test if data is available
                IDataObject data = Clipboard.GetDataObject();
                // Only checks that text is there; the clipboard is read again when the data is
                // processed.
                if (!data.GetDataPresent(DataFormats.Text))
                {
                    return ERROR_NODATAPRESENT;
                }
            }

            if (isgeocode && geocodeType == GeocodeType.Match)
            {
                // Layers are matched by exact, case-sensitive name; the loop has no break, so if
                // two layers share the name, the later one is used.
                for (int i = 0; i < _Project.Layers.Count; i++)
                {
                    Layer tmplayer = _Project.Layers[i];
                    if (tmplayer.Name == _geomatchlayer)
                    {
                        geomatchlayer = tmplayer;
                    }
                }

                if (geomatchlayer == null)
                {
                    return ERROR_LAYERNOTFOUND;
                }
            }

            // check wether the column in the match layer exists, obviously, but check never the less :-)
            Column newcol = null;
            Column geomatchcolumn = null;

            if (layer != null)
            {
                // SavedImportLayer is the layer the catch blocks roll back. It is set only here,
                // after the precondition returns above, so those earlier returns leave it as it
                // was.
                SavedImportLayer = layer;
            }
            
            if (isgeocode)
            {
                // The same layer is stored as either the geocode layer or the import layer,
                // depending on the recorded action.
                _GeocodeLayer = layer;
            }
            else
            {
                _Importlayer = layer;
            }

            if(geomatchlayer != null)
            {
                // The match layer's resource is loaded before its columns are searched; every
                // explicit return after this point, and the normal end, close it again.
                geomatchlayer.Project.LoadResource(geomatchlayer);
            }

            if (layer != null)
            {
                // One pass over the layer's columns finds the import target column by name (the
                // last match wins). It also copies each column's key into every column config with
                // that target name; configs naming no existing column keep the key from the XML.
                for (int i = 0; i < layer.Columns.Count; i++)
                {
                    if (layer.Columns[i].Name == importtargetcolumnname)
                    {
                        newcol = layer.Columns[i];
                    }

                    for (int j = 0; j < colConfigs.Count; j++)
                    {
                        if (((ImportColumnMatching)colConfigs[j]).TargetColumnName == layer.Columns[i].Name)
                        {
                            ImportColumnMatching matchingtmp = (ImportColumnMatching)colConfigs[j];
                            matchingtmp.TargetColumnKey = layer.Columns[i].Key;
                            // The updated entry is stored back into the list at the same position.
                            colConfigs[j] = matchingtmp;
                        }
                    }
                }
            }

            if(geomatchlayer != null)
            {
                // The match layer's compare column is found by exact name; as above, the last
                // match wins.
                for (int i = 0; i < geomatchlayer.Columns.Count; i++)
                {
                    if (geomatchlayer.Columns[i].Name == geomatchcolumnname)
                    {
                        geomatchcolumn = geomatchlayer.Columns[i];
                    }
                }
            }

            if (isgeocode && geocodeType == GeocodeType.Match)
            {
                // check only for match geocode, create for other types
                if (geomatchcolumn == null)
                {
                    // The resource loaded above is released before the error is returned.
                    geomatchlayer.Project.CloseResource(geomatchlayer);
                    return ERROR_COLUMNNOTFOUND;
                }
            }
            else if (!isgeocode)
            {
                // Imports need their recorded target column; geocodes other than Match skip both
                // checks.
                if (newcol == null)
                {
                    return ERROR_COLUMNNOTFOUND;
                }
            }


            // ----------------------------------------
            // configure matching infos
            // ----------------------------------------
            SourceColumnWrapper matchTextStart = null;
            SourceColumnWrapper geomatchTextEnd = null;
            SourceColumnWrapper colceateTextX = null;
            SourceColumnWrapper colreateTextY = null;
            SourceColumnWrapper colceateTextXEnd = null;
            SourceColumnWrapper colreateTextYEnd = null;
            SourceColumnWrapper cityIndex = null;
            SourceColumnWrapper zipIndex = null;
            SourceColumnWrapper streetIndex = null;
            SourceColumnWrapper cityIndexEnd = null;
            SourceColumnWrapper zipIndexEnd = null;
            SourceColumnWrapper streetIndexEnd = null;

            // new parameters for this function
            // - extended ImportColumnMatching: needed for correct and clean configuration of all
            //             layer relevant info
            // - value and text which is userfriedly displayed
            string cmTargetName = "";
            // ccmatching describes the match layer's compare column, read from source column
            // matchtextindex; without a match column (other geocode types and imports) it keeps an
            // empty name, the fallback key and the Text type.
            string cmTargetKey = "-2147483648";
            LayerColumnType cmTargetType = LayerColumnType.Text;
            int cmSourceIndex = matchtextindex;

            if (geomatchcolumn != null)
            {
                cmTargetName = geomatchcolumn.Name;
                cmTargetKey = geomatchcolumn.Key;
                cmTargetType = geomatchcolumn.Type;
            }

            ImportColumnMatching ccmatching = new ImportColumnMatching(
                cmTargetName
                , cmTargetKey
                , ""
                , cmTargetType
                , ColumnImportAction.NoOperation
                , cmSourceIndex
                ,false
                ,NumberFormatInfo.CurrentInfo);

            // The wrappers are created only for geocodes; for imports they stay null, since only
            // the geocode calls take them.
            if (isgeocode)
            {
                matchTextStart = new SourceColumnWrapper();
                geomatchTextEnd = new SourceColumnWrapper();
                
                colceateTextX = new SourceColumnWrapper();
                colreateTextY = new SourceColumnWrapper();
                
                colceateTextXEnd = new SourceColumnWrapper();
                colreateTextYEnd = new SourceColumnWrapper();

                cityIndex = new SourceColumnWrapper();
			    zipIndex = new SourceColumnWrapper();
			    streetIndex = new SourceColumnWrapper();
			    cityIndexEnd = new SourceColumnWrapper();
			    zipIndexEnd = new SourceColumnWrapper();
			    streetIndexEnd = new SourceColumnWrapper();
            
                // Each wrapper gets the index read from the XML, or -1 where the XML set none.
                matchTextStart.SourceColumnIndex = matchtextindex;
                geomatchTextEnd.SourceColumnIndex = matchtextendindex;

                colceateTextX.SourceColumnIndex = startxindex;
                colreateTextY.SourceColumnIndex = startyindex;

                colceateTextXEnd.SourceColumnIndex = endxindex;
                colreateTextYEnd.SourceColumnIndex = endyindex;

                cityIndex.SourceColumnIndex = cityindex;
                zipIndex.SourceColumnIndex = zipindex;
                streetIndex.SourceColumnIndex = streetindex;
                cityIndexEnd.SourceColumnIndex = cityendindex;
                zipIndexEnd.SourceColumnIndex = zipendindex;
                streetIndexEnd.SourceColumnIndex = streetendindex;
                
                
                // Each column config whose source index equals a wrapper's index is attached to
                // that wrapper, and later configs overwrite earlier ones; a config with source
                // index -1 would attach to every wrapper still at -1. The city, zip and street
                // wrappers get an index but no config here.
                for (int i = 0; i < colConfigs.Count; i++)
                {
                    ImportColumnMatching currentCm = (ImportColumnMatching)colConfigs[i];

                    if (currentCm.SourceColumnIndex == matchtextindex)
                    {
                        matchTextStart.ColumnConfig = currentCm;
                    }
                    if (currentCm.SourceColumnIndex == matchtextendindex)
                    {
                        geomatchTextEnd.ColumnConfig = currentCm;
                    }
                    if (currentCm.SourceColumnIndex == startxindex)
                    {
                        colceateTextX.ColumnConfig = currentCm;
                    }
                    if (currentCm.SourceColumnIndex == startyindex)
                    {
                        colreateTextY.ColumnConfig = currentCm;
                    }
                    if (currentCm.SourceColumnIndex == endxindex)
                    {
                        colceateTextXEnd.ColumnConfig = currentCm;
                    }
                    if (currentCm.SourceColumnIndex == endyindex)
                    {
                        colreateTextYEnd.ColumnConfig = currentCm;
                    }
                }

                if (geocodelayertype == LayerType.Point)
                {
                    // The display names depend on the target layer type; for any other type the
                    // wrappers keep no name.
                    matchTextStart.SourceColumnName = "Point";
                    geomatchTextEnd.SourceColumnName = "";
                    colceateTextX.SourceColumnName = "Point X";
                    colreateTextY.SourceColumnName = "Point Y";
                    colceateTextXEnd.SourceColumnName = "";
                    colreateTextYEnd.SourceColumnName = "";
                }
                else if (geocodelayertype == LayerType.Area)
                {
                    matchTextStart.SourceColumnName = "Start";
                    geomatchTextEnd.SourceColumnName = "End";
                    colceateTextX.SourceColumnName = "Start X";
                    colreateTextY.SourceColumnName = "Start Y";
                    colceateTextXEnd.SourceColumnName = "End X";
                    colreateTextYEnd.SourceColumnName = "End Y";
                }
            }

            // A geocoder is looked up only when the application reports one; otherwise
            // geocodelocator stays null.
            if (isgeocode && _Project.Application.IsGeocoderPresent)
            {
                IGeocoderApi api = _Project.Application.GeocoderApi;
                IAddressLocator[] locators = api.GetAvailableGeocoders();

                for (int j = 0; j < locators.Length; j++)
                {
                    // Both comparisons upper-case both sides with the invariant culture, so a
                    // recorded "ab" matches a locator code "AB"; break keeps the first locator
                    // that matches.
                    if (xmlschemaversion == "1.0" || xmlschemaversion == "1.1")
                    {
                        if (locators[j].Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture) != geocodername.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                        {
                            continue;
                        }

                        geocodelocator = locators[j];
                        break;
                    }
                    else
                    {
                        if (locators[j].CountryCode.ToUpper(System.Globalization.CultureInfo.InvariantCulture) != geocodername.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                        {
                            continue;
                        }

                        geocodelocator = locators[j];
                        break;
                    }
                }
            }

            if (layer != null)
            {
                // The compare column's key is taken from the first layer column with its name;
                // without such a column the key read from the XML stays.
                Column lay = layer.Columns.GetFirstColumnWithName(recordedCompareColumn.TargetColumnName);
                if (lay != null)
                {
                    recordedCompareColumn.TargetColumnKey = lay.Key;
                }
            }

            _UseAdditionalMatchings = importUseAdditionalMatchings;

            // since 3.0: all actions related to saved import are wrapped in a transaction
            if (isgeocode)
            {
                // The transaction is opened before any data changes. The catch blocks roll it back
                // through SavedImportLayer, while this method never commits it, so the flag below
                // records that it is still open when the method returns.
                layer.StartTransaction("TA_ImportWizard_Geocode");
            }
            else
            {
                layer.StartTransaction("TA_ImportWizard_Import");
            }

            _SavedImportTransactionRunning = true;

            // ToArray with the element type gives a typed array; every element added to colConfigs
            // is an ImportColumnMatching.
            ImportColumnMatching[] cfgs = (ImportColumnMatching[])colConfigs.ToArray(typeof(ImportColumnMatching));

            ImportColumnMatching dummymanagedcolconfig = new ImportColumnMatching();

            // For Match geocodes this describes the match layer column, for imports the target
            // column; other geocode types pass an empty default.
            if (isgeocode && geocodeType == GeocodeType.Match)
            {
                dummymanagedcolconfig = new ImportColumnMatching(
                    geomatchcolumn.Name
                    , geomatchcolumn.Key
                    , ""
                    , geomatchcolumn.Type
                    , ColumnImportAction.NoOperation
                    , importindex
                    ,false
                    ,NumberFormatInfo.CurrentInfo);
            }
            else if (!isgeocode)
            {
                dummymanagedcolconfig = new ImportColumnMatching(
                    newcol.Name
                    , newcol.Key
                    , ""
                    , newcol.Type
                    , ColumnImportAction.NoOperation
                    , importindex
                    ,false
                    ,NumberFormatInfo.CurrentInfo);
            }


            if (dataSourceType == SymeLor.GeoMarketing.Gui.Wizard.DataSourceType.ODBC
                || (dataSourceType == SymeLor.GeoMarketing.Gui.Wizard.DataSourceType.File && fileType == SymeLor.GeoMarketing.Gui.Wizard.FileType.OleDb))
            {
                System.Data.IDbConnection conn = null;

                if (connectionstringoledb != "")
                {
                    // Jet and ACE provider strings, compared case-insensitively by prefix, and
                    // OleDb file sources open through OleDb here. Every other connection string uses ODBC.
                    if (connectionstringoledb.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("provider=microsoft.jet")
                        || connectionstringoledb.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("provider=microsoft.ace")
                        || (dataSourceType == SymeLor.GeoMarketing.Gui.Wizard.DataSourceType.File && fileType == SymeLor.GeoMarketing.Gui.Wizard.FileType.OleDb))
                    {
                        conn = new OleDbConnection(connectionstringoledb);
                    }
                    else
                    {
                        conn = new OdbcConnection(connectionstringoledb);
                    }

                    if (isgeocode)
                    {
                        // The city and street thresholds go separately, the locator as a
                        // one-element array that may hold null, and the timestamp keys by
                        // reference.
                        executeDatabaseGeocode(conn, tablename, geocodeType, geocodelayertype
                            , matchTextStart, geomatchTextEnd, colceateTextX, colreateTextY, colceateTextXEnd, colreateTextYEnd
                            , cityIndex, zipIndex, streetIndex, cityIndexEnd, zipIndexEnd, streetIndexEnd
                            , _GeocoderMinLevels[0], _GeocoderMinLevels[1], new[] { geocodelocator }, _SaveQualityInLayer
                            , dummymanagedcolconfig, cfgs, layer, _importMatching, compareText, geomatchlayer
                            , ccmatching, skipImportFormat, skipImportUnmatched
                            , cutdigits, null, dataSourceType
                            , _RefreshUpdateOnGeocode, _RefreshUpdateExisting, _RefreshRemoveUnUpdated, _RefreshRepositionUpdated, recordedCompareColumn
                            , _CreateTimestampColumns, ref _CreateTimestampColumnKey, ref _UpdateTimestampColumnKey, _CreateTimestampColumnName, _UpdateTimestampColumnName
                            , _SaveGcAddressInLayer, importUseAdditionalMatchings);
                    }
                    else
                    {
                        // Only the import call receives the counting settings.
                        executeDatabaseImport(conn, tablename, dummymanagedcolconfig, cfgs, layer, _importMatching, compareText,
                            skipImportFormat, skipImportUnmatched, cutdigits, count, countercolname, null, dataSourceType, importUseAdditionalMatchings);
                    }
                }
                else
                {
                    if (layer != null)
                    {
                        layer.Project.CloseResource(layer);
                    }
                    if (geomatchlayer != null)
                    {
                        geomatchlayer.Project.CloseResource(geomatchlayer);
                    }

                    return ERROR_INVALIDCONFIGURATION;
                }
            }


            if (dataSourceType == SymeLor.GeoMarketing.Gui.Wizard.DataSourceType.File 
                && fileType == SymeLor.GeoMarketing.Gui.Wizard.FileType.Text)
            {
                if (isgeocode)
                {
                    // Encoding.GetEncoding resolves the recorded encoding name; a name it does not
                    // know throws, and the run ends in the general catch.
                    executeTextGeocode(_importSeparator, firstLineHeader, fixedwidth, _importTextMarker, filename, Encoding.GetEncoding(encoding)
                        , geocodeType, geocodelayertype
                        , matchTextStart, geomatchTextEnd, colceateTextX, colreateTextY, colceateTextXEnd, colreateTextYEnd
                        , cityIndex, zipIndex, streetIndex, cityIndexEnd, zipIndexEnd, streetIndexEnd
                        , _GeocoderMinLevels[0], _GeocoderMinLevels[1], _SaveQualityInLayer,new[] { geocodelocator }
                        , dummymanagedcolconfig, cfgs, layer, _importMatching, compareText, geomatchlayer
                        , ccmatching, skipImportFormat, skipImportUnmatched, _ColWidthIndizes
                        , cutdigits, null
                        , _RefreshUpdateOnGeocode, _RefreshUpdateExisting, _RefreshRemoveUnUpdated, _RefreshRepositionUpdated, recordedCompareColumn
                        , _CreateTimestampColumns, ref _CreateTimestampColumnKey, ref _UpdateTimestampColumnKey, _CreateTimestampColumnName, _UpdateTimestampColumnName
                        , _SaveGcAddressInLayer, importUseAdditionalMatchings);
                }
                else
                {
                    executeTextImport(_importSeparator, _importTextMarker, firstLineHeader, fixedwidth, dummymanagedcolconfig, _ColWidthIndizes, filename
                        , Encoding.GetEncoding(encoding), cfgs, layer, _importMatching, compareText, skipImportFormat, skipImportUnmatched
                        , cutdigits, count, countercolname, null, importUseAdditionalMatchings);
                }
            }


            if (dataSourceType == SymeLor.GeoMarketing.Gui.Wizard.DataSourceType.Clipboard)
            {
                // The clipboard is read again, so the text present at this moment is what gets
                // processed; if it has disappeared since the probe, both resources are closed and
                // ERROR_NODATAPRESENT is returned.
                IDataObject data = Clipboard.GetDataObject();
                string[] lines = new string[1];
                string stringfromdata;

                if (data.GetDataPresent(DataFormats.Text))
                {
                    // GetData with autoconvert set asks for the System.String format; splitting on
                    // '\n' alone leaves a trailing '\r' on each line of Windows text for the
                    // callee.
                    stringfromdata = (string)(data.GetData("System.String", true));
                    lines = stringfromdata.Split('\n');
                }
                else
                {
                    if (layer != null)
                    {
                        layer.Project.CloseResource(layer);
                    }

                    if (geomatchlayer != null)
                    {
                        geomatchlayer.Project.CloseResource(geomatchlayer);
                    }

                    return ERROR_NODATAPRESENT;
                }
                
                if (isgeocode)
                {
                    
                    executeClipboardGeocode(lines, firstLineHeader, fixedwidth, _importSeparator, _importTextMarker
                        , geocodeType, geocodelayertype
                        , matchTextStart, geomatchTextEnd, colceateTextX, colreateTextY, colceateTextXEnd, colreateTextYEnd
                        , cityIndex, zipIndex, streetIndex, cityIndexEnd, zipIndexEnd, streetIndexEnd
                        , _GeocoderMinLevels[0], _GeocoderMinLevels[1], _SaveQualityInLayer, new[] { geocodelocator }
                        , dummymanagedcolconfig, cfgs, layer, _importMatching, compareText, geomatchlayer
                        , ccmatching, skipImportFormat, skipImportUnmatched, _ColWidthIndizes
                        , cutdigits, null
                        , _RefreshUpdateOnGeocode, _RefreshUpdateExisting, _RefreshRemoveUnUpdated, _RefreshRepositionUpdated, recordedCompareColumn
                        , _CreateTimestampColumns, ref _CreateTimestampColumnKey, ref _UpdateTimestampColumnKey, _CreateTimestampColumnName, _UpdateTimestampColumnName
                        , _SaveGcAddressInLayer, importUseAdditionalMatchings);
                }
                else
                {
                    executeClipboardImport(lines, firstLineHeader, fixedwidth, _importSeparator, _importTextMarker, dummymanagedcolconfig, _ColWidthIndizes
                        , cfgs, layer, _importMatching, compareText, skipImportFormat, skipImportUnmatched
                        , cutdigits, count, countercolname, null, importUseAdditionalMatchings);
                }
            }



            // This is the normal end, where the match layer is released. If the source type
            // matched none of the branches above, no execute call ran and the method still returns
            // success.
            if (geomatchlayer != null)
            {
                geomatchlayer.Project.CloseResource(geomatchlayer);
            }

            // use rootnode data to decide for insert message ... check "if(bool)"
            if (isgeocode)
            {
                // _InsertSavedImportLayer records whether this run was a geocode; the layer is not
                // saved here, and its transaction stays open.
                _InsertSavedImportLayer = true;

                // dont change select node
                // since 20.10.06: dont save at the end of saved import, cause we use transaction and rollback if an error occurs
            }
            else
            {
                _InsertSavedImportLayer = false;

                // dont change select node
                // since 20.10.06: dont save at the end of saved import, cause we use transaction and rollback if an error occurs
            }
            #endregion
            #region exception catch routine
            }
            catch (OleDbException)
            {
                // Each catch rolls back the layer's transaction when SavedImportLayer is set and
                // maps the exception to one code; OleDb and ODBC failures during execution give
                // the same ERROR_ACCESSDB as the probe.
                if (SavedImportLayer != null)
                {
                    SavedImportLayer.RollbackTransaction();
                }
                return ERROR_ACCESSDB;
            }
            catch (OdbcException)
            {
                if (SavedImportLayer != null)
                {
                    SavedImportLayer.RollbackTransaction();
                }
                return ERROR_ACCESSDB;
            }
            catch (IOException)
            {
                // IOException also covers its subclasses, such as a file that disappears after the
                // existence check.
                if (SavedImportLayer != null)
                {
                    SavedImportLayer.RollbackTransaction();
                }
                return ERROR_ACCESSFILE;
            }
            catch (RegioApplicationException)
            {
                // this exception occurs just before layer data is changed ... so just remove unsaved changes
                if (SavedImportLayer != null)
                {
                    // The layer's pending changes are discarded through the rollback before
                    // ERROR_INTERNAL is returned.
                    SavedImportLayer.RollbackTransaction();
                }
                return ERROR_INTERNAL;
            }
            catch(SymeLor.GeoMarketing.Shared.ConcurrencyException)
            {
                if (SavedImportLayer != null)
                {
                    // A ConcurrencyException is reported as its own code after the rollback.
                    SavedImportLayer.RollbackTransaction();
                }
                return ERROR_CONCURRENCY;
            }
            catch(XmlException)
            {
                if (SavedImportLayer != null)
                {
                    // Malformed recorded XML surfaces here from xtr.Read, after the finally above
                    // has closed the reader.
                    SavedImportLayer.RollbackTransaction();
                }
                return ERROR_XML;
            }
            catch(CancelledByUserException)
            {
                // normal behaviour if user interrupted ... do nothing
                if (SavedImportLayer != null)
                {
                    // A cancel by the user or by a plugin still rolls back everything changed so
                    // far and returns its own code.
                    SavedImportLayer.RollbackTransaction();
                }
                return ERROR_USERINTERRUPT;
            }
            catch (CancelledByPluginException)
            {
                // normal behaviour if user interrupted ... do nothing
                if (SavedImportLayer != null)
                {
                    SavedImportLayer.RollbackTransaction();
                }
                return ERROR_PLUGININTERRUPT;
            }
            catch
            {
                // no special message
                if (SavedImportLayer != null)
                {
                    // Every other exception, including failed parses of attribute values, ends
                    // here with ERROR_CANCEL; C# requires this general catch to come after the
                    // specific ones.
                    SavedImportLayer.RollbackTransaction();
                }
                return ERROR_CANCEL;
            }
            #endregion

            // Success is the empty string, which callers can tell apart from every error code.
            return ""; //NOERROR
        }

        #endregion
    }
}
