/*
 * Keeps per-user settings for several map tasks in static fields and stores them in an XML file
 * under the user directory. Load first sets default range colours and, when a router is present,
 * the routing provider names; it then reads Setting elements whose key attribute picks a field and
 * whose value attribute holds its text. Brush values are stored as Base64 text of a
 * binary-serialized brush array. Any read failure renames the file with an .err suffix and
 * restores defaults, while Save writes every field back in one pass. Three small classes expose
 * the task fields as static properties over the same shared storage, so values only reach the file
 * when Save runs.
 */
using System;
using System.Text;
using System.IO;
using System.Drawing;
using System.Xml;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Holds all settings as static state shared by the whole process, so every caller sees and
    /// changes the same values and there is no per-instance copy.
    /// </summary>
    internal class TaskSettings
    {
        /// <summary>
        /// The user directory and the file name are joined with no separator in between, so the
        /// path is correct only if UserDirectory already ends with one.
        /// </summary>
        private static string _SettingsFile = GeoMarketing.Api.RegioApplication.UserDirectory + "Task.config";
        /// <summary>
        /// Save writes this number as the Version setting, and Load stops applying settings once it
        /// reads a Version that differs from it.
        /// </summary>
        private static int _version = 2;

        /// <summary>
        /// These two defaults are set again in Load's error path, so a change here must be repeated
        /// there to keep the two in step.
        /// </summary>
        internal static int _geocodeCityQuality = 50;
        internal static int _geocodeStreetQuality = 65;

        internal static string _taskCalcGrowthOptions_LastUsedLayer = "";
        internal static string _taskCalcGrowthOptions_LastUsedRevenueColumn = "";
        internal static string _taskCalcGrowthOptions_LastUsedPotentialColumn = "";
        internal static double _taskCalcGrowthOptions_LastUsedGrowth = 10;
        internal static bool _taskCalcGrowthOptions_UseGrowth = true;
        /// <summary>
        /// Stays null until Load runs, because the six default brushes are built in Load and not
        /// here.
        /// </summary>
        internal static GeoMarketing.Api.RgBrush[] _taskCalcGrowthOptions_RangeColors = null;

        internal static string _taskLocationRanking_LastUsedLocationLayer = "";
        internal static string _taskLocationRanking_LastUsedDataLayer = "";
        internal static string _taskLocationRanking_LastUsedDataLayerColumn = "";
        internal static GeoMarketing.Shared.IsochronCalcMode _taskLocationRanking_ZoneCalcMode = GeoMarketing.Shared.IsochronCalcMode.Kilometers;
        internal static int _taskLocationRanking_DistanceOrTime = 10;
        internal static GeoMarketing.Shared.SpeedProfileType _taskLocationRanking_SpeedProfileType = GeoMarketing.Shared.SpeedProfileType.DefaultCar;
        /// <summary>
        /// Save writes a null value as an empty attribute, so after a save and a load this reads
        /// back as an empty string instead of null.
        /// </summary>
        internal static string _taskLocationRanking_SpeedProfileName = null;
        internal static GeoMarketing.Shared.IsochronOverlapMode _taskLocationRanking_ZoneType = GeoMarketing.Shared.IsochronOverlapMode.NearestCenter;
        /// <summary>
        /// Starts empty. Load fills it from the router's providers, but a stored
        /// TaskLocationRanking_RoutingProviderNames setting replaces that list when the file is
        /// read.
        /// </summary>
        internal static string[] _taskLocationRanking_RoutingProviderNames = new string[] { };
        internal static int _taskLocationRanking_ZoneSmoothingFactor = 0;
        internal static bool _taskLocationRanking_MakeZonesCompact = true;
        /// <summary>
        /// The default zone brush is built from red. Load replaces it only when the stored brush
        /// array has at least one element.
        /// </summary>
        internal static GeoMarketing.Api.RgBrush _taskLocationRanking_ZoneBrush = new GeoMarketing.Api.RgBrush(Color.Red);

        internal static string _taskCompositionList_LastUsedZonesLayer = "";
        internal static string _taskCompositionList_LastUsedBaseLayer = "";
        internal static string _taskCompositionList_LastUsedExcelPath = "";
        internal static bool _taskCompositionList_LastCreatedExcel = false;
        internal static bool _taskCompositionList_LastCreatedPdf = true;
        internal static bool _taskCompositionList_LastUsedCityPoints = false;

        /// <summary>
        /// Reads and writes the backing field directly with no range check, so any int is accepted
        /// and saved as it is.
        /// </summary>
        public static int GeocodeCityQuality
        {
            get { return _geocodeCityQuality; }
            set { _geocodeCityQuality = value; }
        }

        public static int GeocodeStreetQuality
        {
            get { return _geocodeStreetQuality; }
            set { _geocodeStreetQuality = value; }
        }

        /// <summary>
        /// Resets the computed defaults, then overlays whatever the file holds. It returns false
        /// when the file does not exist or any step throws, and true otherwise, which includes a
        /// file whose Version does not match.
        /// </summary>
        internal static bool Load()
        {
            // These six colours are the default range brushes. The catch block below rebuilds the
            // same list after a failed read.
            Color[] defaultColors = new Color[]
            {
                Color.FromArgb(0, 65, 134),
                Color.FromArgb(0, 135, 200),
                Color.FromArgb(161, 175, 0),
                Color.FromArgb(249, 178, 0),
                Color.FromArgb(227, 27, 25),
                Color.FromArgb(181, 15, 34)
            };
            // Rebuilt on each call, so a second Load starts from the defaults before the file can
            // override them.
            _taskCalcGrowthOptions_RangeColors = new GeoMarketing.Api.RgBrush[defaultColors.Length];
            for (int i = 0; i < defaultColors.Length; i++)
            {
                _taskCalcGrowthOptions_RangeColors[i] = new GeoMarketing.Api.RgBrush(defaultColors[i]);
            }

            // Runs before the file is read, so it only supplies names when the file has no
            // provider-list setting. A saved list wins over the current providers.
            if (GuiComponentAccessor.Instance.RegioApplication.IsRouterPresent)
            {
                GeoMarketing.Api.Routing.IRoutingProvider[] providers = GuiComponentAccessor.Instance.RegioApplication.RouterApi.GetProviders();
                _taskLocationRanking_RoutingProviderNames = new string[providers.Length];
                for (int i = 0; i < providers.Length; i++)
                {
                    _taskLocationRanking_RoutingProviderNames[i] = providers[i].Name;
                }
            }

            FileInfo f = new FileInfo(_SettingsFile);
            if (!f.Exists)
            {
                // Without a file the fields keep their initial values plus the defaults set above,
                // and nothing is written to disk here.
                return false;
            }
            
            XmlTextReader xml = null;
            try
            {                
                xml = new XmlTextReader(_SettingsFile);
                // Clearing the resolver stops the reader from loading any external resources the
                // file may reference.
                xml.XmlResolver = null;
                // Set when the stored Version differs from _version. The loop then ends at the top
                // of its next pass, so settings read before that point stay applied and later ones
                // are never read.
                bool doOverwriteSettings = false;
                while (xml.Read())
                {
                    if (doOverwriteSettings)
                        break;
                    // The element name is upper-cased with the invariant culture, so "Setting",
                    // "setting" and "SETTING" all match, at any depth and whatever the root
                    // element is called.
                    if (xml.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "SETTING" && xml.IsStartElement())
                    {
                        // A missing key attribute gives null, which matches no case, so that
                        // element is skipped. An unknown key is skipped the same way.
                        string s = xml.GetAttribute("key");
                        switch (s)
                        {
                            case "Version":
                                // A missing or non-numeric value makes int.Parse throw, and the
                                // catch block then treats the whole file as broken.
                                int version = int.Parse(xml.GetAttribute("value"));
                                // For example, a stored Version of 1 against _version 2 sets the
                                // flag. The break that follows only leaves the switch, not the
                                // read loop.
                                if (version != _version)
                                {
                                    doOverwriteSettings = true;
                                    break;
                                }
                                break;
                            case "GeocodeCityQuality":
                                _geocodeCityQuality = int.Parse(xml.GetAttribute("value"));
                                break;
                            case "GeocodeStreetQuality":
                                _geocodeStreetQuality = int.Parse(xml.GetAttribute("value"));
                                break;
                            case "TaskCalcGrowthOptions_LastUsedLayer":
                                _taskCalcGrowthOptions_LastUsedLayer = xml.GetAttribute("value");
                                break;
                            case "TaskCalcGrowthOptions_LastUsedRevenueColumn":
                                _taskCalcGrowthOptions_LastUsedRevenueColumn = xml.GetAttribute("value");
                                break;
                            case "TaskCalcGrowthOptions_LastUsedPotentialColumn":
                                _taskCalcGrowthOptions_LastUsedPotentialColumn = xml.GetAttribute("value");
                                break;
                            case "TaskCalcGrowthOptions_LastUsedGrowth":
                                // Parsed with the current culture, matching the current-culture
                                // ToString in Save, so a file written under one decimal separator
                                // may fail to parse under another.
                                _taskCalcGrowthOptions_LastUsedGrowth = double.Parse(xml.GetAttribute("value"));
                                break;
                            case "TaskCalcGrowthOptions_UseGrowth":
                                _taskCalcGrowthOptions_UseGrowth = bool.Parse(xml.GetAttribute("value"));
                                break;
                            // Replaces the whole default array with the stored one, whatever its
                            // length. Bad Base64 or an unreadable stream throws and sends control
                            // to the catch block.
                            case "TaskCalcGrowthOptions_RangeColors":
                                string catDataString = xml.GetAttribute("value");
                                _taskCalcGrowthOptions_RangeColors = deserializeFromString(catDataString);
                                break;
                            case "TaskLocationRanking_LastUsedLocationLayer":
                                _taskLocationRanking_LastUsedLocationLayer = xml.GetAttribute("value");
                                break;
                            case "TaskLocationRanking_LastUsedDataLayer":
                                _taskLocationRanking_LastUsedDataLayer = xml.GetAttribute("value");
                                break;
                            case "TaskLocationRanking_LastUsedDataLayerColumn":
                                _taskLocationRanking_LastUsedDataLayerColumn = xml.GetAttribute("value");
                                break;
                            case "TaskLocationRanking_ZoneCalcMode":
                                // Enum.Parse is case-sensitive here, so the text must match a
                                // member name as written by Save's ToString. An unknown name
                                // throws into the catch block.
                                _taskLocationRanking_ZoneCalcMode = (GeoMarketing.Shared.IsochronCalcMode)Enum.Parse(typeof(GeoMarketing.Shared.IsochronCalcMode), xml.GetAttribute("value"));
                                break;
                            case "TaskLocationRanking_DistanceOrTime":
                                _taskLocationRanking_DistanceOrTime = int.Parse(xml.GetAttribute("value"));
                                break;
                            case "TaskLocationRanking_SpeedProfileType":
                                _taskLocationRanking_SpeedProfileType = (GeoMarketing.Shared.SpeedProfileType)Enum.Parse(typeof(GeoMarketing.Shared.SpeedProfileType), xml.GetAttribute("value"));
                                break;
                            case "TaskLocationRanking_SpeedProfileName":
                                _taskLocationRanking_SpeedProfileName = xml.GetAttribute("value");
                                break;
                            case "TaskLocationRanking_ZoneType":
                                _taskLocationRanking_ZoneType = (GeoMarketing.Shared.IsochronOverlapMode)Enum.Parse(typeof(GeoMarketing.Shared.IsochronOverlapMode), xml.GetAttribute("value"));
                                break;
                            case "TaskLocationRanking_RoutingProviderNames":
                                string prNames = xml.GetAttribute("value");
                                // RemoveEmptyEntries turns an empty value into an empty array and
                                // drops empty items, so "A;;B" gives two names, A and B.
                                _taskLocationRanking_RoutingProviderNames = prNames.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                break;
                            case "TaskLocationRanking_ZoneSmoothingFactor":
                                _taskLocationRanking_ZoneSmoothingFactor = int.Parse(xml.GetAttribute("value"));
                                break;
                            case "TaskLocationRanking_MakeZonesCompact":
                                _taskLocationRanking_MakeZonesCompact = bool.Parse(xml.GetAttribute("value"));
                                break;
                            case "TaskLocationRanking_ZoneBrush":
                                string brushData = xml.GetAttribute("value");
                                SymeLor.GeoMarketing.Api.RgBrush[] zoneBrushes = deserializeFromString(brushData);
                                // With no stored brush, continue moves straight to the next XML
                                // node and keeps the current zone brush. Inside this switch,
                                // continue applies to the read loop.
                                if (zoneBrushes == null || zoneBrushes.Length == 0)
                                    continue;
                                // Only the first element is used, matching Save, which always
                                // wraps the single zone brush in a one-element array.
                                _taskLocationRanking_ZoneBrush = zoneBrushes[0];
                                break;
                            case "TaskCompositionList_LastUsedZonesLayer":
                                _taskCompositionList_LastUsedZonesLayer = xml.GetAttribute("value");
                                break;
                            case "TaskCompositionList_LastUsedBaseLayer":
                                _taskCompositionList_LastUsedBaseLayer = xml.GetAttribute("value");
                                break;
                            case "TaskCompositionList_LastUsedExcelPath":
                                _taskCompositionList_LastUsedExcelPath = xml.GetAttribute("value");
                                break;
                            case "TaskCompositionList_LastCreatedExcel":
                                _taskCompositionList_LastCreatedExcel = bool.Parse(xml.GetAttribute("value"));
                                break;
                            case "TaskCompositionList_LastCreatedPdf":
                                _taskCompositionList_LastCreatedPdf = bool.Parse(xml.GetAttribute("value"));
                                break;
                            case "TaskCompositionList_LastUsedCityPoints":
                                _taskCompositionList_LastUsedCityPoints = bool.Parse(xml.GetAttribute("value"));
                                break;
                        }
                    }
                }
                // The reader is closed here on success. On failure the catch block closes it,
                // because the file must be released before it can be renamed.
                xml.Close();
            }
            catch
            {
                // The reader may be null if the constructor itself threw, so it is only closed
                // when it exists.
                if (xml != null)
                {
                    xml.Close();
                }
                try
                {
                    // Moving the unreadable file aside keeps the next Load from failing on it
                    // again. If the move fails, for instance because a .err file already exists,
                    // the error is ignored and the file stays where it is.
                    File.Move(_SettingsFile, _SettingsFile + ".err");
                }
                catch { }

                // Settings applied before the failure may have replaced these fields, so the
                // defaults are rebuilt in the same order as at the start of Load.
                _taskCalcGrowthOptions_RangeColors = new GeoMarketing.Api.RgBrush[defaultColors.Length];
                for (int i = 0; i < defaultColors.Length; i++)
                {
                    _taskCalcGrowthOptions_RangeColors[i] = new GeoMarketing.Api.RgBrush(defaultColors[i]);
                }
                if (GuiComponentAccessor.Instance.RegioApplication.IsRouterPresent)
                {
                    GeoMarketing.Api.Routing.IRoutingProvider[] providers = GuiComponentAccessor.Instance.RegioApplication.RouterApi.GetProviders();
                    _taskLocationRanking_RoutingProviderNames = new string[providers.Length];
                    for (int i = 0; i < providers.Length; i++)
                    {
                        _taskLocationRanking_RoutingProviderNames[i] = providers[i].Name;
                    }
                }
                // This block sets the fields back to the same values as their initialisers, so a
                // partly read file leaves no mixed state. The speed profile name is not part of
                // this reset.
                _version = 2;
                _geocodeCityQuality = 50;
                _geocodeStreetQuality = 65;
                _taskCalcGrowthOptions_LastUsedLayer = "";
                _taskCalcGrowthOptions_LastUsedRevenueColumn = "";
                _taskCalcGrowthOptions_LastUsedPotentialColumn = "";
                _taskCalcGrowthOptions_LastUsedGrowth = 10;
                _taskCalcGrowthOptions_UseGrowth = true;
                _taskLocationRanking_LastUsedLocationLayer = "";
                _taskLocationRanking_LastUsedDataLayer = "";
                _taskLocationRanking_LastUsedDataLayerColumn = "";
                _taskLocationRanking_ZoneCalcMode = GeoMarketing.Shared.IsochronCalcMode.Kilometers;
                _taskLocationRanking_DistanceOrTime = 10;
                _taskLocationRanking_SpeedProfileType = GeoMarketing.Shared.SpeedProfileType.DefaultCar;
                _taskLocationRanking_ZoneType = GeoMarketing.Shared.IsochronOverlapMode.NearestCenter;
                _taskLocationRanking_ZoneSmoothingFactor = 0;
                _taskLocationRanking_MakeZonesCompact = true;
                _taskLocationRanking_ZoneBrush = new GeoMarketing.Api.RgBrush(Color.Red);
                _taskCompositionList_LastUsedZonesLayer = "";
                _taskCompositionList_LastUsedBaseLayer = "";
                _taskCompositionList_LastUsedExcelPath = "";
                _taskCompositionList_LastCreatedExcel = false;
                _taskCompositionList_LastCreatedPdf = true;
                _taskCompositionList_LastUsedCityPoints = false;
                // Returns false after restoring defaults, the same result as a missing file, so
                // callers cannot tell the two cases apart by the return value.
                return false;
            }
            return true;
        }


        /// <summary>
        /// Overwrites the settings file with every field, whether or not Load succeeded. It returns
        /// false if creating or writing the file throws.
        /// </summary>
        internal static bool Save()
        {
            XmlTextWriter xml = null;
            // Both brush strings are built before the try block, so a serialization exception here
            // reaches the caller instead of producing a false return.
            string strBrushes = serializeToString(_taskCalcGrowthOptions_RangeColors);
            // The single zone brush is wrapped in an array so it shares the array format that
            // deserializeFromString expects.
            string strZoneBrush = serializeToString(new SymeLor.GeoMarketing.Api.RgBrush[] { _taskLocationRanking_ZoneBrush });
            string strProviderNames = "";
            // Joins the names with ';' between them and no trailing separator. For example, {"A",
            // "B", "C"} gives "A;B;C", and an empty array gives "".
            for (int i = 0; i < _taskLocationRanking_RoutingProviderNames.Length; i++)
            {
                strProviderNames += _taskLocationRanking_RoutingProviderNames[i];
                if (i < _taskLocationRanking_RoutingProviderNames.Length - 1)
                {
                    strProviderNames += ";";
                }
            }
            try
            {
                // Creates the file or truncates an existing one, so a failure partway through can
                // leave an incomplete file, which the next Load then renames to .err.
                xml = new XmlTextWriter(_SettingsFile, Encoding.UTF8);
                xml.Formatting = Formatting.Indented;
                // Writes the XML declaration with standalone set to yes before the root element.
                xml.WriteStartDocument(true);
                // Load ignores the root name and only looks at Setting elements, so renaming this
                // element would not change what gets read back.
                xml.WriteStartElement("QuickStartSettings");

                // Version is written first, so on reading a mismatch is found before any other
                // setting has been applied.
                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "Version");
                xml.WriteAttributeString("value", _version.ToString());
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "GeocodeCityQuality");
                xml.WriteAttributeString("value", _geocodeCityQuality.ToString());
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "GeocodeStreetQuality");
                xml.WriteAttributeString("value", _geocodeStreetQuality.ToString());
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskCalcGrowthOptions_LastUsedLayer");
                xml.WriteAttributeString("value", _taskCalcGrowthOptions_LastUsedLayer);
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskCalcGrowthOptions_LastUsedRevenueColumn");
                xml.WriteAttributeString("value", _taskCalcGrowthOptions_LastUsedRevenueColumn);
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskCalcGrowthOptions_LastUsedPotentialColumn");
                xml.WriteAttributeString("value", _taskCalcGrowthOptions_LastUsedPotentialColumn);
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskCalcGrowthOptions_LastUsedGrowth");
                // Uses the current culture, so a growth of 10.5 may be written as "10.5" or "10,5"
                // depending on the machine's regional settings.
                xml.WriteAttributeString("value", _taskCalcGrowthOptions_LastUsedGrowth.ToString());
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskCalcGrowthOptions_UseGrowth");
                // bool.ToString writes "True" or "False", which bool.Parse in Load reads back
                // without regard to case.
                xml.WriteAttributeString("value", _taskCalcGrowthOptions_UseGrowth.ToString());
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskCalcGrowthOptions_RangeColors");
                xml.WriteAttributeString("value", strBrushes);
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskLocationRanking_LastUsedLocationLayer");
                xml.WriteAttributeString("value", _taskLocationRanking_LastUsedLocationLayer);
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskLocationRanking_LastUsedDataLayer");
                xml.WriteAttributeString("value", _taskLocationRanking_LastUsedDataLayer);
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskLocationRanking_LastUsedDataLayerColumn");
                xml.WriteAttributeString("value", _taskLocationRanking_LastUsedDataLayerColumn);
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskLocationRanking_ZoneCalcMode");
                // Enum values are saved by member name, which Enum.Parse in Load turns back into
                // the value.
                xml.WriteAttributeString("value", _taskLocationRanking_ZoneCalcMode.ToString());
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskLocationRanking_DistanceOrTime");
                xml.WriteAttributeString("value", _taskLocationRanking_DistanceOrTime.ToString());
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskLocationRanking_SpeedProfileType");
                xml.WriteAttributeString("value", _taskLocationRanking_SpeedProfileType.ToString());
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskLocationRanking_SpeedProfileName");
                xml.WriteAttributeString("value", _taskLocationRanking_SpeedProfileName);
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskLocationRanking_ZoneType");
                xml.WriteAttributeString("value", _taskLocationRanking_ZoneType.ToString());
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskLocationRanking_RoutingProviderNames");
                // Written as one ';'-joined string that Load splits back into an array.
                xml.WriteAttributeString("value", strProviderNames);
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskLocationRanking_ZoneSmoothingFactor");
                xml.WriteAttributeString("value", _taskLocationRanking_ZoneSmoothingFactor.ToString());
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskLocationRanking_MakeZonesCompact");
                xml.WriteAttributeString("value", _taskLocationRanking_MakeZonesCompact.ToString());
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskLocationRanking_ZoneBrush");
                xml.WriteAttributeString("value", strZoneBrush);
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskCompositionList_LastUsedZonesLayer");
                xml.WriteAttributeString("value", _taskCompositionList_LastUsedZonesLayer);
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskCompositionList_LastUsedBaseLayer");
                xml.WriteAttributeString("value", _taskCompositionList_LastUsedBaseLayer);
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskCompositionList_LastUsedExcelPath");
                xml.WriteAttributeString("value", _taskCompositionList_LastUsedExcelPath);
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskCompositionList_LastCreatedExcel");
                xml.WriteAttributeString("value", _taskCompositionList_LastCreatedExcel.ToString());
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskCompositionList_LastCreatedPdf");
                xml.WriteAttributeString("value", _taskCompositionList_LastCreatedPdf.ToString());
                xml.WriteEndElement();

                xml.WriteStartElement("Setting");
                xml.WriteAttributeString("key", "TaskCompositionList_LastUsedCityPoints");
                xml.WriteAttributeString("value", _taskCompositionList_LastUsedCityPoints.ToString());
                xml.WriteEndElement();

                // Closes the root element. Close then flushes the writer and releases the file.
                xml.WriteEndElement();
                xml.Close();
            }
            catch
            {
                // The writer is null if the constructor threw, for example when the directory is
                // missing, so it is only closed when it exists.
                if (xml != null)
                {
                    xml.Close();
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reverses serializeToString: it decodes the Base64 text into bytes and reads back one
        /// binary-serialized object that must be a brush array. Any other type causes an invalid
        /// cast exception, which Load's catch handles.
        /// </summary>
        private static GeoMarketing.Api.RgBrush[] deserializeFromString(string brushData)
        {
            // Convert.FromBase64String throws for null or malformed text, which sends Load to its
            // error path.
            MemoryStream memStream = new MemoryStream(Convert.FromBase64String(brushData));
            memStream.Position = 0;
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // The stream is not closed in a finally block, so if Deserialize throws, the stream is
            // left to the garbage collector.
            SymeLor.GeoMarketing.Api.RgBrush[] outColors = (SymeLor.GeoMarketing.Api.RgBrush[])formatter.Deserialize(memStream);
            memStream.Close();
            memStream.Dispose();

            return outColors;
        }

        /// <summary>
        /// Writes the array with BinaryFormatter into memory and returns the bytes as Base64 text,
        /// so the result can be stored in an XML attribute value.
        /// </summary>
        private static string serializeToString(SymeLor.GeoMarketing.Api.RgBrush[] brushes)
        {
            MemoryStream memStream = new MemoryStream();
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Serialize(memStream, brushes);
            memStream.Position = 0;
            // ToArray copies the whole buffer whatever the current Position, so resetting the
            // position just before it does not change the result.
            string inColors = Convert.ToBase64String(memStream.ToArray());
            memStream.Close();
            memStream.Dispose();
            return inColors;
        }
    }

    /// <summary>
    /// Static front for the growth-options fields. Each property reads or writes the TaskSettings
    /// field directly, so a change is seen at once by every other reader and is written out on the
    /// next Save.
    /// </summary>
    internal class TaskCalcGrowthOptionsSettings
    {
        public static string LastUsedLayer
        {
            get { return TaskSettings._taskCalcGrowthOptions_LastUsedLayer; }
            set { TaskSettings._taskCalcGrowthOptions_LastUsedLayer = value; }
        }

        public static string LastUsedRevenueColumn
        {
            get { return TaskSettings._taskCalcGrowthOptions_LastUsedRevenueColumn; }
            set { TaskSettings._taskCalcGrowthOptions_LastUsedRevenueColumn = value; }
        }

        public static string LastUsedPotentialColumn
        {
            get { return TaskSettings._taskCalcGrowthOptions_LastUsedPotentialColumn; }
            set { TaskSettings._taskCalcGrowthOptions_LastUsedPotentialColumn = value; }
        }

        public static double LastUsedGrowth
        {
            get { return TaskSettings._taskCalcGrowthOptions_LastUsedGrowth; }
            set { TaskSettings._taskCalcGrowthOptions_LastUsedGrowth = value; }
        }

        public static bool UseGrowth
        {
            get { return TaskSettings._taskCalcGrowthOptions_UseGrowth; }
            set { TaskSettings._taskCalcGrowthOptions_UseGrowth = value; }
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, so changing an element through this
        /// property changes the saved setting too.
        /// </summary>
        public static GeoMarketing.Api.RgBrush[] RangeColors
        {
            get { return TaskSettings._taskCalcGrowthOptions_RangeColors; }
            set { TaskSettings._taskCalcGrowthOptions_RangeColors = value; }
        }
    }


    /// <summary>
    /// Static front for the location-ranking fields. Each property forwards straight to the
    /// matching TaskSettings field without any checks.
    /// </summary>
    internal class TaskLocationRankingSettings
    {
        public static string LastUsedLocationLayer
        {
            get { return TaskSettings._taskLocationRanking_LastUsedLocationLayer; }
            set { TaskSettings._taskLocationRanking_LastUsedLocationLayer = value; }
        }

        public static string LastUsedDataLayer
        {
            get { return TaskSettings._taskLocationRanking_LastUsedDataLayer; }
            set { TaskSettings._taskLocationRanking_LastUsedDataLayer = value; }
        }

        public static string LastUsedDataLayerColumn
        {
            get { return TaskSettings._taskLocationRanking_LastUsedDataLayerColumn; }
            set { TaskSettings._taskLocationRanking_LastUsedDataLayerColumn = value; }
        }

        public static GeoMarketing.Shared.IsochronCalcMode ZoneCalcMode
        {
            get { return TaskSettings._taskLocationRanking_ZoneCalcMode; }
            set { TaskSettings._taskLocationRanking_ZoneCalcMode = value; }
        }

        public static int DistanceOrTime
        {
            get { return TaskSettings._taskLocationRanking_DistanceOrTime; }
            set { TaskSettings._taskLocationRanking_DistanceOrTime = value; }
        }

        public static GeoMarketing.Shared.SpeedProfileType SpeedProfileType
        {
            get { return TaskSettings._taskLocationRanking_SpeedProfileType; }
            set { TaskSettings._taskLocationRanking_SpeedProfileType = value; }
        }

        public static string SpeedProfileName
        {
            get { return TaskSettings._taskLocationRanking_SpeedProfileName; }
            set { TaskSettings._taskLocationRanking_SpeedProfileName = value; }
        }

        public static GeoMarketing.Shared.IsochronOverlapMode ZoneType
        {
            get { return TaskSettings._taskLocationRanking_ZoneType; }
            set { TaskSettings._taskLocationRanking_ZoneType = value; }
        }

        /// <summary>
        /// Returns and stores the array reference itself, so changes a caller makes to its elements
        /// are written out by the next Save.
        /// </summary>
        public static string[] RoutingProviderNames
        {
            get { return TaskSettings._taskLocationRanking_RoutingProviderNames; }
            set { TaskSettings._taskLocationRanking_RoutingProviderNames = value; }
        }

        public static int ZoneSmoothingFactor
        {
            get { return TaskSettings._taskLocationRanking_ZoneSmoothingFactor; }
            set { TaskSettings._taskLocationRanking_ZoneSmoothingFactor = value; }
        }

        public static bool MakeZonesCompact
        {
            get { return TaskSettings._taskLocationRanking_MakeZonesCompact; }
            set { TaskSettings._taskLocationRanking_MakeZonesCompact = value; }
        }

        /// <summary>
        /// Hands out the stored brush reference, and a null set here is passed on to Save as a
        /// one-element array holding null.
        /// </summary>
        public static GeoMarketing.Api.RgBrush ZoneBrush
        {
            get { return TaskSettings._taskLocationRanking_ZoneBrush; }
            set { TaskSettings._taskLocationRanking_ZoneBrush = value; }
        }
    }

    /// <summary>
    /// Static front for the composition-list fields. Like the other two classes, it only forwards
    /// to TaskSettings, so Load and Save govern its persistence.
    /// </summary>
    internal class TaskCompositionListSettings
    {
        public static string LastUsedZonesLayer
        {
            get { return TaskSettings._taskCompositionList_LastUsedZonesLayer; }
            set { TaskSettings._taskCompositionList_LastUsedZonesLayer = value; }
        }

        public static string LastUsedBaseLayer
        {
            get { return TaskSettings._taskCompositionList_LastUsedBaseLayer; }
            set { TaskSettings._taskCompositionList_LastUsedBaseLayer = value; }
        }

        public static string LastUsedExcelPath
        {
            get { return TaskSettings._taskCompositionList_LastUsedExcelPath; }
            set { TaskSettings._taskCompositionList_LastUsedExcelPath = value; }
        }

        public static bool LastCreatedExcel
        {
            get { return TaskSettings._taskCompositionList_LastCreatedExcel; }
            set { TaskSettings._taskCompositionList_LastCreatedExcel = value; }
        }

        public static bool LastCreatedPdf
        {
            get { return TaskSettings._taskCompositionList_LastCreatedPdf; }
            set { TaskSettings._taskCompositionList_LastCreatedPdf = value; }
        }

        public static bool LastUsedCityPoints
        {
            get { return TaskSettings._taskCompositionList_LastUsedCityPoints; }
            set { TaskSettings._taskCompositionList_LastUsedCityPoints = value; }
        }
    }
}
