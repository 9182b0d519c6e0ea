/*
 * Runs a modal dialog that collects the settings for generating regions from a member layer and
 * hands them to the caller through read-only properties, which are read after the dialog closes.
 * The constructor stores the member layer and the optional map, then fills the controls. Gis map
 * layers become location-layer choices, other thematic area layers become border choices, and each
 * non-text column of the member layer becomes one grid row with a use check box and a 1 to 5
 * weight slider. _NumericColumns holds those columns in row order, and ColumnKeys and
 * ColumnWeights rely on that order to map checked rows back to columns. The event handlers enable
 * or disable dependent controls, keep tooltips current, resize the form for the advanced section,
 * and ask for confirmation on OK when no column is chosen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;

using FarPoint.Win;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using Column = SymeLor.GeoMarketing.Api.Column;

namespace SymeLor.GeoMarketing.DistrictApi
{
  internal partial class frmGenerate : DefaultModalFormBase
  {
    /// <summary>
    /// Layer whose objects are grouped into regions; its object count caps the region count, and
    /// its non-text columns fill the grid.
    /// </summary>
    Layer _MemberLayer = null;
    /// <summary>
    /// Map that supplies the location and border layer choices; when it is null, both lists stay
    /// empty and the border option is disabled.
    /// </summary>
    Map _Map = null;

    /// <summary>
    /// Non-text columns of the member layer, in the same order as the grid rows, so row i of the
    /// sheet shows _NumericColumns[i].
    /// </summary>
    List<Column> _NumericColumns = new List<Column>();

    /// <summary>
    /// Grid width recorded in the constructor; the Load handler compares the current width against
    /// it to rescale the columns.
    /// </summary>
    int _TableWidth;

    /// <summary>
    /// Slider editor of the grid cell being edited, kept so its ValueChanged handler can be removed
    /// when edit mode ends.
    /// </summary>
    FpSlider _CurrentSlider = null;

    /// <summary>
    /// get the strength of borders to use (0..100)
    /// </summary>
    /// <returns></returns>
    public double BorderWeight
    {
      get
      {
        // The range 0 to 100 comes from the track bar, which starts at 50.
        return tbrBorderWeight.Value;
      }
    }


    /// <summary>
    /// get the border layer which should be used or null
    /// </summary>
    /// <returns></returns>
    public Layer BorderLayer
    {
      get
      {
        // Returns null unless advanced mode and border use are both checked and a layer is
        // selected; the combo box holds only MapLayer entries added in InitializeControls.
        if (ckbAdvanced.Checked && ckbUseBorders.Checked && cbBorderLayer.SelectedItem != null)
        {
          MapLayer ml = (MapLayer)(cbBorderLayer.SelectedItem);
          return ml.Layer;
        }
        else
          return null;
      }
    }

    /// <summary>
    /// get the region count to use
    /// </summary>
    /// <returns></returns>
    public int RegionCount
    {
      get
      {
        // Truncates the up-down control's decimal value to an int.
        return (int)nudLocationCount.Value;
      }
    }

    /// <summary>
    /// get the column keys of the columns which should be use for generation
    /// </summary>
    /// <returns></returns>
    public string[] ColumnKeys
    {
      get
      {
        List<string> sl = new List<string>();
        // Rows and _NumericColumns are filled together in InitializeControls, so index i picks the
        // column shown in row i.
        for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
        {
          // A checked check box cell reports the text True; unchecked rows, whose value starts as
          // false, are skipped.
          if ((string)fpSpread1_Sheet1.Cells[i, 0].Text == "True")
            sl.Add(_NumericColumns[i].Key);
        }

        // Empty when no row is checked; the closing handler asks for confirmation in that case.
        return sl.ToArray();
      }
    }

    /// <summary>
    /// get the weights for the columns which should be use for generation
    /// </summary>
    /// <returns></returns>
    public double[] ColumnWeights
    {
      get
      {
        List<double> sl = new List<double>();
        // Uses the same row filter as ColumnKeys, so weight k belongs to key k. For example, rows
        // 0 and 2 checked with weights 3 and 5 give the keys of those two columns and the weights
        // 3 and 5.
        for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
        {
          if ((string)fpSpread1_Sheet1.Cells[i, 0].Text == "True")
            sl.Add((int)(fpSpread1_Sheet1.Cells[i, 2].Value));
        }

        return sl.ToArray();
      }
    }

    /// <summary>
    /// get the tolerance (1..100)
    /// </summary>
    /// <returns></returns>
    public double Tolerance
    {
      get
      {
        // The track bar ranges from 1 to 100 and starts at 10.
        return trbTolerance.Value;
      }
    }



    /// <summary>
    /// get if the first region should be created via locations - number of regions are overidden
    /// </summary>
    /// <returns></returns>
    public bool UseLocationLayer
    {
      get
      {
        // Can only be true when a Gis map layer exists, because the radio button is disabled
        // otherwise.
        return rbLocationLayer.Checked;
      }
    }

    /// <summary>
    /// get if the next layer should be created - only possible when the parentlayer of the parentlayer of the memberlayer is not null
    /// </summary>
    public bool KeepNextLayer
    {
      get
      {
        // Reads the check box even when it is disabled; the box starts checked, so without an
        // owner of the owner layer this returns true.
        return ckbKeepNextLevel.Checked;
      }
    }

    /// <summary>
    /// returns the geometric layer used to generate the first level - overrides the memberlayer
    /// </summary>
    public MapLayer LocationLayer
    {
      get
      {
        // Null when the map had no Gis layers or nothing is selected.
        if (cbLocationLayer.Items.Count > 0 && cbLocationLayer.SelectedIndex >= 0)
        {
          return (MapLayer)cbLocationLayer.SelectedItem;
        }
        else
          return null;
      }
    }

    /// <summary>
    /// get the key of the column of the location layer used as weight
    /// or the key for no weight column
    /// </summary>
    public string WeightColumnKey
    {
      get
      {
        // Index 0 is the no-weight text entry that cbLocationLayer_SelectedIndexChanged always
        // inserts first, so it maps to this fixed key instead of to a column.
        if (cbWeight.SelectedIndex == 0)
          return "-2147483648";
        else
        {
          // Every later entry is a non-text column of the selected location layer.
          Column col = (Column)cbWeight.SelectedItem;
          return col.Key;
        }
      }
    }

    /// <summary>
    /// get the naming pattern for the regions - # is the placeholder for the number
    /// </summary>
    /// <returns></returns>
    public string Pattern
    {
      get
      {
        // Makes sure a placeholder exists: Region becomes Region #, while District # is returned
        // unchanged.
        if (tbPattern.Text.Contains("#"))
          return tbPattern.Text;
        else
          return tbPattern.Text + " #";
      }
    }

    /// <summary>
    /// get if infrastructure service roads should be used
    /// </summary>
    public bool UseInfrastructureData
    {
      get
      {
        // Checked at start only when the constructor found a graph and a non-Gis member layer, and
        // the user can change it only in that case.
        return ckbUseInfrastructure.Checked;
      }
    }

    /// <summary>
    /// Dialog for creation of a district-Layer
    /// </summary>
    /// <param name="memberLayer">Source-Layer</param>
    /// <param name="map">Map or null</param>
    /// <param name="hasGraph">if infrastructure data is available</param>
    public frmGenerate(Layer memberLayer, Map map, bool hasGraph)
    {
      this.InitializeComponent();
      _MemberLayer = memberLayer;
      _Map = map;

      // Starts checked whenever infrastructure data can be used at all.
      ckbUseInfrastructure.Checked = hasGraph && memberLayer.Type != LayerType.Gis;
      // Infrastructure data cannot be chosen without a graph or for Gis member layers, and the
      // check box is then left unchecked.
      if (!hasGraph || memberLayer.Type == LayerType.Gis)
        ckbUseInfrastructure.Enabled = false;

      this.HelpTopic = "GenerateDialog.htm";

      // InitStrings reads _MemberLayer.Name for the title, so it must run after the field is set;
      // InitializeControls also needs _MemberLayer and _Map.
      InitStrings();
      this.InitializeControls();

      // The keep-next-level option is enabled only when the member layer's owner layer has an
      // owner of its own.
      if (memberLayer.OwnerLayer != null && memberLayer.OwnerLayer.OwnerLayer != null)
      {
        ckbKeepNextLevel.Enabled = true;
      }
      else
        ckbKeepNextLevel.Enabled = false;

      // Measured after InitializeComponent, so the Load handler can tell how much the grid width
      // has changed by the time the form is shown.
      _TableWidth = this.fpSpread1.Width;
    }


    private void InitStrings()
    {
      // Replaces the designer texts with string table entries; the grid header captions and column
      // labels get the same three strings.
      btnOk.Text = DistrictManager.StringTable.Get("ButtonText_OK");
      btnCancel.Text = DistrictManager.StringTable.Get("ButtonText_Cancel");

      this.Text = DistrictManager.StringTable.Get("Generate_Title", _MemberLayer.Name);

      // Default naming pattern; Pattern appends a placeholder if the user removes it.
      tbPattern.Text = DistrictManager.StringTable.Get("RegionNamePattern");

      this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = DistrictManager.StringTable.Get("frmUse");
      this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = DistrictManager.StringTable.Get("frmColumn");
      this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = DistrictManager.StringTable.Get("frmWeight");

      this.fpSpread1_Sheet1.Columns.Get(0).Label = DistrictManager.StringTable.Get("frmUse");
      this.fpSpread1_Sheet1.Columns.Get(1).Label = DistrictManager.StringTable.Get("frmColumn");
      this.fpSpread1_Sheet1.Columns.Get(2).Label = DistrictManager.StringTable.Get("frmWeight");

    }

    private void InitializeControls()
    {
      // Brings the border controls in line with the box's initial unchecked state, which raises no
      // CheckedChanged on its own.
      this.ckbUseBorders_CheckedChanged(this, null);

      // The region count ranges from 1 to the member layer's object count and defaults to 5 or
      // fewer; with 3 objects, for example, the value becomes 3.
      nudLocationCount.Minimum = 1;
      nudLocationCount.Maximum = _MemberLayer.ObjectCount;
      nudLocationCount.Value = Math.Min(nudLocationCount.Maximum, 5);

      // Collapses the advanced section on open; the handler is called directly because the box
      // already starts unchecked, so setting Checked raises no event.
      ckbAdvanced.Checked = false;
      this.ckbAdvanced_CheckedChanged(this, null);

      if (_MemberLayer != null)
      {
        if (_MemberLayer.ObjectCount < nudLocationCount.Value)
          nudLocationCount.Value = _MemberLayer.ObjectCount;
        nudLocationCount.Maximum = _MemberLayer.ObjectCount;

        if (_Map != null)
        {
          // Walks the map layers from last to first, so the combo box lists Gis layers in reverse
          // map order.
          for (int i = _Map.MapLayers.Count - 1; i >= 0; i--)
          {
            if (_Map.MapLayers[i].Layer.Type == LayerType.Gis)
              cbLocationLayer.Items.Add(_Map.MapLayers[i]);
          }
        }

        if (cbLocationLayer.Items.Count > 0)
        {
          // Selecting the first entry raises cbLocationLayer_SelectedIndexChanged, which fills the
          // weight list.
          cbLocationLayer.SelectedIndex = 0;
          rbLocationLayer.Enabled = true;
          cbLocationLayer.Enabled = true;
          cbWeight.Enabled = true;
          lbWeight.Enabled = true;
        }
        else
        {
          // Without Gis layers the location option cannot be chosen, so the region count always
          // comes from the up-down control.
          rbLocationLayer.Enabled = false;
          cbLocationLayer.Enabled = false;
          cbWeight.Enabled = false;
          lbWeight.Enabled = false;
        }

        //// Weight slider
        SliderCellType slider = new SliderCellType();
        // One slider cell type is shared by every weight cell; it replaces the designer's 0 to 100
        // slider on column 2 with a 1 to 5 scale.
        slider.Minimum = 1;
        slider.Maximum = 5;
        slider.TickSpacing = 1;
        slider.ChangeOnFocus = true;

        //// Borderlayer
        if (_Map != null)
        {
          ckbUseBorders.Enabled = true;
          for (int i = _Map.MapLayers.Count - 1; i >= 0; i--)
          {
            // Border candidates are thematic area layers that are neither the member layer nor
            // built on its base layer; the Contains check skips a layer that is already listed.
            if ((_Map.MapLayers[i].Layer.Key != _MemberLayer.Key) && (_Map.MapLayers[i].Layer.BaseLayer.Key != _MemberLayer.BaseLayer.Key)
              && _Map.MapLayers[i].Layer.Type == LayerType.Area_Thematic && !cbBorderLayer.Items.Contains(_Map.MapLayers[i]))
              cbBorderLayer.Items.Add(_Map.MapLayers[i]);
          }
        }
        else
        {
          ckbUseBorders.Enabled = false;
        }

        // Preselects the first candidate so that BorderLayer has a value once borders are enabled.
        if (cbBorderLayer.Items.Count > 0)
          cbBorderLayer.SelectedIndex = 0;

        //Fill columns
        #region Init-Columns

        this.fpSpread1_Sheet1.RowCount = 0;
        // Clearing the list together with zeroing the row count keeps the rows and _NumericColumns
        // aligned.
        _NumericColumns.Clear();
        for (int i = 0; i < _MemberLayer.Columns.Count; i++)
        {
          if (_MemberLayer.Columns[i].Type != LayerColumnType.Text)
          {
            _NumericColumns.Add(_MemberLayer.Columns[i]);
            // Each non-text column adds one unchecked row, with its name in the locked title
            // column and a weight of 3.
            this.fpSpread1_Sheet1.RowCount += 1;

            int row = this.fpSpread1_Sheet1.RowCount - 1;

            this.fpSpread1_Sheet1.Cells[row, 0].Value = false; //CheckBox
            this.fpSpread1_Sheet1.Cells[row, 1].Value = _MemberLayer.Columns[i].Name;
            this.fpSpread1_Sheet1.Cells[row, 2].CellType = slider;
            this.fpSpread1_Sheet1.Cells[row, 2].Value = 3;
          }
        }
        #endregion

        // Applies the radio button state once; because the owner-count option starts checked, this
        // disables the location controls.
        this.rb_CheckedChanged(this, null);
      }


    }

    private void rb_CheckedChanged(object sender, EventArgs e)
    {
      try
      {
        if (rbLocationLayer.Checked)
        {
          cbLocationLayer.Enabled = true;
          lbWeight.Enabled = true;
          cbWeight.Enabled = true;

          // The region count follows the location layer's object count, clamped between 1 and the
          // member object count. For example, 12 locations with 8 member objects give 8, and an
          // empty layer gives 1.
          int value = Math.Max(1, ((MapLayer)cbLocationLayer.SelectedItem).Layer.ObjectCount);
          value = Math.Min(value, (int)nudLocationCount.Maximum);
          nudLocationCount.Value = value;
        }
        else
        {
          cbLocationLayer.Enabled = false;
          lbWeight.Enabled = false;
          cbWeight.Enabled = false;
        }
      }
      catch (Exception ex)
      {
        // Exceptions from the handlers go to the shared GUI handler instead of escaping the event.
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }

    private void cbLocationLayer_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      try
      {
        toolTip1.SetToolTip(this.cbLocationLayer, cbLocationLayer.Text);

        // Rebuilds the weight list for the newly selected location layer, always starting with the
        // no-weight entry at index 0.
        this.cbWeight.Items.Clear();
        this.cbWeight.Items.Add(DistrictManager.StringTable.Get("Generate_NoWeightCol"));

        Layer lyr = ((MapLayer)cbLocationLayer.SelectedItem).Layer;

        for (int i = 0; i < lyr.Columns.Count; i++)
        {
          if (lyr.Columns[i].Type != LayerColumnType.Text)
            this.cbWeight.Items.Add(lyr.Columns[i]);
        }

        // The list is never empty here, so the no-weight entry becomes the selection.
        if (this.cbWeight.Items.Count > 0)
          this.cbWeight.SelectedIndex = 0;

        // Same clamping as in rb_CheckedChanged, applied only while the location option is active.
        if (rbLocationLayer.Checked)
          nudLocationCount.Value = Math.Min(nudLocationCount.Maximum, Math.Max(1, lyr.ObjectCount));

      }
      catch (Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }

    private void fpSpread1_EditModeOn(object sender, System.EventArgs e)
    {
      try
      {
        // Only the weight column uses a slider editor; edits in other cells are ignored here.
        if (fpSpread1.EditingControl is FpSlider)
        {
          _CurrentSlider = (FpSlider)fpSpread1.EditingControl;
          // Subscribes for the length of this edit; fpSpread1_EditModeOff removes the handler, so
          // repeated edits do not stack subscriptions.
          _CurrentSlider.ValueChanged += new EventHandler(_CurrentSlider_ValueChanged);
          // The tooltip shows the multiplier text for slider values 1 to 5; any other value leaves
          // the tooltip unchanged.
          if (_CurrentSlider.Value == 1)
          {
            toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("OneTimeTheWeight"));//Einfachen Gewichtung einfügen
          }
          else if (_CurrentSlider.Value == 2)
          {
            toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("TwoTimesTheWeight"));//Doppelfache Gewichtung einfügen
          }
          else if (_CurrentSlider.Value == 3)
          {
            toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("ThreeTimesTheWeight"));//Dreifache Gewichtung einfügen
          }
          else if (_CurrentSlider.Value == 4)
          {
            toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("FoutTimesTheWeight"));//Vierfache Gewichtung einfügen
          }
          else if (_CurrentSlider.Value == 5)
          {
            toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("FifeTimesTheWeight"));//Fünffache Gewichtung einfügen
          }
        }
      }
      catch (Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }

    void _CurrentSlider_ValueChanged(object sender, EventArgs e)
    {
      try
      {
        // Keeps the tooltip in step with the slider while it is dragged, using the same
        // value-to-text mapping as fpSpread1_EditModeOn.
        if (_CurrentSlider.Value == 1)
        {
          toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("OneTimeTheWeight"));//Einfachen Gewichtung einfügen
        }
        else if (_CurrentSlider.Value == 2)
        {
          toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("TwoTimesTheWeight"));//Doppelfache Gewichtung einfügen
        }
        else if (_CurrentSlider.Value == 3)
        {
          toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("ThreeTimesTheWeight"));//Dreifache Gewichtung einfügen
        }
        else if (_CurrentSlider.Value == 4)
        {
          toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("FoutTimesTheWeight"));//Vierfache Gewichtung einfügen
        }
        else if (_CurrentSlider.Value == 5)
        {
          toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("FifeTimesTheWeight"));//Fünffache Gewichtung einfügen
        }
      }
      catch (Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }

    private void fpSpread1_EditModeOff(object sender, EventArgs e)
    {
      try
      {
        // There is nothing to detach until a slider has been edited.
        if (_CurrentSlider == null)
          return;
        try
        {
          // Removing a handler that is not attached has no effect, and any error here is swallowed
          // locally.
          _CurrentSlider.ValueChanged -= _CurrentSlider_ValueChanged;
        }
        catch { }
      }
      catch (Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }


    private void ckbAdvanced_CheckedChanged(object sender, EventArgs e)
    {
      try
      {
        // When expanded, the client area reaches past label6 to fit the button panel; when
        // collapsed, it ends near the advanced check box. For example, with ckbAdvanced at Y 300,
        // a 40 pixel panel and btnOk at Y 8, the collapsed height is 331.
        if (ckbAdvanced.Checked)
          this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, this.label6.Location.Y + label6.Height + panel1.Height + 2);
        else
          this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, this.ckbAdvanced.Location.Y + panel1.Height - btnOk.Location.Y - 1);

      }
      catch (Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }

    }

    private void frmGenerate_FormClosing(object sender, FormClosingEventArgs e)
    {
      try
      {
        // OK without a column asks here, where the OK button's DialogResult closes the form (Mono
        // closes it before the button's Click runs); No keeps the dialog open.
        if (this.DialogResult == DialogResult.OK && this.ColumnKeys.Length == 0)
          e.Cancel = System.Windows.Forms.MessageBox.Show(this,
            DistrictManager.StringTable.Get("GenerateWithoutColumn"), DistrictManager.StringTable.Get("GenerateWithoutColumnCaption"),
            MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No;
      }
      catch (Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }

    private void trbTolerance_ValueChanged(object sender, EventArgs e)
    {
      try
      {
        // Shows the value as a percentage, so 10 becomes 10%.
        toolTip1.SetToolTip(trbTolerance, trbTolerance.Value + "%");
      }
      catch (Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }

    private void cbWeight_SelectedIndexChanged(object sender, EventArgs e)
    {
      try
      {
        toolTip1.SetToolTip(cbWeight, cbWeight.Text);
      }
      catch (Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }

    private void tbPattern_TextChanged(object sender, EventArgs e)
    {
      try
      {
        toolTip1.SetToolTip(tbPattern, tbPattern.Text);
      }
      catch (Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }

    private void cbBorderLayer_SelectedIndexChanged(object sender, EventArgs e)
    {
      try
      {
        toolTip1.SetToolTip(cbBorderLayer, cbBorderLayer.Text);
      }
      catch (Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }

    private void tbrBorderWeight_ValueChanged(object sender, EventArgs e)
    {
      try
      {
        toolTip1.SetToolTip(tbrBorderWeight, tbrBorderWeight.Value + "%");
      }
      catch (Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }

    private void ckbUseBorders_CheckedChanged(object sender, EventArgs e)
    {
      // Enables or disables the border layer list, the weight bar and its four labels together
      // with the check box.
      if (ckbUseBorders.Checked)
      {
        label3.Enabled = true;
        label4.Enabled = true;
        label5.Enabled = true;
        label6.Enabled = true;
        tbrBorderWeight.Enabled = true;
        cbBorderLayer.Enabled = true;
      }
      else
      {
        label3.Enabled = false;
        label4.Enabled = false;
        label5.Enabled = false;
        label6.Enabled = false;
        tbrBorderWeight.Enabled = false;
        cbBorderLayer.Enabled = false;
      }
    }

    private void frmGenerate_Load(object sender, EventArgs e)
    {
      Graphics gw = this.CreateGraphics();
      // Columns are rescaled only above 96 DPI.
      if (gw.DpiX > 96)
      {
        // The factor is the current grid width over the width recorded in the constructor; for
        // example, 530 over 424 gives 1.25.
        float factor = (float)(fpSpread1.Width / (float)_TableWidth);
        float widthTmp = 0;
        // Scales every column except the last and sums their widths, truncated to whole pixels;
        // for example, 68 and 216 become 85 and 270, which sum to 355.
        for (int i = 0; i < fpSpread1_Sheet1.ColumnCount - 1; i++)
        {
          fpSpread1_Sheet1.Columns[i].Width *= factor;
          widthTmp += (int)fpSpread1_Sheet1.Columns[i].Width;
        }
        // The last column takes the remaining width after subtracting both 3D borders and a
        // vertical scroll bar, so the columns fill the grid's visible width.
        fpSpread1_Sheet1.Columns[fpSpread1_Sheet1.ColumnCount - 1].Width = fpSpread1.Width - widthTmp - 2 * SystemInformation.Border3DSize.Width - SystemInformation.VerticalScrollBarWidth;
      }

      // Releases the Graphics object, which was created only to read the DPI.
      gw.Dispose();
    }
  }
}
