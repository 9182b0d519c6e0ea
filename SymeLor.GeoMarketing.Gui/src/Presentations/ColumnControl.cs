/*
 * A user control for picking which layer columns a presentation shows. init fills the left list
 * with the layer's unloaded GeoPoint and DynamicGE columns. The add button moves the selected ones
 * into categoryControl1, and categoryControl1_CategoryRemoved puts removed ones back. Each chosen
 * column gets a colour from the palette selected in cbColorCombinations. Most changes end in
 * fireColumnsChanged, which can recompute the units-per-cube text, syncs the palette with the
 * current categories and raises ColumnsChanged. Two flags control that path:
 * _columnsChangedEventEnabled can suppress the event, and _Initialize makes the category and
 * palette handlers skip their work while a column is being added.
 */
using System;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Globalization;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.ColorCombinations;

namespace SymeLor.GeoMarketing.Gui.Presentations {
    internal class ColumnControl : System.Windows.Forms.UserControl 
    {
        #region variables
        /// <summary>
        /// Each item has three sub-items in a fixed order: display name, column key, and the
        /// load-order position as text. The Categories setter, addColumn and
        /// categoryControl1_CategoryRemoved all index SubItems[1] and SubItems[2] by that order.
        /// </summary>
        private System.Windows.Forms.ListView lvAvailable;
        private CategoryControl categoryControl1;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.Button btnRemoveSelected;
        private System.Windows.Forms.Button btnAddSelected;
        private System.Windows.Forms.Panel pnlScale;
        private System.Windows.Forms.ComboBox cbScaleMode;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Localized labels that are added to cbScaleMode in this order, so indices 0, 1 and 2
        /// match ABSOLUTE, RELATIVE and ABSOLUTERELATIVE. CompareType relies on both the text and
        /// this order.
        /// </summary>
        private string ABSOLUTE = GuiManager.StringTable.Get("ChartScale_Absolut");
        private string RELATIVE = GuiManager.StringTable.Get("ChartScale_Relative");
        private string ABSOLUTERELATIVE = GuiManager.StringTable.Get("ChartScale_AbsolutRelative");

        private Panel pnlCount;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// Set by init. fireColumnsChanged reads its unloaded columns whenever only the count panel
        /// is visible, so init has to run before columns are added in that mode.
        /// </summary>
        private Layer _Layer = null;
        private ToolTip toolTip1;
        private TextBox tbSquareValue;
        private ColorCombinationComboBox cbColorCombinations;
        /// <summary>
        /// Any value of zero or less means no limit, because btnAddSelected_Click checks the limit
        /// only when the value is positive.
        /// </summary>
        private int _AllowedColumnCount = -1;
        /// <summary>
        /// True only inside addColumn. While it is set, categoryControl1_CategoriesChanged and
        /// colorCombinationChanged return early, so the single fireColumnsChanged at the end of
        /// addColumn handles the change.
        /// </summary>
        private bool _Initialize = false;
        #endregion

        /// <summary>
        /// When false, fireColumnsChanged still updates the text box and the palette but does not
        /// raise ColumnsChanged.
        /// </summary>
        private bool _columnsChangedEventEnabled = true;
        public event EventHandler ColumnsChanged;
        public event EventHandler ScaleOptionChanged;
        public event EventHandler CubeValueChanged;

        /// <summary>
        /// The next four properties hold no state of their own; each one reads straight from
        /// categoryControl1.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RgBrush[] Brushes
        {
            get
            {
                return categoryControl1.Brushes;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RgSymbol[] Symbols
        {
            get
            {
                return categoryControl1.Symbols;
            }
        }

        public string[] Keys
        {
            get
            {
                return categoryControl1.Keys;
            }
        }

        public string[] Names
        {
            get
            {
                return categoryControl1.Names;
            }
        }

        /// <summary>
        /// Anzahl der erlaubten zu darstellenden Spalten
        /// </summary>
        public int AllowedColumnCount
        {
            get
            {
                return _AllowedColumnCount;
            }
            set
            {
                _AllowedColumnCount = value;
            }
        }

        #region Constructor & Intialisation
        public ColumnControl()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // The comparer is given column index 2, the sub-item that holds the load-order
            // position. A column put back into the list is therefore ordered by that number rather
            // than added at the end.
            lvAvailable.ListViewItemSorter = new ListViewItemComparer(2);

            this.SizeChanged += new EventHandler(handle_ColumnControl_SizeChanged);
            cbColorCombinations.SelectionChangeCommitted += new EventHandler(handle_cbColorCombinations_SelectionChangeCommitted);
            cbColorCombinations.SelectedColorsReverted += new EventHandler(handle_cbColorCombinations_SelectedColorsReverted);
        }

        /// <summary>
        /// Keeps both buttons centred horizontally and splits the rest of the width around them.
        /// For example, with Width 400 and a 40 px button, the button's left edge is 180. The list
        /// then ends 5 px before 180, and the category control and palette start at the button's
        /// right edge plus 5 and run to 2 px short of the control's right edge.
        /// </summary>
        private void handle_ColumnControl_SizeChanged(object sender, EventArgs e)
        {
            btnAddSelected.Location = new Point(Width / 2 - btnAddSelected.Width / 2, btnAddSelected.Top);
            btnRemoveSelected.Location = new Point(Width / 2 - btnRemoveSelected.Width / 2, btnRemoveSelected.Top);
            lvAvailable.Size = new Size(btnAddSelected.Left - lvAvailable.Left - 5, lvAvailable.Height);
            categoryControl1.Location = new Point(btnAddSelected.Right + 5, categoryControl1.Top);
            categoryControl1.Size = new Size(Width - categoryControl1.Left - 2, categoryControl1.Height);
            cbColorCombinations.Location = new Point(categoryControl1.Left, cbColorCombinations.Top);
            cbColorCombinations.Size = new Size(categoryControl1.Width, cbColorCombinations.Height);
        
        }

        public bool ShowScaleOptions
        {
            get
            {
                return pnlScale.Visible;
            }
            set
            {
                pnlScale.Visible = value;
            }
        }

        /// <summary>
        /// The combination of this panel and the scale panel decides whether fireColumnsChanged
        /// recomputes the square value: it does so only when the count panel is visible and the
        /// scale panel is hidden.
        /// </summary>
        public bool ShowCountOptions
        {
            get
            {
                return pnlCount.Visible;
            }
            set
            {
                pnlCount.Visible = value;
            }
        }

        /// <summary>
        /// Gibt den Fokus an die Einstellungen für die Legende (Erklärung der GE-Anzahl)
        /// </summary>
        public void SetFocusToCountOptions()
        {
            if (pnlCount.Visible)
            {
                tbSquareValue.Focus();
            }
        }

        /// <summary>
        /// Gibt true zurück, wenn mindestens eine Textbox in diesem Spaltenauswahl-Ctrl den Focus hat
        /// </summary>
        public bool HasAnyTextboxFocus()
        {
            // tbSquareValue is the only text box in this control, so its Focused state is the
            // whole answer.
            return tbSquareValue.Focused;
        }

        public bool ShowAllScaleOptions
        {
            get
            {
                return cbScaleMode.Items.Count == 3;
            }
            set
            {
                // Rebuilding the items clears the selection, so the old index is saved first. If
                // that index is still in range it is restored, and -1 (nothing selected) stays
                // unselected. Otherwise the first item is chosen. For example, index 2 with value
                // false leaves only two items, so the selection falls back to 0.
                int indx = cbScaleMode.SelectedIndex;
                if (value)
                {
                    cbScaleMode.Items.Clear();
                    cbScaleMode.Items.Add(ABSOLUTE);
                    cbScaleMode.Items.Add(RELATIVE);
                    cbScaleMode.Items.Add(ABSOLUTERELATIVE);
                }
                else
                {
                    cbScaleMode.Items.Clear();
                    cbScaleMode.Items.Add(ABSOLUTE);
                    cbScaleMode.Items.Add(RELATIVE);
                }
                if (indx < cbScaleMode.Items.Count)
                {
                    cbScaleMode.SelectedIndex = indx;
                }
                else
                {
                    cbScaleMode.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// getCategoryBrushs and GetCategoryColors read symbol colours or brush colours depending
        /// on this mode, so switching it changes which colours the palette is fed.
        /// </summary>
        public bool ShowSymbols
        {
            get
            {
                return categoryControl1.ControlMode == CategoryControl.cControlMode.Symbol;
            }
            set
            {
                if (value)
                {
                    categoryControl1.ControlMode = CategoryControl.cControlMode.Symbol;
                }
                else
                {
                    categoryControl1.ControlMode = CategoryControl.cControlMode.Legend;
                }
            }
        }

        internal CategoryWrapper[] Categories
        {
            get
            {
                return categoryControl1.Categories;
            }
            set
            {
                // Only wrappers whose Key matches an item in the available list are kept. Each
                // kept wrapper takes that item's position text, and the item leaves the list, so a
                // column is never both available and chosen. Keys with no matching item are
                // dropped without notice. Afterwards the palette is sized to the new count and
                // given the current category brushes.
                ArrayList al = new ArrayList();
                for (int i = 0; i < value.Length; i++)
                {
                    foreach (ListViewItem lvi in lvAvailable.Items)
                    {
                        if (lvi.SubItems[1].Text == value[i].Key)
                        {
                            value[i].Position = lvi.SubItems[2].Text;
                            al.Add(value[i]);
                            lvAvailable.Items.Remove(lvi);
                            // Stops at the first matching item, so at most one list item is taken
                            // per wrapper.
                            break;
                        }
                    }
                }
                categoryControl1.Categories = (CategoryWrapper[])al.ToArray(typeof(CategoryWrapper));

                cbColorCombinations.DisplayColorCount = categoryControl1.Categories.Length;
                cbColorCombinations.SelectedObject = this.getCategoryBrushs();
            }
        }

        public float UnitsPerCube
        {
            // The text is parsed with the current culture. Empty or unparsable text gives 0. The
            // setter formats with the current culture too, so values written and read in the same
            // culture round-trip.
            get
            {
                double d;
                if (double.TryParse(tbSquareValue.Text, NumberStyles.Float, NumberFormatInfo.CurrentInfo, out d))
                {
                    return (float)d;
                }
                return 0;
            }
            set
            {
                tbSquareValue.Text = value.ToString();
            }
        }

        public ChartCompareType CompareType
        {
            get
            {
                // Compares the shown text with the localized labels, so the result depends on the
                // item text and not on the index. With nothing selected the text is empty and the
                // result is InColumn.
                if (cbScaleMode.Text == ABSOLUTE)
                {
                    return ChartCompareType.Absolute;
                }
                else if (cbScaleMode.Text == RELATIVE)
                {
                    return ChartCompareType.Relative;
                }
                else
                {
                    return ChartCompareType.InColumn;
                }
            }
            set
            {
                // An index is set only if the list has that many items. Asking for InColumn
                // while only two options are shown leaves the selection as it was.
                if (value == ChartCompareType.Absolute)
                {
                    if (cbScaleMode.Items.Count > 0) cbScaleMode.SelectedIndex = 0;
                }
                else if (value == ChartCompareType.Relative)
                {
                    if (cbScaleMode.Items.Count > 1) cbScaleMode.SelectedIndex = 1;
                }
                else
                {
                    if (cbScaleMode.Items.Count > 2) cbScaleMode.SelectedIndex = 2;
                }
            }
        }
        #endregion

        #region cleanup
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
            // The colour combo is disposed only when disposing is true.
            if (disposing) cbColorCombinations.Dispose();
			base.Dispose( disposing );
		}
        #endregion

        #region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnControl));
            this.lvAvailable = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.btnRemoveSelected = new System.Windows.Forms.Button();
            this.btnAddSelected = new System.Windows.Forms.Button();
            this.pnlScale = new System.Windows.Forms.Panel();
            this.cbScaleMode = new System.Windows.Forms.ComboBox();
            this.pnlCount = new System.Windows.Forms.Panel();
            this.tbSquareValue = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.categoryControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CategoryControl();
            this.cbColorCombinations = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
            this.pnlScale.SuspendLayout();
            this.pnlCount.SuspendLayout();
            this.SuspendLayout();
            // 
            // lvAvailable
            // 
            resources.ApplyResources(this.lvAvailable, "lvAvailable");
            this.lvAvailable.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3});
            this.lvAvailable.FullRowSelect = true;
            this.lvAvailable.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvAvailable.HideSelection = false;
            this.lvAvailable.Name = "lvAvailable";
            this.lvAvailable.UseCompatibleStateImageBehavior = false;
            this.lvAvailable.View = System.Windows.Forms.View.Details;
            this.lvAvailable.DoubleClick += new System.EventHandler(this.lvAvailable_DoubleClick);
            this.lvAvailable.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lvAvailable_MouseMove);
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = GuiStrings.CreateCirclesFinishedStepTitle;
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            // 
            // btnRemoveSelected
            // 
            this.btnRemoveSelected.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.btnRemoveSelected, "btnRemoveSelected");
            this.btnRemoveSelected.ForeColor = System.Drawing.SystemColors.Control;
            this.btnRemoveSelected.Name = "btnRemoveSelected";
            this.toolTip1.SetToolTip(this.btnRemoveSelected, resources.GetString("btnRemoveSelected.ToolTip"));
            this.btnRemoveSelected.Click += new System.EventHandler(this.btnRemoveSelected_Click);
            // 
            // btnAddSelected
            // 
            this.btnAddSelected.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.btnAddSelected, "btnAddSelected");
            this.btnAddSelected.ForeColor = System.Drawing.SystemColors.Control;
            this.btnAddSelected.Name = "btnAddSelected";
            this.toolTip1.SetToolTip(this.btnAddSelected, resources.GetString("btnAddSelected.ToolTip"));
            this.btnAddSelected.Click += new System.EventHandler(this.btnAddSelected_Click);
            // 
            // pnlScale
            // 
            resources.ApplyResources(this.pnlScale, "pnlScale");
            this.pnlScale.Controls.Add(this.cbScaleMode);
            this.pnlScale.Name = "pnlScale";
            // 
            // cbScaleMode
            // 
            resources.ApplyResources(this.cbScaleMode, "cbScaleMode");
            this.cbScaleMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbScaleMode.Name = "cbScaleMode";
            this.cbScaleMode.SelectedIndexChanged += new System.EventHandler(this.cbScaleMode_SelectedIndexChanged);
            // 
            // pnlCount
            // 
            resources.ApplyResources(this.pnlCount, "pnlCount");
            this.pnlCount.Controls.Add(this.tbSquareValue);
            this.pnlCount.Controls.Add(this.label2);
            this.pnlCount.Name = "pnlCount";
            // 
            // tbSquareValue
            // 
            resources.ApplyResources(this.tbSquareValue, "tbSquareValue");
            this.tbSquareValue.Name = "tbSquareValue";
            this.tbSquareValue.TextChanged += new System.EventHandler(this.tbSquareValue_TextChanged);
            this.tbSquareValue.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbSquareValue_KeyPress);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // categoryControl1
            // 
            resources.ApplyResources(this.categoryControl1, "categoryControl1");
            this.categoryControl1.Categories = new SymeLor.GeoMarketing.Gui.Presentations.CategoryWrapper[0];
            this.categoryControl1.ControlMode = SymeLor.GeoMarketing.Gui.Presentations.CategoryControl.cControlMode.Legend;
            this.categoryControl1.Name = "categoryControl1";
            this.categoryControl1.ShowSymbolSize = false;
            this.categoryControl1.CategoryRemoved += new SymeLor.GeoMarketing.Gui.Presentations.CategoryControl.CategoryRemovedEventHandler(this.categoryControl1_CategoryRemoved);
            this.categoryControl1.CategoriesChanged += new System.EventHandler(this.categoryControl1_CategoriesChanged);
            this.categoryControl1.ToggleColorRampDirection += new System.EventHandler(this.categoryControl1_ToggleColorRampDirection);
            // 
            // cbColorCombinations
            // 
            this.cbColorCombinations.AddToPaletteEntryAvailable = true;
            resources.ApplyResources(this.cbColorCombinations, "cbColorCombinations");
            this.cbColorCombinations.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cbColorCombinations.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbColorCombinations.FormattingEnabled = true;
            this.cbColorCombinations.Name = "cbColorCombinations";
            this.cbColorCombinations.SelectedItem = null;
            this.cbColorCombinations.SelectedObject = null;
            // 
            // ColumnControl
            // 
            this.Controls.Add(this.cbColorCombinations);
            this.Controls.Add(this.pnlCount);
            this.Controls.Add(this.lvAvailable);
            this.Controls.Add(this.btnRemoveSelected);
            this.Controls.Add(this.btnAddSelected);
            this.Controls.Add(this.categoryControl1);
            this.Controls.Add(this.pnlScale);
            this.Name = "ColumnControl";
            resources.ApplyResources(this, "$this");
            this.pnlScale.ResumeLayout(false);
            this.pnlCount.ResumeLayout(false);
            this.pnlCount.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        #region methods
        /// <summary>
        /// Initialisiert die Spaltenauswahl, abhängig davon, ob er im Layout-Modus oder im nicht-Layout-Modus ist
        ///     Layout-Modus: keine ScaleOptions
        /// </summary>
        /// <param name="layer"></param>
        /// <param name="layoutMode"></param>
        public void init(Layer layer, bool layoutMode)
        {
            // This hides only the combo box. pnlScale keeps its visibility, so ShowScaleOptions
            // and the check in fireColumnsChanged still see the panel as shown.
            if (layoutMode)
            {
                cbScaleMode.Visible = false;
            }
            else
            {
                cbScaleMode.Visible = true;
            }

            _Layer = layer;
            int ctr = 0;
            lvAvailable.Items.Clear();
            // The category control is emptied before the list is refilled, so no categories from a
            // previous layer stay selected.
            categoryControl1.Categories = new CategoryWrapper[0];
            // Only integer and floating point columns are offered. ctr numbers them from 0 in load
            // order, and this number is later stored as the category Position.
            Api.UnloadedColumnCollection unloadedColumns = _Layer.GetUnloadedColumns();

            for (int i = 0; i < unloadedColumns.Count; i++)
            {
                // Only GeoPoint and DynamicGE columns are listed. ctr advances only for these, so
                // the listed columns get positions 0, 1, 2 and so on without gaps. For example,
                // column types Other, GeoPoint, DynamicGE give positions 0 and 1.
                if (unloadedColumns[i].Type == LayerColumnType.GeoPoint
                     || unloadedColumns[i].Type == LayerColumnType.DynamicGE)
                {
                    lvAvailable.Items.Add(new ListViewItem(new string[] { unloadedColumns[i].Name, unloadedColumns[i].Key, ctr.ToString() }));
                    ctr++;
                }
            }
            
            resizeColumn();
        }

        internal void InitDefaultColors()
        {
            // There are three cases. If a palette is already selected, it is re-sized and
            // reapplied. Otherwise the first palette is selected and applied. With no palettes at
            // all, a yellow-to-red ramp with one brush per category is handed only to the combo.
            // The first two cases go through colorCombinationChanged and may raise ColumnsChanged.
            if (cbColorCombinations.SelectedItem != null)
            {
                cbColorCombinations.DisplayColorCount = categoryControl1.Categories.Length;
                colorCombinationChanged();
                return;
            }

            if (cbColorCombinations.Items.Count > 0)
            {
                cbColorCombinations.SelectedIndex = 0;
                cbColorCombinations.DisplayColorCount = categoryControl1.Categories.Length;
                colorCombinationChanged();
                return;
            }
            else
            {
                RgBrush[] brushes = RgColorRamp.CreateDefaultBrushRamp(Color.Yellow, Color.Red, categoryControl1.Categories.Length, true);
                cbColorCombinations.SelectedObject = brushes;
            }
        }

        private void setValidColorCombination()
        {
            // addColumn calls this before adding its column, so the count set here is the old one,
            // and addColumn then adds one. Setting SelectedIndex from code does not raise
            // SelectionChangeCommitted, so no colour update starts from here.
            cbColorCombinations.DisplayColorCount = categoryControl1.Categories.Length;
            if (cbColorCombinations.SelectedItem == null)
            {
                if (cbColorCombinations.Items.Count > 0)
                {
                    cbColorCombinations.SelectedIndex = 0;
                    return;
                }
                else
                {
                    RgBrush[] brushes = RgColorRamp.CreateDefaultBrushRamp(Color.Yellow, Color.Red, categoryControl1.Categories.Length, true);
                    cbColorCombinations.SelectedObject = brushes;
                }
            }
        }

        private void fireColumnsChanged()
        {
            // When only the count panel is shown, the square value becomes the largest Maximum
            // among the chosen columns divided by 100, written with three decimals. For example,
            // maxima of 2500 and 800 give 25.000. With no chosen columns, d stays at MinValue and
            // becomes 1.0. Setting the text raises TextChanged, so CubeValueChanged fires before
            // ColumnsChanged.
            if (pnlCount.Visible && !pnlScale.Visible)
            {
                string[] keys = categoryControl1.Keys;
                double d = Double.MinValue;
                Api.UnloadedColumnCollection ulc = _Layer.GetUnloadedColumns();
                for (int i = 0; i < keys.Length; i++)
                {
                    Api.UnloadedColumn uc = ulc[keys[i]];
                    if (d < (double)uc.Maximum / 100.0)
                    {
                        d = (double)uc.Maximum / 100.0;
                    }
                }
                if (d == Double.MinValue) d = 1.0;
                tbSquareValue.Text = d.ToString("f3");
            }
            cbColorCombinations.DisplayColorCount = categoryControl1.Categories.Length;
            // The palette gets the current brushes only when categories exist. With none, it keeps
            // whatever object it last had.
            if (categoryControl1.Categories.Length > 0)
            {
                cbColorCombinations.SelectedObject = this.getCategoryBrushs();
            }
            if (_columnsChangedEventEnabled && ColumnsChanged != null)
            {
                ColumnsChanged(this, new EventArgs());
            }
            // The list's item count may have changed, which can add or remove the scroll-bar
            // allowance in the column width.
            resizeColumn();
        }

        private System.Drawing.Color[] GetCategoryColors()
        {
            // Builds one colour per category in category order: the symbol colour in symbol mode,
            // otherwise the brush's fore colour.
            System.Drawing.Color[] c = new Color[categoryControl1.Categories.Length];
            for (int i = 0; i < c.Length; i++)
            {
                if (ShowSymbols)
                {
                    c[i] = categoryControl1.Categories[i].Symbol.Color;
                }
                else
                {
                    c[i] = categoryControl1.Categories[i].Brush.ForeColor;
                }
            }
            return c;
        }
        private RgBrush[] getCategoryBrushs()
        {
            // Builds new brushes, one per category: from the symbol's ActiveColor in symbol mode,
            // otherwise from the brush's fore colour. The Categories setter and fireColumnsChanged
            // hand these to the palette as its selected object.
            RgBrush[] b = new RgBrush[categoryControl1.Categories.Length];
            for (int i = 0; i < b.Length; i++)
            {
                if (ShowSymbols)
                {
                    RgSymbol sym = categoryControl1.Categories[i].Symbol;
                    b[i] = new RgBrush(sym.ActiveColor);
                }
                else
                {
                    b[i] = new RgBrush(categoryControl1.Categories[i].Brush.ForeColor);
                }
            }
            return b;
        }

        private void btnAddSelected_Click(object sender, System.EventArgs e)
        {
            // The event flag is saved and cleared, so the fireColumnsChanged inside each addColumn
            // call does not raise ColumnsChanged. After all items are moved, the flag is restored
            // and one final fireColumnsChanged raises the event once. The finally block also
            // restores the flag after the limit message or an exception.
            bool columnsChangedEventEnabled = _columnsChangedEventEnabled;
            try
            {
                _columnsChangedEventEnabled = false;

                //Prüfen, ob die maximale Anzahl an Spalten überschritten werden würde
                if (_AllowedColumnCount > 0 && ((lvAvailable.SelectedIndices.Count + categoryControl1.Categories.Length) > _AllowedColumnCount))
                {
                    GuiMessages.ShowMessage(GuiManager.StringTable.Get("MoreThanMaximumColumnsAllowed", _AllowedColumnCount));
                    return;
                }

                //Es ist mindestens eine Spalte zum Übernehmen im ListView markiert
                int i = 0;
                if (lvAvailable.SelectedIndices.Count > 0)
                {
                    i = lvAvailable.SelectedIndices[0];       //Ausgewählte Einträge dürfen jetzt zwar nicht mehr lückenlos sein, für die letzte Lücke, die anscheinend verschlucht wurde, ist der erste Eintrag an der korrekten Position ausreichend
                    foreach (ListViewItem lvi in lvAvailable.SelectedItems)
                    {
                        int.Parse(lvi.SubItems[2].Text);
                        lvAvailable.Items.Remove(lvi);
                        addColumn(lvi);
                    }
                    // After the removals, the saved first index may point past the end of the
                    // list, so it is moved back to the last item. For example, with 5 items and
                    // indices 3 and 4 selected, 3 items remain, and i goes from 3 to 2 so item 2
                    // becomes selected. An emptied list leaves -1, and nothing is selected.
                    while (i >= lvAvailable.Items.Count)
                    {
                        i--;
                    }
                    if (i >= 0)
                    {
                        lvAvailable.Items[i].Selected = true;
                    }
                    _columnsChangedEventEnabled = columnsChangedEventEnabled;
                    fireColumnsChanged();
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                _columnsChangedEventEnabled = columnsChangedEventEnabled;
            }
        }

        private void addColumn(ListViewItem lvi)
        {
            // Raising DisplayColorCount by one makes the palette produce a brush for every
            // category, including the new one. The full brush set is then reapplied, so existing
            // categories may be recoloured too. The new wrapper starts with a default brush,
            // symbol and pen and carries the item's position text.
            _Initialize = true;

            setValidColorCombination();
            cbColorCombinations.DisplayColorCount += 1;
            categoryControl1.Add(new CategoryWrapper(lvi.Text, lvi.SubItems[1].Text, new RgBrush(), new RgSymbol(), new RgPen(), lvi.SubItems[2].Text));
            categoryControl1.SetBrushes(cbColorCombinations.GetSelectedBrushes());
            _Initialize = false;

            fireColumnsChanged();
        }

        private void btnRemoveSelected_Click(object sender, System.EventArgs e)
        {
            try
            {
                // fireColumnsChanged afterwards resizes the palette to the remaining categories
                // and raises ColumnsChanged when that is enabled.
                categoryControl1.RemoveSelected();
                fireColumnsChanged();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void categoryControl1_CategoryRemoved(CategoryWrapper wrapper)
        {
            try
            {
                // Clears _Initialize before firing, so a removal is always reported. The new list
                // item is built from the wrapper's name, key and position, the same layout init
                // uses.
                _Initialize = false;
                ListViewItem lvi = new ListViewItem(new string[] { wrapper.Name, wrapper.Key, wrapper.Position });
                lvAvailable.Items.Add(lvi);
                fireColumnsChanged();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void lvAvailable_DoubleClick(object sender, System.EventArgs e)
        {
            // A double click behaves exactly like the add button, including the column-limit
            // check.
            btnAddSelected_Click(sender, e);
        }

        private System.Drawing.Point getLocation(Control c)
        {
            // Starts at the mouse position. If control c would cross the right or bottom edge of
            // the screen showing this control, it is pulled back with margins of 50 px and 75 px.
            // For example, with the screen's right edge at 1920, c 300 px wide and the mouse at x
            // 1800, x becomes 1570.
            Point pt = Control.MousePosition;
            if (pt.X + c.Width > Screen.FromControl(this).Bounds.Right)
            {
                Rectangle rect = Screen.FromControl(this).Bounds;
                pt.X = rect.Right - (c.Width + 50);
            }
            if (pt.Y + c.Height > Screen.FromControl(this).Bounds.Bottom)
            {
                pt.Y = Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);
            }
            return pt;
        }
        #endregion

        private void tbSquareValue_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Fires on every text change, including text set by fireColumnsChanged and by
                // UnitsPerCube, not only on user input.
                if (CubeValueChanged != null) CubeValueChanged(this, new EventArgs());
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void categoryControl1_CategoriesChanged(object sender, EventArgs e)
        {
            try
            {
                // While addColumn runs, this handler returns early and the fireColumnsChanged at
                // the end of addColumn reports the change once.
                if (_Initialize) return;
                fireColumnsChanged();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void cbScaleMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (ScaleOptionChanged != null) ScaleOptionChanged(this, new EventArgs());
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void lvAvailable_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                ListViewItem lvi = lvAvailable.GetItemAt(e.X, e.Y);
                if (lvi != null)
                {
                    // The tooltip is set only when the hovered item's name differs from the
                    // current tip, so mouse moves over the same item leave it alone. Moving off
                    // all items clears the tip.
                    if (lvi.SubItems[0].Text != toolTip1.GetToolTip(lvAvailable))
                    {
                        toolTip1.SetToolTip(lvAvailable, lvAvailable.GetItemAt(e.X, e.Y).SubItems[0].Text);
                    }
                }
                else
                {
                    if (toolTip1.GetToolTip(lvAvailable) != "")
                    {
                        toolTip1.SetToolTip(lvAvailable, "");
                    }
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void resizeColumn()
        {
            // With more than nine items, the column width also leaves room for a vertical scroll
            // bar. The threshold is a fixed count and does not depend on the list's height. Two 3D
            // border widths are always subtracted.
            if (lvAvailable.Items.Count > 9)
            {
                lvAvailable.Columns[0].Width = lvAvailable.Width - SystemInformation.VerticalScrollBarWidth - 2 * SystemInformation.Border3DSize.Width;
            }
            else
            {
                lvAvailable.Columns[0].Width = lvAvailable.Width - 2 * SystemInformation.Border3DSize.Width;
            }
        }

        private void tbSquareValue_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // Only digits and the culture's decimal and group separators are let through.
                // Control keys such as Backspace also pass, and pasted text is not filtered
                // here.
                string s = "1234567890" + NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + NumberFormatInfo.CurrentInfo.NumberGroupSeparator;
                if (!char.IsControl(e.KeyChar) && s.IndexOf(e.KeyChar) < 0)
                {
                    e.Handled = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }


        private void colorCombinationChanged()
        {
            try
            {

                // Skipped while addColumn is running, because addColumn applies the palette's
                // brushes itself. Otherwise the selected palette recolours every category and the
                // change is reported.
                if (!_Initialize)
                {
                    categoryControl1.SetBrushes(this.cbColorCombinations.GetSelectedBrushes());
                    fireColumnsChanged();
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void handle_cbColorCombinations_SelectionChangeCommitted(object sender, EventArgs e)
        {
            colorCombinationChanged();
        }

        private void handle_cbColorCombinations_SelectedColorsReverted(object sender, EventArgs e)
        {
            colorCombinationChanged();
        }

        private void categoryControl1_ToggleColorRampDirection(object sender, EventArgs e)
        {
            // Only the palette's colour order is reversed here. The categories are recoloured
            // through handle_cbColorCombinations_SelectedColorsReverted when the combo raises that
            // event.
            cbColorCombinations.ReverseSelection();        
        }
    }
}
