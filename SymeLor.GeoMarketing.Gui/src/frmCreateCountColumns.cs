/*
 * Creates integer count columns on a layer from the values of one of its columns. Initialize binds
 * the layer, opening it if it isn't already open locally, and fills the column combo. Each change
 * of selection refills the grid with that column's characteristic values and their object counts.
 * Closing with OK calls Execute, which inserts one formula column per ticked value (plus an
 * optional "others" column) inside one layer transaction. FormClosed then saves and closes a layer
 * that Initialize opened, and the shared _Checking flag stops the "all" box and the row check
 * boxes from driving each other.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using SymeLor.GeoMarketing.Shared;
using FarPointSpread = FarPoint.Win.Spread.FpSpread;

namespace SymeLor.GeoMarketing.Gui
{
    public partial class frmCreateCountColumns : DefaultModalFormBase
    {
        GeoMarketing.Api.Layer _Layer;
        bool _CloseLayer;

        /// <summary>
        /// Sort state for the grid: slot 0 is the value column, slot 1 is the count column; -1
        /// means its last sort was descending, 1 ascending, and 0 means the other column was sorted
        /// last. The start {0, -1} matches the descending count sort done on each refill, so the
        /// first double-click on the count header sorts ascending.
        /// </summary>
        int[] _Sort = new int[] { 0, -1 };

        public frmCreateCountColumns()
        {
            InitializeComponent();

            InitStrings();
        }

        void InitStrings()
        {
            if (GuiManager.Instance != null)
            {
                // Buttons
                this.btnOk.Text = GuiManager.StringTable.Get("ButtonText_OK");
                this.btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
                //
                // fpSpread1_Sheet1
                //
                this.fpSpread1_Sheet1.Columns.Get(1).Label = GuiManager.StringTable.Get("ColumnTitleCharacteristics");
                this.fpSpread1_Sheet1.Columns.Get(2).Label = GuiManager.StringTable.Get("ColumnTitleCount");
            }
            this.HelpTopic = "zaehlspalte_erstellen.htm";
        }


        #region Methods

        /// <summary>
        /// Must run before the form is shown. _Layer is assigned first because the selection change
        /// at the end fires cbSourceColumns_SelectedIndexChanged, which fills the grid only once a
        /// layer is set.
        /// </summary>
        public void Initialize(GeoMarketing.Api.Layer layer, GeoMarketing.Api.Column clickedColumn)
        {
            _Layer = layer;
            lbLayer.Text = layer.Name;

            // close (again) at exit if this is a temporary layer
            if (!_Layer.IsLocalOpen)
            {
                _Layer.Project.LoadResource(_Layer);
                _CloseLayer = true;
            }
            else
                _CloseLayer = false;

            cbSourceColumns.Items.Clear();
            foreach (GeoMarketing.Api.Column column in _Layer.Columns)
            {
                cbSourceColumns.Items.Add(column);
            }

            // A clicked column from another layer is ignored and the first column is used instead,
            // so the combo never selects an item it doesn't contain.
            if (clickedColumn == null) cbSourceColumns.SelectedIndex = 0;
            else if (clickedColumn.Layer == _Layer) cbSourceColumns.SelectedItem = clickedColumn; 
            else cbSourceColumns.SelectedIndex = 0;
        }

        #endregion

        #region UI EventHandler
        /// <summary>
        /// Set by Execute only for a layer that Initialize opened, so FormClosed can save it before
        /// closing it; a layer that was already open is left unsaved.
        /// </summary>
        bool _SaveLayer;

        /// <summary>
        /// Saving comes before CloseResource, since the layer's changes would be lost once the
        /// resource is closed.
        /// </summary>
        private void frmCreateCountColumns_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (_SaveLayer)
                _Layer.Save();

            if (_CloseLayer)
            {
                _Layer.Project.CloseResource(_Layer);
                _CloseLayer = false;
            }
        }

        private void cbSourceColumns_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_Layer != null && cbSourceColumns.SelectedItem != null)
            {
                GeoMarketing.Api.Column sourceColumn = (GeoMarketing.Api.Column)cbSourceColumns.SelectedItem;

                // get unique values
                Boolean menge;
                Object[] values = _Layer.GetCharacteristicValues(sourceColumn.Key, 50, false, out menge);
                // The out flag only controls whether the red warning label is shown.
                lbWarning.Visible = menge;

                // get number of objects with values
                int[] numbers = _Layer.CountObjectsWithValues(sourceColumn.Key, values, _Layer.GetAllObjectKeys());
                fpSpread1.SuspendLayout();
                fpSpread1_Sheet1.RowCount = values.Length;
                for (int i = 0; i < values.Length; i++)
                {
                    fpSpread1_Sheet1.Cells[i, 0].Value = false;
                    fpSpread1_Sheet1.Cells[i, 1].Value = values[i];
                    fpSpread1_Sheet1.Cells[i, 2].Value = numbers[i];
                }
                // Sorting by count, descending, happens after filling; Execute reads rows in
                // whatever order they end up in, so sorting never changes which columns are
                // created.
                fpSpread1_Sheet1.SortRows(2, false, true);
                fpSpread1.ResumeLayout();
            }

        }

        /// <summary>
        /// OK with at least one ticked row runs Execute and lets the form close even if Execute
        /// fails. OK with nothing ticked asks the user and keeps the form open on a no, even when
        /// only "others" is ticked. Cancel closes without changes.
        /// </summary>
        private void frmCreateCountColumns_FormClosing(object sender, FormClosingEventArgs e)
        {
            bool oneChecked = false;

            for (int row = 0; row < fpSpread1_Sheet1.RowCount; row++)
            {
                if ((bool)fpSpread1_Sheet1.Cells[row, 0].Value)
                {
                    oneChecked = true;
                    break;
                }
            }

            if (this.DialogResult == DialogResult.OK)
            {
                if (oneChecked)
                {
                    Execute();
                    return;
                }
                else if (!GuiMessages.Ask(GuiManager.StringTable.Get("NoColumnsClose")))
                    e.Cancel = true;
            }
            return;
        }

        void Execute()
        {
            string format = this.tbPattern.Text;
            // The pattern needs a # placeholder for the value; without one, " #" is appended, so
            // the pattern "Count" yields "Count 5" for the value 5 and an empty one "5".
            if (!format.Trim().Contains("#"))
                format = (format.Trim() + " #").TrimStart();

            try
            {
                // Only a layer that Initialize opened is saved later; an already open layer keeps
                // its changes unsaved.
                if (_CloseLayer)
                    _SaveLayer = true;
                else
                    _SaveLayer = false;

                // All inserts run in one transaction, so an exception undoes every column created
                // so far.
                _Layer.StartTransaction("TA_CreateCountColumns");

                List<GeoMarketing.Api.Column> columns = new List<GeoMarketing.Api.Column>();
                // Each new column goes to source index plus offset, keeping the new columns in
                // grid order right after the source. For source index 3 and two ticked rows, they
                // land at 4 and 5, and "others" at 6.
                int columnNumberOffset = 0;
                for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
                {
                    if ((bool)fpSpread1_Sheet1.Cells[i, 0].Value)
                    {
                        // create column
                        columnNumberOffset++;
                        // The pattern's # is replaced by the value text; the pattern "# count" and
                        // value A give the column name "A count".
                        GeoMarketing.Api.Column countColumn = _Layer.InsertColumn(
                            format.Replace("#", fpSpread1_Sheet1.Cells[i, 1].Value.ToString()),
                            GeoMarketing.Api.LayerColumnType.Integer,
                            ((GeoMarketing.Api.Column)cbSourceColumns.SelectedItem).Index + columnNumberOffset,
                            20);

                        // set formula according to attribute value type
                        if (((GeoMarketing.Api.Column)cbSourceColumns.SelectedItem).Type == GeoMarketing.Api.LayerColumnType.Integer)
                        {
                            // Unboxing relies on the cell holding the value in the source column's
                            // own type: int here, double in the Decimal branch.
                            int value = (int)fpSpread1_Sheet1.Cells[i, 1].Value;
                            // Invariant culture keeps numbers parseable in the formula; for
                            // example 2.5 stays "2.5" and never becomes "2,5". For value 5 the
                            // formula reads if(<code>==5, 1, 0).
                            countColumn.FormulaString = "if("+Tools.ColumnIndexToCode(((GeoMarketing.Api.Column)cbSourceColumns.SelectedItem).Index)+"=="+value.ToString(System.Globalization.CultureInfo.InvariantCulture)+", 1, 0)";
                        }
                        else if (((GeoMarketing.Api.Column)cbSourceColumns.SelectedItem).Type == GeoMarketing.Api.LayerColumnType.Decimal)
                        {
                            double value = (double)fpSpread1_Sheet1.Cells[i, 1].Value;
                            countColumn.FormulaString = "if(" + Tools.ColumnIndexToCode(((GeoMarketing.Api.Column)cbSourceColumns.SelectedItem).Index) + "==" + value.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", 1, 0)";
                        }
                        else
                        {
                            // Other types are compared as quoted text, with the value's ToString
                            // inserted as is.
                            countColumn.FormulaString = "if(" + Tools.ColumnIndexToCode(((GeoMarketing.Api.Column)cbSourceColumns.SelectedItem).Index) + "==\"" + fpSpread1_Sheet1.Cells[i, 1].Value.ToString() + "\", 1, 0)";
                        }

                        countColumn.CalculationMode = GeoMarketing.Api.ColumnCalculationMode.Formula;
                        columns.Add(countColumn);
                    }
                }

                if (ckbOthers.Checked == true)
                {
                    columnNumberOffset++;

                    GeoMarketing.Api.Column countColumn = _Layer.InsertColumn(
                        format.Replace("#", GuiManager.StringTable.Get("Others")),
                        GeoMarketing.Api.LayerColumnType.Integer,
                        ((GeoMarketing.Api.Column)cbSourceColumns.SelectedItem).Index + columnNumberOffset,
                        20);

                    // With new columns coded c1 and c2 this yields "if(OR(c1== 1, c2== 1), 0, 1)",
                    // and with one column "if(c1== 1, 0, 1)". So "others" is 1 only where no
                    // created count column is 1. FormClosing calls Execute only with a ticked row,
                    // so columns is never empty here.
                    string formula = "if(OR(";
                    if (columns.Count == 1) formula = "if(";
                    for (int i = 0; i < columns.Count; i++)
                    {
                        formula += Tools.ColumnIndexToCode(columns[i].Index) + "== 1";
                        if (i < columns.Count - 1) formula += ", ";
                    }
                    if (columns.Count == 1) formula += ", 0, 1)";
                    else formula += "), 0, 1)";
                    
                    countColumn.FormulaString = formula;
                    
                    countColumn.CalculationMode = GeoMarketing.Api.ColumnCalculationMode.Formula;
                }

                _Layer.CommitTransaction();
            }
            catch (Exception ex)
            {
                // Clearing _SaveLayer stops FormClosed from saving after a rollback; a temporarily
                // opened layer is still closed.
                _Layer.RollbackTransaction();
                if (_SaveLayer) _SaveLayer = false;
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// A double-click on a header toggles that column between ascending and descending, using
        /// _Sort to remember the last direction. It also clears the other column's sort indicator.
        /// </summary>
        private void fpSpread1_CellDoubleClick(object sender, CellClickEventArgs e)
        {
            if (e.ColumnHeader == true)
            {
                if (e.Column == 1)
                {
                    if (_Sort[0] == -1)
                    {
                        _Sort[0] = 1;
                        _Sort[1] = 0;
                        fpSpread1_Sheet1.SortRows(1, true, true);
                        fpSpread1_Sheet1.Columns[2].SortIndicator = FarPoint.Win.Spread.Model.SortIndicator.None;
                    }
                    else
                    {
                        _Sort[0] = -1;
                        _Sort[1] = 0;
                        fpSpread1_Sheet1.SortRows(1, false, true);
                        fpSpread1_Sheet1.Columns[2].SortIndicator = FarPoint.Win.Spread.Model.SortIndicator.None;
                    }
                }
                else if (e.Column == 2)
                {
                    if (_Sort[1] == -1)
                    {
                        _Sort[1] = 1;
                        _Sort[0] = 0;
                        fpSpread1_Sheet1.SortRows(2, true, true);
                        fpSpread1_Sheet1.Columns[1].SortIndicator = FarPoint.Win.Spread.Model.SortIndicator.None;
                    }
                    else
                    {
                        _Sort[1] = -1;
                        _Sort[0] = 0;
                        fpSpread1_Sheet1.SortRows(2, false, true);
                        fpSpread1_Sheet1.Columns[1].SortIndicator = FarPoint.Win.Spread.Model.SortIndicator.None;
                    }
                }
            }
        }

        /// <summary>
        /// Sets every row to the box's state. _Checking is held so that fpSpread1_ButtonClicked
        /// does not recompute the box while rows change.
        /// </summary>
        private void ckbAll_CheckedChanged(object sender, EventArgs e)
        {
            if (_Checking) return;

            _Checking = true;

            for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
            {
                if (ckbAll.Checked)
                {
                    fpSpread1_Sheet1.Cells[i, 0].Value = true;
                }
                else
                {
                    fpSpread1_Sheet1.Cells[i, 0].Value = false;
                }
            }
            _Checking = false;

        }

        /// <summary>
        /// Re-entrancy guard shared by the "all" box and the grid's check boxes.
        /// </summary>
        bool _Checking = false;

        /// <summary>
        /// Recomputes the "all" box from the ticked rows: none gives Unchecked, all gives Checked,
        /// and some gives Indeterminate. Without _Checking, moving from Unchecked to Indeterminate
        /// would change Checked and fire ckbAll_CheckedChanged, which would then tick every row.
        /// </summary>
        private void fpSpread1_ButtonClicked(object sender, EditorNotifyEventArgs e)
        {
            if (_Checking) return;

            _Checking = true;
            if (e.Column == 0)
            {
                int count = 0;

                for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
                {
                    if ((bool)fpSpread1_Sheet1.Cells[i, 0].Value)
                    {
                        count++;
                    }
                }

                if (count == 0) ckbAll.CheckState = CheckState.Unchecked;
                else if (count == fpSpread1_Sheet1.RowCount) ckbAll.CheckState = CheckState.Checked;
                else ckbAll.CheckState = CheckState.Indeterminate;
            }

            _Checking = false;

        }

        #endregion
    }
}
