/*
 * Hosts the radial regional presentation editor for one map layer: a single "Data" tab wraps a
 * RegRadialControl, and the format tabs are merged in after the constructor. Init and the
 * UpdateAfter* methods check that the map still has another static layer to serve as the location
 * layer, then hand the work to the inner control. SetPresentationToMapLayer reads the inner
 * control's description, aligns its range bounds, and applies it to the layer inside a layout
 * transaction. The active tab's page refreshes its dirty state when the tab changes, and the Load
 * handler sizes the control to the inner control's height for the layer type.
 */
namespace SymeLor.GeoMarketing.Gui.Presentations
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Drawing;
	using SymeLor.GeoMarketing.Api;
	using SymeLor.GeoMarketing.Gui.Presentations.Version13;
	using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
	using SymeLor.GeoMarketing.Shared;
	using LayerType = SymeLor.GeoMarketing.Api.LayerType;

	internal class RadialRegionalPresentationControl_v13 : SymeLor.GeoMarketing.Gui.Presentations.PresentationBaseControl_v13
	{
		/// <summary>
		/// Holds this control's own initialization error; an empty string means none, so
		/// InitializationErrorMessage falls back to the inner control's message.
		/// </summary>
		private string _initializationErrorMessage = "";
		private System.ComponentModel.IContainer components;
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		private SymeLor.GeoMarketing.Gui.Presentations.RegRadialControl regRadialControl1;

		#region Constructor

		public RadialRegionalPresentationControl_v13()
		{
			InitializeComponent();

			// With no GuiManager instance, only the designer-built controls exist; tab styling,
			// event wiring and the help topic are skipped.
			if (GuiManager.Instance == null)
				return;

			#region IconTab: Based on MapLayer

			// The tab text is cleared so that only the presentation image shows, and the tooltip
			// carries the text instead.
			this.ultraTabControl1.Tabs["Data"].Text = "";
            this.ultraTabControl1.Tabs["Data"].ToolTipText = GuiManager.StringTable.Get("TT_PresentationTab_Data", GuiTools.GetPresentationString(LayerPresentationType.MatchedRadialRegional));
			this.ultraTabControl1.Tabs["Data"].Appearance.Image = GuiTools.GetPresentationImage(LayerPresentationType.MatchedRadialRegional);
			this.ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = Infragistics.Win.HAlign.Center;
			this.ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = Infragistics.Win.VAlign.Middle;

			#endregion

			// Wiring happens only after InitializeComponent, so designer setup raises none of
			// these handlers.
			this.ultraTabControl1.SelectedTabChanged += new Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventHandler(handle_ultraTabControl1_SelectedTabChanged);
			this.regRadialControl1.Toolbar.LegendSettingsClicked += new EventHandler(handle_PresentationToolbar_ShowLegendSettingsClicked);
			this.Load += new System.EventHandler(this.frmRegRadialPresentation_Load);
			this.HelpTopic = "regionale_radial-analyse.htm";

			//
			// important: we do this LAST
			//
			InitForMergedFormatTabs(ultraTabControl1, "Data");
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns false before touching the inner control when no location layer exists; otherwise
		/// the result is whatever the inner control's Init returns.
		/// </summary>
		public override bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			// Cleared first so a message from an earlier failed Init does not hide the inner
			// control's message.
			_initializationErrorMessage = "";

			if (!isLocationLayerAvailable(mapLayer))
			{
				_initializationErrorMessage = GuiManager.StringTable.Get("NoPointLayerPresent");
				if (showErrorMessage)
					GuiMessages.ShowHint(_initializationErrorMessage);

				return false;
			}
			
			bool returnFlag = this.regRadialControl1.Init(mapLayer, showErrorMessage);
            // The legend settings button is hidden while full screen mode is active.
            this.regRadialControl1.Toolbar.ButtonVisible_LegendSettings = FullScreenManager.IsFullScreenActive ? false : true;
			
			return returnFlag;
		}
		public override string InitializationErrorMessage
		{
			get 
			{
				if (_initializationErrorMessage != "")
					return _initializationErrorMessage;
				else
					return this.regRadialControl1.InitializationErrorMessage;
			}
		}
		public override void SetPresentationToMapLayer()
		{
			MapLayer presentationLayer = this.regRadialControl1.MapLayer;

			// Every change below is grouped in one layout transaction, so a failure at any step
			// rolls the layer back as a whole.
			presentationLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				MatchedRadialPresentationDescription pd = this.regRadialControl1.PresentationDescription;

				// Done before Initialize so the layer receives ranges whose bounds already meet;
				// it changes the ranges of the description read above.
				checkRanges(pd);

				presentationLayer.Presentations.MatchedRadial.Initialize(
					pd,
					this.regRadialControl1.SizingInfo);

				// Registers the description under the presentation layer key together with the
				// location layer, match column and value column keys.
				DialogManager.Instance.AddMatchedRadialPresentationDescription(
					presentationLayer.Layer.Key,
					pd.LocationLayerKey, pd.MatchColumnKey, pd.LocationMatchColumnKey,
					pd.ColumnKey, pd);

				// Records the applied state as the baseline for later dirty checks.
				DirtyChecker.SetInitialData(presentationLayer, pd, this.regRadialControl1.SizingInfo);

				presentationLayer.Presentations.MatchedRadial.Activate();
				presentationLayer.Map.Layout.CommitTransaction();
			}
			catch (Exception ex)
			{
				presentationLayer.Map.Layout.RollbackTransaction();

				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		public override bool IsFormatTypeVisible(FormatType formatType)
		{
			// Point layers allow the Font and Unknown format types, static layers allow only
			// Unknown, and every other layer type allows none.
			if (this.regRadialControl1.MapLayer.Layer.Type == LayerType.Point)
			{
				if (formatType == FormatType.Font || formatType == FormatType.Unknown)
					return true;

				return false;
			}

			if (this.regRadialControl1.MapLayer.Layer.Type == LayerType.Static)
			{
				if (formatType == FormatType.Unknown)
					return true;

				return false;
			}

			return false;
		}
		public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
		{
			// Changes on any layer other than the presentation layer or its location layer are
			// ignored and reported as handled by returning true.
			if (layer.Key != this.regRadialControl1.MapLayer.Layer.Key &&
				layer.Key != this.regRadialControl1.PresentationDescription.LocationLayerKey)
				return true;

			return this.regRadialControl1.UpdateAfterColumnsChanged(layer);
		}
		public override bool UpdateAfterMapContentChanged(Map map)
		{
			// A change on another map is reported as handled; for this map the inner control is
			// initialized again, with no messages shown.
			if (!this.regRadialControl1.MapLayer.Map.Equals(map))
				return true;

			if (!isLocationLayerAvailable(regRadialControl1.MapLayer))
				return false;

			return this.regRadialControl1.Init(this.regRadialControl1.MapLayer, false);

		}
		public override bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
		{
			return this.regRadialControl1.UpdateAfterMaplayerFilterChanged(mapLayer);
		}
		public override bool UpdateAfterLayerContentChanged(Layer layer)
		{
			return this.regRadialControl1.UpdateAfterLayerObjectCountChanged(layer);
		}
		public override bool UpdateAfterProjectContentChanged()
		{
			// Returns false when the location layer is gone, so the caller can treat this
			// presentation as no longer valid.
			if (!isLocationLayerAvailable(regRadialControl1.MapLayer))
				return false;

			return this.regRadialControl1.Init(this.regRadialControl1.MapLayer, false);
		}
		public override bool HasAnyTextboxFocus()
		{
			return this.regRadialControl1.HasAnyTextboxFocus();
		}

		///////////////////////////////////////////////////////////////////

		protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
		{
			// Point layers show the Font (label) tab and static layers hide it; both branches set
			// the legend tab as visible.
			if (this.regRadialControl1.MapLayer.Layer.Type == LayerType.Point)
			{
				//
				// def + label + rel + leg + va 
				//

				// def
				formatControl.SetTabVisible(FormatType.Unknown, false);
				// label
				formatControl.SetTabVisible(FormatType.Font, true);
				// rel
				formatControl.SetTabVisible(FormatType.Unknown, false);
				// leg
				formatControl.SetTabVisible(FormatType.Unknown, true);
				// va
				formatControl.SetTabVisible(FormatType.Unknown, false);
				

			}
			else if (this.regRadialControl1.MapLayer.Layer.Type == LayerType.Static)
			{
				//
				// def + label + rel + leg + va 
				//

				// def
				formatControl.SetTabVisible(FormatType.Unknown, false);
				// label
				formatControl.SetTabVisible(FormatType.Font, false);
				// rel
				formatControl.SetTabVisible(FormatType.Unknown, false);
				// leg
				formatControl.SetTabVisible(FormatType.Unknown, true);
				// va
				formatControl.SetTabVisible(FormatType.Unknown, false);
			}
		}

		#endregion
		#region Private Methods

		private bool isLocationLayerAvailable(MapLayer workLayer)
		{
			Map map = workLayer.Map;
			// Walks the layers from last to first and stops at the first static layer other than
			// the work layer; a map with no such layer, including an empty one, gives false.
			for (int i = map.MapLayers.Count - 1; i >= 0; i--)
			{
				MapLayer ml = map.MapLayers[i];
				if (ml.Layer.Type == LayerType.Static)
				{					
					if (ml.Key != workLayer.Key)
						return true;
				}				
			}
			return false;
		}
		private void checkRanges(MatchedRadialPresentationDescription md)
		{
			// In upper modes each range's high value is set to the next range's low value, so for
			// ranges 0–10, 12–20 and 25–30 the highs become 12 and 25 while the last keeps 30.
			// Lower modes copy each previous high into the next low instead, giving lows of 0, 10
			// and 20. With zero or one range, neither loop runs.
			if (md.RangeBoundsMode == RangeBoundsMode.UpperExcluded || md.RangeBoundsMode == RangeBoundsMode.UpperIncluded)
			{
				for (int i = 0; i < md.Ranges.Length - 1; i++)
					md.Ranges[i].HighValue = md.Ranges[i + 1].LowValue;
			}
			else if (md.RangeBoundsMode == RangeBoundsMode.LowerIncluded || md.RangeBoundsMode == RangeBoundsMode.LowerExcluded)
			{
				for (int i = 1; i < md.Ranges.Length; i++)
					md.Ranges[i].LowValue = md.Ranges[i - 1].HighValue;
			}
		}
		private void frmRegRadialPresentation_Load(object sender, EventArgs e)
		{
			// The height is set to 100 first and then replaced by the computed value below.
			this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, 100);

			// Stays 0 for layer types other than static and point, so the height is then just the
			// tab frame plus 4.
			int shrink = 0;

			if (this.regRadialControl1.MapLayer.Layer.Type == LayerType.Static)
			{
				shrink = this.regRadialControl1.GetControlHeight(LayerType.Static);
			}
			else if (this.regRadialControl1.MapLayer.Layer.Type == LayerType.Point)
			{
				shrink = this.regRadialControl1.GetControlHeight(LayerType.Point);

			}

			System.Drawing.Size s = this.ClientSize;
			
			// The tab control's height minus the shared page's height gives the height of the tab
			// frame alone; the inner control's height for the layer type and a 4-pixel margin are
			// added to it.
			s.Height = this.ultraTabControl1.Size.Height - this.ultraTabSharedControlsPage1.Size.Height + shrink + 4;
			
			this.ClientSize = s;
		}
		private void handle_ultraTabControl1_SelectedTabChanged(object sender, Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventArgs e)
		{
            // A null tab has no page whose dirty state could be refreshed, so the event is
            // ignored.
            if (e.Tab == null)
                return;

            // The "Data" tab refreshes the inner control, the settings tab refreshes the attached
            // settings control, and any other key is treated as a merged format tab.
            if (e.Tab.Key == "Data")
            {
                this.regRadialControl1.UpdateDirtyState();
            }
            else if (e.Tab.Key == TAB_KEY_SETTINGS)
            {
                if (this._attachedSettingsControl != null)
                {
                    this._attachedSettingsControl.UpdateDirtyState();
                }
            }
            else
            {
                if (this.AttachedFormatControl != null)
                {
                    this.AttachedFormatControl.UpdateDirtyState();
                }
            }
		}
		private void handle_PresentationToolbar_ShowLegendSettingsClicked(object sender, System.EventArgs e)
		{
			// Opens the legend settings for the inner control's current map layer.
			this.ShowLegendSettings(this.regRadialControl1.MapLayer);
		}

		#endregion

		#region Designer Code

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Disposes the designer-created components container; the base class then disposes
				// the rest.
				if (null != components)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymeLor.GeoMarketing.Gui.Presentations.RadialRegionalPresentationControl_v13));
			Infragistics.Win.Appearance appearance10 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance12 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.regRadialControl1 = new SymeLor.GeoMarketing.Gui.Presentations.RegRadialControl();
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
			this.ultraTabPageControl1.Controls.Add(this.regRadialControl1);
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// regRadialControl1
			// 
			resources.ApplyResources(this.regRadialControl1, "regRadialControl1");
			this.regRadialControl1.Name = "regRadialControl1";
			// 
			// ultraTabControl1
			// 
			appearance10.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
			appearance10.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(230)))), ((int)(((byte)(234)))));
			appearance10.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
			this.ultraTabControl1.Appearance = appearance10;
			appearance12.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
			this.ultraTabControl1.ClientAreaAppearance = appearance12;
			this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
			resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
			this.ultraTabControl1.Name = "ultraTabControl1";
			this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
			this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.OutlookNavigationBarGroup;
			ultraTab2.Key = "Data";
			ultraTab2.TabPage = this.ultraTabPageControl1;
			resources.ApplyResources(ultraTab2, "ultraTab2");
			ultraTab2.ForceApplyResources = "";
			this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab2});
			this.ultraTabControl1.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
			// 
			// ultraTabSharedControlsPage1
			// 
			resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
			this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
			// 
			// RadialRegionalPresentationControl_v13
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
			this.Controls.Add(this.ultraTabControl1);
			this.Name = "RadialRegionalPresentationControl_v13";
			this.ultraTabPageControl1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#endregion
	}
}
