/*
 * Lays out a grid of legend blocks in rows and columns, where column 0 is measured within a shared
 * signature width and the other columns beside it. Long tables are split into sections of
 * consecutive rows placed side by side, each repeating the column structure; the number of
 * sections is the larger of the requested count and the count the available height forces.
 * Measuring runs the full layout, and signature alignment afterwards uses the rows' laid-out tops
 * to find where each section begins. Drawing, PDF output, layout conversion, text-edit lookup and
 * editing switches visit the cells row by row.
 */
namespace SymeLor.GeoMarketing.Backend
{
	using Infragistics.Documents.Reports.Text;
	using System;
    using System.Collections.Generic;

    using Drawing = System.Drawing;
    using Graphics = Infragistics.Documents.Reports.Graphics;

    public class TableLegendBlock : MapLegendBlock
    {
        /// <summary>
        /// Cells may be null; every pass skips empty cells, while layout still reserves their row's
        /// height.
        /// </summary>
        private MapLegendBlock[,] _children;
        /// <summary>
        /// Requested number of side-by-side sections, clamped to between 1 and the row count, and 1
        /// when there are no rows.
        /// </summary>
        private int _layoutCols;
        /// <summary>
        /// Rows per section for an even split, rounded up: 7 rows in 3 sections gives (7 + 2) / 3 =
        /// 3. Only SignatureWidth reads it.
        /// </summary>
        private int _rowsPerLayoutCol;

        public TableLegendBlock(int rows, int cols, int layoutCols)
        {
            _children = new MapLegendBlock[rows, cols];
            _layoutCols = Math.Max(Math.Min(layoutCols, rows), 1);
            _rowsPerLayoutCol = (rows + _layoutCols - 1) / _layoutCols;
        }

        /// <summary>
        /// Null clears the cell; a non-null child gets this table as its parent. Indices outside
        /// the grid throw IndexOutOfRangeException.
        /// </summary>
        public void SetChild(int row, int col, MapLegendBlock child)
        {
            if (child != null)
            {
                child.SetParent(this);
            }
            _children[row, col] = child;
        }

        /// <summary>
        /// Only the cells of column 0 are asked, matching the column that layout measures within
        /// signatureWidth.
        /// </summary>
        public override void CalcSignatureWidth(SymeLor.GeoMarketing.Backend.MapLegendElement legend,
                                                            Shared.RECTANGLE rect)
        {
            for (int row = 0; row < _children.GetLength(0); ++row)
            {
                if (_children[row, 0] != null)
                    _children[row, 0].CalcSignatureWidth(legend, rect);
            }
        }

        public override void CalcSize(SymeLor.GeoMarketing.Backend.MapLegendElement legend,
                                      Shared.RECTANGLE rect,
                                      int signatureWidth)
        {
            DoLayout(legend, rect, signatureWidth);
        }

        public override int SignatureLeft
        {
            get
            {
                int result = int.MaxValue;
                foreach (MapLegendBlock block in _children)
                {
                    if (block != null)
                        result = Math.Min(result, block.SignatureLeft);
                }
                return result;
            }
        }

        /// <summary>
        /// Walks the rows in order and keeps one left edge per section. A row whose highest cell
        /// top is at or above the previous row's top is taken as the first row of a new section,
        /// and left becomes the smallest SignatureLeft in that row; other rows reuse the current
        /// left. The first row keeps the caller's left because lastmax starts at int.MaxValue. A
        /// row with no cells leaves lastmax at int.MinValue, so the next row with a cell always
        /// recomputes left.
        /// </summary>
        public override void AlignSignatures(int left, int signatureWidth)
        {
            int lastmax = int.MaxValue;
            for (int row = 0; row < _children.GetLength(0); ++row)
            {
                int newmax = int.MinValue;
                for (int col = 0; col < _children.GetLength(1); ++col)
                {
                    if (_children[row, col] != null)
                    {
                        newmax = Math.Max(_children[row, col].Position.Top, newmax);
                    }
                }
                if (newmax >= lastmax)
                {
                    left = int.MaxValue;
                    for (int col = 0; col < _children.GetLength(1); ++col)
                    {
                        if (_children[row, col] != null)
                        {
                            left = Math.Min(left, _children[row, col].SignatureLeft);
                        }
                    }
                }
                lastmax = newmax;

                for (int col = 0; col < _children.GetLength(1); ++col)
                {
                    if (_children[row, col] != null)
                    {
                        _children[row, col].AlignSignatures(left, signatureWidth);
                    }
                }
            }
        }

        /// <summary>
        /// Measures every cell, decides how many sections are needed, then places each section's
        /// rows column by column. Spacing derives from the normal font's layout size, truncated:
        /// half of it above each section and between table columns, a quarter between rows, and
        /// twice it between sections.
        /// </summary>
        public override void DoLayout(MapLegendElement legend, Shared.RECTANGLE rect, int signatureWidth)
        {
            int[] rowHeights = new int[_children.GetLength(0)];
            int[] rowBottoms = new int[_children.GetLength(0)];
            int layoutCols = 1;

            Shared.FontDescription result = legend.GetFont(Shared.LegendTextStyle.Normal);
            int column_width = (int)legend.LayoutSize(result.Size, result.Fixation);
            // totalHeight starts with a quarter-unit margin and adds each row's height plus a
            // quarter gap, giving the height of all rows stacked in a single column.
            int totalHeight = column_width / 4;

            for (int row = 0; row < _children.GetLength(0); ++row)
            {
                rowHeights[row] = 0;

                for (int col = 0; col < _children.GetLength(1); ++col)
                {
                    if (_children[row, col] != null)
                    {
                        if (col == 0)
                        {
                            // The column 0 cell is measured in rect narrowed to signatureWidth;
                            // every other cell gets rect with its left edge moved right by
                            // signatureWidth.
                            Shared.RECTANGLE childrect = rect;
                            childrect.Right = childrect.Left + signatureWidth;
                            _children[row, col].CalcSize(legend, childrect, signatureWidth);
                        }
                        else
                        {
                            Shared.RECTANGLE childrect = rect;
                            childrect.Left = childrect.Left + signatureWidth;
                            _children[row, col].CalcSize(legend, childrect, signatureWidth);
                        }
                        rowHeights[row] = Math.Max(rowHeights[row], _children[row, col].Size.Height);
                    }
                }

                // check for row height overflow
                if (row == 0)
                {
                    // rowBottoms tracks the running depth of the current section: the first row
                    // starts after the half-unit top margin, and when adding a row would exceed
                    // rect.AbsHeight, that row begins a new section and layoutCols counts it.
                    rowBottoms[row] = rowHeights[row] + column_width / 2;
                }
                else
                {
                    rowBottoms[row] = rowBottoms[row - 1] + rowHeights[row] + column_width / 4;
                    if (rowBottoms[row] > rect.AbsHeight)
                    {
                        rowBottoms[row] = rowHeights[row] + column_width / 2;
                        ++layoutCols;
                    }
                }

                totalHeight += rowHeights[row] + column_width / 4;
            }

            // The requested section count wins if larger, and colHeight is the target height of
            // each section when the total is shared evenly. Example with unit 16 and four rows 20
            // high: totalHeight = 4 + 4 × 24 = 100, so two sections aim at 50 each.
            layoutCols = Math.Max(layoutCols, _layoutCols);
            int colHeight = (int)Math.Floor(1.0 * totalHeight / layoutCols);

            // do the actual layout
            int left = 0;
            int prevEndRow = 0;
            int totalWidth = 0;
            int totalBottom = 0;

            for (int section = 0; section < layoutCols; ++section)
            {
                // Stops once every row is placed, so with fewer rows than sections the extra
                // sections stay empty.
                if (section > 0 && prevEndRow >= _children.GetLength(0))
                    break;
                int endRow = -1;
                // Rows join the section until the running height reaches colHeight; the last
                // section never breaks and takes every remaining row. In the example, rows 0 and 1
                // reach 4 + 24 + 24 = 52, which is at least 50, so the second section gets rows 2
                // and 3.
                int rominSoFar = column_width / 4;
                for (int row = prevEndRow; row < _children.GetLength(0); ++row)
                {
                    endRow = row;
                    rominSoFar = rominSoFar + rowHeights[row] + column_width / 4;
                    rowBottoms[row] = rominSoFar;
                    if (rominSoFar >= colHeight && section < layoutCols - 1)
                    {
                        break;
                    }
                }

                for (int col = 0; col < _children.GetLength(1); ++col)
                {
                    int childLeft = rect.Left + left;

                    int maxwidth = 0;
                    for (int row = prevEndRow; row <= endRow; ++row)
                    {
                        if (_children[row, col] != null)
                        {
                            maxwidth = Math.Max(_children[row, col].Size.Width, maxwidth);
                            // A SignatureLegendBlock cell widens its column to at least
                            // signatureWidth, so each section's signature column is at least the
                            // shared signature width.
                            if (_children[row, col] is SignatureLegendBlock)
                            {
                                maxwidth = Math.Max(maxwidth, signatureWidth);
                            }
                        }
                    }

                    // Each column restarts at the top of the section, below the half-unit margin.
                    int childTop = rect.Top - column_width / 2;
                    for (int row = prevEndRow; row <= endRow; ++row)
                    {
                        if (_children[row, col] != null)
                        {
                            _children[row, col].DoLayout(legend,
                                                         new Shared.RECTANGLE(childLeft,
                                                                      childTop,
                                                                      childLeft + maxwidth,
                                                                      childTop - rowHeights[row]),
                                                         signatureWidth);
                        }
                        // childTop moves down by the row height plus the gap even for an empty
                        // cell, so rows stay level across the columns of a section; totalBottom
                        // records the deepest point reached, including the trailing gap.
                        childTop -= rowHeights[row] + column_width / 4;
                        totalBottom = Math.Max(totalBottom, rect.Top - childTop);
                    }

                    left += maxwidth + column_width / 2;
                }
                prevEndRow = endRow + 1;

                // The last column's half gap is replaced by the section gap, and after the loop
                // the final section gap is removed, so left ends as the exact content width.
                // Example: one section with columns 30 and 50 wide and unit 16 gives 38 + 58 = 96,
                // minus 8 is 88, plus 32 is 120, and minus 32 leaves 88 = 30 + 8 + 50.
                left -= column_width / 2;
                left += 2 * column_width;
            }
            left -= 2 * column_width;
            _size = new Drawing.Size(left, totalBottom);
            // AdjustAlignment shifts all cells through PushRight and moves rect.Left, so the final
            // position starts at the aligned left edge.
            AdjustAlignment(legend, left, ref rect);
            _position = new Shared.RECTANGLE(rect.Left, rect.Top, rect.Left + left, rect.Top - totalBottom);
        }

        /// <summary>
        /// Moves every cell with the table, so the content stays inside it after alignment.
        /// </summary>
        public override void PushRight(int offset)
        {
            foreach (MapLegendBlock child in _children)
            {
                if (child != null)
                    child.PushRight(offset);
            }
            base.PushRight(offset);
        }

        public override int SignatureWidth
        {
            get
            {
                int result = 0;
                // Only the first _rowsPerLayoutCol rows of column 0 are consulted; the result is 0
                // when none of them holds a block.
                for (int row = 0; row < _rowsPerLayoutCol; ++row)
                {
                    if (_children[row, 0] != null)
                    {
                        result = Math.Max(result, _children[row, 0].SignatureWidth);
                    }
                }

                return result;
            }
        }

        public override void Draw(SymeLor.GeoMarketing.Backend.MapLegendElement legend,
                                            SymeLor.GeoMarketing.LowLevelBackend.DrawManager drawManager,
                                                          SymeLor.GeoMarketing.LowLevelBackend.DrawManagerBuffer buffer)
        {
            // Cells are drawn row by row, left to right within a row.
            for (int row = 0; row < _children.GetLength(0); ++row)
            {
                for (int col = 0; col < _children.GetLength(1); ++col)
                {
                    if (_children[row, col] != null)
                    {
                        _children[row, col].Draw(legend, drawManager, buffer);
                    }
                }
            }
        }

        public override void DrawPdf(MapLegendElement legend, SymeLor.GeoMarketing.Backend.Map map, Graphics.IGraphics igraphics, int dpi, Infragistics.Documents.Reports.Utils.FileBuffer fileBuffer)
        {
            for (int row = 0; row < _children.GetLength(0); ++row)
            {
                for (int col = 0; col < _children.GetLength(1); ++col)
                {
                    if (_children[row, col] != null)
                    {
                        _children[row, col].DrawPdf(legend, map, igraphics, dpi, fileBuffer);
                    }
                }
            }
        }

        /// <summary>
        /// Empty cells and cells that produce no layout element are skipped; a table with nothing
        /// left converts to null.
        /// </summary>
        public override LayoutElement ConvertToLayoutElement(MapLegendElement legend)
        {
            List<SymeLor.GeoMarketing.Interfaces.ILayoutElement> lElements = new List<SymeLor.GeoMarketing.Interfaces.ILayoutElement>();
            for (int row = 0; row < _children.GetLength(0); ++row)
            {
                for (int col = 0; col < _children.GetLength(1); ++col)
                {
                    if (_children[row, col] != null)
                    {
                        LayoutElement childLE =  _children[row, col].ConvertToLayoutElement(legend);
                        if (childLE != null)
                            lElements.Add(childLE);
                    }
                }
            }
            if (lElements.Count == 0) return null;
            return new GroupElement((ProjectMember)legend.Owner, legend.ManagedPage, null, -1, lElements.ToArray(), -1);
        }

        internal override SymeLor.GeoMarketing.Interfaces.MapLegendTextEditInfo GetTextEditInfo(Drawing.Point layoutPos, SymeLor.GeoMarketing.Backend.MapLegendElement mapLegendElement)
        {
            // foreach over the two-dimensional array visits cells row by row, so the first
            // non-null cell in that order whose Position contains the point answers; null if none
            // does.
            foreach (MapLegendBlock child in _children)
            {
                if(child != null && child.Position.IsPointInsideL(layoutPos))
                {
                    return child.GetTextEditInfo(layoutPos, mapLegendElement);
                }
            }
            return null;
        }

        internal override void DisableEditing()
        {
            foreach (MapLegendBlock child in _children)
            {
                if (child != null)
                {
                    child.DisableEditing();
                }
            }
        }
    }
}
