/*
 * Collects the parameters for splitting or merging regions: the number of regions, which layer
 * columns to weigh and by how much, a tolerance, a name pattern and two flags. The constructor
 * fills the spread with one row for each non-Normal column of the member layer and keeps those
 * columns in _NumericColumns in the same order. ColumnKeys and ColumnWeights read the rows in that
 * order, so their arrays line up. A slider being edited is tracked in _CurrentSlider, which gets a
 * value-changed handler on EditModeOn that EditModeOff removes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;
using FarPoint.Win;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.DistrictApi
{
    ///<summary>A form to set the parameters for the district generation.</summary>
    internal partial class frmSplitMerge : DefaultModalFormBase
    {
        /// <summary>
        /// Layer columns shown as spread rows, in row order: sheet row i belongs to
        /// _NumericColumns[i], and ColumnKeys relies on that. It is rebuilt together with the rows
        /// in InitializeControls.
        /// </summary>
        private List<Column> _NumericColumns = new List<Column>();

        /// <summary>
        /// Supplies the columns and the owner layer that InitializeControls reads.
        /// </summary>
        private Layer _MemberLayer;

        #region Constructors
        ///<summary>Creates an instance of the form.</summary>
        public frmSplitMerge(Layer memberLayer, bool hasGraph)
        {
            // Must run first, because every following line uses controls it creates.
            InitializeComponent();
            ckbUseInfrastructure.Checked = hasGraph && (memberLayer.Type != LayerType.SymeLorTransparentCommunity);
            // Infrastructure can only be chosen when a graph exists, and never for a
            // SymeLorTransparentCommunity layer; the checkbox is then left unchecked.
            ckbUseInfrastructure.Enabled = hasGraph && (memberLayer.Type != LayerType.SymeLorTransparentCommunity);
            // Has to be set before InitializeControls, which skips filling the controls while
            // _MemberLayer is null.
            _MemberLayer = memberLayer;
            HelpTopic= "SplitMergeDialog.htm";
            InitStrings();
            InitializeControls();

            // Enabled only when the member layer has an owner that itself has an owner. The
            // checked state from the designer is left as it is, so KeepNextLayer reports it even
            // while the box is disabled.
            if (memberLayer.OwnerLayer != null && memberLayer.OwnerLayer.OwnerLayer != null)
                this.ckbKeepNextLevel.Enabled = true;
            else
                this.ckbKeepNextLevel.Enabled = false;
            // Spread width right after InitializeComponent; frmSplitMerge_Load divides the
            // laid-out width by it to scale the columns.
            _TableWidth = fpSpread1.Width;
        }

        ///<summary>Sets the text of the ui objects.</summary>
        private void InitStrings()
        {
            // Captions come from the string table and replace the designer's fixed German headers.
            btnOk.Text = DistrictManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = DistrictManager.StringTable.Get("ButtonText_Cancel");
            // The default text; Pattern appends " #" when the text has no '#'.
            tbPattern.Text = DistrictManager.StringTable.Get("RegionNamePattern");
            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = DistrictManager.StringTable.Get("frmUse");
            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = DistrictManager.StringTable.Get("frmColumn");
            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = DistrictManager.StringTable.Get("frmWeight");
            fpSpread1_Sheet1.Columns.Get(0).Label = DistrictManager.StringTable.Get("frmUse");
            fpSpread1_Sheet1.Columns.Get(1).Label = DistrictManager.StringTable.Get("frmColumn");
            fpSpread1_Sheet1.Columns.Get(2).Label = DistrictManager.StringTable.Get("frmWeight");
        }

        ///<summary>Initializes the controls based on the current state of the member layer and the properties of the dialog.</summary>
        private void InitializeControls()
        {
            if (_MemberLayer != null)
            {
                // Upper bound from GetMemberCount(-2), falling back to GetMemberCount(-3) when
                // that is 0.
                nudRegionCount.Maximum = _MemberLayer.OwnerLayer.GetMemberCount(-2);
                if (nudRegionCount.Maximum == 0)
                    nudRegionCount.Maximum = _MemberLayer.OwnerLayer.GetMemberCount(-3);
                // NumericUpDown throws when Value lies outside Minimum..Maximum, so the preset
                // (the selection count, or ObjectCount when nothing is selected) must fit the
                // maximum set above.
                nudRegionCount.Minimum = 1;
                if (_MemberLayer.OwnerLayer.SelectedKeys.Length == 0)
                    nudRegionCount.Value = _MemberLayer.OwnerLayer.ObjectCount;
                else
                    nudRegionCount.Value = _MemberLayer.OwnerLayer.SelectedKeys.Length;

                // One slider type with range 1..5 is shared by every weight cell and replaces the
                // designer's 0..100 slider for those cells.
                FarPoint.Win.Spread.CellType.SliderCellType slider = new FarPoint.Win.Spread.CellType.SliderCellType();
                slider.Minimum = 1;
                slider.Maximum = 5;
                slider.TickSpacing = 1;
                slider.ChangeOnFocus = true;

                // Rows and list are cleared together so that their indexes stay aligned.
                fpSpread1_Sheet1.RowCount = 0;
                _NumericColumns.Clear();
                for (int i = 0; i < _MemberLayer.Columns.Count; i++)
                {
                    // Only non-Normal columns get a row, unchecked, with weight 3. For columns
                    // Normal, X, Normal, Y the rows 0 and 1 map to X and Y.
                    if (_MemberLayer.Columns[i].Type != LayerColumnType.Normal)
                    {
                        _NumericColumns.Add(_MemberLayer.Columns[i]);
                        fpSpread1_Sheet1.RowCount += 1;
                        int j = fpSpread1_Sheet1.RowCount - 1;
                        fpSpread1_Sheet1.Cells[j, 0].Value = false;
                        fpSpread1_Sheet1.Cells[j, 1].Value = _MemberLayer.Columns[i].Name;
                        fpSpread1_Sheet1.Cells[j, 2].CellType = slider;
                        fpSpread1_Sheet1.Cells[j, 2].Value = 3;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Set in EditModeOn and read by _CurrentSlider_ValueChanged; it keeps its value after
        /// editing ends.
        /// </summary>
        FpSlider _CurrentSlider; //The slider in the spread that is currently being edited.

        #region Controls Events
        ///<summary>Handles setting the tool tip to the slider column.</summary>
        private void fpSpread1_EditModeOn(object sender, EventArgs e)
        {
            try
            {

                // Only slider editors are handled; editing a checkbox cell leaves _CurrentSlider
                // unchanged. Values 1..5 match the slider range, and any other value leaves the
                // tooltip as it was.
                if (fpSpread1.EditingControl is FpSlider)
                {
                    _CurrentSlider = (FpSlider)fpSpread1.EditingControl;
                    // Attached each time editing starts; EditModeOff detaches it, so repeated
                    // edits of the same control do not stack handlers.
                    _CurrentSlider.ValueChanged += new EventHandler(_CurrentSlider_ValueChanged);
                    if (_CurrentSlider.Value == 1)
                        toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("OneTimeTheWeight"));
                    else if (_CurrentSlider.Value == 2)
                        toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("TwoTimesTheWeight"));
                    else if (_CurrentSlider.Value == 3)
                        toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("ThreeTimesTheWeight"));
                    else if (_CurrentSlider.Value == 4)
                        toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("FoutTimesTheWeight"));
                    else if (_CurrentSlider.Value == 5)
                        toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("FifeTimesTheWeight"));
                }
            }

            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }

        }

        ///<summary>Handles showing a tooltip according to the slider value.</summary>
        void _CurrentSlider_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Same mapping as in EditModeOn, so the tooltip follows the slider while it is
                // dragged.
                if (_CurrentSlider.Value == 1)
                    toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("OneTimeTheWeight"));
                else if (_CurrentSlider.Value == 2)
                    toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("TwoTimesTheWeight"));
                else if (_CurrentSlider.Value == 3)
                    toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("ThreeTimesTheWeight"));
                else if (_CurrentSlider.Value == 4)
                    toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("FoutTimesTheWeight"));
                else if (_CurrentSlider.Value == 5)
                    toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("FifeTimesTheWeight"));
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        ///<summary>Handles detaching the value changed handler from the current slider.</summary>
        private void fpSpread1_EditModeOff(object sender, EventArgs e)
        {
            try
            {
                // Null until the first slider edit. Errors while detaching are swallowed; the
                // outer catch reports any others.
                if (_CurrentSlider == null)
                    return;
                try
                {
                    _CurrentSlider.ValueChanged -= _CurrentSlider_ValueChanged;
                }
                catch { }

            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }
        ///<summary>Shows a warning message if OK closes the form and no data values are selected; No cancels the closing.</summary>
        private void frm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // OK without a column asks here, where the OK button's DialogResult closes the form (Mono
                // closes it before the button's Click runs); No keeps the dialog open.
                if (DialogResult == DialogResult.OK && ColumnKeys.Length == 0)
                    e.Cancel = MessageBox.Show(this, DistrictManager.StringTable.Get("GenerateWithoutColumn"),
                        DistrictManager.StringTable.Get("GenerateWithoutColumnCaption"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No;
            }

            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        #endregion

        #region Properties
        ///<summary>Gets the array of column keys that has the checkbox checked in the spread control.</summary>
        public string[] ColumnKeys
        {
            get
            {
                List<string> keys = new List<string>();
                for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
                {
                    // The checkbox is tested by its text "True", so unchecked rows and rows never
                    // toggled are skipped; index i maps straight into _NumericColumns.
                    if (fpSpread1_Sheet1.Cells[i, 0].Text == "True")
                    {
                        keys.Add(_NumericColumns[i].Key);
                    }
                }
                return keys.ToArray();
            }
        }

        ///<summary>Gets the array of weight values in the spread control.</summary>
        public double[] ColumnWeights
        {
            get
            {
                // Same filter and order as ColumnKeys, so weights[k] belongs to keys[k]. With rows
                // 0 and 2 checked at weights 3 and 5, the result is [3.0, 5.0]. The cell value is
                // unboxed as int and then widened to double.
                List<double> weights = new List<double>();
                for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
                {
                    if (fpSpread1_Sheet1.Cells[i, 0].Text == "True")
                    {
                        weights.Add((int)fpSpread1_Sheet1.Cells[i, 2].Value);
                    }
                }
                return weights.ToArray();
            }
        }

        /// <summary>
        /// Trackbar position, 1 to 100 with default 10, returned as a double; its tooltip shows it
        /// as a percentage.
        /// </summary>
        public double Tolerance {get{return trbTolerance.Value;}}


        ///<summary>Gets the region count set by the user.</summary>
        public int RegionCount
        {
            // Clamps to at least 1, matching the minimum set on the control.
            get { return Math.Max(1,(int)nudRegionCount.Value); }
        }

        ///<summary>Gets the pattern to compose the region names from.</summary>
        public string Pattern
        {
            get 
            {
                //Compose the pattern for the region name.
                if (tbPattern.Text.Contains("#") )
                {
                    return tbPattern.Text;
                }
                else 
                {
                    return tbPattern.Text  + " #" ;
                }
            }
        }

        ///<summary>Gets if the dialog is configured to use graph data.</summary>
        public bool UseInfrastructureData { get { return ckbUseInfrastructure.Checked; } }

        ///<summary>Gets if the next level should be kept.</summary>
        public bool KeepNextLayer { get { return ckbKeepNextLevel.Checked; } }

        #endregion



        private void tbPattern_TextChanged(object sender, EventArgs e)
        {
            // The tooltip repeats the full current text of the box.
            toolTip1.SetToolTip(tbPattern, tbPattern.Text);
        }

        int _TableWidth;

        private void frmSplitMerge_Load(object sender, EventArgs e)
        {
            // Only above 96 DPI. Scale is the current width over the width recorded in the
            // constructor. With 400 recorded and 500 now, scale is 1.25, so columns of 68 and 203
            // become 85 and 253.75, and width sums their truncated values to 338.
            Graphics g = CreateGraphics();
            if (g.DpiX > 96)
            {
                float scale = (float)fpSpread1.Width / (float)_TableWidth;
                float width = 0f;
                for (int i = 0; i < fpSpread1_Sheet1.ColumnCount - 1; i++)
                {
                    fpSpread1_Sheet1.Columns[i].Width *= scale;
                    width += (int)fpSpread1_Sheet1.Columns[i].Width;

                }
                // The last column takes what is left: the spread width minus the other columns,
                // two 3D border widths and one vertical scrollbar width.
                fpSpread1_Sheet1.Columns[fpSpread1_Sheet1.ColumnCount - 1].Width = fpSpread1.Width-width-2* SystemInformation.Border3DSize.Width- SystemInformation.VerticalScrollBarWidth;
            }
            // Releases the Graphics created only to read the DPI.
            g.Dispose();
        }

        private void trbTolerance_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // A value of 10 shows "10%".
                toolTip1.SetToolTip(trbTolerance, trbTolerance.Value + "%");
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

    }
}
