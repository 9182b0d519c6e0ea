/*
 * Covers page navigation and change notification for LayoutControl, together with helper types the
 * control relies on. The navigation methods reset the text editing boxes and clear the table
 * selection, keeping what ClearSelectionWithKeys returns. They then switch _ActivePage, and either
 * re-arrange or just refresh depending on whether the page size changes. Finally they restore the
 * selection and raise ActivePageChanged. MyResources keeps one reference-counted set of cursors
 * and edit images, and Strings looks up resource texts. The two serializable classes carry byte
 * payloads for the clipboard, LayoutDisplayControl hands keystrokes to the LayoutControl first,
 * and LayoutTooltip is a translucent top-most form that draws groups of text lines near the mouse.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;

using SymeLor.GeoMarketing;
using SymeLor.GeoMarketing.RegioControls.Cursor;

using Api = SymeLor.GeoMarketing.Api;
using Shared = SymeLor.GeoMarketing.Shared;
using Interfaces = SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.RegioControls
{   
    /// ***************************************************************************************
    /// <summary>
    ///  LayoutControl
    /// </summary>
    /// ***************************************************************************************
    public partial class LayoutControl : UserControl
    {
        #region PublicMethods
        /// <summary>
        /// Walks sections and their pages in layout order; once the active page has been passed,
        /// the next page visited becomes active. When the active page is the last one, the loops
        /// end without any change or event. Nothing happens while the master page is shown or a map
        /// is active.
        /// </summary>
        public void NextPage()
        {
            if (_ShowMasterPage) return;
            if (_ActiveMap != null) return;

            ResetEditingTextbox(true);
            ResetLegendItemTextBox();
            ResetTableTextBox();

            bool bNextFound = false;
            foreach (Api.Section section in _Layout.GetSections())
            {
                foreach (Api.Page page in section.GetPages())
                {
                    if (bNextFound)
                    {
                        // Switches only when the page found has a different key; either way the
                        // method returns at the first page after the active one.
                        if (_ActivePage.Key != page.Key)
                        {
                            // The array returned here is handed back to SetSelectedTables once the
                            // new page is shown.
                            int[] selTables = ClearSelectionWithKeys();
                            // Pages of one section share its size, so a move inside the same
                            // section only needs RefreshLayout, while a different section size
                            // calls for ReArrangeAll. The comparison must read the old page before
                            // _ActivePage is replaced.
                            bool reArrange = (! _ActivePage.Section.Size.Equals(page.Section.Size) );
                            _ActivePage = page;

                            if (reArrange) ReArrangeAll();
                            else RefreshLayout();
                            SetSelectedTables(selTables);
                            Signal_ActivePageChanged();
                        }
                        return;
                    }
                    if (page.Key == _ActivePage.Key) bNextFound = true;
                }
            }
        }
        /// <summary>
        /// Jumps to the layout's last page and does nothing when that page is already active.
        /// </summary>
        public void LastPage()
        {
            if (_ShowMasterPage) return;
            if (_ActiveMap != null) return;

            ResetEditingTextbox(true);
            ResetLegendItemTextBox();
            ResetTableTextBox();

            Api.Page page = _Layout.GetLastPage();
            // The size comparison below reads _ActivePage.Section, so it repeats the null test
            // and re-arranges when no page was active.
            if (_ActivePage == null || page.Key != _ActivePage.Key)
            {
                int[] selTables = ClearSelectionWithKeys();
                bool reArrange = (_ActivePage == null || ! _ActivePage.Section.Size.Equals(page.Section.Size) );
                _ActivePage = page;

                if (reArrange) ReArrangeAll();
                else RefreshLayout();
                SetSelectedTables(selTables);
                Signal_ActivePageChanged();
            }
        }
        /// <summary>
        /// Same steps as LastPage, with the first page of the layout as the target.
        /// </summary>
        public void FirstPage()
        {
            if (_ShowMasterPage) return;
            if (_ActiveMap != null) return;

            ResetEditingTextbox(true);
            ResetLegendItemTextBox();
            ResetTableTextBox();

            Api.Page page = _Layout.GetFirstPage();
            if (_ActivePage == null || page.Key != _ActivePage.Key)
            {
                int[] selTables = ClearSelectionWithKeys();
                bool reArrange = (_ActivePage == null || !_ActivePage.Section.Size.Equals(page.Section.Size));
                _ActivePage = page;

                if (reArrange) ReArrangeAll();
                else RefreshLayout();
                SetSelectedTables(selTables);
                Signal_ActivePageChanged();
            }
        }
        /// <summary>
        /// Unlike the other navigation methods, this one does not return when a map is active. The
        /// page is looked up by its number through _Layout.GetPage.
        /// </summary>
        public void SetPage(int page)
        {
            if (_ShowMasterPage) return;
            ResetEditingTextbox(true);
            ResetLegendItemTextBox();
            ResetTableTextBox();

            Api.Page newpage = _Layout.GetPage(page);
            if (_ActivePage == null || newpage.Key != _ActivePage.Key)
            {
                int[] selTables = new int[] { };
                // The selection is cleared only if the old active page can still be found by key
                // in ApiLayout; otherwise the empty array is what reaches SetSelectedTables.
                if (_ActivePage != null && ApiLayout.SearchPage(_ActivePage.Key) != null) selTables = this.ClearSelectionWithKeys();
                bool reArrange = (_ActivePage == null || !_ActivePage.Section.Size.Equals(newpage.Section.Size));
                _ActivePage = newpage;

                if (reArrange) ReArrangeAll();
                else RefreshLayout();
                SetSelectedTables(selTables);
                Signal_ActivePageChanged();
            }
        }
        /// <summary>
        /// Activates the given page without comparing keys, so passing the page that is already
        /// active still refreshes and raises ActivePageChanged. It needs an active page, because
        /// the size test reads _ActivePage.Section.
        /// </summary>
        public void SetPage(Api.Page page)
        {
            if (_ShowMasterPage) return;

            ResetEditingTextbox(true);
            ResetLegendItemTextBox();
            ResetTableTextBox();

            // The text boxes have already been reset by the time a page from another layout is
            // rejected here.
            if (page.Layout != _Layout) throw new ArgumentException("Page not Member of this Layout");

            int[] selTables = ClearSelectionWithKeys();
            bool reArrange = (!_ActivePage.Section.Size.Equals(page.Section.Size));
            _ActivePage = page;

            if (reArrange) ReArrangeAll();
            else RefreshLayout();
            SetSelectedTables(selTables);
            Signal_ActivePageChanged();
        }
        #endregion PublicMethods

        #region Events

        /// <summary>
        /// Handlers receive the new ActivePageIndex, which Signal_ActivePageChanged passes after
        /// the switch.
        /// </summary>
        public delegate void ActivePageChangedEventHandler(LayoutControl sender, Int32 pageIndex);

        /// <summary>
        /// alerts the client (GUI Context, e.g. toolbars) that the active page has changed
        /// </summary>
        private void Signal_ActivePageChanged()
        {
            // The GUI context is told first, then the ActivePageChanged handlers.
            if (_GuiContext != null)
            {
                _GuiContext.ActivePageChanged(this);
            }

            if (ActivePageChanged != null)
            {
                this.ActivePageChanged(this, this.ActivePageIndex);
            }
        }

        /// <summary>
        /// alerts the client (GUI Context, e.g. toolbars) that the master page display has changed
        /// </summary>
        private void Signal_MasterPageDisplayChanged()
        {
            if (_GuiContext != null)
            {
                _GuiContext.MasterPageDisplayChanged(this);
            }

            if (MasterPageDisplayChanged != null)
            {
                // Raised with null as the second argument; no event data is carried.
                this.MasterPageDisplayChanged(this, null);
            }
        }

        /// <summary>
        /// The ref Cancel flag lets a handler send a decision back to the code raising the event.
        /// </summary>
        public delegate void MouseHandler(LayoutControl sender, MouseEventArgs e, ref bool Cancel);
        public delegate void KeyHandler(LayoutControl sender, Keys keydata, ref bool Cancel);
        public delegate void AfterPaintHandler(LayoutControl sender, PaintEventArgs e);
        public delegate void UnexpectedExceptionOccuredHandler(LayoutControl sender, Exception e, ref bool cancel);
        private delegate void RefreshDelegate(Shared.RECTANGLE[] invRects);

        #endregion

        /// <summary>
        /// internal wrapper structs for parameters
        /// </summary>
        private struct EditTableTextCookie
        {
            public Api.TableElement Table;
            public Int32 Row;
            public Int32 Column;
            public EditTableTextCookie(Api.TableElement table, Int32 row, Int32 column)
            {
                this.Table = table;
                this.Row = row;
                this.Column = column;
            }
        }
        /// <summary>
        /// Refers either to one legend item, by legend and index, or to a legend text editor; the
        /// members of the other form are left null.
        /// </summary>
        private struct EditLegTextCookie
        {
            public Api.LegendElement Legend;
            public Api.MapLegendTextEditor Editor;
            public Int32 ItemIndex;

            public EditLegTextCookie(Api.LegendElement legend, Int32 itemindex)
            {
                this.Legend = legend;
                this.ItemIndex = itemindex;
                this.Editor = null;
            }
            /// <summary>
            /// ItemIndex is set to Int32.MinValue, which marks a cookie built from an editor rather
            /// than from a legend item.
            /// </summary>
            public EditLegTextCookie(Api.MapLegendTextEditor editor)
            {
                this.Editor = editor;
                this.Legend = null;
                this.ItemIndex = Int32.MinValue;
            }
        }
        private enum ReArrangeResult
        {
            Ok,
            NoChange,
            Cancel,
            ClickPointOutsideMap
        }
        private enum MaximizeMapMode
        {
            Unknown = 0,
            AnyMap = 1,
            ActiveMap = 2
        }
        private enum LayerSelectionType
        {
            Rectangle = 0,
            Ellipse = 1,
            Polygon = 2
        }
    }



    /// <summary>
    /// Shares one set of cursors and images across all users through a static load count, so every
    /// Load should be matched by one Unload.
    /// </summary>
    internal class MyResources
    {
		/// <summary>
		/// Number of Load calls not yet balanced by Unload.
		/// </summary>
		private static int _LoadCount = 0;

		private static Cursor.Cursors _Cursors;
        public static Cursor.Cursors Cursors
        {
            get
            {
                return _Cursors;
            }
        }

        /// <summary>
        /// The index must be one of the IMAGE_ constants below, 0 to 6; anything else throws
        /// IndexOutOfRangeException. A slot whose resource failed to load returns null.
        /// </summary>
        public static Image GetImage(int imageIndex)
        {
            return _Images[imageIndex];
        }

        internal const int IMAGE_EDIT_CUT = 0;
        internal const int IMAGE_EDIT_COPY = 1;
        internal const int IMAGE_EDIT_PASTE = 2;
        internal const int IMAGE_EDIT_GROUP = 3;
        internal const int IMAGE_EDIT_UNGROUP = 4;
        internal const int IMAGE_EDIT_DELETE = 5;
        internal const int IMAGE_BLINKSYMBOL = 6;
        private static Image[] _Images;

        /// <summary>
        /// Only the first call creates and loads the resources; later calls just raise the count,
        /// so repeated calls share the same cursor objects.
        /// </summary>
        public static void Load()
        {
            if (_LoadCount == 0)
            {
                _Cursors = new Cursor.Cursors();
                _Cursors.Load();

				LoadImages();
            }
			_LoadCount++;
        }

		/// <summary>
		/// Lowers the count and frees the resources when it stands at zero. After two Load calls,
		/// the first Unload goes from 2 to 1 and keeps the resources, and the second goes from 1 to
		/// 0 and disposes the cursors and images. The count never drops below zero.
		/// </summary>
		public static void Unload()
		{
			if (_LoadCount > 0) _LoadCount--;
			
			if (_LoadCount == 0)
			{
				_Cursors.Dispose();
				UnloadImages();
			}
		}

        /// <summary>
        /// The array has seven slots, one per IMAGE_ constant. A failing resource access only trips
        /// a debug assertion, leaving that slot and the ones after it null.
        /// </summary>
        private static void LoadImages()
        {
            try
            {
                _Images = new Image[7];
                _Images[IMAGE_EDIT_CUT] = RegioControls.Properties.Resources.EditCut;
                _Images[IMAGE_EDIT_COPY] = RegioControls.Properties.Resources.EditCopy;
                _Images[IMAGE_EDIT_PASTE] = RegioControls.Properties.Resources.EditPaste;
                _Images[IMAGE_EDIT_GROUP] = RegioControls.Properties.Resources.EditGroup;
                _Images[IMAGE_EDIT_UNGROUP] = RegioControls.Properties.Resources.EditUngroup;
                _Images[IMAGE_EDIT_DELETE] = RegioControls.Properties.Resources.EditDelete;
                _Images[IMAGE_BLINKSYMBOL] = RegioControls.Properties.Resources.BlinkSymbol;
            }
            catch
            {
                Debug.Assert(false);
            }
        }

		/// <summary>
		/// Skips null slots left by a failed load. The array itself is kept and is replaced by the
		/// next Load that starts from a zero count.
		/// </summary>
		private static void UnloadImages()
		{
			for (int i=0; i < _Images.Length; i++)
			{
				if (_Images[i] != null)
				{
					_Images[i].Dispose();
				}
			}
		}
    }

    internal class Strings
    {
        private static System.Resources.ResourceManager _rm;
        internal Strings()
        {
        }

        /// <summary>
        /// Creates the ResourceManager for the RcStrings resources of this assembly on the first
        /// call, and returns an unknown name unchanged. Because args is a params array, a call
        /// without extra arguments passes an empty array, not null. The text therefore still goes
        /// through String.Format, and any literal braces in it must be doubled.
        /// </summary>
        public static string Get(string name, params object[] args)
        {
            if (_rm == null)
                _rm = new System.Resources.ResourceManager("SymeLor.GeoMarketing.RegioControls.RcStrings",
                                                           Assembly.GetExecutingAssembly());

            if (_rm != null)
            {
                string val = _rm.GetString(name);
                if (val == null)
                    return name;
                else if (args == null)
                    return val;
                else
                    return String.Format(val, args);
            }
            else
                return "";
        }
    }

    #region ClipboardObjects
    /// <summary>
    /// Serializable so that an instance can be stored as clipboard data; it only carries the bytes
    /// assigned to Data.
    /// </summary>
    [Serializable]
    internal class LayoutElementClipboardObject
    {
        private byte[] _Data;

        public LayoutElementClipboardObject()
        {
        }

        public byte[] Data
        {
            get
            {
                return _Data;
            }
            set
            {
                _Data = value;
            }
        }
    }

    /// <summary>
    /// Like LayoutElementClipboardObject, but it also records the layer type, fixed at
    /// construction, that the bytes belong to.
    /// </summary>
    [Serializable]
    internal class LayerObjectsClipboardObject
    {
        private Api.LayerType _LayerType = Api.LayerType._INVALID_;
        public Api.LayerType LayerType
        {
            get
            {
                return _LayerType;
            }
        }

        private byte[] _Data;

        public LayerObjectsClipboardObject(Api.LayerType layerType)
        {
            _LayerType = layerType;
        }

        public byte[] Data
        {
            get
            {
                return _Data;
            }
            set
            {
                _Data = value;
            }
        }
    }

    #endregion ClipboardObjects

    #region LayoutDisplayControl
    /// ***************************************************************************************
    /// <summary>
    /// Hack for protected methods ProcessCmdKey and OnPaintBackground
    /// </summary>
    /// ***************************************************************************************
    internal class LayoutDisplayControl : UserControl
    {
        /// <summary>
        /// When false, OnPaintBackground skips the base call, so the background is not filled
        /// before painting.
        /// </summary>
        private bool _PaintBackgroundEventEnabled = true;

        internal LayoutControl LayoutControl
        {
            get
            {
                return _LayoutControl;
            }
            set
            {
                _LayoutControl = value;
            }
        }
        LayoutControl _LayoutControl;

        internal Boolean PaintBackgroundEventEnabled
        {
            get
            {
                return _PaintBackgroundEventEnabled;
            }
            set
            {
                _PaintBackgroundEventEnabled = value;
            }
        }

        /// <summary>
        /// Gives LayoutControl.ProcessKey the first look at each command key; a true result marks
        /// the key as handled and skips the base processing. LayoutControl must be assigned before
        /// the control receives keys.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (_LayoutControl.ProcessKey(keyData)) return true;

            return base.ProcessCmdKey (ref msg, keyData);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (_PaintBackgroundEventEnabled) base.OnPaintBackground(e);
        }
    }
    #endregion LayoutDisplayControl

    #region LayoutTooltip
    /// <summary>
    /// A translucent top-most tool window that lists lines of text beside the mouse pointer without
    /// taking focus. It forwards wheel and mouse-leave events to its LayoutControl.
    /// </summary>
    internal class LayoutTooltip : Form
    {
        /// <summary>
        /// The window is placed 15 pixels right of and 18 pixels below the pointer.
        /// </summary>
        private const int TOOLTIP_WINDOW_OFFSET_X = 15;
        private const int TOOLTIP_WINDOW_OFFSET_Y = 18;

        /// <summary>
        /// A group of lines drawn with one font and brush; groups are stacked with 3 pixels between
        /// them.
        /// </summary>
        internal struct TextSector
        {
            public Font Font;
            public Brush Brush;
            public string[] TextLines;
        }
        private TextSector[] _TextSectors;

        private LayoutControl _LayoutControl;
        /// <summary>
        /// One brush is shared by all tooltips and is never disposed here; sectors built with
        /// DefaultTooltipFontBrush share it.
        /// </summary>
        private static Brush _DefaultTextBrush = new SolidBrush(SystemColors.InfoText);

        public LayoutTooltip(LayoutControl lc)
        {
            _LayoutControl = lc;
            this.ControlBox = false;
            this.Text = "";
            // Windows gives a tool window without text and control box no caption; Mono still
            // takes one off its client area, so there the tooltip keeps to a single border.
            this.FormBorderStyle = Type.GetType("Mono.Runtime") == null ? FormBorderStyle.FixedToolWindow : FormBorderStyle.FixedSingle;
            this.BackColor = SystemColors.Info;
            this.ForeColor = SystemColors.InfoText;
            this.ShowInTaskbar = false;
            this.Opacity = 0.75;

            this.Paint += new PaintEventHandler(Handle_LayoutTooltip_Paint);
            this.MouseWheel += new MouseEventHandler(Handle_LayoutTooltip_MouseWheel);
            this.MouseLeave += new EventHandler(Handle_LayoutTooltip_MouseLeave);
        }

        /// <summary>
        /// fll a TextSector with the passed text, position  tooltip at mouse and show 
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="text"></param>
        public void Show(IWin32Window owner, string text)
        {
            _TextSectors = new TextSector[1];
            // Empty lines are dropped, so "A\r\n\r\nB" gives the two lines A and B.
            _TextSectors[0].TextLines = text.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            _TextSectors[0].Font = DefaultTooltipFont;
            _TextSectors[0].Brush = DefaultTooltipFontBrush;

            Point apptoolTipPoint = MousePosition;
            apptoolTipPoint.X += TOOLTIP_WINDOW_OFFSET_X;
            apptoolTipPoint.Y += TOOLTIP_WINDOW_OFFSET_Y;

            // Unlike ShowTooltip, this placement is not kept inside the owning form.
            Size size = CalcSize();
            Width = size.Width;
            Height = size.Height;
            Location = apptoolTipPoint;
            if (!Visible) base.Show(owner);    // don't do this more than once !!  - if visible , this form can be already shown via other route after owner.BeginInvoke
        }

        public void ShowTooltip(IWin32Window owner, TextSector[] textSectors)
        {
            try
            {
                if (textSectors == null) return;
                if (textSectors.Length == 0) return;
                // Copies the sector structs so the caller can reuse its array; the line arrays,
                // fonts and brushes inside them stay shared.
                _TextSectors = new TextSector[textSectors.Length];
                textSectors.CopyTo(_TextSectors, 0);

                Point appToolTip = MousePosition;
                Point toolTip = new Point(appToolTip.X + TOOLTIP_WINDOW_OFFSET_X, appToolTip.Y + TOOLTIP_WINDOW_OFFSET_Y);
                Size size = this.CalcSize();
    			
                Form owningForm = _LayoutControl.FindForm();
                if (owningForm != null)
                {
                    Point frm = owningForm.PointToScreen(new Point(0, 0));

                    // Pulls the window back inside the owning form's right and bottom client
                    // edges. Example: with the client right edge at screen x 1000, the pointer at
                    // 900 and a width of 200, the window would start at 915 and end at 1115. That
                    // makes x equal to -115, and the window moves to 800.
                    int x = (frm.X + owningForm.ClientSize.Width) - (toolTip.X + size.Width);
                    if (x < 0) toolTip.X += x;

                    int y = (frm.Y + owningForm.ClientSize.Height) - (toolTip.Y + size.Height);
                    if (y < 0) toolTip.Y += y;
                }
                Rectangle rc = new Rectangle(toolTip, size);
                // If the pulled-back window now covers the pointer, it flips to the upper left of
                // it instead. In the example, with the pointer covered, x becomes 900 - 200 - 15 =
                // 685.
                if (rc.Contains(appToolTip))
                {
                    toolTip.X = appToolTip.X - size.Width - TOOLTIP_WINDOW_OFFSET_X;
                    toolTip.Y = appToolTip.Y - size.Height - TOOLTIP_WINDOW_OFFSET_Y;
                }
                // A zero size means there was no text, and the window is not shown.
                if (size.Width > 0 && size.Height > 0)
                {
                    ClientSize = new Size(size.Width, size.Height);
                    Location = toolTip;
                    // Shown through Win32 so that the window does not take focus from the layout.
                    if (!Visible) ShowInactiveTopMost();
                }
            }
            catch
            { }
        }

        public void HideTooltip()
        {
            if (this.Visible)
            {
                // Hidden with the Win32 call, matching the Win32 show in ShowInactiveTopMost.
                Shared.Win.ShowWindow(Handle, (int)Shared.Win.enmShowWindow.SW_HIDE);
            }
        }

        /// <summary>
        /// Replaces the text of a tooltip that is already visible and moves it to the pointer
        /// offset, without the edge handling of ShowTooltip. Refresh then repaints it at once.
        /// </summary>
        public void UpdateContent(TextSector[] textSectors)
        {
            if (!this.Visible) return;

            if (textSectors == null) return;
            if (textSectors.Length == 0) return;
            _TextSectors = new TextSector[textSectors.Length];
            textSectors.CopyTo(_TextSectors, 0);

            Point appToolTip = MousePosition;
            appToolTip.X += TOOLTIP_WINDOW_OFFSET_X;
            appToolTip.Y += TOOLTIP_WINDOW_OFFSET_Y;

            Size size = this.CalcSize();

            this.SuspendLayout();

            this.Width = size.Width;
            this.Height = size.Height;
            this.Location = appToolTip;

            this.ResumeLayout(true);
            this.Refresh();
        }

        public static Font DefaultTooltipFont
        {
            get { return SystemFonts.StatusFont; }
        }

        public static Brush DefaultTooltipFontBrush
        {
            get { return _DefaultTextBrush; }
        }

        private void ShowInactiveTopMost()
        {
            Shared.Win.ShowWindow(this.Handle, (int)Shared.Win.enmShowWindow.SW_SHOWNOACTIVATE);
            // HWND_TOPMOST keeps the window above windows that are not top-most, and
            // SWP_NOACTIVATE again avoids taking focus. Position and size are passed unchanged.
            Shared.Win.SetWindowPos(this.Handle, new IntPtr(Shared.Win.HWND_TOPMOST), this.Left, this.Top, this.Width, this.Height, Shared.Win.SWP_NOACTIVATE);
        }

        /// <summary>
        /// Draws each line at the left edge and advances by its measured height, adding 3 pixels
        /// after each sector. It needs _TextSectors to be set by Show, ShowTooltip or UpdateContent
        /// before the first paint.
        /// </summary>
        private void Handle_LayoutTooltip_Paint(object sender, PaintEventArgs e)
        {
            float y = 0;
            for (int s = 0; s < _TextSectors.Length; s++)
            {
                for (int i = 0; i < _TextSectors[s].TextLines.Length; i++)
                {
                    e.Graphics.DrawString(_TextSectors[s].TextLines[i], _TextSectors[s].Font, _TextSectors[s].Brush, 0, y);
                    SizeF textsize = e.Graphics.MeasureString(_TextSectors[s].TextLines[i], _TextSectors[s].Font);
                    y += textsize.Height;
                }
                y += 3;
            }
        }
        /// <summary>
        /// Passes the wheel on, so turning it over the tooltip still reaches the layout.
        /// </summary>
        private void Handle_LayoutTooltip_MouseWheel(object sender, MouseEventArgs e)
        {
            this._LayoutControl.DoMouseWheel(sender, e);
        }
        /// <summary>
        /// LayoutControl decides what happens when the pointer leaves the tooltip.
        /// </summary>
        private void Handle_LayoutTooltip_MouseLeave(object sender, EventArgs e)
        {
            _LayoutControl.CheckTooltipOnMouseLeave();
        }

        /// <summary>
        /// Width is the widest line; height is the sum of all line heights plus 3 pixels between
        /// sectors, and a 5 pixel margin is added to both before rounding to whole pixels. Example:
        /// for two one-line sectors 80.6 and 100.2 wide and 12.4 high, the height is 12.4 + 3 +
        /// 12.4 + 5 = 32.8, giving 33, and the width is 100.2 + 5, giving 105. Sectors without
        /// lines add nothing, and no text at all yields 0 by 0.
        /// </summary>
        private Size CalcSize()
        {
            SizeF size = new SizeF(0, 0);

            Graphics g = this.CreateGraphics();
            for (int s = 0; s < _TextSectors.Length; s++)
            {
                if (_TextSectors[s].TextLines != null && _TextSectors[s].TextLines.Length > 0)
                {
                    for (int i = 0; i < _TextSectors[s].TextLines.Length; i++)
                    {
                        SizeF textsize = g.MeasureString(_TextSectors[s].TextLines[i], _TextSectors[s].Font);
                        size.Width = Math.Max(size.Width, textsize.Width);
                        size.Height += textsize.Height;
                    }
                    if (s < _TextSectors.Length - 1)
                    {
                        size.Height += 3;       // space between text sectors
                    }
                }
            }
            if (size.Width > 0 && size.Height > 0)
            {
                size.Width += 5;                      // space at right and bottom border of text
                size.Height += 5;
            }
            g.Dispose();
            return new Size((int)Math.Round(size.Width), (int)Math.Round(size.Height));
        }
    }
    #endregion LayoutTooltip
}
