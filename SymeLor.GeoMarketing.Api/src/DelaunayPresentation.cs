/*
 * Configures a map layer's Delaunay presentation by translating between the API-level
 * DelaunayPresentationDescription and the renderer's DelaunayRendererData parameter. Initialize
 * validates the description, builds the renderer data and stores it under the "DATA" parameter
 * inside a backend transaction, and GetDescription reads that parameter back into a fresh
 * description. GetDefaultLegendTexts sends a partial renderer data object under
 * "LEGEND_DEFAULT_TEXTS" and copies the returned legend texts onto the caller's description. The
 * overrides report, for each layer type, which format types this presentation uses or lets be
 * assigned individually.
 */
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Api{
  /// <summary>
  /// Presentation Delaunay
  /// </summary>
  public class DelaunayPresentation : Api.Presentation {

    /// <summary>
    /// Being internal, instances are created only within this assembly, and the presentation type
    /// handed to the base class is always Delaunay.
    /// </summary>
    internal DelaunayPresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations) : base (ml, ilr, LayerPresentationType.Delaunay, presentations) {}

    /// <summary>
    /// Initialize Presentation Delaunay
    /// </summary>
    public void Initialize (DelaunayPresentationDescription description) {
      // The transaction opens before validation, so every exit, including the validation throws,
      // passes through the rollback below.
      MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
      try{
        // A null column is treated as an unknown key and reported as EntityNotFound with the key
        // itself.
        Column column = this.MapLayer.Layer.Columns[description.ColumnKey];
        if (column == null)
          throw new Api.RegioApplicationException(ExceptionReason.EntityNotFound, description.ColumnKey);
        // Between 1 and 100 ranges are accepted, matching the bounds passed in the exception; for
        // example 0 or 101 ranges throw, while 1 or 100 pass.
        if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
          throw new Api.RegioApplicationException(ExceptionReason.IndexOutOfRange, 1, (short)100);

        DelaunayRendererData delaunay =new DelaunayRendererData();
        // The same bounds mode is stored for the whole data and again on each category below, so
        // every category shares one inclusion rule.
        delaunay.BoundInclusionMode = description.RangeBoundsMode.ToInterfaces();
        // The renderer refers to the column by its backend ColumnID, not by the API key.
        delaunay.ColumnID       = column.BackendColumn.ColumnID;
        delaunay.Categories             = new CategoryRange[description.Ranges.Length];
        for (int i=0;i<description.Ranges.Length;i++) {
          delaunay.Categories[i] = new CategoryRange ();
          delaunay.Categories[i].LowerBound    = description.Ranges[i].LowValue;
          delaunay.Categories[i].UpperBound    = description.Ranges[i].HighValue;
          delaunay.Categories[i].InclusionMode = description.RangeBoundsMode.ToInterfaces ();
        }
        // Brushes are index-aligned with Categories, so brush i belongs to range i and both arrays
        // get Ranges.Length entries.
        delaunay.Brushes        = new BrushDescription[description.Ranges.Length];
        for (int i=0;i<description.Ranges.Length;i++) {
          delaunay.Brushes[i]=description.Ranges[i].Brush.InternalBrush;
        }
        delaunay.LegendTitle         = description.LegendTitle;
        delaunay.LegendSubtitle      = description.LegendSubtitle;
        // Captions are optional: when LegendRangeStrings is null, CategoryCaptions keeps whatever
        // the new DelaunayRendererData holds, and otherwise the element-wise copy gives the
        // renderer data its own array.
        if (description.LegendRangeStrings != null)
        {
          delaunay.CategoryCaptions = new string[description.LegendRangeStrings.Length];
          for (int i = 0; i < description.LegendRangeStrings.Length; i++)
          {
            delaunay.CategoryCaptions[i] = description.LegendRangeStrings[i];
          }
        }
        delaunay.AdjustLegendAutomatically    = description.UseDefaultLegendText;
        delaunay.LegendColumns                = description.LegendColumns;
        delaunay.MaxDistanceInKm              = description.MaxDistanceInKm;
        delaunay.DrawObjects                  = description.DrawObjects;
        
        // This stored "DATA" parameter is what GetDescription reads back, and the commit runs only
        // after the call succeeds.
        Renderer.SetParameter("DATA", delaunay);
        MapLayer.Map.Layout.BackendMember.CommitTransaction();
      }catch (Api.RegioApplicationException e1) {
        // Errors raised by the validation above are rolled back and rethrown to the caller.
        MapLayer.Map.Layout.BackendMember.RollbackTransaction();
        throw e1;
      }catch (Exception e2) {
        // Any other failure, from a lookup or the renderer, is rolled back and passed to the
        // central backend handler.
        MapLayer.Map.Layout.BackendMember.RollbackTransaction();
        Api.RegioApplication.HandleBackendException (e2);
      }
    }

    /// <summary>
    /// Get the Delaunay description from map
    /// </summary>
    public DelaunayPresentationDescription GetDescription() {
      try {
        // Starting from the defaults means any field not set below keeps its default value.
        Api.DelaunayPresentationDescription description = DelaunayPresentationDescription.CreateDefault();
        DelaunayRendererData delaunay = (DelaunayRendererData)Renderer.GetParameter("DATA");

        // The key written back is the backend ColumnID as text; a negative ID yields int.MinValue
        // as text, so ID -1 gives "-2147483648".
        description.ColumnKey = (delaunay.ColumnID >= 0) ? delaunay.ColumnID.ToString() : int.MinValue.ToString();

        description.RangeBoundsMode = delaunay.BoundInclusionMode.ToApi();

        description.Ranges = new Range[delaunay.Categories.Length];
        for (int i=0; i<delaunay.Categories.Length; i++) {
          description.Ranges[i]           = new Range();
          description.Ranges[i].LowValue  = delaunay.Categories[i].LowerBound;
          description.Ranges[i].HighValue = delaunay.Categories[i].UpperBound;
          // Each stored brush is wrapped in a new RgBrush, keeping the same index pairing with
          // ranges that Initialize builds.
          description.Ranges[i].Brush     = new Api.RgBrush(delaunay.Brushes[i]);
        }
        description.LegendTitle = delaunay.LegendTitle;
        description.LegendSubtitle = delaunay.LegendSubtitle;
        description.LegendRangeStrings = new string[delaunay.CategoryCaptions.Length];
        for (int i=0; i<delaunay.CategoryCaptions.Length; i++) {
          description.LegendRangeStrings[i]=delaunay.CategoryCaptions[i];
        }
        description.UseDefaultLegendText = delaunay.AdjustLegendAutomatically;
        description.LegendColumns = delaunay.LegendColumns;
        description.MaxDistanceInKm = delaunay.MaxDistanceInKm;
        // CategoryCaptions receives the renderer's array reference itself, while
        // LegendRangeStrings above gets an element-wise copy.
        description.CategoryCaptions = delaunay.CategoryCaptions;
        description.DrawObjects = delaunay.DrawObjects;

        return description;
      }catch (Exception e) {
        // On any failure the handler is called and a fresh default description is returned, unless
        // the handler itself throws.
        Api.RegioApplication.HandleBackendException (e);
        return DelaunayPresentationDescription.CreateDefault ();
      }
    }

    /// <summary>
    /// Asks the renderer for default legend texts for the described column and ranges without
    /// changing the stored presentation, since no transaction is opened and no parameter is set. It
    /// validates exactly like Initialize but lets its exceptions propagate, then overwrites
    /// LegendTitle, LegendSubtitle and LegendRangeStrings on the passed description and returns
    /// that same instance.
    /// </summary>
    public DelaunayPresentationDescription GetDefaultLegendTexts(DelaunayPresentationDescription description)
    {
      Column column = this.MapLayer.Layer.Columns[description.ColumnKey];
      if (column == null)
        throw new Api.RegioApplicationException(ExceptionReason.EntityNotFound, description.ColumnKey);
      if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
        throw new Api.RegioApplicationException(ExceptionReason.IndexOutOfRange, 1, (short)100);

      // Only the bounds mode, column ID and categories are filled in for the request; brushes and
      // legend fields are left unset.
      DelaunayRendererData parameterData = new DelaunayRendererData();
      parameterData.BoundInclusionMode = description.RangeBoundsMode.ToInterfaces();
      parameterData.ColumnID = column.BackendColumn.ColumnID;
      parameterData.Categories = new CategoryRange[description.Ranges.Length];
      for (int i = 0; i < description.Ranges.Length; i++)
      {
        parameterData.Categories[i] = new CategoryRange();
        parameterData.Categories[i].LowerBound = description.Ranges[i].LowValue;
        parameterData.Categories[i].UpperBound = description.Ranges[i].HighValue;
        parameterData.Categories[i].InclusionMode = description.RangeBoundsMode.ToInterfaces();
      }

      // The renderer answers with a DelaunayRendererData whose legend fields carry the default
      // texts.
      DelaunayRendererData legendInitData = (DelaunayRendererData)Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", parameterData);

      description.LegendTitle = legendInitData.LegendTitle;
      description.LegendSubtitle = legendInitData.LegendSubtitle;
      description.LegendRangeStrings = legendInitData.CategoryCaptions;

      return description;
    }

    /// <summary>
    /// Tells whether this presenation does colorize a certain format type of objects or not.
    /// </summary>
		public override bool IsFormatTypeUsedForColoring(FormatType formatType)
    {
      // Only point layers are colored, and only through their Fill format; every other layer type,
      // including unknown ones, returns false.
      switch (this.MapLayer.Layer.Type)
      {
        case LayerType.Unknown: return false;
        case LayerType.Polygon: return false;
        case LayerType.Line:    return false;
        case LayerType.Point:   return formatType == FormatType.Fill;
        case LayerType.Object:  return false;
        default:                return false;
      }
    }

    /// <summary>
    /// Tells whether the reference object formats of the specified format type are assignable as individual attributes.
    /// </summary>
		public override bool IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType)
    {
      // Only point layers allow individual assignment, and only of the Font and Symbol formats.
      switch (this.MapLayer.Layer.Type)
      {
        case LayerType.Unknown: return false;
        case LayerType.Polygon: return false;
        case LayerType.Line:    return false;
        case LayerType.Point:   return formatType == FormatType.Font || formatType == FormatType.Symbol;
        case LayerType.Object:  return false;
        default:                return false;
      }
    }

    /// <summary>
    /// True if the column of the presentation exists in the layer.
    /// </summary>
    public bool IsColumnValid()
    {
      // The key checked is the one GetDescription produces, the backend ColumnID as text, or the
      // default description's key when GetDescription fails.
      return MapLayer.Layer.Columns[GetDescription().ColumnKey] != null;
    }
  }
}
