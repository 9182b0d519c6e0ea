// Stand-in for the Infragistics WinForms library (namespace Infragistics.Win: appearances, value lists,
// UI elements, tool tips), written from the program's calls on plain Windows Forms. Only what the
// program calls is here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win
{
    /// <summary>
    /// Plain Windows Forms types shaped like the Infragistics.Win ones. Appearance and FontData
    /// hold look settings and copy only the set values onto a control or tool strip item. Value
    /// list items keep a link to their owning collection, which raises Changed on each edit.
    /// UIElement forms a tree that finds its control and context by walking up through its parents.
    /// The activity indicator moves its block on a timer.
    /// </summary>
    public enum DefaultableBoolean { Default, True, False }
    public enum Alpha { Default, Opaque, Semitransparent, Transparent, UseAlphaLevel, UseAlphaLevel2, UseAlphaLevel3 }
    public enum BackHatchStyle { Default, None }
    public enum DropDownStyle { Default, DropDown, DropDownList }
    public enum GradientStyle { Default, None, Circular, Vertical, Horizontal }
    public enum HAlign { Default, Left, Center, Right }
    public enum VAlign { Default, Top, Middle, Bottom }
    public enum ToolTipDisplayStyle { Default, Standard }
    public enum ToolTipImage { None, Default, Info }
    public enum UIElementBorderStyle { Default, None, Solid }
    public enum UIElementButtonStyle { Default, Borderless, Button, Flat, FlatBorderless, FlatButton, Office2007RibbonButton, SoftEdge, SystemButtonNormal, VisualStudio2005Toolbar, WindowsVista, WindowsVistaButton }
    public enum ImageBackgroundStyle { Default, Centered, Stretched, Tiled }
    [Flags] public enum AppearancePropFlags { None = 0, BackColor = 1, ForeColor = 2, Image = 4, ImageBackground = 8, All = 15 }

    /// <summary>Static colours of the Office 2003 look.</summary>
    public static class Office2003Colors
    {
        /// <summary>
        /// This stub returns one fixed system colour, whereas the Infragistics property follows the
        /// active Office 2003 colour scheme.
        /// </summary>
        public static Color DockAreaGradientLight { get { return SystemColors.ControlLight; } }
    }

    /// <summary>Font settings of an appearance; unset values take the control's font.</summary>
    public class FontData
    {
        public string Name { get; set; }
        public float SizeInPoints { get; set; }
        public DefaultableBoolean Bold { get; set; }
        public DefaultableBoolean Italic { get; set; }
        public DefaultableBoolean Underline { get; set; }
        public DefaultableBoolean Strikeout { get; set; }

        /// <summary>Applies the set values to a base font.</summary>
        public Font CreateFont(Font baseFont)
        {
            if (baseFont == null) baseFont = Control.DefaultFont;
            FontStyle style = baseFont.Style;
            if (Bold != DefaultableBoolean.Default) style = Bold == DefaultableBoolean.True ? style | FontStyle.Bold : style & ~FontStyle.Bold;
            if (Italic != DefaultableBoolean.Default) style = Italic == DefaultableBoolean.True ? style | FontStyle.Italic : style & ~FontStyle.Italic;
            if (Underline != DefaultableBoolean.Default) style = Underline == DefaultableBoolean.True ? style | FontStyle.Underline : style & ~FontStyle.Underline;
            if (Strikeout != DefaultableBoolean.Default) style = Strikeout == DefaultableBoolean.True ? style | FontStyle.Strikeout : style & ~FontStyle.Strikeout;
            string name = string.IsNullOrEmpty(Name) ? baseFont.Name : Name;
            float size = SizeInPoints > 0 ? SizeInPoints : baseFont.SizeInPoints;
            if (name == baseFont.Name && size == baseFont.SizeInPoints && style == baseFont.Style) return baseFont;
            return new Font(name, size, style);
        }

        public bool IsSet { get { return !string.IsNullOrEmpty(Name) || SizeInPoints > 0 || Bold != DefaultableBoolean.Default || Italic != DefaultableBoolean.Default || Underline != DefaultableBoolean.Default || Strikeout != DefaultableBoolean.Default; } }
    }

    /// <summary>A set of look settings shared by controls, tabs, tools and nodes.</summary>
    public class Appearance : Infragistics.Shared.KeyedSubObjectBase
    {
        public Appearance() { FontData = new FontData(); }
        public Appearance(string key) : this() { Key = key; }
        public Color BackColor { get; set; }
        public Color BackColor2 { get; set; }
        public Color BackColorDisabled { get; set; }
        public Color BackColorDisabled2 { get; set; }
        public GradientStyle BackGradientStyle { get; set; }
        public BackHatchStyle BackHatchStyle { get; set; }
        public Color BorderColor { get; set; }
        public Color BorderColor2 { get; set; }
        public Color BorderColor3DBase { get; set; }
        public Alpha AlphaLevelMode { get; set; }
        public short AlphaLevel { get; set; }
        public Alpha BackColorAlpha { get; set; }
        public void ResetAlphaLevel() { AlphaLevel = 0; }
        public void ResetBackColor() { BackColor = Color.Empty; }
        public void ResetBackColorAlpha() { BackColorAlpha = Alpha.Default; }
        public void ResetForeColor() { ForeColor = Color.Empty; }
        public void ResetFontData() { FontData = new FontData(); }
        public FontData FontData { get; private set; }
        public Color ForeColor { get; set; }
        public Color ForeColorDisabled { get; set; }
        public object Image { get; set; }
        public object ImageBackground { get; set; }
        public HAlign ImageHAlign { get; set; }
        public VAlign ImageVAlign { get; set; }
        public HAlign TextHAlign { get; set; }
        public VAlign TextVAlign { get; set; }
        public string TextHAlignAsString
        {
            get { return TextHAlign.ToString(); }
            set { TextHAlign = string.IsNullOrEmpty(value) ? HAlign.Default : (HAlign)Enum.Parse(typeof(HAlign), value, true); }
        }
        public Alpha ThemedElementAlpha { get; set; }

        /// <summary>The image as a System.Drawing image, or null (an index into an image list is not resolved).</summary>
        public Image GetImage() { return Image as Image; }

        /// <summary>Applies the colours and font that are set to a Windows Forms control.</summary>
        public void ApplyTo(Control control)
        {
            if (control == null) return;
            if (!BackColor.IsEmpty && BackColor.A == 255) control.BackColor = BackColor;
            if (!ForeColor.IsEmpty) control.ForeColor = ForeColor;
            if (FontData.IsSet) control.Font = FontData.CreateFont(control.Font);
        }

        /// <summary>Applies the colours, font and image that are set to a tool strip item.</summary>
        public void ApplyTo(ToolStripItem item)
        {
            if (item == null) return;
            if (!ForeColor.IsEmpty) item.ForeColor = ForeColor;
            if (FontData.IsSet) item.Font = FontData.CreateFont(item.Font);
            if (GetImage() != null) item.Image = GetImage();
        }
    }

    /// <summary>The resolved look of a UI element, filled by InitAppearance.</summary>
    public struct AppearanceData
    {
        public Color BackColor;
        public Color ForeColor;
        public Image ImageBackground;
        public ImageBackgroundStyle ImageBackgroundStyle;
    }

    public class AppearancesCollection : List<Appearance>
    {
    }

    /// <summary>An entry of a value list: a value and the text shown for it.</summary>
    public class ValueListItem : Infragistics.Shared.SubObjectBase
    {
        public ValueListItem() { }
        public ValueListItem(object dataValue) { DataValue = dataValue; }
        public ValueListItem(object dataValue, string displayText) { DataValue = dataValue; DisplayText = displayText; }
        public object DataValue { get; set; }
        string _displayText;
        public string DisplayText
        {
            get { return _displayText ?? (DataValue == null ? "" : DataValue.ToString()); }
            set { _displayText = value; }
        }
        public Appearance Appearance { get; set; } = new Appearance();
        public int Index { get { return Owner == null ? -1 : Owner.IndexOf(this); } }
        internal ValueListItemsCollection Owner;
        public override string ToString() { return DisplayText; }
    }

    public class ValueListItemsCollection : IEnumerable
    {
        readonly List<ValueListItem> _items = new List<ValueListItem>();
        internal event EventHandler Changed;
        void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }
        public int Count { get { return _items.Count; } }
        public ValueListItem this[int index] { get { return _items[index]; } }
        public ValueListItem Add(object dataValue) { return Add(new ValueListItem(dataValue)); }
        public ValueListItem Add(object dataValue, string displayText) { return Add(new ValueListItem(dataValue, displayText)); }
        public ValueListItem Add(ValueListItem item) { item.Owner = this; _items.Add(item); OnChanged(); return item; }
        public void AddRange(ValueListItem[] items) { foreach (ValueListItem i in items) { i.Owner = this; _items.Add(i); } OnChanged(); }
        public void Insert(int index, ValueListItem item) { item.Owner = this; _items.Insert(index, item); OnChanged(); }
        public void Remove(ValueListItem item) { _items.Remove(item); OnChanged(); }
        public void RemoveAt(int index) { _items.RemoveAt(index); OnChanged(); }
        public void Clear() { _items.Clear(); OnChanged(); }
        public int IndexOf(ValueListItem item) { return _items.IndexOf(item); }
        public bool Contains(ValueListItem item) { return _items.Contains(item); }
        public Infragistics.Shared.SubObjectEnumerator<ValueListItem> GetEnumerator() { return new Infragistics.Shared.SubObjectEnumerator<ValueListItem>(_items); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The list of values a combo box tool offers.</summary>
    public class ValueList
    {
        public ValueList() { ValueListItems = new ValueListItemsCollection(); }
        public ValueList(int contextID) : this() { }
        public ValueListItemsCollection ValueListItems { get; private set; }
        public Appearance Appearance { get; set; } = new Appearance();
        public int MaxDropDownItems { get; set; }
        public string Key { get; set; }
        public string DisplayStyle { get; set; }
    }

    /// <summary>Where a popup is shown.</summary>
    public class PopupInfo
    {
        public PopupInfo() { }
        public PopupInfo(Control owner) { Owner = owner; }
        public Control Owner { get; private set; }
        public Point PreferredLocation { get; set; }
    }

    /// <summary>A tool tip shown for a control.</summary>
    public class ToolTip : IDisposable
    {
        readonly Control _control;
        readonly System.Windows.Forms.ToolTip _tip = new System.Windows.Forms.ToolTip();
        public ToolTip(Control control) { _control = control; }
        public string ToolTipText { get; set; }
        public void Show()
        {
            if (_control == null || _control.IsDisposed) return;
            Point p = _control.PointToClient(Cursor.Position);
            _tip.Show(ToolTipText ?? "", _control, p.X + 16, p.Y + 16, 5000);
        }
        public void Hide() { if (_control != null && !_control.IsDisposed) _tip.Hide(_control); }
        public void Dispose() { _tip.Dispose(); }
    }

    public delegate void UIElementEventHandler(object sender, UIElementEventArgs e);
    public class UIElementEventArgs : EventArgs
    {
        public UIElementEventArgs(UIElement element) { Element = element; }
        public UIElement Element { get; private set; }
    }

    /// <summary>Hooks into the building of a control's element tree.</summary>
    public interface IUIElementCreationFilter
    {
        void AfterCreateChildElements(UIElement parent);
        bool BeforeCreateChildElements(UIElement parent);
    }

    public class UIElementsCollection : List<UIElement>
    {
    }

    /// <summary>A rectangle of a control that is drawn and hit-tested as one part.</summary>
    public class UIElement
    {
        Control _control;
        public UIElement(UIElement parent) { Parent = parent; ChildElements = new UIElementsCollection(); }
        internal UIElement(Control control, Rectangle rect, object context) : this(null) { _control = control; Rect = rect; Context = context; }
        public UIElement Parent { get; private set; }
        public UIElementsCollection ChildElements { get; private set; }
        public Rectangle Rect { get; set; }
        internal object Context;
        public Control Control { get { return _control ?? (Parent == null ? null : Parent.Control); } }
        public bool IsDrawing { get; protected set; }
        public event UIElementEventHandler ElementClick;
        protected virtual void OnMouseHover() { }
        protected virtual void OnMouseEnter() { }
        protected virtual void OnMouseLeave() { }
        protected virtual bool WantsMouseHoverNotification { get { return false; } }
        protected virtual void InitAppearance(ref AppearanceData appearance, ref AppearancePropFlags requestedProps) { }
        public void Invalidate() { if (Control != null) Control.Invalidate(Rect); }
        /// <summary>
        /// This stub only repaints the element's rectangle, whereas in Infragistics this marks the
        /// child elements to be positioned again on the next layout pass.
        /// </summary>
        public void DirtyChildElements() { Invalidate(); }
        public bool PointInElement(Point point) { return Rect.Contains(point); }

        /// <summary>The object of the given type this element stands for, looked up along its parents.</summary>
        public object GetContext(Type type)
        {
            for (UIElement e = this; e != null; e = e.Parent)
                if (e.Context != null && (type == null || type.IsInstanceOfType(e.Context))) return e.Context;
            return null;
        }

        internal void RaiseClick(object sender) { if (ElementClick != null) ElementClick(sender, new UIElementEventArgs(this)); }
    }

    public class ButtonUIElement : UIElement
    {
        public ButtonUIElement(UIElement parent) : base(parent) { }
        public virtual UIElementButtonStyle ButtonStyle { get { return UIElementButtonStyle.Button; } }
        protected override void InitAppearance(ref AppearanceData appearance, ref AppearancePropFlags requestedProps) { }
    }

    public class TextUIElement : UIElement
    {
        public TextUIElement(UIElement parent, string text) : base(parent) { Text = text; }
        public string Text { get; set; }
    }

    public class ImageUIElement : UIElement
    {
        public ImageUIElement(UIElement parent, Image image) : base(parent) { Image = image; }
        public Image Image { get; set; }
    }

    public partial class ImageAndTextUIElement : UIElement
    {
        public ImageAndTextUIElement(UIElement parent) : base(parent) { }
    }

    public class ImageAndTextUIElementEx : ImageAndTextUIElement
    {
        public ImageAndTextUIElementEx(UIElement parent) : base(parent) { }
    }

    public class EditorButtonUIElement : ButtonUIElement
    {
        public EditorButtonUIElement(UIElement parent, EditorButton button) : base(parent) { Button = button; }
        public EditorButton Button { get; private set; }
    }

    /// <summary>A button of an editor.</summary>
    public class EditorButton : Infragistics.Shared.KeyedSubObjectBase
    {
        public EditorButton() { }
        public EditorButton(string key) { Key = key; }
    }

    public class SpinScrollButtonUIElement : ButtonUIElement
    {
        public SpinScrollButtonUIElement(UIElement parent, ScrollButton direction) : base(parent) { Direction = direction; }
        public ScrollButton Direction { get; private set; }
    }

    /// <summary>Draws an image inside a cell or node.</summary>
    public class EmbeddableImageRenderer
    {
        public bool DrawBorderShadow { get; set; }
        public Image Image { get; set; }
    }
}

namespace Infragistics.Win.UltraActivityIndicator
{
    /// <summary>A bar that shows a moving block while work is going on.</summary>
    public class UltraActivityIndicator : Control
    {
        readonly Timer _timer = new Timer { Interval = 50 };
        int _pos;
        public UltraActivityIndicator()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            _timer.Tick += delegate { _pos = (_pos + 4) % Math.Max(1, Width + 40); Invalidate(); };
        }
        public void Start() { _timer.Start(); }
        public void Stop() { _timer.Stop(); }
        public void ResetAnimation() { _pos = 0; Invalidate(); }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);
            if (_timer.Enabled) e.Graphics.FillRectangle(SystemBrushes.Highlight, _pos - 40, 2, 40, Height - 4);
        }
        protected override void Dispose(bool disposing) { if (disposing) _timer.Dispose(); base.Dispose(disposing); }
    }
}
