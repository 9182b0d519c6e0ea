using System.Drawing;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// The look of a table of contents: one cell format per heading level for the contents
    /// column and for the page number column, the six line pens (top, row delimiters, bottom,
    /// left, column delimiters, right), numbering, background and the relative column widths.
    /// </summary>
    public class TOCFormat
    {
        private const int LEVEL_COUNT = 5;
        private const int LINE_COUNT = 6;

        private CellFormat[] _contentLevelFormats;
        private CellFormat[] _pageLevelFormats;
        private PenDescription[] _lineFormats;
        private bool _autoNumerate;
        private BrushDescription _background;
        private float[] _columnWidths;

        public TOCFormat(CellFormat[] contentLevelFormats, CellFormat[] pageLevelFormats, PenDescription[] lineFormats, bool autoNumerate, BrushDescription background, float[] columnWidths)
        {
            _contentLevelFormats = contentLevelFormats;
            _pageLevelFormats = pageLevelFormats;
            _lineFormats = lineFormats;
            _autoNumerate = autoNumerate;
            _background = background;
            _columnWidths = columnWidths;
        }

        /// <summary>
        /// Default fonts left-aligned in the contents column and right-aligned page numbers,
        /// default lines, numbering on, a transparent background; the contents column takes four
        /// fifths of the width.
        /// </summary>
        public static TOCFormat CreateDefault()
        {
            CellFormat[] contents = new CellFormat[LEVEL_COUNT];
            CellFormat[] pages = new CellFormat[LEVEL_COUNT];
            for (int i = 0; i < LEVEL_COUNT; i++)
            {
                contents[i] = new CellFormat(FontDescription.CreateDefault(), BrushDescription.CreateDefault(), ContentAlignment.MiddleLeft);
                pages[i] = new CellFormat(FontDescription.CreateDefault(), BrushDescription.CreateDefault(), ContentAlignment.MiddleRight);
            }
            PenDescription[] lines = new PenDescription[LINE_COUNT];
            for (int i = 0; i < LINE_COUNT; i++)
            {
                lines[i] = PenDescription.CreateDefault();
            }
            return new TOCFormat(contents, pages, lines, true, BrushDescription.CreateDefault(), new float[] { 4f, 1f });
        }

        /// <summary>
        /// A deep copy: the cell formats, pens and widths are not shared with this one.
        /// </summary>
        public TOCFormat Clone()
        {
            CellFormat[] contents = new CellFormat[_contentLevelFormats.Length];
            for (int i = 0; i < contents.Length; i++) contents[i] = _contentLevelFormats[i].Clone();
            CellFormat[] pages = new CellFormat[_pageLevelFormats.Length];
            for (int i = 0; i < pages.Length; i++) pages[i] = _pageLevelFormats[i].Clone();
            PenDescription[] lines = new PenDescription[_lineFormats.Length];
            for (int i = 0; i < lines.Length; i++) lines[i] = _lineFormats[i].Clone();
            return new TOCFormat(contents, pages, lines, _autoNumerate, _background, (float[])_columnWidths.Clone());
        }

        public CellFormat[] ContentLevelFormats
        {
            get { return _contentLevelFormats; }
            set { _contentLevelFormats = value; }
        }

        public CellFormat[] PageLevelFormats
        {
            get { return _pageLevelFormats; }
            set { _pageLevelFormats = value; }
        }

        public PenDescription[] LineFormats
        {
            get { return _lineFormats; }
            set { _lineFormats = value; }
        }

        public bool AutoNumerate
        {
            get { return _autoNumerate; }
            set { _autoNumerate = value; }
        }

        public BrushDescription Background
        {
            get { return _background; }
            set { _background = value; }
        }

        public float[] ColumnWidths
        {
            get { return _columnWidths; }
            set { _columnWidths = value; }
        }
    }
}
