// Stand-in for the Infragistics WinForms library (namespaces Infragistics.Win.UltraWinEditors and
// Infragistics.Win.UltraWinScrollBar: the check editor and the scroll bar), written from the program's
// calls on plain Windows Forms.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinEditors
{
    /// <summary>A check box with an appearance.</summary>
    public class UltraCheckEditor : CheckBox, ISupportInitialize
    {
        public UltraCheckEditor() { }
        public void BeginInit() { SuspendLayout(); }
        public void EndInit() { ResumeLayout(); }
        /// <summary>
        /// Appearance, UseAppStyling, UseOsThemes and GlyphStyle are only stored in this stub and
        /// never change how the box is drawn, unlike Infragistics, where they set its look.
        /// </summary>
        public Appearance Appearance { get; set; } = new Appearance();
        public bool UseAppStyling { get; set; }
        public DefaultableBoolean UseOsThemes { get; set; }
        public UIElementButtonStyle GlyphStyle { get; set; }
    }
}

namespace Infragistics.Win.UltraWinScrollBar
{
    public enum ScrollBarArrowStyle { Default, None, BothAtLeftTop, BothAtRightBottom, OneAtEachEnd }

    /// <summary>The look of a scroll bar.</summary>
    public class ScrollBarLook
    {
        public ScrollBarArrowStyle ScrollBarArrowStyle { get; set; }
        public Appearance TrackAppearance { get; set; } = new Appearance();
        public Appearance ThumbAppearance { get; set; } = new Appearance();
        public Appearance Appearance { get; set; } = new Appearance();
    }

    /// <summary>The range and behaviour of a scroll bar.</summary>
    public class ScrollBarInfo
    {
        readonly UltraScrollBar _bar;
        internal ScrollBarInfo(UltraScrollBar bar) { _bar = bar; }
        /// <summary>
        /// ButtonStyle, ScrollBarLook and SetFocusOnClick are only stored in this stub and have no
        /// effect on the plain Windows Forms bar, unlike Infragistics, where they shape the bar's
        /// look and click behaviour.
        /// </summary>
        public UIElementButtonStyle ButtonStyle { get; set; }
        public bool Enabled { get { return _bar.Inner.Enabled; } set { _bar.Inner.Enabled = value; } }
        public int Minimum { get { return _bar.Inner.Minimum; } set { _bar.Inner.Minimum = value; } }
        public int Maximum { get { return _bar.Inner.Maximum; } set { _bar.Inner.Maximum = value; } }
        public int LargeChange { get { return _bar.Inner.LargeChange; } set { _bar.Inner.LargeChange = value; } }
        public int SmallChange { get { return _bar.Inner.SmallChange; } set { _bar.Inner.SmallChange = value; } }
        public Orientation Orientation { get { return _bar.Orientation; } set { _bar.Orientation = value; } }
        public ScrollBarLook ScrollBarLook { get; set; }
        public bool SetFocusOnClick { get; set; }
    }

    /// <summary>A scroll bar (horizontal or vertical) with Value, Scroll and ValueChanged.</summary>
    public class UltraScrollBar : Control
    {
        internal ScrollBar Inner;
        Orientation _orientation = Orientation.Horizontal;
        public UltraScrollBar()
        {
            ScrollBarInfo = new ScrollBarInfo(this);
            MakeInner(new HScrollBar());
        }
        void MakeInner(ScrollBar bar)
        {
            if (Inner != null)
            {
                bar.Minimum = Inner.Minimum; bar.Maximum = Inner.Maximum; bar.LargeChange = Inner.LargeChange;
                bar.SmallChange = Inner.SmallChange; bar.Value = Inner.Value; bar.Enabled = Inner.Enabled;
                Controls.Remove(Inner);
                Inner.Dispose();
            }
            Inner = bar;
            bar.Dock = DockStyle.Fill;
            bar.Scroll += delegate (object s, ScrollEventArgs e) { OnScroll(e); };
            bar.ValueChanged += delegate { OnValueChanged(EventArgs.Empty); };
            Controls.Add(bar);
        }
        internal Orientation Orientation
        {
            get { return _orientation; }
            set { if (_orientation == value) return; _orientation = value; MakeInner(value == Orientation.Horizontal ? (ScrollBar)new HScrollBar() : new VScrollBar()); }
        }
        public ScrollBarInfo ScrollBarInfo { get; private set; }
        public Size NonAutoSize { get { return Size; } set { Size = value; } }
        public int Value { get { return Inner.Value; } set { Inner.Value = Math.Max(Inner.Minimum, Math.Min(Inner.Maximum, value)); } }
        public int Minimum { get { return Inner.Minimum; } set { Inner.Minimum = value; } }
        public int Maximum { get { return Inner.Maximum; } set { Inner.Maximum = value; } }
        public event ScrollEventHandler Scroll;
        public event EventHandler ValueChanged;
        protected virtual void OnScroll(ScrollEventArgs e) { if (Scroll != null) Scroll(this, e); }
        protected virtual void OnValueChanged(EventArgs e) { if (ValueChanged != null) ValueChanged(this, e); }
        protected override void OnEnabledChanged(EventArgs e) { base.OnEnabledChanged(e); Inner.Enabled = Enabled; }
    }
}
