// Stand-in for the Infragistics WinForms library (namespace Infragistics.Win.UltraWinDock: the dock
// manager with its dock areas, group panes and control panes), written from the program's calls on
// plain Windows Forms. Each docked area is a panel at its side of the host form with a splitter; its
// panes are shown as captioned windows, one above the other or as tabs; a floating area is a tool
// window. The layout can be saved and loaded (binary or XML).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Infragistics.Shared;
using Infragistics.Win.UltraWinTabs;

namespace Infragistics.Win.UltraWinDock
{
    /// <summary>
    /// Keeps a tree of panes (dock areas held by the manager, group panes inside them and control
    /// panes as leaves, linked through ParentPane) and turns it into Windows Forms controls on the
    /// host. Each change to the tree calls the manager's Invalidate, which marks it dirty and posts
    /// a single Rebuild once no BeginUpdate is open and the host has a handle. Rebuild first takes
    /// the pane controls out of the panels and windows it built before, then disposes those. It
    /// then builds a docked panel with a splitter, or a tool form, for each area that still has an
    /// open pane. Saving writes the tree as XML, and loading clears the areas and rebuilds them,
    /// reusing control panes whose key matches.
    /// </summary>
    public enum DockedLocation { DockedLeft, DockedRight, DockedTop, DockedBottom, Floating, FloatingDockable }
    public enum DockedState { Docked, Floating }
    public enum ChildPaneStyle { Default, HorizontalSplit, VerticalSplit, TabGroup, SlidingGroup, HorizontalButtons, VerticalButtons, Tabs }
    public enum PaneButton { Close, Pin, Maximize, Menu, Minimize }
    public enum DockChangeType { Docked, Float, Pinned, Unpinned, Closed, Shown }
    public enum DockAreaLayoutStyle { Default, FillContainer, Standard }
    public enum WindowStyle { Default, Office2010, VisualStudio2005, VisualStudio2008 }
    public enum PaneDoubleClickAction { Default, None, ToggleDockState, Close }

    // ---------------------------------------------------------------- events
    public class PaneEventArgs : EventArgs
    {
        public PaneEventArgs(DockablePaneBase pane) { Pane = pane; }
        public DockablePaneBase Pane { get; private set; }
    }
    public class ControlPaneEventArgs : EventArgs
    {
        public ControlPaneEventArgs(DockableControlPane pane) { Pane = pane; }
        public DockableControlPane Pane { get; private set; }
    }
    public class CancelableControlPaneEventArgs : CancelEventArgs
    {
        public CancelableControlPaneEventArgs(DockableControlPane pane) { Pane = pane; }
        public DockableControlPane Pane { get; private set; }
    }
    public class PaneButtonEventArgs : EventArgs
    {
        public PaneButtonEventArgs(DockableControlPane pane, PaneButton button) { Pane = pane; Button = button; }
        public DockableControlPane Pane { get; private set; }
        public PaneButton Button { get; private set; }
    }
    public class CancelablePaneButtonEventArgs : CancelEventArgs
    {
        public CancelablePaneButtonEventArgs(DockableControlPane pane, PaneButton button) { Pane = pane; Button = button; }
        public DockableControlPane Pane { get; private set; }
        public PaneButton Button { get; private set; }
    }
    public class BeforeDockChangeEventArgs : CancelEventArgs
    {
        public BeforeDockChangeEventArgs(DockablePaneBase pane, DockChangeType changeType) { Pane = pane; ChangeType = changeType; }
        public DockablePaneBase Pane { get; private set; }
        public DockChangeType ChangeType { get; private set; }
    }
    public class PaneDisplayedEventArgs : ControlPaneEventArgs { public PaneDisplayedEventArgs(DockableControlPane pane) : base(pane) { } }
    public class PaneHiddenEventArgs : ControlPaneEventArgs { public PaneHiddenEventArgs(DockableControlPane pane) : base(pane) { } }
    public class InitializePaneEventArgs : EventArgs
    {
        public InitializePaneEventArgs(DockablePaneBase pane) { Pane = pane; }
        public DockablePaneBase Pane { get; private set; }
    }

    public delegate void PaneEventHandler(object sender, PaneEventArgs e);
    public delegate void ControlPaneEventHandler(object sender, ControlPaneEventArgs e);
    public delegate void CancelableControlPaneEventHandler(object sender, CancelableControlPaneEventArgs e);
    public delegate void PaneButtonEventHandler(object sender, PaneButtonEventArgs e);
    public delegate void CancelablePaneButtonEventHandler(object sender, CancelablePaneButtonEventArgs e);
    public delegate void BeforeDockChangeEventHandler(object sender, BeforeDockChangeEventArgs e);
    public delegate void PaneDisplayedEventHandler(object sender, PaneDisplayedEventArgs e);
    public delegate void PaneHiddenEventHandler(object sender, PaneHiddenEventArgs e);
    public delegate void InitializePaneEventHandler(object sender, InitializePaneEventArgs e);

    // ---------------------------------------------------------------- settings
    public class PaneSettings
    {
        public DefaultableBoolean AllowClose { get; set; }
        public DefaultableBoolean AllowDragging { get; set; }
        public DefaultableBoolean AllowFloating { get; set; }
        public DefaultableBoolean AllowPin { get; set; }
        public DefaultableBoolean ShowCaption { get; set; }
        public PaneDoubleClickAction DoubleClickAction { get; set; }
        /// <summary>
        /// The appearances are stored but never applied, and AllowDragging, AllowPin and
        /// DoubleClickAction are never read either. A caption always takes the system
        /// active-caption colours here, unlike the Infragistics library, which draws captions and
        /// tabs with these appearances.
        /// </summary>
        public Appearance Appearance { get; set; } = new Appearance();
        public Appearance CaptionAppearance { get; set; } = new Appearance();
        public Appearance ActiveCaptionAppearance { get; set; } = new Appearance();
        public Appearance ActiveTabAppearance { get; set; } = new Appearance();
        public Appearance TabAppearance { get; set; } = new Appearance();
    }

    public class GroupSettings : PaneSettings
    {
        public TabStyle TabStyle { get; set; }
    }

    // ---------------------------------------------------------------- panes
    /// <summary>A pane: a dock area, a group of panes or a pane that shows a control.</summary>
    public abstract class DockablePaneBase : KeyedSubObjectBase
    {
        internal DockablePaneBase ParentPane;
        internal UltraDockManager Manager;
        string _text;
        protected DockablePaneBase() { Settings = new PaneSettings(); }
        public PaneSettings Settings { get; private set; }
        public string Text { get { return _text ?? ""; } set { _text = value; Changed(); } }
        public Size Size { get; set; }
        public DockableGroupPane Parent { get { return ParentPane as DockableGroupPane; } }
        internal UltraDockManager ManagerResolved { get { for (DockablePaneBase p = this; p != null; p = p.ParentPane) if (p.Manager != null) return p.Manager; return null; } }
        internal void Changed() { UltraDockManager m = ManagerResolved; if (m != null) m.Invalidate(); }

        /// <summary>The dock area this pane is in.</summary>
        public DockAreaPane DockAreaPane { get { DockablePaneBase p = this; while (p != null && !(p is DockAreaPane)) p = p.ParentPane; return p as DockAreaPane; } }
        public DockedState DockedState { get { DockAreaPane a = DockAreaPane; return a != null && a.IsFloating ? DockedState.Floating : DockedState.Docked; } }
        public bool IsFloating { get { return DockedState == DockedState.Floating; } }
    }

    /// <summary>The child panes of an area or group.</summary>
    public class DockablePanesCollection : KeyedSubObjectsCollectionBase
    {
        readonly DockablePaneBase _owner;
        internal DockablePanesCollection(DockablePaneBase owner) { _owner = owner; }
        public DockablePaneBase this[int index] { get { return (DockablePaneBase)List[index]; } }
        public DockablePaneBase this[string key] { get { return (DockablePaneBase)GetItem(key); } }
        public int Add(DockablePaneBase pane)
        {
            if (pane.ParentPane != null) pane.ParentPane.PanesOf().Remove(pane);
            pane.ParentPane = _owner;
            List.Add(pane);
            UltraDockManager m = _owner.ManagerResolved;
            if (m != null) m.PaneAdded(pane);
            return List.Count - 1;
        }
        public void AddRange(DockablePaneBase[] panes) { foreach (DockablePaneBase p in panes) Add(p); }
        public void Remove(DockablePaneBase pane) { if (List.Remove(pane)) { pane.ParentPane = null; _owner.Changed(); } }
        public void Remove(string key) { int i = IndexOf(key); if (i >= 0) Remove(this[i]); }
        public void Clear() { foreach (DockablePaneBase p in List.ToArray()) Remove(p); }
        internal IEnumerable<DockablePaneBase> Items { get { return List.Cast<DockablePaneBase>(); } }
        public new SubObjectEnumerator<DockablePaneBase> GetEnumerator() { return new SubObjectEnumerator<DockablePaneBase>(Items); }
    }

    static class PaneExtensions
    {
        internal static DockablePanesCollection PanesOf(this DockablePaneBase pane)
        {
            if (pane is DockableGroupPane) return ((DockableGroupPane)pane).Panes;
            return new DockablePanesCollection(pane);
        }

        internal static IEnumerable<DockableControlPane> ControlPanes(this DockablePaneBase pane)
        {
            DockableControlPane c = pane as DockableControlPane;
            if (c != null) { yield return c; yield break; }
            DockableGroupPane g = pane as DockableGroupPane;
            if (g != null) foreach (DockablePaneBase p in g.Panes.Items) foreach (DockableControlPane x in p.ControlPanes()) yield return x;
        }
    }

    /// <summary>A group of panes shown one above the other, side by side or as tabs.</summary>
    public class DockableGroupPane : DockablePaneBase
    {
        ChildPaneStyle _style;
        public DockableGroupPane() { Panes = new DockablePanesCollection(this); GroupSettings = new GroupSettings(); }
        public DockableGroupPane(string key) : this() { Key = key; }
        public DockablePanesCollection Panes { get; private set; }
        public GroupSettings GroupSettings { get; private set; }
        public ChildPaneStyle ChildPaneStyle { get { return _style; } set { _style = value; Changed(); } }

        public void Float(bool keepControlsPinned) { FloatAt(null); }
        public void Float(bool keepControlsPinned, Point location) { FloatAt(new Rectangle(location, DockAreaPane == null ? new Size(300, 300) : DockAreaPane.Size)); }
        public void Float(bool keepControlsPinned, Rectangle bounds) { FloatAt(bounds); }

        /// <summary>Moves this pane into a floating area of its own.</summary>
        internal void FloatAt(Rectangle? bounds)
        {
            UltraDockManager m = ManagerResolved;
            if (m == null) return;
            DockAreaPane current = DockAreaPane;
            if (current != null && current.IsFloating && current.Panes.Count == 1) { current.FloatAt(bounds); return; }
            if (!m.RaiseBeforeDockChange(this, DockChangeType.Float)) return;
            DockAreaPane area = new DockAreaPane(DockedLocation.Floating);
            if (bounds.HasValue) { area.FloatingLocation = bounds.Value.Location; area.Size = bounds.Value.Size; }
            else if (current != null) area.Size = current.Size;
            m.DockAreas.Add(area);
            area.Panes.Add(this);
            m.RaiseAfterDockChange(this);
        }
    }

    /// <summary>A dock area: the panes docked at one side of the host, or a floating window.</summary>
    public class DockAreaPane : DockableGroupPane
    {
        DockedLocation _location;
        public DockAreaPane(DockedLocation location) { _location = location; Size = new Size(200, 200); }
        public DockAreaPane(DockedLocation location, string key) : this(location) { Key = key; }
        public DockedLocation DockedLocation { get { return _location; } set { _location = value; Changed(); } }
        public Point FloatingLocation { get; set; }
        internal DockedLocation LastDockedLocation = DockedLocation.DockedRight;
        internal bool SizeFromLayout;
        internal bool IsFloating { get { return _location == DockedLocation.Floating || _location == DockedLocation.FloatingDockable; } }

        /// <summary>Makes the area a floating window.</summary>
        public void Float() { FloatAt(null); }
        public void Float(bool keepControlsPinned, Rectangle bounds) { FloatAt(bounds); }

        internal new void FloatAt(Rectangle? bounds)
        {
            UltraDockManager m = ManagerResolved;
            if (m != null && !m.RaiseBeforeDockChange(this, DockChangeType.Float)) return;
            if (!IsFloating) LastDockedLocation = _location;
            if (bounds.HasValue) { FloatingLocation = bounds.Value.Location; Size = bounds.Value.Size; }
            DockedLocation = DockedLocation.Floating;
            if (m != null) m.RaiseAfterDockChange(this);
        }

        /// <summary>Docks a floating area back at its former side.</summary>
        public void Dock()
        {
            if (!IsFloating) return;
            UltraDockManager m = ManagerResolved;
            if (m != null && !m.RaiseBeforeDockChange(this, DockChangeType.Docked)) return;
            DockedLocation = LastDockedLocation;
            if (m != null) m.RaiseAfterDockChange(this);
        }
    }

    /// <summary>A pane that shows one control.</summary>
    public class DockableControlPane : DockablePaneBase
    {
        Control _control;
        bool _closed, _pinned = true;
        public DockableControlPane() { }
        public DockableControlPane(string key) { Key = key; }
        public DockableControlPane(string key, string text) : this(key) { Text = text; }
        public DockableControlPane(string key, string text, Control control) : this(key, text) { _control = control; }
        public DockableControlPane(Control control) { _control = control; }

        /// <summary>A control replaced here leaves the pane's window at once, so the rebuild that disposes the window keeps it.</summary>
        public Control Control { get { return _control; } set { if (_control != null && _control != value && _control.Parent is DockableWindow) _control.Parent.Controls.Remove(_control); _control = value; Changed(); } }
        public Size MinimumSize { get; set; }
        public Rectangle OriginalControlBounds { get; set; }
        public bool Maximized { get; set; }
        public string ToolTipCaption { get; set; }
        public UltraDockManager Manager { get { return ManagerResolved; } }
        public void Unpin() { Pinned = false; }
        public void Pin() { Pinned = true; }
        public bool Closed { get { return _closed; } }
        public bool IsVisible { get { return !_closed && Control != null && ManagerResolved != null; } }

        /// <summary>Whether the pane stays open (an unpinned pane is shown the same way here).</summary>
        public bool Pinned
        {
            get { return _pinned; }
            set
            {
                if (_pinned == value) return;
                _pinned = value;
                UltraDockManager m = ManagerResolved;
                if (m != null) m.RaiseAfterToggleDockState(this);
            }
        }

        public void Close()
        {
            if (_closed) return;
            _closed = true;
            Changed();
            UltraDockManager m = ManagerResolved;
            if (m != null) m.RaisePaneHidden(this);
        }

        public void Show()
        {
            if (!_closed) return;
            _closed = false;
            Changed();
            UltraDockManager m = ManagerResolved;
            if (m != null) m.RaisePaneDisplayed(this);
        }

        /// <summary>Shows the pane and gives its control the focus.</summary>
        public void Activate()
        {
            Show();
            UltraDockManager m = ManagerResolved;
            if (m != null) m.Activate(this);
        }

        public void Flyout()
        {
            UltraDockManager m = ManagerResolved;
            if (m == null) return;
            if (!m.RaiseBeforeShowFlyout(this)) return;
            Activate();
        }

        /// <summary>Docks a floating pane back at its area's former side.</summary>
        public void Dock(bool keepGroup) { DockAreaPane a = DockAreaPane; if (a != null) a.Dock(); }

        /// <summary>Moves the pane into a floating window of its own.</summary>
        public void Float(bool keepControlsPinned)
        {
            UltraDockManager m = ManagerResolved;
            if (m == null) return;
            DockAreaPane current = DockAreaPane;
            if (current != null && current.IsFloating && current.ControlPanes().Count() == 1) return;
            if (!m.RaiseBeforeDockChange(this, DockChangeType.Float)) return;
            DockAreaPane area = new DockAreaPane(DockedLocation.Floating) { Size = Size.IsEmpty ? new Size(300, 300) : Size };
            if (current != null) area.LastDockedLocation = current.IsFloating ? current.LastDockedLocation : current.DockedLocation;
            m.DockAreas.Add(area);
            area.Panes.Add(this);
            m.RaiseAfterDockChange(this);
        }
    }

    public class DockAreasCollection : KeyedSubObjectsCollectionBase
    {
        readonly UltraDockManager _manager;
        internal DockAreasCollection(UltraDockManager manager) { _manager = manager; }
        public DockAreaPane this[int index] { get { return (DockAreaPane)List[index]; } }
        public DockAreaPane this[string key] { get { return (DockAreaPane)GetItem(key); } }
        public int Add(DockAreaPane area)
        {
            if (List.Contains(area)) return List.IndexOf(area);
            area.Manager = _manager;
            List.Add(area);
            _manager.PaneAdded(area);
            return List.Count - 1;
        }
        public void AddRange(DockAreaPane[] areas) { foreach (DockAreaPane a in areas) Add(a); }
        public void Remove(DockAreaPane area) { if (List.Remove(area)) { area.Manager = null; _manager.Invalidate(); } }
        public void Clear() { foreach (DockAreaPane a in List.ToArray()) Remove(a); }
        internal IEnumerable<DockAreaPane> Items { get { return List.Cast<DockAreaPane>(); } }
        public new SubObjectEnumerator<DockAreaPane> GetEnumerator() { return new SubObjectEnumerator<DockAreaPane>(Items); }
    }

    /// <summary>All control panes of a manager, found by key or by control.</summary>
    public class DockableControlPanesCollection : IEnumerable
    {
        readonly UltraDockManager _manager;
        internal DockableControlPanesCollection(UltraDockManager manager) { _manager = manager; }
        IEnumerable<DockableControlPane> All { get { return _manager.DockAreas.Items.SelectMany(a => a.ControlPanes()); } }
        public int Count { get { return All.Count(); } }
        public DockableControlPane this[int index] { get { return All.ElementAt(index); } }
        public DockableControlPane this[string key]
        {
            get
            {
                DockableControlPane p = All.FirstOrDefault(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase));
                if (p == null) throw new ArgumentException("Key not found: " + key, "key");
                return p;
            }
        }
        public DockableControlPane this[Control control] { get { return All.FirstOrDefault(x => x.Control == control); } }
        public bool Exists(string key) { return All.Any(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)); }
        public bool Exists(Control control) { return All.Any(x => x.Control == control); }

        /// <summary>Takes a pane out of the manager (its control is left where it is).</summary>
        public void Remove(DockableControlPane pane)
        {
            if (pane == null) return;
            DockablePaneBase parent = pane.ParentPane;
            if (parent is DockableGroupPane) ((DockableGroupPane)parent).Panes.Remove(pane);
            _manager.RemoveEmptyAreas();
            _manager.Invalidate();
        }
        public void Remove(Control control) { Remove(this[control]); }
        public void Remove(string key) { if (Exists(key)) Remove(this[key]); }
        public SubObjectEnumerator<DockableControlPane> GetEnumerator() { return new SubObjectEnumerator<DockableControlPane>(All); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    // ---------------------------------------------------------------- shown windows
    /// <summary>The window of a control pane: a caption with the pane's text and buttons over the control.</summary>
    public class DockableWindow : Panel
    {
        readonly Label _caption;
        internal DockableWindow(UltraDockManager manager, DockableControlPane pane)
        {
            Pane = pane;
            _caption = new Label { Dock = DockStyle.Top, Height = 20, Text = pane.Text, TextAlign = ContentAlignment.MiddleLeft, BackColor = SystemColors.ActiveCaption, ForeColor = SystemColors.ActiveCaptionText, Padding = new Padding(3, 0, 0, 0) };
            bool showCaption = pane.Settings.ShowCaption != DefaultableBoolean.False;
            if (manager.ShowCloseButton && pane.Settings.AllowClose != DefaultableBoolean.False)
            {
                Button close = new Button { Text = "×", Dock = DockStyle.Right, Width = 20, FlatStyle = FlatStyle.Flat, TabStop = false };
                close.FlatAppearance.BorderSize = 0;
                close.Click += delegate { manager.PaneButtonClicked(pane, PaneButton.Close); };
                _caption.Controls.Add(close);
            }
            if (manager.ShowPinButton && pane.DockedState == DockedState.Docked)
            {
                Button pin = new Button { Text = "▾", Dock = DockStyle.Right, Width = 20, FlatStyle = FlatStyle.Flat, TabStop = false };
                pin.FlatAppearance.BorderSize = 0;
                pin.Click += delegate { manager.PaneButtonClicked(pane, PaneButton.Pin); };
                _caption.Controls.Add(pin);
            }
            // DoubleClickAction is not consulted: a double-click always toggles between floating
            // and docked unless AllowFloating is False. In the library, the pane's
            // DoubleClickAction setting chooses what a double-click does.
            _caption.DoubleClick += delegate
            {
                if (pane.Settings.AllowFloating == DefaultableBoolean.False) return;
                if (pane.IsFloating) pane.Dock(true); else pane.Float(true);
            };
            if (pane.Control != null)
            {
                pane.Control.Dock = DockStyle.Fill;
                pane.Control.Visible = true;
                Controls.Add(pane.Control);
            }
            if (showCaption) Controls.Add(_caption);
        }
        public DockableControlPane Pane { get; private set; }
    }

    /// <summary>The element of a pane's window.</summary>
    public class PaneUIElement : UIElement
    {
        public PaneUIElement(UIElement parent, DockableControlPane pane) : base(parent) { Pane = pane; }
        public DockableControlPane Pane { get; private set; }
    }

    /// <summary>The element of a button of a pane's caption.</summary>
    public class PaneCaptionButtonUIElement : ButtonUIElement
    {
        public PaneCaptionButtonUIElement(UIElement parent, PaneButton button) : base(parent) { PaneButtonType = button; }
        public PaneButton PaneButtonType { get; private set; }
    }

    /// <summary>The tab strip of unpinned panes at one side (the panes stay shown here, so it stays empty).</summary>
    public class UnpinnedTabArea : Control
    {
        public UnpinnedTabArea() { Size = Size.Empty; }
        public UltraDockManager Owner { get; set; }
    }

    /// <summary>The holder of a flown-out pane (unused: unpinned panes stay shown).</summary>
    public class AutoHideControl : Control
    {
        public AutoHideControl() { Size = Size.Empty; Visible = false; }
        public UltraDockManager Owner { get; set; }
    }

    /// <summary>The panel that shows a docked area at its side of the host.</summary>
    internal class DockAreaHost : Panel
    {
        internal DockAreaPane Area;
        // a size that a saved layout brought back is in pixels as it was shown: the form's font scaling
        // when it first shows leaves it (a size set in code scales as the form's controls do)
        public DockAreaHost(bool keepSize) { SetStyle(ControlStyles.FixedWidth | ControlStyles.FixedHeight, keepSize); }
    }

    // ---------------------------------------------------------------- the manager
    /// <summary>Docks panes with controls at the sides of a host form or floats them.</summary>
    public class UltraDockManager : Component, ISupportInitialize
    {
        readonly List<Control> _shown = new List<Control>();
        readonly Dictionary<DockAreaPane, Form> _floating = new Dictionary<DockAreaPane, Form>();
        ContainerControl _host;
        int _updateLevel;
        bool _dirty, _pending;

        public UltraDockManager() { Init(); }
        public UltraDockManager(IContainer container) { Init(); if (container != null) container.Add(this); }
        void Init()
        {
            DockAreas = new DockAreasCollection(this);
            ControlPanes = new DockableControlPanesCollection(this);
            DefaultPaneSettings = new PaneSettings();
            DefaultGroupSettings = new GroupSettings();
            ShowCloseButton = true;
            ShowPinButton = true;
            AutoHideDelay = 100;
        }

        public DockAreasCollection DockAreas { get; private set; }
        public DockableControlPanesCollection ControlPanes { get; private set; }
        public PaneSettings DefaultPaneSettings { get; private set; }
        public GroupSettings DefaultGroupSettings { get; private set; }
        public DockableControlPane ActivePane { get; private set; }
        public int AutoHideDelay { get; set; }
        public IUIElementCreationFilter CreationFilter { get; set; }
        /// <summary>
        /// Apart from ShowCloseButton and ShowPinButton, the display options here are only stored
        /// and nothing in this stub reads them. This covers LayoutStyle, CreationFilter, the
        /// disabled, maximize, menu and minimize buttons, context menus, OS themes and WindowStyle,
        /// all of which change how the library draws its panes.
        /// </summary>
        public DockAreaLayoutStyle LayoutStyle { get; set; }
        public bool ShowCloseButton { get; set; }
        public bool ShowDisabledButtons { get; set; }
        public bool ShowMaximizeButton { get; set; }
        public DefaultableBoolean ShowMenuButton { get; set; }
        public bool ShowMinimizeButton { get; set; }
        public bool ShowPinButton { get; set; }
        public bool UseDefaultContextMenus { get; set; }
        public DefaultableBoolean UseOsThemes { get; set; }
        public WindowStyle WindowStyle { get; set; }

        /// <summary>The form or container whose sides the areas dock to.</summary>
        public ContainerControl HostControl
        {
            get { return _host; }
            set { _host = value; Invalidate(); }
        }

        public event PaneEventHandler AfterDockChange;
        public event PaneEventHandler AfterToggleDockState;
        public event ControlPaneEventHandler AfterHideFlyout;
        public event ControlPaneEventHandler PaneActivate;
        public event CancelableControlPaneEventHandler BeforeShowFlyout;
        public event PaneButtonEventHandler AfterPaneButtonClick;
        public event CancelablePaneButtonEventHandler BeforePaneButtonClick;
        public event BeforeDockChangeEventHandler BeforeDockChange;
        public event PaneDisplayedEventHandler PaneDisplayed;
        public event PaneHiddenEventHandler PaneHidden;
        public event InitializePaneEventHandler InitializePane;

        internal bool RaiseBeforeDockChange(DockablePaneBase pane, DockChangeType type)
        {
            BeforeDockChangeEventArgs e = new BeforeDockChangeEventArgs(pane, type);
            if (BeforeDockChange != null) BeforeDockChange(this, e);
            return !e.Cancel;
        }
        internal void RaiseAfterDockChange(DockablePaneBase pane) { Invalidate(); if (AfterDockChange != null) AfterDockChange(this, new PaneEventArgs(pane)); }
        internal void RaiseAfterToggleDockState(DockablePaneBase pane) { Invalidate(); if (AfterToggleDockState != null) AfterToggleDockState(this, new PaneEventArgs(pane)); }
        internal void RaisePaneDisplayed(DockableControlPane pane) { if (PaneDisplayed != null) PaneDisplayed(this, new PaneDisplayedEventArgs(pane)); }
        internal void RaisePaneHidden(DockableControlPane pane) { if (PaneHidden != null) PaneHidden(this, new PaneHiddenEventArgs(pane)); }
        internal bool RaiseBeforeShowFlyout(DockableControlPane pane)
        {
            CancelableControlPaneEventArgs e = new CancelableControlPaneEventArgs(pane);
            if (BeforeShowFlyout != null) BeforeShowFlyout(this, e);
            return !e.Cancel;
        }

        /// <summary>A click on a caption button: Close closes the pane, Pin toggles Pinned.</summary>
        internal void PaneButtonClicked(DockableControlPane pane, PaneButton button)
        {
            CancelablePaneButtonEventArgs b = new CancelablePaneButtonEventArgs(pane, button);
            if (BeforePaneButtonClick != null) BeforePaneButtonClick(this, b);
            if (b.Cancel) return;
            if (button == PaneButton.Close) pane.Close();
            else if (button == PaneButton.Pin) pane.Pinned = !pane.Pinned;
            if (AfterPaneButtonClick != null) AfterPaneButtonClick(this, new PaneButtonEventArgs(pane, button));
        }

        internal void Activate(DockableControlPane pane)
        {
            Rebuild();
            ActivePane = pane;
            if (pane.Control != null)
            {
                TabPage page = pane.Control.Parent == null ? null : pane.Control.Parent.Parent as TabPage;
                if (page != null && page.Parent is TabControl) ((TabControl)page.Parent).SelectedTab = page;
                Form f = pane.Control.FindForm();
                if (f != null && _floating.ContainsValue(f)) f.Activate();
                pane.Control.Focus();
            }
            if (PaneActivate != null) PaneActivate(this, new ControlPaneEventArgs(pane));
        }

        internal void PaneAdded(DockablePaneBase pane)
        {
            foreach (DockableControlPane c in pane.ControlPanes())
                if (c.Control != null) c.Control.Enter -= ControlEnter;
            foreach (DockableControlPane c in pane.ControlPanes())
                if (c.Control != null) c.Control.Enter += ControlEnter;
            Invalidate();
        }

        void ControlEnter(object sender, EventArgs e)
        {
            DockableControlPane pane = ControlPanes[(Control)sender];
            if (pane == null || pane == ActivePane) return;
            ActivePane = pane;
            if (PaneActivate != null) PaneActivate(this, new ControlPaneEventArgs(pane));
        }

        internal void RemoveEmptyAreas()
        {
            foreach (DockAreaPane a in DockAreas.Items.ToArray())
                if (a.IsFloating && !a.ControlPanes().Any()) DockAreas.Remove(a);
        }

        /// <summary>Hides a flown-out pane (panes do not fly out here: nothing to hide).</summary>
        public void FlyIn() { }
        public void BeginInit() { _updateLevel++; }
        public void EndInit() { EndUpdate(); }
        public void BeginUpdate() { _updateLevel++; }
        public void EndUpdate() { if (_updateLevel > 0) _updateLevel--; if (_updateLevel == 0 && _dirty) Invalidate(); }
        public void SuspendLayout() { _updateLevel++; }
        public void ResumeLayout() { EndUpdate(); }
        public void ResumeLayout(bool performLayout) { EndUpdate(); }

        /// <summary>Asks for the shown areas to be built anew (once, after the current message).</summary>
        internal void Invalidate()
        {
            _dirty = true;
            if (_updateLevel > 0 || _pending || _host == null) return;
            if (_host.IsHandleCreated)
            {
                _pending = true;
                _host.BeginInvoke((MethodInvoker)delegate { _pending = false; if (_dirty && _updateLevel == 0) Rebuild(); });
            }
            else
            {
                _pending = true;
                _host.HandleCreated += HostHandleCreated;
            }
        }

        void HostHandleCreated(object sender, EventArgs e)
        {
            _host.HandleCreated -= HostHandleCreated;
            _pending = false;
            if (_dirty && _updateLevel == 0) Rebuild();
        }

        void Detach(Control c)
        {
            // the pane controls are kept, also those of panes removed since the windows were built (the
            // program may add them again): take them out of the windows before these are disposed
            foreach (DockableWindow w in Windows(c).ToArray())
                if (w.Pane.Control != null && w.Pane.Control.Parent == w) w.Controls.Remove(w.Pane.Control);
            c.Dispose();
        }

        static IEnumerable<DockableWindow> Windows(Control c) { return c is DockableWindow ? new[] { (DockableWindow)c } : c.Controls.Cast<Control>().SelectMany(Windows); }

        /// <summary>Builds the panels of the docked areas and the windows of the floating ones.</summary>
        internal void Rebuild()
        {
            _dirty = false;
            if (_host == null) return;
            _host.SuspendLayout();
            foreach (Control c in _shown) Detach(c);
            _shown.Clear();
            foreach (KeyValuePair<DockAreaPane, Form> f in _floating.ToArray())
                if (f.Key.Manager != this || !f.Key.IsFloating) { _floating.Remove(f.Key); Detach(f.Value); }

            foreach (DockAreaPane area in DockAreas.Items)
            {
                if (!area.ControlPanes().Any(p => !p.Closed)) { if (_floating.ContainsKey(area)) { Detach(_floating[area]); _floating.Remove(area); } continue; }
                Control content = BuildPane(area);
                if (content == null) continue;
                content.Dock = DockStyle.Fill;
                if (area.IsFloating)
                {
                    Form f;
                    if (!_floating.TryGetValue(area, out f) || f.IsDisposed)
                    {
                        f = new Form { FormBorderStyle = FormBorderStyle.SizableToolWindow, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual };
                        f.Location = area.FloatingLocation.IsEmpty ? new Point(200, 200) : area.FloatingLocation;
                        f.ClientSize = area.Size.Width > 0 && area.Size.Height > 0 ? area.Size : new Size(300, 300);
                        DockAreaPane theArea = area;
                        f.FormClosing += delegate (object s, FormClosingEventArgs e)
                        {
                            if (e.CloseReason != CloseReason.UserClosing) return;
                            e.Cancel = true;
                            foreach (DockableControlPane p in theArea.ControlPanes().ToArray()) p.Close();
                        };
                        f.Move += delegate { theArea.FloatingLocation = f.Location; };
                        f.Resize += delegate { theArea.Size = f.ClientSize; };
                        _floating[area] = f;
                    }
                    else foreach (Control old in f.Controls.Cast<Control>().ToArray()) Detach(old);
                    f.Text = area.ControlPanes().Where(p => !p.Closed).Select(p => p.Text).FirstOrDefault() ?? "";
                    f.Controls.Add(content);
                    Form owner = _host.FindForm();
                    if (owner != null && f.Owner == null && owner != f) f.Owner = owner;
                    if (!f.Visible && owner != null && owner.Visible) f.Show();
                    continue;
                }
                DockAreaHost host = new DockAreaHost(area.SizeFromLayout) { Area = area };
                Splitter splitter = new Splitter();
                switch (area.DockedLocation)
                {
                    case DockedLocation.DockedLeft: host.Dock = DockStyle.Left; host.Width = Math.Max(50, area.Size.Width); splitter.Dock = DockStyle.Left; break;
                    case DockedLocation.DockedRight: host.Dock = DockStyle.Right; host.Width = Math.Max(50, area.Size.Width); splitter.Dock = DockStyle.Right; break;
                    case DockedLocation.DockedTop: host.Dock = DockStyle.Top; host.Height = Math.Max(50, area.Size.Height); splitter.Dock = DockStyle.Top; break;
                    default: host.Dock = DockStyle.Bottom; host.Height = Math.Max(50, area.Size.Height); splitter.Dock = DockStyle.Bottom; break;
                }
                DockAreaPane sized = area;
                host.SizeChanged += delegate { sized.Size = host.Size; };
                host.Controls.Add(content);
                _host.Controls.Add(host);
                _host.Controls.Add(splitter);
                // the splitter docks after the area, on its inner edge, and resizes it
                host.BringToFront();
                splitter.BringToFront();
                _shown.Add(splitter);
                _shown.Add(host);
            }
            // the filling control (the MDI area or the main view) stays inside the docked areas
            foreach (Control c in _host.Controls.Cast<Control>().ToArray())
                if (c.Dock == DockStyle.Fill || c is MdiClient) c.BringToFront();
            _host.ResumeLayout(true);
        }

        /// <summary>The control that shows a pane: a window, or a group laid out by its style.</summary>
        Control BuildPane(DockablePaneBase pane)
        {
            DockableControlPane cp = pane as DockableControlPane;
            if (cp != null) return cp.Closed ? null : new DockableWindow(this, cp);
            DockableGroupPane g = (DockableGroupPane)pane;
            List<KeyValuePair<DockablePaneBase, Control>> children = new List<KeyValuePair<DockablePaneBase, Control>>();
            foreach (DockablePaneBase p in g.Panes.Items)
            {
                Control c = BuildPane(p);
                if (c != null) children.Add(new KeyValuePair<DockablePaneBase, Control>(p, c));
            }
            if (children.Count == 0) return null;
            if (children.Count == 1) return children[0].Value;
            ChildPaneStyle style = g.ChildPaneStyle;
            if (style == ChildPaneStyle.TabGroup || style == ChildPaneStyle.Tabs || style == ChildPaneStyle.SlidingGroup
                || style == ChildPaneStyle.HorizontalButtons || style == ChildPaneStyle.VerticalButtons)
            {
                // Tab groups, tabs, sliding groups and both button styles all come out as one
                // standard tab control with its tabs at the bottom, and GroupSettings.TabStyle is
                // not read. The library draws sliding groups and the button styles differently
                // from tab groups.
                TabControl tabs = new TabControl { Alignment = TabAlignment.Bottom };
                foreach (KeyValuePair<DockablePaneBase, Control> c in children)
                {
                    TabPage page = new TabPage(c.Key.Text == "" ? c.Key.ControlPanes().Select(x => x.Text).FirstOrDefault() ?? "" : c.Key.Text);
                    c.Value.Dock = DockStyle.Fill;
                    page.Controls.Add(c.Value);
                    tabs.TabPages.Add(page);
                    if (ActivePane != null && c.Key.ControlPanes().Contains(ActivePane)) tabs.SelectedTab = page;
                }
                // a tab chosen activates its pane, as in the library
                tabs.SelectedIndexChanged += delegate
                {
                    DockableControlPane cp = tabs.SelectedIndex < 0 ? null : children[tabs.SelectedIndex].Key.ControlPanes().FirstOrDefault();
                    if (cp == null || cp == ActivePane) return;
                    ActivePane = cp;
                    if (PaneActivate != null) PaneActivate(this, new ControlPaneEventArgs(cp));
                };
                return tabs;
            }
            // split: the panes share the area one after the other, with splitters between them
            bool horizontal = style == ChildPaneStyle.VerticalSplit;   // vertical split lines: panes side by side
            Panel panel = new Panel();
            int count = children.Count;
            for (int i = 0; i < count; i++)
            {
                Control c = children[i].Value;
                if (i == count - 1) c.Dock = DockStyle.Fill;
                else
                {
                    c.Dock = horizontal ? DockStyle.Left : DockStyle.Top;
                    if (horizontal) c.Width = Math.Max(50, (g.DockAreaPane == null ? 300 : g.DockAreaPane.Size.Width) / count);
                    else c.Height = Math.Max(50, (g.DockAreaPane == null ? 300 : g.DockAreaPane.Size.Height) / count);
                }
                panel.Controls.Add(c);
                c.BringToFront();
                if (i < count - 1)
                {
                    Splitter s = new Splitter { Dock = horizontal ? DockStyle.Left : DockStyle.Top };
                    panel.Controls.Add(s);
                    s.BringToFront();
                }
            }
            return panel;
        }

        // ------------------------------------------------------------ layout files
        XElement LayoutToXml()
        {
            XElement root = new XElement("DockLayout");
            foreach (DockAreaPane a in DockAreas.Items)
            {
                XElement x = new XElement("Area", new XAttribute("Key", a.Key ?? ""), new XAttribute("Location", a.DockedLocation),
                    new XAttribute("W", a.Size.Width), new XAttribute("H", a.Size.Height),
                    new XAttribute("X", a.FloatingLocation.X), new XAttribute("Y", a.FloatingLocation.Y),
                    new XAttribute("Style", a.ChildPaneStyle), new XAttribute("Last", a.LastDockedLocation));
                foreach (DockablePaneBase p in a.Panes.Items) x.Add(PaneToXml(p));
                root.Add(x);
            }
            return root;
        }

        static XElement PaneToXml(DockablePaneBase p)
        {
            DockableControlPane c = p as DockableControlPane;
            if (c != null)
                return new XElement("Pane", new XAttribute("Key", c.Key ?? ""), new XAttribute("Text", c.Text), new XAttribute("Closed", c.Closed), new XAttribute("Pinned", c.Pinned));
            DockableGroupPane g = (DockableGroupPane)p;
            XElement x = new XElement("Group", new XAttribute("Key", g.Key ?? ""), new XAttribute("Text", g.Text), new XAttribute("Style", g.ChildPaneStyle));
            foreach (DockablePaneBase child in g.Panes.Items) x.Add(PaneToXml(child));
            return x;
        }

        /// <summary>Rebuilds the areas from a layout; panes with a known key keep their control, new ones raise InitializePane.</summary>
        void LayoutFromXml(XElement root)
        {
            Dictionary<string, DockableControlPane> existing = new Dictionary<string, DockableControlPane>(StringComparer.OrdinalIgnoreCase);
            foreach (DockableControlPane p in DockAreas.Items.SelectMany(a => a.ControlPanes()))
                if (p.Key != null) existing[p.Key] = p;
            List<DockablePaneBase> created = new List<DockablePaneBase>();
            BeginUpdate();
            try
            {
                DockAreas.Clear();
                foreach (XElement x in root.Elements("Area"))
                {
                    DockAreaPane a = new DockAreaPane((DockedLocation)Enum.Parse(typeof(DockedLocation), (string)x.Attribute("Location")), (string)x.Attribute("Key"));
                    a.Size = new Size((int)x.Attribute("W"), (int)x.Attribute("H"));
                    a.SizeFromLayout = true;
                    a.FloatingLocation = new Point((int)x.Attribute("X"), (int)x.Attribute("Y"));
                    a.ChildPaneStyle = (ChildPaneStyle)Enum.Parse(typeof(ChildPaneStyle), (string)x.Attribute("Style"));
                    a.LastDockedLocation = (DockedLocation)Enum.Parse(typeof(DockedLocation), (string)x.Attribute("Last"));
                    foreach (XElement c in x.Elements()) a.Panes.Add(PaneFromXml(c, existing, created));
                    DockAreas.Add(a);
                }
                foreach (DockablePaneBase p in created) if (InitializePane != null) InitializePane(this, new InitializePaneEventArgs(p));
                foreach (DockableControlPane p in created.OfType<DockableControlPane>()) if (p.Control != null) PaneAdded(p);
            }
            finally { EndUpdate(); }
        }

        static DockablePaneBase PaneFromXml(XElement x, Dictionary<string, DockableControlPane> existing, List<DockablePaneBase> created)
        {
            string key = (string)x.Attribute("Key");
            if (x.Name == "Pane")
            {
                DockableControlPane p;
                if (!existing.TryGetValue(key, out p)) { p = new DockableControlPane(key, (string)x.Attribute("Text")); created.Add(p); }
                else existing.Remove(key);
                if ((bool)x.Attribute("Closed")) p.Close(); else p.Show();
                p.Pinned = (bool)x.Attribute("Pinned");
                return p;
            }
            DockableGroupPane g = new DockableGroupPane(key) { Text = (string)x.Attribute("Text") };
            g.ChildPaneStyle = (ChildPaneStyle)Enum.Parse(typeof(ChildPaneStyle), (string)x.Attribute("Style"));
            foreach (XElement c in x.Elements()) g.Panes.Add(PaneFromXml(c, existing, created));
            return g;
        }

        public void SaveAsXML(Stream stream) { LayoutToXml().Save(stream); }
        public void SaveAsXML(string fileName) { LayoutToXml().Save(fileName); }
        public void LoadFromXML(Stream stream) { LayoutFromXml(XElement.Load(stream)); }
        public void LoadFromXML(string fileName) { LayoutFromXml(XElement.Load(fileName)); }
        /// <summary>
        /// The layout is written as its XML text, in a single length-prefixed BinaryWriter string
        /// that LoadFromBinary reads back. The library's binary layout format is different, so a
        /// binary layout saved by one cannot be loaded by the other.
        /// </summary>
        public void SaveAsBinary(Stream stream) { new BinaryWriter(stream).Write(LayoutToXml().ToString(SaveOptions.DisableFormatting)); }
        public void SaveAsBinary(string fileName) { using (FileStream f = File.Create(fileName)) SaveAsBinary(f); }
        public void LoadFromBinary(Stream stream) { LayoutFromXml(XElement.Parse(new BinaryReader(stream).ReadString())); }
        public void LoadFromBinary(string fileName) { using (FileStream f = File.OpenRead(fileName)) LoadFromBinary(f); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) foreach (Form f in _floating.Values) f.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>Texts of the dock manager's menus.</summary>
    public static class Resources
    {
        public static readonly ResourceCustomizer Customizer = new ResourceCustomizer();
    }
}
