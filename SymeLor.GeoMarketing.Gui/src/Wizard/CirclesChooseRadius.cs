/*
 * Wizard page where the user picks radii and fills for new circles, plus an optional clip layer,
 * and which stores them in a CreateCircleHandler. ShowStep loads the handler's saved values into
 * the controls, and builds the radius grid only on the first show. The grid, the
 * colour-combination combo and the row-count combo keep each other in step through event handlers,
 * and _CellChanging stops the grid's change handler from re-entering itself. ValidateStep either
 * cancels the step or writes the chosen mode, brushes, radii or column keys, and clip settings
 * back to the handler. The handler must be assigned before the step is shown, because both step
 * handlers use it without a null check.
 */
using System; 
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using System.Collections;
using SymeLor.GeoMarketing.Gui.ColorCombinations;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Wizard step that sets circle radii and fills, either as a grid of radii or as columns that
    /// hold the radius values. In editions that support it, the step also sets a clip layer.
    /// Results are written to CreateCircleHandler in ValidateStep.
    /// </summary>
    internal class CirclesChooseRadius : BaseInteriorStep
	{
		/// <summary>
		/// Set to true after the first ShowStep builds the grid, and never reset, so coming back to
		/// this step keeps the user's rows.
		/// </summary>
		private bool _Initialized = false;
		/// <summary>
		/// Read and written by ShowStep, ValidateStep and the clip-layer handler. None of them
		/// guard against null.
		/// </summary>
		private CreateCircleHandler _CreateCircleHandler;
		private bool _CellChanging = false; // Verhindert rekursive Aufrufe während Grid-CellChanged-Handler aufgerufen wird
        private IContainer components;
        private Label label3;
        private ToolTip toolTip1;
        private Panel pnlSizeByColumnValue;
        private Label label5;
        private ComboBox cbSizeMode;
        private DragCheckedListBox dragCheckedListBox1;
        private ComboBox cbClipLayer;
        private Label label6;
        private RadioButton rbPosition;
        private RadioButton rbColumns;
        private ComboBox cbLocationColumns;
        private Label label1;
        private ComboBox cbClipColumns;
        private Label label2;
        private ColorCombinationComboBox cbColorCombinations;
        private FarPoint.Win.Spread.FpSpread fpSpread1;
        private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
        private ComboBox comboBox2;
        private Label label4;
        private Label label7;
        private NumericUpDown numericUpDown1;
        private Label label11;
        private ColorCombinationComboBox colorCombinationColumns;
        /// <summary>
        /// The wizard supplies the shared handler here. This step both reads its saved choices from
        /// it and writes the new ones into it.
        /// </summary>
        public CreateCircleHandler CreateCircleHandler
        {
            get { return _CreateCircleHandler; }
            set { _CreateCircleHandler = value; }
        }

		public CirclesChooseRadius()
		{
            InitializeComponent();
            // All three colour-combination events repaint column 0 through the same method. They
            // are attached only after InitializeComponent has created cbColorCombinations.
            cbColorCombinations.SelectionChangeCommitted += handle_cbColorCombinations_SelectionChangeCommitted;
            cbColorCombinations.SelectedColorsReverted += handle_cbColorCombinations_SelectedColorsReverted;
            cbColorCombinations.TransparencyChanged += handle_cbColorCombinations_TransparencyChanged;

            // Column 0 holds RgBrush values rather than text; this renderer draws them.
            var cellRenderer = new RgCellRenderer();
            this.fpSpread1_Sheet1.Columns[0].Renderer = cellRenderer;
       
			// Runs after InitializeComponent, so the string-table texts replace the fixed title,
			// description and header texts the designer sets.
			this.InitStrings();
			// The grid radii are the default size mode.
			this.cbSizeMode.SelectedIndex = 0;

            // Needed because setting SelectedIndex to 0 on an empty item list throws.
            if (colorCombinationColumns.Items.Count > 0)
            {
                colorCombinationColumns.SelectedIndex = 0;
            }
		}

        protected override void Dispose(bool disposing)
        {
            // components holds only the ToolTip, which InitializeComponent creates with it.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            if (disposing) cbColorCombinations.Dispose();
            base.Dispose(disposing);
        }

        private void handle_cbColorCombinations_SelectionChangeCommitted(object sender, EventArgs e)
        {
            setSelectedColorCombinationToGrid();
        }

        private void handle_cbColorCombinations_SelectedColorsReverted(object sender, EventArgs e)
        {
            setSelectedColorCombinationToGrid();
        }

        private void handle_cbColorCombinations_TransparencyChanged(object sender, EventArgs e)
        {
            setSelectedColorCombinationToGrid();
        }

        /// <summary>
        /// Copies the selected colour combination onto the grid, one brush per row. This relies on
        /// the combination holding at least RowCount brushes.
        /// </summary>
        private void setSelectedColorCombinationToGrid()
        {
            var grid = this.fpSpread1_Sheet1;
            var brushes = cbColorCombinations.GetSelectedBrushes();

            // Only column 0 is rewritten. The radii in column 1 keep whatever the user typed.
            for (int i = 0; i < grid.RowCount; i++)
            {
                grid.Cells[i, 0].Value = brushes[i];
            }

            fpSpread1.Refresh();
        }

		private void InitStrings()
		{
			// Both texts are looked up by key at construction time, not on each show.
			StepTitle = GuiManager.StringTable.Get("ChooseCircleRadiusStepTitle");
			StepDescription = GuiManager.StringTable.Get("ChooseCircleRadiusStepDescription");

            // Row 0 of the column header holds the captions: column 0 is the fill, column 1 the
            // radius value.
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = GuiManager.StringTable.Get("ZonesNumbersAndSizesFilling");
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = GuiManager.StringTable.Get("ZonesNumbersAndSizesValue");

		}
       
        /// <summary>
        /// Cells without an RgBrush are read as transparent, so the result always has exactly
        /// RowCount entries.
        /// </summary>
        private RgBrush[] getGridBrushes()
        {
            var result = new RgBrush[fpSpread1_Sheet1.RowCount];
            for (int i = 0; i < result.Length; i++)
            {
                // The type test also fails for an empty cell, whose Value is null. For example,
                // with 3 rows where row 1 is empty, the result is [brush0, transparent, brush2].
                if (fpSpread1_Sheet1.Cells[i, 0].Value is RgBrush)
                {
                    result[i] = (RgBrush)fpSpread1_Sheet1.Cells[i, 0].Value;
                }
                else
                {
                    result[i] = new RgBrush(Color.Transparent);
                }
            }
            return result;
        }

        private void fpSpread1_Sheet1_CellChanged(object sender, FarPoint.Win.Spread.SheetViewEventArgs e)
        {
            if (_CellChanging)
            {
                return; // Rekursion nach internem _CellChanging vermeiden
            }

            try
            {
                _CellChanging = true;

                // Only whether the text parses matters here. ValidateStep parses the text again
                // when it stores the radii.
                double radius = 0.0;
                // Column 0 holds brushes and is assigned from code, which also raises CellChanged.
                // Those changes fall through here untouched.
                if (e.Column == 1) // Nur auf Spalte 1 reagieren
                {
                    // A radius that does not parse is reset to 10.0. That assignment raises
                    // CellChanged again, which the _CellChanging guard ignores.
                    if (!double.TryParse(fpSpread1_Sheet1.Cells[e.Row, e.Column].Text, out radius))
                    {
                        fpSpread1_Sheet1.Cells[e.Row, e.Column].Value = 10.0;
                    }
                }
            }
            finally
            {
                // Clearing the guard in finally means a failed reset cannot leave every later edit
                // unchecked.
                _CellChanging = false;
            }
        }

		private void ChooseCircleRadius_ShowStep(object sender, ShowStepEventArgs e)
		{
			try 
			{
                #region Bei der Pro-Version können verschiedene Layer mit einzelnen Spalten als Clip-Layer verwendet werden ...
                // Only editions with the "Editor" feature get clip layers and column matching.
                // Otherwise the controls for them are hidden or disabled.
                if (FeatureManager.SupportsFeature("Editor"))
                {
                    // The clip layer list is rebuilt on each show, so it follows the layers of the
                    // map active at that moment.
                    this.FillClipLayer();
                    cbClipLayer.Visible = true;
                    // Setting the clip layer raises Handle_cbClipLayer_SelectedIndexChanged, which
                    // refills cbClipColumns and reselects the saved clip column.
                    if (_CreateCircleHandler.ClipLayer != null)
                    {
                        cbClipLayer.SelectedItem = _CreateCircleHandler.ClipLayer;
                    }
                    else
                    {
                        cbClipLayer.SelectedIndex = 0;
                    }
                    // Every column of the location layer is offered, with no type filter.
                    cbLocationColumns.Items.Clear();
                    foreach (Column column in _CreateCircleHandler.LocationLayer.Columns)
                    {
                        cbLocationColumns.Items.Add(column);
                    }
                    // The saved location column is kept only if the layer still holds it.
                    // Otherwise the first column is picked, if there is one.
                    if ((_CreateCircleHandler.LocationColumn != null) && cbLocationColumns.Items.Contains(_CreateCircleHandler.LocationColumn))
                    {
                        cbLocationColumns.SelectedItem = _CreateCircleHandler.LocationColumn;
                    }
                    else if (cbLocationColumns.Items.Count > 0)
                    {
                        cbLocationColumns.SelectedIndex = 0;
                    }
                    // Column clipping is restored only if the saved clip column belongs to the
                    // clip layer now selected. This must come after the clip layer is set, because
                    // that selection change forces rbPosition back on.
                    if ((_CreateCircleHandler.ClipColumn != null) && (_CreateCircleHandler.ClipColumn.Layer == cbClipLayer.SelectedItem))
                    {
                        rbColumns.Checked = true;
                    }
                    else
                    {
                        rbPosition.Checked = true;
                    }
                }
                else
                #endregion
                #region oder in der Viewer-Version ohne Clipping und ohne Auswahl der anzuschmiegenden Spalte.
                {
                    // The single "no clipping" entry sits at index 0, so ValidateStep stores a
                    // null clip layer.
                    this.cbClipLayer.Items.Clear();
                    this.cbClipLayer.Items.Add(GuiManager.StringTable.Get("ZonesNoClipping"));
                    this.cbClipLayer.SelectedIndex = 0;
                    this.cbClipLayer.Enabled = false;
                    this.label6.Enabled = false;
                    this.label1.Visible = false;
                    this.label2.Visible = false;
                    this.cbLocationColumns.Visible = false;
                    this.cbClipColumns.Visible = false;
                    this.rbColumns.Visible = false;
                    this.rbPosition.Visible = false;
                }
                #endregion
                // The radius caption gets the long distance unit from the application's display
                // settings.
                this.label3.Text = GuiManager.StringTable.Get("CreateCircleWizardRadiusText", new object[] { GuiTools.GetLongDistanceUnitString(_CreateCircleHandler.LocationLayer.Application.Settings.DistanceDisplayUnits) });

                // The grid is built only on the first show. Later shows keep the rows, brushes and
                // radii the user has edited.
                if (!_Initialized)
                { // Ansonsten werden bisherige Werte gelöscht
                    // Called directly with null EventArgs, which that handler never reads. If
                    // comboBox2's text does not parse yet, the handler selects entry 0, and that
                    // selection change builds the grid.
                    this.comboBox2_SelectedIndexChanged(this, null);
                    _Initialized = true;
                }

                // The column list is rebuilt on every show, so it matches the location layer's
                // current columns.
                dragCheckedListBox1.Items.Clear();
                // Saved keys come first, checked and in their saved order. Keys no longer in the
                // location layer are dropped. The checked order later sets the order of
                // ZoneBoundsColumnKeys and of the brushes.
                if (_CreateCircleHandler.ZoneBoundsColumnKeys != null)
                {
                    foreach (String key in _CreateCircleHandler.ZoneBoundsColumnKeys)
                    {
                        Column c = _CreateCircleHandler.LocationLayer.Columns[key];
                        if (c != null) dragCheckedListBox1.Items.Add(c, true);
                    }
                }
                // The remaining non-text columns are appended unchecked, skipping any already
                // listed as saved keys.
                foreach (Column col in _CreateCircleHandler.LocationLayer.Columns)
                    if (col.Type != SymeLor.GeoMarketing.Api.LayerColumnType.LayerItemGeometryType_Polygon)
                    {
                        // Example: with saved keys B and A, and layer columns A, B and C (none of
                        // them polygons), the list reads B checked, A checked, C unchecked.
                        if (_CreateCircleHandler.ZoneBoundsColumnKeys == null || Array.IndexOf(_CreateCircleHandler.ZoneBoundsColumnKeys, col.Key) < 0)
                            dragCheckedListBox1.Items.Add(col, false);
                    }

                if (_CreateCircleHandler.UseZoneBoundsColumns)
                {
                    // Selecting index 1 shows the column panel through
                    // cbSizeMode_SelectedIndexChanged. The preview is sized to one colour per
                    // checked column.
                    this.cbSizeMode.SelectedIndex = 1;
                    colorCombinationColumns.SetDisplayColorCount(dragCheckedListBox1.CheckedItems.Count);
                }
                else this.cbSizeMode.SelectedIndex = 0;
			} 
			catch (Exception ex)
			{
				// On failure the error is reported, and the page may be left partly filled.
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void ChooseCircleRadius_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try 
			{
                // Column mode needs at least one checked column, or there is nothing to size the
                // circles by.
                if (this.cbSizeMode.SelectedIndex == 1 && dragCheckedListBox1.CheckedItems.Count == 0)
                {
                    // Cancelling keeps the wizard on this page until a column is checked.
                    GuiMessages.ShowError(GuiManager.StringTable.Get("ZoneWizardNoColumnSelected"));
                    e.Cancel = true;
                    return;
                }
                // Size mode 0 takes radii and brushes from the grid. Mode 1 takes radii from the
                // checked columns.
                if (this.cbSizeMode.SelectedIndex == 0)
                {
                    _CreateCircleHandler.UseZoneBoundsColumns = false;
                    // One brush per grid row, so brush i pairs with the radius of row i stored
                    // further down.
                    var brushes = new RgBrush[fpSpread1_Sheet1.RowCount];
                    for (int i = 0; i < brushes.Length; i++)
                    {
                        brushes[i] = (RgBrush)fpSpread1_Sheet1.Cells[i, 0].Value;
                    }
                    _CreateCircleHandler.Brushes = brushes;
                }
                else
                {
                    // The brush count equals the checked column count, so brush i pairs with
                    // Keys[i].
                    _CreateCircleHandler.Brushes = colorCombinationColumns.GetSelectedBrushes(dragCheckedListBox1.CheckedItems.Count);
                    _CreateCircleHandler.UseZoneBoundsColumns = true;

                    string[] Keys= new string[dragCheckedListBox1.CheckedItems.Count];
                    // CheckedItems follows the list's display order, which dragging can change, so
                    // the key order is the order the user sees.
                    for (int i = 0; i < Keys.Length; i++) Keys[i] = ((Column)dragCheckedListBox1.CheckedItems[i]).Key;
                    _CreateCircleHandler.ZoneBoundsColumnKeys = Keys;
                }

                // In column mode the stored radii, clip column and location column are left as
                // they were.
                if (!_CreateCircleHandler.UseZoneBoundsColumns)
                {
                    // Gitter der Radien im CreateCircleHandler speichern ...
                    ArrayList radiuses = new ArrayList();
                    for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
                    {
                        double r = 0.0;
                        // Radii that do not parse are stored as 0.
                        double.TryParse(fpSpread1_Sheet1.Cells[i, 1].Text, out r);
                        // Example: row texts "10", "abc" and "30" are stored as 10, 0 and 30. Each
                        // is added to the ArrayList as a boxed double.
                        radiuses.Add(r);
                    }
                    _CreateCircleHandler.Radiuses = radiuses;

                    if (rbColumns.Checked)
                    {
                        // The clip column and the location column are always set or cleared
                        // together.
                        _CreateCircleHandler.ClipColumn = (Column)this.cbClipColumns.SelectedItem;
                        _CreateCircleHandler.LocationColumn = (Column)this.cbLocationColumns.SelectedItem;
                    }
                    else
                    {
                        _CreateCircleHandler.ClipColumn = null;
                        _CreateCircleHandler.LocationColumn = null;
                    }
                }

                // Index 0 is always the "no clipping" entry, so only higher indices map to a
                // layer.
                if (cbClipLayer.SelectedIndex == 0)
                {
                    _CreateCircleHandler.ClipLayer = null;
                }
                else
                {
                    // Every item after index 0 is a Layer added by FillClipLayer, so this cast
                    // holds for any index above 0.
                    _CreateCircleHandler.ClipLayer = (Layer)this.cbClipLayer.SelectedItem;
                }
			} 
			catch(Exception ex)
			{
                // Any failure cancels the step, so the wizard stays on this page.
                e.Cancel = true;
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// The column panel is shown only in column mode (index 1).
		/// </summary>
		private void cbSizeMode_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.pnlSizeByColumnValue.Visible = (this.cbSizeMode.SelectedIndex != 0);
		}

        /// <summary>
        /// Lists each GeoObjects layer of the active map once, even if several map layers show it.
        /// The "no clipping" entry goes first, so index 0 never holds a layer.
        /// </summary>
        private void FillClipLayer()
        {
            List<Layer> layerListe = new List<Layer>();
            // Example: if two map layers show the same layer L, the Contains check lists L only
            // once.
            foreach (MapLayer mapLayer in GuiComponentAccessor.Instance.ActivatedMap.MapLayers)
            {
                // Only layers of type GeoObjects qualify as clip layers.
                if (!layerListe.Contains(mapLayer.Layer) && mapLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.GeoObjects)
                {
                    layerListe.Add(mapLayer.Layer);
                }
            }

            this.cbClipLayer.Items.Clear();
            this.cbClipLayer.Items.Add(GuiManager.StringTable.Get("ZonesNoClipping"));
            this.cbClipLayer.Items.AddRange(layerListe.ToArray());
        }

        /// <summary>
        /// Wired to both radio buttons. The column pickers are usable only in column mode.
        /// </summary>
        private void Handle_rb_CheckedChanged(object sender, EventArgs e)
        {
            // rbPosition and rbColumns share one handler and both raise CheckedChanged when the
            // choice flips. Each call reads rbColumns.Checked, so the controls end up in the same
            // state either way.
            label1.Enabled = rbColumns.Checked; label2.Enabled = rbColumns.Checked;
            cbLocationColumns.Enabled = rbColumns.Checked; cbClipColumns.Enabled = rbColumns.Checked;
        }

        /// <summary>
        /// Clip-column mode is offered only when a real layer is chosen. Each layer change falls
        /// back to position mode and refills the clip columns from the new layer.
        /// </summary>
        private void Handle_cbClipLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With index 0 ("no clipping"), both radio buttons are disabled and position mode is
            // forced, so column mode cannot be chosen.
            this.rbColumns.Enabled = this.cbClipLayer.SelectedIndex > 0;
            this.rbPosition.Enabled = this.cbClipLayer.SelectedIndex > 0;
            // This raises Handle_rb_CheckedChanged, which disables the column pickers until
            // rbColumns is checked again.
            this.rbPosition.Checked = true;
            this.cbClipColumns.Items.Clear();
            if (this.cbClipLayer.SelectedIndex > 0)
            {
                foreach (Column column in ((Layer)this.cbClipLayer.SelectedItem).Columns)
                {
                    cbClipColumns.Items.Add(column);
                }
            }
            // Restores the saved clip column if the new layer has it, otherwise selects the first
            // column.
            if ((_CreateCircleHandler.ClipColumn != null) && cbClipColumns.Items.Contains(_CreateCircleHandler.ClipColumn))
            {
                cbClipColumns.SelectedItem = _CreateCircleHandler.ClipColumn;
            }
            else if (cbClipColumns.Items.Count > 0)
                {
                    cbClipColumns.SelectedIndex = 0;
                }
        }

        /// <summary>
        /// Rebuilds the grid with as many rows as the number in comboBox2, replacing every brush
        /// and radius. Radii step by numericUpDown1: with 3 rows and a value of 10 they are 10, 20
        /// and 30.
        /// </summary>
        private void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            int iRes = 1;
            // Text that does not parse selects the first list entry. That raises this handler
            // again with the entry's text.
            if (!int.TryParse(comboBox2.Text, out iRes))
            {
                comboBox2.SelectedIndex = 0;
                return;
            }
            // Changing RowCount adds or drops rows at the end. Every remaining row is then
            // overwritten below.
            this.fpSpread1_Sheet1.RowCount = iRes;
            // If no combination is selected yet, the first one is picked, so that
            // GetSelectedBrushes has something to return.
            if (cbColorCombinations.SelectedItem == null && cbColorCombinations.SelectedObject == null && cbColorCombinations.Items.Count > 0)
            {
                cbColorCombinations.SelectedIndex = 0;
            }

            // The colour combination is sized to the row count first, so the brush array covers
            // every row.
            cbColorCombinations.DisplayColorCount = iRes;
            var brushes = cbColorCombinations.GetSelectedBrushes();
            for (int i = 0; i < this.fpSpread1_Sheet1.RowCount; i++)
            {
                this.fpSpread1_Sheet1.Cells[i, 0].Value = brushes[i];
                // numericUpDown1 holds a decimal, cast to double here. Its designer maximum is
                // 10000, so 5 rows at that step end at 50000.
                fpSpread1_Sheet1.Cells[i, 1].Value = (i + 1) * (double)numericUpDown1.Value;
            }
            this.fpSpread1.Refresh();
        }

        /// <summary>
        /// Also applies a row count that was typed in but not picked from the list.
        /// </summary>
        private void comboBox2_Leave(object sender, EventArgs e)
        {
            // Leaving the combo rebuilds the grid even when the count did not change, and so
            // replaces any radii and brushes the user edited.
            comboBox2_SelectedIndexChanged(sender, e);
        }

        private void fpSpread1_CellClick(object sender, FarPoint.Win.Spread.CellClickEventArgs e)
        {
            try
            {           
                // Only the fill column opens the brush picker; the radius column is edited by
                // typing.
                if (e.Column != 0)
                {
                    return;
                }

                // Clicking the fill column's header reverses the colour order. The
                // SelectedColorsReverted handler then repaints the grid.
                if (e.ColumnHeader)
                {
                    this.cbColorCombinations.ReverseSelection();
                    return;
                }
            
                // setzt die Cell aktiv
                this.fpSpread1_Sheet1.ActiveColumnIndex = e.Column;
                this.fpSpread1_Sheet1.ActiveRowIndex = e.Row;

                // A null brush means the dialog was cancelled, and the cell is left as it was.
                RgBrush brush = Dialogs.PickBrush(this.ParentForm, this, (RgBrush)this.fpSpread1_Sheet1.Cells[e.Row,0].Value);
                if(brush != null)
                {
                    this.fpSpread1_Sheet1.Cells[e.Row, 0].Value = brush;
                    // Hands the edited set back to the combo box, so it reflects the hand-picked
                    // colours.
                    cbColorCombinations.SelectedObject = getGridBrushes();
                }
                // The grid is repainted even when the dialog was cancelled.
                fpSpread1.Refresh();
            }
            catch (Exception ex)
            {
                // Errors are reported, and the cell keeps its previous value.
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void label7_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// ItemCheck fires before the checked state changes, so CheckedItems still holds the old
        /// count. The new count is therefore one more when checking and one less when unchecking.
        /// </summary>
        private void dragCheckedListBox1_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Ignores a null event argument.
            if (e == null) return;
            if (e.NewValue == CheckState.Checked)
            {
                // Example: with 2 columns already checked, checking a third sets the preview to 3
                // colours, although CheckedItems still shows 2.
                colorCombinationColumns.SetDisplayColorCount(dragCheckedListBox1.CheckedItems.Count + 1);
            }
            else
            {
                colorCombinationColumns.SetDisplayColorCount(dragCheckedListBox1.CheckedItems.Count - 1);
            }
        }

        /// <summary>
        /// Designer layout. It wires the grid's CellChanged and CellClick, the ShowStep and
        /// ValidateStep handlers, and names the neighbouring steps. The fill column is locked so it
        /// cannot be typed into, and the value column is left editable.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CirclesChooseRadius));
            FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
            this.label3 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.pnlSizeByColumnValue = new System.Windows.Forms.Panel();
            this.colorCombinationColumns = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
            this.dragCheckedListBox1 = new DragCheckedListBox();
            this.label5 = new System.Windows.Forms.Label();
            this.cbSizeMode = new System.Windows.Forms.ComboBox();
            this.cbClipLayer = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.rbPosition = new System.Windows.Forms.RadioButton();
            this.rbColumns = new System.Windows.Forms.RadioButton();
            this.cbLocationColumns = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbClipColumns = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbColorCombinations = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
            this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
            this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.label11 = new System.Windows.Forms.Label();
            this.pnlSizeByColumnValue.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // pnlSizeByColumnValue
            // 
            this.pnlSizeByColumnValue.Controls.Add(this.colorCombinationColumns);
            this.pnlSizeByColumnValue.Controls.Add(this.dragCheckedListBox1);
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
            // dragCheckedListBox1
            // 
            resources.ApplyResources(this.dragCheckedListBox1, "dragCheckedListBox1");
            this.dragCheckedListBox1.Name = "dragCheckedListBox1";
            this.dragCheckedListBox1.SelectedIndex = -1;
            this.dragCheckedListBox1.SelectedValue = null;
            this.dragCheckedListBox1.SelectionMode = System.Windows.Forms.SelectionMode.One;
            this.dragCheckedListBox1.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.dragCheckedListBox1_ItemCheck);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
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
            // cbClipLayer
            // 
            this.cbClipLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbClipLayer.FormattingEnabled = true;
            resources.ApplyResources(this.cbClipLayer, "cbClipLayer");
            this.cbClipLayer.Name = "cbClipLayer";
            this.cbClipLayer.SelectedIndexChanged += new System.EventHandler(this.Handle_cbClipLayer_SelectedIndexChanged);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // rbPosition
            // 
            resources.ApplyResources(this.rbPosition, "rbPosition");
            this.rbPosition.Checked = true;
            this.rbPosition.Name = "rbPosition";
            this.rbPosition.TabStop = true;
            this.rbPosition.UseVisualStyleBackColor = true;
            this.rbPosition.CheckedChanged += new System.EventHandler(this.Handle_rb_CheckedChanged);
            // 
            // rbColumns
            // 
            resources.ApplyResources(this.rbColumns, "rbColumns");
            this.rbColumns.Name = "rbColumns";
            this.rbColumns.UseVisualStyleBackColor = true;
            this.rbColumns.CheckedChanged += new System.EventHandler(this.Handle_rb_CheckedChanged);
            // 
            // cbLocationColumns
            // 
            this.cbLocationColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbLocationColumns, "cbLocationColumns");
            this.cbLocationColumns.FormattingEnabled = true;
            this.cbLocationColumns.Name = "cbLocationColumns";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cbClipColumns
            // 
            this.cbClipColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbClipColumns, "cbClipColumns");
            this.cbClipColumns.FormattingEnabled = true;
            this.cbClipColumns.Name = "cbClipColumns";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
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
            // fpSpread1
            // 
            this.fpSpread1.About = "2.0.7.0";
            resources.ApplyResources(this.fpSpread1, "fpSpread1");
            this.fpSpread1.AutoClipboard = false;
            this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.EditModeReplace = true;
            this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
            this.fpSpread1.Name = "fpSpread1";
            this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.SelectionBlockOptions = FarPoint.Win.Spread.SelectionBlockOptions.Cells;
            this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpread1_Sheet1});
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
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            this.label7.Click += new System.EventHandler(this.label7_Click);
            // 
            // numericUpDown1
            // 
            resources.ApplyResources(this.numericUpDown1, "numericUpDown1");
            this.numericUpDown1.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // CirclesChooseRadius
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlSizeByColumnValue);
            this.Controls.Add(this.numericUpDown1);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.cbColorCombinations);
            this.Controls.Add(this.fpSpread1);
            this.Controls.Add(this.comboBox2);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.cbClipColumns);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbLocationColumns);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.rbColumns);
            this.Controls.Add(this.rbPosition);
            this.Controls.Add(this.cbClipLayer);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.cbSizeMode);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Name = "CirclesChooseRadius";
            this.NextStep = "ChooseCircleData";
            this.PreviousStep = "CirclesStart";
            this.StepDescription = "Geben Sie die Radien an. Sie können die Werte in eine Spalte des neu erzeugten Kreise-Layers eintragen.";
            this.StepTitle = "Mit welchen Radien sollen Kreise erzeugt werden?";
            this.ShowStep += new ShowStepEventHandler(this.ChooseCircleRadius_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ChooseCircleRadius_ValidateStep);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.cbSizeMode, 0);
            this.Controls.SetChildIndex(this.label6, 0);
            this.Controls.SetChildIndex(this.cbClipLayer, 0);
            this.Controls.SetChildIndex(this.rbPosition, 0);
            this.Controls.SetChildIndex(this.rbColumns, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.cbLocationColumns, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.cbClipColumns, 0);
            this.Controls.SetChildIndex(this.label7, 0);
            this.Controls.SetChildIndex(this.comboBox2, 0);
            this.Controls.SetChildIndex(this.fpSpread1, 0);
            this.Controls.SetChildIndex(this.cbColorCombinations, 0);
            this.Controls.SetChildIndex(this.label11, 0);
            this.Controls.SetChildIndex(this.numericUpDown1, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.pnlSizeByColumnValue, 0);
            this.pnlSizeByColumnValue.ResumeLayout(false);
            this.pnlSizeByColumnValue.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    }
}
