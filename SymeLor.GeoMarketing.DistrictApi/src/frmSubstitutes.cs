/*
 * Modal dialog that collects settings for placing substitutes for a target layer: a point layer
 * and one of its columns as location source, which target layer columns to carry over, how many
 * substitutes to create and an optional maximum travel time. The constructor localizes the texts,
 * lists the project's point layers, and fills one grid row per target layer column with only the
 * owner column checked. Choosing a layer refills the column list and caps the substitute count at
 * that layer's object count. The caller reads the choices through the public properties after the
 * dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using Column = SymeLor.GeoMarketing.Api.Column;

namespace SymeLor.GeoMarketing.DistrictApi
{
	internal partial class frmSubstitutes : DefaultModalFormBase
	{
	    /// <summary>
	    /// Layer whose columns are offered in the grid; set once in the constructor.
	    /// </summary>
	    private Layer _TargetLayer;

        public Layer LocationLayer
        {
            get
            {
                return (Layer)cbLayer.SelectedItem;
            }
        }

        public string LocationColumnKey
        {
            get
            {
                return ((ColumnWrapper)cbColumn.SelectedItem).ColumnKey;
            }
        }

        /// <summary>
        /// Keys of the checked grid rows in the target layer's column order; the cast to bool
        /// relies on FillControls having set every check cell to true or false.
        /// </summary>
        public string[] AssignedColumns
        {
            get
            {
                List<string> columnKeys = new List<string>();
                for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
                {
                    if ((bool)fpSpread1_Sheet1.Cells[i, 0].Value == true)
                    {
                        columnKeys.Add(((ColumnWrapper)fpSpread1_Sheet1.Cells[i, 1].Value).ColumnKey);
                    }
                }
                return columnKeys.ToArray();
            }
        }

        public int NewSubstitutes
        {
            get
            {
                return (int)nudSubstitutes.Value;
            }
        }

        /// <summary>
        /// Without the checkbox, float.MaxValue is returned instead of the spinner value, whatever
        /// the spinner shows.
        /// </summary>
        public float MaxDriveTime
        {
            get
            {
                if (this.ckbUseMaxTravelTime.Checked)
                {
                    return (float)nudTravelTime.Value;
                }
                return float.MaxValue; ;
            }
        }



        /// <summary>
        /// InitializeComponent must run first because InitStrings and FillControls write into the
        /// designer-created controls.
        /// </summary>
        public frmSubstitutes(Layer targetLayer)
        {
            InitializeComponent();
            _TargetLayer = targetLayer;
            this.InitStrings();
            this.FillControls();
            // settings from here onto base class
            this.HelpTopic = @"Substitutes.htm";
        }

        private void InitStrings()
        {
            this.btnOk.Text = DistrictManager.StringTable.Get("ButtonText_OK");
            this.btnCancel.Text = DistrictManager.StringTable.Get("ButtonText_Cancel");

            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = DistrictManager.StringTable.Get("frmUse");
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = DistrictManager.StringTable.Get("frmColumn");

            this.fpSpread1_Sheet1.Columns.Get(0).Label = DistrictManager.StringTable.Get("frmUse");
            this.fpSpread1_Sheet1.Columns.Get(1).Label = DistrictManager.StringTable.Get("frmColumn");
            this.lblExistingColumns.Text = DistrictManager.StringTable.Get("frmSubstitutesExistingColumns", _TargetLayer.Name);
        }

        /// <summary>
        /// Selecting index 0 raises SelectedIndexChanged, which fills the column list for the first
        /// point layer; when the project has no point layer the column list stays empty.
        /// </summary>
        private void FillControls()
        {
            cbLayer.Items.Clear();
            foreach (Layer layer in this._TargetLayer.Project.Layers)
            {
                if (layer.Type == LayerType.Point)
                {
                    cbLayer.Items.Add(layer);
                }
            }

            fpSpread1_Sheet1.RowCount = this._TargetLayer.Columns.Count;
            int row = 0;
            foreach(Column column in _TargetLayer.Columns)
            {
                fpSpread1_Sheet1.Cells[row, 1].Value = new ColumnWrapper(column);
                if (column.Key == _TargetLayer.OwnerColumn.Key)
                {
                    fpSpread1_Sheet1.Cells[row, 0].Value = true;
                }
                else
                {
                    fpSpread1_Sheet1.Cells[row, 0].Value = false;
                }
                row++;
            }
            if (cbLayer.Items.Count > 0)
            {
                cbLayer.SelectedIndex = 0;
            }

            // Called directly so the travel time spinner's enabled state matches the checkbox
            // before the user touches it.
            ckbUseMaxTravelTime_CheckedChanged(this, null);
        }

        private void ckbUseMaxTravelTime_CheckedChanged(object sender, EventArgs e)
        {
            if (ckbUseMaxTravelTime.Checked == true)
            {
                nudTravelTime.Enabled = true;
            }
            else
            {
                nudTravelTime.Enabled = false;
            }
        }

        /// <summary>
        /// Ignores an empty or non-layer selection. A layer that is not open locally is loaded only
        /// to read its columns and object count, and is closed again in finally even if filling the
        /// controls throws.
        /// </summary>
        private void cbLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbLayer.SelectedItem == null)
            {
                return;
            }
            if (!(cbLayer.SelectedItem is Layer))
            {
                return;
            }
            Layer loc = (Layer)cbLayer.SelectedItem;
            bool needsCloseLayer = false;
            if (!loc.IsLocalOpen)
            {
                needsCloseLayer = true;
                loc.Project.LoadResource(loc);
            }
            try
            {
                cbColumn.Items.Clear();
                // Caps the substitute count at the number of objects in the location layer.
                nudSubstitutes.Maximum = loc.ObjectCount;
                int i = 0;
                foreach (Column column in loc.Columns)
                {
                    cbColumn.Items.Add(new ColumnWrapper(column));
                    i++;
                }
                if (cbColumn.Items.Count > 0)
                {
                    cbColumn.SelectedIndex = 0;
                }
            }
            finally
            {
                if (needsCloseLayer)
                {
                    loc.Project.CloseResource(loc);
                }
            }
        }


    }

    /// <summary>
    /// Snapshot of a column's name, key and index taken at construction; ToString returns the name
    /// so combo boxes and grid cells display it, while the properties read back the key.
    /// </summary>
    internal class ColumnWrapper
    {
        public string ColumnName;
        public string ColumnKey;
        public int ColumnIndex;

        public ColumnWrapper(Column c)
        {
            this.ColumnName = c.Name;
            this.ColumnKey = c.Key;
            this.ColumnIndex = c.Index;
        }

        public override string ToString()
        {
            return this.ColumnName;
        }
    }
}
