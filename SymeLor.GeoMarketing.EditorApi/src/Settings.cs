/*
 * Keeps the map editor's preferences as static, process-wide state whose defaults come from the
 * field initializers, and saves them to or restores them from an XML file in the user directory.
 * Load reads each Setting element by its key attribute straight into the backing fields, bypassing
 * the property setters, and then pushes the error-checker values to the editor facade once. Save
 * writes every field as a Setting element; the error checker pen is binary-serialized and written
 * as BinHex text. Only the error-checker setters call UpdatePreferences, so snap and digitize
 * changes reach nothing outside this class until other code reads them.
 */
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces.Editor;

using System;


namespace SymeLor.GeoMarketing.EditorApi
{
    #region Settings class

    /// <summary>
    /// Represents editor settings
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Lower bound applied by the SnapDistance setter; Load does not apply it.
        /// </summary>
        public const int MinSnapDistance = 3;
        /// <summary>
        /// Upper bound applied by the SnapDistance setter; Load does not apply it.
        /// </summary>
        public const int MaxSnapDistance = 100;

        /// <summary>
        /// The setter clamps into [MinSnapDistance, MaxSnapDistance]: setting 1 stores 3, 250
        /// stores 100, and 50 stays 50. Because Min is below Max, the two steps give the same
        /// result in either order. A value read by Load goes straight to the field and is not
        /// clamped.
        /// </summary>
        public static int SnapDistance
        {
            get { return _SnapDistance; }
            set
            {
                _SnapDistance = Math.Max(value, MinSnapDistance);
                _SnapDistance = Math.Min(_SnapDistance, MaxSnapDistance);
            }
        }

        #region Digitize pen

        /// <summary>
        /// Stored with no range check and not pushed to the editor facade; Save writes it with the
        /// current culture's number format.
        /// </summary>
        public static float DigitizePenWidth
        {
            get { return _DigitizePenWidth; }
            set { _DigitizePenWidth = value; }
        }

        public static System.Drawing.Color DigitizePenColor
        {
            get { return _DigitizePenColor; }
            set { _DigitizePenColor = value; }
        }

        #endregion Digitize pen

        #region Snap pen

        /// <summary>
        /// Stored only; Save writes it as separate a, r, g, b attributes, and Load rebuilds it with
        /// Color.FromArgb.
        /// </summary>
        public static System.Drawing.Color SnapColorPoints
        {
            get { return _SnapColorPoints; }
            set { _SnapColorPoints = value; }
        }

        public static System.Drawing.Color SnapColorCrossings
        {
            get { return _SnapColorCrossings; }
            set { _SnapColorCrossings = value; }
        }

        #endregion Snap pen

        #region Error Checker

        /// <summary>
        /// The setter stores the result of value.Clone() rather than the passed instance, then
        /// pushes every preference to the facade. A null value throws at Clone before the field
        /// changes. The getter returns the stored instance itself.
        /// </summary>
        public static RgPen ErrorCheckerPen
        {
            get { return _ErrorCheckerPen; }
            set
            {
                _ErrorCheckerPen = (RgPen)value.Clone();
                UpdatePreferences();
            }
        }

        /// <summary>
        /// Like every error-checker setter below, this assigns the field and then calls
        /// UpdatePreferences, which rewrites the whole preference set and not only this value. If
        /// the facade is null, the change stays in this class until a later setter call or Load
        /// pushes it.
        /// </summary>
        public static double ErrorCheckerMinimumAngle
        {
            get { return _ErrorCheckerMinimumAngle; }
            set
            {
                _ErrorCheckerMinimumAngle = value;
                UpdatePreferences();
            }
        }

        public static double ErrorCheckerMinimumDistance
        {
            get { return _ErrorCheckerMinimumDistance; }
            set
            {
                _ErrorCheckerMinimumDistance = value;
                UpdatePreferences();
            }
        }

        public static double ErrorCheckerMinimumLineDistance
        {
            get { return _ErrorCheckerMinimumLineDistance; }
            set
            {
                _ErrorCheckerMinimumLineDistance = value;
                UpdatePreferences();
            }
        }

        public static double ErrorCheckerMaximumDistance
        {
            get { return _ErrorCheckerMaximumDistance; }
            set
            {
                _ErrorCheckerMaximumDistance = value;
                UpdatePreferences();
            }
        }

        /// <summary>
        /// UpdatePreferences reduces this to a flag: only Loxodrome maps to true.
        /// </summary>
        public static LongSegmentCorrectionMode ErrorCheckerLongSegmentCorrectionMode
        {
            get { return _ErrorCheckerLongSegmentCorrectionMode; }
            set
            {
                _ErrorCheckerLongSegmentCorrectionMode = value;
                UpdatePreferences();
            }
        }

        /// <summary>
        /// Saved with ToString and restored with Enum.Parse, so whatever text ToString produces
        /// must parse back.
        /// </summary>
        public static ErrorTypes ErrorTypesToCheck
        {
            get { return _ErrorTypesToCheck; }
            set
            {
                _ErrorTypesToCheck = value;
                UpdatePreferences();
            }
        }

        public static bool ErrorCheckerOnTheFly
        {
            get { return _ErrorCheckerOnTheFly; }
            set
            {
                _ErrorCheckerOnTheFly = value;
                UpdatePreferences();
            }
        }

        /// <summary>
        /// Although it is not an error-checker geometry value, it is pushed to the facade with the
        /// same preference set.
        /// </summary>
        public static bool AllowsDuplicateIds
        {
            get { return _AllowsDuplicateIds; }
            set
            {
                _AllowsDuplicateIds = value;
                UpdatePreferences();
            }
        }

        /// <summary>
        /// No range check; zero or a negative value is passed to the facade as given.
        /// </summary>
        public static int MaximumErrorCount
        {
            get { return _MaximumErrorCount; }
            set
            {
                _MaximumErrorCount = value;
                UpdatePreferences();
            }
        }


        #endregion Error Checker

        #region Serialization & Deserialization

        /// <summary>
        /// Returns false, with the settings left unchanged, when the file does not exist. Any
        /// exception while reading is swallowed and also returns false. Fields assigned before the
        /// failing element keep their new values, and UpdatePreferences is not called on that path,
        /// so a partial load can leave the facade out of step with these fields.
        /// </summary>
        internal static bool Load()
        {
            System.IO.FileInfo file = new System.IO.FileInfo(_SettingsFile);
            if (file.Exists == false)
            {
                return false;
            }
            System.Xml.XmlTextReader reader = null;
            try
            {
                reader = new System.Xml.XmlTextReader(_SettingsFile);
                while (reader.Read())
                {
                    #region Read Setting Value

                    // The element name is compared case-insensitively. IsStartElement skips end
                    // tags, so each Setting is handled once.
                    if (reader.Name.ToUpper() == "SETTING"
                        && reader.IsStartElement())
                    {
                        // An unknown key, or a missing key attribute (GetAttribute returns null),
                        // matches no case, and the element is ignored.
                        switch (reader.GetAttribute("key"))
                        {
                            // The version is written by Save but not checked here.
                            case "Version":
                                break;

                            case "SnapDistance":
                                // A missing value attribute passes null to int.Parse, which
                                // throws; the catch then makes Load return false.
                                _SnapDistance = int.Parse(reader.GetAttribute("value"));
                                break;

                            #region Digitize pen

                            case "DigitizePenWidth":
                                // Single.Parse uses the current culture, as does ToString in Save.
                                // The file therefore reads back correctly only under a culture
                                // with the same decimal separator; for example, 0.5 written as
                                // "0,5" fails to parse where the separator is a dot.
                                _DigitizePenWidth = Single.Parse(reader.GetAttribute("value"));
                                break;

                            case "DigitizePenColor":
                                {
                                    // Each component must lie in 0–255, or FromArgb throws and
                                    // Load returns false.
                                    int a = int.Parse(reader.GetAttribute("a"));
                                    int r = int.Parse(reader.GetAttribute("r"));
                                    int g = int.Parse(reader.GetAttribute("g"));
                                    int b = int.Parse(reader.GetAttribute("b"));
                                    _DigitizePenColor = System.Drawing.Color.FromArgb(a, r, g, b);
                                }
                                break;

                            #endregion Digitize pen

                            #region Snap pen

                            case "SnapColorPoints":
                                {
                                    int a = int.Parse(reader.GetAttribute("a"));
                                    int r = int.Parse(reader.GetAttribute("r"));
                                    int g = int.Parse(reader.GetAttribute("g"));
                                    int b = int.Parse(reader.GetAttribute("b"));
                                    _SnapColorPoints = System.Drawing.Color.FromArgb(a, r, g, b);
                                }
                                break;

                            case "SnapColorCrossings":
                                {
                                    int a = int.Parse(reader.GetAttribute("a"));
                                    int r = int.Parse(reader.GetAttribute("r"));
                                    int g = int.Parse(reader.GetAttribute("g"));
                                    int b = int.Parse(reader.GetAttribute("b"));
                                    _SnapColorCrossings = System.Drawing.Color.FromArgb(a, r, g, b);
                                }
                                break;

                            #endregion Snap pen

                            #region Error Checker

                            // DataLength, written by Save before the content, tells how many bytes
                            // to allocate. ReadElementContentAsBinHex then decodes up to that many
                            // bytes from the element's hex text into the buffer.
                            case "ErrorCheckerPen":
                                {
                                    // Get Binary data
                                    int bytsLength = int.Parse(reader.GetAttribute("DataLength"));
                                    byte[] buffer = new byte[bytsLength];
                                    reader.ReadElementContentAsBinHex(buffer, 0, bytsLength);
                                    // Deserialize data
                                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter f = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                                    System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer);
                                    // The payload must deserialize to an RgPen. Any other type
                                    // throws InvalidCastException, which the catch turns into a
                                    // false result.
                                    _ErrorCheckerPen = (RgPen)f.Deserialize(ms);
                                    ms.Close();
                                }
                                break;

                            case "ErrorCheckerMinimumAngle":
                                _ErrorCheckerMinimumAngle = double.Parse(reader.GetAttribute("value"));
                                break;

                            case "ErrorCheckerMinimumDistance":
                                _ErrorCheckerMinimumDistance = double.Parse(reader.GetAttribute("value"));
                                break;

                            case "ErrorCheckerMinimumLineDistance":
                                _ErrorCheckerMinimumLineDistance = double.Parse(reader.GetAttribute("value"));
                                break;

                            case "ErrorCheckerMaximumDistance":
                                _ErrorCheckerMaximumDistance = double.Parse(reader.GetAttribute("value"));
                                break;

                            case "ErrorCheckerLongSegmentCorrectionMode":
                                // The mode is matched by the name that Save wrote with ToString.
                                // An unrecognized name throws, and Load returns false.
                                _ErrorCheckerLongSegmentCorrectionMode = (LongSegmentCorrectionMode)Enum.Parse(typeof(LongSegmentCorrectionMode), reader.GetAttribute("value"));
                                break;

                            case "ErrorTypesToCheck":
                                // Enum.Parse also accepts a comma-separated list of names, which
                                // is what ToString writes when the value combines flags.
                                _ErrorTypesToCheck = (ErrorTypes)Enum.Parse(typeof(ErrorTypes), reader.GetAttribute("value"));
                                break;

                            case "MaximumErrorCount":
                                _MaximumErrorCount = int.Parse(reader.GetAttribute("value"));
                                break;

                            case "ErrorCheckerOnTheFly":
                                // bool.Parse accepts the "True" or "False" text written by Save,
                                // ignoring case.
                                _ErrorCheckerOnTheFly = bool.Parse(reader.GetAttribute("value"));
                                break;

                            case "AllowsDuplicateIds":
                                _AllowsDuplicateIds = bool.Parse(reader.GetAttribute("value"));
                                break;

                            #endregion Error Checker  
                        }
                    }
                    #endregion Read Setting Value
                }
                // The reader is closed only after the whole file has been read, so the file handle
                // stays open for the entire loop.
                reader.Close();
            }
            catch
            {
                // The reader may still be null if its constructor threw, hence the check before
                // closing it.
                if (reader != null)
                {
                    reader.Close();
                }
                return false;
            }
            // Needed because the cases above assign fields directly, so no setter has pushed the
            // loaded error-checker values yet.
            UpdatePreferences();
            return true;
        }

        /// <summary>
        /// Returns false if opening or writing the file throws. The pen is serialized before the
        /// try, so an exception there reaches the caller instead of returning false.
        /// </summary>
        internal static bool Save()
        {
            System.Xml.XmlTextWriter writer = null;

            // Serialize bin data
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            bf.Serialize(ms, _ErrorCheckerPen);
            // GetBuffer returns the stream's whole underlying array, which can be longer than the
            // bytes written. The extra trailing bytes are saved too and counted in DataLength, and
            // on load Deserialize reads only the bytes the object needs.
            var buffer = ms.GetBuffer();
            // The array from GetBuffer stays usable after the stream is closed.
            ms.Close();
            try
            {
                // Creates the file or overwrites an existing one, so a failure partway through can
                // leave a truncated file that a later Load rejects.
                writer = new System.Xml.XmlTextWriter(_SettingsFile, System.Text.Encoding.UTF8);
                writer.Formatting = System.Xml.Formatting.Indented;
                // Writes the XML declaration with standalone="yes".
                writer.WriteStartDocument(true);
                writer.WriteStartElement("EditorSettings");
                {
                    // Version
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "Version");
                    // Written for the file format only; Load skips this value.
                    writer.WriteAttributeString("value", _Version.ToString());
                    writer.WriteEndElement();

                    // SnapDistance
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "SnapDistance");
                    writer.WriteAttributeString("value", _SnapDistance.ToString());
                    writer.WriteEndElement();

                    #region Digitize pen

                    // DigitizePenWidth
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "DigitizePenWidth");
                    // Written with current-culture formatting, matching the Single.Parse in Load.
                    writer.WriteAttributeString("value", _DigitizePenWidth.ToString());
                    writer.WriteEndElement();

                    // DigitizePenColor
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "DigitizePenColor");
                    // Each channel is a byte written in decimal, so values are 0–255 and always
                    // pass the FromArgb range check on load.
                    writer.WriteAttributeString("a", _DigitizePenColor.A.ToString());
                    writer.WriteAttributeString("r", _DigitizePenColor.R.ToString());
                    writer.WriteAttributeString("g", _DigitizePenColor.G.ToString());
                    writer.WriteAttributeString("b", _DigitizePenColor.B.ToString());
                    writer.WriteEndElement();

                    #endregion Digitize pen

                    #region Snap pen

                    // SnapColorPoints
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "SnapColorPoints");
                    writer.WriteAttributeString("a", _SnapColorPoints.A.ToString());
                    writer.WriteAttributeString("r", _SnapColorPoints.R.ToString());
                    writer.WriteAttributeString("g", _SnapColorPoints.G.ToString());
                    writer.WriteAttributeString("b", _SnapColorPoints.B.ToString());
                    writer.WriteEndElement();

                    // SnapColorCrossings
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "SnapColorCrossings");
                    writer.WriteAttributeString("a", _SnapColorCrossings.A.ToString());
                    writer.WriteAttributeString("r", _SnapColorCrossings.R.ToString());
                    writer.WriteAttributeString("g", _SnapColorCrossings.G.ToString());
                    writer.WriteAttributeString("b", _SnapColorCrossings.B.ToString());
                    writer.WriteEndElement();

                    #endregion Snap pen

                    #region Error Checker

                    // Error Checker Pen
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "ErrorCheckerPen");
                    // Written before the content so that Load knows the buffer size before it
                    // decodes anything.
                    writer.WriteAttributeString("DataLength", buffer.Length.ToString());
                    // BinHex uses two hex characters per byte, so a 256-byte buffer becomes 512
                    // characters of element text.
                    writer.WriteBinHex(buffer, 0, buffer.Length);
                    writer.WriteEndElement();

                    // ErrorCheckerMinimumAngle
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "ErrorCheckerMinimumAngle");
                    writer.WriteAttributeString("value", _ErrorCheckerMinimumAngle.ToString());
                    writer.WriteEndElement();

                    // ErrorCheckerMinimumDistance
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "ErrorCheckerMinimumDistance");
                    writer.WriteAttributeString("value", _ErrorCheckerMinimumDistance.ToString());
                    writer.WriteEndElement();

                    // ErrorCheckerMinimumLineDistance
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "ErrorCheckerMinimumLineDistance");
                    writer.WriteAttributeString("value", _ErrorCheckerMinimumLineDistance.ToString());
                    writer.WriteEndElement();

                    // ErrorCheckerMaximumDistance
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "ErrorCheckerMaximumDistance");
                    writer.WriteAttributeString("value", _ErrorCheckerMaximumDistance.ToString());
                    writer.WriteEndElement();

                    // ErrorCheckerLongSegmentCorrectionMode
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "ErrorCheckerLongSegmentCorrectionMode");
                    writer.WriteAttributeString("value", _ErrorCheckerLongSegmentCorrectionMode.ToString());
                    writer.WriteEndElement();

                    // ErrorTypesToCheck
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "ErrorTypesToCheck");
                    writer.WriteAttributeString("value", _ErrorTypesToCheck.ToString());
                    writer.WriteEndElement();

                    // MaximumErrorCount
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "MaximumErrorCount");
                    writer.WriteAttributeString("value", _MaximumErrorCount.ToString());
                    writer.WriteEndElement();

                    // ErrorCheckerOnTheFly
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "ErrorCheckerOnTheFly");
                    // bool.ToString gives "True" or "False", which bool.Parse reads back.
                    writer.WriteAttributeString("value", _ErrorCheckerOnTheFly.ToString());
                    writer.WriteEndElement();

                    // AllowsDuplicateIds
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "AllowsDuplicateIds");
                    writer.WriteAttributeString("value", _AllowsDuplicateIds.ToString());
                    writer.WriteEndElement();

                    #endregion Error Checker
                }
                // Closes the EditorSettings root opened before the Setting elements.
                writer.WriteEndElement();
                writer.Close();
            }
            catch
            {
                // The writer may be null if the constructor threw, for example when the directory
                // cannot be written to.
                if (writer != null)
                {
                    writer.Close();
                }
                return false;
            }
            return true;
        }

        #endregion Serialization & Deserialization

        #region Private

        /// <summary>
        /// Copies every error-checker field into the facade's Preferences and assigns the object
        /// back through the Preferences setter. It does nothing when the facade is null. The chain
        /// from EditorManager.Instance down to InternalApplication is not checked, so any null
        /// there throws.
        /// </summary>
        private static void UpdatePreferences()
        {
            if (EditorManager.Instance.RegioApplication.InternalApplication.EditorFacade != null)
            {
                EditorPreferences preferences = EditorManager.Instance.RegioApplication.InternalApplication.EditorFacade.Preferences;
                // The pen is handed over as its description, not as the RgPen object.
                preferences.ErrorPen = _ErrorCheckerPen.GetDescription();
                preferences.MinimumAngle = _ErrorCheckerMinimumAngle;
                preferences.MinimumDistance = _ErrorCheckerMinimumDistance;
                preferences.MinimumLineEndDistance = _ErrorCheckerMinimumLineDistance;
                preferences.MaximumDistance = _ErrorCheckerMaximumDistance;
                // Loxodrome gives true; any other mode, including the Orthodrome default, gives
                // false.
                preferences.CorrectLargeDistanceFollowingLoxodrome = _ErrorCheckerLongSegmentCorrectionMode == LongSegmentCorrectionMode.Loxodrome;
                preferences.TestedErrorTypes = _ErrorTypesToCheck;
                preferences.MaximumErrorCount = _MaximumErrorCount;
                preferences.UpDateOnTheFly = _ErrorCheckerOnTheFly;
                preferences.AllowsDuplicateIds = _AllowsDuplicateIds;

                // Assigning back through the property is what hands the modified preferences to
                // the facade.
                EditorManager.Instance.RegioApplication.InternalApplication.EditorFacade.Preferences = preferences;
            }
        }

        /// <summary>
        /// Written into the file by Save and ignored by Load.
        /// </summary>
        private static int _Version = 1;
        /// <summary>
        /// Built by plain concatenation, so the user directory must end with a path separator for
        /// the file to land inside it.
        /// </summary>
        private static string _SettingsFile = RegioApplication.UserDirectory + "editor.config";
        /// <summary>
        /// The default lies inside [MinSnapDistance, MaxSnapDistance].
        /// </summary>
        private static int _SnapDistance = 10;

        #region Digitize pen

        private static float _DigitizePenWidth = 0.5f;
        private static System.Drawing.Color _DigitizePenColor = System.Drawing.Color.Blue;

        #endregion Digitize pen

        #region Snap pen

        private static System.Drawing.Color _SnapColorPoints = System.Drawing.Color.Red;
        private static System.Drawing.Color _SnapColorCrossings = System.Drawing.Color.Blue;

        #endregion Snap pen

        #region Error Checker

        /// <summary>
        /// Default red pen, kept until a setter or a successful Load replaces it.
        /// </summary>
        private static RgPen _ErrorCheckerPen = new RgPen(System.Drawing.Color.Red);
        private static double _ErrorCheckerMinimumAngle = 3.0;
        private static double _ErrorCheckerMinimumDistance = 0.001;     // ~110m
        private static double _ErrorCheckerMinimumLineDistance = 0.01;  // ~1km
        /// <summary>
        /// No check keeps this above the minimum distances; each value is passed to the facade as
        /// set.
        /// </summary>
        private static double _ErrorCheckerMaximumDistance = 10.0;
        private static LongSegmentCorrectionMode _ErrorCheckerLongSegmentCorrectionMode = LongSegmentCorrectionMode.Orthodrome;
        /// <summary>
        /// By default every error type is tested.
        /// </summary>
        private static ErrorTypes _ErrorTypesToCheck = ErrorTypes.All;
        private static int _MaximumErrorCount = 500;
        /// <summary>
        /// When true, the facade receives UpDateOnTheFly = true through UpdatePreferences.
        /// </summary>
        private static bool _ErrorCheckerOnTheFly = true;

        /// <summary>
        /// Defaults to false; Load and the setter can change it.
        /// </summary>
        private static bool _AllowsDuplicateIds = false;

        #endregion Error Checker

        #endregion Private
    }

    #endregion Settings class

}
