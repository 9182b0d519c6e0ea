/*
 * Hosts a star-distances presentation editor for a map layer inside a tab control that holds a
 * single "Data" page wrapping a StarDistControl, plus the merged format and settings tabs set up
 * by the base class. Init must run first: it checks that another point layer exists and then
 * initializes the inner control. Later calls read the inner control's MapLayer and
 * PresentationDescription, and most update notifications are forwarded to that control.
 * SetPresentationToMapLayer aligns the range bounds and applies the description to the layer
 * inside one layout transaction.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using System.ComponentModel;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;

using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;

using Infragistics.Win.UltraWinTabControl;
using Infragistics.Win;
using Infragistics.Win.Misc;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	internal class StarDistancesPresentationControl_v13 : PresentationBaseControl_v13
	{
		/// <summary>
		/// Disposed in Dispose when it has been created.
		/// </summary>
		private IContainer components;
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		private StarDistControl starDistControl1;

		/// <summary>
		/// An empty string means this class found no error of its own, so
		/// InitializationErrorMessage falls back to the inner control's message.
		/// </summary>
		private string _initializationErrorMessage = "";

		public StarDistancesPresentationControl_v13()
		{
			InitializeComponent();

			// Without a GuiManager instance the tab keeps its designer text and no handlers are
			// wired up.
			if ( GuiManager.Instance == null )
				return;

			// Wir verwenden im folgenden nur die Absenderkennung, und NIEMALS!!! die actual keys - die sich durch Deep-Clonen der standard UltraTabs
			// auch verändern können/wollen.

			ultraTabControl1.Tabs["Data"].Text = "";
			// The tab text is blanked just above, so the tab shows only the presentation image,
			// and the tooltip names the presentation.
			ultraTabControl1.Tabs["Data"].ToolTipText = GuiManager.StringTable.Get("TT_PresentationTab_Data", GuiTools.GetPresentationString(LayerPresentationType.StarDistances));
			ultraTabControl1.Tabs["Data"].Appearance.Image = GuiTools.GetPresentationImage(LayerPresentationType.StarDistances);
			ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = Infragistics.Win.HAlign.Center;
			ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = Infragistics.Win.VAlign.Middle;


			ultraTabControl1.SelectedTabChanged += new SelectedTabChangedEventHandler(handle_ultraTabControl1_SelectedTabChanged);

			// The legend settings are opened for whatever layer the inner control holds at the
			// time of the click.
			starDistControl1.Toolbar.LegendSettingsClicked += delegate {
				ShowLegendSettings(starDistControl1.MapLayer);
			};

			HelpTopic = "sterne_nach_distanzen.htm";
            base.InitForMergedFormatTabs(ultraTabControl1, "Data");
		}


		public override bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			// Cleared on each call so that an error from an earlier Init does not hide the inner
			// control's message.
			_initializationErrorMessage = "";

			if (!isLocationLayerAvailable(mapLayer))
			{
                _initializationErrorMessage = GuiManager.StringTable.Get("NoPointLayerPresent");
				if ( showErrorMessage )
					GuiMessages.ShowHint(_initializationErrorMessage);
				return false;
			}
            bool success = starDistControl1.Init(mapLayer, showErrorMessage);
            // The legend settings button is hidden while full-screen mode is active.
            starDistControl1.Toolbar.ButtonVisible_LegendSettings = FullScreenManager.IsFullScreenActive == false;
			return success;
		}

		public override string InitializationErrorMessage
		{
			get
			{
				// A message set by this class takes priority over the inner control's message.
				if ( _initializationErrorMessage != "" )
				{
					return _initializationErrorMessage;
				}
				return starDistControl1.InitializationErrorMessage;
			}
		}

		public override void SetPresentationToMapLayer()
		{
			MapLayer workLayer = starDistControl1.MapLayer;
			workLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				StarDistancesPresentationDescription sd = starDistControl1.PresentationDescription;
				// Must run before Initialize, because checkRanges edits the description's ranges
				// in place.
				checkRanges(sd);
				workLayer.Presentations.StarDistances.Initialize(sd, starDistControl1.SizingInfo);

                DialogManager.Instance.AddStarDistancesPresentationDescription(workLayer.Layer.Key, sd.LocationLayerKey, sd.LocationGroupColumnKey, sd.GroupColumnKey, sd);

				// Records the applied description and sizing as the baseline for later dirty
				// checks.
				DirtyChecker.SetInitialData(workLayer, sd, starDistControl1.SizingInfo);
				workLayer.Presentations.StarDistances.Activate();
				workLayer.Map.Layout.CommitTransaction();
			}
			catch ( Exception ex )
			{
				// Any failure, including one from checkRanges or Activate, undoes the layout
				// transaction before the error is reported.
				workLayer.Map.Layout.RollbackTransaction();
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		public override bool IsFormatTypeVisible(FormatType formatType)
		{
			if ( starDistControl1.MapLayer.Layer.Type == LayerType.Region )
			{
				return (formatType == FormatType.Fill
					 || formatType == FormatType.Pen
					 || formatType == FormatType.Shadow);
			}
			else if (starDistControl1.MapLayer.Layer.Type == LayerType.Place)
			{
				return (formatType == FormatType.Symbol
					 || formatType == FormatType.Shadow);
			}

			return false;
		}

		public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
		{
			// Column changes on a layer that is neither the work layer nor the chosen location
			// layer do not concern this presentation, so the method reports success without
			// touching the inner control.
			if (layer.Key != starDistControl1.MapLayer.Layer.Key
				&& layer.Key != starDistControl1.PresentationDescription.LocationLayerKey)
			{
				return true;
			}
			return starDistControl1.UpdateAfterColumnsChanged();
		}

		public override bool UpdateAfterMapContentChanged(Map map)
		{
			// Changes to other maps are ignored and reported as handled.
			if ( ! map.Equals(starDistControl1.MapLayer.Map) )
				return true;

			return starDistControl1.UpdateAfterMapContentChanged();
		}

		public override bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
		{
			return starDistControl1.UpdateAfterMaplayerFilterChanged(mapLayer);
		}

		public override bool UpdateAfterLayerContentChanged(Layer layer)
		{
			return starDistControl1.UpdateAfterLayerObjectCountChanged(layer);
		}

		public override bool UpdateAfterProjectContentChanged()
		{
			return starDistControl1.UpdateAfterProjectContentChanged();
		}

		public override bool HasAnyTextboxFocus()
		{
			return starDistControl1.HasAnyTextboxFocus();
		}

		protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
		{
			// Only Region and Place layers change tab visibility; for other layer types the tabs
			// stay as they were.
			if (starDistControl1.MapLayer.Layer.Type == LayerType.Region)
			{
				formatControl.SetTabVisible(FormatType.Fill, true);
				formatControl.SetTabVisible(FormatType.Pen, true);
				formatControl.SetTabVisible(FormatType.Symbol, false);
				formatControl.SetTabVisible(FormatType.Shadow, true);
				formatControl.SetTabVisible(FormatType.Symbol, false);
			}
			else if (starDistControl1.MapLayer.Layer.Type == LayerType.Place)
			{
				formatControl.SetTabVisible(FormatType.Fill, false);
				formatControl.SetTabVisible(FormatType.Pen, false);
				formatControl.SetTabVisible(FormatType.Symbol, true);
				formatControl.SetTabVisible(FormatType.Shadow, true);
				formatControl.SetTabVisible(FormatType.Symbol, false);
			}
		}

		private bool isLocationLayerAvailable(MapLayer workLayer)
		{
			Map map = workLayer.Map;
			// Returns on the first Place layer that is not the work layer itself, so a point work
			// layer alone does not count. A map without layers yields false.
			for (int i = map.MapLayers.Count - 1; i >= 0; i--)
			{
				MapLayer ml = map.MapLayers[i];
                if (ml.Layer.Type == LayerType.Place && ml.Key != workLayer.Key)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Beim Moden immer der vorhergehende Bereich endet genau dort, wo der aktuelle beginnt (Wert klebt an anderem Bereich)
		/// </summary>
		/// <param name="sd">StarDistances-Präsentationsbeschreibung</param>
		private void checkRanges(StarDistancesPresentationDescription sd)
		{
			// Each range except the last takes the next range's low value as its high. For
			// example, [0,5] [6,10] [12,20] becomes [0,6] [6,12] [12,20]. With zero or one range
			// neither loop changes anything.
			if (sd.RangeBoundsMode == RangeBoundsMode.Fix || sd.RangeBoundsMode == RangeBoundsMode.Percentage)
			{
				for (int i = 0; i < sd.Ranges.Length - 1; i++)
				{
					sd.Ranges[i].HighValue = sd.Ranges[i + 1].LowValue;
				}
			}
			else if (sd.RangeBoundsMode == RangeBoundsMode.FromTable || sd.RangeBoundsMode == RangeBoundsMode.DistributionMaxMinRound)
			{
				// Here the low values are taken from the previous range's high instead. For
				// example, [0,5] [6,10] becomes [0,5] [5,10], and the first low value stays as it
				// was.
				for (int i = 1; i < sd.Ranges.Length; i++)
				{
					sd.Ranges[i].LowValue = sd.Ranges[i - 1].HighValue;
				}
			}
		}

		private void handle_ultraTabControl1_SelectedTabChanged(object sender, SelectedTabChangedEventArgs e)
		{
			if (e.Tab == null)
				return;

			// Each tab refreshes its own dirty state on selection: the Data tab through the inner
			// control, the settings tab through the attached settings control, and any other tab
			// through the format control.
			if (e.Tab.Key == "Data")
			{
				starDistControl1.UpdateDirtyState();
			}
			else if (e.Tab.Key == TAB_KEY_SETTINGS)
			{
				// Settings-Tab
				if (_attachedSettingsControl != null)
					_attachedSettingsControl.UpdateDirtyState();
				return;
			}
			else
			{
				// Format-Tab
				if (this.AttachedFormatControl != null)
					AttachedFormatControl.UpdateDirtyState();
				return;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the single "Data" tab that wraps the inner control. The constructor and the
		/// tab-changed handler look that tab up by this key, and sizes and texts come from the
		/// form's resources.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(StarDistancesPresentationControl_v13));
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.starDistControl1 = new StarDistControl();
			this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
			this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
			this.ultraTabPageControl1.SuspendLayout();
			((ISupportInitialize)(this.ultraTabControl1)).BeginInit();
			this.ultraTabControl1.SuspendLayout();
			this.SuspendLayout();
			// 
			// ultraTabPageControl1
			// 
			resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
			this.ultraTabPageControl1.Controls.Add(this.starDistControl1);
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// starDistControl1
			// 
			resources.ApplyResources(this.starDistControl1, "starDistControl1");
			this.starDistControl1.Name = "starDistControl1";
			// 
			// ultraTabControl1
			// 
			appearance1.BackColor = Color.FromArgb(246, 250, 254);
			appearance1.BorderColor = Color.FromArgb(226, 230, 234);
			appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
			this.ultraTabControl1.Appearance = appearance1;
			appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
			this.ultraTabControl1.ClientAreaAppearance = appearance2;
			this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
			resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
			this.ultraTabControl1.Name = "ultraTabControl1";
			this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
			this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.Office2003;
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
			// StarDistancesPresentationControl_v13
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			resources.ApplyResources(this, "$this");
			this.BackColor = Color.FromArgb(246, 250, 254);
			this.Controls.Add(this.ultraTabControl1);
			this.Name = "StarDistancesPresentationControl_v13";
			this.ultraTabPageControl1.ResumeLayout(false);
			((ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
