/*
 * Configures a grid presentation on the layer renderer and reads it back. Initialize checks a
 * description, turns it into a GridRendererData and stores it as the renderer's "DATA" parameter
 * inside a backend transaction. GetDescription reads "DATA" back and maps it to a description, and
 * IsColumnValid builds on GetDescription. CreateRanges, GetGridSizeKm and GetDefaultLegendTexts
 * only query the renderer, through "PARTITION", "GRIDSIZE_KM" and "LEGEND_DEFAULT_TEXTS", and
 * store nothing. Every method that takes a column key looks it up in the layer's columns and
 * throws NoSuchColumn1 when it is missing.
 */
using System;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Presentation that draws the values of a column as a grid of cells.
    /// </summary>
    public class GridPresentation : Presentation
    {
        /// <summary>
        /// Built only inside the library and registered with the base as type Grid.
        /// </summary>
        internal GridPresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations)
            : base(ml, ilr, LayerPresentationType.Grid, presentations)
        {
        }

        /// <summary>
        /// Sets up the presentation from a description.
        /// </summary>
        public void Initialize(GridPresentationDescription description)
        {
            // The transaction is opened before any check, so a failed check ends in the rollback
            // in the catch blocks below.
            MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
            try
            {
                // The column key must resolve to a column of this layer, because its backend
                // ColumnID is what the renderer data stores.
                Column column = MapLayer.Layer.Columns[description.ColumnKey];
                if (column == null)
                    throw new RegioApplicationException(ExceptionReason.NoSuchColumn1, description.ColumnKey);
                // Between 1 and 100 ranges are accepted. Null, an empty array or 101 ranges all
                // throw the same exception, which names the bounds 1 and 100.
                if (description.Ranges == null || description.Ranges.Length == 0 || description.Ranges.Length > 100)
                    throw new RegioApplicationException(ExceptionReason.NumberOfParameterOutOfRange2, 1, (short)100);
                GridRendererData data = new GridRendererData();
                data.ColumnID = column.BackendColumn.ColumnID;
                data.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
                data.Categories = Layer.ToCategories(description.Ranges, description.RangeBoundsMode);
                // The brush array has one slot per range. A range without a brush leaves null at
                // its index, so brush i still belongs to category i.
                data.Brushes = new SymeLor.GeoMarketing.Shared.BrushDescription[description.Ranges.Length];
                for (int i = 0; i < description.Ranges.Length; i++)
                {
                    if (description.Ranges[i].Brush != null)
                        data.Brushes[i] = description.Ranges[i].Brush.InternalBrush;
                }
                data.GridSize = description.GridSize;
                data.GridProjectionMode = ApiTools.ToInterfaces(description.CalcMode);
                data.DrawOutlines = description.DrawOutlines;
                data.DrawEmptyCells = description.DrawEmptyCells;
                data.Height = description.Height;
                data.SmoothRadius = description.Smoothing;
                data.LegendTitle = description.LegendTitle;
                data.LegendSubtitle = description.LegendSubtitle;
                data.CategoryCaptions = description.LegendRangeStrings;
                data.AdjustLegendAutomatically = description.UseDefaultLegendText;
                data.LegendColumns = description.LegendColumns;
                // The data is wrapped in a one-element array. GetDescription reads this same
                // parameter back.
                Renderer.SetParameter("DATA", new object[] { data });
            }
            catch (RegioApplicationException ex)
            {
                // A validation error is undone and passed on to the caller.
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other failure is undone and handed to HandleBackendException, and nothing is
                // rethrown here.
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                RegioApplication.HandleBackendException(ex);
            }
            finally
            {
                MapLayer.Map.Layout.BackendMember.CommitTransaction();
            }
        }

        /// <summary>
        /// Computes class bounds from the grid cell values (after aggregation and smoothing) of the
        /// given column, without changing the presentation.
        /// </summary>
        public CreateRangesResult CreateRanges(System.Drawing.Size gridSize, string columnKey, GridCalcMode calcMode, int smoothing, RangeCalcMode rcMode, RangeBoundsMode rbMode, int rangeCount)
        {
            Column column = MapLayer.Layer.Columns[columnKey];
            if (column == null)
                throw new RegioApplicationException(ExceptionReason.NoSuchColumn1, columnKey);
            // The seven query arguments are passed by position in this order, so adding or moving
            // one changes what each slot holds.
            object[] p = new object[7];
            p[0] = gridSize;
            p[1] = column.BackendColumn.ColumnID;
            p[2] = ApiTools.ToInterfaces(calcMode);
            p[3] = smoothing;
            p[4] = rcMode.ToPartitionType();
            p[5] = rbMode.ToInterfaces();
            p[6] = rangeCount;
            PartitionReply pr = (PartitionReply)Renderer.GetParameter("PARTITION", p);
            CreateRangesResult result = new CreateRangesResult();
            // With no reply the result comes back with its value arrays unset.
            if (pr == null)
                return result;
            // Each category gives one entry in each array. For example, a reply with 4 categories
            // yields 4 low and 4 high values, where LowValues[i] and HighValues[i] bound class i.
            result.LowValues = new decimal[pr.Categories.Length];
            result.HighValues = new decimal[pr.Categories.Length];
            result.MinValue = pr.Minimum;
            result.MaxValue = pr.Maximum;
            for (int i = 0; i < pr.Categories.Length; ++i)
            {
                result.LowValues[i] = pr.Categories[i].LowerBound;
                result.HighValues[i] = pr.Categories[i].UpperBound;
            }
            // Counts stays unset when the reply has none or an empty array.
            if (pr.Counts != null && pr.Counts.Length > 0)
                result.Counts = pr.Counts;
            return result;
        }

        /// <summary>
        /// Returns what was set with Initialize as a description.
        /// </summary>
        public GridPresentationDescription GetDescription()
        {
            try
            {
                // Starting from the defaults means any field that is not copied below keeps its
                // default value.
                GridPresentationDescription description = GridPresentationDescription.CreateDefault();
                GridRendererData data = (GridRendererData)Renderer.GetParameter("DATA", new object[0]);
                // A negative ColumnID is turned into the text of int.MinValue instead of its own
                // number, and a non-negative ID becomes the column key as its decimal text.
                description.ColumnKey = data.ColumnID >= 0 ? data.ColumnID.ToString() : "-2147483648";
                description.RangeBoundsMode = ApiTools.ToApi(data.BoundInclusionMode);
                description.Ranges = new Range[data.Categories.Length];
                for (int i = 0; i < data.Categories.Length; i++)
                {
                    description.Ranges[i] = new Range();
                    description.Ranges[i].LowValue = data.Categories[i].LowerBound;
                    description.Ranges[i].HighValue = data.Categories[i].UpperBound;
                    // Brushes are rebuilt only for the indices the stored brush array covers.
                    // Ranges beyond its length keep no brush.
                    if (data.Brushes != null && i < data.Brushes.Length)
                        description.Ranges[i].Brush = new RgBrush(data.Brushes[i]);
                }
                description.GridSize = data.GridSize;
                description.CalcMode = ApiTools.ToApi(data.GridProjectionMode);
                description.DrawOutlines = data.DrawOutlines;
                description.DrawEmptyCells = data.DrawEmptyCells;
                description.Height = data.Height;
                description.Smoothing = data.SmoothRadius;
                description.LegendTitle = data.LegendTitle;
                description.LegendSubtitle = data.LegendSubtitle;
                description.LegendRangeStrings = data.CategoryCaptions;
                description.UseDefaultLegendText = data.AdjustLegendAutomatically;
                description.LegendColumns = data.LegendColumns;
                return description;
            }
            catch (Exception ex)
            {
                // Any failure while reading the stored data is handed to HandleBackendException,
                // and a default description is returned instead of a partial one.
                RegioApplication.HandleBackendException(ex);
                return GridPresentationDescription.CreateDefault();
            }
        }

    
        /// <summary>
        /// True if the column of the presentation exists in the layer.
        /// </summary>
        public bool IsColumnValid()
        {
            // The key comes from the description stored in the renderer. If reading it fails, the
            // key of a default description is looked up instead.
            return MapLayer.Layer.Columns[GetDescription().ColumnKey] != null;
        }

        /// <summary>
        /// Returns the width and height of a grid cell in kilometres.
        /// </summary>
        public System.Drawing.SizeF GetGridSizeKm()
        {
            // The reply is unboxed directly, so a null or non-SizeF reply throws.
            return (System.Drawing.SizeF)Renderer.GetParameter("GRIDSIZE_KM");
        }

        /// <summary>
        /// Fills the default legend title and subtitle into the description.
        /// </summary>
        public GridPresentationDescription GetDefaultLegendTexts(GridPresentationDescription description)
        {
            // Only the column, the bounds mode and the categories are sent to the renderer. The
            // three legend fields from the reply overwrite those in the passed description, which
            // is changed in place and returned, while the stored presentation stays as it was.
            Column column = MapLayer.Layer.Columns[description.ColumnKey];
            if (column == null)
                throw new RegioApplicationException(ExceptionReason.NoSuchColumn1, description.ColumnKey);
            GridRendererData data = new GridRendererData();
            data.ColumnID = column.BackendColumn.ColumnID;
            data.BoundInclusionMode = ApiTools.ToInterfaces(description.RangeBoundsMode);
            data.Categories = Layer.ToCategories(description.Ranges, description.RangeBoundsMode);
            GridRendererData reply = (GridRendererData)Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", new object[] { data });
            description.LegendTitle = reply.LegendTitle;
            description.LegendSubtitle = reply.LegendSubtitle;
            description.LegendRangeStrings = reply.CategoryCaptions;
            return description;
        }
}
}
