// Stand-in for the Infragistics WinForms library (namespaces Infragistics.Win.UltraWinTabControl and
// Infragistics.Win.UltraWinTabs: the tab control with its tabs and pages), written from the program's
// calls on plain Windows Forms. The control draws a row of tab buttons and shows the page of the
// selected tab below (or above) it; a click on a tab selects it and raises SelectedTabChanged. In the
// Wizard style the row is not shown: the program's code chooses the page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Shared;

namespace Infragistics.Win.UltraWinTabs
{
    /// <summary>
    /// Imitates the tab control. The tabs collection attaches each added tab to its control and
    /// gives it a page if it has none, and each tab change calls TabsChanged. Unless a BeginUpdate
    /// or BeginInit is pending, TabsChanged keeps a visible tab selected, and ArrangePages shows
    /// only that tab's page in the page area, moving the shared page's controls onto it. Select
    /// raises SelectedTabChanging, which can cancel it, then SelectedTabChanged and
    /// ActiveTabChanged. LayoutTabs puts the tab buttons in one row at each paint and hit test, and
    /// leaves the row out in the Wizard style or when no tab is visible.
    /// </summary>
    public enum TabOrientation { Default, TopLeft, TopRight, BottomLeft, BottomRight, LeftTop, LeftBottom, RightTop, RightBottom }
    public enum TabStyle { Default, Excel, Flat, VisualStudio2005, Office2007Ribbon, PropertyPage }

    /// <summary>The button that lists the tabs.</summary>
    public class TabListButtonUIElement : ButtonUIElement
    {
        public TabListButtonUIElement(UIElement parent) : base(parent) { }
    }
}

namespace Infragistics.Win.UltraWinTabControl
{
    using Infragistics.Win.UltraWinTabs;

    public enum UltraTabControlStyle { Default, Excel, ExcelXp, ExplorerBar, Flat, FlatAngled, NotePage, Office2003, Office2007Ribbon, Office2010, OfficeXP, OutlookNavigationBarGroup, PropertyPage, PropertyPageFlat, VisualStudio, VisualStudio2005, VisualStudio2005Toolbox, VisualStudio2010Dock, Wizard }
    public enum ViewStyle { Default, Standard, Office2003, Office2007, VisualStudio2005 }

    public class SelectedTabChangedEventArgs : EventArgs
    {
        public SelectedTabChangedEventArgs(UltraTab previous, UltraTab tab) { PreviousSelectedTab = previous; Tab = tab; }
        public UltraTab PreviousSelectedTab { get; private set; }
        public UltraTab Tab { get; private set; }
    }
    public class SelectedTabChangingEventArgs : CancelEventArgs
    {
        public SelectedTabChangingEventArgs(UltraTab tab) { Tab = tab; }
        public UltraTab Tab { get; private set; }
    }
    public class ActiveTabChangedEventArgs : EventArgs
    {
        public ActiveTabChangedEventArgs(UltraTab previous, UltraTab tab) { PreviousActiveTab = previous; Tab = tab; }
        public UltraTab PreviousActiveTab { get; private set; }
        public UltraTab Tab { get; private set; }
    }
    public delegate void SelectedTabChangedEventHandler(object sender, SelectedTabChangedEventArgs e);
    public delegate void SelectedTabChangingEventHandler(object sender, SelectedTabChangingEventArgs e);
    public delegate void ActiveTabChangedEventHandler(object sender, ActiveTabChangedEventArgs e);

    /// <summary>A tab: a button of the tab row and the page it shows.</summary>
    public class UltraTab : KeyedSubObjectBase
    {
        internal UltraTabControlBase Control;
        UltraTabPageControl _page;
        string _text;
        bool _visible = true, _enabled = true;
        Appearance _appearance;
        internal Rectangle Bounds;

        public UltraTab() { }
        public UltraTab(string key) { Key = key; }
        /// <summary>A tab that gets a page of its own at once (true) or when it is added to a control.</summary>
        public UltraTab(bool createTabPage) { if (createTabPage) _page = new UltraTabPageControl { Tab = this }; }
        public UltraTab(string key, string text) : this(key) { _text = text; }

        public string Text { get { return _text ?? ""; } set { _text = value; Changed(); } }
        public string ToolTipText { get; set; }
        public bool Visible { get { return _visible; } set { _visible = value; Changed(); } }
        public bool Enabled { get { return _enabled; } set { _enabled = value; Changed(); } }
        public Appearance Appearance { get { if (_appearance == null) _appearance = new Appearance(); return _appearance; } set { _appearance = value; Changed(); } }
        public Appearance ActiveAppearance { get; set; } = new Appearance();
        public Appearance SelectedAppearance { get; set; } = new Appearance();
        public Appearance ClientAreaAppearance { get; set; } = new Appearance();
        public int Index { get { return Control == null ? -1 : Control.Tabs.IndexOf(this); } }
        public UltraTabControlBase TabControl { get { return Control; } }
        public bool Selected { get { return Control != null && Control.SelectedTab == this; } set { if (value && Control != null) Control.SelectedTab = this; } }
        public bool Active { get { return Control != null && Control.ActiveTab == this; } set { if (value && Control != null) Control.ActiveTab = this; } }
        /// <summary>The row of the tab in the tab area (one row here).</summary>
        public int RowNumber { get { return 1; } }

        /// <summary>The page whose controls the tab shows.</summary>
        public UltraTabPageControl TabPage
        {
            get { return _page; }
            set { _page = value; if (value != null) value.Tab = this; Changed(); }
        }

        void Changed() { if (Control != null) Control.TabsChanged(); }
        public override string ToString() { return Text; }
    }

    public class UltraTabsCollection : KeyedSubObjectsCollectionBase
    {
        readonly UltraTabControlBase _control;
        internal UltraTabsCollection(UltraTabControlBase control) { _control = control; }
        public UltraTab this[int index] { get { return (UltraTab)List[index]; } }
        public UltraTab this[string key] { get { return (UltraTab)GetItem(key); } }
        void Attach(UltraTab tab)
        {
            tab.Control = _control;
            if (tab.TabPage == null)
            {
                tab.TabPage = new UltraTabPageControl();
                _control.Controls.Add(tab.TabPage);
            }
        }
        public int Add(UltraTab tab) { Attach(tab); List.Add(tab); _control.TabsChanged(); return List.Count - 1; }
        public UltraTab Add(string key) { return Add(key, key); }
        public UltraTab Add(string key, string text) { UltraTab t = new UltraTab(key, text); Add(t); return t; }
        public void AddRange(UltraTab[] tabs) { foreach (UltraTab t in tabs) { Attach(t); List.Add(t); } _control.TabsChanged(); }
        public UltraTab Insert(int index, string key) { return Insert(index, key, key); }
        public UltraTab Insert(int index, string key, string text) { UltraTab t = new UltraTab(key, text); Insert(index, t); return t; }
        public void Insert(int index, UltraTab tab) { Attach(tab); List.Insert(Math.Min(Math.Max(index, 0), List.Count), tab); _control.TabsChanged(); }
        public void Remove(UltraTab tab)
        {
            if (!List.Remove(tab)) return;
            if (tab.TabPage != null && tab.TabPage.Parent == _control) _control.Controls.Remove(tab.TabPage);
            tab.Control = null;
            _control.TabRemoved(tab);
        }
        public void Remove(string key) { int i = IndexOf(key); if (i >= 0) Remove(this[i]); }
        public void RemoveAt(int index) { Remove(this[index]); }
        public void Clear() { foreach (UltraTab t in List.Cast<UltraTab>().ToArray()) Remove(t); }
        public class TabEnumerator : SubObjectEnumerator<UltraTab> { internal TabEnumerator(IEnumerable<UltraTab> items) : base(items) { } }
        public new TabEnumerator GetEnumerator() { return new TabEnumerator(Typed<UltraTab>()); }
    }

    /// <summary>The page of one tab.</summary>
    public class UltraTabPageControl : Panel
    {
        public UltraTabPageControl() { }
        public UltraTab Tab { get; internal set; }
        public UltraTabControlBase TabControl { get { return Tab == null ? Parent as UltraTabControlBase : Tab.Control; } }
    }

    /// <summary>The page of controls shown on every tab.</summary>
    public class UltraTabSharedControlsPage : Panel
    {
        public UltraTabSharedControlsPage() { }
    }

    /// <summary>A row of tabs over a page area.</summary>
    public class UltraTabControlBase : Control, ISupportInitialize
    {
        UltraTab _selected;
        int _updateLevel;
        UltraTabSharedControlsPage _shared;
        UIElement _hot;
        Appearance _appearance, _activeTabAppearance, _clientAreaAppearance;
        const int Pad = 8;

        public UltraTabControlBase()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            Tabs = new UltraTabsCollection(this);
            MaxVisibleTabRows = 1;
            ShowToolTips = true;
        }

        public UltraTabsCollection Tabs { get; private set; }
        /// <summary>
        /// Only Wizard changes anything here, by hiding the tab row; every other style is drawn the
        /// same plain way, unlike Infragistics, which draws each style in its own look.
        /// </summary>
        public UltraTabControlStyle Style { get; set; }
        public ViewStyle ViewStyle { get; set; }
        public TabOrientation TabOrientation { get { return _orientation; } set { _orientation = value; TabsChanged(); } }
        TabOrientation _orientation;
        public UIElementButtonStyle TabButtonStyle { get; set; }
        public DefaultableBoolean UseFlatMode { get; set; }
        public DefaultableBoolean UseOsThemes { get; set; }
        public DefaultableBoolean UseAppStyling { get; set; }
        /// <summary>
        /// The stub always lays the tabs in a single row that neither wraps nor scrolls, whatever
        /// this holds, unlike Infragistics, which can show several rows or scroll buttons when the
        /// tabs overflow.
        /// </summary>
        public int MaxVisibleTabRows { get; set; }
        public bool ShowButtonSeparators { get; set; }
        /// <summary>
        /// Neither this flag nor a tab's ToolTipText shows any tooltip in this stub, unlike
        /// Infragistics, which can show tooltips for the tabs.
        /// </summary>
        public bool ShowToolTips { get; set; }
        public Appearance Appearance { get { if (_appearance == null) _appearance = new Appearance(); return _appearance; } set { _appearance = value; Invalidate(); } }
        public Appearance ActiveTabAppearance { get { if (_activeTabAppearance == null) _activeTabAppearance = new Appearance(); return _activeTabAppearance; } set { _activeTabAppearance = value; Invalidate(); } }
        public Appearance ClientAreaAppearance { get { if (_clientAreaAppearance == null) _clientAreaAppearance = new Appearance(); return _clientAreaAppearance; } set { _clientAreaAppearance = value; Invalidate(); } }
        /// <summary>
        /// SelectedTabAppearance and HotTrackAppearance are never read when painting here; only the
        /// BackColor of ActiveTabAppearance and ClientAreaAppearance is used, unlike Infragistics,
        /// which applies all of them.
        /// </summary>
        public Appearance SelectedTabAppearance { get; set; } = new Appearance();
        public Appearance HotTrackAppearance { get; set; } = new Appearance();

        /// <summary>The page whose controls show on every tab.</summary>
        public UltraTabSharedControlsPage SharedControlsPage
        {
            get { return _shared; }
            set { _shared = value; TabsChanged(); }
        }

        public event SelectedTabChangedEventHandler SelectedTabChanged;
        public event SelectedTabChangingEventHandler SelectedTabChanging;
        public event ActiveTabChangedEventHandler ActiveTabChanged;
        public event UIElementEventHandler MouseEnterElement;
        public event UIElementEventHandler MouseLeaveElement;

        public void BeginInit() { _updateLevel++; }
        public void EndInit() { EndUpdate(); }
        public void BeginUpdate() { _updateLevel++; }
        public void EndUpdate() { if (_updateLevel > 0) _updateLevel--; if (_updateLevel == 0) TabsChanged(); }

        /// <summary>The height of the tab row.</summary>
        public Size TabSize { get { return new Size(0, Font.Height + 8); } }

        /// <summary>
        /// Only the two bottom orientations move the row; the Left and Right ones draw it at the
        /// top here, unlike Infragistics, which puts those tabs along the side.
        /// </summary>
        bool AtBottom { get { return _orientation == TabOrientation.BottomLeft || _orientation == TabOrientation.BottomRight; } }

        Rectangle HeaderRect
        {
            get { int h = Style != UltraTabControlStyle.Wizard && VisibleTabs.Any() ? TabSize.Height : 0; return AtBottom ? new Rectangle(0, Height - h, Width, h) : new Rectangle(0, 0, Width, h); }
        }

        IEnumerable<UltraTab> VisibleTabs { get { return Tabs.Cast<UltraTab>().Where(t => t.Visible); } }

        /// <summary>The area the pages fill.</summary>
        public Rectangle PageArea
        {
            get { Rectangle h = HeaderRect; return AtBottom ? new Rectangle(0, 0, Width, Math.Max(0, Height - h.Height)) : new Rectangle(0, h.Height, Width, Math.Max(0, Height - h.Height)); }
        }

        public override Rectangle DisplayRectangle { get { return PageArea; } }

        /// <summary>The selected tab: its page is shown.</summary>
        public UltraTab SelectedTab
        {
            get { return _selected != null && _selected.Control == this ? _selected : null; }
            set { Select(value); }
        }

        /// <summary>The active tab (the selected one here).</summary>
        public UltraTab ActiveTab
        {
            // In Infragistics the active tab can differ from the selected tab whose page is shown;
            // here both read and write the same field, so ActiveTabChanged fires with each
            // selection change.
            get { return SelectedTab; }
            set { Select(value); }
        }

        void Select(UltraTab tab)
        {
            if (tab != null && tab.Control != this) throw new ArgumentException("The tab is not a tab of this control.");
            if (tab == _selected) return;
            if (tab != null && SelectedTabChanging != null)
            {
                SelectedTabChangingEventArgs c = new SelectedTabChangingEventArgs(tab);
                SelectedTabChanging(this, c);
                if (c.Cancel) return;
            }
            UltraTab previous = _selected;
            _selected = tab;
            ArrangePages();
            Invalidate();
            if (SelectedTabChanged != null) SelectedTabChanged(this, new SelectedTabChangedEventArgs(previous, tab));
            if (ActiveTabChanged != null) ActiveTabChanged(this, new ActiveTabChangedEventArgs(previous, tab));
        }

        internal void TabsChanged()
        {
            if (_updateLevel > 0) return;
            if (_selected == null || _selected.Control != this || !_selected.Visible)
            {
                UltraTab first = VisibleTabs.FirstOrDefault();
                if (first != null) { Select(first); return; }
                _selected = null;
            }
            ArrangePages();
            Invalidate();
        }

        internal void TabRemoved(UltraTab tab)
        {
            if (_selected == tab) { _selected = null; UltraTab first = VisibleTabs.FirstOrDefault(); Select(first); if (first == null) { ArrangePages(); Invalidate(); } }
            else TabsChanged();
        }

        /// <summary>Shows the selected tab's page in the page area (with the shared controls on it) and hides the others.</summary>
        void ArrangePages()
        {
            Rectangle area = PageArea;
            UltraTabPageControl shown = _selected == null ? null : _selected.TabPage;
            foreach (UltraTab t in Tabs)
            {
                UltraTabPageControl p = t.TabPage;
                if (p == null) continue;
                if (p.Parent != this) Controls.Add(p);
                if (p == shown) { p.Bounds = area; p.Visible = true; }
                else p.Visible = false;
            }
            if (_shared != null)
            {
                if (_shared.Parent != this) Controls.Add(_shared);
                _shared.Visible = false;
                if (shown != null)
                    foreach (Control c in _shared.Controls.Cast<Control>().ToArray()) { shown.Controls.Add(c); c.BringToFront(); _sharedMoved.Add(c); }
                foreach (Control c in _sharedMoved.ToArray())
                    if (c.Parent != shown && c.Parent != _shared && shown != null && !c.IsDisposed) { shown.Controls.Add(c); c.BringToFront(); }
            }
        }
        readonly List<Control> _sharedMoved = new List<Control>();

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            if (_selected != null && _selected.TabPage != null) _selected.TabPage.Bounds = PageArea;
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (e.Control is UltraTabPageControl && ((UltraTabPageControl)e.Control).Tab != SelectedTab) e.Control.Visible = false;
            if (e.Control is UltraTabSharedControlsPage) e.Control.Visible = false;
        }

        /// <summary>Lays the visible tabs out left to right in the tab row.</summary>
        void LayoutTabs(Graphics g)
        {
            Rectangle header = HeaderRect;
            int x = 2;
            foreach (UltraTab t in VisibleTabs)
            {
                Size text = TextRenderer.MeasureText(g, t.Text, Font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.SingleLine);
                Image img = t.Appearance.GetImage();
                int w = text.Width + 2 * Pad + (img != null ? img.Width + 4 : 0);
                t.Bounds = new Rectangle(x, header.Y + (AtBottom ? 0 : 2), w, header.Height - 2);
                x += w;
            }
        }

        /// <summary>The tab whose button is at a point of the control, or null.</summary>
        public UltraTab TabFromPoint(Point point)
        {
            using (Graphics g = CreateGraphics()) LayoutTabs(g);
            return VisibleTabs.FirstOrDefault(t => t.Bounds.Contains(point));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            Color back = _clientAreaAppearance != null && !_clientAreaAppearance.BackColor.IsEmpty && _clientAreaAppearance.BackColor.A > 0 ? _clientAreaAppearance.BackColor : BackColor;
            using (SolidBrush b = new SolidBrush(back)) g.FillRectangle(b, PageArea);
            LayoutTabs(g);
            Rectangle header = HeaderRect;
            if (header.Height == 0) return;
            using (Pen line = new Pen(SystemColors.ControlDark))
            {
                int ly = AtBottom ? header.Top : header.Bottom - 1;
                g.DrawLine(line, 0, ly, Width, ly);
                foreach (UltraTab t in VisibleTabs)
                {
                    bool sel = t == _selected;
                    Rectangle r = t.Bounds;
                    Color tb = sel ? (_activeTabAppearance != null && !_activeTabAppearance.BackColor.IsEmpty ? _activeTabAppearance.BackColor : SystemColors.Window) : SystemColors.Control;
                    using (SolidBrush b = new SolidBrush(tb)) g.FillRectangle(b, r);
                    g.DrawRectangle(line, r.X, r.Y, r.Width - 1, r.Height - 1);
                    int tx = r.X + Pad;
                    Image img = t.Appearance.GetImage();
                    if (img != null) { g.DrawImage(img, tx, r.Y + (r.Height - img.Height) / 2, img.Width, img.Height); tx += img.Width + 4; }
                    Color fc = !t.Enabled ? SystemColors.GrayText : (!t.Appearance.ForeColor.IsEmpty ? t.Appearance.ForeColor : ForeColor);
                    Font f = t.Appearance.FontData.IsSet ? t.Appearance.FontData.CreateFont(Font) : Font;
                    TextRenderer.DrawText(g, t.Text, f, new Rectangle(tx, r.Y, r.Right - tx, r.Height), fc, TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            UltraTab t = TabFromPoint(e.Location);
            if (t != null && t.Enabled) SelectedTab = t;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            UltraTab t = TabFromPoint(e.Location);
            object current = _hot == null ? null : _hot.GetContext(typeof(UltraTab));
            if (t == current) return;
            if (_hot != null && MouseLeaveElement != null) MouseLeaveElement(this, new UIElementEventArgs(_hot));
            _hot = t == null ? null : new UIElement(this, t.Bounds, t);
            if (_hot != null && MouseEnterElement != null) MouseEnterElement(this, new UIElementEventArgs(_hot));
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (_hot != null && MouseLeaveElement != null) MouseLeaveElement(this, new UIElementEventArgs(_hot));
            _hot = null;
        }
    }

    /// <summary>The tab control.</summary>
    public class UltraTabControl : UltraTabControlBase
    {
        public UltraTabControl() { }
    }
}
