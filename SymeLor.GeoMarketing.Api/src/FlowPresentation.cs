/*
 * Configures a map layer's flow presentation, which ties location and stream columns on this layer
 * to a column of a separate source layer, by translating between FlowPresentationDescription and
 * the renderer's FlowRendererData. Initialize validates all referenced layers and columns,
 * converts font and label sizes from points to layout units, and stores the data under "DATA"
 * inside a backend transaction; GetDescription reads it back and converts the sizes to points.
 * GetDefaultLegendTexts sends a partial data object under "LEGEND_DEFAULT_TEXTS" and copies the
 * returned legend title and subtitle onto the caller's description. The overrides report which
 * format types apply for each layer type.
 */
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace SymeLor.GeoMarketing.Api{
  /// <summary>
  /// Presentation Flow
  /// </summary>
  public class FlowPresentation : Api.Presentation {

		/// <summary>
		/// The presentation type handed to the base class is Stream.
		/// </summary>
		internal FlowPresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations) : base (ml, ilr, LayerPresentationType.Stream, presentations) {}

    /// <summary>
    /// Initialize Presentation flow
    /// </summary>
    public void Initialize (FlowPresentationDescription description) {
      // The transaction opens before validation, so every exit, including the validation throws,
      // passes through the rollback below.
      MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
      try{
        // The single column variable is reused for each check, and the column IDs are fetched
        // again below through fresh lookups.
        Column column = this.MapLayer.Layer.Columns[description.LocationColumnKey];
        if (column == null)
          throw new Api.RegioApplicationException(ExceptionReason.EntityNotFound, description.LocationColumnKey);

        column = this.MapLayer.Layer.Columns[description.StreamColumnKey];
        if(column == null)
          throw new Api.RegioApplicationException(ExceptionReason.EntityNotFound, description.StreamColumnKey);

        // The source layer's existence is checked first, so the layer indexer on the next step is
        // used only with a known key.
        if (!this.MapLayer.Map.Project.Layers.Exist(description.SourceLayerKey))
          throw new Api.RegioApplicationException(ExceptionReason.EntityNotFound, description.SourceLayerKey);

        // The source column is looked up in the source layer, not in this map layer.
        column=this.MapLayer.Map.Project.Layers[description.SourceLayerKey].Columns[description.SourceColumnKey];
        if(column == null)
          throw new Api.RegioApplicationException(ExceptionReason.EntityNotFound, description.SourceColumnKey);

        FlowRendererData flow = new SymeLor.GeoMarketing.Interfaces.FlowRendererData();

        flow.LocationColumnID  = this.MapLayer.Layer.Columns[description.LocationColumnKey].BackendColumn.ColumnID;
        flow.StreamColumnID    = this.MapLayer.Layer.Columns[description.StreamColumnKey].BackendColumn.ColumnID;
        flow.SourceLayerKey    = description.SourceLayerKey;
        flow.SourceColumnID    = this.MapLayer.Map.Project.Layers[description.SourceLayerKey].Columns[description.SourceColumnKey].BackendColumn.ColumnID;

        // The font's size is replaced by the description's point size converted to layout units;
        // GetDescription applies the reverse conversion.
        FontDescription font   = description.Font.InternalFont;
        font.Size           = (float)UnitConverter.PointToLayoutUnits ((double)(description.Font.Size));
        flow.FontDescription   = font;
        flow.IncomingArrows    = description.ArrowsIncoming;
        flow.UseAbsoluteValues = description.ValuesAbsolute;
        // MinimumLabelSize goes through the same point-to-layout conversion as the font size.
        flow.MinimumLabelSize  = (float)UnitConverter.PointToLayoutUnits ((double)(description.MinimumLabelSize));
        
        // Brushes and Values are copied element-wise into new arrays whose lengths are taken
        // independently, so nothing here requires the two counts to match; a null array raises an
        // exception that the general catch rolls back.
        flow.Brushes       = new BrushDescription[description.Brushes.Length];
        for (int i = 0; i < description.Brushes.Length; i++) {
          flow.Brushes[i]=description.Brushes[i].InternalBrush;
        }
        // Values is held as a plain object, so it is cast to object[] for element access, and
        // GetDescription relies on the same cast.
        flow.Values        = new object[description.Values.Length];
        for (int i = 0; i < description.Values.Length; i++) {
          ((object[])flow.Values)[i]=description.Values[i];
        }

        flow.AdjustLegendAutomatically = description.UseDefaultLegendText;
        flow.LegendTitle               = description.LegendTitle;
        flow.LegendSubtitle            = description.LegendSubtitle;
        flow.ShowLegendObjectCounts    = description.ShowLegendObjectCounts;
        flow.LegendColumns             = description.LegendColumns;
        flow.DrawObjects               = description.DrawObjects;
        flow.ShowLabels                = description.ShowLabels;

        // This stored "DATA" parameter is what GetDescription reads back, and the commit runs only
        // after the call succeeds.
        Renderer.SetParameter("DATA", flow);
        MapLayer.Map.Layout.BackendMember.CommitTransaction();
      }catch (Api.RegioApplicationException e1) {
        // Errors raised by the validation above are rolled back and rethrown to the caller.
        MapLayer.Map.Layout.BackendMember.RollbackTransaction();
        throw e1;
      }catch (Exception e2) {
        // Any other failure is rolled back and passed to the central backend handler.
        MapLayer.Map.Layout.BackendMember.RollbackTransaction();
        Api.RegioApplication.HandleBackendException (e2);
      }
    }

    /// <summary>
    /// Get the Flow description from map
    /// </summary>
    public FlowPresentationDescription GetDescription () {
      try {
        // Fields not set below keep the values from CreateDefault.
        Api.FlowPresentationDescription description = FlowPresentationDescription.CreateDefault();
        FlowRendererData               flow         = (FlowRendererData)Renderer.GetParameter("DATA");

        // Column keys are backend column IDs as text, and a negative ID becomes int.MinValue as
        // text, so -1 gives "-2147483648"; the source layer key, by contrast, is returned exactly
        // as stored.
        description.LocationColumnKey     = (flow.LocationColumnID >= 0) ? flow.LocationColumnID.ToString() : int.MinValue.ToString();
        description.StreamColumnKey       = (flow.StreamColumnID >= 0) ? flow.StreamColumnID.ToString() : int.MinValue.ToString();
        description.SourceColumnKey       = (flow.SourceColumnID >= 0) ? flow.SourceColumnID.ToString() : int.MinValue.ToString();

        description.SourceLayerKey        = flow.SourceLayerKey;
        description.Font                  = new Api.RgFont(flow.FontDescription);
        // The RgFont is built from the stored font, then its size is converted from layout units
        // back to points.
        description.Font.Size             = (float) UnitConverter.LayoutUnitsToPoint (flow.FontDescription.Size);
        description.ArrowsIncoming        = flow.IncomingArrows;
        description.ValuesAbsolute        = flow.UseAbsoluteValues;
        description.MinimumLabelSize      = (float)UnitConverter.LayoutUnitsToPoint(flow.MinimumLabelSize);
        description.Brushes               = new RgBrush[flow.Brushes.Length];
        for (int i=0; i<flow.Brushes.Length; i++) {
          description.Brushes[i]          = new Api.RgBrush(flow.Brushes[i]);
        }
        // Values are copied into a new array, but each element refers to the same object the
        // renderer data holds.
        description.Values               = new object[((object[])flow.Values).Length];
        for (int i=0; i<((object[])flow.Values).Length; i++) {
          (description.Values)[i]         = ((object[])flow.Values)[i];
        }
        description.LegendTitle           = flow.LegendTitle;
        description.LegendSubtitle        = flow.LegendSubtitle;
        description.UseDefaultLegendText  = flow.AdjustLegendAutomatically;
        description.ShowLegendObjectCounts = flow.ShowLegendObjectCounts;
        description.LegendColumns         = flow.LegendColumns;
        description.DrawObjects           = flow.DrawObjects;
        description.ShowLabels            = flow.ShowLabels;

        return description;
      }catch (Exception e) {
        // On any failure the handler is called and a fresh default description is returned, unless
        // the handler itself throws.
        Api.RegioApplication.HandleBackendException (e);
        return FlowPresentationDescription.CreateDefault();
      }
    }

    /// <summary>
    /// Requests a default legend title and subtitle from the renderer without storing anything or
    /// opening a transaction. It requires that the source layer exists and is a point layer and
    /// that the location and source columns exist, while the stream column is neither checked nor
    /// sent. Exceptions propagate directly, and only LegendTitle and LegendSubtitle of the passed
    /// description are overwritten before it is returned.
    /// </summary>
    public FlowPresentationDescription GetDefaultLegendTexts(FlowPresentationDescription description)
    {
      if (!this.MapLayer.Map.Project.Layers.Exist(description.SourceLayerKey))
        throw new Api.RegioApplicationException(ExceptionReason.EntityNotFound, description.SourceLayerKey);
      // A source layer of any type other than Point throws OperationNotValidOnLayerType.
      if (this.MapLayer.Map.Project.Layers[description.SourceLayerKey].Type != LayerType.Point)
        throw new Api.RegioApplicationException(ExceptionReason.OperationNotValidOnLayerType);
      Column column = this.MapLayer.Layer.Columns[description.LocationColumnKey];
      if (column == null)
        throw new Api.RegioApplicationException(ExceptionReason.EntityNotFound, description.LocationColumnKey);
      Column sourceColumn = this.MapLayer.Map.Project.Layers[description.SourceLayerKey].Columns[description.SourceColumnKey];
      if (sourceColumn == null)
        throw new Api.RegioApplicationException(ExceptionReason.EntityNotFound, description.SourceColumnKey);
      FlowRendererData parameterData = new SymeLor.GeoMarketing.Interfaces.FlowRendererData();

      // Values are optional: null leaves parameterData.Values unset, and an empty array yields an
      // empty copy without calling CopyTo.
      if (description.Values != null)
      {
        parameterData.Values = new object[description.Values.Length];
        if (description.Values.Length > 0)
          description.Values.CopyTo((object[])parameterData.Values, 0);
        
      }
      parameterData.SourceLayerKey = description.SourceLayerKey;
      parameterData.SourceColumnID = sourceColumn.BackendColumn.ColumnID;
      parameterData.LocationColumnID = column.BackendColumn.ColumnID;
      // The renderer answers with a FlowRendererData whose legend fields carry the default texts.
      FlowRendererData legendInitData = (FlowRendererData)Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", parameterData);
      description.LegendTitle            = legendInitData.LegendTitle;
      description.LegendSubtitle         = legendInitData.LegendSubtitle;
      
      return description;
    }

    /// <summary>
    /// Tells whether this presenation does colorize a certain format type of objects or not.
    /// </summary>
		public override bool IsFormatTypeUsedForColoring(FormatType formatType) {
      // Every layer type returns false, so this presentation colors no format type.
      switch (this.MapLayer.Layer.Type) {
        case LayerType.Unknown: return false;
        case LayerType.Polygon: return false;
        case LayerType.Line:    return false;
        case LayerType.Point:   return false;
        case LayerType.Object:  return false;
        default:                return false;
      }
		}

    /// <summary>
    /// Tells whether the reference object formats of the specified format type are assignable as individual attributes.
    /// </summary>
		public override bool IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType) {
      // Polygon and line layers allow Font and Pen, point layers allow Font and Symbol, and
      // unknown or object layers allow none.
      switch (this.MapLayer.Layer.Type) {
        case LayerType.Unknown: return false;
        case LayerType.Polygon: return formatType == FormatType.Font || formatType == FormatType.Pen;
        case LayerType.Line:    return formatType == FormatType.Font || formatType == FormatType.Pen;
        case LayerType.Point:   return formatType == FormatType.Font || formatType == FormatType.Symbol;
        case LayerType.Object:  return false;
        default:                return false;
      }
		}
  
    /// <summary>
    /// True if the location and stream columns of the presentation exist in the layer and its
    /// source layer holds the source column.
    /// </summary>
    public bool IsColumnValid()
    {
      // The keys come from GetDescription, so the column keys are backend IDs as text.
      FlowPresentationDescription description = GetDescription();
      Layer sourceLayer = this.MapLayer.Map.Project.Layers[description.SourceLayerKey];
      // The && chain stops early, so the source column is looked up only when the source layer was
      // found.
      return this.MapLayer.Layer.Columns[description.LocationColumnKey] != null
        && this.MapLayer.Layer.Columns[description.StreamColumnKey] != null
        && sourceLayer != null && sourceLayer.Columns[description.SourceColumnKey] != null;
    }
  }

}
