/*
 * Edits a map scale element through a tab control that holds one "Scale" tab with a
 * MapScaleContentControl. It can also hold format tabs merged in from an attached
 * IndividualFormatControl_v13, plus a settings tab under TAB_KEY_SETTINGS. Init passes the element
 * to the content control and keeps it for InitialMapScaleElement, and
 * AssignSettingsToLayoutElement leaves the writing to the content control. GetActiveTab and
 * SetActiveTab map TabPath values either to this control's own tabs or to the attached format
 * control. Switching tabs refreshes the dirty state of whichever control the new tab shows.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Infragistics.Win;
using Infragistics.Win.UltraWinDock;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinGrid;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    internal class MapScaleControl : PresentationBaseControl_v13
    {
        private IContainer components;
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl_Scale;
        private MapScaleContentControl mapScaleContentControl1;

        /// <summary>
        /// Holds the attached format control's FontSizeSelectionEnabled value from before the
        /// attach, so that DetachFormatControl can put it back; it stays true if nothing was
        /// attached.
        /// </summary>
        private bool _fontSizeSelectionEnabled = true;
        private MapScaleElement _initialMapScaleElement;

        public MapScaleControl()
        {
            InitializeComponent();
            // Without a GuiManager instance the Scale tab keeps its resource text, and no handler,
            // help topic or merged format tabs are set up.
            if (GuiManager.Instance == null)
                return;

            // The Scale tab shows only a centred icon; its caption is cleared and the description
            // goes into the tooltip instead.
            this.ultraTabControl1.Tabs["Scale"].Text = "";
            this.ultraTabControl1.Tabs["Scale"].ToolTipText = Gui.GuiStrings.TT_PresentationTab_LayoutMapScale;
            this.ultraTabControl1.Tabs["Scale"].Appearance.Image = GuiTools.GetMenuToolImage("InsertMapScale");
            this.ultraTabControl1.Tabs["Scale"].Appearance.ImageHAlign = HAlign.Center;
            this.ultraTabControl1.Tabs["Scale"].Appearance.ImageVAlign = VAlign.Middle;
            this.ultraTabControl1.SelectedTabChanged += new Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventHandler(handle_ultraTabControl1_SelectedTabChanged);
            HelpTopic = "Massstab.htm";

            InitForMergedFormatTabs(ultraTabControl1, "Scale");
        }

        public void Init(MapScaleElement mapScaleElement)
        {
            _initialMapScaleElement = mapScaleElement;
            MapScaleContentControl.Init(mapScaleElement);
        }

        public MapScaleElement InitialMapScaleElement
        {
            get { return _initialMapScaleElement; }
        }

        public override void AssignSettingsToLayoutElement()
        {
            MapScaleContentControl.AssignSettings();
        }

        public override void AttachFormatControl(IndividualFormatControl_v13 formatControl)
        {
            // Only the first attach takes effect. Ignoring a second call also stops
            // _fontSizeSelectionEnabled from being overwritten with the false this method forces.
            if (AttachedFormatControl != null)
                return;

            base.AttachFormatControl(formatControl);

            // Saved before being forced off. Example: the control had true, the field stores true,
            // the control gets false, and DetachFormatControl later writes true back.
            _fontSizeSelectionEnabled = formatControl.FontSizeSelectionEnabled;
            formatControl.FontSizeSelectionEnabled = false;
        }

        public override void DetachFormatControl()
        {
            if (AttachedFormatControl != null)
            {
                AttachedFormatControl.FontSizeSelectionEnabled = _fontSizeSelectionEnabled;
                base.DetachFormatControl();
            }
        }

        public override TabPath GetActiveTab()
        {
            // The settings tab is checked first, and only when a settings control is attached and
            // that tab is the selected one.
            if (_attachedSettingsControl != null
                    && ultraTabControl1.SelectedTab != null
                    && ultraTabControl1.SelectedTab.Key == TAB_KEY_SETTINGS)
                return TabPath.OtherSettings;
            else
            {
                // Any other active tab is taken to be a merged format tab, and the attached format
                // control reports which one it is; with no format control attached the result is
                // Undefined.
                if (ultraTabControl1.Tabs["Scale"].Active)
                    return TabPath.LayoutMapScaleSettings;
                else if (AttachedFormatControl != null)
                    return AttachedFormatControl.GetActiveTab();
            }
            return TabPath.Undefined;
        }

        public override void SetActiveTab(TabPath tabPath)
        {
            // The Exists check keeps the indexer below from looking up a settings tab that was
            // never added.
            if (tabPath == TabPath.OtherSettings
                    && _attachedSettingsControl != null
                    && ultraTabControl1.Tabs.Exists(TAB_KEY_SETTINGS))
            {
                ultraTabControl1.ActiveTab = ultraTabControl1.Tabs[TAB_KEY_SETTINGS];
                ultraTabControl1.Tabs[TAB_KEY_SETTINGS].Active = true;
                ultraTabControl1.Tabs[TAB_KEY_SETTINGS].Selected = true;
            }
            else if (IsFormatTabPath(tabPath) && AttachedFormatControl != null)
                AttachedFormatControl.SetActiveTab(tabPath);
            else if (tabPath == TabPath.LayoutMapScaleSettings)
            {
                ultraTabControl1.Tabs["Scale"].Active = true;
                ultraTabControl1.Tabs["Scale"].Selected = true;
            }
        }

        public override void AdjustFormatTabsVisibility()
        {
            // The check uses the _formatControlAttached flag from the base class rather than a
            // null test on AttachedFormatControl.
            if (_formatControlAttached)
                AdjustFormatTabsVisibility(AttachedFormatControl);
        }

        /// <summary>
        /// This must agree with AdjustFormatTabsVisibility: Font, Pen (border), Fill (background) and Shadow are
        /// shown, and Symbol (size) is hidden.
        /// </summary>
        public override bool IsFormatTypeVisible(FormatType formatType)
        {
            // Any FormatType not listed here gives false, not only Symbol.
            if (formatType == FormatType.Font
                || formatType == FormatType.Pen
                || formatType == FormatType.Fill
                || formatType == FormatType.Shadow)
                return true;

            return false;
        }

        public override bool HasAnyTextboxFocus()
        {
            return MapScaleContentControl.HasAnyTextboxFocus();
        }

        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            formatControl.SetTabVisible(FormatType.Font, true);
            formatControl.SetTabVisible(FormatType.Pen, true);
            formatControl.SetTabVisible(FormatType.Symbol, false);
            formatControl.SetTabVisible(FormatType.Fill, true);
            formatControl.SetTabVisible(FormatType.Shadow, true);
        }

        /// <summary>
        /// Der Inhalt
        /// </summary>
        private MapScaleContentControl MapScaleContentControl
        {
            get { return mapScaleContentControl1; }
        }

        private void handle_ultraTabControl1_SelectedTabChanged(object sender, Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventArgs e)
        {
            if (e.Tab == null)
                return;

            // Each tab's own control recomputes its dirty state when it becomes visible, so the
            // state shown matches the current content of that tab.
            if (e.Tab.Key == "Scale")
            {
                MapScaleContentControl.UpdateDirtyState();
            }
            else
            {
                if (e.Tab.Key == TAB_KEY_SETTINGS)
                {
                    if (_attachedSettingsControl != null)
                        _attachedSettingsControl.UpdateDirtyState();
                }
                else
                {
                    // A tab that is neither Scale nor the settings tab belongs to the attached
                    // format control.
                    if (AttachedFormatControl != null)
                        AttachedFormatControl.UpdateDirtyState();
                }
            }
        }

        #region Dispose, InitializeComponent

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MapScaleControl));
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl_Scale = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.mapScaleContentControl1 = new SymeLor.GeoMarketing.Gui.Presentations.MapScaleContentControl();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.ultraTabPageControl_Scale.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ultraTabPageControl_Scale
            // 
            this.ultraTabPageControl_Scale.Controls.Add(this.mapScaleContentControl1);
            resources.ApplyResources(this.ultraTabPageControl_Scale, "ultraTabPageControl_Scale");
            this.ultraTabPageControl_Scale.Name = "ultraTabPageControl_Scale";
            // 
            // mapScaleContentControl1
            // 
            resources.ApplyResources(this.mapScaleContentControl1, "mapScaleContentControl1");
            this.mapScaleContentControl1.Name = "mapScaleContentControl1";
            // 
            // ultraTabControl1
            // 
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl_Scale);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            ultraTab2.Key = "Scale";
            ultraTab2.TabPage = this.ultraTabPageControl_Scale;
            resources.ApplyResources(ultraTab2, "ultraTab2");
            ultraTab2.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab2});
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // MapScaleControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ultraTabControl1);
            this.MinimumSize = new System.Drawing.Size(247, 205);
            this.Name = "MapScaleControl";
            this.ultraTabPageControl_Scale.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
