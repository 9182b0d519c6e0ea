/*
 * The constructor opens the file and writes the header at once; after that, each failed row takes
 * one Append call. The Append variant must match the header chosen from the same mode, geocode
 * type and layer type, because writeRow writes the position values in the given order without
 * checking their count. Close releases the file and may be called more than once.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Writes the rows a DataHandler run could not import or geocode to a semicolon-separated text
    /// file (DataHandler.ErrorFilePath): one column per imported source column, then, unless only
    /// the source data is wanted, the values that positioned the row and the reason it failed.
    /// </summary>
    internal class ErrorWriter
    {
        private StreamWriter _Writer;
        private bool _SaveOnlySourceData;

        public ErrorWriter(string fileName, ImportColumnMatching[] importColumnConfigs, DataTransferMode transferMode,
                           GeocodeType geocodeType, Api.LayerType layerType, bool saveOnlySourceData)
        {
            _SaveOnlySourceData = saveOnlySourceData;
            // false overwrites an existing file; text is written in the system's default encoding.
            _Writer = new StreamWriter(fileName, false, Encoding.Default);

            StringBuilder header = new StringBuilder();
            for (int i = 0; i < importColumnConfigs.Length; i++)
            {
                if (i > 0)
                    header.Append(';');
                header.Append(quote(importColumnConfigs[i].SourceColumnName));
            }
            if (!_SaveOnlySourceData)
            {
                // The position columns follow what the run matched on: the match value in an
                // import, else the geocode input, once per end for lines.
                string[] position;
                // A match column serves both imports and match geocoding; coordinates give X and
                // Y, and any other geocode type gives the three address parts.
                if (transferMode == DataTransferMode.Import || geocodeType == GeocodeType.Match)
                    position = new string[] { "Match" };
                else if (geocodeType == GeocodeType.Coordinates)
                    position = new string[] { "X", "Y" };
                else
                    position = new string[] { "Zip", "City", "Street" };
                // Only line geocoding doubles the columns, e.g. coordinates on a line layer give
                // XStart;YStart;XEnd;YEnd, while points keep plain X;Y through the empty suffix.
                string[] ends = (transferMode == DataTransferMode.Geocode && layerType == Api.LayerType.Line)
                    ? new string[] { "Start", "End" } : new string[] { "" };
                foreach (string end in ends)
                    foreach (string name in position)
                        header.Append(';').Append(quote(name + end));
                header.Append(';').Append(quote("Error"));
            }
            _Writer.WriteLine(header.ToString());
        }

        public void AppendPointMatch(object[] values, object match, LayerImportResult result)
        {
            writeRow(values, result, match);
        }

        public void AppendLineMatch(object[] values, object startMatch, object endMatch, LayerImportResult result)
        {
            writeRow(values, result, startMatch, endMatch);
        }

        public void AppendPointCoordinates(object[] values, object x, object y, LayerImportResult result)
        {
            writeRow(values, result, x, y);
        }

        public void AppendLineCoordinates(object[] values, object startX, object startY, object endX, object endY, LayerImportResult result)
        {
            writeRow(values, result, startX, startY, endX, endY);
        }

        public void AppendPointAddress(object[] values, object zip, object city, object street, LayerImportResult result)
        {
            writeRow(values, result, zip, city, street);
        }

        public void AppendLineAddress(object[] values, object startZip, object startCity, object startStreet,
                                      object endZip, object endCity, object endStreet, LayerImportResult result)
        {
            writeRow(values, result, startZip, startCity, startStreet, endZip, endCity, endStreet);
        }

        public void Close()
        {
            if (_Writer != null)
            {
                _Writer.Close();
                // Clearing the field makes a second Close do nothing.
                _Writer = null;
            }
        }

        private void writeRow(object[] values, LayerImportResult result, params object[] position)
        {
            StringBuilder line = new StringBuilder();
            // The source values come first, one per imported column, so values must have the
            // length and order of the importColumnConfigs given to the constructor.
            for (int i = 0; i < values.Length; i++)
            {
                if (i > 0)
                    line.Append(';');
                line.Append(quote(values[i]));
            }
            // When only source data is wanted, rows stop after the source columns, as the header
            // does.
            if (!_SaveOnlySourceData)
            {
                foreach (object value in position)
                    line.Append(';').Append(quote(value));
                // The error column holds the name of the result's ResultType value.
                line.Append(';').Append(quote(result.ResultType.ToString()));
            }
            _Writer.WriteLine(line.ToString());
        }

        private static string quote(object value)
        {
            if (value == null || value is DBNull)
                return "";
            // Values are written as the current culture shows them, e.g. 1.5 becomes 1,5 under a
            // German culture.
            string text = Convert.ToString(value, CultureInfo.CurrentCulture);
            // A value holding a semicolon, quote or line break is enclosed in quotes with its
            // inner quotes doubled, e.g. a;"b becomes "a;""b".
            if (text.IndexOfAny(new char[] { ';', '"', '\r', '\n' }) >= 0)
                return "\"" + text.Replace("\"", "\"\"") + "\"";
            return text;
        }
    }
}
