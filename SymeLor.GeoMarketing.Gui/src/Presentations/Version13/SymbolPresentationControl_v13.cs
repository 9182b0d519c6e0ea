/*
 * Hosts a symbol editor, a histogram and a legend editor on separate tabs and keeps them in step
 * around one SimplePresentationDescription. Init must run first: it hands the map layer to
 * symbolPresentationControl1, which most other members read as MapLayer, and the designer leaves
 * that null. Each change in the symbol editor refreshes the legend and histogram from its
 * description. Each legend edit is written back into that description. SetPresentationToMapLayer
 * aligns the range bounds, adds the legend settings and applies the result to the layer inside a
 * layout transaction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
  internal partial class SymbolPresentationControl_v13 : PresentationBaseControl_v13
  {
    public SymbolPresentationControl_v13()
    {
      InitializeComponent();
      this.symbolPresentationControl1.SymbolPresentationDescriptionChanged += new SymbolPresentationControl.PositionAwareEventHandler(symbolPresentationControl1_SymbolPresentationDescriptionChanged);
      this.legendControl1.LegendChanged += new EventHandler(legendControl1_LegendChanged);
      HelpTopic = "symbole_nach_klassen.htm";
      // The Format page and the Data and Format tab keys are passed to the base class, which
      // receives them here together with the tab control.
      InitTabControlParams(this.ultraTabPageControl4, ultraTabControl1, "Data", "Format");
      _standardSize = new System.Drawing.Size(280, 270);
    }

    #region PresentationBaseControl_v13 overrides
    public override bool Init(MapLayer mapLayer, bool showErrorMessage)
    {
      this.symbolPresentationControl1.MapLayer = mapLayer;
      return this.symbolPresentationControl1.init(showErrorMessage);
    }

    public override string InitializationErrorMessage
    {
      get{return this.symbolPresentationControl1.InitializationErrorMessage;}
    }

    
    /// <summary>
    /// Errors never leave this method as exceptions: any failure, including a rethrow from the
    /// transaction block, is reported through GuiTools.HandleUnexpectedException.
    /// </summary>
    public override void SetPresentationToMapLayer()
    {
      try
      {
        SimplePresentationDescription symPresentation = this.symbolPresentationControl1.SymbolPresentationDescription;

        // Range bounds are aligned before anything reads the ranges, so the layer, the
        // DialogManager entry and the symbol sizes all see the same bounds.
        checkRanges(symPresentation);


        
       symPresentation.LegendColumns= this.legendControl1.LegendColumnCount;
       symPresentation.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
       symPresentation.LegendRangeStringsFont = this.legendControl1.CategoryFont;
       symPresentation.LegendSubtitle = this.legendControl1.SubTitle;
       symPresentation.LegendSubtitleFont = this.legendControl1.SubTitleFont;
       symPresentation.LegendTitle = this.legendControl1.Title;
       symPresentation.LegendTitleFont = this.legendControl1.TitleFont;
       symPresentation.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount;
       symPresentation.UseDefaultLegendText = legendControl1.UseDefaultText;
       // With UseSameSize set, the single SymbolSize overrides the size of every range's symbol.
       // Otherwise each range keeps its own size.
       if(this.symbolPresentationControl1.UseSameSize)
       {
         for (int i = 0; i < symPresentation.Ranges.Length; i++)
         {
           symPresentation.Ranges[i].Symbol.Size =symbolPresentationControl1.SymbolSize;
         }
       }



        // Initialize, the DialogManager registration, Activate and the legend visibility change
        // are grouped in one layout transaction. A failure in any step rolls the layout back and
        // rethrows to the outer handler.
        symbolPresentationControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
        try
        {
         
          symbolPresentationControl1.MapLayer.Presentations.Symbol.Initialize(symPresentation);
          // The description is registered under the pair of layer key and column key.
          DialogManager.Instance.AddSymbolPresentationDescription(symbolPresentationControl1.MapLayer.Layer.Key,
                                    symPresentation.ColumnKey,symPresentation);
          symbolPresentationControl1.MapLayer.Presentations.Symbol.Activate();
          symbolPresentationControl1.MapLayer.IsLegendVisible = this.legendControl1.ShowLegend;
          symbolPresentationControl1.MapLayer.Map.Layout.CommitTransaction();
        }
        catch
        {
          symbolPresentationControl1.MapLayer.Map.Layout.RollbackTransaction();
          throw;
        }
      }
      catch (System.Exception exception)
      {
        GuiTools.HandleUnexpectedException(this, exception);
      }
    }

    /// <summary>
    /// Reference and Secondary layers offer the Symbol and SecondarySymbol formats, and Prospect
    /// layers only SecondarySymbol. Any other layer type offers none. AdjustFormatTabsVisibility
    /// shows the same tabs.
    /// </summary>
    public override bool IsFormatTypeVisible(FormatType formatType)
    {
      if (symbolPresentationControl1.MapLayer.Layer.Type == LayerType.Reference)
      {//reference
        if (formatType == FormatType.Symbol || formatType == FormatType.SecondarySymbol)
        {
          return true;
        }
        else
        {
          return false;
        }
      }
      else if (symbolPresentationControl1.MapLayer.Layer.Type == LayerType.Secondary)
      {
        if (formatType == FormatType.Symbol || formatType == FormatType.SecondarySymbol)
        {
          return true;
        }
        else
        {
          return false;
        }

      }
      else if (symbolPresentationControl1.MapLayer.Layer.Type == LayerType.Prospect)
      {
        if (formatType == FormatType.SecondarySymbol )
        {
          return true;
        }
        else
        {
          return false;
        }
      }
      else
      {
        return false;
      }
    }       
    

    public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
    {
      // The column and the change list are ignored: the symbol editor only receives the layer.
      return this.symbolPresentationControl1.UpdateAfterColumnsChanged(layer);
    }

    public override bool HasAnyTextboxFocus()
    {
      return symbolPresentationControl1.HasAnyTextboxFocus() || legendControl1.HasAnyTextboxFocus();
    }
    #endregion

    /// <summary>
    /// A layer type other than Reference, Secondary or Prospect matches no branch, so every tab
    /// keeps its current visibility.
    /// </summary>
    protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
    {
      if (symbolPresentationControl1.MapLayer.Layer.Type == LayerType.Reference)
      {//reference
        formatControl.SetTabVisible(FormatType.Chart, false);
        formatControl.SetTabVisible(FormatType.Symbol, true);

        formatControl.SetTabVisible(FormatType.Background, false);
        formatControl.SetTabVisible(FormatType.SecondarySymbol,true);

        formatControl.SetTabVisible(FormatType.Point, false);
      }
      else if (symbolPresentationControl1.MapLayer.Layer.Type == LayerType.Secondary)
      {
        formatControl.SetTabVisible(FormatType.Chart, false);
        formatControl.SetTabVisible(FormatType.Symbol, true);

        formatControl.SetTabVisible(FormatType.Background, false);
        formatControl.SetTabVisible(FormatType.SecondarySymbol, true);

        formatControl.SetTabVisible(FormatType.Point, false);
      }
      else if (symbolPresentationControl1.MapLayer.Layer.Type == LayerType.Prospect)
      {
        formatControl.SetTabVisible(FormatType.Chart, false);
        formatControl.SetTabVisible(FormatType.Symbol, false);

        formatControl.SetTabVisible(FormatType.Background, false);
        formatControl.SetTabVisible(FormatType.SecondarySymbol, true);

        formatControl.SetTabVisible(FormatType.Point, false);
      }
    }
    /// <summary>
    /// for RangeBoundMode.GreaterThanOrEqualTo or LessThanOrEqualTo
    /// the range value is set properly. 
    /// </summary>
    /// <param name="sd"></param>
    void checkRanges(SimplePresentationDescription sd)
    {
      // In the two OrEqualTo modes each range's high value is set to the next range's low value,
      // and the last range keeps its own. For example, ranges 0–10, 12–20 and 25–30 get high
      // values 12, 25 and 30.
      if (sd.RangeBoundsMode == RangeBoundsMode.GreaterThanOrEqualTo || sd.RangeBoundsMode == RangeBoundsMode.LessThanOrEqualTo
      )
      {
        for (int i = 0; i < sd.Ranges.Length - 1; i++)
        {
          sd.Ranges[i].HighValue = sd.Ranges[i + 1].LowValue;
        }
      }
      else if (sd.RangeBoundsMode == RangeBoundsMode.Fix || sd.RangeBoundsMode == RangeBoundsMode.GreaterThanOrEqualTo1)
      {
        for (int i = 1; i < sd.Ranges.Length; i++)
        {
          sd.Ranges[i].LowValue = sd.Ranges[i - 1].HighValue;
        }
      }
    }

    /// <summary>
    /// The position argument is not used. The legend and histogram are rebuilt in full from the
    /// current description on every change.
    /// </summary>
    void symbolPresentationControl1_SymbolPresentationDescriptionChanged(int position)
    {
      try
      {
        initLegend();
        initHistogram();
      }
      catch (System.Exception exception)
      {
        GuiTools.HandleUnexpectedException(this, exception);
      }
    }

    private void initHistogram()
    {
      this.histogramControl1.MapLayer = symbolPresentationControl1.MapLayer;
      this.histogramControl1.Ranges = symbolPresentationControl1.SymbolPresentationDescription.Ranges;
      this.histogramControl1.ColumnKey = symbolPresentationControl1.SymbolPresentationDescription.ColumnKey;
      this.histogramControl1.RangeBoundsMode = symbolPresentationControl1.SymbolPresentationDescription.RangeBoundsMode;
      // The histogram is always drawn as a Prospect layer here, whatever type the designer set.
      this.histogramControl1.DrawLayerType = LayerType.Prospect;

      // The histogram heights are computed while none are set yet: on the first call and after a
      // change of column, whose setter above drops the old heights. A change of ranges or bound
      // mode only redraws over the existing heights.
      if (this.histogramControl1.Heights == null)
      {
        this.histogramControl1.DecimalPlaces = symbolPresentationControl1.MapLayer.Layer.Columns[symbolPresentationControl1.SymbolPresentationDescription.ColumnKey].DecimalPlaces;
        // The heights array is sized to the histogram's width and filled by CreateHistogram. The
        // -1 starting values of min and max are never read, because out parameters must be
        // assigned by the callee.
        UInt32[] heights = new UInt32[this.histogramControl1.HistogramWidth];
        decimal min = -1;
        decimal max = -1;
        this.symbolPresentationControl1.MapLayer.CreateHistogram(symbolPresentationControl1.SymbolPresentationDescription.ColumnKey, heights, out min, out max);
        this.histogramControl1.Heights = heights;
        this.histogramControl1.Minimum = min;
        this.histogramControl1.Maximum = max;
      }
      // A redraw happens in both cases, so new ranges or a new bound mode appear over cached
      // heights.
      this.histogramControl1.RefreshHistogram();
    }


    private void initLegend()
    {
      SimplePresentationDescription symPresentation = symbolPresentationControl1.SymbolPresentationDescription;
      bool showLegend =false;
      // While the layer's active presentation is IndividualRanking the legend checkbox starts
      // checked. Otherwise it mirrors the layer's current legend visibility.
      if (symbolPresentationControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.IndividualRanking)
      {
        showLegend = true;
      }
      else
      {
        showLegend = symbolPresentationControl1.MapLayer.IsLegendVisible;
      }

      // The range strings and the editor's RangeStats are loaded before the titles, fonts and
      // options below are set.
      this.legendControl1.init(symPresentation.LegendRangeStrings, symbolPresentationControl1.RangeStats);
      this.legendControl1.ShowLegend = showLegend;
      
      this.legendControl1.Title = symPresentation.LegendTitle;
      this.legendControl1.TitleFont = symPresentation.LegendTitleFont;
      this.legendControl1.SubTitle = symPresentation.LegendSubtitle;
      this.legendControl1.SubTitleFont = symPresentation.LegendSubtitleFont;
      this.legendControl1.CategoryFont = symPresentation.LegendRangeStringsFont;
      this.legendControl1.UseDefaultText = symPresentation.UseDefaultLegendText;

      this.legendControl1.ShowObjectCount = symPresentation.ShowLegendObjectCounts;
      
      this.legendControl1.LegendColumnCount = symPresentation.LegendColumns;
    }

    void legendControl1_LegendChanged(object sender, EventArgs e)
    {
      try
      {
        SimplePresentationDescription symPresentation = symbolPresentationControl1.SymbolPresentationDescription;
        if (this.legendControl1.UseDefaultText && !symPresentation.UseDefaultLegendText)
        {
          SimplePresentationDescription spd = symPresentation;
          symPresentation = this.symbolPresentationControl1.MapLayer.Presentations.Symbol.GetDefaultLegendTexts(spd);
          this.legendControl1.Title = symPresentation.LegendTitle;
          this.legendControl1.SubTitle = symPresentation.LegendSubtitle;
          this.legendControl1.SetCategoryStrings(symPresentation.LegendRangeStrings);
        }
        else
        {
          // still default or never default- update based on text in the control
          symPresentation.LegendRangeStrings = this.legendControl1.GetCategoryStrings();

          symPresentation.LegendTitle = this.legendControl1.Title;
          symPresentation.LegendSubtitle = this.legendControl1.SubTitle;
        }

        // Fonts, column count, object-count display and the default-text flag are copied in both
        // cases.
        symPresentation.LegendTitleFont = this.legendControl1.TitleFont;
        symPresentation.LegendSubtitleFont = this.legendControl1.SubTitleFont;
        symPresentation.LegendRangeStringsFont = this.legendControl1.CategoryFont;

        symPresentation.LegendColumns = this.legendControl1.LegendColumnCount;

        symPresentation.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount;
        symPresentation.UseDefaultLegendText = this.legendControl1.UseDefaultText;

        // The description is assigned back, so the symbol editor holds the legend edits that
        // SetPresentationToMapLayer later reads.
        this.symbolPresentationControl1.SymbolPresentationDescription = symPresentation;
      }
      catch (System.Exception exception)
      {
        GuiTools.HandleUnexpectedException(this, exception);
      }
    }

    


  }
}
