/*
 * Modal dialog that collects parameters: which non-text columns of the member layer to use and a
 * maximum value for each, a location layer and one of its columns, an optional travel-time limit,
 * and whether to use infrastructure data. The constructor fills the grid and both combo boxes from
 * the member layer's project. The caller reads the choices through the public properties. Grid
 * rows match _NumericColumns by index, and ColumnKeys and ColumnMaxValues both depend on that.
 */
using SymeLor.GeoMarketing.Gui;
using System;
using System.Collections.Generic;
using System.Drawing;

using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using Column = SymeLor.GeoMarketing.Api.Column;

namespace SymeLor.GeoMarketing.DistrictApi
{
    internal partial class frmGenerateWithRadius : DefaultModalFormBase
    {
        /// <summary>
        /// Kept in grid-row order, so row i of the sheet always describes _NumericColumns[i].
        /// </summary>
        private List<Column> _NumericColumns = new List<Column>();
        private MapLayer _MemberLayer = null;

        /// <summary>
        /// When false, FormClosing cancels the next close and then resets the flag to true, so at
        /// most one close attempt is blocked.
        /// </summary>
        private bool _MayClose = true;
        /// <summary>
        /// Ctor.
        /// </summary>
        public frmGenerateWithRadius(MapLayer memberLayer, bool hasGraph)
        {
            InitializeComponent();
            ckbUseInfrastructure.Checked = hasGraph && memberLayer.Layer.Type != LayerType.LocationResource;
            // Only enabled when a graph exists and the member layer is not itself a location
            // layer; otherwise the box is left unchecked.
            ckbUseInfrastructure.Enabled = hasGraph && memberLayer.Layer.Type != LayerType.LocationResource;

            // Must be assigned before InitStrings and InitializeControls, which both read it for
            // the title and the grid.
            _MemberLayer = memberLayer;

            HelpTopic = "GenerateWithRadiusDialog.htm";
            InitStrings();

            InitializeControls();

            // Records the grid width before any DPI scaling; the Load handler divides by it to get
            // the scale ratio.
            initialWidth = fpSpread1.Width;
        }

        /// <summary>
        /// Initalizes strings.
        /// </summary>
        private void InitStrings()
        {
            btnOk.Text = DistrictManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = DistrictManager.StringTable.Get("ButtonText_Cancel");

            this.Text = DistrictManager.StringTable.Get("Generate_Title",
                ((ProjectResource)_MemberLayer.Layer).Name);

            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = DistrictManager.StringTable.Get("frmUse");
            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = DistrictManager.StringTable.Get("frmColumn");
            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = DistrictManager.StringTable.Get("frmMaxValue");

            fpSpread1_Sheet1.Columns.Get(0).Label = DistrictManager.StringTable.Get("frmUse");
            fpSpread1_Sheet1.Columns.Get(1).Label = DistrictManager.StringTable.Get("frmColumn");
            fpSpread1_Sheet1.Columns.Get(2).Label = DistrictManager.StringTable.Get("frmMaxValue");

        }

        /// <summary>
        /// Fills cbLayer with the project's location layers, syncs the travel-time box, then
        /// rebuilds the grid with one row per non-text member column.
        /// </summary>
        private void InitializeControls()
        {
            cbLayer.Items.Clear();
            foreach (Layer location in ((ProjectResource)_MemberLayer.Layer).Project.Layers)
            {
                if (location.Type == LayerType.LocationResource)
                {
                    cbLayer.Items.Add(location);
                }
            }
            if (cbLayer.Items.Count > 0)
            {
                // Setting SelectedIndex raises cbLayer_SelectedIndexChanged, which fills cbColumn;
                // with no location layers both lists stay empty and nothing is selected.
                cbLayer.SelectedIndex = 0;
            }

            // Called directly so nudTravelTime's enabled state matches the checkbox before the
            // user changes anything.
            ckbUseMaxTravelTime_CheckedChanged(this, null);

            if (_MemberLayer != null)
            {
                fpSpread1_Sheet1.RowCount = 0;
                _NumericColumns.Clear();
                for (int i = 0; i < _MemberLayer.Layer.Columns.Count; i++)
                {
                    // Any type other than Text counts; for columns Name (Text), Area and Count,
                    // Area becomes row 0 and Count row 1.
                    if (_MemberLayer.Layer.Columns[i].Type != LayerColumnType.Text)
                    {
                        _NumericColumns.Add(_MemberLayer.Layer.Columns[i]);

                        fpSpread1_Sheet1.RowCount++;

                        int idx = fpSpread1_Sheet1.RowCount - 1;

                        fpSpread1_Sheet1.Cells[idx, 0].Value = false;
                        fpSpread1_Sheet1.Cells[idx, 1].Value = _MemberLayer.Layer.Columns[i].Name;

                        // Each row gets its own cell type so its decimal places follow its column,
                        // and the cell starts at the column's Sum.
                        NumberCellType n = new NumberCellType();
                        n.MaximumValue = 99999999999999;
                        n.MinimumValue = -99999999999999;
                        n.ShowSeparator = true;
                        n.DecimalPlaces = _MemberLayer.Layer.Columns[i].DecimalPlaces;
                        fpSpread1_Sheet1.Cells[idx, 2].CellType = n;
                        fpSpread1_Sheet1.Cells[idx, 2].Value = _MemberLayer.Layer.Columns[i].Sum;
                    }
                }
            }
        }

        /// <summary>
        /// Collects the keys of checked rows in row order; a checked check-box cell reports its
        /// text as "True".
        /// </summary>
        public string[] ColumnKeys
        {
            get
            {
                List<string> result = new List<string>();
                for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
                {
                    if (fpSpread1_Sheet1.Cells[i, 0].Text == "True")
                    {
                        result.Add(_NumericColumns[i].Key);
                    }
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// Uses the same row filter as ColumnKeys, so both arrays line up: Area checked with 500
        /// and Count unchecked give one key and the value 500. Text is parsed with the current
        /// culture.
        /// </summary>
        public double[] ColumnMaxValues
        {
            get
            {
                List<double> result = new List<double>();
                for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
                {
                    if (fpSpread1_Sheet1.Cells[i, 0].Text == "True")
                    {
                        result.Add(Double.Parse(fpSpread1_Sheet1.Cells[i, 2].Text));
                    }
                }

                return result.ToArray();
            }
        }

        public string LocationLayerKey
        {
            get
            {
                // Location items are Layer objects and are cast to ProjectResource to reach the
                // key.
                return ((ProjectResource)(Layer)cbLayer.SelectedItem).Key;
            }
        }

        public string LocationNameColumnKey
        {
            get
            {
                return ((ColumnWrapper)cbColumn.SelectedItem).ColumnKey;
            }
        }

        /// <summary>
        /// Returns the travel time (1 to 999, default 120) when the limit is checked, otherwise
        /// positive infinity, which no finite distance exceeds.
        /// </summary>
        public float MaxDistance
        {
            get
            {
                if (ckbUseMaxTravelTime.Checked)
                {
                    return (float)nudTravelTime.Value;
                }
                else
                {
                    return Single.PositiveInfinity;
                }
            }
        }

        public bool UseInfrastructureData
        {
            get
            {
                return ckbUseInfrastructure.Checked;
            }
        }

        private void ckbUseMaxTravelTime_CheckedChanged(object sender, EventArgs e)
        {
            if (ckbUseMaxTravelTime.Checked)
            {
                nudTravelTime.Enabled = true;
            }
            else
            {
                nudTravelTime.Enabled = false;
            }
        }

        /// <summary>
        /// Lists every column of the selected location layer in cbColumn. A layer that is not open
        /// locally is loaded for this and then closed in the finally block, even if filling the
        /// list throws, so the layer is left as it was found.
        /// </summary>
        private void cbLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbLayer.SelectedItem == null || !(cbLayer.SelectedItem is Layer))
            {
                return;
            }

            Layer location = (Layer)cbLayer.SelectedItem;
            bool justOpened = false;
            // justOpened records whether this handler opened the layer, so it only closes what it
            // opened.
            if (!((ProjectResource)location).IsLocalOpen)
            {
                justOpened = true;
                ((ProjectResource)location).Project.LoadResource((ProjectResource)location);
            }

            try
            {
                cbColumn.Items.Clear();

                int columnCount = 0;
                foreach (Column column in location.Columns)
                {
                    cbColumn.Items.Add(new ColumnWrapper(column));
                    columnCount++;
                }

                if (cbColumn.Items.Count > 0)
                {
                    cbColumn.SelectedIndex = 0;
                }
            }
            finally
            {
                if (justOpened)
                {
                    ((ProjectResource)location).Project.CloseResource((ProjectResource)location);
                }
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
        }

        private void frm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Reading the flag and then resetting it lets a single blocked close be followed
                // by a normal one.
                e.Cancel = !_MayClose;
                _MayClose = true;
            }
            catch (Exception ex)
            {
                // Any error is routed to the shared GUI handler instead of escaping the close
                // event.
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        private int initialWidth;
        /// <summary>
        /// Above 96 DPI, scales every column except the last by the grid's current width over
        /// initialWidth. The last column then takes what remains, minus two 3D borders and a
        /// vertical scroll bar. Example: 328 to 410 gives a ratio of 1.25, so 68 becomes 85 and 153
        /// becomes 191.25. The truncated total is 276, and the last column gets 410 minus 276 minus
        /// the borders and scroll bar.
        /// </summary>
        private void frmGenerateWithRadius_Load(object sender, EventArgs e)
        {
            using (Graphics g = this.CreateGraphics())
            {
                if (g.DpiX > 96)
                {
                    float ratio = (float)fpSpread1.Width / (float)initialWidth;
                    float actualTotalWidth = 0;
                    for (int i = 0; i < fpSpread1_Sheet1.ColumnCount - 1; i++)
                    {
                        fpSpread1_Sheet1.Columns[i].Width = fpSpread1_Sheet1.Columns[i].Width * ratio;
                        // The sum adds widths truncated to int, so any fractional part is left
                        // over for the last column.
                        actualTotalWidth += (int)fpSpread1_Sheet1.Columns[i].Width;
                    }
                    fpSpread1_Sheet1.Columns[fpSpread1_Sheet1.ColumnCount - 1].Width = fpSpread1.Width - actualTotalWidth - 2 * SystemInformation.Border3DSize.Width - SystemInformation.VerticalScrollBarWidth;
                }
            }
        }
    }
}
