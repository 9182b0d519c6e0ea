/*
 * Grid whose mouse presses drive column selection by hand. While clicking is off, a press only
 * clears the selection; while it is on, the top-left cell toggles select-all and other presses
 * toggle one column.
 */
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    internal class MyDataGridView : DataGridView
    {
        private bool _ClickingActivated;
        public bool ClickingActivated
        {
            get { return _ClickingActivated; }
            set
            {
                _ClickingActivated = value;
                this.ClearSelection();
            }
        }

        public MyDataGridView()
            : base()
        {
        }

        /// <summary>
        /// The base handler is skipped, so only the steps below change the selection.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            if (!ClickingActivated)
            {
                this.ClearSelection();
                return;
            }

            HitTestInfo hit = this.HitTest(e.X, e.Y);
            if (hit.Type == DataGridViewHitTestType.TopLeftHeader)
            {
                // Example: with three columns selected, the press leaves only column 0 selected;
                // with one or none selected, all are selected.
                if (this.SelectedColumns.Count > 1)
                {
                    ClearSelection();
                    this.Columns[0].Selected = true;
                }
                else
                {
                    SelectAll();
                }
                return;
            }


            // Pressing the only selected column leaves it selected.
            if (this.SelectedColumns.Count == 1 &&
                hit.ColumnIndex == this.SelectedColumns[0].Index)
            {
                return;
            }

            if (hit.ColumnIndex < 0)
            {
                return;
            }

            this.Columns[hit.ColumnIndex].Selected = !this.Columns[hit.ColumnIndex].Selected;
        }

    }
}
