/*
 * Shows a modal dialog where the user chooses how a member layer is to be optimized, then exposes
 * those choices through read-only properties. The constructor stores the layer and map, localizes
 * the texts, and fills the weight, border and disruption combo boxes and the grid from the layers'
 * non-string columns. Grid rows, disruption combo entries and _NumericColumns share one index
 * order, and ColumnKeys, ColumnWeights and DisruptionColumnKey depend on it. Checkbox handlers
 * enable or resize the dependent parts, and a slider edited in the grid gets a tooltip for its
 * weight. Closing with OK and no checked column asks for confirmation first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using FarPoint.Win;
using FarPoint.Win.Spread.CellType;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;
using Microsoft.Win32;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.DistrictApi
{
  internal partial class frmOptimize : DefaultModalFormBase
  {
    #region Members
    /// <summary>
    /// A list of the current numeric columns.
    /// </summary>
    private List<Column> _NumericColumns = new List<Column>();

    /// <summary>
    /// The currently selected layer.
    /// </summary>
    private Layer _MemberLayer;

    /// <summary>
    /// The map.
    /// </summary>
    private Map _Map;

    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// The default width of the table.
    /// </summary>
    private int _TableWidth;

    /// <summary>
    /// The slider currently being edited.
    /// </summary>
    private FpSlider _CurrentSlider;
    #endregion

    #region Constructor & Destructor
    /// <summary>
    /// Create an instance of the frmOptimize class.
    /// </summary>
    public frmOptimize(Layer memberLayer, Map map, bool hasGraph)
    {
      // Initialisierung
      InitializeComponent();
      // The infrastructure option starts checked whenever a graph exists, but the user can change
      // it only when the member layer is not itself an infrastructure layer.
      ckbUseInfrastructure.Checked = hasGraph;
      ckbUseInfrastructure.Enabled = hasGraph && memberLayer.Type != LayerType.Infrastructure;
      _Map = map;
      // _MemberLayer must be assigned before InitStrings, which reads its Name for the title, and
      // before InitializeControls, which fills the controls from it and from _Map.
      _MemberLayer = memberLayer;
      HelpTopic = "OptimizeDialog.htm";

      // Initialisierung
      InitStrings();
      // The grid width is read right after this, so _TableWidth holds the designer width that
      // frmOptimize_Load later uses as the reference for DPI scaling.
      InitializeControls();

      // Get the default width
      _TableWidth = fpSpread1.Width;

      // Check the keep next level information
      if (memberLayer.OwnerLayer != null && memberLayer.OwnerLayer.OwnerLayer != null)
      {
        // Keeping the next level is offered only when the member layer has an owner layer that
        // itself has an owner, so there are at least two levels above it.
        ckbKeepNextLevel.Enabled = true;
      }
      else
      {
        ckbKeepNextLevel.Enabled = false;
      }
    }
    #endregion

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if (components != null) 
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Initialisierung
    /// <summary>
    /// Initialisiert die verwendeten Texte.
    /// </summary>
    private void InitStrings()
    {
      btnOk.Text = DistrictManager.StringTable.Get("ButtonText_OK");
      btnCancel.Text = DistrictManager.StringTable.Get("ButtonText_Cancel");
      // The window title is formatted with the member layer's name.
      this.Text = DistrictManager.StringTable.Get("Optimize_Title", _MemberLayer.Name);
      fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = DistrictManager.StringTable.Get("frmUse");
      fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = DistrictManager.StringTable.Get("frmColumn");
      fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = DistrictManager.StringTable.Get("frmWeight");
      fpSpread1_Sheet1.Columns.Get(0).Label = DistrictManager.StringTable.Get("frmUse");
      fpSpread1_Sheet1.Columns.Get(1).Label = DistrictManager.StringTable.Get("frmColumn");
      fpSpread1_Sheet1.Columns.Get(2).Label = DistrictManager.StringTable.Get("frmWeight");
    }

    /// <summary>
    /// Initialisiert die Controls im Dialog.
    /// </summary>
    private void InitializeControls()
    {
      numericUpDown1.Minimum = new Decimal(0);
      // Replaces the designer maximum of 100000000. With all three 32-bit integer parts set and a
      // zero flag word, this is the largest positive decimal, so the limit is unbounded in
      // practice; the minimum of 0 keeps it non-negative.
      numericUpDown1.Maximum = new Decimal(new int[] {-1,-1,-1,0});
      // Calling the handlers directly with null arguments brings the enabled state of the
      // dependent controls in line with the current checkbox values.
      ckbDisruption_CheckedChanged(this, null);

      ckbUseBorders_CheckedChanged(this, null);
      // Unchecking and then calling the handler explicitly shrinks the dialog to its basic height,
      // even when Checked was already false and no CheckedChanged event fires.
      ckbAdvanced.Checked = false;
      ckbAdvanced_CheckedChanged(this, null);

      // Check the member layer
      if (_MemberLayer != null)
      {
        // Create the slider cell type
        SliderCellType cellType = new SliderCellType();
        // One shared cell type gives every weight slider the range 1 to 5 with one tick per step,
        // matching the five tooltip texts set during editing.
        cellType.Minimum = 1;
        cellType.Maximum = 5;
        cellType.TickSpacing = 1;
        cellType.ChangeOnFocus = true;

        // Fill the weight combobox
        Layer layer = _MemberLayer.OwnerLayer;
        // The choices come from the owner layer's non-string columns, not the member layer's.
        // Index 0 is a placeholder text rather than a Column, and WeightColumnKey relies on this
        // to tell "no weight column" from a real one.
        cbWeight.Items.Clear();
        cbWeight.Items.Add( DistrictManager.StringTable.Get("NoOptimizeWeightColumn"));
        for (int i = 0; i < layer.Columns.Count; i++ )
        {
          if (layer.Columns[i].Type != LayerColumnType.String)
          {
            cbWeight.Items.Add(layer.Columns[i]);
          }
        }
        cbWeight.SelectedIndex = 0;

        // Fill the borders combobox
        if (_Map != null)
        {
          ckbUseBorders.Enabled = true;
          // Map layers are visited from last to first, so they appear in reverse order. The loop
          // skips the member layer, its owner layer, non-polygon layers and any entry already
          // listed.
          for (int i = _Map.MapLayers.Count - 1; i >= 0; i-- )
          {
            if (_Map.MapLayers[i].Layer.Key != _MemberLayer.Key &&
              _Map.MapLayers[i].Layer.Key != _MemberLayer.OwnerLayer.Key &&
              _Map.MapLayers[i].Layer.Type == LayerType.Polygon &&
              !cbBorderLayer.Items.Contains(_Map.MapLayers[i]))
            {
              cbBorderLayer.Items.Add(_Map.MapLayers[i]);
            }
          }
        }
        else
        {
          ckbUseBorders.Enabled = false;
        }
        // With no candidate polygon layer the selection stays empty, and BorderLayer then returns
        // null.
        if (cbBorderLayer.Items.Count > 0)
        {
          cbBorderLayer.SelectedIndex = 0;
        }

        // Fill table
        fpSpread1_Sheet1.RowCount = 0;
        // Each non-string member column adds one grid row and one disruption entry in the same
        // loop, so row i, disruption index i and _NumericColumns[i] all describe the same column.
        _NumericColumns.Clear();
        cbDisruptionColumns.Items.Clear();
        for (int i = 0; i < _MemberLayer.Columns.Count; i++)
        {
          if (_MemberLayer.Columns[i].Type != LayerColumnType.String)
          {
            // Save column information
            _NumericColumns.Add(_MemberLayer.Columns[i]);

            // Create row
            fpSpread1_Sheet1.RowCount++;
            int rowIndex = fpSpread1_Sheet1.RowCount - 1;
            fpSpread1_Sheet1.Cells[rowIndex, 0].Value = false;
            fpSpread1_Sheet1.Cells[rowIndex, 1].Value = _MemberLayer.Columns[i].Name;
            fpSpread1_Sheet1.Cells[rowIndex, 2].CellType = cellType;
            // New rows start unchecked with the middle weight 3.
            fpSpread1_Sheet1.Cells[rowIndex, 2].Value = 3;

            // Save column
            cbDisruptionColumns.Items.Add(_MemberLayer.Columns[i].Name);
          }
        }
        
        // Select the first one
        if (cbDisruptionColumns.Items.Count > 0)
        {
          // Changing the index from the cleared state raises
          // cbDisruptionColumns_SelectedIndexChanged, which fills in the suggested maximum and the
          // sum label.
          cbDisruptionColumns.SelectedIndex = 0;
        }
      }
    }
    #endregion

    #region Properties
    /// <summary>
    /// Get if the keep next borders should be generated.
    /// </summary>
    public bool KeepNextLayer
    {
      get
      {
        return ckbKeepNextLevel.Checked;
      }
    }
    /// <summary>
    /// Zugriff auf das gewählte Grenzgewicht.
    /// </summary>
    public double BorderWeight
    {
      get
      {
        // The trackbar runs from the TrackBar default minimum of 0 to the designer maximum of 100,
        // starting at 50.
        return tbrBorderWeight.Value;
      }
    }
    /// <summary>
    /// Zugriff auf die gewählte Border-Ebene.
    /// </summary>
    public Layer BorderLayer
    {
      get
      {
        // A border layer is returned only while the advanced section is shown, borders are enabled
        // and a layer is selected; otherwise the result is null.
        if (ckbAdvanced.Checked &&
          ckbUseBorders.Checked &&
          cbBorderLayer.SelectedItem != null)
        {
          return ((MapLayer)cbBorderLayer.SelectedItem).Layer;
        }
        else
        {
          return null;
        }
      }
    }

    /// <summary>
    /// Zugriff auf die in die Optimierung eingeflossenen Spalten.
    /// </summary>
    public string[] ColumnKeys
    {
      get
      {
        List<string> columnKeys = new List<string>();
        for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
        {
          // A checkbox cell's text is compared with "True", so only checked rows count, and the
          // row index maps directly into _NumericColumns.
          if (fpSpread1_Sheet1.Cells[i, 0].Text == "True")
          {
            columnKeys.Add(_NumericColumns[i].Key);
          }
        }

        return columnKeys.ToArray();
      }
    }
    /// <summary>
    /// Zugriff auf die Gewichtungen der einzelnen Spalten.
    /// </summary>
    public double[] ColumnWeights
    {
      get
      {
        List<double> weights = new List<double>();
        for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
        {
          if (fpSpread1_Sheet1.Cells[i, 0].Text == "True")
          {
            // Weights come from the same checked rows in the same order as ColumnKeys, so the two
            // arrays line up by position. For example, rows 0 and 2 checked with weights 3 and 5
            // give the keys of those two columns and the weights [3, 5].
            weights.Add((int) fpSpread1_Sheet1.Cells[i, 2].Value);
          }
        }

        return weights.ToArray();
      }
    }
    /// <summary>
    /// Zugriff auf die gewünschte Toleranz der Optimierung.
    /// </summary>
    public double Tolerance
    {
      get
      {
        // The trackbar range is 1 to 100, starting at 10 as set by the designer.
        return (double) trbTolerance.Value;
      }
    }

    /// <summary>
    /// Get the weight column.
    /// </summary>
    public string WeightColumnKey
    {
      get
      {
        // Index 0 is the placeholder entry, for which the fixed text "-2147483648" is returned
        // instead of a key. Any other selection is one of the Column objects added in
        // InitializeControls.
        if (cbWeight.SelectedIndex == 0)
        {
          return "-2147483648";
        }
        else
        {
          return ((Column) cbWeight.SelectedItem).Key;
        }
      }
    }

    /// <summary>
    /// Whether to use the infrastructure data, or just the assigned data.
    /// </summary>
    public bool UseInfrastructureData
    {
      get
      {
        return ckbUseInfrastructure.Checked;
      }
    }

    /// <summary>
    /// Get if the customer disruption should be calculated.
    /// </summary>
    public bool UseCustomerDisruption
    {
      get
      {
        return ckbDisruption.Checked;
      }
    }

    /// <summary>
    /// Get the disruption column key.
    /// </summary>
    public string DisruptionColumnKey
    {
      get
      {
        if (cbDisruptionColumns.SelectedIndex >= 0)
        {
          // The combobox index doubles as an index into _NumericColumns. With no selection, the
          // same fixed text as in WeightColumnKey is returned.
          return _NumericColumns[cbDisruptionColumns.SelectedIndex].Key;
        }
        else
        {
          return "-2147483648";
        }
      }
    }

    /// <summary>
    /// Get the max. disruption value.
    /// </summary>
    public double MaxDisruptionValue
    {
      get
      {
        return (double)numericUpDown1.Value;
      }
    }
    #endregion

    #region Events
    /// <summary>
    /// Editiermodus des Spread eingeschaltet.
    /// </summary>
    private void fpSpread1_EditModeOn(object sender, EventArgs e)
    {
      try
      {
        // Only slider editors are tracked; editing a checkbox cell leaves _CurrentSlider
        // unchanged.
        if (fpSpread1.EditingControl is FpSlider)
        {
          _CurrentSlider = (FpSlider) fpSpread1.EditingControl;
          _CurrentSlider.ValueChanged += new EventHandler(_CurrentSlider_ValueChanged);
          // The tooltip is set once for the slider's starting value when edit mode begins, and
          // _CurrentSlider_ValueChanged updates it as the slider moves. A value outside 1 to 5
          // leaves the tooltip unchanged.
          if (_CurrentSlider.Value == 1)
          {
            toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("OneTimeTheWeight"));
          }
          else if (_CurrentSlider.Value == 2)
          {
            toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("TwoTimesTheWeight"));
          }
          else if (_CurrentSlider.Value == 3)
          {
            toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("ThreeTimesTheWeight"));
          }
          else if (_CurrentSlider.Value == 4)
          {
            toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("FoutTimesTheWeight"));
          }
          else if (_CurrentSlider.Value == 5)
          {
            toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("FifeTimesTheWeight"));
          }
        }
      }
      catch (Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }
    /// <summary>
    /// A slider has changed.
    /// </summary>
    private void _CurrentSlider_ValueChanged(object sender, EventArgs e)
    {
      try
      {
        // Shows the same text as at the start of editing, chosen by the slider's new value 1 to 5.
        if (_CurrentSlider.Value == 1)
        {
          toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("OneTimeTheWeight"));
        }
        else if (_CurrentSlider.Value == 2)
        {
          toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("TwoTimesTheWeight"));
        }
        else if (_CurrentSlider.Value == 3)
        {
          toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("ThreeTimesTheWeight"));
        }
        else if (_CurrentSlider.Value == 4)
        {
          toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("FoutTimesTheWeight"));
        }
        else if (_CurrentSlider.Value == 5)
        {
          toolTip1.SetToolTip(_CurrentSlider, DistrictManager.StringTable.Get("FifeTimesTheWeight"));
        }
      }
      catch (Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }
    /// <summary>
    /// Editiermodus des Spread ausgeschaltet.
    /// </summary>
    private void fpSpread1_EditModeOff(object sender, EventArgs e)
    {
      try
      {
        if (_CurrentSlider == null)
        {
          return;
        }
        try
        {
          // Unsubscribing with a freshly created delegate removes the handler added in
          // fpSpread1_EditModeOn, because delegates compare by target and method.
          _CurrentSlider.ValueChanged -= new EventHandler(_CurrentSlider_ValueChanged);
        }
        catch
        { }
      }
      catch (Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// Show/Hide the advanced options.
    /// </summary>
    private void ckbAdvanced_CheckedChanged(object sender, EventArgs e)
    {
      try
      {
        Size size = this.ClientSize;
        if (ckbAdvanced.Checked)
        {
          // Expanded, the client area ends just below label6, plus the button panel's height and 2
          // pixels.
          this.ClientSize = new Size(size.Width, label6.Location.Y + label6.Height + panel1.Height + 2);
        }
        else
        {
          // Collapsed, the height is the advanced checkbox's top plus the panel height, minus the
          // OK button's top offset inside the panel and 1 pixel.
          this.ClientSize = new Size(size.Width, ckbAdvanced.Location.Y + panel1.Height - btnOk.Location.Y - 1);
        }
      }
      catch (Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// The form closes.
    /// </summary>
    private void frm_FormClosing(object sender, FormClosingEventArgs e)
    {
      try
      {
        // OK without a column asks here, where the OK button's DialogResult closes the form (Mono
        // closes it before the button's Click runs); No keeps the dialog open.
        if (DialogResult == DialogResult.OK && ColumnKeys.Length == 0)
          e.Cancel = MessageBox.Show(
            this,
            DistrictManager.StringTable.Get("GenerateWithoutColumn"),
            DistrictManager.StringTable.Get("GenerateWithoutColumnCaption"),
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question) == DialogResult.No;
      }
      catch (Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// The value of the tolerance trackbar changes.
    /// </summary>
    private void trbTolerance_ValueChanged(object sender, EventArgs e)
    {
      try
      {
        // Shows the tolerance as a percentage; for example, a value of 10 gives "10%".
        toolTip1.SetToolTip(trbTolerance, trbTolerance.Value + "%");
      }
      catch (Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }
    /// <summary>
    /// The weight column changed.
    /// </summary>
    private void cbWeight_SelectedIndexChanged(object sender, EventArgs e)
    {
      // The tooltip repeats the display text of the selected entry.
      toolTip1.SetToolTip(cbWeight, cbWeight.Text);
    }
    /// <summary>
    /// The border layer changed.
    /// </summary>
    private void cbBorderLayer_SelectedIndexChanged(object sender, EventArgs e)
    {
      toolTip1.SetToolTip(cbBorderLayer, cbBorderLayer.Text);
    }
    /// <summary>
    /// Use borders changed.
    /// </summary>
    private void ckbUseBorders_CheckedChanged(object sender, EventArgs e)
    {
      // label3 to label6, the border weight trackbar and the border layer combobox form the border
      // options and are enabled or disabled together.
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

    /// <summary>
    /// Resize the spread.
    /// </summary>
    private void frmOptimize_Load(object sender, EventArgs e)
    {
      Graphics g = this.CreateGraphics();
      // Scaling runs only above 96 DPI. The factor is the grid's current width divided by the
      // width captured in the constructor.
      if (g.DpiX > 96)
      {
        float factor = (float) fpSpread1.Width / (float) _TableWidth;
        float sum = 0;
        for (int i = 0; i < fpSpread1_Sheet1.ColumnCount - 1; i++)
        {
          fpSpread1_Sheet1.Columns[i].Width *= factor;
          sum += (int) fpSpread1_Sheet1.Columns[i].Width;
        }
        // Every column except the last is scaled, and its width is truncated to whole pixels when
        // summed. The last column gets the rest minus two 3D borders and a vertical scrollbar. For
        // example, 400 growing to 500 gives a factor of 1.25, so 68 and 192 become 85 and 240, and
        // the last column gets 500 − 325 − borders − scrollbar.
        fpSpread1_Sheet1.Columns[fpSpread1_Sheet1.ColumnCount - 1].Width = fpSpread1.Width - sum - 2 * SystemInformation.Border3DSize.Width - SystemInformation.VerticalScrollBarWidth;
      }
      g.Dispose();
    }
    /// <summary>
    /// Customer disruption setting changed
    /// </summary>
    private void ckbDisruption_CheckedChanged(object sender, EventArgs e)
    {
      // The column choice, maximum value and sum labels are usable only while disruption is
      // switched on.
      cbDisruptionColumns.Enabled = ckbDisruption.Checked;
      numericUpDown1.Enabled = ckbDisruption.Checked;
      label1.Enabled = ckbDisruption.Checked;
      label7.Enabled = ckbDisruption.Checked;
      lbDisruptionSum.Enabled = ckbDisruption.Checked;
    }
    /// <summary>
    /// Disruption columns changed.
    /// </summary>
    private void cbDisruptionColumns_SelectedIndexChanged(object sender, EventArgs e)
    {
      Column column = _NumericColumns[cbDisruptionColumns.SelectedIndex];
      if (_MemberLayer.OwnerLayer != null && _MemberLayer.OwnerLayer.ObjectCount > 0)
      {
        // The suggested maximum is the column sum divided by five times the owner layer's object
        // count, and the label shows the plain average using the column's decimal places. For
        // example, a sum of 10000 over 20 objects gives a maximum of 100 and an average of 500.
        // Math.Max raises a negative result to the minimum of 0.
        numericUpDown1.Value = Math.Max(numericUpDown1.Minimum, (decimal)(column.Sum / (_MemberLayer.OwnerLayer.ObjectCount * 5)));
        lbDisruptionSum.Text = DistrictManager.StringTable.Get("DisruptionSum", (column.Sum / _MemberLayer.OwnerLayer.ObjectCount).ToString("N" + column.DecimalPlaces));
      }
      else
      {
        // Without an owner layer, or when it has no objects, the suggestion is a tenth of the sum
        // (10000 gives 1000) and the label shows the sum itself.
        numericUpDown1.Value = Math.Max(numericUpDown1.Minimum, (decimal) (column.Sum / 10));
        lbDisruptionSum.Text = DistrictManager.StringTable.Get("DisruptionSumNoAvg", column.Sum.ToString("N" + column.DecimalPlaces));
      }
    }
    #endregion
  }
}
