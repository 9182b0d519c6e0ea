/*
 * Translates between a public prism description and the PrismRendererData object that the layer
 * renderer stores under the "DATA" parameter. Initialize checks the column key and the range
 * count, then builds one category, brush and height per range and hands the result to the renderer
 * inside a backend transaction. GetDescription reads the same parameter back and rebuilds a
 * description from it. GetDefaultLegendTexts sends a temporary data object with the
 * "LEGEND_DEFAULT_TEXTS" query to get generated legend captions and stores nothing. The two
 * format-type queries answer from the layer type alone, and IsColumnValid goes through
 * GetDescription to check that the stored column still exists.
 */
using System;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Presentation that shows each from a range of values with a different formatting and prism height.
    /// </summary>
    public class PrismPresentation : Presentation
    {
        /// <summary>
        /// Construction is internal; the base class receives the layer, its renderer and the owning
        /// collection, and this subclass fixes the presentation type to Prism.
        /// </summary>
        internal PrismPresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations)
            : base(ml, ilr, LayerPresentationType.Prism,presentations)
        {
        }

        /// <summary>
        /// Sets parameters to this presentation.
        /// </summary>
        /// <param name="description">Parameters to set.</param>
        public void Initialize(PrismPresentationDescription description)
        {
            // Paired with CommitTransaction in the finally block, so the whole parameter change,
            // including validation, runs inside one backend transaction.
            MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");

            try
            {
                // Columns is looked up by the public string key; the null check below turns an
                // unknown key into InvalidColumnID.
                Column column=MapLayer.Layer.Columns[description.ColumnKey];

                if(column==null)
                    throw new RegioApplicationException(ExceptionReason.InvalidColumnID,description.ColumnKey);

                // Accepts 1 to 100 ranges. A null array, an empty array and 101 or more entries
                // all fail with the same reason, which carries the allowed bounds 1 and 100.
                if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
                    throw new RegioApplicationException(ExceptionReason.InvalidRangeRange, 1, (short)100);

                PrismRendererData data=new PrismRendererData();

                // The renderer stores the backend column ID rather than the public key;
                // GetDescription turns this ID back into a string key.
                data.ColumnID = column.BackendColumn.ColumnID;
                data.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);

                // Three parallel arrays share one index, so category i, brush i and height i all
                // describe range i.
                data.Categories = new CategoryRange[description.Ranges.Length];
                data.Brushes = new BrushDescription[description.Ranges.Length];
                data.Heights = new float[description.Ranges.Length];
                for (int i = 0; i < description.Ranges.Length; i++)
                {
                    data.Categories[i].LowerBound = description.Ranges[i].LowValue;
                    data.Categories[i].UpperBound = description.Ranges[i].HighValue;
                    // Every category gets the description-wide bound mode, so each entry's
                    // inclusion mode matches BoundInclusionMode.
                    data.Categories[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
                    // A range without a brush leaves its slot at the array's default element
                    // instead of throwing.
                    if (description.Ranges[i].Brush != null)
                        data.Brushes[i] = description.Ranges[i].Brush.InternalBrush;
                    // Heights may be null or shorter than Ranges, and missing entries stay 0. For
                    // example, 3 ranges with Heights {5, 8} give heights 5, 8 and 0.
                    if (description.Heights != null && i < description.Heights.Length)
                        data.Heights[i] = description.Heights[i];
                }


                data.LegendTitle = description.LegendTitle;
                data.LegendSubtitle = description.LegendSubtitle;
                // Captions are copied into a new array only when supplied; otherwise
                // CategoryCaptions is not assigned here.
                if (description.LegendRangeStrings != null)
                {
                    data.CategoryCaptions = new string[description.LegendRangeStrings.Length];
                    for (int i = 0; i < description.LegendRangeStrings.Length; i++)
                        data.CategoryCaptions[i] = description.LegendRangeStrings[i];
                }
                data.AdjustLegendAutomatically = description.UseDefaultLegendText;
                data.ShowLegendObjectCounts = description.ShowLegendObjectCounts;
                data.LegendColumns = description.LegendColumns;

                // The finished object is stored in one call under "DATA", the key that
                // GetDescription reads back.
                this.Renderer.SetParameter("DATA", data);
            }
            catch (RegioApplicationException e)
            {
                // Validation errors are rolled back and rethrown, so the caller sees the
                // RegioApplicationException.
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                throw e;
            }
            catch (Exception e)
            {
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                // Any other failure is rolled back and passed to the central handler; if that
                // handler returns, Initialize returns normally.
                RegioApplication.HandleBackendException(e);
            }
            finally
            {
                // Runs after success and also after either catch branch, following the rollback
                // there.
                MapLayer.Map.Layout.BackendMember.CommitTransaction();
            }

        }

        /// <summary>
        /// Gets parameters set to this presentation.
        /// </summary>
        public PrismPresentationDescription GetDescription()
        {
            try
            {
                // Starting from CreateDefault means any field not read back below keeps its
                // default value.
                PrismPresentationDescription description = PrismPresentationDescription.CreateDefault();

                // If the stored object is not a PrismRendererData, the cast throws and the catch
                // below handles it.
                PrismRendererData data = (PrismRendererData)this.Renderer.GetParameter("DATA");

                // Non-negative IDs become their decimal text. Any negative ID maps to the text of
                // Int32.MinValue, so -1 becomes "-2147483648".
                description.ColumnKey = data.ColumnID >= 0 ? data.ColumnID.ToString() : "-2147483648";
                description.RangeBoundsMode = ApiTools.ToApi(data.BoundInclusionMode);

                // Both output arrays are sized from Categories, so the stored Brushes and Heights
                // must have at least as many entries.
                description.Ranges = new Range[data.Categories.Length];
                description.Heights = new float[data.Categories.Length];

                for (int i = 0; i < data.Categories.Length; i++)
                {
                    description.Ranges[i] = new Range();
                    description.Ranges[i].LowValue = data.Categories[i].LowerBound;
                    description.Ranges[i].HighValue = data.Categories[i].UpperBound;
                    // Every range gets a new RgBrush around the stored brush, including slots that
                    // Initialize left unset.
                    description.Ranges[i].Brush=new RgBrush(data.Brushes[i]);
                    description.Heights[i] = data.Heights[i];
                }

                description.LegendTitle = data.LegendTitle;
                description.LegendSubtitle = data.LegendSubtitle;
                // Read without a null check, so the stored data must hold a caption array.
                description.LegendRangeStrings = new string[data.CategoryCaptions.Length];
                for (int i = 0; i < data.CategoryCaptions.Length; i++)
                    description.LegendRangeStrings[i] = data.CategoryCaptions[i];
                description.UseDefaultLegendText = data.AdjustLegendAutomatically;
                description.ShowLegendObjectCounts = data.ShowLegendObjectCounts;
                description.LegendColumns = data.LegendColumns;

                // Fonts are not read from the renderer data; each one is a new RgFont.
                description.LegendTitleFont = new RgFont();
                description.LegendSubtitleFont = new RgFont();
                description.LegendRangeStringsFont = new RgFont();

                return description;
            }
            catch (Exception e)
            {
                // Reached only if the handler returns instead of throwing; callers then get a
                // default description.
                RegioApplication.HandleBackendException(e);
                return PrismPresentationDescription.CreateDefault();
            }
        }

        /// <summary>
        /// Retrieves parameters with default legend texts.
        /// </summary>
        /// <param name="description">Communication parameters.</param>
        /// <returns>Parameters with default legend texts.</returns>
        public PrismPresentationDescription GetDefaultLegendTexts(PrismPresentationDescription description)
        {
            // Repeats the column and range-count checks from Initialize but opens no transaction,
            // because nothing is stored.
            Column column=MapLayer.Layer.Columns[description.ColumnKey];

            if(column==null)
                throw new RegioApplicationException(ExceptionReason.InvalidColumnID,description.ColumnKey);

            if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
                throw new RegioApplicationException(ExceptionReason.InvalidRangeRange, 1, (short)100);

            // Only the column, the bound mode and the categories are filled; brushes, heights and
            // legend settings are not sent.
            PrismRendererData prismRendererData=new PrismRendererData();

            prismRendererData.ColumnID = column.BackendColumn.ColumnID;
            prismRendererData.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);

            prismRendererData.Categories = new CategoryRange[description.Ranges.Length];
            for (int i = 0; i < description.Ranges.Length; i++)
            {
                prismRendererData.Categories[i].LowerBound = description.Ranges[i].LowValue;
                prismRendererData.Categories[i].UpperBound = description.Ranges[i].HighValue;
                prismRendererData.Categories[i].InclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
            }

            // The temporary object is the query argument; this code does not change the stored
            // "DATA" parameter.
            PrismRendererData defaultTextsRendererData = (PrismRendererData)this.Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", prismRendererData);

            // The caller's description is changed in place and also returned, keeping its other
            // fields. The caption array is assigned directly, not copied.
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
            // Only polygon layers report a coloring format, which is Fill. Every other layer type,
            // including any value not listed, returns false.
            switch (MapLayer.Layer.Type)
            {
                case LayerType.Unknown:
                    return false;
                case LayerType.Polygon:
                    return formatType == FormatType.Fill;
                case LayerType.Point:
                    return false;
                case LayerType.Line:
                    return false;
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
            // On polygon layers, Font and Pen can be set per object; Fill, which
            // IsFormatTypeUsedForColoring reports, is not among them.
            switch (MapLayer.Layer.Type)
            {
                case LayerType.Unknown:
                    return false;
                case LayerType.Polygon:
                    return formatType == FormatType.Font || formatType == FormatType.Pen;
                case LayerType.Point:
                    return false;
                case LayerType.Line:
                    return false;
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
            // Calls GetDescription, which reads and converts all renderer data. A negative stored
            // ID gives the key "-2147483648", which is then looked up like any other key.
            return MapLayer.Layer.Columns[GetDescription().ColumnKey] != null;
        }
    }
}
