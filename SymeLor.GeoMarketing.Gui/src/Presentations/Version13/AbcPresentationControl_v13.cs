/*
 * A tabbed user control that edits one map layer's ABC presentation and applies it to that layer,
 * with tabs for data, distribution, legend and format. The inner ABCPresentationControl owns the
 * AbcPresentationDescription and the MapLayer, and the legend and histogram tabs read from and
 * write back into that description. When the description changes, the legend and histogram are
 * rebuilt. When the user edits the legend, the changes are copied back into the description. Init
 * must run before the other overrides, since they all dereference
 * abcPresentationControl1.MapLayer. SetPresentationToMapLayer merges the legend settings, aligns
 * the range bounds and commits everything to the map inside one layout transaction.
 */
using System;
using System.Windows.Forms;
using Api=SymeLor.GeoMarketing.Api;
using System.Drawing;
using Infragistics.Win.UltraWinTabControl;

namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
	internal class AbcPresentationControl_v13 : PresentationBaseControl_v13
	{
		private System.ComponentModel.IContainer components;
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		private ABCPresentationControl abcPresentationControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
		private LegendControl legendControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
		private HistogramControl histogramControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl4;

		public AbcPresentationControl_v13()
		{
			// The child controls are created here, so the event subscriptions below must come
			// after this call.
			InitializeComponent();

			abcPresentationControl1.AbcPresentationDescriptionChanged += new ABCPresentationControl.PositionAwareEventHandler(abcPresentationControl1_AbcPresentationDescriptionChanged);
			legendControl1.LegendChanged += new EventHandler(legendControl1_LegendChanged);

			HelpTopic = "abc-analyse.htm";

			// ultraTabPageControl4 is the Format tab page, and the two strings match the Key
			// values given to the Data and Format tabs in InitializeComponent.
			this.InitTabControlParams(ultraTabPageControl4, ultraTabControl1,"Data","Format");

			// for the legend when saving as image
			_standardSize = new Size(320,250);
		}

		public override bool Init(SymeLor.GeoMarketing.Api.MapLayer mapLayer, bool showErrorMessage)
		{
			// The layer is assigned before init runs, so init works against the new layer.
			abcPresentationControl1.MapLayer= mapLayer;
			// A false result is passed straight to the caller, which can read the reason from
			// InitializationErrorMessage.
			bool ok= abcPresentationControl1.init(showErrorMessage);
			return ok;
		}

		public override string InitializationErrorMessage
		{
			get
			{
				return abcPresentationControl1.InitializationErrorMessage;
			}
		}

		public override void SetPresentationToMapLayer()
		{
			try
			{
				Api.AbcPresentationDescription apd= abcPresentationControl1.AbcPresentationDescription;
				// The bounds are aligned before anything is committed, so the map and the stored
				// description get ranges without gaps or overlaps.
				this.checkRanges(apd);

				apd.LegendColumns= legendControl1.LegendColumnCount;
				apd.LegendRangeStrings= legendControl1.GetCategoryStrings();
				apd.LegendRangeStringsFont= legendControl1.CategoryFont;
				apd.LegendSubtitle= legendControl1.SubTitle;
				apd.LegendSubtitleFont= legendControl1.SubTitleFont;
				apd.LegendTitle= legendControl1.Title;
				apd.LegendTitleFont= legendControl1.TitleFont;
				apd.ShowLegendObjectCounts= legendControl1.ShowObjectCount;
				apd.UseDefaultLegendText= legendControl1.UseDefaultText;

				// Only point layers with the same-size option get the one SymbolSize copied onto
				// every range symbol; otherwise each range keeps its own size.
				if (abcPresentationControl1.MapLayer.Layer.Type==Api.LayerType.Point && abcPresentationControl1.UseSameSize)
				{
					for (int i= 0;i<apd.Ranges.Length;i++)
					{
						apd.Ranges[i].Symbol.Size= abcPresentationControl1.SymbolSize;
					}
				}

				// Initializing, registering, activating and setting legend visibility form one
				// unit: if any step throws, the catch below rolls the layout back and rethrows to
				// the outer handler, which reports the error, so exceptions do not leave this
				// method.
				abcPresentationControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
				try
				{
					abcPresentationControl1.MapLayer.Presentations.Abc.Initialize(apd);
					// The finished description is stored under the layer key and value column, so
					// the dialog manager can find it later for the same pair.
					DialogManager.Instance.AddAbcPresentationDescription(abcPresentationControl1.MapLayer.Layer.Key, apd.ColumnKey,apd);
					abcPresentationControl1.MapLayer.Presentations.Abc.Activate();
					abcPresentationControl1.MapLayer.IsLegendVisible= legendControl1.ShowLegend;
					abcPresentationControl1.MapLayer.Map.Layout.CommitTransaction();
				}
				catch 
				{
					abcPresentationControl1.MapLayer.Map.Layout.RollbackTransaction();
					throw;
				}
			}
			catch (Exception e)
			{
				GuiTools.HandleUnexpectedException(this, e);
			}
		}


		public override bool IsFormatTypeVisible(Api.FormatType formatType)
		{
			// UnBounded layers allow Ring and PoiPoint, and Bounded and Point layers allow only
			// PoiPoint. Any other layer type gets false for every format. This table must stay in
			// step with AdjustFormatTabsVisibility.
			if (abcPresentationControl1.MapLayer.Layer.Type==Api.LayerType.UnBounded)
			{
				if (formatType==Api.FormatType.Ring ||formatType==Api.FormatType.PoiPoint)
				{
					return true;
				}
				else return false;
			}
			else if (abcPresentationControl1.MapLayer.Layer.Type==Api.LayerType.Bounded)
			{
				if (formatType==Api.FormatType.PoiPoint)
				{
					return true;
				}
				else return false;
			}
			else if (abcPresentationControl1.MapLayer.Layer.Type==Api.LayerType.Point)
			{
				if (formatType==Api.FormatType.PoiPoint)
				{
					return true;
				}
				else return false;
			}

			return false;
		}

		public override bool UpdateAfterColumnsChanged(Api.Layer layer, Api.Column column, Api.ColumnChangeEventInfo[] changes)
		{
			// Only the layer is passed on, and the inner control's answer is returned unchanged.
			return abcPresentationControl1.UpdateAfterColumnsChanged(layer);
		}

		public override bool HasAnyTextboxFocus()
		{
			// Only the legend tab is checked, because its title, subtitle and category texts are
			// the only text boxes this control hosts.
			return legendControl1.HasAnyTextboxFocus();
		}

		protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
		{
			// The tab visibility mirrors IsFormatTypeVisible for the five format types.
			if (abcPresentationControl1.MapLayer.Layer.Type==Api.LayerType.UnBounded)
			{
				formatControl.SetTabVisible(Api.FormatType.Bounded, false);
				formatControl.SetTabVisible(Api.FormatType.Ring, true);
				formatControl.SetTabVisible(Api.FormatType.Range, false);
				formatControl.SetTabVisible(Api.FormatType.PoiPoint, true);
				formatControl.SetTabVisible(Api.FormatType.Pie, false);
			}
			else if (abcPresentationControl1.MapLayer.Layer.Type==Api.LayerType.Bounded)
			{
				formatControl.SetTabVisible(Api.FormatType.Bounded, false);
				formatControl.SetTabVisible(Api.FormatType.Ring, false);
				formatControl.SetTabVisible(Api.FormatType.Range, false);
				formatControl.SetTabVisible(Api.FormatType.PoiPoint, true);
				formatControl.SetTabVisible(Api.FormatType.Pie, false);
			}
			else if (abcPresentationControl1.MapLayer.Layer.Type==Api.LayerType.Point)
			{
				formatControl.SetTabVisible(Api.FormatType.Bounded, false);
				formatControl.SetTabVisible(Api.FormatType.Ring, false);
				formatControl.SetTabVisible(Api.FormatType.Range, false);
				formatControl.SetTabVisible(Api.FormatType.PoiPoint, true);
				formatControl.SetTabVisible(Api.FormatType.Pie, false);
			}

		}


		private void checkRanges(Api.AbcPresentationDescription ad)
		{
			// In the right-bounds modes each high value is taken from the next range's low. For
			// example, ranges 0–10, 12–20 and 25–30 become 0–12, 12–25 and 25–30, and the last
			// high stays unchanged. An empty or single-range array is left as it is, because the
			// loop never runs.
			if (ad.RangeBoundsMode==Api.RangeBoundsMode.UpperIncludingRightBounds ||ad.RangeBoundsMode==Api.RangeBoundsMode.LowerInclusiveRightBounds)
			{				
				for (int i= 0;i<ad.Ranges.Length-1;i++)
				{
					ad.Ranges[i].HighValue= ad.Ranges[i+1].LowValue;
				}
			}
			else if (ad.RangeBoundsMode== Api.RangeBoundsMode.LowerIncludingLeftBounds ||ad.RangeBoundsMode==Api.RangeBoundsMode.UpperInclusiveLeftBounds)
			{
				// In the left-bounds modes each low value is taken from the previous range's high,
				// so the same example becomes 0–10, 10–20 and 20–30, and the first low stays
				// unchanged.
				for (int i= 1;i<ad.Ranges.Length;i++)
				{
					ad.Ranges[i].LowValue= ad.Ranges[i-1].HighValue;
				}
			}


		}

		private void abcPresentationControl1_AbcPresentationDescriptionChanged(int position)
		{

			try
			{
				// The control is disabled while the legend and histogram are rebuilt, and the
				// finally block re-enables it even when the rebuild fails.
				this.Enabled= false;
				this.initLegend();
				this.initHistogram();

			}
			catch (Exception e)
			{
				GuiTools.HandleUnexpectedException(this, e);
			}
			finally
			{
				this.Enabled=true;
			}
		}


		private void initHistogram()
		{
			histogramControl1.MapLayer= abcPresentationControl1.MapLayer;
			histogramControl1.Ranges= this.abcPresentationControl1.AbcPresentationDescription.Ranges;
			histogramControl1.ColumnKey= this.abcPresentationControl1.AbcPresentationDescription.ColumnKey;
			histogramControl1.RangeBoundsMode = abcPresentationControl1.AbcPresentationDescription.RangeBoundsMode;
			histogramControl1.DrawLayerType= this.abcPresentationControl1.MapLayer.Layer.Type;
			// The bar heights, the minimum and maximum, and the decimal places are computed only
			// on the first call, while Heights is still null. Later description changes reuse
			// those cached values and only update the ranges, column and mode drawn over them.
			if (histogramControl1.Heights==null)
			{
				histogramControl1.DecimalPlaces= this.abcPresentationControl1.MapLayer.Layer.Columns[this.abcPresentationControl1.AbcPresentationDescription.ColumnKey].DecimalPlaces;
				// There is one height per unit of histogram width, and CreateHistogram fills the
				// array in place.
				uint[] heights= new uint[histogramControl1.HistogramWidth];
				decimal min= new decimal(-1);
				decimal max= new decimal(-1);
				this.abcPresentationControl1.MapLayer.Presentations.Abc.CreateHistogram(this.abcPresentationControl1.AbcPresentationDescription.ColumnKey,
						heights, out min, out max);
				histogramControl1.Heights= heights;
				histogramControl1.Minimum= min;
				histogramControl1.Maximum=max;
			}

			histogramControl1.RefreshHistogram();
		}



		private void initLegend()
		{

			// get presentationdescription
			Api.AbcPresentationDescription apd= this.abcPresentationControl1.AbcPresentationDescription;

			// The legend box follows the layer's current legend visibility.
			bool showLegend= abcPresentationControl1.MapLayer.IsLegendVisible;

			// init controls
			this.legendControl1.init(apd.LegendRangeStrings,this.abcPresentationControl1.RangeStats);
			// Title and font values are copied after init so they override whatever init set up.
			this.legendControl1.ShowLegend= showLegend;
			this.legendControl1.Title= apd.LegendTitle;
			this.legendControl1.TitleFont = apd.LegendTitleFont;
			this.legendControl1.SubTitle= apd.LegendSubtitle;
			this.legendControl1.SubTitleFont= apd.LegendSubtitleFont;
			this.legendControl1.CategoryFont= apd.LegendRangeStringsFont;
			this.legendControl1.UseDefaultText= apd.UseDefaultLegendText;
			this.legendControl1.ShowObjectCount= apd.ShowLegendObjectCounts;
			this.legendControl1.LegendColumnCount= apd.LegendColumns;
		}




		private void legendControl1_LegendChanged(object sender, EventArgs e)
		{
			try
			{
				Api.AbcPresentationDescription apd= this.abcPresentationControl1.AbcPresentationDescription;

				// Default texts are fetched only when the user has just switched to default text.
				// In that case they come from the layer and are pushed into the legend control,
				// replacing what the user typed. Otherwise the user's texts are copied into the
				// description.
				if (legendControl1.UseDefaultText && apd.UseDefaultLegendText==false)
				{
					apd= abcPresentationControl1.MapLayer.Presentations.Abc.GetDefaultLegendTexts(apd);
					legendControl1.Title= apd.LegendTitle;
					legendControl1.SubTitle= apd.LegendSubtitle;
					legendControl1.SetCategoryStrings(apd.LegendRangeStrings);
				}
				else
				{
					apd.LegendRangeStrings = legendControl1.GetCategoryStrings();
					apd.LegendTitle= legendControl1.Title;
					apd.LegendSubtitle= legendControl1.SubTitle;
				}

				// these properties can always be taken from the GUI
				apd.LegendTitleFont = legendControl1.TitleFont;
				apd.LegendSubtitleFont= legendControl1.SubTitleFont;
				apd.LegendRangeStringsFont= legendControl1.CategoryFont;
				apd.LegendColumns= legendControl1.LegendColumnCount;
				apd.ShowLegendObjectCounts= legendControl1.ShowObjectCount;
				// The description is assigned back below, so on the next legend change this stored
				// flag holds the previous state, and the switch test above compares against it.
				apd.UseDefaultLegendText= legendControl1.UseDefaultText;


				// assign description
				this.abcPresentationControl1.AbcPresentationDescription= apd;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The child controls are released through components and the base class, and
			// base.Dispose runs whether or not disposing is true.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AbcPresentationControl_v13));
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab4 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.abcPresentationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.Version13.ABCPresentationControl();
			this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.histogramControl1 = new SymeLor.GeoMarketing.Gui.Presentations.Version13.HistogramControl();
			this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.legendControl1 = new SymeLor.GeoMarketing.Gui.Presentations.Version13.LegendControl();
			this.ultraTabPageControl4 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
			this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
			this.ultraTabPageControl1.SuspendLayout();
			this.ultraTabPageControl3.SuspendLayout();
			this.ultraTabPageControl2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
			this.ultraTabControl1.SuspendLayout();
			this.SuspendLayout();
			// 
			// ultraTabPageControl1
			// 
			this.ultraTabPageControl1.Controls.Add(this.abcPresentationControl1);
			resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// abcPresentationControl1
			// 
			resources.ApplyResources(this.abcPresentationControl1, "abcPresentationControl1");
			this.abcPresentationControl1.MapLayer = null;
			this.abcPresentationControl1.MinimumSize = new System.Drawing.Size(264, 200);
			this.abcPresentationControl1.Name = "abcPresentationControl1";
			this.abcPresentationControl1.SymbolSize = ((float)(3));
			// 
			// ultraTabPageControl3
			// 
			this.ultraTabPageControl3.Controls.Add(this.histogramControl1);
			resources.ApplyResources(this.ultraTabPageControl3, "ultraTabPageControl3");
			this.ultraTabPageControl3.Name = "ultraTabPageControl3";
			// 
			// histogramControl1
			// 
			this.histogramControl1.ColumnKey = "-2147483648";
			this.histogramControl1.DecimalPlaces = 0;
			resources.ApplyResources(this.histogramControl1, "histogramControl1");
			this.histogramControl1.DrawLayerType = SymeLor.GeoMarketing.Api.LayerType.UnBounded;
			this.histogramControl1.Heights = null;
			this.histogramControl1.MapLayer = null;
			this.histogramControl1.Maximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.histogramControl1.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.histogramControl1.Name = "histogramControl1";
			this.histogramControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.LowerInclusiveRightBounds;
			this.histogramControl1.Ranges = null;
			// 
			// ultraTabPageControl2
			// 
			this.ultraTabPageControl2.Controls.Add(this.legendControl1);
			resources.ApplyResources(this.ultraTabPageControl2, "ultraTabPageControl2");
			this.ultraTabPageControl2.Name = "ultraTabPageControl2";
			// 
			// legendControl1
			// 
			resources.ApplyResources(this.legendControl1, "legendControl1");
			this.legendControl1.LegendColumnCount = 1;
			this.legendControl1.Name = "legendControl1";
			this.legendControl1.ShowColumnCountOption = true;
			this.legendControl1.ShowLegend = false;
			this.legendControl1.ShowObjectCount = false;
			this.legendControl1.ShowObjectCountOption = true;
			this.legendControl1.SubTitle = "Ein Untertitel";
			this.legendControl1.Title = "Ein Titel";
			this.legendControl1.UseDefaultText = true;
			// 
			// ultraTabPageControl4
			// 
			resources.ApplyResources(this.ultraTabPageControl4, "ultraTabPageControl4");
			this.ultraTabPageControl4.Name = "ultraTabPageControl4";
			// 
			// ultraTabControl1
			// 
			appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
			resources.ApplyResources(appearance1.FontData, "appearance1.FontData");
			resources.ApplyResources(appearance1, "appearance1");
			appearance1.ForceApplyResources = "FontData|";
			this.ultraTabControl1.Appearance = appearance1;
			appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
			resources.ApplyResources(appearance2.FontData, "appearance2.FontData");
			resources.ApplyResources(appearance2, "appearance2");
			appearance2.ForceApplyResources = "FontData|";
			this.ultraTabControl1.ClientAreaAppearance = appearance2;
			this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl3);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl4);
			resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
			this.ultraTabControl1.Name = "ultraTabControl1";
			this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
			ultraTab1.Key = "Data";
			ultraTab1.TabPage = this.ultraTabPageControl1;
			resources.ApplyResources(ultraTab1, "ultraTab1");
			ultraTab1.ForceApplyResources = "";
			ultraTab2.Key = "Distribution";
			ultraTab2.TabPage = this.ultraTabPageControl3;
			resources.ApplyResources(ultraTab2, "ultraTab2");
			ultraTab2.ForceApplyResources = "";
			ultraTab3.Key = "Legend";
			ultraTab3.TabPage = this.ultraTabPageControl2;
			resources.ApplyResources(ultraTab3, "ultraTab3");
			ultraTab3.ForceApplyResources = "";
			ultraTab4.Key = "Format";
			ultraTab4.TabPage = this.ultraTabPageControl4;
			resources.ApplyResources(ultraTab4, "ultraTab4");
			ultraTab4.ForceApplyResources = "";
			this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1,
            ultraTab2,
            ultraTab3,
            ultraTab4});
			// 
			// ultraTabSharedControlsPage1
			// 
			resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
			this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
			// 
			// AbcPresentationControl_v13
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.ultraTabControl1);
			this.Name = "AbcPresentationControl_v13";
			this.ultraTabPageControl1.ResumeLayout(false);
			this.ultraTabPageControl3.ResumeLayout(false);
			this.ultraTabPageControl2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
