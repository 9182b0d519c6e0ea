/*
 * Lets the user edit and apply a map layer's distance-to-nearest-location presentation. The caller
 * first calls init with a MapLayer, which hands the layer to the range control; the Load handler
 * then sizes the dialog from the layer type. Each time the range control reports a changed
 * descriptor, the form rebuilds the legend tab from it and recounts or refreshes the histogram.
 * Legend edits are written back into the descriptor held by the range control. On OK the
 * descriptor's ranges are aligned and the legend settings and symbol sizes are copied in, then it
 * is applied, stored and activated inside one layout transaction.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// Dialog that sets a map layer's distance-to-nearest-location presentation. It has tabs for
	/// the distance ranges, the histogram and the legend.
	/// </summary>
	internal class frmDistanceToLocationPresentation : DefaultModalFormBase
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
        private LegendControl legendControl1;
        /// <summary>
        /// The map layer and the current descriptor are read through this control's MapLayer and
        /// DistanceToNextLocationPresentationDescription properties by every handler below.
        /// </summary>
        private DistanceToLocationControl distanceToLocationControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
		/// <summary>
		/// Its Heights starts as null, and initHistogram treats null as the signal to run the first
		/// count.
		/// </summary>
		private HistogramControl histogramControl1;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// The location layer key that the current histogram heights were computed for. A new key
		/// triggers a recount.
		/// </summary>
		private string _LocationLayerKey = "";

		public frmDistanceToLocationPresentation()
		{
			this.InitializeComponent();
			// InitializeComponent has to run before initStrings, because initStrings writes to the
			// buttons it creates.
			base.HelpTopic = "DistanceToLocation.htm";
			this.initStrings();
		}

		private void initStrings()
		{
			this.btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			this.btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
		}

		/// <summary>
		/// Must be called before the dialog is shown, because the Load handler reads
		/// MapLayer.Layer.Type from the control.
		/// </summary>
		public bool init(MapLayer maplayer)
		{
			// MapLayer is set before the control's own init runs. If that init raises the
			// description-changed event, the handlers here can already read the layer.
			this.distanceToLocationControl1.MapLayer = maplayer;
		
			// The control's init result is returned unchanged.
			return this.distanceToLocationControl1.init(maplayer,this);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer container is released only on managed disposal. The base call runs
			// either way.
			if( disposing )
			{
				if(this.components != null)
				{
					this.components.Dispose();
				}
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDistanceToLocationPresentation));
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.distanceToLocationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.DistanceToLocationControl();
			this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.histogramControl1 = new SymeLor.GeoMarketing.Gui.HistogramControl();
			this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.legendControl1 = new SymeLor.GeoMarketing.Gui.Presentations.LegendControl();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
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
			this.ultraTabPageControl1.Controls.Add(this.distanceToLocationControl1);
			resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// distanceToLocationControl1
			// 
			resources.ApplyResources(this.distanceToLocationControl1, "distanceToLocationControl1");
			this.distanceToLocationControl1.LayerMode = "RgBrush";
			this.distanceToLocationControl1.MapLayer = null;
			this.distanceToLocationControl1.Name = "distanceToLocationControl1";
			this.distanceToLocationControl1.SymbolSize = 5F;
			this.distanceToLocationControl1.DistanceToNextLocationPresentationDescriptionChanged += new SymeLor.GeoMarketing.Gui.Presentations.DistanceToLocationControl.PositionAwareEventHandler(this.distanceToLocationControl1_DistanceToNextLocationPresentationDescriptionChanged);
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
			this.histogramControl1.DrawLayerType = SymeLor.GeoMarketing.Api.LayerType.RichGridBrush;
			this.histogramControl1.Heights = null;
			resources.ApplyResources(this.histogramControl1, "histogramControl1");
			this.histogramControl1.MapLayer = null;
			this.histogramControl1.Maximum = new System.Decimal(new int[] {
																			  0,
																			  0,
																			  0,
																			  0});
			this.histogramControl1.Minimum = new System.Decimal(new int[] {
																			  0,
																			  0,
																			  0,
																			  0});
			this.histogramControl1.Name = "histogramControl1";
			this.histogramControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.ExactSame;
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
			this.legendControl1.LegendChanged += new System.EventHandler(this.legendControl1_LegendChanged);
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
			this.ultraTabControl1.Name = "ultraTabControl1";
			this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
			ultraTab1.TabPage = this.ultraTabPageControl1;
			resources.ApplyResources(ultraTab1, "ultraTab1");
			ultraTab1.ForceApplyResources = "";
			ultraTab2.TabPage = this.ultraTabPageControl3;
			resources.ApplyResources(ultraTab2, "ultraTab2");
			ultraTab2.ForceApplyResources = "";
			ultraTab3.TabPage = this.ultraTabPageControl2;
			resources.ApplyResources(ultraTab3, "ultraTab3");
			ultraTab3.ForceApplyResources = "";
			this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
																									   ultraTab1,
																									   ultraTab2,
																									   ultraTab3});
			// 
			// ultraTabSharedControlsPage1
			// 
			resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
			this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
			// 
			// frmDistanceToLocationPresentation
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.ultraTabControl1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Name = "frmDistanceToLocationPresentation";
			this.Load += new System.EventHandler(this.frmDistanceToLocationPresentation_Load);
			this.ultraTabPageControl1.ResumeLayout(false);
			this.ultraTabPageControl3.ResumeLayout(false);
			this.ultraTabPageControl2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region UI Stuff
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
                 // checkRanges and the assignments below change this pd before it is passed to
                 // Initialize and stored.
                 DistanceToNextLocationPresentationDescription pd = this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription;

                 // Closes the gaps between adjacent range bounds before the descriptor is stored.
                 this.checkRanges(pd);

					// set the legend attributes in the descriptor
                 pd.LegendColumns = this.legendControl1.LegendColumnCount;
                 pd.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
                 pd.LegendRangeStringsFont = this.legendControl1.CategoryFont;
                 pd.LegendSubtitle = this.legendControl1.SubTitle;
                 pd.LegendSubtitleFont = this.legendControl1.SubTitleFont;
                 pd.LegendTitle = this.legendControl1.Title;
                 pd.LegendTitleFont = this.legendControl1.TitleFont;
                 pd.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount;
                 pd.UseDefaultLegendText = this.legendControl1.UseDefaultText;
     
				 // With one shared size, every range symbol gets the control's SymbolSize and any
				 // per-range sizes are replaced.
				 if (this.distanceToLocationControl1.UseSameSize) 
				 {
				 // Every range gets the shared size. With an empty array nothing changes.
				 for (int i = 0; i < pd.Ranges.Length; i ++)
				 {
				 pd.Ranges[i].Symbol.Size = this.distanceToLocationControl1.SymbolSize;
				 } 
				 }


				// Applies the presentation as one layout transaction. On failure it rolls back and
				// rethrows to the outer catch, so Close is skipped and the dialog stays open.
				this.distanceToLocationControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
						try
						{
							// Initialize receives the finished descriptor before Activate switches
							// the layer to this presentation.
							this.distanceToLocationControl1.MapLayer.Presentations.DistanceToNextLocation.Initialize(pd);
                            // The stored descriptor is keyed by both the map layer key and the
                            // location layer key.
                            DialogManager.Instance.AddDistanceToNextLocationPresentationDescription(this.distanceToLocationControl1.MapLayer.Layer.Key,pd.LocationLayerKey,pd);
							this.distanceToLocationControl1.MapLayer.Presentations.DistanceToNextLocation.Activate();
                            // The legend tab's show flag decides whether the layer's legend is
                            // visible.
                            this.distanceToLocationControl1.MapLayer.IsLegendVisible = this.legendControl1.ShowLegend;
                        
						this.distanceToLocationControl1.MapLayer.Map.Layout.CommitTransaction();
					}
					catch (Exception)
					{
						this.distanceToLocationControl1.MapLayer.Map.Layout.RollbackTransaction();
						throw;
					}

					// This is reached only after CommitTransaction has returned.
					this.Close();
				
			}
			catch (Exception ex)
			{
				// Failures from anywhere above are reported here, including the rethrown
				// transaction failure, and the dialog stays open.
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}



        /// <summary>
        /// Makes adjacent ranges share a bound, depending on the bounds mode.
        /// </summary>
        private void checkRanges(DistanceToNextLocationPresentationDescription dd)
        {


            // In these modes each high bound is moved to the next range's low bound, and the last
            // range keeps its own. For example, 0-10, 12-20, 25-30 becomes 0-12, 12-25, 25-30.
            // With zero or one range the loop does not run.
            if (dd.RangeBoundsMode == RangeBoundsMode.ExactSame || dd.RangeBoundsMode == RangeBoundsMode.ExactSmallerThan)
            {
                // overlapping values
                for (int i = 0; i < dd.Ranges.Length - 1; i ++)
                {
                    dd.Ranges[i].HighValue  = dd.Ranges[i+1].LowValue;

                }
            }
            else if (dd.RangeBoundsMode == RangeBoundsMode.BetweenSameHigher || dd.RangeBoundsMode == RangeBoundsMode.BetweenSmallerHighExactSame)
            {
                // In these modes each low bound is taken from the previous range's high bound, and
                // the first range keeps its own. For example, 0-10, 12-20, 25-30 becomes 0-10,
                // 10-20, 20-30. Any other mode leaves the ranges as they are.
                for (int i = 1; i < dd.Ranges.Length; i ++)
                {
                    dd.Ranges[i].LowValue = dd.Ranges[i - 1].HighValue;
                }
            }


        }

		private void distanceToLocationControl1_DistanceToNextLocationPresentationDescriptionChanged(int position)
        {
            try
            {
                // The form is disabled while the legend and histogram are rebuilt from the changed
                // descriptor.
                this.Enabled = false;
                // The legend is rebuilt before the histogram, so an exception there skips the
                // histogram rebuild. The finally block re-enables the form in every case.
                this.initLegend();
                this.initHistogram();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                this.Enabled = true;
            }

         }

		private void initHistogram()
		{
						
			// Layer, ranges, bounds mode and draw type are copied on every call, so the display
			// matches the current descriptor even when the cached heights are reused.
			this.histogramControl1.MapLayer = this.distanceToLocationControl1.MapLayer;
			this.histogramControl1.Ranges = this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription.Ranges;
			this.histogramControl1.RangeBoundsMode = this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription.RangeBoundsMode;
			this.histogramControl1.DrawLayerType = this.distanceToLocationControl1.MapLayer.Layer.Type;

			// Counting the heights is done only on first use or when the location layer changes.
			// Changes to ranges or bounds mode only need a refresh.
			if(this.histogramControl1.Heights == null || this._LocationLayerKey != this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription.LocationLayerKey)
			{
				// One bucket per histogram column, filled by CreateHistogram.
				uint[] heights= new uint[this.histogramControl1.HistogramWidth];
				// These starting values are overwritten, because CreateHistogram returns min and
				// max through out parameters.
				decimal min = -1;
				decimal max = -1;
				// The counts are taken for the descriptor's location layer in its length units.
				// They are written into the heights array, which is sized by HistogramWidth.
				this.distanceToLocationControl1.MapLayer.Presentations.DistanceToNextLocation.CreateHistogram(this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription.LocationLayerKey,
																											  this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription.LengthUnits, 
																											  heights, 
																											  out min, 
																											  out max);
				this.histogramControl1.Heights = heights;
				this.histogramControl1.Minimum = min;
				this.histogramControl1.Maximum = max;
				// The key is recorded only after a successful count. If CreateHistogram throws,
				// the old key stays and the next change tries the count again.
				this._LocationLayerKey = this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription.LocationLayerKey;
			}
			
			// The refresh runs in both branches, so new ranges are drawn over cached heights
			// without recounting.
			this.histogramControl1.RefreshHistogram();
		}

        /// <summary>
        /// initializes the legend control
        /// </summary>
        private void initLegend()
        {
            // Each legend setting below is taken from this descriptor, except visibility, which is
            // decided from the layer.
            DistanceToNextLocationPresentationDescription pds = this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription;

            bool showLegend = false;

            // If this presentation is already active the legend defaults to shown. Otherwise it
            // keeps the layer's current legend visibility.
            if (this.distanceToLocationControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.DistanceToLocations )
            {
                showLegend = true;
            }
            else
            {
                showLegend = this.distanceToLocationControl1.MapLayer.IsLegendVisible;
            }

            // Category strings and range statistics are loaded first, then the legend options are
            // copied from the descriptor.
            this.legendControl1.init(pds.LegendRangeStrings, this.distanceToLocationControl1.RangeStats);

            // The control's visibility comes from the layer state worked out above, not from the
            // descriptor.
            this.legendControl1.ShowLegend = showLegend;

            this.legendControl1.Title = pds.LegendTitle;
            
            this.legendControl1.TitleFont = pds.LegendTitleFont;
            
            this.legendControl1.SubTitle = pds.LegendSubtitle;
            
            this.legendControl1.SubTitleFont = pds.LegendSubtitleFont;
            
            this.legendControl1.CategoryFont = pds.LegendRangeStringsFont;
            
            this.legendControl1.UseDefaultText = pds.UseDefaultLegendText;
            
            this.legendControl1.ShowObjectCount = pds.ShowLegendObjectCounts;

            // The column count is applied last, after the texts and fonts.
            this.legendControl1.LegendColumnCount = pds.LegendColumns;
           
        }

        private void legendControl1_LegendChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Runs for every edit in the legend tab and keeps the descriptor in step with the
                // legend control.
                DistanceToNextLocationPresentationDescription pds = this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription;
                // When the user turns default text on, the default title, subtitle and category
                // strings are fetched and shown in the legend control. Otherwise the user's texts
                // go into the descriptor.
                if (this.legendControl1.UseDefaultText && !pds.UseDefaultLegendText)
                {
                    // Only the switch from off to on fetches defaults. The descriptor's flag is
                    // still false here and is set further down, so the next LegendChanged with
                    // default text still on takes the else branch and copies the shown texts back.
                    pds = this.distanceToLocationControl1.MapLayer.Presentations.DistanceToNextLocation.GetDefaultLegendTexts(pds);
                    this.legendControl1.Title = pds.LegendTitle;
                    this.legendControl1.SubTitle = pds.LegendSubtitle;
                    this.legendControl1.SetCategoryStrings(pds.LegendRangeStrings);
                }
                else
                {
                    // In this branch the texts the user sees, default or typed, become the
                    // descriptor's texts.
                    pds.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
                    pds.LegendTitle = this.legendControl1.Title;
                    pds.LegendSubtitle = this.legendControl1.SubTitle;
                }

                // Fonts, column count and flags are copied in both cases.
                pds.LegendTitleFont = this.legendControl1.TitleFont;
                pds.LegendSubtitleFont = this.legendControl1.SubTitleFont;
                pds.LegendRangeStringsFont = this.legendControl1.CategoryFont;
                pds.LegendColumns = this.legendControl1.LegendColumnCount;
                pds.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount;
                pds.UseDefaultLegendText = this.legendControl1.UseDefaultText;
                
                // pds is assigned back because the first branch may have replaced it with the
                // object returned by GetDefaultLegendTexts.
                this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription = pds;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

		/// <summary>
		/// Fits the dialog height to the range control for the layer type. Other layer types add no
		/// height.
		/// </summary>
		private void frmDistanceToLocationPresentation_Load(object sender, System.EventArgs e)
        {
            // The width is kept and the height is reset to 100. The final height is computed and
            // applied below.
            this.ClientSize = new Size(this.ClientSize.Width,100);
       
            int controlHeight = 0;
            // Only Point and Polygon layers get a range control height. Any other type leaves 0,
            // so the dialog shows just the tab chrome and the button row.
            if (this.distanceToLocationControl1.MapLayer.Layer.Type == Api.LayerType.Point)
            {
                controlHeight = this.distanceToLocationControl1.GetControlHeight(Api.LayerType.Point);
            }
            else if (this.distanceToLocationControl1.MapLayer.Layer.Type == Api.LayerType.Polygon)
            {
                controlHeight = this.distanceToLocationControl1.GetControlHeight(Api.LayerType.Polygon);
            }
            Size newSize = this.ClientSize;
            // Tab control chrome plus range control plus button plus a 4 pixel margin. E.g. tab
            // control 300 and page 270 give 30, then 30 + 200 + 23 + 4 = 257.
            newSize.Height = this.ultraTabControl1.Size.Height - this.ultraTabPageControl1.Size.Height + controlHeight + this.btnCancel.Height + 4;
            // Setting ClientSize instead of Size makes the computed height exclude the window
            // border and caption.
            this.ClientSize = newSize;
		}
		#endregion
    }
}
