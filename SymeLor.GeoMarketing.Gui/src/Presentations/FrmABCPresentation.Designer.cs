using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	internal class frmABCPresentation : DefaultModalFormBase
    {
		private IContainer components;

        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
        private HistogramControl histogramControl1;
        private Button btnOK;
        private Button btnCancel;

		private Infragistics.Win.Misc.UltraPopupControlContainer ultraPopupControlContainer1;
		private System.Windows.Forms.ToolTip toolTip1;
		private Infragistics.Win.Misc.UltraPopupControlContainer ultraPopupControlContainer2;
        private LegendControl legendControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private SymeLor.GeoMarketing.Gui.Presentations.ABCPresentationControl abcPresentationControl1;


        public frmABCPresentation()
		{
			InitializeComponent();

			//-----------------------------------
			// set helptopic
			//-----------------------------------
            this.HelpTopic = "ABCPresentation.htm";

			initStrings();
		}


        private void initStrings()
        {
            this.btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
            this.btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
        }


		public bool init(MapLayer mapLayer)
		{
            this.abcPresentationControl1.MapLayer = mapLayer;

            bool ifValid = this.abcPresentationControl1.init();
            //we warned the user about the two many ranges
            //if they cancel or their site ids are invalid we dont show them this form
            return ifValid;
		}


		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}



        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmABCPresentation));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.abcPresentationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.ABCPresentationControl();
            this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.histogramControl1 = new SymeLor.GeoMarketing.Gui.HistogramControl();
            this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.legendControl1 = new SymeLor.GeoMarketing.Gui.Presentations.LegendControl();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.ultraPopupControlContainer2 = new Infragistics.Win.Misc.UltraPopupControlContainer(this.components);
            this.ultraPopupControlContainer1 = new Infragistics.Win.Misc.UltraPopupControlContainer(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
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
            this.abcPresentationControl1.Name = "abcPresentationControl1";
            this.abcPresentationControl1.SymbolSize = 3F;
            this.abcPresentationControl1.AbcPresentationDescriptionChanged += new SymeLor.GeoMarketing.Gui.Presentations.ABCPresentationControl.PositionAwareEventHandler(this.abcPresentationControl1_AbcPresentationDescriptionChanged);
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
            this.histogramControl1.DrawLayerType = SymeLor.GeoMarketing.Api.LayerType.Area;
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
            this.histogramControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.LowerUnbound;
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
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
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
            // frmABCPresentation
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.ultraTabControl1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Name = "frmABCPresentation";
            this.Load += new System.EventHandler(this.frmABCPresentation_Load);
            this.ultraTabPageControl1.ResumeLayout(false);
            this.ultraTabPageControl3.ResumeLayout(false);
            this.ultraTabPageControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }



        private void btnOK_Click(object sender, System.EventArgs e)
        {
            try
            {
                //if they use lower or upper unbounded, then the ranges need new corrected low and high
                AbcPresentationDescription ad = this.abcPresentationControl1.AbcPresentationDescription;
                this.checkRanges(ad);

                //get the legend stuff out of the control
                ad.LegendColumns = this.legendControl1.LegendColumnCount;
                ad.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
                ad.LegendRangeStringsFont = this.legendControl1.CategoryFont;
                ad.LegendSubtitle = this.legendControl1.SubTitle;
                ad.LegendSubtitleFont = this.legendControl1.SubTitleFont;
                ad.LegendTitle = this.legendControl1.Title;
                ad.LegendTitleFont = this.legendControl1.TitleFont;
                ad.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount;

                ad.UseDefaultLegendText = this.legendControl1.UseDefaultText;

                if ((this.abcPresentationControl1.MapLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Linear) && this.abcPresentationControl1.UseSameSize)
                {
                        //set the size of all the symbols to the same size
                        for (int i = 0; i < ad.Ranges.Length; ++i)
                        {
                            ad.Ranges[i].Symbol.Size = this.abcPresentationControl1.SymbolSize;
                        }
                }

                this.abcPresentationControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
                try
                {
                    //initialize the presentation
                    this.abcPresentationControl1.MapLayer.Presentations.Abc.Initialize(ad);

                    //save the description to history
                    DialogManager.Instance.AddAbcPresentationDescription(this.abcPresentationControl1.MapLayer.Layer.Key, ad.ColumnKey, ad);
                    //activate
                    this.abcPresentationControl1.MapLayer.Presentations.Abc.Activate();

                    //turn the legend on or off
                    this.abcPresentationControl1.MapLayer.IsLegendVisible = this.legendControl1.ShowLegend;

                    this.abcPresentationControl1.MapLayer.Map.Layout.CommitTransaction();
                }
                catch
                {
                    this.abcPresentationControl1.MapLayer.Map.Layout.RollbackTransaction();
                    throw;
                }

                this.Close();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void checkRanges(AbcPresentationDescription ad)
        {
            if (ad.RangeBoundsMode == RangeBoundsMode.Fixed ||
                ad.RangeBoundsMode == RangeBoundsMode.LowerUnbound)
            {
                //these two modes need a corrected high
                for (int i = 0; i < (ad.Ranges.Length - 1); ++i)
                {
                    ad.Ranges[i].HighValue = ad.Ranges[i + 1].LowValue;
                }
            }
            else if (ad.RangeBoundsMode == RangeBoundsMode.FixedUnboundLimits ||
                     ad.RangeBoundsMode == RangeBoundsMode.UpperUnbound)
            {
                //these two modes need the low value
                for (int i = 1; i < ad.Ranges.Length; ++i)
                {
                    ad.Ranges[i].LowValue = ad.Ranges[i - 1].HighValue;
                }
            }
        }

        private void abcPresentationControl1_AbcPresentationDescriptionChanged(int position)
        {
            try
            {
                this.Enabled = false;

                this.initLegend();
                this.initHistogram();

                this.Enabled = true;
            }
            catch (Exception ex)
            {
                this.Enabled = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }



        private void initHistogram()
        {
            this.histogramControl1.MapLayer = this.abcPresentationControl1.MapLayer;
            this.histogramControl1.Ranges = this.abcPresentationControl1.AbcPresentationDescription.Ranges;
            this.histogramControl1.ColumnKey = this.abcPresentationControl1.AbcPresentationDescription.ColumnKey;
            this.histogramControl1.RangeBoundsMode = this.abcPresentationControl1.AbcPresentationDescription.RangeBoundsMode;
            this.histogramControl1.DrawLayerType = this.abcPresentationControl1.MapLayer.Layer.Type;

            if (this.histogramControl1.Heights == null)
            {
                //if the histogram has never been built create it
                uint[] heights = new uint[this.histogramControl1.HistogramWidth];
                decimal minimum = -1;
                decimal maximum = -1;

                this.abcPresentationControl1.MapLayer.Presentations.Abc.CreateHistogram(this.abcPresentationControl1.AbcPresentationDescription.ColumnKey, heights, out minimum, out maximum);
                this.histogramControl1.Heights = heights;
                this.histogramControl1.Minimum = minimum;
                this.histogramControl1.Maximum = maximum;
            }

            //draw the histogram bars
            this.histogramControl1.RefreshHistogram();
        }



        private void initLegend()
        {
            AbcPresentationDescription ad = this.abcPresentationControl1.AbcPresentationDescription;
            bool showLegend = false;

            if (this.abcPresentationControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Unthemed)
                showLegend = true;//this is a new map layer, we want the legend to be true
            else
                showLegend = this.abcPresentationControl1.MapLayer.IsLegendVisible;

            this.legendControl1.init(ad.LegendRangeStrings, this.abcPresentationControl1.RangeStats);
            this.legendControl1.ShowLegend = showLegend;
            this.legendControl1.Title = ad.LegendTitle;
            this.legendControl1.TitleFont = ad.LegendTitleFont;
            this.legendControl1.SubTitle = ad.LegendSubtitle;
            this.legendControl1.SubTitleFont = ad.LegendSubtitleFont;
            this.legendControl1.CategoryFont = ad.LegendRangeStringsFont;
            this.legendControl1.UseDefaultText = ad.UseDefaultLegendText;
            //have to set ShowObjectCounts after use default text
            this.legendControl1.ShowObjectCount = ad.ShowLegendObjectCounts;
            //have to set the legendcolumncount after the custom text, because setting
            //the legendcolumncount updates the textcontrol
            this.legendControl1.LegendColumnCount = ad.LegendColumns;
        }



		private void legendControl1_LegendChanged(object sender, System.EventArgs e)
		{
			try
			{
                AbcPresentationDescription ad = this.abcPresentationControl1.AbcPresentationDescription;
                if (this.legendControl1.UseDefaultText == true && ad.UseDefaultLegendText == false)
                {
                    //the user checked the "use default text" checkbox
                    //need to call abc.getdefaultlegend and update the texts in the control
                    ad = this.abcPresentationControl1.MapLayer.Presentations.Abc.GetDefaultLegendTexts(ad);
                    this.legendControl1.Title = ad.LegendTitle;
                    this.legendControl1.SubTitle = ad.LegendSubtitle;
                    this.legendControl1.SetCategoryStrings(ad.LegendRangeStrings);
                }
                else
                {
                    //make sure that the legend strings are up to date
                    ad.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
                    ad.LegendTitle = this.legendControl1.Title;
                    ad.LegendSubtitle = this.legendControl1.SubTitle;
                }
                ad.LegendTitleFont = this.legendControl1.TitleFont;
                ad.LegendSubtitleFont = this.legendControl1.SubTitleFont;
                ad.LegendRangeStringsFont = this.legendControl1.CategoryFont;
                ad.LegendColumns = this.legendControl1.LegendColumnCount;
                ad.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount;
                ad.UseDefaultLegendText = this.legendControl1.UseDefaultText;

                this.abcPresentationControl1.AbcPresentationDescription = ad;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}



        private void frmABCPresentation_Load(object sender, System.EventArgs e)
        {
            int controlHeight = 0;
            
            this.ClientSize = new Size(this.ClientSize.Width, 100);

            if (this.abcPresentationControl1.MapLayer.Layer.Type == Api.LayerType.Line)
                controlHeight = this.abcPresentationControl1.GetControlHeight(Api.LayerType.Line);
            else if (this.abcPresentationControl1.MapLayer.Layer.Type == Api.LayerType.Point)            
                controlHeight = this.abcPresentationControl1.GetControlHeight(Api.LayerType.Point);            
            else            
                controlHeight = this.abcPresentationControl1.GetControlHeight(Api.LayerType.Polygon);

            System.Drawing.Size size = this.ClientSize;

            //calculate the height so the child tabcontrol stuff and the button are fit properly:
            //          tabcontrol total height (       tabpage height                              + tabgroup height)  + distance between tabcontrol bottom and form bottom     + remaining
            size.Height = this.ultraTabControl1.Size.Height - this.ultraTabPageControl1.Size.Height + controlHeight + btnCancel.Height + (this.btnCancel.Location.Y - this.ultraTabControl1.Height) + (size.Height - this.btnCancel.Location.Y - this.btnCancel.Height);

            this.ClientSize = size;
        }

   }
}
