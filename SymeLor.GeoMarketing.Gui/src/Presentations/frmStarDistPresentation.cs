/*
 * A modal dialog for configuring a map layer's star-distances presentation, with tabs for location
 * matching, distance ranges, a histogram and the legend. The caller must call init before showing
 * it; it fills the matching and star-distance controls from the layer. After that, events keep the
 * tabs in step: a changed description refreshes the legend and histogram, a changed matching
 * writes new keys into the description and rereads it, and legend edits are copied back into the
 * description. OK aligns the range bounds, adds the legend settings and applies the description to
 * the layer inside one layout transaction.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Controls;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// Dialog for setting up the star distances presentation of a map layer.
	/// </summary>
	internal class frmStarDistPresentation : DefaultModalFormBase
	{
		private Button btnCancel;
		private Button btnOK;
		private StarDistControl starDistControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
		private LegendControl legendControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl4;
		private MatchLocationControl matchLocationControl1;
		private HistogramControl histogramControl1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Starts true so the first histogram refresh computes bar heights. The matching handler
		/// sets it again, and initHistogram clears it after recomputing, so the heights are rebuilt
		/// only after the matching changes.
		/// </summary>
		private bool _MatchingChanged=true;

		public frmStarDistPresentation()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.HelpTopic = "StarDistPresentation.htm";
			//
			// Initialize resource strings
			//
			initStrings();
		}

		/// <summary>
		/// Initializes button texts according to
		/// the active language 
		/// </summary>
		private void initStrings()
		{
			btnOK.Text=GuiManager.StringTable.Get("ButtonText_OK");
			btnCancel.Text=GuiManager.StringTable.Get("ButtonText_Cancel");
		}

		/// <summary>
		/// Returns false after showing a hint when the matching control cannot initialize from the
		/// layer. Otherwise it returns the result of the star-distance control's own Init.
		/// </summary>
		public bool init(MapLayer maplayer)
		{
			if(!matchLocationControl1.Init(maplayer))
			{
				GuiMessages.ShowHint(GuiManager.StringTable.Get("NoPointLayerPresent"));
				return false;
			}
			int numcols=maplayer.Layer.NumericColumnCount;
			if(starDistControl1.Init(maplayer, true))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null)
			{
				components.Dispose();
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
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab4 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmStarDistPresentation));
			this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.ultraTabPageControl4 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
			this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
			this.starDistControl1 = new StarDistControl();
			this.legendControl1 = new LegendControl();
			this.matchLocationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.MatchLocationControl();
			this.histogramControl1 = new HistogramControl();
			this.ultraTabPageControl3.SuspendLayout();
			this.ultraTabPageControl1.SuspendLayout();
			this.ultraTabPageControl4.SuspendLayout();
			this.ultraTabPageControl2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
			this.ultraTabControl1.SuspendLayout();
			this.SuspendLayout();
			// 
			// ultraTabPageControl3
			// 
			this.ultraTabPageControl3.Controls.Add(this.matchLocationControl1);
			resources.ApplyResources(this.ultraTabPageControl3, "ultraTabPageControl3");
			this.ultraTabPageControl3.Name = "ultraTabPageControl3";
			// 
			// ultraTabPageControl1
			// 
			this.ultraTabPageControl1.Controls.Add(this.starDistControl1);
			resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// ultraTabPageControl4
			// 
			this.ultraTabPageControl4.Controls.Add(this.histogramControl1);
			resources.ApplyResources(this.ultraTabPageControl4, "ultraTabPageControl4");
			this.ultraTabPageControl4.Name = "ultraTabPageControl4";
			// 
			// ultraTabPageControl2
			// 
			this.ultraTabPageControl2.Controls.Add(this.legendControl1);
			resources.ApplyResources(this.ultraTabPageControl2, "ultraTabPageControl2");
			this.ultraTabPageControl2.Name = "ultraTabPageControl2";
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// ultraTabControl1
			// 
			resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
			appearance1.ThemedElementAlpha = ((Infragistics.Win.Alpha)(2));
			resources.ApplyResources(appearance1.FontData, "appearance1.FontData");
			resources.ApplyResources(appearance1, "appearance1");
			appearance1.ForceApplyResources = "FontData|";
			this.ultraTabControl1.Appearance = appearance1;
			appearance2.ThemedElementAlpha = ((Infragistics.Win.Alpha)(3));
			resources.ApplyResources(appearance2.FontData, "appearance2.FontData");
			resources.ApplyResources(appearance2, "appearance2");
			appearance2.ForceApplyResources = "FontData|";
			this.ultraTabControl1.ClientAreaAppearance = appearance2;
			this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl3);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl4);
			this.ultraTabControl1.Name = "ultraTabControl1";
			this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
			ultraTab1.TabPage = this.ultraTabPageControl3;
			resources.ApplyResources(ultraTab1, "ultraTab1");
			ultraTab1.ForceApplyResources = "";
			ultraTab2.TabPage = this.ultraTabPageControl1;
			resources.ApplyResources(ultraTab2, "ultraTab2");
			ultraTab2.ForceApplyResources = "";
			ultraTab3.TabPage = this.ultraTabPageControl4;
			resources.ApplyResources(ultraTab3, "ultraTab3");
			ultraTab3.ForceApplyResources = "";
			ultraTab4.TabPage = this.ultraTabPageControl2;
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
			// starDistControl1
			// 
			resources.ApplyResources(this.starDistControl1, "starDistControl1");
			this.starDistControl1.LayerMode = "RgBrush";
			this.starDistControl1.Name = "starDistControl1";
			this.starDistControl1.AskForMatching += new System.EventHandler(this.starDistControl1_AskForMatching);
			this.starDistControl1.StarDistancesPresentationDescriptionChanged += new StarDistControl.PositionAwareEventHandler(this.starDistControl1_StarDistancesPresentationDescriptionChanged);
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
			this.legendControl1.LegendChanged += new System.EventHandler(this.legendControl1_LegendChanged);
			// 
			// matchLocationControl1
			// 
			resources.ApplyResources(this.matchLocationControl1, "matchLocationControl1");
			this.matchLocationControl1.LocationColumnKey = "-2147483648";
			this.matchLocationControl1.LocationLayerKey = GuiStrings.CreateCirclesFinishedStepTitle;
			this.matchLocationControl1.Name = "matchLocationControl1";
			this.matchLocationControl1.ShowNoLocation = false;
			this.matchLocationControl1.TargetColumnKey = GuiStrings.CreateCirclesFinishedStepTitle;
			this.matchLocationControl1.MatchingChanged += new System.EventHandler(this.matchLocationControl1_MatchingChanged);
			// 
			// histogramControl1
			// 
			this.histogramControl1.ColumnKey = "-2147483648";
			this.histogramControl1.DrawLayerType = SymeLor.GeoMarketing.Api.LayerType.DL3NumericRangeLayer;
			this.histogramControl1.Heights = null;
			resources.ApplyResources(this.histogramControl1, "histogramControl1");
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
			this.histogramControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.UpperLimitIncluding;
			this.histogramControl1.Ranges = null;
			// 
			// frmStarDistPresentation
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.ultraTabControl1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Name = "frmStarDistPresentation";
			this.ultraTabPageControl3.ResumeLayout(false);
			this.ultraTabPageControl1.ResumeLayout(false);
			this.ultraTabPageControl4.ResumeLayout(false);
			this.ultraTabPageControl2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion 

		/// <summary>
		/// Any exception from preparing or applying the description is passed to
		/// GuiTools.HandleUnexpectedException, and the dialog stays open.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				StarDistancesPresentationDescription sd=starDistControl1.PresentationDescription;
				// Bounds are aligned before the legend values are copied in, so the description
				// that is stored has gap-free ranges.
				checkRanges(sd);
				sd.LegendColumns=legendControl1.LegendColumnCount;
				sd.LegendRangeStrings=legendControl1.GetCategoryStrings();
				sd.LegendRangeStringsFont=legendControl1.CategoryFont;
				sd.LegendSubtitle=legendControl1.SubTitle;
				sd.LegendSubtitleFont=legendControl1.SubTitleFont;
				sd.LegendTitle=legendControl1.Title;
				sd.LegendTitleFont=legendControl1.TitleFont;
				sd.ShowLegendObjectCounts=legendControl1.ShowObjectCount;
				sd.UseDefaultLegendText=legendControl1.UseDefaultText;

				// Initializing, registering with DialogManager, activating and setting legend
				// visibility share one transaction, so a failure in any step rolls back all of
				// them.
				starDistControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
				try
				{
					starDistControl1.MapLayer.Presentations.StarDistances.Initialize(sd);
					DialogManager.Instance.AddStarDistancesPresentationDescription(
						starDistControl1.MapLayer.Layer.Key,sd.LocationLayerKey,sd.LocationGroupColumnKey,sd.GroupColumnKey,sd);
					starDistControl1.MapLayer.Presentations.StarDistances.Activate();
					starDistControl1.MapLayer.IsLegendVisible=legendControl1.ShowLegend;
					starDistControl1.MapLayer.Map.Layout.CommitTransaction();
				}
				catch
				{
					// The exception is rethrown and reported by the outer catch, so the dialog
					// stays open.
					starDistControl1.MapLayer.Map.Layout.RollbackTransaction();
					throw;
				}
				// Reached only after the commit succeeds.
				Close();
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this,ex);
			}
		}

		/// <summary>
		/// Makes neighbouring ranges share a boundary, based on which side is inclusive. For the
		/// inclusive-upper modes each HighValue takes the next LowValue, so [0–9],[10–20] becomes
		/// [0–10],[10–20]. For the exclusive-lower modes each LowValue takes the previous
		/// HighValue, so the same input becomes [0–9],[9–20]. Any other mode, or a single range,
		/// leaves the ranges unchanged.
		/// </summary>
		private void checkRanges(StarDistancesPresentationDescription sd)
		{
			if(sd.RangeBoundsMode==RangeBoundsMode.MaximumIncluding ||
				sd.RangeBoundsMode==RangeBoundsMode.UpperLimitIncluding)
			{
				for(int i=0;i<sd.Ranges.Length-1;i++)
				{
					sd.Ranges[i].HighValue=sd.Ranges[i+1].LowValue;
				}
			}
			else
				if(sd.RangeBoundsMode==RangeBoundsMode.MinimumExcluding ||
				sd.RangeBoundsMode==RangeBoundsMode.LowerLimitExcluding)
			{
				for(int i=1;i<sd.Ranges.Length;i++)
				{
					sd.Ranges[i].LowValue=sd.Ranges[i-1].HighValue;
				}
			}
		}

		private void starDistControl1_StarDistancesPresentationDescriptionChanged(int position)
		{
			try
			{
				// The legend is rebuilt before the histogram, and both read the control's current
				// description.
				initLegend();
				initHistogram();
			}
			catch(Exception e1)
			{
				GuiTools.HandleUnexpectedException(this,e1);
			}
		}

		/// <summary>
		/// Ranges and bounds mode are sent on every call. The heights and the minimum and maximum
		/// come from the presentation only when _MatchingChanged is set; otherwise the last values
		/// are reused and only redrawn.
		/// </summary>
		private void initHistogram()
		{
            histogramControl1.MapLayer = starDistControl1.MapLayer;
			histogramControl1.Ranges=starDistControl1.PresentationDescription.Ranges;
			histogramControl1.RangeBoundsMode=starDistControl1.PresentationDescription.RangeBoundsMode;
			// This replaces the draw type set in the designer.
			histogramControl1.DrawLayerType=Api.LayerType.Polygon; 
			if(_MatchingChanged)
			{
				// The array has one entry per unit of HistogramWidth, and CreateHistogram fills it
				// in place.
				uint[] heights=new uint[histogramControl1.HistogramWidth];
				// These are out arguments, so CreateHistogram must assign them and the -1 values
				// are never used.
				decimal minimum=-1,maximum=-1;
				starDistControl1.MapLayer.Presentations.StarDistances.CreateHistogram(
					starDistControl1.PresentationDescription.LocationLayerKey,
					starDistControl1.PresentationDescription.GroupColumnKey,
					starDistControl1.PresentationDescription.LocationGroupColumnKey,
					starDistControl1.PresentationDescription.LengthUnits,heights, out minimum, out maximum);
				histogramControl1.Heights=heights;
				histogramControl1.Minimum=minimum;
				histogramControl1.Maximum=maximum;
				_MatchingChanged=false;
			}
			histogramControl1.RefreshHistogram();
		}

		private void initLegend()
		{
			StarDistancesPresentationDescription sd=starDistControl1.PresentationDescription;
			bool showLegend=false;
			// The legend checkbox is forced on when the active presentation is a numeric range
			// presentation. Otherwise it follows the layer's current legend visibility.
			if(starDistControl1.MapLayer.Presentations.ActivePresentation.Type==LayerPresentationType.DL3NumericRangePresentation)
			{
				showLegend=true;
			}
			else
			{
				showLegend=starDistControl1.MapLayer.IsLegendVisible;
			}
            // The category strings and range statistics are loaded first. The remaining legend
            // options are then copied one by one from the description.
            legendControl1.init(sd.LegendRangeStrings, starDistControl1.RangeStats);

			legendControl1.ShowLegend=showLegend;
			legendControl1.Title=sd.LegendTitle;
			legendControl1.TitleFont=sd.LegendTitleFont;
			legendControl1.SubTitle=sd.LegendSubtitle;
			legendControl1.SubTitleFont=sd.LegendSubtitleFont;
			legendControl1.CategoryFont=sd.LegendRangeStringsFont;
			legendControl1.UseDefaultText=sd.UseDefaultLegendText;
			legendControl1.ShowObjectCount=sd.ShowLegendObjectCounts;
			legendControl1.LegendColumnCount=sd.LegendColumns;
		}

		private void legendControl1_LegendChanged(object sender, System.EventArgs e)
		{
			try
			{
				StarDistancesPresentationDescription sd=starDistControl1.PresentationDescription;
				// This branch runs only when the control has just switched to default text and the
				// description has not yet. The default texts are fetched and pushed into the
				// control. In every other case the control's texts are copied into the
				// description.
				if(legendControl1.UseDefaultText && !sd.UseDefaultLegendText)
				{
					sd=starDistControl1.MapLayer.Presentations.StarDistances.GetDefaultLegendTexts(sd);
					legendControl1.Title=sd.LegendTitle;
					legendControl1.SubTitle=sd.LegendSubtitle;
					legendControl1.SetCategoryStrings(sd.LegendRangeStrings);
				}
				else
				{
					sd.LegendRangeStrings=legendControl1.GetCategoryStrings();
					sd.LegendTitle=legendControl1.Title;
					sd.LegendSubtitle=legendControl1.SubTitle;
				}
				// Fonts, columns, object counts and the default-text flag are copied in both
				// branches.
				sd.LegendTitleFont=legendControl1.TitleFont;
				sd.LegendSubtitleFont=legendControl1.SubTitleFont;
				sd.LegendRangeStringsFont=legendControl1.CategoryFont;
				sd.LegendColumns=legendControl1.LegendColumnCount;
				sd.ShowLegendObjectCounts=legendControl1.ShowObjectCount;
				sd.UseDefaultLegendText=legendControl1.UseDefaultText;
				// The edited description is assigned back through the property so the
				// star-distance control holds the legend changes.
				starDistControl1.PresentationDescription=sd;
			}
			catch(Exception e1)
			{
				GuiTools.HandleUnexpectedException(this,e1);
			}
		}

		private void matchLocationControl1_MatchingChanged(object sender, System.EventArgs e)
		{
			try
			{
				// Set first so the next histogram refresh recomputes heights for the new matching.
				_MatchingChanged=true;
				// The form is disabled and shows a wait cursor while the description is reread. The
				// finally block resets Enabled and Cursor, also after an exception.
				Enabled=false;
				this.Cursor=Cursors.WaitCursor;
				// The control's current ranges are saved before its description is read and
				// changed.
				starDistControl1.saveRanges();
				StarDistancesPresentationDescription sd=starDistControl1.PresentationDescription;
				sd.LocationLayerKey=matchLocationControl1.LocationLayerKey;
				sd.LocationGroupColumnKey=matchLocationControl1.LocationColumnKey;
				sd.GroupColumnKey=matchLocationControl1.TargetColumnKey;
				starDistControl1.PresentationDescription=sd;
				// Makes the star-distance control reload the description with the new location
				// layer and column keys.
				starDistControl1.RereadDescription();
			}
			catch(Exception e1)
			{
				GuiTools.HandleUnexpectedException(this,e1);
			}
			finally
			{
				Enabled=true;
				Cursor=Cursors.Default;
			}
		}		

		private void starDistControl1_AskForMatching(object sender, System.EventArgs e)
		{
			try
			{
				// The matching control is initialized from the description's current location
				// layer and column keys.
				bool hasMatch=matchLocationControl1.Init(
					starDistControl1.PresentationDescription.LocationLayerKey,
					starDistControl1.PresentationDescription.LocationGroupColumnKey,
					starDistControl1.PresentationDescription.GroupColumnKey);
				if(hasMatch)
				{
					StarDistancesPresentationDescription sd=starDistControl1.PresentationDescription;
					// When a match exists, the ranges are replaced with an empty array and the
					// description is assigned back to the control.
					sd.Ranges=new Range[0];
					starDistControl1.PresentationDescription=sd;
				}
			}
			catch(Exception e1)
			{
				GuiTools.HandleUnexpectedException(this,e1);
			}
		}
	}
}
