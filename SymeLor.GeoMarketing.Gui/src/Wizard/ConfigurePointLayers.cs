/*
 * A wizard step that lets the user pick, for each point layer in the generator's source map, a
 * string column to filter by or the geo-position default, plus one string column of the cut layer.
 * ShowStep skips the step when the cut layer is itself a point layer, and otherwise rebuilds the
 * grid and combobox only when the cut layer changed. CellChanged enables the cut-column choice
 * once any row picks a column, and ValidateStep writes the choices to CustomerColumns and
 * CutColumn, or nulls both.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
  internal partial class ConfigurePointLayers : BaseInteriorStep
  {
    #region Props
    #region Generator
    private Generator _Generator;
    /// <summary>
    /// Must be assigned before the step is shown; the handlers use it without a null check.
    /// </summary>
    public Generator Generator
    {
      get
      {
        return this._Generator;
      }
      set
      {
        this._Generator = value;
      }
    }
    #endregion
    #endregion



    #region Privates
    /// <summary>
    /// Cut layer the grid and combobox were last built for; ShowStep compares against it to decide
    /// whether to rebuild.
    /// </summary>
    private Layer _CutLayer;
    #endregion


    #region Init
    #region Constructor
    public ConfigurePointLayers()
    {
      //
      // Required for Windows Form Designer support
      //
      this.InitializeComponent();
      this.InitStrings();
    }
    #endregion

    #region InitStrings
    private void InitStrings()
    {
      this.StepTitle = GuiManager.StringTable.Get("ConfigurePointLayersStepTitle");
      this.StepDescription = GuiManager.StringTable.Get("ConfigurePointLayersStepDescription");
      this.fpSpread1_Sheet1.ColumnHeader.Cells[0, 0].Text = GuiManager.StringTable.Get("LayoutGeneratorPointLayers");
      this.fpSpread1_Sheet1.ColumnHeader.Cells[0, 1].Text = GuiManager.StringTable.Get("LayoutGeneratorPointLayersOnOffUsing");
    }
    #endregion
    #endregion

    #region Eventhandlers
    private void ConfigurePointLayers_ShowStep(object sender, ShowStepEventArgs e)
    {
      // A point cut layer allows no filter, so the step passes itself on in the direction of
      // travel.
      if (this._Generator.CutLayer.Type == LayerType.Point)
      {
        //No Filter possible!
        //Automatically switch to next step
        if (e.Direction == BaseWizard.StepDirection.NextStep)
        {
          this.Wizard.MoveNext();
        }
        else
        {
          this.Wizard.MoveBack();
        }

        // Cleared so choices from an earlier visit don't reach the generator.
        this._Generator.CustomerColumns = null;
        this._Generator.CutColumn = null;

        return;
      }


      // Rebuilding only on first show or a changed cut layer keeps the user's choices when moving
      // back and forth.
      if ((this._CutLayer == null) || (this._Generator.CutLayer != this._CutLayer))
      {
        this._CutLayer = this._Generator.CutLayer;
        this.lbMatchColumns.Text = GuiManager.StringTable.Get("LayoutGeneratorSelectCutLayerColumns", this._CutLayer.Name);

        //Init Cut-Column-Combobox
        this.cbObjectNames.Items.Clear();
        foreach (Column c in this._CutLayer.Columns)
        {
          if (c.Type == LayerColumnType.String)
          {
            //Only text-fields are supported by cutlayer.
            this.cbObjectNames.Items.Add(c);
          }
        }
        if (this.cbObjectNames.Items.Count > 0)
        {
          this.cbObjectNames.SelectedIndex = 0;
        }

        //Init fpSpread
        this.fpSpread1_Sheet1.RowCount = 0;
        // Only point layers among the root's child map layers get a row.
        foreach (MapLayer ml in this._Generator.SouceMap.ElementRoot.GetChildMapLayers())
        {
          if (ml.Layer.Type == LayerType.Point)
          {
            this.fpSpread1_Sheet1.RowCount++;
            // Stores the Layer object itself; ValidateStep casts it back to look up columns.
            this.fpSpread1_Sheet1.Cells[this.fpSpread1_Sheet1.RowCount - 1, 0].Value = ml.Layer;

            // Parallel lists: entry i of the keys belongs to entry i of the display names.
            List<string> columnKeys = new List<string>();
            List<string> columnNames = new List<string>();

            // Sentinel key paired with the geo-position option; every row starts on it.
            columnKeys.Add("-2147483648");
            columnNames.Add(GuiManager.StringTable.Get("LayoutGeneratorPointUseGeoPosition"));

            foreach (Column c in ml.Layer.Columns)
            {
              if (c.Type == LayerColumnType.String)
              {
                columnKeys.Add(c.Key);
                columnNames.Add(GuiManager.StringTable.Get("LayoutGeneratorPointUseColumn", c.Name));
              }
            }

            FarPoint.Win.Spread.CellType.ComboBoxCellType ct = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
            ct.Editable = false;
            ct.ItemData = columnKeys.ToArray();
            ct.Items = columnNames.ToArray();
            // Makes the cell Value the key string rather than the shown text, which both other
            // handlers compare against the sentinel.
            ct.EditorValue = FarPoint.Win.Spread.CellType.EditorValue.ItemData;
            this.fpSpread1_Sheet1.Cells[this.fpSpread1_Sheet1.RowCount - 1, 1].CellType = ct;
            this.fpSpread1_Sheet1.Cells[this.fpSpread1_Sheet1.RowCount - 1, 1].Value = "-2147483648";
          }
        }
      }
    }


    private void ConfigurePointLayers_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
    {
      List<Api.Column> ccs = new List<Api.Column>();
      for (int i = 0; i < this.fpSpread1_Sheet1.RowCount; i++)
      {
        if ((string)this.fpSpread1_Sheet1.Cells[i, 1].Value != "-2147483648")
        {
          // Looks the key up in that row's own layer; for example rows A on the sentinel and B on
          // key "k" yield only B.Columns["k"].
          ccs.Add(((Api.Layer)this.fpSpread1_Sheet1.Cells[i, 0].Value).Columns[(string)this.fpSpread1_Sheet1.Cells[i, 1].Value]);
        }
      }
      // The cut column is set only together with at least one customer column; otherwise both are
      // null.
      if (ccs.Count > 0)
      {
        this._Generator.CustomerColumns = ccs.ToArray();
        this._Generator.CutColumn = (Api.Column)this.cbObjectNames.SelectedItem;
      }
      else
      {
        this._Generator.CustomerColumns = null;
        this._Generator.CutColumn = null;
      }
    }

    /// <summary>
    /// Scans every row whatever cell changed: the combobox is enabled at the first non-sentinel
    /// value and disabled if there is none.
    /// </summary>
    private void fpSpread1_Sheet1_CellChanged(object sender, FarPoint.Win.Spread.SheetViewEventArgs e)
    {
      for (int i = 0; i < this.fpSpread1_Sheet1.RowCount; i++)
      {
        if ((string)this.fpSpread1_Sheet1.Cells[i, 1].Value != "-2147483648")
        {
          this.cbObjectNames.Enabled = true;
          return;
        }
      }

      this.cbObjectNames.Enabled = false;
    }
    #endregion
  }
}
