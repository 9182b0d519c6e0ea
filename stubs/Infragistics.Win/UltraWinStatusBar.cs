// Stand-in for the Infragistics WinForms library (namespace Infragistics.Win.UltraWinStatusBar: the
// status bar with its panels), written from the program's calls on plain Windows Forms. The bar lays
// its panels out left to right (spring panels share the rest), draws their texts, hosts the control of
// a control panel and raises ButtonClick for a click on a button panel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Shared;

namespace Infragistics.Win.UltraWinStatusBar
{
    /// <summary>
    /// Imitates the status bar. OnLayout gives each visible non-spring panel the larger of its
    /// Width and MinWidth and splits what is left, after a 2-pixel gap per visible panel, among the
    /// spring panels, placing all of them left to right. OnPaint draws panel texts, OnMouseMove
    /// sets one tooltip from the panel under the pointer, and OnMouseClick raises PanelClick and,
    /// for button panels, ButtonClick.
    /// </summary>
    public enum PanelSizingMode { Default, Fixed, Spring, Automatic, Adjustable }
    public enum PanelStyle { Default, Text, Button, StateButton, ControlContainer, Progress, Date, Time, MDIList, AutoStatusText }

    public class PanelEventArgs : EventArgs
    {
        public PanelEventArgs(UltraStatusPanel panel) { Panel = panel; }
        public UltraStatusPanel Panel { get; private set; }
    }
    public delegate void PanelEventHandler(object sender, PanelEventArgs e);

    /// <summary>A panel of the status bar.</summary>
    public class UltraStatusPanel : KeyedSubObjectBase
    {
        internal UltraStatusBar Bar;
        string _text;
        bool _visible = true;
        int _width = 100;
        Control _control;
        internal Rectangle Bounds;
        public UltraStatusPanel() { }
        public UltraStatusPanel(string key) { Key = key; }
        void Changed() { if (Bar != null) Bar.PerformLayout(); if (Bar != null) Bar.Invalidate(); }
        public string Text { get { return _text ?? ""; } set { _text = value; if (Bar != null) Bar.Invalidate(Bounds); } }
        public string ToolTipText { get; set; }
        public bool Visible { get { return _visible; } set { _visible = value; Changed(); } }
        public int Width { get { return _width; } set { _width = value; Changed(); } }
        public int MinWidth { get; set; }
        public PanelSizingMode SizingMode { get; set; }
        public PanelStyle Style { get; set; }
        public DefaultableBoolean WrapText { get; set; }
        public Appearance Appearance { get; set; } = new Appearance();
        public bool Enabled { get; set; } = true;
        public int Index { get { return Bar == null ? -1 : Bar.Panels.IndexOf(this); } }

        /// <summary>The control a control-container panel shows; a panel of another style shows its text.</summary>
        public Control Control
        {
            get { return _control; }
            set { _control = value; if (Bar != null && value != null) Bar.Controls.Add(value); Changed(); }
        }
    }

    public class StatusPanelsCollection : KeyedSubObjectsCollectionBase
    {
        readonly UltraStatusBar _bar;
        internal StatusPanelsCollection(UltraStatusBar bar) { _bar = bar; }
        public UltraStatusPanel this[int index] { get { return (UltraStatusPanel)List[index]; } }
        public UltraStatusPanel this[string key] { get { return (UltraStatusPanel)GetItem(key); } }
        public UltraStatusPanel Add(UltraStatusPanel panel)
        {
            panel.Bar = _bar;
            List.Add(panel);
            if (panel.Control != null) _bar.Controls.Add(panel.Control);
            _bar.PerformLayout();
            return panel;
        }
        public UltraStatusPanel Add(string key) { return Add(new UltraStatusPanel(key)); }
        public UltraStatusPanel Add(string key, PanelStyle style) { return Add(new UltraStatusPanel(key) { Style = style }); }
        public void AddRange(UltraStatusPanel[] panels) { foreach (UltraStatusPanel p in panels) Add(p); }
        public void Remove(UltraStatusPanel panel) { if (List.Remove(panel)) { if (panel.Control != null) _bar.Controls.Remove(panel.Control); panel.Bar = null; _bar.PerformLayout(); } }
        public void Clear() { foreach (UltraStatusPanel p in List.Cast<UltraStatusPanel>().ToArray()) Remove(p); }
        public new SubObjectEnumerator<UltraStatusPanel> GetEnumerator() { return new SubObjectEnumerator<UltraStatusPanel>(Typed<UltraStatusPanel>()); }
    }

    /// <summary>The status bar.</summary>
    public class UltraStatusBar : Control
    {
        readonly System.Windows.Forms.ToolTip _tip = new System.Windows.Forms.ToolTip();
        UltraStatusPanel _tipPanel;
        public UltraStatusBar()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            Panels = new StatusPanelsCollection(this);
            Dock = DockStyle.Bottom;
            Height = 23;
            ShowToolTips = true;
        }
        public StatusPanelsCollection Panels { get; private set; }
        public bool ShowToolTips { get; set; }
        public Appearance PanelAppearance { get; set; } = new Appearance();
        public UIElementBorderStyle BorderStyle { get; set; }
        public UIElementBorderStyle BorderStylePanel { get; set; }
        public DefaultableBoolean UseAppStyling { get; set; }
        public event PanelEventHandler ButtonClick;
        public event PanelEventHandler PanelClick;

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            List<UltraStatusPanel> shown = Panels.Cast<UltraStatusPanel>().Where(p => p.Visible).ToList();
            int fixedWidth = shown.Where(p => p.SizingMode != PanelSizingMode.Spring).Sum(p => Math.Max(p.Width, p.MinWidth));
            int springs = shown.Count(p => p.SizingMode == PanelSizingMode.Spring);
            int rest = Math.Max(0, ClientSize.Width - fixedWidth - 2 * shown.Count);
            int x = 0;
            foreach (UltraStatusPanel p in Panels)
            {
                if (!p.Visible) { p.Bounds = Rectangle.Empty; if (p.Control != null) p.Control.Visible = false; continue; }
                // Automatic and Adjustable panels are sized here like Fixed ones, from Width and
                // MinWidth alone, unlike Infragistics, where an Automatic panel fits its content.
                int w = p.SizingMode == PanelSizingMode.Spring ? Math.Max(p.MinWidth, rest / Math.Max(1, springs)) : Math.Max(p.Width, p.MinWidth);
                p.Bounds = new Rectangle(x, 1, w, ClientSize.Height - 2);
                if (p.Control != null) { p.Control.Bounds = Rectangle.Inflate(p.Bounds, -1, -1); p.Control.Visible = p.Style == PanelStyle.ControlContainer; }
                x += w + 2;
            }
        }

        /// <summary>
        /// Each style other than Button and a hosting ControlContainer gets only its Text drawn in
        /// this stub, so Date, Time and Progress panels show no date, time or bar of their own, and
        /// no Appearance setting is applied, unlike Infragistics.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (UltraStatusPanel p in Panels)
            {
                if (!p.Visible || (p.Control != null && p.Style == PanelStyle.ControlContainer)) continue;
                Rectangle r = p.Bounds;
                if (p.Style == PanelStyle.Button) ButtonRenderer.DrawButton(e.Graphics, r, System.Windows.Forms.VisualStyles.PushButtonState.Normal);
                else ControlPaint.DrawBorder3D(e.Graphics, r, Border3DStyle.SunkenOuter);
                TextFormatFlags f = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | (p.WrapText == DefaultableBoolean.True ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine);
                if (p.Style == PanelStyle.Button) f |= TextFormatFlags.HorizontalCenter;
                TextRenderer.DrawText(e.Graphics, p.Text, Font, Rectangle.Inflate(r, -3, 0), p.Enabled ? ForeColor : SystemColors.GrayText, f);
            }
        }

        UltraStatusPanel PanelAt(Point pt) { return Panels.Cast<UltraStatusPanel>().FirstOrDefault(p => p.Visible && p.Bounds.Contains(pt)); }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            UltraStatusPanel p = PanelAt(e.Location);
            if (p == null || !p.Enabled) return;
            if (PanelClick != null) PanelClick(this, new PanelEventArgs(p));
            if (p.Style == PanelStyle.Button && ButtonClick != null) ButtonClick(this, new PanelEventArgs(p));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            UltraStatusPanel p = PanelAt(e.Location);
            if (p == _tipPanel) return;
            _tipPanel = p;
            string text = p == null ? null : (string.IsNullOrEmpty(p.ToolTipText) ? p.Text : p.ToolTipText);
            _tip.SetToolTip(this, ShowToolTips && !string.IsNullOrEmpty(text) ? text : null);
        }

        protected override void Dispose(bool disposing) { if (disposing) _tip.Dispose(); base.Dispose(disposing); }
    }
}
