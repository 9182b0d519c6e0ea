/*
 * Shows a histogram of a map layer's data for one of several presentation kinds and lets the user
 * move, add and remove the boundaries of the presentation's value ranges directly on it. One of
 * the Init overloads must run first: it sets the mode, stores the keys and ranges, fills the bar
 * array and finds the full data extent. Zoom slider and scrollbar then choose a visible data
 * window that renderHistogram recomputes and draws into a bitmap. Mouse handlers on the picture
 * box hit-test the boundary positions recorded by the renderer, change the range array and report
 * it back through the ranges-changed delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19.HistogramControlHelpers;
using DrawnRangeLeftLimits = SymeLor.GeoMarketing.Api.HistogramRenderer.DrawnRangeLeftLimits;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19
{
    internal partial class HistogramControl : UserControl
    {
        #region enum ControlMode
        /// <summary>
        /// Selects the presentation kind; init, renderHistogram, refreshHistogram and
        /// dataValueToString branch on it to choose the histogram source, the value extent, the
        /// layer type and the number format.
        /// </summary>
        enum ControlMode
        {
            Simple,
            Symbol,
            Abc,
            AbcLimited,
            Delaunay,
            DistanceToMatchedLocation,
            DistanceToNextLocation,
            StarDistances,
            RubiniDistances,
            Radial,
            MatchedRadial,
            Prism,

            /// <summary>
            /// Value before any Init call; no branch in init or renderHistogram matches it, so
            /// nothing is computed or drawn until an Init overload sets a real mode.
            /// </summary>
            Undefined,
        }
        #endregion

        #region delegates
        /// <summary>
        /// Receives the complete range array each time a drag, insertion or removal ends, so the
        /// listener can take over the new boundaries.
        /// </summary>
        public delegate void HistogramRangesChangedDelegate(Range[] changedRanges);
        #endregion

        #region data members
        /// <summary>
        /// Source of the data, columns and presentation objects for every histogram call; null
        /// until init runs, which refreshHistogram checks.
        /// </summary>
        private MapLayer _mapLayer;
        /// <summary>
        /// Ordered value ranges whose boundaries are drawn on the histogram; the drag, insert and
        /// remove code keep each range's HighValue equal to the next range's LowValue.
        /// </summary>
        private Range[] _ranges;

        private string _columnKey = Int32.MinValue.ToString();
        /// <summary>
        /// Passed on to the renderer only; this class never evaluates it itself.
        /// </summary>
        private RangeBoundsMode _rangeBoundsMode = (RangeBoundsMode)0;

        private string _limitColumnKey = Int32.MinValue.ToString();

        private string _locationLayerKey = "";

        private string _matchColumnKey = Int32.MinValue.ToString();
        private string _locationMatchColumnKey = Int32.MinValue.ToString();

        private string _groupColumnKey = Int32.MinValue.ToString();
        private string _locationGroupColumnKey = Int32.MinValue.ToString();

        /// <summary>
        /// Used only by the distance modes, both in init and in renderHistogram.
        /// </summary>
        private GeoLengthUnit _lengthUnits;

        /// <summary>
        /// Used only by the Radial and MatchedRadial modes.
        /// </summary>
        private bool _useAbsoluteValues = false;

        /// <summary>
        /// Height of the bitmap the histogram is rendered into; the picture box stretches the
        /// bitmap to its own size.
        /// </summary>
        private const int MAX_RANGE_HEIGHT = 400;
        /// <summary>
        /// Number of histogram bars and width of the bitmap in pixels; HistogramViewWidth also
        /// returns it as the width of one unzoomed view.
        /// </summary>
        private const int BAR_COUNT = 500;

        /// <summary>
        /// Bar counts of the histogram; the histogram calls receive this array and the code reads
        /// it afterwards, so it keeps a fixed length of BAR_COUNT.
        /// </summary>
        private uint[] _barHeights = new uint[BAR_COUNT];
        /// <summary>
        /// Largest entry of _barHeights, computed only in init from the full-range histogram and
        /// handed to the renderer for vertical scaling.
        /// </summary>
        private uint _maxBarHeight = 0;

        private Bitmap _bitmap;

        /// <summary>
        /// Full data extent of the current presentation; the visible window is always a part of
        /// [_minValue, _maxValue] derived from zoom and scroll position.
        /// </summary>
        private decimal _minValue;
        private decimal _maxValue;

        /// <summary>
        /// Slider limits; ZOOM_SLIDER_MIN also serves as the divisor that turns a slider value into
        /// a zoom factor, so 10 means factor 1 and 50 means factor 5.
        /// </summary>
        private const int ZOOM_SLIDER_MIN = 10;
        private const int ZOOM_SLIDER_MAX = 50;

        // shift display actions disabled when this boolean is true
        private bool _hScrollbar_ValueChangedEvent_Enabled = true;
        // zoom actions disabled when this boolean is true
        private bool _zoomSlider_ValueChangedEvent_Enabled = true;

        /// <summary>
        /// contains the fraction of the scrollbar range that is left of the visible data range.
        /// this value is used to adapt the visible data range when changing the zoom level
        /// </summary>
        private decimal _fractionScrollbarPos = (decimal)0.05;

        /// <summary>
        /// nullable range with the coordinates of a visible range
        /// defined when a range boundary is selected by MouseDown
        /// </summary>
        private DrawnRangeLeftLimits? _rangeAtMouseDown;

        /// <summary>
        /// contains a list of range left boundaries and the x position where they are drawn
        /// </summary>
        private List<DrawnRangeLeftLimits> _drawnRangeLeftLimits = new List<DrawnRangeLeftLimits>();

        /// <summary>
        /// coordinate where the last range was drawn
        /// the right limit of the last range is the right limit of the presentation
        /// </summary>
        private int _lastDrawnRangeRightLimit = -1;

        /// <summary>
        /// indicates that the last range's right limit at the right end of the drawn ranges was selected
        /// </summary>
        private bool _lastRangeRightLimitHit = false;

        /// <summary>
        /// position of MouseDown action in the control's coordinates
        /// </summary>
        private Point _clickPosition;

        /// <summary>
        /// indicates that a range boundary was selected by MouseDown, set false by MouseUp
        /// </summary>
        private bool _hasRangeDragStarted = false;

        /// <summary>
        /// offsets for range dragging are taken into account
        /// _minOffset and _maxOffset limit the offsets
        /// </summary>
        private int _minOffset;
        /// <summary>
        /// Both offsets are in picture box pixels relative to the grabbed boundary; they stay 0
        /// when no drag is set up, which keeps the drag line in place.
        /// </summary>
        private int _maxOffset;

        /// <summary>
        /// dragged value, value that was clicked first or drag line position
        /// </summary>
        private decimal _dragValue;

        /// <summary>
        /// delegate to the presentation parameters panel
        /// </summary>
        private HistogramRangesChangedDelegate _delRangesChanged;

        /// <summary>
        /// control mode to distinguish which type of presentation is shown
        /// empty mode on initiation
        /// </summary>
        private ControlMode _mode = ControlMode.Undefined;

        /// <summary>
        /// helper window to observe x coordinates for scaling issue testing
        /// </summary>
        frmTest _frmTest = new frmTest();

        /// <summary>
        /// Initialized with the visible data bounds and view width each time the visible window
        /// changes; it turns pixel-derived values into display values and supplies the raster
        /// positions that drag lines snap to.
        /// </summary>
        private DisplayValueCalculator _displayValueCalculator = new DisplayValueCalculator();
        #endregion

        #region construction and initialization
        /// <summary>
        /// The designer's slider range 0..100 and value 50 are replaced here, so the control starts
        /// at zoom factor 1.
        /// </summary>
        public HistogramControl()
        {
            InitializeComponent();
            // Minimum is set before Maximum and Value so the later assignments fall inside the new
            // range.
            zoomSlider.Minimum = ZOOM_SLIDER_MIN;
            zoomSlider.Maximum = ZOOM_SLIDER_MAX;
            zoomSlider.TickCount = 5;
            zoomSlider.Value = ZOOM_SLIDER_MIN;

            // Rendering is tied to visibility: renderHistogram returns early while the control is
            // hidden and this handler redraws when it is shown.
            VisibleChanged += new EventHandler(handle_VisibleChanged);
            hScrollBar1.ValueChanged += new EventHandler(handle_hScrollBar1_ValueChanged);
            zoomSlider.ValueChanged += new SliderControl.ValueChangedEventHandler(handle_zoomSlider_ValueChanged);

            pictureBox.MouseMove += new MouseEventHandler(handle_pictureBox_MouseMove);
            pictureBox.MouseDown += new MouseEventHandler(handle_pictureBox_MouseDown);
            pictureBox.MouseUp += new MouseEventHandler(handle_pictureBox_MouseUp);

            // With the slider at 10 the label shows "100%".
            updateZoomLabel();

            // The value label only appears while a boundary is being dragged; drawRangeDragLine
            // shows it and MouseUp hides it again.
            lblRangeValue.Visible = false;
        }
        private void handle_lblMinValue_Click(object sender, EventArgs e)
        {
            if (!_frmTest.Visible)
            {
                _frmTest.Show((IWin32Window)GuiManager.Instance.MainForm);
            }
        }

        /// <summary>
        /// Presentation-dependent initialization.
        /// Initializes some private data members,
        /// calculates the histogram, renders it
        /// and and updates some UI elements
        /// </summary>
        #region presentation-dependent initiation methods
        public void Init(MapLayer mapLayer, SimplePresentationDescription spd, HistogramRangesChangedDelegate rangesChangedDelegate, bool isSymbol)
        {
            // Symbol and Simple modes use the same histogram source and value extent; they differ
            // only in the layer type refreshHistogram passes to the renderer.
            if (isSymbol)
            {
                _mode = ControlMode.Symbol;
            }
            else
            {
                _mode = ControlMode.Simple;
            }

            // The array's order is what init reads for this mode: column key at index 0, ranges at
            // 1, bounds mode at 2.
            init(mapLayer, rangesChangedDelegate,
                new object[] { spd.ColumnKey, spd.Ranges, spd.RangeBoundsMode });
        }
        public void Init(MapLayer mapLayer, AbcPresentationDescription apd, HistogramRangesChangedDelegate rangesChangedDelegate)
        {
            // The mode must be set before calling init, because init decides by _mode how to read
            // the parameter array.
            _mode = ControlMode.Abc;

            init(mapLayer, rangesChangedDelegate,
                new object[] { apd.ColumnKey, apd.Ranges, apd.RangeBoundsMode });
        }
        public void Init(MapLayer mapLayer, AbcLimitedPresentationDescription apd, HistogramRangesChangedDelegate rangesChangedDelegate)
        {
            // The limit column key sits between the column key and the ranges, so this mode's
            // array has four entries.
            _mode = ControlMode.AbcLimited;

            init(mapLayer, rangesChangedDelegate,
                new object[] { apd.ColumnKey, apd.LimitColumnKey, apd.Ranges, apd.RangeBoundsMode });
        }
        public void Init(MapLayer mapLayer, DelaunayPresentationDescription dpd, HistogramRangesChangedDelegate rangesChangedDelegate)
        {
            _mode = ControlMode.Delaunay;

            init(mapLayer, rangesChangedDelegate,
                new object[] { dpd.ColumnKey, dpd.Ranges, dpd.RangeBoundsMode });
        }
        public void Init(MapLayer mapLayer, DistanceToMatchedLocationPresentationDescription dpd, HistogramRangesChangedDelegate rangesChangedDelegate)
        {
            // Location layer key, match column, location match column, units, ranges and bounds
            // mode, in the order init reads them.
            _mode = ControlMode.DistanceToMatchedLocation;

            init(mapLayer, rangesChangedDelegate,
                new object[] { dpd.LocationLayerKey, dpd.MatchColumnKey, dpd.LocationMatchColumnKey, dpd.LengthUnits, dpd.Ranges, dpd.RangeBoundsMode });
        }
        public void Init(MapLayer mapLayer, DistanceToNextLocationPresentationDescription dpd, HistogramRangesChangedDelegate rangesChangedDelegate)
        {
            // Only the location layer key and units precede the ranges in this mode.
            _mode = ControlMode.DistanceToNextLocation;

            init(mapLayer, rangesChangedDelegate,
                new object[] { dpd.LocationLayerKey, dpd.LengthUnits, dpd.Ranges, dpd.RangeBoundsMode });
        }
        public void Init(MapLayer mapLayer, StarDistancesPresentationDescription spd, HistogramRangesChangedDelegate rangesChangedDelegate)
        {
            // Star and Rubini distance modes share the same six-entry parameter layout.
            _mode = ControlMode.StarDistances;

            init(mapLayer, rangesChangedDelegate,
                new object[] { spd.LocationLayerKey, spd.GroupColumnKey, spd.LocationGroupColumnKey, spd.LengthUnits, spd.Ranges, spd.RangeBoundsMode });
        }
        public void Init(MapLayer mapLayer, RubiniDistancesPresentationDescription rpd, HistogramRangesChangedDelegate rangesChangedDelegate)
        {
            _mode = ControlMode.RubiniDistances;

            init(mapLayer, rangesChangedDelegate,
                new object[] { rpd.LocationLayerKey, rpd.GroupColumnKey, rpd.LocationGroupColumnKey, rpd.LengthUnits, rpd.Ranges, rpd.RangeBoundsMode });
        }
        public void Init(MapLayer mapLayer, MatchedRadialPresentationDescription mpd, HistogramRangesChangedDelegate rangesChangedDelegate)
        {
            // Seven entries; the absolute-values flag at index 4 is cast to bool in init.
            _mode = ControlMode.MatchedRadial;

            init(mapLayer, rangesChangedDelegate,
                new object[] { mpd.LocationLayerKey, mpd.MatchColumnKey, mpd.LocationMatchColumnKey, mpd.ColumnKey, mpd.UseAbsoluteValues, mpd.Ranges, mpd.RangeBoundsMode });
        }
        public void Init(MapLayer mapLayer, RadialPresentationDescription rpd, HistogramRangesChangedDelegate rangesChangedDelegate)
        {
            // Five entries: location layer key, column key, absolute-values flag, ranges and
            // bounds mode.
            _mode = ControlMode.Radial;

            init(mapLayer, rangesChangedDelegate,
                new object[] { rpd.LocationLayerKey, rpd.ColumnKey, rpd.UseAbsoluteValues, rpd.Ranges, rpd.RangeBoundsMode });
        }
        public void Init(MapLayer mapLayer, PrismPresentationDescription ppd, HistogramRangesChangedDelegate rangesChangedDelegate)
        {
            // Handled like the Simple mode in init: extent taken from the column's minimum and
            // maximum.
            _mode = ControlMode.Prism;

            init(mapLayer, rangesChangedDelegate,
                new object[] { ppd.ColumnKey, ppd.Ranges, ppd.RangeBoundsMode });
        }
        #endregion

        /// <summary>
        /// on changes of the presentation description,
        /// Init must be called when a change of the columnkey is detected
        /// otherwise refresh the histogram and the UI interface
        /// </summary>
        #region presentation description change methods
        public void DescriptionChanged(SimplePresentationDescription spd)
        {
            // A new column needs a new value extent and bar array, so init runs again and resets
            // zoom and scroll; otherwise only the ranges change and the current zoom window is
            // kept.
            if (_columnKey != spd.ColumnKey)
            {
                init(_mapLayer, _delRangesChanged, new object[] { spd.ColumnKey, spd.Ranges, spd.RangeBoundsMode });
            }
            else
            {
                // The key is equal here, so this assignment leaves it unchanged; ranges and bounds
                // mode are what this branch actually updates.
                _columnKey = spd.ColumnKey;
                _ranges = spd.Ranges;
                _rangeBoundsMode = spd.RangeBoundsMode;

                // Recomputes the bars for the current visible window; it does nothing while the
                // control is hidden.
                renderHistogram();
            }
        }
        public void DescriptionChanged(AbcPresentationDescription apd)
        {
            // Same rule as for the Simple description: only a column change triggers a full
            // re-initialization.
            if (_columnKey != apd.ColumnKey)
            {
                init(_mapLayer, _delRangesChanged, new object[] { apd.ColumnKey, apd.Ranges, apd.RangeBoundsMode });
            }
            else
            {
                _columnKey = apd.ColumnKey;
                _ranges = apd.Ranges;
                _rangeBoundsMode = apd.RangeBoundsMode;

                renderHistogram();
            }
        }
        public void DescriptionChanged(AbcLimitedPresentationDescription apd)
        {
            // Either key differing triggers init, since both keys feed the histogram.
            if (_columnKey != apd.ColumnKey || _limitColumnKey != apd.LimitColumnKey)
            {
                init(_mapLayer, _delRangesChanged, new object[] { apd.ColumnKey, apd.LimitColumnKey, apd.Ranges, apd.RangeBoundsMode });
            }
            else
            {
                _columnKey = apd.ColumnKey;
                _limitColumnKey = apd.LimitColumnKey;
                _ranges = apd.Ranges;
                _rangeBoundsMode = apd.RangeBoundsMode;

                renderHistogram();
            }
        }
        public void DescriptionChanged(DelaunayPresentationDescription dpd)
        {
            if (_columnKey != dpd.ColumnKey)
            {
                init(_mapLayer, _delRangesChanged, new object[] { dpd.ColumnKey, dpd.Ranges, dpd.RangeBoundsMode });
            }
            else
            {
                _columnKey = dpd.ColumnKey;
                _ranges = dpd.Ranges;
                _rangeBoundsMode = dpd.RangeBoundsMode;

                renderHistogram();
            }
        }
        public void DescriptionChanged(DistanceToMatchedLocationPresentationDescription dpd)
        {
            // Length units are not part of this comparison, so a units change takes the else
            // branch and re-renders with the extent computed earlier.
            if (_locationLayerKey != dpd.LocationLayerKey || _matchColumnKey != dpd.MatchColumnKey || _locationMatchColumnKey != dpd.LocationMatchColumnKey)
            {
                init(_mapLayer, _delRangesChanged, new object[] { dpd.LocationLayerKey, dpd.MatchColumnKey, dpd.LocationMatchColumnKey, dpd.LengthUnits, dpd.Ranges, dpd.RangeBoundsMode });
            }
            else
            {
                _locationLayerKey = dpd.LocationLayerKey;
                _matchColumnKey = dpd.MatchColumnKey;
                _locationMatchColumnKey = dpd.LocationMatchColumnKey;

                // The units are taken over here and used by renderHistogram for the recomputed
                // bars.
                _lengthUnits = dpd.LengthUnits;
                _ranges = dpd.Ranges;
                _rangeBoundsMode = dpd.RangeBoundsMode;

                renderHistogram();
            }
        }
        public void DescriptionChanged(DistanceToNextLocationPresentationDescription dpd)
        {
            // Only the location layer key decides between re-initialization and a plain redraw in
            // this mode.
            if (_locationLayerKey != dpd.LocationLayerKey)
            {
                init(_mapLayer, _delRangesChanged, new object[] { dpd.LocationLayerKey, dpd.LengthUnits, dpd.Ranges, dpd.RangeBoundsMode });
            }
            else
            {
                _locationLayerKey = dpd.LocationLayerKey;
                _lengthUnits = dpd.LengthUnits;
                _ranges = dpd.Ranges;
                _rangeBoundsMode = dpd.RangeBoundsMode;

                renderHistogram();
            }
        }
        public void DescriptionChanged(StarDistancesPresentationDescription spd)
        {
            // Changing the location layer or either group column re-initializes; changes to units
            // or ranges alone are redrawn within the existing extent.
            if (_locationLayerKey != spd.LocationLayerKey || _groupColumnKey != spd.GroupColumnKey || _locationGroupColumnKey != spd.LocationGroupColumnKey)
            {
                init(_mapLayer, _delRangesChanged, new object[] { spd.LocationLayerKey, spd.GroupColumnKey, spd.LocationGroupColumnKey, spd.LengthUnits, spd.Ranges, spd.RangeBoundsMode });
            }
            else
            {
                _locationLayerKey = spd.LocationLayerKey;
                _groupColumnKey = spd.GroupColumnKey;
                _locationGroupColumnKey = spd.LocationGroupColumnKey;

                _lengthUnits = spd.LengthUnits;
                _ranges = spd.Ranges;
                _rangeBoundsMode = spd.RangeBoundsMode;

                renderHistogram();
            }
        }
        public void DescriptionChanged(RubiniDistancesPresentationDescription rpd)
        {
            // Same comparison as for star distances.
            if (_locationLayerKey != rpd.LocationLayerKey || _groupColumnKey != rpd.GroupColumnKey || _locationGroupColumnKey != rpd.LocationGroupColumnKey)
            {
                init(_mapLayer, _delRangesChanged, new object[] { rpd.LocationLayerKey, rpd.GroupColumnKey, rpd.LocationGroupColumnKey, rpd.LengthUnits, rpd.Ranges, rpd.RangeBoundsMode });
            }
            else
            {
                _locationLayerKey = rpd.LocationLayerKey;
                _groupColumnKey = rpd.GroupColumnKey;
                _locationGroupColumnKey = rpd.LocationGroupColumnKey;

                _lengthUnits = rpd.LengthUnits;
                _ranges = rpd.Ranges;
                _rangeBoundsMode = rpd.RangeBoundsMode;

                renderHistogram();
            }
        }
        public void DescriptionChanged(MatchedRadialPresentationDescription mpd)
        {
            // The absolute-values flag is not compared, so toggling it only re-renders within the
            // fixed 0..100 extent.
            if (_locationLayerKey != mpd.LocationLayerKey || _matchColumnKey != mpd.MatchColumnKey || _locationMatchColumnKey != mpd.LocationMatchColumnKey || _columnKey != mpd.ColumnKey)
            {
                init(_mapLayer, _delRangesChanged, new object[] { mpd.LocationLayerKey, mpd.MatchColumnKey, mpd.LocationMatchColumnKey, mpd.ColumnKey, mpd.UseAbsoluteValues, mpd.Ranges, mpd.RangeBoundsMode });
            }
            else
            {
                _locationLayerKey = mpd.LocationLayerKey;
                _matchColumnKey = mpd.MatchColumnKey;
                _locationMatchColumnKey = mpd.LocationMatchColumnKey;
                _columnKey = mpd.ColumnKey;

                _useAbsoluteValues = mpd.UseAbsoluteValues;
                _ranges = mpd.Ranges;
                _rangeBoundsMode = mpd.RangeBoundsMode;

                renderHistogram();
            }
        }
        public void DescriptionChanged(RadialPresentationDescription rpd)
        {
            // Location layer key and column key decide re-initialization for this mode.
            if (_locationLayerKey != rpd.LocationLayerKey || _columnKey != rpd.ColumnKey)
            {
                init(_mapLayer, _delRangesChanged, new object[] { rpd.LocationLayerKey, rpd.ColumnKey, rpd.UseAbsoluteValues, rpd.Ranges, rpd.RangeBoundsMode });
            }
            else
            {
                _locationLayerKey = rpd.LocationLayerKey;
                _columnKey = rpd.ColumnKey;

                _useAbsoluteValues = rpd.UseAbsoluteValues;
                _ranges = rpd.Ranges;
                _rangeBoundsMode = rpd.RangeBoundsMode;

                renderHistogram();
            }
        }
        public void DescriptionChanged(PrismPresentationDescription ppd)
        {
            // Only a column change re-initializes a prism presentation.
            if (_columnKey != ppd.ColumnKey)
            {
                init(_mapLayer, _delRangesChanged, new object[] { ppd.ColumnKey, ppd.Ranges, ppd.RangeBoundsMode });
            }
            else
            {
                _columnKey = ppd.ColumnKey;
                _ranges = ppd.Ranges;
                _rangeBoundsMode = ppd.RangeBoundsMode;

                renderHistogram();
            }
        }

        /// <summary>
        /// general initialization method
        /// fills the presentation description's properties into the object's data members
        /// </summary>
        /// <param name="mapLayer"></param>
        /// <param name="rangesChangedDelegate"></param>
        /// <param name="presentationParams"></param>
        private void init(MapLayer mapLayer, HistogramRangesChangedDelegate rangesChangedDelegate, object[] presentationParams)
        {
            // The delegate stored here is reused by every later DescriptionChanged call, which
            // passes it back into init.
            _mapLayer = mapLayer;
            _delRangesChanged = rangesChangedDelegate;

            // Each branch reads the parameter array in the layout packed by the matching Init
            // overload; a layout that differs fails in the casts with an exception.
            if (_mode == ControlMode.Simple || _mode == ControlMode.Symbol)
            {
                _columnKey = (string)presentationParams[0];
                _ranges = (Range[])presentationParams[1];
                _rangeBoundsMode = (RangeBoundsMode)presentationParams[2];

                // For column-based modes the full extent is the column's own minimum and maximum,
                // and the first histogram spans exactly that range.
                _minValue = _mapLayer.Layer.Columns[_columnKey].Minimum;
                _maxValue = _mapLayer.Layer.Columns[_columnKey].Maximum;

                _mapLayer.CreateHistogramInRange(_columnKey, _barHeights, _minValue, _maxValue);
            }
            else if (_mode == ControlMode.Abc)
            {
                _columnKey = (string)presentationParams[0];
                _ranges = (Range[])presentationParams[1];
                _rangeBoundsMode = (RangeBoundsMode)presentationParams[2];

                decimal percentage;
                decimal actualValue;
                // Percentage-based modes use a fixed extent of 0 to 100; the percentage and actual
                // value returned by CreateHistogram are not used afterwards.
                _minValue = 0;
                _maxValue = 100;

                _mapLayer.Presentations.Abc.CreateHistogram(_columnKey, _barHeights, out percentage, out actualValue);
            }
            else if (_mode == ControlMode.AbcLimited)
            {
                _columnKey = (string)presentationParams[0];
                _limitColumnKey = (string)presentationParams[1];
                _ranges = (Range[])presentationParams[2];
                _rangeBoundsMode = (RangeBoundsMode)presentationParams[3];

                decimal percentage;
                decimal actualValue;
                _minValue = 0;
                _maxValue = 100;

                _mapLayer.Presentations.AbcLimited.CreateHistogram(_columnKey, _limitColumnKey, _barHeights, out percentage, out actualValue);
            }
            else if (_mode == ControlMode.Delaunay)
            {
                _columnKey = (string)presentationParams[0];
                _ranges = (Range[])presentationParams[1];
                _rangeBoundsMode = (RangeBoundsMode)presentationParams[2];

                _minValue = _mapLayer.Layer.Columns[_columnKey].Minimum;
                _maxValue = _mapLayer.Layer.Columns[_columnKey].Maximum;

                _mapLayer.CreateHistogramInRange(_columnKey, _barHeights, _minValue, _maxValue);
            }
            else if (_mode == ControlMode.DistanceToMatchedLocation)
            {
                _locationLayerKey = (string)presentationParams[0];
                _matchColumnKey = (string)presentationParams[1];
                _locationMatchColumnKey = (string)presentationParams[2];

                _lengthUnits = (GeoLengthUnit)presentationParams[3];
                _ranges = (Range[])presentationParams[4];
                _rangeBoundsMode = (RangeBoundsMode)presentationParams[5];

                // The distance histograms deliver the extent themselves through the out
                // parameters, which replace these zeros.
                _minValue = 0;
                _maxValue = 0;

                _mapLayer.Presentations.DistanceToMatchedLocation.CreateHistogram(_locationLayerKey, _matchColumnKey, _locationMatchColumnKey, _lengthUnits, _barHeights, out _minValue, out _maxValue);
            }
            else if (_mode == ControlMode.DistanceToNextLocation)
            {
                _locationLayerKey = (string)presentationParams[0];
                _lengthUnits = (GeoLengthUnit)presentationParams[1];

                _ranges = (Range[])presentationParams[2];
                _rangeBoundsMode = (RangeBoundsMode)presentationParams[3];

                _minValue = 0;
                _maxValue = 0;

                _mapLayer.Presentations.DistanceToNextLocation.CreateHistogram(_locationLayerKey, _lengthUnits, _barHeights, out  _minValue, out _maxValue);
            }
            else if (_mode == ControlMode.StarDistances)
            {
                _locationLayerKey = (string)presentationParams[0];
                _groupColumnKey = (string)presentationParams[1];
                _locationGroupColumnKey = (string)presentationParams[2];

                _lengthUnits = (GeoLengthUnit)presentationParams[3];
                _ranges = (Range[])presentationParams[4];
                _rangeBoundsMode = (RangeBoundsMode)presentationParams[5];

                _minValue = 0;
                _maxValue = 0;

                _mapLayer.Presentations.StarDistances.CreateHistogram(_locationLayerKey, _groupColumnKey, _locationGroupColumnKey, _lengthUnits, _barHeights, out  _minValue, out _maxValue);
            }
            else if (_mode == ControlMode.RubiniDistances)
            {
                _locationLayerKey = (string)presentationParams[0];
                _groupColumnKey = (string)presentationParams[1];
                _locationGroupColumnKey = (string)presentationParams[2];

                _lengthUnits = (GeoLengthUnit)presentationParams[3];
                _ranges = (Range[])presentationParams[4];
                _rangeBoundsMode = (RangeBoundsMode)presentationParams[5];

                _minValue = 0;
                _maxValue = 0;

                _mapLayer.Presentations.RubiniDistances.CreateHistogram(_locationLayerKey, _groupColumnKey, _locationGroupColumnKey, _lengthUnits, _barHeights, out  _minValue, out _maxValue);
            }
            else if (_mode == ControlMode.MatchedRadial)
            {
                _locationLayerKey = (string)presentationParams[0];
                _matchColumnKey = (string)presentationParams[1];
                _locationMatchColumnKey = (string)presentationParams[2];
                _columnKey = (string)presentationParams[3];
                _useAbsoluteValues = (bool)presentationParams[4];

                _ranges = (Range[])presentationParams[5];
                _rangeBoundsMode = (RangeBoundsMode)presentationParams[6];

                decimal percentage;
                decimal actualValue;

                _minValue = 0;
                _maxValue = 100;

                _mapLayer.Presentations.MatchedRadial.CreateHistogram(_locationLayerKey, _matchColumnKey, _locationMatchColumnKey, _columnKey, _useAbsoluteValues, _barHeights, out percentage, out actualValue);
            }
            else if (_mode == ControlMode.Radial)
            {
                _locationLayerKey = (string)presentationParams[0];
                _columnKey = (string)presentationParams[1];
                _useAbsoluteValues = (bool)presentationParams[2];

                _ranges = (Range[])presentationParams[3];
                _rangeBoundsMode = (RangeBoundsMode)presentationParams[4];

                decimal percentage;
                decimal actualValue;

                _minValue = 0;
                _maxValue = 100;

                _mapLayer.Presentations.Radial.CreateHistogram(_locationLayerKey, _columnKey, _useAbsoluteValues, _barHeights, out percentage, out actualValue);
            }
            else if (_mode == ControlMode.Prism)
            {
                _columnKey = (string)presentationParams[0];
                _ranges = (Range[])presentationParams[1];
                _rangeBoundsMode = (RangeBoundsMode)presentationParams[2];

                _minValue = _mapLayer.Layer.Columns[_columnKey].Minimum;
                _maxValue = _mapLayer.Layer.Columns[_columnKey].Maximum;

                _mapLayer.CreateHistogramInRange(_columnKey, _barHeights, _minValue, _maxValue);
            }

            // The maximum is taken over the full-range histogram only; renderHistogram does not
            // recompute it, so zoomed views are scaled against this value.
            _maxBarHeight = 0;
            for (int i = 0; i < _barHeights.Length; i++)
            {
                _maxBarHeight = Math.Max(_maxBarHeight, _barHeights[i]);
            }

            // Draws the whole extent, matching the unzoomed state set up by the next lines.
            refreshHistogram(_minValue, _maxValue);

            // Initial scroll fraction; the first zoom step places the scrollbar at 5 % of its new
            // maximum, e.g. round(0.05 * 549) = 27 when zooming to a slider value of 20.
            _fractionScrollbarPos = (decimal)0.05;
            // Set without the event, so the scrollbar limits and value are reset directly here.
            setZoomSliderValue(ZOOM_SLIDER_MIN);
            // With minimum and maximum both 0, the view cannot scroll while zoom is at factor 1.
            setScrollbarMinMax(0, 0);
            setScrollbarValue(0);
            // True puts the full extent into the top labels and the display value calculator,
            // since the view shows everything right now.
            visibleDataRangeChanged(true);
            updateMinMaxLabels();
            // Re-enabled by the zoom handler only when the slider is above its minimum.
            hScrollBar1.Enabled = false;
        }
        #endregion
        #endregion

        #region methods
        /// <summary>
        /// returns the width of the visible presentation
        /// usually the same as count of the presentation's bars
        /// </summary>
        private int HistogramViewWidth
        {
            // The unzoomed view width in bitmap pixels, independent of the picture box's actual
            // width.
            get { return BAR_COUNT; }
        }

        /// <summary>
        /// recalculates the presentations values and renders them
        /// adds new UI data members
        /// </summary>
        private void renderHistogram()
        {
            // Hidden controls skip the recomputation; handle_VisibleChanged calls this method
            // again once the control is shown.
            if (!this.Visible) { return; }

            decimal lowerBound;
            decimal upperBound;
            // The histogram is recomputed for the visible window only, so zooming in gives finer
            // bars instead of enlarging the full-range bars.
            getVisibleDataBounds(out lowerBound, out upperBound);

            if (_mode == ControlMode.Simple || _mode == ControlMode.Symbol)
            {
                // Each mode first checks that the layers and columns it refers to still exist; if
                // one is missing the method returns and the previous bitmap stays on screen.
                if (!_mapLayer.Layer.Columns.Exist(_columnKey)) { return; }
                _mapLayer.CreateHistogramInRange(_columnKey, _barHeights, lowerBound, upperBound);
            }
            else if (_mode == ControlMode.Abc)
            {
                if (!_mapLayer.Layer.Columns.Exist(_columnKey)) { return; }
                _mapLayer.Presentations.Abc.CreateHistogramInRange(_columnKey, _barHeights, lowerBound, upperBound);
            }
            else if (_mode == ControlMode.AbcLimited)
            {
                if (!_mapLayer.Layer.Columns.Exist(_columnKey) || !_mapLayer.Layer.Columns.Exist(_limitColumnKey)) { return; }
                _mapLayer.Presentations.AbcLimited.CreateHistogramInRange(_columnKey, _limitColumnKey, _barHeights, lowerBound, upperBound);
            }
            else if (_mode == ControlMode.Delaunay)
            {
                if (!_mapLayer.Layer.Columns.Exist(_columnKey)) { return; }
                _mapLayer.CreateHistogramInRange(_columnKey, _barHeights, lowerBound, upperBound);
            }
            else if (_mode == ControlMode.DistanceToMatchedLocation)
            {
                // The location layer must exist before its columns can be looked up on the next
                // line.
                if (!_mapLayer.Map.Project.Layers.Exist(_locationLayerKey)) { return; }
                if (!_mapLayer.Map.Project.Layers[_locationLayerKey].Columns.Exist(_locationMatchColumnKey)) { return; }
                if (!_mapLayer.Layer.Columns.Exist(_matchColumnKey)) { return; }

                _mapLayer.Presentations.DistanceToMatchedLocation.CreateHistogramInRange(_locationLayerKey, _matchColumnKey, _locationMatchColumnKey, _lengthUnits, _barHeights, lowerBound, upperBound);
            }
            else if (_mode == ControlMode.DistanceToNextLocation)
            {
                if (!_mapLayer.Map.Project.Layers.Exist(_locationLayerKey)) { return; }

                _mapLayer.Presentations.DistanceToNextLocation.CreateHistogramInRange(_locationLayerKey, _lengthUnits, _barHeights, lowerBound, upperBound);
            }
            else if (_mode == ControlMode.StarDistances)
            {
                if (!_mapLayer.Map.Project.Layers.Exist(_locationLayerKey)) { return; }
                if (!_mapLayer.Map.Project.Layers[_locationLayerKey].Columns.Exist(_locationGroupColumnKey)) { return; }
                if (!_mapLayer.Layer.Columns.Exist(_groupColumnKey)) { return; }

                _mapLayer.Presentations.StarDistances.CreateHistogramInRange(_locationLayerKey, _groupColumnKey, _locationGroupColumnKey, _lengthUnits, _barHeights, lowerBound, upperBound);
            }
            else if (_mode == ControlMode.RubiniDistances)
            {
                // The location layer checks apply only when a location layer key is set; the group
                // column of the map layer is checked in both cases.
                if (_locationLayerKey != "")
                {
                    if (!_mapLayer.Map.Project.Layers.Exist(_locationLayerKey)) { return; }
                    if (!_mapLayer.Map.Project.Layers[_locationLayerKey].Columns.Exist(_locationGroupColumnKey)) { return; }
                }

                if (!_mapLayer.Layer.Columns.Exist(_groupColumnKey)) { return; }

                _mapLayer.Presentations.RubiniDistances.CreateHistogramInRange(_locationLayerKey, _groupColumnKey, _locationGroupColumnKey, _lengthUnits, _barHeights, lowerBound, upperBound);
            }
            else if (_mode == ControlMode.MatchedRadial)
            {
                if (!_mapLayer.Map.Project.Layers.Exist(_locationLayerKey)) { return; }
                if (!_mapLayer.Map.Project.Layers[_locationLayerKey].Columns.Exist(_locationMatchColumnKey)) { return; }
                if (!_mapLayer.Layer.Columns.Exist(_matchColumnKey)) { return; }

                _mapLayer.Presentations.MatchedRadial.CreateHistogramInRange(_locationLayerKey, _matchColumnKey, _locationMatchColumnKey, _columnKey, _useAbsoluteValues, _barHeights, lowerBound, upperBound);
            }
            else if (_mode == ControlMode.Radial)
            {
                if (!_mapLayer.Map.Project.Layers.Exist(_locationLayerKey)) { return; }
                if (!_mapLayer.Layer.Columns.Exist(_columnKey)) { return; }

                _mapLayer.Presentations.Radial.CreateHistogramInRange(_locationLayerKey, _columnKey, _useAbsoluteValues, _barHeights, lowerBound, upperBound);
            }
            // Prism is the last mode tested; the other modes never match this condition, so the
            // chain still computes at most one histogram.
            if (_mode == ControlMode.Prism)
            {
                if (!_mapLayer.Layer.Columns.Exist(_columnKey)) { return; }
                _mapLayer.CreateHistogramInRange(_columnKey, _barHeights, lowerBound, upperBound);
            }

            // The same bounds go to the renderer so the drawn range boundaries line up with the
            // recomputed bars.
            refreshHistogram(lowerBound, upperBound);

            // Forces an immediate repaint, which also removes any drag line drawn directly on the
            // picture box.
            pictureBox.Refresh();
        }

        /// <summary>
        /// renders a histogram as bitmap with the current presentation's settings
        /// </summary>
        private void refreshHistogram(decimal lowerBound, decimal upperBound)
        {
            // When the control becomes visible before any Init call, the mode is Undefined,
            // renderHistogram skips every branch and this check stops the drawing.
            if (_mapLayer == null) { return; }

            // The previous bitmap is disposed before the new one replaces it as background image.
            if (_bitmap != null) { _bitmap.Dispose(); }
            _bitmap = new Bitmap(BAR_COUNT, MAX_RANGE_HEIGHT);
            Graphics g = Graphics.FromImage(_bitmap);

            // The layer type of the map layer is used unless the mode forces Polygon for Delaunay
            // or Symbol for the symbol presentation.
            LayerType layerType = _mapLayer.Layer.Type;
            if (_mode == ControlMode.Delaunay)
            {
                layerType = LayerType.Polygon;
            }
            else if (_mode == ControlMode.Symbol)
            {
                layerType = LayerType.Symbol;
            }

            // Besides drawing, the renderer fills _drawnRangeLeftLimits and
            // _lastDrawnRangeRightLimit with bitmap x positions, which all the mouse hit-testing
            // and drag limits read later.
            HistogramRenderer.RenderHistogramInRange(_barHeights, _maxBarHeight, lowerBound, upperBound, _ranges, _rangeBoundsMode, g, new Rectangle(0, 0, _bitmap.Width, _bitmap.Height), layerType, _drawnRangeLeftLimits, ref _lastDrawnRangeRightLimit);
            g.Dispose();

            // The picture box stretches this 500 by 400 bitmap to its own size, so bitmap and
            // screen x positions have to be converted with the helper methods.
            pictureBox.BackgroundImage = _bitmap;
        }

        /// <summary>
        /// updates labels showing the visible data values' bounds
        /// </summary>
        /// <param name="useMinMax"></param>
        private void visibleDataRangeChanged(bool useMinMax)
        {
            // True is used by init, where the view shows the full extent; scroll and zoom handlers
            // pass false to take the bounds from the current window.
            if (useMinMax)
            {
                lblLeftValue.Text = dataValueToString(_minValue);
                lblRightValue.Text = dataValueToString(_maxValue);

                // The calculator must match the shown window, otherwise mouse positions would map
                // to values of another zoom or scroll state.
                _displayValueCalculator.Init(_minValue, _maxValue, HistogramViewWidth);
            }
            else
            {
                decimal leftBound;
                decimal rightBound;
                getVisibleDataBounds(out leftBound, out rightBound);
                lblLeftValue.Text = dataValueToString(leftBound);
                lblRightValue.Text = dataValueToString(rightBound);

                _displayValueCalculator.Init(leftBound, rightBound, HistogramViewWidth);
            }
        }

        /// <summary>
        /// updates minimum and maximum value labels
        /// </summary>
        private void updateMinMaxLabels()
        {
            // These bottom labels always show the full extent, while lblLeftValue and
            // lblRightValue at the top show the visible window.
            lblMinValue.Text = dataValueToString(_minValue);
            lblMaxValue.Text = dataValueToString(_maxValue);
        }

        /// <summary>
        /// updates the zoom level label
        /// </summary>
        private void updateZoomLabel()
        {
            // The slider value times 10 gives the percentage, so 10 shows "100%" and 50 shows
            // "500%".
            lblZoom.Text = (zoomSlider.Value * ZOOM_SLIDER_MIN).ToString() + "%";
        }

        /// <summary>
        /// formats the number of decimal places in a value string according to the presentation's colunm's decimal places
        /// </summary>
        /// <param name="dataValue"></param>
        /// <returns></returns>
        private string dataValueToString(decimal dataValue)
        {
            int decimalPlaces = 0;
            // Distance and radial modes always show two decimal places; the other modes take the
            // decimal places of the presentation's column.
            if (_mode == ControlMode.DistanceToMatchedLocation ||
                _mode == ControlMode.DistanceToNextLocation ||
                _mode == ControlMode.StarDistances ||
                _mode == ControlMode.RubiniDistances ||
                _mode == ControlMode.MatchedRadial ||
                _mode == ControlMode.Radial)
            {
                decimalPlaces = 2;
            }
            else
            {
                decimalPlaces = _mapLayer.Layer.Columns[_columnKey].DecimalPlaces;
            }
            // Uses the "N" format of the current culture, so 1234.5 with two places shows as
            // "1,234.50" in an English culture.
            return dataValue.ToString("N" + decimalPlaces.ToString());
        }
        #endregion

        #region UI setting methods
        /// <summary>
        /// set a zoom slider value
        /// prevent execution of the assigned event method
        /// </summary>
        /// <param name="value"></param>
        private void setZoomSliderValue(int value)
        {
            // The flag makes handle_zoomSlider_ValueChanged return early; an exception from the
            // setter is swallowed, and the finally block restores the flag in both cases.
            _zoomSlider_ValueChangedEvent_Enabled = false;
            try
            {
                zoomSlider.Value = value;
            }
            catch { return; }
            finally
            {
                _zoomSlider_ValueChangedEvent_Enabled = true;
            }
        }

        /// <summary>
        /// sets a scrollbar value
        /// prevents execution of the assigned event method
        /// </summary>
        /// <param name="value"></param>
        private void setScrollbarValue(int value)
        {
            // Same guard for the scrollbar handler, so a programmatic position change neither
            // re-renders nor overwrites _fractionScrollbarPos.
            _hScrollbar_ValueChangedEvent_Enabled = false;
            try
            {
                hScrollBar1.Value = value;
            }
            catch { return; }
            finally
            {
                _hScrollbar_ValueChangedEvent_Enabled = true;
            }
        }

        /// <summary>
        /// sets the maximum and the minimum of a scrollbar
        /// prevents execution of the assigned event method
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        private void setScrollbarMinMax(int min, int max)
        {
            // Both limits change under one guard, so any ValueChanged raised while the limits
            // change is ignored.
            _hScrollbar_ValueChangedEvent_Enabled = false;
            try
            {
                hScrollBar1.Minimum = min;
                hScrollBar1.Maximum = max;
            }
            catch { return; }
            finally
            {
                _hScrollbar_ValueChangedEvent_Enabled = true;
            }
        }
        #endregion

        #region coordinate calculation methods
        /// <summary>
        /// returns the width of the visible data portion in absolute data value units
        /// </summary>
        /// <returns></returns>
        private decimal getVisibleDataRangeWidth()
        {
            // The full extent divided by the zoom factor, e.g. extent 0 to 1000 at slider value 20
            // gives 10 / 20 * 1000 = 500 visible data units.
            return new decimal(ZOOM_SLIDER_MIN) / (decimal)zoomSlider.Value * (_maxValue - _minValue);
        }

        /// <summary>
        /// calculates the left and right border of the visible data portion
        /// </summary>
        /// <param name="leftBound"></param>
        /// <param name="rightBound"></param>
        private void getVisibleDataBounds(out decimal leftBound, out decimal rightBound)
        {
            // Scroll position over the zoomed total width gives the left fraction of the extent:
            // value 500 of total width 1000 with extent 0 to 1000 gives leftBound 500 and
            // rightBound 1000.
            leftBound = _minValue + (decimal)hScrollBar1.Value / getTotalHistogramWidth() * (_maxValue - _minValue);
            rightBound = leftBound + getVisibleDataRangeWidth();
        }

        /// <summary>
        /// gets a data value from a x-coordinate relative to the pictureBox
        /// </summary>
        /// <param name="xPosition"></param>
        /// <returns></returns>
        private decimal getDataValueFromPosition(int xPosition)
        {
            // The exact value is passed through the display value calculator, which is set to the
            // current visible window.
            decimal floatingPointResult = getExactDataValueFromPosition(xPosition);
            return _displayValueCalculator.GetDisplayValue(floatingPointResult);
        }

        /// <summary>
        /// calculates the exact data value without checking a possible correction based on the presentation's columns decimal digits
        /// </summary>
        /// <param name="xPosition"></param>
        /// <returns></returns>
        private decimal getExactDataValueFromPosition(int xPosition)
        {
            decimal visibleLeftBound;
            decimal visibleRightBound;

            // Picture box pixels are mapped linearly onto the visible window; with width 273, x =
            // 136 and window 0 to 1000 the result is about 498.17.
            decimal fractionPosition = (decimal)xPosition / pictureBox.Width;

            getVisibleDataBounds(out visibleLeftBound, out visibleRightBound);

            return visibleLeftBound + fractionPosition * (visibleRightBound - visibleLeftBound);
        }

        /// <summary>
        /// returns the width of the total histogram in the absolute number's pixel units
        /// calculated from the zoom slider and the histogram's defined width in HistogramViewWidth
        /// </summary>
        /// <returns></returns>
        private decimal getTotalHistogramWidth()
        {
            // Zoom factor times view width: slider value 20 gives 20 / 10 * 500 = 1000 pixels, of
            // which 500 are visible at once.
            return (decimal)zoomSlider.Value / ZOOM_SLIDER_MIN * HistogramViewWidth;
        }

        /// <summary>
        /// calculate a pixel position of the picture box from a pixel position of the bitmap
        /// bitmap's and pictureBox's width may differ
        /// </summary>
        /// <param name="xBmp"></param>
        /// <returns></returns>
        private int bmpPixelToPictBoxPixelX(int xBmp)
        {
            // Scales by picture box width over bitmap width; with widths 273 and 500, bitmap x 250
            // gives 136.5, which decimal Math.Round rounds to the even value 136.
            return (int)Math.Round(pictureBox.Width / (decimal)_bitmap.Width * xBmp);
        }

        /// <summary>
        /// calculate a pixel position of the bitmap from a pixel position of the picture box
        /// bitmap's and pictureBox's width may differ
        /// </summary>
        /// <param name="xPB"></param>
        /// <returns></returns>
        private int pictBoxPixelToBmpPixelX(int xPB)
        {
            // The inverse scaling; picture box x 136 with widths 273 and 500 gives about 249.08,
            // rounded to 249.
            return (int)Math.Round(_bitmap.Width / (decimal)pictureBox.Width * xPB);
        }
        #endregion

        #region range dragging
        /// <summary>
        /// limit the offsets that are used for line drawing when a range boundary is dragged
        /// set reset offset limit variables first
        /// </summary>
        private void setDragOffsetLimits()
        {
            // The limits start at 0 so that a grabbed boundary not found below keeps the drag line
            // fixed.
            resetDragLimits();

            int i = -1;
            // A grabbed left boundary is looked up by its range index in the recorded list,
            // because its neighbours in that list limit how far it can move.
            if (_rangeAtMouseDown != null)
            {
                DrawnRangeLeftLimits drl = (DrawnRangeLeftLimits)_rangeAtMouseDown;
                for (int j = 0; j < _drawnRangeLeftLimits.Count; j++)
                {
                    if (drl.RangeIndex == _drawnRangeLeftLimits[j].RangeIndex)
                    {
                        i = j;
                        break;
                    }
                }

                // The grabbed boundary is not in the current list, so both limits stay 0.
                if (i == -1) { return; }

                if (i == 0)
                {
                    // The first drawn boundary can be moved left as far as picture box x 0.
                    _minOffset = -bmpPixelToPictBoxPixelX(_drawnRangeLeftLimits[0].XPosition);
                }
                else
                {
                    // Other boundaries stop one pixel right of the previous boundary: with
                    // boundaries at x 50 and 100, grabbing the one at 100 gives a minimum offset
                    // of -49, so the line can reach x 51.
                    _minOffset = -(bmpPixelToPictBoxPixelX(_drawnRangeLeftLimits[i].XPosition) - bmpPixelToPictBoxPixelX(_drawnRangeLeftLimits[i - 1].XPosition)) + 1;
                }

                // To the right, the next recorded boundary, the last range's right limit or the
                // picture box edge bounds the drag, in that order of preference.
                if (_drawnRangeLeftLimits.Count > i + 1)
                {
                    _maxOffset = bmpPixelToPictBoxPixelX(_drawnRangeLeftLimits[i + 1].XPosition) - bmpPixelToPictBoxPixelX(_drawnRangeLeftLimits[i].XPosition - 1);
                }
                else
                {
                    if (_lastDrawnRangeRightLimit != -1)
                    {
                        _maxOffset = bmpPixelToPictBoxPixelX(_lastDrawnRangeRightLimit) - bmpPixelToPictBoxPixelX(_drawnRangeLeftLimits[i].XPosition - 1);
                    }
                    else
                    {
                        // With no right limit recorded, the boundary can reach one pixel before
                        // the right edge of the picture box.
                        _maxOffset = pictureBox.Width - bmpPixelToPictBoxPixelX(_drawnRangeLeftLimits[i].XPosition) - 1;
                    }
                }
            }
            else if (_lastRangeRightLimitHit && _lastDrawnRangeRightLimit != -1)
            {
                // When the last range's right limit is grabbed, it can move left up to one pixel
                // past the last left boundary, or up to x 1 when no left boundary was drawn.
                if (_drawnRangeLeftLimits.Count > 0)
                {
                    _minOffset = -(bmpPixelToPictBoxPixelX(_lastDrawnRangeRightLimit) - bmpPixelToPictBoxPixelX(_drawnRangeLeftLimits[_drawnRangeLeftLimits.Count - 1].XPosition)) + 1;
                }
                else
                {
                    _minOffset = -bmpPixelToPictBoxPixelX(_lastDrawnRangeRightLimit) + 1;
                }
                // To the right it can move up to one pixel before the picture box edge.
                _maxOffset = pictureBox.Width - bmpPixelToPictBoxPixelX(_lastDrawnRangeRightLimit) - 1;
            }
        }

        /// <summary>
        /// resets drag offset limits
        /// </summary>
        private void resetDragLimits()
        {
            _minOffset = 0;
            _maxOffset = 0;
        }

        /// <summary>
        /// checks an offset against the previously defined minimum and maximum offset values
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        private int limitOffset(int offset)
        {
            // Clamps the mouse offset into [_minOffset, _maxOffset]; with both 0 every offset
            // becomes 0.
            offset = Math.Max(_minOffset, offset);
            offset = Math.Min(_maxOffset, offset);

            return offset;
        }

        /// <summary>
        /// calculates the range that is at a specific x position of the picuture box
        /// when it is near a range's left boundary.
        /// </summary>
        /// <param name="cursorPosX"></param>
        /// <returns></returns>
        private DrawnRangeLeftLimits? getRangeAtCursor(int cursorPosX)
        {
            // Returns the first recorded boundary whose screen position lies within an 8 pixel
            // window around the cursor, from 4 pixels left to 3 pixels right.
            for (int i = 0; i < _drawnRangeLeftLimits.Count; i++)
            {
                int posX = bmpPixelToPictBoxPixelX(_drawnRangeLeftLimits[i].XPosition);

                // The window is checked in list order, so of two boundaries closer together than
                // the window the earlier one wins.
                if (cursorPosX >= posX - 4 && cursorPosX <= posX + 3)
                {
                    return _drawnRangeLeftLimits[i];
                }
            }
            return null;
        }

        /// <summary>
        /// checks if position is at the right end of the last range
        /// </summary>
        /// <param name="cursorPosX"></param>
        /// <returns></returns>
        private bool isCursorAtLastRangeRightLimit(int cursorPosX)
        {
            // -1 means the renderer recorded no right limit, so nothing can be hit there.
            if (_lastDrawnRangeRightLimit == -1) { return false; }
            int posX = bmpPixelToPictBoxPixelX(_lastDrawnRangeRightLimit);
            return (cursorPosX >= posX - 4 && cursorPosX <= posX + 3);
        }

        /// <summary>
        /// draws a line when a range boundary is dragged or another position is clicked
        /// </summary>
        /// <param name="offset"></param>
        private void drawRangeDragLine(int offset)
        {
            int posX = 0;
            decimal currentRangeValue = 0;
            // The start position and current value come either from the last range's HighValue or
            // from the grabbed range's LowValue, matching what rangeDragFinish later writes.
            if (_lastRangeRightLimitHit)
            {
                posX = _lastDrawnRangeRightLimit;
                currentRangeValue = _ranges[_ranges.Length - 1].HighValue;
            }
            else
            {
                DrawnRangeLeftLimits drl = ((DrawnRangeLeftLimits)_rangeAtMouseDown);
                posX = drl.XPosition;
                currentRangeValue = _ranges[drl.RangeIndex].LowValue;
            }

            // The boundary is kept in picture box pixels so the mouse offset can be added
            // directly.
            int posXPB = bmpPixelToPictBoxPixelX(posX);

            // search for boundary exactly at cursor position
            bool posIsRangeBoundary = false;
            DisplayValueCalculator.RasterPosition rasterPosAtCursor = new DisplayValueCalculator.RasterPosition();
            // The line snaps to the first raster position of the display value calculator lying
            // less than 7 picture box pixels from boundary plus offset, and takes that position's
            // value.
            for (int i = 0; i < _displayValueCalculator.RasterPositions.Count; i++)
            {
                int rasterPosXPB = bmpPixelToPictBoxPixelX(Convert.ToInt32(_displayValueCalculator.RasterPositions[i].XPosition));
                if (Math.Abs((posXPB + offset) - rasterPosXPB) < 7)
                {
                    posIsRangeBoundary = true;
                    rasterPosAtCursor = _displayValueCalculator.RasterPositions[i];
                    break;
                }
            }

            int posCursorX = 0;
            // When snapped, line and value both come from the raster position instead of the exact
            // mouse offset.
            if (posIsRangeBoundary)
            {
                posCursorX = bmpPixelToPictBoxPixelX(Convert.ToInt32(rasterPosAtCursor.XPosition));
                _dragValue = rasterPosAtCursor.Value;
            }
            else
            {
                //drag offset is a value drag not a position drag
                posCursorX = posXPB + offset;

                // With offset 0 and no raster position nearby, the boundary's current value is
                // kept, so grabbing without moving leaves the range value as it was.
                _dragValue = (offset == 0) ? currentRangeValue : getDataValueFromPosition(posXPB + offset);
            }

            // The line is drawn straight onto the picture box, not into the bitmap, so the next
            // Refresh erases it; MouseMove refreshes before every redraw.
            Graphics g = this.pictureBox.CreateGraphics();
            g.DrawLine(Pens.DarkGray, new Point(posCursorX, 0), new Point(posCursorX, pictureBox.Height));
            g.Dispose();

            //position is the position of the clicked range position and the drag offset
            int posLabelX = _clickPosition.X + offset - (lblRangeValue.Width / 2);

            // The label is centred on the click position plus offset and clamped so it stays fully
            // inside the picture box width.
            posLabelX = Math.Max(0, posLabelX);
            posLabelX = Math.Min(pictureBox.Width - lblRangeValue.Width, posLabelX);

            // The label shows the value that rangeDragFinish will store on MouseUp.
            lblRangeValue.Text = dataValueToString(_dragValue);

            lblRangeValue.Location = new Point(posLabelX, pictureBox.Top + 2);

            lblRangeValue.Visible = true;
        }

        /// <summary>
        /// range's boundary value
        /// the last method that is executed when ending a range dragging operation
        /// ranges event is invoked to update the values that are shown
        /// on the presentation parameter settings pane
        /// </summary>
        private void rangeDragFinish()
        {
            // The right limit of the whole range set belongs to the last range only, so only its
            // HighValue changes.
            if (_lastRangeRightLimitHit)
            {
                _ranges[_ranges.Length - 1].HighValue = _dragValue;
            }
            else
            {
                DrawnRangeLeftLimits drl = (DrawnRangeLeftLimits)_rangeAtMouseDown;
                // A moved left boundary updates both the range's LowValue and the previous range's
                // HighValue so the two ranges stay adjacent; the first range has no predecessor.
                _ranges[drl.RangeIndex].LowValue = _dragValue;

                if (drl.RangeIndex > 0)
                {
                    _ranges[drl.RangeIndex - 1].HighValue = _dragValue;
                }
            }

            // No re-render happens here; the bitmap keeps the old boundaries until renderHistogram
            // or init runs again.
            if (_delRangesChanged != null) { _delRangesChanged(_ranges); }
        }
        #endregion

        #region range insertion and removal
        /// <summary>
        /// inserts a range boundary at a specific raster position of the control
        /// calls a delegate member's method
        /// </summary>
        /// <param name="cursorPosX"></param>
        private void insertRangeLimitAt(int cursorPosX)
        {
            // The cursor value goes through the display value calculator, so the new boundary gets
            // a display value of the current window.
            decimal dataValueAtCursor = getDataValueFromPosition(cursorPosX);

            //nicht einfügbar wenn an einem Bereichsrand, überprüfung :
            //für jeden bereichrand ist X-> überprüfung 1
            //wenn X größer links y ist und kleiner als rechts y ist -> X-> nicht einfügbar
            int rangeIndexToSplit = -1;
            // Only a value strictly inside a range is split; a value on an existing boundary or
            // outside all ranges falls through to the early return.
            for (int i = 0; i < _ranges.Length; i++)
            {
                if (dataValueAtCursor > _ranges[i].LowValue && dataValueAtCursor < _ranges[i].HighValue)
                {
                    rangeIndexToSplit = i;
                    break;
                }
            }

            if (rangeIndexToSplit == -1) { return; }

            // One range becomes two, e.g. ranges 0-100 and 100-200 with a click at 150 become
            // 0-100, 100-150 and 150-200.
            Range[] newRanges = new Range[_ranges.Length + 1];

            int x = 0;
            for (int i = 0; i < _ranges.Length; i++)
            {
                if (i == rangeIndexToSplit)
                {
                    // Both halves are deep clones of the split range, so they keep its other
                    // settings and differ only in the moved bound.
                    newRanges[x] = _ranges[i].DeepClone();
                    newRanges[x].HighValue = dataValueAtCursor;
                    x++;
                    newRanges[x] = _ranges[i].DeepClone();
                    newRanges[x].LowValue = dataValueAtCursor;
                    x++;
                }
                else
                {
                    newRanges[x] = _ranges[i].DeepClone();
                    x++;
                }
            }

            // A new array replaces the field; the listener receives this new array.
            this._ranges = newRanges;

            if (this._delRangesChanged != null) { this._delRangesChanged(this._ranges); }
        }

        /// <summary>
        /// remove a range limit
        /// removes a range, reassigns its lower bound to the lower range's upper bound
        /// calls a delegate member's method
        /// </summary>
        /// <param name="drl"></param>
        private void removeRangeLimit(DrawnRangeLeftLimits drl)
        {
            // The array shrinks by one range: for boundary index k, range k is dropped and range
            // k-1 takes over its HighValue, e.g. 0-100, 100-150, 150-200 without boundary 2 gives
            // 0-100, 100-200.
            Range[] newRanges = new Range[_ranges.Length - 1];
            int j = 0;

            for (int i = 0; i < _ranges.Length; i++)
            {
                // For index 0 this condition never matches, so the first range is simply dropped
                // and the set then starts at the former second range's LowValue.
                if (i == drl.RangeIndex - 1)
                {
                    newRanges[j] = _ranges[i].DeepClone();
                    newRanges[j].HighValue = _ranges[drl.RangeIndex].HighValue;
                    j++;
                }
                else if (i != drl.RangeIndex)
                {
                    // All other ranges are copied unchanged as deep clones.
                    newRanges[j] = _ranges[i].DeepClone();
                    j++;
                }
            }

            // The listener receives the new array.
            _ranges = newRanges;

            if (_delRangesChanged != null) { _delRangesChanged(_ranges); }
        }
        #endregion

        #region event method handling
        /// <summary>
        /// handles the VisibleChanged event so the histogram is only calculated while the control is visible
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void handle_VisibleChanged(object sender, EventArgs e)
        {
            // Only the transition to visible triggers work; hiding the control does nothing.
            if (Visible)
            {
                renderHistogram();
            }
        }

        /// <summary>
        /// handles the events that make shifts in the histogram display
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void handle_hScrollBar1_ValueChanged(object sender, EventArgs e)
        {
            // Programmatic scrollbar changes through the set methods end here.
            if (!_hScrollbar_ValueChangedEvent_Enabled) { return; }

            // Recompute and draw first, then update the labels and the calculator for the new
            // window.
            renderHistogram();
            visibleDataRangeChanged(false);

            // The position is stored as a fraction of Maximum so a later zoom change can keep the
            // view at a comparable place; a Maximum of 0 leaves the last fraction.
            if (hScrollBar1.Maximum > 0)
            {
                _fractionScrollbarPos = (decimal)hScrollBar1.Value / hScrollBar1.Maximum;
            }
        }

        /// <summary>
        /// handles the zoom slider's events
        /// </summary>
        /// <param name="value"></param>
        private void handle_zoomSlider_ValueChanged(int value)
        {
            // Programmatic slider changes through setZoomSliderValue end here.
            if (!_zoomSlider_ValueChangedEvent_Enabled) { return; }

            // At factor 1 the whole extent is visible, so the scrollbar range collapses to 0.
            if (zoomSlider.Value == zoomSlider.Minimum)
            {
                setScrollbarMinMax(0, 0);
            }
            else
            {
                // The scrollable distance is total width minus view width, e.g. 1000 - 500 = 500
                // at slider value 20.
                setScrollbarMinMax(0, (int)Math.Round(getTotalHistogramWidth() - HistogramViewWidth));
                // Steps are derived from that distance: 500 / 20 = 25 for a small step and 500 /
                // 10 = 50 for a large step.
                hScrollBar1.SmallChange = (hScrollBar1.Maximum - hScrollBar1.Minimum) / 20;
                hScrollBar1.LargeChange = (hScrollBar1.Maximum - hScrollBar1.Minimum) / ZOOM_SLIDER_MIN;
                // A WinForms scrollbar can only reach Maximum - LargeChange + 1, so adding
                // LargeChange - 1 keeps the reachable maximum at the scrollable distance, here 549
                // with 500 reachable.
                hScrollBar1.Maximum += hScrollBar1.LargeChange - 1;

                //the scrollbar range has changed
                //to keep the visible portion of the scrollbar's range, calculate
                //its new position from the event data property
                setScrollbarValue((int)Math.Round(_fractionScrollbarPos * hScrollBar1.Maximum));
            }

            // The scrollbar value is already set at this point, so the visible bounds used for
            // rendering reflect the new zoom.
            renderHistogram();
            // Scrolling is only possible above factor 1.
            hScrollBar1.Enabled = value > zoomSlider.Minimum;
            visibleDataRangeChanged(false);
            updateZoomLabel();
        }

        /// <summary>
        /// calculates the position of the glaph that is nearest to the move position of the cursor in the picture box
        /// and shows it in the _frmTest window when that window is visible
        /// </summary>
        /// <param name="xPos"></param>
        private void showTestValues(int xPos)
        {
            // All work is skipped while the test window is hidden, which is the common case on
            // every mouse move.
            if (_frmTest.Visible)
            {
                // Each entry pairs a drawn boundary's LowValue with its bitmap x position.
                string[] rangeLowValues = new string[_drawnRangeLeftLimits.Count];
                for (int i = 0; i < _drawnRangeLeftLimits.Count; i++)
                {
                    rangeLowValues[i] = dataValueToString(_ranges[_drawnRangeLeftLimits[i].RangeIndex].LowValue) + " ; " + _drawnRangeLeftLimits[i].XPosition.ToString();
                }

                // Passes the bitmap x, the picture box x, the display and exact values at the
                // cursor and the raster positions, so mapping differences between them can be
                // compared.
                _frmTest.Set(
                    pictBoxPixelToBmpPixelX(xPos).ToString(),
                    xPos.ToString(),
                    dataValueToString(getDataValueFromPosition(xPos)),
                    dataValueToString(getExactDataValueFromPosition(xPos)),
                    rangeLowValues,
                    _displayValueCalculator.RasterPositions);
            }
        }

        /// <summary>
        /// displays the data value that is currently dragged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void handle_pictureBox_MouseMove(object sender, MouseEventArgs e)
        {
            // Runs on every move, before and independent of any drag.
            showTestValues(e.Location.X);

            // A drag continues only while the left button is still pressed and MouseDown found a
            // boundary.
            if (e.Button == MouseButtons.Left && _hasRangeDragStarted)
            {
                // Erases the previous drag line before drawing the new one.
                pictureBox.Refresh();

                drawRangeDragLine(limitOffset(e.Location.X - _clickPosition.X));
            }
            else if (getRangeAtCursor(e.Location.X) != null || isCursorAtLastRangeRightLimit(e.Location.X))
            {
                // The split cursor marks positions where a left click starts a drag and a right
                // click removes a boundary.
                pictureBox.Cursor = Cursors.VSplit;
            }
            else
            {
                pictureBox.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// handles mouse button clicks in the picture box:
        /// left mouse button: drag a range boundary
        /// right mouse right: insert or remove a range boundary at the cursor's position
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void handle_pictureBox_MouseDown(object sender, MouseEventArgs e)
        {
            // Left clicks only act near a boundary; left boundaries are tested first, then the
            // last range's right limit, as in MouseMove.
            if (e.Button == MouseButtons.Left)
            {
                _clickPosition = e.Location;

                // The grabbed boundary and click position are kept for the whole drag; offsets are
                // measured from this click.
                _rangeAtMouseDown = getRangeAtCursor(e.Location.X);

                // The limits must be set before the first drawRangeDragLine call, because later
                // offsets are clamped by them.
                if (_rangeAtMouseDown != null)
                {
                    _hasRangeDragStarted = true;
                    _lastRangeRightLimitHit = false;

                    setDragOffsetLimits();
                    drawRangeDragLine(0);
                }
                else if (isCursorAtLastRangeRightLimit(e.Location.X))
                {
                    // The right limit of the last range is grabbed; drawRangeDragLine and
                    // rangeDragFinish branch on _lastRangeRightLimitHit.
                    _hasRangeDragStarted = true;
                    _lastRangeRightLimitHit = true;

                    setDragOffsetLimits();
                    drawRangeDragLine(0);
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // A right click on a left boundary removes it, anywhere else it tries to split the
                // range under the cursor.
                DrawnRangeLeftLimits? drlAtCursor = getRangeAtCursor(e.Location.X);
                if (drlAtCursor == null)
                {
                    // The right limit of the last range is not tested here, so a right click there
                    // goes to insertion, which finds no range strictly containing that value.
                    insertRangeLimitAt(e.Location.X);
                }
                else
                {
                    removeRangeLimit((DrawnRangeLeftLimits)drlAtCursor);
                }
            }
        }

        /// <summary>
        /// handles the MouseUp event to finish a range drag operation
        /// invokes a ranges event
        /// the ranges event causes the shown values
        /// on the parameter's pane to be updated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void handle_pictureBox_MouseUp(object sender, MouseEventArgs e)
        {
            // MouseUp without a started drag, such as after a right click, changes nothing.
            if (_hasRangeDragStarted)
            {
                // Hiding the label and refreshing remove the temporary drag drawing before the
                // ranges change.
                lblRangeValue.Visible = false;
                pictureBox.Refresh();

                // Must run before _rangeAtMouseDown is cleared, because it reads the grabbed
                // boundary's range index.
                rangeDragFinish();

                // Clearing the drag state ends drag-line drawing in MouseMove until the next
                // MouseDown on a boundary.
                _rangeAtMouseDown = null;

                _hasRangeDragStarted = false;
                _lastRangeRightLimitHit = false;

                resetDragLimits();
            }
        }
        #endregion
    }
}
