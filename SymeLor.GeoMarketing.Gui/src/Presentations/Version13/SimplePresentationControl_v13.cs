/*
 * Builds a four-tab editor (Data, Distribution, Legend, Format) for a layer's simple presentation
 * and applies the result to the map layer. The data control's description is the shared state:
 * when it changes, the legend and histogram are rebuilt from it, and legend edits are written back
 * into it. Init must run first, because it gives the data control the map layer that every later
 * method reads. SetPresentationToMapLayer copies the legend settings into the description, aligns
 * the ranges, and initializes and activates the presentation inside one layout transaction.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
	/// <summary>
	/// The Format page is left empty by the designer and is filled through the base class. The
	/// other three pages each host one child control that this class wires together.
	/// </summary>
	internal class SimplePresentationControl_v13 : PresentationBaseControl_v13
	{
		private System.ComponentModel.IContainer components;
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		/// <summary>
		/// Owns the map layer and the description. The histogram, legend and layer-type checks all
		/// read them through this control rather than keeping their own copies.
		/// </summary>
		private SimplePresentationControl simplePresentationControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
		private LegendControl legendControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
		/// <summary>
		/// Keeps its computed heights between updates, so initHistogram can skip the costly
		/// histogram build when they are already there.
		/// </summary>
		private HistogramControl histogramControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl4;

		public SimplePresentationControl_v13()
		{
      // The child controls exist only after InitializeComponent, so the event subscriptions below
      // must follow it.
      InitializeComponent();

			this.simplePresentationControl1.SimplePresentationDescriptionChanged += new SimplePresentationControl.PositionAwareEventHandler(simplePresentationControl1_SimplePresentationDescriptionChanged);
			this.legendControl1.LegendChanged += new EventHandler(legendControl1_LegendChanged);

			this.HelpTopic = "flaechen_und_linien_nach_klass.htm";

			// The format tab page is prepared by the base class and placed between the "Data" and
			// "Format" tab keys.
			this.InitTabControlParams(this.ultraTabPageControl4, this.ultraTabControl1, "Data", "Format");

			_standardSize = new System.Drawing.Size(300, 230);
		}


		public override bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			// The layer is assigned before init because init takes only the message flag. The
			// designer leaves MapLayer null until this point.
			this.simplePresentationControl1.MapLayer = mapLayer;
			bool retVal = this.simplePresentationControl1.init(showErrorMessage);
			return retVal;
		}

		public override string InitializationErrorMessage
		{
			get
			{
				// This control records no errors of its own, so the message is always the data
				// control's.
				return this.simplePresentationControl1.InitializationErrorMessage;
			}
		}

    public override void SetPresentationToMapLayer()
    {
      try
      {
        // The legend fields below are read straight from the legend control. Text or font edits
        // that have not yet raised LegendChanged still reach the layer.
        SimplePresentationDescription sd = this.simplePresentationControl1.SimplePresentationDescription;
      
      
        // Ranges are aligned before the description is copied into the layer, so edits to the data
        // since the ranges were built cannot leave gaps or overlaps.
        checkRanges(sd);

        sd.LegendColumns = legendControl1.LegendColumnCount;
        sd.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
        sd.LegendRangeStringsFont = this.legendControl1.CategoryFont;
        sd.LegendSubtitle = this.legendControl1.SubTitle;
        sd.LegendSubtitleFont = this.legendControl1.SubTitleFont;
        sd.LegendTitle = this.legendControl1.Title;
        sd.LegendTitleFont = this.legendControl1.TitleFont;
        sd.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount;
        sd.UseDefaultLegendText = this.legendControl1.UseDefaultText;

        // The transaction belongs to the layout of the map that contains this layer.
        Layout layout = this.simplePresentationControl1.MapLayer.Map.Layout;
        // Initialize, registering the description and Activate run as one transaction, so a single
        // undo reverts them together.
        layout.StartTransaction("TA_MapLayer_SetPresentation");

        try
        {
          this.simplePresentationControl1.MapLayer.Presentations.Simple.Initialize(sd);
          
          // The description is stored by layer key and column key, so a later visit to the same
          // column can reuse it.
          DialogManager.Instance.AddSimplePresentationDescription(this.simplePresentationControl1.MapLayer.Layer.Key, sd.ColumnKey, sd);

          // Activate runs only after Initialize and after the description is stored, so the layer
          // is switched to the description just set.
          this.simplePresentationControl1.MapLayer.Presentations.Simple.Activate();

          // Legend visibility is set before the commit, inside the same transaction as the
          // presentation change.
          this.simplePresentationControl1.MapLayer.IsLegendVisible = this.legendControl1.ShowLegend;
          layout.CommitTransaction();
        }
        catch
        {
          // On failure the transaction is rolled back and the exception rethrown.
          layout.RollbackTransaction();
          throw;
        }
      }
      catch (Exception exp)
      {
        // Failures, including those rethrown after a rollback, are reported here and not passed
        // on. The caller gets no return value or exception that signals them.
        GuiTools.HandleUnexpectedException(this, exp);
      }
    }


		/// <summary>
		/// Area layers offer area and point formats, point layers only the area format, and every
		/// other layer type none. This must agree with AdjustFormatTabsVisibility.
		/// </summary>
		public override bool IsFormatTypeVisible(FormatType formatType)
		{
			// The layer type is read on every call, so the answer follows the layer currently held
			// by the data control.
			if (this.simplePresentationControl1.MapLayer.Layer.Type == LayerType.Area)
			{
				if (formatType == FormatType.Area || formatType == FormatType.Point)
					return true;
				else
					return false;
			}
			else if (this.simplePresentationControl1.MapLayer.Layer.Type == LayerType.Point)
			{
				if (formatType == FormatType.Area)
					return true;
				else
					return false;
			}
			else // here: Line
				return false;
		}

    public override bool UpdateAfterColumnsChanged(Layer layer, Column column,             
                                                   ColumnChangeEventInfo[] changes)
		{
			// Only the layer is passed on. The changed column and the change details are not used
			// here.
			return this.simplePresentationControl1.UpdateAfterColumnsChanged(layer);
		}

		public override bool HasAnyTextboxFocus()
		{
			// Returns true when a text box in either the data tab or the legend tab has focus.
			return this.simplePresentationControl1.HasAnyTextboxFocus() || this.legendControl1.HasAnyTextboxFocus();
		}

		/// <summary>
		/// Layer types other than area and point leave the tab visibility as it was.
		/// </summary>
		protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
		{
			// The same layer-type split as IsFormatTypeVisible. Area layers show Point and Area
			// tabs, and point layers show only the Area tab.
			if (this.simplePresentationControl1.MapLayer.Layer.Type == LayerType.Area)
			{
				formatControl.SetTabVisible(FormatType.Bubble, false);
				formatControl.SetTabVisible(FormatType.Point, true);
				formatControl.SetTabVisible(FormatType.Axis, false);
				formatControl.SetTabVisible(FormatType.Area, true);
				formatControl.SetTabVisible(FormatType.Line, false);
			}
			else if (this.simplePresentationControl1.MapLayer.Layer.Type == LayerType.Point)
			{
				formatControl.SetTabVisible(FormatType.Bubble, false);
				formatControl.SetTabVisible(FormatType.Point, false);
				formatControl.SetTabVisible(FormatType.Axis, false);
				formatControl.SetTabVisible(FormatType.Area, true);
				formatControl.SetTabVisible(FormatType.Line, false);

			}

		}

		/// <summary>
		/// used to check the ranges after potential changes in the data...
		/// </summary>
		private void checkRanges(SimplePresentationDescription sd)
		{
      // Adjacent ranges must share a boundary. When only the lower bound is inclusive, or neither
      // is, each high value is pulled up to the next range's low value. E.g. ranges 0–10 and 12–20
      // become 0–12 and 12–20.
      if (sd.RangeBoundsMode == RangeBoundsMode.LowerClosed || 
          sd.RangeBoundsMode == RangeBoundsMode.Open)
      {
        // Loops stop one short of the end, so an empty array or a single range is left unchanged.
        for (int i=0; i<sd.Ranges.Length-1; i++)
        {
          sd.Ranges[i].HighValue = sd.Ranges[i + 1].LowValue;
        }
      }
      else if (sd.RangeBoundsMode == RangeBoundsMode.UpperClosed || 
               sd.RangeBoundsMode == RangeBoundsMode.Closed)
      {
        // With an inclusive upper bound, each low value is pulled down to the previous range's
        // high value instead. For example, 0–10 and 12–20 become 0–10 and 10–20.
        for (int i=1; i<sd.Ranges.Length; i++)
        {
          sd.Ranges[i].LowValue = sd.Ranges[i-1].HighValue;
        }
      }
		}
		

		/// <summary>
		/// Any change on the data tab rebuilds the legend and histogram from the current
		/// description.
		/// </summary>
		private void simplePresentationControl1_SimplePresentationDescriptionChanged(int position)
		{
			try
			{
        // The position argument is not used. Both views are rebuilt in full from the current
        // description, with the legend first.
        this.initLegend();
        this.initHistogram();
			}
			catch (Exception exp)
			{
        GuiTools.HandleUnexpectedException(this, exp);
			}
		}

    private void initHistogram()
    {
      // These properties are reassigned on every change, so new bounds or a new bounds mode reach
      // the histogram even when the cached heights are reused.
      this.histogramControl1.MapLayer = this.simplePresentationControl1.MapLayer;
      this.histogramControl1.Ranges = this.simplePresentationControl1.SimplePresentationDescription.Ranges;
      this.histogramControl1.ColumnKey = this.simplePresentationControl1.SimplePresentationDescription.ColumnKey;
      this.histogramControl1.RangeBoundsMode = this.simplePresentationControl1.SimplePresentationDescription.RangeBoundsMode;
      this.histogramControl1.DrawLayerType = this.simplePresentationControl1.MapLayer.Layer.Type;
      
      // Heights are computed while still null: on the first call and after a change of
      // ColumnKey, whose setter drops the old heights. The bounds and mode above are refreshed
      // on every call.
      if (this.histogramControl1.Heights == null)
      {

        // The decimal places come from the column named by the description's ColumnKey. That
        // column must exist in the layer.
        this.histogramControl1.DecimalPlaces = this.simplePresentationControl1.MapLayer.Layer.Columns[this.simplePresentationControl1.SimplePresentationDescription.ColumnKey].DecimalPlaces;

        // One bucket per pixel of histogram width.
        uint[] heights = new uint[this.histogramControl1.HistogramWidth];

        // As out arguments, min and max are always assigned by CreateHistogram, so these -1 values
        // are never read.
        decimal min = new Decimal(-1);
        decimal max = new Decimal(-1);
        
        // The heights array goes in sized to the histogram width, and the column's minimum and
        // maximum come back as out values.
        this.simplePresentationControl1.MapLayer.CreateHistogram(this.simplePresentationControl1.SimplePresentationDescription.ColumnKey, heights, out min, out max);

        this.histogramControl1.Heights = heights;
        this.histogramControl1.Minimum = min;
        this.histogramControl1.Maximum = max;
      }


      // Redrawing runs on every call, whether or not the heights were recomputed.
      this.histogramControl1.RefreshHistogram();
    }

    private void initLegend()
    {
      SimplePresentationDescription sd = this.simplePresentationControl1.SimplePresentationDescription;
      bool bShowLegend = false;

      if (this.simplePresentationControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Simple)
      {
        // The legend checkbox starts on when the simple presentation is already active. Otherwise
        // it reflects the layer's current legend visibility.
        bShowLegend = true; // always show for simple presentation
      }
      else
      {
        bShowLegend = this.simplePresentationControl1.MapLayer.IsLegendVisible;
      }


			// The category strings and the range statistics are handed over first, then the
			// titles, fonts and options are set from the description.
			this.legendControl1.init(sd.LegendRangeStrings, this.simplePresentationControl1.RangeStats);

			this.legendControl1.ShowLegend = bShowLegend;
			this.legendControl1.Title = sd.LegendTitle;
			this.legendControl1.TitleFont = sd.LegendTitleFont;
			this.legendControl1.SubTitle = sd.LegendSubtitle;
			this.legendControl1.SubTitleFont = sd.LegendSubtitleFont;
			this.legendControl1.CategoryFont = sd.LegendRangeStringsFont;
			
			this.legendControl1.UseDefaultText = sd.UseDefaultLegendText;
			this.legendControl1.ShowObjectCount = sd.ShowLegendObjectCounts;
			this.legendControl1.LegendColumnCount = sd.LegendColumns;
    }

		private void legendControl1_LegendChanged(object sender, EventArgs e)
    {
      try
      {
        SimplePresentationDescription sd = this.simplePresentationControl1.SimplePresentationDescription;
        
        // Default texts are generated only when the user has just switched to default text. After
        // that, edited titles and category strings are written back into the description.
        if (this.legendControl1.UseDefaultText && (sd.UseDefaultLegendText == false)) // create default
        {
          // The returned description replaces sd, so the font and option copies below are written
          // into the one that holds the defaults.
          sd = this.simplePresentationControl1.MapLayer.Presentations.Simple.GetDefaultLegendTexts(sd);

          this.legendControl1.Title = sd.LegendTitle;
          this.legendControl1.SubTitle = sd.LegendSubtitle;
          // The default texts are pushed into the legend control so the user sees them.
          this.legendControl1.SetCategoryStrings(sd.LegendRangeStrings);
        }
        else 
        {
          sd.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
          sd.LegendTitle = this.legendControl1.Title;
          sd.LegendSubtitle = this.legendControl1.SubTitle;
        }

        // Fonts, column count and options are copied in both branches.
        sd.LegendTitleFont = this.legendControl1.TitleFont;
        sd.LegendSubtitleFont = this.legendControl1.SubTitleFont;
        sd.LegendRangeStringsFont = this.legendControl1.CategoryFont;

        sd.LegendColumns = this.legendControl1.LegendColumnCount;
        sd.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount;
        // Storing the flag makes the next event take the else branch. Switching default text on
        // (control true, description false) creates defaults once, and later edits with the flag
        // still on are kept as typed.
        sd.UseDefaultLegendText = this.legendControl1.UseDefaultText;


        // The description is assigned back so the data control picks up the legend edits.
        this.simplePresentationControl1.SimplePresentationDescription = sd;
      }
      catch (Exception exp)
      {
        GuiTools.HandleUnexpectedException(this, exp);
      }
    }


		/// <summary> 
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer components are disposed only on an explicit Dispose (disposing true),
			// not during finalization.
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			// The base class always gets the call, whichever way disposal was triggered.
			base.Dispose( disposing );
		}

		#region Vom Komponenten-Designer generierter Code
		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimplePresentationControl_v13));
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab4 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.simplePresentationControl1 = new SimplePresentationControl();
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
			this.ultraTabPageControl1.Controls.Add(this.simplePresentationControl1);
			resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// simplePresentationControl1
			// 
			resources.ApplyResources(this.simplePresentationControl1, "simplePresentationControl1");
			this.simplePresentationControl1.MapLayer = null;
			this.simplePresentationControl1.MinimumSize = new System.Drawing.Size(265, 200);
			this.simplePresentationControl1.Name = "simplePresentationControl1";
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
			this.histogramControl1.DrawLayerType = SymeLor.GeoMarketing.Api.LayerType.Area;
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
			this.histogramControl1.RangeBoundsMode = Api.RangeBoundsMode.LowerClosed;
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
			((Infragistics.Shared.SubObjectBase)appearance1).ForceApplyResources = "FontData|";
			this.ultraTabControl1.Appearance = appearance1;
			appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
			resources.ApplyResources(appearance2.FontData, "appearance2.FontData");
			resources.ApplyResources(appearance2, "appearance2");
			((Infragistics.Shared.SubObjectBase)appearance2).ForceApplyResources = "FontData|";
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
			((Infragistics.Shared.SubObjectBase)ultraTab1).ForceApplyResources = "";
			ultraTab2.Key = "Distribution";
			ultraTab2.TabPage = this.ultraTabPageControl3;
			resources.ApplyResources(ultraTab2, "ultraTab2");
			((Infragistics.Shared.SubObjectBase)ultraTab2).ForceApplyResources = "";
			ultraTab3.Key = "Legend";
			ultraTab3.TabPage = this.ultraTabPageControl2;
			resources.ApplyResources(ultraTab3, "ultraTab3");
			((Infragistics.Shared.SubObjectBase)ultraTab3).ForceApplyResources = "";
			ultraTab4.Key = "Format";
			ultraTab4.TabPage = this.ultraTabPageControl4;
			resources.ApplyResources(ultraTab4, "ultraTab4");
			((Infragistics.Shared.SubObjectBase)ultraTab4).ForceApplyResources = "";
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
			// SimplePresentationControl_v13
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.ultraTabControl1);
			this.Name = "SimplePresentationControl_v13";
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
