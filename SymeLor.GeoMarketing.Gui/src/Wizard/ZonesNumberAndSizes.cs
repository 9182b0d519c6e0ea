/*
 * A zone-creation wizard step that collects the number of zones, a fill brush and upper bound per
 * zone, the overlap mode, compaction, smoothing, the value source and an optional size-by-column
 * mode. ShowStep copies the shared ZoneHandler state into the controls, and on the first show it
 * builds the two-column grid through comboBox2_SelectedIndexChanged. ValidateStep writes the
 * selections back into the same ZoneHandler and converts distance bounds to kilometers. The color
 * combination events push brushes into grid column 0, and a click on a fill cell pushes the edited
 * brushes back into the combination. ZoneHandler must be assigned before the step is shown,
 * because both step handlers dereference it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Infragistics.Win.UltraWinTabControl;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui.ColorCombinations;
using GeoLengthUnit = SymeLor.GeoMarketing.Api.GeoLengthUnit;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
  /// <summary>
  /// Step of the ZonesWizard that deals with number, sizes and display type
  /// of the zones
  /// </summary>
  internal class ZonesNumberAndSizes : BaseInteriorStep
  {
    /// <summary>
    /// the zone handler of the wizard
    /// </summary>
    private ZoneHandler _ZoneHandler = null;

    /// <summary>
    /// the parent zone handler
    /// </summary>
    public ZoneHandler ZoneHandler
    {
      get { return _ZoneHandler; }
      set { _ZoneHandler = value; }
    }

    /// <summary>
    /// flag indicating if the step was initialized before (first display)
    /// </summary>
    private bool _Initialized = false;

    /// <summary>
    /// Re-entrancy guard for fpSpread1_Sheet1_CellChanged: writing a replacement value into a cell
    /// raises CellChanged again, and this flag makes that nested call return at once.
    /// </summary>
    private bool _CellChanging = false;

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label label16;
    private System.Windows.Forms.Label label15;
    /// <summary>
    /// Overlap mode selector. Its three designer items map by index to AsOverlap, Outread and
    /// NearestCenter in both ShowStep and ValidateStep.
    /// </summary>
    private System.Windows.Forms.ComboBox comboBox4;
    /// <summary>
    /// Step width used to prefill the bounds. Row i gets (i + 1) times this value when the grid is
    /// rebuilt.
    /// </summary>
    private System.Windows.Forms.NumericUpDown numericUpDown1;
    private SymeLor.GeoMarketing.RegioControls.SliderControl sliderControl2;
    /// <summary>
    /// Zone grid: column 0 holds an RgBrush per zone (locked, changed only via the click handler),
    /// and column 1 holds the zone's upper bound as a double.
    /// </summary>
    private FarPoint.Win.Spread.FpSpread fpSpread1;
    private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
    /// <summary>
    /// Editable zone count box. Its text is parsed as an int, so a typed value outside the item
    /// list is accepted as well.
    /// </summary>
    private System.Windows.Forms.ComboBox comboBox2;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.CheckBox checkBox1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label11;
    private System.Windows.Forms.Label label12;
    /// <summary>
    /// First item is always the default time or distance source. Later items are routing data
    /// column names, so index 0 is treated as "no data column".
    /// </summary>
    private System.Windows.Forms.ComboBox cbZoneValues;
    private System.Windows.Forms.Label lbZoneValues;
    /// <summary>
    /// Colors for grid mode, kept in sync with grid column 0. colorCombinationColumns supplies the
    /// colors for column mode instead.
    /// </summary>
    private ColorCombinationComboBox cbColorCombinations;
    private System.Windows.Forms.ComboBox cbSizeMode;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Panel pnlSizeByColumnValue;
    private System.Windows.Forms.CheckedListBox clbRadiusColumns;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Button btnDown;
    private System.Windows.Forms.Button btnUp;
    private ColorCombinationComboBox colorCombinationColumns;

    /// <summary>
    /// creates a new instance
    /// </summary>
    public ZonesNumberAndSizes()
    {
      // Event wiring and column setup must follow InitializeComponent, because the controls only
      // exist after it runs.
      InitializeComponent();

      cbColorCombinations.SelectionChangeCommitted += new EventHandler(handle_cbColorCombinations_SelectionChangeCommitted);
      cbColorCombinations.SelectedColorsReverted += new EventHandler(handle_cbColorCombinations_SelectedColorsReverted);
      cbColorCombinations.TransparencyChanged += new EventHandler(handle_cbColorCombinations_TransparencyChanged);

      // Custom renderer so column 0 paints the RgBrush stored in each cell rather than text.
      fpSpread1_Sheet1.Columns[0].Renderer = new RgCellRenderer();
      InitStrings();

      // Index 0 is grid mode. The panel is also hidden explicitly so the initial state does not
      // depend on whether setting the index raised SelectedIndexChanged.
      cbSizeMode.SelectedIndex = 0;
      pnlSizeByColumnValue.Visible = false;

      // Guarded because setting SelectedIndex = 0 on an empty item list would throw.
      if (colorCombinationColumns.Items.Count > 0)
      {
        colorCombinationColumns.SelectedIndex = 0;
      }
    }

    /// <summary>
    /// disposes the instance
    /// </summary>
    /// <param name="disposing">indicator of the caller</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      // The color combination box is disposed in addition to the designer container's components.
      if (disposing) cbColorCombinations.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// gets the strings from the string table and sets them to the controls
    /// </summary>
    private void InitStrings()
    {
      StepTitle = GuiManager.StringTable.Get("ZonesNumberAndSizesGeocodeStepTitle");
      StepDescription = GuiManager.StringTable.Get("ZonesNumberAndSizesStepDescription");

      fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = GuiManager.StringTable.Get("ZonesNumbersAndSizesFilling");
      fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = GuiManager.StringTable.Get("ZonesNumbersAndSizesValue");
    }

    /// <summary>
    /// handles the click on a cell
    /// </summary>
    /// <param name="sender">sender of the event</param>
    /// <param name="e">arguments of the event</param>
    private void fpSpread1_CellClick(object sender, FarPoint.Win.Spread.CellClickEventArgs e)
    {
      try
      {
        if (e.Column == 0)
        {
          // A click on the fill column header reverses the color order in the combination box. The
          // grid itself is not written here.
          if (e.ColumnHeader)
          {
            cbColorCombinations.ReverseSelection();
          }
          else
          {
            // The clicked cell is made active before the brush dialog opens, so the row being
            // edited stays highlighted.
            fpSpread1_Sheet1.ActiveColumnIndex = e.Column;
            fpSpread1_Sheet1.ActiveRowIndex = e.Row;

            // The cell's current brush is passed as the starting value. A null result means the
            // dialog was cancelled and the cell is left as it was.
            RgBrush brush = Dialogs.PickBrush((Form)this.ParentForm, this, (RgBrush)fpSpread1_Sheet1.Cells[e.Row, 0].Value);
            if (brush != null)
            {
              fpSpread1_Sheet1.Cells[e.Row, 0].Value = brush;
              // The whole fill column is handed back to the combination box, so its selection
              // reflects the hand-edited colors.
              this.cbColorCombinations.SelectedObject = getGridBrushes();
            }
            fpSpread1.Refresh();
          }
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// gets the brushes from the grid
    /// </summary>
    /// <returns>array of the selected brushes</returns>
    private RgBrush[] getGridBrushes()
    {
      // Returns one brush per grid row. Cells that do not hold an RgBrush become transparent
      // brushes, so the array never contains nulls.
      RgBrush[] result = new RgBrush[fpSpread1_Sheet1.RowCount];

      for (int r = 0; r < result.Length; r++)
      {
        if (fpSpread1_Sheet1.Cells[r, 0].Value is RgBrush)
        {
          result[r] = (RgBrush)fpSpread1_Sheet1.Cells[r, 0].Value;
        }
        else
        {
          result[r] = new RgBrush(Color.Transparent);
        }
      }

      return result;
    }

    /// <summary>
    /// handles the CellChanged event for the size column of the spreadsheet
    /// </summary>
    /// <param name="sender">sender of the event</param>
    /// <param name="e">arguments of the event</param>
    private void fpSpread1_Sheet1_CellChanged(object sender, FarPoint.Win.Spread.SheetViewEventArgs e)
    {
      if (_CellChanging == true)
        return;

      try
      {
        _CellChanging = true;

        double value = 0.0;

        //allow only doubles in size column of spreadsheet
        if (e.Column == 1 && !Double.TryParse(fpSpread1_Sheet1.Cells[e.Row, e.Column].Text, out value))
        {
          fpSpread1_Sheet1.Cells[e.Row, e.Column].Value = 10.0;
        }
      }
      finally
      {
        _CellChanging = false;
      }
    }

    /// <summary>
    /// calculates the corrected location in order to keep a control inside
    /// the bounds of the screen
    /// </summary>
    /// <param name="c">the control</param>
    /// <returns>location of the control</returns>
    private Point getLocation(Control c)
    {
      // Starts at the mouse position and pulls the point back when the control would cross the
      // screen edge. Example: right edge 1920, width 300, mouse X 1800 gives 2100 > 1920, so X =
      // 1920 - 350 = 1570. The bottom edge uses a 75 pixel margin.
      Point p = Control.MousePosition;

      // on HP laptop "i" is not showed, hack without exact knowledge to save space from the bottom and right
      if (p.X + c.Width > System.Windows.Forms.Screen.FromControl(this).Bounds.Right)
      {
        p.X = System.Windows.Forms.Screen.FromControl(this).Bounds.Right - (c.Width + 50);
      }
      if (p.Y + c.Height > System.Windows.Forms.Screen.FromControl(this).Bounds.Bottom)
      {
        p.Y = System.Windows.Forms.Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);
      }
      return p;
    }

    /// <summary>
    /// applies the entered number of zones when the combo box is left
    /// </summary>
    /// <param name="sender">the sender of the event</param>
    /// <param name="e">arguments of the event</param>
    private void comboBox2_Leave(object sender, EventArgs e)
    {
      // Because comboBox2 is editable, a typed count may never raise SelectedIndexChanged, so
      // leaving the box applies it through the same rebuild.
      comboBox2_SelectedIndexChanged(sender, e);
    }

    /// <summary>
    /// Rebuilds the grid for the chosen zone count. All rows are refilled, so any colors or bounds
    /// edited in the grid are overwritten.
    /// </summary>
    private void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
    {
      int zones = 1;

      // Non-numeric text or a count below 1 resets the box to its first item and leaves the grid
      // untouched. The grid is only rebuilt if that reset raises SelectedIndexChanged.
      if (!int.TryParse(comboBox2.Text, out zones) || zones < 1)
      {
        comboBox2.SelectedIndex = 0;
        return;
      }

      fpSpread1_Sheet1.RowCount = zones;

      // Ensures a color combination is selected, so GetSelectedBrushes has colors to return when
      // nothing was chosen yet.
      if (cbColorCombinations.SelectedItem == null && cbColorCombinations.SelectedObject == null && cbColorCombinations.Items.Count > 0)
      {
        cbColorCombinations.SelectedIndex = 0;
      }

      // The display count is set to the row count before the brushes are read, because the loop
      // indexes colors[i] for every row.
      cbColorCombinations.DisplayColorCount = zones;
      RgBrush[] colors = cbColorCombinations.GetSelectedBrushes();

      for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
      {
        fpSpread1_Sheet1.Cells[i, 0].Value = colors[i];
        // Bounds are evenly spaced multiples of the step. Example: 3 zones with step 10 give 10,
        // 20 and 30.
        fpSpread1_Sheet1.Cells[i, 1].Value = ((double)i + 1) * (double)numericUpDown1.Value;
      }

      fpSpread1.Refresh();
    }

    /// <summary>
    /// activates the wizard
    /// </summary>
    /// <param name="sender">the sender of the event</param>
    /// <param name="e">arguments of the event</param>
    private void ZonesNumberAndSizes_ShowStep(object sender, ShowStepEventArgs e)
    {
      // The value source selector is only offered with the BackgroundData feature. ValidateStep
      // also clears DataColumnName when the feature is absent.
      if (FeatureManager.SupportsFeature("BackgroundData"))
      {
        cbZoneValues.Visible = true;
        lbZoneValues.Visible = true;
        FillZoneValues();
      }
      else
      {
        cbZoneValues.Visible = false;
        lbZoneValues.Visible = false;
      }

      // The bound unit label shows minutes for time zones and the application's display distance
      // unit otherwise.
      if (_ZoneHandler.CreateTimeZones)
      {
        label4.Text = GuiManager.StringTable.Get("ZonesSizesInUnit", GuiTools.GetLongMinutesUnitString());
      }
      else
      {
        label4.Text = GuiManager.StringTable.Get("ZonesSizesInUnit", GuiTools.GetLongDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits));
      }

      // Inverse of the mapping in ValidateStep. Any mode other than AsOverlap or Outread selects
      // index 2.
      if (_ZoneHandler.OverlapMode == IsochronOverlapMode.AsOverlap)
      {
        comboBox4.SelectedIndex = 0;
      }
      else if (_ZoneHandler.OverlapMode == IsochronOverlapMode.Outread)
      {
        comboBox4.SelectedIndex = 1;
      }
      else
      {
        comboBox4.SelectedIndex = 2;
      }

      if (_ZoneHandler.MakeCompact)
      {
        checkBox1.Checked = true;
      }
      else
      {
        checkBox1.Checked = false;
      }

      sliderControl2.Value = _ZoneHandler.SmoothingFactor;

      // The grid is built only on the first show, so returning to this step keeps the user's
      // colors and bounds.
      if (!_Initialized)
      {
        comboBox2_SelectedIndexChanged(this, null);
        _Initialized = true;
      }

      // The column list is rebuilt on every show. Stored bound columns come first, checked and in
      // their stored order. Example: keys {B, A} with layer columns A, B, C give B✓, A✓, C.
      clbRadiusColumns.Items.Clear();
      if (_ZoneHandler.ZoneBoundsColumnKeys != null)
      {
        foreach (string colKey in _ZoneHandler.ZoneBoundsColumnKeys)
        {
          // Stored keys that no longer resolve to a layer column are dropped from the list.
          Column c = _ZoneHandler.LocationLayer.Columns[colKey];
          if (c != null)
          {
            clbRadiusColumns.Items.Add(c, true);
          }
        }
      }
      // All remaining non-picture columns are appended unchecked. With no stored keys, every
      // non-picture column is listed unchecked.
      foreach (Column c in _ZoneHandler.LocationLayer.Columns)
      {
        if (c.Type != LayerColumnType.Picture)
        {
          if (_ZoneHandler.ZoneBoundsColumnKeys == null || Array.IndexOf(_ZoneHandler.ZoneBoundsColumnKeys, c.Key) < 0)
          {
            clbRadiusColumns.Items.Add(c, false);
          }
        }
      }

      if (_ZoneHandler.UseZoneBoundsColumns)
      {
        cbSizeMode.SelectedIndex = 1;
        // The color count of the column combination is set from the checked items now in the list.
        colorCombinationColumns.SetDisplayColorCount(clbRadiusColumns.CheckedItems.Count);
      }
      else
      {
        cbSizeMode.SelectedIndex = 0;
      }
    }

    /// <summary>
    /// Fills the zone values combobox
    /// </summary>
    private void FillZoneValues()
    {
      // Keeps the previous selection text so a data column choice survives the rebuild. The first
      // entry is always the default time or distance source.
      string selTxt = cbZoneValues.Text;
      cbZoneValues.Items.Clear();
      if (_ZoneHandler.CreateTimeZones)
      {
        cbZoneValues.Items.Add(GuiManager.StringTable.Get("ZonesUsingTime"));
      }
      else
      {
        cbZoneValues.Items.Add(GuiManager.StringTable.Get("ZonesUsingDistance"));
      }

      cbZoneValues.Items.AddRange(GuiComponentAccessor.Instance.RegioApplication.RouterApi.
        GetDataColumnNames(_ZoneHandler.RoutingProviders));
      // Only a match after the first entry is restored. A missing column or the default entry both
      // end at index 0.
      if (cbZoneValues.Items.IndexOf(selTxt) > 0)
      {
        cbZoneValues.SelectedIndex = cbZoneValues.Items.IndexOf(selTxt);
      }
      else
      {
        cbZoneValues.SelectedIndex = 0;
      }
    }

    /// <summary>
    /// this method is called by the dialog to give the step the chance
    /// to validate the inputs made by the user in this step. the step can cancel
    /// the jump to the next step by calling the cancel method of the event args.
    /// </summary>
    /// <param name="sender">sender of the event</param>
    /// <param name="e">arguments of the event</param>
    private void ZonesNumberAndSizes_ValidateStep(object sender, CancelEventArgs e)
    {
      #region validate of step

      // Column mode needs at least one checked column. Cancelling keeps the wizard on this step,
      // and nothing is written to ZoneHandler.
      if (cbSizeMode.SelectedIndex == 1 && clbRadiusColumns.CheckedItems.Count == 0)
      {
        GuiMessages.ShowError(GuiManager.StringTable.Get("ZoneWizardNoColumnSelected"));
        e.Cancel = true;
        return;
      }

      #endregion

      #region get User selection

      // The index mapping must match the one in ShowStep; any index other than 0 or 1 means
      // NearestCenter.
      if (comboBox4.SelectedIndex == 0)
      {
        _ZoneHandler.OverlapMode = IsochronOverlapMode.AsOverlap;
      }
      else if (comboBox4.SelectedIndex == 1)
      {
        _ZoneHandler.OverlapMode = IsochronOverlapMode.Outread;
      }
      else
      {
        _ZoneHandler.OverlapMode = IsochronOverlapMode.NearestCenter;
      }

      _ZoneHandler.MakeCompact = checkBox1.Checked;

      // Index 0 stores null, which the bounds loop below reads as "no data column".
      if (cbZoneValues.SelectedIndex == 0)
      {
        _ZoneHandler.DataColumnName = null;
      }
      else
        if (FeatureManager.SupportsFeature("BackgroundData"))
        {
          _ZoneHandler.DataColumnName = (string)cbZoneValues.SelectedItem;
        }
        else
        {
          _ZoneHandler.DataColumnName = null;
        }

      // In grid mode the brushes come straight from column 0, one per zone row.
      if (cbSizeMode.SelectedIndex == 0)
      {
        RgBrush[] brushes = new RgBrush[fpSpread1_Sheet1.RowCount];

        for (int i = 0; i < brushes.Length; i++)
        {
          brushes[i] = (RgBrush)fpSpread1_Sheet1.Cells[i, 0].Value;
        }

        _ZoneHandler.Brushes = brushes;
        _ZoneHandler.UseZoneBoundsColumns = false;
      }
      else
      {
        // In column mode one brush is taken per checked column. Keys follow the list order set by
        // the up and down buttons.
        _ZoneHandler.Brushes = colorCombinationColumns.GetSelectedBrushes(clbRadiusColumns.CheckedItems.Count);
        _ZoneHandler.UseZoneBoundsColumns = true;
        string[] cols = new string[clbRadiusColumns.CheckedItems.Count];
        for (int i = 0; i < cols.Length; i++)
        {
          cols[i] = ((Column)clbRadiusColumns.CheckedItems[i]).Key;
        }
        _ZoneHandler.ZoneBoundsColumnKeys = cols;
      }

      // Bounds are always read from the grid, even in column mode. Time values stay in minutes
      // and data column values in the column's unit; distances are converted from the display
      // unit to kilometers.
      GeoLengthUnit displayUnits = GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits;
      // Distance bounds are stored in kilometers. Conversion is skipped when the display unit is
      // already kilometers.
      GeoLengthUnit inputUnits = GeoLengthUnit.Kilometer;
      double[] bounds = new double[fpSpread1_Sheet1.RowCount];

      for (int i = 0; i < bounds.Length; i++)
      {
        double val = 0;
        // If the text cannot be parsed, val is left at 0, so an unparsable cell becomes a bound of
        // 0.
        Double.TryParse(fpSpread1_Sheet1.Cells[i, 1].Text, out val);
        if (_ZoneHandler.CreateTimeZones || _ZoneHandler.DataColumnName != null || displayUnits == inputUnits)
        {
          bounds[i] = val;
        }
        else
        {
          bounds[i] = ApiTools.ConvertDistanceUnits(val, displayUnits, inputUnits);
        }
      }

      _ZoneHandler.Bounds = bounds;

      // The slider is limited to 0..10 by its designer settings.
      _ZoneHandler.SmoothingFactor = sliderControl2.Value;

      #endregion
    }

    /// <summary>
    /// handles the event, when a button is clicked within the color combination control
    /// </summary>
    /// <param name="sender">sender of the event</param>
    /// <param name="e">arguments of the event</param>
    private void handle_cbColorCombinations_SelectionChangeCommitted(object sender, EventArgs e)
    {
      setSelectedColorCombinationToGrid();
    }

    /// <summary>
    /// handles the event, when the selected brushes were reverted within the colorCombinationControl
    /// </summary>
    /// <param name="sender">sender of the event</param>
    /// <param name="e">arguments of the event</param>
    private void handle_cbColorCombinations_SelectedColorsReverted(object sender, EventArgs e)
    {
      setSelectedColorCombinationToGrid();
    }

    /// <summary>
    /// handles the event, when the transparency was changed
    /// </summary>
    /// <param name="sender">sender of the event</param>
    /// <param name="e">arguments of the event</param>
    private void handle_cbColorCombinations_TransparencyChanged(object sender, EventArgs e)
    {
      setSelectedColorCombinationToGrid();
    }

    /// <summary>
    /// takes the selected colors of the color combination control and sets then
    /// to the grid
    /// </summary>
    private void setSelectedColorCombinationToGrid()
    {
      // Relies on the brush array having at least RowCount entries, which the DisplayColorCount
      // set when the grid is rebuilt provides.
      RgBrush[] brushes = this.cbColorCombinations.GetSelectedBrushes();

      for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
      {
        fpSpread1_Sheet1.Cells[i, 0].Value = brushes[i];
      }

      fpSpread1.Refresh();
    }

    /// <summary>
    /// Handles the SelectedIndexChanged event of the cbZoneValues control.
    /// Changes the unit string in label4
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void cbZoneValues_SelectedIndexChanged(object sender, EventArgs e)
    {
      // The default time and distance sources cap the step at 10000. A data column has no cap, and
      // its label uses the column name as the unit.
      if (_ZoneHandler.CreateTimeZones && cbZoneValues.SelectedIndex == 0)
      {
        // Time zones of default column selected
        label4.Text = GuiManager.StringTable.Get("ZonesSizesInUnit", GuiTools.GetLongMinutesUnitString());
        numericUpDown1.Maximum = 10000;
      }
      else if (!_ZoneHandler.CreateTimeZones && cbZoneValues.SelectedIndex == 0)
      {
        // Distance zones of default column selected
        label4.Text = GuiManager.StringTable.Get("ZonesSizesInUnit", GuiTools.GetLongDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits));
        numericUpDown1.Maximum = 10000;
      }
      else
      {
        // User defined column selected
        label4.Text = GuiManager.StringTable.Get("ZonesSizesInUnit", cbZoneValues.Text);
        numericUpDown1.Maximum = decimal.MaxValue;
      }
    }

    private void cbSizeMode_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Any index other than 0 is column mode; the designer defines only two items.
      pnlSizeByColumnValue.Visible = cbSizeMode.SelectedIndex != 0;
    }

    /// <summary>
    /// ItemCheck fires before the check state changes, so CheckedItems.Count still holds the old
    /// value and is adjusted by one. Example: 2 checked, and checking a third gives 3.
    /// </summary>
    private void clbRadiusColumns_ItemCheck(object sender, ItemCheckEventArgs e)
    {
      if (e.NewValue == CheckState.Checked)
      {
        this.colorCombinationColumns.SetDisplayColorCount(clbRadiusColumns.CheckedItems.Count + 1);
      }
      else
      {
        this.colorCombinationColumns.SetDisplayColorCount(clbRadiusColumns.CheckedItems.Count - 1);
      }
    }

    /// <summary>
    /// Removing and reinserting loses the check state, so it is captured first and restored at the
    /// new index. The checked set stays the same; only the order changes, and that order becomes
    /// the order of ZoneBoundsColumnKeys.
    /// </summary>
    private void btnUp_Click(object sender, EventArgs e)
    {
      int idx = clbRadiusColumns.SelectedIndex;
      if (idx > 0)
      {
        clbRadiusColumns.BeginUpdate();
        Column col = (Column)clbRadiusColumns.SelectedItem;
        bool isChecked = clbRadiusColumns.GetItemChecked(idx);
        clbRadiusColumns.Items.Remove(col);
        clbRadiusColumns.Items.Insert(idx - 1, col);
        clbRadiusColumns.SetItemChecked(idx - 1, isChecked);
        clbRadiusColumns.SelectedIndex = idx - 1;
        clbRadiusColumns.EndUpdate();
      }
    }

    /// <summary>
    /// The guard excludes "nothing selected" (-1) and the last item, which cannot move further
    /// down.
    /// </summary>
    private void btnDown_Click(object sender, EventArgs e)
    {
      int idx = clbRadiusColumns.SelectedIndex;
      if (idx >= 0 && idx < clbRadiusColumns.Items.Count - 1)
      {
        clbRadiusColumns.BeginUpdate();
        Column col = (Column)clbRadiusColumns.SelectedItem;
        bool isChecked = clbRadiusColumns.GetItemChecked(idx);
        clbRadiusColumns.Items.Remove(col);
        clbRadiusColumns.Items.Insert(idx + 1, col);
        clbRadiusColumns.SetItemChecked(idx + 1, isChecked);
        clbRadiusColumns.SelectedIndex = idx + 1;
        clbRadiusColumns.EndUpdate();
      }
    }

    #region Component Designer generated code

    /// <summary>
    /// Creates and lays out the controls. The step title, description and grid headers set here are
    /// replaced by InitStrings in the constructor. Column 0 is locked so only the click handler
    /// changes brushes. The zone step defaults to 10 with a maximum of 10000, and the smoothing
    /// slider has 11 ticks from 0 to 10.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZonesNumberAndSizes));
      FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
      this.label16 = new System.Windows.Forms.Label();
      this.label15 = new System.Windows.Forms.Label();
      this.comboBox4 = new System.Windows.Forms.ComboBox();
      this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
      this.sliderControl2 = new SymeLor.GeoMarketing.RegioControls.SliderControl();
      this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
      this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
      this.comboBox2 = new System.Windows.Forms.ComboBox();
      this.label3 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.checkBox1 = new System.Windows.Forms.CheckBox();
      this.label2 = new System.Windows.Forms.Label();
      this.label11 = new System.Windows.Forms.Label();
      this.label12 = new System.Windows.Forms.Label();
      this.cbZoneValues = new System.Windows.Forms.ComboBox();
      this.lbZoneValues = new System.Windows.Forms.Label();
      this.cbColorCombinations = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
      this.cbSizeMode = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.pnlSizeByColumnValue = new System.Windows.Forms.Panel();
      this.colorCombinationColumns = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
      this.btnDown = new System.Windows.Forms.Button();
      this.btnUp = new System.Windows.Forms.Button();
      this.clbRadiusColumns = new System.Windows.Forms.CheckedListBox();
      this.label5 = new System.Windows.Forms.Label();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
      this.pnlSizeByColumnValue.SuspendLayout();
      this.SuspendLayout();
      // 
      // Description
      // 
      resources.ApplyResources(this.Description, "Description");
      // 
      // label16
      // 
      resources.ApplyResources(this.label16, "label16");
      this.label16.Name = "label16";
      // 
      // label15
      // 
      resources.ApplyResources(this.label15, "label15");
      this.label15.Name = "label15";
      // 
      // comboBox4
      // 
      this.comboBox4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBox4.FormattingEnabled = true;
      this.comboBox4.Items.AddRange(new object[] {
            resources.GetString("comboBox4.Items"),
            resources.GetString("comboBox4.Items1"),
            resources.GetString("comboBox4.Items2")});
      resources.ApplyResources(this.comboBox4, "comboBox4");
      this.comboBox4.Name = "comboBox4";
      // 
      // numericUpDown1
      // 
      resources.ApplyResources(this.numericUpDown1, "numericUpDown1");
      this.numericUpDown1.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
      this.numericUpDown1.Name = "numericUpDown1";
      this.numericUpDown1.Value = new decimal(new int[] { 10, 0, 0, 0 });
      // 
      // sliderControl2
      // 
      this.sliderControl2.BackColor = System.Drawing.Color.White;
      this.sliderControl2.Border3DSide = System.Windows.Forms.Border3DSide.All;
      this.sliderControl2.Border3DStyle = System.Windows.Forms.Border3DStyle.Flat;
      resources.ApplyResources(this.sliderControl2, "sliderControl2");
      this.sliderControl2.Maximum = 10;
      this.sliderControl2.Minimum = 0;
      this.sliderControl2.Name = "sliderControl2";
      this.sliderControl2.ShowToolTips = false;
      this.sliderControl2.TickCount = 11;
      this.sliderControl2.ToolTipSuffix = "";
      this.sliderControl2.Value = 0;
      // 
      // fpSpread1
      // 
      this.fpSpread1.About = "2.0.7.0";
      resources.ApplyResources(this.fpSpread1, "fpSpread1");
      this.fpSpread1.AutoClipboard = false;
      this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Always;
      this.fpSpread1.EditModeReplace = true;
      this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
      this.fpSpread1.Name = "fpSpread1";
      this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Always;
      this.fpSpread1.SelectionBlockOptions = FarPoint.Win.Spread.SelectionBlockOptions.Cells;
      this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] { this.fpSpread1_Sheet1 });
      tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
      tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
      this.fpSpread1.TextTipAppearance = tipAppearance1;
      this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Floating;
      this.fpSpread1.CellClick += new FarPoint.Win.Spread.CellClickEventHandler(this.fpSpread1_CellClick);
      // 
      // fpSpread1_Sheet1
      // 
      this.fpSpread1_Sheet1.Reset();
      this.fpSpread1_Sheet1.SheetName = "Sheet1";
      this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
      this.fpSpread1_Sheet1.ColumnCount = 2;
      this.fpSpread1_Sheet1.RowCount = 0;
      this.fpSpread1_Sheet1.RowHeader.ColumnCount = 0;
      this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = "Füllung";
      this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = "Wert";
      this.fpSpread1_Sheet1.Columns.Get(0).Label = "Füllung";
      this.fpSpread1_Sheet1.Columns.Get(0).Locked = true;
      this.fpSpread1_Sheet1.Columns.Get(0).Resizable = false;
      this.fpSpread1_Sheet1.Columns.Get(0).Width = 53F;
      this.fpSpread1_Sheet1.Columns.Get(1).Label = "Wert";
      this.fpSpread1_Sheet1.Columns.Get(1).Locked = false;
      this.fpSpread1_Sheet1.Columns.Get(1).Width = 93F;
      this.fpSpread1_Sheet1.SelectionPolicy = FarPoint.Win.Spread.Model.SelectionPolicy.MultiRange;
      this.fpSpread1_Sheet1.CellChanged += new FarPoint.Win.Spread.SheetViewEventHandler(this.fpSpread1_Sheet1_CellChanged);
      this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
      // 
      // comboBox2
      // 
      this.comboBox2.FormattingEnabled = true;
      this.comboBox2.Items.AddRange(new object[] {
            resources.GetString("comboBox2.Items"),
            resources.GetString("comboBox2.Items1"),
            resources.GetString("comboBox2.Items2"),
            resources.GetString("comboBox2.Items3"),
            resources.GetString("comboBox2.Items4"),
            resources.GetString("comboBox2.Items5"),
            resources.GetString("comboBox2.Items6"),
            resources.GetString("comboBox2.Items7"),
            resources.GetString("comboBox2.Items8"),
            resources.GetString("comboBox2.Items9")});
      resources.ApplyResources(this.comboBox2, "comboBox2");
      this.comboBox2.Name = "comboBox2";
      this.comboBox2.SelectedIndexChanged += new System.EventHandler(this.comboBox2_SelectedIndexChanged);
      this.comboBox2.Leave += new System.EventHandler(this.comboBox2_Leave);
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // label4
      // 
      resources.ApplyResources(this.label4, "label4");
      this.label4.Name = "label4";
      // 
      // checkBox1
      // 
      resources.ApplyResources(this.checkBox1, "checkBox1");
      this.checkBox1.Name = "checkBox1";
      this.checkBox1.UseVisualStyleBackColor = true;
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // label11
      // 
      resources.ApplyResources(this.label11, "label11");
      this.label11.Name = "label11";
      // 
      // label12
      // 
      resources.ApplyResources(this.label12, "label12");
      this.label12.Name = "label12";
      // 
      // cbZoneValues
      // 
      this.cbZoneValues.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbZoneValues.FormattingEnabled = true;
      this.cbZoneValues.Items.AddRange(new object[] {
            resources.GetString("cbZoneValues.Items"),
            resources.GetString("cbZoneValues.Items1"),
            resources.GetString("cbZoneValues.Items2")});
      resources.ApplyResources(this.cbZoneValues, "cbZoneValues");
      this.cbZoneValues.Name = "cbZoneValues";
      this.cbZoneValues.SelectedIndexChanged += new System.EventHandler(this.cbZoneValues_SelectedIndexChanged);
      // 
      // lbZoneValues
      // 
      resources.ApplyResources(this.lbZoneValues, "lbZoneValues");
      this.lbZoneValues.Name = "lbZoneValues";
      // 
      // cbColorCombinations
      // 
      this.cbColorCombinations.AddToPaletteEntryAvailable = true;
      this.cbColorCombinations.DisplayColorCount = 0;
      this.cbColorCombinations.DisplayMode = SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox.ListMode.All;
      this.cbColorCombinations.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
      this.cbColorCombinations.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbColorCombinations.FormattingEnabled = true;
      resources.ApplyResources(this.cbColorCombinations, "cbColorCombinations");
      this.cbColorCombinations.Name = "cbColorCombinations";
      this.cbColorCombinations.SelectedItem = null;
      this.cbColorCombinations.SelectedObject = null;
      // 
      // cbSizeMode
      // 
      this.cbSizeMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbSizeMode.FormattingEnabled = true;
      this.cbSizeMode.Items.AddRange(new object[] {
            resources.GetString("cbSizeMode.Items"),
            resources.GetString("cbSizeMode.Items1")});
      resources.ApplyResources(this.cbSizeMode, "cbSizeMode");
      this.cbSizeMode.Name = "cbSizeMode";
      this.cbSizeMode.SelectedIndexChanged += new System.EventHandler(this.cbSizeMode_SelectedIndexChanged);
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // pnlSizeByColumnValue
      // 
      this.pnlSizeByColumnValue.Controls.Add(this.colorCombinationColumns);
      this.pnlSizeByColumnValue.Controls.Add(this.btnDown);
      this.pnlSizeByColumnValue.Controls.Add(this.btnUp);
      this.pnlSizeByColumnValue.Controls.Add(this.clbRadiusColumns);
      this.pnlSizeByColumnValue.Controls.Add(this.label5);
      resources.ApplyResources(this.pnlSizeByColumnValue, "pnlSizeByColumnValue");
      this.pnlSizeByColumnValue.Name = "pnlSizeByColumnValue";
      // 
      // colorCombinationColumns
      // 
      this.colorCombinationColumns.AddToPaletteEntryAvailable = true;
      this.colorCombinationColumns.DisplayColorCount = 0;
      this.colorCombinationColumns.DisplayMode = SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox.ListMode.All;
      this.colorCombinationColumns.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
      this.colorCombinationColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.colorCombinationColumns.FormattingEnabled = true;
      resources.ApplyResources(this.colorCombinationColumns, "colorCombinationColumns");
      this.colorCombinationColumns.Name = "colorCombinationColumns";
      this.colorCombinationColumns.SelectedItem = null;
      this.colorCombinationColumns.SelectedObject = null;
      // 
      // btnDown
      // 
      this.btnDown.Cursor = System.Windows.Forms.Cursors.Hand;
      resources.ApplyResources(this.btnDown, "btnDown");
      this.btnDown.ForeColor = System.Drawing.SystemColors.Control;
      this.btnDown.Image = IconResources.arrow_down_16;
      this.btnDown.Name = "btnDown";
      this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
      // 
      // btnUp
      // 
      this.btnUp.Cursor = System.Windows.Forms.Cursors.Hand;
      resources.ApplyResources(this.btnUp, "btnUp");
      this.btnUp.ForeColor = System.Drawing.SystemColors.Control;
      this.btnUp.Image = IconResources.arrow_up_16;
      this.btnUp.Name = "btnUp";
      this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
      // 
      // clbRadiusColumns
      // 
      this.clbRadiusColumns.FormattingEnabled = true;
      resources.ApplyResources(this.clbRadiusColumns, "clbRadiusColumns");
      this.clbRadiusColumns.Name = "clbRadiusColumns";
      this.clbRadiusColumns.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.clbRadiusColumns_ItemCheck);
      // 
      // label5
      // 
      resources.ApplyResources(this.label5, "label5");
      this.label5.Name = "label5";
      // 
      // ZonesNumberAndSizes
      // 
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.pnlSizeByColumnValue);
      this.Controls.Add(this.cbSizeMode);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.cbColorCombinations);
      this.Controls.Add(this.cbZoneValues);
      this.Controls.Add(this.lbZoneValues);
      this.Controls.Add(this.label16);
      this.Controls.Add(this.label15);
      this.Controls.Add(this.comboBox4);
      this.Controls.Add(this.numericUpDown1);
      this.Controls.Add(this.sliderControl2);
      this.Controls.Add(this.fpSpread1);
      this.Controls.Add(this.comboBox2);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.checkBox1);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label11);
      this.Controls.Add(this.label12);
      this.Name = "ZonesNumberAndSizes";
      this.NextStep = "ZonesClipping";
      this.PreviousStep = "ZonesRoutingParameters";
      this.StepDescription = "Wählen Sie Anzahl, Größe und Typ der Zonen. Vergeben Sie Standardfarben und Glättungseigentschaften.";
      this.StepTitle = "Wie viele Zonen sollen erstellt werden?";
      this.ShowStep += new ShowStepEventHandler(this.ZonesNumberAndSizes_ShowStep);
      this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ZonesNumberAndSizes_ValidateStep);
      this.Controls.SetChildIndex(this.Description, 0);
      this.Controls.SetChildIndex(this.label12, 0);
      this.Controls.SetChildIndex(this.label11, 0);
      this.Controls.SetChildIndex(this.label2, 0);
      this.Controls.SetChildIndex(this.checkBox1, 0);
      this.Controls.SetChildIndex(this.label4, 0);
      this.Controls.SetChildIndex(this.label3, 0);
      this.Controls.SetChildIndex(this.comboBox2, 0);
      this.Controls.SetChildIndex(this.fpSpread1, 0);
      this.Controls.SetChildIndex(this.sliderControl2, 0);
      this.Controls.SetChildIndex(this.numericUpDown1, 0);
      this.Controls.SetChildIndex(this.comboBox4, 0);
      this.Controls.SetChildIndex(this.label15, 0);
      this.Controls.SetChildIndex(this.label16, 0);
      this.Controls.SetChildIndex(this.lbZoneValues, 0);
      this.Controls.SetChildIndex(this.cbZoneValues, 0);
      this.Controls.SetChildIndex(this.cbColorCombinations, 0);
      this.Controls.SetChildIndex(this.label1, 0);
      this.Controls.SetChildIndex(this.cbSizeMode, 0);
      this.Controls.SetChildIndex(this.pnlSizeByColumnValue, 0);
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
      this.pnlSizeByColumnValue.ResumeLayout(false);
      this.pnlSizeByColumnValue.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
