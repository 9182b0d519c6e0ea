using System.Drawing.Imaging;
using SymeLor.GeoMarketing.Api;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.ColorCombinations
{
    /// <summary>
    /// One row of a color combination dropdown: either a text entry (automatic or custom) or a
    /// preview strip of an RgColorRamp or RgColorCombination, whose rendered bitmap is kept and
    /// reused.
    /// </summary>
    internal class ColorCombinationListEntry
    {
        #region Constants
        private const int VERTICAL_MARGIN = 3;
        private const int HORIZONTAL_MARGIN = 3;
        #endregion

        #region Fields
        /// <summary>
        /// Reference to display params
        /// </summary>
        private IColorCombinationDisplayParams _displayParams;

        /// <summary>
        /// Color Combination, that should be displayed. May be of Types RgColorCombination or RgColorRamp
        /// </summary>
        private Object _colorCombi;

        /// <summary>
        /// Image representation to draw the color combination
        /// </summary>
        private Bitmap _bitmap;

        /// <summary>
        /// Did the display of the last bitmap use truncation?
        /// </summary>
        private bool _truncated;

        /// <summary>
        /// Is this entry a string entry?
        /// </summary>
        private bool _isStringEntry;

        /// <summary>
        /// The row height of an item
        /// </summary>
        private int _itemRowHeight = 24;

        /// <summary>
        /// The text to be displayed for a string entry
        /// </summary>
        private string _text = "";

        /// <summary>
        /// The id of this entry, if it is a special entry
        /// </summary>
        private int _stringEntryId = -1;

        /// <summary>
        /// The default string format to draw the string entry
        /// </summary>
        private StringFormat _defStringFormat = new StringFormat();
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of a CcListEntry. Only for Color Combinations
        /// </summary>
        /// <param name="colorCombination">The RgColorCombination or RgColorRamp to use</param>
        /// <param name="displayParams">Parameters for drawing</param>
        /// <param name="itemHeight">The total height of this combination</param>
        public ColorCombinationListEntry(Object colorCombination, IColorCombinationDisplayParams displayParams, int itemHeight)
        {
            // Only ramps and combinations are accepted; any other type throws, so the drawing code
            // can rely on one of these two types.
            if (colorCombination is RgColorRamp || colorCombination is RgColorCombination)
            {
                _displayParams = displayParams;

                // The row height excludes the top and bottom margins, e.g. an item height of 24
                // leaves 18 pixels of strip.
                _itemRowHeight = itemHeight - 2 * VERTICAL_MARGIN;

                _colorCombi = colorCombination;

                _isStringEntry = false;
            }
            else
                throw new ArgumentException("Invalid type");
        }

        /// <summary>
        /// Constructor of a CcListEntry. Used for "automatic" or "custom" entry
        /// </summary>
        /// <param name="id">The id of the special entry</param>
        /// <param name="text">The text to display</param>
        /// <param name="displayParams">The display parameters</param>
        public ColorCombinationListEntry(int id, string text, IColorCombinationDisplayParams displayParams)
        {
            _displayParams = displayParams;

            _stringEntryId = id;

            _text = text;

            _defStringFormat.LineAlignment = StringAlignment.Center;

            _isStringEntry = true;
        }
        #endregion

        #region Properties

        public int Id
        {
            get
            {
                return _stringEntryId;
            }
        }

        public bool IsStringEntry
        {
            get
            {
                return _isStringEntry;
            }
        }

        public Object ColorCombi
        {
            get
            {
                return _colorCombi;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Recalculate the row height of an item
        /// </summary>
        /// <param name="itemHeight">The total item height</param>
        public void RecalcItemRowHeight(int itemHeight)
        {
            _itemRowHeight = itemHeight - 2 * VERTICAL_MARGIN;
        }

        /// <summary>
        /// Call this if the number of colors that should be display changed.
        /// Releases the bitmap to create a new one with the new sizes.
        /// </summary>
        public void NumberOfColorsChanged()
        {
            if (_bitmap != null)
            {
                _bitmap.Dispose();
                _bitmap = null;
            }
        }

        /// <summary>
        /// Update this entry with a new color combination
        /// </summary>
        /// <param name="colorCombination">The new color combination</param>
        public void Update(Object colorCombination)
        {
            // Values of any other type are silently ignored, and the current combination and
            // bitmap stay as they are.
            if (colorCombination is RgColorRamp || colorCombination is RgColorCombination)
            {
                _colorCombi = colorCombination;

                // The cached bitmap shows the old colors, so it is dropped and the next draw
                // rebuilds it.
                if (_bitmap != null)
                {
                    _bitmap.Dispose();
                    _bitmap = null;
                }
            }
        }

        /// <summary>
        /// Get the required height of an item
        /// </summary>
        /// <returns></returns>
        public int GetItemHeight()
        {
            
            // Text entries are one default font line plus the margins.
            if (_isStringEntry)
            {
                return SystemFonts.DefaultFont.Height + 2 * VERTICAL_MARGIN;
            }

            // its a fade and we want to draw it like a gradient (continous)
            if (_colorCombi is RgColorRamp)
                return _itemRowHeight + 2 * VERTICAL_MARGIN;

            // its a color combination
            if (_colorCombi is RgColorCombination)
            {
                // In limited mode a combination shows on a single row, because the extra colors
                // are cut off.
                if (_displayParams.UseLimitedNumberOfColors)
                    return _itemRowHeight + 2 * VERTICAL_MARGIN;

                RgBrush[] brushes = ((RgColorCombination)_colorCombi).Brushes;

                int rest = 0;
                // Rows needed to show every brush, rounded up: 10 brushes at 4 per row give 2
                // remainder 2, so 3 rows. An empty combination still takes one row.
                int mult = Math.DivRem(brushes.Length, _displayParams.DefaultNumberOfColors, out rest);

                int result = brushes.Length == 0 ? 1 : rest > 0 ? mult + 1 : mult;

                return result * _itemRowHeight + 2 * VERTICAL_MARGIN;
            }

            // should not happen
            return 0;
        }

        /// <summary>
        /// Draw this item
        /// </summary>
        /// <param name="e">Draw args</param>
        public void DrawTo(DrawItemEventArgs e)
        {
            
            if (_isStringEntry)
            {
                bool selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;

                // Disabled entries are drawn grey; enabled entries use the highlight text color
                // when selected and the window text color otherwise.
                Brush b = _displayParams.IsEntryEnabled(this) ? selected ? SystemBrushes.HighlightText : SystemBrushes.WindowText : SystemBrushes.FromSystemColor(SystemColors.GrayText);

                e.Graphics.DrawString(_text, SystemFonts.DefaultFont, b, new RectangleF(e.Bounds.Left, e.Bounds.Top, e.Bounds.Width, e.Bounds.Height), _defStringFormat);

                return;
            }

            // is used as display?
            bool useReducedNumberOfColorsAndTruncateLast = (e.State & DrawItemState.ComboBoxEdit) == DrawItemState.ComboBoxEdit || _displayParams.UseLimitedNumberOfColors;

            updateImage(e.Bounds.Size, e.Graphics, useReducedNumberOfColorsAndTruncateLast);

            e.Graphics.DrawImage(_bitmap, new Point(e.Bounds.Left, e.Bounds.Top));
        }

        /// <summary>
        /// Get the index of the bursh/octagon/color at the mouse position
        /// </summary>
        /// <param name="point">The click position</param>
        /// <param name="itemRectangle">The bounds of the item</param>
        /// <returns>-1 if invalid, else the index</returns>
        public int GetIndexOfColorCombinationEntryAt(Point point, Rectangle itemRectangle)
        {
            // Only combinations map a click to a single color; ramps always return -1.
            if(!(_colorCombi is RgColorCombination))
                return -1;

            int colorsPerLine = numberOfColors();

            RgBrush[] brushes = ((RgColorCombination)_colorCombi).Brushes;

            int rest = 0;
            float entryWidth = (float)itemRectangle.Width / colorsPerLine;

            for (int i = 0; i < brushes.Length; ++i)
            {
                // Same layout math as updateImage. For 4 per row, i=3 gives rest 0, so it is the
                // last column of row 0; i=4 gives rest 1 and row 1.
                int mult = Math.DivRem(i + 1, colorsPerLine, out rest);

                int row = i == 0 ? 0 : rest > 0 ? mult : mult - 1;

                // Unlike updateImage, x has no left margin and is not offset by the item's Left
                // edge, so hits are tested in item-relative x.
                int x = rest == 0 ? (int)Math.Round((colorsPerLine - 1) * entryWidth) :  (int)Math.Round((rest - 1) * entryWidth);

                int y = itemRectangle.Top + VERTICAL_MARGIN + row * _itemRowHeight;

                if(point.X >= x && point.X <= x + (int)entryWidth && point.Y >= y && point.Y <= y + _itemRowHeight)
                {
                    return i;
                }
                else if(_displayParams.UseLimitedNumberOfColors && i == _displayParams.LimitedNumberOfColors - 1)
                {
                    return -1;
                }
            }

            return -1;

        }

        /// <summary>
        /// Releases the bitmap (if possible)
        /// </summary>
        public void Dispose()
        {
            if (_bitmap != null)
            {
                _bitmap.Dispose();
                _bitmap = null;
            }
        }

        /// <summary>
        /// Returns whether two Color CombinationListEntry are equal, that means color combinations have the same number of colors
        /// and the same color.
        /// </summary>
        /// <param name="colorCombi"></param>
        /// <returns></returns>
        public bool ColorCombinationEquals(Object colorCombi)
        {
            int nof = 0;
            if (colorCombi == null || _isStringEntry)
            {
                return false;
            }

            if (_colorCombi is RgColorRamp)
            {
                nof = numberOfColors();
            }
            else if (_colorCombi is RgColorCombination)
            {
                // The limited count only matches a combination that has exactly that many brushes,
                // because of the length check further down.
                nof = _displayParams.UseLimitedNumberOfColors ? _displayParams.LimitedNumberOfColors : ((RgColorCombination)_colorCombi).Brushes.Length;
            }

            if (_colorCombi is RgColorRamp)
            {
                if (colorCombi is RgColorRamp)
                    return ((RgColorRamp)_colorCombi).Equals(colorCombi);

                if (colorCombi is RgColorCombination)
                {
                    RgBrush[] brushes = ((RgColorCombination)colorCombi).Brushes;
                    return ((RgColorRamp)_colorCombi).ColorsEquals(brushes, nof);
                }

                if (colorCombi is RgBrush[])
                    return ((RgColorRamp)_colorCombi).ColorsEquals((RgBrush[])colorCombi, nof);
            }
            else if (_colorCombi is RgColorCombination)
            {
                RgColorCombination cc = (RgColorCombination)_colorCombi;

                RgBrush[] brushes = null;

                if (colorCombi is RgColorRamp)
                {
                    RgColorRamp cr = (RgColorRamp)colorCombi;
                    // The other ramp is sampled at this entry's displayed color count so the
                    // brushes can be compared one by one.
                    brushes = cr.GetBrushes(nof);
                }
                else if (colorCombi is RgColorCombination)
                    brushes = ((RgColorCombination)colorCombi).Brushes;
                else if (colorCombi is RgBrush[])
                    brushes = (RgBrush[])colorCombi;
                else
                    return false;

                if (cc.Brushes.Length != nof || brushes.Length != nof)
                    return false;

                for (int i = 0; i < nof; i++)
                {
                    if (!cc.Brushes[i].MembersEqual(brushes[i]))
                        return false;
                }
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return _text;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Number of colors, depends on UseLimitedNumberOfColors property
        /// </summary>
        /// <returns></returns>
        private int numberOfColors()
        {
            if (!_displayParams.UseLimitedNumberOfColors)
                return _displayParams.DefaultNumberOfColors;

            return _displayParams.LimitedNumberOfColors;
        }

        /// <summary>
        /// Create the image
        /// </summary>
        /// <param name="size">Size of the image</param>
        /// <param name="g">Graphics object</param>
        /// <param name="truncate">Whether the last visible entry should be truncated to indicate more</param>
        private void updateImage(System.Drawing.Size size, Graphics g, bool truncate)
        {
            int colorsPerLine = numberOfColors();

            bool createNewBitmap = false;

            bool truncateReally = false;

            // bounds of item are invalid?
            if (size.Width == 0 || size.Height == 0)
                return;

            // so the width of one entry
            float entryWidth = (float)(size.Width - 2 * VERTICAL_MARGIN) / colorsPerLine;

            if(_colorCombi is RgColorCombination)
            {
                bool isTruncationRequired = (((RgColorCombination)_colorCombi).Brushes.Length > colorsPerLine);

                if(isTruncationRequired == true && truncate == true)
                {
                    truncateReally = true;
                }

                if(isTruncationRequired == true)
                {
                    // Only combinations wider than one row depend on the truncate flag, so only
                    // they are redrawn when it changes.
                    if(truncate != _truncated)
                    {
                        createNewBitmap = true;
                        if(_bitmap != null)
                        {
                            _bitmap.Dispose();
                            _bitmap = null;
                        }
                    }

                    _truncated = truncate;
                }
            }

            if(_bitmap != null)
            {
                if(_bitmap.Size.Equals(size) == false)
                {
                    createNewBitmap = true;
                    _bitmap.Dispose();
                    _bitmap = null;
                }
            }

            if (_bitmap == null || _bitmap.Size.Equals(size) == false)
            {
                _bitmap = new Bitmap(size.Width, size.Height, g);
                createNewBitmap = true;
            }

            if(createNewBitmap == false)
                return;

            Graphics gr = Graphics.FromImage(_bitmap);
            try
            {
            gr.Clear(Color.Transparent);

            if (_colorCombi is RgColorRamp)
            {
                Color[] colors = ((RgColorRamp)_colorCombi).GetColors(colorsPerLine, false);

                if (colors == null || colors.Length == 0)
                    return;

                for (int i = 0; i < colors.Length; i++)
                {
                    Brush b = new SolidBrush(colors[i]);
                    // first entry has a left margin
                    int entryX = (int)Math.Round(VERTICAL_MARGIN + entryWidth * i);
                    drawEntryBackground(gr, entryX, VERTICAL_MARGIN, entryWidth, _itemRowHeight);
                    gr.FillRectangle(b, entryX, VERTICAL_MARGIN, entryWidth, _itemRowHeight);
                    b.Dispose();
                }
            }
            else if (_colorCombi is RgColorCombination)
            {
                RgBrush[] brushes = ((RgColorCombination)_colorCombi).Brushes;

                if (brushes == null || brushes.Length == 0 || colorsPerLine == 0)
                    return;

                int rest = 0;

                // is the rect truncated off a little bit for overflow?
                bool rollOver = 2 * VERTICAL_MARGIN + (int)Math.Round(brushes.Length * entryWidth) > size.Width;

                StringFormat sFormat = new StringFormat();
                sFormat.LineAlignment = StringAlignment.Center;

                for (int i = 0; i < brushes.Length; ++i)
                {
                    // mult starts with "1", because i starts at 0
                    int mult = Math.DivRem(i + 1, colorsPerLine, out rest);

                    int row = i == 0 ? 0 : rest > 0 ? mult : mult - 1;

                    // Every column, the last one (rest 0) included, is offset by the left margin.
                    int entryX = rest == 0 ? (int)Math.Round((colorsPerLine - 1) * entryWidth + VERTICAL_MARGIN) : (int)Math.Round((rest - 1) * entryWidth + VERTICAL_MARGIN);
                    int truncateWidth = 20;
                    // draw only the first few, so all entries fit into the control
                    if (truncateReally && rollOver && (entryX + entryWidth + truncateWidth > size.Width))
                    {
                        int newWidth = (size.Width - entryX - truncateWidth);
                        gr.SetClip(new RectangleF(entryX, VERTICAL_MARGIN + row * _itemRowHeight, newWidth, _itemRowHeight));
                        brushes[i].DrawTo(gr, PreviewBackground.White);
                        gr.ResetClip();

                        // The ellipsis is always placed on the first row, which matches the
                        // single-line truncated view.
                        RectangleF truncateRect = new RectangleF(entryX + newWidth, VERTICAL_MARGIN, truncateWidth, _itemRowHeight);
                        gr.DrawString(". . .", SystemFonts.DefaultFont, Brushes.Black, truncateRect, sFormat);
                        break;
                        
                    }
                    
                    gr.SetClip(new RectangleF(entryX, VERTICAL_MARGIN + row * _itemRowHeight, entryWidth, _itemRowHeight));
                    brushes[i].DrawTo(gr, PreviewBackground.White);
                    gr.ResetClip();
                    
                }
                sFormat.Dispose();
            }
            }
            finally
            {
                gr.Dispose();
            }
        }

        /// <summary>
        /// Draws a small light grey diamond (radius 2) at the center of the cell before the color
        /// is filled over it.
        /// </summary>
        private void drawEntryBackground(Graphics graphics, float x, float y, float width, float height)
        {
            Point center = new Point((int)(x + width / 2.0f), (int)(y+ height/ 2.0f));
            Point[] points = new Point[4];
            points[0] = new Point(center.X, center.Y - 2);
            points[1] = new Point(center.X + 2, center.Y);
            points[2] = new Point(center.X, center.Y + 2);
            points[3] = new Point(center.X - 2, center.Y);
            graphics.DrawPolygon(Pens.LightGray, points);
        }
        #endregion
    }
}
