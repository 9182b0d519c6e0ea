// Stand-in for the spreadsheet library (FarPoint Spread), written from the program's calls:
// the FarPoint.Win, FarPoint.Win.SuperEdit, FarPoint.Excel and FarPoint.Win.Spread.Model parts.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace FarPoint.Win
{
    public enum VisualStyles { Auto, On, Off }
    public enum AutoSearch { None, SingleCharacter, MultipleCharacter }
    public enum ButtonTextAlign { TextLeftPictRight, TextRightPictLeft }

    /// <summary>A border that draws nothing.</summary>
    public class EmptyBorder { }

    /// <summary>The editing control of a slider cell.</summary>
    public class FpSlider : TrackBar
    {
    }
}

namespace FarPoint.Win.SuperEdit
{
    public enum AcceptsArrowKeys { None, AllArrows }
}

namespace FarPoint.Excel
{
    [Flags]
    public enum ExcelSaveFlags { NoFlagsSet = 0, SaveAsFiltered = 1 }
}

namespace FarPoint.Win.Spread.Drawing { }
namespace FarPoint.Win.Spread.DrawingSpace { }

namespace FarPoint.Win.Spread.Model
{
    public enum ReferenceStyle { A1, R1C1 }
    public enum SelectionPolicy { Single, Range, MultiRange }
    public enum SortIndicator { None, Ascending, Descending }
    public enum SelectionUnit { Cell, Row, Column }

    /// <summary>A block of cells; -1 as Row (Column) means whole columns (rows).</summary>
    public class CellRange
    {
        public readonly int Row, Column, RowCount, ColumnCount;
        public CellRange(int row, int column, int rowCount, int columnCount)
        {
            Row = row; Column = column; RowCount = rowCount; ColumnCount = columnCount;
        }
        internal bool Contains(int row, int column)
        {
            bool inRows = Row < 0 || (row >= Row && row < Row + RowCount);
            bool inCols = Column < 0 || (column >= Column && column < Column + ColumnCount);
            return inRows && inCols;
        }
    }

    /// <summary>The selected ranges of a sheet.</summary>
    public class SelectionModel
    {
        internal readonly List<CellRange> Ranges = new List<CellRange>();
        internal event EventHandler Changed;
        public void AddSelection(int row, int column, int rowCount, int columnCount)
        {
            Ranges.Add(new CellRange(row, column, rowCount, columnCount));
            Changed?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Only ranges lying wholly inside the given block are dropped. A range that merely
        /// overlaps it stays selected in full, unlike Spread, which deselects just the given cells
        /// and keeps the rest of such a range.
        /// </summary>
        public void RemoveSelection(int row, int column, int rowCount, int columnCount)
        {
            var cut = new CellRange(row, column, rowCount, columnCount);
            Ranges.RemoveAll(r => Covers(cut, r));
            Changed?.Invoke(this, EventArgs.Empty);
        }
        public void ClearSelection()
        {
            Ranges.Clear();
            Changed?.Invoke(this, EventArgs.Empty);
        }
        internal bool IsSelected(int row, int column)
        {
            foreach (var r in Ranges) if (r.Contains(row, column)) return true;
            return false;
        }
        private static bool Covers(CellRange outer, CellRange inner)
        {
            bool rows = outer.Row < 0 || (inner.Row >= outer.Row && inner.Row + inner.RowCount <= outer.Row + outer.RowCount);
            bool cols = outer.Column < 0 || (inner.Column >= outer.Column && inner.Column + inner.ColumnCount <= outer.Column + outer.ColumnCount);
            return rows && cols;
        }
    }

    /// <summary>The models of a sheet the program reaches.</summary>
    public class SheetModels
    {
        public SelectionModel Selection { get; } = new SelectionModel();
    }
}
