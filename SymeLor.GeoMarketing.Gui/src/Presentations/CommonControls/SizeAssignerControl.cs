/*
 * Lets the user choose how sizes are assigned to a set of symbols or pens: range defined, layer
 * defined, one equal size, or a scaled range set on the embedded SizeScalerControl. The Init
 * overloads load the scaler and cache the equal size and range in three fields, refresh the radio
 * labels, select a radio button, and finally call checkOneOption so that a visible option ends up
 * checked. The radio CheckedChanged handlers set up the scaler and pass a summary text to the base
 * class's SetText. The scaler's events write edited values back into the cached fields.
 * _sizeModeVisible drives both the fallback selection and updateControlLocations, which stacks the
 * visible options and resizes this control and its parent.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using Infragistics.Win.Misc;
using System.Drawing;
using SymeLor.GeoMarketing.Gui.CommonControls;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    internal partial class SizeAssignerControl : ControlComboBoxBuddyControl
    {
        #region variable size assigning fixed aspects
        private const float DEFAULT_EQUAL_SYMBOL_SIZE = 3f;
        private const float DEFAULT_EQUAL_PEN_SIZE = 0.5f;
        /// <summary>
        /// Cached sizes that back EqualSize, FromScale, ToScale, the radio labels and SizingInfo.
        /// They are set by Init, InitUncheckedOptions and the scaler events, and they can hold a
        /// value for a mode that is not currently checked.
        /// </summary>
        private float _equalSize;
        private float _fromScale;
        private float _toScale;

        #endregion

        #region control layout
        /// <summary>
        /// Vertical gap in pixels added after each visible radio button when updateControlLocations
        /// stacks them.
        /// </summary>
        private const int VERTICAL_DISTANCE = 4;
        /// <summary>
        /// One flag per option, indexed by the INX_ constants, all visible at start to match the
        /// constructor. setRadioButtonVisibility keeps it in step with the buttons, and the layout
        /// code and checkOneOption read only this array.
        /// </summary>
        private bool[] _sizeModeVisible = new bool[] { true, true, true, true };
        #endregion

        #region SizeMode Radiobuttons index constants
        /// <summary>
        /// Indexes into _sizeModeVisible. Their order is the top-to-bottom layout order that
        /// updateControlLocations uses.
        /// </summary>
        private const int INX_RANGE_DEFINED = 0;
        private const int INX_LAYER_DEFINED = 1;
        private const int INX_EQUAL = 2;
        private const int INX_SCALED = 3;
        #endregion

        #region construction / initializing

        public SizeAssignerControl()
        {
            InitializeComponent();

            // When GuiManager.Instance is null no handlers are attached, so the control lays out
            // but reacts to no radio, close or scaler event.
            if (GuiManager.Instance == null)
                return;

            this.rbRangeDefined.CheckedChanged += new EventHandler(this.handle_rbRangeDefined_CheckedChanged);
            this.rbLayerDefined.CheckedChanged += new EventHandler(this.handle_rbLayerDefined_CheckedChanged);
            this.rbEqual.CheckedChanged += new EventHandler(this.handle_rbEqual_CheckedChanged);
            this.rbScaled.CheckedChanged += new EventHandler(this.handle_rbScaled_CheckedChanged);
            this.btnClose.Click += new EventHandler(handle_btnClose_Click);

            this.sizeScalerControl1.ValueChanged += new EventHandler(handle_sizeScalerControl1_ValueChanged);
            this.sizeScalerControl1.ValueChangedWhileDrag += new EventHandler(handle_sizeScalerControl1_ValueChangedWhileDrag);
            this.sizeScalerControl1.ValueChangedAfterDrag += new EventHandler(handle_sizeScalerControl1_ValueChangedAfterDrag);
            this.sizeScalerControl1.ReverseChanged += new EventHandler(handle_sizeScalerControl1_ReverseChanged);

            // Matches the all-true initial state of _sizeModeVisible. setRadioButtonVisibility
            // skips a change whose flag already matches, so button and flag must agree from the
            // start.
            rbRangeDefined.Visible = true;
            rbLayerDefined.Visible = true;
            rbEqual.Visible = true;
            rbScaled.Visible = true;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Restores a stored mode. The scaler derives its range from the symbols, and this overload
        /// ignores the init result, so the stored mode alone picks the radio button. Null or empty
        /// symbols leave the control unchanged.
        /// </summary>
        public void Init(RgSymbol[] symbols, AttributeSizingInfo sizingInfo)
        {
            if (symbols == null || symbols.Length == 0)
                return;

            this.sizeScalerControl1.Init(symbols, true);

            // The scaler's FromScale serves as both the equal size and the lower end of the range,
            // so right after this call Equal and Scaled start from the same value.
            _equalSize = sizeScalerControl1.FromScale;
            _fromScale = sizeScalerControl1.FromScale;
            _toScale = sizeScalerControl1.ToScale;
            // Labels are refreshed before a button is checked, so the CheckedChanged handler that
            // fires next builds its text from the new values.
            updateScaleValueDisplay();

            // init SizeMode values
            if (sizingInfo.Mode == AttributeSizingMode.RangeDefined)
            {
                // If the stored mode is hidden, nothing is checked here and checkOneOption picks
                // the first visible option in its own order. A mode outside the four listed also
                // falls through to checkOneOption.
                if (_sizeModeVisible[INX_RANGE_DEFINED])
                    rbRangeDefined.Checked = true;
            }
            else if (sizingInfo.Mode == AttributeSizingMode.LayerDefined)
            {
                if (_sizeModeVisible[INX_LAYER_DEFINED])
                    rbLayerDefined.Checked = true;
            }
            else if (sizingInfo.Mode == AttributeSizingMode.Equal)
            {
                if (_sizeModeVisible[INX_EQUAL])
                    rbEqual.Checked = true;
            }
            else if (sizingInfo.Mode == AttributeSizingMode.Scaled)
            {
                if (_sizeModeVisible[INX_SCALED])
                    rbScaled.Checked = true;
            }

            checkOneOption();

        }

        /// <summary>
        /// Pen counterpart of the symbol overload above, with the same steps and the same fallback
        /// through checkOneOption when the stored mode is hidden.
        /// </summary>
        public void Init(RgPen[] pens, AttributeSizingInfo sizingInfo)
        {
            if (pens == null || pens.Length == 0)
                return;

            this.sizeScalerControl1.Init(pens, true);

            _equalSize = sizeScalerControl1.FromScale;
            _fromScale = sizeScalerControl1.FromScale;
            _toScale = sizeScalerControl1.ToScale;
            updateScaleValueDisplay();

            // init SizeMode values
            if (sizingInfo.Mode == AttributeSizingMode.RangeDefined)
            {
                if (_sizeModeVisible[INX_RANGE_DEFINED])
                    rbRangeDefined.Checked = true;
            }
            else if (sizingInfo.Mode == AttributeSizingMode.LayerDefined)
            {
                if (_sizeModeVisible[INX_LAYER_DEFINED])
                    rbLayerDefined.Checked = true;
            }
            else if (sizingInfo.Mode == AttributeSizingMode.Equal)
            {
                if (_sizeModeVisible[INX_EQUAL])
                    rbEqual.Checked = true;
            }
            else if (sizingInfo.Mode == AttributeSizingMode.Scaled)
            {
                if (_sizeModeVisible[INX_SCALED])
                    rbScaled.Checked = true;
            }

            checkOneOption();
        }

        /// <summary>
        /// Picks the mode from what the scaler reports for the symbols. With autoSetSizingMode
        /// false, the checked button is left as it is, but checkOneOption still runs and can change
        /// it.
        /// </summary>
        public void Init(RgSymbol[] symbols, bool autoSetSizingMode)
        {
            if (symbols == null || symbols.Length == 0)
                return;

            SizeScalerInitResult initResult = this.sizeScalerControl1.Init(symbols, true);

            _equalSize = sizeScalerControl1.FromScale;
            _fromScale = sizeScalerControl1.FromScale;
            _toScale = sizeScalerControl1.ToScale;
            updateScaleValueDisplay();

            // Example: with Equal hidden and an Equal result, RangeDefined gets checked. If
            // RangeDefined is hidden too, checkOneOption ignores that hidden check and checks the
            // first visible of Equal, Scaled, RangeDefined, LayerDefined.
            if (initResult == SizeScalerInitResult.Equal && autoSetSizingMode)
            {
                if (_sizeModeVisible[INX_EQUAL])    // workaround because auto isn't working
                    rbEqual.Checked = true;
                else
                    rbRangeDefined.Checked = true;
            }
            else if (initResult == SizeScalerInitResult.Scaled && autoSetSizingMode)
            {
                if (_sizeModeVisible[INX_SCALED])   // workaround because auto isn't working
                    rbScaled.Checked = true;
                else
                    rbRangeDefined.Checked = true;
            }
            else if (autoSetSizingMode)
                rbRangeDefined.Checked = true;

            checkOneOption();
        }

        /// <summary>
        /// Pen counterpart of the symbol overload above; the scaler's init result decides the mode
        /// in the same way.
        /// </summary>
        public void Init(RgPen[] pens, bool autoSetSizingMode)
        {
            if (pens == null || pens.Length == 0)
                return;

            SizeScalerInitResult initResult = this.sizeScalerControl1.Init(pens, true);

            _equalSize = sizeScalerControl1.FromScale;
            _fromScale = sizeScalerControl1.FromScale;
            _toScale = sizeScalerControl1.ToScale;
            updateScaleValueDisplay();

            if (initResult == SizeScalerInitResult.Equal && autoSetSizingMode)
            {
                if (_sizeModeVisible[INX_EQUAL])    // workaround because auto isn't working
                    rbEqual.Checked = true;
                else
                    rbRangeDefined.Checked = true;
            }
            else if (initResult == SizeScalerInitResult.Scaled && autoSetSizingMode)
            {
                if (_sizeModeVisible[INX_SCALED])   // workaround because auto isn't working
                    rbScaled.Checked = true;
                else
                    rbRangeDefined.Checked = true;
            }
            else if (autoSetSizingMode)
                rbRangeDefined.Checked = true;

            checkOneOption();

        }

        /// <summary>
        /// Restores explicit values. Undefined hands the work to the auto-detecting overload, so
        /// the equalSize, fromScale and toScale arguments go unused on that path and the cached
        /// values come from the scaler.
        /// </summary>
        public void Init(RgSymbol[] symbols, float equalSize, float fromScale, float toScale, AttributeSizingMode sizingMode)
        {
            if (symbols == null || symbols.Length == 0)
                return;

            if (sizingMode == AttributeSizingMode.Undefined)
            {
                Init(symbols, true);
                updateScaleValueDisplay();
                return;
            }

            // The scaler takes the given range instead of deriving one from the symbols.
            this.sizeScalerControl1.Init(symbols, fromScale, toScale);

            _equalSize = equalSize;
            _fromScale = fromScale;
            _toScale = toScale;
            updateScaleValueDisplay();

            // The button is checked without looking at visibility. A hidden choice is corrected by
            // checkOneOption right below.
            if (sizingMode == AttributeSizingMode.Equal)
                rbEqual.Checked = true;
            else if (sizingMode == AttributeSizingMode.Scaled)
                rbScaled.Checked = true;
            else if (sizingMode == AttributeSizingMode.LayerDefined)
                rbLayerDefined.Checked = true;
            else if (sizingMode == AttributeSizingMode.RangeDefined)
                rbRangeDefined.Checked = true;

            checkOneOption();
        }

        /// <summary>
        /// Pen counterpart of the explicit-value overload. On the Undefined path it differs from
        /// the symbol version: after auto-detection it still stores the passed sizes, so the labels
        /// show the arguments and not the scaler's derived range.
        /// </summary>
        public void Init(RgPen[] pens, float equalSize, float fromScale, float toScale, AttributeSizingMode sizingMode)
        {
            if (pens == null || pens.Length == 0)
                return;

            if (sizingMode == AttributeSizingMode.Undefined)
            {
                Init(pens, true);
                _equalSize = equalSize;
                _fromScale = fromScale;
                _toScale = toScale;
                updateScaleValueDisplay();
                return;
            }

            this.sizeScalerControl1.Init(pens, fromScale, toScale);

            _equalSize = equalSize;
            _fromScale = fromScale;
            _toScale = toScale;
            updateScaleValueDisplay();

            if (sizingMode == AttributeSizingMode.Equal)
                rbEqual.Checked = true;
            else if (sizingMode == AttributeSizingMode.Scaled)
                rbScaled.Checked = true;
            else if (sizingMode == AttributeSizingMode.LayerDefined)
                rbLayerDefined.Checked = true;
            else if (sizingMode == AttributeSizingMode.RangeDefined)
                rbRangeDefined.Checked = true;

            checkOneOption();
        }

        /// <summary>
        /// Loads new symbols into the scaler with false where the Init overloads pass true. It
        /// leaves the cached sizes, the labels and the checked mode untouched.
        /// </summary>
        public void SetScalerAttributes(RgSymbol[] symbols)
        {
            if (symbols == null || symbols.Length == 0)
                return;

            this.sizeScalerControl1.Init(symbols, false);
        }

        /// <summary>
        /// Pen counterpart of SetScalerAttributes for symbols.
        /// </summary>
        public void SetScalerAttributes(RgPen[] pens)
        {
            if (pens == null || pens.Length == 0)
                return;

            this.sizeScalerControl1.Init(pens, false);
        }

        /// <summary>
        /// Get the selected mode as AttributeSizingMode.
        /// </summary>
        /// <remarks>
        /// For Set mode the FromScale and ToScale values are overriden depending on the Set Mode.
        /// </remarks>
        public AttributeSizingInfo SizingInfo
        {
            get
            {
                // Example: with Equal checked and EqualSize 4, both FromScale and ToScale come out
                // as 4. For RangeDefined, LayerDefined or Undefined, both scale fields keep the
                // defaults of a new AttributeSizingInfo.
                AttributeSizingInfo sizingInfo = new AttributeSizingInfo();
                sizingInfo.Mode = this.SizingMode;

                if (sizingInfo.Mode == AttributeSizingMode.Equal)
                {
                    sizingInfo.FromScale = this.EqualSize;
                    sizingInfo.ToScale = this.EqualSize;
                }
                else if (sizingInfo.Mode == AttributeSizingMode.Scaled)
                {
                    sizingInfo.FromScale = this.FromScale;
                    sizingInfo.ToScale = this.ToScale;
                }
                return sizingInfo;
            }
        }
        public AttributeSizingMode SizingMode
        {
            get
            {
                // Equal wins if several buttons report Checked. Undefined is returned when nothing is
                // checked, for example before any Init has run.
                if (rbEqual.Checked)
                    return AttributeSizingMode.Equal;
                else if (rbScaled.Checked)
                    return AttributeSizingMode.Scaled;
                else if (rbRangeDefined.Checked)
                    return AttributeSizingMode.RangeDefined;
                else if (rbLayerDefined.Checked)
                    return AttributeSizingMode.LayerDefined;
                return AttributeSizingMode.Undefined;
            }
            // Checking one button clears the others through normal radio button behaviour. No
            // visibility check and no checkOneOption call happen here, so a hidden mode can be
            // selected and then reported by the getter.
            set
            {
                switch (value)
                {
                    case AttributeSizingMode.Equal:
                        rbEqual.Checked = true;
                        break;
                    case AttributeSizingMode.Scaled:
                        rbScaled.Checked = true;
                        break;
                    case AttributeSizingMode.RangeDefined:
                        rbRangeDefined.Checked = true;
                        break;
                    case AttributeSizingMode.LayerDefined:
                        rbLayerDefined.Checked = true;
                        break;
                    // Undefined leaves the current selection unchanged. It cannot clear the
                    // choice.
                    case AttributeSizingMode.Undefined:
                    default:
                        // do nothing
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the cached value, which can differ from what the scaler shows until one of its
        /// events updates the cache.
        /// </summary>
        public float EqualSize
        {
            get
            {
                return _equalSize;
            }
        }
        public float FromScale
        {
            get
            {
                return _fromScale;
            }
        }
        public float ToScale
        {
            get
            {
                return _toScale;
            }
        }

        /// <summary>
        /// Read straight from the scaler, unlike FromScale and ToScale, which are cached copies.
        /// </summary>
        public bool ScaleReversed
        {
            get
            {
                return sizeScalerControl1.Reversed;
            }
        }

        public float[] ScaledSizes
        {
            get
            {
                return sizeScalerControl1.ScaledSizes;
            }
        }


        /// <summary>
        /// The getter lists modes in layout order (RangeDefined, LayerDefined, Equal, Scaled)
        /// whatever order the setter received.
        /// </summary>
        public AttributeSizingMode[] VisibleSizingModes
        {
            get
            {
                List<AttributeSizingMode> modes = new List<AttributeSizingMode>();
                if (this._sizeModeVisible[INX_RANGE_DEFINED])
                    modes.Add(AttributeSizingMode.RangeDefined);
                if (this._sizeModeVisible[INX_LAYER_DEFINED])
                    modes.Add(AttributeSizingMode.LayerDefined);
                if (this._sizeModeVisible[INX_EQUAL])
                    modes.Add(AttributeSizingMode.Equal);
                if (this._sizeModeVisible[INX_SCALED])
                    modes.Add(AttributeSizingMode.Scaled);
                return modes.ToArray();
            }
            set
            {
                // first, hide all
                this.setRadioButtonVisibility(AttributeSizingMode.RangeDefined, false);
                // All four are hidden first, so any mode left out of the assigned array ends up
                // hidden.
                this.setRadioButtonVisibility(AttributeSizingMode.LayerDefined, false);
                this.setRadioButtonVisibility(AttributeSizingMode.Equal, false);
                this.setRadioButtonVisibility(AttributeSizingMode.Scaled, false);

                if (value == null)
                    return;

                // display given options
                foreach (AttributeSizingMode option in value)
                    this.setRadioButtonVisibility(option, true);

                // The checked option is not re-validated here, so a checked button may now be
                // hidden until the next Init runs checkOneOption.
                updateControlLocations();
            }
        }

        /// <summary>
        /// Changes one option and re-runs the layout. Like the Option...Visible setters, it leaves
        /// the checked option as it is.
        /// </summary>
        public void SetSizingModeVisible(AttributeSizingMode mode, bool visible)
        {
            this.setRadioButtonVisibility(mode, visible);
            updateControlLocations();
        }

        public bool OptionRangeDefinedVisible
        {
            get
            {
                return this._sizeModeVisible[INX_RANGE_DEFINED];
            }
            set
            {
                this.setRadioButtonVisibility(AttributeSizingMode.RangeDefined, value);
                updateControlLocations();
            }
        }

        public bool OptionLayerDefinedVisible
        {
            get
            {
                return this._sizeModeVisible[INX_LAYER_DEFINED];
            }
            set
            {
                this.setRadioButtonVisibility(AttributeSizingMode.LayerDefined, value);
                updateControlLocations();
            }
        }

        public bool OptionEqualVisible
        {
            get
            {
                return this._sizeModeVisible[INX_EQUAL];
            }
            set
            {
                this.setRadioButtonVisibility(AttributeSizingMode.Equal, value);
                updateControlLocations();
            }
        }

        public bool OptionScaledVisible
        {
            get
            {
                return this._sizeModeVisible[INX_SCALED];
            }
            set
            {
                this.setRadioButtonVisibility(AttributeSizingMode.Scaled, value);
                updateControlLocations();
            }
        }

        /// <summary>
        /// Only toggles visibility; the layout and client size ignore the close button.
        /// </summary>
        public bool CloseButtonVisible
        {
            get
            {
                return btnClose.Visible;
            }
            set
            {
                btnClose.Visible = value;
            }
        }

        /// <summary>
        /// Updates only the values of options that are not in use, so the user's current equal size
        /// or range survives. The scaler itself is not re-initialized; the new values reach it only
        /// when Equal or Scaled is checked next.
        /// </summary>
        public void InitUncheckedOptions(float equalSize, float fromScale, float toScale)
        {
            if (!rbEqual.Checked)
                _equalSize = equalSize;

            if (!rbScaled.Checked)
            {
                _fromScale = fromScale;
                _toScale = toScale;
            }

            // Both labels are rebuilt, so an unchecked option shows its new value at once.
            updateScaleValueDisplay();
        }

        /// <summary>
        /// Delegates to the scaler, so callers can tell whether a text box in the scaler has
        /// keyboard focus.
        /// </summary>
        public bool HasAnyTextboxFocus()
        {
            return sizeScalerControl1.HasAnyTextboxFocus();
        }


        /// <summary>
        /// Passes size limits straight through to the scaler; the cached sizes are not clamped
        /// here.
        /// </summary>
        public void SetMinMax(float minSize, float maxSize)
        {
            sizeScalerControl1.SetMinMax(minSize, maxSize);
        }
        #endregion

        #region private helper methods

        /// <summary>
        /// Ensures one visible option is checked. A checked option that is hidden does not count.
        /// The fallback order Equal, Scaled, RangeDefined, LayerDefined differs from the layout
        /// order. If every option is hidden, nothing is checked and SizingMode returns Undefined.
        /// </summary>
        private void checkOneOption()
        {
            // enable the DEFAULT option if no radiobutton has been checked
            if (this._sizeModeVisible[INX_EQUAL] && this.rbEqual.Checked)
                return;
            if (this._sizeModeVisible[INX_SCALED] && this.rbScaled.Checked)
                return;
            if (this._sizeModeVisible[INX_RANGE_DEFINED] && this.rbRangeDefined.Checked)
                return;
            if (this._sizeModeVisible[INX_LAYER_DEFINED] && this.rbLayerDefined.Checked)
                return;
            // enable the first visible option
            if (this._sizeModeVisible[INX_EQUAL])
                this.rbEqual.Checked = true;
            else if (this._sizeModeVisible[INX_SCALED])
                this.rbScaled.Checked = true;
            else if (this._sizeModeVisible[INX_RANGE_DEFINED])
                this.rbRangeDefined.Checked = true;
            else if (this._sizeModeVisible[INX_LAYER_DEFINED])
                this.rbLayerDefined.Checked = true;
        }

        /// <summary>
        /// Keeps each radio button's Visible property and _sizeModeVisible in step, because the
        /// layout and checkOneOption read only the array. It returns early when the state is
        /// unchanged, so repeated or duplicate calls do nothing. Hiding Scaled also hides the
        /// slider. Undefined and unknown modes are ignored. Changing visibility does not change which
        /// option is checked.
        /// </summary>
        private void setRadioButtonVisibility(AttributeSizingMode mode, bool visible)
        {
            switch (mode)
            {
                case AttributeSizingMode.RangeDefined:
                    if (this._sizeModeVisible[INX_RANGE_DEFINED] == visible)
                        return;
                    this.rbRangeDefined.Visible = visible;
                    this._sizeModeVisible[INX_RANGE_DEFINED] = visible;
                    break;
                case AttributeSizingMode.LayerDefined:
                    if (this._sizeModeVisible[INX_LAYER_DEFINED] == visible)
                        return;
                    this.rbLayerDefined.Visible = visible;
                    this._sizeModeVisible[INX_LAYER_DEFINED] = visible;
                     break;
                case AttributeSizingMode.Equal:
                    if (this._sizeModeVisible[INX_EQUAL] == visible)
                        return;
                    this.rbEqual.Visible = visible;
                    this._sizeModeVisible[INX_EQUAL] = visible;
                    break;
                case AttributeSizingMode.Scaled:
                    if (this._sizeModeVisible[INX_SCALED] == visible)
                        return;
                    this.rbScaled.Visible = visible;
                    this.sizeScalerControl1.Visible = visible;
                    this._sizeModeVisible[INX_SCALED] = visible;
                    break;
                case AttributeSizingMode.Undefined:
                default:
                    return;
            }
        }

        /// <summary>
        /// The RangeDefined button never moves and its Y position is the anchor for the stack. When
        /// it is hidden, the next visible button takes its place.
        /// </summary>
        private void updateControlLocations()
        {
            // arrange the radiobuttons' locations:
            int top = rbRangeDefined.Location.Y;
            // Example with rbRangeDefined at Y 8 and every button 17 high: Layer goes to 29, Equal
            // to 50 and Scaled to 71, leaving top at 92. The scaler then goes to 108 and the
            // client height ends at the scaler's bottom.
            if (this._sizeModeVisible[INX_RANGE_DEFINED])
                top += rbRangeDefined.Height + VERTICAL_DISTANCE;
            if (this._sizeModeVisible[INX_LAYER_DEFINED])
            {
                rbLayerDefined.Location = new Point(rbLayerDefined.Location.X, top);
                top += rbLayerDefined.Height + VERTICAL_DISTANCE;
            }
            if (this._sizeModeVisible[INX_EQUAL])
            {
                rbEqual.Location = new Point(rbEqual.Location.X, top);
                top += rbEqual.Height + VERTICAL_DISTANCE;
            }
            if (this._sizeModeVisible[INX_SCALED])
            {
                rbScaled.Location = new Point(rbScaled.Location.X, top);
                top += rbScaled.Height + VERTICAL_DISTANCE;
            }

            // finally: sizeScalerControl1 will appear after the 'scaled'-option, if visible
            if (this._sizeModeVisible[INX_SCALED])
            {
                // The scaler sits 16 pixels below the gap after the Scaled button. Its X position
                // and the control's width are kept.
                sizeScalerControl1.Location = new Point(sizeScalerControl1.Location.X, top + 16);
                // With Scaled hidden the scaler is hidden too, so the height ends 10 pixels below
                // the last gap instead.
                this.ClientSize = new Size(this.Width, sizeScalerControl1.Bottom);
            }
            else
                this.ClientSize = new Size(this.Width, top + 10);

            // now update the parent window:
            if (this.Parent != null)
            {
                // A PopupControlParentForm is resized through its own SetClientSize. Any other
                // parent gets its ClientSize set directly to match this control.
                if (this.Parent is PopupControlParentForm)
                    ((PopupControlParentForm) this.Parent).SetClientSize(this.ClientSize);
                else
                    this.Parent.ClientSize = this.ClientSize;
            }
        }

        private float getEqualSize(RgSymbol[] symbols)
        {
            if (symbols == null || symbols.Length == 0)
                return float.NaN;

            float size = symbols[0].Size;
            for (int i = 1; i < symbols.Length; i++)
            {
                if (symbols[i].Size != size)
                    return float.NaN;
            }

            return size;
        }

        private float getEqualSize(RgPen[] pens)
        {
            if (pens == null || pens.Length == 0)
                return float.NaN;

            float size = pens[0].Size;
            for (int i = 1; i < pens.Length; i++)
            {
                if (pens[i].Size != size)
                    return float.NaN;
            }

            return size;
        }

        private float getValueFromTextBox(TextBox textBox)
        {
            double value;
            if (double.TryParse(textBox.Text, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.CurrentInfo,
                out value))
                return (float)value;
            return DEFAULT_EQUAL_SYMBOL_SIZE;
        }

        /// <summary>
        /// Both range ends are formatted with one decimal in the current culture, for example 3
        /// becomes "3.0", and inserted into the localized "SizeAssigner_Scaled" string.
        /// </summary>
        private string getDisplayTextScaled()
        {
            return GuiManager.StringTable.Get("SizeAssigner_Scaled", new object[] { _fromScale.ToString("f1"), _toScale.ToString("f1") });
        }
        private string getDisplayTextEqual()
        {
            return GuiManager.StringTable.Get("SizeAssigner_Equal", new object[] { _equalSize.ToString("f1") });
        }
        private string getScaleValueText(float value)
        {
            return value.ToString("f1");
        }
        /// <summary>
        /// Puts the current equal size and range into the Equal and Scaled labels, so the values
        /// are visible even when those options are not checked.
        /// </summary>
        private void updateScaleValueDisplay()
        {
            rbEqual.Text = getDisplayTextEqual();
            rbScaled.Text = getDisplayTextScaled();
        }

        #endregion

        #region events
        /// <summary>
        /// CheckedChanged fires for the button being cleared as well as the one being set, so each
        /// handler acts only when its own button is now checked.
        /// </summary>
        private void handle_rbRangeDefined_CheckedChanged(object sender, EventArgs e)
        {
            if (rbRangeDefined.Checked)
            {
                // These modes take no size from the user, so the scaler is disabled and only a
                // fixed localized text is shown.
                sizeScalerControl1.Enabled = false;
                this.SetText(GuiManager.StringTable.Get("SizeAssigner_RangeDefined"));
            }
        }
        private void handle_rbLayerDefined_CheckedChanged(object sender, EventArgs e)
        {
            if (rbLayerDefined.Checked)
            {
                sizeScalerControl1.Enabled = false;
                this.SetText(GuiManager.StringTable.Get("SizeAssigner_LayerDefined"));
            }
        }

        /// <summary>
        /// Switches the scaler to single-size editing with the cached equal size before enabling
        /// it, so it shows that value and not the range.
        /// </summary>
        private void handle_rbEqual_CheckedChanged(object sender, EventArgs e)
        {
            if (rbEqual.Checked)
            {
                sizeScalerControl1.OneSizeMode = true;
                sizeScalerControl1.OneSize = this.EqualSize;
                sizeScalerControl1.Enabled = true;
                this.SetText(getDisplayTextEqual());
            }
        }

        /// <summary>
        /// Re-initializes the scaler from the cached range, which restores the range after the
        /// scaler was used in single-size mode for Equal.
        /// </summary>
        private void handle_rbScaled_CheckedChanged(object sender, EventArgs e)
        {
            if (rbScaled.Checked)
            {
                sizeScalerControl1.OneSizeMode = false;
                sizeScalerControl1.Enabled = true;
                sizeScalerControl1.Init(this.FromScale, this.ToScale);
                this.SetText(getDisplayTextScaled());
            }
        }

        /// <summary>
        /// Hides this control through the base class.
        /// </summary>
        private void handle_btnClose_Click(object sender, EventArgs e)
        {
            this.HideControl();
        }

        /// <summary>
        /// A committed scaler edit updates the cached value for whichever mode the scaler is in,
        /// then refreshes the radio labels and the text passed to SetText.
        /// </summary>
        private void handle_sizeScalerControl1_ValueChanged(object sender, EventArgs e)
        {
            if (sizeScalerControl1.OneSizeMode)
            {
                _equalSize = sizeScalerControl1.OneSize;
                updateScaleValueDisplay();
                this.SetText(getDisplayTextEqual());
            }
            else
            {
                _fromScale = sizeScalerControl1.FromScale;
                _toScale = sizeScalerControl1.ToScale;
                updateScaleValueDisplay();
                this.SetText(getDisplayTextScaled());
            }
        }

        /// <summary>
        /// During a drag only the cached values and the radio labels follow the scaler. SetText is
        /// left for the after-drag event, so the text is set once per drag.
        /// </summary>
        private void handle_sizeScalerControl1_ValueChangedWhileDrag(object sender, EventArgs e)
        {
            if (sizeScalerControl1.OneSizeMode)
            {
                _equalSize = sizeScalerControl1.OneSize;
                updateScaleValueDisplay();
            }
            else
            {
                _fromScale = sizeScalerControl1.FromScale;
                _toScale = sizeScalerControl1.ToScale;
                updateScaleValueDisplay();
            }
        }

        /// <summary>
        /// Caches the final dragged values and sets the text. The radio labels are not rebuilt here
        /// because the while-drag event already updated them.
        /// </summary>
        private void handle_sizeScalerControl1_ValueChangedAfterDrag(object sender, EventArgs e)
        {
            if (sizeScalerControl1.OneSizeMode)
            {
                _equalSize = sizeScalerControl1.OneSize;
                this.SetText(getDisplayTextEqual());
            }
            else
            {
                _fromScale = sizeScalerControl1.FromScale;
                _toScale = sizeScalerControl1.ToScale;
                this.SetText(getDisplayTextScaled());
            }
        }

        /// <summary>
        /// Reversal always re-reads the range and sets the scaled text, whichever mode the scaler
        /// is in.
        /// </summary>
        private void handle_sizeScalerControl1_ReverseChanged(object sender, EventArgs e)
        {
            _fromScale = sizeScalerControl1.FromScale;
            _toScale = sizeScalerControl1.ToScale;
            updateScaleValueDisplay();
            this.SetText(getDisplayTextScaled());
        }
        #endregion

    }
}
