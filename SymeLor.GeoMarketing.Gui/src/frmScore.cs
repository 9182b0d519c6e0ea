/*
 * Builds a weighted score column for a layer from a grid of its columns, each row with a check
 * box, a weight slider and a numeric weight. Initialize fills the layer list, and picking a layer
 * refills the grid and the target list. Execute chains helper formula columns per checked input
 * (squared deviation, z-value, shifted z-value, optionally inverted) around one shared count
 * column, then writes the weighted sum into the target column. With an active map it also splits
 * the score into eight coloured ranges on the map. The _Undo fields record what Execute changed,
 * so Undo can revert it when the layer changes, the score is re-run or the dialog is cancelled.
 */
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui.ColorCombinations;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Dialog that writes a weighted score formula into a layer column. It builds helper formula
	/// columns for standardisation, can preview the score on the active map, and undoes its own
	/// changes when cancelled or re-run.
	/// </summary>
	public class frmScore : DefaultModalFormBase
	{
		#region Properties 

		/// <summary>
		/// Set to true by Execute once the score columns exist, and checked before a re-run. Undo
		/// clears the two references below but leaves this flag as it is; Undo acts only on
		/// non-null references.
		/// </summary>
		private bool _Undo = false;
		/// <summary>
		/// Layer whose Undo reverts the score columns; null when there is nothing to revert on the
		/// layer side.
		/// </summary>
		private Layer _UndoLayer = null;
		/// <summary>
		/// Layout of the map that received the score presentation. It is set only after the
		/// presentation has been activated.
		/// </summary>
		private Layout _UndoLayout = null;

		#endregion

		#region GUI Control code
        /// <summary>
        /// Holds the tooltip component so Dispose can release it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cbLayers;
		/// <summary>
		/// Grid with four columns per row: 0 is the check box, 1 holds the Column object itself, 2
		/// is the weight slider and 3 the numeric weight.
		/// </summary>
		private FarPoint.Win.Spread.FpSpread fpSpread1;
		private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox cbRangeType;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox tbColName;
		private System.Windows.Forms.ComboBox cbTarget;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button btnPreview;
        private ColorCombinationComboBox colorCombinationComboBox1;
		private Panel panel2;
		private Label label2;
		private Panel panel3;
        private ToolTip toolTip1;
		#endregion


		/// <summary>
		/// InitializeComponent must run first because InitStrings fills the controls it creates.
		/// The constructor does not call Initialize, so the layer list stays empty until Initialize
		/// is called.
		/// </summary>
		public frmScore()
		{
			InitializeComponent();

			InitStrings();
			HelpTopic = "score_berechnen.htm";
		}

		#region Gui Initalization
        private void InitStrings()
        {
            cbRangeType.Items.Clear();
            cbRangeType.Items.Add(GuiManager.StringTable.Get("BtnEqual"));
            cbRangeType.Items.Add(GuiManager.StringTable.Get("BtnUniformly"));
            cbRangeType.Items.Add(GuiManager.StringTable.Get("BtnStatistical"));
            cbRangeType.Items.Add(GuiManager.StringTable.Get("BtnNatural"));
            cbRangeType.Items.Add(GuiManager.StringTable.Get("BtnLogarithmic"));
			// Index 1 is the second entry added above; GetRangeCalcMode maps it to equal-distance
			// ranges.
			cbRangeType.SelectedIndex = 1;

			// Replaces the designer's fixed header texts with strings from the string table.
			fpSpread1_Sheet1.ColumnHeader.Cells[0, 1].Text = GuiManager.StringTable.Get("str_Column");
			fpSpread1_Sheet1.ColumnHeader.Cells[0, 2].Text = GuiManager.StringTable.Get("str_Weight");
        }
        #endregion

        #region Events 
        /// <summary>
        /// Fills the layer list in one of two modes. With an active map, it offers the map's layers
        /// except cluster and undefined ones, and preselects the active work layer when it is
        /// listed. Without a map, it offers only the active layer table and disables the range,
        /// colour and preview controls, because no map exists to show the result. Setting a
        /// selection raises cbLayers_SelectedIndexChanged, which fills the grid. The layer combo
        /// box is sorted, so index 0 is the first entry in sorted order, not the first map layer.
        /// </summary>
        public void Initialize()
		{
			cbLayers.Items.Clear();

			if (GuiComponentAccessor.Instance.ActivatedMap != null)
			{
				Collection<MapLayer> mapLayers = GuiComponentAccessor.Instance.ActivatedMap.ElementRoot.GetChildMapLayers();
				foreach (MapLayer mapLayer in mapLayers)
				{
					// The same layer can appear under several map layers, so it is added only
					// once.
					if (mapLayer.Layer.Type != LayerType.ClusterLayer && mapLayer.Layer.Type != LayerType.Undefined && !cbLayers.Items.Contains(mapLayer.Layer))
					{
						cbLayers.Items.Add(mapLayer.Layer);
					}
				}

				// The work layer is preselected only when it passed the filter above. Otherwise
				// the first listed layer is used, and with no layers nothing is selected.
				if (GuiComponentAccessor.Instance.ActivatedWorkLayer != null && cbLayers.Items.Contains(GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer))
				{
					cbLayers.SelectedItem = GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer;
				}
				else if (cbLayers.Items.Count > 0)
				{
					cbLayers.SelectedIndex = 0;
				}

				// Sets the colour combination list to show eight colours, matching the eight
				// ranges and brushes built in Execute.
				colorCombinationComboBox1.DisplayColorCount = 8;
				colorCombinationComboBox1.SelectedIndex = 0;
			}
			else if (GuiComponentAccessor.Instance.ActivatedLayerTable != null && GuiComponentAccessor.Instance.ActivatedLayerTable.Type != LayerType.ClusterLayer)
			{
				cbLayers.Items.Add(GuiComponentAccessor.Instance.ActivatedLayerTable);
				cbLayers.SelectedIndex = 0;
				label3.Enabled = false;
				this.cbRangeType.Enabled = false;
				this.colorCombinationComboBox1.Enabled = false;
				this.btnPreview.Enabled = false;
			}
		}

		/// <summary>
		/// Changes made for the previously selected layer are reverted before the grid is refilled
		/// for the new layer.
		/// </summary>
		private void cbLayers_SelectedIndexChanged(object sender, EventArgs e)
		{
			Undo();

			if (cbLayers.SelectedItem != null && cbLayers.SelectedItem is Layer)
			{
				Layer layer = (Layer)cbLayers.SelectedItem;
				// Holds the layer's non-ID columns in layer order; row i of the grid and entry i+1
				// of cbTarget both refer to columns[i].
				List<Column> columns = new List<Column>();

				foreach (Column column in layer.Columns)
				{
					// Static columns are not offered as score inputs.
					if (!column.IsIdColumn)
					{
						columns.Add(column);
					}
				}

                // Resizing the grid to the column count drops the rows of the previous layer
                // before the cells are rewritten.
                fpSpread1_Sheet1.RowCount = columns.Count;
				this.cbTarget.Items.Clear();
                // Entry 0 always means "create a new column", which is why the other handlers
                // treat SelectedIndex > 0 as an existing target.
                this.cbTarget.Items.Add(GuiManager.StringTable.Get("str_DefNewColumnTitle"));


                // The suggested name is reset on every layer change, even if the user typed
                // another one.
                tbColName.Text = GuiManager.StringTable.Get("str_DefNewScoreColumnTitle");

                for (int i = 0; i < columns.Count; i++)
                {
                    this.cbTarget.Items.Add(columns[i]);

					// Every row starts unchecked with weight 1 in both weight cells, so no input
					// is used until the user checks it.
					fpSpread1_Sheet1.Cells[i, 0].Value = false;
					// The Column object is stored in the cell, and GetWeights and CheckColumns
					// read it back with a cast to Column.
					fpSpread1_Sheet1.Cells[i, 1].Value = columns[i];
					fpSpread1_Sheet1.Cells[i, 2].Value = 1;
                    fpSpread1_Sheet1.Cells[i, 3].Value = 1;

                }

				// After Clear the index is -1, so setting it to 0 raises
				// cbTarget_SelectedIndexChanged, which enables the name box.
				this.cbTarget.SelectedIndex = 0;
				// Called with null event arguments just to refresh the button states after the
				// grid is refilled.
				Handle_fpSpread1_ButtonClicked(this, null);
			}
		}

		/// <summary>
		/// The name box is only editable when entry 0 (a new column) is chosen, because an existing
		/// target keeps its name.
		/// </summary>
		void cbTarget_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.cbTarget.SelectedIndex == 0)
			{
				this.tbColName.Enabled = true;
			}
			else
			{
				this.tbColName.Enabled = false;
			}
		}

		/// <summary>
		/// Columns 2 and 3 both hold the row's weight, and each mirrors the other. A weight of 0 is
		/// reset to 1, and typed values are clamped to -100..100.
		/// </summary>
		private void fpSpread1_Sheet1_CellChanged(object sender, FarPoint.Win.Spread.SheetViewEventArgs e)
		{
			// Slider edits: only column 3 receives the clamped value, while column 2 keeps the
			// slider value as it is.
			if (e.Column == 2)
			{
				if ((int)fpSpread1_Sheet1.Cells[e.Row, 2].Value == 0)
				{
					fpSpread1_Sheet1.Cells[e.Row, 3].Value = 1;
					fpSpread1_Sheet1.Cells[e.Row, 2].Value = 1;
				}
				else
				{
					fpSpread1_Sheet1.Cells[e.Row, 3].Value = Math.Max(-100, Math.Min(100, (int)fpSpread1_Sheet1.Cells[e.Row, 2].Value));
				}
			}
			else if (e.Column == 3)
			{
				// Typed edits are read with Convert.ToInt32, so a value stored in another numeric
				// type is still accepted. Example: typing 250 writes 100 into both cells, and
				// typing 0 writes 1 into both.
				if (Convert.ToInt32(fpSpread1_Sheet1.Cells[e.Row, 3].Value) == 0)
				{
					fpSpread1_Sheet1.Cells[e.Row, 3].Value = 1;
					fpSpread1_Sheet1.Cells[e.Row, 2].Value = 1;
				}
				else
				{
					int weight = Math.Max(-100, Math.Min(100, Convert.ToInt32(fpSpread1_Sheet1.Cells[e.Row, 3].Value)));
					fpSpread1_Sheet1.Cells[e.Row, 2].Value = weight;
					fpSpread1_Sheet1.Cells[e.Row, 3].Value = weight;
				}
			}
		}
        #endregion


		#region Score Calculation

		/// <summary>
		/// Creates the score in a new column of the layer
		/// </summary>
		/// <returns>true if execution was successfull</returns>
		private bool Execute()
		{
			// The check runs before any transaction starts, so a circular reference leaves the
			// layer unchanged.
			if (!CheckColumns())
			{
				GuiMessages.ShowError(GuiManager.StringTable.Get("ScoreCircularReference"));
				return false;
			}

			// Captured once; the finally blocks below use it to re-enable refresh only when a map
			// was present at the start.
			Map map = GuiComponentAccessor.Instance.ActivatedMap;
			if (map != null)
			{
                ((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).RefreshEnabled = false;

            }

            // The outer finally re-enables refresh and refreshes the layout, including on the
            // early returns inside.
            try
            {

                // Reverts the previous preview first so a second run replaces it instead of
                // stacking its columns and presentation on top.
                if (_Undo)
                {
                    Undo();
                }

                Column targetColumn = null;

                // Create Score columns in layer
                try
                {
                    if (map != null)
                    {
                        ((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).RefreshEnabled = false;
                    }

                    ((Layer)cbLayers.SelectedItem).StartTransaction("tbCalculateScore_ToolTip");


                    // Index 0 creates a new floating-point column named from tbColName; any higher
                    // index reuses the chosen column and replaces its formula.
                    if (cbTarget.SelectedIndex > 0)
                    {
                        targetColumn = (Column)cbTarget.SelectedItem;
                    }
                    else
                    {
                        targetColumn = ((Layer)cbLayers.SelectedItem).InsertColumn(tbColName.Text, LayerColumnType.FloatingPoint, -1);
                    }

                    // Runs inside the layer transaction, so every helper column and the target
                    // formula belong to one transaction.
                    CreateScoreColumns(targetColumn);

                    // Undo state points at the layer only once the columns exist. The layout is
                    // added later, and only if the map presentation succeeded.
                    _Undo = true;
                    _UndoLayer = targetColumn.Layer;
                    _UndoLayout = null;
                }
                catch (Exception ex)
                {
                    // After rollback, the finally block below still runs, re-enabling refresh and
                    // calling CommitTransaction.
                    GuiComponentAccessor.HandleUnexpectedException(this, ex);
                    ((Layer)cbLayers.SelectedItem).RollbackTransaction();

                    // Clearing the undo state means a later Undo or Cancel does not revert
                    // anything for this failed attempt.
                    _Undo = false;
                    _UndoLayer = null;
                    _UndoLayout = null;
                    return false;

                }
                finally
                {
                    if (map != null)
                    {
                        ((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).RefreshEnabled = true;
                    }
                    ((Layer)cbLayers.SelectedItem).CommitTransaction();
                }


                // Visualize in map
                if (map != null)
                {
                    // The score is shown only on the first map layer that displays the selected
                    // layer, as FindFirstLayer returns.
                    Map targetMap = GuiComponentAccessor.Instance.ActivatedMap;

                    try
                    {
                        targetMap.Layout.StartTransaction("tbCalculateScore_ToolTip");

                        MapLayer mapLayer = targetMap.FindFirstLayer((Layer)cbLayers.SelectedItem);

                        SimplePresentationDescription spd = new SimplePresentationDescription();

                        // Eight ranges match the eight colours requested from the colour
                        // combination and set in Initialize.
                        Range[] ranges = new Range[8];

                        // The ranges start empty; CreateRanges fills in their bounds from the
                        // target column's values.
                        for (int i = 0; i < ranges.Length; i++)
                        {
                            ranges[i] = new Range();
                        }

                        RgBrush[] brushes = null;
                        // The selected entry is either a colour ramp or a fixed combination, and
                        // both give eight brushes here. Any other type fails the cast, and the
                        // catch block below then reverts all changes.
                        object cc = colorCombinationComboBox1.GetSelectedColorCombi();
                        if (cc is RgColorRamp)
                        {
                            brushes = ((RgColorRamp)cc).GetBrushes(8);
                        }
                        else
                        {
                            brushes = ((RgColorCombination)cc).GetBrushes(8);
                        }
                        // The range calculation uses the mode picked in cbRangeType. The
                        // DoNotOverlay bounds mode is also set on the description below, so both
                        // use the same bounds rule.
                        targetColumn.Layer.CreateRanges(targetColumn.Key, GetRangeCalcMode(), RangeBoundsMode.DoNotOverlay, ranges);

                        for (int i = 0; i < ranges.Length; i++)
                        {
                            // Brush i belongs to range i. The symbol and the pen reuse the brush's
                            // foreground colour, so points, outlines and fills of one range match.
                            ranges[i].Brush = brushes[i];
                            ranges[i].Symbol = new RgSymbol(brushes[i].ForeColor);
                            ranges[i].Symbol.Size = 5f;
                            ranges[i].Pen = new RgPen(brushes[i].ForeColor);
                        }

                        spd.Ranges = ranges;
                        spd.ColumnKey = targetColumn.Key;
                        spd.UseDefaultLegendText = true;
                        spd.RangeBoundsMode = RangeBoundsMode.DoNotOverlay;

                        // Point lookup layers are shown through the symbol presentation, so each
                        // range also gets a symbol of the same colour.
                        if (mapLayer.Layer.Type == LayerType.PointLookupTable)
                        {
                            // Fixed-size symbols, so symbol size does not depend on any attribute
                            // value.
                            mapLayer.Presentations.Symbol.Initialize(spd, new AttributeSizingInfo(AttributeSizingMode.FixedSize, 0, 0));
                            mapLayer.Presentations.Symbol.Activate();
                        }
                        else
                        {
                            mapLayer.Presentations.Simple.Initialize(spd, new AttributeSizingInfo(AttributeSizingMode.FixedSize, 0, 0));
                            mapLayer.Presentations.Simple.Activate();
                        }

                        // Recorded only here, after activation, so Undo reverts the layout only
                        // when a presentation was actually set.
                        _UndoLayout = targetMap.Layout;
                    }
                    catch (Exception ex)
                    {
                        // The layout transaction is rolled back first, then Undo reverts the
                        // layer's score columns.
                        targetMap.Layout.RollbackTransaction();
                        // A failed visualisation also reverts the layer changes, so a false return
                        // leaves no half-built score behind.
                        Undo();
                        GuiComponentAccessor.HandleUnexpectedException(this, ex);
                        return false;
                    }
                    finally
                    {
                        // Runs after both success and rollback, closing the layout transaction
                        // started above.
                        targetMap.Layout.CommitTransaction();
                    }
                }

            }
            finally
            {
                if (map != null)
                {
                    ((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).RefreshEnabled = true;
                    ((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).RefreshLayout();
                    
                }
            }

			// Reached only when the columns were written and, with a map, the presentation was
			// set.
			return true;
		}

        /// <summary>
        /// Builds the helper chain for each checked column and then the score formula. Each helper
        /// formula refers to the previous column's code, so the columns are created in order.
        /// Example: inputs A (positive weight) and B (negative weight) give the count column, then
        /// deviation, z and shifted z for A, then the same for B plus its inverted column. The
        /// score is computed from shifted A and inverted B.
        /// </summary>
        private void CreateScoreColumns(Column targetColumn)
		{
			bool[] negative = null;
			Column[] valueColumns = null;
			// The three results are index-aligned: weights[i], negative[i] and valueColumns[i] all
			// describe the same checked row.
			double[] weights = GetWeights(out negative, out valueColumns);

			// One count column serves every z-value, so n is the same for all inputs.
			Column countColumn = GetCountColumn(targetColumn.Layer, valueColumns);

            // Start with each column that should be used for score calculation
			Column[] deviationColumns = new Column[valueColumns.Length];
			Column[] zTransColumns = new Column[valueColumns.Length];
			Column[] zTransPosColumns = new Column[valueColumns.Length];
            Column[] zTransNegColumns = new Column[valueColumns.Length];
			Column[] calculationColumns = new Column[valueColumns.Length];
			for (int i=0; i<valueColumns.Length; i++)
			{
				deviationColumns[i] = GetDeviationColumn(valueColumns[i]);
				zTransColumns[i] = GetZTransColumn(valueColumns[i], deviationColumns[i], countColumn);
				
                zTransPosColumns[i] = this.GetZTransPosColumn(zTransColumns[i], valueColumns[i].Name);
                // Each input uses its shifted z-value by default; inputs with a negative weight
                // use the inverted one instead.
                calculationColumns[i] = zTransPosColumns[i];

                if (negative[i])
				{
					zTransNegColumns[i] = this.GetZTransNegColumn(zTransPosColumns[i], valueColumns[i].Name);
                    calculationColumns[i] = zTransNegColumns[i];
				}
			}

			SetScoreColumn(targetColumn, weights, calculationColumns);
		}

		/// <summary>
		/// Returns the helper column holding 1 for rows where every selected column has a value,
		/// reusing a matching formula column when one exists. Its sum is the n used in
		/// GetZTransColumn.
		/// </summary>
		private Column GetCountColumn(Layer layer, Column[] valueColumns)
		{
			// Check if column already exists
			Column countColumn = null;
			// Builds a formula that gives 0 when any selected column is null and 1 otherwise. Two
			// columns give IF(OR(ISNULL(a),ISNULL(b)), 0, 1). A single column skips OR, giving
			// IF(ISNULL(a), 0, 1).
			StringBuilder formula = new StringBuilder();
			formula.Append("IF(");
			if (valueColumns.Length > 1)
			{
				formula.Append("OR(");
			}
			for (int i=0; i< valueColumns.Length; i++)
			{
				// Columns are referenced in the formula by the code that Tools.ColumnIndexToCode
				// returns for their index.
				string colIndexCode = Tools.ColumnIndexToCode(valueColumns[i].Index);
				formula.Append("ISNULL(" + colIndexCode + ")");
				if (i < valueColumns.Length - 1)
				{
					formula.Append(",");
				}
			}
			if (valueColumns.Length > 1)
			{
				formula.Append(")");
			}
			formula.Append(", 0, 1)");

			foreach (Column column in layer.Columns)
			{
				// Reuses an existing helper column whose formula matches, so repeated runs do not
				// pile up duplicate columns. The comparison is against the upper-cased stored
				// formula.
				if (column.CalculationMode == ColumnCalculationMode.Formula && column.FormulaString.ToUpper() == formula.ToString())
				{
					countColumn = column;
					break;
				}
			}

			// If not, then create it
			if (countColumn == null)
			{
				// A new helper column is grey. Its formula is set before the calculation mode is
				// switched to formula.
				countColumn = layer.InsertColumn(GuiManager.StringTable.Get("ScoreCountValue"), LayerColumnType.FloatingPoint, -1);
				countColumn.FormulaString = formula.ToString();
				countColumn.CalculationMode = ColumnCalculationMode.Formula;
				countColumn.Backcolor = Color.Gray;
			}

			return countColumn;
		}

		/// <summary>
		/// Returns a helper column holding each row's squared deviation from the column average,
		/// reusing a matching formula column when one exists. Example: value 7 with average 5 gives
		/// 4. GetZTransColumn sums this column to get the variance numerator.
		/// </summary>
		private Column GetDeviationColumn(Column valueColumn)
		{
			// Check if column already exists
			Column deviationColumn = null;

			string colIndexCode = Tools.ColumnIndexToCode(valueColumn.Index);
			string formula = "(" + colIndexCode + "-" + colIndexCode + ".AVERAGE)*(" + colIndexCode + "-" + colIndexCode + ".AVERAGE)";
			foreach (Column column in valueColumn.Layer.Columns)
			{
				if (column.CalculationMode == ColumnCalculationMode.Formula && column.FormulaString.ToUpper() == formula)
				{
					deviationColumn = column;
					break;
				}
			}

			// If not, then create it
			if (deviationColumn == null)
			{
				// The string table entry is formatted with the input column's name, so each input
				// gets its own helper column name.
				deviationColumn = valueColumn.Layer.InsertColumn(GuiManager.StringTable.Get("ScoreDeviationValue", valueColumn.Name), LayerColumnType.FloatingPoint, -1);
				deviationColumn.FormulaString = formula;
				deviationColumn.CalculationMode = ColumnCalculationMode.Formula;
                deviationColumn.Backcolor = Color.Gray;
			}

			return deviationColumn;
		}

		/// <summary>
		/// Returns the standardised value column for one input, reusing a matching formula column
		/// when one exists. Example with values 2, 4 and 6 and no nulls: count sum 3, average 4,
		/// squared deviations 4, 0 and 4 summing to 8, variance 8/(3-1) = 4, deviation 2, giving
		/// z-values -1, 0 and 1.
		/// </summary>
		private Column GetZTransColumn(Column valueColumn, Column deviationColumn, Column countColumn)
		{
			// Check column already exists
			Column zTransColumn = null;

            string valueColName = Tools.ColumnIndexToCode(valueColumn.Index);
            string countColName = Tools.ColumnIndexToCode(countColumn.Index);
            string deviationColName = Tools.ColumnIndexToCode(deviationColumn.Index);
            // Standardises each value as (value - mean) / sample standard deviation. The variance
            // divides the summed squared deviations by the count column's sum minus 1. Rows where
            // any selected column is null count 0, so they are left out of n.
            string formula = "(" + valueColName + "-" + valueColName + ".AVERAGE)/SQRT(" + deviationColName + ".SUM/(" + countColName + ".SUM-1))";
			foreach (Column column in valueColumn.Layer.Columns)
			{
				if (column.CalculationMode == ColumnCalculationMode.Formula && column.FormulaString.ToUpper() == formula)
				{
					zTransColumn = column;
					break;
				}
			}

			// If not, then create it
			if (zTransColumn == null)
			{
				zTransColumn = valueColumn.Layer.InsertColumn(GuiManager.StringTable.Get("ZTransValue", valueColumn.Name), LayerColumnType.FloatingPoint, -1);
				zTransColumn.FormulaString = formula;
				zTransColumn.CalculationMode = ColumnCalculationMode.Formula;
                zTransColumn.Backcolor = Color.Gray;
			}

			return zTransColumn;
		}

		/// <summary>
		/// The name argument is used only to label a new column; the lookup matches by formula
		/// alone.
		/// </summary>
		private Column GetZTransPosColumn(Column zTransColumn, string valueColName)
		{
			// Check if column already exists
			Column zTransPosColumn = null;

            string zTransColName = Tools.ColumnIndexToCode(zTransColumn.Index);
            // Shifts the z-values up by the absolute value of their minimum so the smallest
            // becomes 0. z-values have mean 0, so the minimum is not positive. Example: z from
            // -1.5 to 2 becomes 0 to 3.5.
            string formula = "(" + zTransColName + "+ABS(" + zTransColName + ".Minimum))";
			foreach (Column column in zTransColumn.Layer.Columns)
			{
				// Only this lookup upper-cases both sides, because the built formula contains the
				// mixed-case "Minimum".
				if (column.CalculationMode == ColumnCalculationMode.Formula && column.FormulaString.ToUpper() == formula.ToUpper())
				{
					zTransPosColumn = column;
					break;
				}
			}

			// If not, then create it
			if (zTransPosColumn == null)
			{
				zTransPosColumn = zTransColumn.Layer.InsertColumn(GuiManager.StringTable.Get("ZTransPosValue", valueColName), LayerColumnType.FloatingPoint, -1);
				zTransPosColumn.FormulaString = formula;
				zTransPosColumn.CalculationMode = ColumnCalculationMode.Formula;
                zTransPosColumn.Backcolor = Color.Gray;
			}

			return zTransPosColumn;
		}

		/// <summary>
		/// Returns the inverted column for an input with a negative weight, so a low raw value
		/// gives a high contribution.
		/// </summary>
		private Column GetZTransNegColumn(Column zTransPosColumn, string valueColName)
		{
			// Check if column already exists
			Column zTransNegColumn = null;

			string zTransPosColName = Tools.ColumnIndexToCode(zTransPosColumn.Index);
            // Inverts the shifted value so high raw values score low. Example: 0..3.5 becomes
            // 3.5..0.
            string formula = zTransPosColName + ".MAXIMUM-" + zTransPosColName;
			foreach (Column column in zTransPosColumn.Layer.Columns)
			{
				if (column.CalculationMode == ColumnCalculationMode.Formula && column.FormulaString.ToUpper() == formula)
				{
					zTransNegColumn = column;
					break;
				}
			}

			// If not, then create it
			if (zTransNegColumn == null)
			{
                // Labelled with the original input column's name, not the name of the shifted
                // column it is built from.
                zTransNegColumn = zTransPosColumn.Layer.InsertColumn(GuiManager.StringTable.Get("ZTransNegValue", valueColName), LayerColumnType.FloatingPoint, -1);
                zTransNegColumn.FormulaString = formula;
                zTransNegColumn.CalculationMode = ColumnCalculationMode.Formula;
                zTransNegColumn.Backcolor = Color.Gray;
			}

			return zTransNegColumn;
		}

		/// <summary>
		/// Writes the weighted sum of the given columns into the target and switches it to formula
		/// mode. The shifted and inverted columns are never negative, and the weights add up to 1.
		/// So the score is never negative, and no row scores above the largest contribution among
		/// its inputs. With no weights the formula is empty; OK and Preview are disabled then by
		/// Handle_fpSpread1_ButtonClicked.
		/// </summary>
		private void SetScoreColumn(Column targetColumn, double[] weights, Column[] cols)
		{
			StringBuilder formula = new StringBuilder("");
			for (int i=0; i<weights.Length; i++)
			{
				string colIndexCode = Tools.ColumnIndexToCode(cols[i].Index);
				// Uses the invariant culture so weights are written with a decimal point whatever
				// the UI culture is. Example: 0.75*A+0.25*B.
				formula.Append(weights[i].ToString(CultureInfo.InvariantCulture) + "*" + colIndexCode);
				if (i < weights.Length-1)
				{
					formula.Append("+");
				}
			}

			// Replaces any formula or data the chosen target column had before.
			targetColumn.FormulaString = formula.ToString();
			targetColumn.CalculationMode = ColumnCalculationMode.Formula;
		}

		/// <summary>
		/// Reads the checked rows and turns their weights into shares of the total absolute weight,
		/// so the shares always add up to 1. The sign of the signed weight in column 3 is returned
		/// separately in negative. Example: weights 3 and -1 give 0.75 and 0.25, and the second
		/// column is inverted. The three arrays stay index-aligned, one entry per checked row.
		/// </summary>
		private double[] GetWeights(out bool[] negative, out Column[] columns)
		{
			List<double> weights = new List<double>();
			List<bool> negatives = new List<bool>();
			List<Column> selCols = new List<Column>();
			double sum = 0;
			for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
			{
				// Read with a direct cast; the layer handler writes false into every row, so each
				// check box cell holds a bool.
				if ((bool)fpSpread1_Sheet1.Cells[i, 0].Value)
				{
					// Column 3 holds the clamped signed weight, so the magnitude and the sign are
					// both taken from it.
					weights.Add(Math.Abs((int)fpSpread1_Sheet1.Cells[i, 3].Value));
                    negatives.Add((int)(fpSpread1_Sheet1.Cells[i, 3].Value) < 0);
                    selCols.Add((Column)fpSpread1_Sheet1.Cells[i, 1].Value);
					sum += Math.Abs((int)fpSpread1_Sheet1.Cells[i, 3].Value);
				}
			}
			negative = negatives.ToArray();
			columns = selCols.ToArray();
			double[] relativeWeights = new double[weights.Count];
			for (int i = 0; i < weights.Count; i++)
			{
				// With no checked rows the loop never runs, so the division by a zero sum is never
				// reached.
				relativeWeights[i] = Math.Abs(weights[i] / sum);
			}

			return relativeWeights;
		}

        /// <summary>
        /// Returns false when the chosen existing target column is also one of the checked input
        /// columns, because the score formula would then refer to itself.
        /// </summary>
        private bool CheckColumns()
        {
            // A new target column (index 0) cannot collide with any input, so only an existing
            // target is checked.
            Column targetColumn = null;
            if (this.cbTarget.SelectedIndex > 0)
                targetColumn = (Column)this.cbTarget.SelectedItem;

            for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
            {
                if ((bool)fpSpread1_Sheet1.Cells[i, 0].Value)
                {
                    Column col = (Column)fpSpread1_Sheet1.Cells[i, 1].Value;
                    if (targetColumn != null && col == targetColumn)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The cases follow the order in which InitStrings adds the range type entries. Any other
        /// index falls back to uniform ranges.
        /// </summary>
        private RangeCalcMode GetRangeCalcMode()
        {
            // Maps the range type index to the calculation mode passed to CreateRanges.
            switch (cbRangeType.SelectedIndex)
            {
                case 0:
                    return RangeCalcMode.EqualDistance;
                case 1:
                    return RangeCalcMode.EqualDistance;
                case 2:
                    return RangeCalcMode.EqualNumber;
                case 3:
                    return RangeCalcMode.Natural;
                case 4:
                    return RangeCalcMode.Logarithmic;
                default:
                    return RangeCalcMode.EqualDistance;
            }
        }

		/// <summary>
		/// Reverts the layer first and then the layout, clearing each reference so a second call
		/// does nothing.
		/// </summary>
		private void Undo()
		{
			// Each reference is cleared right after its Undo call, so the same change is never
			// reverted twice.
			if (_UndoLayer != null)
			{
				_UndoLayer.Undo();
				_UndoLayer = null;
			}
			if (_UndoLayout != null)
			{
				_UndoLayout.Undo();
				_UndoLayout = null;
			}
		}
		#endregion

		#region Events

		/// <summary>
		/// Counts checked rows. The is-bool test treats a cell without a bool value as unchecked.
		/// </summary>
		private int GetSelectedColumnCount()
		{
			int selCount = 0;
			for (int i = 0; i < this.fpSpread1_Sheet1.RowCount; i++)
			{
				if (this.fpSpread1_Sheet1.Cells[i, 0].Value is bool && (bool)this.fpSpread1_Sheet1.Cells[i, 0].Value == true)
				{
					selCount++;
				}
			}
			return selCount;
		}

		/// <summary>
		/// Preview runs the full Execute, so its columns stay in the layer. A later OK replaces
		/// them, and Cancel reverts them.
		/// </summary>
		private void btnPreview_Click(object sender, EventArgs e)
		{
            if (!Execute())
            {
                // On a circular reference, Execute has already shown its own message, so the user
                // sees two errors.
                GuiMessages.ShowError(GuiManager.StringTable.Get("PivotFormulaInvalid"));
            }
		}


		/// <summary>
		/// Keeps column 3 in step while the slider is being dragged; zero is reset to 1. Unlike
		/// CellChanged, this handler does not clamp.
		/// </summary>
		private void fpSpread1_EditChange(object sender, FarPoint.Win.Spread.EditorNotifyEventArgs e)
		{
			if (e.Column == 2)
			{
				if ((int)fpSpread1_Sheet1.Cells[e.Row, 2].Value == 0)
				{
					fpSpread1_Sheet1.Cells[e.Row, 3].Value = 1;
					fpSpread1_Sheet1.Cells[e.Row, 2].Value = 1;
				}
				else
				{
					fpSpread1_Sheet1.Cells[e.Row, 3].Value = fpSpread1_Sheet1.Cells[e.Row, 2].Value;
				}
			}
		}


		/// <summary>
		/// The OK button has no DialogResult of its own, so the dialog closes only when this
		/// handler sets one.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if (!Execute())
            {
                GuiMessages.ShowError(GuiManager.StringTable.Get("PivotFormulaInvalid"));
			}
			else
			{
				// OK closes the dialog only once the score is made; after a failure it stays open
				// (a DialogResult on the button closed it before this handler ran).
				DialogResult = DialogResult.OK;
			}
			
		}

		/// <summary>
		/// Closing with Cancel reverts any preview.
		/// </summary>
		private void frmScore_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// A modal form closed with its window close box also gets DialogResult.Cancel, so that
			// path reverts the preview too. OK keeps the score.
			if (this.DialogResult == DialogResult.Cancel)
			{
				Undo();
			}
		}

		/// <summary>
		/// Refreshes the button states after a click in the grid. The event arguments are not read,
		/// which allows the null call from the layer handler.
		/// </summary>
		private void Handle_fpSpread1_ButtonClicked(object sender, FarPoint.Win.Spread.EditorNotifyEventArgs e)
		{
			// OK needs at least one checked row, because an empty selection would give an empty
			// score formula.
			if (GetSelectedColumnCount() > 0)
			{
				// Preview is only possible with an active map, even when columns are checked.
				btnPreview.Enabled = GuiComponentAccessor.Instance.ActivatedMap != null;
				this.btnOK.Enabled = true;
			}
			else
			{
				btnPreview.Enabled = false;
				this.btnOK.Enabled = false;
			}
		}
		#endregion

		#region Designer Generated Code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the base class handles the rest.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        
                #region Windows Form Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() 
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmScore));
            FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
            System.Globalization.CultureInfo resources_Culture2 = new System.Globalization.CultureInfo("de-DE", false);
            FarPoint.Win.Spread.CellType.CheckBoxCellType checkBoxCellType0 = new FarPoint.Win.Spread.CellType.CheckBoxCellType();
            FarPoint.Win.Spread.CellType.SliderCellType sliderCellType0 = new FarPoint.Win.Spread.CellType.SliderCellType();
			this.label1 = new System.Windows.Forms.Label();
			this.cbLayers = new System.Windows.Forms.ComboBox();
			this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
			this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.cbRangeType = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.tbColName = new System.Windows.Forms.TextBox();
			this.cbTarget = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
            this.btnPreview = new System.Windows.Forms.Button();
            this.colorCombinationComboBox1 = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.panel3 = new System.Windows.Forms.Panel();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// cbLayers
			// 
			this.cbLayers.BackColor = System.Drawing.Color.White;
			this.cbLayers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbLayers.FormattingEnabled = true;
			resources.ApplyResources(this.cbLayers, "cbLayers");
			this.cbLayers.Name = "cbLayers";
			this.cbLayers.Sorted = true;
			this.cbLayers.SelectedIndexChanged += new System.EventHandler(this.cbLayers_SelectedIndexChanged);
			// 
			// fpSpread1
			// 
			this.fpSpread1.About = "2.0.7.0";
			resources.ApplyResources(this.fpSpread1, "fpSpread1");
			this.fpSpread1.AutoClipboard = false;
			this.fpSpread1.BackColor = System.Drawing.Color.White;
			this.fpSpread1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
			this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
			this.fpSpread1.Name = "fpSpread1";
			this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
			this.fpSpread1.SelectionBlockOptions = FarPoint.Win.Spread.SelectionBlockOptions.Cells;
			this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpread1_Sheet1});
			tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
			tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
			this.fpSpread1.TextTipAppearance = tipAppearance1;
			this.fpSpread1.VisualStyles = FarPoint.Win.VisualStyles.Off;
			this.fpSpread1.ButtonClicked += new FarPoint.Win.Spread.EditorNotifyEventHandler(this.Handle_fpSpread1_ButtonClicked);
			this.fpSpread1.EditChange += new FarPoint.Win.Spread.EditorNotifyEventHandler(this.fpSpread1_EditChange);
			// 
			// fpSpread1_Sheet1
			// 
			this.fpSpread1_Sheet1.Reset();
			this.fpSpread1_Sheet1.SheetName = "Sheet1";
			this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
			this.fpSpread1_Sheet1.ColumnCount = 4;
			this.fpSpread1_Sheet1.RowCount = 5;
			this.fpSpread1_Sheet1.RowHeader.ColumnCount = 0;
			this.fpSpread1_Sheet1.Cells.Get(0, 1).Value = "Einwohner";
			this.fpSpread1_Sheet1.Cells.Get(0, 3).ParseFormatInfo = ((System.Globalization.NumberFormatInfo)(resources_Culture2.NumberFormat.Clone()));
			((System.Globalization.NumberFormatInfo)(this.fpSpread1_Sheet1.Cells.Get(0, 3).ParseFormatInfo)).NumberDecimalDigits = 0;
			((System.Globalization.NumberFormatInfo)(this.fpSpread1_Sheet1.Cells.Get(0, 3).ParseFormatInfo)).NumberGroupSizes = new int[1];
			this.fpSpread1_Sheet1.Cells.Get(0, 3).ParseFormatString = "n";
			this.fpSpread1_Sheet1.Cells.Get(0, 3).Value = 0;
			this.fpSpread1_Sheet1.Cells.Get(1, 1).Value = "Haushalte";
			this.fpSpread1_Sheet1.Cells.Get(1, 3).ParseFormatInfo = ((System.Globalization.NumberFormatInfo)(resources_Culture2.NumberFormat.Clone()));
			((System.Globalization.NumberFormatInfo)(this.fpSpread1_Sheet1.Cells.Get(1, 3).ParseFormatInfo)).NumberDecimalDigits = 0;
			((System.Globalization.NumberFormatInfo)(this.fpSpread1_Sheet1.Cells.Get(1, 3).ParseFormatInfo)).NumberGroupSizes = new int[1];
			this.fpSpread1_Sheet1.Cells.Get(1, 3).ParseFormatString = "n";
			this.fpSpread1_Sheet1.Cells.Get(1, 3).Value = 0;
			this.fpSpread1_Sheet1.Cells.Get(2, 1).Value = "Kaufkraft (€)";
			this.fpSpread1_Sheet1.Cells.Get(2, 3).ParseFormatInfo = ((System.Globalization.NumberFormatInfo)(resources_Culture2.NumberFormat.Clone()));
			((System.Globalization.NumberFormatInfo)(this.fpSpread1_Sheet1.Cells.Get(2, 3).ParseFormatInfo)).NumberDecimalDigits = 0;
			((System.Globalization.NumberFormatInfo)(this.fpSpread1_Sheet1.Cells.Get(2, 3).ParseFormatInfo)).NumberGroupSizes = new int[1];
			this.fpSpread1_Sheet1.Cells.Get(2, 3).ParseFormatString = "n";
			this.fpSpread1_Sheet1.Cells.Get(2, 3).Value = 0;
			this.fpSpread1_Sheet1.Cells.Get(3, 1).Value = "SBK Blumenzwiebeln";
			this.fpSpread1_Sheet1.Cells.Get(3, 3).ParseFormatInfo = ((System.Globalization.NumberFormatInfo)(resources_Culture2.NumberFormat.Clone()));
			((System.Globalization.NumberFormatInfo)(this.fpSpread1_Sheet1.Cells.Get(3, 3).ParseFormatInfo)).NumberDecimalDigits = 0;
			((System.Globalization.NumberFormatInfo)(this.fpSpread1_Sheet1.Cells.Get(3, 3).ParseFormatInfo)).NumberGroupSizes = new int[1];
			this.fpSpread1_Sheet1.Cells.Get(3, 3).ParseFormatString = "n";
			this.fpSpread1_Sheet1.Cells.Get(3, 3).Value = 0;
			this.fpSpread1_Sheet1.Cells.Get(4, 1).Value = "Entfernung zum Standort";
			this.fpSpread1_Sheet1.Cells.Get(4, 2).ForeColor = System.Drawing.SystemColors.ControlDark;
			this.fpSpread1_Sheet1.Cells.Get(4, 3).ParseFormatInfo = ((System.Globalization.NumberFormatInfo)(resources_Culture2.NumberFormat.Clone()));
			((System.Globalization.NumberFormatInfo)(this.fpSpread1_Sheet1.Cells.Get(4, 3).ParseFormatInfo)).NumberDecimalDigits = 0;
			((System.Globalization.NumberFormatInfo)(this.fpSpread1_Sheet1.Cells.Get(4, 3).ParseFormatInfo)).NumberGroupSizes = new int[1];
			this.fpSpread1_Sheet1.Cells.Get(4, 3).ParseFormatString = "n";
			this.fpSpread1_Sheet1.Cells.Get(4, 3).Value = 0;
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = " ";
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = "Spalte";
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = "Gewichtung";
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 3).Value = " ";
			this.fpSpread1_Sheet1.ColumnHeader.DefaultStyle.BackColor = System.Drawing.Color.White;
			this.fpSpread1_Sheet1.ColumnHeader.DefaultStyle.Locked = false;
			this.fpSpread1_Sheet1.ColumnHeader.DefaultStyle.Parent = "HeaderDefault";
			this.fpSpread1_Sheet1.ColumnHeader.HorizontalGridLine = new FarPoint.Win.Spread.GridLine();
			this.fpSpread1_Sheet1.ColumnHeader.VerticalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
			this.fpSpread1_Sheet1.Columns.Get(0).CellType = checkBoxCellType0;
			this.fpSpread1_Sheet1.Columns.Get(0).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Center;
			this.fpSpread1_Sheet1.Columns.Get(0).Label = " ";
			this.fpSpread1_Sheet1.Columns.Get(0).Resizable = false;
			this.fpSpread1_Sheet1.Columns.Get(0).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
			this.fpSpread1_Sheet1.Columns.Get(0).Width = 30F;
			this.fpSpread1_Sheet1.Columns.Get(1).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Left;
			this.fpSpread1_Sheet1.Columns.Get(1).Label = "Spalte";
			this.fpSpread1_Sheet1.Columns.Get(1).Locked = true;
			this.fpSpread1_Sheet1.Columns.Get(1).Resizable = false;
			this.fpSpread1_Sheet1.Columns.Get(1).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
			this.fpSpread1_Sheet1.Columns.Get(1).Width = 195F;
			sliderCellType0.KnobColor = System.Drawing.SystemColors.HotTrack;
			sliderCellType0.KnobWidth = 5;
			sliderCellType0.Minimum = -10;
			sliderCellType0.TrackColor = System.Drawing.SystemColors.ScrollBar;
			this.fpSpread1_Sheet1.Columns.Get(2).CellType = sliderCellType0;
			this.fpSpread1_Sheet1.Columns.Get(2).ForeColor = System.Drawing.SystemColors.ControlDark;
			this.fpSpread1_Sheet1.Columns.Get(2).Label = "Gewichtung";
			this.fpSpread1_Sheet1.Columns.Get(2).Resizable = false;
			this.fpSpread1_Sheet1.Columns.Get(2).Width = 80F;
			this.fpSpread1_Sheet1.Columns.Get(3).Label = " ";
			this.fpSpread1_Sheet1.Columns.Get(3).Resizable = false;
			this.fpSpread1_Sheet1.Columns.Get(3).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
			this.fpSpread1_Sheet1.Columns.Get(3).Width = 30F;
			this.fpSpread1_Sheet1.GrayAreaBackColor = System.Drawing.Color.White;
			this.fpSpread1_Sheet1.HorizontalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
			this.fpSpread1_Sheet1.RowHeader.AutoText = FarPoint.Win.Spread.HeaderAutoText.Blank;
			this.fpSpread1_Sheet1.RowHeader.Columns.Default.Resizable = false;
			this.fpSpread1_Sheet1.VerticalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
			this.fpSpread1_Sheet1.CellChanged += new FarPoint.Win.Spread.SheetViewEventHandler(this.fpSpread1_Sheet1_CellChanged);
			this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// cbRangeType
			// 
			this.cbRangeType.BackColor = System.Drawing.Color.White;
			this.cbRangeType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbRangeType.FormattingEnabled = true;
			resources.ApplyResources(this.cbRangeType, "cbRangeType");
			this.cbRangeType.Name = "cbRangeType";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// tbColName
			// 
			resources.ApplyResources(this.tbColName, "tbColName");
			this.tbColName.Name = "tbColName";
			// 
			// cbTarget
			// 
			this.cbTarget.BackColor = System.Drawing.Color.White;
			this.cbTarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbTarget.FormattingEnabled = true;
			resources.ApplyResources(this.cbTarget, "cbTarget");
			this.cbTarget.Name = "cbTarget";
			this.cbTarget.SelectedIndexChanged += new System.EventHandler(this.cbTarget_SelectedIndexChanged);
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// btnPreview
			// 
			resources.ApplyResources(this.btnPreview, "btnPreview");
			this.btnPreview.Name = "btnPreview";
			this.btnPreview.Click += new System.EventHandler(this.btnPreview_Click);
			// 
			// colorCombinationComboBox1
			// 
			this.colorCombinationComboBox1.AddToPaletteEntryAvailable = true;
			this.colorCombinationComboBox1.DisplayColorCount = 0;
			this.colorCombinationComboBox1.DisplayMode = SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox.ListMode.All;
			this.colorCombinationComboBox1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
			this.colorCombinationComboBox1.FormattingEnabled = true;
			resources.ApplyResources(this.colorCombinationComboBox1, "colorCombinationComboBox1");
			this.colorCombinationComboBox1.Name = "colorCombinationComboBox1";
			this.colorCombinationComboBox1.SelectedItem = null;
			this.colorCombinationComboBox1.SelectedObject = null;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.label2);
			this.panel2.Controls.Add(this.panel3);
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Name = "panel2";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// panel3
			// 
			this.panel3.BackgroundImage = global::SymeLor.GeoMarketing.Gui.IconResources.information_16;
			resources.ApplyResources(this.panel3, "panel3");
			this.panel3.Name = "panel3";
			// 
			// frmScore
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.colorCombinationComboBox1);
			this.Controls.Add(this.btnPreview);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.cbTarget);
			this.Controls.Add(this.tbColName);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.cbRangeType);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.fpSpread1);
			this.Controls.Add(this.cbLayers);
			this.Controls.Add(this.label1);
			this.Name = "frmScore";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmScore_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#endregion
	}
}
