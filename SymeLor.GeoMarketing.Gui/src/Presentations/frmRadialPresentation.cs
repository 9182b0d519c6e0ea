/*
 * A modal dialog that edits a radial presentation of a map layer on three tabs: radial settings,
 * histogram and legend. The caller runs init, which sizes the dialog for the layer type and gives
 * the layer to the radial control. Whenever that control reports a changed description, the legend
 * and histogram tabs are rebuilt from it, and edits on the legend tab are written back into the
 * control's description. On OK, range bounds are aligned and the legend settings are copied in.
 * The description is then applied to the layer inside a layout transaction, handed to
 * DialogManager and activated, and the dialog closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinTabControl;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;


namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>Dialog for creating radial presentations</summary>
	internal class frmRadialPresentation : DefaultModalFormBase
	{
		private SymeLor.GeoMarketing.Gui.Presentations.RadialControl radialControl1;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		/// <summary>
		/// The tab strip shows page 1 (radial settings) first, then page 3 (histogram), then page 2
		/// (legend), as the UltraTab entries in InitializeComponent set it.
		/// </summary>
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
		private SymeLor.GeoMarketing.Gui.Presentations.LegendControl legendControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
		private SymeLor.GeoMarketing.Gui.HistogramControl histogramControl1;

        /// <summary>
        /// Holds the location layer key of the most recent histogram; initHistogram sets it.
        /// </summary>
        private string _LocationLayerKey = "";

		/// <summary>Designer Variable</summary>
		private System.ComponentModel.IContainer components;

		/// <summary>Konstruktor</summary>
	    public frmRadialPresentation()
		{
            InitializeComponent();
            
            HelpTopic = "RadialPresentation.htm";

			initStrings();
		}

       
		/// <summary>Initialisiert die im Formular angezeigten Texte in der aktuellen Sprache.</summary>
		private void initStrings()
		{
			// Buttons
			this.btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			this.btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
		}


		/// <summary>Aktuelles Mapobjekt uebergeben</summary>
		public bool init(MapLayer maplayer)
		{
            // Stays 0 for layer types other than Point and Polygon, so the page then adds no
            // height.
            int ctrlheight = 0;

            //Abhängig vom Maplayertype muss der Wert so verändert werden das alle 
            //Steuerelemente sichtbar sind.
            if (maplayer.Layer.Type == Api.LayerType.Point)
            {
                ctrlheight = radialControl1.GetControlHeight(Api.LayerType.Point);
            }
            else if (maplayer.Layer.Type == Api.LayerType.Polygon)
            {
                ctrlheight = radialControl1.GetControlHeight(Api.LayerType.Polygon);
            }

            // The tab control height minus the page height leaves the tab strip and borders, to
            // which the radial control, the button row and a 4 pixel margin are added; e.g. 300 -
            // 270 + 400 + 23 + 4 = 457.
            this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, 
                this.ultraTabControl1.Size.Height - this.ultraTabPageControl1.Size.Height + ctrlheight + this.btnCancel.Height + 4);


            return radialControl1.Init(maplayer, true);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on an explicit dispose; the base class is
			// always called.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmRadialPresentation));
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.radialControl1 = new SymeLor.GeoMarketing.Gui.Presentations.RadialControl();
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
			this.ultraTabPageControl1.Controls.Add(this.radialControl1);
			resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// radialControl1
			// 
			resources.ApplyResources(this.radialControl1, "radialControl1");
			this.radialControl1.LayerMode = "RgBrush";
			this.radialControl1.Name = "radialControl1";
			this.radialControl1.SymbolSize = 5F;
			this.radialControl1.RadialPresentationDescriptionChanged += new SymeLor.GeoMarketing.Gui.Presentations.RadialControl.PositionAwareEventHandler(this.radialControl1_RadialPresentationDescriptionChanged);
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
			this.histogramControl1.DrawLayerType = SymeLor.GeoMarketing.Api.LayerType.Polygon;
			this.histogramControl1.Heights = null;
			resources.ApplyResources(this.histogramControl1, "histogramControl1");
			this.histogramControl1.MapLayer = null;
			int[] decimalArray0 = new int[] {
														0,
														0,
														0,
														0};
			this.histogramControl1.Maximum = new System.Decimal(decimalArray0);
			int[] decimalArray1 = new int[] {
														0,
														0,
														0,
														0};
			this.histogramControl1.Minimum = new System.Decimal(decimalArray1);
			this.histogramControl1.Name = "histogramControl1";
			this.histogramControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.LessThan;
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
			appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.UseAlphaLevel;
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
			// frmRadialPresentation
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.ultraTabControl1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Name = "frmRadialPresentation";
			this.Load += new System.EventHandler(this.frmRadialPresentation_Load);
			this.ultraTabPageControl1.ResumeLayout(false);
			this.ultraTabPageControl3.ResumeLayout(false);
			this.ultraTabPageControl2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion


		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Ranges, legend settings and symbol sizes are set on this description below
				// before it is applied to the layer.
				RadialPresentationDescription rd = this.radialControl1.PresentationDescription;

                // Bounds are made contiguous before the description is stored, so adjacent ranges
                // share a boundary.
                checkRanges(rd);

				// set in inner class:
				rd.LegendColumns = this.legendControl1.LegendColumnCount;
				rd.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
				rd.LegendRangeStringsFont = this.legendControl1.CategoryFont;
				rd.LegendSubtitle = this.legendControl1.SubTitle;
				rd.LegendSubtitleFont = this.legendControl1.SubTitleFont;
				rd.LegendTitle = this.legendControl1.Title;
				rd.LegendTitleFont = this.legendControl1.TitleFont;
				rd.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount;
				rd.UseDefaultLegendText = this.legendControl1.UseDefaultText;

                // With one size for all, every range symbol takes the control's SymbolSize and any
                // size set per range is replaced.
                if (this.radialControl1.UseSameSize)
                {
                    for (int i = 0; i < rd.Ranges.Length; i++)
                    {
                        rd.Ranges[i].Symbol.Size = this.radialControl1.SymbolSize;
                    }
                }

				// Initialize, the DialogManager entry, activation and legend visibility commit
				// together or are rolled back together.
				this.radialControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
				try
				{
					this.radialControl1.MapLayer.Presentations.Radial.Initialize(rd);
					// The description is filed under the layer key, the location layer key and the
					// column key.
					DialogManager.Instance.AddRadialPresentationDescription(
						this.radialControl1.MapLayer.Layer.Key,
						rd.LocationLayerKey,
						rd.ColumnKey,
						rd);
					this.radialControl1.MapLayer.Presentations.Radial.Activate();
					this.radialControl1.MapLayer.IsLegendVisible = this.legendControl1.ShowLegend;
					this.radialControl1.MapLayer.Map.Layout.CommitTransaction();
				}
				catch
				{
					// On failure the transaction is rolled back and the exception rethrown, so the
					// dialog stays open and the outer handler reports it.
					this.radialControl1.MapLayer.Map.Layout.RollbackTransaction();
					throw;
				}
				// Reached only after a successful commit.
				Close();
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

        /// <summary>
        /// In LessThan or MoreOrEqualThan mode each high bound is copied from the next range's low
        /// bound: lows 0, 10, 20 give highs 10, 20, and the last high is kept. In Between or
        /// MoreAndLessThen mode each low bound is copied from the previous high bound: highs 10,
        /// 20, 30 give lows 10, 20 for the second and third ranges, and the first low is kept.
        /// Other modes leave the ranges unchanged.
        /// </summary>
        private void checkRanges(RadialPresentationDescription rd)
        {
            //Set HighBound of range to LowerBound of next range (when LessThan Bounds)
            if ((rd.RangeBoundsMode == RangeBoundsMode.LessThan) || 
                (rd.RangeBoundsMode == RangeBoundsMode.MoreOrEqualThan))
            {
                // The bound Length-1 keeps the last range's high and runs no iterations for zero
                // or one range.
                for (int i = 0; i < rd.Ranges.Length-1; i++)
                {
                    //Set upper bound of current range
                    rd.Ranges[i].HighValue = rd.Ranges[i+1].LowValue;
                } 
            }
            //Set LowBound of next range to HighBound of current range (when Between Bounds)
            else if ((rd.RangeBoundsMode == RangeBoundsMode.Between) || 
                (rd.RangeBoundsMode == RangeBoundsMode.MoreAndLessThen))
            {
                //Set lower bound of current range
                for (int i = 1; i < rd.Ranges.Length; i++)
                {
                    rd.Ranges[i].LowValue = rd.Ranges[i-1].HighValue;
                } 
            }
        }

		private void radialControl1_RadialPresentationDescriptionChanged(int position)
		{
			try
			{
				// The form is disabled while legend and histogram are rebuilt, so no further edits
				// fire during the rebuild; on an exception the handler enables it again.
				this.Enabled = false;
				// The legend is rebuilt before the histogram; if it throws, the histogram keeps
				// its old state.
				this.initLegend();
				this.initHistogram();
				this.Enabled = true;
			}
			catch(Exception ex)
			{
				this.Enabled = true;
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Copies the layer, ranges, bounds mode, column and layer type into the histogram control.
		/// The layer then fills one height per histogram width unit and returns the value span. The
		/// control is redrawn only after all of these are set.
		/// </summary>
		private void initHistogram()
		{
			this.histogramControl1.MapLayer = this.radialControl1.MapLayer;
			this.histogramControl1.Ranges = this.radialControl1.PresentationDescription.Ranges;
            this.histogramControl1.RangeBoundsMode = this.radialControl1.PresentationDescription.RangeBoundsMode;
                this.histogramControl1.ColumnKey = this.radialControl1.PresentationDescription.ColumnKey;
            this.histogramControl1.DrawLayerType = this.radialControl1.MapLayer.Layer.Type;
			uint[] heights = new uint[this.histogramControl1.HistogramWidth];
			// CreateHistogram takes these as out parameters, so the -1 starting values are always
			// overwritten.
			decimal minimum = new decimal(-1);
            decimal maximum = new decimal(-1);
			this.radialControl1.MapLayer.Presentations.Radial.CreateHistogram(
				this.radialControl1.PresentationDescription.LocationLayerKey,
				this.radialControl1.PresentationDescription.ColumnKey,
                this.radialControl1.PresentationDescription.UseAbsoluteValues,
				heights,
				out minimum,
				out maximum);
			this.histogramControl1.Heights = heights;
			this.histogramControl1.Minimum = minimum;
            this.histogramControl1.Maximum = maximum;
            this._LocationLayerKey = this.radialControl1.PresentationDescription.LocationLayerKey;
			// The redraw comes last so it uses the new heights, minimum and maximum.
			this.histogramControl1.RefreshHistogram();
		}

		private void initLegend()
		{         
			RadialPresentationDescription rd = this.radialControl1.PresentationDescription;
			bool isLegendVisible = false;
			// While the active presentation is of type SG the legend checkbox starts checked;
			// otherwise it mirrors the layer's current legend visibility.
			if (this.radialControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.SG)
			{
				isLegendVisible = true;
			}
			else
			{
				isLegendVisible = this.radialControl1.MapLayer.IsLegendVisible;
			}
			// The control is initialised with range strings and range statistics before titles,
			// fonts and options are set on it.
			this.legendControl1.init(rd.LegendRangeStrings, this.radialControl1.RangeStats);
			this.legendControl1.ShowLegend = isLegendVisible;
			this.legendControl1.Title = rd.LegendTitle;
			this.legendControl1.TitleFont = rd.LegendTitleFont;
			this.legendControl1.SubTitle = rd.LegendSubtitle;
			this.legendControl1.SubTitleFont = rd.LegendSubtitleFont;
			this.legendControl1.CategoryFont = rd.LegendRangeStringsFont;
			this.legendControl1.UseDefaultText = rd.UseDefaultLegendText;
			this.legendControl1.ShowObjectCount = rd.ShowLegendObjectCounts;
			this.legendControl1.LegendColumnCount = rd.LegendColumns;
		}

		private void legendControl1_LegendChanged(object sender, System.EventArgs e)
		{
			try
			{
				RadialPresentationDescription rd = this.radialControl1.PresentationDescription;
				// Only when default text has just been switched on in the control but not yet in
				// the description are the default texts fetched from the layer and shown. In every
				// other case the texts typed in the control are copied into the description.
				if (this.legendControl1.UseDefaultText && !rd.UseDefaultLegendText)
				{
					rd = this.radialControl1.MapLayer.Presentations.Radial.GetDefaultLegendTexts(rd);
					this.legendControl1.Title = rd.LegendTitle;
					this.legendControl1.SubTitle = rd.LegendSubtitle;
					this.legendControl1.SetCategoryStrings(rd.LegendRangeStrings);
				}
				else
				{
					rd.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
					rd.LegendTitle = this.legendControl1.Title;
					rd.LegendSubtitle = this.legendControl1.SubTitle;
				}
				// Fonts, column count, object-count and default-text flags are copied in both
				// branches.
				rd.LegendTitleFont = this.legendControl1.TitleFont;
				rd.LegendSubtitleFont = this.legendControl1.SubTitleFont;
				rd.LegendRangeStringsFont = this.legendControl1.CategoryFont;
				rd.LegendColumns = this.legendControl1.LegendColumnCount;
				rd.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount;
				rd.UseDefaultLegendText = this.legendControl1.UseDefaultText;
				// Storing the description back lets the OK handler and later rebuilds read the
				// legend edits from the radial control.
				this.radialControl1.PresentationDescription = rd;
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void frmRadialPresentation_Load(object sender, System.EventArgs e)
		{
            // Reads radialControl1.MapLayer, so init must have given the control its layer before
            // the form loads. The height is then recomputed as in init.
            this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, 100);
            int ctrlheight = 0;

            //Abhängig vom Maplayertype muss der Wert so verändert werden das alle 
            //Steuerelemente sichtbar sind.
            if (this.radialControl1.MapLayer.Layer.Type == Api.LayerType.Point)
            {
                ctrlheight = radialControl1.GetControlHeight(Api.LayerType.Point);
            }
            else if (this.radialControl1.MapLayer.Layer.Type == Api.LayerType.Polygon)
            {
                ctrlheight = radialControl1.GetControlHeight(Api.LayerType.Polygon);
            }

            this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, 
                this.ultraTabControl1.Size.Height - this.ultraTabPageControl1.Size.Height + ctrlheight + this.btnCancel.Height + 4);
		}

	}
}
