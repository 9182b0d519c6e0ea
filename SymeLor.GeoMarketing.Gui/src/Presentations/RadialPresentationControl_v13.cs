using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using Infragistics.Win;
using Infragistics.Win.UltraWinTabControl;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// Presentation control for radial presentations
	/// </summary>
	internal class RadialPresentationControl_v13 : PresentationBaseControl_v13
	{
		private IContainer components;
		private UltraTabControl ultraTabControl1;
		private UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private UltraTabPageControl ultraTabPageControl1;
		private RadialControl radialControl1;

		#region Constructor and initialization

		/// <summary>
		/// Constructor
		/// </summary>
		public RadialPresentationControl_v13()
		{
			InitializeComponent();

			// When no GuiManager instance exists, the constructor stops after InitializeComponent,
			// so tab text, tooltip, image, handlers, help topic and merged format tabs are not set
			// up.
			if (GuiManager.Instance == null)
				return;

			// Init page tab in the main tab control
			ultraTabControl1.Tabs["Data"].Text = "";
			ultraTabControl1.Tabs["Data"].ToolTipText = GuiManager.StringTable.Get("TT_PresentationTab_Data",
																				   GuiTools.GetPresentationString(
																					   LayerPresentationType.Radial));
			ultraTabControl1.Tabs["Data"].Appearance.Image = GuiTools.GetPresentationImage(LayerPresentationType.Radial);
			ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = HAlign.Center;
			ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = VAlign.Middle;

			// Switching tabs refreshes the dirty state of whichever page becomes visible, so
			// changes made on another page are reflected.
			ultraTabControl1.SelectedTabChanged += handle_ultraTabControl1_SelectedTabChanged;

			radialControl1.Toolbar.LegendSettingsClicked += handle_PresentationToolbar_ShowLegendSettingsClicked;

			Load += frmRadialPresentation_Load;

			HelpTopic = "radial-analyse.htm";

			// Initialize the merged format tabs:
			InitForMergedFormatTabs(ultraTabControl1, "Data");
		}

		/// <summary>
		/// Initializes the presentation
		/// 
		/// </summary>
		/// <param name="mapLayer"></param>
		/// <param name="showErrorMessage"></param>
		/// <returns></returns>
		public override bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			// Only point and geographic layers get a measured height; any other layer type leaves
			// it at 0, so the panel shrinks to the tab header plus 4 pixels.
			int controlHeight = 0;

			// Set control's height
			if (mapLayer.Layer.Type == LayerType.Points)
				controlHeight = radialControl1.GetControlHeight(LayerType.Points);
			else if (mapLayer.Layer.Type == LayerType.Geographic)
				controlHeight = radialControl1.GetControlHeight(LayerType.Geographic);

			// Height is tab header overhead (tab control height minus page height) plus the
			// sub-control's own height plus 4. For example, a 200 tab control with a 170 page and
			// a 300 control gives 30 + 300 + 4 = 334.
			this.ClientSize = new Size(this.ClientSize.Width,
									   ultraTabControl1.Size.Height - ultraTabPageControl1.Size.Height + controlHeight + 4);

			bool success = radialControl1.Init(mapLayer, showErrorMessage);
			// The legend settings button is hidden while full screen is active; this is
			// re-evaluated on every Init call.
			radialControl1.Toolbar.ButtonVisible_LegendSettings = !FullScreenManager.IsFullScreenActive;
			return success;
		}

		/// <summary>
		/// Gets the intialization error message.
		/// 
		/// </summary>
		public override string InitializationErrorMessage
		{
			get { return radialControl1.InitializationErrorMessage; }
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// Set presentation information to the current map layer, and type.
		/// 
		/// </summary>
		public override void SetPresentationToMapLayer()
		{
			MapLayer mapLayer = radialControl1.MapLayer;

			mapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				RadialPresentationDescription rd = radialControl1.PresentationDescription;
				// Ranges are aligned before Initialize so the layer receives contiguous bounds;
				// checkRanges changes the description object in place.
				checkRanges(rd);
				mapLayer.Presentations.Radial.Initialize(rd, radialControl1.SizingInfo);

				// Update the list of Radial presentation descriptions within the dialog manager
				DialogManager.Instance.AddRadialPresentationDescription(mapLayer.Layer.Key,
																		rd.LocationLayerKey,
																		rd.ColumnKey,
																		rd);

				// Make sure that the dirty checker still can find changes made to the presentation...
				DirtyChecker.SetInitialData(mapLayer, rd, radialControl1.SizingInfo);

				// Activate the presentation
				mapLayer.Presentations.Radial.Activate();
				mapLayer.Map.Layout.CommitTransaction();
			}
			catch (Exception e)
			{
				// The exception is handled here, not passed on to the caller.
				mapLayer.Map.Layout.RollbackTransaction();

				GuiTools.HandleUnexpectedException(this, e);
			}
		}

		/// <summary>
		/// Gets a boolean whether the given format types is visible in this presentation
		/// Returns true if the given format type is visible in this presentations, otherwise
		/// returns false.
		/// </summary>
		/// <param name="formatType"></param>
		/// <returns></returns>
		public override bool IsFormatTypeVisible(FormatType formatType)
		{
			// Must stay consistent with AdjustFormatTabsVisibility: geographic layers allow
			// regions and bubbles, point layers only bubbles, and other layer types allow none.
			if (radialControl1.MapLayer.Layer.Type == LayerType.Geographic)
			{
				if (formatType == FormatType.Fill || formatType == FormatType.Shadow)
					return true;
				else
					return false;
			}
			else if (radialControl1.MapLayer.Layer.Type == LayerType.Points)
			{
				if (formatType == FormatType.Shadow)
					return true;
				else
					return false;
			}

			return false;
		}	

		/// <summary>
		/// Update presentation, format info and filter information after columns in the underlying 
		/// layer has changed.
		/// 
		/// </summary>
		/// <param name="layer"></param>
		/// <param name="column"></param>
		/// <param name="changes"></param>
		/// <returns></returns>
		public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
		{
			return radialControl1.UpdateAfterColumnsChanged(layer);
		}

		/// <summary>
		///  Updates the map layer data accordingly
		/// </summary>
		/// <returns></returns>
		public override bool UpdateAfterProjectContentChanged()
		{
			return radialControl1.UpdateAfterProjectContentChanged();
		}

		/// <summary>
		///   Updates the map layer data accordingly
		/// </summary>
		/// <param name="map"> </param>
		public override bool UpdateAfterMapContentChanged(Map map)
		{
			return radialControl1.UpdateAfterMapContentChanged(map);
		}

		/// <summary>
		/// Updates the map layer data accordingly
		/// 
		/// </summary>
		/// <param name="mapLayer">Map layer that have got a new layer filter</param>
		/// <returns></returns>
		public override bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
		{
			return radialControl1.UpdateAfterMaplayerFilterChanged(mapLayer);
		}

		/// <summary>
		/// Updates the map layer data accordingly
		/// </summary>
		/// <param name="layer"></param>
		/// <returns></returns>
		public override bool UpdateAfterLayerContentChanged(Layer layer)
		{
			return radialControl1.UpdateAfterLayerObjectCountChanged(layer);
		}

		/// <summary>
		/// Gets a boolean whether any textbox controls in this control, or sub-controls,
		/// currently has focus. If the call returns true, key handlers for keyboard shortcut
		/// targeted towards the map should not be triggered.
		/// 
		/// </summary>
		/// <returns></returns>
		public override bool HasAnyTextboxFocus()
		{
			return radialControl1.HasAnyTextboxFocus();
		}

		/// <summary>
		/// Adjust which tabs are visible depending on the type of layer
		/// </summary>
		protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
		{
			// For layer types other than geographic and points, no tab visibility is changed and
			// the format tabs keep their previous state.
			if (radialControl1.MapLayer.Layer.Type == LayerType.Geographic)
			{
				// Allow regions and bubbles:
				formatControl.SetTabVisible(FormatType.Symbol, false);
				formatControl.SetTabVisible(FormatType.Fill, true);
				formatControl.SetTabVisible(FormatType.Symbol, false);
				formatControl.SetTabVisible(FormatType.Shadow, true);
				formatControl.SetTabVisible(FormatType.Unknown, false);
				return;
			}
			else if (radialControl1.MapLayer.Layer.Type == LayerType.Points)
			{
				// Allow bubbles
				formatControl.SetTabVisible(FormatType.Symbol, false);
				formatControl.SetTabVisible(FormatType.Fill, false);
				formatControl.SetTabVisible(FormatType.Symbol, false);
				formatControl.SetTabVisible(FormatType.Shadow, true);
				formatControl.SetTabVisible(FormatType.Unknown, false);
				return;
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Checks the integrity of the received ranges
		/// </summary>
		/// <param name="rd"></param>
		private void checkRanges(RadialPresentationDescription rd)
		{
			// check and update ranges to match
			if (rd.RangeBoundsMode == RangeBoundsMode.AdaptableToData_LowHiHi ||
				rd.RangeBoundsMode == RangeBoundsMode.AdaptableToData_LowLowHi)
			{
				// In these modes each range's high bound is taken from the next range's low bound,
				// and the last range keeps its own high. For example, lows 0, 10, 25 give highs
				// 10, 25 and the last high unchanged. An empty array is left untouched.
				for (int i = 0; i < rd.Ranges.Length - 1; i++)
					rd.Ranges[i].HighValue = rd.Ranges[i + 1].LowValue;
			}
			else if (rd.RangeBoundsMode == RangeBoundsMode.AdaptableToData_LowHiLow ||
					 rd.RangeBoundsMode == RangeBoundsMode.AdaptableToData_HiLowLow)
			{
				// In these modes each range's low bound is taken from the previous range's high
				// bound, and the first range keeps its own low. With zero or one range the loop
				// does nothing.
				for (int i = 1; i < rd.Ranges.Length; i++)
					rd.Ranges[i].LowValue = rd.Ranges[i - 1].HighValue;
			}
		}

		private void frmRadialPresentation_Load(object sender, EventArgs e)
		{
			// Setting the initial size to 100 will prevent the main control's height
			// from being calculated wrong when the constituent controls (this control 
			// and sub controls) overshoot each others' min heights
			this.ClientSize = new Size(this.ClientSize.Width, 100);

			// Set control's height
			int controlHeight = 0;
			if (radialControl1.MapLayer.Layer.Type == LayerType.Points)
				controlHeight = radialControl1.GetControlHeight(LayerType.Points);
			else if (radialControl1.MapLayer.Layer.Type == LayerType.Geographic)
				controlHeight = radialControl1.GetControlHeight(LayerType.Geographic);

			// Uses the same formula as Init, because loading can reset the layout set there.
			this.ClientSize = new Size(this.ClientSize.Width,
									   ultraTabControl1.Size.Height - ultraTabPageControl1.Size.Height + controlHeight + 4);
		}

		#endregion

		#region Event handlers

		private void handle_ultraTabControl1_SelectedTabChanged(object sender, SelectedTabChangedEventArgs e)
		{
			// Tab change events can arrive with no tab, and there is nothing to refresh then.
			if (e.Tab == null)
				return;

			if (e.Tab.Key == "Data")
				radialControl1.UpdateDirtyState();
			else if (e.Tab.Key == TAB_KEY_SETTINGS)
			{
				if (_attachedSettingsControl != null)
					_attachedSettingsControl.UpdateDirtyState();
			}
			else
			{
				// Any tab other than Data or Settings is taken to be a merged format tab.
				if (AttachedFormatControl != null)
					AttachedFormatControl.UpdateDirtyState();
			}
		}

		private void handle_PresentationToolbar_ShowLegendSettingsClicked(object sender, EventArgs e)
		{
			base.ShowLegendSettings(radialControl1.MapLayer);
		}

		#endregion

		#region Component Designer generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// 
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// 
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RadialPresentationControl_v13));
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.radialControl1 = new SymeLor.GeoMarketing.Gui.Presentations.RadialControl();
			this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
			this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
			this.ultraTabPageControl1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
			this.ultraTabControl1.SuspendLayout();
			this.SuspendLayout();
			// 
			// ultraTabPageControl1
			// 
			resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
			this.ultraTabPageControl1.Controls.Add(this.radialControl1);
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// radialControl1
			// 
			resources.ApplyResources(this.radialControl1, "radialControl1");
			this.radialControl1.Name = "radialControl1";
			// 
			// ultraTabControl1
			// 
			appearance1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
			appearance1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(230)))), ((int)(((byte)(234)))));
			appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
			this.ultraTabControl1.Appearance = appearance1;
			appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.UseAlphaLevel;
			this.ultraTabControl1.ClientAreaAppearance = appearance2;
			this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
			resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
			this.ultraTabControl1.Name = "ultraTabControl1";
			this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
			this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.Office2007Ribbon;
			ultraTab1.Key = "Data";
			ultraTab1.TabPage = this.ultraTabPageControl1;
			resources.ApplyResources(ultraTab1, "ultraTab1");
			ultraTab1.ForceApplyResources = "";
			this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1});
			this.ultraTabControl1.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
			// 
			// ultraTabSharedControlsPage1
			// 
			resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
			this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
			// 
			// RadialPresentationControl_v13
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
			this.Controls.Add(this.ultraTabControl1);
			this.Name = "RadialPresentationControl_v13";
			this.ultraTabPageControl1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
