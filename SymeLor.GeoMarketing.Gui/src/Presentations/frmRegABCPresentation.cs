using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Infragistics.Win.UltraWinTabControl;
using Infragistics.Win;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
  /// <summary>
  /// Dialog to set up an ABC presentation of a map layer
  /// </summary>
  internal class frmRegABCPresentation : DefaultModalFormBase
  {
		/// <summary>
		/// Limit column key used for the last histogram data. Starts empty, so the first build
		/// always fills the histogram.
		/// </summary>
		private string		_LimitColumnKey		= "";

		/// <summary>
		/// Container for all components
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// OK button
		/// </summary>
		private System.Windows.Forms.Button btnOK;
		/// <summary>
		/// Cancel button
		/// </summary>
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Popup container for choosing a column
		/// </summary>
		private Infragistics.Win.Misc.UltraPopupControlContainer ultraPopupControlContainer1;
		/// <summary>
		/// Image list with button images
		/// </summary>
		private System.Windows.Forms.ImageList imageList1;
		/// <summary>
		/// Tool tip
		/// </summary>
		private System.Windows.Forms.ToolTip toolTip1;
		/// <summary>
		/// Popup container to display a color chooser
		/// </summary>
		private Infragistics.Win.Misc.UltraPopupControlContainer ultraPopupControlContainer2;
		/// <summary>
		/// Legend options
		/// </summary>
		private LegendControl legendControl1;
		/// <summary>
		/// Shared control page
		/// </summary>
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		/// <summary>
		/// Tab page to display ABC presentation options
		/// </summary>
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		/// <summary>
		/// Tab page to display legend options
		/// </summary>
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
		/// <summary>
		/// Tabbed dialog as root control
		/// </summary>
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		/// <summary>
		/// Tab page to display histogram options
		/// </summary>
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
		/// <summary>
		/// Histogram to choose the ranges 
		/// </summary>
		private HistogramControl histogramControl1;
		/// <summary>
		/// ABC presentation options control 
		/// </summary>
		private RegABCPresentationControl regABCPresentationControl1;

    /// <summary>
    /// Constructor for class frmRegABCPresentation
    /// </summary>
    public frmRegABCPresentation()
    {
      // Required for designer support
      InitializeComponent();
			HelpTopic = "RegABCPresentation.htm";
      // Initialize strings
      initStrings();
    }
    /// <summary>
    /// Initialize all strings with resource texts
    /// </summary>
    private void initStrings()
    {
      btnOK.Text			= GuiManager.StringTable.Get("ButtonText_OK");
      btnCancel.Text		= GuiManager.StringTable.Get("ButtonText_Cancel");
    }
		/// <summary>
		/// Initialize dialog with the given values
		/// </summary>
		/// <param name="mapLayer">Map layer to set presentation for</param>
		/// <returns>TRUE if init was possible, otherwise FALSE</returns>
		public bool init(MapLayer mapLayer)
		{
			// Init gui and mapLayer of the sub control
			// The result of the sub control init is returned unchanged.
			return regABCPresentationControl1.Init(mapLayer, true);
		}
		/// <summary>
		/// Dispose all ui components when closing the window
		/// </summary>
		/// <param name="disposing">TRUE if dispose is called</param>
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
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmRegABCPresentation));
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.regABCPresentationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.RegABCPresentationControl();
			this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.histogramControl1 = new SymeLor.GeoMarketing.Gui.HistogramControl();
			this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.legendControl1 = new SymeLor.GeoMarketing.Gui.Presentations.LegendControl();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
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
			this.ultraTabPageControl1.Controls.Add(this.regABCPresentationControl1);
			resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// regABCPresentationControl1
			// 
			resources.ApplyResources(this.regABCPresentationControl1, "regABCPresentationControl1");
			this.regABCPresentationControl1.Name = "regABCPresentationControl1";
			this.regABCPresentationControl1.SymbolSize = ((float)(3));
			this.regABCPresentationControl1.AbcLimitedPresentationDescriptionChanged += new SymeLor.GeoMarketing.Gui.Presentations.RegABCPresentationControl.PositionAwareEventHandler(this.regABCLimitedPresentationControl1_AbcLimitedPresentationDescriptionChanged);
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
			this.histogramControl1.DrawLayerType = SymeLor.GeoMarketing.Api.LayerType.PieDiagram;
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
			this.histogramControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.RangeCount;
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
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			resources.ApplyResources(this.imageList1, "imageList1");
			this.imageList1.TransparentColor = System.Drawing.Color.Teal;
			// 
			// ultraTabSharedControlsPage1
			// 
			resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
			this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
			// 
			// ultraTabControl1
			// 
			resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
			appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.UseAlphaLevel;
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
			// frmRegABCPresentation
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.ultraTabControl1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Name = "frmRegABCPresentation";
			this.Load += new System.EventHandler(this.frmRegABCPresentation_Load);
			this.ultraTabPageControl1.ResumeLayout(false);
			this.ultraTabPageControl3.ResumeLayout(false);
			this.ultraTabPageControl2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// User pressed OK button
		/// </summary>
		/// <param name="sender">sender of this event</param>
		/// <param name="e">More event parameter</param>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The description is changed in place. Range bounds, legend values and symbol
				// sizes are all written into it before it is applied.
				AbcLimitedPresentationDescription	ad = regABCPresentationControl1.PresentationDescription;

				// Fill empty legend ranges bound 
				checkRanges(ad);
				// Get all legend formatting values
				ad.LegendColumns					= legendControl1.LegendColumnCount;
				ad.LegendRangeStrings				= legendControl1.GetCategoryStrings(); 
				ad.LegendRangeStringsFont			= legendControl1.CategoryFont;
				ad.LegendSubtitle					= legendControl1.SubTitle;
				ad.LegendSubtitleFont				= legendControl1.SubTitleFont;
				ad.LegendTitle						= legendControl1.Title;
				ad.LegendTitleFont					= legendControl1.TitleFont;
				ad.ShowLegendObjectCounts			= legendControl1.ShowObjectCount;
				ad.UseDefaultLegendText				= legendControl1.UseDefaultText;

				// Only point maps with the same-size option get one symbol size, and it overwrites
				// the size of every range.
				if(regABCPresentationControl1.MapLayer.Layer.Type == Api.LayerType.Point && regABCPresentationControl1.UseSameSize)
				{
					// Set the new symbol size in every range description
					for(int i=0; i<ad.Ranges.Length; i++)
						ad.Ranges[i].Symbol.Size		= regABCPresentationControl1.SymbolSize;
				}

				// Start a transaction in this project. This will allow this method
				// to simulate an atomic operation where everything will be discarded
				// if something goes wrong.
				regABCPresentationControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");

				// Initialize, registration, activation and legend visibility all run inside the
				// transaction, so a rollback covers all of them.
				try
				{
					// Initialize presentation
					regABCPresentationControl1.MapLayer.Presentations.AbcLimited.Initialize(ad);
					// Add it to the stack in DialogManager
					DialogManager.Instance.AddAbcLimitedPresentationDescription(regABCPresentationControl1.MapLayer.Layer.Key, ad.ColumnKey, ad);

					// Activate the created presentation (so that it is shown)
					regABCPresentationControl1.MapLayer.Presentations.AbcLimited.Activate();

					// Set legend visible if needed
					regABCPresentationControl1.MapLayer.IsLegendVisible		= legendControl1.ShowLegend;
					regABCPresentationControl1.MapLayer.Map.Layout.CommitTransaction();
				}
				catch
				{
					// An error occurred: undo all changes and rethrow the exception
					regABCPresentationControl1.MapLayer.Map.Layout.RollbackTransaction();
					// Rethrowing skips Close, so the dialog stays open and the outer handler
					// reports the error.
					throw;
				}

				// Close this window
				Close();
			}
			catch (System.Exception ex)
			{
				// Errors are reported here and the dialog remains open.
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		/// <summary>
		/// Fill 0 ranges between two bounds
		/// </summary>
		/// <param name="ad">Description to check</param>
		private void checkRanges(AbcLimitedPresentationDescription ad)
		{
			// Only one bound per range is entered, so the other bound comes from the neighbouring
			// range. With low values 0, 10 and 20, the high values become 10 and 20, and the last
			// range keeps its own high value. With high values 10, 20 and 30, the low values of
			// the second and third ranges become 10 and 20, and the first keeps its own low value.
			// An empty or one-element array leaves every range unchanged. Other modes are not
			// touched.
			if(ad.RangeBoundsMode == RangeBoundsMode.GreaterEqualA_SmallerB || ad.RangeBoundsMode == RangeBoundsMode.GreaterA_SmallerEqualB)
			{
				// Take each high value from the low value of the next range
				for(int i=0; i<(ad.Ranges.Length - 1); i++)
					ad.Ranges[i].HighValue		= ad.Ranges[i+1].LowValue;	
			}
			else if(ad.RangeBoundsMode == RangeBoundsMode.GreaterEqualA || ad.RangeBoundsMode == RangeBoundsMode.GreaterA)
			{
				// Take each low value from the high value of the previous range
				for(int i=1; i<ad.Ranges.Length; i++)
					ad.Ranges[i].LowValue		= ad.Ranges[i-1].HighValue;
			}
		}
		/// <summary>
		/// Presentation parameter changed
		/// </summary>
		/// <param name="position">Position of last changed control</param>
		private void regABCLimitedPresentationControl1_AbcLimitedPresentationDescriptionChanged(int position)
		{
			try
			{
				// The form is disabled while legend and histogram are rebuilt from the current
				// description, so no further input arrives mid-update.
				Enabled							= false;
				initLegend();
				initHistogram();
				Enabled							= true;
			}
			catch (System.Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}		
		}
		/// <summary>
		/// Initialize histogram control
		/// </summary>
		private void initHistogram()
		{
			histogramControl1.MapLayer			= regABCPresentationControl1.MapLayer;
			histogramControl1.Ranges			= regABCPresentationControl1.PresentationDescription.Ranges;
			histogramControl1.ColumnKey			= regABCPresentationControl1.PresentationDescription.ColumnKey;
			histogramControl1.RangeBoundsMode	= regABCPresentationControl1.PresentationDescription.RangeBoundsMode;
			histogramControl1.DrawLayerType		= regABCPresentationControl1.MapLayer.Layer.Type;

			// Fill with new data
			if (histogramControl1.Heights == null || _LimitColumnKey != regABCPresentationControl1.PresentationDescription.LimitColumnKey)
			{
				// One bucket per unit of histogram width. CreateHistogram fills the buckets and
				// returns the value bounds.
				uint[] heights = new uint[ histogramControl1.HistogramWidth ];
        decimal minimum = -1, maximum = -1;
				regABCPresentationControl1.MapLayer.Presentations.AbcLimited.CreateHistogram( regABCPresentationControl1.PresentationDescription.ColumnKey, 
					regABCPresentationControl1.PresentationDescription.LimitColumnKey, heights, out minimum, out maximum);
				// Heights, bounds and the cached key are stored together, so the next change
				// rebuilds the data only when the limit column differs.
				histogramControl1.Heights				= heights;
				histogramControl1.Minimum				= minimum;
				histogramControl1.Maximum				= maximum;
				_LimitColumnKey							= regABCPresentationControl1.PresentationDescription.LimitColumnKey;			
			}

			// Redraw histogram
			histogramControl1.RefreshHistogram();
		}
		/// <summary>
		/// Initialize legend
		/// </summary>
		private void initLegend()
		{
			// Get current legend info
			AbcLimitedPresentationDescription		ad		= regABCPresentationControl1.PresentationDescription;
      bool show = false;
      // A layer whose active presentation is not visible gets the legend switched on by default.
      // Otherwise the current legend visibility is kept.
      if (regABCPresentationControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.NotVisible)
      {
        show = true;
      }
      else
      {
        show = regABCPresentationControl1.MapLayer.IsLegendVisible;
      }
			// Range strings and statistics go in first, and the stored formatting values are set
			// afterwards.
			legendControl1.init(ad.LegendRangeStrings, regABCPresentationControl1.RangeStats);

			// Init control with all legend formatting values
			legendControl1.ShowLegend				= show;					
			legendControl1.Title					= ad.LegendTitle;
			legendControl1.TitleFont				= ad.LegendTitleFont;
			legendControl1.SubTitle					= ad.LegendSubtitle;
			legendControl1.SubTitleFont				= ad.LegendSubtitleFont;
			legendControl1.CategoryFont				= ad.LegendRangeStringsFont;
			legendControl1.UseDefaultText			= ad.UseDefaultLegendText;
			legendControl1.ShowObjectCount			= ad.ShowLegendObjectCounts;
			legendControl1.LegendColumnCount		= ad.LegendColumns;

		}
		/// <summary>
		/// Event handler for legend change event
		/// </summary>
		/// <param name="sender">Sender of this event</param>
		/// <param name="e">Needed event parameter</param>
		private void legendControl1_LegendChanged(object sender, System.EventArgs e)
		{
			try
			{
				// GetDefaultLegendTexts returns a description, which is written back at the end of
				// the handler, so ad may be replaced.
				AbcLimitedPresentationDescription	ad		= regABCPresentationControl1.PresentationDescription;
				// Check for changes between the legend string user settings and the default settings
				if(legendControl1.UseDefaultText && !ad.UseDefaultLegendText)
				{
					// The user has decided to change from a user-defined legend to the standard one.
					// We therefore need to populate the AbcLimitedPresentationDescription with the standard
					// legend strings, because the values stored in the LegendControl control no longer match
					// the actual values. First step is to receive the default legend values from the Api.
					ad										= regABCPresentationControl1.MapLayer.Presentations.AbcLimited.GetDefaultLegendTexts(ad);
					// Update the LegendControl with the new settings
					legendControl1.Title					= ad.LegendTitle;
					legendControl1.SubTitle					= ad.LegendSubtitle;
					legendControl1.SetCategoryStrings(ad.LegendRangeStrings);
				}
				else
				{
					// Otherwise update AbcLimitedPresentationDescription with the modified values
					ad.LegendRangeStrings					= legendControl1.GetCategoryStrings();
					ad.LegendTitle							= legendControl1.Title;
					ad.LegendSubtitle						= legendControl1.SubTitle;
				}
				// Fonts, column count and object-count setting are taken from the control in both
				// branches.
				ad.LegendTitleFont							= legendControl1.TitleFont;
				ad.LegendSubtitleFont						= legendControl1.SubTitleFont;
				ad.LegendRangeStringsFont					= legendControl1.CategoryFont;
				ad.LegendColumns							= legendControl1.LegendColumnCount;
				ad.ShowLegendObjectCounts					= legendControl1.ShowObjectCount;
				// This is stored last so the default-text branch runs only when the control
				// switches from user text to default text.
				ad.UseDefaultLegendText						= legendControl1.UseDefaultText;
				regABCPresentationControl1.PresentationDescription = ad;
			}
			catch (System.Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}	
		}
		/// <summary>
		/// Form load event
		/// </summary>
		/// <param name="sender">sender of this event</param>
		/// <param name="e">Needed event parameter</param>
		private void frmRegABCPresentation_Load(object sender, System.EventArgs e)
		{
			// Set correct height for the sub user control
			ClientSize				= new System.Drawing.Size(ClientSize.Width, 100);
			int height				= 0;
			// Any layer type other than PointMap or ColoredMap gets the PieDiagram height.
			if(regABCPresentationControl1.MapLayer.Layer.Type == Api.LayerType.Point)
				height				= regABCPresentationControl1.GetControlHeight(Api.LayerType.Point);
			else if(regABCPresentationControl1.MapLayer.Layer.Type == Api.LayerType.Polygon)
				height				= regABCPresentationControl1.GetControlHeight(Api.LayerType.Polygon);
			else
				height				= regABCPresentationControl1.GetControlHeight(Api.LayerType.Line);
			// The tab control height minus the page height is the space used by the tab headers.
			// Adding the content height, the button height and a 4 pixel margin gives the form
			// height. For example, a tab control of 300, a page of 270, content of 200 and a
			// button of 23 give 30 + 200 + 23 + 4 = 257.
			ClientSize				= new System.Drawing.Size(ClientSize.Width, ultraTabControl1.Size.Height - ultraTabPageControl1.Size.Height + height + btnCancel.Height + 4);
		}
  }
}
