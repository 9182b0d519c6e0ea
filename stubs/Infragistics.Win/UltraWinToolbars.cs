// Stand-in for the Infragistics WinForms library (namespace Infragistics.Win.UltraWinToolbars: the
// toolbars manager with its ribbon, toolbars, menus and tools), written from the program's calls on
// plain Windows Forms. The manager shows its ribbon tabs as menus (a tab's captioned groups are sub-menus of its
// menu), each toolbar as a tool strip in the dock area of its side, popup menus as context menus, and
// raises ToolClick with the clicked tool.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Shared;

namespace Infragistics.Win.UltraWinToolbars
{
    public enum DockedPosition { Top, Bottom, Left, Right, Floating }
    public enum DropDownArrowStyle { Default, None, DoubleArrow, Segmented, SpecifiedOnToolOnly, Standard }
    public enum FormDisplayStyle { Default, Standard, ToolCaption, RoundedSizable }
    public enum GrabHandleStyle { Default, Hidden, None, Standard }
    public enum RibbonToolSize { Default, ImageOnly, Normal, Large }
    public enum RuntimeCustomizationOptions { Default, None, All }
    public enum StateButtonMenuDisplayStyle { Default, DisplayCheckmark, DisplayToolImage }
    public enum ToolDisplayStyle { Default, ImageAndText, ImageOnlyOnToolbars, TextOnlyAlways, TextOnlyInMenus, DefaultForToolType }
    public enum ToolbarStyle { Default, Office2000, Office2003, Office2007, Office2010, Office2013, OfficeXP, VisualStudio2005 }
    public enum ToolbarChangeType { VisibleChanged, HorizontalDockingChanged, ToolbarDragBegin, ToolbarDragEnd, ToolAdded, ToolRemoved }
    public enum RibbonGroupLayoutAlignment { Default, Left, Center, Far }
    public enum RibbonGroupToolLayoutDirection { Default, LeftToRight, TopToBottom }

    // ---------------------------------------------------------------- events
    public class ToolEventArgs : EventArgs
    {
        public ToolEventArgs(ToolBase tool) { Tool = tool; }
        public ToolBase Tool { get; private set; }
    }
    public class ToolClickEventArgs : ToolEventArgs
    {
        public ToolClickEventArgs(ToolBase tool, ListToolItem listToolItem) : base(tool) { ListToolItem = listToolItem; }
        public ListToolItem ListToolItem { get; private set; }
    }
    public class CancelableToolEventArgs : ToolEventArgs
    {
        public CancelableToolEventArgs(ToolBase tool) : base(tool) { }
        public bool Cancel { get; set; }
    }
    public class BeforeToolDropdownEventArgs : CancelableToolEventArgs
    {
        public BeforeToolDropdownEventArgs(ToolBase tool) : base(tool) { }
    }
    public class ToolDropdownEventArgs : ToolEventArgs
    {
        public ToolDropdownEventArgs(ToolBase tool) : base(tool) { }
    }
    public class ToolKeyEventArgs : KeyEventArgs
    {
        public ToolKeyEventArgs(ToolBase tool, Keys keyData) : base(keyData) { Tool = tool; }
        public ToolBase Tool { get; private set; }
    }
    public class ToolbarModifiedEventArgs : EventArgs
    {
        public ToolbarModifiedEventArgs(UltraToolbar toolbar, ToolbarChangeType changeType) { Toolbar = toolbar; ToolbarChangeType = changeType; }
        public UltraToolbar Toolbar { get; private set; }
        public ToolbarChangeType ToolbarChangeType { get; private set; }
    }
    public class TearawayToolbarCreatedEventArgs : EventArgs
    {
        public TearawayToolbarCreatedEventArgs(UltraToolbar toolbar) { Toolbar = toolbar; }
        public UltraToolbar Toolbar { get; private set; }
        public bool DestroyOnClose { get; set; }
    }
    public class QuickAccessToolbarModifiedEventArgs : EventArgs
    {
        public QuickAccessToolbarModifiedEventArgs(ToolBase tool) { Tool = tool; }
        public ToolBase Tool { get; private set; }
    }
    public class BeforeShortcutKeyProcessedEventArgs : CancelEventArgs
    {
        public BeforeShortcutKeyProcessedEventArgs(ToolBase tool) { Tool = tool; }
        public ToolBase Tool { get; private set; }
    }
    public class BeforeRibbonTabSelectedEventArgs : CancelEventArgs
    {
        public BeforeRibbonTabSelectedEventArgs(RibbonTab tab) { Tab = tab; }
        public RibbonTab Tab { get; private set; }
    }
    public class BeforeApplicationMenu2010DisplayedEventArgs : CancelEventArgs { }
    public class BeforeApplicationMenu2010ClosedEventArgs : CancelEventArgs { }
    public class BeforeDisplayCustomizeDialogEventArgs : CancelEventArgs { }

    public delegate void ToolClickEventHandler(object sender, ToolClickEventArgs e);
    public delegate void ToolEventHandler(object sender, ToolEventArgs e);
    public delegate void CancelableToolEventHandler(object sender, CancelableToolEventArgs e);
    public delegate void BeforeToolDropdownEventHandler(object sender, BeforeToolDropdownEventArgs e);
    public delegate void ToolDropdownEventHandler(object sender, ToolDropdownEventArgs e);
    public delegate void ToolKeyEventHandler(object sender, ToolKeyEventArgs e);
    public delegate void ToolbarModifiedEventHandler(object sender, ToolbarModifiedEventArgs e);
    public delegate void TearawayToolbarCreatedEventHandler(object sender, TearawayToolbarCreatedEventArgs e);
    public delegate void QuickAccessToolbarModifiedEventHandler(object sender, QuickAccessToolbarModifiedEventArgs e);
    public delegate void BeforeShortcutKeyProcessedEventHandler(object sender, BeforeShortcutKeyProcessedEventArgs e);
    public delegate void BeforeRibbonTabSelectedEventHandler(object sender, BeforeRibbonTabSelectedEventArgs e);
    public delegate void BeforeApplicationMenu2010DisplayedEventHandler(object sender, BeforeApplicationMenu2010DisplayedEventArgs e);
    public delegate void BeforeApplicationMenu2010ClosedEventHandler(object sender, BeforeApplicationMenu2010ClosedEventArgs e);
    public delegate void BeforeDisplayCustomizeDialogEventHandler(object sender, BeforeDisplayCustomizeDialogEventArgs e);

    // ---------------------------------------------------------------- tool properties
    /// <summary>The appearance of a tool in one size.</summary>
    public class AppearancesHolder
    {
        readonly Action _changed;
        Appearance _appearance;
        internal AppearancesHolder(Action changed) { _changed = changed; }
        public Appearance Appearance
        {
            get { if (_appearance == null) _appearance = new Appearance(); return _appearance; }
            set { _appearance = value; _changed(); }
        }
        internal Image Image { get { return _appearance == null ? null : _appearance.GetImage(); } }
    }

    /// <summary>Properties that every instance of a tool shares with the tool of the manager's Tools.</summary>
    /// <summary>Properties common to the shared and the instance properties of a tool.</summary>
    public abstract class ToolPropsBase : SubObjectBase
    {
        protected string CaptionValue;
        public virtual string Caption { get { return CaptionValue; } set { CaptionValue = value; OnChanged(); } }
        public AppearancesHolder AppearancesSmall { get; protected set; }
        public AppearancesHolder AppearancesLarge { get; protected set; }
        public int Width { get; set; }
        protected abstract void OnChanged();
    }

    public class SharedProps : ToolPropsBase
    {
        readonly ToolBase _tool;
        string _toolTipText;
        bool _visible = true, _enabled = true;
        Shortcut _shortcut;
        ToolDisplayStyle _displayStyle;
        internal SharedProps(ToolBase tool)
        {
            _tool = tool;
            AppearancesSmall = new AppearancesHolder(Changed);
            AppearancesLarge = new AppearancesHolder(Changed);
            ShowInCustomizer = true;
            AllowMultipleInstances = true;
        }
        void Changed() { _tool.SharedChanged(); }
        protected override void OnChanged() { Changed(); }
        public override string Caption { get { return CaptionValue ?? ""; } set { CaptionValue = value; Changed(); } }
        public bool Visible { get { return _visible; } set { if (_visible != value) { _visible = value; Changed(); } } }
        public bool Enabled { get { return _enabled; } set { if (_enabled != value) { _enabled = value; Changed(); } } }
        public string ToolTipText { get { return _toolTipText ?? ""; } set { _toolTipText = value; Changed(); } }
        public string ToolTipTitle { get; set; }
        public ToolDisplayStyle DisplayStyle { get { return _displayStyle; } set { _displayStyle = value; Changed(); } }
        public string Category { get; set; }
        public bool ShowInCustomizer { get; set; }
        public Shortcut Shortcut { get { return _shortcut; } set { _shortcut = value; Changed(); } }
        public string CustomizerCaption { get; set; }
        public bool AllowMultipleInstances { get; set; }
        public void ResetCaption() { Caption = null; }
        public void ResetToolTipText() { ToolTipText = null; }
    }

    /// <summary>Properties of one instance of a tool (on one toolbar, menu or ribbon group).</summary>
    public class InstanceProps : ToolPropsBase
    {
        readonly ToolBase _tool;
        bool _isFirstInGroup;
        internal InstanceProps(ToolBase tool)
        {
            _tool = tool;
            AppearancesSmall = new AppearancesHolder(Changed);
            AppearancesLarge = new AppearancesHolder(Changed);
            Visible = DefaultableBoolean.Default;
        }
        void Changed() { _tool.SharedChanged(); }
        protected override void OnChanged() { Changed(); }
        public bool IsFirstInGroup { get { return _isFirstInGroup; } set { _isFirstInGroup = value; _tool.StructureChanged(); } }
        public RibbonToolSize PreferredSizeOnRibbon { get; set; }
        public RibbonToolSize MinimumSizeOnRibbon { get; set; }
        public RibbonToolSize MaximumSizeOnRibbon { get; set; }
        public ToolDisplayStyle DisplayStyle { get; set; }
        public DefaultableBoolean Visible { get; set; }
    }

    /// <summary>Something that holds tool instances: a toolbar, a popup menu, a ribbon group.</summary>
    public interface IToolsOwner
    {
        UltraToolbarsManager ToolbarsManager { get; }
    }

    // ---------------------------------------------------------------- tools
    /// <summary>A tool: the one in the manager's Tools holds the shared properties, the ones on
    /// toolbars, menus and ribbon groups are instances found by the same key.</summary>
    public abstract class ToolBase : KeyedSubObjectBase
    {
        readonly SharedProps _sharedProps;
        readonly InstanceProps _instanceProps;
        internal UltraToolbarsManager RootManager;   // set when in the manager's Tools
        internal ToolsCollection OwnerCollection;     // the collection the instance is in
        internal readonly List<ToolStripItem> Items = new List<ToolStripItem>();

        protected ToolBase(string key)
        {
            Key = key;
            _sharedProps = new SharedProps(this);
            _instanceProps = new InstanceProps(this);
        }

        public event ToolClickEventHandler ToolClick;

        /// <summary>The manager this tool belongs to.</summary>
        public UltraToolbarsManager ToolbarsManager
        {
            get
            {
                if (RootManager != null) return RootManager;
                return OwnerCollection == null || OwnerCollection.Owner == null ? null : OwnerCollection.Owner.ToolbarsManager;
            }
        }

        /// <summary>The tool of the manager's Tools with this key (this tool if there is none).</summary>
        internal ToolBase Root
        {
            get
            {
                if (RootManager != null) return this;
                UltraToolbarsManager m = ToolbarsManager;
                if (m != null && Key != null && m.Tools.Exists(Key)) return m.Tools[Key];
                return this;
            }
        }

        public SharedProps SharedProps { get { ToolBase r = Root; return r == this ? _sharedProps : r.SharedProps; } }
        public SharedProps SharedPropsInternal { get { return _sharedProps; } }
        public InstanceProps InstanceProps { get { return _instanceProps; } }
        public virtual Control Control { get { return null; } set { } }
        public bool IsControlContainer { get { return this is ControlContainerTool || this is PopupControlContainerTool; } }
        public object Owner { get { return OwnerCollection == null ? (object)RootManager : OwnerCollection.Owner; } }
        public bool OwnerIsMenu { get { return Owner is PopupMenuTool; } }
        public bool OwnerIsToolbar { get { return Owner is UltraToolbar; } }
        public PopupMenuTool OwningMenu { get { return Owner as PopupMenuTool; } }
        public UltraToolbar OwningToolbar { get { return Owner as UltraToolbar; } }
        public ToolsCollection ParentCollection { get { return OwnerCollection; } }
        public bool EnabledResolved { get { return SharedProps.Enabled; } }
        public bool VisibleResolved
        {
            get
            {
                if (!SharedProps.Visible || InstanceProps.Visible == DefaultableBoolean.False) return false;
                foreach (ToolStripItem i in Items) if (i.Visible) return true;
                return Items.Count == 0 && Owner != null;
            }
        }
        public string CaptionResolved { get { return InstanceProps.Caption ?? SharedProps.Caption; } }
        public bool IsFirstInGroupResolved { get { return InstanceProps.IsFirstInGroup; } }

        internal Image SmallImage
        {
            get { return InstanceProps.AppearancesSmall.Image ?? SharedProps.AppearancesSmall.Image ?? InstanceProps.AppearancesLarge.Image ?? SharedProps.AppearancesLarge.Image; }
        }

        internal void SharedChanged()
        {
            ToolBase root = Root;
            UltraToolbarsManager m = ToolbarsManager;
            if (m != null) m.UpdateToolItems(root.Key);
            else UpdateItems();
        }

        internal void StructureChanged() { UltraToolbarsManager m = ToolbarsManager; if (m != null) m.Invalidate(); }

        /// <summary>Brings the shown items of this instance up to date.</summary>
        internal virtual void UpdateItems()
        {
            foreach (ToolStripItem item in Items) UpdateItem(item);
        }

        internal virtual void UpdateItem(ToolStripItem item)
        {
            SharedProps sp = SharedProps;
            bool inMenu = item.Owner is ToolStripDropDown;
            string caption = CaptionResolved;
            ToolDisplayStyle ds = InstanceProps.DisplayStyle != ToolDisplayStyle.Default ? InstanceProps.DisplayStyle : sp.DisplayStyle;
            Image img = SmallImage;
            item.Text = caption;
            item.Image = ds == ToolDisplayStyle.TextOnlyAlways ? null : img;
            item.DisplayStyle = !inMenu && ds == ToolDisplayStyle.ImageOnlyOnToolbars && img != null ? ToolStripItemDisplayStyle.Image
                : (img != null && ds != ToolDisplayStyle.TextOnlyAlways ? ToolStripItemDisplayStyle.ImageAndText : ToolStripItemDisplayStyle.Text);
            item.ToolTipText = string.IsNullOrEmpty(sp.ToolTipText) ? caption.Replace("&", "") : sp.ToolTipText;
            item.Enabled = sp.Enabled;
            item.Visible = sp.Visible && InstanceProps.Visible != DefaultableBoolean.False;
            ToolStripMenuItem mi = item as ToolStripMenuItem;
            if (mi != null && sp.Shortcut != Shortcut.None)
            {
                try { mi.ShortcutKeys = (Keys)sp.Shortcut; } catch (InvalidEnumArgumentException) { }
            }
        }

        /// <summary>Makes the item that shows this instance on a strip or in a menu.</summary>
        internal virtual ToolStripItem CreateItem(bool inMenu)
        {
            ToolStripItem item = inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
            item.Click += delegate { PerformClick(); };
            return item;
        }

        internal ToolStripItem MakeItem(bool inMenu)
        {
            ToolStripItem item = CreateItem(inMenu);
            // Mono's control host disposes its control from the finalizer too, which at exit lays it out after X11 is gone
            if (item is ToolStripControlHost) GC.SuppressFinalize(item);
            item.Tag = this;
            Items.Add(item);
            item.Disposed += delegate { Items.Remove(item); };
            UpdateItem(item);
            return item;
        }

        /// <summary>Clicks the tool: raises the tool's and the manager's ToolClick.</summary>
        internal virtual void PerformClick()
        {
            ToolClickEventArgs e = new ToolClickEventArgs(this, null);
            ToolBase root = Root;
            if (root.ToolClick != null) root.ToolClick(root, e);
            if (root != this && ToolClick != null) ToolClick(this, e);
            UltraToolbarsManager m = ToolbarsManager;
            if (m != null) m.OnToolClick(e);
        }

        /// <summary>A new tool of the same kind with this tool's key (an instance).</summary>
        internal ToolBase CreateInstance()
        {
            ToolBase t = (ToolBase)Activator.CreateInstance(GetType(), Key);
            t.Tag = Tag;
            return t;
        }

        public override string ToString() { return Key; }
    }

    public class ButtonTool : ToolBase
    {
        public ButtonTool(string key) : base(key) { }
    }

    public class StateButtonTool : ToolBase
    {
        bool _checked;
        public StateButtonTool(string key) : base(key) { }
        /// <summary>A state button of an option set: checking it unchecks the others of the set.</summary>
        public StateButtonTool(string key, string optionSetKey) : base(key) { OptionSetKey = optionSetKey; }
        public StateButtonMenuDisplayStyle MenuDisplayStyle { get; set; }
        public string OptionSetKey { get; set; }
        public bool Checked
        {
            get { StateButtonTool r = Root as StateButtonTool; return r == null || r == this ? _checked : r.Checked; }
            set
            {
                StateButtonTool r = Root as StateButtonTool;
                if (r != null && r != this) { r.Checked = value; return; }
                if (_checked == value) return;
                _checked = value;
                SharedChanged();
                UltraToolbarsManager m = ToolbarsManager;
                if (value && !string.IsNullOrEmpty(OptionSetKey) && m != null)
                    foreach (ToolBase t in m.Tools)
                    {
                        StateButtonTool other = t as StateButtonTool;
                        if (other != null && other != this && other.OptionSetKey == OptionSetKey) other.Checked = false;
                    }
            }
        }
        /// <summary>Sets Checked without raising ToolClick.</summary>
        public void InitializeChecked(bool value) { Checked = value; }
        internal override void UpdateItem(ToolStripItem item)
        {
            base.UpdateItem(item);
            ToolStripButton b = item as ToolStripButton;
            if (b != null) b.Checked = Checked;
            ToolStripMenuItem mi = item as ToolStripMenuItem;
            if (mi != null)
            {
                mi.Checked = Checked;
                if (MenuDisplayStyle == StateButtonMenuDisplayStyle.DisplayCheckmark) mi.Image = null;
            }
        }
        internal override void PerformClick()
        {
            // in an option set a checked button stays checked when clicked again
            if (!Checked || string.IsNullOrEmpty(OptionSetKey)) Checked = !Checked;
            base.PerformClick();
        }
    }

    public class LabelTool : ToolBase
    {
        public LabelTool(string key) : base(key) { }
        internal override ToolStripItem CreateItem(bool inMenu) { return new ToolStripLabel(); }
    }

    /// <summary>A tool that shows a control of the form on a toolbar.</summary>
    public class ControlContainerTool : ToolBase
    {
        Control _control;
        public ControlContainerTool(string key) : base(key) { }
        public string ControlName { get; set; }
        public override Control Control
        {
            get
            {
                ControlContainerTool r = Root as ControlContainerTool;
                if (r != null && r != this && _control == null) return r.Control;
                if (_control == null && !string.IsNullOrEmpty(ControlName))
                {
                    UltraToolbarsManager m = ToolbarsManager;
                    if (m != null) _control = m.FindControl(ControlName);
                }
                return _control;
            }
            set { _control = value; StructureChanged(); }
        }
        internal override ToolStripItem CreateItem(bool inMenu)
        {
            Control c = Control;
            if (c == null) return new ToolStripLabel();
            ToolStripControlHost host = new ToolStripControlHost(c);
            host.AutoSize = false;
            host.Size = c.Size;
            return host;
        }
        internal override void UpdateItem(ToolStripItem item)
        {
            item.Enabled = SharedProps.Enabled;
            item.Visible = SharedProps.Visible;
            if (item is ToolStripLabel) item.Text = CaptionResolved;
        }
    }

    /// <summary>A drop-down button that shows a control as its popup.</summary>
    public class PopupControlContainerTool : ToolBase
    {
        Control _control;
        public PopupControlContainerTool(string key) : base(key) { }
        public string ControlName { get; set; }
        public bool AllowTearaway { get; set; }
        public DropDownArrowStyle DropDownArrowStyle { get; set; }
        public override Control Control
        {
            get
            {
                PopupControlContainerTool r = Root as PopupControlContainerTool;
                if (r != null && r != this && _control == null) return r.Control;
                if (_control == null && !string.IsNullOrEmpty(ControlName))
                {
                    UltraToolbarsManager m = ToolbarsManager;
                    if (m != null) _control = m.FindControl(ControlName);
                }
                return _control;
            }
            set { _control = value; }
        }
        internal override ToolStripItem CreateItem(bool inMenu)
        {
            ToolStripDropDownItem item = inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem() : new ToolStripDropDownButton();
            // a drop-down that is no top-level control of its own: Mono's menu items with a shortcut take the top-level control
            // of a key's box for a form, and a key typed into a box of the control ended the program (an invalid cast); the
            // drop-down, still a popup window, then creates its controls when shown
            ToolStripDropDown dd = new ToolStripDropDown { TopLevel = false };
            item.DropDown = dd;
            item.DropDownOpening += delegate
            {
                dd.Items.Clear();
                UltraToolbarsManager m = ToolbarsManager;
                if (m != null && !m.OnBeforeToolDropdown(this)) return;
                Control c = Control;
                if (c == null) return;
                c.Visible = true;
                // a host disposes its control even from its finalizer: the host let go at the closing is kept
                // from the finalizer, which would dispose the shared control on its own thread
                HostItem host = new HostItem(c) { AutoSize = false };
                GC.SuppressFinalize(host);
                dd.Items.Add(host);
                // the control scales to the drop-down's font once laid out in it (and back when let go at the
                // closing): the host takes the control's size from then, so that the drop-down is placed whole
                dd.PerformLayout();
                host.Size = c.Size;
            };
            item.DropDownOpened += delegate { dd.CreateControl(); UltraToolbarsManager m = ToolbarsManager; if (m != null) m.OnAfterToolDropdown(this); };
            // the control is the tool's, shared by all its items: the closed popup lets go of it, so that
            // disposing an old item (a menu filled again) does not dispose it with the item's host
            item.DropDownClosed += delegate { UltraToolbarsManager m = ToolbarsManager; if (m != null) m.OnAfterToolCloseup(this); dd.Items.Clear(); };
            return item;
        }

        /// <summary>Closes the open popup of the control, with the menus that show it, as a click on a menu item closes them.</summary>
        public void ClosePopup()
        {
            ToolStripDropDown dd = Control == null ? null : Control.Parent as ToolStripDropDown;
            if (dd != null) foreach (HostItem h in dd.Items.OfType<HostItem>().ToArray()) h.CloseMenu();
        }

        sealed class HostItem : ToolStripControlHost
        {
            internal HostItem(Control c) : base(c) { }
            /// <summary>Return in a grid's cell being edited is the grid's, which ends the edit (Mono's open menu took it as a click on the item, which closed the menu and lost the typed text).</summary>
            protected override bool ProcessDialogKey(Keys keyData) { return !(keyData == Keys.Enter && Editing(Control)) && base.ProcessDialogKey(keyData); }
            static bool Editing(Control c) { DataGridView g = c as DataGridView; return g != null ? g.IsCurrentCellInEditMode : c.Controls.Cast<Control>().Any(Editing); }
            /// <summary>Mono's menu closes all its levels for a click on an item, and the menu bar takes the next click again.</summary>
            internal void CloseMenu() { Select(); base.ProcessDialogKey(Keys.Enter); }
        }
    }

    public abstract class PopupToolBase : ToolBase
    {
        protected PopupToolBase(string key) : base(key) { }
        public abstract void ShowPopup();
    }

    /// <summary>The settings of a popup menu.</summary>
    public class PopupMenuSettings
    {
        public DefaultableBoolean IsSideStripVisible { get; set; }
        public Appearance Appearance { get; set; } = new Appearance();
    }

    /// <summary>A menu of tools: a sub-menu in a menu, a drop-down button on a toolbar, or a context menu.</summary>
    public class PopupMenuTool : PopupToolBase, IToolsOwner
    {
        ToolsCollection _tools;
        ContextMenuStrip _popup;
        public PopupMenuTool(string key) : base(key) { Settings = new PopupMenuSettings(); }
        public event BeforeToolDropdownEventHandler BeforeToolDropdown;
        public event ToolDropdownEventHandler AfterToolCloseup;
        public event ToolDropdownEventHandler AfterToolDropdown;
        public bool AllowTearaway { get; set; }
        public DropDownArrowStyle DropDownArrowStyle { get; set; }
        public PopupMenuSettings Settings { get; private set; }

        /// <summary>The tools of the menu (shared by every instance of the menu).</summary>
        public ToolsCollection Tools
        {
            get
            {
                PopupMenuTool r = Root as PopupMenuTool;
                if (r != null && r != this) return r.Tools;
                if (_tools == null) _tools = new ToolsCollection(this);
                return _tools;
            }
        }

        UltraToolbarsManager IToolsOwner.ToolbarsManager { get { return ToolbarsManager; } }

        internal bool RaiseBeforeDropdown()
        {
            BeforeToolDropdownEventArgs e = new BeforeToolDropdownEventArgs(this);
            PopupMenuTool r = (Root as PopupMenuTool) ?? this;
            if (r.BeforeToolDropdown != null) r.BeforeToolDropdown(r, e);
            if (r != this && BeforeToolDropdown != null) BeforeToolDropdown(this, e);
            UltraToolbarsManager m = ToolbarsManager;
            if (!e.Cancel && m != null) e.Cancel = !m.OnBeforeToolDropdown(this);
            return !e.Cancel;
        }

        internal void RaiseAfterDropdown()
        {
            PopupMenuTool r = (Root as PopupMenuTool) ?? this;
            if (r.AfterToolDropdown != null) r.AfterToolDropdown(r, new ToolDropdownEventArgs(this));
            UltraToolbarsManager m = ToolbarsManager;
            if (m != null) m.OnAfterToolDropdown(this);
        }

        internal void RaiseAfterCloseup()
        {
            PopupMenuTool r = (Root as PopupMenuTool) ?? this;
            if (r.AfterToolCloseup != null) r.AfterToolCloseup(r, new ToolDropdownEventArgs(this));
            UltraToolbarsManager m = ToolbarsManager;
            if (m != null) m.OnAfterToolCloseup(this);
        }

        /// <summary>Fills a drop-down with the items of the menu's tools.</summary>
        internal void FillDropDown(ToolStripItemCollection items)
        {
            foreach (ToolStripItem old in items.Cast<ToolStripItem>().ToArray()) old.Dispose();
            items.Clear();
            UltraToolbarsManager.AddToolItems(items, Tools, true);
        }

        internal override ToolStripItem CreateItem(bool inMenu)
        {
            ToolStripDropDownItem item = inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem() : new ToolStripDropDownButton();
            item.DropDownItems.Add(new ToolStripMenuItem(" "));    // so the arrow shows before the first opening
            item.DropDownOpening += delegate
            {
                if (!RaiseBeforeDropdown()) { item.DropDownItems.Clear(); return; }
                FillDropDown(item.DropDownItems);
            };
            item.DropDownOpened += delegate { RaiseAfterDropdown(); };
            item.DropDownClosed += delegate { RaiseAfterCloseup(); };
            return item;
        }

        internal override void PerformClick() { }

        /// <summary>Shows the menu at the mouse position.</summary>
        public override void ShowPopup() { ShowPopup(Cursor.Position, null); }
        public void ShowPopup(Point screenLocation) { ShowPopup(screenLocation, null); }

        /// <summary>Shows the menu as a context menu at a screen position.</summary>
        public void ShowPopup(Point screenLocation, Control owner)
        {
            if (!RaiseBeforeDropdown()) return;
            if (_popup == null)
            {
                _popup = new ContextMenuStrip();
                _popup.Opened += delegate { RaiseAfterDropdown(); };
                _popup.Closed += delegate { RaiseAfterCloseup(); };
            }
            FillDropDown(_popup.Items);
            if (_popup.Items.Count == 0) return;
            _popup.Show(screenLocation);
        }

        /// <summary>
        /// Opens the menu as a popup of its own right of its first shown item, else at the mouse: the item's own drop-down
        /// would close with the menu that shows the item (the go-to box's menu, which its Return closes). The popup opens
        /// once that menu has closed: Mono lets go of the popup's hold on the clicks when the menu closes, so it stayed
        /// open over a click elsewhere.
        /// </summary>
        public void DropDown()
        {
            foreach (ToolStripItem i in Items)
            {
                if (!i.Visible || i.Owner == null || !i.Owner.Visible) continue;
                Point at = i.Owner.PointToScreen(new Point(i.Bounds.Right, i.Bounds.Top));
                i.Owner.BeginInvoke((MethodInvoker)delegate { ShowPopup(at); });
                return;
            }
            ShowPopup();
        }

        public void ClosePopup() { if (_popup != null) _popup.Close(); }
    }

    /// <summary>A menu item of a ListTool.</summary>
    public class ListToolItem
    {
        public string Key { get; set; }
        public string Text { get; set; }
    }

    /// <summary>A combo box on a toolbar, filled from its value list.</summary>
    public class ComboBoxTool : TextBoxTool
    {
        ValueList _valueList;
        int _selectedIndex = -1;
        string _text;
        bool _syncing;
        public ComboBoxTool(string key) : base(key) { }
        public DropDownStyle DropDownStyle { get; set; }
        public Appearance EditAppearance { get; set; } = new Appearance();
        public bool AutoComplete { get; set; }

        ComboBoxTool R { get { return (Root as ComboBoxTool) ?? this; } }

        public ValueList ValueList
        {
            get
            {
                if (R != this) return R.ValueList;
                if (_valueList == null) { _valueList = new ValueList(); _valueList.ValueListItems.Changed += delegate { ListChanged(); }; }
                return _valueList;
            }
            set
            {
                if (R != this) { R.ValueList = value; return; }
                _valueList = value;
                if (_valueList != null) _valueList.ValueListItems.Changed += delegate { ListChanged(); };
                ListChanged();
            }
        }

        void ListChanged()
        {
            if (_selectedIndex >= ValueList.ValueListItems.Count) _selectedIndex = -1;
            UltraToolbarsManager m = ToolbarsManager;
            if (m != null) m.UpdateToolItems(Key); else UpdateItems();
        }

        public int SelectedIndex
        {
            get { return R != this ? R.SelectedIndex : _selectedIndex; }
            set
            {
                if (R != this) { R.SelectedIndex = value; return; }
                if (value < -1 || value >= ValueList.ValueListItems.Count) throw new ArgumentOutOfRangeException("value");
                if (_selectedIndex == value) return;
                _selectedIndex = value;
                _text = null;
                SharedChanged();
                RaiseValueChanged();
            }
        }

        public ValueListItem SelectedItem
        {
            get { int i = SelectedIndex; return i < 0 ? null : ValueList.ValueListItems[i]; }
        }

        /// <summary>The data value of the selected item, or the typed text.</summary>
        public object Value
        {
            get { ValueListItem i = SelectedItem; return i != null ? i.DataValue : (object)R._text; }
            set
            {
                if (R != this) { R.Value = value; return; }
                for (int i = 0; i < ValueList.ValueListItems.Count; i++)
                    if (Equals(ValueList.ValueListItems[i].DataValue, value)) { SelectedIndex = i; return; }
                _selectedIndex = -1;
                _text = value == null ? null : value.ToString();
                SharedChanged();
                RaiseValueChanged();
            }
        }

        public override string Text
        {
            get { ValueListItem i = SelectedItem; return i != null ? i.DisplayText : (R._text ?? ""); }
            set
            {
                if (R != this) { R.Text = value; return; }
                for (int i = 0; i < ValueList.ValueListItems.Count; i++)
                    if (ValueList.ValueListItems[i].DisplayText == value) { SelectedIndex = i; return; }
                _selectedIndex = -1;
                _text = value;
                SharedChanged();
                RaiseValueChanged();
            }
        }

        public event ToolEventHandler ToolValueChanged;

        void RaiseValueChanged()
        {
            if (ToolValueChanged != null) ToolValueChanged(this, new ToolEventArgs(this));
            UltraToolbarsManager m = ToolbarsManager;
            if (m != null) m.OnToolValueChanged(this);
        }

        internal override ToolStripItem CreateItem(bool inMenu)
        {
            ListItem cb = new ListItem();
            cb.DropDownStyle = DropDownStyle == DropDownStyle.DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
            int width = InstanceProps.Width > 0 ? InstanceProps.Width : SharedProps.Width;
            if (width > 0) { cb.AutoSize = false; cb.Width = width; }
            cb.SelectedIndexChanged += delegate { if (!_syncing && cb.SelectedIndex >= 0) SelectedIndex = cb.SelectedIndex; };
            // A pick with the mouse in the open list (Mono commits no other) closes a menu that shows the box, as Return does.
            cb.ComboBox.SelectionChangeCommitted += delegate { if (cb.Owner is ToolStripDropDown) cb.CloseMenu(); };
            cb.TextUpdate += delegate { if (!_syncing && cb.DropDownStyle == ComboBoxStyle.DropDown) { R._text = cb.Text; R._selectedIndex = -1; RaiseValueChanged(); } };
            Action<Control> hookKeys = delegate (Control c)
            {
                UltraToolbarsManager.HookKeys(c, this);
                // Enter in the edit portion confirms the typed text as a click on the tool, which
                // closes a menu that shows it like any tool clicked there.
                c.KeyDown += delegate (object s, KeyEventArgs k)
                {
                    if (k.KeyCode != Keys.Enter || cb.DropDownStyle != ComboBoxStyle.DropDown) return;
                    PerformClick();
                    if (cb.Owner is ToolStripDropDown) cb.CloseMenu();
                };
            };
            hookKeys(cb.Control);
            cb.Control.Tag = hookKeys;
            ComboEditKeys.Register();
            return cb;
        }

        /// <summary>The box's item: while its list is open the keys are the list's (Mono's open menu took Up, Down and Return
        /// for its own items, and the list stayed on the screen when the menu closed); while it is closed Return in the edit
        /// portion is the box's (Mono's open menu took it as a click on the item, closing the menu before the box saw it).</summary>
        sealed class ListItem : ToolStripComboBox
        {
            protected override bool ProcessDialogKey(Keys keyData)
            {
                if (keyData == Keys.Enter && DropDownStyle == ComboBoxStyle.DropDown && !ComboBox.DroppedDown) return false;
                if (!ComboBox.DroppedDown) return base.ProcessDialogKey(keyData);
                Message m = Message.Create(ComboBox.Handle, 0x100 /* WM_KEYDOWN */, (IntPtr)(int)(keyData & Keys.KeyCode), IntPtr.Zero);
                ComboBox.WindowTarget.OnMessage(ref m);
                return true;
            }
            /// <summary>Closes the menu as Mono's menu closes for a click on the item: all its levels.</summary>
            internal void CloseMenu() { Select(); base.ProcessDialogKey(Keys.Enter); }
        }

        internal override void UpdateItem(ToolStripItem item)
        {
            ToolStripComboBox cb = item as ToolStripComboBox;
            if (cb == null) { base.UpdateItem(item); return; }
            _syncing = true;
            try
            {
                cb.Enabled = SharedProps.Enabled;
                cb.Visible = SharedProps.Visible;
                cb.ToolTipText = SharedProps.ToolTipText;
                cb.Items.Clear();
                foreach (ValueListItem v in ValueList.ValueListItems) cb.Items.Add(v.DisplayText);
                int i = SelectedIndex;
                cb.SelectedIndex = i < cb.Items.Count ? i : -1;
                if (i < 0 && cb.DropDownStyle == ComboBoxStyle.DropDown) cb.Text = R._text ?? "";
            }
            finally { _syncing = false; }
        }
    }

    /// <summary>
    /// Mono hands the keys typed into a combo on a drop-down menu straight to the combo's edit box, a
    /// child control that raises none of the combo's key events; the first key there gives the edit box
    /// the combo's key hooks (kept in the combo's Tag).
    /// </summary>
    sealed class ComboEditKeys : IMessageFilter
    {
        static ComboEditKeys _instance;
        readonly HashSet<Control> _hooked = new HashSet<Control>();

        internal static void Register()
        {
            if (_instance == null) Application.AddMessageFilter(_instance = new ComboEditKeys());
        }

        public bool PreFilterMessage(ref Message m)
        {
            const int WM_KEYDOWN = 0x100;
            if (m.Msg != WM_KEYDOWN) return false;
            Control edit = Control.FromHandle(m.HWnd);
            ComboBox combo = edit == null ? null : edit.Parent as ComboBox;
            Action<Control> hookKeys = combo == null ? null : combo.Tag as Action<Control>;
            if (hookKeys != null && _hooked.Add(edit)) hookKeys(edit);
            return false;
        }
    }

    /// <summary>A text box on a toolbar.</summary>
    public class TextBoxTool : ToolBase
    {
        string _text;
        bool _syncing;
        public TextBoxTool(string key) : base(key) { }
        TextBoxTool R { get { return (Root as TextBoxTool) ?? this; } }
        internal Control EditControl;
        /// <summary>Whether the tool's box has the focus; setting it gives the focus to the box or takes it away.</summary>
        public bool IsInEditMode
        {
            get { foreach (ToolStripItem i in Items) { ToolStripControlHost h = i as ToolStripControlHost; if (h != null && h.Control.Focused) return true; } return false; }
            set
            {
                foreach (ToolStripItem i in Items)
                {
                    ToolStripControlHost h = i as ToolStripControlHost;
                    if (h == null) continue;
                    if (value) { if (h.Control.CanFocus) { h.Control.Focus(); return; } }
                    else if (h.Control.Focused) { Form f = h.Control.FindForm(); if (f != null) f.ActiveControl = null; }
                }
            }
        }
        public virtual string Text
        {
            get { return R != this ? R.Text : (_text ?? ""); }
            set
            {
                if (R != this) { R.Text = value; return; }
                if (_text == value) return;
                _text = value;
                SharedChanged();
                UltraToolbarsManager m = ToolbarsManager;
                if (m != null) m.OnToolValueChanged(this);
            }
        }
        internal override ToolStripItem CreateItem(bool inMenu)
        {
            BoxItem tb = new BoxItem();
            int width = InstanceProps.Width > 0 ? InstanceProps.Width : SharedProps.Width;
            if (width > 0) { tb.AutoSize = false; tb.Width = width; }
            tb.TextChanged += delegate { if (!_syncing) Text = tb.Text; };
            UltraToolbarsManager.HookKeys(tb.Control, this);
            // Return in the box confirms the typed text (the tool's key events), then closes a menu that shows it like any
            // tool clicked there
            tb.Control.KeyDown += delegate (object s, KeyEventArgs k) { if (k.KeyCode == Keys.Enter && tb.Owner is ToolStripDropDown) tb.CloseMenu(); };
            return tb;
        }

        /// <summary>The box's item: Return is the box's (Mono's open menu takes it as a click on the item under the mouse,
        /// which closed the menu before the box saw the key).</summary>
        sealed class BoxItem : ToolStripTextBox
        {
            protected override bool ProcessDialogKey(Keys keyData) { return keyData != Keys.Enter && base.ProcessDialogKey(keyData); }
            /// <summary>Closes the menu as Mono's menu closes for a click on the item: all its levels, and the menu bar takes the next click again.</summary>
            internal void CloseMenu() { Select(); base.ProcessDialogKey(Keys.Enter); }
        }
        internal override void UpdateItem(ToolStripItem item)
        {
            ToolStripTextBox tb = item as ToolStripTextBox;
            if (tb == null) { base.UpdateItem(item); return; }
            _syncing = true;
            try
            {
                tb.Enabled = SharedProps.Enabled;
                tb.Visible = SharedProps.Visible;
                tb.ToolTipText = SharedProps.ToolTipText;
                if (tb.Text != Text) tb.Text = Text;
            }
            finally { _syncing = false; }
        }
    }

    /// <summary>Walks the tools of a collection.</summary>
    public class ToolEnumerator : IEnumerator
    {
        readonly ToolBase[] _tools;
        int _index = -1;
        internal ToolEnumerator(ToolBase[] tools) { _tools = tools; }
        public ToolBase Current { get { return _tools[_index]; } }
        object IEnumerator.Current { get { return Current; } }
        public bool MoveNext() { return ++_index < _tools.Length; }
        public void Reset() { _index = -1; }
    }

    /// <summary>A list of tools, found by index or key.</summary>
    public class ToolsCollectionBase : IEnumerable
    {
        protected readonly List<ToolBase> List = new List<ToolBase>();
        public int Count { get { return List.Count; } }
        public ToolBase this[int index] { get { return List[index]; } }
        public ToolBase this[string key]
        {
            get
            {
                int i = IndexOf(key);
                if (i < 0) throw new ArgumentException("Key not found: " + key, "key");
                return List[i];
            }
        }
        public int IndexOf(string key)
        {
            for (int i = 0; i < List.Count; i++) if (string.Equals(List[i].Key, key, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }
        public int IndexOf(ToolBase tool) { return List.IndexOf(tool); }
        public bool Exists(string key) { return IndexOf(key) >= 0; }
        public bool Contains(ToolBase tool) { return List.Contains(tool); }
        public ToolBase[] All { get { return List.ToArray(); } }
        public ToolEnumerator GetEnumerator() { return new ToolEnumerator(List.ToArray()); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The tools of a toolbar, menu or ribbon group (instances), or of the manager (the tools themselves).</summary>
    public class ToolsCollection : ToolsCollectionBase
    {
        internal readonly IToolsOwner Owner;
        readonly UltraToolbarsManager _root;
        internal ToolsCollection(IToolsOwner owner) { Owner = owner; }
        internal ToolsCollection(UltraToolbarsManager root) { _root = root; }

        void Changed() { UltraToolbarsManager m = _root ?? (Owner == null ? null : Owner.ToolbarsManager); if (m != null) m.Invalidate(); }

        void Attach(ToolBase tool)
        {
            if (_root != null) tool.RootManager = _root;
            else tool.OwnerCollection = this;
        }

        public int Add(ToolBase tool) { Attach(tool); List.Add(tool); Changed(); return List.Count - 1; }
        public void AddRange(ToolBase[] tools) { foreach (ToolBase t in tools) { Attach(t); List.Add(t); } Changed(); }
        public void Insert(int index, ToolBase tool) { Attach(tool); List.Insert(index, tool); Changed(); }
        public void Remove(ToolBase tool)
        {
            // the manager's Tools take an instance of one of its tools for the tool itself, as the toolkit does
            if (_root != null && tool != null && !List.Contains(tool)) tool = tool.Root;
            if (!List.Remove(tool)) return;
            if (_root != null) { tool.RootManager = null; _root.RemoveInstances(tool.Key); }
            Changed();
        }
        public void Remove(string key) { int i = IndexOf(key); if (i >= 0) Remove(List[i]); }
        public void RemoveAt(int index) { Remove(List[index]); }
        public void Clear() { foreach (ToolBase t in List.ToArray()) Remove(t); }

        ToolBase Template(string key)
        {
            UltraToolbarsManager m = _root ?? (Owner == null ? null : Owner.ToolbarsManager);
            if (m == null || !m.Tools.Exists(key)) throw new ArgumentException("No tool with the key " + key + " in the manager's Tools.", "key");
            return m.Tools[key];
        }

        /// <summary>Adds an instance of the manager's tool with this key.</summary>
        public ToolBase AddTool(string key) { ToolBase t = Template(key).CreateInstance(); Add(t); return t; }
        public ToolBase InsertTool(int index, string key) { ToolBase t = Template(key).CreateInstance(); Insert(Math.Min(Math.Max(index, 0), List.Count), t); return t; }
        public void AddToolRange(string[] keys) { foreach (string k in keys) AddTool(k); }

        internal void RemoveAllWithKey(string key)
        {
            bool changed = false;
            foreach (ToolBase t in List.ToArray())
            {
                if (string.Equals(t.Key, key, StringComparison.OrdinalIgnoreCase)) { List.Remove(t); changed = true; }
            }
            if (changed) Changed();
        }
    }

    // ---------------------------------------------------------------- toolbars
    public class ToolbarSettings
    {
        public DefaultableBoolean AllowCustomize { get; set; }
        public DefaultableBoolean AllowFloating { get; set; }
        public DefaultableBoolean AllowHiding { get; set; }
        public DefaultableBoolean AllowDockTop { get; set; }
        public DefaultableBoolean AllowDockBottom { get; set; }
        public DefaultableBoolean AllowDockLeft { get; set; }
        public DefaultableBoolean AllowDockRight { get; set; }
        public DefaultableBoolean FillEntireRow { get; set; }
        public DefaultableBoolean ShowCaption { get; set; }
        public GrabHandleStyle GrabHandleStyle { get; set; }
        public UIElementBorderStyle BorderStyleDocked { get; set; }
        public int PaddingTop { get; set; }
        public int PaddingBottom { get; set; }
        public int PaddingLeft { get; set; }
        public int PaddingRight { get; set; }
        public int ToolSpacing { get; set; }
        public Appearance Appearance { get; set; } = new Appearance();
    }

    public class UltraToolbarBase : KeyedSubObjectBase, IToolsOwner
    {
        internal UltraToolbarsManager Manager;
        ToolsCollection _tools;
        public UltraToolbarBase() { }
        public ToolsCollection Tools { get { if (_tools == null) _tools = new ToolsCollection(this); return _tools; } }
        public UltraToolbarsManager ToolbarsManager { get { return Manager; } }
    }

    /// <summary>A toolbar: a tool strip in the dock area of its side (the main menu bar as a menu strip).</summary>
    public class UltraToolbar : UltraToolbarBase
    {
        bool _visible = true;
        DockedPosition _dockedPosition = DockedPosition.Top;
        internal ToolStrip Strip;
        public UltraToolbar() { Settings = new ToolbarSettings(); ShowInToolbarList = true; }
        public UltraToolbar(string key) : this() { Key = key; }
        public int DockedColumn { get; set; }
        public int DockedRow { get; set; }
        public DockedPosition DockedPosition
        {
            get { return _dockedPosition; }
            set { if (_dockedPosition == value) return; _dockedPosition = value; if (Manager != null) { Manager.Invalidate(); Manager.OnToolbarModified(this, ToolbarChangeType.HorizontalDockingChanged); } }
        }
        public Point FloatingLocation { get; set; }
        public Size FloatingSize { get; set; }
        public bool IsMainMenuBar { get; set; }
        /// <summary>The tools of the toolbar (the designer adds them here).</summary>
        public ToolsCollection NonInheritedTools { get { return Tools; } }
        public ToolbarSettings Settings { get; private set; }
        public bool ShowInToolbarList { get; set; }
        public PopupMenuTool TearawayToolOwner { get; internal set; }
        public string Text { get; set; }
        public int Height { get { return Strip != null && Strip.Visible ? Strip.Height : 0; } }
        public bool Visible
        {
            get { return _visible; }
            set { if (_visible == value) return; _visible = value; if (Manager != null) { Manager.Invalidate(); Manager.OnToolbarModified(this, ToolbarChangeType.VisibleChanged); } }
        }
    }

    public class ToolbarsCollection : KeyedSubObjectsCollectionBase
    {
        readonly UltraToolbarsManager _manager;
        internal ToolbarsCollection(UltraToolbarsManager manager) { _manager = manager; }
        public UltraToolbar this[int index] { get { return (UltraToolbar)List[index]; } }
        public UltraToolbar this[string key] { get { return (UltraToolbar)GetItem(key); } }
        public UltraToolbar Add(UltraToolbar toolbar) { toolbar.Manager = _manager; List.Add(toolbar); _manager.Invalidate(); return toolbar; }
        public UltraToolbar AddToolbar(string key) { return Add(new UltraToolbar(key)); }
        public void AddRange(UltraToolbar[] toolbars) { foreach (UltraToolbar t in toolbars) { t.Manager = _manager; List.Add(t); } _manager.Invalidate(); }
        public void Remove(UltraToolbar toolbar) { if (List.Remove(toolbar)) { toolbar.Manager = null; if (toolbar.Strip != null) { toolbar.Strip.Dispose(); toolbar.Strip = null; } _manager.Invalidate(); } }
        public void Remove(string key) { int i = IndexOf(key); if (i >= 0) Remove(this[i]); }
        public void RemoveAt(int index) { Remove(this[index]); }
        public void Clear() { foreach (UltraToolbar t in List.ToArray()) Remove(t); }
        public class ToolbarEnumerator : SubObjectEnumerator<UltraToolbar> { internal ToolbarEnumerator(IEnumerable<UltraToolbar> items) : base(items) { } }
        public new ToolbarEnumerator GetEnumerator() { return new ToolbarEnumerator(Typed<UltraToolbar>()); }
    }

    // ---------------------------------------------------------------- ribbon
    /// <summary>A group of tools of a ribbon tab: a section of the tab's menu.</summary>
    public class RibbonGroup : KeyedSubObjectBase, IToolsOwner
    {
        internal RibbonTab Tab;
        ToolsCollection _tools;
        string _caption;
        public RibbonGroup() { Visible = true; }
        public RibbonGroup(string key) : this() { Key = key; }
        public RibbonGroup(string key, string caption) : this(key) { _caption = caption; }
        public string Caption { get { return _caption ?? ""; } set { _caption = value; Invalidate(); } }
        public RibbonGroupLayoutAlignment LayoutAlignment { get; set; }
        public RibbonGroupToolLayoutDirection LayoutDirection { get; set; }
        public bool Visible { get; set; }
        public ToolsCollection Tools { get { if (_tools == null) _tools = new ToolsCollection(this); return _tools; } }
        public RibbonTab Ribbontab { get { return Tab; } }
        public UltraToolbarsManager ToolbarsManager { get { return Tab == null || Tab.Ribbon == null ? null : Tab.Ribbon.Manager; } }
        void Invalidate() { UltraToolbarsManager m = ToolbarsManager; if (m != null) m.Invalidate(); }
    }

    public class RibbonGroupCollection : KeyedSubObjectsCollectionBase
    {
        readonly RibbonTab _tab;
        internal RibbonGroupCollection(RibbonTab tab) { _tab = tab; }
        void Changed() { UltraToolbarsManager m = _tab.Ribbon == null ? null : _tab.Ribbon.Manager; if (m != null) m.Invalidate(); }
        public RibbonGroup this[int index] { get { return (RibbonGroup)List[index]; } }
        public RibbonGroup this[string key] { get { return (RibbonGroup)GetItem(key); } }
        public RibbonGroup Add(RibbonGroup group) { group.Tab = _tab; List.Add(group); Changed(); return group; }
        public RibbonGroup Add(string key) { return Add(new RibbonGroup(key)); }
        public RibbonGroup Add(string key, string caption) { return Add(new RibbonGroup(key, caption)); }
        public void AddRange(RibbonGroup[] groups) { foreach (RibbonGroup g in groups) { g.Tab = _tab; List.Add(g); } Changed(); }
        public RibbonGroup Insert(int index, string key) { RibbonGroup g = new RibbonGroup(key) { Tab = _tab }; List.Insert(Math.Min(Math.Max(index, 0), List.Count), g); Changed(); return g; }
        public void Remove(RibbonGroup group) { if (List.Remove(group)) { group.Tab = null; Changed(); } }
        public void Remove(string key) { int i = IndexOf(key); if (i >= 0) Remove(this[i]); }
        public void RemoveAt(int index) { Remove(this[index]); }
        public void Clear() { foreach (RibbonGroup g in List.ToArray()) Remove(g); }
        public new SubObjectEnumerator<RibbonGroup> GetEnumerator() { return new SubObjectEnumerator<RibbonGroup>(Typed<RibbonGroup>()); }
    }

    /// <summary>A tab of the ribbon: shown as a menu of the menu strip.</summary>
    public class RibbonTab : KeyedSubObjectBase
    {
        internal Ribbon Ribbon;
        string _caption;
        bool _visible = true;
        public RibbonTab() { Groups = new RibbonGroupCollection(this); }
        public RibbonTab(string key) : this() { Key = key; }
        public RibbonTab(string key, string caption) : this(key) { _caption = caption; }
        public string Caption { get { return _caption ?? ""; } set { _caption = value; if (Ribbon != null) Ribbon.Invalidate(); } }
        public RibbonGroupCollection Groups { get; private set; }
        public bool Visible { get { return _visible; } set { _visible = value; if (Ribbon != null) Ribbon.Invalidate(); } }
        public ContextualTabGroup ContextualTabGroup { get; set; }
        public int Index { get { return Ribbon == null ? -1 : Ribbon.Tabs.IndexOf(this); } }
        internal bool VisibleResolved { get { return _visible && (ContextualTabGroup == null || ContextualTabGroup.Visible); } }
    }

    public class RibbonTabCollection : KeyedSubObjectsCollectionBase
    {
        readonly Ribbon _ribbon;
        internal RibbonTabCollection(Ribbon ribbon) { _ribbon = ribbon; }
        public RibbonTab this[int index] { get { return (RibbonTab)List[index]; } }
        public RibbonTab this[string key] { get { return (RibbonTab)GetItem(key); } }
        public RibbonTab Add(RibbonTab tab) { tab.Ribbon = _ribbon; List.Add(tab); _ribbon.Invalidate(); return tab; }
        public RibbonTab Add(string key) { return Add(new RibbonTab(key)); }
        public RibbonTab Add(string key, string caption) { return Add(new RibbonTab(key, caption)); }
        public void AddRange(RibbonTab[] tabs) { foreach (RibbonTab t in tabs) { t.Ribbon = _ribbon; List.Add(t); } _ribbon.Invalidate(); }
        public RibbonTab Insert(int index, string key) { RibbonTab t = new RibbonTab(key) { Ribbon = _ribbon }; List.Insert(Math.Min(Math.Max(index, 0), List.Count), t); _ribbon.Invalidate(); return t; }
        public void Remove(RibbonTab tab) { if (List.Remove(tab)) { tab.Ribbon = null; _ribbon.Invalidate(); } }
        public void Remove(string key) { int i = IndexOf(key); if (i >= 0) Remove(this[i]); }
        public void RemoveAt(int index) { Remove(this[index]); }
        public void Clear() { foreach (RibbonTab t in List.ToArray()) Remove(t); }
        public new SubObjectEnumerator<RibbonTab> GetEnumerator() { return new SubObjectEnumerator<RibbonTab>(Typed<RibbonTab>()); }
    }

    /// <summary>Tabs of the ribbon that show only while their group is visible.</summary>
    public class ContextualTabGroup : KeyedSubObjectBase
    {
        internal Ribbon Ribbon;
        bool _visible;
        public ContextualTabGroup() { Tabs = new List<RibbonTab>(); }
        public ContextualTabGroup(string key) : this() { Key = key; }
        public ContextualTabGroup(string key, string caption) : this(key) { Caption = caption; }
        public string Caption { get; set; }
        public Color BaseColor { get; set; }
        public List<RibbonTab> Tabs { get; private set; }
        public bool Visible { get { return _visible; } set { if (_visible == value) return; _visible = value; if (Ribbon != null) Ribbon.Invalidate(); } }
    }

    public class ContextualTabGroupCollection : KeyedSubObjectsCollectionBase
    {
        readonly Ribbon _ribbon;
        internal ContextualTabGroupCollection(Ribbon ribbon) { _ribbon = ribbon; }
        public ContextualTabGroup this[int index] { get { return (ContextualTabGroup)List[index]; } }
        public ContextualTabGroup this[string key] { get { return (ContextualTabGroup)GetItem(key); } }
        public ContextualTabGroup Add(ContextualTabGroup g) { g.Ribbon = _ribbon; List.Add(g); _ribbon.Invalidate(); return g; }
        public ContextualTabGroup Add(string key) { return Add(new ContextualTabGroup(key)); }
        public ContextualTabGroup Add(string key, string caption) { return Add(new ContextualTabGroup(key, caption)); }
        public void AddRange(ContextualTabGroup[] groups) { foreach (ContextualTabGroup g in groups) Add(g); }
    }

    /// <summary>The items of the application menu.</summary>
    public class NavigationMenu : UltraToolbarBase
    {
        ToolBase _activeContentTool;
        internal ApplicationMenu2010 Menu;
        /// <summary>The page shown: set while the menu is open (Ctrl+P's print page), the page opens beside it.</summary>
        public ToolBase ActiveContentTool { get { return _activeContentTool; } set { _activeContentTool = value; if (Menu != null) Menu.ShowPage(value); } }
    }

    /// <summary>The application (File) menu of the ribbon: the first menu of the menu strip.</summary>
    public class ApplicationMenu2010
    {
        readonly Ribbon _ribbon;
        internal ToolStripMenuItem Item;
        internal ApplicationMenu2010(Ribbon ribbon) { _ribbon = ribbon; NavigationMenu = new NavigationMenu { Menu = this }; }
        public NavigationMenu NavigationMenu { get; private set; }
        public string Caption { get; set; }
        public void DropDown() { if (Item != null && Item.Owner != null && Item.Owner.Visible) Item.ShowDropDown(); }
        internal void ShowPage(ToolBase tool)
        {
            if (Item == null || tool == null || !Item.DropDown.Visible) return;
            foreach (ToolStripDropDownItem i in Item.DropDownItems.OfType<ToolStripDropDownItem>())
                if (i.Tag is ToolBase && ((ToolBase)i.Tag).Key == tool.Key && i.Available) { i.ShowDropDown(); return; }
        }
        /// <summary>Closes the menu as a click on an item of the open page does: hidden only, the menu bar took the next click to end its menu mode.</summary>
        public void CloseUp() { foreach (PopupControlContainerTool t in NavigationMenu.Tools.OfType<PopupControlContainerTool>()) t.ClosePopup(); if (Item != null) Item.HideDropDown(); }
    }

    /// <summary>Where the quick access toolbar stands: over the ribbon (on the caption) or under it.</summary>
    public enum QuickAccessToolbarLocation { AboveRibbon, BelowRibbon }

    /// <summary>The quick access toolbar: its tools are shown at the start of the ribbon's menu strip.</summary>
    public class QuickAccessToolbar : UltraToolbarBase
    {
        /// <summary>Shown in the menu strip under the caption, so below the ribbon unless set otherwise.</summary>
        public QuickAccessToolbarLocation Location { get; set; } = QuickAccessToolbarLocation.BelowRibbon;
    }

    /// <summary>The ribbon: tabs of groups of tools, an application menu and a quick access toolbar.</summary>
    public class Ribbon
    {
        internal readonly UltraToolbarsManager Manager;
        bool _visible;
        RibbonTab _selectedTab;
        internal Ribbon(UltraToolbarsManager manager)
        {
            Manager = manager;
            Tabs = new RibbonTabCollection(this);
            ContextualTabGroups = new ContextualTabGroupCollection(this);
            ApplicationMenu2010 = new ApplicationMenu2010(this);
            ApplicationMenu2010.NavigationMenu.Manager = manager;
            QuickAccessToolbar = new QuickAccessToolbar { Manager = manager };
        }
        internal void Invalidate() { Manager.Invalidate(); }
        public RibbonTabCollection Tabs { get; private set; }
        public ContextualTabGroupCollection ContextualTabGroups { get; private set; }
        public ApplicationMenu2010 ApplicationMenu2010 { get; private set; }
        public QuickAccessToolbar QuickAccessToolbar { get; private set; }
        public string Caption { get; set; }
        public bool Visible { get { return _visible; } set { _visible = value; Invalidate(); } }

        /// <summary>The selected tab; selecting one opens its menu when the ribbon is shown.</summary>
        public RibbonTab SelectedTab
        {
            get
            {
                if (_selectedTab != null && _selectedTab.Ribbon == this && _selectedTab.VisibleResolved) return _selectedTab;
                foreach (RibbonTab t in Tabs) if (t.VisibleResolved) return t;
                return null;
            }
            set
            {
                if (value == _selectedTab) return;
                BeforeRibbonTabSelectedEventArgs e = new BeforeRibbonTabSelectedEventArgs(value);
                Manager.OnBeforeRibbonTabSelected(e);
                if (e.Cancel) return;
                _selectedTab = value;
                Manager.ShowSelectedTab();
            }
        }
    }

    // ---------------------------------------------------------------- the dock area
    /// <summary>The band of a form's side that shows the toolbars of a manager docked there.</summary>
    public class UltraToolbarsDockArea : Panel
    {
        UltraToolbarsManager _manager;
        DockedPosition _position = DockedPosition.Top;
        public UltraToolbarsDockArea() { }
        public UltraToolbarsDockArea(UltraToolbarsManager manager, DockedPosition position) { DockedPosition = position; ToolbarsManager = manager; }

        public DockedPosition DockedPosition
        {
            get { return _position; }
            set
            {
                _position = value;
                switch (value)
                {
                    case DockedPosition.Top: Dock = DockStyle.Top; break;
                    case DockedPosition.Bottom: Dock = DockStyle.Bottom; break;
                    case DockedPosition.Left: Dock = DockStyle.Left; break;
                    case DockedPosition.Right: Dock = DockStyle.Right; break;
                }
                if (_manager != null) _manager.Invalidate();
            }
        }

        public UltraToolbarsManager ToolbarsManager
        {
            get { return _manager; }
            set
            {
                if (_manager == value) return;
                if (_manager != null) _manager.DockAreas.Remove(this);
                _manager = value;
                if (_manager != null) { _manager.DockAreas.Add(this); _manager.Invalidate(); }
            }
        }

        bool Horizontal { get { return _position == DockedPosition.Top || _position == DockedPosition.Bottom; } }

        /// <summary>Shows the given strips, first on top (or left), and sizes the area to them.</summary>
        internal void Show(IList<ToolStrip> strips)
        {
            SuspendLayout();
            foreach (Control c in Controls.Cast<Control>().ToArray())
                if (!strips.Contains(c as ToolStrip)) Controls.Remove(c);
            // the first strip goes to the back of the z-order, so it docks first (outermost)
            for (int i = 0; i < strips.Count; i++)
            {
                ToolStrip s = strips[i];
                s.Dock = Horizontal ? DockStyle.Top : DockStyle.Left;
                if (!Horizontal) s.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
                if (s.Parent != this) Controls.Add(s);
                s.BringToFront();
            }
            ResumeLayout(true);
            FitSize();
            // an empty area takes no room (Mono makes a window of no size a pixel wide); it is hidden
            // only once its window is made and shown, since the manager builds its strips when the first
            // area's is made, and Mono maps a new window after its creation message by the style it was made with
            if (Created) Visible = strips.Count > 0 && _manager.Visible;
        }

        internal void FitSize()
        {
            int extent = 0;
            foreach (Control c in Controls)
                if (c.Visible) extent += Horizontal ? c.Height : c.Width;
            if (Horizontal) Height = extent; else Width = extent;
        }

        protected override void OnLayout(LayoutEventArgs levent) { base.OnLayout(levent); }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            if (Controls.Count == 0) Visible = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _manager != null) _manager.DockAreas.Remove(this);
            base.Dispose(disposing);
        }
    }

    // ---------------------------------------------------------------- the manager
    /// <summary>Holds the tools, toolbars and ribbon of a form and shows them in its dock areas.</summary>
    public class ToolbarsManagerBase : Component
    {
        public ToolsCollection Tools { get; protected set; }
        public ToolbarsCollection Toolbars { get; protected set; }
        public ToolbarStyle Style { get; set; }
    }

    public class UltraToolbarsManager : ToolbarsManagerBase, ISupportInitialize, IToolsOwner
    {
        internal readonly List<UltraToolbarsDockArea> DockAreas = new List<UltraToolbarsDockArea>();
        int _updateLevel;
        bool _dirty, _pending;
        Control _container;
        MenuStrip _ribbonStrip;
        bool _visible = true;

        public UltraToolbarsManager() { Init(); }
        public UltraToolbarsManager(IContainer container) { Init(); if (container != null) container.Add(this); }
        void Init()
        {
            Tools = new ToolsCollection(this);
            Toolbars = new ToolbarsCollection(this);
            Ribbon = new Ribbon(this);
            ToolbarSettings = new ToolbarSettings();
            Appearance = new Appearance();
            ShowFullMenusDelay = 500;
        }

        public Ribbon Ribbon { get; private set; }
        public ToolbarSettings ToolbarSettings { get; private set; }
        public Appearance Appearance { get; set; } = new Appearance();
        UltraToolbarsManager IToolsOwner.ToolbarsManager { get { return this; } }

        public DefaultableBoolean AlwaysShowMenusExpanded { get; set; }
        public IUIElementCreationFilter CreationFilter { get; set; }
        public Cursor Cursor { get; set; }
        public int DesignerFlags { get; set; }
        public Type DockWithinContainerBaseType { get; set; }
        public FormDisplayStyle FormDisplayStyle { get; set; }
        public ImageList ImageListSmall { get; set; }
        public ImageList ImageListLarge { get; set; }
        public Color ImageTransparentColor { get; set; }
        public bool LockToolbars { get; set; }
        public RuntimeCustomizationOptions RuntimeCustomizationOptions { get; set; }
        public int ShowFullMenusDelay { get; set; }
        public bool ShowQuickCustomizeButton { get; set; }
        public bool ShowShortcutsInToolTips { get; set; }
        public DefaultableBoolean UseFlatMode { get; set; }
        public DefaultableBoolean UseOsThemes { get; set; }

        /// <summary>Shows or hides all dock areas of the manager.</summary>
        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; foreach (UltraToolbarsDockArea a in DockAreas) a.Visible = value; }
        }

        /// <summary>The form or control whose sides the toolbars dock to.</summary>
        public Control DockWithinContainer
        {
            get { return _container; }
            set { _container = value; Invalidate(); }
        }

        public event ToolClickEventHandler ToolClick;
        public event ToolEventHandler ToolValueChanged;
        public event ToolEventHandler AfterToolDeactivate;
        public event CancelableToolEventHandler BeforeToolActivate;
        public event BeforeToolDropdownEventHandler BeforeToolDropdown;
        public event ToolDropdownEventHandler AfterToolDropdown;
        public event ToolDropdownEventHandler AfterToolCloseup;
        public event ToolKeyEventHandler ToolKeyDown;
        public event ToolKeyEventHandler ToolKeyUp;
        public event ToolbarModifiedEventHandler ToolbarModified;
        public event TearawayToolbarCreatedEventHandler TearawayToolbarCreated;
        public event QuickAccessToolbarModifiedEventHandler QuickAccessToolbarModified;
        public event BeforeShortcutKeyProcessedEventHandler BeforeShortcutKeyProcessed;
        public event BeforeRibbonTabSelectedEventHandler BeforeRibbonTabSelected;
        public event BeforeApplicationMenu2010DisplayedEventHandler BeforeApplicationMenu2010Displayed;
        public event BeforeApplicationMenu2010ClosedEventHandler BeforeApplicationMenu2010Closed;
        public event EventHandler AfterApplicationMenu2010Closed;
        public event BeforeDisplayCustomizeDialogEventHandler BeforeDisplayCustomizeDialog;

        internal void OnToolClick(ToolClickEventArgs e) { if (ToolClick != null) ToolClick(this, e); }
        internal void OnToolValueChanged(ToolBase tool) { if (ToolValueChanged != null) ToolValueChanged(this, new ToolEventArgs(tool)); }
        internal bool OnBeforeToolDropdown(ToolBase tool)
        {
            BeforeToolDropdownEventArgs e = new BeforeToolDropdownEventArgs(tool);
            if (BeforeToolDropdown != null) BeforeToolDropdown(this, e);
            return !e.Cancel;
        }
        internal void OnAfterToolDropdown(ToolBase tool) { if (AfterToolDropdown != null) AfterToolDropdown(this, new ToolDropdownEventArgs(tool)); }
        internal void OnAfterToolCloseup(ToolBase tool) { if (AfterToolCloseup != null) AfterToolCloseup(this, new ToolDropdownEventArgs(tool)); }
        internal void OnToolbarModified(UltraToolbar toolbar, ToolbarChangeType type) { if (ToolbarModified != null) ToolbarModified(this, new ToolbarModifiedEventArgs(toolbar, type)); }
        internal void OnBeforeRibbonTabSelected(BeforeRibbonTabSelectedEventArgs e) { if (BeforeRibbonTabSelected != null) BeforeRibbonTabSelected(this, e); }

        internal static void HookKeys(Control c, ToolBase tool)
        {
            c.KeyDown += delegate (object s, KeyEventArgs k)
            {
                UltraToolbarsManager m = tool.ToolbarsManager;
                if (m == null || m.ToolKeyDown == null) return;
                ToolKeyEventArgs e = new ToolKeyEventArgs(tool, k.KeyData);
                m.ToolKeyDown(m, e);
                if (e.Handled) { k.Handled = true; k.SuppressKeyPress = true; }
            };
            c.KeyUp += delegate (object s, KeyEventArgs k)
            {
                UltraToolbarsManager m = tool.ToolbarsManager;
                if (m == null || m.ToolKeyUp == null) return;
                ToolKeyEventArgs e = new ToolKeyEventArgs(tool, k.KeyData);
                m.ToolKeyUp(m, e);
                if (e.Handled) k.Handled = true;
            };
            c.Enter += delegate
            {
                UltraToolbarsManager m = tool.ToolbarsManager;
                if (m != null && m.BeforeToolActivate != null) m.BeforeToolActivate(m, new CancelableToolEventArgs(tool));
            };
            c.Leave += delegate
            {
                UltraToolbarsManager m = tool.ToolbarsManager;
                if (m != null && m.AfterToolDeactivate != null) m.AfterToolDeactivate(m, new ToolEventArgs(tool));
            };
        }

        public void BeginInit() { _updateLevel++; }
        public void EndInit() { EndUpdate(); }
        public void BeginUpdate() { _updateLevel++; }
        public void EndUpdate()
        {
            if (_updateLevel > 0) _updateLevel--;
            if (_updateLevel == 0 && _dirty) Invalidate();
        }

        /// <summary>Asks for the shown strips to be built anew (once, after the current message).</summary>
        internal void Invalidate()
        {
            _dirty = true;
            if (_updateLevel > 0 || _pending) return;
            Control host = DockAreas.FirstOrDefault(a => a.IsHandleCreated) ?? (_container != null && _container.IsHandleCreated ? _container : null);
            if (host != null)
            {
                _pending = true;
                host.BeginInvoke((MethodInvoker)delegate { _pending = false; if (_dirty && _updateLevel == 0 && !host.IsDisposed) Rebuild(); });
                return;
            }
            // no window yet: build once when the first one gets its handle
            Control later = (Control)DockAreas.FirstOrDefault() ?? _container;
            if (later == null) return;
            _pending = true;
            EventHandler handler = null;
            handler = delegate
            {
                later.HandleCreated -= handler;
                _pending = false;
                if (_dirty && _updateLevel == 0) Rebuild();
            };
            later.HandleCreated += handler;
        }

        internal Control FindControl(string name)
        {
            Control root = _container;
            if (root == null && DockAreas.Count > 0) root = DockAreas[0].Parent;
            if (root == null) return null;
            Control[] found = root.Controls.Find(name, true);
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>Updates the items of every instance of the tool with this key.</summary>
        internal void UpdateToolItems(string key)
        {
            foreach (ToolBase t in AllInstances())
                if (string.Equals(t.Key, key, StringComparison.OrdinalIgnoreCase)) t.UpdateItems();
        }

        internal void RemoveInstances(string key)
        {
            foreach (UltraToolbar tb in Toolbars) tb.Tools.RemoveAllWithKey(key);
            foreach (RibbonTab tab in Ribbon.Tabs) foreach (RibbonGroup g in tab.Groups) g.Tools.RemoveAllWithKey(key);
            foreach (ToolBase t in Tools) { PopupMenuTool p = t as PopupMenuTool; if (p != null) p.Tools.RemoveAllWithKey(key); }
            Ribbon.QuickAccessToolbar.Tools.RemoveAllWithKey(key);
            Ribbon.ApplicationMenu2010.NavigationMenu.Tools.RemoveAllWithKey(key);
        }

        IEnumerable<ToolBase> AllInstances()
        {
            foreach (ToolBase t in Tools)
            {
                yield return t;
                PopupMenuTool p = t as PopupMenuTool;
                if (p != null) foreach (ToolBase c in p.Tools) yield return c;
            }
            foreach (UltraToolbar tb in Toolbars) foreach (ToolBase t in tb.Tools) yield return t;
            foreach (RibbonTab tab in Ribbon.Tabs) foreach (RibbonGroup g in tab.Groups) foreach (ToolBase t in g.Tools) yield return t;
            foreach (ToolBase t in Ribbon.QuickAccessToolbar.Tools) yield return t;
            foreach (ToolBase t in Ribbon.ApplicationMenu2010.NavigationMenu.Tools) yield return t;
        }

        /// <summary>Adds the items of tools to a strip or menu; a tool that begins a group gets a separator.</summary>
        internal static void AddToolItems(ToolStripItemCollection items, ToolsCollection tools, bool inMenu)
        {
            foreach (ToolBase t in tools)
            {
                if (t.InstanceProps.IsFirstInGroup && items.Count > 0) items.Add(new ToolStripSeparator());
                items.Add(t.MakeItem(inMenu));
            }
        }

        void EnsureDockArea()
        {
            if (DockAreas.Count > 0 || _container == null) return;
            UltraToolbarsDockArea top = new UltraToolbarsDockArea();
            top.Name = "_" + (_container.Name ?? "") + "_Toolbars_Dock_Area_Top";
            top.DockedPosition = DockedPosition.Top;
            _container.Controls.Add(top);
            top.ToolbarsManager = this;
        }

        /// <summary>Builds the ribbon's menu strip and a tool strip per toolbar and puts them in the dock areas.</summary>
        internal void Rebuild()
        {
            // a menu of the ribbon or a drop-down of a toolbar that is open is left as it is: its item, cleared under it,
            // leaves Mono's menu with no owner strip, whose paint throws; the rebuild waits until it closes
            if (new[] { _ribbonStrip }.Concat(Toolbars.Cast<UltraToolbar>().Select(t => t.Strip)).Any(o => o != null && o.Items.OfType<ToolStripDropDownItem>().Any(i => i.DropDown.Visible))) return;
            _dirty = false;
            EnsureDockArea();
            if (DockAreas.Count == 0) return;
            Dictionary<DockedPosition, List<ToolStrip>> strips = new Dictionary<DockedPosition, List<ToolStrip>>();
            foreach (DockedPosition p in Enum.GetValues(typeof(DockedPosition))) strips[p] = new List<ToolStrip>();

            if (Ribbon.Visible)
            {
                BuildRibbonStrip();
                strips[DockedPosition.Top].Add(_ribbonStrip);
            }
            else if (_ribbonStrip != null) { _ribbonStrip.Dispose(); _ribbonStrip = null; }

            foreach (UltraToolbar tb in Toolbars.Cast<UltraToolbar>().OrderBy(t => t.DockedRow).ThenBy(t => t.DockedColumn))
            {
                if (tb.Strip == null && tb.IsMainMenuBar)
                {
                    // a main menu bar wraps the tools that do not fit onto further rows (Mono gives a menu strip no
                    // overflow button); its dock area follows the rows it takes, once the layout that sized it is done
                    tb.Strip = new MenuStrip { LayoutStyle = ToolStripLayoutStyle.Flow };
                    tb.Strip.SizeChanged += (o, e) => { UltraToolbarsDockArea a = ((Control)o).Parent as UltraToolbarsDockArea; if (a != null && a.IsHandleCreated) a.BeginInvoke(new MethodInvoker(delegate { if (a.Visible) a.FitSize(); })); };
                }
                if (tb.Strip == null) tb.Strip = new ToolStrip();
                ToolStrip s = tb.Strip;
                s.SuspendLayout();
                ClearItems(s.Items);
                s.Text = tb.Text;
                s.GripStyle = LockToolbars || tb.Settings.GrabHandleStyle == GrabHandleStyle.None || tb.Settings.GrabHandleStyle == GrabHandleStyle.Hidden ? ToolStripGripStyle.Hidden : ToolStripGripStyle.Visible;
                AddToolItems(s.Items, tb.Tools, false);
                foreach (ToolStripDropDownItem i in s.Items.OfType<ToolStripDropDownItem>()) i.DropDownClosed += delegate { if (_dirty) Invalidate(); };
                s.Visible = tb.Visible;
                s.ResumeLayout();
                strips[tb.DockedPosition == DockedPosition.Floating ? DockedPosition.Top : tb.DockedPosition].Add(s);
            }

            foreach (UltraToolbarsDockArea a in DockAreas.ToArray())
            {
                UltraToolbarsDockArea first = DockAreas.FirstOrDefault(d => d.DockedPosition == a.DockedPosition);
                a.Show(first == a ? strips[a.DockedPosition] : new List<ToolStrip>());
            }
            // strips of a side without a dock area go to the first area
            foreach (DockedPosition p in strips.Keys.ToArray())
            {
                if (strips[p].Count == 0 || DockAreas.Any(d => d.DockedPosition == p)) continue;
                UltraToolbarsDockArea a = DockAreas.FirstOrDefault(d => d.DockedPosition == DockedPosition.Top) ?? DockAreas[0];
                List<ToolStrip> all = a.Controls.OfType<ToolStrip>().Reverse().ToList();
                all.AddRange(strips[p]);
                a.Show(all);
            }
        }

        static void ClearItems(ToolStripItemCollection items)
        {
            ToolStripItem[] old = items.Cast<ToolStripItem>().ToArray();
            items.Clear();
            foreach (ToolStripItem i in old)
            {
                if (i is ToolStripControlHost) ((ToolStripControlHost)i).Control.Parent = null;
                // Mono disposes no drop-down with its item: the tools filled into it are cleared here, else
                // their hosted boxes are finalized after the window and lay out a drop-down with freed fonts
                ToolStripDropDownItem d = i as ToolStripDropDownItem;
                if (d != null && !(i.Tag is ControlContainerTool)) ClearItems(d.DropDownItems);
                i.Dispose();
            }
        }

        void BuildRibbonStrip()
        {
            if (_ribbonStrip == null) { _ribbonStrip = new MenuStrip(); _ribbonStrip.Name = "RibbonMenuStrip"; }
            MenuStrip s = _ribbonStrip;
            s.SuspendLayout();
            ClearItems(s.Items);
            ApplicationMenu2010 app = Ribbon.ApplicationMenu2010;
            if (app.NavigationMenu.Tools.Count > 0)
            {
                ToolStripMenuItem appItem = new ToolStripMenuItem(string.IsNullOrEmpty(app.Caption) ? "File" : app.Caption);
                appItem.DropDownItems.Add(new ToolStripMenuItem(" "));
                appItem.DropDownOpening += delegate
                {
                    BeforeApplicationMenu2010DisplayedEventArgs e = new BeforeApplicationMenu2010DisplayedEventArgs();
                    if (BeforeApplicationMenu2010Displayed != null) BeforeApplicationMenu2010Displayed(this, e);
                    ClearItems(appItem.DropDownItems);
                    if (!e.Cancel) AddToolItems(appItem.DropDownItems, app.NavigationMenu.Tools, true);
                };
                appItem.DropDownClosed += delegate
                {
                    if (BeforeApplicationMenu2010Closed != null) BeforeApplicationMenu2010Closed(this, new BeforeApplicationMenu2010ClosedEventArgs());
                    if (AfterApplicationMenu2010Closed != null) AfterApplicationMenu2010Closed(this, EventArgs.Empty);
                };
                app.Item = appItem;
                s.Items.Add(appItem);
            }
            foreach (RibbonTab tab in Ribbon.Tabs)
            {
                if (!tab.VisibleResolved) continue;
                RibbonTab theTab = tab;
                ToolStripMenuItem tabItem = new ToolStripMenuItem(tab.Caption) { Tag = tab };
                tabItem.DropDownItems.Add(new ToolStripMenuItem(" "));
                tabItem.DropDownOpening += delegate
                {
                    if (Ribbon.SelectedTab != theTab)
                    {
                        BeforeRibbonTabSelectedEventArgs e = new BeforeRibbonTabSelectedEventArgs(theTab);
                        OnBeforeRibbonTabSelected(e);
                    }
                    ClearItems(tabItem.DropDownItems);
                    // a group with a caption is a sub-menu of the tab: all groups in one drop-down are taller than the screen
                    foreach (RibbonGroup g in theTab.Groups)
                    {
                        if (!g.Visible || g.Tools.Count == 0) continue;
                        ToolStripItemCollection items = tabItem.DropDownItems;
                        if (!string.IsNullOrEmpty(g.Caption)) items = ((ToolStripMenuItem)items[items.Add(new ToolStripMenuItem(g.Caption))]).DropDownItems;
                        else if (items.Count > 0) items.Add(new ToolStripSeparator());
                        AddToolItems(items, g.Tools, true);
                    }
                };
                s.Items.Add(tabItem);
            }
            if (Ribbon.QuickAccessToolbar.Tools.Count > 0)
            {
                // a menu strip has no overflow: what does not fit is left out (Mono lays out an item that comes
                // back from the unshown overflow where the overflow put it, over the menu titles)
                s.Items.Add(new ToolStripSeparator { Overflow = ToolStripItemOverflow.Never });
                foreach (ToolBase t in Ribbon.QuickAccessToolbar.Tools)
                {
                    ToolStripItem item = t.MakeItem(false);
                    item.Overflow = ToolStripItemOverflow.Never;
                    item.DisplayStyle = t.SmallImage != null ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.Text;
                    s.Items.Add(item);
                }
            }
            foreach (ToolStripDropDownItem i in s.Items.OfType<ToolStripDropDownItem>()) i.DropDownClosed += delegate { if (_dirty) Invalidate(); };
            s.ResumeLayout();
        }

        /// <summary>Opens the menu of the selected ribbon tab.</summary>
        internal void ShowSelectedTab()
        {
            if (_ribbonStrip == null || !_ribbonStrip.Visible) return;
            foreach (ToolStripItem i in _ribbonStrip.Items)
            {
                if (i.Tag == Ribbon.SelectedTab) { i.Select(); break; }
            }
        }

        /// <summary>The height (or width) of the dock area of a side.</summary>
        public int GetDockHeight(DockedPosition position)
        {
            if (_dirty && _updateLevel == 0) Rebuild();
            UltraToolbarsDockArea a = DockAreas.FirstOrDefault(d => d.DockedPosition == position);
            if (a == null) return 0;
            a.FitSize();
            return position == DockedPosition.Left || position == DockedPosition.Right ? a.Width : a.Height;
        }

        /// <summary>Shows a dialog that shows or hides the toolbars.</summary>
        public void Customize()
        {
            BeforeDisplayCustomizeDialogEventArgs e = new BeforeDisplayCustomizeDialogEventArgs();
            if (BeforeDisplayCustomizeDialog != null) BeforeDisplayCustomizeDialog(this, e);
            if (e.Cancel) return;
            using (Form f = new Form())
            {
                f.Text = "Customize";
                f.FormBorderStyle = FormBorderStyle.FixedDialog;
                f.StartPosition = FormStartPosition.CenterParent;
                f.ClientSize = new Size(260, 260);
                f.MinimizeBox = f.MaximizeBox = false;
                CheckedListBox list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
                List<UltraToolbar> shown = Toolbars.Cast<UltraToolbar>().Where(t => t.ShowInToolbarList).ToList();
                foreach (UltraToolbar t in shown) list.Items.Add(string.IsNullOrEmpty(t.Text) ? t.Key : t.Text, t.Visible);
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                f.Controls.Add(list);
                f.Controls.Add(ok);
                f.AcceptButton = ok;
                if (f.ShowDialog(_container == null ? null : _container.FindForm()) != DialogResult.OK) return;
                for (int i = 0; i < shown.Count; i++) shown[i].Visible = list.GetItemChecked(i);
            }
        }

        // 4: the tools (kind, key, caption, a serializable tag, shown or hidden, a menu's tools) come first, as the
        // library's layout carries them, so another manager that loads it has the tools; 3: the same without shown
        // or hidden; 2: without tags either; 1: the arrangement only.
        const int LayoutVersion = 5;

        /// <summary>Writes the layout: toolbars (visible, place, tools), ribbon tabs and groups with their tools, quick access tools.</summary>
        public void SaveAsBinary(Stream stream) { SaveAsBinary(stream, true); }
        public void SaveAsBinary(Stream stream, bool saveUserCustomizations)
        {
            BinaryWriter w = new BinaryWriter(stream);
            w.Write(LayoutVersion);
            w.Write(Tools.Count);
            foreach (ToolBase t in Tools) { w.Write(t.GetType().FullName); w.Write(t.Key); w.Write(t.SharedProps.Caption ?? ""); WriteTag(w, t.Tag); w.Write(t.SharedProps.Visible); }
            foreach (ToolBase t in Tools) { PopupMenuTool menu = t as PopupMenuTool; w.Write(menu != null); if (menu != null) WriteTools(w, menu.Tools); }
            w.Write(Toolbars.Count);
            foreach (UltraToolbar tb in Toolbars)
            {
                w.Write(tb.Key ?? ""); w.Write(tb.Text ?? ""); w.Write(tb.Visible); w.Write((int)tb.DockedPosition);
                w.Write(tb.DockedRow); w.Write(tb.DockedColumn); w.Write(tb.IsMainMenuBar);
                WriteTools(w, tb.Tools);
            }
            w.Write(Ribbon.Tabs.Count);
            foreach (RibbonTab tab in Ribbon.Tabs)
            {
                w.Write(tab.Key ?? ""); w.Write(tab.Caption); w.Write(tab.Visible);
                w.Write(tab.Groups.Count);
                foreach (RibbonGroup g in tab.Groups) { w.Write(g.Key ?? ""); w.Write(g.Caption); WriteTools(w, g.Tools); }
            }
            WriteTools(w, Ribbon.QuickAccessToolbar.Tools);
            // the contextual tab groups and the keys of their tabs (layout version 5)
            w.Write(Ribbon.ContextualTabGroups.Count);
            foreach (ContextualTabGroup g in Ribbon.ContextualTabGroups)
            {
                w.Write(g.Key ?? ""); w.Write(g.Caption ?? ""); w.Write(g.Visible);
                w.Write(g.Tabs.Count);
                foreach (RibbonTab tab in g.Tabs) w.Write(tab.Key ?? "");
            }
            w.Flush();
        }

        static void WriteTag(BinaryWriter w, object tag)
        {
            byte[] bytes = new byte[0];
            if (tag != null && tag.GetType().IsSerializable)
            {
                MemoryStream ms = new MemoryStream();
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(ms, tag);
                bytes = ms.ToArray();
            }
            w.Write(bytes.Length);
            w.Write(bytes);
        }

        static object ReadTag(BinaryReader r)
        {
            byte[] bytes = r.ReadBytes(r.ReadInt32());
            return bytes.Length == 0 ? null : new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(new MemoryStream(bytes));
        }

        static void WriteTools(BinaryWriter w, ToolsCollection tools)
        {
            w.Write(tools.Count);
            foreach (ToolBase t in tools) { w.Write(t.Key ?? ""); w.Write(t.InstanceProps.IsFirstInGroup); }
        }

        List<KeyValuePair<string, bool>> ReadTools(BinaryReader r)
        {
            int n = r.ReadInt32();
            List<KeyValuePair<string, bool>> l = new List<KeyValuePair<string, bool>>();
            for (int i = 0; i < n; i++) l.Add(new KeyValuePair<string, bool>(r.ReadString(), r.ReadBoolean()));
            return l;
        }

        /// <summary>Adds the tools of a saved layout that this manager lacks, then shows or hides the tools and fills the
        /// menus as saved (its own menus too: an add-in's menu merged into one of them is found there again).</summary>
        void ReadToolDefinitions(BinaryReader r, int version)
        {
            List<ToolBase> added = new List<ToolBase>();
            int n = r.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                Type type = typeof(ToolBase).Assembly.GetType(r.ReadString());
                string key = r.ReadString(), caption = r.ReadString();
                object tag = version >= 3 ? ReadTag(r) : null;
                bool visible = version < 4 || r.ReadBoolean();
                ToolBase t = Tools.Exists(key) ? Tools[key] : null;
                if (type != null && t == null)
                {
                    t = (ToolBase)Activator.CreateInstance(type, key);
                    t.SharedProps.Caption = caption;
                    t.Tag = tag;
                    Tools.Add(t);
                }
                if (t != null && version >= 4) t.SharedProps.Visible = visible;
                added.Add(t);
            }
            foreach (ToolBase t in added)
            {
                if (!r.ReadBoolean()) continue;
                List<KeyValuePair<string, bool>> keys = ReadTools(r);
                if (t is PopupMenuTool) SetTools(((PopupMenuTool)t).Tools, keys);
            }
        }

        void SetTools(ToolsCollection tools, List<KeyValuePair<string, bool>> keys)
        {
            tools.Clear();
            foreach (KeyValuePair<string, bool> k in keys)
            {
                if (!Tools.Exists(k.Key)) continue;
                tools.AddTool(k.Key).InstanceProps.IsFirstInGroup = k.Value;
            }
        }

        /// <summary>Restores a layout written by SaveAsBinary: the tools this manager lacks are added.</summary>
        public void LoadFromBinary(Stream stream)
        {
            BinaryReader r = new BinaryReader(stream);
            int version = r.ReadInt32();
            if (version < 1 || version > LayoutVersion) throw new InvalidDataException("Unknown toolbar layout.");
            BeginUpdate();
            try
            {
                if (version >= 2) ReadToolDefinitions(r, version);
                int n = r.ReadInt32();
                HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < n; i++)
                {
                    string key = r.ReadString();
                    UltraToolbar tb = Toolbars.Exists(key) ? Toolbars[key] : Toolbars.AddToolbar(key);
                    seen.Add(key);
                    tb.Text = r.ReadString(); tb.Visible = r.ReadBoolean(); tb.DockedPosition = (DockedPosition)r.ReadInt32();
                    tb.DockedRow = r.ReadInt32(); tb.DockedColumn = r.ReadInt32(); tb.IsMainMenuBar = r.ReadBoolean();
                    SetTools(tb.Tools, ReadTools(r));
                }
                foreach (UltraToolbar tb in Toolbars.Cast<UltraToolbar>().ToArray()) if (!seen.Contains(tb.Key)) Toolbars.Remove(tb);
                n = r.ReadInt32();
                seen.Clear();
                for (int i = 0; i < n; i++)
                {
                    string key = r.ReadString();
                    RibbonTab tab = Ribbon.Tabs.Exists(key) ? Ribbon.Tabs[key] : Ribbon.Tabs.Add(key);
                    seen.Add(key);
                    tab.Caption = r.ReadString(); tab.Visible = r.ReadBoolean();
                    int gn = r.ReadInt32();
                    HashSet<string> groups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    for (int j = 0; j < gn; j++)
                    {
                        string gkey = r.ReadString();
                        RibbonGroup g = tab.Groups.Exists(gkey) ? tab.Groups[gkey] : tab.Groups.Add(gkey);
                        groups.Add(gkey);
                        g.Caption = r.ReadString();
                        SetTools(g.Tools, ReadTools(r));
                    }
                    foreach (RibbonGroup g in tab.Groups.Cast<RibbonGroup>().ToArray()) if (!groups.Contains(g.Key)) tab.Groups.Remove(g);
                }
                foreach (RibbonTab tab in Ribbon.Tabs.Cast<RibbonTab>().ToArray()) if (!seen.Contains(tab.Key)) Ribbon.Tabs.Remove(tab);
                SetTools(Ribbon.QuickAccessToolbar.Tools, ReadTools(r));
                if (version >= 5)
                {
                    n = r.ReadInt32();
                    for (int i = 0; i < n; i++)
                    {
                        string key = r.ReadString();
                        ContextualTabGroup g = Ribbon.ContextualTabGroups.Exists(key) ? Ribbon.ContextualTabGroups[key] : Ribbon.ContextualTabGroups.Add(key);
                        g.Caption = r.ReadString(); g.Visible = r.ReadBoolean();
                        int tn = r.ReadInt32();
                        for (int j = 0; j < tn; j++)
                        {
                            string tkey = r.ReadString();
                            if (!Ribbon.Tabs.Exists(tkey)) continue;
                            RibbonTab tab = Ribbon.Tabs[tkey];
                            tab.ContextualTabGroup = g;
                            if (!g.Tabs.Contains(tab)) g.Tabs.Add(tab);
                        }
                    }
                }
            }
            finally { EndUpdate(); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _ribbonStrip != null) { ClearItems(_ribbonStrip.Items); _ribbonStrip.Dispose(); _ribbonStrip = null; }
            base.Dispose(disposing);
        }
    }

    /// <summary>The keyboard page of the customize dialog: lists the tools and their shortcut keys.</summary>
    public class CustomizeDialogKeyboard : Form
    {
        internal CustomizeDialogKeyboard(UltraToolbarsManager manager, bool modal)
        {
            Text = "Keyboard";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 360);
            ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            list.Columns.Add("Command", 260);
            list.Columns.Add("Shortcut", 140);
            if (manager != null)
                foreach (ToolBase t in manager.Tools)
                    if (t.SharedProps.ShowInCustomizer)
                        list.Items.Add(new ListViewItem(new[] { t.SharedProps.Caption.Replace("&", ""), t.SharedProps.Shortcut == Shortcut.None ? "" : t.SharedProps.Shortcut.ToString() }));
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(list);
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }

    /// <summary>The UI element of the application menu's content area.</summary>
    public class BackStageContentAreaUIElement : UIElement
    {
        public BackStageContentAreaUIElement(UIElement parent) : base(parent) { }
    }

    /// <summary>Texts of the toolbars' dialogs and menus.</summary>
    public static class Resources
    {
        public static readonly ResourceCustomizer Customizer = new ResourceCustomizer();
    }
}
