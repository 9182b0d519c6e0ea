/*
 * Keeps an ordered list of category wrappers and mirrors it into a details list view, with one
 * generated 16x16 colour swatch per row. Every change to the list or to the mode ends in
 * refreshList, which rebuilds all rows and swatch images from scratch, so row i, image i and
 * category i stay in step. Add, SetBrushes and a colour picked by double click raise
 * CategoriesChanged. RemoveSelected raises CategoryRemoved per item instead, and setting
 * Categories raises nothing. The Brushes, Symbols, Keys and Names arrays are built fresh from the
 * list, in its order, on each read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    /// <summary>
    /// List of the chosen categories (columns) with a colour swatch each: the brush colour in
    /// Legend mode, the symbol colour (and optionally the symbol size) in Symbol mode. A click on
    /// the first column header asks the owner to reverse the colour ramp; a double click on a row
    /// lets the user pick its colour.
    /// </summary>
    internal class CategoryControl : UserControl
    {
        /// <summary>
        /// Besides picking the swatch colour source, Symbol mode is the only mode in which the size
        /// column is given a width.
        /// </summary>
        public enum cControlMode { Legend, Symbol }

        public delegate void CategoryRemovedEventHandler(CategoryWrapper wrapper);
        public event CategoryRemovedEventHandler CategoryRemoved;
        public event EventHandler CategoriesChanged;
        public event EventHandler ToggleColorRampDirection;

        private ListView lvCategories;
        private ColumnHeader chName;
        private ColumnHeader chSize;
        private ImageList imlSwatches;
        /// <summary>
        /// The rows are only a rebuilt view of this list, so a row index from the list view indexes
        /// straight into it.
        /// </summary>
        private List<CategoryWrapper> _categories = new List<CategoryWrapper>();
        private cControlMode _controlMode = cControlMode.Legend;
        /// <summary>
        /// Has an effect only in Symbol mode; in Legend mode the size column stays at zero width
        /// whatever this holds.
        /// </summary>
        private bool _showSymbolSize = true;

        public CategoryControl()
        {
            imlSwatches = new ImageList();
            imlSwatches.ImageSize = new Size(16, 16);
            chName = new ColumnHeader();
            chSize = new ColumnHeader();
            lvCategories = new ListView();
            lvCategories.Dock = DockStyle.Fill;
            lvCategories.View = View.Details;
            lvCategories.FullRowSelect = true;
            lvCategories.HideSelection = false;
            lvCategories.HeaderStyle = ColumnHeaderStyle.Clickable;
            // Each row takes its swatch from this list by image index, and refreshList keeps that
            // index equal to the row index.
            lvCategories.SmallImageList = imlSwatches;
            lvCategories.Columns.AddRange(new ColumnHeader[] { chName, chSize });
            lvCategories.ColumnClick += new ColumnClickEventHandler(handle_lvCategories_ColumnClick);
            lvCategories.DoubleClick += new EventHandler(handle_lvCategories_DoubleClick);
            // On resize, the name column fills whatever width the size column leaves free.
            lvCategories.SizeChanged += new EventHandler(handle_lvCategories_SizeChanged);
            Controls.Add(lvCategories);
            Name = "CategoryControl";
        }

        #region properties
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public cControlMode ControlMode
        {
            get { return _controlMode; }
            // A mode change recolours every swatch, so the whole list is rebuilt.
            set { _controlMode = value; refreshList(); }
        }

        public bool ShowSymbolSize
        {
            get { return _showSymbolSize; }
            set { _showSymbolSize = value; refreshList(); }
        }

        /// <summary>
        /// Setting replaces the list (no events are raised).
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CategoryWrapper[] Categories
        {
            // A new array is returned on each call, so changing the array does not change the
            // list.
            get { return _categories.ToArray(); }
            set
            {
                // Null becomes an empty list. The given array is copied, so later changes to that
                // array do not reach the control.
                _categories = new List<CategoryWrapper>(value != null ? value : new CategoryWrapper[0]);
                refreshList();
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RgBrush[] Brushes
        {
            get { return _categories.ConvertAll(c => c.Brush).ToArray(); }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RgSymbol[] Symbols
        {
            get { return _categories.ConvertAll(c => c.Symbol).ToArray(); }
        }

        [Browsable(false)]
        public string[] Keys
        {
            get { return _categories.ConvertAll(c => c.Key).ToArray(); }
        }

        [Browsable(false)]
        public string[] Names
        {
            get { return _categories.ConvertAll(c => c.Name).ToArray(); }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Appended at the end with no check for an existing key, so the same category can appear
        /// twice.
        /// </summary>
        public void Add(CategoryWrapper category)
        {
            _categories.Add(category);
            refreshList();
            raise_CategoriesChanged();
        }

        /// <summary>
        /// Colours category i with brushes[i], its brush and its symbol; surplus brushes are
        /// ignored, categories without a brush keep theirs.
        /// </summary>
        public void SetBrushes(RgBrush[] brushes)
        {
            if (brushes == null)
                return;
            // Worked case: with 3 categories and 5 brushes, brushes 0 to 2 are used. With 5
            // categories and 3 brushes, categories 3 and 4 keep their old brush.
            for (int i = 0; i < _categories.Count && i < brushes.Length; i++)
            {
                _categories[i].Brush = brushes[i];
                // The symbol takes the brush's fore colour, so both modes show the same colour
                // after a ramp is applied.
                _categories[i].Symbol.Color = brushes[i].ForeColor;
            }
            refreshList();
            raise_CategoriesChanged();
        }

        /// <summary>
        /// Removes the selected rows; CategoryRemoved is raised for each removed category after
        /// it has left the list.
        /// </summary>
        public void RemoveSelected()
        {
            List<CategoryWrapper> removed = new List<CategoryWrapper>();
            // The selected wrappers are gathered first, because removing by index while reading
            // SelectedIndices would shift the indices of later rows.
            foreach (int index in lvCategories.SelectedIndices)
                removed.Add(_categories[index]);
            foreach (CategoryWrapper c in removed)
                _categories.Remove(c);
            refreshList();
            // Listeners are called after refreshList, so they already see the shortened list and
            // rows.
            foreach (CategoryWrapper c in removed)
            {
                if (CategoryRemoved != null)
                    CategoryRemoved(c);
            }
        }
        #endregion

        #region private methods
        private Color swatchColor(CategoryWrapper c)
        {
            // Symbol mode reads ActiveColor rather than Color, while the double-click handler
            // writes Color.
            return _controlMode == cControlMode.Symbol ? c.Symbol.ActiveColor : c.Brush.ForeColor;
        }

        private void refreshList()
        {
            lvCategories.BeginUpdate();
            lvCategories.Items.Clear();
            // Rows and images are cleared together, so the image index given to each new row
            // matches its position.
            imlSwatches.Images.Clear();
            for (int i = 0; i < _categories.Count; i++)
            {
                Bitmap bmp = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(bmp))
                using (SolidBrush b = new SolidBrush(swatchColor(_categories[i])))
                {
                    // The 14x14 fill covers pixels 1 to 14. The outline drawn with width 13 spans
                    // the same pixels, leaving a one-pixel margin around the swatch.
                    g.FillRectangle(b, 1, 1, 14, 14);
                    g.DrawRectangle(Pens.Black, 1, 1, 13, 13);
                }
                imlSwatches.Images.Add(bmp);
                ListViewItem lvi = new ListViewItem(_categories[i].Name, i);
                // The size text is always filled in; it is hidden only by giving its column zero
                // width.
                lvi.SubItems.Add(_categories[i].Symbol.Size.ToString());
                lvCategories.Items.Add(lvi);
            }
            // Example: in Legend mode, or in Symbol mode with ShowSymbolSize off, the width is 0,
            // and the name column then takes the full width.
            chSize.Width = (_controlMode == cControlMode.Symbol && _showSymbolSize) ? 50 : 0;
            lvCategories.EndUpdate();
            // Called directly because a change to the size column's width does not resize the list
            // view, so SizeChanged would not fire.
            handle_lvCategories_SizeChanged(this, EventArgs.Empty);
        }

        private void raise_CategoriesChanged()
        {
            if (CategoriesChanged != null)
                CategoriesChanged(this, EventArgs.Empty);
        }
        #endregion

        #region event handlers
        private void handle_lvCategories_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Only the name column header reacts; the control just asks, and the owner does the
            // reversal.
            if (e.Column == 0 && ToggleColorRampDirection != null)
                ToggleColorRampDirection(this, EventArgs.Empty);
        }

        private void handle_lvCategories_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                if (lvCategories.SelectedIndices.Count == 0)
                    return;
                // With several rows selected, only the first selected row gets the new colour.
                CategoryWrapper c = _categories[lvCategories.SelectedIndices[0]];
                using (ColorDialog dlg = new ColorDialog())
                {
                    dlg.Color = swatchColor(c);
                    if (dlg.ShowDialog(this) != DialogResult.OK)
                        return;
                    // A new brush built from the picked colour replaces the previous brush object
                    // rather than changing it.
                    c.Brush = new RgBrush(dlg.Color);
                    c.Symbol.Color = dlg.Color;
                }
                refreshList();
                raise_CategoriesChanged();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void handle_lvCategories_SizeChanged(object sender, EventArgs e)
        {
            // Example: a client width of 300 with a 50-wide size column gives a name column of
            // 250. A client width of 60 would give 10, which is raised to the minimum of 20.
            chName.Width = Math.Max(20, lvCategories.ClientSize.Width - chSize.Width);
        }
        #endregion
    }
}
