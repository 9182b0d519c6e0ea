/*
 * Reads text from the Windows clipboard and serves it as a text data source. GetClipboardData
 * splits the clipboard text into lines, GetPreviewLines copies up to ten of them for preview, and
 * GetData yields each line split into fields. Settings are written to and read from an XML string
 * inside a ClipboardDataSource element. InitializeFromSettings first re-reads the clipboard
 * through InitDataSource and then applies the stored encoding, separator, header flag and column
 * types. The lines and their hash are cached on the instance, so GetData returns only what the
 * last clipboard read stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api.Import
{
    public class ClipboardDataSource : TextDataSource
    {
        /// <summary>
        /// Starts empty, so GetData yields nothing before the first clipboard read.
        /// </summary>
        string[] _ClipboardLines = new string[0];

        /// <summary>
        /// Liefert die Datensätze vom Clipboard.
        /// </summary>
        public override IEnumerable<object[]> GetData()
        {
            for (var line = 0; line < _ClipboardLines.Length; line++)
            {
                // The header row is skipped only when it is flagged, so it never appears as a
                // record.
                if (FirstLineIsColumnHeader && line == 0) continue;

                // Every remaining line becomes one record, with no cap like the ten-line preview.
                yield return SplitLine(_ClipboardLines[line]);
            }
        }

        /// <summary>
        /// Liefert den Anzeigenamen dieser Klasse.
        /// </summary>
        public override string Name
        {
            get { return RegioApplication.StringTable.Get("Clipboard"); }
        }

        /// <summary>
        /// Liest Daten aus dem Clipboard.
        /// </summary>
        private void GetClipboardData()
        {
            var clipboard = Clipboard.GetDataObject();
            // Without a text format on the clipboard, the cached lines and hash keep their
            // previous values.
            if (clipboard.GetDataPresent(DataFormats.Text))
            {
                var text = ((string)clipboard.GetData("System.String", true));
                // The text is turned into bytes with the system default encoding and decoded again
                // with the configured Encoding, which reinterprets its characters; this step is
                // skipped when both encodings are equal.
                if (!Encoding.Equals(System.Text.Encoding.Default))
                {
                    text = Encoding.GetString(System.Text.Encoding.Default.GetBytes(text));
                }
                int newHash = text.GetHashCode();
                // The cached lines are replaced only when the hash of the new text differs from
                // the stored one.
                if (newHash != _ClipboardHashcode)
                {
                    _ClipboardHashcode = newHash;
                    // Splitting on both '\n' and '\r' and dropping empty entries turns
                    // "a\r\nb\r\n" into ["a", "b"]; blank lines vanish as well.
                    string[] lines = text.Split(new char[] { '\n', '\r' },
                        StringSplitOptions.RemoveEmptyEntries);
                    _ClipboardLines = lines;
                }
            }
        }

        /// <summary>
        /// Gibt die Einstellungen dieses ClipboardDataSource als XML-String zurück.
        /// </summary>
        public override string GetSettings()
        {
            using (var sw = new System.IO.StringWriter())
            {
                // The XmlWriter is disposed before sw.ToString runs, so its buffered output has
                // been flushed into the StringWriter.
                using (XmlWriter w = XmlWriter.Create(sw))
                {
                    w.WriteStartElement("ClipboardDataSource");
                    w.WriteAttributeString("version", "1.0");

                    WriteSettings(w);

                    w.WriteEndElement();
                }

                return sw.ToString();
            }
        }

        /// <summary>
        /// Builds the same XML envelope from explicit values, without needing an instance.
        /// </summary>
        public static string GetSettings(Encoding encoding, bool useFixedWidth, char textMarker, char separator,
            bool firstLineIsColumnHeader, SortedList columnIndices, string[] columnHeaders, LayerColumnType[] columnTypes,
            NumberFormatInfo[] numberFormats)
        {
            using (var sw = new System.IO.StringWriter())
            {
                using (XmlWriter w = XmlWriter.Create(sw))
                {
                    w.WriteStartElement("ClipboardDataSource");
                    w.WriteAttributeString("version", "1.0");

                    WriteSettings(w, encoding, useFixedWidth, textMarker, separator, firstLineIsColumnHeader, columnIndices,
                        columnHeaders, columnTypes, numberFormats);

                    w.WriteEndElement();
                }

                return sw.ToString();
            }
        }

        public override bool InitializeFromSettings(string settings, out string errorMessage)
        {
            // These defaults remain in effect when the settings contain no Settings element.
            errorMessage = "";
            string encoding = "";
            bool useFixedWidth = false;
            char textMarker = '"';
            char separator = '\t';
            bool firstLineIsColumnHeader = true;
            SortedList columnIndices = new SortedList();
            string[] columnHeaders = new string[0];
            var numberFormats = new List<NumberFormatInfo>();
            var colTypes = new List<ColumnType>();

            using (var sr = new System.IO.StringReader(settings))
            {
                using (var reader = new XmlTextReader(sr))
                {
                    var endLoop = false;
                    while (reader.Read())
                    {
                        if (endLoop) break;

                        switch (reader.Name)
                        {
                            case "ClipboardDataSource":
                                // End tags report the same Name, so IsStartElement filters them
                                // out before the element is handled.
                                if (!reader.IsStartElement()) continue;
                                reader.GetAttribute("version");
                                break;
                            case "Settings":
                                if (!reader.IsStartElement()) continue;

                                ReadSettings(reader, out encoding, out useFixedWidth, out textMarker, out separator,
                                    out firstLineIsColumnHeader, out columnIndices, out columnHeaders, out numberFormats,
                                    out colTypes);

                                break;
                        }
                    }
                }
            }
            // InitDataSource re-reads the clipboard and resets the encoding and header flag, so it
            // must run before the stored values are assigned, or it would overwrite them.
            if (!InitDataSource()) return false;

            ColumnHeaders = columnHeaders;
            ColumnIndices = columnIndices;
            Encoding = Encoding.GetEncoding(encoding);
            FirstLineIsColumnHeader = firstLineIsColumnHeader;
            Separator = separator;
            TextMarker = textMarker;
            UseFixedWidth = useFixedWidth;

            // Types are applied by position: columns beyond the stored list keep the types set by
            // InitializeSchema, and extra entries are ignored.
            for (var i = 0; i < Schema.Length; i++)
            {
                if (colTypes.Count > i)
                    Schema[i].Type = colTypes[i];

                // A number format is assigned only when the column's type is a defined ColumnType
                // value.
                if (numberFormats.Count > i && Enum.IsDefined(typeof(ColumnType), Schema[i].Type))
                    Schema[i].NumberFormat = numberFormats[i];
            }
            return true;
        }

        public bool InitDataSource()
        {
            // The clipboard is read here before the encoding is set, so decoding uses whatever
            // Encoding was in effect beforehand.
            GetPreviewLines();
            Encoding = System.Text.Encoding.GetEncoding(1252);
            FirstLineIsColumnHeader = true;

            InitializeSeparator();
            InitializeSchema();

            return true;
        }

        internal override void GetPreviewLines()
        {
            GetClipboardData();

            _PreviewLines.Clear();
            if (_ClipboardLines != null)
            {
                // At most ten lines are copied; for 25 clipboard lines, indices 0 to 9 are used.
                for (var i = 0; i < Math.Min(_ClipboardLines.Length, 10); i++)
                {
                    _PreviewLines.Add(_ClipboardLines[i]);
                }
            }
        }

        /// <summary>
        /// Hash of the last clipboard text that was stored; it starts at 0.
        /// </summary>
        int _ClipboardHashcode;
    }
}
