/*
 * Reset is the only method that turns PreviewLines into _Rows, _ColumnHeaders and _Widths, and
 * OnPaint, columnLeft and the mouse handling all read that shared state. Setting PreviewLines,
 * UseFixedWidth, Separator, TextMarker, FirstLineIsColumnHeader, ColumnIndices or OnlyText neither
 * cuts the lines again nor repaints, so a caller sets them, then calls Reset and repaints. Only
 * ColumnHeaders, SelectedColumns and SetColumnName repaint by themselves. Column pixel positions
 * come from character counts times charWidth, so painting and hit-testing assume a monospaced
 * font. A click on the ruler changes ColumnIndices and calls Reset directly, while a column click
 * raises SelectedColumnChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.RegioControls
{
    /// <summary>
    /// Shows the first lines of a text source for the text import steps. With OnlyText the lines
    /// are shown as they are; else they are cut into columns, by Separator and TextMarker or, with
    /// UseFixedWidth, at the end positions in ColumnIndices, under a header line of ColumnHeaders.
    /// Columns can be selected with the mouse (Ctrl adds), and with DrawRuler a click on the ruler
    /// above fixed-width text sets or removes a column end there.
    /// </summary>
    public class TextImportFilePreview : UserControl
    {
        /// <summary>
        /// Pixel padding before the first column, the first ruler tick and the first row.
        /// </summary>
        private const int MARGIN = 4;

        /// <summary>
        /// Kept non-null by the setter, so Reset and updateScrollSize can enumerate it without a
        /// check.
        /// </summary>
        private string[] _PreviewLines = new string[0];
        private bool _UseFixedWidth;
        private char _Separator = ';';
        private char _TextMarker = '"';
        private bool _FirstLineIsColumnHeader;
        /// <summary>
        /// A SortedList returns its entries by ascending key, which splitFixed and columnLeft rely
        /// on when they walk the ends with GetByIndex.
        /// </summary>
        private SortedList _ColumnIndices = new SortedList();
        /// <summary>
        /// Null until Reset runs or a caller sets it; OnPaint and GetColumnName index into it for
        /// each column.
        /// </summary>
        private string[] _ColumnHeaders;
        private bool _DrawRuler;
        private bool _DrawSelection = true;
        private bool _OnlyText;
        private bool _SelectColumns = true;
        /// <summary>
        /// Holds boxed ints; Contains and Remove match them by value, so a column index can be
        /// tested directly.
        /// </summary>
        private ArrayList _SelectedColumns = new ArrayList();
        private Color _SelectionColor = Color.LightBlue;

        // rows of cells and the character width of each column, built by Reset
        private List<string[]> _Rows = new List<string[]>();
        /// <summary>
        /// Its length is the column count after the last Reset; while it is empty OnPaint draws no
        /// columns and clicks select none.
        /// </summary>
        private int[] _Widths = new int[0];

        public event EventHandler SelectedColumnChanged;

        public TextImportFilePreview()
        {
            // A monospaced font gives every character the same width, which charWidth and the
            // ruler-to-character mapping assume.
            Font = new Font(FontFamily.GenericMonospace, 9f);
            BackColor = SystemColors.Window;
            BorderStyle = BorderStyle.Fixed3D;
            AutoScroll = true;
            DoubleBuffered = true;
        }

        public string[] PreviewLines
        {
            get { return _PreviewLines; }
            set { _PreviewLines = value ?? new string[0]; }
        }

        public bool UseFixedWidth
        {
            get { return _UseFixedWidth; }
            set { _UseFixedWidth = value; }
        }

        public char Separator
        {
            get { return _Separator; }
            set { _Separator = value; }
        }

        public char TextMarker
        {
            get { return _TextMarker; }
            set { _TextMarker = value; }
        }

        public bool FirstLineIsColumnHeader
        {
            get { return _FirstLineIsColumnHeader; }
            set { _FirstLineIsColumnHeader = value; }
        }

        /// <summary>End positions (characters) of the fixed-width columns, key and value alike.</summary>
        public SortedList ColumnIndices
        {
            get { return _ColumnIndices; }
            set { _ColumnIndices = value ?? new SortedList(); }
        }

        /// <summary>Names of the columns; Reset takes them from the first line or numbers them.</summary>
        public string[] ColumnHeaders
        {
            get { return _ColumnHeaders; }
            // This only repaints; the array should have one entry per column, since OnPaint
            // indexes it up to ColumnCount, and the next Reset replaces it.
            set { _ColumnHeaders = value; Invalidate(); }
        }

        public bool DrawRuler
        {
            get { return _DrawRuler; }
            set { _DrawRuler = value; }
        }

        public bool DrawSelection
        {
            get { return _DrawSelection; }
            set { _DrawSelection = value; }
        }

        /// <summary>Show the lines as plain text, without columns.</summary>
        public bool OnlyText
        {
            get { return _OnlyText; }
            set { _OnlyText = value; }
        }

        public bool SelectColumns
        {
            get { return _SelectColumns; }
            set { _SelectColumns = value; }
        }

        /// <summary>Indices (int) of the selected columns.</summary>
        public ArrayList SelectedColumns
        {
            get { return _SelectedColumns; }
            set { _SelectedColumns = value ?? new ArrayList(); Invalidate(); }
        }

        public Color SelectionColor
        {
            get { return _SelectionColor; }
            set { _SelectionColor = value; }
        }

        public int ColumnCount
        {
            get { return _Widths.Length; }
        }

        public string GetColumnName(int index)
        {
            // Throws if Reset has not run yet or the index is outside the columns.
            return _ColumnHeaders[index];
        }

        public void SetColumnName(int index, string name)
        {
            // Changes only the shown name; the next Reset rebuilds the names from the lines.
            _ColumnHeaders[index] = name;
            Invalidate();
        }

        /// <summary>Cuts the lines into columns again after the settings changed.</summary>
        public void Reset()
        {
            // Example with separator ';' and FirstLineIsColumnHeader: lines "Name;City" and
            // "Ann;Rome" give headers Name and City, one data row, and widths 4 and 4. Without the
            // header flag the headers are "Column 1" and "Column 2" and the widths are 8 and 8.
            _Rows.Clear();
            int count = 0;
            foreach (string line in _PreviewLines)
            {
                string[] cells = _UseFixedWidth ? splitFixed(line) : splitDelimited(line);
                _Rows.Add(cells);
                // The widest row sets the column count; shorter rows just lack the trailing cells,
                // which OnPaint skips.
                count = Math.Max(count, cells.Length);
            }
            string[] headers = new string[count];
            for (int i = 0; i < count; i++)
            {
                // A blank header cell falls back to the numbered name.
                if (_FirstLineIsColumnHeader && _Rows.Count > 0 && i < _Rows[0].Length && _Rows[0][i].Trim().Length > 0)
                    headers[i] = _Rows[0][i].Trim();
                else
                    headers[i] = "Column " + (i + 1);
            }
            // The header row is removed only after the names were read from it, so it is not shown
            // again as data.
            if (_FirstLineIsColumnHeader && _Rows.Count > 0)
                _Rows.RemoveAt(0);
            _ColumnHeaders = headers;
            _Widths = new int[count];
            for (int i = 0; i < count; i++)
            {
                _Widths[i] = headers[i].Length;
                foreach (string[] row in _Rows)
                {
                    if (i < row.Length)
                        _Widths[i] = Math.Max(_Widths[i], row[i].Length);
                }
            }
            // Runs backwards so RemoveAt does not skip an entry; selections past the new column
            // count are dropped.
            for (int i = _SelectedColumns.Count - 1; i >= 0; i--)
            {
                if ((int)_SelectedColumns[i] >= count)
                    _SelectedColumns.RemoveAt(i);
            }
            updateScrollSize();
            Invalidate();
        }

        private string[] splitFixed(string line)
        {
            string[] cells = new string[_ColumnIndices.Count];
            int start = 0;
            for (int i = 0; i < _ColumnIndices.Count; i++)
            {
                int end = Convert.ToInt32(_ColumnIndices.GetByIndex(i));
                // Example with ends 3 and 7 and line "abcdefghij": the cells are "abc" and "defg",
                // and "hij" after the last end is in no cell. A line "abcde" gives "abc" and "de",
                // and a line shorter than a column's start gives "".
                cells[i] = start < line.Length ? line.Substring(start, Math.Min(end, line.Length) - start).Trim() : "";
                start = Math.Max(start, end);
            }
            return cells;
        }

        /// <summary>A separator between a pair of text markers belongs to the value.</summary>
        private string[] splitDelimited(string line)
        {
            // Example with ';' and '"': the line "\"a;b\";c" gives "a;b" and "c"; the markers
            // themselves are dropped. A trailing separator adds an empty last cell, an empty line
            // gives one empty cell, and a marker of '\0' turns quoting off.
            List<string> cells = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool quoted = false;
            foreach (char c in line)
            {
                if (c == _TextMarker && _TextMarker != '\0')
                    quoted = !quoted;
                else if (c == _Separator && !quoted)
                {
                    cells.Add(cell.ToString());
                    cell.Length = 0;
                }
                else
                    cell.Append(c);
            }
            cells.Add(cell.ToString());
            return cells.ToArray();
        }

        private int charWidth
        {
            // Ten characters are measured and divided by ten to lessen the rounding of a single
            // measurement; the integer division truncates.
            get { return TextRenderer.MeasureText("MMMMMMMMMM", Font, Size.Empty, TextFormatFlags.NoPadding).Width / 10; }
        }

        private int lineHeight
        {
            get { return Font.Height + 2; }
        }

        /// <summary>Rows above the data: the ruler and, with columns, the header line.</summary>
        private int headRows
        {
            // Used only for the scroll height; OnPaint adds the same rows as it goes.
            get { return (_DrawRuler ? 1 : 0) + (_OnlyText ? 0 : 1); }
        }

        /// <summary>Left edge (pixels, unscrolled) of a column.</summary>
        private int columnLeft(int column)
        {
            // Fixed width: a column starts at the previous end, so ends 3 and 7 with charWidth 7
            // put column 1 at 4 + 21 = 25. Delimited: each column takes its width plus two
            // characters, so widths 4 and 4 put column 1 at 4 + 42 = 46 and the right edge,
            // columnLeft(2), at 88.
            if (_UseFixedWidth)
                return MARGIN + (column == 0 ? 0 : Convert.ToInt32(_ColumnIndices.GetByIndex(column - 1))) * charWidth;
            int x = MARGIN;
            for (int i = 0; i < column; i++)
                x += (_Widths[i] + 2) * charWidth;
            return x;
        }

        private void updateScrollSize()
        {
            int chars = 0;
            foreach (string line in _PreviewLines)
                chars = Math.Max(chars, line.Length);
            // Plain and fixed-width text scroll to the longest line; delimited columns scroll to
            // the right edge of the last column.
            int width = _OnlyText || _UseFixedWidth ? MARGIN * 2 + chars * charWidth : columnLeft(_Widths.Length) + MARGIN;
            AutoScrollMinSize = new Size(width, (headRows + _PreviewLines.Length) * lineHeight + MARGIN);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            // AutoScrollPosition is negative when scrolled, so this shift lets the drawing below
            // use the unscrolled coordinates of columnLeft.
            g.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
            int cw = charWidth;
            int lh = lineHeight;
            int y = MARGIN;
            if (_DrawRuler)
            {
                // One tick per character across the scroll width; Math.Max avoids dividing by
                // zero.
                int chars = AutoScrollMinSize.Width / Math.Max(cw, 1);
                for (int i = 0; i <= chars; i++)
                {
                    int x = MARGIN + i * cw;
                    // Every tenth tick is half a line high, every fifth a third, the rest a fifth;
                    // multiples of ten above zero get a number.
                    g.DrawLine(SystemPens.ControlDark, x, y + lh - (i % 10 == 0 ? lh / 2 : i % 5 == 0 ? lh / 3 : lh / 5), x, y + lh);
                    if (i % 10 == 0 && i > 0)
                        TextRenderer.DrawText(g, i.ToString(), Font, new Point(x, y), ForeColor, TextFormatFlags.NoPadding);
                }
                y += lh;
            }
            // Plain text stops here, with no header, columns or selection.
            if (_OnlyText)
            {
                foreach (string line in _PreviewLines)
                {
                    TextRenderer.DrawText(g, line, Font, new Point(MARGIN, y), ForeColor, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix);
                    y += lh;
                }
                return;
            }
            // The selection fill and the column lines reach down through the header and every data
            // row.
            int bottom = y + (1 + _Rows.Count) * lh;
            using (Font headerFont = new Font(Font, FontStyle.Bold))
            for (int c = 0; c < _Widths.Length; c++)
            {
                int left = columnLeft(c);
                int right = columnLeft(c + 1);
                if (_DrawSelection && _SelectedColumns.Contains(c))
                {
                    using (Brush brush = new SolidBrush(_SelectionColor))
                        g.FillRectangle(brush, left, y, right - left, bottom - y);
                }
                // Text starts half a character right of the column edge.
                TextRenderer.DrawText(g, _ColumnHeaders[c], headerFont, new Point(left + cw / 2, y), ForeColor, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix);
                for (int r = 0; r < _Rows.Count; r++)
                {
                    if (c < _Rows[r].Length)
                        TextRenderer.DrawText(g, _Rows[r][c], Font, new Point(left + cw / 2, y + (r + 1) * lh), ForeColor, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix);
                }
                g.DrawLine(SystemPens.ControlDark, right, y, right, bottom);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Turns the click into the same unscrolled coordinates that OnPaint and columnLeft
            // use.
            int x = e.X - AutoScrollPosition.X;
            int y = e.Y - AutoScrollPosition.Y;
            // The ruler band takes clicks only with fixed width; there, clicks in it never select
            // a column.
            if (_DrawRuler && _UseFixedWidth && y < MARGIN + lineHeight)
            {
                // a click on the ruler sets a column end there, or removes the one that is there
                int position = (int)Math.Round((double)(x - MARGIN) / charWidth);
                if (position > 0)
                {
                    if (_ColumnIndices.ContainsKey(position))
                        _ColumnIndices.Remove(position);
                    else
                        _ColumnIndices.Add(position, position);
                    // Cuts the lines again with the new ends and repaints.
                    Reset();
                }
                return;
            }
            if (_OnlyText || !_SelectColumns)
                return;
            for (int c = 0; c < _Widths.Length; c++)
            {
                // Clicks in the left margin or past the last column select nothing.
                if (x >= columnLeft(c) && x < columnLeft(c + 1))
                {
                    if ((ModifierKeys & Keys.Control) == Keys.Control)
                    {
                        if (_SelectedColumns.Contains(c))
                            _SelectedColumns.Remove(c);
                        else
                            _SelectedColumns.Add(c);
                    }
                    else
                    {
                        // A new list is made, so a list taken earlier from SelectedColumns stays
                        // unchanged after a plain click.
                        _SelectedColumns = new ArrayList();
                        _SelectedColumns.Add(c);
                    }
                    Invalidate();
                    // Raised only for a column click, not for a ruler click.
                    if (SelectedColumnChanged != null)
                        SelectedColumnChanged(this, EventArgs.Empty);
                    return;
                }
            }
        }
    }
}
