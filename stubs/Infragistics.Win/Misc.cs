// Stand-in for the Infragistics WinForms library (namespace Infragistics.Win.Misc: buttons, the
// drop-down button and the popup container), written from the program's calls on plain Windows Forms.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win
{
    public partial class ImageAndTextUIElement
    {
        /// <summary>The image part of an image-and-text element.</summary>
        public class ImageAndTextDependentImageUIElement : UIElement
        {
            public ImageAndTextDependentImageUIElement(UIElement parent) : base(parent) { }
        }
        /// <summary>The text part of an image-and-text element.</summary>
        public class ImageAndTextDependentTextUIElement : UIElement
        {
            public ImageAndTextDependentTextUIElement(UIElement parent) : base(parent) { }
            public Rectangle TextArea { get { return Rect; } }
        }
    }
}

namespace Infragistics.Win.Misc
{
    public enum SplitButtonDisplayStyle { Default, DropDownButtonOnly, SplitButton }

    public class UltraButtonUIElement : ButtonUIElement
    {
        public UltraButtonUIElement(UIElement parent) : base(parent) { }
    }

    /// <summary>A push button with an appearance.</summary>
    public class UltraButton : Button
    {
        Appearance _appearance;
        public UltraButton() { ShowFocusRect = true; ShowOutline = true; AcceptsFocus = true; }
        public Appearance Appearance { get { if (_appearance == null) _appearance = new Appearance(); return _appearance; } set { _appearance = value; Invalidate(); } }
        /// <summary>
        /// HotTrackAppearance and PressedAppearance are only held here and the stub never draws
        /// with them. The library's button switches to them while the mouse is over it or pressing
        /// it.
        /// </summary>
        public Appearance HotTrackAppearance { get; set; }
        public Appearance PressedAppearance { get; set; }
        public UIElementButtonStyle ButtonStyle { get; set; }
        public bool ShowFocusRect { get; set; }
        public bool ShowOutline { get; set; }
        public bool AcceptsFocus { get; set; }
        public DefaultableBoolean UseFlatMode { get; set; }
        /// <summary>
        /// UseOsThemes and UseAppStyling are only held here, and drawing is left to the Windows
        /// Forms button with the FlatStyle chosen in OnPaint. The library's button uses them to
        /// decide between the operating-system theme and the loaded style library.
        /// </summary>
        public DefaultableBoolean UseOsThemes { get; set; }
        public bool UseAppStyling { get; set; }
        /// <summary>
        /// Only held here: the appearance's image is drawn as it is. The library's button draws
        /// pixels of this colour in its image as transparent.
        /// </summary>
        public Color ImageTransparentColor { get; set; }
        public Color BackColorInternal { get { return BackColor; } set { BackColor = value; } }

        Size _imageSize;
        Image _sizedSource, _sized;
        /// <summary>The size the appearance's image is drawn at; empty draws it at its own size.</summary>
        public Size ImageSize { get { return _imageSize; } set { _imageSize = value; _sizedSource = null; Invalidate(); } }

        Image Sized(Image img)
        {
            if (img == null || _imageSize.Width <= 0 || _imageSize.Height <= 0 || img.Size == _imageSize) return img;
            if (_sizedSource != img)
            {
                _sized = new Bitmap(img, _imageSize);
                _sizedSource = img;
            }
            return _sized;
        }

        /// <summary>The elements of the button: a button element holding the image and the text parts.</summary>
        public UIElement ControlUIElement
        {
            get
            {
                UIElement root = new UIElement(this, ClientRectangle, this);
                UltraButtonUIElement button = new UltraButtonUIElement(root) { Rect = ClientRectangle };
                root.ChildElements.Add(button);
                ImageAndTextUIElementEx it = new ImageAndTextUIElementEx(button) { Rect = Rectangle.Inflate(ClientRectangle, -3, -3) };
                button.ChildElements.Add(it);
                Image img = Image;
                Rectangle inner = it.Rect;
                Rectangle imgRect = img == null ? new Rectangle(inner.Left, inner.Top, 0, 0) : new Rectangle(inner.Left, inner.Top + (inner.Height - img.Height) / 2, img.Width, img.Height);
                Size text = TextRenderer.MeasureText(Text, Font);
                int tx = imgRect.Right + (img == null ? 0 : 4);
                Rectangle textRect = new Rectangle(tx, inner.Top + (inner.Height - text.Height) / 2, Math.Min(text.Width, inner.Right - tx), text.Height);
                it.ChildElements.Add(new ImageAndTextUIElement.ImageAndTextDependentImageUIElement(it) { Rect = imgRect });
                it.ChildElements.Add(new ImageAndTextUIElement.ImageAndTextDependentTextUIElement(it) { Rect = textRect });
                return root;
            }
        }

        static ContentAlignment Align(HAlign h, VAlign v, ContentAlignment fallback)
        {
            if (h == HAlign.Default && v == VAlign.Default) return fallback;
            int col = h == HAlign.Left ? 0 : h == HAlign.Right ? 2 : 1;
            int row = v == VAlign.Top ? 0 : v == VAlign.Bottom ? 2 : 1;
            ContentAlignment[,] m = { { ContentAlignment.TopLeft, ContentAlignment.TopCenter, ContentAlignment.TopRight }, { ContentAlignment.MiddleLeft, ContentAlignment.MiddleCenter, ContentAlignment.MiddleRight }, { ContentAlignment.BottomLeft, ContentAlignment.BottomCenter, ContentAlignment.BottomRight } };
            return m[row, col];
        }

        /// <summary>Takes the appearance's image, colours and alignment before the button paints.</summary>
        protected override void OnPaint(PaintEventArgs pevent)
        {
            if (_appearance != null)
            {
                Image img = Sized(_appearance.GetImage());
                if (img != null && Image != img) Image = img;
                if (!_appearance.ForeColor.IsEmpty && ForeColor != _appearance.ForeColor) ForeColor = _appearance.ForeColor;
                if (!_appearance.BackColor.IsEmpty && _appearance.BackColor.A == 255 && BackColor != _appearance.BackColor) BackColor = _appearance.BackColor;
                TextAlign = Align(_appearance.TextHAlign, _appearance.TextVAlign, ContentAlignment.MiddleCenter);
                ImageAlign = Align(_appearance.ImageHAlign, _appearance.ImageVAlign, ContentAlignment.MiddleCenter);
                if (img != null && TextAlign != ContentAlignment.MiddleCenter) TextImageRelation = TextImageRelation.ImageBeforeText;
            }
            FlatStyle = UseFlatMode == DefaultableBoolean.True || ButtonStyle == UIElementButtonStyle.Flat || ButtonStyle == UIElementButtonStyle.Borderless || ButtonStyle == UIElementButtonStyle.FlatBorderless ? FlatStyle.Flat : FlatStyle.Standard;
            if (FlatStyle == FlatStyle.Flat) FlatAppearance.BorderSize = ShowOutline && ButtonStyle != UIElementButtonStyle.Borderless && ButtonStyle != UIElementButtonStyle.FlatBorderless ? 1 : 0;
            base.OnPaint(pevent);
        }
    }

    /// <summary>
    /// A button that drops down a popup: a control of a popup container, or a menu of a toolbars manager. As a split
    /// button (the default style) its main part raises Click and only its arrow part at the right drops the popup down.
    /// </summary>
    public class UltraDropDownButton : UltraButton
    {
        const int ArrowWidth = 16;
        bool _onArrow;
        public UltraDropDownButton() { }
        public SplitButtonDisplayStyle Style { get; set; }
        public object PopupItemKey { get; set; }
        public object PopupItemProvider { get; set; }
        public event CancelEventHandler DroppingDown;
        bool Split { get { return Style != SplitButtonDisplayStyle.DropDownButtonOnly; } }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _onArrow = Split && e.X >= Width - ArrowWidth;
            base.OnMouseDown(e);
        }

        protected override void OnClick(EventArgs e)
        {
            bool onArrow = _onArrow;
            _onArrow = false;
            if (!Split || !onArrow) base.OnClick(e);
            if (!Split || onArrow) DropDown();
        }

        /// <summary>Draws the arrow, for a split button in a part of its own.</summary>
        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);
            int x = Width - ArrowWidth / 2, y = Height / 2;
            if (Split) pevent.Graphics.DrawLine(SystemPens.ControlDark, Width - ArrowWidth, 4, Width - ArrowWidth, Height - 5);
            pevent.Graphics.FillPolygon(SystemBrushes.ControlText, new[] { new Point(x - 4, y - 2), new Point(x + 4, y - 2), new Point(x, y + 2) });
        }

        /// <summary>Shows the popup below the button.</summary>
        public void DropDown()
        {
            CancelEventArgs c = new CancelEventArgs();
            if (DroppingDown != null) DroppingDown(this, c);
            if (c.Cancel) return;
            Point below = PointToScreen(new Point(0, Height));
            UltraPopupControlContainer container = PopupItemProvider as UltraPopupControlContainer;
            if (container != null) { container.Show(this, below); return; }
            UltraWinToolbars.UltraToolbarsManager manager = PopupItemProvider as UltraWinToolbars.UltraToolbarsManager;
            string key = PopupItemKey as string;
            if (manager != null && key != null && manager.Tools.Exists(key))
            {
                UltraWinToolbars.PopupMenuTool menu = manager.Tools[key] as UltraWinToolbars.PopupMenuTool;
                if (menu != null) menu.ShowPopup(below, this);
            }
        }
    }

    /// <summary>Shows a control as a popup.</summary>
    public class UltraPopupControlContainer : Component
    {
        ToolStripDropDown _dropDown;
        public UltraPopupControlContainer() { }
        public UltraPopupControlContainer(IContainer container) { if (container != null) container.Add(this); }
        public Control PopupControl { get; set; }
        public bool UseAppStyling { get; set; }
        public event CancelEventHandler Opening;
        public event EventHandler Closed;

        public bool IsDisplayed { get { return _dropDown != null && _dropDown.Visible; } }

        public void Show() { Show(null, Cursor.Position); }
        public void Show(Point screenLocation) { Show(null, screenLocation); }
        public void Show(PopupInfo info) { Show(info.Owner, info.PreferredLocation.IsEmpty ? Cursor.Position : info.PreferredLocation); }
        public void Show(Control owner) { Show(owner, owner == null ? Cursor.Position : owner.PointToScreen(new Point(0, owner.Height))); }

        /// <summary>Shows the popup control at a screen position, after Opening allowed it.</summary>
        public void Show(Control owner, Point screenLocation)
        {
            if (PopupControl == null) return;
            CancelEventArgs c = new CancelEventArgs();
            if (Opening != null) Opening(this, c);
            if (c.Cancel) return;
            if (_dropDown == null)
            {
                _dropDown = new ToolStripDropDown { Padding = Padding.Empty };
                _dropDown.Closed += delegate { if (Closed != null) Closed(this, EventArgs.Empty); };
            }
            _dropDown.Items.Clear();
            PopupControl.Visible = true;
            // a dropped host would dispose the shared control from its finalizer: it is kept from the finalizer
            ToolStripControlHost host = new ToolStripControlHost(PopupControl) { AutoSize = false, Size = PopupControl.Size, Margin = Padding.Empty, Padding = Padding.Empty };
            GC.SuppressFinalize(host);
            _dropDown.Items.Add(host);
            _dropDown.Show(screenLocation);
        }

        public void Close() { if (_dropDown != null) _dropDown.Close(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _dropDown != null)
            {
                _dropDown.Items.Clear();
                _dropDown.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
