/*
 * Base control for editing a layer's data in a spread grid that holds only a window of the layer's
 * rows, so grid rows map to virtual rows by adding a stored offset. Clipboard, selection and
 * activation members are empty virtual hooks for subclasses. GetActiveCell and the visibility
 * check convert grid positions to virtual rows through that offset.
 */
namespace SymeLor.GeoMarketing.Gui
{
    using SymeLor.GeoMarketing.Api;
    using SymeLor.GeoMarketing.Shared;
    using FarPoint.Win.Spread;
    using System.Windows.Forms;

    internal class LayerDataEditorBaseControl : UserControl, IClipboardHandler
    {
        /// <summary>
        /// Offset added to a grid row to get its virtual row; with 100, grid row 5 is virtual row
        /// 105. Until a subclass sets it, grid row 0 maps to -1.
        /// </summary>
        protected int _firstVirtualRowInGrid = -1;
        protected Layer _layer;
        protected MyFpSpread _grid1;
        protected SheetView _grid1Sheet1;

        public event ActiveCellChangedHandler ActiveCellChanged;

        public virtual void ClipboardCut()
        {
        }

        public virtual void ClipboardCopy()
        {
        }

        public virtual void ClipboardPaste()
        {
        }

        public virtual int[] GetSelectedColumnIndices()
        {
            // An empty array, not null, means no columns are selected.
            return new int[0];
        }

        public virtual void ActivateCell(int row, int column)
        {
        }

        public Layer Layer => 
            this._layer;

        /// <summary>
        /// Null here differs from an empty subset.
        /// </summary>
        public virtual int[] ObjectKeysOfSubset =>
            null;

        public void GetActiveCell(out int row, out int column)
        {
            row = this.VirtualRowFromGridRow(this._grid1.ActiveSheet.ActiveRowIndex);
            column = this._grid1.ActiveSheet.ActiveColumnIndex;
        }

        protected bool IsVirtualRowVisible(int virtRow)
        {
            int topVirtualRow = this.VirtualRowFromGridRow(this._grid1.GetViewportTopRow(0));
            // With top grid row 10, offset 100 and 20 visible rows, virtual rows 110 to 129 count
            // as visible.
            return ((virtRow >= topVirtualRow) && (virtRow < (topVirtualRow + this.VisibleRows())));
        }

        protected void RaiseActiveCellChanged(int activeRow, int activeColumn)
        {
            // Skips raising when nothing has subscribed.
            if (this.ActiveCellChanged != null)
            {
                this.ActiveCellChanged(activeRow, activeColumn);
            }
        }

        protected int VirtualRowFromGridRow(int gridRow) => 
            (gridRow + this._firstVirtualRowInGrid);

        /// <summary>
        /// Counts viewport 0 inclusively, so top row 10 and bottom row 29 give 20.
        /// </summary>
        protected int VisibleRows() => 
            ((this._grid1.GetViewportBottomRow(0) - this._grid1.GetViewportTopRow(0)) + 1);

        public delegate void ActiveCellChangedHandler(int ActiveRow, int ActiveCol);
    }
}
