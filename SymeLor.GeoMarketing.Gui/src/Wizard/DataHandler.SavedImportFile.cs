/*
 * Replays a recorded import or geocoding run from an XML settings file. The method first streams
 * the XML and gathers every setting into local variables. It then probes that the data source can
 * be reached and asks the user to pick or create a target layer. Next it resolves recorded column
 * names to keys on that layer, starts a transaction and passes everything to one of six execute
 * methods, chosen by source type and by import versus geocode mode. State shared with the rest of
 * the partial class, such as _SavedImportLayer, _DeleteSavedImportLayer and
 * _InsertSavedImportLayer, lets a temporary layer from an earlier run be removed before a new one
 * is chosen. The result is an empty string on success or one of the ERROR_ codes, and each
 * exception handler rolls back SavedImportLayer when it is set.
 */
using System;
using System.Text;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;

using Geocoding = SymeLor.GeoMarketing.Api.Geocoding;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	#region Import/Export Export module

	/// <summary>
	/// Handles EasyCompare and regular import functions
	/// </summary>
	public partial class DataHandler
	{
	    #region Imports

		/// <summary>
		/// Reads the recorded settings at path and runs them; returns "" on success, otherwise an
		/// ERROR_ code. Every required attribute goes through bool.Parse, Int32.Parse or
		/// Enum.Parse, so a missing or malformed one throws and ends in the catch-all, which
		/// returns ERROR_CANCEL.
		/// </summary>
		internal string ExecuteSavedImport(string path)
		{
			// Declared outside the parsing block so the inner finally can close the file once the
			// loop ends, before any dialog or data access.
			System.Xml.XmlTextReader rd = null;
			bool geocode = false;
            GeocodeType geocodeType = GeocodeType.Match;
			string matchingLayerName = "";
			// Casting -1 marks the layer type as unset; only the Object and Point branches below
			// read source column indexes, so any other value leaves them all at -1.
			LayerType matchingLayerType = (LayerType)(-1);
			// A value of -1 means no source column; it is also what the wrappers receive for
			// columns that the layer type does not use.
			int incomingIDCol = -1;
			int incomingIDColEnd = -1;
			string column = "";
			int sourceX = -1;
			int sourceY = -1;
			int sourceXEnd = -1;
			int sourceYEnd = -1;
			int colIndex = -1;
			string targetCol = "";
			bool firstLineIsHeader = false;
			bool isFixedWidth = false;
			// Holds the fixed-width column offsets, each used as both key and value.
			// SortedList.Add throws on a duplicate key, so an offset list such as "10;10" fails
			// the whole run.
			SortedList indices = new SortedList();
			string encoding = "";
			char textMarker = ' ';
			char delimiter = ' ';
			string targetLayerName = "";
			LayerImportMatching matchingType = default(LayerImportMatching);
			bool skipFormat = false;
			bool skipUnmatched = false;
			bool compareAsText = false;
			DataSourceType sourceType = DataSourceType.Undefined;
			FileType fileType = FileType.Undefined;
			string connectString = "";
			string query = "";
			string sourceName = "";
			ArrayList columns = new ArrayList();
			// Placeholder that each column or extendedcomparecolumn start tag replaces. The
			// decimalsep and groupsep elements change the format of whichever column was started
			// last.
			ImportColumnMatching col = new ImportColumnMatching("", Int32.MinValue.ToString(), "", default(LayerColumnType), default(ColumnImportAction), -1, true, new System.Globalization.NumberFormatInfo());
			int cutDigits = 0;
			bool countData = false;
			string countColName = "";
			// Default minimum qualities of 90, kept only when the file does not record geocoding
			// by address.
			int mincityquality = 90;
			int minstreetquality = 90;
			IAddressLocator geocoder = null;
			string geocodeCode = "";
			bool saveQualityInLayer = true;
			bool saveGcAddressInLayer = true;
			bool update = true;
			bool refresh = false;
			bool removeUnupdated = false;
			bool repositionUpdated = true;
			int startCity = -1;
			int startZip = -1;
			int startStreet = -1;
			int endCity = -1;
			int endZip = -1;
			int endStreet = -1;
			ImportColumnMatching geoCol = default(ImportColumnMatching);
			bool createTS = false;
			string createTSKey = Int32.MinValue.ToString();
			string createTSName = "";
			string updateTSKey = Int32.MinValue.ToString();
			string updateTSName = "";
			// Used when the file has no root element. If the root element lacks a version
			// attribute, GetAttribute returns null and no version comparison below matches, so the
			// newest branches apply.
			string version = "1.3";
			bool useadditionalmatchingsdata = false;
			try
			{
				rd = new XmlTextReader(path);
				// With no resolver, the reader does not fetch external DTDs or entities named in
				// the file.
				rd.XmlResolver = null;
				try
				{
				// Read visits start tags, end tags and text alike. Each case uses IsStartElement
				// to act only on opening tags, except column and extendedcomparecolumn, which also
				// act on their end tags.
				while (rd.Read())
				{
					// Element names are matched without regard to case.
					switch (rd.Name.ToUpper(CultureInfo.InvariantCulture))
					{
						case "IMPORTRECORDERFILE":
							if (rd.IsStartElement())
								version = rd.GetAttribute("version");
							break;
						case "ACTION":
							if (rd.IsStartElement())
							{
								// Any type value other than "geocode", including a missing one,
								// selects a plain import.
								geocode = (rd.GetAttribute("type") == "geocode");
								// The countdata attribute is required in both modes; bool.Parse
								// throws on null.
								countData = bool.Parse(rd.GetAttribute("countdata"));
								countColName = rd.GetAttribute("countercolumnname");

								// Recorded for the rest of the class before the mode-specific
								// attributes are read, so it is already set even if a later
								// attribute fails to parse.
								_RecordedGeocode = geocode;
								if (geocode)
								{
									// In geocode mode the target layer type decides below which
									// source column indexes are read.
									matchingLayerType = (LayerType)Enum.Parse(typeof(LayerType), rd.GetAttribute("targetlayertype"), true);
                                    if (version == "1.2" || version == "1.3")
                                    {
                                        // Versions 1.2 and 1.3 store geocodeType by name;
                                        // Enum.Parse here is case-sensitive, and the empty catch
                                        // keeps the Match default when the attribute is absent or
                                        // unknown.
                                        try { 
                                            geocodeType = (GeocodeType) Enum.Parse(typeof(GeocodeType), rd.GetAttribute("geocodeType"));
                                            _RecordedGeocodeType = geocodeType;
				                        }
				                        catch
				                        {
				                        }
                                    }
                                    // evtl legacy geocodeType Ersatz
                                    if (version == "1.1")
                                    {
                                        try
                                        {
                                            geocodeType = (GeocodeType)Enum.Parse(typeof(GeocodeType), rd.GetAttribute("geocodeType"));
                                            _RecordedGeocodeType = geocodeType;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    // evtl (wirkl.) legacy geocodeType Ersatz
                                    if (version == "1.0")
                                    {
                                        try
                                        {
                                            // Version 1.0 files store only a usematchlayer flag:
                                            // true maps to Match and false to Coordinates. Such a
                                            // file therefore never reaches the address-geocoding
                                            // branch, and a missing flag keeps Match.
                                            bool useMatchLayer = bool.Parse(rd.GetAttribute("usematchlayer"));

                                            if (useMatchLayer)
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
                                        catch
                                        {
                                        }  
                                    }

                                    // Three settings layouts: Match compares against an existing
                                    // layer's column, Coordinates reads X/Y columns, and every
                                    // other type reads city, zip and street columns.
                                    if (geocodeType == GeocodeType.Match)
									{
										matchingLayerName = rd.GetAttribute("matchlayer");
										column = rd.GetAttribute("comparecolname");
										matchingType = (LayerImportMatching)Enum.Parse(typeof(LayerImportMatching), rd.GetAttribute("matchtype"), true);
										skipFormat = bool.Parse(rd.GetAttribute("skipformat"));
										skipUnmatched = bool.Parse(rd.GetAttribute("skipunmatched"));
										
										// Object layers record a start and end ID column; Point
										// layers record a single one.
										if (matchingLayerType == LayerType.Object)
										{
											incomingIDCol = Int32.Parse(rd.GetAttribute("sourcecolindexstart"));
											incomingIDColEnd = Int32.Parse(rd.GetAttribute("sourcecolindexend"));
										}
										else if (matchingLayerType == LayerType.Point)
										{
											incomingIDCol = Int32.Parse(rd.GetAttribute("sourcecolindex"));
										}
										compareAsText = bool.Parse(rd.GetAttribute("compareastext"));
                                        if (version == "1.3")
                                        {
                                            // Only 1.3 files carry this flag, and an absent
                                            // attribute counts as false; older files leave it
                                            // false.
                                            string rx = rd.GetAttribute("useadditionalmatchingsdata");
                                            if (rx != null)
                                            {
                                                useadditionalmatchingsdata = bool.Parse(rx);
                                            }
                                            else
                                            {
                                                useadditionalmatchingsdata = false;
                                            }
                                        }
									}
                                    else if (geocodeType == GeocodeType.Coordinates)
									{
										if (matchingLayerType == LayerType.Object)
										{
											// Object layers need four coordinate columns: X and Y
											// for both the start and the end.
											sourceX = Int32.Parse(rd.GetAttribute("sourcecolindexstartx"));
											sourceY = Int32.Parse(rd.GetAttribute("sourcecolindexstarty"));
											sourceXEnd = Int32.Parse(rd.GetAttribute("sourcecolindexendx"));
											sourceYEnd = Int32.Parse(rd.GetAttribute("sourcecolindexendy"));
										}
										else if (matchingLayerType == LayerType.Point)
										{
											// Point layers use one X and one Y column; a missing
											// attribute makes Int32.Parse throw.
											string six = rd.GetAttribute("sourcecolindexx");
											string siy = rd.GetAttribute("sourcecolindexy");
											sourceX = Int32.Parse(six);
											sourceY = Int32.Parse(siy);
										}

										skipFormat = bool.Parse(rd.GetAttribute("skipformat"));
									}
                                    else
									{
										// <geocoding typ="geocoding">
										if (matchingLayerType == LayerType.Object)
										{
											// The end city, zip and street columns apply to Object
											// layers only; Point layers keep them at -1.
											startCity = Int32.Parse(rd.GetAttribute("sourcecolindexstartcity"));
											startZip = Int32.Parse(rd.GetAttribute("sourcecolindexstartzip"));
											startStreet = Int32.Parse(rd.GetAttribute("sourcecolindexstartstreet"));
											endCity = Int32.Parse(rd.GetAttribute("sourcecolindexendcity"));
											endZip = Int32.Parse(rd.GetAttribute("sourcecolindexendzip"));
											endStreet = Int32.Parse(rd.GetAttribute("sourcecolindexendstreet"));
										}
										else if (matchingLayerType == LayerType.Point)
										{
											startCity = Int32.Parse(rd.GetAttribute("sourcecolindexstartcity"));
											startZip = Int32.Parse(rd.GetAttribute("sourcecolindexstartzip"));
											startStreet = Int32.Parse(rd.GetAttribute("sourcecolindexstartstreet"));
										}

										// Both save flags and both minimum qualities are required
										// when geocoding by address.
										saveQualityInLayer = Boolean.Parse(rd.GetAttribute("saveQualityInLayer"));
										saveGcAddressInLayer = Boolean.Parse(rd.GetAttribute("saveGcAddressInLayer"));
										mincityquality = Int32.Parse(rd.GetAttribute("mincityquality"));
										minstreetquality = Int32.Parse(rd.GetAttribute("minstreetquality"));
                                        if (version == "1.3")
                                        {
                                            string rx = rd.GetAttribute("useadditionalmatchingsdata");
                                            if (rx != null)
                                            {
                                                useadditionalmatchingsdata = bool.Parse(rx);
                                            }
                                            else
                                            {
                                                useadditionalmatchingsdata = false;
                                            }
                                        }

                                        // Versions 1.0 and 1.1 name the geocoder by its name;
                                        // later versions record a code. The geocoder lookup
                                        // further down compares the value against Name or
                                        // CountryCode to match.
                                        if (version == "1.0" || version == "1.1")
                                        {
                                            geocodeCode = rd.GetAttribute("geocodername");
                                        }
                                        else
                                        {
                                            geocodeCode = rd.GetAttribute("geocodercode");
                                        }
									}
								}
								else
								{
									// A plain import matches the source column at colIndex against
									// the target layer column named targetcolname.
									colIndex = Int32.Parse(rd.GetAttribute("sourcecolindex"));
									targetCol = rd.GetAttribute("targetcolname");
									compareAsText = bool.Parse(rd.GetAttribute("compareastext"));
									matchingType = (LayerImportMatching)Enum.Parse(typeof(LayerImportMatching), rd.GetAttribute("matchtype"), true);
									skipFormat = bool.Parse(rd.GetAttribute("skipformat"));
									skipUnmatched = bool.Parse(rd.GetAttribute("skipunmatched"));
                                    if (version == "1.3")
                                    {
                                        string rx = rd.GetAttribute("useadditionalmatchingsdata");
                                        if (rx != null)
                                        {
                                            useadditionalmatchingsdata = bool.Parse(rx);
                                        }
                                        else
                                        {
                                            useadditionalmatchingsdata = false;
                                        }
                                    }
                                }

								// Required in both modes and read last, after the attributes of
								// either branch.
								cutDigits = Int32.Parse(rd.GetAttribute("cutdigits"));
							}
							break;
						case "SOURCE":
							if (rd.IsStartElement())
							{
                                // The source element decides where rows come from. The file type
                                // is read only for file sources and stays Undefined otherwise.
                                sourceType = (DataSourceType)Enum.Parse(typeof(DataSourceType), rd.GetAttribute("sourcetype"), true);

                                if (sourceType == DataSourceType.File)
                                {
                                    fileType = (FileType)Enum.Parse(typeof(FileType), rd.GetAttribute("filetype"), true);
                                }

                                // Because && binds tighter than ||, this reads as (File and OleDb)
                                // or ODBC.
                                if (sourceType == DataSourceType.File && fileType == FileType.OleDb || sourceType == DataSourceType.ODBC)
                                {
                                    // The table attribute must be read first, because ReadString
                                    // moves the reader off the element and its attributes are no
                                    // longer available.
                                    query = rd.GetAttribute("tablename");
                                    // The connection string is stored as the element's text
                                    // content, not as an attribute.
                                    connectString = rd.ReadString();
                                    
                                }
								// Set when the OleDb connection string mentions Excel and reset
								// otherwise, so a value from an earlier run does not carry over.
								if (sourceType == DataSourceType.File && fileType == FileType.OleDb && connectString.ToUpper(CultureInfo.InvariantCulture).Contains("EXCEL"))
									_ForceSquareBrackets = true;
								else
									_ForceSquareBrackets = false;

								if (sourceType == DataSourceType.File && fileType == FileType.Text)
								{
									sourceName = rd.GetAttribute("sourcename");
								}
								
								if (sourceType == DataSourceType.File && fileType == FileType.Text)
								{
									encoding = rd.GetAttribute("encoding");
								}

								// Clipboard and text-file sources share the header, text marker
								// and layout settings.
								if (sourceType == DataSourceType.Clipboard || (sourceType == DataSourceType.File && fileType == FileType.Text))
								{
									firstLineIsHeader = bool.Parse(rd.GetAttribute("firstlineisheader"));
									// Only a double quote, a space or a single quote is
									// recognised; any other or missing marker leaves the space
									// default.
									string marker = rd.GetAttribute("textmarker");
									if (marker == "\"") 
										textMarker = '"';
									else if (marker == " ") 
										textMarker = ' ';
									else if (marker == "'") 
										textMarker = '\'';
									
									
									isFixedWidth = bool.Parse(rd.GetAttribute("fixedwidth"));
									if (isFixedWidth)
									{
										// Offsets are stored as one string; for example "0;12;30"
										// yields keys 0, 12 and 30. An empty segment fails
										// Int32.Parse, and a missing attribute makes Split throw.
										string ind = rd.GetAttribute("indices");

										string[] ris = ind.Split(';');
										indices.Clear();
										for (int i = 0; i < ris.Length; i++)
										{
											indices.Add(Int32.Parse(ris[i]), Int32.Parse(ris[i]));
										}
									}
									else
									{
										// An empty separator means a space. Only the first
										// character counts, so "; " gives ';'.
										string del = rd.GetAttribute("separator");
										if (del == "") 
											delimiter = ' ';
										else 
											delimiter = del[0];
									}
								}
							}
							break;
						case "COLUMN":
							if (rd.IsStartElement())
							{
								// The target key starts as the Int32.MinValue placeholder and is
								// filled in once the target layer is known. The column is added to
								// the list only when its end tag is read, so decimalsep and
								// groupsep children can still change its format.
								col = new ImportColumnMatching( 
									rd.GetAttribute("targetname"),
									Int32.MinValue.ToString(),
									rd.GetAttribute("targetname"),
									(LayerColumnType) Enum.Parse(typeof(LayerColumnType),rd.GetAttribute("coltype"),true),
									(ColumnImportAction) Enum.Parse(typeof(ColumnImportAction),rd.GetAttribute("action"),true),
									Int32.Parse(rd.GetAttribute("sourceindex")),
									bool.Parse(rd.GetAttribute("initialize")),
									new NumberFormatInfo());
							}
							else
								columns.Add(col);
							break;
						// Parsed like a column, but on its end tag it becomes geoCol instead of
						// joining the column list.
						case "EXTENDEDCOMPARECOLUMN":
							if (rd.IsStartElement())
							{
								col = new ImportColumnMatching(
									rd.GetAttribute("targetname"),
									Int32.MinValue.ToString(),
									rd.GetAttribute("targetname"),
									(LayerColumnType)Enum.Parse(typeof(LayerColumnType), rd.GetAttribute("coltype"), true),
									(ColumnImportAction)Enum.Parse(typeof(ColumnImportAction), rd.GetAttribute("action"), true),
									Int32.Parse(rd.GetAttribute("sourceindex")),
									bool.Parse(rd.GetAttribute("initialize")),
									new NumberFormatInfo());
							}
							else
							{
								geoCol = col;
							}
							break;
						case "DECIMALSEP":
							if (rd.IsStartElement())
								((NumberFormatInfo)col.Format).NumberDecimalSeparator = rd.ReadString();
							break;
						case "GROUPSEP":
							if (rd.IsStartElement())
								((NumberFormatInfo)col.Format).NumberGroupSeparator = rd.ReadString();
							break;
						case "TARGET":
							if (rd.IsStartElement())
								targetLayerName = rd.GetAttribute("name");
							break;
						case "REFRESH":
							if (rd.IsStartElement())
							{
								// All refresh flags and timestamp settings are read together. The
								// timestamp keys are later passed by ref, so the called methods
								// can overwrite them.
								removeUnupdated = bool.Parse(rd.GetAttribute("removeunupdatedobjects"));
								repositionUpdated = bool.Parse(rd.GetAttribute("repositionupdatedobjects"));
								refresh = bool.Parse(rd.GetAttribute("updateongeocode"));
								update = bool.Parse(rd.GetAttribute("updateexistingdata"));
								createTS = bool.Parse(rd.GetAttribute("createtimestampcolumns"));
								createTSKey = rd.GetAttribute("createtimestampcolumnkey");
								updateTSKey = rd.GetAttribute("updatetimestampcolumnkey");
								createTSName = rd.GetAttribute("createtimestampcolumnname");
								updateTSName = rd.GetAttribute("updatetimestampcolumnname");


							}
							break;
					}
				}
				}
				finally
				{
					// Closes the settings file before any dialog or database work, whether or not
					// the parsing loop threw.
					rd.Close();
				}
				Layer matchResource = null;

				// Removes a temporary layer that an earlier geocode run created, so repeated runs
				// do not pile up new layers; it is closed first only when flagged.
				if (_DeleteSavedImportLayer && _SavedImportLayer != null)
				{
					if (_CloseSavedImportLayer)
						_Project.CloseResource(_SavedImportLayer);
					_Project.DeleteResource(_SavedImportLayer);
					_SavedImportLayer = null;
					_DeleteSavedImportLayer = false;
				}

				frmChooseLayer chooseform = new frmChooseLayer();
				chooseform.Project = _Project;
				// A missing text file ends the run before the layer dialog is shown.
				if (sourceType == DataSourceType.File && fileType == FileType.Text && !System.IO.File.Exists(sourceName))
				{
					return ERROR_FILENOTFOUND;
				}
				else if (sourceType == DataSourceType.ODBC ||
					(sourceType == DataSourceType.File && fileType == FileType.OleDb))
				{
					// This connection is only a probe: it is opened and closed at once to show
					// that the source can be reached before the user is asked anything.
					IDbConnection sourceConnection = null;
					if (connectString != "")
					{
						// An "OLEDB" substring anywhere in the string selects OleDb. Every other
						// string first passes through CheckForPassword, and the result replaces
						// connectString for the later run as well.
						if (connectString.ToUpper(CultureInfo.InvariantCulture).Contains("OLEDB"))
						{
							sourceConnection = new System.Data.OleDb.OleDbConnection(connectString);
						}
						else
						{
							connectString = CheckForPassword(connectString);
							sourceConnection = new System.Data.Odbc.OdbcConnection(connectString);
						}
					}
					
					try
					{
						// The identifier quote for SQL built later is taken from the same
						// connection string. Any failure here is reported as a database access
						// error.
						_SQLIdentifierQuote = GetIdentifierQuote(connectString, GuiComponentAccessor.Instance.MdiParent);
					}
					catch
					{
						return ERROR_ACCESSDB;
					}

					try
					{
						sourceConnection.Open();
					}
					catch
					{
						return ERROR_ACCESSDB;
					}
					finally
					{
						try
						{
							if (sourceConnection.State == ConnectionState.Open)
								sourceConnection.Close();
						}
						finally
						{
							sourceConnection = null;
						}
					}
				}
				else if (sourceType == DataSourceType.Clipboard)
				{
					// Checked early so an empty clipboard fails before the dialog. It is checked
					// again later because the clipboard can change while the dialog is open.
					IDataObject data = Clipboard.GetDataObject();
					if (!data.GetDataPresent(DataFormats.Text))
					{
						return ERROR_NODATAPRESENT;
					}
				}
                                    
                Layer matchingLayer = null;

				if (geocode)
				{
					// Geocoding may create a new layer. Point imports offer point layers, and
					// every other type offers line layers.
					chooseform.ShowNewLayer = true;
					
					if (matchingLayerType == LayerType.Point)
					{
						chooseform.ShowPointLayer = true;
						chooseform.ShowLineLayer = false;
						chooseform.ShowPolygonLayer = false;
						chooseform.ShowObjectLayer = false;
					}
					else
					{
						chooseform.ShowPointLayer = false;
						chooseform.ShowLineLayer = true;
						chooseform.ShowPolygonLayer = false;
						chooseform.ShowObjectLayer = false;
					}
				}
				else
				{
					// A plain import must go into an existing layer, so every layer kind is listed
					// and creating a new one is not offered.
					chooseform.ShowNewLayer = false;
					chooseform.ShowPointLayer = true;
					chooseform.ShowLineLayer = true;
					chooseform.ShowPolygonLayer = true;
					chooseform.ShowObjectLayer = true;
				}
				
				// Preselects the layer named in the file; the user can still choose another.
				chooseform.PreSelectedLayerName = targetLayerName;

				chooseform.Init();
				// Cancelling the dialog returns before any data or transaction is touched.
				if (chooseform.ShowDialog() == DialogResult.OK)
				{
					matchingLayer = chooseform.Layer;
				}
				else
				{
					return ERROR_USERINTERRUPT;
				}
				
				if (geocode)
				{
					_InsertSavedImportLayer = true;
					// EasyCompare: LayerColumn suchen, falls existent, ansonsten neu anlegen
					if (geocodeType == GeocodeType.Match)
					{
						// The loop does not stop at the first hit, so if several layers share the
						// name, the last one wins.
						for (int i = 0; i < _Project.Layers.Count; i++)
						{
							Layer li = _Project.Layers[i];
							if (li.Name == matchingLayerName)
								matchResource = li;
						}

						if (matchResource == null)
						{
							return ERROR_LAYERNOTFOUND;
						}
					}

					if (matchingLayer == null)
					{
						// A null selection means the user chose a new layer. Its name is made
						// unique from the recorded target name, and it is marked for deletion at
						// the start of the next run.
						matchingLayer = _Project.NewLayer(_Project.GetUniqueResourceName(targetLayerName, ProjectResourceType.Layer), matchingLayerType, null);

						// The new layer takes the compare layer's projection so that matched
						// geometry lines up.
						if (matchResource != null)
							matchingLayer.DefaultProjection = matchResource.DefaultProjection;
						
						_DeleteSavedImportLayer = true;
					}	           
				}
                Column matchingColumn = null;
				Column compareColumn = null;

				// Setting the property makes this the layer the exception handlers roll back.
				if (matchingLayer != null)
					SavedImportLayer = matchingLayer;

				if (geocode)
					_GeocodeLayer = matchingLayer;
				else
					_Importlayer = matchingLayer;

				// The compare layer stays loaded until one of the later close calls, on the
				// success path or on an early error return.
				if (matchResource != null) matchResource.Project.LoadResource(matchResource);

				if (matchingLayer != null)
				{
					// One pass over the target columns finds the plain-import target column and
					// fills the real key into each recorded column whose target name matches.
					for (int i = 0; i < matchingLayer.Columns.Count; i++)
					{
						if (matchingLayer.Columns[i].Name == targetCol)
						{
							matchingColumn = matchingLayer.Columns[i];
						}

						for (int j = 0; j < columns.Count; j++)
						{
							if (((ImportColumnMatching)columns[j]).TargetColumnName == matchingLayer.Columns[i].Name)
							{
								// The entry is copied, changed and written back, which keeps the
								// change whether ImportColumnMatching is a struct or a class.
								ImportColumnMatching tmp = (ImportColumnMatching)columns[j];
								tmp.TargetColumnKey = matchingLayer.Columns[i].Key;
								columns[j] = tmp;
							}
						}
					}
				}

				if (matchResource != null)
				{
					for (int i = 0; i < matchResource.Columns.Count; i++)
					{
						if (matchResource.Columns[i].Name == column)
						{
							compareColumn = matchResource.Columns[i];
						}
					}
				}

				// A plain import needs its target column. Match geocoding needs the compare
				// column, and when it is missing the compare layer is closed before returning.
				// Other geocode types skip both checks.
				if (!geocode || geocodeType != GeocodeType.Match || matchResource == null)
				{
					if (!geocode && matchingColumn == null)
						return ERROR_COLUMNNOTFOUND;					
				}
				else if (compareColumn == null)
				{
					matchResource.Project.CloseResource(matchResource);
					return ERROR_COLUMNNOTFOUND;
				}

				SourceColumnWrapper wrapperStart = null;
				SourceColumnWrapper wrapperEnd = null;
				SourceColumnWrapper wrapperStartx = null;
				SourceColumnWrapper wrapperStarty = null;
				SourceColumnWrapper wrapperEndx = null;
				SourceColumnWrapper wrapperEndy = null;
				SourceColumnWrapper wrapperStartCity = null;
				SourceColumnWrapper wrapperStartZip = null;
				SourceColumnWrapper wrapperStartStreet = null;
				SourceColumnWrapper wrapperEndCity = null;
				SourceColumnWrapper wrapperEndZip = null;
				SourceColumnWrapper wrapperEndStreet = null;

				// Defaults used for col2 when there is no compare column, as in Coordinates or
				// address geocoding.
				string tColName = "";
				string tColKey = Int32.MinValue.ToString();
				LayerColumnType type = default(LayerColumnType);

				if (compareColumn != null)
				{
					tColName = compareColumn.Name;
					tColKey = compareColumn.Key;
					type = compareColumn.Type;
				}

				// col2 pairs the compare layer's column with the incoming ID column read from the
				// file.
				ImportColumnMatching col2 = new ImportColumnMatching(tColName,
					tColKey,
					"",
					type,
					default(ColumnImportAction),
					incomingIDCol,
					false,
					NumberFormatInfo.CurrentInfo);

				// Wrappers exist only in geocode mode; the import methods do not take them.
				if (geocode)
				{
					wrapperStart = new SourceColumnWrapper();
					wrapperEnd = new SourceColumnWrapper();
					wrapperStartx = new SourceColumnWrapper();
					wrapperStarty = new SourceColumnWrapper();
					wrapperEndx = new SourceColumnWrapper();
					wrapperEndy = new SourceColumnWrapper();
					wrapperStartCity = new SourceColumnWrapper();
					wrapperStartZip = new SourceColumnWrapper();
					wrapperStartStreet = new SourceColumnWrapper();
					wrapperEndCity = new SourceColumnWrapper();
					wrapperEndZip = new SourceColumnWrapper();
					wrapperEndStreet = new SourceColumnWrapper();

                    wrapperStart.SourceColumnIndex = incomingIDCol;
                    wrapperEnd.SourceColumnIndex = incomingIDColEnd;
                    wrapperStartx.SourceColumnIndex = sourceX;
                    wrapperStarty.SourceColumnIndex = sourceY;
                    wrapperEndx.SourceColumnIndex = sourceXEnd;
                    wrapperEndy.SourceColumnIndex = sourceYEnd;


                    wrapperStartCity.SourceColumnIndex = startCity;
                    wrapperStartZip.SourceColumnIndex = startZip;
                    wrapperStartStreet.SourceColumnIndex = startStreet;
                    wrapperEndCity.SourceColumnIndex = endCity;
                    wrapperEndZip.SourceColumnIndex = endZip;
                    wrapperEndStreet.SourceColumnIndex = endStreet;

				    // Links each wrapper to the recorded column with the same source index. If
				    // several columns share an index, the last one wins, and a wrapper left at -1
				    // matches only a column recorded with -1.
				    for (int i = 0; i < columns.Count; i++)
				    {
					    ImportColumnMatching colx = ((ImportColumnMatching) columns[i]);
					    if (colx.SourceColumnIndex == incomingIDCol)
					    {
						    wrapperStart.ColumnConfig = colx;
					    }
					    if (colx.SourceColumnIndex == incomingIDColEnd)
					    {
						    wrapperEnd.ColumnConfig = colx;
					    }
					    if (colx.SourceColumnIndex == sourceX)
					    {
						    wrapperStartx.ColumnConfig = colx;
					    }
					    if (colx.SourceColumnIndex == sourceY)
					    {
						    wrapperStarty.ColumnConfig = colx;
					    }
					    if (colx.SourceColumnIndex == sourceXEnd)
					    {
						    wrapperEndx.ColumnConfig = colx;
					    }
					    if (colx.SourceColumnIndex == sourceYEnd)
					    {
						    wrapperEndy.ColumnConfig = colx;
					    }
                    }

                    // Display names per layer type; Point layers leave the end wrappers unnamed
                    // because they have no end columns.
                    if (matchingLayerType == LayerType.Point)
                    {      
					    wrapperStart.SourceColumnName = "Point";
					    wrapperEnd.SourceColumnName = "";
					    wrapperStartx.SourceColumnName = "Point X";
					    wrapperStarty.SourceColumnName = "Point Y";
					    wrapperEndx.SourceColumnName = "";
					    wrapperEndy.SourceColumnName = "";
				    }
                    else if (matchingLayerType == LayerType.Object)
				    {
				        wrapperStart.SourceColumnName = "Start";
				        wrapperEnd.SourceColumnName = "End";
				        wrapperStartx.SourceColumnName = "Start X";
				        wrapperStarty.SourceColumnName = "Start Y";
                        wrapperEndx.SourceColumnName = "End X";
                        wrapperEndy.SourceColumnName = "End Y";
                    }

                    // The geocoder stays null when none is installed or none matches the recorded
                    // name or code. It is still passed on as a one-element array.
                    if (_Project.Application.IsGeocoderPresent)
					{
						IGeocoderApi gcApi = _Project.Application.GeocoderApi;
						IAddressLocator[] gc = gcApi.GetAvailableGeocoders();
						for (int i = 0; i < gc.Length; i++)
						{
                            // Older files match on the geocoder name and newer ones on the country
                            // code, both without regard to case; the first match ends the search.
                            if (version == "1.0" || version == "1.1")
                            {
                                if (gc[i].Name.ToUpper(CultureInfo.InvariantCulture) == geocodeCode.ToUpper(CultureInfo.InvariantCulture))
                                {
                                    geocoder = gc[i];
                                    break;
                                }
                            }
                            else
                            {
                                if (gc[i].CountryCode.ToUpper(CultureInfo.InvariantCulture) == geocodeCode.ToUpper(CultureInfo.InvariantCulture))
                                {
                                    geocoder = gc[i];
                                    break;
                                }
                            }
						}       
					}
				}

				// Resolves the key of the extended compare column by its name on the target layer;
				// when no column has that name, the placeholder key stays.
				Column geoColumn = matchingLayer.Columns.GetFirstColumnWithName(geoCol.TargetColumnName);
				if (geoColumn != null)
					geoCol.TargetColumnKey = geoColumn.Key;

                // The transaction name differs by mode; from here on, the handlers below undo
                // partial writes.
                if (geocode)
                    matchingLayer.StartTransaction("TA_ImportWizard_Geocode");
                else
                    matchingLayer.StartTransaction("TA_ImportWizard_Import");

			    _SavedImportTransactionRunning = true;
				
                // Copies the recorded columns into a typed array for the execute methods.
                ImportColumnMatching[] cols = (ImportColumnMatching[]) columns.ToArray(typeof(ImportColumnMatching));
				ImportColumnMatching sid = default(ImportColumnMatching);
				// Match geocoding keys on the compare column. colIndex is read only in
				// plain-import mode, so here it is still -1.
				if (geocode && geocodeType == GeocodeType.Match)
				{
					sid = new ImportColumnMatching
						(
						compareColumn.Name,
						compareColumn.Key,
						"",
						compareColumn.Type,
						default(ColumnImportAction),
						colIndex,
						false,
						NumberFormatInfo.CurrentInfo);
				}
				// A plain import keys on the chosen target column at the recorded source index.
				if (!geocode)
				{
					sid = new ImportColumnMatching
						(
						matchingColumn.Name,
						matchingColumn.Key,
						"",
						matchingColumn.Type,
						default(ColumnImportAction),
						colIndex,
						false,
						NumberFormatInfo.CurrentInfo);
				}

				if (sourceType == DataSourceType.ODBC ||
					(sourceType == DataSourceType.File && fileType == FileType.OleDb))
				{
					// connectString already carries any change made by CheckForPassword during the
					// probe above.
					IDbConnection sourceConnection = null;
					if (connectString != "")
					{
						// Connection strings that start with a Jet or ACE provider, and OleDb file
						// sources, open through OleDb. Everything else goes through ODBC.
						if (connectString.ToLower(CultureInfo.InvariantCulture).StartsWith("provider=microsoft.jet") ||
							connectString.ToLower(CultureInfo.InvariantCulture).StartsWith("provider=microsoft.ace") ||
							(sourceType == DataSourceType.File && fileType == FileType.OleDb))
						{
							sourceConnection = new System.Data.OleDb.OleDbConnection(connectString);
						}
						else
						{
							sourceConnection = new System.Data.Odbc.OdbcConnection(connectString);
						}

						// Null is passed for one argument in every execute call here. The
						// timestamp keys go by ref, so the called method can update them.
						if (geocode)
                            executeDatabaseGeocode(sourceConnection, query, geocodeType, matchingLayerType, wrapperStart, wrapperEnd, wrapperStartx, wrapperStarty, wrapperEndx, wrapperEndy, wrapperStartCity, wrapperStartZip, wrapperStartStreet, wrapperEndCity, wrapperEndZip, wrapperEndStreet, mincityquality, minstreetquality, new Geocoding.IAddressLocator[] { geocoder }, saveQualityInLayer, sid, cols, matchingLayer, matchingType, compareAsText, matchResource, col2, skipFormat, skipUnmatched, cutDigits, null, sourceType, refresh, update, removeUnupdated, repositionUpdated, geoCol, createTS, ref createTSKey, ref updateTSKey, createTSName, updateTSName, saveGcAddressInLayer, useadditionalmatchingsdata);
						else
                            executeDatabaseImport(sourceConnection, query, sid, cols, matchingLayer, matchingType, compareAsText, skipFormat, skipUnmatched, cutDigits, countData, countColName, null, sourceType, useadditionalmatchingsdata);
					}
					else
					{
						// Without a connection string, nothing is imported; both layers are closed
						// and the run reports an invalid configuration.
						if (matchingLayer != null)
							matchingLayer.Project.CloseResource(matchingLayer);

						if (matchResource != null)
							matchResource.Project.CloseResource(matchResource);

						return ERROR_INVALIDCONFIGURATION;
					}

				}
				if (sourceType == DataSourceType.File && fileType == FileType.Text)
				{
					// The encoding name comes from the file; Encoding.GetEncoding throws on an
					// unknown name, which ends in the catch-all.
					if (geocode)
						executeTextGeocode(delimiter, firstLineIsHeader, isFixedWidth, textMarker, sourceName, Encoding.GetEncoding(encoding), geocodeType, matchingLayerType, wrapperStart, wrapperEnd, wrapperStartx, wrapperStarty, wrapperEndx, wrapperEndy, wrapperStartCity, wrapperStartZip, wrapperStartStreet, wrapperEndCity, wrapperEndZip, wrapperEndStreet, mincityquality, minstreetquality, saveQualityInLayer, new Geocoding.IAddressLocator[] { geocoder }, sid, cols, matchingLayer, matchingType, compareAsText, matchResource, col2, skipFormat, skipUnmatched, indices, cutDigits, null, refresh, update, removeUnupdated, repositionUpdated, geoCol, createTS, ref createTSKey, ref updateTSKey, createTSName, updateTSName, saveGcAddressInLayer, useadditionalmatchingsdata);
					else
						executeTextImport(delimiter, textMarker, firstLineIsHeader, isFixedWidth, sid, indices, sourceName, Encoding.GetEncoding(encoding), cols, matchingLayer, matchingType, compareAsText, skipFormat, skipUnmatched, cutDigits, countData, countColName, null, useadditionalmatchingsdata);
				}

				if (sourceType == DataSourceType.Clipboard)
				{
					IDataObject dataI = Clipboard.GetDataObject();
					string data = "";
					String[] dataLine = new String[1];   
					if (dataI.GetDataPresent(DataFormats.Text))
					{
						data = (string) dataI.GetData(typeof(System.String));
                        // The text is split on '\n' only, so Windows line endings leave a trailing
                        // '\r' on each line.
                        dataLine = data.Split('\n');
                    }  
					else
					{
						// The clipboard no longer holds text after the dialog, so both layers are
						// closed before the error is returned.
						if (matchingLayer != null)
							matchingLayer.Project.CloseResource(matchingLayer);

						if (matchResource != null)
							matchResource.Project.CloseResource(matchResource);

						return ERROR_NODATAPRESENT;
					}

					if (geocode)
                        executeClipboardGeocode(dataLine, firstLineIsHeader, isFixedWidth, delimiter, textMarker, geocodeType, matchingLayerType, wrapperStart, wrapperEnd, wrapperStartx, wrapperStarty, wrapperEndx, wrapperEndy, wrapperStartCity, wrapperStartZip, wrapperStartStreet, wrapperEndCity, wrapperEndZip, wrapperEndStreet, mincityquality, minstreetquality, saveQualityInLayer, new Geocoding.IAddressLocator[] { geocoder }, sid, cols, matchingLayer, matchingType, compareAsText, matchResource, col2, skipFormat, skipUnmatched, indices, cutDigits, null, refresh, update, removeUnupdated, repositionUpdated, geoCol, createTS, ref createTSKey, ref updateTSKey, createTSName, updateTSName, saveGcAddressInLayer, useadditionalmatchingsdata);
					else
                        executeClipboardImport(dataLine, firstLineIsHeader, isFixedWidth, delimiter, textMarker, sid, indices, cols, matchingLayer, matchingType, compareAsText, skipFormat, skipUnmatched, cutDigits, countData, countColName, null, useadditionalmatchingsdata);
				}
					
				// Releases the compare layer loaded earlier, after every execute method has
				// finished with it.
				if (matchResource != null)
					matchResource.Project.CloseResource(matchResource);

				// Only geocode runs mark the layer for insertion.
				if (geocode)
					_InsertSavedImportLayer = true;
				else
					_InsertSavedImportLayer = false;
			}
			catch(System.Data.OleDb.OleDbException)
			{
				// Each handler rolls back the saved import layer when it is set and maps the
				// exception type to an error code: database errors give ERROR_ACCESSDB, IO errors
				// ERROR_ACCESSFILE, cancellation by the user or a plugin gives the interrupt
				// codes.
				if (SavedImportLayer != null)
					SavedImportLayer.RollbackTransaction();
				return ERROR_ACCESSDB;
			}
			catch(System.Data.Odbc.OdbcException)
			{
				if (SavedImportLayer != null)
					SavedImportLayer.RollbackTransaction();
				return ERROR_ACCESSDB;
			}
			catch(System.IO.IOException)
			{
				if (SavedImportLayer != null)
					SavedImportLayer.RollbackTransaction();
				return ERROR_ACCESSFILE;
			}
			catch(Api.RegioApplicationException)
			{
				if (SavedImportLayer != null)
					SavedImportLayer.RollbackTransaction();
				return ERROR_INTERNAL;
			}
			catch(ConcurrencyException)
			{
				if (SavedImportLayer != null)
					SavedImportLayer.RollbackTransaction();
				return ERROR_CONCURRENCY;
			}
			catch(XmlException)
			{
				if (SavedImportLayer != null)
					SavedImportLayer.RollbackTransaction();
				return ERROR_XML;
			}
			catch (CancelledByUserException)
			{
				if (SavedImportLayer != null)
					SavedImportLayer.RollbackTransaction();
				return ERROR_USERINTERRUPT;
			}
			catch (CancelledByPluginException)
			{
				if (SavedImportLayer != null)
					SavedImportLayer.RollbackTransaction();
				return ERROR_PLUGININTERRUPT;
			}
			catch
			{
				// Catches everything else, including parse failures from missing or malformed
				// attributes, and reports ERROR_CANCEL.
				if (SavedImportLayer != null)
					SavedImportLayer.RollbackTransaction();
				return ERROR_CANCEL;
			}
			
			// An empty string signals success to the caller.
			return "";
		}

        #endregion
    }
	#endregion
}
