/*
 * Hosts a layout document in a WinForms user control, drawing it on an inner display control
 * inside a client area with its own horizontal and vertical scroll bars. AttachLayout always
 * detaches any current layout first, then loads the layout as a project resource and initializes
 * the control; DetachLayout closes that resource and uninitializes. Zoom state is a pair: a zoom
 * type and a zoom percentage. Any fit type recomputes the percentage from GetFitInZoom, while
 * setting a percentage switches the type to Custom. Page indexes are counted across all sections
 * in order, and master-page display reports a single page at index 0.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Threading;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using LayoutDisplayContext = SymeLor.GeoMarketing.Api.LayoutDisplayContext;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.RegioControls
{
    public partial class LayoutControl : UserControl
    {
        /// <summary>
        /// Static, so one copied map-layer value is shared by every LayoutControl instance in the
        /// process.
        /// </summary>
        public static CopiedMapLayerData COPIED_MAPLAYER_DATA;
        private LayoutDisplayControl pictLayout;
        private HScrollBar hScrollBar1;
        private VScrollBar vScrollBar1;
        private Label label1;
        private ContextMenuStrip _TextBoxContextMenuStrip;
        private RegioApplication _Application;
        private Layout _Layout;
        private LayoutDisplayContext _DisplayContext;
        private Map _ActiveMap;
        private Page _ActivePage;
        private LayoutZoomType _ZoomType;
        private float _Zoom;
        private Collection<int> _SelectedObjectKeys;
        private LayoutClickType _ClickType;
        private LayoutClickType _ClickTypeBeforeAddToOwner;
        private RECTANGLE _ClipBox;
        private Image _cachedImage;
        private Point _LastClickPoint;
        private Point _LastMouseMovePoint;
        private DateTime _LastMouseDownTime;
        private DateTime _LastMouseMoveTime;
        private bool _RefreshEnabled;
        private bool _PaintEnabled;
        private bool _LayoutEventEnabled;
        private DrawFeedbackDelegate _DrawFeedbackDelegate;
        private TimeSpan _DrawFeedbackTime;
        /// <summary>
        /// Untyped list with an initial capacity of 10, created in the constructor.
        /// </summary>
        private System.Collections.ArrayList _DirtyRectangles;
        private bool _CollectRefreshRects;
        private bool _ContextMenuLocked;
        private LayoutTrackType _LayoutTrackType;
        private TextBox _TextBox;
        private TextBox _LegendItemTextBox;
        private TextBox _TableTextBox;
        private bool _Disposed;
        private bool _Initialized;
        private Bitmap _bmpCaptured;
        private bool _NorthArrowSelected;
        private bool _MapScaleSelected;
        private System.Windows.Forms.Timer _TooltipTimer;
        private LayoutTooltip _LayoutTooltip;
        private bool _DisplayingDistanceTooltip;
        /// <summary>
        /// Paired with _DoFilteredEventsWhileDrawFeedback, which starts true while this flag starts
        /// false.
        /// </summary>
        private bool _DoAllEventsWhileDrawFeedback;
        private RgBrush _PasteFormat_Brush;
        private RgPen _PasteFormat_Pen;
        private RgFont _PasteFormat_Font;
        private RgSymbol _PasteFormat_Symbol;
        private RgShadow _PasteFormat_Shadow;
        private bool _MovePointCoordinates;
        private bool _FullMappingMode;
        private int _StartedProgressCount;
        private bool _IsDetaching;
        private IGuiContext _GuiContext;
        private Map _maximizedMap;
        private string[] _visibleContextMenuToolKeys;
        private string _AutoText;
        private bool _ShowMasterPage;
        private bool _closeLayoutWhenResettingMaximizedMap;
        private MaximizeMapMode _maxMapMode;
        private bool _onDimensionsChangedStarted;
        public event EventHandler DisplayContextChanged;
        public event EventHandler ActiveMapChanged;
        public event EventHandler MapMaximizedChanged;
        public event EventHandler MasterPageDisplayChanged;
        public event ActivePageChangedEventHandler ActivePageChanged;
        public event EventHandler ClickTypeChanged;
        public event MouseHandler MouseMove;
        public event MouseHandler MouseDown;
        public event MouseHandler MouseUp;
        public event MouseHandler MouseWheel;
        public event MouseHandler MouseDoubleClick;
        public event EventHandler MouseEnter;
        public event EventHandler MouseLeave;
        public event KeyHandler KeyPressed;
        public event EventHandler LayoutSelectionChanged;
        public event AfterPaintHandler AfterPaint;
        public event EventHandler AfterImageRefresh;
        public event UnexpectedExceptionOccuredHandler UnexpectedExceptionOccured;
        /// <summary>
        /// Starts at -1 rather than at a real key.
        /// </summary>
        private int _ActiveMapKey = -1;
        private bool _sizeChangedHandlerEnabled = true;
        /// <summary>
        /// Both object keys start at -1 until an object is being edited or moved.
        /// </summary>
        private int _CurrentEditLabelObjectKey = -1;
        private int _CurrentMovePresentationSymbolObjectKey = -1;
        private bool _LayoutSelectionChangedEventEnabled = true;
        /// <summary>
        /// Zero-sized rectangles until real bounds are stored.
        /// </summary>
        private RECTANGLE _NorthArrowRect = new RECTANGLE(0, 0, 0, 0);
        private RECTANGLE _MapScaleRect = new RECTANGLE(0, 0, 0, 0);
        private string _LastTooltipText = "";
        private bool _DoFilteredEventsWhileDrawFeedback = true;
        /// <summary>
        /// The initial zoom values mirror the constructor's defaults: 100 percent and page fit.
        /// </summary>
        private float _InitialZoom = 100.0f;
        private LayoutZoomType _InitialZoomType = LayoutZoomType.Page;
        private Point _InitialLayoutPosition = new Point(0, 0);
        private bool _AutoSize = true;
        private bool _DrawControlBorderAndShadow = true;
        private bool _TooltipsEnabled = true;
        private bool _TooltipsEnabledBeforeProgressStart = true;
        private bool _CheckIsHiddenByMaximizedMdiChild = true;
        private bool _renderAsync = true;
        private bool _DoubleClickMaximizeMapAllowed = true;

        /// <summary>
        /// Builds the designer components, hooks listeners and loads resources, then sets the
        /// runtime defaults. The control starts with no layout, display context, active map or
        /// page, and in Select click mode.
        /// </summary>
        public LayoutControl()
            : base()
        {
            InitializeComponent();

            InitListeners();

            MyResources.Load();

            //Config of Layout
            pictLayout.AllowDrop = true;
            // Gives the display control a back-reference to this control.
            pictLayout.LayoutControl = this;
            pictLayout.Visible = true;

            //Config of ScrollBars
            hScrollBar1.Visible = false;
            hScrollBar1.SmallChange = 10;
            hScrollBar1.LargeChange = 50;
            vScrollBar1.Visible = false;
            vScrollBar1.SmallChange = 10;
            vScrollBar1.LargeChange = 50;

            _DisplayContext = null;
            _LastMouseDownTime = DateTime.Now;
            _LastMouseMoveTime = DateTime.Now;
            _LastClickPoint = new Point(0, 0);
            _LastMouseMovePoint = new Point(0, 0);
            label1.Visible = false;

            // Refresh, paint and layout events start enabled; collecting dirty rectangles starts
            // off.
            _RefreshEnabled = true;
            _PaintEnabled = true;
            _CollectRefreshRects = false;
            _LayoutEventEnabled = true;

            _DrawFeedbackDelegate = new DrawFeedbackDelegate(DrawFeedback);
            _DrawFeedbackTime = new TimeSpan(0, 0, 0, 0, 1000);//=1000 milli = 1 second

            _ActiveMap = null;
            _ActivePage = null;
            _Zoom = 100.0f;
            _ZoomType = LayoutZoomType.Page;
            _ClickType = LayoutClickType.Select;
            _ClickTypeBeforeAddToOwner = LayoutClickType.Select;

            _SelectedObjectKeys = new Collection<int>();
            _DirtyRectangles = new System.Collections.ArrayList(10);

            //Textbox
            _TextBox = new TextBox();
            _TextBoxContextMenuStrip = CreateTextBoxContextMenu();
            _TextBox.Parent = pictLayout;
            _TextBox.Multiline = true;
            _TextBox.BorderStyle = BorderStyle.Fixed3D;
            _TextBox.BackColor = pictLayout.BackColor;
            _TextBox.WordWrap = false;
            _TextBox.Visible = false;
            _TextBox.ContextMenuStrip = _TextBoxContextMenuStrip;
            //Legend Textbox
            _LegendItemTextBox = new TextBox();
            _LegendItemTextBox.Parent = pictLayout;
            _LegendItemTextBox.Multiline = false;
            _LegendItemTextBox.BorderStyle = BorderStyle.None;
            _LegendItemTextBox.BackColor = pictLayout.BackColor;
            _LegendItemTextBox.WordWrap = false;
            _LegendItemTextBox.Visible = false;
            _LegendItemTextBox.ContextMenuStrip = _TextBoxContextMenuStrip;
            //Table Textbox //0033577
            _TableTextBox = new TextBox();
            _TableTextBox.Parent = pictLayout;//0037252
            _TableTextBox.Multiline = true;
            _TableTextBox.BorderStyle = BorderStyle.Fixed3D;
            _TableTextBox.BackColor = pictLayout.BackColor;
            _TableTextBox.WordWrap = false;
            _TableTextBox.Visible = false;
            _TableTextBox.ContextMenuStrip = _TextBoxContextMenuStrip;

            _bmpCaptured = null;

            _Disposed = false;
            _Initialized = false;
        }

        /// <summary>
        /// Switch read elsewhere to decide whether a double click may maximize a map.
        /// </summary>
        public bool DoubleClickMaximizeMapAllowed
        {
            get { return _DoubleClickMaximizeMapAllowed; }
            set { _DoubleClickMaximizeMapAllowed = value; }
        }

        /// <summary>
        /// Switches between showing the master page and the normal pages. The steps run only when
        /// the value really changes, so setting the same value raises no events.
        /// </summary>
        public bool ShowMasterPage
        {
            get { return _ShowMasterPage; }
            set
            {
                if (_ShowMasterPage != value)
                {
                    // Selection is cleared while the old page mode is still active, before the
                    // flag flips.
                    ClearSelection();
                    _ShowMasterPage = value;
                    if (_ShowMasterPage)
                    {
                        // The background color tells the user which mode is shown: light steel
                        // blue for the master page, the workspace color for normal pages.
                        this.BackColor = Color.LightSteelBlue;
                    }
                    else
                    {//page
                        this.BackColor = SystemColors.AppWorkspace;//note: Color.White wäre schlecht, wegen der blinkenden Text-Box, die "weiß übermalt" wird beim refresh
                    }

                    // Redraws before raising the change events, so handlers see the new mode
                    // already rendered.
                    RefreshLayout();

                    Signal_ActivePageChanged();
                    Signal_MasterPageDisplayChanged();
                }
            }
        }

        public RegioApplication Application
        {
            get
            {
                return _Application;
            }
        }

        /// <summary>
        /// Replaces any attached layout with the given one.
        /// </summary>
        public void AttachLayout(Layout layout)
        {
            DetachLayout();

            // The application is taken from the first attached layout only and kept for later
            // ones.
            if (_Application == null)
            {
                _Application = layout.Application;
            }

            //Load and init
            _Application.Project.LoadResource(layout);
            Initialize(layout);

            // A full-mapping flag left true by DetachLayout is cleared and the mode turned on
            // again, so it carries over to the newly attached layout.
            if (_FullMappingMode)
            {
                _FullMappingMode = false;
                SetFullMappingMode(true);
            }
        }

        /// <summary>
        /// Closes the attached layout's resource and uninitializes the control. The body runs only
        /// while a project is open and a layout is attached; otherwise only the _IsDetaching flag
        /// toggles.
        /// </summary>
        public void DetachLayout()
        {
            _IsDetaching = true;

            if (_Application != null && _Application.IsProjectOpen && ApiLayout != null)
            {
                // Full mapping mode is switched off for the old layout, but the flag is set back
                // to true so the next AttachLayout restores it.
                if (_FullMappingMode)
                {
                    SetFullMappingMode(false);
                    _FullMappingMode = true;
                }
                // The map-only mode of a maximized map ends with the window as well; kept, the
                // reopened layout would draw that map, which the layout's revert disposes.
                if (_maximizedMap != null)
                    ApiLayout.InternalLayout.MapOnlyMap = null;
                // close map if map is associated with current layout only (prevent "NotReferencedResourceException")
                _Application.Project.CloseResource(ApiLayout);

                Uninitialize();
            }

            _IsDetaching = false;
        }

        public Layout ApiLayout
        {
            get
            {
                return _Layout;
            }
        }

        public Page ActivePage
        {
            get { return this.WorkingPage; }
        }

        /// <summary>
        /// Zero-based position of the active page among all pages of all sections, in section
        /// order. For example, with sections of 2 and 3 pages, the first page of the second section
        /// gives 2. Returns 0 in master-page mode and -1 when the active page's key is not found.
        /// </summary>
        public int ActivePageIndex
        {
            get
            {
                if (_ShowMasterPage)
                {
                    return 0;
                }

                int pageIndex = 0;
                Section[] sections = _Layout.GetSections();
                foreach (Section section in sections)
                {
                    Page[] pages = section.GetPages();
                    foreach (Page page in pages)
                    {
                        if (page.Key == _ActivePage.Key)
                        {
                            return pageIndex;
                        }
                        else
                        {
                            ++pageIndex;
                        }
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// Reports 1 in master-page mode, otherwise the layout's own page count.
        /// </summary>
        public int PageCount
        {
            get
            {
                if (_ShowMasterPage)
                {
                    return 1;
                }

                return _Layout.PageCount;
            }
        }

        /// <summary>
        /// Uses the same walk as ActivePageIndex but for any page key, and does no master-page
        /// check. A key in no section gives -1.
        /// </summary>
        public int GetPageIndex(int pageKey)
        {
            int pageIndex = 0;
            Section[] sections = _Layout.GetSections();
            foreach (Section section in sections)
            {
                Page[] pages = section.GetPages();
                foreach (Page page in pages)
                {
                    if (page.Key == pageKey)
                    {
                        return pageIndex;
                    }
                    else
                    {
                        ++pageIndex;
                    }
                }
            }
            return -1;
        }

        public LayoutDisplayContext DisplayContext
        {
            get
            {
                return _DisplayContext;
            }
        }

        public float InitialZoom
        {
            get
            {
                return _InitialZoom;
            }
            set
            {
                _InitialZoom = value;
            }
        }

        public LayoutZoomType InitialZoomType
        {
            get
            {
                return _InitialZoomType;
            }
            set
            {
                _InitialZoomType = value;
            }
        }

        public Point InitialLayoutPosition
        {
            get
            {
                return _InitialLayoutPosition;
            }
            set
            {
                _InitialLayoutPosition = value;
            }
        }

        /// <summary>
        /// Setting the type does nothing while no layout is attached. For any type except Custom,
        /// the percentage is recomputed from the fit factor, e.g. a fit factor of 0.75 gives a zoom
        /// of 75. Custom keeps the current percentage.
        /// </summary>
        public LayoutZoomType ZoomType
        {
            get
            {
                return _ZoomType;
            }
            set
            {
                if (_Layout == null)
                {
                    return;
                }

                _ZoomType = value;
                if ((int)value != (int)LayoutZoomType.Custom)
                {
                    _Zoom = GetFitInZoom(value) * 100.0f;
                }
                OnZoomChanged();
            }
        }

        /// <summary>
        /// Percentage zoom. Without a layout the value is ignored.
        /// </summary>
        public float Zoom
        {
            get
            {
                return _Zoom;
            }
            set
            {
                if (_Layout == null)
                {
                    return;
                }

                // A change under 1 percent is skipped only when already in Custom mode. The same
                // value given while in a fit mode still goes through and switches to Custom.
                if (Math.Abs(_Zoom - value) < 1.0f && (int)_ZoomType == (int)LayoutZoomType.Custom)
                {
                    return;
                }

                // Values outside 5 to 500 percent (inclusive) are dropped silently and leave the
                // zoom type unchanged.
                if (value >= 5.0f && value <= 500.0f)
                {
                    _Zoom = value;
                    _ZoomType = LayoutZoomType.Custom;
                    OnZoomChanged();
                }
            }
        }

        /// <summary>
        /// Horizontal over vertical DPI of the display surface, e.g. 96/96 gives 1.0. A graphics
        /// object is created and disposed on every read.
        /// </summary>
        public float AspectRatio
        {
            get
            {
                Graphics graphics = pictLayout.CreateGraphics();
                float aspectRatio = graphics.DpiX / graphics.DpiY;
                graphics.Dispose();
                return aspectRatio;
            }
        }

        /// <summary>
        /// Position of the display surface within the control. Scrolling moves it to negative
        /// offsets.
        /// </summary>
        public Point LayoutPosition
        {
            get
            {
                return pictLayout.Location;
            }
            set
            {
                // Layout events are suppressed while moving and scroll values are synced.
                // Afterwards the previous flag value is restored rather than forced on, so an
                // outer caller that disabled events keeps them disabled.
                bool tmpLayoutEventEnabled = _LayoutEventEnabled;
                _LayoutEventEnabled = false;
                pictLayout.Location = new Point(value.X, value.Y);

                // A scroll value is the negated offset: the surface at (-120, -40) gives
                // horizontal 120 and vertical 40. A value outside a bar's range leaves that bar
                // unchanged.
                int pos = pictLayout.Top * -1;
                if (pos >= vScrollBar1.Minimum && pos <= vScrollBar1.Maximum)
                {
                    vScrollBar1.Value = pos;
                }

                pos = pictLayout.Left * -1;
                if (pos >= hScrollBar1.Minimum && pos <= hScrollBar1.Maximum)
                {
                    hScrollBar1.Value = pos;
                }
                _LayoutEventEnabled = tmpLayoutEventEnabled;
            }
        }

        /// <summary>
        /// Auto-calculate size of layout when refreshing:
        /// false: Use the current size of the layout (size of pictLayout).
        /// true:  Use the default size of ActivePage.
        /// </summary>
        public bool AutoCalcSize
        {
            set { _AutoSize = value; }
            get { return _AutoSize; }
        }

        /// <summary>
        /// When false, the control is meant to skip redrawing its image.
        /// </summary>
        public bool RefreshEnabled
        {
            set { _RefreshEnabled = value; }
            get { return _RefreshEnabled; }
        }

        /// <summary>
        /// Used to disable layout's resize event. Called by Layout dialog
        /// </summary>
        public bool SizeChangedHandlerEnabled
        {
            set { _sizeChangedHandlerEnabled = value; }
            get { return _sizeChangedHandlerEnabled; }
        }

        /// <summary>
        /// Pixel size the layout should occupy. Returns 10 by 10 when no layout is attached, and
        /// the client size while a map is maximized.
        /// </summary>
        public Size CalcDimensionInPixel()
        {
            Size size = new Size(10, 10);
            if (_Layout == null)
            {
                return size;
            }

            if (IsMapMaximized)
            {
                return ClientSize;
            }

            Graphics graphics = pictLayout.CreateGraphics();
            // Custom uses the stored percentage; any fit type recomputes it from GetFitInZoom, so
            // the result can differ from _Zoom if the control was resized since.
            float zoom = ((int)this.ZoomType == (int)LayoutZoomType.Custom) ? Zoom : GetFitInZoom(ZoomType) * 100.0f;
            // The size comes from the active page's section, converted from layout units at the
            // chosen zoom with this surface's graphics.
            size = Tools.LayoutUnitsToPixel(graphics, _ActivePage.Section.Size, zoom);
            graphics.Dispose();

            return size;
        }
    }
}
