/*
 * Carries an ABC classification, in which a column's values are put into ranges within the groups
 * formed by a second (limit) column, between API descriptions and the layer renderer's "DATA"
 * parameter. Initialize checks both columns and the range count, then builds an AbcRendererData
 * with only the style array that fits the layer type, inside a backend transaction. GetDescription
 * reads that same parameter back and rebuilds a description from it. The counting, histogram and
 * legend-text helpers pass column IDs and categories to the renderer under other parameter names
 * and change no stored state.
 */
using System;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Presentation that draws ABC classes of a column limited by the values of a second column.
    /// </summary>
    public class AbcLimitedPresentation : Presentation
    {
        /// <summary>
        /// Built only inside the library and registered with the base as type AbcLimited.
        /// </summary>
        internal AbcLimitedPresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations)
            : base(ml, ilr, LayerPresentationType.AbcLimited, presentations)
        {
        }

        /// <summary>
        /// Sets up the presentation from a description: ABC ranges of a column, grouped by the
        /// limit column.
        /// </summary>
        public void Initialize(AbcLimitedPresentationDescription description)
        {
            // Passing false leaves SizeStagger as a new AbcRendererData has it, so no size grading
            // is set from the empty AttributeSizingInfo.
            Initialize(description, new AttributeSizingInfo(), false);
        }

        /// <summary>
        /// Same as Initialize above, but also sets size grading from attributeSizeInfo.
        /// </summary>
        public void Initialize(AbcLimitedPresentationDescription description, AttributeSizingInfo attributeSizeInfo)
        {
            Initialize(description, attributeSizeInfo, true);
        }

        /// <summary>
        /// Both public overloads end here; setSizing decides whether attributeSizeInfo is used at
        /// all.
        /// </summary>
        private void Initialize(AbcLimitedPresentationDescription description, AttributeSizingInfo attributeSizeInfo, bool setSizing)
        {
            // Every backend change below is made inside this named transaction, which the catch
            // blocks roll back when a step fails.
            MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
            try
            {
                // Both keys must name existing columns of the layer; the backend works with their
                // column IDs, not with the keys.
                Column column = MapLayer.Layer.Columns[description.ColumnKey];
                if (column == null)
                    throw new RegioApplicationException(ExceptionReason.NoSuchColumn1, description.ColumnKey);
                Column limitColumn = MapLayer.Layer.Columns[description.LimitColumnKey];
                if (limitColumn == null)
                    throw new RegioApplicationException(ExceptionReason.NoSuchColumn1, description.LimitColumnKey);
                // Between 1 and 100 ranges are accepted; the two exception arguments report these
                // bounds, so 0 or 101 ranges are rejected.
                if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
                    throw new RegioApplicationException(ExceptionReason.NumberOfParameterOutOfRange2, 1, (short)100);
                AbcRendererData data = new AbcRendererData();
                data.ColumnID = column.BackendColumn.ColumnID;
                data.GroupByColumnID = limitColumn.BackendColumn.ColumnID;
                data.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
                // Each range becomes one category, and the bounds mode decides whether each low or
                // high value belongs to it.
                data.Categories = Layer.ToCategories(description.Ranges, description.RangeBoundsMode);
                int count = description.Ranges.Length;
                // Only the array that matches the layer type is filled; the others stay null, and
                // GetDescription reads back by the same type test.
                if (MapLayer.Layer.Type == LayerType.Point)
                {
                    data.Symbols = new SymeLor.GeoMarketing.Shared.SymbolDescription[count];
                    // A range without a symbol leaves a null slot, so the index still matches its
                    // category.
                    for (int i = 0; i < count; i++)
                        if (description.Ranges[i].Symbol != null)
                            data.Symbols[i] = MapLayer.ToInternalSize(description.Ranges[i].Symbol).InternalSymbol;
                }
                if (MapLayer.Layer.Type == LayerType.Line)
                {
                    data.Pens = new SymeLor.GeoMarketing.Shared.PenDescription[count];
                    for (int i = 0; i < count; i++)
                        if (description.Ranges[i].Pen != null)
                            data.Pens[i] = MapLayer.ToInternalSize(description.Ranges[i].Pen).InternalPen;
                }
                if (MapLayer.Layer.Type == LayerType.Polygon)
                {
                    data.Brushes = new SymeLor.GeoMarketing.Shared.BrushDescription[count];
                    for (int i = 0; i < count; i++)
                        if (description.Ranges[i].Brush != null)
                            data.Brushes[i] = description.Ranges[i].Brush.InternalBrush;
                }
                data.LegendTitle = description.LegendTitle;
                data.LegendSubtitle = description.LegendSubtitle;
                // The captions are cloned, so later changes to the caller's array do not reach the
                // renderer data.
                if (description.LegendRangeStrings != null)
                    data.CategoryCaptions = (string[])description.LegendRangeStrings.Clone();
                data.AdjustLegendAutomatically = description.UseDefaultLegendText;
                data.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
                data.LegendColumns = description.LegendColumns;
                if (setSizing)
                {
                    data.SizeStagger.Type = ApiTools.ToInterfaces(attributeSizeInfo.Mode);
                    // The first and last sizes of the grading are converted with the layer's
                    // constant-symbol setting, in the same way as symbol sizes.
                    data.SizeStagger.FirstSize = MapLayer.ToInternalSize(attributeSizeInfo.FromScale, MapLayer.HasConstantSymbols);
                    data.SizeStagger.LastSize = MapLayer.ToInternalSize(attributeSizeInfo.ToScale, MapLayer.HasConstantSymbols);
                }
                // The whole configuration goes to the renderer as one object under "DATA";
                // GetDescription and the sizing overload read it back under the same name.
                Renderer.SetParameter("DATA", new object[] { data });
            }
            catch (RegioApplicationException ex)
            {
                // A domain exception is passed on to the caller once the transaction has been
                // rolled back.
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                throw ex;
            }
            catch (Exception ex)
            {
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                // Any other failure goes to the shared backend handler instead of being thrown
                // from here.
                RegioApplication.HandleBackendException(ex);
            }
            finally
            {
                MapLayer.Map.Layout.BackendMember.CommitTransaction();
            }
        }

        /// <summary>
        /// Returns what was set with Initialize as a description.
        /// </summary>
        public AbcLimitedPresentationDescription GetDescription(out AttributeSizingInfo sizingInfo)
        {
            // The out value is set before the try, so it still holds a default if reading the
            // renderer fails and the handler returns.
            sizingInfo = new AttributeSizingInfo();
            try
            {
                AbcRendererData data = (AbcRendererData)Renderer.GetParameter("DATA", new object[0]);
                // Only the size grading is taken from the stored data; the description itself is
                // built by the overload without parameters.
                sizingInfo = new AttributeSizingInfo(data.SizeStagger);
            }
            catch (Exception ex)
            {
                RegioApplication.HandleBackendException(ex);
            }
            return GetDescription();
        }

        /// <summary>
        /// Returns what was set with Initialize as a description.
        /// </summary>
        public AbcLimitedPresentationDescription GetDescription()
        {
            try
            {
                // Starting from the default description gives defaults to every field the renderer
                // data does not set.
                AbcLimitedPresentationDescription description = AbcLimitedPresentationDescription.CreateDefault();
                AbcRendererData data = (AbcRendererData)Renderer.GetParameter("DATA", new object[0]);
                // A negative column ID is reported as the text of int.MinValue, the same value
                // ToBackendColumnKey gives for a key it cannot parse.
                description.ColumnKey = data.ColumnID >= 0 ? data.ColumnID.ToString() : "-2147483648";
                description.LimitColumnKey = data.GroupByColumnID >= 0 ? data.GroupByColumnID.ToString() : "-2147483648";
                description.RangeBoundsMode = ApiTools.ToApi(data.BoundInclusionMode);
                // One range is rebuilt for each stored category, with its low and high values
                // taken from the category bounds.
                description.Ranges = new Range[data.Categories.Length];
                for (int i = 0; i < data.Categories.Length; i++)
                {
                    description.Ranges[i] = new Range();
                    description.Ranges[i].LowValue = data.Categories[i].LowerBound;
                    description.Ranges[i].HighValue = data.Categories[i].UpperBound;
                    // The layer type chooses which style array is read, the same choice Initialize
                    // made when it filled one.
                    switch (MapLayer.Layer.Type)
                    {
                        case LayerType.Polygon:
                            description.Ranges[i].Brush = new RgBrush(data.Brushes[i]);
                            break;
                        case LayerType.Point:
                            // Symbols and pens are converted back to external sizes, the reverse
                            // of the conversion in Initialize.
                            description.Ranges[i].Symbol = MapLayer.ToExternalSize(new RgSymbol(MapLayer.Map.Project, ref data.Symbols[i]));
                            break;
                        case LayerType.Line:
                            description.Ranges[i].Pen = MapLayer.ToExternalSize(new RgPen(data.Pens[i]));
                            break;
                    }
                }
                description.LegendTitle = data.LegendTitle;
                description.LegendSubtitle = data.LegendSubtitle;
                if (data.CategoryCaptions != null)
                    description.LegendRangeStrings = (string[])data.CategoryCaptions.Clone();
                description.UseDefaultLegendText = data.AdjustLegendAutomatically;
                description.ShowLegendObjectCounts = data.ShowLegendObjectCounts;
                description.LegendColumns = data.LegendColumns;
                return description;
            }
            catch (Exception ex)
            {
                RegioApplication.HandleBackendException(ex);
                // If the handler returns, the caller gets a default description instead of a
                // partial one.
                return AbcLimitedPresentationDescription.CreateDefault();
            }
        }

    
        /// <summary>
        /// True if the value and limit columns of the presentation exist in the layer.
        /// </summary>
        public bool ColumnsValid()
        {
            AbcLimitedPresentationDescription description = GetDescription();
            // Both keys come from the stored renderer data, so this tests the current
            // configuration against the layer's columns as they are now.
            return MapLayer.Layer.Columns[description.ColumnKey] != null && MapLayer.Layer.Columns[description.LimitColumnKey] != null;
        }

        /// <summary>
        /// Returns for each range how many objects fall into it, the ABC classes being formed
        /// within the limit column's groups.
        /// </summary>
        public int[] CountObjectsInAbcRanges(string columnKey, string limitColumnKey, Range[] ranges, RangeBoundsMode boundsMode)
        {
            Column column = MapLayer.Layer.Columns[columnKey];
            if (column == null)
                throw new RegioApplicationException(ExceptionReason.NoSuchColumn1, columnKey);
            Column limitColumn = MapLayer.Layer.Columns[limitColumnKey];
            if (limitColumn == null)
                throw new RegioApplicationException(ExceptionReason.NoSuchColumn1, limitColumnKey);
            if (ranges.Length <= 0 || ranges.Length > 100)
                throw new RegioApplicationException(ExceptionReason.NumberOfParameterOutOfRange2, 1, (short)100);
            // The renderer returns one count per category, in range order, for the given ranges
            // and bounds mode; nothing is stored.
            return (int[])Renderer.GetParameter("PARTITION_COUNT", new object[] { column.BackendColumn.ColumnID, limitColumn.BackendColumn.ColumnID, Layer.ToCategories(ranges, boundsMode) });
        }

        /// <summary>
        /// Creates histogram data for the values of a column within the limit column's groups.
        /// </summary>
        public void CreateHistogram(string columnKey, string limitColumnKey, uint[] heights, out decimal minimum, out decimal maximum)
        {
            Column column = MapLayer.Layer.Columns[columnKey];
            if (column == null)
                throw new RegioApplicationException(ExceptionReason.NoSuchColumn1, columnKey);
            Column limitColumn = MapLayer.Layer.Columns[limitColumnKey];
            if (limitColumn == null)
                throw new RegioApplicationException(ExceptionReason.NoSuchColumn1, limitColumnKey);
            // The length of the caller's array sets how many bins are asked for, and the bin
            // heights are copied back into that array.
            HistogramReply hist = (HistogramReply)Renderer.GetParameter("HISTOGRAM", new object[] { column.BackendColumn.ColumnID, limitColumn.BackendColumn.ColumnID, heights.Length });
            hist.Heights.CopyTo(heights, 0);
            minimum = hist.Minimum;
            maximum = hist.Maximum;
        }

        /// <summary>
        /// Creates histogram data for the shares of a column within the limit column's groups,
        /// between the given bounds.
        /// </summary>
        public void CreateHistogramInRange(string columnKey, string limitColumnKey, uint[] heights, decimal lowerBound, decimal upperBound)
        {
            Column column = MapLayer.Layer.Columns[columnKey];
            if (column == null)
                throw new RegioApplicationException(ExceptionReason.NoSuchColumn1, columnKey);
            Column limitColumn = MapLayer.Layer.Columns[limitColumnKey];
            if (limitColumn == null)
                throw new RegioApplicationException(ExceptionReason.NoSuchColumn1, limitColumnKey);
            // HistogramCategories builds heights.Length categories between the two bounds, and
            // their counts serve as the bin heights.
            int[] counts = (int[])Renderer.GetParameter("PARTITION_COUNT", new object[] { column.BackendColumn.ColumnID, limitColumn.BackendColumn.ColumnID, MapLayer.HistogramCategories(heights.Length, lowerBound, upperBound) });
            // Counts are cast from int to uint as they are copied into the caller's array.
            for (int i = 0; i < counts.Length; i++)
                heights[i] = (uint)counts[i];
        }

        /// <summary>
        /// Fills the default legend title, subtitle and range texts into the description.
        /// </summary>
        public AbcLimitedPresentationDescription GetDefaultLegendTexts(AbcLimitedPresentationDescription description)
        {
            Column column = MapLayer.Layer.Columns[description.ColumnKey];
            if (column == null)
                throw new RegioApplicationException(ExceptionReason.NoSuchColumn1, description.ColumnKey);
            Column limitColumn = MapLayer.Layer.Columns[description.LimitColumnKey];
            if (limitColumn == null)
                throw new RegioApplicationException(ExceptionReason.NoSuchColumn1, description.LimitColumnKey);
            if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
                throw new RegioApplicationException(ExceptionReason.NumberOfParameterOutOfRange2, 1, (short)100);
            // The data is built as in Initialize, without styles or legend settings, since only
            // the default texts are requested.
            AbcRendererData data = new AbcRendererData();
            data.ColumnID = column.BackendColumn.ColumnID;
            data.GroupByColumnID = limitColumn.BackendColumn.ColumnID;
            data.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
            data.Categories = Layer.ToCategories(description.Ranges, description.RangeBoundsMode);
            AbcRendererData reply = (AbcRendererData)Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", new object[] { data });
            description.LegendTitle = reply.LegendTitle;
            description.LegendSubtitle = reply.LegendSubtitle;
            // The caption array from the reply is used as it is, without a clone, and the
            // description passed in is changed and returned.
            description.LegendRangeStrings = reply.CategoryCaptions;
            return description;
        }
}
}
