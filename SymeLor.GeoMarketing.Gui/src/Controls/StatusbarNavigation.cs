/*
 * Implements a fixed-width status-bar strip whose visible tools change with the application state
 * passed to SetCurrentState: page navigation and page zoom for layouts, page zoom and a full-map
 * toggle for maps, and a zoom combo for layer tables. Most user actions are not carried out here
 * but raised as ToolClicked with a toolbar key and optional arguments. The exceptions are that the
 * two check boxes also write their state into the matching ribbon StateButtonTool first, and the
 * table zoom is written straight to the active layer table control. Listeners on
 * GuiComponentAccessor keep the page number, page count, master-page check and full-map check in
 * step with the active layout. The shared _Setting flag marks updates made by code, so the change
 * handlers do not echo them back as user clicks.
 */
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.Properties;
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using Infragistics.Win.UltraWinToolbars;
using System.Collections.Generic;
using static SymeLor.GeoMarketing.Gui.Dialogs;
using SymeLor.GeoMarketing.Gui.Controls;
using System.Xml.Serialization;
using System.Drawing;

namespace SymeLor.GeoMarketing.Gui.Controls
{
    partial class StatusbarNavigation : UserControl
    {
        #region Private members

        /// <summary>
        /// Width the status bar panel reserves for this control; it matches the 274-pixel size set
        /// in the designer.
        /// </summary>
        public static int ControlSizeInStatusBar = 274;

        /// <summary>
        /// Receives the toolbar key of the clicked tool plus its arguments, which are null for
        /// plain commands and a single zoom value for "ViewZoom".
        /// </summary>
        public delegate void ToolClickedEventHandler(string key, params object[] args);

        public event ToolClickedEventHandler ToolClicked;

        /// <summary>
        /// Mirrors an external maximized state without raising ViewMappingOnly: the check box is
        /// changed under _Setting, so ckbFullMap_CheckedChanged returns early.
        /// </summary>
        public void SetMapMaximized(bool maximized)
        {
            cbPageZoom.Enabled = !maximized;
            // Set before touching the check box, because changing Checked raises CheckedChanged
            // synchronously.
            _Setting = true;

            if (ckbFullMap.Checked != maximized)
            {
                ckbFullMap.Checked = maximized;
            }
            _Setting = false;
        }

        /// <summary>
        /// Guard read by the change handlers and EvaluatePageText; while true they ignore changes.
        /// It starts true, so user input is ignored until one of the sync methods (SetMapMaximized,
        /// SelectPageZoom, SelectTableZoom or the accessor event handlers) runs and clears it.
        /// </summary>
        private bool _Setting = true;

        /// <summary>
        /// Tool set currently shown; the Show methods compare against it so that repeated
        /// SetCurrentState calls with the same mode do not rebuild visibility.
        /// </summary>
        private ControlStatus _Status;

        /// <summary>
        /// Last accepted zoom texts, restored on Enter and whenever typed input is rejected.
        /// </summary>
        private string _oldPageZoomComboText = "";
        private string _oldTableZoomComboText = "";

        #endregion

        #region Constructor

        public StatusbarNavigation()
        {
            // InitializeComponent must run first: the tooltip, the combos and all buttons used
            // below are created there.
            InitializeComponent();
            InitializeTexts();
            FillZoomCombos();
            // Allows growth up to 300 pixels; the minimum is pinned to the current width, which
            // after InitializeComponent is the designed 274.
            MaximumSize = new Size(300, 20);
            MinimumSize = new Size(Width, 20);
            // The tools are first shown by SetCurrentState: shown here, before the control has a
            // window, the page box would make a window of its own under Mono, outside the status bar.
            InitListeners();
        }

        /// <summary>
        /// The control fills a status bar panel of the fixed ControlSizeInStatusBar width, so its tools
        /// keep their designed sizes: neither its own font (AutoScaleMode None) nor the main window's
        /// font scaling (AutoScaleBaseSize, which reaches it here) scales them.
        /// </summary>
        protected override void ScaleCore(float dx, float dy)
        {
        }
        #endregion

        #region Private methods

        private void ShowLayout()
        {
            // Skipped entirely when the layout tools are already shown, so enabled states set
            // elsewhere stay untouched.
            if (_Status != ControlStatus.Layout)
            {
                try
                {
                    SuspendLayout();
                    // False because layout is already suspended here; HideAll also resets _Status
                    // to None, which is overwritten below.
                    HideAll(false);
                    //set GUI state
                    btnDeletePage.Visible = true;
                    ckbMasterPage.Visible = true;
                    btnNewPage.Visible = true;
                    btnNewSection.Visible = true;
                    btnNextPage.Visible = true;
                    btnPreviousPage.Visible = true;
                    btnRotatePage.Visible = true;
                    cbPageZoom.Visible = true;
                    // Needed because HideAll always disables the page zoom combo.
                    cbPageZoom.Enabled = true;
                    lbPageCount.Visible = true;
                    tbPage.Visible = true;
                    _Status = ControlStatus.Layout;
                }
                finally
                {
                    // Runs even if a visibility change throws, so the panel is never left with
                    // layout suspended.
                    ResumeLayout();
                }
            }
        }

        private void ShowMap()
        {
            if (_Status != ControlStatus.Map)
            {
                try
                {
                    SuspendLayout();
                    HideAll(false);
                    //set GUI state
                    btnLayoutMode.Visible = true;
                    btnRotatePage.Visible = true;
                    cbPageZoom.Visible = true;
                    ckbFullMap.Visible = true;
                    _Status = ControlStatus.Map;
                }
                finally
                {
                    ResumeLayout();
                }
            }
            // Runs on every call, not only on a mode change: with the full map shown, page zoom
            // and rotation are disabled.
            if (ckbFullMap.Checked)
            {
                cbPageZoom.Enabled = false;
                btnRotatePage.Enabled = false;
            }
            else
            {
                cbPageZoom.Enabled = true;
                btnRotatePage.Enabled = true;
            }
        }

        /// <summary>
        /// Set while the table designer is open; it keeps the table zoom combo hidden even in table
        /// mode.
        /// </summary>
        private bool _TableDesignVisible;

        private void ShowTable()
        {
            if (_Status != ControlStatus.Table)
            {
                try
                {
                    SuspendLayout();
                    HideAll(false);
                    // The table mode shows only the zoom combo, and only when the designer is not
                    // active.
                    cbTableZoom.Visible = !_TableDesignVisible;
                    _Status = ControlStatus.Table;
                }
                finally
                {
                    ResumeLayout();
                }
            }
        }


        /// <summary>
        /// Hides every tool and sets _Status to None, so the next Show call always rebuilds. Pass
        /// true only when the caller has not already suspended layout, as SetCurrentState does.
        /// </summary>
        private void HideAll(bool suspend)
        {
            try
            {
                if (suspend)
                {
                    SuspendLayout();
                }
                btnDeletePage.Visible = false;
                btnLayoutMode.Visible = false;
                ckbMasterPage.Visible = false;
                btnNewPage.Visible = false;
                btnNewSection.Visible = false;
                btnNextPage.Visible = false;
                btnPan.Visible = false;
                btnPreviousPage.Visible = false;
                btnRotatePage.Visible = false;
                btnZoomIn.Visible = false;
                btnZoomOut.Visible = false;
                cbPageZoom.Visible = false;
                cbTableZoom.Visible = false;
                // Both branches disable the page zoom combo; the Show methods re-enable it where
                // it applies.
                if (ckbFullMap.Checked)
                {
                    cbPageZoom.Enabled = false;
                }
                else
                {
                    cbPageZoom.Enabled = false;
                }
                ckbFullMap.Visible = false;
                lbPageCount.Visible = false;
                tbPage.Visible = false;
                _Status = ControlStatus.None;
            }
            finally
            {
                if (suspend)
                {
                    ResumeLayout();
                }
            }
        }

        /// <summary>
        /// Subscribes to the accessor singleton; the layout-pages event is only hooked when
        /// RegioApplication already exists at construction.
        /// </summary>
        private void InitListeners()
        {
            GuiComponentAccessor.Instance.ActivePageChanged += new GuiComponentAccessor.LayoutClickTypeChangedHandler(Instance_ActivePageChanged);
            GuiComponentAccessor.Instance.ResourceActivated += new GuiComponentAccessor.ResourceActivatedHandler(Instance_ResourceActivated);
            if (GuiComponentAccessor.Instance.RegioApplication != null)
            {
                GuiComponentAccessor.Instance.RegioApplication.LayoutPagesChanged += new LayoutPagesChangedHandler(RegioApplication_LayoutPagesChanged);
            }
            GuiComponentAccessor.Instance.MapMaximizedChanged += new GuiComponentAccessor.ActiveMapChangedHandler(Instance_MapMaximizedChanged);

            GuiComponentAccessor.Instance.TableDesignActivated += Instance_TableDesignActivated;
            GuiComponentAccessor.Instance.TableDesignDeactivated += Instance_TableDesignDeactivated;
        }

        /// <summary>
        /// Restores the table zoom combo after the designer closes, but only while a layer table is
        /// active.
        /// </summary>
        private void Instance_TableDesignDeactivated()
        {
            _TableDesignVisible = false;
            if (GuiComponentAccessor.Instance.ActivatedLayerTable != null)
            {
                cbTableZoom.Visible = true;
            }
        }

        private void Instance_TableDesignActivated()
        {
            _TableDesignVisible = true;
            cbTableZoom.Visible = false;
        }

        /// <summary>
        /// Sets tooltip texts from the string table; ckbFullMap's text is later swapped by
        /// SetToolTextsWhenChangingMapMode.
        /// </summary>
        private void InitializeTexts()
        {
            toolTip1.SetToolTip(btnDeletePage, GuiManager.StringTable.Get("tbLayoutNavigationDeletePage_ToolTip"));
            toolTip1.SetToolTip(ckbFullMap, GuiManager.StringTable.Get("tbViewMappingOnly_ToolTip"));
            toolTip1.SetToolTip(btnLayoutMode, GuiManager.StringTable.Get("tbViewLayout_ToolTip"));
            toolTip1.SetToolTip(ckbMasterPage, GuiManager.StringTable.Get("tbLayoutNavigationMasterPage_ToolTip"));
            toolTip1.SetToolTip(btnNewPage, GuiManager.StringTable.Get("tbLayoutNavigationInsertPage_ToolTip"));
            toolTip1.SetToolTip(btnNewSection, GuiManager.StringTable.Get("tbLayoutNavigationNewSection_ToolTip"));
            toolTip1.SetToolTip(btnNextPage, GuiManager.StringTable.Get("tbLayoutNavigationNext_ToolTip"));
            toolTip1.SetToolTip(btnPan, GuiManager.StringTable.Get("tbMapSectionPan_ToolTip"));
            toolTip1.SetToolTip(btnPreviousPage, GuiManager.StringTable.Get("tbLayoutNavigationPrevious_ToolTip"));
            toolTip1.SetToolTip(btnRotatePage, GuiManager.StringTable.Get("tbFileTogglePageFormat_ToolTip"));
            toolTip1.SetToolTip(btnZoomIn, GuiManager.StringTable.Get("tbMapSectionZoom_ToolTip"));
            toolTip1.SetToolTip(btnZoomOut, GuiManager.StringTable.Get("tbMapSectionZoomBack_ToolTip"));
        }

        /// <summary>
        /// For a layout, shows its 1-based active page and page count, taken from the active layout
        /// control when it owns this layout, otherwise from the control GetLayoutControl returns.
        /// For a layer with an active table control, syncs the table zoom combo.
        /// </summary>
        void Instance_ResourceActivated(ProjectResource resource)
        {
            if (resource is Layout)
            {
                _Setting = true;
                if (GuiComponentAccessor.Instance.ActivatedLayoutControl != null && ((Layout)resource) == GuiComponentAccessor.Instance.ActivatedLayoutControl.ApiLayout)
                {
                    // GetPageIndex is zero-based, so page index 0 is shown as "1".
                    if (GuiComponentAccessor.Instance.ActivatedLayoutControl != null)
                        tbPage.Text = (GuiComponentAccessor.Instance.ActivatedLayoutControl.ApiLayout.GetPageIndex(GuiComponentAccessor.Instance.ActivatedLayoutControl.ActivePage) + 1).ToString();
                    lbPageCount.Text = "/ " + GuiComponentAccessor.Instance.ActivatedLayoutControl.ApiLayout.PageCount;
                }
                else
                {
                    // The looked-up control is used only when it is a RegioControls.LayoutControl;
                    // otherwise the texts keep their previous values.
                    var lc = GuiComponentAccessor.Instance.GetLayoutControl((Layout)resource);
                    if (lc != null && lc is SymeLor.GeoMarketing.RegioControls.LayoutControl)
                    {
                        tbPage.Text = (((SymeLor.GeoMarketing.RegioControls.LayoutControl)lc).ApiLayout.GetPageIndex(((SymeLor.GeoMarketing.RegioControls.LayoutControl)lc).ActivePage) + 1).ToString();
                        lbPageCount.Text = "/ " + ((SymeLor.GeoMarketing.RegioControls.LayoutControl)lc).ApiLayout.PageCount;

                    }
                }
                SetToolTextsWhenChangingMapMode();
                _Setting = false;
            }
            else if (resource is Layer && GuiComponentAccessor.Instance.ActivatedLayerTableControl != null)
            {
                _Setting = true;
                // SelectTableZoom clears _Setting again when it finishes.
                SelectTableZoom(GuiComponentAccessor.Instance.ActivatedLayerTableControl.TableZoom);
            }
        }

        /// <summary>
        /// Refreshes page number and count after pages are added or removed, but only for the
        /// active layout; changes to other layouts are ignored.
        /// </summary>
        void RegioApplication_LayoutPagesChanged(Layout layout, object[] pageKeys)
        {
            if (GuiComponentAccessor.Instance.ActivatedLayoutControl != null && layout == GuiComponentAccessor.Instance.ActivatedLayoutControl.ApiLayout)
            {
                tbPage.Text = (GuiComponentAccessor.Instance.ActivatedLayoutControl.ApiLayout.GetPageIndex(GuiComponentAccessor.Instance.ActivatedLayoutControl.ActivePage) + 1).ToString();
                lbPageCount.Text = "/ " + GuiComponentAccessor.Instance.ActivatedLayoutControl.ApiLayout.PageCount;
            }
        }

        /// <summary>
        /// Mirrors the active layout's map-maximized state into ckbFullMap. Maximized counts only
        /// when an active map exists as well; then page zoom is disabled.
        /// </summary>
        void Instance_MapMaximizedChanged(Layout layout)
        {
            _Setting = true;
            if (layout == GuiComponentAccessor.Instance.ActivatedLayoutControl.ApiLayout)
            {
                if (GuiComponentAccessor.Instance.ActivatedLayoutControl.IsMapMaximized && GuiComponentAccessor.Instance.ActivatedLayoutControl.ActiveMap != null)
                {
                    cbPageZoom.Enabled = false;
                    // Compared first so that Checked is only written when it differs.
                    if (!ckbFullMap.Checked)
                    {
                        ckbFullMap.Checked = true;
                    }
                }
                else
                {
                    cbPageZoom.Enabled = true;
                    if (ckbFullMap.Checked)
                    {
                        ckbFullMap.Checked = false;
                    }
                }
                SetToolTextsWhenChangingMapMode();
            }
            _Setting = false;
        }

        /// <summary>
        /// Reads the ribbon's ViewMappingOnly tool and uses the "Rev" caption and tooltip while it
        /// is checked, updating this control's full-map tooltip to match. Callers must set the
        /// ribbon tool's Checked before calling.
        /// </summary>
        private void SetToolTextsWhenChangingMapMode()
        {
            var ck = (StateButtonTool)GuiManager.Instance.Toolbar.UltraToolbarsManager.Tools["ViewMappingOnly"];
            if (ck.Checked)
            {
                ck.SharedProps.Caption = GuiManager.StringTable.Get("tbViewMappingOnlyRev_Caption");
                ck.SharedProps.ToolTipText = GuiManager.StringTable.Get("tbViewMappingOnlyRev_Tooltip");
                toolTip1.SetToolTip(ckbFullMap, GuiManager.StringTable.Get("tbViewMappingOnlyRev_Tooltip"));
            }
            else
            {
                ck.SharedProps.Caption = GuiManager.StringTable.Get("tbViewMappingOnly_Caption");
                ck.SharedProps.ToolTipText = GuiManager.StringTable.Get("tbViewMappingOnly_ToolTip");
                toolTip1.SetToolTip(ckbFullMap, GuiManager.StringTable.Get("tbViewMappingOnly_ToolTip"));
            }
        }

        /// <summary>
        /// Fills the combo boxes for the zoom steps.
        /// </summary>
        private void FillZoomCombos()
        {
            // The first three steps are named modes whose Value is the LayoutZoomType cast to int;
            // the rest are Custom percentages.
            ZoomStep step = new ZoomStep();
            step.Text = GuiManager.StringTable.Get("str_ZoomPage");
            step.Type = LayoutZoomType.Page;
            step.Value = (int)LayoutZoomType.Page;
            cbPageZoom.Items.Add(step);
            step = new ZoomStep();
            step.Text = GuiManager.StringTable.Get("str_ZoomHeight");
            step.Type = LayoutZoomType.Height;
            step.Value = (int)LayoutZoomType.Height;
            cbPageZoom.Items.Add(step);
            step = new ZoomStep();
            step.Text = GuiManager.StringTable.Get("str_ZoomWidth");
            step.Type = LayoutZoomType.Width;
            step.Value = (int)LayoutZoomType.Width;
            cbPageZoom.Items.Add(step);
            step = new ZoomStep();
            step.Text = "5%";
            step.Value = 5;
            step.Type = LayoutZoomType.Custom;
            cbPageZoom.Items.Add(step);
            step = new ZoomStep();
            step.Text = "10%";
            step.Value = 10;
            step.Type = LayoutZoomType.Custom;
            cbPageZoom.Items.Add(step);
            step = new ZoomStep();
            step.Text = "25%";
            step.Value = 25;
            step.Type = LayoutZoomType.Custom;
            cbPageZoom.Items.Add(step);
            // From 25% to 300% the same ZoomStep objects are added to both combos; the page combo
            // alone also has 5%, 10%, 500% and the named modes.
            cbTableZoom.Items.Add(step);
            step = new ZoomStep();
            step.Text = "50%";
            step.Value = 50;
            step.Type = LayoutZoomType.Custom;
            cbPageZoom.Items.Add(step);
            cbTableZoom.Items.Add(step);
            step = new ZoomStep();
            step.Text = "75%";
            step.Value = 75;
            step.Type = LayoutZoomType.Custom;
            cbPageZoom.Items.Add(step);
            cbTableZoom.Items.Add(step);
            step = new ZoomStep();
            step.Text = "100%";
            step.Value = 100;
            step.Type = LayoutZoomType.Custom;
            cbPageZoom.Items.Add(step);
            cbTableZoom.Items.Add(step);
            step = new ZoomStep();
            step.Text = "125%";
            step.Value = 125;
            step.Type = LayoutZoomType.Custom;
            cbPageZoom.Items.Add(step);
            cbTableZoom.Items.Add(step);
            step = new ZoomStep();
            step.Text = "150%";
            step.Value = 150;
            step.Type = LayoutZoomType.Custom;
            cbPageZoom.Items.Add(step);
            cbTableZoom.Items.Add(step);
            step = new ZoomStep();
            step.Text = "175%";
            step.Value = 175;
            step.Type = LayoutZoomType.Custom;
            cbPageZoom.Items.Add(step);
            cbTableZoom.Items.Add(step);
            step = new ZoomStep();
            step.Text = "200%";
            step.Value = 200;
            step.Type = LayoutZoomType.Custom;
            cbPageZoom.Items.Add(step);
            cbTableZoom.Items.Add(step);
            step = new ZoomStep();
            step.Text = "250%";
            step.Value = 250;
            step.Type = LayoutZoomType.Custom;
            cbPageZoom.Items.Add(step);
            cbTableZoom.Items.Add(step);
            step = new ZoomStep();
            step.Text = "300%";
            step.Value = 300;
            step.Type = LayoutZoomType.Custom;
            cbPageZoom.Items.Add(step);
            cbTableZoom.Items.Add(step);
            step = new ZoomStep();
            step.Text = "500%";
            step.Value = 500;
            step.Type = LayoutZoomType.Custom;
            cbPageZoom.Items.Add(step);
            // Starting with no selection lets typed or synced text show instead of a list entry.
            cbPageZoom.SelectedIndex = -1;
            cbTableZoom.SelectedIndex = -1;
        }

        /// <summary>
        /// Ignores page changes in layout controls other than the active one.
        /// </summary>
        void Instance_ActivePageChanged(SymeLor.GeoMarketing.RegioControls.LayoutControl layoutControl)
        {
            if (layoutControl == GuiComponentAccessor.Instance.ActivatedLayoutControl)
            {
                _Setting = true;
                // While the master page is shown there is no page number: the box is disabled and
                // set to a blank, and the count remains.
                if (layoutControl.ShowMasterPage)
                {
                    tbPage.Enabled = false;
                    tbPage.Text = " ";
                }
                else
                {
                    tbPage.Enabled = true;
                    tbPage.Text = (layoutControl.ApiLayout.GetPageIndex(layoutControl.ActivePage) + 1).ToString();
                }
                lbPageCount.Text = "/ " + layoutControl.ApiLayout.PageCount;
                // Changed under _Setting, so ckbMasterPage_CheckedChanged does not fire the
                // master-page tool back.
                ckbMasterPage.Checked = layoutControl.ShowMasterPage;
                _Setting = false;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Chooses the tool set from bit flags, checked in order: any of 8 or 240 selects the map
        /// tools, then 4 the layout tools, then 3840 the table tools, otherwise everything is
        /// hidden. For example 12 (8 | 4) shows the map tools, because the map test runs first.
        /// </summary>
        public void SetCurrentState(int toolbarState)
        {
            if (((toolbarState & 240) != 0) || 
                ((toolbarState & 8) != 0))
            {
                ShowMap();
                // Unlike ShowMap, this uses the layout control's own maximized flag rather than
                // the check box to enable page zoom.
                if (GuiComponentAccessor.Instance.ActivatedLayoutControl.IsMapMaximized)
                {
                    cbPageZoom.Enabled = false;
                }
                else
                {
                    cbPageZoom.Enabled = true;
                }
            }
            else if ((toolbarState & 4) != 0)
            {
                ShowLayout();
            }
            else if ((toolbarState & 3840) != 0)
            {
                ShowTable();
            }
            else
            {
                HideAll(true);
            }
        }

        #endregion

        #region Control event handling

        private void btnFirstPage_Click(object sender, EventArgs e)
        {
            FireToolClicked("LayoutNavigationFirst", null);
        }

        private void btnPreviousPage_Click(object sender, EventArgs e)
        {
            FireToolClicked("LayoutNavigationPrevious", null);
        }

        /// <summary>
        /// The null check keeps clicks harmless when nobody has subscribed.
        /// </summary>
        private void FireToolClicked(string toolKey, object[] args)
        {
            if (ToolClicked != null)
            {
                ToolClicked(toolKey, args);
            }
        }

        private void btnNextPage_Click(object sender, EventArgs e)
        {
            FireToolClicked("LayoutNavigationNext", null);
        }


        private void btnLastPage_Click(object sender, EventArgs e)
        {
            FireToolClicked("LayoutNavigationLast", null);
        }

        private void btnZoomIn_Click(object sender, EventArgs e)
        {
            FireToolClicked("MapSectionZoom", null);
        }

        private void btnZoomOut_Click(object sender, EventArgs e)
        {
            FireToolClicked("MapSectionZoomBack", null);
        }

        private void btnPan_Click(object sender, EventArgs e)
        {
            FireToolClicked("MapSectionPan", null);
        }

        private void btnLayoutMode_Click(object sender, EventArgs e)
        {
            FireToolClicked("ViewLayout", null);
        }


        private void button1_Click(object sender, EventArgs e)
        {
            FireToolClicked("LayoutNavigationInsertPage", null);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            FireToolClicked("LayoutNavigationDeletePage", null);
        }

        private void button3_Click(object sender, EventArgs e)
        {
            FireToolClicked("LayoutNavigationNewSection", null);
        }


        /// <summary>
        /// Pushes the new state into the ribbon's master-page tool before firing, so the handler of
        /// the fired key sees the updated Checked value.
        /// </summary>
        private void ckbMasterPage_CheckedChanged(object sender, EventArgs e)
        {
            if (_Setting)
                return;
            var ck = (StateButtonTool)GuiManager.Instance.Toolbar.UltraToolbarsManager.Tools["LayoutNavigationMasterPage"];
            ck.Checked = ckbMasterPage.Checked;
            FireToolClicked("LayoutNavigationMasterPage", null);
        }

        private void btnRotatePage_Click(object sender, EventArgs e)
        {
            FireToolClicked("FileTogglePageFormat", new object[0]);
        }

       

        /// <summary>
        /// Accepts a 1-based page number from 1 to PageCount and switches the active layout to it.
        /// Anything else restores the active page's number: with 3 pages, "4", "0" or "abc" all
        /// show the current page again.
        /// </summary>
        private void EvaluatePageText()
        {
            // Skipped while text is being set by code, and while _Setting still has its initial
            // value.
            if (_Setting)
                return;
            SymeLor.GeoMarketing.RegioControls.LayoutControl layout = (SymeLor.GeoMarketing.RegioControls.LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl;
            if (layout == null)
                return;
            int pageNr = -1;
            if (int.TryParse(tbPage.Text, out pageNr) && pageNr <= layout.ApiLayout.PageCount && pageNr > 0)
            {
                layout.SetPage(layout.ApiLayout.GetPage(pageNr - 1));
            }
            else
            {
                tbPage.Text = (layout.GetPageIndex(layout.ActivePage.Key) + 1).ToString();
            }
        }

        /// <summary>
        /// Fires "ViewZoom" with a single argument: the percentage for Custom steps, or the
        /// LayoutZoomType as int for Page, Height and Width.
        /// </summary>
        private void cbPageZoom_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_Setting)
                return;
            if (cbPageZoom.SelectedItem is ZoomStep)
            {
                object[] param = new object[1];
                if (((ZoomStep)cbPageZoom.SelectedItem).Type == LayoutZoomType.Custom)
                {
                    param[0] = ((ZoomStep)cbPageZoom.SelectedItem).Value;
                }
                else
                {
                    param[0] = (int)((ZoomStep)cbPageZoom.SelectedItem).Type;
                }
                FireToolClicked("ViewZoom", param);
                // Remembered so that Enter or rejected typed text can restore the last chosen
                // zoom.
                _oldPageZoomComboText = cbPageZoom.Text;
            }

        }

        /// <summary>
        /// Sets the active table control's zoom directly as a factor, for example 150 becomes 1.5f;
        /// no tool event is raised. Only Custom steps are applied.
        /// </summary>
        private void cbTableZoom_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_Setting)
                return;
            if (GuiComponentAccessor.Instance.ActivatedLayerTableControl == null)            
                return;
            if (cbTableZoom.SelectedItem is ZoomStep)
            {
                if (((ZoomStep)cbTableZoom.SelectedItem).Type == LayoutZoomType.Custom)
                {
                    GuiComponentAccessor.Instance.ActivatedLayerTableControl.TableZoom = ((ZoomStep)cbTableZoom.SelectedItem).Value / 100.0f;
                }
                
                _oldTableZoomComboText = cbTableZoom.Text;
            }
        }

        private void cbPageZoom_Leave(object sender, EventArgs e)
        {
            EvaluateZoomText();
        }

        private void cbPageZoom_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return)
            {
                EvaluateZoomText();
            }
        }



        /// <summary>
        /// Handles free text typed into the page zoom combo; a selected list item was already
        /// handled by SelectedIndexChanged. The trailing space is trimmed and one "%" removed, so
        /// "120 %" becomes "120 ", which int.TryParse accepts with trailing white space by default.
        /// </summary>
        private void EvaluateZoomText()
        {
            if (cbPageZoom.SelectedItem is ZoomStep)
                return;
            string val = cbPageZoom.Text.TrimEnd();
            if (val.EndsWith("%"))
            {
                val = val.Remove(val.Length - 1, 1);
            }
            int percentage;
            if (int.TryParse(val, out percentage))
            {
                // Only 5 to 500 percent is accepted, the same span as the list. 120 is rewritten
                // as "120%" and fired; 600 or unparsable text restores the previous text without
                // firing.
                if (percentage >= 5f && percentage <= 500f)
                {
                    cbPageZoom.Text = percentage + "%";
                    object[] args = new object[] { percentage };
                    FireToolClicked("ViewZoom", args);
                    _oldPageZoomComboText = cbPageZoom.Text;
                    return;
                }
                cbPageZoom.Text = _oldPageZoomComboText;
                return;
            }
            cbPageZoom.Text = _oldPageZoomComboText;
        }

        /// <summary>
        /// Entering the combo replaces any leftover rejected text with the last accepted zoom.
        /// </summary>
        private void cbPageZoom_Enter(object sender, EventArgs e)
        {
            cbPageZoom.Text = _oldPageZoomComboText;
        }
        private void cbTableZoom_Leave(object sender, EventArgs e)
        {
            EvaluateTableZoomText();
        }

        private void cbTableZoom_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return)
            {
                EvaluateTableZoomText();
            }
        }

        /// <summary>
        /// Same parsing as EvaluateZoomText, but the accepted range is 10 to 400 percent and the
        /// result is written to the table control as a factor (80 becomes 0.8f). Nothing happens
        /// while no layer table is active.
        /// </summary>
        private void EvaluateTableZoomText()
        {
            if (cbTableZoom.SelectedItem is ZoomStep)
                return;
            if (GuiComponentAccessor.Instance.ActivatedLayerTableControl == null)
                return;
            string val = cbTableZoom.Text.TrimEnd();
            if (val.EndsWith("%"))
            {
                val = val.Remove(val.Length - 1, 1);
            }
            int percentage;
            if (int.TryParse(val, out percentage))
            {
                if (percentage >= 10 && percentage <= 400)
                {
                    cbTableZoom.Text = percentage + "%";
                    GuiComponentAccessor.Instance.ActivatedLayerTableControl.TableZoom = percentage / 100f;
                    _oldTableZoomComboText = cbTableZoom.Text;
                    return;
                }
                else
                {
                    cbTableZoom.Text = _oldTableZoomComboText;
                    return;
                }
            }
            else
            {
                cbTableZoom.Text = _oldTableZoomComboText;
            }
        }

        private void cbTableZoom_Enter(object sender, EventArgs e)
        {
            cbTableZoom.Text = _oldTableZoomComboText;
        }

        private void tbPage_Leave(object sender, EventArgs e)
        {
            EvaluatePageText();
        }

        private void tbPage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return)
            {
                EvaluatePageText();
                // Handled and SuppressKeyPress stop the Return from reaching the text box as a key
                // press after the page was applied.
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>The page zoom steps (ZoomStep), which the ribbon's zoom combo offers too.</summary>
        internal ComboBox.ObjectCollection PageZoomSteps
        {
            get { return cbPageZoom.Items; }
        }

        /// <summary>
        /// Selects the first page zoom step whose Value equals the given value under _Setting, so
        /// no "ViewZoom" is fired. Named steps match their LayoutZoomType's int value. An unmatched
        /// value such as 120 clears the selection, shows "120%" and stores it as the text to
        /// restore.
        /// </summary>
        internal void SelectPageZoom(int ZoomValue)
        {
            bool found = false;
            _Setting = true;
            for (int i = 0; i < cbPageZoom.Items.Count; i++)
            {
                if (((ZoomStep)cbPageZoom.Items[i]).Value == (int)ZoomValue)
                {
                    cbPageZoom.SelectedIndex = i;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                cbPageZoom.SelectedIndex = -1;
                cbPageZoom.Text = ZoomValue + "%";
                _oldPageZoomComboText = cbPageZoom.Text;
            }
            _Setting = false;
        }

        /// <summary>
        /// Converts the factor to percent before matching: 0.5 matches the "50%" step. An unmatched
        /// factor such as 0.333 is shown rounded as "33%" and kept as the restore text. No zoom is
        /// written back to the table control.
        /// </summary>
        internal void SelectTableZoom(float ZoomValue)
        {
            bool found = false;
            _Setting = true;
            for (int i = 0; i < cbTableZoom.Items.Count; i++)
            {
                if (((ZoomStep)cbTableZoom.Items[i]).Value == ZoomValue * 100)
                {
                    cbTableZoom.SelectedIndex = i;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                cbTableZoom.SelectedIndex = -1;
                cbTableZoom.Text = (int)Math.Round(ZoomValue * 100f) + "%";
                _oldTableZoomComboText = cbTableZoom.Text;
            }
            _Setting = false;
        }

        /// <summary>
        /// Mirrors the user's toggle into the ribbon's ViewMappingOnly tool, then swaps captions
        /// and tooltips, which read that tool's state, then fires the tool key. This order is
        /// needed for the texts to match the new state.
        /// </summary>
        private void ckbFullMap_CheckedChanged(object sender, EventArgs e)
        {
            if (_Setting)
                return;
            var ck = (StateButtonTool)GuiManager.Instance.Toolbar.UltraToolbarsManager.Tools["ViewMappingOnly"];
            ck.Checked = ckbFullMap.Checked;
            SetToolTextsWhenChangingMapMode();
            FireToolClicked("ViewMappingOnly", null);
        }

        #endregion

        /// <summary>
        /// None is set by HideAll; Map, Layout and Table name the tool sets the Show methods
        /// display.
        /// </summary>
        private enum ControlStatus
        {
            None,
            Map,
            Layout,
            Table
        }

    }
}
