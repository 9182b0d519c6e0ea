/*
 * Provides a WinForms panel for editing a cluster presentation of a point map layer. Init checks
 * that the layer holds points and works on a deep-cloned ClusterPresentationDescription.
 * validateData repairs that description, and initControls copies it into the child controls. Each
 * user edit runs a handler that writes back into the same description and reports it through
 * DirtyChecker. Range bounds are shown as percentages in the range grid but stored as fractions in
 * ScaleLimits. The _controlEventHandlersEnabled flag is cleared while code sets control values
 * itself, so handlers do not treat those writes as user input.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.ColorCombinations;
using SymeLor.GeoMarketing.Gui.Properties;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.RegioControls;

namespace SymeLor.GeoMarketing.Gui.Presentations.Cluster
{
    /// <summary>
    /// Provides the complete user input experience for adjusting all settings for a cluster presentation.
    /// In order to use it, first, the control must be initialized with a point map layer.
    /// If the initialization fails an error message will be shown and the control should be removed from its parent container.
    /// User input then triggers creation of a <see cref="ClusterPresentationDescription"/>, which can be gotten using <see cref="ClusterData"/>.
    /// </summary>
    internal class ClusterControl : UserControl
    {
        /// <summary>
        /// Point layer being edited. It is set only by a successful Init, so most members assume
        /// Init has already returned true.
        /// </summary>
        private MapLayer _mapLayer;
        /// <summary>
        /// Description that every handler edits and ClusterData returns. It is replaced in Init and
        /// again in validateData when the project already holds cluster data for the layer.
        /// </summary>
        private ClusterPresentationDescription _data;

        // ----------------------------- controls ------------------------------------

        private IContainer components;
        private RangeGridControl rangeGridControl1;
        private PresentationToolbar _toolbar;
        private ColorCombinationComboBox cbColorCombinations;
        private Panel pnlParams2;
        private Panel pnlParams1;
        private Panel pnlClusterSymbolDisplay;
        private Label lblClusterSymbol;
        private Label lblMaxClusterSymbolSize;
        private Label lblMinClusterSymbolSize;
        private NumericTextBox ntbMaxClusterSymbolSize;
        private NumericTextBox ntbMinClusterSymbolSize;
        private Label lblClusterSymbolSizes;
        private Label lblScale;
        private ComboBox cmbScale;
        private MapScaleComboBox cmbMinClusterScale;
        private Label lblMinClusterScale;
        private NumericTextBox ntbMinClusterElementCount;
        private Label lblMinClusterElementCount;
        private NumericTextBox ntbLabelScale;
        private SliderControl scLabelScale;
        private Label lblLabelScale;
        private Panel pnlLabelFont;
        private Label lblLabelFont;
        private CheckBox ckbShowLabels;
        private Button btnDefineSizes;
        private Panel pnlSinglePointSymbolDisplay;
        private Label lblSinglePointSymbol;

        /// <summary>
        /// Stays empty until Init rejects a non-point layer; it is filled whether or not the
        /// message box is shown.
        /// </summary>
        private string _initializationErrorMessage = "";
        /// <summary>
        /// Guard checked at the top of most handlers. Code that sets control values clears it and
        /// restores it in a finally block, so the resulting change events do not write back into
        /// _data or re-enter each other.
        /// </summary>
        private bool _controlEventHandlersEnabled = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClusterControl"/> class
        /// </summary>
        public ClusterControl()
        {
            // With no GuiManager instance the constructor stops after building the layout, so no
            // handlers are wired and the numeric limits below are never applied.
            InitializeComponent();

            if ( GuiManager.Instance == null )
            {
                return;
            }

            // event handlers
            SizeChanged += handle_ClusterControl_SizeChanged;

            // The range grid reports bound edits, property edits, colour-ramp reversal and ranges
            // loaded from file; each event is routed to its own handler.
            rangeGridControl1.RangeChanged                += handle_rangeGridControl1_RangeChanged;
            rangeGridControl1.PropertyChanged             += handle_rangeGridControl1_PropertyChanged;
            rangeGridControl1.ToggleColorRampDirection    += handle_rangeGridControl1_ToggleColorRampDirection;
            rangeGridControl1.RangesLoaded                += handle_rangeGridControl1_RangesLoaded;

            // All three colour-combination events end in colorCombinationChanged, which pushes the
            // chosen brushes into the grid.
            cbColorCombinations.SelectionChangeCommitted  += handle_cbColorCombinations_SelectionChangeCommitted;
            cbColorCombinations.SelectedColorsReverted    += handle_cbColorCombinations_SelectedColorsReverted;
            cbColorCombinations.TransparencyChanged       += handle_cbColorCombinations_TransparencyChanged;

            cmbScale.SelectionChangeCommitted             += handle_cmbScale_SelectionChangeCommitted;

            // The toolbar's class count drives changeRangeCount, and its load/save buttons are
            // forwarded to the range grid.
            _toolbar.ClassCountChanged                    += handle_toolbar_ClassCountChanged;
            _toolbar.LoadClicked                          += handle_toolbar_LoadRangesClicked;
            _toolbar.SaveClicked                          += handle_toolbar_SaveRangesClicked;

            // The three click-to-edit panels are painted by hand, and clicking one opens a picker
            // dialog.
            pnlClusterSymbolDisplay.Paint                 += handle_pnlClusterSymbolDisplay_Paint;
            pnlClusterSymbolDisplay.Click                 += handle_pnlClusterSymbolDisplay_Click;

            pnlSinglePointSymbolDisplay.Paint             += handle_pnlSinglePointSymbolDisplay_Paint;
            pnlSinglePointSymbolDisplay.Click             += handle_pnlSinglePointSymbolDisplay_Click;

            // The min and max size boxes check each other's value against _data before they accept
            // a change.
            ntbMinClusterSymbolSize.ValueChanged          += handle_ntbMinClusterSymbolSize_ValueChanged;
            ntbMaxClusterSymbolSize.ValueChanged          += handle_ntbMaxClusterSymbolSize_ValueChanged;

            pnlLabelFont.Paint                            += handle_pnlLabelFont_Paint;
            pnlLabelFont.Click                            += handle_pnlLabelFont_Click;

            // These handlers copy a single value into _data and mark it dirty.
            cmbMinClusterScale.ScaleValueChanged          += handle_cmbMinClusterScale_ScaleValueChanged;
            ntbMinClusterElementCount.ValueChanged        += handle_ntbMinClusterElementCount_ValueChanged;

            // The slider and the text box both edit LabelFontScaleFactor and keep each other in
            // step.
            scLabelScale.ValueChanged                     += handle_scLabelScale_ValueChanged;
            ntbLabelScale.ValueChanged                    += handle_ntbLabelScale_ValueChanged;
            ckbShowLabels.CheckedChanged                  += handle_ckbShowLabels_CheckedChanged;

            btnDefineSizes.Click                          += handle_btnDefineSizes_Click;

            // constants
            rangeGridControl1.UnitString                  = " (%)";
            // The grid holds brush ranges, and bounds are typed by the user rather than computed.
            rangeGridControl1.LayerMode                   = "RgBrush";
            rangeGridControl1.RangeBoundsMode             = RangeBoundsMode.UserDefined;

            _toolbar.SetLoadSaveMode(PresentationToolbar.LoadSaveMode.Ranges);
         
            // These limits replace the ones set in the designer. Sizes range from 0.1 to 50,
            // invalid input is rejected silently, and the minimum element count is at least 1.
            ntbMinClusterSymbolSize.Type            = NumericTextBox.NumericType.Double;
            ntbMinClusterSymbolSize.MinDouble       = 0.1d;
            ntbMinClusterSymbolSize.MaxDouble       = 50d;
            ntbMinClusterSymbolSize.CheckMinMax     = true;
            ntbMinClusterSymbolSize.ShowInvalidInputMessage = false;

            ntbMaxClusterSymbolSize.Type            = NumericTextBox.NumericType.Double;
            ntbMaxClusterSymbolSize.MinDouble       = 0.1d;
            ntbMaxClusterSymbolSize.MaxDouble       = 50d;
            ntbMaxClusterSymbolSize.CheckMinMax     = true;
            ntbMaxClusterSymbolSize.ShowInvalidInputMessage = false;

            ntbMinClusterElementCount.Type          = NumericTextBox.NumericType.Integer;
            ntbMinClusterElementCount.MinInt        = 1;
            ntbMinClusterElementCount.CheckMinMax   = true;
            ntbMinClusterElementCount.ShowInvalidInputMessage = false;

            // The slider holds the label scale factor times 100, so 10 to 1000 matches the text
            // box range 0.1 to 10; for example, a factor of 1.25 puts the slider at 125.
            scLabelScale.Minimum                    = 10;
            scLabelScale.Maximum                    = 1000;

            ntbLabelScale.Type                      = NumericTextBox.NumericType.Double;
            ntbLabelScale.MinDouble                 = 0.1d;
            ntbLabelScale.MaxDouble                 = 10d;
            ntbLabelScale.CheckMinMax               = true;
            ntbLabelScale.ShowInvalidInputMessage   = false;
            ntbLabelScale.FormatStringForDoubles    = "f2";
        }

        // ----------------------------- exchange with users of this control ------------------------------------

        /// <summary>
        /// Initializes the control with the given point map layer and optionally with some data.
        /// </summary>
        /// <param name="mapLayer">The point layer for which to configure the presentation.</param>
        /// <param name="showErrorMessage">Should an error message be shown when <paramref name="mapLayer"/> is not suitable, i.e. no point layer?</param>
        public bool Init(MapLayer mapLayer, bool showErrorMessage)
        {
            // Only point layers can be clustered. Any other type leaves the control without data,
            // and the caller uses the return value or InitializationErrorMessage to discard it.
            if ( mapLayer.Layer.Type != LayerType.Points )
            {
                _initializationErrorMessage = GuiManager.StringTable.Get("ClusterControl_NoPointLayer", mapLayer.Layer.Name);
                if ( showErrorMessage )
                {
                    MessageBox.Show(this,
                       _initializationErrorMessage, GuiStrings.ClusterControl_MsgNoPointLayerHeader, MessageBoxButtons.OK);
                }
                return false;
            }

            // DirtyChecker stays inactive while data is loaded and controls are filled; then the
            // repaired description is recorded as the baseline that later edits are compared with.
            DirtyChecker.IsActive = false;

            _mapLayer               = mapLayer;
            // Edits go to the object DeepClone returns, not to the one GetData returns.
            _data                   = _mapLayer.Presentations.Cluster.GetData().DeepClone();

            validateData();
            initControls();

            DirtyChecker.IsActive   = true;
            DirtyChecker.SetInitialData(_mapLayer, _data);

            return true;
        }

        /// <summary>
        /// This method should be called whenever from outside of this control something changes that affects the dirty state of the data.
        /// Schould be called e.g. from <see cref="LayerControl.SelectedDataChanged"/> event handler.
        /// </summary>
        public void UpdateDirtyState()
        {
            // Compares the current description with the baseline recorded in Init.
            DirtyChecker.DataChanged(_mapLayer, _data);
        }

        /// <summary>
        /// This method should be called whenever columns of the <see cref="Layer"/> of this instance have been changed.
        /// For example, the user may add new data to the layer and update the presentation.
        /// </summary>
        /// <param name="layer"></param>
        public bool UpdateAfterColumnsChanged(Layer layer)
        {
            // A change to some other layer, or a null layer, needs no work and still counts as
            // success; this method returns true on every path.
            if ( layer == null  ||  ! layer.Equals(_mapLayer.Layer) )
            {
                return true;
            }
            // Handlers stay off while the scale combo is rebuilt and reselected, so the rebuild
            // does not write a column key into _data.
            _controlEventHandlersEnabled = false;
            try
            {
                string selectedKey = null;
                // Index 0 holds the element-count text entry, not a Column, so only other indexes
                // are cast to read a key.
                if ( cmbScale.SelectedIndex != 0 )
                {
                    selectedKey = ( ( Column ) cmbScale.SelectedItem ).Key;
                }

                // The combo is rebuilt from the layer's current numeric columns, and the previous
                // choice is then found again by key rather than by position, because positions
                // shift when columns are added or removed.
                initScaleModeCombo();

                if ( selectedKey == null )  // there was nothing selected previously
                {
                    cmbScale.SelectedIndex = 0; // thus, select nothing - actually, this is already the behaviour of initScaleModeCombo(), but let's make it explicit
                }
                else
                {
                    for ( int i = 0; i < cmbScale.Items.Count; i++ )
                    {
                        Column column = cmbScale.Items[i] as Column;
                        if ( column != null  &&  column.Key == selectedKey )
                        {
                            cmbScale.SelectedIndex = i;
                            break;
                        }
                    }
                    if ( cmbScale.SelectedIndex == -1 )
                    {
                        cmbScale.SelectedIndex = 0; // if the column was removed from the layer select nothing
                    }
                }
            }
            catch ( Exception ex )
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                _controlEventHandlersEnabled = true;
            }

            return true;
        }

        /// <summary>
        /// Returns whether and text box of this control has focus.  Useful for figuring out if a keystroke is meant for the text box or to access shortcuts.
        /// </summary>
        public bool HasAnyTextboxFocus()
        {
            // Covers the four numeric text boxes, the only editable text fields in this control.
            return ntbLabelScale.Focused
                || ntbMaxClusterSymbolSize.Focused
                || ntbMinClusterElementCount.Focused
                || ntbMinClusterSymbolSize.Focused;
        }


        /// <summary>
        /// Gets the <see cref="ClusterPresentationDescription"/> being built with the settings made by the user.
        /// This can be considered the main outcome of using this control.
        /// </summary>
        public ClusterPresentationDescription ClusterData
        {
            get { return _data; }
        }

        /// <summary>
        /// Gets the point <see cref="MapLayer"/> for which the <see cref="ClusterData"/> is being built.
        /// </summary>
        public MapLayer MapLayer
        {
            get { return _mapLayer; }
        }

        /// <summary>
        /// Gets the <see cref="PresentationToolbar"/> used by this control.
        /// </summary>
        public PresentationToolbar Toolbar
        {
            get { return _toolbar; }
        }

        /// <summary>
        /// The message text associated with an initialization problem.  (Currently only happens when mapLayer has the wrong type.  So this links with DistributionControl, which relies on this.)
        /// </summary>
        public string InitializationErrorMessage
        {
            get { return _initializationErrorMessage; }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The colour combination box is disposed explicitly, only when the disposing
            // argument is true.
            if (disposing && !cbColorCombinations.IsDisposed)
            {
                cbColorCombinations.Dispose();
            }
            base.Dispose(disposing);
        }

        // ----------------------------- internal stuff ------------------------------------

        private void validateData()
        {
            // An uninitialised description is first replaced from the project's stored cluster
            // data for this layer key. Defaults and the project's legend strings are used only if
            // no stored data exists.
            if ( ! _data.IsInitialized )
            {
                // check if there is cluster data in the project file
                ClusterPresentationDescription dataFromProjectDescription = DialogManager.Instance.GetClusterData(_mapLayer.Layer.Key);
                if ( dataFromProjectDescription == null )
                {
                    // if not, create default cluster data
                    _data.InitDefault(_mapLayer.Application);
                    // overwrite default legend strings with project specific strings
                    _mapLayer.Presentations.Cluster.SetDefaultLegendStrings(_data);
                }
                else
                {
                    // if yes, take that
                    _data = dataFromProjectDescription.DeepClone();
                }
            }

            // The key "-2147483648" is the one stored when the first scale-combo entry is chosen.
            // Any other key must name an existing numeric column of the layer, or it falls back to
            // that value.
            if ( _data.ClusterColumnKey != "-2147483648" )   // special key for equal attributes
            {
                if ( ( ! _mapLayer.Layer.Columns.Exist(_data.ClusterColumnKey) )
                  || ( ! _mapLayer.Layer.Columns[_data.ClusterColumnKey].IsNumeric ) )
                {
                    _data.ClusterColumnKey = "-2147483648";
                }
            }

            // initControls indexes SymbolColors and ScaleLimits in parallel, so ranges are reset
            // to defaults if either array is missing, is empty, or has a different length from the
            // other.
            if ( _data.SymbolColors == null  ||  _data.SymbolColors.Length == 0
              || _data.ScaleLimits == null  ||  _data.ScaleLimits.Length == 0 
              || _data.SymbolColors.Length != _data.ScaleLimits.Length )
            {
                _data.InitDefaultRanges();
            }

            if ( _data.LabelFont == null )
            {
                _data.InitDefaultLabelFont();
            }

            if ( _data.ClusterSymbol == null  ||  _data.SinglePointSymbol == null )
            {
                _data.InitDefaultSymbols(_mapLayer.Application);
            }

            // Raises the label scale factor to at least 0.1, the lower limit of the label scale
            // text box; for example, 0 becomes 0.1.
            _data.LabelFontScaleFactor = Math.Max(_data.LabelFontScaleFactor, 0.1f);
        }

        /// <summary>
        /// Each edit in the control reports through this single call.
        /// </summary>
        private void dataChanged()
        {
            DirtyChecker.DataChanged(_mapLayer, _data);
        }

        /// <summary>
        /// Copies the combo's brushes into the current grid ranges, rebuilds and repaints the grid,
        /// and then copies bounds and colours back into _data.
        /// </summary>
        private void colorCombinationChanged()
        {
            setSelectedColorCombinationToRanges(rangeGridControl1.Ranges);

            rangeGridControl1.InitRanges();
            rangeGridControl1.Refresh();

            rangeControlSettingsToPresentation();
            dataChanged();
        }

        private void initControls()
        {
            // Every value below is set by code, so handlers stay off until the finally block.
            _controlEventHandlersEnabled = false;
            try
            {
                // Range control
                Api.Range[] newRanges = new Api.Range[_data.ScaleLimits.Length];
                // Each limit becomes a range in percent whose lower bound is the previous upper
                // bound. For example, limits 0.25, 0.5 and 1.0 give the ranges 0–25, 25–50 and
                // 50–100, and the first range always starts at 0.
                for ( int i = 0; i < _data.ScaleLimits.Length; i++ ) 
                {
                    newRanges[i]            = new Api.Range();
                    if ( i == 0 )            
                        newRanges[i].LowValue = 0;
                    else                    
                        newRanges[i].LowValue = ( decimal ) ( _data.ScaleLimits[i - 1] * 100 );
                    newRanges[i].HighValue  = ( decimal ) ( _data.ScaleLimits[i] * 100 );
                    // Each range's brush is built from the stored symbol colour at the same index.
                    newRanges[i].Brush      = new RgBrush(_data.SymbolColors[i]);
                }

                // Two decimal places keep percentage bounds such as 33.33 visible.
                rangeGridControl1.DecimalPlaces = 2;
                rangeGridControl1.SetCountColVisible(false);
                rangeGridControl1.Ranges = newRanges;
                rangeGridControl1.LayerMode = "RgBrush";
                rangeGridControl1.InitRanges();

                // color combination combo
                cbColorCombinations.DisplayColorCount = rangeGridControl1.Ranges.Length;
                cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();

                // cluster scale
                initScaleModeCombo();

                // cluster symbol sizes
                ntbMinClusterSymbolSize.DoubleValue = Math.Min(_data.MinClusterSymbolSize, _data.MaxClusterSymbolSize);
                ntbMaxClusterSymbolSize.DoubleValue = Math.Max(_data.MinClusterSymbolSize, _data.MaxClusterSymbolSize);

                // label scale
                if ( _data.LabelFontScaleFactor * 100 < scLabelScale.Minimum )
                {
                    scLabelScale.Value = scLabelScale.Minimum;
                }
                else if ( _data.LabelFontScaleFactor * 100 > scLabelScale.Maximum )
                {
                    scLabelScale.Value = scLabelScale.Maximum;
                }
                else
                {
                    scLabelScale.Value = ( int ) ( _data.LabelFontScaleFactor * 100f );
                }
                ntbLabelScale.DoubleValue = _data.LabelFontScaleFactor;

                ckbShowLabels.Checked = _data.LabelsVisible;
                // Called directly because setting Checked above fires no handler while the flag is
                // off.
                labelVisibilityChanged();

                // The scale list is filled only once, so calling Init again does not add the
                // default map scales a second time.
                if ( cmbMinClusterScale.Items.Count == 0 )
                {
                    cmbMinClusterScale.Init(GuiManager.RegioApplication.Settings.DefaultMapScales);
                }
                cmbMinClusterScale.ScaleValue = _data.ScaleLimitForVisibleClusterSymbols;

                ntbMinClusterElementCount.IntValue = _data.MinElementCount;

                // toolbar
                _toolbar.SetClasses(_data.ScaleLimits.Length);

                rangeGridControl1.Focus();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                _controlEventHandlersEnabled = true;
            }
        }


        private void initScaleModeCombo()
        {
            // Clearing the items resets SelectedIndex to -1, which the fallback at the end of this
            // method relies on.
            cmbScale.Items.Clear();

            // Entry 0 is always the element-count text. It is followed by the layer's numeric
            // columns in column order, and non-numeric columns are left out.
            cmbScale.Items.Add(GuiStrings.ClusterControl_CmbEntry_ScaleWithElementCount);
            for ( int i = 0; i < _mapLayer.Layer.Columns.Count; i++ )
            {
                if ( _mapLayer.Layer.Columns[i].IsNumeric )
                {
                    cmbScale.Items.Add(_mapLayer.Layer.Columns[i]);
                }
            }

            if ( _data.ClusterColumnKey == "-2147483648" )
            {
                cmbScale.SelectedIndex = 0;
            }
            else
            {
                // Starts at 1 because entry 0 is a string and casting it to Column would throw.
                for ( int i = 1; i < cmbScale.Items.Count; i++ )
                {
                    Column column = ( Column ) cmbScale.Items[i];
                    if ( column.Key == _data.ClusterColumnKey )
                    {
                        cmbScale.SelectedIndex = i;
                        break;
                    }
                }
            }
            // No match found, select the first entry
            if ( cmbScale.SelectedIndex == -1 )
            {
                cmbScale.SelectedIndex = 0;
            }
        }


        private void labelVisibilityChanged()
        {
            // Reads _data.LabelsVisible rather than the checkbox, so callers set the data before
            // calling this.
            if ( _data.LabelsVisible )
            {
                lblLabelScale.Enabled = true;
                scLabelScale.Enabled = true;
                ntbLabelScale.Enabled = true;
                lblLabelFont.Enabled = true;
                pnlLabelFont.Enabled = true;
            }
            else
            {
                lblLabelScale.Enabled = false;
                scLabelScale.Enabled = false;
                ntbLabelScale.Enabled = false;
                lblLabelFont.Enabled = false;
                pnlLabelFont.Enabled = false;
            }
        }

        #region RangeGridControl manipulation

        /// <summary>
        /// This method converts everything necessary after a change of the number of classes displayed in the rangegridcontrol 
        /// (settings in ClusterPresentationDescription, number of bounds etc.).
        /// </summary>
        /// <param name="newRangeCount">The new number of classes.</param>
        private void changeRangeCount(int newRangeCount)
        {
            // Rows are added or removed at the grid's current row, which is first clamped to the
            // last index of the new array.
            Api.Range[] newRanges = new Api.Range[newRangeCount];

            int difference = newRangeCount - rangeGridControl1.Ranges.Length;
            int currentRow = rangeGridControl1.CurrentRow;

            if ( currentRow > newRangeCount - 1 )
                currentRow = newRangeCount - 1;

            // if the new number of classes is greater than the old one, new ranges are inserted after the current row
            if ( difference > 0 )
            {
                // When growing, rows up to the current row are kept. The new rows split the gap
                // between the current row's upper bound and the next row's upper bound evenly, and
                // they copy the current row's brush, symbol and pen. Later rows shift down by the
                // difference.
                int i;
                for ( i = 0; i <= currentRow; i++ )
                {
                    newRanges[i] = rangeGridControl1.Ranges[i];
                }

                decimal gap;
                // When the current row is the last row there is no next bound, so the gap is 0 and
                // each new row has equal lower and upper bounds. For example, upper bounds 10, 20,
                // 30 with row 2 and a count of 4 add a range from 30 to 30.
                if ( currentRow == rangeGridControl1.Ranges.Length - 1 )
                    gap = 0;
                else
                {
                    gap = ( rangeGridControl1.Ranges[currentRow + 1].HighValue - rangeGridControl1.Ranges[currentRow].HighValue ) / ( difference + 1 );
                }

                for ( ; i <= currentRow + difference; i++ )
                {
                    // Example: upper bounds 10, 20, 30, current row 0 and a new count of 5 give a
                    // difference of 2 and a gap of (20−10)/3 ≈ 3.33. The new rows are 10–13.33 and
                    // 13.33–16.67.
                    Api.Range newRange = new Api.Range(rangeGridControl1.Ranges[currentRow].HighValue + ( i - 1 - currentRow ) * gap, rangeGridControl1.Ranges[currentRow].HighValue + ( i - currentRow ) * gap);
                    newRange.Brush = new RgBrush(rangeGridControl1.Ranges[currentRow].Brush);
                    newRange.Symbol = (RgSymbol)rangeGridControl1.Ranges[currentRow].Symbol.Clone();
                    newRange.Pen = new RgPen(rangeGridControl1.Ranges[currentRow].Pen);

                    newRanges[i] = newRange;
                }

                // The first shifted row gets a lower bound equal to the last new row's upper
                // bound, so the bounds stay continuous; in the example above, the old row 10–20
                // becomes 16.67–20.
                if ( i < newRangeCount )
                {
                    Api.Range newRange = rangeGridControl1.Ranges[i - difference];
                    newRange.LowValue = rangeGridControl1.Ranges[currentRow].HighValue + ( i - 1 - currentRow ) * gap;
                    newRanges[i] = newRange;
                    i++;
                }

                for ( ; i < newRangeCount; i++ )
                {
                    newRanges[i] = rangeGridControl1.Ranges[i - difference];
                }
            }
            // if the new number of classes is smaller than the old one, ranges after the current row are dropped
            else if ( difference < 0 )
            {
                // When shrinking, rows before the current row are kept and the next rows, starting
                // at the current row, are removed; the first row after the removed ones is widened
                // downward to close the gap.
                int i;
                decimal boundsMin = rangeGridControl1.Ranges[0].LowValue;
                for ( i = 0; i < currentRow; i++ )
                {
                    newRanges[i] = rangeGridControl1.Ranges[i];
                }

                // The difference is negative, so i jumps past the removed rows. For example, upper
                // bounds 10, 20, 30, 40 with current row 1 and a new count of 2 skip rows 1 and 2,
                // and row 3 becomes 10–40.
                i -= difference;
                if ( i < rangeGridControl1.Ranges.Length )
                {
                    // If the removed rows start at index 0, the surviving row takes the original
                    // lowest bound so the whole value range is still covered.
                    if ( i + difference == 0 ) // the first range keeps the original lower bound
                    {
                        newRanges[i + difference] = rangeGridControl1.Ranges[i];
                        newRanges[i + difference].LowValue = boundsMin;
                    }
                    else
                    {
                        newRanges[i + difference] = rangeGridControl1.Ranges[i];
                        newRanges[i + difference].LowValue = newRanges[i + difference - 1].HighValue;
                    }
                    i++;

                    for ( ; i < rangeGridControl1.Ranges.Length; i++ )
                    {
                        newRanges[i + difference] = rangeGridControl1.Ranges[i];
                    }
                }
            }

            // New brushes and ranges are set with handlers off, so the grid's change events do not
            // copy half-updated state into _data.
            _controlEventHandlersEnabled = false;
            try
            {
                // update every control affected by the new number of classes
                cbColorCombinations.DisplayColorCount = newRanges.Length;
                setSelectedColorCombinationToRanges(newRanges);

                rangeGridControl1.Ranges = newRanges;
                rangeGridControl1.InitRanges();
                rangeControlSettingsToPresentation();
                dataChanged();
            }
            catch ( Exception ex )
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                _controlEventHandlersEnabled = true;
            }
        }

        /// <summary>
        /// Converts the grid back to the stored form. Each upper bound in percent becomes a
        /// fraction, so 25 becomes 0.25, and lower bounds are not stored. Colours come from each
        /// range's brush foreground.
        /// </summary>
        private void rangeControlSettingsToPresentation()
        {
            _data.ScaleLimits = new float[rangeGridControl1.Ranges.Length];
            for ( int i = 0; i < rangeGridControl1.Ranges.Length; i++ )
            {
                _data.ScaleLimits[i] = ( float ) rangeGridControl1.Ranges[i].HighValue / 100f;
            }

            _data.SymbolColors = new Color[rangeGridControl1.Ranges.Length];
            for ( int i = 0; i < rangeGridControl1.Ranges.Length; i++ )
            {
                _data.SymbolColors[i] = rangeGridControl1.Ranges[i].Brush.ForeColor;
            }
        }

        /// <summary>
        /// The loop runs over the brushes, so ranges must have at least as many entries as the
        /// combo returns brushes.
        /// </summary>
        private void setSelectedColorCombinationToRanges(Api.Range[] ranges)
        {
            RgBrush[] brushes = cbColorCombinations.GetSelectedBrushes();
            for ( int i = 0; i < brushes.Length; i++ )
            {
                ranges[i].Brush = brushes[i];
            }
        }
        #endregion

        // ----------------------------- internal event handlers for the controls ------------------------------------

        private void handle_ClusterControl_SizeChanged(object sender, EventArgs e)
        {
            // Layout is stacked from the bottom. With a client height of 600 and a toolbar height
            // of 30, the toolbar top is 568. A pnlParams2 height of 100 puts its top at 466, and a
            // combo height of 20 puts the combo at 444. A grid starting at 100 then gets a height
            // of 342.
            pnlParams1.Size = new Size(ClientSize.Width, pnlParams1.Height);
            _toolbar.Location = new Point(_toolbar.Left, ClientSize.Height - _toolbar.Height - 2);
            pnlParams2.Location = new Point(pnlParams2.Left, ClientSize.Height - _toolbar.Height - 2 - 2 - pnlParams2.Height);
            pnlParams2.Size = new Size(ClientSize.Width, pnlParams2.Height);

            cbColorCombinations.Location = new Point(cbColorCombinations.Left, pnlParams2.Top - cbColorCombinations.Height - 2);
            cbColorCombinations.Size = new Size(ClientSize.Width, cbColorCombinations.Height);

            rangeGridControl1.Size = new Size(ClientSize.Width, cbColorCombinations.Top - rangeGridControl1.Top - 2);
            // The font preview is repainted because its panel may have changed width.
            pnlLabelFont.Refresh();
        }

        private void handle_rangeGridControl1_ToggleColorRampDirection(object sender, EventArgs e)
        {
            if ( !_controlEventHandlersEnabled )
            {
                return;
            }

            cbColorCombinations.ReverseSelection();
        }

        /// <summary>
        /// Runs without the guard check because loaded ranges replace the grid contents outright.
        /// Toolbar, grid, colour combo and _data are updated together while handlers are off.
        /// </summary>
        private void handle_rangeGridControl1_RangesLoaded(RangeBoundsMode rbm, Api.Range[] ranges)
        {
            _controlEventHandlersEnabled = false;
            try
            {
                _toolbar.SetClasses(ranges.Length);

                rangeGridControl1.Ranges = ranges;
                rangeGridControl1.InitRanges();

                cbColorCombinations.DisplayColorCount = ranges.Length;
                cbColorCombinations.SelectedObject = this.rangeGridControl1.GetBrushes();

                rangeControlSettingsToPresentation();
                dataChanged();
            }
            catch ( Exception ex )
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                _controlEventHandlersEnabled = true;
            }
        }

        /// <summary>
        /// Unlike RangeChanged, a property change may alter brushes, so the colour combo is
        /// resynced with the grid as well.
        /// </summary>
        private void handle_rangeGridControl1_PropertyChanged(object sender, EventArgs e)
        {
            if ( ! _controlEventHandlersEnabled )
            {
                return;
            }

            rangeControlSettingsToPresentation();

            cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();

            dataChanged();
        }

        private void handle_rangeGridControl1_RangeChanged(object sender, EventArgs e)
        {
            if ( ! _controlEventHandlersEnabled )
            {
                return;
            }

            rangeControlSettingsToPresentation();
            dataChanged();
        }

        private void handle_cbColorCombinations_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if ( ! _controlEventHandlersEnabled )
            {
                return;
            }
            colorCombinationChanged();
        }

        private void handle_cbColorCombinations_SelectedColorsReverted(object sender, EventArgs e)
        {
            if ( ! _controlEventHandlersEnabled )
            {
                return;
            }
            colorCombinationChanged();
        }

        private void handle_cbColorCombinations_TransparencyChanged(object sender, EventArgs e)
        {
            if ( ! _controlEventHandlersEnabled )
            {
                return;
            }
            colorCombinationChanged();
        }


        /// <summary>
        /// Index 0 stores the key "-2147483648"; any other index stores the key of the selected
        /// column.
        /// </summary>
        private void handle_cmbScale_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if ( ! _controlEventHandlersEnabled )
            {
                return;
            }
            if ( cmbScale.SelectedItem == null )
            {
                return;
            }

            if ( cmbScale.SelectedIndex == 0 )  // the first entry scales with the element count
            {
                _data.ClusterColumnKey = "-2147483648";
            }
            else
            {
                Column column = ( Column ) cmbScale.SelectedItem;
                _data.ClusterColumnKey = column.Key;
            }

            dataChanged();
        }

        private void handle_toolbar_ClassCountChanged(int count)
        {
            if ( ! _controlEventHandlersEnabled )
            {
                return;
            }
            try
            {
                // Errors during the rebuild are reported through the GUI handler instead of being
                // passed to the toolbar.
                changeRangeCount(count);
                dataChanged();
            }
            catch ( Exception ex )
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void handle_toolbar_LoadRangesClicked(object sender, EventArgs e)
        {
            rangeGridControl1.LoadRangesFromFile();
        }

        private void handle_toolbar_SaveRangesClicked(object sender, EventArgs e)
        {
            rangeGridControl1.SaveRangesToFile();
        }

        private void handle_pnlClusterSymbolDisplay_Paint(object sender, PaintEventArgs e)
        {
            // The symbol's active colour is set to a fixed preview colour only while it is drawn
            // and restored afterward, so the stored colour stays unchanged.
            Color oldColor = _data.ClusterSymbol.ActiveColor;

            _data.ClusterSymbol.ActiveColor = Color.FromArgb(255, 0x81, 0x80, 0x80);
            e.Graphics.SetClip(this.pnlClusterSymbolDisplay.ClientRectangle);
            _data.ClusterSymbol.DrawTo(e.Graphics, false, PreviewBackground.White, true);
            e.Graphics.ResetClip();

            _data.ClusterSymbol.ActiveColor = oldColor;
        }

        private void handle_pnlClusterSymbolDisplay_Click(object sender, EventArgs e)
        {
            GuiManager.Instance.BeforeShowModalDialog();          
            // A null result means the dialog was cancelled, and the current symbol is kept.
            RgSymbol symbol = Dialogs.PickSymbol(ParentForm, this, _data.ClusterSymbol, false, false);
            if ( symbol != null )
            {
                _data.ClusterSymbol = symbol.DeepClone();
                dataChanged();
                pnlClusterSymbolDisplay.Refresh();
            }
            GuiManager.Instance.AfterShowModalDialog();
        }

        private void handle_pnlSinglePointSymbolDisplay_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.SetClip(this.pnlSinglePointSymbolDisplay.ClientRectangle);
            _data.SinglePointSymbol.DrawTo(e.Graphics, false, PreviewBackground.White, true);
            e.Graphics.ResetClip();
        }

        private void handle_pnlSinglePointSymbolDisplay_Click(object sender, EventArgs e)
        {
            GuiManager.Instance.BeforeShowModalDialog();
            // Null means cancelled; otherwise the result of DeepClone replaces the stored
            // single-point symbol.
            RgSymbol symbol = Dialogs.PickSymbol(ParentForm, this, _data.SinglePointSymbol, true);
            if ( symbol != null )
            {
                _data.SinglePointSymbol = symbol.DeepClone();
                dataChanged();
                pnlSinglePointSymbolDisplay.Refresh();
            }
            GuiManager.Instance.AfterShowModalDialog();
        }

        private void handle_ntbMinClusterSymbolSize_ValueChanged(object sender, EventArgs e)
        {
            if ( ! _controlEventHandlersEnabled )
            {
                return;
            }

            // A minimum above the stored maximum is rejected by resetting the box to the stored
            // minimum; for example, with a maximum of 20, typing 25 restores the previous minimum.
            if ( ntbMinClusterSymbolSize.DoubleValue > _data.MaxClusterSymbolSize )
            {
                ntbMinClusterSymbolSize.DoubleValue = _data.MinClusterSymbolSize;
                return;
            }

            _data.MinClusterSymbolSize = ( float ) ntbMinClusterSymbolSize.DoubleValue;
            dataChanged();
        }

        private void handle_ntbMaxClusterSymbolSize_ValueChanged(object sender, EventArgs e)
        {
            if ( ! _controlEventHandlersEnabled )
            {
                return;
            }

            // A maximum below the stored minimum is rejected in the same way, by restoring the
            // stored maximum.
            if ( ntbMaxClusterSymbolSize.DoubleValue < _data.MinClusterSymbolSize )
            {
                ntbMaxClusterSymbolSize.DoubleValue = _data.MaxClusterSymbolSize;
                return;
            }

            _data.MaxClusterSymbolSize = ( float ) ntbMaxClusterSymbolSize.DoubleValue;
            dataChanged();
        }

        private void handle_pnlLabelFont_Click(object sender, EventArgs e)
        {
            // A null result means the dialog was cancelled, and the current font is kept.
            RgFont font = Dialogs.PickFont(ParentForm, this, _data.LabelFont, false);
            if (font != null)
            {
                _data.LabelFont = font;
                dataChanged();
                pnlLabelFont.Refresh();
            }
        }

        private void handle_pnlLabelFont_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                // Drawing is clipped to the panel so the preview text cannot paint outside it;
                // drawing errors are reported instead of thrown from the paint event.
                e.Graphics.SetClip(new Rectangle(0, 0, pnlLabelFont.Width, pnlLabelFont.Height));
                _data.LabelFont.DrawTo(e.Graphics, FontControl.PREVIEWTEXT, PreviewBackground.White);
                e.Graphics.ResetClip();
            }
            catch ( Exception ex )
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void handle_cmbMinClusterScale_ScaleValueChanged(object sender, EventArgs e)
        {
            if ( ! _controlEventHandlersEnabled )
            {
                return;
            }

            _data.ScaleLimitForVisibleClusterSymbols = cmbMinClusterScale.ScaleValue;
            dataChanged();
        }

        private void handle_ntbMinClusterElementCount_ValueChanged(object sender, EventArgs e)
        {
            if ( ! _controlEventHandlersEnabled )
            {
                return;
            }

            _data.MinElementCount = ntbMinClusterElementCount.IntValue;
            dataChanged();
        }


        private void handle_ntbLabelScale_ValueChanged(object sender, EventArgs e)
        {
            if ( ! _controlEventHandlersEnabled )
            {
                return;
            }
            // The flag is turned off here so that setting the slider does not run its handler and
            // write the factor back into this box.
            _controlEventHandlersEnabled = false;
            try
            {
                // The slider is clamped to 10–1000, while _data gets the typed value; for example,
                // 0.05 sets the slider to 10 and stores 0.05.
                if ( ntbLabelScale.DoubleValue * 100 < scLabelScale.Minimum )
                {
                    scLabelScale.Value = scLabelScale.Minimum;
                }
                else if ( ntbLabelScale.DoubleValue * 100 > scLabelScale.Maximum )
                {
                    scLabelScale.Value = scLabelScale.Maximum;
                }
                else
                {
                    scLabelScale.Value = ( int ) ( ntbLabelScale.DoubleValue * 100 );
                }
                _data.LabelFontScaleFactor = ( float ) ntbLabelScale.DoubleValue;
                dataChanged();
            }
            catch ( Exception ex )
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                _controlEventHandlersEnabled = true;
            }
        }

        private void handle_scLabelScale_ValueChanged(int Value)
        {
            if ( ! _controlEventHandlersEnabled )
            {
                return;
            }
            // Turned off so that setting the text box below does not run its handler and
            // reposition the slider.
            _controlEventHandlersEnabled = false;
            try
            {
                // A slider value of 125 stores a factor of 1.25.
                _data.LabelFontScaleFactor = scLabelScale.Value / 100f;
                ntbLabelScale.DoubleValue = _data.LabelFontScaleFactor;
                dataChanged();
            }
            catch ( Exception ex )
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                _controlEventHandlersEnabled = true;
            }
        }

        private void handle_ckbShowLabels_CheckedChanged(object sender, EventArgs e)
        {
            if ( ! _controlEventHandlersEnabled )
            {
                return;
            }

            _data.LabelsVisible = ckbShowLabels.Checked;
            labelVisibilityChanged();
            dataChanged();
        }

        private void handle_btnDefineSizes_Click(object sender, EventArgs e)
        {
            float minValue = _data.MinClusterSymbolSize;
            float maxValue = _data.MaxClusterSymbolSize;

            try
            {
                // The dialog edits copies of the sizes within 0.5–50 and returns true only when
                // they are accepted.
                if ( SizingManager.ShowSizeDialog(this, ref minValue, ref maxValue, 0.5f, 50f) )
                {
                    // Handlers are off so the min/max cross-checks do not run against half-updated
                    // values. The boxes show sizes rounded to one decimal, while _data keeps the
                    // exact values; for example, 3.14159 is shown as 3.1.
                    _controlEventHandlersEnabled = false;
                    ntbMinClusterSymbolSize.DoubleValue = Math.Round(minValue, 1);
                    ntbMaxClusterSymbolSize.DoubleValue = Math.Round(maxValue, 1);
                    _data.MinClusterSymbolSize = minValue;
                    _data.MaxClusterSymbolSize = maxValue;
                    dataChanged();
                }
            }
            catch
            {
            }
            finally
            {
                // Runs after the dialog whether or not it was accepted, and also after an
                // exception.
                _controlEventHandlersEnabled = true;
            }

        }

        // ----------------------------- designer layout ------------------------------------

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ClusterControl));
            pnlParams2 = new Panel();
            ntbLabelScale = new NumericTextBox();
            scLabelScale = new SliderControl();
            lblLabelScale = new Label();
            pnlLabelFont = new Panel();
            lblLabelFont = new Label();
            ckbShowLabels = new CheckBox();
            pnlParams1 = new Panel();
            btnDefineSizes = new Button();
            lblMaxClusterSymbolSize = new Label();
            lblMinClusterSymbolSize = new Label();
            ntbMaxClusterSymbolSize = new NumericTextBox();
            ntbMinClusterSymbolSize = new NumericTextBox();
            lblClusterSymbolSizes = new Label();
            lblScale = new Label();
            cmbScale = new ComboBox();
            cmbMinClusterScale = new MapScaleComboBox();
            lblMinClusterScale = new Label();
            ntbMinClusterElementCount = new NumericTextBox();
            lblMinClusterElementCount = new Label();
            pnlClusterSymbolDisplay = new Panel();
            lblClusterSymbol = new Label();
            cbColorCombinations = new ColorCombinationComboBox();
            _toolbar = new PresentationToolbar();
            rangeGridControl1 = new RangeGridControl();
            pnlSinglePointSymbolDisplay = new Panel();
            lblSinglePointSymbol = new Label();
            pnlParams2.SuspendLayout();
            pnlParams1.SuspendLayout();
            SuspendLayout();
            //
            // pnlParams2
            //
            pnlParams2.Controls.Add(ntbLabelScale);
            pnlParams2.Controls.Add(scLabelScale);
            pnlParams2.Controls.Add(lblLabelScale);
            pnlParams2.Controls.Add(pnlLabelFont);
            pnlParams2.Controls.Add(lblLabelFont);
            pnlParams2.Controls.Add(ckbShowLabels);
            resources.ApplyResources(pnlParams2, "pnlParams2");
            pnlParams2.Name = "pnlParams2";
            //
            // ntbLabelScale
            //
            resources.ApplyResources(ntbLabelScale, "ntbLabelScale");
            ntbLabelScale.CheckMinMax = false;
            ntbLabelScale.DoubleValue = 0d;
            ntbLabelScale.EmptyTextAllowed = false;
            ntbLabelScale.FormatStringForDoubles = null;
            ntbLabelScale.IntValue = 0;
            ntbLabelScale.MaxDouble = 100d;
            ntbLabelScale.MaxInt = 100;
            ntbLabelScale.MessageInvalidInput = "Invalid Input";
            ntbLabelScale.MessageOutOfLimit = "Out of limit";
            ntbLabelScale.MinDouble = 0d;
            ntbLabelScale.MinInt = 0;
            ntbLabelScale.Name = "ntbLabelScale";
            ntbLabelScale.ShowInvalidInputMessage = true;
            ntbLabelScale.Type = NumericTextBox.NumericType.Integer;
            //
            // scLabelScale
            //
            resources.ApplyResources(scLabelScale, "scLabelScale");
            scLabelScale.BackColor = Color.White;
            scLabelScale.Border3DSide = Border3DSide.All;
            scLabelScale.Border3DStyle = Border3DStyle.Flat;
            scLabelScale.Maximum = 500;
            scLabelScale.Minimum = 1;
            scLabelScale.Name = "scLabelScale";
            scLabelScale.ShowToolTips = false;
            scLabelScale.TickCount = 5;
            scLabelScale.ToolTipSuffix = ToolbarCustomizerStrings.ImportToolsWizard_ImportingSubtitle;
            scLabelScale.Value = 50;
            //
            // lblLabelScale
            //
            resources.ApplyResources(lblLabelScale, "lblLabelScale");
            lblLabelScale.Name = "lblLabelScale";
            //
            // pnlLabelFont
            //
            resources.ApplyResources(pnlLabelFont, "pnlLabelFont");
            pnlLabelFont.BorderStyle = BorderStyle.FixedSingle;
            pnlLabelFont.Cursor = Cursors.Hand;
            pnlLabelFont.Name = "pnlLabelFont";
            //
            // lblLabelFont
            //
            resources.ApplyResources(lblLabelFont, "lblLabelFont");
            lblLabelFont.Name = "lblLabelFont";
            //
            // ckbShowLabels
            //
            resources.ApplyResources(ckbShowLabels, "ckbShowLabels");
            ckbShowLabels.Name = "ckbShowLabels";
            ckbShowLabels.UseVisualStyleBackColor = true;
            //
            // pnlParams1
            //
            pnlParams1.Controls.Add(pnlSinglePointSymbolDisplay);
            pnlParams1.Controls.Add(lblSinglePointSymbol);
            pnlParams1.Controls.Add(btnDefineSizes);
            pnlParams1.Controls.Add(lblMaxClusterSymbolSize);
            pnlParams1.Controls.Add(lblMinClusterSymbolSize);
            pnlParams1.Controls.Add(ntbMaxClusterSymbolSize);
            pnlParams1.Controls.Add(ntbMinClusterSymbolSize);
            pnlParams1.Controls.Add(lblClusterSymbolSizes);
            pnlParams1.Controls.Add(lblScale);
            pnlParams1.Controls.Add(cmbScale);
            pnlParams1.Controls.Add(cmbMinClusterScale);
            pnlParams1.Controls.Add(lblMinClusterScale);
            pnlParams1.Controls.Add(ntbMinClusterElementCount);
            pnlParams1.Controls.Add(lblMinClusterElementCount);
            pnlParams1.Controls.Add(pnlClusterSymbolDisplay);
            pnlParams1.Controls.Add(lblClusterSymbol);
            resources.ApplyResources(pnlParams1, "pnlParams1");
            pnlParams1.Name = "pnlParams1";
            //
            // btnDefineSizes
            //
            btnDefineSizes.Cursor = Cursors.Hand;
            resources.ApplyResources(btnDefineSizes, "btnDefineSizes");
            btnDefineSizes.Image = IconResources.define_sizes_16;
            btnDefineSizes.Name = "btnDefineSizes";
            btnDefineSizes.UseVisualStyleBackColor = true;
            //
            // lblMaxClusterSymbolSize
            //
            resources.ApplyResources(lblMaxClusterSymbolSize, "lblMaxClusterSymbolSize");
            lblMaxClusterSymbolSize.Name = "lblMaxClusterSymbolSize";
            //
            // lblMinClusterSymbolSize
            //
            resources.ApplyResources(lblMinClusterSymbolSize, "lblMinClusterSymbolSize");
            lblMinClusterSymbolSize.Name = "lblMinClusterSymbolSize";
            //
            // ntbMaxClusterSymbolSize
            //
            ntbMaxClusterSymbolSize.CheckMinMax = false;
            ntbMaxClusterSymbolSize.DoubleValue = 0d;
            ntbMaxClusterSymbolSize.EmptyTextAllowed = false;
            ntbMaxClusterSymbolSize.FormatStringForDoubles = null;
            ntbMaxClusterSymbolSize.IntValue = 0;
            resources.ApplyResources(ntbMaxClusterSymbolSize, "ntbMaxClusterSymbolSize");
            ntbMaxClusterSymbolSize.MaxDouble = 100d;
            ntbMaxClusterSymbolSize.MaxInt = 100;
            ntbMaxClusterSymbolSize.MessageInvalidInput = "Invalid Input";
            ntbMaxClusterSymbolSize.MessageOutOfLimit = "Out of limit";
            ntbMaxClusterSymbolSize.MinDouble = 0d;
            ntbMaxClusterSymbolSize.MinInt = 0;
            ntbMaxClusterSymbolSize.Name = "ntbMaxClusterSymbolSize";
            ntbMaxClusterSymbolSize.ShowInvalidInputMessage = true;
            ntbMaxClusterSymbolSize.Type = NumericTextBox.NumericType.Integer;
            //
            // ntbMinClusterSymbolSize
            //
            ntbMinClusterSymbolSize.CheckMinMax = false;
            ntbMinClusterSymbolSize.DoubleValue = 0d;
            ntbMinClusterSymbolSize.EmptyTextAllowed = false;
            ntbMinClusterSymbolSize.FormatStringForDoubles = null;
            ntbMinClusterSymbolSize.IntValue = 0;
            resources.ApplyResources(ntbMinClusterSymbolSize, "ntbMinClusterSymbolSize");
            ntbMinClusterSymbolSize.MaxDouble = 100d;
            ntbMinClusterSymbolSize.MaxInt = 100;
            ntbMinClusterSymbolSize.MessageInvalidInput = "Invalid Input";
            ntbMinClusterSymbolSize.MessageOutOfLimit = "Out of limit";
            ntbMinClusterSymbolSize.MinDouble = 0d;
            ntbMinClusterSymbolSize.MinInt = 0;
            ntbMinClusterSymbolSize.Name = "ntbMinClusterSymbolSize";
            ntbMinClusterSymbolSize.ShowInvalidInputMessage = true;
            ntbMinClusterSymbolSize.Type = NumericTextBox.NumericType.Integer;
            //
            // lblClusterSymbolSizes
            //
            resources.ApplyResources(lblClusterSymbolSizes, "lblClusterSymbolSizes");
            lblClusterSymbolSizes.Name = "lblClusterSymbolSizes";
            //
            // lblScale
            //
            resources.ApplyResources(lblScale, "lblScale");
            lblScale.Name = "lblScale";
            //
            // cmbScale
            //
            resources.ApplyResources(cmbScale, "cmbScale");
            cmbScale.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbScale.FormattingEnabled = true;
            cmbScale.Name = "cmbScale";
            //
            // cmbMinClusterScale
            //
            cmbMinClusterScale.AllowsIrrelevantEntry = false;
            resources.ApplyResources(cmbMinClusterScale, "cmbMinClusterScale");
            cmbMinClusterScale.FormattingEnabled = true;
            cmbMinClusterScale.Name = "cmbMinClusterScale";
            cmbMinClusterScale.ScaleValue = float.NaN;
            //
            // lblMinClusterScale
            //
            resources.ApplyResources(lblMinClusterScale, "lblMinClusterScale");
            lblMinClusterScale.Name = "lblMinClusterScale";
            //
            // ntbMinClusterElementCount
            //
            resources.ApplyResources(ntbMinClusterElementCount, "ntbMinClusterElementCount");
            ntbMinClusterElementCount.CheckMinMax = false;
            ntbMinClusterElementCount.DoubleValue = 0d;
            ntbMinClusterElementCount.EmptyTextAllowed = false;
            ntbMinClusterElementCount.FormatStringForDoubles = null;
            ntbMinClusterElementCount.IntValue = 0;
            ntbMinClusterElementCount.MaxDouble = 10000000d;
            ntbMinClusterElementCount.MaxInt = 10000000;
            ntbMinClusterElementCount.MessageInvalidInput = "Invalid Input";
            ntbMinClusterElementCount.MessageOutOfLimit = "Out of limit";
            ntbMinClusterElementCount.MinDouble = 0d;
            ntbMinClusterElementCount.MinInt = 0;
            ntbMinClusterElementCount.Name = "ntbMinClusterElementCount";
            ntbMinClusterElementCount.ShowInvalidInputMessage = true;
            ntbMinClusterElementCount.Type = NumericTextBox.NumericType.Integer;
            //
            // lblMinClusterElementCount
            //
            resources.ApplyResources(lblMinClusterElementCount, "lblMinClusterElementCount");
            lblMinClusterElementCount.Name = "lblMinClusterElementCount";
            //
            // pnlClusterSymbolDisplay
            //
            resources.ApplyResources(pnlClusterSymbolDisplay, "pnlClusterSymbolDisplay");
            pnlClusterSymbolDisplay.Cursor = Cursors.Hand;
            pnlClusterSymbolDisplay.Name = "pnlClusterSymbolDisplay";
            //
            // lblClusterSymbol
            //
            resources.ApplyResources(lblClusterSymbol, "lblClusterSymbol");
            lblClusterSymbol.Name = "lblClusterSymbol";
            //
            // cbColorCombinations
            //
            cbColorCombinations.AddToPaletteEntryAvailable = true;
            cbColorCombinations.DisplayColorCount = 0;
            cbColorCombinations.DisplayMode = ColorCombinationComboBox.ListMode.All;
            cbColorCombinations.DrawMode = DrawMode.OwnerDrawVariable;
            cbColorCombinations.FormattingEnabled = true;
            resources.ApplyResources(cbColorCombinations, "cbColorCombinations");
            cbColorCombinations.Name = "cbColorCombinations";
            cbColorCombinations.SelectedItem = null;
            cbColorCombinations.SelectedObject = null;
            //
            // _toolbar
            //
            _toolbar.BackColor = Color.White;
            _toolbar.ButtonTooltip_Settings = ToolbarCustomizerStrings.ImportToolsWizard_ImportingSubtitle;
            _toolbar.ButtonVisible_DefineSizes = false;
            _toolbar.ButtonVisible_Distribution = false;
            _toolbar.ButtonVisible_EqualAttributes = false;
            _toolbar.ButtonVisible_LegendSettings = true;
            _toolbar.ButtonVisible_LoadSaveRanges = true;
            _toolbar.ButtonVisible_RangeBounds = false;
            _toolbar.ButtonVisible_RangeCount = true;
            _toolbar.ButtonVisible_Settings = false;
            _toolbar.ButtonVisible_ShowDataDistribution = false;
            _toolbar.ButtonVisible_ShowHideLayerObjects = false;
            resources.ApplyResources(_toolbar, "_toolbar");
            _toolbar.Name = "_toolbar";
            //
            // rangeGridControl1
            //
            rangeGridControl1.DecimalPlaces = 0;
            rangeGridControl1.LayerMode = "RgBrush";
            resources.ApplyResources(rangeGridControl1, "rangeGridControl1");
            rangeGridControl1.Name = "rangeGridControl1";
            rangeGridControl1.RangeBoundsMode = RangeBoundsMode.EqualIntervals;
            rangeGridControl1.Ranges = new Api.Range[0];
            rangeGridControl1.RangeStats = new int[0];
            rangeGridControl1.ShowContextMenu = false;
            rangeGridControl1.UnitString = ToolbarCustomizerStrings.ImportToolsWizard_ImportingSubtitle;
            //
            // pnlSinglePointSymbolDisplay
            //
            resources.ApplyResources(pnlSinglePointSymbolDisplay, "pnlSinglePointSymbolDisplay");
            pnlSinglePointSymbolDisplay.Cursor = Cursors.Hand;
            pnlSinglePointSymbolDisplay.Name = "pnlSinglePointSymbolDisplay";
            //
            // lblSinglePointSymbol
            //
            resources.ApplyResources(lblSinglePointSymbol, "lblSinglePointSymbol");
            lblSinglePointSymbol.Name = "lblSinglePointSymbol";
            //
            // ClusterControl
            //
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(pnlParams1);
            Controls.Add(pnlParams2);
            Controls.Add(cbColorCombinations);
            Controls.Add(_toolbar);
            Controls.Add(rangeGridControl1);
            MinimumSize = new Size(230, 520);
            Name = "ClusterControl";
            pnlParams2.ResumeLayout(false);
            pnlParams2.PerformLayout();
            pnlParams1.ResumeLayout(false);
            pnlParams1.PerformLayout();
            ResumeLayout(false);
        }

    }
}
