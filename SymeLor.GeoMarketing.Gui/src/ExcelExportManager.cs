/*
 * Collects cell values and their formatting in memory, one sparse row/column map per worksheet,
 * and writes them out only in Save as a zip package of SpreadsheetML parts. Writing goes through
 * Put, which stores a Cell at the active sheet's cursor and moves one column right; the row
 * writers reset the column and finish with NextRow. The first access to the cursor with no sheet
 * yet creates "Sheet1". Save writes the sheet parts first, because they fill a shared style list
 * that WriteStyles then turns into fonts, fills and cell formats whose positions match the style
 * indices in the sheets. Sheet position i+1 links the workbook, its relationships and the content
 * types.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Builds a workbook cell by cell and saves it as an Office Open XML spreadsheet. Cells are
    /// written at CurrentRow/CurrentColumn of the active worksheet: InsertCell moves one column
    /// on, InsertRow and InsertLayer move to the start of the next row.
    /// </summary>
    public class ExcelExportManager
    {
        /// <summary>
        /// One written value with its formatting. Save also keeps the first Cell of each distinct
        /// style as that style's template. Color.Empty means no colour and a FontSize of 0 means
        /// the default size of 11.
        /// </summary>
        private class Cell
        {
            public object Value;
            /// <summary>
            /// True only when the value is a CLR number type (see IsNumber), so a numeric string
            /// such as "12" is still written as text.
            /// </summary>
            public bool Numeric;
            public string NumberFormat;
            public bool Bold;
            public bool AlignRight;
            public Color ForeColor = Color.Empty;
            public Color BackColor = Color.Empty;
            public string FontName;
            public float FontSize;
        }

        /// <summary>
        /// Rows is keyed by zero-based row and then by column, and both levels are sorted, so cells
        /// come out in ascending order whatever order they were written in. Row and Column are this
        /// sheet's write cursor, starting at 0,0.
        /// </summary>
        private class Sheet
        {
            public string Name;
            public SortedDictionary<int, SortedDictionary<int, Cell>> Rows = new SortedDictionary<int, SortedDictionary<int, Cell>>();
            public int Row;
            public int Column;
        }

        /// <summary>
        /// The list order gives each sheet its part number and its place among the sheet tabs.
        /// </summary>
        private readonly List<Sheet> _Sheets = new List<Sheet>();
        private Sheet _Active;
        private readonly string _FileName;

        public ExcelExportManager()
            : this(null)
        {
        }

        /// <param name="fileName">The file the workbook is meant for; its extension sets the
        /// sheet size limits.</param>
        public ExcelExportManager(string fileName)
        {
            _FileName = fileName;
        }

        /// <summary>
        /// The most columns (Width) and rows (Height) a worksheet holds: the old .xls format
        /// has 256 x 65536, every other 16384 x 1048576.
        /// </summary>
        public static Size MaximumSheetSize(string fileName)
        {
            // "Data.XLS" matches case-insensitively and gets 256 x 65536. "Data.xlsx" does not end
            // with ".xls", and null skips the test, so both get the larger size.
            if (fileName != null && fileName.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
                return new Size(256, 65536);
            return new Size(16384, 1048576);
        }

        public int CurrentRow
        {
            get { return ActiveSheet.Row; }
            set { ActiveSheet.Row = value; }
        }

        public int CurrentColumn
        {
            get { return ActiveSheet.Column; }
            set { ActiveSheet.Column = value; }
        }

        /// <summary>
        /// Created lazily, so the cursor properties and Put never see a null sheet.
        /// </summary>
        private Sheet ActiveSheet
        {
            get
            {
                if (_Active == null)
                    AddWorksheet("Sheet1");
                return _Active;
            }
        }

        /// <summary>
        /// Adds a worksheet and makes it the active one. The name is cut to 31 characters, freed
        /// of the characters sheet names must not hold and numbered when already used; the name
        /// given to the sheet is returned.
        /// </summary>
        public string AddWorksheet(string name)
        {
            // A null or empty name falls back to "Sheet".
            string baseName = string.IsNullOrEmpty(name) ? "Sheet" : name;
            // Each forbidden character becomes an underscore, so "Q1/Q2" turns into "Q1_Q2".
            foreach (char c in new char[] { ':', '\\', '/', '?', '*', '[', ']' })
                baseName = baseName.Replace(c, '_');
            if (baseName.Length > 31)
                baseName = baseName.Substring(0, 31);
            string sheetName = baseName;
            // FindSheet ignores case, so "Data" clashes with "DATA". Clashing names are numbered
            // from 2. For a 31-character base, the suffix " (2)" has 4 characters, so the base is
            // cut to 27 and the total stays at 31.
            for (int i = 2; FindSheet(sheetName) != null; i++)
            {
                string suffix = " (" + i.ToString(CultureInfo.InvariantCulture) + ")";
                sheetName = (baseName.Length + suffix.Length > 31 ? baseName.Substring(0, 31 - suffix.Length) : baseName) + suffix;
            }
            Sheet sheet = new Sheet();
            sheet.Name = sheetName;
            _Sheets.Add(sheet);
            // The new sheet becomes active with its cursor at row 0, column 0. The cursor of the
            // previously active sheet is kept.
            _Active = sheet;
            return sheetName;
        }

        public void ActivateWorksheet(string name)
        {
            // Lookup ignores case. An unknown name throws ArgumentException and leaves the active
            // sheet as it was.
            Sheet sheet = FindSheet(name);
            if (sheet == null)
                throw new ArgumentException("No worksheet " + name);
            _Active = sheet;
        }

        private Sheet FindSheet(string name)
        {
            foreach (Sheet sheet in _Sheets)
            {
                if (string.Equals(sheet.Name, name, StringComparison.OrdinalIgnoreCase))
                    return sheet;
            }
            return null;
        }

        private Cell Put(object value)
        {
            Sheet sheet = ActiveSheet;
            SortedDictionary<int, Cell> row;
            // The row map is created on first use.
            if (!sheet.Rows.TryGetValue(sheet.Row, out row))
            {
                row = new SortedDictionary<int, Cell>();
                sheet.Rows[sheet.Row] = row;
            }
            Cell cell = new Cell();
            cell.Value = value;
            // A cell already at this position is replaced, not merged.
            row[sheet.Column] = cell;
            sheet.Column++;
            return cell;
        }

        /// <summary>
        /// Writes one cell and moves to the next column. A numeric cell holds its value as a
        /// number shown with the number format; otherwise the value is written as text.
        /// </summary>
        public void InsertCell(object value, bool numeric, string numberFormat, bool bold)
        {
            Cell cell = Put(value);
            // Numeric is asked for but granted only for number types, so a string value stays text
            // even when numeric is true.
            cell.Numeric = numeric && IsNumber(value);
            // The format is kept for every cell, but the style key and WriteStyles use it only for
            // numeric cells.
            cell.NumberFormat = numberFormat;
            cell.Bold = bold;
        }

        /// <summary>
        /// Writes a row from the first column on and moves to the next row. Fonts and colours are
        /// taken per column, the last one given standing for the columns after it; numbers are
        /// written as numbers in the columns whose flag is set. A header row is bold.
        /// </summary>
        public void InsertRow(object[] values, Font[] fonts, Color[] foreColors, Color[] backColors, bool[] numericColumns, string[] numberFormats, bool header)
        {
            // Only the column is reset, so the row lands at CurrentRow.
            CurrentColumn = 0;
            for (int i = 0; i < values.Length; i++)
            {
                Cell cell = Put(values[i]);
                // Pick repeats the last flag. With numericColumns {false, true} and four values,
                // columns 1 to 3 are numeric.
                cell.Numeric = Pick(numericColumns, i) && IsNumber(values[i]);
                cell.NumberFormat = Pick(numberFormats, i);
                Font font = Pick(fonts, i);
                // A null font (or a null fonts array) keeps the default name, size and boldness.
                if (font != null)
                {
                    cell.FontName = font.Name;
                    cell.FontSize = font.SizeInPoints;
                    cell.Bold = font.Bold;
                }
                // A header row is bold even when its font is not.
                cell.Bold |= header;
                cell.ForeColor = Pick(foreColors, i);
                cell.BackColor = Pick(backColors, i);
            }
            NextRow();
        }

        /// <summary>
        /// Writes a row of texts from the first column on, right-aligned where asked, and moves
        /// to the next row.
        /// </summary>
        public void InsertRow(string[] values, bool[] alignRight, string[] numberFormats)
        {
            // Cells from this overload keep Numeric false, so they are written as text.
            CurrentColumn = 0;
            for (int i = 0; i < values.Length; i++)
            {
                Cell cell = Put(values[i]);
                cell.AlignRight = Pick(alignRight, i);
                cell.NumberFormat = Pick(numberFormats, i);
            }
            NextRow();
        }

        /// <summary>
        /// Writes the given objects of a layer, one row each with the given columns, after a
        /// bold row of column names when header is set. Numbers stay numbers. Stops with a
        /// TransactionCancelledException when the progress is cancelled.
        /// </summary>
        public void InsertLayer(Layer layer, int[] objectIndices, int[] columnIndices, bool header, Progress progress)
        {
            if (header)
            {
                // Header cells hold the column names as bold text.
                CurrentColumn = 0;
                foreach (int column in columnIndices)
                    InsertCell(layer.Columns[column].Name, false, null, true);
                NextRow();
            }
            foreach (int index in objectIndices)
            {
                // Checked before each object row, so rows already written stay in the sheet when
                // the work is cancelled.
                if (progress != null && progress.Cancelled)
                    throw new TransactionCancelledException();
                CurrentColumn = 0;
                foreach (int column in columnIndices)
                {
                    object value = layer.GetValue(index, column);
                    // DBNull becomes null, which writes a cell with no value. Non-number values
                    // such as strings stay text despite numeric being true.
                    InsertCell(value == DBNull.Value ? null : value, true, null, false);
                }
                NextRow();
            }
        }

        private void NextRow()
        {
            // Goes through the properties, so it works on the active sheet.
            CurrentRow++;
            CurrentColumn = 0;
        }

        private static T Pick<T>(T[] values, int index)
        {
            // A null or empty array gives default(T): false, null or Color.Empty.
            if (values == null || values.Length == 0)
                return default(T);
            // Indices past the end reuse the last entry, so {a, b} answers a, b, b, b for indices
            // 0 to 3.
            return values[Math.Min(index, values.Length - 1)];
        }

        private static bool IsNumber(object value)
        {
            // Boxed number types only. Null, strings and DBNull give false.
            return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is float || value is double || value is decimal;
        }

        #region Saving

        private const string MainNs = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        private const string RelNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        /// <summary>
        /// Writes the workbook to the file (an existing file is replaced).
        /// </summary>
        public void Save(string fileName)
        {
            // A workbook with no sheets still gets one empty "Sheet1".
            if (_Sheets.Count == 0)
                AddWorksheet("Sheet1");
            List<string> styleKeys = new List<string>();
            List<Cell> styleCells = new List<Cell>();
            // Style 0 is the default style. Its key "" is never looked up, because StyleIndex
            // returns 0 for default cells before searching.
            styleKeys.Add("");
            styleCells.Add(new Cell());

            // ZipFile.Open in Create mode fails when the file exists, so an existing file is
            // deleted first.
            if (File.Exists(fileName))
                File.Delete(fileName);
            using (ZipArchive zip = ZipFile.Open(fileName, ZipArchiveMode.Create))
            {
                // The lambda runs inside WritePart before i moves on, so each part gets its own
                // sheet. The sheets must come before styles.xml so the style list is complete.
                for (int i = 0; i < _Sheets.Count; i++)
                    WritePart(zip, "xl/worksheets/sheet" + (i + 1) + ".xml", w => WriteSheet(w, _Sheets[i], styleKeys, styleCells));
                WritePart(zip, "xl/styles.xml", w => WriteStyles(w, styleCells));
                WritePart(zip, "xl/workbook.xml", WriteWorkbook);
                WritePart(zip, "xl/_rels/workbook.xml.rels", WriteWorkbookRels);
                WritePart(zip, "_rels/.rels", w =>
                {
                    w.WriteStartElement("Relationships", "http://schemas.openxmlformats.org/package/2006/relationships");
                    WriteRelationship(w, "rId1", RelNs + "/officeDocument", "xl/workbook.xml");
                    w.WriteEndElement();
                });
                WritePart(zip, "[Content_Types].xml", WriteContentTypes);
            }
        }

        private static void WritePart(ZipArchive zip, string name, Action<XmlWriter> write)
        {
            ZipArchiveEntry entry = zip.CreateEntry(name);
            using (Stream stream = entry.Open())
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                // UTF-8 without a byte-order mark.
                settings.Encoding = new UTF8Encoding(false);
                using (XmlWriter w = XmlWriter.Create(stream, settings))
                {
                    // Marks each part as a standalone XML document.
                    w.WriteStartDocument(true);
                    write(w);
                    w.WriteEndDocument();
                }
            }
        }

        private static void WriteRelationship(XmlWriter w, string id, string type, string target)
        {
            w.WriteStartElement("Relationship", "http://schemas.openxmlformats.org/package/2006/relationships");
            w.WriteAttributeString("Id", id);
            w.WriteAttributeString("Type", type);
            w.WriteAttributeString("Target", target);
            w.WriteEndElement();
        }

        private void WriteContentTypes(XmlWriter w)
        {
            const string ns = "http://schemas.openxmlformats.org/package/2006/content-types";
            w.WriteStartElement("Types", ns);
            w.WriteStartElement("Default", ns);
            w.WriteAttributeString("Extension", "rels");
            w.WriteAttributeString("ContentType", "application/vnd.openxmlformats-package.relationships+xml");
            w.WriteEndElement();
            w.WriteStartElement("Default", ns);
            w.WriteAttributeString("Extension", "xml");
            w.WriteAttributeString("ContentType", "application/xml");
            w.WriteEndElement();
            WriteOverride(w, ns, "/xl/workbook.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml");
            WriteOverride(w, ns, "/xl/styles.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml");
            for (int i = 0; i < _Sheets.Count; i++)
                WriteOverride(w, ns, "/xl/worksheets/sheet" + (i + 1) + ".xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml");
            w.WriteEndElement();
        }

        private static void WriteOverride(XmlWriter w, string ns, string part, string type)
        {
            w.WriteStartElement("Override", ns);
            w.WriteAttributeString("PartName", part);
            w.WriteAttributeString("ContentType", type);
            w.WriteEndElement();
        }

        private void WriteWorkbook(XmlWriter w)
        {
            w.WriteStartElement("workbook", MainNs);
            // Declares the r prefix for the relationship ids of the sheet entries.
            w.WriteAttributeString("xmlns", "r", null, RelNs);
            w.WriteStartElement("sheets", MainNs);
            for (int i = 0; i < _Sheets.Count; i++)
            {
                w.WriteStartElement("sheet", MainNs);
                w.WriteAttributeString("name", _Sheets[i].Name);
                w.WriteAttributeString("sheetId", (i + 1).ToString(CultureInfo.InvariantCulture));
                // Sheet i+1 is linked as rId(i+1), matching the ids written in WriteWorkbookRels.
                w.WriteAttributeString("id", RelNs, "rId" + (i + 1));
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteEndElement();
        }

        private void WriteWorkbookRels(XmlWriter w)
        {
            w.WriteStartElement("Relationships", "http://schemas.openxmlformats.org/package/2006/relationships");
            for (int i = 0; i < _Sheets.Count; i++)
                WriteRelationship(w, "rId" + (i + 1), RelNs + "/worksheet", "worksheets/sheet" + (i + 1) + ".xml");
            // Styles take the id after the last sheet, so with 3 sheets they get rId4.
            WriteRelationship(w, "rId" + (_Sheets.Count + 1), RelNs + "/styles", "styles.xml");
            w.WriteEndElement();
        }

        /// <summary>
        /// Turns a zero-based column into letters in bijective base 26. Column 0 gives c=1 and "A".
        /// Column 26 gives c=27: (27-1)%26=0 adds "A", then c=26/26=1 adds "A", giving "AA". Column
        /// 701 gives "ZZ".
        /// </summary>
        private static string ColumnName(int column)
        {
            string name = "";
            for (int c = column + 1; c > 0; c = (c - 1) / 26)
                name = (char)('A' + (c - 1) % 26) + name;
            return name;
        }

        private static int StyleIndex(Cell cell, List<string> keys, List<Cell> cells)
        {
            // Joins every field that affects the style. The number format counts only for numeric
            // cells, matching what WriteStyles uses.
            string key = string.Join("|", new string[] { cell.Numeric ? cell.NumberFormat ?? "" : "", cell.Bold.ToString(), cell.AlignRight.ToString(),
                cell.ForeColor.ToArgb().ToString(CultureInfo.InvariantCulture), cell.BackColor.ToArgb().ToString(CultureInfo.InvariantCulture),
                cell.FontName ?? "", cell.FontSize.ToString(CultureInfo.InvariantCulture) });
            // A cell with no formatting gives exactly this key: empty format, False, False,
            // colours whose ToArgb is 0, no font name and size 0. It maps to style 0 and adds
            // nothing to the list.
            if (key == "|False|False|0|0||0")
                return 0;
            // Linear search. The first cell with a new key becomes that style's template, and its
            // position becomes the s attribute written to the cell.
            int index = keys.IndexOf(key);
            if (index < 0)
            {
                keys.Add(key);
                cells.Add(cell);
                index = keys.Count - 1;
            }
            return index;
        }

        private static void WriteSheet(XmlWriter w, Sheet sheet, List<string> styleKeys, List<Cell> styleCells)
        {
            w.WriteStartElement("worksheet", MainNs);
            w.WriteStartElement("sheetData", MainNs);
            foreach (KeyValuePair<int, SortedDictionary<int, Cell>> row in sheet.Rows)
            {
                w.WriteStartElement("row", MainNs);
                // Row references are one-based, so row key 0 is written as "1".
                w.WriteAttributeString("r", (row.Key + 1).ToString(CultureInfo.InvariantCulture));
                foreach (KeyValuePair<int, Cell> entry in row.Value)
                {
                    Cell cell = entry.Value;
                    w.WriteStartElement("c", MainNs);
                    // Column 2 of row key 4 becomes "C5".
                    w.WriteAttributeString("r", ColumnName(entry.Key) + (row.Key + 1).ToString(CultureInfo.InvariantCulture));
                    int style = StyleIndex(cell, styleKeys, styleCells);
                    // Style 0 is the default format, so its s attribute is left out.
                    if (style != 0)
                        w.WriteAttributeString("s", style.ToString(CultureInfo.InvariantCulture));
                    // A null value still writes the cell element, carrying only its reference and
                    // style.
                    if (cell.Value != null)
                    {
                        if (cell.Numeric)
                        {
                            // The invariant culture always writes '.' as the decimal point, so
                            // 1234.5 becomes "1234.5" under any UI culture.
                            w.WriteElementString("v", MainNs, Convert.ToString(cell.Value, CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            // Text goes inline in the cell, so no shared string part is written.
                            // It is formatted with the current culture, so dates and non-number
                            // values appear as the user's culture shows them.
                            w.WriteAttributeString("t", "inlineStr");
                            w.WriteStartElement("is", MainNs);
                            w.WriteStartElement("t", MainNs);
                            // Keeps leading and trailing spaces of the text.
                            w.WriteAttributeString("xml", "space", null, "preserve");
                            w.WriteString(Convert.ToString(cell.Value, CultureInfo.CurrentCulture));
                            w.WriteEndElement();
                            w.WriteEndElement();
                        }
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteEndElement();
        }

        private static string Argb(Color color)
        {
            // Eight hex digits in alpha, red, green, blue order, so Color.Red becomes "FFFF0000".
            return color.ToArgb().ToString("X8", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// One font, fill and cell format per distinct style; number formats get ids from 164 on.
        /// </summary>
        private static void WriteStyles(XmlWriter w, List<Cell> cells)
        {
            // Distinct formats in first-seen order, each getting id 164 plus its position. "0.00"
            // then "#,##0" get 164 and 165.
            List<string> formats = new List<string>();
            foreach (Cell cell in cells)
            {
                if (cell.Numeric && !string.IsNullOrEmpty(cell.NumberFormat) && !formats.Contains(cell.NumberFormat))
                    formats.Add(cell.NumberFormat);
            }
            w.WriteStartElement("styleSheet", MainNs);
            w.WriteStartElement("numFmts", MainNs);
            w.WriteAttributeString("count", formats.Count.ToString(CultureInfo.InvariantCulture));
            for (int i = 0; i < formats.Count; i++)
            {
                w.WriteStartElement("numFmt", MainNs);
                w.WriteAttributeString("numFmtId", (164 + i).ToString(CultureInfo.InvariantCulture));
                w.WriteAttributeString("formatCode", formats[i]);
                w.WriteEndElement();
            }
            w.WriteEndElement();

            w.WriteStartElement("fonts", MainNs);
            // One font per style, in style order, including the default style 0 (Calibri, 11).
            w.WriteAttributeString("count", cells.Count.ToString(CultureInfo.InvariantCulture));
            foreach (Cell cell in cells)
            {
                w.WriteStartElement("font", MainNs);
                if (cell.Bold)
                    w.WriteElementString("b", MainNs, "");
                w.WriteStartElement("sz", MainNs);
                w.WriteAttributeString("val", (cell.FontSize > 0 ? cell.FontSize : 11f).ToString(CultureInfo.InvariantCulture));
                w.WriteEndElement();
                if (!cell.ForeColor.IsEmpty)
                {
                    w.WriteStartElement("color", MainNs);
                    w.WriteAttributeString("rgb", Argb(cell.ForeColor));
                    w.WriteEndElement();
                }
                w.WriteStartElement("name", MainNs);
                w.WriteAttributeString("val", cell.FontName ?? "Calibri");
                w.WriteEndElement();
                w.WriteEndElement();
            }
            w.WriteEndElement();

            // Fill 0 and 1 are the reserved "none" and "gray125" fills.
            w.WriteStartElement("fills", MainNs);
            // The two reserved fills come first and are followed by one fill per style.
            w.WriteAttributeString("count", (cells.Count + 2).ToString(CultureInfo.InvariantCulture));
            foreach (string pattern in new string[] { "none", "gray125" })
            {
                w.WriteStartElement("fill", MainNs);
                w.WriteStartElement("patternFill", MainNs);
                w.WriteAttributeString("patternType", pattern);
                w.WriteEndElement();
                w.WriteEndElement();
            }
            foreach (Cell cell in cells)
            {
                w.WriteStartElement("fill", MainNs);
                w.WriteStartElement("patternFill", MainNs);
                if (cell.BackColor.IsEmpty)
                {
                    w.WriteAttributeString("patternType", "none");
                }
                else
                {
                    w.WriteAttributeString("patternType", "solid");
                    w.WriteStartElement("fgColor", MainNs);
                    w.WriteAttributeString("rgb", Argb(cell.BackColor));
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
            }
            w.WriteEndElement();

            w.WriteStartElement("borders", MainNs);
            w.WriteAttributeString("count", "1");
            // All formats share this single empty border.
            w.WriteElementString("border", MainNs, "");
            w.WriteEndElement();

            w.WriteStartElement("cellXfs", MainNs);
            w.WriteAttributeString("count", cells.Count.ToString(CultureInfo.InvariantCulture));
            for (int i = 0; i < cells.Count; i++)
            {
                Cell cell = cells[i];
                // Id 0 is the built-in General format, used for text cells and for numeric cells
                // without a format.
                int numFmt = cell.Numeric && !string.IsNullOrEmpty(cell.NumberFormat) ? 164 + formats.IndexOf(cell.NumberFormat) : 0;
                w.WriteStartElement("xf", MainNs);
                w.WriteAttributeString("numFmtId", numFmt.ToString(CultureInfo.InvariantCulture));
                w.WriteAttributeString("fontId", i.ToString(CultureInfo.InvariantCulture));
                // Style i uses fill i+2, past the two reserved fills. Style 0 uses fill 0, the
                // reserved "none" fill.
                w.WriteAttributeString("fillId", (i == 0 ? 0 : i + 2).ToString(CultureInfo.InvariantCulture));
                w.WriteAttributeString("borderId", "0");
                // Only a custom format is marked as applied.
                if (numFmt != 0)
                    w.WriteAttributeString("applyNumberFormat", "1");
                if (cell.AlignRight)
                {
                    w.WriteAttributeString("applyAlignment", "1");
                    w.WriteStartElement("alignment", MainNs);
                    w.WriteAttributeString("horizontal", "right");
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteEndElement();
        }

        #endregion
    }
}
