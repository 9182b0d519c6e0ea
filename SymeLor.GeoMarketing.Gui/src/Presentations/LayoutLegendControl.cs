using System.Collections.Generic;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// Summary description for Legend.
	/// </summary>
	internal class LayoutLegendControl : PresentationBaseControl_v13
	{
		private MapLegendElement			_initialLegendElement;		// _initialLegendElement remembers the legend element as it was when we were called. This is important for BoxControl, so it can compare and decide whether
																		// it needs to invoke 'IsDirty' or not.
		private System.ComponentModel.IContainer components;
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
		private LayoutLegendContentControl	layoutLegendContentControl1;

		
		public LayoutLegendControl() : base()
		{
			InitializeComponent();

			// GuiManager.Instance is null at designtime.
			if (GuiManager.Instance == null)
			{
				return;
			}

			this.ultraTabControl1.Tabs["Legend"].Text = ""; // The tab should be empty. We show an image instead.
			this.ultraTabControl1.Tabs["Legend"].ToolTipText = GuiStrings.TT_PresentationTab_LayoutLegend;
			this.ultraTabControl1.Tabs["Legend"].Appearance.Image = GuiTools.GetMenuToolImage("InsertLegend");
			this.ultraTabControl1.Tabs["Legend"].Appearance.ImageHAlign = Infragistics.Win.HAlign.Center;
			this.ultraTabControl1.Tabs["Legend"].Appearance.ImageVAlign = Infragistics.Win.VAlign.Middle;
			this.ultraTabControl1.SelectedTabChanged += new Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventHandler(handle_ultraTabControl1_SelectedTabChanged);

			this.HelpTopic = "legende_einfuegen.htm";

			// The "Legend" key used here and throughout must match the Key given to ultraTab2 in
			// InitializeComponent.
			InitForMergedFormatTabs(ultraTabControl1, "Legend");
			// Keeps this panel's minimum size in step with the legend content, so the panel
			// scrolls instead of clipping when the content grows.
			LegendContentControl.MinSizeChanged += new LayoutLegendContentControl.MinSizeChangedHandler(handle_LegendContentControl_MinSizeChanged);
		}

		#region Init, Settings access

		/// <summary>
		/// Each call replaces the remembered element, so InitialLegendElement always refers to the
		/// legend passed most recently.
		/// </summary>
		public void Init(MapLegendElement legendElement)
		{
			_initialLegendElement = legendElement;
			LegendContentControl.Init(legendElement);
		}

		public MapLegendElement InitialLegendElement
		{
			get
			{
				return _initialLegendElement;
			}
		}

		public override void AssignSettingsToLayoutElement()
		{
			this.LegendContentControl.AssignSettingsToLayoutElement();
		}
		#endregion Init, Settings access


		#region Implementation of IPresentation

		/// <summary>
		/// Returns the tab which is currently active.
		/// </summary>
		public override TabPath GetActiveTab()
		{
			// The settings tab is checked first. The format control is asked only when neither the
			// settings tab nor the legend tab is active. Undefined is returned when no format
			// control is attached.
			if (_attachedSettingsControl != null && this.ultraTabControl1.SelectedTab != null && this.ultraTabControl1.SelectedTab.Key == TAB_KEY_SETTINGS)
				return TabPath.OtherSettings;

			if (this.ultraTabControl1.Tabs["Legend"].Active)
			{
				return TabPath.LayoutLegendSettings;
			}
			else if (AttachedFormatControl != null)
			{
				return AttachedFormatControl.GetActiveTab();
			}
			
			return TabPath.Undefined;
		}


		/// <summary>
		/// Sets the active tab defined by the parameter.
		/// </summary>
		/// <param name="tabPath"></param>
		public override void SetActiveTab(TabPath tabPath)
		{
			// Tabs.Exists keeps the indexer from being used with the settings key while that tab
			// is absent.
			if (tabPath == TabPath.OtherSettings
				&& _attachedSettingsControl != null
				&& this.ultraTabControl1.Tabs.Exists(TAB_KEY_SETTINGS))
			{
				ultraTabControl1.ActiveTab = ultraTabControl1.Tabs[TAB_KEY_SETTINGS];
				ultraTabControl1.Tabs[TAB_KEY_SETTINGS].Active = true;
				ultraTabControl1.Tabs[TAB_KEY_SETTINGS].Selected = true;
			}
			else if (IsFormatTabPath(tabPath) && AttachedFormatControl != null)
			{
				AttachedFormatControl.SetActiveTab(tabPath);
			}
			else if (tabPath == TabPath.LayoutLegendSettings)
			{
				this.ultraTabControl1.Tabs["Legend"].Active = true;
				this.ultraTabControl1.Tabs["Legend"].Selected = true;
			}
		}


		/// <summary>
		/// Hides format tabs which are not allowed for the currently selected object.
		/// </summary>
		public override void AdjustFormatTabsVisibility()
		{
			if (_formatControlAttached)
			{
				AdjustFormatTabsVisibility(AttachedFormatControl);
			}
		}

		/// <summary>
		/// Must agree with AdjustFormatTabsVisibility below: Fill, Font and Shadow are shown, and
		/// every other format type is hidden.
		/// </summary>
		public override bool IsFormatTypeVisible(FormatType formatType)
		{
			if (formatType == FormatType.Fill
				|| formatType == FormatType.Font
				|| formatType == FormatType.Shadow)
			{
				return true;
			}

			return false;
		}

		#endregion Implementation of IPresentation

		public override bool HasAnyTextboxFocus()
		{
			return LegendContentControl.HasAnyTextboxFocus();
		}

        /// <summary>
        /// Triggered when a layer name has been changed. If this dialog is displaying the layer
        /// we have to update our view appropriately.
        /// </summary>
        /// <param name="layer">the layer whose name was changed</param>
        public override bool UpdateAfterLayerNameChanged(Layer layer)
        {
            LegendContentControl.UpdateAfterLayerNameChanged(layer);
            return true;
        }

		#region Implementation

        private LayoutLegendContentControl LegendContentControl
		{
			get
			{
				return this.layoutLegendContentControl1;
			}
		}

		/// <summary>
		/// Pen and Symbol are hidden because a legend offers only fill, font and shadow
		/// formatting.
		/// </summary>
		protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
		{
			formatControl.SetTabVisible(FormatType.Fill, true);
			formatControl.SetTabVisible(FormatType.Font, true);
			formatControl.SetTabVisible(FormatType.Pen, false);
			formatControl.SetTabVisible(FormatType.Symbol, false);
			formatControl.SetTabVisible(FormatType.Shadow, true);
		}

		#endregion Implementation

		#region Event Handlers

		/// <summary>
		/// Recomputes the dirty state of whichever page has just become visible. The tab is null
		/// when the selection is cleared.
		/// </summary>
		private void handle_ultraTabControl1_SelectedTabChanged(object sender, Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventArgs e)
		{
            if (e.Tab == null)
                return;

			if (e.Tab.Key == "Legend")
				this.layoutLegendContentControl1.UpdateDirtyState();
			else if (e.Tab.Key == TAB_KEY_SETTINGS)
			{
				if (_attachedSettingsControl != null)
					_attachedSettingsControl.UpdateDirtyState();
			}
			else if (AttachedFormatControl != null)
			{
				AttachedFormatControl.UpdateDirtyState();
			}
		}

		private void handle_LegendContentControl_MinSizeChanged(System.Drawing.Size newMinSize)
		{
            // Both values get the same size, so the panel never shrinks below what the content
            // needs. A scrolling host scrolls to the minimum size it read when it showed this
            // panel, so a later change is passed on to it, or the grown content is clipped.
            this.MinimumSize = newMinSize;
            this.AutoScrollMinSize = newMinSize;
            System.Windows.Forms.ScrollableControl host = this.Parent as System.Windows.Forms.ScrollableControl;
            if (host != null && host.AutoScroll)
                host.AutoScrollMinSize = newMinSize;
		}

		#endregion Event Handlers

		#region component designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LayoutLegendControl));
            this.layoutLegendContentControl1 = new SymeLor.GeoMarketing.Gui.Presentations.LayoutLegendContentControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // layoutLegendContentControl1
            // 
            resources.ApplyResources(this.layoutLegendContentControl1, "layoutLegendContentControl1");
            this.layoutLegendContentControl1.Name = "layoutLegendContentControl1";
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // ultraTabPageControl2
            // 
            this.ultraTabPageControl2.Controls.Add(this.layoutLegendContentControl1);
            resources.ApplyResources(this.ultraTabPageControl2, "ultraTabPageControl2");
            this.ultraTabPageControl2.Name = "ultraTabPageControl2";
            // 
            // ultraTab2
            // 
            ultraTab2.Key = "Legend";
            ultraTab2.TabPage = this.ultraTabPageControl2;
            resources.ApplyResources(ultraTab2, "ultraTab2");
            ultraTab2.ForceApplyResources = "";
            // 
            // ultraTabControl1
            // 
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab2});
            // 
            // LayoutLegendControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ultraTabControl1);
            this.MinimumSize = new System.Drawing.Size(215, 330);
            this.Name = "LayoutLegendControl";
            this.ultraTabPageControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
