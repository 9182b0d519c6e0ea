/*
 * Lays out a list of legend blocks as one or more vertical columns that flow left to right, and
 * forwards sizing, signature alignment, drawing, PDF output, layout conversion and text-edit
 * lookup to each child. Measuring and placing run the same layout pass: children are first
 * measured and split into columns where the next one would overflow the available height, then
 * each column is stacked downward from the top of the rectangle. ColumnwiseChildren later rebuilds
 * that column grouping from the children's laid-out positions, so AlignSignatures only gives
 * meaningful results once DoLayout has run.
 */
namespace SymeLor.GeoMarketing.Backend
{
    using System;
    using System.Collections.Generic;

    using Drawing = System.Drawing;
    using Text = Infragistics.Documents.Reports.Text;
    using Graphics = Infragistics.Documents.Reports.Graphics;

    public class GroupLegendBlock : MapLegendBlock
    {
        /// <summary>
        /// Holds only non-null blocks, since AddChild drops null; list order is the stacking order
        /// used by layout and drawing, and the search order for text-edit hits.
        /// </summary>
        private List<MapLegendBlock> _children;

        public GroupLegendBlock()
        {
            _children = new List<MapLegendBlock>();
        }

        /// <summary>
        /// Makes this group the child's parent before storing it, so a nested group can test its
        /// parent's type in DoLayout; a null child is ignored.
        /// </summary>
        public void AddChild(MapLegendBlock child)
        {
            if (child == null)
            {
                return;
            }
            child.SetParent(this);
            _children.Add(child);
        }

        public override void CalcSignatureWidth(SymeLor.GeoMarketing.Backend.MapLegendElement legend,
                                                            Shared.RECTANGLE rect)
        {
            foreach (MapLegendBlock block in _children)
            {
                if (block != null)
                    block.CalcSignatureWidth(legend, rect);
            }
        }

        /// <summary>
        /// Measuring a group runs the full layout with fullWidth false; the Size and Position it
        /// leaves are recomputed when the block is placed with DoLayout.
        /// </summary>
        public override void CalcSize(SymeLor.GeoMarketing.Backend.MapLegendElement legend,
                                      Shared.RECTANGLE rect,
                                      int signatureWidth)
        {
            DoLayout(legend, rect, signatureWidth, false);
        }

        /// <summary>
        /// A group whose parent is a PortfolioLegendBlock stretches each column to at least the
        /// full width of rect; otherwise each column is as wide as its widest child.
        /// </summary>
        public override void DoLayout(MapLegendElement legend, Shared.RECTANGLE rect, int signatureWidth)
        {
            DoLayout(legend, rect, signatureWidth, _parent != null && _parent is PortfolioLegendBlock);
        }

        /// <summary>
        /// Smallest SignatureLeft among the children, or int.MaxValue when there are none, which
        /// keeps it neutral when a parent takes a further minimum.
        /// </summary>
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
        /// Compares two top-left corners in a layout where Y decreases downward: current starts a
        /// new column when it sits higher than prev, because layout restarts each column at the
        /// top, or at the same height but further right; a block lower than prev continues the
        /// column.
        /// </summary>
        bool StartsNewColumn(Drawing.Point prev, Drawing.Point current)
        {
            if (current.Y > prev.Y)
                return true;
            else if (current.Y < prev.Y)
                return false;
            else
                return current.X > prev.X;
        }

        /// <summary>
        /// Recovers the column split made by DoLayout from each child's Position, yielding each
        /// column as an array in child order. The starting point of int.MaxValue in both
        /// coordinates means the first child never starts a column, and an empty group yields
        /// nothing.
        /// </summary>
        public IEnumerable<IEnumerable<MapLegendBlock>> ColumnwiseChildren
        {
            get
            {
                List<MapLegendBlock> currentColumn = new List<MapLegendBlock>();
                Drawing.Point currentColumnPos = new Drawing.Point(int.MaxValue, int.MaxValue);

                foreach (var child in _children)
                {
                    if (child != null)
                    {
                        Drawing.Point pos = new Drawing.Point(child.Position.Left, child.Position.Top);
                        if (StartsNewColumn(currentColumnPos, pos))
                        {
                            if (currentColumn.Count > 0)
                            {
                                // ToArray snapshots the column because the same list is cleared
                                // and refilled once the caller resumes the iteration; yielding the
                                // list itself would hand out a collection that changes under the
                                // caller.
                                yield return currentColumn.ToArray();
                                currentColumn.Clear();
                            }
                        }
                        currentColumn.Add(child);
                        currentColumnPos = pos;
                    }
                }
                if (currentColumn.Count > 0)
                {
                    yield return currentColumn.ToArray();
                }
            }
        }

        /// <summary>
        /// The first column aligns its signatures at the left supplied by the caller; each later
        /// column uses the smallest SignatureLeft of its own blocks, so signatures line up within a
        /// column but not across columns.
        /// </summary>
        public override void AlignSignatures(int left, int signatureWidth)
        {
            bool isFirst = true;
            foreach (IEnumerable<MapLegendBlock> column in ColumnwiseChildren)
            {
                if (!isFirst)
                {
                    left = int.MaxValue;
                    foreach (MapLegendBlock block in column)
                    {
                        left = Math.Min(left, block.SignatureLeft);
                    }
                }
                else
                    isFirst = false;

                foreach (MapLegendBlock block in column)
                {
                    block.AlignSignatures(left, signatureWidth);
                }
            }
        }

        /// <summary>
        /// Moves every child and this block's own rectangle by the same offset, so children stay
        /// inside the group when AdjustAlignment shifts it.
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

        /// <summary>
        /// Two passes: the first measures every child and records the index at which each new
        /// column starts, the second places the children column by column. Example with
        /// rect.AbsHeight 100 and non-text children 40, 50 and 30 high: 40 + 50 fits, 90 + 30
        /// exceeds 100, so index 2 starts a second column and the start list becomes [2, 3].
        /// </summary>
        private void DoLayout(SymeLor.GeoMarketing.Backend.MapLegendElement legend,
                              Shared.RECTANGLE rect,
                              int signatureWidth,
                              bool fullWidth)
        {
            int colHeight = 0; // total height of items in current column
            int textblockHeight = 0; // height of text blocks on bottom of current column

            // 1. determine in which children row numbers the subsequent columns start
            List<int> columnStartIndices = new List<int>();
            for (int i = 0; i < _children.Count; ++i)
            {
                MapLegendBlock child = _children[i];
                // The rectangle's top is lowered by the height of the run of text blocks directly
                // before this child, so the child is measured in the height that remains below
                // them.
                child.CalcSize(legend, new Shared.RECTANGLE(rect.Left, rect.Top - textblockHeight, rect.Right, rect.Bottom), signatureWidth);
                // A break is never made directly after a text block, so a text block always shares
                // a column with the child that follows it; after a break colHeight restarts from
                // zero and counts the new child.
                if (i > 0)
                {
                    // next child will not fit into current columns or text blocks cannot be separated
                    if (colHeight + child.Size.Height > rect.AbsHeight && !(_children[i - 1] is TextLegendBlock))
                    {
                        columnStartIndices.Add(i);
                        colHeight = 0;
                    }
                }
                // textblockHeight grows across consecutive text blocks and resets at the first
                // block of another kind.
                if (child is TextLegendBlock)
                {
                    textblockHeight += child.Size.Height;
                }
                else
                {
                    textblockHeight = 0;
                }
                colHeight += child.Size.Height;
            }
            // The child count closes the list as the exclusive end of the last column; with no
            // children the single entry 0 produces one empty column.
            columnStartIndices.Add(_children.Count);

            // 2. actually place the children
            int left = rect.Left;
            int right = rect.Left;
            int bottom = rect.Top;
            int prevStartIndex = 0;
            Shared.FontDescription result = legend.GetFont(Shared.LegendTextStyle.Normal);
            // Gap unit from the legend's normal font size, rounded up; columns are separated by
            // twice this value.
            int column_width = (int)Math.Ceiling(legend.LayoutSize(result.Size, result.Fixation));
            foreach (int columnStartIndex in columnStartIndices)
            {
                int top = rect.Top;
                int maxwidth = 0;
                // With fullWidth the column is at least as wide as rect, so a stretched group
                // takes the whole width even with narrow children.
                if (fullWidth)
                {
                    maxwidth = rect.AbsWidth;
                }
                for (int j = prevStartIndex; j < columnStartIndex; ++j)
                {
                    maxwidth = Math.Max(maxwidth, _children[j].Size.Width);
                }
                right = left + maxwidth;

                for (int j = prevStartIndex; j < columnStartIndex; ++j)
                {
                    MapLegendBlock child = _children[j];
                    int height = child.Size.Height;
                    // Children are stacked downward from rect.Top, each given exactly its measured
                    // height and the column's common width.
                    Shared.RECTANGLE childRect = new Shared.RECTANGLE(left, top, right, top - height);
                    child.DoLayout(legend, childRect, signatureWidth);
                    top -= height;
                }

                // bottom follows the lowest column, so the group height is that of its tallest
                // column.
                bottom = Math.Min(bottom, top);
                left = right + 2 * column_width;
                prevStartIndex = columnStartIndex;
            }

            // Width runs from rect.Left to the right edge of the last column, without a trailing
            // gap.
            _size = new Drawing.Size(right - rect.Left, rect.Top - bottom);
            _position = new Shared.RECTANGLE(rect.Left, rect.Top, right, bottom);
        }

        public override int SignatureWidth
        {
            get
            {
                // Widest signature among the children, or 0 when the group is empty.
                int result = 0;
                foreach (var child in _children)
                {
                    result = Math.Max(result, child.SignatureWidth);
                }
                return result;
            }
        }

        public override void Draw(SymeLor.GeoMarketing.Backend.MapLegendElement legend,
                                            SymeLor.GeoMarketing.LowLevelBackend.DrawManager drawManager,
                                                          SymeLor.GeoMarketing.LowLevelBackend.DrawManagerBuffer buffer)
        {
            foreach (MapLegendBlock child in _children)
            {
                child.Draw(legend, drawManager, buffer);
            }
        }

        public override void DrawPdf(MapLegendElement legend,
                                     SymeLor.GeoMarketing.Backend.Map map,
                                            Graphics.IGraphics igraphics,
                                                       int dpi,
                                     Infragistics.Documents.Reports.Utils.FileBuffer fileBuffer)
        {
            foreach (MapLegendBlock child in _children)
            {
                child.DrawPdf(legend, map, igraphics, dpi, fileBuffer);
            }
        }

        /// <summary>
        /// Children that produce no layout element are skipped; if none remains, the group converts
        /// to null instead of an empty GroupElement.
        /// </summary>
        public override LayoutElement ConvertToLayoutElement(MapLegendElement legend)
        {
            List<SymeLor.GeoMarketing.Interfaces.ILayoutElement> lElements = new List<SymeLor.GeoMarketing.Interfaces.ILayoutElement>();
            foreach (MapLegendBlock child in _children)
            {
                LayoutElement childLE = child.ConvertToLayoutElement(legend);
                if (childLE != null)
                    lElements.Add(childLE);
            }
            if (lElements.Count == 0) return null;
            return new GroupElement((ProjectMember)legend.Owner, legend.ManagedPage, null, -1, lElements.ToArray(), -1);
        }

        /// <summary>
        /// Delegates to the first child, in list order, whose Position contains the point, and
        /// returns null when none does; later overlapping children are never asked.
        /// </summary>
        internal override SymeLor.GeoMarketing.Interfaces.MapLegendTextEditInfo GetTextEditInfo(Drawing.Point layoutPos, SymeLor.GeoMarketing.Backend.MapLegendElement mapLegendElement)
        {
            MapLegendBlock target = null;
            foreach (MapLegendBlock child in _children)
            {
                if (child.Position.IsPointInsideL(layoutPos))
                {
                    target = child;
                    break;
                }
            }
            if (null == target) return null;
            return target.GetTextEditInfo(layoutPos, mapLegendElement);
        }

        internal override void DisableEditing()
        {
            foreach (MapLegendBlock child in _children)
            {
                child.DisableEditing();
            }
        }
    }
}
