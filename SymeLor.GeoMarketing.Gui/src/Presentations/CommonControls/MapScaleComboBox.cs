/*
 * Keeps one scale denominator in step with the text of an editable combo box. Code sets the value
 * through ScaleValue, Init and AllowsIrrelevantEntry. The user sets it by picking a list entry,
 * pressing Return or leaving the control, which all go through TakeText. Only a valid and
 * different scale is stored and raises ScaleValueChanged. Writes made by the control itself are
 * fenced by _Updating, so changes made in code raise no event.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    /// <summary>
    /// A combo box for a map scale: the list holds the scales passed to Init, shown as
    /// "1:25.000", and a scale may be typed in (as "1:25000" or "25000"). ScaleValue is the scale
    /// denominator; NaN while nothing valid is chosen. With AllowsIrrelevantEntry the list starts
    /// with an entry for "no scale" whose value is -1.
    /// </summary>
    internal class MapScaleComboBox : ComboBox
    {
        /// <summary>
        /// NaN means no valid scale yet; FormatScale shows it as empty text.
        /// </summary>
        private float _ScaleValue = float.NaN;
        private bool _AllowsIrrelevantEntry;
        private float[] _Scales = new float[0];
        /// <summary>
        /// True while the control writes Text or Items itself. TakeText then returns at once, even
        /// if the write moves SelectedIndex.
        /// </summary>
        private bool _Updating;

        public event EventHandler ScaleValueChanged;

        public MapScaleComboBox()
        {
            this.DropDownStyle = ComboBoxStyle.DropDown;
        }

        public bool AllowsIrrelevantEntry
        {
            get { return _AllowsIrrelevantEntry; }
            set
            {
                _AllowsIrrelevantEntry = value;
                // Rebuilding adds or removes the "-" entry at index 0.
                FillList();
            }
        }

        public float ScaleValue
        {
            get { return _ScaleValue; }
            // Any value is accepted and no event is raised.
            set
            {
                _ScaleValue = value;
                _Updating = true;
                try
                {
                    Text = FormatScale(value);
                }
                finally
                {
                    _Updating = false;
                }
            }
        }

        public void Init(float[] scales)
        {
            // The array is kept, not copied; null gives an empty list.
            _Scales = scales == null ? new float[0] : scales;
            FillList();
        }

        private void FillList()
        {
            _Updating = true;
            try
            {
                Items.Clear();
                if (_AllowsIrrelevantEntry)
                    Items.Add(FormatScale(-1));
                foreach (float scale in _Scales)
                    Items.Add(FormatScale(scale));
                Text = FormatScale(_ScaleValue);
            }
            finally
            {
                _Updating = false;
            }
        }

        private string FormatScale(float scale)
        {
            if (float.IsNaN(scale))
                return "";
            // -1 is the "no scale" value, shown as "-".
            if (scale == -1)
                return "-";
            // With "." as the group separator, 25000 gives "1:25.000"; "#,0" drops fractions by
            // rounding.
            return "1:" + scale.ToString("#,0", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The scale of a text as shown or typed; NaN for text that is no scale.
        /// </summary>
        private float ParseScale(string text)
        {
            text = text.Trim();
            // "-" counts as a scale only while the "no scale" entry is allowed.
            if (text == "-")
                return _AllowsIrrelevantEntry ? -1 : float.NaN;
            // Text before the colon is dropped, so "1:25000" and "25000" give the same result.
            int colon = text.IndexOf(':');
            if (colon >= 0)
                text = text.Substring(colon + 1).Trim();
            float scale;
            // Zero and negative numbers count as no scale.
            if (float.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out scale) && scale > 0)
                return scale;
            return float.NaN;
        }

        private void TakeText()
        {
            if (_Updating)
                return;
            float scale = ParseScale(Text);
            // Invalid text keeps the old value, and an unchanged value raises no event.
            if (float.IsNaN(scale) || scale == _ScaleValue)
                return;
            _ScaleValue = scale;
            if (ScaleValueChanged != null)
                ScaleValueChanged(this, EventArgs.Empty);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (SelectedIndex >= 0)
            {
                Text = (string)Items[SelectedIndex];
                TakeText();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Return)
                TakeText();
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            TakeText();
            // Rewriting the text from the stored value reverts invalid typing, and shows a typed
            // "25000" as "1:25.000".
            Text = FormatScale(_ScaleValue);
        }
    }
}
