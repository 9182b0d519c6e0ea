/*
 * A tabbed WinForms panel that edits the radial presentation of a map layer, with a Data tab
 * hosting a RadialControl, a Distribution tab with a HistogramControl, a Legend tab with a
 * LegendControl and a Format tab. The RadialControl holds the working
 * RadialPresentationDescription. Its change event rebuilds the legend and histogram from that
 * description, and legend edits are written back into it. Init sizes the panel for Dot or RgBrush
 * layers and then initializes the RadialControl. SetPresentationToMapLayer merges range bounds and
 * legend settings into the description and applies it to the map layer inside a layout
 * transaction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Infragistics.Win;
using Infragistics.Win.UltraWinTabControl;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui;

namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
	/// <summary>
	/// Allows to set the Radial presentation of a MapLayer
	/// </summary>
	internal class RadialPresentationControl_v13 : PresentationBaseControl_v13
	{
		private System.ComponentModel.IContainer components;
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		private RadialControl radialControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
		private LegendControl legendControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
		private HistogramControl histogramControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl4;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds four tabs keyed Data, Distribution, Legend and Format; texts, sizes and fonts
		/// come from the resource file through ApplyResources. The Distribution tab shows page 3
		/// (histogram) and the Legend tab shows page 2, so page numbers do not follow tab order.
		/// The histogram's null MapLayer, zero Minimum and Maximum and null Ranges are placeholders
		/// that initHistogram replaces once a description exists.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RadialPresentationControl_v13));
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab4 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.radialControl1 = new RadialControl();
			this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.histogramControl1 = new HistogramControl();
			this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.legendControl1 = new LegendControl();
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
			this.ultraTabPageControl1.Controls.Add(this.radialControl1);
			resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// radialControl1
			// 
			resources.ApplyResources(this.radialControl1, "radialControl1");
			this.radialControl1.LayerMode = "RgBrush";
			this.radialControl1.MapLayer = null;
			this.radialControl1.MinimumSize = new System.Drawing.Size(250, 210);
			this.radialControl1.Name = "radialControl1";
			this.radialControl1.SymbolSize = 5F;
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
			this.histogramControl1.DrawLayerType = SymeLor.GeoMarketing.Api.LayerType.RgBrush;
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
			this.histogramControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.Equidistant;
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
			// RadialPresentationControl_v13
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.ultraTabControl1);
			this.Name = "RadialPresentationControl_v13";
			this.ultraTabPageControl1.ResumeLayout(false);
			this.ultraTabPageControl3.ResumeLayout(false);
			this.ultraTabPageControl2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Location-layer key of the description the histogram was last built from; initHistogram
		/// updates it.
		/// </summary>
		private string _LocationLayerKey = "";

		/// <summary>
		/// Initializes a new instance of the RadialPresentationControl_v13 class.
		/// </summary>
		public RadialPresentationControl_v13()
		{
			InitializeComponent();
			// The handlers are attached after InitializeComponent because the child controls exist
			// only from that point. Every description change in the radial control then rebuilds
			// the legend and histogram tabs.
			this.radialControl1.RadialPresentationDescriptionChanged +=
				new RadialControl.PositionAwareEventHandler(this.radialControl1_RadialPresentationDescriptionChanged);
			this.legendControl1.LegendChanged += new EventHandler(this.legendControl1_LegendChanged);

			// The Load handler dereferences radialControl1.MapLayer, so a map layer must be
			// assigned before the control is first shown.
			this.Load += new EventHandler(frmRadialPresentation_Load);

			this.HelpTopic = "radial-analyse.htm";

			InitTabControlParams(this.ultraTabPageControl4, this.ultraTabControl1, "Data", "Format");
			// Default size of 300 by 290 kept by the base class.
			this._standardSize = new Size(300, 290);
		}

        public override bool Init(MapLayer mapLayer, bool showErrorMessage)
        {
            // Stays 0 for layer types other than Dot and RgBrush, so only the tab header height
            // plus 4 remains.
            int toolsHeight = 0;

            if (mapLayer.Layer.Type == LayerType.Dot)
            {
                toolsHeight = this.radialControl1.GetControlHeight(LayerType.Dot);
            }
            else if (mapLayer.Layer.Type == LayerType.RgBrush)
            {
                toolsHeight = this.radialControl1.GetControlHeight(LayerType.RgBrush);
            }

            Size size = this.ClientSize;
            // Height is the tab control's chrome (its height minus the Data page's height) plus
            // the tools height plus 4. Example: tab control 300, page 260, RgBrush tools 200 gives
            // 40 + 200 + 4 = 244.
            size.Height = this.ultraTabControl1.Size.Height - this.ultraTabPageControl1.Size.Height + toolsHeight + 4;
            this.ClientSize = size;

            // The result comes from the RadialControl, and so does the text of
            // InitializationErrorMessage when it returns false. A null mapLayer already throws at
            // the type check above.
            bool result = this.radialControl1.init(mapLayer, this, showErrorMessage);
            return result;
        }
		

		/// <summary>
		/// gets the errormessage about the Initialization().
		/// </summary>
		public override string InitializationErrorMessage
		{
			get { return this.radialControl1.InitializationErrorMessage; }
		}

	    /// <summary>
        /// Takes the radial presentation description together with the settings of the LegendControl
        /// and passes it to the maplayer, which then activates the radial presentation.
	    /// </summary>
        public override void SetPresentationToMapLayer()
        {
            try
            {
                RadialPresentationDescription rd = this.radialControl1.RadialPresentationDescription;
                // Bounds are aligned before anything else reads rd.Ranges, so the stored ranges
                // have no gaps or overlaps.
                checkRanges(rd);

                // Legend settings live in the LegendControl while editing and are copied into the
                // description only here, just before it is applied.
                rd.LegendColumns = this.legendControl1.LegendColumnCount;
                rd.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
                rd.LegendRangeStringsFont = this.legendControl1.CategoryFont;
                rd.LegendSubtitle = this.legendControl1.SubTitle;
                rd.LegendSubtitleFont = this.legendControl1.SubTitleFont;
                rd.LegendTitle = this.legendControl1.Title;
                rd.LegendTitleFont = this.legendControl1.TitleFont;
                rd.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount;
                rd.UseDefaultLegendText = this.legendControl1.UseDefaultText;

                // With UseSameSize, every range's symbol takes the single SymbolSize and drops its
                // own size.
                if (this.radialControl1.UseSameSize)
                {
                    for (int i = 0; i < rd.Ranges.Length; i++)
                    {
                        rd.Ranges[i].Symbol.Size = this.radialControl1.SymbolSize;
                    }
                }

                // The transaction groups initialization, registration with the DialogManager,
                // activation and the legend flag. The commit happens only after all of them
                // succeed.
                this.radialControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");

                try
                {
                    this.radialControl1.MapLayer.Presentations.Radial.Initialize(rd);

                    // add radial to dialogmanager
                    DialogManager.Instance.AddRadialPresentationDescription(
                        this.radialControl1.MapLayer.Layer.Key,
                        rd.LocationLayerKey,
                        rd.ColumnKey, 
                        rd);

                    // Activation follows Initialize, so the map layer already holds the new
                    // description when it switches to radial.
                    this.radialControl1.MapLayer.Presentations.Radial.Activate();
                    this.radialControl1.MapLayer.IsLegendVisible = this.legendControl1.ShowLegend;
                    this.radialControl1.MapLayer.Map.Layout.CommitTransaction();
                }
                catch
                {
                    // When Initialize, AddRadialPresentationDescription, Activate or the legend
                    // flag throws, the transaction is rolled back and the exception is rethrown
                    // to the outer handler.
                    this.radialControl1.MapLayer.Map.Layout.RollbackTransaction();
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one rethrown after rollback, is reported here, so callers
                // never see an exception from this method.
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// RgBrush layers show FillColor and AdvancedLabelDesign, and Dot layers show only
        /// AdvancedLabelDesign. Any other layer type shows no format type. This matches the tab
        /// settings in AdjustFormatTabsVisibility.
        /// </summary>
        public override bool IsFormatTypeVisible(FormatType formatType)
        {
            if (this.radialControl1.MapLayer.Layer.Type == LayerType.RgBrush)
            {
                if (formatType == FormatType.FillColor || formatType == FormatType.AdvancedLabelDesign)
                {
                    return true;
                }
                return false;
            }
            else if (this.radialControl1.MapLayer.Layer.Type == LayerType.Dot)
            {
                if (formatType == FormatType.AdvancedLabelDesign)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Updates the control after properties of the column of its associated maplayer have changed.
        /// </summary>
        /// <param name="layer">Layer to update after.</param>
        /// <param name="column">The column that contains the changes.</param>
        /// <param name="changes">The changes on the column, or null if column was added.</param>
        /// <returns>True if control was updated, otherwise false. In this case the map update mechanism 
        /// automatically calls the Init() method of the control.</returns>
        public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
        {
            // Only the layer is passed on; column and changes are not consulted.
            return this.radialControl1.UpdateAfterColumnsChanged(layer);
        }

        /// <summary>
        /// Updates the control after any content of the project has changed.
        /// </summary>
        /// <returns>True if control was updated, otherwise false. In this case the map update mechanism 
        /// automatically calls the Init() method of the control.</returns>
        public override bool UpdateAfterProjectContentChanged()
        {
            return this.radialControl1.UpdateAfterProjectContentChanged();
        }

        public override bool UpdateAfterMapContentChanged(Map map)
        {
            return this.radialControl1.UpdateAfterMapContentChanged(map);
        }

        public override bool HasAnyTextboxFocus()
        {
            // True when a text box in either the radial or the legend control has focus.
            return this.radialControl1.HasAnyTextboxFocus() || this.legendControl1.HasAnyTextboxFocus();
        }

        /// <summary>
        /// For layer types other than RgBrush and Dot, no tab visibility is changed.
        /// </summary>
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            if (this.radialControl1.MapLayer.Layer.Type == LayerType.RgBrush)
            {
                formatControl.SetTabVisible(FormatType.AreaStyle, false);
                formatControl.SetTabVisible(FormatType.FillColor, true);
                formatControl.SetTabVisible(FormatType.LineStyle, false);
                formatControl.SetTabVisible(FormatType.AdvancedLabelDesign, true);
                formatControl.SetTabVisible(FormatType.SimpleLabelDesign, false);
            }
            else if (this.radialControl1.MapLayer.Layer.Type == LayerType.Dot)
            {
                formatControl.SetTabVisible(FormatType.AreaStyle, false);
                formatControl.SetTabVisible(FormatType.FillColor, false);
                formatControl.SetTabVisible(FormatType.LineStyle, false);
                formatControl.SetTabVisible(FormatType.AdvancedLabelDesign, true);
                formatControl.SetTabVisible(FormatType.SimpleLabelDesign, false);
            }
        }
        #region private methods
        /// <summary>
        /// Aligns adjacent range bounds in place; fewer than two ranges leaves everything
        /// unchanged, and a null Ranges array throws. Ascending and Equidistant set each high to
        /// the next range's low and keep the last high. Example: 0–9, 10–19, 20–30 become 0–10,
        /// 10–20, 20–30. Descending and Quantile set each low to the previous high and keep the
        /// first low. Example: 0–10, 12–20 become 0–10, 10–20. Other modes pass through untouched.
        /// </summary>
        private void checkRanges(RadialPresentationDescription rd)
        {
            if (rd.RangeBoundsMode == RangeBoundsMode.Ascending || rd.RangeBoundsMode == RangeBoundsMode.Equidistant)
            {
                for (int i = 0; i < rd.Ranges.Length - 1; i++)
                {
                    rd.Ranges[i].HighValue = rd.Ranges[i + 1].LowValue;
                }
            }
            else if (rd.RangeBoundsMode == RangeBoundsMode.Descending || rd.RangeBoundsMode == RangeBoundsMode.Quantile)
            {
                for (int i = 1; i < rd.Ranges.Length; i++)
                {
                    rd.Ranges[i].LowValue = rd.Ranges[i - 1].HighValue;
                }
            }
        }

        /// <summary>
        /// Runs on each description change raised by the radial control and rebuilds both tabs that
        /// depend on the description.
        /// </summary>
        private void radialControl1_RadialPresentationDescriptionChanged(int position)
        {
            try
            {
                // The panel is disabled while the legend and histogram are rebuilt. If either step
                // throws, the handler reports the error, and the panel is still re-enabled.
                this.Enabled = false;
                initLegend();
                initHistogram();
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
            this.histogramControl1.MapLayer = this.radialControl1.MapLayer;
            // Ranges, bounds mode and column key are taken from the current description, so the
            // histogram's range markers match the radial settings.
            this.histogramControl1.Ranges = this.radialControl1.RadialPresentationDescription.Ranges;
            this.histogramControl1.RangeBoundsMode = this.radialControl1.RadialPresentationDescription.RangeBoundsMode;
            this.histogramControl1.ColumnKey = this.radialControl1.RadialPresentationDescription.ColumnKey;
            this.histogramControl1.DrawLayerType = this.radialControl1.MapLayer.Layer.Type;
            // Replaces the designer's 0 decimal places.
            this.histogramControl1.DecimalPlaces = 2;

            // One count slot per unit of histogram width; CreateHistogram fills the counts in
            // place.
            uint[] heights = new uint[this.histogramControl1.HistogramWidth];
            // The -1 starting values never reach the histogram, because an out argument is always
            // assigned by the called method before it returns.
            decimal min = -1;
            decimal max = -1;


            this.radialControl1.MapLayer.Presentations.Radial.CreateHistogram(this.radialControl1.RadialPresentationDescription.LocationLayerKey,
                this.radialControl1.RadialPresentationDescription.ColumnKey,
                this.radialControl1.RadialPresentationDescription.UseAbsoluteValues,
                heights, out min, out max);
            this.histogramControl1.Heights = heights;
            this.histogramControl1.Minimum = min;
            this.histogramControl1.Maximum = max;

            this._LocationLayerKey = this.radialControl1.RadialPresentationDescription.LocationLayerKey;

            // Redraw comes last, after heights, limits and ranges are all set.
            this.histogramControl1.RefreshHistogram();
        }

        private void initLegend()
        {
            RadialPresentationDescription pd = this.radialControl1.RadialPresentationDescription;

            bool showLegend = false;
            // An active Graduated presentation forces the legend checkbox on. Otherwise it keeps
            // the layer's current legend visibility.
            if (this.radialControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Graduated)
            {
                showLegend = true;
            }
            else
            {
                showLegend = this.radialControl1.MapLayer.IsLegendVisible;
            }

            // Range strings and per-range statistics are loaded first, then titles, fonts and
            // options are copied from the description.
            this.legendControl1.init(pd.LegendRangeStrings, this.radialControl1.RangeStats);
            this.legendControl1.ShowLegend = showLegend;
            this.legendControl1.Title = pd.LegendTitle;
            this.legendControl1.TitleFont = pd.LegendTitleFont;
            this.legendControl1.SubTitle = pd.LegendSubtitle;
            this.legendControl1.SubTitleFont = pd.LegendSubtitleFont;
            this.legendControl1.CategoryFont = pd.LegendRangeStringsFont;
            this.legendControl1.UseDefaultText = pd.UseDefaultLegendText;
            this.legendControl1.ShowObjectCount = pd.ShowLegendObjectCounts;
            this.legendControl1.LegendColumnCount = pd.LegendColumns;
        }
        #endregion

        #region events
        private void legendControl1_LegendChanged(object sender, EventArgs e)
        {
            try
            {
                RadialPresentationDescription pd = this.radialControl1.RadialPresentationDescription;
                // This branch applies only when the user has just switched default text on,
                // because the legend says default while the description does not yet. The map
                // layer then supplies default texts that replace the legend's fields.
                if (this.legendControl1.UseDefaultText && !pd.UseDefaultLegendText)
                {
                    // legendcontrol shows the set-it-back-to-default-text checkbox
                    pd = this.radialControl1.MapLayer.Presentations.Radial.GetDefaultLegendTexts(pd);
                    this.legendControl1.Title = pd.LegendTitle;
                    this.legendControl1.SubTitle = pd.LegendSubtitle;
                    this.legendControl1.SetCategoryStrings(pd.LegendRangeStrings);
                }
                else
                {
                    // set texts that changed in legend-control
                    pd.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
                    pd.LegendTitle = this.legendControl1.Title;
                    pd.LegendSubtitle = this.legendControl1.SubTitle;
                }

                // set legend title, subtitle and category options
                pd.LegendTitleFont = this.legendControl1.TitleFont;
                // Fonts and options are copied in both branches, since they do not depend on the
                // default-text choice.
                pd.LegendSubtitleFont = this.legendControl1.SubTitleFont;
                pd.LegendRangeStringsFont = this.legendControl1.CategoryFont;

                // set other legend options
                pd.LegendColumns = this.legendControl1.LegendColumnCount;
                pd.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount;
                pd.UseDefaultLegendText = this.legendControl1.UseDefaultText;

                // reset the radial to display the new legend
                this.radialControl1.RadialPresentationDescription = pd;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            
        }

        private void frmRadialPresentation_Load(object sender, EventArgs e)
        {
            // The height is first reset to 100 and then recomputed with the same formula as in
            // Init, using the tools height of the layer's type.
            this.ClientSize = new Size(this.ClientSize.Width, 100);

            int toolsHeight = 0;

            if (this.radialControl1.MapLayer.Layer.Type == LayerType.Dot)
            {
                toolsHeight = this.radialControl1.GetControlHeight(LayerType.Dot);
            }
            else if (this.radialControl1.MapLayer.Layer.Type == LayerType.RgBrush)
            {
                toolsHeight = this.radialControl1.GetControlHeight(LayerType.RgBrush);
            }

            Size size = this.ClientSize;
            size.Height = this.ultraTabControl1.Size.Height - this.ultraTabPageControl1.Size.Height + toolsHeight + 4;
            this.ClientSize = size;
        }
        #endregion
	}
}
