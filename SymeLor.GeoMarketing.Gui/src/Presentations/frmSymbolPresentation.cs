/*
 * Edits a map layer's symbol presentation in a modal dialog with three tabs: symbol settings, a
 * histogram of the column values, and the legend. The caller must call init with the layer first,
 * because every other method reads the layer and the description from the symbol control. When
 * that control reports a changed description, the legend and histogram are refilled from it, and
 * legend edits are written back into it. On OK, the description is completed from the legend, its
 * range bounds are aligned, and it is applied to the layer inside a layout transaction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;
using Infragistics.Win.UltraWinEditors;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	internal class frmSymbolPresentation : DefaultModalFormBase
	{
		private Button btnCancel;
		private Button btnOK;
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
		private LegendControl legendControl1;
		private SymbolPresentationControl symbolPresentationControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
		private SymeLor.GeoMarketing.Gui.HistogramControl histogramControl1;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public frmSymbolPresentation()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		
			this.HelpTopic = "SymbolPresentation.htm";
			
			// Runs after InitializeComponent, because the buttons exist only from then on; the
			// texts replace the designer texts.
			initStrings();
		}

		private void initStrings()
		{
			btnOK.Text	    = GuiManager.StringTable.Get("ButtonText_OK");
			btnCancel.Text  = GuiManager.StringTable.Get("ButtonText_Cancel");
		}

		/// <summary>
		/// Returns whatever the symbol control's Init reports; the other controls are filled later,
		/// when that control raises its description-changed event.
		/// </summary>
		public bool init( MapLayer mapLayer )
		{
			return symbolPresentationControl1.Init(mapLayer, true);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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

		#region InitializeComponent()
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSymbolPresentation));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.symbolPresentationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.SymbolPresentationControl();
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
            this.ultraTabPageControl1.Controls.Add(this.symbolPresentationControl1);
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // symbolPresentationControl1
            // 
            resources.ApplyResources(this.symbolPresentationControl1, "symbolPresentationControl1");
            this.symbolPresentationControl1.Name = "symbolPresentationControl1";
            this.symbolPresentationControl1.SymbolSize = 3F;
            this.symbolPresentationControl1.SymbolPresentationDescriptionChanged += new SymeLor.GeoMarketing.Gui.Presentations.SymbolPresentationControl.PositionAwareEventHandler(this.symbolPresentationControl1_SymbolPresentationDescriptionChanged);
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
            this.histogramControl1.DrawLayerType = SymeLor.GeoMarketing.Api.LayerType.PointLayer;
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
            this.histogramControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.EqualInterval;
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
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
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
            // frmSymbolPresentation
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.ultraTabControl1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Name = "frmSymbolPresentation";
            this.ultraTabPageControl1.ResumeLayout(false);
            this.ultraTabPageControl3.ResumeLayout(false);
            this.ultraTabPageControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

	
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				SimplePresentationDescription spd = this.symbolPresentationControl1.SymbolPresentationDescription;
				// Bounds are aligned before the legend values are copied in and before the
				// description is applied, so the layer receives ranges without gaps.
				checkRanges(spd);
				spd.LegendColumns = this.legendControl1.LegendColumnCount;
				spd.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
				spd.LegendRangeStringsFont = this.legendControl1.CategoryFont;
				spd.LegendSubtitle = this.legendControl1.SubTitle;
				spd.LegendSubtitleFont = this.legendControl1.SubTitleFont;
				spd.LegendTitle = this.legendControl1.Title;
				spd.LegendTitleFont = this.legendControl1.TitleFont;
				spd.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount;
				spd.UseDefaultLegendText = this.legendControl1.UseDefaultText;
				// When one size applies to all symbols, each range's symbol size is overwritten
				// with the control's single size value.
				if(this.symbolPresentationControl1.UseSameSize)
				{
					for(int i=0; i < spd.Ranges.Length; i++)
					{
						spd.Ranges[i].Symbol.Size = this.symbolPresentationControl1.SymbolSize;
					}
				}

				// Initialize, registration, activation and legend visibility form one transaction,
				// so the layer never keeps a half-applied presentation.
				symbolPresentationControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
				try
				{
					this.symbolPresentationControl1.MapLayer.Presentations.Symbol.Initialize(spd);
					// Stores the description under the layer key and the column key.
					DialogManager.Instance.AddSymbolPresentationDescription(symbolPresentationControl1.MapLayer.Layer.Key, spd.ColumnKey, spd);
					this.symbolPresentationControl1.MapLayer.Presentations.Symbol.Activate();
					symbolPresentationControl1.MapLayer.IsLegendVisible = this.legendControl1.ShowLegend;
					symbolPresentationControl1.MapLayer.Map.Layout.CommitTransaction();
				}
				catch
				{
					// The rollback undoes the partial changes, and the rethrow passes the error to
					// the outer handler. This skips Close, so the dialog stays open after a
					// failure.
					symbolPresentationControl1.MapLayer.Map.Layout.RollbackTransaction();
					throw;
				}

				this.Close();
			}
			catch(Exception anyException)
			{
				GuiTools.HandleUnexpectedException(this, anyException);
			}
		}

		/// <summary>
		/// Closes gaps between neighbouring ranges. Linear modes raise each high bound to the next
		/// low: with [0–10] and [12–20], the first becomes [0–12]. Logarithmic modes move each low
		/// bound to the previous high: [0–10], [12–20] becomes [0–10], [10–20]. Other modes are
		/// left unchanged, and an empty array makes both loops do nothing.
		/// </summary>
		private void checkRanges(SimplePresentationDescription sd)
		{
			if ( (sd.RangeBoundsMode == RangeBoundsMode.FixedQuantiles) ||
				 (sd.RangeBoundsMode == RangeBoundsMode.EqualInterval)	)
			{
				for (int i = 0; i < sd.Ranges.Length-1; i++)
				{
					sd.Ranges[i].HighValue = sd.Ranges[i+1].LowValue;
				}
			}
			else if ( (sd.RangeBoundsMode == RangeBoundsMode.LogarithmicQuantiles) ||
					  (sd.RangeBoundsMode == RangeBoundsMode.LogarithmicEqualInterval)	)
			{
				for (int i = 1; i < sd.Ranges.Length; i++)
				{
					sd.Ranges[i].LowValue = sd.Ranges[i-1].HighValue;
				}
			}
		}

		/// <summary>
		/// The position argument is not used; both tabs are rebuilt from the whole description.
		/// </summary>
		private void symbolPresentationControl1_SymbolPresentationDescriptionChanged(int position)
		{
			try
			{
				initLegend();
				initHistogram();
			}
			catch(Exception anyException)
			{
				GuiTools.HandleUnexpectedException(this, anyException);
			}
		}

		/// <summary>
		/// Recomputed on every description change, but the bucket heights are computed only once.
		/// The designer starts Heights as null, and later calls reuse the cached heights, min and
		/// max.
		/// </summary>
		private void initHistogram()
		{
			histogramControl1.MapLayer = symbolPresentationControl1.MapLayer;			
			histogramControl1.Ranges = symbolPresentationControl1.SymbolPresentationDescription.Ranges;
			histogramControl1.ColumnKey =  symbolPresentationControl1.SymbolPresentationDescription.ColumnKey;
			histogramControl1.RangeBoundsMode = symbolPresentationControl1.SymbolPresentationDescription.RangeBoundsMode;			
			histogramControl1.DrawLayerType = Api.LayerType.Point;
			if(histogramControl1.Heights == null)
			{
				// One height per pixel column of the histogram; CreateHistogram fills the array
				// and returns the data range through min and max.
				uint[] heightsInPixel = new uint[histogramControl1.HistogramWidth];
				decimal min = -1; 
				decimal max = -1;
				symbolPresentationControl1.MapLayer.CreateHistogram(symbolPresentationControl1.SymbolPresentationDescription.ColumnKey, heightsInPixel, out min, out max);
				histogramControl1.Heights = heightsInPixel;				
				histogramControl1.Minimum = min;			
				histogramControl1.Maximum = max;
			}
			histogramControl1.RefreshHistogram();
		}

		/// <summary>
		/// Loads the description's legend settings into the legend tab.
		/// </summary>
		private void initLegend()
		{
			SimplePresentationDescription spd = this.symbolPresentationControl1.SymbolPresentationDescription;
			bool b = false;
			// If a symbol presentation is already active, the legend is shown by default;
			// otherwise the layer's current legend visibility is kept.
			if(symbolPresentationControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.SymbolPresentation)
				b = true;
			else
				b = symbolPresentationControl1.MapLayer.IsLegendVisible;
			// init runs first, with the range strings and statistics; the text and font properties
			// are set on top of it.
			legendControl1.init(spd.LegendRangeStrings, symbolPresentationControl1.RangeStats);
			legendControl1.ShowLegend = b;
			legendControl1.Title = spd.LegendTitle;
			legendControl1.TitleFont = spd.LegendTitleFont;
			legendControl1.SubTitle = spd.LegendSubtitle;
			legendControl1.SubTitleFont = spd.LegendSubtitleFont;
			legendControl1.CategoryFont = spd.LegendRangeStringsFont;
			legendControl1.UseDefaultText = spd.UseDefaultLegendText;
			legendControl1.ShowObjectCount = spd.ShowLegendObjectCounts;
			legendControl1.LegendColumnCount = spd.LegendColumns;
		}

		private void legendControl1_LegendChanged(object sender, System.EventArgs e)
		{
			try
			{
				SimplePresentationDescription spd = this.symbolPresentationControl1.SymbolPresentationDescription;
				// Only the switch to default text, where the control wants defaults but the
				// description does not yet use them, fetches default texts and pushes them into
				// the control. In every other case the user's texts flow from the control into the
				// description.
				if(legendControl1.UseDefaultText && !spd.UseDefaultLegendText)
				{
					spd = symbolPresentationControl1.MapLayer.Presentations.Symbol.GetDefaultLegendTexts(spd);
					legendControl1.Title = spd.LegendTitle;
					legendControl1.SubTitle = spd.LegendSubtitle;					
					legendControl1.SetCategoryStrings(spd.LegendRangeStrings);					
				}
				else
				{
					spd.LegendRangeStrings = legendControl1.GetCategoryStrings();
					spd.LegendTitle = legendControl1.Title;
					spd.LegendSubtitle = legendControl1.SubTitle;
				}
				// Fonts, column count, object-count flag and default-text flag are copied in both
				// cases.
				spd.LegendTitleFont = this.legendControl1.TitleFont;
				spd.LegendSubtitleFont = this.legendControl1.SubTitleFont;
				spd.LegendRangeStringsFont = this.legendControl1.CategoryFont;
				spd.LegendColumns = legendControl1.LegendColumnCount;
				spd.ShowLegendObjectCounts = legendControl1.ShowObjectCount;
				spd.UseDefaultLegendText = legendControl1.UseDefaultText;
				symbolPresentationControl1.SymbolPresentationDescription = spd;
			}
			catch(Exception anyException)
			{
				GuiTools.HandleUnexpectedException(this, anyException);
			}
		}

		
	}
}
