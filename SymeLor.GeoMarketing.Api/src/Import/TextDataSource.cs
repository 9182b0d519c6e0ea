/*
 * Turns a delimited or fixed-width text file into import records and a guessed column schema, and
 * saves and restores its settings as XML. Opening a file through InitDataSource reads up to ten
 * non-empty preview lines, picks a separator from them and builds the schema. Every later setting
 * change goes through Changed, which rebuilds the schema from that same preview and rereads the
 * file only when the encoding changes. SplitLine is where a line becomes values, for separator
 * guessing, type guessing, the importer's special columns and GetData alike. GetSettings and
 * InitializeFromSettings carry the settings, with per-column types and number formats, through a
 * Settings element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api.Import
{
    /// <summary>
    /// Reads a text file as import data: values split by a separator (with a text marker around
    /// values that hold it) or at fixed column positions. The first ten lines are the preview the
    /// separator and the column types are guessed from.
    /// </summary>
    public class TextDataSource : IImportDataSource, IInitializableDataSource
    {
        /// <summary>
        /// Holds at most ten non-empty lines from the start of the file, the header line included
        /// when there is one; the separator, schema and special columns are derived from it, not
        /// from the whole file.
        /// </summary>
        internal List<string> _PreviewLines = new List<string>();
        string _SourceFile = "";
        /// <summary>
        /// Replaced wholesale by InitializeSchema, so types or formats put into its elements are
        /// lost on the next settings change or file open.
        /// </summary>
        SourceColumnDescription[] _Schema = new SourceColumnDescription[0];
        /// <summary>
        /// Windows-1252 until stored settings or the Encoding property say otherwise; both the
        /// preview and GetData decode with it.
        /// </summary>
        Encoding _Encoding = System.Text.Encoding.GetEncoding(1252);
        bool _FirstLineIsColumnHeader = true;
        char _Separator = ';';
        char _TextMarker = '"';
        bool _UseFixedWidth;
        /// <summary>
        /// Only the keys are used when splitting: each is converted to an int start position, and
        /// the SortedList keeps them ascending.
        /// </summary>
        SortedList _ColumnIndices = new SortedList();
        string[] _ColumnHeaders = new string[0];

        #region settings
        /// <summary>Gets or sets the encoding of the text.</summary>
        public Encoding Encoding
        {
            get { return _Encoding; }
            // The encoding changes how the bytes become lines, so it is the one setting that
            // rereads the preview before the schema is rebuilt.
            set { _Encoding = value; Changed(true); }
        }

        /// <summary>Gets or sets whether the first line names the columns.</summary>
        public bool FirstLineIsColumnHeader
        {
            get { return _FirstLineIsColumnHeader; }
            // Rebuilds the schema from the existing preview: the first preview line then supplies
            // names instead of data and is left out of type guessing, or the reverse.
            set { _FirstLineIsColumnHeader = value; Changed(false); }
        }

        /// <summary>Gets or sets the character between values.</summary>
        public char Separator
        {
            get { return _Separator; }
            set { _Separator = value; Changed(false); }
        }

        /// <summary>Gets or sets the character around values that hold the separator.</summary>
        public char TextMarker
        {
            get { return _TextMarker; }
            set { _TextMarker = value; Changed(false); }
        }

        /// <summary>Gets or sets whether values stand at fixed positions instead of between separators.</summary>
        public bool UseFixedWidth
        {
            get { return _UseFixedWidth; }
            set { _UseFixedWidth = value; Changed(false); }
        }

        /// <summary>Gets or sets the start positions of the columns for fixed widths (keys are the positions).</summary>
        public SortedList ColumnIndices
        {
            get { return _ColumnIndices; }
            // Null becomes an empty list, which SplitLine treats as a single column starting at
            // position zero.
            set { _ColumnIndices = value == null ? new SortedList() : value; Changed(false); }
        }

        /// <summary>Gets or sets the column names used when the first line names no columns.</summary>
        public string[] ColumnHeaders
        {
            get { return _ColumnHeaders; }
            // Null becomes an empty array; columns past its length fall back to numbered names.
            set { _ColumnHeaders = value == null ? new string[0] : value; Changed(false); }
        }

        /// <summary>Gets the file that is read.</summary>
        public string SourceFile
        {
            get { return _SourceFile; }
        }

        /// <summary>
        /// Brackets each change with BeforeChange and AfterChange so listeners see the schema
        /// before and after; the schema is rebuilt from scratch every time, so column types set
        /// through Schema are replaced by fresh guesses.
        /// </summary>
        void Changed(bool reread)
        {
            if (BeforeChange != null)
                BeforeChange(this, EventArgs.Empty);
            if (reread)
                GetPreviewLines();
            InitializeSchema();
            if (AfterChange != null)
                AfterChange(this, EventArgs.Empty);
        }
        #endregion

        #region IImportDataSource
        public virtual string Name
        {
            // Only the file name part; an empty string while no file is open.
            get { return Path.GetFileName(_SourceFile); }
        }

        public SourceColumnDescription[] Schema
        {
            get { return _Schema; }
            set
            {
                // The importer reads the schema (types, number formats) when it reads the data: a
                // changed schema lets it read again.
                if (BeforeChange != null)
                    BeforeChange(this, EventArgs.Empty);
                _Schema = value;
                if (AfterChange != null)
                    AfterChange(this, EventArgs.Empty);
            }
        }

        public bool SupportsRawDataPreview
        {
            get { return true; }
        }

        public string[] RawDataPreview
        {
            // A new array on each call, so callers cannot change the preview through it.
            get { return _PreviewLines.ToArray(); }
        }

        public event EventHandler BeforeChange;

        public event EventHandler AfterChange;

        /// <summary>
        /// Returns the records of the file, each split into its values.
        /// </summary>
        public virtual IEnumerable<object[]> GetData()
        {
            // As an iterator this runs only when enumerated: the file opens on the first MoveNext
            // and closes when enumeration ends or the enumerator is disposed, and every
            // enumeration reads the file again from the start.
            using (StreamReader reader = new StreamReader(_SourceFile, _Encoding))
            {
                string line;
                bool first = true;
                while ((line = reader.ReadLine()) != null)
                {
                    // Only the very first line read is dropped as header, even when it is empty;
                    // later empty lines are skipped without producing a record.
                    if (first && _FirstLineIsColumnHeader)
                    {
                        first = false;
                        continue;
                    }
                    first = false;
                    if (line.Length == 0)
                        continue;
                    // Splits with the settings current at the moment each line is read.
                    yield return SplitLine(line);
                }
            }
        }

        /// <summary>
        /// Gives the settings of this source as an XML string.
        /// </summary>
        public virtual string GetSettings()
        {
            using (var sw = new StringWriter())
            {
                // The XmlWriter is disposed before sw.ToString so its buffered output has been
                // flushed into the StringWriter.
                using (XmlWriter w = XmlWriter.Create(sw))
                {
                    w.WriteStartElement("TextDataSource");
                    w.WriteAttributeString("version", "1.0");
                    w.WriteAttributeString("file", _SourceFile);
                    // Adds the Settings element inside TextDataSource, the layout
                    // InitializeFromSettings looks for.
                    WriteSettings(w);
                    w.WriteEndElement();
                }
                return sw.ToString();
            }
        }

        /// <summary>
        /// Gives the settings for a file as an XML string, without reading the file.
        /// </summary>
        public static string GetSettings(string fileName, Encoding encoding, bool useFixedWidth, char textMarker, char separator,
            bool firstLineIsColumnHeader, SortedList columnIndices, string[] columnHeaders, LayerColumnType[] columnTypes,
            NumberFormatInfo[] numberFormats)
        {
            // Produces the same layout as the instance overload, so its output can be handed to
            // InitializeFromSettings.
            using (var sw = new StringWriter())
            {
                using (XmlWriter w = XmlWriter.Create(sw))
                {
                    w.WriteStartElement("TextDataSource");
                    w.WriteAttributeString("version", "1.0");
                    w.WriteAttributeString("file", fileName);
                    WriteSettings(w, encoding, useFixedWidth, textMarker, separator, firstLineIsColumnHeader, columnIndices,
                        columnHeaders, columnTypes, numberFormats);
                    w.WriteEndElement();
                }
                return sw.ToString();
            }
        }

        /// <summary>
        /// Opens the file of the settings and applies them. The column types and number formats
        /// stored are matched to the columns found, by position.
        /// </summary>
        public virtual bool InitializeFromSettings(string settings, out string errorMessage)
        {
            // Defaults for a settings string without a Settings element; a missing file attribute
            // leaves the name null or empty, and InitDataSource then fails with
            // ErrorIllegalFileName.
            string file = "";
            string encoding = "";
            bool useFixedWidth = false;
            char textMarker = '"';
            char separator = ';';
            bool firstLineIsColumnHeader = true;
            SortedList columnIndices = new SortedList();
            string[] columnHeaders = new string[0];
            List<NumberFormatInfo> numberFormats = new List<NumberFormatInfo>();
            List<ColumnType> colTypes = new List<ColumnType>();

            using (var sr = new StringReader(settings))
            using (var reader = new XmlTextReader(sr))
            {
                while (reader.Read())
                {
                    // Only start elements matter; ReadSettings walks the Settings element's
                    // children itself and stops at its end tag, so this loop carries on after it.
                    if (!reader.IsStartElement())
                        continue;
                    if (reader.Name == "TextDataSource")
                        file = reader.GetAttribute("file");
                    else if (reader.Name == "Settings")
                        ReadSettings(reader, out encoding, out useFixedWidth, out textMarker, out separator,
                            out firstLineIsColumnHeader, out columnIndices, out columnHeaders, out numberFormats, out colTypes);
                }
            }
            // Opening the file first guesses a separator and schema and sets the header flag to
            // true; the stored values below then overwrite those guesses.
            if (!InitDataSource(file, out errorMessage))
                return false;

            // Fields are set directly rather than through the properties, so no BeforeChange or
            // AfterChange is raised and the schema is rebuilt only once.
            _ColumnHeaders = columnHeaders;
            _ColumnIndices = columnIndices;
            _Encoding = System.Text.Encoding.GetEncoding(encoding);
            _FirstLineIsColumnHeader = firstLineIsColumnHeader;
            _Separator = separator;
            _TextMarker = textMarker;
            _UseFixedWidth = useFixedWidth;
            // Read again because the stored encoding may differ from the one the file was opened
            // with.
            GetPreviewLines();
            InitializeSchema();
            // Matching is by position: stored entries past the last column are ignored, and
            // columns past the stored entries keep their guessed type and current-culture format.
            // Example: three stored types and four columns leave column 4 as guessed.
            for (var i = 0; i < _Schema.Length; i++)
            {
                if (colTypes.Count > i)
                    _Schema[i].Type = colTypes[i];
                if (numberFormats.Count > i)
                    _Schema[i].NumberFormat = numberFormats[i];
            }
            return true;
        }
        #endregion

        #region reading the file
        /// <summary>
        /// Opens a file and guesses separator and columns from its first lines. On failure
        /// errorCode is "ErrorIllegalFileName" or "ErrorFileNotFound".
        /// </summary>
        public bool InitDataSource(string fileName, out string errorCode)
        {
            errorCode = "";
            // Only the characters of the name are checked here; File.Exists below decides whether
            // the file is there.
            if (String.IsNullOrEmpty(fileName) || fileName.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                errorCode = "ErrorIllegalFileName";
                return false;
            }
            if (!File.Exists(fileName))
            {
                errorCode = "ErrorFileNotFound";
                return false;
            }
            // Set only after both checks pass, so a failed call leaves the previous file and
            // preview in place.
            _SourceFile = fileName;
            // Reset so the guesses treat the first line as a header; other settings such as
            // UseFixedWidth and ColumnIndices are kept.
            _FirstLineIsColumnHeader = true;
            GetPreviewLines();
            // The order matters: the separator is guessed from the preview, and the schema is then
            // split with that separator.
            InitializeSeparator();
            InitializeSchema();
            return true;
        }

        /// <summary>
        /// Reads the first ten lines (the header included) into the preview.
        /// </summary>
        internal virtual void GetPreviewLines()
        {
            _PreviewLines.Clear();
            // Without a file the preview stays empty, and the schema built from it has no columns.
            if (!File.Exists(_SourceFile))
                return;
            using (StreamReader reader = new StreamReader(_SourceFile, _Encoding))
            {
                string line;
                // Count is tested before ReadLine, so nothing past the tenth kept line is read;
                // empty lines are not counted, so more than ten physical lines may be read.
                while (_PreviewLines.Count < 10 && (line = reader.ReadLine()) != null)
                {
                    if (line.Length > 0)
                        _PreviewLines.Add(line);
                }
            }
        }

        /// <summary>
        /// Takes as separator the candidate (tab, semicolon, comma, pipe) that splits the preview
        /// lines most evenly into the most values.
        /// </summary>
        protected void InitializeSeparator()
        {
            // Candidates are tried in this order, and a later one replaces the choice only with a
            // strictly greater score, so ties go to the earlier candidate.
            char[] candidates = new char[] { '\t', ';', ',', '|' };
            int best = -1;
            foreach (char candidate in candidates)
            {
                // A candidate scores the fewest values it gives on any preview line. Example: for
                // lines a;b;c and d;e,f the semicolon scores 2 and the comma 1, so the semicolon
                // wins.
                int min = int.MaxValue;
                foreach (string line in _PreviewLines)
                    min = Math.Min(min, SplitLine(line, candidate).Length);
                // A score of 1 means some line is not split at all; when no candidate scores above
                // 1, or the preview is empty, the current separator is kept.
                if (_PreviewLines.Count > 0 && min > 1 && min > best)
                {
                    best = min;
                    _Separator = candidate;
                }
            }
        }

        /// <summary>
        /// Builds the columns from the preview: names from the header line (or ColumnHeaders,
        /// else "Column 1", ...), types from the values: integer, floating point, else text.
        /// </summary>
        protected void InitializeSchema()
        {
            // Splits with the current settings, fixed width included, so the column count follows
            // the mode in use.
            List<object[]> rows = new List<object[]>();
            foreach (string line in _PreviewLines)
                rows.Add(SplitLine(line));
            int count = 0;
            // The widest row sets the column count, so a line with an extra value adds a column
            // that the other rows leave empty.
            foreach (object[] row in rows)
                count = Math.Max(count, row.Length);
            SourceColumnDescription[] schema = new SourceColumnDescription[count];
            for (int i = 0; i < count; i++)
            {
                SourceColumnDescription column = new SourceColumnDescription();
                column.Index = i;
                column.ID = i;
                // The header cell is used only when it is not empty; an empty one falls through to
                // ColumnHeaders or a numbered name. Example: header a;;c with no ColumnHeaders
                // gives a, Column 2, c.
                if (_FirstLineIsColumnHeader && rows.Count > 0 && i < rows[0].Length && ((string)rows[0][i]).Length > 0)
                    column.Name = (string)rows[0][i];
                else if (i < _ColumnHeaders.Length)
                    column.Name = _ColumnHeaders[i];
                else
                    column.Name = "Column " + (i + 1);
                // Each column gets its own copy of the current culture's format, so editing one
                // column leaves the others and the culture untouched; type guessing parses with
                // it, so its result depends on the current culture.
                column.NumberFormat = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
                column.Type = GuessType(rows, i, column.NumberFormat);
                // A text does not tell its decimals: -1 lets the importer take them from the values.
                column.Decimals = -1;
                schema[i] = column;
            }
            _Schema = schema;
        }

        ColumnType GuessType(List<object[]> rows, int index, NumberFormatInfo format)
        {
            bool allInteger = true, allNumeric = true, any = false;
            // The header row is skipped when there is one, and cells missing from short rows or
            // blank after trimming count for nothing.
            for (int r = _FirstLineIsColumnHeader ? 1 : 0; r < rows.Count; r++)
            {
                if (index >= rows[r].Length)
                    continue;
                string value = ((string)rows[r][index]).Trim();
                if (value.Length == 0)
                    continue;
                any = true;
                int i;
                double d;
                // Integer style allows a sign and surrounding white space but no group separator,
                // and the value must fit in an int, so 3000000000 fails here yet can still parse
                // as floating point below.
                if (!int.TryParse(value, NumberStyles.Integer, format, out i))
                    allInteger = false;
                if (!double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, format, out d))
                    allNumeric = false;
            }
            // A column without any non-blank value is text. Example: 12 and -3 give Integer, 12
            // and 3.5 with a point as decimal separator give FloatingPoint, and 12 and abc give
            // String.
            if (!any)
                return ColumnType.String;
            if (allInteger)
                return ColumnType.Integer;
            return allNumeric ? ColumnType.FloatingPoint : ColumnType.String;
        }

        /// <summary>Splits a line into its values with the current settings.</summary>
        protected object[] SplitLine(string line)
        {
            if (_UseFixedWidth)
            {
                List<object> values = new List<object>();
                List<int> starts = new List<int>();
                // Keys arrive ascending from the SortedList, so each start and the next one bound
                // a column.
                foreach (object key in _ColumnIndices.Keys)
                    starts.Add(Convert.ToInt32(key));
                // A start of zero is added when missing, so text before the first given position
                // becomes its own column. Example: keys 5 and 12 on a 16-character line give
                // starts 0, 5, 12 and the characters 0-4, 5-11 and 12-15.
                if (starts.Count == 0 || starts[0] != 0)
                    starts.Insert(0, 0);
                for (int i = 0; i < starts.Count; i++)
                {
                    // Both bounds are clamped to the line length, so a short line yields empty
                    // values for columns it does not reach instead of throwing; every value is
                    // trimmed.
                    int start = Math.Min(starts[i], line.Length);
                    int end = i + 1 < starts.Count ? Math.Min(starts[i + 1], line.Length) : line.Length;
                    values.Add(line.Substring(start, Math.Max(0, end - start)).Trim());
                }
                return values.ToArray();
            }
            return SplitLine(line, _Separator);
        }

        /// <summary>
        /// Walks the line once, tracking whether it is inside marked text, where separators stay
        /// part of the value. Example: with ; and a double quote as marker, a;"b;c";"say ""hi"""
        /// gives a, b;c and say "hi".
        /// </summary>
        object[] SplitLine(string line, char separator)
        {
            List<object> values = new List<object>();
            StringBuilder current = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                // The marker test comes first, so a separator equal to the marker is never treated
                // as a separator.
                char c = line[i];
                // a space as text marker stands for none (the import wizard's "None")
                if (c == _TextMarker && _TextMarker != ' ')
                {
                    // A doubled marker inside a marked value stands for the marker itself.
                    if (quoted && i + 1 < line.Length && line[i + 1] == _TextMarker)
                    {
                        current.Append(c);
                        i++;
                    }
                    else
                    {
                        // A single marker opens or closes marked text and is dropped; one in the
                        // middle of a value toggles as well.
                        quoted = !quoted;
                    }
                }
                else if (c == separator && !quoted)
                {
                    // Clearing the builder lets the next value reuse it.
                    values.Add(current.ToString());
                    current.Length = 0;
                }
                else
                {
                    current.Append(c);
                }
            }
            // The last value is added after the loop, so every line gives at least one value and a
            // trailing separator gives an empty last value.
            values.Add(current.ToString());
            return values.ToArray();
        }
        #endregion

        #region settings as XML
        /// <summary>Writes the current settings as a Settings element.</summary>
        protected void WriteSettings(XmlWriter w)
        {
            LayerColumnType[] types = new LayerColumnType[_Schema.Length];
            NumberFormatInfo[] formats = new NumberFormatInfo[_Schema.Length];
            for (int i = 0; i < _Schema.Length; i++)
            {
                // Converted to API types so this overload can pass them to the static writer,
                // which converts them back to the shared enum.
                types[i] = ApiTools.ToApiColumnType(_Schema[i].Type);
                formats[i] = _Schema[i].NumberFormat;
            }
            WriteSettings(w, _Encoding, _UseFixedWidth, _TextMarker, _Separator, _FirstLineIsColumnHeader, _ColumnIndices, _ColumnHeaders, types, formats);
        }

        /// <summary>Writes settings as a Settings element.</summary>
        protected static void WriteSettings(XmlWriter w, Encoding encoding, bool useFixedWidth, char textMarker, char separator,
            bool firstLineIsColumnHeader, SortedList columnIndices, string[] columnHeaders, LayerColumnType[] columnTypes,
            NumberFormatInfo[] numberFormats)
        {
            w.WriteStartElement("Settings");
            // WebName gives a name that Encoding.GetEncoding accepts when the settings are read
            // back.
            w.WriteAttributeString("encoding", encoding.WebName);
            w.WriteAttributeString("fixedWidth", useFixedWidth.ToString());
            // Characters are written as integer codes, so a tab or another control character
            // survives the XML attribute; ReadSettings casts them back.
            w.WriteAttributeString("textMarker", ((int)textMarker).ToString(CultureInfo.InvariantCulture));
            w.WriteAttributeString("separator", ((int)separator).ToString(CultureInfo.InvariantCulture));
            w.WriteAttributeString("firstLineIsColumnHeader", firstLineIsColumnHeader.ToString());
            if (columnIndices != null)
            {
                foreach (object key in columnIndices.Keys)
                {
                    w.WriteStartElement("ColumnIndex");
                    // Only the keys are written; ReadSettings stores each one as both key and
                    // value.
                    w.WriteAttributeString("value", Convert.ToString(key, CultureInfo.InvariantCulture));
                    w.WriteEndElement();
                }
            }
            if (columnHeaders != null)
            {
                foreach (string header in columnHeaders)
                {
                    w.WriteStartElement("ColumnHeader");
                    w.WriteAttributeString("value", header);
                    w.WriteEndElement();
                }
            }
            // One Column element per type, in column order; the format attributes are left out
            // when no format exists at that position, and ReadSettings then keeps the invariant
            // separators.
            for (int i = 0; columnTypes != null && i < columnTypes.Length; i++)
            {
                w.WriteStartElement("Column");
                // Stored as the integer of the shared ColumnType, the enum ReadSettings casts back
                // to.
                w.WriteAttributeString("type", ((int)ApiTools.ToSharedColumnType(columnTypes[i])).ToString(CultureInfo.InvariantCulture));
                NumberFormatInfo format = numberFormats != null && i < numberFormats.Length ? numberFormats[i] : null;
                if (format != null)
                {
                    w.WriteAttributeString("decimalSeparator", format.NumberDecimalSeparator);
                    w.WriteAttributeString("groupSeparator", format.NumberGroupSeparator);
                }
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        /// <summary>Reads a Settings element written by WriteSettings; the reader stands on it.</summary>
        protected static void ReadSettings(XmlReader reader, out string encoding, out bool useFixedWidth, out char textMarker,
            out char separator, out bool firstLineIsColumnHeader, out SortedList columnIndices, out string[] columnHeaders,
            out List<NumberFormatInfo> numberFormats, out List<ColumnType> columnTypes)
        {
            // These five attributes are parsed without fallbacks; WriteSettings writes all five on
            // every Settings element.
            encoding = reader.GetAttribute("encoding");
            useFixedWidth = bool.Parse(reader.GetAttribute("fixedWidth"));
            textMarker = (char)int.Parse(reader.GetAttribute("textMarker"), CultureInfo.InvariantCulture);
            separator = (char)int.Parse(reader.GetAttribute("separator"), CultureInfo.InvariantCulture);
            firstLineIsColumnHeader = bool.Parse(reader.GetAttribute("firstLineIsColumnHeader"));
            columnIndices = new SortedList();
            List<string> headers = new List<string>();
            numberFormats = new List<NumberFormatInfo>();
            columnTypes = new List<ColumnType>();
            // An empty Settings element has no children and no end tag, so the method returns
            // before reading and the reader stays on it.
            if (reader.IsEmptyElement)
            {
                columnHeaders = headers.ToArray();
                return;
            }
            // Children are read until the depth falls back to the Settings level, which happens at
            // its end tag.
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (!reader.IsStartElement())
                    continue;
                switch (reader.Name)
                {
                    case "ColumnIndex":
                        int position = int.Parse(reader.GetAttribute("value"), CultureInfo.InvariantCulture);
                        // Setting through the indexer replaces a repeated position instead of
                        // throwing.
                        columnIndices[position] = position;
                        break;
                    case "ColumnHeader":
                        headers.Add(reader.GetAttribute("value"));
                        break;
                    case "Column":
                        columnTypes.Add((ColumnType)int.Parse(reader.GetAttribute("type"), CultureInfo.InvariantCulture));
                        // Starts from the invariant format, not the current culture, and replaces
                        // only the separators that were written.
                        NumberFormatInfo format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
                        if (reader.GetAttribute("decimalSeparator") != null)
                            format.NumberDecimalSeparator = reader.GetAttribute("decimalSeparator");
                        if (reader.GetAttribute("groupSeparator") != null)
                            format.NumberGroupSeparator = reader.GetAttribute("groupSeparator");
                        numberFormats.Add(format);
                        break;
                }
            }
            columnHeaders = headers.ToArray();
        }
        #endregion

        /// <summary>
        /// Lets the importer choose its special columns from the preview.
        /// </summary>
        public void Initialize(DataImporter importer, Layer activeLayer)
        {
            // The preview rows, header included, are split with the same settings that built the
            // schema, so their cells line up with the schema's columns.
            List<string[]> rows = new List<string[]>();
            foreach (string line in _PreviewLines)
                rows.Add(Array.ConvertAll(SplitLine(line), v => (string)v));
            ImportTools.SetSpecialColumns(importer, rows.ToArray(), _Schema, activeLayer);
        }
    }
}
