/*
 * Hosts a tabbed property panel for one north arrow: a content tab keyed "NorthArrow" that holds a
 * NorthArrowContentControl, plus format tabs merged in from an attached format control and an
 * optional settings tab. Init passes the element to the content control, and
 * AssignSettingsToLayoutElement sends the edited values back through it. GetActiveTab and
 * SetActiveTab map between tabs and TabPath values, checking the settings tab first and then the
 * arrow tab or the format control. Entering any tab refreshes the dirty state of the control that
 * owns it.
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
    /// <summary>
    /// Property panel for a north arrow. It works like the scale bar panel, but it has no
    /// Background format tab and leaves font-size selection untouched.
    /// </summary>
    internal class NorthArrowControl : PresentationBaseControl_v13
    {
        private IContainer components;
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl_NorthArrow;
        private NorthArrowContentControl northArrowContentControl1;

        private NorthArrowElement _initialNorthArrowElement;

        public NorthArrowControl()
        {
            InitializeComponent();
            // Without a GuiManager instance, the tab styling, the tab-change handler and the
            // merged format tabs are skipped.
            if (GuiManager.Instance == null)
                return;

            // The tab shows only an icon: its caption text is cleared, the caption moves into the
            // tooltip, and the insert tool's menu image is centred on the tab.
            this.ultraTabControl1.Tabs["NorthArrow"].Text = "";
            this.ultraTabControl1.Tabs["NorthArrow"].ToolTipText = Gui.GuiStrings.TT_PresentationTab_LayoutNorthArrow;
            this.ultraTabControl1.Tabs["NorthArrow"].Appearance.Image = GuiTools.GetMenuToolImage("InsertNorthArrow");
            this.ultraTabControl1.Tabs["NorthArrow"].Appearance.ImageHAlign = HAlign.Center;
            this.ultraTabControl1.Tabs["NorthArrow"].Appearance.ImageVAlign = VAlign.Middle;
            // The handler is hooked only when a GuiManager instance exists, so without one a tab
            // switch refreshes no dirty state.
            this.ultraTabControl1.SelectedTabChanged += new Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventHandler(handle_ultraTabControl1_SelectedTabChanged);
            HelpTopic = "Nordpfeil.htm";

            // The key has to match the tab key "NorthArrow" set in InitializeComponent.
            InitForMergedFormatTabs(ultraTabControl1, "NorthArrow");
        }

        public void Init(NorthArrowElement northArrowElement)
        {
            // The element is kept for callers through InitialNorthArrowElement.
            _initialNorthArrowElement = northArrowElement;
            // Only the content control reloads here: it fills its controls from the element and
            // sets its clean baseline, and the active tab stays as it was.
            NorthArrowContentControl.Init(northArrowElement);
        }

        public NorthArrowElement InitialNorthArrowElement
        {
            get { return _initialNorthArrowElement; }
        }

        public override void AssignSettingsToLayoutElement()
        {
            // The content control applies the settings to every selected north arrow on the active
            // layout page inside one transaction, and it does nothing when there is no active
            // layout control.
            NorthArrowContentControl.AssignSettings();
        }

        public override TabPath GetActiveTab()
        {
            // The settings tab takes precedence, but only while a settings control is attached.
            if (_attachedSettingsControl != null
                    && ultraTabControl1.SelectedTab != null
                    && ultraTabControl1.SelectedTab.Key == TAB_KEY_SETTINGS)
                return TabPath.OtherSettings;
            else
            {
                // If the arrow tab is not active, the format control decides which format tab path
                // is active.
                if (ultraTabControl1.Tabs["NorthArrow"].Active)
                    return TabPath.LayoutNorthArrowSettings;
                else if (AttachedFormatControl != null)
                    return AttachedFormatControl.GetActiveTab();
            }
            // This is reached when the arrow tab is inactive and no format control is attached.
            return TabPath.Undefined;
        }

        public override void SetActiveTab(TabPath tabPath)
        {
            // OtherSettings needs both an attached settings control and an existing settings tab.
            // Otherwise the format and arrow-tab branches are tried.
            if (tabPath == TabPath.OtherSettings
                    && _attachedSettingsControl != null
                    && ultraTabControl1.Tabs.Exists(TAB_KEY_SETTINGS))
            {
                // The settings branch sets ActiveTab as well as Active and Selected, while the
                // arrow branch below sets only the last two.
                ultraTabControl1.ActiveTab = ultraTabControl1.Tabs[TAB_KEY_SETTINGS];
                ultraTabControl1.Tabs[TAB_KEY_SETTINGS].Active = true;
                ultraTabControl1.Tabs[TAB_KEY_SETTINGS].Selected = true;
            }
            else if (IsFormatTabPath(tabPath) && AttachedFormatControl != null)
                AttachedFormatControl.SetActiveTab(tabPath);
            else if (tabPath == TabPath.LayoutNorthArrowSettings)
            {
                // Any other TabPath, such as a format path while no format control is attached,
                // leaves the tabs unchanged.
                ultraTabControl1.Tabs["NorthArrow"].Active = true;
                ultraTabControl1.Tabs["NorthArrow"].Selected = true;
            }
        }

        public override void AdjustFormatTabsVisibility()
        {
            // The flag gates the call, so while no format control is attached nothing is changed.
            if (_formatControlAttached)
                AdjustFormatTabsVisibility(AttachedFormatControl);
        }
        /// <summary>
        /// This must agree with AdjustFormatTabsVisibility: Font, Pen (border) and Shadow are shown,
        /// while Symbol (size) and Fill (background) are hidden.
        /// </summary>
        public override bool IsFormatTypeVisible(FormatType formatType)
        {
            // For example, FormatType.Fill returns false here, which matches
            // SetTabVisible(FormatType.Fill, false) below.
            if (formatType == FormatType.Font
                || formatType == FormatType.Pen
                || formatType == FormatType.Shadow)
                return true;

            return false;
        }

        public override bool HasAnyTextboxFocus()
        {
            // The content tab has no text box that can be edited; the map field is read-only.
            return false;
        }

        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            formatControl.SetTabVisible(FormatType.Font, true);
            formatControl.SetTabVisible(FormatType.Pen, true);
            // Symbol and Fill are hidden, so three of the five tabs set here stay visible: Font,
            // Pen and Shadow.
            formatControl.SetTabVisible(FormatType.Symbol, false);
            formatControl.SetTabVisible(FormatType.Fill, false);
            formatControl.SetTabVisible(FormatType.Shadow, true);
        }

        /// <summary>
        /// Der Inhalt
        /// </summary>
        private NorthArrowContentControl NorthArrowContentControl
        {
            get { return northArrowContentControl1; }
        }

        /// <summary>
        /// This runs on every tab switch once the constructor has hooked it. Any tab that is
        /// neither the arrow tab nor the settings tab counts as a merged format tab.
        /// </summary>
        private void handle_ultraTabControl1_SelectedTabChanged(object sender, Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventArgs e)
        {
            if (e.Tab == null)
                return;

            // Entering a tab refreshes that tab's dirty state.
            if (e.Tab.Key == "NorthArrow")
            {
                NorthArrowContentControl.UpdateDirtyState();
            }
            else
            {
                // A settings tab with no attached settings control refreshes nothing.
                if (e.Tab.Key == TAB_KEY_SETTINGS)
                {
                    if (_attachedSettingsControl != null)
                        _attachedSettingsControl.UpdateDirtyState();
                }
                else
                {
                    if (AttachedFormatControl != null)
                        AttachedFormatControl.UpdateDirtyState();
                }
            }
        }

        #region Dispose, InitializeComponent

        /// <summary>
        /// Only the components container is disposed here. The tab control is in Controls, so the
        /// base Control.Dispose releases it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the single tab with its page and the shared-controls page, and takes layout and
        /// texts from the resource file. The key "NorthArrow" set here is the one the constructor
        /// and the tab methods look up.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NorthArrowControl));
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl_NorthArrow = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.northArrowContentControl1 = new SymeLor.GeoMarketing.Gui.Presentations.NorthArrowContentControl();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.ultraTabPageControl_NorthArrow.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ultraTabPageControl_NorthArrow
            // 
            this.ultraTabPageControl_NorthArrow.Controls.Add(this.northArrowContentControl1);
            resources.ApplyResources(this.ultraTabPageControl_NorthArrow, "ultraTabPageControl_NorthArrow");
            this.ultraTabPageControl_NorthArrow.Name = "ultraTabPageControl_NorthArrow";
            // 
            // northArrowContentControl1
            // 
            resources.ApplyResources(this.northArrowContentControl1, "northArrowContentControl1");
            this.northArrowContentControl1.Name = "northArrowContentControl1";
            // 
            // ultraTabControl1
            // 
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl_NorthArrow);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            ultraTab2.Key = "NorthArrow";
            ultraTab2.TabPage = this.ultraTabPageControl_NorthArrow;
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
            // NorthArrowControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "NorthArrowControl";
            this.ultraTabPageControl_NorthArrow.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
