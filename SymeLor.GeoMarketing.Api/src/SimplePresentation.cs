/*
 * Converts between SimplePresentationDescription and the CategoryRendererData that the layer
 * renderer stores under "DATA". The format stored for each range depends on the layer type:
 * symbols for point layers, pens for line layers and brushes for polygon layers. Both Initialize
 * overloads check the column and the range count, then build the data and store it inside a
 * backend transaction; the second overload also fills SizeStagger from an AttributeSizingInfo.
 * Both GetDescription overloads read the data back and convert sizes with ToExternalSize, and the
 * second also returns the sizing settings. GetDefaultLegendTexts asks for generated captions and
 * stores nothing.
 */
using System;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Presentation that shows each from a range of values with a different formatting.
    /// </summary>
    public class SimplePresentation : Presentation
    {
        /// <summary>
        /// Construction is internal; the base class gets the layer, its renderer and the owning
        /// collection, with the presentation type fixed to Simple.
        /// </summary>
        internal SimplePresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations)
            : base(ml, ilr, LayerPresentationType.Simple, presentations)
        {
        }

        /// <summary>
        /// Sets parameters to this presentation.
        /// </summary>
        /// <param name="description">Parameters to set.</param>
        public void Initialize(SimplePresentationDescription description)
        {
            // The transaction starts before validation, so a rejected description is rolled back
            // in a catch branch and the finally block still calls CommitTransaction.
            MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");

            try
            {
                // The null check below turns an unknown public column key into InvalidColumnID.
                Column column=MapLayer.Layer.Columns[description.ColumnKey];

                if(column==null)
                    throw new RegioApplicationException(ExceptionReason.InvalidColumnID,description.ColumnKey);

                // Accepts 1 to 100 ranges. Null, empty and more than 100 entries all fail with the
                // same reason, carrying the bounds 1 and 100.
                if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
                    throw new RegioApplicationException(ExceptionReason.InvalidRangeRange, 1, (short)100);

                CategoryRendererData data=new CategoryRendererData();

                // The stored value is the backend column ID; GetDescription converts it back into
                // a string key.
                data.ColumnID = column.BackendColumn.ColumnID;
                data.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);

                // One category per range, each with the description-wide bound mode, so every
                // entry's inclusion mode matches BoundInclusionMode.
                data.Categories = new CategoryRange[description.Ranges.Length];
                for (int i = 0; i < description.Ranges.Length; i++)
                {
                    data.Categories[i].LowerBound = description.Ranges[i].LowValue;
                    data.Categories[i].UpperBound = description.Ranges[i].HighValue;
                    data.Categories[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
                }

                // Only the array for the current layer type is allocated, and a layer has one
                // type, so at most one of these three blocks runs. Object and unknown layers get
                // no Symbols, Pens or Brushes.
                if (MapLayer.Layer.Type == LayerType.Point)
                {
                    // Each symbol goes through MapLayer.ToInternalSize before its InternalSymbol
                    // is taken; GetDescription applies ToExternalSize when reading it back.
                    data.Symbols = new SymbolDescription[description.Ranges.Length];
                    for (int i = 0; i < description.Ranges.Length; i++)
                        data.Symbols[i] = MapLayer.ToInternalSize(description.Ranges[i].Symbol).InternalSymbol;
                }

                if (MapLayer.Layer.Type == LayerType.Line)
                {
                    // Pens get the same size conversion as symbols, with ToExternalSize applied on
                    // the way back.
                    data.Pens = new PenDescription[description.Ranges.Length];
                    for (int i = 0; i < description.Ranges.Length; i++)
                        data.Pens[i] = MapLayer.ToInternalSize(description.Ranges[i].Pen).InternalPen;
                }

                if (MapLayer.Layer.Type == LayerType.Polygon)
                {
                    // Brushes are used as given with no size conversion. A null brush is not
                    // skipped here, so on a polygon layer every range needs one.
                    data.Brushes = new BrushDescription[description.Ranges.Length];
                    for (int i = 0; i < description.Ranges.Length; i++)
                        data.Brushes[i] = description.Ranges[i].Brush.InternalBrush;
                }

                data.LegendTitle = description.LegendTitle;
                data.LegendSubtitle = description.LegendSubtitle;
                // Captions are optional; when absent, CategoryCaptions is not assigned by this
                // code.
                if (description.LegendRangeStrings != null)
                {
                    data.CategoryCaptions = new string[description.LegendRangeStrings.Length];
                    for (int i = 0; i < description.LegendRangeStrings.Length; i++)
                        data.CategoryCaptions[i] = description.LegendRangeStrings[i];
                }
                data.AdjustLegendAutomatically = description.UseDefaultLegendText;
                data.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
                data.LegendColumns = description.LegendColumns;

                // The complete object is stored in one call under "DATA", the key that
                // GetDescription reads.
                this.Renderer.SetParameter("DATA", data);
            }
            catch (RegioApplicationException e)
            {
                // Validation errors are rolled back and rethrown as they are.
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                throw e;
            }
            catch (Exception e)
            {
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                // Any other failure is rolled back and passed to the central handler; if it
                // returns, Initialize returns normally.
                RegioApplication.HandleBackendException(e);
            }
            finally
            {
                // Runs after success and after either catch branch, following the rollback there.
                MapLayer.Map.Layout.BackendMember.CommitTransaction();
            }
        }

        /// <summary>
        /// Sets parameters to this presentation.
        /// </summary>
        /// <param name="description">Parameters to set.</param>
        /// <param name="attributeSizeInfo">AttributeSizing parameters to set.</param>
        public void Initialize(SimplePresentationDescription description, AttributeSizingInfo attributeSizeInfo)
        {
            // Repeats the first overload step by step and adds size staggering, so a change to the
            // shared steps has to be made in both.
            MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");

            try
            {
                Column column = MapLayer.Layer.Columns[description.ColumnKey];

                if (column == null)
                    throw new RegioApplicationException(ExceptionReason.InvalidColumnID, description.ColumnKey);

                if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
                    throw new RegioApplicationException(ExceptionReason.InvalidRangeRange, 1, (short)100);

                CategoryRendererData data = new CategoryRendererData();

                data.ColumnID = column.BackendColumn.ColumnID;
                data.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);

                data.Categories = new CategoryRange[description.Ranges.Length];
                for (int i = 0; i < description.Ranges.Length; i++)
                {
                    data.Categories[i].LowerBound = description.Ranges[i].LowValue;
                    data.Categories[i].UpperBound = description.Ranges[i].HighValue;
                    data.Categories[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
                }

                // Same per-layer-type selection as the first overload: at most one of the three
                // format arrays is allocated.
                if (MapLayer.Layer.Type == LayerType.Point)
                {
                    data.Symbols = new SymbolDescription[description.Ranges.Length];
                    for (int i = 0; i < description.Ranges.Length; i++)
                        data.Symbols[i] = MapLayer.ToInternalSize(description.Ranges[i].Symbol).InternalSymbol;
                }

                if (MapLayer.Layer.Type == LayerType.Line)
                {
                    data.Pens = new PenDescription[description.Ranges.Length];
                    for (int i = 0; i < description.Ranges.Length; i++)
                        data.Pens[i] = MapLayer.ToInternalSize(description.Ranges[i].Pen).InternalPen;
                }

                if (MapLayer.Layer.Type == LayerType.Polygon)
                {
                    data.Brushes = new BrushDescription[description.Ranges.Length];
                    for (int i = 0; i < description.Ranges.Length; i++)
                        data.Brushes[i] = description.Ranges[i].Brush.InternalBrush;
                }

                // SizeStagger is filled for every layer type, so attributeSizeInfo must not be
                // null. Mode goes through ApiTools.ToInterfaces, while FromScale and ToScale
                // become FirstSize and LastSize through ToInternalSize, with
                // MapLayer.HasConstantSymbols as the second argument.
                data.SizeStagger.Type = ApiTools.ToInterfaces(attributeSizeInfo.Mode);
                data.SizeStagger.FirstSize = MapLayer.ToInternalSize(attributeSizeInfo.FromScale, MapLayer.HasConstantSymbols);
                data.SizeStagger.LastSize = MapLayer.ToInternalSize(attributeSizeInfo.ToScale, MapLayer.HasConstantSymbols);

                data.LegendTitle = description.LegendTitle;
                data.LegendSubtitle = description.LegendSubtitle;
                if (description.LegendRangeStrings != null)
                {
                    data.CategoryCaptions = new string[description.LegendRangeStrings.Length];
                    for (int i = 0; i < description.LegendRangeStrings.Length; i++)
                        data.CategoryCaptions[i] = description.LegendRangeStrings[i];
                }
                data.AdjustLegendAutomatically = description.UseDefaultLegendText;
                data.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
                data.LegendColumns = description.LegendColumns;

                // The data, including SizeStagger, is stored under "DATA", where
                // GetDescription(out AttributeSizingInfo) reads it back.
                this.Renderer.SetParameter("DATA", data);
            }
            catch (RegioApplicationException e)
            {
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                // Validation errors are rolled back and rethrown.
                throw e;
            }
            catch (Exception e)
            {
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                // Any other failure is rolled back and handed to the central handler.
                RegioApplication.HandleBackendException(e);
            }
            finally
            {
                // Commits on every exit path, including after a rollback.
                MapLayer.Map.Layout.BackendMember.CommitTransaction();
            }
        }

        /// <summary>
        /// Gets parameters set to this presentation.
        /// </summary>
        public SimplePresentationDescription GetDescription()
        {
            try
            {
                // Fields not read back below keep the values from CreateDefault.
                SimplePresentationDescription description = SimplePresentationDescription.CreateDefault();

                // A stored object of another type makes the cast throw, and the catch below
                // handles it.
                CategoryRendererData data = (CategoryRendererData)this.Renderer.GetParameter("DATA");

                // Non-negative IDs become decimal text; any negative ID maps to the text of
                // Int32.MinValue, so -1 becomes "-2147483648".
                description.ColumnKey = data.ColumnID >= 0 ? data.ColumnID.ToString() : "-2147483648";
                description.RangeBoundsMode = ApiTools.ToApi(data.BoundInclusionMode);

                description.Ranges = new Range[data.Categories.Length];
                for (int i = 0; i < data.Categories.Length; i++)
                {
                    description.Ranges[i] = new Range();
                    description.Ranges[i].LowValue = data.Categories[i].LowerBound;
                    description.Ranges[i].HighValue = data.Categories[i].UpperBound;

                    // The format read back is chosen by the current layer type, so the matching
                    // stored array must exist and hold one entry per category. Object and unknown
                    // layers get ranges with bounds only.
                    switch (MapLayer.Layer.Type)
                    {
                        case LayerType.Polygon:
                            description.Ranges[i].Brush = new RgBrush(data.Brushes[i]);
                            break;
                        case LayerType.Point:
                            // RgSymbol takes the stored symbol by reference together with the
                            // project, and ToExternalSize then reverses the ToInternalSize applied
                            // in Initialize.
                            description.Ranges[i].Symbol = MapLayer.ToExternalSize(new RgSymbol(MapLayer.Map.Project, ref data.Symbols[i]));
                            break;
                        case LayerType.Line:
                            // The stored pen is wrapped and converted back to external size,
                            // mirroring Initialize.
                            description.Ranges[i].Pen = MapLayer.ToExternalSize(new RgPen(data.Pens[i]));
                            break;
                    }
                }

                description.LegendTitle = data.LegendTitle;
                description.LegendSubtitle = data.LegendSubtitle;
                // Read without a null check, so the stored data must carry a caption array.
                description.LegendRangeStrings = new string[data.CategoryCaptions.Length];
                for (int i = 0; i < data.CategoryCaptions.Length; i++)
                    description.LegendRangeStrings[i] = data.CategoryCaptions[i];
                description.UseDefaultLegendText = data.AdjustLegendAutomatically;
                description.ShowLegendObjectCounts = data.ShowLegendObjectCounts;
                description.LegendColumns = data.LegendColumns;
                
                // Fonts are not taken from the renderer data; each one is a new RgFont.
                description.LegendTitleFont=new RgFont();
                description.LegendSubtitleFont=new RgFont();
                description.LegendRangeStringsFont=new RgFont();

                return description;
            }
            catch (Exception e)
            {
                // Reached only if the handler returns; callers then get a default description.
                RegioApplication.HandleBackendException(e);
                return SimplePresentationDescription.CreateDefault();
            }
        }

        /// <summary>
        /// Gets parameters set to this presentation.
        /// </summary>
        /// <param name="sizingInfo">Returns the attribute sizing parameters of this presentation.</param>
        public SimplePresentationDescription GetDescription(out AttributeSizingInfo sizingInfo)
        {
            // Assigned before the try block, so the out parameter has a value even when the catch
            // path returns.
            sizingInfo=new AttributeSizingInfo();

            try
            {
                SimplePresentationDescription description = SimplePresentationDescription.CreateDefault();

                CategoryRendererData data = (CategoryRendererData)this.Renderer.GetParameter("DATA");

                // Built from SizeStagger, the field that the second Initialize overload fills.
                sizingInfo=new AttributeSizingInfo(data.SizeStagger);

                // Negative IDs map to "-2147483648", just as in the overload without sizing.
                description.ColumnKey = data.ColumnID >= 0 ? data.ColumnID.ToString() : "-2147483648";
                description.RangeBoundsMode = ApiTools.ToApi(data.BoundInclusionMode);

                description.Ranges = new Range[data.Categories.Length];
                for (int i = 0; i < data.Categories.Length; i++)
                {
                    description.Ranges[i] = new Range();
                    description.Ranges[i].LowValue = data.Categories[i].LowerBound;
                    description.Ranges[i].HighValue = data.Categories[i].UpperBound;

                    // Per-layer-type format selection, identical to the other GetDescription
                    // overload.
                    switch (MapLayer.Layer.Type)
                    {
                        case LayerType.Polygon:
                            description.Ranges[i].Brush = new RgBrush(data.Brushes[i]);
                            break;
                        case LayerType.Point:
                            description.Ranges[i].Symbol = MapLayer.ToExternalSize(new RgSymbol(MapLayer.Map.Project, ref data.Symbols[i]));
                            break;
                        case LayerType.Line:
                            description.Ranges[i].Pen = MapLayer.ToExternalSize(new RgPen(data.Pens[i]));
                            break;
                    }
                }

                description.LegendTitle = data.LegendTitle;
                description.LegendSubtitle = data.LegendSubtitle;
                // Requires a non-null stored caption array.
                description.LegendRangeStrings = new string[data.CategoryCaptions.Length];
                for (int i = 0; i < data.CategoryCaptions.Length; i++)
                    description.LegendRangeStrings[i] = data.CategoryCaptions[i];
                description.UseDefaultLegendText = data.AdjustLegendAutomatically;
                description.ShowLegendObjectCounts = data.ShowLegendObjectCounts;
                description.LegendColumns = data.LegendColumns;

                // Fonts are always new RgFont instances and are not read from the data.
                description.LegendTitleFont = new RgFont();
                description.LegendSubtitleFont = new RgFont();
                description.LegendRangeStringsFont = new RgFont();

                return description;
            }
            catch (Exception e)
            {
                // If the failure comes before SizeStagger is read, sizingInfo stays the empty
                // instance assigned at the start.
                RegioApplication.HandleBackendException(e);
                return SimplePresentationDescription.CreateDefault();
            }
        }

        /// <summary>
        /// Retrieves parameters with default legend texts.
        /// </summary>
        /// <param name="description">Communication parameters.</param>
        /// <returns>Parameters with default legend texts.</returns>
        public SimplePresentationDescription GetDefaultLegendTexts(SimplePresentationDescription description)
        {
            // Same column and range-count checks as Initialize, with no transaction because
            // nothing is stored.
            Column column=MapLayer.Layer.Columns[description.ColumnKey];

            if(column==null)
                throw new RegioApplicationException(ExceptionReason.InvalidColumnID,description.ColumnKey);

            if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
                throw new RegioApplicationException(ExceptionReason.InvalidRangeRange, 1, (short)100);

            // Only the column, bound mode and categories are sent; symbols, pens, brushes and
            // legend settings are not.
            CategoryRendererData categoryRendererData = new CategoryRendererData();

            categoryRendererData.ColumnID = column.BackendColumn.ColumnID;
            categoryRendererData.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);

            categoryRendererData.Categories = new CategoryRange[description.Ranges.Length];
            for (int i = 0; i < description.Ranges.Length; i++)
            {
                categoryRendererData.Categories[i].LowerBound = description.Ranges[i].LowValue;
                categoryRendererData.Categories[i].UpperBound = description.Ranges[i].HighValue;
                categoryRendererData.Categories[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
            }

            // The temporary object goes in as the query argument; this code leaves the stored
            // "DATA" parameter unchanged.
            CategoryRendererData defaultTextsRendererData=(CategoryRendererData)this.Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", categoryRendererData);

            // The caller's description is changed in place and returned, keeping its ranges and
            // formats. The caption array is assigned directly, not copied.
            description.LegendTitle = defaultTextsRendererData.LegendTitle;
            description.LegendSubtitle = defaultTextsRendererData.LegendSubtitle;
            description.LegendRangeStrings = defaultTextsRendererData.CategoryCaptions;

            return description;
        }

        /// <summary>
        /// Does the specified object format element influence the map object visibility and color?
        /// </summary>
        /// <param name="formatType">Format element to test.</param>
        /// <returns>True if the element influences map object visibility and color.</returns>
        public override bool IsFormatTypeUsedForColoring(FormatType formatType)
        {
            // Polygon layers report Fill and line layers report Pen. Point, object and unknown
            // layers, and any unlisted type, return false.
            switch (MapLayer.Layer.Type)
            {
                case LayerType.Unknown:
                    return false;
                case LayerType.Polygon:
                    return formatType == FormatType.Fill;
                case LayerType.Point:
                    return false;
                case LayerType.Line:
                    return formatType == FormatType.Pen;
                case LayerType.Object:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Can such change of an object format element have any graphical effect in a change of the presentation settings?
        /// </summary>
        /// <param name="formatType">Format element to test.</param>
        /// <returns>True if the change has any graphical effect.</returns>
        public override bool IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType)
        {
            // Polygon layers accept Font or Pen per object and line layers accept only Font, so
            // the format that drives coloring is left out in each case.
            switch (MapLayer.Layer.Type)
            {
                case LayerType.Unknown:
                    return false;
                case LayerType.Polygon:
                    return formatType == FormatType.Font || formatType == FormatType.Pen;
                case LayerType.Point:
                    return false;
                case LayerType.Line:
                    return formatType == FormatType.Font;
                case LayerType.Object:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// True if the column of the presentation exists in the layer.
        /// </summary>
        public bool IsColumnValid()
        {
            // Goes through the full GetDescription conversion just to get the column key, so a
            // negative stored ID is looked up as "-2147483648".
            return MapLayer.Layer.Columns[GetDescription().ColumnKey] != null;
        }
    }
}
