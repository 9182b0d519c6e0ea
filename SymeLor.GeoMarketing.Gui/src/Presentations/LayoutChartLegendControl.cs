/*
 * Edits a chart legend's title, subtitle and one caption per grid row, the rows being every
 * series' LegendColumnCaptions laid end to end in series order. Init sizes the grid and fills it
 * from a description, and GetSettings writes the edited values back into that description in the
 * same order. While _initializing is set, the change handlers stay silent; a user edit to a
 * caption cell or to a focused text box clears the default-text check box. A cell edit raises
 * LegendChanged at once, but text-box edits raise it only on Return or when focus is lost.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using FarPoint.Win.Spread;
using FarPoint.Win;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    internal partial class LayoutChartLegendControl : System.Windows.Forms.UserControl
    {
        #region Events

        /// <summary>
        /// This is a plain delegate field, not an event, so outside code can also assign or invoke
        /// it; here it is raised only through raiseLegendChanged.
        /// </summary>
        public EventHandler LegendChanged = null;
        /// <summary>
        /// Raised only when the user ticks the default-text box, not when it is cleared or while
        /// the control is being filled.
        /// </summary>
        public event EventHandler SetDefaultTextClicked = null;

        #endregion Events


        #region Fields

        /// <summary>
        /// Set while a grid cell is being edited, so HasAnyTextboxFocus also counts in-cell
        /// editing.
        /// </summary>
        private bool _isInEditMode = false;
        private bool _initializing = false;
        /// <summary>
        /// Marks text typed into a focused title box since it gained focus; it is cleared once
        /// LegendChanged has been raised for it.
        /// </summary>
        private bool _textChanged = false;

        #endregion Fields


        #region Constuctor

        public LayoutChartLegendControl()
        {
            InitializeComponent();

            // Skin
            GuiComponentAccessor.SetDefaultSkin(fpSpread1, fpSpread1_Sheet1);       
            resizeColumn();

            // While focus is inside the grid, F2 starts cell editing and F3 is bound to no action.
            InputMap im = fpSpread1.GetInputMap(InputMapMode.WhenAncestorOfFocused);
            Keystroke f2 = new Keystroke(System.Windows.Forms.Keys.F2, System.Windows.Forms.Keys.None, false);
            Keystroke f3 = new Keystroke(System.Windows.Forms.Keys.F3, System.Windows.Forms.Keys.None, false);

            im.Put(f2, SpreadActions.StartEditing);
            im.Put(f3, SpreadActions.None);

            // Eventhandling
            this.VisibleChanged += new EventHandler(ChartLegendControl_VisibleChanged);
            this.SizeChanged += new EventHandler(handle_ChartLegendControl_SizeChanged);
            ckbDefaultText.CheckedChanged += new EventHandler(handle_ckbDefaultText_CheckedChanged);
            fpSpread1.EditModeOn += new EventHandler(handle_fpSpread1_EditModeOn);
            fpSpread1.EditModeOff += new EventHandler(handle_fpSpread1_EditModeOff);
            fpSpread1_Sheet1.CellChanged += new SheetViewEventHandler(handle_fpSpread1_Sheet1_CellChanged);    
            tbTitle.GotFocus += new EventHandler(handle_textbox_GotFocus);
            tbTitle.LostFocus += new EventHandler(handle_textbox_LostFocus);
            tbTitle.KeyDown += new KeyEventHandler(handle_textbox_KeyDown);
            tbTitle.TextChanged += new EventHandler(handle_textbox_TextChanged);
            tbSubTitle.GotFocus += new EventHandler(handle_textbox_GotFocus);
            tbSubTitle.LostFocus += new EventHandler(handle_textbox_LostFocus);
            tbSubTitle.KeyDown += new KeyEventHandler(handle_textbox_KeyDown);
            tbSubTitle.TextChanged += new EventHandler(handle_textbox_TextChanged);

            fpSpread1.SetCursor(CursorType.Normal, System.Windows.Forms.Cursors.Default);
        }


        #endregion Constructor


        #region Public methods

        public void Init(ChartPresentationDescription15 cpd)
        {
            _initializing = true;
            try
            {
                // One row per caption across all series: two series with 3 and 2 captions give 5
                // rows.
                int rowCount = 0;
                for (int iSeries = 0; iSeries < cpd.DataSeries.Length; iSeries++)
                {
                    rowCount += cpd.DataSeries[iSeries].LegendColumnCaptions.Length;
                }

                fpSpread1_Sheet1.RowCount = rowCount;
                // The width is recomputed after the row count changes because the scrollbar width
                // is subtracted only above 5 rows.
                resizeColumn();
                // Set under _initializing, so ticking the box here does not raise
                // SetDefaultTextClicked.
                UseDefaultText = cpd.UseDefaultLegendItemStrings;

                InitTextFromDescription(cpd);
            }
            catch
            {
            }
            finally
            {
                _initializing = false;
            }
        }


        /// <summary>
        /// Cells are filled by a running row index, so the grid needs at least as many rows as
        /// captions, as Init provides; any exception is swallowed and the flag is still cleared.
        /// </summary>
        public void InitTextFromDescription(ChartPresentationDescription15 cpd)
        {
            _initializing = true;
            try
            {
                tbTitle.Text = cpd.LegendTitle;
                tbSubTitle.Text = cpd.LegendSubtitle;

                int pos = 0;
                for (int iSeries = 0; iSeries < cpd.DataSeries.Length; iSeries++)
                {
                    for (int iCaption = 0; iCaption < cpd.DataSeries[iSeries].LegendColumnCaptions.Length; iCaption++)
                    {
                        fpSpread1_Sheet1.Cells[pos, 0].Value = cpd.DataSeries[iSeries].LegendColumnCaptions[iCaption];
                        pos++;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                _initializing = false;
            }
        }


        /// <summary>
        /// Captions are read back in the same flattened order they were written: with series of 3
        /// and 2 captions, row 3 becomes series 1's caption 0.
        /// </summary>
        public ChartPresentationDescription15 GetSettings(ChartPresentationDescription15 cpd)
        {
            ChartPresentationDescription15 newCpd = cpd;

            newCpd.LegendTitle = tbTitle.Text;
            newCpd.LegendSubtitle = tbSubTitle.Text;
            newCpd.UseDefaultLegendItemStrings = UseDefaultText;

            int rowPos = 0;
            for (int iSeries = 0; iSeries < newCpd.DataSeries.Length; iSeries++)
            {
                for (int iCaption = 0; iCaption < newCpd.DataSeries[iSeries].LegendColumnCaptions.Length; iCaption++)
                {
                    newCpd.DataSeries[iSeries].LegendColumnCaptions[iCaption] = getColumnCaption(rowPos);
                    rowPos++;
                }
            }
            return newCpd;
        }
        

        public bool UseDefaultText
        {
            get 
            {
                return ckbDefaultText.Checked;
            }
            set
            {
                ckbDefaultText.Checked = value;
            }
        }

        #endregion Public methods


        #region Public methods

        /// <summary>
        /// True while either title box has focus or a grid cell is in edit mode.
        /// </summary>
        public bool HasAnyTextboxFocus()
        {
            return (tbTitle.Focused || tbSubTitle.Focused || _isInEditMode);
        }
            
        #endregion Public methods


        #region Helper methods

        private string getColumnCaption(int row)
        {
            // An empty cell yields an empty string, never null.
            return (fpSpread1_Sheet1.Cells[row, 0].Value != null ? fpSpread1_Sheet1.Cells[row, 0].Value.ToString() : "");
        }


        private void raiseLegendChanged()
        {
            // Raised with null event arguments, and only when a handler is set and no fill is in
            // progress.
            if (LegendChanged != null && !_initializing)
                LegendChanged(this, null);
        }

        #endregion Helper methods


        #region Eventhandling

        private void ChartLegendControl_VisibleChanged(object sender, EventArgs e)
        {
            resizeColumn();
        }


        /// <summary>
        /// The single column fills the grid minus two 3D borders, and minus the scrollbar when
        /// there are more than 5 rows. With a width of 200, borders of 2 and a scrollbar of 17, 6
        /// rows give 200 - 4 - 17 = 179; a reported scrollbar width of -1 falls back to the system
        /// width.
        /// </summary>
        private void resizeColumn()
        {
            int scrollbar = fpSpread1.VerticalScrollBarWidth;
            if (scrollbar == -1)
                scrollbar = SystemInformation.VerticalScrollBarWidth ;
            
            int columnWidth = fpSpread1.Width;
            columnWidth -= 2 * SystemInformation.Border3DSize.Width;
       
            if (fpSpread1_Sheet1.RowCount > 5)
                columnWidth -= scrollbar;

            fpSpread1.ActiveSheet.Columns[fpSpread1.ActiveSheet.ColumnCount - 1].Width = columnWidth;    
        }
                

        private void handle_ckbDefaultText_CheckedChanged(object sender, EventArgs e)
        {
            if (_initializing)
                return;

            // Only ticking the box raises SetDefaultTextClicked; clearing it, whether by the user
            // or by the edit handlers below, raises nothing.
            if (ckbDefaultText.Checked)
            {
                if (SetDefaultTextClicked != null)
                    SetDefaultTextClicked(this, null);
            }
        }


        private void handle_ChartLegendControl_SizeChanged(object sender, EventArgs e)
        {
            resizeColumn();
        }


        private void handle_fpSpread1_EditModeOn(object sender, EventArgs e)
        {
            _isInEditMode = true;
        }


        private void handle_fpSpread1_EditModeOff(object sender, EventArgs e)
        {
            _isInEditMode = false;
        }


        /// <summary>
        /// A user cell edit turns default text off and raises LegendChanged straight away.
        /// </summary>
        private void handle_fpSpread1_Sheet1_CellChanged(object sender, SheetViewEventArgs e)
        {
            if (_initializing)
                return;

            ckbDefaultText.Checked = false;
            raiseLegendChanged();
        }


        private void handle_textbox_KeyDown(object sender, KeyEventArgs e)
        {
            // Return commits a pending text change and clears the flag, so the later focus loss
            // does not raise LegendChanged a second time.
            if (e.KeyCode == Keys.Return)
            {
                if (_textChanged)
                {
                    raiseLegendChanged();
                    _textChanged = false;
                }
            }
        }


        private void handle_textbox_GotFocus(object sender, EventArgs e)
        {
            _textChanged = false;
        }


        private void handle_textbox_LostFocus(object sender, EventArgs e)
        {
            if (_textChanged)
            {
                raiseLegendChanged();
                _textChanged = false;
            }
        }


        private void handle_textbox_TextChanged(object sender, EventArgs e)
        {
            if (_initializing)
                return;

            // Only a change in a focused text box counts as a user edit, so text set by code while
            // the box is unfocused is ignored.
            if (sender is TextBox && ((TextBox)sender).Focused)
            {
                _textChanged = true;
                ckbDefaultText.Checked = false;
            }
        }

        #endregion Eventhandling
    }
}
