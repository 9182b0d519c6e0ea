/*
 * Shows a vertically scrolling column of page thumbnails for the layout whose activation the GUI
 * accessor reports, and turns mouse clicks on them into page-index events. Shared state is the
 * attached layout plus two derived numbers: the thumbnail width and the total virtual height of
 * all pages with their gaps. Paint, hit testing, scroll-to-page and mouse-up each rebuild page
 * positions by walking the pages in order and adding page height plus GAP from a top offset of
 * BORDER. Application and accessor events keep that state current, and the scrollbar's Value is
 * the pixel offset into the virtual height.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    public partial class PagePreview : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.VScrollBar vScrollBar1;
        /// <summary>
        /// The layout whose pages are previewed. Null means nothing is attached, and painting then
        /// only clears the background.
        /// </summary>
        private Layout _Layout;
        private Pen _SectionPen;
        /// <summary>
        /// Pixel height of the whole preview column: BORDER plus, for each page, its scaled height
        /// and one GAP. The scrollbar range is derived from it.
        /// </summary>
        private int _VirtualHeight;
        /// <summary>
        /// Width in pixels of every thumbnail: the panel's client width minus 10 on each side,
        /// never below 5.
        /// </summary>
        private int _PreviewWidth;
        private PopupMenuTool _ContextMenu;
        private DoubleBufferedPanel doubleBufferedPanel1;
        /// <summary>
        /// Index of the page last right-clicked. The context menu commands forward it, so it stays
        /// -1 until the first right-click.
        /// </summary>
        private int _PageClicked = -1;
        /// <summary>
        /// Vertical pixels between consecutive thumbnails. Every position walk counts a page's gap
        /// as part of that page.
        /// </summary>
        private const int GAP = 10;
        /// <summary>
        /// Margin above the first thumbnail and to the left of each thumbnail. Clicks within BORDER
        /// of either side edge hit no page.
        /// </summary>
        private const int BORDER = 10;

        public PagePreview()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Overrides the designer's Office2007 style so this menu matches the application's
            // other context menus.
            this.ultraToolbarsManager1.Style = GuiConstants.ContextMenuStyle;

            // Attached before the early return below, so the panel still clears its background
            // even when nothing else is wired up.
            this.doubleBufferedPanel1.Paint += new PaintEventHandler(Handle_doubleBufferedPanel1_Paint);

            // Without an application object the constructor stops here, so no listeners are
            // attached, the captions stay as set in the designer, and _ContextMenu and _SectionPen
            // stay null.
            if (GuiComponentAccessor.Instance.RegioApplication == null)
            {
                return;
            }

            GuiComponentAccessor.Instance.ResourceVisibleChanged += new GuiComponentAccessor.ResourceVisibleChangedHandler(Handle_ResourceVisibleChanged);

            GuiComponentAccessor.Instance.ResourceActivated += new GuiComponentAccessor.ResourceActivatedHandler(Handle_ResourceActivated);
            GuiComponentAccessor.Instance.ActivePageChanged += new GuiComponentAccessor.LayoutClickTypeChangedHandler(Handle_ActivePageChanged);

            GuiComponentAccessor.Instance.RegioApplication.LayoutPagesChanged += new LayoutPagesChangedHandler(Handle_RegioApplication_LayoutPagesChanged);
            GuiComponentAccessor.Instance.RegioApplication.PreviewRefreshRequired += new PreviewRefreshRequiredHandler(Handle_RegioApplication_PreviewRefreshRequired);
            GuiComponentAccessor.Instance.RegioApplication.PageSizeChanged += new PageSizeChangedHandler(Handle_RegioApplication_PageSizeChanged);
            this.MouseWheel += new MouseEventHandler(Handle_MouseWheel);

            this.ultraToolbarsManager1.Tools["NewPage"].SharedProps.Caption = GuiManager.StringTable.Get("tbLayoutNavigationInsertPage_Caption");
            this.ultraToolbarsManager1.Tools["NewPage"].SharedProps.ToolTipText = GuiManager.StringTable.Get("tbLayoutNavigationInsertPage_ToolTip");

            this.ultraToolbarsManager1.Tools["NewSection"].SharedProps.Caption = GuiManager.StringTable.Get("tbLayoutNavigationNewSection_Caption");
            this.ultraToolbarsManager1.Tools["NewSection"].SharedProps.ToolTipText = GuiManager.StringTable.Get("tbLayoutNavigationNewSection_ToolTip");

            this.ultraToolbarsManager1.Tools["DeletePage"].SharedProps.Caption = GuiManager.StringTable.Get("tbLayoutNavigationDeletePage_Caption");
            this.ultraToolbarsManager1.Tools["DeletePage"].SharedProps.ToolTipText = GuiManager.StringTable.Get("tbLayoutNavigationDeletePage_ToolTip");

            this.ultraToolbarsManager1.Tools["DuplicatePage"].SharedProps.Caption = GuiManager.StringTable.Get("tbLayoutNavigationDuplicatePage_Caption");
            this.ultraToolbarsManager1.Tools["DuplicatePage"].SharedProps.ToolTipText = GuiManager.StringTable.Get("tbLayoutNavigationDuplicatePage_ToolTip");

            this.ultraToolbarsManager1.Tools["DuplicateSection"].SharedProps.Caption = GuiManager.StringTable.Get("tbLayoutNavigationDuplicateSection_Caption");
            this.ultraToolbarsManager1.Tools["DuplicateSection"].SharedProps.ToolTipText = GuiManager.StringTable.Get("tbLayoutNavigationDuplicateSection_ToolTip");

            ultraToolbarsManager1.Appearance.FontData.Name = "Microsoft Sans Serif";
            ultraToolbarsManager1.Appearance.FontData.SizeInPoints = 8.25F;

            // The popup tool registered by the designer under this key is kept so a right-click
            // can show it directly.
            this._ContextMenu = (PopupMenuTool)this.ultraToolbarsManager1.Tools["ContextMenu"];
           

            // Dashed one-pixel pen for the separator drawn between the last page of one section
            // and the next page.
            this._SectionPen = new Pen(SystemColors.ControlDark, 1);
            this._SectionPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;



        }

        /// <summary>
        /// Called from Dispose and undoes the constructor's subscriptions. Removal with a fresh
        /// delegate works because delegates compare equal on the same target and method.
        /// </summary>
        private void DetachListeners()
        {
            GuiComponentAccessor.Instance.ResourceVisibleChanged -= new GuiComponentAccessor.ResourceVisibleChangedHandler(Handle_ResourceVisibleChanged);
            GuiComponentAccessor.Instance.ResourceActivated -= new GuiComponentAccessor.ResourceActivatedHandler(Handle_ResourceActivated);
            GuiComponentAccessor.Instance.ActivePageChanged -= new GuiComponentAccessor.LayoutClickTypeChangedHandler(Handle_ActivePageChanged);
            GuiComponentAccessor.Instance.RegioApplication.LayoutPagesChanged -= new LayoutPagesChangedHandler(Handle_RegioApplication_LayoutPagesChanged);
            GuiComponentAccessor.Instance.RegioApplication.PreviewRefreshRequired -= new PreviewRefreshRequiredHandler(Handle_RegioApplication_PreviewRefreshRequired);
            GuiComponentAccessor.Instance.RegioApplication.PageSizeChanged -= new PageSizeChangedHandler(Handle_RegioApplication_PageSizeChanged);
        }

        #region "Attach/Detach Layout"
        /// <summary>
        /// Switches the preview to another layout. It recomputes sizes, resets the scrollbar range
        /// and scrolls to the top, then repaints at once. Attaching the layout already shown does
        /// nothing, so its scroll position is kept.
        /// </summary>
        private void AttachLayout(Layout layout)
        {
            if (this._Layout == layout)
            {
                return;
            }

            if (this._Layout != null)
            {
                DetachLayout();
            }

            _Layout = layout;

            RefreshParameters();

            this.vScrollBar1.Minimum = 0;

            // The scrollbar can only reach Maximum - LargeChange + 1, so adding LargeChange makes
            // the last reachable value equal the overflow. For example, a virtual height of 500
            // with a client height of 129 gives Maximum 371 + 50 = 421, and the top of the view
            // can reach 372.
            this.vScrollBar1.Maximum = Math.Max(0, _VirtualHeight - this.doubleBufferedPanel1.ClientSize.Height) + this.vScrollBar1.LargeChange;

            this.vScrollBar1.Value = 0;

            this.doubleBufferedPanel1.Refresh();
        }

        /// <summary>
        /// Computes _PreviewWidth and _VirtualHeight for the current layout and shows or hides the
        /// scrollbar as needed. With no layout attached, both values keep whatever they held
        /// before.
        /// </summary>
        private void RefreshParameters()
        {
            if (this._Layout == null)
            {
                return;
            }

            _VirtualHeight = BORDER;

            // First pass: this width only serves to decide whether the pages overflow the panel.
            // For example, a client width of 171 gives 171 - 20 = 151.
            _PreviewWidth = Math.Max(5, this.doubleBufferedPanel1.ClientSize.Width - 2 * 10); ;


            for (int iPage = 0; iPage < _Layout.PageCount; iPage++)
            {
                Page page = _Layout.GetPage(iPage);
                _VirtualHeight += GetPageHeight(page, _PreviewWidth);
                _VirtualHeight += GAP;
            }


            if (_VirtualHeight > this.doubleBufferedPanel1.ClientSize.Height)
            {
                // vertical scrollbar needs to be shown.

                if (!this.vScrollBar1.Visible)
                {
                    this.vScrollBar1.Visible = true;

                    // Showing the scrollbar narrows the panel to end just left of it. That changes
                    // the client width, which is why the width and height are computed a second
                    // time below.
                    this.doubleBufferedPanel1.Width = this.vScrollBar1.Location.X - 2;
                }
            }
            else
            {
                // vertical scrollbar needs to be hidden.

                if (this.vScrollBar1.Visible)
                {
                    this.vScrollBar1.Visible = false;

                    // With the scrollbar hidden, the panel takes the control's full width minus 2.
                    this.doubleBufferedPanel1.Width = this.Width - 2;
                }
            }

            // Second pass after any width change. Page heights scale with the width, so the
            // virtual height must be summed again with the final value.
            _PreviewWidth = Math.Max(5, this.doubleBufferedPanel1.ClientSize.Width - 2 * 10); ;

            _VirtualHeight = BORDER;
            for (int iPage = 0; iPage < _Layout.PageCount; iPage++)
            {
                Page page = _Layout.GetPage(iPage);
                _VirtualHeight += GetPageHeight(page, _PreviewWidth);
                _VirtualHeight += GAP;
            }
        }

        /// <summary>
        /// Forgets the layout and zeroes the derived sizes, hiding the scrollbar if it is shown. It
        /// does not repaint, so callers or later events cause the redraw.
        /// </summary>
        private void DetachLayout()
        {
            this._Layout = null;
            this._PreviewWidth = 0;
            this._VirtualHeight = 0;

            if (this.vScrollBar1.Visible)
            {
                this.vScrollBar1.Visible = false;

                this.doubleBufferedPanel1.Width = this.Width - 2;
            }
        }

        /// <summary>
        /// Scales the page's section size to the given width while keeping the aspect ratio,
        /// rounded to whole pixels. For example, width 151 and a 210×297 section give 151 / 210 ×
        /// 297 = 213.55, which rounds to 214.
        /// </summary>
        private int GetPageHeight(Page p, int previewWidth)
        {
            Size pageSize = p.Section.Size;


            return (int)Math.Round((((double)previewWidth) / pageSize.Width) * pageSize.Height, 0);
        }

        /// <summary>
        /// Scrolls so that the given page's top sits 20 pixels below the view's top edge, clamped
        /// to 0 through Maximum, then repaints. If the page is not in the layout, the walk adds up
        /// every page and targets the column's end.
        /// </summary>
        private void EnsurePageVisible(Page page)
        {
            int currentPageTop = BORDER;

            if (this._Layout == null)
            {
                return;
            }

            for (int j = 0; j < _Layout.PageCount; j++)
            {
                if (_Layout.GetPage(j) == page)
                {
                    break;
                }

                currentPageTop += GetPageHeight(_Layout.GetPage(j), _PreviewWidth) + GAP;
            }

            this.vScrollBar1.Value = Math.Min(this.vScrollBar1.Maximum, Math.Max(0, currentPageTop - 20));

            this.doubleBufferedPanel1.Refresh();
        }

        /// <summary>
        /// Maps a point in panel coordinates to a page index by adding the scroll offset and
        /// walking page positions. The gap below a page counts as that page. It returns -1 inside
        /// the side margins, outside the panel's height, or below the last page.
        /// </summary>
        private int GetPageIndex(Point clickPoint)
        {
            if (clickPoint.X > BORDER &&
                clickPoint.X < this.doubleBufferedPanel1.ClientSize.Width - BORDER &&
                clickPoint.Y > 0 &&
                clickPoint.Y < this.doubleBufferedPanel1.Height)
            {
                // where are we on the scrolled viewport?
                int yClickPos = this.vScrollBar1.Value + clickPoint.Y;
                int currentPageTop = BORDER;
                for (int i = 0; i < _Layout.PageCount; i++)
                {
                    // For example, with pages 214 high the first page spans offsets up to 10 + 214
                    // + 10 = 234, so an offset of 230 still returns 0.
                    if (currentPageTop + GetPageHeight(_Layout.GetPage(i), _PreviewWidth) + GAP > yClickPos)
                    {
                        return i;
                    }

                    currentPageTop += GetPageHeight(_Layout.GetPage(i), _PreviewWidth) + GAP;
                }
            }
            return -1;
        }

        #endregion

        #region "Event logic"

        private delegate void RefreshDelegate();

        /// <summary>
        /// Target of the BeginInvoke below. It repaints the panel on the control's own thread.
        /// </summary>
        private void DoRefresh()
        {
            doubleBufferedPanel1.Refresh();        
        }

        /// <summary>
        /// Repaints when the application reports changed previews for the attached layout, and
        /// ignores the request while this control is hidden.
        /// </summary>
        private void Handle_RegioApplication_PreviewRefreshRequired(Layout layout, int[] pageKeys)
        {
            if (layout != _Layout)
            {
                return;
            }

            if (!this.Visible)
            {
                return;
            }

            // A request naming exactly one key that equals some section's master page key is
            // ignored, as the comment below states.
            if (pageKeys.Length == 1)
            {
                Section[] sections = _Layout.GetSections();
                for (int i = 0; i < _Layout.SectionCount; i++)
                {

                    if (sections[i].MasterPage.Key == pageKeys[0])
                    {
                        // this looks like a master page refresh request, which we don't care.

                        return;
                    }

                }
            }
            // The event may arrive from another thread, so the repaint is queued onto the UI
            // thread rather than run directly.
            if (InvokeRequired)
            {
                this.BeginInvoke(new RefreshDelegate(DoRefresh));
            }
            else
            {
                this.Refresh();
            } 
        }

        /// <summary>
        /// Any page size change recomputes the layout geometry and resets the scroll to the top. It
        /// then scrolls to the active layout control's working page, so the edited page stays in
        /// view. Nothing checks whether the page belongs to the attached layout.
        /// </summary>
        private void Handle_RegioApplication_PageSizeChanged(Page page)
        {
            if (GuiComponentAccessor.Instance.ActivatedLayoutControl == null)
            {
                return;
            }

  
            RefreshParameters();

            this.vScrollBar1.Minimum = 0;

            this.vScrollBar1.Maximum = Math.Max(0, _VirtualHeight - this.doubleBufferedPanel1.ClientSize.Height) + this.vScrollBar1.LargeChange;

            this.vScrollBar1.Value = 0;

            EnsurePageVisible(((RegioControls.LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).WorkingPage);

            this.doubleBufferedPanel1.Refresh();
        }

        private void Handle_MouseWheel(object sender, MouseEventArgs e)
        {
            

            // Positive Delta (wheel away from the user) moves the view up. The result is clamped
            // to the reachable range 0 through Maximum - LargeChange + 1. For example, Value 200
            // and Delta 120 give 80, and setting Value fires ValueChanged, which repaints.
            this.vScrollBar1.Value = Math.Max(0, Math.Min(this.vScrollBar1.Maximum - vScrollBar1.LargeChange + 1, vScrollBar1.Value - e.Delta));

        }

        /// <summary>
        /// Cancelling here keeps the toolbar manager's customize dialog from ever opening for this
        /// control's menu.
        /// </summary>
        private void Handle_BeforeDisplayCustomizeDialog(object sender, Infragistics.Win.UltraWinToolbars.BeforeDisplayCustomizeDialogEventArgs e)
        {
            try
            {
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }

        }

        /// <summary>
        /// Follows page changes in the editor only when that editor shows the layout attached here.
        /// </summary>
        private void Handle_ActivePageChanged(RegioControls.LayoutControl layoutControl)
        {
            if (layoutControl.ApiLayout == this._Layout)
            {
                EnsurePageVisible(layoutControl.ActivePage);
            }
        }

        /// <summary>
        /// Activating a layout attaches it and, when the active layout control displays that same
        /// layout, scrolls to its active page. Activating any other kind of resource detaches the
        /// preview.
        /// </summary>
        private void Handle_ResourceActivated(ProjectResource resource)
        {
            if (resource is Layout)
            {
                Layout layout = (Layout)resource;

                this.AttachLayout(layout);

                if (((RegioControls.LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ApiLayout == layout)
                {
                    this.EnsurePageVisible(((RegioControls.LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ActivePage);
                }
            }
            else
            {
                this.DetachLayout();
            }
        }

        private void Handle_ResourceVisibleChanged(ProjectResource resource, bool IsVisible)
        {
            // A closed layout is unloaded, so the preview lets go of it before it repaints.
            if (!IsVisible && resource == this._Layout)
                this.DetachLayout();
        }

        /// <summary>
        /// Page insertions or removals in the attached layout change the virtual height. Only
        /// Maximum is updated, so the current scroll position is kept where it stays in range.
        /// </summary>
        private void Handle_RegioApplication_LayoutPagesChanged(Layout layout, object[] pageKeys)
        {
            if (layout == this._Layout)
            {
                RefreshParameters();

                this.vScrollBar1.Maximum = Math.Max(0, _VirtualHeight - this.doubleBufferedPanel1.ClientSize.Height) + this.vScrollBar1.LargeChange;
                this.doubleBufferedPanel1.Refresh();
            }
        }

        #endregion

        #region "Event handlers"

        /// <summary>
        /// Draws only the thumbnails that intersect the visible area, starting at the first page
        /// whose bottom (gap included) lies below the scroll offset. The background is cleared
        /// before any early return, so a hidden control, no layout, no active layout control or a
        /// maximized map all leave an empty panel.
        /// </summary>
        private void Handle_doubleBufferedPanel1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            e.Graphics.Clear(SystemColors.ControlLight);

            if (!Visible)
            {
                return;
            }

            if (this._Layout == null)
            {
                return;
            }

            if (GuiComponentAccessor.Instance.ActivatedLayoutControl == null)
            {
                return;
            }
            if (((RegioControls.LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).MaximizedMap != null)
            {
                return;
            }

            int scrollvalue = this.vScrollBar1.Value;

            // where are we on the scrolled viewport?
            int current_page_top = BORDER;
            int first_page = 0;
            for (int i = 0; i < _Layout.PageCount; i++)
            {
                if (current_page_top + GetPageHeight(_Layout.GetPage(i), _PreviewWidth) + GAP > scrollvalue)
                {
                    first_page = i;
                    break;
                }
                current_page_top += GetPageHeight(_Layout.GetPage(i), _PreviewWidth) + GAP;
            }

            // This top can be negative when the first drawn page is partly scrolled off above the
            // view.
            int top = current_page_top - vScrollBar1.Value;

            Page pageAtCursor = null;
            // The hover highlight is derived from the live cursor position on each paint, which is
            // why mouse moves only need to trigger a repaint.
            Point cursorPoint = doubleBufferedPanel1.PointToClient(Control.MousePosition);
            int pageIndex = GetPageIndex(cursorPoint);
            if (pageIndex >= 0)
            {
                pageAtCursor = _Layout.GetPage(pageIndex);
            }

            while (top < doubleBufferedPanel1.ClientSize.Height && first_page < _Layout.PageCount)
            {
                Page page = _Layout.GetPage(first_page);

                // The bitmap is requested at the larger of the thumbnail width and its scaled
                // height and then drawn into the thumbnail rectangle, so portrait pages are
                // rendered at their taller dimension before being shrunk.
                int currentWidth = Math.Max(_PreviewWidth , GetPageHeight(page, _PreviewWidth));

                e.Graphics.DrawImage(page.GetPreviewBitmap(currentWidth), new Rectangle(new Point(BORDER, top), new Size(_PreviewWidth, GetPageHeight(page, _PreviewWidth))));

                // The working page gets an orange frame 3 pixels outside its thumbnail on each
                // side.
                if (page == ((RegioControls.LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).WorkingPage)
                {
                    e.Graphics.DrawRectangle(Pens.Orange, new Rectangle(new Point(BORDER - 3, top - 3), new Size(_PreviewWidth + 5, GetPageHeight(page, _PreviewWidth) + 5)));
                }

                if (page == pageAtCursor)
                {
                    // A translucent light blue wash (alpha 64) marks the page under the cursor
                    // without hiding its content.
                    using (SolidBrush lbb = new SolidBrush(Color.FromArgb(64, Color.LightBlue)))
                    {
                        e.Graphics.FillRectangle(lbb, new Rectangle(new Point(BORDER, top), new Size(_PreviewWidth, GetPageHeight(page, _PreviewWidth))));
                    }
                }
                top += GetPageHeight(page, _PreviewWidth);

                // gap
                top += GAP;

                // After the last page of a section, unless it is the layout's last page, a dashed
                // line is drawn through the middle of the following gap to separate sections.
                if ((page.Section.GetPageIndex(page) == page.Section.PageCount - 1) && (first_page < ( _Layout.PageCount - 1)))
                {
                    
                    // Section Border
                    e.Graphics.DrawLine(_SectionPen, new Point((BORDER + 3), top - GAP/2), new Point(doubleBufferedPanel1.Width - BORDER - 3, top  - GAP/2));
                }
                first_page++;
            }
        }

        #endregion

        private void Handle_vScrollBar1_ValueChanged(object sender, System.EventArgs e)
        {
            this.doubleBufferedPanel1.Refresh();
        }

        /// <summary>
        /// Resizing changes the thumbnail width and thus every page height, so the geometry and
        /// scroll range are recomputed, but only while the control is visible.
        /// </summary>
        private void Handle_doubleBufferedPanel1_SizeChanged(object sender, System.EventArgs e)
        {
            if (this.Visible)
            {
                RefreshParameters();
                this.vScrollBar1.Minimum = 0;
                this.vScrollBar1.Maximum = Math.Max(0, _VirtualHeight - this.doubleBufferedPanel1.ClientSize.Height) + this.vScrollBar1.LargeChange;
                this.doubleBufferedPanel1.Refresh();
            }

        }

        /// <summary>
        /// Hit-tests the release point like GetPageIndex but without the vertical bound. A point
        /// below the last page falls back to index 0 here instead of -1.
        /// </summary>
        private void Handle_doubleBufferedPanel1_MouseUp(object sender, MouseEventArgs e)
        {
            if (_Layout == null)
            {
                return;
            }

            if (e.X > BORDER &&
                e.X < this.doubleBufferedPanel1.ClientSize.Width - BORDER)
            {
                // where are we on the scrolled viewport?
                int yClickPos = this.vScrollBar1.Value + e.Y;
                int currentPageTop = BORDER;
                int pageIndex = 0;
                for (int i = 0; i < _Layout.PageCount; i++)
                {
                    if (currentPageTop + GetPageHeight(_Layout.GetPage(i), _PreviewWidth) + GAP > yClickPos)
                    {
                        pageIndex = i;
                        break;
                    }

                    currentPageTop += GetPageHeight(_Layout.GetPage(i), _PreviewWidth) + GAP;
                }

                // Left button raises PageClicked straight away. Right button remembers the index
                // for the context menu commands and opens the popup; other buttons do nothing.
                if (e.Button == MouseButtons.Left)
                {
                    if (this.PageClicked != null)
                    {
                        this.PageClicked(pageIndex);
                    }
                } else if (e.Button == MouseButtons.Right)
                {
                    _PageClicked = pageIndex;
                    this._ContextMenu.ShowPopup();
                }

            }
         }

        /// <summary>
        /// Each context menu command raises its matching event with the page index stored by the
        /// last right-click. Commands with no subscribers do nothing.
        /// </summary>
        private void Handle_ultraToolbarsManager1_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            switch (e.Tool.Key)
            {
                case "NewPage":
                    if (this.PageNew != null)
                    {
                        this.PageNew(this._PageClicked);
                    }
                    break;

                case "NewSection":
                    if (this.PageNewSection != null)
                    {
                        this.PageNewSection(this._PageClicked);
                    }
                    break;
                case "DeletePage":
                    if (this.PageDelete != null)
                    {
                        this.PageDelete(this._PageClicked);
                    }
                    break;
                case "DuplicatePage":
                    if (this.DuplicatePage != null)
                    {
                        this.DuplicatePage(this._PageClicked);
                    }
                    break;

                case "DuplicateSection":
                    if (this.DuplicateSection != null)
                    {
                        this.DuplicateSection(this._PageClicked);
                    }
                    break;
            }
        }

        /// <summary>
        /// The argument is a zero-based page index within the attached layout. For the context menu
        /// events, it can be -1 if no right-click happened yet.
        /// </summary>
        public delegate void PageClickedEventHandler(int page);

        public event PageClickedEventHandler PageClicked;

        public event PageClickedEventHandler PageDelete;

        public event PageClickedEventHandler PageNew;

        public event PageClickedEventHandler PageNewSection;

        public event PageClickedEventHandler DuplicatePage;

        public event PageClickedEventHandler DuplicateSection;

        /// <summary>
        /// Clicking gives the panel keyboard focus.
        /// </summary>
        private void Handle_doubleBufferedPanel1_Click(object sender, EventArgs e)
        {
            this.doubleBufferedPanel1.Focus();
            
        }

        /// <summary>
        /// Every mouse move repaints the whole panel, since the highlighted page is worked out
        /// inside Paint and not stored.
        /// </summary>
        private void Handle_doubleBufferedPanel1_MouseMove(object sender, MouseEventArgs e)
        {
            // repaint panel to highlight the page where to mouse cursor is above.
            doubleBufferedPanel1.Refresh();
        }
    
    }
}
