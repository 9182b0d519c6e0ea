// Stand-in for the spreadsheet library (FarPoint Spread), written from the program's calls:
// the cell types of FarPoint.Win.Spread.CellType. A cell type formats, parses, checks and paints
// the value of a cell; the grid control asks it when it shows or edits the cell.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using FarPoint.Win.Spread;

namespace FarPoint.Win.Spread.CellType
{
    public interface IRenderer
    {
        void PaintCell(Graphics g, Rectangle r, Appearance appearance, object value, bool isSelected, bool isLocked, float zoomFactor);
        Size GetPreferredSize(Graphics g, Size size, Appearance appearance, object value, float zoomFactor);
        bool CanOverflow();
        bool CanBeOverflown();
    }

    public enum EditorValue { Index, String, ItemData }

    /// <summary>What every cell type does: text in, text out, painted as text.</summary>
    public abstract class BaseCellType : IRenderer
    {
        internal object EditorValueSet;

        internal virtual string Format(object value)
        {
            if (value == null || value is DBNull) return "";
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        internal virtual object Parse(string text)
        {
            return text;
        }

        internal virtual bool ToggleOnClick => false;

        public virtual bool IsValid(object value)
        {
            return true;
        }

        public virtual void SetEditorValue(object value)
        {
            EditorValueSet = value;
        }

        internal string EditorText(object value)
        {
            EditorValueSet = value;
            SetEditorValue(value);
            return EditorValueSet is string s ? s : EditFormat(EditorValueSet);
        }

        /// <summary>The text the editor starts with.</summary>
        internal virtual string EditFormat(object value)
        {
            return Format(value);
        }

        public virtual void PaintCell(Graphics g, Rectangle r, Appearance appearance, object value, bool isSelected, bool isLocked, float zoomFactor)
        {
            using (var back = new SolidBrush(isLocked && !appearance.LockBackColor.IsEmpty ? appearance.LockBackColor : appearance.BackColor))
                g.FillRectangle(back, r);
            DrawText(g, r, appearance, Format(value));
        }

        internal static void DrawText(Graphics g, Rectangle r, Appearance appearance, string text, bool wrap = false, StringAlignment numberAlign = StringAlignment.Near)
        {
            if (string.IsNullOrEmpty(text)) return;
            using (var format = new StringFormat())
            using (var fore = new SolidBrush(appearance.ForeColor))
            {
                format.Alignment = appearance.HorizontalAlignment == CellHorizontalAlignment.Center ? StringAlignment.Center
                    : appearance.HorizontalAlignment == CellHorizontalAlignment.Right ? StringAlignment.Far
                    : appearance.HorizontalAlignment == CellHorizontalAlignment.Left ? StringAlignment.Near : numberAlign;
                format.LineAlignment = appearance.VerticalAlignment == CellVerticalAlignment.Top ? StringAlignment.Near
                    : appearance.VerticalAlignment == CellVerticalAlignment.Bottom ? StringAlignment.Far : StringAlignment.Center;
                if (!wrap) format.FormatFlags |= StringFormatFlags.NoWrap;
                format.Trimming = StringTrimming.EllipsisCharacter;
                g.DrawString(text, appearance.Font ?? Control.DefaultFont, fore, new RectangleF(r.X + 1, r.Y, r.Width - 2, r.Height), format);
            }
        }

        public virtual Size GetPreferredSize(Graphics g, Size size, Appearance appearance, object value, float zoomFactor)
        {
            string text = Format(value);
            SizeF s = g.MeasureString(text.Length == 0 ? " " : text, appearance.Font ?? Control.DefaultFont);
            return new Size((int)Math.Ceiling(s.Width * zoomFactor) + 4, (int)Math.Ceiling(s.Height * zoomFactor) + 2);
        }

        public virtual bool CanOverflow() { return false; }
        public virtual bool CanBeOverflown() { return false; }
    }

    public class GeneralCellType : BaseCellType
    {
        internal override object Parse(string text)
        {
            double d;
            if (double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out d)) return d;
            return text;
        }
    }

    public class EmptyCellType : BaseCellType
    {
        internal override string Format(object value) { return ""; }
    }

    public class TextCellType : BaseCellType
    {
        public int MaxLength { get; set; } = 255;
        public bool Multiline { get; set; }
        public bool WordWrap { get; set; }

        public override void PaintCell(Graphics g, Rectangle r, Appearance appearance, object value, bool isSelected, bool isLocked, float zoomFactor)
        {
            using (var back = new SolidBrush(isLocked && !appearance.LockBackColor.IsEmpty ? appearance.LockBackColor : appearance.BackColor))
                g.FillRectangle(back, r);
            DrawText(g, r, appearance, Format(value), WordWrap || Multiline);
        }

        internal override object Parse(string text)
        {
            return MaxLength > 0 && text != null && text.Length > MaxLength ? text.Substring(0, MaxLength) : text;
        }
    }

    public class NumberCellType : BaseCellType
    {
        public int DecimalPlaces { get; set; } = 2;
        public double MaximumValue { get; set; } = 99999999999999;
        public double MinimumValue { get; set; } = -99999999999999;
        public bool ShowSeparator { get; set; }
        /// <summary>
        /// This class paints no spin buttons for SpinButton: PaintCell draws only the number text.
        /// SpinDecimalIncrement and SpinWrap are not read here either. FarPoint Spread, by
        /// contrast, shows spin buttons in the cell when SpinButton is true.
        /// </summary>
        public bool SpinButton { get; set; }
        public double SpinDecimalIncrement { get; set; } = 1;
        public bool SpinWrap { get; set; }

        internal override string Format(object value)
        {
            if (value == null || value is DBNull) return "";
            double d;
            if (value is string s)
            {
                if (!double.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out d)) return s;
            }
            else
            {
                try { d = Convert.ToDouble(value, CultureInfo.CurrentCulture); }
                catch (Exception) { return value.ToString(); }
            }
            // -1 decimal places shows the value with as many decimals as it has.
            if (DecimalPlaces < 0) return d.ToString(CultureInfo.CurrentCulture);
            return d.ToString((ShowSeparator ? "N" : "F") + DecimalPlaces, CultureInfo.CurrentCulture);
        }

        internal override string EditFormat(object value)
        {
            return value == null || value is DBNull ? "" : Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        internal override object Parse(string text)
        {
            double d;
            if (string.IsNullOrEmpty(text)) return null;
            if (!double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out d)) return null;
            return Math.Max(MinimumValue, Math.Min(MaximumValue, d));
        }

        public override bool IsValid(object value)
        {
            if (value == null || value is double) return true;
            double d;
            return double.TryParse(Convert.ToString(value, CultureInfo.CurrentCulture), NumberStyles.Any, CultureInfo.CurrentCulture, out d)
                && d >= MinimumValue && d <= MaximumValue;
        }

        public override void PaintCell(Graphics g, Rectangle r, Appearance appearance, object value, bool isSelected, bool isLocked, float zoomFactor)
        {
            using (var back = new SolidBrush(isLocked && !appearance.LockBackColor.IsEmpty ? appearance.LockBackColor : appearance.BackColor))
                g.FillRectangle(back, r);
            DrawText(g, r, appearance, Format(value), false, StringAlignment.Far);
        }
    }

    public class CheckBoxCellType : BaseCellType
    {
        public string TextTrue { get; set; }
        public string TextFalse { get; set; }
        public ButtonTextAlign TextAlign { get; set; } = ButtonTextAlign.TextRightPictLeft;

        internal override bool ToggleOnClick => true;

        internal static bool IsChecked(object value)
        {
            if (value is bool b) return b;
            if (value == null || value is DBNull) return false;
            if (value is string s) { bool p; return bool.TryParse(s, out p) ? p : s == "1"; }
            try { return Convert.ToDouble(value) != 0; } catch (Exception) { return false; }
        }

        internal override string Format(object value)
        {
            return IsChecked(value) ? TextTrue ?? "True" : TextFalse ?? "False";
        }

        internal override object Parse(string text)
        {
            return IsChecked(text);
        }

        public override void PaintCell(Graphics g, Rectangle r, Appearance appearance, object value, bool isSelected, bool isLocked, float zoomFactor)
        {
            using (var back = new SolidBrush(appearance.BackColor))
                g.FillRectangle(back, r);
            // the box shows only a text that is set; the cell's text stays True or False
            string text = (IsChecked(value) ? TextTrue : TextFalse) ?? "";
            int box = Math.Min(13, Math.Max(1, r.Height - 2));
            int x = string.IsNullOrEmpty(text) ? r.X + (r.Width - box) / 2
                : TextAlign == ButtonTextAlign.TextLeftPictRight ? r.Right - box - 2 : r.X + 2;
            ControlPaint.DrawCheckBox(g, x, r.Y + (r.Height - box) / 2, box, box,
                (IsChecked(value) ? ButtonState.Checked : ButtonState.Normal) | (isLocked ? ButtonState.Inactive : ButtonState.Normal));
            if (text.Length > 0)
            {
                var tr = TextAlign == ButtonTextAlign.TextLeftPictRight ? new Rectangle(r.X, r.Y, r.Width - box - 4, r.Height)
                    : new Rectangle(r.X + box + 4, r.Y, r.Width - box - 4, r.Height);
                DrawText(g, tr, appearance, text);
            }
        }
    }

    public class ComboBoxCellType : BaseCellType
    {
        public string[] Items { get; set; } = new string[0];
        public string[] ItemData { get; set; }
        public EditorValue EditorValue { get; set; } = EditorValue.String;
        public bool Editable { get; set; }
        /// <summary>
        /// Nothing in this class reads AutoSearch, so typing does not select an item from Items. In
        /// FarPoint Spread, the AutoSearch setting picks the list item that matches the typed
        /// characters.
        /// </summary>
        public AutoSearch AutoSearch { get; set; }
        public FarPoint.Win.SuperEdit.AcceptsArrowKeys AcceptsArrowKeys { get; set; }

        /// <summary>The position in Items of a stored value.</summary>
        internal int IndexOf(object value)
        {
            if (value == null || value is DBNull) return -1;
            if (EditorValue == EditorValue.Index)
            {
                try { return Convert.ToInt32(value, CultureInfo.InvariantCulture); } catch (Exception) { return -1; }
            }
            string s = Convert.ToString(value, CultureInfo.CurrentCulture);
            string[] list = EditorValue == EditorValue.ItemData && ItemData != null ? ItemData : Items;
            return list == null ? -1 : Array.IndexOf(list, s);
        }

        /// <summary>The stored value of the item at a position.</summary>
        internal object ValueAt(int index)
        {
            if (index < 0) return null;
            if (EditorValue == EditorValue.Index) return index;
            if (EditorValue == EditorValue.ItemData && ItemData != null) return index < ItemData.Length ? ItemData[index] : null;
            return index < Items.Length ? Items[index] : null;
        }

        internal override string Format(object value)
        {
            int i = IndexOf(value);
            if (i >= 0 && Items != null && i < Items.Length) return Items[i];
            return EditorValue == EditorValue.String ? base.Format(value) : "";
        }

        internal override object Parse(string text)
        {
            int i = Items == null ? -1 : Array.IndexOf(Items, text);
            if (i >= 0) return ValueAt(i);
            return Editable && EditorValue == EditorValue.String ? text : null;
        }
    }

    public class SliderCellType : BaseCellType
    {
        public int Minimum { get; set; }
        public int Maximum { get; set; } = 100;
        public int TickSpacing { get; set; } = 10;
        public int KnobWidth { get; set; } = 8;
        public Color KnobColor { get; set; } = SystemColors.Control;
        public Color TrackColor { get; set; } = SystemColors.ControlDark;
        public bool ChangeOnFocus { get; set; }

        internal int Clamp(object value)
        {
            int v;
            try { v = value == null || value is DBNull ? Minimum : Convert.ToInt32(value, CultureInfo.CurrentCulture); }
            catch (Exception) { v = Minimum; }
            return Math.Max(Minimum, Math.Min(Maximum, v));
        }

        internal override object Parse(string text)
        {
            return Clamp(text);
        }

        public override void PaintCell(Graphics g, Rectangle r, Appearance appearance, object value, bool isSelected, bool isLocked, float zoomFactor)
        {
            using (var back = new SolidBrush(appearance.BackColor))
                g.FillRectangle(back, r);
            int left = r.X + KnobWidth / 2 + 2, width = Math.Max(1, r.Width - KnobWidth - 4);
            int mid = r.Y + r.Height / 2;
            using (var track = new Pen(TrackColor, 2))
                g.DrawLine(track, left, mid, left + width, mid);
            int span = Math.Max(1, Maximum - Minimum);
            int x = left + (int)((long)(Clamp(value) - Minimum) * width / span);
            var knob = new Rectangle(x - KnobWidth / 2, r.Y + 2, KnobWidth, Math.Max(1, r.Height - 4));
            using (var kb = new SolidBrush(KnobColor))
                g.FillRectangle(kb, knob);
            ControlPaint.DrawBorder3D(g, knob, Border3DStyle.Raised);
        }
    }

    /// <summary>The text editor a cell shows while it is edited.</summary>
    public class GeneralEditor : TextBox
    {
        public int MaximumLength
        {
            get { return MaxLength; }
            set { MaxLength = value; }
        }
    }
}
