/*
 * Provides an editing panel that builds a symbol-portfolio presentation for a map layer from two
 * data columns and writes it back to the layer. An embedded portfolio control owns the shared
 * presentation description; this panel mirrors parts of that description into a legend editor, a
 * 2D histogram view and a symbol-size box. Init must run first, because every other method reads
 * the portfolio control's MapLayer and description. SetPresentationToMapLayer copies the edited
 * values back into the description and applies it to the layer inside one layout transaction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using System.Globalization;

namespace SymeLor.GeoMarketing.Gui.Presentations.Version13 {
	/// <summary>
	/// This is the implementation of an PresentationControl which creates a 
	/// symbol-portfolio-presentation of an MapLayer. The result
	/// can be applied to the underlying MapLayer by calling 
	/// SetPresentationToMapLayer().
	/// </summary>
	internal class SymbolPortfolioPresentationControl_v13 : PresentationBaseControl_v13 {

		private System.ComponentModel.IContainer components = null;
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		private System.Windows.Forms.CheckBox ckbHideGeoObjects;
		private System.Windows.Forms.TextBox tbSymbolSize;
		private System.Windows.Forms.RadioButton rbAll;
		private System.Windows.Forms.RadioButton rbIndividual;
		private System.Windows.Forms.Label label6;
		private PortfolioPresentationControl portfolioPresentationControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
		private PortfolioLegendControl portfolioLegendControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
		private Histogram2DControl histogram2DControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl4;
		
		/// <summary>
		/// Handlers are attached only after InitializeComponent, so the designer's initial values,
		/// such as rbAll.Checked = true, do not run them during construction.
		/// </summary>
		public SymbolPortfolioPresentationControl_v13() {
			InitializeComponent();
			portfolioPresentationControl1.DescriptionChanged += new EventHandler(portfolioPresentationControl1_DescriptionChanged);
			rbAll.CheckedChanged += new EventHandler(radioButton2_CheckedChanged);
			portfolioPresentationControl1.AxisColumnsChanged += new PortfolioPresentationControl.ColumnsEventHandler(portfolioPresentationControl1_AxisColumnsChanged);
			tbSymbolSize.TextChanged += new EventHandler(tbSymbolSize_TextChanged);
			portfolioLegendControl1.UseDefaultTextChanged += new EventHandler(portfolioLegendControl1_UseDefaultTextChanged);

			HelpTopic = "Symbol_Portfolio.htm";
			InitTabControlParams(ultraTabPageControl4, ultraTabControl1, "Data", "Format");
			_standardSize = new System.Drawing.Size(380, 460);
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymbolPortfolioPresentationControl_v13));
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab4 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.ckbHideGeoObjects = new System.Windows.Forms.CheckBox();
			this.tbSymbolSize = new System.Windows.Forms.TextBox();
			this.rbAll = new System.Windows.Forms.RadioButton();
			this.rbIndividual = new System.Windows.Forms.RadioButton();
			this.label6 = new System.Windows.Forms.Label();
			this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.ultraTabPageControl4 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
			this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
			this.portfolioPresentationControl1 = new PortfolioPresentationControl();
			this.portfolioLegendControl1 = new PortfolioLegendControl();
			this.histogram2DControl1 = new Histogram2DControl();
			this.ultraTabPageControl1.SuspendLayout();
			this.ultraTabPageControl3.SuspendLayout();
			this.ultraTabPageControl2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
			this.ultraTabControl1.SuspendLayout();
			this.SuspendLayout();
			// 
			// ultraTabPageControl1
			// 
			this.ultraTabPageControl1.Controls.Add(this.ckbHideGeoObjects);
			this.ultraTabPageControl1.Controls.Add(this.tbSymbolSize);
			this.ultraTabPageControl1.Controls.Add(this.rbAll);
			this.ultraTabPageControl1.Controls.Add(this.rbIndividual);
			this.ultraTabPageControl1.Controls.Add(this.label6);
			this.ultraTabPageControl1.Controls.Add(this.portfolioPresentationControl1);
			resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// ckbHideGeoObjects
			// 
			resources.ApplyResources(this.ckbHideGeoObjects, "ckbHideGeoObjects");
			this.ckbHideGeoObjects.Name = "ckbHideGeoObjects";
			// 
			// tbSymbolSize
			// 
			resources.ApplyResources(this.tbSymbolSize, "tbSymbolSize");
			this.tbSymbolSize.Name = "tbSymbolSize";
			// 
			// rbAll
			// 
			resources.ApplyResources(this.rbAll, "rbAll");
			this.rbAll.Checked = true;
			this.rbAll.Name = "rbAll";
			this.rbAll.TabStop = true;
			// 
			// rbIndividual
			// 
			resources.ApplyResources(this.rbIndividual, "rbIndividual");
			this.rbIndividual.Name = "rbIndividual";
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// ultraTabPageControl3
			// 
			this.ultraTabPageControl3.Controls.Add(this.histogram2DControl1);
			resources.ApplyResources(this.ultraTabPageControl3, "ultraTabPageControl3");
			this.ultraTabPageControl3.Name = "ultraTabPageControl3";
			// 
			// ultraTabPageControl2
			// 
			this.ultraTabPageControl2.Controls.Add(this.portfolioLegendControl1);
			resources.ApplyResources(this.ultraTabPageControl2, "ultraTabPageControl2");
			this.ultraTabPageControl2.Name = "ultraTabPageControl2";
			// 
			// ultraTabPageControl4
			// 
			resources.ApplyResources(this.ultraTabPageControl4, "ultraTabPageControl4");
			this.ultraTabPageControl4.Name = "ultraTabPageControl4";
			// 
			// ultraTabControl1
			// 
			appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
			resources.ApplyResources(appearance1.FontData, "appearance1.FontData");
			resources.ApplyResources(appearance1, "appearance1");
			appearance1.ForceApplyResources = "FontData|";
			this.ultraTabControl1.Appearance = appearance1;
			appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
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
			ultraTab3.Key = "Distribution";
			ultraTab3.TabPage = this.ultraTabPageControl3;
			resources.ApplyResources(ultraTab3, "ultraTab3");
			ultraTab3.ForceApplyResources = "";
			ultraTab2.Key = "Legend";
			ultraTab2.TabPage = this.ultraTabPageControl2;
			resources.ApplyResources(ultraTab2, "ultraTab2");
			ultraTab2.ForceApplyResources = "";
			ultraTab4.Key = "Format";
			ultraTab4.TabPage = this.ultraTabPageControl4;
			resources.ApplyResources(ultraTab4, "ultraTab4");
			ultraTab4.ForceApplyResources = "";
			this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
				ultraTab1,
				ultraTab3,
				ultraTab2,
				ultraTab4});
			// 
			// ultraTabSharedControlsPage1
			// 
			resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
			this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
			// 
			// portfolioPresentationControl1
			// 
			resources.ApplyResources(this.portfolioPresentationControl1, "portfolioPresentationControl1");
			this.portfolioPresentationControl1.MinimumSize = new System.Drawing.Size(323, 384);
			this.portfolioPresentationControl1.Name = "portfolioPresentationControl1";
			this.portfolioPresentationControl1.SymbolMode = true;
			// 
			// portfolioLegendControl1
			// 
			resources.ApplyResources(this.portfolioLegendControl1, "portfolioLegendControl1");
			this.portfolioLegendControl1.Name = "portfolioLegendControl1";
			this.portfolioLegendControl1.ShowLegend = false;
			this.portfolioLegendControl1.ShowObjectCounts = true;
			this.portfolioLegendControl1.SubTitle = "Ein Untertitel";
			this.portfolioLegendControl1.Title = "Ein Titel";
			this.portfolioLegendControl1.UseDefaultTexts = true;
			this.portfolioLegendControl1.XAxisText = "X-Achse";
			this.portfolioLegendControl1.YAxisText = "Y-Achse";
			// 
			// histogram2DControl1
			// 
			this.histogram2DControl1.Brushes = null;
			resources.ApplyResources(this.histogram2DControl1, "histogram2DControl1");
			this.histogram2DControl1.DrawLayerType = LayerType.eZone;
			this.histogram2DControl1.HistogramPixels = null;
			this.histogram2DControl1.MapLayer = null;
			this.histogram2DControl1.MinimumSize = new System.Drawing.Size(142, 142);
			this.histogram2DControl1.Name = "histogram2DControl1";
			this.histogram2DControl1.Pens = null;
			this.histogram2DControl1.Symbols = null;
			this.histogram2DControl1.XColumnKey = "-2147483648";
			this.histogram2DControl1.XHighValues = null;
			this.histogram2DControl1.XLowValues = null;
			this.histogram2DControl1.XMaximum = new decimal(new int[] {
				0,
				0,
				0,
				0});
			this.histogram2DControl1.XMinimum = new decimal(new int[] {
				0,
				0,
				0,
				0});
			this.histogram2DControl1.XRangeBoundsMode = RangeBoundsMode.LowerAndUpperIncluded;
			this.histogram2DControl1.YColumnKey = "-2147483648";
			this.histogram2DControl1.YHighValues = null;
			this.histogram2DControl1.YLowValues = null;
			this.histogram2DControl1.YMaximum = new decimal(new int[] {
				0,
				0,
				0,
				0});
			this.histogram2DControl1.YMinimum = new decimal(new int[] {
				0,
				0,
				0,
				0});
			this.histogram2DControl1.YRangeBoundsMode = RangeBoundsMode.LowerAndUpperIncluded;
			// 
			// SymbolPortfolioPresentationControl_v13
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.ultraTabControl1);
			this.Name = "SymbolPortfolioPresentationControl_v13";
			this.ultraTabPageControl1.ResumeLayout(false);
			this.ultraTabPageControl1.PerformLayout();
			this.ultraTabPageControl3.ResumeLayout(false);
			this.ultraTabPageControl2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			this.ResumeLayout(false);
		}



		/// <summary>
		/// The portfolio control is initialised first because checkSymbols and initLegend read its
		/// description. Both still run when init reports failure, and that result is returned
		/// unchanged.
		/// </summary>
		public override bool Init(MapLayer mapLayer, bool showErrorMessage) {
			bool returnValue = portfolioPresentationControl1.init(mapLayer, true, showErrorMessage);
			initSymbolControls();
			initLegend();

			return returnValue;
		}
		/// <summary>
		/// Only the layer is passed on; the column and change details are not used here.
		/// </summary>
		public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes) {
			return portfolioPresentationControl1.UpdateAfterColumnsChanged(layer);
		}

		private void initSymbolControls() {
			checkSymbols();
			ckbHideGeoObjects.Checked = !portfolioPresentationControl1.PortfolioPresentationDescription.DrawObjectOutlines;
		}

		/// <summary>
		/// Selects "all" and shows the shared size only when every symbol in the grid has the size
		/// of [0,0]. For example, a 2×2 grid all at 5 checks rbAll and sets the text to 5.0. If
		/// [0,1] were 7, rbIndividual is checked and the text is left as it was. Setting the text
		/// raises tbSymbolSize_TextChanged, which copies the size into _SymbolSize. An empty grid
		/// changes nothing.
		/// </summary>
		private void checkSymbols() {
			RgSymbol[,] rgSymbols = portfolioPresentationControl1.PortfolioPresentationDescription.Symbols;
			if (rgSymbols.Length > 0) {
				float size = rgSymbols[0, 0].Size;
				for (int i = 0; i < rgSymbols.GetLength(0); i++) {
					for (int j = 0; j < rgSymbols.GetLength(1); j++) {
						if (size != rgSymbols[i, j].Size) {
							rbIndividual.Checked = true;
							return;
						}
					}
					rbAll.Checked = true;
					tbSymbolSize.Text = size.ToString("f1");
				}
			}
		}

		/// <summary>
		/// The histogram is rebuilt only when neither column key equals the literal that
		/// InitializeComponent gives the histogram control as its initial key.
		/// </summary>
		private void portfolioPresentationControl1_DescriptionChanged(object sender, EventArgs e) {
			if (portfolioPresentationControl1.PortfolioPresentationDescription.xColumnKey != "-2147483648" && portfolioPresentationControl1.PortfolioPresentationDescription.yColumnKey != "-2147483648") {
				initHistogram();
			}
		}

		/// <summary>
		/// Copies the symbol grid, its class bounds and its range modes from the description into
		/// the histogram control, then redraws it. The pixel counts and axis limits are not copied
		/// here; they come from portfolioPresentationControl1_AxisColumnsChanged.
		/// </summary>
		private void initHistogram() {
			if (portfolioPresentationControl1.PortfolioPresentationDescription.Symbols.GetLength(0) == 0) {
				// No DistinctValues
				return;
			}
			histogram2DControl1.MapLayer = portfolioPresentationControl1.MapLayer;
			histogram2DControl1.Brushes = portfolioPresentationControl1.PortfolioPresentationDescription.Brushes;
			histogram2DControl1.Pens = portfolioPresentationControl1.PortfolioPresentationDescription.Pens;
			histogram2DControl1.Symbols = portfolioPresentationControl1.PortfolioPresentationDescription.Symbols;
			histogram2DControl1.XColumnKey = portfolioPresentationControl1.PortfolioPresentationDescription.xColumnKey;
			histogram2DControl1.YColumnKey = portfolioPresentationControl1.PortfolioPresentationDescription.yColumnKey;
			histogram2DControl1.XLowValues = portfolioPresentationControl1.PortfolioPresentationDescription.xLowValues;
			histogram2DControl1.XHighValues = portfolioPresentationControl1.PortfolioPresentationDescription.xHighValues;
			histogram2DControl1.YLowValues = portfolioPresentationControl1.PortfolioPresentationDescription.yLowValues;
			histogram2DControl1.YHighValues = portfolioPresentationControl1.PortfolioPresentationDescription.yHighValues;
			histogram2DControl1.XRangeBoundsMode = portfolioPresentationControl1.PortfolioPresentationDescription.xRangeBoundsMode;
			histogram2DControl1.YRangeBoundsMode = portfolioPresentationControl1.PortfolioPresentationDescription.yRangeBoundsMode;
			histogram2DControl1.DrawLayerType = LayerType.MeasuringPoint;
			histogram2DControl1.Symbols = portfolioPresentationControl1.PortfolioPresentationDescription.Symbols;
			histogram2DControl1.RefreshHistogram();
		
		}
		public string InitializationErrorMessage { get { return portfolioPresentationControl1.InitializationErrorMessage; } }

		/// <summary>
		/// The description is edited in place before the layer is touched. Any exception, including
		/// one rethrown after a rollback, is reported through GuiTools rather than passed to the
		/// caller.
		/// </summary>
		public override void SetPresentationToMapLayer() {
			try {
				PortfolioPresentationDescription portfolioPresentationDescription = portfolioPresentationControl1.PortfolioPresentationDescription;

				portfolioPresentationDescription.LegendRangeStringsFont = portfolioLegendControl1.LegendTextFont;
				portfolioPresentationDescription.LegendSubtitle = portfolioLegendControl1.SubTitle;
				portfolioPresentationDescription.LegendSubtitleFont = portfolioLegendControl1.SubTitleFont;
				portfolioPresentationDescription.LegendTitle = portfolioLegendControl1.Title;
				portfolioPresentationDescription.LegendTitleFont = portfolioLegendControl1.TitleFont;
				portfolioPresentationDescription.LegendAxisFont = portfolioLegendControl1.AxisTextFont;
				portfolioPresentationDescription.xLegendAxisCaption = portfolioLegendControl1.XAxisText;
				portfolioPresentationDescription.yLegendAxisCaption = portfolioLegendControl1.YAxisText;
				portfolioPresentationDescription.ShowLegendObjectCounts = portfolioLegendControl1.ShowObjectCounts;

				// In "all" mode every symbol gets _SymbolSize, so any individual sizes in the grid
				// are overwritten.
				if (rbAll.Checked) {
					for (int i = 0; i < portfolioPresentationDescription.Symbols.GetLength(0); i++) {
						for (int j = 0; j < portfolioPresentationDescription.Symbols.GetLength(1); j++) {
							portfolioPresentationDescription.Symbols[i, j].Size = _SymbolSize;
						}
					}
				}

				portfolioPresentationDescription.DrawObjectOutlines = !ckbHideGeoObjects.Checked;


				// Initialize must come before Activate so that the layer switches to an already
				// configured presentation. The description is also registered with DialogManager
				// under the layer key and both column keys. If any step throws, the rollback
				// undoes the layout changes before the exception is rethrown.
				portfolioPresentationControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
				try {
					portfolioPresentationControl1.MapLayer.Presentations.SymbolPortfolio.Initialize(portfolioPresentationDescription);
					DialogManager.Instance.AddSymbolPortfolioPresentationDescription(portfolioPresentationControl1.MapLayer.Layer.Key, portfolioPresentationDescription.xColumnKey, portfolioPresentationDescription.yColumnKey, portfolioPresentationDescription);
					portfolioPresentationControl1.MapLayer.Presentations.SymbolPortfolio.Activate();
					portfolioPresentationControl1.MapLayer.IsLegendVisible = portfolioLegendControl1.ShowLegend;
					portfolioPresentationControl1.MapLayer.Map.Layout.CommitTransaction();
				} catch {
					portfolioPresentationControl1.MapLayer.Map.Layout.RollbackTransaction();
					throw;
				}
			} catch (Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		/// <summary>
		/// Zone and point layers allow the area-object and measuring-point formats, and
		/// measuring-point layers allow only the measuring-point format. Every other layer type
		/// allows none. AdjustFormatTabsVisibility applies the same rules to the tabs.
		/// </summary>
		public override bool IsFormatTypeVisible(FormatType formatType) {
			if (portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.eZone) {
				if (formatType == FormatType.AreaObject || formatType == FormatType.MeasuringPoint) {
					return true;
				} else {
					return false;
				}
			} else if (portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.PointLayer) {
				if (formatType == FormatType.AreaObject || formatType == FormatType.MeasuringPoint) {
					return true;
				} else {
					return false;
				}
			} else if (portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.MeasuringPoint) {
				// Setzt wahrscheinlich voraus das der Link zwischen Summenlayer und Measuring-
				// point Layer immer erhalten bleibt
				if (formatType == FormatType.MeasuringPoint) {
					return true;
				} else {
					return false;
				}
			} else {
				return false; // Only in Vorbereitung for other LayerTypes
			}
		}

		public override bool HasAnyTextboxFocus() { return portfolioPresentationControl1.HasAnyTextboxFocus() || portfolioLegendControl1.HasAnyTextboxFocus(); }

		/// <summary>
		/// Layer types other than the three listed leave the tab visibility unchanged.
		/// </summary>
		protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl) {
			if (portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.eZone) {
				formatControl.SetTabVisible(FormatType.Area, false);
				formatControl.SetTabVisible(FormatType.AreaObject, true);
				formatControl.SetTabVisible(FormatType.Line, false);
				formatControl.SetTabVisible(FormatType.MeasuringPoint, true);
				formatControl.SetTabVisible(FormatType.Text, false);
			} else if (portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.PointLayer) {
				formatControl.SetTabVisible(FormatType.Area, false);
				formatControl.SetTabVisible(FormatType.AreaObject, true);
				formatControl.SetTabVisible(FormatType.Line, false);
				formatControl.SetTabVisible(FormatType.MeasuringPoint, true);
				formatControl.SetTabVisible(FormatType.Text, false);
			} else if (portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.MeasuringPoint) {
				formatControl.SetTabVisible(FormatType.Area, false);
				formatControl.SetTabVisible(FormatType.AreaObject, false);
				formatControl.SetTabVisible(FormatType.Line, false);
				formatControl.SetTabVisible(FormatType.MeasuringPoint, true);
				formatControl.SetTabVisible(FormatType.Text, false);
			}
		}

		/// <summary>
		/// Loads the legend editor from the description, which is the reverse of the copy made in
		/// SetPresentationToMapLayer.
		/// </summary>
		private void initLegend() {
			PortfolioPresentationDescription descr = portfolioPresentationControl1.PortfolioPresentationDescription;


			portfolioLegendControl1.LegendTextFont = descr.LegendRangeStringsFont;
			portfolioLegendControl1.SubTitle = descr.LegendSubtitle;
			portfolioLegendControl1.SubTitleFont = descr.LegendSubtitleFont;
			portfolioLegendControl1.Title = descr.LegendTitle;
			portfolioLegendControl1.TitleFont = descr.LegendTitleFont;
			portfolioLegendControl1.AxisTextFont = descr.LegendAxisFont;
			portfolioLegendControl1.XAxisText = descr.xLegendAxisCaption;
			portfolioLegendControl1.YAxisText = descr.yLegendAxisCaption;
			portfolioLegendControl1.ShowObjectCounts = descr.ShowLegendObjectCounts;
			portfolioLegendControl1.UseDefaultTexts = descr.UseDefaultLegendText;

			bool showLegend = false;
			// If the layer already shows a symbol portfolio, the legend box starts checked.
			// Otherwise it follows the layer's current legend visibility.
			if (portfolioPresentationControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.SymbolPortfolio) {
				showLegend = true;
			} else {
				showLegend = portfolioPresentationControl1.MapLayer.IsLegendVisible;
			}

			portfolioLegendControl1.ShowLegend = showLegend;

		}

		/// <summary>
		/// Runs when the axis columns change: it updates the axis captions and recomputes the
		/// histogram for the new column pair. The -1 starting values never reach the histogram
		/// control, because the out parameters are assigned by the call.
		/// </summary>
		private void portfolioPresentationControl1_AxisColumnsChanged(string xaxis, string yaxis) {
			try {
				portfolioLegendControl1.XAxisText = xaxis;
				portfolioLegendControl1.YAxisText = yaxis;

				Decimal histoXMin = -1;
				Decimal histoXMax = -1;
				Decimal histoYMin = -1;
				Decimal histoYMax = -1;
				// The same 400×400 buffer is passed in on every call and then handed to the
				// histogram control, so both share one array.
				portfolioPresentationControl1.MapLayer.CreateHistogram(portfolioPresentationControl1.PortfolioPresentationDescription.xColumnKey, portfolioPresentationControl1.PortfolioPresentationDescription.yColumnKey, _histogramPixels, out histoXMin, out histoYMin, out histoXMax, out histoYMax);
				histogram2DControl1.HistogramPixels = _histogramPixels;
				histogram2DControl1.XMinimum = histoXMin;
				histogram2DControl1.XMaximum = histoXMax;
				histogram2DControl1.YMinimum = histoYMin;
				histogram2DControl1.YMaximum = histoYMax;
				histogram2DControl1.RefreshHistogram();
			} catch (Exception e) {
				GuiTools.HandleUnexpectedException(this, e);
			}

		}

		/// <summary>
		/// Holds the last symbol size that parsed successfully. SetPresentationToMapLayer uses it
		/// when rbAll is checked.
		/// </summary>
		float _SymbolSize = 5f;
		/// <summary>
		/// The buffer is allocated once and shared with histogram2DControl1 after each axis change.
		/// </summary>
		uint[,] _histogramPixels = new uint[400, 400];

		/// <summary>
		/// The text is parsed with the current culture. Any parseable value is accepted, including
		/// zero and negative values. Unparseable or empty text is replaced by the last good size,
		/// for example "abc" becomes "5.0". That assignment raises this handler again, where the
		/// value now parses.
		/// </summary>
		private void tbSymbolSize_TextChanged(object sender, EventArgs e) {
			try {
				double size;
				if (double.TryParse(tbSymbolSize.Text, NumberStyles.Float, NumberFormatInfo.CurrentInfo, out size)) {
					_SymbolSize = (float)size;

				} else {
					tbSymbolSize.Text = _SymbolSize.ToString("f1");
				}
			} catch (Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// This handler is attached only to rbAll. Because the two radio buttons are exclusive,
		/// selecting either one changes rbAll and runs it. The size box is editable only in "all"
		/// mode.
		/// </summary>
		private void radioButton2_CheckedChanged(object sender, EventArgs e) {
			try {
				if (rbAll.Checked) {
					tbSymbolSize.Enabled = true;
				} else {
					tbSymbolSize.Enabled = false;
				}
			} catch (Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// When default texts are enabled, the description is replaced by the one returned from
		/// GetLegendDefaultTexts. The result is stored back in the portfolio control, and
		/// initLegend refreshes the legend fields from it.
		/// </summary>
		private void portfolioLegendControl1_UseDefaultTextChanged(object sender, EventArgs e) {
			try {
				PortfolioPresentationDescription descr = portfolioPresentationControl1.PortfolioPresentationDescription;
				descr.UseDefaultLegendText = portfolioLegendControl1.UseDefaultTexts;
				if (descr.UseDefaultLegendText) {
					descr = portfolioPresentationControl1.MapLayer.Presentations.Portfolio.GetLegendDefaultTexts(descr);
				}

				portfolioPresentationControl1.PortfolioPresentationDescription = descr;

				initLegend();

			} catch (Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

	}
}
