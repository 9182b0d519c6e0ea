/*
 * Keeps a cached off-screen bitmap of the layout, positions and scrolls the picture box that shows
 * it, and relays control events to the GUI context and to subscribers. RefreshImage renders dirty
 * rectangles into _cachedImage through WorkingPage. It converts each rectangle with
 * _DisplayContext from control pixels to layout units and then to pixels of the bitmap, which
 * covers only the visible clip box. ArrangePictureBox, ArrangeScrollbars and ReArrangeAll place
 * pictLayout and the scrollbars, and CalcClipBox measures what part of pictLayout is visible.
 * SyncDisplayContextAndImage keeps _DisplayContext, _ClipBox and the bitmap size in step, and
 * ScrollPicture reuses already rendered pixels so only newly exposed strips are drawn again. Each
 * Signal_ method tells _GuiContext first and then the event subscribers, and the vetoable ones
 * stop at the first cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.RegioControls
{
    public partial class LayoutControl : System.Windows.Forms.UserControl
    {
        #region Construction / Initialization / Shutdown
        /// <summary>
        /// Does nothing unless _Initialized is set, so calling it again after teardown is harmless.
        /// The tooltip is hidden before its object is disposed, and the timer is stopped before it
        /// is disposed and set to null.
        /// </summary>
        private void Uninitialize()
        {
            if (_Initialized == true)
            {
                HideTooltip();
                _LayoutTooltip.Dispose();

                if (_TooltipTimer != null)
                {
                    _TooltipTimer.Enabled = false;
                    _TooltipTimer.Dispose();
                    _TooltipTimer = null;
                }

                if (_cachedImage != null)
                {
                    _cachedImage.Dispose();
                    _cachedImage = null;
                }
                // Each bitmap field is disposed and then set to null, so later null checks in the
                // refresh and scroll paths make those methods return early.
                DisposeCapturedBitmaps();

                this.DetachApiListeners();
                this._SelectedObjectKeys.Clear();

                // _DisplayContext is cleared before the change is signalled, so handlers see a
                // null context. _Application and _Layout are cleared only after the signal, so
                // handlers can still reach them; _GuiContext is not cleared here.
                _ActiveMap       = null;
                _DisplayContext = null;
                this.Signal_DisplayContextChanged();
                _Application     = null;
                _Layout          = null;

                _Initialized = false;
            }
        }
        #endregion

       #region ImageManager
        /// <summary>
        /// Setting the field to null after disposal means a repeated call is a no-op.
        /// </summary>
        private void DisposeCapturedBitmaps()
        {
            if (_bmpCaptured != null) { _bmpCaptured.Dispose(); _bmpCaptured = null; }
        }
        #endregion ImageManager

        #region Event Wrapping
        /// <summary>
        /// Redraws the whole currently visible clip box, using the cached _ClipBox rather than a
        /// freshly calculated one.
        /// </summary>
        private void RefreshImage()
        {
            RefreshImage(this.ClipBox);
        }
        private void RefreshImage(System.Drawing.Rectangle r)
        {
            // Turns an x/y/width/height rectangle into corner form. For example, (10, 20, 100, 50)
            // becomes left 10, top 20, right 110, bottom 70.
            this.RefreshImage(new SymeLor.GeoMarketing.Shared.RECTANGLE(r.Left, r.Top, r.Left + r.Width, r.Top + r.Height));
        }
        private void RefreshImage(SymeLor.GeoMarketing.Shared.RECTANGLE r)
        {
            if (this._Layout == null) return;
            if (this._cachedImage == null) return;
            this.RefreshImage(SymeLor.GeoMarketing.Shared.Tools.ToRectangleArray(r));
        }
        /// <summary>
        /// The input rectangles are in pictLayout pixel coordinates. Each one goes through layout
        /// units into pixels of _cachedImage, whose origin is the clip box's top-left rather than
        /// the picture box's. Nothing is drawn without a layout, without a bitmap, or while
        /// pictLayout is hidden.
        /// </summary>
        private void RefreshImage(SymeLor.GeoMarketing.Shared.RECTANGLE[] rects)
        {
            if (this._Layout == null) return;
            if (this._cachedImage == null) return;
            if (pictLayout.Visible == false) return;

            // The GUI context may veto the refresh. A veto skips drawing and also skips the
            // AfterImageRefresh signal.
            if (_GuiContext != null)
            {
                System.ComponentModel.CancelEventArgs e = new CancelEventArgs(false);
                _GuiContext.BeforeRefreshImage(this, e);
                if (e.Cancel == true) return;
            }
            
            // rectsL holds one converted rectangle per input rectangle, in the same order, and is
            // what the page draw receives.
            SymeLor.GeoMarketing.Shared.RECTANGLE[] rectsL = new RECTANGLE[rects.Length];
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(this._cachedImage);

            for (int i = 0; i < rects.Length; i++)
            {
                rectsL[i] = this._DisplayContext.ToLayout(rects[i]);
                rectsL[i] = this._DisplayContext.FromLayoutToClipBoxPixel(rectsL[i]);
            }

            int State = Win.GetAsyncKeyState((int)System.Windows.Forms.Keys.Escape);

            if (this.WorkingPage != null)
            {
                // Holding Shift while a refresh runs first discards the page's draw cache, which
                // forces it to be rebuilt.
                if (Tools.IsShiftKeyDown() == true)
                {
                    this.WorkingPage.InvalidateDrawCache();
                }

                // _renderAsync decides between DrawCached and Draw. Both receive the feedback
                // interval and delegate, which lets DrawFeedback show progress, and the target
                // bitmap itself.
                if (_renderAsync)
                {
                    WorkingPage.DrawCached(g, rectsL, this.DisplayContext, _DrawFeedbackTime, _DrawFeedbackDelegate, false, (Bitmap)_cachedImage);
                }
                else
                {
                    WorkingPage.Draw(g, rectsL, this.DisplayContext, _DrawFeedbackTime, _DrawFeedbackDelegate, false, (Bitmap)_cachedImage);
                }
            }

            g.Dispose();
            

            // Raised after every refresh that got past the guards and the veto, even when
            // WorkingPage was null and nothing was drawn.
            this.Signal_AfterImageRefresh();
        }

        /// <summary>
        /// Every notifier here calls the GUI context before the public event, so the context always
        /// sees a change first.
        /// </summary>
        private void Signal_ActiveMapChanged()
        {
            if (_GuiContext != null) _GuiContext.ActiveMapChanged();
            if (ActiveMapChanged != null) ActiveMapChanged(this, new EventArgs());
        }
        private void Signal_MapMaximizedChanged()
        {
            if (_GuiContext != null) _GuiContext.MapMaximizedChanged();
            if (this.MapMaximizedChanged != null) this.MapMaximizedChanged(this, new EventArgs());
        }
        private void Signal_ViewChanged()
        {
            if (_GuiContext != null) _GuiContext.MapMaximizedChanged();
            if (this.MapMaximizedChanged != null) this.MapMaximizedChanged(this, new EventArgs());
        }
        private void Signal_ClickTypeChanged()
        {
            if (_GuiContext != null) _GuiContext.ClickTypeChanged(this);
            if (ClickTypeChanged != null) ClickTypeChanged(this, new EventArgs());
        }
        private void Signal_DisplayContextChanged()
        {
            if (_GuiContext != null) _GuiContext.DisplayContextChanged(this);
            if (this.DisplayContextChanged != null) DisplayContextChanged(this, new System.EventArgs());
        }
        /// <summary>
        /// The same Cancel flag is passed by reference to the GUI context and then to each
        /// subscriber in turn. Walking GetInvocationList lets the first handler that sets Cancel
        /// stop the rest. Returns true only when nobody cancelled, and false as soon as someone
        /// does.
        /// </summary>
        private bool Signal_MouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            bool Cancel = false;
            if (_GuiContext != null)
            {
                _GuiContext.MouseDown(this, e, ref Cancel);
                if (Cancel == true) return false;
            }
            if (MouseDown != null)
            {
                foreach (MouseHandler d in MouseDown.GetInvocationList())
                {
                    d(this, e, ref Cancel);
                if (Cancel == true) return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Uses the same veto chain as Signal_MouseDown; false means some handler claimed the move.
        /// </summary>
        private bool Signal_MouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            bool Cancel = false;
            if (_GuiContext != null)
            {
                _GuiContext.MouseMove(this, e, ref Cancel);
                if (Cancel == true) return false;
            }
            if (MouseMove != null)
            {
                foreach (MouseHandler d in MouseMove.GetInvocationList())
                {
                    d(this, e, ref Cancel);
                    if (Cancel == true) return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Uses the same veto chain; a false result tells the caller that a handler cancelled the
        /// mouse-up.
        /// </summary>
        private bool Signal_MouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            bool Cancel = false;
            if (_GuiContext != null)
            {
                _GuiContext.MouseUp(this, e, ref Cancel);
                if (Cancel == true) return false;
            }
            if (MouseUp != null)
            {
                foreach (MouseHandler d in MouseUp.GetInvocationList())
                {
                    d(this, e, ref Cancel);
                    if (Cancel == true) return false;
                }

            }
            return true;
        }
        /// <summary>
        /// Uses the same veto chain for wheel input.
        /// </summary>
        private bool Signal_MouseWheel(System.Windows.Forms.MouseEventArgs e)
        {
            bool Cancel = false;
            if (_GuiContext != null)
            {
                _GuiContext.MouseWheel(this, e, ref Cancel);
                if (Cancel == true) return false;
            }
            if (MouseWheel != null)
            {
                foreach (MouseHandler d in MouseWheel.GetInvocationList())
                {
                    d(this, e, ref Cancel);
                    if (Cancel == true) return false;
                }

            }
            return true;
        }
        /// <summary>
        /// Uses the same veto chain for double clicks.
        /// </summary>
        private bool Signal_MouseDoubleClick(System.Windows.Forms.MouseEventArgs e)
        {
            bool Cancel = false;
            if (_GuiContext != null)
            {
                _GuiContext.MouseDoubleClick(this, e, ref Cancel);
                if (Cancel == true) return false;
            }
            if (MouseDoubleClick != null)
            {
                foreach (MouseHandler d in MouseDoubleClick.GetInvocationList())
                {
                    d(this, e, ref Cancel);
                    if (Cancel == true) return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Enter and leave cannot be cancelled; both the GUI context and the subscribers are told
        /// every time.
        /// </summary>
        private void Signal_MouseEnter()
        {
            if (_GuiContext != null)
            {
                _GuiContext.MouseEnter(this);
            }
            if (MouseEnter != null) MouseEnter(this, new EventArgs());

        }
        private void Signal_MouseLeave()
        {
            if (_GuiContext != null)
            {
                _GuiContext.MouseLeave(this);
            }
            if (MouseLeave != null) MouseLeave(this, new EventArgs());
        }
        /// <summary>
        /// Passes the raw Keys value, including modifier bits, through the same veto chain used for
        /// mouse input.
        /// </summary>
        private bool Signal_KeyPressed(System.Windows.Forms.Keys keyData)
        {
            bool Cancel = false;
            if (_GuiContext != null)
            {
                _GuiContext.KeyPressed(this, keyData, ref Cancel);
                if (Cancel == true) return false;
            }
            if (KeyPressed != null)
            {
                foreach (KeyHandler d in KeyPressed.GetInvocationList())
                {
                    d(this, keyData, ref Cancel);
                    if (Cancel == true) return false;
                }
            }
                return true;
        }

        /// <summary>
        /// While _LayoutSelectionChangedEventEnabled is false, neither the GUI context nor the
        /// subscribers hear of selection changes.
        /// </summary>
        private void Signal_LayoutSelectionChanged()
        {
                if (this._LayoutSelectionChangedEventEnabled == true)
                {
                    if (_GuiContext != null) _GuiContext.LayoutSelectionChanged(this);
                    if (LayoutSelectionChanged != null) LayoutSelectionChanged(this, new EventArgs());
            }
        }
        private void Signal_AfterPaint(System.Windows.Forms.PaintEventArgs e)
        {
            if (_GuiContext != null) _GuiContext.AfterPaint(this, e);
            if (AfterPaint != null) AfterPaint(this, e);
        }
        private void Signal_AfterImageRefresh()
        {
            if (_GuiContext != null) _GuiContext.AfterImageRefresh(this);
            if (AfterImageRefresh != null) AfterImageRefresh(this, new EventArgs());
        }

        /// <summary>
        /// Internal so that other classes in the assembly can report exceptions. The result is
        /// false when any handler set Cancel, and true when all handlers let it through.
        /// </summary>
        internal bool Signal_UnexpectedExceptionOccured(System.Exception e)
        {
            bool Cancel = false;
            
            if (_GuiContext != null)
            {
                _GuiContext.UnexpectedExceptionOccured(this, e, ref Cancel);
                if (Cancel == true) return false;
            }

            if (UnexpectedExceptionOccured != null)
            {
                foreach (UnexpectedExceptionOccuredHandler d in UnexpectedExceptionOccured.GetInvocationList())
                {
                    d(this, e, ref Cancel); if (Cancel == true) return false;
                }

            }
            return true;
        }
        #endregion

        #region Dirty Rectangles / ClipBox
        /// <summary>
        /// Appends every rectangle without checking for duplicates. Once the list holds more than
        /// 10 entries, it is replaced by whatever CompressRects returns. For example, 9 stored plus
        /// 3 added gives 12, which triggers compression.
        /// </summary>
        private void AddDirtyRects(SymeLor.GeoMarketing.Shared.RECTANGLE[] rects)
        {
            for (int idx = 0; idx < rects.Length; idx++)
            {
                _DirtyRectangles.Add(rects[idx]);
            }

            if (_DirtyRectangles.Count > 10)
            {
                SymeLor.GeoMarketing.Shared.RECTANGLE[] compressed = new RECTANGLE[_DirtyRectangles.Count];
                _DirtyRectangles.CopyTo(compressed);
                compressed = CompressRects(compressed);
                _DirtyRectangles.Clear();
                for (int idx = 0; idx < compressed.Length; idx++)
                {
                    _DirtyRectangles.Add(compressed[idx]);
                }
            }
        }

        /// <summary>
        /// Returns the clip box recorded by the last SyncDisplayContextAndImage, which can lag
        /// behind the one CalcClipBox would compute now.
        /// </summary>
        private SymeLor.GeoMarketing.Shared.RECTANGLE ClipBox
        {
            get { return _ClipBox; }
        }

        /// <summary>
        /// Returns the part of pictLayout that lies inside the control's client area, in
        /// pictLayout's own coordinates. A picture box entirely outside the client area gives an
        /// all-zero rectangle.
        /// </summary>
        private SymeLor.GeoMarketing.Shared.RECTANGLE CalcClipBox()
        {
            int left = 0;
            int top = 0;
            int right = 0;
            int bottom = 0;
            int clientWidth = this.ClientSize.Width;
            int clientHeight = this.ClientSize.Height;

            // A negative Left means the picture is scrolled left, so the visible part starts that
            // many pixels into it. For example, Left -150 gives left 150.
            if (pictLayout.Left < 0)
            {
                left = Math.Abs(pictLayout.Left);
            }
            else
            {
                if (pictLayout.Left > clientWidth) return new RECTANGLE(0, 0, 0, 0);
                left = 0;
            }

            if (pictLayout.Right > clientWidth)
            {
                // Example with a client width of 800 and a picture 1200 wide. At Left -150, right
                // is 150 + 800 = 950, so columns 150 to 950 are visible. At Left 100 with width
                // 900, right is 800 - 100 = 700.
                right = (left == 0) ? clientWidth - pictLayout.Left : left + clientWidth;
            }
            else
            {
                if (pictLayout.Right < 0) return new RECTANGLE(0, 0, 0, 0);
                // The picture ends inside the client area, so the visible part runs to its full
                // width.
                right = pictLayout.Width;
            }

            if (pictLayout.Top < 0)
            {
                top = Math.Abs(pictLayout.Top);
            }
            else
            {
                if (pictLayout.Top > clientHeight) return new RECTANGLE(0, 0, 0, 0);
                top = 0;
            }

            if (pictLayout.Bottom > clientHeight)
            {
                // The vertical calculation mirrors the horizontal one, using Top, Bottom and the
                // client height.
                bottom = (top == 0) ? clientHeight - pictLayout.Top : top + clientHeight;
            }
            else
            {
                if (pictLayout.Bottom < 0) return new RECTANGLE(0, 0, 0, 0);
                bottom = pictLayout.Height;
            }

            return new RECTANGLE(left, top, right, bottom);
        }

        /// <summary>
        /// Returns the previous value so the caller can restore it after a block of changes.
        /// </summary>
        private bool EnableLayoutEvent(bool enable)
        {
            bool previous = _LayoutEventEnabled;
            _LayoutEventEnabled = enable;
            return previous;
        }

        /// <summary>
        /// Uses pictLayout's client rectangle, so the origin is 0,0 and the right and bottom edges
        /// equal its client width and height.
        /// </summary>
        private SymeLor.GeoMarketing.Shared.RECTANGLE DisplayControltRectangle
        {
            get
            {
                System.Drawing.Rectangle client = pictLayout.ClientRectangle;
                return new RECTANGLE(client.Left, pictLayout.ClientRectangle.Top, pictLayout.ClientRectangle.Right, pictLayout.ClientRectangle.Bottom);
            }
        }
        #endregion

        #region Arrange / Scroll
        /// <summary>
        /// Sizes pictLayout to CalcDimensionInPixel and centres it in the area not covered by a
        /// visible scrollbar. For example, with a control width of 1000, a bar 17 wide and a
        /// picture 600 wide, left is 983 / 2 - 300 = 191. A picture larger than the control gets a
        /// negative offset.
        /// </summary>
        private void ArrangePictureBox()
        {
            int left, top;
            System.Drawing.Size size = CalcDimensionInPixel();

            // Layout events are switched off while the size and location change and then set back
            // to their earlier value, not forced on.
            bool layoutEventEnabled = _LayoutEventEnabled;
            _LayoutEventEnabled = false;

            if (size.Width != pictLayout.Width || size.Height != pictLayout.Height)
            {
                pictLayout.Width = size.Width;
                pictLayout.Height = size.Height;
            }

            // The scrollbar checks run after the resize, so they use the new picture size.
            if (VScrollbarVisible())
                left = (this.Width - vScrollBar1.Width) / 2 - pictLayout.Width / 2;
            else
                left = this.Width / 2 - pictLayout.Width / 2;

            if (HScrollbarVisible())
                top = (this.Height - hScrollBar1.Height) / 2 - pictLayout.Height / 2;
            else
                top = this.Height / 2 - pictLayout.Height / 2;

            pictLayout.Location = new System.Drawing.Point(left, top);

            _LayoutEventEnabled = layoutEventEnabled;
        }

        /// <summary>
        /// The vertical bar sits on the right edge and the horizontal bar on the bottom edge. Each
        /// is shortened by the other's thickness when both show, and label1 then fills the corner
        /// square between them.
        /// </summary>
        private void ArrangeScrollbars()
        {
            bool hVisible = false;
            bool vVisible = false;

            if (VScrollbarVisible())
            {
                vScrollBar1.Location = new System.Drawing.Point(this.ClientSize.Width - vScrollBar1.Width, 0);
                if (HScrollbarVisible())
                    vScrollBar1.Height = this.ClientSize.Height - hScrollBar1.Height;
                else
                    vScrollBar1.Height = this.ClientSize.Height;
                vScrollBar1.Visible = true;
                vVisible = true;
            }
            else
            {
                vScrollBar1.Visible = false;
                vVisible = false;
            }

            if (HScrollbarVisible())
            {
                hScrollBar1.Location = new System.Drawing.Point(0, this.ClientSize.Height - hScrollBar1.Height);
                if (VScrollbarVisible())
                    hScrollBar1.Width = this.ClientSize.Width - vScrollBar1.Width;
                else
                    hScrollBar1.Width = this.ClientSize.Width;
                hScrollBar1.Visible = true;
                hVisible = true;
            }
            else
            {
                hScrollBar1.Visible = false;
                hVisible = false;
            }

            if (vVisible && hVisible)
            {
                label1.Location = new System.Drawing.Point(hScrollBar1.Width, vScrollBar1.Height);
                label1.Visible = true;
            }
            else
            {
                label1.Visible = false;
            }

            // When the picture overflows, the scroll range runs from -40 to the overflow plus 80,
            // leaving a margin on both sides. For example, a picture 1500 high in a control 1000
            // high gets a range of -40 to 580. The range is left unchanged when the picture fits.
            if (vVisible && pictLayout.Height > this.Height)
            {
                vScrollBar1.Minimum = -40;
                vScrollBar1.Maximum = pictLayout.Height - this.Height + 80;
            }
            if (hVisible && pictLayout.Width > this.Width)
            {
                hScrollBar1.Minimum = -40;
                hScrollBar1.Maximum = pictLayout.Width - this.Width + 80;
            }
        }

        /// <summary>
        /// A vertical bar is needed when the picture is taller than the client area. It is also
        /// needed when the picture is wider, so that a horizontal bar appears, and the height plus
        /// that bar then no longer fits. For example, a 600-high client, a picture 590 high and a
        /// bar 17 high give 607 &gt; 600, so the result is true.
        /// </summary>
        private bool VScrollbarVisible()
        {
            System.Drawing.Size size = pictLayout.ClientSize;
            if (size.Height > this.ClientSize.Height) return true;
            if (size.Width > this.ClientSize.Width)
            {
                if (size.Height + hScrollBar1.Height > this.ClientSize.Height) return true;
            }
            return false;
        }

        /// <summary>
        /// Mirrors VScrollbarVisible with the axes swapped, so the two bars agree when one of them
        /// pushes the other into view.
        /// </summary>
        private bool HScrollbarVisible()
        {
            System.Drawing.Size size = pictLayout.ClientSize;
            if (size.Width > this.ClientSize.Width) return true;
            if (size.Height > this.ClientSize.Height)
            {
                if (size.Width + vScrollBar1.Width > this.ClientSize.Width) return true;
            }
            return false;
        }

        /// <summary>
        /// Hides all three edit text boxes without writing their text back. Without a layout, or
        /// with a zero client height, the picture box simply fills the client area and both bars
        /// are hidden.
        /// </summary>
        private void ReArrangeAll()
        {
            _TextBox.Visible = false;
            _LegendItemTextBox.Visible = false;
            _TableTextBox.Visible = false;

            if (this._Layout == null || this.ClientSize.Height == 0)
            {
                pictLayout.Location = new System.Drawing.Point(0, 0);
                pictLayout.Size = this.ClientSize;
                vScrollBar1.Visible = false;
                hScrollBar1.Visible = false;
                return;
            }

            // Remembers each scroll position as Value divided by the range span, using 0.5 for a
            // hidden bar, so the position survives the rearrangement below.
            float vRatio = VScrollbarVisible() ? (float)vScrollBar1.Value / (float)(vScrollBar1.Maximum - vScrollBar1.Minimum) : 0.5f;
            float hRatio = HScrollbarVisible() ? (float)hScrollBar1.Value / (float)(hScrollBar1.Maximum - hScrollBar1.Minimum) : 0.5f;

            ArrangePictureBox();
            ArrangeScrollbars();

            if (VScrollbarVisible())
            {
                // The stored ratio is multiplied by the new span, and the result is clamped to the
                // bar's range. For example, 290 over a span of 620 gives about 0.468, which
                // becomes 468 on a span of 1000. The picture is then moved by the negated value.
                int value = (int)Math.Round((double)((vScrollBar1.Maximum - vScrollBar1.Minimum) * vRatio));
                if (value < vScrollBar1.Minimum) vScrollBar1.Value = vScrollBar1.Minimum;
                else if (value > vScrollBar1.Maximum) vScrollBar1.Value = vScrollBar1.Maximum;
                else vScrollBar1.Value = value;
                pictLayout.Top = -vScrollBar1.Value;
            }

            if (HScrollbarVisible())
            {
                int value = (int)Math.Round((double)((hScrollBar1.Maximum - hScrollBar1.Minimum) * hRatio));
                if (value < hScrollBar1.Minimum) hScrollBar1.Value = hScrollBar1.Minimum;
                else if (value > hScrollBar1.Maximum) hScrollBar1.Value = hScrollBar1.Maximum;
                else hScrollBar1.Value = value;
                pictLayout.Left = -hScrollBar1.Value;
            }

            pictLayout.SendToBack();

            // _PaintEnabled is cleared around the invalidation and then set back to whatever it
            // was before.
            bool paintEnabled = _PaintEnabled;
            _PaintEnabled = false;
            this.Invalidate();
            _PaintEnabled = paintEnabled;
        }

        /// <summary>
        /// s is the scroll step in pixels. A new bitmap the size of the new clip box is filled with
        /// the still-visible block of the old _cachedImage, and only the exposed strip is rendered
        /// again. A zero step, or no layout or bitmap, returns at once.
        /// </summary>
        private void ScrollPicture(System.Drawing.Size s)
        {
            if (this._Layout == null) return;
            if (this._cachedImage == null) return;
            if (s.Width == 0 && s.Height == 0) return;

            int delta = 0;
            System.Drawing.Rectangle source = new System.Drawing.Rectangle(0, 0, 0, 0);
            System.Drawing.Rectangle target = new System.Drawing.Rectangle(0, 0, 0, 0);
            System.Drawing.Rectangle exposed = new System.Drawing.Rectangle(0, 0, 0, 0);

            // newClipBox is calculated fresh, while ClipBox still holds the previous value until
            // SyncDisplayContextAndImage runs after the swap. The branches below compare the two
            // to find out which old columns and rows remain visible.
            RECTANGLE newClipBox = CalcClipBox();
            System.Drawing.Rectangle clip = newClipBox.RectangleP;

            System.Drawing.Graphics screen = pictLayout.CreateGraphics();
            // The new bitmap is created compatible with pictLayout's screen Graphics, which is
            // released at once because only the bitmap is needed.
            System.Drawing.Bitmap newImage = new System.Drawing.Bitmap(clip.Width, clip.Height, screen);
            screen.Dispose();
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(newImage);

            // Map activation marking is removed from the old image before any pixels are copied
            // from it.
            ResetMapActivationFromCachedImage();

            // For a positive width step, the kept block always lands at the left of the new bitmap
            // and the strip to its right is exposed. For example, with an 800-wide image, a step
            // of 30 and neither edge visible, source columns 30 to 800 go to 0 to 770 and columns
            // 770 to 800 are exposed.
            if (s.Width > 0)
            {
                delta = s.Width;
                if (clip.Left == 0)
                {
                    source.Location = new System.Drawing.Point(0, 0);
                    source.Size = new System.Drawing.Size(_cachedImage.Width - delta, _cachedImage.Height);
                }
                else if (ClipBox.Left == 0)
                {
                    source.Location = new System.Drawing.Point(clip.Left, 0);
                    source.Size = new System.Drawing.Size(ClipBox.SizeP.Width - clip.Left, _cachedImage.Height);
                }
                else
                {
                    source.Location = new System.Drawing.Point(delta, 0);
                    source.Size = new System.Drawing.Size(_cachedImage.Width - delta, _cachedImage.Height);
                }
                target.Location = new System.Drawing.Point(0, 0);
                target.Size = source.Size;
                exposed.Location = new System.Drawing.Point(source.Width, 0);
                exposed.Size = new System.Drawing.Size(clip.Width - source.Width, clip.Height);
                g.DrawImage(_cachedImage, target, source, GraphicsUnit.Pixel);
            }
            else if (s.Width < 0)
            {
                delta = -s.Width;
                if (clip.Left + clip.Width == pictLayout.Width)
                {
                    source.Location = new System.Drawing.Point(0, 0);
                    source.Size = new System.Drawing.Size(_cachedImage.Width, _cachedImage.Height);
                }
                else if (ClipBox.Left + ClipBox.SizeP.Width == pictLayout.Width)
                {
                    source.Location = new System.Drawing.Point(0, 0);
                    source.Size = new System.Drawing.Size(clip.Width - delta, _cachedImage.Height);
                }
                else
                {
                    source.Location = new System.Drawing.Point(0, 0);
                    source.Size = new System.Drawing.Size(_cachedImage.Width - delta, _cachedImage.Height);
                }

                if (clip.Left == 0)
                {
                    target.Location = new System.Drawing.Point(ClipBox.Left, 0);
                    target.Size = source.Size;
                }
                else
                {
                    target.Location = new System.Drawing.Point(delta, 0);
                    target.Size = source.Size;
                }
                exposed.Location = new System.Drawing.Point(0, 0);
                exposed.Size = new System.Drawing.Size(delta + 5, clip.Height);
                g.DrawImage(_cachedImage, target, source, GraphicsUnit.Pixel);
            }

            // Vertical steps reuse the same source, target and exposed variables. When both
            // components are nonzero, these assignments replace the horizontal values and the
            // image is drawn again. A positive step exposes a strip of delta rows under the kept
            // block.
            if (s.Height > 0)
            {
                delta = s.Height;
                if (ClipBox.Top == 0)
                {
                    source.Location = new System.Drawing.Point(0, clip.Top);
                    source.Size = new System.Drawing.Size(_cachedImage.Width, ClipBox.SizeP.Height - clip.Top);
                }
                else
                {
                    source.Location = new System.Drawing.Point(0, delta);
                    source.Size = new System.Drawing.Size(_cachedImage.Width, ClipBox.SizeP.Height - delta);
                }
                target.Location = new System.Drawing.Point(0, 0);
                target.Size = new System.Drawing.Size(_cachedImage.Width, source.Height);
                exposed.Location = new System.Drawing.Point(0, source.Height);
                exposed.Size = new System.Drawing.Size(_cachedImage.Width, delta);
                g.DrawImage(_cachedImage, target, source, GraphicsUnit.Pixel);
            }
            else if (s.Height < 0)
            {
                delta = -s.Height;
                if (ClipBox.Top + ClipBox.SizeP.Height == pictLayout.Height)
                {
                    source.Location = new System.Drawing.Point(0, 0);
                    source.Size = new System.Drawing.Size(_cachedImage.Width, ClipBox.SizeP.Height);
                }
                else
                {
                    source.Location = new System.Drawing.Point(0, 0);
                    source.Size = new System.Drawing.Size(_cachedImage.Width, ClipBox.SizeP.Height - delta);
                }

                // For a negative height step, only the branch where the new clip does not start at
                // row 0 assigns an exposed strip at the top. Otherwise exposed keeps whatever the
                // earlier branches left in it.
                if (clip.Top == 0)
                {
                    if (ClipBox.Top == 0)
                    {
                        target.Location = new System.Drawing.Point(0, 0);
                        target.Size = source.Size;
                    }
                    else
                    {
                        target.Location = new System.Drawing.Point(0, ClipBox.Top);
                        target.Size = source.Size;
                    }
                }
                else
                {
                    target.Location = new System.Drawing.Point(0, delta);
                    target.Size = source.Size;
                    exposed.Location = new System.Drawing.Point(0, 0);
                    exposed.Size = new System.Drawing.Size(_cachedImage.Width, delta);
                }
                g.DrawImage(_cachedImage, target, source, GraphicsUnit.Pixel);
            }

            DrawMapActivationToCachedImage();

            // The old bitmap is disposed only after its last use, and the new one takes its place
            // before the display context is synchronised.
            g.Dispose();
            _cachedImage.Dispose();
            _cachedImage = newImage;

            SyncDisplayContextAndImage();

            // The exposed strip is in clip-box pixels. It is taken to layout units and then to
            // control pixels because RefreshImage expects control pixels and converts them back
            // itself. Nothing is redrawn when no strip was exposed.
            if (!exposed.IsEmpty)
            {
                RECTANGLE refresh = new RECTANGLE(exposed.Left, exposed.Top, exposed.Left + exposed.Width, exposed.Top + exposed.Height);
                refresh = _DisplayContext.FromClipBoxPixelToLayout(refresh);
                refresh = _DisplayContext.ToPixel(refresh);
                RefreshImage(refresh);
            }
        }

        /// <summary>
        /// Shows progress during a long draw. It copies the partly drawn cached image onto
        /// pictLayout at the clip-box offset, with map activation marking added only for that copy,
        /// and paints the selection on top. Returns false while Escape is held down, otherwise
        /// true.
        /// </summary>
        private bool DrawFeedback(SymeLor.GeoMarketing.Shared.RECTANGLE currentClipRect)
        {
            if (_cachedImage != null)
            {
                System.Drawing.Graphics g = pictLayout.CreateGraphics();
                DrawMapActivationToCachedImage();
                g.DrawImage(_cachedImage, new System.Drawing.Point(ClipBox.Left, ClipBox.Top));
                ResetMapActivationFromCachedImage();
                DrawSelection(g);
                g.Dispose();

                if (_GuiContext != null) _GuiContext.BeforeDoEventsWhileDrawFeedback(this);
                // Pumping messages with Application.DoEvents is optional, and the GUI context is
                // told before and after either way.
                if (_DoAllEventsWhileDrawFeedback) System.Windows.Forms.Application.DoEvents();
                if (_GuiContext != null) _GuiContext.AfterDoEventsWhileDrawFeedback(this);
            }

            bool escapePressed = Tools.IsKeyDown((short)System.Windows.Forms.Keys.Escape);
            return !escapePressed;
        }
        #endregion

        #region DisplayContext / Zoom
        /// <summary>
        /// Returns true when the bitmap must be redrawn. That happens after a display context
        /// re-init, a clip box change or a new bitmap allocation. It returns false without
        /// signalling when there is no layout or context, or when the picture box has zero width or
        /// height.
        /// </summary>
        private bool SyncDisplayContextAndImage()
        {
            bool imageChanged = false;
            bool contextChanged = false;

            if (this._Layout == null || this._DisplayContext == null) return false;
            if (DisplayControltRectangle.AbsWidth == 0 || DisplayControltRectangle.AbsHeight == 0) return false;

            SymeLor.GeoMarketing.Api.LayoutDisplayContext dc = _DisplayContext;
            RECTANGLE clipBox = CalcClipBox();

            // The layout size is the active page section's size normally, and the maximized map
            // rectangle's size while a map is maximized. The context is re-initialised when that
            // size or the pixel rectangle differs.
            if (!IsMapMaximized)
            {
                if (!dc.PixelRectangle.Equals(DisplayControltRectangle) || dc.LayoutSize != _ActivePage.Section.Size)
                {
                    dc.Init(DisplayControltRectangle, _ActivePage.Section.Size, AspectRatio);
                    imageChanged = true;
                    contextChanged = true;
                }
            }
            else
            {
                if (!dc.PixelRectangle.Equals(DisplayControltRectangle) || dc.LayoutSize != MaximizedMapRectangle.SizeL)
                {
                    dc.Init(DisplayControltRectangle, MaximizedMapRectangle.SizeL, AspectRatio);
                    imageChanged = true;
                    contextChanged = true;
                }
            }

            if (!clipBox.Equals(_ClipBox))
            {
                _ClipBox = clipBox;
                dc.ClipBox = clipBox;
                dc.ScreenClipBox = clipBox;
                contextChanged = true;
                imageChanged = true;
            }

            // The bitmap is reallocated only when its size differs from the clip box. A zero-sized
            // clip box leaves the existing bitmap in place.
            if (clipBox.SizeP.Width != 0 && clipBox.SizeP.Height != 0)
            {
                System.Drawing.Graphics g = pictLayout.CreateGraphics();
                if (_cachedImage == null)
                {
                    _cachedImage = new System.Drawing.Bitmap(clipBox.SizeP.Width, clipBox.SizeP.Height, g);
                    imageChanged = true;
                }
                else if (_cachedImage.Size != clipBox.SizeP)
                {
                    _cachedImage.Dispose();
                    _cachedImage = new System.Drawing.Bitmap(clipBox.SizeP.Width, clipBox.SizeP.Height, g);
                    imageChanged = true;
                }
                g.Dispose();
            }

            // DisplayContextChanged is raised at most once per call, however many of the checks
            // above changed the context.
            if (contextChanged) Signal_DisplayContextChanged();
            return imageChanged;
        }

        /// <summary>
        /// For any zoom type other than Custom, _Zoom is recomputed as a percentage of the fit
        /// factor, so 0.75 becomes 75. A Custom zoom is left unchanged.
        /// </summary>
        private void SyncZoomAndZoomType()
        {
            if (ZoomType != LayoutZoomType.Custom)
            {
                _Zoom = GetFitInZoom(ZoomType) * 100f;
            }
        }

        /// <summary>
        /// Clears the active map when the given point hits no element or hits a different element
        /// than the active map. Does nothing without a layout or an active map, or while a map is
        /// maximized.
        /// </summary>
        private void UpdateActiveMap(System.Drawing.Point ClickPointL)
        {
            if (this._Layout == null) return;
            if (this.ActiveMap == null) return;
            if (this.IsMapMaximized) return;

            SymeLor.GeoMarketing.Api.LayoutElement element = WorkingPage.GetElementAt(ClickPointL);
            if (element == null)
            {
                this.ActiveMap = null;
                return;
            }
            if (element.Key != this.ActiveMap.Key)
            {
                this.ActiveMap = null;
            }
        }
        #endregion

        #region Text Editing
        /// <summary>
        /// Writes the open text box's content into the TextElement kept in its Tag, closes the box,
        /// optionally deselects the element and redraws it. Returns true only when an edit was
        /// actually open, so Tag must hold a TextElement whenever the box is visible.
        /// </summary>
        private bool ResetEditingTextbox(bool deselect)
        {
            if (this._Layout != null && _TextBox.Visible)
            {
                SymeLor.GeoMarketing.Api.TextElement element = (SymeLor.GeoMarketing.Api.TextElement)_TextBox.Tag;
                element.Text = _TextBox.Text;
                _TextBox.Tag = null;
                _TextBox.Visible = false;
                if (deselect) SelectElement(element.Key, false);
                RefreshElement(element);
                return true;
            }
            return false;
        }

        private void ResetLegendItemTextBox()
        {
            if (this._Layout != null && _LegendItemTextBox.Visible)
            {
                // A cookie with an Editor takes priority and receives the text directly. Otherwise
                // ItemIndex -2 means the legend title, -3 means the subtitle, and any other value
                // is passed on as an item index.
                EditLegTextCookie cookie = (EditLegTextCookie)_LegendItemTextBox.Tag;
                if (cookie.Editor != null)
                {
                    cookie.Editor.SetText(_LegendItemTextBox.Text);
                    _LegendItemTextBox.Tag = null;
                    _LegendItemTextBox.Visible = false;
                    return;
                }

                if (cookie.ItemIndex == -2)
                    cookie.Legend.Title = _LegendItemTextBox.Text;
                else if (cookie.ItemIndex == -3)
                    cookie.Legend.Subtitle = _LegendItemTextBox.Text;
                else
                    cookie.Legend.SetItemText(cookie.ItemIndex, _LegendItemTextBox.Text);

                _LegendItemTextBox.Tag = null;
                _LegendItemTextBox.Visible = false;
            }
        }

        /// <summary>
        /// Commits the table cell edit to the row and column recorded in the cookie held in Tag,
        /// then clears Tag and hides the box.
        /// </summary>
        private void ResetTableTextBox()
        {
            if (this._Layout != null && _TableTextBox.Visible)
            {
                EditTableTextCookie cookie = (EditTableTextCookie)_TableTextBox.Tag;
                cookie.Table.SetText(cookie.Row, cookie.Column, _TableTextBox.Text);
                _TableTextBox.Tag = null;
                _TableTextBox.Visible = false;
            }
        }
        #endregion

        #region Tracking
        /// <summary>
        /// Runs an interactive drag of the selected objects with a FeedbackTool bounded by the
        /// whole layout rectangle. Elements are shifted only for a nonzero vector. OnlyClicked
        /// becomes true when the drag was not cancelled and did not move, meaning a plain click.
        /// </summary>
        private void ShiftSelectedObjects(System.Drawing.Point ClickPoint, out bool OnlyClicked)
        {
            OnlyClicked = false;
            if (this._Layout == null) return;

            pictLayout.Cursor = MyResources.Cursors.Move;

            FeedbackTool tool = new FeedbackTool(_DisplayContext.LayoutRectangle, _DisplayContext.LayoutRectangle, _DisplayContext);
            tool.SetRectangleChangeDelegates(new FeedbackTool.RectangleChangeDelegate(FbtDel_TrackRectangleChanging), new FeedbackTool.RectangleChangeDelegate(FbtDel_TrackRectangleChanged));

            _LayoutTrackType = LayoutTrackType.ShiftObjects;

            MultiPolygon polygons = GetPolygonsOfSelectedObjects();
            Vector shift = tool.Shift(ClickPoint, pictLayout, polygons);
            if (shift.x != 0 || shift.y != 0)
            {
                int[] keys = GetKeysOfSelectedObjects();
                WorkingPage.ShiftElements(keys, shift);
            }

            // The cursor goes back to CanMove after both completed and cancelled drags.
            pictLayout.Cursor = MyResources.Cursors.CanMove;

            OnlyClicked = !tool.Cancelled && shift.x == 0 && shift.y == 0;
        }
        #endregion
    }
}
