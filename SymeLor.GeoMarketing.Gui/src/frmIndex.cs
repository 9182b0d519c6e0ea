/*
 * A modal dialog that writes an index formula, built from a data column and a base column, into a
 * new or existing column of a layer and sets that column to calculate automatically. Initialize
 * fills the layer list from the activated map or the activated layer table, and picking a layer
 * fills the three column lists. Preview and OK both run Execute. When a map is activated, Execute
 * also styles the layer in eight classes coloured from the chosen palette. Execute records the
 * changed layer and layout, so the next run, a change of layer or a Cancel first reverts them
 * through Undo.
 */
namespace SymeLor.GeoMarketing.Gui
{
    using SymeLor.GeoMarketing.Api;
    using LayerType = SymeLor.GeoMarketing.Api.LayerType;
    using SymeLor.GeoMarketing.RegioControls;
    using SymeLor.GeoMarketing.Shared;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Must be given its lists through Initialize before it is shown; until then the layer list is
    /// empty.
    /// </summary>
    public class frmIndex : DefaultModalFormBase
    {
        private ColorCombinations.ColorCombinationComboBox colorCombinationComboBox1;
        private ComboBox cbBaseColumn;
        private ComboBox cbDataColumn;
        private ComboBox cbLayers;
        private ComboBox cbRangeType;
        private ComboBox cbTarget;
        private IContainer components;
        /// <summary>
        /// True once Execute has written a formula, so a later Preview or OK reverts that result
        /// before applying a new one instead of stacking changes.
        /// </summary>
        private bool _Undo;
        /// <summary>
        /// Layer whose transaction Execute committed; Undo reverts it and clears the field, so each
        /// change is undone at most once.
        /// </summary>
        private Layer _UndoLayer;
        /// <summary>
        /// Map layout styled by the last successful run; it stays null when only the column was
        /// changed, so Undo touches the layout only when styling was applied.
        /// </summary>
        private Layout _UndoLayout;
        private Button btnCancel;
        private Button btnOK;
        private Button btnPreview;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private TextBox tbColName;

        /// <summary>
        /// InitStrings must run after InitializeComponent because it fills the range-type combo
        /// that the designer code creates.
        /// </summary>
        public frmIndex()
        {
            this.InitializeComponent();
            this.InitStrings();
            base.HelpTopic = "index_berechnen.htm";
        }

        /// <summary>
        /// Entry 0 of cbTarget is the "new column" text rather than a Column, so only an index
        /// above 0 names an existing target. The check passes when base and data differ and an
        /// existing target is neither of them. For example, choosing column A as both data and
        /// target fails, because the formula would then be written into a column it reads.
        /// </summary>
        private bool CheckColumns()
        {
            Column selectedItem = null;
            if (this.cbTarget.SelectedIndex > 0)
            {
                selectedItem = (Column) this.cbTarget.SelectedItem;
            }
            Column baseColumn = (Column) this.cbBaseColumn.SelectedItem;
            Column dataColumn = (Column) this.cbDataColumn.SelectedItem;
            return ((baseColumn != dataColumn) && ((selectedItem == null) || ((baseColumn != selectedItem) && (dataColumn != selectedItem))));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns false on any failure. The caller then shows a generic formula error, including
        /// after the column check has already shown its own message.
        /// </summary>
        private bool Execute()
        {
            if (!this.CheckColumns())
            {
                GuiMessages.ShowError(GuiManager.StringTable.Get("IndexCircularReference"));
                return false;
            }
            Map activatedMap = GuiComponentAccessor.Instance.ActivatedMap;
            if (activatedMap != null)
            {
                // Layout redrawing is switched off while the column and styling change, and the
                // outer finally turns it back on and redraws once, even when a step fails.
                GuiComponentAccessor.Instance.ActivatedLayoutControl.RefreshEnabled = false;
            }
            try
            {
                Column resultColumn = null;

                if (this._Undo)
                {
                    // Reverts the previous Preview so that this run starts from the unmodified
                    // layer and layout.
                    this.Undo();
                }

                Map map;
                try
                {
                    ((Layer)this.cbLayers.SelectedItem).StartTransaction("tbCalculateIndex_ToolTip");
                    if (this.cbTarget.SelectedIndex > 0)
                    {
                        resultColumn = (Column)this.cbTarget.SelectedItem;
                    }
                    else
                    {
                        // Appends a floating-point column named from the text box; creating it
                        // inside the transaction lets a rollback remove it again.
                        resultColumn = ((Layer)this.cbLayers.SelectedItem).InsertColumn(this.tbColName.Text, LayerColumnType.FloatingPoint, -1, 0);
                    }
                    string formula = this.GetFormula();
                    string exceptionMessage = "";
                    int exceptionPosition = 0;
                    // An invalid formula is rolled back and all undo state is cleared, since
                    // nothing is left to revert.
                    if (!resultColumn.CheckFormula(formula, out exceptionMessage, out exceptionPosition))
                    {
                        ((Layer)this.cbLayers.SelectedItem).RollbackTransaction();
                        this._Undo = false;
                        this._UndoLayer = null;
                        this._UndoLayout = null;
                        return false;
                    }
                    resultColumn.FormulaString = formula;
                    resultColumn.CalculationMode = ColumnCalculationMode.AutoCalculate;
                    this._Undo = true;
                    this._UndoLayer = resultColumn.Layer;
                    this._UndoLayout = null;
                }
                catch (Exception exception)
                {
                    GuiComponentAccessor.HandleUnexpectedException(this, exception);
                    ((Layer)this.cbLayers.SelectedItem).RollbackTransaction();
                    this._Undo = false;
                    this._UndoLayer = null;
                    this._UndoLayout = null;
                    return false;
                }
                finally
                {
                    ((Layer)this.cbLayers.SelectedItem).CommitTransaction();
                }
                if (activatedMap == null)
                {
                    return true;
                }
                // The map is read again from the accessor; the earlier value only decided whether
                // styling and refresh take place.
                map = GuiComponentAccessor.Instance.ActivatedMap;
                try
                {
                    map.Layout.StartTransaction("tbCalculateIndex_ToolTip");
                    // Styles the first map layer that shows the selected layer.
                    MapLayer layer = map.FindFirstLayer((Layer)this.cbLayers.SelectedItem);
                    SimplePresentationDescription spDesc = new SimplePresentationDescription();
                    // Eight empty ranges are created here and passed to CreateRanges to be filled.
                    // The palette below is also asked for eight brushes, because the loop indexes
                    // both arrays by the same j.
                    Range[] ranges = new Range[8];
                    for (int i = 0; i < ranges.Length; i++)
                    {
                        ranges[i] = new Range();
                    }
                    RgBrush[] brushes = null;
                    object colorCombination = this.colorCombinationComboBox1.GetSelectedColorCombi();
                    if (colorCombination is RgColorRamp)
                    {
                        brushes = ((RgColorRamp) colorCombination).GetBrushes(8);
                    }
                    else
                    {
                        brushes = ((RgColorCombination) colorCombination).GetBrushes(8);
                    }
                    // The bounds come from the result column, using the class mode picked in
                    // cbRangeType and equal-count bounds, which spDesc repeats below.
                    resultColumn.Layer.CreateRanges(resultColumn.Key, this.GetRangeCalcMode(), RangeBoundsMode.EqualCount, ranges);
                    for (int j = 0; j < ranges.Length; j++)
                    {
                        ranges[j].Brush = brushes[j];
                        ranges[j].Symbol = new RgSymbol(brushes[j].ForeColor);
                        ranges[j].Symbol.Size = 5f;
                        ranges[j].Pen = new RgPen(brushes[j].ForeColor);
                    }
                    spDesc.Ranges = ranges;
                    spDesc.ColumnKey = resultColumn.Key;
                    spDesc.UseDefaultLegendText = true;
                    spDesc.RangeBoundsMode = RangeBoundsMode.EqualCount;
                    // Symbol layers get their symbol presentation, and every other layer type gets
                    // the simple presentation, built from the same ranges.
                    if (layer.Layer.Type == LayerType.Symbol)
                    {
                        layer.Presentations.Symbol.Initialize(spDesc, new AttributeSizingInfo(AttributeSizingMode.UseCustomValueRange, 0f, 0f));
                        layer.Presentations.Symbol.Activate();
                    }
                    else
                    {
                        layer.Presentations.Simple.Initialize(spDesc, new AttributeSizingInfo(AttributeSizingMode.UseCustomValueRange, 0f, 0f));
                        layer.Presentations.Simple.Activate();
                    }
                    this._UndoLayout = map.Layout;
                }
                catch (Exception exception1)
                {
                    // At this point _UndoLayout is still null, so Undo only reverts the column
                    // change from the first transaction.
                    map.Layout.RollbackTransaction();
                    this.Undo();
                    GuiComponentAccessor.HandleUnexpectedException(this, exception1);
                    return false;
                }
                finally
                {
                    map.Layout.CommitTransaction();
                }
            }
            finally
            {
                if (activatedMap != null)
                {
                    GuiComponentAccessor.Instance.ActivatedLayoutControl.RefreshEnabled = true;
                    GuiComponentAccessor.Instance.ActivatedLayoutControl.RefreshLayout();
                }
            }
            return true;
        }

        /// <summary>
        /// The result has the form dataCode.INDEX(baseCode), where each code is what
        /// Tools.ColumnIndexToCode returns for that column's Index.
        /// </summary>
        private string GetFormula()
        {
            Column selectedItem = (Column) this.cbBaseColumn.SelectedItem;
            return Tools.ColumnIndexToCode(((Column) this.cbDataColumn.SelectedItem).Index) + ".INDEX(" + Tools.ColumnIndexToCode(selectedItem.Index) + ")";
        }

        /// <summary>
        /// The cases follow the order in which InitStrings adds the items. No selection (-1) or any
        /// other index falls back to EqualNumber.
        /// </summary>
        private RangeCalcMode GetRangeCalcMode()
        {
            switch (this.cbRangeType.SelectedIndex)
            {
                case 0:
                    return RangeCalcMode.EqualDistance;

                case 1:
                    return RangeCalcMode.EqualNumber;

                case 2:
                    return RangeCalcMode.Natural;

                case 3:
                    return RangeCalcMode.Statistical;

                case 4:
                    return RangeCalcMode.Logarithmic;
            }
            return RangeCalcMode.EqualNumber;
        }

        /// <summary>
        /// Shared by the base and data combos. OK needs both columns; Preview also needs an
        /// activated map because it exists to show styling.
        /// </summary>
        private void Handle_SelectedIndexChanged(object sender, EventArgs e)
        {
            if ((this.cbBaseColumn.SelectedItem == null) || (this.cbDataColumn.SelectedItem == null))
            {
                this.btnOK.Enabled = false;
                this.btnPreview.Enabled = false;
            }
            else
            {
                this.btnOK.Enabled = true;
                this.btnPreview.Enabled = GuiComponentAccessor.Instance.ActivatedMap != null;
            }
        }

        /// <summary>
        /// Designer layout. cbLayers is sorted, btnCancel carries DialogResult.Cancel, and btnOK
        /// has no DialogResult, so btnOK_Click decides when the dialog closes.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmIndex));
            this.label1 = new Label();
            this.cbLayers = new ComboBox();
            this.btnCancel = new Button();
            this.btnOK = new Button();
            this.cbBaseColumn = new ComboBox();
            this.label2 = new Label();
            this.label3 = new Label();
            this.cbRangeType = new ComboBox();
            this.label4 = new Label();
            this.tbColName = new TextBox();
            this.cbTarget = new ComboBox();
            this.label5 = new Label();
            this.btnPreview = new Button();
            this.colorCombinationComboBox1 = new ColorCombinations.ColorCombinationComboBox();
            this.cbDataColumn = new ComboBox();
            this.label6 = new Label();
            base.SuspendLayout();
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.cbLayers.BackColor = Color.White;
            this.cbLayers.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbLayers.FormattingEnabled = true;
            resources.ApplyResources(this.cbLayers, "cbLayers");
            this.cbLayers.Name = "cbLayers";
            this.cbLayers.Sorted = true;
            this.cbLayers.SelectedIndexChanged += new EventHandler(this.cbLayers_SelectedIndexChanged);
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.cbBaseColumn.BackColor = Color.White;
            this.cbBaseColumn.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbBaseColumn.FormattingEnabled = true;
            resources.ApplyResources(this.cbBaseColumn, "cbBaseColumn");
            this.cbBaseColumn.Name = "cbBaseColumn";
            this.cbBaseColumn.SelectedIndexChanged += new EventHandler(this.Handle_SelectedIndexChanged);
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            resources.ApplyResources(this.cbRangeType, "cbRangeType");
            this.cbRangeType.BackColor = Color.White;
            this.cbRangeType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbRangeType.FormattingEnabled = true;
            this.cbRangeType.Name = "cbRangeType";
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            resources.ApplyResources(this.tbColName, "tbColName");
            this.tbColName.Name = "tbColName";
            resources.ApplyResources(this.cbTarget, "cbTarget");
            this.cbTarget.BackColor = Color.White;
            this.cbTarget.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbTarget.FormattingEnabled = true;
            this.cbTarget.Name = "cbTarget";
            this.cbTarget.SelectedIndexChanged += new EventHandler(this.cbTarget_SelectedIndexChanged);
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            resources.ApplyResources(this.btnPreview, "btnPreview");
            this.btnPreview.Name = "btnPreview";
            this.btnPreview.Click += new EventHandler(this.btnPreview_Click);
            this.colorCombinationComboBox1.AddToPaletteEntryAvailable = true;
            resources.ApplyResources(this.colorCombinationComboBox1, "colorCombinationComboBox1");
            this.colorCombinationComboBox1.DisplayColorCount = 0;
            this.colorCombinationComboBox1.DisplayMode = ColorCombinations.ColorCombinationComboBox.ListMode.All;
            this.colorCombinationComboBox1.DrawMode = DrawMode.OwnerDrawVariable;
            this.colorCombinationComboBox1.FormattingEnabled = true;
            this.colorCombinationComboBox1.Name = "colorCombinationComboBox1";
            this.colorCombinationComboBox1.SelectedItem = null;
            this.colorCombinationComboBox1.SelectedObject = null;
            this.cbDataColumn.BackColor = Color.White;
            this.cbDataColumn.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbDataColumn.FormattingEnabled = true;
            resources.ApplyResources(this.cbDataColumn, "cbDataColumn");
            this.cbDataColumn.Name = "cbDataColumn";
            this.cbDataColumn.SelectedIndexChanged += new EventHandler(this.Handle_SelectedIndexChanged);
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            resources.ApplyResources(this, "$this");
            base.Controls.Add(this.cbDataColumn);
            base.Controls.Add(this.label6);
            base.Controls.Add(this.colorCombinationComboBox1);
            base.Controls.Add(this.btnPreview);
            base.Controls.Add(this.label5);
            base.Controls.Add(this.cbTarget);
            base.Controls.Add(this.tbColName);
            base.Controls.Add(this.label4);
            base.Controls.Add(this.cbRangeType);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.cbBaseColumn);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.btnCancel);
            base.Controls.Add(this.btnOK);
            base.Controls.Add(this.cbLayers);
            base.Controls.Add(this.label1);
            base.Name = "frmIndex";
            this.FormClosing += new FormClosingEventHandler(this.frmIndex_FormClosing);
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Item order must match the switch in GetRangeCalcMode; selecting index 0 makes
        /// EqualDistance the default.
        /// </summary>
        private void InitStrings()
        {
            this.cbRangeType.Items.Clear();
            this.cbRangeType.Items.Add(GuiManager.StringTable.Get("BtnEqual"));
            this.cbRangeType.Items.Add(GuiManager.StringTable.Get("BtnUniformly"));
            this.cbRangeType.Items.Add(GuiManager.StringTable.Get("BtnNatural"));
            this.cbRangeType.Items.Add(GuiManager.StringTable.Get("BtnStatistical"));
            this.cbRangeType.Items.Add(GuiManager.StringTable.Get("BtnLogarithmic"));
            this.cbRangeType.SelectedIndex = 0;
        }

        /// <summary>
        /// Without a map or a suitable layer table, the layer list stays empty and no columns are
        /// offered.
        /// </summary>
        public void Initialize()
        {
            this.cbLayers.Items.Clear();
            if (GuiComponentAccessor.Instance.ActivatedMap != null)
            {
                foreach (MapLayer layer in GuiComponentAccessor.Instance.ActivatedMap.ElementRoot.GetChildMapLayers())
                {
                    // Range and Unknown layers are skipped. A layer shown by several map layers is
                    // added only once.
                    if (((layer.Layer.Type != LayerType.Range) && (layer.Layer.Type != LayerType.Unknown)) && !this.cbLayers.Items.Contains(layer.Layer))
                    {
                        this.cbLayers.Items.Add(layer.Layer);
                    }
                }
                if ((GuiComponentAccessor.Instance.ActivatedWorkLayer != null) && this.cbLayers.Items.Contains(GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer))
                {
                    // Selecting a layer fires cbLayers_SelectedIndexChanged, which fills the
                    // column lists.
                    this.cbLayers.SelectedItem = GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer;
                }
                else if (this.cbLayers.Items.Count > 0)
                {
                    this.cbLayers.SelectedIndex = 0;
                }
                // Shows eight colours per palette, matching the eight classes Execute builds.
                this.colorCombinationComboBox1.DisplayColorCount = 8;
                this.colorCombinationComboBox1.SelectedIndex = 0;
            }
            else if ((GuiComponentAccessor.Instance.ActivatedLayerTable != null) && (GuiComponentAccessor.Instance.ActivatedLayerTable.Type != LayerType.Range))
            {
                // With only a layer table and no map there is nothing to style, so the class and
                // palette controls and Preview are disabled and only the column is computed.
                this.cbLayers.Items.Add(GuiComponentAccessor.Instance.ActivatedLayerTable);
                this.cbLayers.SelectedIndex = 0;
                this.label3.Enabled = false;
                this.cbRangeType.Enabled = false;
                this.colorCombinationComboBox1.Enabled = false;
                this.btnPreview.Enabled = false;
            }
        }

        private void cbLayers_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Reverts any Preview on the previously selected layer before its columns leave the
            // lists.
            this.Undo();
            if ((this.cbLayers.SelectedItem != null) && (this.cbLayers.SelectedItem is Layer))
            {
                Layer item = (Layer)this.cbLayers.SelectedItem;
                List<Column> list = new List<Column>();
                foreach (Column column in item.Columns)
                {
                    // ID columns are never offered as target, base or data.
                    if (!column.IsIdColumn)
                    {
                        list.Add(column);
                    }
                }
                this.cbTarget.Items.Clear();
                this.cbBaseColumn.Items.Clear();
                this.cbDataColumn.Items.Clear();
                // This placeholder shifts cbTarget by one against the other two lists, which is
                // why index 0 means "new column" elsewhere.
                this.cbTarget.Items.Add(GuiManager.StringTable.Get("str_DefNewColumnTitle"));
                this.tbColName.Text = GuiManager.StringTable.Get("str_DefNewIndexColumnTitle");
                for (int i = 0; i < list.Count; i++)
                {
                    this.cbTarget.Items.Add(list[i]);
                    this.cbBaseColumn.Items.Add(list[i]);
                    this.cbDataColumn.Items.Add(list[i]);
                }
                // Selecting the placeholder enables the name box. The cleared base and data lists
                // have no selection, so the next call disables OK and Preview until both columns
                // are chosen.
                this.cbTarget.SelectedIndex = 0;
                this.Handle_SelectedIndexChanged(this, EventArgs.Empty);
            }
        }

        private void cbTarget_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A name is only needed when a new column is to be created.
            if (this.cbTarget.SelectedIndex == 0)
            {
                this.tbColName.Enabled = true;
            }
            else
            {
                this.tbColName.Enabled = false;
            }
        }

        private void frmIndex_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancel discards the committed Preview changes; after OK they are kept.
            if (base.DialogResult == DialogResult.Cancel)
            {
                this.Undo();
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!this.Execute())
            {
                GuiMessages.ShowError(GuiManager.StringTable.Get("PivotFormulaInvalid"));
            }
            else
            {
                // OK closes the dialog only once the column is made; after a failure it stays
                // open (a DialogResult on the button closed it before this handler ran).
                this.DialogResult = DialogResult.OK;
            }
        }

        private void btnPreview_Click(object sender, EventArgs e)
        {
            if (!this.Execute())
            {
                GuiMessages.ShowError(GuiManager.StringTable.Get("PivotFormulaInvalid"));
            }
        }

        /// <summary>
        /// The layer is reverted before the layout. Each field is cleared after its revert, so
        /// repeated calls do nothing.
        /// </summary>
        private void Undo()
        {
            if (this._UndoLayer != null)
            {
                this._UndoLayer.Undo();
                this._UndoLayer = null;
            }
            if (this._UndoLayout != null)
            {
                this._UndoLayout.Undo();
                this._UndoLayout = null;
            }
        }
    }
}
