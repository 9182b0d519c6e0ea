/*
 * Keeps a color ramp of two or three colors in step with three color dropdown buttons, and reports
 * edits through ColorRampChanged. Assigning ColorRamp or calling UpdateType writes the ramp.
 * updateControls then copies its colors into the buttons, hides the third button for two-color
 * ramps and records the shown colors in _buttonColors. A pick on a button writes straight back
 * into the ramp's color array. The ramp object is created once and reused, so the getter hands out
 * live state that later edits keep changing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.ColorCombinations
{
    internal partial class AdjustColorRampControl : UserControl
    {
        /// <summary>
        /// Created in the constructor and never replaced; only its type and its colors array are
        /// swapped.
        /// </summary>
        private RgColorRamp _colorRamp;

        /// <summary>
        /// Colors last pushed into the buttons, always three entries, so that switching a two-color
        /// ramp to a three-color one can fill the third slot.
        /// </summary>
        private Color[] _buttonColors = new Color[3];

        public AdjustColorRampControl()
        {
            InitializeComponent();
            colorDropdownButton1.ColorSelected += new EventHandler(handle_colorDropdownButton1_ColorSelected);
            colorDropdownButton2.ColorSelected += new EventHandler(handle_colorDropdownButton2_ColorSelected);
            colorDropdownButton3.ColorSelected += new EventHandler(handle_colorDropdownButton3_ColorSelected);

            // Must exist before SetToDefault, which writes into it.
            _colorRamp = new RgColorRamp();
            SetToDefault();
        }

        public event EventHandler ColorRampChanged;

        public void Init()
        {
            colorDropdownButton1.Init();
            colorDropdownButton2.Init();
            colorDropdownButton3.Init();
        }

        /// <summary>
        /// Resets the ramp and the buttons to the first three default colors without calling
        /// updateControls, so the third button's visibility stays as it is and no ColorRampChanged
        /// is raised.
        /// </summary>
        public void SetToDefault()
        {
            _colorRamp.ColorRampType = RgColorRamp.DefaultColorRampType;
            _colorRamp.Colors = new Color[] { RgColorRamp.DefaultColors[0], RgColorRamp.DefaultColors[1], RgColorRamp.DefaultColors[2] };
            _buttonColors = new Color[] { RgColorRamp.DefaultColors[0], RgColorRamp.DefaultColors[1], RgColorRamp.DefaultColors[2] };

            colorDropdownButton1.SelectedColor = RgColorRamp.DefaultColors[0];
            colorDropdownButton2.SelectedColor = RgColorRamp.DefaultColors[1];
            colorDropdownButton3.SelectedColor = RgColorRamp.DefaultColors[2];
        }

        public RgColorRamp ColorRamp
        {
            get
            {
                return _colorRamp;
            }

            set
            {
                // Invalid input is dropped silently: a type of -1, or a color count other than 2
                // or 3, leaves the current ramp untouched.
                if ((int)value.ColorRampType == -1)
                {
                    return;
                }

                if (value.Colors == null || value.Colors.Length < 2 || value.Colors.Length > 3)
                {
                    return;
                }

                _colorRamp.ColorRampType = value.ColorRampType;
                // The clone keeps later button edits, which write into this array in place, from
                // changing the caller's array.
                _colorRamp.Colors = (Color[])value.Colors.Clone();

                // Unlike UpdateType, the setter raises no ColorRampChanged.
                updateControls();
            }
        }

        /// <summary>
        /// Maps a combination index to a color count and a ramp type, resizes the ramp's colors to
        /// that count and notifies listeners. Individual, or any index not listed, leaves the ramp
        /// unchanged and raises nothing.
        /// </summary>
        public void UpdateType(ManageColorCombinationsControl.ColorCombinationIndex index)
        {
            Color[] colors = null;
            int length = 0;
            ColorRampType type = (ColorRampType)(-1);


            switch (index)
            {
                case ManageColorCombinationsControl.ColorCombinationIndex.Hls2:
                    length = 2;
                    type = ColorRampType.CalcHls;
                    break;
                case ManageColorCombinationsControl.ColorCombinationIndex.Hls3:
                    length = 3;
                    type = ColorRampType.CalcHls;
                    break;
                case ManageColorCombinationsControl.ColorCombinationIndex.Rgb2:
                    length = 2;
                    type = ColorRampType.CalcRgb;
                    break;
                case ManageColorCombinationsControl.ColorCombinationIndex.Rgb3:
                    length = 3;
                    type = ColorRampType.CalcRgb;
                    break;
                case ManageColorCombinationsControl.ColorCombinationIndex.TwoAreas:
                    length = 2;
                    type = ColorRampType.CalcTwoColors;
                    break;
                case ManageColorCombinationsControl.ColorCombinationIndex.ThreeAreas:
                    length = 3;
                    type = ColorRampType.ThreeAreas;
                    break;
                case ManageColorCombinationsControl.ColorCombinationIndex.Mixed:
                    length = 3;
                    type = ColorRampType.Mixed;
                    break;
                case ManageColorCombinationsControl.ColorCombinationIndex.Individual:
                    return;
            }

            if (type == (ColorRampType)(-1) || length == 0)
                return;

            colors = new Color[length];
            // Existing colors are kept by position, and missing ones come from _buttonColors. For
            // example, ramp [A, B] with _buttonColors [A, B, C] switched to Rgb3 becomes [A, B,
            // C], while [A, B, C] switched to Rgb2 is cut to [A, B].
            for (int i = 0; i < length; i++)
            {
                if (_colorRamp.Colors != null && i < _colorRamp.Colors.Length)
                    colors[i] = _colorRamp.Colors[i];
                else
                    colors[i] = _buttonColors[i];
            }

            _colorRamp.Colors = colors;
            _colorRamp.ColorRampType = type;

            updateControls();

            raiseColorRampChanged();
        }

        private void updateControls()
        {
            // Any other length leaves the buttons unchanged. In the two-color case
            // _buttonColors[2] is not touched, so the third color survives a later switch back to
            // three colors.
            if (_colorRamp.Colors.Length == 2)
            {
                colorDropdownButton1.SelectedColor = _colorRamp.Colors[0];
                colorDropdownButton2.SelectedColor = _colorRamp.Colors[1];

                colorDropdownButton3.Visible = false;
                _buttonColors[0] = colorDropdownButton1.SelectedColor;
                _buttonColors[1] = colorDropdownButton2.SelectedColor;
            }
            else if (_colorRamp.Colors.Length == 3)
            {
                colorDropdownButton1.SelectedColor = _colorRamp.Colors[0];
                colorDropdownButton2.SelectedColor = _colorRamp.Colors[1];
                colorDropdownButton3.SelectedColor = _colorRamp.Colors[2];

                colorDropdownButton3.Visible = true;
                _buttonColors[0] = colorDropdownButton1.SelectedColor;
                _buttonColors[1] = colorDropdownButton2.SelectedColor;
                _buttonColors[2] = colorDropdownButton3.SelectedColor;
            }
        }

        private void raiseColorRampChanged()
        {
            if (ColorRampChanged != null)
            {
                // Listeners receive null event args.
                ColorRampChanged(this, null);
            }
        }

        void handle_colorDropdownButton1_ColorSelected(object sender, EventArgs e)
        {
            // Each handler writes only when the ramp has a slot for its button. For example, a
            // pick on the third button of a two-color ramp changes nothing, but the event is
            // raised either way.
            if (_colorRamp.Colors != null && _colorRamp.Colors.Length > 0)
            {
                _colorRamp.Colors[0] = colorDropdownButton1.SelectedColor;
            }

            raiseColorRampChanged();
        }

        void handle_colorDropdownButton2_ColorSelected(object sender, EventArgs e)
        {
            if (_colorRamp.Colors != null && _colorRamp.Colors.Length > 1)
            {
                _colorRamp.Colors[1] = colorDropdownButton2.SelectedColor;
            }

            raiseColorRampChanged();
        }

        void handle_colorDropdownButton3_ColorSelected(object sender, EventArgs e)
        {
            if (_colorRamp.Colors != null && _colorRamp.Colors.Length > 2)
            {
                _colorRamp.Colors[2] = colorDropdownButton3.SelectedColor;
            }

            raiseColorRampChanged();
        }
    }
}
