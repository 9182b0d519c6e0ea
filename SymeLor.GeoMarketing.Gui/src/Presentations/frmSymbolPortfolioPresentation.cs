/*
 * A modal dialog that edits a symbol portfolio presentation for one map layer, using three tabs:
 * symbol settings with the portfolio control, a two-dimensional histogram, and legend settings.
 * The caller runs init, which loads the layer into the portfolio control and then copies its
 * description into the symbol-size, outline and legend controls. Each description change rebuilds
 * the histogram view. An axis column change clears the cached histogram counts, so the next
 * rebuild counts them again. On OK, legend and symbol settings are written back into the
 * description and applied to the layer inside a layout transaction that is rolled back if any step
 * throws.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Infragistics.Win;
using Infragistics.Win.UltraWinTabControl;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	internal class frmSymbolPortfolioPresentation : DefaultModalFormBase
	{
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private UltraTabControl ultraTabControl1;
		private UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private UltraTabPageControl ultraTabPageControl1;
		private UltraTabPageControl ultraTabPageControl2;
		private PortfolioPresentationControl portfolioPresentationControl1;
		private System.Windows.Forms.Label label6;
		private PortfolioLegendControl portfolioLegendControl1;
		private System.Windows.Forms.TextBox tbSymbolSize;
		private System.Windows.Forms.RadioButton rbAll;
		private System.Windows.Forms.RadioButton rbIndividual;
		private System.Windows.Forms.CheckBox ckbHideGeoObjects;
		private UltraTabPageControl ultraTabPageControl3;
		private Histogram2DControl histogram2DControl1;

		/// <summary>
		/// Shared symbol size, written to every symbol on OK when rbAll is checked;
		/// tbSymbolSize_TextChanged updates it on each valid edit and restores the text box from it
		/// on invalid input.
		/// </summary>
		private float _SymbolSize = 5.0f;

		public frmSymbolPortfolioPresentation()
		{
			InitializeComponent();

			this.HelpTopic = "SymbolPortfolio.htm";

			initStrings();

			// Subscribed here because the control exists only after InitializeComponent;
			// AxisColumnsChanged is wired in the designer code instead.
			portfolioPresentationControl1.DescriptionChanged += new EventHandler(portfolioPresentationControl1_DescriptionChanged);
		}

		private void portfolioPresentationControl1_DescriptionChanged(object sender, EventArgs e)
		{
			// The histogram is built only when neither axis key still equals the key value the
			// designer gives the histogram before any column is chosen.
			if (portfolioPresentationControl1.PortfolioPresentationDescription.xColumnKey != "-2147483648"
				&& portfolioPresentationControl1.PortfolioPresentationDescription.yColumnKey != "-2147483648")
			{
				initHistogram();
			}
		}

		private void initHistogram()
		{
			// A description with no symbol rows leaves the histogram untouched.
			if (portfolioPresentationControl1.PortfolioPresentationDescription.Symbols.GetLength(0) == 0) return;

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
			histogram2DControl1.DrawLayerType = Api.LayerType.Map;

			histogram2DControl1.Symbols = portfolioPresentationControl1.PortfolioPresentationDescription.Symbols;

			// Histogram heights are counted once per pair of axis columns. Other description
			// changes reuse the counts and only update symbols, pens, brushes and range bounds.
			if (histogram2DControl1.HistogramPixels == null)
			{
				// Each count array dimension is half the histogram control size, so a 200 by 100
				// histogram gets 100 by 50 cells; integer division drops an odd pixel.
				uint[,] heights = new uint[histogram2DControl1.HistogramSize.Width / 2, histogram2DControl1.HistogramSize.Height / 2];
				// The -1 starting values are replaced by the out arguments of CreateHistogram.
				decimal xmin = -1, xmax = -1, ymin = -1, ymax = -1;
				portfolioPresentationControl1.MapLayer.CreateHistogram(
					portfolioPresentationControl1.PortfolioPresentationDescription.xColumnKey,
					portfolioPresentationControl1.PortfolioPresentationDescription.yColumnKey,
					heights,
					out xmin, out ymin, out xmax, out ymax);
				histogram2DControl1.HistogramPixels = heights;
				histogram2DControl1.XMinimum = xmin;
				histogram2DControl1.XMaximum = xmax;
				histogram2DControl1.YMinimum = ymin;
				histogram2DControl1.YMaximum = ymax;
			}

			// Runs on every call, so symbol, pen, brush and bound changes are redrawn over the
			// cached counts.
			histogram2DControl1.RefreshHistogram();
		}

		private void initStrings()
		{
			btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
		}

		/// <summary>
		/// Must run before the dialog is shown, since the other methods read the portfolio
		/// control's description and MapLayer; the result is whatever the portfolio control's init
		/// returns.
		/// </summary>
		public bool init(MapLayer maplayer)
		{
			bool hatSymbole = portfolioPresentationControl1.init(maplayer);

			initSymbolControls();

			initLegend();

			return hatSymbole;
		}

		private void initSymbolControls()
		{
			checkSymbols();

			// The checkbox is the inverse of DrawObjectOutlines, and btnOK_Click inverts it back.
			ckbHideGeoObjects.Checked = !portfolioPresentationControl1.PortfolioPresentationDescription.DrawObjectOutlines;
		}

		/// <summary>
		/// Compares every symbol size with the first one; if any size differs, rbIndividual is
		/// checked and the method returns at once. For an empty array the radio buttons keep their
		/// earlier state, which is rbAll from the designer.
		/// </summary>
		private void checkSymbols()
		{
			RgSymbol[,] symbols = portfolioPresentationControl1.PortfolioPresentationDescription.Symbols;
			if (symbols.Length>0)
			{
				float size=symbols[0,0].Size;
				for (int xx=0; xx<symbols.GetLength(0); xx++)
				{
					for(int yy=0; yy<symbols.GetLength(1); yy++)
					{
						if (size!=symbols[xx,yy].Size)
						{
							rbIndividual.Checked=true;
							return;
						}
					}
					// This runs after each row that matches the first size. Setting the text
					// raises tbSymbolSize_TextChanged, which parses it into _SymbolSize; for
					// example, sizes that are all 5 become "5.0" in a culture that uses a dot as
					// decimal separator.
					rbAll.Checked=true;
					tbSymbolSize.Text=size.ToString("f1");
				}
			}

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Designer generierter Code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSymbolPortfolioPresentation));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.ckbHideGeoObjects = new System.Windows.Forms.CheckBox();
            this.tbSymbolSize = new System.Windows.Forms.TextBox();
            this.rbAll = new System.Windows.Forms.RadioButton();
            this.rbIndividual = new System.Windows.Forms.RadioButton();
            this.label6 = new System.Windows.Forms.Label();
            this.portfolioPresentationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.PortfolioPresentationControl();
            this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.portfolioLegendControl1 = new SymeLor.GeoMarketing.Gui.Presentations.PortfolioLegendControl();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.histogram2DControl1 = new SymeLor.GeoMarketing.Gui.Histogram2DControl();
            this.ultraTabPageControl1.SuspendLayout();
            this.ultraTabPageControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.ultraTabPageControl3.SuspendLayout();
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
            this.tbSymbolSize.TextChanged += new System.EventHandler(this.tbSymbolSize_TextChanged);
            // 
            // rbAll
            // 
            this.rbAll.Checked = true;
            resources.ApplyResources(this.rbAll, "rbAll");
            this.rbAll.Name = "rbAll";
            this.rbAll.TabStop = true;
            this.rbAll.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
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
            // portfolioPresentationControl1
            // 
            resources.ApplyResources(this.portfolioPresentationControl1, "portfolioPresentationControl1");
            this.portfolioPresentationControl1.Name = "portfolioPresentationControl1";
            this.portfolioPresentationControl1.SymbolMode = true;
            this.portfolioPresentationControl1.AxisColumnsChanged += new SymeLor.GeoMarketing.Gui.Presentations.PortfolioPresentationControl.ColumnsEventHandler(this.portfolioPresentationControl1_AxisColumnsChanged);
            // 
            // ultraTabPageControl2
            // 
            this.ultraTabPageControl2.Controls.Add(this.portfolioLegendControl1);
            resources.ApplyResources(this.ultraTabPageControl2, "ultraTabPageControl2");
            this.ultraTabPageControl2.Name = "ultraTabPageControl2";
            // 
            // portfolioLegendControl1
            // 
            resources.ApplyResources(this.portfolioLegendControl1, "portfolioLegendControl1");
            this.portfolioLegendControl1.Name = "portfolioLegendControl1";
            this.portfolioLegendControl1.ShowLegend = false;
            this.portfolioLegendControl1.ShowObjectCounts = true;
            this.portfolioLegendControl1.SubTitle = "Ein Untertitel";
            this.portfolioLegendControl1.Title = "Ein Titel";
            this.portfolioLegendControl1.UseDefaultText = true;
            this.portfolioLegendControl1.XAxisText = "X-Achse";
            this.portfolioLegendControl1.YAxisText = "Y-Achse";
            this.portfolioLegendControl1.SetDefaultTextClicked += new System.EventHandler(this.portfolioLegendControl1_UseDefaultTextChanged);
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
            appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.UseAlphaLevel;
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
            ultraTab3.TabPage = this.ultraTabPageControl3;
            resources.ApplyResources(ultraTab3, "ultraTab3");
            ultraTab3.ForceApplyResources = "";
            ultraTab2.TabPage = this.ultraTabPageControl2;
            resources.ApplyResources(ultraTab2, "ultraTab2");
            ultraTab2.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1,
            ultraTab3,
            ultraTab2});
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // ultraTabPageControl3
            // 
            this.ultraTabPageControl3.Controls.Add(this.histogram2DControl1);
            resources.ApplyResources(this.ultraTabPageControl3, "ultraTabPageControl3");
            this.ultraTabPageControl3.Name = "ultraTabPageControl3";
            // 
            // histogram2DControl1
            // 
            this.histogram2DControl1.Brushes = null;
            this.histogram2DControl1.DrawLayerType = SymeLor.GeoMarketing.Api.LayerType.Point;
            this.histogram2DControl1.HistogramPixels = null;
            resources.ApplyResources(this.histogram2DControl1, "histogram2DControl1");
            this.histogram2DControl1.MapLayer = null;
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
            this.histogram2DControl1.XRangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.RangeBoundsExcludingLimits;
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
            this.histogram2DControl1.YRangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.RangeBoundsExcludingLimits;
            // 
            // frmSymbolPortfolioPresentation
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.ultraTabControl1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Name = "frmSymbolPortfolioPresentation";
            this.ultraTabPageControl1.ResumeLayout(false);
            this.ultraTabPageControl1.PerformLayout();
            this.ultraTabPageControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ultraTabPageControl3.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// This handler is wired only to rbAll. Because the two radio buttons switch each other, it
		/// still fires whenever either one is chosen, and the size box is enabled only for rbAll.
		/// </summary>
		private void radioButton2_CheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				if(rbAll.Checked)
				{
					tbSymbolSize.Enabled=true;
				}
				else
				{
					tbSymbolSize.Enabled=false;
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				PortfolioPresentationDescription desc = portfolioPresentationControl1.PortfolioPresentationDescription;

				desc.LegendRangeStringsFont = portfolioLegendControl1.LegendTextFont;
				desc.LegendSubtitle = portfolioLegendControl1.SubTitle;
				desc.LegendSubtitleFont = portfolioLegendControl1.SubTitleFont;
				desc.LegendTitle = portfolioLegendControl1.Title;
				desc.LegendTitleFont = portfolioLegendControl1.TitleFont;
				desc.LegendAxisFont = portfolioLegendControl1.AxisTextFont;
				desc.xLegendAxisCaption = portfolioLegendControl1.XAxisText;
				desc.yLegendAxisCaption = portfolioLegendControl1.YAxisText;

				desc.ShowLegendObjectCounts = portfolioLegendControl1.ShowObjectCounts;

				// With rbIndividual checked, the sizes already in the description are kept as they
				// are.
				if(rbAll.Checked)
				{
					for (int xx = 0; xx < desc.Symbols.GetLength(0); xx++)
					{
						for (int yy = 0;yy < desc.Symbols.GetLength(1); yy++)
						{
							desc.Symbols[xx,yy].Size = _SymbolSize;
						}
					}
				}

				desc.DrawObjectOutlines = !ckbHideGeoObjects.Checked;

				// The transaction covers initializing the presentation, registering the
				// description under the layer key and axis keys, activation and legend visibility.
				// An exception rolls all of it back and is rethrown to the outer handler, so the
				// dialog stays open.
				portfolioPresentationControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
				try
				{
					portfolioPresentationControl1.MapLayer.Presentations.SymbolPortfolio.Initialize( desc );
					DialogManager.Instance.AddSymbolPortfolioPresentationDescription(portfolioPresentationControl1.MapLayer.Layer.Key, desc.xColumnKey, desc.yColumnKey, desc);
					portfolioPresentationControl1.MapLayer.Presentations.SymbolPortfolio.Activate();
					portfolioPresentationControl1.MapLayer.IsLegendVisible = portfolioLegendControl1.ShowLegend;
					portfolioPresentationControl1.MapLayer.Map.Layout.CommitTransaction();
				}
				catch
				{
					portfolioPresentationControl1.MapLayer.Map.Layout.RollbackTransaction();
					throw;
				}

				// The dialog closes only after the commit succeeds.
				this.Close();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}


		private void initLegend()
		{
			PortfolioPresentationDescription desc = portfolioPresentationControl1.PortfolioPresentationDescription;

			portfolioLegendControl1.LegendTextFont = desc.LegendRangeStringsFont;
			portfolioLegendControl1.SubTitle = desc.LegendSubtitle;
			portfolioLegendControl1.SubTitleFont = desc.LegendSubtitleFont;
			portfolioLegendControl1.Title = desc.LegendTitle;
			portfolioLegendControl1.TitleFont = desc.LegendTitleFont;
			portfolioLegendControl1.AxisTextFont = desc.LegendAxisFont;
			portfolioLegendControl1.XAxisText = desc.xLegendAxisCaption;
			portfolioLegendControl1.YAxisText = desc.yLegendAxisCaption;
			portfolioLegendControl1.ShowObjectCounts = desc.ShowLegendObjectCounts;
			portfolioLegendControl1.UseDefaultText = desc.UseDefaultLegendText;

			// The legend is shown when the active presentation is already a symbol portfolio;
			// otherwise it follows the layer's current legend flag.
			bool visible = false;
            if (portfolioPresentationControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.SymbolPortfolio)
			{
				visible = true;
			}
			else
			{
				visible = portfolioPresentationControl1.MapLayer.IsLegendVisible;
			}
			portfolioLegendControl1.ShowLegend = visible;
		}

		/// <summary>
		/// Axis captions are overwritten with the new column names each time, even when the user
		/// has typed custom axis text.
		/// </summary>
		private void portfolioPresentationControl1_AxisColumnsChanged(string xaxis, string yaxis)
		{
			try
			{
				portfolioLegendControl1.XAxisText = xaxis;
				portfolioLegendControl1.YAxisText = yaxis;
				// The counts of the former columns are dropped, so the description change that
				// follows counts the new ones.
				histogram2DControl1.HistogramPixels = null;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void tbSymbolSize_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				double result = 0;
				// Parsing uses the current culture. Empty or invalid text is replaced with the
				// last valid size at one decimal. That change raises this handler again, and the
				// restored text then parses successfully, so the handler does not keep calling
				// itself.
				if(double.TryParse(tbSymbolSize.Text, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.CurrentInfo, out result))
				{
					_SymbolSize = Convert.ToSingle(result);
				}
				else
				{
					tbSymbolSize.Text = _SymbolSize.ToString("f1");
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Wired to the legend control's SetDefaultTextClicked event. When default text is on, the
		/// description is replaced by the one GetLegendDefaultTexts returns. It is then stored
		/// back, and initLegend reloads every legend field from it.
		/// </summary>
		private void portfolioLegendControl1_UseDefaultTextChanged(object sender, System.EventArgs e)
		{
			try
			{
				PortfolioPresentationDescription ppd = portfolioPresentationControl1.PortfolioPresentationDescription;
				ppd.UseDefaultLegendText = portfolioLegendControl1.UseDefaultText;
				if(ppd.UseDefaultLegendText)
				{
					ppd = portfolioPresentationControl1.MapLayer.Presentations.Portfolio.GetLegendDefaultTexts(ppd);
				}
				portfolioPresentationControl1.PortfolioPresentationDescription = ppd;
				this.initLegend();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
	}
}
