/*
 * Lets the user pick a size range, or one size in one-size mode, for an array of symbols or an
 * array of pens, and shows a preview of the result. A double slider holds the range in tenths of a
 * size unit. getScaleMinMaxFromSlider turns its handles into a min and max; updateScaledSizes
 * spreads these into one ascending size per item plus pixel sizes for the preview; updatePreview
 * then draws the items into a cached bitmap. In reversed mode the handles are shown mirrored on
 * the slider while the computed min and max stay the same, so the order only flips in ScaledSizes
 * and in the preview. Slider events, the reverse button and the numeric text boxes all feed back
 * through Init or the update methods, mostly in the order scaled sizes, text boxes, preview, then
 * a panel refresh. Reaching the top of the slider extends the range by 5, and leaving more than 5
 * unused shrinks it again, stopping at MAX_SIZE.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
  /// <summary>
  /// Size scaling control
  /// </summary>
  internal class SizeScalerControl : UserControl
  {
    #region [Constants]

    /// <summary>
    /// Minimum size
    /// </summary>
    private const float MIN_SIZE = 0.5f;

    /// <summary>
    /// Maximum size
    /// </summary>
    private const float MAX_SIZE = 10f;

    /// <summary>
    /// Left slider default value
    /// </summary>
    private const float DEFAULT_LEFT = 1f;

    /// <summary>
    /// Small distance for value comparisons
    /// </summary>
    private const float EPSILON = .1f;

    /// <summary>
    /// Right slider default value
    /// </summary>
    private const float DEFAULT_RIGHT = 5f;

    /// <summary>
    /// Margin for preview panel (first and last marker may be cutted)
    /// </summary>
    private const int PREVIEW_MARGIN = 2;

    #endregion

    #region [Members]

    /// <summary>
    /// The symbols to scale
    /// </summary>
    private RgSymbol[] _symbols;

    /// <summary>
    /// The pens to scale
    /// </summary>
    private RgPen[] _pens;

    /// <summary>
    /// The current resulting scaled sizes
    /// </summary>
    private float[] _scaledSizes;

    /// <summary>
    /// The current resulting scaled preview sizes
    /// </summary>
    private float[] _scaledPreviewSizes;

    /// <summary>
    /// Minimum size to scale
    /// </summary>
    private float _minSize = MIN_SIZE;

    /// <summary>
    /// Maximum size to scale
    /// </summary>
    private float _maxSize = MAX_SIZE;

    /// <summary>
    /// Off-screen image the preview is drawn into and then set as the panel's background. It is
    /// reused while the panel keeps its size, replaced when the size changes, and disposed in
    /// Dispose.
    /// </summary>
    private Bitmap _bitmap;

    /// <summary>
    /// Stores the information, wether the size values are reversed or not
    /// </summary>
    private bool _reversed;

    /// <summary>
    /// Stores the information, wether the control has the ability
    /// to scale the marker sizes to a single value (<c>true</c>),
    /// or to scale from one size to a second one (<c>false</c>)
    /// </summary>
    private bool _oneSizeMode;

    #endregion

    #region [Gui Controls]

    /// <summary>
    /// Designer container that owns the tooltip and is disposed together with the control.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// The panel to preview the scaled markers on it
    /// </summary>
    private DoubleBufferedPanel pnlPreview;

    /// <summary>
    /// The double slider to change scaling limits
    /// </summary>
    private DoubleSlider doubleSlider1;

    /// <summary>
    /// Button to change the direction (orientation) of the scaling
    /// </summary>
    private Button btnReverse;

    /// <summary>
    /// Tooltip to show on button and slider
    /// </summary>
    private ToolTip toolTip1;

    /// <summary>
    /// To scaling size display
    /// </summary>
    private NumericTextBox tbToScale;

    /// <summary>
    /// From scaling size display
    /// </summary>
    private NumericTextBox tbFromScale;

    /// <summary>
    /// Single scaling size display
    /// </summary>
    private NumericTextBox tbSize;

    #endregion

    #region [Events]

    /// <summary>
    /// The size scaling value has been changed
    /// </summary>
    public event EventHandler ValueChanged;

    /// <summary>
    /// The size scaling value has been changed while drag action
    /// </summary>
    public event EventHandler ValueChangedWhileDrag;

    /// <summary>
    /// The size scaling value has been changed after drag action
    /// </summary>
    public event EventHandler ValueChangedAfterDrag;

    /// <summary>
    /// The size scaling value has been reversed
    /// </summary>
    public event EventHandler ReverseChanged;

    #endregion

    #region [Constructor]

    /// <summary>
    /// Initializes a new instance of the <see cref="SizeScalerControl"/> class.
    /// </summary>
    public SizeScalerControl()
    {
      // Must run first, because every line below uses controls that InitializeComponent creates.
      this.InitializeComponent();

      this.btnReverse.Click += this.handle_btnReverse_Click;

      // Each of the three slider events has its own handler and outgoing event; only the plain
      // ValueChanged handler also grows or shrinks the slider range.
      this.doubleSlider1.ValueChanged += this.handle_doubleSlider1_ValueChanged;
      this.doubleSlider1.ValueChangeWhileDrag += this.handle_doubleSlider1_ValueChangeWhileDrag;
      this.doubleSlider1.ValueChangedAfterDrag += this.handle_doubleSlider1_ValueChangedAfterDrag;
      this.doubleSlider1.ValueChangedOnMove = false;
      this.doubleSlider1.ShowTooltips = false;
      // Slider units are tenths of a size, so the default range 0.5 to 10 becomes 5 to 100 and
      // sizes move in steps of 0.1; these values replace the designer's.
      this.doubleSlider1.Maximum = _maxSize * 10;
      this.doubleSlider1.Minimum = _minSize * 10;

      this.toolTip1.SetToolTip(this.btnReverse, GuiStrings.TTReverseSizeScaling);

      // Each text box applies its value both on Return and when it loses focus.
      this.tbSize.LostFocus += this.handle_tbSize_LostFocus;
      this.tbSize.KeyDown += this.handle_tbSize_KeyDown;
      this.tbFromScale.LostFocus += this.handle_tbFromScale_LostFocus;
      this.tbFromScale.KeyDown += this.handle_tbFromScale_KeyDown;
      this.tbToScale.LostFocus += this.handle_tbToScale_LostFocus;
      this.tbToScale.KeyDown += this.handle_tbToScale_KeyDown;

      // The designer sets these boxes to integer input; here they become doubles shown with one
      // decimal, limited to the current size range, with the invalid-input message turned off.
      this.tbSize.Type = NumericTextBox.NumericType.Double;
      this.tbSize.MinDouble = _minSize;
      this.tbSize.MaxDouble = _maxSize;
      this.tbSize.CheckMinMax = true;
      this.tbSize.ShowInvalidInputMessage = false;
      this.tbSize.FormatStringForDoubles = "f1";
      // Only the single-size box or the from/to pair is visible at a time; OneSizeMode swaps them.
      this.tbSize.Visible = false;

      this.tbFromScale.Type = NumericTextBox.NumericType.Double;
      this.tbFromScale.MinDouble = _minSize;
      this.tbFromScale.MaxDouble = _maxSize;
      this.tbFromScale.CheckMinMax = true;
      this.tbFromScale.ShowInvalidInputMessage = false;
      this.tbFromScale.FormatStringForDoubles = "f1";
      this.tbFromScale.Visible = true;

      this.tbToScale.Type = NumericTextBox.NumericType.Double;
      this.tbToScale.MinDouble = _minSize;
      this.tbToScale.MaxDouble = _maxSize;
      this.tbToScale.CheckMinMax = true;
      this.tbToScale.ShowInvalidInputMessage = false;
      this.tbToScale.FormatStringForDoubles = "f1";
      this.tbToScale.Visible = true;
    }

    #endregion

    #region [Public Methods]

    /// <summary>
    /// Sets max and min values for size scaling
    /// </summary>
    /// <param name="minSize">min size</param>
    /// <param name="maxSize">max size</param>
    public void SetMinMax(float minSize, float maxSize)
    {
      // Changes the range only; handles and scaled sizes are not recomputed, so callers such as
      // Init(float, float) set the handles afterwards. Example: SetMinMax(0.5, 15) gives slider
      // bounds 5 to 150.
      _minSize = minSize;
      _maxSize = maxSize;

      doubleSlider1.Maximum = _maxSize * 10;
      doubleSlider1.Minimum = _minSize * 10;

      this.tbSize.MinDouble = _minSize;
      this.tbSize.MaxDouble = _maxSize;

      this.tbFromScale.MinDouble = _minSize;
      this.tbFromScale.MaxDouble = _maxSize;

      this.tbToScale.MinDouble = _minSize;
      this.tbToScale.MaxDouble = _maxSize;
    }

    /// <summary>
    /// Initializes the control with symbols
    /// </summary>
    /// <param name="symbols">The symbols.</param>
    /// <param name="initScaleLimits">if set to <c>true</c> [init scale limits].</param>
    /// <returns>the init result</returns>
    /// <exception cref="Exception">Symbol array not valid for scaling</exception>
    public SizeScalerInitResult Init(RgSymbol[] symbols, bool initScaleLimits)
    {
      if (symbols == null || symbols.Length == 0)
      {
        throw new Exception("Symbol array not valid for scaling");
      }

      // Setting symbols clears pens, because the update and preview methods use whichever array is
      // non-null, checking symbols first.
      _symbols = symbols;
      _pens = null;

      // When initScaleLimits is false, the handles and _reversed keep their previous values and
      // only the scaled sizes are recalculated for the new items.
      if (initScaleLimits)
      {
        // reset slider first
        doubleSlider1.ValueLeft = doubleSlider1.Minimum;
        // Handles start from the full range, so the right and then the left handle are set from a
        // known state. Example: ascending sizes 1.5 to 4 give right 40 and left 15.
        doubleSlider1.ValueRight = doubleSlider1.Maximum;

        // The sizes are ascending if the first size is no greater than the last; in any other case
        // they are treated as reversed. Ends outside the range are clamped by the slider.
        if (_symbols[0].Size <= _symbols[_symbols.Length - 1].Size)
        {
          doubleSlider1.ValueRight = (int) (Math.Round(_symbols[_symbols.Length - 1].Size, 1) * 10);
          doubleSlider1.ValueLeft = (int) (Math.Round(_symbols[0].Size, 1) * 10);
          _reversed = false;
        }
        else
        {
          // For descending sizes the larger first size goes on the right and the smaller last size
          // on the left; the handles are then mirrored. Example with range 5 to 100: sizes 4 to
          // 1.5 give 40 and 15, mirrored to 90 and 65, which getScaleMinMaxFromSlider still reads
          // as 1.5 to 4.
          doubleSlider1.ValueRight = (int) (Math.Round(_symbols[0].Size, 1) * 10);
          doubleSlider1.ValueLeft = (int) (Math.Round(_symbols[_symbols.Length - 1].Size, 1) * 10);
          reverseSliderValues();
          _reversed = true;
        }
      }

      updateTextBoxes();
      updateScaledSizes();
      updatePreview();

      // Checks whether the items already hold the interpolated sizes within EPSILON: Equal if all
      // sizes are the same, Scaled if they match but differ, otherwise NotScaled. Example: 1, 2, 3
      // gives Scaled; 2, 2, 2 gives Equal; 1, 5, 3 gives NotScaled, because the interpolation
      // yields 1, 2, 3.
      if (symbolSizesEqualsScaledSizes(symbols))
      {
        return scaledSizesAreEqual() ? SizeScalerInitResult.Equal : SizeScalerInitResult.Scaled;
      }

      return SizeScalerInitResult.NotScaled;
    }

    /// <summary>
    /// Initializes the control with pens
    /// </summary>
    /// <param name="pens">The pens.</param>
    /// <param name="initScaleLimits">if set to <c>true</c> [init scale limits].</param>
    /// <returns>the init result</returns>
    /// <exception cref="Exception">Pen array not valid for scaling</exception>
    public SizeScalerInitResult Init(RgPen[] pens, bool initScaleLimits)
    {
      if (pens == null || pens.Length == 0)
      {
        throw new Exception("Pen array not valid for scaling");
      }

      // Pen counterpart of the symbol overload. The text boxes read the slider rather than the
      // scaled sizes, so calling updateScaledSizes before updateTextBoxes here gives the same
      // result.
      _symbols = null;
      _pens = pens;

      if (initScaleLimits)
      {
        // reset slider first
        doubleSlider1.ValueLeft = doubleSlider1.Minimum;
        doubleSlider1.ValueRight = doubleSlider1.Maximum;

        // Same ascending/descending choice as for symbols, based on the first and last pen sizes.
        if (_pens[0].Size <= _pens[_pens.Length - 1].Size)
        {
          doubleSlider1.ValueRight = (int) (Math.Round(_pens[_pens.Length - 1].Size, 1) * 10);
          doubleSlider1.ValueLeft = (int) (Math.Round(_pens[0].Size, 1) * 10);
          _reversed = false;
        }
        else
        {
          doubleSlider1.ValueRight = (int) (Math.Round(_pens[0].Size, 1) * 10);
          doubleSlider1.ValueLeft = (int) (Math.Round(_pens[_pens.Length - 1].Size, 1) * 10);
          reverseSliderValues();
          _reversed = true;
        }
      }

      updateScaledSizes();
      updateTextBoxes();
      updatePreview();

      if (penSizesEqualsScaledSizes(pens))
      {
        return scaledSizesAreEqual() ? SizeScalerInitResult.Equal : SizeScalerInitResult.Scaled;
      }

      return SizeScalerInitResult.NotScaled;
    }

    /// <summary>
    /// Sets new symbols, or keeps the current ones when null is passed, and then applies fromScale
    /// and toScale. The preview is rebuilt before Init(float, float) because that call returns
    /// early when the values match, which would leave the scaled sizes computed for the old items.
    /// </summary>
    public void Init(RgSymbol[] symbols, float fromScale, float toScale)
    {
      if (symbols != null && symbols.Length == 0)
      {
        throw new Exception("Symbol array not valid for scaling");
      }

      if (symbols != null)
      {
        _symbols = symbols;
        _pens = null;
        updateScaledSizes();
        updatePreview();
        pnlPreview.Refresh();
      }
      else if (_symbols == null)
      {
        throw new Exception("Symbol array not valid for scaling");
      }

      this.Init(fromScale, toScale);
    }

    /// <summary>
    /// Pen counterpart of the previous overload, with the same null handling and the same reason
    /// for rebuilding before Init(float, float).
    /// </summary>
    public void Init(RgPen[] pens, float fromScale, float toScale)
    {
      if (pens != null && pens.Length == 0)
      {
        throw new Exception("Symbol array not valid for scaling");
      }

      if (pens != null)
      {
        _symbols = null;
        _pens = pens;
        updateScaledSizes();
        updatePreview();
        pnlPreview.Refresh();
      }
      else if (_pens == null)
      {
        throw new Exception("Symbol array not valid for scaling");
      }

      this.Init(fromScale, toScale);
    }

    /// <summary>
    /// Places the handles for a from/to pair: from &lt;= to gives ascending mode, otherwise
    /// reversed mode with mirrored handles. The exact float comparison with the rounded FromScale
    /// and ToScale skips all work when nothing changed.
    /// </summary>
    public void Init(float fromScale, float toScale)
    {
      if (fromScale.Equals(this.FromScale) && toScale.Equals(this.ToScale))
        return;

      // reset slider first
      doubleSlider1.ValueLeft = doubleSlider1.Minimum;
      doubleSlider1.ValueRight = doubleSlider1.Maximum;

      if (fromScale <= toScale)
      {
        // Max grows in steps of 5 until the larger value fits. Example: _maxSize 10 and toScale 17
        // go 15, then 20, so the slider becomes 5 to 200.
        var max = this._maxSize;

        while (max < toScale)
        {
          max += 5f;
        }

        this.SetMinMax(this._minSize, max);

        doubleSlider1.ValueLeft = (int) (Math.Round(fromScale, 1) * 10);
        doubleSlider1.ValueRight = (int) (Math.Round(toScale, 1) * 10);

        _reversed = false;
      }
      else
      {
        // When reversed, fromScale is the larger value, so it drives the growth and goes on the
        // right handle before mirroring. Example with range 5 to 100: from 8, to 2 gives 80 and
        // 20, mirrored to 85 and 25; FromScale then reads 8 and ToScale reads 2.
        var max = this._maxSize;

        while (max < fromScale)
        {
          max += 5f;
        }

        this.SetMinMax(this._minSize, max);

        doubleSlider1.ValueRight = (int) (Math.Round(fromScale, 1) * 10);
        doubleSlider1.ValueLeft = (int) (Math.Round(toScale, 1) * 10);
        reverseSliderValues();

        _reversed = true;
      }

      updateScaledSizes();
      updateTextBoxes();
      updatePreview();

      // Repaints the panel with the bitmap just drawn.
      pnlPreview.Refresh();
    }

    /// <summary>
    /// Gets the minimum resulting scale
    /// </summary>
    /// <value>The minimum scale.</value>
    public float MinScale
    {
      get
      {
        // MinScale and MaxScale are the slider range rounded to one decimal, whatever the
        // direction.
        var sliderValues = getScaleMinMaxFromSlider();
        return (float) Math.Round(sliderValues[0], 1);
      }
    }

    /// <summary>
    /// Gets the maximum resulting scale
    /// </summary>
    /// <value>The maximum scale.</value>
    public float MaxScale
    {
      get
      {
        var sliderValues = getScaleMinMaxFromSlider();
        return (float) Math.Round(sliderValues[1], 1);
      }
    }

    /// <summary>
    /// Gets the scaled result sizes (ignoring control reverse settings)
    /// </summary>
    /// <value>The scaled sizes min max.</value>
    public float[] ScaledSizesMinMax
    {
      get
      {
        // Returns the internal array, ordered from MinScale to MaxScale in either direction. It is
        // overwritten in place on later updates unless the item count changes.
        return _scaledSizes;
      }
    }

    /// <summary>
    /// Gets the scaled result sizes
    /// </summary>
    /// <value>The scaled sizes.</value>
    public float[] ScaledSizes
    {
      get
      {
        // In reversed mode a new reversed copy is returned, so the first item gets the largest
        // size.
        return _reversed == false ? _scaledSizes : reverse(_scaledSizes);
      }
    }

    /// <summary>
    /// Gets the from scale.
    /// </summary>
    /// <value>From scale.</value>
    public float FromScale
    {
      get
      {
        // Reversed mode swaps the ends: FromScale is then the larger value and ToScale the
        // smaller.
        return _reversed == false ? this.MinScale : this.MaxScale;
      }
    }

    /// <summary>
    /// Gets to scale.
    /// </summary>
    /// <value>To scale.</value>
    public float ToScale
    {
      get
      {
        return _reversed == false ? this.MaxScale : this.MinScale;
      }
    }

    /// <summary>
    /// Determines whether this instance is reversed.
    /// </summary>
    /// <returns>
    /// 	<c>true</c> if this instance is reversed; otherwise, <c>false</c>.
    /// </returns>
    public bool Reversed
    {
      get
      {
        return _reversed;
      }
    }

    /// <summary>
    /// Gets or sets the one size mode.
    /// </summary>
    /// <value>The one size mode.</value>
    public bool OneSizeMode
    {
      get
      {
        return _oneSizeMode;
      }
      set
      {
        _oneSizeMode = value;
        if (_oneSizeMode)
        {
          // One-size mode cannot be reversed. The reverse button is disabled, and a reversed
          // slider is mirrored back so the handles hold the plain values. Text boxes and scaled
          // sizes are not recalculated here.
          doubleSlider1.SingleMode = true;
          btnReverse.Enabled = false;
          if (_reversed)
          {
            _reversed = false;
            reverseSliderValues();
          }
          // The single box is moved to the To box's position.
          this.tbSize.Location = this.tbToScale.Location;
          this.tbSize.Visible = true;
          this.tbFromScale.Visible = false;
          this.tbToScale.Visible = false;
        }
        else
        {
          doubleSlider1.SingleMode = false;
          btnReverse.Enabled = true;
          this.tbSize.Visible = false;
          this.tbFromScale.Visible = true;
          this.tbToScale.Visible = true;
        }
      }
    }

    /// <summary>
    /// Gets or sets the size in one-size mode
    /// </summary>
    /// <value>The one size.</value>
    public float OneSize
    {
      get
      {
        // In one-size mode the size is FromScale, which is the lower end because this mode clears
        // _reversed. Outside it, NaN is returned.
        if (_oneSizeMode == true)
        {
          return FromScale;
        }
        else
        {
          return float.NaN;
        }
      }
      set
      {
        // Has no effect unless one-size mode is on. Max grows in steps of 5 as in Init(float,
        // float); after the full-range reset only the left handle is set. No event is raised.
        if (_oneSizeMode == true)
        {
          var max = this._maxSize;

          while (max < value)
          {
            max += 5f;
          }

          this.SetMinMax(this._minSize, max);

          doubleSlider1.ValueLeft = doubleSlider1.Minimum;
          doubleSlider1.ValueRight = doubleSlider1.Maximum;
          doubleSlider1.ValueLeft = (int) (Math.Round(value, 1) * 10);

          updateTextBoxes();
          updateScaledSizes();
          updatePreview();

          pnlPreview.Refresh();
        }
      }
    }

    public bool HasAnyTextboxFocus()
    {
      // True while any size box has focus; a typed value is applied only on Return or when focus
      // leaves.
      return (this.tbSize.Focused || this.tbFromScale.Focused || this.tbToScale.Focused);
    }

    #endregion

    #region [Protected Methods]

    /// <summary>
    /// The preview bitmap is disposed on both paths, including when disposing is false; the
    /// designer container is disposed only when disposing is true.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (_bitmap != null)
      {
        _bitmap.Dispose();
        _bitmap = null;
      }

      if (disposing && (components != null))
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Redraws the preview, because updatePreview paints items grey when the control is disabled,
    /// and refreshes the slider to show the new state.
    /// </summary>
    protected override void OnEnabledChanged(EventArgs e)
    {
      base.OnEnabledChanged(e);

      updatePreview();

      this.pnlPreview.Refresh();
      this.doubleSlider1.Refresh();
    }

    #endregion

    #region [Private Methods]

    /// <summary>
    /// Reverses the specified array.
    /// </summary>
    /// <param name="array">The array.</param>
    /// <returns>reversed array</returns>
    private float[] reverse(float[] array)
    {
      var i = 0;

      var result = new float[array.Length];

      // Copies back to front into a new array and leaves the input unchanged. Example: {1, 2, 3}
      // gives {3, 2, 1}.
      for (var j = array.Length - 1; j >= 0; j--)
      {
        result[i] = array[j];
        i++;
      }

      return result;
    }

    /// <summary>
    /// Determines whether the symbol sizes equal the scaled sizes.
    /// </summary>
    /// <param name="symbols">The symbols.</param>
    /// <returns>whether scaled and unscaled symbols are equal</returns>
    private bool symbolSizesEqualsScaledSizes(RgSymbol[] symbols)
    {
      if (symbols == null)
      {
        return false;
      }

      // _scaledSizes must already be computed; a different count counts as a mismatch.
      if (symbols.Length != _scaledSizes.Length)
      {
        return false;
      }

      for (var i = 0; i < _scaledSizes.Length; i++)
      {
        // _scaledSizes always ascend from min to max, so in reversed mode the symbols are read
        // from the end. Example: reversed sizes 3, 2, 1 match scaled sizes 1, 2, 3.
        var symbolSize = _reversed == true ? symbols[symbols.Length - 1 - i].Size : symbols[i].Size;
        var scaledSize = _scaledSizes[i];

        // The tolerance EPSILON (0.1) is one slider step.
        var equal = Tools.NumbersEqual(scaledSize, symbolSize, EPSILON);

        if (equal == false)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Determines whether the pen sizes equal the scaled sizes.
    /// </summary>
    /// <param name="pens">The pens.</param>
    /// <returns>whether scaled and unscaled pens are equal</returns>
    private bool penSizesEqualsScaledSizes(RgPen[] pens)
    {
      if (pens == null)
      {
        return false;
      }

      if (pens.Length != _scaledSizes.Length)
      {
        return false;
      }

      for (var i = 0; i < _scaledSizes.Length; i++)
      {
        // Same reversed indexing and tolerance as the symbol comparison.
        var penSize = _reversed == true ? pens[pens.Length - 1 - i].Size : pens[i].Size;
        var scaledSize = _scaledSizes[i];

        var equal = Tools.NumbersEqual(scaledSize, penSize, EPSILON);

        if (equal == false)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Determines whether all scaled sizes are equal.
    /// </summary>
    /// <returns>whether all scaled sizes are equal</returns>
    private bool scaledSizesAreEqual()
    {
      if (_scaledSizes == null || _scaledSizes.Length == 0)
      {
        return false;
      }

      // Each entry is compared with the first. A single entry gives true; a missing or empty array
      // gives false.
      for (var i = 1; i < _scaledSizes.Length; i++)
      {
        var equal = Tools.NumbersEqual(_scaledSizes[i], _scaledSizes[0], EPSILON);

        if (equal == false)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Draws each item into _bitmap, in equal cells across the panel width and in item order.
    /// Callers follow it with pnlPreview.Refresh() to repaint.
    /// </summary>
    private void updatePreview()
    {
      // The bitmap is kept while the panel size stays the same; when the size changes, the old one
      // is disposed and replaced.
      if (_bitmap == null || _bitmap.Width != pnlPreview.Width || _bitmap.Height != pnlPreview.Height)
      {
        if (_bitmap != null)
        {
          _bitmap.Dispose();
        }

        _bitmap = new Bitmap(pnlPreview.Width, pnlPreview.Height);
      }

      var graphics = Graphics.FromImage(_bitmap);
      graphics.Clear(SystemColors.Control);

      if (_symbols != null)
      {
        // Cell width is the panel width minus both margins, divided by the item count. Example:
        // width 104 with 4 symbols gives 25 px cells starting at 2, 27, 52 and 77, centred at
        // 14.5, 39.5, 64.5 and 89.5.
        var posStep = (pnlPreview.Width - (PREVIEW_MARGIN * 2)) / (float) _symbols.Length;

        // initialise marker sizes
        for (var i = 0; i < _symbols.Length; i++)
        {
          var x1 = (i * posStep) + PREVIEW_MARGIN;
          var middle = x1 + (posStep / 2);
          var middleVertical = pnlPreview.Height / 2f;

          // In reversed mode item i takes its preview size from the other end, so sizes fall from
          // left to right.
          var half = _reversed == true ? _scaledPreviewSizes[_symbols.Length - 1 - i] / 2f : _scaledPreviewSizes[i] / 2f;

          var x = middle - half;
          var y = middleVertical - half;

          // The symbol's own size is not changed here; only a square centred in the cell, the size
          // of the preview size and at least 1 px, is drawn through the clip.
          if (_reversed == true)
          {
            var size = Math.Max(_scaledPreviewSizes[_symbols.Length - 1 - i], 1f);
            graphics.SetClip(new RectangleF(x, y, size, size));
          }
          else
          {
            var size = Math.Max(_scaledPreviewSizes[i], 1f);
            graphics.SetClip(new RectangleF(x, y, size, size));
          }

          // Disabled items are drawn in GrayText and their colour is restored straight away,
          // because these are the same objects passed to Init.
          if (Enabled == false)
          {
            var orig = _symbols[i].Color;
            _symbols[i].Color = SystemColors.GrayText;
            _symbols[i].DrawTo(graphics, false, PreviewBackground.None, true);
            _symbols[i].Color = orig;
          }
          else
          {
            _symbols[i].DrawTo(graphics, false, PreviewBackground.None, true);
          }

          graphics.ResetClip();
        }
      }
      else if (_pens != null)
      {
        var posStep = (pnlPreview.Width - (PREVIEW_MARGIN * 2)) / (float) _pens.Length;

        // initialise line sizes
        for (var i = 0; i < _pens.Length; i++)
        {
          var x1 = (i * posStep) + PREVIEW_MARGIN;
          // Each pen gets a strip that starts 5 px into its cell, is 10 px narrower than the cell
          // (at least 1 px) and is as tall as the panel. Example: 25 px cells give 15 px strips.
          var middle = x1 + 5;
          var middleVertical = 0f;

          const float maxSize = 10f;

          var x = middle;
          var y = middleVertical;

          var width = Math.Max(posStep - maxSize, 1f);
          var height = Math.Max(pnlPreview.Height,1);

          graphics.SetClip(new RectangleF(x, y, width, height));

          // Size is set to the scaled size only for drawing and then restored. In the disabled
          // path, Color is set to GrayText, and afterwards the fore and back colours of parts 0 to
          // 2 of each pen are restored.
          if (Enabled == false)
          {
            var forecColor0 = _pens[i][0].ForeColor;
            var backColor0 = _pens[i][0].BackColor;
            var forecColor1 = _pens[i][1].ForeColor;
            var backColor1 = _pens[i][1].BackColor;
            var forecColor2 = _pens[i][2].ForeColor;
            var backColor2 = _pens[i][2].BackColor;

            var orig = _pens[i].Size;

            _pens[i].Color = SystemColors.GrayText;
            _pens[i].Size = _reversed == true ? _scaledSizes[_pens.Length - 1 - i] : _scaledSizes[i];
            _pens[i].DrawTo(graphics, PreviewBackground.None);

            _pens[i][0].ForeColor = forecColor0;
            _pens[i][0].BackColor = backColor0;
            _pens[i][1].ForeColor = forecColor1;
            _pens[i][1].BackColor = backColor1;
            _pens[i][2].ForeColor = forecColor2;
            _pens[i][2].BackColor = backColor2;

            _pens[i].Size = orig;
          }
          else
          {
            var orig = _pens[i].Size;
            _pens[i].Size = _reversed == true ? _scaledSizes[_pens.Length - 1 - i] : _scaledSizes[i];
            _pens[i].DrawTo(graphics, PreviewBackground.None);
            _pens[i].Size = orig;
          }

          graphics.ResetClip();
        }
      }

      // The Graphics is released before the bitmap is handed to the panel.
      graphics.Dispose();
      pnlPreview.BackgroundImage = _bitmap;
    }

    /// <summary>
    /// Largest pixel size an item can take: the smaller of the cell width and the panel height,
    /// both less the margins, or 0 with no items. Example: 104 by 30 px with 4 items gives min(25,
    /// 26) = 25.
    /// </summary>
    private float calcMaxPreviewSize()
    {
      if (_symbols != null)
      {
        var width = (pnlPreview.Width - (PREVIEW_MARGIN * 2)) / (float) _symbols.Length;
        var height = pnlPreview.Height - (PREVIEW_MARGIN * 2);

        return Math.Min(width, height);
      }
      else if (_pens != null)
      {
        var width = (pnlPreview.Width - (PREVIEW_MARGIN * 2)) / (float) _pens.Length;
        var height = pnlPreview.Height - (PREVIEW_MARGIN * 2);

        return Math.Min(width, height);
      }
      return 0;
    }

    /// <summary>
    /// Slider values are tenths, so the factor is 0.1; in reversed mode each handle is mirrored
    /// back with Max + Min minus value. Example with range 5 to 100: handles 65 and 90 read as 4.0
    /// and 1.5, giving min 1.5 and max 4.0. fac is the float 0.1f widened to double, so results are
    /// near tenths, not exact; MinScale and MaxScale round them.
    /// </summary>
    private double[] getScaleMinMaxFromSlider()
    {
      const double fac = 0.1f;

      var left = _reversed == false ? doubleSlider1.ValueLeft * fac :
        ((doubleSlider1.Maximum + doubleSlider1.Minimum) - doubleSlider1.ValueLeft) * fac;

      var right = _reversed == false ? doubleSlider1.ValueRight * fac :
        ((doubleSlider1.Maximum + doubleSlider1.Minimum) - doubleSlider1.ValueRight) * fac;

      var min = Math.Min(left, right);
      var max = Math.Max(left, right);

      return new[] {min, max};
    }

    /// <summary>
    /// Reverses the slider values.
    /// </summary>
    private void reverseSliderValues()
    {
      // Mirrors the handles within the range: the right handle's distance from Maximum becomes the
      // left handle's distance from Minimum, and the other way round. Example with range 5 to 100:
      // handles 15 and 40 become 65 and 90; applying it twice restores them.
      var distanceRight = doubleSlider1.Maximum - doubleSlider1.ValueRight;
      var distanceLeft = doubleSlider1.ValueLeft - doubleSlider1.Minimum;

      var newLeft = doubleSlider1.Minimum + distanceRight;
      var newRight = doubleSlider1.Maximum - distanceLeft;

      // Both handles drop to Minimum first, then the right handle is set to the larger value
      // before the left, so the left handle is never above the right one.
      doubleSlider1.ValueLeft = doubleSlider1.Minimum;
      doubleSlider1.ValueRight = doubleSlider1.Minimum;

      doubleSlider1.ValueRight = Math.Max(newLeft, newRight);
      doubleSlider1.ValueLeft = Math.Min(newLeft, newRight);
    }

    /// <summary>
    /// Updates the scaled sizes.
    /// </summary>
    private void updateScaledSizes()
    {
      // Symbols take priority; with neither array set, the existing scaled arrays stay as they
      // are.
      if (_symbols != null)
      {
        updateScaledSymbolSizes();
      }
      else if (_pens != null)
      {
        updateScaledPenSizes();
      }
    }

    /// <summary>
    /// Updates the scaled symbol sizes.
    /// </summary>
    private void updateScaledSymbolSizes()
    {
      if (_symbols == null)
        return;

      // Reallocates only when the item count changes; otherwise the array is overwritten in place.
      if (_scaledSizes == null || (_scaledSizes.Length != _symbols.Length))
      {
        _scaledSizes = new float[_symbols.Length];
      }

      var sliderValues = getScaleMinMaxFromSlider();

      var min = sliderValues[0];
      var max = sliderValues[1];

      // Steps are even from min to max, and the last entry is set to max directly so accumulated
      // rounding cannot miss it. Example: min 1, max 5 and 5 items give 1, 2, 3, 4, 5. With one
      // item the double division by zero does not throw, the loop does not run, and the item gets
      // max.
      var diff = (max - min) / (_symbols.Length - 1);
      double current = min;

      for (var i = 0; i < _symbols.Length - 1; i++)
      {
        _scaledSizes[i] = (float) current;
        current += diff;
      }

      _scaledSizes[_symbols.Length - 1] = (float) max;

      if (_scaledPreviewSizes == null || (_scaledPreviewSizes.Length != _symbols.Length))
      {
        _scaledPreviewSizes = new float[_symbols.Length];
      }

      var maxSize = calcMaxPreviewSize();

      for (var i = 0; i < _scaledPreviewSizes.Length; i++)
      {
        // Pixel sizes scale so that _maxSize would fill the cell. Example: size 5, _maxSize 10 and
        // 25 px cells give 12.5 px. Growing _maxSize therefore shrinks every preview.
        _scaledPreviewSizes[i] = _scaledSizes[i] / _maxSize * maxSize;
      }
    }

    /// <summary>
    /// Updates the scaled pen sizes.
    /// </summary>
    private void updateScaledPenSizes()
    {
      if (_pens == null)
        return;

      if (_scaledSizes == null || (_scaledSizes.Length != _pens.Length))
      {
        _scaledSizes = new float[_pens.Length];
      }

      var sliderValues = getScaleMinMaxFromSlider();

      var min = sliderValues[0];
      var max = sliderValues[1];

      // Same even interpolation as for symbols, with the last pen set to max exactly.
      var diff = (max - min) / (_pens.Length - 1);
      double current = min;

      for (var i = 0; i < _pens.Length - 1; i++)
      {
        _scaledSizes[i] = (float) current;
        current += diff;
      }

      _scaledSizes[_pens.Length - 1] = (float) max;

      if (_scaledPreviewSizes == null || _scaledPreviewSizes.Length != _pens.Length)
      {
        _scaledPreviewSizes = new float[_pens.Length];
      }

      var maxSize = calcMaxPreviewSize();

      for (var i = 0; i < _scaledPreviewSizes.Length; i++)
      {
        _scaledPreviewSizes[i] = _scaledSizes[i] / _maxSize * maxSize;
      }
    }

    private void updateTextBoxes()
    {
      if (_oneSizeMode)
      {
        // In one-size mode only the single box is filled; the hidden from/to boxes keep their old
        // values.
        this.tbSize.DoubleValue = OneSize;
      }
      else
      {
        tbFromScale.DoubleValue = FromScale;
        tbToScale.DoubleValue = ToScale;
      }
    }

    #endregion

    #region [Events]

    private void handle_doubleSlider1_ValueChanged(object sender, EventArgs e)
    {

      // The range is adjusted first, so the updates below use the final range. updateMaxValue may
      // call Init, which redraws already.
      this.updateMaxValue();
      
      updateScaledSizes();

      updateTextBoxes();
      updatePreview();

      pnlPreview.Refresh();

      if (ValueChanged != null)
      {
        ValueChanged(this, null);
      }
    }

    /// <summary>
    /// Keeps the slider's upper bound near the chosen maximum. When MaxScale reaches _maxSize, the
    /// range grows by 5 and the text box values are applied again; in one-size mode the old maximum
    /// is used. Example: _maxSize 10 becomes 15, then Init(10, 10).
    /// </summary>
    private void updateMaxValue()
    {
      if (this.MaxScale == this._maxSize)
      {
        // The text box values are read before SetMinMax changes the slider range.
        var fromScale = (float) this.tbFromScale.DoubleValue;
        var toScale = (float) this.tbToScale.DoubleValue;

        this.SetMinMax(this._minSize, this._maxSize + 5f);

        if (this.OneSizeMode)
        {
          this.Init(this._maxSize - 5f, this._maxSize - 5f);
        }
        else
        {
          this.Init(fromScale, toScale);
        }
      }
      else if (this._maxSize - this.MaxScale > 5f)
      {
        // When more than 5 is unused above MaxScale, max drops in steps of 5 while it stays more
        // than 5 above MaxScale and above MAX_SIZE. Example: _maxSize 25 and MaxScale 8 go 20, 15,
        // then 10, stopping at MAX_SIZE.
        var max = this._maxSize;

        while ((max > this.MaxScale + 5f) && (max > MAX_SIZE))
        {
          max -= 5f;
        }

        var fromScale = (float) this.tbFromScale.DoubleValue;
        var toScale = (float) this.tbToScale.DoubleValue;

        this.SetMinMax(this._minSize, max);

        if (this.OneSizeMode)
        {
          this.Init(this.MaxScale, this.MaxScale);
        }
        else
        {
          this.Init(fromScale, toScale);
        }
      }
    }

    /// <summary>
    /// Updates the view and raises ValueChangedWhileDrag but leaves the range as it is; growing and
    /// shrinking happen only in the ValueChanged handler.
    /// </summary>
    private void handle_doubleSlider1_ValueChangeWhileDrag(object sender, EventArgs e)
    {
      updateScaledSizes();
      updateTextBoxes();
      updatePreview();

      pnlPreview.Refresh();

      if (ValueChangedWhileDrag != null)
      {
        ValueChangedWhileDrag(this, null);
      }
    }

    /// <summary>
    /// Same updates as while dragging, raising ValueChangedAfterDrag instead.
    /// </summary>
    private void handle_doubleSlider1_ValueChangedAfterDrag(object sender, EventArgs e)
    {
      updateScaledSizes();
      updateTextBoxes();
      updatePreview();

      pnlPreview.Refresh();

      if (ValueChangedAfterDrag != null)
      {
        ValueChangedAfterDrag(this, null);
      }
    }

    /// <summary>
    /// Only the direction flips: mirroring the handles together with toggling the flag leaves min
    /// and max unchanged, so the scaled sizes need no recalculation. Only ReverseChanged is raised,
    /// not ValueChanged.
    /// </summary>
    private void handle_btnReverse_Click(object sender, EventArgs e)
    {
      _reversed = !_reversed;
      reverseSliderValues();
      updateTextBoxes();
      updatePreview();

      pnlPreview.Refresh();

      if (ReverseChanged != null)
      {
        ReverseChanged(this, null);
      }
    }

    private void handle_tbSize_KeyDown(object sender, KeyEventArgs e)
    {
      // Return applies a changed single size as both ends of the range, then raises ValueChanged.
      // The comparison is exact, so a value equal to OneSize does nothing.
      if (e.KeyCode == Keys.Return && this.tbSize.DoubleValue.Equals((double) this.OneSize) == false)
      {
        this.Init((float) this.tbSize.DoubleValue, (float) this.tbSize.DoubleValue);

        if (this.ValueChanged != null)
        {
          this.ValueChanged(this, null);
        }
      }
    }

    private void handle_tbSize_LostFocus(object sender, EventArgs e)
    {
      // Same as the Return path, when focus leaves the box.
      if (this.tbSize.DoubleValue.Equals((double) this.OneSize) == false)
      {
        this.Init((float) this.tbSize.DoubleValue, (float) this.tbSize.DoubleValue);

        if (this.ValueChanged != null)
        {
          this.ValueChanged(this, null);
        }
      }
    }

    private void handle_tbFromScale_KeyDown(object sender, KeyEventArgs e)
    {
      // A changed From value is applied together with the current To value. If it exceeds To, Init
      // switches to reversed mode. Example: From 8 with To 2 gives the range 2 to 8, shown
      // reversed.
      if (e.KeyCode == Keys.Return && this.tbFromScale.DoubleValue.Equals((double) this.FromScale) == false)
      {
        this.Init((float) this.tbFromScale.DoubleValue, (float) this.tbToScale.DoubleValue);

        if (this.ValueChanged != null)
        {
          this.ValueChanged(this, null);
        }
      }
    }

    private void handle_tbFromScale_LostFocus(object sender, EventArgs e)
    {
      if (this.tbFromScale.DoubleValue.Equals((double) this.FromScale) == false)
      {
        // Same as the Return path for the From box, when focus leaves.
        this.Init((float) this.tbFromScale.DoubleValue, (float) this.tbToScale.DoubleValue);

        if (this.ValueChanged != null)
        {
          this.ValueChanged(this, null);
        }
      }
    }

    private void handle_tbToScale_KeyDown(object sender, KeyEventArgs e)
    {
      // A changed To value is applied together with the current From value. A To below From makes
      // the range reversed.
      if (e.KeyCode == Keys.Return && this.tbToScale.DoubleValue.Equals((double) this.ToScale) == false)
      {
        this.Init((float) this.tbFromScale.DoubleValue, (float) this.tbToScale.DoubleValue);

        if (this.ValueChanged != null)
        {
          this.ValueChanged(this, null);
        }
      }
    }

    private void handle_tbToScale_LostFocus(object sender, EventArgs e)
    {
      // Same as the Return path for the To box, when focus leaves.
      if (this.tbToScale.DoubleValue.Equals((double) this.ToScale) == false)
      {
        this.Init((float) this.tbFromScale.DoubleValue, (float) this.tbToScale.DoubleValue);

        if (this.ValueChanged != null)
        {
          this.ValueChanged(this, null);
        }
      }
    }

    #endregion

    #region [Initialize Components]

    /// <summary>
    /// Designer layout. Its slider range of 5 to 100, integer input types and text box limits are
    /// overwritten in the constructor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SizeScalerControl));
      this.doubleSlider1 = new DoubleSlider();
      this.pnlPreview = new DoubleBufferedPanel();
      this.btnReverse = new System.Windows.Forms.Button();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.tbToScale = new SymeLor.GeoMarketing.Gui.NumericTextBox();
      this.tbFromScale = new SymeLor.GeoMarketing.Gui.NumericTextBox();
      this.tbSize = new SymeLor.GeoMarketing.Gui.NumericTextBox();
      this.SuspendLayout();
      // 
      // doubleSlider1
      // 
      resources.ApplyResources(this.doubleSlider1, "doubleSlider1");
      this.doubleSlider1.DecimalCount = 2;
      this.doubleSlider1.DrawZoomTick = true;
      this.doubleSlider1.Maximum = 100D;
      this.doubleSlider1.Minimum = 5D;
      this.doubleSlider1.Name = "doubleSlider1";
      this.doubleSlider1.ShowTooltips = true;
      this.doubleSlider1.SingleMode = false;
      this.doubleSlider1.TickFrequency = 2D;
      this.doubleSlider1.ValueChangedOnMove = false;
      this.doubleSlider1.ValueLeft = 0D;
      this.doubleSlider1.ValueRight = 5D;
      // 
      // pnlPreview
      // 
      resources.ApplyResources(this.pnlPreview, "pnlPreview");
      this.pnlPreview.BackColor = System.Drawing.Color.White;
      this.pnlPreview.Name = "pnlPreview";
      // 
      // btnReverse
      // 
      resources.ApplyResources(this.btnReverse, "btnReverse");
      this.btnReverse.Cursor = System.Windows.Forms.Cursors.Hand;
      this.btnReverse.ForeColor = System.Drawing.SystemColors.Control;
      this.btnReverse.Image = global::SymeLor.GeoMarketing.Gui.IconResources.refresh_16;
      this.btnReverse.Name = "btnReverse";
      // 
      // tbToScale
      // 
      resources.ApplyResources(this.tbToScale, "tbToScale");
      this.tbToScale.CheckMinMax = false;
      this.tbToScale.DoubleValue = 0D;
      this.tbToScale.EmptyTextAllowed = false;
      this.tbToScale.FormatStringForDoubles = null;
      this.tbToScale.IntValue = 0;
      this.tbToScale.MaxDouble = 100D;
      this.tbToScale.MaxInt = 100;
      this.tbToScale.MessageInvalidInput = "Invalid Input";
      this.tbToScale.MessageOutOfLimit = "Out of limit";
      this.tbToScale.MinDouble = 0D;
      this.tbToScale.MinInt = 0;
      this.tbToScale.Name = "tbToScale";
      this.tbToScale.ShowInvalidInputMessage = true;
      this.tbToScale.Type = SymeLor.GeoMarketing.Gui.NumericTextBox.NumericType.Integer;
      // 
      // tbFromScale
      // 
      resources.ApplyResources(this.tbFromScale, "tbFromScale");
      this.tbFromScale.CheckMinMax = false;
      this.tbFromScale.DoubleValue = 0D;
      this.tbFromScale.EmptyTextAllowed = false;
      this.tbFromScale.FormatStringForDoubles = null;
      this.tbFromScale.IntValue = 0;
      this.tbFromScale.MaxDouble = 100D;
      this.tbFromScale.MaxInt = 100;
      this.tbFromScale.MessageInvalidInput = "Invalid Input";
      this.tbFromScale.MessageOutOfLimit = "Out of limit";
      this.tbFromScale.MinDouble = 0D;
      this.tbFromScale.MinInt = 0;
      this.tbFromScale.Name = "tbFromScale";
      this.tbFromScale.ShowInvalidInputMessage = true;
      this.tbFromScale.Type = SymeLor.GeoMarketing.Gui.NumericTextBox.NumericType.Integer;
      // 
      // tbSize
      // 
      resources.ApplyResources(this.tbSize, "tbSize");
      this.tbSize.CheckMinMax = false;
      this.tbSize.DoubleValue = 0D;
      this.tbSize.EmptyTextAllowed = false;
      this.tbSize.FormatStringForDoubles = null;
      this.tbSize.IntValue = 0;
      this.tbSize.MaxDouble = 100D;
      this.tbSize.MaxInt = 100;
      this.tbSize.MessageInvalidInput = "Invalid Input";
      this.tbSize.MessageOutOfLimit = "Out of limit";
      this.tbSize.MinDouble = 0D;
      this.tbSize.MinInt = 0;
      this.tbSize.Name = "tbSize";
      this.tbSize.ShowInvalidInputMessage = true;
      this.tbSize.Type = SymeLor.GeoMarketing.Gui.NumericTextBox.NumericType.Integer;
      // 
      // SizeScalerControl
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.tbToScale);
      this.Controls.Add(this.tbFromScale);
      this.Controls.Add(this.tbSize);
      this.Controls.Add(this.btnReverse);
      this.Controls.Add(this.doubleSlider1);
      this.Controls.Add(this.pnlPreview);
      this.Name = "SizeScalerControl";
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion
  }
}
