/*
 * Full-screen, borderless slideshow that steps through the pages of a list of project layouts.
 * Navigation handlers move a layout position and a page index, then call showLayout, which renders
 * that page into a form-sized bitmap used as the background. When the position passes the last
 * layout, a black end screen is drawn; a click there closes the form, and so does any key other
 * than the back or restart keys. A right-click opens a popup menu built from the project's
 * bookmarks, whose entries redraw the current page with its maps moved to the chosen section.
 * StartShow draws the first slide.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Pairs a map bookmark with a map index. The bookmark menu stores one in each button's Tag,
    /// and CreateEmpty gives the value for a plain redraw that leaves the map sections alone.
    /// </summary>
    internal struct SlideshowBookmark
    {
        public MapBookmark Bookmark;
        public int MapIndex;

        internal SlideshowBookmark(int mapIndex, MapBookmark mapBookmark)
        {
            this.Bookmark = mapBookmark;
            this.MapIndex = mapIndex;
        }

        internal static SlideshowBookmark CreateEmpty()
        {
            return new SlideshowBookmark(-1, new MapBookmark());
        }

        /// <summary>
        /// A bookmark counts as empty when it has no name, zero scale and a central point of 0,0;
        /// showLayout then does not move the maps.
        /// </summary>
        internal bool IsEmpty()
        {
            return Bookmark.Name == null && Bookmark.Scale == 0 && Bookmark.CentralPoint.X == 0 && Bookmark.CentralPoint.Y == 0;
        }
    }

    internal class frmSilverScreen : System.Windows.Forms.Form
    {
        /// <summary>
        /// Layout keys in show order; a position equal to their count means the end screen.
        /// </summary>
        private string[] _LayoutKeys;
        private int _CurrentLayoutPos;
        /// <summary>
        /// Page inside the current layout; Int32.MaxValue stands for the last page and is resolved
        /// in showLayout once the page count is known.
        /// </summary>
        private int _CurrentLayoutPage;
        /// <summary>
        /// Page count of the layout drawn last, which forward navigation uses to choose between the
        /// next page and the next layout.
        /// </summary>
        private int _CurrentLayoutPageCount;
        private GuiManager _GuiManager;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ultraToolbarsManager1;
		private System.ComponentModel.IContainer components;
        /// <summary>
        /// Bitmap currently shown as BackgroundImage; each redraw replaces it and disposes the old
        /// one.
        /// </summary>
        private Bitmap _LayoutBitmap;
        private ImageList imageList1;
        private Infragistics.Win.UltraWinToolbars.PopupMenuTool _BookmarkMenu;

        public frmSilverScreen(GuiManager guiManager, string[] layoutKeys)
        {
            InitializeComponent();

            this.ultraToolbarsManager1.Style = GuiConstants.ContextMenuStyle;

            _CurrentLayoutPos = 0;
            _CurrentLayoutPage = 0;
            _LayoutKeys = layoutKeys;
            _GuiManager = guiManager;

            // The menu is created in code and registered with the toolbars manager before
            // InitBookmarkMenu runs, because that method keeps the "BookmarkMenu" key and fills
            // this menu.
            if (this._BookmarkMenu == null)
            { 
                this._BookmarkMenu = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("BookmarkMenu");
                this.ultraToolbarsManager1.Tools.Add(this._BookmarkMenu);
            }
            InitBookmarkMenu();
        }

        /// <summary>
        /// Draws nothing while the form has zero width or height. For a valid position it opens the
        /// layout if needed, resolves the last-page marker, optionally moves each map to the
        /// bookmark section, draws the page scaled to the form and then undoes these temporary
        /// changes. Past the last layout it draws the end text instead.
        /// </summary>
        private void showLayout(SlideshowBookmark slideshowBookmark)
        {
            if (Width > 0 && Height > 0)
            {
                Cursor = Cursors.WaitCursor;

                Bitmap oldBitmap = _LayoutBitmap;
                _LayoutBitmap = new Bitmap(Width, Height);
                Graphics graph = Graphics.FromImage(_LayoutBitmap);

                if (_CurrentLayoutPos < _LayoutKeys.Length)
                {
                    graph.Clear(Color.White);
                    Layout layout = GuiManager.RegioApplication.Project.Layouts[(string)_LayoutKeys[_CurrentLayoutPos]];

                    bool needsToClose = false;
                    // A layout that is not already open is loaded only for this drawing and closed
                    // again below.
                    if (!layout.IsLocalOpen)
                    {
                        GuiManager.RegioApplication.Project.LoadResource(layout);
                        needsToClose = true;
                    }

                    // Example: stepping back from layout 2 into layout 1, which has 4 pages, sets
                    // the page to 3.
                    if (_CurrentLayoutPage == int.MaxValue)
                        _CurrentLayoutPage = layout.PageCount - 1;

                    _CurrentLayoutPageCount = layout.PageCount;

                    Page page = (Page)layout.GetPage(_CurrentLayoutPage);

                    // Each slot keeps a map's centre and scale from before the bookmark is
                    // applied, so the map can be put back after drawing.
                    MapBookmark[] newMapBookmarks = (page.Maps == null) ? new MapBookmark[0] : new MapBookmark[page.Maps.Length];
                    for (int i = 0; i < newMapBookmarks.Length; i++)
                    {
                        newMapBookmarks[i] = new MapBookmark("empty", new Point(0, 0), 0);
                    }

                    if (!slideshowBookmark.IsEmpty() && page.Maps != null)
                    {
                        for (int i = 0; i < page.Maps.Length; i++)
                        {
                            Map map = page.Maps[i];
                            newMapBookmarks[i] = new MapBookmark("", map.CentralPoint, map.Scale);
                            map.ShowSection(slideshowBookmark.Bookmark.CentralPoint, slideshowBookmark.Bookmark.Scale);
                        }
                    }

                    // A layout whose window shows only its map would draw just that map in the window's extent:
                    // the slide shows the page, as File Send map as mail draws it.
                    Wizard.ExportWizard.AsThePageViewShows(layout, delegate { page.DrawTo( graph, new SymeLor.GeoMarketing.Shared.RECTANGLE(0, 0, _LayoutBitmap.Width, _LayoutBitmap.Height), true ); });

                    // A layout opened here is closed right away. One that was already open gets
                    // its maps moved back to the saved centre and scale.
                    if (needsToClose)
                    {
                        GuiManager.RegioApplication.Project.CloseResource(layout);
                        needsToClose = false;
                    }
                    else
                    {
                        if (!slideshowBookmark.IsEmpty() && page.Maps != null)
                        {
                            for (int i = 0; i < page.Maps.Length; i++)
                            {
                                page.Maps[i].ShowSection(newMapBookmarks[i].CentralPoint, newMapBookmarks[i].Scale);

                            }
                        }
                    }
                }
                else
                {
                    graph.Clear(Color.Black);

                    StringFormat stringFormat2 = new StringFormat();
                    stringFormat2.Alignment = StringAlignment.Center;
                    using (Font font = new Font("Arial", 10))
                        graph.DrawString(GuiManager.StringTable.Get("SlideshowFinished"), font, Brushes.White, new RectangleF(0, 0, Width, Height), stringFormat2);
                    stringFormat2.Dispose();
                }

                graph.Dispose();
                // The new bitmap is assigned before the old one is disposed, so the form never
                // refers to a released image.
                BackgroundImage = _LayoutBitmap;
                if (oldBitmap != null)
                    oldBitmap.Dispose();
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Rebuilds the popup from scratch. Every tool except "Back" and the menu itself is removed
        /// from the manager, then the menu receives Back, a default entry that redraws without
        /// moving maps, and one button per project bookmark keyed "-1/0", "-1/1" and so on.
        /// </summary>
        private void InitBookmarkMenu()
        {
            {
                #region Delete all non-essential tools

                Infragistics.Win.UltraWinToolbars.ToolBase toolBase = this.ultraToolbarsManager1.Tools["Back"];
                toolBase.SharedProps.Caption = GuiManager.StringTable.Get("frmSilverScreenBack");
                toolBase.SharedProps.AppearancesSmall.Appearance.Image = 0;

                List<string> tools = new List<string>();
                foreach (Infragistics.Win.UltraWinToolbars.ToolBase tool in this.ultraToolbarsManager1.Tools)
                {
                    if (tool.Key != "Back" && tool.Key != "BookmarkMenu")
                        tools.Add(tool.Key);
                }

                foreach(string key in tools)
                {
                    // Keys are collected first and removed in a second loop, so the Tools
                    // collection is not changed while it is being enumerated.
                    this.ultraToolbarsManager1.Tools.Remove(this.ultraToolbarsManager1.Tools[key]);
                }


                this._BookmarkMenu.Tools.Clear();
                this._BookmarkMenu.Tools.AddTool("Back");


                Infragistics.Win.UltraWinToolbars.ButtonTool newBookmarkButton = new Infragistics.Win.UltraWinToolbars.ButtonTool("-1/-1");
                newBookmarkButton.SharedProps.Caption = GuiManager.StringTable.Get("frmSilverScreenDefault");
                newBookmarkButton.SharedProps.Tag = SlideshowBookmark.CreateEmpty();
                this.ultraToolbarsManager1.Tools.Add(newBookmarkButton);
                this._BookmarkMenu.Tools.AddTool("-1/-1");

                #endregion
            }

            int bookmarkNr = 0;
            foreach (MapBookmark bookmark in GuiComponentAccessor.Instance.RegioApplication.Project.GetBookmarks())
            {
                // The counter gives each button its own key; the click handler reads the bookmark
                // from the Tag, not from the key.
                Infragistics.Win.UltraWinToolbars.ButtonTool newBookmarkButton = new Infragistics.Win.UltraWinToolbars.ButtonTool("-1/" + bookmarkNr);
                newBookmarkButton.SharedProps.Caption = bookmark.Name;
                newBookmarkButton.SharedProps.Tag = new SlideshowBookmark(-1, bookmark);
                this.ultraToolbarsManager1.Tools.Add(newBookmarkButton);
                this._BookmarkMenu.Tools.AddTool("-1/" + bookmarkNr);

                bookmarkNr++;
            }
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
                // The background bitmap belongs to the form and is released here together with the
                // components.
                if (_LayoutBitmap != null)
                    _LayoutBitmap.Dispose();
            }
            base.Dispose( disposing );
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool4 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Back");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSilverScreen));
            this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit();
            this.SuspendLayout();
            // 
            // ultraToolbarsManager1
            // 
            this.ultraToolbarsManager1.DesignerFlags = 0;
            this.ultraToolbarsManager1.DockWithinContainer = this;
            this.ultraToolbarsManager1.DockWithinContainerBaseType = typeof(System.Windows.Forms.Form);
            this.ultraToolbarsManager1.ImageListSmall = this.imageList1;
            this.ultraToolbarsManager1.ShowFullMenusDelay = 500;
            this.ultraToolbarsManager1.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.Office2007;
            buttonTool4.SharedPropsInternal.Caption = "Zurück";
            this.ultraToolbarsManager1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool4});
            this.ultraToolbarsManager1.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.ultraToolbarsManager1_ToolClick);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "arrow_left_blue.png");
            // 
            // frmSilverScreen
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.Name = "frmSilverScreen";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmSilverScreen_KeyUp);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.frmSilverScreen_MouseUp);
            this.Resize += new System.EventHandler(this.frmSilverScreen_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
        private void frmSilverScreen_Resize(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Draws the slide at the current position, initially the first page of the first layout,
        /// sized to the form as it is now.
        /// </summary>
        public void StartShow()
        {
            showLayout(SlideshowBookmark.CreateEmpty());
        }

        private void frmSilverScreen_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                // On the end screen any mouse button closes the form.
                if (_CurrentLayoutPos == _LayoutKeys.Length)
                {
                    Close();
                    return;
                }

                if (e.Button == MouseButtons.Left)
                {
                    // Example: with 2 layouts, the second having 3 pages, a left click at layout 1
                    // page 2 moves the position to 2. That equals the key count, so showLayout
                    // draws the end screen.
                    if (_CurrentLayoutPage < _CurrentLayoutPageCount - 1)
                    {
                        _CurrentLayoutPage++;
                        showLayout(SlideshowBookmark.CreateEmpty());
                    }
                    else if (_CurrentLayoutPos < _LayoutKeys.Length)
                    {
                        _CurrentLayoutPos++;
                        _CurrentLayoutPage = 0;
                        showLayout(SlideshowBookmark.CreateEmpty());
                    }
                }
                else if (e.Button == MouseButtons.Right)
                {
                    // The mouse coordinates are client coordinates and are converted to screen
                    // coordinates for the popup.
                    this._BookmarkMenu.ShowPopup(this.PointToScreen(new Point(e.X , e.Y)), this);
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void frmSilverScreen_KeyUp(object sender, KeyEventArgs e)
        {
            
            try
            {
                if (e.KeyCode == Keys.Escape)
                {
                    Close();
                }
                else if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Up)
                {
                    // Same forward logic as a left click, including closing from the end screen.
                    if (_CurrentLayoutPos == _LayoutKeys.Length)
                    {
                        Close();
                        return;
                    }

                    if (_CurrentLayoutPage < _CurrentLayoutPageCount - 1)
                    {
                        _CurrentLayoutPage++;
                        showLayout(SlideshowBookmark.CreateEmpty());
                    }
                    else if (_CurrentLayoutPos < _LayoutKeys.Length)
                    {
                        _CurrentLayoutPos++;
                        _CurrentLayoutPage = 0;
                        showLayout(SlideshowBookmark.CreateEmpty());
                    }
                }
                else if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Down)
                {
                    // Backward step: the previous page, or else the last page of the previous
                    // layout through the Int32.MaxValue marker. At the first page of the first
                    // layout nothing happens.
                    if (_CurrentLayoutPage > 0)
                    {
                        _CurrentLayoutPage--;
                        showLayout(SlideshowBookmark.CreateEmpty());
                    }
                    else if (_CurrentLayoutPos > 0)
                    {
                        _CurrentLayoutPos--;
                        _CurrentLayoutPage = Int32.MaxValue;
                        showLayout(SlideshowBookmark.CreateEmpty());
                    }
                }
                else if (e.KeyCode == Keys.F10)
                {
                    // Restarts the show at the first page of the first layout, also from the end
                    // screen.
                    _CurrentLayoutPos = 0;
                    _CurrentLayoutPage = 0;
                    showLayout(SlideshowBookmark.CreateEmpty());
                    e.Handled = true;
                }
                else 
                {
                    // Any other key closes the form only from the end screen.
                    if (_CurrentLayoutPos == _LayoutKeys.Length)
                        Close();
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void ultraToolbarsManager1_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            try
            {
                // "Back" mirrors the Left and Down keys.
                if (e.Tool.Key == "Back")
                {
                    if (_CurrentLayoutPage > 0)
                    {
                        _CurrentLayoutPage--;
                        showLayout(SlideshowBookmark.CreateEmpty());
                    }
                    else if (_CurrentLayoutPos > 0)
                    {
                        _CurrentLayoutPos--;
                        _CurrentLayoutPage = Int32.MaxValue;
                        showLayout(SlideshowBookmark.CreateEmpty());
                    }
                }
                else
                {
                    // Any other clicked tool is handled as a bookmark button whose Tag holds a
                    // SlideshowBookmark. The position is not changed, so the current page is
                    // redrawn with that section.
                    SlideshowBookmark slideshowBookmark = (SlideshowBookmark)e.Tool.SharedProps.Tag;
                    showLayout(slideshowBookmark);
                }

            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
    }
}
