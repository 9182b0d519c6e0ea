// Stand-in for the spreadsheet library (FarPoint Spread), written from the program's calls:
// the sheet (SheetView) with its cells, rows, columns, headers, styles, skins and sorting.
// A sheet holds the data; the FpSpread control shows and edits the active sheet.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;

namespace FarPoint.Win.Spread
{
    public enum SplitBoxPolicy { AsNeeded, Always, Never, AlwaysVisible }
    public enum ScrollBarPolicy { AsNeeded, Always, Never }
    public enum CellVerticalAlignment { General, Top, Center, Bottom }
    public enum CellHorizontalAlignment { General, Left, Center, Right }
    public enum GridLineType { None, Flat, Raised, Lowered }
    public enum GridLines { None, Horizontal, Vertical, Both }
    public enum TextTipPolicy { Off, Floating, Fixed }
    public enum InputMapMode { WhenFocused, WhenAncestorOfFocused }
    public enum SpreadActions { None, StartEditing }
    [Flags]
    public enum SelectionBlockOptions { None = 0, Cells = 1, Rows = 2, Columns = 4, Sheet = 8, Remove = 16 }
    /// <summary>Never: the header writes no text of its own, as Blank.</summary>
    public enum HeaderAutoText { Default, Blank, Numbers, Letters, Never = Blank }
    public enum CursorType { Normal, DataArea, ColumnHeader, RowHeader, SplitBar, PointingDevice }
    public enum PrintOrientation { Auto, Portrait, Landscape }
    public enum PrintPageOrder { Auto, DownThenOver, OverThenDown }
    public enum VerticalPosition { Nearest, Top, Center, Bottom }
    public enum HorizontalPosition { Nearest, Left, Center, Right }
    public enum OperationMode { Normal, ReadOnly, RowMode, SingleSelect, MultiSelect, ExtendedSelect }
    [Flags]
    public enum SearchFoundFlags { None = 0, CellFound = 1, RowCellFound = 2 }
    public enum ButtonDrawModes { None, CurrentCell, CurrentRow, CurrentColumn, AlwaysPrimaryButton }

    /// <summary>The colours and font a renderer paints a cell with.</summary>
    public class Appearance
    {
        public Color BackColor { get; set; } = SystemColors.Window;
        public Color ForeColor { get; set; } = SystemColors.WindowText;
        public Color LockBackColor { get; set; } = Color.Empty;
        public Font Font { get; set; } = Control.DefaultFont;
        internal CellHorizontalAlignment HorizontalAlignment;
        internal CellVerticalAlignment VerticalAlignment;
    }

    /// <summary>The default look of a sheet, a header or the sheet corner.</summary>
    public class StyleInfo
    {
        public Color BackColor { get; set; } = Color.Empty;
        public Color ForeColor { get; set; } = Color.Empty;
        public Font Font { get; set; }
        public bool Locked { get; set; }
        public CellHorizontalAlignment HorizontalAlignment { get; set; }
        public CellVerticalAlignment VerticalAlignment { get; set; }
        /// <summary>The name of the style this one is based on.</summary>
        public string Parent { get; set; }
    }

    /// <summary>The look of the text tips.</summary>
    public class TipAppearance
    {
        public TipAppearance() { }
        public TipAppearance(Color backColor, Color foreColor, Font font) { BackColor = backColor; ForeColor = foreColor; Font = font; }
        public Color BackColor { get; set; } = SystemColors.Info;
        public Color ForeColor { get; set; } = SystemColors.InfoText;
        public Font Font { get; set; } = Control.DefaultFont;
    }

    public class GridLine
    {
        public GridLine() : this(GridLineType.Flat) { }
        public GridLine(GridLineType type) : this(type, SystemColors.ControlDark) { }
        public GridLine(GridLineType type, Color color) : this(type, color, color, color) { }
        public GridLine(GridLineType type, Color color, Color highlightColor, Color shadowColor) : this(type, color, highlightColor, shadowColor, 1) { }
        public GridLine(GridLineType type, Color color, Color highlightColor, Color shadowColor, int width)
        {
            Type = type; Color = color; HighlightColor = highlightColor; ShadowColor = shadowColor; Width = width;
        }
        public GridLineType Type { get; }
        public Color Color { get; }
        public Color HighlightColor { get; }
        public Color ShadowColor { get; }
        public int Width { get; }
    }

    public class Keystroke
    {
        public Keystroke(Keys keyCode, Keys modifiers) : this(keyCode, modifiers, false) { }
        public Keystroke(Keys keyCode, Keys modifiers, bool keyUp) { KeyCode = keyCode; Modifiers = modifiers; KeyUp = keyUp; }
        public Keys KeyCode { get; }
        public Keys Modifiers { get; }
        public bool KeyUp { get; }
    }

    /// <summary>Which action a key starts in the control.</summary>
    public class InputMap
    {
        internal readonly Dictionary<Keys, SpreadActions> Map = new Dictionary<Keys, SpreadActions>();
        public void Put(Keystroke keystroke, SpreadActions action)
        {
            // The keystroke's KeyUp flag takes no part in the key, so a key-up mapping overwrites
            // the key-down mapping of the same key. Spread keeps the two apart.
            Map[keystroke.KeyCode | keystroke.Modifiers] = action;
        }
    }

    public class SortInfo
    {
        public SortInfo(int index, bool ascending) { Index = index; Ascending = ascending; }
        public int Index { get; }
        public bool Ascending { get; }
    }

    public class PrintInfo
    {
        public PrintOrientation Orientation { get; set; }
        public PrintPageOrder PageOrder { get; set; }
        public System.Drawing.Printing.PaperSize PaperSize { get; set; }
        public System.Drawing.Printing.PaperSource PaperSource { get; set; }
        public string Printer { get; set; }
        public bool ShowBorder { get; set; } = true;
        public bool ShowColor { get; set; } = true;
        public string JobName { get; set; }
        public bool BestFitRows { get; set; }
        public bool BestFitCols { get; set; }
        public PrintMargin Margin { get; set; } = new PrintMargin(0, 0, 0, 0, 0, 0);
    }

    /// <summary>Page margins in hundredths of an inch.</summary>
    public class PrintMargin
    {
        public PrintMargin(int left, int top, int right, int bottom, int header, int footer)
        {
            Left = left; Top = top; Right = right; Bottom = bottom; Header = header; Footer = footer;
        }
        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
        public int Header { get; }
        public int Footer { get; }
    }

    /// <summary>A set of colours applied to a sheet at once.</summary>
    public class SheetSkin
    {
        public SheetSkin(string name, Color backColor, Color cellBackColor, Color cellForeColor, Color gridLineColor, GridLines gridLines,
            Color headerBackColor, Color headerForeColor, Color selectionBackColor, Color selectionForeColor, Color evenRowBackColor,
            Color oddRowBackColor, bool showColumnHeader, bool showRowHeader, bool flatColumnHeader, bool flatRowHeader, bool headerFontBold)
        {
            Name = name; BackColor = backColor; CellBackColor = cellBackColor; CellForeColor = cellForeColor; GridLineColor = gridLineColor;
            GridLines = gridLines; HeaderBackColor = headerBackColor; HeaderForeColor = headerForeColor; SelectionBackColor = selectionBackColor;
            SelectionForeColor = selectionForeColor; EvenRowBackColor = evenRowBackColor; OddRowBackColor = oddRowBackColor;
            ShowColumnHeader = showColumnHeader; ShowRowHeader = showRowHeader; FlatColumnHeader = flatColumnHeader; FlatRowHeader = flatRowHeader;
            HeaderFontBold = headerFontBold;
        }
        public string Name { get; }
        public Color BackColor { get; }
        public Color CellBackColor { get; }
        public Color CellForeColor { get; }
        public Color GridLineColor { get; }
        public GridLines GridLines { get; }
        public Color HeaderBackColor { get; }
        public Color HeaderForeColor { get; }
        public Color SelectionBackColor { get; }
        public Color SelectionForeColor { get; }
        public Color EvenRowBackColor { get; }
        public Color OddRowBackColor { get; }
        public bool ShowColumnHeader { get; }
        public bool ShowRowHeader { get; }
        public bool FlatColumnHeader { get; }
        public bool FlatRowHeader { get; }
        public bool HeaderFontBold { get; }

        public void Apply(SheetView sheet)
        {
            sheet.ActiveSkin = this;
        }
    }

    /// <summary>What one cell holds.</summary>
    internal class CellData
    {
        public object Value;
        public BaseCellType CellType;
        public IRenderer Renderer;
        public bool? Locked;
        public Color BackColor = Color.Empty, ForeColor = Color.Empty;
        public Font Font;
        public CellHorizontalAlignment? HorizontalAlignment;
        public CellVerticalAlignment? VerticalAlignment;
        public int ColumnSpan = 1;
        public object Border;
        public NumberFormatInfo ParseFormatInfo;
        public string ParseFormatString;
    }

    /// <summary>What one row or column holds beside its cells.</summary>
    internal class LineData
    {
        public float Size;
        public bool Visible = true, Resizable = true;
        public bool? Locked;
        public string Label;
        public object Tag;
        public BaseCellType CellType;
        public IRenderer Renderer;
        public Color BackColor = Color.Empty, ForeColor = Color.Empty;
        public Font Font;
        public CellHorizontalAlignment? HorizontalAlignment;
        public CellVerticalAlignment? VerticalAlignment;
        public SortIndicator SortIndicator;
        public bool ShowSortIndicator = true;
        public object Border;

        public LineData Copy() => (LineData)MemberwiseClone();
    }

    /// <summary>A grid of cells with row and column data: the data area of a sheet, or one of its headers.</summary>
    public class CellGrid
    {
        internal readonly List<LineData> RowList = new List<LineData>();
        internal readonly List<LineData> ColumnList = new List<LineData>();
        internal readonly List<Dictionary<int, CellData>> Data = new List<Dictionary<int, CellData>>();
        internal float DefaultRowHeight = 20, DefaultColumnWidth = 60;
        internal LineData RowTemplate, ColumnTemplate;
        internal SheetView Sheet;
        internal List<LineData> SharedColumns, SharedRows;

        internal List<LineData> RowsOf => SharedRows ?? RowList;
        internal List<LineData> ColumnsOf => SharedColumns ?? ColumnList;

        internal int GridRowCount
        {
            get { return RowsOf.Count; }
            set
            {
                if (SharedRows == null) Resize(RowList, value, RowTemplate ?? (RowTemplate = new LineData { Size = DefaultRowHeight }));
                while (Data.Count < value) Data.Add(new Dictionary<int, CellData>());
                if (Data.Count > value) Data.RemoveRange(value, Data.Count - value);
                Sheet?.Touch(true);
            }
        }

        internal int GridColumnCount
        {
            get { return ColumnsOf.Count; }
            set
            {
                if (SharedColumns == null) Resize(ColumnList, value, ColumnTemplate ?? (ColumnTemplate = new LineData { Size = DefaultColumnWidth }));
                foreach (var row in Data)
                {
                    var drop = new List<int>();
                    foreach (int c in row.Keys) if (c >= value) drop.Add(c);
                    foreach (int c in drop) row.Remove(c);
                }
                Sheet?.Touch(true);
            }
        }

        private static void Resize(List<LineData> list, int count, LineData template)
        {
            count = Math.Max(0, count);
            while (list.Count < count) list.Add(template.Copy());
            if (list.Count > count) list.RemoveRange(count, list.Count - count);
        }

        internal CellData Get(int row, int column, bool create)
        {
            if (row < 0 || column < 0) return null;
            while (create && Data.Count <= row) Data.Add(new Dictionary<int, CellData>());
            if (row >= Data.Count) return null;
            CellData d;
            if (!Data[row].TryGetValue(column, out d) && create)
            {
                d = new CellData();
                Data[row][column] = d;
            }
            return d;
        }

        public Cells Cells => new Cells(this);
        public Columns Columns => new Columns(this);
        public Rows Rows => new Rows(this);

        /// <summary>The cell type, renderer, lock and look that apply to a cell after rows, columns and defaults.</summary>
        internal IRenderer RendererAt(int row, int column)
        {
            var d = Get(row, column, false);
            if (d?.Renderer != null) return d.Renderer;
            if (d?.CellType != null) return d.CellType;
            var r = OwnRow(row);
            var c = OwnColumn(column);
            if (c?.Renderer != null) return c.Renderer;
            return (IRenderer)r?.CellType ?? c?.CellType;
        }

        internal BaseCellType CellTypeAt(int row, int column)
        {
            var d = Get(row, column, false);
            if (d?.CellType != null) return d.CellType;
            var r = OwnRow(row);
            var c = OwnColumn(column);
            return r?.CellType ?? c?.CellType;
        }

        internal bool LockedAt(int row, int column, bool defaultLocked)
        {
            var d = Get(row, column, false);
            if (d?.Locked != null) return d.Locked.Value;
            var r = OwnRow(row);
            if (r?.Locked != null) return r.Locked.Value;
            var c = OwnColumn(column);
            if (c?.Locked != null) return c.Locked.Value;
            return defaultLocked;
        }

        internal Appearance AppearanceAt(int row, int column, StyleInfo style)
        {
            var d = Get(row, column, false);
            var r = OwnRow(row);
            var c = OwnColumn(column);
            var a = new Appearance();
            a.BackColor = First(d?.BackColor, r?.BackColor, c?.BackColor, style.BackColor, a.BackColor);
            a.ForeColor = First(d?.ForeColor, r?.ForeColor, c?.ForeColor, style.ForeColor, a.ForeColor);
            a.Font = d?.Font ?? r?.Font ?? c?.Font ?? style.Font ?? a.Font;
            a.HorizontalAlignment = d?.HorizontalAlignment ?? r?.HorizontalAlignment ?? c?.HorizontalAlignment ?? style.HorizontalAlignment;
            a.VerticalAlignment = d?.VerticalAlignment ?? r?.VerticalAlignment ?? c?.VerticalAlignment ?? style.VerticalAlignment;
            return a;
        }

        private static Color First(params Color?[] colors)
        {
            foreach (var c in colors) if (c.HasValue && !c.Value.IsEmpty) return c.Value;
            return Color.Empty;
        }

        /// <summary>The row (column) settings that apply to this grid's cells: a header does not take the data area's.</summary>
        private LineData OwnRow(int row) => SharedRows == null && row >= 0 && row < RowList.Count ? RowList[row] : null;
        private LineData OwnColumn(int column) => SharedColumns == null && column >= 0 && column < ColumnList.Count ? ColumnList[column] : null;

        internal object ValueAt(int row, int column) => Get(row, column, false)?.Value;

        internal string TextAt(int row, int column)
        {
            var v = ValueAt(row, column);
            var type = CellTypeAt(row, column);
            return type != null ? type.Format(v) : v == null || v is DBNull ? "" : Convert.ToString(v, CultureInfo.CurrentCulture);
        }
    }

    public class ColumnHeader : CellGrid
    {
        internal ColumnHeader(SheetView sheet) { Sheet = sheet; SharedColumns = sheet.ColumnList; GridRowCount = 1; }
        public int RowCount { get { return GridRowCount; } set { GridRowCount = value; } }
        public StyleInfo DefaultStyle { get; set; } = new StyleInfo { BackColor = SystemColors.Control };
        public bool Visible { get { return Sheet.ColumnHeaderVisible; } set { Sheet.ColumnHeaderVisible = value; } }
        public HeaderAutoText AutoText { get; set; } = HeaderAutoText.Default;
        public GridLine HorizontalGridLine { get; set; } = new GridLine(GridLineType.Flat);
        public GridLine VerticalGridLine { get; set; } = new GridLine(GridLineType.Flat);

        internal string Caption(int row, int column)
        {
            var d = Get(row, column, false);
            if (d?.Value != null) return TextAt(row, column);
            if (row == RowCount - 1 && column < ColumnsOf.Count && ColumnsOf[column].Label != null) return ColumnsOf[column].Label;
            if (row != RowCount - 1 || AutoText == HeaderAutoText.Blank) return "";
            if (AutoText == HeaderAutoText.Numbers || Sheet.ReferenceStyle == ReferenceStyle.R1C1) return (column + 1).ToString();
            return Letters(column);
        }

        internal static string Letters(int column)
        {
            var sb = new StringBuilder();
            for (int n = column + 1; n > 0; n = (n - 1) / 26) sb.Insert(0, (char)('A' + (n - 1) % 26));
            return sb.ToString();
        }
    }

    public class RowHeader : CellGrid
    {
        internal RowHeader(SheetView sheet) { Sheet = sheet; SharedRows = sheet.RowList; DefaultColumnWidth = 35; GridColumnCount = 1; }
        public int ColumnCount { get { return GridColumnCount; } set { GridColumnCount = value; } }
        public StyleInfo DefaultStyle { get; set; } = new StyleInfo { BackColor = SystemColors.Control };
        public bool Visible { get { return Sheet.RowHeaderVisible; } set { Sheet.RowHeaderVisible = value; } }
        public HeaderAutoText AutoText { get; set; } = HeaderAutoText.Default;
        public GridLine HorizontalGridLine { get; set; } = new GridLine(GridLineType.Flat);
        public GridLine VerticalGridLine { get; set; } = new GridLine(GridLineType.Flat);

        internal string Caption(int row, int column)
        {
            var d = Get(row, column, false);
            if (d?.Value != null) return TextAt(row, column);
            if (column == ColumnCount - 1 && row < RowsOf.Count && RowsOf[row].Label != null) return RowsOf[row].Label;
            if (column != ColumnCount - 1 || AutoText == HeaderAutoText.Blank) return "";
            if (AutoText == HeaderAutoText.Letters) return ColumnHeader.Letters(row);
            return (row + 1).ToString();
        }
    }

    /// <summary>A block of cells; the properties read the first cell and set every cell.</summary>
    public class Cell
    {
        private readonly CellGrid _Grid;
        private readonly int _Row, _Column, _Row2, _Column2;
        internal Cell(CellGrid grid, int row, int column, int row2, int column2)
        {
            _Grid = grid; _Row = row; _Column = column; _Row2 = row2; _Column2 = column2;
        }
        private CellData First => _Grid.Get(_Row, _Column, false);
        private void Set(Action<CellData> set, bool layout = false)
        {
            for (int r = _Row; r <= _Row2; r++)
                for (int c = _Column; c <= _Column2; c++)
                    set(_Grid.Get(r, c, true));
            _Grid.Sheet?.Touch(layout);
        }

        public Row Row => new Row(_Grid, _Row, _Row);
        public Column Column => new Column(_Grid, _Column, _Column);

        public object Value
        {
            get { return First?.Value; }
            set
            {
                // CellChanged tells of a changed value: setting the value a cell holds raises none
                bool changed = !Equals(First?.Value, value);
                Set(d => d.Value = value);
                if (changed)
                    _Grid.Sheet?.OnCellChanged(_Grid, _Row, _Column);
            }
        }

        public string Text
        {
            get { return _Grid.TextAt(_Row, _Column); }
            set
            {
                var type = _Grid.CellTypeAt(_Row, _Column);
                object v = type != null ? type.Parse(value) : value;
                Value = v;
            }
        }

        public BaseCellType CellType { get { return First?.CellType; } set { Set(d => d.CellType = value); } }
        public IRenderer Renderer { get { return First?.Renderer; } set { Set(d => d.Renderer = value); } }
        /// <summary>
        /// The getter reads only cell, row and column settings, with false as the fallback. It
        /// ignores the sheet's DefaultStyle.Locked, unlike Spread, where a cell with no setting of
        /// its own takes Locked from the sheet's default style.
        /// </summary>
        public bool Locked { get { return _Grid.LockedAt(_Row, _Column, false); } set { Set(d => d.Locked = value); } }
        public Color BackColor { get { return First?.BackColor ?? Color.Empty; } set { Set(d => d.BackColor = value); } }
        public Color ForeColor { get { return First?.ForeColor ?? Color.Empty; } set { Set(d => d.ForeColor = value); } }
        public Font Font { get { return First?.Font; } set { Set(d => d.Font = value, true); } }
        public CellHorizontalAlignment HorizontalAlignment { get { return First?.HorizontalAlignment ?? CellHorizontalAlignment.General; } set { Set(d => d.HorizontalAlignment = value); } }
        public CellVerticalAlignment VerticalAlignment { get { return First?.VerticalAlignment ?? CellVerticalAlignment.General; } set { Set(d => d.VerticalAlignment = value); } }
        public object Border { get { return First?.Border; } set { Set(d => d.Border = value); } }
        public int ColumnSpan { get { return First?.ColumnSpan ?? 1; } set { Set(d => d.ColumnSpan = Math.Max(1, value), true); } }
        /// <summary>The number format the cell's text is read with.</summary>
        public object ParseFormatInfo
        {
            get
            {
                var d = _Grid.Get(_Row, _Column, true);
                return d.ParseFormatInfo ?? (d.ParseFormatInfo = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone());
            }
            set { Set(d => d.ParseFormatInfo = value as NumberFormatInfo); }
        }
        public string ParseFormatString { get { return First?.ParseFormatString; } set { Set(d => d.ParseFormatString = value); } }
    }

    public class Cells
    {
        private readonly CellGrid _Grid;
        internal Cells(CellGrid grid) { _Grid = grid; }
        public Cell this[int row, int column] => new Cell(_Grid, row, column, row, column);
        public Cell this[int row, int column, int row2, int column2] => new Cell(_Grid, row, column, row2, column2);
        public Cell Get(int row, int column) => this[row, column];
        public Cell Get(int row, int column, int row2, int column2) => this[row, column, row2, column2];
    }

    /// <summary>One column or a block of columns; the properties read the first and set them all.</summary>
    public class Column
    {
        private readonly CellGrid _Grid;
        private readonly int _Index, _Index2;
        internal Column(CellGrid grid, int index, int index2) { _Grid = grid; _Index = index; _Index2 = index2; }
        private LineData First => _Index < 0 ? Template : _Grid.ColumnsOf[_Index];
        private LineData Template
        {
            get
            {
                var owner = _Grid.SharedColumns != null ? _Grid.Sheet.DataArea : _Grid;
                return owner.ColumnTemplate ?? (owner.ColumnTemplate = new LineData { Size = owner.DefaultColumnWidth });
            }
        }
        private void Set(Action<LineData> set, bool layout = true)
        {
            if (_Index < 0) set(Template);
            for (int i = Math.Max(0, _Index); i <= _Index2 && i < _Grid.ColumnsOf.Count; i++) set(_Grid.ColumnsOf[i]);
            _Grid.Sheet?.Touch(layout);
        }

        public int Index => _Index;
        public float Width
        {
            get { return First.Size; }
            set { Set(d => d.Size = Math.Max(0, value)); }
        }
        public bool Visible { get { return First.Visible; } set { Set(d => d.Visible = value); } }
        public bool Resizable { get { return First.Resizable; } set { Set(d => d.Resizable = value, false); } }
        public bool Locked { get { return First.Locked ?? false; } set { Set(d => d.Locked = value, false); } }
        public string Label { get { return First.Label; } set { Set(d => d.Label = value); } }
        public BaseCellType CellType { get { return First.CellType; } set { Set(d => d.CellType = value, false); } }
        public IRenderer Renderer { get { return First.Renderer; } set { Set(d => d.Renderer = value, false); } }
        public Color BackColor { get { return First.BackColor; } set { Set(d => d.BackColor = value, false); } }
        public Color ForeColor { get { return First.ForeColor; } set { Set(d => d.ForeColor = value, false); } }
        public Font Font { get { return First.Font; } set { Set(d => d.Font = value, false); } }
        public CellHorizontalAlignment HorizontalAlignment { get { return First.HorizontalAlignment ?? CellHorizontalAlignment.General; } set { Set(d => d.HorizontalAlignment = value, false); } }
        public CellVerticalAlignment VerticalAlignment { get { return First.VerticalAlignment ?? CellVerticalAlignment.General; } set { Set(d => d.VerticalAlignment = value, false); } }
        public SortIndicator SortIndicator { get { return First.SortIndicator; } set { Set(d => d.SortIndicator = value, false); } }
        public bool ShowSortIndicator { get { return First.ShowSortIndicator; } set { Set(d => d.ShowSortIndicator = value, false); } }
        public object Border { get { return First.Border; } set { Set(d => d.Border = value, false); } }

        /// <summary>The width that shows every value of the column.</summary>
        public float GetPreferredWidth()
        {
            float width = 0;
            using (var bmp = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(bmp))
            {
                var style = _Grid.Sheet?.DefaultStyle ?? new StyleInfo();
                for (int r = 0; r < _Grid.RowsOf.Count; r++)
                {
                    var renderer = _Grid.RendererAt(r, _Index) ?? new GeneralCellType();
                    var a = _Grid.AppearanceAt(r, _Index, style);
                    width = Math.Max(width, renderer.GetPreferredSize(g, new Size((int)First.Size, 20), a, _Grid.ValueAt(r, _Index), 1f).Width);
                }
                if (_Grid.Sheet != null && _Grid == _Grid.Sheet.DataArea)
                {
                    var header = _Grid.Sheet.ColumnHeader;
                    for (int r = 0; r < header.RowCount; r++)
                    {
                        var a = header.AppearanceAt(r, _Index, header.DefaultStyle);
                        width = Math.Max(width, g.MeasureString(header.Caption(r, _Index), a.Font).Width + 6);
                    }
                }
            }
            return width;
        }

        public void Invalidate()
        {
            _Grid.Sheet?.Touch(false);
        }
    }

    /// <summary>One row or a block of rows; the properties read the first and set them all.</summary>
    public class Row
    {
        private readonly CellGrid _Grid;
        private readonly int _Index, _Index2;
        internal Row(CellGrid grid, int index, int index2) { _Grid = grid; _Index = index; _Index2 = index2; }
        private LineData First => _Index < 0 ? Template : _Grid.RowsOf[_Index];
        private LineData Template
        {
            get
            {
                var owner = _Grid.SharedRows != null ? _Grid.Sheet.DataArea : _Grid;
                return owner.RowTemplate ?? (owner.RowTemplate = new LineData { Size = owner.DefaultRowHeight });
            }
        }
        private void Set(Action<LineData> set, bool layout = true)
        {
            if (_Index < 0) set(Template);
            for (int i = Math.Max(0, _Index); i <= _Index2 && i < _Grid.RowsOf.Count; i++) set(_Grid.RowsOf[i]);
            _Grid.Sheet?.Touch(layout);
        }

        public int Index => _Index;
        public float Height { get { return First.Size; } set { Set(d => d.Size = Math.Max(0, value)); } }
        public bool Resizable { get { return First.Resizable; } set { Set(d => d.Resizable = value, false); } }
        public bool Visible { get { return First.Visible; } set { Set(d => d.Visible = value); } }
        public bool Locked { get { return First.Locked ?? false; } set { Set(d => d.Locked = value, false); } }
        public string Label { get { return First.Label; } set { Set(d => d.Label = value, false); } }
        public object Tag { get { return First.Tag; } set { Set(d => d.Tag = value, false); } }
        public BaseCellType CellType { get { return First.CellType; } set { Set(d => d.CellType = value, false); } }
        public Color BackColor { get { return First.BackColor; } set { Set(d => d.BackColor = value, false); } }
        public Color ForeColor { get { return First.ForeColor; } set { Set(d => d.ForeColor = value, false); } }
        public Font Font { get { return First.Font; } set { Set(d => d.Font = value, false); } }

        /// <summary>The height that shows every value of the row.</summary>
        public float GetPreferredHeight()
        {
            float height = 0;
            using (var bmp = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(bmp))
            {
                var style = _Grid.Sheet?.DefaultStyle ?? new StyleInfo();
                for (int c = 0; c < _Grid.ColumnsOf.Count; c++)
                {
                    var renderer = _Grid.RendererAt(_Index, c) ?? new GeneralCellType();
                    var a = _Grid.AppearanceAt(_Index, c, style);
                    var size = new Size((int)_Grid.ColumnsOf[c].Size, (int)First.Size);
                    height = Math.Max(height, renderer.GetPreferredSize(g, size, a, _Grid.ValueAt(_Index, c), 1f).Height);
                }
            }
            return Math.Max(height, 1);
        }

        /// <summary>Removes the row from the sheet.</summary>
        public void Remove()
        {
            _Grid.Sheet?.RemoveRows(_Index, _Index2 - _Index + 1);
        }
    }

    public class Columns : IEnumerable
    {
        private readonly CellGrid _Grid;
        internal Columns(CellGrid grid) { _Grid = grid; }
        public int Count
        {
            get { return _Grid.GridColumnCount; }
            set { _Grid.GridColumnCount = value; }
        }
        public Column this[int index] => new Column(_Grid, index, index);
        public Column this[int index, int index2] => new Column(_Grid, index, index2);
        public Column Get(int index) => this[index];
        /// <summary>The settings new columns start with.</summary>
        public Column Default => new Column(_Grid, -1, -1);
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < Count; i++) yield return this[i];
        }
    }

    public class Rows : IEnumerable
    {
        private readonly CellGrid _Grid;
        internal Rows(CellGrid grid) { _Grid = grid; }
        public int Count
        {
            get { return _Grid.GridRowCount; }
            set { _Grid.GridRowCount = value; }
        }
        public Row this[int index] => new Row(_Grid, index, index);
        public Row this[int index, int index2] => new Row(_Grid, index, index2);
        public Row Get(int index) => this[index];
        /// <summary>The settings new rows start with.</summary>
        public Row Default => new Row(_Grid, -1, -1);
        public void Add(int row, int count) => _Grid.Sheet.InsertRows(row, count);
        public void Remove(int row, int count) => _Grid.Sheet.RemoveRows(row, count);
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < Count; i++) yield return this[i];
        }
    }

    public class SheetViewPropertyChangeEventArgs : EventArgs
    {
        public SheetViewPropertyChangeEventArgs(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; }
    }
    public delegate void SheetViewPropertyChangeEventHandler(object sender, SheetViewPropertyChangeEventArgs e);

    /// <summary>A sheet: the cells, rows and columns, their headers, the selection and the active cell.</summary>
    public class SheetView : IDisposable, System.ComponentModel.ISupportInitialize
    {
        internal readonly CellGrid DataArea = new CellGrid();
        internal List<LineData> RowList => DataArea.RowList;
        internal List<LineData> ColumnList => DataArea.ColumnList;
        internal FpSpread Owner;
        private ColumnHeader _ColumnHeader;
        private RowHeader _RowHeader;
        private string _SheetName = "Sheet1";
        private float _ZoomFactor = 1f;
        private object _DataSource;
        private int _InitDepth;
        private bool _PendingLayout, _PendingPaint;

        public SheetView()
        {
            DataArea.Sheet = this;
            Models.Selection.Changed += (s, e) => Owner?.SelectionModelChanged(this);
            _ColumnHeader = new ColumnHeader(this);
            _RowHeader = new RowHeader(this);
            RowCount = 0;
            ColumnCount = 0;
        }

        public event SheetViewPropertyChangeEventHandler PropertyChanged;
        /// <summary>Raised after the program or the user wrote a value in a cell.</summary>
        public event SheetViewEventHandler CellChanged;

        public string SheetName { get { return _SheetName; } set { _SheetName = value; Property("SheetName"); } }
        public int RowCount
        {
            get { return DataArea.GridRowCount; }
            set { DataArea.GridRowCount = Math.Max(0, value); _RowHeader.GridRowCount = Math.Max(0, value); Property("RowCount"); }
        }
        public int ColumnCount
        {
            get { return DataArea.GridColumnCount; }
            set { DataArea.GridColumnCount = Math.Max(0, value); _ColumnHeader.GridColumnCount = Math.Max(0, value); Property("ColumnCount"); }
        }
        public Cells Cells => DataArea.Cells;
        public Columns Columns => DataArea.Columns;
        public Rows Rows => DataArea.Rows;
        public ColumnHeader ColumnHeader => _ColumnHeader;
        public RowHeader RowHeader => _RowHeader;
        public SheetModels Models { get; } = new SheetModels();
        public StyleInfo DefaultStyle { get; set; } = new StyleInfo();
        public StyleInfo SheetCornerStyle { get; set; } = new StyleInfo { BackColor = SystemColors.Control };
        public PrintInfo PrintInfo { get; set; } = new PrintInfo();
        public SheetSkin ActiveSkin
        {
            get { return _ActiveSkin ?? new SheetSkin("Default", GrayAreaBackColor, DefaultStyle.BackColor, DefaultStyle.ForeColor, HorizontalGridLine.Color, GridLines.Both, ColumnHeader.DefaultStyle.BackColor, ColumnHeader.DefaultStyle.ForeColor, SelectionBackColor, SelectionForeColor, EvenRowBackColor, OddRowBackColor, ColumnHeaderVisible, RowHeaderVisible, false, false, false); }
            set
            {
                _ActiveSkin = value;
                if (value != null)
                {
                    GrayAreaBackColor = value.BackColor;
                    if (!value.CellBackColor.IsEmpty) DefaultStyle.BackColor = value.CellBackColor;
                    if (!value.CellForeColor.IsEmpty) DefaultStyle.ForeColor = value.CellForeColor;
                    if (!value.HeaderBackColor.IsEmpty) ColumnHeader.DefaultStyle.BackColor = RowHeader.DefaultStyle.BackColor = value.HeaderBackColor;
                    if (!value.HeaderForeColor.IsEmpty) ColumnHeader.DefaultStyle.ForeColor = RowHeader.DefaultStyle.ForeColor = value.HeaderForeColor;
                    if (!value.SelectionBackColor.IsEmpty) SelectionBackColor = value.SelectionBackColor;
                    if (!value.SelectionForeColor.IsEmpty) SelectionForeColor = value.SelectionForeColor;
                    var line = new GridLine(GridLineType.Flat, value.GridLineColor);
                    var none = new GridLine(GridLineType.None);
                    HorizontalGridLine = value.GridLines == GridLines.Horizontal || value.GridLines == GridLines.Both ? line : none;
                    VerticalGridLine = value.GridLines == GridLines.Vertical || value.GridLines == GridLines.Both ? line : none;
                    ColumnHeaderVisible = value.ShowColumnHeader;
                    RowHeaderVisible = value.ShowRowHeader;
                    if (value.HeaderFontBold) ColumnHeader.DefaultStyle.Font = RowHeader.DefaultStyle.Font = new Font(Control.DefaultFont, FontStyle.Bold);
                    EvenRowBackColor = value.EvenRowBackColor;
                    OddRowBackColor = value.OddRowBackColor;
                }
                Touch(true);
            }
        }
        private SheetSkin _ActiveSkin;
        internal Color EvenRowBackColor = Color.Empty, OddRowBackColor = Color.Empty;

        public bool ColumnHeaderVisible { get { return _ColumnHeaderVisible; } set { _ColumnHeaderVisible = value; Touch(true); } }
        private bool _ColumnHeaderVisible = true;
        public bool RowHeaderVisible { get { return _RowHeaderVisible; } set { _RowHeaderVisible = value; Touch(true); } }
        private bool _RowHeaderVisible = true;
        public GridLine HorizontalGridLine { get; set; } = new GridLine(GridLineType.Flat);
        public GridLine VerticalGridLine { get; set; } = new GridLine(GridLineType.Flat);
        public GridLine SheetCornerHorizontalGridLine { get; set; } = new GridLine(GridLineType.Flat);
        public GridLine SheetCornerVerticalGridLine { get; set; } = new GridLine(GridLineType.Flat);
        public Color GrayAreaBackColor { get; set; } = SystemColors.AppWorkspace;
        public Color SelectionBackColor { get; set; } = SystemColors.Highlight;
        public Color SelectionForeColor { get; set; } = SystemColors.HighlightText;
        public bool AllowNoteEdit { get; set; }
        public AlternatingRows AlternatingRows { get { return _AlternatingRows ?? (_AlternatingRows = new AlternatingRows(this)); } }
        private AlternatingRows _AlternatingRows;
        public OperationMode OperationMode { get { return _OperationMode; } set { _OperationMode = value; Touch(true); } }
        private OperationMode _OperationMode;
        public SelectionPolicy SelectionPolicy { get { return _SelectionPolicy; } set { _SelectionPolicy = value; Touch(true); } }
        private SelectionPolicy _SelectionPolicy = SelectionPolicy.MultiRange;
        public SelectionUnit SelectionUnit { get { return _SelectionUnit; } set { _SelectionUnit = value; Touch(true); } }
        private SelectionUnit _SelectionUnit;
        public ReferenceStyle ReferenceStyle { get { return _ReferenceStyle; } set { _ReferenceStyle = value; Touch(true); } }
        private ReferenceStyle _ReferenceStyle;
        /// <summary>The first rows that stay in view while the other rows scroll.</summary>
        public int FrozenRowCount { get { return _FrozenRowCount; } set { _FrozenRowCount = Math.Max(0, value); Touch(true); } }
        private int _FrozenRowCount;
        public bool RestrictRows { get; set; }
        public bool RestrictColumns { get; set; }
        public float ZoomFactor
        {
            get { return _ZoomFactor; }
            set { _ZoomFactor = Math.Max(0.1f, Math.Min(4f, value)); Touch(true); Property("ZoomFactor"); }
        }

        public int ActiveRowIndex { get; set; }
        public int ActiveColumnIndex { get; set; }
        public Cell ActiveCell => RowCount > 0 && ColumnCount > 0 ? Cells[ActiveRowIndex, ActiveColumnIndex] : null;

        public void SetActiveCell(int row, int column)
        {
            SetActiveCell(row, column, true);
        }

        public void SetActiveCell(int row, int column, bool clearSelection)
        {
            ActiveRowIndex = Math.Max(0, Math.Min(row, RowCount - 1));
            ActiveColumnIndex = Math.Max(0, Math.Min(column, ColumnCount - 1));
            if (clearSelection) Models.Selection.ClearSelection();
            Owner?.ShowActiveSheetCell();
        }

        public void AddSelection(int row, int column, int rowCount, int columnCount)
        {
            Models.Selection.AddSelection(row, column, rowCount, columnCount);
        }

        public void ClearSelection()
        {
            Models.Selection.ClearSelection();
        }

        public CellRange[] GetSelections()
        {
            return Models.Selection.Ranges.ToArray();
        }

        public int SelectionCount => Models.Selection.Ranges.Count;

        public CellRange GetSelection(int index) => Models.Selection.Ranges[index];

        public bool IsSelected(int row, int column) => Models.Selection.IsSelected(row, column);

        public object GetValue(int row, int column) => DataArea.ValueAt(row, column);

        public void SetValue(int row, int column, object value)
        {
            Cells[row, column].Value = value;
        }

        /// <summary>Writes a block of values from a cell on.</summary>
        public void SetArray(int row, int column, object[,] values)
        {
            for (int r = 0; r < values.GetLength(0) && row + r < RowCount; r++)
                for (int c = 0; c < values.GetLength(1) && column + c < ColumnCount; c++)
                    DataArea.Get(row + r, column + c, true).Value = values[r, c];
            Touch(false);
        }

        public HeaderAutoText ColumnHeaderAutoText { get { return ColumnHeader.AutoText; } set { ColumnHeader.AutoText = value; Touch(true); } }

        /// <summary>The text the column header shows for a column when no label is set.</summary>
        public string GetColumnAutoText(int column)
        {
            if (ColumnHeader.AutoText == HeaderAutoText.Numbers || ReferenceStyle == ReferenceStyle.R1C1) return (column + 1).ToString();
            return ColumnHeader.Letters(column);
        }

        public void SetRowVisible(int row, bool visible)
        {
            Rows[row].Visible = visible;
        }

        public void SetRowLabel(int row, int headerColumn, string label)
        {
            RowHeader.Cells[row, headerColumn].Value = label;
        }

        /// <summary>Sets the height of a row; -1 sets every row and the default.</summary>
        public void SetRowHeight(int row, int height)
        {
            if (row < 0) { Rows.Default.Height = height; if (RowCount > 0) Rows[0, RowCount - 1].Height = height; }
            else Rows[row].Height = height;
        }

        public void AddSpanCell(int row, int column, int rowCount, int columnCount)
        {
            // The rowCount argument is ignored and only the column span is stored, so no cell
            // spans several rows here. Spread spans the given rows as well.
            var d = DataArea.Get(row, column, true);
            d.ColumnSpan = Math.Max(1, columnCount);
            Touch(false);
        }

        /// <summary>Clears the values (and with dataOnly false also the looks) of a block of cells.</summary>
        public void ClearRange(int row, int column, int rowCount, int columnCount, bool dataOnly)
        {
            for (int r = Math.Max(0, row); r < row + rowCount && r < DataArea.Data.Count; r++)
                for (int c = Math.Max(0, column); c < column + columnCount; c++)
                {
                    if (dataOnly)
                    {
                        var d = DataArea.Get(r, c, false);
                        if (d != null) d.Value = null;
                    }
                    else DataArea.Data[r].Remove(c);
                }
            Touch(false);
        }

        public void SetColumnSizeable(int column, bool sizeable)
        {
            Columns[column].Resizable = sizeable;
        }

        public void SetColumnShowSortIndicator(int column, bool show)
        {
            ColumnList[column].ShowSortIndicator = show;
            if (!show) ColumnList[column].SortIndicator = SortIndicator.None;
            Touch(false);
        }

        public float GetPreferredColumnWidth(int column)
        {
            return Columns[column].GetPreferredWidth();
        }

        /// <summary>Sorts by a column, or by the next one when it is not ascending, as a user click on the header does.</summary>
        public void AutoSortColumn(int column)
        {
            bool ascending = ColumnList[column].SortIndicator != SortIndicator.Ascending;
            SortRows(column, ascending, true);
        }

        public void SortRows(int column, bool ascending, bool showIndicator)
        {
            SortRows(0, RowCount, new[] { new SortInfo(column, ascending) });
            foreach (var c in ColumnList) c.SortIndicator = SortIndicator.None;
            if (showIndicator && ColumnList[column].ShowSortIndicator)
                ColumnList[column].SortIndicator = ascending ? SortIndicator.Ascending : SortIndicator.Descending;
            Touch(false);
        }

        public void SortRows(int row, int count, SortInfo[] sortInfo)
        {
            count = Math.Min(count, RowCount - row);
            if (count <= 1) return;
            var order = new List<int>();
            for (int i = row; i < row + count; i++) order.Add(i);
            var comparison = new Comparison<int>((a, b) =>
            {
                foreach (var si in sortInfo)
                {
                    int r = CompareValues(DataArea.ValueAt(a, si.Index), DataArea.ValueAt(b, si.Index));
                    if (r != 0) return si.Ascending ? r : -r;
                }
                return a.CompareTo(b);
            });
            order.Sort(comparison);
            var data = new List<Dictionary<int, CellData>>();
            var lines = new List<LineData>();
            foreach (int i in order) { data.Add(DataArea.Data[i]); lines.Add(RowList[i]); }
            // Only the data area's cells and the shared row settings are reordered. Cells held by
            // the row header, which SetRowLabel writes, stay at their old indices, unlike Spread,
            // where header cells move with their rows.
            for (int i = 0; i < count; i++) { DataArea.Data[row + i] = data[i]; RowList[row + i] = lines[i]; }
            Touch(false);
        }

        internal static int CompareValues(object a, object b)
        {
            bool na = a == null || a is DBNull, nb = b == null || b is DBNull;
            if (na || nb) return na == nb ? 0 : na ? -1 : 1;
            if (IsNumber(a) && IsNumber(b)) return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            if (a.GetType() == b.GetType() && a is IComparable ca) return ca.CompareTo(b);
            return string.Compare(Convert.ToString(a, CultureInfo.CurrentCulture), Convert.ToString(b, CultureInfo.CurrentCulture), StringComparison.CurrentCulture);
        }

        private static bool IsNumber(object o)
        {
            return o is double || o is float || o is int || o is long || o is short || o is byte || o is decimal || o is uint || o is ulong;
        }

        internal void InsertRows(int row, int count)
        {
            // Only the data area's cells and the shared row settings shift down. Row header cells,
            // where SetRowLabel writes, keep their indices, unlike Spread, where they move with
            // their rows.
            row = Math.Max(0, Math.Min(row, RowCount));
            var template = DataArea.RowTemplate ?? new LineData { Size = DataArea.DefaultRowHeight };
            for (int i = 0; i < count; i++)
            {
                DataArea.Data.Insert(row, new Dictionary<int, CellData>());
                RowList.Insert(row, template.Copy());
            }
            Touch(true);
        }

        internal void RemoveRows(int row, int count)
        {
            count = Math.Min(count, RowCount - row);
            if (count <= 0) return;
            // As with inserting, the row header's cells are not removed or shifted with these
            // rows, unlike Spread.
            DataArea.Data.RemoveRange(row, count);
            RowList.RemoveRange(row, count);
            Touch(true);
        }

        /// <summary>Puts the rows of a table (DataTable, DataSet, DataView or list of rows) in the sheet.</summary>
        public object DataSource
        {
            get { return _DataSource; }
            // The values are copied once. Later changes to the table do not show, and edits in the
            // sheet are not written back, unlike Spread, which stays bound to its source. Any
            // source other than a DataSet, DataTable or DataView, a list included, leaves the
            // cells as they are.
            set
            {
                _DataSource = value;
                DataView view = null;
                if (value is DataSet ds && ds.Tables.Count > 0) view = ds.Tables[0].DefaultView;
                else if (value is DataTable dt) view = dt.DefaultView;
                else if (value is DataView dv) view = dv;
                if (view == null) { Touch(true); return; }
                RowCount = 0;
                ColumnCount = view.Table.Columns.Count;
                for (int c = 0; c < view.Table.Columns.Count; c++)
                {
                    var col = view.Table.Columns[c];
                    ColumnList[c].Label = string.IsNullOrEmpty(col.Caption) ? col.ColumnName : col.Caption;
                    ColumnList[c].CellType = col.DataType == typeof(bool) ? new CheckBoxCellType() : null;
                }
                RowCount = view.Count;
                for (int r = 0; r < view.Count; r++)
                    for (int c = 0; c < view.Table.Columns.Count; c++)
                        DataArea.Get(r, c, true).Value = view[r][c];
                Touch(true);
            }
        }

        /// <summary>Empties the sheet.</summary>
        public void Reset()
        {
            _DataSource = null;
            RowCount = 0;
            ColumnCount = 0;
            ColumnHeader.RowCount = 1;
            RowHeader.ColumnCount = 1;
            Models.Selection.ClearSelection();
            ActiveRowIndex = ActiveColumnIndex = 0;
            Touch(true);
        }

        /// <summary>Copies the selected cells (or the active cell) as tab separated text.</summary>
        public void ClipboardCopy()
        {
            var ranges = GetSelections();
            int r0 = ActiveRowIndex, c0 = ActiveColumnIndex, r1 = r0, c1 = c0;
            if (ranges.Length > 0)
            {
                r0 = int.MaxValue; c0 = int.MaxValue; r1 = -1; c1 = -1;
                foreach (var cr in ranges)
                {
                    int rs = cr.Row < 0 ? 0 : cr.Row, re = cr.Row < 0 ? RowCount - 1 : cr.Row + cr.RowCount - 1;
                    int cs = cr.Column < 0 ? 0 : cr.Column, ce = cr.Column < 0 ? ColumnCount - 1 : cr.Column + cr.ColumnCount - 1;
                    r0 = Math.Min(r0, rs); r1 = Math.Max(r1, re); c0 = Math.Min(c0, cs); c1 = Math.Max(c1, ce);
                }
            }
            var sb = new StringBuilder();
            for (int r = Math.Max(0, r0); r <= r1 && r < RowCount; r++)
            {
                for (int c = Math.Max(0, c0); c <= c1 && c < ColumnCount; c++)
                {
                    if (c > c0) sb.Append('\t');
                    sb.Append(DataArea.TextAt(r, c));
                }
                sb.Append("\r\n");
            }
            if (sb.Length > 0)
            {
                try { Clipboard.SetText(sb.ToString()); } catch (Exception) { }
            }
        }

        internal void OnCellChanged(CellGrid grid, int row, int column)
        {
            Touch(false);
            if (grid == DataArea) CellChanged?.Invoke(this, new SheetViewEventArgs(this, row, column));
        }

        internal void Touch(bool layout)
        {
            if (_InitDepth > 0)
            {
                _PendingLayout |= layout;
                _PendingPaint = true;
                return;
            }
            Owner?.SheetChanged(this, layout);
        }

        public void BeginInit()
        {
            _InitDepth++;
        }

        public void EndInit()
        {
            if (_InitDepth > 0 && --_InitDepth == 0 && _PendingPaint)
            {
                bool layout = _PendingLayout;
                _PendingLayout = _PendingPaint = false;
                Touch(layout);
            }
        }

        private void Property(string name)
        {
            PropertyChanged?.Invoke(this, new SheetViewPropertyChangeEventArgs(name));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Owner = null;
        }
    }

    /// <summary>The sheet's alternating row styles: Get(0) colours the even rows, Get(1) the odd ones.</summary>
    public class AlternatingRows
    {
        private readonly SheetView _sheet;
        internal AlternatingRows(SheetView sheet) { _sheet = sheet; }
        internal bool Used;
        /// <summary>
        /// Only the parity of the index counts, so Get(2) is Get(0) again. Spread lets
        /// AlternatingRows.Count give more than two styles, which then cycle.
        /// </summary>
        public AlternatingRow Get(int index) { Used = true; return new AlternatingRow(_sheet, index); }
    }

    public class AlternatingRow
    {
        private readonly SheetView _sheet;
        private readonly int _index;
        internal AlternatingRow(SheetView sheet, int index) { _sheet = sheet; _index = index; }
        public Color BackColor
        {
            get { return _index % 2 == 0 ? _sheet.EvenRowBackColor : _sheet.OddRowBackColor; }
            set { if (_index % 2 == 0) _sheet.EvenRowBackColor = value; else _sheet.OddRowBackColor = value; }
        }
    }
}
